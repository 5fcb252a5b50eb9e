using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.Tsg.Models
{
    /// <summary>
    /// Contract for linking the two ears and for copying the linkable feature values from one side
    /// to the other.
    /// </summary>
    public interface IFeatureSynchronizer
    {
        bool IsLinked { get; set; }
        bool IsLinkable { get; }
        bool CanSync { get; }
        bool IsSyncSupported { get; }
        bool CanSyncProgram(int? programIndex);
        void Sync(EarSide side);
        void SyncValue(EarSide side, string featureId);
    }
}
