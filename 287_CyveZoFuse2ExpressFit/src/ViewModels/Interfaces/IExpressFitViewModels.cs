using CyveZo.Fuse3.Component.Interfaces;

namespace CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces
{
    /// <summary>
    /// The express-fit screens' view models as their views take them.
    /// </summary>
    public interface IExpressFitMainViewModel : IFullScreenViewModel { }
    public interface IAudiogramSelectionViewModel : IFullScreenViewModel { }
    public interface IBinauralMismatchViewModel : IFullScreenViewModel { }
    public interface ICompressionSelectionViewModel : IFullScreenViewModel { }
    public interface IConnectHearingInstrumentsViewModel : IFullScreenViewModel { }
    public interface IConnectionFailedViewModel : IFullScreenViewModel { }
    public interface IDFSCalibrationViewModel : IFullScreenViewModel { }
    public interface IDetectedDeviceMajorVersionNotSupportedViewModel : IFullScreenViewModel { }
    public interface IDetectionFailedViewModel : IFullScreenViewModel { }
    public interface IDeviceDetectionWiredViewModel : IFullScreenViewModel { }
    public interface IDeviceDetectionWirelessViewModel : IFullScreenViewModel { }
    public interface IFirmwareUpdateMismatchViewModel : IFullScreenViewModel { }
    public interface IGainAdjustmentPropertiesViewModel : IFullScreenViewModel { }
    public interface IInitialFitViewModel : IFullScreenViewModel { }
    public interface IInvalidAudiogramViewModel : IFullScreenViewModel { }
    public interface ILostConnectionViewModel : IFullScreenViewModel { }
    public interface IMissingCommunicationDeviceViewModel : IFullScreenViewModel { }
    public interface IPinCodeValidationViewModel : IFullScreenViewModel { }
    public interface IReceiverConnectionLostViewModel : IFullScreenViewModel { }
    public interface IReconfigurationFailedViewModel : IFullScreenViewModel { }
    public interface IReconfigureSelectionViewModel : IFullScreenViewModel { }
    public interface IReconfigureViewModel : IFullScreenViewModel { }
    public interface ISaveViewModel : IFullScreenViewModel { }
    public interface ISelectedWirelessDeviceErrorViewModel : IFullScreenViewModel { }
    public interface IVerifyCommunicationDeviceViewModel : IFullScreenViewModel { }
}
