/*
 * Scales a WPF application's font-size and control-height resources to the size of a window,
 * building on the DynamicFontSizing base, which receives minimum and maximum screen sizes.
 * CreateFontSizeKey fills FontSizeKey with a normal and a large size for each text role, taken
 * from BrandFontSizes unless the caller's dictionary overrides that key. Start hooks the window's
 * size and state events. Each event restarts a 250 ms timer and records the window's actual size,
 * so a burst of resizes leads to a single update. When the timer fires, UpdateFonts runs on the
 * dispatcher, gets each size from the base-class SetFontSize, and writes it and the derived
 * heights into Application.Current.Resources.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using CyveZo.Fuse3.Theme.WPF.BrandThemes;

namespace CyveZo.Fuse3.Theme.WPF;

public class DynamicFontSizingWPF : DynamicFontSizing, IDisposable
{
    #region Private Fields

    /// <summary>
    /// Debounce timer: every window event restarts it, and Timer_Elapsed stops it, so it fires once
    /// after events settle.
    /// </summary>
    private readonly Timer _Timer;
    private Window _Window;
    private bool _IsStarted;
    /// <summary>
    /// Actual window size captured at the latest size or state event; the timer callback reads it.
    /// </summary>
    private Tuple<double, double> _LastSize;
    /// <summary>
    /// Size used when Start gets no window or RestoreFonts gets no size.
    /// </summary>
    private Tuple<double, double> _DefaultMinScreenSize = new Tuple<double, double>(1024, 738);

    #endregion

    #region Public Constructors

    /// <summary>
    /// Uses a 1024x738 minimum and a 1920x1080 maximum screen size.
    /// </summary>
    public DynamicFontSizingWPF(Dictionary<string, double>? updatedFontSizes = null) :
        this(new Tuple<double, double>(1024, 738),
             new Tuple<double, double>(1920, 1080),
             updatedFontSizes)
    {
    }

    public DynamicFontSizingWPF(Tuple<double, double> minScreenSize,
                                Tuple<double, double> maxScreenSize,
                                Dictionary<string, double>? updatedFontSizes = null) : base(minScreenSize, maxScreenSize)
    {
        CreateFontSizeKey(updatedFontSizes);
        // The timer is created idle; nothing handles Elapsed until Start subscribes.
        _Timer = new Timer(250);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// With no window, attaches to Application.Current.MainWindow and applies fonts for the default
    /// minimum size rather than that window's size. Handlers are attached only while not started,
    /// so repeated calls do not subscribe twice.
    /// </summary>
    public void Start(Window window = null)
    {
        _Window = window;
        Tuple<double, double> size = null;

        if (_Window == null)
        {
            _Window = Application.Current.MainWindow;
            size = _DefaultMinScreenSize;
        }
        else
        {
            size = new Tuple<double, double>(_Window.Width, _Window.Height);
        }

        if (!_IsStarted && _Window != null)
        {
            _Timer.Elapsed += Timer_Elapsed;
            UpdateFonts(size);
            _Window.SizeChanged += Window_SizeChanged;
            _Window.StateChanged += Window_StateChanged;
            _IsStarted = true;
        }
    }

    /// <summary>
    /// Falls back to MainWindow when no window was stored. Removing the Elapsed handler means a
    /// tick that is still pending no longer updates fonts.
    /// </summary>
    public void Stop()
    {
        if (_Window == null)
        {
            _Window = Application.Current.MainWindow;
        }

        if (_IsStarted && _Window != null)
        {
            _Timer.Elapsed -= Timer_Elapsed;
            _Window.SizeChanged -= Window_SizeChanged;
            _Window.StateChanged -= Window_StateChanged;
            _IsStarted = false;
        }
    }

    /// <summary>
    /// Rebuilds FontSizeKey without overrides, discarding the constructor's dictionary, then
    /// reapplies fonts at the given size or at the default minimum.
    /// </summary>
    public void RestoreFonts(Tuple<double, double> size = null)
    {
        CreateFontSizeKey();
        UpdateFonts(size ?? _DefaultMinScreenSize);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// A null size does nothing.
    /// </summary>
    public void UpdateFonts(Tuple<double, double> size)
    {
        if (size != null)
        {
            UpdateIndependentFont("H1FontSize", size);
            UpdateH2("H2FontSize", size);
            UpdateIndependentFont("H3FontSize", size);
            UpdateElement("ElementFontSize", size);
            UpdateIndependentFont("BodyFontSize", size);
            UpdateIndependentFont("LabelFontSize", size);
        }
    }

    /// <summary>
    /// The computed size is written only when positive.
    /// </summary>
    public void UpdateIndependentFont(string key, Tuple<double, double> size)
    {
        var fontSize = SetFontSize(size, key);
        if (fontSize > 0)
        {
            SetResource(key, fontSize);
        }
    }

    /// <summary>
    /// The derived heights track the H2 size. For example, 20 gives NavigationHeight 37 and
    /// GridViewColumnHight 32.
    /// </summary>
    public void UpdateH2(string key, Tuple<double, double> size)
    {
        var fontSize = SetFontSize(size, key);
        if (fontSize > 0)
        {
            SetResource(key, fontSize);
        }

        var size2 = fontSize + 17;
        if (size2 > 0)
        {
            SetResource("NavigationHeight", size2);
        }


        var size3 = fontSize + 12;
        if (size3 > 0)
        {
            SetResource("GridViewColumnHight", size3);
        }
    }

    /// <summary>
    /// Derives control heights from the element font size. For example, 14 gives RadioCheckHeight
    /// 16, SwitchHeight 25, SmallButtonHeight 20, EntryHeight 26, LargeButtonHeight 30 and both
    /// combo box heights 22.
    /// </summary>
    public void UpdateElement(string key, Tuple<double, double> size)
    {
        var fontSize = SetFontSize(size, key);
        if (fontSize > 0)
        {
            SetResource(key, fontSize);
        }


        var size2 = fontSize + 2;
        if (size2 > 0)
        {
            SetResource("RadioCheckHeight", size2);
            SetResource("SwitchHeight", size2 + 9);
        }

        size2 = fontSize + 6;
        if (size2 > 0)
        {
            SetResource("SmallButtonHeight", size2);
        }

        // Entry and large-button heights build on the small-button height (fontSize + 6), not on
        // fontSize directly.
        var size3 = size2 + 6;
        if (size3 > 0)
        {
            SetResource("EntryHeight", size3);
        }

        size3 = size2 + 10;
        if (size3 > 0)
        {
            SetResource("LargeButtonHeight", size3);
        }

        size2 = fontSize + 8;
        if (size2 > 0)
        {
            SetResource("ComboBoxHeight", size2);
            SetResource("ComboBoxItemHeight", size2);
        }
    }

    /// <summary>
    /// Only replaces keys the application resources already contain; a key that is absent is
    /// skipped without error, so the theme dictionaries must define every key used here.
    /// </summary>
    public void SetResource(string resourceKey, object value)
    {
        if (Application.Current.Resources.Contains(resourceKey))
        {
            Application.Current.Resources[resourceKey] = value;
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Unhooks the events before releasing the timer.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        Stop();
        _Timer.Dispose();
    }

    /// <summary>
    /// Returns the override for fontKey when the dictionary has one; otherwise returns the brand
    /// default passed in.
    /// </summary>
    private double GetFontSize(string fontKey, double fontSize, Dictionary<string, double> updatedFontSizes)
    {
        if (updatedFontSizes != null)
        {
            return updatedFontSizes.ContainsKey(fontKey) ? updatedFontSizes[fontKey] : fontSize;
        }

        return fontSize;
    }

    private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        RestartRefresh();
    }

    private void Window_StateChanged(object sender, EventArgs e)
    {
        RestartRefresh();
    }

    /// <summary>
    /// Stopping and then starting resets the 250 ms interval, so the update waits until 250 ms
    /// after the last event. The event handlers pass no window, so the size is read from _Window.
    /// </summary>
    private void RestartRefresh(Window window = null)
    {
        _Timer.Stop();
        _Timer.Start();
        UpdateLastSize(window);
    }

    private void UpdateLastSize(Window window)
    {
        window = window ?? _Window;
        if (window != null)
        {
            // ActualWidth and ActualHeight give the rendered size, whereas Start reads the Width
            // and Height properties.
            _LastSize = new Tuple<double, double>(window.ActualWidth, window.ActualHeight);
        }
        else
        {
            _LastSize = new Tuple<double, double>(0, 0);
        }
    }

    /// <summary>
    /// Runs on a thread-pool thread. Stopping the timer prevents a repeat tick, and BeginInvoke
    /// moves the update to the UI thread that owns the application resources. _LastSize is read
    /// when the queued action runs.
    /// </summary>
    void Timer_Elapsed(object sender, ElapsedEventArgs e)
    {
        _Timer.Stop();
        Application.Current.Dispatcher.BeginInvoke(new Action(() => UpdateFonts(_LastSize)));
    }

    /// <summary>
    /// Builds six entries, each holding a normal key, a large key and their sizes, with every size
    /// resolved through GetFontSize.
    /// </summary>
    private void CreateFontSizeKey(Dictionary<string, double> updatedFontSizes = null)
    {
        FontSizeKey = new List<FontSizeKey>
        {
            new("H1FontSize",
                "H1LargeFontSize",
                GetFontSize("H1FontSize",
                            BrandFontSizes.H1FontSize,
                            updatedFontSizes),
                GetFontSize("H1LargeFontSize",
                            BrandFontSizes.H1LargeFontSize,
                            updatedFontSizes)),
            new("H2FontSize",
                "H2LargeFontSize",
                GetFontSize("H2FontSize",
                            BrandFontSizes.H2FontSize,
                            updatedFontSizes),
                GetFontSize("H2LargeFontSize",
                            BrandFontSizes.H2LargeFontSize,
                            updatedFontSizes)),
            new("H3FontSize",
                "H3LargeFontSize",
                GetFontSize("H3FontSize",
                            BrandFontSizes.H3FontSize,
                            updatedFontSizes),
                GetFontSize("H3LargeFontSize",
                            BrandFontSizes.H3LargeFontSize,
                            updatedFontSizes)),
            new("ElementFontSize",
                "ElementLargeFontSize",
                GetFontSize("ElementFontSize",
                            BrandFontSizes.ElementFontSize,
                            updatedFontSizes),
                GetFontSize("ElementLargeFontSize",
                            BrandFontSizes.ElementLargeFontSize,
                            updatedFontSizes)),
            new("BodyFontSize",
                "BodyLargeFontSize",
                GetFontSize("BodyFontSize",
                            BrandFontSizes.BodyFontSize,
                            updatedFontSizes),
                GetFontSize("BodyLargeFontSize",
                            BrandFontSizes.BodyLargeFontSize,
                            updatedFontSizes)),
            new("LabelFontSize",
                "LabelLargeFontSize",
                GetFontSize("LabelFontSize",
                            BrandFontSizes.LabelFontSize,
                            updatedFontSizes),
                GetFontSize("LabelLargeFontSize",
                            BrandFontSizes.LabelLargeFontSize,
                            updatedFontSizes))
        };
    }
    #endregion
}
