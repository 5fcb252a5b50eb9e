/*
 * Holds the picture file names that FamiliarSoundsOverlay appends to its configured folder path,
 * and the dB borders between the severity bands that SeverityOfLoss draws.
 */
using System;
using System.Windows.Ink;

namespace CyveZo.Fuse.UI.CustomChartBase
{
    public sealed class ChartConstants
    {
        public const String BIRDS = "Birds_v1.png";
        public const String DOG = "Dog_v1.png";
        public const String MOTORCYCLE = "Motorcycle_v1.png";
        public const String PIANO = "Piano_v1.png";
        public const String PHONE = "Phone_v1.png";
        public const String TALKING = "Talking_v1.png";
        public const String WATER = "Water_v1.png";
        public const String WHISPER = "Whispering_v1.png";
    }

    public sealed class FamiliarSoundsConstants
    {
        /// <summary>
        /// Borders rise with severity, and each border after the first ends one SeverityOfLoss band
        /// and starts the next.
        /// </summary>
        public const int MildTopBorder = 25;
        public const int MildModerateBorder = 40;
        public const int ModerateSevereBorder = 70;
        public const int SevereProfoundBorder = 90;
    }
}
