namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Object for holding data about a specific ear piece size which was saved in the database
    /// </summary>
    public class EarPieceSize : BaseEntity
    {
        public string NameId { get; set; }
        public string PropertyId { get; set; }

        #region Overrides
        /// <summary>
        /// Value equality over both ids, matching GetHashCode.
        /// </summary>
        public override bool Equals(object obj)
        {
            EarPieceSize earPieceSize = obj as EarPieceSize;
            return earPieceSize != null &&
                   earPieceSize.NameId == NameId &&
                   earPieceSize.PropertyId == PropertyId;
        }

        public override int GetHashCode()
        {
            // The tuple hash uses the same fields as Equals and tolerates null ids.
            return (NameId, PropertyId).GetHashCode();
        }

        public override string ToString()
        {
            return "NameId: " + NameId + " PropertyId: " + PropertyId;
        }
        #endregion
    }
}
