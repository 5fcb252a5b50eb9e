/*
 * Holds the handle/UUID pairs from a find-information request as a read-only list, with Any
 * telling whether the list has at least one entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Nibelung.Communication.Base.ATT.Response
{
    public class FindInformationResponse : AttResponseBase
    {
        #region Properties

        public IReadOnlyList<HandleUuidPair> Items { get; }
        public bool Any => Items.Count > 0;

        #endregion

        #region Constructors

        public FindInformationResponse(IEnumerable<HandleUuidPair> handleUuidPairs)
        {
            if (handleUuidPairs == null)
            {
                throw new ArgumentNullException(nameof(handleUuidPairs));
            }

            Items = handleUuidPairs.ToList();
            // Validation runs on the copied list. Any UUID whose BitSize is neither 16 nor 128,
            // such as a 32-bit one, throws ArgumentException, while an empty list passes.
            if (Items.Any(pair => pair.Uuid.BitSize != 16 && pair.Uuid.BitSize != 128))
            {
                throw new ArgumentException("Only 16 and 128 bit UUID's allowed");
            }
        }

        #endregion

        #region Overrides

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            var showSimple = string.Join(", ", Items.Select(hu => hu.ToString()));
            return $"FindInformationResponse: Pairs: [{showSimple}]";
        }

        #endregion
    }
}
