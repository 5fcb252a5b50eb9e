/*
 * Holds a tree of AssetPresenter objects under a fixed synthetic root and moves it to and from an
 * XML hierarchy file. Load parses the file, clears the tree and walks the XML through
 * AddPresenters and the element overload of Add. That overload maps each element's Type attribute
 * to a presenter through the metadata table and lets the presenter parse its own element. Every
 * presenter added is linked into its parent's Children and also indexed by ID in a flat
 * dictionary, so lookups work at any depth, and Remove and Clear keep both structures in step.
 * Save writes the root's children back to the configured hierarchy file.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;

using System.Xml.Linq;

using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.UI.Counseling
{
    public class NavigationManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Synthetic top node built in the constructor with no parent, destination or container; it
        /// is never put into _Presenters and is reused across Load and Clear.
        /// </summary>
        private AssetPresenter _Root;
        /// <summary>
        /// Maps an element's Type attribute to the presenter type, destination and container; if it
        /// is null, CreatePresenter returns null, so nothing can be added.
        /// </summary>
        private Dictionary<string, NavigationMetadata> _Metadata;
        /// <summary>
        /// Flat index of presenters added through Add, keyed by ID at any depth; Add rejects an ID
        /// already present, so IDs are unique across the tree.
        /// </summary>
        private Dictionary<string, AssetPresenter> _Presenters;
        private ConfigMan _Config;
        private readonly IStringServiceManager _StringServiceManager;

        /// <summary>
        /// Keys for the string service: the root's display name and the format string logged on a
        /// duplicate ID.
        /// </summary>
        private class LocaleStrings
        {
            public const string RootName = "2005";
            public const string DuplicateID = "2011";
        }

        public NavigationManager(Dictionary<string,NavigationMetadata> metadata, IStringServiceManager strManager)
        {
            if (strManager == null)
            {
                throw new ArgumentNullException("strManager", "String Manager cannot be null");
            }
            _StringServiceManager = strManager;
            _Metadata = metadata;
            _Presenters = new Dictionary<string, AssetPresenter>();
            _Config = ConfigMan.Instance;

            _Root = new AssetPresenter();
            _Root.Name = _StringServiceManager.GetString(LocaleStrings.RootName);
            _Root.Parent = null;
            _Root.Destination = null;
            _Root.Container = null;
        }

        public AssetPresenter Root
        {
            get { return _Root; }
        }

        public void Load(string filename)
        {
            // A missing file is only logged; the current tree stays as it was.
            if (!System.IO.File.Exists(filename))
            {
                CyveZo.Fuse.Support.Logger.LogData(string.Format("Missing Navigation file - the specified file does not exist.\nFilename: {0}", filename), false);
                return;
            }

            try
            {
                var counselingTreeDoc = XDocument.Load(filename);
                // Clear runs only after the XML has parsed, so a malformed file leaves the tree
                // intact; the exception is reported and rethrown.
                Clear();

                // Without a top-level Root element the tree is left empty.
                var rootElement = counselingTreeDoc.Element("Root");
                if (rootElement != null)
                {
                    AddPresenters(_Root, rootElement);
                    _Root.SelectFirstChildren();                    
                }
            }
            catch (Exception ex)
            {
                CyveZo.Fuse.Support.ExceptionHandler.HandleException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Turns each child element of parentElement into a presenter under parentPresenter, then
        /// recurses into that element's nested Children element. For example, &lt;Root&gt;&lt;A
        /// Type="t" ID="a"&gt;&lt;Children&gt;&lt;B Type="t"
        /// ID="b"/&gt;&lt;/Children&gt;&lt;/A&gt;&lt;/Root&gt; gives root with child a, which has
        /// child b. If Add returns null for an element, that element's whole subtree is skipped.
        /// </summary>
        private void AddPresenters(AssetPresenter parentPresenter, XElement parentElement)
        {
            if (parentElement == null)
            {
                return; 
            }

            var elements = parentElement.Elements();

            foreach (var element in elements) 
            {
                var newPresenter = Add(parentPresenter, element);

                if (newPresenter != null)
                {
                    var childrenElement = element.Element("Children");
                    if (childrenElement != null)
                    {
                        AddPresenters(newPresenter, childrenElement);
                    }
                }
            }
        }

        /// <summary>
        /// Type is the metadata key; a missing ID or Type attribute yields null and so no
        /// presenter. Parse runs only after the presenter is linked into the tree and indexed.
        /// </summary>
        private AssetPresenter Add(AssetPresenter parent, XElement element)
        {
            if (parent == null || element == null)
            {
                return null;
            }
  
            var typeAttribute = element.Attribute("Type");
            var idAttribute = element.Attribute("ID"); 
            string type = (typeAttribute == null) ? null : typeAttribute.Value;
            string id = (idAttribute == null) ? null : idAttribute.Value;
            var presenter = Add(parent, id, type);

            if (presenter != null)
            {
                presenter.Parse(element);
            }

            return presenter;
        }

        /// <summary>
        /// Returns null and changes nothing when any argument is null, when the ID is already used
        /// anywhere in the tree, or when no presenter can be created for the key.
        /// </summary>
        public AssetPresenter Add(AssetPresenter parent, string ID, string metatdataKey )
        {
            if (parent == null || ID == null || metatdataKey == null)
            {
                return null;
            }

            if (_Presenters.ContainsKey(ID))
            {
                // The localized text is a format string taking the duplicate ID as {0}; if the
                // lookup returns null, nothing is logged.
                var duplicateError = _StringServiceManager.GetString(LocaleStrings.DuplicateID);
                if (duplicateError != null)
                {
                    CyveZo.Fuse.Support.Logger.LogData(string.Format(duplicateError.StringValue, ID), false);
                }
                return null;
            }
            
            var presenter = CreatePresenter(metatdataKey);
            if (presenter != null)
            {
                // Add to tree
                presenter.Parent = parent;
                parent.Children.Add(presenter);
                presenter.ID = ID;
                _Presenters.Add(presenter.ID, presenter);
            }
            return presenter;
        }
      
        /// <summary>
        /// Instantiates the metadata's Type through its parameterless constructor and copies
        /// Destination and Container onto it. Returns null for missing metadata, an unknown key or
        /// a type that is not an AssetPresenter. If CreateInstance throws, the exception goes to
        /// the handler and null is returned.
        /// </summary>
        private AssetPresenter CreatePresenter(string metadataKey)
        {
            if (_Metadata == null) 
            {
                return null;
            }

            if (!_Metadata.ContainsKey(metadataKey)) 
            {
                return null;
            }
            AssetPresenter presenter = null;
            var metadata = _Metadata[metadataKey];

            try
            {
                presenter = Activator.CreateInstance(metadata.Type) as AssetPresenter;
                if (presenter != null)
                {
                    presenter.Destination = metadata.Destination;
                    presenter.Container = metadata.Container;
                }
            }
            catch (Exception ex)
            {
                CyveZo.Fuse.Support.ExceptionHandler.HandleException(ex);
            }

            return presenter;
        }

        /// <summary>
        /// Serializes only the root's children, each through its own ToXML, under a new Root
        /// element, which is the shape Load reads. The target is always the configured
        /// CounselingHierarchyFile. An existing file is first copied to that name plus .bak,
        /// overwriting any older backup. Failures are reported and rethrown.
        /// </summary>
        public void Save()
        {
            if (Root == null)
            {
                return; 
            }

            var document = new XDocument();
            var rootElement = new XElement("Root");

            try
            {
                foreach (var child in _Root.Children)
                {
                    var presenter = child as AssetPresenter;
                    if (presenter != null)
                    {
                        var element = presenter.ToXML();
                        rootElement.Add(element);
                    }
                }

                document.Add(rootElement);

                if (System.IO.File.Exists(_Config.CounselingHierarchyFile))
                {
                    var backupFile = _Config.CounselingHierarchyFile + ".bak";
                    System.IO.File.Copy(_Config.CounselingHierarchyFile, backupFile, true);
                }

                document.Save(_Config.CounselingHierarchyFile);
            }
            catch (Exception ex)
            {
                CyveZo.Fuse.Support.ExceptionHandler.HandleException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// IDs are unchanged by a move, so _Presenters needs no update.
        /// </summary>
        public void Move(AssetPresenter source, AssetPresenter dest)
        {
            if (dest == null || source == null)
            {
                return;
            }

            // Cannot move an item into one of its own children
            if (source == dest || source.Children.FindNavigationObject(dest.ID) != null)
            {
                return; 
            }

            // Remove the source from its current parent
            if (source.Parent != null)
            {
                source.Parent.Children.Remove(source);
            }
           
            // Add the source to the destination
            dest.Children.Add(source);
            source.Parent = dest;

        }

        /// <summary>
        /// Detaches the presenter, then drops it and every descendant from _Presenters and disposes
        /// them. Children are visited from the last index down because each recursive call removes
        /// the child from this same list through its Parent link; going backwards keeps the
        /// remaining indices valid.
        /// </summary>
        public void Remove(AssetPresenter presenter)
        {
            if (presenter == null)
            {
                return;
            }

            // Remove from parent collection
            if (presenter.Parent != null)
            {
                presenter.Parent.Children.Remove(presenter);
            }

            // Remove from dictionary
            if (_Presenters.ContainsKey(presenter.ID))
            {
                _Presenters.Remove(presenter.ID);
            }

            // Remove any children from dictionary
            for (var i = presenter.Children.Count; i > 0; --i)
            {
                var childPresenter = presenter.Children[i - 1] as AssetPresenter;
                if (childPresenter != null)
                {
                    Remove(childPresenter);
                }
            }

            // Dispose the presenter
            presenter.Dispose();
        }

        /// <summary>
        /// Removes and disposes every presenter under the root, which itself is kept. It then
        /// clears the dictionary, so entries not reached through the root's children are dropped as
        /// well.
        /// </summary>
        public void Clear()
        {
            if (_Root != null)
            {
                // Remove children and their children from dictionary
                for (var i = _Root.Children.Count; i > 0; --i)
                {
                    var childPresenter = _Root.Children[i - 1] as AssetPresenter;
                    if (childPresenter != null)
                    {
                        Remove(childPresenter);
                    }
                }
            }
            _Presenters.Clear();
        }

        /// <summary>
        /// The root is never found here, since it is not indexed; a null ID makes the dictionary
        /// throw.
        /// </summary>
        public AssetPresenter Find(string ID)
        {
            if (_Presenters.ContainsKey(ID))
            {
                return _Presenters[ID];
            }
            return null;
        }

        public bool Contains(AssetPresenter presenter)
        {
            return (presenter != null) && Contains(presenter.ID);
        }

        public bool Contains(string ID)
        {
            return _Presenters.ContainsKey(ID);
        }

        public AssetPresenter SelectPresenter(string ID)
        {
            var presenter = Find(ID);
            return SelectPresenter(presenter);
        }

        /// <summary>
        /// Selection sets the presenter as its parent's SelectedChild; null, or the root, which has
        /// no parent, returns null and changes nothing.
        /// </summary>
        public AssetPresenter SelectPresenter(AssetPresenter presenter)
        {
            var item = presenter;
            if (item != null && item.Parent != null)
            {
                item.Parent.SelectedChild = item;
                return presenter;
            }
       
            return null;

        }

        /// <summary>
        /// A copy of the keys, so callers may add or remove presenters while enumerating it.
        /// </summary>
        public List<string> GetPresenterIDs()
        {
            return new List<string>(_Presenters.Keys);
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
        #endregion
    }
}
