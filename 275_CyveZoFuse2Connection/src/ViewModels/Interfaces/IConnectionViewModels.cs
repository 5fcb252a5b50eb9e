using CyveZo.Fuse3.Presentation.Interfaces;
using System;

namespace CyveZo.Fuse2.Connection.ViewModels.Interfaces;

/// <summary>
/// The connection flow's view models as their views and states take them.
/// </summary>
public interface IMainConnectionViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IInitializeFittingFromSessionViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IAirlinkUpdateViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IBinauralMismatchViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IChangeFittingTypeInSessionViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IClientDataMismatchViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface ICompressionSelectionViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IConnectHearingInstrumentsViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IConnectionCompletedViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IConnectionFailedViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IConnectionLostViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IDFSCalibrationViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IDetectedDeviceMajorVersionNotSupportedViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IDetectedDevicesDifferentViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IDetectedDevicesMissingViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IDetectedDevicesSwappedViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IDetectionFailedViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IDeviceDetectionWiredViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IDeviceDetectionWirelessViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IDeviceOptionsMismatchViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IDeviceOtherMarketWarningViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IFittingDataMismatchViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IGainAdjustmentPropertiesViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IInitialFitViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IInstrumentSoldViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IInvalidAudiogramViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IInvalidPermanentPinWarningViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IPairedAccessoriesMismatchViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IPinCodeValidationViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IProgramsMismatchViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IReadHearingInstrumentViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IReconfigurationFailedViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IReconfigureSelectionViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IReconfigureViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface ISatisfyCompletedWarningViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface ISatisfyVerificationViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface ISelectedWirelessDeviceErrorViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface ISessionUpdateFromDeviceViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface ISideBarConnectionIconViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface ITechnologyLevelViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IWeblinkDetectionViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IConnectionFlowLostConnectionViewModel : IConnectionLostViewModel
{
}

public interface IConnectViewModel : IBaseViewModel, IDisposable, ILazyInitializable
{
}

public interface ISideBarConnectViewModel : IConnectViewModel
{
}

public interface IConnectButtonSecondaryViewModel : IConnectButtonViewModel
{
}

public interface ISideBarConnectionViewModel : IBaseViewModel, IDisposable, ILazyInitializable
{
}

/// <summary>
/// Lets the view supply how each property item's template is chosen.
/// </summary>
public interface IPhysicalPropertiesViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
    Func<object> ItemTemplateSelectorFunction { get; set; }
}
