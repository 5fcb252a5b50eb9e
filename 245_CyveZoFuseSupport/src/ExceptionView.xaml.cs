/*
 * Displays a DFuseException in a window. Assigning the Exception property stores the exception and
 * immediately fills the message label and the details text box, which gets the text that
 * ExceptionEmailFormat produces. When the window loads, it is aligned top-left and its icon frame
 * is loaded from the relative path error.ico.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.Support
{
	/// <summary>
	/// ExceptionView.xaml 的互動邏輯
	/// </summary>
	public partial class ExceptionView : Window
	{
		private DFuseException exception;

		/// <summary>
		/// 設定例外
		/// </summary>
		public DFuseException Exception
		{
			set
			{
				// The value must not be null, because OnExceptionUpdate reads its Message right
				// away.
				exception = value;
				OnExceptionUpdate();
			}
		}

		/// <summary>
		/// 初始化一個<see cref="ExceptionView"/>類別的新執行個體。
		/// </summary>
		public ExceptionView()
		{
			InitializeComponent();
			Loaded += OnLoad;
		}

		private void OnLoad(object sender, RoutedEventArgs e)
		{
			UpdateWindowDetails(sender, e);
		}

		/// <summary>
		/// 例外內容更新
		/// </summary>
		private void OnExceptionUpdate()
		{
			MessageText.Content = exception.Message;
			var exceptionEmailFormat = new ExceptionEmailFormat();
			// The details box is rebuilt from the whole exception on every assignment, so it
			// replaces any earlier text.
			tbDetails.Text = exceptionEmailFormat.Format(exception);
		}

		/// <summary>
		/// 關閉視窗
		/// </summary>
		/// <param name="sender">事件發送者。</param>
		/// <param name="args">包含事件資料。</param>
		private void CloseWindow(object sender, RoutedEventArgs args)
		{
			Close();
		}

		/// <summary>
		/// 更新視窗詳細資料
		/// </summary>
		/// <param name="sender">事件發送者。</param>
		/// <param name="args">包含事件資料。</param>
		private void UpdateWindowDetails(object sender, RoutedEventArgs args)
		{
			HorizontalAlignment = HorizontalAlignment.Left;
			VerticalAlignment = VerticalAlignment.Top;
			IconFrame.Source = BitmapFrame.Create(new Uri("error.ico", UriKind.Relative));
		}
	}
}
