using System.Collections;
using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Palpatine6.Calibration
{
    /// <summary>
    /// Calculates the value of a variable for the calibration log.
    /// </summary>
    public delegate string Calculation(VariableSymbol symb, int index, Hashtable parameters);
}
