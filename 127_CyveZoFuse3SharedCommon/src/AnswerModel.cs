/*
 * Base answer type that holds only whether the answer was selected; each subclass adds its own
 * typed value.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public class AnswerModel : IAnswerModel
    {
        public bool IsSelectedAnswer { get; set; }

        public AnswerModel()
        {
        }

        public AnswerModel(bool isSelectedAnswer)
        {
            this.IsSelectedAnswer = isSelectedAnswer;
        }
    }
}
