/*
 * Numeric answer. The parameterless constructor leaves the value null and the flag false. The
 * other constructor sets both, passing the flag to the base class.
 */
using System;
using CyveZo.XPlatform.PatientDataSerializable.Questionnaire.Interfaces;

namespace CyveZo.XPlatform.PatientDataSerializable.Questionnaire
{
    [Serializable]
    public class NumericAnswerModelSerializable : AnswerModelSerializable, INumericAnswerModelSerializable
    {
        public float? NumericValue { get; set; }

        public NumericAnswerModelSerializable() { }

        public NumericAnswerModelSerializable(float? numericValue, bool isSelectedAnswer) : base(isSelectedAnswer)
        {
            NumericValue = numericValue;
        }
    }
}
