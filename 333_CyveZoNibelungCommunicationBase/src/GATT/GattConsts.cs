using Nibelung.Domain;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Linq;
using System.ComponentModel;

namespace CyveZo.Nibelung.Communication.Base.GATT
{
    /// <summary>
    /// Constants.
    /// </summary>
    /// <remarks>"How to lookup Gatt Uuids"
    ///  
    ///  The relevant GATT Properties (which describes purpose for Uuids 16-bit) are located at the website https://www.bluetooth.com/specifications/gatt/
    ///  
    ///  The easiest way to find the right specifications for the different GATT characteristics is to
    ///  go to the firmware release documentation in Azure DevOps, and check the right property,
    ///  which will bring you to the right Assigned Numbers sections.
    ///  </remarks>
    public static class GattConsts
    {
        /// <summary>
        /// The static collection of all names to Gatt Uuids.
        /// </summary>
        private static readonly Dictionary<string, Uuid> NameToGattUuid; // Static constructor must be after Gatt Uuids

        private static readonly Dictionary<Uuid, string> GattUuidToName = new Dictionary<Uuid, string>
        {
#region SIG Defined GATT Services and Characteristics - RECORDS#GattUuids
             #region General
             { Uuids.GenericAccessProfileUuid               , /* GAP Service          */  "GAP Service"                                   }, // Mapped Uuid 16bit Gatt: 0x1800
             { Uuids.GenericAttributeProfileUuid            , /* GATT Service         */  "GATT Service"                                  }, // Mapped Uuid 16bit Gatt: 0x1801
             #endregion
             #region Access        
             { Uuids.PrimaryServiceUuid                     , /* Primary Service      */  "Primary Service"                               }, // Mapped Uuid 16bit Gatt: 0x2800
             { Uuids.SecondaryServiceUuid                   , /* Secondary Service    */  "Secondary Service"                             }, // Mapped Uuid 16bit Gatt: 0x2801
             #endregion
             #region Attribute     
             { Uuids.IncludeServiceUuid                     , /* Included Service     */  "Included Service"                              }, // Mapped Uuid 16bit Gatt: 0x2802
             #endregion
             #region Characteristic
             { Uuids.CharacteristicUuid                     , /* Characteristic       */  "Characteristic"                                }, // Mapped Uuid 16bit Gatt: 0x2803
             { Uuids.CharacteristicExtendedPropertiesUuid   , /* Extended Properties  */  "Characteristic Extended Properties"            }, // Mapped Uuid 16bit Gatt: 0x2900
             { Uuids.CharacteristicUserDescriptionUuid      , /* User Description     */  "Characteristic User Description"               }, // Mapped Uuid 16bit Gatt: 0x2901
             { Uuids.CccdUuid                               , /* CCCD                 */  "CCCD"                                          }, // Mapped Uuid 16bit Gatt: 0x2902
             { Uuids.ServerCharacteristicConfigurationUuid  , /* ServerConfiguration  */  "SCCD"                                          }, // Mapped Uuid 16bit Gatt: 0x2903
             { Uuids.CharacteristicFormatUuid               , /* CharacteristicFormat */  "Characteristic Format"                         }, // Mapped Uuid 16bit Gatt: 0x2904
             { Uuids.CharacteristicAggregateFormatUuid      , /* Aggregate Format     */  "Characteristic Aggregate Format"               }, // Mapped Uuid 16bit Gatt: 0x2905
             #endregion
             #region GAP           
             { Uuids.DeviceNameUuid                         , /* Device Name          */  "GAP: Device Name"                              }, // Mapped Uuid 16bit Gatt: 0x2A00
             { Uuids.AppearanceUuid                         , /* Appearance           */  "GAP: Appearance"                               }, // Mapped Uuid 16bit Gatt: 0x2A01
             { Uuids.PeripheralPrivacyFlagUuid              , /* GAP: PrivacyFlag     */  "GAP: Peripheral Privacy Flag"                 }, // Mapped Uuid 16bit Gatt: 0x2A02
             { Uuids.ReconnectionAddressUuid                , /* GAP: ReconAddress    */  "Reconnection Address"                          }, // Mapped Uuid 16bit Gatt: 0x2A03
             { Uuids.PeripheralPreferredConnectionParametersUuid, /* PreferredParams    */  "GAP: Peripheral Preferred Connection Parameters"}, // Mapped Uuid 16bit Gatt: 0x2A04
             #endregion
             #region GATT          
             { Uuids.ServiceChangedUuid                      , /* Service Changed      */  "Service Changed"                               }, // Mapped Uuid 16bit Gatt: 0x2A05 
             #endregion  
             #region Device Information Service
             { Uuids.DevInfoServiceUuid                     ,   "DEVINFO Service"                                                           },//  Mapped Uuid 16bit Gatt: 0x180A },
             { Uuids.DevInfoModelNumberUuid                 ,   "Model Number"                                                              },//  Mapped Uuid 16bit Gatt: 0x2A24 },
             { Uuids.DevInfoSerialNumberUuid                ,   "Serial Number"                                                             },//  Mapped Uuid 16bit Gatt: 0x2A25 },
             { Uuids.DevInfoManufacturerNameUuid            ,   "Manufacturer Name"                                                         },//  Mapped Uuid 16bit Gatt: 0x2A29 },
             { Uuids.FirmwareRevisionStringUuid             ,   "Firmware Revision String"                                                  },//  Mapped Uuid 16bit Gatt: 0x2A26 },
             { Uuids.HardwareRevisionStringUuid             ,   "Hardware Revision String"                                                  },//  Mapped Uuid 16bit Gatt: 0x2A27 },
             { Uuids.SoftwareRevisionStringUuid             ,   "Software Revision String"                                                  },//  Mapped Uuid 16bit Gatt: 0x2A28 },
             { Uuids.DevInfoSystemIdUuid                    ,   "System Id"                                                                 },//  Mapped Uuid 16bit Gatt: 0x2A23 },
             { Uuids.DevInfoRegulatoryCertificationListUuid ,   "Regulatory Certification Data List"                                        },//  Mapped Uuid 16bit Gatt: 0x2A2A },
             { Uuids.PnPIdUuid                              ,   "PnP ID"                                                                    },//  Mapped Uuid 16bit Gatt: 0x2A50 },
             #endregion
             #region Time Service
             { Uuids.CurrentTimeServiceUuid                 ,   "Current Time Service"                                                      },//  Mapped Uuid 16bit Gatt: 0x1805 },
             { Uuids.LocalTimeInfoUuid                      ,   "Local Time Information"                                                    },// * Mapped Uuid 16bit Gatt: 0x2A0F },
             { Uuids.CurrentTimeUuid                        ,   "Current Time"                                                              },//  Mapped Uuid 16bit Gatt: 0x2A2B },
             #endregion
             #region Scan
             { Uuids.ScanParametersServiceUuid              ,   "Scan Parameters Service"                                                   },//  Mapped Uuid 16bit Gatt: 0x1813; },
             { Uuids.ScanRefreshUuid                        ,   "Scan Refresh"                                                              },//  Mapped Uuid 16bit Gatt: 0x2A31 },
             { Uuids.ScanIntervalWindowUuid                 ,   "Scan Interval"                                                             },//  Mapped Uuid 16bit Gatt: 0x2A4F },
             #endregion
             #region Bond Management
             { Uuids.BondManagementServiceUuid              ,   "Bond Management Service"                                                   },//  Mapped Uuid 16bit Gatt: 0x181E },
             { Uuids.BondManagementControlPointUuid         ,   "Bond Management Control Point"                                              },//  Mapped Uuid 16bit Gatt: 0x2AA4 },
             { Uuids.BondManagementFeaturesUuid             ,   "Bond Management Features"                                                  },//  Mapped Uuid 16bit Gatt: 0x2AA5 },
             { Uuids.CentralAddressResolutionUuid           ,   "Central Address Resolution"                                                },//* Mapped Uuid 16bit Gatt: 0x2AA6 },
             #endregion
             #region Battery
             { Uuids.BatteryServiceUuid                     ,   "Battery Service"                                                           },//  Mapped Uuid 16bit Gatt: 0x180F },
             { Uuids.BatteryLevelUuid                       ,   "Battery Level"                                                             },//* Mapped Uuid 16bit Gatt: 0x2A19 }, 
             #endregion
             #region Alert Notification
             { Uuids.ImmediateAlertServiceUuid              ,   "Immediate Alert Service"                                                   },//  Mapped Uuid 16bit Gatt: 0x1802 },
             { Uuids.AlertLevelUuid                         , "Alert Level"                                                                 },//* Mapped Uuid 16bit Gatt: 0x2A06 }, 
             #endregion
             #region Health Thermometer
             { Uuids.HealthThermometerServiceUuid           ,   "Health Thermometer Service"                                                },//  Mapped Uuid 16bit Gatt: 0x1809 },
             { Uuids.TemperatureMeasurementUuid             ,   "Temperature Measurement"                                                   },//* Mapped Uuid 16bit Gatt: 0x2A1C }, 
             #endregion
             #region Heart Rate
             { Uuids.HeartRateUuid                          , "Heart Rate"                                                                  },//  Mapped Uuid 16bit Gatt: 0x180D },
             { Uuids.HeartRateMeasurement                   , "Heart Rate Measurement"                                                      },//* Mapped Uuid 16bit Gatt: 0x2A37 }, 
             { Uuids.HeartRateBodySensorLocation            , "Heart Rate Body Sensor Location"                                             },//  Mapped Uuid 16bit Gatt: 0x2A38 }, 
             { Uuids.HeartRateControlPointUuid              , "Heart Rate Control Point"                                                    },//  Mapped Uuid 16bit Gatt: 0x2A39 },
             { Uuids.HeartRateMax                           , "Heart Rate Max"                                                              },//  Mapped Uuid 16bit Gatt: 0x2A8D }, 
             #endregion
             #region Nordic specific
             { new Uuid128("00001523-1212-EFDE-1523-785FEABCD123") , "Nordic Blinky Service" },
             { new Uuid128("00001524-1212-EFDE-1523-785FEABCD123") , "Nordic Blinky BUTTON"  },
             { new Uuid128("00001525-1212-EFDE-1523-785FEABCD123") , "Nordic Blinky LED"     },
             #endregion //NORDIC MAPPINGS
             #region ASHA
             { Uuids.AshaServiceUuid                          , "Audio Streaming for Hearing Aids (ASHA)"    },
             { Uuids.AshaReadOnlyPropertiesUuid               , "ReadOnlyProperties"                         },
             { Uuids.AshaAudioControlPointUuid                , "AudioControlPoint"                          },
             { Uuids.AshaAudioStatusUuid                      , "AudioStatus"                                },
             { Uuids.AshaVolumeUuid                           , "Volume"                                     },
             { Uuids.AshaLePsmUuid                            , "LE PSM"                                     },
             #endregion ASHA
             #region HTTPProxy Service
              { new Uuid16(0x290B) , "Environmental Sensing Configuration" },
              { new Uuid16(0x290C) , "Environmental Sensing Measurement" },
              { new Uuid16(0x290D), "Environmental Sensing Trigger Setting" },
              { new Uuid16(0x2907) , "External Report Reference" },
              { new Uuid16(0x2909) , "Number of Digitals" },
              { new Uuid16(0x2908) , "Report Reference" },
              { new Uuid16(0x290E) , "Time Trigger Setting" },
              { new Uuid16(0x2906) , "Valid Range" },
              { new Uuid16(0x290A) , "Value Trigger Setting" },
              { new Uuid16(0x1811) , "Alert Notification Service" },
              { new Uuid16(0x1815) , "Automation IO" },
              { new Uuid16(0x1810) , "Blood Pressure" },
              { new Uuid16(0x181B) , "Body Composition" },
              { new Uuid16(0x181F) , "Continuous Glucose Monitoring" },
              { new Uuid16(0x1818) , "Cycling Power" },
              { new Uuid16(0x1816) , "Cycling Speed and Cadence" },
              { new Uuid16(0x181A) , "Environmental Sensing" },
              { new Uuid16(0x1826 ), "Fitness Machine" },
              { new Uuid16(0x1808) , "Glucose" },
              { new Uuid16(0x1823) , "HTTP Proxy" },
              { new Uuid16(0x2AB6) , "URI" },
              { new Uuid16(0x2AB7) , "HTTP Headers" },
              { new Uuid16(0x2AB9) , "HTTP Entity Body" },
              { new Uuid16(0x2ABA) , "HTTP Control Point" },
              { new Uuid16(0x2AB8) , "HTTP Status Code" },
              { new Uuid16(0x2ABB) , "HTTPS Security" },
              { new Uuid16(0x1812 ), "Human Interface Device" },
              { new Uuid16(0x2A4E) , "Protocol Mode" },
              { new Uuid16(0x2A4D) , "Report" },
              { new Uuid16(0x2A4B) , "Report Map" },
              { new Uuid16(0x2A22) , "Boot Keyboard Input Report" },
              { new Uuid16(0x2A32) , "Boot Keyboard Output Report" },
              { new Uuid16(0x2A33) , "Boot Mouse Input Report" },
              { new Uuid16(0x2A4A) , "HID Information" },
              { new Uuid16(0x2A4C) , "HID Control Point" },
              { new Uuid16(0x1821) , "Indoor Positioning" },
              { new Uuid16(0x183A) , "Insulin Delivery" },
              { new Uuid16(0x1820) , "Internet Protocol Support Service" },
              { new Uuid16(0x1803) , "Link Loss" },
              { new Uuid16(0x1819) , "Location and Navigation" },
              { new Uuid16(0x1827) , "Mesh Provisioning Service" },
              { new Uuid16(0x2ADB) , "Mesh Provisioning Data In" },
              { new Uuid16(0x2ADC) , "Mesh Provisioning Data Out" },
              { new Uuid16(0x1828) , "Mesh Proxy Service" },
              { new Uuid16(0x2ADD) , "Mesh Proxy Data In" },
              { new Uuid16(0x2ADE) , "Mesh Proxy Data Out" },
              { new Uuid16(0x1807) , "Next DST Change Service" },
              { new Uuid16(0x1825) , "Object Transfer Service" },
              { new Uuid16(0x2ABD) , "OTS Feature" },
              { new Uuid16(0x2ABE) , "Object Name" },
              { new Uuid16(0x2ABF) , "Object Type" },
              { new Uuid16(0x2AC0) , "Object Size" },
              { new Uuid16(0x2AC1) , "Object First-Created" },
              { new Uuid16(0x2AC2) , "Object Last-Modified" },
              { new Uuid16(0x2AC3) , "Object ID" },
              { new Uuid16(0x2AC4) , "Object Properties" },
              { new Uuid16(0x2AC5) , "Object Action Control Point" },
              { new Uuid16(0x2AC6) , "Object List Control Point" },
              { new Uuid16(0x2AC7) , "Object List Filter" },
              { new Uuid16(0x2AC8) , "Object Changed" },
              { new Uuid16(0x180E) , "Phone Alert Status Service" },
              { new Uuid16(0x1822) , "Pulse Oximeter Service" },
              { new Uuid16(0x1829) , "Reconnection Configuration" },
              { new Uuid16(0x2B1D) , "RC Feature" },
              { new Uuid16(0x2B1E) , "RC Settings" },
              { new Uuid16(0x2B1F) , "Reconnection Configuration Control Point" },
              { new Uuid16(0x1806) , "Reference Time Update Service" },
              { new Uuid16(0x1814) , "Running Speed and Cadence" },
              { new Uuid16(0x2A53) , "RSC Measurement" },
              { new Uuid16(0x2A54) , "RSC Feature" },
              { new Uuid16(0x2A5D) , "Sensor Location" },
              { new Uuid16(0x1824) , "Transport Discovery" },
              { new Uuid16(0x2ABC) , "TDS Control Point" },
              { new Uuid16(0x1804) , "Tx Power" },
              { new Uuid16(0x2A07) , "Tx Power Level" },
              { new Uuid16(0x181C) , "User Data" },
              { new Uuid16(0x181D) , "Weight Scale" },
              { new Uuid16(0xFEFE) , "GN CyveZo Service" },
              { new Uuid16(0xFEFF) , "GN Obrolin Service" }
             #endregion
        };
#endregion


