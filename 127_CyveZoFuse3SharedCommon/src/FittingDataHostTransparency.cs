/*
 * Declares data-shape interfaces and no behavior. A program holds feature entries, an environment
 * string, short gain offsets and an index. A remote setting holds programs for one ear side, and a
 * questionnaire holds answer entries. A device description exposes identity, pairing, battery and
 * signal state, along with events that report changes.
 */
using System.Collections.Generic;
using System.Numerics;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Shared.Common;

public interface IProgramModel
{
    public ICollection<IFeatureModel> Features { get; set; }
    public string Environment { get; set; }
    public short[] GainOffsets { get; set; }

    public short ProgramIndex { get; set; }

}

public interface IFeatureModel
{
    public string FeatureId { get; set; }
    public string FeatureStringId { get; set; }
    public string Value { get; set; }
}

public interface IFilters
{
    /// <summary>
    /// BigInteger, from System.Numerics, has no fixed size, so these filter values are not limited
    /// to 64 bits, whereas lEV is a long.
    /// </summary>
    BigInteger lPP { get; set; }
    BigInteger lFF { get; set; }
    long lEV { get; set; }
    BigInteger lBR { get; set; }
}

public interface IQuestionnaireModel
{
    public string QuestionTitleId { get; set; }
    public ICollection<IAnswerModel> QuestionAnswerList { get; set; }
}

public interface IAnswerModel
{
    public bool IsSelectedAnswer { get; set; }
}

public interface IRemoteSettingModel
{
    public ICollection<IProgramModel> Programs { get; set; }
    public EarSide Side { get; set; }
}

public interface IDeviceInformation
{
    string SerialNumber { get; }

    StringVersion DeviceName { get; }
    int OptionsForDevice { get; }
    int PrivateLabel { get; }
    string NetworkAddress { get; }
    string OtherNetworkAddress { get; }
    PairedState NetworkPairedState { get; }
    EarSide ConnectedSide { get; }
    DateTimeOffset DateModified { get; }
    bool IsBleDevice { get; }
    bool IsPhonePairedNotConnectible { get; }
    bool IsTimedOutNotConnectible { get; }
    int SignalStrength { get; }
    string AuthenticationToken { get; set; }
    CyveZo.XPlatform.BleIdentifier.DeviceConfiguration CurrentConfiguration { get; }
    void UpdateValuesFromFittingNode();
    bool IsDeviceCharging { get; }
    int BatteryLevel { get; }
    void SetSide(EarSide side);
    void ClearSerialNumber();
    string Address { get; }
    string DeviceId { get; }
    bool IsDetectableReceiverSupported { get; }
    bool IsSimulated { get; }
    bool IsInDFUMode { get; }
    bool IsFlexDevice { get; }
    DetectableReceiverData ReceiverData { get; set; }
    byte[] BleDeviceIdentity { get; }

    /// <summary>
    /// These events are parameterless Actions, so a handler learns only that something changed and
    /// must read the matching property to get the new state.
    /// </summary>
    event Action ReceiverStatusChanged;
    event Action ChargingStatusChanged;
    event Action PhonePairingStatusChanged;
    event Action BootStatusChanged;
    event Action BatteryLevelChanged;
    event Action SignalStrengthChanged;
    event Action ButtonPushed;
    /// <summary>
    /// Dispose is declared directly because the interface does not derive from IDisposable. A using
    /// statement therefore cannot take an IDeviceInformation unless the object is cast to
    /// IDisposable.
    /// </summary>
    void Dispose();
}
