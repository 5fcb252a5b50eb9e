/*
 * Pairs a left-ear and a right-ear feature list view model, offering commands that overwrite one
 * side with the other and passing snapshot calls on to both lists. The constructor checks that
 * both lists are non-null and on the expected side. It then registers two commands that call Copy
 * with the source ear. Snapshot and revert calls reach the left list first, then the right.
 */
namespace CyveZo.Fuse.UI.Support.ViewModels
{
    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.Common.Validation;
    using CyveZo.Fuse.Library.StringService;
    using CyveZo.Fuse.UI.Support.Interfaces;
    using CyveZo.Fuse.UI.Support.ViewModelSupport;
    using System;

    public class DualSidedFeatureListViewModel : ViewModelBase, ITakeSnapshots
    {
        #region Public Properties

        public IFeaturesListViewModel LeftViewModel { get; private set; }
        public IFeaturesListViewModel RightViewModel { get; private set; }

        /// <summary>
        /// Copying is offered only when both lists report features. The value is worked out again
        /// on each read rather than stored.
        /// </summary>
        public bool IsCopyAvailable => LeftViewModel.HasFeatures && RightViewModel.HasFeatures;

        #endregion Public Properties

        #region Constructor

        public DualSidedFeatureListViewModel(IFeaturesListViewModel left, IFeaturesListViewModel right, IStringServiceManager stringService) : base(stringService)
        {
            _Validator.VerifyParamsNonNull(left, right, stringService);

            // Swapped arguments are rejected, so Copy can rely on LeftViewModel really holding the
            // left ear.
            if (left.Side != EarSide.LEFT_EAR)
            {
                throw new ArgumentException(nameof(left));
            }
            if (right.Side != EarSide.RIGHT_EAR)
            {
                throw new ArgumentException(nameof(right));
            }


            LeftViewModel = left;
            RightViewModel = right;

            AddCommand(CommandKeys.CopyRightToLeft, new DelegateCommand(o => Copy(EarSide.RIGHT_EAR)));
            AddCommand(CommandKeys.CopyLeftToRight, new DelegateCommand(o => Copy(EarSide.LEFT_EAR)));
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// The side given is the source ear; the opposite list is overwritten from it. For example,
        /// Copy(EarSide.LEFT_EAR) makes the right list take the left list's settings.
        /// </summary>
        public void Copy(EarSide side)
        {
            _Validator.VerifySingleEarSide(side);

            // A side that passes the validator and is not LEFT_EAR is handled as the right ear.
            if (side == EarSide.LEFT_EAR)
            {
                RightViewModel.CopyFrom(LeftViewModel);
            }
            else
            {
                LeftViewModel.CopyFrom(RightViewModel);
            }
        }

        #endregion Public Methods


        #region Private Data Members

        private readonly ArgumentValidator _Validator = new ArgumentValidator();

        #endregion Private Data Members

        #region Helper Definitions

        public static class CommandKeys
        {
            public const string CopyRightToLeft = "CopyRightToLeft";
            public const string CopyLeftToRight = "CopyLeftToRight";
        }
        #endregion Helper Definitions

        #region ITakeSnapshots

        public void RevertToSnapshot()
        {
            // If the left list throws here, the right list is not reverted.
            LeftViewModel.RevertToSnapshot();
            RightViewModel.RevertToSnapshot();
        }

        public void TakeSnapshot()
        {
            LeftViewModel.TakeSnapshot();
            RightViewModel.TakeSnapshot();
        }

        #endregion ITakeSnapshots
    }
}
