namespace CyveZo.Algorithm.Dooku1
{
    /// <summary>
    /// Result codes of the DFS initialization; DfsModellerException carries one as its StatusCode.
    /// </summary>
    public enum DfsInitErrorCode
    {
        Ok = 0,
        Uninitialized = 1,
        DFSInitFailed = 7,
    }
}
