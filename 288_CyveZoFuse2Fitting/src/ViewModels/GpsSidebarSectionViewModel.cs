/*
 * Builds a guided sidebar of fixed sections whose items each navigate to a pair of navigation
 * entries, and tracks which items have been visited. Initialize must run first. It builds the Next
 * link, creates the sections, flattens their items in order into a linked list, restores the last
 * current item from GpsBag and subscribes to PrismNavigatedEvent. Each navigation event checks off
 * items whose view names match the URI, expands their section, records the match as current here
 * and in GpsBag, and recomputes every section's checked state. Next moves to the first unvisited
 * item in list order, and Dispose drops the subscription.
 */
using System;

namespace CyveZo.Fuse2.Fitting.ViewModels
{
    using global::Prism.Events;
    using CyveZo.Fuse2.Controls.Support;
    using CyveZo.Fuse2.Fitting.Support;
    using CyveZo.Fuse2.Fitting.ViewModels.Support;
    using CyveZo.Fuse2.Prism.PrismExtension.Events;
    using CyveZo.Fuse2.StringService.Interfaces;
    using CyveZo.Fuse2.UICommon;
    using CyveZo.Fuse3.Automation.Fitting;
    using CyveZo.Fuse3.Bindable.Interfaces;
    using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
    using CyveZo.Fuse3.Presentation;
    using CyveZo.Fuse3.Presentation.Commands;
    using CyveZo.Fuse3.Presentation.Interfaces;
    using CyveZo.Fuse3.Shared.Common;
    using CyveZo.XPlatform.Logging.Interfaces;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using BaseViewModel = CyveZo.Fuse3.Presentation.BaseViewModel;

    public class GpsSidebarSectionViewModel : BaseViewModel
    {
        private readonly IEventAggregator _EventAggregator;
        private readonly IPresentationFactory _PresentationFactory;
        private readonly IBindableFactory _BindableFactory;
        private readonly ISyneNia _SyneNia;
        private readonly ILogger _Logger;
        /// <summary>
        /// Holds every item of every section in display order and is filled once in Initialize.
        /// Next searches it from the front.
        /// </summary>
        private readonly LinkedList<GpsItem> _GpsItemLinkedList;
        /// <summary>
        /// Null until a navigation event or the GpsBag restore sets it; CanNext returns false while
        /// it is null.
        /// </summary>
        private GpsItem _CurrentGpsItem;
        private bool _IsVisible;

        /// <summary>
        /// Empty until Initialize builds the sections.
        /// </summary>
        public ObservableCollection<GpsSection> GpsSections { get; set; }

        public GpsItem CurrentGpsItem
        {
            get
            {
                return _CurrentGpsItem;
            }

            private set
            {
                SetProperty(ref _CurrentGpsItem, value);
            }
        }

        public bool IsVisible
        {
            get
            {
                return _IsVisible;
            }

            set
            {
                SetProperty(ref _IsVisible, value);
            }
        }

        /// <summary>
        /// Gets nextbutton view model assigned to next button.
        /// </summary>
        public ITextViewModel NextButton { get; }

        public GpsSidebarSectionViewModel(
            IStringServiceManager stringServiceManager
            , IEventAggregator eventAggregator
            , IPresentationFactory presentationFactory
            , IBindableFactory bindableFactory
            , ISyneNia syneNia
            , ILogger logger
            , IFittingAPISessionPropertiesHandler sessionHandler)
            : base(stringServiceManager, null)
        {
            _EventAggregator = eventAggregator;
            _PresentationFactory = presentationFactory;
            _BindableFactory = bindableFactory;
            _SyneNia = syneNia;
            _Logger = logger;
            // Fixed at construction: the sidebar is shown only in the Guided GPS state.
            IsVisible = sessionHandler.GpsState == GpsState.Guided;

            GpsSections = new ObservableCollection<GpsSection>();
            _GpsItemLinkedList = new LinkedList<GpsItem>();
            // Created empty here; Initialize styles it and fills its inline content.
            NextButton = _PresentationFactory.CreateTextViewModel();
        }

