using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Dialogs.WPF;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Theme.WPF;
using CyveZo.Fuse2.UICommon;
using Prism.Commands;
using CyveZo.Fuse2.Theming.Common;
using CyveZo.Fuse2.Theming.ViewModels;
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Fuse2.Theming.Views
{
	/// <summary>
	/// Interaction logic for ColorPickerPopupView.xaml
	/// </summary>

	public partial class ColorPickerPopupView : Popup, System.Windows.Markup.IComponentConnector
	{
		public ColorPickerPopupView() : this(null)
		{ 
		}

		public ColorPickerPopupView(ColorPickerViewModel viewModel)
		{
			if (viewModel is not null)
			{
				viewModel.CompletedCommand = new DelegateCommand<string>(Completed);
				this.DataContext = viewModel;
			}

			InitializeComponent();
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);

			DragThumb.RaiseEvent(e); // allow popup to be dragged from anywhere you click on it.
		}

		protected override void OnOpened(EventArgs e)
		{
			base.OnOpened(e);

			if (DataContext is ColorPickerViewModel colorPickerViewModel)
				colorPickerViewModel.Initialize();
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			if (DataContext is ColorPickerViewModel colorPickerViewModel)
				colorPickerViewModel.Dispose();
		}

		#region Events

		private void DragThumb_DragDelta(object sender, DragDeltaEventArgs e)
		{
			HorizontalOffset += e.HorizontalChange;
			VerticalOffset += e.VerticalChange;
		}

		private void Completed(string hex)
		{
			Hex = hex;
			IsOpen = false;
		}

		#endregion

		#region Properties

		public string Hex { get; private set; }

		#endregion

		#region Add components

		[DebuggerNonUserCode]
		[GeneratedCodeAttribute("PresentationBuildTasks", "8.0.25.0")]
		public void InitializeComponent()
		{

			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			Uri resourceLocator = new Uri("/CyveZo.Fuse2.Theming;V2.3.334.43;component/views/colorpickerpopupview.xaml", UriKind.Relative);

			#line 1 "..\..\..\Views\ColorPickerPopupView.xaml"
			System.Windows.Application.LoadComponent(this, resourceLocator);
			
			#line default
			#line hidden
		}

		[DebuggerNonUserCode]
		[GeneratedCodeAttribute("PresentationBuildTasks", "8.0.25.0"), global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		[SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
				case 1:
				this.DragThumb = ((System.Windows.Controls.Primitives.Thumb)(target));

				#line 22 "..\..\..\Views\ColorPickerPopupView.xaml"
				this.DragThumb.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(this.DragThumb_DragDelta);

				#line default
				#line hidden
				return;
			}
			this._contentLoaded = true;
		}

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		internal System.Windows.Controls.Primitives.Thumb DragThumb;
		
		#line default
		#line hidden
		private bool _contentLoaded;
		#endregion
	}
}
