/*
 * Shared dongle type values, a property-change callback signature, and the fixed byte layout of
 * patient consent data, which MarshalHelper's generic casts can turn into a byte array and back.
 */
using System.Runtime.InteropServices;

namespace CyveZo.Fuse2.DeviceAccessLayer;

public enum FittingDongleType
{
	Airlink1 = 1,
	Airlink2 = 2,
	Airlink2Ble = 3,
}

public delegate void InstrumentPropertyChanged( string propertyName,
	object newValue );


/// <summary>
/// Pack = 1 removes padding, and the fields add up to 1+1+16+8+16+2+1+8+43 = 96 bytes, matching
/// Size; each byte array should be sized to its SizeConst before the struct is marshalled.
/// </summary>
[StructLayout( LayoutKind.Sequential, Pack = 1, Size = 96 )]
internal struct PatientConsentData
{
	[MarshalAs( UnmanagedType.U1 )]
	public byte Version;

	[MarshalAs( UnmanagedType.U1 )]
	public byte HcpIdType; // NCPDP = 0, GUID = 1

	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 16 )]
	public byte[] HcpId;

	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 8 )]
	public byte[] StoreId;

	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 16 )]
	public byte[] PatientGUID;

	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 2 )]
	public byte[] CountryCode;

	[MarshalAs( UnmanagedType.U1 )]
	public byte IsNoahPatient; // Single byte - 1/0

	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 8 )]
	public byte[] JALLERIXPatientId;

	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 43 )]
	public byte[] UnusedData;
};
