/*
 * View model for one logged observation: an id, a binaural flag, a description and a side as
 * ObjectName values, and an optional chart model, with HasChart true when one is attached. Only
 * Description and Side raise change notifications through SetProperty; the other properties are
 * plain auto-properties.
 */
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Patient.ViewModels.DataLogging
{
    public class Observation : BaseViewModel
    {
        private ObjectName _Description;
        private ObjectName _Side;

        public ObjectName Description
        {
            get => _Description;
            set => SetProperty(ref _Description, value);
        }

        public ObjectName Side
        {
            get => _Side;
            set => SetProperty(ref _Side, value);
        }

        /// <summary>
        /// Both base constructor arguments are null, and IsBinaural is not set here, so it starts
        /// false.
        /// </summary>
        public Observation(long id, ObjectName description, ObjectName side, BaseChartModel relatedChartModel) : base(null, null)
        {
            ID = id;
            Description = description;
            Side = side;
            RelatedChartModel = relatedChartModel;
        }

        public long ID { get; set; }
        public bool IsBinaural { get; set; }

        public bool HasChart => RelatedChartModel != null;
        public BaseChartModel RelatedChartModel { get; set; }
    }
}
