using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CyveZo.Fuse2.MessageService;
using CyveZo.Fuse2.MessageService.Interfaces;
using CyveZo.Fuse2.MessageService.Models;
using CyveZo.Fuse2.MessageService.Support;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Helpers;
using CyveZo.Fuse2.FSNotify.Events;
using CyveZo.Fuse2.FSNotify.Support;
using CyveZo.Fuse2.FSNotify.ViewModels;
using Prism.Events;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;
using MessageType = CyveZo.Fuse2.MessageService.Support.MessageType;

namespace JALLERIX.Tests
{
    public class FSNotifyTests
    {
        [Fact]
        public void ABrandsMarketPreferenceIsReadWithItsType()
        {
            var brandDir = Directory.CreateTempSubdirectory().FullName;
            var marketDir = Path.Combine(brandDir, @"Data\Market");
            Directory.CreateDirectory(marketDir);
            File.WriteAllText(Path.Combine(marketDir, "market.pref"),
                "<Prefs><Pref ID=\"WhatsNewUrl\" Type=\"String\" DefaultValue=\"http://127.0.0.1/news\" />" +
                "<Pref ID=\"Enabled\" Type=\"Boolean\" DefaultValue=\"true\" />" +
                "<Pref ID=\"Delay\" Type=\"Int\" DefaultValue=\"15\" /></Prefs>");
            var brand = new Brand { BrandPath = Path.Combine(brandDir, "JALLERIX.exe") };

            Assert.Equal("http://127.0.0.1/news", PreferenceReader.GetBrandMarketPreferenceValue(brand, "WhatsNewUrl", null));
            Assert.Equal(true, PreferenceReader.GetBrandMarketPreferenceValue(brand, "Enabled", null));
            Assert.Equal(15, PreferenceReader.GetBrandMarketPreferenceValue(brand, "Delay", null));
            Assert.Null(PreferenceReader.GetBrandMarketPreferenceValue(brand, "Unknown", null));
            Assert.Null(PreferenceReader.GetBrandMarketPreferenceValue(new Brand { BrandPath = Path.Combine(brandDir, "none", "x.exe") }, "Delay", null));
        }

        private sealed class Loader : IMessageLoader
        {
            public IEnumerable<Message> LoadedMessages { get; set; }

            public Task<CloudStatus> LoadMessagesAsync(bool timeToPollforWebUpdates, List<WebUpdateInfo> brandWebUpdates) => Task.FromResult(default(CloudStatus));
        }

        [Fact]
        public async Task TheNotifiersMessagesAreHiddenOnlyWhereTheCloudTakesTheChange()
        {
            var now = DateTimeOffset.Now;
            Message Rsr(string id, int minutesAgo) => new() { MessageId = id, MessageDate = now.AddMinutes(-minutesAgo), NotificationType = MessageType.RSRNotification, CurrentMessageState = MessageVisualState.New, PatientFirstName = "Ann", PatientLastName = "Lee", JALLERIXPatientId = "7" };
            var loader = new Loader { LoadedMessages = new[] { Rsr("a", 30), Rsr("b", 10), new Message { MessageId = "fw", MessageDate = now, NotificationType = MessageType.FirmwareUpdate, CurrentMessageState = MessageVisualState.Read } } };
            // The cloud refuses the change of "b" (no consent: its error key 2).
            var rsr = Fake.Of<IRemoteServiceRequestServices>(new()
            {
                ["UpdateRemoteServiceRequestStatus"] = args => Task.FromResult(Tuple.Create(true, true, ((RemoteServiceRequestDataModel)args[0]).RSRID == "b"
                    ? new ServiceException(HttpStatusCode.Forbidden, "consent", new Dictionary<string, string> { ["2"] = "no consent" }) : null))
            });
            var updater = new MessageUpdater(Fake.Of<ICloudServices>(new() { ["get_RemoteServiceRequestServices"] = _ => rsr }), null);
            updater.RSRNotHiddenList.Add(new RemoteServiceRequestDataModel { RSRID = "a", RSRVisibilityStatus = RSRVisibilityStatus.New });
            updater.RSRNotHiddenList.Add(new RemoteServiceRequestDataModel { RSRID = "b", RSRVisibilityStatus = RSRVisibilityStatus.New });
            var manager = new MessageManager(loader, updater, null);
            var events = new List<MessageManagerEventArgs>();
            manager.MessageManagerEvent += (_, e) => events.Add(e);

            await manager.LoadMessages(false, new List<WebUpdateInfo>());
            Assert.Equal(new[] { "fw", "b", "a" }, manager.GetAllNotHiddenMessages().Select(m => m.MessageId));
            Assert.Equal(2, manager.GetNewMessageNumber());
            Assert.Equal("Lee", Assert.Single(manager.Patients).LastName);

            await manager.UpdateMessages(new() { new UpdateMessageLoad("a", MessageType.RSRNotification, "ToggleHide"), new UpdateMessageLoad("b", MessageType.RSRNotification, "ToggleHide") });
            Assert.Equal(new[] { "fw", "b" }, manager.GetAllNotHiddenMessages().Select(m => m.MessageId));
            Assert.Equal(new[] { "InitialLoadComplete", "MessagesUpdated" }, events.Select(e => e.Message));
            Assert.True(events[1].AnyUpdateErrors);
        }

