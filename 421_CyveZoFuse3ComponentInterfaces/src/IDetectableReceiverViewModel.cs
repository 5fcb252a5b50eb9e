using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.Fuse3.Component.Interfaces
{
    /// <summary>
    /// Text of a detected or simulated receiver: its type, size and power level.
    /// </summary>
    public interface IDetectableReceiverViewModel : ITextViewModel
    {
        IStringServiceManager StringServiceManager { get; }
        IDetectableReceiverInformationViewModel ToolTipViewModel { get; }
        IRunViewModel Type { get; }
        IRunViewModel Size { get; }
        IRunViewModel PowerLevel { get; }
        ISpanViewModel SizeAndPowerLevel { get; }
        IRunViewModel Suffix { get; }
        bool IsFrom { get; set; }
        bool IsChanged { get; set; }
        ObjectName ReceiverPowerLevelTranslated { get; }
        ObjectName FullName { get; }
        string SerialNumber { get; set; }
        void ClearData();
        void InitializeData();
        void UpdateReceiverPowerLevelTranslated();
        void UpdateReceiverFullName();
        ObjectName GetMaRIEMarketingName();
        void SetAllFontSizes(FontSize fontSize);
        void SetReceiverData(ReceiverData receiverData);
        void SetSimulatedReceiverDataFromProduct(IProduct product, EarSide side = EarSide.None, TubeFeatureValue currentTube = null);
        ObjectName GetReceiverWarningToolTip(ReceiverMismatchState receiverMismatchState);
        bool IsMaRIEReceiver(IProduct product);
    }
}
