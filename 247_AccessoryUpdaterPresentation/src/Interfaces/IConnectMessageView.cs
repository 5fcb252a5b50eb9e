/*
 * Contract for a connect message window that can be shown, shown modally or hidden.
 */
namespace AccessoryUpdater.Presentation.Interfaces
{
    public interface IConnectMessageView
    {
        bool IsVisible { get; }

        void Hide();
        bool? ShowDialog();
        void Show();
    }
}
