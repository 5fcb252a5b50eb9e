/*
 * Wraps a DrawingCanvas with undo, clear-all and a pen/eraser toggle, keeping the cursor matched
 * to the tool, with no ear side attached. Unlike the ear-side wrapper, Reset reapplies the cursor
 * after clearing. Dispose clears the canvas and releases it, after which Undo, Reset and cursor
 * updates are skipped.
 */
namespace CyveZo.Fuse2.Counseling.Models
{
    using CyveZo.Fuse2.Controls.Extended.WPF;
    using CyveZo.XPlatform.Common;
    using System.Windows.Input;

    internal class EducationCanvasService : IDrawingCanvas
    {
        private DrawingCanvas _DrawingCanvas;

        public EducationCanvasService(DrawingCanvas canvas)
        {
            _DrawingCanvas = canvas;
            this.SetCanvasCursor();
        }

        public void Undo()
        {
            _DrawingCanvas?.Undo();
        }

        public void Reset()
        {
            _DrawingCanvas?.ClearAll();
            this.SetCanvasCursor();
        }

        public void ChangeToolType()
        {
            // Eraser goes to Pen. Any other tool goes to Eraser.
            if (_DrawingCanvas?.ToolType == ToolType.Eraser)
            {
                _DrawingCanvas.ToolType = ToolType.Pen;
            }
            else
            {
                _DrawingCanvas.ToolType = ToolType.Eraser;
            }

            this.SetCanvasCursor();
        }

        private void SetCanvasCursor()
        {
            if (_DrawingCanvas == null) return;

            // Pen maps to the pen cursor, Eraser to a cross, and anything else to the arrow.
            switch (_DrawingCanvas.ToolType)
            {
                case ToolType.Pen:
                    _DrawingCanvas.Cursor = Cursors.Pen;
                    break;
                case ToolType.Eraser:
                    _DrawingCanvas.Cursor = Cursors.Cross;
                    break;
                default:
                    _DrawingCanvas.Cursor = Cursors.Arrow;
                    break;
            }
        }

        public void Dispose()
        {
            _DrawingCanvas.ClearAll();
            _DrawingCanvas = null;
        }
    }
}
