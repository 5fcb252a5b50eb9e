/*
 * Carries the bindable settings of a fading image. Every setter goes through SetProperty. The
 * numeric setters also pass a validation function, which returns null for an accepted value and a
 * message otherwise. The constructor binds those functions before it assigns defaults, because the
 * default assignments already run through the validated setters. LoadedAction and Logger are plain
 * properties outside that mechanism.
 */
using System.Windows.Input;
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse3.Controls.Extended;

public class FadingImageViewModel : ControlsExtendedBaseViewModel, IFadingImageViewModel
{
    #region Local Data Members
    
    private string _SourcePath;
    private bool _IsFadeOn;
    private ICommand? _FadeCompletedCommand;
    
    /// <summary>
    /// Each validator is stored once as a field, so every set passes the same delegate instance to
    /// SetProperty.
    /// </summary>
    private readonly Func<double, string?> _FadeTimeInMillisecondsValidationFunction;
    private double _FadeTimeInMilliseconds;

    private readonly Func<double, string?> _ScaleXValidationFunction;
    private double _ScaleX;
    
    private readonly Func<double, string?> _ScaleYValidationFunction;
    private double _ScaleY;
    
    private readonly Func<int, string?> _DecodePixelHeightValidationFunction;
    private int _DecodePixelHeight;
    
    private readonly Func<int, string?> _DecodePixelWidthValidationFunction;
    private int _DecodePixelWidth;
    
    private bool _IsCached;
    

    #endregion
    
    #region Events/Delegates

    #endregion

    #region Public Properties
    
    public string SourcePath
    {
        get => _SourcePath;
        set => SetProperty( ref _SourcePath, value );
    }
    
    public bool IsFadeOn
    {
        get => _IsFadeOn;
        set => SetProperty( ref _IsFadeOn, value );
    }
    
    public ICommand? FadeCompletedCommand
    {
        get => _FadeCompletedCommand;
        set => SetProperty( ref _FadeCompletedCommand, value );
    }

    public double FadeTimeInMilliseconds
    {
        get => _FadeTimeInMilliseconds;
        set => SetProperty( ref _FadeTimeInMilliseconds, value, _FadeTimeInMillisecondsValidationFunction );
    }
    
    public double ScaleX
    {
        get => _ScaleX;
        set => SetProperty( ref _ScaleX, value, _ScaleXValidationFunction );
    }
    
    public double ScaleY
    {
        get => _ScaleY;
        set => SetProperty( ref _ScaleY, value, _ScaleYValidationFunction );
    }
    
    public int DecodePixelHeight
    {
        get => _DecodePixelHeight;
        set => SetProperty( ref _DecodePixelHeight, value, _DecodePixelHeightValidationFunction );
    }
    
    public int DecodePixelWidth
    {
        get => _DecodePixelWidth;
        set => SetProperty( ref _DecodePixelWidth, value, _DecodePixelWidthValidationFunction );
    }

    public bool IsCached
    {
        get => _IsCached;
        set => SetProperty( ref _IsCached, value );
    }
    
    /// <summary>
    /// Plain auto-properties: unlike the others, they bypass SetProperty and any validation.
    /// </summary>
    public Action? LoadedAction { get; set; }
    public ILogger? Logger { get; set; }

    #endregion
    
    #region Constructor

    internal protected FadingImageViewModel()
    {
        // This binding must come first. The assignments below call setters that pass these fields
        // to SetProperty, and the fields would still be null without it.
        _FadeTimeInMillisecondsValidationFunction = ValidateFadeTimeInMilliseconds;
        _ScaleXValidationFunction = ValidateScaleX;
        _ScaleYValidationFunction = ValidateScaleY;
        _DecodePixelHeightValidationFunction = ValidateDecodePixelHeight;
        _DecodePixelWidthValidationFunction = ValidateDecodePixelWidth;
        
        // Defaults are an empty path, fade off, 1000 ms and a scale of 1.0 on each axis, with
        // caching on. DecodePixelHeight and DecodePixelWidth stay 0, which their validators
        // accept.
        SourcePath = string.Empty;
        IsFadeOn = false;
        FadeTimeInMilliseconds = 1000;
        ScaleX = 1.0;
        ScaleY = 1.0;
        IsCached = true;
    }
    
    

    #endregion

    #region Private Methods
    
    /// <summary>
    /// Written as !(value &lt; 0.0), so NaN also counts as valid, because NaN &lt; 0 is false. For
    /// example, -5 gets the message, while 0 and 250 pass.
    /// </summary>
    private string? ValidateFadeTimeInMilliseconds( double value ) => !( value < 0.0 ) ? null : $"{nameof( FadeTimeInMilliseconds )} must be greater than or equal to 0";
    /// <summary>
    /// Zero is the only rejected scale. Negative values such as -1 pass, as they do for ScaleY.
    /// </summary>
    private string? ValidateScaleX( double value ) => value != 0.0 ? null : $"{nameof( ScaleX )} must not equal 0";
    private string? ValidateScaleY( double value ) => value != 0.0 ? null : $"{nameof( ScaleY )} must not equal 0";
    /// <summary>
    /// 0 is allowed. For example, -1 is rejected, and the same rule applies to width.
    /// </summary>
    private string? ValidateDecodePixelHeight( int value ) => value >= 0 ? null : $"{nameof( DecodePixelHeight )} must be greater than or equal to 0";
    private string? ValidateDecodePixelWidth( int value ) => value >= 0 ? null : $"{nameof( DecodePixelWidth )} must be greater than or equal to 0";

    #endregion

    
    
}
