/*
 * Models one sound asset with an optional image, a localized name, report text and free notes, and
 * round-trips it through XML attributes. Parse resolves the Name and ReportText attributes through
 * the string service and applies the IsLanguageNeutral flags of the nested SoundInfo and ImageInfo
 * elements. GetElement writes the same data back, storing the string IDs. The object listens to
 * its own PropertyChanged and to both AssetInfo objects, so a change to a file name or to an
 * asset's settings is followed by a notice for the derived SoundPath or ImagePath.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.IO;

using System.ComponentModel;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.UI.Counseling
{
    public class SoundAsset : INotifyPropertyChanged, IDisposable
    {
        private AssetInfo _SoundInfo;
        private AssetInfo _ImageInfo;
        private ObjectName _Name;
        private string _SoundName;
        private string _ImageName;
        private ObjectName _ReportText;
        private string _Notes;
        private readonly IStringServiceManager _StringServiceManager;
        private static class PropertyNames
        {
            public const string Name = "Name";
            public const string SoundName = "SoundName";
            public const string SoundPath = "SoundPath";
            public const string ImageName = "ImageName";
            public const string ImagePath = "ImagePath";
            public const string ReportText = "ReportText";
        }

        /// <summary>
        /// Starts with no name and an empty sound name; both file names begin non-null because
        /// their setters call Equals on the current value.
        /// </summary>
        public SoundAsset()
            : this(null, string.Empty)
        {
        }
        public SoundAsset(ObjectName name, string soundName)
        {
            _SoundInfo = new AssetInfo(AssetType.Audio);
            _SoundInfo.IsLanguageNeutral = false; // Default to non neutral. Will be overridden by Parse

            // The image keeps AssetInfo's own default for IsLanguageNeutral.
            _ImageInfo = new AssetInfo(AssetType.Image);

            _Name = name;
            _SoundName = soundName;
            _ImageName = string.Empty; ;
            _Notes = string.Empty;
            _StringServiceManager = ConfigMan.Instance.StrServiceManager;

            // Subscribing to its own event means PropertyChanged always has a handler, so
            // NotifyChange always raises it, and SoundAssetPropertyChanged adds the derived path
            // notices.
            _SoundInfo.PropertyChanged += this.SoundInfoPropertyChanged;
            _ImageInfo.PropertyChanged += this.ImageInfoPropertyChanged;
            this.PropertyChanged += this.SoundAssetPropertyChanged;
        }

        public AssetInfo SoundInfo
        {
            get { return _SoundInfo; }
        }

        public ObjectName Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                NotifyChange(PropertyNames.Name);
            }
        }

        /// <summary>
        /// Raises a change only when the value differs by ordinal string comparison; the
        /// self-subscription then also raises SoundPath.
        /// </summary>
        public string SoundName
        {
            get { return _SoundName; }
            set
            {
                if (!_SoundName.Equals(value))
                {
                    _SoundName = value;
                    NotifyChange(PropertyNames.SoundName);
                }
            }
        }
        /// <summary>
        /// Recomputed on each read. With an info Path of Audio and a SoundName of intro.wav it
        /// yields Audio\intro.wav; a rooted SoundName replaces the path entirely.
        /// </summary>
        public string SoundPath
        {
            get 
            {
                return System.IO.Path.Combine(_SoundInfo.Path, SoundName);
            }
        }

        public AssetInfo ImageInfo
        {
            get { return _ImageInfo; }
        }

        public string ImageName
        {
            get { return _ImageName; }
            set
            {
                if (!_ImageName.Equals(value))
                {
                    _ImageName = value;
                    NotifyChange(PropertyNames.ImageName);
                }
            }
        }

        public string ImagePath
        {
            get
            {
                return System.IO.Path.Combine(_ImageInfo.Path, ImageName);
            }
        }

        public ObjectName ReportText
        {
            get { return _ReportText; }
            set
            {
                _ReportText = value; ;
                NotifyChange(PropertyNames.ReportText);
            }
        }

        /// <summary>
        /// Changes raise no notice, and the value is not part of GetElement's output.
        /// </summary>
        public virtual string Notes
        {
            get { return _Notes; }
            set
            {
                _Notes = value;
            }
        }

        /// <summary>
        /// Attributes are matched by local name and unknown ones are ignored. Each assignment goes
        /// through a setter and raises its notices. Name and ReportText hold string IDs that the
        /// string service resolves.
        /// </summary>
        public virtual void Parse(XElement source)
        {
            if (source == null)
            {
                return;
            }

            try
            {
                foreach (var attribute in source.Attributes())
                {
                    switch (attribute.Name.LocalName)
                    {
                        case "ImageName":
                            ImageName = attribute.Value;
                            break;
                        case "SoundName":
                            SoundName = attribute.Value;
                            break;
                        case "Name":
                            Name = _StringServiceManager.GetString(attribute.Value);
                            break;
                        case "ReportText":
                            ReportText = _StringServiceManager.GetString(attribute.Value);
                            break;
                    }
                }

                var imageInfoElement = source.Element("ImageInfo");
                if (imageInfoElement != null)
                {
                    var isNeutralAttrib = imageInfoElement.Attribute("IsLanguageNeutral");
                    if (isNeutralAttrib != null)
                    {
                        // The value is lowercased before XmlConvert.ToBoolean, so True or FALSE
                        // parse. Anything other than true, false, 1 or 0 throws, and the exception
                        // is reported and rethrown. Without the attribute, the flag and path stay
                        // as they were.
                        ImageInfo.IsLanguageNeutral = System.Xml.XmlConvert.ToBoolean(isNeutralAttrib.Value.ToLower());
                        ImageInfo.Path = AssetInfo.GetPathForAsset(ImageInfo); // Reset the path for the new setting
                    }
                }

                var soundInfoElement = source.Element("SoundInfo");
                if (soundInfoElement != null)
                {
                    var isNeutralAttrib = soundInfoElement.Attribute("IsLanguageNeutral");
                    if (isNeutralAttrib != null)
                    {
                        SoundInfo.IsLanguageNeutral = System.Xml.XmlConvert.ToBoolean(isNeutralAttrib.Value.ToLower());
                        SoundInfo.Path = AssetInfo.GetPathForAsset(SoundInfo); // Reset the path for the new setting
                    }
                }
            }
            catch (Exception ex)
            {
                CyveZo.Fuse.Support.ExceptionHandler.HandleException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// The element name is the runtime type name, so a subclass writes its own tag. Name and
        /// ReportText are stored as their StringID, the form Parse resolves. The boolean flags
        /// serialize as true or false, which Parse reads back.
        /// </summary>
        protected virtual XElement GetElement()
        {
            string name = (Name == null) ? string.Empty : Name.StringID.ToString();
            string soundName = (SoundName == null) ? string.Empty : SoundName;
            string imageName = (ImageName == null) ? string.Empty : ImageName;
            string reportText = (ReportText == null) ? string.Empty : ReportText.StringID.ToString();

            var element = new XElement(this.GetType().Name,
                             new XAttribute("Name", name),
                             new XAttribute("SoundName", soundName),
                             new XAttribute("ImageName", imageName),
                             new XAttribute("ReportText", reportText),
                             new XElement("SoundInfo",
                                 new XAttribute("IsLanguageNeutral", SoundInfo.IsLanguageNeutral)),
                             new XElement("ImageInfo",
                                 new XAttribute("IsLanguageNeutral", ImageInfo.IsLanguageNeutral)));
            return element;
        }

        /// <summary>
        /// Subclasses change the output by overriding GetElement.
        /// </summary>
        public virtual XElement ToXML()
        {
            return GetElement();
        }
     
        /// <summary>
        /// Any change on the sound's AssetInfo can alter its folder, so SoundPath is announced as
        /// changed.
        /// </summary>
        void SoundInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyChange(PropertyNames.SoundPath);
        }

        /// <summary>
        /// Maps a changed file name to its derived path. The path notice re-enters this handler but
        /// matches neither name, so the chain stops there.
        /// </summary>
        void SoundAssetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string propertyName = e.PropertyName;
            if ( propertyName != null)
            {
                if (propertyName.Equals(PropertyNames.SoundName))
                {
                    NotifyChange(PropertyNames.SoundPath);
                }
                if (propertyName.Equals(PropertyNames.ImageName))
                {
                    NotifyChange(PropertyNames.ImagePath);
                }
            }
        }

        void ImageInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyChange(PropertyNames.ImagePath);
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyChange(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion INotifyPropertyChanged

        #region IDisposable Members

        /// <summary>
        /// Disposes both AssetInfo objects.
        /// </summary>
        public virtual void Dispose()
        {
            _SoundInfo.Dispose();
            _ImageInfo.Dispose();
        }
        #endregion
    }
}
