/*
 * Wraps a COM class for managed callers. Constructing it creates the COM object registered under
 * the class GUID. Every method and event is extern, so the runtime's COM interop supplies their
 * bodies and forwards each call to that object. The six methods match _NoahClass member for
 * member, with the same DispIds, so a call reaches the same COM member through the class, the
 * vtable or IDispatch. Actions travel as Action interface pointers, and notifications arrive
 * through the events listed below.
 */
using ModuleServer;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace FuseNoahModule
{
	/// <summary>
	/// ClassInterfaceType.None stops interop from generating a class interface, so COM sees only
	/// the implemented interfaces. ComSourceInterfaces names __NoahClass as the event source; its
	/// string is a null-separated list ended by the doubled terminator.
	/// </summary>
	[ComImport, Guid("3520F8E6-3E88-4021-A335-144ACFB33E19"), TypeLibType(TypeLibTypeFlags.FAppObject | TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FPreDeclId), ComSourceInterfaces("FuseNoahModule.__NoahClass\0\0"), ClassInterface(ClassInterfaceType.None)]
	public class NoahClassClass : _NoahClass, NoahClass, __NoahClass_Event
	{
		/// <summary>
		/// MarshalAs Struct returns a VARIANT, so the object is whatever type the COM side boxed
		/// into it, and callers must check it before casting.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[DispId(0x60030002)]
		public virtual extern object OpenModule();
		
		/// <summary>
		/// A failure HRESULT from the COM side surfaces as an interop exception rather than a
		/// return value.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[DispId(0x60030003)]
		public virtual extern void CloseModule();
		
		/// <summary>
		/// Both arguments are marshalled in and out: the COM side reads act and refAudiogramID and
		/// may write either back. After the call, the caller's variables can hold a different
		/// Action or ID from the ones passed in.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[DispId(0x60030006)]
		public virtual extern bool SaveAction([In, Out, MarshalAs(UnmanagedType.Interface)] ref Action act, [In, Out] ref int refAudiogramID);
		
		/// <summary>
		/// The returned interface pointer is wrapped as an Action runtime-callable wrapper, and a
		/// null pointer comes back as null.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[DispId(0x60030009)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Action GetLaunchAction();
		
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[DispId(0x6003000C)]
		public virtual extern int SaveAudiogram([In, Out, MarshalAs(UnmanagedType.Interface)] ref Action audiogram);
		
		/// <summary>
		/// refSessionID is sent in and copied back, so the caller's session ID may change along
		/// with the returned Action.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[DispId(0x6003000F)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Action GetJournalAction([In, Out] ref int refSessionID);

		/// <summary>
		/// Each event here is extern and comes from __NoahClass_Event. The runtime supplies the add
		/// and remove accessors, and handlers run when the COM object raises the matching callback.
		/// </summary>
		public virtual extern event __NoahClass_ActionAddedEventHandler ActionAdded;
		public virtual extern event __NoahClass_ActionAddedIDEventHandler ActionAddedID;
		public virtual extern event __NoahClass_ActionCategoriesUpdatedEventHandler ActionCategoriesUpdated;
		public virtual extern event __NoahClass_ActionRemovedEventHandler ActionRemoved;
		public virtual extern event __NoahClass_ActionRemovedIDEventHandler ActionRemovedID;
		public virtual extern event __NoahClass_ActionRestoredEventHandler ActionRestored;
		public virtual extern event __NoahClass_ActionRestoredIDEventHandler ActionRestoredID;
		public virtual extern event __NoahClass_ActionUpdatedEventHandler ActionUpdated;
		public virtual extern event __NoahClass_ActionUpdatedIDEventHandler ActionUpdatedID;
		public virtual extern event __NoahClass_ClientUpdatedEventHandler ClientUpdated;
		public virtual extern event __NoahClass_DocumentClosingEventHandler DocumentClosing;
		public virtual extern event __NoahClass_EnableEtonaDeclinedEventHandler EnableEtonaDeclined;
		public virtual extern event __NoahClass_EtonaDisabledEventHandler EtonaDisabled;
		public virtual extern event __NoahClass_EtonaEnabledEventHandler EtonaEnabled;
		public virtual extern event __NoahClass_LanguageChangedEventHandler LanguageChanged;
		public virtual extern event __NoahClass_ManufacturersUpdatedEventHandler ManufacturersUpdated;
		public virtual extern event __NoahClass_ModuleFilterChangedEventHandler ModuleFilterChanged;
		public virtual extern event __NoahClass_ProductAddedEventHandler ProductAdded;
		public virtual extern event __NoahClass_ProductFilterChangedEventHandler ProductFilterChanged;
		public virtual extern event __NoahClass_ProductPurgedEventHandler ProductPurged;
		public virtual extern event __NoahClass_ProductRemovedEventHandler ProductRemoved;
		public virtual extern event __NoahClass_ProductRestoredEventHandler ProductRestored;
		public virtual extern event __NoahClass_ProductUpdatedEventHandler ProductUpdated;
		public virtual extern event __NoahClass_SafeToCloseEventHandler SafeToClose;
		public virtual extern event __NoahClass_SessionAddedEventHandler SessionAdded;
		public virtual extern event __NoahClass_SessionAddedIDEventHandler SessionAddedID;
		public virtual extern event __NoahClass_SessionFilterChangedEventHandler SessionFilterChanged;
		public virtual extern event __NoahClass_SessionRemovedEventHandler SessionRemoved;
		public virtual extern event __NoahClass_SessionRemovedIDEventHandler SessionRemovedID;
		public virtual extern event __NoahClass_UnBoundActionAddedEventHandler UnBoundActionAdded;
		public virtual extern event __NoahClass_UnBoundActionAddedIDEventHandler UnBoundActionAddedID;
		public virtual extern event __NoahClass_UnBoundActionPurgedEventHandler UnBoundActionPurged;
		public virtual extern event __NoahClass_UnBoundActionPurgedIDEventHandler UnBoundActionPurgedID;
		public virtual extern event __NoahClass_UnBoundActionRemovedEventHandler UnBoundActionRemoved;
		public virtual extern event __NoahClass_UnBoundActionRemovedIDEventHandler UnBoundActionRemovedID;
		public virtual extern event __NoahClass_UnBoundActionRestoredEventHandler UnBoundActionRestored;
		public virtual extern event __NoahClass_UnBoundActionRestoredIDEventHandler UnBoundActionRestoredID;
		public virtual extern event __NoahClass_UnBoundActionUpdatedEventHandler UnBoundActionUpdated;
		public virtual extern event __NoahClass_UnBoundActionUpdatedIDEventHandler UnBoundActionUpdatedID;
		public virtual extern event __NoahClass_UserUpdatedEventHandler UserUpdated;
	}
}
