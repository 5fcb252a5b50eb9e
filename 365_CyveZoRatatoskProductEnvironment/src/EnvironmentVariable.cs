/*
 * Wraps one environment id. Key is the id as invariant-culture text, for example 5 becomes "5".
 */
using System.Globalization;

namespace CyveZo.Ratatosk.Product.Environment
{
    public class EnvironmentVariable
    {
        public short EnvironmentId { get; set; }
        public string Key { get { return EnvironmentId.ToString(CultureInfo.InvariantCulture); } }

        public EnvironmentVariable(short id)
        {
            EnvironmentId = id;
        }
    }
}
