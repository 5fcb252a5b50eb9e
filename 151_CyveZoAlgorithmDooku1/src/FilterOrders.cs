namespace CyveZo.Algorithm.Dooku1
{
    /// <summary>The coefficient counts of the DFS fixed filters as the calibration record stores them.</summary>
    public static class FilterOrders
    {
        public static int MaxOrderIirA = 16;
        public static int MaxOrderIirB = 16;
        public static int MaxOrderFirCh2 = 16;
    }
}
