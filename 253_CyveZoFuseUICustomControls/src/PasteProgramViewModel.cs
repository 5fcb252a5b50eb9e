/*
 * Runs a paste dialog that copies a program from a source coupler into a target coupler for the
 * right ear, the left ear or both. The constructor registers design-time or run-time strings.
 * Initialize then works out which of the three paste commands are enabled, from the target's
 * per-side environment checks, a both-only rule and a rule about DAI programs just before the
 * target. A paste command first asks for confirmation where needed, then locks every command and
 * starts a 100 ms DispatcherTimer. Its ticks advance the progress bar, copy at 40, refresh at 80
 * and close the window at 120. The session's IsPasteInProgress flag is true only while that timer
 * runs.
 */
namespace CyveZo.Fuse.UI.CustomControls
{
	using System;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Threading;

	using CyveZo.Fuse.Common;
	using CyveZo.Fuse.Common.Validation;
	using CyveZo.Fuse.Domain.Interfaces;
	using CyveZo.Fuse.Domain;
	using CyveZo.Fuse.Library.StringService;
	using CyveZo.Fuse.UI.Support;
	using CyveZo.Fuse.Support;
	using CyveZo.Fuse.DeviceManager.UI.ViewModels;

	/// <summary>
	/// Holds the two couplers and the controller for the dialog's lifetime. The progress and name
	/// values are dependency properties, so the view's bindings see each change.
	/// </summary>
	public class PasteProgramViewModel : BaseViewModel
	{
		#region Fields

		/// <summary>
		/// Environment suffixes handed to CopyProgram at the paste tick; they stay empty unless set
		/// through LeftEnvSuffix or RightEnvSuffix before a paste command runs.
		/// </summary>
		private string _LeftEnvSuffix = string.Empty;
		private string _RightEnvSuffix = string.Empty;

		private readonly ArgumentValidator _Validator = new ArgumentValidator();

		private ProgramCouplerController _ProgramCouplerController;

		private ProgramCoupler _SourceProgramCoupler;

		private ProgramCoupler _TargetProgramCoupler;

		private ISession _Session;

		/// <summary>
		/// Created anew by each DoPaste call and stopped at completion or on an exception.
		/// </summary>
		private DispatcherTimer _Timer;

		/// <summary>
		/// Next progress value the timer will show; DoPaste starts it at 10 and each tick adds 10.
		/// </summary>
		private double _CurrentProgress;

		/// <summary>
		/// The progress panel starts hidden; DoPaste makes it visible.
		/// </summary>
		public static readonly DependencyProperty ProgressVisibilityProperty = DependencyProperty.Register("ProgressVisibility", typeof(Visibility), typeof(PasteProgramViewModel), new PropertyMetadata(Visibility.Hidden));

		public static readonly DependencyProperty ProgressValueProperty = DependencyProperty.Register("ProgressValue", typeof(double), typeof(PasteProgramViewModel), new PropertyMetadata(0.0));

		public static readonly DependencyProperty ProgressTextProperty = DependencyProperty.Register("ProgressText", typeof(string), typeof(PasteProgramViewModel), new PropertyMetadata(string.Empty));

		public static readonly DependencyProperty PasteSourceNameProperty = DependencyProperty.Register("PasteSourceName", typeof(string), typeof(PasteProgramViewModel), new PropertyMetadata(string.Empty));

		public static readonly DependencyProperty PasteTargetNameProperty = DependencyProperty.Register("PasteTargetName", typeof(string), typeof(PasteProgramViewModel), new PropertyMetadata(string.Empty));

		#endregion Fields

		#region Constructor

		public PasteProgramViewModel(ISession session, IStringServiceManager strManager, ProgramCouplerController pcController,
			ProgramCoupler srcPgmCoupler, ProgramCoupler tgtPgmCoupler, DelegateCommand closeCommand) : base(strManager, closeCommand)
		{
			_Validator.VerifyParamsNonNull(session, pcController, srcPgmCoupler, tgtPgmCoupler, strManager);

			_Session = session;
			this.StringService = strManager;
			_ProgramCouplerController = pcController;
			_SourceProgramCoupler = srcPgmCoupler;
			_TargetProgramCoupler = tgtPgmCoupler;

			// Initialize the ViewModel
			if (this.IsInDesignMode)
				InitializeDesignFields();
			else
				InitializeRunTimeFields();

			// Initialize the Commands
			this.Initialize();
		}

