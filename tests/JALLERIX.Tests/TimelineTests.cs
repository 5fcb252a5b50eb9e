using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.Patient.Support;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using Xunit;

namespace JALLERIX.Tests
{
    public class TimelineTests
    {
        private static RemoteFineTuningViewModel Item(RFTStatus status) =>
            new RemoteFineTuningViewModel(null, new RemoteFineTuningDataModel { RFTID = "1", RFTStatus = status, Description = "notes" });

        [Fact]
        public void CloudFineTuningRecordsBecomeTimelineItemsByTheirStatus()
        {
            var saved = Item(RFTStatus.SavedInCloud);
            Assert.True(saved.IsReadyToSend);
            Assert.True(saved.IsOpenSession);
            Assert.Null(saved.Description);
            Assert.Equal(ROSStatus.Saved, saved.Status);

            var accepted = Item(RFTStatus.AcceptedAndAppliedByApp);
            Assert.False(accepted.IsOpenSession);
            Assert.Equal("notes", accepted.Description);
            Assert.Equal(ROSStatus.Accepted, accepted.Status);

            var deleted = Item(RFTStatus.DeletedByDispenser);
            Assert.True(deleted.IsClosedSession);
            Assert.False(deleted.IsOpenSession);
        }
    }
}
