using System;
using CyveZo.Ratatosk.Helpers;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Product.Specialized
{
    /// <summary>
    /// Exception type for exceptions thrown by Algorithms
    /// </summary>
    [Serializable]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class AlgorithmException : RatatoskException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AlgorithmException()
        { }

        ///<summary>
        /// Constructor that takes an error message string
        ///</summary>
        ///<param name="message">Message to be associated with the excetion</param>
        public AlgorithmException(string message)
            : base(message)
        { }

        ///<summary>
        /// Constructor that takes an error message string fi
        ///</summary>
        ///<param name="message">Message to be associated with the excetion</param>
        ///<param name="innerException">Exception that is the main cause of this one</param>
        public AlgorithmException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Constructor that takes a format string and a variable number of arguments
        /// </summary>
        /// <param name="format">Format string for the fallback string</param>
        /// <param name="args">Arguments to format the string with</param>
        public AlgorithmException(string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args))
        { }

        /// <summary>
        /// Constructor that takes an inner exception, a format string and a variable number of arguments
        /// </summary>
        public AlgorithmException(Exception ex, string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args), ex)
        { }
    }


    /// <summary>
    /// Exception type for exceptions thrown when building feature data
    /// </summary>
    [Serializable]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class FeatureDataBuilderException : RatatoskException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FeatureDataBuilderException()
        { }

        ///<summary>
        /// Constructor that takes an error message string
        ///</summary>
        ///<param name="message">Message to be associated with the excetion</param>
        public FeatureDataBuilderException(string message)
            : base(message)
        { }

        ///<summary>
        /// Constructor that takes an error message string fi
        ///</summary>
        ///<param name="message">Message to be associated with the excetion</param>
        ///<param name="innerException">Exception that is the main cause of this one</param>
        public FeatureDataBuilderException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
