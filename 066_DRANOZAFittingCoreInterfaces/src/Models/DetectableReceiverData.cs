using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;

using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace DRANOZA.Fitting.Core.Interfaces.Models;
/// <summary>
/// Record equality covers every property. InitialReceiver is held as its own copy so that changes
/// to CurrentReceiver leave the baseline intact.
/// </summary>
public record DetectableReceiverData : IDeepCloneable
{
    #region Props
    public string ReceiverRomVersion { get; set; }

    /// <summary>
    /// This Method verifies if the Receiver connected is Valid
    /// </summary>
    public bool IsValidReceiverAttached()
    {
        // Needs both an attached receiver and a valid CRC. A null status counts as not valid.
        if (ReceiverStatus?.IsReceiverAttached ?? false)
        {
            return ReceiverStatus?.IsCRCValid ?? false;
        }
        return false;
    }

    public bool CalibrationRequiredForMaRIE { get; set; }

    /// <summary>
    /// Evaluates whether the Receiver Side has been changed
    /// </summary>
    public bool IsSideChanged()
    {
        var isSideChanged = false;

        // Without both a baseline and a current receiver, no change is reported.
        if (CurrentReceiver != null && InitialReceiver != null)
        {
            isSideChanged = !(CurrentReceiver.Side == InitialReceiver.Side);
        }

        return isSideChanged;
    }

    /// <summary>
    /// Evaluates whether the Receiver PowerLevel has been changed
    /// </summary>
    public bool IsPowerLevelChanged()
    {
        var isPowerLevelChanged = false;

        if (CurrentReceiver != null && InitialReceiver != null)
        {
            isPowerLevelChanged = !(CurrentReceiver.PowerLevel == InitialReceiver.PowerLevel);
        }

        return isPowerLevelChanged;
    }

    /// <summary>
    /// Evaluates whether the Receiver SerialNumber has been changed
    /// </summary>
    public bool IsSerialNumberChanged()
    {
        var isSerialNumberChanged = false;

        if (CurrentReceiver != null && InitialReceiver != null)
        {
            isSerialNumberChanged = !(CurrentReceiver.SerialNumber == InitialReceiver.SerialNumber);
        }

        return isSerialNumberChanged;
    }

    /// <summary>
    /// Evaluates whether the Receiver TubeLength has been changed
    /// </summary>
    public bool IsTubeLengthChanged()
    {
        var isTubeLengthChanged = false;

        if (CurrentReceiver != null && InitialReceiver != null)
        {
            isTubeLengthChanged = !(CurrentReceiver.TubeLength == InitialReceiver.TubeLength);
        }

        return isTubeLengthChanged;
    }

    /// <summary>
    /// Determine whether the Receiver Type has been changed
    /// </summary>
    public bool IsReceiverTypeChanged()
    {
        var isReceiverTypeChanged = false;

        if (CurrentReceiver != null && InitialReceiver != null)
        {
            isReceiverTypeChanged = !(CurrentReceiver.ReceiverType == InitialReceiver.ReceiverType);
        }

        return isReceiverTypeChanged;
    }

    /// <summary>
    /// Evaluates whether the Receiver has been replaced by another Receiver altogether
    /// </summary>
    public bool IsReceiverChanged()
    {
        var isReceiverChanged = false;

        if (CurrentReceiver != null && InitialReceiver != null)
        {
            // Relies on ReceiverData's own Equals, so it can report a change that the single-field
            // checks above do not.
            isReceiverChanged = !CurrentReceiver.Equals(InitialReceiver);
        }

        return isReceiverChanged;
    }

    /// <summary>
    /// Evaluates whether the Receiver is <b>NOT</b> supported type
    /// </summary>
    public bool IsAttachedReceiverNotCompatible()
    {
        // Only true for an attached receiver with a valid CRC. A bad CRC is reported by
        // IsValidReceiverAttached, not here.
        return
                ReceiverStatus != null &&
                ReceiverStatus.IsReceiverAttached &&
                ReceiverStatus.IsCRCValid &&
                !ReceiverStatus.IsRomVersionSupported;
    }

    /// <summary>
    /// Gets the initial receiver data attached to the device.
    /// </summary>
    /// <value>
    /// The initial receiver.
    /// </value>
    public ReceiverData? InitialReceiver { get; set; }

    /// <summary>
    /// Gets the current receiver data attached to the device.
    /// </summary>
    /// <value>
    /// The current receiver.
    /// </value>
    public ReceiverData? CurrentReceiver { get; set; }

