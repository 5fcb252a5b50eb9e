/*
 * Turns names into DataChannel or CommandType values, falling back to Undefined or NoCommand
 * instead of throwing when parsing fails.
 */
using System;

namespace CyveZo.XPlatform.OpenTok.Signals;

public static class DataChannelExtension
{
    public static DataChannel DataChannelFromString(this string dataChannelString)
    {
        // This TryParse overload is case sensitive and also accepts numeric strings, e.g. "2"
        // gives ChatMessage.
        if (!Enum.TryParse(dataChannelString, out DataChannel dataChannel))
        {
            dataChannel = DataChannel.Undefined;
        }

        return dataChannel;
    }

    public static CommandType CommandTypeFromString(string commandTypeString)
    {
        if (!Enum.TryParse(commandTypeString, out CommandType commandType))
        {
            commandType = CommandType.NoCommand;
        }

        return commandType;
    }
}
