/*
 * A templated grid cell that acts as a command source: pressing any mouse button on it, or moving
 * over it with the left button held, runs its Command. A RoutedCommand receives a new
 * CellCommandParameter holding the cell and the mouse event args, and is raised on CommandTarget.
 * Any other command receives CommandParameter, which defaults to the cell. Whenever Command is
 * set, the cell moves its CanExecuteChanged subscription from the old command to the new one and
 * mirrors CanExecute into IsEnabled. OnApplyTemplate binds the border and content template parts
 * to CellBackground, CellBorderBrush and CellContent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyveZo.Fuse.UI.GainGridControl
{
    [TemplatePart(Name = "PART_CellBorder", Type = typeof(Border))]
    [TemplatePart(Name = "PART_CellContent", Type = typeof(ContentPresenter))]
    public class Cell : Control, ICommandSource
    {
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register(
                "CommandParameter",
                typeof(object),
                typeof(Cell));

        public static readonly DependencyProperty CommandTargetProperty =
            DependencyProperty.Register(
                "CommandTarget",
                typeof(IInputElement),
                typeof(Cell));

        /// <summary>
        /// Defaults to an empty string, so the content presenter shows nothing until content is
        /// set.
        /// </summary>
        public static readonly DependencyProperty CellContentProperty =
            DependencyProperty.Register(
                "CellContent",
                typeof(object),
                typeof(Cell),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Both brushes default to Transparent and reach the template only through the bindings
        /// made in BindBorder.
        /// </summary>
        public static readonly DependencyProperty CellBackgroundProperty =
            DependencyProperty.Register(
                "CellBackground",
                typeof(System.Windows.Media.Brush),
                typeof(Cell),
                new PropertyMetadata(System.Windows.Media.Brushes.Transparent));

        public static readonly DependencyProperty CellBorderBrushProperty =
            DependencyProperty.Register(
                "CellBorderBrush",
                typeof(System.Windows.Media.Brush),
                typeof(Cell),
                new PropertyMetadata(System.Windows.Media.Brushes.Transparent));

        /// <summary>
        /// CommandChanged runs on every change of this property, including the first assignment
        /// from null, which is what subscribes the cell to CanExecuteChanged.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(
                "Command",
                typeof(ICommand),
                typeof(Cell),
                new PropertyMetadata(null, CommandChanged));

        /// <summary>
        /// Holds the delegate last subscribed by AddCommand; it is assigned even when the new
        /// command is null.
        /// </summary>
        private EventHandler _CanExecuteChangedHandler;

        static Cell()
        {
            // Points the default style key at Cell so the control takes its template from the
            // theme style keyed by this type.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Cell), new FrameworkPropertyMetadata(typeof(Cell)));
        }

        public Cell()
        {
            // These are local values set per instance, so any later binding or assignment replaces
            // them.
            CommandTarget = this;
            CommandParameter = this;
        }

        //
        // Summary:
        //     Gets or sets a user-defined data value to pass to the command when it executes.
        //
        // Returns:
        //     The data to pass to the System.Windows.Input.ICommand.Execute(System.Object)
        //     method of the command. The default value is the cell itself.
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        //
        // Summary:
        //     Gets or sets the element on which to raise the specified command.
        //
        // Returns:
        //     The element on which to raise the command. The default value is the cell itself.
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

        public System.Windows.Media.Brush CellBackground
        {
            get { return (System.Windows.Media.Brush)GetValue(CellBackgroundProperty); }
            set { SetValue(CellBackgroundProperty, value); }
        }

        public System.Windows.Media.Brush CellBorderBrush
        {
            get { return (System.Windows.Media.Brush)GetValue(CellBorderBrushProperty); }
            set { SetValue(CellBorderBrushProperty, value); }
        }

        // ICommandSource Members
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }


        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // The command runs after the base handler, for whichever mouse button was pressed.
            ExecuteCommand(e);
        }

        private void ExecuteCommand(object e)
        {
            if (Command != null)
            {
                // Routed commands also get the event args, so a handler can tell a press from a
                // drag; the CommandParameter property is not used on this path.
                RoutedCommand command = Command as RoutedCommand;
                if (command != null)
                {
                    CellCommandParameter parameter = new CellCommandParameter
                    {
                        InvokerCell = this,
                        EventArgs = e
                    };
                    command.Execute(parameter, CommandTarget);
                }
                else
                {
                    // Non-routed commands get CommandParameter, which is the cell itself unless
                    // reassigned.
                    Command.Execute(CommandParameter);
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Fires on every mouse move event while the left button is held, so dragging across
            // cells runs the command once per move event, possibly many times within one cell.
            if (e.LeftButton.Equals(MouseButtonState.Pressed))
            {
                ExecuteCommand(e);
            }
        }


        private static void CommandChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // d is the object its dependency property has changed, cast our control object that you want to work with
            Cell ex = (Cell)d;
            if (ex != null)
                ex.HookUpCommand((ICommand)e.OldValue, (ICommand)e.NewValue);
        }

        /// <summary>
        /// Unsubscribes from the old command before subscribing to the new one, so the cell stops
        /// listening to a command it no longer holds.
        /// </summary>
        private void HookUpCommand(ICommand oldCommand, ICommand newCommand)
        {
            if (oldCommand != null)
            {
                RemoveCommand(oldCommand);
            }
            AddCommand(newCommand);
        }

        // Removes the event-handler from the old command
        private void RemoveCommand(ICommand oldCommand)
        {
            if (oldCommand != null)
            {
                oldCommand.CanExecuteChanged -= CanExecuteChanged;
            }
        }

        //Adds a new event-handler to the new command
        private void AddCommand(ICommand newCommand)
        {
            _CanExecuteChangedHandler = CanExecuteChanged;

            if (newCommand != null)
            {
                newCommand.CanExecuteChanged += _CanExecuteChangedHandler;
            }
        }

        /// <summary>
        /// Keeps IsEnabled in step with the command; a routed command is queried with
        /// CommandParameter and CommandTarget, not with the CellCommandParameter that Execute
        /// receives.
        /// </summary>
        private void CanExecuteChanged(object sender, EventArgs e)
        {
            if (Command != null)
            {
                RoutedCommand command = Command as RoutedCommand;
                if (command != null)
                {
                    if (command.CanExecute(CommandParameter, CommandTarget))
                    {
                        IsEnabled = true;
                    }
                    else
                    {
                        IsEnabled = false;
                    }
                }
                else
                {
                    if (Command.CanExecute(CommandParameter))
                    {
                        IsEnabled = true;
                    }
                    else
                    {
                        IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Invoked when the Visual Tree is constructed by parsing the ControlTemplate.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Parts are looked up by name; if a template lacks either part or supplies a different
            // type, that part is simply left unbound.
            BindBorder("PART_CellBorder");
            BindContent("PART_CellContent");
        }

        private void BindBorder(string partName)
        {
            Border border = GetTemplateChild(partName) as Border;
            if (border != null)
            {
                // Source is set to this cell explicitly, so the binding does not depend on the
                // border's DataContext.
                System.Windows.Data.Binding bd = new System.Windows.Data.Binding("CellBackground");
                bd.Source = this;
                border.SetBinding(Border.BackgroundProperty, bd);

                System.Windows.Data.Binding binderBrush = new System.Windows.Data.Binding("CellBorderBrush");
                binderBrush.Source = this;
                border.SetBinding(Border.BorderBrushProperty, binderBrush);
            }
        }

        private void BindContent(string partName)
        {
            ContentPresenter contentPresenter = GetTemplateChild(partName) as ContentPresenter;
            if (contentPresenter != null)
            {
                // As with the border, the source is the cell itself, so CellContent flows into the
                // presenter whatever its DataContext is.
                System.Windows.Data.Binding bd = new System.Windows.Data.Binding("CellContent");
                bd.Source = this;
                contentPresenter.SetBinding(ContentPresenter.ContentProperty, bd);
            }
        }
    }
}
