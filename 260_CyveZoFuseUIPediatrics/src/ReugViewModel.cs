/*
 * Holds the left- and right-ear REUG measurement data for a session and ties each ear's transducer
 * preference to the estimated and predicted values that REMBaseViewModel manages. The constructor
 * loads the session's REUG data and then calls Initialize. In view mode it keeps the session
 * objects themselves; in edit mode it keeps what Utils.Clone returns for them. Transducer
 * preferences load lazily on first read. Every change, whether through a setter or a transducer
 * change handler, repopulates the estimated values for that ear and raises the matching change
 * notification. SaveChanges hands both REUG dirty flags to the base save.
 */
using System.ComponentModel;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.UI.Pediatrics
{
    public class ReugViewModel : REMBaseViewModel
    {
        /// <summary>
        /// Shared event-args instances, so each raise for a transducer property reuses one object
        /// instead of allocating; the names must match the property names for bindings to update.
        /// </summary>
        public static readonly PropertyChangedEventArgs TransducerRightChangedArgs = new PropertyChangedEventArgs("TransducerRight");
        public static readonly PropertyChangedEventArgs TransducerLeftChangedArgs = new PropertyChangedEventArgs("TransducerLeft");
        /// <summary>
        /// Passed to every PopulateEstimatedValues call here and, through ToString, used as the
        /// type name in GetTransducerPreference.
        /// </summary>
        private readonly RemDataType _RemType = RemDataType.REUG;

        private readonly DirtyFlagMeasurementData _DirtyFlagMeasurementDataLeft = DirtyFlagMeasurementData.DF_REUG_LEFT;

        private readonly DirtyFlagMeasurementData _DirtyFlagMeasurementDataRight = DirtyFlagMeasurementData.DF_REUG_RIGHT;
        public CyveZo.Fuse.Common.RemDataType RemType
        {
            get { return this._RemType; }
        }

        public CyveZo.Fuse.Common.DirtyFlagMeasurementData DirtyFlagMeasurementDataLeft
        {
            get { return this._DirtyFlagMeasurementDataLeft; }
        }

        public CyveZo.Fuse.Common.DirtyFlagMeasurementData DirtyFlagMeasurementDataRight
        {
            get { return this._DirtyFlagMeasurementDataRight; }
        }

        public PreferenceEnum TransducerRight
        {
            get
            {
                // Null marks a preference not yet read: the first get loads it and populates the
                // estimated values with the true flag, while the setter always passes false.
                if (this._TransducerRight == null)
                {
                    this._TransducerRight = GetTransducerPreference(EarSide.RIGHT_EAR);
                    PopulateEstimatedValues(this._RemType, EarSide.RIGHT_EAR, true);                }
                return this._TransducerRight;
            }
            set
            {
                this._TransducerRight = value;
                PopulateEstimatedValues(RemDataType.REUG, EarSide.RIGHT_EAR, false);

                OnPropertyChanged(TransducerRightChangedArgs);
            }
        }

        public PreferenceEnum TransducerLeft
        {
            get
            {
                if (this._TransducerLeft == null)
                {
                    this._TransducerLeft = GetTransducerPreference(EarSide.LEFT_EAR);
                    PopulateEstimatedValues(this._RemType, EarSide.LEFT_EAR, true);
                }
                return this._TransducerLeft;
            }
            set
            {
                this._TransducerLeft = value;
                PopulateEstimatedValues(this._RemType, EarSide.LEFT_EAR, false);

                OnPropertyChanged(TransducerLeftChangedArgs);
            }
        }

        public ReugViewModel(ISession session, IStringServiceManager strSvcMgr, bool editMode)
            : base(session, strSvcMgr, editMode)
        {
            // With a null session no measurement data is assigned and Initialize is never called.
            if (session != null)
            {
                if (!editMode)
                {
                    this._MeasuredDataLeft = session.REUGLeft;
                    this._MeasuredDataRight = session.REUGRight;
                }
                else
                {
                    // The as cast leaves a field null if the cloned object is not a
                    // RealEarMeasurementData.
                    this._MeasuredDataLeft = Utils.Clone(session.REUGLeft) as RealEarMeasurementData;
                    this._MeasuredDataRight = Utils.Clone(session.REUGRight) as RealEarMeasurementData;
                }
                Initialize(true);
            }
        }

        public void SaveChanges()
        {
            SaveChanges(this._DirtyFlagMeasurementDataRight, this._DirtyFlagMeasurementDataLeft);
        }

        public PreferenceEnum GetTransducerPreference(EarSide earSide)
        {
            // Looks up the preference under the fixed key ReugTransducer together with the enum
            // name of the REM type, REUG.
            return GetTransducerPreference(earSide, "ReugTransducer", this._RemType.ToString());
        }

        protected override void TransducerLeft_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // The flag stays set while estimates and chart curves are rebuilt and the change
                // is raised, and the finally clears it even if one of those steps throws.
                _IsInternalUpdate = true;
                this._HasPredictedValueLeftChanged = true;
                PopulateEstimatedValues(this._RemType, EarSide.LEFT_EAR, false);
                AddPredictedCurvesToChartControl(EarSide.LEFT_EAR);
                OnPropertyChanged(TransducerLeftChangedArgs);
            }
            finally
            {
                _IsInternalUpdate = false;
            }
        }

        protected override void TransducerRight_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                _IsInternalUpdate = true;
                this._HasPredictedValueRightChanged = true;
                PopulateEstimatedValues(this._RemType, EarSide.RIGHT_EAR, false);
                AddPredictedCurvesToChartControl(EarSide.RIGHT_EAR);
                OnPropertyChanged(TransducerRightChangedArgs);
            }
            finally
            {
                _IsInternalUpdate = false;
            }
        }
    }
}
