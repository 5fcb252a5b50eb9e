/*
 * Carries a nested Enumeration type that pairs a name with a 64-bit ID, both set by its only
 * constructor and settable afterward; the outer class has no members.
 */
using System;

namespace CyveZo.Fuse.DataAccessLayer
{
    public class DataLoaderSupport
    {
        public DataLoaderSupport()
        {
        }

        public class Enumeration
        {
            #region Public Properties 

            public string Name { get; set; }
            public Int64 ID { get; set; }

            #endregion Public Properties

            public Enumeration(string enumName, Int64 id)
            {
                Name = enumName;
                ID = id;
            }
        }
    }
}
