namespace CyveZo.Fuse2.MessageService.Support
{
   /// <summary>
   /// What a message tells of: a remote service request's notification (a fine-tuning action for a
   /// patient's hearing aid), a remote fine-tuning update, or a firmware update (a web update).
   /// </summary>
   public enum MessageType
   {
      RSRNotification,
      RFFineTuningUpdate,
      FirmwareUpdate
   }

   /// <summary>
   /// How a message shows in the list: new (unread), read, or hidden (dropped from every list).
   /// </summary>
   public enum MessageVisualState
   {
      New,
      Read,
      Hidden,
   }
}
