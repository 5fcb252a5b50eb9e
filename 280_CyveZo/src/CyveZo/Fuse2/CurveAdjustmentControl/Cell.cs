/*
 * Turns mouse input on a templated control into command calls: a press, or a move with the left
 * button held, runs Command. Its CanExecute result drives IsEnabled, and the CellContent value is
 * shown through the template's content presenter. RoutedCommands receive a CellCommandParameter
 * that carries the cell and the mouse event args, routed to CommandTarget. Any other command gets
 * CommandParameter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace CyveZo.Fuse2.CurveAdjustmentControl;

/// <summary>
/// Execute parameter for RoutedCommands: the invoking cell plus MouseButtonEventArgs from a press
/// or MouseEventArgs from a drag.
/// </summary>
public class CellCommandParameter
{
	public Cell InvokerCell { get; set; }
	public object EventArgs { get; set; }
}

[TemplatePart(Name = "PART_CellContent", Type = typeof(ContentPresenter))]
public class Cell : Control, ICommandSource
{
	public static readonly DependencyProperty CommandProperty =
		DependencyProperty.Register("Command", typeof(ICommand), typeof(Cell), new PropertyMetadata(OnCommandChanged));
	public static readonly DependencyProperty CommandParameterProperty =
		DependencyProperty.Register("CommandParameter", typeof(object), typeof(Cell));
	public static readonly DependencyProperty CommandTargetProperty =
		DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(Cell));
	public static readonly DependencyProperty CellContentProperty =
		DependencyProperty.Register("CellContent", typeof(object), typeof(Cell), new PropertyMetadata(string.Empty));

	/// <summary>
	/// Kept so that this same delegate can be unsubscribed from the previous command when Command
	/// is replaced.
	/// </summary>
	private EventHandler canExecuteChangedHandler;

	/// <summary>
	/// Moves the CanExecuteChanged subscription from the old command to the new one, then
	/// re-evaluates IsEnabled at once. If Command is cleared, IsEnabled keeps its last value.
	/// </summary>
	private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		var cell = (Cell)d;
		var oldCommand = e.OldValue as ICommand;
		if (oldCommand != null && cell.canExecuteChangedHandler != null)
			oldCommand.CanExecuteChanged -= cell.canExecuteChangedHandler;
		var newCommand = e.NewValue as ICommand;
		if (newCommand != null)
		{
			cell.canExecuteChangedHandler = cell.CanExecuteChanged;
			newCommand.CanExecuteChanged += cell.canExecuteChangedHandler;
		}
		cell.CanExecuteChanged(cell, EventArgs.Empty);
	}

	public ICommand Command
	{
		get { return (ICommand)GetValue(CommandProperty); }
		set { SetValue(CommandProperty, value); }
	}

	public object CommandParameter
	{
		get { return GetValue(CommandParameterProperty); }
		set { SetValue(CommandParameterProperty, value); }
	}

	public IInputElement CommandTarget
	{
		get { return (IInputElement)GetValue(CommandTargetProperty); }
		set { SetValue(CommandTargetProperty, value); }
	}

	public object CellContent
	{
		get { return GetValue(CellContentProperty); }
		set { SetValue(CellContentProperty, value); }
	}

	static Cell()
	{
		FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Cell), new FrameworkPropertyMetadata(typeof(Cell)));
	}

	/// <summary>
	/// Defaults make a RoutedCommand route from this cell, and a plain command receive the cell
	/// itself as its parameter.
	/// </summary>
	public Cell()
	{
		CommandTarget = this;
		CommandParameter = this;
	}

	public override void OnApplyTemplate()
	{
		BindContent("PART_CellContent");
	}

	protected override void OnMouseDown(MouseButtonEventArgs e)
	{
		base.OnMouseDown(e);
		ExecuteCommand(e);
	}
	/// <summary>
	/// Dragging with the left button held fires the command on every mouse move, not just once per
	/// press.
	/// </summary>
	protected override void OnMouseMove(MouseEventArgs e)
	{
		base.OnMouseMove(e);
		if (e.LeftButton == MouseButtonState.Pressed)
		{
			ExecuteCommand(e);
		}
	}

	/// <summary>
	/// CanExecute is checked with CommandParameter, not with the CellCommandParameter that Execute
	/// later receives.
	/// </summary>
	private void CanExecuteChanged(object sender, EventArgs e)
	{
		if (Command != null)
		{
			var routedCommand = Command as RoutedCommand;
			if (routedCommand != null)
				IsEnabled = routedCommand.CanExecute(CommandParameter, CommandTarget);
			else
				IsEnabled = Command.CanExecute(CommandParameter);
		}
	}

	private void ExecuteCommand(object e)
	{
		if (Command != null)
		{
			var routedCommand = Command as RoutedCommand;
			if (routedCommand != null)
			{
				var param = new CellCommandParameter{ InvokerCell = this, EventArgs = e };
				routedCommand.Execute(param, CommandTarget);
			}
			else
				Command.Execute(CommandParameter);
		}
	}

	/// <summary>
	/// Without a PART_CellContent presenter in the template, CellContent is simply not shown.
	/// </summary>
	private void BindContent(string partName)
	{
		var cp = GetTemplateChild(partName) as ContentPresenter;
		if (cp != null)
		{
			var binding = new Binding("CellContent");
			binding.Source = this;
			cp.SetBinding(ContentPresenter.ContentProperty, binding);
		}
	}
}
