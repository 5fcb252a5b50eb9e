namespace CyveZo.Fuse.Domain
{
    /// <summary>
    /// Node and attribute names used in the fitting data XML.
    /// </summary>
    internal static class XFD
    {
        /// <summary>
        /// The root element of the fitting data XML; the product, questions and others nodes sit
        /// under it.
        /// </summary>
        public const string RootNode = "FittingData";
        public const string ProductNode = "Product";
        public const string QuestionsNode = "Questions";
        public const string QuestionNode = "Question";
        public const string OthersNode = "Others";
        /// <summary>
        /// Attribute names are case sensitive in XML, so these strings must match stored files
        /// exactly.
        /// </summary>
        public const string EarSideAttrib = "EarSide";
        public const string MajorVersionAttrib = "MajorVersion";
        public const string MinorVersionAttrib = "MinorVersion";
    }
}
