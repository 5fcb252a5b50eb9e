using CyveZo.Fuse.Domain.Interfaces;

namespace CyveZo.Fuse.FrameWorkController
{
    /// <summary>
    /// Validates the connected instruments against the session; the controller hands out one per session.
    /// </summary>
    public interface IConnectionValidation
    {
    }

    public class ConnectionValidation : IConnectionValidation
    {
        private readonly ISession _Session;
        private readonly FrameWorkController _FrameWorkController;

        public ConnectionValidation(ISession session, FrameWorkController frameWorkController)
        {
            _Session = session;
            _FrameWorkController = frameWorkController;
        }
    }
}