        static GattConsts()
        {
            NameToGattUuid = GattUuidToName.ToDictionary(kv => kv.Value, kv => kv.Key, StringComparer.OrdinalIgnoreCase);
        }

        public static bool IsKnownGattUuid(Uuid uuid)
        {
            if (uuid == null) throw new ArgumentNullException(nameof(uuid));
            return GattUuidToName.ContainsKey(uuid);
        }

        public static string GetNameFromUuid(Uuid uuid)
        {
            if (uuid == null) throw new ArgumentNullException(nameof(uuid));
            GattUuidToName.TryGetValue(uuid, out var name);
            return name ?? uuid.ToString();
        }

        /// <summary>
        /// Returns the name of the uuid (if known) other wise returns <c>null</c>.
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns>The name for the specified uuid otherwise <c>null</c></returns>
        public static string TryGetNameFromUuid(Uuid uuid)
        {
            if (uuid == null) throw new ArgumentNullException(nameof(uuid));
            GattUuidToName.TryGetValue(uuid, out var name);
            return name;
        }

        /// <summary>
        /// Returns the uuid associated with the given well known name, or <c>Null</c> if no such name exists.
        /// </summary>
        /// <param name="name"></param>
        /// <returns>An matching Uuid or <c>Null</c></returns>
        public static Uuid GetUuidFromName(string name)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            NameToGattUuid.TryGetValue(name, out var uuid);
            return uuid;
        }

