/*
 * Two view names for the patient info menu region, each equal to its field name.
 */
namespace CyveZo.Fuse2.UICommon
{
    public static class MenuPatientInfoRegionNames
    {
        public const string PatientInfoPage = nameof(PatientInfoPage);
        public const string QuestionnaireView = nameof(QuestionnaireView);
    }
}
