using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using CyveZo.Ratatosk.Helpers;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.Environment;
using CyveZo.Ratatosk.Product.Specialized;
using NLog;

namespace CyveZo.Ratatosk.Production
{
    /// <summary>
    /// Provides methods for building sets of rules about which layout items to keep when producing the layout,
    /// which is the basis for the CDI.
    /// </summary>
    public static class StorageLayoutRuleBuilder
    {
        private static readonly ScenarioSettings Settings = new ScenarioSettings();
        private static readonly FilterPairs Fps = new FilterPairs();

        private static readonly Logger           Logger   = LogManager.GetLogger("Ratatosk.Production");
        private enum NeedsFix
        {
            KnownDysfunctionalInWriteToPreset,
            KnownDysfunctionalInFinalProgramming
        }

        private class FilterPairs
        {
            private readonly Dictionary<NeedsFix, List<string>> _fixes = new();

            public FilterPairs()
            {
                FindAdd(NeedsFix.KnownDysfunctionalInWriteToPreset);
                FindAdd(NeedsFix.KnownDysfunctionalInFinalProgramming);

                void FindAdd(NeedsFix needsFix)
                {
                    // Each NeedsFix member name is a settings key holding a string array. Entries
                    // are trimmed, so padded names in the settings still match command names
                    // exactly.
                    var item = new List<string>(Settings.Value<string[]>(Enum.GetName(typeof(NeedsFix), needsFix)).Select(str => str.Trim()));
                    _fixes.Add(needsFix, item);
                }
            }

            public bool IsDysfunctional(NeedsFix type, string commandName)
            {
                return _fixes[type].Contains(commandName);
            }
        }

        /// <summary>
        /// Builds rules from a bitmask. 
        /// </summary>
        /// <param name="scenarios">The scenarios to create rules for.</param>
        /// <param name="hearingInstrument"> </param>
        /// <returns>An array of rules.</returns>
        public static LayoutItemFilterRule[] BuildRulesFromScenarios(Scenario scenarios, HearingInstrument hearingInstrument)
        {
            var rules = new List<LayoutItemFilterRule>();
            
            var applicableScenarios = new List<Scenario>();
            foreach (Scenario scenario in Enum.GetValues(typeof (Scenario)))
            {
                var sc = (int) scenario;
                // A flag is applicable only when all its bits are set in the mask. A member with
                // value 0 always passes this test and is always included.
                if (((int)scenarios & sc) == sc) applicableScenarios.Add(scenario);
            }

            if (hearingInstrument != null && hearingInstrument.Program.Blackboard.Commands.ContainsKey("ScenarioConfiguration.ScenarioList"))
            {
                var scenCommands = hearingInstrument.Program.Blackboard.Commands;
                foreach (var scenario in applicableScenarios)
                {
                    // A null answer from the instrument's ScenarioList command falls back to the
                    // settings entry of the same name. A null from both would throw in Select.
                    string[] result = (string[])scenCommands["ScenarioConfiguration.ScenarioList"].Invoke(scenario.ToString()) ??
                                      Get<string[]>(scenario.ToString());
                    rules.AddRange(result.Select(x => new LayoutItemFilterRule(x)).ToArray());
                }
            }
            else
            {
                foreach (var scenario in applicableScenarios)
                {
                    string[] result = Get<string[]>(scenario.ToString());
                    rules.AddRange(result.Select(x => new LayoutItemFilterRule(x)).ToArray());
                }
            }

            using (var engine = new StorageLayoutRuleEngine())
            {
                // Rules from all applicable scenarios are collected first and pruned once, so
                // duplicates or overlaps across scenarios are settled by the engine in one pass.
                return engine.PruneRules(rules).ToArray();
            }
        }

        /// <summary>
        /// Builds rules from a specific scenario alone.
        /// </summary>
        /// <param name="scenario">The single scenario to build rules for.</param>
        /// <returns>An array of rules.</returns>
        public static IEnumerable<LayoutItemFilterRule> BuildRulesFromScenario (Scenario scenario)
        {
            return Get<string[]>(scenario.ToString()).Select(x => new LayoutItemFilterRule(x));
        }

