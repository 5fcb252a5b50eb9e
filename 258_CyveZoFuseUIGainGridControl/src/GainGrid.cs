/*
 * Shows a collection of IGainCell items as a grid and lets the user select cells with the mouse.
 * Cells raise the routed CellSelectionCommand with a CellCommandParameter, and the grid's own
 * CommandBinding sends it to click or drag selection. The drag path also auto-scrolls, and then
 * any external Command runs. Selection state lives on the items themselves through IsSelected,
 * plus the private anchor _StartPointCell, which a left click sets and a later drag needs.
 * OnApplyTemplate binds the items panel to Rows and Columns, shows the no-data content only when
 * there are no items, and sizes the border from the cell minimums.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using System.ComponentModel;
using System.Threading;

namespace CyveZo.Fuse.UI.GainGridControl
{
    #region Template Naming
    // These names are looked up with GetTemplateChild, except PART_Panel, which is found inside
    // the ItemsPanel template; a part that is missing or of another type comes back as null.
    [TemplatePart(Name = TEMPLATE_ITEMS_PRESENTER, Type = typeof(ItemsPresenter))]
    [TemplatePart(Name = TEMPLATE_PANEL, Type = typeof(Panel))]
    [TemplatePart(Name = TEMPLATE_NO_DATA_CONTENT, Type = typeof(ContentControl))]
    [TemplatePart(Name = TEMPLATE_MAIN_BORDER, Type = typeof(Border))]
    [TemplatePart(Name = TEMPLATE_SCROLL_VIEWER, Type = typeof(ScrollViewer))]
    #endregion
    public class GainGrid : ItemsControl, ICommandSource
    {
        #region Template Part Names
        private const string TEMPLATE_ITEMS_PRESENTER = "PART_Presenter";
        private const string TEMPLATE_PANEL = "PART_Panel";
        private const string TEMPLATE_NO_DATA_CONTENT = "PART_NoDataContent";
        private const string TEMPLATE_MAIN_BORDER = "PART_MainBorder";
        private const string TEMPLATE_SCROLL_VIEWER = "PART_ScrollViewer";
        #endregion

        #region Dependency Property Names & Defaults

        //Brushes
        private static readonly string GainHeaderBrush;
        /// <summary>
        /// Keys into themes/Brushes.xaml, read only by the static constructor to build the brush
        /// defaults.
        /// </summary>
        private static readonly string ActiveCellForegroundBrush;
        private static readonly string ForegroundBrush;
        private static readonly string CellFillBrush;
        private static readonly string DefaultBorderBrush;
        private static readonly string DefaultActiveCellFillBrush;
        private static readonly string DefaultActiveCellBorderBrush;
        /// <summary>
        /// Not readonly because the design-mode constructor overwrites it; the NoDataContent
        /// default metadata has already captured the value set in the static constructor.
        /// </summary>
        private static string DefaultNoDataMessage;

        /// <summary>
        /// Anchor cell for drag selection: set when a left click leaves a cell selected, cleared
        /// when the click deselects it. While it is null, MakeSelectionByMouseMove does nothing.
        /// </summary>
        private IGainCell _StartPointCell;

        //Other
        public static readonly DependencyProperty MinCellHeightProperty;
        public static readonly DependencyProperty MinCellWidthProperty;
        public static readonly DependencyProperty NoDataContentProperty;
        public static readonly DependencyProperty CellSelectionCommandProperty;
        public static readonly DependencyProperty RowsProperty;
        public static readonly DependencyProperty ColumnsProperty;
        public static readonly DependencyProperty HeaderBackgroundProperty;
        public static readonly DependencyProperty HeaderForegroundProperty;
        public static readonly DependencyProperty HeaderCellBorderProperty;
        public static readonly DependencyProperty CellForegroundProperty;
        public static readonly DependencyProperty CellBackgroundProperty;
        public static readonly DependencyProperty CellBorderProperty;
        public static readonly DependencyProperty ActiveCellBackgroundProperty;
        public static readonly DependencyProperty ActiveCellForegroundProperty;
        public static readonly DependencyProperty ActiveCellBorderProperty;
        /// <summary>
        /// Registered read-only, so only code holding the key (this class and its subclasses,
        /// through the protected setter) can change it; the default List is created once, in the
        /// metadata.
        /// </summary>
        public static readonly DependencyPropertyKey SelectedCellsProperty;

        #region command related
        public static readonly DependencyProperty CommandProperty;
        public static readonly DependencyProperty CommandParameterProperty;
        public static readonly DependencyProperty CommandTargetProperty;
        #endregion
        #endregion

        /// <summary>
        /// The key strings must be assigned before the Register calls, because
        /// GetBrushFromResources reads them; DefaultNoDataMessage must be set before
        /// NoDataContent's default is captured.
        /// </summary>
        static GainGrid()
        {
            GainHeaderBrush = "GainHeaderBrush";
            ActiveCellForegroundBrush = "ActiveCellForegroundBrush";
            ForegroundBrush = "ForegroundBrush";
            CellFillBrush = "CellFillBrush";
            DefaultBorderBrush = "DefaultBorderBrush";
            DefaultActiveCellFillBrush = "ActiveCellFillBrush";
            DefaultActiveCellBorderBrush = "CellBaseSolidBrush";
            DefaultNoDataMessage = "No Data";

            // MinCellHeight defaults to 0 and MinCellWidth to 25; both feed the border's minimum
            // size bindings.
            MinCellHeightProperty = DependencyProperty.Register("MinCellHeight", typeof(int), typeof(GainGrid), new PropertyMetadata(default(int)));
            MinCellWidthProperty = DependencyProperty.Register("MinCellWidth", typeof(int), typeof(GainGrid), new PropertyMetadata(25));
            NoDataContentProperty = DependencyProperty.Register("NoDataContent", typeof(object), typeof(GainGrid), new PropertyMetadata(DefaultNoDataMessage));
            // The default value is one RoutedCommand created here, so every grid that does not set
            // its own shares the same command object; each grid handles it through its own
            // CommandBinding.
            CellSelectionCommandProperty = DependencyProperty.Register("CellSelectionCommand", typeof(RoutedCommand), typeof(GainGrid), new PropertyMetadata(new RoutedCommand("CellSelection", typeof(GainGrid))));
            // With these defaults the design-time data has 6 × 18 = 108 cells.
            RowsProperty = DependencyProperty.Register("Rows", typeof(int), typeof(GainGrid), new PropertyMetadata(6));
            ColumnsProperty = DependencyProperty.Register("Columns", typeof(int), typeof(GainGrid), new PropertyMetadata(18));
            // Each brush default is resolved once, at type initialisation; every call loads the
            // dictionary anew.
            HeaderBackgroundProperty = DependencyProperty.Register("HeaderBackground", typeof(Brush), typeof(GainGrid), new PropertyMetadata(GetBrushFromResources(GainHeaderBrush)));
            HeaderForegroundProperty = DependencyProperty.Register("HeaderForeground", typeof(Brush), typeof(GainGrid), new PropertyMetadata((GetBrushFromResources(ActiveCellForegroundBrush))));
            HeaderCellBorderProperty = DependencyProperty.Register("HeaderCellBorder", typeof(Brush), typeof(GainGrid), new PropertyMetadata(GetBrushFromResources(DefaultBorderBrush)));
            CellForegroundProperty = DependencyProperty.Register("CellForeground", typeof(Brush), typeof(GainGrid), new PropertyMetadata((GetBrushFromResources(ForegroundBrush))));
            CellBackgroundProperty = DependencyProperty.Register("CellBackground", typeof(Brush), typeof(GainGrid), new PropertyMetadata(GetBrushFromResources(CellFillBrush)));
            CellBorderProperty = DependencyProperty.Register("CellBorder", typeof(Brush), typeof(GainGrid), new PropertyMetadata(GetBrushFromResources(DefaultBorderBrush)));
            ActiveCellBackgroundProperty = DependencyProperty.Register("ActiveCellBackground", typeof(Brush), typeof(GainGrid), new PropertyMetadata(GetBrushFromResources(DefaultActiveCellFillBrush)));
            ActiveCellForegroundProperty = DependencyProperty.Register("ActiveCellForeground", typeof(Brush), typeof(GainGrid), new PropertyMetadata(GetBrushFromResources(ActiveCellForegroundBrush)));
            ActiveCellBorderProperty = DependencyProperty.Register("ActiveCellBorder", typeof(Brush), typeof(GainGrid), new PropertyMetadata(GetBrushFromResources(DefaultActiveCellBorderBrush)));
            SelectedCellsProperty = DependencyProperty.RegisterReadOnly("SelectedCells", typeof(IList<IGainCell>), typeof(GainGrid), new PropertyMetadata(new List<IGainCell>()));
            // CommandChanged moves the CanExecuteChanged subscription from the old command to the
            // new one.
            CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(GainGrid), new PropertyMetadata(null, CommandChanged));
            CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(GainGrid));
            CommandTargetProperty = DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(GainGrid));

           // Makes WPF look up the theme style keyed by GainGrid, which supplies the template with
           // the PART_ elements.
           FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(GainGrid),
               new FrameworkPropertyMetadata(typeof(GainGrid)));
        }

        #region Constructor
        public GainGrid()
        {
            //This is keep the designer happy
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                // In the designer, the shared message is replaced and assigned to this instance,
                // and sample data is generated from the Rows and Columns defaults, since no
                // property has been set yet.
                DefaultNoDataMessage = "No Data available to show " +
                                       "\n - set the \"ItemsSource\" to get visual data" +
                                       " \n - set \"NoDataContent\" to replace this text";

                this.NoDataContent = DefaultNoDataMessage;

                this.ItemsSource = this.GetDesignTimeData();
            }
            #region command related
            // By default the external Command receives the grid itself as both parameter and
            // target; the binding lets this grid handle CellSelectionCommand when a child raises
            // it.
            CommandParameter = this;
            CommandTarget = this;
            CommandBinding comandBinding = new CommandBinding(CellSelectionCommand, ExecuteCellSelection, CanExecuteSelectCells);
            this.CommandBindings.Add(comandBinding);
            #endregion
        }
        #endregion

        #region properties

        public int MinCellHeight
        {
            get { return (int)GetValue(MinCellHeightProperty); }
            set { SetValue(MinCellHeightProperty, value); }
        }

        public int MinCellWidth
        {
            get { return (int)GetValue(MinCellWidthProperty); }
            set { SetValue(MinCellWidthProperty, value); }
        }

        public object NoDataContent
        {
            get { return GetValue(NoDataContentProperty); }
            set { SetValue(NoDataContentProperty, value); }
        }

        public RoutedCommand CellSelectionCommand
        {
            get { return GetValue(CellSelectionCommandProperty) as RoutedCommand; }
            set { SetValue(CellSelectionCommandProperty, value); }
        }

        public int Rows
        {
            get { return (int)GetValue(RowsProperty); }
            set { SetValue(RowsProperty, value); }
        }

        public int Columns
        {
            get { return (int)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        public Brush HeaderBackground
        {
            get { return GetValue(HeaderBackgroundProperty) as Brush; }
            set { SetValue(HeaderBackgroundProperty, value); }
        }

        public Brush HeaderForeground
        {
            get { return GetValue(HeaderForegroundProperty) as Brush; }
            set { SetValue(HeaderForegroundProperty, value); }
        }

        public Brush HeaderCellBorder
        {
            get { return GetValue(HeaderCellBorderProperty) as Brush; }
            set { SetValue(HeaderCellBorderProperty, value); }
        }

        public Brush CellForeground
        {
            get { return GetValue(CellForegroundProperty) as Brush; }
            set { SetValue(CellForegroundProperty, value); }
        }

        public Brush CellBackground
        {
            get { return GetValue(CellBackgroundProperty) as Brush; }
            set { SetValue(CellBackgroundProperty, value); }
        }

        public Brush CellBorder
        {
            get { return GetValue(CellBorderProperty) as Brush; }
            set { SetValue(CellBorderProperty, value); }
        }

        public Brush ActiveCellBackground
        {
            get { return GetValue(ActiveCellBackgroundProperty) as Brush; }
            set { SetValue(ActiveCellBackgroundProperty, value); }
        }

        public Brush ActiveCellForeground
        {
            get { return GetValue(ActiveCellForegroundProperty) as Brush; }
            set { SetValue(ActiveCellForegroundProperty, value); }
        }

        public Brush ActiveCellBorder
        {
            get { return GetValue(ActiveCellBorderProperty) as Brush; }
            set { SetValue(ActiveCellBorderProperty, value); }
        }

        public IList<IGainCell> SelectedCells
        {
            // The getter reads through the key's DependencyProperty; only the protected setter can
            // use the key to write.
            get { return (IList<IGainCell>)GetValue(SelectedCellsProperty.DependencyProperty); }
            protected set { SetValue(SelectedCellsProperty, value); }
        }
        #endregion

        #region CellSelectionCommand Implementation
        /// <summary>
        /// The command is only available when the routed source is a Control; a null argument is
        /// ignored.
        /// </summary>
        private void CanExecuteSelectCells(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e != null)
            {
                Control cell = e.Source as Control;
                e.CanExecute = cell != null;
            }
        }

        /// <summary>
        /// Unpacks the invoking cell's DataContext as an IGainCell and sends the event to click or
        /// move selection. The external command still runs when the event args are neither mouse
        /// type.
        /// </summary>
        private void ExecuteCellSelection(object sender, ExecutedRoutedEventArgs e)
        {
            CellCommandParameter parameter = e.Parameter as CellCommandParameter;

            if (parameter != null)
            {
                Cell invokerCell = parameter.InvokerCell;

                if (invokerCell != null)
                {
                    IGainCell selectedCell = invokerCell.DataContext as IGainCell;

                    if (selectedCell != null)
                    {
                        // MouseButtonEventArgs derives from MouseEventArgs, so it must be tested
                        // first; otherwise button presses would take the drag path.
                        if (parameter.EventArgs is MouseButtonEventArgs)
                        {
                            MakeSelectionByClick(selectedCell, parameter.EventArgs as MouseButtonEventArgs);
                        }
                        else if (parameter.EventArgs is MouseEventArgs)
                        {
                            // A move extends the rectangle from the anchor, then nudges the scroll
                            // viewer if the cell is near an edge.
                            MakeSelectionByMouseMove(selectedCell);

                            //Scroll Vertically
                            ScrollViewer_MouseMove(selectedCell, parameter.EventArgs as MouseEventArgs);
                        }

                        ExecuteSelectionChanged();
                    }
                }
            }
        }

        /// <summary>
        /// A RoutedCommand is executed against CommandTarget, and any other ICommand gets only
        /// CommandParameter. CanExecute is not checked before either call.
        /// </summary>
        private void ExecuteSelectionChanged()
        {
            if (Command != null)
            {
                if (Command is RoutedCommand)
                {
                    (Command as RoutedCommand).Execute(CommandParameter, CommandTarget);
                }
                else
                {
                    Command.Execute(CommandParameter);
                }
            }
        }
        #endregion

        #region ICommand Related
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return (object)GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public IInputElement CommandTarget
        {
            get { return (IInputElement)GetValue(CommandTargetProperty); }
            set { SetValue(CommandTargetProperty, value); }
        }

        /// <summary>
        /// Keeps a strong reference to the subscribed delegate. A RoutedCommand forwards
        /// CanExecuteChanged to CommandManager.RequerySuggested, which holds its handlers weakly.
        /// </summary>
        private EventHandler _CanExecuteChangedHandler;

        private static void CommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GainGrid uiElement = d as GainGrid;
            if (uiElement != null)
            {
                uiElement.HookUpCommand(e.OldValue as ICommand, e.NewValue as ICommand);
            }

        }

        /// <summary>
        /// Unsubscribes from the old command, then subscribes to the new one. Delegates compare by
        /// target and method, so removing a fresh method-group delegate matches the one added
        /// earlier.
        /// </summary>
        private void HookUpCommand(ICommand oldCommand, ICommand newCommand)
        {
            if (oldCommand != null)
            {
                RemoveCommand(oldCommand, newCommand);
            }
            AddCommand(oldCommand, newCommand);
        }

        private void RemoveCommand(ICommand oldCommand, ICommand newCommand)
        {
            if (oldCommand != null)
            {
                oldCommand.CanExecuteChanged -= CanExecuteChanged;
            }
        }

        private void AddCommand(ICommand oldCommand, ICommand newCommand)
        {
            _CanExecuteChangedHandler = new EventHandler(CanExecuteChanged);
            if (newCommand != null)
            {
                newCommand.CanExecuteChanged += _CanExecuteChangedHandler;
            }
        }

        /// <summary>
        /// Mirrors the command's CanExecute onto IsEnabled, using the same parameter and target
        /// that ExecuteSelectionChanged passes. With no command, IsEnabled keeps its last value.
        /// </summary>
        private void CanExecuteChanged(object sender, EventArgs e)
        {
            if (Command != null)
            {
                RoutedCommand rc = Command as RoutedCommand;

                if (rc != null)
                {
                    if (rc.CanExecute(CommandParameter, CommandTarget))
                    {
                        this.IsEnabled = true;
                    }
                    else
                    {
                        this.IsEnabled = false;
                    }
                }
                else
                {
                    if (Command.CanExecute(CommandParameter))
                    {
                        this.IsEnabled = true;
                    }
                    else
                    {
                        this.IsEnabled = false;
                    }
                }
            }
        } 
        #endregion

        #region Cell Selection Helpers
        /// <summary>
        /// Selects the rectangle spanned by the anchor and the hovered cell. Both must have an
        /// equal AncestorsGroup string and the hovered cell must be enabled. Example: anchor (row
        /// 1, col 2) and hover (3, 0) give rows 1–3 and cols 0–2, which is 9 cells.
        /// </summary>
        protected virtual void MakeSelectionByMouseMove(IGainCell endPointCell)
        {
            //Same Group Release != Press - exit
            if (_StartPointCell != null && endPointCell.IsEnabled && endPointCell.AncestorsGroup == _StartPointCell.AncestorsGroup)
            {
                //Min Row & Col
                int startRow = Math.Min(_StartPointCell.Row, endPointCell.Row);
                int endRow = Math.Max(_StartPointCell.Row, endPointCell.Row);

                int startCol = Math.Min(_StartPointCell.Column, endPointCell.Column);
                int endCol = Math.Max(_StartPointCell.Column, endPointCell.Column);

                // Selection only works when ItemsSource is an ObservableCollection<IGainCell>; for
                // any other source nothing is selected or cleared.
                ObservableCollection<IGainCell> itemsSource = this.ItemsSource as ObservableCollection<IGainCell>;
                
                //First clean the selection
                ClearSelection();

                // The selection is cleared before re-selecting, so shrinking the drag deselects
                // the cells left behind. Headers inside the rectangle also select their children,
                // even ones outside it.
                if (itemsSource != null)
                {
                    foreach (IGainCell cell in itemsSource)
                    {
                        if ((cell.Row >= startRow && cell.Row <= endRow) &&
                            (cell.Column >= startCol && cell.Column <= endCol))
                        {
                            cell.IsSelected = true;
                            SelectChildren(cell);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The left button is checked first and toggles cell selection; a right press clears
        /// everything; other buttons do nothing.
        /// </summary>
        protected virtual void MakeSelectionByClick(IGainCell selectedCell, MouseButtonEventArgs e)
        {
            if (e != null)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    LeftClickSelection(selectedCell, e);
                }
                else if (e.RightButton == MouseButtonState.Pressed)
                {
                    ClearSelection();
                }
            }
        }

        /// <summary>
        /// If the Cell contentBinding is a header. Propagate the Selection to the childrens. 
        /// If not select or deselect the single cell
        /// </summary>
        /// <param name="selectedCell"></param>
        /// <param name="e"></param>
        private void LeftClickSelection(IGainCell selectedCell, MouseButtonEventArgs e)
        {
            // When a header that is already selected is clicked, the selection is cleared. If an
            // anchor exists whose Content differs by reference, the click replays: the header is
            // now unselected, so the recursive call takes the toggle branch, selects it and its
            // children, and makes it the anchor. Otherwise the click just leaves everything
            // cleared.
            if (selectedCell.IsHeader && selectedCell.IsSelected)
            {
                //First clean the selection
                ClearSelection();

                //If the header is clicked again select all the childrens
                if (_StartPointCell != null && _StartPointCell.Content != selectedCell.Content )
                {
                    // in the end of selection to the selection of the first element
                    this.Dispatcher.BeginInvoke(new Action(() => selectedCell.IsSelected = true));

                    // The deferred dispatcher call sets IsSelected to true again after this
                    // handler finishes.
                    MakeSelectionByClick(selectedCell, e);

                    return;
                }
            }
            else if (!selectedCell.IsReadOnly && selectedCell.IsEnabled)
            {
                // The old state must be read before ClearSelection resets it; otherwise the toggle
                // would always select. Example: a selected cell clicked again ends up deselected,
                // with no anchor.
                bool wasSelected = selectedCell.IsSelected;

                //First clean the selection
                ClearSelection();

                //Select or Deselect
                selectedCell.IsSelected = !wasSelected;
                
                // Only a click that leaves a cell selected can start a drag.
                _StartPointCell = selectedCell.IsSelected ? selectedCell : null;
                //Select childrens
                SelectChildren(selectedCell);
            }
        }

        /// <summary>
        /// Copies the header's selected state to all descendants, recursing for children that are
        /// headers themselves, so deselection propagates too.
        /// </summary>
        private void SelectChildren(IGainCell headerCell)
        {
            if (headerCell != null && headerCell.IsHeader && headerCell.Children != null)
            {
                foreach (IGainCell child in headerCell.Children)
                {
                    child.IsSelected = headerCell.IsSelected;

                    //Child can also be a header, more children will have to be handled
                    SelectChildren(child);
                }
            }
        }

        private void ClearSelection()
        {
            ObservableCollection<IGainCell> itemsSource = this.ItemsSource as ObservableCollection<IGainCell>;
            if (itemsSource != null)
            {
                // ToList takes a snapshot of the selected cells before each one is changed.
                itemsSource.Where(c => c.IsSelected).ToList().ForEach(c => c.IsSelected = false);
            }
        }
        #endregion

        #region Template load

        /// <summary>
        /// Loads the dictionary from this assembly's component URI on each call; the result is null
        /// when the key is missing or the value is not a Brush.
        /// </summary>
        private static Brush GetBrushFromResources(string resourceKey)
        {
            ResourceDictionary rd = new ResourceDictionary();

            rd.Source = new Uri(@"/CyveZo.Fuse.UI.GainGridControl;component/themes/Brushes.xaml", UriKind.Relative);

            return rd[resourceKey] as Brush;
        }

        /// <summary>
        /// Builds Rows × Columns sample cells whose content is their index. A cell is a header when
        /// it is in the first row (i / Columns &lt; 1) or the first column (i % Columns == 0). The
        /// second-to-last row is read-only: with 6 × 18 that is indexes 72 to 89.
        /// </summary>
        private ObservableCollection<IGainCell> GetDesignTimeData()
        {
            ObservableCollection<IGainCell> gainCells = new ObservableCollection<IGainCell>();

            for (int i = 0; i < this.Rows * this.Columns; i++)
            {
                bool isHeaderColumn = ((i * 1.0) / this.Columns < 1.00 || ((i % this.Columns) == 0));
                bool isTotalHeader = i >= (this.Rows - 2) * this.Columns && i < (this.Rows - 1) * this.Columns;

                gainCells.Add(new GainCell() { Content = i.ToString(), IsHeader = isHeaderColumn, IsReadOnly = isTotalHeader });
            }

            return gainCells;
        }
        #endregion

        #region Template Bindings
        public override void OnApplyTemplate()
        {
            // The presenter is bound first; its ApplyTemplate call creates the panel that
            // BindItemsPanel needs.
            BindingUniformGrid(TEMPLATE_ITEMS_PRESENTER);
            BindingNoDataContent(TEMPLATE_NO_DATA_CONTENT);
            BindingBorder(TEMPLATE_MAIN_BORDER);
        }

        /// <summary>
        /// Auto-scrolls while dragging. The hovered cell's container origin is translated into
        /// scroll-viewer coordinates, and the view scrolls by a fifth of the cell's smaller side
        /// toward any edge the cell reaches. Example: a 20 × 60 cell scrolls 4 units per move.
        /// </summary>
        private void ScrollViewer_MouseMove(IGainCell gainCell, MouseEventArgs e)
        {
            // get the pressed cell content presenter
            ContentPresenter containerFromItem = (ContentPresenter)this.ItemContainerGenerator.ContainerFromItem(gainCell);
            // if we are pressed and moving - scroll a little
            if (containerFromItem != null)
            {
                // get the scroll viewer
                ScrollViewer scrollViewer = this.GetTemplateChild(TEMPLATE_SCROLL_VIEWER) as ScrollViewer;
                // this is important, because we need to translate the pressed cell content presenter current possition, relativeto the scroll viewer
                Point posInControl = containerFromItem.TranslatePoint(new Point(), scrollViewer);

                // Vertical: the view scrolls down when the cell's bottom reaches the viewport
                // height, and up when its top is within one cell height of the top.
                double cellActualHeight = containerFromItem.ActualHeight;
                double cellActualWidth = containerFromItem.ActualWidth;

                //We are letting the scroll increase slower in case that the cells are rectangled and not squared
                double tiny = Math.Min(cellActualHeight, cellActualWidth) / 5;

                // if the pressed cell is outside the viewport
                // if the cell is geting outside the bottom border move the scroll
                if (posInControl.Y + cellActualHeight >= scrollViewer.ViewportHeight)
                {
                    // this will byst move the scroll to the bottom, we defined this to be fast
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + tiny);
                }
                //or it is geting outside of the top border move the scroll up
                else if (posInControl.Y < cellActualHeight)
                {
                    // this will byst move the scroll to the top, we defined this to be fast
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - tiny);
                }
                // Horizontal: the same test as the vertical one, using widths, is applied
                // independently, so a corner cell can scroll both ways.
                if (posInControl.X + cellActualWidth >= scrollViewer.ViewportWidth)
                {
                    // this will byst move the scroll to the right, we defined this to be fast
                    scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + tiny);
                }
                //or it is geting outside of the left border move the scroll left
                else if (posInControl.X < cellActualWidth)
                {
                    // this will byst move the scroll to the left, we defined this to be fast
                    scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - tiny);
                }

                // Blocks the UI thread for 30 ms on each handled move, which limits how fast the
                // repeated nudges can scroll.
                Thread.Sleep(30);
            }
        }

        /// <summary>
        /// Keeps the border at least as large as the cell minimums and counts allow, recomputed
        /// through the converter whenever any of those four properties changes.
        /// </summary>
        private void BindingBorder(string partName)
        {
            Border border = this.GetTemplateChild(partName) as Border;
            if (border != null)
            {
                SetBindingForBorderHeight(border);
                SetBindingForBoderWitdh(border);
            }
        }

        private void SetBindingForBorderHeight(Border border)
        {
            // The converter receives the per-cell minimum first and the count second; both height
            // and width bindings keep that order.
            Binding cellHeightBinding = new Binding("MinCellHeight")
            {
                Source = this
            };

            Binding rowsBinding = new Binding("Rows")
            {
                Source = this
            };

            MultiBinding minHeightBinding = new MultiBinding()
            {
                Converter = new CellSizeToGridSizeConverter()
            };
            minHeightBinding.Bindings.Add(cellHeightBinding);
            minHeightBinding.Bindings.Add(rowsBinding);
            minHeightBinding.NotifyOnSourceUpdated = true;

            border.SetBinding(FrameworkElement.MinHeightProperty, minHeightBinding);
        }

        private void SetBindingForBoderWitdh(Border border)
        {
            Binding cellWidthBinding = new Binding("MinCellWidth")
            {
                Source = this
            };

            Binding colsBindings = new Binding("Columns")
            {
                Source = this
            };

            MultiBinding minWidthBinding = new MultiBinding()
            {
                Converter = new CellSizeToGridSizeConverter()
            };
            minWidthBinding.Bindings.Add(cellWidthBinding);
            minWidthBinding.Bindings.Add(colsBindings);
            minWidthBinding.NotifyOnSourceUpdated = true;

            border.SetBinding(FrameworkElement.MinWidthProperty, minWidthBinding);
        }

        private void BindingNoDataContent(string partName)
        {
            ContentControl noDataContentControl = this.GetTemplateChild(partName) as ContentControl;
            if (noDataContentControl != null)
            {
                // Shows NoDataContent, visible only while HasItems is false.
                Binding contentBinding = new Binding("NoDataContent") { Source = this };
                noDataContentControl.SetBinding(ContentControl.ContentProperty, contentBinding);

                Binding visibilityBinding = new Binding("HasItems")
                {
                    Source = this,
                    Converter = new InvertBoolToVisibilityConverter()
                };
                noDataContentControl.SetBinding(UIElement.VisibilityProperty, visibilityBinding);
            }
        }

        private void BindingUniformGrid(string partName)
        {
            ItemsPresenter itemsPresenter = this.GetTemplateChild(partName) as ItemsPresenter;

            if (itemsPresenter != null)
            {
                // The presenter is visible only while there are items, the opposite of the no-data
                // content.
                Binding visibilityBinding = new Binding("HasItems")
                {
                    Source = this,
                    Converter = new BooleanToVisibilityConverter()
                };
                itemsPresenter.SetBinding(UIElement.VisibilityProperty, visibilityBinding);

                // Forces the presenter to generate its panel now; without this, FindName can
                // return null because the panel does not exist yet.
                itemsPresenter.ApplyTemplate();

                // Only a UniformGrid named PART_Panel gets bound; any other panel keeps its own
                // layout.
                UniformGrid panel = this.ItemsPanel.FindName("PART_Panel", itemsPresenter) as UniformGrid;

                BindItemsPanel(panel);
            }
        }

        /// <summary>
        /// Binds the panel's Rows and Columns to the grid's, so changing either one re-lays out the
        /// cells.
        /// </summary>
        private void BindItemsPanel(UniformGrid panel)
        {
            if (panel != null)
            {
                Binding rowsBinding = new Binding("Rows")
                {
                    Source = this
                };
                panel.SetBinding(UniformGrid.RowsProperty, rowsBinding);

                Binding colsBinding = new Binding("Columns")
                {
                    Source = this
                };
                panel.SetBinding(UniformGrid.ColumnsProperty, colsBinding);
            }
        }
        #endregion
    }

    /// <summary>
    /// Maps true to Collapsed and everything else, including false, null and non-bool values, to
    /// Visible. It is one-way only.
    /// </summary>
    internal class InvertBoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility result = Visibility.Visible;

            if (value is bool && (bool)value)
            {
                result = Visibility.Collapsed;
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
