/*
 * Adds a StringBuilder extension that fills a composite format string and appends it as one line.
 */
using System.Runtime.CompilerServices;
using System.Text;

namespace CyveZo.Nibelung.Core
{
    internal static class StringBuilderExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AppendFormatLine(this StringBuilder sb, string format, params object[] args)
        {
            // string.Format throws FormatException when a placeholder index exceeds args.
            sb.AppendLine(string.Format(format, args));
        }
    }
}
