namespace MitaRo
{
    using System.Runtime.InteropServices;

    // The agent's interfaces and enums that the interop's coclasses and event providers are made of.
    // An interface without a Guid attribute carries no type-library id. A coclass interface
    // takes the id of its default interface, the first its coclass lists.

    /// <summary>
    /// The agent coclass's interface: its commands and its update events.
    /// </summary>
    [ComImport, CoClass(typeof(AgentClass)), Guid("C405EA86-DB52-4F31-9C3D-136024218916")]
    public interface Agent : IAgentEx6, _IUpdateEvents_Event
    {
    }

    [ComImport, CoClass(typeof(AgentExClass)), Guid("A987303B-5A9C-4F12-9365-1047B6F32E97")]
    public interface AgentEx : IAgentExEx, _IUpdateEventsEx_Event
    {
    }

    /// <summary>
    /// One notification (an update or a message) with its download and update events.
    /// </summary>
    [ComImport, CoClass(typeof(NotificationClass)), Guid("23BF34E5-5C31-49CF-BB68-1EEE96EAC0A2")]
    public interface Notification : INotification6, _INotificationEvents6_Event
    {
    }

    [ComImport, CoClass(typeof(NotificationCollectionClass)), Guid("492AC25A-2465-4C47-98E4-5A91CF0B0C8F")]
    public interface NotificationCollection : INotificationCollection
    {
    }

    [ComImport, CoClass(typeof(ProductListClass)), Guid("D8A8AC6D-E346-470D-B7A0-4C7E9F78E8C2")]
    public interface ProductList : IProductList, _IProductListEvents_Event
    {
    }

    [ComImport, CoClass(typeof(ProductRegistrationClass)), Guid("34F10A67-2732-49B4-845E-13E34FF81881")]
    public interface ProductRegistration : IProductRegistration
    {
    }

    [ComImport, CoClass(typeof(ProfileCollectionClass)), Guid("845045F3-7737-40E5-95E1-766DAFA69D09")]
    public interface ProfileCollection : IProfileCollection
    {
    }

    [ComImport, CoClass(typeof(ProfileListClass)), Guid("ECD93F57-1B76-499E-9700-963C3F59AA3E")]
    public interface ProfileList : IProfileList
    {
    }

    /// <summary>
    /// The agent's earlier interface, which IAgentEx6 repeats in full.
    /// </summary>
    public interface IAgentEx2
    {
    }

    /// <summary>
    /// The agent's third interface, as the agent coclass implements it.
    /// </summary>
    public interface IAgent3
    {
bool HasMessages([In] [MarshalAs(UnmanagedType.BStr)] string ProductCode);
        void DisplayMessages([In] [MarshalAs(UnmanagedType.BStr)] string ProductCode);
        [return: MarshalAs(UnmanagedType.Interface)]
        Messages GetMessages([In] [MarshalAs(UnmanagedType.BStr)] string ProductCode);
        void SetScheduleInterval([In] [MarshalAs(UnmanagedType.BStr)] string ProductCode, [In] int nDays);
        int GetScheduleInterval([In] [MarshalAs(UnmanagedType.BStr)] string ProductCode);
        void DisplayScheduledMessages([In] [MarshalAs(UnmanagedType.BStr)] string ProductCode);
        bool HasIntervalElapsed([In] [MarshalAs(UnmanagedType.BStr)] string ProductCode);
        bool IsConnected();
        bool CanConnect();
        void Register([In] [MarshalAs(UnmanagedType.BStr)] string ProductCode, [In] [MarshalAs(UnmanagedType.BStr)] string ProductVersion);
        void Unregister([In] [MarshalAs(UnmanagedType.BStr)] string ProductCode);
        bool AutoUpdate([In] [MarshalAs(UnmanagedType.BStr)] string ProductCode, [In] bool bSilent = false, [In] int nOptions = 0, [In] int nExtraInfo = 0);
        void CancelAutoUpdate();
        void SetUserData([In] [MarshalAs(UnmanagedType.BStr)] string ProductCode, [In] [MarshalAs(UnmanagedType.BStr)] string key, [In] [MarshalAs(UnmanagedType.BStr)] string Value);
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetUserData([In] [MarshalAs(UnmanagedType.BStr)] string ProductCode, [In] [MarshalAs(UnmanagedType.BStr)] string key);
        void AppUpdate([In] [MarshalAs(UnmanagedType.BStr)] string ProductCode, [In] RunType RunType = RunType.AppStart);
        bool CheckVersion([MarshalAs(UnmanagedType.BStr)] string ProductCode, [MarshalAs(UnmanagedType.BStr)] string Version, int reserved);
        void AppView([In] [MarshalAs(UnmanagedType.BStr)] string ProductCode, [MarshalAs(UnmanagedType.BStr)] string Version, [In] RunType RunType = RunType.AppStart, [In] int nExtraInfo = 0);
        void RegisterEx([In] [MarshalAs(UnmanagedType.BStr)] string ProductCode, [In] [MarshalAs(UnmanagedType.BStr)] string ProductVersion, [In] [MarshalAs(UnmanagedType.BStr)] string Server);
        void SetHost([In] [MarshalAs(UnmanagedType.BStr)] string ProductCode, [In] [MarshalAs(UnmanagedType.BStr)] string HostURL);
        bool IsConnectedEx([MarshalAs(UnmanagedType.BStr)] string ProductCode);
        void AppViewEx([MarshalAs(UnmanagedType.BStr)] string ProductCode, [MarshalAs(UnmanagedType.BStr)] string Version, RunType nType, [MarshalAs(UnmanagedType.BStr)] string host, int nExtraInfo);
        object this[[MarshalAs(UnmanagedType.BStr)] string ProductCode, [MarshalAs(UnmanagedType.BStr)] string Name] { get; set; }
    }

    /// <summary>
    /// Interfaces the agent hands out or takes whose members no file calls.
    /// </summary>
    public interface IDevStudio
    {
    }

    public interface ILauncher
    {
    }

    public interface Messages
    {
    }

    public interface Updates
    {
    }

    public interface MsgExceptionList
    {
    }

    /// <summary>
    /// When the agent is asked to run: only the start of the application is named (the values are
    /// chosen here).
    /// </summary>
    public enum RunType
    {
        AppStart
    }

    /// <summary>
    /// The update values a notification's QueryValue and SetValue take; no file names one.
    /// </summary>
    public enum UpdateProperty
    {
    }

    /// <summary>
    /// The languages a product registers with the agent in (the web-update service's language table); the values are
    /// chosen here, in that table's order.
    /// </summary>
    public enum LanguageCode
    {
        LANG_BASQUE, LANG_BULGARIAN, LANG_CATALAN, LANG_CHINESE_SIMPLIFIED, LANG_CHINESE_TRADITIONAL, LANG_CROATIAN,
        LANG_CZECH, LANG_DANISH, LANG_DUTCH, LANG_ENGLISH, LANG_FINNISH, LANG_FRENCH_CANADA, LANG_FRENCH_FRANCE,
        LANG_GERMAN, LANG_GREEK, LANG_HUNGARIAN, LANG_INDONESIAN, LANG_ITALIAN, LANG_JAPANESE, LANG_KOREAN,
        LANG_NORWEGIAN, LANG_POLISH, LANG_PORTUGUESE_BRAZIL, LANG_PORTUGUESE_PORTUGAL, LANG_ROMANIAN, LANG_RUSSIAN,
        LANG_SERBIAN_CYRILLIC, LANG_SLOVAK, LANG_SLOVENIAN, LANG_SPANISH, LANG_SWEDISH, LANG_THAI, LANG_TURKISH
    }
}
