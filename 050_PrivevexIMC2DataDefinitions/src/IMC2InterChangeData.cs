/*
 * Declares the protocol number choices and two serializable payloads: curves to clear, each an int
 * paired with a curve type code, and a list of coupler types.
 */
using System;
using System.Collections.Generic;

namespace Privevex.IMC2.DataDefinitions
{
    public enum IMC2CmdParamProtocolNo : int
    {
        Protocol0 = 0,
        Protocol1 = 1,
        Protocol2 = 2,
    }

    [Serializable]
    public class ClearCurves
    {
        public IEnumerable<Tuple<int, TCurveTypeCode>> Curves;
    }

    [Serializable]
    public class CouplerCodes
    {
        public IEnumerable<TCouplerType> Codes;
    }
 }
