using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.DomainSupport.Interfaces;
using CyveZo.Fuse.FittingDataSerialization;
using CyveZo.Fuse.FittingRules;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.Config;

namespace CyveZo.Fuse.Domain
{
    /// <summary>
    /// Contains the session data for the fitting.
    /// </summary>
    /// <remarks>
    /// The instance of this object is initialized and saved with the use of the Host in
    /// combination with an XFittingData object. Save to host is done using Session.Save.
    /// Loading from host is done by creating a new instance of XFittingData and byassigning
    /// it to Session.HostFittingData before calling Session.LoadFromHost. The LoadedFromHostEvent
    /// will be raised when the loading completes. This is still in beta, so don't count on it
    /// too much from an API perspective. Call Session.Purge to remove all session data after use.
    /// </remarks>
    public sealed partial class Session : DomainBase, ISession
    {
        #region Public Properties

        #region Gain Clamping

        /// <summary>
        /// Gets or sets a value indicating to use gain clamping or not (shared for both products)
        /// </summary>
        public bool UseGainClamping
        {
            get
            {
                if (this._UseGainClamping == null)
                {
                    PreferenceBool pref = this.FindPreference("DFSGainClampingEnabled") as PreferenceBool;
                    this._UseGainClamping = pref.Value;
                }

                return (bool)this._UseGainClamping;
            }
            set
            {
                try
                {
                    // A null cache always counts as a change, so the first assignment applies
                    // clamping even when the value equals the stored preference.
                    if (this._UseGainClamping == null || (bool)this._UseGainClamping != value)
                    {
                        this._UseGainClamping = value;
                        this.ApplyGainClamping();

                        NotifyChange(_UseGainClampingArgs);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }
            }
        }
        #endregion Gain Clamping

        #region UCL

        /// <summary>
        /// Gets or sets a value indicating to use UCL or not
        /// </summary>
        public bool UseUCL
        {
            get
            {
                if (this._UseUCL == null)
                {
                    PreferenceBool pref = this.FindPreference("UseUCL") as PreferenceBool;
                    this._UseUCL = pref.Value;
                }

                // The preference alone is not enough: it reads true only while either ear has UCL
                // points.
                return (bool)this._UseUCL && this.HasLoudnessDiscomfort;
            }
            set
            {
                // don't do anything if old Value = new value, or old value is not initiated
                // The reGenerateTargets do not need to happen when _UseUCL is null, but should otherwise happen when switching back and forth.
                if ((this._UseUCL == null) || (value != (bool)this._UseUCL))
                {
                    this._UseUCL = value;
                    this.ReGenerateTargets(false, true);
                }

                NotifyChange(_UseUCLArgs);
            }
        }
        #endregion UCL

        /// <summary>
        /// Get or set if one device is connected and one disconnected. This
        /// property is used to check that the client controls does not throw an exception
        /// when one side is disconnected.
        /// </summary>
        public bool IsOneSideConnectedOneSideDisconnected
        {
            get
            {
                return _IsOneSideConnectedOneSideDisconnected;
            }
            set
            {
                _IsOneSideConnectedOneSideDisconnected = value;
                NotifyChange(_IsOneSideConnectedOneSideDisconnectedNotificationArgs);
            }
        }
        /// <summary>
        /// Gets or sets whether Noah audiograms exists
        /// </summary>
        public bool ShowNoahAudiograms { get; set; }
        /// <summary>
        /// Identifies whether the Right tab should show the Noah audiogram
        /// </summary>
        public bool ShouldShowNoahAudiogramRight { get; set; }

        /// <summary>
        /// Identifies whether the Left tab should show the Noah audiogram
        /// </summary>
        public bool ShouldShowNoahAudiogramLeft { get; set; }

        /// <summary>
        /// Gets a list of version information collected by the fitting hosts if available.
        /// </summary>
        public VersionInfoCollection VersionInfoColl
        {
            get
            {
                //request VersionInfo at the first time accessing 
                if (_VersionInfoColl.Count == 0)
                {
                    GetVersionInfo();
                }
                return _VersionInfoColl;
            }
        }
        #endregion Public Properties

        #region Public Methods
        /// <summary>
        /// Gets FuseClientFitting version information.
        /// </summary>
        public VersionInfo GetExecutingAssemblyVersion()
        {            
            VersionInfo vi = null;
            Assembly executingAssembly = Assembly.GetEntryAssembly();
            if (executingAssembly != null)
            {
                AssemblyName assemblyName = executingAssembly.GetName();
                if (assemblyName != null)
                {
                    vi = new VersionInfo(assemblyName.Version);
                }
            }

            return vi;
        }

        /// <summary>
        /// Indicates if the pediatric age correction should be applied.
        /// </summary>
        public bool ShouldApplyPediatricAgeCorrection(bool ignoreCouplerCheck = false)
        {
            bool shouldApplyAgeCorrection = false;

            // AgeInMonths of -1 means unknown age, and no correction is applied. Otherwise it
            // applies from birth up to and including the threshold in PediatricAgeCorrection.
            if (this.Patient != null && this.Patient.AgeInMonths != -1 && this.Patient.AgeInMonths <= this.PediatricAgeCorrection && this.TargetRule != null && this.TargetRule.IsPediatricFitSupported)
            {
                shouldApplyAgeCorrection = true;

                //soft tip coupler (Frau Muller coupler) always needs age correction even if pediatrics is disabled
                if (!ignoreCouplerCheck && this.CouplerType != null)
                {
                    // With the Muller coupler this returns false unless ignoreCouplerCheck is set,
                    // even when the age and rule qualify.
                    if (this.CouplerType.ID == CouplerTypes.Muller.ToString())
                    {
                        shouldApplyAgeCorrection = false;
                    }
                }
            }

            return shouldApplyAgeCorrection;
        }

        /// <summary>
        /// Indicates if the DSL5.0 pediatric age correction should be applied.
        /// </summary>
        public bool ShouldApplyDSL5PediatricAgeCorrection()
        {
            bool shouldApplyAgeCorrection = false;

            if (this.Patient != null && this.Patient.AgeInMonths != -1 && this.Patient.AgeInMonths <= this.PediatricAgeCorrection && this.TargetRule != null && this.TargetRule.IsPediatricFitSupported)
            {
                shouldApplyAgeCorrection = true;
            }

            return shouldApplyAgeCorrection;
        }

        /// <summary>
        /// Gets the pediatric age correction value for targets.
        /// </summary>
        public short PediatricAgeCorrection
        {
            get
            {
                short age = Pediatrics_General_Age_Correction;  //60 is the general value, uses for all but DSL v5.0.

                if (this.FindPreference("PediatricAgeCorrection") != null)
                {
                    age = Convert.ToInt16(this.FindPreference("PediatricAgeCorrection").Value);
                }

                // If we are in a dsl5 context, use 192
                ActiveProduct activeProduct = ActiveProductRight;
                // The right side's fitting rule is preferred; the left is used only when the right
                // product or its rule is missing.
                if (ActiveProductRight == null || ActiveProductRight.FittingRule == null)
                {
                    activeProduct = ActiveProductLeft;
                }
                // Under DSLv5 the DSL5 threshold overrides both the general default and the stored
                // preference.
                if (activeProduct != null && activeProduct.FittingRule != null && activeProduct.FittingRule is DSLv5)
                {
                    age = Pediatrics_DSL5_Age_Correction;
                }

                return age;
            }
        }

        /// <summary>
        /// Gets the app version for to be writen to host
        /// </summary>
        public int AssistAppVersion
        {
            get
            {
                // Zero means not yet computed, so with no entry assembly this is recalculated on
                // every read and stays 0.
                if (this._AssistAppVersion == 0)
                {
                    VersionInfo vi = GetExecutingAssemblyVersion();
                    if (vi != null)
                    {
                        // A nonzero configured value replaces only the major part; minor, build
                        // and revision still come from the entry assembly.
                        this._AssistAppVersion = ConfigMan.Instance.AssistAppVersion;
                        if (this._AssistAppVersion == 0)
                        {
                            this._AssistAppVersion = vi.MajorVersion;
                        }

                        this._AssistAppVersion = this._AssistAppVersion << 24;
                        this._AssistAppVersion += vi.MinorVersion << 16;
                        this._AssistAppVersion += vi.BuildNumber << 8;
                        this._AssistAppVersion += vi.RevisionNumber;
                    }
                }

                return this._AssistAppVersion;
            }
        }

        /// <summary>
        /// Gets the current Private Label code or the default
        /// </summary>
        public short UserPLCode
        {
            get
            {
                short pl = 0;

                if (!this.IgnorePrivateLabelCheck && (bool)Instance.FindPreference("UsePLCode").Value)
                {
                    pl = Convert.ToInt16(Instance.FindPreference("PLCode").Value);
                }

                return pl;
            }
        }

        /// <summary>
        /// Get whether InitialPreference had 65 InputLevel
        /// </summary>
        public bool? DidInitialPreferenceHas65InputLevel
        {
            get
            {
                return _DidInitialPreferenceHas65InputLevel;
            }
        }


        /// <summary>
        /// Sets initial preferences.
        /// </summary>
        /// <remarks>
        /// This method is in beta. If a patient-neutral or a default parameter is introduced in the preference document, it needs to be added
        /// here. If it is not a session parameter, the PreferenceManager's method should be called, that for example sets it on the fitting rule.
        /// </remarks>
        public void SetInitialPreferences()
        {
            PreferenceEnum prefLoader = this.FindPreference("PreferFitting") as PreferenceEnum;

            // This is recorded only once per session, so later preference changes do not alter the
            // initial answer.
            if (prefLoader != null && !_DidInitialPreferenceHas65InputLevel.HasValue)
            {
                _DidInitialPreferenceHas65InputLevel = (prefLoader.DefaultValue.ID == "ThreePowerBands_506580");
            }

            PreferenceBool pediatric = this.FindPreference("IsPediatricFittingEnabled") as PreferenceBool;

            // also need to check if the mode was set previously.
            this.IsPediatricFittingModeEnabled = (pediatric != null) ? pediatric.Value : false;
        }

        /// <summary>
        /// This property is used to determine whether or not to show Input Level 65 dB for FSL fitting. 
        /// 1. Show input level 65 If none of products connected or product are discintected at first launch which caused they don't have any input level.
        /// 2. The input level 65 is available if the product contained input level 65 is connected
        /// </summary>
        public bool ShowInputLevel65
        {
            get
            {
                // A three-band 50/65/80/85 default always shows 65 dB, before any product check.
                if (this.FittingRuleManager.DefaultPowerBandConfiguration == PowerBands.ThreePowerBands_50658085)
                {
                    return true;
                }
                else if ( (this.ActiveProductLeft != null && !this.ActiveProductLeft.InputLevels.Contains(InputLevels.DB65)) ||
                          (this.ActiveProductRight != null && !this.ActiveProductRight.InputLevels.Contains(InputLevels.DB65)) ||
                          Instance.LoadFactoryPresets)
                {
                    // Active products that do not have IP65 inputlevel eventually disables 65 capability.
                    return false;
                }
                else
                {
                    bool showInputLevel65 = false;
                    // When neither product lacks 65 dB, a five-band product on either side shows
                    // it. Otherwise it depends on the initial preference and, if any product is
                    // present, on at least one of them offering 65 dB.
                    if ( (this.ActiveProductLeft != null && this.ActiveProductLeft.PowerBands == PowerBands.All) ||
                         (this.ActiveProductRight != null && this.ActiveProductRight.PowerBands == PowerBands.All) )
                    {
                        showInputLevel65 = true;
                    }
                    else if (this._DidInitialPreferenceHas65InputLevel.HasValue && this._DidInitialPreferenceHas65InputLevel == true)
                    {
                        showInputLevel65 = this._DidInitialPreferenceHas65InputLevel.Value;
                        bool isInputLevel65Connected = (this.ActiveProductLeft != null && this.ActiveProductLeft.InputLevels.Contains(InputLevels.DB65)) ||
                                                       (this.ActiveProductRight != null && this.ActiveProductRight.InputLevels.Contains(InputLevels.DB65));

                        // There should be connected device if this is an actual fitting. If FL, there will be one connected product and another null
                        // This is to consider the Fitting launch and disconnect at the beginning.
                        // In case of FL, if one device is connected and it has the IP65, show it.
                        if ((this.ActiveProductLeft == null && this.ActiveProductRight == null) && showInputLevel65 || showInputLevel65 && isInputLevel65Connected)
                        {
                            showInputLevel65 = true;
                        }
                        else
                        {
                            showInputLevel65 = false;
                        }
                    }

                    return showInputLevel65;
                }
            }
        }

        /// <summary>
        /// Gets or sets the FitPageViewMode which defines the current fit page mode (eg FSL, AG).
        /// </summary>
        public FitPageViewMode CurrentFitPageViewMode
        {
            get
            {
                return _CurrentFitPageMode;
            }
            set
            {
                if (_CurrentFitPageMode != value)
                {
                    _CurrentFitPageMode = value;
                    NotifyChange("CurrentFitPageViewMode");
                }
            }
        }

        public ActiveProduct ActiveProductLeft
        {
            get
            {
                return GetActiveProduct(EarSide.LEFT_EAR);
            }
        }

        public ActiveProduct ActiveProductRight
        {
            get
            {
                return GetActiveProduct(EarSide.RIGHT_EAR);
            }
        }

        public bool RightProductActivated
        {
            get
            {
                return ActiveProductsMap.ContainsKey(EarSide.RIGHT_EAR) && ActiveProductsMap[EarSide.RIGHT_EAR] != null;
            }
            set
            {
                NotifyChange(_RightProductActivated);
            }
        }

        public bool LeftProductActivated
        {
            get
            {
                return ActiveProductsMap.ContainsKey(EarSide.LEFT_EAR) && ActiveProductsMap[EarSide.LEFT_EAR] != null;
            }
            set
            {
                NotifyChange(_LeftProductActivated);
            }
        }

        public ActiveProduct TempActiveProductLeft
        {
            get
            {
                return _TempActiveProductLeft;
            }
            set
            {
                _TempActiveProductLeft = value;
            }
        }

        public ActiveProduct TempActiveProductRight
        {
            get
            {
                return _TempActiveProductRight;
            }
            set
            {
                _TempActiveProductRight = value;
            }
        }

        /// <summary>
        /// Returns true if a synchronization is possible. In other words a product is connected and
        /// there is no calibration going on and it is not a service fit.
        /// </summary>
        public bool CanSynchronize
        {
            get
            {
                return !this.IsReadingFromDevice &&
                        !IsCalibrating &&
                        Mode == FittingMode.NormalFittingMode;
            }
        }

        public bool IsMonauralToBinaural()
        {
            if (IsBinaural)
            {
                return false;
            }

            if (LeftProductActivated && ActiveProductLeft.IsConnected)
            {
                return true;
            }

            if (RightProductActivated && ActiveProductRight.IsConnected)
            {
                return true;
            }

            return false;
        }

        public bool IsBinaural
        {
            get
            {
                return LeftProductActivated && RightProductActivated;
            }
        }

        public bool IsCompModeSelected { get; set; }

        private bool HasValidAudiogramPoints (EarSide earSide, AudiogramCurves audCurve)
        {
            SysCurve sysCurve = null;
            if (Audiograms != null && Audiograms.ContainsKey(earSide) && Audiograms[earSide] != null) {
                switch (audCurve) {
                    case AudiogramCurves.AirConduction:
                        sysCurve = Audiograms [earSide].AirConduction;
                        break;
                    case AudiogramCurves.BoneConduction:
                        sysCurve = Audiograms [earSide].BoneConduction;
                        break;
                    case AudiogramCurves.LoudnessDiscomfortLevel:
                        sysCurve = Audiograms [earSide].LoudnessDiscomfort;
                        break;
                }
            }

            return sysCurve != null && sysCurve.AssignedFrequencies.Any ();
        }

        /// <summary>
        /// Gets if there is BC data in the targets
        /// </summary>
        public bool HasBoneConduction
        {
            get
            {
                return this.HasBoneConductionLeft || this.HasBoneConductionRight;
            }
        }

        /// <summary>
        /// Gets if there is UCL data in targets
        /// </summary>
        public bool HasLoudnessDiscomfort
        {
            get
            {
                return this.HasLoudnessDiscomfortRight || this.HasLoudnessDiscomfortLeft;
            }
        }

        /// <summary>
        /// Gets if there is UCL data in the targets
        /// </summary>
        public bool HasLoudnessDiscomfortLeft
        {
            get
            {
                return HasValidAudiogramPoints (EarSide.LEFT_EAR, AudiogramCurves.LoudnessDiscomfortLevel);
            }
        }

        /// <summary>
        /// Gets if there is UCL data in the targets
        /// </summary>
        public bool HasLoudnessDiscomfortRight
        {
            get
            {
                return HasValidAudiogramPoints(EarSide.RIGHT_EAR, AudiogramCurves.LoudnessDiscomfortLevel);
            }
        }

        /// <summary>
        /// Gets if there is BC data in the targets
        /// </summary>
        public bool HasBoneConductionLeft
        {
            get
            {
                return HasValidAudiogramPoints (EarSide.LEFT_EAR, AudiogramCurves.BoneConduction);
            }
        }

        /// <summary>
        /// Gets if there is BC data in the targets
        /// </summary>
        public bool HasBoneConductionRight
        {
            get
            {
                return HasValidAudiogramPoints(EarSide.RIGHT_EAR, AudiogramCurves.BoneConduction);
            }
        }

        /// <summary>
        /// Checks if there are connected products. 
        /// </summary>
        /// <returns>true if there at least is one connected device.</returns>
        public bool HasConnectedProducts()
        {
            if ((this.ActiveProductLeft != null && this.ActiveProductLeft.IsConnected) ||
                (this.ActiveProductRight != null && this.ActiveProductRight.IsConnected))
            {
                return true;
            }

            return false;
        }

        public DirtyFlagMeasurementData MeasurementDataDirtyFlag
        {
            get
            {
                return this._MeasurementDataDirtyFlag;
            }
            set
            {
                if (value != this._MeasurementDataDirtyFlag)
                {
                    this._MeasurementDataDirtyFlag = value;
                }
            }
        }

        /// <summary>
        /// Saves the information to the Host.
        /// </summary>
        /// <returns></returns>
        public bool SaveToHost()
        {
            // Any previous host container is dropped and rebuilt, so each save serializes from the
            // current session state only.
            if (HostFittingData != null)
            {
                HostFittingData.FittingData = null;
                HostFittingData = null;
            }

            HostFittingData = new XFittingData();
            HostFittingData.FittingData = new FittingData();

            FittingData fittingData = HostFittingData.FittingData;

            if (fittingData != null)
            {
                // An existing save timestamp is kept, and only a first save stamps the current UTC
                // time.
                if (!this.TimestampSave.HasValue)
                { 
                    this.TimestampSave = DateTimeOffset.UtcNow;
                }

                fittingData.ActiveProducts.Clear ();
                foreach (var kvp in this.ActiveProductsMap)
                {
                    // Sides with no product are skipped, so a monaural fitting saves one element.
                    if (kvp.Value != null)
                    {
                        CyveZo.Fuse.FittingDataSerialization.ActiveProductElement productElement = DataConversions.ToActiveProductElement(kvp.Value, this);
                        fittingData.ActiveProducts.Add(productElement);
                    }
                }

                if (fittingData.Others == null)
                {
                    fittingData.Others = new Others ();
                }
                DataConversions.CreateOthersElement(this, fittingData.Others);

                if (fittingData.Questions == null)
                {
                    fittingData.Questions = new Questions ();
                }

                DataConversions.CreateQuestions(this, fittingData.Questions, ConfigMan.Instance.StrServiceManager.GetCurrentCultureID ());

                HostFittingData.Serialize ();
            }

            // Dirty flags and host timestamps change only after the host reports success; a failed
            // save leaves the session marked unsaved.
            if (this.Host.Save())
            {
                // synchronize host state with clean state
                Instance.TimestampHostData = Instance.TimestampSave;
                this.IsHostBinaural = this.IsBinaural;

                Instance.ClearAllDirtyFlags (DirtyFlag.UnSaved);

                if (HostSavedEvent != null)
                {
                    HostSavedEvent.Invoke ();
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Loads audiograms from Host.
        /// </summary>
        public void LoadAudiogramsFromHost()
        {
            this.ToggleAudiogramEventListeners(true);

            // Load from host.
            if (this.Host.LoadAudiograms())
            {
                // The audiogram data are clean after Load.
                ((DirtyFlagImpl)this.Audiograms[EarSide.LEFT_EAR]).IsHostDirty = false;
                ((DirtyFlagImpl)this.Audiograms[EarSide.RIGHT_EAR]).IsHostDirty = false;
            }

            this.ToggleAudiogramEventListeners(false);
        }

        /// <summary>
        /// Can only load if all has LoadStatus == Successful
        /// </summary>
        /// <returns></returns>
        public bool CanLoadFromHost()
        {
            bool load = false;
            if (HostFittingData != null && HostFittingData.FittingData != null)
            {
                // Loading needs at least one product ID, and neither ID may belong to a hidden or
                // unknown product.
                load = (!(String.IsNullOrEmpty(HostFittingData.LeftProductID) && String.IsNullOrEmpty(HostFittingData.RightProductID))
                        && (!this.DoNotDisplay(HostFittingData.LeftProductID) && !this.DoNotDisplay(HostFittingData.RightProductID)));

            }

            return load;
        }

        private bool DoNotDisplay(string productId)
        {
            bool displayFlag = false;
            Product product = null;

            if (!String.IsNullOrWhiteSpace(productId))
            {
                product = Product.GetProductById(productId);
                if (product == null)
                {
                    // An ID that is not found is retried through its replacing product. If that
                    // also fails, the product is treated as hidden and loading is refused.
                    product = Product.GetProductById(Product.GetReplacingProductId(productId));
                }
                if (product != null)
                {
                        displayFlag = (product.DisplayMode == ProductSelectionDisplayMode.DoNotDisplay);
                }
                else
                {   //product is null even with replacement id.  Hard fail. 
                    displayFlag = true;
                }
            }

            return displayFlag;
        }

        /// <summary>
        /// Handle Hearing instruments options for basic fitting.  
        /// </summary>
        private void HandlePediatricHearingInstrumentsOptions()
        {
            if (this.ClientFittingMode != ClientFittingMode.Advanced)
            {
                if (this.ActiveProductLeft != null)
                {
                    this.ActiveProductLeft.ProcessHearingInstrumentOptionsForPediatrics();
                }

                if (this.ActiveProductRight != null)
                {
                    this.ActiveProductRight.ProcessHearingInstrumentOptionsForPediatrics();
                }
            }
        }

        /// <summary>
        /// Initialize params the params after the products have been loaded from host.
        /// </summary>
        public void InitializeParamsAfterLoadFromHost()
        {
            try
            {
                this.ToggleAudiogramEventListeners(false);
                this.TogglePatientEventListeners(false);

                if (!CanLoadFromHost())
                {
                    InitializeClientFittingMode();
                }

                SynchronizePrograms();

                // Synchronizing the adjustment values
                foreach (var kvp in this.ActiveProductsMap)
                {
                    if (kvp.Value != null)
                    {
                        // Reset global program features.
                        kvp.Value.ResetGlobalProgramFeatures();

                        // re-enforce SD to match GA with the updated Feature values.
                        if (kvp.Value.IsSatisfyEnabled)
                        {
                            kvp.Value.IsSatisfyEnabled = kvp.Value.IsSatisfyEnabled;
                        }
                    }
                }

                // Temporary value which represents the value which was before target has been generated.
                if (LeftProductActivated)
                {
                    // The left side's first program supplies the rule when both sides are active.
                    TargetRule = ActiveProductLeft.AvailablePrograms.First().Program.RuleInfo;
                }
                else if (RightProductActivated)
                {
                    TargetRule = ActiveProductRight.AvailablePrograms.First().Program.RuleInfo;
                }

                AutoRelateManager.Instance.Initialize();

                this.IsHostBinaural = this.IsBinaural;

                // Set Bass visibility/availabilty
                this.BassController.EvaluateBassAvailability();

                // We are done loading
                this.IsLoadingFromHost = false;

                UpdateInitFree();
            }
            finally
            {
                // Restore synch.
                if (this.IsProgramHandlingSuspended)
                {
                    this.IsProgramHandlingSuspended = false;
                }

                // raise loaded event
                if (this.HostLoaded != null)
                {
                    // HostLoaded is always raised on the main thread, marshalled there if needed.
                    if (!CyveZo.Fuse.Common.ThreadManager.MainThread.CheckAccess())
                    {
                        CyveZo.Fuse.Common.ThreadManager.MainThread.Invoke(this.HostLoaded, new object[] { this, null});
                    }
                    else
                    {
                        this.HostLoaded.Invoke(this, null);
                    }
                    base.ClearAllDirtyFlags(DirtyFlag.UnSaved);
                    this.MeasurementDataDirtyFlag = DirtyFlagMeasurementData.DF_NONE;
                }
            }
        }

        /// <summary>
        /// This initializes the IsPediatricFittingModeEnabled property according to 
        /// preferences ONLY the first time around.  This avoids trashing the users
        /// preference whenever new fittings are done.
        /// </summary>
        private void InitializePediatricModeAvaliabilty()
        {
            // The preference is read only while the mode is off, so a mode already enabled in this
            // session is kept across new fittings.
            if (!this._IsPediatricFittingModeEnabled)
            {
                PreferenceBool pediatric = this.FindPreference("IsPediatricFittingEnabled") as PreferenceBool;
                this._IsPediatricFittingModeEnabled = (pediatric != null) ? pediatric.Value : false;
            }
        }


        /// <summary>
        /// Loads the session from the host. Raises an event when it is done.
        /// </summary>
        public bool LoadFromHost()
        {
            bool loadSuccess = false;
            try
            {
                //Refresh user preference data from config file.  Within a fitting, the IsPediatricFittingEnabled
                //setting should behave as if it has been moved from preferences to instrument settings.  
                ConfigMan.Instance.LoadPediatricPreferenceData();
                this.InitializePediatricModeAvaliabilty();

                this.IsLoadingFromHost = true;
                if (!CanLoadFromHost())
                {
                    InitializeClientFittingMode();
                }

                if (this.FittingRuleProperties == null)
                {
                    this.FittingRuleProperties = new FittingRuleProperties(this);
                    this.ToggleFittingRulePropEventListeners(true);
                }

                // Program handling stays suspended until InitializeParamsAfterLoadFromHost runs
                // its finally block.
                this.IsProgramHandlingSuspended = true;

                this.ToggleAudiogramEventListeners(true);
                this.TogglePatientEventListeners(true);

                if (this.Host.Load())
                {
                    loadSuccess = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return loadSuccess;
        }

        private void ToggleAudiogramEventListeners(bool attach)
        {
            // Detaching first keeps repeated attach calls from subscribing the handler twice.
            this._Audiograms.AudiogramChanged -= this.AudiogramsChanged;
            if (attach)
            {
                this._Audiograms.AudiogramChanged += this.AudiogramsChanged;
            }
        }

        private void AudiogramsChanged(object sender, AudiogramChangeEventArgs e)
        {
            // Only additions are handled; a newly added ear with an active product but no
            // conventional AC data triggers the zero-audiogram handling.
            if (e.Action != System.ComponentModel.CollectionChangeAction.Add)
            {
                return;
            }

            EarSide side = e.Side;
            if (this.ActiveProductsMap.ContainsKey(side) && this.ActiveProductsMap[side] != null
                && this.Audiograms[side] != null && !this.Audiograms[side].GetConventionalACCurve().HasData())
            {
                this.OnZeroAgChanged();
            }
        }

        public void ClearAndSetCachedUsingInSituCurves(EarSide side, bool value)
        {
            if (side.IsMonaural())
            {
                if (CachedUsingInSituCurves.ContainsKey(side))
                {
                    // The entry is removed first because SetCachedUsingInSituCurves uses Add,
                    // which throws on an existing key. Both sides are only cleared, not set.
                    CachedUsingInSituCurves.Remove(side);
                }
                SetCachedUsingInSituCurves(side, value);
            }
            else if (side == EarSide.BOTH_EARS)
            {
                CachedUsingInSituCurves.Clear();
            }
        }

        public void SetCachedUsingInSituCurves(EarSide side, bool value)
        {
            if (side.IsMonaural())
            {
                // Add throws if the side is already cached; ClearAndSetCachedUsingInSituCurves
                // avoids that.
                CachedUsingInSituCurves.Add(side, value);
            }
            else if (side == EarSide.BOTH_EARS)
            {
                SetCachedUsingInSituCurves(EarSide.LEFT_EAR, value);
                SetCachedUsingInSituCurves(EarSide.RIGHT_EAR, value);
            }
        }

        public void GetCachedUsingInSituCurves()
        {
            if (Audiograms[EarSide.RIGHT_EAR] != null && CachedUsingInSituCurves.ContainsKey(EarSide.RIGHT_EAR))
            {
                Audiograms[EarSide.RIGHT_EAR].UsingInSituCurves = CachedUsingInSituCurves[EarSide.RIGHT_EAR];
            }
            if (Audiograms[EarSide.LEFT_EAR] != null && CachedUsingInSituCurves.ContainsKey(EarSide.LEFT_EAR))
            {
                Audiograms[EarSide.LEFT_EAR].UsingInSituCurves = CachedUsingInSituCurves[EarSide.LEFT_EAR];
            }
        }
        /// <summary>
        /// This method determines whether the devices connected are wireless.
        /// This is used to determine whether to give error messages that the devices must or cannot be
        /// synchronized.
        /// </summary>
        /// <returns> returns true if wireless devices are connected</returns>
        public bool HasWirelessProductsConnected()
        {
            bool hasWireless = false;
            IEnumerable<ActiveProduct> actProds = from ap in this.ActiveProductsMap.Values where ap != null select ap;

            if (actProds.Any(ap => ap.IsWireless == true && ap.IsConnected == true))
            {
                hasWireless = true;
            }

            return hasWireless;
        }

        /// <summary>
        /// This method checks to see if there is a recommnded target based on the measurement.
        /// </summary>
        /// <param name="side">Side of the HI to look at.</param>
        /// <param name="product">Product from device.</param>
        /// <returns> The recommended calibration</returns>
        public string GetRecommendedReconfiguration(EarSide side, CyveZo.Fuse.DomainSupport.Interfaces.IProduct product)
        {
            string RecommendedReconfig = String.Empty;
            Product fuseproduct = (Product)product;

            if (side != EarSide.BOTH_EARS && side != EarSide.NO_EARS && fuseproduct != null)
            {
                // A missing, empty or all-zero audiogram gives no recommendation, so the band
                // averages below are never computed from absent thresholds.
                if (Audiograms[side] == null || !Audiograms[side].HasACData() || Audiograms[side].IsZeroDBAudiogram())
                    return RecommendedReconfig;

                SysCurve TempACAudgram = Audiograms[side].AirConduction;
                if (TempACAudgram != null)
                {

                    // RIE
                    string itype = fuseproduct.FormFactorType.OriginalString;
                    bool RIEType = itype.Equals(CyveZo.Fuse.Common.FormFactorTypes.RIE.ToString());

                    // Each band is the integer mean of air-conduction thresholds at fixed
                    // frequencies; the cast to int runs before the divide, so results truncate
                    // toward zero. Example: 250 Hz = 45 and 500 Hz = 50 give LowFreq (95)/2 = 47.
                    int LowFreq = (int)(TempACAudgram[250.0] + TempACAudgram[500.0]) / 2;
                    int MidFreq = (int)(TempACAudgram[500.0] + TempACAudgram[1000.0] + TempACAudgram[2000.0]) / 3;
                    int HighFreq = (int)(TempACAudgram[1000.0] + TempACAudgram[2000.0] + TempACAudgram[4000.0]) / 3;
                    // For RIE devices a calibration is only recommended if the product lists a
                    // conversion to that target; a LowFreq of 41 to 44, or 44 or less with no
                    // earlier branch matching, yields an empty string.
                    if (RIEType)
                    {             
                        //if the audiogram is 40
                        if (LowFreq < 41)
                        {
                            //reconfigue if original device has high power open cal
                            if (fuseproduct.DefaultDeviceCalibrationValue != "NormalPowerOpen")
                            {
                                // NormalPowerOpen is preferred; LowPowerLowNoiseOpen is the
                                // fallback, and an empty string is returned when neither
                                // conversion exists.
                                bool lowPowerCand = fuseproduct.Conversions.Find(pc => pc.Target.DefaultDeviceCalibrationValue == CyveZo.Fuse.Common.CalibrationModes.LowPowerLowNoiseOpen.ToString()) != null;
                                RecommendedReconfig = fuseproduct.Conversions.Find(pc => pc.Target.DefaultDeviceCalibrationValue == CyveZo.Fuse.Common.CalibrationModes.NormalPowerOpen.ToString()) != null ?
                                                 CyveZo.Fuse.Common.CalibrationModes.NormalPowerOpen.ToString() : lowPowerCand ? CyveZo.Fuse.Common.CalibrationModes.LowPowerLowNoiseOpen.ToString() : String.Empty;
                            } 
                        }
                        else if (LowFreq > 44 && HighFreq <= 84)
                        {
                            //reconfigue if original device has high power closed cal or normal power open
                            if (fuseproduct.DefaultDeviceCalibrationValue != "NormalPowerClosed")
                            {
                                // NormalPowerClosed is preferred over LowPowerLowNoiseClosed, in
                                // the same way as the open case above.
                                bool lowPowerCand = fuseproduct.Conversions.Find(pc => pc.Target.DefaultDeviceCalibrationValue == CalibrationModes.LowPowerLowNoiseClosed.ToString()) != null;
                                RecommendedReconfig = fuseproduct.Conversions.Find(pc => pc.Target.DefaultDeviceCalibrationValue == CalibrationModes.NormalPowerClosed.ToString()) != null ?
                                                 CalibrationModes.NormalPowerClosed.ToString() : lowPowerCand ? CalibrationModes.LowPowerLowNoiseClosed.ToString() : String.Empty;
                            } 
                        }
                        else if (LowFreq > 44 && HighFreq > 84)
                        {
                            // reconfigure if original device does not have HighPowerClosed
                            if (fuseproduct.Conversions.Find(pc => pc.Target.DefaultDeviceCalibrationValue == CalibrationModes.HighPowerClosed.ToString()) != null)
                            {
                                RecommendedReconfig = CalibrationModes.HighPowerClosed.ToString();
                            }
                           
                        }
                        else
                        {
                            RecommendedReconfig = String.Empty;
                        }
                    }
                    else // non-RIE 
                    {
                        // Non-RIE devices always get a recommendation without checking the
                        // product's conversions. The branch order matters: a LowFreq under 41 wins
                        // before the MidFreq check is ever reached.
                        if (LowFreq < 41)
                        {
                            RecommendedReconfig = CalibrationModes.NormalPowerOpen.ToString();
                        }
                        else if (LowFreq > 44 && HighFreq > 70)
                        {
                            RecommendedReconfig = CalibrationModes.HighPowerClosed.ToString();
                        }
                        else if (MidFreq > 84)
                        {
                            RecommendedReconfig = CalibrationModes.HighPowerOpen.ToString();
                        }
                        else
                        { 
                            RecommendedReconfig = CalibrationModes.NormalPowerClosed.ToString(); 
                        }       
                    }
                }
            }
            return RecommendedReconfig;
        }

        /// <summary>
        /// Gets the side(s) that are connected
        /// </summary>
        /// <returns> The EarSide of the values that are connected.</returns>
        public EarSide GetConnectedSide()
        {
            EarSide connectedSide = EarSide.NO_EARS;

            if (this.RightProductActivated && this.ActiveProductRight.IsConnected)
            {
                connectedSide = connectedSide.GetCombinedSide(EarSide.RIGHT_EAR);
            }

            if (this.LeftProductActivated && this.ActiveProductLeft.IsConnected)
            {
                connectedSide = connectedSide.GetCombinedSide(EarSide.LEFT_EAR);
            }

            return connectedSide;
        }

        /// <summary>
        /// Gets the sides that are disconnected.
        /// </summary>
        /// <returns>The EarSide of values that are disconnected</returns>
        public EarSide GetDisconnectedSide()
        {
            EarSide disconnectedSide = EarSide.NO_EARS;

            // Sides that hold only device information do not count as disconnected.
            if (this.RightProductActivated && !this.ActiveProductRight.IsConnected
                && this.ActiveProductRight.State != ActiveProductState.DeviceInformationLoadedOnly)
            {
                disconnectedSide = disconnectedSide.GetCombinedSide(EarSide.RIGHT_EAR);
            }

            if (this.LeftProductActivated && !this.ActiveProductLeft.IsConnected
                && this.ActiveProductLeft.State != ActiveProductState.DeviceInformationLoadedOnly)
            {
                disconnectedSide = disconnectedSide.GetCombinedSide(EarSide.LEFT_EAR);
            }

            return disconnectedSide;
        }

        /// <summary>
        /// Check device(s) MFI Algo compatibility to see if they can be fit together
        /// </summary>
        /// <param name="productLeft">Left device</param>
        /// <param name="productRight">Right device</param>
        /// <returns>CanFitBinaural value which represents compatibility level</returns>
        public CanFitBinaural CanDevicesBeFitBinaurally(Product productLeft, Product productRight)
        {
            CyveZo.Fuse.Common.CanFitBinaural canFitBinaural = CyveZo.Fuse.Common.CanFitBinaural.OK;

            if (productLeft != null && productRight != null)
            {
                string baseAlgoPackageL = GetBaseAlgoPackage(productLeft.AlgoPackage);
                string baseAlgoPackageR = GetBaseAlgoPackage(productRight.AlgoPackage);

                // Variant packages fold to their base name, so P52 and P57 count as the same
                // family; unknown names compare as they stand.
                if (baseAlgoPackageR != baseAlgoPackageL)
                {
                    canFitBinaural = CyveZo.Fuse.Common.CanFitBinaural.MonauralBothDeviceSelected;
                }
                else
                {
                    // The checks run in order and later ones overwrite earlier ones, so a MFI
                    // support-level mismatch outweighs accessory and wireless differences.
                    if ((productLeft.IsWireless && !productRight.IsWireless) || (productRight.IsWireless && !productLeft.IsWireless))
                    {
                        canFitBinaural = CyveZo.Fuse.Common.CanFitBinaural.MisMatchWireless;
                    }

                    if (productLeft.IsWireless && productRight.IsWireless && (!HasSameAccessories(productLeft, productRight)))
                    {
                        canFitBinaural = CyveZo.Fuse.Common.CanFitBinaural.MisMatchAccessories;
                    }

                    if (productLeft.MFISupportLevel != productRight.MFISupportLevel)
                    {
                        canFitBinaural = CyveZo.Fuse.Common.CanFitBinaural.MisMatchMFI;
                    }
                }
            }

            return canFitBinaural;
        }
        private string GetBaseAlgoPackage(string tempName)
        {
            switch (tempName)
            {
                case "P2": return "P2";
                case "P22": return "P2";
                case "P3": return "P3";
                case "P32": return "P3";
                case "P33": return "P3";
                case "P5": return "P5";
                case "P52": return "P5";
                case "P53": return "P5";
                case "P54": return "P5";
                case "P55": return "P5";
                case "P56": return "P5";
                case "P57": return "P5";
                default: return tempName;
            }
        }

        /// <summary>
        /// Determines if device communication(s) can be made based on the side connected/simulated
        /// </summary>
        /// <returns>bool, whether reading devices is permitted</returns>
        public bool CanReadDevices()
        {
            bool canRead = false;
            // Reading needs at least one connected side and is refused when one side is connected
            // and the other simulated.
            if ((GetConnectedSide() != EarSide.NO_EARS) && !IsOneSideConnectedOneSideSimulated(EarSide.BOTH_EARS))
            {
                canRead = true;
            }
            return canRead;
        }
        #endregion Public Methods
    }
}
