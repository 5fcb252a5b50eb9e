using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Contains the result of a binaural validation on a set of firmware files.
    /// </summary>
    public class BinauralValidationResult
    {
        /// <summary>
        /// Gets or sets the validation result.
        /// </summary>
        /// <value>
        /// The validation result.
        /// </value>
        public bool IsValid { get; set; }
        private Exception error;
        /// <summary>
        /// Gets or sets the validation error.
        /// </summary>
        /// <value>
        /// The validation error.
        /// </value>
        public Exception Error
        {
            get { return error; }
            set
            {
                error = value;
                // Any assignment here, including null, marks the result invalid. Setting IsValid
                // afterwards overrides this.
                IsValid = false;
            }
        }

        /// <summary>
        /// Combines the specified results.
        /// </summary>
        /// <param name="results">The results.</param>
        /// <returns></returns>
        public static BinauralValidationResult CombineResult(IEnumerable<BinauralValidationResult> results)
        {
            var resultList = results.ToList();
            // An empty input gives IsValid true, because All returns true on an empty set.
            var returnResult = new BinauralValidationResult {IsValid = resultList.All(r => r.IsValid)};
            if (!returnResult.IsValid)
            {
                // Setting Error also clears IsValid. Results that were invalid without an Error
                // add nothing to the inner exceptions.
                returnResult.Error = new CombinedException("Validation failed.", resultList.Where(r => r.Error != null).Select(r => r.Error));
            }

            return returnResult;
        }
    }
}
