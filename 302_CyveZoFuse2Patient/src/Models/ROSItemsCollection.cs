/*
 * Collection of timeline entries with lookups over every entry's data items. Each lookup flattens
 * the DataItems of each entry and the Items of each data item into one sequence, then returns the
 * first match or null. Find matches by type and by ID, ignoring case. The fine-tuning lookup
 * matches on the request's LastFittedID. The ratings lookup chains onto it and matches a ratings
 * item that has the found fine-tuning item's ID.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using CyveZo.XPlatform.CloudCommonData.Models;

namespace CyveZo.Fuse2.Patient.Models
{
   public class ROSItemsCollection : ObservableCollection<ROSItemViewModel>
   {    
      /// <summary>
      /// The search runs in entry order, then data item order, then item order, so on duplicate IDs
      /// the earliest match wins.
      /// </summary>
      public T Find<T>(string id) where T : class
      {
         return this.SelectMany(item => item.DataItems, (item, dataItem) => new { item, dataItem })
                    .SelectMany(  a => a.dataItem?.Items, 
                                 (a, ros) => new { a.item, a.dataItem, ros })
                    .Where(a => (a.ros is T) && String.Equals(a.ros.ID, id, StringComparison.OrdinalIgnoreCase))
                    .Select(a => a.ros)
                    .FirstOrDefault() as T;
      }

      public FineTuningViewModel FindFineTuningViewModel(RemoteServiceRequestViewModel rsr)
      {
         FineTuningViewModel result = null;
         // This takes the first hearing instrument with a nonzero LastFittedID. A null request,
         // data model or instrument list, or no such instrument, gives null and skips the search.
         var lastFittiedId = rsr?.DataModel?.HearingInstruments?.FirstOrDefault(hi => (hi?.LastFittedID ?? 0) != 0)?.LastFittedID;
         if (lastFittiedId != null)
         {
            result = this.SelectMany(item => item.DataItems, (item, dataItem) => new { item, dataItem })
                         .SelectMany(  a => a.dataItem.Items, 
                                      (a, ros) => new { a.item, a.dataItem, ros })
                         .Where(  a => (a.ros as FineTuningViewModel)?.DataModel?.LastFittedID == lastFittiedId)
                         .Select(a => a.ros)
                         .FirstOrDefault() as FineTuningViewModel;
         }
         return result;
      }

      public RemoteFineTuningRatingsViewModel FindFeedbackRatings(RemoteServiceRequestViewModel rsr)
      {
         RemoteFineTuningRatingsViewModel result = null;
         var rft = FindFineTuningViewModel(rsr);

         if ( rft != null )
         {
            // Ratings are linked by sharing the fine-tuning item's ID; when no fine-tuning item is
            // found, the result is null.
            var rftId = rft.ID;
            result = this.SelectMany(item => item.DataItems, (item,dataItem) => new {item, dataItem})
                          .SelectMany(  a => a.dataItem.Items, 
                                       (a,ros) => new{ a.item, a.dataItem, ros})
                          .Where(  a => (a.ros as RemoteFineTuningRatingsViewModel)?.ID == rftId)
                          .Select(a => a.ros)
                          .FirstOrDefault() as RemoteFineTuningRatingsViewModel;
         }

         return result;
      }
   }
}
