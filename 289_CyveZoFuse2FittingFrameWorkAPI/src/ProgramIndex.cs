namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// Program indexes of the fixed program slots.
    /// </summary>
    internal enum ProgramIndex
    {
        Default = 1,
        AutoPhone = 5,
        BidirectionalComm = 6,
        Telecoil = 7,
        QuickAdjust = 8
    }

    /// <summary>
    /// Program index an instrument slot starts: Off starts none.
    /// </summary>
    internal enum ActiveInstrumentProgramType
    {
        Off = 0,
        Default = 1
    }

    /// <summary>
    /// Program index of the instrument program that a measurement shares with the fitting.
    /// </summary>
    internal enum SharedProgramID
    {
        Ambient = 9
    }
}
