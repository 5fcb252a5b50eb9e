/*
 * Contract for a localized string store that UpdaterSession configures and uses at startup. It
 * first sets Language, then calls SetDataPath, then checks IsServiceValid, and a false result
 * stops startup. Later it calls IsRightToLeftLanguage and GetCurrentCultureID to choose the layout
 * direction and thread culture. The GetString overloads take a string ID or a library enum value
 * and return an ObjectName.
 */
namespace WebUpdater
{
    using System;
    using System.Collections.Generic;

    public interface IStringServiceManager
    {
        ObjectName GetString(string StringID);
        string AddString(string Val);
        bool UpdateString(string StringID, string Val);
        bool ReviewString(string StringID, string origVal, string newVal);
        bool InsertString(string StringID, string Val);
        bool TranslateString(string StringID, string TranslatedString);
        List<ObjectName> GetAllStrings();
        bool SetDataPath(string Path);
        bool Save();
        bool IsDirty();
        string Language { get; set; }        
        bool IsServiceValid();
        bool CreateLanguage(string baseLanguageFileName, string languageID, bool clearTranslations);
        event EventHandler AfterLanguageChange;
        string GetCurrentCultureID();
        bool IsRightToLeftLanguage(string cultureName);
        string GetStringValueByID(string ID);

        ObjectName GetString(CyveZo.Fuse.Common.CommunicationStatusMessage result);
        ObjectName GetString(CyveZo.Fuse.Common.DeviceStates state);
        ObjectName GetString(CyveZo.Fuse.Common.MessageBoxButtonOptions action);
        ObjectName GetString(CyveZo.Fuse.Common.EarSide side);
        ObjectName GetString(CyveZo.Fuse.Common.ActiveProductState state);
    }
}
