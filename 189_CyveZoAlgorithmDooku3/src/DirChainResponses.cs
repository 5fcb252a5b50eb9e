using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// The impulse responses of one directional chain, one per input (front, rear, MIE).
    /// </summary>
    public class ChainResponses : Dictionary<ChainResponseInputMode, Vector>
    {
    }

    /// <summary>
    /// The chain responses of one directional mode, one set per bass boost level.
    /// </summary>
    public class DirChainResponses : Dictionary<ChainResponseBassBoostLevel, ChainResponses>
    {
    }
}
