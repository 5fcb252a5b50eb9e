using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using System;
using System.Collections.ObjectModel;

namespace CyveZo.Fuse2.UI.FeaturesModels
{
    /// <summary>
    /// Feature model class for classifier feature
    /// </summary>
    public class SingleSideClassifierFeature : SingleSideFeature
    {
        #region EVENTS
        public delegate void FeatureValueIndexChangedEventHandler(SingleSideClassifierFeature sender, EarSide side, int newIndex);

        public event FeatureValueIndexChangedEventHandler OnFeatureValueIndexChanged;
        #endregion EVENTS

        #region MEMBERS
        /// <summary>
        /// Field for the <see cref="LabelTexts"/> property.
        /// </summary>
        private ObservableCollection<ObjectName> _LabelTexts;

        /// <summary>
        /// Field for the <see cref="Minimum"/> property.
        /// </summary>
        private int _Minimum;

        /// <summary>
        /// Field for the <see cref="Maximum"/> property.
        /// </summary>
        private int _Maximum;

        /// <summary>
        /// Field for the <see cref="ClassifierValue"/> property.
        /// </summary>
        private int _ClassifierValue;

        /// <summary>
        /// Field for the <see cref="Classifier"/> property.
        /// </summary>
        private IFeatureValue _Classifier;

        /// <summary>
        /// Member holding the classifier id
        /// </summary>
        private string _ClassifierID;

        /// <summary>
        /// The default class value for class analyzer
        /// </summary>
        private int _DefaultValue;

        /// <summary>
        /// The original value
        /// </summary>
        /// <remarks>Sim tool does not support resetting of automatic analyzer.</remarks>
        private int _OriginalValue;
        #endregion MEMBERS

        #region PROPERTIES
        /// <summary>
        /// Gets or sets the label texts.
        /// </summary>
        /// <value>The label texts.</value>
        public ObservableCollection<ObjectName> LabelTexts
        {
            get
            {
                return _LabelTexts;
            }

            set
            {
                this.SetProperty(ref _LabelTexts, value);
            }
        }

        /// <summary>
        /// Gets or sets the minimum.
        /// </summary>
        /// <value>The minimum.</value>
        public int Minimum
        {
            get
            {
                return _Minimum;
            }

            set
            {
                this.SetProperty(ref _Minimum, value);
            }
        }

        /// <summary>
        /// Gets or sets the maximum.
        /// </summary>
        /// <value>The maximum.</value>
        public int Maximum
        {
            get
            {
                return _Maximum;
            }

            set
            {
                this.SetProperty(ref _Maximum, value);
            }
        }

        /// <summary>
        /// Gets or sets the classifier value.
        /// </summary>
        /// <value>The classifier value.</value>
        public int ClassifierValue
        {
            get
            {
                return _ClassifierValue;
            }

            set
            {
                // Same-value writes do nothing, so SetToOriginal or SetToDefault at the current
                // value raises no event.
                if (_ClassifierValue != value)
                {
                    this.SetProperty(ref _ClassifierValue, value);
                    // Raises the event only after initialization; values set during construction
                    // are not reported.
                    this.FeatureValueIndexChanged(_ClassifierValue);
                }
            }
        }

        /// <summary>
        /// Gets or sets the classifier.
        /// </summary>
        /// <value>The classifier.</value>
        public IFeatureValue Classifier
        {
            get
            {
                return _Classifier;
            }
            set
            {
                _Classifier = value;
            }
        }

        /// <summary>
        /// Gets the classifier id
        /// </summary>
        public string ClassifierID
        {
            get { return _ClassifierID; }
            private set { _ClassifierID = value; }
        }

        /// <summary>
        /// Gets the default value the value from classifier feature value instance. 
        /// </summary>
        /// <remarks>
        /// There is no current request for storing the default value in the mnemonics so we are storing it in the new classifier value instance.
        /// We store it in the value (not in the custom properties) to allow for updates of the classifier value using the fitting software.
        /// </remarks>
        /// <value>The default.</value>
        public int DefaultValue
        {
            get { return _DefaultValue; }
            private set { _DefaultValue = value; }
        }