		#endregion Constructor

		#region Properties

		public string LeftEnvSuffix
		{
			get => _LeftEnvSuffix;
			set => _LeftEnvSuffix = value;
		}

		public string RightEnvSuffix
		{
			get => _RightEnvSuffix;
			set => _RightEnvSuffix = value;
		}

		/// <summary>
		/// Set by DoPaste to the chosen side and read by the timer when the copy runs.
		/// </summary>
		public EarSide SideToCopy { get; set; }

		public Visibility ProgressVisibility
		{
			get { return (Visibility)GetValue(ProgressVisibilityProperty); }
			set { SetValue(ProgressVisibilityProperty, value); }
		}

		public double ProgressValue
		{
			get { return (double)GetValue(ProgressValueProperty); }
			set { SetValue(ProgressValueProperty, value); }
		}

		public string ProgressText
		{
			get { return (string)GetValue(ProgressTextProperty); }
			set { SetValue(ProgressTextProperty, value); }
		}

		public string PasteSourceName
		{
			get { return (string)GetValue(PasteSourceNameProperty); }
			set { SetValue(PasteSourceNameProperty, value); }
		}

		public string PasteTargetName
		{
			get { return (string)GetValue(PasteTargetNameProperty); }
			set { SetValue(PasteTargetNameProperty, value); }
		}

		public DelegateCommand PasteRightOnlyCommand { get; private set; }

		public DelegateCommand PasteLeftOnlyCommand { get; private set; }

		public DelegateCommand PasteBothCommand { get; private set; }

		public DelegateCommand CloseDialogCommand { get; private set; }

		/// <summary>
		/// Enable flags read by the command predicates; set in Initialize and all cleared by
		/// DoPaste once a paste starts.
		/// </summary>
		private bool CanRightOnly { get; set; }

		private bool CanBothEars { get; set; }

		private bool CanLeftOnly { get; set; }

		/// <summary>
		/// Starts true; DoPaste clears it and only an exception during a tick sets it back, so the
		/// dialog cannot be cancelled while the copy runs.
		/// </summary>
		public bool CanCancel { get; private set; } = true;

		#endregion Properties

		#region CommandNames

		public static class CommandNames
		{
			public static string RightOnly = "RightOnly";
			public static string BothEars = "BothEars";
			public static string LeftOnly = "LeftOnly";
			public static string Cancel = "Cancel";
		}

		#endregion CommandNames

		#region StringIDs & CommandNames

		/// <summary>
		/// String keys registered by InitializeRunTimeFields for the dialog's labels.
		/// </summary>
		internal static class RunTimeStringIDs
		{
			public const string Cancel = "2190";
			public const string BothEars = "2904";
			public const string RightOnly = "2905";
			public const string LeftOnly = "2906";
			public const string WindowCaption = "6674";
			public const string PasteSource = "6676";
			public const string PasteTarget = "6677";
			public const string PasteComplete = "6678";
		}

		public static class LocalStringIDs
		{
			public const string OtherEnvironmentChange = "5274";
			public const string EnvironmentChangeCaption = "5275";
			public const string RightSide = "2328";
			public const string LeftSide = "2329";
			public const string FromEnvironmentMessageSide = "5232";
			public const string Pasting = "6675";
		}

