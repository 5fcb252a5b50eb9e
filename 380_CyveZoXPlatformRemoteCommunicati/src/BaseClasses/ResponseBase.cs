namespace CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses
{
    using Names;

    /// <summary>
    /// Answer to a command; it carries the command's id, and an error code when the command failed.
    /// </summary>
    public abstract class ResponseBase
    {
        protected ResponseBase(ResponseName responseType, ResponseErrors? errorCode = null, string errorMessage = null)
        {
            ResponseType = responseType;
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }

        public Guid Id { get; set; }

        public ResponseName ResponseType { get; protected set; }

        public ResponseErrors? ErrorCode { get; set; }

        public string ErrorMessage { get; set; }

        public bool IsSuccess() => ErrorCode == null;

        public override string ToString() => $"{ResponseType}, Id: {Id}" + (IsSuccess() ? string.Empty : $", Error: {ErrorCode} {ErrorMessage}");
    }
}
