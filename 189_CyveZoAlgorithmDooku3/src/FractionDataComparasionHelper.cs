namespace CyveZo.Algorithm.Dooku3
{
    public static class FractionDataComparasionHelper
    {
        /// <summary>
        /// True when the two doubles lie within one IEEE 754 unit of each other (Dooku2's comparison).
        /// </summary>
        public static bool AlmostEqual(this double a, double b)
        {
            return Dooku2.FractionDataComparasionHelper.MaxUnitsAllowedEqual(a, b, 1);
        }
    }
}
