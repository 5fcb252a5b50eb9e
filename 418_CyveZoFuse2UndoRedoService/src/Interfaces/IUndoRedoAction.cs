using System.Threading.Tasks;

namespace CyveZo.Fuse2.UndoRedoService.Interfaces
{
    /// <summary>
    /// One step the user can take back and do again.
    /// </summary>
    public interface IUndoRedoAction
    {
        Task Undo();

        Task Redo();
    }
}
