/*
 * Declares the managed COM interop surface for a client control object. IIMCClientCtrl and the
 * runtime-implemented IMCClientCtrlClass expose four dispatch methods, while IMCClientEvents is
 * the outgoing interface the object raises. The sink helper implements that event interface and
 * passes each callback to a stored delegate, so managed handlers receive ServerDataReady payloads
 * and IMCServerReady signals.
 */
namespace PrileNor
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// ClassInterfaceType.None means COM sees only IMCClientEvents here, with no generated class
    /// interface.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
    public sealed class IMCClientEvents_SinkHelper : IMCClientEvents
    {
        /// <summary>
        /// Stays null until a handler is assigned; ServerDataReady then returns without doing
        /// anything.
        /// </summary>
        public IMCClientEvents_ServerDataReadyEventHandler m_ServerDataReadyDelegate;
        public IMCClientEvents_IMCServerReadyEventHandler m_IMCServerReadyDelegate;
        /// <summary>
        /// Set to zero by the constructor.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// Receives the event payload already marshaled from a VARIANT to object and passes it on
        /// unchanged.
        /// </summary>
        public void ServerDataReady(object vaData)
        {
            if (this.m_ServerDataReadyDelegate != null)
            {
                this.m_ServerDataReadyDelegate(vaData);
            }
        }

        /// <summary>
        /// Carries no data, so the delegate is invoked with no arguments.
        /// </summary>
        public void IMCServerReady()
        {
            if (this.m_IMCServerReadyDelegate != null)
            {
                this.m_IMCServerReadyDelegate();
            }
        }

        internal IMCClientEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_ServerDataReadyDelegate = null;
            this.m_IMCServerReadyDelegate = null;
        }
    }

    /// <summary>
    /// The DispId values fix the dispatch slot each method binds to, so they must match the COM
    /// object.
    /// </summary>
    [ComImport, TypeLibType((short) 0x1040), Guid("F5A29CB8-037C-11D3-9651-00C04F8305AC")]
    public interface IIMCClientCtrl
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        void IMCCmd(int CommandID, int lParam, [In, MarshalAs(UnmanagedType.Struct), Out] ref object pvData, [Out, In] ref int pResult);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)]
        void GetClientPtr([MarshalAs(UnmanagedType.IDispatch)] out object pDispClient);
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void LaunchIMC([MarshalAs(UnmanagedType.IDispatch), In] object pDispModuleServer, [MarshalAs(UnmanagedType.BStr), In] string bstrServerName);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void StopServer();
    }

    /// <summary>
    /// ComSourceInterfaces names IMCClientEvents as the event source that the ServerDataReady and
    /// IMCServerReady events below map onto.
    /// </summary>
    [ComImport, ComSourceInterfaces("PrileNor.IMCClientEvents\0\0"), Guid("F5A29CB9-037C-11D3-9651-00C04F8305AC"), ClassInterface((short) 0), TypeLibType((short) 2)]
    public class IMCClientCtrlClass : IIMCClientCtrl, IMCClientCtrl, IMCClientEvents_Event
    {
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void IMCCmd(int CommandID, int lParam, [In, MarshalAs(UnmanagedType.Struct), Out] ref object pvData, [Out, In] ref int pResult);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)]
        public virtual extern void GetClientPtr([MarshalAs(UnmanagedType.IDispatch)] out object pDispClient);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)]
        public virtual extern void LaunchIMC([MarshalAs(UnmanagedType.IDispatch), In] object pDispModuleServer, [In, MarshalAs(UnmanagedType.BStr)] string bstrServerName);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void StopServer();
        public virtual extern event IMCClientEvents_ServerDataReadyEventHandler ServerDataReady;
        public virtual extern event IMCClientEvents_IMCServerReadyEventHandler IMCServerReady;
    }

    [TypeLibType((short) 0x1080), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("6D5A7DB1-044A-11D3-9652-00C04F8305AC")]
    public interface IMCClientEvents
    {
        /// <summary>
        /// PreserveSig keeps the signature as declared, with no HRESULT-to-exception rewriting.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        void ServerDataReady([MarshalAs(UnmanagedType.Struct)] object vaData);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)]
        void IMCServerReady();
    }

    [ComVisible(false)]
    public delegate void IMCClientEvents_IMCServerReadyEventHandler();

    [ComVisible(false)]
    public delegate void IMCClientEvents_ServerDataReadyEventHandler([MarshalAs(UnmanagedType.Struct)] object vaData);
}
