using System.Collections.Generic;
using CyveZo.XPlatform.Common;

namespace CyveZo.XPlatform.Curves
{
    /// <summary>
    /// The audiograms of a session, one per ear.
    /// </summary>
    public class Audiograms : Dictionary<EarSide, Audiogram>
    {
    }
}
