/*
 * Contract for a drawing surface that can undo, reset and switch tool, extended with an ear side.
 */
using System.Windows.Ink;

namespace CyveZo.Fuse2.Counseling.Models
{
    internal interface IDrawingCanvas
    {
        void Undo();

        void Reset();

        void ChangeToolType();
    }

    internal interface IDrawingCanvasExtended : IDrawingCanvas
    {
        global::CyveZo.XPlatform.Common.EarSide Side { get; set; }

    }
}
