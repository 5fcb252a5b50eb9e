/*
 * Represents one node of a navigation tree that shows an image, an optional icon, explanations and
 * a drawing canvas, and can be marked as a report item or carry notes. Parse fills a node from an
 * XML element and resolves name-like attributes through the string service. GetElement writes the
 * same settings back as string IDs, and ToXML adds the children recursively. CloneInstance reuses
 * that round trip: it feeds GetElement into Parse on the new copy, then copies the state the XML
 * leaves out. Property-change handlers wired in the constructor announce derived paths and
 * HasMultipleChildren whenever their sources change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using System.Xml;
using System.Xml.Linq;

using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.UI.Counseling
{
    public class AssetPresenter : NavigationObject, IDisposable
    {
        /// <summary>
        /// Names passed to NotifyChange; each must match the public property name exactly, or
        /// bindings listening for that property will not refresh.
        /// </summary>
        private static class PropertyNames
        {
            public const string Explanations = "Explanations";
            public const string HasMultipleChildren = "HasMultipleChildren";
            public const string ImageName = "ImageName";
            public const string ImagePath = "ImagePath";
            public const string IconName = "IconName";
            public const string IconPath = "IconPath";
            public const string IsExpanded = "IsExpanded";
            public const string IsReportItem = "IsReportItem";
            public const string FullScreen = "FullScreen";
            public const string ShowExplanations = "ShowExplanations";
            public const string PartnerID = "PartnerID";
            public const string CanDrawOn = "CanDrawOn";
            public const string ReportSectionName = "ReportSectionName";
            public const string ReportText = "ReportText";
            public const string Notes = "Notes";
        }

        /// <summary>
        /// This class is meant for containing String/XML ID's only.
        /// </summary>
        private static class StringID
        {
            /// <summary>
            /// String-service ID that GetFullyQualifiedName looks up to replace the path text while
            /// the node is a report item.
            /// </summary>
            public const string ReportEditMode = "2912";
        }

        /// <summary>
        /// Folder information for ImageName. ImagePath combines its Path with the name, and any
        /// PropertyChanged it raises is forwarded as an ImagePath change.
        /// </summary>
        private AssetInfo _ImageInfo = new AssetInfo(AssetType.Image);
        private ObservableCollection<Explanation> _Explanations = new ObservableCollection<Explanation>();
        /// <summary>
        /// GetElement does not write this, so CloneInstance copies it separately through Clone.
        /// </summary>
        private DrawingCanvas _DrawingCanvas = new DrawingCanvas();
        private bool _IsExpanded = false;
        /// <summary>
        /// Also created with AssetType.Image. IconPath combines its Path with the icon name, and
        /// Parse recomputes that Path from IsLanguageNeutral.
        /// </summary>
        private AssetInfo _IconInfo = new AssetInfo(AssetType.Image);
        private string _IconName = string.Empty;
        private bool _FullScreen = false;
        private bool _IsReportItem = false;
        private string _PartnerID = string.Empty;
        private bool _CanDrawOn = false;
        private ObjectName _ReportSectionName;
        private ObjectName _ReportText;
        private string _Notes = string.Empty;

        /// <summary>
        /// Taken from ConfigMan.Instance in the constructor, so the configuration singleton must be
        /// ready before any presenter is created; every string-ID lookup in this class goes through
        /// it.
        /// </summary>
        private readonly IStringServiceManager _StringServiceManager;

        /// <summary>
        /// The presenter also subscribes to its own PropertyChanged, so an ImageName notification
        /// is followed by an ImagePath one.
        /// </summary>
        public AssetPresenter()
        {
            Children.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ChildrenCollectionChanged);
            _ImageInfo.PropertyChanged += new PropertyChangedEventHandler(ImageInfoPropertyChanged);
            _IconInfo.PropertyChanged += new PropertyChangedEventHandler(IconInfoPropertyChanged);
            PropertyChanged += new PropertyChangedEventHandler(AssetPresenterPropertyChanged);
            _StringServiceManager = ConfigMan.Instance.StrServiceManager;
        }

        /// <summary>
        /// These are set from the XML in Parse and written back by GetElement; they raise no change
        /// notification.
        /// </summary>
        public bool CanAddNotes { get; set; }
        public bool CanAddToReport { get; set; }
        public bool WarnOnReportDuplicate { get; set; }

        /// <summary>
        /// Only Parse sets this, from the HasSeparator attribute, and GetElement writes it back.
        /// </summary>
        public bool HasSeparator { get; private set; }

        public AssetInfo ImageInfo
        {
            get
            {
                return _ImageInfo;
            }
        }

        public string ImagePath
        {
            get
            {
                // Path.Combine throws if either part is null. With Path Images and ImageName
                // ear.png, the result is Images\ear.png.
                return Path.Combine(_ImageInfo.Path, ImageName);
            }
        }

        public AssetInfo IconInfo
        {
            get
            {
                return _IconInfo;
            }
        }

        public Visibility IconVisibility
        {
            get
            {
                // A null or empty icon name hides the icon.
                if (string.IsNullOrEmpty(_IconName))
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public string IconPath
        {
            get
            {
                // Returns an empty string, rather than the bare folder, when no icon name is set.
                if (string.IsNullOrEmpty(_IconName))
                    return string.Empty;

                return Path.Combine(_IconInfo.Path, _IconName);
            }
        }

        public string IconName
        {
            get
            {
                return _IconName;
            }
            set
            {
                // Notifies only when the value actually changes, and also raises IconPath because
                // that path is built from this name.
                if (!_IconName.Equals(value))
                {
                    _IconName = value;

                    NotifyChange(PropertyNames.IconName);
                    NotifyChange(PropertyNames.IconPath);
                }
            }
        }

        public DrawingCanvas DrawingCanvas
        {
            get
            {
                return _DrawingCanvas;
            }
        }

        public ObservableCollection<Explanation> Explanations
        {
            get
            {
                return _Explanations;
            }
        }

        public bool HasExplanations
        {
            get
            {
                return _Explanations.Count > 0;
            }
        }

        // this reflects the state of the presenter for recall purposes. 
        // When the user selects a child presenter, the child need not
        // be marked as selected.
        public bool IsExpanded
        {
            get
            {
                return _IsExpanded;
            }
            set
            {
                // Unlike FullScreen, this notifies even when the value is unchanged.
                _IsExpanded = value;
                NotifyChange("IsExpanded");
            }
        }

        public bool FullScreen
        {
            get { return _FullScreen; }
            set
            {
                // ShowExplanations depends on this flag, so both notifications are raised
                // together.
                if (_FullScreen != value)
                {
                    _FullScreen = value;
                    NotifyChange(PropertyNames.FullScreen);
                    NotifyChange(PropertyNames.ShowExplanations);
                }
            }
        }

        public bool ShowExplanations
        {
            get
            {
                // With two explanations and FullScreen false, this is true; switching FullScreen
                // on makes it false while the collection stays untouched.
                return HasExplanations && !FullScreen;
            }
        }

        public bool IsReportItem
        {
            get { return _IsReportItem; }
            set
            {
                // RebuildFullyQualifiedName runs before the notification because
                // GetFullyQualifiedName returns the ReportEditMode string instead of the path
                // while this flag is set.
                _IsReportItem = value;
                RebuildFullyQualifiedName();
                NotifyChange(PropertyNames.IsReportItem);
            }
        }

        public string PartnerID
        {
            get
            {
                return _PartnerID;
            }
            set
            {
                _PartnerID = value;
                NotifyChange(PropertyNames.PartnerID);
            }
        }

        public bool CanDrawOn
        {
            get
            {
                return _CanDrawOn;
            }
            set
            {
                _CanDrawOn = value;
                NotifyChange(PropertyNames.CanDrawOn);
            }
        }

        /// <summary>
        /// Holds the resolved string object; GetElement writes back only its StringID.
        /// </summary>
        public ObjectName ReportSectionName
        {
            get { return _ReportSectionName; }
            set
            {
                _ReportSectionName = value;
                NotifyChange(PropertyNames.ReportSectionName);
            }
        }

        public ObjectName ReportText
        {
            get { return _ReportText; }
            set
            {
                _ReportText = value;
                NotifyChange(PropertyNames.ReportText);
            }
        }

        /// <summary>
        /// Not part of the XML; CloneInstance copies it directly.
        /// </summary>
        public virtual string Notes
        {
            get { return _Notes; }
            set
            {
                _Notes = value;
                NotifyChange(PropertyNames.Notes);
            }
        }

        /// <summary>
        /// Selects the first child, then keeps walking down through first children. At the root (no
        /// parent) it does this for every AssetPresenter child; below the root it does it only for
        /// the first. With root children A (A1, A2) and B (B1), the root selects A, A selects A1
        /// and B selects B1. If the first child is not an AssetPresenter, nothing is selected at
        /// this level.
        /// </summary>
        public void SelectFirstChildren()
        {
            if (this.Children.Count > 0)
            {
                AssetPresenter child = this.Children[0] as AssetPresenter;
                if (child != null)
                {
                    SelectedChild = child;
                    if (this.Parent != null)
                    {
                        child.SelectFirstChildren();
                    }
                    else
                    {
                        foreach (var c in this.Children)
                        {
                            AssetPresenter cChild = c as AssetPresenter;
                            if (cChild != null)
                                cChild.SelectFirstChildren();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts the steps up to the root: the root is 0, its children 1, their children 2. A node
        /// whose parent is not an AssetPresenter returns -1, so its own child gets 0.
        /// </summary>
        public int GetLevel()
        {
            if (Parent == null)
                return 0;

            AssetPresenter presenter = Parent as AssetPresenter;
            if (presenter != null)
                return presenter.GetLevel() + 1;
            // if any NavigationObject is marked as the Root in this tree, 
            // this code is an error.
            return -1;
        }

        /// <summary>
        /// For a report item, the ReportEditMode string replaces the path; if that lookup returns
        /// null, it falls through to the normal path. A root returns its own ToString. Any other
        /// node returns the names from just below the root down to itself, skipping empty ones and
        /// joined by " &gt; ".
        /// </summary>
        protected override string GetFullyQualifiedName()
        {
            if (IsReportItem)
            {
                ObjectName result = _StringServiceManager.GetString(StringID.ReportEditMode);
                if (result != null)
                    return result.StringValue;
            }

            if (Parent == null)
                return ToString();

            NavigationObject parent;
            Stack<string> stack = new Stack<string>();
            parent = this;

            // note that we want to also push the Root
            stack.Push(parent.ToString());
            // The do-while can run its first pass because Parent was checked for null above. For
            // root R > Solutions > self, self is pushed, the loop pushes Solutions and then R, and
            // it stops at R. Popping R leaves "Solutions>self>", which becomes "Solutions > self".
            do
            {
                stack.Push(parent.Parent.ToString());
                parent = parent.Parent;
            } while (parent.Parent != null);
            // we don't need Root, remove it
            stack.Pop();

            StringBuilder sb = new StringBuilder();
            while (stack.Count > 0)
            {
                string part = stack.Pop();
                if (part.Length > 0)
                {
                    sb.Append(part);
                    sb.Append(">");
                }
            }
            // TrimEnd drops the trailing separator; Replace then spaces every '>', including any
            // that appear inside a name.
            return sb.ToString().TrimEnd('>').Replace(">", " > ");
        }

        /// <summary>
        /// A null element is ignored. Attributes are matched by local name, and unknown ones are
        /// skipped. Name, ToolTipText, ReportSectionName and ReportText hold string IDs that are
        /// resolved through the string service. Values go through the property setters, so
        /// notifications fire. Boolean text is lower-cased first because XmlConvert.ToBoolean
        /// accepts only lower-case true/false or 1/0; any other text throws, is reported to
        /// ExceptionHandler and is rethrown.
        /// </summary>
        public virtual void Parse(XElement source)
        {
            if (source == null)
                return;

            try
            {
                foreach (XAttribute attr in source.Attributes())
                {
                    switch (attr.Name.LocalName)
                    {
                        case AssetPresenterXml.TypeAttribute:
                            Type = attr.Value;
                            break;

                        case AssetPresenterXml.IDAttribute:
                            ID = attr.Value;
                            break;

                        case AssetPresenterXml.NameAttribute:
                            Name = _StringServiceManager.GetString(attr.Value);
                            break;

                        case AssetPresenterXml.ToolTipTextAttribute:
                            ToolTipText = _StringServiceManager.GetString(attr.Value);
                            break;

                        case AssetPresenterXml.ImageNameAttribute:
                            ImageName = attr.Value;
                            break;

                        case AssetPresenterXml.IconNameAttribute:
                            IconName = attr.Value;
                            break;

                        case AssetPresenterXml.CanAddNotesAttribute:
                            CanAddNotes = XmlConvert.ToBoolean(attr.Value.ToLower());
                            break;

                        case AssetPresenterXml.CanAddToReportAttribute:
                            CanAddToReport = XmlConvert.ToBoolean(attr.Value.ToLower());
                            break;

                        case AssetPresenterXml.CanDrawOnAttribute:
                            CanDrawOn = XmlConvert.ToBoolean(attr.Value.ToLower());
                            break;

                        case AssetPresenterXml.PartnerIDAttribute:
                            PartnerID = attr.Value;
                            break;

                        case AssetPresenterXml.ReportSectionNameAttribute:
                            ReportSectionName = _StringServiceManager.GetString(attr.Value);
                            break;

                        case AssetPresenterXml.ReportTextAttribute:
                            ReportText = _StringServiceManager.GetString(attr.Value);
                            break;

                        case AssetPresenterXml.WarnOnReportDuplicateAttribute:
                            WarnOnReportDuplicate = XmlConvert.ToBoolean(attr.Value.ToLower());
                            break;

                        case AssetPresenterXml.IsExpandedAttribute:
                            IsExpanded = XmlConvert.ToBoolean(attr.Value.ToLower());
                            break;
                        case AssetPresenterXml.HasSeparator:
                            HasSeparator = XmlConvert.ToBoolean(attr.Value.ToLower());
                            break;
                    }
                }

                // The image path is recomputed only when IsLanguageNeutral is present; without
                // that attribute, ImageInfo keeps its current settings.
                XElement imageInfo = source.Element(AssetPresenterXml.ImageInfoElement);
                if (imageInfo != null)
                {
                    XAttribute isLanguageNeutral = imageInfo.Attribute(AssetInfoXml.IsLanguageNeutralAttribute);
                    if (isLanguageNeutral != null)
                    {
                        ImageInfo.IsLanguageNeutral = XmlConvert.ToBoolean(isLanguageNeutral.Value.ToLower());
                        ImageInfo.Path = AssetInfo.GetPathForAsset(ImageInfo);
                    }
                }

                // The same rule holds for the icon: with no IsLanguageNeutral attribute, the path
                // does not change.
                XElement iconInfo = source.Element(AssetPresenterXml.IconInfoElement);
                if (iconInfo != null)
                {
                    XAttribute isLanguageNeutral = iconInfo.Attribute(AssetInfoXml.IsLanguageNeutralAttribute);
                    if (isLanguageNeutral != null)
                    {
                        IconInfo.IsLanguageNeutral = XmlConvert.ToBoolean(isLanguageNeutral.Value.ToLower());
                        IconInfo.Path = AssetInfo.GetPathForAsset(IconInfo);
                    }
                }

                // Explanations are appended to the existing collection, so parsing into a
                // presenter that already has some keeps the old ones too. A missing Header or Text
                // attribute leaves that part unset.
                XElement explanations = source.Element(AssetPresenterXml.ExplanationsElement);
                if (explanations != null)
                {
                    var query = from n in explanations.Elements(AssetPresenterXml.ExplanationElement) select n;
                    foreach (XElement explanation in query)
                    {
                        Explanation explanationObject = new Explanation();

                        XAttribute headerAttribute = explanation.Attribute(AssetPresenterXml.ExplanationHeaderAttribute);
                        if (headerAttribute != null)
                        {
                            string id = headerAttribute.Value;
                            explanationObject.Header = _StringServiceManager.GetString(id);
                        }

                        XAttribute textAttribute = explanation.Attribute(AssetPresenterXml.ExplanationTextAttribute);
                        if (textAttribute != null)
                        {
                            string id = textAttribute.Value;
                            explanationObject.Text = _StringServiceManager.GetString(id);
                        }

                        _Explanations.Add(explanationObject);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Writes this node's own settings, without children. The element is named after the
        /// runtime type, so a subclass writes its own class name. Null strings become empty
        /// attributes, localized values are written as their StringID so Parse can resolve them
        /// again, and booleans appear as true or false. IsExpanded, FullScreen, IsReportItem, Notes
        /// and the drawing canvas are not written. The Explanations element is always added, even
        /// when empty.
        /// </summary>
        protected virtual XElement GetElement()
        {
            string type = Type != null ? Type : string.Empty;
            string id = ID != null ? ID : string.Empty;
            string imageName = ImageName != null ? ImageName : string.Empty;
            string iconName = _IconName != null ? IconName : string.Empty;
            string name = Name != null ? Name.StringID.ToString() : string.Empty;
            string toolTipText = ToolTipText != null ? ToolTipText.StringID.ToString() : string.Empty;
            string partnerID = PartnerID != null ? PartnerID : string.Empty;
            string reportSectionName = ReportSectionName != null ? ReportSectionName.StringID.ToString() : string.Empty;
            string reportText = ReportText != null ? ReportText.StringID.ToString() : string.Empty;

            XElement presenterElement = new XElement(GetType().Name,
                new XAttribute(AssetPresenterXml.TypeAttribute, type),
                new XAttribute(AssetPresenterXml.IDAttribute, id),
                new XAttribute(AssetPresenterXml.NameAttribute, name),
                new XAttribute(AssetPresenterXml.ToolTipTextAttribute, toolTipText),
                new XAttribute(AssetPresenterXml.ImageNameAttribute, imageName),
                new XAttribute(AssetPresenterXml.IconNameAttribute, iconName),
                new XAttribute(AssetPresenterXml.CanAddNotesAttribute, CanAddNotes),
                new XAttribute(AssetPresenterXml.CanDrawOnAttribute, CanDrawOn),
                new XAttribute(AssetPresenterXml.CanAddToReportAttribute, CanAddToReport),
                new XAttribute(AssetPresenterXml.PartnerIDAttribute, partnerID),
                new XAttribute(AssetPresenterXml.ReportSectionNameAttribute, reportSectionName),
                new XAttribute(AssetPresenterXml.ReportTextAttribute, reportText),
                new XAttribute(AssetPresenterXml.WarnOnReportDuplicateAttribute, WarnOnReportDuplicate),
                new XAttribute(AssetPresenterXml.HasSeparator, HasSeparator),
                new XElement(AssetPresenterXml.ImageInfoElement, new XAttribute(AssetInfoXml.IsLanguageNeutralAttribute, ImageInfo.IsLanguageNeutral)),
                new XElement(AssetPresenterXml.IconInfoElement, new XAttribute(AssetInfoXml.IsLanguageNeutralAttribute, IconInfo.IsLanguageNeutral))
                );


            XElement explanationsElement = new XElement(AssetPresenterXml.ExplanationsElement);
            presenterElement.Add(explanationsElement);

            foreach (Explanation explanation in _Explanations)
            {
                // An explanation with a null header or text gets an empty attribute rather than no
                // attribute.
                string headerStringID = string.Empty;
                string textStringID = string.Empty;

                ObjectName header = explanation.Header;
                if (header != null)
                    headerStringID = header.StringID.ToString();

                ObjectName text = explanation.Text;
                if (text != null)
                    textStringID = text.StringID.ToString();

                XElement element = new XElement(AssetPresenterXml.ExplanationElement,
                    new XAttribute(AssetPresenterXml.ExplanationHeaderAttribute, headerStringID),
                    new XAttribute(AssetPresenterXml.ExplanationTextAttribute, textStringID));
                explanationsElement.Add(element);
            }

            return presenterElement;
        }

        /// <summary>
        /// Appends a Children element, always present, that holds each AssetPresenter child's ToXML
        /// in collection order; children of other NavigationObject types are left out.
        /// </summary>
        public virtual XElement ToXML()
        {
            XElement parentElement = GetElement();
            XElement childrenElement = new XElement(AssetPresenterXml.ChildrenElement);
            parentElement.Add(childrenElement);

            try
            {
                foreach (NavigationObject child in Children)
                {
                    AssetPresenter presenter = child as AssetPresenter;
                    if (presenter != null)
                    {
                        XElement childElement = presenter.ToXML();
                        if (childElement != null)
                            childrenElement.Add(childElement);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                throw ex;
            }

            return parentElement;
        }

        /// <summary>
        /// Copies through XML. The base clone is filled by parsing this node's GetElement output,
        /// and then the fields that output leaves out are assigned directly. If the base clone is
        /// not an AssetPresenter, it is returned unchanged.
        /// </summary>
        protected override NavigationObject CloneInstance()
        {
            NavigationObject nav = base.CloneInstance();
            AssetPresenter presenter = nav as AssetPresenter;
            if (presenter != null)
            {
                presenter.Parse(GetElement());

                // These values are not in the XML, so they are copied by hand after Parse.
                presenter.IsExpanded = this.IsExpanded;
                presenter.FullScreen = this.FullScreen;
                
                // Replaces the copy's canvas with the result of cloning this one.
                presenter._DrawingCanvas = this._DrawingCanvas.Clone() as DrawingCanvas;
                presenter.Container = Container;
                presenter.Destination = Destination;
                presenter.IsReportItem = this.IsReportItem;
                presenter.Notes = this.Notes;
                return presenter;
            }
            return nav;
        }

        private void ChildrenCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // When the children collection has changed, notify others that they are HasMultipleChildren.
            // This is done so *each* child presenter knows about each other's count, and thus is aware
            // of if the child count is more than 1.
            NotifyChange("HasMultipleChildren");
        }

        /// <summary>
        /// Any property change on ImageInfo, such as Parse setting Path, is announced as an
        /// ImagePath change.
        /// </summary>
        private void ImageInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyChange(PropertyNames.ImagePath);
        }

        /// <summary>
        /// In the same way, any IconInfo change is announced as an IconPath change.
        /// </summary>
        private void IconInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyChange(PropertyNames.IconPath);
        }

        /// <summary>
        /// Handles this object's own notifications; ImageName is the only one that triggers a
        /// further change, because ImagePath is built from it.
        /// </summary>
        private void AssetPresenterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case PropertyNames.ImageName:
                    NotifyChange(PropertyNames.ImagePath);
                    break;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes both AssetInfo objects before handing over to the base class.
        /// </summary>
        public virtual void Dispose()
        {
            _ImageInfo.Dispose();
            _IconInfo.Dispose();
            base.Dispose();
        }

        #endregion
    }
}
