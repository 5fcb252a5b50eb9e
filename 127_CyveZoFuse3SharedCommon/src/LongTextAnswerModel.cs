/*
 * Answer type that carries free text alongside the selection flag, which the base constructor
 * sets.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public class LongTextAnswerModel : AnswerModel, IAnswerModel
    {
        public string LongTextValue { get; set; }

        public LongTextAnswerModel()
        {
        }

        public LongTextAnswerModel(string longText, bool isSelectedAnswer)
            : base(isSelectedAnswer)
        {
            this.LongTextValue = longText;
        }
    }
}
