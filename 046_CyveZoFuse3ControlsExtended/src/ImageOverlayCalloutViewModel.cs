/*
 * Holds bindable data for a callout drawn over an image: content and tooltip objects, the image's
 * width and height, two translation points (X1, Y1) and (X2, Y2), and an X and Y scale. Every
 * setter goes through SetProperty without a validation function. Any double, including 0 or a
 * negative value, is therefore stored as given, unlike the scale checks in FadingImageViewModel.
 */
using CyveZo.Fuse3.Controls.Extended.Interfaces;

namespace CyveZo.Fuse3.Controls.Extended;

public class ImageOverlayCalloutViewModel : ControlsExtendedBaseViewModel, IImageOverlayCalloutViewModel
{
    #region Local Data Members

    private object? _Content;
    private object? _ToolTip;
    private double _ImageWidth;
    private double _ImageHeight;
    /// <summary>
    /// There are two offset pairs here, where ImageOverlayViewModel has a single
    /// TranslationX/TranslationY. All four start at 0.
    /// </summary>
    private double _TranslationX1;
    private double _TranslationY1;
    private double _TranslationX2;
    private double _TranslationY2;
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
    public double TranslationX1 { get => _TranslationX1; set => SetProperty( ref _TranslationX1, value ); }
    public double TranslationY1 { get => _TranslationY1; set => SetProperty( ref _TranslationY1, value ); }
    public double TranslationX2 { get => _TranslationX2; set => SetProperty( ref _TranslationX2, value ); }
    public double TranslationY2 { get => _TranslationY2; set => SetProperty( ref _TranslationY2, value ); }
    public double ScaleX { get => _ScaleX; set => SetProperty( ref _ScaleX, value ); }
    public double ScaleY { get => _ScaleY; set => SetProperty( ref _ScaleY, value ); }

    #endregion
    
    #region Constructor

    /// <summary>
    /// Scale starts at 1.0, so an untouched callout is not scaled. Every other member keeps its
    /// default of null or 0.
    /// </summary>
    internal protected ImageOverlayCalloutViewModel()
    {
        ScaleX = 1.0;
        ScaleY = 1.0;
    }

    #endregion

    #region Private Methods

    #endregion

    
    
}
