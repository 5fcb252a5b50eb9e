/*
 * Holds a curve collection together with a flag telling whether it comes from the current satisfy
 * curves.
 */
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.FittingControls
{
    public class CurvesSet
    {
        #region Members

        private CurveCollection _Curves = new CurveCollection();

        #endregion Members

        #region Properties

        public CurveCollection Curves
        {
            get
            {
                // A null collection is replaced with an empty one on read, so Curves never returns
                // null, even after being set to null.
                if (this._Curves == null)
                {
                    this._Curves = new CurveCollection();
                }

                return this._Curves;
            }
            set
            {
                this._Curves = value;
            }
        }

        public bool IsSatisfyCurrentCurve { get; set; }

        #endregion Properties
    }
}
