// Stand-in for the Visual Basic runtime's conversions (Microsoft.VisualBasic.CompilerServices), which
// Debian's Mono does not ship; the inventory tool (054) converts its access checks with it.
namespace Microsoft.VisualBasic.CompilerServices
{
    public sealed class Conversions
    {
        private Conversions()
        {
        }

        /// <summary>
        /// A Boolean as Visual Basic writes it: "True" or "False".
        /// </summary>
        public static string ToString(bool value)
        {
            return value ? "True" : "False";
        }
    }
}