        /// <summary>
        /// Builds rules from a bitmask.
        /// </summary>
        /// <param name="scenario">The scenarios to create rules for.</param>
        /// <returns>An array of rules.</returns>
        public static LayoutItemFilterRule[] BuildRulesFromScenarios(Scenario scenario)
        {
            return BuildRulesFromScenarios(scenario, null);
        }

        /// <summary>
        /// Merges an existing XML structure with a layout.
        /// </summary>
        /// <param name="layout">The layout.</param>
        /// <param name="existing">The existing layout from XML.</param>
        public static void MergeWith(StorageLayout layout, XElement existing)
        {
            if (Logger?.IsTraceEnabled == true)
                Logger.Trace($"{nameof(StorageLayoutRuleBuilder)}.{nameof(MergeWith)}:> layout: {layout}, existing: {existing?.ToString(SaveOptions.DisableFormatting)}");
            if (existing == null)
                throw new ArgumentNullException("existing");

            foreach (var element in existing.Descendants("LayoutItem"))
            {
                var candidate = new Item
                {
                    DisplayName = element.GetAttributeWithCheck("DisplayName").Value,
                    TypeName = element.GetAttributeWithCheck("Type").Value
                };

                if (element.Attribute("StartAddress") == null)
                    throw new LayoutException("Missing startAddress");
                var startAddressString = element.GetAttributeWithCheck("StartAddress").Value;
                // The prefix check ignores case, so "0X1F" is accepted. The remainder is parsed as
                // hex into a signed int, so values above 0x7FFFFFFF fail TryParse and throw.
                if (!startAddressString.StartsWith("0x", true, CultureInfo.InvariantCulture))
                    throw new LayoutException("StartAddress must be in hex and start with '0x'.");

                int startAddress;
                if (!int.TryParse(startAddressString.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out startAddress))
                {
                    throw new ArgumentException("StartAddress");
                }

                element.ToString();
                var xmlReader = new StringReader(element.ToString(SaveOptions.DisableFormatting));
                
                
                var readerSettings = new XmlReaderSettings
                {
                    IgnoreProcessingInstructions = true,
                    IgnoreWhitespace = true,
                    IgnoreComments = true
                };

                using (var reader = XmlReader.Create(xmlReader, readerSettings))
                {
                    // Matched by DisplayName and full type name. A matching item at a different
                    // address is rejected below rather than moved.
                    var item = layout.LayoutItems.Values.FirstOrDefault(p => p.DisplayName == candidate.DisplayName && p.GetType().FullName == candidate.TypeName);
                    // if not found, create the layout item and set its start address
                    if (item == null)
                    {
                        // New items are created from the Type attribute by name, and their
                        // StartAddress comes from the XML. StorageLayout is assigned after Add,
                        // through reflection.
                        item = Configuration.CreateInstance<LayoutItem>(candidate.TypeName, "DisplayName", candidate.DisplayName);
                        item.StartAddress = startAddress;

                        layout.Add(item);

                        ReflectionHelper.SetProperty(item, "StorageLayout", layout);
                    }
                    else if (item.StartAddress != startAddress)
                        throw new LayoutException("StartAddresses of merging items are different");

                    // now we just read *into* the found item as if we were reading from the CDI file.                            
                    // the "Read" occurs one time too many if we read the start node for an item, so we compensate
                    // for this by reading AFTER skipping the start element.

                    while (true)
                    {
                        // Skips Text as well as None, Whitespace, processing instructions and
                        // comments, so a leading text node is never handed to item.Read. Merge's
                        // loop does not skip Text.
                        if (reader.NodeType != XmlNodeType.Text && reader.NodeType != XmlNodeType.None && reader.NodeType != XmlNodeType.Whitespace && reader.NodeType != XmlNodeType.ProcessingInstruction &&
                       reader.NodeType != XmlNodeType.Comment)
                            break;
                        reader.Read();
                    }
                    item.Read(reader);
                }
            }
        }

