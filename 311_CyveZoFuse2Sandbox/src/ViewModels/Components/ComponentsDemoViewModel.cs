/*
 * Builds a demo table of UI components: each row pairs a label with one or two sample view models
 * that the component, bindable and presentation factories create and then configure. Initialize
 * runs the build once by calling AddSampleControls. That method replaces ComponentsList with a new
 * collection and calls one Add method per row, in a fixed order, so the row order in the table is
 * the call order. Each Add method creates fresh view models, sets their titles, content,
 * thumbnails and children, wraps them in a Tuple and appends that tuple. Dispose clears the
 * initialized flag, so a later Initialize would build the list again.
 */
using System;
using System.Collections.ObjectModel;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.Fuse2.Sandbox.ViewModels.Components
{
    /// <summary>
    /// Rows are stored as plain objects, so the list can hold tuples of different type arguments
    /// and arity side by side: a three-string header, Tuple&lt;string, T, T&gt; rows with two
    /// samples, and Tuple&lt;string, T&gt; rows with one.
    /// </summary>
    public class ComponentsDemoViewModel : BaseViewModel
    {
        #region Private Properties

        /// <summary>
        /// The factories are assigned only in the constructor, and every sample view model in the
        /// list comes from one of them rather than from a direct constructor call.
        /// </summary>
        private readonly IBindableFactory      _BindableFactory;
        private readonly IPresentationFactory  _PresentationFactory;
        private readonly IComponentFactory     _ComponentFactory;
        private readonly IStringServiceManager _StringService;

        private bool _Is;
        /// <summary>
        /// Null until Initialize first runs AddSampleControls, which assigns a new collection
        /// through the public setter before adding any row.
        /// </summary>
        private ObservableCollection<object> _ComponentsList;
        #endregion

        #region Public Properties

        public bool Is
        {
            get => _Is;
            set => SetProperty(ref _Is, value);
        }

        /// <summary>
        /// The setter goes through SetProperty, so replacing the whole collection goes through the
        /// base class's change handling, while later Add calls change the same instance in place.
        /// </summary>
        public ObservableCollection<object> ComponentsList
        {
            get => _ComponentsList;
            set => SetProperty(ref _ComponentsList, value);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Only stores the four dependencies; nothing is created here, so ComponentsList stays null
        /// until Initialize is called.
        /// </summary>
        public ComponentsDemoViewModel(IStringServiceManager stringService,
                                        IPresentationFactory presentationFactory,
                                        IComponentFactory componentFactory,
                                        IBindableFactory bindableFactory) : base()
        {
            _PresentationFactory    = presentationFactory;
            _ComponentFactory       = componentFactory;
            _BindableFactory        = bindableFactory;
            _StringService          = stringService;
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Guarded by IsInitialized, so the rows are built only on the first call, or on the first
        /// call after Dispose has reset the flag; repeated calls leave the existing list untouched.
        /// </summary>
        public override void Initialize()
        {
            if(!IsInitialized)
            {
                // The base initialization runs before the flag is set and before any row is built,
                // so the rows are added only after it has finished.
                base.Initialize();
                IsInitialized = true;
                // Runs after IsInitialized is already true, so a nested call back into Initialize
                // during the build would find the flag set and do nothing.
                AddSampleControls();
            }
        }

        /// <summary>
        /// Every Add method after the first call depends on the collection created here; calling
        /// any of them before this line would add to a null reference.
        /// </summary>
        private void AddSampleControls()
        {
            // A new instance rather than a Clear, so each build starts from an empty list even if
            // an earlier one was filled.
            ComponentsList = new ObservableCollection<object>();
            // The header must be added first so it lands at index 0, above every component row.
            AddHeaderRow();
            AddLayoutViewModel();
            AddLayoutContentViewModel();
            AddLayoutContentObjectViewModel();
            AddItemsViewModel();
            AddObjectItemsViewModel();
            AddLayoutContentItemsViewModel();
            AddLayoutContentObjectItemsViewModel();
            AddActionItemViewModel();
            AddActionItemContentViewModel();
            AddObjectActionItemViewModel();
            AddProgressComponent();
            AddFullNameViewModel();
            AddSerialNumberViewMode();
            AddDetectableReceiverViewModel();
            AddHearingInstrumentViewModel();
            AddFooterViewModel();
        }

        /// <summary>
        /// The header is a Tuple&lt;string, string, string&gt; holding three column captions,
        /// unlike the data rows, whose second and third items are view models.
        /// </summary>
        private void AddHeaderRow()
        {
            var header = new Tuple<string, string, string>("Name of Component", "Description of Component", "Sample of Component");
            ComponentsList.Add(header);
        }

        /// <summary>
        /// Both samples get the same setup except for the title text: the second uses a long
        /// sentence, which shows the layout with a title that runs longer than the first.
        /// </summary>
        private void AddLayoutViewModel()
        {
            var layoutViewModel = _ComponentFactory.CreateLayoutViewModel();
            layoutViewModel.Title.Text                   = "Title Text";
            layoutViewModel.Title.VerticalAlignment      = VerticalAlignment.Center;
            layoutViewModel.Thumbnail.Content            = ProgressStates.Progress;
            // Set on both samples so the thumbnail's size is restricted to the title, as the
            // flag's name states.
            layoutViewModel.IsThumbnailSizeRestrictedToTitle = true;

            var layoutViewModel2 = _ComponentFactory.CreateLayoutViewModel();
            layoutViewModel2.Title.Text                  = "Please inform the patient that the calibration tone may be load.";
            layoutViewModel2.Title.VerticalAlignment     = VerticalAlignment.Center;
            layoutViewModel2.Thumbnail.Content           = ProgressStates.Progress;
            layoutViewModel2.IsThumbnailSizeRestrictedToTitle = true;

            // The first tuple item is the row label; the two layout view models fill the sample
            // columns in the order they were built.
            var tuple = new Tuple<string, ILayoutViewModel, ILayoutViewModel>("layoutViewModel", layoutViewModel, layoutViewModel2);
            ComponentsList.Add(tuple);
        }

        /// <summary>
        /// Uses the string-typed generic layout, so Content is a string; the second sample also
        /// sets a smaller font size, a medium font weight and a Warning thumbnail instead of
        /// Progress.
        /// </summary>
        private void AddLayoutContentViewModel()
        {
            // The type argument <string> fixes the Content type, which is why plain strings can be
            // assigned to Content below.
            var layoutContentViewModel = _ComponentFactory.CreateLayoutContentViewModel<string>();
            layoutContentViewModel.Title.Text                   = "Title Text";
            layoutContentViewModel.Title.VerticalAlignment      = VerticalAlignment.Center;
            layoutContentViewModel.Content                       = "I am the content";
            layoutContentViewModel.Thumbnail.Content            = ProgressStates.Progress;
            layoutContentViewModel.IsThumbnailSizeRestrictedToTitle = true;

            var layoutContentViewModel2 = _ComponentFactory.CreateLayoutContentViewModel<string>();
            layoutContentViewModel2.Title.Text                       = "Product Mismatch";
            layoutContentViewModel2.Title.FontSize                   = FontSize.Small;
            layoutContentViewModel2.Title.FontWeight                 = FontWeight.Medium;
            layoutContentViewModel2.Title.VerticalAlignment          = VerticalAlignment.Center;
            layoutContentViewModel2.Content                          = "Cannot binaurally fit prodcuts with different major firmware versions.";
            layoutContentViewModel2.Thumbnail.Content                = ProgressStates.Warning;
            layoutContentViewModel2.IsThumbnailSizeRestrictedToTitle = true;

            // The row label repeats the generic interface name, including its <string> type
            // argument.
            var tuple = new Tuple<string, ILayoutContentViewModel<string>, ILayoutContentViewModel<string>>("ILayoutContentViewModel<string>", layoutContentViewModel, layoutContentViewModel2);
            ComponentsList.Add(tuple);
        }

        /// <summary>
        /// Mirrors AddLayoutContentViewModel step for step, but with the non-generic object
        /// variant, so Content is assigned strings without a type argument.
        /// </summary>
        private void AddLayoutContentObjectViewModel()
        {
            // Created by its own factory method instead of the generic one, which makes this row's
            // tuple type ILayoutContentObjectViewModel.
            var layoutContentObjectViewModel = _ComponentFactory.CreateLayoutContentObjectViewModel();
            layoutContentObjectViewModel.Title.Text                   = "Title Text";
            layoutContentObjectViewModel.Title.VerticalAlignment      = VerticalAlignment.Center;
            layoutContentObjectViewModel.Content                       = "I am the content";
            layoutContentObjectViewModel.Thumbnail.Content            = ProgressStates.Progress;
            layoutContentObjectViewModel.IsThumbnailSizeRestrictedToTitle = true;

            var layoutContentObjectViewModel2 = _ComponentFactory.CreateLayoutContentObjectViewModel();
            layoutContentObjectViewModel2.Title.Text                       = "Product Mismatch";
            layoutContentObjectViewModel2.Title.FontSize                   = FontSize.Small;
            layoutContentObjectViewModel2.Title.FontWeight                 = FontWeight.Medium;
            layoutContentObjectViewModel2.Title.VerticalAlignment          = VerticalAlignment.Center;
            layoutContentObjectViewModel2.Content                          = "Cannot binaurally fit prodcuts with different major firmware versions.";
            layoutContentObjectViewModel2.Thumbnail.Content                = ProgressStates.Warning;
            layoutContentObjectViewModel2.IsThumbnailSizeRestrictedToTitle = true;

            var tuple = new Tuple<string, ILayoutContentObjectViewModel, ILayoutContentObjectViewModel>("ILayoutContentObjectViewModel", layoutContentObjectViewModel, layoutContentObjectViewModel2);
            ComponentsList.Add(tuple);
        }

        /// <summary>
        /// Two items view models with different element types: one holding two strings, and one
        /// holding two radio button view models, which shows both plain text items and interactive
        /// child controls.
        /// </summary>
        private void AddItemsViewModel()
        {
            var itemsViewModel = _ComponentFactory.CreateItemsViewModel<string>();
            itemsViewModel.AddContent("content 1");
            itemsViewModel.AddContent("content 2");

            // The element type is the radio button interface, so only radio button view models can
            // be added to this list.
            var radioButtonItemsViewModel = _ComponentFactory.CreateItemsViewModel<IBindableSimpleRadioButtonViewModel<string>>();

            var alignmentToggleOption1 = _BindableFactory.CreateBindableSimpleRadioButtonViewModel<string>();
            // Both options share the group name Sample1, so they form one group; the other rows
            // use Sample2 to Sample4, which keeps each row's pair in a separate group.
            alignmentToggleOption1.GroupName = "Sample1";
            // The content control must be assigned before the next line sets Content.Content;
            // reversing the two lines would dereference a null Content.
            alignmentToggleOption1.Content   = _BindableFactory.CreateBindableContentControlViewModel<string>();
            alignmentToggleOption1.Content.Content = "Standard";

            var alignmentToggleOption2 = _BindableFactory.CreateBindableSimpleRadioButtonViewModel<string>();
            alignmentToggleOption2.GroupName = "Sample1";
            alignmentToggleOption2.Content   = _BindableFactory.CreateBindableContentControlViewModel<string>();
            alignmentToggleOption2.Content.Content = "Thin-tube";

            radioButtonItemsViewModel.AddContent(alignmentToggleOption1);
            radioButtonItemsViewModel.AddContent(alignmentToggleOption2);

            // The tuple's type arguments differ between the two samples because the items view
            // models were created with different element types.
            var tuple = new Tuple<string, IItemsViewModel<string>, IItemsViewModel<IBindableSimpleRadioButtonViewModel<string>>>("IItemsViewModel<string>", itemsViewModel, radioButtonItemsViewModel);
            ComponentsList.Add(tuple);
        }

        /// <summary>
        /// Same two samples as AddItemsViewModel, built on the untyped object variant, so strings
        /// and radio button view models both go through the same AddContent call.
        /// </summary>
        private void AddObjectItemsViewModel()
        {
            // The first sample gets two string items, added in the order they should appear.
            var objectItemsViewModel = _ComponentFactory.CreateObjectItemsViewModel();
            objectItemsViewModel.AddContent("content 1");
            objectItemsViewModel.AddContent("content 2");

            // Starts empty; its two radio button items are added further down, after both have
            // been fully set up.
            var objectItemsViewModel2 = _ComponentFactory.CreateObjectItemsViewModel();

            var alignmentToggleOption1 = _BindableFactory.CreateBindableSimpleRadioButtonViewModel<string>();
            // Sample2 keeps this pair separate from the Sample1, Sample3 and Sample4 groups built
            // in the other rows.
            alignmentToggleOption1.GroupName = "Sample2";
            alignmentToggleOption1.Content   = _BindableFactory.CreateBindableContentControlViewModel<string>();
            alignmentToggleOption1.Content.Content = "Standard";

            var alignmentToggleOption2 = _BindableFactory.CreateBindableSimpleRadioButtonViewModel<string>();
            alignmentToggleOption2.GroupName = "Sample2";
            alignmentToggleOption2.Content   = _BindableFactory.CreateBindableContentControlViewModel<string>();
            alignmentToggleOption2.Content.Content = "Thin-tube";

            objectItemsViewModel2.AddContent(alignmentToggleOption1);
            objectItemsViewModel2.AddContent(alignmentToggleOption2);

            var tuple = new Tuple<string, IObjectItemsViewModel, IObjectItemsViewModel>("objectItemsViewModel", objectItemsViewModel, objectItemsViewModel2);
            ComponentsList.Add(tuple);
        }

        /// <summary>
        /// Combines a title, a thumbnail and an items list: the first sample lists two strings
        /// under a Progress thumbnail, and the second lists two radio buttons under a Good
        /// thumbnail with a smaller, medium-weight title.
        /// </summary>
        private void AddLayoutContentItemsViewModel()
        {
            var layoutContentItemsViewModel = _ComponentFactory.CreateLayoutContentItemsViewModel<string>();
            layoutContentItemsViewModel.Title.Text              = "Title Text";
            layoutContentItemsViewModel.Title.VerticalAlignment = VerticalAlignment.Center;
            layoutContentItemsViewModel.Content.AddContent("I am content 1");
            layoutContentItemsViewModel.Content.AddContent("I am content 2");
            layoutContentItemsViewModel.Thumbnail.Content           = ProgressStates.Progress;
            layoutContentItemsViewModel.IsThumbnailSizeRestrictedToTitle = true;

            // The type argument is the radio button interface, so Content here is an items list of
            // radio buttons rather than strings.
            var layoutContentItemsViewModel2 = _ComponentFactory.CreateLayoutContentItemsViewModel<IBindableSimpleRadioButtonViewModel<string>>();
            layoutContentItemsViewModel2.Title.Text              = "Available Conversions";
            layoutContentItemsViewModel2.Title.VerticalAlignment = VerticalAlignment.Center;
            layoutContentItemsViewModel2.Title.FontSize          = FontSize.Small;
            layoutContentItemsViewModel2.Title.FontWeight        = FontWeight.Medium;

            var alignmentToggleOption1 = _BindableFactory.CreateBindableSimpleRadioButtonViewModel<string>();
            // Group Sample3 is unique to this row, so choosing one of these options leaves the
            // radio buttons in other rows unaffected.
            alignmentToggleOption1.GroupName = "Sample3";
            alignmentToggleOption1.Content   = _BindableFactory.CreateBindableContentControlViewModel<string>();
            alignmentToggleOption1.Content.Content = "Standard";

            var alignmentToggleOption2 = _BindableFactory.CreateBindableSimpleRadioButtonViewModel<string>();
            alignmentToggleOption2.GroupName = "Sample3";
            alignmentToggleOption2.Content   = _BindableFactory.CreateBindableContentControlViewModel<string>();
            alignmentToggleOption2.Content.Content = "Thin-tube";

            layoutContentItemsViewModel2.Content.AddContent(alignmentToggleOption1);
            layoutContentItemsViewModel2.Content.AddContent(alignmentToggleOption2);

            // The thumbnail is set after the items are added; these assignments touch different
            // properties, so their order does not change the result.
            layoutContentItemsViewModel2.Thumbnail.Content           = ProgressStates.Good;
            layoutContentItemsViewModel2.IsThumbnailSizeRestrictedToTitle = true;

            var tuple = new Tuple<string, ILayoutContentItemsViewModel<string>, ILayoutContentItemsViewModel<IBindableSimpleRadioButtonViewModel<string>>>("ILayoutContentItemsViewModel<string>", layoutContentItemsViewModel, layoutContentItemsViewModel2);
            ComponentsList.Add(tuple);
        }

        /// <summary>
        /// Object variant of AddLayoutContentItemsViewModel with the same titles, thumbnails and
        /// items; strings and radio buttons both go through the untyped Content.AddContent.
        /// </summary>
        private void AddLayoutContentObjectItemsViewModel()
        {
            var layoutContentObjectItemsViewModel = _ComponentFactory.CreateLayoutContentObjectItemsViewModel();
            layoutContentObjectItemsViewModel.Title.Text              = "Title Text";
            layoutContentObjectItemsViewModel.Title.VerticalAlignment = VerticalAlignment.Center;
            layoutContentObjectItemsViewModel.Content.AddContent("I am content 1");
            layoutContentObjectItemsViewModel.Content.AddContent("I am content 2");
            layoutContentObjectItemsViewModel.Thumbnail.Content           = ProgressStates.Progress;
            layoutContentObjectItemsViewModel.IsThumbnailSizeRestrictedToTitle = true;

            var layoutContentObjectItemsViewModel2 = _ComponentFactory.CreateLayoutContentObjectItemsViewModel();
            layoutContentObjectItemsViewModel2.Title.Text              = "Available Conversions";
            layoutContentObjectItemsViewModel2.Title.VerticalAlignment = VerticalAlignment.Center;
            layoutContentObjectItemsViewModel2.Title.FontSize          = FontSize.Small;
            layoutContentObjectItemsViewModel2.Title.FontWeight        = FontWeight.Medium;

            var alignmentToggleOption1 = _BindableFactory.CreateBindableSimpleRadioButtonViewModel<string>();
            // Sample4 is the last group name in the sequence and is used only in this row.
            alignmentToggleOption1.GroupName = "Sample4";
            alignmentToggleOption1.Content   = _BindableFactory.CreateBindableContentControlViewModel<string>();
            alignmentToggleOption1.Content.Content = "Standard";

            var alignmentToggleOption2 = _BindableFactory.CreateBindableSimpleRadioButtonViewModel<string>();
            alignmentToggleOption2.GroupName = "Sample4";
            alignmentToggleOption2.Content   = _BindableFactory.CreateBindableContentControlViewModel<string>();
            alignmentToggleOption2.Content.Content = "Thin-tube";

            layoutContentObjectItemsViewModel2.Content.AddContent(alignmentToggleOption1);
            layoutContentObjectItemsViewModel2.Content.AddContent(alignmentToggleOption2);

            layoutContentObjectItemsViewModel2.Thumbnail.Content           = ProgressStates.Good;
            layoutContentObjectItemsViewModel2.IsThumbnailSizeRestrictedToTitle = true;

            var tuple = new Tuple<string, ILayoutContentObjectItemsViewModel, ILayoutContentObjectItemsViewModel>("ILayoutContentObjectItemsViewModel", layoutContentObjectItemsViewModel, layoutContentObjectItemsViewModel2);
            ComponentsList.Add(tuple);
        }

        /// <summary>
        /// The one action item row with a single sample: it sets a title and both thumbnails, but
        /// no content.
        /// </summary>
        private void AddActionItemViewModel()
        {
            var actionItemViewModel = _ComponentFactory.CreateActionItemViewModel();

            actionItemViewModel.Title.Text                   = "Title Text";
            actionItemViewModel.Title.VerticalAlignment      = VerticalAlignment.Center;
            // An action item has two separate thumbnails, one for the title and one for the
            // content, each with its own size-restriction flag set below.
            actionItemViewModel.TitleThumbnail.Content = ProgressStates.Progress;
            actionItemViewModel.ContentThumbnail.Content   = ProgressStates.Progress;
            actionItemViewModel.IsTitleThumbnailSizeRestrictedToTitle   = true;
            actionItemViewModel.IsContentThumbnailSizeRestrictedToTitle = true;

            // A two-item tuple, so this row has one sample instead of the two that most rows have.
            var tuple = new Tuple<string, IActionItemViewModel>("actionItemViewModel", actionItemViewModel);
            ComponentsList.Add(tuple);
        }

        /// <summary>
        /// The first sample holds string content; the second holds a combo box view model as
        /// content, which shows an action item wrapping an interactive control.
        /// </summary>
        private void AddActionItemContentViewModel()
        {
            var actionItemViewModel = _ComponentFactory.CreateActionItemViewModel<string>();
            actionItemViewModel.Title.Text                   = "Title Text";
            actionItemViewModel.Title.VerticalAlignment      = VerticalAlignment.Center;
            actionItemViewModel.Content                       = "I am the content";
            actionItemViewModel.TitleThumbnail.Content = ProgressStates.Progress;
            // None is used for the content thumbnail, in contrast to the Progress state on the
            // title thumbnail.
            actionItemViewModel.ContentThumbnail.Content   = ProgressStates.None;
            actionItemViewModel.IsTitleThumbnailSizeRestrictedToTitle   = true;
            actionItemViewModel.IsContentThumbnailSizeRestrictedToTitle = true;

            // The type argument is the combo box interface, which allows the whole combo box view
            // model to be assigned to Content later.
            var actionItemViewModel2 = _ComponentFactory.CreateActionItemViewModel<IBindableSimpleComboBoxViewModel<string>>();
            actionItemViewModel2.Title.Text                   = "Earpiece: ";
            actionItemViewModel2.Title.VerticalAlignment      = VerticalAlignment.Center;
            // The combo box is filled with two content controls before it becomes the action
            // item's content.
            var comboBoxViewModel             = _BindableFactory.CreateBindableSimpleComboBoxViewModel<string>();

            var bindableContentControlViewModel = _BindableFactory.CreateBindableContentControlViewModel<string>();
            bindableContentControlViewModel.DisplayContent = "Open Dome";

            var bindableContentControlViewModel2 = _BindableFactory.CreateBindableContentControlViewModel<string>();
            bindableContentControlViewModel2.DisplayContent = "Tulip Dome";

            comboBoxViewModel.AddItem(bindableContentControlViewModel);
            comboBoxViewModel.AddItem(bindableContentControlViewModel2);
            // The selection is set after both items are added and points to the first one, so the
            // combo box starts out showing "Open Dome".
            comboBoxViewModel.SelectedItem = bindableContentControlViewModel;

            // Assigned only once the combo box has its items and selection, so the action item
            // receives a fully prepared control.
            actionItemViewModel2.Content = comboBoxViewModel;
            actionItemViewModel2.TitleThumbnail.Content = ProgressStates.Progress;
            actionItemViewModel2.ContentThumbnail.Content = ProgressStates.Progress;
            actionItemViewModel2.IsTitleThumbnailSizeRestrictedToTitle = true;
            actionItemViewModel2.IsContentThumbnailSizeRestrictedToTitle = true;

            var tuple = new Tuple<string, IActionItemViewModel<string>, IActionItemViewModel<IBindableSimpleComboBoxViewModel<string>>>("IActionItemViewModel<string>", actionItemViewModel, actionItemViewModel2);
            ComponentsList.Add(tuple);
        }

        /// <summary>
        /// Non-generic counterpart of the first sample in AddActionItemContentViewModel, except
        /// that its content thumbnail shows Progress instead of None.
        /// </summary>
        private void AddObjectActionItemViewModel()
        {
            var actionItemViewModel = _ComponentFactory.CreateObjectActionItemViewModel();
            actionItemViewModel.Title.Text                   = "Title Text";
            actionItemViewModel.Title.VerticalAlignment      = VerticalAlignment.Center;
            actionItemViewModel.Content                       = "I am the content";
            actionItemViewModel.TitleThumbnail.Content = ProgressStates.Progress;
            actionItemViewModel.ContentThumbnail.Content   = ProgressStates.Progress;
            actionItemViewModel.IsTitleThumbnailSizeRestrictedToTitle   = true;
            actionItemViewModel.IsContentThumbnailSizeRestrictedToTitle = true;

            var tuple = new Tuple<string, IObjectActionItemViewModel>("objectActionItemViewModel", actionItemViewModel);
            ComponentsList.Add(tuple);
        }

        /// <summary>
        /// Both progress samples set IsIndeterminate, so neither needs a progress value; they
        /// differ only in title text.
        /// </summary>
        private void AddProgressComponent()
        {
            var progressViewModel = _ComponentFactory.CreateProgressViewModel();
            progressViewModel.Title.Text                   = "Title Text";
            progressViewModel.Title.VerticalAlignment      = VerticalAlignment.Center;
            // Indeterminate mode is set on each sample separately, because each factory call
            // returns a new view model.
            progressViewModel.ProgressBar.IsIndeterminate  = true;

            var progressViewModel1 = _ComponentFactory.CreateProgressViewModel();
            progressViewModel1.Title.Text                   = "Connectings...";
            progressViewModel1.Title.VerticalAlignment      = VerticalAlignment.Center;
            progressViewModel1.ProgressBar.IsIndeterminate  = true;

            var tuple = new Tuple<string, IProgressViewModel, IProgressViewModel>("progressViewModel", progressViewModel, progressViewModel1);
            ComponentsList.Add(tuple);
        }

        /// <summary>
        /// Fills the five name parts: the first sample with their field names as placeholder text,
        /// and the second with a concrete product name, model, form factor, tube and configuration.
        /// </summary>
        private void AddFullNameViewModel()
        {
            var fullNameViewModel = _ComponentFactory.CreateFullNameViewModel();
            fullNameViewModel.Family.Text = "Family";
            fullNameViewModel.Model.Text = "Model";
            fullNameViewModel.FormFactor.Text = "FormFactor";
            fullNameViewModel.Tube.Text = "Tube";
            fullNameViewModel.Configuration.Text = "Configuration";

            var fullNameViewModel1 = _ComponentFactory.CreateFullNameViewModel();
            fullNameViewModel1.Family.Text = "CyveZo Hassium 9";
            fullNameViewModel1.Model.Text = "RT962-DRW";
            fullNameViewModel1.FormFactor.Text = "RIE";
            fullNameViewModel1.Tube.Text = "2";
            fullNameViewModel1.Configuration.Text = "HP";

            var tuple = new Tuple<string, IFullNameViewModel, IFullNameViewModel>("fullNameViewModel", fullNameViewModel, fullNameViewModel1);
            ComponentsList.Add(tuple);
        }

        /// <summary>
        /// Sets the label and the number as two separate text fields; the number is stored as a
        /// string, not as a numeric value.
        /// </summary>
        private void AddSerialNumberViewMode()
        {
            var serialNumberViewModel = _ComponentFactory.CreateSerialNumberViewModel();
            serialNumberViewModel.SerialNumberLabel.Text = "Serial Number: ";
            serialNumberViewModel.SerialNumber.Text      = "348957398";

            var tuple1 = new Tuple<string, ISerialNumberViewModel>("serialNumberViewModel", serialNumberViewModel);
            ComponentsList.Add(tuple1);
        }

        /// <summary>
        /// Configures the sample through SetReceiverData with one ReceiverData value instead of
        /// setting individual properties.
        /// </summary>
        private void AddDetectableReceiverViewModel()
        {
            var detectableReceiverViewModel = _ComponentFactory.CreateDetectableReceiverViewModel();

            // The receiver is described by its type, side, power level and tube length, all given
            // in a single object initializer.
            detectableReceiverViewModel.SetReceiverData(new ReceiverData{ReceiverType = XPlatform.HardwareExtensions.ReceiverType.RIE, Side = TransducerSide.Right, PowerLevel = PowerLevel.Full, TubeLength = 1});

            var tuple = new Tuple<string, IDetectableReceiverViewModel>("detectableReceiverViewModel", detectableReceiverViewModel);
            ComponentsList.Add(tuple);
        }

        private void AddHearingInstrumentViewModel()
        {

        }

        /// <summary>
        /// Builds two footers, each with two buttons from the presentation factory; in both footers
        /// the first button is added with false and the second with true.
        /// </summary>
        private void AddFooterViewModel()
        {
            var footerViewModel = _ComponentFactory.CreateFooterViewModel();

            var footerButtonViewModel1 = _PresentationFactory.CreateFooterButtonViewModel();
            footerButtonViewModel1.SetContent("Primary Button 1");

            var footerButtonViewModel2 = _PresentationFactory.CreateFooterButtonViewModel();
            footerButtonViewModel2.SetContent("Secondary Button 1");

            // Buttons are added in the order they are created, and each call passes its own flag
            // value, so the call order decides which button gets which flag.
            footerViewModel.AddFooterItem(footerButtonViewModel1, false);
            footerViewModel.AddFooterItem(footerButtonViewModel2, true);

            var footerViewModel1 = _ComponentFactory.CreateFooterViewModel();

            var footerButtonViewModel3 = _PresentationFactory.CreateFooterButtonViewModel();
            footerButtonViewModel3.SetContent("Continue");

            var footerButtonViewModel4 = _PresentationFactory.CreateFooterButtonViewModel();
            footerButtonViewModel4.SetContent("Back");

            footerViewModel1.AddFooterItem(footerButtonViewModel3, false);
            footerViewModel1.AddFooterItem(footerButtonViewModel4, true);

            // The generic-looking caption "footerViewModel" labels the row, and the two footers
            // fill the sample columns.
            var tuple = new Tuple<string, IFooterViewModel, IFooterViewModel>("footerViewModel", footerViewModel, footerViewModel1);
            ComponentsList.Add(tuple);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Mirrors Initialize: it acts only when IsInitialized is true, and then resets the flag.
        /// </summary>
        public override void Dispose()
        {
            // A second Dispose call finds the flag false and skips base.Dispose, so the base
            // teardown runs once per initialization.
            if(IsInitialized)
            {
                base.Dispose();
                // Clearing the flag lets a later Initialize pass its guard and rebuild
                // ComponentsList as a new collection.
                IsInitialized = false;
            }
        }

        #endregion
    }
}
