/*
 * Adds a nullable bool answer, so yes, no and unanswered stay three distinct states beside the
 * selection flag.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public class YesNoAnswerModel : AnswerModel, IAnswerModel
    {
        public bool? SelectedValue { get; set; }

        public YesNoAnswerModel()
        {
        }

        public YesNoAnswerModel(bool? selectedValue, bool isSelectedAnswer)
            : base(isSelectedAnswer)
        {
            this.SelectedValue = selectedValue;
        }
    }
}
