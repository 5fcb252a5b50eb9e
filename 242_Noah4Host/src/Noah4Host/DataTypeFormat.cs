namespace Noah4Host
{
    /// <summary>
    /// The Noah data formats the host writes and reads its actions in (an action's DataType.Format).
    /// </summary>
    public enum DataTypeFormat : short
    {
        Format100 = 100,
        Format200 = 200
    }
}
