/*
 * Adds serialization support to MsiValidationException: GetObjectData stores the ValidationError
 * collection under the key "ValidationError" beside the base data, and the protected constructor
 * reads it back.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace MinoNex.Interop
{
	public static partial class Msi
	{
		public partial class MsiValidationException : MsiException
		{
			protected MsiValidationException(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
				if (info == null)
				{
					throw new ArgumentNullException("info");
				}

				// The stored object must be a ReadOnlyCollection<ViewError>, or this cast throws.
				this.ValidationError = (ReadOnlyCollection<ViewError>)info.GetValue("ValidationError", typeof(ReadOnlyCollection<ViewError>));
			}

			[SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				if (info == null)
				{
					throw new ArgumentNullException("info");
				}

				info.AddValue("ValidationError", this.ValidationError);
				base.GetObjectData(info, context);
			}
		}
	}
}
