/*
 * Holds the handle pairs found by a find-by-type-value request as a read-only list. The
 * constructor throws on null and copies the sequence with ToList, so Items keeps the input order
 * and may be empty. ToString joins each pair's text with commas.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace CyveZo.Nibelung.Communication.Base.ATT.Response
{
    public class FindByTypeResponse : AttResponseBase
    {
        #region Properties

        public IReadOnlyList<HandleHandlePair> Items { get; }

        #endregion

        #region Constructors

        public FindByTypeResponse(IEnumerable<HandleHandlePair> handlePairs)
        {
            if (handlePairs == null)
            {
                throw new ArgumentNullException(nameof(handlePairs));
            }

            Items = handlePairs.ToList();
        }

        #endregion

        #region Overrides

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            var showSimple = string.Join(", ", Items.Select(hu => hu.ToString()));
            return $"Handle Pairs: [{showSimple}]";
        }

        #endregion
    }
}
