using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using Cyvezo.Fuse.UI.Popups.Views;

namespace CyveZo.Fuse.InSitu
{
  /// <summary>
  /// Static state, so the flags are shared by the whole application until Reset is called.
  /// </summary>
  public static class InSituManager
  {
    static readonly IStringServiceManager _StrSvcManager = ConfigMan.Instance.StrServiceManager;

    public static bool InSituInProgress
    {
      get;
      set;
    }

    public static bool HasAcknowledgedExtRangeWarning { get; set; }

    public static bool IsMainAppRestarted { get; set; }

    /// <summary>
    /// Clears all session flags so a later in-situ run starts from a clean state.
    /// </summary>
    public static void Reset()
    {
      InSituManager.InSituInProgress = false;      
      InSituManager.HasAcknowledgedExtRangeWarning = false;
      InSituManager.IsMainAppRestarted = false;
    }


    /// <summary>
    /// A null product or product store counts as not capable rather than throwing.
    /// </summary>
    public static bool IsInsituCapable (ActiveProduct ap)
    {
      return ap != null && InSituManager.IsInsituCapable (ap.ProductStore);
    }

    public static bool IsInsituCapable (Product product)
    {
      return product != null && product.InSituEnabled;
    }

    static bool IsConnected (ActiveProduct ap)
    {
      return ap != null && ap.IsConnected;
    }

    /// <summary>
    /// Checks to see if the devices in Session are connected
    /// </summary>
    public static bool DevicesAreConnected ()
    {
      ActiveProduct left = Session.Instance.ActiveProductLeft;
      ActiveProduct right = Session.Instance.ActiveProductRight;

      // With two devices both must be connected; with one, only that one counts; with none, the
      // result is false.
      if (left != null && right != null)
        return InSituManager.IsConnected (left) && InSituManager.IsConnected (right);
      else if (left != null)
        return InSituManager.IsConnected (left);
      else return right != null && InSituManager.IsConnected (right);
    }


    /// <summary>
    /// Checks to see if the session's devices are InSitu capable.
    /// If Binaural acompisition, it's OK if ONE of them is supported. 
    /// If Monaural, the only one supported must be supported
    /// </summary>
    public static bool DevicesSupportInSitu ()
    {
      ActiveProduct left = Session.Instance.ActiveProductLeft;
      ActiveProduct right = Session.Instance.ActiveProductRight;

      // With two devices one capable device is enough, unlike the connection check which needs
      // both.
      if (left != null && right != null)
        return InSituManager.IsInsituCapable (left) || InSituManager.IsInsituCapable (right);
      else if (left != null)
        return InSituManager.IsInsituCapable (left);
      else return right != null && InSituManager.IsInsituCapable (right);
    }

    public static bool DoesDeviceSupportInSitu (EarSide side)
    {
      // Combined or undefined sides have no single device and report no support.
      if (side != EarSide.BOTH_EARS && side != EarSide.NO_EARS)
      {
        ActiveProduct ap = side == EarSide.LEFT_EAR
          ? Session.Instance.ActiveProductLeft
          : Session.Instance.ActiveProductRight;

        if (ap != null)
        {
          return InSituManager.IsInsituCapable (ap);
        }
      }

      //Otherwise...
      return false;
    }

    public static bool DevicesNeedCleaning (SysCurve acRight, SysCurve acLeft, SysCurve uclRight, SysCurve uclLeft)
    {
      //Returns true if EITHER left or right needs cleaning.  False if BOTH are OK
      bool needsCleaning = false;

      // A side is checked only when at least one of its curves is given, and the right result is
      // OR-ed in so that either ear alone can set the flag.
      if (acLeft != null || uclLeft != null)
        needsCleaning = InSituManager.DevicesNeedCleaning (EarSide.LEFT_EAR, acLeft, uclLeft);

      if (acRight != null || uclRight != null)
        needsCleaning |= InSituManager.DevicesNeedCleaning (EarSide.RIGHT_EAR, acRight, uclRight);

      return needsCleaning;
    }

