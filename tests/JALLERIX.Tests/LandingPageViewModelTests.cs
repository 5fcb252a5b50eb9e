using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.AutomatedPreference.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using DRANOZA.Fitting.Preferences;
using Prism.Ioc;
using Prism.Unity;
using Xunit;

namespace JALLERIX.Tests
{
    [Collection(nameof(ContainerLocator))]
    public class LandingPageViewModelTests
    {
        /// <summary>
        /// Answers every call of an interface from a table of member names; a call with no answer
        /// that returns an interface gets another such object, anything else its default.
        /// </summary>
        public class Fake : DispatchProxy
        {
            public Dictionary<string, Func<object[], object>> Answers = new();

            public static T Of<T>(Dictionary<string, Func<object[], object>> answers = null)
            {
                var fake = DispatchProxy.Create<T, Fake>();
                (fake as Fake).Answers = answers ?? new();
                return fake;
            }

            protected override object Invoke(MethodInfo method, object[] args)
            {
                if (Answers.TryGetValue(method.Name, out var answer))
                    return answer(args);
                if (method.ReturnType.IsInterface)
                    return typeof(Fake).GetMethod(nameof(Of)).MakeGenericMethod(method.ReturnType).Invoke(null, new object[] { null });
                if (method.ReturnType == typeof(Task))
                    return Task.CompletedTask;
                return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
            }
        }

        private class PatientPage : LandingPageViewModel
        {
            public PatientPage(IConfigMan configMan, IPreferenceService preferences, IFittingAPISessionPropertiesHandler session = null, IFittingAPIHostHandler host = null)
                : base(null, new StringServiceManager(), null, session ?? Fake.Of<IFittingAPISessionPropertiesHandler>(), Fake.Of<IComponentFactory>(), configMan, host ?? Fake.Of<IFittingAPIHostHandler>(), preferences, null, null)
            {
            }

            public Task Land() => ShowSnackBarsIfNeeded("PatientPage");
        }

        [Fact]
        public async Task TheAutomatedPreferencesNoticeShowsOnceOnThePreferredFirstPage()
        {
            ContainerLocator.ResetContainer();
            ContainerLocator.SetContainerExtension(() => new UnityContainerExtension());
            var changed = true;
            var automated = Fake.Of<IAutomatedPreferenceService>(new()
            {
                ["GetIsPreferencesChanged"] = _ => changed,
                ["SetIsPreferencesChanged"] = args => { changed = (bool)args[0]; return Task.CompletedTask; },
            });
            var configMan = Fake.Of<IConfigMan>(new() { ["get_AutomatedPrefServiceManager"] = _ => automated });
            // With no host the session counts as an old one, so the fine-tune start page is the first page.
            var preferences = Fake.Of<IPreferenceService>(new() { ["GetValue"] = args => (string)args[0] == "StartScrn_FineTune" ? "Start" : "Fit" });
            var page = new PatientPage(configMan, preferences);

            await page.Land();
            Assert.NotNull(page.MaterialSnackbarItem.SnackbarItem);
            Assert.Equal(5000, page.SnackbarTimerMilliseconds);
            Assert.False(changed);

            await page.Land();
            Assert.Null(page.MaterialSnackbarItem.SnackbarItem);
        }

        [Fact]
        public async Task TheRECDNoticeOfANewFittingShowsOnlyOnce()
        {
            ContainerLocator.ResetContainer();
            ContainerLocator.SetContainerExtension(() => new UnityContainerExtension());
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>(new() { ["IsMeasuredRECDAvailable"] = _ => true });
            var host = Fake.Of<IFittingAPIHostHandler>(new() { ["get_HasFittingData"] = _ => Task.FromResult(false) });
            var page = new PatientPage(null, Fake.Of<IPreferenceService>(), session, host);

            await page.Land();
            Assert.NotNull(page.MaterialSnackbarItem.SnackbarItem);
            Assert.Equal(20000, page.SnackbarTimerMilliseconds);

            await page.Land();
            Assert.Null(page.MaterialSnackbarItem.SnackbarItem);
        }
    }
}
