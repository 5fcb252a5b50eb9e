/*
 * Each Duplicate member lies five values above its base, e.g. Journal 4, DuplicateJournal 9.
 */
namespace DRANOZA.Patients.Interfaces
{
    public enum DataType
    {
        LeftFitting,
        RightFitting,
        Questionaire,
        Other,
        Journal,
        DuplicateLeftFitting,
        DuplicateRightFitting,
        DuplicateQuestionaire,
        DuplicateOther,
        DuplicateJournal
    }
}
