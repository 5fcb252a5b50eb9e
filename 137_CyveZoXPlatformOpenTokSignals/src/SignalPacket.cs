/*
 * Converts signals to packet strings and back. When sending, a string passes through unchanged and
 * any other object becomes Json.NET JSON; that text is then Base64 encoded from UTF-8 unless the
 * caller passes false. Receiving reverses these steps and picks the target class from the channel
 * name, returning plain text for channels without a class. Both directions log the full payload
 * through the shared static Logger when the settings switch is on.
 */
namespace CyveZo.XPlatform.OpenTok.Signals;

using Newtonsoft.Json;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Text;

public static class SignalPacket
{
    /// <summary>
    /// Shared by every caller; if left null, the ?. calls skip logging.
    /// </summary>
    public static ILogger Logger { get; set; }

    public static string ConvertToPacket(object data, bool? shouldBase64Encode = null)
    {
        string packet = string.Empty;

        // Null data returns an empty string and logs nothing.
        if (data != null)
        {
            string message = data is string ? data.ToString() : JsonConvert.SerializeObject(data);

            // Null and true both mean encode: e.g. "hi" becomes "aGk=". Only false sends the raw
            // text.
            packet = (!shouldBase64Encode.HasValue || shouldBase64Encode.Value) ? StringToBase64(message) : message;

            // Whitespace-only text, possible only when sent unencoded, collapses to empty.
            if (string.IsNullOrWhiteSpace(packet))
            {
                packet = string.Empty;
            }

            string type = GetMessageType(data);
            if (OpenTokServiceSettings.IsLogingEnabled)
            {
                // Original size counts characters before encoding and packet size counts them
                // after, about four thirds of the UTF-8 byte count when encoded.
                Logger?.Log("OpenTok Signal", $"Sending {type}: Original size={message.Length}, Packet size={packet.Length}, Data={message}", Category.Info);
            }
        }

        return packet;
    }

    public static object ConvertToValue(string type, string json, bool? shouldBase64Encode = null)
    {
        object data = null;

        // Null or empty input returns null without logging.
        if (!string.IsNullOrEmpty(json))
        {
            // The flag must match the sender's; raw JSON such as "{...}" is not valid Base64, so
            // decoding it throws ArgumentException.
            var message = (!shouldBase64Encode.HasValue || shouldBase64Encode.Value) ? Base64ToString(json) : json;

            Type signalType = GetSignalType(type);
            if (OpenTokServiceSettings.IsLogingEnabled)
            {
                Logger?.Log("OpenTok Signal", $"Receiving {type}: Original size={message.Length}, Packet size={json.Length}, Data={message}", Category.Info);
            }

            // An unknown name gives a null signalType, so the text is returned as a string, the
            // same as channels mapped to string.
            data = (signalType == null || signalType == typeof(string)) ? message : JsonConvert.DeserializeObject(message, signalType);
        }

        return data;
    }

    private static string StringToBase64(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return str;
        }

        try
        {
            byte[] encData_byte = new byte[str.Length];
            encData_byte = Encoding.UTF8.GetBytes(str);
            string encodedData = Convert.ToBase64String(encData_byte);
            return encodedData;
        }
        catch (Exception ex)
        {
            // Any failure is rethrown as ArgumentException carrying only the inner message.
            throw new ArgumentException("StringToBase64 exception: " + ex.Message);
        }
    }

    private static string Base64ToString(string str)
    {
        try
        {
            // Decodes in two passes, counting the chars and then filling them; invalid UTF-8
            // becomes replacement characters rather than an error.
            UTF8Encoding encoderObj = new UTF8Encoding();
            System.Text.Decoder charDecoder = encoderObj.GetDecoder();
            byte[] decodedByteArray = Convert.FromBase64String(str);
            int charCount = charDecoder.GetCharCount(decodedByteArray, 0, decodedByteArray.Length);
            char[] decodedCharArray = new char[charCount];
            charDecoder.GetChars(decodedByteArray, 0, decodedByteArray.Length, decodedCharArray, 0);
            return new string(decodedCharArray);
        }
        catch (Exception ex)
        {
            throw new ArgumentException("Base64ToString exception: " + ex.Message);
        }
    }

    private static Type GetSignalType(string type)
    {
        Type signalType = null;
        // Numeric names parse too, e.g. "3" maps to CommandRq; Undefined is excluded, so it yields
        // null.
        if (Enum.TryParse(type, out DataChannel dataChannel) && dataChannel != DataChannel.Undefined)
        {
            switch (dataChannel)
            {
                case DataChannel.HandShakeInfo: signalType = typeof(HandShakeInfo) ; break;
                case DataChannel.CommandRq: signalType = typeof(CommandRq); break;
                case DataChannel.CommandRs: signalType = typeof(CommandRs); break;
                case DataChannel.ActionInfoMessage: signalType = typeof(ActionInfoMessage); break;
                case DataChannel.ChatMessage: signalType = typeof(ChatMessage); break;
                // RemoteFittingData, DS and Pairing, plus any numeric value outside the enum, e.g.
                // "42", map to string.
                default: signalType = typeof(string); break;
            }
        }

        return signalType;
    }

    private static string GetMessageType(object data)
    {
        // Strings are labelled RemoteFittingData in logs; objects use the text after the last dot
        // of the type name, e.g. "CommandRq".
        string messageType = DataChannel.RemoteFittingData.ToString();
        if (!(data is string))
        {
            messageType = data.GetType().ToString();
            int ind = messageType.LastIndexOf('.');
            if (ind >= 0)
            {
                messageType = messageType.Substring(ind + 1);
            }
        }

        return messageType;
    }
}