		/// <summary>
		/// Design-time counterparts pairing each key with fixed English text under id -1,
		/// registered only when IsInDesignMode.
		/// </summary>
		internal static class DesignTimeStringIDs
		{
			public static readonly Tuple<string, ObjectName> Cancel = new Tuple<string, ObjectName>("Cancel", new ObjectName(-1, "Cancel"));
			public static readonly Tuple<string, ObjectName> BothEars = new Tuple<string, ObjectName>("BothEars", new ObjectName(-1, "Both Ears"));
			public static readonly Tuple<string, ObjectName> RightOnly = new Tuple<string, ObjectName>("RightOnly", new ObjectName(-1, "RightOnly"));
			public static readonly Tuple<string, ObjectName> LeftOnly = new Tuple<string, ObjectName>("LeftOnly", new ObjectName(-1, "LeftOnly"));
			public static readonly Tuple<string, ObjectName> WindowCaption = new Tuple<string, ObjectName>("WindowCaption", new ObjectName(-1, "Paste"));
			public static readonly Tuple<string, ObjectName> PasteSource = new Tuple<string, ObjectName>("PasteSource", new ObjectName(-1, "Program to copy:"));
			public static readonly Tuple<string, ObjectName> PasteTarget = new Tuple<string, ObjectName>("PasteTarget", new ObjectName(-1, "Destination :"));
			public static readonly Tuple<string, ObjectName> PasteComplete = new Tuple<string, ObjectName>("PasteComplete", new ObjectName(-1, "Paste Complete"));
		}

		#endregion StringIDs & CommandNames

		#region Methods

		#region Init

		private void Initialize()
		{
			// Local strings are added on top of whichever set the constructor registered, so both
			// modes have them.
			this.AddStrings(typeof(LocalStringIDs));

			// Initialize flags
			this.CanRightOnly = _TargetProgramCoupler.CanSetRightToCurrentEnvironment(_SourceProgramCoupler.RightSlot);
			// Each side is allowed only if the target can take the source's slot for that side in
			// its current environment; both ears needs both sides.
			this.CanLeftOnly = _TargetProgramCoupler.CanSetLeftToCurrentEnvironment(_SourceProgramCoupler.LeftSlot);
			this.CanBothEars = (this.CanLeftOnly && this.CanRightOnly);

			// CanBothEars must be computed first because IsOnlyBothAllowed returns false straight
			// away when it is false. If only both is allowed, the single-side flags are cleared
			// and the DAI rule is skipped; otherwise the DAI rule may narrow the flags further.
			if (this.IsOnlyBothAllowed())
				this.CanLeftOnly = this.CanRightOnly = false;
			else
				this.PreventNonDaiAfterDai();

			// Initialize Commands
			this.PasteRightOnlyCommand = new DelegateCommand(o => DoPaste(EarSide.RIGHT_EAR), o => this.CanRightOnly);
			// The predicates read the flags when evaluated, so changes made later, in DoPaste or
			// the catch block, are what they report.
			this.PasteBothCommand = new DelegateCommand(o => DoPaste(EarSide.BOTH_EARS), o => this.CanBothEars);
			this.PasteLeftOnlyCommand = new DelegateCommand(o => DoPaste(EarSide.LEFT_EAR), o => this.CanLeftOnly);
			this.CloseDialogCommand = new DelegateCommand(o => this.PerformCancel(), o => this.CanCancel);

			// The source label is its location name plus the program name; the target label is the
			// location name alone, built with a colon separator.
			PasteSourceName = ProgramCouplerToLocationNameConverter.ConvertForReference(_SourceProgramCoupler, string.Empty).ToString() + _SourceProgramCoupler.Name;
			PasteTargetName = ProgramCouplerToLocationNameConverter.ConvertForReference(_TargetProgramCoupler, ":").ToString();

			// Leaves the session not pasting when the dialog opens.
			_Session.IsPasteInProgress = false;
		}

		#endregion Init

		#region String Init

		private void InitializeDesignFields()
		{
			AddStrings(typeof(DesignTimeStringIDs));
		}

		private void InitializeRunTimeFields()
		{
			AddStrings(typeof(RunTimeStringIDs));
		}

		#endregion String Init

		#region Pre-Command

