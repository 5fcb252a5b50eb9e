using System;
using System.Runtime.InteropServices;
using CyveZo.Fuse2.DeviceAccessLayer.Common;

namespace CyveZo.Fuse2.DeviceAccessLayer;

/// <summary>
/// Raw fitting software info space of one ear, in the device layout: fields in declaration order,
/// multi-byte values in machine byte order, 398 bytes in all. The dates are seconds since 1970.
/// </summary>
[StructLayout( LayoutKind.Sequential, Pack = 1, Size = 398 )]
internal struct InfoSpaceData : ICloneable
{
	public byte Version;
	public uint FirstFitDate;
	public byte FittingRuleBase;
	public short FittingRuleCustom;
	public byte FittingRuleDepth;
	public byte FittingRuleGender;
	public byte FittingRuleClientType;
	public byte FittingRuleTypeFitting;
	public byte FittingRuleTypeLimits;
	public byte FittingRuleTypeMicDirection;
	public byte FittingRuleTypeOrientation;
	public byte FittingRuleTypeChannel;
	public short FittingRuleAgeinMonths;
	public sbyte PowerBands;
	public byte NL2LanguageOptions;
	public sbyte AudiogramMeasurementMethod;
	public sbyte AudiogramMeasuredIn;
	public sbyte AudiogramTransducer;
	public byte SatisfyEnabled;
	public byte SatisfyPerDay;
	public short SatisfyDuration;
	public byte ADLState;
	public uint ADLResetDate;
	public short PinCode;
	public byte PinCodePeriod;
	public byte BinauralCorrection;
	public byte UserExpLevel;
	public short SpeechTestReSult;
	public short SNR;
	public short WRS;
	public byte CircuitType;
	public byte HiExperienceLevel;
	public byte ClientFittingMode;
	public uint AudiogramCreationDate;

	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 30 )]
	public byte[] AirConduction;

	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 30 )]
	public byte[] BoneConduction;

	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 30 )]
	public byte[] MostComfortableLevel;

	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 30 )]
	public byte[] UncomfortableLevel;

	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 30 )]
	public byte[] InsituAirConduction;

	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 30 )]
	public byte[] InsituUncomfortableLevel;

	public byte AudiogramIsUsingInsitu;

	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 10 )]
	public byte[] RECD;

	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 10 )]
	public byte[] REUG;

	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 30 )]
	public byte[] CustomTargetOffsets;

	public byte TargetPercentage;
	public byte IsAutoRelated; // one bit a program

	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 8 )]
	public byte[] CompressionMode;

	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 8 )]
	public byte[] LFBassBoost;

	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 8 )]
	public byte[] TsgProfile;

	public byte IsBinauralEnvironment; // one bit a program
	public byte CouplerConfig;
	public byte VentConfig;
	public byte EvftEnabled; // one bit a program
	public byte SatisfyDirection;
	public short SatisfyGainPercentage;

	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 21 )]
	public byte[] FirstFitGainOffsets;

	public byte CustomTargetRulesStorageOffset;
	public uint PinCodeTrialSavedDate;
	public byte RecdTransducer;
	public byte ReugTransducer;
	public uint RecdEntryDate;
	public uint ReugEntryDate;
	public sbyte LockCount;
	public byte UseGainClamping;
	public byte StimulusType;
	public byte CrosBiCrosEnabled;
	public sbyte CrosMode;
	public sbyte FittingType;
	public byte SpeechInNoiseEnabled;
	public byte UsingMeasuredRECDData;
	public byte UsingMeasuredREUGData;
	public byte AudiogramCreationDateOffset; // quarter hours, see DateTimeOffsetExtension.EncodeOffsetAsByte

	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 38 )]
	public byte[] UnusedData;

	public byte[] ToByteArray()
	{
		return this.CastToArray();
	}

	/// <summary>
	/// A copy that shares no array with this one.
	/// </summary>
	public object Clone()
	{
		return ToByteArray().ToInfoSpaceData();
	}
}

internal static class InfoSpaceDataExtensions
{
	/// <summary>
	/// Reads the info space from the bytes of the device; missing bytes read as zero, extra ones are
	/// ignored.
	/// </summary>
	public static InfoSpaceData ToInfoSpaceData( this byte[] data )
	{
		var bytes = new byte[Marshal.SizeOf( typeof(InfoSpaceData) )];
		Array.Copy( data, bytes, Math.Min( data.Length, bytes.Length ) );
		return bytes.CastToStruct<InfoSpaceData>();
	}
}
