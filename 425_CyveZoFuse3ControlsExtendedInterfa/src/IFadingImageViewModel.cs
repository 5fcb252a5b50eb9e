using System;
using System.Windows.Input;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse3.Controls.Extended.Interfaces;

/// <summary>
/// Image that fades in from its source path.
/// </summary>
public interface IFadingImageViewModel
{
    string SourcePath { get; set; }
    bool IsFadeOn { get; set; }
    ICommand? FadeCompletedCommand { get; set; }
    double FadeTimeInMilliseconds { get; set; }
    double ScaleX { get; set; }
    double ScaleY { get; set; }
    int DecodePixelHeight { get; set; }
    int DecodePixelWidth { get; set; }
    bool IsCached { get; set; }
    Action? LoadedAction { get; set; }
    ILogger? Logger { get; set; }
}
