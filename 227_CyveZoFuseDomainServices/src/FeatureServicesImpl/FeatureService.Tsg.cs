using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainServices.Common;
using CyveZo.Fuse.DomainServices.UndoRedoImpl;

namespace CyveZo.Fuse.DomainServices.FeatureServicesImpl
{    
   /// <summary>
   /// Service contract for linking the left and right TSG settings, on top of the general feature
   /// service.
   /// </summary>
   internal interface ITsgFeatureService : IFeatureService
   {

        /// <summary>
        /// Gets the is TSG link.
        /// </summary>
        /// <value>
        /// The is TSG link.
        /// </value>
        bool IsTsgLinked { get; }

        /// <summary>
        /// True only while the session is not loading from the host, reading from the device or
        /// reconfiguring.
        /// </summary>
        bool IsDomainStable();

        /// <summary>
        /// Gets the is TSG link available.
        /// </summary>
        /// <value>
        /// The is TSG link available.
        /// </value>
        bool IsTsgLinkAvailable { get; }

        /// <summary>
        /// Gets a value indicating whether [does TSG link exist].
        /// </summary>
        /// <value>
        /// <c>true</c> if [does TSG link exist]; otherwise, <c>false</c>.
        /// </value>
        bool DoesTsgLinkExist { get; }

        /// <summary>
        /// Links the TSG.
        /// </summary>
        /// <param name="isTsgLinked">if set to <c>true</c> [is TSG linked].</param>
        void LinkTsg(bool isTsgLinked);

        /// <summary>
        /// Links the TSG in all programs.
        /// </summary>
        void LinkTsgInAllPrograms();

        /// <summary>
        /// Sets the current program's features' value/.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="featureId">The feature id.</param>
        /// <param name="side">The side.</param>
        /// <param name="value">The value.</param>
        void SetCurrentProgramFeatureValue<T>(string featureId, EarSide side, T value);

        /// <summary>
        /// Gets the TSG domain features.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns></returns>
        IEnumerable<IFeature> GetTsgDomainFeatures(EarSide side);

        /// <summary>
        /// Compares the TSG.* linkable features between ears. With no index the locator's default
        /// program is used.
        /// </summary>
        bool AreLinkableFeaturesIdentical(int? programIndex = null);

        /// <summary>
        /// Gets or sets the apply e2 e.
        /// </summary>
        /// <value>
        /// The apply e2 e.
        /// </value>
        Action<bool> ApplyE2E { get; set; }
    }

    /// <summary>
    /// TSG linking over a binaural session. Linking writes the environmental and amplitude
    /// synchronization flags on both ears together.
    /// </summary>
    internal class TsgFeatureService : FeatureService, ITsgFeatureService
    {
        /// <summary>
        /// Set in the constructor to Left then Right, so availability checks always cover both
        /// ears.
        /// </summary>
        private readonly EarSide[] _BothSides = null;
        private readonly SessionValidator _SessionValidator;
        /// <summary>
        /// Features that must match between ears before LinkTsgInAllPrograms will link a program.
        /// </summary>
        private static readonly string[] _LinkableFeatures = new[] { "TSG.MaxVolDecrease", "TSG.MaxVolIncrease", "TSG.ModulationLevel", "TSG.ModulationSpeed", "TSG.Steering" };
        /// <summary>
        /// Static, so a delegate assigned through any instance is shared by every
        /// TsgFeatureService.
        /// </summary>
        private static Action<bool> _ApplyE2E = null;

        #region ITsgFeatureService Members

        /// <summary>
        /// Initializes a new instance of the <see cref="TsgFeatureService"/> class.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="recordingService">The recording service.</param>
        /// <param name="locator">The locator.</param>
        internal TsgFeatureService(Domain.Interfaces.ISession session, IFeatureRecordingService recordingService = null, IFeatureLocator locator = null)
            : base(session, recordingService, locator)
        {
            _SessionValidator = new SessionValidator(session);
            _BothSides = new[] { EarSide.LEFT_EAR, EarSide.RIGHT_EAR };
            // Listens for changes to the MSPB flag, which DoesTsgLinkExist also requires on both
            // sides.
            SubscribeToFeatures("E2E.IsMSPBEnabled");
        }

        public bool IsDomainStable()
        {
            // Any of the three session flags being set makes the domain count as not stable.
            return !Session.IsLoadingFromHost && !Session.IsReadingFromDevice && !Session.IsReconfiguring;
        }

