/*
 * Serializes List<T> by delegating to ArrayStringSerializer, converting between the list and a T
 * array on each call. The text format is therefore that of plain arrays.
 */
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Dooku2
{
  public class ListSerializer<T> : ValueSerializer, IStringSerializer<List<T>>
  {
    public List<T> FromString(string text)
    {
      // The parsed object is cast to T[], so the element type passed in decides the array
      // produced.
      return ((T[])ArrayStringSerializer.FromString(text, typeof (T))).ToList();
    }

    public string ToString(List<T> instance)
    {
      return ArrayStringSerializer.ToString(instance.ToArray());
    }

    public override object Deserialize(string text)
    {
      return FromString(text);
    }

    public override string Serialize(object value)
    {
      return ToString((List<T>)value);
    }
  }
}
