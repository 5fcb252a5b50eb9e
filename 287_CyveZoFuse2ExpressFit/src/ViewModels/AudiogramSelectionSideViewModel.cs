/*
 * Builds the part of the audiogram choice for one ear: a label naming the ear, a combo box of the
 * audiograms the session holds for that ear, and a chart that draws the chosen curve. Side must be
 * set before Initialize runs. Initialize creates the label, then the options, then the chart, and
 * last records whether the in-situ curve is chosen. Picking another combo box item runs
 * OnAudiogramOptionSelected, which refreshes IsInsituSelected and redraws the chart. The combo
 * box's selected item is the shared state that both the chart and the in-situ flag read.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Commands;
using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.IconPack;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
using BaseViewModel = CyveZo.Fuse3.Presentation.BaseViewModel;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    public class AudiogramSelectionSideViewModel : BaseViewModel, IAudiogramSelectionSideViewModel
    {
        /// <summary>
        /// Keys registered through AddStrings and resolved with GetString.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Title = "5849";
            public const string Exit = "2937";
            public const string RightEar = "7569";
            public const string LeftEar = "7570";
            public const string InSitu = "5854";
            public const string SessionAudiogram = "11397";
            public const string ConventionalAudiogram = "5847";
        }

        private IStatemachinePresentationFactory _PresentationFactory;
        private IFittingAPISessionPropertiesHandler _SessionHandler;
        private IBindableFactory _BindableFactory;
        private IComponentFactory _ComponentFactory;

        public IBindableSimpleComboBoxViewModel<AudiogramOptionViewModel> AudiogramOptionsComboBoxViewModel { get; set; }
        public IAudiogramChartViewModel AudiogramChartViewModel { get; set; }
        public EarSide Side { get; set; }
        public IBindableContentControlViewModel<ILayoutViewModel> SideLabel { get; set; }
        /// <summary>
        /// True only while the selected option's curve has type AC_insitu. The parent screen reads
        /// it on Continue to choose the audiogram type for this ear.
        /// </summary>
        public bool IsInsituSelected { get; private set; }

        public AudiogramSelectionSideViewModel(IStringServiceManager stringService,
                                               IStatemachinePresentationFactory presentationFactory,
                                               IFittingAPISessionPropertiesHandler sessionHandler,
                                               IBindableFactory bindableFactory,
                                               IComponentFactory componentFactory) : base(stringService, null)
        {
            _SessionHandler = sessionHandler;
            _BindableFactory = bindableFactory;
            _ComponentFactory = componentFactory;
            _PresentationFactory = presentationFactory;
        }

        public override void Initialize()
        {
            base.Initialize();
            // The parent screen assigns Side in SetSideViewModels, and it has to happen first. The
            // enum's default value counts as unset and throws.
            if (Side == default(EarSide))
            {
                throw new System.InvalidOperationException("EarSide is not set");
            }
            AddStrings(typeof(RuntimeStrings));
            SetupSideLabel();
            // The options must be built before the chart, because SetupAudiogramChart reads the
            // combo box's selection and enabled state.
            SetupAudiogramOptions();
            SetupAudiogramChart();
            // Sets the flag for the item chosen during setup; later changes go through
            // OnAudiogramOptionSelected.
            UpdateIsInsituSelected();
        }

        private void SetupSideLabel()
        {
            var layoutViewModel = _PresentationFactory.CreateLayoutViewModel(LayoutTypes.Information);
            // Any Side other than Left gets the right-ear text.
            layoutViewModel.Title.Text = Side == EarSide.Left ? GetString(RuntimeStrings.LeftEar) : GetString(RuntimeStrings.RightEar);
            layoutViewModel.Title.FontSize = FontSize.H3;
            layoutViewModel.Thumbnail.Content = IconTypes.EarRight;
            layoutViewModel.Thumbnail.SetWidth(MaterialAllSizes.Size6);
            SideLabel = _PresentationFactory.CreateBindableContentControlViewModel(layoutViewModel);
        }

        private void SetupAudiogramOptions()
        {
            AudiogramOptionsComboBoxViewModel = _BindableFactory.CreateBindableSimpleComboBoxViewModel<AudiogramOptionViewModel>();
            var audiogramOptions = GetAudiogramOptions();
            // With no stored audiogram the box stays empty and disabled and has no selection
            // command, and SetupAudiogramChart then disables the chart to match.
            if (audiogramOptions.Any())
            {
                AudiogramOptionsComboBoxViewModel.SelectionChangedCommand = new DelegateCommand(OnAudiogramOptionSelected);
                AudiogramOptionsComboBoxViewModel.Tag = Side;
                foreach (var audiogramOption in audiogramOptions)
                {
                    var audiogramOptionViewModel = _PresentationFactory.CreateContent(audiogramOption);
                    audiogramOptionViewModel.DisplayContent = audiogramOption.Name;
                    AudiogramOptionsComboBoxViewModel.AddItem(audiogramOptionViewModel);
                }
                // Preselects the first option: the session audiogram when conventional data
                // exists, otherwise the in-situ one.
                AudiogramOptionsComboBoxViewModel.SelectedItem = AudiogramOptionsComboBoxViewModel.ItemsSource.FirstOrDefault();
            }
            else
            {
                AudiogramOptionsComboBoxViewModel.IsEnabled = false;
            }
        }

        /// <summary>
        /// Returns zero, one or two options in a fixed order: first the conventional AC curve,
        /// labelled as the session audiogram, then the in-situ AC curve. Each is added only when it
        /// has data. If the session holds no audiogram for this ear, the list is empty.
        /// </summary>
        private IEnumerable<AudiogramOptionViewModel> GetAudiogramOptions()
        {
            var audiogramOptions = new List<AudiogramOptionViewModel>();
            if (_SessionHandler.HasAudiogramForSide(Side, false))
            {
                var audiogram = _SessionHandler.GetAudiogramForSide(Side);

                if (audiogram.HasConventionalData())
                {
                    audiogramOptions.Add(new AudiogramOptionViewModel(GetString(RuntimeStrings.SessionAudiogram), audiogram.GetConventionalACCurve()));
                }
                // The null-conditional check makes a missing in-situ curve count as having no data
                // instead of throwing.
                if (audiogram.GetInSituACCurve()?.HasData() == true)
                {
                    audiogramOptions.Add(new AudiogramOptionViewModel(GetString(RuntimeStrings.InSitu), audiogram.GetInSituACCurve()));
                }
            }
            return audiogramOptions;
        }

        private void SetupAudiogramChart()
        {
            AudiogramChartViewModel = _PresentationFactory.CreateAudiogramChartViewModel();
            AudiogramChartViewModel.Side = Side;
            AudiogramChartViewModel.Initialize();
            UpdateChartWithSelectedAudiogram();
            // Mirrors the combo box, so with no options both controls are disabled.
            AudiogramChartViewModel.IsEnabled = AudiogramOptionsComboBoxViewModel.IsEnabled;
        }

        private void OnAudiogramOptionSelected()
        {
            UpdateIsInsituSelected();
            UpdateChartWithSelectedAudiogram();
        }

        private void UpdateChartWithSelectedAudiogram()
        {
            // Content is the AudiogramOptionViewModel that carries the option's name and curve.
            var selectedOption = AudiogramOptionsComboBoxViewModel.SelectedItem?.Content;
            // The chart receives a one-element collection here; with nothing selected, that
            // element is null.
            AudiogramChartViewModel.UpdateCurves(new System.Collections.ObjectModel.ObservableCollection<ICurve> { selectedOption?.Curve });
        }

        private void UpdateIsInsituSelected()
        {
            var selectedOption = AudiogramOptionsComboBoxViewModel.SelectedItem?.Content;
            // No selection or no curve gives false, because the null-propagated type does not
            // equal AC_insitu.
            IsInsituSelected = selectedOption?.Curve?.Type == XPlatform.Curves.AudiogramCurveType.AC_insitu;
        }
    }
}
