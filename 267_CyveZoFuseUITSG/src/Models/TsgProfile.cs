/*
 * Holds a fixed table of TSG noise profiles. Each entry pairs low-cut and high-cut frequency
 * setting IDs with a noise level, and callers find entries in the static Definitions list by Id.
 */
namespace CyveZo.Fuse.UI.Tsg.Models
{
    using System.Collections.Generic;

    public class TsgProfile  
    {
        public string Id { get; set; }
        public string LowCut { get; set; }
        public string HighCut { get; set; }
        public short NoiseLevel { get; set; }

        /// <summary>
        /// Four entries with distinct Ids. A LowCut of Off marks the two profiles that have no
        /// low-cut setting.
        /// </summary>
        public static readonly List<TsgProfile> Definitions = new List<TsgProfile>
            {
                new TsgProfile { Id = "HighToneNoise", LowCut = Frequency.F750Hz, HighCut = Frequency.F6000Hz, NoiseLevel = 58 },
				new TsgProfile { Id = "WhiteNoise", LowCut = Frequency.F500Hz, HighCut = Frequency.F6000Hz, NoiseLevel = 55 },
				new TsgProfile { Id = "SpeechNoise", LowCut = Frequency.Off, HighCut = Frequency.F2000Hz, NoiseLevel = 55 },
				new TsgProfile { Id = "PinkNoise", LowCut = Frequency.Off, HighCut = Frequency.F6000Hz, NoiseLevel = 45 }
            };

        /// <summary>
        /// Nested frequency ID strings used to fill Definitions; Definitions uses only some of
        /// them.
        /// </summary>
        static class Frequency
        {
            public const string F6000Hz = "F6000Hz";
            public const string F5000Hz = "F5000Hz";
            public const string F4000Hz = "F4000Hz";
            public const string F3000Hz = "F3000Hz";
            public const string F2000Hz = "F2000Hz";
            public const string F1500Hz = "F1500Hz";
            public const string F1000Hz = "F1000Hz";
            public const string F750Hz = "F750Hz";
            public const string F500Hz = "F500Hz";
            public const string Off = "Off";
        }
    }
}
