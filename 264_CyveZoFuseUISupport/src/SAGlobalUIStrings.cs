/*
 * Names string IDs for shared UI text as public string constants, each value a string of digits.
 * The class has the shape UIStrings.Add(Type) reads: each field name becomes a lookup key and its
 * value is the ID passed to the string service, so renaming a field changes the key callers must
 * use.
 */
namespace CyveZo.Fuse.UI.Support
{
    /// <summary>
    /// Adding this class to a UIStrings that already holds any of these field names throws, because
    /// UIStrings rejects duplicate names.
    /// </summary>
    public class SAGlobalUIStrings
    {
        public const string Welcome = "3670";
        public const string Home = "8860";
        public const string Gender = "3225";
        public const string Male = "3226";
        public const string Female = "3227";
        public const string FirstName = "3230";
        public const string MiddleName = "3231";
        public const string LastName = "3229";
        public const string DateOfBirth = "3228";
        public const string Add = "3220";
        public const string Save = "2184";
        public const string Cancel = "2190";
        public const string Close = "3219";
        public const string Find = "3221";
        public const string Search = "918";
        public const string PatientNotes = "3236";
        public const string HomePhone = "3233";
        public const string RightEar = "3719";
        public const string LeftEar = "3720";
        public const string AC = "3721";
        public const string BC = "3722";
        public const string UCL = "3723";
        public const string MCL = "3724";
        public const string RequiredField = "3700";
        public const string AudiogramCreated = "3726";
        public const string FittingCreated = "3409";

        public const string InvalidEntryNeedDate = "3684";
        public const string InvalidDateOfBirth = "5221";
        public const string Experience = "924";
    }
}
