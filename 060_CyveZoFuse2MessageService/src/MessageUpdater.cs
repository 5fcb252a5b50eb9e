/*
 * Sends read and hide toggles for RSR notifications to the cloud service and reports which message
 * ids were refused. For each request, GetNotifyMessageToUpdate finds the model in RSRNotHiddenList
 * by id and changes its visibility status in place. AddRSRMessageToTaskList then sends that model
 * through the remote service request call on a thread-pool task. All tasks are awaited together.
 * When a service error maps to a consent state other than Accepted, the id goes into a shared
 * concurrent bag, which is returned as a list.
 */
using CyveZo.Fuse2.MessageService.Interfaces;
using CyveZo.Fuse2.MessageService.Models;
using CyveZo.Fuse2.MessageService.Support;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Helpers;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MessageType = CyveZo.Fuse2.MessageService.Support.MessageType;

namespace CyveZo.Fuse2.MessageService
{
   public class MessageUpdater : IMessageUpdater
   {
      private readonly ICloudServices _CloudServices;
      private readonly ICyveZoLogger _Logger;

      /// <summary>
      /// Searched by RSRID for each request. An id that is not in this list produces no cloud call.
      /// </summary>
      public List<RemoteServiceRequestDataModel> RSRNotHiddenList { get; private set; }

      public List<WebUpdateModel> WebUpdateHiddenList { get; set; }

      public MessageUpdater(ICloudServices cloudServices, ICyveZoLogger logger)
      {
         _CloudServices = cloudServices;
         _Logger = logger;
         RSRNotHiddenList = new List<RemoteServiceRequestDataModel>();
         WebUpdateHiddenList = new List<WebUpdateModel>();
      }

      public async Task<ICollection<string>> UpdateMessages(List<UpdateMessageLoad> listOfIdToUpdate)
      {
         // A ConcurrentBag is used because update tasks on thread-pool threads may add to it at
         // the same time.
         var failedMessageIDs = new ConcurrentBag<string>();

         if ((listOfIdToUpdate != null) && listOfIdToUpdate.Any())
         {
            var tasks = new List<Task>();

            foreach (var m in listOfIdToUpdate)
            {
               RemoteServiceRequestDataModel rsrToUpdate;
               switch (m.MessageType)
               {
                  case MessageType.RSRNotification:
                     // The status changes here, before anything is sent, on the object held in
                     // RSRNotHiddenList.
                     rsrToUpdate = GetNotifyMessageToUpdate(m.MessageId, m.OperationCode);
                     // When the id was not found, a null model yields an already-completed task,
                     // so nothing is sent and the id is not reported as failed.
                     tasks.Add(AddRSRMessageToTaskList(rsrToUpdate, failedMessageIDs));
                     break;

                  default:
                     // Other message types are logged and skipped, so they never appear among the
                     // failed ids.
                     _Logger?.Log("UpdateMessageList: Invalid Message Type", Category.Error);
                     break;
               }
            }

            // Task.WhenAll waits for every task before rethrowing. A task that throws is only
            // logged, its id is not added to the bag, and the ids already collected are still
            // returned.
            try
            {
               // Wait for completion of all dataUpdate tasks.  If any task fails, the master task will be faulted.
               await Task.WhenAll(tasks.ToArray()).ConfigureAwait(true);
            }
            catch (AggregateException ae)
            {
               _Logger?.LogException(ae);
            }
            catch (Exception e)
            {
               _Logger?.LogException(e);
            }
            finally
            {
               tasks.Clear();
            }
         }

         // Returns an empty list for a null or empty request.
         return failedMessageIDs.ToList();
      }

      private Task AddRSRMessageToTaskList(RemoteServiceRequestDataModel message, ConcurrentBag<string> failedMessageIDs)
      {
         Task resultTask = Task.CompletedTask;

         if (message != null)
         {
            // Task.Run puts each cloud call on the thread pool, so the requests run concurrently.
            resultTask = Task.Run(async () =>
            {
               var result = await _CloudServices.RemoteServiceRequestServices.UpdateRemoteServiceRequestStatus(message).ConfigureAwait(true);

               // Item3 holds the service exception. When it is null, the update counts as success
               // whatever the other tuple items hold.
               if (result?.Item3 != null)
               {
                  var consentResult = new ConsentResultModel();
                  consentResult.Status = GetConsentState(result.Item3);

                  if (consentResult.Status != LegalConsentState.Accepted)
                  {
                     failedMessageIDs.Add(message.RSRID);
                     _Logger?.Log($"The massage, id = {message.RSRID} not updated, Consent {consentResult.Status}", Category.Warning);
                  }
               }
            });
         }

         return resultTask;
      }

      /// <summary>
      /// Maps the first matching error key, checked in order "1" to "4", to a consent state.
      /// Unmatched keys, and key "4", give Error, which is never Accepted, so any service
      /// exception marks the message failed.
      /// </summary>
      private LegalConsentState GetConsentState(ServiceException ex)
      {
         LegalConsentState result = LegalConsentState.Error;

         if (ex.Errors.Keys.Contains("1")) result = LegalConsentState.ExistingClientlyConsumerredException;
         else if (ex.Errors.Keys.Contains("2")) result = LegalConsentState.NoClientlyConsumerredException;
         else if (ex.Errors.Keys.Contains("3")) result = LegalConsentState.MemberHasNotBeenConsumerredException;
         else if (ex.Errors.Keys.Contains("4")) result = LegalConsentState.Error;

         return result;
      }

      private RemoteServiceRequestDataModel GetNotifyMessageToUpdate(string id, string operationCode)
      {
         _Logger?.Log("GetNotifyMessageToUpdate start, Message Id: " + id + ", Operation Code: " + operationCode, Category.Debug);

         // Matches RSRID ordinally and case-sensitively. A null id matches nothing, so null is
         // returned.
         var message = RSRNotHiddenList.FirstOrDefault(m => m.RSRID.Equals(id, StringComparison.Ordinal));

         if ((message != null) && !string.IsNullOrEmpty(operationCode))
         {
            switch (operationCode)
            {
               // ToggleRead switches only between New and Read, and any other status stays as it
               // is. In MessageManager's cache, by contrast, any other state becomes New.
               case "ToggleRead":
                  if (message.RSRVisibilityStatus.Equals(RSRVisibilityStatus.New))
                  {
                     message.RSRVisibilityStatus = RSRVisibilityStatus.Read;
                  }
                  else if (message.RSRVisibilityStatus.Equals(RSRVisibilityStatus.Read))
                  {
                     message.RSRVisibilityStatus = RSRVisibilityStatus.New;
                  }
                  break;

               case "ToggleHide":
                  if (message.RSRVisibilityStatus.Equals(RSRVisibilityStatus.New) ||
                      message.RSRVisibilityStatus.Equals(RSRVisibilityStatus.Read))
                  {
                     message.RSRVisibilityStatus = RSRVisibilityStatus.Hidden;
                  }
                  else
                  {
                    _Logger?.Log("MessageUpdater: GetNotifyMesasageToUpdate, ToggleHide: wrong message Visibility Status!", Category.Debug);
                  }

                  break;

               default:
                  {
                     _Logger?.Log("GetNotifyMesasageToUpdate: Invalid Operation code", Category.Error);
                  }
                  break;
            }

            _Logger?.Log("GetNotifyMessageToUpdate finish", Category.Debug);
         }
         else
         {
            _Logger?.Log("Message to update not found", Category.Warning);
         }

         // Returns the found model even for an empty or invalid operation code, so the unchanged
         // model is still sent to the service.
         return message;
      }
   }
} // End Namespace
