/*
 * Exposes one rule-type-specific preference as a bindable choice among the values of a parent
 * preference. The constructor looks up the parent by id, then a child whose id adds a rule-type
 * postfix. If the child is missing, it creates and registers it, seeding its value from the base
 * rule type's child or else from the parent. Value and ValueID are kept in step, and both raise
 * the same notifications. ApplyChanges writes the selection back to the child's Value or EditValue
 * depending on dialog mode.
 */
using DRANOZA.Fitting.Preferences;
using Prism.Mvvm;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;
using System.Linq;


namespace CyveZo.Fuse2.Preferences.ViewModels
{
    public class PreferenceParameterViewModel : BindableBase
    {
        private IPreferenceService _PreferenceService;
        private Preference _ParentPreference;
        private PreferenceWithName _ParentPreferenceWithName;
        private Preference _Preference;
        private bool _IsPreferenceDialog;
        private readonly IStringServiceManager _StringServiceManager;
        private string _OriginalValueID;
        private PreferenceValueWithName _Value;
        private string _ValueID;

        public PreferenceParameterViewModel(IPreferenceService preferenceService, FittingRuleTypes type, FittingRuleTypes baseType,
                                            string id, bool isPreferenceDialog, IStringServiceManager stringServiceManager = null)
        {
            _PreferenceService = preferenceService;
            _IsPreferenceDialog = isPreferenceDialog;
            _StringServiceManager = stringServiceManager;
            _ParentPreference = _PreferenceService.GetPreference(id);
            // Without a parent, nothing else is set: IsValid stays false and Value and ValueID
            // stay null.
            if (_ParentPreference != null)
            {
                _ParentPreferenceWithName = new PreferenceWithName(_ParentPreference, _StringServiceManager);
                // For example, id "P" with postfix "S" gives the child id "P_S".
                string preferenceID = string.Format("{0}_{1}", id, _PreferenceService.GetFittingRulePostFix(type.ToString()));
                _Preference = _PreferenceService.GetPreference(preferenceID);
                if (_Preference == null)
                {
                    _Preference = new Preference();
                    _Preference.Id = preferenceID;
                    _Preference.NameId = new NameID() { DefaultValue = preferenceID };
                    _Preference.Type = "String";
                    string baseTypeValue = null;
                    // The base rule type's child is only consulted when the types differ. A
                    // missing or empty base value falls back to the parent's value.
                    if (type != baseType)
                    {
                        string basePreferenceID = string.Format("{0}_{1}", id, _PreferenceService.GetFittingRulePostFix(baseType.ToString()));
                        Preference basePreference = _PreferenceService.GetPreference(basePreferenceID);
                        if (basePreference != null)
                        {
                            baseTypeValue = basePreference.Value;
                        }
                    }
                    if (string.IsNullOrEmpty(baseTypeValue))
                    {
                        baseTypeValue = _ParentPreference.Value;
                    }
                    _Preference.Initialize();
                    _PreferenceService.AddPreference(_Preference);
                    // The selection is matched against the parent's Values. An id not found there
                    // leaves ValueID null rather than the seed.
                    ValueID = baseTypeValue;
                }
                else
                {
                    // The dialog starts from the pending EditValue, while other uses start from
                    // the committed Value.
                    this.ValueID = _IsPreferenceDialog ? _Preference.EditValue : _Preference.Value;
                }
                // This baseline is what IsModified compares against.
                _OriginalValueID = ValueID;
            }            
        }

        /// <summary>
        /// Resets the selection and the baseline together, so IsModified reads false straight
        /// afterwards.
        /// </summary>
        public void Initialize(string value)
        {
            ValueID = value;
            _OriginalValueID = ValueID;
        }

        public string BaseID
        {
            get
            {
                return _ParentPreference?.Id;
            }
        }

        public string ID
        {
            get
            {
                return _Preference?.Id;
            }
        }

        public bool IsValid
        {
            get
            {
                return _ParentPreference != null && _Preference != null;
            }
        }
   
        public bool IsChangeRequiresRestart
        {
            get
            {
                // Only in the dialog does this compare the committed Value with the current
                // selection. Elsewhere it is always false.
                if(_IsPreferenceDialog)
                    return _Preference?.Value != this.Value?.PreferenceValue?.Id;
                return false;
            }
        }

        public bool IsModified
        {
            get
            {
                return ValueID != _OriginalValueID;
            }
        }
      
        public ObjectName Name
        {
            get
            {
                return _ParentPreferenceWithName.Name;
            }
       }

        public List<PreferenceValueWithName> Values
        {
            get
            {
                return _ParentPreferenceWithName?.PreferenceValuesWithNames;
            }
        }
               
        public PreferenceValueWithName Value
        {
            get { return _Value; }
            set
            {
                // Values are compared by id, not by reference. The stored object is the matching
                // instance from Values, and an id with no match stores null.
                if (_Value?.PreferenceValue?.Id != value?.PreferenceValue?.Id)
                {
                    if (value != null)
                        _Value = Values.FirstOrDefault(v => v?.PreferenceValue?.Id == value?.PreferenceValue?.Id);
                    else
                        _Value = null;
                    _ValueID = Value?.PreferenceValue?.Id;
                    RaisePropertyChanged(nameof(Value));
                    RaisePropertyChanged(nameof(ValueID));
                    RaisePropertyChanged(nameof(IsModified));
                    RaisePropertyChanged(nameof(IsChangeRequiresRestart));
                }
            }
        }

        public string ValueID
        {
            get { return _ValueID; }
            set
            {
                if(_ValueID != value)
                {
                    // An unknown id yields null for both fields, so reading ValueID back may not
                    // return what was assigned.
                    _Value = Values.FirstOrDefault(v => v.PreferenceValue.Id == value);
                    _ValueID = _Value?.PreferenceValue?.Id;
                    RaisePropertyChanged(nameof(Value));
                    RaisePropertyChanged(nameof(ValueID));
                    RaisePropertyChanged(nameof(IsModified));
                    RaisePropertyChanged(nameof(IsChangeRequiresRestart));
                    
                }
            }
        }        

        public bool ApplyChanges(bool applyToPendingValue)
        {
            // Work is done when the selection changed, or when a pending write is requested and
            // EditValue differs from the selection.
            var involused = IsModified || (applyToPendingValue && _Preference.EditValue != ValueID);
            if (involused)
            {
                // Outside the dialog, with applyToPendingValue true, both Value and EditValue
                // receive the selection. With it false, only Value does.
                if(!_IsPreferenceDialog)
                    _Preference.Value = ValueID;
                if(_IsPreferenceDialog || applyToPendingValue)
                    _Preference.EditValue = ValueID;
            }
            // The result reports IsModified, not whether anything was written. For example, an
            // unmodified selection with a differing EditValue still updates EditValue but returns
            // false. The baseline is not reset here, so a modified selection keeps returning true.
            return IsModified;
        }

    }
}
