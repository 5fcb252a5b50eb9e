/*
 * Keeps an in-memory, newest-first cache of messages and offers views over it: a count of new
 * messages, the non-hidden list, 25-per-page slices, and dispenser and patient name lists built
 * from non-hidden RSR notifications. LoadMessages starts the loader asynchronously, and
 * OnMessagesLoaded then runs on the caller's context to replace the cache, refresh the name lists
 * and raise InitialLoadComplete. UpdateMessages sends read and hide toggles through the updater,
 * copies the successful ones into the cache and drops hidden messages from it. MessageManagerEvent
 * reports results and paging thresholds to callers, and its Message string names the event.
 */
using CyveZo.Fuse2.MessageService.Interfaces;
using CyveZo.Fuse2.MessageService.Models;
using CyveZo.Fuse2.MessageService.Support;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.MessageService
{
   
   public sealed class MessageManager : IMessageManager, IDisposable
   {
      private readonly IMessageLoader _MessageLoader;
      private readonly IMessageUpdater _MessageUpdater;
      private readonly ICyveZoLogger _Logger;

      /// <summary>
      /// Sorted newest first after each load. It is null only when the parameterless constructor is
      /// used, and the readers below then give 0 or null.
      /// </summary>
      private List<Message> _Messages;

      /// <summary>
      /// JALLERIX patient ids that already have a Patients entry. Nothing here clears it, so each
      /// id is listed at most once for the manager's lifetime.
      /// </summary>
      private readonly HashSet<string> _ListedPatientIds = new HashSet<string>();
 
      /// <summary>
      /// Patients and Dispensers are only added to, never cleared, so names build up across loads.
      /// </summary>
      public List<Name> Patients { get; private set; }

      public System.Collections.ObjectModel.ObservableCollection<Name> Dispensers { get; private set; }

      /// <summary>
      /// Leaves the loader, updater, logger, cache and both name lists null.
      /// </summary>
      public MessageManager()
      {
      }

      public MessageManager(IMessageLoader messageLoader, IMessageUpdater messageUpdater, ICyveZoLogger cyvezoLogger)
      {
         _Messages = new List<Message>();

         _MessageLoader = messageLoader;
         _MessageUpdater = messageUpdater;
         _Logger = cyvezoLogger;

         Patients = new List<Name>();
         Dispensers = new System.Collections.ObjectModel.ObservableCollection<Name>();

      }

      public Task LoadMessages(bool timeToPollforWebUpdates, List<WebUpdateInfo> brandWebUpdates)
      {
         _Logger?.Log("MessageManager: load started", Category.Debug);

         // Captures the caller's synchronization context, or else its scheduler, so OnMessagesLoaded,
         // and the events it raises, run on the same context that started the load.
         var tf = SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Current;

         // If the load faulted, t.Result rethrows. The returned continuation then faults, the
         // cache stays unchanged and InitialLoadComplete is not raised.
         return _MessageLoader.LoadMessagesAsync(timeToPollforWebUpdates, brandWebUpdates).ContinueWith(t => OnMessagesLoaded(t.Result), tf);
      }

      public int GetNewMessageNumber()
      {
         // Counts New messages only, so Read and Hidden ones are left out. Gives 0 when there is
         // no cache.
         return _Messages?.Where(p => p.CurrentMessageState.Equals(MessageVisualState.New)).Count() ?? 0;
      }

      public List<Message> GetAllNotHiddenMessages()
      {
         return _Messages?.Where(m => !m.CurrentMessageState.Equals(MessageVisualState.Hidden)).ToList();
      }

      /// <summary>
      /// Pages hold 25 messages each. With pageCount 2 and 100 cached messages, 50 &lt; 100, so
      /// ListReStarted is raised and the first 50 are returned. With 30 cached, ThresholdReached is
      /// raised and all 30 are returned. The event fires before the slice is taken.
      /// </summary>
      public List<Message> GetPagedMessages(int pageCount)
      {
         var listSize = 25 * pageCount;
         var actualAmount = _Messages?.Count ?? 0;

         var e = listSize < actualAmount ? "ListReStarted" : "ThresholdReached";
         OnMessageManagerEvent(new MessageManagerEventArgs(e));

         listSize = Math.Min(actualAmount, listSize);

         // GetRange builds a new list of the same message objects. Later removals from the cache
         // don't change the returned list, but state changes on shared messages do show in it.
         return _Messages?.GetRange(0, listSize);
      }

      public async Task UpdateMessages(List<UpdateMessageLoad> messageIdListToUpdate)
      {
         var messageArgs = new MessageManagerEventArgs("MessagesUpdated");

         // A null or empty request skips the updater but still raises MessagesUpdated, with
         // AnyUpdateErrors left at its default.
         if ((messageIdListToUpdate != null) && messageIdListToUpdate.Any())
         {
            // ConfigureAwait(true) resumes on the captured context, so the cache edit and the
            // event happen there, as in LoadMessages.
            var failedIds = await _MessageUpdater.UpdateMessages(messageIdListToUpdate).ConfigureAwait(true);

            // Only requests whose ids are not in failedIds are applied to the cache.
            UpdateCachedMessageList(messageIdListToUpdate, failedIds);

            messageArgs.AnyUpdateErrors = failedIds.Count > 0;

            OnMessageManagerEvent(messageArgs);
         }
         else
         {
            OnMessageManagerEvent(messageArgs);
         }
      }

      /// <summary>
      /// Passes on only the ThresholdReached and ListReStarted messages of another source, raised
      /// again with this manager as sender. All other messages are dropped.
      /// </summary>
      private void MessageFilter_RaiseMessageFilterEvent(object sender, MessageManagerEventArgs e)
      {
         if ((e.Message?.ToString()).Equals("ThresholdReached", StringComparison.Ordinal))
         {
            OnMessageManagerEvent(new MessageManagerEventArgs("ThresholdReached"));
         }

         if ((e.Message?.ToString()).Equals("ListReStarted", StringComparison.Ordinal))
         {
            OnMessageManagerEvent(new MessageManagerEventArgs("ListReStarted"));
         }
      }

      private void OnMessagesLoaded(Fuse2.RemoteFineTuning.CloudStatus status)
      {
        // Replaces the whole cache with the loader's messages, so toggles applied to the old cache
        // are not carried over.
        _Messages = _MessageLoader.LoadedMessages.OrderByDescending(m => m.MessageDate).ToList();

         var rsrNotHiddenList = _Messages.Where(m => 
            m.NotificationType == MessageType.RSRNotification && !m.CurrentMessageState.Equals(MessageVisualState.Hidden)).ToList();

         UpdateDispensers(rsrNotHiddenList);

         UpdatePatients(rsrNotHiddenList);

         _Logger?.Log("MessageManager: load completed", Category.Debug);

         OnMessageManagerEvent(new MessageManagerEventArgs("InitialLoadComplete"));
      }

      private void UpdateDispensers(List<Message> rsrNotHiddenList)
      {
         if (rsrNotHiddenList != null)
         {
            // Groups by the HCP name pair and adds one Name for each pair not already present.
            // Because first and last names are compared, repeated loads add no duplicates.
            rsrNotHiddenList.GroupBy(x => new { x.HCPLastName, x.HCPFirstName })
           .Where(g => !Dispensers.Any(x => x.FirstName == g.Key.HCPFirstName && x.LastName == g.Key.HCPLastName)).ToList()
           .ForEach(g => Dispensers.Add(new Name(p_lastname: g.Key.HCPLastName, p_firstname: g.Key.HCPFirstName)));
         }

         Dispensers.OrderBy(d => d.LastName).ThenBy(d => d.FirstName).ToList();
      }

      /// <summary>
      /// Both candidate lists are built before anything is added, so every check against Patients
      /// sees the list as it stood on entry. Example: Smith John has messages under ids A and then
      /// B. The name group picks A, so A adds Smith/John, while B adds "Smith, B"/John to keep the
      /// two apart.
      /// </summary>
      public void UpdatePatients(List<Message> list)
      {
         if ((list != null) && list.Any())
         {
            // Takes the first message of each (last, first) name pair whose plain name is not yet
            // in Patients.
            var removeOfflineMessages = (list != null) ? (from m in list.GroupBy(x => new { x.PatientLastName, x.PatientFirstName })
                                                          let my = m.FirstOrDefault()
                                                          where !Patients.Any(x => x.FirstName == my.PatientFirstName && x.LastName == my.PatientLastName)
                                                          select my).ToList() : null;
            // First message for each JALLERIX patient id that is not already listed under either
            // name form.
            var removeJALLERIXMessages = (list != null) ? (from m in list.GroupBy(x => x.JALLERIXPatientId)
                                                      let my = m.FirstOrDefault()
                                                      where !_ListedPatientIds.Contains($"{my.JALLERIXPatientId}") && !Patients.Any(x => x.LastName == $"{my.PatientLastName ?? string.Empty}, {my.JALLERIXPatientId}" && x.FirstName == my.PatientFirstName)
                                                      select my).ToList() : null;

            foreach (var m in removeJALLERIXMessages)
            {
               _ListedPatientIds.Add($"{m.JALLERIXPatientId}");
               // A message that was also picked for its name group gets the plain name. Any other
               // message gets its JALLERIX id appended to the last name.
               if (removeOfflineMessages.Contains(m))
               {
                  Patients.Add(new Name(m.PatientLastName ?? string.Empty, m.PatientFirstName ?? string.Empty));
               }
               else
               {
                  Patients.Add(new Name($"{m.PatientLastName ?? string.Empty}, {m.JALLERIXPatientId}", m.PatientFirstName ?? string.Empty));
               }
            }
         }
      }

      /// <summary>
      /// Returns whether the last RSR message checked against a non-empty failedIds was one of
      /// them, and false when there are no failures. Messages of other types never reach the cache.
      /// </summary>
      private bool UpdateCachedMessageList(List<UpdateMessageLoad> messages, ICollection<string> failedIds)
      {
         var result = false;

         if ((messages != null) && messages.Any())
         {
            foreach (var message in messages)
            {
               if (message.MessageType.Equals(MessageType.RSRNotification))
               {
                  if ((failedIds != null) && failedIds.Any())
                  {
                     result = failedIds.Any(id => (id == message.MessageId));

                     if (!result)
                     {
                        UpdateCachedMessage(message.MessageId, message.OperationCode);
                     }
                  }
                  else
                  {
                     UpdateCachedMessage(message.MessageId, message.OperationCode);
                  }
               }
            }
         }

         return result;
      }

      /// <summary>
      /// Applies the toggle to every cached message with this id, then purges hidden messages. A
      /// successful ToggleHide therefore removes the message from the cache entirely.
      /// </summary>
      private void UpdateCachedMessage(string id, string operation)
      {
         if ((_Messages != null) && !string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(operation))
         {
            switch (operation)
            {
               // ToggleRead turns New into Read and any other state into New.
               case "ToggleRead":
                  foreach (var message in _Messages)
                  {
                     if (message.MessageId == id)
                     {
                        if (message.CurrentMessageState == MessageVisualState.New)
                        {
                           message.CurrentMessageState = MessageVisualState.Read;
                        }
                        else
                        {
                           message.CurrentMessageState = MessageVisualState.New;
                        }
                     }
                  }
                  break;

               case "ToggleHide":
                  foreach (var message in _Messages)
                  {
                    if (message.MessageId == id)
                    {
                      if (message.CurrentMessageState.Equals(MessageVisualState.New) || message.CurrentMessageState.Equals(MessageVisualState.Read))
                      {
                        message.CurrentMessageState = MessageVisualState.Hidden;
                      }
                      else
                      {
                        _Logger?.Log("MessageManager: CachedMessagesUpdate, ToggleHide: wrong message Visibility Status!", Category.Debug);
                      }
                    }
                  }
                  break;

               default:
                  {
                     _Logger?.Log("MessageManager: CachedMessagesUpdate: Invalid Operation code!", Category.Debug);
                  }
                  break;
            }

            // Runs even after an invalid operation code, and removes only messages that are
            // already hidden.
            RemoveHiddenMessages();
         }
         else
         {
            _Logger?.Log("MessageManager: CachedMessagesUpdate: List is null!", Category.Warning);
         }
      }

      private void RemoveHiddenMessages()
      {
         // Collects the hidden messages first and removes them afterwards, because removing from
         // _Messages while enumerating it would throw.
         var messageForRemove = _Messages?.Where(m => m.CurrentMessageState == MessageVisualState.Hidden).ToList();

         messageForRemove?.ForEach(m => _Messages.Remove(m));
      }

      /// <summary>
      /// Event for Massages manager events
      /// </summary> 
      public event EventHandler<MessageManagerEventArgs> MessageManagerEvent;

      /// <summary>
      /// Helper method for firing Message Manager Events
      /// </summary>
      private void OnMessageManagerEvent(MessageManagerEventArgs e)
      {
         // With no subscriber the event is simply not raised. Handlers run synchronously on the
         // raising thread.
         MessageManagerEvent?.Invoke(this, e);
      }

      public void Dispose()
      {
      }
   }
}
