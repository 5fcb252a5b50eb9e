// The Dooku1 components under the assembly name the configuration's MetaData rows give them: the
// Blackboard host loads a component by "type, assembly" (Configuration, MetaDataInfo.Type), and the
// components are built in several parts, so this assembly forwards each to the part that builds it.
using System.Runtime.CompilerServices;

[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku1.AutoSteering))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku1.BleDirectReadHandler))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku1.BleDirectWriteHandler))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku1.CalibrationSetup))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku1.CodecSelectAddress))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku1.CorfigCollection))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku1.CustomCommandIDs))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku1.DfsInitialization))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku1.GainModel))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku1.HighFrequencyShifter))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku1.InputMode))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku1.MelodyPlayer))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku1.PlatformSettings))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku1.Pnr))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku1.Satisfy))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku1.SatisfyHandler))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku1.ShapingFilter))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku1.ShapingFilterRecipe))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku1.Synchronization))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku1.TeleCoilModellerSettings))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku1.TinnitusSoundGenerator))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku1.WarpGlobals))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku1.WirelessFeatures))]
