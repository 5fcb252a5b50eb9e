/*
 * Adds a text fallback string to the base selection flag, member for member like
 * MultipleSelectionAnswerModel.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public class SingleSelectionAnswerModel : AnswerModel, IAnswerModel
    {
        public string TextualAnswerFallback { get; set; }

        public SingleSelectionAnswerModel()
        {
        }

        public SingleSelectionAnswerModel(string textualAnswerFallback, bool isSelectedAnswer)
            : base(isSelectedAnswer)
        {
            this.TextualAnswerFallback = textualAnswerFallback;
        }
    }
}
