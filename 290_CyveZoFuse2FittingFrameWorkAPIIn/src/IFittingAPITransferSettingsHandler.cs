/*
 * Declares how settings are carried through temporary active products. These are created for a
 * pair of devices or for a single-side transfer, read back per side, synchronized to an instrument
 * and cleared.
 */
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

public interface IFittingAPITransferSettingsHandler
{
    /// <summary>
    /// Each side supplies its device information and an id. The optional fitting type,
    /// originalTxSide, technology-level flag and upgrade side default to Undefined, None, false and
    /// None.
    /// </summary>
    Task<CommunicationStatusMessage> CreateTempActiveProducts(IDeviceInformation rightDevice, string rightId,
                                                  IDeviceInformation leftDevice, string leftId,
                                                  FittingTypes originalFittingType = FittingTypes.Undefined,
                                                  EarSide originalTxSide = EarSide.None,
                                                  bool isTechnologyLevelChangedFromFitting = false,
                                                  EarSide technologyLevelUpgradeSide = EarSide.None);
    Task<CommunicationStatusMessage> CreateTempActiveProductSideTransfer(EarSide transferFromSide, IDeviceInformation device);
    /// <summary>
    /// Side defaults to EarSide.Both.
    /// </summary>
    void ClearTempProducts(EarSide side = EarSide.Both);
    EarSide GetTempActiveProductSide();
    /// <summary>
    /// The action takes a string and a double for each report. Accessories are included unless
    /// synchronizeAccessories is passed as false.
    /// </summary>
    Task<CommunicationStatusMessage> SynchronizeTempToInstrument(EarSide side, System.Action<string, double> action, bool synchronizeAccessories = true);
    /// <summary>
    /// GetTempProduct and GetTempSessionProduct both return an IActiveProduct for a side, as two
    /// separate accessors.
    /// </summary>
    IActiveProduct GetTempProduct(EarSide side);
    IActiveProduct GetTempSessionProduct(EarSide side);

    /// <summary>
    /// Retrieve accessories of a side
    /// </summary>
    /// <param name="side"></param>
    /// <returns></returns>
    FuseAccessoriesCollection GetAccessories(EarSide side);
    bool IsLegacyTransfer();

}
