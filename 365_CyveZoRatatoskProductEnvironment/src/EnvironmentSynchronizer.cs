/*
 * Keeps one current environment id for the blackboard and acts on it according to the
 * OptimizationType property. When the property is Off, Synchronize writes the id to the firmware's
 * VY_GotoPreset symbol and raises the load-preset event. For any other setting, Presynchronize
 * removes the environment's DSP command ids from the pending updates, and AfterDisassemble adds
 * them back as already-parsed commands. A map from environment id to command ids is built once
 * from the EnvironmentDataItem entries and cached. In raw form the environment is a two-byte id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NLog;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.Product.Environment
{
    [HasManualStateMaintenance]
    [Property("OptimizationType", typeof(OptimizationType), FromConfiguration = true, DefaultValue = OptimizationType.Full,
        Description = "Controls the optimizations done based on current environment.")]
    public class EnvironmentSynchronizer : BlackboardSynchronizer<EnvironmentVariable, ReadOnlyCollection<EnvironmentVariable>>
    {
        /// <summary>
        /// Event number passed to OsEventHandler.ExecuteEvent after VY_GotoPreset has been written.
        /// </summary>
        private const short LoadPresetEvent = 50;

        /// <summary>
        /// Cache of command ids for each environment id. While it is empty, GetEnvironmentData
        /// tries to build it again.
        /// </summary>
        private Dictionary<short, List<short>> environmentData = new Dictionary<short, List<short>>();

        public EnvironmentSynchronizer()
        {
            AllowsNull = false;
            OnlyForPreset = false;
            MustBeFirstToBeSynchronized = true;
            Priority = 2;
        }

        private List<short> GetEnvironmentData(short environmentId)
        {
            if (environmentData.Count == 0)
            {
                // The controller is read by reflection from the property BlackboardsController. If
                // it exists, it is asked for EnvironmentData and given DoEnvironmentBuilding as
                // the builder; if not, the map is built here.
                var controller = ReflectionHelper.GetProperty<BlackboardsController>(Blackboard, "BlackboardsController");

                if(controller != null)
                    environmentData = controller.GetControllerData(BlackboardsControllerDataType.EnvironmentData, () => DoEnvironmentBuilding()) as Dictionary<short, List<short>>;
                else
                    environmentData = DoEnvironmentBuilding();
            }

            // An unknown id gives an empty list, so nothing is removed or added.
            if (environmentData.ContainsKey(environmentId))
                return environmentData[environmentId];

            return new List<short>();
        }

        private Dictionary<short, List<short>> DoEnvironmentBuilding()
        {
            // If either the EnvironmentDataItem or the DspCommandSynchronizer is missing, the map
            // comes back empty.
            var envLayoutItem = Blackboard.LayoutItems.Values.FirstOrDefault(li => li is EnvironmentDataItem) as EnvironmentDataItem;
            
            if (envLayoutItem == null)
                return new Dictionary<short, List<short>>();

            var formatter = new PresetFormatter(255, Blackboard.StorageLayout.Platform.ProcessorType);

            var dscSynch = Blackboard.Synchronizers.Values.FirstOrDefault(s => s is DspCommandSynchronizer) as DspCommandSynchronizer;

            if (dscSynch == null)
                return new Dictionary<short, List<short>>();

            // Environment ids are numbered from 1 in the order of DataEntries, so the third entry
            // becomes id 3.
            short envGroupId = 1;

            foreach (var entry in envLayoutItem.DataEntries)
            {
                // Each entry is split into memory blocks, and each block is turned into DSP
                // commands. Custom commands are left out and only the command ids are kept.
                var cmdSequence = formatter.ParseIntoMemoryBlocks(entry.Data).First.SelectMany(mb => dscSynch.GetCommandsFromMemoryBlock(mb), (mb, cd) => new { mb, cd }).Where(c => !c.cd.IsCustom).Select(c => c.cd.Id);

                // This fills the cache field itself, so the returned map and the cache are the
                // same object.
                environmentData.Add(envGroupId++, new List<short>(cmdSequence));
            }

            return environmentData;
        }

        [Hidden]
        public override void Update(object value, bool notForPreset)
        {
            if (value == null)
                return;

            // A non-null value of any other type throws. The accepted one replaces all existing
            // items, so only one environment is ever held.
            var env = value as EnvironmentVariable;

            if (env == null)
                throw new ArgumentException("The object to update had a wrong type. It must be of type " + typeof(Environment).Name + ".");

            allItems.Clear();

            allItems.Add(env.Key, env);

            updatedItems.Clear();

            updatedItems.Add(env.Key, env);
        }

        [Hidden]
        public override void Presynchronize(SynchronizationType synchronizationType)
        {
            var dspCommandSync = Blackboard.Synchronizers.Values.FirstOrDefault(sync => sync is DspCommandSynchronizer) as DspCommandSynchronizer;

            if (dspCommandSync == null)
                return;

            // If this is not a full sync, and no items are updated, then we have nothing to do.
            if (synchronizationType == SynchronizationType.Delta && UpdatedItems.Count == 0)
                return;

            // The property is read on every call, so a change takes effect on the next sync.
            var optType = (OptimizationType)Blackboard.Properties["OptimizationType"].Value;

            switch (optType)
            {
                case OptimizationType.Off:
                    return;
                case OptimizationType.FinalizationOnly:
                    // FinalizationOnly trims only for sync types other than Delta and
                    // Full.
                    if (synchronizationType == SynchronizationType.Delta || synchronizationType == SynchronizationType.Full)
                        return;

                    // FinalizationOnly goes on to the Full trimming only for sync types other than
                    // Delta and Full.
                    goto case OptimizationType.Full;
                case OptimizationType.Full:
                default:
                {
                    // Commands whose ids belong to the current environment are dropped from this
                    // sync's DSP updates.
                    var envData = GetEnvironmentData(allItems.Values.First().EnvironmentId);
                    LogMessage("Removing values {0}, since they are part of current environment.", ValueSerializer.CreateSerializer(typeof(short[])).Serialize(envData.ToArray()));
                    dspCommandSync.RemoveUpdatedValues(envData, synchronizationType);
                    break;
                }
            }  
        }

        public override void Synchronize(Channel channel, SynchronizationType synchronizationType)
        {
            // A Full sync uses every item; any other sync uses only the updated ones.
            var itemsToBeSynchronized = synchronizationType == SynchronizationType.Full ? allItems.Values : updatedItems.Values;

            // If no items need synchronization, we return.
            if (!itemsToBeSynchronized.Any())
                return;
            
            // Only synchronize environment, when optimizationtype is Off
            if ((OptimizationType)Blackboard.Properties["OptimizationType"].Value != OptimizationType.Off)
                return;

            // The command named EnvironmentSynchronizer.DoSynchronization is run with the first
            // item's environment id.
            Blackboard.Commands[typeof (EnvironmentSynchronizer).Name + ".DoSynchronization"].Invoke(channel, new object[]
            {
                itemsToBeSynchronized.First().EnvironmentId
            });

            base.Synchronize(channel, synchronizationType);
        }

        public void DoSynchronization(Channel channel, short envId)
        {
            var symbol = Blackboard.Firmware.Variables.Values.FirstOrDefault(v => v.Name == "VY_GotoPreset");

            // A firmware without the VY_GotoPreset symbol throws instead of skipping the load.
            if (symbol == null)
                throw new FirmwareException("OS is missing the VY_GotoPreset symbol");

            // The id is written to the symbol before the event is raised, with the timeout taken
            // from the LoadPresetTimeOut property.
            symbol.Value = envId;

            symbol.Write(channel);

            Blackboard.Commands["OsEventHandler.ExecuteEvent"].Invoke(channel, new object[] { LoadPresetEvent, (short)Blackboard.Properties["LoadPresetTimeOut"].Value });
        }

        [Hidden]
        public override ReadOnlyCollection<EnvironmentVariable> CreateAssembledItems()
        {
            return new ReadOnlyCollection<EnvironmentVariable>(AllItems);
        }

        [Hidden]
        public override IEnumerable<MemoryBlock> FormatAsMemoryBlocks(SynchronizationType synchronizationType)
        {
            // Yields nothing, so this synchronizer adds no memory blocks.
            yield break;
        }

        [Hidden]
        public override void UnpackFromMemoryBlock(MemoryBlock block)
        {

        }

        [Hidden]
        public override void UnpackFromMemoryBlocks(IEnumerable<MemoryBlock> blocks)
        {

        }

        [Hidden]
        public void UnpackFromRawData(IEnumerable<byte> rawData)
        {
            if (rawData == null)
                throw new ArgumentNullException("rawData");

            // An array is used as it is; any other sequence is copied once.
            var data = rawData as byte[] ?? rawData.ToArray();

            // With fewer than 2 bytes, the current item is left as it was, but it is still
            // disassembled.
            if (data.Count() >= 2)
            {
                // BitConverter uses machine byte order, the same as FormatAsRawData, so the two
                // round-trip the id.
                var envVar = new EnvironmentVariable(BitConverter.ToInt16(data.ToArray(), 0));

                allItems.Clear();
                allItems.Add(envVar.Key, envVar);
            }

            DisassembleAndDecode(CreateAssembledItems());
        }

        [Hidden]
        public override void AfterDisassemble()
        {
            var dspCommandSync = Blackboard.Synchronizers.Values.FirstOrDefault(sync => sync is DspCommandSynchronizer) as DspCommandSynchronizer;

            if (dspCommandSync == null)
                return;

            // This is the counterpart of the removal in Presynchronize and is skipped when the
            // property is Off.
            var optType = (OptimizationType)Blackboard.Properties["OptimizationType"].Value;

            if (optType == OptimizationType.Off)
                return;

            // Add the values, so they are not included in the update
            var envData = GetEnvironmentData(allItems.First().Value.EnvironmentId);
            LogMessage("Injecting values {0}, since they are part of current environment.", ValueSerializer.CreateSerializer(typeof(short[])).Serialize(envData.ToArray()));
            dspCommandSync.AddExtraParsedStandardCommands(envData);
        }

        [Hidden]
        public byte[] FormatAsRawData()
        {
            var envVar = allItems.Values.FirstOrDefault();
            // With no item held, the raw form is the invalidated id -1.
            return BitConverter.GetBytes(envVar == null ? EnvironmentPreset.InvalidatedEnvironmentId : envVar.EnvironmentId);
        }
    }
}
