/*
 * Declares three COM interfaces that managed code uses to call into a native component: IAgentEx6,
 * which extends IAgentEx2, and the separate IAgentExEx and IBasket. None of the methods has a
 * body. Each is marked InternalCall, so the runtime forwards the call to the COM object, either
 * through its vtable or, for late binding, through IDispatch using the DispId. Most calls take a
 * product code as a BSTR, which the marshaler allocates for the call and frees afterward. A caller
 * gets one of these interfaces by casting a COM object, and that cast makes the runtime query the
 * object for the interface's GUID.
 */
namespace MitaRo
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;

    /// <summary>
    /// The GUID must equal the native interface's IID, or casting an object to this type throws
    /// InvalidCastException. TypeLibType 0x1040 combines the FDual and FDispatchable flags, so both
    /// early-bound and IDispatch callers can reach the interface. With no InterfaceType attribute
    /// the runtime treats it as dual, so the declaration order of the methods below fixes their
    /// vtable slots and must not be changed.
    /// </summary>
    [ComImport, Guid("C405EA86-DB52-4F31-9C3D-136024218916"), TypeLibType(0x1040)]
    public interface IAgentEx6 : IAgentEx2
    {
        /// <summary>
        /// PreserveSig is not set, so the runtime checks the native HRESULT and throws an exception
        /// on failure. The bool is the hidden retval, marshaled as a VARIANT_BOOL: zero becomes
        /// false and any other value becomes true.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        bool HasMessages([In, MarshalAs(UnmanagedType.BStr)] string ProductCode);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        void DisplayMessages([In, MarshalAs(UnmanagedType.BStr)] string ProductCode);
        /// <summary>
        /// The returned interface pointer is wrapped in a runtime callable wrapper, which keeps the
        /// native object alive until the wrapper is collected or released with
        /// Marshal.ReleaseComObject.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        Messages GetMessages([In, MarshalAs(UnmanagedType.BStr)] string ProductCode);
        /// <summary>
        /// nDays crosses as a plain 32-bit int, and nothing on the managed side checks its range,
        /// so zero or negative values reach the native object unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        void SetScheduleInterval([In, MarshalAs(UnmanagedType.BStr)] string ProductCode, [In] int nDays);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        int GetScheduleInterval([In, MarshalAs(UnmanagedType.BStr)] string ProductCode);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(7)]
        void DisplayScheduledMessages([In, MarshalAs(UnmanagedType.BStr)] string ProductCode);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(8)]
        bool HasIntervalElapsed([In, MarshalAs(UnmanagedType.BStr)] string ProductCode);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(9)]
        bool IsConnected();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(10)]
        bool CanConnect();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(11)]
        void Register([In, MarshalAs(UnmanagedType.BStr)] string ProductCode, [In, MarshalAs(UnmanagedType.BStr)] string ProductVersion);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(12)]
        void Unregister([In, MarshalAs(UnmanagedType.BStr)] string ProductCode);
        /// <summary>
        /// The defaults on bSilent, nOptions and nExtraInfo are stored as optional-parameter
        /// metadata. A C# call such as AutoUpdate(code) therefore sends false, 0 and 0, and the
        /// native method still receives all four arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(13)]
        bool AutoUpdate([In, MarshalAs(UnmanagedType.BStr)] string ProductCode, [In] bool bSilent = false, [In] int nOptions = 0, [In] int nExtraInfo = 0);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(14)]
        void CancelAutoUpdate();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(21)]
        void SetUserData([In, MarshalAs(UnmanagedType.BStr)] string ProductCode, [In, MarshalAs(UnmanagedType.BStr)] string key, [In, MarshalAs(UnmanagedType.BStr)] string Value);
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(22)]
        string GetUserData([In, MarshalAs(UnmanagedType.BStr)] string ProductCode, [In, MarshalAs(UnmanagedType.BStr)] string key);
        /// <summary>
        /// When RunType is omitted, the compiler supplies RunType.AppStart at the call site, so the
        /// native side always receives an explicit value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(23)]
        void AppUpdate([In, MarshalAs(UnmanagedType.BStr)] string ProductCode, [In] RunType RunType = RunType.AppStart);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(24)]
        bool CheckVersion([MarshalAs(UnmanagedType.BStr)] string ProductCode, [MarshalAs(UnmanagedType.BStr)] string Version, int reserved);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(25)]
        void AppView([In, MarshalAs(UnmanagedType.BStr)] string ProductCode, [MarshalAs(UnmanagedType.BStr)] string Version, [In] RunType RunType = RunType.AppStart, [In] int nExtraInfo = 0);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(26)]
        void RegisterEx([In, MarshalAs(UnmanagedType.BStr)] string ProductCode, [In, MarshalAs(UnmanagedType.BStr)] string ProductVersion, [In, MarshalAs(UnmanagedType.BStr)] string Server);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(27)]
        void SetHost([In, MarshalAs(UnmanagedType.BStr)] string ProductCode, [In, MarshalAs(UnmanagedType.BStr)] string HostURL);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(28)]
        bool IsConnectedEx([MarshalAs(UnmanagedType.BStr)] string ProductCode);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(29)]
        void AppViewEx([MarshalAs(UnmanagedType.BStr)] string ProductCode, [MarshalAs(UnmanagedType.BStr)] string Version, RunType nType, [MarshalAs(UnmanagedType.BStr)] string host, int nExtraInfo);
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(31)]
        Updates EnumUpdates([In, MarshalAs(UnmanagedType.BStr)] string ProductCode);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(32)]
        void ResetLastCheckPerformed([In, MarshalAs(UnmanagedType.BStr)] string ProductCode);
        /// <summary>
        /// get_UpdateMode and set_UpdateMode share DispId 33 because they are the get and put
        /// halves of one COM property indexed by product code. SpecialName marks them as accessors
        /// rather than plain methods. The LanguageID pair at DispId 34 works the same way.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(33)]
        int get_UpdateMode([In, MarshalAs(UnmanagedType.BStr)] string ProductCode);
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(33)]
        void set_UpdateMode([In, MarshalAs(UnmanagedType.BStr)] string ProductCode, [In] int bEnable);
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(34)]
        LanguageCode get_LanguageID([MarshalAs(UnmanagedType.BStr)] string ProductCode);
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(34)]
        void set_LanguageID([MarshalAs(UnmanagedType.BStr)] string ProductCode, [In] LanguageCode pVal);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(35)]
        void AppViewEx2([MarshalAs(UnmanagedType.BStr)] string ProductCode, [MarshalAs(UnmanagedType.BStr)] string Version, RunType nType, [MarshalAs(UnmanagedType.BStr)] string host, int language, int nExtraInfo);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(36)]
        void SetLauncherInterface([MarshalAs(UnmanagedType.Interface), In] ILauncher pVal);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(37)]
        void IntializeEx([In] int reserved, [In, MarshalAs(UnmanagedType.BStr)] string inp);
        /// <summary>
        /// The result comes back as a raw IUnknown, so it arrives as a plain object. The caller
        /// must cast it to a specific COM interface, and that cast throws InvalidCastException if
        /// the native object does not support the interface.
        /// </summary>
        [return: MarshalAs(UnmanagedType.IUnknown)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(38)]
        object GetServiceInterface([In] int reserved);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(39)]
        void RemoveMsgFromExceptionList([In, MarshalAs(UnmanagedType.BStr)] string ProductCode, [In] int MsgID);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(40)]
        void ClearMsgExceptionList([MarshalAs(UnmanagedType.BStr)] string ProductCode);
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(41)]
        MsgExceptionList EnumMsgExceptionList([In, MarshalAs(UnmanagedType.BStr)] string ProductCode);
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(42)]
        ProductList EnumProducts([In] int bAll);
        /// <summary>
        /// saProductCodes crosses as a VARIANT, and a managed array stored in the object is
        /// marshaled as a SAFEARRAY inside it; for example, a string array of two codes becomes a
        /// SAFEARRAY of two BSTRs. Because of the In attribute, any change the callee makes is not
        /// copied back into the caller's variable, even though the parameter is passed by ref.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(56)]
        Updates EnumUpdatesBatch([In, MarshalAs(UnmanagedType.Struct)] ref object saProductCodes, [In] bool bIncludeMsgExceptions);
        /// <summary>
        /// The marshaler copies the returned BSTR into a managed string and then frees the native
        /// BSTR.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(57)]
        string GetHost([In, MarshalAs(UnmanagedType.BStr)] string ProductCode);
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(58)]
        Updates EnumHistory([In, MarshalAs(UnmanagedType.BStr)] string saProductCode);
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(59)]
        string NSVersion([In, MarshalAs(UnmanagedType.BStr)] string ProductCode);
    }
}

