/*
 * Defines two list types, one of Preference items and one of strings, each adding only an empty
 * constructor.
 */
using CyveZo.Fuse.DomainSupport;

namespace CyveZo.Fuse.Domain
{
    public class Preferences : System.Collections.Generic.List<Preference>
    {
        public Preferences()
        {
        }
    }
    public class Patches : System.Collections.Generic.List<string>
    {
        public Patches()
        {
        }
    }


}
