namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// The MATLAB script writer of the DFS modelling log; one shared instance serves all callers.
    /// </summary>
    public class DfsModellerScriptWriter : MatlabScriptWriter
    {
        private static readonly DfsModellerScriptWriter Singleton = new DfsModellerScriptWriter();

        public static DfsModellerScriptWriter GetInstance
        {
            get { return Singleton; }
        }
    }
}
