/*
 * Holds one audiogram: an ID, a creation date that raises change notifications through
 * SetProperty, and a collection of curves. Clear empties the points of each curve but keeps the
 * curves themselves in the collection.
 */
using CyveZo.Fuse2.IStandAloneDataProvider.Support;
using System;
using System.Collections.ObjectModel;

namespace CyveZo.Fuse2.IStandAloneDataProvider
{
    public class Audiogram : NotifyPropertyChanged
    {
        public Audiogram()
        {
            // The creation date starts at construction time and can be overwritten through the
            // setter.
            CreateDate = DateTime.Now;
        }

        private DateTime? _CreateDate;

        public long ID { get; set; }
        public DateTime? CreateDate
        {
            get { return _CreateDate; }
            set { SetProperty(ref _CreateDate, value); }
        }

        public ObservableCollection<Curve> Curves { get; set; } = new ObservableCollection<Curve>();

        public void Clear()
        {
            foreach (var curve in Curves)
            {
                curve.Clear();
            }
        }
    }
}
