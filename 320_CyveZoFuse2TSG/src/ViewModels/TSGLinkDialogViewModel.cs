/*
 * Runs the dialog that copies TSG settings from one ear to the other. Its command takes the source
 * ear and picks one of two paths based on SyncAllPrograms. When it is true, the ear-to-ear service
 * synchronizes the TSG features between the two active products. When it is false, the view model
 * copies a fixed list of current-program features one at a time, copies the three cut gains with a
 * limit taken from the target ear's noise level, and then marks both ears as environmentally
 * synchronized. Opening the dialog with a bool context sets SyncAllPrograms first, and the dialog
 * asks to close once a copy has finished.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Prism.Commands;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using System.Threading.Tasks;
using Prism.Services.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;

namespace CyveZo.Fuse2.TSG.ViewModels
{
    public class TSGLinkDialogViewModel : BaseViewModel, ITSGLinkDialogViewModel
    {
        private readonly ICyveZoLogger _Logger;
        private readonly IFittingAPIFeaturesHandler _FittingApiFeaturesHandler;
        private readonly IFittingAPIEarToEarHandler _E2EService;
        private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;

        /// <summary>
        /// Holds key and ObjectName pairs for the labels, used in place of RunTimeStringIDs when
        /// the view model runs inside a designer.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> LinkTSGSettings = new Tuple<string, ObjectName>("DefaultsText", new ObjectName(-1, "Copy"));
            public static readonly Tuple<string, ObjectName> ChooseWhichSide = new Tuple<string, ObjectName>("SaveText", new ObjectName(-1, "SaveText"));
            public static readonly Tuple<string, ObjectName> CopyRighttoLeft = new Tuple<string, ObjectName>("CloseText", new ObjectName(-1, "Copy Right to Left"));
            public static readonly Tuple<string, ObjectName> CopyLeftToRight = new Tuple<string, ObjectName>("MinText", new ObjectName(-1, "Copy Left to Right"));
            public static readonly Tuple<string, ObjectName> CancelLink = new Tuple<string, ObjectName>("MaxText", new ObjectName(-1, "Cancel"));
            public static readonly Tuple<string, ObjectName> OrText = new Tuple<string, ObjectName>("ResetToText", new ObjectName(-1, "or"));
        }

        /// <summary>
        /// Holds string IDs for the same labels at run time; the constructor registers only one of
        /// these two classes.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string LinkTSGSettings = "9545";
            public const string ChooseWhichSide = "9541";
            public const string CopyRighttoLeft = "9542";
            public const string CopyLeftToRight = "9543";
            public const string CancelLink = "9272";
            public const string OrText = "9546";
        }

        /// <summary>
        /// Defaults to true, so all programs are synchronized unless OnDialogOpened receives a bool
        /// context that says otherwise.
        /// </summary>
        public bool SyncAllPrograms { get; set; } = true;
        public ICommand CopySidetoSideCommand { get; set; }

        public TSGLinkDialogViewModel(
            IStringServiceManager stringService,
            ICyveZoLogger logger,
            IFittingAPIEarToEarHandler e2eService,
            IFittingAPISessionPropertiesHandler sessionPropertiesHandler,
            IFittingAPIFeaturesHandler fittingApiFeaturesHandler,
            ICyveZoDialogService cyvezoDialogService) : base(stringService, cyvezoDialogService)
        {
            _Logger = logger;
            _E2EService = e2eService;
            _FittingApiFeaturesHandler = fittingApiFeaturesHandler;
            _SessionPropertiesHandler = sessionPropertiesHandler;

            AddStrings(IsInDesignMode ? typeof(DesignTimeStringIDs) : typeof(RunTimeStringIDs));

            // The command parameter is the ear whose values are copied to the opposite ear.
            CopySidetoSideCommand =
                new DelegateCommand<EarSide?>((p) => OnCopySidetoSide(p).Await());
        }

        private async Task OnCopySidetoSide(EarSide? side)
        {
            try
            {
                // Both active products are read before the side is checked, so a missing product
                // on either ear throws even on a copy that goes through CopySideToSide, which does
                // not use them.
                var apRight = _SessionPropertiesHandler.RightActiveProduct ?? throw new ArgumentNullException("apRight", "RightActiveProduct cannot be null");
                var apLeft = _SessionPropertiesHandler.LeftActiveProduct ?? throw new ArgumentNullException("apLeft", "LeftActiveProduct cannot be null");

                // A null side skips the copy, but the dialog still asks to close below.
                if (side.HasValue)
                {
                    switch (side)
                    {
                        case EarSide.Left:

                            // sync right with left
                            if (SyncAllPrograms)
                                await _E2EService.SynchronizeBinauralTSGFeatures(apLeft, apRight, true);
                            else
                                await CopySideToSide(EarSide.Left);
                            break;


                        case EarSide.Right:
                            if (SyncAllPrograms)
                                await _E2EService.SynchronizeBinauralTSGFeatures(apRight, apLeft, true);
                            else
                                await CopySideToSide(EarSide.Right);
                            break;

                    }
                }

                // This is reached only when nothing above threw; after an exception the error is
                // logged and the dialog stays open.
                await RaiseRequestClose(null, null);
            }
            catch (Exception ex)
            {
                _Logger.Log(ex.Message, XPlatform.Logging.Interfaces.Category.Exception);
            }
        }

        /// <summary>
        /// Copies feature by feature, so a failure partway through leaves the features already set
        /// in place, logs the error and skips the rest.
        /// </summary>
        private async Task CopySideToSide(EarSide fromSide)
        {
            try
            {
                await CopyFeatureSideToSide(fromSide, "TSG.Steering");
                await CopyFeatureSideToSide(fromSide, "TSG.ModulationSpeed");
                await CopyFeatureSideToSide(fromSide, "TSG.MaxVolDecrease");
                await CopyFeatureSideToSide(fromSide, "TSG.MaxVolIncrease");
                await CopyFeatureSideToSide(fromSide, "TSG.ModulationLevel");
                await CopyFeatureSideToSide(fromSide, "TSG.NaturalSound");
                // The cut gains need the target ear's noise level, so they are copied through a
                // separate step and not by a plain copy.
                await CopyCutsSideToSide(fromSide);
                await CopyFeatureSideToSide(fromSide, "Tsg.EnvironmentalSteeringEnabled");
                await CopyFeatureSideToSide(fromSide, "TSG.TSGRemoteControlMute");
                await CopyFeatureSideToSide(fromSide, "TSG.MicTSGBalance");

                // These run only when every copy above succeeded, and they set the flag on both
                // ears whichever side was the source.
                await _FittingApiFeaturesHandler.SetFeatureOnCurrentProgram(EarSide.Right, "E2E.TSG.EnvironmentalSynchronized", true, true);
                await _FittingApiFeaturesHandler.SetFeatureOnCurrentProgram(EarSide.Left, "E2E.TSG.EnvironmentalSynchronized", true, true);
            }
            catch (Exception ex)
            {
                _Logger.Log(ex.Message, XPlatform.Logging.Interfaces.Category.Exception);
            }
        }

        /// <summary>
        /// A null value on the source side skips that feature and leaves the target's value
        /// unchanged.
        /// </summary>
        private async Task CopyFeatureSideToSide(EarSide fromSide, string featureId)
        {
            switch (fromSide)
            {
                case EarSide.Left:
                    var leftValue = _FittingApiFeaturesHandler.GetCurrentProgramFeatureValue(EarSide.Left, featureId);
                    if (leftValue != null)
                        await _FittingApiFeaturesHandler.SetFeatureOnCurrentProgram(EarSide.Right, featureId, leftValue, true);
                    break;

                case EarSide.Right:
                    var rightValue = _FittingApiFeaturesHandler.GetCurrentProgramFeatureValue(EarSide.Right, featureId);
                    if (rightValue != null)
                        await _FittingApiFeaturesHandler.SetFeatureOnCurrentProgram(EarSide.Left, featureId, rightValue, true);
                    break;
            }
        }

        /// <summary>
        /// Any value that is null or does not parse as a number is skipped. A value below maxValue
        /// is raised to it on both ears. Otherwise the value is cast to short, which truncates
        /// toward zero: -8.7 becomes -8.
        /// </summary>
        private async Task ValidateCutValue(EarSide fromSide, EarSide toSide, string featureId, short maxValue)
        {
            var v = _FittingApiFeaturesHandler.GetCurrentProgramFeatureValue(fromSide, featureId);
            if (v != null && double.TryParse(v.ToString(), out double valueDouble))
            {
                short value;
                if (valueDouble < maxValue)
                {
                    value = maxValue;
                    await _FittingApiFeaturesHandler.SetFeatureOnCurrentProgram(fromSide, featureId, value, false);
                }
                else
                    value = (short)valueDouble;

                await _FittingApiFeaturesHandler.SetFeatureOnCurrentProgram(toSide, featureId, value, false);
            }
        }

        /// <summary>
        /// The limit is the negated, rounded noise level of the target ear. For a noise level of
        /// 12.4, maxValue is -12, so a cut of -15 becomes -12 on both ears and a cut of -8 is
        /// copied as -8. If the noise level is missing or does not parse, no cut is copied.
        /// </summary>
        private async Task CopyCutsSideToSide(EarSide fromSide)
        {
            var toSide = EarSideExtentions.ReturnOppositeSide(fromSide);
            var noiseLevel = _FittingApiFeaturesHandler.GetCurrentProgramFeatureValue(toSide, "TSG.NoiseLevel");
            if (noiseLevel != null && double.TryParse(noiseLevel.ToString(), out double noiseDouble))
            {
                short maxValue = (short)(-Math.Round(noiseDouble));
                await ValidateCutValue(fromSide, toSide, "TSG.NSLowGain", maxValue);
                await ValidateCutValue(fromSide, toSide, "TSG.NSMiddleGain", maxValue);
                await ValidateCutValue(fromSide, toSide, "TSG.NSHighGain", maxValue);
            }
        }

        /// <summary>
        /// The base implementation runs first so that DialogContext is available when it is
        /// checked.
        /// </summary>
        public override async Task OnDialogOpened(IDialogParameters parameters)
        {
            await base.OnDialogOpened(parameters);

            // Any context that is not a bool leaves SyncAllPrograms at its current value.
            if (DialogContext is bool)
                SyncAllPrograms = (bool)DialogContext;
        }
    }
}