        public bool IsTsgLinked
        {
            get
            {
                // if TSG link is available, then return the session value, otherwise always false;
                if (IsTsgLinkAvailable)
                {
                    // Linked only when both ears report environmental sync. If one ear is true and
                    // the other false, the result is false.
                    return this.GetFeatureValue<bool>("E2E.TSG.EnvironmentalSynchronized", EarSide.LEFT_EAR)
                        && this.GetFeatureValue<bool>("E2E.TSG.EnvironmentalSynchronized", EarSide.RIGHT_EAR);
                }
                else
                {
                    return false;
                }
            }
        }

        public bool IsTsgLinkAvailable
        {
            get
            { 
                // if both TSGs are enabled, return true;
                if (DoesTsgLinkExist)
                {
                    // Needs TSG switched on in both ears, on top of all three features being
                    // present.
                    return this.GetFeatureValue<bool>("TSG.Enabled", EarSide.LEFT_EAR)
                        &&  this.GetFeatureValue<bool>("TSG.Enabled", EarSide.RIGHT_EAR);
                }
                else
                {
                    return false;
                }
            }
        }

        public bool DoesTsgLinkExist
        {
            get
            {
                //check if this is a mono fit, if so disable by default
                if (!_SessionValidator.IsBinaural())
                {
                    return false;
                }

                // make sure that the required features are valid (valid instrument state)
                return  IsFeatureAvailable("TSG.Enabled", _BothSides)
                        &&
                        IsFeatureAvailable("E2E.TSG.EnvironmentalSynchronized", _BothSides)
                        &&
                        IsFeatureAvailable("E2E.IsMSPBEnabled", _BothSides);
            }
        }
                
        /// <summary>
        /// The getter and setter use the static field, so setting it through one instance changes
        /// it for all of them.
        /// </summary>
        public Action<bool> ApplyE2E
        {
            get { return _ApplyE2E; }
            set { _ApplyE2E = value; }
        }

        /// <summary>
        /// Links the TSG.
        /// </summary>
        /// <param name="isTsgLinked">if set to <c>true</c> [is TSG linked].</param>
        public void LinkTsg(bool isTsgLinked)
        {
            // use a transaction for this function
            this.StartRecordingTransaction();

            // The finally makes sure the transaction is ended even when a set throws, so recording
            // is not left open.
            try
            {
                // set the E2E.TSG.EnvironmentalSynchronized stuff
                this.SetFeatureValue<bool>("E2E.TSG.EnvironmentalSynchronized", EarSide.RIGHT_EAR, isTsgLinked && IsTsgLinkAvailable);
                this.SetFeatureValue<bool>("E2E.TSG.EnvironmentalSynchronized", EarSide.LEFT_EAR, isTsgLinked && IsTsgLinkAvailable);

                // set the E2E.TSG.AmplitudeSynchronized stuff 
                this.SetFeatureValue<bool>("E2E.TSG.AmplitudeSynchronized", EarSide.RIGHT_EAR, isTsgLinked && IsTsgLinkAvailable);
                this.SetFeatureValue<bool>("E2E.TSG.AmplitudeSynchronized", EarSide.LEFT_EAR, isTsgLinked && IsTsgLinkAvailable);
            }
            finally
            {
                // end the transaction
                this.EndRecordingTransaction();
            }
        }

