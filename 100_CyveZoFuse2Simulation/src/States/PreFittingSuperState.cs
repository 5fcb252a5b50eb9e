/*
 * Runs a simulation state-machine step that checks the connected products before fitting and picks
 * the next state. On activation it captures whether a fitting-type change was requested, then lets
 * the base state activate and perform its current transition. The transition conditions read
 * products and simulated device information from Context.Parameters, ask the connection validator
 * for the failing ear side, and write that side back into the parameters for the error state that
 * follows. A requested fitting-type change makes every check return false, so control falls
 * through to FittingSuperState. Helper methods derive the CROS transmitter side and the fitting
 * type from product capabilities, the fitting session and the host's stored session information.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using CyveZo.Fuse2.Connection.Common;
using CyveZo.Fuse2.Connection.Models;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Simulation.States
{
  /// <summary>
  /// The States which manages the states prior to Fine Tuning
  /// </summary>
  [Milestone(10)]
  public class PreFittingSuperState : FuseState<ISimulationContext>
  {
    #region Private Fields

    /// <summary>
    /// Passed to the connection validator as the smallest number of audiogram points each side must
    /// have.
    /// </summary>
    private const int MinimumPoints = 2;

    /// <summary>
    /// The collaborators are assigned only in the constructor.
    /// </summary>
    private IFittingAPISessionPropertiesHandler _SessionHandler;

    private IFittingAPIHostHandler _HostHandler;

    private IFittingAPIConnectionValidation _ConnectionValidator;

    private IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;

    private ISystemStateService _SystemStateService;

    /// <summary>
    /// Captured on each activation and read by the transition conditions, so it must be set before
    /// they run.
    /// </summary>
    private bool _IsFittingTypeChangeRequested;

    #endregion

    #region Constructors

    /// <summary>
    /// Public constructor for the PreFittingSuper State
    /// </summary>
    /// <param name="context">States context</param>
    /// <param name="logger">Logging interface</param>
    /// <param name="sessionHandler">FittingAPI session properties handler</param>
    /// <param name="connectionValidator">FittingAPI connection validator</param>
    /// <param name="hostHandler">FittingAPI host handler</param>
    /// <param name="crosHandler">FittingAPI cros/BiCros handler</param>
    /// <param name="systemStateService">Inteface to the system state service</param>
    public PreFittingSuperState(
                                ISimulationContext                context,
                                ICyveZoLogger                    logger,
                                IFittingAPISessionPropertiesHandler sessionHandler,
                                IFittingAPIConnectionValidation    connectionValidator,
                                IFittingAPIHostHandler             hostHandler,
                                IFittingAPICrosBiCrosHandler       crosHandler,
                                ISystemStateService                systemStateService) : base(context, logger)
    {
      _SessionHandler = sessionHandler;
      _ConnectionValidator = connectionValidator;
      _HostHandler = hostHandler;
      _CrosBiCrosHandler = crosHandler;
      _SystemStateService = systemStateService;
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Builds the list of transitions that will be executed in order to transition this state.
    /// </summary>
    protected override SortedSet<Transition> BuildTransitions()
    {
      // The index rises with each entry, so the four transitions get 0 to 3 in the order listed,
      // with the error checks ahead of the unconditional fallback.
      var i = 0;
      return new SortedSet<Transition>
      {
         new Transition( i++)
         {
          // The three error transitions set ShouldReEvaluationCondition to false, while the final
          // Transition.Always entry leaves it at its default.
          Condition = AreMARIEReceiversMismatching,
          State     = typeof(MismatchingMarieReceiversState),
          ShouldReEvaluationCondition = false,
          TrailLog = "Receiver data mismatch (different PP)"
         },
         new Transition( i++)
         {
          Condition = IsAudiogramInvalid,
          State     = typeof(InvalidAudiogramState),
          ShouldReEvaluationCondition = false,
          TrailLog ="Audiogram missing minimum points"
         },
         new Transition( i++)
         {
          Condition = IsFittingDataMismatched,
          State     = typeof(FittingDataMismatchState),
          ShouldReEvaluationCondition = false,
          TrailLog = "Fitting Data mismatch (different products/config)"
         },
         new Transition (i++)
         {
          Condition = Transition.Always,
          State = typeof(FittingSuperState),
          TrailLog="Initialize Active products"
         }
      };
    }

    /// <summary>
    /// Reads the change-fitting-type request first, because the conditions run during the
    /// transition performed afterwards depend on it.
    /// </summary>
    protected override async Task HandleStateActivation()
    {
      // When the indexer yields null because the parameter is absent, the flag falls back to
      // false.
      _IsFittingTypeChangeRequested = Context.Parameters[ConnectionParameter.IsChangeFittingTypeRequested]?.GetValueAs<bool>() ?? false;
      await base.HandleStateActivation().ConfigureAwait(false);
      await base.PerformCurrentActiveTransition().ConfigureAwait(false);
    }

    /// <summary>
    /// Returns true when either ear's product lacks MaRIE receiver support while its simulated
    /// device reports a detectable receiver. It is always false when a fitting-type change was
    /// requested.
    /// </summary>
    private bool AreMARIEReceiversMismatching()
    {
      bool mismatchingMarieReceiver = false;
      
      if (!_IsFittingTypeChangeRequested)
      {
        // Cannot use Connection.LeftProductInformation/RightProductInformation as it store initial value when connection creation
        SimulatedDeviceInformation leftSimulatedDeviceInfo = Context.Parameters.Has(ConnectionParameter.LeftDeviceInformation) ? Context.Parameters[ConnectionParameter.LeftDeviceInformation].Value as SimulatedDeviceInformation : null;
        // Has is checked before indexing, and the as cast turns a value of another type into null,
        // which the per-side test treats as no mismatch.
        SimulatedDeviceInformation rightSimulatedDeviceInfo = Context.Parameters.Has(ConnectionParameter.RightDeviceInformation) ? Context.Parameters[ConnectionParameter.RightDeviceInformation].Value as SimulatedDeviceInformation : null;
     
        // Cannot use Connection.LeftProduct/RightProduct as it store initial value when connection creation
        IProduct rightProduct = Context.Parameters.Has(ConnectionParameter.RightProduct) ? Context.Parameters[ConnectionParameter.RightProduct].Value as IProduct : null;
        IProduct leftProduct = Context.Parameters.Has(ConnectionParameter.LeftProduct) ? Context.Parameters[ConnectionParameter.LeftProduct].Value as IProduct : null;
        // The right side is tested first, and the left side is skipped if the right already
        // mismatches.
        mismatchingMarieReceiver = IsMARIEReceiverMismatching(rightProduct, rightSimulatedDeviceInfo) || IsMARIEReceiverMismatching(leftProduct, leftSimulatedDeviceInfo);
      }
      return mismatchingMarieReceiver;
    }

    /// <summary>
    /// Example: a product with IsMaRIEReceiverSupported false paired with device information whose
    /// IsDetectableReceiverSupported is true gives true. A null product or null device information
    /// gives false.
    /// </summary>
    private bool IsMARIEReceiverMismatching(IProduct product, IDeviceInformation deviceInformation)
    {
      return product != null && deviceInformation != null && !product.IsMaRIEReceiverSupported && deviceInformation.IsDetectableReceiverSupported;
    }

    /// <summary>
    /// Asks the validator which ear lacks the minimum audiogram points, limited to ears that have a
    /// product in the parameters. Any remaining side is stored as InvalidAudiogramSide for the
    /// invalid-audiogram state.
    /// </summary>
    private bool IsAudiogramInvalid()
    {
      var side = EarSide.None;
      if (!_IsFittingTypeChangeRequested)
      {
        // With MinimumPoints at 2, an ear whose audiogram has fewer than two points is reported in
        // the returned side.
        side = _ConnectionValidator.GetMissingAudiogramMinimumPointsSide(MinimumPoints);
        side.ExcludeIf(() => !Context.Parameters.Has(ConnectionParameter.LeftProduct), EarSide.Left);
        side.ExcludeIf(() => !Context.Parameters.Has(ConnectionParameter.RightProduct), EarSide.Right);
        if (side != EarSide.None)
        {
          // Added only when a side is found, so InvalidAudiogramSide is not written when the
          // audiogram is valid.
          Context.Parameters.Add(ConnectionParameter.InvalidAudiogramSide, side);
        }
    }
      return side != EarSide.None;
    }

    /// <summary>
    /// Merges the sides whose product IDs differ from the stored ones with the sides whose
    /// configuration changed in simulation. It records the merged side under both
    /// DeviceDifferentSide and FittingDataMismatchSide.
    /// </summary>
    private bool IsFittingDataMismatched()
    {
      bool isFittingDataMismatched = false;

      if (!_IsFittingTypeChangeRequested)
      {
        // Unlike the other checks, this one relies on the indexer's null result rather than Has,
        // so a missing product becomes null here.
        IProduct leftProduct = Context.Parameters[ConnectionParameter.LeftProduct]?.GetValueAs<IProduct>();
        IProduct rightProduct = Context.Parameters[ConnectionParameter.RightProduct]?.GetValueAs<IProduct>();
        // WrongProductId takes the right product first and the left second, while
        // ConfigurationChangedinSimulation takes them left then right.
        var productsDifferentSide = _ConnectionValidator.WrongProductId(rightProduct, leftProduct, true);
        var configurationChangedSide = _ConnectionValidator.ConfigurationChangedinSimulation(leftProduct, rightProduct);
        var fittingDataMismatchSide = productsDifferentSide.ReturnIncluding(configurationChangedSide);

        isFittingDataMismatched = fittingDataMismatchSide != EarSide.None;
        if (isFittingDataMismatched)
        {
          Context.Parameters.Add(ConnectionParameter.DeviceDifferentSide, fittingDataMismatchSide);
          Context.Parameters.Add(ConnectionParameter.FittingDataMismatchSide, fittingDataMismatchSide);
        }
      }

      return isFittingDataMismatched;
    }

    /// <summary>
    /// Includes each ear for which the session handler returns a product, so a session with only a
    /// left product gives Left.
    /// </summary>
    private EarSide GetUseSessionSide()
    {
      var side = EarSide.None;
      if (_SessionHandler.GetProduct(EarSide.Left) != null)
      {
          side.Include(EarSide.Left);
      }

      if (_SessionHandler.GetProduct(EarSide.Right) != null)
      {
          side.Include(EarSide.Right);
      }

      return side;
    }

    /// <summary>
    /// When a session or saved CROS exists, the given side is valid only if its product is present
    /// and has the matching capability. It needs CROS TX support if the side is the session's
    /// transmitter side, and CROS/BiCROS support otherwise. Without such a session, two present
    /// products are valid only if both agree on CROS TX support, and a missing product leaves the
    /// result true.
    /// </summary>
    private bool CheckValidCrosSession(EarSide side)
    {
      var valid = true;
      if (_ConnectionValidator.HasSessionOrSavedCROS())
      {
        valid = false;
        // Any side other than Right reads the left product.
        var param = side == EarSide.Right ? ConnectionParameter.RightProduct : ConnectionParameter.LeftProduct;
        var product = Context.Parameters.Has(param) ? Context.Parameters[param].Value as IProduct : null;

        if (product != null)
        {
          var sessionTx = _SessionHandler.GetCrosTxSide() == side;
          // Example: the session transmitter is Right, side is Right and the right product
          // supports CROS TX, so valid is true. If the side were Left, the left product would
          // instead need CROS/BiCROS support.
          valid = (!sessionTx && product.IsCrosBiCrosSupported) || (sessionTx && product.IsCrosTxSupported);
        }
      }
      else
      {
        IProduct rightProduct = Context.Parameters.Has(ConnectionParameter.RightProduct) ? Context.Parameters[ConnectionParameter.RightProduct].Value as IProduct : null;
        IProduct leftProduct = Context.Parameters.Has(ConnectionParameter.LeftProduct) ? Context.Parameters[ConnectionParameter.LeftProduct].Value as IProduct : null;
        if (rightProduct != null && leftProduct != null)
        {
          valid = rightProduct.IsCrosTxSupported == leftProduct.IsCrosTxSupported;
        }
      }

      return valid;
    }

    /// <summary>
    /// Returns true immediately when a change was already requested. Otherwise it needs both
    /// products and a simulated side with ears, stores the derived FittingType, and returns true
    /// when either product is a P1 device. In that case the computed transmitter side goes to
    /// InitialCrosTxSide, and otherwise it goes to CrosTxSide.
    /// </summary>
    private async Task<bool> ShouldChangeFittingTypeAsync()
    {
      var shouldChangeFittingType = _IsFittingTypeChangeRequested;
      if (!_IsFittingTypeChangeRequested)
      {
        IProduct leftProduct = Context.Parameters.Has(ConnectionParameter.LeftProduct) ? Context.Parameters[ConnectionParameter.LeftProduct].Value as IProduct : null;
        IProduct rightProduct = Context.Parameters.Has(ConnectionParameter.RightProduct) ? Context.Parameters[ConnectionParameter.RightProduct].Value as IProduct : null;
        // Outside a fitting session the simulated side comes from the parameters, defaulting to
        // None. Inside one it comes from the session handler.
        var simulateSide = !_SystemStateService.IsInFittingSession ? Context.Parameters[ConnectionParameter.SimulateSide]?.GetValueAs<EarSide>() ?? EarSide.None
                                                                   : _SessionHandler.GetSimulatedSide();
        // HasFittingData is awaited, so the host handler exposes it as an awaitable result.
        var hasFittingData = await _HostHandler.HasFittingData;
        var isNoneErExistingSession = _SessionHandler.Patient.ExtendedInfo?.LastFittedId == 0 && !hasFittingData;
        if (leftProduct != null && rightProduct != null && !simulateSide.IsNoEars())
        {
          var leftP1Device = false;
          var rightP1Device = false;
          var bothAreP1Devices = leftProduct.IsCrosBiCrosSupported &&
                                 rightProduct.IsCrosBiCrosSupported;

          // A product counts as a P1 device only if both products support CROS/BiCROS and that
          // product also supports CROS TX. Example: left supports TX and right does not, giving
          // leftP1Device true, rightP1Device false and a result of true.
          if (bothAreP1Devices)
          {
            leftP1Device = leftProduct.IsCrosTxSupported;
            rightP1Device = rightProduct.IsCrosTxSupported;
          }

          var fittingType = await GetFittingTypeAsync(leftProduct, rightProduct);
          Context.Parameters.Add(ConnectionParameter.FittingType, fittingType);

          // The first argument is true only when both products are P1 devices.
          var crosTxSide = await GetInitialCrosTxSideAsync(leftP1Device && rightP1Device, leftProduct, rightProduct);
          shouldChangeFittingType = leftP1Device || rightP1Device;
          if (shouldChangeFittingType)
          {
            Context.Parameters.Add(ConnectionParameter.InitialCrosTxSide, crosTxSide);
          }
          else
          {
            Context.Parameters.Add(ConnectionParameter.CrosTxSide, crosTxSide);
          }
        }
      }

      return shouldChangeFittingType;
    }

    /// <summary>
    /// True only when the host already has fitting data and an ear has a product in the parameters
    /// but no product in the host's session information for that ear. A null session information
    /// counts as having no product.
    /// </summary>
    private async Task<bool> IsSimulatedDeviceAddedToSession()
    {
      var hasAddedDevice = false;
      IProduct leftProduct = Context.Parameters.Has(ConnectionParameter.LeftProduct) ? Context.Parameters[ConnectionParameter.LeftProduct].Value as IProduct : null;
      IProduct rightProduct = Context.Parameters.Has(ConnectionParameter.RightProduct) ? Context.Parameters[ConnectionParameter.RightProduct].Value as IProduct : null;
      var hasFittingData = await _HostHandler.HasFittingData;
      if (hasFittingData)
      {
        hasAddedDevice = (_HostHandler.LeftSessionInformation?.Product == null && leftProduct != null) ||
                         (_HostHandler.RightSessionInformation?.Product == null && rightProduct != null);
      }

      return hasAddedDevice;
    }

    /// <summary>
    /// Dereferences both products, so callers must pass both as non-null, as
    /// ShouldChangeFittingTypeAsync ensures before calling.
    /// </summary>
    private async Task<EarSide> GetInitialCrosTxSideAsync(bool bothAreP1Devices, IProduct leftProduct, IProduct rightProduct)
    {
      EarSide initialTxSide = EarSide.None;

      // In a fitting session the handler's current transmitter side is compared with the side
      // derived from the products.
      if (_SystemStateService.IsInFittingSession)
      {
        var productTxSide = _CrosBiCrosHandler.DetermineTxSide(rightProduct, leftProduct);
        var txProduct = productTxSide == EarSide.Right ? rightProduct :
                                                         productTxSide == EarSide.Left ? leftProduct : null;
        initialTxSide = GetInitialCrosTxSide(bothAreP1Devices, _SessionHandler.GetCrosTxSide(), productTxSide, txProduct);
      }
      else
      {
        var hasFittingData = await _HostHandler.HasFittingData;
        var hasAddedDevice = await IsSimulatedDeviceAddedToSession();
        // With stored fitting data and no newly added device, the transmitter side comes from the
        // host session information, checking the left ear before the right.
        if (hasFittingData && !hasAddedDevice)
        {
          var sessionTxSide = EarSide.None;
          if (_HostHandler.LeftSessionInformation?.CrosBiCrosMode == CrosBiCrosModes.Transmitter)
          {
            sessionTxSide = EarSide.Left;
          }
          else if (_HostHandler.RightSessionInformation?.CrosBiCrosMode == CrosBiCrosModes.Transmitter)
          {
            sessionTxSide = EarSide.Right;
          }

          var productTxSide = _CrosBiCrosHandler.DetermineTxSide(rightProduct, leftProduct);
          var txProduct = productTxSide == EarSide.Right ? rightProduct :
                                                           productTxSide == EarSide.Left ? leftProduct : null;

          initialTxSide = GetInitialCrosTxSide(bothAreP1Devices, sessionTxSide, productTxSide, txProduct);
        }
        else if (bothAreP1Devices)
        {
          // Without usable stored data, the fallback order is Both for two P1 devices, then Left
          // if the left product supports CROS TX, then Right, and otherwise None.
          initialTxSide = EarSide.Both;
        }
        else if (leftProduct.IsCrosTxSupported)
        {
          initialTxSide = EarSide.Left;
        }
        else if (rightProduct.IsCrosTxSupported)
        {
          initialTxSide = EarSide.Right;
        }
      }

      return initialTxSide;
    }

    /// <summary>
    /// Returns None unless the products determine a transmitter side or both are P1 devices.
    /// Agreement between the session side and the product side wins first. Next, a transmitter
    /// product keeps the product side only if it supports CROS TX. Finally, two P1 devices take the
    /// session side, or Both when it is None.
    /// </summary>
    private EarSide GetInitialCrosTxSide(bool bothAreP1Devices, EarSide sessionTxSide, EarSide productTxSide, IProduct txProduct)
    {
      EarSide initialTxSide = EarSide.None;
      if (productTxSide != EarSide.None || bothAreP1Devices)
      {
        if (sessionTxSide == productTxSide)
        {
          initialTxSide = sessionTxSide;
        }
        else if (txProduct != null)
        {
          // Example: productTxSide Right, sessionTxSide Left and a right product supporting CROS
          // TX give Right.
          initialTxSide = txProduct.IsCrosTxSupported ? productTxSide : EarSide.None;
        }
        else if (bothAreP1Devices)
        {
          // Example: productTxSide None, sessionTxSide Left and both P1 devices leave txProduct
          // null, so Left is returned.
          initialTxSide = sessionTxSide != EarSide.None ? sessionTxSide : EarSide.Both;
        }
        else
        {
          initialTxSide = EarSide.None;
        }
      }
      return initialTxSide;
    }

    /// <summary>
    /// Defaults to Bilateral, and CROS arises only when exactly one product supports CROS TX.
    /// Example: left true and right false makes the XOR true, while both true makes it false. Both
    /// host values are awaited before branching, even inside a fitting session.
    /// </summary>
    private async Task<FittingTypes> GetFittingTypeAsync(IProduct leftProduct, IProduct rightProduct)
    {
      var fittingType = FittingTypes.Bilateral;
      var hasFittingData = await _HostHandler.HasFittingData;
      var hasAddedDevice = await IsSimulatedDeviceAddedToSession();

      var leftAcquiredTx = leftProduct.IsCrosTxSupported;
      var rightAcquiredTx = rightProduct.IsCrosTxSupported;
      if (_SystemStateService.IsInFittingSession)
      {
        // In a session, one transmitter-capable product gives CROS. Otherwise CROS-capable pairs
        // keep the session's fitting type, and other pairs become Bilateral.
        fittingType = leftAcquiredTx ^ rightAcquiredTx ? FittingTypes.CROS :
                      _CrosBiCrosHandler.AreCrosSupportedDevices(leftProduct, rightProduct) ? _SessionHandler.FittingType : FittingTypes.Bilateral;
      }
      else if (hasFittingData && !hasAddedDevice)
      {
        if (leftAcquiredTx ^ rightAcquiredTx)
        {
          // With stored data, the host's left session fitting type is preferred and the right one
          // is used when no left session information exists.
          fittingType = _HostHandler.LeftSessionInformation != null ? _HostHandler.LeftSessionInformation.FittingType : _HostHandler.RightSessionInformation.FittingType;
        }
      }
      else if (leftAcquiredTx ^ rightAcquiredTx)
      {
        fittingType = FittingTypes.CROS;
      }

      return fittingType;
    }
    #endregion
  }
}
