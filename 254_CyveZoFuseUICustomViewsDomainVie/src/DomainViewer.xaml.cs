/*
 * Shows the live domain model in a WPF window as a tree of root nodes for the session, the left
 * and right active products, their instrument objects and, under a standalone host, the current
 * patient, with properties, collection entries and dictionary entries as children. Child nodes are
 * built lazily: a placeholder child with no tag marks a node as expandable, and ExpandNode
 * replaces it with real children the first time the node is expanded, selected or refreshed.
 * Selecting a node fills the grid view with rows of AdvancedTags and one column per plain
 * property, bound through each row's CurrentObject. A context menu shared by all property nodes
 * offers refresh and a watch window of live-bound values, and window commands refresh, save or
 * copy the tree as tab-indented text, toggle non-public properties and show the undo history.
 */
#region Using directives

using Microsoft.Win32;

using CyveZo.Fuse.ADL;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.Library.ValueConverters;
using CyveZo.Fuse.StandaloneDomain;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using CyveZo.Fuse.Library.UndoRedo;
using DomainViewer.Support;

#endregion

namespace CyveZo.Fuse.UI.CustomViews.DomainViewer
{
   public partial class DomainViewer : Window
   {
      /// <summary>
      /// Header texts of the root nodes; all but the patient header also serve as the names of
      /// their root tags.
      /// </summary>
      private const string SESSION_HEADER = "Session";
      private const string APL_HEADER = "Active Product Left";
      private const string APR_HEADER = "Active Product Right";
      private const string RIL_HEADER = "Ratatosk Instrument Left";
      private const string RIR_HEADER = "Ratatosk Instrument Right";
      private const string PATIENT_HEADER = "Current Patient";

      /// <summary>
      /// The undo redo history window, if shown.
      /// </summary>
      private UndoRedoHistory history;

      // Context menu items.
      private ContextMenu _standardMenu = new ContextMenu();
      /// <summary>
      /// Both menu items stay in the one shared menu for the window's lifetime;
      /// childItem_ContextMenuOpening clears the menu and puts back only the items that fit each
      /// node.
      /// </summary>
      private MenuItem _miAddToWatch = new MenuItem();
      private MenuItem _miRefresh = new MenuItem();
      /// <summary>
      /// Node last released with the right mouse button, read by the Add To Watch handler; it
      /// starts as an empty placeholder so it is never null.
      /// </summary>
      private TreeViewItem _currentTreeViewItem = new TreeViewItem();

      /// <summary>
      /// The tree is only filled once the window has loaded, in Window_Loaded; selection changes
      /// drive the grid view.
      /// </summary>
      public DomainViewer()
      {
         InitializeComponent();

         // Register event handlers.
         this.trvDomain.SelectedItemChanged += trvDomain_SelectedItemChanged;
      }

