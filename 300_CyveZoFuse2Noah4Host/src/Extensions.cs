using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using CyveZo.Fuse3.Logging;

namespace CyveZo.Fuse2.Noah4Host;

/// <summary>
/// Turns Noah's binary records into their structures and back, reads its XML standard records, and
/// resets records to the "no value" marker (-32767) before they are filled. A marshalling failure
/// is logged and gives an empty array or a default structure.
/// </summary>
public static class Extensions
{
    const short NoValue = -32767;

    public static byte[] ToByteArray(this TAudioSession200 audioSession) => StructToBytes(audioSession);

    public static byte[] ToByteArray(this TRemData200 remSession) => StructToBytes(remSession);

    public static byte[] ToByteArray(this THIDevDataFmt100 data) => StructToBytes(data);

    public static TAudioSession100 ToTAudioSession100(this byte[] data) => BytesToStruct<TAudioSession100>(data);

    public static TAudioSession200 ToTAudioSession200(this byte[] data) => BytesToStruct<TAudioSession200>(data);

    public static TRemData200 ToTRemData200(this byte[] data) => BytesToStruct<TRemData200>(data);

    /// <summary>
    /// Reads a record of one of the XML data standards (an audiometric or real-ear standard) from
    /// its bytes; a record that does not parse throws.
    /// </summary>
    public static T ToPRIVEVEXXmlStandard<T>(this byte[] data) where T : class
    {
        using var stream = new MemoryStream(data);
        return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
    }

    public static TToneAudiogram200[] ResetToDefaults(this TToneAudiogram200[] audiograms)
    {
        for (int i = 0; i < audiograms.Length; i++)
        {
            ResetMeasCondition(ref audiograms[i].MeasCondition);
            for (int k = 0; k < audiograms[i].Curve.Length; k++)
            {
                audiograms[i].Curve[k] = new TTonePoint { Freq1 = NoValue, Freq2 = NoValue, Intensity1 = NoValue, Intensity2 = NoValue, Status = TPointStatus.ps_NoStatus };
            }
        }
        return audiograms;
    }

    public static TSpeechDLAudiogram200[] ResetToDefaults(this TSpeechDLAudiogram200[] audiograms)
    {
        for (int i = 0; i < audiograms.Length; i++)
        {
            ResetMeasCondition(ref audiograms[i].MeasCondition);
            ResetSpeechPoints(audiograms[i].Curve);
        }
        return audiograms;
    }

    public static TSpeechSRTAudiogram200[] ResetToDefaults(this TSpeechSRTAudiogram200[] audiograms)
    {
        for (int i = 0; i < audiograms.Length; i++)
        {
            ResetMeasCondition(ref audiograms[i].MeasCondition);
            ResetSpeechPoints(audiograms[i].Curve);
        }
        return audiograms;
    }

    public static TSpeechMCLAudiogram200[] ResetToDefaults(this TSpeechMCLAudiogram200[] audiograms)
    {
        for (int i = 0; i < audiograms.Length; i++)
        {
            ResetMeasCondition(ref audiograms[i].MeasCondition);
            ResetSpeechPoints(audiograms[i].Curve);
        }
        return audiograms;
    }

    public static TSpeechUCLAudiogram200[] ResetToDefaults(this TSpeechUCLAudiogram200[] audiograms)
    {
        for (int i = 0; i < audiograms.Length; i++)
        {
            ResetMeasCondition(ref audiograms[i].MeasCondition);
            ResetSpeechPoints(audiograms[i].Curve);
        }
        return audiograms;
    }

    /// <summary>
    /// The output that carries the masking noise: air conduction (or in situ) on one ear is masked
    /// by air conduction on the other, bone conduction by bone conduction; anything else has none.
    /// </summary>
    public static TSignalOutput GetMaskedSignalOutput(this TSignalOutput signalOutput1)
    {
        switch (signalOutput1)
        {
            case TSignalOutput.so_ACL:
            case TSignalOutput.so_IPL:
                return TSignalOutput.so_ACR;
            case TSignalOutput.so_ACR:
            case TSignalOutput.so_IPR:
                return TSignalOutput.so_ACL;
            case TSignalOutput.so_BCL:
                return TSignalOutput.so_BCR;
            case TSignalOutput.so_BCR:
                return TSignalOutput.so_BCL;
            default:
                return TSignalOutput.so_NoSignalOutput;
        }
    }

    /// <summary>
    /// An empty slot: no stimulus was presented on either channel.
    /// </summary>
    static void ResetMeasCondition(ref TMeasureMentCondition200 measCondition)
    {
        measCondition = new TMeasureMentCondition200
        {
            SignalOutput1 = TSignalOutput.so_NoSignalOutput,
            SignalOutput2 = TSignalOutput.so_NoSignalOutput
        };
    }

    static void ResetSpeechPoints(TSpeechPoint[] curve)
    {
        for (int i = 0; i < curve.Length; i++)
        {
            curve[i] = new TSpeechPoint { Intensity1 = NoValue, Intensity2 = NoValue, ScorePct = NoValue, Words = NoValue };
        }
    }

    static byte[] StructToBytes<T>(T value) where T : struct
    {
        try
        {
            int length = Marshal.SizeOf<T>();
            var bytes = new byte[length];
            IntPtr pointer = Marshal.AllocHGlobal(length);
            try
            {
                Marshal.StructureToPtr(value, pointer, false);
                Marshal.Copy(pointer, bytes, 0, length);
            }
            finally
            {
                Marshal.FreeHGlobal(pointer);
            }
            return bytes;
        }
        catch (Exception ex)
        {
            CyveZoLogger.Instance.LogException(ex);
            return Array.Empty<byte>();
        }
    }

    static T BytesToStruct<T>(byte[] data) where T : struct
    {
        try
        {
            int length = Marshal.SizeOf<T>();
            IntPtr pointer = Marshal.AllocHGlobal(length);
            try
            {
                Marshal.Copy(data, 0, pointer, length);
                return Marshal.PtrToStructure<T>(pointer);
            }
            finally
            {
                Marshal.FreeHGlobal(pointer);
            }
        }
        catch (Exception ex)
        {
            CyveZoLogger.Instance.LogException(ex);
            return new T();
        }
    }
}
