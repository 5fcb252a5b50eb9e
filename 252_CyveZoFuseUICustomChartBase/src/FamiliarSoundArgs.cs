/*
 * Event data that keeps an image path and the sound category found in it: the constructor stores
 * the path, then maps it to a FamiliarSounds value by file name, falling back to None.
 */
using System;

namespace CyveZo.Fuse.UI.CustomChartBase {

    public enum FamiliarSounds {
        None,
        Birds,
        Dog,
        Motorcycle,
        Piano,
        Phone,
        Talking,
        Water,
        Whisper
    }



    public class FamiliarSoundEventArgs : EventArgs {

        #region Constructors
        public FamiliarSoundEventArgs(string imageSource) {
                ImageSource = imageSource;
                ImageEnum = GetFamiliarEnumFromFileName(imageSource);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Tests are case-sensitive substring checks run in a fixed order, so the first listed name
        /// found anywhere in the path wins. The Whisper value is matched by the file name
        /// 'Whispering_v1.png'. A null path throws on the first Contains call.
        /// </summary>
        private FamiliarSounds GetFamiliarEnumFromFileName(string imageSource) {
            if (imageSource.Contains("Birds_v1.png")) return FamiliarSounds.Birds;
            if (imageSource.Contains("Dog_v1.png")) return FamiliarSounds.Dog;
            if (imageSource.Contains("Motorcycle_v1.png")) return FamiliarSounds.Motorcycle;
            if (imageSource.Contains("Piano_v1.png")) return FamiliarSounds.Piano;
            if (imageSource.Contains("Phone_v1.png")) return FamiliarSounds.Phone;
            if (imageSource.Contains("Talking_v1.png")) return FamiliarSounds.Talking;
            if (imageSource.Contains("Water_v1.png")) return FamiliarSounds.Water;
            if (imageSource.Contains("Whispering_v1.png")) return FamiliarSounds.Whisper;
            return FamiliarSounds.None;
        }
        #endregion

        #region Properties
        public string ImageSource { get; private set; }
        public FamiliarSounds ImageEnum { get; private set; }
        #endregion

    }

}
