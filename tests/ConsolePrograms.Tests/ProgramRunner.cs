using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace ConsolePrograms.Tests
{
    /// <summary>
    /// Starts a program of the build (copied beside the tests) as its README command does, and
    /// returns its console output.
    /// </summary>
    internal static class ProgramRunner
    {
        public static string RepositoryRoot
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "CyveZo.sln")))
                    dir = dir.Parent;
                return dir.FullName;
            }
        }

        public static (int ExitCode, string Output) Run(string assemblyFile, string arguments, IDictionary<string, string> environment)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, assemblyFile) + " " + arguments)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            foreach (var pair in environment)
                start.Environment[pair.Key] = pair.Value;

            using var process = Process.Start(start);
            process.StandardInput.Close();
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            if (!process.WaitForExit(120000))
                process.Kill(true);
            error.Wait();
            return (process.ExitCode, output + error.Result);
        }

        public static string TempDirectory()
        {
            var dir = Path.Combine(Path.GetTempPath(), "ConsolePrograms.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
