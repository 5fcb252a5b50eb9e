/*
 * Reads calibration variables from an XML file and returns them as VariableInfo lists or as single
 * values. GetVariableInfos loads the file again on every call, so each single-value getter rescans
 * the whole file and sees its current contents.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.Xsl;
using System.IO;

using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Palpatine6.Calibration
{
    public class CalibrationConfigXML
    {
        /// <summary>
        /// Relative path, so it resolves against the process's current directory unless
        /// FilePathAndName replaces it.
        /// </summary>
        private string filePath = @".\CalibrationConfig.xml";
        public CalibrationConfigXML()
        { }

        public String FilePathAndName
        {
            get{return filePath;}
            set{filePath = value;}
        }
        /// <summary>
        /// Matches every element with the given tag name at any depth. For example, an element
        /// dspvariable with name x, type t and text 1,2,3 yields Name x, Type t and Values "1",
        /// "2", "3".
        /// </summary>
        public ArrayList GetVariableInfos(string variableType)
        {
            XmlDocument doc = new XmlDocument();
            ArrayList variableInfos = new ArrayList();
            if (!File.Exists(filePath)) { return variableInfos; }
            // Any failure, such as malformed XML or a missing name or type attribute, is
            // swallowed, and the entries read before it are returned.
            try
            {
                doc.Load(filePath);
                XmlNodeList varNodes = doc.GetElementsByTagName(variableType);

                for (int index = 0; index < varNodes.Count; index++)
                {
                    VariableInfo agentMeasurementVariable = new VariableInfo();

                    XmlNode varNode = varNodes.Item(index);

                    agentMeasurementVariable.Name = varNode.Attributes["name"].Value;
                    agentMeasurementVariable.Type = varNode.Attributes["type"].Value;
                    agentMeasurementVariable.Values = varNode.ChildNodes[0].Value.Split(',');

                    variableInfos.Add(agentMeasurementVariable);
                }
                return variableInfos;
            }
            catch
            { return variableInfos; }
        }
        public int GetVariableInt(string variableType, string variableName)
        {
            foreach (VariableInfo varInfo in GetVariableInfos(variableType))
            {
                if (varInfo.Name == variableName)
                {
                    // Uses only the first value of the first matching entry; Convert.ToInt16
                    // throws for non-numeric text or for values outside -32768 to 32767.
                    return Convert.ToInt16(varInfo.Values[0]);
                }
            }
            // Also reached when the file is missing, since the list is then empty.
            throw new DirectionalityCalibrationException("Can not get value for varialbe " + variableName);
        }
        public string GetVariableStr(string variableType, string variableName)
        {
            foreach (VariableInfo varInfo in GetVariableInfos(variableType))
            {
                if (varInfo.Name == variableName)
                {
                    return varInfo.Values[0];
                }
            }
            throw new DirectionalityCalibrationException("Can not get value for varialbe " + variableName);
        }

    }
}
