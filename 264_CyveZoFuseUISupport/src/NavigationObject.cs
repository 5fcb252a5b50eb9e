namespace CyveZo.Fuse.UI.Support
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
	using CyveZo.Fuse.Common.Reflection;
	using CyveZo.Fuse.Common;
	using CyveZo.Fuse.Config;
	using CyveZo.Fuse.Library.StringService;
	using CyveZo.Fuse.Support;

    /// <summary>
    /// Navigation objects encapsulates the view you need to navigate to, specified as a control ( UserControl or other ) and 
    /// allows you to keep the instance of the control in memory or dynamically load and unload the view ( by setting KeepObjectInMemory property )
    /// Navigation objects can have children ( using the Children property ) to help you build a multi-level navigation structure 
    /// so you can create an N-Tired application to have different navigation in different areas as well as breadcrumb and action navigation.
    /// Or the objects can be used as side bar tabs
    /// </summary>
    public class NavigationObject : INotifyPropertyChanged, ICloneable, IDisposable
    {
        #region private members

        private const char Separator = '>';
        private PropertyChangedEventHandler _ParentPropertyChangedHandler;
        private EventHandler _LanguageChangedHandler;
        private readonly NameResolver _Resolver = new NameResolver();
        private string _Id;
        private string _Type;
        private NavigationObject _Parent;
        private ObjectName _Name;
        private ObjectName _ToolTipText;
        private NavigationObjects _Children;
        private string _ImageName;
        private string _FullyQualifiedString;
        private NavigationObject _SelectedChild;
        private bool _IsSelected;
        private bool _IsModalWindow;
        private bool _CanNavigateTo = true;
        private Window _WinOwner;
        private bool _IsDisposed;
        private readonly IStringServiceManager _StringServiceManager;
        private Visibility _IsVisible;
        #endregion

        public NavigationObject()
        {
            _Id = string.Empty;
            _Type = string.Empty;
            _Children = new NavigationObjects();
            _ImageName = string.Empty;
            _FullyQualifiedString = string.Empty;
            _IsModalWindow = false;
            IsUsingContainerObjects = true;
            // Kept in fields so that exactly the same delegate instances can be removed later.
            _ParentPropertyChangedHandler = new PropertyChangedEventHandler(ParentPropertyChanged);
            _LanguageChangedHandler = new EventHandler(LanguageChanged);
            // The shared manager's event holds a reference to this object until Dispose removes
            // the handler.
            _StringServiceManager = ConfigMan.Instance.StrServiceManager;
            if (_StringServiceManager != null)
            {
                _StringServiceManager.AfterLanguageChange += _LanguageChangedHandler;
            }
        }

        #region public events

        /// <summary>
        /// property changed event 
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        #region public properties

		/// <summary>
		/// This event is triggered when SelectedChild changes, but the container is not set. This allows
		/// the navigation to be handled in the windows or pages directly instead of utilizing containers.
		/// </summary>
		public Action<NavigationObject, NavigationObject> OnNavigate { get; set; }

        protected NameResolver Resolver
        {
            get { return _Resolver; }
        }

        /// <summary>
        /// Container is the instance that you need to update / will host and set the contents to each item that is set in destination below
        /// NOTE: make sure that your references to containers are ALSO managed so that they are (or close to being) disposed appropriately.
        /// </summary>
        public ContentControl Container { get; set; }

        /// <summary>
        /// Destination is either a Type or an instance of the usercontrol you are navigating to.
        /// if you set a Type, the Container WILL re-instantiate the usercontrol when you select the item
        /// NOTE: If the Container is null, use SelectChild
        /// </summary>
        public Object Destination { get; set; }

        /// <summary>Define how the object should be navigated to</summary>
        public NavigationType NavigationType { get; set; }
        /// <summary>
        /// A unqiue ID for each navigation. used to help hooking people up and directing check workflow rules to.
        /// </summary>
        public NavigationIDs NavigationID { get; set; }

        /// <summary>If true, NavigationObjectCollection WILL use the ContentControl Container and the Destination to show Destination in Container.</summary>
        public bool IsUsingContainerObjects { get; set; }

        #region My navigation Object property

        /// <summary>
        /// The unique identifier for this object
        /// </summary>
        public string ID
        {
            get { return _Id; }
            set
            {
                // Raises a change only when the value differs.
                if (!_Id.Equals(value))
                {
                    _Id = value;
                    NotifyChange(PropertyNames.ID);
                }
            }
        }

        public string Type
        {
            get { return _Type; }
            set {
                if (!_Type.Equals(value))
                {
                    _Type = value;
                    NotifyChange(PropertyNames.Type);
                }
            }
        }

        /// <summary>
        /// The parent will be set automatically when set in the children property of another navigation object
        /// </summary>
        public NavigationObject Parent
        {
            get { return _Parent; }
            set
            {
                // Detaches from the old parent first, so a moved item stops reacting to its former
                // parent's renames. The path is rebuilt and a change raised even when the same
                // parent is set again.
                if (_Parent != null)
                {
                    _Parent.PropertyChanged -= _ParentPropertyChangedHandler;
                }
                _Parent = value;
                if (_Parent != null)
                {
                    _Parent.PropertyChanged += _ParentPropertyChangedHandler;
                }
                RebuildFullyQualifiedName();
                NotifyChange(PropertyNames.Parent);
            }
        }

        /// <summary>
        /// The name is displayed in the item container as the display name for the item
        /// </summary>
        public ObjectName Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                // The path is rebuilt before Name is raised. Direct children listen for Name on
                // their parent and rebuild their own paths.
                RebuildFullyQualifiedName();
                NotifyChange(PropertyNames.Name);
            }
        }
        /// <summary>
        /// Sets the tooltip for the navigation item
        /// </summary>
        public ObjectName ToolTipText
        {
            get { return _ToolTipText; }
            set {
                _ToolTipText = value;
                NotifyChange(PropertyNames.ToolTipText);
            }
        }

        /// <summary>
        /// Children of this menu item. The parent will be set to this item by the base class
        /// </summary>
        public NavigationObjects Children
        {
            get { return _Children; }
        }

        /// <summary>
        /// Sets the name of the embedded resource image ( or external url image to show as the icon/images )
        /// NOTE: the image should be set in the build as an EmbeddedResource for the app to find it
        /// </summary>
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

        /// <summary>
        /// Returns true if the item is selected in the navigation
        /// </summary>
        public bool IsSelected
        {
            get { return _IsSelected; }
            protected set
            {
                if (_IsSelected != value)
                {
                    _IsSelected = value;
                    NotifyChange(PropertyNames.IsSelected);
                }
            }
        }

        /// <summary>
        /// Returns the fullName of the current object WITHOUT the root parent
        /// </summary>
        public string FullyQualifiedName
        {
            get { return _FullyQualifiedString; }
        }

        /// <summary>
        /// Selected child is the selected item page in a multi-tiered navigation collection
        /// NOTE: Calling this method will cause the unselected children to be unloaded for you
        /// and will load the selected child in its place
        /// </summary>
        public NavigationObject SelectedChild
        {
            get { return _SelectedChild; }
            set
            {
                // Clearing raises no change and leaves the children's IsSelected values unchanged.
                if (value == null)
                {
                    _SelectedChild = null;
                    return;
                }
                // Reselecting the current child does nothing. This also stops the upward selection
                // at 508 from recursing once a parent already holds this item.
                if (_SelectedChild == value)
                {
                    return;
                }
                // When navigation is blocked here or by any ancestor, nothing changes, but
                // SelectedChild is still raised.
                if (value.CanNavigateTo)
                {
                    var selectedChild = value; // local var

                    Window win = value.Container as Window;
                    bool switchUserNav = false;
                    // A window-type item with no Window container takes the OnNavigate path
                    // instead of loading a container.
                    if (value.NavigationType == NavigationType.NavDialog && win == null) // the instances we check for are case switchuser from existing navigation and opening new instance.
                    {
                        switchUserNav = true;
                    }
                    // A closed WPF window cannot be shown again, so a new instance of the same
                    // type is created. The Parameters must match one of its constructors. On this
                    // path BeforeNavigation is not raised and the selection is not changed.
                    if (win != null)
                    {
                        win.Close();
                        Window newInstance;
                        if (selectedChild.Parameters != null)
                        {
                            newInstance = Activator.CreateInstance(win.GetType(), selectedChild.Parameters) as Window;
                        }
                        else
                        {
                            newInstance = Activator.CreateInstance(win.GetType()) as Window;
                        }
                        if (selectedChild.WinOwner != null)
                        {
                            newInstance.Owner = selectedChild._WinOwner;
                        }
                        if (OnShowWindow(newInstance, value))
                        {
                            if (value.IsModalWindow)
                            {
                                // ShowDialog blocks until the dialog closes, so OnDialogClosed
                                // runs after that.
                                newInstance.ShowDialog();
                                OnDialogClosed(newInstance, value);
                            }
                            else
                            {
                                newInstance.Show();
                            }
                        }
                    }
                    else
                    {
                        // Runs before any child's IsSelected changes. A cancel leaves no child
                        // selected, not the previous one, and returns without raising
                        // SelectedChild.
                        if (BeforeNavigation != null)
                        {
                            BeforeNavigationEventArgs parms = new BeforeNavigationEventArgs(value);
                            BeforeNavigation(this, parms);
                            if (parms.Cancel)
                            {
                                _SelectedChild = null;
                                return; // bail - canceled change
                            }
                        }

                        NavigationObject previouslySelectedChild = null;
                        // the children
                        foreach (NavigationObject item in _Children) // set the current selection
                        {
                            // The previous selection is only needed on the OnNavigate path, where
                            // it is passed as the second argument.
                            if ((switchUserNav || !IsUsingContainerObjects) && item.IsSelected) // what is currently selected that will be lost.
                            {
                                previouslySelectedChild = item;
                            }
                            item.IsSelected = false;
                        }
                        _SelectedChild = value;
                        _SelectedChild.IsSelected = true;

                        // Turning off IsUsingContainerObjects also routes to OnNavigate.
                        if (IsUsingContainerObjects && !switchUserNav) // case where it is a normal navigation change
                        {
                            //loads the destination object into the container ( if there is a container)
                            if (_SelectedChild.Container != null)
                            {
                                // A Type destination is instantiated; any other destination is assigned as it is.
                                _SelectedChild.Container.Content = _SelectedChild.Destination is System.Type
                                    ? Activator.CreateInstance((System.Type)_SelectedChild.Destination)
                                    : _SelectedChild.Destination;
                            }

                            // If this navigation object has a parent, select this object in the parent as well
                            if (Parent != null)
                            {

                                // Selection propagates upward, so the parent's BeforeNavigation
                                // can still cancel at that level.
                                Parent.SelectedChild = this;
                            }

                        }
                        else // This is the case where we are switching users navigation
                        {
                            // Only the root's OnNavigate is called; handlers set on inner items
                            // are not.
                            NavigationObject root = GetRootParent();
                            if (root != null && root.OnNavigate != null)
                            {
                                root.OnNavigate(_SelectedChild, previouslySelectedChild);
                            }
                        }
                    }
                }
                NotifyChange(PropertyNames.SelectedChild);
            }
        }

        private NavigationObject GetRootParent()
        {
            // Returns this item itself when it has no parent.
            NavigationObject root = this;
            if (root != null)
            {
                for (NavigationObject parent = root.Parent; parent != null; parent=parent.Parent)
                {
                    root = parent;
                }
            }
            return root;
        }

        /// <summary>
        /// When selecting a child of a modal window, should the child window be shown as a modal window.
        /// </summary>
        public bool IsModalWindow
        {
            get { return _IsModalWindow; }
            set
            {
                if (_IsModalWindow != value)
                {
                    _IsModalWindow = value;
                    NotifyChange(PropertyNames.IsModelWindow);
                }
            }
        }

        /// <summary>
        /// Sets the owner of the window that needs to be set for showing dialog types that require modal ability. 
        /// NOTE: This is typically a window opened from the main window where the main window then becomes the owner.
        /// </summary>
        public Window WinOwner
        {
            get { return _WinOwner; }
            set
            {
                if (_WinOwner != value)
                {
                    _WinOwner = value;
                    NotifyChange(PropertyNames.WinOwner);
                }
            }
        }
        /// <summary>
        /// Determines if the the item is allowed to be navigated to.
        /// </summary>
        public virtual bool CanNavigateTo
        {
            get
            {
                // False when this item or any ancestor is disabled; enabling this item cannot
                // override a disabled ancestor.
                if (!_CanNavigateTo)
                {
                    return false;
                }
                if (Parent != null)
                {
                    return (Parent.CanNavigateTo);
                }
                return _CanNavigateTo;
            }
            set
            {
                _CanNavigateTo = value;
                NotifyChange("CanNavigateTo");
            }
        }

        public virtual Visibility IsVisible
        {
            get { return _IsVisible; }
            set
            {
                if (_IsVisible != value)
                {
                    _IsVisible = value;
                    NotifyChange(PropertyNames.IsVisible);
                }
            }
        }

        /// <summary>
        /// The parameters to pass to the constructor (if ther are any important/required navigation parameters for the constructor of the view.)
        /// This is only used if the destination type is a window.
        /// </summary>
        public object[] Parameters { get; set; }

        /// <summary>
        ///   This event is fired BEFORE navigation to a child, allows users to block a navigation (so can do an "Are you sure?" type thing
        /// </summary>
        public Action<NavigationObject, BeforeNavigationEventArgs> BeforeNavigation { get; set; } 
        #endregion

        #endregion
       
        public override string ToString()
        {
            // A null Name yields an empty string, which GetFullyQualifiedName skips.
            if (_Name == null)
            {
                return string.Empty;
            }
            return _Name.StringValue;
        }

        /// <summary>
        /// Hook the parent property changed event that will cause this objects fully qualified name to get rebuild so it can be compared
        /// to another fully qualified name to check if it can be navigated to.
        /// </summary>
        private void HookParents()
        {
            // Removing before adding keeps repeated calls from registering twice, since removing
            // an unregistered delegate has no effect. The walk covers the whole subtree.
            if (_Parent != null)
            {
                _Parent.PropertyChanged -= _ParentPropertyChangedHandler;
                _Parent.PropertyChanged += _ParentPropertyChangedHandler;
            }
            if (Children != null)
            {
                foreach (NavigationObject myNavigationObject in Children)
                {
                    myNavigationObject.HookParents();
                }
            }
        }

        protected virtual void RebuildFullyQualifiedName()
        {
            _FullyQualifiedString = GetFullyQualifiedName();
            NotifyChange(PropertyNames.FullyQualifiedName);
        }

        /// <summary>
        /// Returns the string with each navigation object in the hierarchical tree structure to the root of the structure
        /// </summary>
        protected virtual string GetFullyQualifiedName()
        {
            if (Parent == null)
            {
                return ToString();
            }
            // Names are pushed from this item up to the root and popped root first. Empty names
            // are skipped. For example, an unnamed root, then "Settings", then "Audio" gives
            // "Settings>Audio". A parentless item returns its own name with no separator.
            var nameStack = new Stack<string>();
            var item = this as NavigationObject;
            nameStack.Push(item.ToString());
            do
            {
                nameStack.Push(item.Parent.ToString());
                item = item.Parent;
            } while (item.Parent != null);

            var myVal = new StringBuilder();
            while (nameStack.Count > 0)
            {
                var val = nameStack.Pop();
                if (val.Length > 0)
                {
                    myVal.Append(val);
                    myVal.Append(Separator);
                }
            }
            // Removes the separator appended after the last name.
            return myVal.ToString().TrimEnd(Separator);
        }

        /// <summary>
        /// Allow the window to be setup if it is a window.
        ///  If the caller returns false, then the display of the window will be negated
        /// </summary>
        protected virtual bool OnShowWindow(Window window, NavigationObject selectedChild)
        {
            return true;
        }

        protected virtual void OnDialogClosed(Window window, NavigationObject selectedChild)
        {
        }

        /// <summary>
        /// Default handler when the parent is changed.  Sets the fully qualified name so we can compare to another nav object
        /// when checking if we can navigate to the elements.
        /// NOTE: You must rebuild fully qualified name any time the path to this object changes so it can be compared to another nav object fqn.
        /// </summary>
        protected virtual void ParentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string propName = e.PropertyName;
            if (propName != null)
            {
                // Only a change of the parent's Parent, Name or path alters this item's path.
                if (propName.Equals(PropertyNames.Parent) || propName.Equals(PropertyNames.Name)
                    || propName.Equals(PropertyNames.FullyQualifiedName))
                {
                    RebuildFullyQualifiedName();
                }
            }
        }

        protected virtual void LanguageChanged(object sender, EventArgs e)
        {
            // ToString reads Name.StringValue each time, so the path is rebuilt after every
            // language change.
            RebuildFullyQualifiedName();
        }

        protected void NotifyChange(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

		#region special object methods - clone and dispose methods

        protected virtual NavigationObject CloneInstance()
        {
            NavigationObject myClone = null;
            try
            {
                // The true argument allows a non-public parameterless constructor; subclasses need
                // one. The new instance subscribes to language changes through its own
                // constructor.
                myClone = Activator.CreateInstance(GetType(), true) as NavigationObject;
                myClone.IsModalWindow = IsModalWindow;
                myClone.ImageName = ImageName;
                // Name, ToolTipText, Container and Destination are shared by reference, not
                // copied. Parent, SelectedChild, Parameters, WinOwner, NavigationType,
                // NavigationID, CanNavigateTo, IsVisible, IsUsingContainerObjects and both
                // callbacks are not copied.
                myClone.ToolTipText = ToolTipText;
                myClone.Name = Name;
                myClone.Type = Type;
                myClone.ID = ID;
                myClone.Container = Container;
                myClone.Destination = Destination;
                //copy children from this node
                foreach (NavigationObject child in Children)
                {
                    var cloneOfCommand = child.Clone() as NavigationObject;
                    if (cloneOfCommand != null)
                    {
                        // Setting Parent hooks the clone to its new parent's changes and builds
                        // its path.
                        cloneOfCommand.Parent = myClone;
                        myClone.Children.Add(cloneOfCommand);
                    }
                }
                myClone.HookParents(); // ensure that the hierarchy is set so fqn name can be built.
            }
            catch (Exception ex)
            {
                // The exception is handled here, so the caller may receive null or a partly filled
                // clone.
                ExceptionHandler.HandleException(ex);
            }
            return myClone;
        }

        /// <summary>
        /// Clones the command object
        /// NOTE: Default object clone is implemented, calling the CloneInstance method.
        /// Override if the children commands dont need to be cloned
        /// </summary>
        public object Clone()
        {
            return CloneInstance();
        }

        /// <summary>
        /// Dispose method for releasing event handlers and cleaning up the navigation object
        /// </summary>
        public void Dispose()
        {
            Dispose(true); // force managed resource releasing.
        }

        /// <summary>
        /// Dispose of the managed and unmanaged resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // If you need thread safety, use a lock around these  
            // operations, as well as in your methods that use the resource. 
            if (!_IsDisposed)
            {
                // Later calls do nothing.
                if (disposing)
                {
                    // Unhooks from the language manager and from the parent. Children,
                    // PropertyChanged subscribers and OnNavigate are left as they are.
                    ReleaseManagedResources();
                }

                GC.SuppressFinalize(this);
                _IsDisposed = true;
            }
        }

        /// <summary>
        /// Method used to dispose of manged resources, since this class does not implement unmanaged resources
        /// </summary>
        protected virtual void ReleaseManagedResources()
        {
            if (_StringServiceManager != null)
            {
                _StringServiceManager.AfterLanguageChange -= _LanguageChangedHandler;
            }
            if (Parent != null)
            {
                Parent.PropertyChanged -= _ParentPropertyChangedHandler;
            }
            BeforeNavigation = null;
            Container = null;
            Destination = null;
            _Id = string.Empty;
            _Type = string.Empty;
            _Parent = null;
            _Name = null;
            _ToolTipText = null;
            _ImageName = string.Empty;
            _FullyQualifiedString = string.Empty;
            _SelectedChild = null;
            _WinOwner = null;
        }

        #endregion
        #region notification methods

        /// <summary>
        /// The values must equal the property names for bindings to react to them.
        /// </summary>
        private static class PropertyNames
        {
            public const string ID = "ID";
            public const string Type = "Type";
            public const string Parent = "Parent";
            public const string Name = "Name";
            public const string ToolTipText = "ToolTipText";
            public const string ImageName = "ImageName";
            public const string SelectedChild = "SelectedChild";
            public const string IsSelected = "IsSelected";
            public const string IsModelWindow = "IsModelWindow";
            public const string FullyQualifiedName = "FullyQualifiedName";
            public const string WinOwner = "WinOwner";
            public const string IsVisible = "IsVisible";

        }

        #endregion
    }
}
