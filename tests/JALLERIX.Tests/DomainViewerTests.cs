using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse.UI.CustomViews.DomainViewer;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using Prism.Ioc;
using Unity;
using Xunit;

namespace JALLERIX.Tests
{
    [Collection(nameof(ContainerLocator))]
    public class DomainViewerTests
    {
        [Fact]
        public async Task TheDomainViewerBuildsTheTreeOfTheStartedProgramsSession()
        {
            // 004's DomainWindow takes the session from the framework the start registered and builds its nodes with
            // TreeStructureHelper (the window itself is WPF, so it is followed through the code).
            var (container, _) = await StateMachineTests.StartPlay();
            var session = container.Resolve<IFittingFrameWorkAPI>().SessionProperties;

            var nodes = TreeStructureHelper.GetChildObjects(session, session.GetType(), true);

            // One node a public property, by name; a value shows after its name, a product not fitted yet stays empty.
            var names = nodes.Select(n => n.Name).ToList();
            Assert.Equal(names.OrderBy(n => n), names);
            Assert.Contains(nodes, n => n.Header == "IsBinaural : False");
            Assert.Contains(nodes, n => n.Name == "LeftActiveProduct" && n.CurrentObject == null && n.Header == string.Empty);
        }
    }
}
