/*
 * Keeps the AfxdfsInitFree feature in step across the programs of an ActiveProduct, and across the
 * opposite ear's product when the UI is linked. ChangeValueForAllPrograms wraps the writes in an
 * undo transaction. It writes the current program, then the available and accessory programs, then
 * the other side, and it stores the applied value in _Value. SetValueOnEnvironment later copies
 * that stored value into an environment set afterwards. While the DFS flag is set, the feature is
 * disabled and forced to false instead of being written. EnterComparisonMode and
 * LeaveComparisonMode bracket a mode in which writes go only to two virtual slots and leave no
 * undo records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.Library.UndoRedo;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.Domain.DomainSupport
{
	/// <summary>
	/// The InitFree manager will internaly update the InitFree Feature values.
	/// Since we want to make available and easily update all the features from "All Features button" you can 
	/// call this very simple utilty which has currently only two methods: ChangeValueForAllPrograms and SetValueOnEnvironment.
	/// At this moment, there is only one issue. When this method will be called, by design, the features from the user interface will not be updated (Value Property). 
	/// To fix this, you should redo the EstablishCoreDependencies, CalculateAllDependents and updateAllFeaturesGui.
	/// </summary>
	public class InitFreeManager
	{
		/// <summary>
		/// Holds the value last applied to all programs, or false after SetValueToOff. Null means
		/// no value has been applied since construction or the last SetToDefaultValue.
		/// </summary>
		private bool? _Value = null;
		private bool? _OriginalValue = null;
		/// <summary>
		/// SetEnabledStatusForAllPrograms sets this flag. SetValueOnEnvironment can raise it to
		/// true but never clears it.
		/// </summary>
		private bool _IsDFSActive = false;
		private readonly ISession _Session;
		/// <summary>
		/// True between EnterComparisonMode and LeaveComparisonMode. Together with the session's
		/// virtual mode, it sends writes to the two virtual slots below.
		/// </summary>
		private bool _IsInComparisonMode;
		private ProgramSlot _LeftVirtualSlot;
		private ProgramSlot _RightVirtualSlot;

		public InitFreeManager(ISession session)
		{
			if (session == null)
			{
				throw new ArgumentNullException("session", "Init Free can`t be initialized with null session.");
			}
			_Value = null;
			_OriginalValue = null;
			_Session = session;
		}

		public void SetEnabledStatusForAllPrograms(bool isDFSActive, ActiveProduct _Product)
		{
			// The flag is stored before the loop because SetInitFreeEnabledStatusOnEnvironment
			// reads it. When the flag is false the loop changes nothing, so features that are
			// already disabled stay disabled.
			_IsDFSActive = isDFSActive;
			foreach (ProgramSlot item in _Product.AllSlots)
			{
				SetInitFreeEnabledStatusOnEnvironment(item.CurrentEnvironment);
			}
		}

		public void SetToDefaultValue(ActiveProduct _Product)
		{
			foreach (ProgramSlot item in _Product.AllSlots)
			{
				SetToDefaultValueOnEnvironment(item.CurrentEnvironment);
			}
			// Frequency lowering is switched off only on the non-DFS path. _Value is cleared
			// afterwards, so later SetValueOnEnvironment calls fall back to the default-based
			// rules.
			if (!_IsDFSActive)
			{
				WNRAndTSGManager.SetFrequencyLoweringOffOnAllPrograms(_Session, _Product.EarSide, true);
			}
			_Value = null;
		}

		/// <summary>
		/// The method updates the Init Free Value for all programs from the product. This will set application dependent features on all programs.
		/// </summary>
		public void ChangeValueForAllPrograms(bool value, ActiveProduct product, bool isUndoTransactionStarted)
		{
			bool started = false;

			if (product == null)
			{
				return;
			}

			// In comparison mode with a linked UI, only this side's virtual slot is written, with
			// no undo transaction and no other-side sync.
			if (_IsInComparisonMode && _Session.IsInComparisonVirtualMode && _Session.IsUILinked)
			{
				ChangeValuesInVirtualPrograms(product.EarSide, value);
				return;
			}

			// A transaction is opened here only when the caller has none. TransactionOnly mode is
			// held during the writes and set back to Create before the transaction ends.
			if (!isUndoTransactionStarted)
			{
				started = UndoRedo.StartTransaction("Feature change from Init Free");
				UndoRedo.Instance.Mode = UndoRedo.TransactionModes.TransactionOnly;
			}

			bool hasBeenChange = ChangeValueForAllProgramsOnProduct(value, product);
			// The other ear is synced through its own manager, and only when the UI is linked, DFS
			// is off here and the other side is not simulated.
			EarSide OtherSide = product.EarSide.GetOppositeSide();
			if (_Session.IsUILinked
				&& !_IsDFSActive
				&& !_Session.IsOneSideConnectedOneSideSimulated(OtherSide))
			{
				hasBeenChange |= ChangeInitFreeValueForOtherSide(value, OtherSide);
			}

			if (started && !isUndoTransactionStarted)
			{
				UndoRedo.Instance.Mode = UndoRedo.TransactionModes.Create;
				UndoRedo.EndTransaction(started);

				// If no feature on either side held a different value, UndoChange is called right
				// after the transaction this method opened has ended.
				if (!hasBeenChange)
				{
					UndoRedo.UndoChange();
				}
			}
		}

		/// <summary>
		/// The method sets the Init Free Value for a a specific program. This will also set application dependent features on the selected program.
		/// </summary>
		public void SetValueOnEnvironment(Environment environment, ActiveProduct product, bool isDFSActive)
		{
			if (product == null)
			{
				return;
			}
			// A true argument sets the flag, while a false one leaves the stored flag unchanged.
			_IsDFSActive = _IsDFSActive || isDFSActive;
			if (environment != null)
			{
				Feature feature = GetFeature(environment, "AfxdfsInitFree");
				if (feature != null)
				{
					if (_IsDFSActive)
					{
						SetInitFreeEnabledStatusOnEnvironment(environment);
						return;
					}
					// Once a value has been applied to all programs, a newly set environment
					// follows that value rather than its own default.
					if (_Value != null)
					{
						feature.Value = _Value;
						return;
					}
					int activeSlotCount = 0;
					product.AllSlots.ForEach(delegate(ProgramSlot slot)
					{
						activeSlotCount += (slot.IsActive ? 1 : 0);
					});
					// A non-null false default is applied as it is. Otherwise, with two or more
					// active slots and a value that is not already true, the value is copied from
					// another program. For example, with three active slots and another program
					// whose default and value are both true, this program becomes true. With a
					// single active slot, the current value is kept.
					if (feature.DefaultFeatureValue != null && !(bool)feature.DefaultFeatureValue)
					{
						feature.Value = feature.DefaultFeatureValue;
					}
					else if (activeSlotCount > 1 && !SafeConvertToBool(feature.Value))
					{
						feature.Value = GetFeatureValueFromOtherEnvironments(product, environment);
					}
				}
			}
		}

		public void EnterComparisonMode(ProgramSlot rightVirtualSlot, ProgramSlot leftVirtualSlot)
		{
			_IsInComparisonMode = true;
			_OriginalValue = _Value;
			_RightVirtualSlot = rightVirtualSlot;
			_LeftVirtualSlot = leftVirtualSlot;
			// Each virtual slot gets InitFree enabled exactly when its DFS feature is disabled. A
			// slot missing either feature is left alone.
			SetInitFreeEnabledInVirtualMode(rightVirtualSlot);
			SetInitFreeEnabledInVirtualMode(leftVirtualSlot);
		}

		public void LeaveComparisonMode(bool isSaved, ActiveProduct product, bool? value, bool isTransactionStarted)
		{
			// The flag is cleared first so the call below takes the normal path instead of writing
			// the virtual slots. The virtual slot references are cleared only when product and
			// value are both non-null.
			_IsInComparisonMode = false;
			if (product == null || value == null)
			{
				return;
			}

			if (isSaved)
			{
				// The call goes through the product's own manager, whose state may differ from
				// this instance's.
				product.InitFreeManager.ChangeValueForAllPrograms((bool)value, product, isTransactionStarted);
			}
			_RightVirtualSlot = null;
			_LeftVirtualSlot = null;
		}

		public bool IsValueOff()
		{
			bool? value = _Value;
			bool flag = false;
			// Returns true only for a stored false. Null gives false because the null test fails,
			// and true gives false because the comparison fails.
			return value.GetValueOrDefault() == flag & value != null;
		}

		public void SetValueToOff()
		{
			_Value = false;
		}
		
		private void SetInitFreeEnabledStatusOnEnvironment(Environment environment)
		{
			Feature feature = GetFeature(environment, "AfxdfsInitFree");
			// Only disables the feature. With DFS off nothing is touched, so this never re-enables
			// a feature.
			if (feature != null && _IsDFSActive)
			{
				feature.Enabled = false;
				feature.Value = false;
			}
		}

		/// <summary>
		/// Since we are using this method also when synchronize we need a set of values to be updated but not to use the normal feature set method in order to avoid loopings.
		/// </summary>
		private bool ChangeValueForAllProgramsOnProduct(bool value, ActiveProduct product)
		{
			if (product == null)
			{
				throw new ArgumentNullException();
			}
			bool changedValue = false;
			// In comparison virtual mode nothing is written and _Value keeps its earlier value.
			if (_IsInComparisonMode && _Session.IsInComparisonVirtualMode)
			{
				return changedValue;
			}

			// All three writes run even after one of them reports a change, because |= does not
			// short-circuit. _Value is stored even when nothing changed.
			if (product.CurrentProgram != null)
			{
				changedValue = SetValueForCurrentProgram(value, product);
			}
			changedValue |= SetValuesForProgramSlots(product.AvailablePrograms, value);
			changedValue |= SetValuesForProgramSlots(product.AccessoryPrograms, value);
			_Value = value;
			return changedValue;
		}

		private bool SetValueForCurrentProgram(bool value, ActiveProduct product)
		{
			bool isValueChanged = false;
			if (product != null && product.CurrentProgram != null && product.CurrentProgram.Environment != null)
			{
				Feature currentFeature = GetFeature(product.CurrentProgram.Environment, "AfxdfsInitFree");
				// Disabled features, such as those turned off while DFS is active, are skipped and
				// count as unchanged.
				if (currentFeature != null && currentFeature.Enabled)
				{
					try
					{
						// The undo record stores the value the feature held before the change; a
						// feature that already holds the value is left untouched.
						if (!Equals(currentFeature.Value, value))
						{
							UndoRedo.Record(currentFeature, "Value", currentFeature.Value);
							currentFeature.Value = value;
							isValueChanged = true;
						}
					}
					catch (Exception ex)
					{
						// A failure while recording or setting is handled here, and the program
						// counts as unchanged.
						ExceptionHandler.HandleException(ex);
					}
				}
			}
			return isValueChanged;
		}

		private bool GetFeatureValueFromOtherEnvironments(ActiveProduct product, Environment environment)
		{
			bool environmentValue = false;
			foreach (ProgramSlot slot in product.AllSlots)
			{
				Program program = slot.Program;
				// Only other environments that contain the feature are considered, read through
				// slot.Program rather than the slot's current environment.
				if (program != null && program.Environment != null && program.Environment != environment && program.Environment.Features.ContainsKey("AfxdfsInitFree"))
				{
					Feature featurePrg = product.InitFreeManager.GetFeature(program.Environment, "AfxdfsInitFree");
					// The first such program whose default is true supplies the value. If no
					// program qualifies, the result is false.
					if (featurePrg != null && SafeConvertToBool(featurePrg.DefaultFeatureValue))
					{
						environmentValue = SafeConvertToBool(featurePrg.Value);
						break;
					}
				}
			}
			return environmentValue;
		}

		private bool ChangeInitFreeValueForOtherSide(bool value, EarSide side)
		{
			bool changedValue = false;
			// The other side is looked up through Session.Instance, and its write runs against
			// that side's manager state, including its comparison flag and _Value.
			ActiveProduct apOtherSide = Session.Instance.GetActiveProduct(side);
			if (apOtherSide != null && apOtherSide.InitFreeManager != null)
			{
				changedValue = apOtherSide.InitFreeManager.ChangeValueForAllProgramsOnProduct(value, apOtherSide);
			}
			return changedValue;
		}

		private void SetToDefaultValueOnEnvironment(Environment environment)
		{
			Feature feature = GetFeature(environment, "AfxdfsInitFree");
			// Missing or disabled features are skipped, so features disabled by DFS keep their
			// forced false.
			if (feature == null || !feature.Enabled)
			{
				return;
			}
			if (!_IsDFSActive)
			{
				// A null or non-bool default becomes false through SafeConvertToBool.
				feature.Value = SafeConvertToBool(feature.DefaultFeatureValue);
			}
			else
			{
				SetInitFreeEnabledStatusOnEnvironment(environment);
			}
		}

		private bool SetValuesForProgramSlots(IEnumerable<ProgramSlot> programSlots, bool value)
		{
			bool isValueChanged = false;
			if (programSlots == null)
			{
				return false;
			}
			foreach (ProgramSlot slot in programSlots)
			{
				// A slot with no current environment yields null here and is skipped.
				Feature initFreeFeature = GetFeature(slot.CurrentEnvironment, "AfxdfsInitFree");
				if (initFreeFeature != null && initFreeFeature.Enabled)
				{
					Feature feature = slot.CurrentEnvironment.Features["AfxdfsInitFree"];
					if (feature != null)
					{
						try
						{
							if (!Equals(feature.Value, value))
							{
								UndoRedo.Record(feature, "Value", feature.Value);
								feature.Value = value;
								isValueChanged = true;
							}
						}
						catch (Exception ex)
						{
							ExceptionHandler.HandleException(ex);
						}
					}
				}
			}
			return isValueChanged;
		}

		private void ChangeValuesInVirtualPrograms(EarSide side, bool value)
		{
			// Only a single side can select a virtual slot, and the writes below record no undo.
			if ((side == EarSide.NO_EARS) || (side == EarSide.BOTH_EARS))
			{
				throw new ArgumentException("Wrong Ear side value");
			}

			if (side == EarSide.RIGHT_EAR && _RightVirtualSlot != null)
			{
				Feature initFreeFeature = GetFeature(_RightVirtualSlot.CurrentEnvironment, "AfxdfsInitFree");
				if (initFreeFeature != null && initFreeFeature.Enabled)
				{
					initFreeFeature.Value = value;
				}
			}

			if (side == EarSide.LEFT_EAR && _LeftVirtualSlot != null)
			{
				Feature initFreeFeature = GetFeature(_LeftVirtualSlot.CurrentEnvironment, "AfxdfsInitFree");
				if (initFreeFeature != null && initFreeFeature.Enabled)
				{
					initFreeFeature.Value = value;
				}
			}
		}

		private void SetInitFreeEnabledInVirtualMode(ProgramSlot virtualSlot)
		{
			if (virtualSlot != null &&
				virtualSlot.CurrentEnvironment != null &&
				GetFeature(virtualSlot.CurrentEnvironment, "DFS") != null &&
				GetFeature(virtualSlot.CurrentEnvironment, "AfxdfsInitFree") != null)
			{
				virtualSlot.CurrentEnvironment.Features["AfxdfsInitFree"].Enabled = !virtualSlot.CurrentEnvironment.Features["DFS"].Enabled;
			}
		}

		private Feature GetFeature(Environment env, string featureID)
		{
			// Any missing level returns null, so callers need only one null check.
			if (env == null || env.Features == null || !env.Features.ContainsKey(featureID))
			{
				return null;
			}
			return env.Features[featureID];
		}

		private bool SafeConvertToBool(object value)
		{
			try
			{
                if (value == null)
                {
                    // This exception is caught below, so a null value makes the method return
                    // false.
                    throw new ArgumentNullException($"Trying to convert null object into bool in InitFreeManager.");
                }
				// A boxed non-bool value throws an invalid cast, which is also caught and turned
				// into false.
				return (bool)value;
			}
			catch (Exception ex)
			{
				// logging
				Logger.LogData("Failed to convert object to bool in InitFreeManager.");
				Logger.LogData("Exception message is :\n" + ex.Message);
				return false;
			}
		}
	}
}
