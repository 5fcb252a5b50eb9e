using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainServices.FeatureServicesImpl;
using Xunit;

namespace Fuse.Tests
{
    public class DomainServicesTests
    {
        [Fact]
        public void DisablingAProgramLevelFeatureDisablesItInEveryProgramAndKeepsItVisible()
        {
            var first = ProgramCouplerTests.EnvironmentOf("Basic");
            var second = ProgramCouplerTests.EnvironmentOf("Music");
            first.Features["Beeps"] = new Feature { ID = "Beeps" };
            second.Features["Beeps"] = new Feature { ID = "Beeps" };
            var product = ProgramCouplerTests.ProductOf(ProgramCouplerTests.SlotsOf(first, second));
            var session = TalrelioTests.FakeSession.With(new() { ["GetActiveProduct"] = a => (EarSide)a[0] == EarSide.LEFT_EAR ? product : null });

            new ProgramLevelFeatureService(session).SetFeatureIsEnabled("Beeps", EarSide.LEFT_EAR, false);

            foreach (var environment in new[] { first, second })
            {
                Assert.False(environment.Features["Beeps"].Enabled);
                Assert.True(environment.Features["Beeps"].IsVisible);
            }
        }
    }
}
