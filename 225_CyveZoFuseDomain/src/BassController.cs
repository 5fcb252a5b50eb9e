/*
 * Keeps the "NaturalDirectionality" feature of the left and right active products consistent in a
 * binaural session: it decides which ear is focused and which is monitored, derives default
 * "BandsplitLevel" ids per ear, and writes recommended and current values into every program slot.
 * The public entry points (Initialize, Calculate, CalculateBassFromUI, EvaluateBassAvailability)
 * walk each product's available and virtual slots, attach event handlers and apply defaults. After
 * that, the program, environment and feature handlers copy a change made on one side onto the slot
 * at the same index on the other side. Three flags are shared by all of this: a cached focus
 * result, a re-entrancy guard used while copying values across sides, and a flag that suppresses
 * default values during Calculate. Bandsplit defaults are computed before any slot is initialized
 * because slot initialization reads them.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.Domain
{
	public class BASSController
	{
		/// <summary>
		/// When true, CalculateFocusedEar returns without recomputing. CalculateBassFromUI and
		/// Calculate clear it so that focus is evaluated again from the current patient data.
		/// </summary>
		private Boolean _IsCalculated;
		/// <summary>
		/// Set while OnFeaturePropertyChanged writes a value to the other side, so the
		/// PropertyChanged raised by that write is not copied back again. Slot-level setup resets
		/// it to false.
		/// </summary>
		private Boolean _Synchronizing;
		/// <summary>
		/// True only while Calculate runs, so Initialize(ProgramSlot) still recomputes focus and
		/// attaches handlers but skips InitializeDefaultValue in binaural sessions.
		/// </summary>
		private Boolean _IsSavedSessionReCalculating;

		#region Properties

		/// <summary>
		/// Read from the singleton on every access, so the controller keeps no session reference of
		/// its own.
		/// </summary>
		private static Session _Session
		{
			get { return Session.Instance; }
		}

		/// <summary>
		/// Looked up on every access and may be null when no product is active for that ear, which
		/// is why most methods test it first.
		/// </summary>
		private static ActiveProduct LeftProduct
		{
			get { return _Session.GetActiveProduct(EarSide.LEFT_EAR); }
		}

		/// <summary>
		/// Same lookup for the right ear; it may also be null.
		/// </summary>
		private static ActiveProduct RightProduct
		{
			get { return _Session.GetActiveProduct(EarSide.RIGHT_EAR); }
		}

        /// <summary>
        /// Written only by CalculateFocusedEar, which starts from the right ear and uses it on
        /// ties.
        /// </summary>
        public EarSide FocusedEar { get; private set; }

		/// <summary>
		/// After a calculation this is always the ear opposite FocusedEar.
		/// </summary>
		public EarSide MonitorEar { get; private set; }

		/// <summary>
		/// Default "BandsplitLevel" id for right-ear environments that have NaturalDirectionality.
		/// CalculateDefaultBandsplitOnFocus writes it and InitializeDefaultBandsplitValue reads it.
		/// </summary>
		public String BandsplitDefaultLevelIdRight { get; private set; }

		public String BandsplitDefaultLevelIdLeft { get; private set; }

		/// <summary>
		/// Default id used for right-ear environments without NaturalDirectionality.
		/// </summary>
		public String BandsplitDefaultLevelIdRightNonBass { get; private set; }

		public String BandsplitDefaultLevelIdLeftNonBass { get; private set; }

		#endregion

		#region Events

		/// <summary>
		/// Raised with null event arguments once CalculateBassFromUI or Calculate has applied its
		/// values.
		/// </summary>
		public event EventHandler CalculateEventHandler;

		#endregion

		#region Methods

		/// <summary>
		/// Does the calculation of focus and available slots based on current state of the session when called,
		/// by not using cached states from the last call of Initialize().
		/// </summary>
		public void CalculateBassFromUI(Boolean fromE2EChanged = false)
		{
			//_IsCalculated flag set to false forces the recalculation of Focus ear soformula based on current state of the session when called, by not using cached states from the last call of Initialize().
			_IsCalculated = false;
			// In a monaural session focus is not recomputed, and the slot overload of
			// SetCalculatedValue returns at once, so only the event is raised.
			if (_Session.IsBinaural)
			{
				CalculateFocusedEar();
			}

			// Left is handled before right. Each call ignores a product that is null.
			SetCalculatedValue(LeftProduct, fromE2EChanged);
			SetCalculatedValue(RightProduct, fromE2EChanged);

			if (CalculateEventHandler != null)
				CalculateEventHandler(this, null);
		}

		/// <summary>
		/// Sets the proper feature and environment values (ex. bandsplit) based that product's slots based on current state of the session.
		/// </summary>
		/// <param name="ap">Active Product</param>
		/// <param name="fromE2EChanged">If true, setCalculated is called for each slot, for each product.</param>
		private void SetCalculatedValue(ActiveProduct ap, Boolean fromE2EChanged)
		{
			if (ap == null)
			{
				return;
			}

			// With fromE2EChanged, every available slot is recomputed with preserveBass2Value true
			// and every virtual slot with the default false. Otherwise only the first available
			// slot is touched.
			if (fromE2EChanged)
			{
				foreach (ProgramSlot slot in ap.AvailablePrograms)
				{
					SetCalculatedValue(slot, fromE2EChanged);
				}
				foreach (ProgramSlot slot in ap.VirtualPrograms)
				{
					SetCalculatedValue(slot);
				}
				return;
			}
			// This path expects the product to have at least one available program.
			SetCalculatedValue(ap.AvailablePrograms[0]);
		}

		/// <summary>
		/// Sets the proper feature and environment values (ex. bandsplit) based that slot based on current state of the session.
		/// </summary>
		/// <param name="slot">Env owner</param>
		private void SetCalculatedValue(ProgramSlot slot, Boolean preserveBass2Value = false)
		{
			// Clearing the guard here keeps OnFeaturePropertyChanged from ignoring a later Value
			// change on these features.
			_Synchronizing = false;
			// Monaural sessions have no partner side, so no values are computed.
			if (!_Session.IsBinaural)
			{
				return;
			}
			// AttachHandlers detaches before it attaches, so calling this repeatedly does not
			// stack handlers.
			AttachHandlers(slot);
			// The owner is the right ear unless the slot is in the left product's available or
			// virtual list.
			EarSide ownerSide = EarSide.RIGHT_EAR;
			if ((LeftProduct != null) && ((LeftProduct.AvailablePrograms.Contains(slot)) || (LeftProduct.VirtualPrograms.Contains(slot))))
			{
				ownerSide = EarSide.LEFT_EAR;
			}
			// Classic id chosen by focus. For example, with FocusedEar LEFT a left slot gets
			// "FocusEar" and a right slot gets "MonitorEar".
			String bassValue = (FocusedEar == ownerSide) ? "FocusEar"
				: "MonitorEar";

			foreach (Environment env in slot.Environments)
			{
				if (env.Features.ContainsKey("NaturalDirectionality"))
				{
					Feature f = env.Features["NaturalDirectionality"];
                    FeatureValue fv = f.Value as FeatureValue;

                    //check if existing feature type is advanced bass for calculation
                    bool BassValueTypeExisting = preserveBass2Value ? IsNullOrAdvancedBassValue(fv) : true;
                    // Advanced ids apply only when both sides allow them, and then either in
                    // preserve mode or when the current value is null or advanced. The "4" ids win
                    // when HasBass4Supported is true. For example, a monitor-ear slot with Bass4
                    // support gets "MonitorEar4".
                    if (this.CanShowAdvancedBassEnvironment() && ((preserveBass2Value) || IsNullOrAdvancedBassValue(fv)))
                    {
                        if (this.HasBass4Supported())
                        {
                            bassValue = (FocusedEar == ownerSide) ? "FocusEar4" : "MonitorEar4";
                        }
                        else
                        {
                            bassValue = (FocusedEar == ownerSide) ? "FocusEar3" : "MonitorEar3";
                        }

                        // If the feature does not offer the chosen advanced id, the whole
                        // environment is skipped, including the Value write below.
                        if (!f.Values.ContainsKey(bassValue))
                            continue;
                        f.RecommendedFeatureValue = f.Values[bassValue];
                    }
                    else if ((fv != null) && (fv.FeatureValueId == "SpatialHearingLite"))
                    {
                        bassValue = "Omni";
                        f.RecommendedFeatureValue = f.Values[bassValue];
                    }

					//in case of bass 4 in right side and classic bass in left side, we have to keep current value of right and apply bass2 on left side accordingly
					//hence we have to block bass2 assignment on right side which current bass value is bass4.
					if ( BassValueTypeExisting && f.Values.ContainsKey(bassValue))
                    {
						f.Value = f.Values[bassValue];
                    }
                }
			}
		}
        /// <summary>
        /// A null value counts as advanced, so an unset feature can receive an advanced id.
        /// </summary>
        private bool IsNullOrAdvancedBassValue(FeatureValue featureValue)
        {
            return ((featureValue == null) || IsAdvancedBassValueID(featureValue.FeatureValueId));
        }
        /// <summary>
        /// "SpatialHearingLite" is in this set, so UpdatePassiveSlot also enables
        /// E2E.SynchronizedAutosteering for it.
        /// </summary>
        private bool IsAdvancedBassValueID(string featureValueID)
        {
            return (featureValueID == "FocusEar3"
                || featureValueID == "MonitorEar3" || featureValueID == "FocusEar4" || featureValueID == "MonitorEar4" || featureValueID == "SpatialHearingLite");
        }

        /// <summary>
        /// Does the calculation of focus based on audiogram.
        /// </summary>
        public void Calculate()
		{
			// Clearing the cache makes the first per-slot CalculateFocusedEar inside Initialize
			// recompute focus. That call sets the flag again, so later slots reuse the result.
			_IsCalculated = false;
			// Suppresses InitializeDefaultValue in binaural sessions.
			// CalculateDefaultBandsplitOnFocus still updates the bandsplit properties. Monaural
			// slots still receive bandsplit and autosteering defaults, because that branch does
			// not check this flag.
			_IsSavedSessionReCalculating = true;
			Initialize(EarSide.BOTH_EARS, true);
			if (CalculateEventHandler != null)
				CalculateEventHandler(this, null);
			// Reset only after the event, so subscribers that reach Initialize(ProgramSlot) while
			// handling it also skip the default values.
			_IsSavedSessionReCalculating = false;
		}

		/// <summary>
		/// Does the calculation of focus and available slots.
		/// </summary>
		public void Initialize(EarSide side = EarSide.BOTH_EARS, Boolean bEnForceInit = true)
		{
			// Runs first because InitializeDefaultBandsplitValue, reached for each slot below,
			// reads the bandsplit properties this sets.
			CalculateDefaultBandsplitOnFocus(side);

			// For each ear included in side, available slots are initialized before virtual ones.
			// When bEnForceInit is true, existing BandsplitLevel values are overwritten.
			if ((LeftProduct != null) && side.ContainsSide(EarSide.LEFT_EAR))
			{
				foreach (ProgramSlot slot in LeftProduct.AvailablePrograms)
				{
					Initialize(slot, bEnForceInit);
				}
				foreach (ProgramSlot slot in LeftProduct.VirtualPrograms)
				{
					Initialize(slot, bEnForceInit);
				}
			}
			if ((RightProduct != null) && side.ContainsSide(EarSide.RIGHT_EAR))
			{
				foreach (ProgramSlot slot in RightProduct.AvailablePrograms)
				{
					Initialize(slot, bEnForceInit);
				}
				foreach (ProgramSlot slot in RightProduct.VirtualPrograms)
				{
					Initialize(slot, bEnForceInit);
				}
			}
		}

		/// <summary>
		/// True only in a binaural session where both products have a slot at index, and each of
		/// those slots has an available environment with NaturalDirectionality. In binaural mode
		/// both products are dereferenced without a null test.
		/// </summary>
		public Boolean CanHaveBass(int index)
		{
			if (_Session.IsBinaural && LeftProduct.AvailablePrograms.Count() > index && RightProduct.AvailablePrograms.Count() > index)
			{
				if (LeftProduct.AvailablePrograms[index].Environments.Exists(e => e.Features.ContainsKey("NaturalDirectionality") && e.IsAvailable) &&
					RightProduct.AvailablePrograms[index].Environments.Exists(e => e.Features.ContainsKey("NaturalDirectionality") && e.IsAvailable))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Check other side environment features.
		/// </summary>
		public void EvaluateBassAvailability()
		{
			// Each slot of both products is evaluated and then has its handlers reattached.
			// Available slots come before virtual ones, left before right.
			if (LeftProduct != null)
			{
				foreach (ProgramSlot slot in LeftProduct.AvailablePrograms)
				{
					EvaluateBassAvailability(slot);
					AttachHandlers(slot);
				}
				foreach (ProgramSlot slot in LeftProduct.VirtualPrograms)
				{
					EvaluateBassAvailability(slot);
					AttachHandlers(slot);
				}
			}
			if (RightProduct != null)
			{
				foreach (ProgramSlot slot in RightProduct.AvailablePrograms)
				{
					EvaluateBassAvailability(slot);
					AttachHandlers(slot);
				}
				foreach (ProgramSlot slot in RightProduct.VirtualPrograms)
				{
					EvaluateBassAvailability(slot);
					AttachHandlers(slot);
				}
			}
		}

		/// <summary>
		/// True only in binaural mode when slot 0 on both sides has a current environment with
		/// NaturalDirectionality, and each product's CurrentProgram environment holds the classic
		/// "FocusEar" or "MonitorEar". Advanced "3" or "4" ids give false.
		/// </summary>
		public Boolean IsP1EnvironmentSetToBass2()
		{
			Boolean retVal = false;
			if (_Session.IsBinaural)
			{
				if (IsBassEnvironment(EarSide.RIGHT_EAR, 0) && IsBassEnvironment(EarSide.LEFT_EAR, 0))
				{
					Environment rightEnv = (RightProduct.CurrentProgram != null) ? RightProduct.CurrentProgram.Environment : null;
					Environment leftEnv = (LeftProduct.CurrentProgram != null) ? LeftProduct.CurrentProgram.Environment : null;
					if (rightEnv != null && leftEnv != null)
					{
						// The value test reads each product's CurrentProgram environment, while
						// the test above reads slot 0.
						if (rightEnv.ContainsFeatureWithValueSet("NaturalDirectionality", "MonitorEar") || rightEnv.ContainsFeatureWithValueSet("NaturalDirectionality", "FocusEar"))
						{
							if (leftEnv.ContainsFeatureWithValueSet("NaturalDirectionality", "MonitorEar") || leftEnv.ContainsFeatureWithValueSet("NaturalDirectionality", "FocusEar"))
							{
								retVal = true;
							}
						}
					}
				}
			}
			return retVal;
		}

		public void Detach(EarSide side)
		{
			// A missing product for that side leaves nothing to detach.
			ActiveProduct ap = _Session.GetActiveProduct(side);
			if (ap != null)
			{
				ap.AvailablePrograms.ForEach(ps => DetachHandlers(ps));
				ap.VirtualPrograms.ForEach(ps => DetachHandlers(ps));
			}
		}

        public bool HasAdvancedBassSupportedOnBothSides()
        {
            return HasAdvancedBassSupportedOnBothSides(_Session.ActiveProductRight, _Session.ActiveProductLeft);
        }

        /// <summary>
        /// Both sides must offer the same generation: both "FocusEar3" or both "FocusEar4". A right
        /// side with only "3" and a left side with only "4" gives false, and so does a null
        /// product.
        /// </summary>
        public bool HasAdvancedBassSupportedOnBothSides(ActiveProduct productRight, ActiveProduct productLeft)
        {
            bool hasSupport = false;
            if ((productRight != null) && (productLeft != null))
            {
                hasSupport = (productRight.HasFeatureWithValue("NaturalDirectionality", "FocusEar3") && 
                                productLeft.HasFeatureWithValue("NaturalDirectionality", "FocusEar3")) 
                        || (productRight.HasFeatureWithValue("NaturalDirectionality", "FocusEar4") &&
                                productLeft.HasFeatureWithValue("NaturalDirectionality", "FocusEar4"));
            }           
            return hasSupport;
        }

        /// <summary>
        /// Unlike the both-sides check, when only one product is activated that product alone
        /// decides. With neither activated the result is false.
        /// </summary>
        public bool HasBass4Supported()
        {
            bool hasSupport = false;
            if (_Session.RightProductActivated && _Session.LeftProductActivated)
            {
                hasSupport = _Session.ActiveProductRight.HasFeatureWithValue("NaturalDirectionality", "FocusEar4") && 
                             _Session.ActiveProductLeft.HasFeatureWithValue("NaturalDirectionality", "FocusEar4");
            }
            else if(_Session.RightProductActivated)
            {
                hasSupport = _Session.ActiveProductRight.HasFeatureWithValue("NaturalDirectionality", "FocusEar4");
            }
            else if(_Session.LeftProductActivated)
            {
                hasSupport = _Session.ActiveProductLeft.HasFeatureWithValue("NaturalDirectionality", "FocusEar4");
            }  
            return hasSupport;
        }

		/// <summary>
		/// Four gates, checked in order: both products present, a shared advanced generation, E2E
		/// available on both sides, and E2E enabled on both sides.
		/// </summary>
		private Boolean CanShowAdvancedBassEnvironment(ActiveProduct apRight, ActiveProduct apLeft)
		{
            if (apRight == null || apLeft == null)
                return false;

            //Licensing and product availability
            if (!HasAdvancedBassSupportedOnBothSides(apRight, apLeft))
                return false;

            if (!apRight.IsE2EAvailable() || !apLeft.IsE2EAvailable())
                return false;

            if(!apRight.IsE2EEnabled() || !apLeft.IsE2EEnabled())
                return false;
			
			return true;
		}

		private Boolean CanShowAdvancedBassEnvironment()
		{
            return CanShowAdvancedBassEnvironment(RightProduct, LeftProduct);
        }

		/// <summary>
		/// Returns the ShiftPrograms result, or false when no shift is attempted.
		/// </summary>
		public Boolean SyncronizeBASSSlotPosition()
		{
			Boolean ret = false;
			if ((LeftProduct != null) && (RightProduct != null))
			{
				// These are counts of slots whose current environment has NaturalDirectionality,
				// not positions.
				Int32 rightIdx = RightProduct.AvailablePrograms.Count(s => s.CurrentEnvironment != null && s.CurrentEnvironment.Features.ContainsKey("NaturalDirectionality"));
				Int32 leftIdx = LeftProduct.AvailablePrograms.Count(s => s.CurrentEnvironment != null && s.CurrentEnvironment.Features.ContainsKey("NaturalDirectionality"));

				//count value is greater then zero and equal for both (current implementation)
				if ((rightIdx > 0) && (leftIdx > 0) && (rightIdx == leftIdx))
				{
					// Last index of such a slot on each side. The later one is moved to the
					// earlier one. For example, right at 3 and left at 1 calls
					// RightProduct.AvailablePrograms.ShiftPrograms(3, 1).
					Int32 rightPos = RightProduct.AvailablePrograms.FindLastIndex(s => s.CurrentEnvironment != null && s.CurrentEnvironment.Features.ContainsKey("NaturalDirectionality"));
					Int32 leftPos = LeftProduct.AvailablePrograms.FindLastIndex(s => s.CurrentEnvironment != null && s.CurrentEnvironment.Features.ContainsKey("NaturalDirectionality"));

					//if both position are same (they should not at this time), and pos are out of bounds of
					//ProgramSlots then shifting should not be done
					if (((rightPos >=0) && (leftPos >=0)) && (rightPos != leftPos))
					{
						if (rightPos > leftPos)
						{
							ret = RightProduct.AvailablePrograms.ShiftPrograms(rightPos, leftPos);
						}
						else
						{
							ret = LeftProduct.AvailablePrograms.ShiftPrograms(leftPos, rightPos);
						}
					}
				}
			}
			return ret;
		}

        #endregion

        internal void Initialize(ProgramSlot slot, Boolean bEnForceInit = true)
		{
			// Cleared so feature changes made while initializing are not ignored by
			// OnFeaturePropertyChanged.
			_Synchronizing = false;
            // Binaural: handlers are attached, focus is computed (cached after the first slot)
            // and, unless Calculate is running, default values are applied. Monaural: no handlers,
            // only bandsplit and autosteering defaults.
            if (_Session.IsBinaural)
            {
                AttachHandlers(slot);
                CalculateFocusedEar();

                //during calculate() this set of methods (set default values) should not be executed
                if (!_IsSavedSessionReCalculating)
                {
                    InitializeDefaultValue(slot, bEnForceInit);
                }
            }
            else
            {
                InitializeDefaultBandsplitValue(slot, bEnForceInit);
                InitializeDefaultAutoSteeringValue(slot);
            }
			
			// Availability is evaluated only for available slots, not for virtual ones.
			if (((RightProduct != null) && (RightProduct.AvailablePrograms.Contains(slot))) ||
				((LeftProduct != null) && (LeftProduct.AvailablePrograms.Contains(slot))))
			{
				EvaluateBassAvailability(slot);
			}
        }

		/// <summary>
		/// Only LEFT_EAR and RIGHT_EAR can give true. slotIndex is expected to be within that
		/// product's available list.
		/// </summary>
		private Boolean IsBassEnvironment(EarSide side, int slotIndex)
		{
			Boolean retVal = false;
			if ((side != EarSide.BOTH_EARS) && (side != EarSide.NO_EARS))
			{
				Environment env = null;

				if ((side == EarSide.LEFT_EAR) && (LeftProduct != null))
				{
					if (LeftProduct.AvailablePrograms[slotIndex] != null)
					{
						env = LeftProduct.AvailablePrograms[slotIndex].CurrentEnvironment;
					}
				}
				if ((side == EarSide.RIGHT_EAR) && (RightProduct != null))
				{
					if (RightProduct.AvailablePrograms[slotIndex] != null)
					{
						env = RightProduct.AvailablePrograms[slotIndex].CurrentEnvironment;
					}
				}

				if ((env != null) && (env.Features.ContainsKey("NaturalDirectionality")))
				{
					retVal = true;
				}
			}
			return retVal;
		}

		public void ChangeToBassEnvironment()
		{
			// Nothing is changed while loading from the host, reading from a device, or in
			// pediatric fitting mode.
			if (_Session.IsLoadingFromHost || _Session.IsReadingFromDevice || _Session.ClientFittingMode == ClientFittingMode.Pediatric)
			{
				return;
			}
			// CanHaveBass is checked first, which guarantees a binaural session and a slot 0 on
			// both sides before IsAllAroundEnvironment indexes the lists without checks. The
			// recommended values are then set by Session.SetBassRecommendedValue.
			if (this.CanHaveBass(0) && this.IsAllAroundEnvironment(0))
			{
				ProgramSlot rightSlot = RightProduct.AvailablePrograms[0];
				ProgramSlot leftSlot = LeftProduct.AvailablePrograms[0];
				_Session.SetBassRecommendedValue(rightSlot.CurrentEnvironment, leftSlot.CurrentEnvironment, false);
			}
		}

	/// <summary>
	/// Expects both products to be present and programIndex to be within range on both sides.
	/// </summary>
	private Boolean IsAllAroundEnvironment(int programIndex)
	{
		ProgramSlot rightSlot = RightProduct.AvailablePrograms[programIndex];
		ProgramSlot leftSlot = LeftProduct.AvailablePrograms[programIndex];

		return (IsAllAroundEnvironment(rightSlot) && IsAllAroundEnvironment(leftSlot));
	}

	private Boolean IsAllAroundEnvironment(ProgramSlot slot)
	{
		// A null slot, current environment or feature table counts as false.
		if ((slot != null) && (slot.CurrentEnvironment != null)  && (slot.CurrentEnvironment.Features != null))
		{
			return slot.CurrentEnvironment.Features.ContainsKey("NaturalDirectionality");
		}
		return false;
	}

	/// <summary>
	/// True when the environment's NaturalDirectionality feature offers valueId.
	/// </summary>
	private Boolean IsBASSValueAvailable(Environment env, String valueId)
        {
            if ((env == null) || (env.Features == null) || (!env.Features.ContainsKey("NaturalDirectionality")))
                return false;

            Feature f = env.Features["NaturalDirectionality"];
            return (f != null && f.Values.ContainsKey(valueId));
        }

        /// <summary>
        /// Does the calculation of focus and available slots.
        /// </summary>
        private void CalculateFocusedEar()
        {
            // Exceptions, such as a missing audiogram, go to ExceptionHandler. _IsCalculated then
            // stays false so the next call retries, and FocusedEar may already have been set to
            // RIGHT_EAR.
            try
            {
                if (!_IsCalculated)
                {
                    FocusedEar = EarSide.RIGHT_EAR;

                    // With the SNR preference and both SNRs present, the left ear is focused when
                    // SNRLeft − SNRRight ≤ −3. For example, left 2 and right 6 give −4, so LEFT.
                    if (_Session.Patient.SpeechTestPreference.Value.ID == "SNR" && !Double.IsNaN(_Session.Patient.SNRLeft) && !Double.IsNaN(_Session.Patient.SNRRight))
                    {
                        FocusedEar = ((_Session.Patient.SNRLeft - _Session.Patient.SNRRight) <= -3) ? EarSide.LEFT_EAR : EarSide.RIGHT_EAR;
                    }
                    else if (!Double.IsNaN(_Session.Patient.WRNLeft) && !Double.IsNaN(_Session.Patient.WRNRight))
                    {
                        //follow the WRN criterias
                        const Double nonSymetricRegionBandwith = 12;
                        // The limit is 88, so the middle region is strictly between 12 and 88.
                        const Double validSnrRegionLimit = (100 - nonSymetricRegionBandwith);

                        Double delta = _Session.Patient.WRNLeft - _Session.Patient.WRNRight;

                        // For example, WRN left 70 and right 40 are both in the middle region. The
                        // delta is 30, which is more than 28, so LEFT.
                        if (nonSymetricRegionBandwith < _Session.Patient.WRNLeft && _Session.Patient.WRNLeft < validSnrRegionLimit
                                    && nonSymetricRegionBandwith < _Session.Patient.WRNRight && _Session.Patient.WRNRight < validSnrRegionLimit)
                        {
                            //Ideal diagram SNR-UCL (1)
                            //* Rule: Edge = 28%
                            FocusedEar = (delta > 28) ? EarSide.LEFT_EAR : EarSide.RIGHT_EAR;
                        }
                        else if ((nonSymetricRegionBandwith >= _Session.Patient.WRNLeft || nonSymetricRegionBandwith >= _Session.Patient.WRNRight))
                        {
                            //Ideal diagram SNR-UCL (2)
                            //* Rule: Edge = Lowest (WRNR or WRNL)
                            Double percent = Math.Min(_Session.Patient.WRNRight, _Session.Patient.WRNLeft);
                            FocusedEar = (delta > percent) ? EarSide.LEFT_EAR : EarSide.RIGHT_EAR;
                        }
                        else if ((_Session.Patient.WRNLeft >= validSnrRegionLimit || _Session.Patient.WRNRight >= validSnrRegionLimit))
                        {
                            //Ideal diagram SNR-UCL (3)
                            //* Rule: Edge = 100% - Highest (WRNR or WRNL)
                            Double percent = 100 - Math.Max(_Session.Patient.WRNRight, _Session.Patient.WRNLeft);
                            FocusedEar = (delta > percent) ? EarSide.LEFT_EAR : EarSide.RIGHT_EAR;
                        }
                    }
                    else
                    {
                        // Audiogram fallback. The left ear is focused when its weighted value is
                        // at least 10 below the right one. Here a lower left value favours left,
                        // while in the WRN rules a higher left value does.
                        Double valueLeft = CalculateFocusValueFromAudiogram(EarSide.LEFT_EAR);
                        Double valueRight = CalculateFocusValueFromAudiogram(EarSide.RIGHT_EAR);
                        FocusedEar = ((valueLeft - valueRight) <= -10) ? EarSide.LEFT_EAR : EarSide.RIGHT_EAR;
                    }

                    MonitorEar = (FocusedEar == EarSide.RIGHT_EAR) ? EarSide.LEFT_EAR : EarSide.RIGHT_EAR;

                    _IsCalculated = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

		/// <summary>
		/// NO_EARS does nothing. BOTH_EARS recurses, right then left. Each single side writes its
		/// two properties in the finally block.
		/// </summary>
		private void CalculateDefaultBandsplitOnFocus(EarSide side)
		{
			if (side == EarSide.NO_EARS)
			{
				return;
			}

			if (side == EarSide.BOTH_EARS)
			{
				CalculateDefaultBandsplitOnFocus(EarSide.RIGHT_EAR);
				CalculateDefaultBandsplitOnFocus(EarSide.LEFT_EAR);
				return;
			}

			// Both ids start as "Low". Every return inside the try passes through finally, so a
			// missing product or audiogram, or a thrown exception, leaves "Low" for that side.
			String calDefaultBandSplit = "Low";
			String nonBassBandSplitDefaultValueId = "Low";

			EarSide otherEar = (side == EarSide.RIGHT_EAR ? EarSide.LEFT_EAR : EarSide.RIGHT_EAR);
			ActiveProduct ap = _Session.GetActiveProduct(side);

			Audiogram audiogram = _Session.Audiograms.ContainsKey(side)? _Session.Audiograms[side]: null;
			Audiogram audiogramOtherEar = _Session.Audiograms.ContainsKey(otherEar)?_Session.Audiograms[otherEar]:null;
                        
			try
			{
				if (ap == null)
				{
					return;
				}
				if (audiogram == null)
				{
					return;
				}
				if ((_Session.IsBinaural) && (audiogramOtherEar == null))
				{
					return;
				}

				// A product without AdaptiveDirectionality gets "Low" for both ids.
				if (!ap.HasFeature("AdaptiveDirectionality"))
				{
					if (side == EarSide.LEFT_EAR)
					{
						BandsplitDefaultLevelIdLeft = calDefaultBandSplit;
						BandsplitDefaultLevelIdLeftNonBass = nonBassBandSplitDefaultValueId;
					}
					if (side == EarSide.RIGHT_EAR)
					{
						BandsplitDefaultLevelIdRight = calDefaultBandSplit;
						BandsplitDefaultLevelIdRightNonBass = nonBassBandSplitDefaultValueId;
					}
					return;
				}

                ObjectName formFactorType = ap.ProductStore.FormFactorType;

				// Average of the 250 and 500 Hz air-conduction values. In binaural mode it is
				// averaged again with the other ear's. For example, this ear 30/50 gives 40 and
				// the other ear 50/70 gives 60, so the result is 50, which picks values[1].
				Double audiogramLevel = ((Double)audiogram.AirConduction[250] + (Double)audiogram.AirConduction[500]) / 2;
				// Non-bass level: this ear's own 250/500 Hz average, taken before the binaural
				// averaging below.
				Double audiogramLevelOtherEar = ((Double)audiogram.AirConduction[250] + (Double)audiogram.AirConduction[500]) / 2;
                if (_Session.IsBinaural)
				{
					audiogramLevel += ((Double)audiogramOtherEar.AirConduction[250] + (Double)audiogramOtherEar.AirConduction[500]) / 2;
					audiogramLevel /= 2;
				}

				// Three ids per form-factor group, indexed by level band. The ITC and ITE5 group
				// resolves to "Low" whatever the level.
				String[] values = new string[3]; 
				if (formFactorType.OriginalString.Equals("PBTE")
					|| formFactorType.OriginalString.Equals("HPBTE")
					|| formFactorType.OriginalString.Equals("SPBTE"))
				{
					values[0] = "Low";
					values[1] = "Medium";
					values[2] = "High";
				}
				else if (formFactorType.OriginalString.Equals("ITE")
					|| formFactorType.OriginalString.Equals("BTE")
					|| formFactorType.OriginalString.Equals("MBTE")
					|| formFactorType.OriginalString.Equals("RIE")
					|| formFactorType.OriginalString.Equals("ITE/HS"))
				{
					values[0] = "Low";
					values[1] = "Mild";
					values[2] = "Medium";
				}
				else if (formFactorType.OriginalString.Equals("ITC")
					|| formFactorType.OriginalString.Equals("ITE5"))
				{
					values[0] = "Low";
					values[1] = "Low";
					values[2] = "Low";
				}
				else
				{
					// An unlisted form factor throws. The catch below reports it, and finally
					// keeps "Low" for both ids.
					throw new DFuseException("Error: BandSplit cannot be Calculated for selected product's form factor type.", ExceptionSeverity.Intermediate, 0);
				}

				// Bands: ≤ 40 picks values[0], above 40 and below 55 picks values[1], 55 or more
				// picks values[2]. For example, an RIE product at level 60 gets "Medium".
				if ((Double) audiogramLevel <= 40)
				{
					calDefaultBandSplit = values[0];
				}
				else if (40 < (Double) audiogramLevel && (Double) audiogramLevel < 55)
				{
					calDefaultBandSplit = values[1];
				}
				else
				{
					calDefaultBandSplit = values[2];
				}


				if ((Double) audiogramLevelOtherEar <= 40)
				{
					nonBassBandSplitDefaultValueId = values[0];
				}
				else if (40 < (Double) audiogramLevelOtherEar && (Double) audiogramLevelOtherEar < 55)
				{
					nonBassBandSplitDefaultValueId = values[1];
				}
				else
				{
					nonBassBandSplitDefaultValueId = values[2];
				}

				return;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
			finally
			{
				// Runs after the normal return, the early returns and the handled exception alike.
				// This is where the properties are normally written.
				if (side == EarSide.LEFT_EAR)
				{
					BandsplitDefaultLevelIdLeft = calDefaultBandSplit;
					BandsplitDefaultLevelIdLeftNonBass = nonBassBandSplitDefaultValueId;
				}
				if (side == EarSide.RIGHT_EAR)
				{
					BandsplitDefaultLevelIdRight = calDefaultBandSplit;
					BandsplitDefaultLevelIdRightNonBass = nonBassBandSplitDefaultValueId;
				}
			}
		}

		private Double CalculateFocusValueFromAudiogram(EarSide Side)
		{
			// Weighted sum of the 250, 500, 1000, 2000 and 4000 Hz air-conduction values, divided
			// by 5. For example, a flat 40 gives 3.33 × 40 / 5 = 26.64. It expects an audiogram
			// for Side.
			Double[] frequencies = new Double[] { 0.18, 0.5, 0.75, 1.07, 0.83 };
			SysCurve curve = _Session.Audiograms[Side].AirConduction;
			return ((frequencies[0] * (Double)curve[250]) + (frequencies[1] * (Double)curve[500]) + (frequencies[2] * (Double)curve[1000]) + (frequencies[3] * (Double)curve[2000]) + ((Double)curve[4000] * frequencies[4])) / 5;
		}

		private void InitializeDefaultValue(ProgramSlot slot, Boolean bEnForceInit)
		{
			// Same owner rule as SetCalculatedValue: right unless the slot is in a left list.
			EarSide ownerSide = EarSide.RIGHT_EAR;
			if ((LeftProduct != null) && ((LeftProduct.AvailablePrograms.Contains(slot)) || (LeftProduct.VirtualPrograms.Contains(slot))))
			{
				ownerSide = EarSide.LEFT_EAR;
			}
			String bassValue = (FocusedEar == ownerSide) ? "FocusEar"
				: "MonitorEar";

			foreach (Environment env in slot.Environments)
			{
				if (env.Features.ContainsKey("NaturalDirectionality"))
				{
                    // Without advanced support the classic id becomes the recommended value only.
                    // The current Value is not changed here.
                    if (!CanShowAdvancedBassEnvironment())
                    {
                        Feature f = env.Features["NaturalDirectionality"];
                        SetFeatureValueAndRecomendedToValue(f, bassValue);
                    }
                    else
                    {
                        // The advanced id is recomputed for each environment from the same inputs,
                        // so it is identical across the loop. Only RecommendedFeatureValue is set,
                        // and only if the id is offered.
                        if (HasBass4Supported())
                        {
                            bassValue = (FocusedEar == ownerSide) ? "FocusEar4" : "MonitorEar4";
                        }
                        else
                        {
                            bassValue = (FocusedEar == ownerSide) ? "FocusEar3" : "MonitorEar3";
                        }
                        Feature f = env.Features["NaturalDirectionality"];
                        if (f != null && f.Values.ContainsKey(bassValue))
                        {
                            f.RecommendedFeatureValue = f.Values[bassValue];
                        }
                    }
				}
            }

            // Bandsplit and autosteering defaults are applied after the bass recommendations.
            InitializeDefaultBandsplitValue(slot, bEnForceInit);
            InitializeDefaultAutoSteeringValue(slot);
        }

		/// <summary>
		/// Sets only RecommendedFeatureValue. Returns false, with no change, when the feature or id
		/// is missing.
		/// </summary>
		private Boolean SetFeatureValueAndRecomendedToValue(Feature feature, String Value)
		{
			Boolean retVal = false;
			if (CheckFeatureAndValue(feature, Value))
			{
				feature.RecommendedFeatureValue = feature.Values[Value];
				retVal = true;
			}
			return retVal;
		}

        /// <summary>
        /// A null feature or a null value table counts as not containing the id.
        /// </summary>
        private Boolean CheckFeatureAndValue(Feature FeatureToCheck, String FeatureValueToCheck)
		{
			Boolean retVal = false;
			if ((FeatureToCheck != null) && (FeatureToCheck.Values != null))
			{
				retVal = FeatureToCheck.Values.ContainsKey(FeatureValueToCheck);
			}
			return retVal;
        }

		private void InitializeDefaultBandsplitValue(ProgramSlot slot, Boolean bEnForceInit)
		{
			EarSide ownerSide = EarSide.RIGHT_EAR;

			if ((LeftProduct != null) && ((LeftProduct.AvailablePrograms.Contains(slot)) || (LeftProduct.VirtualPrograms.Contains(slot))))
			{
				ownerSide = EarSide.LEFT_EAR;
			}


			// Picks the bass or non-bass default computed earlier for the owning ear.
			String defBandsplitValueIdBass = (ownerSide == EarSide.RIGHT_EAR ? BandsplitDefaultLevelIdRight : ownerSide == EarSide.LEFT_EAR ? BandsplitDefaultLevelIdLeft : String.Empty);
			String defBandsplitValueIdNonBass = (ownerSide == EarSide.RIGHT_EAR ? BandsplitDefaultLevelIdRightNonBass : ownerSide == EarSide.LEFT_EAR ? BandsplitDefaultLevelIdLeftNonBass : String.Empty);
			foreach (Environment env in slot.Environments)
			{

				// Environments with NaturalDirectionality use the bass default. All others use the
				// non-bass default.
				String BandsplitValueToUse = defBandsplitValueIdNonBass;
				if (env.Features.ContainsKey("NaturalDirectionality"))
				{
					BandsplitValueToUse = defBandsplitValueIdBass;
				}
				if (env.Features.ContainsKey("BandsplitLevel"))
				{
					Feature fbsl = env.Features["BandsplitLevel"];
					// Without factory presets, the computed id becomes the default when it is
					// offered, and Value is overwritten when forced or unset. With factory
					// presets, the factory default is used and the computed id is ignored.
					if (!Session.Instance.LoadFactoryPresets)
					{
						if (fbsl.Values.ContainsKey(BandsplitValueToUse))
						{
							fbsl.DefaultFeatureValue = fbsl.Values[BandsplitValueToUse];
						}
						if (bEnForceInit || (fbsl.Value == null))
						{
							fbsl.Value = fbsl.DefaultFeatureValue;
						}
					}
					else
					{
						fbsl.Value = fbsl.DefaultFactoryFeatureValue;
					}
					if (env.Features.ContainsKey("BandsplitBassLevel"))
					{
						Feature fblvb = env.Features["BandsplitBassLevel"];
						// BandsplitBassLevel follows the BandsplitLevel id when it offers the same
						// id. The cast expects BandsplitLevel to hold a value by this point.
						if (fblvb.Values.Keys.Contains(((IFeatureValue)fbsl.Value).FeatureValueId))
						{
							fblvb.Value = fblvb.Values[((IFeatureValue)fbsl.Value).FeatureValueId];
						}
					}
				}
			}
		}

		private void InitializeDefaultAutoSteeringValue(ProgramSlot slot)
		{
			// An empty id means no environment is skipped below.
			String curEnvId = (slot.Program == null || slot.Program.Environment == null ? String.Empty : slot.Program.Environment.ID);
			foreach (Environment env in slot.Environments)
			{

				// The environment currently in use by the slot's program keeps its autosteering
				// value.
				if (!String.IsNullOrEmpty(curEnvId) && env.ID == curEnvId)
				{
					continue;
				}
				if (env.Features.ContainsKey("NaturalDirectionality") && env.Features.ContainsKey("SynchronizedAutosteering"))
				{
					Feature fauto = env.Features["SynchronizedAutosteering"];
					// Both the value and the default become true for environments that have
					// NaturalDirectionality and SynchronizedAutosteering.
					fauto.Value = fauto.DefaultFeatureValue = true;
				}
			}         
		}

        private void DetachHandlers(ProgramSlot slot)
		{
			// ProgramChangedEvent is always removed. Feature and environment handlers are removed
			// only for active slots, matching where AttachHandlers adds them.
			slot.ProgramChangedEvent -= OnProgramChanged;
			if (slot.IsActive)
			{
				slot.Environments.ForEach(env =>
				{
					env.Features.Values.ToList().ForEach(DetachFeatureListener);
				});
				slot.Program.EnvironmentChanged -= OnEnvironmentChanged;
			}
		}

		private void DetachFeatureListener(Feature f)
		{
			// Only NaturalDirectionality features carry this controller's listener.
			if (f.ID == "NaturalDirectionality")
			{
				f.PropertyChanged -= OnFeaturePropertyChanged;
			}
		}

		private void AttachHandlers(ProgramSlot slot)
		{
			if (slot == null)
			{
				return;
			}

			// Detaching first ensures each handler is attached at most once per slot.
			DetachHandlers(slot);
			slot.ProgramChangedEvent += OnProgramChanged;

			if (slot.IsActive)
			{
				slot.Program.EnvironmentChanged += OnEnvironmentChanged;
				// Feature listeners are added only in binaural sessions, since there is no partner
				// side to copy values to otherwise.
				if (_Session.IsBinaural)
				{
					slot.Environments.ForEach(env =>
					{
						env.Features.Values.ToList().ForEach(AttachFeatureListener);
					});
				}
			}
		}

		private void AttachFeatureListener(Feature f)
		{
			// Checked again because AttachFeatureListener can run independently of AttachHandlers'
			// binaural test.
			if (!_Session.IsBinaural)
			{
				return;
			}
			if (f.ID == "NaturalDirectionality")
			{
				f.PropertyChanged += OnFeaturePropertyChanged;
			}
		}

		/// <summary>
		/// Check other slot environment features.
		/// </summary>
		/// <param name="slot">Slot Owner</param>
		private void EvaluateBassAvailability(ProgramSlot slot)
		{
			// Skipped when one side is connected and the other simulated.
			if (_Session.IsOneSideConnectedOneSideSimulated(EarSide.BOTH_EARS))
			{
				return;
			}
			if (slot == null)
			{
				return;
			}
			// Partner slot at the same index on the other side. It is null in monaural mode or
			// when the other list is shorter.
			ProgramSlot otherSlot = FindOtherSlot(slot);
			Environment tempEnv = slot.Environments.FirstOrDefault(s => s.Features.ContainsKey("NaturalDirectionality"));
			// No partner: if the slot's current environment has the feature, the first such
			// environment is enabled and moved off any binaural-only value.
			if (otherSlot == null)
			{
				if ((tempEnv != null) && (slot.CurrentEnvironment != null) && 
					(slot.CurrentEnvironment.Features != null) && 
					(slot.CurrentEnvironment.Features.ContainsKey("NaturalDirectionality")))
				{
					tempEnv.IsAvailable = true;
					tempEnv.Features["NaturalDirectionality"].Enabled = true;
					tempEnv.Features["NaturalDirectionality"].UIEnabled = true;
					SetFeatureToNonBassValue(tempEnv);
				}
				return;
			}
			Environment tempEnvOwner = otherSlot.Environments.FirstOrDefault(s => s.Features.ContainsKey("NaturalDirectionality"));
			// Only this side has the feature: enable it, and drop a binaural value if it is in
			// current use.
			if (tempEnvOwner == null && tempEnv != null)
			{
				tempEnv.IsAvailable = true;
				tempEnv.Features["NaturalDirectionality"].Enabled = true;
				tempEnv.Features["NaturalDirectionality"].UIEnabled = true;
				if (slot.CurrentEnvironment != null && slot.CurrentEnvironment.Features.ContainsKey("NaturalDirectionality"))
				{
					SetFeatureToNonBassValue(tempEnv);
				}
			}
			else if (tempEnv == null && tempEnvOwner != null)
			{
				if (tempEnvOwner.Features != null && tempEnvOwner.Features.ContainsKey("NaturalDirectionality"))
				{
					tempEnvOwner.IsAvailable = true;
					tempEnvOwner.Features["NaturalDirectionality"].Enabled = true;
					tempEnvOwner.Features["NaturalDirectionality"].UIEnabled = true;
					if (otherSlot.CurrentEnvironment != null && otherSlot.CurrentEnvironment.Features.ContainsKey("NaturalDirectionality"))
					{
						SetFeatureToNonBassValue(tempEnvOwner);
					}
				}
			}
			else if (tempEnv != null && tempEnvOwner != null)
			{
				Feature tempFeature = tempEnv.Features["NaturalDirectionality"];
				Feature tempFeatureOwner = tempEnvOwner.Features["NaturalDirectionality"];
				tempFeature.Enabled = true;
				tempFeatureOwner.Enabled = true;
			}
		}

		private void SetFeatureToNonBassValue(Environment bassEnv)
		{
			if ((bassEnv != null) && (bassEnv.Features != null) && (bassEnv.Features.ContainsKey("NaturalDirectionality")))
			{
				Feature bassFeature = bassEnv.Features["NaturalDirectionality"];

				// Only a value that needs binaural operation is replaced: by "SoftSwitching" if
				// offered, else by "Omni", else left unchanged.
				if ((bassFeature != null) && (bassFeature.Value!=null))
				{
					FeatureValue FV = bassFeature.Value as FeatureValue;
					if((FV != null)&&(FV.NeedsBinaural))
					{
						if (bassFeature.Values.ContainsKey("SoftSwitching"))
						{
							bassFeature.Value = bassFeature.Values["SoftSwitching"];
						}
						else if (bassFeature.Values.ContainsKey("Omni"))
						{
							bassFeature.Value = bassFeature.Values["Omni"];
						}
					}
				}
			}
		}

        /// <summary>
        /// Checks if the ProgramSlot is BASS.
        /// </summary>
        /// <param name="slot"></param>
        /// <returns></returns>
        private Boolean IsSetToBass(ProgramSlot slot)
        {
            // True when the slot's current NaturalDirectionality value is a FeatureValue that
            // needs binaural operation.
            if (slot == null || slot.CurrentEnvironment == null || slot.CurrentEnvironment.Features == null || !slot.CurrentEnvironment.Features.ContainsKey("NaturalDirectionality"))
            {
                return false;
            }
            Feature feat = slot.CurrentEnvironment.Features["NaturalDirectionality"];
            return (feat != null && feat.Value != null && feat.Value is FeatureValue && IsFeatureBassValue(feat));
        }

        private void FindOwner(ActiveProduct product, Feature feature, out ProgramSlot slot, out Environment env)
        {
            slot = null;
            env = null;
            Environment foundEnvironment = null;

            // foundEnvironment is assigned inside the predicate, so after Find it holds the environment of the
            // matched slot. A virtual slot is tried only when no real slot matches.
            slot = product.AvailablePrograms.Find(s =>
                      {
                          // The feature is matched by reference among each environment's features,
                          // and only available environments count. Both outputs stay null when
                          // nothing matches.
                          foundEnvironment = s.Environments.FirstOrDefault(e => e.Features.Values.Contains(feature) && e.IsAvailable);
                          return foundEnvironment != null;
                      });
            if (slot == null)
            {
                slot = product.VirtualPrograms.Find(s =>
                    {
                        foundEnvironment = s.Environments.FirstOrDefault(e => e.Features.Values.Contains(feature) && e.IsAvailable);
                        return foundEnvironment != null;
                    });
            }
            env = foundEnvironment;
        }

		private void UpdatePassiveSlot(int index, Environment env, Feature feature, ProgramSlots passiveSlots)
		{
			if (feature == null || env == null || passiveSlots == null)
			{
				return;
			}
			Environment tempEnv = null;

            // Also rejects −1, which the caller passes when IndexOf found nothing.
            if(index >= passiveSlots.Count() || index < 0)
            {
                return;
            }

            if (passiveSlots[index] != null && passiveSlots[index].Environments != null)
            {
                // Passive environment with the same ID as the active one. The test also requires
                // the active environment to be available.
                tempEnv = passiveSlots[index].Environments.FirstOrDefault(environment => environment.ID == env.ID && env.IsAvailable);
            }

			if (tempEnv != null && tempEnv.Features != null && tempEnv.Features.ContainsKey(feature.ID))
			{
				Feature passiveFeature = tempEnv.Features[feature.ID];
				// The cast expects a FeatureValue. The caller has already rejected a null Value.
				string activeValue = (feature.Value as FeatureValue).FeatureValueId;
				// Counterpart id, for example "FocusEar4" on the active side becomes "MonitorEar4"
				// on the passive side.
				string passiveValue = GetMappedPassiveFeatureValueID(activeValue); 
				if (IsFeatureBassValue(feature))
				{   
					IFeatureValue passiveValueObject = passiveFeature.Value as IFeatureValue;
					if (passiveFeature.Values.ContainsKey(passiveValue))
					{
						// Written only when the passive side does not already hold a value with
						// the same RatatoskID, which avoids a redundant write and change
						// notification.
						if (passiveValueObject == null || passiveFeature.Values[passiveValue].RatatoskID != passiveValueObject.RatatoskID)
						{
							passiveFeature.Value = passiveFeature.Values[passiveValue];
						}
					}

                    // The right product is always the master. In comparison mode with a virtual
                    // list the virtual slots are used. index is expected to exist in both lists.
                    ProgramSlot masterSlot = (_Session.IsInComparisonMode && passiveSlots.IsVirtual) ? RightProduct.VirtualPrograms[index] : RightProduct.AvailablePrograms[index];
                    ProgramSlot slaveSlot = (_Session.IsInComparisonMode && passiveSlots.IsVirtual) ? LeftProduct.VirtualPrograms[index] : LeftProduct.AvailablePrograms[index];

                    if (masterSlot == null || masterSlot.CurrentEnvironment == null || slaveSlot == null || slaveSlot.CurrentEnvironment == null)
                    {
                        return;
                    }

                    bool isRight = (feature.Side == EarSide.RIGHT_EAR);
                    Environment envMain = isRight ? masterSlot.CurrentEnvironment : slaveSlot.CurrentEnvironment;
                    // Autosteering is updated only when the changed environment is the current
                    // environment of its own side. It becomes true on both sides for advanced ids
                    // (for example "FocusEar3") and false for classic ones.
                    if (envMain == env)
                    {
                        bool advancedModeValue = IsAdvancedBassValueID(activeValue);
                        masterSlot.CurrentEnvironment.SetFeatureValue("E2E.SynchronizedAutosteering", advancedModeValue);
                        slaveSlot.CurrentEnvironment.SetFeatureValue("E2E.SynchronizedAutosteering", advancedModeValue);
                    }
                }
                else if (IsFeatureBassValue(passiveFeature) && passiveFeature.Values.ContainsKey(activeValue))
                {
                    passiveFeature.Value = passiveFeature.Values[activeValue];
                }
			}
		}

        private string GetMappedPassiveFeatureValueID(string FeatureValueID)
        {
            // Swaps focus and monitor within the same generation. "SpatialHearingLite" and any
            // unknown id map to themselves.
            switch (FeatureValueID)
            {
                case "FocusEar":
                    return "MonitorEar";
                case "MonitorEar":
                    return "FocusEar";
                case "FocusEar3":
                    return "MonitorEar3";
                case "MonitorEar3":
                    return "FocusEar3";
                case "FocusEar4":
                    return "MonitorEar4";
                case "MonitorEar4":
                    return "FocusEar4";
                case "SpatialHearingLite":
                    return "SpatialHearingLite";
                default:
                    return FeatureValueID;
            }
        }

		private ProgramSlot FindOtherSlot(Program source)
		{
			ProgramSlot slot = null;
			if (!_Session.IsBinaural)
			{
				return slot;
			}
			if (source != null)
			{
				// Location is treated as one-based. For example, Location 2 maps to index 1 in the
				// other product's list.
				int pos = source.Location - 1;
				// Lists are searched in the order left available, left virtual, right available,
				// right virtual. The result comes from the opposite product's list of the same
				// kind, or is null when that list is too short.
				if (LeftProduct.AvailablePrograms.Exists(ps => ps.Program == source))
				{
					if (RightProduct.AvailablePrograms.Count() > pos)
					{
						slot = RightProduct.AvailablePrograms[pos];
					}
				}
				else if (LeftProduct.VirtualPrograms.Exists(ps => ps.Program == source))
				{
					if (RightProduct.VirtualPrograms.Count() > pos)
					{
						slot = RightProduct.VirtualPrograms[pos];
					}
				}
				else if (RightProduct.AvailablePrograms.Exists(ps => ps.Program == source))
				{
					if (LeftProduct.AvailablePrograms.Count() > pos)
					{
						slot = LeftProduct.AvailablePrograms[pos];
					}
				}
				else if (RightProduct.VirtualPrograms.Exists(ps => ps.Program == source))
				{
					if (LeftProduct.VirtualPrograms.Count() > pos)
					{
						slot = LeftProduct.VirtualPrograms[pos];
					}
				}
			}
			return slot;
		}

		private ProgramSlot FindOtherSlot(ProgramSlot source)
		{
			ProgramSlot slot = null;
			if (!_Session.IsBinaural)
			{
				return slot;
			}
			if (source != null)
			{
				int pos = -1;
				// Uses the slot's list index rather than Location, with the same same-kind rule as
				// the Program overload.
				if (LeftProduct.AvailablePrograms.Contains(source))
				{
					pos = LeftProduct.AvailablePrograms.IndexOf(source);
					if (RightProduct.AvailablePrograms.Count() > pos)
					{
						slot = RightProduct.AvailablePrograms[pos];
					}
				}
				if (LeftProduct.VirtualPrograms.Contains(source))
				{
					pos = LeftProduct.VirtualPrograms.IndexOf(source);
					if (RightProduct.VirtualPrograms.Count() > pos)
					{
						slot = RightProduct.VirtualPrograms[pos];
					}
				}
				else if (RightProduct.AvailablePrograms.Contains(source))
				{
					pos = RightProduct.AvailablePrograms.IndexOf(source);
					if (LeftProduct.AvailablePrograms.Count() > pos)
					{
						slot = LeftProduct.AvailablePrograms[pos];
					}
				}
				else if (RightProduct.VirtualPrograms.Contains(source))
				{
					pos = RightProduct.VirtualPrograms.IndexOf(source);
					if (LeftProduct.VirtualPrograms.Count() > pos)
					{
						slot = LeftProduct.VirtualPrograms[pos];
					}
				}
			}
			return slot;
		}

		private ProgramSlot FindSlotOwner(Program program)
		{
			ProgramSlot slot = null;
			// Only activated products are searched, left before right and available before
			// virtual. Only active slots holding program match.
			if (_Session.LeftProductActivated)
			{
				slot = LeftProduct.AvailablePrograms.FirstOrDefault(ps => ps.IsActive && ps.Program == program);
				if (slot != null)
				{
					return slot;
				}
				else
				{
					slot = LeftProduct.VirtualPrograms.FirstOrDefault(ps => ps.IsActive && ps.Program == program);
					if (slot != null)
					{
						return slot;
					}
				}
			}
			if (_Session.RightProductActivated)
			{
				slot = RightProduct.AvailablePrograms.FirstOrDefault(ps => ps.IsActive && ps.Program == program);
				if (slot != null)
				{
					return slot;
				}
				else
				{
					slot = RightProduct.VirtualPrograms.FirstOrDefault(ps => ps.IsActive && ps.Program == program);
				}
			}
			return slot;
		}

		private Boolean IsBassFeatureEnabled(Environment owner)
		{
			// A null owner, or one without the feature, gives false.
			return (owner != null && owner.Features.ContainsKey("NaturalDirectionality") && owner.Features["NaturalDirectionality"].Enabled);
		}

		private void OnProgramChanged(Object sender, EventArgs<Program, Program> e)
		{
			// Program changes are ignored while program handling is suspended, during an initial
			// fit, or while reading from a device.
			if (_Session.IsProgramHandlingSuspended)
			{
				return;
			}

            if (_Session.ActiveProductLeft != null)
            {
                if (_Session.ActiveProductLeft.IsInitialFitInProgress || _Session.IsReadingFromDevice)
                {
                    return;
                }
            }

            if (_Session.ActiveProductRight != null)
            {
                if (_Session.ActiveProductRight.IsInitialFitInProgress || _Session.IsReadingFromDevice)
                {
                    return;
                }
            }

            if (e.OldValue != null && e.OldValue.Environment != null)
			{
				// The listener is removed from the old program's feature. EvaluateBassAvailability
				// below reattaches handlers for every current slot.
				e.OldValue.Environment.Features.Values.Where(f => f.ID == "NaturalDirectionality").ToList().ForEach(f => { f.PropertyChanged -= OnFeaturePropertyChanged; });
			}
			EvaluateBassAvailability();
		}

		private void OnEnvironmentChanged(Object sender, EventArgs<Environment, Environment> e)
		{
			// During a device read, processing continues only when one side is simulation-active
			// and the other connected with a successful read, in either arrangement. Loading,
			// swapping, test mode, paste and suspension always stop it.
			if (!_Session.IsBinaural || (_Session.IsReadingFromDevice && (_Session.RightInstrumentStatus != InstrumentStatus.SimulationActive || _Session.LeftInstrumentStatus != InstrumentStatus.ConnectedReadSuccess)
				&& (_Session.RightInstrumentStatus != InstrumentStatus.ConnectedReadSuccess || _Session.LeftInstrumentStatus != InstrumentStatus.SimulationActive)) ||
				_Session.IsLoadingFromHost || _Session.IsDAISwappingInProgress || _Session.IsInTestMode || _Session.IsPasteInProgress || _Session.IsProgramHandlingSuspended)
			{
				return;
			}

            if (_Session.ActiveProductLeft != null && _Session.ActiveProductLeft.IsInitialFitInProgress)
            {
                return;
            }

            if (_Session.ActiveProductRight != null && _Session.ActiveProductRight.IsInitialFitInProgress)
            {
                return;
            }

            // The sender is the Program whose environment changed. FindOtherSlot returns null for
            // anything else.
            Program tempOld = sender as Program;

			ProgramSlot otherSlot = FindOtherSlot(tempOld);
			if (otherSlot != null)
			{
				ProgramSlot ownerSlot = FindSlotOwner(tempOld);
				//Check environments availability
				EvaluateBassAvailability(ownerSlot);
				// Entering an environment with the feature from one without it: a binaural value
				// pulls the partner into this same Environment object if the partner lacks the
				// feature. Otherwise both sides return to their recommended values.
				if (e.Value != null && e.Value.Features.ContainsKey("NaturalDirectionality"))
				{
					if ((e.OldValue != null && !e.OldValue.Features.ContainsKey("NaturalDirectionality")) || (e.OldValue == null))
					{
						Feature f = e.Value.Features["NaturalDirectionality"];
						if (IsFeatureBassValue(f))
						{
							if (otherSlot.CurrentEnvironment == null || !otherSlot.CurrentEnvironment.Features.ContainsKey("NaturalDirectionality"))
							{
								otherSlot.CurrentEnvironment = e.Value;
							}
						}
						else if (e.Value.Features.ContainsKey("NaturalDirectionality"))
						{
							if (otherSlot.CurrentEnvironment != null &&
								otherSlot.CurrentEnvironment.Features.ContainsKey("NaturalDirectionality"))
							{
								Feature otherf = otherSlot.CurrentEnvironment.Features["NaturalDirectionality"];
								if (f.RecommendedFeatureValue != null)
								{
									f.Value = f.RecommendedFeatureValue;
								}
								if (otherf.RecommendedFeatureValue != null)
								{
									otherf.Value = otherf.RecommendedFeatureValue;
								}
							}
						}
					}
				}
				else if (e.OldValue != null && e.OldValue.Features.ContainsKey("NaturalDirectionality"))
				{
					if (e.Value != null && !e.Value.Features.ContainsKey("NaturalDirectionality"))
					{
						Feature f = e.OldValue.Features["NaturalDirectionality"];
						if (IsFeatureBassValue(f))
						{
							if (otherSlot.CurrentEnvironment != null &&
								otherSlot.CurrentEnvironment.Features.ContainsKey("NaturalDirectionality"))
							{
								SetFeatureToNonBassValue(otherSlot.CurrentEnvironment);
							}
						}
					}
				}
			}
		}

		private void OnFeaturePropertyChanged(Object sender, PropertyChangedEventArgs e)
		{
			if (!_Session.IsBinaural || (_Session.IsReadingFromDevice && (_Session.RightInstrumentStatus != InstrumentStatus.SimulationActive || _Session.LeftInstrumentStatus != InstrumentStatus.ConnectedReadSuccess)
				&& (_Session.RightInstrumentStatus != InstrumentStatus.ConnectedReadSuccess || _Session.LeftInstrumentStatus != InstrumentStatus.SimulationActive)) ||
				_Session.IsLoadingFromHost || _Session.IsDAISwappingInProgress || _Session.IsInTestMode || _Session.IsProgramHandlingSuspended)
			{
				return;
			}

            if (_Session.ActiveProductLeft != null && _Session.ActiveProductLeft.IsInitialFitInProgress)
            {
                return;
            }

            if (_Session.ActiveProductRight != null && _Session.ActiveProductRight.IsInitialFitInProgress)
            {
                return;
            }

            Feature feature = sender as Feature;
            // Changes made while a temporary product is being created are not copied across sides.
            if ((feature.FrameWorkController != null) && (feature.FrameWorkController.IsTempProductCreationInProgress)) return;

			if (feature == null || feature.ID != "NaturalDirectionality")
			{
				return;
			}
			// During paste, binaural values are not copied. The pasted data is left to set both
			// sides.
			if (_Session.IsPasteInProgress && feature.ID == "NaturalDirectionality" && IsFeatureValueBinaural(feature))
			{
				return;
			}
			// Only Value changes are copied. The guard stops the write to the passive side, which
			// raises this event again, from bouncing back.
			if (e.PropertyName == "Value" && !_Synchronizing)
			{
				if (feature.Value == null)
				{
					return;
				}
				_Synchronizing = true;

                ProgramSlot owner;
                Environment ownerEnv;
                ActiveProduct Prod = null;
                ActiveProduct PassiveProduct = null;

                // The owner is searched on the left first. If the left has none, the right search
                // result is used, and it may also be null.
                FindOwner(LeftProduct, feature, out owner, out ownerEnv);
                if (owner != null)
                {
                    Prod = LeftProduct;
                    PassiveProduct = RightProduct;
                }
                else
                {
                    FindOwner(RightProduct, feature, out owner, out ownerEnv);
                    Prod = RightProduct;
                    PassiveProduct = LeftProduct;
                }
                if (owner != null)
                {
                        // The available-list index is used first, then the virtual one. A −1 from
                        // either is rejected by UpdatePassiveSlot.
                        int pos = Prod.AvailablePrograms.IndexOf(owner);
                        if (pos != -1)
                        {
                            UpdatePassiveSlot(pos, ownerEnv, feature, PassiveProduct.AvailablePrograms);
                        }
                        else
                        {
                            pos = Prod.VirtualPrograms.IndexOf(owner);
                            UpdatePassiveSlot(pos, ownerEnv, feature, PassiveProduct.VirtualPrograms);
                        }
                    }
                    // Cleared after the copy, so the next user change is processed.
                    _Synchronizing = false;
                }            
		}

		private Boolean IsFeatureValueBinaural(Feature feature)
		{
			Boolean retVal = false;
			if ((feature != null) && (feature.Value != null))
			{
				FeatureValue fv = feature.Value as FeatureValue;
				// A non-FeatureValue value counts as not binaural.
				retVal = ((fv != null) && (fv.NeedsBinaural));
			}
			return retVal;
		}

		public Boolean IsFeatureBassValue(IFeature feature)
		{
			// True only for a NaturalDirectionality feature whose current value is a FeatureValue
			// needing binaural operation. Any other feature ID gives false.
			if (feature == null || feature.ID != "NaturalDirectionality" || feature.Value == null)
			{
				return false;
			}
			FeatureValue value = feature.Value as FeatureValue;
			return (value != null && value.NeedsBinaural);
		}
        }
}
