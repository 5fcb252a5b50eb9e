namespace CyveZo.Algorithm.Palpatine6
{
    /// <summary>
    /// The blackboard names of the DFS initialisation data, its layout items and the type values
    /// stored in "DfsInitData.DfsType" (Empty is the default Afxdfs declares).
    /// </summary>
    public static class DfsInitProp
    {
        public const string TypeEmpty = "Empty";
        public const string TypeOmni = "Omni";
        public const string TypeOmniAndDual = "OmniAndDual";

        public const string DfsLayoutItem = nameof(Palpatine6.DfsInitLayoutItem);
        public const string TeleCoilLayoutItem = nameof(TeleCoilDfsInitLayoutItem);

        public static class DfsInitData
        {
            public const string DfsType = "DfsInitData.DfsType";
            public const string Bandwidth = "DfsInitData.Bandwidth";
            public const string ACoefficients = "DfsInitData.ACoefficients";
            public const string BCoefficients = "DfsInitData.BCoefficients";
            public const string CCoefficients = "DfsInitData.CCoefficients";
            public const string BulkDelays = "DfsInitData.BulkDelays";
            public const string BScale = "DfsInitData.BScale";
            public const string MaximumStableGainOmni = "DfsInitData.MaximumStableGainOmni";
            public const string MaximumStableGainDual = "DfsInitData.MaximumStableGainDual";
            public const string PumpCount = "DfsInitData.PumpCount";
            public const string Telecoil = "DfsInitData.Telecoil";
            public const string MaximumStableGainTC = "DfsInitData.MaximumStableGainTC";
            public const string ACoefficientsTC = "DfsInitData.ACoefficientsTC";
            public const string BCoefficientsTC = "DfsInitData.BCoefficientsTC";
            public const string BScaleTC = "DfsInitData.BScaleTC";
            public const string BulkDelaysTC = "DfsInitData.BulkDelaysTC";
            public const string WriteDfsData = "DfsInitData.WriteDfsData";
            public const string SaveDfsData = "DfsInitData.SaveDfsData";
        }

        public static class DfsInit
        {
            public const string init_resp_front = "DfsInit.init_resp_front";
            public const string init_resp_rear = "DfsInit.init_resp_rear";
            public const string fixed_fbc_filter = "DfsInit.fixed_fbc_filter";
        }
    }

    /// <summary>
    /// The blackboard names of the AFGC initialisation data.
    /// </summary>
    public static class AfgcInitProp
    {
        public static class FeedbackPathReferenceGain
        {
            public const string Omni = "Afgc.FeedbackPathReferenceGain.Omni";
            public const string Dual = "Afgc.FeedbackPathReferenceGain.Dual";
        }

        public static class Various
        {
            public const string BetaMin = "Afgc.BetaMin";
        }
    }
}
