/*
 * Signals conflicting symbol definitions when firmware images are combined. Because it derives
 * from InvalidOperationException, callers can also catch it as that type.
 */
using System;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk
{
	public class DuplicateSymbolException : InvalidOperationException
	{
		public DuplicateSymbolException()
		{
		}

		protected DuplicateSymbolException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public DuplicateSymbolException(string message)
			: base(message)
		{
		}

		public DuplicateSymbolException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
