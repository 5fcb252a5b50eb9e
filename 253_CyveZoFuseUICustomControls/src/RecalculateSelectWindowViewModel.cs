/*
 * Backs a window where the user picks which ear side to recalculate. The recalculate command takes
 * the side as its parameter and checks it against the session's active products map before it can
 * run. Running it stores the chosen side in Side and passes true to CloseWindow, so the caller
 * reads Side once the window has closed.
 */
namespace CyveZo.Fuse.UI.CustomControls {
	using System;
	using System.Windows;
	using CyveZo.Fuse.Library.StringService;
	using CyveZo.Fuse.UI.Support;
	using CyveZo.Fuse.Common;
	using CyveZo.Fuse.Common.Validation;
	using CyveZo.Fuse.Domain.Interfaces;
	using CyveZo.Fuse.DeviceManager.UI.ViewModels;

	public class RecalculateSelectWindowViewModel : BaseViewModel {

		/// <summary>
		/// Registered without metadata, so RecalculateAll defaults to false until a binding or
		/// setter changes it.
		/// </summary>
		public static readonly DependencyProperty RecalculateAllProperty =  DependencyProperty.Register(
			"RecalculateAll",
			typeof(bool),
			typeof(RecalculateSelectWindowViewModel)
		);

		public bool RecalculateAll {
			get { return (bool)this.GetValue(RecalculateAllProperty); }
			set { this.SetValue(RecalculateAllProperty, value); }
		}

		public DelegateCommand<EarSide> RecalculateCommand { get; set; }

		public EarSide Side { get; set; }

		private readonly ArgumentValidator _Validator = new ArgumentValidator();
		private const string ARGUMENT_EXCEPTION_MESSAGE = "Cannot perform Recalculate for NO EARS";
		private ISession _Session;

		public RecalculateSelectWindowViewModel(IStringServiceManager stringService,  DelegateCommand closeCommand, ISession session) :base(stringService, closeCommand) {
			this._Validator.VerifyParamsNonNull(stringService, session);

			this.AddStrings(typeof(LocalStrings));

			this._Session = session;

			// The can-execute check runs on every command query, so it reflects the session's
			// current products.
			this.RecalculateCommand = new DelegateCommand<EarSide>(s => this.ExecuteRecalculateCommand(s), s => this.CanRecalculate(s));
		}


		private void ExecuteRecalculateCommand(EarSide selectedSide) {
			// Side is set before the window closes so it is already filled when the caller reads
			// it.
			this.Side = selectedSide;
			this.CloseWindow(true);
		}


		private bool CanRecalculate(EarSide side) {
			var canRecalculate = false;
			switch (side) {
				// Both ears need a binaural session as well as a usable left and right product.
				case EarSide.BOTH_EARS:
					canRecalculate = this._Session.IsBinaural && this.CanRecalculateForSide(EarSide.LEFT_EAR) && this.CanRecalculateForSide(EarSide.RIGHT_EAR);
					break;

				case EarSide.LEFT_EAR:
					canRecalculate = this.CanRecalculateForSide(EarSide.LEFT_EAR);
					break;
				case EarSide.RIGHT_EAR:
					canRecalculate = this.CanRecalculateForSide(EarSide.RIGHT_EAR);
					break;

				// Any side other than the three handled here throws rather than returning false.
				default:
					throw new ArgumentException(ARGUMENT_EXCEPTION_MESSAGE);
			}
			return canRecalculate;
		}

		private bool CanRecalculateForSide(EarSide side) {
			// A side qualifies only if the map exists, contains that side, and holds a product
			// whose CurrentProgram is non-null. A key mapped to a null product gives false.
			var canRecalculate = false;
			if (this._Session.ActiveProductsMap != null) {
				if (this._Session.ActiveProductsMap.ContainsKey(side)) {
					var activeProduct = this._Session.ActiveProductsMap[side];
					canRecalculate = activeProduct != null && activeProduct.CurrentProgram != null;
				}
			}
			return canRecalculate;
		}

		public override void Dispose() {
			base.Dispose();
			// Dropping the command releases its delegates, which capture this view model.
			this.RecalculateCommand = null;
		}

		/// <summary>
		/// These keys are registered with the string service by AddStrings in the constructor.
		/// </summary>
		private static class LocalStrings {
			public const string Recalculate = "6142";
			public const string CurrentProgram = "6143";
			public const string AllPrograms = "6144";
			public const string OK = "2197";
			public const string Cancel = "7726";
			public const string RightOnly = "2905";
			public const string LeftOnly = "2906";
			public const string BothEars = "2904";
		}
	}
}
