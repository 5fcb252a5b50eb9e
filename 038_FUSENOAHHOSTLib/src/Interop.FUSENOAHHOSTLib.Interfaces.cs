/*
 * Declares the managed view of a COM helper object: one dispatch-only interface whose ten methods
 * the COM side calls as events, one dual interface the caller uses to open, query and close a
 * module, and ten delegate types, one per event method with the same parameters. No method has a
 * managed body. The runtime forwards each call to the COM object, so the DispIds, parameter types
 * and member order must match the registered type library.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace FUSENOAHHOSTLib
{
	/// <summary>
	/// Calls on this interface arrive through IDispatch::Invoke by DispId alone. Each DispId here
	/// must therefore equal the one the COM source raises, or an event goes to the wrong handler or
	/// to none.
	/// </summary>
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	[Guid("96CEA08E-FBDC-463F-8ED2-AEEB8C3CFAA2")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface _IFuseNoahModuleHelperEvents
	{
		/// <summary>
		/// PreserveSig keeps the signature exactly as written, so a failing HRESULT from this
		/// callback is not turned into a managed exception.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(1)]
		void OnActionAdded(int SessionIndex, int ActionIndex);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(2)]
		void OnActionRemoved(int SessionIndex, int ActionIndex);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(3)]
		void OnActionUpdated(int SessionIndex, int ActionIndex);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(4)]
		void ActionRestored(int SessionIndex, int ActionIndex);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(5)]
		void OnSessionAdded(int SessionIndex);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(6)]
		void OnSessionRemoved(int SessionIndex);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(7)]
		void OnLanguageChanged();

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(8)]
		void OnUserUpdated();

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(9)]
		void OnDocumentClosing();

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(10)]
		void OnApplicationClosed();
	}

	/// <summary>
	/// This interface has no InterfaceType attribute, so it defaults to dual, and early-bound calls
	/// use vtable slots in declaration order. Reordering or inserting members shifts every later
	/// slot, even though the DispIds stay the same.
	/// </summary>
	[ComImport]
	[Guid("6001D31C-3524-45CE-976E-D03DDF3D88E1")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	public interface IFuseNoahModuleHelper
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		void Initialize(int lModuleId);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		[return: MarshalAs(UnmanagedType.Interface)]
		global::ModuleServer.ModuleServer OpenModule();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		[return: MarshalAs(UnmanagedType.Interface)]
		global::ModuleServer.Action GetLaunchAction();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		int SaveAction([In][MarshalAs(UnmanagedType.Interface)] global::ModuleServer.Action pVal);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(5)]
		void CloseModule();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(6)]
		[return: MarshalAs(UnmanagedType.Interface)]
		global::ModuleServer.Action GetJournalAction();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(7)]
		[return: MarshalAs(UnmanagedType.Interface)]
		global::ModuleServer.Action GetAction([In] short shType);

		/// <summary>
		/// Only a setter is declared, so managed code can write this value but cannot read it back
		/// through this interface.
		/// </summary>
		[DispId(8)]
		int AppCanClose { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(8)] set; }

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(9)]
		void CloseApplication();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(10)]
		int HasValidFittingSession();
	}

	/// <summary>
	/// ComVisible(false) keeps these delegate types out of COM type export. Each one mirrors the
	/// parameters of the same-named event method above, so managed handlers can receive the event
	/// arguments unchanged.
	/// </summary>
	[ComVisible(false)]
	public delegate void _IFuseNoahModuleHelperEvents_OnActionAddedEventHandler(int SessionIndex, int ActionIndex);

	[ComVisible(false)]
	public delegate void _IFuseNoahModuleHelperEvents_OnActionRemovedEventHandler(int SessionIndex, int ActionIndex);

	[ComVisible(false)]
	public delegate void _IFuseNoahModuleHelperEvents_OnActionUpdatedEventHandler(int SessionIndex, int ActionIndex);

	[ComVisible(false)]
	public delegate void _IFuseNoahModuleHelperEvents_ActionRestoredEventHandler(int SessionIndex, int ActionIndex);

	[ComVisible(false)]
	public delegate void _IFuseNoahModuleHelperEvents_OnSessionAddedEventHandler(int SessionIndex);

	[ComVisible(false)]
	public delegate void _IFuseNoahModuleHelperEvents_OnSessionRemovedEventHandler(int SessionIndex);

	[ComVisible(false)]
	public delegate void _IFuseNoahModuleHelperEvents_OnLanguageChangedEventHandler();

	[ComVisible(false)]
	public delegate void _IFuseNoahModuleHelperEvents_OnUserUpdatedEventHandler();

	[ComVisible(false)]
	public delegate void _IFuseNoahModuleHelperEvents_OnDocumentClosingEventHandler();

	[ComVisible(false)]
	public delegate void _IFuseNoahModuleHelperEvents_OnApplicationClosedEventHandler();
}
