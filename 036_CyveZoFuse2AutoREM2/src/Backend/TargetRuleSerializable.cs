/*
 * XML-serializable snapshot of a target curve, stored under the root element TargetCurve. An
 * extension method builds it from a TargetCurve's conditions and points.
 */
using Privevex.IMC2.DataDefinitions;
using System.Collections.Generic;
using System.Xml.Serialization;
using System;

namespace CyveZo.Fuse2.AutoREM2.Backend
{
    [Serializable]
    [XmlRoot("TargetCurve")]
    public struct TargetRuleSerializable
    {
        public TargetConditions TargetConditions;
        public List<TargetPoint> TargetPoints;
    }

    public static class TargetRuleSerializableExtention
    {
        public static TargetRuleSerializable ToTargetRuleSerializable(this TargetCurve targetCurve)
        {
            return new TargetRuleSerializable()
            {
                TargetConditions = targetCurve.TargetConditions,
                TargetPoints = new List<TargetPoint>(targetCurve.TargetPoints)
            };
        }
    }
}
