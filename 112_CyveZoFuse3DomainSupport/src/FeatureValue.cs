/*
 * Holds one feature value as an XML-serializable entity: its identifiers, picture path,
 * requirement flags, algorithm value, restriction and gain offsets are read and written as XML
 * attributes or elements, while runtime-only data is excluded from serialization. Only IsVisible
 * raises PropertyChanged, so bindings see changes to that property alone. Identity comes from
 * FeatureValueId and RatatoskID, which drive both Equals and GetHashCode.
 */
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace CyveZo.Fuse3.DomainSupport
{
    [Serializable]
    public class FeatureValue : BaseEntity, IFeatureValue, INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [XmlAttribute(AttributeName = "FeatureValueId")]
        public string FeatureValueId { get; set; }

        [XmlAttribute(AttributeName = "RatatoskID")]
        public string RatatoskID { get; set; }

        [XmlAttribute(AttributeName = "PicturePath")]
        public string PicturePath { get; set; }

        /// <summary>
        /// With DefaultValue(false), XmlSerializer omits this attribute when the flag is false, and
        /// a missing attribute leaves it false on load.
        /// </summary>
        [XmlAttribute(AttributeName = "NeedsBinaural")]
        [DefaultValue(false)]
        public bool NeedsBinaural { get; set; }

        [XmlAttribute(AttributeName = "NeedsMonaural")]
        [DefaultValue(false)]
        public bool NeedsMonaural { get; set; }

        [XmlAttribute(AttributeName = "NeedsMaRIE")]
        [DefaultValue(false)]
        public bool NeedsMaRIE { get; set; }

        [XmlAttribute(AttributeName = "NeedsGNRec")]
        [DefaultValue(false)]
        public bool NeedsGNRec { get; set; }

        [XmlAttribute(AttributeName = "StringId")]
        public string FeatureValueStringId { get; set; }

        [XmlAttribute(AttributeName = "AlgoValue")]
        public int AlgoValue { get; set; }

        [XmlAttribute(AttributeName = "FeatureValueRestriction")]
        public FeatureRestrictionType FeatureValueRestriction { get; set; }

        [XmlAttribute(AttributeName = "MinimumMajorVersion")]
        public int MinimumMajorVersion { get; set; }

        /// <summary>
        /// The event fires only on a real change, so setting true on a fresh instance (backing
        /// field starts true) raises nothing.
        /// </summary>
        [XmlAttribute(AttributeName = "IsVisible")]
        public bool IsVisible { get { return _IsVisible; } set { if (_IsVisible != value) { _IsVisible = value;  NotifyChange("IsVisible"); } } }
        /// <summary>
        /// XmlIgnore members keep their in-memory values and are neither written nor restored, so
        /// after deserialization they hold type defaults.
        /// </summary>
        [XmlIgnore]
        public bool IsAppRequestedForRFT { get; set; }

        [XmlIgnore]
        public int ArrayIndex { get; set; }

        [XmlIgnore]
        public int DefaultValue { get; set; }

        [XmlIgnore]
        public ObjectName FeatureValueDefaultName { get; set; }

        [XmlIgnore]
        public ObjectName FeatureValueName { get; set; }
        [XmlIgnore]
        public ObjectName FeatureValueRealTimeName { get; set; }

        /// <summary>
        /// Both constructors set this to null, so it stays null unless the XML contains an Offsets
        /// element; callers must check for null.
        /// </summary>
        [XmlArray(ElementName = "Offsets")]
        [XmlArrayItem(ElementName = "SoundInputLevel")]
        public List<SoundInputLevel> GainOffsets { get; set; }

        [XmlIgnore]
        public string AutomationId { get; set; }

        private bool _IsVisible = true;

        public FeatureValue()
        {
            GainOffsets = null;
            AutomationId = string.Empty;
        }

        public FeatureValue(IFeatureValue value)
        {
            GainOffsets = null;
            AutomationId = string.Empty;
        }

        #region IDisposable Support
        private bool _disposedValue = false;

        /// <summary>
        /// Only records disposal once; no resources are released here, and later calls change
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(Boolean disposing) above.
            Dispose(true);
        }
        #endregion

        void NotifyChange(string propertyName)
        {
            NotifyChange(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Null args are ignored, and the event is raised only when a handler is attached.
        /// </summary>
        void NotifyChange(PropertyChangedEventArgs args)
        {
            if (args != null)
            {
                PropertyChanged?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Returns null while FeatureValueName is unset.
        /// </summary>
        public override string ToString()
        {
            return FeatureValueName?.ToString();
        }

        /// <summary>
        /// Only the two ids are compared, so instances differing in every other field are equal, as
        /// are two with both ids null.
        /// </summary>
        public override bool Equals(object obj)
        {
            FeatureValue other = obj as FeatureValue;
            return other != null && other.FeatureValueId == FeatureValueId && other.RatatoskID == RatatoskID;
        }

        /// <summary>
        /// Matches Equals, so changing either id while the object sits in a hash-based collection
        /// makes it unfindable.
        /// </summary>
        public override int GetHashCode()
        {
            return (FeatureValueId, RatatoskID).GetHashCode();
        }
    }
}
