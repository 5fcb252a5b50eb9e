/*
 * Drives a draggable popup dialog. Its view model, when given, becomes the data context, is
 * initialized when the popup opens and is disposed when it closes. Dragging works by forwarding
 * left-button presses on an element tagged PART_TitleBar to DragThumb, whose drag deltas move the
 * popup's offsets.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using CyveZo.Fuse2.Sandbox.ViewModels.Dialogs;

#nullable enable

namespace CyveZo.Fuse2.Sandbox.Views.Dialogs
{
  public partial class PopupView
  {
    public const string TITLE_BAR = "PART_TitleBar";

    public PopupView() : this(null)
    {
    }

    public PopupView(DialogViewModel? viewModel)
    {
      if (viewModel != null)
      {
        DataContext = viewModel;
      }

      InitializeComponent();
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      base.OnMouseLeftButtonDown(e);

      FrameworkElement? receivingElement = e.Device.Target as FrameworkElement;
      if (receivingElement != null && receivingElement.Tag != null)
      {
        // Tag is compared by value, so any element whose Tag is the string PART_TitleBar acts as a
        // grip; presses elsewhere are left alone.
        if (receivingElement.Tag.Equals(TITLE_BAR))
        {
          DragThumb.RaiseEvent(e);
        }
      }
    }

    protected override void OnOpened(EventArgs e)
    {
      base.OnOpened(e);

      DialogViewModel? viewModel = DataContext as DialogViewModel;
      if (viewModel != null)
      {
        viewModel.Initialize();
      }
    }

    protected override void OnClosed(EventArgs e)
    {
      base.OnClosed(e);

      DialogViewModel? viewModel = DataContext as DialogViewModel;
      if (viewModel != null)
      {
        viewModel.Dispose();
      }
    }

    private void DragThumb_DragDelta(object sender, DragDeltaEventArgs e)
    {
      // Offsets accumulate: a drag of 10 px right and 4 px up adds 10 to HorizontalOffset and -4
      // to VerticalOffset.
      HorizontalOffset += e.HorizontalChange;
      VerticalOffset += e.VerticalChange;
    }
  }
}
