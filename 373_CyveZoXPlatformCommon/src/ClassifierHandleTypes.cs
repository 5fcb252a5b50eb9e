namespace CyveZo.XPlatform.Common
{
    public enum ClassifierHandleTypes
    {
        /// <summary>
        /// Zero is the default and means no handle type has been set.
        /// </summary>
        Undefined = 0,
        ClassifierHandle77 = 1,
        ClassifierHandle75 = 2,
        HPowerEscape = 3,
        // Seven environments, all shown; or seven with two of them combined, five shown.
        /// <summary>
        /// A product fitted with a receiver: no environmental optimizer demos.
        /// </summary>
        Receiver = 4,
    }
}
