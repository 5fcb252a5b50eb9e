/*
 * Controls a pair of drawing canvases, one per ear, and shows only the current Side's canvas. Undo
 * and Reset act on the visible canvas. ChangeToolType flips both canvases together between pen and
 * ellipse and refreshes their cursors, so each cursor matches its tool.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Interfaces;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Services
{
    public class DrawingCanvasService : IDrawingCanvas, System.IDisposable
    {
        public EarSide Side
        {
            get { return _Side; }
            set { ChangeSide(value); }
        }
        private EarSide _Side;
        private Dictionary<EarSide, DrawingCanvas> _DrawingCanvases = new Dictionary<EarSide, DrawingCanvas>();

        /// <summary>
        /// Both canvases are required. Assigning Side goes through ChangeSide, so passing NO_EARS
        /// or BOTH_EARS leaves _Side at its default and changes no visibility. Cursors are then set
        /// from each canvas's current tool.
        /// </summary>
        public DrawingCanvasService(DrawingCanvas leftCanvas, DrawingCanvas rightCanvas, EarSide side = EarSide.RIGHT_EAR)
        {
            if (rightCanvas == null || leftCanvas == null)
                throw new System.ArgumentNullException("Canvas cannot be null");

            _DrawingCanvases.Add(EarSide.RIGHT_EAR, rightCanvas);
            _DrawingCanvases.Add(EarSide.LEFT_EAR, leftCanvas);
            Side = side;
            SetCanvasCursor(EarSide.LEFT_EAR);
            SetCanvasCursor(EarSide.RIGHT_EAR);
        }

        public void Undo()
        {
            _DrawingCanvases[_Side].Undo();
        }

        public void Reset()
        {
            _DrawingCanvases[_Side].ClearAll();
        }

        public void ChangeToolType()
        {
            ChangeToolType(EarSide.RIGHT_EAR);
            ChangeToolType(EarSide.LEFT_EAR);
        }

        /// <summary>
        /// Ellipse becomes Pen, and any other tool, including Pen, becomes Ellipse.
        /// </summary>
        private void ChangeToolType(EarSide side)
        {
            if (_DrawingCanvases[side] != null)
            {
                if (_DrawingCanvases[side].ToolType == ToolType.Ellipse)
                    _DrawingCanvases[side].ToolType = ToolType.Pen;
                else
                    _DrawingCanvases[side].ToolType = ToolType.Ellipse;

                SetCanvasCursor(side);
            }
        }

        /// <summary>
        /// NO_EARS and BOTH_EARS are ignored. Otherwise the chosen canvas is shown and the other is
        /// set to Hidden rather than Collapsed, so it keeps its layout space.
        /// </summary>
        private void ChangeSide(EarSide side)
        {
            if (side == EarSide.BOTH_EARS || side == EarSide.NO_EARS)
                return;

            _Side = side;
            _DrawingCanvases[Side].Visibility = Visibility.Visible;
            _DrawingCanvases[(_Side == EarSide.LEFT_EAR ? EarSide.RIGHT_EAR : EarSide.LEFT_EAR)].Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The Pen tool gets the pen cursor, Ellipse gets a cross, and anything else gets the
        /// arrow.
        /// </summary>
        private void SetCanvasCursor(EarSide side)
        {
            if (_DrawingCanvases[side] == null)
                return;

            switch (_DrawingCanvases[side].ToolType)
            {
                case ToolType.Pen:
                    _DrawingCanvases[side].Cursor = Cursors.Pen;
                    break;
                case ToolType.Ellipse:
                    _DrawingCanvases[side].Cursor = Cursors.Cross;
                    break;
                default:
                    _DrawingCanvases[side].Cursor = Cursors.Arrow;
                    break;
            }
        }

        /// <summary>
        /// Clears the drawings on both canvases before dropping the references.
        /// </summary>
        public void Dispose()
        {
            foreach (DrawingCanvas drawingCanvas in _DrawingCanvases.Values)
                drawingCanvas.ClearAll();

            _DrawingCanvases.Clear();
            _DrawingCanvases = null;
        }
    }
}
