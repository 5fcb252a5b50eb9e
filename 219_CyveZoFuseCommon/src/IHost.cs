using System;

namespace CyveZo.Fuse.Common
{
    public interface IHost
    {
        #region Events

        event EventHandler HostClosing;
        // Event is raised when an audiogram was changed. This
        // change may be a new audiogram has been added or an audiogram has been
        // removed.
        event EventHandler AudiogramChanged;

        // Event is raised when a host item has been removed. 
        event EventHandler HostItemRemoved;

        #endregion

        #region Methods

        /// <summary>
        /// The bool results report success; a false return should stop the caller from continuing.
        /// </summary>
        bool OpenHost();
        void CloseHost();
        bool Save();

        bool Load();
        bool LoadAudiograms();
        void SaveAudiograms();

        /// <summary>
        /// Check this before saving or loading fitting data, since a host may be open with no
        /// session present.
        /// </summary>
        bool HasValidFittingSession();

        #endregion
    }

    /// <summary>
    /// XMLData holds the serialized content, and DataType and Version say how Load should read it.
    /// </summary>
    public interface IPersistableHostObject
    {
        #region Properties

        string Version { get; set; }
        HostObjectTypes DataType { get; set; }
        string XMLData { get; set; }

        #endregion

        #region Methods

        void Load(string xml);

        #endregion
    }
}
