/*
 * Holds one speaker calibration entry for binding. The constructor resolves the action, name and
 * level string ids to ObjectNames through the string service. It also turns the sound and
 * background file names into full paths under folders read from configuration preferences. Only
 * IsActive raises PropertyChanged; the other properties are set here or by callers without
 * notification.
 */
using System;
using System.ComponentModel;
using System.IO;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.SoundPlayer.Player
{
#pragma warning disable RA1004
    public class SpeakerCalibration : INotifyPropertyChanged
#pragma warning restore RA1004
    {
        #region members

        /// <summary>
        /// Both services are used only during construction and must be non-null whenever a
        /// non-empty id or file name is passed.
        /// </summary>
        private readonly IConfigMan _ConfigMan;
        private readonly IStringServiceManager _StringServiceManager;

#pragma warning disable RA1004
        public event PropertyChangedEventHandler PropertyChanged;

        public ObjectName Action { get; set; }

        public ObjectName Name { get; set; }

        public ObjectName Level { get; set; }

        public string SoundPath { get; set; }

        private bool _IsActive;
        /// <summary>
        /// The setter raises the change on every assignment, even when the value is unchanged.
        /// </summary>
        public bool IsActive
        {
            get => _IsActive;
            set
            {
                _IsActive = value;
                NotifyChange("IsActive");
            }
        }

        public string Background { get; set; }
#pragma warning restore RA1004
        #endregion

        #region contructors

#pragma warning disable RA1004
        public SpeakerCalibration(string soundfile, string actionId, string nameId, string levelId, string background,
            IStringServiceManager stringService, IConfigMan configManager)
#pragma warning restore RA1004
        {
            _StringServiceManager = stringService;
            _ConfigMan = configManager;

            Action = GetString(actionId);
            Name = GetString(nameId);
            Level = GetString(levelId);
            // MultiMediaFilePath and ImagePath are preference keys whose values serve as base
            // folders, so the given file name is combined with the configured folder.
            SoundPath = GetFullPath("MultiMediaFilePath", soundfile);
            Background = GetFullPath("ImagePath", background);
        }

        #endregion


        #region methods

        /// <summary>
        /// Gets a configurable file from ConfigMan
        /// </summary>
        /// <param name="key">key defined in ConfigMan</param>
        /// <param name="file">filename</param>
        /// <returns></returns>
        private string GetFullPath(string key, string file)
        {
            // A null or empty file name gives a null path without consulting configuration.
            if (string.IsNullOrEmpty(file))
            {
                return null;
            }

            return Path.Combine(_ConfigMan.GetApplicationPreference(key), file);
        }

        /// <summary>
        /// Get string ObjectName by id
        /// </summary>
        /// <param name="stringId"></param>
        /// <returns></returns>
        private ObjectName GetString(string stringId)
        {
            // A null or empty id yields null without calling the string service.
            if (string.IsNullOrEmpty(stringId))
            {
                return null;
            }

            return _StringServiceManager.GetString(stringId);
        }

        /// <summary>
        /// changing any property needs to notify
        /// </summary>
        /// <param name="name"></param>
        private  void NotifyChange(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
