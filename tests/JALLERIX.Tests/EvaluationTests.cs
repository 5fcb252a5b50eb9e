using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using CyveZo.Fuse3.Evaluation;
using Xunit;

namespace JALLERIX.Tests
{
    public class EvaluationTests
    {
        [Fact]
        public async Task TrialRecordIsSavedEncryptedAndReadBackForItsBrandAndVersion()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            var password = Encoding.UTF8.GetBytes("password");
            var salt = Encoding.UTF8.GetBytes("salt-of-the-test");
            try
            {
                var service = new EvaluationService();
                var item = await service.LoadEvaluationModel(path, password, salt, "Brand", "1.0");
                item.UpdateLaunchCount(2);
                item.UpdateUseTime(TimeSpan.FromHours(1));
                await service.SaveEvaluationModel(path, password, salt);
                Assert.DoesNotContain("Brand", File.ReadAllText(path));

                var loaded = await new EvaluationService().LoadEvaluationModel(path, password, salt, "brand", "1.0");
                Assert.Equal("2", loaded.LaunchCount);
                Assert.False(loaded.CheckIfExpiredByTimeSpan(TimeSpan.FromDays(120)));
                Assert.True(loaded.CheckIfExpiredByTimeSpan(TimeSpan.FromMinutes(30)));

                // Another version starts its own trial.
                var other = await new EvaluationService().LoadEvaluationModel(path, password, salt, "Brand", "2.0");
                Assert.Equal("0", other.LaunchCount);
            }
            finally
            {
                if (File.Exists(path))
                {
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                }
            }
        }
    }
}
