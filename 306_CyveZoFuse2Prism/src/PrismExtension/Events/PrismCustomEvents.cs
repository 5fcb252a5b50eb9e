/*
 * Two Prism aggregator events, each carrying a System.Uri payload, with no added members.
 */
namespace CyveZo.Fuse2.Prism.PrismExtension.Events
{
  using System;

  using global::Prism.Events;

  public class PrismNavigatingEvent : PubSubEvent<System.Uri>
  {
  }

  public class PrismNavigatedEvent : PubSubEvent<System.Uri>
  {
  }
}
