// The Dooku3 components under the assembly name the configuration's MetaData rows give them: the
// Blackboard host loads a component by "type, assembly" (Configuration, MetaDataInfo.Type), and the
// components are built in several parts, so this assembly forwards each to the part that builds it.
using System.Runtime.CompilerServices;

[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku3.AutoSteering))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku3.BleDirectReadHandler))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku3.BleDirectWriteHandler))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku3.CodecSelectAddress))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku3.CrosBiCros))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku3.CrosBiCrosCommands))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku3.DeepNeuralNetworkNoiseReduction))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku3.DeepNeuralNetworkNoiseReduction1))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku3.GainModel))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku3.HighFrequencyShifter))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku3.InputMode))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku3.InputMode2))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku3.MelodyPlayer))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku3.MpoLevelOffset))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku3.OwnVoicePickup))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku3.Pnr))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku3.Pnr1))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku3.Synchronization))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku3.TeleCoilModellerSettings))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku3.TinnitusSoundGenerator))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku3.WarpGlobals))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku3.WindNoiseReduction))]
[assembly: TypeForwardedTo(typeof(CyveZo.Algorithm.Dooku3.WirelessFeatures))]
