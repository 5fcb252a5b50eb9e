using System.Windows.Input;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.UI.Support.ViewModelSupport.Commands;

namespace CyveZo.Fuse.UI.Support.Models
{
    /// \ingroup UINL
    /// @class CyveZo#Fuse#UI#Support#Models#MelodyFeatureModel
    /// @brief A Feature Model representing a simple bundle of data that represents the
    /// state of a melody.
    /// @date  3/21/2016
    public class MelodyFeatureModel : FeatureModel
    {
        #region Properties

        /// @property  Play
        /// @brief Gets the Play Command (only one of these is allowed per Melody feature).
        /// @returns  A ICommand.
        /// @date  3/21/2016
        public ICommand Play { get; private set; }

        /// @property  Value
        /// @brief  Gets or sets the value.  Updates LastValue if the value is in the list of
        /// Values for this feature.
        /// @returns  An object.
        public override object Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                // Only a change between two differing ints writes through; the same int again is
                // ignored, and a non-int always writes, replacing the value with 0.
                if (!AreValuesEqualAsIntegers(Value, value))
                {
                    // Save off the value for this feature
                    base.Value = value is int ? value : 0;
                }
            }
        }

        /// @property  IsEnabled
        /// @brief  Gets or sets a value indicating whether this object is enabled. If value is
        /// true, the Value property is set to LastValue (the last value before IsEnabled was
        /// set to false) or the default value (either null or 1).  If value is false, the Value
        /// property is, in most cases, set to 0.
        /// @returns  true if this object is enabled or false if it is not.
        public override bool IsEnabled
        {
            get
            {
                return base.IsEnabled;
            }
            set
            {
                if (IsEnabled != value)
                {
                    // I changed this to property IsEnabled because calling a separate
                    // method SetEnabled means Value will also be called and in the model that means we get two
                    // sync messages. This way only results in one sync message. THIS COULD BE A PROBLEM IN THE
                    // FUTURE - the melody model is hacked together because of the 211/312 form factor.
                    // HOWEVER, this is kind of hacky and not very clear - if the 211/312 form factor goes
                    // away, we can simply set the value, then set IsEnabled, then call SetEnabled if we don't
                    // want to set property
                    base.IsEnabled = value;
                    // Re-enabling restores LastValue, and disabling writes 0, so 0 is the disabled
                    // value of a melody feature.
                    Value = value ? LastValue : 0;
                }
            }
        }
        #endregion

        #region Constructors/Destructors

        /// @fn  public MelodyFeatureModel( IFeature feature, ICommand command = null, object defaultValue = null )
        /// @brief  Constructor.
        /// @param  feature       The feature.
        /// @param  command       (optional) if non-null, the command for this model.
        /// @param  defaultValue  (optional) If no command is defined, this is the value set on the constructor.
        public MelodyFeatureModel(IFeature feature, ICommand command = null, object defaultValue = null)
            : base(feature)
        {
            // LastValue is set before Value so that later enabling has a default to restore.
            LastValue = defaultValue;
            // A non-int feature value is stored as 0 by the Value setter.
            Value = feature.Value;
            // Play is never null; a missing command becomes a NullCommand so bindings need no null
            // check.
            Play = command ?? new NullCommand();
        }

        #endregion

        #region Public Methods

        /// @fn  public override void SeedFromFeature(IFeature feature)
        /// @brief  Seed from feature - this is called to set a specific feature. Undo clinical
        /// mode shenanigans here.
        /// @param  feature  The feature.
        public override void SeedFromFeature(IFeature feature)
        {
            base.SeedFromFeature(feature);
            // Only an int value can decide the enabled state; otherwise the state from the base
            // seed is kept.
            if (feature == null || !(feature.Value is int))
            {
                return;
            }

            // Any positive value means enabled, so 0 and negatives disable; disabling writes 0
            // back into Value.
            IsEnabled = (int)feature.Value > 0;
        }
        #endregion

        #region Helpers
        /// @fn  private bool AreValuesEqualAsIntegers(object value1, object value2)
        /// @brief  Values that represent the are equal as integers.
        /// @param  value1  The first value.
        /// @param  value2  The second value.
        /// @returns  true if the parameters are considered equivalent.
        private bool AreValuesEqualAsIntegers(object value1, object value2)
        {
            // Two nulls or two equal non-int objects count as unequal, so such values are always
            // written.
            return (value1 is int && value2 is int && (int)value1 == (int)value2);
        }
        #endregion
    }
}
