/*
 * A hardware-selection dialog built on RoundedDialog that lets the user sort the bound instrument
 * list by clicking column headers. The constructor needs a string manager and registers this
 * class's string ids with the session under "SelectionDialog" before InitializeComponent runs.
 * Each header click clears every arrow template, marks the clicked header, flips or resets the
 * sort direction and sorts on one property. The string manager's text also decides which property
 * a header sorts on.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// Select HI Dialog.
    /// </summary>
    public partial class SelectHI : RoundedDialog
    {
        /// <summary>
        /// String-service ids for this dialog, handed to AddStrings by type; three of them also
        /// identify the sortable columns in OnAlphabeticalSort.
        /// </summary>
        private static class LocalStrings
        {
            public const string BTEOnly = "3312";
            public const string Family = "3313";
            public const string Model = "3314";
            public const string FormFactor = "3315";
            public const string Cable = "3317";
            public const string BatteryRequired = "3318";
            public const string TechnicalInfo = "3319";
            public const string SelectInstrument = "2163";
            public const string WirelssMatchingMessage = "3512";
            public const string WirelessMisMatchCaption = "3513";
            public const string UsingZeroDBInput = "5032";
            public const string PediatricProductsOnly = "6864";
        }

        /// <summary>
        /// String manager used to look up the column header strings.
        /// </summary>
        readonly IStringServiceManager _StringServiceManager;

        public SelectHI(IStringServiceManager strManager)
        {

            // A missing manager fails here, before any strings are registered or the XAML is
            // loaded.
            if (strManager == null)
            {
                throw new ArgumentNullException("strManager", "String Manager cannot be null");
            }
            _StringServiceManager = strManager;

            WinSession.Instance.AddStrings("SelectionDialog", typeof(LocalStrings));

            InitializeComponent();

            // Trap the window closing event, so we can clear our event registrations.
            this.Closed += new EventHandler(SelectHI_Closed);
        }

        /// <summary>
        /// Unregisters the closed handler as this window is closing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SelectHI_Closed(object sender, EventArgs e)
        {
            // Removing with a new delegate instance still detaches the original handler, because
            // delegate equality compares target and method.
            this.Closed -= new EventHandler(SelectHI_Closed);
            this.Close();
        }

        void OnAlphabeticalSort(object sender, RoutedEventArgs e)
        {
            // get the source view
            ListCollectionView view = (sender as ListView).ItemsSource as ListCollectionView;
            // see if the clicked element is a column header.

            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            // Clicks that did not land on a column header, such as clicks on the list rows, are
            // ignored.
            if (headerClicked == null)
            {
                return;
            }
            if (headerClicked != null && headerClicked.Column == null)
            {
                return;
            }
            // Clears the arrow from every column so only the clicked header shows one.
            foreach (GridViewColumn column in (headerClicked.Parent as GridViewHeaderRowPresenter).Columns)
            {
                column.HeaderTemplate = null;
            }
            // set a template that includes an arrow and the column header
            headerClicked.Column.HeaderTemplate = this.Resources["ArrowTemplate"] as DataTemplate;
            headerClicked.Tag = "DOWN";
            // see if the list is already sorted. If yes reverse the direction of sort
            System.ComponentModel.ListSortDirection direction = System.ComponentModel.ListSortDirection.Ascending;
            // Only the first sort description is checked. Example: with Family sorted ascending,
            // clicking Model sorts Model descending. A third click on any header then returns to
            // ascending.
            if (view.SortDescriptions.Count > 0)
            {
                if (view.SortDescriptions[0].Direction == System.ComponentModel.ListSortDirection.Ascending)
                {
                    direction = System.ComponentModel.ListSortDirection.Descending;
                    headerClicked.Column.HeaderTemplate = this.Resources["ArrowTemplate"] as DataTemplate;
                    headerClicked.Tag = "UP";
                }
            }
            // clear all sorts
            view.SortDescriptions.Clear();
            // The header is compared by reference, so a column matches only if its Header is the
            // same object GetString returns. A header matching none of the three leaves the view
            // unsorted after the Clear above.
            if (headerClicked.Column.Header == (object)_StringServiceManager.GetString(LocalStrings.Family))
            {
                view.SortDescriptions.Add(new SortDescription("FamilyName", direction));
            }
            else if (headerClicked.Column.Header == (object)_StringServiceManager.GetString(LocalStrings.Model))
            {
                view.SortDescriptions.Add(new SortDescription("ProductName", direction));
            }
            else if (headerClicked.Column.Header == (object)_StringServiceManager.GetString(LocalStrings.FormFactor))
            {
                // Nested property path: sorts on the form factor's StringValue, not on the form
                // factor object.
                view.SortDescriptions.Add(new SortDescription("FormFactorType.StringValue", direction));
            }
        }

        /// <summary>
        /// The sender is assumed to be an InfoPopup.
        /// </summary>
        void OnPopupShownEvent(object sender, EventArgs e)
        {
            (sender as InfoPopup).EnableCloseOnMouseLeave();
        }
    }
}
