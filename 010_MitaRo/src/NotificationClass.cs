/*
 * Wraps a COM notification object so managed code can query it, authenticate, download, execute
 * and track an update, and can receive its download and update events. The runtime creates the
 * object from the class ID in the Guid attribute and supplies the body of every extern member,
 * forwarding each call to the COM object. The same operations are declared once as public virtual
 * members and again as explicit implementations for INotification7, INotification8 and
 * INotification9. As a result, a caller holding any of those interface types reaches the same
 * underlying COM object. Five extern events carry callbacks from the COM event source back to
 * subscribed handlers.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace MitaRo
{
    /// <summary>
    /// With ComImport, the Guid is the COM class identifier: new NotificationClass() asks COM for
    /// an instance of that class, so changing it points the wrapper at a different class. The
    /// ComSourceInterfaces string lists event source interfaces separated by null characters and
    /// ends with two of them, the format that attribute expects.
    /// </summary>
    [Guid("154DFAB5-B32A-4319-9860-226BCD11BD02")]
    [ComSourceInterfaces("MitaRo._INotificationEvents6\0\0")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport]
    public class NotificationClass : INotification6, Notification, _INotificationEvents6_Event, INotification7, INotification8, INotification9
    {
        /// <summary>
        /// Returns the COM object's array marshaled to a System.Array; its element type and rank
        /// are decided on the COM side, so a caller must check them before casting.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern Array GetAuthenticationParameters();
        /// <summary>
        /// Both arguments are passed as VARIANTs by reference. Only bstrResponse is marked In and
        /// Out, so only its value is copied back to the caller after the call; changes to saValues
        /// are not. The int result is returned unchanged from the COM method.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern int Authenticate([In, MarshalAs(UnmanagedType.Struct)] ref object saValues, [In, Out, MarshalAs(UnmanagedType.Struct)] ref object bstrResponse);
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void AutoAuthenticate();
        /// <summary>
        /// The property is chosen by the NotificationProperty value, passed as its plain number,
        /// and the BSTR result is converted to a managed string by the marshaler.
        /// </summary>
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetProperty([In] NotificationProperty prop);
        /// <summary>
        /// Every property is written as BSTR text, whatever the property is, so any conversion to
        /// or from text is left to the caller and the COM object.
        /// </summary>
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void SetProperty([In] NotificationProperty prop, [In, MarshalAs(UnmanagedType.BStr)] string PropValue);
        /// <summary>
        /// Each DispId is the dispatch ID used for late-bound IDispatch calls and must match the ID
        /// the COM object assigns, so these numbers cannot be renumbered freely.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(6)]
        public virtual extern bool IsNextUse();
        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern bool IsUpdate();
        [DispId(8)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern bool IsMessage();
        /// <summary>
        /// When Destination is omitted, the compiler passes an empty string at the call site; both
        /// flags and the string go to the COM object unchanged.
        /// </summary>
        [DispId(9)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern bool Download([In] bool bSilent, [In] bool bBackground, [In, MarshalAs(UnmanagedType.BStr)] string Destination = "");
        [DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Execute();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(11)]
        public virtual extern void DownloadAndExecute();
        [DispId(12)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern bool IsDownloadInProgress();
        [DispId(13)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void CancelUpdate();
        [DispId(14)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void SetComplete([In] bool bDeleteLocalFile);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(15)]
        public virtual extern void SetLauncherInterface([In, MarshalAs(UnmanagedType.Interface)] ILauncher pLauncher);
        /// <summary>
        /// If the caller omits LanguageID, the compiler writes 1033 into the calling code, so a
        /// changed default here only reaches callers that are recompiled.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(16)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetDownloadErrorDescription([In] int LanguageID = 1033);
        /// <summary>
        /// Its DispId jumps to 50 instead of following 16. The public ScheduleDownload declared
        /// further down is a separate member, not an alias of this one.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(50)]
        public virtual extern bool __ScheduleDownload();
        /// <summary>
        /// From here on, each member is an explicit implementation with no DispId and no public
        /// access. These let a reference typed as INotification7 bind to this class, and the
        /// runtime forwards the call through the COM object's INotification7 interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern Array INotification7.GetAuthenticationParameters();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern int INotification7.Authenticate([In, MarshalAs(UnmanagedType.Struct)] ref object saValues, [In, Out, MarshalAs(UnmanagedType.Struct)] ref object bstrResponse);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern void INotification7.AutoAuthenticate();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        extern string INotification7.GetProperty([In] NotificationProperty prop);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern void INotification7.SetProperty([In] NotificationProperty prop, [In, MarshalAs(UnmanagedType.BStr)] string PropValue);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern bool INotification7.IsNextUse();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern bool INotification7.IsUpdate();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern bool INotification7.IsMessage();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern bool INotification7.Download([In] bool bSilent, [In] bool bBackground, [In, MarshalAs(UnmanagedType.BStr)] string Destination = "");
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern void INotification7.Execute();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern void INotification7.DownloadAndExecute();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern bool INotification7.IsDownloadInProgress();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern void INotification7.CancelUpdate();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern void INotification7.SetComplete([In] bool bDeleteLocalFile);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern void INotification7.SetLauncherInterface([In, MarshalAs(UnmanagedType.Interface)] ILauncher pLauncher);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        extern string INotification7.GetDownloadErrorDescription([In] int LanguageID = 1033);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern bool INotification7.__ScheduleDownload();
        /// <summary>
        /// PauseDownload has no explicit INotification7 version here, while INotification8 and
        /// INotification9 each get one below.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void PauseDownload();
        /// <summary>
        /// The INotification8 block repeats the INotification7 set and adds PauseDownload.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern Array INotification8.GetAuthenticationParameters();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern int INotification8.Authenticate([In, MarshalAs(UnmanagedType.Struct)] ref object saValues, [In, Out, MarshalAs(UnmanagedType.Struct)] ref object bstrResponse);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern void INotification8.AutoAuthenticate();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        extern string INotification8.GetProperty([In] NotificationProperty prop);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern void INotification8.SetProperty([In] NotificationProperty prop, [In, MarshalAs(UnmanagedType.BStr)] string PropValue);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern bool INotification8.IsNextUse();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern bool INotification8.IsUpdate();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern bool INotification8.IsMessage();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern bool INotification8.Download([In] bool bSilent, [In] bool bBackground, [In, MarshalAs(UnmanagedType.BStr)] string Destination = "");
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern void INotification8.Execute();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern void INotification8.DownloadAndExecute();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern bool INotification8.IsDownloadInProgress();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern void INotification8.CancelUpdate();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern void INotification8.SetComplete([In] bool bDeleteLocalFile);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern void INotification8.SetLauncherInterface([In, MarshalAs(UnmanagedType.Interface)] ILauncher pLauncher);
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern string INotification8.GetDownloadErrorDescription([In] int LanguageID = 1033);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern bool INotification8.__ScheduleDownload();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern void INotification8.PauseDownload();
        /// <summary>
        /// Takes an UpdateProperty, not a NotificationProperty; the two enums are distinct types,
        /// so a value of one cannot be passed as the other without a cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string QueryValue([In] UpdateProperty prop);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern bool ScheduleDownload();
        /// <summary>
        /// The INotification9 block repeats the INotification8 set and adds QueryValue and
        /// ScheduleDownload, each forwarded through the COM object's INotification9 interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern Array INotification9.GetAuthenticationParameters();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern int INotification9.Authenticate([In, MarshalAs(UnmanagedType.Struct)] ref object saValues, [In, Out, MarshalAs(UnmanagedType.Struct)] ref object bstrResponse);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern void INotification9.AutoAuthenticate();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        extern string INotification9.GetProperty([In] NotificationProperty prop);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern void INotification9.SetProperty([In] NotificationProperty prop, [In, MarshalAs(UnmanagedType.BStr)] string PropValue);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern bool INotification9.IsNextUse();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern bool INotification9.IsUpdate();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern bool INotification9.IsMessage();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern bool INotification9.Download([In] bool bSilent, [In] bool bBackground, [In, MarshalAs(UnmanagedType.BStr)] string Destination = "");
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern void INotification9.Execute();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern void INotification9.DownloadAndExecute();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern bool INotification9.IsDownloadInProgress();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern void INotification9.CancelUpdate();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern void INotification9.SetComplete([In] bool bDeleteLocalFile);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern void INotification9.SetLauncherInterface([In, MarshalAs(UnmanagedType.Interface)] ILauncher pLauncher);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        extern string INotification9.GetDownloadErrorDescription([In] int LanguageID = 1033);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern bool INotification9.__ScheduleDownload();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern void INotification9.PauseDownload();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        extern string INotification9.QueryValue([In] UpdateProperty prop);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern bool INotification9.ScheduleDownload();
        /// <summary>
        /// IsSoftwareUpdate and IsInfoUpdate exist only as public members here, with no explicit
        /// interface copies.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern bool IsSoftwareUpdate();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern bool IsInfoUpdate();
        /// <summary>
        /// Unlike Download, Destination has no default, so every caller must supply it. bSilent
        /// lacks [In], but a by-value bool is passed inward only anyway.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern bool DownloadEx(bool bSilent, [In] bool bBackground, [In, MarshalAs(UnmanagedType.BStr)] string Destination);
        /// <summary>
        /// Complete and SetComplete both take bDeleteLocalFile but are separate COM members;
        /// calling one does not call the other from this side.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Complete([In] bool bDeleteLocalFile);
        /// <summary>
        /// The attribute is a bare int with no enum to limit it, so its accepted range is whatever
        /// the COM object enforces.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void AddToExceptionList([In] int attribute);
        /// <summary>
        /// Pairs with QueryValue: the same UpdateProperty selector, with the value written as BSTR
        /// text.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void SetValue([In] UpdateProperty prop, [In, MarshalAs(UnmanagedType.BStr)] string PropValue);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void ExecuteEx([MarshalAs(UnmanagedType.BStr)] string location);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void DisconnectandContinueDownloading();
        /// <summary>
        /// Unlike GetDownloadErrorDescription, LanguageID has no default here, so every caller must
        /// pass it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetErrorDescription(int LanguageID);
        /// <summary>
        /// The runtime supplies add and remove for each extern event, tying handlers to the COM
        /// event source named in ComSourceInterfaces. The handlers run when the COM object raises
        /// the matching callback.
        /// </summary>
        public virtual extern event _INotificationEvents6_OnDownloadBeginEventHandler OnDownloadBegin;
        public virtual extern event _INotificationEvents6_OnProgressChangedEventHandler OnProgressChanged;
        public virtual extern event _INotificationEvents6_OnDownloadCompleteEventHandler OnDownloadComplete;
        public virtual extern event _INotificationEvents6_OnUpdateBeginEventHandler OnUpdateBegin;
        public virtual extern event _INotificationEvents6_OnUpdateCompleteEventHandler OnUpdateComplete;
    }
}
