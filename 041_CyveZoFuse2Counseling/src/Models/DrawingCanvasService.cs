/*
 * Wraps a DrawingCanvas for one ear side, exposing undo, clear-all and a pen/eraser toggle, and
 * keeps the canvas cursor in step with the active tool. The cursor is set at construction and
 * after every toggle. Dispose clears the strokes and drops the canvas reference, after which Undo
 * and Reset do nothing.
 */
namespace CyveZo.Fuse2.Counseling.Models
{
    using CyveZo.Fuse2.Controls.Extended.WPF;
    using CyveZo.XPlatform.Common;
    using System.Windows.Input;

    internal class DrawingCanvasService : IDrawingCanvasExtended
    {
        private DrawingCanvas _DrawingCanvas;
        private EarSide _Side;
        public EarSide Side
        {
            get
            {
                return _Side;
            }
            set
            {
                _Side = value;
            }
        }
        public DrawingCanvasService(DrawingCanvas canvas, EarSide side)
        {
            _DrawingCanvas = canvas;
            this.Side = side;
            this.SetCanvasCursor();
        }

        public void Undo()
        {
            _DrawingCanvas?.Undo();
        }

        public void Reset()
        {
            _DrawingCanvas?.ClearAll();
        }

        public void ChangeToolType()
        {
            // Only Eraser switches back to Pen. Any other tool, including one that is neither Pen
            // nor Eraser, switches to Eraser.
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

            // Pen shows the pen cursor, Eraser a cross, and any other tool the arrow.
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
