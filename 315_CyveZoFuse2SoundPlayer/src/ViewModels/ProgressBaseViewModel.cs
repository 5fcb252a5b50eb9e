using Prism.Events;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.SoundPlayer.ViewModels
{
    /// <summary>
    /// A progress bar over the player of its region context: the played share of the sound
    /// (FFTProgress, 0 to 1) and the width of the bar from SinusoidStart to it.
    /// </summary>
    public class ProgressBaseViewModel : BaseViewModel, IRegionContextAware<SoundPlayerViewModel>
    {
        protected IEventAggregator EventAggregator { get; }

        private SoundPlayerViewModel _RegionContext;
        public SoundPlayerViewModel RegionContext
        {
            get => _RegionContext;
            set
            {
                OnRegionContextChanging();
                SetProperty(ref _RegionContext, value);
                OnRegionContextChanged();
            }
        }

        private double _FFTProgress;
        public double FFTProgress
        {
            get => _FFTProgress;
            set => SetProperty(ref _FFTProgress, value);
        }

        private double _FFTProgressWidth;
        public double FFTProgressWidth
        {
            get => _FFTProgressWidth;
            set => SetProperty(ref _FFTProgressWidth, value);
        }

        private double _SinusoidStart;
        public double SinusoidStart
        {
            get => _SinusoidStart;
            set => SetProperty(ref _SinusoidStart, value);
        }

        public ProgressBaseViewModel(IStringServiceManager stringService, IEventAggregator eventAggregator) : base(stringService, null)
        {
            EventAggregator = eventAggregator;
        }

        protected virtual void OnRegionContextChanging()
        {
        }

        protected virtual void OnRegionContextChanged()
        {
        }

        /// <summary>
        /// The position of the region context's player as a share of its duration.
        /// </summary>
        protected virtual void ProgressUpdated()
        {
            var duration = RegionContext?.Duration?.Ticks ?? 0;
            FFTProgress = duration > 0 ? (double)(RegionContext.Progress?.Ticks ?? 0) / duration : 0.0;
            FFTProgressWidth = FFTProgress - SinusoidStart;
        }
    }
}
