using System;
using System.Windows;

namespace CyveZo.Fuse3.Material
{
    /// <summary>
    /// Holds the state for a <see cref="MaterialColumnChangedEventArgs"/>.
    /// </summary>
    public class MaterialColumnChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Material column.
        /// </summary>
        public MaterialColumn MaterialColumn { get; }

        /// <summary>
        /// The parameterless form leaves MaterialColumn null, so handlers must allow for a null
        /// column.
        /// </summary>
        public MaterialColumnChangedEventArgs()
            : this(null)
        {
        }

        /// <summary>
        /// Constructs material column changed event args.
        /// </summary>
        /// <param name="materialColumn"></param>
        public MaterialColumnChangedEventArgs(MaterialColumn materialColumn)
        {
            this.MaterialColumn = materialColumn;
        }

    }   // end-class: MaterialColumnChangedEventArgs
}
