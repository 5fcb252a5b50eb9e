/*
 * Keeps one process-wide registry of UIStrings tables keyed by a library name; the static
 * constructor builds it and registers StringConst's constants under "UIStringHelper".
 */
using System;
using System.Collections.Generic;
using CyveZo.Fuse.Config;

namespace CyveZo.Fuse.UI.Support
{
    public class UIStringHelper
    {
        #region Instance

        private static readonly UIStringHelper _Instance;

        public static UIStringHelper Instance
        {
            get { return _Instance; }
        }

        static UIStringHelper()
        {
            _Instance = new UIStringHelper();
        }

        #endregion

        private readonly Dictionary<string, UIStrings> _Strings = new Dictionary<string, UIStrings>();

        private UIStringHelper()
        {
            AddStrings("UIStringHelper", typeof(StringConst));
        }

        public Dictionary<string, UIStrings> Strings
        {
            get { return _Strings; }
        }

        /// <summary>
        /// First registration wins: a key already present is ignored silently, even with a
        /// different constants class. Each new table uses the string service ConfigMan holds at the
        /// time of the call.
        /// </summary>
        public void AddStrings(string libraryKey, Type constantsClass)
        {
            if (!_Strings.ContainsKey(libraryKey))
            {
                UIStrings uiStrings = new UIStrings(ConfigMan.Instance.StrServiceManager);
                uiStrings.Add(constantsClass);
                _Strings.Add(libraryKey, uiStrings);
            }
        }
    }
}
