/*
 * Holds the AttributeData entries from a read-by-group-type request, each with its handle, group
 * end handle and value. The constructor throws on null and snapshots the sequence with ToList into
 * a read-only collection. ToString joins the entries with commas.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace CyveZo.Nibelung.Communication.Base.ATT.Response
{
    public class ReadByGroupTypeResponse : AttResponseBase
    {
        #region Properties

        public IReadOnlyCollection<AttributeData> Items { get; }

        #endregion

        #region Constructors

        public ReadByGroupTypeResponse(IEnumerable<AttributeData> items)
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
            return $"ReadByGroupTypeResponse: [Items: [{showSimple}]]";
        }

        #endregion
    }
}
