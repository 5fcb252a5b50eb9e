/*
 * Typed views over a decoded direct-read map; each table entry in BleDirectReadHandler names one
 * of these classes. Each property casts a stored value to the type CombineBytes produced for that
 * symbol: short for one 2-byte word, short[] for several, int or int[] for 3- or 4-byte words, and
 * long[] for several 6-byte words. Some properties then convert the value with DSP helpers. A
 * property throws if its key is missing or the stored type differs.
 */
using MathNet.Numerics.LinearAlgebra;
using System.Linq;
using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Dooku3
{
    public class StatusSymbolList : DirectReadHandler
    {
        public short InitRoundtripDelay => (short)VariableList["init_roundtrip_delay"];
        public short InitSignalCountEnd => (short)VariableList["init_scnt_end"];
        /// <summary>
        /// The int cast requires init_scale to be a 3- or 4-byte word, while the other two are
        /// single 2-byte words.
        /// </summary>
        public int InitScale => (int)VariableList["init_scale"];
    }

    public class ImpulseResponseList : DirectReadHandler
    {
        /// <summary>
        /// The long[] cast requires several 6-byte words, which FromFix48 then converts.
        /// </summary>
        public Vector InitImpulseResponse => (Vector)(((long[])VariableList["init_impulse_response"]).FromFix48());
    }

    public class Response1List : DirectReadHandler, IResponseList
    {
        /// <summary>
        /// Each long value is divided by 16777215 (2^24 − 1), so 8388607 becomes about 0.5.
        /// </summary>
        public Vector Response =>
            Vector.Create(((long[])VariableList["init_response_1"]).Select(s => s / (double)((1 << 24) - 1)).ToArray());
    }

    public class Response2List : DirectReadHandler, IResponseList
    {
        public Vector Response =>
            Vector.Create(((long[])VariableList["init_response_2"]).Select(s => s / (double)((1 << 24) - 1)).ToArray());
    }

    public class Response3List : DirectReadHandler, IResponseList
    {
        /// <summary>
        /// Reads the key without its ';512' suffix, which ReadFromDevice strips, so every Part
        /// subclass shares this property.
        /// </summary>
        public Vector Response =>
            Vector.Create(((long[])VariableList["init_response_3"]).Select(s => s / (double)((1 << 24) - 1)).ToArray());
    }

    /// <summary>
    /// The Part classes differ only as types, which gives each its own table position and therefore
    /// its own list ID.
    /// </summary>
    public class Response3Part1List : Response3List
    {
    }

    public class Response3Part2List : Response3List
    {
    }

    public class Response3Part3List : Response3List
    {
    }

    public class Response3Part4List : Response3List
    {
    }

    public class Response3Part5List : Response3List
    {
    }

    public class Response3Part6List : Response3List
    {
    }

    public class Response3Part7List : Response3List
    {
    }

    public class Response3Part8List : Response3List
    {
    }

    public class StatusLogSymbolList : DirectReadHandler
    {
        public short[] InitQualityAchieved => (short[])VariableList["init_quality_achieved"];
    }

    public class ProgressSymbolList : DirectReadHandler
    {
        public short InitSignalCount => (short)VariableList["init_scnt"];
        public short InitSignalCountEnd => (short)VariableList["init_scnt_end"];
    }

    public class WarpCalibrationSymbolList : DirectReadHandler
    {
        public int[] ApplicationCalibration => (int[])VariableList["warp_appcal"];
        public bool SmartConnPresent => (short)VariableList["osIfSmartConnPresent"] != 0;
        /// <summary>
        /// These keys keep their '.' and ':' parts because ReadFromDevice strips only ';' suffixes.
        /// </summary>
        public double ReceiverProductionOffset => ((short)VariableList["osIfRieData.recProductionOffset:4"]).FromDSPdB();
        public double MicrophoneProductionOffset => ((short)VariableList["osIfRieData.micProductionOffset:3"]).FromDSPdB();

        /// <summary>
        /// The ContainsKey check covers a firmware read list too short for this last table symbol,
        /// which ReadFromDevice then drops.
        /// </summary>
        public bool DeepNeuralNetworkAvailable => VariableList.ContainsKey("osIf_DnnAvailable") &&((short)VariableList["osIf_DnnAvailable"]).FromBool();
    }

    public class EnvironmentalClassifierSymbolList : DirectReadHandler
    {
        public double NoiseProbability => ((short)VariableList["noise_detector_probability"]).FromFix16();
        /// <summary>
        /// The int cast truncates the converted dB value toward zero.
        /// </summary>
        public int SmoothedBroadBandPower => (int)((short)VariableList["broad_band_power_smoothed"]).FromDSPdB();

        public Vector ClassifierProbabilities =>
            (Vector)((short[])VariableList["environmental_classifier_class_probabilities"]).FromFix16();
    }

    public class UiCalibrationSymbolList : DirectReadHandler
    {
        public short MinGain => (short)VariableList["ui_min_gain"];
        public short[] MaxSoftGain => (short[])VariableList["ui_max_soft_gain"];
        public short[] MaxMediumGain => (short[])VariableList["ui_max_med_gain"];
        public short[] MaxLoudGain => (short[])VariableList["ui_max_loud_gain"];
        public short[] MaxAgcoKneePoint => (short[])VariableList["ui_max_agco_kneep"];
        public short[] SystemCalibration => (short[])VariableList["ui_syscal"];
    }

    public class PnrReadSymbolList : DirectReadHandler
    {
        public Vector GainArray => (Vector)((short[])VariableList["pnr_gain_out"]).FromDSPdB();

        /// <summary>
        /// The int[] cast requires agci_power to be several 3- or 4-byte words.
        /// </summary>
        public int[] AgciPower => (int[])VariableList["agci_power"];

        public bool IsAudioMuted => ((short)VariableList["osAudioMuted"]).FromBool();
    }
    public class DnrReadSymbolList : DirectReadHandler
    {
        public Vector GainArray => (Vector)((short[])VariableList["dnr_gain_chain"]).FromDSPdB();

        public int[] AgciPower => (int[])VariableList["agci_power"];

        public bool IsAudioMuted => ((short)VariableList["osAudioMuted"]).FromBool();
    }

    public class MelodyDoneReadSymbolList : DirectReadHandler
    {
        public bool Done => ((short)VariableList["melody_done"]).FromBool();
    }

    public class WnrReadSymbolList : DirectReadHandler
    {
        public double AlphaData => ((short)VariableList["wnr_alpha"]).FromDSPdB();
        public double Mic1PowData => ((short)VariableList["wnr_mic1pow"]).FromDSPdB();
        public double Mic2PowData => ((short)VariableList["wnr_mic2pow"]).FromDSPdB();
    }

    public class TcngReadSymbolList : DirectReadHandler
    {
        /// <summary>
        /// The int cast requires tcng_power to be a single 3- or 4-byte word, which FromFix32
        /// converts.
        /// </summary>
        public double Power => ((int)VariableList["tcng_power"]).FromFix32();
    }
}
