using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeature;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainServices.Common;
using CyveZo.Fuse.DomainServices.UndoRedoImpl;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.DomainServices.FeatureServicesImpl
{
    /// <summary>
    /// Reads and writes feature state through the locator. Lookups that miss give an EmptyFeature
    /// rather than null, and value writes are recorded for undo.
    /// </summary>
    internal class FeatureService : FeatureServiceBase, IFeatureService
    {
        #region Private Fields

        /// <summary>
        /// The Feature value comparer used to compare feature values.
        /// </summary>
        protected IFeatureValueComparer _FeatureValueComparer = new NullsEqualFeatureValueComparer();

        /// <summary>
        /// The feature recording service used to record (and thus allow) undo/redo.
        /// </summary>
        private readonly IFeatureRecordingService _FeatureRecordingService;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the feature recording service.
        /// </summary>
        protected IFeatureRecordingService FeatureRecordingService
        {
            get { return _FeatureRecordingService; }
        }

        /// <summary>
        /// Gets or sets the feature value comparer.
        /// </summary>
        /// <value>
        /// The feature value comparer.
        /// </value>
        public IFeatureValueComparer FeatureValueComparer
        {
            get => _FeatureValueComparer;
            // Assigning null keeps the current comparer, so it is never null.
            set => _FeatureValueComparer = value ?? _FeatureValueComparer;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FeatureService"/> class.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="recordingService">The recording service.</param>
        /// <param name="locator">The locator.</param>
        /// <remarks>
        /// Only the Feature Manager should create Feature Service instances.
        /// </remarks>
        internal FeatureService(Domain.Interfaces.ISession session, IFeatureRecordingService recordingService = null, IFeatureLocator locator = null)
            : base(session, locator)
        {
            // With no recording service, a null recorder stands in so calls need no null checks.
            _FeatureRecordingService = recordingService ?? new NullFeatureRecordingService();
        }

        #endregion

        #region IFeatureService Members

        /// <summary>
        /// Gets the feature value, if the feature is not found in the session, default(T) is returned.
        /// </summary>
        /// <typeparam name="T">The type of the return value</typeparam>
        /// <param name="featureId">The id of the feature to get</param>
        /// <param name="side">The side of the feature to get</param>
        /// <param name="programIndex">The program index of the feature</param>
        /// <returns>Returns the FeatureValue as type T (ie bool, double, etc)</returns>
        public virtual T GetFeatureValue<T>(string featureId, EarSide side, int? programIndex = null)
        {
            var feature = SafeFindFeature(featureId, side, programIndex);
            var value = default(T);

            // A missing feature returns default(T), so false or 0 cannot be told apart from a real
            // value.
            if (feature is Domain.EmptyFeature)
            {
                return value;
            }
            // Added try/catch around convert change type.  Some features values are null
            // this ensures the UI does not crash if the feature has a null value
            // If the feature's value is IConvertible, attempt to cast it with ChangeType.
            // Otherwise, it will attempt a straight cast if the type checks.
            // If the type check fails for the latter, the returned value will be default(T).
            try
            {
                // Conversion failures are passed to the handler and default(T) is returned.
                if (feature.Value is IConvertible)
                    value = (T)Convert.ChangeType(feature.Value, typeof(T));
                else if (feature.Value is T)
                    value = (T)feature.Value;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return value;
        }

        /// <summary>
        /// Gets the default feature value - if the feature is not found in the session, default(T) is returned.
        /// </summary>
        /// <typeparam name="T">The type of the return value</typeparam>
        /// <param name="featureId">The id of the feature to get</param>
        /// <param name="side">The side of the feature to get</param>
        /// <param name="programIndex">The program index of the feature</param>
        /// <returns>Returns the default FeatureValue as type T (ie bool, double, etc)</returns>
        public virtual T GetDefaultFeatureValue<T>(string featureId, EarSide side, int? programIndex = null)
        {
            var feature = Locator.FindFeature(featureId, side, programIndex) ??
                        new Domain.EmptyFeature();
            // The check is on DefaultFeatureValue's type, which is what gets cast.
            // A default of another type, or a null default, gives default(T).
            if (feature.DefaultFeatureValue is T)
            {
                return (T)feature.DefaultFeatureValue;
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// Gets whether or not a feature is available in the session
        /// </summary>
        /// <param name="featureId">Feature id</param>
        /// <param name="sides">The sides</param>
        /// <returns>True if the feature is in the program.</returns>
        public virtual bool IsFeatureAvailable(string featureId, params EarSide[] sides)
        {
            // An empty or null side list gives false, and every listed side must have the feature.
            var result = sides != null && sides.Count() > 0;
            foreach (var side in sides ?? new EarSide[] { })
            {
                result &= (
                    Locator.FindFeature(featureId, side) ??
                    new Domain.EmptyFeature()
                ).ID != string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Sets whether the feature is enabled or not (and the same for its duplicates, if they exist)
        /// </summary>
        /// <param name="featureId">Feature id</param>
        /// <param name="side">A side</param>
        /// <param name="isEnabled">Enables the feature</param>
        /// <param name="programIndex">The program index of the feature</param>
        public virtual void SetFeatureIsEnabled(string featureId, EarSide side, bool isEnabled, int? programIndex = null)
        {
            // When the lookup misses, the flag goes onto a throwaway EmptyFeature, but duplicates
            // are still updated.
            SafeFindFeature(featureId, side, programIndex).Enabled = isEnabled;
            ApplyToDuplicates(featureId, side, f => f.Enabled = isEnabled);
        }

        /// <summary>
        /// If a feature is UIEnabled (it can be updated by the user in the UI) if it is the value of true
        /// </summary>
        /// <param name="featureId">Feature id</param>
        /// <param name="side">A side</param>
        /// <returns>The value of the feature's UIEnabled property</returns>
        public virtual bool IsFeatureUIEnabled(string featureId, EarSide side, int? programIndex = null)
        {
            return SafeFindFeature(featureId, side, programIndex).UIEnabled;
        }

        /// <summary>
        /// If a feature is Enabled (it can be updated by the SDK) if it is the value of true
        /// </summary>
        /// <param name="featureId">Feature id</param>
        /// <param name="side">A side</param>
        /// <returns>The value of the feature's Enabled property</returns>
        public virtual bool IsFeatureEnabled(string featureId, EarSide side, int? programIndex = null)
        {
            return SafeFindFeature(featureId, side, programIndex).Enabled;
        }

        /// <summary>
        /// Sets a feature's UIEnabled to false/true (and the same for its duplicates, if they exist)
        /// </summary>
        /// <param name="featureId">FeatureID</param>
        /// <param name="side">Side of the feature</param>
        /// <param name="isEnabled">Boolean</param>
        /// <param name="programIndex">The program index of the feature</param>
        public virtual void SetFeatureIsUIEnabled(string featureId, EarSide side, bool isEnabled, int? programIndex = null)
        {
            SafeFindFeature(featureId, side, programIndex).UIEnabled = isEnabled;
            ApplyToDuplicates(featureId, side, f => f.UIEnabled = isEnabled);
        }

        /// <summary>
        /// Sets whether the feature is visible or not (and the same for its duplicates, if they exist)
        /// </summary>
        /// <param name="featureId">Feature id</param>
        /// <param name="side">A side</param>
        /// <param name="isVisible">Sets the feature visibility</param>
        /// <param name="programIndex">The program index of the feature</param>
        public virtual void SetFeatureIsVisible(string featureId, EarSide side, bool isVisible, int? programIndex)
        {
            SafeFindFeature(featureId, side, programIndex).IsVisible = isVisible;
            ApplyToDuplicates(featureId, side, f => f.IsVisible = isVisible);
        }

        /// <summary>
        /// Gets whether of not the feature is visible in the UI
        /// </summary>
        /// <param name="featureId"></param>
        /// <param name="side"></param>
        /// <returns></returns>
        public virtual bool IsFeatureVisibile(string featureId, EarSide side, int? programIndex = null)
        {
            return SafeFindFeature(featureId, side, programIndex).IsVisible;
        }

        /// <summary>
        /// Sets the feature's FeatureValue to the given value (and the same for its duplicates, if they exist)
        /// </summary>
        /// <typeparam name="T">The type of the value being set</typeparam>
        /// <param name="featureId">Feature id</param>
        /// <param name="side">A side</param>
        /// <param name="value">The type of the given parameter</param>
        /// <param name="programIndex">The program index of the feature</param>
        public virtual void SetFeatureValue<T>(string featureId, EarSide side, T value, int? programIndex = null)
        {
            // Only the call that actually started the transaction ends it, so nested calls join
            // the outer transaction.
            var startedTransaction = StartRecordingTransaction();

            var feature = SafeFindFeature(featureId, side, programIndex);
            // && binds tighter than ||. Missing features return early, and so do equal values when
            // the feature has an id.
            if (feature is Domain.EmptyFeature || _FeatureValueComparer.AreValuesEqual(value, feature.Value) && !string.IsNullOrEmpty(feature.ID))
            {
                if (startedTransaction)
                {
                    EndRecordingTransaction();
                }
                return;
            }

            // Recorded before the value changes, so undo can restore the old value. Duplicates
            // share this single record.
            _FeatureRecordingService.Record(new FeatureRecord(featureId, side));

            // set the value
            feature.Value = value;
            // Duplicates are found from the id and side. programIndex is not passed on.
            ApplyToDuplicates(featureId, side, f => f.Value = value);

            if (startedTransaction)
            {
                EndRecordingTransaction();
            }
        }

        /// <summary>
        /// Sets the feature to one of its values. If the feature does not contain the featureValue, no change is made to the feature
        /// </summary>
        /// <param name="featureId">The feature id.</param>
        /// <param name="side">The side.</param>
        /// <param name="featureValueId">The enum type name of the control value</param>
        /// <param name="programIndex">The program index of the feature</param>
        /// <returns>True if the feature's value was set to the featureValue, otherwise false, or if the feature is missing..</returns>
        /// <remarks>
        /// The feature in the specified side will be set to one of its values. If the feature has a duplicate in the binaural scope,
        /// and the feature and its duplicate contains the value, the values will be synced (in the context of one-of-values feature,
        /// but not necessarily in agnostic context).
        /// </remarks>
        public virtual bool SetFeatureToOneOfItsValues(string featureId, EarSide side, string featureValueId, int? programIndex = null)
        {
            var startedTransaction = StartRecordingTransaction();

            // find the feature
            var feature = SafeFindFeature(featureId, side, programIndex);

            // set the feature value
            var result = SetFeatureValue(feature, featureValueId, side);

            // set its duplicates' values
            foreach (var duplicate in Locator.FindDuplicates(featureId, side) ?? new List<IFeature>())
            {
                // The result is true only if the feature and every duplicate changed. One that
                // already holds the value makes it false.
                result &= SetFeatureValue(duplicate, featureValueId, side);
            }

            if (startedTransaction)
            {
                EndRecordingTransaction();
            }

            return result;
        }

        /// <summary>
        /// Gets the feature value by id.
        /// </summary>
        /// <param name="featureId">The feature id.</param>
        /// <param name="side">The side.</param>
        /// <param name="featureValueId">The featureValueId.</param>
        /// <param name="programIndex">The program index of the feature</param>
        /// <returns></returns>
        /// <remarks>
        /// Nulls are not valid values.
        /// If the feature cannot be found, or the value does not exist, returns an empty feature value.
        /// </remarks>
        public IFeatureValue GetFeatureValueById(string featureId, EarSide side, string featureValueId, int? programIndex = null)
        {
            // The lookup follows Values.Values, so a missing feature must expose a non-null Values
            // collection.
            var value = SafeFindFeature(featureId, side, programIndex).Values.Values.FirstOrDefault(fv => fv.FeatureValueId == featureValueId);

            return value ?? new Domain.EmptyFeatureValue();
        }

        /// <summary>
        /// Compares the feature values for the specified features in the left and right side of the binaural product.
        /// </summary>
        /// <param name="featureIds">The featureIds.</param>
        /// <returns>
        /// 	<c>true</c> if the feature values are equal, otherwise <c>false</c>.
        /// </returns>
        public virtual bool CompareFeatureValues(params string[] featureIds)
        {
            return CompareFeatureValues(null, featureIds);
        }

        /// <summary>
        /// Compares the feature values for the specified features in the left and right side of the binaural product,
        /// for the specified index of the current initial programs.
        /// </summary>
        /// <param name="programIndex">Index of a program slot in the InitialPrograms collection.</param>
        /// <param name="featureIds">The feature ids.</param>
        /// <returns></returns>
        public virtual bool CompareFeatureValues(int? programIndex, params string[] featureIds)
        {
            // An empty id list gives false. Otherwise every id must match on both ears.
            var result = featureIds != null && featureIds.Count() > 0;
            foreach (var id in featureIds ?? new string[] { })
            {
                result &= CompareFeatureValues(id, programIndex);
            }
            return result;
        }

        /// <summary>
        /// Starts a recording feature changes in the current step of the current level of the changeset.
        /// </summary>
        public virtual bool StartRecordingTransaction()
        {
            // Returns whether this call opened the transaction. Callers use it to decide whether
            // to end it.
            return _FeatureRecordingService.Start();
        }

        /// <summary>
        /// Ends the recording of feature changes in the current step of the current level of the changeset.
        /// </summary>
        public virtual void EndRecordingTransaction()
        {
            _FeatureRecordingService.End();
        }

        #endregion


        #region Protected Methods

        /// <summary>
        /// Compares the feature values between two sides.
        /// </summary>
        /// <param name="featureId">The feature id.</param>
        /// <param name="programIndex">Index of the program slot in the current InitialPrograms collection.</param>
        /// <returns>True if the features have the same value (matching nulls count as equal).</returns>
        /// <remarks>
        /// If a feature is not available in a side, those sides are considered not equal.
        /// </remarks>
        protected virtual bool CompareFeatureValues(string featureId, int? programIndex = null)
        {
            // The locator may return null for either side. The comparer decides what that means.
            IFeature left, right;
            left = Locator.FindFeature(featureId, EarSide.LEFT_EAR, programIndex);
            right = Locator.FindFeature(featureId, EarSide.RIGHT_EAR, programIndex);
            return _FeatureValueComparer.AreFeatureValuesEqual(left, right);
        }

        /// <summary>
        /// Sets the feature value. If the feature does not contain the FeatureValue, the FeatureValue remains unchanged
        /// </summary>
        /// <param name="feature">The feature to apply the value to.</param>
        /// <param name="featureValueId">Name of the enum constant.</param>
        /// <param name="side">The side of the feature</param>
        /// <returns>
        ///   <c>true</c> if the value was set.
        /// </returns>
        protected bool SetFeatureValue(IFeature feature, string featureValueId, EarSide side)
        {
            if (feature != null && feature.Values != null)
            {
                var val = feature.Values.Values.FirstOrDefault(fv => fv.FeatureValueId == featureValueId);

                if (val != null)
                {
                    // This is a reference comparison against the chosen value object, so an equal
                    // but separate object still counts as a change.
                    if (feature.Value != val)
                    {
                        _FeatureRecordingService.Record(new FeatureRecord(feature.ID, side));
                        feature.Value = val;
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Applies the change to all duplicates of the given feature.
        /// </summary>
        /// <param name="featureId">The id.</param>
        /// <param name="side">The side.</param>
        /// <param name="action">The action.</param>
        private void ApplyToDuplicates(string featureId, EarSide side, Action<IFeature> action)
        {
            // A null action turns into a no-op, so duplicates are looked up but left unchanged.
            action = action ?? (f => { });

            foreach (var feature in Locator.FindDuplicates(featureId, side) ?? new List<IFeature>())
            {
                action(feature);
            }
        }

        /// <summary>
        /// Never returns null, so callers can read and write members without checking.
        /// </summary>
        private IFeature SafeFindFeature(string featureId, EarSide side, int? programIndex = null)
        {
            return Locator.FindFeature(featureId, side, programIndex) ?? new Domain.EmptyFeature();
        }

        #endregion
    }
}
