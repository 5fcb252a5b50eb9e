/*
 * Media element contract: get-only play/pause, stop and close commands supplied by the
 * implementation, settable source and stretch options, and read-only playing state, duration and
 * position, the latter two as seconds in double.
 */
using System;
using System.Windows.Input;

namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableMediaElementViewModel : IBindableFrameworkElementViewModel
    {
        ICommand PlayPauseCommand { get; }
        ICommand StopCommand { get; }
        ICommand CloseCommand { get; }
        bool IsPlayFirstFrame { get; set; }
        bool IsPlaying { get; }
        MediaState LoadedBehavior { get; set; }
        bool ScrubbingEnabled { get; set; }
        Uri Source { get; set; }
        Stretch Stretch { get; set; }
        StretchDirection StretchDirection { get; set; }
        double DurationInSeconds { get; }
        double PositionInSeconds { get; }
    }
}