        /// <summary>
        /// Get a copy of the dictionary of well known Gatt Uuids.
        /// </summary>
        /// <returns></returns>
        public static IDictionary<string, Uuid> GetKnownUuids() => new Dictionary<string, Uuid>(NameToGattUuid);

        [GeneratedCode("Disable CA for entire class.", "This is to avoid CA2104 on all our public BUT immutable fields")]
        public static class Uuids
        {
#pragma warning disable CA2104 // READONLY arrays thank you very much
            #region GENERAL RECORDS
#region General
            public static readonly Uuid16 GenericAccessProfileUuid =                new Uuid16((ushort)0x1800); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 GenericAttributeProfileUuid =             new Uuid16((ushort)0x1801); // CA2104 Do not declare read only mutable reference types
#endregion
            #region Access
            public static readonly Uuid16 PrimaryServiceUuid =                      new Uuid16((ushort)0x2800); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 SecondaryServiceUuid =                    new Uuid16((ushort)0x2801); // CA2104 Do not declare read only mutable reference types
            #endregion
            #region Attribute
            public static readonly Uuid16 IncludeServiceUuid =                      new Uuid16((ushort)0x2802); // CA2104 Do not declare read only mutable reference types
            #endregion
            #region Characteristic
            public static readonly Uuid16 CharacteristicUuid =                      new Uuid16((ushort)0x2803); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 CharacteristicExtendedPropertiesUuid =    new Uuid16((ushort)0x2900); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 CharacteristicUserDescriptionUuid =       new Uuid16((ushort)0x2901); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 CccdUuid =                                new Uuid16((ushort)0x2902); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 ServerCharacteristicConfigurationUuid =   new Uuid16((ushort)0x2903); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 CharacteristicFormatUuid =                new Uuid16((ushort)0x2904); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 CharacteristicAggregateFormatUuid =       new Uuid16((ushort)0x2905); // CA2104 Do not declare read only mutable reference types
#endregion
            #region GAP
            public static readonly Uuid16 DeviceNameUuid =                          new Uuid16((ushort)0x2A00); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 AppearanceUuid =                          new Uuid16((ushort)0x2A01); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 PeripheralPrivacyFlagUuid =               new Uuid16((ushort)0x2A02); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 ReconnectionAddressUuid =                 new Uuid16((ushort)0x2A03); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 PeripheralPreferredConnectionParametersUuid = new Uuid16((ushort)0x2A04); // CA2104 Do not declare read only mutable reference types
#endregion
            #region GATT
            public static readonly Uuid16 ServiceChangedUuid =                      new Uuid16((ushort)0x2A05); // CA2104 Do not declare read only mutable reference types
#endregion
            #region Device Information Service
            public static readonly Uuid16 DevInfoServiceUuid =                      new Uuid16((ushort)0x180A); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 DevInfoModelNumberUuid =                  new Uuid16((ushort)0x2A24); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 DevInfoSerialNumberUuid =                 new Uuid16((ushort)0x2A25); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 DevInfoManufacturerNameUuid =             new Uuid16((ushort)0x2A29); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 FirmwareRevisionStringUuid =              new Uuid16((ushort)0x2A26); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 HardwareRevisionStringUuid =              new Uuid16((ushort)0x2A27); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 SoftwareRevisionStringUuid =              new Uuid16((ushort)0x2A28); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 DevInfoSystemIdUuid =                     new Uuid16((ushort)0x2A23); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 DevInfoRegulatoryCertificationListUuid =  new Uuid16((ushort)0x2A2A); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 PnPIdUuid =                               new Uuid16((ushort)0x2A50); // CA2104 Do not declare read only mutable reference types
#endregion
            #region Time Service
            public static readonly Uuid16 CurrentTimeServiceUuid =                  new Uuid16((ushort)0x1805); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 LocalTimeInfoUuid =                       new Uuid16((ushort)0x2A0F); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 CurrentTimeUuid =                         new Uuid16((ushort)0x2A2B); // CA2104 Do not declare read only mutable reference types
#endregion
            #region Scan
            public static readonly Uuid16 ScanParametersServiceUuid =               new Uuid16((ushort)0x1813); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 ScanRefreshUuid =                         new Uuid16((ushort)0x2A31); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 ScanIntervalWindowUuid =                  new Uuid16((ushort)0x2A4F); // CA2104 Do not declare read only mutable reference types
#endregion
            #region Bond Management
            public static readonly Uuid16 BondManagementServiceUuid =               new Uuid16((ushort)0x181E); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 BondManagementControlPointUuid =          new Uuid16((ushort)0x2AA4); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 BondManagementFeaturesUuid =              new Uuid16((ushort)0x2AA5); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 CentralAddressResolutionUuid =            new Uuid16((ushort)0x2AA6); // CA2104 Do not declare read only mutable reference types
#endregion
            #region Battery
            public static readonly Uuid16 BatteryServiceUuid =                      new Uuid16((ushort)0x180F); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 BatteryLevelUuid =                        new Uuid16((ushort)0x2A19); // CA2104 Do not declare read only mutable reference types
#endregion
            #region Alert Notification
            public static readonly Uuid16 ImmediateAlertServiceUuid =               new Uuid16((ushort)0x1802); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 AlertLevelUuid =                          new Uuid16((ushort)0x2A06); // CA2104 Do not declare read only mutable reference types
#endregion
            #region Health Thermometer
            public static readonly Uuid16 HealthThermometerServiceUuid =            new Uuid16((ushort)0x1809); // CA2104 Do not declare read only mutable reference types
            public static readonly Uuid16 TemperatureMeasurementUuid =              new Uuid16((ushort)0x2A1C); // CA2104 Do not declare read only mutable reference types
#endregion
            #region Heart Rate Service
            /// <summary>
            /// UUID for Heart Rate Service
            /// </summary>            
            public static readonly Uuid16 HeartRateUuid =                           new Uuid16((ushort)0x180D); // CA2104 Do not declare read only mutable reference types
            /// <summary>
            /// UUID for Heart Rate Measurement
            /// </summary>       
            public static readonly Uuid16 HeartRateMeasurement =                    new Uuid16((ushort)0x2A37); // CA2104 Do not declare read only mutable reference types
            /// <summary>
            /// UUID for Body Sensor Location
            /// </summary>
            public static readonly Uuid16 HeartRateBodySensorLocation =             new Uuid16((ushort)0x2A38); // CA2104 Do not declare read only mutable reference types
            /// <summary>
            /// UUID for Control Point control
            /// </summary>            
            public static readonly Uuid16 HeartRateControlPointUuid =               new Uuid16((ushort)0x2A39); // CA2104 Do not declare read only mutable reference types
            /// <summary>
            /// UUID for Max Heart Rate
            /// </summary>
            public static readonly Uuid16 HeartRateMax =                            new Uuid16((ushort)0x2A8D); // CA2104 Do not declare read only mutable reference types

