using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.Linq;
using CyveZo.Fuse3.Theme;

namespace CyveZo.Fuse2.UI.FeaturesModels
{
    /// <summary>
    /// Feature Model for a combobox feature with an associated image
    /// </summary>
    public class SingleSideComboFeatureWithImage : SingleSideComboFeature
    {
        #region MEMBERS

        /// <summary>
        /// BeamWidth feature value names and image mapping.
        /// </summary>
        readonly Dictionary<string, Geometries?> _BeamWidthValueAndImageMapping = new Dictionary<string, Geometries?> { { "Narrow", Geometries.DirectionalityHigh }, { "Medium", Geometries.DirectionalityMedium }, { "Wide", Geometries.DirectionalityLow }, { "Automatic", Geometries.DirectionalityAuto } };

        /// <summary>
        /// Field corresponding to <see cref="HasImage"/>.
        /// </summary>
        private bool _HasImage;
        #endregion MEMBERS

        #region PROPERTIES
        /// <summary>
        /// Gets or sets a value indicating whether this featurevalue has an associated image.
        /// </summary>
        public bool HasImage
        {
            get { return _HasImage; }
            set { this.SetProperty(ref _HasImage, value); }
        }

        /// <summary>
        /// Field value for <see cref="FeatureValuesWithImage"/>
        /// </summary>
        private ObservableCollection<Tuple<FeatureValue, Geometries?>> _FeatureValuesWithImage;

        /// <summary>
        /// Gets or sets a list of feature values description linked to an image.
        /// </summary>
        /// <remarks>The only place where the property setter is used is in the constructor.</remarks>
        public ObservableCollection<Tuple<FeatureValue, Geometries?>> FeatureValuesWithImage
        {
            get { return _FeatureValuesWithImage; }
            set { this.SetProperty(ref _FeatureValuesWithImage, value); }
        }

        /// <summary>
        /// Field value for <see cref="FeatureValueWithImage"/>
        /// </summary>
        private Tuple<FeatureValue, Geometries?> _FeatureValueWithImage;

        /// <summary>
        /// Gets or sets a FeatureValue description linked to an image depending on the list of possible <see cref="FeatureValuesWithImage"/>.
        /// </summary>
        public Tuple<FeatureValue, Geometries?> FeatureValueWithImage
        {
            get { return _FeatureValueWithImage; }
            set
            {
                this.SelectedFeatureValue = value?.Item1;
                this.SetProperty(ref _FeatureValueWithImage, value);
            }
        }
        #endregion PROPERTIES

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="SingleSideComboFeatureWithImage"/> class.
        /// </summary>
        /// <param name="side">The side this feature affects.</param>
        /// <param name="feature">The feature to wrap.</param>
        /// <param name="featuresHandler">Fitting features handler</param>
        /// <param name="logger">The logger.</param>
        /// <param name="sessionHandler">For handling properties related to the session, like getting the hi / ci mode.</param>
        /// <param name="stringService">Used to fetch localized strings for feature values</param>
        public SingleSideComboFeatureWithImage(EarSide side, IFeature feature, IFittingAPIFeaturesHandler featuresHandler, IFittingAPISessionPropertiesHandler sessionHandler, ICyveZoLogger logger, IStringServiceManager stringService)
            : base(side, feature, featuresHandler, sessionHandler, logger, stringService)
        {
            this.FeatureValuesWithImage = new ObservableCollection<Tuple<FeatureValue, Geometries?>>();

            // The base constructor already set _IsInitialized to true; it is reset so the default
            // and image selection below are not written to the device.
            _IsInitialized = false;

            if (feature == null || side == EarSide.None || side == EarSide.Both)
            {
                throw new ArgumentException("SingeSideComboFeatureImage is trying to constructed with wrong argument(s)");
            }

            //Initialize the default feature value from base class.
            if (feature.DefaultFeatureValue is FeatureValue)
            {
                // This replaces the recommended-or-default value chosen by the base class with the
                // plain default.
                this.DefaultFeatureValue = (feature.DefaultFeatureValue as FeatureValue)?.FeatureValueId;
            }

            //Currently only Beam width uses an image with featurevalues.
            //This if case can be avoided if we had the possibility to get the theme image by featureId + featurevalueid
            if (feature.FeatureID == "BeamWidthLevel")
            {
                BeamWidthMapTheFeatureNamesWithImages();
            }

            this.HasImage = true;
            _IsInitialized = true;
        }

        /// <summary>
        /// Beams the width map names with images.
        /// </summary>
        private void BeamWidthMapTheFeatureNamesWithImages()
        {
            foreach (FeatureValue fv in FeatureValues)
            {
                //If the featurevalue is allowed to be presented with a theme image.
                if (_BeamWidthValueAndImageMapping.ContainsKey(fv.FeatureValueId))
                {
                    Geometries? name;
                    name = default;
                    // The lookup keys on FeatureValueId, so the ids must match the dictionary keys
                    // exactly, including case.
                    if (_BeamWidthValueAndImageMapping.TryGetValue(fv.FeatureValueId, out name))
                    {
                        FeatureValuesWithImage.Add(new Tuple<FeatureValue, Geometries?>(fv, name));
                    }
                }
            };

            //Take care of the situation when there is featurevalue from base feature but there is no image for the given featurevalue
            if (FeatureValue != null)
            {
                // If the current value has no image entry the result is null, and the null
                // selection is ignored by SelectedFeatureValue.
                FeatureValueWithImage = FeatureValuesWithImage.FirstOrDefault(fv => fv.Item1.FeatureValueId == (FeatureValue as FeatureValue).FeatureValueId);
            }
        }
        #endregion Constructors

    }
}
