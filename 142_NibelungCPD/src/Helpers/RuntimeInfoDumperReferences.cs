/*
 * Supplies the label-to-assembly map that RuntimeInfoDumper prints as version rows; it matches the
 * GetNibelungReferencesDelegate signature. Entries with a null assembly print without a version.
 * Each other assembly is found through a type it contains, so the reported file is the one that
 * actually loaded that type. The NLog entry comes from a separate lookup method instead of a type.
 */
using System.Collections.Generic;
using System.Reflection;
using CyveZo.Nibelung.Core;

namespace Nibelung.CPD.Helpers
{
    internal static class RuntimeInfoDumperReferences
    {
        /// <summary>
        /// Builds a new dictionary on every call. A duplicate key in this initializer would throw
        /// ArgumentException when it runs.
        /// </summary>
        public static IDictionary<string, Assembly> GetNibelungReferences() =>
            new Dictionary<string, Assembly>
            {
                { "CPD", null },
                { "CPD Core", typeof(NibelungCpdLib).Assembly },
                { "Nibelung", null },
                { "Core", typeof(NibelungCoreLib).Assembly },
                { "Device", typeof(CyveZo.Nibelung.Device.NibelungDeviceLib).Assembly },
                { "NoahLink", typeof(CyveZo.Nibelung.NoahLink.NibelungNoahLinkLib).Assembly },
                { "Domain", typeof(Nibelung.Domain.NibelungDomainLib).Assembly },
                { "Communication", typeof(CyveZo.Nibelung.Communication.NibelungComLib).Assembly },
                { "Communication.Base", typeof(CyveZo.Nibelung.Communication.Base.NibelungComBaseLib).Assembly },
                { "ATT", typeof(CyveZo.Nibelung.ATT.NibelungAttLib).Assembly },
                { "GAP", typeof(CyveZo.Nibelung.GAP.NibelungGapLib).Assembly },
                { "GATT", typeof(CyveZo.Nibelung.GATT.NibelungGattLib).Assembly },
                { "HCI", typeof(CyveZo.Nibelung.HCI.NibelungHciLib).Assembly },
                { "SMP", typeof(CyveZo.Nibelung.SMP.NibelungSmpLib).Assembly },
                { "L2CAP", typeof(CyveZo.Nibelung.L2CAP.NibelungL2CapLib).Assembly },
                { "Updater", typeof(CyveZo.Nibelung.Updater.NibelungUpdaterLib).Assembly },
                { "External", null },
                { "NLog", CyveZo.Nibelung.HCI.Manager.NibelungReferencedAssemblies.GetNLogReference() },
            }
;
    }
}