		/// <summary>
		/// This method decides whether right, left or both should be allowed in this instance.
		/// This check is exclusive to a None DigitalAutomatic program within a DAI bank.
		/// </summary>
		private void PreventNonDaiAfterDai()
		{
			// Recall that DAIs cannot be copied into a middle bank.
			// and all Dais are ordered first
			bool hasRightSlot = _TargetProgramCoupler.RightSlot != null;
			bool hasLeftSlot = _TargetProgramCoupler.LeftSlot != null;
			// A side counts as having a DAI just before the target only if the target has that
			// slot and the slot reports a DAI at position Order - 1 in that ear's active product.
			bool hasDaiRight = hasRightSlot && _TargetProgramCoupler.RightSlot.IsPreviousProgramDAI(_Session.GetActiveProduct(EarSide.RIGHT_EAR), _TargetProgramCoupler.Order - 1);
			bool hasDaiLeft = hasLeftSlot && _TargetProgramCoupler.LeftSlot.IsPreviousProgramDAI(_Session.GetActiveProduct(EarSide.LEFT_EAR), _TargetProgramCoupler.Order - 1);

			// Now this may need to be a None DAI is after a DAI condition, which presents a problem
			if ((hasDaiRight || hasDaiLeft) && (_SourceProgramCoupler.Order < _TargetProgramCoupler.Order && hasDaiLeft || hasDaiRight))
			{
				// Reached when hasDaiRight is true, or when hasDaiLeft is true and the source's
				// Order is below the target's, since && binds tighter than || in the condition.
				// Example: source Order 3, target Order 2, DAI only on the left gives false and no
				// flag changes.
				bool canSupportDaiRight = _ProgramCouplerController.CanSupportDAI(_SourceProgramCoupler, EarSide.RIGHT_EAR);
				bool canSupportDaiLeft = _ProgramCouplerController.CanSupportDAI(_SourceProgramCoupler, EarSide.LEFT_EAR);

				if (hasDaiRight && hasDaiLeft)
				{
					// With DAIs before the target on both sides, pasting is blocked only when the
					// source can support DAI on neither side.
					if (!canSupportDaiRight && !canSupportDaiLeft)
						CanLeftOnly = CanRightOnly = CanBothEars = false;
				}
				else if (hasDaiRight && !hasDaiLeft)
				{
					// A right-only DAI before the target disables right-only when the target also
					// has a left slot and the source can't support DAI on the right; the left
					// branch below mirrors this.
					if (hasLeftSlot && !canSupportDaiRight) CanRightOnly = false;
				}
				else if (!hasDaiRight && hasDaiLeft)
				{
					if (hasRightSlot && !canSupportDaiLeft) CanLeftOnly = false;
				}

				// Recomputed so both ears stays enabled only while both single sides are.
				CanBothEars = CanRightOnly && CanLeftOnly;
			}
		}

		private bool IsOnlyBothAllowed()
		{
			// Only narrows an already allowed both-ears paste; if both isn't allowed, the single
			// sides keep their own flags.
			if (!this.CanBothEars)
				return false;

			// For accessory targets the answer depends only on IsE2eAutoPhone, and the binaural
			// and wireless checks below are skipped.
			if (_TargetProgramCoupler.ProgramType == ProgramType.Accessory)
				return _TargetProgramCoupler.IsE2eAutoPhone;

			if (IsEitherCouplerInBinauralBassEnviroment())
				return true;

			if (_SourceProgramCoupler.IsWireless && _TargetProgramCoupler.IsWireless)
			{
				// A target slot that exists but has no current environment marks an environment
				// change; with both couplers wireless this forces both ears.
				bool envChangeRight = _TargetProgramCoupler.RightSlot != null && _TargetProgramCoupler.RightSlot.CurrentEnvironment == null;
				bool envChangeLeft = _TargetProgramCoupler.LeftSlot != null && _TargetProgramCoupler.LeftSlot.CurrentEnvironment == null;

				if (envChangeRight || envChangeLeft)
					return true;
			}

			return false;
		}

