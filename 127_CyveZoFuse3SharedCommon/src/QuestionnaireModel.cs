/*
 * One question title id together with its collection of answer models.
 */
using System.Collections.Generic;

namespace CyveZo.Fuse3.Shared.Common
{
    public class QuestionnaireModel : IQuestionnaireModel
    {
        public ICollection<IAnswerModel> QuestionAnswerList { get; set; }

        public string QuestionTitleId { get; set; }
    }
}
