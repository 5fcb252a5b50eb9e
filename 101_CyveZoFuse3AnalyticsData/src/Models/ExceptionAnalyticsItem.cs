using CyveZo.Fuse3.Analytics.Data.Extensions;
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace CyveZo.Fuse3.Analytics.Data.Models
{
    /// <summary>
    /// Represents an exception analytics item.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class ExceptionAnalyticsItem
    {
        /// <summary>
        /// Gets or sets the exception message.
        /// </summary>
        /// <value>The message.</value>
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the stack trace.
        /// </summary>
        /// <value>The stack trace.</value>
        [JsonProperty("stackTrace")]
        public string StackTrace { get; set; }

        /// <summary>
        /// Gets or sets the inner exception text.
        /// </summary>
        /// <value>The inner exception.</value>
        [JsonProperty("innerException")]
        public string InnerException { get; set; }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>The source.</value>
        [JsonProperty("source")]
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets the target site.
        /// </summary>
        /// <value>The target site.</value>
        [JsonProperty("targetSite")]
        public string TargetSite { get; set; }

        /// <summary>
        /// Gets or sets the full name of the exception type.
        /// </summary>
        /// <value>The type.</value>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the full name of the inner exception type.
        /// </summary>
        /// <value>The inner exception type.</value>
        [JsonProperty("innerExceptionType")]
        public string InnerExceptionType { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionAnalyticsItem" /> class.
        /// </summary>
        public ExceptionAnalyticsItem()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionAnalyticsItem" /> class.
        /// </summary>
        /// <param name="ex">The ex.</param>
        public ExceptionAnalyticsItem(Exception ex)
        {
            // A null exception leaves every property null, the same result as the parameterless
            // constructor.
            if (ex != null)
            {
                Message = ex.Message?.ToString(CultureInfo.InvariantCulture);
                // The stack trace is null when the exception was never thrown, so this stays null.
                StackTrace = ex.StackTrace?.ToStringFromObject();
                // The inner exception is neither IConvertible nor IFormattable, so this takes its
                // ToString text. That text holds its type, message and stack trace, not just the
                // message.
                InnerException = ex.InnerException?.ToStringFromObject();
                Source = ex.Source?.ToString(CultureInfo.InvariantCulture);
                // TargetSite is a MethodBase, so this is its ToString text, the method signature.
                // It is null when no throwing method is known.
                TargetSite = ex.TargetSite?.ToStringFromObject();

                // FullName carries the namespace, for example "System.InvalidOperationException".
                Type = ex.GetType()?.FullName?.ToString(CultureInfo.InvariantCulture);
                // This stays null when there is no inner exception.
                InnerExceptionType = ex.InnerException?.GetType()?.FullName?.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Returns a <see cref="T:System.String" /> that represents the current <see cref="T:System.Object" />.
        /// </summary>
        /// <returns>A <see cref="T:System.String" /> that represents the current <see cref="T:System.Object" />.</returns>
        public override string ToString()
        {
            // This never returns null; a missing message gives an empty string.
            return Message ?? string.Empty;
        }
    }
}
