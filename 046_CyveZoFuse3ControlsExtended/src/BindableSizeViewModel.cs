/*
 * Holds a width and a height as bindable doubles. Each setter hands its backing field by reference
 * to the base class's SetProperty.
 */
using CyveZo.Fuse3.Controls.Extended.Interfaces;

namespace CyveZo.Fuse3.Controls.Extended;

public class BindableSizeViewModel : ControlsExtendedBaseViewModel, IBindableSizeViewModel
{
    #region Local Data Members
    
    private double _Width;
    private double _Height;

    #endregion
    
    #region Events/Delegates

    #endregion

    #region Public Properties
    
    /// <summary>
    /// No validation function is passed, so any double, including 0 or a negative value, is stored.
    /// </summary>
    public double Width { get => _Width; set => SetProperty(ref _Width, value); }
    public double Height { get => _Height; set => SetProperty(ref _Height, value); }

    #endregion
    
    #region Constructor

    #endregion

    #region Private Methods

    #endregion

    
    
}
