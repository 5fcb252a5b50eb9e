namespace DRANOZA.Web.FirmwareUpdate
{
    /// <summary>
    /// Empty class holding the namespace for the Razor imports; it has no behaviour of its own.
    /// </summary>
    public class _Imports
    {
    }
}
