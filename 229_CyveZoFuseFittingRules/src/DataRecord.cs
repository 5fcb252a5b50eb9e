namespace CyveZo.Fuse.FittingRules
{
  using System.Runtime.InteropServices;

  internal struct DataRecord
  {
    /// <summary>
    ///  Construct a data record with the given sizes.
    /// </summary> 
    public DataRecord(int conversionSize, int valueSize)
    {
      // Array sizes must match the marshalled SizeConst values of 41 and 9, or native calls read
      // wrong lengths.
      this.Conversion = new char[conversionSize];
      this.Values = new short[valueSize];
    }

    /// <summary>
    /// Field for representing Conversion array.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 41)]
    public char[] Conversion;

    /// <summary>
    /// Field for representing Values array.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
    public short[] Values;
  }
}
