using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    /// <summary>
    /// The canvas the counseling screens draw on: an ink canvas whose tool type sets what a
    /// stroke does (none draws nothing, the eraser removes whole strokes, the others draw). Undo takes back the last
    /// stroke, ClearAll every stroke.
    /// </summary>
    public class DrawingCanvas : InkCanvas
    {
        public static readonly DependencyProperty ToolTypeProperty =
            DependencyProperty.Register(nameof(ToolType), typeof(ToolType), typeof(DrawingCanvas),
                new PropertyMetadata(ToolType.Pen, (d, e) => ((DrawingCanvas)d).EditingMode = (ToolType)e.NewValue switch
                {
                    ToolType.None => InkCanvasEditingMode.None,
                    ToolType.Eraser => InkCanvasEditingMode.EraseByStroke,
                    _ => InkCanvasEditingMode.Ink
                }));

        public ToolType ToolType
        {
            get => (ToolType)GetValue(ToolTypeProperty);
            set => SetValue(ToolTypeProperty, value);
        }

        public void Undo()
        {
            if (Strokes.Count > 0)
            {
                Strokes.RemoveAt(Strokes.Count - 1);
            }
        }

        public void ClearAll()
        {
            Strokes.Clear();
        }
    }
}