      /// <summary>
      /// Rebuilds every root node from scratch, discarding any expansion state. Each root's direct
      /// children are built eagerly, while deeper levels wait for lazy expansion.
      /// </summary>
      private void LoadItems()
      {
         // Clear items for refresh.
         this.trvDomain.Items.Clear();

         // Get the left and right active products.
         ActiveProduct apL = Session.Instance.GetActiveProduct(EarSide.LEFT_EAR);
         // Either side may have no active product; its root node is still added, with a tag
         // holding null and no children.
         ActiveProduct apR = Session.Instance.GetActiveProduct(EarSide.RIGHT_EAR);

         // Create the session tree item and grid children.
         AdvancedTag tagSession = new AdvancedTag(SESSION_HEADER, NodeType.Standard, Session.Instance, null, null);
         TreeViewItem tvSession = this.CreateTreeViewItem(SESSION_HEADER, tagSession);
         this.BuildChildObjects(Session.Instance, Session.Instance.GetType(), tvSession);
         this.trvDomain.Items.Add(tvSession);

         // Create the APL tree item and grid children.
         AdvancedTag tagAPL = new AdvancedTag(APL_HEADER, NodeType.Standard, apL, null, null);
         TreeViewItem tvAPL = this.CreateTreeViewItem(APL_HEADER, tagAPL);
         if (apL != null)
         {
            this.BuildChildObjects(apL, apL.GetType(), tvAPL);
         }
         this.trvDomain.Items.Add(tvAPL);

         // Create the APR tree item and grid children.
         AdvancedTag tagAPR = new AdvancedTag(APR_HEADER, NodeType.Standard, apR, null, null);
         TreeViewItem tvAPR = this.CreateTreeViewItem(APR_HEADER, tagAPR);
         if (apR != null)
         {
            this.BuildChildObjects(apR, apR.GetType(), tvAPR);
         }
         this.trvDomain.Items.Add(tvAPR);

         // Create the RIL tree item and grid children.
         TreeViewItem tvRIL = this.CreateTreeViewItem(RIL_HEADER, null);
         // The instrument root gets a tag only when the product and its framework controller
         // exist; otherwise its Tag stays null, so selecting it shows nothing in the grid.
         if (apL != null && apL.FrameWorkController != null)
         {
            // The instrument object is looked up by the product's own ear side and cast directly,
            // so an object of another type throws and aborts the load, which either caller turns
            // into an error message.
            RatatoskProduct ril = (RatatoskProduct) apL.FrameWorkController.GetInstrumentObject(apL.EarSide);
            AdvancedTag tagRIL = new AdvancedTag(RIL_HEADER, NodeType.Standard, ril, null, null);
            tvRIL.Tag = tagRIL;

            if (ril != null)
            {
               this.BuildChildObjects(ril, ril.GetType(), tvRIL);
            }
         }
         this.trvDomain.Items.Add(tvRIL);

         // Create the RIR tree item and grid children.
         TreeViewItem tvRIR = this.CreateTreeViewItem(RIR_HEADER, null);
         if (apR != null && apR.FrameWorkController != null)
         {
            RatatoskProduct rir = (RatatoskProduct) apR.FrameWorkController.GetInstrumentObject(apR.EarSide);
            AdvancedTag tagRIR = new AdvancedTag(RIR_HEADER, NodeType.Standard, rir, null, null);
            tvRIR.Tag = tagRIR;
            if (rir != null)
            {
               this.BuildChildObjects(rir, rir.GetType(), tvRIR);
            }
         }
         this.trvDomain.Items.Add(tvRIR);

         // Create the Current Patient tree item and grid children.
         if (Session.Instance.Host.GetType().Name == "StandAloneHost")
         {
            // The patient root exists only when the host's runtime type is named StandAloneHost
            // and never gets a tag; refreshing it through the Refresh command clears its children
            // without rebuilding them.
            TreeViewItem tvCurrentPatient = this.CreateTreeViewItem(PATIENT_HEADER, null);
            SAPatient currentPatient = SADomain.Instance.CurrentPatient;
            if (currentPatient != null)
            {
               this.BuildChildObjects(currentPatient, currentPatient.GetType(), tvCurrentPatient);
            }
            this.trvDomain.Items.Add(tvCurrentPatient);
         }
      }

