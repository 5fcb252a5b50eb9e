/*
 * Typed accessors over a dictionary of firmware variable symbols, each talking to the device
 * through a channel. Getters call Read on the symbol before taking its Value, and setters assign
 * Value and then call Write. The FMM pointer symbol is read and compared with the address of
 * fmm_filter_by_pc to choose which coefficient array to fetch.
 */
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Dooku1
{
  public static class BlackboardVariableSymbolExtension
  {
    private static short GetFmmCoefficientsAddress(this IDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetValue<short>(variableSymbols, "p_fmm_coeff", channel);

    /// <summary>
    /// The pointer is read first, then one array is read. The array is fmm_filter_by_pc only when
    /// the pointer equals that symbol's address, and fmm_filter for any other value, zero included.
    /// </summary>
    public static Vector GetFmmCoefficients(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel) =>
      GetFmmCoefficientsAddress(variableSymbols, channel) == variableSymbols["fmm_filter_by_pc"].Address ? GetValue<int[]>(variableSymbols, "fmm_filter_by_pc", channel).FromFix24() : GetValue<int[]>(variableSymbols, "fmm_filter", channel).FromFix24();

    /// <summary>
    /// This reads the pointer from the device again and returns false only when it is zero.
    /// </summary>
    public static bool GetFmmEnablePc(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetFmmCoefficientsAddress(variableSymbols, channel) != 0;

    public static short GetBootIndicator(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetValue<short>(variableSymbols, "VX_BootIndicator", channel);

    public static void SetIadBmnsEnable(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel, bool value) => SetValue<short>(variableSymbols, "iad_BMNS_enable", value.ToBool(), channel);

    /// <summary>
    /// A boxed value of another type than T makes the cast throw. Returns text such as
    /// "iad_BMNS_enable = 1".
    /// </summary>
    public static string SetValue<T>(IDictionary<string, VariableSymbol> variableSymbols, string prop, object value, Channel channel)
    {
      variableSymbols[prop].Value = (T)value;
      variableSymbols[prop].Write(channel);
      return $"{prop} = {value}";
    }

    /// <summary>
    /// Read runs before the cast, so Value is taken after the channel read.
    /// </summary>
    public static T GetValue<T>(IDictionary<string, VariableSymbol> variableSymbols, string prop, Channel channel)
    {
      variableSymbols[prop].Read(channel);
      return (T)variableSymbols[prop].Value;
    }

    /// <summary>
    /// Skips the symbol's own Read and fills length longs starting at the symbol's address in its
    /// memory space, e.g. length 4 reads four consecutive words.
    /// </summary>
    public static long[] GetValue(IDictionary<string, VariableSymbol> variableSymbols, string prop, Channel channel, int length)
    {
      var symbol = variableSymbols[prop];
      var result = new long[length];
      
      channel.Read(symbol.MemorySpace.ToString(), symbol.Address, result, 0, length);
      return result;
    }
  }
}
