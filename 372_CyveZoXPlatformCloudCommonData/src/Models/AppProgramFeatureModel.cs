namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// One decoded standard feature of a program, as returned by the lookup tables.
    /// </summary>
    public class AppProgramFeatureModel
    {
        //Feature ID value
        public short CommandID { get; set; }

        //ID of the standard feature
        public string FeatureId { get; set; }

        //Value for the standard feature
        public string FeatureValue { get; set; }

        //Bare Feature ID value
        public string AppFeatureId { get; set; }
    }
}
