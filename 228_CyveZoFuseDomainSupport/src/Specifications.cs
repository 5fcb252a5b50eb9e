/*
 * Describes a product specification: localized name, measurement and unit, plus a raw value, a
 * spec type and three flags. Each shorter constructor passes on to the next longer one and fills
 * empty strings and false. All of them reach the full constructor, which takes the string service
 * from ConfigMan.Instance before calling Init. Even the parameterless constructor touches
 * ConfigMan.Instance. Init looks up each non-empty ID as a localized string and leaves the
 * matching property null when its ID is null or empty.
 */
using System;
using System.Collections.Generic;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Config;

namespace CyveZo.Fuse.DomainSupport
{
    public class Specifications : List<Specification>
    {
    }
    
    public class Specification
    {
        private readonly IStringServiceManager _StringServiceManager;

        public Specification (String nameID, String measID, String measUnitId, String specType, String value, Boolean isMaxMPO, bool isTestModeSpec, bool isWirelessSpec )
        {
            // Must be set before Init, because Init uses it to resolve the IDs.
            _StringServiceManager = ConfigMan.Instance.StrServiceManager;
            Init(nameID, measID, measUnitId, specType, value, isMaxMPO, isTestModeSpec, isWirelessSpec );
        }
        public Specification(String nameID, String measID, String measUnitId, String specType, String value, Boolean isMaxMPO, bool isTestModeSpec )
            : this( nameID, measID, measUnitId, specType, value, isMaxMPO, isTestModeSpec, false )
        {
        }
        public Specification(String nameID, String measID, String measUnitId, String specType, String value, Boolean isMaxMPO)
            : this(nameID, measID, measUnitId, specType, value, isMaxMPO, false)
        {
        }
        public Specification(String nameID, String measID, String measUnitId, String specType, String value)
            : this(nameID, measID, measUnitId, specType, value, false)
        {
        }
        public Specification(String nameID, String measID, String measUnitId)
            : this(nameID, measID, measUnitId, string.Empty, string.Empty)
        {
        }
        public Specification(String nameID, String measID)
            : this(nameID, measID, string.Empty)
        {
        }
        public Specification()
            : this(string.Empty, string.Empty)
        {
        }
        
        public ObjectName Name { get; set; }
        public ObjectName Measurement { get; set; }
        public ObjectName MeasurementUnit { get; set; }
        public string Value { get; set; }
        public string SpecType { get; set; }
        public bool IsMaxMPO { get; set; }
        public bool IsTestModeSpec { get; set; }
        public bool IsWirelessSpec { get; set; }

        /// <summary>
        /// Clears the three name properties first, so an empty or null ID leaves its property null.
        /// The other values are copied over unchanged.
        /// </summary>
        private void Init(String nameID, String measID, String measUnitId, String specType, String value, bool isMaxMpo, bool isTestModeSpec, bool isWirelessSpec )
        {
            Name = null;
            Measurement = null;
            MeasurementUnit = null;

            if (!string.IsNullOrEmpty(nameID))
            {
                // Each ID is looked up separately; for example, an empty measUnitId together with
                // a non-empty nameID yields a Name and a null MeasurementUnit.
                Name = _StringServiceManager.GetString(nameID);
            }
            if (!string.IsNullOrEmpty(measID))
            {
                Measurement = _StringServiceManager.GetString(measID);
            }
            if (!string.IsNullOrEmpty(measUnitId))
            {
                MeasurementUnit = _StringServiceManager.GetString(measUnitId);
            }
            SpecType = specType;
            Value = value;
            IsMaxMPO = isMaxMpo;
            IsTestModeSpec = isTestModeSpec;
            IsWirelessSpec = isWirelessSpec;
        }
    }

}
