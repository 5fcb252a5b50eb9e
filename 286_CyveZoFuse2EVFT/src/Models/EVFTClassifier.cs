using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using Prism.Mvvm;


using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveZo.Fuse3.Presentation.Commands;

namespace CyveZo.Fuse2.EVFT.Models
{
    /// <summary>
    /// Represents a vocal frequency trainer Classifier object for a specific feature value.
    /// </summary>
    public class EVFTClassifier : BindableBase
    {
        #region Fields
        /// <summary>
        /// Class to call framework getters and setters with.
        /// </summary>
        private readonly FeatureValue _ClassifierOnFramework;

        /// <summary>
        /// Action to send the classifier value to the framework.
        /// </summary>
        private Func<int, string, EarSide, Task> _ChangeFeatureValue;

        /// <summary>
        /// A logger instance
        /// </summary>
        private readonly ICyveZoLogger _Logger;

        private ObjectName _Name;
        private int _Value;
        private string _AutomationId = string.Empty;
        #endregion

        #region Properties

        /// <summary>
        /// Stays false until the collection copies device data in; SetValue checks it before
        /// sending.
        /// </summary>
        public bool IsInitialized { get; set; } // Needed to know if the slider is already initialized.
        public string ID { get; set; }

        /// <summary>
        /// Type of EVFT type of Classifier.
        /// </summary>
        public ObjectName Name
        {
            get
            {
                return _Name;
            }
            set
            {

                SetProperty(ref _Name, value);
            }
        }

        /// <summary>
        /// Value of EVFT of Classifier.
        /// </summary>
        public int Value
        {
            get
            {
                return _Value;
            }

            set
            {
                SetProperty(ref _Value, value);
            }
        }

        /// <summary>
        /// Default value of EVFT Classifier.
        /// </summary>
        public int DefaultValue { get; private set; }

        /// <summary>
        /// Min value of EVFT of Classifier.
        /// </summary>
        public int MinValue { get; private set; }

        /// <summary>
        /// Max value of EVFT of Classifier.
        /// </summary>
        public int MaxValue { get; private set; }

        /// <summary>
        /// Which Ear this classifier belongs to
        /// </summary>
        public EarSide Side { get; private set; }


        /// <summary>
        /// If the classifier is available or not for the current program
        /// </summary>
        public bool IsAvailable { get; private set; }


        public string AutomationId
        {
            get => _AutomationId;
            set => SetProperty(ref _AutomationId, value);
        }


        /// <summary>
        /// Command to execute when the text box looses focus
        /// </summary>
        public ICommand ValueChangedCommand { get; }
        #endregion

        #region ctor

        /// <summary>
        /// Ctor for the classifier if we dont have the program related data
        /// </summary>
        public EVFTClassifier()
        {
            IsAvailable = false;
        }

        /// <summary>
        /// Ctor for the client framework classifier object.
        /// </summary>
        /// <param name="changeFeatureValue">Delegate to send the classifier value to the framework.</param>
        public EVFTClassifier(ICyveZoLogger logger, Func<int, string, EarSide, Task> changeFeatureValue, IFittingAPIFeaturesHandler featuresHandler, EarSide side, FeatureValue classifierOnFramework, int min, int max)
        {
            // Fails before any field is set, so a classifier without framework data is never
            // half-built; the error is logged first when a logger exists.
            if (classifierOnFramework == null)
            {
                logger?.Log("Couldn`t get classifier on framework", Category.Error);
                throw new ArgumentNullException("Couldn`t get classifier on framework");
            }

            _Logger = logger;
            _ChangeFeatureValue = changeFeatureValue;
            _ClassifierOnFramework = classifierOnFramework;
            Side = side;

            MaxValue = max;
            MinValue = min;

            ID = _ClassifierOnFramework.FeatureValueId;

            Name = _ClassifierOnFramework.FeatureValueName;

            // Only the default comes from the framework here; Value stays 0 until the owning
            // collection calls Initialize.
            SetInitialValue();

            // Set last, after all fields are in place, so later Value changes may reach the
            // framework.
            IsAvailable = true;

            // The command does nothing on execute; it exists so AutomationId changes can be passed
            // to it for analytics.
            ValueChangedCommand = new AnalyticsDelegateCommand(() => { }, string.Empty);

        }



        /// <summary>
        /// Runs after the base raises the event, so listeners see the new Value before it is sent.
        /// Async void means a failure in SetValue is not observed by the caller of the setter.
        /// </summary>
        protected override async void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
            if (args.PropertyName == nameof(Value))
            {
                // The parameterless constructor leaves IsAvailable false, so a placeholder
                // classifier never forwards changes to the framework.
                if (IsAvailable)
                {
                    await SetValue();
                }
            }
            else if (args.PropertyName == nameof(AutomationId))
            {
                (ValueChangedCommand as AnalyticsDelegateCommandBase)?.UpdateAutomationId(_AutomationId);
            }
        }

        #endregion

        #region Private methods

        private void SetInitialValue()
        {
            DefaultValue = _ClassifierOnFramework.DefaultValue;
        }

        /// <summary>
        /// Sets Property Value In Framework Documents and Collection.
        /// </summary>
        /// <returns></returns>
        private async Task SetValue()
        {
            // Values assigned before IsInitialized is set, including those made while the
            // collection loads device data, are kept locally and not sent back.
            if (_ChangeFeatureValue != null && IsInitialized)
            {
                await _ChangeFeatureValue(_Value, ID, Side);
            }
        }

        #endregion
    }
}
