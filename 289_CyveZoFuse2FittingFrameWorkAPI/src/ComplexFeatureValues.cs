namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// Directionality feature value ids (the member name is the id) of the MaRIE receiver: binaural
    /// and single-instrument defaults.
    /// </summary>
    internal enum ComplexFeatureMonauralFeatureValues
    {
        SpatialHearingLiteMie
    }

    internal enum ComplexFeatureSingleFeatureValue
    {
        PinnaRestorationMie
    }
}