    /// <summary>
    /// Overall information about Receriver
    /// </summary>
    public ReceiverStatus? ReceiverStatus { get; set; }

    /// <summary>
    /// The Ear Side of the attached Receiver, as a <see cref="EarSide"/>
    /// </summary>
    public EarSide CurrentReceiverSide => CurrentReceiver?.Side.ToEarSide() ?? default;

    /// <summary>
    /// Gets the receiver side as a <see cref="EarSide"/>
    /// </summary>
    /// <value>
    /// The receiver side.
    /// </value>
    public EarSide InitialReceiverSide => InitialReceiver?.Side.ToEarSide() ?? default;
    #endregion Props

    #region Ctors
    /// <summary>
    /// Initializes a new instance of the <see cref="DetectableReceiverData"/> class.
    /// </summary>
    public DetectableReceiverData()
    { }

    /// <summary>
    /// Initializes a new instance of the <see cref="DetectableReceiverData"/> class.
    /// </summary>
    /// <param name="receiverData">The receiver data.</param>
    /// <param name="receiverStatus">The receiver status.</param>
    /// <param name="initialReceiverData">Optional, The initial receiver data.</param>
    public DetectableReceiverData(ReceiverData? receiverData, ReceiverStatus? receiverStatus, ReceiverData? initialReceiverData = null)
    {
        // The current receiver is kept as given; only the baseline is cloned.
        CurrentReceiver = receiverData;

        if (initialReceiverData != null)
        {
            InitialReceiver = CloneReceiverData(initialReceiverData);
        }
        else
        {
            // With no explicit baseline, the current receiver becomes the baseline, so every
            // change check starts out false.
            AcceptReceiverData();
        }

        ReceiverStatus = receiverStatus;
        // Text copy that CorrectRomVersionAfterDeserialization turns back into
        // CurrentReceiver.RomVersion.
        ReceiverRomVersion = receiverData?.RomVersion?.ToString();
    }
    #endregion Ctors

    #region public methods
    /// <summary>
    /// Set Current DetectableReceiverData
    /// </summary>
    /// <param name="receiverData"></param>
    /// <param name="receiverStatus"></param>
    public void SetCurrentDetectableReceiverData(ReceiverData? receiverData, ReceiverStatus? receiverStatus)
    {
        // Only the first call sets the baseline; later calls update just the current receiver and
        // status.
        if (InitialReceiver == null)
        {
            InitialReceiver = CloneReceiverData(receiverData);
        }
        CurrentReceiver = receiverData;
        ReceiverStatus = receiverStatus;
        ReceiverRomVersion = receiverData?.RomVersion?.ToString();
    }

    /// <summary>
    /// Set Initial ReceiverData
    /// </summary>
    /// <param name="receiverData"></param>
    public void SetInitialReceiverData(ReceiverData? receiverData)
    {
        // Null is ignored, so an existing baseline is kept. The object is stored as given, not
        // cloned.
        if (receiverData != null)
        {
            InitialReceiver = receiverData;
        }
    }

    /// <summary>
    /// Accepts the receiver data.
    /// </summary>
    public void AcceptReceiverData()
    {
        // Makes the current receiver the new baseline. With no current receiver, the old baseline
        // stays.
        if (CurrentReceiver != null)
        {
            InitialReceiver = CloneReceiverData(CurrentReceiver);
        }
    }

    /// <summary>
    /// Rejects the current receiver data and replaces with the initial
    /// </summary>
    public void RejectCurrentReceiverData()
    {
        if (InitialReceiver != null)
        {
            // The copy keeps the current and initial receivers from being the same instance.
            CurrentReceiver = CloneReceiverData(InitialReceiver);
        }
    }
    #endregion public methods

    #region Helpers
    private ReceiverData? CloneReceiverData(ReceiverData? receiverData)
    {
        if (receiverData == null)
        {
            return null;
        }
        // Deep copy through a byte round trip, so the copy shares no state with the source. Only
        // what ToBytes writes and FromBytes reads carries over.
        return ReceiverData.FromBytes(receiverData.ToBytes(), receiverData.TransducerDataVersion);
    }
    #endregion Helpers

    #region Deserialization
    public void CorrectRomVersionAfterDeserialization()
    {
        if (CurrentReceiver != null && !string.IsNullOrEmpty(ReceiverRomVersion))
        {
            // An empty or missing string is skipped. A string that is not a valid version makes
            // the Version constructor throw.
            CurrentReceiver.RomVersion = new Version(ReceiverRomVersion);
        }
    }
    #endregion Deserialization
}
