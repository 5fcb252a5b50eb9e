/*
 * Makes a TextBox behave as an editable grid cell. Gaining focus selects all text and sets the
 * view model's IsEditing, and losing focus clears it. Typed input is filtered by checking the
 * would-be text against InputRegexPattern. Pasted input is not blocked: OnPaste records the prior
 * text and sets a flag, and the TextChanged that follows the paste restores that text.
 */
using CyveZo.Fuse2.CurveAdjustmentControl;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;
using Microsoft.Xaml.Behaviors;

namespace JALLERIX.CurveAdjustmentGrid.Supports;

internal class CellTextBoxBehavior : Behavior<TextBox>
{
	private string _OldText;
	private bool _ShouldRevertToOldText;

	public static readonly DependencyProperty InputRegexPatternProperty =
		DependencyProperty.Register("InputRegexPattern", typeof(string), typeof(CellTextBoxBehavior));

	public static readonly DependencyProperty CellViewModelProperty =
		DependencyProperty.Register("CellViewModel", typeof(ICurveCell), typeof(CellTextBoxBehavior));


	public string InputRegexPattern
	{
		get => (string)GetValue(InputRegexPatternProperty);
		set => SetValue(InputRegexPatternProperty, value);
	}

	public ICurveCell CellViewModel
	{
		get => (ICurveCell)GetValue(CellViewModelProperty);
		set => SetValue(CellViewModelProperty, value);
	}

	protected override void OnAttached()
	{
		base.OnAttached();

		AssociatedObject.GotKeyboardFocus += OnGotKeyboardFocus;
		AssociatedObject.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
		AssociatedObject.IsVisibleChanged += OnVisibilityChanged;
		AssociatedObject.PreviewTextInput += OnPreviewTextInput;
		AssociatedObject.TextChanged += TextChanged;
		AssociatedObject.LostFocus += OnLostFocus;

		DataObject.AddPastingHandler(AssociatedObject, OnPaste);
	}

	protected override void OnDetaching()
	{
		base.OnDetaching();

		AssociatedObject.GotKeyboardFocus -= OnGotKeyboardFocus;
		AssociatedObject.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
		AssociatedObject.IsVisibleChanged -= OnVisibilityChanged;
		AssociatedObject.PreviewTextInput -= OnPreviewTextInput;
		AssociatedObject.TextChanged -= TextChanged;
		AssociatedObject.LostFocus -= OnLostFocus;

		DataObject.RemovePastingHandler(AssociatedObject, OnPaste);
	}

	#region Add capability to focus on a textbox already containing focus
	/// <summary>
	/// Marking the first click handled keeps the TextBox from placing the caret, which would
	/// collapse the SelectAll made when focus arrives.
	/// </summary>
	private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
		if (!AssociatedObject.IsKeyboardFocusWithin)
		{
			AssociatedObject.Focus();
			e.Handled = true;
		}
	}

	/// <summary>
	/// Focus coming from an element inside the TextBox's own visual tree is not treated as entering
	/// the cell, so the selection is left alone.
	/// </summary>
	private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
	{
		if (!(e.OldFocus is Visual oldVisual && AssociatedObject.IsAncestorOf(oldVisual)))
		{
			AssociatedObject.SelectAll();
			if (CellViewModel != null)
				CellViewModel.IsEditing = true;
		}
	}
	#endregion

	private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		if (((bool)e.NewValue) == true)
		{
			AssociatedObject.SelectAll();
			// Queued on the Dispatcher, so keyboard focus is set after the visibility change has
			// been processed.
			this.Dispatcher.BeginInvoke(new Action(() => Keyboard.Focus(AssociatedObject)));
		}
	}

	private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
	{
		e.Handled = !IsValidText(e.Text);
	}

	/// <summary>
	/// _OldText is captured before the paste is applied. Non-text data always triggers a revert.
	/// </summary>
	private void OnPaste(object sender, DataObjectPastingEventArgs e)
	{
		_OldText = AssociatedObject.Text;
		if (!e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
		{
			_ShouldRevertToOldText = true;
			return;
		}

		var txt = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
		_ShouldRevertToOldText = !IsValidText(txt);
	}

	/// <summary>
	/// Returns true when the input is acceptable; a blank pattern accepts anything. Example: text
	/// "12", caret at 2, input "a", pattern ^\d*$ gives "12a", which does not match, so it returns
	/// false and OnPreviewTextInput swallows the keystroke. Null text returns false.
	/// </summary>
	private bool IsValidText(string text)
	{
		var shouldBeHandled = false;

		if (text != null)
		{
			// A non-empty selection is replaced by the input; otherwise the input is inserted at
			// the caret.
			var newText = AssociatedObject.SelectedText.Length > 0
				? AssociatedObject.Text.Remove(AssociatedObject.SelectionStart, AssociatedObject.SelectionLength).Insert(AssociatedObject.SelectionStart, text)
				: AssociatedObject.Text.Insert(AssociatedObject.CaretIndex, text);

			if (string.IsNullOrWhiteSpace(InputRegexPattern)
				|| Regex.IsMatch(newText, InputRegexPattern))
			{
				shouldBeHandled = true;
			}
		}

		return shouldBeHandled;
	}

	private void TextChanged(object sender, TextChangedEventArgs e)
	{
		// Only the first TextChanged after a rejected paste reverts; the flag and saved text are
		// then cleared.
		if (_ShouldRevertToOldText)
		{
			_ShouldRevertToOldText = false;

			if (_OldText != null)
			{
				AssociatedObject.Text = _OldText;
				_OldText = null;
			}
		}
	}

	private void OnLostFocus(object sender, RoutedEventArgs e)
	{
		// Update focus scope
		var focusScope = FocusManager.GetFocusScope(AssociatedObject);
		// Hands logical focus within the scope to the TextBox's parent, so the TextBox does not
		// stay the scope's focused element.
		FocusManager.SetFocusedElement(focusScope, AssociatedObject.Parent as IInputElement);
		if (CellViewModel != null)
			CellViewModel.IsEditing = false;
	}
}
