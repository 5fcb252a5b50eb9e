/*
 * Converts enum values of type T to their names and back through Enum.Parse, both typed and
 * through the untyped ValueSerializer overrides.
 */
using System;
using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Dooku2
{
  public class EnumSerializer<T> : ValueSerializer, IStringSerializer<T>
  {
    public T FromString(string text)
    {
      // Unknown or differently cased names throw.
      return (T) Enum.Parse(typeof (T), text);
    }

    public string ToString(T instance)
    {
      return instance.ToString();
    }

    public override object Deserialize(string text)
    {
      return FromString(text);
    }

    public override string Serialize(object value)
    {
      return ToString((T)value);
    }
  }
}
