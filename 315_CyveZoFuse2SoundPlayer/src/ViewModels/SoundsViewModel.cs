/*
 * Loads sound files from a MultiMedia source on a background task and wraps them as MediaWrapper
 * items sorted by name. It then groups them into a grid of row categories (Category dimension) and
 * column subcategories (Intensity dimension) for the view. Loading is lazy: Initialize, opening
 * the dropdown and SoundPlayerOpenedEvent all go through OnSoundPlayerOpened, which keeps at most
 * one load task running and skips loads once SoundInitialized is set. The selected sound is
 * written to the session properties' CurrentMediaFilePath and published with MediaChangedEvent, so
 * a later Initialize or load can reselect it by path. Dispose releases the collections and media
 * source and unsubscribes, so the next Initialize loads again.
 */
using System.Collections.ObjectModel;
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.SoundPlayer.Player.Support;
using CyveZo.Fuse2.SoundPlayer.Player;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.MultiMedia.Interfaces.Common;
using CyveZo.Fuse3.MultiMedia.Interfaces;
using CyveZo.Fuse3.MultiMedia;
using CyveZo.Fuse2.StringService.Interfaces;
using System.Threading.Tasks;
using System.Linq;
using System;


namespace CyveZo.Fuse2.SoundPlayer.ViewModels
{
    public class SoundsViewModel : BaseViewModel
    {

        #region Fields
        /// <summary>
        /// Static, so it is shared by every instance: once any instance's dropdown has been toggled
        /// or a dialog selection has been made, CurrentMedia outside the dialog accepts values in
        /// all instances.
        /// </summary>
        private static bool _IsDropDownOpenedFirstTime = false;
        private readonly IEventAggregator _EventAggregator;
        
        private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;
        private readonly IFittingAPIProgramsHandler _ProgramsHandler;
        private readonly ICyveZoLogger _Logger;
        private readonly IConfigMan _ConfigMan;

        private MultiMedia _MediaSource;
        /// <summary>
        /// Holds the most recent load task; OnSoundPlayerOpened starts a new load only when this is
        /// null or already completed.
        /// </summary>
        private Task _InitializeSoundsAsync;
        private bool _IsDropdownOpen = false;
        private bool _AreRecommendSoundsFound = false;
        private ObservableCollection<MediaWrapper> _Sounds;
        private ObservableCollection<MediaCategory> _Categories;
        private ISoundDimension _ColumnCategory;
        private ISoundDimension _RowCategory;
        private MediaWrapper _CurrentMedia;

        #endregion

        #region Prop
        /// <summary>
        /// Chooses the branch of the CurrentMedia setter; inside the dialog a selection is accepted
        /// even if no dropdown has been opened yet.
        /// </summary>
        public bool InSoundPlayerDialog { get; set;}
        public bool IsDropdownOpen
        {
            get
            {
                return _IsDropdownOpen;
            }

            set
            {
                // Set on both opening and closing, so any toggle of the dropdown unlocks
                // CurrentMedia outside the dialog.
                _IsDropDownOpenedFirstTime = true;
                SetProperty(ref _IsDropdownOpen, value);

                // Opening the dropdown is one of two triggers for the lazy load; the other is
                // SoundPlayerOpenedEvent. The load task is stored but never awaited, so a failure
                // inside InitializeSounds does not surface in this setter.
                OnSoundPlayerOpened(value);
            }
        }

        /// <summary>
        /// Becomes true only after a load has filled the collections; DisposeSoundsAndCategories
        /// resets it so the next trigger loads again.
        /// </summary>
        public bool SoundInitialized { get; set; } = false;

        public bool AreRecommendSoundsFound
        {
            get
            {
                return _AreRecommendSoundsFound;
            }

            set
            {
                SetProperty(ref _AreRecommendSoundsFound, value);
            }
        }

        public ObservableCollection<MediaWrapper> Sounds
        {
            get
            {
                return _Sounds;

            }

            private set
            {                
                SetProperty(ref _Sounds, value);
            }
        }
                
        public ObservableCollection<MediaCategory> Categories
        {
            get
            {                
                return _Categories;
            }

            private set
            {
                SetProperty(ref _Categories, value);
            }
        }

        public ISoundDimension ColumnCategory
        {
            get
            {
                return _ColumnCategory;
            }

            private set
            {
                SetProperty(ref _ColumnCategory, value);
            }
        }

        public ISoundDimension RowCategory
        {
            get
            {
                return _RowCategory;
            }

            private set
            {
                SetProperty(ref _RowCategory, value);
            }
        }

