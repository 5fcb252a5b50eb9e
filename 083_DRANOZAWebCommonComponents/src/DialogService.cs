/*
 * Routes dialog requests to whatever subscribes to its events, typically a host component that
 * renders them. Callers name a dialog type, or give a title and message. The service forwards
 * these with a parameter dictionary and awaits the subscriber.
 */
namespace DRANOZA.Web.CommonComponents
{
    public class DialogService : IDialogService
    {
        public event Func<Type, Dictionary<string, object>, Task>? DialogRequested;

        public event Func<Dictionary<string, object>, Task<DialogResult>>? MessageRequested;

        public async Task ShowDialog<TDialog>(Dictionary<string, object>? dialogParameters = null) where TDialog : IDialog
        {
            // Subscribers always receive a dictionary, never null. With no subscriber, the call
            // completes without showing anything.
            dialogParameters ??= new Dictionary<string, object>();
            if (DialogRequested != null)
            {
                // Awaiting a multicast Func event awaits only the task returned by the last
                // subscriber.
                await DialogRequested(typeof(TDialog), dialogParameters);
            }
        }

        public Task<DialogResult> ShowMessageDialog(string title, string message)
        {
            // The keys are the MessageDialog property names, so the parameters bind to those
            // properties.
            return ShowMessageDialog(new Dictionary<string, object>()
            {
                { nameof(DRANOZA.Web.CommonComponents.MessageDialog.Title), title },
                { nameof(DRANOZA.Web.CommonComponents.MessageDialog.Message), message }
            });
        }

        public async Task<DialogResult> ShowMessageDialog(Dictionary<string, object> dialogParameters)
        {
            if (MessageRequested != null)
            {
                DialogResult result = await MessageRequested(dialogParameters);
                return result;
            }

            // With no subscriber, a message dialog resolves as Ok without being shown.
            return DialogResult.Ok;
        }
    }
}
