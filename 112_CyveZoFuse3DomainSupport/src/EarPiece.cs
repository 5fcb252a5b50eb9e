/*
 * Holds the description of one ear piece option: identifiers, an attachment image, size and
 * tube-length flags, and its vent, hook and tube kinds, with value equality so two separately
 * built instances can compare alike.
 */
using CyveZo.XPlatform.Common;
using System;

namespace CyveZo.Fuse3.DomainSupport
{
    public class EarPiece : BaseEntity
    {
        public bool AffectsFitting { get; set; }
        public string PropertyId { get; set; } = string.Empty;
        public string AttachmentImage { get; set; } = string.Empty;
        public string NameId { get; set; } = string.Empty;
        public bool HasMultipleSizes { get; set; }
        public bool SupportsMultipleTubeLengths { get; set; }
        public VentTypes VentType { get; set; }
        public HookAttachments Hook { get; set; }
        public TubeAttachments Tube { get; set; }
        public string ValueOnDevice { get; set; } = string.Empty;


        /// <summary>
        /// Two ear pieces are equal when every property except AttachmentImage matches; strings are
        /// compared with ordinal, case-sensitive ==, so "a" and "A" differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is EarPiece eObj &&
                   eObj.PropertyId == PropertyId &&
                   eObj.NameId == NameId &&
                   eObj.ValueOnDevice == ValueOnDevice &&
                   eObj.AffectsFitting == AffectsFitting &&
                   eObj.HasMultipleSizes == HasMultipleSizes &&
                   eObj.SupportsMultipleTubeLengths == SupportsMultipleTubeLengths &&
                   eObj.VentType == VentType &&
                   eObj.Hook == Hook &&
                   eObj.Tube == Tube;
        }

        /// <summary>
        /// Hashes a subset of the fields Equals compares (Hook and Tube are left out), so equal
        /// instances still produce equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(PropertyId, NameId, ValueOnDevice, AffectsFitting, HasMultipleSizes, SupportsMultipleTubeLengths, VentType);
        }
        /// <summary>
        /// Hook, Tube, ValueOnDevice and AttachmentImage are not shown, and VentType is labelled
        /// "Type".
        /// </summary>
        public override string ToString()
        {
            return $"PropertyId: {PropertyId}  NameId: {NameId}  AffectsFitting: {AffectsFitting}  HasMultipleSizes: {HasMultipleSizes}  SupportsMultipleTubeLengths: {SupportsMultipleTubeLengths} Type: {VentType}";
        }
    }
}