        public MediaWrapper CurrentMedia
        {
            get
            {
                return _CurrentMedia;
            }
            // Both branches look up the item in Sounds with the same FilePath, so a wrapper from
            // another list selects the instance held here. If none matches, CurrentMedia becomes
            // null, but the path is still stored in the session and the event still carries the
            // passed value. A null value is stored without notification, session update or event,
            // so the stored path survives for the next reselection.
            set
            {
                if(InSoundPlayerDialog)
                {
                    if (value == null) 
                    {
                        _CurrentMedia = value; 
                        return;
                    }
                    if (!_IsDropDownOpenedFirstTime) _IsDropDownOpenedFirstTime = true;
                    SetProperty(ref _CurrentMedia, Sounds.FirstOrDefault(a => a.FilePath == value.FilePath));
                    _SessionPropertiesHandler.CurrentMediaFilePath = value.FilePath;
                    _EventAggregator?.GetEvent<MediaChangedEvent>().Publish(value);
                                        
                }
                else
                {
                    // Outside the dialog, assignments made before the shared flag is set,
                    // including null, leave the selection and the session path unchanged.
                    if (!_IsDropDownOpenedFirstTime)
                    {
                        return;
                    }

                    if (value == null) 
                    {
                        _CurrentMedia = value; 
                        return;
                    }
                    SetProperty(ref _CurrentMedia, Sounds.FirstOrDefault(a => a.FilePath == value.FilePath));
                    _SessionPropertiesHandler.CurrentMediaFilePath = value.FilePath;
                    _EventAggregator?.GetEvent<MediaChangedEvent>().Publish(value);
                }                
            }
        }

