/*
 * Plays device melodies and stores their playback levels as a DSP command. Play, Demo and Abort
 * all pass a melody id to MelodyInvocationHandler. It sends a one-word DSP command through the
 * blackboard's DspCommandSynchronizer on the given channel, then sends an empty command.
 * MelodyPlayer_LevelEncoder packs the 19 level properties into a 23-word array. Its first word is
 * the count 22, and the word at index n holds the level for MelodyId value n. Each decoder reads
 * one word back through UnpackLevel. BleIsDone and LegacyIsDone read the VX_fm_done firmware
 * variable for completion, and the plain IsDone body throws.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Palpatine6
{
	// Theme ID's
	public enum ThemeId
	{
	 	/// <summary>
	 	/// Implicit numbering continues from 1, so Theme2 is 2 and LastThemeID is 3, the count of
	 	/// themes before it.
	 	/// </summary>
	 	Theme0		= 0,
		Theme1		= 1,
		Theme2,
		LastThemeID,
	};
	
	// Melody ID's
	public enum MelodyId
	{
		/// <summary>
		/// Values 1 to 22 double as word indexes into the level array built by
		/// MelodyPlayer_LevelEncoder, so renumbering a member moves which stored level its decoder
		/// reads.
		/// </summary>
		Idle		= 0,
		Preset1     = 1,
		Preset2 	= 2,
		Preset3 	= 3,
		Preset4 	= 4,
		VolumeChange= 5,
		VolumeLimit	= 6, 
		LowBatWarning = 7,
		PowerDown	= 8,
		/// <summary>
		/// DelayedActivation10 at 9 is the slot the single DelayedActivationLevel property is
		/// decoded from; DelayedActivation20, 30 and 5 at 19, 20 and 21 get copies of the same
		/// value.
		/// </summary>
		DelayedActivation10=9,
		AutoPhone = 10,
		DAI = 11,
		ExternalStreamingEnabled= 12,
		WirelessPairingSucceeded= 13,
		BluetoothPhoneRinging=14,
		DelayedActivationFlightMode = 15,
		BTBStreamingEnabled = 16,
		DeviceDiagnostics = 17,
		WirelessExit=18,
		DelayedActivation20 =19,
		DelayedActivation30 =20,
		DelayedActivation5=21,
		TimerExpiryWarning=22,

		/// <summary>
		/// Kill is what Abort sends; Kill and Busy have no level slot, since the encoded array ends
		/// at index 22.
		/// </summary>
		Kill		= 23,
		Busy = 24,
	};

	//maximum number of notes per each melody
	public enum MaxNotes
	{
		Volume			= 4,
		LowBat			= 20,
		PowerDown		= 10,
		Programs		= 10,
		DelayedActivation10=20,
		AutoPhone		= 10,
		DAI				= 10,
		ExternalStreamingEnabled = 10,
		WirelessPairingSucceeded = 10,
		BluetoothPhoneRinging = 20,
		DelayedActivationFlightMode = 20,
		BTBStreamingEnabled = 10,
		DeviceDiagnostics = 32,
		WirelessExit = 13,
		DelayedActivation20 = 25,
		DelayedActivation30 = 35,
		DelayedActivation5= 6,
		TimerExpiryWarning=10,
   	};

	// Declares 19 shared int properties, each limited to 0–103 with default 75; the limit lets the
	// encoder cast them to short without loss, and one DelayedActivationLevel serves all four
	// DelayedActivation melody ids.
	[PropertyAttribute("MelodyPlayer.Preset1Level", typeof(int), IsVisibleOn="GlobalPropertiesProgram", MinValue=0, MaxValue=103, DefaultValue=75, IsShared = true)]
	[PropertyAttribute("MelodyPlayer.Preset2Level", typeof(int), IsVisibleOn="GlobalPropertiesProgram", MinValue=0, MaxValue=103, DefaultValue=75, IsShared = true)]
	[PropertyAttribute("MelodyPlayer.Preset3Level", typeof(int), IsVisibleOn="GlobalPropertiesProgram", MinValue=0, MaxValue=103, DefaultValue=75, IsShared = true)]
	[PropertyAttribute("MelodyPlayer.Preset4Level", typeof(int), IsVisibleOn="GlobalPropertiesProgram", MinValue=0, MaxValue=103, DefaultValue=75, IsShared = true)]
	[PropertyAttribute("MelodyPlayer.VolumeChangeLevel", typeof(int), IsVisibleOn="GlobalPropertiesProgram", MinValue=0, MaxValue=103, DefaultValue=75, IsShared = true)]
	[PropertyAttribute("MelodyPlayer.VolumeLimitLevel", typeof(int), IsVisibleOn="GlobalPropertiesProgram", MinValue=0, MaxValue=103, DefaultValue=75, IsShared = true)]
	[PropertyAttribute("MelodyPlayer.LowBatWarningLevel", typeof(int), IsVisibleOn="GlobalPropertiesProgram", MinValue=0, MaxValue=103, DefaultValue=75, IsShared = true)]
	[PropertyAttribute("MelodyPlayer.PowerDownLevel", typeof(int), IsVisibleOn="GlobalPropertiesProgram", MinValue=0, MaxValue=103, DefaultValue=75, IsShared = true)]
	[PropertyAttribute("MelodyPlayer.DelayedActivationLevel", typeof(int), IsVisibleOn="GlobalPropertiesProgram", MinValue=0, MaxValue=103, DefaultValue=75, IsShared = true)]
	[PropertyAttribute("MelodyPlayer.AutoPhoneLevel", typeof(int), IsVisibleOn="GlobalPropertiesProgram", MinValue=0, MaxValue=103, DefaultValue=75, IsShared = true)]
	[PropertyAttribute("MelodyPlayer.DAILevel", typeof(int), IsVisibleOn="GlobalPropertiesProgram", MinValue=0, MaxValue=103, DefaultValue=75, IsShared = true)]
	[PropertyAttribute("MelodyPlayer.ExternalStreamingEnabledLevel", typeof(int), IsVisibleOn="GlobalPropertiesProgram", MinValue=0, MaxValue=103, DefaultValue=75, IsShared = true)]
	[PropertyAttribute("MelodyPlayer.WirelessPairingLevel", typeof(int), IsVisibleOn="GlobalPropertiesProgram", MinValue=0, MaxValue=103, DefaultValue=75, IsShared = true)]
	[PropertyAttribute("MelodyPlayer.BluetoothPhoneRingingLevel", typeof(int), IsVisibleOn="GlobalPropertiesProgram", MinValue=0, MaxValue=103, DefaultValue=75, IsShared = true)]
	[PropertyAttribute("MelodyPlayer.DelayedActivationFlightModeLevel", typeof(int), IsVisibleOn="GlobalPropertiesProgram", MinValue=0, MaxValue=103, DefaultValue=75, IsShared = true)]
	[PropertyAttribute("MelodyPlayer.BTBStreamingLevel", typeof(int), IsVisibleOn="GlobalPropertiesProgram", MinValue=0, MaxValue=103, DefaultValue=75, IsShared = true)]
	[PropertyAttribute("MelodyPlayer.DeviceDiagnosticsLevel", typeof(int), IsVisibleOn="GlobalPropertiesProgram", MinValue=0, MaxValue=103, DefaultValue=75, IsShared = true)]
	[PropertyAttribute("MelodyPlayer.WirelessExitLevel", typeof(int), IsVisibleOn="GlobalPropertiesProgram", MinValue=0, MaxValue=103, DefaultValue=75, IsShared = true)]
	[PropertyAttribute("MelodyPlayer.TimerExpiryWarningLevel", typeof(int), IsVisibleOn="GlobalPropertiesProgram", MinValue=0, MaxValue=103, DefaultValue=75, IsShared = true)]
	public class MelodyPlayer : BlackboardComponent
	{
		// Casts the enum to short, the single data word MelodyInvocationHandler sends.
		[HiddenAttribute]
		private void Play(Channel channel, MelodyId id)
		{
			MelodyInvocationHandler(channel, (short)id);
		}

		public void Demo(Channel channel, string melody)
		{
			// Enum.Parse is case-sensitive and throws ArgumentException for an unknown name; a
			// numeric string such as "5" also parses, and its value is sent without checking that
			// MelodyId defines it.
			var melodyId = (MelodyId)Enum.Parse(typeof(MelodyId), melody);
			MelodyInvocationHandler(channel, (short)melodyId);
		}
				
		public void Abort(Channel channel)
		{
			// Kill (23) goes out through the same one-word-then-empty sequence as any melody.
			Play(channel, MelodyId.Kill);
		}

		public bool IsDone(Channel channel)
		{
			// Calling this body directly always throws; BleIsDone and LegacyIsDone below carry
			// OverrideAttribute for MelodyPlayer.IsDone together with a protocol attribute.
			throw new BlackboardException("Missing the protocol specific implementation");
		}

		[ProtocolsAttribute(Protocols.Ble)]
		[OverrideAttribute("MelodyPlayer.IsDone")]
		[HiddenAttribute]
		public bool BleIsDone(Channel channel)
		{
			// Gets the variable object only; its Value is filled from the direct read two lines
			// below.
			var fmDone = Blackboard.Firmware.Variables["VX_fm_done"];
			// Invokes the blackboard command by name with the melody player direct-read id; the
			// result must be a byte array or the cast throws.
			var result = (byte[])Blackboard.Commands["BleDirectReadHandler.BleReadSymbols"].Invoke(channel, "DirectReadCommandId", (short)CustomCommandIDs.DirectReadId.MelodyPlayerId, 2);
			// Writes the combined short into the variable's Value, so the check below reads the
			// same field LegacyIsDone refreshes with Read.
			fmDone.Value = DirectReadConvert.CombineBytesToShort(result);

			return (short)fmDone.Value == 1; // 1 is the value in fm_done symbol when fitting manager is ready
		}

		[ProtocolsAttribute(Protocols.Legacy)]
		[OverrideAttribute("MelodyPlayer.IsDone")]
		[HiddenAttribute]
		public bool LegacyIsDone(Channel channel)
		{
			var fmDone = Blackboard.Firmware.Variables["VX_fm_done"];
			// Read refreshes fmDone.Value from the device over the channel before the comparison.
			fmDone.Read(channel);

			return (short)fmDone.Value == 1; // 1 is the value in fm_done symbol when fitting manager is ready
		}

		private static int? UnpackLevel(ReadOnlyCollection<DspCommand> commands, short melodyCommandId, MelodyId melody)
		{
			// The -1 and +1 cancel, so the index equals the enum value; the leading length word
			// shifts every level up by one, e.g. Preset1 (1) reads CustomData[1] and
			// TimerExpiryWarning (22) reads CustomData[22].
			var index = (int)melody - 1 + 1;

			// Takes the first command whose Id matches and whose IsCustom is set; any later
			// duplicate is ignored.
			var melodyCommand = commands.FirstOrDefault(c => c.Id == melodyCommandId && c.IsCustom);
			// Returns null when no such command exists or its data is too short, e.g. a 10-word
			// payload yields null for WirelessExit at index 18.
			if (melodyCommand != null && index < melodyCommand.CustomData.GetLength(0))
			{
				return melodyCommand.CustomData[index];
			}
			return null;
		}

		[PropertyEncoder("MelodyPlayer.Preset1Level","MelodyPlayer.Preset2Level","MelodyPlayer.Preset3Level","MelodyPlayer.Preset4Level",
			"MelodyPlayer.VolumeChangeLevel", "MelodyPlayer.VolumeLimitLevel", "MelodyPlayer.LowBatWarningLevel", "MelodyPlayer.PowerDownLevel",
			"MelodyPlayer.DelayedActivationLevel", "MelodyPlayer.AutoPhoneLevel", "MelodyPlayer.DAILevel", "MelodyPlayer.ExternalStreamingEnabledLevel",
			"MelodyPlayer.WirelessPairingLevel", "MelodyPlayer.BluetoothPhoneRingingLevel", "MelodyPlayer.DelayedActivationFlightModeLevel", "MelodyPlayer.BTBStreamingLevel",
			"MelodyPlayer.DeviceDiagnosticsLevel","MelodyPlayer.WirelessExitLevel", "MelodyPlayer.TimerExpiryWarningLevel" , "MelodyPlayer.CommandId")]
		public static DspCommand MelodyPlayer_LevelEncoder(int Preset1Level, int Preset2Level, int Preset3Level, int Preset4Level,
			int VolumeChangeLevel, int VolumeLimitLevel, int LowBatWarningLevel, int PowerDownLevel, int DelayedActivationLevel,
			int AutoPhoneLevel, int DAILevel, int ExternalStreamingEnabledLevel, int WirelessPairingLevel,
			int BluetoothPhoneRingingLevel, int DelayedActivationFlightModeLevel, int BTBStreamingLevel,int DeviceDiagnosticsLevel,int WirelessExitLevel, int TimerExpiryWarningLevel,
			short melodyCommandId)
		{
		
			// Word order must follow MelodyId values: index 0 is the count 22 of level words that
			// follow, and index n holds the level for melody n, e.g. VolumeChange (5) lands at
			// data[5].
			var data = new short[] {
				22, //This is the total length.
				(short)Preset1Level, 
				(short)Preset2Level, 
				(short)Preset3Level, 
				(short)Preset4Level, 
				(short)VolumeChangeLevel, 
				(short)VolumeLimitLevel, 
				(short)LowBatWarningLevel, 
				(short)PowerDownLevel,
				(short)DelayedActivationLevel,
				(short)AutoPhoneLevel,
				(short)DAILevel,
				(short)ExternalStreamingEnabledLevel,
				(short)WirelessPairingLevel,//WirelessPairingSucceeded
				(short)BluetoothPhoneRingingLevel,
				(short)DelayedActivationFlightModeLevel,
				(short)BTBStreamingLevel,
				(short)DeviceDiagnosticsLevel,
                (short)WirelessExitLevel,
				(short)DelayedActivationLevel,//reserved for DelayedActivation20 Melody
				(short)DelayedActivationLevel,//reserved for DelayedActivation30 Melody
				(short)DelayedActivationLevel,//reserved for DelayedActivation5 Melody
				(short)TimerExpiryWarningLevel
			};

			// The command carries the caller's command id, so decoders find it only when given the
			// same MelodyPlayer.CommandId.
			return new DspCommand(melodyCommandId, false, data);
		}

		//for GUI
		[PropertyDecoder("MelodyPlayer.DelayedActivationLevel")]
		[PropertyDecoderDependencies("MelodyPlayer.CommandId")]
		public static int? MelodyPlayer_DelayedActivationLevelDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId)
		{
			// Reads slot 9, the DelayedActivation10 position; the copies the encoder puts at 19 to
			// 21 are never read back.
			var level = UnpackLevel(commands, melodyCommandId, MelodyId.DelayedActivation10);
			if (!level.HasValue)
			{
				return null;
			}
			return level.Value;
		}

		
		// VolumeChange is 5, so this reads CustomData[5].
		[PropertyDecoder("MelodyPlayer.VolumeChangeLevel")]
		[PropertyDecoderDependencies("MelodyPlayer.CommandId")]
		public static int? MelodyPlayer_VolumeChangeLevelDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId)
		{
			var level = UnpackLevel(commands, melodyCommandId, MelodyId.VolumeChange);
			if (!level.HasValue)
			{
				return null;
			}
			return level.Value;
		}

		// VolumeLimit is 6, so this reads CustomData[6].
		[PropertyDecoder("MelodyPlayer.VolumeLimitLevel")]
		[PropertyDecoderDependencies("MelodyPlayer.CommandId")]
		public static int? MelodyPlayer_VolumeLimitLevelDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId)
		{
			var level = UnpackLevel(commands, melodyCommandId, MelodyId.VolumeLimit);
			if (!level.HasValue)
			{
				return null;
			}
			return level.Value;
		}

		// LowBatWarning is 7, so this reads CustomData[7].
		[PropertyDecoder("MelodyPlayer.LowBatWarningLevel")]
		[PropertyDecoderDependencies("MelodyPlayer.CommandId")]
		public static int? MelodyPlayer_LowBatWarningLevelDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId)
		{
			var level = UnpackLevel(commands, melodyCommandId, MelodyId.LowBatWarning);
			if (!level.HasValue)
			{
				return null;
			}
			return level.Value  ;
		}

		// PowerDown is 8, so this reads CustomData[8].
		[PropertyDecoder("MelodyPlayer.PowerDownLevel")]
		[PropertyDecoderDependencies("MelodyPlayer.CommandId")]
		public static int? MelodyPlayer_PowerDownLevelDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId)
		{	
			var level =  UnpackLevel(commands, melodyCommandId, MelodyId.PowerDown);
			if (!level.HasValue)
			{
				return null;
			}
			return level.Value;
		}

		// Preset1 through Preset4 occupy CustomData[1] to CustomData[4], right after the length
		// word.
		[PropertyDecoder("MelodyPlayer.Preset1Level")]
		[PropertyDecoderDependencies("MelodyPlayer.CommandId")]
		public static int? MelodyPlayer_Preset1LevelDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId)
		{
			var level = UnpackLevel(commands, melodyCommandId, MelodyId.Preset1);
			if (!level.HasValue)
			{
				return null;
			}
			return level.Value;
		}

		[PropertyDecoder("MelodyPlayer.Preset2Level")]
		[PropertyDecoderDependencies("MelodyPlayer.CommandId")]
		public static int? MelodyPlayer_Preset2LevelDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId)
		{
			var level =  UnpackLevel(commands, melodyCommandId, MelodyId.Preset2);
			if (!level.HasValue)
			{
				return null;
			}
			return level.Value;
		}

		[PropertyDecoder("MelodyPlayer.Preset3Level")]
		[PropertyDecoderDependencies("MelodyPlayer.CommandId")]
		public static int? MelodyPlayer_Preset3LevelDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId)
		{
			var level = UnpackLevel(commands, melodyCommandId, MelodyId.Preset3);
			if (!level.HasValue)
			{
				return null;
			}
			return level.Value;
		}

		[PropertyDecoder("MelodyPlayer.Preset4Level")]
		[PropertyDecoderDependencies("MelodyPlayer.CommandId")]
		public static int? MelodyPlayer_Preset4Decoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId)
		{
			var level = UnpackLevel(commands, melodyCommandId, MelodyId.Preset4);
			if (!level.HasValue)
			{
				return null;
			}
			return level.Value;
		}

		// AutoPhone is 10, so this reads CustomData[10].
		[PropertyDecoder("MelodyPlayer.AutoPhoneLevel")]
		[PropertyDecoderDependencies("MelodyPlayer.CommandId")]
		public static int? MelodyPlayer_AutoPhoneDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId)
		{
			var level = UnpackLevel(commands, melodyCommandId, MelodyId.AutoPhone);
			if (!level.HasValue)
			{
				return null;
			}
			return level.Value;
		}


		// DAI is 11, so this reads CustomData[11].
		[PropertyDecoder("MelodyPlayer.DAILevel")]
		[PropertyDecoderDependencies("MelodyPlayer.CommandId")]
		public static int? MelodyPlayer_DAIDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId)
		{
			var level = UnpackLevel(commands, melodyCommandId, MelodyId.DAI);
			if (!level.HasValue)
			{
				return null;
			}
			return level.Value;
		}



		// ExternalStreamingEnabled is 12, so this reads CustomData[12].
		[PropertyDecoder("MelodyPlayer.ExternalStreamingEnabledLevel")]
		[PropertyDecoderDependencies("MelodyPlayer.CommandId")]
		public static int? MelodyPlayer_ExternalStreamingEnabledDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId)
		{
			var level = UnpackLevel(commands, melodyCommandId, MelodyId.ExternalStreamingEnabled);
			if (!level.HasValue)
			{
				return null;
			}
			return level.Value;
		}

		// The WirelessPairingLevel property maps to WirelessPairingSucceeded, value 13, so this
		// reads CustomData[13].
		[PropertyDecoder("MelodyPlayer.WirelessPairingLevel")]
		[PropertyDecoderDependencies("MelodyPlayer.CommandId")]
		public static int? MelodyPlayer_WirelessPairingSucceededDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId)
		{
			var level = UnpackLevel(commands, melodyCommandId, MelodyId.WirelessPairingSucceeded);
			if (!level.HasValue)
			{
				return null;
			}
			return level.Value;
		}

		// BluetoothPhoneRinging is 14, so this reads CustomData[14].
		[PropertyDecoder("MelodyPlayer.BluetoothPhoneRingingLevel")]
		[PropertyDecoderDependencies("MelodyPlayer.CommandId")]
		public static int? MelodyPlayer_BluetoothPhoneRingingDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId)
		{
			var level = UnpackLevel(commands, melodyCommandId, MelodyId.BluetoothPhoneRinging);
			if (!level.HasValue)
			{
				return null;
			}
			return level.Value;
		}


		// The BTBStreamingLevel property maps to BTBStreamingEnabled, value 16, so this reads
		// CustomData[16].
		[PropertyDecoder("MelodyPlayer.BTBStreamingLevel")]
		[PropertyDecoderDependencies("MelodyPlayer.CommandId")]
		public static int? MelodyPlayer_BTBStreamingDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId)
		{
			var level = UnpackLevel(commands, melodyCommandId, MelodyId.BTBStreamingEnabled);
			if (!level.HasValue)
			{
				return null;
			}
			return level.Value;
		}

		// DeviceDiagnostics is 17, so this reads CustomData[17].
		[PropertyDecoder("MelodyPlayer.DeviceDiagnosticsLevel")]
		[PropertyDecoderDependencies("MelodyPlayer.CommandId")]
		public static int? MelodyPlayer_DeviceDiagnosticsDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId)
		{
			var level = UnpackLevel(commands, melodyCommandId, MelodyId.DeviceDiagnostics);
			if (!level.HasValue)
			{
				return null;
			}
			return level.Value;
		}

        // WirelessExit is 18, so this reads CustomData[18].
        [PropertyDecoder("MelodyPlayer.WirelessExitLevel")]
        [PropertyDecoderDependencies("MelodyPlayer.CommandId")]
        public static int? MelodyPlayer_WirelessExitDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId)
        {
            var level = UnpackLevel(commands, melodyCommandId, MelodyId.WirelessExit);
            if (!level.HasValue)
            {
                return null;
            }
            return level.Value;
        }
		
		// TimerExpiryWarning is 22, the last word of the encoded array, so any payload shorter
		// than 23 words returns null here.
		[PropertyDecoder("MelodyPlayer.TimerExpiryWarningLevel")]
		[PropertyDecoderDependencies("MelodyPlayer.CommandId")]
		public static int? MelodyPlayer_TimerExpiryWarningtDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId)
		{
			var level = UnpackLevel(commands, melodyCommandId, MelodyId.TimerExpiryWarning);
			if (!level.HasValue)
			{
				return null;
			}
			return level.Value;
		}
		
		// DelayedActivationFlightMode is 15, so this reads CustomData[15]; it has its own
		// property, separate from DelayedActivationLevel.
		[PropertyDecoder("MelodyPlayer.DelayedActivationFlightModeLevel")]
		[PropertyDecoderDependencies("MelodyPlayer.CommandId")]
		public static int? MelodyPlayer_DelayedActivationFlightModeDecoder(ReadOnlyCollection<DspCommand> commands, short melodyCommandId)
		{
			var level = UnpackLevel(commands, melodyCommandId, MelodyId.DelayedActivationFlightMode);
			if (!level.HasValue)
			{
				return null;
			}
			return level.Value;
		}

		// The blackboard must hold a DspCommandSynchronizer, otherwise FirstOrDefault gives null
		// and the first Update throws NullReferenceException.
		private void MelodyInvocationHandler(Channel channel, short id)
		{
			// The cast unboxes the property value, so it must hold a short; this id is separate
			// from the MelodyPlayer.CommandId used by the level encoder.
			var melodyCommandId = (short)Blackboard.Properties["MelodyPlayer.InvocationCommandId"].Value;
			
			//get melodyCommandSynchronizer
			BlackboardSynchronizer melodyCommandSynchronizer = Blackboard.Synchronizers.Values.FirstOrDefault(s => s is DspCommandSynchronizer);

			// The payload is the bare melody id with no length word, unlike the level array.
			var data = new short[] { id };

			//update DSP command to play the melody
			var dspCommand = new DspCommand(melodyCommandId, false, data);
			// The update replaces the pending command with this one holding just the melody id,
			// and Synchronize then sends it on the given channel.
			melodyCommandSynchronizer.Update(dspCommand, true);
			// Synchronizing before the second Update is what gets the id sent; updating twice
			// before one Synchronize would send only the empty payload.
			melodyCommandSynchronizer.Synchronize(channel, SynchronizationType.Incremental);

			//update DSP command to stop playing the melody
			data = new short[] { };
			// Reuses the same command id with empty data, so this second command replaces the one
			// just holding the melody id.
			dspCommand = new DspCommand(melodyCommandId, false, data);
			melodyCommandSynchronizer.Update(dspCommand, true);
			// A second incremental sync sends the empty command on the same channel.
			melodyCommandSynchronizer.Synchronize(channel, SynchronizationType.Incremental);
		}
	}
}
