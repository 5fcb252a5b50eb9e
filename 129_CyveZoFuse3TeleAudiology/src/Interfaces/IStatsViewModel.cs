/*
 * Shows publisher and subscriber statistics as text, with settable run templates for headers and
 * rows. It takes a JS wrapper view model and has methods to start, stop and toggle the statistics.
 */
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse3.TeleAudiology.Interfaces
{
    public interface IStatsViewModel : IBaseViewModel, ILazyInitializable, IDisposable
    {
        ITextViewModel PublisherStats { get; }
        ITextViewModel SubscriberStats { get; }

        IRunViewModel HeaderRunTemplate { get; set; }
        IRunViewModel RunTemplate { get; set; }

        void InitializeWrapper(IOpenTokJSWrapperViewModel openTokJSWrapperViewModel);

        void ToggleStats();
        void StartStats();
        void StopStats();
    }
}
