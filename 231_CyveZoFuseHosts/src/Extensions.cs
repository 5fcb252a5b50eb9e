/*
 * Converts Noah session structs to and from raw bytes through Marshal, resets audiogram arrays to
 * empty placeholder values, picks the opposite-ear output for a masking channel, and builds XML
 * for an audiogram. Each byte converter allocates an unmanaged block the size of the marshalled
 * struct, copies through it and frees it in a finally block. On failure it hands the exception to
 * ExceptionHandler and returns an empty array or a default struct instead of throwing. The
 * audiogram-level resets call ResetMeasCondition and then the point-level reset for each curve, in
 * place. CreateAudiogramData wraps CreateAudiogramElement, which uses MakePointElements for each
 * curve.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FittingDataSerialization;
using CyveZo.Fuse.Support;
using CyveZo.Fuse2.Noah4Host;

namespace CyveZo.Fuse.Hosts
{
    public static class Extensions
    {
        /// <summary>
        /// Marshals the struct into an unmanaged block sized by Marshal.SizeOf, then copies that
        /// block into a managed array of the same length. The block is freed in the finally, so it
        /// is released even when marshalling or copying throws. Any exception goes to
        /// ExceptionHandler, and the method then returns the zero-length array it started with, so
        /// callers get an empty array rather than an exception.
        /// </summary>
        public static byte[] ToByteArray(this TAudioSession100 audioSession)
        {
            // Fallback result; it is replaced only after every step below has succeeded.
            var buffer = new byte[0];
            try
            {
                var length = Marshal.SizeOf(audioSession);
                var returnValue = new byte[length];
                var pointer = Marshal.AllocHGlobal(length);
                try
                {
                    Marshal.StructureToPtr(audioSession, pointer, true);
                    Marshal.Copy(pointer, returnValue, 0, length);
                }
                finally
                {
                    Marshal.FreeHGlobal(pointer);
                }

                // Assigned only after the copy finishes, so a partly filled array is never
                // returned.
                buffer = returnValue;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            return buffer;
        }

        /// <summary>
        /// Same marshalling as the TAudioSession100 overload, sized by the TAudioSession200 layout;
        /// on failure it returns a zero-length array.
        /// </summary>
        public static byte[] ToByteArray(this TAudioSession200 audioSession)
        {
            var buffer = new byte[0];
            try
            {
                var length = Marshal.SizeOf(audioSession);
                var returnValue = new byte[length];
                var pointer = Marshal.AllocHGlobal(length);
                try
                {
                    Marshal.StructureToPtr(audioSession, pointer, true);
                    Marshal.Copy(pointer, returnValue, 0, length);
                }
                finally
                {
                    Marshal.FreeHGlobal(pointer);
                }

                buffer = returnValue;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            return buffer;
        }

        /// <summary>
        /// Same marshalling as the other ToByteArray overloads, applied to TRemData200.
        /// </summary>
        public static byte[] ToByteArray(this TRemData200 REMSession)
        {
            var buffer = new byte[0];
            try
            {
                var length = Marshal.SizeOf(REMSession);
                var returnValue = new byte[length];
                var pointer = Marshal.AllocHGlobal(length);
                try
                {
                    Marshal.StructureToPtr(REMSession, pointer, true);
                    Marshal.Copy(pointer, returnValue, 0, length);
                }
                finally
                {
                    Marshal.FreeHGlobal(pointer);
                }

                buffer = returnValue;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            return buffer;
        }

        /// <summary>
        /// Reverse of ToByteArray: it copies the first Marshal.SizeOf(TRemData200) bytes of data
        /// into an unmanaged block and marshals a struct from that block. Bytes past that size are
        /// ignored. If data is null or shorter than the struct, Marshal.Copy throws, the handler
        /// runs, and the default-constructed struct is returned.
        /// </summary>
        public static TRemData200 ToTRemData200(this byte[] data)
        {
            var returnValue = new TRemData200();
            try
            {
                var length = Marshal.SizeOf(typeof(TRemData200));
                var pointer = Marshal.AllocHGlobal(length);
                try
                {
                    // Copies exactly the struct's size, whatever data.Length is.
                    Marshal.Copy(data, 0, pointer, length);
                    returnValue = (TRemData200)Marshal.PtrToStructure(pointer, typeof(TRemData200));
                }
                finally
                {
                    Marshal.FreeHGlobal(pointer);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            return returnValue;
        }

        /// <summary>
        /// Same marshalling as the other ToByteArray overloads, applied to THIDevDataFmt100.
        /// </summary>
        public static byte[] ToByteArray(this THIDevDataFmt100 audioSession)
        {
            var buffer = new byte[0];
            try
            {
                var length = Marshal.SizeOf(audioSession);
                var returnValue = new byte[length];
                var pointer = Marshal.AllocHGlobal(length);
                try
                {
                    Marshal.StructureToPtr(audioSession, pointer, true);
                    Marshal.Copy(pointer, returnValue, 0, length);
                }
                finally
                {
                    Marshal.FreeHGlobal(pointer);
                }

                buffer = returnValue;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            return buffer;
        }

        /// <summary>
        /// Same byte-to-struct path as ToTRemData200; short or null input yields a default
        /// TAudioSession100 after the handler runs.
        /// </summary>
        public static TAudioSession100 ToTAudioSession100(this byte[] data)
        {
            var returnValue = new TAudioSession100();
            try
            {
                var length = Marshal.SizeOf(typeof(TAudioSession100));
                var pointer = Marshal.AllocHGlobal(length);
                try
                {
                    Marshal.Copy(data, 0, pointer, length);
                    returnValue = (TAudioSession100)Marshal.PtrToStructure(pointer, typeof(TAudioSession100));
                }
                finally
                {
                    Marshal.FreeHGlobal(pointer);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            return returnValue;
        }

        /// <summary>
        /// Same byte-to-struct path, sized by the TAudioSession200 layout; on failure it returns a
        /// default-constructed struct.
        /// </summary>
        public static TAudioSession200 ToTAudioSession200(this byte[] data)
        {
            var returnValue = new TAudioSession200();
            try
            {
                var length = Marshal.SizeOf(typeof(TAudioSession200));
                var pointer = Marshal.AllocHGlobal(length);
                try
                {
                    Marshal.Copy(data, 0, pointer, length);
                    returnValue = (TAudioSession200)Marshal.PtrToStructure(pointer, typeof(TAudioSession200));
                }
                finally
                {
                    Marshal.FreeHGlobal(pointer);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            return returnValue;
        }

        /// <summary>
        /// Same byte-to-struct path for THIDevDataFmt100, with the same default-on-failure result.
        /// </summary>
        public static THIDevDataFmt100 ToTHIDevDataFmt100(this byte[] data)
        {
            var returnValue = new THIDevDataFmt100();
            try
            {
                var length = Marshal.SizeOf(typeof(THIDevDataFmt100));
                var pointer = Marshal.AllocHGlobal(length);
                try
                {
                    Marshal.Copy(data, 0, pointer, length);
                    returnValue = (THIDevDataFmt100)Marshal.PtrToStructure(pointer, typeof(THIDevDataFmt100));
                }
                finally
                {
                    Marshal.FreeHGlobal(pointer);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            return returnValue;
        }

        /// <summary>
        /// Overwrites every tone point in place, setting both frequencies and both intensities to
        /// -32767 and the status to ps_NoStatus. It writes through curve[i], so the stored elements
        /// change. It returns the same array, so calls can be chained.
        /// </summary>
        public static TTonePoint[] ResetToDefaults(this TTonePoint[] curve)
        {
            for (int i = 0; i < curve.Length; i++)
            {
                curve[i].Freq1 = -32767;
                curve[i].Freq2 = -32767;
                curve[i].Intensity1 = -32767;
                curve[i].Intensity2 = -32767;
                curve[i].Status = TPointStatus.ps_NoStatus;
            }
            return curve;
        }

        /// <summary>
        /// Sets both intensities, the score and the word count of every speech point to -32767 in
        /// place; no status field is touched here.
        /// </summary>
        public static TSpeechPoint[] ResetToDefaults(this TSpeechPoint[] curve)
        {
            for (int i = 0; i < curve.Length; i++)
            {
                curve[i].Intensity1 = -32767;
                curve[i].Intensity2 = -32767;
                curve[i].ScorePct = -32767;
                curve[i].Words = -32767;
            }
            return curve;
        }

        /// <summary>
        /// Resets each audiogram's measurement condition and all of its curve points. Curve is an
        /// array, so its points are reset in place.
        /// </summary>
        public static TToneAudiogram200[] ResetToDefaults(this TToneAudiogram200[] audiograms)
        {
            for (int i = 0; i < audiograms.Length; i++)
            {
                // Passing by ref lets ResetMeasCondition write into the condition held by this
                // array element.
                ResetMeasCondition(ref audiograms[i].MeasCondition);
                ResetToDefaults(audiograms[i].Curve);

            }
            return audiograms;
        }

        /// <summary>
        /// For each speech DL audiogram, resets its measurement condition and then its curve points
        /// in place, and returns the same array.
        /// </summary>
        public static TSpeechDLAudiogram200[] ResetToDefaults(this TSpeechDLAudiogram200[] audiograms)
        {
            for (int i = 0; i < audiograms.Length; i++)
            {
                ResetMeasCondition(ref audiograms[i].MeasCondition);
                ResetToDefaults(audiograms[i].Curve);

            }
            return audiograms;
        }

        /// <summary>
        /// Same in-place reset of condition and curve for each speech SRT audiogram.
        /// </summary>
        public static TSpeechSRTAudiogram200[] ResetToDefaults(this TSpeechSRTAudiogram200[] audiograms)
        {
            for (int i = 0; i < audiograms.Length; i++)
            {
                ResetMeasCondition(ref audiograms[i].MeasCondition);
                ResetToDefaults(audiograms[i].Curve);
            }
            return audiograms;
        }

        /// <summary>
        /// Same in-place reset of condition and curve for each speech MCL audiogram.
        /// </summary>
        public static TSpeechMCLAudiogram200[] ResetToDefaults(this TSpeechMCLAudiogram200[] audiograms)
        {
            for (int i = 0; i < audiograms.Length; i++)
            {
                ResetMeasCondition(ref audiograms[i].MeasCondition);
                ResetToDefaults(audiograms[i].Curve);
            }
            return audiograms;
        }

        /// <summary>
        /// Same in-place reset of condition and curve for each speech UCL audiogram.
        /// </summary>
        public static TSpeechUCLAudiogram200[] ResetToDefaults(this TSpeechUCLAudiogram200[] audiograms)
        {
            for (int i = 0; i < audiograms.Length; i++)
            {
                ResetMeasCondition(ref audiograms[i].MeasCondition);
                ResetToDefaults(audiograms[i].Curve);
            }
            return audiograms;
        }

        /// <summary>
        /// Gives the output on the other ear for a masking channel. so_ACL and so_IPL map to
        /// so_ACR, so_ACR and so_IPR map to so_ACL, and bone conduction maps to bone conduction on
        /// the other side. Any other value, including so_NoSignalOutput, falls through to
        /// so_NoSignalOutput. Example: so_IPR gives so_ACL.
        /// </summary>
        public static TSignalOutput GetMaskedSignalOutput(this TSignalOutput signallOutput1)
        {
            var returnValue = TSignalOutput.so_NoSignalOutput;

            switch (signallOutput1)
            {
                case TSignalOutput.so_ACL:
                case TSignalOutput.so_IPL:
                    returnValue = TSignalOutput.so_ACR;
                    break;
                case TSignalOutput.so_ACR:
                case TSignalOutput.so_IPR:
                    returnValue = TSignalOutput.so_ACL;
                    break;
                case TSignalOutput.so_BCL:
                    returnValue = TSignalOutput.so_BCR;
                    break;
                case TSignalOutput.so_BCR:
                    returnValue = TSignalOutput.so_BCL;
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// Returns null when audiogram is null or side.IsMonaural() is false. Otherwise it wraps
        /// the XML from CreateAudiogramElement in an AudiogramData for that side.
        /// </summary>
        public static AudiogramData CreateAudiogramData(this Audiogram audiogram, EarSide side)
        {

            if (audiogram == null || side.IsMonaural() == false)
            {
                return null;
            }

            AudiogramData returnValue = new AudiogramData(side);

            returnValue.Audiogram = CreateAudiogramElement(audiogram, side);
            return returnValue;
        }

        /// <summary>
        /// Builds an Audiogram element carrying an EarSide attribute. It adds six children in a
        /// fixed order: conventional AC, in-situ AC, bone conduction, conventional LDL, in-situ LDL
        /// and most comfortable. Each child is added even when it has no points. For a null
        /// audiogram the result is the bare element with only the EarSide attribute.
        /// </summary>
        public static XElement CreateAudiogramElement(this Audiogram audiogram, EarSide side)
        {
            XElement returnValue = new XElement("Audiogram", new XAttribute("EarSide", side));
            XElement acElement = new XElement("AirConduction");
            XElement insituAcElement = new XElement("InSituAirConduction");
            XElement bcElement = new XElement("BoneConduction");
            XElement ldlElement = new XElement("LoudnessDiscomfort");
            XElement insituLdlElement = new XElement("InSitueLoudnessDiscomfort");
            XElement mclElement = new XElement("MostComfortable");

            if (audiogram != null)
            {
                // A null point list leaves the child empty, but the child is still added below.
                var points = MakePointElements(audiogram.GetConventionalACCurve().Pairs.Values);
                if (points != null) acElement.Add(points);

                points = MakePointElements(audiogram.GetInSituACCurve().Pairs.Values);
                if (points != null) insituAcElement.Add(points);

                points = MakePointElements(audiogram.BoneConduction.Pairs.Values);
                if (points != null) bcElement.Add(points);

                points = MakePointElements(audiogram.GetConventionalLDLCurve().Pairs.Values);
                if (points != null) ldlElement.Add(points);

                points = MakePointElements(audiogram.GetInSituLDLCurve().Pairs.Values);
                if (points != null) insituLdlElement.Add(points);

                points = MakePointElements(audiogram.MostComfortable.Pairs.Values);
                if (points != null) mclElement.Add(points);

                // Children are attached only here, inside the null check.
                returnValue.Add(acElement, insituAcElement, bcElement, ldlElement, insituLdlElement, mclElement);
            }
            return returnValue;
        }

        /// <summary>
        /// Maps each curve point to a Point element with five attributes. Select is lazy, and
        /// XElement.Add enumerates the result when it is added, so the points are read at that
        /// moment. Returns null for a null list so that callers can skip the Add.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<XElement> MakePointElements(System.Collections.Generic.IList<SysCurvePoint> points)
        {
            if (points == null)
            {
                return null;
            }
            return points.Select(p => new XElement("Point",
                    new XAttribute("Frequency", p.Frequency),
                    new XAttribute("Intensity", p.Intensity),
                    new XAttribute("MaskingIntensity", p.MaskingIntensity),
                    new XAttribute("IsMasked", p.IsMasked),
                    new XAttribute("IsNoResponse", p.IsNoResponse)));
        }

        /// <summary>
        /// Puts both channels of a measurement condition into their empty state. Enum fields get
        /// their no-value members and numeric parameters get -32767. Each description string is set
        /// to empty and its length field to 0, so every length matches its string. PresentType1 is
        /// the exception: it is set to pt_Continuous, while PresentType2 gets pt_NoPresentType.
        /// </summary>
        private static void ResetMeasCondition(ref TMeasureMentCondition200 measCondition)
        {
            measCondition.SignalType1 = TSignalType.st_NoSignal;
            measCondition.SignalType2 = TSignalType.st_NoSignal;
            measCondition.WarbleModFreq1 = -32767;
            measCondition.WarbleModFreq2 = -32767;
            measCondition.WarbleModSize1 = -32767;
            measCondition.WarbleModSize2 = -32767;
            measCondition.AUXParm1 = TAUXParm.TA_NoAUXParm;
            measCondition.AUXParm2 = TAUXParm.TA_NoAUXParm;
            measCondition.SignalOutput1 = TSignalOutput.so_NoSignalOutput;
            measCondition.SignalOutput2 = TSignalOutput.so_NoSignalOutput;
            measCondition.PresentType1 = TPresentType.pt_Continuous;
            measCondition.PresentType2 = TPresentType.pt_NoPresentType;
            measCondition.PulseModFreq1 = -32767;
            measCondition.PulseModFreq2 = -32767;
            measCondition.PulseDutyCycle1 = -32767;
            measCondition.PulseDutyCycle2 = -32767;
            measCondition.AMModSize1 = -32767;
            measCondition.AMModSize2 = -32767;
            measCondition.FMModSize1 = -32767;
            measCondition.FMModSize2 = -32767;
            measCondition.OnTime1 = -32767;
            measCondition.OnTime2 = -32767;
            measCondition.OffTime1 = -32767;
            measCondition.OffTime2 = -32767;
            measCondition.SiSiParm1 = -32767;
            measCondition.SiSiParm2 = -32767;
            measCondition.TransType1 = TTransType.TT_NoTransType;
            measCondition.TransType2 = TTransType.TT_NoTransType;
            measCondition.TransCalStand1 = TTransCalStand.TC_NoTransCalStand;
            measCondition.TransCalStand2 = TTransCalStand.TC_NoTransCalStand;
            measCondition.dBWeighting1 = TdBWeighting.DW_NodBWeighting;
            measCondition.dBWeighting2 = TdBWeighting.DW_NodBWeighting;
            measCondition.Condition1 = THICondition.hc_NoCondition;
            measCondition.Condition2 = THICondition.hc_NoCondition;
            measCondition.SpeechThresType = TSpeechThresholdType.th_Unknown;
            measCondition.LenTransDescr = 0;
            measCondition.TransDescr = string.Empty;
            measCondition.LenHIDescr = 0;
            measCondition.HIDescr = string.Empty;
            measCondition.LenAUXParmDescr = 0;
            measCondition.AUXParmDescr = string.Empty;
            measCondition.LenWordListName = 0;
            measCondition.WordListName = string.Empty;
        }
    }
}
