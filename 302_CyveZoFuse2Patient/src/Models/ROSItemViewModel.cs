/*
 * View model for one dated timeline entry that holds data items and a filtered view of them. Both
 * collections are created on first read. Every change to DataItems rebuilds FilteredDataItems,
 * which keeps only the items with at least one visible entry in their FilteredItems, and then
 * re-announces IsUnread. Selecting the entry makes sure one filtered item is selected. Deselecting
 * it clears the selection of each filtered item.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using Prism.Mvvm;

using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Patient.Models
{
   public class ROSItemViewModel : BindableBase
   {
      private DateTimeOffset      _Date;
      private ObjectName          _DateCalloutToolTip;
      private ObservableCollection<ROSDataItemViewModel> _DataItems;
      private bool                _IsSelected;
      private ObservableCollection<ROSDataItemViewModel> _FilteredDataItems;
      private bool                _HasInstalledRFT;

      public DateTimeOffset Date
      {
         get => _Date;
         set => SetProperty(ref _Date, value);
      }

      public ObjectName DateCalloutToolTip
      {
         get => _DateCalloutToolTip;
         set => SetProperty(ref _DateCalloutToolTip, value);
      }

      public ObservableCollection<ROSDataItemViewModel> DataItems
      {
         get 
         {
            if (null == _DataItems )
            {
               _DataItems = new ObservableCollection<ROSDataItemViewModel>();
               // Only adding, removing or replacing data items triggers the rebuild. A change in
               // the visibility of an item's FilteredItems needs an explicit call to
               // UpdateFilteredDataItems.
               _DataItems.CollectionChanged += (s,e) => {UpdateFilteredDataItems();};
            }
            return _DataItems;
         }
      }

      public bool IsSelected
      {
         get => _IsSelected;
         set  
         {
            if (_IsSelected != value)
            {
               _IsSelected = value;
               RaisePropertyChanged(nameof(IsSelected));
               if (_IsSelected)
               {
                  // An already selected filtered item is kept. Only when none is selected does the
                  // first filtered item become selected, and an empty filtered list leaves nothing
                  // selected.
                  if (FilteredDataItems?.FirstOrDefault(item => item.IsSelected) == null)
                  {
                     var firstItem = FilteredDataItems?.FirstOrDefault();
                     if (firstItem != null)
                     {
                        firstItem.IsSelected = true;
                     }
                  }
               }
               else
               {
                  // Only filtered items are cleared; items hidden by the filter keep their
                  // selection state.
                  FilteredDataItems?.ToList()?.ForEach(item => item.IsSelected = false);
               }
            }
         }
      }

      public ObservableCollection<ROSDataItemViewModel> FilteredDataItems
      {
         get 
         {
            if ( null == _FilteredDataItems )
            {
               _FilteredDataItems = new ObservableCollection<ROSDataItemViewModel>();
               // UpdateFilteredDataItems reads this property again, but the field is already set
               // by then, so the getter does not recurse.
               UpdateFilteredDataItems();
            }
            return _FilteredDataItems;
         }
      }

      public void UpdateFilteredDataItems()
      {
         // The list is cleared and then refilled, so listeners see a clear followed by additions.
         FilteredDataItems.Clear();
         FilteredDataItems.AddRange(DataItems.Where( item => item.FilteredItems.Any(r => r.IsVisible)));
         UpdateIsUnreadStatus();
      }

      /// <summary>
      /// This is computed on each read, so bindings learn of changes only through
      /// UpdateIsUnreadStatus.
      /// </summary>
      public bool IsUnread => FilteredDataItems.Any(x => x.IsUnread);

      /// <summary>
      /// This is a plain auto-property, so setting it raises no PropertyChanged.
      /// </summary>
      public bool IsCurrent{ get; set; }
         
      public bool HasInstalledRFT 
      {
         get => _HasInstalledRFT;
         set =>SetProperty(ref _HasInstalledRFT, value);
      }          
      
      public void UpdateIsUnreadStatus()
      {
         RaisePropertyChanged(nameof(IsUnread));
      }
      
      private bool CanToggleView() => FilteredDataItems?.Any() == true;
   }
}
