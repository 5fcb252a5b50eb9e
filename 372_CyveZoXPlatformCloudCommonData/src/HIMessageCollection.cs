/*
 * Wraps a list of HIMessage; the empty constructor leaves Messages null.
 */
using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData
{
    public class HIMessageCollection
    {
        public HIMessageCollection()
        {
        }

        public List<HIMessage> Messages { get; set; }
    }
}
