/*
 * Adds a text fallback string to the base selection flag. It has the same members as
 * SingleSelectionAnswerModel, but the two share no type except AnswerModel.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public class MultipleSelectionAnswerModel : AnswerModel, IAnswerModel
    {
        public string TextualAnswerFallback { get; set; }

        public MultipleSelectionAnswerModel()
        {
        }

        public MultipleSelectionAnswerModel(string textualAnswerFallback, bool isSelectedAnswer)
            : base(isSelectedAnswer)
        {
            this.TextualAnswerFallback = textualAnswerFallback;
        }
    }
}
