/*
 * Holds one cell of a grid, with its content, row and column, a numeric value, state flags and an
 * optional list of child cells, all stored as WPF dependency properties so they can be bound and
 * styled. Each CLR property only forwards to GetValue and SetValue on its registered property.
 * Clone builds a new cell with every property copied and recurses into Children, so the copy owns
 * its own tree of child cells rather than sharing the source's list.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace CyveZo.Fuse2.CurveAdjustmentControl
{
    public class CurveCell : DependencyObject, ICurveCell, ICloneable
    {
        /// <summary>
        /// The defaults registered in metadata are what a new cell starts with: Content is the
        /// empty string, Row, Column and CellValue are zero, and the flags are false except
        /// IsEnabled.
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(CurveCell), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsHeaderProperty =
            DependencyProperty.Register("IsHeader", typeof(bool), typeof(CurveCell), new PropertyMetadata(false));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(CurveCell), new PropertyMetadata(false));

        public static readonly DependencyProperty RowProperty =
            DependencyProperty.Register("Row", typeof(int), typeof(CurveCell), new PropertyMetadata(0));
        public static readonly DependencyProperty ColumnProperty =
            DependencyProperty.Register("Column", typeof(int), typeof(CurveCell), new PropertyMetadata(0));

        /// <summary>
        /// Children and AncestorsGroup register no metadata, so both default to null; a cell with
        /// no children keeps Children null, which Clone checks for.
        /// </summary>
        public static readonly DependencyProperty ChildrenProperty =
            DependencyProperty.Register("Children", typeof(List<ICurveCell>), typeof(CurveCell));

        public static readonly DependencyProperty AncestorsGroupProperty =
           DependencyProperty.Register("AncestorsGroup", typeof(string), typeof(CurveCell));

        /// <summary>
        /// IsEnabled is the only flag registered with a true default, so a fresh cell is enabled
        /// but not selected, editing, read-only or a header.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(CurveCell), new PropertyMetadata(true));

        public static readonly DependencyProperty CellValueProperty =
            DependencyProperty.Register("CellValue", typeof(double), typeof(CurveCell), new PropertyMetadata(0.0));

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(CurveCell), new PropertyMetadata(false));

        public static readonly DependencyProperty IsEditingProperty =
            DependencyProperty.Register("IsEditing", typeof(bool), typeof(CurveCell), new PropertyMetadata(false));

        public static readonly DependencyProperty AutomationIdProperty =
            DependencyProperty.Register("AutomationId", typeof(string), typeof(CurveCell), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The wrappers only forward to GetValue and SetValue; bindings, styles and animations
        /// write the dependency property directly and skip these setters, so logic that must run on
        /// change belongs in metadata callbacks, not here.
        /// </summary>
        public object Content
        {
            get { return (object)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public bool IsHeader
        {
            get { return (bool)GetValue(IsHeaderProperty); }
            set { SetValue(IsHeaderProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public int Row
        {
            get { return (int)GetValue(RowProperty); }
            set { SetValue(RowProperty, value); }
        }

        public int Column
        {
            get { return (int)GetValue(ColumnProperty); }
            set { SetValue(ColumnProperty, value); }
        }

        public List<ICurveCell> Children
        {
            get { return (List<ICurveCell>)GetValue(ChildrenProperty); }
            set { SetValue(ChildrenProperty, value); }
        }

        public string AncestorsGroup
        {
            get { return (string)GetValue(AncestorsGroupProperty); }
            set { SetValue(AncestorsGroupProperty, value); }
        }

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        public double CellValue
        {
            get { return (double)GetValue(CellValueProperty); }
            set { SetValue(CellValueProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set { SetValue(IsEditingProperty, value); }
        }

        public string AutomationId
        {
            get { return (string)GetValue(AutomationIdProperty); }
            set { SetValue(AutomationIdProperty, value); }
        }

        /// <summary>
        /// Content and AncestorsGroup are copied by reference, so the clone shares the same content
        /// object while getting a fresh Children list.
        /// </summary>
        public object Clone()
        {
            CurveCell clone = new CurveCell()
            {
                AutomationId = this.AutomationId,
                Content = this.Content,
                IsHeader = this.IsHeader,
                IsReadOnly = this.IsReadOnly,
                Row = this.Row,
                Column = this.Column,
                AncestorsGroup = this.AncestorsGroup,
                IsEnabled = this.IsEnabled,
                CellValue = this.CellValue,
                IsSelected = this.IsSelected,
                IsEditing = this.IsEditing
            };

            // A null Children stays null on the clone, and an empty list becomes a new empty list,
            // so the two cases stay distinct after copying.
            if (this.Children != null)
            {
                clone.Children = new List<ICurveCell>();
                for (int i = 0; i < this.Children.Count; i++)
                {
                    // Each child clones itself through its own Clone, so a tree three levels deep
                    // is copied all the way down, one recursive call per cell.
                    clone.Children.Add(this.Children[i].Clone() as CurveCell);
                }
            }
            return (object)clone;
        }
    }
}