    static bool DevicesNeedCleaning (EarSide side, SysCurve acCurve, SysCurve uclCurve)
    {
      // Only a single ear maps to an audiogram, so the combined and undefined values are refused.
      if (side == EarSide.BOTH_EARS || side == EarSide.NO_EARS)
      {
        throw new ArgumentException (string.Format ("{0} is not a valid setting for the 'side' parameter.", side));
      }

      bool acNeedsCleaning = false;
      bool uclNeedsCleaning = false;

      // Look up Audiogram that contains this curve
      Audiogram audiogram = Session.Instance.Audiograms[side];

      // Without a stored audiogram or stored in-situ curve there is no reference, and the side
      // counts as not needing cleaning.
      if (audiogram != null)
      {
        if (acCurve != null)
        {
          SysCurve referenceCurve = audiogram.GetInSituACCurve ();
          if (referenceCurve != null)
            acNeedsCleaning = !IsCurveWithinTolerance (acCurve, referenceCurve, 10.0, false);
        }

        if (uclCurve != null)
        {
          SysCurve referenceCurve = audiogram.GetInSituLDLCurve ();
          if (referenceCurve != null)
          {
            uclNeedsCleaning = !IsCurveWithinTolerance (uclCurve, referenceCurve, 10.0, false);
          }
        }
      }

      return acNeedsCleaning || uclNeedsCleaning;
    }

    /// <summary>
    /// Returns TRUE if an InSitu-capable device has InSitu curves active.
    /// The session that is querried will depend on the mode in which the
    /// ADV is set: Monaural, or Binaural.
    /// 
    /// Important to note is the semantics of this function:
    ///   In MONO mode, it will return TRUE if the device shown is using
    ///                 InSitu curves
    ///   In BINAURAL mode, it will return TRUE if at least one of the devices
    ///                     is in InSitu mode       
    /// </summary>
    public static bool UsingInSituCurves ()
    {
      Audiogram audiogramLeft = Session.Instance.Audiograms[EarSide.LEFT_EAR];
      Audiogram audiogramRight = Session.Instance.Audiograms[EarSide.RIGHT_EAR];

      // Look up ActiveProducts
      ActiveProduct apLeft = Session.Instance.ActiveProductLeft;
      ActiveProduct apRight = Session.Instance.ActiveProductRight;

      // In binaural mode either ear using in-situ curves is enough; in monaural mode only the side
      // with a device is looked at, left first.
      if (Session.Instance.IsBinaural)
        return audiogramLeft != null && audiogramLeft.UsingInSituCurves
               || audiogramRight != null && audiogramRight.UsingInSituCurves;

      else if (apLeft != null)
        return audiogramLeft != null && audiogramLeft.UsingInSituCurves;

      else
        return apRight != null && audiogramRight != null && audiogramRight.UsingInSituCurves;
    }

    public static bool IsMaskingNeeded (SysCurve rightCurve, SysCurve leftCurve)
    {
      // With only one ear measured there is nothing to compare, so no masking warning is raised.
      if (rightCurve == null || leftCurve == null)
      {
        return false;
      }

      // The check runs in both directions because only the first curve's frequencies are walked,
      // and with interpolation the second curve is read at each of them.
      bool areLeftCurveFrequenciesInsideTolerance = InSituManager.IsCurveWithinTolerance (rightCurve, leftCurve, 50, true);

      bool areRightCurveFrequenciesInsideTolerance = InSituManager.IsCurveWithinTolerance (leftCurve, rightCurve, 50, true);
      // A gap of 50 or more at any frequency in either direction asks for masking.
      return !areLeftCurveFrequenciesInsideTolerance || !areRightCurveFrequenciesInsideTolerance;
    }

