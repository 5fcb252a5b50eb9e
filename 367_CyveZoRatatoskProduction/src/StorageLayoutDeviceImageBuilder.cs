using NLog;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Helpers;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace CyveZo.Ratatosk.Production
{
    /// <summary>
    /// Entry points that apply existingCdi to the storage layout of hi, then filter its layout
    /// items by the scenario.
    /// </summary>
    public static class StorageLayoutDeviceImageBuilder
    {
        static readonly Logger Logger = LogManager.GetLogger("Ratatosk.Production");

        /// <summary>
        /// Makes an xml document containing the memory image for a device based on the hi and a scenario.
        /// </summary>
        /// <param name="hi">The instrument which contains the storage layout.</param>
        /// <param name="scenario">The device image scenario for this image.</param>
        /// <param name="existingCdi">An existing device image to work off. Can be null.</param>
        /// <param name="engine">The rule engine used to filter the image.</param>
        public static XElement BuildDeviceImage(HearingInstrument hi, Scenario scenario, XElement existingCdi, StorageLayoutRuleEngine engine)
        {
            // Formatting the XML is costly, so it is done only when trace logging is on.
            if (Logger.IsTraceEnabled) Logger.Trace($"{nameof(StorageLayoutDeviceImageBuilder)}.{nameof(BuildDeviceImage)}:> hi: {hi}, scenario: {scenario}, existingCdi: {existingCdi?.ToString(SaveOptions.DisableFormatting)}, engine: {engine}");
            // The existing image must be applied before filtering, because Filter reads the layout
            // state of hi.
            StorageLayoutRuleBuilder.BuildDeviceImage(hi, existingCdi);
            // The caller owns engine; this overload does not dispose it.
            return engine.Filter(hi, scenario);
        }

        /// <summary>
        /// Builds the memory image for a device based on the hi and a scenario, filtered for the given channel.
        /// </summary>
        /// <param name="hi">The instrument which contains the storage layout.</param>
        /// <param name="scenario">The device image scenario for this image.</param>
        /// <param name="channel">The channel defining the side for which this cdi is destined.</param>
        /// <param name="existingCdi">An existing device image to work off. Can be null.</param>
        public static void BuildDeviceImage(HearingInstrument hi, Scenario scenario, Channel channel, XElement existingCdi)
        {
            if (Logger.IsTraceEnabled) Logger.Trace($"{nameof(StorageLayoutDeviceImageBuilder)}.{nameof(BuildDeviceImage)}:> hi: {hi}, scenario: {scenario}, channel: {channel}, existingCdi: {existingCdi?.ToString(SaveOptions.DisableFormatting)}");

            // Sanity checks
            if (hi == null || hi.StorageLayout == null || channel == null || channel.Platform == null)
                throw new ArgumentException("Given hearing instrument or channel is null or invalid");

            // Checked before the existing image is applied, so an incompatible platform leaves hi
            // unchanged.
            if (hi.StorageLayout.Platform == null || !hi.StorageLayout.Platform.IsCompatible(channel.Platform))
                throw new PlatformException(channel.Side, "Detected platform is not compatible with the one from the configuration");

            StorageLayoutRuleBuilder.BuildDeviceImage(hi, existingCdi);

            // Filtering for a channel returns nothing; its effect stays inside the engine or hi.
            using (var engine = new StorageLayoutRuleEngine())
                engine.Filter(hi, scenario, channel);
        }

        /// <summary>
        /// Makes an xml document containing the memory image for a device based on the hi and a scenario.
        /// </summary>
        /// <param name="hi">The instrument which contains the storage layout.</param>
        /// <param name="scenario">The device image scenario for this image.</param>
        /// <param name="existingCdi">An existing device image to work off. Can be null.</param>
        public static XElement BuildDeviceImage(HearingInstrument hi, Scenario scenario, XElement existingCdi)
        {
            if (Logger.IsTraceEnabled) Logger.Trace($"{nameof(StorageLayoutDeviceImageBuilder)}.{nameof(BuildDeviceImage)}:> hi: {hi}, scenario: {scenario}, existingCdi: {existingCdi?.ToString(SaveOptions.DisableFormatting)}");
            // The image is built in full before return, so disposing the engine afterwards is
            // fine.
            using (StorageLayoutRuleEngine engine = new StorageLayoutRuleEngine())
                return BuildDeviceImage(hi, scenario, existingCdi, engine);
        }

        /// <summary>
        /// Makes an enumeration of <see cref="LayoutItem"/> based on the hi and a scenario. Useful when you want to save the device image to backend (Novo). See also <see cref="BuildDeviceImage(HearingInstrument, Scenario, XElement)"/>/>
        /// </summary>
        /// <param name="hi">The instrument which contains the storage layout.</param>
        /// <param name="scenario">The device image scenario for this image.</param>
        /// <param name="existingCdi">Device Image as xml to use as a starting point when building device image.</param>
        /// <returns>Enumeration of <see cref="LayoutItem"/> to be used as a device image.</returns>
        public static IEnumerable<LayoutItem> BuildDeviceImageAsLayoutItems(HearingInstrument hi, Scenario scenario, XElement existingCdi)
        {
            if (hi == null)
                throw new ArgumentNullException(nameof(hi));
            if (hi.StorageLayout == null)
                throw new ArgumentException("The hearing instrument had no storage layout", nameof(hi));

            StorageLayoutRuleBuilder.BuildDeviceImage(hi, existingCdi);
            // The rules are built after the existing image is applied, since they depend on hi.
            LayoutItemFilterRule[] rules = StorageLayoutRuleBuilder.BuildRulesFromScenarios(scenario, hi);

            using (StorageLayoutRuleEngine engine = new StorageLayoutRuleEngine())
                return hi.StorageLayout.LayoutItems.Values.Where(item => engine.RunRules(rules, item)).ToArray();
        }

        /// <summary>
        /// Makes an enumeration of <see cref="MemoryBlock"/> based on the hi and a scenario. Useful when you want to save the device image to backend (Novo).
        /// See also <see cref="BuildDeviceImageAsLayoutItems(HearingInstrument, Scenario, XElement)"/>, <see cref="BuildDeviceImageAsMemoryBlocksXml(HearingInstrument, Scenario, XElement)"/>
        /// and <see cref="BuildDeviceImage(HearingInstrument, Scenario, XElement)"/>
        /// </summary>
        /// <param name="hi">The instrument which contains the storage layout.</param>
        /// <param name="scenario">The device image scenario for this image.</param>
        /// <param name="existingCdi">Device Image as xml to use as a starting point when building device image.</param>
        /// <returns>Enumeration of <see cref="MemoryBlock"/> to be used as a device image.</returns>
        public static IEnumerable<MemoryBlock> BuildDeviceImageAsMemoryBlocks(HearingInstrument hi, Scenario scenario, XElement existingCdi)
        {
            if (hi == null)
                throw new ArgumentNullException(nameof(hi));
            if (hi.StorageLayout == null)
                throw new ArgumentException("The hearing instrument had no storage layout", nameof(hi));

            StorageLayoutRuleBuilder.BuildDeviceImage(hi, existingCdi);
            // The product is set up here but not on the other paths, before the rules are built
            // from hi.
            HearingInstrumentHelper.SetUpProduct(hi);
            LayoutItemFilterRule[] rules = StorageLayoutRuleBuilder.BuildRulesFromScenarios(scenario, hi);

            using (StorageLayoutRuleEngine engine = new StorageLayoutRuleEngine())
            {
                var layoutItems = hi.StorageLayout.LayoutItems.Values.Where(item => engine.RunRules(rules, item)).ToList();
                // The storage identifier is linked back to its layout by reflection before it is
                // added to the items.
                ReflectionHelper.SetProperty(hi.StorageLayout.StorageIdentifier, "StorageLayout", hi.StorageLayout);
                StorageLayoutRuleBuilder.AddOrReplaceStorageIdentifier(layoutItems, hi.StorageLayout.StorageIdentifier);

                // Select is deferred, so ToMemoryBlock runs after the engine has been disposed; it
                // works on the layout items already collected in the list.
                return layoutItems.Select(item => item.ToMemoryBlock());
            }
        }

        /// <summary>
        /// Makes an xml document called FDI containing binary representations of the memory blocks forming the image for a device based on the hi and a scenario. Will include the layout identifier.
        /// Note that the xml is compressed in the sense that it is much smaller than a cdi but may loose the formatting required to be a valid cdi. 
        /// </summary>
        /// <param name="hi">The instrument which contains the storage layout.</param>
        /// <param name="scenario">The device image scenario for this image.</param>
        /// <param name="existingCdi">Device Image as xml to use as a starting point when building device image.</param>
        /// <returns>An xml document called FDI containing the device image as binary memory blocks.</returns>
        public static XElement BuildDeviceImageAsMemoryBlocksXml(HearingInstrument hi, Scenario scenario, XElement existingCdi)
        {
            // Sorting by memory space name, then address, gives a stable order in the serialized
            // output.
            var layoutItems = BuildDeviceImageAsMemoryBlocks(hi, scenario, existingCdi).OrderBy(b => b.MemorySpace.Name).ThenBy(b => b.Address);
            // We need to include the LayoutId for the downstream processing.
            return new XElement("Fdi",
                new XAttribute("StorageLayoutId", ReflectionHelper.GetProperty<Guid>(hi.StorageLayout, "Id")),
                MemoryBlock.Serialize(layoutItems));
        }
    }
}
