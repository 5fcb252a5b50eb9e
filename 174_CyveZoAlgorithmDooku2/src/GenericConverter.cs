/*
 * Parses strings into convertible types with Convert.ChangeType; the overload without a provider
 * formats by the current culture.
 */
using System;

namespace CyveZo.Algorithm.Dooku2
{
  public class GenericConverter
  {
    public static T Parse<T>(string sourceValue) where T : IConvertible
    {
      return (T)Convert.ChangeType(sourceValue, typeof(T));
    }

    public static T Parse<T>(string sourceValue, IFormatProvider provider) where T : IConvertible
    {
      return (T)Convert.ChangeType(sourceValue, typeof(T), provider);
    }
  }
}
