using CyveZo.Fuse2.MessageService.Support;
using System;

namespace CyveZo.Fuse2.MessageService.Models
{
   /// <summary>
   /// One message of the clinic's list: its id, when it was sent, its kind and state, the
   /// clinician and patient it concerns and the brand of fitting program that opens it.
   /// </summary>
   public class Message
   {
      public string MessageId { get; set; }

      public DateTimeOffset MessageDate { get; set; }

      public MessageType NotificationType { get; set; }

      public MessageVisualState CurrentMessageState { get; set; }

      public string HCPFirstName { get; set; }

      public string HCPLastName { get; set; }

      public string PatientFirstName { get; set; }

      public string PatientLastName { get; set; }

      public string JALLERIXPatientId { get; set; }

      public string JALLERIXPatientGuid { get; set; }

      public bool IsNoahPatient { get; set; }

      public int BrandId { get; set; }

      public string BrandVersion { get; set; }

      public string BrandLabel { get; set; }

      /// <summary>
      /// Joined to BrandId as decimal digits where the brand is a customer's (brand 1, code 14: 114).
      /// </summary>
      public int BrandCustomerCode { get; set; }

      public int AssistAppInfoVersion { get; set; }

      /// <summary>
      /// A remote firmware update's firmware version, whose release notes the message opens.
      /// </summary>
      public int Version { get; set; }
   }

   /// <summary>
   /// A patient's or clinician's name as the filters list it.
   /// </summary>
   public class Name
   {
      public Name()
      {
      }

      public Name(string p_lastname, string p_firstname)
      {
         LastName = p_lastname;
         FirstName = p_firstname;
         FullName = $"{p_firstname} {p_lastname}".Trim();
      }

      public string FirstName { get; set; }

      public string LastName { get; set; }

      public string FullName { get; set; }
   }

   /// <summary>
   /// A change asked for one message: its id, its kind and the operation ("ToggleRead", "ToggleHide").
   /// </summary>
   public class UpdateMessageLoad
   {
      public UpdateMessageLoad(string messageId, MessageType messageType, string operationCode)
      {
         MessageId = messageId;
         MessageType = messageType;
         OperationCode = operationCode;
      }

      public string MessageId { get; }

      public MessageType MessageType { get; }

      public string OperationCode { get; }
   }

   /// <summary>
   /// Where an installed brand's web updates are looked for: its program's folder.
   /// </summary>
   public class WebUpdateInfo
   {
      public string BrandPath { get; set; }
   }

   /// <summary>
   /// A web update as the updater keeps it: a firmware update hidden from the list is kept by its
   /// download id.
   /// </summary>
   public class WebUpdateModel
   {
      public WebUpdateModel(DateTime date, string title, int downloadId, string version, int size, string url, bool isHidden)
      {
         DownloadId = downloadId;
      }

      public int DownloadId { get; }
   }

   /// <summary>
   /// What the message manager tells: "InitialLoadComplete", "MessagesUpdated" (with whether any
   /// update failed), "ThresholdReached" or "ListReStarted".
   /// </summary>
   public class MessageManagerEventArgs : EventArgs
   {
      public MessageManagerEventArgs(string message)
      {
         Message = message;
      }

      public string Message { get; }

      public bool AnyUpdateErrors { get; set; }

      /// <summary>
      /// With "ServerError": the cloud's state that kept the messages from loading.
      /// </summary>
      public Fuse2.RemoteFineTuning.CloudStatus CloudStatus { get; set; }
   }
}
