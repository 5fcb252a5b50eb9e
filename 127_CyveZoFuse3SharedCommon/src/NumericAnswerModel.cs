/*
 * Adds a nullable float to the selection flag, so an answer can be selected and still carry no
 * number.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public class NumericAnswerModel : AnswerModel, IAnswerModel
    {
        public float? NumericValue { get; set; }

        public NumericAnswerModel()
        {
        }

        public NumericAnswerModel(float? numericValue, bool isSelectedAnswer)
            : base(isSelectedAnswer)
        {
            this.NumericValue = numericValue;
        }
    }
}
