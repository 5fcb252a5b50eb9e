/*
 * Declares .NET COM interop views of interfaces implemented outside managed code: four versions of
 * a notification interface, four enumerable list or collection interfaces, and a product
 * registration interface. Each interface is imported by GUID and carries TypeLibType flags for a
 * dual, dispatchable interface. Early-bound calls therefore go through vtable slots, taken in
 * declaration order after the IUnknown and IDispatch methods, while late-bound callers use the
 * DispIds. INotification7, 8 and 9 each extend the previous version and redeclare every inherited
 * member with new, in the same order. COM interop lays out a derived interface's vtable only from
 * the members that interface declares. The enumerable interfaces expose only an enumerator, which
 * a custom marshaler adapts for foreach.
 */
namespace MitaRo {
    using System;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// INotification6 interface
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("23BF34E5-5C31-49CF-BB68-1EEE96EAC0A2")]
    [System.Runtime.InteropServices.TypeLibType(((System.Int16)(4160)))]
    public interface INotification6 {
        
        /// <summary>
        /// Has no managed body: InternalCall on a ComImport interface sends the call to the COM
        /// object, and a failing HRESULT is thrown as a managed exception instead of being
        /// returned. The result is a SAFEARRAY marshaled to System.Array, and the server decides
        /// its element type and rank, so check them before indexing. As the first declared member,
        /// it takes the first slot after IDispatch, so nothing may be inserted above it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1)]
        System.Array GetAuthenticationParameters();
        
        /// <summary>
        /// Both arguments travel as VARIANTs passed by reference because of MarshalAs Struct with
        /// ref. bstrResponse is also marked Out, so the server can replace the caller's object, and
        /// its new runtime type is whatever the VARIANT held. The int result is the method's own
        /// return value and not the HRESULT, which interop consumes and turns into an exception on
        /// failure.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(2)]
        int Authenticate([System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object saValues, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Out] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object bstrResponse);
        
        /// <summary>
        /// Takes no arguments and returns nothing, so the only failure signal a caller sees is the
        /// exception raised from a failing HRESULT.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(3)]
        void AutoAuthenticate();
        
        /// <summary>
        /// The BSTR the server returns is converted to a managed string and the unmanaged copy is
        /// released by the marshaler. A null BSTR comes back as a null string, so callers must
        /// handle null as well as empty.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(4)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetProperty([System.Runtime.InteropServices.In()] NotificationProperty prop);
        
        /// <summary>
        /// PropValue is copied into a new BSTR for the duration of the call, and a null string is
        /// passed as a null BSTR. The prop argument is passed by value and is marked In only.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(5)]
        void SetProperty([System.Runtime.InteropServices.In()] NotificationProperty prop, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string PropValue);
        
        /// <summary>
        /// Without a MarshalAs on the return, interop marshals this bool as a VARIANT_BOOL, the COM
        /// interop default. The same applies to every bool parameter and return in these
        /// interfaces.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(6)]
        bool IsNextUse();
        
        /// <summary>
        /// Its own vtable slot and DispId 7 sit between IsNextUse and IsMessage. Reordering these
        /// three would make each early-bound call reach a different server method.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(7)]
        bool IsUpdate();
        
        /// <summary>
        /// Returns a VARIANT_BOOL converted to bool, with no arguments crossing the boundary.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(8)]
        bool IsMessage();
        
        /// <summary>
        /// Destination is optional in C#, so its default value is compiled into each calling
        /// assembly. Changing it here has no effect until those callers are rebuilt. Both flags are
        /// passed by value as VARIANT_BOOLs.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(9)]
        bool Download([System.Runtime.InteropServices.In()] bool bSilent, [System.Runtime.InteropServices.In()] bool bBackground, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Destination = "");
        
        /// <summary>
        /// Takes no arguments and performs the whole operation inside the COM object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(10)]
        void Execute();
        
        /// <summary>
        /// A separate server method with its own slot and DispId, not a managed combination of
        /// Download and Execute, because no interface member here has a managed body.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(11)]
        void DownloadAndExecute();
        
        /// <summary>
        /// Each call crosses into the COM object and reports the state at that moment, so a true
        /// result can change before the caller acts on it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(12)]
        bool IsDownloadInProgress();
        
        /// <summary>
        /// Returns nothing, so callers learn of failure only through the exception produced from
        /// the HRESULT.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(13)]
        void CancelUpdate();
        
        /// <summary>
        /// The single flag is marshaled as a VARIANT_BOOL. Its effect is decided entirely by the
        /// server.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(14)]
        void SetComplete([System.Runtime.InteropServices.In()] bool bDeleteLocalFile);
        
        /// <summary>
        /// UnmanagedType.Interface passes pLauncher as a COM interface pointer. A managed
        /// implementation is reached through a COM-callable wrapper, and a null reference becomes a
        /// null pointer.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(15)]
        void SetLauncherInterface([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ILauncher pLauncher);
        
        /// <summary>
        /// When the argument is omitted, the compiler inserts 1033 at the call site. Callers that
        /// need another LanguageID pass it explicitly. System.Int32 is the same type as int.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(16)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetDownloadErrorDescription([System.Runtime.InteropServices.In()] System.Int32 LanguageID = 1033);

        /// <summary>
        /// DispId 50 is out of numeric sequence but does not affect the vtable. The slot comes from
        /// this member's position after GetDownloadErrorDescription, and the DispId is used only by
        /// late-bound callers.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(50)]
        bool __ScheduleDownload();
    }
    
    /// <summary>
    /// INotification7 interface
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("12A9C800-E7AE-4CF1-8D42-BD30AEE223A1")]
    [System.Runtime.InteropServices.TypeLibType(((System.Int16)(4160)))]
    public interface INotification7 : MitaRo.INotification6 {
        
        /// <summary>
        /// Redeclared with new, like every INotification6 member below, in the same order and with
        /// the same DispIds. This keeps the first 17 slots after IDispatch in this interface
        /// identical to the base layout. Omitting or reordering any redeclaration shifts the slot
        /// of every later member.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1)]
        new System.Array GetAuthenticationParameters();
        
        /// <summary>
        /// The redeclaration must repeat the base signature's marshaling attributes exactly: both
        /// VARIANTs passed by reference, and bstrResponse In and Out. A mismatch would change how
        /// arguments cross the boundary for this interface only.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(2)]
        new int Authenticate([System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object saValues, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Out] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object bstrResponse);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(3)]
        new void AutoAuthenticate();
        
        /// <summary>
        /// Matches the base member's BStr return marshaling so that the string conversion is the
        /// same whichever interface type the caller holds.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(4)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        new string GetProperty([System.Runtime.InteropServices.In()] NotificationProperty prop);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(5)]
        new void SetProperty([System.Runtime.InteropServices.In()] NotificationProperty prop, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string PropValue);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(6)]
        new bool IsNextUse();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(7)]
        new bool IsUpdate();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(8)]
        new bool IsMessage();
        
        /// <summary>
        /// Because new hides the base member, the compiler takes the optional Destination default
        /// from whichever interface the caller's reference is typed as. Each version therefore
        /// repeats the same default, so that callers get the same value regardless of the reference
        /// type.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(9)]
        new bool Download([System.Runtime.InteropServices.In()] bool bSilent, [System.Runtime.InteropServices.In()] bool bBackground, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Destination = "");
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(10)]
        new void Execute();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(11)]
        new void DownloadAndExecute();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(12)]
        new bool IsDownloadInProgress();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(13)]
        new void CancelUpdate();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(14)]
        new void SetComplete([System.Runtime.InteropServices.In()] bool bDeleteLocalFile);
        
        /// <summary>
        /// Kept at the same position as in INotification6 so that SetLauncherInterface,
        /// GetDownloadErrorDescription and __ScheduleDownload keep their slots in this vtable.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(15)]
        new void SetLauncherInterface([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ILauncher pLauncher);
        
        /// <summary>
        /// Repeats the base default LanguageID, so an omitted argument compiles to the same value
        /// through either interface type.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(16)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        new string GetDownloadErrorDescription([System.Runtime.InteropServices.In()] System.Int32 LanguageID = 1033);

        /// <summary>
        /// Declared before PauseDownload, as in the base order, so the inherited layout ends here
        /// and the new member is appended after it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(50)]
        new bool __ScheduleDownload();
        
        /// <summary>
        /// The only member INotification7 adds. It takes the slot after __ScheduleDownload and uses
        /// DispId 17, the next number after the base's contiguous range of 1 to 16.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(17)]
        void PauseDownload();
    }
    
    /// <summary>
    /// INotification8 interface
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("DEE09E96-C89C-4D02-9972-7358898EC5E1")]
    [System.Runtime.InteropServices.TypeLibType(((System.Int16)(4160)))]
    public interface INotification8 : MitaRo.INotification7 {
        
        /// <summary>
        /// Opens INotification8's redeclaration of all 18 INotification7 members, in the same order
        /// and with the same DispIds. The two members this version adds can then be appended after
        /// PauseDownload without disturbing any earlier slot.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1)]
        new System.Array GetAuthenticationParameters();
        
        /// <summary>
        /// Repeats the by-reference VARIANT marshaling of the base declarations. If it differed
        /// from INotification6 and INotification7, early-bound calls through INotification8 would
        /// pass the arguments differently.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(2)]
        new int Authenticate([System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object saValues, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Out] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object bstrResponse);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(3)]
        new void AutoAuthenticate();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(4)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        new string GetProperty([System.Runtime.InteropServices.In()] NotificationProperty prop);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(5)]
        new void SetProperty([System.Runtime.InteropServices.In()] NotificationProperty prop, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string PropValue);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(6)]
        new bool IsNextUse();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(7)]
        new bool IsUpdate();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(8)]
        new bool IsMessage();
        
        /// <summary>
        /// Carries the same optional Destination default as the earlier versions, because the
        /// default applied depends on the static interface type at the call site.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(9)]
        new bool Download([System.Runtime.InteropServices.In()] bool bSilent, [System.Runtime.InteropServices.In()] bool bBackground, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Destination = "");
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(10)]
        new void Execute();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(11)]
        new void DownloadAndExecute();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(12)]
        new bool IsDownloadInProgress();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(13)]
        new void CancelUpdate();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(14)]
        new void SetComplete([System.Runtime.InteropServices.In()] bool bDeleteLocalFile);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(15)]
        new void SetLauncherInterface([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ILauncher pLauncher);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(16)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        new string GetDownloadErrorDescription([System.Runtime.InteropServices.In()] System.Int32 LanguageID = 1033);

        /// <summary>
        /// Keeps its DispId of 50 and its place before PauseDownload, matching INotification7's
        /// slot order.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(50)]
        new bool __ScheduleDownload();
        
        /// <summary>
        /// Repeats the member INotification7 added, now at the end of the inherited block,
        /// immediately before QueryValue.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(17)]
        new void PauseDownload();
        
        /// <summary>
        /// Added in this version and takes an UpdateProperty rather than the NotificationProperty
        /// used by GetProperty. The reply is a BSTR turned into a string, and a null BSTR comes
        /// back as null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(18)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string QueryValue([System.Runtime.InteropServices.In()] UpdateProperty prop);
        
        /// <summary>
        /// A separate member from __ScheduleDownload, which stays in the inherited layout above,
        /// with its own slot and DispId 19. The two are not aliases at the interop level.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(19)]
        bool ScheduleDownload();
    }
    
    /// <summary>
    /// INotification9 interface
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("DA5488DB-B10F-4136-A61B-A8CC2B436A72")]
    [System.Runtime.InteropServices.TypeLibType(((System.Int16)(4160)))]
    public interface INotification9 : MitaRo.INotification8 {
        
        /// <summary>
        /// Opens INotification9's redeclaration of all 20 INotification8 members, keeping their
        /// order and DispIds, so that the eleven members added by this version start right after
        /// ScheduleDownload.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1)]
        new System.Array GetAuthenticationParameters();
        
        /// <summary>
        /// Unchanged from the earlier versions: the same VARIANT-by-reference marshaling, and the
        /// int returned is the server's value, not an HRESULT.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(2)]
        new int Authenticate([System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object saValues, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Out] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object bstrResponse);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(3)]
        new void AutoAuthenticate();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(4)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        new string GetProperty([System.Runtime.InteropServices.In()] NotificationProperty prop);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(5)]
        new void SetProperty([System.Runtime.InteropServices.In()] NotificationProperty prop, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string PropValue);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(6)]
        new bool IsNextUse();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(7)]
        new bool IsUpdate();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(8)]
        new bool IsMessage();
        
        /// <summary>
        /// Repeats the optional Destination default, since this is the declaration the compiler
        /// binds to when the caller holds an INotification9 reference.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(9)]
        new bool Download([System.Runtime.InteropServices.In()] bool bSilent, [System.Runtime.InteropServices.In()] bool bBackground, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Destination = "");
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(10)]
        new void Execute();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(11)]
        new void DownloadAndExecute();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(12)]
        new bool IsDownloadInProgress();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(13)]
        new void CancelUpdate();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(14)]
        new void SetComplete([System.Runtime.InteropServices.In()] bool bDeleteLocalFile);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(15)]
        new void SetLauncherInterface([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ILauncher pLauncher);
        
        /// <summary>
        /// Keeps the omitted-argument value used by every earlier version, so an INotification9
        /// caller that omits LanguageID compiles to the same argument.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(16)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        new string GetDownloadErrorDescription([System.Runtime.InteropServices.In()] System.Int32 LanguageID = 1033);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(50)]
        new bool __ScheduleDownload();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(17)]
        new void PauseDownload();
        
        /// <summary>
        /// Redeclared from INotification8 with the same UpdateProperty parameter and BStr return.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(18)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        new string QueryValue([System.Runtime.InteropServices.In()] UpdateProperty prop);

        /// <summary>
        /// Kept as the last inherited member, so that IsSoftwareUpdate takes the next slot.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(19)]
        new bool ScheduleDownload();

        /// <summary>
        /// New in this version, with DispId 20 following ScheduleDownload's 19. The bool result is
        /// marshaled as a VARIANT_BOOL.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(20)]
        bool IsSoftwareUpdate();

        /// <summary>
        /// Uses DispId 21. The next member jumps to 25, so DispIds cannot be derived from
        /// declaration position and must match the server's numbers exactly.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(21)]
        bool IsInfoUpdate();

        /// <summary>
        /// Unlike Download, Destination has no default here, so every caller supplies all three
        /// arguments. The first flag has no In attribute, but a by-value parameter is passed in
        /// only, so it marshals as the other flag does.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(25)]
        bool DownloadEx(bool bSilent, [System.Runtime.InteropServices.In()] bool bBackground, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Destination);

        /// <summary>
        /// A separate server method with DispId 26, distinct from the inherited SetComplete at
        /// DispId 14, although both take one bool.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(26)]
        void Complete([System.Runtime.InteropServices.In()] bool bDeleteLocalFile);

        /// <summary>
        /// The attribute is passed as a plain 32-bit integer. Which values are accepted is decided
        /// by the COM object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(30)]
        void AddToExceptionList([System.Runtime.InteropServices.In()] int attribute);

        /// <summary>
        /// Takes the UpdateProperty type that QueryValue reads. PropValue is marshaled to a
        /// temporary BSTR, and null becomes a null BSTR.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(31)]
        void SetValue([System.Runtime.InteropServices.In()] UpdateProperty prop, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string PropValue);

        /// <summary>
        /// Lacks In attributes, but the location string is passed by value, so it is copied to a
        /// BSTR for the call only.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(32)]
        void ExecuteEx([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string location);

        /// <summary>
        /// Has no arguments or result. Failure surfaces only as an exception converted from the
        /// HRESULT.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(33)]
        void DisconnectandContinueDownloading();

        /// <summary>
        /// LanguageID has no default here, unlike GetDownloadErrorDescription, so each caller must
        /// pass one. The returned BSTR becomes a managed string.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(34)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetErrorDescription(int LanguageID);
    }
    
    /// <summary>
    /// INotificationCollection interface
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("492AC25A-2465-4C47-98E4-5A91CF0B0C8F")]
    [System.Runtime.InteropServices.TypeLibType(((System.Int16)(4160)))]
    public interface INotificationCollection : System.Collections.IEnumerable {
        
        /// <summary>
        /// DispId -4 is the standard COM new-enum identifier. The EnumeratorToEnumVariantMarshaler
        /// wraps the IEnumVARIANT the object returns as an IEnumerator. The new modifier replaces
        /// IEnumerable.GetEnumerator, so foreach over this interface uses this marshaled
        /// enumerator. Element types are whatever VARIANTs the server yields.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(-4)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler" +
            ", CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d5" +
            "0a3a")]
        new System.Collections.IEnumerator GetEnumerator();
    }
    
    /// <summary>
    /// IProductList interface
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("D8A8AC6D-E346-470D-B7A0-4C7E9F78E8C2")]
    [System.Runtime.InteropServices.TypeLibType(((System.Int16)(4160)))]
    public interface IProductList : System.Collections.IEnumerable {
        
        /// <summary>
        /// Bound to the new-enum DispId and marshaled through the same custom marshaler as the
        /// other enumerable interfaces. This enumerator is the only member the interface declares.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(-4)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler" +
            ", CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d5" +
            "0a3a")]
        new System.Collections.IEnumerator GetEnumerator();
    }
    
    /// <summary>
    /// IProductRegistration interface
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("34F10A67-2732-49B4-845E-13E34FF81881")]
    [System.Runtime.InteropServices.TypeLibType(((System.Int16)(4160)))]
    public interface IProductRegistration {
        
        /// <summary>
        /// Both arguments are marshaled as BSTRs and the method returns nothing, so a rejected
        /// product is reported only through the exception from a failing HRESULT. Its DispId starts
        /// at 2.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(2)]
        void AddProduct([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductIniPath);
        
        /// <summary>
        /// Takes only the ProductCode string, as a BSTR, and returns nothing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(3)]
        void RemoveProduct([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProductCode);
        
        /// <summary>
        /// Has no parameters or result. Its effect is entirely inside the COM object, and failure
        /// appears only as an exception.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(4)]
        void Repair();
        
        /// <summary>
        /// The uninstall flag has no MarshalAs attribute, so it crosses as a VARIANT_BOOL by COM
        /// interop default.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(5)]
        void SetShareKeys(bool uninstall);
    }
    
    /// <summary>
    /// IProfileCollection interface
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("845045F3-7737-40E5-95E1-766DAFA69D09")]
    [System.Runtime.InteropServices.TypeLibType(((System.Int16)(4160)))]
    public interface IProfileCollection : System.Collections.IEnumerable {
        
        /// <summary>
        /// Uses the same DispId -4 and marshaler pairing, so enumerating this collection yields the
        /// objects the server's IEnumVARIANT returns.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(-4)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler" +
            ", CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d5" +
            "0a3a")]
        new System.Collections.IEnumerator GetEnumerator();
    }
    
    /// <summary>
    /// IProfileList interface
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("ECD93F57-1B76-499E-9700-963C3F59AA3E")]
    [System.Runtime.InteropServices.TypeLibType(((System.Int16)(4160)))]
    public interface IProfileList : System.Collections.IEnumerable {
        
        /// <summary>
        /// Declared exactly like the other enumerable interfaces, and differs only in its GUID.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(-4)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler" +
            ", CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d5" +
            "0a3a")]
        new System.Collections.IEnumerator GetEnumerator();
    }
}
