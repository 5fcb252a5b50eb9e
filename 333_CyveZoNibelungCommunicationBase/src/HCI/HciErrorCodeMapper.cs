using System;

namespace CyveZo.Nibelung.Communication.Base.HCI
{
    /// <summary>
    /// Names HCI status and reason codes for logs and messages.
    /// </summary>
    public static class HciErrorCodeMapper
    {
        public static string MapErrorCodeToString(HciErrorCode errorCode)
        {
            return Enum.IsDefined(typeof(HciErrorCode), errorCode) ? errorCode.ToString() : $"Unknown error code 0x{(byte)errorCode:X2}";
        }
    }
}
