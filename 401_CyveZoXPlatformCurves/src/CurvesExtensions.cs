using System.Collections.ObjectModel;

namespace CyveZo.XPlatform.Curves
{
    public static class CurvesExtensions
    {
        /// <summary>
        /// A new collection holding a clone of each curve.
        /// </summary>
        public static object Clone(this ObservableCollection<ICurve> curves)
        {
            var copy = new ObservableCollection<ICurve>();
            foreach (var curve in curves)
            {
                copy.Add(curve?.Clone() as ICurve);
            }

            return copy;
        }
    }
}
