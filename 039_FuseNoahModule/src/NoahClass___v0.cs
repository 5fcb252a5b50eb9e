/*
 * Declares a hidden COM interface with its own GUID and the same six methods, signatures and
 * DispIds as _NoahClass. Interop maps a ComImport interface's methods to vtable slots in
 * declaration order. Reordering or inserting methods here would therefore send calls to the wrong
 * COM slot.
 */
using ModuleServer;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace FuseNoahModule
{
	[ComImport, Guid("B56C2A9E-22F0-4203-AACC-B5BEA7DF9BE6"), TypeLibType(TypeLibTypeFlags.FHidden)]
	public interface NoahClass___v0
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[DispId(0x60030002)]
		object OpenModule();
		
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[DispId(0x60030003)]
		void CloseModule();
		
		/// <summary>
		/// ref on both parameters makes them in-out, so the caller sees any Action or audiogram ID
		/// the COM side writes back.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[DispId(0x60030006)]
		bool SaveAction([In, Out, MarshalAs(UnmanagedType.Interface)] ref Action act, [In, Out] ref int refAudiogramID);
		
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[DispId(0x60030009)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Action GetLaunchAction();
		
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[DispId(0x6003000C)]
		int SaveAudiogram([In, Out, MarshalAs(UnmanagedType.Interface)] ref Action audiogram);
		
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Interface)]
		[DispId(0x6003000F)]
		Action GetJournalAction([In, Out] ref int refSessionID);
	}
}
