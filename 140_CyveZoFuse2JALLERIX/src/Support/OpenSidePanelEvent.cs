/*
 * Prism event with no members of its own; publishers and subscribers are matched by this type.
 */
using System;

using Prism.Events;

namespace CyveZo.Fuse2.JALLERIX.Support
{
  public class OpenSidePanelEvent : PubSubEvent<EventArgs>
  {
  }
}