            #endregion
            #region ASHA
                #region ASHA Services
                public static readonly Uuid16 AshaServiceUuid =                         new Uuid16((ushort)0xFDF0); // CA2104 Do not declare read only mutable reference types
                public static readonly Uuid AshaReadOnlyPropertiesUuid =                new Uuid128("6333651E-C481-4A3E-9169-7C902AAD37BB"); // CA2104 Do not declare read only mutable reference types
                public static readonly Uuid AshaAudioControlPointUuid =                 new Uuid128("F0D4DE7E-4A88-476C-9D9F-1937B0996CC0"); // CA2104 Do not declare read only mutable reference types
                public static readonly Uuid AshaAudioStatusUuid =                       new Uuid128("38663F1A-E711-4CAC-B641-326B56404837"); // CA2104 Do not declare read only mutable reference types
                public static readonly Uuid AshaVolumeUuid =                            new Uuid128("00E4CA9E-AB14-41E4-8823-F9E70C7E91DF"); // CA2104 Do not declare read only mutable reference types
                public static readonly Uuid AshaLePsmUuid =                             new Uuid128("2D410339-82B6-42AA-B34E-E2E01DF8CC1A"); // CA2104 Do not declare read only mutable reference types
                #endregion
            #endregion
            #endregion
#pragma warning restore CA2104 // READONLY arrays thank you very much
        }


    }

}
