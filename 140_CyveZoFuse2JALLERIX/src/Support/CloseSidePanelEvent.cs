/*
 * Prism pub/sub event identified by this type alone, carrying an EventArgs payload.
 */
using System;

using Prism.Events;

namespace CyveZo.Fuse2.JALLERIX.Support
{
  public class CloseSidePanelEvent : PubSubEvent<EventArgs>
  {
  }
}
