using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DRANOZA.Web.CommonComponents;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Xunit;

namespace DRANOZA.Tests
{
    /// <summary>
    /// The web host's common components as AddWebComponents registers them.
    /// </summary>
    public class WebComponentsTests
    {
        /// <summary>
        /// The browser side of components.js: showModal answers that the modal is shown.
        /// </summary>
        private class ModalScript : IJSRuntime, IJSObjectReference
        {
            public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object[] args)
            {
                object result = identifier == JS.Import ? this : identifier == JsFunction.ShowModal;
                return ValueTask.FromResult(result is TValue value ? value : default);
            }

            public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object[] args)
                => InvokeAsync<TValue>(identifier, args);

            public ValueTask DisposeAsync() => ValueTask.CompletedTask;
        }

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
        public async Task MessageDialogClosedWithoutAButtonIsDismissed()
        {
            var dialog = new MessageDialog { Id = "generic-message-dialog", JSRuntime = new ModalScript() };

            var shown = dialog.Show();
            Assert.True(dialog.IsOpen);
            Assert.False(shown.IsCompleted);

            await dialog.Close();

            Assert.False(dialog.IsOpen);
            Assert.Equal(DialogResult.Dismissed, await shown.WaitAsync(TimeSpan.FromSeconds(5)));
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
            }, 300);

            debounced(new object[] { 1 });
            debounced(new object[] { 2 });
            // The first call's cancelled wait has ended by now; the third call must still cancel
            // the second.
            await Task.Delay(100);
            debounced(new object[] { 3 });

            await ran.Task.WaitAsync(TimeSpan.FromSeconds(5));
            await Task.Delay(600);
            Assert.Equal(new object[] { 3 }, calls);
        }
    }
}
