/*
 * Displays a WPF tree of the fitting session's domain objects, built by reflection through
 * TreeStructureHelper, beside a grid list view and a watch panel. The constructor caches the
 * session, host and ADL handlers from the framework API resolved out of the Unity container.
 * LoadItems uses them to add top-level nodes for the session, both active products, both ADL
 * objects and, when the host is available and the patient type permits, the patient, each filled
 * one level deep. Deeper levels load lazily: a node that may have children gets an untagged
 * placeholder child, and ExpandNode swaps it for real nodes when the node is expanded, selected or
 * refreshed. Selecting a node fills the list view with columns bound to properties of its
 * children. Right-clicking opens a shared context menu for adding watch rows bound to live
 * property values or reloading children, and F5, F2 and Ctrl+C reload the tree, toggle reselection
 * and copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Win32;
using CyveZo.Fuse.UI.CustomViews.DomainViewer;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.HostData.FittingDataSerialization;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Curves;
using Unity;

namespace DomainViewer
{
    public partial class DomainWindow : Window
    {
        /// <summary>
        /// Header texts of the top-level nodes built by LoadItems. They contain no colon, so
        /// GetSelectedHeader returns them whole and Refresh can reselect a top-level node by its
        /// full header.
        /// </summary>
        private const string SESSION_HEADER = "Session";
        private const string APL_HEADER = "Active Product Left";
        private const string APR_HEADER = "Active Product Right";
        private const string RIL_HEADER = "Ratatosk Instrument Left";
        private const string RIR_HEADER = "Ratatosk Instrument Right";
        private const string PATIENT_HEADER = "Current Patient";
        private const string ADL_HEADER_LEFT = "ADL Left";
        private const string ADL_HEADER_RIGHT = "ADL Right";
        /// <summary>
        /// Frequencies that ReduceCurveToFrequencies keeps when AddGains shows a trimmed curve;
        /// curve points at any other frequency are dropped from those headers.
        /// </summary>
        private readonly short[] _Frequencies = [250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000];
        /// <summary>
        /// One context menu instance shared by every child node. childItem_ContextMenuOpening
        /// clears and refills it each time it opens, so its contents match the node being
        /// right-clicked rather than the node it last opened on.
        /// </summary>
        private readonly ContextMenu _standardMenu = new();
        /// <summary>
        /// These menu items get their text and click handlers once in Window_Loaded; afterwards
        /// they are only moved in and out of _standardMenu.
        /// </summary>
        private readonly MenuItem _miAddToWatch = new();
        private readonly MenuItem _miRefresh = new();

        //Window show constructor.
        public DomainWindow(IUnityContainer container)
        {
            // InitializeComponent runs first because DomainTreeView and the other named controls
            // used below come from the XAML.
            InitializeComponent();
            DomainTreeView.SelectedItemChanged += DomainTreeView_SelectedItemChanged;
            Container = container;

            // The four handlers are taken once from the framework API and kept for the window's
            // lifetime; every reload through LoadItems reads Session, Host and ADL from these
            // cached references.
            FittingFramework = container.Resolve<IFittingFrameWorkAPI>();
            Session = FittingFramework.SessionProperties;
            Host = FittingFramework.HostHandler;
            ADL = FittingFramework.ADL;
            // Keys are handled at window level so F5, F2 and Ctrl+C work whichever child element
            // has focus, unless that element marks the key as handled.
            KeyDown += DomainWindow_KeyDown;
        }

        private IFittingAPISessionPropertiesHandler? Session { get; set; }
        private IFittingAPIHostHandler? Host { get; set; }
        private IFittingFrameWorkAPI? FittingFramework { get; set; }
        private IFittingAPIADLHandler? ADL { get; set; }
        private IUnityContainer Container { get; set; }
        /// <summary>
        /// Node last right-clicked, set by childItem_MouseRightButtonUp; miAddToWatch_Click builds
        /// its watch row from this field, so the right-click must come before the menu item is
        /// clicked.
        /// </summary>
        private TreeViewItem _currentTreeViewItem = new();
        /// <summary>
        /// Toggled by F2 through HandleExtraNodes; in this class it only decides whether Refresh
        /// tries to reselect the previously selected node.
        /// </summary>
        private bool _IsExtraNodesVisible;

        #region Window Base Functions

        //This method is to provide an abstraction on how we load items in the tree
        private async Task LoadItems()
        {
            // Every call starts from an empty tree, so all expansion state and the selection are
            // discarded; Refresh reselects afterwards by header prefix.
            DomainTreeView.Items.Clear();

            // The as-casts give null when there is no product or it is not an ActiveProduct; in
            // either case the matching product node below is added without children.
            var al = Session.LeftActiveProduct as ActiveProduct;
            var ar = Session.RightActiveProduct as ActiveProduct;

            // The session node is filled eagerly but only one level deep: BuildChildObjects adds
            // its property nodes, and their own children load only when those nodes are expanded
            // or selected.
            AdvancedTag sesssionTag = new(SESSION_HEADER, NodeType.Standard, Session, null);
            TreeViewItem sessionItem = CreateTreeViewItem(SESSION_HEADER, sesssionTag);
            BuildChildObjects(Session, Session.GetType(), sessionItem);
            DomainTreeView.Items.Add(sessionItem);

            AdvancedTag aplTag = new(APL_HEADER, NodeType.Standard, al, null);
            TreeViewItem aplItem = CreateTreeViewItem(APL_HEADER, aplTag);
            //Only build child objects when there is a value. 
            if (al != null)
            {
                BuildChildObjects(al, al.GetType(), aplItem);
            }
            DomainTreeView.Items.Add(aplItem);

            AdvancedTag adlLTag = new(ADL_HEADER_LEFT, NodeType.Standard, al, null);
            TreeViewItem adlLItem = CreateTreeViewItem(ADL_HEADER_LEFT, adlLTag);
            //Only build child objects when there is a value. 
            if (ADL.GetADL(CyveZo.XPlatform.Common.EarSide.Left) is ADL adl)
            {
                // The type pattern both checks for null and requires the concrete ADL type, so any
                // other result leaves the ADL Left node without children.
                BuildChildObjects(adl, adl.GetType(), adlLItem);
            }
            DomainTreeView.Items.Add(adlLItem);

            AdvancedTag aprTag = new(APR_HEADER, NodeType.Standard, ar, null);
            TreeViewItem aprItem = CreateTreeViewItem(APR_HEADER, aprTag);
            //Only build child objects when there is a value. 
            if (ar != null)
            {
                BuildChildObjects(ar, ar.GetType(), aprItem);
            }
            DomainTreeView.Items.Add(aprItem);

            AdvancedTag adlRTag = new(ADL_HEADER_RIGHT, NodeType.Standard, ar, null);
            TreeViewItem adlRItem = CreateTreeViewItem(ADL_HEADER_RIGHT, adlRTag);
            //Only build child objects when there is a value. 
            if (ADL.GetADL(CyveZo.XPlatform.Common.EarSide.Right) is ADL adl2)
            {
                BuildChildObjects(adl2, adl2.GetType(), adlRItem);
            }
            DomainTreeView.Items.Add(adlRItem);

            // This await comes after the first five nodes are already in the tree, so the patient
            // node, when it is shown, is appended last.
            var available = await Host.IsHostAvailable();

            // The patient node is shown with the host available unless the patient is undefined or a
            // trial kit; with no patient loaded it is shown without children.
            if (available && Session.Patient?.PatientType is not (CyveZo.XPlatform.Common.PatientType.Undefined or CyveZo.XPlatform.Common.PatientType.TrialKit))
            {
                // The patient node gets no tag, so UpdateListView shows nothing when it is
                // selected; like the other top-level nodes, its first level of children is built
                // here at once.
                TreeViewItem patientItem = CreateTreeViewItem(PATIENT_HEADER);
                var p = Session.Patient;

                if (p != null)
                {
                    BuildChildObjects(p, p.GetType(), patientItem);
                }
                DomainTreeView.Items.Add(patientItem);
            }
        }

        /// <summary>
        /// Turns the property tags that TreeStructureHelper.GetChildObjects reports for an object
        /// into child nodes of parentItem. A tag becomes a node only when it has a PropInfo and a
        /// non-null CurrentObject, so properties holding null are not shown at all. Each node gets
        /// the shared menu plus the expand, select and right-click handlers that drive lazy loading
        /// and the context menu, and then a placeholder child when it is a collection or a
        /// non-string reference type, so its expand arrow appears before its children exist.
        /// </summary>
        private void BuildChildObjects(object instance, Type type, TreeViewItem parentItem)
        {
            List<AdvancedTag> childObjects = TreeStructureHelper.GetChildObjects(instance, type, true);

            if (childObjects is not null && childObjects.Count > 0)
            {
                foreach (AdvancedTag tag in childObjects)
                {
                    if (tag.PropInfo != null)
                    {
                        TreeViewItem childItem = new();
                        childItem.Name = tag.PropInfo.Name;
                        childItem.Tag = tag;

                        // Set the right-button context menu
                        childItem.ContextMenu = _standardMenu;

                        // Handle all When and Why and Where things here.
                        childItem.Expanded += treeNode_Expanded;
                        childItem.Selected += treeNode_Selected;
                        childItem.MouseRightButtonUp += childItem_MouseRightButtonUp;
                        childItem.ContextMenuOpening += childItem_ContextMenuOpening;

                        if (tag.CurrentObject is not null)
                        {
                            childItem.Header = tag.Header;
                            // Collections get their placeholder here; AddPropertiesForComplexItem
                            // then finds a child already present and adds no second one, so
                            // ExpandNode's single-untagged-child test still recognises the node as
                            // unloaded.
                            AddPlusSignForItemsWithChild(childItem, tag.NodeType);

                            parentItem.Items.Add(childItem);

                            AddPropertiesForComplexItem(childItem, tag);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one node per dictionary entry under parentItem. Dictionaries of
        /// SerializableADLParameter take their own path: entries with a null value or an empty key
        /// are skipped, the header is the value's text, the tag is named by the key, and every node
        /// gets a placeholder so the parameter object can be expanded. Any other dictionary is
        /// walked as DictionaryEntry pairs and sorted into the three cases below.
        /// </summary>
        private void TraverseDictionary(IDictionary currentDictionary, TreeViewItem parentItem)
        {
            if (currentDictionary is IDictionary<string, SerializableADLParameter> adlDictionary)
            {
                foreach (KeyValuePair<string, SerializableADLParameter> keyValuePair in adlDictionary)
                {
                    if (keyValuePair.Value is not null && !string.IsNullOrEmpty(keyValuePair.Key))
                    {
                        TreeViewItem item = new();
                        item.ContextMenu = _standardMenu;

                        // Handle all When and Why and Where things here.
                        //Have this method here incase we need to add some fancy stuff.
                        item.MouseRightButtonUp += childItem_MouseRightButtonUp;
                        item.ContextMenuOpening += childItem_ContextMenuOpening;

                        item.Items.Add(new TreeViewItem());
                        item.Header = keyValuePair.Value.ToString();
                        AdvancedTag innerTag = new(keyValuePair.Key.ToString(), NodeType.Standard, keyValuePair.Value, currentDictionary);
                        item.Tag = innerTag;

                        parentItem.Items.Add(item);
                    }
                }
            }
            else
            {
                foreach (var key in currentDictionary)
                {
                    TreeViewItem item = new();
                    item.ContextMenu = _standardMenu;

                    // Handle all When and Why and Where things here.
                    //Have this method here incase we need to add some fancy stuff.
                    item.MouseRightButtonUp += childItem_MouseRightButtonUp;
                    item.ContextMenuOpening += childItem_ContextMenuOpening;

                    // A double-to-double entry becomes a leaf with a header such as "[1000, 12.5]"
                    // and no placeholder; the tag holds the value and is named by the key text.
                    if (key is DictionaryEntry entry && entry.Key is double && entry.Value is double)
                    {
                        item.Header = string.Format(CultureInfo.InvariantCulture, "[{0}, {1}]", entry.Key.ToString(), entry.Value.ToString());
                        AdvancedTag innerTag = new(entry.Key.ToString(), NodeType.Standard, entry.Value, currentDictionary);
                        item.Tag = innerTag;
                    }
                    else if (key is DictionaryEntry de && de.Key is long && de.Value != null && !string.IsNullOrEmpty(de.Value.ToString()))
                    {
                        string compositeName = string.Empty;
                        // For a long key whose value has non-empty text, the header is that text
                        // and a placeholder lets the value be expanded; the tag is named by the
                        // key.
                        item.Header = de.Value.ToString();

                        TreeStructureHelper.GetCollectionItemName(de.Value, de.Value.GetType(), out compositeName);
                        item.Items.Add(new TreeViewItem());
                        AdvancedTag innerTag = new(de.Key.ToString(), NodeType.Standard, de.Value, currentDictionary);
                        item.Tag = innerTag;
                    }
                    else if (key is DictionaryEntry de2)
                    {
                        // For any other entry only a non-null value gets a placeholder, so a null
                        // value is a leaf. The header prefers the name TreeStructureHelper builds
                        // for the value and falls back to the key text, and the tag is named after
                        // whichever header was chosen.
                        string compositeName = string.Empty;
                        if (de2.Value != null)
                        {
                            TreeStructureHelper.GetCollectionItemName(de2.Value, de2.Value.GetType(), out compositeName);
                            item.Items.Add(new TreeViewItem());
                        }

                        if (string.IsNullOrEmpty(compositeName))
                        {
                            item.Header = de2.Key.ToString();
                        }
                        else
                        {
                            item.Header = compositeName;
                        }
                        AdvancedTag innerTag = new AdvancedTag(item.Header.ToString(), NodeType.Standard, de2.Value, currentDictionary);
                        item.Tag = innerTag;
                    }
                    parentItem.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Adds one node per element; a null sequence adds nothing. Short, int, long, double,
        /// string and enum values are leaves whose header and tag name are their text. Everything
        /// else, including value types such as bool or float, gets a placeholder when non-null and
        /// a header from GetCollectionItemName, or "List Item" when that supplies none. A null
        /// element therefore becomes a childless "List Item" node whose tag holds null.
        /// </summary>
        private void TraverseEnumerable(IEnumerable currentList, TreeViewItem parentItem)
        {
            if (currentList != null)
            {
                foreach (var listItem in currentList)
                {
                    TreeViewItem item = new();
                    item.ContextMenu = _standardMenu;

                    // Handle all When and Why and Where things here.
                    //Have this method here incase we need to add some fancy stuff.
                    item.MouseRightButtonUp += childItem_MouseRightButtonUp;
                    item.ContextMenuOpening += childItem_ContextMenuOpening;

                    if (listItem is short || listItem is double || listItem is int || listItem is long || listItem is string || listItem is System.Enum)
                    {
                        item.Header = listItem.ToString();
                        AdvancedTag innerTag = new(item.Header.ToString(), NodeType.Standard, listItem, currentList);
                        item.Tag = innerTag;
                    }
                    else
                    {
                        string compositeName = string.Empty;

                        if (listItem != null)
                        {
                            TreeStructureHelper.GetCollectionItemName(listItem, listItem.GetType(), out compositeName);
                            item.Items.Add(new TreeViewItem());
                        }

                        if (string.IsNullOrEmpty(compositeName))
                        {
                            item.Header = "List Item";
                        }
                        else
                        {
                            item.Header = compositeName;
                        }
                        AdvancedTag innerTag = new(item.Header.ToString(), NodeType.Standard, listItem, currentList);
                        item.Tag = innerTag;
                    }
                    parentItem.Items.Add(item);
                }
            }
        }

        private void TraverseList(IList currentList, TreeViewItem parentItem)
        {
            // IList adds nothing beyond IEnumerable here, so lists are shown exactly like other
            // sequences.
            TraverseEnumerable(currentList, parentItem);
        }

        /// <summary>
        /// Rebuilds the grid list view for the selected node. Source and columns are cleared first,
        /// so a selection without an AdvancedTag leaves the view empty. A Standard node gives a
        /// single row, its own tag, with one column per Standard child. A collection gives one row
        /// per child node, with columns taken from the first child's children, so the columns
        /// reflect that first element's shape.
        /// </summary>
        private void UpdateListView()
        {
            lvDomain.ItemsSource = null;

            var gridView = lvDomain.View as GridView;
            gridView.Columns.Clear();

            TreeViewItem selectedTVI = DomainTreeView.SelectedItem as TreeViewItem;
            AdvancedTag selectedTag = ((TreeViewItem)DomainTreeView.SelectedItem)?.Tag as AdvancedTag;
            if (selectedTag != null)
            {
                // make sure children are populated
                ExpandNode(selectedTVI, false);

                ObservableCollection<AdvancedTag> items = new();

                switch (selectedTag.NodeType)
                {
                    case NodeType.Standard:
                        CreateListViewColumns(gridView, selectedTVI);
                        items.Add(selectedTag);
                        break;

                    case NodeType.List:
                    case NodeType.Dictionary:
                    case NodeType.Enumerable:
                        // expand the first child to get the columns right
                        if (selectedTVI.Items.Count > 0 && selectedTVI.Items[0] is TreeViewItem itemZero)
                        {
                            // The first child is expanded as well because the column names come
                            // from its children, which may still be only a placeholder at this
                            // point.
                            ExpandNode(itemZero, false);
                            CreateListViewColumns(gridView, itemZero);
                        }

                        // loop through all the children and create rows in the listview
                        foreach (TreeViewItem childTVI in selectedTVI.Items)
                        {
                            // Each row is a child's tag, and each column binds
                            // "CurrentObject.<name>" against it, so the cell shows that property
                            // of the element object.
                            AdvancedTag tag = childTVI.Tag as AdvancedTag;

                            items.Add(tag);
                        }

                        break;

                }

                lvDomain.ItemsSource = items;
            }
        }

        /// <summary>
        /// Nodes made here get no shared menu and no expand or select handlers, unlike those from
        /// BuildChildObjects, so on their own they neither lazy-load nor open a context menu.
        /// </summary>
        private TreeViewItem CreateTreeViewItem(string header, AdvancedTag tag = null)
        {
            TreeViewItem item = new()
            {
                Header = header,
                Tag = tag
            };

            return item;
        }

        /// <summary>
        /// Only List, Dictionary and Enumerable nodes get the untagged placeholder here; for
        /// Standard nodes the decision is left to AddPropertiesForComplexItem.
        /// </summary>
        private void AddPlusSignForItemsWithChild(TreeViewItem item, NodeType nodeType)
        {
            if (item == null)
            {
                return;
            }

            switch (nodeType)
            {
                case NodeType.Standard:
                    break;

                case NodeType.List:
                case NodeType.Dictionary:
                case NodeType.Enumerable:
                    item.Items.Add(new TreeViewItem());
                    break;

            }
        }

        /// <summary>
        /// Gives a node whose declared property type is a class other than string an untagged
        /// placeholder, unless it already has a child, so it shows an expand arrow. The check uses
        /// the declared PropertyType, not the runtime type of the value held in the tag.
        /// </summary>
        private void AddPropertiesForComplexItem(TreeViewItem childItem, AdvancedTag tag)
        {
            if (tag.PropInfo.PropertyType.IsClass && !tag.PropInfo.PropertyType.IsValueType && !tag.PropInfo.PropertyType.IsPrimitive && tag.PropInfo.PropertyType.FullName != "System.String")
            {
                try
                {
                    // if there are no child objects added, add a placeholder so the node can be expanded
                    if (childItem.Items.Count == 0)
                    {
                        childItem.Items.Add(new TreeViewItem());
                    }
                }
                catch { }
            }
        }

        // This method will put some information about the instantiated session which is helpful to troubleshooting.
        [Conditional("DEBUG")]
        private void AddSession()
        {
            //session
            var sessionKeyName = SESSION_HEADER;
            // Because of the Conditional attribute, calls to this method are removed entirely from
            // builds that do not define DEBUG; the same holds for AddGains and AddCouplerCORFIG.
            TreeViewItem sessionItem = CreateTreeViewItem(sessionKeyName);
            DomainTreeView.Items.Add(sessionItem);

            //AidQuantity
            var aidQuantityPropertyName = nameof(Session.AidQuantity);
            // AidQuantity is read by reflection from its name, and the format pads "AidQuantity:"
            // on the right to 65 characters so that the value lines up in a column.
            var aidQuantityValue = GetPropertyValue(Session, aidQuantityPropertyName);
            var aidQuantityName = aidQuantityPropertyName + ":";
            var aidQuantityListViewHeader = String.Format("{0, -65} {1}", aidQuantityName, aidQuantityValue);
            var aidQuantityCompositeName = String.Format("{0}.{1}", sessionKeyName, aidQuantityPropertyName);
            AdvancedTag aidQuantityTag = new(aidQuantityCompositeName, NodeType.Standard, aidQuantityValue, null);
            TreeViewItem aidQuantityItem = CreateTreeViewItem(aidQuantityListViewHeader, aidQuantityTag);
            sessionItem.Items.Add(aidQuantityItem);

            TreeViewItem dummyChildToMakeExpanable = new();
            sessionItem.Items.Add(dummyChildToMakeExpanable);
            sessionItem.IsExpanded = true;
        }

        // This method will put some information about the instantiated session which is helpful to troubleshooting.
        [Conditional("DEBUG")]
        private void AddGains(ActiveProduct? ap)
        {
            if(ap == null)
            {
                return;
            }
            //session
            string earSideName = ap.EarSide == CyveZo.XPlatform.Common.EarSide.Left
                ? "Left"
                : ap.EarSide == CyveZo.XPlatform.Common.EarSide.Right ? "Right" : "Unknown";
            // The ear side text becomes the header of the top node; a side other than Left or
            // Right gives "Unknown".
            var sessionKeyName = String.Format("{0}", earSideName);
            TreeViewItem sessionItem = CreateTreeViewItem(sessionKeyName);
            DomainTreeView.Items.Add(sessionItem);

            foreach (CyveZo.Fuse2.Domain.Interfaces.IProgram p in ap.AllPrograms)
            {
                foreach (IDomainCurve curve in p.Gains)
                {
                    // One node is added per curve, with a header of padded columns: the program
                    // label, the curve's SoundInputLevel followed by a colon, and the curve text;
                    // the tag keeps the curve object itself.
                    var gainsHeader = String.Format("{0, -2}", "Gains Program[" + p.ProgramIndex + "]");
                    var soundInputName = String.Format("{0}:", "" + curve.SoundInputLevel);
                    var gainsValue = curve.ToString();
                    var curveHeader = String.Format("{0, -35} {1, -10} \t {2}", gainsHeader, soundInputName, gainsValue);
                    AdvancedTag innerTag1 = new("Gains", NodeType.Standard, curve, null);
                    TreeViewItem valueItem = CreateTreeViewItem(curveHeader, innerTag1);
                    sessionItem.Items.Add(valueItem);
                }

                TreeViewItem dummyChildToMakeExpanable = new();
                sessionItem.Items.Add(dummyChildToMakeExpanable);

                // Only the first program is listed unless the left Ctrl key is held while this
                // runs, in which case the loop goes through every program. An untagged child is
                // added after each program's block of curves.
                if (!Keyboard.IsKeyDown(Key.LeftCtrl)) break;
            }

            foreach (CyveZo.Fuse2.Domain.Interfaces.IProgram p in ap.AllPrograms)
            {
                foreach (IDomainCurve curve in p.DisplayTargets)
                {
                    var gainsHeader = String.Format("{0, -2}", "DisplayTargets Program[" + p.ProgramIndex + "]");
                    var soundInputName = String.Format("{0}:", "" + curve.SoundInputLevel);
                    var gainsValue = curve.ToString();
                    var curveHeader = String.Format("{0, -30} {1, -10} \t {2}", gainsHeader, soundInputName, gainsValue);
                    AdvancedTag innerTag1 = new("DisplayTargets", NodeType.Standard, curve, null);
                    TreeViewItem valueItem = CreateTreeViewItem(curveHeader, innerTag1);
                    sessionItem.Items.Add(valueItem);
                }

                TreeViewItem dummyChildToMakeExpanable = new();
                sessionItem.Items.Add(dummyChildToMakeExpanable);

                if (!Keyboard.IsKeyDown(Key.LeftCtrl)) break;
            }

            foreach (CyveZo.Fuse2.Domain.Interfaces.IProgram p in ap.AllPrograms)
            {
                foreach (var el in p.Responses)
                {
                    // Responses are trimmed to the _Frequencies points before display, so each
                    // header lists at most ten points; the Gains and DisplayTargets curves above
                    // are shown in full.
                    var curve = ReduceCurveToFrequencies(el, _Frequencies);
                    var gainsHeader = String.Format("{0, -2}", "Responses Program[" + p.ProgramIndex + "]");
                    var soundInputName = String.Format("{0}:", "" + curve.SoundInputLevel);
                    var gainsValue = curve.ToString();
                    var elHeader = String.Format("{0, -32} {1, -10} \t {2}", gainsHeader, soundInputName, gainsValue);
                    AdvancedTag innerTag1 = new("Responses", NodeType.Standard, curve, null);
                    TreeViewItem valueItem = CreateTreeViewItem(elHeader, innerTag1);
                    sessionItem.Items.Add(valueItem);
                }

                TreeViewItem dummyChildToMakeExpanable = new();
                sessionItem.Items.Add(dummyChildToMakeExpanable);

                if (!Keyboard.IsKeyDown(Key.LeftCtrl)) break;
            }

            {
                var corfigName = "Partial CouplerCorfig:";
                // The header shows the trimmed curve, but the tag keeps the full CouplerCorfig
                // curve, so copying this node with Ctrl+C gives the full curve text.
                var curve = ReduceCurveToFrequencies(ap.CouplerCorfig, _Frequencies);
                var corfigHeader = String.Format("{0, -61} {1}", corfigName, curve.ToString());
                AdvancedTag innerTag3 = new("CouplerCorfig", NodeType.Standard, ap.CouplerCorfig, null);
                TreeViewItem corfigItem = CreateTreeViewItem(corfigHeader, innerTag3);
                sessionItem.Items.Add(corfigItem);

                TreeViewItem dummyChildToMakeExpanable = new();
                sessionItem.Items.Add(dummyChildToMakeExpanable);
                sessionItem.IsExpanded = true;
            }

        }

        // This method will put some information about the instantiated session which is helpful to troubleshooting.
        [Conditional("DEBUG")]
        private void AddCouplerCORFIG(ActiveProduct? ap)
        {
            if (ap == null)
            {
                return;
            }
            //session
            string earSideName = ap.EarSide == CyveZo.XPlatform.Common.EarSide.Left
                ? "Left"
                : ap.EarSide == CyveZo.XPlatform.Common.EarSide.Right ? "Right" : "Unknown";
            // Unlike AddGains, this adds one top-level node whose header, prefixed by the ear
            // side, shows the whole curve untrimmed.
            var corfigName = String.Format("{0} CouplerCorfig:", earSideName);
            var corfigHeader = String.Format("{0} {1}", corfigName, ap.CouplerCorfig.ToString());
            AdvancedTag innerTag3 = new("CouplerCorfig", NodeType.Standard, ap.CouplerCorfig, null);
            TreeViewItem corfigItem = CreateTreeViewItem(corfigHeader, innerTag3);
            DomainTreeView.Items.Add(corfigItem);
            corfigItem.IsExpanded = true;            
        }

        /// <summary>
        /// Reads a public instance property by name through reflection; a null source or a missing
        /// property gives null instead of an exception.
        /// </summary>
        private object GetPropertyValue(object source, string propertyName)
        {
            return source?.GetType()?.GetProperty(propertyName)?.GetValue(source, null);
        }

        /// <summary>
        /// Builds a new curve with the same CurveType and SoundInputLevel holding, for each listed
        /// frequency in order, the first source point at exactly that frequency. Frequencies with
        /// no matching point are skipped and points at other frequencies are dropped: points at
        /// 250, 1000 and 1250 give a result with 250 and 1000 only. The source curve is left
        /// unchanged.
        /// </summary>
        private DomainCurve ReduceCurveToFrequencies(IDomainCurve curve, short[] frequencies)
        {
            var result = new DomainCurve(curve.CurveType, curve.SoundInputLevel);
            foreach (var frequency in frequencies)
            {
                IPoint found = curve.CurvePoints.FirstOrDefault(p => p.Frequency == frequency);
                if (found != null)
                {
                    result.CurvePoints.Add(new DomainPoint(frequency, found.Intensity));
                }
            }
            return result;
        }

        private async Task Refresh()
        {
            // The header prefix is captured before LoadItems discards the tree; afterwards, and
            // only while the F2 flag is on, the first node whose header starts with it within two
            // levels is reselected.
            string header = GetSelectedHeader(DomainTreeView.SelectedItem as TreeViewItem);

            await LoadItems();

            if (_IsExtraNodesVisible)
            {
                int rec = 2;
                SelectItemRecursively(DomainTreeView.Items, header, rec);
            }
        }

        private Task HandleExtraNodes()
        {
            // The returned task is the reload itself, so awaiting it waits until the host check
            // and the patient node are done.
            _IsExtraNodesVisible = !_IsExtraNodesVisible;
            return LoadItems();
        }

        private string GetSelectedHeader(TreeViewItem selectedItem)
        {
            // Returns the header up to and including its first colon when it has one: "Gain: 12"
            // becomes "Gain:" and "a:b:c" becomes "a:", so the match still works after the value
            // changes. A header without a colon is returned whole, and a non-string header or no
            // selection gives null.
            string headerValue = ((HeaderedItemsControl)selectedItem)?.Header as string;

            if (true)
            {
                char[] splitter = { ':' };
                string[] subStrings = headerValue?.Split(splitter);

                if (subStrings != null && subStrings.Length >= 2)
                {
                    headerValue = subStrings[0] + splitter[0];
                }
            }

            return headerValue;
        }

        /// <summary>
        /// Searches the items in order, expanding each while it is checked and collapsing it again
        /// when nothing under it matches. level is decremented on entry and recursion needs it
        /// still positive, so Refresh's value of 2 covers the top level and one level below. Only
        /// nodes with more than one child are searched into. The first header starting with
        /// searchText is focused and selected and true is returned; otherwise the result is false.
        /// </summary>
        private bool SelectItemRecursively(ItemCollection itemCollection, string searchText, int level)
        {
            if (itemCollection == null || string.IsNullOrEmpty(searchText))
            {
                return false;
            }

            var found = false;
            level -= 1;

            foreach (var o in itemCollection)
            {
                TreeViewItem item = (TreeViewItem)o;
                item.IsExpanded = true;
                string header = item.Header as string;

                if (header != null && header.StartsWith(searchText))
                {
                    DomainTreeView.Focus();
                    item.IsSelected = true;

                    return true;
                }
                else if (item.Items.Count > 1 && level > 0 && SelectItemRecursively(item.Items, searchText, level))
                {
                    return true;
                }
                else
                {
                    item.IsExpanded = false;
                }
            }

            return found;
        }

        // This method is not guaranteed to work with dictionaries or lists that are displayed in a different way.  
        // Right now we appear to only display one kind of dictionary and one kind of list.
        private void CopyInformation()
        {
            // Copies the text of the selected node's object, not its header; nothing is copied
            // when no node is selected or its tag holds no object.
            AdvancedTag selectedTag = ((TreeViewItem)DomainTreeView.SelectedItem)?.Tag as AdvancedTag;

            if (selectedTag?.CurrentObject is not null)
            {
                System.Windows.Clipboard.SetText(selectedTag.CurrentObject.ToString());
                return;
            }
        }

        private SaveFileDialog GetSaveFileDialog(string filter, string format, string name)
        {
            // The file name is format filled with name, year, month, day and the long time string
            // in that order; colons in the time become dots because Windows file names cannot
            // contain ':'. Month and day are not zero-padded.
            var sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.Filter = filter;
            String time = DateTime.Now.ToLongTimeString().Replace(":", ".");
            sfd.FileName = string.Format(CultureInfo.CurrentCulture, format, name, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, time);

            return sfd;
        }

        private void Save()
        {
            SaveFileDialog saveFile = GetSaveFileDialog("Text Files (*.txt)|*.txt", "{0} {1}-{2}-{3} {4}.txt", "Domain Snapshot");

            try
            {
                if (saveFile.ShowDialog() == true)
                {
                    // The writer opens in append mode, so choosing an existing file adds a new
                    // timestamped snapshot to its end instead of replacing it.
                    StreamWriter streamWriter = new(saveFile.FileName, true);
                    streamWriter.WriteLine(DateTime.Now.ToLongDateString() + " | " + DateTime.Now.ToLongTimeString());

                    // Only nodes that currently exist are written; a node whose children were
                    // never loaded contributes one line for its placeholder, holding only tabs
                    // because the placeholder has no header.
                    foreach (TreeViewItem item in DomainTreeView.Items)
                    {
                        // Start the recursive function call
                        WriteToFile(item, streamWriter, 0);
                    }

                    streamWriter.Close();
                }
            }
            //Exception handling is always a good idea!
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error during Save As operation. Message: " + ex.Message, "Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        private void CopyModel()
        {
            // Produces the same depth-first text dump as Save but builds it in memory; passing
            // true to SetDataObject keeps the text on the clipboard after the application exits.
            var text = new StringBuilder();
            text.AppendLine(DateTime.Now.ToLongDateString() + " | " + DateTime.Now.ToLongTimeString());

            foreach (TreeViewItem item in DomainTreeView.Items)
            {
                CopyToClipboard(item, text, 0);
            }

            System.Windows.Clipboard.SetDataObject(text.ToString(), true);
        }

        //This method is a recursive method which will write all CLEAN names to the file. This method is for a text dump. This file IS NOT deserializable.
        private void WriteToFile(TreeViewItem item, StreamWriter writer, int depth)
        {
            // Each node writes one line of depth tab characters followed by its header, so a node
            // at depth 2 starts with two tabs; its children follow before the next sibling.
            var indentation = new StringBuilder();
            for (int i = 0; i < depth; i++)
            {
                indentation.Append("\t");
            }
            indentation.Append(item.Header);
            writer.WriteLine(indentation.ToString());

            foreach (TreeViewItem child in item.Items)
            {
                // Recursive call with increased depth
                WriteToFile(child, writer, depth + 1);
            }
        }

        //This method is a recursive method which will copy all CLEAN names to the file. This method is for a text dump. This file IS NOT deserializable.
        private void CopyToClipboard(TreeViewItem item, StringBuilder builder, int depth)
        {
            // Formats lines exactly as WriteToFile does, so clipboard and file dumps of the same
            // tree match apart from their timestamps.
            var indentation = new StringBuilder();
            for (int i = 0; i < depth; i++)
            {
                indentation.Append("\t");
            }
            indentation.Append(item.Header);
            builder.AppendLine(indentation.ToString());
            foreach (TreeViewItem child in item.Items)
            {
                // Recursive call with increased depth
                CopyToClipboard(child, builder, depth + 1);
            }
        }
        #endregion

        #region Window Commands

        private void CanAlwaysExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Reports any command routed to this handler as executable.
            e.CanExecute = true;
        }
        #endregion

        #region Undo Stack Integration Points

        private void TryShowUndoStack()
        {
        }
        #endregion

        #region Keyboard Handlers

        /// <summary>
        /// F5 reloads the whole tree, F2 toggles the reselection flag and reloads, and Ctrl+C
        /// copies the selected node's object text. The Ctrl+C test requires Control alone, so
        /// Ctrl+Shift+C is ignored. Being async void, the handler hands control back to WPF at its
        /// first await.
        /// </summary>
        private async void DomainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                await Refresh();
            }
            else if (e.Key == Key.F2)
            {
                await HandleExtraNodes();
            }
            else if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
            {
                CopyInformation();
            }
        }

        #endregion

        #region TreeView Handlers

        private void DomainTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Every selection change rebuilds the list view for the newly selected node.
            UpdateListView();
        }

        #endregion

        #region ListView Handlers
        /// <summary>
        /// Adds one column, 100 wide, per Standard child of tvi, headed by the child tag's name and
        /// bound to "CurrentObject.&lt;name&gt;" on each row's AdvancedTag, with
        /// ArrayStringConverter formatting the bound value. Collection children get no column.
        /// Every child is expected to carry an AdvancedTag, which is why callers run ExpandNode
        /// first to replace placeholders.
        /// </summary>
        private void CreateListViewColumns(GridView gridView, TreeViewItem tvi)
        {
            // Iterate over the child nodes
            foreach (TreeViewItem childTVI in tvi.Items)
            {
                // Access the child node's AdvancedTag (if it exists)
                AdvancedTag childTag = childTVI.Tag as AdvancedTag;

                // Check if you want to create a column for this child
                if (childTag.NodeType == NodeType.Standard)
                {
                    // Create a GridViewColumn for this child
                    GridViewColumn column = new GridViewColumn();
                    Binding binding = new Binding("CurrentObject." + childTag.Name);
                    binding.Converter = new DomainViewer.Support.ArrayStringConverter();
                    column.DisplayMemberBinding = binding;
                    column.Header = childTag.Name;
                    column.Width = 100;

                    // Add the column to the GridView
                    gridView.Columns.Add(column);
                }
            }
        }


        /// <summary>
        /// Removes the watch row whose x button was clicked, then repaints every row so even
        /// positions are AliceBlue and odd ones White, keeping the stripes alternating after a gap.
        /// When the last row goes, the watch label is hidden again. This relies on each button
        /// sitting directly in its row's DockPanel, as miAddToWatch_Click builds it.
        /// </summary>
        private void btnCloseWatchItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = (Button)e.OriginalSource;
                DockPanel dp = (DockPanel)btn.Parent;
                spWatchWindow.Children.Remove(dp);

                //this part alternates the background since it needs updating after one of the rows has been deleted
                for (int i = 0; i < spWatchWindow.Children.Count; i++)
                {
                    if (i % 2 == 0)
                    {
                        ((DockPanel)spWatchWindow.Children[i]).Background = System.Windows.Media.Brushes.AliceBlue;
                    }
                    else
                    {
                        ((DockPanel)spWatchWindow.Children[i]).Background = System.Windows.Media.Brushes.White;
                    }
                }

                if (spWatchWindow.Children.Count == 0)
                {
                    lblWatchWindow.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception) { }
        }

        #endregion

        #region TreeView Context Menu Handlers

        /// <summary>
        /// Rebuilds the shared menu for the node being right-clicked. Standard nodes get Add To
        /// Watch only when their header contains a colon and Refresh Children only when they have
        /// children; with neither, e.Handled is set so no empty menu opens. Collection nodes get
        /// only Refresh Children. Any failure, such as a node without an AdvancedTag, is swallowed.
        /// </summary>
        private void childItem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Prepare the context menu whenever it opens
            try
            {
                TreeViewItem tvi = (TreeViewItem)e.Source;
                AdvancedTag tag = (AdvancedTag)tvi.Tag;

                // This is the point where we create the context menu - not just show it.
                // Every menu item is defined here.
                tvi.ContextMenu.Items.Clear(); // first clear all exiting menu items 

                switch (tag.NodeType)
                {
                    case NodeType.Standard:
                    default:
                        if (tvi.Header.ToString().Contains(':'))
                        {
                            tvi.ContextMenu.Items.Add(_miAddToWatch);
                        }

                        if (tvi.Items.Count > 0)
                        {
                            tvi.ContextMenu.Items.Add(_miRefresh);
                        }

                        if (tvi.ContextMenu.Items.Count == 0)
                        {
                            e.Handled = true;
                        }
                        break;

                    case NodeType.List:
                    case NodeType.Dictionary:
                    case NodeType.Enumerable:
                        tvi.ContextMenu.Items.Add(_miRefresh);
                        break;
                }
            }
            catch (Exception) { }
        }

        private void childItem_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The event bubbles through ancestor nodes that carry this same handler; reading
            // e.Source rather than sender keeps the node that was clicked instead of an ancestor.
            _currentTreeViewItem = (TreeViewItem)e.Source;
        }

        //Watch window 
        private void miAddToWatch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each watch row is a DockPanel holding the parent node's header, the tag's name,
                // a bold value label and a close button.
                AdvancedTag tag = (AdvancedTag)_currentTreeViewItem.Tag;
                lblWatchWindow.Visibility = Visibility.Visible;
                DockPanel dp = new DockPanel();
                DockPanel.SetDock(dp, Dock.Top);
                // A new row is striped AliceBlue when it lands at an even position, matching the
                // repaint done in btnCloseWatchItem_Click.
                if (spWatchWindow.Children.Count % 2 == 0)
                {
                    dp.Background = System.Windows.Media.Brushes.AliceBlue;
                }

                Label header = new Label();
                header.Width = 150;

                header.Content = ((TreeViewItem)_currentTreeViewItem.Parent).Header;
                dp.Children.Add(header);

                Label name = new Label();
                name.Width = 150;
                name.Content = tag.Name;
                dp.Children.Add(name);

                Label value = new Label();
                value.HorizontalAlignment = HorizontalAlignment.Stretch;
                value.FontWeight = FontWeights.Bold;

                if (tag.PropInfo != null)
                {
                    // The value label binds to the property on the parent object instead of
                    // copying its value, so it follows that object when it reports property
                    // changes; without both a PropInfo and a ParentObject the label stays empty.
                    Binding binding = new Binding(tag.PropInfo.Name);
                    if (tag.ParentObject != null)
                    {
                        binding.Source = tag.ParentObject;
                        value.SetBinding(ContentProperty, binding);
                    }
                }

                dp.Children.Add(value);

                Button btnX = new Button();
                btnX.Content = " x ";
                btnX.Margin = new Thickness(2, 2, 3, 2);
                btnX.HorizontalAlignment = HorizontalAlignment.Right;
                btnX.Background = System.Windows.Media.Brushes.DarkRed;
                btnX.Foreground = System.Windows.Media.Brushes.White;
                btnX.FontSize = 10;
                btnX.Click += new RoutedEventHandler(btnCloseWatchItem_Click);
                dp.Children.Add(btnX);
                spWatchWindow.Children.Add(dp);
            }
            catch (Exception) { }
        }

        private void miRefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem selected = (MenuItem)e.Source;
                ContextMenu cm = (ContextMenu)selected.Parent;
                // The clicked item's parent is the shared context menu, and its PlacementTarget is
                // the node the menu opened on; that node's children are reloaded and the list view
                // rebuilt to match.
                TreeViewItem tvi = (TreeViewItem)cm.PlacementTarget;
                RefreshTreeView(tvi);
                UpdateListView();
            }
            catch (Exception) { }
        }

        #endregion

        //Clears the children of the node and loads them again
        private void RefreshTreeView(TreeViewItem tvItem)
        {
            try
            {
                AdvancedTag tag = (AdvancedTag)tvItem.Tag;
                // Clearing first lets ExpandNode rebuild from the live object with forceExpansion
                // true, so values changed since the node was loaded appear.
                tvItem.Items.Clear();
                ExpandNode(tvItem, true);
            }
            catch (Exception) { }
        }

        private void treeNode_Expanded(object sender, RoutedEventArgs e)
        {
            // Expanding loads children only while the node still holds just its untagged
            // placeholder, so collapsing and reopening keeps the existing child nodes and their
            // expansion.
            ExpandNode((TreeViewItem)e.Source, false);
        }

        private void treeNode_Selected(object sender, RoutedEventArgs e)
        {
            // Selecting forces a full reload of the node's children from its current object every
            // time, discarding the expansion state beneath it.
            ExpandNode((TreeViewItem)e.Source, true);
        }

        /// <summary>
        /// A node is refilled when forced or when its only child is an untagged placeholder.
        /// Collection nodes get element nodes from the matching Traverse method first, then
        /// property nodes of the collection object itself from BuildChildObjects; Standard nodes
        /// get property nodes only. The wait cursor shows for the duration and is restored in
        /// finally, and any exception, such as a node without a tag or object, is swallowed,
        /// leaving the node as it was at that moment.
        /// </summary>
        private void ExpandNode(TreeViewItem tvi, bool forceExpansion)
        {
            try
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;

                TreeViewItem item = tvi;
                AdvancedTag tag = (AdvancedTag)item.Tag;
                if (forceExpansion || (item.Items.Count == 1 && ((TreeViewItem)item.Items[0]).Tag == null))
                {
                    // Clearing before rebuilding removes the placeholder, so it does not stay
                    // beside the real children.
                    item.Items.Clear();

                    switch (tag.NodeType)
                    {
                        case NodeType.List:
                            TraverseList(tag.CurrentObject as IList, item);
                            BuildChildObjects(tag.CurrentObject, tag.CurrentObject.GetType(), item);
                            break;

                        case NodeType.Dictionary:
                            TraverseDictionary(tag.CurrentObject as IDictionary, item);
                            BuildChildObjects(tag.CurrentObject, tag.CurrentObject.GetType(), item);
                            break;

                        case NodeType.Enumerable:
                            TraverseEnumerable(tag.CurrentObject as IEnumerable, item);
                            BuildChildObjects(tag.CurrentObject, tag.CurrentObject.GetType(), item);
                            break;

                        case NodeType.Standard:
                        default:
                            BuildChildObjects(tag.CurrentObject, tag.CurrentObject.GetType(), item);
                            break;
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;

                // Initialize the "tvi context menu" which is used for all childitem_right-click events. if we make the menu here for the entire domain viewer
                // event handler for creating the context menu items (which have their own handlers)
                _miAddToWatch.Name = "miAddToWatch";
                _miAddToWatch.Header = "Add To Watch Window";
                _miAddToWatch.Click += miAddToWatch_Click;
                _standardMenu.Items.Add(_miAddToWatch);

                _miRefresh.Name = "miRefresh";
                _miRefresh.Header = "Refresh Children";
                _miRefresh.Click += miRefresh_Click;
                _standardMenu.Items.Add(_miRefresh);

                // The menu items are set up before the tree loads because every node's context
                // menu is filled from them. Any failure during setup or loading shows one generic
                // message, and the finally block returns the cursor to the arrow either way.
                await LoadItems();
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("Error loading domain.", "Load Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }
    }
}
