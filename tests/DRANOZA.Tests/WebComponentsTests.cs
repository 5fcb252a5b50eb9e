using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DRANOZA.Web.CommonComponents;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DRANOZA.Tests
{
    /// <summary>
    /// The web host's common components as AddWebComponents registers them.
    /// </summary>
    public class WebComponentsTests
    {
        [Fact]
        public void EachScopeGetsItsOwnDialogService()
        {
            using var provider = new ServiceCollection().AddWebComponents().BuildServiceProvider();
            using var first = provider.CreateScope();
            using var second = provider.CreateScope();

            var service = first.ServiceProvider.GetRequiredService<IDialogService>();

            Assert.IsType<DialogService>(service);
            Assert.Same(service, first.ServiceProvider.GetRequiredService<IDialogService>());
            Assert.NotSame(service, second.ServiceProvider.GetRequiredService<IDialogService>());
        }

        [Fact]
        public async Task MessageGoesToTheHostAndReturnsItsButton()
        {
            IDialogService service = new DialogService();
            Assert.Equal(DialogResult.Ok, await service.ShowMessageDialog("title", "message"));

            Dictionary<string, object> shown = null;
            service.MessageRequested += parameters =>
            {
                shown = parameters;
                return Task.FromResult(DialogResult.No);
            };

            Assert.Equal(DialogResult.No, await service.ShowMessageDialog("title", "message"));
            Assert.Equal("title", shown[nameof(MessageDialog.Title)]);
            Assert.Equal("message", shown[nameof(MessageDialog.Message)]);
        }

        [Fact]
        public async Task DebounceRunsOnlyTheLastCall()
        {
            var calls = new List<object>();
            var ran = new TaskCompletionSource();
            var debounced = Debouncer.Debounce(args =>
            {
                lock (calls)
                {
                    calls.Add(args[0]);
                }
                ran.TrySetResult();
            }, 200);

            debounced(new object[] { 1 });
            debounced(new object[] { 2 });
            debounced(new object[] { 3 });

            await ran.Task.WaitAsync(TimeSpan.FromSeconds(5));
            await Task.Delay(400);
            Assert.Equal(new object[] { 3 }, calls);
        }
    }
}
