using System;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingAPI.Interfaces;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.XPlatform.Curves;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System.Threading.Tasks;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using DRANOZA.Fitting.Preferences;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces
{
    /// <summary>
    /// API interface that handles host operations
    /// </summary>
    public interface IFittingAPIHostHandler
    {
        /// <summary>
        /// Gets or sets the timestamp from left HI.
        /// </summary>
        /// <value>
        /// The timestamp from left HI.
        /// </value>
        DateTimeOffset? TimestampHIDataLeft { get; set; }

        /// <summary>
        /// Gets or sets the timestamp from right HI.
        /// </summary>
        /// <value>
        /// The timestamp from right HI.
        /// </value>
        DateTimeOffset? TimestampHIDataRight { get; set; }

        /// <summary>
        /// Gets or sets the timestamp from  host.
        /// </summary>
        /// <value>
        /// The timestamp from host.
        /// </value>
        DateTimeOffset? TimestampHostData { get; set; }

        /// <summary>
        /// Gets or sets the timestamp from save.
        /// </summary>
        /// <value>
        /// The timestamp from save.
        /// </value>
        DateTimeOffset? TimestampSave { get; set; }

        /// <summary>
        /// Gets a value indicating whether [has fitting data].
        /// </summary>
        /// <value>
        /// <c>true</c> if [has fitting data]; otherwise, <c>false</c>.
        /// </value>
        Task<bool> HasFittingData { get; }

        /// <summary>
        /// Gets or sets the host.
        /// </summary>
        /// <value>
        /// The host.
        /// </value>
        IHost Host { get; set; }

        /// <summary>
        /// Placeholder programs kept per ear; left and right are separate and must be set
        /// independently.
        /// </summary>
        IProgram LeftDummyProgram { get; set; }

        IProgram RightDummyProgram { get; set; }

        /// <summary>
        /// Selects the patient and session by ids without user interaction; guid and
        /// sessionDateTime may be null.
        /// </summary>
        Task<bool> SelectTransparently(long patientId, long sessionId, Guid? guid, DateTimeOffset? sessionDateTime);

        /// <summary>
        /// Loads from host.
        /// </summary>
        Task<CommunicationStatusMessage> LoadFromHost();

        /// <summary>
        /// Loads the audiograms.
        /// </summary>
        /// <param name="patient">The patient.</param>
        /// <param name="loadMostRecent">if set to <c>true</c> [load most recent].</param>
        Task LoadAudiograms(IPatient patient = default, bool loadMostRecent = false);

        /// <summary>
        /// Loads the product programs.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="satisfyUseSessionSide">The select side for satisfy test data from instrument/session.</param>
        /// <param name="useInstrumentAudiogramSide">The use instrument audiogram.</param>
        /// <param name="useSessionAudiogramSide">The use session audiogram.</param>
        Task<CommunicationStatusMessage> LoadFittingDataToSession(
            EarSide side = EarSide.Both,
            EarSide satisfyUseSessionSide = EarSide.None,
            EarSide useInstrumentAudiogramSide = EarSide.None,
            EarSide useSessionAudiogramSide = EarSide.None);

        /// <summary>
        /// Sets the last saved time stamp.
        /// </summary>
        void SetTimeStampSave();

        /// <summary>
        /// Saves to host.
        /// </summary>
        Task<CommunicationStatusMessage> SaveToHost(bool isCloudSession, bool isLegacy = false, bool setTimeStamp = true, string fastviewReportName = "");

        /// <summary>
        /// Determines whether [host is available].
        /// </summary>
        /// <returns>
        /// True : If present
        /// False : If not.
        /// </returns>
        Task<bool> IsHostAvailable();

        /// <summary>
        /// Indicates whether the the host is loading
        /// </summary>
        bool IsHostLoading { get; }

        /// <summary>
        /// Indicates whether the host is loaded
        /// </summary>
        bool IsHostLoaded { get; }

        /// <summary>
        /// terminate host.
        /// </summary>
        Task TerminateHost();

        /// <summary>
        /// Determines whether this instance [can load from host].
        /// </summary>
        /// <returns>true : if patient DOB is available, false otherwise.</returns>
        Task<HostLoadData> CanLoadFromHost();

        /// <summary>
        /// Signal NOAH team that an external switch patient request was accepted
        /// </summary>
        Task SignalNoahSwitchPatientAccepted(bool isAccepted);

        /// <summary>
        /// Signal NOAH team that an external disconnect request was accepted
        /// </summary>
        Task SignalNoahDisconnectAccepted(bool isAccepted);

        /// <summary>
        /// Returns if Fuse2 session is inside host environment
        /// </summary>
        bool HasLegacyFittingData { get; }

        /// <summary>
        /// Reports whether host data has unsaved changes, for use before switching patient or
        /// closing.
        /// </summary>
        bool IsHostDirty();

        /// <summary>
        /// True when the session comes from the cloud; SaveToHost takes the same distinction as its
        /// isCloudSession argument.
        /// </summary>
        bool HasCloudSession { get; }

        /// <summary>
        /// Reloads the audiogram from Noah, for use after NoahHostAudiogramChanged is raised.
        /// </summary>
        Task ReloadAudiogramFromNoahAsync();

        /// <summary>
        /// Overload that loads a specific stored session by id instead of choosing data by ear
        /// side.
        /// </summary>
        Task<CommunicationStatusMessage> LoadFittingDataToSession(uint sessionId);

        /// <summary>
        /// Asynchronous because the patient id is read from the host.
        /// </summary>
        Task<long> GetCurrentPatientId();

        /// <summary>
        /// Raises HostDataChanged for subscribers.
        /// </summary>
        void NotifyHostDataChanged();

        /// <summary>
        /// Audiograms of the loaded patient per ear; either may be absent until audiograms are
        /// loaded.
        /// </summary>
        IAudiogram AudiogramLeft { get; }

        IAudiogram AudiogramRight { get; }

        /// <summary>
        /// Information about the existing session for each ear, read after a host load.
        /// </summary>
        IExistingSessionInformation LeftSessionInformation { get; }

        IExistingSessionInformation RightSessionInformation { get; }

        /// <summary>
        /// Clears the loaded product for one ear only; the other ear keeps its product.
        /// </summary>
        void ClearLoadedProductForSide(EarSide side);

        /// <summary>
        /// Returns the side or sides that were fitted in the stored session.
        /// </summary>
        EarSide GetFittedSide();

        /// <summary>
        /// Converts between the legacy and the new data layout; the two calls go in opposite
        /// directions and must not be swapped.
        /// </summary>
        void PrepareLegacyToNew();

        void PrepareNewToLegacy();

        /// <summary>
        /// Returns the action id and the audiogram session id given by Noah, as plain integers.
        /// </summary>
        int GetNoahLaunchActionID();

        int GetNoahAudiogramSessionId();

        /// <summary>
        /// Sets the device data timestamp for the given side, stored as TimestampHIDataLeft or
        /// TimestampHIDataRight.
        /// </summary>
        void SetHiTimeStamp(EarSide side);

        /// <summary>
        /// Stores extended patient information in the host asynchronously.
        /// </summary>
        Task SetPatientExtendedInfo(IPatientExtendedInfo extendedInfo);

        /// <summary>
        /// Returns the stored serial number for the given connected side.
        /// </summary>
        string GetFittedSerialNumber(EarSide connectedSide);

        /// <summary>
        /// Saves which session was last fitted for the given ear.
        /// </summary>
        Task SaveLastFittedSessionInfo(EarSide side);

        /// <summary>
        /// Looks up the fitted receiver data by device serial number.
        /// </summary>
        DetectableReceiverData GetFittedReceiverData(string deviceSerialNumber);

        /// <summary>
        /// Returns the stored device information and product for the given ear.
        /// </summary>
        IDeviceInformation GetFittedDeviceInformation(EarSide side);

        /// <summary>
        /// Setups the noah callback.
        /// </summary>
        void SetupNoahCallback();

        /// <summary>
        /// Returns the product that was fitted for the given ear.
        /// </summary>
        IProduct GetFittedProduct(EarSide earSide);

        /// <summary>
        /// Reads the active product for one ear from the database, not from the current session.
        /// </summary>
        ActiveProduct GetActiveProductFromDB(EarSide side);

        /// <summary>
        /// Gets the target rule of the fitted instrument
        /// </summary>
        RulePrefValue GetFittedTargetRule();
        /// <summary>
        /// Returns the stimulus type stored with the fitted instrument, next to
        /// GetFittedTargetRule.
        /// </summary>
        StimulusTypes GetFittedStimulusType();
    }
}
