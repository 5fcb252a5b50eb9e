/*
 * Turns an exception and its nested inner exceptions, including every child of an
 * AggregateException, into an indented message text or a flat sequence.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

namespace CyveZo.Ratatosk
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Returns a string containing the messages of entire tree of <see cref="System.Exception.InnerException"/>, including flattening of any 
        /// <see cref="AggregateException"/>s found.
        /// </summary>
        /// <param name="ex">The <see cref="Exception"/> to walk.</param>
        /// <returns>All messages in tree.</returns>
        public static string WalkInner(this Exception ex)
        {
            if (ex != null)
            {
                return ex.WalkInner(0);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Each level indents the message by two more spaces, so a grandchild starts with four.
        /// </summary>
        private static string WalkInner(this Exception ex, int level)
        {
            if (ex == null)
            {
                return string.Empty;
            }

            var rslt = new StringBuilder();

            rslt.AppendLine(new string(' ', level * 2) + ex.Message);

            if (ex is AggregateException agg)
            {
                foreach (var innerex in agg.InnerExceptions)
                {
                    rslt.Append(innerex.WalkInner(level + 1));
                }

                // Returns after the children because an AggregateException's InnerException is the
                // first of its InnerExceptions; following it too would print that child twice.
                return rslt.ToString();
            }
            else if (ex.InnerException != null)
            {
                rslt.Append(ex.InnerException.WalkInner(level + 1));
            }

            return rslt.ToString();
        }

        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Not important here")]
        public static IEnumerable<Exception> FlattenAll(this Exception ex)
        {
            var result = new List<Exception>() { ex };

            if (ex.InnerException != null)
            {
                result.AddRange(ex.InnerException.FlattenAll());
            }

            if (ex is AggregateException agg)
            {
                foreach (var innerEx in agg.InnerExceptions)
                {
                    result.AddRange(innerEx.FlattenAll());
                }
            }

            // Distinct drops the copy reached through both InnerException and InnerExceptions of
            // an AggregateException; Exception does not override Equals, so references are
            // compared.
            return result.Distinct();
        }
    }
}
