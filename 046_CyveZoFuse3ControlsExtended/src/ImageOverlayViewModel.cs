/*
 * Holds bindable data for a single overlay placed on an image: content and tooltip objects, the
 * image's width and height, one translation offset, and an X and Y scale. Every setter goes
 * through SetProperty without a validation function, so any double, including 0 or a negative
 * value, is stored as given.
 */
using CyveZo.Fuse3.Controls.Extended.Interfaces;

namespace CyveZo.Fuse3.Controls.Extended;

public class ImageOverlayViewModel : ControlsExtendedBaseViewModel, IImageOverlayViewModel
{

    #region Local Data Members
    
    private object? _Content;
    private object? _ToolTip;
    private double _ImageWidth;
    private double _ImageHeight;
    /// <summary>
    /// There is one offset pair. Both values start at 0.
    /// </summary>
    private double _TranslationX;
    private double _TranslationY;
    private double _ScaleX;
    private double _ScaleY;

    #endregion
    
    #region Events/Delegates

    #endregion

    #region Public Properties

    public object? Content { get => _Content; set => SetProperty( ref _Content, value ); }
    public object? ToolTip { get => _ToolTip; set => SetProperty( ref _ToolTip, value ); }
    public double ImageWidth { get => _ImageWidth; set => SetProperty( ref _ImageWidth, value ); }
    public double ImageHeight { get => _ImageHeight; set => SetProperty( ref _ImageHeight, value ); }
    public double TranslationX { get => _TranslationX; set => SetProperty( ref _TranslationX, value ); }
    public double TranslationY { get => _TranslationY; set => SetProperty( ref _TranslationY, value ); }
    public double ScaleX { get => _ScaleX; set => SetProperty( ref _ScaleX, value ); }
    public double ScaleY { get => _ScaleY; set => SetProperty( ref _ScaleY, value ); }

    #endregion
    
    #region Constructor

    /// <summary>
    /// Scale starts at 1.0, so an untouched overlay is not scaled. Everything else keeps its
    /// default of null or 0.
    /// </summary>
    internal protected ImageOverlayViewModel()
    {
        ScaleX = 1.0;
        ScaleY = 1.0;
    }

    #endregion

    #region Private Methods

    #endregion

    
    
}
