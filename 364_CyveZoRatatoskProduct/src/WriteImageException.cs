using CyveZo.Ratatosk.Product.FittingSessionExceptions;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Holds information about the unsuccessfull attempt to write the image and how to fix it.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class WriteImageException : FittingSessionSideException<WriteImageErrorCode>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WriteImageException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="side">The side.</param>
        /// <param name="errorCode">The error code.</param>
        public WriteImageException(string message, Side side, WriteImageErrorCode errorCode)
           : base(message, side, errorCode) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="WriteImageException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="side">The side.</param>
        /// <param name="errorCode">The error code.</param>
        /// <param name="innerException">The inner exception.</param>
        public WriteImageException(string message, Side side, WriteImageErrorCode errorCode, Exception innerException)
          : base(message, side, errorCode, innerException) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="WriteImageException"/> class.
        /// </summary>
        /// <param name="aggregateException">The aggregate exception.</param>
        /// <param name="side">The side.</param>
        public WriteImageException(AggregateException aggregateException, Side side)
            : base(aggregateException, side) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="WriteImageException"/> class.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="side">The side.</param>
        public WriteImageException(Exception exception, Side side)
            : base(exception.Message, side, GetErrorCode(exception), exception) { }

        /// <summary>
        /// Gets the suggested action.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <returns>The suggested action.</returns>
        protected override SuggestedAction GetSuggestedAction(WriteImageErrorCode errorCode)
        {
            switch (errorCode)
            {
                // MultipleErrors returns the instance's current SuggestedAction instead of a fixed
                // value.
                case WriteImageErrorCode.MultipleErrors:
                    return SuggestedAction;
                case WriteImageErrorCode.Unknown:
                    return SuggestedAction.Unknown;
                case WriteImageErrorCode.DetectedWhileWriting:
                case WriteImageErrorCode.TimeoutOfWriting:
                    return SuggestedAction.Retry;
                case WriteImageErrorCode.TimeoutException:
                case WriteImageErrorCode.ConnectException:
                    return SuggestedAction.RebootDevice;
                case WriteImageErrorCode.BondingAuthException:
                    return SuggestedAction.ClickButton;
                case WriteImageErrorCode.NotConnectedException:
                    return SuggestedAction.ReconnectDevice;
                case WriteImageErrorCode.InvalidCertificate:
                case WriteImageErrorCode.InvalidChunkData:
                    return SuggestedAction.AdjustParameters;
                case WriteImageErrorCode.ServiceError:
                    return SuggestedAction.Abort;
                case WriteImageErrorCode.WriteError:
                    return SuggestedAction.Retry;
                case WriteImageErrorCode.RebootFailed:
                    return SuggestedAction.RebootDevice;
                // Unlike the block-info mapping, unmapped codes fall back to Abort rather than
                // throwing. So codes that GetErrorCode produces but this switch does not list,
                // such as MissingLayoutItem, InvalidMtu, ProductException, CommunicationException
                // and the argument codes, all end in Abort.
                default:
                    return SuggestedAction.Abort;
            }
        }

        /// <summary>
        /// Converts the specified exception.
        /// </summary>
        /// <param name="ex">The exception.</param>
        /// <returns>The converted fitting session exception.</returns>
        protected override FittingSessionException<WriteImageErrorCode> Convert(Exception ex)
        {
            // An existing WriteImageException is passed through, so its error code is not
            // recomputed from its message.
            WriteImageException existing = ex as WriteImageException;
            if (existing != null)
                return existing;

            WriteImageErrorCode errorCode = GetErrorCode(ex);

            return new WriteImageException(ex.Message, this.Side, errorCode, ex);
        }

        /// <summary>
        /// Gets the error code.
        /// </summary>
        /// <param name="ex">The exception.</param>
        /// <returns>The resolved error code.</returns>
        private static WriteImageErrorCode GetErrorCode(Exception ex)
        {
            // A BlackboardException is classified by its inner exception's message text. The
            // patterns are tested in order and the first match wins. With no inner exception, or
            // no match, it becomes ProductException.
            if (ex is BlackboardException)
            {
                // The patterns have no start anchor, so Regex.IsMatch accepts the text anywhere in
                // the message, and the trailing "(.*)" allows any suffix.
                if (ex.InnerException != null && System.Text.RegularExpressions.Regex.IsMatch(ex.InnerException.Message, "Timeout of writing(.*)"))
                    return WriteImageErrorCode.TimeoutOfWriting;

                if (ex.InnerException != null && System.Text.RegularExpressions.Regex.IsMatch(ex.InnerException.Message, "(.*)detected while writing target(.*)"))
                    return WriteImageErrorCode.DetectedWhileWriting;

                if (ex.InnerException != null && System.Text.RegularExpressions.Regex.IsMatch(ex.InnerException.Message, "Missing layoutitem(.*)"))
                    return WriteImageErrorCode.MissingLayoutItem;

                if (ex.InnerException != null && System.Text.RegularExpressions.Regex.IsMatch(ex.InnerException.Message, "Invalid MTU:(.*)"))
                    return WriteImageErrorCode.InvalidMtu;

                return WriteImageErrorCode.ProductException;
            }

            // The type checks run in order and the first match wins. A more derived type must be
            // tested before its base, or it will be caught by the base check. For example,
            // ArgumentNullException must come before ArgumentException.
            if (ex is ConnectionFailedException)
                return WriteImageErrorCode.ConnectException;


            if (ex is NotConnectedException)
                return WriteImageErrorCode.NotConnectedException;

            if (ex is CommunicationException)
                return WriteImageErrorCode.CommunicationException;

            if (ex is ProductException)
                return WriteImageErrorCode.ProductException;

            if (ex is TimeoutException)
                return WriteImageErrorCode.TimeoutException;

            if (ex is ArgumentNullException)
                return WriteImageErrorCode.ArgumentNullException;

            if (ex is ArgumentException)
                return WriteImageErrorCode.ArgumentException;

            return WriteImageErrorCode.Unknown;
        }
    }
}
