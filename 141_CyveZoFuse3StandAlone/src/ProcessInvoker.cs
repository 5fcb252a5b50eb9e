/*
 * Launches one of two fitting executables with Shell Execute: a legacy one, found two folders
 * above the configured legacy data path, or the main one, found next to the running assembly. The
 * constructor works out both paths and process names from configuration. CanStartProcess checks
 * that neither program is running. StartProcess picks the target from FittingProcessInfo.IsLegacy
 * and builds a command line, which has arguments only for the main program.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using CyveZo.Fuse3.Configuration.Interfaces;

namespace CyveZo.Fuse3.StandAlone;

public partial class ProcessInvoker
    : IProcessInvoker
{
    private string _LegacyProcessFile;
    private string _LegacyProcessName;
    private string _MainProcessFile;
    private string _MainProcessName;

    public string LegacyProcessName { get => _LegacyProcessName; }
    public string MainProcessName { get => _MainProcessName; }

    /// <summary>
    /// With a null configMan every field stays null, and the later calls then work with null names
    /// and paths.
    /// </summary>
    public ProcessInvoker(IConfigMan configMan)
    {
        if (configMan != null)
        {
            var legacyXmlFile = configMan.GetApplicationPreference("PreviousSWDataFilesPath");
            // Two directory steps up. For example, "C:\A\B\data.xml" gives "C:\A\B" and then
            // "C:\A", so the legacy exe becomes "C:\A\<name>.exe".
            var legacyExePath = Path.GetDirectoryName(Path.GetDirectoryName(legacyXmlFile));

            _LegacyProcessName = configMan.GetApplicationPreference("PreviousProcessName");
            _LegacyProcessFile = Path.Combine(legacyExePath, _LegacyProcessName + ".exe");

            _MainProcessName = configMan.GetApplicationPreference("ProcessName");
            _MainProcessFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                _MainProcessName + ".exe");
        }
    }

    /// <summary>
    /// Matches process names without ".exe". Returns false if even one instance of either program
    /// is running.
    /// </summary>
    public bool CanStartProcess()
    {
        var legacyProcess = Process.GetProcessesByName(_LegacyProcessName).FirstOrDefault();
        var mainProcess = Process.GetProcessesByName(_MainProcessName).FirstOrDefault();

        return legacyProcess == null && mainProcess == null;
    }

    /// <summary>
    /// The returned task is already completed. It does not wait for the started process to run or
    /// exit.
    /// </summary>
    public Task StartProcess(FittingProcessInfo processInfo)
    {
        if (processInfo == null)
        {
            throw new ArgumentNullException(nameof(processInfo));
        }

        Task result;

        if (processInfo.IsLegacy)
        {
            result = StartProcess(_LegacyProcessFile, GetLegacyProcessArguments());
        }
        else
        {
            result = StartProcess(_MainProcessFile, GetMainProcessArguments(processInfo));
        }

        return result;
    }

    private IEnumerable<ProcessArgument> GetMainProcessArguments(FittingProcessInfo processInfo)
    {
        // Stays empty when no session date is chosen, but the sessiondateticks argument is still
        // added with an empty value.
        var sessionDateTicks = string.Empty;
        if (processInfo.SelectedSessionDate.HasValue)
        {
            sessionDateTicks = processInfo.SelectedSessionDate.Value.Ticks.ToString();
        }

        var processArguments = new List<ProcessArgument>
        {
            new ProcessArgument() { Name = string.Empty, Value = "-" },
            new ProcessArgument() { Name = "PatientID", Value = $"{processInfo.PatientId}" },
            new ProcessArgument() { Name = "Guid", Value = $"{processInfo.PatientGuid}" },
            new ProcessArgument() { Name = string.Empty, Value = "sa" },
            new ProcessArgument() { Name = string.Empty, Value = processInfo.StartInLaunchPad ? "launchpad" : string.Empty },
            new ProcessArgument() { Name = string.Empty, Value = "noSplash" }
        };

        // Substring match over this process's own arguments, so any argument containing "IDebug"
        // passes the flag on to the child.
        if (Environment.GetCommandLineArgs().Any(arg => arg.Contains("IDebug")))
        {
            processArguments.Add(new ProcessArgument() { Name = string.Empty, Value = "IDebug"});
        }

        processArguments.Add(new ProcessArgument() { Name = "sessiondateticks", Value = sessionDateTicks });

        if (processInfo.SessionId.HasValue)
        {
            processArguments.Add(new ProcessArgument() { Name = "SessionID", Value = $"{processInfo.SessionId}" });
        }

        return processArguments;
    }

    private Task StartProcess(string processName, IEnumerable<ProcessArgument> arguments)
    {
        var result = Task.CompletedTask;
        var processStartInfo = new ProcessStartInfo(processName)
        {
            Arguments = GetArgsString(arguments),
            UseShellExecute = true
        };
        // Sets the working directory to the exe's own folder, so the child resolves relative paths
        // from there and not from this process's folder.
        processStartInfo.WorkingDirectory = Path.GetDirectoryName(processName);
        Process.Start(processStartInfo);
        return result;
    }

    /// <summary>
    /// A named item is written as Name=Value, for example PatientID with 42 gives "PatientID=42".
    /// An unnamed item contributes only its value, and an empty value adds nothing.
    /// </summary>
    private string GetArgsString(IEnumerable<ProcessArgument> processArguments)
    {
        var result = new StringBuilder();
        foreach (var arg in processArguments)
        {
            var hasArgumentName = !string.IsNullOrEmpty(arg.Name);
            result.Append($"{arg.Name}{(hasArgumentName ? "=" : string.Empty)}{arg.Value}");
        }

        return result.ToString();
    }
}
