/*
 * Answer formats and question selection modes for service-request questionnaires. Both enums start
 * at 1, so a default zero matches no named member.
 */
namespace CyveZo.XPlatform.CloudCommonData
{
    #region enum RSRQuestionnaireQuestionAnswerType

    public enum RSRQuestionnaireQuestionAnswerType
    {
        YesNo = 1,
        Numeric,
        Text,
        LongText
    }
    #endregion

    #region enum RSRQuestionnaireQuestionType

    public enum RSRQuestionnaireQuestionType
    {
        MultipleChoice = 1,
        AllThatApply
    }
    #endregion
}
