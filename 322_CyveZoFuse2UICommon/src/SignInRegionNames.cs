/*
 * Names for the sign-in page, regions and views. SignInPage's value is "SignIn" and SignInRegion's
 * is "SignInContent". SignInPartnerPage and StoreView share their text with DialogNames, and
 * SignInDialogRegion and SignInSaveRegion share theirs with RegionNames.
 */
namespace CyveZo.Fuse2.UICommon
{
    public static class SignInRegionNames
    {
        public const string SignInPage = "SignIn";
        public const string SignInRegion = "SignInContent";
        public const string SignInView = nameof(SignInView);
        public const string SignInSelectView = nameof(SignInSelectView);
        public const string StoreView = nameof(StoreView);
        public const string SignInPartnerPage = nameof(SignInPartnerPage);
        public const string SignInDialogRegion = nameof(SignInDialogRegion);
        public const string SignInSaveRegion = nameof(SignInSaveRegion);
    }
}