      /// <summary>
      /// Adds one child node per tag returned by TreeStructureHelper.GetChildObjects. Tags without
      /// PropInfo are skipped, and a node whose CurrentObject is null is built but never added, so
      /// null properties do not appear in the tree.
      /// </summary>
      private void BuildChildObjects(object instance, Type type, TreeViewItem parentItem)
      {
         List<AdvancedTag> childInfo = TreeStructureHelper.GetChildObjects(instance, type, true);

         if (childInfo != null && childInfo.Count > 0)
         {
            foreach (AdvancedTag tag in childInfo)
            {
               if (!(tag.PropInfo == null))
               {
                  // Create new node to hold the object's properties.
                  TreeViewItem childItem = new TreeViewItem();
                  childItem.Name = tag.PropInfo.Name;
                  childItem.Tag = tag;
                  childItem.ContextMenu = this._standardMenu;
                  // Expanded is a bubbling routed event, so this handler also fires for entry
                  // nodes further down, which register no handler of their own; treeNode_Expanded
                  // therefore works on e.Source, and ExpandNode ignores the repeated calls from
                  // higher ancestors because the placeholder is already gone.
                  childItem.Expanded += this.treeNode_Expanded;
                  childItem.MouseRightButtonUp += childItem_MouseRightButtonUp;
                  childItem.ContextMenuOpening += childItem_ContextMenuOpening;

                  if (tag.CurrentObject != null)
                  {
                     childItem.Header = tag.Header;
                     // Collection node types get a placeholder here; AddPropertiesForComplexItem
                     // then adds one for other reference types only if none exists, so a node
                     // never holds two placeholders.
                     this.AddPlusSignForItemsWithChild(childItem, tag.NodeType);

                     parentItem.Items.Add(childItem);

                     this.AddPropertiesForComplexItem(childItem, tag);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Adds one node per dictionary entry. Dictionaries of ADL parameters are read through their
      /// generic interface so the string key and typed value are available; all others go through
      /// the non-generic DictionaryEntry enumeration. Each entry's tag receives the dictionary
      /// alongside the entry value.
      /// </summary>
      private void TraverseDictionary(IDictionary currentDictionary, TreeViewItem parentItem)
      {
         if (currentDictionary is IDictionary<string, ADLParameter>) // ADL Parameters dictionary.
         {
            foreach (KeyValuePair<string, ADLParameter> parameter in (IDictionary<string, ADLParameter>) currentDictionary)
            {
               // Entries with a null value or an empty key are left out; the rest always get a
               // placeholder and show the parameter's text, while the key becomes the tag name.
               if (parameter.Value != null && !string.IsNullOrEmpty(parameter.Key))
               {
                  // Create parameter item and set tag and context menu.
                  TreeViewItem childItem = new TreeViewItem();
                  childItem.ContextMenu = this._standardMenu;
                  childItem.MouseRightButtonUp += childItem_MouseRightButtonUp;
                  childItem.ContextMenuOpening += childItem_ContextMenuOpening;
                  childItem.Items.Add(new TreeViewItem()); // Dummy node to allow lazy expansion.
                  childItem.Header = parameter.Value.ToString();
                  AdvancedTag tag = new AdvancedTag(parameter.Key.ToString(), NodeType.Standard, parameter.Value,
                                          currentDictionary, null);
                  childItem.Tag = tag;

                  parentItem.Items.Add(childItem);
               }
            }
         }
         else // Traverse the generic dictionary.
         {
            foreach (DictionaryEntry current in currentDictionary)
            {
               // Create node for each item and set the tag.
               TreeViewItem childItem = new TreeViewItem();
               childItem.ContextMenu = this._standardMenu;
               childItem.MouseRightButtonUp += childItem_MouseRightButtonUp;
               childItem.ContextMenuOpening += childItem_ContextMenuOpening;
               // Pairs of doubles are leaves with no placeholder: key 0.5 and value 2 give the
               // header [0.5, 2] in a culture whose decimal separator is a period, since each
               // number is formatted before the invariant format string is applied.
               if (current.Key is double && current.Value is double)
               {
                  // Dictionary of double pairs, displayed as [key, value].
                  childItem.Header = string.Format(CultureInfo.InvariantCulture,
                                                   "[{0}, {1}]", current.Key.ToString(), current.Value.ToString());
                  AdvancedTag tag = new AdvancedTag(current.Key.ToString(), NodeType.Standard, current.Value,
                                                    currentDictionary, null);
                  childItem.Tag = tag;
               }
               else if (current.Key is long && current.Value != null && !string.IsNullOrEmpty(current.Value.ToString()))
               {
                  // The key is an identifier for the value and has no
                  // value type name to display.
                  string name = string.Empty;

                  childItem.Header = current.Value.ToString();
                  TreeStructureHelper.GetCollectionItemName(current.Value, current.Value.GetType(), out name);
                  childItem.Items.Add(new TreeViewItem());// Dummy node

                  AdvancedTag tag = new AdvancedTag(current.Key.ToString(), NodeType.Standard, current.Value,
                                                    currentDictionary, null);
                  childItem.Tag = tag;
               }
               else
               {
                  // Typical dictionary case where Key=key Value=value.
                  string name = string.Empty;

                  // Get the name for the item if available.
                  if (current.Value != null)
                  {
                     // Null values skip the name lookup and get no placeholder, so they show the
                     // key and cannot be expanded.
                     TreeStructureHelper.GetCollectionItemName(current.Value, current.Value.GetType(), out name);
                     childItem.Items.Add(new TreeViewItem()); // Dummy node
                  }

                  // Display the name is there is one.
                  if (string.IsNullOrEmpty(name))
                  {
                     childItem.Header = current.Key.ToString();
                  }
                  else
                  {
                     childItem.Header = name;
                  }
                  // The tag name is the displayed header, so it is the found item name when there
                  // is one and the key's text otherwise.
                  AdvancedTag tag = new AdvancedTag(childItem.Header.ToString(), NodeType.Standard,
                                                    current.Value, currentDictionary, null);
                  childItem.Tag = tag;
               }

               // Add each tree item to the tree.
               parentItem.Items.Add(childItem);
            }
         }
      }

      /// <summary>
      /// Adds one node per element of any enumerable; a null sequence adds nothing. Numbers,
      /// strings and enums become leaves showing their text, while other elements get a placeholder
      /// and are labelled with TreeStructureHelper's item name, or List Item when none is found.
      /// </summary>
      private void TraverseEnumerable(IEnumerable currentList, TreeViewItem parentItem)
      {
         if (currentList != null)
         {
            foreach (object item in currentList)
            {
               // Create node for each item and set the tag.
               TreeViewItem childItem = new TreeViewItem();
               childItem.ContextMenu = this._standardMenu;
               childItem.MouseRightButtonUp += childItem_MouseRightButtonUp;
               childItem.ContextMenuOpening += childItem_ContextMenuOpening;

               if (item is short || item is double || item is int || item is long || item is string || item is Enum)
               {
                  // Value based types or strings can be displayed without formatting.
                  childItem.Header = item.ToString();
                  AdvancedTag tag = new AdvancedTag(childItem.Header.ToString(), NodeType.Standard,
                                                    item, currentList, null);
                  childItem.Tag = tag;
               }
               else
               {
                  string name = string.Empty;

                  // Get the name for the item if available.
                  if (item != null)
                  {
                     TreeStructureHelper.GetCollectionItemName(item, item.GetType(), out name);
                     // A null element gets no placeholder and ends up as a List Item leaf whose
                     // tag holds null.
                     childItem.Items.Add(new TreeViewItem()); // Dummy node
                  }
                  if (string.IsNullOrEmpty(name))
                  {
                     // If no item name could be found, just display "List Item".
                     childItem.Header = "List Item";
                  }
                  else
                  {
                     childItem.Header = name;
                  }

                  AdvancedTag tag = new AdvancedTag(childItem.Header.ToString(), NodeType.Standard,
                                                             item, currentList, null);
                  childItem.Tag = tag;
               }

               // Add each tree item to the tree.
               parentItem.Items.Add(childItem);
            }
         }
      }

      /// <summary>
      /// Lists need nothing beyond enumeration, so they share the enumerable traversal.
      /// </summary>
      private void TraverseList(IList currentList, TreeViewItem parentItem)
      {
         this.TraverseEnumerable(currentList, parentItem);
      }

      /// <summary>
      /// Fills the grid view for the selected node. Rows are AdvancedTags, so every column binding
      /// path starts at the row tag's CurrentObject, and the columns come from the plain properties
      /// of one object.
      /// </summary>
      private void UpdateListView()
      {
         // Clear the list view and create columns.
         this.lvDomain.ItemsSource = null;
         GridView gridView = this.lvDomain.View as GridView;
         gridView.Columns.Clear();

         TreeViewItem tvi = this.trvDomain.SelectedItem as TreeViewItem;
         // Nodes without a tag, such as the patient root, leave the grid cleared and empty.
         AdvancedTag tag = ((TreeViewItem) this.trvDomain.SelectedItem).Tag as AdvancedTag;

         if (tag != null)
         {
            // Lazy expansion of the new selected node to create the columns and 
            // fill the list view.
            ExpandNode(tvi, false);
            ObservableCollection<AdvancedTag> rows = new ObservableCollection<AdvancedTag>();
            switch (tag.NodeType)
            {
               // A plain object gives a single row, the selected tag itself, with one column per
               // plain child property.
               case NodeType.Standard:
                  this.CreateListViewColumns(gridView, tvi);
                  rows.Add(tag);
                  break;

               case NodeType.List:
               case NodeType.Dictionary:
               case NodeType.Enumerable:
                  // For collections, the first child is expanded and its plain children define the
                  // columns for all rows; each child node's tag becomes a row, including children
                  // added for the collection object's own properties, and rows whose objects lack
                  // a column's property show empty cells there.
                  if (tvi.Items.Count > 0)
                  {
                     TreeViewItem rowObject = tvi.Items[0] as TreeViewItem;
                     ExpandNode(rowObject, false);
                     this.CreateListViewColumns(gridView, rowObject);
                  }

                  // Get the new row objects and add to the rows collection for the list view.
                  foreach (TreeViewItem item in tvi.Items)
                  {
                     AdvancedTag subTag = item.Tag as AdvancedTag;
                     rows.Add(subTag);
                  }
                  break;
            }

            lvDomain.ItemsSource = rows;
         }
      }
      #region TreeView Support Methods
      /// <summary>
      /// Root nodes are made here; unlike property nodes they get no context menu or handlers of
      /// their own.
      /// </summary>
      private TreeViewItem CreateTreeViewItem(string header, AdvancedTag tag)
      {
         TreeViewItem retVal = new TreeViewItem();
         retVal.Header = header;
         retVal.Tag = tag;

         return retVal;
      }

      /// <summary>
      /// Standard nodes are not given a placeholder here; AddPropertiesForComplexItem decides
      /// separately whether they can expand.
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
               item.Items.Add(new TreeViewItem()); // Dummy node added for lazy expansion.
               break;
         }
      }

      /// <summary>
      /// Gives properties of a reference type other than string a placeholder so they can be
      /// expanded into their own properties; value types and strings stay leaves.
      /// </summary>
      private void AddPropertiesForComplexItem(TreeViewItem childItem, AdvancedTag tag)
      {
         if (tag.PropInfo.PropertyType.IsClass &&
             !tag.PropInfo.PropertyType.IsValueType &&
             !tag.PropInfo.PropertyType.IsPrimitive &&
             tag.PropInfo.PropertyType.FullName != "System.String")
         {
            try
            {
               if (childItem.Items.Count == 0)
               {
                  childItem.Items.Add(new TreeViewItem()); // Dummy node added for lazy expansion.
               }
            }
            catch
            {
            }
         }
      }

      #endregion

      #region Context Menu Methods
      /// <summary>
      /// Suggests a file name from the format: {0} the name, {1}-{2}-{3} year, month and day
      /// without zero padding, and {4} the long time with colons replaced by dots because Windows
      /// file names cannot contain colons, so a long time of 14:05:09 becomes 14.05.09.
      /// </summary>
      private SaveFileDialog GetSaveFileDialog(string filter, string format, string name)
      {
         SaveFileDialog fileDialog = new SaveFileDialog();
         fileDialog.Filter = filter;
         string time = DateTime.Now.ToLongTimeString().Replace(":", ".");
         fileDialog.FileName = string.Format(CultureInfo.CurrentCulture,
                                             format,
                                             name,
                                             DateTime.Now.Year,
                                             DateTime.Now.Month,
                                             DateTime.Now.Day,
                                             time);
         return fileDialog;
      }

      /// <summary>
      /// Writes the tree as currently built, one tab-indented line per node after a timestamp line.
      /// The writer opens in append mode, so choosing an existing file adds the snapshot to its
      /// end.
      /// </summary>
      private void Save()
      {
         SaveFileDialog sfDialog = GetSaveFileDialog("Text Files (*.txt)|*.txt",
                                                     "{0} {1}-{2}-{3} {4}.txt",
                                                     "Domain Snapshot");

         try
         {
            if (sfDialog.ShowDialog() == true)
            {
               StreamWriter writer = new StreamWriter(sfDialog.FileName, true);
               writer.WriteLine(DateTime.Now.ToLongDateString() + " | " + DateTime.Now.ToLongTimeString());
               // For every root item, iterate through the children to write to file.
               foreach (TreeViewItem item in this.trvDomain.Items)
               {
                  this.WriteToFile(item, writer, 0);
               }
               writer.Close();
            }
         }
         catch (Exception exc)
         {
            MessageBox.Show("Error during Save As operation. Message: " + exc.Message,
                             "Save Error",
                             MessageBoxButton.OK,
                             MessageBoxImage.Hand);
         }
      }

      /// <summary>
      /// Builds the same text as Save and puts it on the clipboard; passing true keeps it there
      /// after the application exits.
      /// </summary>
      private void CopyModel()
      {
         StringBuilder sb = new StringBuilder();
         sb.AppendLine(DateTime.Now.ToLongDateString() + " | " + DateTime.Now.ToLongTimeString());
         // For every root item, iterate through the children to add to the builder.
         foreach (TreeViewItem item in this.trvDomain.Items)
         {
            this.CopyToClipboard(item, sb, 0);
         }
         Clipboard.SetDataObject(sb.ToString(), true);
      }

      /// <summary>
      /// Writes the node at its depth, then its children one level deeper, so root headers start
      /// without indentation. Placeholders have no header and come out as lines holding only tabs.
      /// </summary>
      private void WriteToFile(TreeViewItem item, StreamWriter writer, int depth)
      {
         StringBuilder sb = new StringBuilder();
         for(int i = 0; i < depth; i++)
         {
            sb.Append("\t");
         }
         sb.Append(item.Header);
         writer.WriteLine(sb.ToString());

         foreach (TreeViewItem childItem in item.Items)
         {
            // Write the child item to the file.
            this.WriteToFile(childItem, writer, depth + 1);
         }
      }

      /// <summary>
      /// Same traversal as WriteToFile, appending to the shared builder instead of a file.
      /// </summary>
      private void CopyToClipboard(TreeViewItem item, StringBuilder builder, int depth)
      {
         StringBuilder sb = new StringBuilder();
         for (int i = 0; i < depth; i++)
         {
            sb.Append("\t");
         }
         sb.Append(item.Header);
         builder.AppendLine(sb.ToString());
         foreach (TreeViewItem childItem in item.Items)
         {
            // Write the child item to the builder.
            this.CopyToClipboard(childItem, builder, depth + 1);
         }
      }

      #endregion

      #region Events

      #region Main Window Events

      /// <summary>
      /// Handles every window command by the RoutedUICommand name; any failure shows a generic
      /// error, and the cursor is restored in finally.
      /// </summary>
      private void ExecuteCommand(object sender, ExecutedRoutedEventArgs e)
      {
         try
         {
            this.Cursor = Cursors.Wait;

            string param = ((RoutedUICommand) e.Command).Name;
            switch (param)
            {
               // With nothing selected the whole tree is rebuilt; otherwise only the selected
               // node's children are rebuilt and the grid redrawn.
               case "Refresh":
                  TreeViewItem selectedItem = this.trvDomain.SelectedItem as TreeViewItem;
                  if (selectedItem == null)
                  {
                     this.LoadItems();
                  }
                  else
                  {
                     this.RefreshTreeView(selectedItem);
                     this.UpdateListView();
                  }
                  break;

               case "Save":
                  this.Save();
                  break;

               case "CopyModel":
                  this.CopyModel();
                  break;

               // The check state is flipped by hand and copied to the helper's static flag; nodes
               // already built keep their children until they are refreshed or the tree is
               // reloaded.
               case "IncludeNonPublic":
                  this.miIncludeNonPublic.IsChecked = !this.miIncludeNonPublic.IsChecked;
                  TreeStructureHelper.IncludeNonPublicProperties = this.miIncludeNonPublic.IsChecked;
                  break;

               case "ShowUndoStack":
                  TryShowUndoStack();
                  break;
            }
         }
         catch (Exception exc)
         {
            MessageBox.Show("Error executing command.",
                             "Command Error",
                             MessageBoxButton.OK,
                             MessageBoxImage.Hand);
         }
         finally
         {
            this.Cursor = Cursors.Arrow;
         }
      }

      /// <summary>
      /// Every command bound to this handler is always enabled.
      /// </summary>
      private void CanAlwaysExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         e.CanExecute = true;
      }

      /// <summary>
      /// Keeps at most one history window: while it is open the command does nothing, and its
      /// Closed handler clears the field so the next command opens a fresh one.
      /// </summary>
      private void TryShowUndoStack()
      {
         if (history == null)
         {
            this.history = new UndoRedoHistory();
            this.history.Show();

            this.history.Closed += delegate(object sender, EventArgs e)
                                   {
                                      history = null;
                                   };
         }
      }
      #endregion
      #region TreeView Events

      private void trvDomain_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
      {
         this.UpdateListView();
      }
      #endregion

      #region ListView Events

      /// <summary>
      /// Create the values columns for the ListView.
      /// </summary>
      /// <param name="gridView">The grid view of the list view.</param>
      /// <param name="tvi">The sections tree view item.</param>
      private void CreateListViewColumns(GridView gridView, TreeViewItem tvi)
      {
         // Only Standard children become columns, so collection-valued properties get none. Each
         // column binds CurrentObject followed by the property name on the row tag, through
         // ArrayStringConverter, at a fixed width of 100.
         foreach (TreeViewItem item in tvi.Items)
         {
            AdvancedTag tag = item.Tag as AdvancedTag;
            if (tag.NodeType == NodeType.Standard)
            {
               GridViewColumn col = new GridViewColumn();
               Binding valueBinding = new Binding("CurrentObject." + tag.Name);
               valueBinding.Converter = new ArrayStringConverter();
               col.DisplayMemberBinding = valueBinding;
               col.Header = tag.Name;
               col.Width = 100;
               gridView.Columns.Add(col);
            }
         }
      }
      #endregion

      #region Watch Window Methods
      /// <summary>
      /// Removes the watch row holding the clicked button, then recolours every row because removal
      /// shifts their positions: even positions get AliceBlue and odd ones White. The watch header
      /// is hidden again once no rows remain.
      /// </summary>
      private void btnCloseWatchItem_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            DockPanel parent = (DockPanel) ((Button) e.OriginalSource).Parent;
            this.spWatchWindow.Children.Remove(parent);

            // Re-apply the alternating background colors.
            for (int i = 0; i < this.spWatchWindow.Children.Count; i++)
            {
               if (i % 2 == 0)
               {
                  ((DockPanel) this.spWatchWindow.Children[i]).Background = Brushes.AliceBlue;
               }
               else
               {
                  ((DockPanel) this.spWatchWindow.Children[i]).Background = Brushes.White;
               }
            }

            if (this.spWatchWindow.Children.Count == 0)
            {
               this.lblWatchWindow.Visibility = Visibility.Collapsed;
            }
         }
         catch (Exception exc)
         {
         }
      }
      #endregion

