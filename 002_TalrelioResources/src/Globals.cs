/*
 * Looks up display text for a key through the configured string service. It returns the input
 * itself when the input is null, is already an ObjectName, or the lookup throws or returns null.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DomainFeature.Interfaces;

namespace Talrelio.Resources
{
    internal static class Globals
    {
        internal static object TranslateString(object text)
        {
            object result;
            if (text != null && !(text is ObjectName)) {
                ObjectName name = null;
                try {
                    name = ConfigMan.Instance.StrServiceManager.GetString (text.ToString ());
                } catch {
                }
                result = (name != null) ? name : text;
            } else {
                result = text;
            }
            return result;
        }
    }
}
