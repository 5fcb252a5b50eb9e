namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// The DFS setup a recipe names by text: "Enable" or "Disable".
    /// </summary>
    public enum DfsSetupType
    {
        Enable,
        Disable
    }
}
