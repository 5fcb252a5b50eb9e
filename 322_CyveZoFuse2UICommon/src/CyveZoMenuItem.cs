/*
 * Holds the bindable state of one menu entry: title, icon, tooltip, command, check and enabled
 * flags, a notification count and a tree of child entries. Each observable property stores its
 * value through Prism's SetProperty, which raises PropertyChanged only when the value differs, so
 * bound views refresh. Location, IsLocation, ID, ParentID, SortIndex, Command, Parent and
 * PrepareAction are plain auto-properties and raise nothing. The constructor gives each new item
 * an empty child list, title-press closing, and enabled and visible flags, and equality rests on
 * ID alone.
 */
using CyveZo.Fuse3.Theme.Interfaces;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Mvvm;

namespace CyveZo.Fuse2.UICommon;

public class CyveZoMenuItem : BindableBase, ICyveZoMenuItem
{
    #region Properties - Location

    public HamburgerMenuLocation Location { get; set; }
    public bool IsLocation { get; set; }

    #endregion

    public string? ID { get; set; }
    public string? ParentID { get; set; }

    /// <summary>
    /// Only derived classes can change this; the constructor sets it true and the toggle-switch
    /// item sets it false.
    /// </summary>
    public bool CloseOnTitlePress { get; protected set; }

    public int SortIndex { get; set; }

    #region ICyveZoMenuItem

    private bool _IsSeparator;
    public bool IsSeparator 
    { 
        get 
        {
            return _IsSeparator;
        }
        set 
        {
            SetProperty(ref _IsSeparator, value);
        }
    }

    private ObjectName? _Title;
    public ObjectName? Title
    {
        get
        {
            return _Title;
        }

        set
        {
            SetProperty(ref _Title, value);
        }
    }

    private object? _Icon;
    public object? Icon
    {
        get
        {
            return _Icon;
        }

        set
        {
            SetProperty(ref _Icon, value);
        }
    }

    private ObjectName? _ToolTip;
    public ObjectName? ToolTip
    {
        get
        {
            return _ToolTip;
        }
        set 
        {
            SetProperty(ref _ToolTip, value);
        }
    }

    private bool _ShowToolTipOnDisabled;

    public bool ShowToolTipOnDisabled
    {
        get { return _ShowToolTipOnDisabled; }
        set { SetProperty(ref _ShowToolTipOnDisabled, value); }
    }

    private bool _ShowToolTipOnEnabled;

    public bool ShowToolTipOnEnabled
    {
        get { return _ShowToolTipOnEnabled; }
        set { SetProperty(ref _ShowToolTipOnEnabled, value); }
    }

    /// <summary>
    /// Virtual; the toggle-switch item overrides it to copy the command onto its switch. Setting it
    /// raises no change notification.
    /// </summary>
    public virtual ICommand? Command { get; set; }

    private object? _CommandParameter;

    public object? CommandParameter
    {
        get { return _CommandParameter; }

        set 
        { 
            SetProperty(ref _CommandParameter, value);

            Command?.CanExecute(_CommandParameter);
        }
    }

    private ObservableCollection<ICyveZoMenuItem> _Children;
    public ObservableCollection<ICyveZoMenuItem>? Children
    {
        get
        {
            return _Children;
        }
        set 
        {
            SetProperty(ref _Children, value);
        }
    }

    /// <summary>
    /// Plain reference with no notification; adding an item to Children does not set its Parent
    /// here.
    /// </summary>
    public ICyveZoMenuItem? Parent { get; set; }

    public Func<Task>? PrepareAction { get; set; }

    /// <summary>
    /// Derived from NotificationCount and has no field of its own, so it depends on that setter to
    /// announce its changes.
    /// </summary>
    public bool IsNotificationsVisible
    {
        get
        {
            return NotificationCount > 0;
        }
    }

    private int _NotificationCount;

    public int NotificationCount
    {
        get { return _NotificationCount; }
        set 
        {
            SetProperty(ref _NotificationCount, value);
            // Raised on every set, even when SetProperty saw no change. For example, setting 3
            // over 0 flips IsNotificationsVisible from false to true, and a negative count keeps
            // it false.
            RaisePropertyChanged(nameof(IsNotificationsVisible));
        }
    }

    private bool _IsChecked;
    /// <summary>
    /// Virtual; the toggle-switch item overrides it to mirror each value onto its switch.
    /// </summary>
    public virtual bool IsChecked 
    { 
        get 
        {
            return _IsChecked;
        }
        set 
        {
            SetProperty(ref _IsChecked, value);
        }
    }

    private bool _IsCheckable;
    public bool IsCheckable
    {
        get
        {
            return _IsCheckable;
        }
        set
        {
            SetProperty(ref _IsCheckable, value);
        }
    }

    private bool _IsEnabled;
    public bool IsEnabled
    {
        get
        {
            return _IsEnabled;
        }
        set
        {
            SetProperty(ref _IsEnabled, value);
        }
    }

    private bool _IsCollapsedWhenDisabled;
    public bool IsCollapsedWhenDisabled
    {
        get
        { 
            return _IsCollapsedWhenDisabled; 
        }
        set 
        { 
            SetProperty(ref _IsCollapsedWhenDisabled, value); 
        }
    }

    private bool _IsLoading;
    public bool IsLoading
    {
        get
        {
            return _IsLoading;
        }
        set
        {
            SetProperty(ref _IsLoading, value);
        }
    }

    private string? _InputGestureText;

    public string? InputGestureText
    {
        get { return _InputGestureText; }
        set { SetProperty(ref _InputGestureText, value); }
    }

    private string? _AutomationId;

    public string? AutomationId
    {
        get { return _AutomationId; }
        set { SetProperty(ref _AutomationId, value); }
    }
    
    private bool _IsVisible;

    public bool IsVisible
    {
        get { return _IsVisible; }
        set { SetProperty(ref _IsVisible, value); }
    }

    #endregion ICyveZoMenuItem

    public CyveZoMenuItem()
    {
        // Assigned through the property so Children starts empty rather than null, and new items
        // can take children at once.
        Children = new ObservableCollection<ICyveZoMenuItem>();
        CloseOnTitlePress = true;
        // These fields are written directly, so the defaults raise no PropertyChanged; nothing can
        // be bound to the item before construction finishes.
        _IsEnabled = true;
        _IsVisible = true;
        AutomationId = string.Empty;
    }

    /// <summary>
    /// Returns null when there is no title.
    /// </summary>
    public override string? ToString()
    {
        return Title?.ToString();
    }

    public override bool Equals(object? obj)
    {
        // Items match only when the other object is a CyveZoMenuItem, a subclass included, with
        // the same non-null ID. An item whose ID is null equals nothing, not even itself, and
        // Title and SortIndex play no part.
        return obj != null && ID != null && obj is CyveZoMenuItem && ((CyveZoMenuItem)obj).ID == ID;
    }

    public override int GetHashCode()
    {
        // ID?.GetHashCode() yields an int?, so 31 times it is null when ID is null, and the
        // SortIndex hash is used instead. For example, a null ID with SortIndex 4 gives 4.
        return (31 * ID?.GetHashCode()) ?? SortIndex.GetHashCode();
    }
}
