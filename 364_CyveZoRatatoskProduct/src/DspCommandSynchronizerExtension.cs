/*
 * Static helpers for a DSP command synchronizer. SelectCommands picks which commands a
 * synchronization sends, while UpdateCommand and AddParsedCommand store a command in dictionaries
 * keyed by text. A standard command is keyed by its id in invariant text and a custom one by '#'
 * plus the id, so both kinds can share an id. Before a standard command is stored, entries keyed
 * by any of its allowed values are removed. UpdateCommand also keeps a map from names to ids for
 * BLE-enabled commands, looking each name up on the blackboard.
 */
using CyveZo.Ratatosk.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CyveZo.Ratatosk.Product
{
    [HasManualStateMaintenance]
    public class DspCommandSynchronizerExtension
    {
        /// <summary>
        /// Each case returns a new list built with ToList, except Global, which hands back the
        /// controller's list as is.
        /// </summary>
        public static List<DspCommand> SelectCommands(SynchronizationType synchronizationType,
            BlackboardSynchronizer<DspCommand, System.Collections.ObjectModel.ReadOnlyCollection<DspCommand>> synchronizer)
        {
            List<DspCommand> commands;
            switch (synchronizationType)
            {
                case SynchronizationType.Incremental:
                    commands = synchronizer.UpdatedItems.ToList();
                    break;
                case SynchronizationType.ForStandardFeature:
                    // Custom commands and commands flagged not-for-preset are both left out.
                    commands = synchronizer.AllItems.Where(c => !c.IsCustom && !c.IsNotForPreset).ToList();
                    break;
                case SynchronizationType.Delta:
                    var globalCommands = synchronizer.Blackboard.BlackboardsController.MostCommonCommands;
                    // Sends what differs from the controller's most common commands, which Global
                    // sends instead; not-for-preset commands are dropped as well.
                    commands = synchronizer.AllItems.Where(c => !globalCommands.Contains(c) && !c.IsNotForPreset).ToList();
                    break;
                case SynchronizationType.Global:
                    commands = synchronizer.Blackboard.BlackboardsController.MostCommonCommands;
                    break;
                case SynchronizationType.ForPreset:
                    commands = synchronizer.AllItems.Where(c => !c.IsNotForPreset).ToList();
                    break;
                case SynchronizationType.Full:
                    commands = synchronizer.AllItems.ToList();
                    break;
                // Any other synchronization type behaves like Full.
                default:
                    commands = synchronizer.AllItems.ToList();
                    break;
            }
            return commands;
        }

        /// <summary>
        /// allItems and updatedItems are changed in place, and so is bleCommands when the command
        /// is BLE-enabled.
        /// </summary>
        public static void UpdateCommand(DspCommand cmd, bool notForPreset, Dictionary<short, List<short>> allowedValues,
            Dictionary<string, short> bleCommands, Dictionary<string, DspCommand> allItems, Dictionary<string, DspCommand> updatedItems,
            Blackboard blackboard)
        {
            /* 
             * The method will always try to:
             * 1. Replace old value with new value in the all items dictionary.
             * 2. Upsert the new value in the updated items dictionary.
             * 3. Create an entry in allowedValues
             * 4. For a standard command, remove the entries keyed by its allowed values
             *    from the all items and updated items dictionaries.
             * 5. Update the BLE command.
             */
            if (cmd == null)
                throw new ArgumentException(string.Format("The object to update had a wrong type. It must be of type {0}", typeof(DspCommand)));
            
            // The flag is set before the command is stored, so both dictionaries see it.
            cmd.IsNotForPreset = notForPreset;
            if (!cmd.IsCustom)
            {
                foreach (var allowedValue in cmd.AllowedValues)
                {
                    // A dictionary created here replaces only the local parameter; the caller's
                    // reference stays null.
                    if (allowedValues == null)
                    {
                        allowedValues = new Dictionary<short, List<short>>();
                    }
                    // The first registration wins: an allowed value already mapped to some list
                    // keeps that mapping.
                    if (!allowedValues.ContainsKey(allowedValue))
                    {
                        // Every allowed value of this command points to the same list instance,
                        // cmd.AllowedValues.
                        allowedValues.Add(allowedValue, cmd.AllowedValues);
                    }
                }
            }
            if (!cmd.IsCustom)
            {
                // The group is looked up under the command's own id. Example: id 5 with allowed
                // values {5, 6} removes keys "5" and "6", and the command is then stored again as
                // "5".
                foreach (var allowedValue in allowedValues[cmd.Id])
                {
                    var key = allowedValue.ToString(CultureInfo.InvariantCulture);
                    if (allItems.ContainsKey(key))
                    {
                        allItems.Remove(key);
                    }
                    if (updatedItems.ContainsKey(key))
                    {
                        updatedItems.Remove(key);
                    }
                }
            }
            // Example: a custom command with id 5 gets key "#5", and a standard one gets "5".
            var newKey = (cmd.IsCustom ? "#" : "") + cmd.Id.ToString(CultureInfo.InvariantCulture);
            // The indexer upserts, so a command already stored under this key is replaced in both
            // dictionaries.
            allItems[newKey] = cmd;
            updatedItems[newKey] = cmd;

            if (cmd.IsBleEnabled)
            {
                string bleCommandName = FindNameFromCmdId(cmd.Id, blackboard);
                if (string.IsNullOrEmpty(bleCommandName))
                {
                    // When no property maps this id, the BLE map is left unchanged.
                    return;
                }
                // Either branch leaves the name mapped to the most recently updated id.
                if (!bleCommands.ContainsKey(bleCommandName))
                {
                    bleCommands.Add(bleCommandName, cmd.Id);
                }
                else
                {
                    bleCommands[bleCommandName] = cmd.Id;
                }
            }
        }

        /// <summary>
        /// Returns the name of the first StandardFeatureProperty whose Mapping values contain the
        /// id. It returns null when none matches and an empty string when there is no blackboard;
        /// the caller treats both as not found.
        /// </summary>
        private static string FindNameFromCmdId(short id, Blackboard blackboard)
        {
            if (blackboard == null)
            {
                return string.Empty;
            }
            var ret = blackboard.Properties.Values
                .Select(p => new {p, sp = p as StandardFeatureProperty})
                .Where(a => a.sp != null)
                .Where(a => a.sp.Mapping.ContainsValue(id))
                .Select(a => a.p.Name)
                .FirstOrDefault();
            return ret;
        }

        /// <summary>
        /// Uses the same keys and removal rule as UpdateCommand, but on a single dictionary,
        /// without the flag or BLE handling. It also never adds to allAllowedValues, which must
        /// already hold an entry for a standard command's id because the indexer is used.
        /// </summary>
        public static void AddParsedCommand(DspCommand cmd, Dictionary<short, List<short>> allAllowedValues, Dictionary<string, DspCommand> parsedCommands)
        {
            if (!cmd.IsCustom)
            {
                var allowedValues = allAllowedValues[cmd.Id];
                // A null group skips the removal, and the command is still stored.
                if (allowedValues != null)
                {
                    foreach (var allowedValue in allowedValues)
                    {
                        var key = allowedValue.ToString(CultureInfo.InvariantCulture);
                        if (parsedCommands.ContainsKey(key))
                        {
                            parsedCommands.Remove(key);
                        }
                    }
                }
            }

            var newKey = (cmd.IsCustom ? "#" : "") + cmd.Id.ToString(CultureInfo.InvariantCulture);
            parsedCommands[newKey] = cmd;
        }
    }
}
