// The Dooku2 components under the assembly name the configuration's MetaData rows give them: the
// Blackboard host loads a component by "type, assembly" (Configuration, MetaDataInfo.Type), and the
// components are built in several parts, so this assembly forwards each to the part that builds it.
using System.Runtime.CompilerServices;

[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku2.AfgcInitialization))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku2.AfxdfsInitFree))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku2.AutoSteering))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku2.BleDirectReadHandler))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku2.BleDirectWriteHandler))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku2.CalibrationSetup))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku2.CodecSelectAddress))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku2.CorfigCollection))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku2.CustomCommandIDs))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku2.DfsInit))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku2.DfsInitDataRuntime))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku2.DfsInitLayoutItem))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku2.FrequencyLowering))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku2.DeviceSpecificApplicationCalibrationRunTime))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku2.PlatformSettings))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku2.Pnr))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku2.Satisfy))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku2.SatisfyHandler))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku2.Synchronization))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku2.TeleCoilModellerSettings))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku2.WirelessFeatures))]
