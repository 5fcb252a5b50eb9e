using System.Collections.Generic;
using System.ComponentModel;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Talrelio.ViewModels
{
    /// <summary>
    /// The fit page's target gain multiplier: the session's target percentage as 60..110 %; a new
    /// choice scales both instruments' gains through the framework controller. An initial fit or a
    /// read brings the session's percentage back without applying it.
    /// </summary>
    public class TargetMultipliersVM : INotifyPropertyChanged
    {
        private readonly IFrameWorkController _FrameWorkController;
        private readonly ISession _Session;
        private int _SelectedValue;

        public TargetMultipliersVM(IFrameWorkController frameWorkController)
            : this(frameWorkController, Session.Instance)
        {
        }

        public TargetMultipliersVM(IFrameWorkController frameWorkController, ISession session)
        {
            _FrameWorkController = frameWorkController;
            _Session = session;
            _SelectedValue = getPercentageValue(_Session.TargetPercentageValue);
            if (_FrameWorkController != null)
            {
                _FrameWorkController.InitialFitCompletedHandler += OnSessionPercentageChanged;
                _FrameWorkController.ReadProcessCompleted += OnSessionPercentageChanged;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The choices, in the order shown.
        /// </summary>
        public List<int> Values { get; } = new List<int> { 60, 70, 80, 90, 100, 110 };

        public int SelectedValue
        {
            get { return _SelectedValue; }
            set
            {
                if (_SelectedValue == value)
                {
                    return;
                }
                _SelectedValue = value;
                _FrameWorkController?.ApplyPercentageGain(getTargetPercentage(value));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedValue)));
            }
        }

        /// <summary>
        /// A value not offered counts as 100 %.
        /// </summary>
        public TargetPercentage getTargetPercentage(int value)
        {
            switch (value)
            {
                case 60: return TargetPercentage.Sixty;
                case 70: return TargetPercentage.Seventy;
                case 80: return TargetPercentage.Eighty;
                case 90: return TargetPercentage.Ninety;
                case 110: return TargetPercentage.HunderedAnd10;
                default: return TargetPercentage.Hundred;
            }
        }

        private static int getPercentageValue(TargetPercentage percentage)
        {
            switch (percentage)
            {
                case TargetPercentage.Sixty: return 60;
                case TargetPercentage.Seventy: return 70;
                case TargetPercentage.Eighty: return 80;
                case TargetPercentage.Ninety: return 90;
                case TargetPercentage.HunderedAnd10: return 110;
                default: return 100;
            }
        }

        private void OnSessionPercentageChanged(object sender, FuseWorkerCompletedEventArgs e)
        {
            _SelectedValue = getPercentageValue(_Session.TargetPercentageValue);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedValue)));
        }

        public void UnSubscribe()
        {
            if (_FrameWorkController != null)
            {
                _FrameWorkController.InitialFitCompletedHandler -= OnSessionPercentageChanged;
                _FrameWorkController.ReadProcessCompleted -= OnSessionPercentageChanged;
            }
        }
    }
}
