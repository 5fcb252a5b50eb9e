using CyveZo.Fuse2.MessageService.Models;
using CyveZo.Fuse2.RemoteFineTuning;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.MessageService.Interfaces
{
   /// <summary>
   /// Loads the clinic's messages (and, when it is time to poll, the brands' web updates).
   /// </summary>
   public interface IMessageLoader
   {
      IEnumerable<Message> LoadedMessages { get; }

      Task<CloudStatus> LoadMessagesAsync(bool timeToPollforWebUpdates, List<WebUpdateInfo> brandWebUpdates);
   }

   /// <summary>
   /// Sends read and hide changes to the cloud; answers the ids it could not update.
   /// </summary>
   public interface IMessageUpdater
   {
      Task<ICollection<string>> UpdateMessages(List<UpdateMessageLoad> listOfIdToUpdate);

      /// <summary>
      /// The firmware updates hidden from the list (kept here, not in the cloud).
      /// </summary>
      List<WebUpdateModel> WebUpdateHiddenList { get; set; }
   }

   /// <summary>
   /// The messages cached for the notifier's list.
   /// </summary>
   public interface IMessageManager
   {
      List<Name> Patients { get; }

      ObservableCollection<Name> Dispensers { get; }

      event EventHandler<MessageManagerEventArgs> MessageManagerEvent;

      Task LoadMessages(bool timeToPollforWebUpdates, List<WebUpdateInfo> brandWebUpdates);

      int GetNewMessageNumber();

      List<Message> GetAllNotHiddenMessages();

      List<Message> GetPagedMessages(int pageCount);

      Task UpdateMessages(List<UpdateMessageLoad> messageIdListToUpdate);
   }
}
