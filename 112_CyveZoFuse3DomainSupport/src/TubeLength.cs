/*
 * Tube length record that compares by value: equality and hash both use the name ID, property ID
 * and length, so matching records count as equal.
 */
using System;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Object for holding data about a specific tube length which was saved in the database
    /// </summary>
    public class TubeLength : BaseEntity
    {
        public string NameId { get; set; }
        public string PropertyId { get; set; }
        public int LengthValue { get; set; }

        #region Overrides
        public override bool Equals(object obj)
        {
            // The as cast yields null for null or any other type, so Equals then returns false.
            TubeLength tubeLength = obj as TubeLength;
            return tubeLength != null &&
                   tubeLength.NameId == NameId &&
                   tubeLength.PropertyId == PropertyId &&
                   tubeLength.LengthValue == LengthValue;
        }

        public override int GetHashCode()
        {
            // Uses the same three fields as Equals, so equal instances always give the same hash.
            return HashCode.Combine(NameId, PropertyId, LengthValue);
        }
        public override string ToString()
        {
            return $"NameId: {NameId} PropertyId: {PropertyId} LengthValue: {LengthValue}";
        }
        #endregion
    }
}
