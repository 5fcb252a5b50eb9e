/*
 * Holds the handle/data pairs from a read-by-type request in a read-only collection. Null input
 * throws ArgumentNullException. ToList copies the sequence, so the response stays fixed even if
 * the source changes later, and an empty sequence gives an empty collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Nibelung.Communication.Base.ATT.Response
{
    public class ReadByTypeResponse : AttResponseBase
    {
        #region Properties

        public IReadOnlyCollection<HandleDataPair> Items { get; }

        #endregion

        #region Constructors

        public ReadByTypeResponse(IEnumerable<HandleDataPair> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            Items = items.ToList();
        }

        #endregion

        #region Overrides

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            var showSimple = string.Join(", ", Items.Select(hu => hu.ToString()));
            return $"ReadByTypeResponse: [Items: [{showSimple}]]";
        }

        #endregion
    }
}
