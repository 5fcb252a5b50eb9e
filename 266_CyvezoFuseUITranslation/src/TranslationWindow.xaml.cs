using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Cyvezo.Fuse.UI.Translation
{
    /// <summary>
    /// Interaction logic for TranslationWindow.xaml
    /// </summary>
    public partial class TranslationWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Dirty drives the Save button's IsEnabled and FileName drives the label, both through
        /// bindings on this event.
        /// </summary>
        internal void NotifyChange(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public string FileName
        {
            get { return _FileName; }
            set
            {
                _FileName = value;
                NotifyChange("FileName");
            }
        }

        public bool Dirty
        {
            get { return _bDirty; }
            set
            {
                _bDirty = value;
                NotifyChange("Dirty");
            }
        }

        private const string NeedTranslation = "NEEDS-TRANSLATION";

        GridViewColumn _LastColumnClicked = null;                   // Remember last column sorted
        ListSortDirection _LastDirection = ListSortDirection.Ascending;     // Remember last sort direction

        private StringSorter _Sorter = new StringSorter();
        private List<ObjectName> _ListObjectNames;
        /// <summary>
        /// Both lists are keyed by StringID. Add throws on a duplicate key, so StringIDs in
        /// _ListObjectNames must be unique.
        /// </summary>
        private SortedList<long, string> _OriginalValues = new SortedList<long, string>();
        private SortedList<long, string> _OriginalStates = new SortedList<long, string>();

        private bool _Processing = false;

        private string _targetLanguage = "";
        private readonly IStringServiceManager _StringServiceManager;
        /// <summary>
        /// This is the language of the string file
        /// It is also the name of the string file.
        /// </summary>
        public string TargetLanguage { get => _targetLanguage; set { _targetLanguage = value; NotifyChange("TargetLanguage"); } }

        private string _FileName;
        private bool _bDirty;

        /// <summary>
        /// Constructor for TranslationWindow.
        /// It constructs objects, files staring with the selection of the language and names strings
        /// </summary>
        public TranslationWindow()
        {
            InitializeComponent();
            _StringServiceManager = ConfigMan.Instance.StrServiceManager;

            // The Language preference must exist and be a PreferenceEnum, or the next line throws.
            // Its Values feed the combo box through this DataContext.
            PreferenceEnum pref = Session.Instance.FindPreference("Language") as PreferenceEnum;
            Languages.DataContext = pref;
            Languages.SelectedValue = pref.Value;

            this.TargetLanguage = _StringServiceManager.Language;
            // The file is the target language plus .xlf under the StringFilesPath preference, so
            // language fr gives fr.xlf in that folder.
            this.FileName = Path.Combine(ConfigMan.Instance.GetAppPreference("StringFilesPath"), TargetLanguage + ".xlf");

            //Load all the user related string IDs
            //That is the ids above 0
            _ListObjectNames = (from o in _StringServiceManager.GetAllStrings()
                                where o.StringID > 0
                                select o).ToList();

            if (_OriginalValues != null)
            {
                _OriginalValues.Clear();
            }

            if (_OriginalStates != null)
            {
                _OriginalStates.Clear();
            }

            // Keep state of original values in case they select a new language.
            foreach (ObjectName o in _ListObjectNames)
            {
                // This snapshot of values and states is what Cancel restores when edits are
                // discarded or a save fails.
                _OriginalValues.Add(o.StringID, o.StringValue);
                _OriginalStates.Add(o.StringID, o.State);
            }
            items.ItemsSource = _ListObjectNames;

            GridViewColumn gvc = (items.View as GridView).Columns[0];
            // The first sort is ascending by ID, since no column has been clicked yet.
            this.Sort(gvc);
            Dirty = false;
        }

        /// <summary>
        /// This event handler Filter() will filter a collection the collection of string names/IDs based on filter
        /// </summary>
        private void Filter()
        {
            var trans = string.Empty;
            // NeedTranslation is matched against the uppercased State, so it must stay in upper
            // case.
            if (checkBoxUntranslated.IsChecked.Value) { trans = NeedTranslation; }
            // A non-empty id filter must match the whole id exactly, so "12" matches 12 but not
            // 120, and the original and translation filters are then ignored. Filtering replaces
            // ItemsSource with a new list holding the same row objects, so edits made in a
            // filtered view reach _ListObjectNames.
            if (textBoxIdFilter.Text.Length > 0)
            {
                var query = from o in _ListObjectNames
                            where o.StringID.ToString(CultureInfo.InvariantCulture) == textBoxIdFilter.Text &&
                            o.State.ToUpper(CultureInfo.InvariantCulture).Contains(trans)
                            select o;

                items.ItemsSource = query.ToList();
            }
            else
            {
                // The original and translation filters are case-insensitive substring matches
                // under the current culture. OriginalString, StringValue and State must not be
                // null here.
                var query = from o in _ListObjectNames
                            where o.OriginalString.ToUpper(CultureInfo.CurrentCulture).Contains(textBoxOriginalFilter.Text.ToUpper(CultureInfo.CurrentCulture))
                            && o.StringValue.ToUpper(CultureInfo.CurrentCulture).Contains(textBoxTranslatedFilter.Text.ToUpper(CultureInfo.CurrentCulture))
                            && o.State.ToUpper(CultureInfo.InvariantCulture).Contains(trans)
                            select o;
                items.ItemsSource = query.ToList();
            }
        }

        /// <summary>
        /// This event handler Save() saves all strings and writing the output file
        /// </summary>
        private void Save()
        {
            if (Dirty)
            {
                // save to file
                progressBar.Visibility = Visibility.Visible;
                progressBar.Minimum = progressBar.Value = 0;
                // There is one progress step per row, so the bar is full once every row has been
                // sent to the service.
                progressBar.Maximum = _ListObjectNames.Count;

                bool success = true;
                foreach (ObjectName o in _ListObjectNames)
                {
                    bool res = true;
                    // State decides which service call records the row. The comparison ignores
                    // case, so the lower-case needs-review set by the handlers matches here. Any
                    // other state goes through UpdateString.
                    if (o.State.ToUpperInvariant() == "TRANSLATED")
                    {
                        res = _StringServiceManager.TranslateString(o.StringID.ToString(CultureInfo.InvariantCulture), o.StringValue);
                    }
                    else if (o.State.ToUpperInvariant() == "NEEDS-REVIEW")
                    {
                        res = _StringServiceManager.ReviewString(o.StringID.ToString(CultureInfo.InvariantCulture), o.OriginalString, o.StringValue);
                    }
                    else // We don't know what state it is in - just update it for now.
                    {
                        res = _StringServiceManager.UpdateString(o.StringID.ToString(CultureInfo.InvariantCulture), o.StringValue);
                    }

                    if (!res)
                    {
                        MessageBox.Show("Unable to update string", "Translation", MessageBoxButton.OK, MessageBoxImage.Error);
                        success = false;
                        break;
                    }
                    else
                    {
                        progressBar.Value++;
                    }
                }

                if (success)
                {
                    if (!_StringServiceManager.Save())
                    {
                        MessageBox.Show("Unable to save file", "Translation", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {
                        Dirty = false;
                    }
                }

                // Still dirty here means the file save failed, so every row is reverted to the
                // snapshot taken at load or language switch.
                if (Dirty)
                {
                    Cancel();
                }

                // hide progress bar
                progressBar.Value = progressBar.Minimum;
                progressBar.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Sorts the list by the given column, toggling the direction when the same column is sorted again
        /// </summary>
        /// <param name="col">column to sort by</param>
        private void Sort(GridViewColumn col)
        {
            if (col != null)
            {
                // Sort the column that was clicked
                _Sorter.HeaderClicked = col;
                if (_Sorter.HeaderClicked != null)
                {
                    // Set the sort order.
                    // Sort in current direction unless table has already been sorted 
                    // on this column
                    _Sorter.Direction = ListSortDirection.Ascending;
                    // The same column as last time, when that sort was ascending, gives
                    // descending; anything else gives ascending. Clicking ID three times sorts
                    // ascending, descending, ascending.
                    if ((_Sorter.HeaderClicked == _LastColumnClicked) &&
                        (_LastDirection == ListSortDirection.Ascending))
                    {
                        _Sorter.Direction = ListSortDirection.Descending;
                    }

                    // Get the view and sort!
                    ListCollectionView dataView = (ListCollectionView)CollectionViewSource.GetDefaultView(items.ItemsSource);
                    // The default view is cast to ListCollectionView, which holds because
                    // ItemsSource is only ever assigned a List.
                    dataView.CustomSort = _Sorter;
                    items.Items.Refresh();

                    // Save column and direction in case we need to refresh sort
                    _LastColumnClicked = _Sorter.HeaderClicked;
                    _LastDirection = _Sorter.Direction;
                }
            }
        }

        /// <summary>
        /// This event handler checks if the string file is saved and prompts the user to save the file if it is not saved
        /// </summary>
        private void SavePrompt()
        {
            if (Dirty)
            {
                if (MessageBox.Show("Save changes?", "Translation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Save();
                }
                else
                {
                    Cancel();
                }
            }

            // Dirty is cleared even after a failed save, because Save has then already reverted
            // the rows.
            Dirty = false;
        }

        /// <summary>
        /// This event handler Filter() will filter a collection the collection of string names/IDs based on filter
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event data.</param>
        private void Filter(object sender, RoutedEventArgs e)
        {
            // clear all text boxes
            textBoxIdFilter.Text = textBoxOriginalFilter.Text = textBoxTranslatedFilter.Text = "";
            // Clearing the boxes already runs Filter through Filter_TextChanged for each box that
            // had text. This call covers the case where all three were already empty, such as
            // toggling Untranslated only.
            Filter();
        }

        /// <summary>
        /// This event handler saves all the string IDs when a save event is initiated
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event data.</param>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }

        /// <summary>
        /// This event handler checks the needs review box for a specific string ID if it identifies a change in a string
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event data.</param>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (!_Processing)
            {
                CheckBox chk = sender as CheckBox;
                ObjectName obj = chk.DataContext as ObjectName;
                if (obj.OriginalString != obj.StringValue)
                {
                    // Click is raised after the toggle, so false here means the box has just been
                    // cleared. Only then, and only when the text differs from the original, does
                    // State become needs-review. Dirty is set on every click.
                    if (chk.IsChecked == false) // if was already checked it is not dirty
                    {
                        // If string value changed, set to "needs-review"
                        obj.State = "needs-review";
                    }
                }
                Dirty = true;
            }
        }

        /// <summary>
        /// This event handler saves the string changes if a change to the text box is identified
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event data.</param>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_Processing)
            {
                TextBox tb = sender as TextBox;
                ObjectName obj = tb.DataContext as ObjectName;
                // Only a difference from the original sets needs-review. Typing the original text
                // back leaves State unchanged, and any edit sets Dirty.
                if (obj.OriginalString != obj.StringValue)
                {
                    // If string value changed, set to "needs-review"
                    obj.State = "needs-review";
                }
                Dirty = true;
            }
        }

        /// <summary>
        /// This event handler sets the flow directon base the checkbo and saves the flow direction
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event data.</param>
        private void rightToLeft_Click(object sender, RoutedEventArgs e)
        {
            // Get flow direction
            var chk = sender as CheckBox;
            if (chk == null)
                return;

            if (chk.IsChecked.Value)
            {
                // Only the filter bar and the list flip; the language bar keeps its direction.
                translationBar.FlowDirection = FlowDirection.RightToLeft;
                items.FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                translationBar.FlowDirection = FlowDirection.LeftToRight;
                items.FlowDirection = FlowDirection.LeftToRight;
            }
        }

        /// <summary>
        /// On Closing is called by the system and is responsible for checking that changes are saved
        /// </summary>
        /// <param name="e">Event data.</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (Dirty)
            {
                switch (MessageBox.Show("Save before closing?", "Translation", MessageBoxButton.YesNoCancel))
                {
                    case MessageBoxResult.Yes:
                        // A failed save reverts the rows inside Save, and the window still closes.
                        Save();
                        break;
                    case MessageBoxResult.Cancel:
                        e.Cancel = true;
                        break;
                    case MessageBoxResult.No:
                        // The rows are reverted to the snapshot so discarded edits do not stay in
                        // the row objects.
                        Cancel();
                        break;
                    default:
                        break;
                }
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// Resets to the original data in case of a cancel
        /// </summary>
        private void Cancel()
        {
            // reset data to orignal
            foreach (ObjectName o in _ListObjectNames)
            {
                // Every row has a snapshot entry because both lists are filled from
                // _ListObjectNames itself. A row without one would make this indexer throw
                // KeyNotFoundException.
                o.StringValue = _OriginalValues[o.StringID];
                o.State = _OriginalStates[o.StringID];
            }
        }

        /// <summary>
        /// Handles clicks inside the list. A click on a column header sorts by that column.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event data.</param>
        private void items_Click(object sender, RoutedEventArgs e)
        {
            // ButtonBase.Click also bubbles up from the Edit buttons and Review check boxes. Only
            // a header click has a GridViewColumnHeader as its source.
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked != null)
                this.Sort(headerClicked.Column);
        }

        #region Private event handlers

        /// <summary>
        /// On Text Changed it will filter the collection
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event data.</param>
        private void Filter_TextChanged(object sender, TextChangedEventArgs e)
        {
            Filter();
        }

        /// <summary>
        /// On Selection changed it will prompt to save any changes before switching language
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event data.</param>
        private void Languages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Pending edits are saved or reverted first, so the snapshot below is taken from data
            // with no unsaved changes.
            SavePrompt();

            // While this is set, the TextChanged and CheckBox handlers neither change State nor
            // set Dirty, so updates during the switch are not taken as user edits.
            _Processing = true;

            _OriginalValues.Clear();
            _OriginalStates.Clear();

            // Keep state of original values in case they select a new language.
            foreach (ObjectName o in _ListObjectNames)
            {
                _OriginalValues.Add(o.StringID, o.StringValue);
                _OriginalStates.Add(o.StringID, o.State);
            }

            ComboBox cb = sender as ComboBox;
            var pref = Session.Instance.FindPreference("Language") as PreferenceEnum;
            if (cb.SelectedValue != null)
            {
                pref.Value = cb.SelectedValue as PreferenceValue;
            }

            // This is read after the preference assignment above, and the file name below is
            // derived from it.
            TargetLanguage = _StringServiceManager.Language;
            FileName = Path.Combine(ConfigMan.Instance.GetAppPreference("StringFilesPath"), TargetLanguage + ".xlf");

            _Processing = false;
            Dirty = false;
        }

        /// <summary>
        /// On Click of the edit button it will show the Edit window used for editing the strings in the table
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event data.</param>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            ObjectName obj = btn.DataContext as ObjectName;

            EditWindow win = new EditWindow
            {
                OriginalString = obj.OriginalString,
                TranslatedString = obj.StringValue
            };
            bool? result = win.ShowDialog();
            if (result == true)
            {
                // The new text is copied only when OK was pressed. This method sets neither State
                // nor Dirty itself.
                obj.StringValue = win.TranslatedString;
            }
        }

        #endregion
    }
}
