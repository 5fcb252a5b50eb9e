using Prism.Mvvm;
using System.Collections.Generic;


namespace CyveZo.Fuse2.Summary.ViewModels
{
    /// <summary>
    /// TableRow View model
    /// </summary>
    public class TableRowViewModel : BindableBase
    {
        /// <summary>
        /// The row header 
        /// </summary>
        public object RowHeader { get; set; }

        /// <summary>
        /// List of row values
        /// </summary>
        public List<object> Values { get; set; }
    }
}
