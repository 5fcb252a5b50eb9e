using Prism.Commands;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse2.Theming.ViewModels;
using CyveZo.Fuse2.Theming.ViewModels.Support;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CyveZo.Fuse2.Theming.Views
{
	/// <summary>
	/// Interaction logic for ColorQuickPickerPopupView.xaml
	/// </summary>
	public partial class ColorQuickPickerPopupView : Popup, System.Windows.Markup.IComponentConnector
	{
		public ColorQuickPickerPopupView() : this(null)
		{

		}

		public ColorQuickPickerPopupView(ColorQuickPickerViewModel viewModel)
		{
			if (viewModel is not null)
			{
				viewModel.ColorSelectionSelectedCommand = new DelegateCommand<StringResourceViewModel>(ColorSelectionSelected);
				this.DataContext = viewModel;
			}


			InitializeComponent();


		}

		protected override void OnOpened(EventArgs e)
		{
			base.OnOpened(e);

			if (DataContext is ColorQuickPickerViewModel colorQuickPickerViewModel)
				colorQuickPickerViewModel.Initialize();
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			if (DataContext is ColorQuickPickerViewModel colorQuickPickerViewModel)
				colorQuickPickerViewModel.Dispose();
		}

		private void ColorSelectionSelected(StringResourceViewModel viewModel)
		{
			SelectedStringResourceViewModel = viewModel;
			IsOpen = false;
		}

		#region Properties

		public StringResourceViewModel SelectedStringResourceViewModel { get; private set; }

		#endregion

		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "8.0.25.0")]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			System.Uri resourceLocater = new System.Uri("/CyveZo.Fuse2.Theming;V2.3.334.43;component/views/colorquickpickerpopupview.xaml" +
					"", System.UriKind.Relative);

			#line 1 "..\..\..\Views\ColorQuickPickerPopupView.xaml"
			System.Windows.Application.LoadComponent(this, resourceLocater);

			#line default
			#line hidden
		}

		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "8.0.25.0"), global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		[SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			this._contentLoaded = true;
		}

		private bool _contentLoaded;
	}
}
