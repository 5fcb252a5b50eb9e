/*
 * Backs one cell of a curve grid as a bindable view model. While the cell is editing, its Content
 * is clamped to a numeric offset range; otherwise it is passed through unchanged. Editing is a
 * derived state that needs a non-header, non-read-only, enabled and selected cell, so selection
 * changes also notify IsEditing. Header cells can carry Children, and Clone copies a cell together
 * with those children.
 */
namespace CyveZo.Fuse2.Fitting.ViewModels.Support
{
    using System;
    using System.Collections.Generic;
    using CyveZo.Fuse2.CurveAdjustmentControl;
    using CyveZo.XPlatform.Common;
    using CyveZo.XPlatform.Curves;
    using global::Prism.Mvvm;
    using CyveZo.Fuse3.Automation.Menu;

    internal class CellViewModel : BindableBase, ICurveCell, ICloneable
    {
        /// <summary>
        /// ValidateValue clamps edited offsets to these bounds; for example, a typed 25 becomes 20
        /// and -30 becomes -20.
        /// </summary>
        internal const double MIN_OFFSET_VALUE = -20;
        internal const double MAX_OFFSET_VALUE = 20;

        private object _Content = string.Empty;
        private InputLevel _InputLevel;
        private CurveType _CurveType;
        private bool _IsSelected;
        private bool _IsEditing;
        private string _AutomationId;

        public object Content
        {
            get => _Content;
            // The value is validated before SetProperty compares and stores it.
            set => SetProperty(ref _Content, ValidateValue(value));
        }

        public bool IsHeader { get; set; }

        public bool IsReadOnly { get; set; }

        public int Row { get; set; }

        public int Column { get; set; }

        public InputLevel InputLevel
        {
            get => _InputLevel;
            set => SetProperty(ref _InputLevel, value);
        }

        public CurveType CurveType
        {
            get => _CurveType;
            set => SetProperty(ref _CurveType, value);
        }

        public List<ICurveCell> Children { get; set; }

        private readonly List<ICurveCell> _Children = [];

        public string AncestorsGroup { get; set; }

        public short Frequency { get; set; }

        public bool IsSelected
        {
            get => _IsSelected;
            set
            {
                // IsEditing depends on IsSelected, so bindings to it are told to re-read it
                // whenever the selection actually changes.
                if (SetProperty(ref _IsSelected, value))
                {
                    RaisePropertyChanged(nameof(IsEditing));
                }
            }
        }

        public bool HasIntValue { get; set; }

        public bool IsEnabled { get; set; } = true;

        public bool IsEditing
        {
            // The stored flag counts only when every other condition also holds; setting it true
            // on a header, read-only, disabled or unselected cell still leaves the getter false.
            get => !IsHeader && !IsReadOnly && IsSelected && IsEnabled && _IsEditing;
            set => SetProperty(ref _IsEditing, value);
        }

        public string AutomationId
        {
            get => _AutomationId;
            set => SetProperty(ref _AutomationId, value);
        }

        public CellViewModel()
        {
            AutomationId = string.Empty;
        }

        private object ValidateValue(object content)
        {
            // Outside editing, for example during construction or in Clone, content is stored
            // exactly as given.
            if (!IsEditing)
            {
                return content;
            }

            object validatedValue = 0;
            // Leading zeros are stripped, so "007" parses as 7, while "0" alone becomes empty and
            // yields the integer 0.
            var rawValue = content.ToString().Trim().TrimStart('0');

            if (string.IsNullOrEmpty(rawValue))
            {
                return validatedValue;
            }

            if (double.TryParse(rawValue, out var doubleValue))
            {
                validatedValue = Math.Max(Math.Min(doubleValue, MAX_OFFSET_VALUE), MIN_OFFSET_VALUE);
            }
            else
            {
                // Text that does not parse keeps the current Content, which rejects the edit.
                validatedValue = Content;
            }

            return validatedValue;
        }
        public object Clone()
        {
            var clone = new CellViewModel
            {
                Content = Content,
                IsHeader = IsHeader,
                IsEnabled = IsEnabled,
                IsReadOnly = IsReadOnly,
                Row = Row,
                Column = Column,
                InputLevel = InputLevel,
                CurveType = CurveType,
                AncestorsGroup = AncestorsGroup,
                Frequency = Frequency,
                IsSelected = IsSelected,
                HasIntValue = HasIntValue,
                IsEditing = IsEditing,
                AutomationId = AutomationId
            };

            // Children are deep-copied by cloning each child, so the clone's header groups don't
            // share cell objects with the original.
            if (Children != null)
            {
                clone.Children = [];
                for (int i = 0; i < Children.Count; i++)
                {
                    clone.Children.Add(((ICloneable)Children[i]).Clone() as CellViewModel);
                }
            }

            return clone;
        }
    }
}
