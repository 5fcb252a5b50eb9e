namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// A display string with the string ID it was read under (-1 when it is plain text).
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
        }

        public long StringID { get; set; }

        public string StringValue { get; set; }

        public override string ToString()
        {
            return StringValue;
        }
    }
}
