namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>The progress of one module of the DFS initialization: percent done and seconds taken.</summary>
    public class ProgressModuleState
    {
        public int TimeSecond;
        public int Progress;
    }
}
