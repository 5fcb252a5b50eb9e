/*
 * Guard extension that throws NotSupportedException unless the detection device type is
 * HearingInstrument, so callers reject every other type with one call.
 */
using System;

namespace CyveZo.Ratatosk.Communication
{
    internal static class DetectionDeviceTypeExtensions
    {
        public static void MustBeOnlyHearingInstrument(this DetectionDeviceType detectionDeviceType)
        {
            if (detectionDeviceType != DetectionDeviceType.HearingInstrument)
            {
                throw new NotSupportedException("Only DetectionDeviceType supported");
            }
        }
    }
}
