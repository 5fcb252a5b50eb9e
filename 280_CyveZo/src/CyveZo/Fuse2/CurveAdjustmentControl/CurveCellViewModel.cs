/*
 * Holds the same cell data as plain fields, with each setter raising PropertyChanged so a bound
 * view refreshes, plus a free Tag slot. The constructor starts a cell with empty Content and
 * AutomationId and IsEnabled true, leaving Children and AncestorsGroup null. Clone copies most
 * properties and recurses through Children, while Equals compares field by field and then walks
 * the child lists in order, recursing through each child's Equals. GetHashCode draws only on
 * fields that Equals also checks, so equal cells hash alike.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse2.CurveAdjustmentControl
{
    [Serializable]
    public class CurveCellViewModel : INotifyPropertyChanged, ICurveCell, ICloneable
    {
        private object _Content;
        private bool _IsHeader;
        private bool _IsEnabled;
        private bool _IsReadOnly;

        private int _Row;
        private int _Column;

        private List<ICurveCell> _Children;
        private string _AncestorsGroup;

        private bool _IsSelected;
        private bool _IsEditing;

        private object _Tag;

        private string _AutomationId;

        /// <summary>
        /// Every setter raises this each time it runs, even when the new value equals the old one,
        /// so setting IsSelected to true twice notifies twice.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is passed; the setters
        /// here pass nameof explicitly, so the name stays correct if a call moves.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public object Content
        {
            get { return _Content; }
            set
            {
                _Content = value;
                OnPropertyChanged(nameof(Content));
            }
        }

        public bool IsHeader
        {
            get { return _IsHeader; }
            set
            {
                _IsHeader = value;
                OnPropertyChanged(nameof(IsHeader));
            }
        }

        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                _IsEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public bool IsReadOnly
        {
            get { return _IsReadOnly; }
            set
            {
                _IsReadOnly = value;
                OnPropertyChanged(nameof(IsReadOnly));
            }
        }

        public int Row
        {
            get { return _Row; }
            set
            {
                _Row = value;
                OnPropertyChanged(nameof(Row));
            }
        }

        public int Column
        {
            get { return _Column; }
            set
            {
                _Column = value;
                OnPropertyChanged(nameof(Column));
            }
        }

        /// <summary>
        /// Only replacing the whole list raises PropertyChanged; adding or removing items in the
        /// existing list sends no notification.
        /// </summary>
        public List<ICurveCell> Children
        {
            get { return _Children; }
            set
            {
                _Children = value;
                OnPropertyChanged(nameof(Children));
            }
        }

        public string AncestorsGroup
        {
            get { return _AncestorsGroup; }
            set
            {
                _AncestorsGroup = value;
                OnPropertyChanged(nameof(AncestorsGroup));
            }
        }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public bool IsEditing
        {
            get { return _IsEditing; }
            set
            {
                _IsEditing = value;
                OnPropertyChanged(nameof(IsEditing));
            }
        }

        /// <summary>
        /// Tag is not copied by Clone, compared by Equals or used in GetHashCode, so it never
        /// affects whether two cells match.
        /// </summary>
        public object Tag
        {
            get { return _Tag; }
            set
            {
                _Tag = value;
                OnPropertyChanged(nameof(Tag));
            }
        }

        public string AutomationId
        {
            get { return _AutomationId; }
            set
            {
                _AutomationId = value;
                OnPropertyChanged(nameof(AutomationId));
            }
        }

        /// <summary>
        /// Going through the setters raises PropertyChanged, but nothing can have subscribed yet,
        /// so these are only default values: Content empty, enabled, AutomationId empty.
        /// </summary>
        public CurveCellViewModel()
        {
            this.Content = string.Empty;
            this.IsEnabled = true;
            this.AutomationId = string.Empty;
        }

        /// <summary>
        /// IsSelected and Tag are not set here, so a clone of a selected cell starts unselected
        /// with a null Tag.
        /// </summary>
        public object Clone()
        {
            CurveCellViewModel clone = new CurveCellViewModel()
            {
                AutomationId = this.AutomationId,
                Content = this.Content,
                IsHeader = this.IsHeader,
                IsEnabled = this.IsEnabled,
                IsReadOnly = this.IsReadOnly,
                Row = this.Row,
                Column = this.Column,
                AncestorsGroup = this.AncestorsGroup,
                IsEditing = this.IsEditing
            };

            if (this.Children != null)
            {
                clone.Children = new List<ICurveCell>();
                for (int i = 0; i < this.Children.Count; i++)
                {
                    // Recursion clones the whole child tree; the clone's list holds new cells, so
                    // editing a cloned child leaves the source's child unchanged.
                    clone.Children.Add(this.Children[i].Clone() as CurveCellViewModel);
                }
            }
            return (object)clone;
        }

        public override bool Equals(object obj)
        {
            bool areCellsEqual = false;
            CurveCellViewModel otherCell = obj as CurveCellViewModel;

            // The null check comes first and && short-circuits, so a null or
            // non-CurveCellViewModel argument returns false before any property is read; Content
            // uses its own Equals, so two distinct strings "A" and "A" count as equal.
            areCellsEqual = (otherCell != null) &&
                this.AutomationId == otherCell.AutomationId &&
                this.Content.Equals(otherCell.Content) &&
                this.IsHeader == otherCell.IsHeader &&
                this.IsEnabled == otherCell.IsEnabled &&
                this.IsReadOnly == otherCell.IsReadOnly &&
                this.Row == otherCell.Row &&
                this.Column == otherCell.Column &&
                this.AncestorsGroup == otherCell.AncestorsGroup &&
                this.IsEditing == otherCell.IsEditing;

            if (areCellsEqual)
            {
                // Both lists null means the scalar result stands; exactly one null makes the cells
                // unequal even when the other list is empty.
                if ((this.Children == null) && (otherCell.Children == null))
                {
                }
                else if (((this.Children != null) && (otherCell.Children == null)) ||
                     ((this.Children == null) && (otherCell.Children != null)))
                {
                    areCellsEqual = false;
                }
                else if ((this.Children != null) && (otherCell.Children != null))
                {
                    // Lists of different length are unequal without comparing any child.
                    if (this.Children.Count != otherCell.Children.Count)
                    {
                        areCellsEqual = false;
                    }
                    else
                    {
                        for (int i = 0; i < this.Children.Count; i++)
                        {
                            // Children must match position by position, so [a, b] and [b, a] are
                            // unequal; a null child on this side yields false through the
                            // null-coalescing fallback, and the loop stops at the first mismatch.
                            areCellsEqual &= this.Children[i]?.Equals(otherCell.Children[i]) ?? false;
                            if (!areCellsEqual)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return areCellsEqual;
        }

        /// <summary>
        /// The hash is built from mutable state, so a cell changed after being added to a hash set
        /// or used as a dictionary key is no longer found there. Children contributes only its
        /// count, or -1 when null. The multiply-add overflows for most inputs and relies on
        /// unchecked wrapping, which is the C# default.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = -365293365;
            // AutomationId, IsSelected and Tag are left out, and Children enters only as its
            // count, so two cells that Equals reports as equal still produce the same hash.
            hashCode = hashCode * -1521134295 + EqualityComparer<object>.Default.GetHashCode(_Content);
            hashCode = hashCode * -1521134295 + EqualityComparer<object>.Default.GetHashCode(this.Content);
            hashCode = hashCode * -1521134295 + _IsHeader.GetHashCode();
            hashCode = hashCode * -1521134295 + this.IsHeader.GetHashCode();
            hashCode = hashCode * -1521134295 + _IsEnabled.GetHashCode();
            hashCode = hashCode * -1521134295 + this.IsEnabled.GetHashCode();
            hashCode = hashCode * -1521134295 + _IsReadOnly.GetHashCode();
            hashCode = hashCode * -1521134295 + this.IsReadOnly.GetHashCode();
            hashCode = hashCode * -1521134295 + _Row.GetHashCode();
            hashCode = hashCode * -1521134295 + this.Row.GetHashCode();
            hashCode = hashCode * -1521134295 + _Column.GetHashCode();
            hashCode = hashCode * -1521134295 + this.Column.GetHashCode();
            hashCode = hashCode * -1521134295 + (_Children?.Count ?? -1);
            hashCode = hashCode * -1521134295 + (this.Children?.Count ?? -1);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_AncestorsGroup);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.AncestorsGroup);
            hashCode = hashCode * -1521134295 + _IsEditing.GetHashCode();
            hashCode = hashCode * -1521134295 + this.IsEditing.GetHashCode();
            return hashCode;
        }
    }
}
