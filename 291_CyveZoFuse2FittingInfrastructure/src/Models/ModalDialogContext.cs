/*
 * Carries the data a modal audiogram dialog works on: the right and left point collections,
 * whether each side's audiogram was imported, a select-mode flag, the allowed frequencies with
 * their min and max, and a free Context object.
 */
using System.Collections.ObjectModel;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.FittingInfrastructure.Models
{
    public class ModalDialogContext
    {
        public ObservableCollection<IPoint> RightCollection { get; set; }
        public ObservableCollection<IPoint> LeftCollection { get; set; }
        public bool WasRightAudiogramImported { get; set; }
        public bool WasLeftAudiogramImported { get; set; }
        public bool IsAudiogramSelectMode { get; set; }
        public short[] AllowedFrequences { get; set; }
        public short MinFrequency { get; set; }
        public short MaxFrequency { get; set; }
        public object Context { get; set; }
    }
}
