using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.Fuse3.Component.Interfaces
{
    /// <summary>
    /// Full name of an instrument: family, model, form factor, configuration and receiver.
    /// </summary>
    public interface IFullNameViewModel : IObjectItemsViewModel
    {
        IRunViewModel Family { get; }
        IRunViewModel Model { get; }
        IRunViewModel FormFactor { get; }
        ITextViewModel Configuration { get; }
        IRunViewModel Tube { get; }
        IRunViewModel DeviceConfiguration { get; }
        IObjectItemsViewModel IconWithDescription { get; }
        MaterialItem Icon { get; }
        ITextViewModel IconDescription { get; }
        IDetectableReceiverViewModel DetectableReceiverViewModel { get; }
        void RefreshInlines();
        void SetIconVisibility(bool isVisible);
        void SetHasConfiguration(bool hasConfiguration);
        void ClearConfigurationData();
        void InitializeFromProductAndDeviceCalibration(IProduct product, IDeviceCalibration deviceCalibration, bool hasConfiguration = false, ObjectName tubeLength = null, EarSide side = EarSide.None, bool isFlexDevice = false);
        void InitializeForSimulatedDetectableReceiver(IProduct product, bool hasConfiguration, ObjectName tubeLength);
        void SetDetectableReceiverData(ReceiverData receiverData);
        void SetSimulatedDetectableReceiver(IProduct product, EarSide side, TubeFeatureValue currentTube);
    }
}
