/*
 * Defines the generic fitting-session exception, which carries an enum error code and a suggested
 * action derived from that code. Assigning ErrorCode through its private setter is what fills
 * SuggestedAction, by calling the subclass's GetSuggestedAction. Subclasses supply that mapping
 * and also Convert. SetFromAggregateException flattens nested inner exceptions, converts each one
 * with Convert, and adopts the error code whose suggested action ranks highest. ToString puts the
 * type name, code and action before the base text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Product.FittingSessionExceptions
{
    public abstract class FittingSessionException<T> : FittingSessionException where T : Enum
    {
        private T _errorCode;
        /// <summary>
        /// Gets the suggested action.
        /// </summary>
        public SuggestedAction SuggestedAction { get; private set; }
        protected internal T ErrorCode
        {
            get { return _errorCode; }
            private set
            {
                _errorCode = value;
                // Runs during base construction, before any derived constructor body, so
                // GetSuggestedAction must not depend on derived instance state.
                SuggestedAction = GetSuggestedAction(_errorCode);
            }
        }
        protected List<FittingSessionException<T>> ConvertedInnerExceptions { get; private set; }

        #region Constructors

        protected FittingSessionException(string message, T errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Sets no error code, so ErrorCode stays default(T) and SuggestedAction keeps its default
        /// unless set later.
        /// </summary>
        protected FittingSessionException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected FittingSessionException(string message, T errorCode, Exception innerException) : this(message, innerException)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Keeps the aggregate as the inner exception under the given error code.
        /// </summary>
        protected FittingSessionException(AggregateException aggregateException, T errorCode) : this(aggregateException?.Message, errorCode, aggregateException)
        {
        }

        #endregion

        protected SuggestedAction GetBestSuggestedAction(IEnumerable<SuggestedAction> suggestedActions)
        {
            return suggestedActions.Max();
        }
        protected abstract SuggestedAction GetSuggestedAction(T errorCode);

        protected void SetFromAggregateException(AggregateException aggregateException)
        {
            if (aggregateException == null || aggregateException.InnerExceptions.Count == 0)
            {
                throw new ArgumentException("The aggregateException's innerExceptions is null or empty");
            }

            var innerExceptionsFlattened = CollectInnerExceptions(aggregateException.InnerExceptions);

            ConvertedInnerExceptions = innerExceptionsFlattened.ConvertAll(Convert).ToList();
            // OrderByDescending is stable, so when suggested actions tie, the earliest converted
            // exception in flattened order supplies the code.
            ErrorCode = ConvertedInnerExceptions.OrderByDescending(x => x.SuggestedAction).First().ErrorCode;

            List<Exception> CollectInnerExceptions(IEnumerable<Exception> innerExceptions)
            {
                var listAcc = new List<Exception>();

                foreach (var ex in innerExceptions)
                {
                    var aggregateEx = ex as AggregateException;

                    // Plain AggregateExceptions are unwrapped recursively, but
                    // FittingSessionExceptions stay whole; for example, Aggregate{Aggregate{A, B},
                    // F} yields [A, B, F].
                    if (aggregateEx is object && !(ex is FittingSessionException))
                    {
                        listAcc.AddRange(CollectInnerExceptions(aggregateEx.InnerExceptions));
                    }
                    else
                    {
                        listAcc.Add(ex);
                    }
                }

                return listAcc;
            }
        }

        protected abstract FittingSessionException<T> Convert(Exception ex);

        public override string ToString()
        {
            return $"{GetType().Name}: {nameof(ErrorCode)}: {ErrorCode}, {nameof(SuggestedAction)}: {SuggestedAction}" + Environment.NewLine + base.ToString();
        }
    }
}
