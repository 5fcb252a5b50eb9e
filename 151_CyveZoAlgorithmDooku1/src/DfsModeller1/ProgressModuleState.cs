namespace CyveZo.Algorithm.Dooku1.DfsModeller1
{
    /// <summary>The progress of one module of the DFS initialization and the time it takes.</summary>
    public class ProgressModuleState
    {
        public int TimeSecond;
        public int Progress;
    }
}
