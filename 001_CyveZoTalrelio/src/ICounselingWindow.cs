namespace CyveZo.Talrelio
{
    /// <summary>
    /// A counseling window: shown on a parent asset and one of its children, told when the media
    /// player can't play its videos.
    /// </summary>
    public interface ICounselingWindow
    {
        void Initialize(string ParentId, string ChildId);

        void SignalWmpPlayerVersionProblem();
    }
}
