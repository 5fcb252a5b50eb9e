namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Result codes of the DFS initialization; DfsModellerException carries one as its StatusCode.
    /// </summary>
    public enum DfsInitErrorCode
    {
        NoError = 0,
        ModellerNotNeeded = 1,
        ModellerError = 2,
        AbortedByUser = 3,
        ComputationError = 4,
        ExceedMaximumAllowableDelay = 5,
        DFSInitFailed = 6,
    }
}
