/*
 * Builds the page's main grid at run time from the DocPresenter that becomes its data context.
 * Each data context change empties the grid, then adds row and column definitions, image cells,
 * bulleted text cells and, if the presenter has one, a text list. Placement, span, size and width
 * values arrive as strings and go through int.Parse or double.Parse, so a malformed value throws.
 * Once built, the page hands its viewBox to the presenter. Selection in textSelectionListBox is
 * written back to the presenter's SelectedIndex.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace CyveZo.Fuse.UI.Counseling
{
    /// <summary>
    /// Page for the doc asset type.
    /// </summary>
    public partial class GridPage : Page
    {
        #region Internal types

        /// <summary>
        /// Constants for the presenter's property values.
        /// </summary>
        private static class PropertyValues
        {
            /// <summary>
            /// Value for auto sizing
            /// </summary>
            public const string Auto = "Auto";

            /// <summary>
            /// Bullet sign to be used in grid text
            /// </summary>
            public const string BulletSign = @"•";
        }

        #endregion Internal types

        #region Construction and initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="GridPage"/> class.
        /// </summary>
        public GridPage()
        {
            InitializeComponent();

            // The whole layout is built in this handler, so nothing appears until a DocPresenter
            // is assigned as DataContext.
            DataContextChanged += GridPage_DataContextChanged;
        }

        #endregion Construction and initialization

        #region Events

        private void GridPage_DataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            // Clearing children and definitions first keeps a new presenter's layout from stacking
            // on top of the previous one's. A null or non-DocPresenter context therefore leaves an
            // empty grid.
            gridMain.Children.Clear();
            gridMain.ColumnDefinitions.Clear();
            gridMain.RowDefinitions.Clear();

            DocPresenter presenter = e.NewValue as DocPresenter;

            if( presenter != null )
            {
                // Children are added in this order, so where cells overlap, later children such as
                // text and the list draw above images.
                AddGridRowColumnAssets( presenter );
                AddGridImageAssets( presenter );
                AddGridTextAssets( presenter );
                AddGridTextAssetList( presenter );

                // The print preview view model reads this ViewBox through GetImageViewbox to
                // render a DocPresenter, so it must be set after the grid is filled.
                presenter.ViewBox = viewBox;
            }
        }

        private void AddGridTextAssetList( DocPresenter presenter )
        {
            if( presenter.IsTextAssetListAvailable )
            {
                ListView listView = new ListView();
                listView.Style = (Style) FindResource( "ListBoxGridTextStyle" );
                listView.ItemContainerStyle = (Style) FindResource( "ListBoxItemTransparentStyle" );
                listView.PreviewMouseDown += listView_PreviewMouseDown;
                listView.VerticalAlignment = presenter.ListVerticalAlignment;
                listView.HorizontalAlignment = presenter.ListHorizontalAlignment;
                // ListMaxWidth must be a whole number string; a value such as "Auto" makes
                // int.Parse throw.
                listView.MaxWidth = int.Parse( presenter.ListMaxWidth );
                gridMain.Children.Add( listView );

                SetGridProperties( listView, presenter.ListColumn, presenter.ListRow, presenter.ListColumnSpan, presenter.ListRowSpan );

                // This selects the first entry of textSelectionListBox, not of the list view
                // created above. Through the selection handler it sets the presenter's
                // SelectedIndex to 0.
                textSelectionListBox.SelectedIndex = 0;
            }
        }

        private void AddGridTextAssets( DocPresenter presenter )
        {
            foreach( TextAsset txt in presenter.TextAssets )
            {
                // Each text asset gets its own two-column grid: an auto-width column for the
                // bullet and a star column that takes the remaining width for the text.
                Grid gridtxt = new Grid();

                ColumnDefinition colDef1 = new ColumnDefinition();
                colDef1.Width = new GridLength( 1, GridUnitType.Auto );
                ColumnDefinition colDef2 = new ColumnDefinition();
                gridtxt.ColumnDefinitions.Add( colDef1 );
                gridtxt.ColumnDefinitions.Add( colDef2 );

                gridtxt.VerticalAlignment = txt.VerticalAlignment;
                gridtxt.HorizontalAlignment = txt.HorizontalAlignment;

                ContentControl bullet = new ContentControl();
                bullet.Content = PropertyValues.BulletSign;
                bullet.Margin = new Thickness( 3, 0, 5, 0 );
                bullet.VerticalAlignment = VerticalAlignment.Top;
                bullet.HorizontalAlignment = HorizontalAlignment.Left;
                // The bullet uses the text's font size, so it scales with the text it marks.
                bullet.FontSize = double.Parse( txt.Size );
                bullet.Visibility = txt.BulletVisibility;
                bullet.Foreground = txt.Foreground;

                gridtxt.Children.Add( bullet );

                ContentControl content = new ContentControl();
                content.HorizontalAlignment = HorizontalAlignment.Left;
                content.VerticalAlignment = VerticalAlignment.Top;

                // Binding the Text property, rather than copying it once, lets the content follow
                // later changes that the text asset reports.
                SetBinding( content, txt, "Text", ContentControl.ContentProperty );

                content.FontSize = double.Parse( txt.Size );
                content.FontWeight = txt.Weight;
                content.Margin = GetMargin( txt.Margin );
                content.MaxWidth = double.Parse( txt.MaxWidth );
                content.Foreground = txt.Foreground;

                gridtxt.Children.Add( content );

                // The bullet is left in the default column 0, so only the text content needs an
                // explicit column.
                Grid.SetColumn( content, 1 );

                gridMain.Children.Add( gridtxt );

                SetGridProperties( gridtxt, txt.Column, txt.Row, txt.ColumnSpan, txt.RowSpan );
            }
        }

        private void AddGridImageAssets( DocPresenter presenter )
        {
            foreach( ImageAsset img in presenter.ImageAssets )
            {
                Image image = new Image();
                SetBinding( image, img, "ImagePath", Image.SourceProperty );
                // Uniform keeps the image's aspect ratio while fitting it into its cell or cells.
                image.Stretch = System.Windows.Media.Stretch.Uniform;

                gridMain.Children.Add( image );

                SetGridProperties( image, img.Column, img.Row, img.ColumnSpan, img.RowSpan );
            }
        }

        /// <summary>
        /// Construct Grid rows and Columns according to the xml file
        /// </summary>
        /// <param name="presenter">presentert</param>
        private void AddGridRowColumnAssets( DocPresenter presenter )
        {
            foreach( GridAsset grid in presenter.GridAssets )
            {
                // A ColumnOrRow of 0 adds a column; any other value adds a row. Definitions are
                // added in asset order, so the first column asset becomes column 0.
                if( grid.ColumnOrRow == 0 ) //column
                {
                    ColumnDefinition col1 = new ColumnDefinition();
                    if( grid.Size == PropertyValues.Auto )
                    {
                        col1.Width = new GridLength( 1, GridUnitType.Auto );
                    }
                    else
                    {
                        // A numeric size is a star weight. For example, column sizes "1" and "2"
                        // split the width left after auto columns into one third and two thirds.
                        int colValue = int.Parse( grid.Size );
                        col1.Width = new GridLength( colValue, GridUnitType.Star );
                    }

                    gridMain.ColumnDefinitions.Add( col1 );
                }
                else //row
                {
                    RowDefinition row = new RowDefinition();
                    if( grid.Size == PropertyValues.Auto )
                    {
                        row.Height = new GridLength( 1, GridUnitType.Auto );
                    }
                    else
                    {
                        int rowValue = int.Parse( grid.Size );
                        row.Height = new GridLength( rowValue, GridUnitType.Star );
                    }

                    gridMain.RowDefinitions.Add( row );
                }
            }
        }

        /// <summary>
        /// Create a Thickness object from a string
        /// </summary>
        /// <param name="marginString">string that defines the thickness</param>
        /// <returns>the Tickness now</returns>
        private Thickness GetMargin( string marginString )
        {
            Thickness margin;

            // ThicknessConverter accepts one, two or four comma-separated numbers. For example,
            // "3,0,5,0" gives left 3, top 0, right 5, bottom 0.
            try
            {
                ThicknessConverter converter = new ThicknessConverter();
                margin = (Thickness) converter.ConvertFromInvariantString( marginString );
            }
            catch
            {
                // Any conversion failure yields a zero margin instead of stopping the page build.
                margin = new Thickness();
            }

            return margin;
        }

        /// <summary>
        /// Generic SetBinding
        /// </summary>
        /// <param name="element">Framework element that set the binding to</param>
        /// <param name="source">Source of the binding</param>
        /// <param name="path">Path of the binding</param>
        /// <param name="property">Target property</param>
        private void SetBinding( FrameworkElement element, object source, string path, DependencyProperty property )
        {
            Binding bind = new Binding( path );
            // An explicit Source makes the binding independent of the element's DataContext.
            bind.Source = source;
            element.SetBinding( property, bind );
        }

        /// <summary>
        /// Set the Grid Properties
        /// </summary>
        /// <param name="element">UI Element</param>
        /// <param name="columnValue">string column value</param>
        /// <param name="rowValue">string row value</param>
        /// <param name="columnSpanValue">string column span value</param>
        /// <param name="rowSpanValue">string row span value</param>
        private void SetGridProperties( UIElement element, string columnValue, string rowValue, string columnSpanValue, string rowSpanValue )
        {
            // All four values are parsed before any are applied, so a bad string throws before the
            // element gets a partial placement. WPF also rejects spans below 1.
            int column = int.Parse( columnValue );
            int row = int.Parse( rowValue );
            int columnSpan = int.Parse( columnSpanValue );
            int rowSpan = int.Parse( rowSpanValue );

            Grid.SetColumn( element, column );
            Grid.SetRow( element, row );
            Grid.SetColumnSpan( element, columnSpan );
            Grid.SetRowSpan( element, rowSpan );
        }

        private void textSelectionListBox_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            // A selection change that only removes items has no added item and is ignored.
            if( e.AddedItems.Count > 0 )
            {
                DocPresenter presenter = this.DataContext as DocPresenter;

                if( presenter != null )
                {
                    for( int i = 0; i < presenter.TextAssetCollections.Count; i++ )
                    {
                        // This is a reference comparison of the first newly selected item against
                        // each collection. For example, picking the third collection sets
                        // SelectedIndex to 2, and no match leaves SelectedIndex unchanged.
                        if( e.AddedItems[ 0 ] == presenter.TextAssetCollections[ i ] )
                        {
                            presenter.SelectedIndex = i;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handle Right Mouse Button click to avoid removing binding
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void listView_PreviewMouseDown( object sender, MouseButtonEventArgs e )
        {
            // Marking every mouse press as handled during the preview phase keeps the list from
            // receiving it, so clicks never change its selection.
            e.Handled = true;
        }

        #endregion Events
    }
}
