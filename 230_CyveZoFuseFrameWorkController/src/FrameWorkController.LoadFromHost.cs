/*
 * Loads a stored fitting from the host into the session's left and right active products, and also
 * rescales program gains by a target percentage and reads an instrument's maximum-gain curves.
 * LoadFromHost either hands the transfer to OnLoadFromHost through AsyncManager or, when there is
 * no host fitting data or the session refuses the load, finishes at once. In that case it resets
 * session flags, starts a background product-catalog load and raises LoadFromHostCompletedHandler.
 * OnLoadFromHost converts host data per ear and runs activation and settings transfer for both
 * ears as parallel tasks. It then waits for them and applies volume, accessory and
 * connection-state follow-ups. All of it works on the shared _Session, which is held for both ears
 * between SynchronizeHold and SynchronizeRelease.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using c = CyveZo.Fuse.Common;
using d = CyveZo.Fuse.DeviceAccessLayer;
using dm = CyveZo.Fuse.Domain;
using dops = CyveZo.Fuse.DomainSupport;
using do_assm = CyveZo.Fuse.DomainFeatures;
using fdt = CyveZo.Fuse.FittingDataSerialization;
using fw = CyveZo.Fuse.FrameWorkController.Interfaces;
using IM = CyveZo.Ratatosk.Numeric;
using fatt = CyveZo.Fuse.FittingRules;
using System.Threading.Tasks;

namespace CyveZo.Fuse.FrameWorkController
{
  public partial class FrameWorkController : fw.IFrameWorkController, IDisposable
  {
    /// <summary>
    /// Builds one max-gain curve per requested input level on a shared frequency grid, filling
    /// curve j from the instrument's j-th MaximumGain curve when the instrument has that many. A
    /// null instrument yields an empty collection, and an instrument whose property holds null or
    /// no curves throws.
    /// </summary>
    private c.CurveCollection GetInstrumentMaximumGains(d.IRatatoskProduct instrument, List<c.InputLevels> inputlevels)
    {
      c.CurveCollection gainCurves = new c.CurveCollection();
      if (instrument != null)
      {
        IM.Curve[] tempInstrumentMaximumGains = ((IM.Curve[])(instrument.GetPropertyObject("MaximumGain").Get()));
        if (tempInstrumentMaximumGains != null && tempInstrumentMaximumGains.Count() > 0)
        {
          // The grid starts with the default gain frequencies and then appends those frequencies
          // of the instrument's first curve that are not already in it, so every output curve uses
          // the same points whatever level it stands for.
          List<double> frequencies = new List<double>(c.FittingRuleConstants.DefaultGainFrequencies);
          frequencies.AddRange(tempInstrumentMaximumGains.ElementAt(0).Frequencies.Where(f => (!frequencies.Contains(f))));
          for (int j = 0; j < inputlevels.Count(); j++)
          {
            gainCurves.Add(new c.SysCurve(frequencies.ToArray(), c.CurveTypes.MaxGain, inputlevels[j]));

            // Levels beyond the number of instrument curves keep the bare template created above;
            // for example, three input levels and two instrument curves leave the third curve
            // unfilled.
            if (j < tempInstrumentMaximumGains.Count())
            {
              SortedList<double, c.SysCurvePoint> sortedList = tempInstrumentMaximumGains.ElementAt(j).Pairs.ToCurvePairs();
              gainCurves[j].CopyValues(new c.SysCurve(sortedList));
            }
          }
        }
        else
        {
          throw new Exception("There is no maximum gains property for this instrument");
        }

      }

      return gainCurves;
    }

    /// <summary>
    /// Resolves the instrument object for one side and delegates; see the private overload for the
    /// null and empty cases.
    /// </summary>
    public c.CurveCollection GetInstrumentMaximumGains(c.EarSide side, List<c.InputLevels> inputlevels)
    {
      d.IRatatoskProduct instrument = GetInstrumentObject(side);
      return GetInstrumentMaximumGains(instrument, inputlevels);
    }
   
    /// <summary>
    /// Rescales gains for the chosen ears relative to the percentage currently stored in the
    /// session, then stores the new percentage. The stored value is updated even when neither side
    /// has an active product, and the next call measures its ratio against it.
    /// </summary>
    public void ApplyPercentageGain(c.TargetPercentage percentage, c.EarSide side = c.EarSide.BOTH_EARS)
    {
      if (side.ContainsSide(c.EarSide.RIGHT_EAR) && _Session.ActiveProductRight != null)
      {
        ApplyPercentageGain(_Session.ActiveProductRight, _Session.TargetPercentageValue, percentage);
      }

      if (side.ContainsSide(c.EarSide.LEFT_EAR) && _Session.ActiveProductLeft != null)
      {
        ApplyPercentageGain(_Session.ActiveProductLeft, _Session.TargetPercentageValue, percentage);
      }
      _Session.TargetPercentageValue = percentage;
    }

    /// <summary>
    /// The multiplier is the ratio of requested to current percentage, so gains already scaled once
    /// are not scaled again from the base. Going from Ninety to Eighty gives 0.8 / 0.9, about
    /// 0.889, which is applied to every program of the product.
    /// </summary>
    internal void ApplyPercentageGain(dm.ActiveProduct ap, c.TargetPercentage percentageCurrent, c.TargetPercentage percentageRequested)
    {
      if (ap != null)
      {
        double multiplier = GetPercentageValue(percentageRequested) / GetPercentageValue(percentageCurrent);
        foreach (dm.Program p in ap.AllPrograms)
        {
          ApplyPecentageGainToOneProgram(ap.EarSide, p.ProgramIndex, multiplier);
        }
      }
    }

    /// <summary>
    /// BOTH_EARS recurses once per ear, and NO_EARS does nothing. Any exception is passed to
    /// ExceptionHandler and not rethrown, so callers see no failure.
    /// </summary>
    public void ApplyPecentageGainToOneProgram(c.EarSide side, int programIndex, double mulitplier)
    {
      if (side == c.EarSide.NO_EARS)
        return;

      try
      {
        if (side == c.EarSide.BOTH_EARS)
        {
          ApplyPecentageGainToOneProgram(c.EarSide.RIGHT_EAR, programIndex, mulitplier);
          ApplyPecentageGainToOneProgram(c.EarSide.LEFT_EAR, programIndex, mulitplier);
        }
        else
        {
          dm.ActiveProduct ap = _Session.GetActiveProduct(side);

          // A program index that is not present on this side ends the call without setting any
          // gains.
          dm.Program p = ap.AllPrograms.Where(pr => pr.ProgramIndex == programIndex).FirstOrDefault();

          if (p == null)
            return;

          // Works on a clone of the program's gains, so the stored curves stay untouched until
          // SetGain writes the result back.
          c.CurveCollection gainCurvesToApply = Support.Utils.Clone(p.Gains) as c.CurveCollection;

          // The reference curve is the first one at 65 or 70 dB input; whichever of the two
          // appears first in the collection wins.
          c.SysCurve noiseGainCurve = gainCurvesToApply.FirstOrDefault(curve => curve.SoundInputLevel == c.InputLevels.DB65 || curve.SoundInputLevel == c.InputLevels.DB70);

          // If WN65 or WN70 is missing, check for targetGenerator type to determine whether its binary, P14, PP1, P2 or P22 algo
          // then use IH50gain curve for calculation
          if (noiseGainCurve == null)
          {
            // The 50 dB fallback is used only for these algorithm packages. For any other package
            // without a 65/70 dB curve no scaling happens, yet the unchanged clone is still
            // written through SetGain below.
            if (ap.ProductStore.AlgoPackage == "P14" || ap.ProductStore.AlgoPackage == "PP1" || ap.ProductStore.AlgoPackage == _AlgoPackageIdPalpatine2 || ap.ProductStore.AlgoPackage == "P22")
            {
              noiseGainCurve = gainCurvesToApply.FirstOrDefault(curve => curve.SoundInputLevel == c.InputLevels.DB50);
            }
          }
          if (noiseGainCurve != null)
          {
            // The delta is built on a second clone, so noiseGainCurve keeps its original values
            // for the subtraction.
            c.SysCurve noiseGainCurveCloned = Support.Utils.Clone(noiseGainCurve) as c.SysCurve;

            if (noiseGainCurveCloned != null)
            {
              //Step 1
              noiseGainCurveCloned.Multiply(mulitplier);

              //Round to Nearest Integer
              noiseGainCurveCloned.ConvertToIntegers();

              //Step 2
              noiseGainCurveCloned.Subtract(noiseGainCurve);

              //Step 3
              foreach (c.SysCurve gainCurve in gainCurvesToApply)
              {
                // Adding the same rounded delta to every level keeps the spacing between levels.
                // Example: a reference gain of 20 dB with multiplier 0.8 gives 16 and a delta of
                // -4, so a curve at 30 becomes 26 and the reference curve itself becomes 16.
                gainCurve.Add(noiseGainCurveCloned);
              }
            }
          }

          //apply the new gain curves
          SetGain(ap.EarSide, p.ProgramIndex, gainCurvesToApply, c.SatisfyCurves.Both);
        }
      }
      catch (Exception ex)
      {
        Support.ExceptionHandler.HandleException(ex);
      }
    }

    /// <summary>
    /// Maps the enum to a scale factor; Hundred and any value not listed both give 1.0.
    /// </summary>
    public double GetPercentageValue(c.TargetPercentage targetPercentage)
    {
      double value = 1;
      switch (targetPercentage)
      {
        case c.TargetPercentage.HunderedAnd10:
          value = 1.1;
          break;
        case c.TargetPercentage.Hundred:
          value = 1;
          break;
        case c.TargetPercentage.Ninety:
          value = 0.9;
          break;
        case c.TargetPercentage.Eighty:
          value = 0.8;
          break;
        case c.TargetPercentage.Seventy:
          value = 0.7;
          break;
        case c.TargetPercentage.Sixty:
          value = 0.6;
          break;
      }
      return value;
    }

    /// <summary>
    /// Compares two curve arrays position by position. Differing lengths are logged and return
    /// false, and two empty arrays count as equal. A null entry on either side counts as a mismatch
    /// and stops the scan.
    /// </summary>
    private bool AreCurvesEqual(IM.Curve[] readCompressorGain, IM.Curve[] compressorGain)
    {
      if (readCompressorGain.Length != compressorGain.Length)
      {
        Support.Logger.LogData("-----------------readCompressorGain & compressorGain number of curves don't match!-------------------");
        return false;
      }

      bool same = true;
      int index = 0;
      foreach (IM.Curve curve in readCompressorGain)
      {
        if ((index < compressorGain.Length) && IsCurveEqual(compressorGain[index++], curve))
        {
          continue;
        }

        same = false;
        break;
      }

      return same;
    }

    /// <summary>
    /// Null on either side gives false, even when both are null; otherwise the result is that of
    /// Curve.Equals.
    /// </summary>
    private bool IsCurveEqual(IM.Curve curve1, IM.Curve curve2)
    {
      bool areEqual = false;
      if (curve1 != null && curve2 != null)
      {
        if (curve1.Equals(curve2))
        {
          areEqual = true;
        }
      }

      return areEqual;
    }

    /// <summary>
    /// Raised with the final FuseWorkerCompletedEventArgs directly by LoadFromHost and
    /// ExpressLoadFromHost, and passed to AsyncManager for the asynchronous path.
    /// </summary>
    public event c.FuseWorkerCompletedEventHandler LoadFromHostCompletedHandler;
    /// <summary>
    /// Load tree from host asynchronously
    /// </summary>
    /// <returns>status type</returns>
    public c.CommunicationStatusMessage LoadFromHost()
    {
      // The return value is always Success; on the asynchronous path the real outcome is set later
      // in e.Result by OnLoadFromHost.
      c.CommunicationStatusMessage statusMessage = c.CommunicationStatusMessage.Success;

      if (_Session.HostFittingData == null)
      {
        // Asks the session to fetch host data first; when that still yields none, the else branch
        // below completes the load without transferring any settings.
        _Session.LoadFromHost();
        // Session Instance should be updated when there is no HostFittingData i.e. NautilusPlus
        if (!dm.Session.Instance.IsPediatricFittingModeEnabled)
        {
          // Pediatric mode is only ever switched on here, based on whether any catalog product
          // supports it; it is never switched off.
          dm.Session.Instance.IsPediatricFittingModeEnabled = dops.ProductCatalog.Instance.ProductFamilies.Any(f => f.Products.Any(p => p.PediatricSupported));
        }
      }

      // The full transfer runs on AsyncManager's worker only when there is host data and the
      // session permits it, and this method returns before that transfer finishes.
      if (_Session.HostFittingData != null && _Session.CanLoadFromHost())
      {
        AsyncManager.Run(OnLoadFromHost, ProgressChanged, LoadFromHostCompletedHandler, false);
      }
      else
      {
        _Session.InitializeParamsAfterLoadFromHost();
        LoadProductCatalogInBackgroundThread();
        // statusMessage is still Success here, so the failure flag in the arguments is false.
        c.FuseWorkerCompletedEventArgs args = new c.FuseWorkerCompletedEventArgs(statusMessage, null, statusMessage == c.CommunicationStatusMessage.GeneralFailure);
        if (LoadFromHostCompletedHandler != null)
          LoadFromHostCompletedHandler(this, args);
      }
      return statusMessage;
    }

    /// <summary>
    /// This function is created to load from host in a more brief way. This function just transfers the settings from Host.
    /// </summary>
    /// <returns></returns>
    public c.CommunicationStatusMessage ExpressLoadFromHost()
    {
      // Does the same preparation as LoadFromHost but never runs OnLoadFromHost. It always
      // completes synchronously, resetting session flags, starting the catalog load and raising
      // the completed event with Success.
      c.CommunicationStatusMessage statusMessage = c.CommunicationStatusMessage.Success;

      if (_Session.HostFittingData == null)
      {
        _Session.LoadFromHost();
        // Session Instance should be updated when there is no HostFittingData i.e. NautilusPlus
        if (!dm.Session.Instance.IsPediatricFittingModeEnabled)
        {
          dm.Session.Instance.IsPediatricFittingModeEnabled = dops.ProductCatalog.Instance.ProductFamilies.Any(f => f.Products.Any(p => p.PediatricSupported));
        }
      }
      _Session.InitializeParamsAfterLoadFromHost();
      LoadProductCatalogInBackgroundThread();
      c.FuseWorkerCompletedEventArgs args = new c.FuseWorkerCompletedEventArgs(statusMessage, null, statusMessage == c.CommunicationStatusMessage.GeneralFailure);
      if (LoadFromHostCompletedHandler != null)
        LoadFromHostCompletedHandler(this, args);

      return statusMessage;
    }

    /// <summary>
    /// In a binaural session where exactly one product is connected, passes the side whose product
    /// is not connected to SetActiveProductsStateForSessionMisMatch. When both are connected or
    /// both are disconnected, nothing changes. The two checks exclude each other, so at most one of
    /// them sets the side.
    /// </summary>
    private void UpdateConnectionStatusOnBinauralMismatch()
    {
      if (_Session.IsBinaural)
      {
        c.EarSide deviceOnEarside = c.EarSide.NO_EARS;

        if (_Session.ActiveProductLeft.IsConnected && !_Session.ActiveProductRight.IsConnected)
        {
          deviceOnEarside = c.EarSide.RIGHT_EAR;
        }

        if (!_Session.ActiveProductLeft.IsConnected && _Session.ActiveProductRight.IsConnected)
        {
          deviceOnEarside = deviceOnEarside.GetCombinedSide(c.EarSide.LEFT_EAR);
        }

        switch (deviceOnEarside)
        {
          case c.EarSide.BOTH_EARS:
          case c.EarSide.NO_EARS:
            break;
          default:
            SetActiveProductsStateForSessionMisMatch(deviceOnEarside);
            break;
        }
      }
    }

    /// <summary>
    /// Handles only a single ear. NO_EARS, BOTH_EARS, null data, or a side missing from either the
    /// host data or the session leaves the product unchanged.
    /// </summary>
    private void ProcessVolumeAndPushButtonValues(fdt.FittingData fittingData, c.EarSide side)
    {
      if (fittingData != null && side != c.EarSide.NO_EARS && side != c.EarSide.BOTH_EARS)
      {
        fdt.ActiveProductElement ape = fittingData.ActiveProducts.FirstOrDefault(element => element.EarSide == side);
        dm.ActiveProduct ap = _Session.GetActiveProduct(side);

        if (ape != null && ap != null)
        {
          // Pediatric Restriction changes
          // for now, getting the state of VC and PB of product, this value will be overwritten by pediatric code (follower).
          if (!ap.HasMultiButtonSupport() && !ap.HasSinglePushButtonWithMultiButtonSupport())
          {
            // First step is here to set the current (before load from host) values from VC/PB that will affect how the 
            // Pedatrci code will affect switching to new devices 
            ap.EnableOrDisableHearingInstrumentControls(c.PediatricHIFeatures.VolumeControl, ape.VCEnabled);
            ap.EnableOrDisableHearingInstrumentControls(c.PediatricHIFeatures.ManualProgramSwitch, ape.PBEnabled);
          }
          // Volume range validation runs for every matched product, whether or not the control
          // states above were copied.
          ValidateVolumeRange(ap);
        }
      }
    }

    /// <summary>
    /// Copies every Melody-category feature value except MelodyPlayer.Themes from the reference
    /// product to the product on the given side, as a global program value. Features without an ID
    /// or a UI category are skipped.
    /// </summary>
    private void ProcessBeepsValues(dm.ActiveProduct referenceActiveProduct, c.EarSide side)
    {
      dm.ActiveProduct ap = _Session.GetActiveProduct(side);
      if (referenceActiveProduct != null && ap != null)
      {
        foreach (do_assm.Feature feature in referenceActiveProduct.HIFeatures.Values.Where(f => f != null)
                     .Where(f => f.UICategory != null)
                     .Where(f => f.ID != null && f.UICategory.Equals("Melody")
                                 && !f.ID.Equals("MelodyPlayer.Themes")))
        {
          //transfer the feature values to the opposite active product
          ap.SetGlobalProgramFeatureValue<object>(feature.ID, feature.Value);
        }
      }
    }

    /// <summary>
    /// Runs only when the catalog reports itself as not loaded. An empty result throws, and a
    /// non-empty one may switch pediatric mode on, in the same way as LoadFromHost.
    /// </summary>
    private void LoadProductCatalog()
    {
      //only load product catalog if it is empty
      if (!dops.ProductCatalog.Instance.IsLoaded)
      {
        dops.ProductCatalog.Instance.LoadProductCatalog();

        //if productCatalog has no data throw exception
        if (dops.ProductCatalog.Instance.ProductFamilies.Count() < 1)
        {
          throw new Exception("product catalog contains no data when loaded OnStartup.");
        }
        // Session Instance should be updated here for scenarios where product catalog is loaded after a connection is made first time
        if (!dm.Session.Instance.IsPediatricFittingModeEnabled)
        {
          dm.Session.Instance.IsPediatricFittingModeEnabled = dops.ProductCatalog.Instance.ProductFamilies.Any(f => f.Products.Any(p => p.PediatricSupported));
        }
      }
    }

    private void LoadProductCatalogInBackgroundThread()
    {
      if (!dops.ProductCatalog.Instance.IsLoaded)
      {
        // The task is not awaited, so an exception thrown by LoadProductCatalog stays inside the
        // task and does not reach this caller, and callers carry on while the catalog is still
        // loading.
        System.Threading.Tasks.Task.Factory.StartNew(() => LoadProductCatalog());
      }
    }

    /// <summary>
    /// Worker body for LoadFromHost. UI refresh is disabled and both ears are held before anything
    /// is read; the finally block releases and re-enables them whatever happens, and writes the
    /// outcome into e.Result.
    /// </summary>
    private void OnLoadFromHost(object sender, DoWorkEventArgs e)
    {
      c.CommunicationStatusMessage statusMessage = c.CommunicationStatusMessage.Success;

      Support.Logger.LogTimeStudyStart("LoadFromHost");

      Task lhTaskRight = null;
      Task lhTaskLeft = null;
      bool activatedProduct = false;
      try
      {
        Support.Logger.LogDebugData("OnLoadFromHost");

        _Session.SendDisableUIRefreshEvent(c.EarSide.BOTH_EARS);

        SynchronizeHold(c.EarSide.BOTH_EARS);

        fdt.FittingData fittingData = _Session.HostFittingData.FittingData;

        // Null fitting data skips all transfer work, and the result then stays Success.
        if (fittingData != null)
        {
          string featureValueID = string.Empty;
          _Session.IsLoadingFromHost = true;
          _Session.ShowWirelessDisabledNotification = false;
          // Progress is reported five times with steps 0 to 4 of 6, then jumps to 100 at the end.
          int totalProgress = 6;
          int currProgress = 0;

          string msg = _StringServiceManager.GetString("6000").ToString();

          AsyncManager.UpdateProgress(currProgress++, totalProgress, msg);

          ProcessQuestions(fittingData.Questions);

          ProcessMeasurementData(fittingData.Others);

          // Runs here, before products are activated below; it only changes the preference while
          // no device is connected.
          LoadCommPref(fittingData);

          dm.ActiveProduct apRight = dm.DataConversions.LoadFromHostToActiveProduct(fittingData, _Session, c.EarSide.RIGHT_EAR);

          AsyncManager.UpdateProgress(currProgress++, totalProgress, msg);

          dm.ActiveProduct apLeft = dm.DataConversions.LoadFromHostToActiveProduct(fittingData, _Session, c.EarSide.LEFT_EAR);

          // When the loaded products differ from the fitted ones, any side that the host data no
          // longer has but the session still fits is removed.
          if (!_Session.IsFittedSameAsLoaded())
          {
            Support.Logger.LogDebugData("OnLoadFromHost -- IsFitted Not Same As Loaded");

            if (apRight == null && _Session.ActiveProductRight != null)
            {
              RemoveFittingForSide(c.EarSide.RIGHT_EAR, true);
            }

            if (apLeft == null && _Session.ActiveProductLeft != null)
            {
              RemoveFittingForSide(c.EarSide.LEFT_EAR, true);
            }
          }

          AsyncManager.UpdateProgress(currProgress++, totalProgress, msg);

          //do the following tasks in parallel
          if (apRight != null)
          {
            // The configuration feature ID is kept for UpdateCouplerConfigFromNoah after the tasks
            // finish. If both ears have one, the left value, which is read later, is the one used.
            do_assm.Feature configFeatureRight = apRight.HIFeatures["CorfigConfiguration"];
            if (configFeatureRight != null && configFeatureRight.Value != null)
            {
              do_assm.FeatureValue configFeatureValueRight = configFeatureRight.Value as do_assm.FeatureValue;
              if (configFeatureValueRight != null)
              {
                featureValueID = configFeatureValueRight.FeatureValueId;
              }
            }

            if (apRight.ProductStore.DisplayMode == c.ProductSelectionDisplayMode.List && !apRight.ProductStore.IsVisible)
            {
              apRight.ProductStore.IsVisible = true;
            }
            apRight.SetAllAroundId();

            // When activation is needed, settings transfer is chained after it with ContinueWith,
            // which runs even if activation faulted; otherwise only the transfer runs. The
            // right-ear task may already be running while the left ear is prepared, so the two
            // sides proceed in parallel.
            if (ShouldActivateProductInSession(c.EarSide.RIGHT_EAR, apRight.ProductStore))
            {
              activatedProduct = true;
              Support.Logger.LogDebugData("OnLoadFromHost -- ActivateProductInSession -- Right");
              lhTaskRight = Task.Factory.StartNew(() => ActivateProductInSession(c.EarSide.RIGHT_EAR, apRight.ProductStore, msg))
                                  .ContinueWith(t => TransferSettingsToDomain(c.EarSide.RIGHT_EAR, apRight));
            }
            else
            {
              Support.Logger.LogDebugData("OnLoadFromHost -- TransferSettingsToDomain -- Right");
              lhTaskRight = Task.Factory.StartNew(() => TransferSettingsToDomain(c.EarSide.RIGHT_EAR, apRight));
            }
          }

          AsyncManager.UpdateProgress(currProgress++, totalProgress, msg);

          if (apLeft != null)
          {
            // Getting the config value. this is used in the transfer settings to domain to update the Host data application. 
            // This is required for the ALL around id value to be updated.
            do_assm.Feature configFeatureLeft = apLeft.HIFeatures["CorfigConfiguration"];
            if (configFeatureLeft != null && configFeatureLeft.Value != null)
            {
              do_assm.FeatureValue configFeatureValueLeft = configFeatureLeft.Value as do_assm.FeatureValue;
              if (configFeatureValueLeft != null)
              {
                featureValueID = configFeatureValueLeft.FeatureValueId;
              }
            }

            if (apLeft.ProductStore.DisplayMode == c.ProductSelectionDisplayMode.List && !apLeft.ProductStore.IsVisible)
            {
              apLeft.ProductStore.IsVisible = true;
            }
            apLeft.SetAllAroundId();

            if (ShouldActivateProductInSession(c.EarSide.LEFT_EAR, apLeft.ProductStore))
            {
              activatedProduct = true;
              Support.Logger.LogDebugData("OnLoadFromHost -- ActivateProductInSession -- Left");
              lhTaskLeft = Task.Factory.StartNew(() => ActivateProductInSession(c.EarSide.LEFT_EAR, apLeft.ProductStore, msg))
                                .ContinueWith(t => TransferSettingsToDomain(c.EarSide.LEFT_EAR, apLeft));
            }
            else
            {
              Support.Logger.LogDebugData("OnLoadFromHost -- TransferSettingsToDomain -- Left");
              lhTaskLeft = Task.Factory.StartNew(() => TransferSettingsToDomain(c.EarSide.LEFT_EAR, apLeft));
            }
          }

          AsyncManager.UpdateProgress(currProgress++, totalProgress, msg);

          // Both side tasks, either of which is null when the host had no product for that side,
          // are handed over here before any follow-up step reads the transferred products.
          WaitForTasksAndClear(ref lhTaskRight, ref lhTaskLeft);

          Support.Logger.LogDebugData("OnLoadFromHost -- ProcessOthersElement");
          ProcessOthersElement(fittingData.Others);

          // Follow-ups run only for sides that came from the host and still have a session
          // product, and each such side gets the session-wide accessory list.
          if (apRight != null && _Session.ActiveProductRight != null)
          {
            Support.Logger.LogDebugData("OnLoadFromHost -- ProcessVolumeAndPushButtonValues -- Right");

            //process the Volume and Pushbutton
            ProcessVolumeAndPushButtonValues(fittingData, c.EarSide.RIGHT_EAR);

            _Session.ActiveProductRight.Accessories = _Session.Accessories;
          }

          if (apLeft != null && _Session.ActiveProductLeft != null)
          {
            Support.Logger.LogDebugData("OnLoadFromHost -- ProcessVolumeAndPushButtonValues -- Left");

            ProcessVolumeAndPushButtonValues(fittingData, c.EarSide.LEFT_EAR);

            _Session.ActiveProductLeft.Accessories = _Session.Accessories;
          }

          // This ID is empty when neither side had a configuration feature value, and the coupler
          // configuration is then left as it is.
          if (!String.IsNullOrEmpty(featureValueID))
          {
            _Session.UpdateCouplerConfigFromNoah(featureValueID);
          }

          Support.Logger.LogDebugData("OnLoadFromHost -- UpdateConnectionStatusOnBinauralMismatch");

          //update the connection status of the active product
          UpdateConnectionStatusOnBinauralMismatch();

          //reset the flags again
          Support.Logger.LogDebugData("OnLoadFromHost -- InitializeParamsAfterLoadFromHost");
          // Session flags are reset before the dirty flags of disconnected products are cleared
          // and before the finally block re-enables UI refresh.
          _Session.InitializeParamsAfterLoadFromHost();

          // To avoid the programsUids from being delete when call Program.Reset in .Equals function
          // after tryit clear dirty flag
          if ((apLeft != null) && (!apLeft.IsConnected))
          {
            ClearInstrumentProgramsDirtyFlag(c.EarSide.LEFT_EAR);
          }
          if ((apRight != null) && (!apRight.IsConnected))
          {
            ClearInstrumentProgramsDirtyFlag(c.EarSide.RIGHT_EAR);
          }
          Support.Logger.LogDebugData("OnLoadFromHost -- 100%");
          AsyncManager.UpdateProgress(100, msg);
        }
      }
      catch (Exception ex)
      {
        // An error in any step ends the transfer early. The failure is reported only through
        // e.Result, while the finally block still releases the holds.
        Support.ExceptionHandler.HandleException(ex);
        statusMessage = c.CommunicationStatusMessage.GeneralFailure;
      }
      finally
      {
        //always try to load the product catalog -- shouldnt take long
        LoadProductCatalogInBackgroundThread();

        // The bass controller is initialized for both ears only when at least one side went
        // through ActivateProductInSession.
        if (activatedProduct)
        {
          //inits bass controller
          _Session.BassController.Initialize(c.EarSide.BOTH_EARS, false);
        }

        Support.Logger.LogDebugData("OnLoadFromHost -- finally");
        _Session.ShowWirelessDisabledNotification = true;
        e.Result = statusMessage;
        SynchronizeRelease(c.EarSide.BOTH_EARS);
        _Session.SendEnableUIRefreshEvent(c.EarSide.BOTH_EARS);

        Support.Logger.LogTimeStudyEnd("LoadFromHost", "Loading from Host Time");
      }
    }

    /// <summary>
    /// True when either side has a connected product; a missing product counts as not connected.
    /// </summary>
    private bool HaveDevicesAlreadyConnected()
    {
      bool haveConnectionAlreadyDone = false;
      if (_Session.ActiveProductLeft != null && _Session.ActiveProductLeft.IsConnected || (_Session.ActiveProductRight != null && _Session.ActiveProductRight.IsConnected))
      {
        haveConnectionAlreadyDone = true;
      }
      return haveConnectionAlreadyDone;
    }

    /// <summary>
    /// Takes the program interface from the left host element, or from the right one when there is
    /// no left, and selects the communication-device preference value with the same ID, marking it
    /// as a user choice. An empty interface, no matching value, or an already connected device
    /// leaves the preference as it is.
    /// </summary>
    private void LoadCommPref(fdt.FittingData fittingData)
    {
      string comprefvalue = string.Empty;
      if (fittingData != null)
      {
        fdt.ActiveProductElement ape = fittingData.ActiveProducts.FirstOrDefault(ap => ap.EarSide == c.EarSide.LEFT_EAR);
        //For Monaural case, left will be null, need to take the right element 
        if (ape == null)
        {
          ape = fittingData.ActiveProducts.FirstOrDefault(ap => ap.EarSide == c.EarSide.RIGHT_EAR);
        }
        if (ape != null)
        {
          comprefvalue = ape.ProgramInterface;
        }
      }
      //Only do this when there is no active connection.  This will only be done for LFH been called from DM.
      //If an instrument is already connected, the communication type will already been updated by the service callback.
      if (!string.IsNullOrEmpty(comprefvalue) && !HaveDevicesAlreadyConnected())
      {
        dops.PreferenceEnum commDevicePreference = _Session.CommDevicePreference;

        if ((commDevicePreference != null) && (commDevicePreference.Values != null))
        {
          dops.PreferenceValue preValue = commDevicePreference.Values.Find(
              (pv) => pv.ID == comprefvalue);

          if (preValue != null)
          {
            commDevicePreference.Source = c.SourcePreference.User;
            commDevicePreference.SetValue(preValue);
          }
        }
      }
    }
  }
}
