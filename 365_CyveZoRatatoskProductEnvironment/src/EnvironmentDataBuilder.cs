/*
 * Builds the environment data and environment table held in an instrument's storage layout. For
 * each environment, in EnvId order, a temporary sound-processing program applies that
 * environment's property settings. The DSP commands this produces are formatted into one byte
 * entry, and the entries are laid end to end by offset. FillLayoutItems then stores the entries
 * and builds a lookup table from environment id to data address. Shared blackboard properties are
 * captured before the build and restored afterwards, and progress goes to an optional text log
 * through the static writer field.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Core;
using CyveZo.Ratatosk.NvramLayout;
using NLog;

namespace CyveZo.Ratatosk.Product.Environment {
	public static class EnvironmentDataBuilder
	{
		internal static Logger Logger = LogManager.GetLogger("Ratatosk.Product.Environment.EnvironmentDataBuilder");

		/// <summary>
		/// Set only while the logPath overload runs and cleared in its finally block, so other
		/// calls log only to the NLog logger. Being static, it is shared by every call to the
		/// builder.
		/// </summary>
		private static TextWriter writer;
		/// <summary>
		/// Taken from the layout's platform before formatting starts; FormatEntry reads it to build
		/// the PresetFormatter.
		/// </summary>
		private static ProcessorType procType;

		/// <summary>
		/// Build the Environment Data from the list of environments defined in the EnvironmentSettingsHandler.
		/// The values are read from the hearing instrument, and stored in the data item.
		/// </summary>
		/// <param name="hi">The hearing instrument containing the storage layout to store the data in.</param>
		/// <param name="logPath">The text file to output log to</param>
        public static void BuildEnvironmentData(HearingInstrument hi, string logPath)
        {
            // File.CreateText overwrites the file, so each call replaces the previous log.
            using (TextWriter tw = File.CreateText(logPath))
            {
                writer = tw;
                try
                {
                    BuildEnvironmentData(hi);
                    writer.Flush();
                }
                finally
                {
                    // Cleared even when the build throws, so later calls without a log path do not
                    // write into the disposed writer.
                    writer = null;
                }
            }
        }

		/// <summary>
		/// Uses the environments configured on the instrument's EnvironmentSettingsHandler; with no
		/// handler it only logs and returns.
		/// </summary>
		public static void BuildEnvironmentData(HearingInstrument hi) {
			var handler = hi.Program.BlackboardComponents.FirstOrDefault(bc => bc is EnvironmentSettingsHandler) as EnvironmentSettingsHandler;
			if (handler == null) {
				Write("No Environment Settings could be defined");
				return;
			}

			// forceBuild is false, so data whose CRCs already match is kept; saveToDb is true, so
			// rebuilt items are saved.
			BuildEnvironmentData(hi, handler.Environments.OrderBy(e => e.EnvId), false, true);
		}

		/// <summary>
		/// Returns true once every environment has been formatted. Returns false when the layout
		/// lacks either item or a platform, the list is empty, the data is already current, or the
		/// temporary program lacks its handlers.
		/// </summary>
		public static bool BuildEnvironmentData(HearingInstrument hi, IEnumerable<Environment> environments, bool forceBuild = true, bool saveToDb = false) {
			if (hi == null || environments == null) {
				throw new ArgumentNullException("Either the hi or the environments is null");
			}
			if (hi.StorageLayout == null || !hi.StorageLayout.LayoutItems.Values.Any(l => l is EnvironmentTable) || !hi.StorageLayout.LayoutItems.Values.Any(l => l is EnvironmentDataItem) ||
				!environments.Any()) {
				Write("Storage layout does not contain either an EnvironmentTable or an EnvironmentDataItem. Or the given environments is empty");
				return false;
			}
			if (hi.StorageLayout.Platform == null) {
				Write("Storage Layout did not have a Platform set, cannot format data correctly");
				return false;
			}

			var dataItem = hi.StorageLayout.LayoutItems.Values.FirstOrDefault(l => l is EnvironmentDataItem) as EnvironmentDataItem;
			var tableItem = hi.StorageLayout.LayoutItems.Values.FirstOrDefault(l => l is EnvironmentTable) as EnvironmentTable;

			// DataCrc equal to Crc on both items means they still hold what FillLayoutItems last
			// wrote, so rebuilding is skipped unless forced.
			if (forceBuild == false && dataItem.DataCrc == dataItem.Crc && tableItem.DataCrc == tableItem.Crc) {
				Write("The environment data has already been in the configuration. No need to rebuild");
				return false;
			}

			// The controller is read by reflection from the instrument's Controller property.
			BlackboardsController controller = ReflectionHelper.GetProperty<BlackboardsController>(hi, "Controller");
			// Snapshots the shared properties of the first blackboard, because applying
			// environments in the temporary program can change them; the finally block writes
			// these values back.
			System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, object>> restoreList = new List<KeyValuePair<string, object>>(
				from p in controller.Blackboards[0].Properties.Values
				where p.IsShared
				select new KeyValuePair<string, object>(p.Name, p.Value));

			procType = hi.StorageLayout.Platform.ProcessorType;

			using (var program = hi.Programs.CreateProgram(ProgramType.SoundProcessing))
			{
				try {
					var envProgramHandler = program.BlackboardComponents.FirstOrDefault(bc => bc is EnvironmentProgramHandler) as EnvironmentProgramHandler;
					var synch = program.BlackboardComponents.FirstOrDefault(bc => bc is BlackboardSynchronizer<DspCommand, ReadOnlyCollection<DspCommand>>) as BlackboardSynchronizer<DspCommand, ReadOnlyCollection<DspCommand>>;

					if (envProgramHandler == null || synch == null)
					{
						Write("Missing Environment Program Handler or DspCommandSynchronizer.");
						return false;
					}

				
					// Running byte offset: with entry sizes 10 and 20, the entries get offsets 0
					// and 10, and a next entry would start at 30.
					int offset = 0;
					var results = new List<EnvironmentDataEntry>();

					foreach (var env in environments.OrderBy(e => e.EnvId)) {
						// Clearing first keeps commands gathered for the previous environment out
						// of this entry.
						synch.ClearAllItems();
						Write("Doing Environment '{0}' with EnvId = {1}.", env.Name, env.EnvId);
						envProgramHandler.SetEnvironment(env);
						// No firmware variable synchronizer is passed, so only the DSP commands
						// are logged and formatted.
						var data = FormatEntry(env.EnvId, synch, null, offset);
						results.Add(data);
						offset += data.Size;
					}

					if (results.Any()) {
						FillLayoutItems(hi, results, saveToDb);
					}
					return true;
				} finally {
					// The temporary program is removed on every exit, so it does not stay in the
					// instrument.
					hi.Programs.RemoveProgram(program);
					// Reset the shared properties
					foreach (var entry in restoreList) {
						// Restores each snapshotted value by name after the temporary program is
						// removed.
						controller.Blackboards[0].Properties[entry.Key].Value = entry.Value;
					}
				}
			}
		}

		/// <summary>
		/// The sorted copy of the commands serves only the log. The bytes come from a
		/// PresetFormatter built with 255 and the stored processor type, which formats the
		/// synchronizer incrementally.
		/// </summary>
		private static EnvironmentDataEntry FormatEntry(short id, BlackboardSynchronizer<DspCommand, ReadOnlyCollection<DspCommand>> dspSync, FirmwareVariableSynchronizer fwSynch, int offset) {
			if (dspSync != null) {
				var commands = dspSync.AllItems.ToList();
				commands.Sort();
				LogData("DspCommands", commands.Select(c => string.Format("Id: {0}, IsCustom: {1}", c.Id, c.IsCustom)));
			}
			if (fwSynch != null) {
				LogData("FirmwareVariables", (fwSynch.UpdatedItems as ReadOnlyCollection<FirmwareVariable>).Select(v => string.Format("{0} = {1}", v.Name, v.Value)));
			}

			var data = new List<byte>(new PresetFormatter(255, procType).Format(SynchronizationType.Incremental, dspSync));
			return new EnvironmentDataEntry {
				Id = id,
				Offset = offset,
				Data = data.ToArray()
			};
		}

		/// <summary>
		/// Setting DataCrc to Crc after each item is filled marks that item as current, and the
		/// forceBuild check relies on this.
		/// </summary>
		private static void FillLayoutItems(HearingInstrument hi, List<EnvironmentDataEntry> entries, bool saveToDb) {
			var dataItem = (hi.StorageLayout.LayoutItems.Values.FirstOrDefault(l => l is EnvironmentDataItem) as EnvironmentDataItem);
			dataItem.DataEntries = entries.ToArray();
			dataItem.DataCrc = dataItem.Crc;
			if (saveToDb) {
				Write("Saving the environment data");
				dataItem.SaveConfigurableProperties<HearingInstrument>(hi.GetId());
			}
			
			var tableItem = (hi.StorageLayout.LayoutItems.Values.FirstOrDefault(l => l is EnvironmentTable) as EnvironmentTable);
			// Makes one table slot for each id from 0 to the highest id. Missing ids get -1, and
			// present ids get DataAddress plus the entry offset. For example, ids 1 and 3 at
			// offsets 0 and 40 give -1, DataAddress, -1, DataAddress+40.
			tableItem.Entries = Enumerable.Range(0,  entries.Max(e => e.Id) + 1)
				.Select(id => new {id, e = entries.FirstOrDefault(ee => ee.Id == id)})
				.Select(c => new EnvironmentTableEntry {
					Id = (short) c.id, DataPointer = (c.e == null ? -1 : dataItem.DataAddress + c.e.Offset)
				}).ToArray();
			tableItem.DataCrc = tableItem.Crc;
			if (saveToDb) {
				Write("Saving the environment table");
				tableItem.SaveConfigurableProperties<HearingInstrument>(hi.GetId());
			}
		}

		private static void Write(string format, params object[] args) {
			Write(string.Format(format, args));
		}

		/// <summary>
		/// Lines go to the text log only while a writer is set; every line is also traced to the
		/// logger with an "I " prefix.
		/// </summary>
		private static void Write(string text) {
			if (writer != null) {
				writer.WriteLine(text);
			}
			EnvironmentDataBuilder.Logger.Trace("I " + text);
		}

		/// <summary>
		/// Writes a tab-indented heading, followed by each value on its own line indented by two
		/// tabs.
		/// </summary>
		private static void LogData(string type, IEnumerable<string> values) {
			Write("\t{0}:", type);
			foreach (var value in values) {
				Write("\t\t" + value);
			}
		}
	}
}
