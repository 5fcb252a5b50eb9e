namespace DRANOZA.Patients.Interfaces.Data.Serialization.Product
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Root name FittingRule, but OtherData embeds this type under the element "FittingRule" while
    /// another property uses "FittingRules".
    /// </summary>
    [XmlRoot(ElementName = "FittingRule")]
    public class FittingRules
    {
        /// <summary>
        /// Gets or sets the fitting rule parameter.
        /// </summary>
        [XmlElement(ElementName = "FittingRuleParameter")]
        public List<FittingRuleParameterData> FittingRuleParameter { get; set; }
    }

    /// <summary>
    /// One name and value pair; both are kept as strings, so any conversion is done by the caller.
    /// </summary>
    [XmlRoot(ElementName = "FittingRuleParameter")]
    public class FittingRuleParameterData
    {
        /// <summary>
        /// Gets or sets the Name of the parameter.
        /// </summary>
        /// <value>The Name.</value>
        [XmlAttribute("ParamName")]
        public string ParamName { get; set; }

        /// <summary>
        /// Gets or sets the Value of the parameter.
        /// </summary>
        /// <value>The Value.</value>
        [XmlAttribute("ParamValue")]
        public string ParamValue { get; set; }

        public FittingRuleParameterData()
        {
        }

        public FittingRuleParameterData(string paramName, string paramValue)
        {
            ParamName = paramName;
            ParamValue = paramValue;
        }
    }
}
