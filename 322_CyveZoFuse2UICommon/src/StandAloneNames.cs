/*
 * Region and view names for stand-alone screens, each equal to its field name, such as "ListView".
 */
namespace CyveZo.Fuse2.UICommon
{
    public static class StandAloneNames
    {
        public const string StandAloneMainContent = nameof(StandAloneMainContent);
        public const string StandAloneProfileContent = nameof(StandAloneProfileContent);
        public const string StandAloneContent = nameof(StandAloneContent);
        public const string ListView = nameof(ListView);
    }
}
