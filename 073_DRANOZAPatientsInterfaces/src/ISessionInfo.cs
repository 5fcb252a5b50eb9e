/*
 * Describes one ear side of a session: product, audiogram, stimulus and fitting types, CrosBiCros
 * mode, connection state and serial number. ReceiverData is the only settable member, and
 * HasValidFitting is the sole method.
 */
using DRANOZA.Markets.Products;
using DRANOZA.Patients.Interfaces.Data.Serialization.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace DRANOZA.Patients.Interfaces
{
    public interface ISessionInfo
    {
        Product Product { get; }
        EarSide Side { get; }
        IAudiogram Audiogram { get; }
        StimulusTypes StimulusType { get; }
        FittingTypes FittingType { get; }
        CrosBiCrosModes CrosBiCrosMode { get; }
        bool IsSideConnected { get; }
        string SerialNumber { get; }
        byte[] ReceiverData { get; set; }
        bool HasValidFitting();
        bool IsFlexDevice { get; }
    }
}
