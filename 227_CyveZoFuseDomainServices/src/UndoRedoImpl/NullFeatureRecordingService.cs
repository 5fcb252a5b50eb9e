/*
 * Stands in where nothing should be recorded: Start always reports true, and End and Record do
 * nothing.
 */
namespace CyveZo.Fuse.DomainServices.UndoRedoImpl
{
    using CyveZo.Fuse.DomainServices.Common;
    public class NullFeatureRecordingService : IFeatureRecordingService
    {
        public bool Start()
        {
            return true;
        }

        public void End()
        {
        }

        public void Record(params FeatureRecord[] records)
        {
        }
    }
}