namespace MitaRo
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;

    /// <summary>
    /// Declares no base interface, so an object must be queried separately for this GUID. The same
    /// TypeLibType flags apply, and method order again fixes the vtable layout.
    /// </summary>
    [ComImport, TypeLibType(0x1040), Guid("A987303B-5A9C-4F12-9365-1047B6F32E97")]
    public interface IAgentExEx
    {
        /// <summary>
        /// Unlike the IAgentEx6 method of the same name, this DispId 60 version returns nothing to
        /// the caller; only a failing HRESULT comes back, raised as an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(60)]
        void EnumUpdatesBatch([In, MarshalAs(UnmanagedType.Struct)] ref object saProductCodes, [In] bool bIncludeMsgExceptions);
        /// <summary>
        /// The reserved int and the BSTR pass straight through, and any failure reported by the
        /// native side surfaces as an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(61)]
        void IntializeEx(int reserved, [MarshalAs(UnmanagedType.BStr)] string inparam);
    }
}


namespace MitaRo
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;

    /// <summary>
    /// Its methods carry display text, product codes, message IDs, URLs and command lines to the
    /// native object as BSTRs. As with the interfaces above, the GUID must match the native IID and
    /// the declaration order fixes the vtable slots.
    /// </summary>
    [ComImport, TypeLibType(0x1040), Guid("7A76C3A2-131A-49E5-9A38-5C239FDD3D5A")]
    public interface IBasket
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        void AddFile([In, MarshalAs(UnmanagedType.BStr)] string DisplayStatus, [In, MarshalAs(UnmanagedType.BStr)] string rname, [In, MarshalAs(UnmanagedType.BStr)] string cmdline);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        void CancelDownload();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        void DownloadAndInstall(bool Silent);
        /// <summary>
        /// This returns a plain int rather than a bool, so the caller receives exactly the value
        /// the native side reports, not one reduced to true or false.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        int IsComplete();
        /// <summary>
        /// The string parameters have no In attribute, but a BSTR passed by value is marshaled in
        /// one direction only, into the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        void Download([MarshalAs(UnmanagedType.BStr)] string dispname, [MarshalAs(UnmanagedType.BStr)] string urlDownload, [MarshalAs(UnmanagedType.BStr)] string ProductCode, int MsgID, [MarshalAs(UnmanagedType.BStr)] string Title, [MarshalAs(UnmanagedType.BStr)] string cmdline);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        void Initialize([MarshalAs(UnmanagedType.BStr)] string ProductName, [MarshalAs(UnmanagedType.BStr)] string Subject, [MarshalAs(UnmanagedType.BStr)] string DownloadSize, [MarshalAs(UnmanagedType.BStr)] string MoreInfoURL);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(7)]
        void DownloadAndExecute([MarshalAs(UnmanagedType.BStr)] string dispname, [MarshalAs(UnmanagedType.BStr)] string ProductCode, int MsgID, [MarshalAs(UnmanagedType.BStr)] string url, [MarshalAs(UnmanagedType.BStr)] string cmdline);
        /// <summary>
        /// bChained is a bool with no MarshalAs, so it crosses as a VARIANT_BOOL, while priority
        /// and MsgID pass as unchanged 32-bit ints.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(8)]
        void AddFileEx([In, MarshalAs(UnmanagedType.BStr)] string DisplayStatus, [In, MarshalAs(UnmanagedType.BStr)] string rname, [MarshalAs(UnmanagedType.BStr)] string ProductCode, int MsgID, [In, MarshalAs(UnmanagedType.BStr)] string cmdline, [In] int priority, bool bChained);
        /// <summary>
        /// InitializeEx takes the same four strings as Initialize plus a langid int, which is
        /// passed unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(9)]
        void InitializeEx([MarshalAs(UnmanagedType.BStr)] string ProductName, [MarshalAs(UnmanagedType.BStr)] string Subject, [MarshalAs(UnmanagedType.BStr)] string DownloadSize, [MarshalAs(UnmanagedType.BStr)] string MoreInfoURL, int langid);
    }
}