      #region Node Events
      /// <summary>
      /// Because all nodes share one menu, its items are reset on each opening: collections offer
      /// only refresh, while other nodes offer Add To Watch when their header contains a colon and
      /// refresh when they have children.
      /// </summary>
      private void childItem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
      {
         try
         {
            TreeViewItem childItem = (TreeViewItem) e.Source;
            AdvancedTag tag = (AdvancedTag) childItem.Tag;

            childItem.ContextMenu.Items.Clear();

            // Decide which menu items are shown depending on the node type.
            switch (tag.NodeType)
            {
               case NodeType.List:
               case NodeType.Dictionary:
               case NodeType.Enumerable:
                  childItem.ContextMenu.Items.Add(this._miRefresh);
                  break;

               default:
                  if (childItem.Header.ToString().Contains(":"))
                  {
                     childItem.ContextMenu.Items.Add(this._miAddToWatch);
                  }

                  if (childItem.Items.Count > 0)
                  {
                     childItem.ContextMenu.Items.Add(this._miRefresh);
                  }

                  // Cancel the context menu when it has no menu items.
                  if (childItem.ContextMenu.Items.Count == 0)
                  {
                     // Marking the event handled when nothing was added stops an empty menu from
                     // opening.
                     e.Handled = true;
                  }
                  break;
            }
         }
         catch (Exception exc)
         {
         }
      }

