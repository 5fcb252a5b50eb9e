using System.ComponentModel;
using System.IO;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// One speaker of the speaker configuration: its calibration noise, its labels and background
    /// picture (found under the MultiMediaFilePath and ImagePath preferences), and whether it is
    /// playing.
    /// </summary>
    public class SpeakerCalibration : INotifyPropertyChanged
    {
        private bool _IsActive;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObjectName Action { get; set; }

        public ObjectName Name { get; set; }

        public ObjectName Level { get; set; }

        public string SoundPath { get; set; }

        public string Background { get; set; }

        public bool IsActive
        {
            get { return _IsActive; }
            set
            {
                _IsActive = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActive"));
            }
        }

        public SpeakerCalibration(string soundfile, string actionId, string nameId, string levelId, string background)
        {
            Action = GetString(actionId);
            Name = GetString(nameId);
            Level = GetString(levelId);
            SoundPath = GetFullPath("MultiMediaFilePath", soundfile);
            Background = GetFullPath("ImagePath", background);
        }

        /// <summary>
        /// No file gives no path (the speaker plays nothing).
        /// </summary>
        private static string GetFullPath(string key, string file)
        {
            return string.IsNullOrEmpty(file) ? null : Path.Combine(ConfigMan.Instance.GetAppPreference(key), file);
        }

        private static ObjectName GetString(string stringId)
        {
            return string.IsNullOrEmpty(stringId) ? null : ConfigMan.Instance.StrServiceManager.GetString(stringId);
        }
    }
}
