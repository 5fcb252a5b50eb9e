/*
 * Base view model for a navigation container whose child items come from the injected ISyneNia
 * provider, keyed by the parent ID. Initialize loads the children into NavigationItems only when
 * the parent ID is not blank and the provider returns a result; otherwise the collection stays
 * null. InsertSeparators and SetNavigationItemVisibility then edit that collection in place. When
 * the selected item is hidden after initialization, SetNavigationItemVisibility moves the
 * selection to the first visible item. Dispose passes the items to DisposeList before running the
 * base dispose.
 */
namespace CyveZo.Fuse2.UICommon
{
	using System;
	using System.Collections.ObjectModel;
	using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Controls;

    using CyveZo.Fuse2.Controls.Support;
	using CyveZo.Fuse2.StringService.Interfaces;
	using CyveZo.Fuse3.Dialogs.Interfaces;
	using CyveZo.XPlatform.Common;

	[System.CLSCompliant( false )]
		public class NavigationBaseViewModel : BaseViewModel
	{

        #region Attributes

        /// <summary>
        /// Key used to ask SyneNia for child items; a null or whitespace value means Initialize
        /// loads nothing.
        /// </summary>
        private readonly string _ParentID;

		#endregion Attributes

		#region Properties

		private ObservableCollection<NavigationItem> _NavigationItems;
		public  ObservableCollection<NavigationItem> NavigationItems
		{
			get => _NavigationItems;
			private set => SetProperty( ref _NavigationItems, value );
		}

		public ISyneNia SyneNia { get; }

		#endregion Properties

		#region Constructor(s)
		/// <summary>
		/// Passes null for every dependency, so an instance built this way never loads navigation
		/// items.
		/// </summary>
		public NavigationBaseViewModel()
			: this( null, null, null, null )
		{ }

		public NavigationBaseViewModel( IStringServiceManager stringServiceManager, ICyveZoDialogService cyvezoDialogService, ISyneNia syneNia, string parentID )
			: base( stringServiceManager, cyvezoDialogService )
		{
			SyneNia = syneNia;
            _ParentID = parentID;
        }
        #endregion Constructor(s)

        #region base-override
        public override void Initialize()
		{
			base.Initialize();

			if( !string.IsNullOrWhiteSpace( _ParentID ) )
			{
				// A null provider or a null result leaves NavigationItems unchanged.
				var children = SyneNia?.GetNavigationItems( _ParentID );

                if ( children != null )
				{
					NavigationItems = new ObservableCollection<NavigationItem>( children );
				}
			}
		}

        #endregion

        #region IDispose implementation
        public override void Dispose()
		{
            try
            {
                // Any exception thrown by DisposeList is swallowed so that base.Dispose still
                // runs.
                DisposeList(NavigationItems);
            }
            catch 
            { }
            
			base.Dispose();
		}

		#endregion IDispose implementation

		#region Methods

		#region InitNavigationItem methods

		/// <summary>
		/// Executes each item's NavigateCommand from last to first, awaiting a 1 ms delay between
		/// items so that each navigation is processed before the next one starts.
		/// </summary>
		private async Task InitializeNavigationItems( bool initialize )
		{
			// NOTE: initialized in reverse because first item needs to be set last
			// in order to have focus (and the correct control loaded)
			if ( NavigationItems != null && initialize )
			{
				for ( int i = NavigationItems.Count - 1; i >= 0; i-- )
				{
					var navigationItem = NavigationItems[i];
					navigationItem?.NavigateCommand?.Execute( null );
					await Task.Delay( 1 );
				}
			}
		}

		#endregion InitNavigationItem methods

		#region Separator methods

		public void InsertSeparators()
		{
			var separator = NavigationItem.SeparatorNavigationItem();
			// Requires NavigationItems to be non-null. Stepping by two while Count grows puts one
			// separator between each pair of original items: A, B, C becomes A, sep, B, sep, C.
			// The same separator instance is inserted at every position.
			for ( int index = 1; index < NavigationItems.Count; index = index + 2 )
			{
				NavigationItems.Insert( index, separator );
			}
		}

		#endregion Separator methods

        #region Visibility methods

        public void SetNavigationItemVisibility( string navigationID, bool isVisible )
        {
            if ( NavigationItems != null && !string.IsNullOrWhiteSpace( navigationID ) )
            {
                for ( int i = 0; i < NavigationItems.Count; i++ )
                {
                    var item = NavigationItems[i];
                    // IDs are matched case-insensitively, and the loop stops at the first match,
                    // so only one item changes even when IDs repeat.
                    if ( item != null && !string.IsNullOrWhiteSpace( item.NavigationID ) && item.NavigationID.Equals( navigationID, StringComparison.OrdinalIgnoreCase ) )
                    {
                        item.IsVisible = isVisible;

                        // select another item if the item is not visible anymore.
                        if ( !this.IsInitialized
                             || item.IsVisible
                             || !item.IsSelected ) break;
                        // The item just hidden cannot be picked here because its IsVisible is now
                        // false; if no item is visible, the selection is left unchanged.
                        var selectedItem = NavigationItems.FirstOrDefault( p => p.IsVisible );
                        if ( selectedItem == null ) break;
                        selectedItem.NavigateCommand?.Execute( null );
                        break;
                    }
                }
            }
        }

        #endregion Visibility methods

        #endregion Methods

    }
}