      /// <summary>
      /// Remembers the right-clicked node for miAddToWatch_Click; e.Source is the node released on,
      /// even when this handler runs on an ancestor.
      /// </summary>
      private void childItem_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
      {
         this._currentTreeViewItem = (TreeViewItem) e.Source;
      }
      #endregion
      #region Context Menu Events

      #region Watch Window Context Menu Events
      /// <summary>
      /// Adds a watch row for the last right-clicked node: its parent's header, its tag name, and a
      /// bold value label bound to the property named by PropInfo on the tag's ParentObject, so WPF
      /// binding keeps the value current. Rows without PropInfo or ParentObject show an empty
      /// value.
      /// </summary>
      private void miAddToWatch_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            AdvancedTag currentTreeViewTag = (AdvancedTag) _currentTreeViewItem.Tag;
            this.lblWatchWindow.Visibility = Visibility.Visible;

            // Create a new dock panel to hold the section label, item label, value and remove button.
            DockPanel dp = new DockPanel();
            // Rows at even positions, counted before this one is added, are shaded AliceBlue,
            // matching the scheme btnCloseWatchItem_Click restores.
            if (this.spWatchWindow.Children.Count % 2 == 0)
            {
               dp.Background = Brushes.AliceBlue;
            }

            Label lblParent = new Label();
            lblParent.Width = 150;
            lblParent.Content = ((TreeViewItem)_currentTreeViewItem.Parent).Header;
            dp.Children.Add(lblParent);

