/*
 * Exception for a failed program stop, derived from CommunicationException with no state of its
 * own. Constructors without an inner exception hand format and args to the base unformatted. Those
 * with an inner exception format the text here through SafeStringFormat and pass the finished
 * result.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using CyveZo.Ratatosk.Helpers;

namespace CyveZo.Ratatosk
{
    [ExcludeFromCodeCoverage]
    [System.Serializable]
    public class StopProgramFailedException : CommunicationException
    {
        public StopProgramFailedException(string message)
            : base(message)
        {
        }

        public StopProgramFailedException(string format, params object[] args)
            : base(format, args)
        {
        }

        public StopProgramFailedException(Side side, string format, params object[] args)
            : base(side, format, args)
        {
        }

        public StopProgramFailedException(System.Exception ex, string format, params object[] args)
            : base(format.SafeStringFormat(args), ex)
        {
        }

        public StopProgramFailedException(Side side, System.Exception ex, string format, params object[] args) 
            : base(side, format.SafeStringFormat(args), ex)
        {
        }

        public StopProgramFailedException(string message, System.Exception innerException) : base(message, innerException)
        {
        }

        protected StopProgramFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #region Serialization Helpers

        [System.Security.SecurityCritical] // overrides indirectly SecurityCritical members
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The override adds no fields, so apart from this null check it only defers to the
            // base. Any new field would have to be written here and read back in the protected
            // constructor.
            if (info == null) throw new System.ArgumentNullException(nameof(info));
            base.GetObjectData(info, context);
        }

        #endregion
    }
}
