using System.Collections.Generic;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Class used for displaying list of programs
    /// </summary>
    public class PrintPrograms : List<PrintProgram>
    {

    }
}
