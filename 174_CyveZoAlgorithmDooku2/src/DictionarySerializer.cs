/*
 * Turns a string-keyed dictionary into text of the form {key:value;key:value} and back, converting
 * each value to T with Convert.ChangeType. The ValueSerializer overrides just forward to the typed
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Dooku2
{
  public class DictionarySerializer<T> : ValueSerializer, IStringSerializer<Dictionary<string, T>>
  {
    public Dictionary<string, T> FromString(string text)
    {
      // Braces become spaces, entries split on ';' and each entry on ':'. Pieces without exactly
      // two parts, such as empty entries or values containing ':', are dropped. Example: "{a:1;
      // b:2}" with int gives a=1, b=2. A repeated key throws from ToDictionary.
      return text.Replace('{', ' ').Replace('}', ' ').Split(new[]
                                            {
                                              ';'
                                            }).Select(s => s.Trim().Split(new[]
                                                                           {
                                                                             ':'
                                                                           })).Where(
                                                                             parts => parts.Length == 2).ToDictionary(
                                                                               parts => parts[0].Trim(),
                                                                               parts =>
                                                                               (T) Convert.ChangeType(parts[1].Trim(),
                                                                                                      typeof (T)));
    }


    public string ToString(Dictionary<string, T> instance)
    {
      // Each entry is written with a trailing ';', which TrimEnd strips after the last one, and an
      // empty dictionary gives "{}".
      string output = instance.Keys.Aggregate(string.Empty, (current, key) => current + (key.Trim() + ":" + instance[key].ToString().Trim() + ";"));

      return "{" + output.TrimEnd(';') + "}";
    }

    public override object Deserialize(string text)
    {
      return FromString(text);
    }

    public override string Serialize(object value)
    {
      return ToString((Dictionary<string, T>)value);
    }
  }
}
