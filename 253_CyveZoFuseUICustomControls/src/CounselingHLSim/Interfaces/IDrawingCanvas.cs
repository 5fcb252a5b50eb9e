/*
 * Disposable drawing surface tied to one ear side, with undo, reset and tool switching.
 */
namespace CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Interfaces
{
    using CyveZo.Fuse.Common;

    public interface IDrawingCanvas : System.IDisposable
    {
        EarSide Side { get; set; }
        void Undo();
        void Reset();
        void ChangeToolType();
    }
}
