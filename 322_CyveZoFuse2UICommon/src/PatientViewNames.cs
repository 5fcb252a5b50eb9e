/*
 * Holds one view name, "ProfileView", equal to its field name.
 */
namespace CyveZo.Fuse2.UICommon
{
    public static class PatientViewNames
    {
        public const string ProfileView = nameof(ProfileView);
    }
}
