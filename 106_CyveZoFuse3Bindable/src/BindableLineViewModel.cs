/*
 * Holds the two end points of a line as four bindable coordinates, each setter passing through the
 * base class's SetProperty.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableLineViewModel : BindableShapeViewModel, IBindableLineViewModel
    {
        private double _X1;
        private double _Y1;
        private double _X2;
        private double _Y2;

        public double X1
        {
            get { return _X1; }
            set { SetProperty(ref _X1, value); }
        }

        public double Y1
        {
            get { return _Y1; }
            set { SetProperty(ref _Y1, value); }
        }

        public double X2
        {
            get { return _X2; }
            set { SetProperty(ref _X2, value); }
        }

        public double Y2
        {
            get { return _Y2; }
            set { SetProperty(ref _Y2, value); }
        }

        /// <summary>
        /// Protected internal, so only code in this assembly or a derived class can create one.
        /// </summary>
        protected internal BindableLineViewModel() { }
    }
}
