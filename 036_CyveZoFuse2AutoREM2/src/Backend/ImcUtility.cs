/*
 * Holds static helpers that convert between IMC2 device types and the XPlatform types. They map
 * ear sides both ways and translate measurement points to and from DomainCurve by subtracting an
 * offset. They also deep-copy a DataReady list and sample three curves into target points at the
 * extended REM frequencies.
 */
namespace CyveZo.Fuse2.AutoREM2.Backend
{
    using Privevex.IMC2.DataDefinitions;
    using CyveZo.XPlatform.Common;
    using CyveZo.XPlatform.Curves;
    using CyveZo.XPlatform.FittingRules;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;

    public static class ImcUtility
    {
        private const int CENTIBEL_FACTOR = 10;

        /// <summary>
        /// Any EarSide value not listed below falls back to Binaural.
        /// </summary>
        public static TSide ToTSide(this EarSide side)
        {
            TSide converted = TSide.Binaural;
            switch (side)
            {
                case EarSide.Left:
                    converted = TSide.Left;
                    break;
                case EarSide.Right:
                    converted = TSide.Right;
                    break;
                case EarSide.Both:
                    converted = TSide.Binaural;
                    break;
            }

            return converted;
        }

        /// <summary>
        /// Every TSide other than Left or Right, Binaural included, maps to Both.
        /// </summary>
        public static EarSide ToEarSide(this TSide side)
        {
            var converted = EarSide.Both;
            switch (side)
            {
                case TSide.Left:
                    converted = EarSide.Left;
                    break;
                case TSide.Right:
                    converted = EarSide.Right;
                    break;
            }

            return converted;
        }

        /// <summary>
        /// A null list gives an empty curve.
        /// </summary>
        public static DomainCurve MeasurementPointsToDomainCurve(List<MeasurementPoint> points, int decibelOffset = 0)
        {
            var domainCurve = new DomainCurve();

            if (points != null)
            {
                foreach (var p in points)
                {
                    // The point's own Input wins whenever it is nonzero. Output 95 with Input 65
                    // gives 30, while Output 95 with Input 0 and decibelOffset 60 gives 35.
                    var offset = p.Input != 0 ? (double)p.Input : decibelOffset;
                    domainCurve.CurvePoints.Add(new DomainPoint((short)p.Frequency, (double)p.Output - offset));
                }
            }

            return domainCurve;
        }

        /// <summary>
        /// Null points are skipped and Input stays at its default. Intensity 30 with decibelOffset
        /// 60 becomes Output -30.
        /// </summary>
        public static List<MeasurementPoint> DomainCurveToMeasurementPoints(DomainCurve curve, int decibelOffset = 0)
        {
            var measurementPoints = new List<MeasurementPoint>();

            if (curve?.CurvePoints != null)
            {
                foreach (var p in curve.CurvePoints)
                {
                    if (p != null)
                    {
                        measurementPoints.Add(
                            new MeasurementPoint()
                            {
                                Frequency = (int)p.Frequency,
                                Output = (decimal)p.Intensity - decibelOffset
                            });
                    }
                }
            }

            return measurementPoints;
        }

        /// <summary>
        /// Round-trips the object through DataContractSerializer in memory, giving a copy that
        /// shares no references with the source. The object must serialize as
        /// IList&lt;DataReady&gt;, or WriteObject throws.
        /// </summary>
        public static IList<DataReady> DeepCopyList(object objectToCopy)
        {
            using (var stream = new MemoryStream())
            {
                var serializer = new DataContractSerializer(typeof(IList<DataReady>));

                serializer.WriteObject(stream, objectToCopy);
                stream.Position = 0;

                return (IList<DataReady>)serializer.ReadObject(stream);
            }
        }

        public static List<TargetPoint> DomainCurveToImcTargetPoints(
             DomainCurve curve,
             DomainCurve aidedCurve,
             DomainCurve responseCurve,
             int responseOffset,
             DomainCurve speechWeightedNoiseOffsets,
             bool isSpeech)
        {
            var imcPoints = new List<TargetPoint>();

            // If any of the three sampled curves is null, the result is an empty list rather than
            // partial points.
            if (curve != null && aidedCurve != null && responseCurve != null)
            {
                // One point per frequency in ExtendedREMTargetFrequencies, each read through the
                // curves' indexers. Every point carries the same Stimulus, responseOffset.
                foreach (var frequency in FittingRuleConstants.ExtendedREMTargetFrequencies)
                {
                    var point = new TargetPoint();
                    point.Frequency = frequency;
                    point.AidedGain = (decimal)aidedCurve[frequency];
                    point.Response = (decimal)responseCurve[frequency];
                    point.InsertionGain = (decimal)curve[frequency];
                    point.Stimulus = responseOffset;

                    imcPoints.Add(point);
                }
            }

            return imcPoints;
        }
    }
}
