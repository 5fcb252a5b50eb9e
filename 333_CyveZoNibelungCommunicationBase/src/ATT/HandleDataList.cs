/*
 * Wraps a sequence of handle/data pairs in a read-only collection. The constructor rejects null
 * and copies the sequence with ToList, so later changes to the source do not affect Items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.ATT
{
    public class HandleDataList
    {
        #region Properties

        public IReadOnlyCollection<HandleDataPair> Items { get; }

        #endregion

        #region Constructors

        public HandleDataList(IEnumerable<HandleDataPair> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }
            Items = items.ToList();
        }

        #endregion
    }
}