        /// <summary>
        /// Needs a current item and at least one unchecked item. With an empty list, All returns
        /// true, so Next stays disabled.
        /// </summary>
        private bool CanNext()
        {
            return CurrentGpsItem != null && !_GpsItemLinkedList.All(p => p.IsChecked);
        }

        /// <summary>
        /// Picks the first unchecked item in list order, so skipped items come before later ones.
        /// For example, with Profile and Fine Tuning checked, Next goes to Speech. When every item
        /// is checked, the result is null and nothing happens.
        /// </summary>
        private void OnNext()
        {
            var linkedListNode = _GpsItemLinkedList.FirstOrDefault(p => p.IsChecked == false);
            linkedListNode?.Navigate();
        }

        /// <summary>
        /// Collapses every section whose ViewName differs from the given name, so only the named
        /// section can stay open.
        /// </summary>
        private void OnExpanded(string obj)
        {
            foreach (var gpsSection in GpsSections)
            {
                if (gpsSection.ViewName != obj)
                {
                    gpsSection.SetExpanded(false);
                }
            }
        }

        /// <summary>
        /// Items are only ever set checked here, never cleared, so visited state builds up over the
        /// session. Every section's checked flag is recomputed on each event.
        /// </summary>
        private void OnNavigated(Uri uri)
        {
            foreach (var gpsSection in GpsSections)
            {
                foreach (var gpsItem in gpsSection.GpsItems)
                {
                    foreach (var viewName in gpsItem.ViewNames)
                    {
                        // The match is exact against OriginalString, so the URI must equal a view
                        // name such as "GainChartsView".
                        if (viewName == uri.OriginalString)
                        {
                            gpsItem.IsChecked = true;
                            gpsSection.IsExpanded = true;
                            CurrentGpsItem = gpsItem;
                            GpsBag.CurrentGpsItem = CurrentGpsItem;
                            _Logger?.Log(nameof(GpsSidebarSectionViewModel), $"Navigated to {gpsItem}", Category.UI);
                            // Leaves only the view-name loop; later items in the same section are
                            // still scanned and can also be checked by the same event.
                            break;
                        }
                    }
                }

                // A section is checked when all its items are, or when the URI names the section
                // itself. For example, navigating to "AdvancedFeaturesPage" checks Speech, but
                // AdvancedFeatures stays unchecked until Comfort is checked too. A match on the
                // section name alone is recomputed away on the next event.
                gpsSection.IsChecked = gpsSection.GpsItems.All(p => p.IsChecked) || gpsSection.ViewName == uri.OriginalString;
            }
        }

        /// <summary>
        /// Restores the current item after the sections are rebuilt. With nothing saved in GpsBag,
        /// no item is current and Next stays disabled until a navigation event.
        /// </summary>
        private void InitializeNavigation()
        {
            if (GpsBag.CurrentGpsItem != null)
            {
                foreach (var gpsSection in GpsSections)
                {
                    foreach (var gpsItem in gpsSection.GpsItems)
                    {
                        // Matched by Title rather than by reference, because the saved item is not
                        // one of the instances CreateGpsSections just created.
                        if (gpsItem.Title == GpsBag.CurrentGpsItem.Title)
                        {
                            gpsItem.IsChecked = true;
                            gpsSection.IsExpanded = true;
                            CurrentGpsItem = gpsItem;
                            _Logger?.Log(nameof(GpsSidebarSectionViewModel), $"Navigated to {gpsItem}", Category.UI);
                            break;
                        }
                    }

                    // Unlike OnNavigated, this step never checks a section by its own view name.
                    gpsSection.IsChecked = gpsSection.GpsItems.All(p => p.IsChecked);
                }
            }
        }

