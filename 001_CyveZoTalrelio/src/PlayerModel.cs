using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.MultiMediaSounds;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// The sound player behind MediaControl: the multimedia sounds (MediaWrapper, sorted, all or
    /// only the recommended ones), the one chosen, and a media player that plays it, within the
    /// time selection where one is set, once or looped.
    /// </summary>
    public class PlayerModel : INotifyPropertyChanged, IDisposable
    {
        private readonly IStringServiceManager _StringServiceManager;
        private readonly DispatcherTimer _Timer;
        private List<MediaWrapper> _AllSounds = new List<MediaWrapper>();
        private IComparer<MediaWrapper> _Sorter;
        private MediaWrapper _CurrentMedia;
        private bool _IsFilteredByRecommended;
        private bool _IsMuted;
        private double _FitToHeight;
        private double _FitToWidth;

        public PlayerModel(IStringServiceManager strMgr)
        {
            _StringServiceManager = strMgr;
            Player = new MediaPlayer();
            Player.MediaOpened += OnMediaOpened;
            Player.MediaEnded += OnMediaEnded;
            _Timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            _Timer.Tick += OnTick;
            ReInitializePlayerModel();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public MediaPlayer Player { get; private set; }

        public SoundCollection Sounds { get; } = new SoundCollection();

        public MediaWrapper CurrentMedia
        {
            get { return _CurrentMedia; }
            set
            {
                if (_CurrentMedia == value)
                {
                    return;
                }
                Stop();
                _CurrentMedia = value;
                TimeSelectionStart = null;
                TimeSelectionEnd = null;
                ClearClock();
                if (_CurrentMedia != null && !string.IsNullOrEmpty(_CurrentMedia.FilePath))
                {
                    Player.IsMuted = IsMuted;
                    Player.Open(new Uri(_CurrentMedia.FilePath));
                }
                NotifyChange("CurrentMedia");
                NotifyChange("Duration");
                NotifyChange("Progress");
            }
        }

        public TimeSpan? Duration
        {
            get { return _CurrentMedia != null && Player.NaturalDuration.HasTimeSpan ? Player.NaturalDuration.TimeSpan : (TimeSpan?)null; }
        }

        public TimeSpan? Progress
        {
            get { return _CurrentMedia != null ? Player.Position : (TimeSpan?)null; }
            set
            {
                Player.Position = value ?? TimeSpan.Zero;
                NotifyChange("Progress");
            }
        }

        public bool IsSoundLooped { get; set; }

        public bool IsMuted
        {
            get { return _IsMuted; }
            set
            {
                _IsMuted = value;
                Player.IsMuted = value;
                NotifyChange("IsMuted");
            }
        }

        /// <summary>
        /// The selection's start and end in milliseconds; null plays the whole sound.
        /// </summary>
        public int? TimeSelectionStart { get; set; }

        public int? TimeSelectionEnd { get; set; }

        public double FitToHeight
        {
            get { return _FitToHeight; }
            set { _FitToHeight = value; _AllSounds.ForEach(s => s.FitToHeight = value); }
        }

        public double FitToWidth
        {
            get { return _FitToWidth; }
            set { _FitToWidth = value; _AllSounds.ForEach(s => s.FitToWidth = value); }
        }

        /// <summary>
        /// Lists only the sounds recommended for the instruments' current programs.
        /// </summary>
        public bool IsFilteredByRecommended
        {
            get { return _IsFilteredByRecommended; }
            set
            {
                _IsFilteredByRecommended = value;
                FillSounds();
                NotifyChange("IsFilteredByRecommended");
            }
        }

        /// <summary>
        /// All sounds are recommended, or none is (sorting by the recommended column changes nothing).
        /// </summary>
        public bool IsRecommendedUniform()
        {
            return _AllSounds.Select(s => s.IsRecommended).Distinct().Count() <= 1;
        }

        /// <summary>
        /// The sounds again from the multimedia library (their names in the current language).
        /// </summary>
        public void ReInitializePlayerModel()
        {
            int? currentId = _CurrentMedia?.ID;
            List<Sound> sounds = MultiMedia.MultiMediaInstance.Sounds ?? new List<Sound>();
            _AllSounds = sounds.Select(s => new MediaWrapper(s) { FitToHeight = _FitToHeight, FitToWidth = _FitToWidth }).ToList();
            FillSounds();
            if (currentId.HasValue)
            {
                _CurrentMedia = _AllSounds.FirstOrDefault(s => s.ID == currentId.Value);
                NotifyChange("CurrentMedia");
            }
        }

        public void Sort(IComparer<MediaWrapper> sorter)
        {
            _Sorter = sorter;
            FillSounds();
        }

        public void Play()
        {
            if (_CurrentMedia == null)
            {
                return;
            }
            if (TimeSelectionStart.HasValue && (Player.Position.TotalMilliseconds < TimeSelectionStart.Value || Player.Position.TotalMilliseconds >= TimeSelectionEnd.GetValueOrDefault(int.MaxValue)))
            {
                Seek(TimeSelectionStart.Value);
            }
            Player.Play();
            _Timer.Start();
        }

        public void Pause()
        {
            Player.Pause();
            _Timer.Stop();
            NotifyChange("Progress");
        }

        public void Stop()
        {
            Player.Stop();
            _Timer.Stop();
            NotifyChange("Progress");
        }

        public void Seek(int milliseconds)
        {
            Seek(TimeSpan.FromMilliseconds(milliseconds));
        }

        public void Seek(TimeSpan position)
        {
            Progress = position;
        }

        /// <summary>
        /// Detaches a media clock, so the player can open a sound again.
        /// </summary>
        public void ClearClock()
        {
            Player.Clock = null;
        }

        private void FillSounds()
        {
            IEnumerable<MediaWrapper> sounds = _IsFilteredByRecommended ? _AllSounds.Where(s => s.IsRecommended) : _AllSounds;
            List<MediaWrapper> list = sounds.ToList();
            if (_Sorter != null)
            {
                list.Sort(_Sorter);
            }
            Sounds.Reset(list);
        }

        private void OnTick(object sender, EventArgs e)
        {
            if (TimeSelectionEnd.HasValue && Player.Position.TotalMilliseconds >= TimeSelectionEnd.Value)
            {
                OnMediaEnded(this, EventArgs.Empty);
                return;
            }
            NotifyChange("Progress");
        }

        private void OnMediaOpened(object sender, EventArgs e)
        {
            NotifyChange("Duration");
        }

        private void OnMediaEnded(object sender, EventArgs e)
        {
            if (IsSoundLooped)
            {
                Seek(TimeSelectionStart ?? 0);
                Player.Play();
            }
            else
            {
                Stop();
                Seek(TimeSelectionStart ?? 0);
            }
        }

        private void NotifyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            _Timer.Stop();
            _Timer.Tick -= OnTick;
            Player.MediaOpened -= OnMediaOpened;
            Player.MediaEnded -= OnMediaEnded;
            Player.Close();
        }

        /// <summary>
        /// The sounds listed, refreshed as a whole.
        /// </summary>
        public class SoundCollection : ObservableCollection<MediaWrapper>
        {
            internal void Reset(IEnumerable<MediaWrapper> sounds)
            {
                Items.Clear();
                foreach (MediaWrapper sound in sounds)
                {
                    Items.Add(sound);
                }
                Refresh();
            }

            /// <summary>
            /// Tells the list's views to read it again (a sound's recommendation follows the
            /// current program).
            /// </summary>
            public void Refresh()
            {
                foreach (MediaWrapper sound in Items)
                {
                    sound.Refresh();
                }
                OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
    }
}
