using System.Diagnostics;

namespace CyveZo.Fuse3.Native.Extensions
{
    public static class ProcessNameExtensions
    {
        /// <summary>
        /// Whether a process of that name (without ".exe") runs on this machine.
        /// </summary>
        public static bool IsProcessExist(this string processName)
        {
            if (string.IsNullOrWhiteSpace(processName))
            {
                return false;
            }

            var processes = Process.GetProcessesByName(processName);
            foreach (var process in processes)
            {
                process.Dispose();
            }

            return processes.Length > 0;
        }
    }
}
