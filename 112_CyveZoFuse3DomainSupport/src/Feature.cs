/*
 * Models one configurable feature whose live value is held as an untyped object, while its string
 * form, its metadata and its list of selectable FeatureValue options are persisted as XML
 * attributes and arrays. Assigning FeatureValue dispatches on DataType to a type-specific setter.
 * That setter resolves the incoming value, usually against FeatureValues, stores it and mirrors it
 * into CurrentFeatureValue. It raises PropertyChanged with "Value" only when it detects a change.
 * After deserialization, InitializeFeatureValueFromSavedValue rebuilds the object value and
 * default from those strings without raising events; CanMakeRemoteFineTuningChanges then compares
 * a saved snapshot with the current text, and the copy constructor backs Clone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;
using XmlSerialization = System.Xml.Serialization;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// A Feature extends BaseEntity and has a value property of IFeatureValue
    /// This is the most common type of Feature that will be used
    /// For array or bool type Features that can have different logic this
    /// would need to be subclassed
    /// </summary>
    [Serializable]
    [XmlSerialization.XmlInclude(typeof(MelodyFeature))]
    [XmlSerialization.XmlInclude(typeof(MultiButtonFeature))]
    [XmlSerialization.XmlInclude(typeof(RangeFeature))]
    [XmlSerialization.XmlInclude(typeof(VentFeature))]
    public class Feature : BaseEntity, IFeature, ICloneable
    {
        #region XMLPersisted properties

        /// <summary>
        /// The XML attributes below are read and written by XmlSerializer; the XmlInclude
        /// attributes above let it handle the four listed subclasses where a Feature is expected.
        /// </summary>
        [XmlSerialization.XmlAttribute("FeatureID")]
        public string FeatureID { get; set; }

        [XmlSerialization.XmlAttribute("RatatoskID")]
        public string RatatoskID { get; set; }

        [XmlSerialization.XmlAttribute("DataType")]
        public FeatureDataType DataType { get; set; }

        [XmlSerialization.XmlAttribute("FeatureRestriction")]
        public FeatureRestrictionType FeatureRestriction { get; set; }

        [XmlSerialization.XmlAttribute("MinimumMajorVersion")]
        public int MinimumMajorVersion { get; set; }

        [XmlSerialization.XmlAttribute("FeatureType")]
        public FeatureTypes FeatureType { get; set; }

        [XmlSerialization.XmlArray("FeatureValues")]
        [XmlSerialization.XmlArrayItem("FeatureValue")]
        public virtual List<FeatureValue> FeatureValues { get; set; }

        /// <summary>
        /// Persisted under the attribute name FeatureValue, this is the string form of the live
        /// value, written by the typed setters and read back by
        /// InitializeFeatureValueFromSavedValue: a FeatureValueId for option features, the matched
        /// RatatoskID for list-backed text or numeric features, and ToString text for plain numbers
        /// and bools.
        /// </summary>
        [XmlSerialization.XmlAttribute("FeatureValue")]
        public string CurrentFeatureValue { get; set; }

        /// <summary>
        /// Filled from the first non-null DefaultFeatureValue assignment unless already set, for
        /// example from XML; for option defaults it holds the RatatoskID, which is why
        /// InitializeFeatureValueFromSavedValue looks the default up by RatatoskID rather than
        /// FeatureValueId.
        /// </summary>
        [XmlSerialization.XmlAttribute("InitialFitFeatureValue")]
        public string InitialFitDefaultFeatureValue { get; set; }

        [XmlSerialization.XmlAttribute("SupportsSurround")]
        public bool SupportsSurround { get; set; }

        [XmlSerialization.XmlAttribute("OffValue")]
        public string OffValue { get; set; }

        [XmlSerialization.XmlAttribute("NeedsBinaural")]
        public bool NeedsBinaural { get; set; }

        [XmlSerialization.XmlAttribute("StringId")]
        public string FeatureStringId { get; set; }

        [XmlSerialization.XmlAttribute("FeatureToolTipId")]
        public string FeatureToolTipId { get; set; }

        [XmlSerialization.XmlAttribute("UICategory")]
        public UICategories UICategory { get; set; }

        /// <summary>
        /// Virtual so subclasses can change how enabling behaves; the base setter raises
        /// PropertyChanged with "Enabled".
        /// </summary>
        [XmlSerialization.XmlAttribute("Enabled")]
        public virtual bool Enabled
        {
            get => _Enabled;

            set
            {
                // Skipping equal values means re-running a setter with the current state, as the
                // copy constructor does, sends listeners no change event.
                if (_Enabled == value)
                {
                    return;
                }

                _Enabled = value;

                NotifyChange(nameof(Enabled));
            }
        }

        [XmlSerialization.XmlAttribute("IsVisible")]
        public bool IsVisible
        {
            get => _IsVisible;

            set
            {
                if (_IsVisible == value)
                {
                    return;
                }

                _IsVisible = value;

                NotifyChange(nameof(IsVisible));
            }
        }

        [XmlSerialization.XmlAttribute("RftRestricted")]
        public bool IsRftRestricted { get; set; }

        [XmlSerialization.XmlAttribute("IsMixInFeature")]
        public bool IsMixInFeature { get; set; }

        /// <summary>
        /// With DefaultValue(false), XmlSerializer omits the attribute when the value is false and
        /// leaves false when it is absent.
        /// </summary>
        [XmlSerialization.XmlAttribute("NeedsGNRec")]
        [DefaultValue(false)]
        public bool NeedsGNRec { get; set; }
        
        #endregion

        #region XMLNotPersistedProperties
        /// <summary>
        /// Raised only through NotifyChange, with the name Enabled, IsVisible, UIEnabled or Value,
        /// the last for any detected change of the feature value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        [XmlSerialization.XmlIgnore]
        public ObjectName FeatureName { get; set; }

        [XmlSerialization.XmlIgnore]
        public ObjectName DisplayValue { get; }

        /// <summary>
        /// Value defined at init, default, or not initialized from settings, use Smart strings for UI 
        /// </summary>
        private object _FeatureValue;
        /// <summary>
        /// Backing field written directly by InitializeFeatureValueFromSavedValue, which bypasses
        /// the setter so InitialFitDefaultFeatureValue is not recomputed there.
        /// </summary>
        private object _DefaultFeatureValue;

        [XmlSerialization.XmlIgnore]
        public object DefaultFeatureValue
        {
            get => _DefaultFeatureValue;

            set
            {
                _DefaultFeatureValue = value;

                // Only the first non-null default fills InitialFitDefaultFeatureValue; e.g.
                // setting true stores "True", and a later default of false leaves "True" in place.
                if (_DefaultFeatureValue != null && InitialFitDefaultFeatureValue == null)
                {
                    // Options are recorded by RatatoskID, other values by ToString, matching how
                    // InitializeFeatureValueFromSavedValue converts them back with
                    // Convert.ToBoolean, ToInt32 or ToInt16.
                    if (_DefaultFeatureValue is IFeatureValue featureValue)
                    {
                        InitialFitDefaultFeatureValue = featureValue.RatatoskID;
                    }
                    else
                    {
                        InitialFitDefaultFeatureValue = _DefaultFeatureValue.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Set only by SetFeatureValueTypeFeatureValue, when the incoming option has GainOffsets
        /// and there was a current option; it then holds the list entry that was active before.
        /// </summary>
        [XmlSerialization.XmlIgnore]
        public object PreviousFeatureValue { get; set; }

        [XmlSerialization.XmlIgnore]
        public object RecommendedFeatureValue { get; set; }

        /// <summary>
        /// Not serialized; starts true and raises UIEnabled only when it actually changes.
        /// </summary>
        private bool _UIEnabled = true;

        [XmlSerialization.XmlIgnore]
        public bool UIEnabled
        {
            get => _UIEnabled;

            set
            {
                if (_UIEnabled == value)
                {
                    return;
                }

                _UIEnabled = value;

                NotifyChange(nameof(UIEnabled));
            }
        }

        /// <summary>
        /// Generic FeatureValue interface that should always be set to an IFeatureValue
        /// or SmartString until it is used as in feature file then should be cast
        /// Setter of this property, with special member parameter, 
        /// will only notify change when value set to FeatureValue and multiple SctFlashFiles are available 
        /// In that case value of this will be same (meaning that typically HI1 and HI2 or HI3 and HI4 selected)
        /// But even if its same should only notify change on one and not both sctFiles - this is handled on callee side via specific overload of setter
        /// </summary>
        [XmlSerialization.XmlIgnore]
        public virtual object FeatureValue
        {
            // Returns the backing object, whose runtime type follows DataType: typically a
            // FeatureValue for option and list-backed types, a bool, short or int for scalars, or
            // an int array for array types.
            get => _FeatureValue;

            set
            {
                // Null bypasses SetFeatureValue entirely: the value is cleared without touching
                // CurrentFeatureValue or raising PropertyChanged, so the typed setters never
                // receive null from this setter.
                if (value == null)
                {
                    _FeatureValue = null;

                    return;
                }

                SetFeatureValue(value);
            }
        }

        /// <summary>
        /// Snapshot of CurrentFeatureValue taken in InitializeFeatureValueFromSavedValue for
        /// RFT-restricted features; CanMakeRemoteFineTuningChanges compares the current text
        /// against it.
        /// </summary>
        [XmlSerialization.XmlIgnore]
        public string SavedFeatureValue { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// False for any value that is not an IFeatureValue, such as a bool or int, whatever id is
        /// passed.
        /// </summary>
        public bool IsSetToFeatureValueId(string featureValueId)
        {
            return FeatureValue is IFeatureValue value && value.FeatureValueId == featureValueId;
        }

        /// <summary>
        /// Linear scan matching FeatureValueId, not RatatoskID; an empty list returns false.
        /// </summary>
        public bool HasAvailableFeatureValueId(string featureValueId)
        {
            foreach (var featureValue in FeatureValues)
            {
                if (featureValue.FeatureValueId == featureValueId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the copy constructor, so this base implementation called on a subclass instance
        /// yields a plain Feature unless the subclass overrides Clone.
        /// </summary>
        public virtual object Clone()
        {
            return new Feature(this);
        }

        /// <summary>
        /// Does nothing here; virtual so subclasses can release their own resources.
        /// </summary>
        public virtual void Dispose()
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Member that sets smartstring or object value from fpi or default value 
        /// Is used in merge setting to wire up UI
        /// Coordinating with dsware is now used to populate restrictions based on fpi values
        /// </summary>
        private void SetFeatureValue(object value)
        {
            // Captured before dispatch so the typed setters can compare the previous option with
            // the incoming one; it is null when the current value is not a FeatureValue, which the
            // setters treat as a change.
            var valueFeature = _FeatureValue as FeatureValue;

            switch (DataType)
            {
                case FeatureDataType.FeatureValue:

                    // An argument that is not a FeatureValue becomes null here, and
                    // SetFeatureValueTypeFeatureValue then returns without changing anything.
                    SetFeatureValueTypeFeatureValue(valueFeature, value as FeatureValue);

                    break;

                case FeatureDataType.Bool:

                    SetBooleanTypeFeatureValue(value);

                    break;

                case FeatureDataType.SmartString:

                    SetTextTypeFeatureValue(valueFeature, value);

                    break;

                case FeatureDataType.Int:
                case FeatureDataType.Short:
                case FeatureDataType.Byte:
                case FeatureDataType.SignedInt:

                    SetNumeralTypeFeatureValue(valueFeature, value, DataType);

                    break;

                case FeatureDataType.IntArray:
                case FeatureDataType.ShortArray:

                    SetArrayTypeFeatureValue(value);

                    break;

                default:

                    // Undefined and any other data type store the object as given, without
                    // updating CurrentFeatureValue or raising PropertyChanged.
                    _FeatureValue = value;

                    break;
            }
        }

        /// <summary>
        /// For when the type is 5, 6, 9, 12, where the value is a number of some sort
        /// </summary>
        /// <param name="currentValue">the current feature value</param>
        /// <param name="newValue">the newly applied value</param>
        /// <param name="dataType">FeatureType</param>
        private void SetNumeralTypeFeatureValue(FeatureValue currentValue, object newValue, FeatureDataType dataType)
        {
            var triggerNotifyChange = false;

            // When the feature has options, the number is resolved to the option whose RatatoskID
            // equals its text; e.g. 3 matches an option with RatatoskID "3". With no match
            // _FeatureValue becomes null and CurrentFeatureValue keeps its old text.
            if (FeatureValues is { Count: > 0 })
            {
                var fv = FeatureValues.FirstOrDefault(fv => fv.RatatoskID == newValue?.ToString());

                // A change is reported when there was no current option or its RatatoskID differs
                // from the incoming text, even if no option matched.
                triggerNotifyChange = currentValue == null || currentValue.RatatoskID != newValue?.ToString();

                _FeatureValue = fv;
            }
            else
            {
                // we need to catch the difference here, if the new value matches and 
                // triggerNotify is true, we're applying this as default, 
                // otherwise its coming from a settings file
                triggerNotifyChange = _FeatureValue == null || !_FeatureValue.Equals(newValue);

                if (newValue != null)
                {
                    // Short is parsed to short, and Byte, Int and SignedInt are all parsed to int;
                    // text that is not a number makes Parse throw FormatException.
                    switch (dataType)
                    {
                        case FeatureDataType.Short:
                            _FeatureValue = short.Parse(newValue.ToString());
                            break;

                        case FeatureDataType.Int:
                        case FeatureDataType.SignedInt:
                        case FeatureDataType.Byte:
                            _FeatureValue = int.Parse(newValue.ToString());
                            break;
                    }
                }
            }

            // CurrentFeatureValue keeps the incoming text, e.g. "12" for a Short stored as 12.
            if (_FeatureValue != null && newValue != null)
            {
                CurrentFeatureValue = newValue.ToString();
            }

            EvaluateTriggerNotifyChange(triggerNotifyChange);
        }

        /// <summary>
        /// For when the type is 8, where the value is a FeatureValue
        /// </summary>
        /// <param name="currentValue">the current feature value</param>
        /// <param name="newValue">the newly applied value</param>
        private void SetTextTypeFeatureValue(FeatureValue currentValue, object newValue)
        {
            var triggerNotifyChange = false;

            // This is a reference comparison on object, so only the identical instance skips the
            // search; equal strings held in different instances still run it.
            if (_FeatureValue != newValue)
            {
                foreach (FeatureValue localFeatureValue in FeatureValues)
                {
                    // Options are matched by RatatoskID against the incoming value's text; if none
                    // matches, the stored value, CurrentFeatureValue and the change flag all stay
                    // as they were.
                    if (localFeatureValue.RatatoskID == newValue.ToString())
                    {
                        triggerNotifyChange = currentValue == null || !currentValue.RatatoskID.Equals(localFeatureValue.RatatoskID, StringComparison.Ordinal);

                        _FeatureValue = localFeatureValue;

                        break;
                    }
                }

                // Confirms the match before mirroring the text, so a failed search leaves
                // CurrentFeatureValue untouched.
                if (_FeatureValue is FeatureValue matchedValue && matchedValue.RatatoskID == newValue.ToString())
                {
                    CurrentFeatureValue = newValue.ToString();
                }
            }


            EvaluateTriggerNotifyChange(triggerNotifyChange);
        }

        /// <summary>
        /// For when the type is 3 where the value is a bool
        /// </summary>
        /// <param name="newValue">the newly applied value</param>
        private void SetBooleanTypeFeatureValue(object newValue)
        {
            // Both sides go through Convert.ChangeType to bool, so true and the string "True"
            // compare equal; a string that is not a boolean throws FormatException.
            var triggerNotifyChange = _FeatureValue == null ||
                 (bool)Convert.ChangeType(_FeatureValue, typeof(bool)) != (bool)Convert.ChangeType(newValue, typeof(bool));

            // The incoming object is stored as given, not converted, so a string "False" stays a
            // string.
            _FeatureValue = newValue;

            if (_FeatureValue != null)
            {
                CurrentFeatureValue = newValue.ToString();
            }

            EvaluateTriggerNotifyChange(triggerNotifyChange);
        }

        /// <summary>
        /// For when the type is 4, where the value is a FeatureValue, this method is only called when loading from the DFU or settings file
        /// We work with it in the app by setting the properties directly
        /// </summary>
        /// <param name="currentValue">the current feature value</param>
        /// <param name="newValue">the newly applied value</param>
        private void SetFeatureValueTypeFeatureValue(FeatureValue currentValue, FeatureValue newValue)
        {
            if (newValue == null)
            {
                return;
            }

            // The change flag is fixed here from the incoming id, before any fallback lookup
            // replaces newValue.
            var triggerNotifyChange = currentValue == null || !currentValue.FeatureValueId.Equals(newValue.FeatureValueId, StringComparison.Ordinal);

            // An incoming option may carry an id this feature's list lacks; it is then matched by
            // FeatureValueName.StringID, and with no match the call ends with nothing changed.
            var isFeatureValueInFeatureValues = FeatureValues.Any(fv => fv.FeatureValueId == newValue.FeatureValueId);

            if (!isFeatureValueInFeatureValues)
            {
                newValue = FeatureValues.FirstOrDefault(fv => fv.FeatureValueName.StringID == newValue.FeatureValueName.StringID);

                if (newValue==null)
                {
                    return;
                }
            }

            // PreviousFeatureValue is refreshed only when the new option has GainOffsets;
            // otherwise it keeps whatever it held before.
            if (newValue.GainOffsets != null && currentValue != null)
            {
                PreviousFeatureValue = FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == currentValue.FeatureValueId);
            }

            // The stored value is this feature's own list entry, never the passed instance, so
            // identity comparisons against FeatureValues hold.
            _FeatureValue = FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == newValue.FeatureValueId);

            if (_FeatureValue != null)
            {
                CurrentFeatureValue = newValue.FeatureValueId;
            }

            EvaluateTriggerNotifyChange(triggerNotifyChange);
        }

        /// <summary>
        /// For when the type is 15,16 where the value is an array
        /// </summary>
        /// <param name="newValue">the newly applied value</param>
        private void SetArrayTypeFeatureValue(object newValue)
        {
            // Only an int array counts as a current value; anything else, such as a short array,
            // is treated as absent and reports a change.
            var currentValue = _FeatureValue as int[];

            // IStructuralEquatable compares element by element: [1,2] against [1,2] reports no
            // change, while [1,2] against [1,3] reports one. A new value that is not an int array
            // reports no change when a current array exists.
            var triggerNotifyChange = currentValue == null ||
                 (newValue is int[] newArray && !((IStructuralEquatable)newArray).Equals(currentValue, EqualityComparer<int>.Default));

            _FeatureValue = newValue;

            if (_FeatureValue != null)
            {
                // The string form comes from Utils.ConvertArrayToString;
                // InitializeFeatureValueFromSavedValue reverses it with Utils.ConvertStringToArray
                // and int.Parse.
                CurrentFeatureValue = Utils.ConvertArrayToString(_FeatureValue as int[]);
            }

            EvaluateTriggerNotifyChange(triggerNotifyChange);
        }

        private void EvaluateTriggerNotifyChange(bool triggerNotifyChange)
        {
            if (triggerNotifyChange)
            {
                // nameof yields "Value", the same text as PropertyNameKeys.Value, which is what
                // listeners receive for every detected value change.
                NotifyChange(nameof(PropertyNameKeys.Value));
            }
        }

        private void NotifyChange(string propertyName)
        {                                 
            NotifyChange(new PropertyChangedEventArgs(propertyName));
        }

        private void NotifyChange(PropertyChangedEventArgs args)
        {
            if (args == null)
            {
                return;
            }

            // Null-conditional, so raising with no subscribers, as happens inside the
            // constructors, does nothing.
            PropertyChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Returns true unless a restriction applies. For RFT-restricted features with a saved
        /// snapshot, any difference between saved and current text blocks changes, except for
        /// Afxdfs.Mode, where option order decides.
        /// </summary>
        public bool CanMakeRemoteFineTuningChanges()
        {
            bool canMakeChanges = true;

            // The else branch is reached only when the feature is not RFT-restricted or has no
            // snapshot, so the TSG.Enabled check never applies to a restricted feature with a
            // saved value.
            if (IsRftRestricted && SavedFeatureValue != null)
            {
                if (!string.IsNullOrEmpty(SavedFeatureValue) && !string.IsNullOrEmpty(CurrentFeatureValue))
                {
                    if (SavedFeatureValue != CurrentFeatureValue)
                    {
                        if (RatatoskID == "Afxdfs.Mode")
                        {
                            var sfv = FeatureValues.FirstOrDefault(f => f.FeatureValueId == SavedFeatureValue);
                            var cfv = FeatureValues.FirstOrDefault(f => f.FeatureValueId == CurrentFeatureValue);

                            if (sfv != null && cfv != null)
                            {
                                // Allowed only when the saved option comes strictly earlier in
                                // FeatureValues than the current one; e.g. with options [A, B, C],
                                // saved B and current C gives 1 < 2, true, while current A gives
                                // false. If either id is missing from the list, the result stays
                                // true.
                                canMakeChanges = FeatureValues.IndexOf(sfv) < FeatureValues.IndexOf(cfv);
                            }
                        }
                        else
                        {
                            canMakeChanges = false;
                        }
                    }
                }
            }
            else if (FeatureID == "TSG.Enabled")
            {
                // Requires FeatureValue to hold a boxed bool; a true value blocks changes.
                if ((bool)FeatureValue)
                {
                    canMakeChanges = false;
                }
            }

            return canMakeChanges;
        }

        /// <summary>
        /// Must run after FeatureValues, CurrentFeatureValue and InitialFitDefaultFeatureValue are
        /// populated, typically after XML deserialization. It writes backing fields directly, so no
        /// PropertyChanged is raised and InitialFitDefaultFeatureValue is not rewritten. An empty
        /// CurrentFeatureValue leaves everything untouched.
        /// </summary>
        public void InitializeFeatureValueFromSavedValue()
        {
            if (!string.IsNullOrEmpty(CurrentFeatureValue))
            {
                // The snapshot is taken on load so CanMakeRemoteFineTuningChanges can later
                // compare the edited value with what was loaded.
                if (IsRftRestricted)
                {
                    SavedFeatureValue = CurrentFeatureValue;
                }

                switch (DataType)
                {
                    case FeatureDataType.FeatureValue:

                        // The current option is looked up by FeatureValueId, the form
                        // SetFeatureValueTypeFeatureValue writes; an unknown id leaves
                        // _FeatureValue null.
                        _FeatureValue = FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == CurrentFeatureValue);

                        if (InitialFitDefaultFeatureValue != null)
                        {
                            // The default is looked up by RatatoskID, the form the
                            // DefaultFeatureValue setter records for options.
                            _DefaultFeatureValue = FeatureValues.FirstOrDefault(fv => fv.RatatoskID == InitialFitDefaultFeatureValue);
                        }

                        break;

                    case FeatureDataType.Bool:

                        _FeatureValue = Convert.ToBoolean(CurrentFeatureValue);

                        if (InitialFitDefaultFeatureValue != null)
                        {
                            _DefaultFeatureValue = Convert.ToBoolean(InitialFitDefaultFeatureValue);
                        }

                        break;

                    // Byte is restored as int, matching SetNumeralTypeFeatureValue, which also
                    // parses Byte to int.
                    case FeatureDataType.Int:
                    case FeatureDataType.Byte:
                    case FeatureDataType.SignedInt:

                        _FeatureValue = Convert.ToInt32(CurrentFeatureValue);

                        if (InitialFitDefaultFeatureValue != null)
                        {
                            _DefaultFeatureValue = Convert.ToInt32(InitialFitDefaultFeatureValue);
                        }

                        break;

                    case FeatureDataType.Short:

                        _FeatureValue = Convert.ToInt16(CurrentFeatureValue);

                        if (InitialFitDefaultFeatureValue != null)
                        {
                            _DefaultFeatureValue = Convert.ToInt16(InitialFitDefaultFeatureValue);
                        }

                        break;

                    // Array features restore only the current value, not the default; every
                    // element goes through int.Parse, so ShortArray values also come back as int
                    // arrays.
                    case FeatureDataType.IntArray:
                    case FeatureDataType.ShortArray:
                        var valueStrings = Utils.ConvertStringToArray(CurrentFeatureValue);
                        _FeatureValue = Array.ConvertAll(valueStrings, int.Parse);
                        break;
                }
            }
        }
        #endregion

        #region Private Properties and Constructors

        private bool _Enabled = true;
        private bool _IsVisible = true;

        /// <summary>
        /// The argument must be a Feature or subclass, since the cast below throws
        /// InvalidCastException otherwise.
        /// </summary>
        public Feature(IFeature ifeature)
        {
            if (ifeature == null)
            {
                throw new ArgumentNullException(nameof(ifeature), "parameter should not be null");
            }

            Feature source = (Feature)ifeature;

            this.FeatureID = source.FeatureID;
            this.RatatoskID = source.RatatoskID;
            this.UICategory = source.UICategory;
            this.DataType = source.DataType;
            this.IsVisible = source.IsVisible;
            this.SupportsSurround = source.SupportsSurround;
            this.FeatureType = source.FeatureType;
            this.Enabled = source.Enabled;
            this.FeatureRestriction = source.FeatureRestriction;
            this.MinimumMajorVersion = source.MinimumMajorVersion;
            this.FeatureStringId = source.FeatureStringId;
            this.FeatureToolTipId = source.FeatureToolTipId;
            this.FeatureName = source.FeatureName;
            this.NeedsBinaural = source.NeedsBinaural;
            this.IsRftRestricted = source.IsRftRestricted;
            this.IsMixInFeature = source.IsMixInFeature;
            this.NeedsGNRec = source.NeedsGNRec;

            // The list and its entries are new objects; Vent and Tube features build entries
            // through their subtype copy constructors, and the shared fields are then assigned
            // again for every kind.
            if (source.FeatureValues != null && source.FeatureValues.Count > 0)
            {
                this.FeatureValues = new List<FeatureValue>();

                foreach (FeatureValue v in source.FeatureValues)
                {
                    FeatureValue copyValue;

                    if (source is VentFeature)
                    {
                        copyValue = new VentFeatureValue(v as VentFeatureValue);
                    }
                    else if (source is TubeFeature)
                    {
                        copyValue = new TubeFeatureValue(v as TubeFeatureValue);
                    }
                    else
                    {
                        copyValue = new FeatureValue();
                    }

                    copyValue.DefaultValue = v.DefaultValue;
                    copyValue.ArrayIndex = v.ArrayIndex;
                    copyValue.FeatureValueStringId = v.FeatureValueStringId;
                    copyValue.FeatureValueName = v.FeatureValueName;
                    copyValue.FeatureValueId = v.FeatureValueId;
                    copyValue.RatatoskID = v.RatatoskID;
                    copyValue.NeedsBinaural = v.NeedsBinaural;
                    copyValue.NeedsMonaural = v.NeedsMonaural;
                    copyValue.NeedsMaRIE = v.NeedsMaRIE;
                    copyValue.NeedsGNRec = v.NeedsGNRec;
                    copyValue.IsVisible = v.IsVisible;
                    copyValue.IsAppRequestedForRFT = v.IsAppRequestedForRFT;
                    copyValue.AlgoValue = v.AlgoValue;
                    copyValue.GainOffsets = v.GainOffsets;
                    copyValue.MinimumMajorVersion = v.MinimumMajorVersion;

                    this.FeatureValues.Add(copyValue);
                }
            }

            // Order matters: DataType and FeatureValues are already set, so the FeatureValue
            // setter dispatches correctly and resolves the source's option to this copy's own list
            // entry. The DefaultFeatureValue setter derives InitialFitDefaultFeatureValue, and
            // CurrentFeatureValue is rebuilt by the typed setter instead of being copied.
            this.DefaultFeatureValue = source.DefaultFeatureValue;
            this.RecommendedFeatureValue = source.RecommendedFeatureValue;
            this.FeatureValue = source.FeatureValue;
        }

        /// <summary>
        /// Parameterless constructor, as XmlSerializer requires; setting DefaultFeatureValue and
        /// FeatureValue to null leaves InitialFitDefaultFeatureValue and CurrentFeatureValue null
        /// and raises nothing. FeatureValues starts empty so lookups on a fresh instance do not hit
        /// null.
        /// </summary>
        public Feature()
        {
            RecommendedFeatureValue = null;
            DefaultFeatureValue = null;
            FeatureID = string.Empty;
            RatatoskID = string.Empty;
            DataType = FeatureDataType.Undefined;
            UICategory = UICategories.Undefined;
            FeatureType = FeatureTypes.Undefined;
            FeatureValue = null;
            FeatureValues = new List<FeatureValue>();
        }

        /// <summary>
        /// String constants for the names raised through PropertyChanged; they equal the nameof
        /// results used in the NotifyChange calls, so listeners can compare against them.
        /// </summary>
        public static class PropertyNameKeys
        {
            public const string DisplayValue = "DisplayValue";
            public const string Enabled = "Enabled";
            public const string IsVisible = "IsVisible";
            public const string Value = "Value";
            public const string UIEnabled = "UIEnabled";
        }
        #endregion

        #region overrides
        public override string ToString()
        {
            // Null parts become empty strings, so a feature with no name and value true prints "
            // True".
            return FeatureName?.ToString() + " " + FeatureValue?.ToString();
        }

        /// <summary>
        /// Identity rests on FeatureID, RatatoskID, UICategory and DataType only, so features with
        /// different current values still compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Feature;
            return other is not null &&
                other.FeatureID == FeatureID &&
                other.RatatoskID == RatatoskID &&
                other.UICategory == UICategory &&
                other.DataType == DataType;
        }

        /// <summary>
        /// Hashes the same four fields as Equals, keeping the two consistent; changing any of them
        /// while the feature sits in a hash-based collection makes it unfindable there.
        /// </summary>
        public override int GetHashCode() =>
            (FeatureID, RatatoskID, UICategory, DataType).GetHashCode();
        #endregion
    }
}
