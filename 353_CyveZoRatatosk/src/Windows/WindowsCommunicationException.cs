using System;

namespace CyveZo.Ratatosk.Windows
{
    /// <summary>
    /// A Windows call to a programmer failed; ErrorCode is the Win32 error it left.
    /// </summary>
    [Serializable]
    public class WindowsCommunicationException : CommunicationException
    {
        public WindowsCommunicationException(string message, int errorCode)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }
}