        [Fact]
        public async Task APatientIsListedOnceOverRepeatedLoads()
        {
            var message = new Message { MessageId = "a", MessageDate = DateTimeOffset.Now, NotificationType = MessageType.RSRNotification, CurrentMessageState = MessageVisualState.New, PatientFirstName = "Ann", PatientLastName = "Lee", JALLERIXPatientId = "7" };
            var manager = new MessageManager(new Loader { LoadedMessages = new[] { message } }, null, null);

            await manager.LoadMessages(false, new List<WebUpdateInfo>());
            await manager.LoadMessages(false, new List<WebUpdateInfo>());

            Assert.Equal("Lee", Assert.Single(manager.Patients).LastName);
        }

        // An installed program of brand "SP" whose market turns remote fine tuning on.
        private static BrandsCollection InstalledBrand()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(dir, @"Data\Market"));
            File.WriteAllText(Path.Combine(dir, @"Data\Market", "market.pref"), "<Prefs><Pref ID=\"RemoteFineTune\" Type=\"Boolean\" DefaultValue=\"true\" /></Prefs>");
            File.WriteAllText(Path.Combine(dir, "JALLERIX.exe"), "");
            return new BrandsCollection { new Brand { BrandId = 1, Label = "SP", BrandPath = Path.Combine(dir, "JALLERIX.exe") } };
        }

        // PopupViewModel's constructor builds WPF's collection view and poll timer, which don't run
        // here: the popup is made without it, holding the brands and event aggregator its entries read.
        private static PopupViewModel Popup(BrandsCollection brands, IEventAggregator events = null)
        {
            var popup = (PopupViewModel)RuntimeHelpers.GetUninitializedObject(typeof(PopupViewModel));
            GC.SuppressFinalize(popup);
            typeof(PopupViewModel).GetField("_Brands", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(popup, brands);
            typeof(PopupViewModel).GetProperty(nameof(PopupViewModel.EventAggregator)).SetValue(popup, events);
            return popup;
        }

        private static Message Rsr(string id) => new() { MessageId = id, MessageDate = DateTimeOffset.Now, NotificationType = MessageType.RSRNotification, CurrentMessageState = MessageVisualState.New, BrandLabel = "SP", BrandId = 1 };

        [Fact]
        public async Task ACloudMessageIsRaisedAsAnEntryWhoseReadMarkReachesTheCloud()
        {
            var cloudModel = new RemoteServiceRequestDataModel { RSRID = "a", RSRVisibilityStatus = RSRVisibilityStatus.New };
            var rsr = Fake.Of<IRemoteServiceRequestServices>(new() { ["UpdateRemoteServiceRequestStatus"] = _ => Task.FromResult(Tuple.Create(true, true, (ServiceException)null)) });
            var updater = new MessageUpdater(Fake.Of<ICloudServices>(new() { ["get_RemoteServiceRequestServices"] = _ => rsr }), null);
            updater.RSRNotHiddenList.Add(cloudModel);
            var manager = new MessageManager(new Loader { LoadedMessages = new[] { Rsr("a") } }, updater, null);
            await manager.LoadMessages(false, new List<WebUpdateInfo>());
            var events = new EventAggregator();
            var popup = Popup(InstalledBrand(), events);
            UpdateMessageLoad asked = null;
            events.GetEvent<MessageUpdateStartedEvent>().Subscribe(p => asked = p);

            var entry = new MessageViewModel(popup, manager.GetPagedMessages(1).Single(), updater, null);
            Assert.Same(popup.AvailableBrands[0], entry.Brand);
            Assert.True(entry.LaunchJALLERIXCommand.CanExecute(null));
            entry.ChangeVisualStateCommand.Execute("ToggleRead");
            Assert.False(entry.ChangeVisualStateCommand.CanExecute("ToggleRead"));

            // The popup hands the entry's update to the message service (OnMessageUpdateStarted).
            await manager.UpdateMessages(new() { asked });
            Assert.Equal(0, manager.GetNewMessageNumber());
            Assert.Equal(RSRVisibilityStatus.Read, cloudModel.RSRVisibilityStatus);
        }

        [Fact]
        public void RemovingAMessageKeepsTheListOpenUntilTheChoiceThenForwardsIt()
        {
            var popup = Popup(InstalledBrand());
            var entry = new MessageViewModel(popup, Rsr("a"), null, null);
            var remove = new RemoveMessageViewModel(entry) { IsOpen = true };
            Assert.True(popup.StaysOpen);

            remove.ChangeVisualStateCommand.Execute("ToggleHide");
            Assert.True(entry.IsUpdating);
            Assert.False(remove.IsOpen);
            Assert.Null(popup.RFUpdateMessageViewModel);
            Assert.False(popup.StaysOpen);
        }

        [Fact]
        public void ClosingTheCloseWarningLeavesAnotherMessagesPopupOpen()
        {
            var popup = Popup(InstalledBrand());
            var first = new MessageViewModel(popup, Rsr("a"), null, null);
            var second = new MessageViewModel(popup, Rsr("b"), null, null);
            var warning = new WarnCloseViewModel(first) { IsOpen = true };
            new RemoveMessageViewModel(second) { IsOpen = true };

            warning.CloseCommand.Execute(null);
            Assert.Same(second, popup.RFUpdateMessageViewModel);
            Assert.True(popup.StaysOpen);
        }
    }
}
