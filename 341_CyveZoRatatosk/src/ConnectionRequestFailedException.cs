/*
 * Connection failure raised for a batch of direct connect requests. The main constructor derives
 * FailedReason from the inner exception, unwrapping AggregateException recursively. It sets the
 * inherited Side from the sides on which the failed requests were made, and it keeps the request
 * collection for callers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk
{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class ConnectionRequestFailedException : ConnectionFailedException
    {
        public IReadOnlyCollection<DirectConnectRequest> FailedDirectConnectRequests { get; }

        public ConnectionRequestFailedException(string message)
            : base(message)
        {
        }

        public ConnectionRequestFailedException(Exception ex, string message)
            : base(message, ex)
        {
        }


        public ConnectionRequestFailedException(
            IReadOnlyCollection<DirectConnectRequest> failedDirectConnectRequests,
            Exception exception,
            string message)
            : base(message, exception)
        {
            FailedReason = ParseExceptionReason(exception);
            // A null collection makes the LINQ Any calls in ParseSide throw ArgumentNullException.
            ParseSide(failedDirectConnectRequests);

            FailedDirectConnectRequests = failedDirectConnectRequests;
        }

        private void ParseSide(IReadOnlyCollection<DirectConnectRequest> failedDirectConnectRequest)
        {
            var rightSide = failedDirectConnectRequest.Any(directConnectRequest => directConnectRequest.Side == CyveZo.Ratatosk.Side.Right);
            var leftSide = failedDirectConnectRequest.Any(directConnectRequest => directConnectRequest.Side == CyveZo.Ratatosk.Side.Left);
            
            // Requests on both sides give Both, and a single request gives its own side. With two
            // or more requests all on one side, no branch matches and Side keeps whatever the base
            // constructor set.
            if (rightSide && leftSide)
                Side = CyveZo.Ratatosk.Side.Both;
            else if (rightSide && failedDirectConnectRequest.Count == 1)
                Side = CyveZo.Ratatosk.Side.Right;
            else if (leftSide && failedDirectConnectRequest.Count == 1)
                Side = CyveZo.Ratatosk.Side.Left;
        }

        private ConnectFailedReason ParseExceptionReason(Exception exception)
        {
            // A ConnectionFailedException, including this type, supplies its own reason. A null
            // value, an empty AggregateException or any other exception type falls through to
            // GeneralFailure.
            switch (exception)
            {
                case ConnectionFailedException connectionFailedException:
                    return connectionFailedException.FailedReason;

                case AggregateException aggregateException when aggregateException.InnerExceptions.Count == 1:
                    return ParseExceptionReason(aggregateException.InnerExceptions.FirstOrDefault());

                // Every inner exception must map, recursively, to the reason of the first one, or
                // the result is GeneralFailure. For example, two inners that both carry reason R
                // give R, while R paired with a plain exception gives GeneralFailure. The loop
                // also re-checks the first inner, which always matches.
                case AggregateException aggregateException when aggregateException.InnerExceptions.Count > 1:
                    var failReasonFirst = ParseExceptionReason(aggregateException.InnerExceptions.FirstOrDefault());
                    
                    foreach (var innerException in aggregateException.InnerExceptions)
                    {
                        if (failReasonFirst != ParseExceptionReason(innerException))
                            return ConnectFailedReason.GeneralFailure;
                    }

                    return failReasonFirst;
            }

            return ConnectFailedReason.GeneralFailure;
        }


        public ConnectionRequestFailedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
