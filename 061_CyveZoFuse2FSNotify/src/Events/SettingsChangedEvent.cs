/*
 * Prism event carrying an optional short and a string; SettingsViewModel sends null for unchanged
 * parts.
 */
using System;

namespace CyveZo.Fuse2.FSNotify.Events;
    
public class SettingsChangedEvent : Prism.Events.PubSubEvent<Tuple<short?, string>>
{
}
