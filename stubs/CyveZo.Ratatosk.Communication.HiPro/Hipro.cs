// Stand-in for the Ratatosk HiPro programmer device class: no HiPro programmer is attached
// here, so opening it fails the way an absent programmer does.
namespace CyveZo.Ratatosk.Communication
{
    public class Hipro : CommunicationDevice
    {
        public override int MaxReceiveBytes => 0;

        public override int MaxSendBytes => 0;

        public override Protocols CurrentProtocol => Protocols.None;

        public override void Open()
        {
            throw new CommunicationException("No HiPro programmer is attached.");
        }

        public override void Close()
        {
        }

        public override FittingNodeDiscoverer CreateDiscoverer()
        {
            throw new CommunicationException("No HiPro programmer is attached.");
        }
    }
}
