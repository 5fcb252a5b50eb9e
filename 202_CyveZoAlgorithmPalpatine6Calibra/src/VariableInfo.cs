/*
 * Pairs a variable's name and type text with its string values.
 */
using System;

namespace CyveZo.Algorithm.Palpatine6.Calibration
{
    public class VariableInfo
    {
        public string Name;
        public string Type;
        public string[] Values;
    }
}