        /// <summary>
        /// Merges a layout into an existing layout.
        /// </summary>
        /// <param name="hearingInstrument">The hearing instrument.</param>
        /// <param name="existing">The existing layout.</param>
        /// <exception cref="System.ArgumentException">StartAddress</exception>
        /// <exception cref="LayoutException">StartAddresses of merging items are different</exception>
        internal static void Merge(HearingInstrument hearingInstrument, XContainer existing)
        {
            var filters = BuildRulesFromScenarios(Scenario.Production, hearingInstrument);
            foreach (var element in existing.Descendants("LayoutItem"))
            {
                var candidate = new Item
                {
                    DisplayName = element.GetAttributeWithCheck("DisplayName").Value,
                    TypeName = element.GetAttributeWithCheck("Type").Value
                };

                if (element.Attribute("StartAddress") == null)
                    throw new LayoutException("Missing startAddress");
                var startAddressString = element.GetAttributeWithCheck("StartAddress").Value;
                if (!startAddressString.StartsWith("0x", true, CultureInfo.InvariantCulture))
                    throw new LayoutException("StartAddress must be in hex and start with '0x'.");

                int startAddress;
                // For example, "0x1A0" parses to 416. An empty remainder, as in "0x", also fails
                // and throws ArgumentException.
                if (!int.TryParse(startAddressString.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out startAddress))
                {
                    throw new ArgumentException("StartAddress");
                }

                using (var engine = new StorageLayoutRuleEngine())
                {
                    // Only items that pass the Production rules are merged. Filtered-out items are
                    // skipped before the existing layout is searched for them.
                    if (!engine.RunRules(filters, candidate))
                        continue;

                    var xmlReader = new StringReader(element.ToString(SaveOptions.DisableFormatting));
                    var readerSettings = new XmlReaderSettings
                    {
                        IgnoreProcessingInstructions = true,
                        IgnoreWhitespace = true,
                        IgnoreComments = true
                    };

                    using (var reader = XmlReader.Create(xmlReader, readerSettings))
                    {                    
                        // An item matches only on both DisplayName and the full runtime type name.
                        // The Type attribute must therefore hold a full type name.
                        var item = hearingInstrument.StorageLayout.LayoutItems.Values.FirstOrDefault(p => p.DisplayName == candidate.DisplayName && p.GetType().FullName == candidate.TypeName);
                        // Unlike MergeWith, a missing item is an error here, because the
                        // instrument's layout is expected to already contain every item kept by
                        // the rules.
                        if (item == null)
                        {
                            throw new LayoutException("Cant find candidate " + candidate);
                        }

                        if (item.StartAddress != startAddress)
                            throw new LayoutException("StartAddresses of merging items are different");

                        // now we just read *into* the found item as if we were reading from the CDI file.                            
                        // the "Read" occurs one time too many if we read the start node for an item, so we compensate
                        // for this by reading AFTER skipping the start element.

                        while (true)
                        {
                            // Unlike MergeWith, Text is not skipped here, so the loop stops on a
                            // text node as well as on the first element.
                            if (reader.NodeType != XmlNodeType.None && reader.NodeType != XmlNodeType.Whitespace && reader.NodeType != XmlNodeType.ProcessingInstruction &&
                           reader.NodeType != XmlNodeType.Comment)
                                break;
                            reader.Read();
                        }
                        item.Read(reader);                    
                    }
                }
            }
        }

        /// <summary>
        /// Run an extra round of updates of the loaded and hence merged layout. Applications, which relies on the Layout.CDI produced by Ratatosk
        /// should be aware of not following the normal firmware production line in this phase, for which reason this call should remain constrained to the Ratatosk internals
        /// </summary>
        /// <param name="hi"></param>
        internal static void ExtraFinalize(HearingInstrument hi)
        {
            // A channel is created from the platform name and passed to each re-run command in
            // place of a real device connection.
            Channel ch = DummyChannelCreator.CreateChannel(hi.StorageLayout.Platform.Name);

            // The preset programs and auto programs are handled before the main program's
            // final-programming commands. This order sets each program's preset command results
            // before the instrument-wide finalize commands run.
            foreach (var program in hi.ProgramsForPreset.Concat(hi.AutoPrograms))
            {
                foreach (var commandName in program.GetDependent("PresetHandler.WriteToPreset"))
                {
                    // Only commands named in the KnownDysfunctionalInWriteToPreset setting are
                    // re-run. All other dependent commands are left as FinalProgramming produced
                    // them.
                    if (Fps.IsDysfunctional(NeedsFix.KnownDysfunctionalInWriteToPreset, commandName))
                    {
                        #pragma warning disable 618
                        // PresetNumber is set on the blackboard before each invoke because the
                        // re-run command reads it from there and not from a preset write in
                        // progress.
                        program.Blackboard.Properties["PresetNumber"].Value = (Int16) program.PresetNumber;
                        #pragma warning restore 618
                        program.Blackboard.Commands[commandName].Invoke(ch, null);
                    }
                }
            }
            foreach (var commandName in hi.Program.GetDependent("StartHandler.FinalizeHearingInstrument"))
            {
                if (Fps.IsDysfunctional(NeedsFix.KnownDysfunctionalInFinalProgramming, commandName))
                {
                    hi.Program.Blackboard.Commands[commandName].Invoke(ch, null);
                }
            }
        }