        /// <summary>
        /// Builds five sections holding six items; the order here is the order Next follows. Each
        /// item's constructor arguments are the view names OnNavigated matches. Each item's
        /// NavigateAction executes a top-level navigation entry and then a sub-entry.
        /// </summary>
        private void CreateGpsSections()
        {
            var sections = new List<GpsSection>();

            var section = new GpsSection("Patient")
            {
                Title = GetString(RunTimeStringIDs.Patient),
                ExpandedAction = OnExpanded,
            };

            var item = new GpsItem("ProfileView")
            {
                Title = GetString(RunTimeStringIDs.Profile),
                NavigateAction = () =>
                {
                    // If either entry or its command is null, that step is skipped silently and
                    // the other still runs.
                    NavigationItem navigationItem = _SyneNia.GetNavigationItem("Patient");
                    navigationItem?.NavigateCommand?.Execute(navigationItem);

                    navigationItem = _SyneNia.GetNavigationItem("Profile");
                    navigationItem?.NavigateCommand?.Execute(navigationItem);
                },
            };

            section.GpsItems.Add(item);
            sections.Add(section);

            section = new GpsSection("GainAdjustments")
            {
                Title = GetString(RunTimeStringIDs.GainAdjustments),
                ExpandedAction = OnExpanded,
            };

            // A navigation URI equal to either "FittingPage" or "GainChartsView" marks this item.
            item = new GpsItem("FittingPage", "GainChartsView")
            {
                Title = GetString(RunTimeStringIDs.FineTuning),
                NavigateAction = () =>
                {
                    NavigationItem navigationItem =
                        _SyneNia.GetNavigationItem("Fitting");
                    navigationItem?.NavigateCommand?.Execute(navigationItem);

                    navigationItem = _SyneNia.GetNavigationItem("FineTuning");
                    navigationItem?.NavigateCommand?.Execute(navigationItem);
                },
            };

            section.GpsItems.Add(item);
            sections.Add(section);

            section = new GpsSection("AdvancedFeatures")
            {
                Title = GetString(RunTimeStringIDs.AdvancedFeatures),
                ExpandedAction = OnExpanded,
            };

            item = new GpsItem(
                "AdvancedFeaturesPage",
                "AdvancedFeaturesSpeechView")
            {
                Title = GetString(RunTimeStringIDs.Speech),
                NavigateAction = () =>
                {
                    NavigationItem navigationItem =
                        _SyneNia.GetNavigationItem("AdvancedFeatures");
                    navigationItem?.NavigateCommand?.Execute(navigationItem);

                    navigationItem = _SyneNia.GetNavigationItem("Speech");
                    navigationItem?.NavigateCommand?.Execute(navigationItem);
                },
            };
            section.GpsItems.Add(item);

            item = new GpsItem("AdvancedFeaturesComfortView")
            {
                Title = GetString(RunTimeStringIDs.Comfort),
                NavigateAction = () =>
                {
                    NavigationItem navigationItem =
                        _SyneNia.GetNavigationItem("AdvancedFeatures");
                    navigationItem?.NavigateCommand?.Execute(navigationItem);

                    navigationItem = _SyneNia.GetNavigationItem("Comfort");
                    navigationItem?.NavigateCommand?.Execute(navigationItem);
                },
            };
            section.GpsItems.Add(item);
            sections.Add(section);

            section = new GpsSection("DeviceControls")
            {
                Title = GetString(RunTimeStringIDs.DeviceControls),
                ExpandedAction = OnExpanded,
            };

            item = new GpsItem("BeepsVCPage", "ManualControlsView")
            {
                Title = GetString(RunTimeStringIDs.ManualControls),
                NavigateAction = () =>
                {
                    NavigationItem navigationItem =
                        _SyneNia.GetNavigationItem("DeviceControls");
                    navigationItem?.NavigateCommand?.Execute(navigationItem);

                    navigationItem = _SyneNia.GetNavigationItem("ManualControls");
                    navigationItem?.NavigateCommand?.Execute(navigationItem);
                },
            };
            section.GpsItems.Add(item);

            item = new GpsItem("StandardBeepsView")
            {
                Title = GetString(RunTimeStringIDs.StandardBeeps),
                NavigateAction = () =>
                {
                    NavigationItem navigationItem =
                        _SyneNia.GetNavigationItem("DeviceControls");
                    navigationItem?.NavigateCommand?.Execute(navigationItem);
                    navigationItem =
                        _SyneNia.GetNavigationItem("StandardBeeps");
                    navigationItem?.NavigateCommand?.Execute(navigationItem);
                },
            };

            section.GpsItems.Add(item);
            sections.Add(section);

            section = new GpsSection("Summary")
            {
                Title = GetString(RunTimeStringIDs.Summary),
                ExpandedAction = OnExpanded,
            };

            item = new GpsItem("CombinedReportView")
            {
                Title = GetString(RunTimeStringIDs.CombinedReports),
                NavigateAction = () =>
                {
                    NavigationItem navigationItem = _SyneNia.GetNavigationItem("Summary");
                    navigationItem?.NavigateCommand?.Execute(navigationItem);

                    navigationItem =
                        _SyneNia.GetNavigationItem("CombinedReport");
                    navigationItem?.NavigateCommand?.Execute(navigationItem);
                },
            };

            section.GpsItems.Add(item);

            sections.Add(section);

            // Sections reach the bound collection only after all of them are built.
            GpsSections.AddRange(sections);
        }

