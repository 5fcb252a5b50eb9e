namespace CyveZo.Algorithm.Dooku1
{
    /// <summary>
    /// The large-buffer characteristics the DFS data are written to over BLE (the numbers the
    /// Dooku3 DFS init data writes to).
    /// </summary>
    public enum FittingGattCharacteristics : short
    {
        FeatureData = 3,
        DfsData = 4,
        TCFeatureData = 5,
        TcDfsData = 6
    }
}
