/*
 * Builds a two-way lookup between DeviceConfiguration enum values and the setup strings that a
 * hearing instrument's program allows for its DeviceCalibrationSetup property. Initialize fills
 * both dictionaries from one instrument, and the two indexers read them afterwards. Before
 * Initialize, or for an instrument with no program, every lookup returns the not-found result. All
 * dictionary access goes through one lock, so filling and lookups may run on different threads.
 */
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.Properties;
using CyveZo.XPlatform.BleIdentifier;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse2.DeviceAccessLayer.Common
{
    public class DeviceConfigurationMap
    {
        private Dictionary<DeviceConfiguration, String> _DeviceConfigurationToSetupMap;
        private Dictionary<String, DeviceConfiguration> _SetupToDeviceConfigurationMap;

        /// <summary>
        /// Guards both dictionaries together, so a reader never sees a pair added to one map but
        /// not yet to the other.
        /// </summary>
        private Object _MapLock = new object();

        public DeviceConfigurationMap()
        {
            _DeviceConfigurationToSetupMap = new Dictionary<DeviceConfiguration, string>();
            _SetupToDeviceConfigurationMap = new Dictionary<string, DeviceConfiguration>();
        }

        /// <summary>
        /// Matching is a case-insensitive substring search: a config is paired with the first
        /// allowed value whose lowercase text contains the lowercase enum name. An enum name that
        /// is part of another name can therefore claim that other config's setup. Calling this
        /// again only adds pairs not yet present and keeps existing ones.
        /// </summary>
        internal void Initialize(HearingInstrument hi)
        {
            if (hi?.Program != null)
            {
                String[] allowedValues = hi.Program.Properties["DeviceCalibrationSetup"].AllowedValues;

                Array configs = System.Enum.GetValues(typeof(DeviceConfiguration));

                if (allowedValues != null)
                {
                    foreach (DeviceConfiguration config in configs)
                    {
                        String configurationName = System.Enum.GetName(typeof(DeviceConfiguration), config);

                        String setup = allowedValues.FirstOrDefault(v => v.ToLower().Contains(configurationName.ToLower()));

                        if (setup != null)
                        {
                            lock (_MapLock)
                            {
                                // The first match wins in each direction. If two configs match one
                                // setup, the setup maps back to whichever config Enum.GetValues
                                // returned first.
                                if (!_DeviceConfigurationToSetupMap.ContainsKey(config))
                                {
                                    _DeviceConfigurationToSetupMap.Add(config, setup);
                                }

                                if (!_SetupToDeviceConfigurationMap.ContainsKey(setup))
                                {
                                    _SetupToDeviceConfigurationMap.Add(setup, config);
                                }
                            }
                        }
                    }
                }


            }
        }

        public String this[DeviceConfiguration deviceConfiguration]
        {
            get
            {
                lock (_MapLock)
                {
                    String setup;
                    // On a miss, setup stays null, so a config with no matching allowed value
                    // reads as null.
                    _DeviceConfigurationToSetupMap.TryGetValue(deviceConfiguration, out setup);

                    return setup;
                }
            }
        }


        public DeviceConfiguration this[String setup]
        {
            get
            {
                lock (_MapLock)
                {
                    DeviceConfiguration config;
                    // On a miss this returns default(DeviceConfiguration), the zero value, which
                    // looks the same as a real mapping to that value.
                    _SetupToDeviceConfigurationMap.TryGetValue(setup, out config);

                    return config;
                }
            }
        }


    }
}
