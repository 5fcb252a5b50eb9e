/*
 * Base class for the fitting handlers. Each handler keeps the FittingFrameWorkAPI that created it
 * and reaches the shared device manager, session and sibling handlers through it, casting the
 * framework's interface-typed properties to their concrete handler classes. Fitting rules and the
 * current program index per ear are static, so every handler instance in the process shares them:
 * CreateFittingRule and SetCurrentProgramIndex write them, and derived handlers read them. Helpers
 * wait on a right/left task pair and map the session brand code to the brand name sent over BLE.
 * Reset and Initialize are no-op hooks that the framework calls on each handler.
 */
#region

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;
using Prism.Events;
using CyveZo.Fuse2.FittingAPI.FittingHandlers;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.XPlatform.HardwareExtensions;
using System.Collections.Concurrent;

#endregion
#pragma warning disable 1591

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
  internal abstract class FittingAPIBase : IDisposable
  {
    private const string BLE_BRAND_FRIENDLY_NAME_RS = "CyveZo";
    private const string BLE_BRAND_FRIENDLY_NAME_BT = "Obrirex";
    private const string BLE_BRAND_FRIENDLY_NAME_IN = "Fenvora";
    private const string BLE_BRAND_FRIENDLY_NAME_DV = "Cytelin";
    private const string BLE_BRAND_FRIENDLY_NAME_ALREZA = "Ralvatia Signature";
    protected const string BLE_FEATURE_ID_BRAND = "Brand";
    protected const int BLE_BRAND_CUSTOM_ID_ALREZA = 2;
    private static readonly short[] _FirstFitFrequencies = { 2000, 3000, 4000 };
    protected static short[] FirstFitFrequencies => _FirstFitFrequencies;
    /// <summary>
    /// Static, so a rule created through one handler replaces the rule that every other handler
    /// sees for that ear.
    /// </summary>
    protected static IFittingRule FittingRuleRight { get; private set; }
    protected static IFittingRule FittingRuleLeft { get; private set; }
    protected static int CurrentRightProgramIndex { get; private set; }
    protected static int CurrentLeftProgramIndex { get; private set; }
    protected FittingFrameWorkAPI FittingFramework { get; private set; }

    /// <summary>
    /// Reads through FittingFramework without a null check, so the framework must be set. Session
    /// below returns null instead when the framework is missing.
    /// </summary>
    protected IDeviceManager DeviceManager
    {
      get { return FittingFramework.DeviceManager; }
    }

    protected CyveZo.Fuse2.Domain.Interfaces.ISession Session
    {
      get { return FittingFramework?.Session; }
    }

    /// <summary>
    /// Direct cast, which throws InvalidCastException if the framework holds a different
    /// implementation of the interface. The same holds for the three properties below.
    /// </summary>
    protected FittingAPIHostHandler HostHandler
    {
      get { return (FittingAPIHostHandler) FittingFramework.HostHandler; }
    }

    protected FittingAPIAccessoriesHandler AccessoriesHandler
    {
      get { return (FittingAPIAccessoriesHandler) FittingFramework.Accessories; }
    }

    protected FittingAPIDomainEventHandler EventHandler
    {
      get { return (FittingAPIDomainEventHandler) FittingFramework.EventHandler; }
    }

    protected FittingAPICrosBiCrosHandler CrosBiCrosHandler
    {
      get { return (FittingAPICrosBiCrosHandler) FittingFramework.CrosBiCrosHandler; }
    }

    internal FittingAPIBase(FittingFrameWorkAPI fittingFrameworkAPI)
    {
      this.FittingFramework = fittingFrameworkAPI;
    }

    protected bool IsSameValue<T>(ref T field, T value)
    {
      return EqualityComparer<T>.Default.Equals(field, value);
    }

    /// <summary>
    /// A side containing both ears sets both indexes to the same value. EarSide.Left alone changes
    /// only the left index.
    /// </summary>
    public virtual void SetCurrentProgramIndex(EarSide side, int programIndex)
    {
      //This function will only set Monaural indexes
      if (side.ContainsSide(EarSide.Left)) {
        CurrentLeftProgramIndex = programIndex;
      }

      if (side.ContainsSide(EarSide.Right)) {
        CurrentRightProgramIndex = programIndex;
      }
    }

    /// <summary>
    /// Returns -1 for any side that is not monaural, and a monaural side other than Right reads the
    /// left index. Example: after SetCurrentProgramIndex(Right, 3), GetCurrentProgramIndex(Right)
    /// gives 3.
    /// </summary>
    protected virtual int GetCurrentProgramIndex(EarSide side)
    {
      var currentProgramIndex = -1;

      if (side.IsMonaural()) {
        if (side == EarSide.Right) {
          currentProgramIndex = CurrentRightProgramIndex;
        }
        else {
          currentProgramIndex = CurrentLeftProgramIndex;
        }
      }

      return currentProgramIndex;
    }

    /// <summary>
    /// Waits for whichever of the two tasks exist, and returns at once when both are null. A
    /// faulted task makes the wait throw, but the finally block still nulls both references, so the
    /// caller never waits on the same tasks twice.
    /// </summary>
    protected void WaitForTasksAndClear(ref Task taskRight, ref Task taskLeft)
    {
      try {
        if (taskRight != null && taskLeft != null) {
          Task.WaitAll(taskRight, taskLeft);
        } else {
          if (taskRight != null) {
            taskRight.Wait();
          }
          if (taskLeft != null) {
            taskLeft.Wait();
          }
        }
      } finally {
        taskRight = null;
        taskLeft = null;
      }
    }

    /// <summary>
    ///   Method returns the respective UIProgramSlotType based on program Index
    ///   5 - Adaptive
    ///   6 - Telecoil Phone
    ///   7 - Telecoil Loop
    ///   default - Ajustable
    /// </summary>
    /// <param name="programIndex">int program index</param>
    /// <returns>The slot typeUIProgramSlotType</returns>
    protected UIProgramSlotType GetSlotTypeBasedOnProgramIndex(int programIndex)
    {
      UIProgramSlotType slotType;

      switch (programIndex) {
        case 5:
          slotType = UIProgramSlotType.Adaptive;
          break;
        case 6:
          slotType = UIProgramSlotType.Telecoil;
          break;
        case 7:
          slotType = UIProgramSlotType.SingleProgram;
          break;
        default:
          slotType = UIProgramSlotType.Adjustable;
          break;
      }

      return slotType;
    }

    /// <summary>
    /// Each call asks the Session for new rules, so Session must be non-null. The results go into
    /// the static fields that all handlers share.
    /// </summary>
    protected void CreateFittingRule(EarSide side)
    {
      if (side.ContainsSide(EarSide.Right)) {
        FittingRuleRight = Session.CreateFittingRule(EarSide.Right);
      }

      if (side.ContainsSide(EarSide.Left)) {
        FittingRuleLeft = Session.CreateFittingRule(EarSide.Left);
      }
    }

    /// <summary>
    /// Brand matching ignores case, so "rs" and "RS" both take the CyveZo path, which may switch to
    /// the Alreza name per side. Any unlisted brand code returns an empty string, and a null Brand
    /// throws on ToUpper.
    /// </summary>
    protected string FormBrandNameFromSession(EarSide side)
    {
      var brandString = string.Empty;
      switch (Session.Brand.ToUpper()) {
        case "RS":
          brandString = GetCyveZoBrandString(side);
          break;
        case "BT":
          brandString = BLE_BRAND_FRIENDLY_NAME_BT;
          break;
        case "IN":
          brandString = BLE_BRAND_FRIENDLY_NAME_IN;
          break;
        case "DV":
          brandString = BLE_BRAND_FRIENDLY_NAME_DV;
          break;
      }
      return brandString;
    }

    /// <summary>
    ///   Destination brand is sent through the protocol to the hearing aid
    ///   Iterate through the session active products and create a destination brand string
    ///   If the first active product for the CyveZo brand has brand id 2, use Alreza as the
    ///   destination brand
    /// </summary>
    /// <param name="side"></param>
    /// <returns></returns>
    private string GetCyveZoBrandString(EarSide side)
    {
      var brandString = BLE_BRAND_FRIENDLY_NAME_RS;

      // Alreza is chosen only when the active product's customer code equals
      // BLE_BRAND_CUSTOM_ID_ALREZA; a missing product or store falls back to CyveZo.
      if (Session.GetActiveProduct(side)?.ProductStore?.CustomerCode == BLE_BRAND_CUSTOM_ID_ALREZA) {
        brandString = BLE_BRAND_FRIENDLY_NAME_ALREZA;
      }

      return brandString;
    }

    /// <summary>
    /// Disposes the event handler owned by the framework, which every handler shares through the
    /// EventHandler property.
    /// </summary>
    public virtual void Dispose()
    {
      EventHandler.Dispose();
    }

    /// <summary>
    /// A completed no-op by default. FittingFrameWorkAPI.Reset awaits each handler's override in
    /// turn.
    /// </summary>
    public virtual Task Reset()
    {
      return Task.CompletedTask;
    }

    public virtual void Initialize()
    {
    }
  }
}
#pragma warning restore 1591
