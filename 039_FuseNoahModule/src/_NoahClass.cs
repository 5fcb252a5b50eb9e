/*
 * Declares the COM interface that NoahClassClass implements. The dual and dispatchable flags let
 * callers reach it through its vtable or by DispId through IDispatch, and nonextensible fixes the
 * dispatch members to these six. The DispIds must stay the values the COM side uses. The methods
 * must keep this order, because vtable slots follow declaration order.
 */
using ModuleServer;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace FuseNoahModule
{
	[ComImport, TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), Guid("E8C37295-5CAD-4458-8199-49CDC6309C94")]
	public interface _NoahClass
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[DispId(0x60030002)]
		object OpenModule();
		
		[DispId(0x60030003)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void CloseModule();
		
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[DispId(0x60030006)]
		bool SaveAction([In, Out, MarshalAs(UnmanagedType.Interface)] ref Action act, [In, Out] ref int refAudiogramID);
		
		[DispId(0x60030009)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Action GetLaunchAction();
		
		[DispId(0x6003000C)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		int SaveAudiogram([In, Out, MarshalAs(UnmanagedType.Interface)] ref Action audiogram);
		
		[DispId(0x6003000F)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Action GetJournalAction([In, Out] ref int refSessionID);
	}
}
