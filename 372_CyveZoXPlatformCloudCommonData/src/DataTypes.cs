using System;

namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// The short values are the stored and exchanged codes. Renumbering a member changes how
    /// existing packages are read.
    /// </summary>
    public enum RemotePackageDataTypeRSR : short
    {
        Undefined = -1,
        RSRQuestionaire = 0,
        RSRSettings = 1,
        RSRMessage = 2,
    }

    public enum RemotePackageDataTypeRFT : short
    {
        Undefined = -1,
        RFTDispenser = 0,
        RFTRestore = 1,
        RFTUpdate = 2,
        RFTSettings = 3,
        Audiogram = 4,
        SelfFitting = 5,
    }

    public enum RemotePackageDataTypeRFU : short
    {
        Undefined = -1,
        RemoteFirmwareUpdate = 0,
        RemoteFirmwareRestore = 1,
    }

    /// <summary>
    /// Uses the same numbers as VisibilityStatus, so converting one to the other by a cast keeps
    /// the meaning.
    /// </summary>
    public enum RSRVisibilityStatus : short
    {
        Undefined = 0,
        New = 100,
        Read = 101,
        Hidden = 102,
    }

    public enum VisibilityStatus : short
    {
        Undefined = 0,
        New = 100,
        Read = 101,
        Hidden = 102,
    }

    public enum RemotePackageDataTypeContent : short
    {
        Undefined = -1,
        DataStorageConsent = 0,
        ADLRawData = 1,
        ADLSettings = 2,
        AppMyUsage = 3,
        DeviceHistoryRecord = 4,
        LicenceUpdate = 5,
        MyFavourites = 6,
        /// <summary>
        /// Value 7 is not assigned here; leave the numbering as it is because these codes are
        /// shared with the service.
        /// </summary>
        SNRData = 8,
        ReceiverData = 9,
        ReceiverStatus = 10

    }


    public enum RemoteFineTuningAuthPackageType : short
    {
        RFTAuthenticationPackageInitial = 1,
        RFTFittingBlockPackage = 2
    }

    public enum TelekeyStatus : int
    {
        Undefined = 0,
        Active = 1,
        Revoked = 2,
        Expired = 3,
        InvalidHearingInstrument = 4,
        SiteKeyRequired = 5
    }

    public enum TelekeyPlanType : int
    {
        Undefined = 0,
        Calender = 1,
        CallTime = 2,
        Unlimited = 3
    }

    public enum SNRRecordStatus : int
    {
        undefined = 0,
        Posted = 1,
        Retrieved = 2
    }

    /// <summary>
    /// Zero is the default value, so a status that was never set reads as UnKnown.
    /// </summary>
    public enum TAFSWConnectionStatus : int
    {
        UnKnown = 0,
        Connected = 1,
        Disconnected = 2
    }

    public enum TAAppConnectionStatus : int
    {
        UnKnown = 0, // Default value
        Connected = 1, // User pressed Call button and call is ready / Initiated from HA App
        Disconnected = 2, // User pressed End buton / Initiated from HA App
        PatientNotified = 3, // After the Push notification is sent
        CallReceived = 4, // After the Push notification is received
        CallAccepted = 5, // User pressed Calback button/ Initiated from JALLERIX
        CallRejected = 6, // User pressed Busy button/ Initiated from JALLERIX
        Cancelled = 7,
    }

    /// <summary>
    /// Bit flags: reasons can be combined with bitwise OR, so every new member needs its own power
    /// of two. UnKnown (0) is the value when no reason is set.
    /// </summary>
    [Flags]
    public enum TAAppRejectedReasonCode : int
    {
        UnKnown = 0, // Default value
        UserDeclined = 1, // User Declined Call
        Timedout = 2, // Call Time expired
        PermissionsDenied = 4, // Permission Denied
        IsInActiveCall = 8, // JALLERIX in call
        DoNotDisturb = 16, // Not allowed for the moment
        Error = 32, // Other error
    }
}
