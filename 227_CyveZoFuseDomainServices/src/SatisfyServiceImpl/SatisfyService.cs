using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainServices.Assembly;
using CyveZo.Fuse.DomainSupport;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse.DomainServices.SatisfyServiceImpl
{
	/// <summary>
	/// Per-ear service for the Satisfy feature; IsSynchEnabled, SatisfyDurationPeriod,
	/// SatisfyPerDay and IsPreserveFineTuning are inputs read by EnableSatisfy and must be set
	/// before it is called.
	/// </summary>
	public class SatisfyService : ISatisfyService
	{
		private readonly ArgumentValidator _Validator = new ArgumentValidator();

		private readonly ISession _Session;
		private readonly IFeatureService _FeatureService;
		private readonly BooleanFeatureRetriever _BoolRetriever;

		private const SatisfyDurationDays _DefaultDurationPeriod = SatisfyDurationDays.FourWeeks;
		private const SatisfyPerDayHours _DefaultPerDay = SatisfyPerDayHours.EightHours;

		public bool IsSynchEnabled { get; set; }
		public int SatisfyProgress { get; set; }
		public short SatisfyDurationPeriod { get; set; }
		public short SatisfyPerDay { get; set; }
		public bool IsPreserveFineTuning { get; set; }
		public SatisfyDurationDays DefaultDurationPeriod => _DefaultDurationPeriod;
		public SatisfyPerDayHours DefaultPerDayHours => _DefaultPerDay;



		public SatisfyService(ISession session)
		{
			_Validator.VerifyNonNull(session);

			_Session = session;
			var factory = new ServiceFactoryBasicImpl(_Session, null);
			_FeatureService = factory.GetFeatureService();
			_BoolRetriever = new BooleanFeatureRetriever(_FeatureService);
			// Initialized from the binaural feature value so a later EnableSatisfy writes back the
			// current setting unless the caller changes it.
			IsSynchEnabled = _BoolRetriever.GetFeatureValue("Satisfy.SyncEnabled",EarSide.BOTH_EARS);
		}

		/// <summary>
		/// Enable Satisfy feature with the selected sync mode
		/// </summary>
		/// <param name="side">EarSide where want Enable Satisfy feature</param>
		public void EnableSatisfy(EarSide side)
		{
			// Binaural is split into Right then Left; if Right throws, Left is never enabled.
			if (side == EarSide.BOTH_EARS)
			{
				EnableSatisfy(EarSide.RIGHT_EAR);
				EnableSatisfy(EarSide.LEFT_EAR);
				return;
			}
			if (EarSide.NO_EARS == side)
			{
				return;
			}

			IActiveProduct ap = _Session.GetActiveProduct(side);

			_Validator.VerifyNonNull(ap);

			// Unlike DisableSatisfy, a missing or unsupported product here is an error rather than
			// a silent no-op.
			if (!ap.IsSatisfyAvailable)
			{
				throw new ArgumentException("Satisfy not available to enable it on " + side.ToString());
			}

			if (ap.FrameWorkController != null)
			{
				ap.FrameWorkController.SetInstrumentFeature(side, "Satisfy.Progress", 0);
			}
			_BoolRetriever.SetFeatureValue("Satisfy.SyncEnabled", IsSynchEnabled, side);
			// Duration stored is hours per day times days, e.g. 8 * 28 = 224; both are short, so
			// the product is computed as int.
			_FeatureService.SetFeatureValue("Satisfy.Duration", side, (SatisfyPerDay * SatisfyDurationPeriod));
			SetSatisfyDurationPeriod(side, SatisfyDurationPeriod);
			SetSatisfyPerDayHours(side, SatisfyPerDay);
			// Settings above are rewritten on every call, but gains are only captured and changed
			// when moving from disabled to enabled, so repeated calls keep the original start
			// gains.
			if (!ap.IsSatisfyEnabled)
			{
				ResetSatisfyProgress(ap);
				// Start gains and fine-tuning deltas must be taken before the flag flips and the
				// recalculation, because recalculation replaces the current gains.
				Dictionary<int, CurveCollection> deltas = SetStartGains(ap, IsPreserveFineTuning);
				ap.IsSatisfyEnabled = true;
				_Session.ReCalculate(side, true);
				// Deltas are re-added after ReCalculate so the fitter's adjustments sit on top of
				// the new Satisfy gains.
				ApplyPreserveFineTuning(ap, deltas);
				if (ap.CurrentProgram != null)
				{
					ap.CurrentProgram.ForceToReCalculateGains();
				}
			}
		}


		/// <summary>
		/// Adds each program's saved delta curve back onto its current gains; programs without an
		/// entry are left unchanged.
		/// </summary>
		private void ApplyPreserveFineTuning(IActiveProduct ap, Dictionary<int, CurveCollection> deltas)
		{
			_Validator.VerifyNonNull(ap);
			// No deltas means no fine tuning to restore, so the device is not put on hold.
			if (deltas.Any())
			{
				try
				{
					// Hold and release bracket all program updates; release runs in finally so a
					// failing curve addition cannot leave the device held.
					ap.FrameWorkController.SynchronizeHold(ap.EarSide);
					foreach (var p in ap.AllPrograms)
					{
						if (deltas.TryGetValue(p.ProgramIndex, out CurveCollection delta))
						{
							// Gains are cloned, modified and reassigned rather than edited in
							// place so the setter sees a new collection.
							var cc = p.Gains.Clone() as CurveCollection;
							foreach (var c in cc)
							{
								c.Add(delta.GetCurveByInputLevel(c.SoundInputLevel));
							}
							p.Gains = cc;
						}
					}
				}
				finally
				{
					ap.FrameWorkController.SynchronizeRelease(ap.EarSide);
				}
			}
		}

		/// <summary>
		/// Disable Satisfy feature
		/// </summary>
		/// <param name="side">EarSide where want Disable Satisfy feature</param>
		/// <param name="eCurves">SatisfyCurves for Disable Satisfy</param>
		public void DisableSatisfy(EarSide side, SatisfyCurves eCurves = SatisfyCurves.EndNone)
		{
			if (side == EarSide.BOTH_EARS)
			{
				DisableSatisfy(EarSide.RIGHT_EAR, eCurves);
				DisableSatisfy(EarSide.LEFT_EAR, eCurves);
				return;
			}
			if (EarSide.NO_EARS == side)
			{
				return;
			}

			IActiveProduct ap = _Session.GetActiveProduct(side);
			if (ap == null)
			{
				return;
			}
			if (!ap.IsSatisfyAvailable)
			{
				throw new ArgumentException("Satisfy not available to disable it on " + side.ToString());
			}

			if (ap.IsSatisfyEnabled)
			{
				// PreviousCurve forces a recalculation first so SatisfyCurrentGains reflects the
				// present state before ResetGains reads it.
				if (eCurves == SatisfyCurves.Current)
				{
					foreach (Program p in ap.AllPrograms)
					{
						p.ForceToReCalculateGains();
					}
				}

				ap.IsSatisfyEnabled = false;
				ResetGains(ap, eCurves);
			}
			// Settings return to defaults whether or not Satisfy was enabled, so a disable call
			// always leaves a clean configuration.
			SetSatisfyDurationPeriod(side, (short)DefaultDurationPeriod);
			SetSatisfyPerDayHours(side, (short)DefaultPerDayHours);
			_BoolRetriever.SetFeatureValue("Satisfy.SyncEnabled", false, side);
			
			ResetSatisfyProgress(ap);
			// Duration is restored from the feature's default, not from the default period
			// constants used above.
			var duration = _FeatureService.GetDefaultFeatureValue<int>("Satisfy.Duration", side);
			_FeatureService.SetFeatureValue("Satisfy.Duration", side, duration);
		}

		/// <summary>
		/// Reset Satisfy Progress to zero
		/// </summary>
		/// <param name="ap">Active Product as User choose Left,Right,Binaural</param>
		private void ResetSatisfyProgress(IActiveProduct ap)
		{
			_Validator.VerifyNonNull(ap);
			_Validator.VerifySingleEarSide(ap.EarSide);
			try
			{
				_Session.IsUILinkSuspended = true;
				_FeatureService.SetFeatureValue("Satisfy.Progress", ap.EarSide, 0);
				if (ap.CurrentProgram != null)
				{
					// Progress is only committed to the device when a current program exists.
					ap.FrameWorkController.CommitSatisfyProgress(ap.EarSide);
				}
			}
			finally
			{
				_Session.IsUILinkSuspended = false;
			}
		}

		/// <summary>
		/// Reset gains using SatisfyCurves as User choose Initial Curve , Current Curve, or Fine Tuned Curve
		/// </summary>
		/// <param name="ap">Active Product as User choose Left,Right,Binaural</param>
		/// <param name="eCurves"></param>
		private void ResetGains(IActiveProduct ap, SatisfyCurves eCurves)
		{
			_Validator.VerifyNonNull(ap);
			foreach (Program p in ap.AllPrograms)
			{
				if (eCurves == SatisfyCurves.Start)
				{
					p.Gains = p.SatisfyInitialStartGains;
				}
				else if (eCurves == SatisfyCurves.Current)
				{
					p.Gains = p.SatisfyCurrentGains;
				}
				else if (eCurves == SatisfyCurves.EndNone)
				{
					// FineTuningCurve keeps the present gains; reassigning them still runs the
					// Gains setter.
					p.Gains = p.Gains;
				}
				p.SetupInitialGain();
			}
		}

		/// <summary>
		/// Check as User choose Satisfy is Available or not in EarSide(Left,Right or Binaural)
		/// </summary>
		/// <param name="side">User choose EarSide(Left,Right or Binaural)</param>
		/// <returns>True or False.</returns>
		public bool IsSatisfyAvailable(EarSide side)
		{
			if (side == EarSide.NO_EARS)
			{
				return false;
			}
			if (side == EarSide.BOTH_EARS)
			{
				// Binaural counts as available if either ear supports it.
				return (IsSatisfyAvailable(EarSide.LEFT_EAR) || IsSatisfyAvailable(EarSide.RIGHT_EAR));
			}
			IActiveProduct ap = _Session.GetActiveProduct(side);
			if (ap == null)
			{
				return false;
			}
			return ap.IsSatisfyAvailable;
		}

		/// <summary>
		/// If Satisfy is available , Then Check Satisfy is Enabled or not.
		/// </summary>
		/// <param name="side">User choose EarSide(Left,Right or Binaural)</param>
		/// <returns>True or False</returns>
		public bool IsSatisfyEnabled(EarSide side)
		{
			if (side == EarSide.NO_EARS)
			{
				return false;
			}
			if (side == EarSide.BOTH_EARS)
			{
				// Binaural counts as enabled if either ear has it on.
				return (IsSatisfyEnabled(EarSide.LEFT_EAR) || IsSatisfyEnabled(EarSide.RIGHT_EAR));
			}
			IActiveProduct ap = _Session.GetActiveProduct(side);
			if (ap == null)
			{
				return false;
			}
			return ap.IsSatisfyEnabled;
		}

		/// <summary>
		/// Get the duration (Total number of Days)
		/// </summary>
		/// <param name="side">User choose EarSide(Left,Right or Binaural)</param>
		/// <returns></returns>
		public int GetSatisfyDuration(EarSide side)
		{
			return _FeatureService.GetFeatureValue<int>("Satisfy.Duration", side);
		}

		/// <summary>
		/// Get the progress till now on current satisfy session
		/// </summary>
		/// <param name="side">User choose EarSide(Left,Right or Binaural)</param>
		/// <returns></returns>
		public int GetSatisfyProgress(EarSide side)
		{
			return _FeatureService.GetFeatureValue<int>("Satisfy.Progress", side);
		}

		/// <summary>
		/// Get the sync status
		/// </summary>
		/// <param name="side">User choose EarSide(Left,Right or Binaural)</param>
		/// <returns></returns>
		public bool GetSatisfySynch(EarSide side)
		{
			return _FeatureService.GetFeatureValue<bool>("Satisfy.SyncEnabled", side);
		}

		/// <summary>	
		/// Read the remaining duration (days) from instrument
		/// </summary>
		/// <param name="side">User choose EarSide(Left,Right or Binaural)</param>
		/// <returns>Remaining Duration.</returns>
		public int GetSatisfyRemainingDuration(EarSide side)
		{
			int remDuration = _FeatureService.GetFeatureValue<int>("Satisfy.RemainingDuration", side);
			// When the product exists and no device is being read, the stored value is replaced by
			// an estimate from duration and progress; Binaural and None always return the stored
			// value.
			if (GetActiveProduct(side) != null && !_Session.IsReadingFromDevice)
			{
				remDuration = GetRemainingDurationDuringSimulation(side);
			}
			return remDuration;
		}

		/// <summary>
		/// Get Number of Days Duration Satisfy
		/// </summary>
		/// <param name="side">User choose EarSide(Left,Right or Binaural)</param>
		/// <returns>Duration.</returns>
		public short GetSatisfyDurationPeriod(EarSide side)
		{
			IActiveProduct ap = _Session.GetActiveProduct(side);
			if (ap == null)
			{
				return (short)DefaultDurationPeriod;
			}
			return ap.SatisfyDurationPeriod;
		}

		/// <summary>
		/// Get the number of hours per day
		/// </summary>
		/// <param name="side">User choose EarSide(Left,Right or Binaural)</param>
		/// <returns>Per day hours.</returns>
		public short GetSatisfyPerDayHours(EarSide side)
		{
			IActiveProduct ap = _Session.GetActiveProduct(side);
			if (ap == null)
			{
				return (short)DefaultPerDayHours;
			}
			return ap.SatisfyPerDay;
		}

		/// <summary>
		/// Set the duration period
		/// </summary>
		/// <param name="side">User Choose EarSide(Left,Right or Binaural)</param>
		/// <param name="value">Duration Number.</param>
		private void SetSatisfyDurationPeriod(EarSide side, short value)
		{
			IActiveProduct ap = _Session.GetActiveProduct(side);
			if (ap != null)
			{
				ap.SatisfyDurationPeriod = value;
			}
		}

		/// <summary>
		/// Set the number of hours per day
		/// </summary>
		/// <param name="side">User Choose EarSide(Left,Right or Binaural)</param>
		/// <param name="value">number of hours per day.</param>
		private void SetSatisfyPerDayHours(EarSide side, short value)
		{
			IActiveProduct ap = _Session.GetActiveProduct(side);
			if (ap != null)
			{
				ap.SatisfyPerDay = value;
			}
		}
		/// <summary>
		/// Records the current gains as Satisfy start and initial start gains for every program,
		/// and returns per-program differences between current and initial gains when preserving
		/// fine tuning.
		/// </summary>
		private Dictionary<int, CurveCollection> SetStartGains(IActiveProduct ap, bool preserveFineTuning)
		{
			var deltas = new Dictionary<int, CurveCollection>();
			if (ap == null)
			{
				return deltas;
			}
			if (!ap.IsSatisfyAvailable)
			{
				return deltas;
			}

			foreach (Program p in ap.AllPrograms)
			{
				// This clamped copy is immediately overwritten by the next assignment, so only the
				// current gains end up as start gains.
				if (p.SatisfyStartGains.Any())
				{
					var cc = p.SatisfyStartGains.Clone() as CurveCollection;
					foreach (var c in cc)
					{
						c.ApplyMaxLimit((ap as ActiveProduct).MSGClampingCurve);
						c.ApplyMinLimit(0);
					}
					p.SatisfyStartGains = cc;
				}
				p.SatisfyStartGains = p.Gains;
				p.SatisfyInitialStartGains = p.SatisfyStartGains;

				if (preserveFineTuning)
				{
					// Programs whose gains still equal their initial gains get no delta entry.
					if (!p.InitialGains.Equals(p.Gains))
					{
						var ft = p.Gains.Clone() as CurveCollection;
						var sat = p.InitialGains.Clone() as CurveCollection;
						foreach (var c in ft)
						{
							var s = sat.GetCurveByInputLevel(c.SoundInputLevel);
							// Curves with no matching input level in the initial gains are kept
							// whole in the delta.
							if (s != null)
							{
								c.Subtract(s);
							}
						}
						deltas.Add(p.ProgramIndex, ft.Clone() as CurveCollection);
					}
				}
			}
			return deltas;
		}
		private int GetRemainingDurationDuringSimulation(EarSide side)
		{
			var assessedDays = GetSatisfyDuration(side);
			var completeness = GetSatisfyProgress(side);
			// Integer arithmetic truncates; e.g. 224 duration at 30 percent progress gives 224 *
			// 70 / 100 = 156.
			return (assessedDays * (100 - completeness)) / 100;
		}
		/// <summary>
		/// Get Active product
		/// </summary>
		/// <param name="side">User Choose EarSide </param>
		/// <returns>Left/Right side Active Product.</returns>
		private IActiveProduct GetActiveProduct(EarSide side)
		{
			// Only a single ear maps to one product; None and Binaural yield null.
			if (EarSide.NO_EARS == side || EarSide.BOTH_EARS == side)
			{
				return null;
			}
			return side == EarSide.LEFT_EAR ? _Session.ActiveProductLeft : _Session.ActiveProductRight;
		}
	}
}
