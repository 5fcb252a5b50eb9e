namespace CyveZo.Fuse3.StandAlone;

public partial class ProcessInvoker
{
    /// <summary>
    /// The previous fitting program is started with no arguments: nothing of the chosen patient
    /// or session reaches it.
    /// </summary>
    private IEnumerable<ProcessArgument> GetLegacyProcessArguments()
    {
        return new List<ProcessArgument>();
    }
}
