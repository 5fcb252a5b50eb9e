/*
 * Prism pub-sub event type that carries IDialogEventArgs and adds no members of its own.
 */
namespace CyveZo.Fuse3.Dialogs.Interfaces
{
  using Prism.Events;

  public class DialogClosedEvent : PubSubEvent<IDialogEventArgs>
  { }
}
