/*
 * Builds a table that maps each page-type key to a presenter type, a page instance and the
 * container that shows it. That table goes to a NavigationManager, which then loads the hierarchy
 * file named in the configuration. SelectPresenter later puts a presenter's destination into its
 * container, sets the page's DataContext, picks a first child if needed and resets the canvas and
 * notes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.UI.Counseling
{
    public class CounselingManager
    {
        private AssetPresenter _LastPresenter;
        private readonly IStringServiceManager _StringService;
        public ContentControl PageContainer { get; private set; }
        public NavigationManager MainNavigation { get; set; }

        public CounselingManager(ContentControl container)
        {
            // The container must be set before InitializeCounseling runs, because the presenter
            // table passes PageContainer as the host for the content pages; in the other order
            // those entries would hold null.
            PageContainer = container;
            _StringService = ConfigMan.Instance.StrServiceManager;
            InitializeCounseling();
        }

        private void InitializeCounseling()
        {
            var yourPage = new ImagePage();
            var otherPage = new SoundPage();
            var videoPage = new VideoPage();
            var docPage = new DocPage();
            var gridPage = new GridPage();

            var homePage = new Page();
            var navPage = new ContentControl();

            var slideShowPage = new SlideShowPage();

            // HOME and NAV share one Page and a separate ContentControl instead of PageContainer.
            // GRID reuses DocPresenter but has its own page.
            var presenters = new Dictionary<string, NavigationMetadata>
            {
                {"HOME", new NavigationMetadata(typeof(AssetPresenter), homePage, navPage, _StringService)},
                {"NAV", new NavigationMetadata(typeof(AssetPresenter), homePage, navPage, _StringService)},

                {"IMAGE", new NavigationMetadata(typeof(AssetPresenter), yourPage, PageContainer, _StringService)},
                {"VIDEO", new NavigationMetadata(typeof(VideoPresenter), videoPage, PageContainer, _StringService)},
                {"SOUNDS", new NavigationMetadata(typeof(SoundPresenter), otherPage, PageContainer, _StringService)},
                {"SLIDESHOW_BOB", new NavigationMetadata(typeof(ImagePresenter), slideShowPage, PageContainer, _StringService)},
                {"DOCUMENT", new NavigationMetadata(typeof(DocPresenter), docPage, PageContainer, _StringService)},
                {"GRID", new NavigationMetadata(typeof (DocPresenter), gridPage, PageContainer, _StringService)},
            };

            MainNavigation = new NavigationManager(presenters, _StringService);
            var fileName = ConfigMan.Instance.CounselingHierarchyFile;
            MainNavigation.Load(fileName);
        }

        public void SelectPresenter(AssetPresenter presenter)
        {
            if (presenter == null) return;

            // NAV presenters leave _LastPresenter and the DataContext untouched, but the steps
            // below still run for them.
            if (presenter.Type != "NAV")
            {
                _LastPresenter = presenter;
                var page = presenter.Destination as FrameworkElement;
                if (page != null)
                {
                    // An ITEM binds its page to its parent, so the page shows the parent's data;
                    // any other type binds to itself.
                    if ("ITEM" == presenter.Type) page.DataContext = presenter.Parent;
                    else page.DataContext = presenter;
                }
            }

            // A first child is picked only when none is selected, so an earlier choice is kept on
            // reselection.
            if (presenter.SelectedChild == null)
            {
                presenter.SelectFirstChildren();
            }
            
            presenter.Container.Content = presenter.Destination;

            // Each selection clears the drawing canvas, when one is set, and empties the notes.
            if (presenter.DrawingCanvas != null) presenter.DrawingCanvas.ClearAll();

            presenter.Notes = string.Empty;
        }
    }
}
