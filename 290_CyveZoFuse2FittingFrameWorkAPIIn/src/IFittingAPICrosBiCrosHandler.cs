/*
 * Declares the contract for CROS/BiCROS fitting, in which one ear is the Tx side and the other the
 * Rx side. It exposes the current sides and lets callers turn the feature on and off. It also
 * covers choosing, forcing and swapping the Tx side, adjusting microphone balance, and setting
 * mute across all programs. Reconcile aligns the session with target devices, fitting type and Tx
 * side.
 */
using CyveZo.Fuse2.Domain;
using CyveZo.XPlatform.ADL;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

public interface IFittingAPICrosBiCrosHandler
{
    EarSide RxSide { get; }

    EarSide TxSide { get; }

    bool CrosBiCrosAvailable();

    bool CrosBiCrosEnabled();

    int GetMicCrosBalance();

    Task SetMicCrosBalance(int value);

    /// <summary>
    /// setActiveProducts defaults to true and alwaysPublish to false.
    /// </summary>
    Task SetTxSide(EarSide side, bool setActiveProducts = true, bool alwaysPublish = false);

    /// <summary>
    /// With the default EarSide.None, no Tx side is passed in.
    /// </summary>
    Task EnableCrosBiCros(EarSide txSide = EarSide.None);

    Task DisableCrosBiCros();

    EarSide DetermineTxSide();

    /// <summary>
    /// The right product comes first here and in Reconcile; the overload above takes no products.
    /// </summary>
    EarSide DetermineTxSide(IProduct rightProduct, IProduct leftProduct);

    bool IsTxSide(EarSide side);

    bool IsTxDevice(EarSide side);

    bool IsCrosTxSupported(EarSide side);

    Task ProcessFeaturesForCros(bool preserveAccessories = false);

    bool HasRestrictedByCrosFeatures();

    Task ProcessNewProgramFeaturesForCros(int programIndex);

    Task SwapTxRxSides();

    void SetCrosValueToDevices();

    Task Reconcile(IProduct targetRightDevice, IProduct targetLeftDevice, FittingTypes targetFittingType, EarSide targetTxSide);
            
    bool AreCrosSupportedDevices(IProduct leftProduct, IProduct rightProduct);

    Task SetGainsForTxSide();

    bool IsCrosWithForcedTxSide();

    Dictionary<long, IObservation> CalculateObservations(ADLPropertiesBase leftProperties, ADLPropertiesBase rightProperties);

    bool IsSessionWithCrosSupportedDevices();

    Task SetForcedTxSide();
    void SyncCrosModeToDevices();
    bool HasCrosBiCros(EarSide side);
    /// <summary>
    /// It derives a mode from the availability and enabled flags together with the mode the device
    /// reports.
    /// </summary>
    CrosBiCrosModes GetCrosModeFromDevice(bool crosAvailable, bool crosEnabled, CrosBiCrosModes deviceCrosMode);
    bool GetCrosMuteFeatureValue();
    Task SetCrosMuteFeatureValueOnAllPrograms(bool isMuted);
}
