using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.FittingControls.ViewModels
{
    /// <summary>
    /// The target rule's parameter window's view model (used by
    /// FittingParametersWin): the rule the window shows, the template it shows it
    /// with, and the parameters it edits, the session's fitting-rule properties or the user's
    /// preferences of the same names. A window closed without a result rolls the parameters back
    /// to their values when it opened.
    /// </summary>
    public class FittingRuleParameterViewModel : BaseViewModel
    {
        public static readonly DependencyProperty CurrentTemplateProperty = DependencyProperty.Register("CurrentTemplate", typeof(ControlTemplate), typeof(FittingRuleParameterViewModel));

        private readonly FittingRuleParameterValues _OpenedValues;

        public FittingRuleTypes ThisRule { get; private set; }

        public ParameterSource Source { get; private set; }

        /// <summary>
        /// The session's fitting-rule properties the window edits (source Session).
        /// </summary>
        public FittingRuleProperties FittingRuleProperties { get; private set; }

        /// <summary>
        /// The preferences the window edits (source Preference), by their IDs.
        /// </summary>
        public Dictionary<string, PreferenceEnum> Preferences { get; private set; }

        public ControlTemplate CurrentTemplate
        {
            get { return (ControlTemplate)GetValue(CurrentTemplateProperty); }
            set { SetValue(CurrentTemplateProperty, value); }
        }

        /// <param name="properties">The fitting-rule properties to edit; null takes the session's.</param>
        public FittingRuleParameterViewModel(ISession session, IStringServiceManager stringService, ParameterSource source, FittingRuleTypes rule,
                                             FittingRuleProperties properties, DelegateCommand closeCommand)
            : base(stringService, closeCommand)
        {
            ThisRule = rule;
            Source = source;
            FittingRuleProperties = properties ?? (session != null ? session.FittingRuleProperties : null);
            _OpenedValues = new FittingRuleParameterValues(session, source, FittingRuleProperties);
            Preferences = _OpenedValues.Preferences;
        }

        public void RollBackChanges()
        {
            _OpenedValues.Restore();
        }
    }

    /// <summary>
    /// The rule parameters' values at one moment, to be put back: the fitting-rule properties for
    /// source Session, the preferences FittingRuleProperties starts from for source Preference.
    /// </summary>
    internal sealed class FittingRuleParameterValues
    {
        internal static readonly string[] PreferenceIDs = { "Depth", "Gender", "AidQuantities", "Limiting", "Orientation", "MicPosition", "ClientType", "NL2Language", "Channels" };

        private readonly List<Action> _Restores = new List<Action>();

        internal Dictionary<string, PreferenceEnum> Preferences { get; } = new Dictionary<string, PreferenceEnum>();

        internal FittingRuleParameterValues(ISession session, ParameterSource source, FittingRuleProperties properties)
        {
            if (source == ParameterSource.Session)
            {
                if (properties != null)
                {
                    var depth = properties.Depth;
                    var gender = properties.Gender;
                    var fitting = properties.Fitting;
                    var limits = properties.Limits;
                    var orientation = properties.Orientation;
                    var micDirection = properties.MicDirection;
                    var clientType = properties.ClientType;
                    var language = properties.LanguageOption;
                    var channels = properties.Channels;
                    var ageInMonth = properties.AgeInMonth;
                    _Restores.Add(() =>
                    {
                        properties.Depth = depth;
                        properties.Gender = gender;
                        properties.Fitting = fitting;
                        properties.Limits = limits;
                        properties.Orientation = orientation;
                        properties.MicDirection = micDirection;
                        properties.ClientType = clientType;
                        properties.LanguageOption = language;
                        properties.Channels = channels;
                        properties.AgeInMonth = ageInMonth;
                    });
                }
            }
            else if (session != null)
            {
                foreach (string id in PreferenceIDs)
                {
                    PreferenceEnum preference = session.FindPreference(id) as PreferenceEnum;
                    if (preference != null && preference.Value != null)
                    {
                        Preferences[id] = preference;
                        PreferenceValue value = preference.Value;
                        _Restores.Add(() => preference.Value = value);
                    }
                }
            }
        }

        internal void Restore()
        {
            foreach (Action restore in _Restores)
            {
                restore();
            }
        }
    }
}
