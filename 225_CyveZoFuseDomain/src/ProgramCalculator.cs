/*
 * Keeps a product's program slots consistent with its limits and environments. It clamps the slot
 * count, gives each slot its own copies of the shared environments, hides environments whose
 * required features are missing, and limits which slots may show DAI environments. Slots left with
 * no available environment are then removed. The IsSuspended flag guards every pass: setting it
 * detaches the handlers for slot, program, environment and feature changes, and clearing it
 * attaches them again. Each pass's own edits therefore do not set off the handlers again. Event
 * handlers run the needed subset of passes, while Synchronize and ApplyAllRestrictions run all of
 * them in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.Domain
{
    /// <summary>
    /// Holds the slot collection it works on, plus accessory programs for a non-virtual product,
    /// and listens to them until suspended or disposed.
    /// </summary>
    public class ProgramCalculator : IDisposable
    {
        #region Fields

        /// <summary>
        /// Local half of the suspension state; the IsSuspended getter also takes in session-wide
        /// suspension and the product's DataLoaded flag.
        /// </summary>
        private bool _IsSuspended;
        private ActiveProduct _CurrentActiveProduct;

        #endregion Fields

        #region Properties
        /// <summary>
        /// Stays null for a virtual product, so every use checks for null first.
        /// </summary>
        private ProgramSlots AccessoryPrograms { get; set; }

        private ProgramSlots Slots { get; set; }

        public bool IsSuspended 
        {
            get 
            { 
                // Reports suspended if any one of the three sources is set, so clearing the local
                // flag alone does not resume handling while the session is suspended or data is
                // not loaded.
                return (_IsSuspended ||
                    Session.Instance.IsProgramHandlingSuspended ||
                    // Added the condition for Virtual test because the VirtualPrograms doesn't get its DataLoaded flag enabled
                    !_CurrentActiveProduct.DataLoaded);
            }

            // Every assignment re-evaluates the subscriptions, even when the value is unchanged;
            // this is how each pass detaches and reattaches the handlers.
            set { _IsSuspended = value; EvaluateCalculatorListeners(); }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// A virtual product works on VirtualPrograms and has no accessory programs; otherwise
        /// AvailablePrograms and AccessoryPrograms are used.
        /// </summary>
        public ProgramCalculator(ActiveProduct ap, bool isVirtual)
        {
            _CurrentActiveProduct = ap;
            
            if (isVirtual)
            {
                Slots = ap.VirtualPrograms;
            }
            else
            {
                Slots = ap.AvailablePrograms;
                AccessoryPrograms = ap.AccessoryPrograms;
            }

            // Attaches listeners only when not already suspended, for example when product data is
            // loaded; Synchronize evaluates them again later.
            EvaluateCalculatorListeners();
        }

        #endregion Constructors

        #region Event Handlers

        private void OnProgramEnvironmentChanged(object sender, EventArgs<Environment, Environment> e)
        {
            // Returns early so that environment changes made inside a restriction pass are not
            // handled again.
            if (IsSuspended)
                return;

            try
            {
                IsSuspended = true;

                ProgramSlot ps = sender as ProgramSlot;
                // Inactive slots do not affect the relative DAI restrictions, so their environment
                // changes are ignored.
                if (ps != null && ps.IsActive)
                {
                    ApplyRelativeSlotRestrictions();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // Clearing the flag also reattaches the listeners, even after a handled exception.
                IsSuspended = false;
            }
        }

        private void OnSlotsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsSuspended)
                return;

            switch (e.PropertyName)
            {
                // Only a change to MaxSlots starts a full pass; every other property name is
                // ignored.
                case "MaxSlots":

                    try
                    {
                        IsSuspended = true;

                        ApplyAllRestrictions();
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.HandleException(ex);
                    }
                    finally
                    {
                        IsSuspended = false;
                    }

                    break;
            }
        }

        private void OnEnvironmentFeaturesChanged(object sender, EventArgs args)
        {
            if (IsSuspended)
                return;

            // Feature changes can alter which environments exist and which features they carry, so
            // environments are rebuilt before the feature and relative checks run.
            DefineEnvironments();
            ApplyFeatureAvailabilityRestrictions();
            ApplyRelativeSlotRestrictions();
        }

        private void OnSlotsItemRemoved(object sender, DEventArgs e)
        {
            if (IsSuspended)
                return;

            ApplyRelativeSlotRestrictions();
        }

        private void OnProgramChangedEvent(object sender, EventArgs<Program, Program> e)
        {
            if (IsSuspended)
                return;

            ApplyRelativeSlotRestrictions();
        }

        #endregion Event Handlers

        /// <summary>
        /// Runs every restriction and then evaluates the listeners again, which attaches them if
        /// they were skipped while data was not yet loaded.
        /// </summary>
        public void Synchronize()
        {
            ApplyAllRestrictions();
            EvaluateCalculatorListeners();
        }

        /// <summary>
        /// The order matters: the slot count is fixed first, then environments are cloned and
        /// filtered, then required features hide entries, and last the DAI visibility is set from
        /// the final active slots. Each step suspends and resumes on its own.
        /// </summary>
        public void ApplyAllRestrictions()
        {
            ApplyMaxSlotRestrictions();
            DefineEnvironments();
            ApplyFeatureAvailabilityRestrictions();
            ApplyRelativeSlotRestrictions();
        }

        private void ApplyMaxSlotRestrictions()
        {
            try
            {
                IsSuspended = true;
                
                ushort maxSlots = Slots.MaxSlots;
                ushort maxPrograms = _CurrentActiveProduct.MaximumPrograms;
                
                //Make sure the MaxSlots < MaxPrograms
                if (maxSlots >= maxPrograms)
                {
                    Slots.MaxSlots = maxPrograms;
                }
                else if (maxSlots <= Slots.MinSlots)
                {
                    Slots.MaxSlots = Slots.MinSlots;
                }

                //Add/remove programs until the number of slots equals the product's max slots
                for (int i = Slots.Count; i > Slots.MaxSlots; i--)
                {
                    ProgramSlot slot = Slots[i - 1];
                    Slots.Delete(slot);
                }

                // Fills up to MaxSlots: with 2 slots and MaxSlots 4, slots numbered 3 and 4 are
                // created, since ProgramSlot numbers start at 1.
                for (int i = Slots.Count; i < Slots.MaxSlots; i++)
                {
                    object obj = _CurrentActiveProduct;

                    ProgramSlot ps = new ProgramSlot(i + 1, _CurrentActiveProduct.FrameWorkController);
                    Slots.Add(ps);
                    
                    // Loads program data for the new slot at its list index, with the product
                    // passed by reference through an object variable.
                    ConfigMan.Instance.LoadProgramData(ref obj, Slots.IndexOf(ps));

                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                IsSuspended = false;
            }
        }

        public void DefineEnvironments()
        {
            try
            {
                IsSuspended = true;

                // Accessory programs are also given clones of the main collection's
                // Slots.Environments.
                foreach (ProgramSlot ps in Slots)
                {
                    DefineEnvironments(ps);
                }

                if (AccessoryPrograms != null)
                foreach (ProgramSlot ps in AccessoryPrograms)
                {
                    DefineEnvironments(ps);
                }

                // A slot whose include or exclude lists left no available environment is deleted
                // here.
                RemoveSlotsWithoutEnvironments();

                // Bass availability is only evaluated again outside the initial fit, host loading
                // and device reading.
                if (_CurrentActiveProduct != null && !_CurrentActiveProduct.IsInitialFitInProgress && !Session.Instance.IsLoadingFromHost && !Session.Instance.IsReadingFromDevice)
                {
                    Session.Instance.BassController.EvaluateBassAvailability();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                IsSuspended = false;
            }
        }

        /// <summary>
        /// Gives the slot its own clones of each shared environment it lacks, then sets
        /// availability and visibility from its include or exclude lists.
        /// </summary>
        private void DefineEnvironments(ProgramSlot slot)
        {
            //Run the Environment process
            List<string> excludes = slot.EnvironmentExcludes;
            List<string> includes = slot.EnvironmentIncludes;

            if (slot.Environments == null)
                slot.Environments = new ObservableList<Environment>();

            foreach (Environment e in Slots.Environments.Values)
            {
                if (e != null)
                {
                    // Matches by ID, so environments already cloned into the slot keep their state
                    // and are not duplicated.
                    if (!slot.Environments.Exists(env => env.ID == e.ID))
                    {
                        slot.Environments.Add(e.Clone() as Environment);
                    }
                }
            }

            // A non-empty include list takes precedence and any exclude list is ignored: with
            // includes ["A"] and environments A and B, only A stays available and visible.
            if (includes != null && includes.Count() > 0)
            {
                slot.Environments.ForEach(e => e.IsAvailable = e.IsVisible = includes.Contains(e.ID));
            }
            else if (excludes != null && excludes.Count() > 0)
            {
                slot.Environments.ForEach(e => e.IsAvailable = e.IsVisible = !excludes.Contains(e.ID));
            }
            else 
            {
                // With no include or exclude list, every environment is made available and visible
                // again, undoing earlier hiding.
                slot.Environments.ForEach(e => e.IsAvailable = e.IsVisible = true);
            }

            // Only acts when a default is named but is missing or unavailable; an empty default
            // name is left as it is.
            if (!slot.Environments.Exists(e => e.ID == slot.DefaultEnvironmentName && e.IsAvailable) && !string.IsNullOrEmpty(slot.DefaultEnvironmentName))
            {
                // Walks the slot's own clones, so IsAvailable here reflects the include/exclude
                // result just applied to this slot.
                foreach (Environment e in slot.Environments)
                {
                    if (e != null && e.IsAvailable)
                    {
                        slot.DefaultEnvironmentName = e.ID;
                        break;
                    }
                }

                if (!slot.Environments.Exists(e => e.ID == slot.DefaultEnvironmentName && e.IsAvailable) && !string.IsNullOrEmpty(slot.DefaultEnvironmentName))
                {
                    // If no environment is available in this slot, the exception is
                    // thrown. The public callers catch it in their handlers, so the remaining
                    // slots in that pass are skipped.
                    throw new ApplicationException("Unable To Set Default Environment- No Valid Environment Available");
                }                
            }
        }

        /// <summary>
        /// Among accessory programs, only those whose AutoProgramType is "Magnet" are checked for
        /// required features.
        /// </summary>
        public void ApplyFeatureAvailabilityRestrictions()
        {
            try
            {
                IsSuspended = true;

                foreach (ProgramSlot ps in Slots)
                {
                    ApplyFeatureAvailabilityRestrictions(ps);
                }

                if (AccessoryPrograms != null)
                { 
                var magnetPrograms = AccessoryPrograms.Where(accessoryItem => (accessoryItem.AutoProgramType == "Magnet"));            
                foreach (ProgramSlot ps in magnetPrograms)
                {
                    ApplyFeatureAvailabilityRestrictions(ps);
                        
                }
                }

                RemoveSlotsWithoutEnvironments();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                IsSuspended = false;
            }
        }

        /// <summary>
        /// Hides each environment that lacks any required feature, and moves the slot off its
        /// current environment when that one is hidden.
        /// </summary>
        private void ApplyFeatureAvailabilityRestrictions(ProgramSlot slot)
        {
            string strAltEnviromentID = null;

            //define how to handle required/omitted features 
            foreach (Environment env in slot.Environments)
            {
                if (env.RequiredFeatureNames != null)
                {
                    foreach (string featureName in env.RequiredFeatureNames)
                    {
                        if (!env.Features.ContainsKey(featureName))
                        {
                            env.IsAvailable = env.IsVisible = false;
                            
                            // Only the current environment needs a replacement; other hidden
                            // environments are just marked unavailable.
                            if (slot.CurrentEnvironment != null && slot.CurrentEnvironment.ID.Equals(env.ID))
                            {
                                // If Alternative Environment Id does not exist, then use the Default Environment
                                strAltEnviromentID = slot.CurrentEnvironment.AlternateEnviromentID;
                                if (string.IsNullOrEmpty(strAltEnviromentID))
                                {
                                    strAltEnviromentID = slot.DefaultEnvironmentName;
                                    if (string.IsNullOrEmpty(strAltEnviromentID))
                                        throw new Exception("Alternate enviroment ID is missing");
                                }
                            }
                            
                        }
                    }
                }
            }
            // The current environment is switched once, after all environments have been checked.
            if (strAltEnviromentID != null)
            {
                slot.SetCurrentEnvironment(strAltEnviromentID);
            }
        }

        private void ApplyRelativeSlotRestrictions()
        {
            // Virtual slot collections skip the active-slot check and the DAI layout entirely.
            if (Slots.IsVirtual)
                return;

            try
            {
                IsSuspended = true;

                //Get the list of slots that are currently active
                List<ProgramSlot> activeSlots = Slots.FindAll(s => s.IsActive == true);

                if (activeSlots.Count() == 0)
                {
                    // Having no active slot is an error unless CanRemoveOverride is set to true.
                    if (!Slots.CanRemoveOverride.HasValue || !Slots.CanRemoveOverride.Value)
                        throw new Exception("There should always be at least one active slot");
                }

                //If the device has DAI then we need to do some advanced stuff
                if(_CurrentActiveProduct.HasDeviceOption(DeviceOptions.DAI) && Slots.DAISlotConfig != DAILimit.None)
                {
                    //Get the list of slots deemed to be active, this is our base list
                    //It is uncertain if we need any inactive slots in our list
                    int testSize = activeSlots.Count < Slots.Count ? activeSlots.Count + 1 : Slots.Count;
                    // Holds one flag per tested slot position saying whether its DAI environments
                    // may be visible; it covers the active slots plus one inactive slot when there
                    // is one.
                    bool[] testResult = new bool[testSize];

                    //Initialize to false
                    for (int i = 0; i < testResult.Length; i++)
                        testResult[i] = false;

                    int index = activeSlots.Count - 1;

                    //ProductInfo.DAIProgramCount controls how many programs can be DAI capable
                    if (Slots.DAIProgramCount > 0)
                    {
                        // Marks up to DAIProgramCount positions from the last active slot
                        // downward, but never reaches position 0.
                        for (int i = Slots.DAIProgramCount; i > 0; i--)
                        {
                            if (index > 0)
                            {
                                testResult[index--] = true;
                            }
                        }

                        // Example: 4 slots, 3 active, DAIProgramCount 1 and OneAndThree. Testing
                        // covers 4 positions, the loop marks position 2, and these checks mark 3
                        // and 1, leaving only position 0 without DAI.
                        if (Slots.DAIProgramCount == 1 && Slots.DAISlotConfig == DAILimit.OneAndThree)
                        {
                            //Our active slots do not fill the first three columns
                            if (activeSlots.Count < Slots.Count)
                                testResult[activeSlots.Count] = true;

                            if (activeSlots.Count > 2)
                                testResult[activeSlots.Count - 2] = true;
                        }
                    }
                    else
                    { 
                        //The last column can always use DAI and if possible the second to
                        //last column can as well
                        testResult[testResult.Length - 1] = true;

                        // Example: 4 slots with 2 active gives 3 positions; position 2 is always
                        // marked, and position 1 is marked since 2 is below 4 and above 1.
                        if (activeSlots.Count < Slots.Count && activeSlots.Count > 1)
                            testResult[testResult.Length - 2] = true;
                    }

                    for (int i = 0; i < testSize; i++)
                    {
                        // Only environments with a DAI feature change visibility; availability is
                        // left unchanged.
                        foreach (Environment env in Slots[i].Environments)
                        {
                            if (env.Features.ContainsKey("DAI"))
                                env.IsVisible = testResult[i];
                        }
                    }
                }

                RemoveSlotsWithoutEnvironments();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                IsSuspended = false;
            }
        }

        private void RemoveSlotsWithoutEnvironments()
        {
            // Checks first so that slot counts and MaxSlots are only touched when some slot has
            // nothing available.
            if (Slots.Exists(s => s.Environments.Count(e => e.IsAvailable) == 0))
            { 
                //if all available environments are hidden for a slot then remove the slot
                for (int i = Slots.Count() - 1; i >= 0; i--)
                {
                    if (Slots[i].Environments.Count(e => e.IsAvailable) == 0)
                    {
                        Slots.Delete(Slots[i]);
                        Logger.LogData(String.Format(CultureInfo.InvariantCulture, "Slot {0} was removed", i), false);
                    }
                }

                if (Slots.MaxSlots != Slots.Count)
                {
                    // Lowers MaxSlots to the remaining count; the callers here run this while
                    // suspended, so OnSlotsPropertyChanged is detached.
                    Slots.MaxSlots = (ushort)Slots.Count;
                }
            }
        }

        private void EvaluateCalculatorListeners()
        {
            // Each handler is removed before it may be added, so repeated calls never subscribe a
            // handler twice.
            _CurrentActiveProduct.EnvironmentFeaturesUpdated -= new EventHandler(OnEnvironmentFeaturesChanged);
            Slots.PropertyChanged -= new PropertyChangedEventHandler(OnSlotsPropertyChanged);
            Slots.ItemRemoved -= new EventHandler<DEventArgs>(OnSlotsItemRemoved);
            Slots.ForEach(new Action<ProgramSlot>(ps => ps.CurrentEnvironmentChanged -= new EventHandler<EventArgs<Environment, Environment>>(OnProgramEnvironmentChanged)));
            Slots.ForEach(new Action<ProgramSlot>(ps => ps.ProgramChangedEvent -= new EventHandler<EventArgs<Program, Program>>(OnProgramChangedEvent)));

            if (!IsSuspended)
            {
                _CurrentActiveProduct.EnvironmentFeaturesUpdated += new EventHandler(OnEnvironmentFeaturesChanged);
                Slots.PropertyChanged += new PropertyChangedEventHandler(OnSlotsPropertyChanged);
                Slots.ItemRemoved += new EventHandler<DEventArgs>(OnSlotsItemRemoved);
                Slots.ForEach(new Action<ProgramSlot>(ps => ps.CurrentEnvironmentChanged += new EventHandler<EventArgs<Environment,Environment>>(OnProgramEnvironmentChanged)));
                Slots.ForEach(new Action<ProgramSlot>(ps => ps.ProgramChangedEvent += new EventHandler<EventArgs<Program, Program>>(OnProgramChangedEvent)));
            }
        }

        /// <summary>
        /// Marks the matching environment unavailable and resets the slot if its current
        /// environment is no longer available.
        /// </summary>
        private void RemoveEnvironment(ProgramSlot slot, string item)
        {
            Environment environment = slot.Environments.FirstOrDefault(e => e.ID == item);
            if (environment != null)
                environment.IsAvailable = false;

            //Are we removing the CurrentEnvironment?
            if (slot.CurrentEnvironment != null && !slot.CurrentEnvironment.IsAvailable)
                slot.ResetEnvironment();
        }

        /// <summary>
        /// Marks the matching environment available again without changing the current environment.
        /// </summary>
        private void AddEnvironment(ProgramSlot slot, string item)
        {
            Environment environment = slot.Environments.FirstOrDefault(e => e.ID == item);
            if (environment != null)
                environment.IsAvailable = true;
        }

        public void Dispose()
        {
            // Sets the local flag directly, so the setter's listener evaluation does not run.
            _IsSuspended = true;
            _CurrentActiveProduct = null;

            AccessoryPrograms = null;
            Slots = null;
        }
    }
}