        private bool _IsEnabled = true;
        /// <summary>
        /// The new modifier hides the base class's IsEnabled with this class's own backing field;
        /// OnNavigationAndControlsAccessChanged drives it.
        /// </summary>
        public  new bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                SetProperty(ref _IsEnabled, value);
            }
        }
        #endregion

        #region Ctor and life cycle mathods
        /// <summary>
        /// Passes null for all six dependencies; the event aggregator calls in this class are all
        /// guarded against null.
        /// </summary>
        public SoundsViewModel():
            this(null, null, null, null, null, null)
        {
        }

        /// <summary>
        /// Only stores the dependencies; event subscriptions and the sound load wait for
        /// Initialize.
        /// </summary>
        public SoundsViewModel(
            IStringServiceManager stringService, 
            IEventAggregator eventAggregator, 
            IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPIProgramsHandler programsHandler, 
            ICyveZoLogger logger,
            IConfigMan configMan) : base(stringService, null)
        {
            _Logger = logger;
            _EventAggregator = eventAggregator;
            _SessionPropertiesHandler = sessionHandler;
            _ProgramsHandler = programsHandler;
            _ConfigMan = configMan;            
        }

        public override void Initialize()
        {           
            base.Initialize();
            AddStrings(typeof(RunTimeStringIDs));

            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<SoundPlayerOpenedEvent>().Subscribe(OnSoundPlayerOpened);
                _EventAggregator.GetEvent<UICommon.NavigationAndControlsAccessChangedEvent>().Subscribe(OnNavigationAndControlsAccessChanged);
            }
            // Starts the load and returns at its first await. As a result, Sounds here is the new
            // empty list created by InitializeSounds, unless an earlier load has already finished.
            OnSoundPlayerOpened(true);

            // Matches only when the sounds are already loaded; a load still running selects the
            // stored path itself once it has filled Sounds.
            if(_SessionPropertiesHandler.CurrentMediaFilePath != null)
            {
                CurrentMedia = Sounds.FirstOrDefault(a => a.FilePath == _SessionPropertiesHandler.CurrentMediaFilePath);
            }

            IsInitialized = true;
        }

        public override void Dispose()
        {    
            // Cleared before the collections are released; outside the dialog, CurrentMedia = null
            // is ignored until the shared dropdown flag has been set.
            ColumnCategory = null;
            RowCategory = null;
            CurrentMedia = null;

            // Releases anything only if a load has completed; a load that is still running keeps
            // its collections.
            DisposeSoundsAndCategories();

            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<SoundPlayerOpenedEvent>().Unsubscribe(OnSoundPlayerOpened);
                _EventAggregator.GetEvent<UICommon.NavigationAndControlsAccessChangedEvent>().Unsubscribe(OnNavigationAndControlsAccessChanged);
            }

            IsInitialized = false;
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// Initializes the sound and categoy collections.
        /// </summary>
        private async Task InitializeSounds()
        {
            // A finished load is not repeated; a trigger while a load runs is skipped by the
            // callers, which check the stored load task.
            if (!SoundInitialized) 
            {
                // Both are filled inside the background task and read only after the await, so the
                // bound collections are changed back on the caller's context rather than on the
                // pool thread.
                MediaWrapper[] sounds = null;
                System.Collections.Generic.List<MediaCategory> categories = null;

                // New empty collections are assigned before the await, so readers such as
                // Initialize and the CurrentMedia setter see an empty, non-null list while the
                // load runs.
                Sounds = new ObservableCollection<MediaWrapper>();
                Categories = new ObservableCollection<MediaCategory>();

                await Task.Run(() =>
                {
                    InitializeMediaSource();

                    sounds = CreateSounds();

                    categories = CreateCategories(sounds);
                });

                // An empty result leaves Sounds empty and AreRecommendSoundsFound at its previous
                // value.
                if (sounds != null && sounds.Length > 0)
                {
                    Sounds.Clear();
                    Sounds.AddRange(sounds);

                    AreRecommendSoundsFound = AnyRecommendedSounds();
                }

                if (categories != null && categories.Count > 0)
                {
                    Categories.Clear();
                    Categories.AddRange(categories);
                }

                if (_SessionPropertiesHandler.CurrentMediaFilePath != null)
                {
                    CurrentMedia = Sounds.FirstOrDefault(a => a.FilePath == _SessionPropertiesHandler.CurrentMediaFilePath);
                }
                // Set only after both collections are filled; a trigger during loading is skipped
                // while the stored load task is still running.
                SoundInitialized = true;
                // Published after every completed load, whether or not a stored path matched a
                // sound.
                _EventAggregator?.GetEvent<SoundSelectedEvent>()?.Publish();
            }
        }

        /// <summary>
        /// Deletes the sounds and categories collections and lets the garbage collector free the memory.
        /// </summary>
        private void DisposeSoundsAndCategories()
        {
            if (SoundInitialized)
            {
                if (Categories != null)
                {
                    Categories.Clear();
                    Categories = null;
                }

                if (Sounds != null)
                {
                    Sounds.Clear();
                    Sounds = null;
                }

                if (_MediaSource != null)
                {
                    _MediaSource.Dispose();
                }
                SoundInitialized = false;
            }
        }

        private void OnSoundPlayerOpened(bool open)
        {
            // Example: Initialize calls this with true and starts a load; opening the dropdown
            // while that task runs finds it not completed and does nothing; afterwards
            // SoundInitialized blocks repeats; after Dispose resets the flag, the completed old
            // task lets a new load start. A false argument, from closing the dropdown, never
            // starts one.
            if (open && !SoundInitialized && (_InitializeSoundsAsync == null || _InitializeSoundsAsync.IsCompleted))
            {
                _InitializeSoundsAsync = InitializeSounds();
            }
        }

        private bool AnyRecommendedSounds()
        {
            if (Sounds != null)
            {
                return Sounds.Any(s => s.IsRecommended == true);
            }

            return false;
        }



        private void InitializeMediaSource()
        {
            // Runs inside the Task.Run of InitializeSounds, so a fresh MultiMedia is created on
            // every load and the RowCategory and ColumnCategory changes are raised on the pool
            // thread.
            _MediaSource = new MultiMedia(_ConfigMan);

            // Loads the sounds files
            _MediaSource.LoadSoundFiles();

            // Rows come from the Category dimension and columns from Intensity; CreateCategories
            // relies on both being set.
            RowCategory = _MediaSource.GetDimensionById(Fuse3.MultiMedia.Interfaces.Common.SoundDimensionModes.Category);
            ColumnCategory = _MediaSource.GetDimensionById(Fuse3.MultiMedia.Interfaces.Common.SoundDimensionModes.Intensity);
        }

        private MediaWrapper[] CreateSounds()
        {

            // Sized to the source's count; the loop fills the entries in enumeration order before
            // sorting.
            MediaWrapper[] returnedsounds= new MediaWrapper[_MediaSource.Sounds.Count];

            if (_MediaSource != null)
            {

                int i = 0;
                foreach (var mediaPath in _MediaSource.Sounds)
                {
                    // The cast throws InvalidCastException for any item that is not a Sound.
                    CyveZo.Fuse3.MultiMedia.Sound s = (CyveZo.Fuse3.MultiMedia.Sound)mediaPath;               


                    returnedsounds[i] = new MediaWrapper(s, _MediaSource, _SessionPropertiesHandler, _ProgramsHandler);

                    i++;
                }

                // string.CompareTo uses the current culture, so "airport" sorts before "Beach", an
                // order that an ordinal comparison would reverse.
                Array.Sort(returnedsounds, delegate (MediaWrapper user1, MediaWrapper user2)
                {
                    return user1.Name.StringValue.CompareTo(user2.Name.StringValue);
                });

            }            
            return returnedsounds;
        }

        /// <summary>
        /// The first pass builds one MediaCategory per row value, skipping the first value whose
        /// key starts with "All". Each category gets one MediaSubcategory per column value,
        /// skipping the "All" column. The second pass places each sound into the matching cells by
        /// ID.
        /// </summary>
        private System.Collections.Generic.List<MediaCategory> CreateCategories(MediaWrapper[] sounds)
        {
            System.Collections.Generic.List<MediaCategory> categories = new System.Collections.Generic.List<MediaCategory>();

            if (RowCategory != null)
            {
                SoundDimensionValue rowAllSound = null;
                SoundDimensionValue columnAllSound = null;

                foreach (var rowCategoryTypeMedia in _MediaSource.GetDimensionByName(RowCategory.Key).Values)
                {
                    SoundDimensionValue rowCategoryType = (SoundDimensionValue)rowCategoryTypeMedia;

                    MediaCategory rowCategory = new MediaCategory() { Dimension = rowCategoryType };

                    // Fills the sub collection of each category
                    foreach (var columnCategoryTypeMedia in _MediaSource.GetDimensionByName(ColumnCategory.Key).Values)
                    {
                        SoundDimensionValue columnCategoryType = (SoundDimensionValue)columnCategoryTypeMedia;

                        // The first column value whose key starts with "All" (any case) is kept as
                        // the all-columns value and gets no subcategory.
                        if (columnAllSound == null && columnCategoryType.Key.StartsWith("All", StringComparison.InvariantCultureIgnoreCase))
                        {
                            columnAllSound = columnCategoryType;
                        }

                        if (columnCategoryType != columnAllSound)
                        {
                            // Dictionary.Add throws ArgumentException if two column values are
                            // equal as keys.
                            rowCategory.SubCategory.Add(columnCategoryType, new MediaSubcategory() { Dimension = columnCategoryType });
                        }
                    }

                    // The row's "All" check comes after its subcategories are built, so the
                    // all-rows category is built but never added.
                    if (rowAllSound == null && rowCategoryType.Key.StartsWith("All", StringComparison.InvariantCultureIgnoreCase))
                    {
                        rowAllSound = rowCategoryType;
                    }

                    if (rowCategoryType != rowAllSound)
                    {
                        categories.Add(rowCategory);
                    }
                }

                // Fills the sounds and the subcategory of ech category
                SoundDimensionModes rowMode = (SoundDimensionModes)RowCategory.ID;
                // The dimension IDs are cast to SoundDimensionModes to read each sound's row and
                // column values.
                SoundDimensionModes columnMode = (SoundDimensionModes)ColumnCategory.ID;

                foreach (MediaWrapper s in sounds)
                {
                    ISoundDimensionValue rowValue = s.GetValue(rowMode);
                    ISoundDimensionValue columnValue = s.GetValue(columnMode);

                    // Sounds missing either value are placed in no cell.
                    if (columnValue != null && rowValue != null)
                    {
                        foreach (MediaCategory category in categories)
                        {
                            foreach (var subCategoryValue  in category.SubCategory.Values)
                            {
                                // Include all sounds if both categories have "all" selection.
                                if (rowValue.ID == rowAllSound.ID && columnValue.ID == columnAllSound.ID)
                                {
                                    subCategoryValue.Sounds.Add(s);
                                }
                                else
                                {
                                    if (rowValue.ID == rowAllSound.ID && subCategoryValue.Dimension.ID == columnValue.ID)
                                    {
                                        subCategoryValue.Sounds.Add(s);
                                    }
                                    else
                                    {
                                        if(rowValue.ID == category.Dimension.ID && columnValue.ID == columnAllSound.ID)
                                        {
                                            subCategoryValue.Sounds.Add(s);
                                        }
                                        else
                                        {
                                            if (rowValue.ID == category.Dimension.ID && columnValue.ID == subCategoryValue.Dimension.ID)
                                            {
                                                subCategoryValue.Sounds.Add(s);
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }
            
            return categories;
        }


        private void OnNavigationAndControlsAccessChanged(bool access)
        {
            // The enabled state follows the payload of NavigationAndControlsAccessChangedEvent.
            IsEnabled = access;
        }
         

        #endregion

        /// <summary>
        /// Registered through AddStrings in Initialize.
        /// </summary>
        internal class RunTimeStringIDs
        {
            public const string SelectSound = "3301";
            public const string SoundTitle = "3288";
            public const string SortViewTitle = "9563";
            public const string VolumeTitle = "1538";
            public const string FrequencyTitle = "1263";
            public const string CategoryViewTitle = "3290";
            public const string RecommendedSoundTitle = "3287";
        }
    }
}
