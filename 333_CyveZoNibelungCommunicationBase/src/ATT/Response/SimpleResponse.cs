/*
 * Abstract base for responses that carry only a success flag. Subclasses fix IsSuccess through the
 * protected constructor, and each subclass shown here passes true.
 */
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Nibelung.Communication.Base.ATT.Response
{
    public abstract class SimpleResponse : AttResponseBase
    {
        #region Properties

        public bool IsSuccess { get; }

        #endregion

        #region Constructors

        protected SimpleResponse(bool isSuccess)
        {
            IsSuccess = isSuccess;
        }

        #endregion

        #region Overrides

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"IsSuccess: {IsSuccess}";
        }

        #endregion
    }
}
