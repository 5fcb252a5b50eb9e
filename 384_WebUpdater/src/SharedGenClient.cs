/*
 * Declares one native function, GENERATE_STR_ID, imported from SharedGenClient.dll with ANSI
 * marshalling.
 */
namespace WebUpdater
{
    using System.Runtime.InteropServices;

    internal static class SharedGenClient
    {
        [DllImport("SharedGenClient.dll", CharSet=CharSet.Ansi, EntryPoint="GENERATE_STR_ID")]
        public static extern int GENERATE_STR_ID();
    }
}
