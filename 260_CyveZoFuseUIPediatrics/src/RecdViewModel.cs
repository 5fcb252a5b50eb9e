using System;
using System.ComponentModel;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using ISession = CyveZo.Fuse.Domain.Interfaces.ISession;
namespace CyveZo.Fuse.UI.Pediatrics
{
    /// <summary>
    ///   This is the VM for the RECD Measurements Tab.
    /// </summary>
    public class RecdViewModel : REMBaseViewModel
    {
        #region class level variables

        readonly RemDataType _RemType;
        readonly DirtyFlagMeasurementData _DirtyFlagMeasurementDataLeft = DirtyFlagMeasurementData.DF_RECD_LEFT;
        readonly DirtyFlagMeasurementData _DirtyFlagMeasurementDataRight = DirtyFlagMeasurementData.DF_RECD_RIGHT;

        #endregion

        #region Constructors

        /// <summary>
        ///   Initializes a new instance of the
        ///   <see cref="RecdViewModel" />
        ///   class.
        /// </summary>
        /// <param name="session"> The session. </param>
        /// <param name="strSvcMgr"> The string manager to use </param>
        /// <param name="editMode"> if the VM is used to edit the data </param>
        public RecdViewModel(ISession session, IStringServiceManager strSvcMgr, bool editMode)
            : base(session, strSvcMgr, editMode)
        {
            if (session != null)
            {
                // Outside edit mode the session's own RECD objects are used directly; in edit mode
                // clones are edited so the session changes only when SaveChanges runs.
                if (!editMode)
                {
                    _MeasuredDataLeft = session.RECDLeft;
                    _MeasuredDataRight = session.RECDRight;
                }
                else
                {
                    _MeasuredDataLeft = Utils.Clone((session.RECDLeft)) as RealEarMeasurementData;
                    _MeasuredDataRight = Utils.Clone((session.RECDRight)) as RealEarMeasurementData;
                }
                // Runs only when a session exists, so with no session the tab stays uninitialized.
                Initialize(true);
            }
        }

        #endregion
                
        public static readonly PropertyChangedEventArgs TransducerRightChangedArgs = new PropertyChangedEventArgs("TransducerRight");
        public static readonly PropertyChangedEventArgs TransducerLeftChangedArgs = new PropertyChangedEventArgs("TransducerLeft");
        #region Property Declarations

        /// <summary>
        ///   Gets the type of the Rem.
        /// </summary>
        /// <value> The type of the rem. </value>
        public RemDataType RemType
        {
            get { return _RemType; }
        }

        /// <summary>
        ///   Gets the dirty flag settings for the working measured data.
        /// </summary>
        /// <value> The dirty flag measurement data left. </value>
        public DirtyFlagMeasurementData DirtyFlagMeasurementDataLeft
        {
            get { return _DirtyFlagMeasurementDataLeft; }
        }

        /// <summary>
        ///   Gets the dirty flag settings for the working measured data.
        /// </summary>
        /// <value> The dirty flag measurement data right. </value>
        public DirtyFlagMeasurementData DirtyFlagMeasurementDataRight
        {
            get { return _DirtyFlagMeasurementDataRight; }
        }

        /// <summary>
        ///   Gets or sets the right product transducer.
        /// </summary>
        /// <value> The transducer. </value>
        public PreferenceEnum TransducerRight
        {
            get
            {
                // Null means not yet loaded: the first read fetches the stored preference and
                // fills estimated values with the initial flag set to true, while later reads
                // reuse the cached value.
                if (_TransducerRight == null)
                {
                    _TransducerRight = GetTransducerPreference(EarSide.RIGHT_EAR);
                    PopulateEstimatedValues(RemType, EarSide.RIGHT_EAR, true);
                }
                return _TransducerRight;
            }
            set
            {
                // The assignment has to come before PopulateEstimatedValues so that estimates use
                // the new transducer; the change event then lets the dialog recompute its save
                // state.
                _TransducerRight = value;
                PopulateEstimatedValues(RemType, EarSide.RIGHT_EAR, false);
                OnPropertyChanged(TransducerRightChangedArgs);
            }
        }

        /// <summary>
        ///   Gets or sets the left product transducer.
        /// </summary>
        /// <value> The transducer. </value>
        public PreferenceEnum TransducerLeft
        {
            get
            {
                if (_TransducerLeft == null)
                {
                    _TransducerLeft = GetTransducerPreference(EarSide.LEFT_EAR);
                    PopulateEstimatedValues(RemType, EarSide.LEFT_EAR, true);
                }
                return _TransducerLeft;
            }
            set
            {
                _TransducerLeft = value;
                PopulateEstimatedValues(RemType, EarSide.LEFT_EAR, false);
                OnPropertyChanged(TransducerLeftChangedArgs);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        ///   This saves the changes and notifies the session that they have been made, it must be called to save the data for export.
        /// </summary>
        public void SaveChanges()
        {
            SaveChanges(_DirtyFlagMeasurementDataRight, _DirtyFlagMeasurementDataLeft);
        }

        /// <summary>
        ///   This gets/loads preference information based on the unique identifiers for the individual measurements.
        /// </summary>
        /// <param name="earSide"> The ear side to get the transducer info for </param>
        /// <returns> PreferenceEnum if set </returns>
        public PreferenceEnum GetTransducerPreference(EarSide earSide)
        {
            // The preference is stored under the key "RecdTransducer" and qualified by the RemType
            // name.
            return GetTransducerPreference(earSide, "RecdTransducer", RemType.ToString());
        }

        #endregion

        #region event handlers

        /// <summary>
        ///   handles the event of left ear product transducer changing. We need to propagate the constant offsets to the dependent chart(s)
        /// </summary>
        /// <param name="sender"> not used </param>
        /// <param name="e"> The
        ///   <see cref="System.EventArgs" />
        ///   instance containing the event data. </param>
        protected override void TransducerLeft_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // suppress multiple save/publish changes as we handle them all here
            try
            {
                // The flag is reset in finally, so an exception thrown while recomputing cannot
                // leave later updates suppressed.
                _IsInternalUpdate = true;
                PopulateEstimatedValues(RemType, EarSide.LEFT_EAR, false);
                AddPredictedCurvesToChartControl(EarSide.LEFT_EAR);
                // Marks the predicted curve as changed so HaveChanges reports it, and the event
                // that follows makes the dialog enable save.
                _HasPredictedValueLeftChanged = true;
                OnPropertyChanged(TransducerLeftChangedArgs);
            }
            finally
            {
                _IsInternalUpdate = false;
            }
        }

        /// <summary>
        ///   handles the event of right ear product transducer changing. We need to propagate the constant offsets to the dependent chart(s)
        /// </summary>
        /// <param name="sender"> not used </param>
        /// <param name="e"> The
        ///   <see cref="System.EventArgs" />
        ///   instance containing the event data. </param>
        protected override void TransducerRight_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // suppress multiple save/publish changes as we handle them all here
            try
            {
                _IsInternalUpdate = true;
                PopulateEstimatedValues(RemType, EarSide.RIGHT_EAR, false);
                AddPredictedCurvesToChartControl(EarSide.RIGHT_EAR);
                _HasPredictedValueRightChanged = true;
                OnPropertyChanged(TransducerRightChangedArgs);
            }
            finally
            {
                _IsInternalUpdate = false;
            }
        }

        #endregion
    }
}
