namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// A display string with the string ID it was read under (-1 when it is plain text) and its
    /// translation state.
    /// </summary>
    public class ObjectName
    {
        public ObjectName()
        {
        }

        public ObjectName(long stringID, string stringValue)
        {
            StringID = stringID;
            StringValue = stringValue;
            OriginalString = stringValue;
        }

        public long StringID { get; set; }

        public string StringValue { get; set; }

        public string OriginalString { get; set; }

        public string State { get; set; }

        public override string ToString()
        {
            return StringValue;
        }
    }
}
