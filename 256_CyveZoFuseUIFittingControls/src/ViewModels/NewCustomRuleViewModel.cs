using System;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.FittingControls.ViewModels
{
    /// <summary>
    /// The new target rule dialog: a name no rule has yet makes a custom rule on the session's
    /// rule (or the first standard one), added to the rules unsaved, so the custom rule window
    /// edits it in its Add mode.
    /// </summary>
    public class NewCustomRuleViewModel : BaseNotifyViewModel
    {
        internal static class RunTimeStringIDs
        {
            public const string Name = "3003";
            public const string NewTargetRuleDescription = "3005";
            public const string CustomRuleCaption = "3008";
        }

        private readonly ISession _Session;
        private string _NewRuleName = string.Empty;

        public NewCustomRuleViewModel(ISession session, IStringServiceManager stringService, DelegateCommand closeCommand)
            : base(stringService, closeCommand)
        {
            _Session = session;
            AddStrings(typeof(RunTimeStringIDs));
            OkCommand = new DelegateCommand(p => CreateRule(), p => IsNameValid);
            CancelCommand = new DelegateCommand(p => CloseWindow(false));
        }

        public DelegateCommand OkCommand { get; private set; }

        public DelegateCommand CancelCommand { get; private set; }

        public RulePreferenceValue NewRule { get; private set; }

        public string NewRuleName
        {
            get => _NewRuleName;
            set
            {
                if (ChangeAndNotifyPropertyChanged(ref _NewRuleName, value ?? string.Empty, () => NewRuleName))
                {
                    OkCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// A name that is not blank and that no rule has (case ignored).
        /// </summary>
        public bool IsNameValid =>
            !string.IsNullOrWhiteSpace(NewRuleName) &&
            (_Session?.FittingRuleManager == null || !_Session.FittingRuleManager.Rules.Any(r =>
                string.Equals(r.Name?.StringValue?.Trim(), NewRuleName.Trim(), StringComparison.OrdinalIgnoreCase)));

        private void CreateRule()
        {
            var preference = _Session?.FindPreference(PreferenceKeyNames.TargetRule) as PreferenceEnum;
            var rules = _Session?.FittingRuleManager?.Rules;
            if (preference == null || rules == null || !IsNameValid)
            {
                return;
            }
            var baseRule = _Session.TargetRule != null && !_Session.TargetRule.IsCustom
                ? _Session.TargetRule
                : _Session.FittingRuleManager.StandardRules.FirstOrDefault();
            // A custom rule's ID is a number no rule type or rule holds.
            int id = Enum.GetValues(typeof(FittingRuleTypes)).Cast<int>().Max();
            foreach (var rule in rules)
            {
                if (int.TryParse(rule.ID, out var ruleId) && ruleId > id)
                {
                    id = ruleId;
                }
            }
            NewRule = new RulePreferenceValue(SourcePreference.User)
            {
                ID = (id + 1).ToString(),
                Name = new ObjectName(-1, NewRuleName.Trim()),
                Description = baseRule?.Description,
                Type = baseRule != null ? baseRule.Type : default(FittingRuleTypes),
                Offsets = new CurveCollection(),
                SoftTargetCoefficient = baseRule?.SoftTargetCoefficient ?? 0,
                LoudTargetCoefficient = baseRule?.LoudTargetCoefficient ?? 0,
                IsDirty = true,
            };
            preference.Values.Add(NewRule);
            CloseWindow(true);
        }
    }
}
