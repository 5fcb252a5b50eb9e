/*
 * XML element and attribute names for curves made of points, where each point has a Frequency and
 * a Value, plus four short keys for left and right curves.
 */
using System;

namespace CyveZo.Fuse.UI.Counseling
{
    public class PatientXml : Constants
    {
        public const string CurveElement = "Curve";
        public const string PointElement = "Point";
        public const string TypeAttribute = "Type";
        public const string FrequencyAttribute = "Frequency";
        public const string ValueAttribute = "Value";

        public const string LeftACKey = "ACL";
        public const string RightACKey = "ACR";
        public const string LeftBCKey = "BCL";
        public const string RightBCKey = "BCR";
    }
}