		private bool IsEitherCouplerInBinauralBassEnviroment()
		{
			// Monaural sessions never force both ears here. Only the right slots' environments are
			// examined, for source and target; a missing slot or environment counts as not
			// all-around binaural.
			if (!_Session.IsBinaural)
				return false;

			var sourceRightEnv = _SourceProgramCoupler.RightSlot == null ? null : _SourceProgramCoupler.RightSlot.CurrentEnvironment;
			var targetRightEnv = _TargetProgramCoupler.RightSlot == null ? null : _TargetProgramCoupler.RightSlot.CurrentEnvironment;

			bool sourceIsSpecialEnvironment = sourceRightEnv != null ? sourceRightEnv.IsAllAroundBinaural() : false;
			bool targetIsSpecialEnvironment = targetRightEnv != null ? targetRightEnv.IsAllAroundBinaural() : false;

			return sourceIsSpecialEnvironment || targetIsSpecialEnvironment;
		}

		#endregion Pre-Command

		// This method is not exclusive to a UI Button click as it is called from
		// UI source for Close Window (upper right hand corner) and through the DialogXaml Cancel Button
		private void PerformCancel()
		{
			// Reset before closing so a cancelled dialog never leaves the session marked as
			// pasting.
			_Session.IsPasteInProgress = false;
			base.CloseWindow(false);
		}

		#region Form Paste

		private bool ConfirmChangeToEnvironment(EarSide side)
		{
			// Throws for both or no ears, since the message names a single side.
			if (side == EarSide.BOTH_EARS || side == EarSide.NO_EARS)
				throw new InvalidEnumArgumentException("You must pass only right / left ear side");

			// sideName is the key of the side opposite the one being pasted: copying right names
			// the left side ("2329", LeftSide), otherwise the right side ("2328", RightSide). It
			// is substituted into the "5274" message, and the result is true only on OK.
			string sideName = "2328";
			if (side == EarSide.RIGHT_EAR)
				sideName = "2329";

			return (MessageBoxDialog.ShowGeneralMessage(
				string.Format(this.StringService.GetString("5274").ToString(), this.StringService.GetString(sideName)),
				this.StringService.GetString("5275"),
				MessageBoxButtonOptions.OKCancel,
				DialogImages.Warning) == MessageBoxButtonOptions.OK);
		}

		/// <summary>
		/// At the time of the Paste operation, it checks to see if the end user has the option to change
		/// the environment of the target environment (from Normal for instance) to retain the desired pasted program status (from directional).
		/// The only way they can vaguely retain this status is to change the program 
		/// </summary>
		private void DoPaste(EarSide sideToCopy)
		{
			// NO_EARS is ignored; the three paste commands pass only right, left or both.
			if (sideToCopy == EarSide.NO_EARS)
				return;

			// Declining the environment-change prompt returns before any state changes, so the
			// commands stay enabled.
			if (!ConfirmPaste(sideToCopy))
				return;

			SideToCopy = sideToCopy;

			// Display Paste form with labels and Progress bar
			ProgressVisibility = Visibility.Visible;
			this.ProgressText = this.StringService.GetString("6675").StringValue;
			// Progress starts at 10, so the first tick shows 10 rather than 0.
			ProgressValue = _CurrentProgress = 10.0;
			// Disabling every command, cancel included, keeps a second paste or a close from
			// starting while the timer runs.
			this.CanBothEars = this.CanLeftOnly = this.CanRightOnly = this.CanCancel = false;

			// Indicate a Paste is in Progress
			_Session.IsPasteInProgress = true;
			// Set up the timer object
			_Timer = new DispatcherTimer();
			// A new timer is created for each paste, and the handler is attached before Start so
			// the first tick is handled.
			_Timer.Tick += _Timer_Tick;
			// Display Progress
			_Timer.Interval = TimeSpan.FromMilliseconds(100.0);
			// Start the timer
			_Timer.Start();
		}

		private bool ConfirmPaste(EarSide sideToCopy)
		{
			// Both-ears pastes never prompt. A single-side paste prompts only when the other
			// target slot exists with no environment, both couplers are wireless, and the target
			// is not an accessory or is an E2e auto phone.
			if (sideToCopy == EarSide.LEFT_EAR || sideToCopy == EarSide.RIGHT_EAR)
			{
				IProgramSlot otherTargetSlot = this.GetOtherTargetSlot(sideToCopy);

				if (otherTargetSlot != null
					&& otherTargetSlot.CurrentEnvironment == null
					&& _SourceProgramCoupler.IsWireless
					&& _TargetProgramCoupler.IsWireless)
				{
					if (_TargetProgramCoupler.ProgramType != ProgramType.Accessory
						|| _TargetProgramCoupler.IsE2eAutoPhone)
					{
						if (!ConfirmChangeToEnvironment(sideToCopy))
							return false;
					}
				}
			}
			return true;
		}

