namespace CyveZo.Fuse.Library.RealEarMeasurement.Common.Commands
{
    /// <summary>
    /// The protocol SetProtocolNumber selects (oc_SetProtocolNo's one value).
    /// </summary>
    internal enum RemProtocolNumber
    {
        Isa = 1
    }

    /// <summary>
    /// StopMeasurement's parameter (ic_StopMeas: stop immediately).
    /// </summary>
    internal enum RemMeasurementXMC
    {
        XMC = 1
    }

    /// <summary>
    /// SetMeasurement's parameter: the IMC curve code of the unaided (REUR) or aided (REAR) response of a side
    /// (GNZalrivioConstants.TIGCurveTypeCode).
    /// </summary>
    internal enum RemMeasurementParameter
    {
        UnaidedLeft = 1,
        UnaidedRight = 2,
        AidedLeft = 3,
        AidedRight = 4,
        UnaidedBinaural = 259,
        AidedBinaural = 260
    }

    /// <summary>
    /// StartCalibration's and ShowModule's parameter.
    /// </summary>
    internal enum RemMeasurementSequence
    {
        CalibrateAndStart = 1,
        CalibrateSpeakerWithOutFileSave = 2
    }

    /// <summary>
    /// SetSignalType's parameter: the composite speech signal (ist_SpeechNoise).
    /// </summary>
    internal enum IPMSignalParameter
    {
        CSS = 7
    }
}
