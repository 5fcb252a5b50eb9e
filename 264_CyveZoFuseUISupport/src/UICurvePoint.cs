/*
 * Exposes one SysCurvePoint to chart binding, reading frequency, masking and response flags from
 * it and raising PropertyChanged whenever Intensity is assigned; UICurve listens to that event to
 * copy the new value back to its base curve.
 */
using System;
using System.ComponentModel;
using CyveZo.Fuse.Common;


namespace CyveZo.Fuse.UI.Support
{
    public class UICurvePoint : INotifyPropertyChanged
    {
        private SysCurvePoint _SysPoint;
        private EarSide _Side;

        public UICurvePoint(CurveTypes curveType, EarSide side, SysCurvePoint basePt)
        {

            if (basePt == null) 
            { 
                // Every property reads through the base point, so a wrapper cannot be built
                // without one.
                throw new ArgumentNullException();
            }

            this.Type = curveType;
            _Side = side;
            _SysPoint = basePt;
        }

        private NodeShape theSymbol;

        public NodeShape Symbol 
        {
            get 
            {
                // The symbol is computed once, on first read, from the masked and no-response
                // flags at that moment, and is not refreshed afterwards.
                if (theSymbol == null)
                {
                    theSymbol = ChartSymbols.GetChartNodeSymbol(this.Type, _Side, this._SysPoint.IsMasked, _SysPoint.IsNoResponse);
                }

                return theSymbol;
            }
        }

        public CurveTypes Type { get; private set; }

        public double Frequency 
        {
            get 
            {
                return _SysPoint.Frequency;
            }
        }

        public double Intensity 
        {
            get 
            {
                return _SysPoint.Intensity;
            }
            set 
            {
                // Raises the event on every assignment, even when the value is unchanged;
                // UICurve's handler ignores values equal to the base point's.
                _SysPoint.Intensity = value;
                OnPropertyChanged("Intensity");
            }
        }

        public bool IsMasked 
        {
            get 
            {
                return _SysPoint.IsMasked;
            }
        }

        public bool IsNoResponse
        {
            get 
            {
                return _SysPoint.IsNoResponse;
            }
        }



        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