        /// <summary>
        /// Must run after CreateGpsSections; on empty sections the list stays empty and Next stays
        /// disabled.
        /// </summary>
        private void CreateGpsLinkedList()
        {
            foreach (var section in GpsSections)
            {
                foreach (var item in section.GpsItems)
                {
                    _GpsItemLinkedList.AddLast(item);
                }
            }
        }

        /// <summary>
        /// Unsubscribes OnNavigated so the event aggregator stops calling this instance after
        /// disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _EventAggregator.GetEvent<PrismNavigatedEvent>().Unsubscribe(OnNavigated);
        }

        public override void Initialize()
        {
            base.Initialize();
            // Must precede every GetString call below and in CreateGpsSections.
            AddStrings(typeof(RunTimeStringIDs));

            // The link text is two runs: the localized Next label followed by a literal " >".
            var focusedViewStart = _BindableFactory.CreateBindableRunViewModel();
            focusedViewStart.Text = GetString(RunTimeStringIDs.Next);

            var focusedViewEnd = _BindableFactory.CreateBindableRunViewModel();
            focusedViewEnd.Text = " >";
            NextButton.TextWrapping = TextWrapping.NoWrap;
            NextButton.TextTrimming = TextTrimming.CharacterEllipsis;
            NextButton.FontForeground = PresentationBrush.Primary;
            NextButton.HorizontalAlignment = HorizontalAlignment.Right;
            NextButton.FontSize = FontSize.H3;
            NextButton.AutomationId = GpsAutomationIds.NextAction;

            var gpsSidebarFocusedView = _PresentationFactory.CreateHyperlinkViewModel();
            // ObservesProperty re-queries CanNext only when CurrentGpsItem changes. Checking an
            // item without changing the current one does not refresh the button.
            gpsSidebarFocusedView.Command = new AnalyticsDelegateCommand(OnNext, CanNext, NextButton.AutomationId, Category.UI)
                .ObservesProperty(() => CurrentGpsItem);
            gpsSidebarFocusedView.FontForeground = PresentationBrush.Primary;
            gpsSidebarFocusedView.FontSize = FontSize.H3;
            gpsSidebarFocusedView.InlineCollection = new ObservableCollection<IBindableInlineViewModel>() { focusedViewStart, focusedViewEnd };
            NextButton.InlineCollection = new ObservableCollection<IBindableInlineViewModel>() { gpsSidebarFocusedView };

            // Order matters: the linked list flattens the sections, and the GpsBag restore and the
            // subscription come last so no event arrives before the sidebar exists.
            CreateGpsSections();
            CreateGpsLinkedList();
            InitializeNavigation();

            _EventAggregator.GetEvent<PrismNavigatedEvent>().Subscribe(OnNavigated);
        }

        /// <summary>
        /// Keys for GetString, registered through AddStrings in Initialize.
        /// </summary>
        internal class RunTimeStringIDs
        {
            public const string Patient = "3243";
            public const string Profile = "3244";
            public const string GainAdjustments = "1985";
            public const string FineTuning = "10812";
            public const string AdvancedFeatures = "1986";
            public const string Speech = "5640";
            public const string Comfort = "10813";
            public const string DeviceControls = "9260";
            public const string ManualControls = "7835";
            public const string StandardBeeps = "4041";
            public const string Summary = "10806";
            public const string CombinedReports = "11073";
            public const string Previous = "5769";
            public const string Next = "11100";
            public const string FocusedView = "11101";
        }
    }
}
