#pragma warning disable 1591

namespace MitaRo
{
    /// <summary>
    /// ComImport with this Guid makes new AgentClass() ask COM to create the object registered
    /// under that CLSID, so no managed object is allocated, and creation throws a COMException if
    /// the class is not registered. ClassInterfaceType.None generates no class interface, so
    /// callers reach the object only through the interfaces after the colon. The
    /// ComSourceInterfaces string lists event interfaces separated and ended by null characters.
    /// TypeLibType value 2 is TypeLibTypeFlags.FCanCreate, which marks the coclass as creatable.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("548E275F-0290-40E7-B454-738B0C61DE60")]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComSourceInterfacesAttribute("MitaRo._IUpdateEvents\0\0")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(2)))]
    public class AgentClass : IAgentEx6, Agent, _IUpdateEvents_Event, IDevStudio, IAgent3
    {
        // Methods
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern bool HasMessages([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode);

        /// <summary>
        /// Late-bound IDispatch callers invoke a member by its DispId number rather than its name,
        /// so renumbering any DispId in this class breaks those callers even when the name stays
        /// the same.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DisplayMessages([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode);

        /// <summary>
        /// The result comes back as a COM interface pointer wrapped in a runtime callable wrapper
        /// typed as Messages, which holds a reference on the COM object until it is collected or
        /// released with Marshal.ReleaseComObject.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern MitaRo.Messages GetMessages([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode);

        /// <summary>
        /// nDays crosses as a plain 32-bit int with no managed range check, so zero, negative or
        /// very large values reach the COM object unchanged.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void SetScheduleInterval([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.InAttribute()] int nDays);

        /// <summary>
        /// Takes only ProductCode and returns an int, the same type SetScheduleInterval accepts as
        /// nDays.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int GetScheduleInterval([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode);

        /// <summary>
        /// Returns nothing, so a failure reaches the caller only as an exception built from the COM
        /// HRESULT.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void DisplayScheduledMessages([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode);

        /// <summary>
        /// Because a failing HRESULT is thrown rather than returned, a false result is an answer
        /// from the COM object and not an error signal.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern bool HasIntervalElapsed([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode);

        /// <summary>
        /// Takes no ProductCode, unlike IsConnectedEx at DispId 28; IDispatch has no overloading,
        /// so the two forms need separate names and DispIds.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(9)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern bool IsConnected();

        /// <summary>
        /// Parameterless like IsConnected; the two return separate booleans at DispIds 9 and 10, so
        /// a caller that needs both makes two calls into the COM object.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern bool CanConnect();

        /// <summary>
        /// Both strings are marshaled as BSTRs for the duration of the call; the ProductCode
        /// argument is the one Register shares with RegisterEx and Unregister.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(11)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void Register([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductVersion);

        /// <summary>
        /// A null ProductCode is passed as a null BSTR; what that does is decided inside the COM
        /// object.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(12)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void Unregister([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode);

        /// <summary>
        /// The defaults for bSilent, nOptions and nExtraInfo are written into each C# call site
        /// that omits them, so AutoUpdate(code) sends code, false, 0, 0, and changing a default
        /// here affects only callers compiled afterwards.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(13)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern bool AutoUpdate([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.InAttribute()] bool bSilent = false, [System.Runtime.InteropServices.InAttribute()] int nOptions = 0, [System.Runtime.InteropServices.InAttribute()] int nExtraInfo = 0);

        /// <summary>
        /// Takes no product argument, so it names no ProductCode and is issued against the agent
        /// object itself.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void CancelAutoUpdate();

        /// <summary>
        /// Three BSTR arguments: ProductCode, key and Value; GetUserData at DispId 22 takes the
        /// same ProductCode and key pair and returns a BSTR.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(21)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void SetUserData([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string key, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Value);

        /// <summary>
        /// The returned BSTR is copied into a managed string and freed by the marshaler; a null
        /// BSTR arrives as a null string, so callers should test for null as well as empty.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.InteropServices.DispIdAttribute(22)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern string GetUserData([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string key);

        /// <summary>
        /// RunType defaults to RunType.AppStart, so AppUpdate(code) and AppUpdate(code,
        /// RunType.AppStart) send identical arguments.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(23)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void AppUpdate([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.InAttribute()] MitaRo.RunType RunType = MitaRo.RunType.AppStart);

        /// <summary>
        /// These parameters carry no In attribute, but by-value BSTR and int arguments already
        /// default to in-only marshaling, so the call is marshaled the same as its neighbours.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(24)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern bool CheckVersion([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Version, int reserved);

        /// <summary>
        /// Version lacks the In attribute the other parameters have, yet as a by-value string it is
        /// still marshaled in only; AppView(code, ver) sends RunType.AppStart and 0 for the omitted
        /// arguments.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(25)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void AppView([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Version, [System.Runtime.InteropServices.InAttribute()] MitaRo.RunType RunType = MitaRo.RunType.AppStart, [System.Runtime.InteropServices.InAttribute()] int nExtraInfo = 0);

        /// <summary>
        /// Adds a third BSTR, Server, to the Register argument list; the IAgent3 explicit
        /// implementation declares the same three strings.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(26)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void RegisterEx([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductVersion, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Server);

        /// <summary>
        /// HostURL is passed as an opaque BSTR with no managed parsing or format check; GetHost at
        /// DispId 57 takes a ProductCode and returns a BSTR.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(27)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void SetHost([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string HostURL);

        /// <summary>
        /// The ProductCode-taking form of IsConnected, with its own DispId because a dispatch
        /// interface cannot hold two members under one name.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(28)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern bool IsConnectedEx([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode);

        /// <summary>
        /// Has no optional parameters, so every argument must be supplied; AppViewEx2 at DispId 35
        /// has the same list with an int language inserted before nExtraInfo.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(29)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void AppViewEx([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Version, MitaRo.RunType nType, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string host, int nExtraInfo);

        /// <summary>
        /// Returns an Updates interface for one ProductCode; EnumUpdatesBatch at DispId 56 and
        /// EnumHistory at DispId 58 return the same type.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.InteropServices.DispIdAttribute(31)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern MitaRo.Updates EnumUpdates([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode);

        /// <summary>
        /// Takes only ProductCode and returns nothing, so any effect lies inside the COM object and
        /// shows up only through later calls.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(32)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void ResetLastCheckPerformed([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode);

        /// <summary>
        /// C# cannot declare a property that takes a parameter, so the COM property UpdateMode,
        /// indexed by ProductCode, appears as a get_/set_ method pair; SpecialName and the shared
        /// DispId 33 mark the two as one COM property.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(33)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName()]
        public virtual extern int get_UpdateMode([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode);

        /// <summary>
        /// The value is an int named bEnable, matching the getter's int return; a call such as
        /// set_UpdateMode(code, 1) passes it through, and nothing here limits it to 0 or 1.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(33)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName()]
        public virtual extern void set_UpdateMode([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.InAttribute()] int bEnable);

        /// <summary>
        /// Returns the LanguageCode enum; the marshaler passes the underlying integer unchanged, so
        /// a number the enum does not name still arrives as a LanguageCode holding that number.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(34)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName()]
        public virtual extern MitaRo.LanguageCode get_LanguageID([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode);

        /// <summary>
        /// The put half of the LanguageID property, sharing DispId 34 with the getter; ProductCode
        /// is the index and pVal the new value.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(34)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName()]
        public virtual extern void set_LanguageID([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.InAttribute()] MitaRo.LanguageCode pVal);

        /// <summary>
        /// language is a plain int here, not the LanguageCode enum used by LanguageID, so a caller
        /// holding a LanguageCode must cast it, for example (int)lang.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(35)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void AppViewEx2([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Version, MitaRo.RunType nType, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string host, int language, int nExtraInfo);

        /// <summary>
        /// Hands the COM object an ILauncher interface pointer; if pVal is a managed object, the
        /// runtime exposes it through a COM callable wrapper that the COM side can keep referencing
        /// after the call returns.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(36)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void SetLauncherInterface([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] MitaRo.ILauncher pVal);

        /// <summary>
        /// Takes a reserved int and a BSTR named inp; AgentExClass declares a method of the same
        /// name at DispId 61 whose parameters carry no In attribute.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(37)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void IntializeEx([System.Runtime.InteropServices.InAttribute()] int reserved, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string inp);

        /// <summary>
        /// The result is an IUnknown surfaced as object, so callers cast it to the interface they
        /// need; that cast performs a QueryInterface and throws InvalidCastException if the COM
        /// object does not support the interface.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IUnknown)]
        [System.Runtime.InteropServices.DispIdAttribute(38)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern object GetServiceInterface([System.Runtime.InteropServices.InAttribute()] int reserved);

        /// <summary>
        /// Names an entry by ProductCode plus an int MsgID, while ClearMsgExceptionList takes only
        /// the ProductCode.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(39)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void RemoveMsgFromExceptionList([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.InAttribute()] int MsgID);

        /// <summary>
        /// ProductCode has no In attribute here, but as a by-value string it is marshaled in only,
        /// like the other ProductCode arguments.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(40)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void ClearMsgExceptionList([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode);

        /// <summary>
        /// Returns a MsgExceptionList interface wrapper for the given ProductCode, held like the
        /// other returned interfaces until collected or released.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.InteropServices.DispIdAttribute(41)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern MitaRo.MsgExceptionList EnumMsgExceptionList([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode);

        /// <summary>
        /// bAll is an int rather than a bool, so any value, not just 0 or 1, reaches the COM object
        /// unchanged.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.InteropServices.DispIdAttribute(42)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern MitaRo.ProductList EnumProducts([System.Runtime.InteropServices.InAttribute()] int bAll);

        /// <summary>
        /// saProductCodes crosses by reference as a VARIANT; a managed array assigned to it is
        /// converted to a SAFEARRAY inside that VARIANT. The AgentExClass method of the same name
        /// uses DispId 60 and returns nothing, while this one returns Updates.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.InteropServices.DispIdAttribute(56)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern MitaRo.Updates EnumUpdatesBatch([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object saProductCodes, [System.Runtime.InteropServices.InAttribute()] bool bIncludeMsgExceptions);

        /// <summary>
        /// Returns a BSTR copied into a managed string; a null BSTR arrives as null.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.InteropServices.DispIdAttribute(57)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern string GetHost([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode);

        /// <summary>
        /// The parameter is named saProductCode but typed as a single BSTR, not the VARIANT that
        /// EnumUpdatesBatch takes.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.InteropServices.DispIdAttribute(58)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern MitaRo.Updates EnumHistory([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string saProductCode);

        /// <summary>
        /// Returns a BSTR for the given ProductCode; as with GetUserData, a null BSTR becomes a
        /// null managed string.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.InteropServices.DispIdAttribute(59)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern string NSVersion([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode);

        /// <summary>
        /// Explicit implementations like this one are reached only through an IAgent3 reference, as
        /// in ((IAgent3)agent).HasMessages(code); they carry no DispId here, so any dispatch
        /// numbers come from the IAgent3 declaration.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern bool IAgent3.HasMessages([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode);

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern void IAgent3.DisplayMessages([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode);

        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern MitaRo.Messages IAgent3.GetMessages([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode);

        /// <summary>
        /// Mirrors the public SetScheduleInterval; a caller holding an AgentClass variable binds to
        /// the public virtual method, while a caller holding IAgent3 binds to this one.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern void IAgent3.SetScheduleInterval([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.InAttribute()] int nDays);

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern int IAgent3.GetScheduleInterval([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode);

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern void IAgent3.DisplayScheduledMessages([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode);

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern bool IAgent3.HasIntervalElapsed([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode);

        /// <summary>
        /// Same parameterless shape as the public IsConnected, so which member is bound depends
        /// only on the static type of the reference used.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern bool IAgent3.IsConnected();

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern bool IAgent3.CanConnect();

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern void IAgent3.Register([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductVersion);

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern void IAgent3.Unregister([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode);

        /// <summary>
        /// Default values on an explicit implementation never take effect, because calls go through
        /// IAgent3 and use whatever defaults that interface declares.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern bool IAgent3.AutoUpdate([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.InAttribute()] bool bSilent = false, [System.Runtime.InteropServices.InAttribute()] int nOptions = 0, [System.Runtime.InteropServices.InAttribute()] int nExtraInfo = 0);

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern void IAgent3.CancelAutoUpdate();

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern void IAgent3.SetUserData([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string key, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Value);

        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern string IAgent3.GetUserData([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string key);

        /// <summary>
        /// As with AutoUpdate above, the RunType.AppStart default here is not what an IAgent3 call
        /// site uses; the interface's own default applies.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern void IAgent3.AppUpdate([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.InAttribute()] MitaRo.RunType RunType = MitaRo.RunType.AppStart);

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern bool IAgent3.CheckVersion([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Version, int reserved);

        /// <summary>
        /// The defaults for RunType and nExtraInfo are likewise ignored here, since callers can
        /// reach this member only through IAgent3.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern void IAgent3.AppView([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Version, [System.Runtime.InteropServices.InAttribute()] MitaRo.RunType RunType = MitaRo.RunType.AppStart, [System.Runtime.InteropServices.InAttribute()] int nExtraInfo = 0);

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern void IAgent3.RegisterEx([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductVersion, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Server);

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern void IAgent3.SetHost([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string HostURL);

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern bool IAgent3.IsConnectedEx([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode);

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern void IAgent3.AppViewEx([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Version, MitaRo.RunType nType, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string host, int nExtraInfo);
        /// <summary>
        /// A two-key indexer over ProductCode and Name, reachable only through IAgent3, as in
        /// ((IAgent3)agent)[code, name]; its value travels as a VARIANT, so the getter returns
        /// whatever type the COM object puts in it, boxed as object.
        /// </summary>
        extern object IAgent3.this[[System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Name]
        {
            // The VARIANT result is converted to a boxed managed value; an empty VARIANT comes
            // back as null.
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;

            // The param: targets apply to the setter's implicit value parameter, which is
            // marshaled in as a VARIANT, so assigning a string sends VT_BSTR and an int sends
            // VT_I4.
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }
        /// <summary>
        /// Adding the first handler to any of these events connects to the COM object's connection
        /// point for _IUpdateEvents, and removing the last handler disconnects it; until a handler
        /// is attached, the COM object has no sink to call.
        /// </summary>
        public virtual extern event _IUpdateEvents_OnDownloadBeginEventHandler OnDownloadBegin;
        public virtual extern event _IUpdateEvents_OnProgressChangedEventHandler OnProgressChanged;
        /// <summary>
        /// Each event's handler must match its delegate type, so handlers for the _IUpdateEvents
        /// events cannot be attached to the AgentExClass events of the same name.
        /// </summary>
        public virtual extern event _IUpdateEvents_OnDownloadCompleteEventHandler OnDownloadComplete;
        public virtual extern event _IUpdateEvents_OnUpdateBeginEventHandler OnUpdateBegin;
        public virtual extern event _IUpdateEvents_OnUpdateCompleteEventHandler OnUpdateComplete;
    }

    /// <summary>
    /// A second creatable coclass with its own CLSID and event interface _IUpdateEventsEx; it
    /// implements IAgentExEx and AgentEx, not the AgentClass interfaces, so it cannot be used where
    /// IAgent3 is expected.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("DED72938-4B76-40A5-BE13-845F4AF4B983")]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComSourceInterfacesAttribute("MitaRo._IUpdateEventsEx\0\0")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(2)))]
    public class AgentExClass : IAgentExEx, AgentEx, _IUpdateEventsEx_Event
    {
        // Methods
        [System.Runtime.InteropServices.DispIdAttribute(60)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void EnumUpdatesBatch([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object saProductCodes, [System.Runtime.InteropServices.InAttribute()] bool bIncludeMsgExceptions);

        /// <summary>
        /// Same name as the AgentClass method at DispId 37 but dispatched as 61; the int and BSTR
        /// parameters are by value, so both are marshaled in only despite lacking In attributes.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void IntializeEx(int reserved, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string inparam);
        /// <summary>
        /// Five event names repeat those of AgentClass but use _IUpdateEventsEx delegate types, so
        /// each subscription connects to this class's own connection point.
        /// </summary>
        public virtual extern event _IUpdateEventsEx_OnDownloadBeginEventHandler OnDownloadBegin;
        public virtual extern event _IUpdateEventsEx_OnProgressChangedEventHandler OnProgressChanged;
        public virtual extern event _IUpdateEventsEx_OnDownloadCompleteEventHandler OnDownloadComplete;
        public virtual extern event _IUpdateEventsEx_OnUpdateBeginEventHandler OnUpdateBegin;
        public virtual extern event _IUpdateEventsEx_OnUpdateCompleteEventHandler OnUpdateComplete;
        /// <summary>
        /// The only event with no counterpart on AgentClass; it is connected through the same
        /// _IUpdateEventsEx source as the other five.
        /// </summary>
        public virtual extern event _IUpdateEventsEx_OnUpdateNotificationEventHandler OnUpdateNotification;
    }

    /// <summary>
    /// The Guid gives the enum an identity in the type library. The values 1, 4, 8 and 16 are
    /// separate single bits, so they can be ORed into one int, for example AC_APP_START |
    /// AC_APP_MENU gives 9, though such a combination has no named member.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("53A3FD8D-AA13-47A3-8A27-4CADCE83E8CA")]
    public enum ApplicationContext
    {
        /// <summary>
        /// No member has the value 0, so default(ApplicationContext) and an uninitialised field of
        /// this type hold a value with no name.
        /// </summary>
        AC_APP_START = 1,
        AC_END_OF_INSTALL = 4,
        AC_APP_MENU = 8,
        AC_BEGIN_OF_INSTALL = 16
    }

}
#pragma warning restore 1591