		private IProgramSlot GetOtherTargetSlot(EarSide side)
		{
			if (side == EarSide.BOTH_EARS || side == EarSide.NO_EARS)
				throw new InvalidEnumArgumentException("You must pass only right / left ear side");

			// Returns the slot opposite the given side, which may be null when the target lacks
			// it.
			if (side == EarSide.LEFT_EAR)
				return _TargetProgramCoupler.RightSlot;
			else
				return _TargetProgramCoupler.LeftSlot;
		}

		/// <summary>
		/// Perform the Timer Tick.  Note that the actual Paste doesn't occur until a specific tick has been reached;
		/// Similarly, no other Paste action are performed after that particular point until the string is
		/// transformed (the paste is completed).
		/// It is also at the TICK point that it changes the display; updating the progress bar and 
		/// "Pasting..." string.
		/// </summary>
		private void _Timer_Tick(object sender, EventArgs e)
		{
			try
			{
				// The value shown this tick is read before the increment, so ticks show 10, 20, …
				// 100, and then 110 and 120 fall to the else branch. Multiples of 10.0 add exactly
				// in double, so the == tests below match.
				double currentProgressValue = _CurrentProgress;
				_CurrentProgress += 10.0;
				if (currentProgressValue <= 100.0)
				{
					ProgressValue = currentProgressValue;

					// Paste occurs at a progress of 40 (4 Ticks)
					if (currentProgressValue == 40.0)
					{
						// The copy and the DAI reorder run once, on the fourth tick, inside the
						// tick handler on the dispatcher thread.
						_ProgramCouplerController.CopyProgram(_TargetProgramCoupler, _SourceProgramCoupler, this.SideToCopy, this.RightEnvSuffix, this.LeftEnvSuffix);
						_ProgramCouplerController.ReorderDAISlots();
					}
					// Refresh Controller ~ Tick 80
					else if (currentProgressValue == 80.0)
					{
						_ProgramCouplerController.Refresh();

						// After the refresh, an accessory target with an activated side whose
						// product holds exactly two programs marks the source coupler as able to
						// auto-relate.
						if (_TargetProgramCoupler.ProgramType == ProgramType.Accessory
							&& (_Session.LeftProductActivated && _Session.ActiveProductLeft.AllPrograms.Count == 2 ||
							_Session.RightProductActivated && _Session.ActiveProductRight.AllPrograms.Count == 2))
						{
							_SourceProgramCoupler.CanAutoRelate = true;
						}
					}
					// Change text display, while freezing the visual progress bar ('background' of 6678, "Paste Complete")
					else if (currentProgressValue == 100.0)
					{
						// The bar stays at 100 while the completion text shows for two more ticks.
						this.ProgressText = this.StringService.GetString("6678").StringValue;
					}
				}
				else
				{
					// When complete, stop timer and close window to unfreeze UI
					if (currentProgressValue >= 120.0)
					{
						// Only at 120, the twelfth tick and about 1.2 s after start, is the timer
						// stopped and the window closed with true; the 110 tick does nothing.
						_Timer.Stop();
						_Session.IsPasteInProgress = false;
						base.CloseWindow(true);
					}
				}
			}
			catch (Exception ex)
			{
				// On failure the timer stops and the window stays open showing the exception
				// message. Cancel is re-enabled as the only way out, since the paste commands stay
				// disabled.
				CanCancel = true;

				ProgressText = ex.Message;
				_Timer.Stop();
				_Session.IsPasteInProgress = false;

				ExceptionHandler.HandleException(ex);
			}
		}

		#endregion Form Paste

		#endregion Methods
	}
}