        internal static void BuildDeviceImage(HearingInstrument hi, XContainer existingCdi)
        {
            // Build CDI Image                
            if (existingCdi == null)
            {
                // Without an existing CDI, feature and environment data are built from scratch.
                // With one, the stored item contents are merged in instead.
                FeatureDataBuilder.CreateFeatureData(hi).CreateTableAndData(hi.StorageLayout);
                EnvironmentDataBuilder.BuildEnvironmentData(hi);
            }
            else
            {
                Merge(hi, existingCdi);
            }

            // ExtraFinalize must follow FinalProgramming, because it re-runs selected commands on
            // top of the finalized, merged layout.
            hi.FinalProgramming();
            // Ratatosk specific - run more final programming on the merged set ...
            ExtraFinalize(hi);
        }

        private static IEnumerable<string> GetDependent(this HearingInstrumentProgram p, string commandName)
        {
            // The starting command is removed, so only commands run before or after it are
            // returned. A command reachable by several paths appears once for each path.
            return p.GetDependentInner(commandName).Where(n => n != commandName);
        }
        
        private static IEnumerable<string> GetDependentInner (this HearingInstrumentProgram p, string commandName)
        {            
            var cmd = p.GetCommand(commandName);
            // The private runBefores and runAfters fields are read through reflection, so renaming
            // either field breaks this with a null field at run time. Hidden commands and their
            // own dependents are left out.
            var runBeforesField = cmd.GetType().GetField("runBefores", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var runAftersField = cmd.GetType().GetField("runAfters", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var befores = ((List<BlackboardCommand>) runBeforesField.GetValue(cmd)).Where(c => !c.IsHidden);
            var afters = ((List<BlackboardCommand>)runAftersField.GetValue(cmd)).Where(c => !c.IsHidden);

            // The walk is depth first, yielding befores, then afters, then the command itself.
            // There is no cycle guard, so a cyclic dependency would recurse without end.
            foreach (var s in befores.SelectMany(x => p.GetDependentInner (x.Name))) yield return s;
            foreach (var s in afters.SelectMany(y => p.GetDependentInner (y.Name))) yield return s;
            yield return commandName;
        }

        private static T Get<T>(string key)
        {
            var settings = Settings;
            if (settings == null)
                throw new ArgumentNullException(nameof(Settings));
            // Reads of the shared settings instance are serialized on the instance itself.
            lock (settings)
            {
                return settings.Value<T>(key);
            }
        }

        internal static void AddOrReplaceStorageIdentifier(ICollection<LayoutItem> layoutItems, StorageIdentifier newStorageIdentifier)
        {
            // A match needs an equal start address, display name and exact runtime type. If
            // nothing matches, the new identifier is simply added.
            var si = layoutItems.FirstOrDefault(l => l.StartAddress == newStorageIdentifier.StartAddress &&
                                                     l.DisplayName == newStorageIdentifier.DisplayName &&
                                                     l.GetType() == newStorageIdentifier.GetType());

            if (si != null)
            {
                // This is an error since it is crucial to put a stop here, if the intent is to 
                // replace a storage identifier with a larger item, as the position of the actual
                // data in NVRAM must not change.

                if (newStorageIdentifier.RawData.Length > si.RawData.Length)
                    throw new InvalidOperationException("Illegal request made to replace the storage identifier with a larger layout item.");
                layoutItems.Remove(si);
            }
            layoutItems.Add(newStorageIdentifier);
        }
    }
}
