/*
 * Exception for configuration errors that passes its message, and optionally an inner exception,
 * to RatatoskException.
 */
using System;

namespace CyveZo.Ratatosk.Exceptions
{
	public class ConfigurationErrorsException : RatatoskException
	{
		public ConfigurationErrorsException(string message, Exception ex) : base(message, ex)
		{ }

		public ConfigurationErrorsException(string message) : base(message)
		{ }
	}
}
