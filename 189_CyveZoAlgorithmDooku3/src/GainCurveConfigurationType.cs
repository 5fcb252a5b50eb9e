namespace CyveZo.Algorithm.Dooku3
{
    using System.Xml.Serialization;

    /// <summary>
    /// Values are implicit: OnePowerBand is 0 and ThreePowerBands_50_65_80 is 3. A member inserted
    /// anywhere but the end renumbers every member after it in the generated XML, XAML and C++.
    /// </summary>
    public enum GainCurveConfigurationType
    {//Note that enumerations are used for Xml, Xaml, and C++ code generation
        //when producing the API, make sure to keep from changing these names or the order of the enumerated values
        /// <summary>
        /// Single power (50 dB) plots onto Gain Curve Configuration (0 dB, 20 dB, 38 dB, 50 dB, 55 dB, 120 dB)
        /// </summary>
        OnePowerBand,
        /// <summary>
        /// Two powers (50 and 80 dB) plot onto GCC (0 dB, 38 dB, 40 dB, 80 dB, 90 dB, 120 dB)
        /// </summary>
        TwoPowerBands_50_80,
        /// <summary>
        /// Three powers (50, 70, and 90 dB) plot onto GCC (0, 38, 40, 70, 75, 120)
        /// </summary>
        ThreePowerBands_50_70_90,
        /// <summary>
        /// Three powers (50, 65, and 80 dB) plot onto GCC (0, 38, 40, 65, 75, 120)
        /// </summary>
        ThreePowerBands_50_65_80,//E.g., for Epsilon TSP these are powers 35, 55, and 80
    }
}
