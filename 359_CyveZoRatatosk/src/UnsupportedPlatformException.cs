namespace CyveZo.Ratatosk
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    using CyveZo.Ratatosk.Communication.Properties;
    using CyveZo.Ratatosk.Helpers;

    /// <summary>
    /// Represents a platform-specific exception.
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class UnsupportedPlatformException : RatatoskException
    {
        /// <summary>
        /// Gets the platform.
        /// </summary>
        public Platform Platform { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnsupportedPlatformException" /> class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public UnsupportedPlatformException(String message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnsupportedPlatformException" /> class with a specified error message.
        /// </summary>
        /// <param name="platform">The platform.</param>
        /// <param name="message">The message that describes the error.</param>
        public UnsupportedPlatformException(Platform platform, String message) : base(message)
        {
            // Only this constructor records the platform. Every other constructor leaves Platform
            // at its type's default value, so code that catches this exception cannot count on it
            // being set. The setter is private, so the value given here stays fixed after
            // construction.
            this.Platform = platform;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnsupportedPlatformException" /> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public UnsupportedPlatformException(String message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnsupportedPlatformException" /> class.
        /// </summary>
        public UnsupportedPlatformException() : base(Resources.PlatformException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnsupportedPlatformException" /> class with a specified
        /// error message composed by a specified <see cref="String" /> format and the objects it accepts.
        /// </summary>
        /// <param name="format">
        /// Any combination of format specifications (see: http://msdn.microsoft.com/library/8kxh2ebh(v=vs.110).aspx).
        /// </param>
        /// <param name="args">The objects to compose the <see cref="String" />.</param>
        public UnsupportedPlatformException(String format, params Object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnsupportedPlatformException" /> class with a specified
        /// error message composed by a specified <see cref="String" /> format and the objects it accepts.
        /// </summary>
        /// <param name="ex">The inner exception.</param>
        /// <param name="format">
        /// Any combination of format specifications (see: http://msdn.microsoft.com/library/8kxh2ebh(v=vs.110).aspx).
        /// </param>
        /// <param name="args">The objects to compose the <see cref="String" />.</param>
        public UnsupportedPlatformException(Exception ex, String format, params Object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args), ex)
        {
        }
    }
}
