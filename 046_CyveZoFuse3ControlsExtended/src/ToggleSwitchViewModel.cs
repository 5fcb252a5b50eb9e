/*
 * A toggle switch is a check box view model that keeps its checked state in a bool of its own. The
 * explicit interface property and the public nullable IsChecked share _IsChecked. Both setters
 * also write the value to the base class's IsChecked, so the base keeps the same value.
 */
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;

namespace CyveZo.Fuse3.Controls.Extended;

public class ToggleSwitchViewModel<T> : BindableCheckBoxViewModel<T>, IToggleSwitchViewModel<T>
{
    #region Local Data Members
    
    private bool _IsChecked;
    private readonly bool _IsThreeState;

    #endregion
    
    #region Events/Delegates

    #endregion

    #region Public Properties
    
    /// <summary>
    /// Reached only through an IToggleSwitchViewModel&lt;T&gt; reference. It writes the private
    /// field first, then the base property.
    /// </summary>
    bool IToggleSwitchViewModel<T>.IsChecked 
    { 
        get => _IsChecked;
        set
        {
            SetProperty( ref _IsChecked, value );
            base.IsChecked = value;
        }
    }
    
    /// <summary>
    /// Hides the base IsChecked with the same bool? type. The getter converts the stored bool, so
    /// it never returns null.
    /// </summary>
    public new bool? IsChecked 
    { 
        get => _IsChecked;
        set
        {
            // The setter reads value.Value, so assigning null throws InvalidOperationException.
            // The interface setter below stores the same bool again and sets the base property
            // before this setter's own base assignment.
            SetProperty( ref _IsChecked, value.Value );
            ( ( IToggleSwitchViewModel<T> )this ).IsChecked = value.Value;
            base.IsChecked = value;
        }
    }

    /// <summary>
    /// _IsThreeState is readonly and the constructor leaves it unset, so this property always
    /// reports false.
    /// </summary>
    public bool IsThreeState { get => _IsThreeState; }
    
    #endregion
    
    #region Constructor

    protected internal ToggleSwitchViewModel()
    {
    }

    #endregion

    #region Private Methods

    #endregion

}

public class ObjectToggleSwitchViewModel : ToggleSwitchViewModel<object>, IObjectToggleSwitchViewModel
{
    #region Constructor

    protected internal ObjectToggleSwitchViewModel()
    {
    }

    #endregion
}
