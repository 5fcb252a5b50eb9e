namespace CyveZo.Fuse2.Pediatrics.ViewModels;

public abstract partial class RECDREUGBaseViewModel
{
    /// <summary>
    /// String IDs of the RECD and REUG pages' headings (the measurements page's own), registered by AddStrings in Initialize.
    /// </summary>
    public static class RunTimeStringIDs
    {
        public static readonly string RECD = "10131";
        public static readonly string REUG = "6093";
    }
}
