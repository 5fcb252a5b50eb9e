/*
 * Finds a file by expanding relative directory patterns component by component, starting from the
 * current directory.
 */
using System.Collections.Generic;
using System.IO;
using CyveZo.Ratatosk;

namespace CyveZo.OperatingSystem.Dooku3.Controls.Diagnostic {
    public class GlobSearch {
        private static string[] ExpandDirs(string startDir, string[] subDir) {
            var dir = subDir[0];
            var remainingSubDirs = subDir.GetRange(1);
            if (dir == "..") {
                var parentDir = Path.Combine(startDir, dir);
                return remainingSubDirs.Length > 0 ? ExpandDirs(parentDir, remainingSubDirs) : new[] { parentDir };
            }
            var dirs = Directory.GetDirectories(startDir, dir);
            var result = new List<string>();
            foreach (var d in dirs) {
                if (remainingSubDirs.Length > 0) {
                    result.AddRange(ExpandDirs(d, remainingSubDirs));
                } else {
                    result.Add(d);
                }
            }
            return result.ToArray();
        }

        internal static string FindFile(string[] searchDirs, string firmwareFile) {
            foreach (var searchDir in searchDirs) {
                // Returns the first matching file in search-dir order, then in directory order; an
                // empty string means nothing was found.
                var subDirs = searchDir.Split(Path.DirectorySeparatorChar);
                var expandedDirs = ExpandDirs(".", subDirs);
                foreach (var dir in expandedDirs) {
                    var files = Directory.GetFiles(dir, firmwareFile);
                    if (files.Length > 0) {
                        return files[0];
                    }
                }
            }
            return "";
        }
    }
}