    /// <summary>
    /// Describes whether all frequency values in the specified SysCurve are lower than
    /// the threshold of the reference curve.
    /// </summary>
    /// <param name="threshold">
    /// The value below which the specified SysCurve's frequency values must be
    /// when compared to the reference SysCurve's frequency values.
    /// </param>
    /// <param name="useInterpolation">
    /// If true, the reference curve's interpolated values will be used;
    /// otherwise, the reference curve's actual values will be used.
    /// </param>
    static bool IsCurveWithinTolerance (SysCurve curve, SysCurve referenceCurve, double threshold, bool useInterpolation)
    {
      if (curve == null)
      {
        throw new ArgumentNullException ("You must provide a valid curve.");
      }

      if (referenceCurve == null)
      {
        throw new ArgumentNullException ("You must provide a valid reference curve.");
      }

      // With interpolation off, frequencies the reference curve lacks are skipped, so two curves
      // sharing no frequencies count as within tolerance.
      foreach (double frequency in curve.AssignedFrequencies)
      {
        if (!useInterpolation && !referenceCurve.AssignedFrequencies.Contains (frequency))
        {
          continue;
        }

        double refFreqVal = referenceCurve[frequency];

        // A difference equal to the threshold already fails, e.g. with threshold 10, 40 against 50
        // fails but 40 against 49.9 passes.
        if (Math.Abs (curve[frequency] - referenceCurve[frequency]) >= threshold)
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// When either curve is null, it is not saved.
    /// </summary>
    /// <param name="acLeft">The AC curve for the left side.</param>
    /// <param name="acRight">The AC curve for the right side.</param>
    /// <param name="uclLeft">The UCL curve for the left side.</param>
    /// <param name="uclRight">The UCL curve for the right side.</param>
    public static void SaveInSituCurves (SysCurve acLeft, SysCurve acRight, SysCurve uclLeft, SysCurve uclRight)
    {
      // The cleaning warning is shown before anything is saved, and saving goes ahead whatever the
      // warning shows.
      if (DevicesNeedCleaning (acRight, acLeft, uclRight, uclLeft))
      {
        InSituManager.ShowCleaningMessage ();
      }


      if (acLeft != null || uclLeft != null)
      {
        InSituManager.SaveInSituCurves (EarSide.LEFT_EAR, acLeft, uclLeft);
      }

      if (acRight != null || uclRight != null)
      {
        InSituManager.SaveInSituCurves (EarSide.RIGHT_EAR, acRight, uclRight);
      }
    }

    /// <summary>
    /// These curves are assigned to their proper audiogram
    /// When either curve is null, it is not saved.
    /// </summary>
    /// <param name="side">The side for which the curves should be saved.
    /// This should be either EarSide.LEFT_EAR or EarSide.RIGHT_EAR.</param>
    /// <param name="acCurve">The AC curve to save.</param>
    /// <param name="uclCurve">The UCL curve to save.</param>
    static void SaveInSituCurves (EarSide side, SysCurve acCurve, SysCurve uclCurve)
    {
      if (side == EarSide.BOTH_EARS || side == EarSide.NO_EARS)
      {
        throw new ArgumentException (string.Format ("{0} is not a valid setting for the 'side' parameter.", side));
      }

      Audiogram audiogram = Session.Instance.Audiograms[side];

      // An audiogram is created and added to the session only when there is a curve to store.
      if (audiogram == null)
      {
        if (acCurve != null || uclCurve != null)
        {
          audiogram = new Audiogram (side);
          Session.Instance.Audiograms.Add (side, audiogram);
        }
        else
        {
          return;
        }
      }

      if (acCurve != null)
      {
        // An AC curve with no data turns off in-situ use for this side, yet it is still passed to
        // the comparison below.
        if (!acCurve.HasData ())
        {
          audiogram.UsingInSituCurves = false;
        }

        SysCurve currentAC = audiogram.GetInSituACCurve ();
        // The AC curve is replaced only when one is already stored and differs; when none is
        // stored it is not set here.
        if (currentAC != null && !currentAC.Equals (acCurve))
        {
          audiogram.SetInSituACCurve (acCurve);
        }
      }
      if (uclCurve != null)
      {
        SysCurve currentUCL = audiogram.GetInSituLDLCurve ();
        // The LDL curve is replaced only when one is already stored, the new curve has data and
        // the two differ.
        if (currentUCL != null)
        {
          if (uclCurve.HasData ())
          {
            if (!currentUCL.Equals (uclCurve))
            {
              audiogram.SetInSituLDLCurve (uclCurve);
            }
          }
        }
      }
    }

    public static void SaveToHost()
    {
      IHost host = Session.Instance.Host;
      if (host != null)
      {
        host.Save();
      }
    }

    public static bool ShouldShowLeftRefitMessage (SysCurve leftWorkingCurve)
    {
      Audiogram audiogramLeft = Session.Instance.Audiograms[EarSide.LEFT_EAR];

      // The refit message is for an ear whose fitting uses stored in-situ data while the working
      // curve is now empty.
      bool needRefitMessage = false;
      // GetInSituACCurve is dereferenced here, so an audiogram using in-situ curves is expected to
      // always have one.
      if (leftWorkingCurve != null && audiogramLeft != null && audiogramLeft.UsingInSituCurves &&
        audiogramLeft.GetInSituACCurve ().HasData () && !leftWorkingCurve.HasData ())
      {
        needRefitMessage = true;
      }
      return needRefitMessage;
    }

    public static bool ShouldShowRightRefitMessage (SysCurve rightWorkingCurve)
    {
      Audiogram audiogramRight = Session.Instance.Audiograms[EarSide.RIGHT_EAR];

      bool needRefitMessage = false;
      if (rightWorkingCurve != null && audiogramRight != null && audiogramRight.UsingInSituCurves &&
        audiogramRight.GetInSituACCurve ().HasData () && !rightWorkingCurve.HasData ())
      {
        needRefitMessage = true;
      }
      return needRefitMessage;
    }

    public static void ShowCleaningMessage ()
    {
      MessageBoxDialog.ShowGeneralMessage (
      InSituManager._StrSvcManager.GetString ("5866"),
      InSituManager._StrSvcManager.GetString ("5865"),
      MessageBoxButtonOptions.OK,
      DialogImages.Warning,
      null,
      InSituManager._StrSvcManager.GetString ("5891"));
    }

    public static void ShowMaskingMessage ()
    {
      MessageBoxDialog.ShowGeneralMessage (
        InSituManager._StrSvcManager.GetString ("5892"),
        InSituManager._StrSvcManager.GetString ("5863"),
        MessageBoxButtonOptions.OK,
        DialogImages.Warning,
        null,
        InSituManager._StrSvcManager.GetString ("5864"));
    }

    public static bool HasInsituData()
    {
      SysCurve leftInSituAc = InSituManager.GetInSituACCurve(EarSide.LEFT_EAR);
      SysCurve rightInSituAc = InSituManager.GetInSituACCurve(EarSide.RIGHT_EAR);
      // Either ear holding in-situ AC data is enough for a true result.
      return (leftInSituAc != null && leftInSituAc.HasData()) || (rightInSituAc != null && rightInSituAc.HasData());
    }

    static bool CanPerformInSitu ()
    {
      bool rightOk = InSituManager.IsInsituCapable (Session.Instance.ActiveProductRight);
      bool leftOk = InSituManager.IsInsituCapable (Session.Instance.ActiveProductLeft);
      // At least one capable device lets in-situ be offered, whatever the mode.
      return rightOk || leftOk;
    }

    static bool ShouldPromptForInSitu ()
    {
      if (!InSituManager.CanPerformInSitu ())
      {
        return false;
      }
      Audiogram rightAudiogram = Session.Instance.Audiograms[EarSide.RIGHT_EAR];
      Audiogram leftAudiogram = Session.Instance.Audiograms[EarSide.LEFT_EAR];
      bool rightHasChoices = InSituManager.HasCurveChoices (EarSide.RIGHT_EAR);
      bool leftHasChoices = InSituManager.HasCurveChoices (EarSide.LEFT_EAR);
      bool promptForRight = false;
      bool promptForLeft = false;
      // A missing audiogram is treated like a 0 dB audiogram, so a capable device with no
      // audiogram can still prompt.
      bool rightZeroDB = rightAudiogram == null || rightAudiogram.IsZeroDBAudiogram ();
      bool leftZeroDB = leftAudiogram == null || leftAudiogram.IsZeroDBAudiogram ();

      ActiveProduct apRight = Session.Instance.ActiveProductRight;
      ActiveProduct apLeft = Session.Instance.ActiveProductLeft;

      // We only want to show the dialog if one of the devices is InSitu-capable
      // AND has an AC curve that was not collected with InSitu technology

      promptForRight = ((InSituManager.IsInsituCapable (apRight)) & rightZeroDB) && !rightHasChoices;

      promptForLeft = ((InSituManager.IsInsituCapable (apLeft)) & leftZeroDB) && !leftHasChoices;

      return promptForRight | promptForLeft;
    }

    public static bool ShouldPromptToSelectCurves ()
    {
      var rightHasChoices = InSituManager.HasCurveChoices (EarSide.RIGHT_EAR);
      var leftHasChoices = InSituManager.HasCurveChoices (EarSide.LEFT_EAR);

      ActiveProduct left = Session.Instance.ActiveProductLeft;
      ActiveProduct right = Session.Instance.ActiveProductRight;

      // In binaural mode either ear offering both curve kinds is enough; otherwise only the ear
      // with a device is checked.
      if (Session.Instance.IsBinaural)
        return rightHasChoices | leftHasChoices;

      else if (left != null)
        return leftHasChoices;

      else if (right != null)
        return rightHasChoices;

      return false;
    }

    static bool HasCurveChoices (EarSide side)
    {
      if (EarSide.BOTH_EARS == side || EarSide.NO_EARS == side)
      {
        throw new ArgumentException ("This method only works for EarSide.RIGHT_EAR or EarSide.LEFT_EAR.");
      }
      SysCurve conventionalCurve = InSituManager.GetConventionalCurve (side);
      SysCurve inSituCurve = InSituManager.GetInSituACCurve (side);

      // HasData is false for a null curve, so an ear without an audiogram, or lacking either
      // curve, has no choice to offer.
      return conventionalCurve.HasData () && inSituCurve.HasData ();
    }

    static bool PromptForInSitu ()
    {
      ObjectName title = InSituManager._StrSvcManager.GetString ("5869");
      ObjectName text = InSituManager._StrSvcManager.GetString ("5870");
      ObjectName buttonContent = InSituManager._StrSvcManager.GetString ("5871");
      // The extra button carries the "no, continue" text; only a Yes result starts an in-situ
      // measurement.
      List<ObjectName> extraButtonContents = new List<ObjectName> ();
      extraButtonContents.Add (buttonContent);

      MessageBoxButtonOptions result = MessageBoxDialog.ShowGeneralMessage (
        text,
        title,
        MessageBoxButtonOptions.Yes | MessageBoxButtonOptions.CustomAction1,
        DialogImages.Warning,
        customButtonStrings: extraButtonContents);
      return result == MessageBoxButtonOptions.Yes;
    }

    /// <summary>
    /// Shows a modal dialog to choose between conventional and InSitu curves.
    /// </summary>
    /// <returns>Returns TRUE if dialog results were valid</returns>
    public static bool PromptToSelectCurves ()
    {
      // Display dialog to prompt for conventional vs InSitu curve use
      bool isValidResult = false;
      AudiogramSelectionDialog audiogramDlg = new AudiogramSelectionDialog (Session.Instance, _StrSvcManager);
      audiogramDlg.ShowDialog ();

      // A dialog closed without a result leaves all selections unchanged and reports an invalid
      // result.
      if (audiogramDlg.DialogResult != null)
      {
        InsituWarningDialogResults result = (InsituWarningDialogResults) audiogramDlg.DialogResult;
        // Each side is set from its own flags; if both flags of a side were present, the later,
        // conventional, setting would win.
        if (result.HasFlag (InsituWarningDialogResults.FitLeftUsingInsitu))

          // Set current selection on left side
          InSituManager.SetUsingInSituStatus (EarSide.LEFT_EAR, AudiogramSelectionOptions.InSitu);

        if (result.HasFlag (InsituWarningDialogResults.FitLeftUsingConventional))
          InSituManager.SetUsingInSituStatus (EarSide.LEFT_EAR, AudiogramSelectionOptions.Conventional);

        if (result.HasFlag (InsituWarningDialogResults.FitRightUsingInsitu))
          InSituManager.SetUsingInSituStatus (EarSide.RIGHT_EAR, AudiogramSelectionOptions.InSitu);

        if (result.HasFlag (InsituWarningDialogResults.FitRightUsingConventional))
          InSituManager.SetUsingInSituStatus (EarSide.RIGHT_EAR, AudiogramSelectionOptions.Conventional);

        // We got valid results
        isValidResult = true;
      }

      return isValidResult;
    }

    static void SetUsingInSituStatus(EarSide side, AudiogramSelectionOptions? opts)
    {
      // A null option leaves the audiogram untouched, and so does any value other than InSitu or
      // Conventional.
      if (!opts.HasValue)
      {
        return;
      }
      AudiogramSelectionOptions actualOpts = opts.Value;
      switch (actualOpts)
      {
        case AudiogramSelectionOptions.InSitu:
          InSituManager.SetAudiogramInSituFlag(side, true);
          break;
        case AudiogramSelectionOptions.Conventional:
          InSituManager.SetAudiogramInSituFlag(side, false);
          break;
      }
    }

    public static void SetAudiogramInSituFlag (EarSide side, bool useInSituCurves)
    {
      // Combined or undefined sides are ignored silently here, unlike the helpers that throw.
      if (side == EarSide.BOTH_EARS || EarSide.NO_EARS == side)
      {
        return;
      }

      // Apply to InSitu curves to session
      Audiogram audiogram = Session.Instance.Audiograms[side];
      if (audiogram != null)
      {
        audiogram.UsingInSituCurves = useInSituCurves;
      }
    }

    static void SetAudiogramToInSitu (EarSide side)
    {
      switch (side)
      {
        case EarSide.BOTH_EARS:
        case EarSide.NO_EARS:
          break;
        default:

          Audiogram audiogram = Session.Instance.Audiograms[side];

          if (audiogram != null)
          {
            SysCurve acInSituCurve = audiogram.GetInSituACCurve ();
            // The AC curve is dereferenced without a null check, unlike the Product overload, so a
            // stored audiogram is expected to carry one when this runs.
            audiogram.UsingInSituCurves = acInSituCurve.HasData () ? true : false;
          }

          break;
      }
    }

    /// <summary>
    /// Sets the Audiogram's UsingInSituCurves property for the specified EarSide
    /// according to whether its AC InSitu curve has data.
    /// </summary>
    /// <param name="side">The side for which an Audiogram's UsingInSituCurves will be set.</param>
    /// <param name="ignoreActiveProductCheck">If TRUE, the Audiogram is updated regardless of the
    /// ActiveProduct.
    /// 
    /// If FALSE, the Audiogram is updated only if there is an InSitu-capable ActiveProduct in Session
    /// for the provided side.</param>
    public static void SetAudiogramToInSitu (EarSide side, bool ignoreActiveProductCheck = false)
    {
      // No side info
      if (side == EarSide.NO_EARS)
      {
        return;
      }

      // For binaural families, we will do the work for the left and right.
      if (side == EarSide.BOTH_EARS)
      {
        InSituManager.SetAudiogramToInSitu (EarSide.LEFT_EAR, ignoreActiveProductCheck);
        InSituManager.SetAudiogramToInSitu (EarSide.RIGHT_EAR, ignoreActiveProductCheck);
        return;
      }
      else if (ignoreActiveProductCheck)
      {
        InSituManager.SetAudiogramToInSitu (side);
        return;
      }

      ActiveProduct ap = Session.Instance.GetActiveProduct (side);

      // With no device on this side and the check not bypassed, the audiogram keeps its current
      // setting.
      if (ap == null)
      {
        return;
      }

      // Estimated thresholds depend on which curve is active, so they are repopulated after the
      // switch.
      InSituManager.SetAudiogramToInSitu (side, ap.ProductStore);

      // Since we switched curve inSitu versus conventional
      // we need to repopulate ET in dB
      ap.PopulateEstimatedThresoldsinDBSPL ();
    }

    public static void SetAudiogramToInSitu (EarSide side, Product product)
    {
      if (EarSide.RIGHT_EAR == side)
      {
        if (InSituManager.IsInsituCapable (product))
        {
          Audiogram audiogram = Session.Instance.Audiograms[EarSide.RIGHT_EAR];

          if (audiogram != null)
          {
            SysCurve acInSituCurve = audiogram.GetInSituACCurve ();
            // In-situ use is turned on only when the stored in-situ AC curve has data, so an empty
            // measurement falls back to conventional.
            audiogram.UsingInSituCurves = acInSituCurve != null && acInSituCurve.HasData () ? true : false;
          }
        }
      }
      if (EarSide.LEFT_EAR == side)
      {
        if (InSituManager.IsInsituCapable (product))
        {
          Audiogram audiogram = Session.Instance.Audiograms[EarSide.LEFT_EAR];

          if (audiogram != null)
          {
            SysCurve acInSituCurve = audiogram.GetInSituACCurve ();
            audiogram.UsingInSituCurves = acInSituCurve != null && acInSituCurve.HasData () ? true : false;
          }
        }
      }
    }

    public static SysCurve GetConventionalCurve (EarSide side)
    {
      if (side == EarSide.BOTH_EARS || EarSide.NO_EARS == side)
      {
        return null;
      }

      Audiogram audiogram = Session.Instance.Audiograms[side];

      if (audiogram != null)
      {
        return audiogram.GetConventionalACCurve ();
      }

      return null;
    }

    public static SysCurve GetInSituACCurve (EarSide side)
    {
      // No InSitu stuff is available if both ears or undefined are specified; must be left or right
      if (side == EarSide.BOTH_EARS || EarSide.NO_EARS == side)
      {
        return null;
      }

      Audiogram audiogram = Session.Instance.Audiograms[side];

      if (audiogram != null)
      {
        return audiogram.GetInSituACCurve ();
      }

      return null;
    }

    #region start & complete

    public static bool ShouldLaunchInSitu()
    { 
      // We don't want to break out of a current -in situ session that is
      // already in progress. Users should have to explicitly cancel or complete
      // their power session before they're prompted for a new one.
      if (InSituInProgress)
      {
        return false;
      }

      // Develop an in situ curve set based on the session
      if (InSituManager.ShouldPromptForInSitu () && InSituManager.PromptForInSitu ())
      {
        return true;
      }

      return false;
    }

    public static void ReStartPrograms()
    {
      ActiveProduct left = Session.Instance.ActiveProductLeft;
      ActiveProduct right = Session.Instance.ActiveProductRight;

      // This will force a full reset of the EVFT (Enhanced Volume Function Tool) curve.
      IsMainAppRestarted = true;

      // Each program is restarted only when its side has a device and a current program.
      if (left != null && left.CurrentProgram != null)
      {
        left.CurrentProgram.Start ();
      }
      if (right != null && right.CurrentProgram != null)
      {
        right.CurrentProgram.Start ();
      }
    }

    #endregion
    public static void ApplyToFitting()
    {
      bool shouldGenerateFallback = false;
      // We should change targets for both ears at the same time
      if (InSituManager.ShouldPromptForTargetsAndGains())
      {
        Cyvezo.Fuse.UI.Popups.Views.PopupDialog dlg = new Cyvezo.Fuse.UI.Popups.Views.PopupDialog(
          Session.Instance,
          ConfigMan.Instance.StrServiceManager,
          PopupDialogs.InSituRecalculate);
        dlg.Owner = Application.Current.MainWindow;
        dlg.ShowDialog();
        if (dlg.DialogResult != null)
        {
          // Only the target-only answer sets the fallback; closing the dialog or answering
          // targets and gains leaves it false.
          shouldGenerateFallback = ((PopUpDialogResults) dlg.DialogResult) == PopUpDialogResults.RecalculateTarget;
        }
      }

      // Take session curves and render the InSitu ETs on the 
      // conventional gain options - used for estimation in the event
      // targets must be regenerated.
      InSituManager.SetAudiogramToInSitu(EarSide.RIGHT_EAR);
      InSituManager.SetAudiogramToInSitu(EarSide.LEFT_EAR);
      Session.Instance.ReGenerateTargets(false, false, false);

      // PTS# 84036: Only fallback if the modal is used to pick a specific
      // target gain choice set.
      if (!shouldGenerateFallback)
      {
        Session.Instance.ReCalculate(EarSide.BOTH_EARS, true);
      }

      // Thresholds and the EVFT are refreshed last, after targets and gains are final.
      InSituManager.ReGenerateEstimatedHearingLoss();
      InSituManager.SetEVFT(EarSide.RIGHT_EAR);
      InSituManager.SetEVFT(EarSide.LEFT_EAR);
    }

    static void SetEVFT(EarSide earSide)
    {
      if (earSide != EarSide.LEFT_EAR && earSide != EarSide.RIGHT_EAR)
      {
        return;
      }
      Audiogram audiogram = Session.Instance.Audiograms[earSide];
      if (audiogram != null)
      {
        ActiveProduct activeProduct = (earSide == EarSide.LEFT_EAR) ? Session.Instance.ActiveProductLeft : Session.Instance.ActiveProductRight;
        if (activeProduct != null)
        {
          foreach (var programSlot in activeProduct.AllSlots)
          {
            // Only active program slots get the EVFT re-initialised from the audiogram.
            if (programSlot.IsActive)
            {
              programSlot.InitializeEVFT(audiogram);
            }
          }
        }
      }
    }

    static void ReGenerateEstimatedHearingLoss()
    {
      if (Session.Instance.ActiveProductLeft != null)
      {
        Session.Instance.ActiveProductLeft.PopulateEstimatedThresoldsinDBSPL ();
      }
      if (Session.Instance.ActiveProductRight != null)
      {
        Session.Instance.ActiveProductRight.PopulateEstimatedThresoldsinDBSPL ();
      }
    }

    /// <summary>
    /// This method only is checked when we want to check if a prompt is required
    /// </summary>
    /// <returns>TRUE if we should prompt BECAUSE neither curve is 0dB</returns>
    static bool ShouldPromptForTargetsAndGains ()
    {
      Audiogram rightAudiogram = Session.Instance.Audiograms[EarSide.RIGHT_EAR];
      Audiogram leftAudiogram = Session.Instance.Audiograms[EarSide.LEFT_EAR];

      // Look up ActiveProducts
      ActiveProduct apLeft = Session.Instance.ActiveProductLeft;
      ActiveProduct apRight = Session.Instance.ActiveProductRight;

      // We should prompt only when the conventional targets are NOT
      // zero.
      // Zero means the convetional curve(s) contains zero data so
      // these targets are not present. In such a case, a prompt
      // would be unnecessary and confusing.
      bool rightZeroDB = rightAudiogram == null || rightAudiogram.IsZeroDBAudiogram();
      bool leftZeroDB = leftAudiogram == null || leftAudiogram.IsZeroDBAudiogram();
      SysCurve rightConventional = InSituManager.GetConventionalCurve(EarSide.RIGHT_EAR);
      SysCurve leftConventional = InSituManager.GetConventionalCurve(EarSide.LEFT_EAR);
      // A device, a non-zero audiogram and conventional data are all needed for a side to prompt;
      // the conventional curve is dereferenced once the audiogram is non-zero.
      bool leftShouldPrompt = (apLeft != null && !leftZeroDB && leftConventional.HasData ());
      bool rightShouldPrompt = (apRight != null && !rightZeroDB && rightConventional.HasData ());
      return leftShouldPrompt || rightShouldPrompt;
    }

    public static void WarnNotConnected ()
    {
      ObjectName title = InSituManager._StrSvcManager.GetString ("7546");
      ObjectName msg = InSituManager._StrSvcManager.GetString ("7547");
      MessageBoxDialog.ShowGeneralMessage (
        InSituManager._StrSvcManager.GetString ("3926"),
        title,
        MessageBoxButtonOptions.OK,
        DialogImages.Warning,
        null,
        msg);
    }

    /// <summary>
    /// These ids match the literals passed to GetString above.
    /// </summary>
    static class LocalStrings
    {
      public const string Title_Cleaning = "5865";
      public const string Caption_Cleaning = "5866";
      public const string Msg_Cleaning = "5891";
      public const string Title_Masking = "5863";
      public const string Caption_Masking = "5892";
      public const string Msg_Masking = "5864";
      public const string Title_UnsavedChanges = "5867";
      public const string Caption_UnsavedChanges = "5868";
      public const string Title_InSitu = "7546";
      public const string Caption_NotConnected = "3926";
      public const string Msg_NotConnected = "7547";
      public const string Title_PerformInsitu = "5869";
      public const string Text_PerformInsitu = "5870";
      public const string Button_NoContinue = "5871";
      public const string Yes = "843";
    }
  }
}
