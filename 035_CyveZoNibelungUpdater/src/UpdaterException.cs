/*
 * The base exception the updater throws when a stage fails. Besides the usual constructors, it has
 * a format-and-arguments overload that formats through ExceptionHelpers.SafeStringFormat.
 */
using System;
using System.Runtime.Serialization;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.Updater
{
	[Serializable]
	public class UpdaterException : Exception
	{
		public UpdaterException()
		{ }

		public UpdaterException(string message)
			: base(message)
		{ }

		public UpdaterException(string message, Exception inner)
			: base(message, inner)
		{ }

		public UpdaterException(string format, params object[] args)
			: base(ExceptionHelpers.SafeStringFormat(format, args))
		{ }

		/// <summary>
		/// Used when a serialized instance is restored.
		/// </summary>
		protected UpdaterException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }
	}
}
