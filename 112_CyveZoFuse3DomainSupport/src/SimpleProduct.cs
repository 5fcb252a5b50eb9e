using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Curves;
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Xml.Serialization;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Class Product.
    /// Implements the <see cref="BaseEntity" />
    /// Implements the <see cref="ISimpleProduct" />
    /// </summary>
    /// <seealso cref="BaseEntity" />
    /// <seealso cref="ISimpleProduct" />
    [Serializable]
    public class SimpleProduct : BaseEntity, ISimpleProduct, IFilters
    {
        /// <summary>
        /// Gets or sets the name of the model.
        /// </summary>
        /// <value>The name of the model.</value>
        [XmlAttribute(AttributeName = "Name")]
        public string ModelName { get; set; }

        /// <summary>
        /// Gets or sets the product identifier.
        /// </summary>
        /// <value>The product identifier.</value>
        [XmlAttribute(AttributeName = "ID")]
        public string ProductID { get; set; }

        /// <summary>
        /// Gets or sets the maximum program count.
        /// </summary>
        /// <value>The maximum program count.</value>
        [XmlAttribute(AttributeName = "MaxProgramNumber")]
        public short MaxProgramCount { get; set; }

        /// <summary>
        /// Gets or sets the display mode.
        /// </summary>
        /// <value>The display mode.</value>
        [XmlAttribute(AttributeName = "DisplayMode")]
        public ProductSelectionDisplayMode DisplayMode { get; set; }

        /// <summary>
        /// Gets or sets the customer code.
        /// </summary>
        /// <value>The customer code.</value>
        [XmlAttribute(AttributeName = "CustomerCode")]
        public int CustomerCode { get; set; }

        /// <summary>
        /// Gets or sets the hi classification.
        /// </summary>
        /// <value>The hi classification.</value>
        [XmlAttribute(AttributeName = "HIClassification")]
        public HIClassification HIClassification { get; set; }

        /// <summary>
        /// Gets or sets the name of the family.
        /// </summary>
        /// <value>The name of the family.</value>
        [XmlIgnore]
        public string FamilyName { get; set; }

        /// <summary>
        /// Gets or sets the name of the family.
        /// </summary>
        /// <value>The name of the family group.</value>
        [XmlIgnore]
        public string FamilyGroup { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is private label.
        /// </summary>
        /// <value><c>true</c> if this instance is private label; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public bool IsPrivateLabel { get; set; }

        /// <summary>
        /// Gets or sets the lPP.
        /// </summary>
        /// <value>The lPP.</value>
        [XmlIgnore]
        public BigInteger lPP { get; set; }

        /// <summary>
        /// Gets or sets the lFF.
        /// </summary>
        /// <value>The lFF.</value>
        [XmlIgnore]
        public BigInteger lFF { get; set; }

        /// <summary>
        /// Gets or sets the lEV.
        /// </summary>
        /// <value>The lEV.</value>
        [XmlIgnore]
        public long lEV { get; set; }

        /// <summary>
        /// Gets or sets the lBR.
        /// </summary>
        /// <value>The lBR.</value>
        [XmlIgnore]
        public BigInteger lBR { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is legacy.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is legacy; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public bool IsLegacy
        {
            // Not read from the product XML, so it stays false until code outside the deserializer
            // sets it.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the device power levels.
        /// </summary>
        /// <value>The device power levels.</value>
        [XmlIgnore]
        public List<DeviceCalibration> DevicePowerLevels
        {
            // Ignored by the XML serializer, so it remains null after loading until assigned
            // elsewhere.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the marketing features.
        /// </summary>
        /// <value>The marketing features.</value>
        [XmlIgnore]
        public List<MarketingFeature> MarketingFeatures
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleProduct"/> class.
        /// </summary>
        public SimpleProduct()
        {
            // Customer code starts at zero when the XML gives no CustomerCode attribute.
            this.CustomerCode = 0;
        }
    }
}
