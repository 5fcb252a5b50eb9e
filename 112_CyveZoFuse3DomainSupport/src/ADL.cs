/*
 * Keeps one ear's ADL record in a form that XmlSerializer can write as attributes. The serializer
 * skips the decoded Properties object and carries it through RawData instead, which converts it to
 * and from Base64 bytes using the current AlgoPackage. AlgoPackage must therefore be set before
 * RawData is read or assigned. TotalUseTime, IsDataValid and DaysSinceReset are recomputed from
 * Properties and ResetDate on every read.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.ADL;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using static CyveZo.XPlatform.ADL.ADLHelper;

namespace CyveZo.Fuse3.DomainSupport
{
    [Serializable]
    public class ADL : IADL
    {
        private double _TotalUseTime;

        [XmlAttribute("LastLoadDate")]
        public DateTime LastLoadDate { get; set; }

        [XmlAttribute("Mode")]
        public ADLMode Mode { get; set; }

        [XmlIgnore]
        public ADLPropertiesBase Properties { get; set; }

        [XmlAttribute("ResetDate")]
        public DateTime ResetDate { get; set; }

        [XmlIgnore]
        public List<IADLProgram> Programs { get; set; }

        [XmlAttribute("ResetMode")]
        public ADLResetMode ResetMode { get; set; }

        /// <summary>
        /// Reading returns an empty string when Properties is null or the encoder gives no bytes.
        /// Assigning null or an empty string installs a fresh ADLProperties. Any other value must
        /// be valid Base64, or Convert.FromBase64String throws.
        /// </summary>
        [XmlAttribute("RawData")]
        public string RawData
        {
            get
            {
                var result = string.Empty;
                if (this.Properties != null)
                {
                    var bytes = GetRawBytesFromADLProperties(this.Properties, AlgoPackage, true);
                    if (bytes != null)
                    {
                        result = Convert.ToBase64String(bytes);
                    }
                }
                return result;
            }

            set
            {
                if (value != null && value.Length > 0)
                {
                    var bytes = Convert.FromBase64String(value);
                    this.Properties = GetADLPropertiesFromRawBytes(bytes, AlgoPackage, true);
                }
                else
                {
                    this.Properties = new ADLProperties();
                }
            }
        }

        [XmlAttribute("Side")]
        public EarSide Side { get; set; }

        [XmlIgnore]
        public ADLSourceType SourceType { get; set; }

        [XmlIgnore]
        public AlgoPackage AlgoPackage { get; set; }

        [XmlIgnore]
        public int DaysSinceReset
        {
            get
            {
                var now = DateTime.Now;
                var timespan = now.Subtract(this.ResetDate);
                // Rounds half-days away from zero, so 2.5 days gives 3, and anything under half a
                // day rounds to 0 and is then reported as 1.
                var result = (int)Math.Round(timespan.TotalDays, 0, MidpointRounding.AwayFromZero);
                return result == 0 ? 1 : result;
            }
        }

        [XmlIgnore]
        public double TotalUseTime
        {
            get
            {
                // While Properties is present, the total is rebuilt on every read and overwrites
                // any value stored through the setter. Properties must then be an
                // AdlPropertiesBasic, or the cast throws.
                if (this.Properties != null)
                {
                    this._TotalUseTime = 0;
                    var basicProperties = (AdlPropertiesBasic)this.Properties;

                    // Per-preset times take precedence, so presets of 3, 4 and 5 give 12. The
                    // stored total is used only when the array is empty.
                    if (basicProperties.UseTimePerPreset.Length > 0)
                    {
                        for (var i = 0; i < basicProperties.UseTimePerPreset.Length; i++)
                        {
                            this._TotalUseTime += basicProperties.UseTimePerPreset[i];
                        }
                    }
                    else
                    {
                        this._TotalUseTime = basicProperties.TotalUseTime;
                    }
                }

                return this._TotalUseTime;
            }

            set => this._TotalUseTime = value;
        }

        [XmlIgnore]
        public bool IsDataValid => this.TotalUseTime >= 10;

        public ADL()
        {
            SourceType = ADLSourceType.AFU;
        }

        public ADL(EarSide side)
        {
            SourceType = ADLSourceType.AFU;
            Side = side;
            ResetDate = DateTime.Now;
        }

        public ADL(string rawData, EarSide side)
        {
            SourceType = ADLSourceType.AFU;
            this.Side = side;
            // RawData is decoded with whatever AlgoPackage holds at this point, which in this
            // constructor is still its default.
            this.RawData = rawData;
            this.ResetDate = DateTime.Now;
        }
    }
}
