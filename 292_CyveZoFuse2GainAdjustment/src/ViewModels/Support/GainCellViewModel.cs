/*
 * A bindable grid cell whose Content, IsSelected and AutomationId raise change notifications
 * through SetProperty, while the other properties are plain auto-properties that notify nothing.
 * Clone copies every property and rebuilds the Children list by cloning each child in turn, so
 * cloning a header also copies the cells it groups.
 */
using System;
using System.Collections.Generic;
using Prism.Mvvm;
using CyveZo.Fuse2.CurveAdjustmentControl;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.GainAdjustment.ViewModels.Support
{
    internal class GainCellViewModel : BindableBase, ICurveCell, ICloneable
    {
        /// <summary>
        /// Starts as an empty string so a new cell never shows null.
        /// </summary>
        private object _Content = string.Empty;
        private bool _IsSelected;
        private string _AutomationId;

        public object Content
        {
            get
            {
                return _Content;
            }
            set
            {
                SetProperty(ref _Content, value);
            }
        }

        public bool IsHeader { get; set; }

        public bool IsReadOnly { get; set; }

        public int Row { get; set; }

        public int Column { get; set; }

        public InputLevel InputLevel { get; set; }

        public CurveType CurveType { get; set; }

        /// <summary>
        /// Null for body cells and a list for header cells.
        /// </summary>
        public List<ICurveCell> Children { get; set; }

        public string AncestorsGroup { get; set; }

        public bool IsEnabled { get; set; } = true;
        public short Frequency { get; set; }

        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }

            set
            {
                SetProperty(ref _IsSelected, value);
            }
        }

        public bool HasIntValue { get; set; }

        public bool IsEditing
        {
            get;
            set;
        }

        public string AutomationId
        {
            get
            {
                return _AutomationId;
            }

            set
            {
                SetProperty(ref _AutomationId, value);
            }
        }

        public GainCellViewModel()
        {
            // Keeps AutomationId non-null even before CellsCreator assigns one.
            AutomationId = string.Empty;
        }

        public object Clone()
        {
            var cloneViewModel = new GainCellViewModel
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

            if (Children != null)
            {
                cloneViewModel.Children = new List<ICurveCell>();
                for (int i = 0; i < Children.Count; ++i)
                {
                    // Each child must implement ICloneable or this cast throws. A clone that is
                    // not a GainCellViewModel is added as null.
                    cloneViewModel.Children.Add(((ICloneable)Children[i]).Clone() as GainCellViewModel);
                }
            }

            return cloneViewModel;
        }
    }
}
