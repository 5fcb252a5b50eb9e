/*
 * Holds a list of strings, adding no behavior beyond List<string>.
 */
using System.Collections.Generic;


namespace CyveZo.Fuse.Library.UndoRedo
{
    public class History : List<string>
    {
    }
}
