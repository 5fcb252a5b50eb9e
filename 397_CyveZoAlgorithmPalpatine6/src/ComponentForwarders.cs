// The Palpatine6 components under the assembly name the configuration's MetaData rows give them: the
// Blackboard host loads a component by "type, assembly" (Configuration, MetaDataInfo.Type), and the
// components are built in several parts, so this assembly forwards each to the part that builds it.
using System.Runtime.CompilerServices;

[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Palpatine6.AdaptiveFeedbackGainCorrection))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Palpatine6.AfgcRecipe))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Palpatine6.AfxdfsCoefficientsRecipe))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Palpatine6.AfxdfsInitFree))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Palpatine6.AfxdfsTuningParameters))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Palpatine6.AutoSteering))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Palpatine6.BleDirectReadHandler))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Palpatine6.CalibrationSetup))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Palpatine6.CorfigCollection))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Palpatine6.CustomCommandIDs))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Palpatine6.Decorr))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Palpatine6.DfsInitDataRuntime))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Palpatine6.InternalDfsInitialization))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Palpatine6.MelodyPlayer))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Palpatine6.PlatformSettings))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Palpatine6.Pnr))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Palpatine6.Satisfy))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Palpatine6.Synchronization))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Palpatine6.TelecoilDfsCoefficientsRecipe))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Palpatine6.TelecoilNoiseGate))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Palpatine6.TeleCoilNoiseReduction))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Palpatine6.Timer))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Palpatine6.TimerEncoders))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Palpatine6.TinnitusSoundGenerator))]
