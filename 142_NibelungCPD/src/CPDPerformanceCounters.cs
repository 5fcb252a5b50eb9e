using System;
using System.Diagnostics;
using CyveZo.Nibelung.Core;

namespace Nibelung.CPD
{
    /// <summary>
    /// This class exposes Airlink Service performance counters.
    /// </summary>
    public static class CPDPerformanceCounters
    {
        /// <summary>
        /// Gets the performance counter category name used for global performance counters (system-wide).
        /// </summary>
        public static string GlobalCounterCategory
        {
            // A new helper is created and disposed on every read, so the category name is not
            // cached between calls.
            get
            {
                using (var perfHelper = new PerfCounterHelper())
                    return perfHelper.GlobalCounterCategory;
            }
        }

        /// <summary>
        /// Gets the performance counter category name used for instance performance counters.
        /// </summary>
        public static string InstanceCounterCategory
        {
            get
            {
                // Same pattern as GlobalCounterCategory: each read builds and disposes its own
                // helper.
                using (var perfHelper = new PerfCounterHelper())
                    return perfHelper.InstanceCounterCategory;
            }
        }

        /// <summary>
        /// Gets a <see cref="CounterCreationDataCollection"/> containing the required 
        /// data required for the registration of performance counters.
        /// </summary>
        /// <param name="globalCounters">
        ///	<c>true</c> to retrieve a collection containing CPD global performance data (system-wide). 
        /// <para>
        /// <b>Note</b> that system-wide data requires administrative privileges.
        /// </para>
        /// <c>false</c> to retrieve a collection containing CPD instance performance data.
        /// </param>
        public static CounterCreationDataCollection GetCounterCreatationDataCollection(bool globalCounters)
        {
            // Registering counters from the global collection needs administrative rights; the
            // instance collection does not.
            using (var perfHelper = new PerfCounterHelper())
                return perfHelper.GetCounterCreatationDataCollection(globalCounters);
        }

        /// <summary>
        /// Starts collecting performance data
        /// </summary>
        /// <param name="cpd">The instance</param>
        public static bool StartPerformanceCounters(ICPDevice cpd)
        {
            // A null argument throws, but any ICPDevice that is not a CPDevice just returns false
            // without starting counters.
            if (cpd == null)
                throw new ArgumentNullException("cpd");

            var internalCpd = cpd as CPDevice;
            return internalCpd != null && internalCpd.InternalStartPerformanceCounters();
        }
    }
}
