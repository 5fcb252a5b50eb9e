/*
 * Manages one category of theme images (brand, icon or install), chosen by the type given to the
 * constructor. Initialize turns the matching list in ThemingConfiguration into
 * StringResourceViewModels, keeping only entries whose key resolves to a non-blank application
 * resource. Save and Load first await the base and then copy image files to, or read them from, a
 * per-category subdirectory, where each subtype has a fixed base file name. Both LoadImages and
 * SetImage check a file against a per-subtype specification through IImaging, then push it into
 * the application's resources and, for the app icon, the window icon. SetImage additionally
 * publishes an error dialog event when a chosen file is rejected.
 */
using Prism.Events;
using CyveZo.Fuse2.Theming.Common;
using CyveZo.Fuse2.Theming.MoveToDLL;
using CyveZo.Fuse2.Theming.Serializable.Configuration;
using CyveZo.Fuse2.Theming.ViewModels.Support;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyveZo.Fuse2.Theming.ViewModels.Images
{
    public class ImageSelectionBaseViewModel : RegionContextBaseViewModel
    {
        #region Properties
        private readonly IApplication _Application;
        private readonly IImaging _Imaging;
        private readonly IEventAggregator _EventAggregator;
        private readonly ThemingConfiguration _ThemingConfiguration;
        /// <summary>
        /// Set once in the constructor; it selects both the configuration list used by Initialize
        /// and the subdirectory returned by GetImageDirectory.
        /// </summary>
        private readonly ImageConfigurationTypes _ImageConfigurationType;

        /// <summary>
        /// Stays null until Initialize or the public CreateViewModelsFromConfiguration overload
        /// assigns it. SaveImages and LoadImages check for null before using it.
        /// </summary>
        private ObservableCollection<StringResourceViewModel> _ImageSelectionViewModels;
        public ICommand BrowseCommand { get; set; }

        public ThemingConfiguration ThemingConfiguration { get { return _ThemingConfiguration; } }

        public ObservableCollection<StringResourceViewModel> ImageSelectionViewModels
        {
            get { return _ImageSelectionViewModels; }
            private set { SetProperty(ref _ImageSelectionViewModels, value); }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Chains with null dependencies and the Brand category.
        /// </summary>
        public ImageSelectionBaseViewModel()
            : this(null, null, null, null, ImageConfigurationTypes.Brand) { }

        public ImageSelectionBaseViewModel(IApplication application, IImaging imaging, IEventAggregator eventAggregator, ThemingConfiguration themingConfiguration, ImageConfigurationTypes type)
        {
            _Application = application;
            _EventAggregator = eventAggregator;
            _ThemingConfiguration = themingConfiguration;
            _ImageConfigurationType = type;
            _Imaging = imaging;
        }

        /// <summary>
        /// Order matters: the base runs first, then the strings are registered, then the view
        /// models are built from configuration. Once IsInitialized is true, later calls do nothing.
        /// </summary>
        public override void Initialize()
        {
            if(!IsInitialized)
            {
                base.Initialize();

                AddStrings(typeof(DesignTimeStringIDs));

                CreateViewModelsFromConfiguration();

                IsInitialized = true;
            }
        }

        /// <summary>
        /// Acts only after Initialize has run. It clears IsInitialized, so a later Initialize
        /// builds a fresh collection from configuration.
        /// </summary>
        public override void Dispose()
        {
            if(IsInitialized)
            {
                base.Dispose();

                DisposeList(ImageSelectionViewModels);

                IsInitialized = false;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// The base save is awaited before any image is copied, so images land in a folder the base
        /// has already processed; the copying itself runs synchronously.
        /// </summary>
        public override async Task Save(string path)
        {
            await base.Save(path);
            SaveImages(path);
        }

        /// <summary>
        /// The base load completes before images are read, and each accepted file replaces the view
        /// model's current value.
        /// </summary>
        public override async Task Load(string path)
        {
            await base.Load(path);
            LoadImages(path);
        }

        /// <summary>
        /// A null mode is still passed to the base, but the image list's visibility is left
        /// unchanged.
        /// </summary>
        public override void UserMode(UserModes? userMode)
        {
            base.UserMode(userMode);

            if (userMode != null)
            {
                SetVisibilityOnLists(userMode.Value, ImageSelectionViewModels);
            }
        }

        /// <summary>
        /// Copies each selected image into the category folder under its subtype's fixed name,
        /// keeping the source extension. Example: with path C:\Theme and the Install type, a banner
        /// view model whose Value is D:\pics\b.jpg is copied to C:\Theme\Images\Install\banner.jpg.
        /// The folder is not created here, so if it is missing nothing is saved.
        /// </summary>
        private void SaveImages(string path)
        {
            if (path != null)
            {
                //Append our directory
                path = Path.Combine(path, GetImageDirectory());

                //Make sure our directory exists
                if (Directory.Exists(path) && ImageSelectionViewModels != null)
                {
                    //Loop through all viewmodels to set our files
                    foreach(StringResourceViewModel viewModel in ImageSelectionViewModels)
                    {
                        //Make sure the viewmodel is not null and contains a valid key
                        if(viewModel != null && viewModel.IsValidKey() && File.Exists(viewModel.Value))
                        {
                            //Get the filename and extension requirements
                            string fileName = GetFileNameBasedOnSubType(viewModel.SubType);
                            // An empty extension, or a subtype with no file name, skips that
                            // image.
                            string extensionName = Path.GetExtension(viewModel.Value);

                            if(!string.IsNullOrWhiteSpace(fileName) && !string.IsNullOrWhiteSpace(extensionName))
                            {
                                //Create the full path to save
                                string saveToPath = Path.Combine(path, fileName + extensionName);

                                //Make sure that our file isnt already in the path were trying to save to
                                if(!viewModel.Value.Equals(saveToPath, StringComparison.Ordinal))
                                {
                                    //Save the file to our directory
                                    try
                                    {
                                        // Overwrites an existing file of the same name and
                                        // extension.
                                        File.Copy(viewModel.Value, saveToPath, true);

                                        //Remove earlier saves of this subtype that use another extension
                                        foreach (string oldFile in Directory.GetFiles(path))
                                        {
                                            // Base names are compared case-sensitively, while the
                                            // full-path exclusions ignore case. Example: after
                                            // banner.jpg is saved, an older banner.png in the
                                            // folder is deleted, but banner.jpg and the source
                                            // file are kept.
                                            if (Path.GetFileNameWithoutExtension(oldFile).Equals(fileName, StringComparison.Ordinal)
                                                && !oldFile.Equals(saveToPath, StringComparison.OrdinalIgnoreCase)
                                                && !oldFile.Equals(viewModel.Value, StringComparison.OrdinalIgnoreCase))
                                            {
                                                File.Delete(oldFile);
                                            }
                                        }
                                    }
                                    catch{}
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads back what SaveImages wrote, matching files by base name only, so the extension can
        /// differ. If several files share the name, the first one Directory.GetFiles lists is used,
        /// and that order is not defined.
        /// </summary>
        private void LoadImages(string path)
        {
            if (path != null)
            {
                //Append our directory
                path = Path.Combine(path, GetImageDirectory());

                //Make sure our directory exists
                if (Directory.Exists(path) && ImageSelectionViewModels != null)
                {
                    //Get an array of files from our directory
                    string[] files = Directory.GetFiles(path);

                    if (files != null)
                    {
                        //Loop through all viewmodels to set our files
                        foreach (StringResourceViewModel viewModel in ImageSelectionViewModels)
                        {
                            if (viewModel != null && viewModel.IsValidKey())
                            {
                                //Get the filename we are looking for
                                string fileName = GetFileNameBasedOnSubType(viewModel.SubType);

                                //Find the file name we are looking for
                                string foundFile = files.FirstOrDefault(p => p != null && Path.GetFileNameWithoutExtension(p).Equals(fileName, StringComparison.Ordinal));

                                // With no matching file, the view model keeps the value it got
                                // from the application resource.
                                if (!string.IsNullOrWhiteSpace(foundFile))
                                {
                                    // A file that fails validation is skipped without any message,
                                    // unlike SetImage.
                                    if (ValidateImage(foundFile, viewModel.SubType))
                                    {
                                        //Assign the file name to our viewModel
                                        viewModel.Value = foundFile;

                                        // The view model's Value is updated even when there is no
                                        // application to pass the image to.
                                        if (_Application != null)
                                        {
                                            //Assign the file to our application resources
                                            _Application.SetResourceBitmapImage(viewModel.Key, viewModel.Value);

                                            if (viewModel.SubType == SubConfigurationTypes.AppIcon)
                                            {
                                                _Application.SetWindowIcon(viewModel.Value);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any category not handled by the switch leaves images null, which produces an empty
        /// collection. A null configuration or Images object leaves the collection unassigned.
        /// </summary>
        private void CreateViewModelsFromConfiguration()
        {
            if(_ThemingConfiguration != null && _ThemingConfiguration.Images != null)
            {
                List<ResourceConfiguration> images = null;
                switch(_ImageConfigurationType)
                {
                    case ImageConfigurationTypes.Brand:
                        images = _ThemingConfiguration.Images.BrandImages;
                        break;

                    case ImageConfigurationTypes.Icon:
                        images = _ThemingConfiguration.Images.IconImages;
                        break;
                    
                    case ImageConfigurationTypes.Install:
                        images = _ThemingConfiguration.Images.InstallImages;
                        break;
                }

                ImageSelectionViewModels = new ObservableCollection<StringResourceViewModel>(CreateResourceViewModels(images));
            }
        }

        /// <summary>
        /// Keeps only resources that are non-null, have a valid key, and resolve through
        /// TryFindResource to a non-blank string; that string becomes Value. Without an application
        /// the result is empty, not null.
        /// </summary>
        private List<StringResourceViewModel> CreateResourceViewModels(List<ResourceConfiguration> resources)
        {
            List<StringResourceViewModel> viewModels = new List<StringResourceViewModel>();

            if (resources != null && _Application != null)
            {
                foreach(ResourceConfiguration resource in resources)
                {
                    if(resource != null && resource.IsValidKey())
                    {
                        var foundResource = _Application.TryFindResource(resource.Key);
                        if(foundResource != null)
                        {
                            string value = foundResource.ToString();
                            if(!string.IsNullOrWhiteSpace(value))
                            {
                                // The view model carries the resource's configuration type,
                                // subtype and user mode; the subtype later drives file naming and
                                // validation.
                                StringResourceViewModel viewModel = new StringResourceViewModel(resource.ConfigurationType, resource.SubConfigurationType,resource.UserMode)
                                {
                                    Key = resource.Key,
                                    Value = value
                                };
                                viewModels.Add(viewModel);
                            }
                        }
                    }
                }
            }

            return viewModels;
        }

        /// <summary>
        /// Gives the fixed base name used for both saving and loading, so renaming a case here
        /// stops earlier saved files from loading. Subtypes not listed return an empty string,
        /// which makes SaveImages skip them.
        /// </summary>
        private string GetFileNameBasedOnSubType(SubConfigurationTypes type)
        {
            string fileName = string.Empty;
            switch(type)
            {
                //Icons
                case SubConfigurationTypes.TitleIcon:
                    fileName = "TitleIcon";
                    break;

                case SubConfigurationTypes.AppIcon:
                    fileName = "ApplicationIcon";
                    break;

                case SubConfigurationTypes.NoahIcon:
                    fileName = "TransparentIcon";
                    break;

                case SubConfigurationTypes.AccIcon:
                    fileName = "AccessoryIcon";
                    break;

                case SubConfigurationTypes.Splash:
                    //Brands
                    fileName = "SplashImage";
                    break;

                case SubConfigurationTypes.Logo:
                    fileName = "Logo";
                    break;
                
                case SubConfigurationTypes.Noah:
                    fileName = "Noah";
                    break;

                case SubConfigurationTypes.InstallBanner:
                    fileName = "banner";
                    break;

                case SubConfigurationTypes.InstallBannerReversed:
                    fileName = "banner_mirror";
                    break;

                case SubConfigurationTypes.InstallWelcome:
                    fileName = "welcome";
                    break;

                case SubConfigurationTypes.InstallWelcomeReversed:
                    fileName = "welcome_mirror";
                    break;

                case SubConfigurationTypes.InstallSetup:
                    fileName = "setup";
                    break;
            }

            return fileName;
        }

        /// <summary>
        /// Reversed installer subtypes share the specification of their plain form. Subtypes not
        /// listed are rejected.
        /// </summary>
        private bool ValidateImage(string image, SubConfigurationTypes type)
        {
            bool isValid = false;

            switch(type)
            {
                //Icons
                case SubConfigurationTypes.TitleIcon:
                    isValid = _Imaging.ValidateImage(image, ImageSpecifications.TitleIconImageSpecification);
                    break;

                case SubConfigurationTypes.AppIcon:
                    isValid = _Imaging.ValidateImage(image, ImageSpecifications.AppIconImageSpecification);
                    break;

                case SubConfigurationTypes.NoahIcon:
                    isValid = _Imaging.ValidateImage(image, ImageSpecifications.NoahIconImageSpecification);
                    break;

                case SubConfigurationTypes.AccIcon:
                    isValid = _Imaging.ValidateImage(image, ImageSpecifications.AccIconImageSpecification);
                    break;

                //Brands
                case SubConfigurationTypes.Logo:
                    isValid = _Imaging.ValidateImage(image, ImageSpecifications.LogoImageSpecification);
                    break;

                case SubConfigurationTypes.Noah:
                    isValid = _Imaging.ValidateImage(image, ImageSpecifications.NoahImageSpecification);
                    break;

                case SubConfigurationTypes.Splash:
                    isValid = _Imaging.ValidateImage(image, ImageSpecifications.SplashImageSpecification);
                    break;

                //Install
                case SubConfigurationTypes.InstallBanner:
                case SubConfigurationTypes.InstallBannerReversed:
                    isValid = _Imaging.ValidateImage(image, ImageSpecifications.InstallBannerImageSpecification);
                    break;

                case SubConfigurationTypes.InstallWelcome:
                case SubConfigurationTypes.InstallWelcomeReversed:
                    isValid = _Imaging.ValidateImage(image, ImageSpecifications.InstallWelcomeImageSpecification);
                    break;

                case SubConfigurationTypes.InstallSetup:
                    isValid = _Imaging.ValidateImage(image, ImageSpecifications.InstallSetupImageSpecification);
                    break;
            }

            return isValid;
        }

        /// <summary>
        /// Returns a path relative to the save or load folder: Brand and any other unlisted type
        /// give Images, Icon gives Images/Icons, and Install gives Images/Install, joined with the
        /// platform separator by Path.Combine.
        /// </summary>
        public string GetImageDirectory()
        {
            string path = "Images";
            switch (_ImageConfigurationType)
            {
                case ImageConfigurationTypes.Icon:
                    path = Path.Combine(path, "Icons");
                    break;

                case ImageConfigurationTypes.Install:
                    path = Path.Combine(path, "Install");
                    break;
            }

            return path;
        }

        /// <summary>
        /// Replaces the whole collection with view models built from the given list, using the same
        /// filtering as Initialize; IsInitialized is not changed.
        /// </summary>
        public void CreateViewModelsFromConfiguration(List<ResourceConfiguration> images)
        {
            ImageSelectionViewModels = new ObservableCollection<StringResourceViewModel>(CreateResourceViewModels(images));
        }

        /// <summary>
        /// The image is accepted only when the view model is present and has a valid key, an
        /// imaging service exists, and the file passes its subtype's specification. On acceptance
        /// the value is stored and applied to the application. Otherwise the caller's message is
        /// shown in an error dialog.
        /// </summary>
        public virtual void SetImage(StringResourceViewModel viewModel, string image, MessageViewModel messageViewModel)
        {
            bool isValid = false;
            if(viewModel != null && viewModel.IsValidKey() && _Imaging != null && ValidateImage(image, viewModel.SubType))
            {
                viewModel.Value = image;

                if(_Application != null)
                {
                    _Application.SetResourceBitmapImage(viewModel.Key, viewModel.Value);

                    if(viewModel.SubType == SubConfigurationTypes.AppIcon)
                    {
                        _Application.SetWindowIcon(viewModel.Value);
                    }
                }

                isValid = true;
            }

            // A null message means a rejected image is dropped silently.
            if(!isValid && messageViewModel != null)
            {
                // Only the button text is set here; the message's title and state come from the
                // caller.
                messageViewModel.ButtonTitle = DesignTimeStringIDs.OK.Item2;

                if (_EventAggregator != null)
                {
                    GenericDialogViewModel genericDialogViewModel = new GenericDialogViewModel
                    {
                        Title = DesignTimeStringIDs.ImageErrorTitle.Item2,
                        Content = messageViewModel
                    };

                    // Handing the dialog off as an event leaves its display to whichever
                    // subscriber listens for it; without an aggregator nothing is shown.
                    _EventAggregator.GetEvent<ShowGenericDialogViewEvent>().Publish(genericDialogViewModel);
                }
            }
        }
        #endregion

        #region DesignTimeStringIDs
        /// <summary>
        /// Registered in Initialize. OK and ImageErrorTitle supply the button and title of the
        /// error dialog in SetImage.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, XPlatform.Common.ObjectName> Title = new Tuple<string, XPlatform.Common.ObjectName>("Title", new XPlatform.Common.ObjectName(-1, "Please upload the images you would like to be used in the software."));
            public static readonly Tuple<string, XPlatform.Common.ObjectName> Browse = new Tuple<string, XPlatform.Common.ObjectName>("Browse", new XPlatform.Common.ObjectName(-1, "Browse"));
            public static readonly Tuple<string, XPlatform.Common.ObjectName> ImageErrorTitle = new Tuple<string, XPlatform.Common.ObjectName>("ImageErrorTitle", new XPlatform.Common.ObjectName(-1, "Image Error"));
            public static readonly Tuple<string, XPlatform.Common.ObjectName> OK = new Tuple<string, XPlatform.Common.ObjectName>("OK", new XPlatform.Common.ObjectName(-1, "OK"));
        }
        #endregion
    }
}
