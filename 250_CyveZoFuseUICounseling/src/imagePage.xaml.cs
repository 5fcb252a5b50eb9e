using System;

using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.UI.Counseling
{
  /// <summary>
  /// Interaction logic for ImagePage.xaml
  /// </summary>
  public partial class ImagePage : Page
  {
    #region Data Members

    private CustomControls.DrawingCanvas _DrawCanvas;
    private EventHandler _ToolTypeChangedHandler;
    private AssetPresenter _OldPresenter;
    #endregion

    #region Constructor

    public ImagePage()
    {
      InitializeComponent();
      _DrawCanvas = null;
      _ToolTypeChangedHandler = drawCanvasToolTypeChanged;
      _OldPresenter = null;

      Loaded += ImagePageLoaded;
      DataContextChanged += ImagePageDataContextChanged;
    }
    #endregion

    #region Private Methods

    private void SetCanvasCursor()
    {
      switch(_DrawCanvas.ToolType)
      {
        case CustomControls.ToolType.Ellipse:
          _DrawCanvas.Cursor = Cursors.Cross;
          break;
        case CustomControls.ToolType.None:
          _DrawCanvas.Cursor = Cursors.Arrow;
          break;
        case CustomControls.ToolType.Pen:
          _DrawCanvas.Cursor = Cursors.Pen;
          break;

      }
    }

    private void CrossFade()
    {
#if !SLIDE_IMAGE_WITH_FADE
      Duration duration = new Duration(TimeSpan.FromMilliseconds(250));
      System.Windows.Media.Animation.DoubleAnimation animation = new System.Windows.Media.Animation.DoubleAnimation(0.0, 1.0, duration);
      System.Windows.Media.Animation.Storyboard storyboard = new System.Windows.Media.Animation.Storyboard();
      storyboard.Children.Add(animation);
      System.Windows.Media.Animation.Storyboard.SetTargetProperty(animation, new PropertyPath(System.Windows.Shapes.Rectangle.OpacityProperty));
      storyboard.Begin(imageFrame);

      System.Windows.Media.ImageBrush brush = imageBackground.Fill as System.Windows.Media.ImageBrush;
      if(brush != null)
      {
        System.Windows.Media.Animation.DoubleAnimation animation2 =
            new System.Windows.Media.Animation.DoubleAnimation(1.0, 0.0,
                new Duration(TimeSpan.FromMilliseconds(250)));
        brush.BeginAnimation(System.Windows.Media.ImageBrush.OpacityProperty, animation2);
      }
#endif
    }
    #endregion

    #region Event Handlers

    private void ImagePageLoaded(object sender, RoutedEventArgs e)
    {
      CrossFade();
    }
    private void ImagePageDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      AssetPresenter presenter = e.NewValue as AssetPresenter;

      if(presenter != null)
      {
        Color oldLineColor = Colors.Transparent;
        CustomControls.ToolType oldToolType = CustomControls.ToolType.None;

        if(_DrawCanvas != null)
        {
          oldLineColor = _DrawCanvas.LineColor;
          oldToolType = _DrawCanvas.ToolType;

          _DrawCanvas.ToolTypeChanged -= _ToolTypeChangedHandler;
          imageGrid.Children.Remove(_DrawCanvas);

        }

        _DrawCanvas = presenter.DrawingCanvas;

        if(_DrawCanvas != null)
        {
          _DrawCanvas.Background = Brushes.Transparent;
          _DrawCanvas.LineThickness = 1.5;
          _DrawCanvas.ForceCursor = true;
          _DrawCanvas.ToolType = CustomControls.ToolType.None;

          System.Windows.Data.Binding b = new System.Windows.Data.Binding();
          b.Path = new PropertyPath("CanDrawOn");
          _DrawCanvas.SetBinding(CustomControls.DrawingCanvas.IsEnabledProperty, b);

          b = new System.Windows.Data.Binding();
          b.ElementName = "imageFrame";
          b.Path = new PropertyPath("ActualWidth");
          _DrawCanvas.SetBinding(FrameworkElement.MaxWidthProperty, b);

          b = new System.Windows.Data.Binding();
          b.ElementName = "imageFrame";
          b.Path = new PropertyPath("ActualHeight");
          _DrawCanvas.SetBinding(FrameworkElement.MaxHeightProperty, b);

          if(oldLineColor != Colors.Transparent)
          {
            _DrawCanvas.LineColor = oldLineColor;
          }

          if(oldToolType != CustomControls.ToolType.None)
          {
            _DrawCanvas.ToolType = oldToolType;
          }

          SetCanvasCursor();
          _DrawCanvas.ToolTypeChanged += _ToolTypeChangedHandler;

          imageGrid.Children.Add(_DrawCanvas);
        }

        if(_OldPresenter != null)
        {
          if(System.IO.File.Exists(_OldPresenter.ImagePath))
          {
            try
            {
              BitmapImage bi = new BitmapImage();
              bi.BeginInit();
              bi.UriSource = new Uri(_OldPresenter.ImagePath, UriKind.RelativeOrAbsolute);
              bi.EndInit();
              backgroundBrush.ImageSource = bi;
            }
            catch(Exception eintmissing)
            {
              ExceptionHandler.HandleException(eintmissing);
            }
          }
        }

        CrossFade();

        _OldPresenter = presenter;
      }
    }

    private void drawCanvasToolTypeChanged(object sender, EventArgs e)
    {
      SetCanvasCursor();
    }
    #endregion
  }
}
