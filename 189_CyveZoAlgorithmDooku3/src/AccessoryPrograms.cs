namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// The data-logged streaming use per program (DataLoggingTotalStreamingPerProgram), beside the
    /// streaming use per accessory.
    /// </summary>
    public class AccessoryPrograms
    {
    }
}