        /// <summary>
        /// Gets or sets the original value.
        /// </summary>
        /// <value>The original value.</value>
        public int OriginalValue
        {
            get { return _OriginalValue; }
            set { _OriginalValue = value; }
        }
        #endregion PROPERTIES

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="SingleSideClassifierFeature"/> class.
        /// </summary>
        /// <param name="side">The side this feature affects.</param>
        /// <param name="feature">The undelying feature</param>
        /// <param name="classifier">The current classifier value</param>
        /// <param name="featuresHandler">Fitting features handler</param>
        /// <param name="logger">The logger.</param>
        /// <param name="stringService">Used to fetch localized strings for feature values, display friendly names etc.</param>
        /// <param name="minimum">The label text minimum</param>
        /// <param name="maximum">The label text maximum</param>
        public SingleSideClassifierFeature(EarSide side, IFeature feature, IFeatureValue classifier, IFittingAPIFeaturesHandler featuresHandler, IFittingAPISessionPropertiesHandler sessionHandler, ICyveZoLogger logger, IStringServiceManager stringService, int minimum, int maximum)
            : base(side, feature, featuresHandler, sessionHandler, logger, stringService)
        {
            // Checked before anything else so a reversed range never reaches label building.
            if (minimum > maximum)
            {
                Logger.Log("Minimum is higher that Maximum", Category.Exception);
                throw new ArgumentException("Minimum classifier value > Maximum classifier value");
            }
            // A null classifier is rejected here because InitializeFeature reads its
            // FeatureValueId without a check.
            if (classifier == null)
            {
                Logger.Log("Null classifier found", Category.Exception);
                throw new ArgumentException("Null argument in SingleSideClassifierFeature");
            }
            this.InitializeFeature(classifier, minimum, maximum);
        }
        #endregion Constructors

        #region FEATUREMODELLOGIC
        /// <summary>
        /// Initialize the feature
        /// </summary>
        /// <param name="classifier">The classifier</param>
        /// <param name="minimum">The min limit</param>
        /// <param name="maximum">The max limit</param>
        private void InitializeFeature(IFeatureValue classifier, int minimum, int maximum)
        {
            _IsInitialized = false;

            this.Classifier = classifier;
            this.ClassifierID = this.Classifier.FeatureValueId;

            // Name and default are only taken when the value is the concrete FeatureValue;
            // otherwise DefaultValue stays 0.
            if (this.Classifier is FeatureValue ClassifierValue)
            {
                ClassifierValue.FeatureValueName = this.StringService.GetString(ClassifierValue.FeatureValueStringId);
                DefaultValue = ClassifierValue.DefaultValue;
            }

            this.Minimum = minimum;
            this.Maximum = maximum;

            SetLabelTexts();

            _IsInitialized = true;
        }

        /// <summary>
        /// Sets the label texts.
        /// </summary>
        private void SetLabelTexts()
        {
            LabelTexts = new ObservableCollection<ObjectName>();

            // The upper bound is inclusive: minimum 1 and maximum 5 give labels "1" to "5", as
            // Maximum suggests.
            for (int i = this.Minimum; i <= this.Maximum; i++)
            {
                // The labels carry only the number text; the 0 is the same for all.
                LabelTexts.Add(new ObjectName(0, i.ToString()));
            }
        }

        /// <summary>
        /// Classifiers the value indexes changed.
        /// </summary>
        private void FeatureValueIndexChanged(int featureValueIndex)
        {
            if (_IsInitialized)
            {
                this.Logger.Log("Classifier value changed. Side:" + this.Side.ToString() + ", ID: " + this.FeatureID + ", Value:" + _ClassifierValue.ToString(), Category.Info);
                OnFeatureValueIndexChanged?.Invoke(this, this.Side, featureValueIndex);
            }
        }

        /// <summary>
        /// Set value back to original
        /// </summary>
        public void SetToOriginal()
        {
            // OriginalValue is never set in this class, so it is 0 unless the caller assigns it
            // first.
            ClassifierValue = OriginalValue;
        }

        /// <summary> Set value back to default </summary>
        public void SetToDefault()
        {
            ClassifierValue = DefaultValue;
        }

        #endregion FEATUREMODELLOGIC
    }
}
