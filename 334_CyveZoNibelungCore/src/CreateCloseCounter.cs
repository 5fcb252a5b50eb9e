/*
 * Holds a named pair of Create and Close counts that only this assembly can change or Clear back
 * to zero; ToString formats them as, for example, "name: Create: 3, Close: 2".
 */
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Nibelung.Core
{
    public class CreateCloseCounter
    {
        private readonly string _name;

        internal CreateCloseCounter(string name)
        {
            _name = name;
        }

        public int Create { get; internal set; }
        public int Close { get; internal set; }

        internal void Clear()
        {
            Create = 0;
            Close = 0;
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return string.Format("{0}: Create: {1}, Close: {2}", _name, Create, Close);
        }
    }
}
