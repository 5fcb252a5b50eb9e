/*
 * Commands a CommandRq can name; NoCommand (0) is the parsing fallback.
 */
namespace CyveZo.XPlatform.OpenTok.Signals;

public enum CommandType
{
    NoCommand = 0,
    HandoverBLE = 1,
    VerifyReboot = 2,
    TakeBackBLEConnection = 3,
    KeepAlive = 4,
    RebootHI = 5,
}