            Label lblName = new Label();
            lblName.Width = 150;
            lblName.Content = currentTreeViewTag.Name;
            dp.Children.Add(lblName);

            Label lblValue = new Label();
            lblValue.HorizontalAlignment = HorizontalAlignment.Stretch;
            lblValue.FontWeight = FontWeights.Bold;

            // Only try to bind if this item has a PropInfo on the items tag.
            if (currentTreeViewTag.PropInfo != null)
            {
               Binding b = new Binding(currentTreeViewTag.PropInfo.Name);
               if (currentTreeViewTag.ParentObject != null)
               {
                  b.Source = currentTreeViewTag.ParentObject;
                  lblValue.SetBinding(ContentControl.ContentProperty, b);
               }
            }
            dp.Children.Add(lblValue);

            Button btnClose = new Button();
            btnClose.Content = " x ";
            btnClose.Margin = new Thickness(2, 2, 3, 2);
            btnClose.HorizontalAlignment = HorizontalAlignment.Right;
            btnClose.Background = Brushes.DarkRed;
            btnClose.Foreground = Brushes.White;
            btnClose.FontSize = 10;
            btnClose.Click += this.btnCloseWatchItem_Click;
            dp.Children.Add(btnClose);

            this.spWatchWindow.Children.Add(dp);
         }
         catch (Exception exc)
         {

         }
      }
      #endregion

      #region Standard Context Menu Events
      private void miRefresh_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            // The shared menu's PlacementTarget is the node it was opened on, which is the node to
            // refresh.
            TreeViewItem parent = (TreeViewItem) ((ContextMenu) ((MenuItem) e.Source).Parent).PlacementTarget;
            RefreshTreeView(parent);
            UpdateListView();
         }
         catch (Exception exc)
         {
         }
      }
      #endregion

      /// <summary>
      /// Discards the node's children and rebuilds them from its tag through a forced expansion. A
      /// node without a tag ends up with no children, because the failure is swallowed after
      /// clearing.
      /// </summary>
      private void RefreshTreeView(TreeViewItem tvItem)
      {
         try
         {
            AdvancedTag tag = (AdvancedTag) tvItem.Tag;
            tvItem.Items.Clear();
            ExpandNode(tvItem, true);
         }
         catch (Exception exc)
         {
         }
      }

      /// <summary>
      /// e.Source is the expanded node itself, which may be a descendant of the node owning this
      /// handler.
      /// </summary>
      private void treeNode_Expanded(object sender, RoutedEventArgs e)
      {
         this.ExpandNode((TreeViewItem) e.Source, false);
      }

      /// <summary>
      /// Replaces a node's children when forced or when its only child is the placeholder,
      /// recognised by a null Tag; otherwise the call leaves the node alone. Collections list their
      /// entries first, then the collection object's own properties. Failures, such as a null
      /// CurrentObject or a node without a tag, are swallowed and can leave the node empty or
      /// partly built.
      /// </summary>
      private void ExpandNode(TreeViewItem tvi, bool forceExpansion)
      {
         try
         {
            this.Cursor = Cursors.Wait;
            TreeViewItem currentItem = tvi as TreeViewItem;
            AdvancedTag tag = (AdvancedTag) currentItem.Tag;

            // Rebuild the sub nodes if forced or if only the dummy node is present.
            if ((forceExpansion || (currentItem.Items.Count == 1 && (currentItem.Items[0] as TreeViewItem).Tag == null)))
            {
               currentItem.Items.Clear();

               switch (tag.NodeType)
               {
                  case NodeType.List:
                     this.TraverseList(tag.CurrentObject as IList, currentItem);
                     this.BuildChildObjects(tag.CurrentObject, tag.CurrentObject.GetType(), currentItem);
                     break;

                  case NodeType.Dictionary:
                     this.TraverseDictionary(tag.CurrentObject as IDictionary, currentItem);
                     this.BuildChildObjects(tag.CurrentObject, tag.CurrentObject.GetType(), currentItem);
                     break;

                  case NodeType.Enumerable:
                     this.TraverseEnumerable(tag.CurrentObject as IEnumerable, currentItem);
                     this.BuildChildObjects(tag.CurrentObject, tag.CurrentObject.GetType(), currentItem);
                     break;

                  default:
                     this.BuildChildObjects(tag.CurrentObject, tag.CurrentObject.GetType(), currentItem);
                     break;
               }
            }
         }
         catch (Exception exc)
         {
         }
         finally
         {
            this.Cursor = Cursors.Arrow;
         }
      }

      #endregion

      /// <summary>
      /// Sets up the two shared menu items once, hides the empty watch header and loads the tree;
      /// any failure shows a generic load error.
      /// </summary>
      private void Window_Loaded(object sender, RoutedEventArgs e)
      {
         try
         {
            // Set Up Context Menu Items.
            this.Cursor = Cursors.Wait;

            // Add To Watch
            _miAddToWatch.Name = "miAddToWatch";
            _miAddToWatch.Header = "Add To Watch Window";
            _miAddToWatch.Click += this.miAddToWatch_Click;
            _standardMenu.Items.Add(_miAddToWatch);

            // Refresh
            _miRefresh.Name = "miRefresh";
            _miRefresh.Header = "Refresh Children";
            _miRefresh.Click += this.miRefresh_Click;
            _standardMenu.Items.Add(_miRefresh);

            // Hide watch window label initially.
            this.lblWatchWindow.Visibility = Visibility.Collapsed;
            this.LoadItems();
         }
         catch (Exception header)
         {
            MessageBox.Show("Error loading domain.", 
                             "Load Error", 
                             MessageBoxButton.OK, 
                             MessageBoxImage.Hand);
         }
         finally
         {
            this.Cursor = Cursors.Arrow;
         }
      }

      #endregion
   }
}
