/*
 * CommunicationException type with no added state, told apart from its siblings only by its type.
 * Its constructors follow the same split as StopProgramFailedException: a plain format and its
 * args go to the base as they are, while a format paired with an inner exception is resolved here
 * with SafeStringFormat.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using CyveZo.Ratatosk.Helpers;

namespace CyveZo.Ratatosk
{
    [ExcludeFromCodeCoverage]
    [System.Serializable]
    public class UnexpectedNotificationException : CommunicationException
    {
        public UnexpectedNotificationException(string message)
            : base(message)
        {
        }

        public UnexpectedNotificationException(string format, params object[] args)
            : base(format, args)
        {
        }

        public UnexpectedNotificationException(Side side, string format, params object[] args)
            : base(side, format, args)
        {
        }

        public UnexpectedNotificationException(System.Exception ex, string format, params object[] args)
            : base(format.SafeStringFormat(args), ex)
        {
        }

        public UnexpectedNotificationException(Side side, System.Exception ex, string format, params object[] args) 
            : base(side, format.SafeStringFormat(args), ex)
        {
        }

        public UnexpectedNotificationException(string message, System.Exception innerException) : base(message, innerException)
        {
        }

        protected UnexpectedNotificationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #region Serialization Helpers

        [System.Security.SecurityCritical] // overrides indirectly SecurityCritical members
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // A null info is rejected here before the base sees it. Since this type adds no
            // fields, the base call does all of the serialization, and the protected constructor
            // likewise reads nothing extra.
            if (info == null) throw new System.ArgumentNullException(nameof(info));
            base.GetObjectData(info, context);
        }

        #endregion
    }
}