        /// <summary>
        /// Links every program index that both ears have, up to the smaller slot count. For
        /// example, 5 left and 4 right programs means indexes 0 to 3 are checked and the left's
        /// fifth is ignored. Programs that fail the checks are left as they are and are never
        /// unlinked. These writes go straight to the feature objects, so nothing is recorded for
        /// undo.
        /// </summary>
        public void LinkTsgInAllPrograms()
        {
            if (_SessionValidator.IsBinaural())
            {
                int leftProgramCount = GetProgramCount(EarSide.LEFT_EAR),
                rightProgramCount = GetProgramCount(EarSide.RIGHT_EAR);

                int minimumProgramCount = (leftProgramCount < rightProgramCount) ? leftProgramCount : rightProgramCount;

                for (int index = 0; index < minimumProgramCount; index++)
                {
                    var leftFeatures = GetProgramFeatures(index, EarSide.LEFT_EAR);
                    var rightFeatures = GetProgramFeatures(index, EarSide.RIGHT_EAR);

                    // A program is skipped when either side has no active slot or environment,
                    // when TSG is off in either ear, or when any linkable value differs.
                    var hasTsgLink = (leftFeatures != null && rightFeatures != null && IsTsgLinkable(leftFeatures, rightFeatures) && CompareFeatureValues(leftFeatures, rightFeatures, _LinkableFeatures));

                    //Link:
                    if (hasTsgLink)
                    {
                        // The indexers here need E2E.TSG.AmplitudeSynchronized to exist on both
                        // sides. IsTsgLinkable does not check for that key.
                        SetFeatureValue(rightFeatures["E2E.TSG.EnvironmentalSynchronized"], true);
                        SetFeatureValue(leftFeatures["E2E.TSG.EnvironmentalSynchronized"], true);
                        SetFeatureValue(rightFeatures["E2E.TSG.AmplitudeSynchronized"], true);
                        SetFeatureValue(leftFeatures["E2E.TSG.AmplitudeSynchronized"], true);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the TSG domain features.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns></returns>
        public IEnumerable<IFeature> GetTsgDomainFeatures(EarSide side)
        {
            // Invalid features for that side give an empty list, never null.
            if (_SessionValidator.IsFeaturesValid(side))
            {
                // Only the current program's environment is searched, filtered to features whose
                // UI category is TSG.
                return Session.GetActiveProduct(side).CurrentProgram.Environment.Features.Values.Where(feature => feature.UICategory == "TSG");
            }
            else
            {
                return new List<IFeature>();
            }
        }

        /// <summary>
        /// Sets the current program's features' value/.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="featureId">The feature id.</param>
        /// <param name="side">The side.</param>
        /// <param name="value">The value.</param>
        public void SetCurrentProgramFeatureValue<T>(string featureId, EarSide side, T value)
        {
            // Acts on the current program only. An unknown id or invalid side is silently ignored.
            if (_SessionValidator.IsFeaturesValid(side) &&
                Session.GetActiveProduct(side).CurrentProgram.Environment.Features.ContainsKey(featureId))
            {
                // set the value
                var feature = Session.GetActiveProduct(side).CurrentProgram.Environment.Features[featureId];

                // The change is recorded before it is applied, so undo captures the old value.
                // Equal values record nothing.
                if (!FeatureValueComparer.AreValuesEqual(feature.Value, value))
                {
                    // record the change
                    FeatureRecordingService.Record(new FeatureRecord(featureId, side));

                    // set the value
                    feature.Value = value;
                }
            }
        }

        #endregion

        public bool AreLinkableFeaturesIdentical(int? programIndex = null)
        {
            return CompareFeatureValues(programIndex, _LinkableFeatures);
        }

        /// <summary>
        /// Sets the feature to one of its values. If the feature does not contain the featureValue, no change is made to the feature.
        /// This functions directly on the binaural product. If the feature is not found in either side of the binaural product,
        /// no change is made.
        /// </summary>
        /// <param name="featureId">The feature id.</param>
        /// <param name="featureValueId">The enum type name of the control value</param>
        /// <returns></returns>
        private bool SetLinkedFeatureToOneOfItsValues(string featureId, string featureValueId)
        {
            StartRecordingTransaction();

            try
            {
                // Uses a non-short-circuit & so the right ear is still set when the left fails.
                // The result is true only if both changed.
                return SetFeatureToOneOfItsValues(featureId, EarSide.LEFT_EAR, featureValueId) &
                   SetFeatureToOneOfItsValues(featureId, EarSide.RIGHT_EAR, featureValueId);
            }
            finally
            {
                EndRecordingTransaction();
            }
        }

        /// <summary>
        /// Sets the linked feature value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="featureId">The feature id.</param>
        /// <param name="value">The value.</param>
        private void SetLinkedFeatureValue<T>(string featureId, T value)
        {
            // Both ears are written inside one transaction so they can be undone together.
            StartRecordingTransaction();

            try
            {
                // set the feature to these values
                SetFeatureValue<T>(featureId, EarSide.LEFT_EAR, value);
                SetFeatureValue<T>(featureId, EarSide.RIGHT_EAR, value);
            }
            finally
            {
                EndRecordingTransaction();
            }
        }

        #region Private Methods

        /// <summary>
        /// Determines whether [is TSG linkable] [the specified left features].
        /// </summary>
        /// <param name="leftFeatures">The left features.</param>
        /// <param name="rightFeatures">The right features.</param>
        /// <returns>
        /// 	<c>true</c> if [is TSG linkable] [the specified left features]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsTsgLinkable(Features leftFeatures, Features rightFeatures)
        {
            // Every key is checked before it is indexed, so missing features return false instead
            // of throwing.
            if (leftFeatures != null &&
                rightFeatures != null &&
                leftFeatures.ContainsKey("TSG.Enabled") &&
                rightFeatures.ContainsKey("TSG.Enabled") &&
                leftFeatures.ContainsKey("E2E.TSG.EnvironmentalSynchronized") &&
                rightFeatures.ContainsKey("E2E.TSG.EnvironmentalSynchronized") &&
                leftFeatures.ContainsKey("E2E.IsMSPBEnabled") &&
                rightFeatures.ContainsKey("E2E.IsMSPBEnabled") &&
                // see if all are set to true
                Convert.ToBoolean(leftFeatures["TSG.Enabled"].Value) &&
                Convert.ToBoolean(rightFeatures["TSG.Enabled"].Value))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the feature value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="feature">The feature.</param>
        /// <param name="value">The value.</param>
        private void SetFeatureValue<T>(IFeature feature, T value)
        {
            // Writes without recording anything, so the change does not appear in undo history.
            if (!_FeatureValueComparer.AreValuesEqual(value, feature.Value))
            {
                feature.Value = value;
            }

        }

        #region LINQ-based Helper Methods

        /// <summary>
        /// Returns the global program count.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns></returns>
        private int GetProgramCount(EarSide side)
        {
            // No active product for the side gives 0, which makes LinkTsgInAllPrograms skip every
            // index.
            var programCount = 0;

            var activeProduct = (side == EarSide.RIGHT_EAR)
                ? Session.ActiveProductRight
                : Session.ActiveProductLeft;

            if (activeProduct != null)
            {
                programCount = activeProduct.AllSlots.Count();
            }

            return programCount;
        }

        /// <summary>
        /// Returns the global programs for the given index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="side">The side.</param>
        /// <returns></returns>
        private Features GetProgramFeatures(int index, EarSide side)
        {
            // Any side that is not Right is treated as Left.
            var activeProduct = (side == EarSide.RIGHT_EAR)
                ? Session.ActiveProductRight
                : Session.ActiveProductLeft;

            // Indexes past the slot count, inactive slots and programs without an environment all
            // give null.
            if (activeProduct != null && index < activeProduct.AllSlots.Count())
            {
                var programSlot = activeProduct.AllSlots[index];
                if (programSlot.IsActive && programSlot.Program != null && programSlot.Program.Environment != null)
                {
                    return programSlot.Program.Environment.Features;
                }
            }

            return null;
        }

        /// <summary>
        /// Determines whether features specified by featureIds are contained in the given Features collection.
        /// </summary>
        /// <param name="features">The features.</param>
        /// <param name="ids">The ids.</param>
        /// <returns>
        ///   <c>true</c> if [are features available] [the specified features]; otherwise, <c>false</c>.
        /// </returns>
        private bool AreFeaturesAvailable(Features features, params string[] ids)
        {
            // An empty id list gives true.
            foreach (var id in ids)
            {
                if (!features.ContainsKey(id))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compares the feature values between the left features and right features collections for the specified featureIds.
        /// Returns true if all values are equal.
        /// </summary>
        /// <param name="leftFeatures">The left features.</param>
        /// <param name="rightFeatures">The right features.</param>
        /// <param name="featureIds">The feature ids.</param>
        /// <returns>true if all feature values are identical</returns>
        /// <remarks>false if featureIds is empty</remarks>
        private bool CompareFeatureValues(Features leftFeatures, Features rightFeatures, params string[] featureIds)
        {
            // Starts false, so a null or empty id list or a null collection counts as not equal.
            var isEqual = false;

            if (featureIds != null &&
                featureIds.Count() > 0 &&
                leftFeatures != null &&
                rightFeatures != null)
            {
                isEqual = true;
                foreach (var id in featureIds)
                {
                    // A feature missing on one side compares as null. Whether two missing features
                    // count as equal depends on the comparer.
                    var left = leftFeatures.ContainsKey(id) ?
                        leftFeatures[id] :
                        null;

                    var right = rightFeatures.ContainsKey(id) ?
                        rightFeatures[id] :
                        null;

                    isEqual &= _FeatureValueComparer.AreFeatureValuesEqual(left, right);
                    // Stops at the first mismatch.
                    if (!isEqual) { break; }
                }
            }

            return isEqual;
        }

        #endregion

        #endregion
    }
}
