/*
 * A WPF user control for managing stand-alone patient records. It shows a tree of patients and
 * sessions, a search panel, and four tabs; the selected tab decides which reusable sub-page fills
 * mainFrame. Tree clicks, search hits and static ShowData calls all pass through SetCurrentData,
 * which sets the current patient, session, audiogram and storage item on the shared SADomain
 * singleton; NavigateTo then maps the record's type to a tab. CanProceed and SafeToClose ask to
 * save, discard or cancel before dirty data is left behind. Static members let other pages drive
 * the control, and patients move in and out through a dsSADataUpdated data set read from XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.StandaloneDomain;
using CyveZo.Fuse.StandaloneDomain.DataStorage;
using CyveZo.Fuse.UI.CustomControls.StandaloneModeControl;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using CyveZo.Fuse.Support;
using System.Windows.Markup;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Interaction logic for StandAloneModeControl.xaml
    /// </summary>
    public partial class StandAloneModeControl : UserControl
    {
        /// <summary>
        /// This holds the domain singleton read at construction. The static helpers read
        /// SADomain.Instance each time instead of using this field.
        /// </summary>
        internal SADomain _saDomain = SADomain.Instance;

        /// <summary>
        /// This must equal the property name the domain reports in PropertyChanged, because
        /// _saDomain_PropertyChanged compares the two strings exactly.
        /// </summary>
        internal const string CurrentPatient = "CurrentPatient";

        /// <summary>
        /// Both static fields refer to the same ColorResource.Instance. The brush, style and image
        /// properties below read and write through colors, so a value set on one control is seen by
        /// every control.
        /// </summary>
        public static ColorResource AllColors = ColorResource.Instance;
        internal static ColorResource colors = ColorResource.Instance;

        /// <summary>
        /// Each sub-page is built once per control and swapped into mainFrame by
        /// NavTab_SelectionChanged, so a page keeps its state while other tabs are shown.
        /// </summary>
        SASubPage_Welcome subWelcome = new SASubPage_Welcome();
        SASubPage_Profile subProfile = new SASubPage_Profile();
        /// <summary>
        /// The audiogram page is the only sub-page that gets the configured string service manager
        /// at construction.
        /// </summary>
        SASubPage_Audiogram subAGHI = new SASubPage_Audiogram(ConfigMan.Instance.StrServiceManager);
        SASubPages_Sessions subSessions = new SASubPages_Sessions();

        /// <summary>
        /// This is filled only by a session-date search. It maps each matching patient to its first
        /// session on that day, so choosing the patient in the results selects that session
        /// instead. Every search replaces it.
        /// </summary>
        Dictionary<SAPatient, SASession> _PatientSessionResultDictionary = new Dictionary<SAPatient, SASession>();

        /// <summary>
        /// While this is true, TreeView_SelectedItemChanged returns at once, so tree selection
        /// changes neither reset the current data nor switch tabs.
        /// </summary>
        internal static bool SuspendAutoNavigation;
        /// <summary>
        /// CanProceed and SafeToClose raise this just before saving, and only when the current
        /// audiogram is dirty, so a subscriber can write pending audiogram edits into the model
        /// first.
        /// </summary>
        internal static EventHandler OnAudiogramUpdateRequest;
        /// <summary>
        /// ShowData raises this static event; each constructed control subscribes its OnShowItem to
        /// it.
        /// </summary>
        private static EventHandler OnShowData;
        /// <summary>
        /// Validate checks these controls for binding errors. ValidateNewPatient reads index 0 as
        /// the last-name TextBox and index 1 as the first-name TextBox, so the list needs at least
        /// two TextBoxes in that order.
        /// </summary>
        internal static List<DependencyObject> ForValidation = new List<DependencyObject>();
        #region Public/Protected Methods

        public StandAloneModeControl()
        {
            // This registers the LocalStrings resource IDs under the "SAModeControl" key before
            // the XAML is loaded.
            SADomain.Instance.AddStrings("SAModeControl", typeof(LocalStrings));
            InitializeComponent();
            // Color defaults come after InitializeComponent, because FindResource in
            // InitializeColorDefaults looks up resources that the XAML provides.
            InitializeColorDefaults();
            
            // A patient already current from earlier use is reloaded in full, so the control
            // starts from stored values rather than leftover in-memory edits.
            if (_saDomain.CurrentPatient != null)
            {
                _saDomain.CurrentPatient.ReloadAll();
            }

            // The info panel shows a fixed translated text until a patient becomes current;
            // _saDomain_PropertyChanged swaps in the name afterwards.
            infoPanelText.Content = SADomain.TranslateString("3670");
            _saDomain.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(_saDomain_PropertyChanged);
            // The welcome page is shown first, and EvaluateTabs disables tabs 1 to 3 when no
            // patient is current.
            mainFrame.Content = subWelcome;
            EvaluateTabs();
            // With this DataContext, bindings on infoPanelDate resolve against this control's
            // properties, such as InfoPanelDate.
            infoPanelDate.DataContext = this;

            CollapseSearchSection();

            // Removing before adding keeps this instance's handler from being attached twice to
            // the static event.
            OnShowData -= OnShowItem;
            OnShowData += OnShowItem;
            // Deleting a session on the sessions page sends the tabs back to the welcome page
            // through subSessions_SessionDeleted.
            subSessions.SessionDeletedEvent += new EventHandler(subSessions_SessionDeleted);
            subWelcome.NewPatientEvent += OnNewPatientEvent;
        }

        #endregion

        #region InfoPanelDate Property

        /// <summary>
        /// The default is today's long date string, computed once when the type's static fields are
        /// initialized. A control left open past midnight keeps the earlier date unless
        /// InfoPanelDate is set.
        /// </summary>
        public static readonly DependencyProperty InfoPanelDateProperty = DependencyProperty.Register("InfoPanelDate", typeof(string), typeof(StandAloneModeControl), new UIPropertyMetadata(DateTime.Now.ToLongDateString()));

        /// <summary>
        /// This builds an unsaved patient flagged IsNewPatient, with both dates set to now and
        /// empty names, makes it current and selects the Profile tab (index 1). Because its ID has
        /// not been assigned by a save, choosing No in CanProceed discards it through
        /// ShowData(null).
        /// </summary>
        private void OnNewPatientEvent(object sender, EventArgs e)
        {
            var newPatient = new SAPatient() { IsNewPatient = true };
            newPatient.CreateDate = newPatient.LastVisitDate = DateTime.Now;
            newPatient.FirstName = newPatient.LastName = string.Empty;
            _saDomain.CurrentPatient = newPatient;
            NavTab.SelectedIndex = 1;
        }

        /// <summary>
        /// Patient name needs to be display at the bottom
        /// </summary>
        private void _saDomain_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to the current patient matters here; other domain property changes are
            // ignored.
            if (e.PropertyName == CurrentPatient)
            {
                if (_saDomain.CurrentPatient == null)
                {
                    infoPanelText.Content = SADomain.TranslateString("3670");
                    return;
                }

                // The panel text is built as last name, middle initial, first name, then the
                // patient number in parentheses, with each part skipped when empty. Example: last
                // "Smith ", middle "anne", first "John", number "42" gives "Smith a John (42)".
                // Without a number, the trailing space stays.
                string lName = _saDomain.CurrentPatient.LastName.Trim();
                string mName = "";
                if (!string.IsNullOrEmpty(_saDomain.CurrentPatient.MiddleName))
                {
                    mName = _saDomain.CurrentPatient.MiddleName.Trim();
                    // A whitespace-only middle name trims to empty, so this length test keeps
                    // Substring from running on an empty string.
                    if (mName.Length > 0)
                        mName = mName.Substring(0, 1);
                }
                string fName = "";
                if (!string.IsNullOrEmpty(_saDomain.CurrentPatient.FirstName))
                {
                    fName = _saDomain.CurrentPatient.FirstName.Trim();
                }
                string pID = "";
                if (!string.IsNullOrEmpty(_saDomain.CurrentPatient.PatientNumber))
                {
                    pID = _saDomain.CurrentPatient.PatientNumber.Trim();
                }
                string content = "";
                if (lName.Length > 0)
                {
                    content = content + lName + " ";
                }

                if (mName.Length > 0)
                {
                    content = content + mName + " ";
                }

                if (fName.Length > 0)
                {
                    content = content + fName + " ";
                }

                if (pID.Length > 0)
                {
                    content = string.Format("{0}({1})", content, pID);
                }

                infoPanelText.Content = content;

            }
        }

        public string InfoPanelDate
        {
            get
            {
                return (string)GetValue(InfoPanelDateProperty);
            }
            set
            {
                SetValue(InfoPanelDateProperty, value);
            }
        }
        #endregion

        #region Showing Data in the UI (Dispatch data to tabs or tab containers, Route tab change Events, Check nav permissions and set nav controls state)

        /// <summary>
        /// This brush property and the style and image properties that follow are pass-throughs to
        /// the shared ColorResource. They hold no per-control state, so setting them restyles every
        /// control that uses ColorResource.Instance.
        /// </summary>
        public Brush HeaderBrush
        {
            get { return colors.HeaderBrush; }
            set { colors.HeaderBrush = value; }
        }

        public Brush HeaderBorderBrush
        {
            get { return colors.HeaderBorderBrush; }
            set { colors.HeaderBorderBrush = value; }
        }

        public Brush DividerBrush
        {
            get { return colors.DividerBrush; }
            set { colors.DividerBrush = value; }
        }

        public Brush IsPressedBrush
        {
            get { return colors.IsPressedBrush; }
            set { colors.IsPressedBrush = value; }
        }

        public Style LightBackgroundStyle
        {
            get { return colors.LightBackgroundStyle; }
            set { colors.LightBackgroundStyle = value; }
        }

        public Style DarkBackgroundStyle
        {
            get { return colors.DarkBackgroundStyle; }
            set { colors.DarkBackgroundStyle = value; }
        }

        public Style MenuTabItemStyle
        {
            get { return colors.MenuTabItemStyle; }
            set { colors.MenuTabItemStyle = value; }
        }

        public Style InfoPanelStyle
        {
            get { return colors.InfoPanelStyle; }
            set { colors.InfoPanelStyle = value; }
        }

        public Style UIExpanderStyle
        {
            get { return colors.UIExpanderStyle; }
            set { colors.UIExpanderStyle = value; }
        }

        public Style ConfirmationStyle
        {
            get { return colors.ConfirmationStyle; }
            set { colors.ConfirmationStyle = value; }
        }

        public Style GroupBoxRightEarStyle
        {
            get { return colors.GroupBoxRightEarStyle; }
            set { colors.GroupBoxRightEarStyle = value; }
        }

        public Style GroupBoxLeftEarStyle
        {
            get { return colors.GroupBoxLeftEarStyle; }
            set { colors.GroupBoxLeftEarStyle = value; }
        }

        public ImageSource LaunchJALLERIXImage
        {
            get { return colors.LaunchJALLERIXImage; }
            set { colors.LaunchJALLERIXImage = value; }
        }

        public ImageSource BrandLogo
        {
            get { return colors.BrandLogo; }
            set { colors.BrandLogo = value; }
        }

        public ImageSource ProductImageRight
        {
            get { return colors.RightProductImage; }
            set { colors.RightProductImage = value; }
        }

        public ImageSource ProductImageLeft
        {
            get { return colors.LeftProductImage; }
            set { colors.LeftProductImage = value; }
        }

        /// <summary>
        /// Null clears the tree selection and returns to the welcome tab. Otherwise the record
        /// first becomes current data. When the target is already selected, setting IsSelected
        /// would change nothing, so NavigateTo is called directly. When it is not selected, it is
        /// marked selected; for a patient, this method then does no navigation of its own.
        /// </summary>
        private void SetSelectedItemInTree(object item)
        {
            if (item == null)
            {
                ClearTreeSelections();
                NavigateTo(null);
                return;
            }
            // An item that is not an IStandaloneRecord becomes null here, which clears the current
            // patient.
            SetCurrentData(item as IStandaloneRecord);

            SAPatient patient = _saDomain.CurrentPatient;

            if (item is SAPatient)
            {
                if (patient.IsSelected)
                {
                    NavigateTo(patient);
                    return;
                }
                patient.IsSelected = true;
            }
            else
            {
                // For session-level items the current session's node is checked. If it is not
                // selected yet, the patient node is expanded so the session becomes visible, and
                // the session is selected.
                if (patient.CurrentSession.IsSelected)
                {
                    NavigateTo(item);
                    return;
                }
                else
                {
                    patient.IsExpanded = true;
                    patient.CurrentSession.IsSelected = true;
                }

                // Only session items navigate directly on this path; other non-patient items rely
                // on the selection set just above.
                if (item is ISASessionItem)
                {
                    NavigateTo(item);
                }
            }
        }

        /// <summary>
        /// Each tree selection replaces the current data and switches the tab by the item's type. A
        /// null new value clears the current patient and returns to the welcome tab. EvaluateTabs
        /// runs last, so the tab enable state matches the patient just set.
        /// </summary>
        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (SuspendAutoNavigation)
                return;

            SetCurrentData(e.NewValue as IStandaloneRecord);
            NavigateTo(e.NewValue);

            if (e.NewValue is SAPatient)
            {
                _saDomain.CurrentPatient.IsExpanded = true;
            }

            EvaluateTabs();
        }

        /// <summary>
        /// This walks only the top-level tree items and stops after clearing the first selected
        /// patient, or that patient's selected current session. At most one flag is cleared per
        /// call.
        /// </summary>
        private void ClearTreeSelections()
        {
            foreach (var item in tvData.Items)
            {

                if (item is SAPatient)
                {
                    var patient = item as SAPatient;
                    if (patient.IsSelected)
                    {
                        patient.IsSelected = false;
                        return;
                    }

                    if (patient.CurrentSession != null && patient.CurrentSession.IsSelected)
                    {
                        patient.CurrentSession.IsSelected = false;
                        return;
                    }
                }
            }
        }

        public event EventHandler SALaunchJALLERIX;

        private void tvData_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete pressed in the tree runs the delete-patient path, even when a session node is
            // selected.
            if (e.Key == Key.Delete)
            {
                btnDeletePatient_Click(sender, e);
            }

        }

        private void txtSearchTerm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Null event args are fine here, because FindButton_Click never reads its
                // arguments.
                FindButton_Click(this, null);
            }
        }

        private void txtSearchTerm_TextChanged(object sender, TextChangedEventArgs e)
        {
            DateTime dt;
            // Text that parses as a date under the current culture switches the search mode to
            // session date automatically. Text that does not parse leaves the chosen mode alone.
            if (DateTime.TryParse(txtSearchTerm.Text, out dt))
            {
                rdoSessionDate.IsChecked = true;
            }
        }

        private void lvResults_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a selection that adds exactly one item is acted on; deselection and
            // multi-select changes are ignored.
            if (e.AddedItems == null || e.AddedItems.Count != 1)
                return;

            // A patient found by session-date search maps to its matching session, so the tree and
            // tabs jump to that session rather than the patient's profile.
            if (_PatientSessionResultDictionary.Count > 0 && _PatientSessionResultDictionary.ContainsKey(e.AddedItems[0] as SAPatient))
            {
                SetSelectedItemInTree(_PatientSessionResultDictionary[e.AddedItems[0] as SAPatient]);
            }
            else
            {
                SetSelectedItemInTree(e.AddedItems[0]);
            }
        }

        private void resultClose_Click(object sender, RoutedEventArgs e)
        {
            CollapseSearchSection();
            txtSearchTerm.Text = string.Empty;
            txtSearchTerm.Focus();
        }

        /// <summary>
        /// Name searches match a lowercase substring of FirstName or LastName against the
        /// lowercased term. A date search requires the term to convert to a date and matches
        /// patients with any session created on that calendar day.
        /// </summary>
        private void FindButton_Click(object sender, RoutedEventArgs e)
        {
            List<SAPatient> searchResult = new List<SAPatient>();
            // The session map is rebuilt on every search, so entries left from an earlier date
            // search cannot redirect hits from a name search.
            _PatientSessionResultDictionary = new Dictionary<SAPatient, SASession>();
            //first name
            if (rdoFirstName.IsChecked == true)
            {
                // An empty term is contained in every name, so this would return all patients; the
                // blank-term check below empties the list afterwards.
                searchResult = SADomain.Instance.PatientList.ToList().FindAll(p => p.FirstName.ToLower().Contains(txtSearchTerm.Text.ToLower()));
            }
            //last name
            else if (rdoLastName.IsChecked == true)
            {
                searchResult = SADomain.Instance.PatientList.ToList().FindAll(p => p.LastName.ToLower().Contains(txtSearchTerm.Text.ToLower()));
            }
            //Session date
            else if (rdoSessionDate.IsChecked == true)
            {
                // Any exception in this block, whether from the date conversion or while scanning
                // sessions, ends the scan with the invalid-date message. Patients added before the
                // exception remain in the results.
                try
                {
                    DateTime selectDate = Convert.ToDateTime(txtSearchTerm.Text);
                    foreach (SAPatient pat in SADomain.Instance.PatientList)
                    {//does any session date equal this date. Exact match required.
                        if (pat.Sessions.ToList().Exists(p => p.CreateDate.Value.Date == selectDate.Date))
                        {
                            searchResult.Add(pat);
                            //adding similar pattern set as per first name and last name
                            SASession session = pat.Sessions.ToList().First(p => p.CreateDate.Value.Date == selectDate.Date);
                            _PatientSessionResultDictionary.Add(pat, session);

                        }
                    }
                }
                catch
                {
                    ShowMessage(SADomain.GetUIString(LocalStrings.InvalidDateEntry), SADomain.GetUIString(LocalStrings.InvalidEntry), MessageBoxButtonOptions.OK, DialogImages.Error);
                }
            }

            // An empty or whitespace-only term always gives zero results, shown as "0 Results for
            // " in the header.
            if (txtSearchTerm.Text.Trim() == string.Empty)
            {
                searchResult = new List<SAPatient>();
            }

            ShowSearchSection(searchResult, txtSearchTerm.Text);
        }

        /// <summary>
        /// Index 1 shows the profile page, 2 the sessions page and 3 the audiogram page. Any other
        /// index, including 0 and -1, shows the welcome page and clears the tree selection.
        /// </summary>
        private void NavTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (NavTab.SelectedIndex)
            {
                case 1:
                    mainFrame.Content = subProfile;
                    break;
                case 2:
                    mainFrame.Content = subSessions;
                    break;
                case 3:
                    mainFrame.Content = subAGHI;
                    break;
                default:
                    mainFrame.Content = subWelcome;
                    SetSelectedItemInTree(null);
                    break;
            }            
        }

        /// <summary>
        /// A click on a tab other than the selected one is handled here. Moving to the first tab
        /// needs CanProceed's approval; marking the event handled cancels the click. Other tabs are
        /// selected without a save prompt.
        /// </summary>
        private void NavTab_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TabItem source = e.Source as TabItem;
            TabControl tabs = sender as TabControl;

            if (source == null || tabs == null)
                return;

            if (tabs.SelectedItem == source)
                return;

            if (tabs.Items.IndexOf(source) == 0 && !CanProceed())
            {
                e.Handled = true;
                return;
            }

            tabs.SelectedItem = source;
        }

        /// <summary>
        /// When the arrow key comes from the first tab item, CanProceed decides whether the move
        /// goes ahead. Other keys and tabs pass through unchanged.
        /// </summary>
        private void NavTab_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TabItem source = e.Source as TabItem;
            TabControl tabs = sender as TabControl;

            if (source == null || tabs == null)
                return;

            if (e.Key == Key.Left || e.Key == Key.Right)
            {
                if (tabs.Items.IndexOf(source) == 0)
                {
                    e.Handled = !CanProceed();
                }
            }
        }

        /// <summary>
        /// Launching needs a current patient, and any unsaved changes must be settled through
        /// CanProceed.
        /// </summary>
        private void bLaunchFitting_Click(object sender, RoutedEventArgs e)
        {
            if (_saDomain.CurrentPatient == null)
            {
                ShowMessage(SADomain.GetUIString(LocalStrings.NoPatientSelectedText), SADomain.GetUIString(LocalStrings.NoPatientSelectedCaption),
                    MessageBoxButtonOptions.OK, DialogImages.Error);
                return;
            }

            // IsNewPatient is read before CanProceed, which may save or reload the patient. A new
            // patient is then shown through ShowData so the tree and tabs point at it before
            // launch.
            bool isNew = _saDomain.CurrentPatient.IsNewPatient;

            if (CanProceed())
            {
                if (isNew)
                    ShowData(_saDomain.CurrentPatient);

                LaunchFitting();
            }
        }

        /// <summary>
        /// This gates a mouse press on a tree item. A press whose source is the ItemsPresenter is
        /// left alone. With no selection or no current patient the item is selected at once.
        /// Otherwise CanProceed must approve, and marking the event handled keeps the selection
        /// from changing.
        /// </summary>
        private void OnBeforeSelectionChange(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is ItemsPresenter)
                return;

            TreeViewItem item = sender as TreeViewItem;

            if (tvData.SelectedItem == null || _saDomain.CurrentPatient == null)
            {
                item.IsSelected = true;
                return;
            }

            if (CanProceed())
            {
                item.IsSelected = true;
                return;
            }

            e.Handled = true;
        }

        #endregion

        #region insert patient, delete patient or delete session, export patient, import patient handlers

        private void btnDeletePatient_Click(object sender, RoutedEventArgs e)
        {
            if (_saDomain.CurrentPatient != null)
            {
                // The confirmation string with the patient's name appended, for example "... [
                // John Smith ]", is passed as the caption argument, and the warning string as the
                // text.
                String strText = SADomain.GetUIString(LocalStrings.PatientDeleteConfirm);
                strText = strText + " [ " + _saDomain.CurrentPatient.FirstName + " " + _saDomain.CurrentPatient.LastName + " ]";
                if (ShowMessage(SADomain.GetUIString(LocalStrings.PatientDeleteWarning), strText, (MessageBoxButtonOptions.Yes | MessageBoxButtonOptions.No), DialogImages.Question) == MessageBoxButtonOptions.Yes)
                {
                    //just delete , the tree view list & data in DB will be updated.
                    _saDomain.CurrentPatient.Delete();
                    // After deletion the current patient is cleared, and tab 0 brings back the
                    // welcome page.
                    SetCurrentData(null);
                    NavTab.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// A right-click selects the clicked tree item, so context-menu commands that read the
        /// current patient or session act on that item.
        /// </summary>
        private void Session_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem item = sender as TreeViewItem;
            if(item!= null)
                item.IsSelected = true;            
        }

        private void cmDeleteSession_Click(object sender, RoutedEventArgs e)
        {
            if(DeleteSessionMisc())
                NavTab.SelectedIndex = 0;
        }

        /// <summary>
        /// This returns true only when a current patient and session exist, the user answers Yes,
        /// and Delete has run. With no session it shows a warning and returns false. With no
        /// patient, or when the user declines, it returns false silently.
        /// </summary>
        internal static bool DeleteSessionMisc()
        {
            string strText;
            SADomain sa = SADomain.Instance;
            if (sa.CurrentPatient != null)
            {
                if (sa.CurrentPatient.CurrentSession == null)
                {
                    strText = SADomain.GetUIString(LocalStrings.InvalidEntry);
                    ShowMessage(SADomain.GetUIString(LocalStrings.NoSessionSelected), strText, MessageBoxButtonOptions.OK, DialogImages.Warning);
                    return false;
                }
                else
                {
                    strText  = SADomain.GetUIString(LocalStrings.DeleteSessionConfirm);
                    if (ShowMessage(SADomain.GetUIString(LocalStrings.SessionDeleteWarning), strText, (MessageBoxButtonOptions.Yes | MessageBoxButtonOptions.No), DialogImages.Question) == MessageBoxButtonOptions.Yes)
                    {
                        //just delete , the tree view list & data in DB will be updated.
                        sa.CurrentPatient.CurrentSession.Delete();
                        // This clears the whole current patient, not just the deleted session.
                        SetCurrentData(null);
                        return true;
                    }
                }
            }
            return false;
        }

        private void subSessions_SessionDeleted(object sender, EventArgs e)
        {
            // The tab switch is queued on the dispatcher, so it runs after the sessions page's
            // event-raising code has finished.
            this.Dispatcher.BeginInvoke(new Action(
                () =>
                {
                    NavTab.SelectedIndex = 0;
                }
            ));
        }

        private void cmExportPatient_Click(object sender, RoutedEventArgs e)
        {
            if (_saDomain.CurrentPatient != null)
            {
                dsSADataUpdated ds = ExportPatients(new List<SAPatient>(new SAPatient[] { _saDomain.CurrentPatient }));
            }
        }

        /// <summary>
        /// Each patient adds its rows to one shared data set through ConvertToDS(ref ds). An empty
        /// list gives an empty data set.
        /// </summary>
        internal static dsSADataUpdated ExportPatients(List<SAPatient> patients)
        {
            dsSADataUpdated ds = new dsSADataUpdated();
            foreach(SAPatient p in patients)
            {
                p.ConvertToDS(ref ds);
            }
            return ds;
        }

        /// <summary>
        /// This reads the file into a data set, with DTDs ignored and no XmlResolver, so no
        /// external DTD or entity is fetched. Each patient row is converted, saved and added to
        /// PatientList when absent. A row that converts to null sets the result to false but the
        /// loop goes on. A row that throws is logged and skipped, and the result is left as it was.
        /// </summary>
        internal static bool ImportPatients(string filePath)
        {
            bool result = true;
            string errorString = "Error in StandAloneModeControl::ImportPatients" + Environment.NewLine;
            string strLogString;

            try
            {
                dsSADataUpdated ds = new dsSADataUpdated();
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (FileStream stream = File.OpenRead(filePath))
                using (XmlReader reader = XmlReader.Create(stream, settings))
                {
                    ds.ReadXml(reader);
                }
                dsSADataUpdated.TPatientDataTable tableP = ds.TPatient;
                SAPatient newPatient = null;
                foreach(dsSADataUpdated.TPatientRow pr in tableP.Rows)
                {
                    try
                    {
                        newPatient = SAPatient.ConvertDStoSAPatient(pr, ds);
                        if(newPatient == null)
                        {
                            result = false;
                            continue;
                        }
                        // When a patient has sessions, its first session becomes current, and that
                        // session's audiogram, if present, becomes the current audiogram before
                        // saving.
                        if(newPatient.Sessions != null && newPatient.Sessions.Count > 0 && newPatient.Sessions[0] != null)
                        {
                            newPatient.CurrentSession = newPatient.Sessions[0];
                            if(newPatient.CurrentSession.Audiogram != null)
                            {
                                newPatient.CurrentAudiogram = newPatient.CurrentSession.Audiogram;
                            }
                        }
                        newPatient.Save(true);
                        if(newPatient != null && !SADomain.Instance.PatientList.Contains(newPatient))
                            SADomain.Instance.PatientList.Add(newPatient);
                    }
                    catch (Exception ex)
                    {
                        strLogString = errorString + ex.ToString() + "Failed to import Patient " + pr.FirstName + " " + pr.LastName + Environment.NewLine + ex.ToString();
                        Logger.LogData(strLogString);
                    }
                }
                // The last value held by newPatient becomes current. Example: rows A and B where B
                // converts to null makes the current patient null, and nothing is shown. If B
                // throws instead, A stays current and is shown.
                SADomain.Instance.CurrentPatient = newPatient;
                if(newPatient != null)
                    ShowData(newPatient);
            }            
            catch (Exception ex)
            {
                // A failure to open or parse the file, or any error outside the per-row handler,
                // is logged and returns false.
                strLogString = errorString + ex.ToString();
                Logger.LogData(strLogString);
                return false;
            }
            return result;
        }
        #endregion

        #region Show data logic and helper methods

        /// <summary>
        /// ShowData passes the record to display as the sender.
        /// </summary>
        private void OnShowItem(object sender, EventArgs e)
        {
            SetSelectedItemInTree(sender);
        }

        /// <summary>
        /// Null selects the welcome tab. Otherwise the runtime type name picks the tab. Any other
        /// name, SAStorageItem included, leaves the tab unchanged, and so would a subclass with a
        /// different name.
        /// </summary>
        private void NavigateTo(object target)
        {
            if (target == null)
            {
                NavTab.SelectedIndex = 0;
                return;
            }

            Type type = target.GetType();

            switch (type.Name)
            {
                case "SAPatient":
                    NavTab.SelectedIndex = 1;
                    break;
                case "SASession":
                    NavTab.SelectedIndex = 2;
                    break;
                case "SAAudiogram":
                    NavTab.SelectedIndex = 3;
                    break;
            }
        }

        /// <summary>
        /// This assumes NavTab has at least four items. Tabs 1 to 3 are enabled only while a
        /// patient is current, so it must be rerun after the current patient changes.
        /// </summary>
        private void EvaluateTabs()
        {
            bool hasPatient = true;

            if (_saDomain.CurrentPatient == null)
            {
                hasPatient = false;
            }

            ((TabItem)NavTab.Items[1]).IsEnabled = hasPatient;
            ((TabItem)NavTab.Items[2]).IsEnabled = hasPatient;
            ((TabItem)NavTab.Items[3]).IsEnabled = hasPatient;
        }

        /// <summary>
        /// This static entry point lets code without a reference to the control show a record. It
        /// does nothing when no control has subscribed.
        /// </summary>
        internal static void ShowData(object data)
        {
            if (OnShowData != null)
            {
                OnShowData(data, null);
            }
        }

        /// <summary>
        /// Null clears the current patient. Otherwise the previous patient's session, audiogram and
        /// storage item are reset first, so picks from that patient do not linger. The record's
        /// type name then decides how the patient and its current items are resolved. An unlisted
        /// type leaves the patient current with those items cleared.
        /// </summary>
        internal static void SetCurrentData(IStandaloneRecord data)
        {
            SADomain domain = SADomain.Instance;

            //reset current for data navigation
            if (data == null)
            {
                domain.CurrentPatient = null;
                return;
            }
            else
            {
                if(domain.CurrentPatient != null)
                {
                    domain.CurrentPatient.CurrentStorageItem = null;
                    domain.CurrentPatient.CurrentAudiogram = null;
                    domain.CurrentPatient.CurrentSession = null;
                }
            }

            Type dataType = data.GetType();

            switch (dataType.Name)
            {
                case "SAPatient":
                    SAPatient p = data as SAPatient;
                    // A selected patient is reloaded before it becomes current, and its session is
                    // cleared so the profile is not tied to any one session.
                    p.Reload();
                    domain.CurrentPatient = p;
                    domain.CurrentPatient.CurrentSession = null;
                    break;
                case "SASession":
                    SASession l = data as SASession;
                    domain.CurrentPatient = domain.GetPatient(l.PatientID);
                    domain.CurrentPatient.CurrentSession = l;
                    // A session gets the patient's latest audiogram, which need not belong to that
                    // session.
                    domain.CurrentPatient.CurrentAudiogram = domain.CurrentPatient.GetLatestAudiogram();
                    break;
                case "SAStorageItem":
                    SAStorageItem i = data as SAStorageItem;
                    // A storage item resolves upward: its SessionID finds the session, and the
                    // session's PatientID finds the patient.
                    SASession s = domain.GetSession(i.SessionID);
                    p = domain.GetPatient(s.PatientID);
                    domain.CurrentPatient = p;
                    domain.CurrentPatient.CurrentSession = s;
                    domain.CurrentPatient.CurrentStorageItem = i;
                    domain.CurrentPatient.CurrentAudiogram = p.GetLatestAudiogram();
                    break;

                case "SAAudiogram":
                    SAAudiogram a = data as SAAudiogram;
                    s = domain.GetSession(a.SessionID);
                    p = domain.GetPatient(s.PatientID);
                    domain.CurrentPatient = p;
                    domain.CurrentPatient.CurrentSession = s;
                    domain.CurrentPatient.CurrentAudiogram = a;
                    break;

            }
        }

        /// <summary>
        /// A confirmation is asked only when deletion would cascade: a patient that has sessions,
        /// or a session that has children. Every other case returns true without asking.
        /// </summary>
        internal static bool CanDeleteData(IStandaloneRecord item)
        {
            Type type = item.GetType();

            switch (type.Name)
            {
                case "SAPatient":
                    if ((item as SAPatient).Sessions.Count() > 0)
                        return Confirm(SADomain.GetUIString(LocalStrings.PatientDeleteConfirm), SADomain.GetUIString(LocalStrings.CascadeDeleteWarning));
                    break;
                case "SASession":
                    if ((item as SASession).Children.Count() > 0)
                        return Confirm(SADomain.GetUIString(LocalStrings.SessionDeleteConfirm), SADomain.GetUIString(LocalStrings.CascadeDeleteWarning));
                    break;
            }

            return true;
        }

        /// <summary>
        /// This returns true only when the dialog result is Yes; any other result counts as a
        /// refusal.
        /// </summary>
        private static bool Confirm(object message, object caption)
        {
            return ShowMessage(message, caption, MessageBoxButtonOptions.No | MessageBoxButtonOptions.Yes, DialogImages.Question) == MessageBoxButtonOptions.Yes;
        }
        #endregion

        #region Validation of new patient fields and check navigation on changed data

        /// <summary>
        /// Name text is copied into the patient first. Then the first error message of each control
        /// that still has binding errors is gathered, one per line, into the thrown exception.
        /// CanProceed catches it and shows it as a save failure.
        /// </summary>
        internal static void Validate()
        {
            ValidateNewPatient();
            if (ForValidation.Exists(c => Validation.GetErrors(c).Count > 0))
            {
                StringBuilder sb = new StringBuilder();
                ForValidation.FindAll(c => Validation.GetErrors(c).Count > 0).ForEach(d => sb.AppendLine(Validation.GetErrors(d)[0].ErrorContent.ToString()));
                throw new Exception(sb.ToString());
            }
        }

        /// <summary>
        /// Non-blank text clears the validation error on the TextBox's Text binding and is written
        /// straight onto the current patient: index 0 sets LastName, index 1 sets FirstName. Blank
        /// text leaves any existing error for Validate to report.
        /// </summary>
        private static void ValidateNewPatient()
        {
            for (int i = 0; i < 2; i++)
            {
                TextBox tb = ForValidation[i] as TextBox;
                if (!String.IsNullOrWhiteSpace(tb.Text))
                {
                    BindingExpression b = tb.GetBindingExpression(TextBox.TextProperty);
                    Validation.ClearInvalid(b);

                    if (i == 0)
                        SADomain.Instance.CurrentPatient.LastName = tb.Text;
                    else
                        SADomain.Instance.CurrentPatient.FirstName = tb.Text;
                }
            }
        }

        /// <summary>
        /// This returns true when no patient is current or the patient is not dirty. Yes validates,
        /// lets the audiogram subscriber flush, saves and proceeds. No reloads a saved patient (ID
        /// above 0) and proceeds; a patient with no assigned ID is dropped through ShowData(null)
        /// and navigation is refused. Cancel or any exception refuses. Only the patient's own
        /// IsDirty is checked here.
        /// </summary>
        internal static bool CanProceed()
        {
            if (SADomain.Instance.CurrentPatient == null)
                return true;

            if (SADomain.Instance.CurrentPatient.IsDirty)
            {
                try
                {
                    switch (MessageBoxDialog.ShowGeneralMessage(SADomain.GetUIString(LocalStrings.ConfirmChangeSave),
                        SADomain.GetUIString(LocalStrings.ConfirmSaveCaption), MessageBoxButtonOptions.Yes | MessageBoxButtonOptions.No | MessageBoxButtonOptions.Cancel, DialogImages.Question))
                    {
                        case MessageBoxButtonOptions.Yes:
                            Validate();
                            if (SADomain.Instance.CurrentPatient.CurrentAudiogram != null && SADomain.Instance.CurrentPatient.CurrentAudiogram.IsDirty && OnAudiogramUpdateRequest != null)
                            {
                                OnAudiogramUpdateRequest(null, null);
                            }
                            SADomain.Instance.CurrentPatient.Save();
                            break;
                        case MessageBoxButtonOptions.No:
                            if (SADomain.Instance.CurrentPatient.ID > 0)
                                SADomain.Instance.CurrentPatient.ReloadAll();
                            else
                            {
                                ShowData(null);
                                return false;
                            }
                            break;
                        case MessageBoxButtonOptions.Cancel:
                            return false;
                    }
                }
                catch (Exception ex)
                {
                    MessageBoxDialog.ShowGeneralMessage(ex.Message, SADomain.GetUIString(LocalStrings.SaveFailed),
                       MessageBoxButtonOptions.OK, DialogImages.Error);
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region Message Box

        public static MessageBoxButtonOptions ShowMessage(object text, object caption, MessageBoxButtonOptions options, DialogImages image)
        {
            // The OK value is always overwritten by the dialog's result.
            MessageBoxButtonOptions button = MessageBoxButtonOptions.OK;
            button = MessageBoxDialog.ShowGeneralMessage(text, caption, options, image);
            return button;
        }
        #endregion

        #region Color Help

        private void InitializeColorDefaults()
        {
            // FindResource throws when a key is missing. A resource of the wrong type becomes null
            // through "as". The argument order must match LoadDefaults' parameter order.
            colors.LoadDefaults(
                FindResource("HeaderDefaultBrush") as Brush,
                FindResource("BorderDefaultBrush") as Brush,
                FindResource("DividerDefaultBrush") as Brush,
                FindResource("IsPressedDefaultBrush") as Brush,
                FindResource("LightBackgroundDefaultStyle") as Style,
                FindResource("DarkBackgroundDefaultStyle") as Style,
                FindResource("MenuTabItemDefaultStyle") as Style,
                FindResource("InfoPanelDefaultStyle") as Style,
                FindResource("ExpanderDefaultStyle") as Style,
                FindResource("ConfirmationBoxDefaultStyle") as Style,
                FindResource("GroupBoxRightDefaultStyle") as Style,
                FindResource("GroupBoxLeftDefaultStyle") as Style
                );
        }

        private void ShowSearchSection(List<SAPatient> results, string query)
        {
            lvResults.ItemsSource = results;

            // The header is singular only for exactly one hit: one hit gives "1 Result for ", and
            // zero or several give "0 Results for " or "3 Results for ".
            if (results.Count == 1)
            {
                tbHeaderCount.Text = string.Format("{0} Result for ", results.Count);
            }
            else
            {
                tbHeaderCount.Text = string.Format("{0} Results for ", results.Count);
            }
            tbHeaderQuery.Text = query;
            resultHdr.Visibility = Visibility.Visible;
            resultGrid.Visibility = Visibility.Visible;
            resultClose.Visibility = Visibility.Visible;
            // While results are shown, the patient expander moves to grid row 5 with a span of 1.
            // CollapseSearchSection restores row 2 with a span of 4. Both pairs must match the
            // grid rows defined in the XAML.
            expPatients.SetValue(Grid.RowProperty, 5); // seesione panel
            expPatients.SetValue(Grid.RowSpanProperty, 1); //searchResult panel should be as well
        }

        private void CollapseSearchSection()
        {
            resultHdr.Visibility = Visibility.Collapsed;
            resultGrid.Visibility = Visibility.Collapsed;
            resultClose.Visibility = Visibility.Collapsed;
            expPatients.SetValue(Grid.RowProperty, 2); // patient panel
            expPatients.SetValue(Grid.RowSpanProperty, 4); // patient panel becomes bigger to show as much info about patients
        }
        #endregion

        #region Launch Fitting

        private void LaunchFitting()
        {
            try
            {
                // The wait cursor stays for the whole block and is restored when the using ends,
                // including the early return when a name is missing.
                using (new OverrideCursor(Cursors.Wait))
                {
                    if (!CheckRequiredField())
                        return;

                    SAPatient p = _saDomain.CurrentPatient;

                    // A missing current audiogram falls back to the patient's latest one.
                    if (p.CurrentAudiogram == null)
                    {
                        p.CurrentAudiogram = p.GetLatestAudiogram();
                    }

                    // The latest session relative to now becomes current. If there is none, a new
                    // session is created and given the current audiogram, when one exists.
                    p.CurrentSession = p.GetLatestSession(DateTime.Now);
                    if (p.CurrentSession == null)
                    {
                        p.CurrentSession = p.CreateSession();
                        if (p.CurrentAudiogram != null)
                        {
                            p.CurrentSession.Audiogram = p.CurrentAudiogram;
                        }
                    }

                    // Subscribers to SALaunchJALLERIX receive this control as the sender and null
                    // arguments, and can read the prepared patient, session and audiogram from the
                    // domain.
                    if (SALaunchJALLERIX != null)
                        SALaunchJALLERIX(this, null);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// This returns true when both names are non-empty; otherwise it shows an error and returns
        /// false. The message is chosen with whitespace tests: last "" and first "John" gives
        /// LastNameRequired; last "Smith" and first "" gives FirstNameRequired; both blank gives
        /// BothFirstLastNameRequired. Whitespace-only names such as " " still pass the outer empty
        /// test.
        /// </summary>
        private bool CheckRequiredField()
        {
            bool hasError = true;

            if (String.IsNullOrEmpty(_saDomain.CurrentPatient.FirstName) || String.IsNullOrEmpty(_saDomain.CurrentPatient.LastName))
            {
                string strStrongID = LocalStrings.LastNameRequired;
                if (String.IsNullOrWhiteSpace(_saDomain.CurrentPatient.LastName) && String.IsNullOrWhiteSpace(_saDomain.CurrentPatient.FirstName))
                    strStrongID = LocalStrings.BothFirstLastNameRequired;
                else if (String.IsNullOrWhiteSpace(_saDomain.CurrentPatient.FirstName))
                    strStrongID = LocalStrings.FirstNameRequired;

                MessageBoxDialog.ShowGeneralMessage(SADomain.GetUIString(strStrongID),
                    SADomain.GetUIString(LocalStrings.SaveFailed), MessageBoxButtonOptions.OK, DialogImages.Error);
                hasError = false;
            }
            return hasError;
        }
        #endregion

        /// <summary>
        /// Each assignment goes through the pass-through properties into the shared ColorResource,
        /// so it restyles every control. Images are set separately through SetImages.
        /// </summary>
        public void SetColorsAndStyles(Brush headerBrush, Brush headerBorderBrush, Brush dividerBrush, Brush isPressedBrush, 
            Style lightBackgroundStyle, Style darkBackgroundStyle, Style menuTabItemStyle, Style infoPanelStyle, Style uiExpanderStyle,
            Style confirmationStyle, Style groupBoxRightEarStyle, Style groupBoxLeftEarStyle)
        {
            HeaderBrush = headerBrush;
            HeaderBorderBrush = headerBorderBrush;
            DividerBrush = dividerBrush;
            IsPressedBrush = isPressedBrush;
            LightBackgroundStyle = lightBackgroundStyle;
            DarkBackgroundStyle = darkBackgroundStyle;
            MenuTabItemStyle = menuTabItemStyle;
            InfoPanelStyle = infoPanelStyle;
            UIExpanderStyle = uiExpanderStyle;
            ConfirmationStyle = confirmationStyle;
            GroupBoxRightEarStyle = groupBoxRightEarStyle;
            GroupBoxLeftEarStyle = groupBoxLeftEarStyle;
        }

        public void SetImages(ImageSource brandLogo, ImageSource launchJALLERIXButtonImage, ImageSource leftProduct, ImageSource rightProduct)
        {
            // These setters likewise write to the shared ColorResource, not to this control.
            this.BrandLogo = brandLogo;
            this.LaunchJALLERIXImage = launchJALLERIXButtonImage;
            this.ProductImageLeft = leftProduct;
            this.ProductImageRight = rightProduct;
        }

        /// <summary>
        /// The page subscriptions are dropped before the prompt and restored when Cancel makes this
        /// return false. Patient, audiogram and session changes all count as unsaved. Yes saves,
        /// No closes without saving, and Cancel returns false.
        /// </summary>
        public bool SafeToClose()
        {
            if (subSessions != null)
            {
                subSessions.SessionDeletedEvent -= new EventHandler(subSessions_SessionDeleted);
            }
            if (subWelcome != null)
            {
                subWelcome.NewPatientEvent -= OnNewPatientEvent;
            }
            // With no current patient, or nothing dirty, this returns true and the page
            // subscriptions stay removed. They are restored only on the Cancel path.
            if (SADomain.Instance.CurrentPatient != null)
            {
                if (SADomain.Instance.CurrentPatient.IsDirty ||
                    (SADomain.Instance.CurrentPatient.CurrentAudiogram != null && SADomain.Instance.CurrentPatient.CurrentAudiogram.IsDirty) ||
                    (SADomain.Instance.CurrentPatient.CurrentSession != null && SADomain.Instance.CurrentPatient.CurrentSession.IsDirty)                  )
                {
                    switch (StandAloneModeControl.ShowMessage(SADomain.GetUIString(LocalStrings.ConfirmChangeSave),
                        SADomain.GetUIString(LocalStrings.ConfirmSaveCaption), MessageBoxButtonOptions.Yes | MessageBoxButtonOptions.No | MessageBoxButtonOptions.Cancel, DialogImages.Question))
                    {
                        case MessageBoxButtonOptions.Yes:
                            // An exception from Validate or Save is not caught here and reaches
                            // the caller of SafeToClose.
                            Validate();
                            if (SADomain.Instance.CurrentPatient.CurrentAudiogram != null && SADomain.Instance.CurrentPatient.CurrentAudiogram.IsDirty && OnAudiogramUpdateRequest != null)
                            {
                                OnAudiogramUpdateRequest(null, null);
                            }
                            SADomain.Instance.CurrentPatient.Save();
                            return true;
                        case MessageBoxButtonOptions.No:
                            return true;
                        // The default branch handles Cancel and any other result, re-adding both
                        // subscriptions before refusing to close.
                        default:
                            if (subSessions != null)
                                subSessions.SessionDeletedEvent += new EventHandler(subSessions_SessionDeleted);
                            if (subWelcome != null)
                                subWelcome.NewPatientEvent += OnNewPatientEvent;
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// "Resource Name" and ID
        /// </summary>
        internal static class LocalStrings
        {
           
            /// <summary>
            /// Each constant is a resource ID passed to SADomain.GetUIString or TranslateString.
            /// The IDs must exist in the string tables registered by the constructor's AddStrings
            /// call.
            /// </summary>
            public const string DateOfBirth = "3228";
            public const string AddNewPatient = "3671";
            public const string ImportPatient = "8858";
            public const string ExportPatient = "8859";
            public const string PatientManagement = "8861";
            public const string AllPatients = "3672";
            public const string SaveNewPatient = "8923";
            public const string Search = "918";
            public const string Session = "5043";
            public const string SessionDate = "3673";
            public const string DateFormat = "3674";
            public const string CascadeDeleteWarning = "3676";
            public const string SessionDeleteConfirm = "3677";
            public const string ConfirmChangeSave = "3678";
            public const string ConfirmSaveCaption = "3679";
            public const string NoPatientSelectedText = "3680";
            public const string NoPatientSelectedCaption = "3681";
            public const string NoAudiogramText = "3682";
            public const string NoAudiogramCaption = "3683";
            public const string InvalidDateEntry = "3684";
            public const string InvalidDateOfBirth = "5221";
            public const string InvalidEntry = "3685";
            public const string CreateAudiogramConfirm = "3686";
            public const string ReadOnly = "3687";
            public const string SaveCompleted = "3688";
            public const string SaveFailed = "3689";
            public const string LastNameRequired = "3690";
            public const string Save = "2184";
            public const string Profile = "3738";
            public const string Sessions = "3739";
            public const string AGandHIs = "3740";
            public const string SaveAudiogram = "5015";
            public const string AudiogramChangedWarning = "5016";
            public const string PatientDeleteConfirm = "5039";
            public const string DeleteSessionConfirm = "8854";
            public const string NoSessionSelected = "8855";
            public const string PatientDeleteWarning = "5040";
            public const string SessionDeleteWarning = "8856";
            public const string DeletePatient = "6168";
            public const string DeleteSession = "8853";
            public const string FirstNameRequired = "7691";
            public const string BothFirstLastNameRequired = "7692";
       }
    }
}
