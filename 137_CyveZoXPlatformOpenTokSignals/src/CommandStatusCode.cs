/*
 * Outcome codes a CommandRs reports for a command.
 */
namespace CyveZo.XPlatform.OpenTok.Signals;

public enum CommandStatusCode
{
    OK,
    Failed,
    NoConnectedHearingInstruments,
}
