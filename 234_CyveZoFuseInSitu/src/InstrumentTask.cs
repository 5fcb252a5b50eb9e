using System;
using System.ComponentModel;
using System.Text;
using System.Windows;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.InSitu
{
    /// <summary>
    /// Provides the functionality to Check the HA instruments
    /// </summary>
    public sealed class InstrumentTask : PreparationWizardTask
    {
        #region PUBLIC:
        #region CONSTRUCTORS:

        /// <summary>
        /// Initializes the class
        /// </summary>
        /// <param name="rightDeviceAge">Right device age</param>
        /// <param name="leftDeviceAge">Left device age</param>
        /// <param name="stringService">String service</param>
        public InstrumentTask(DateTime? rightDeviceAge, DateTime? leftDeviceAge, IStringServiceManager stringService)
        {
            _StringService = stringService;
            _RightDeviceAge = rightDeviceAge;
            _LeftDeviceAge = leftDeviceAge;
            if (_StringService == null)
            {
                throw new ArgumentNullException("A string service is required");
            }
            this.ID = "InstrumentTask"; // Unique ID
            this.Name = _StringService.GetString(LocalStringIDs.Name);
            this.Description = _StringService.GetString(LocalStringIDs.Description);
        }

        #endregion CONSTRUCTORS:
        #region WORKING_FUNCTIONS:

        /// <summary>
        /// Checks the age of the instruments
        /// </summary>
        public override void Run()
        {
            this.State = TaskStates.Running;
            this.Result = null;
            // Each side is judged on its own, and a side with no date never warns.
            bool buildUp_L = this.IsBuildUpPossible(EarSide.LEFT_EAR);
            bool buildUp_R = this.IsBuildUpPossible(EarSide.RIGHT_EAR);
            // Both sides old gives the binaural warning, one side gives the monaural warning. If
            // neither side is old, Result stays null.
            if (buildUp_R && buildUp_L)
            {
                this.Result = _StringService.GetString(LocalStringIDs.BinauralWarning);
            }
            else if (buildUp_R || buildUp_L)
            {
                this.Result = _StringService.GetString(LocalStringIDs.MonauralWarning);
            }
            // Any old instrument makes the check a Warning, never a Failed, so the wizard can
            // still go on.
            if (buildUp_R || buildUp_L)
            {
                this.State = TaskStates.Warning;
            }
            else
            {
                this.State = TaskStates.Success;
            }

            // Throw the completed event
            this.RaiseCompletedEvent(null);
        }

        #endregion WORKING_FUNCTIONS:

        /// <summary>
        /// Gets the current result for this task
        /// </summary>
        public ObjectName Result
        {
            get
            {
                return _Result;
            }
            private set
            {
                _Result = value;
                NotifyChange(_ResultArgs);
            }
        }
        #endregion PUBLIC:
        #region PRIVATE:

        #region METHODS:

        /// <summary>
        /// Find if a buildup is possible for the specified side
        /// </summary>
        /// <param name="side">Current side</param>
        /// <returns>Returns true if buildup is possible, false otherwise</returns>
        private bool IsBuildUpPossible(EarSide side)
        {
            bool result = false;
            // Only Right or Left are evaluated. Both and None always return false.
            if (side != EarSide.BOTH_EARS && side != EarSide.NO_EARS)
            {
                DateTime? age = side == EarSide.RIGHT_EAR ? _RightDeviceAge : _LeftDeviceAge;
                if (age.HasValue == true)
                {
                    // More than 730 days, about two years, counts as old. An instrument exactly
                    // 730 days old does not warn.
                    result = DateTime.Now.Subtract(age.Value).TotalDays > 730;
                }
            }
            return result;
        }
        #endregion METHODS:
        #endregion PRIVATE:
        #region VARIABLES:

        private DateTime? _RightDeviceAge;
        private DateTime? _LeftDeviceAge;
        private IStringServiceManager _StringService;

        #endregion VARIABLES:
        #region PROPERTIES:

        /// <summary>
        /// This class contains all local Ids for text resources.
        /// </summary>
        private static class LocalStringIDs
        {
            public const string Name = "5746";
            public const string Description = "5747";
            public const string BinauralWarning = "5748";
            public const string MonauralWarning = "5749";
            public const string OneDeviceRequiredException = "5784";
        }

        private static readonly PropertyChangedEventArgs _ResultArgs = new PropertyChangedEventArgs("Result");
        private ObjectName _Result;
        #endregion PROPERTIES:
    }
}
