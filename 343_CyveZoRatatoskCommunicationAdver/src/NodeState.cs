namespace CyveZo.Ratatosk.Communication.Advertisement
{
    /// <summary>
    /// Where a discovered node is in its processing.
    /// </summary>
    internal enum NodeState
    {
        Discovered,
        NotAPrimeCandidate,
        WaitForReading,
        Reading,
        ConnectAndReadFailed,
        CompleteConnectAndReadFailure,
        ConnectAndReadCompleted,
        ProcessingCompletedSuccessfully
    }
}
