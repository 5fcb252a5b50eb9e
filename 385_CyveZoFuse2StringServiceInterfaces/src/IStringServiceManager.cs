using System;
using System.Collections.Generic;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StringService.Interfaces
{
    /// <summary>
    /// Looks up the program's display strings by string ID in the XLF files of the current
    /// language.
    /// </summary>
    public interface IStringServiceManager
    {
        event EventHandler AfterLanguageChange;

        string Language { get; set; }

        ObjectName GetString(string stringID);

        ObjectName GetString(params object[] args);

        string GetStringValueByID(string id);

        List<ObjectName> Strings(long id);

        ObjectName Description(Enum en);

        bool UpdateString(string stringID, string value);

        bool UpdateStringTranslation(string stringID, string value);

        bool SetDataPath(string path);

        string GetCurrentCultureID();
    }
}
