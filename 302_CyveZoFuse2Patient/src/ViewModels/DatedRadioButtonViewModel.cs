/*
 * Represents one dated radio button in the audiogram-change dialog, tied to an ear and an
 * audiogram option type. Selecting it raises the option through the shared AudiogramChangeContext,
 * and the ear's side view model and the dialog react to that event. The button is enabled only
 * when it was given a creation date.
 */
using Prism.Commands;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.Patient.Models.AudiogramChange;
using CyveZo.Fuse2.Patient.Support;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.Patient.ViewModels
{
    public class DatedRadioButtonViewModel : Prism.Mvvm.BindableBase
    {
        private AudiogramViewModel _AudiogramChartViewModel;
        private AudiogramOptionViewModel _AudiogramOptionViewModel;

        private EarSide _Side;
        public EarSide Side
        {
            get => _Side;
            set => SetProperty(ref _Side, value);
        }

        public AudiogramOptionType AudiogramType { get; }

        private ObjectName _AudiogramCreationDate;
        public ObjectName AudiogramCreationDate
        {
            get => _AudiogramCreationDate;
            set
            {
                SetProperty(ref _AudiogramCreationDate, value);
            }
        }

        private ObjectName _AudiogramCaption;
        public ObjectName AudiogramCaption
        {
            get => _AudiogramCaption;
            set
            {
                SetProperty(ref _AudiogramCaption, value);
            }
        }

        private bool _IsSelected;
        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                // SetProperty returns false for an unchanged value, so reselecting a button that
                // is already selected raises nothing.
                if (SetProperty(ref _IsSelected, value))
                {
                    OnSelected();
                }
            }
        }

        /// <summary>
        /// Defaults to true, but the constructor overrides it from the date.
        /// </summary>
        private bool _IsEnabled = true;
        public bool IsEnabled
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



        private AudiogramChangeContext _AudiogramContext;
        public AudiogramChangeContext AudiogramContext
        {
            get => _AudiogramContext;
            set => SetProperty(ref _AudiogramContext, value);
        }

        /// <summary>
        /// Backing fields are written directly, so no PropertyChanged is raised for the initial
        /// date, caption or enabled state. A null audiogramDate yields a disabled button.
        /// </summary>
        public DatedRadioButtonViewModel(EarSide side, ObjectName audiogramDate, ObjectName audiogramCaption, AudiogramChangeContext audiogramContext, AudiogramOptionType audiogramType, AudiogramViewModel audiogramChartViewModel, AudiogramOptionViewModel audiogramOptionViewModel)
        {
            _AudiogramCreationDate = audiogramDate;
            _AudiogramCaption = audiogramCaption;

            Side = side;

            _AudiogramContext = audiogramContext;
            AudiogramType = audiogramType;

            _AudiogramChartViewModel = audiogramChartViewModel;
            _AudiogramOptionViewModel = audiogramOptionViewModel;
            _IsEnabled = AudiogramCreationDate != null;
        }

        /// <summary>
        /// Only a change to selected raises the context event; deselection is silent, so the
        /// context learns of a change only from the newly selected button.
        /// </summary>
        private void OnSelected()
        {
            if (IsSelected)
            {
                _AudiogramContext.RaiseAudiogramOptionChanged(Side, AudiogramType);
            }
        }
    }
}
