/*
 * Holds the keys that FeatureValueToObjectName passes to Globals.TranslateString for its fixed
 * texts.
 */
using CyveZo.Fuse.Common;
namespace Talrelio.Resources
{
    public class StringConst
    {
        public const string NotApplicable  = "2881";
        public const string On             = "2883"; 
        public const string Off            = "2882"; 
    }
}
