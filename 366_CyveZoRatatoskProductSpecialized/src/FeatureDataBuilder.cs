using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CyveZo.Ratatosk.Product.Specialized
{
    /// <summary>
    /// Builds feature data (standard features for now) for a hearing instrument.
    /// </summary>
    public static class FeatureDataBuilder
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("Ratatosk.Product");

        /// <summary>
        /// Combines the relevant firmware data for all standard features in the HearingInstrument into a FeatureDataCollection.
        /// </summary>
        /// <param name="hi">The HearingInstrument.</param>
        /// <returns>A FeatureDataCollection containing firmware data for all standard features in the HearingInstrument.</returns>
        public static FeatureDataCollection CreateFeatureData(HearingInstrument hi)
        {
            if(Logger != null && Logger.IsTraceEnabled) Logger.Trace(string.Format("{0}.{1}:> hi: {2}", nameof(FeatureDataBuilder), nameof(CreateFeatureData), hi));

            var featureData = CreateFeatureData(hi, false, "");

            if(Logger != null && Logger.IsTraceEnabled) Logger.Trace(string.Format("{0}.{1}:< featureData={2}", nameof(FeatureDataBuilder), nameof(CreateFeatureData), featureData));

            return featureData;
        }

        /// <summary>
        /// Combines the relevant firmware data for all standard features in the HearingInstrument for the given programType into a FeatureDataCollection.
        /// </summary>
        /// <param name="hi">The HearingInstrument.</param>
        /// <param name="programType">The ProgramType for which the standard features should be built.</param>
        /// <returns>A FeatureDataCollection containing firmware data for all standard features in the HearingInstrument for a specific ProgramType.</returns>
        public static FeatureDataCollection CreateFeatureDataForProgramType(HearingInstrument hi, ProgramType programType)
        {
            return CreateFeatureDataForProgramType(hi, programType, false, "", null);
        }

        /// <summary>
        /// Combines the relevant firmware data for the standard features in the HearingInstrument defined
        /// by the program type and the feature selectors into a FeatureDataCollection.
        /// </summary>
        /// <param name="hi">The HearingInstrument.</param>
        /// <param name="programType">The ProgramType for which the standard features should be built.</param>
        /// <param name="featureSelector">A delegate selecting a set of standard features.</param>
        /// <returns>A FeatureDataCollection containing firmware data for all standard features in the HearingInstrument for a specific ProgramType defined by the featureSelector delegate.</returns>
        public static FeatureDataCollection CreateFeatureDataForProgramType(HearingInstrument hi, ProgramType programType, Func<StandardFeatureProperty, bool> featureSelector)
        {
            return CreateFeatureDataForProgramType(hi, programType, false, "", featureSelector);
        }

        /// <summary>
        /// Combines the relevant firmware data for all standard features in the HearingInstrument into a FeatureDataCollection.
        /// </summary>
        /// <param name="hi">The HearingInstrument.</param>
        /// <param name="writeLogFile">Boolean indicating whether the feature data building process should be traced to a log file.</param>
        /// <param name="logFilePath">The path to the log file (if writeLogFile is true, otherwise not applicable).</param>
        /// <returns>A FeatureDataCollection containing firmware data for all standard features in the HearingInstrument.</returns>
        public static FeatureDataCollection CreateFeatureData(HearingInstrument hi, bool writeLogFile, string logFilePath)
        {
            if(Logger != null && Logger.IsTraceEnabled) Logger.Trace(string.Format("{0}.{1}:> hi: {2}, writeLogFile: {3}, logFilePath: {4}", nameof(FeatureDataBuilder), nameof(CreateFeatureData), hi, writeLogFile, logFilePath));

            StreamWriter logFile = null;
            if(writeLogFile)
            {
                logFile = File.CreateText(logFilePath);
                logFile.WriteLine("HearingInstrument '{0}'.", hi.Name);
            }
            var featureData = new FeatureDataCollection();
            try
            {
                //PropertyModifiers on the hearing instrument level hack the features as defined in WiSol. We save
                //them here, run feature extraction, and then restore them.
                BlackboardsController controller = hi.GetProperty<BlackboardsController>("Controller");
                // Only shared properties of the first blackboard are snapshotted, as name/value
                // pairs; they are written back after all programs are built so the feature runs do
                // not leave the instrument changed. If building throws, the restore loop is
                // skipped.
                var savedProperties = new List<KeyValuePair<string, object>>(controller.Blackboards[0].Properties.Values.Where(p => p.IsShared).Select(p => new KeyValuePair<string, object>(p.Name, p.Value)));

                // When any possible program has type FeatureDataBuilding, every possible program
                // with a set type is built from its definition; otherwise one program is created
                // per supported program type.
                if(hi.Programs.PossiblePrograms.Any(t => t.ProgramType == ProgramType.FeatureDataBuilding))
                {
                    foreach(var program in hi.Programs.PossiblePrograms.Where(t => t.ProgramType != ProgramType.Unknown))
                    {
                        // Programs without a FirmwareVariableSynchronizer are skipped here,
                        // because BuildFeatureData would throw for them.
                        if(program.Blackboard.Synchronizers.ContainsKey(typeof(FirmwareVariableSynchronizer).FullName))
                        {
                            using (var hiProgram = hi.Programs.CreateProgram(program))
                            {
                                // mustClear is true so the component's InitializePriorToRun
                                // command runs before each program is built.
                                featureData.Append(BuildFeatureData(hiProgram, writeLogFile, logFile, true));
                                // The temporary program is removed right after its data is
                                // appended, so programs do not pile up on the instrument across
                                // iterations.
                                hi.Programs.RemoveProgram(hiProgram);
                            }
                        }
                        else if(writeLogFile)
                        {
                            logFile.WriteLine(string.Format("Warning: Skipping program '{0}' of type '{1}' because it has no {2} attached.", program.Name, program.ProgramType, nameof(FirmwareVariableSynchronizer)));
                        }
                    }
                }                
                else
                {
                    foreach (ProgramType programType in hi.SupportedProgramTypes)
                    {
                        HearingInstrumentProgram hiProgram = hi.Programs.CreateProgram(programType);

                        featureData.Append(BuildFeatureData(hiProgram, writeLogFile, logFile, true));
                        hi.Programs.RemoveProgram(hiProgram);
                    }
                }

                foreach (var keyValuePair in savedProperties)
                {
                    // Restores by name through the indexer, so every saved name must still exist
                    // on the first blackboard.
                    controller.Blackboards[0].Properties[keyValuePair.Key].Value = keyValuePair.Value;
                }
            }
            catch (Exception e)
            {
                // Any failure, including a missing component or firmware, surfaces as
                // ProductException with the cause as inner exception.
                throw new ProductException("Failed to build feature data.", e);
            }
            finally
            {
                if (writeLogFile)
                {
                    // logFile is non-null here only if File.CreateText succeeded, which happens
                    // before the try block, so a failed create never reaches this finally.
                    logFile.Flush();
                    logFile.Close();
                }
            }
            if(Logger != null && Logger.IsTraceEnabled) Logger.Trace(string.Format("{0}.{1}:< featureData={2}", nameof(FeatureDataBuilder), nameof(CreateFeatureData), featureData));

            return featureData;
        }

        /// <summary>
        /// Combines the relevant firmware data for all standard features in the HearingInstrument for the specified ProgramType into a
        /// FeatureDataCollection.
        /// </summary>
        /// <param name="hi">The HearingInstrument.</param>
        /// <param name="programType">The ProgramType for which feature data should be builded.</param>
        /// <param name="writeLogFile">Boolean indicating whether the feature data building process should be traced to a log file.</param>
        /// <param name="logFilePath">The path to the log file (if writeLogFile is true, otherwise not applicable).</param>
        /// <returns>A FeatureDataCollection containing firmware data for all standard features in the HearingInstrument.</returns>
        public static FeatureDataCollection CreateFeatureDataForProgramType(HearingInstrument hi, ProgramType programType, bool writeLogFile, string logFilePath)
        {
            if(Logger != null && Logger.IsTraceEnabled) Logger.Trace(string.Format("{0}.{1}:> hi: {2}, programType: {3}, writeLogFile: {4}, logFilePath: {5}", nameof(FeatureDataBuilder), nameof(CreateFeatureDataForProgramType), hi, programType, writeLogFile, logFilePath));

            var featureData = CreateFeatureDataForProgramType(hi, programType, writeLogFile, logFilePath, null);

            if(Logger != null && Logger.IsTraceEnabled) Logger.Trace(string.Format("{0}.{1}:< featureData={2}", nameof(FeatureDataBuilder), nameof(CreateFeatureDataForProgramType), featureData));

            return featureData;
        }

        /// <summary>
        /// Combines the relevant firmware data for the standard features in the HearingInstrument defined by the given ProgramType and FeatureSelector
        /// into a FeatureDataCollection.
        /// </summary>
        /// <param name="hi">The HearingInstrument.</param>
        /// <param name="programType">The ProgramType for which feature data should be builded.</param>
        /// <param name="writeLogFile">Boolean indicating whether the feature data building process should be traced to a log file.</param>
        /// <param name="logFilePath">The path to the log file (if writeLogFile is true, otherwise not applicable).</param>
        /// <param name="featureSelector">A delegate selecting a set of standard features.</param>
        /// <returns>A FeatureDataCollection containing firmware data for all standard features in the HearingInstrument.</returns>
        public static FeatureDataCollection CreateFeatureDataForProgramType(HearingInstrument hi, ProgramType programType, bool writeLogFile, string logFilePath, Func<StandardFeatureProperty, bool> featureSelector)
        {
            if(Logger != null && Logger.IsTraceEnabled) Logger.Trace(string.Format("{0}.{1}:> hi: {2}, programType: {3}, writeLogFile: {4}, logFilePath: {5}", nameof(FeatureDataBuilder), nameof(CreateFeatureDataForProgramType), hi, programType, writeLogFile, logFilePath));

            // Checked before the log file is opened, so an unsupported type leaves no file behind
            // and is not wrapped in ProductException.
            if (!hi.SupportedProgramTypes.Contains(programType))
            {
                throw new ArgumentOutOfRangeException(nameof(programType), "HearingInstrument doesn't support ProgramType");
            }
            StreamWriter logFile = null;
            if (writeLogFile)
            {
                logFile = File.CreateText(logFilePath);
                logFile.WriteLine("HearingInstrument '{0}'.", hi.Name);
            }
            var featureData = new FeatureDataCollection();
            try
            {
                //PropertyModifiers on the hearing instrument level hack the features as defined in WiSol. We save
                //them here, run feature extraction, and then restore them.
                BlackboardsController controller = hi.GetProperty<BlackboardsController>("Controller");
                var savedProperties = new List<KeyValuePair<string, object>>(controller.Blackboards[0].Properties.Values.Where(p => p.IsShared).Select(p => new KeyValuePair<string, object>(p.Name, p.Value)));


                HearingInstrumentProgram hiProgram = hi.Programs.CreateProgram(programType);

                // mustClear is false here, so InitializePriorToRun is not invoked for single
                // program-type builds.
                featureData.Append(BuildFeatureData(hiProgram, writeLogFile, logFile, false, featureSelector));
                hi.Programs.RemoveProgram(hiProgram);

                foreach (var keyValuePair in savedProperties)
                {
                    controller.Blackboards[0].Properties[keyValuePair.Key].Value = keyValuePair.Value;
                }
            }
            catch (Exception e)
            {
                throw new ProductException("Failed to build feature data.", e);
            }
            finally
            {
                if (writeLogFile)
                {
                    logFile.Flush();
                    logFile.Close();
                }
            }
            if(Logger != null && Logger.IsTraceEnabled) Logger.Trace(string.Format("{0}.{1}:< featureData={2}", nameof(FeatureDataBuilder), nameof(CreateFeatureDataForProgramType), featureData));

            return featureData;
        }

        private static FeatureDataCollection BuildFeatureData(HearingInstrumentProgram hiProgram, bool writeLogFile, TextWriter logFile, bool mustClear, Func<StandardFeatureProperty, bool> featureSelector = null)
        {
            if (writeLogFile)
            {
                logFile.WriteLine("Writing feature data for program '{0}' of type '{1}'.", hiProgram.Name, hiProgram.ProgramType);
            }

            var featureData = new FeatureDataCollection();

            if (featureSelector == null)
                featureSelector = f => true;

            // Features are sorted by name so the output and log order is stable; the selector runs
            // after sorting and only narrows the list.
            var standardFeatures = hiProgram.Blackboard.Properties.Cast<KeyValuePair<string, BlackboardProperty>>().Where(p => p.Value is StandardFeatureProperty).OrderBy(p => p.Value.Name).Select(p => (StandardFeatureProperty)p.Value).Where(featureSelector).ToList();
            // With no matching features the method returns an empty collection before looking up
            // the component, so a program without features needs no FeatureDataBuilderComponent.
            if (standardFeatures.Count == 0)
            {
                if (writeLogFile)
                {
                    logFile.WriteLine("No standard features for this program.");
                }
                return featureData;
            }
            var fdbComponent = GetComponent(hiProgram);
            if (fdbComponent == null)
            {
                if (writeLogFile)
                {
                    logFile.WriteLine("\tCould not find {0} for program.", nameof(FeatureDataBuilder));
                }
                throw new FeatureDataBuilderException(string.Format("Could not find {0} for program with name '{1}' of type '{2}'.", nameof(FeatureDataBuilder), hiProgram.Name, hiProgram.ProgramType));
            }
            // The component must be added and the blackboard initialized before the commands and
            // the synchronizer checks below are used.
            hiProgram.Blackboard.Add(fdbComponent);
            hiProgram.Blackboard.Initialize();

            try
            {
                // Failures of the prior-to-run command are swallowed, so a missing command does
                // not stop the build.
                if(mustClear)
                    hiProgram.Blackboard.Commands["FeatureDataBuilderComponent.InitializePriorToRun"].Invoke();
            }
            catch { }

            //Disabling the FeatureMutators on the hearing program so they don't transform our changes on StandartFeatures.
            hiProgram.Blackboard.SetProperty("AreTransformationsDisabled", true);

            if (hiProgram.Blackboard.Firmware == null)
            {
                if (writeLogFile)
                {
                    logFile.WriteLine("\tNo firmware attached to hearing instrument program.");
                }
                throw new FeatureDataBuilderException("No firmware attached to hearing instrument program " + hiProgram.Name + ".");
            }

            if (!hiProgram.Blackboard.Synchronizers.ContainsKey(typeof(FirmwareVariableSynchronizer).FullName))
            {
                if (writeLogFile)
                {
                    logFile.WriteLine("\tNo firmware synchronizer attached to the hearing instrument program {0}.", hiProgram.Name);
                }
                throw new FeatureDataBuilderException("No firmware synchronizer attached to the hearing instrument program " + hiProgram.Name + ".");
            }

            // One synchronizer instance is reused for all features; its updated items are cleared
            // before each value so each recorded set holds only that value's changes.
            var firmwareSynchronizer = (FirmwareVariableSynchronizer)hiProgram.Blackboard.Synchronizers[typeof(FirmwareVariableSynchronizer).FullName];
            foreach (StandardFeatureProperty feature in standardFeatures)
            {
                try
                {
                    if (writeLogFile)
                    {
                        logFile.WriteLine("\tStd feature {0}:", feature.Name);
                    }                    
                    string newValueAsString = null;
                    short newCmdId = 0;

                    var mapping = feature.GetProperty<Dictionary<string, short>>("Mapping");

                    var valueLogs = new Dictionary<short, StringBuilder>();
                    // Each possible value is applied in turn and the resulting NotForPreset
                    // firmware data recorded under its command id. The value the feature currently
                    // holds is deferred and applied last, which leaves the feature at its original
                    // value afterwards.
                    foreach (object value in feature.PossibleValues)
                    {
                        firmwareSynchronizer.ClearUpdatedItems();

                        // Every possible value must have an entry in Mapping, and two values must
                        // not map to the same command id, or Add on valueLogs throws.
                        short cmdId = mapping[value.ToString()];
                        valueLogs.Add(cmdId, new StringBuilder());

                        StringBuilder sb = valueLogs[cmdId];
                        if (writeLogFile)
                        {
                            sb.AppendLine(string.Format("\t\tValue {0} CmdId={1}", value, cmdId));
                        }
                        // Values are compared as strings, so e.g. a value 3 matches a current
                        // value "3".
                        if (feature.Value.ToString() == value.ToString())
                        {
                            newValueAsString = value.ToString();
                            newCmdId = cmdId;
                        }
                        else
                        {
                            feature.Value = value;
                            // Split XY is set before each value so the formatted data below is
                            // produced with splitting on.
                            firmwareSynchronizer.ShouldSplitXy(true);
                            featureData.Add(cmdId, feature.Name, value.ToString(), firmwareSynchronizer.FormatNotForPreset(SynchronizationType.Full));
                            if (writeLogFile)
                            {
                                sb.AppendLine("\t\tSets Symbols:");
                                foreach (FirmwareVariable symbol in firmwareSynchronizer.UpdatedItems.Where(fv => fv.GetProperty<bool>("NotForPreset")))
                                {
                                    string strValue = symbol.Value.GetType().IsArray ? ArrayStringSerializer.ToString((Array)symbol.Value) : symbol.Value.ToString();
                                    sb.AppendLine("\t\t\t" + symbol.Name + " = " + strValue);
                                }
                            }
                        }
                    }
                    if (newValueAsString != null)
                    {
                        StringBuilder sb = valueLogs[newCmdId];

                        firmwareSynchronizer.ClearUpdatedItems();

                        // The original value is set back as its string form, not the original
                        // object.
                        feature.Value = newValueAsString;
                        featureData.Add(newCmdId, feature.Name, newValueAsString, firmwareSynchronizer.FormatNotForPreset(SynchronizationType.Full));
                        if (writeLogFile)
                        {
                            sb.AppendLine("\t\tSets Symbols:");
                            foreach (FirmwareVariable symbol in firmwareSynchronizer.UpdatedItems.Where(fv => fv.GetProperty<bool>("NotForPreset")))
                            {
                                string strValue = symbol.Value.GetType().IsArray ? ArrayStringSerializer.ToString((Array)symbol.Value) : symbol.Value.ToString();
                                sb.AppendLine("\t\t\t" + symbol.Name + " = " + strValue);
                            }
                        }
                    }
                    if (writeLogFile)
                    {
                        // Log blocks are written in ascending command id order, e.g. ids 5, 1, 3
                        // are written as 1, 3, 5, independent of PossibleValues order.
                        var cmdIds = new List<short>(valueLogs.Keys);
                        cmdIds.Sort();
                        foreach (short cmdId in cmdIds)
                        {
                            logFile.WriteLine(valueLogs[cmdId].ToString());
                        }
                    }
                }
                catch (Exception e)
                {
                    // Wraps failures with the feature name so the failing recipe can be
                    // identified; the remaining features are not processed.
                    throw new ProductException(e, "Failed to run recipe for StandardFeature {0}.", feature.Name);
                }
            }
            return featureData;
        }

        public static FeatureDataBuilderComponent GetComponent(HearingInstrumentProgram program)
        {
            if (program == null)
                throw new ArgumentNullException(nameof(program));
            return GetComponent(program.Id);
        }

        public static FeatureDataBuilderComponent GetComponent(Guid programId)
        {
            // Returns the first configured component bound to the program id, or null when none
            // exists.
            return Configuration.FindAll<FeatureDataBuilderComponent>(nameof(FeatureDataBuilderComponent.HearingInstrumentProgramId), programId).FirstOrDefault();
        }
    }
}
