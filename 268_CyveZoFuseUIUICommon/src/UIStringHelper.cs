/*
 * Keeps one process-wide table of UIStrings keyed by library name. The static constructor creates
 * the single instance, which registers StringConst under "UIStringHelper". AddStrings lets other
 * libraries add their own constant classes.
 */
using System;
using System.Collections.Generic;
using CyveZo.Fuse.Domain;

namespace CyveZo.Fuse.UI.UICommon
{
    public class UIStringHelper
    {
        private static UIStringHelper _Instance;
        public static UIStringHelper Instance
        {
            get
            {
                return _Instance;
            }
        }

        static UIStringHelper()
        {
            _Instance = new UIStringHelper();
        }

        private Dictionary<string, UIStrings> _Strings = new Dictionary<string, UIStrings>();

        private UIStringHelper()
        {
            AddStrings("UIStringHelper", typeof(StringConst));
        }

        public Dictionary<string, UIStrings> Strings
        {
            get
            {
                return _Strings;
            }
        }

        public void AddStrings(string libraryKey, Type constantsClass)
        {
            // A key already present is ignored, even if a different class is passed with it.
            if (!_Strings.ContainsKey(libraryKey))
            {
                // Session.Instance.IStrServiceManager must be set by now, or the UIStrings
                // constructor throws.
                UIStrings strings = new UIStrings(Session.Instance.IStrServiceManager);
                strings.Add(constantsClass);
                _Strings.Add(libraryKey, strings);
            }
        }
    }
}
