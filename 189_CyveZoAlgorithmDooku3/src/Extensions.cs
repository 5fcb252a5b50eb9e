/*
 * Lets collection initializers add (string, int) tuples to Dictionary<string, int>.
 */
using System.Collections.Generic;

namespace CyveZo.Algorithm.Dooku3
{
    public static class Extensions
    {
        public static void Add(this Dictionary<string, int> dict, (string, int) pair)
        {
            dict.Add(pair.Item1, pair.Item2);
        }
    }
}
