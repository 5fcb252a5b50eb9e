/*
 * Runs the background work that swaps or simulates the hearing instrument on each ear, and the
 * helpers that read instruments and map their values into the session. OnIgnoreDeviceUpdate and
 * OnSimulate are DoWork handlers: each unpacks a List<object> of right device, left device (and,
 * for simulation, a desired side), changes the shared _Session, and puts a
 * CommunicationStatusMessage in e.Result. OnSimulate builds each side's product on its own task
 * and joins both through WaitForTasksAndClear before it synchronizes programs, copies satisfy and
 * compression settings, and syncs bass features. ReadHearingInstruments narrows the requested
 * sides through GetValidReadSide and either queues OnReadHearingInstruments on AsyncManager or
 * raises ReadProcessCompleted at once.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.DomainServices.Assembly;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FittingDataSerialization;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse.FrameWorkController
{
    /// <summary>
    /// Main class to provide all APIs through it can perform fitting operations.
    /// </summary>
    public partial class FrameWorkController : IFrameWorkController, IDisposable
    {
        #region Private Methods

        /// <summary>
        /// Replaces each detected side's product with its upgrade product while keeping the
        /// fitting. It snapshots the current products as ActiveProductElement, clears the session,
        /// sets the upgrade products, and then converts the snapshots back onto the new products.
        /// The host timestamp and coupler id are captured at the start and written back only if
        /// every step succeeded.
        /// </summary>
        private void OnIgnoreDeviceUpdate(object sender, DoWorkEventArgs e)
        {
            CommunicationStatusMessage ret = CommunicationStatusMessage.Success;

            string loadingmessage = GetString("3956").ToString();
            DateTimeOffset? timeStamp = null;
            string couplerId = this._Session.CouplerType.ID;

            try
            {
                // Index 0 is the right device and index 1 the left. A wrong argument shape throws
                // here and ends as GeneralFailure through the catch block.
                List<object> args = (List<object>)e.Argument;
                DetectedDeviceInformation? rightDevice = (DetectedDeviceInformation?)args[0];
                DetectedDeviceInformation? leftDevice = (DetectedDeviceInformation?)args[1];
                Product rightProduct = null;
                Product leftProduct = null;

                if (rightDevice.HasValue && rightDevice.HasValue)
                {
                    rightProduct = Product.GetUpgradeProductByDeviceName(rightDevice.Value);
                }

                if (leftDevice.HasValue && leftDevice.HasValue)
                {
                    leftProduct = Product.GetUpgradeProductByDeviceName(leftDevice.Value);
                }

                // The snapshots must be taken before ClearActiveProducts further down, or there
                // would be no fitting left to convert back onto the new products.
                ActiveProductElement currentLeft = this._Session.ActiveProductLeft != null ? Domain.DataConversions.ToActiveProductElement(this._Session.ActiveProductLeft, this._Session) : null;
                ActiveProductElement currentRight = this._Session.ActiveProductRight != null ? Domain.DataConversions.ToActiveProductElement(this._Session.ActiveProductRight, this._Session) : null;

                // When host data is dirty, timeStamp stays null, so a successful run writes null
                // into TimestampHostData.
                if (this._Session.IsHostDirty == false)
                {
                    timeStamp = this._Session.TimestampHostData;
                }


                AsyncManager.UpdateProgress(5, loadingmessage);
                // Active products are cleared for both ears, but instrument objects are cleared
                // only on sides that have an upgrade product.
                this._Session.ClearActiveProducts();
                if (rightProduct != null)
                {
                    ClearInstrument(EarSide.RIGHT_EAR);
                }
                if (leftProduct != null)
                {
                    ClearInstrument(EarSide.LEFT_EAR);
                }

                AsyncManager.UpdateProgress(10, loadingmessage);

                if (rightProduct != null)
                {
                    loadingmessage = string.Format(this._StringServiceManager.GetString("6001").StringValue, GetString("330"));
                    SetActiveProduct(EarSide.RIGHT_EAR, rightProduct);
                }

                AsyncManager.UpdateProgress(DISCOVERYTIME, loadingmessage);

                if (leftProduct != null)
                {
                    loadingmessage = string.Format(this._StringServiceManager.GetString("6001").StringValue, GetString("329"));
                    SetActiveProduct(EarSide.LEFT_EAR, leftProduct);
                }

                AsyncManager.UpdateProgress(50, loadingmessage);

                // Binaural features are updated for both ears and the bass environment is applied
                // before the old fitting data is restored, so the restored values are applied
                // last.
                this.UpdateBinauralFeatures(EarSide.BOTH_EARS, true);
                this._Session.BassController.ChangeToBassEnvironment();

                if (currentRight != null)
                {
                    loadingmessage = string.Format(this._StringServiceManager.GetString("4065").StringValue, GetString("330"));
                    AsyncManager.UpdateProgress(70, loadingmessage);
                    Domain.DataConversions.ToActiveProduct(currentRight, this._Session.ActiveProductRight, this._Session, EarSide.RIGHT_EAR, true);
                }
                if (currentLeft != null)
                {
                    loadingmessage = string.Format(this._StringServiceManager.GetString("4065").StringValue, GetString("329"));
                    AsyncManager.UpdateProgress(90, loadingmessage);
                    Domain.DataConversions.ToActiveProduct(currentLeft, this._Session.ActiveProductLeft, this._Session, EarSide.LEFT_EAR, true);
                }

            }
            catch (Exception ex)
            {
                // The exception is passed to the handler and not rethrown; the worker reports
                // GeneralFailure in its result instead.
                ExceptionHandler.HandleException(ex);
                ret = CommunicationStatusMessage.GeneralFailure;
            }
            finally
            {
                if (ret == CommunicationStatusMessage.Success)
                {
                    this._Session.TimestampHostData = timeStamp;
                    this._Session.UpdateCouplerConfigFromNoah(couplerId);
                }

                // Progress reaches 100 on failure as well, so the caller's progress display always
                // completes.
                AsyncManager.UpdateProgress(100, loadingmessage);
                e.Result = ret;
            }
        }
        /// <summary>
        /// Builds simulated products from the detected devices. Arguments are right device, left
        /// device and the EarSide the caller wants refreshed. On success it applies the bass
        /// environment, sets IsExperienceAutofited and resets the measurement dirty flag.
        /// </summary>
        private void OnSimulate(object sender, DoWorkEventArgs e)
        {
            CommunicationStatusMessage result = CommunicationStatusMessage.GeneralFailure;
            Task taskRight = null;
            Task taskLeft = null;
            try
            {
                List<object> args = (List<object>)e.Argument;
                DetectedDeviceInformation? rightDevice = (DetectedDeviceInformation?)args[0];
                DetectedDeviceInformation? leftDevice = (DetectedDeviceInformation?)args[1];
                EarSide desiredSide = (EarSide)args[2];
                // newlyAddedSide starts as BOTH_EARS and touchSide as NO_EARS; the two side blocks
                // below update them.
                EarSide newlyAddedSide = EarSide.BOTH_EARS;
                bool isBinaural = this._Session.IsBinaural;

                Product rightProduct = null;
                Product leftProduct = null;
                EarSide touchSide = EarSide.NO_EARS;

                //This is for when a user unpairs a devices and ticks 'use simulated devices' 
                //in this scenario, the session will still contain a left and right product, however we want to clear these before 
                // assigning simulated left and right products.
                if (!rightDevice.HasValue && this._Session.ActiveProductRight != null)
                {
                    // A side with no detected device but with a product still in the session is
                    // removed first, so no old product remains next to the simulated one.
                    RemoveFittingForSide(EarSide.RIGHT_EAR, true);
                }

                if (!leftDevice.HasValue && this._Session.ActiveProductLeft != null)
                {
                    RemoveFittingForSide(EarSide.LEFT_EAR, true);
                }

                // Defaults for an initial fit are applied only when the removals left the session
                // empty and it is not loading from the host.
                if (this._Session.HasNoActiveProducts() && this._Session.IsLoadingFromHost == false)
                {
                    this._Session.InitializeDefaultsForInitialFit();
                }

                if (rightDevice.HasValue && rightDevice.HasValue)
                {
                    // A side is rebuilt when the caller asked for it or when the fitted product
                    // differs from the detected one. A side that was not asked for and already
                    // matches keeps its current product.
                    if (desiredSide.ContainsSide(EarSide.RIGHT_EAR) || !IsFittedSameAsDetected(rightDevice, EarSide.RIGHT_EAR))
                    {
                        rightProduct = Product.GetProductByDeviceName(rightDevice.Value, true);
                        // Right and left products are built concurrently. Each lambda captures its
                        // own local product variable.
                        taskRight = Task.Factory.StartNew(() => this.SetActiveProductsInSession(EarSide.RIGHT_EAR, rightProduct, null));
                        newlyAddedSide = EarSide.RIGHT_EAR;
                        touchSide = newlyAddedSide;
                    }
                }

                if (leftDevice.HasValue && leftDevice.HasValue)
                {
                    if (desiredSide.ContainsSide(EarSide.LEFT_EAR) || !IsFittedSameAsDetected(leftDevice, EarSide.LEFT_EAR))
                    {
                        leftProduct = Product.GetProductByDeviceName(leftDevice.Value, true);
                        taskLeft = Task.Factory.StartNew(() => this.SetActiveProductsInSession(EarSide.LEFT_EAR, leftProduct, null));
                        // Trace: right only gives newlyAddedSide RIGHT and touchSide RIGHT; left
                        // only gives LEFT and LEFT; both give BOTH and BOTH; neither leaves
                        // BOTH_EARS and NO_EARS, so no activation event is sent.
                        newlyAddedSide = newlyAddedSide == EarSide.RIGHT_EAR ? EarSide.BOTH_EARS : EarSide.LEFT_EAR;
                        touchSide = touchSide == EarSide.RIGHT_EAR ? EarSide.BOTH_EARS : newlyAddedSide;
                    }
                }

                // Both tasks must finish before session events or synchronization read the new
                // products. A fault in a task surfaces from the wait and is handled by the outer
                // catch.
                WaitForTasksAndClear(ref taskRight, ref taskLeft);

                if (touchSide != EarSide.NO_EARS)
                {
                    this._Session.SendActiveProductModeandActivatedEvent(touchSide);
                }

                // Programs are synchronized only when no side is waiting for a device read.
                if (this.ReadDeviceNeededSide == EarSide.NO_EARS)
                {
                    // isBinaural was read before any product was added, so this tests the state
                    // before simulation. A session that was monaural passes the single new side.
                    if (isBinaural == false && newlyAddedSide != EarSide.BOTH_EARS)
                    {
                        this._Session.SynchronizePrograms(newlyAddedSide);
                    }
                    else
                    {
                        this._Session.SynchronizePrograms();
                    }
                }

                // A session that was monaural before simulation copies satisfy settings to the new
                // side. It also copies compression modes, except when the DSL5 pediatric age
                // correction applies.
                if (isBinaural == false)
                {
                    this.HandleSatisfyMonauralToBinaural(newlyAddedSide);
                    if (!this._Session.ShouldApplyDSL5PediatricAgeCorrection())
                    {
                        this.ApplyCompression(newlyAddedSide);
                    }
                }

                this._Session.UpdateBinauralFeatures(newlyAddedSide, false);
                
                // When a single side was added and the session is now binaural, the opposite
                // side's binaural features are reset. Bass features are then copied from the added
                // side to it.
                if (newlyAddedSide.IsMonaural() && this._Session.IsBinaural)
				{
					this.ResetBinauralFeatures(newlyAddedSide.GetOppositeSide());
					this.SyncBassFeaturesForAllAround(newlyAddedSide);
				}

                result = CommunicationStatusMessage.Success;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                result = CommunicationStatusMessage.GeneralFailure;
            }
            finally
            {
                // These session changes are made only on success; a failed simulation leaves the
                // flags as they were.
                if (result == CommunicationStatusMessage.Success)
                {
                    this._Session.BassController.ChangeToBassEnvironment();
                    this._Session.Patient.IsExperienceAutofited = true;
                    this._Session.MeasurementDataDirtyFlag = DirtyFlagMeasurementData.DF_NONE;
                }

                e.Result = result;
            }
        }

        /// <summary>
        /// True only when the session is binaural, both products are activated, the pair is not one
        /// connected and one simulated, and exactly one of the two products is connected. Example:
        /// left connected and right not connected returns true; both connected returns false.
        /// </summary>
        private bool IsMonauralToBinauralInProgress()
        {
            if (!this._Session.IsBinaural
                || !this._Session.LeftProductActivated
                || !this._Session.RightProductActivated)
            {
                return false;
            }

            if (this._Session.IsOneSideConnectedOneSideSimulated(EarSide.BOTH_EARS))
            {
                return false;
            }

      
            return (this._Session.ActiveProductLeft.IsConnected || this._Session.ActiveProductRight.IsConnected) 
                && (!this._Session.ActiveProductLeft.IsConnected || !this._Session.ActiveProductRight.IsConnected);
        }

		/// <summary>
		/// Copies a bass NaturalDirectionality value from the given side to the opposite side in
		/// each pair of programs. leftProgramCollection holds the given side's programs and
		/// rightProgramCollection holds the opposite side's, whatever the ear.
		/// </summary>
		private void SyncBassFeaturesForAllAround(EarSide side)
		{
			var productForSide = this._Session.GetActiveProduct(side);
			var productOppositeSide = this._Session.GetActiveProduct(side.GetOppositeSide());

			// See RT54149. The Monitor Ear, Focus Ear and
			//       Spatial Hearing LITE features needs to be hold in sync between the all-around environments and
			//       the each-side environments. Here we do the follow:
			var leftProgramCollection = productForSide?.AvailablePrograms;
			var rightProgramCollection = productOppositeSide?.AvailablePrograms;

			if (leftProgramCollection != null && rightProgramCollection != null)
			{
				// Program handling stays suspended while features are changed; the finally block
				// clears the flag even if the loop throws.
				this._Session.IsProgramHandlingSuspended = true;
				// Programs are paired by position up to the shorter list: with 5 and 3 programs,
				// only the first 3 pairs are checked.
				var size = Math.Min(leftProgramCollection.Count, rightProgramCollection.Count);

				try
				{
					for (int i = 0; i < size; i++)
					{
						if (rightProgramCollection[i] != null && leftProgramCollection[i] != null)
						{
							var leftProgramEnvironment = leftProgramCollection[i].CurrentEnvironment;
							var rightProgramEnvironment = rightProgramCollection[i].CurrentEnvironment;

							// Only pairs whose current environment has ID "Basic" on both sides
							// are considered.
							if (rightProgramEnvironment != null && rightProgramEnvironment.ID == "Basic" &&
							    leftProgramEnvironment != null && leftProgramEnvironment.ID == "Basic")
							{
								if (leftProgramEnvironment.Features.ContainsKey("NaturalDirectionality") &&
								    rightProgramEnvironment.Features.ContainsKey("NaturalDirectionality"))
								{
									Feature featureEarB = rightProgramEnvironment.Features["NaturalDirectionality"];
									FeatureValue featureValueEarB = featureEarB.Value as FeatureValue;

									// The opposite side is changed only when its value is not a
									// bass value and the source side's value is one.
									if (!this.IsBassFeatureValue(featureValueEarB))
									{
										Feature featureEarA = leftProgramEnvironment.Features["NaturalDirectionality"];
										FeatureValue featureValueEarA = featureEarA.Value as FeatureValue;
										if (this.IsBassFeatureValue(featureValueEarA))
										{
											string oppositeSideBassId = string.Empty;
											// The mapped counterpart is preferred. If it is empty
											// or the opposite feature lacks it, the source's own
											// value id is used, if present.
											oppositeSideBassId = this.GetOtherSideeBassValueId(featureValueEarA);

											if ((!string.IsNullOrEmpty(oppositeSideBassId)) && (featureEarB.Values.ContainsKey(oppositeSideBassId)))
											{
												featureEarB.Value = featureEarB.Values[oppositeSideBassId];
											}
											else if (featureEarB.Values.ContainsKey(featureValueEarA.FeatureValueId))
											{
												featureEarB.Value = featureEarB.Values[featureValueEarA.FeatureValueId];
											}
										}
									}
								}
							}
						}
					}
				}
				finally
				{
					// RT57157: Restores the program feature handling when an exception is trown
					if (this._Session.IsProgramHandlingSuspended)
					{
						this._Session.IsProgramHandlingSuspended = false;
					}
				}
			}
		}

        /// <summary>
        /// Returns the paired value id: each MonitorEar id maps to the FocusEar id with the same
        /// suffix and back, and SpatialHearingLite maps to itself. Any other id gives an empty
        /// string, which the caller treats as having no counterpart.
        /// </summary>
        private string GetOtherSideeBassValueId(FeatureValue value)
        {
            string otherSideFeatureId = string.Empty;
            switch (value.FeatureValueId)
            {
                case "MonitorEar3":
                    otherSideFeatureId = "FocusEar3";
                    break;
                case "MonitorEar4":
                    otherSideFeatureId = "FocusEar4";
                    break;
                case "FocusEar3":
                    otherSideFeatureId = "MonitorEar3";
                    break;
                case "FocusEar4":
                    otherSideFeatureId = "MonitorEar4";
                    break;
                case "MonitorEar":
                    otherSideFeatureId = "FocusEar";
                    break;
                case "FocusEar":
                    otherSideFeatureId = "MonitorEar";
                    break;
                case "SpatialHearingLite":
                    otherSideFeatureId = "SpatialHearingLite";
                    break;
            }

            return otherSideFeatureId;
        }



        /// <summary>
        /// Copies satisfy settings to a newly added single side in a binaural session. This happens
        /// only when the opposite side has satisfy enabled, the new side does not, and every
        /// program of the new product is WDRC. Errors are passed to the exception handler and do
        /// not propagate.
        /// </summary>
        private void HandleSatisfyMonauralToBinaural(EarSide newlyAddedSide)
        {
            try
            {
                if ((newlyAddedSide == EarSide.NO_EARS) || (newlyAddedSide == EarSide.BOTH_EARS) || !this._Session.IsBinaural)
                {
                    return;
                }

                EarSide oppositeSide = EarSide.RIGHT_EAR;

                if (newlyAddedSide == EarSide.RIGHT_EAR)
                {
                    oppositeSide = EarSide.LEFT_EAR;
                }

                var serviceFactory = new ServiceFactoryBasicImpl(this._Session, null);
                ISatisfyService satisfySrv = serviceFactory.GetSatisfyService();

                if (satisfySrv.IsSatisfyEnabled(oppositeSide) && !satisfySrv.IsSatisfyEnabled(newlyAddedSide))
                {
                    var product = this._Session.GetActiveProduct(newlyAddedSide);
                    if ((product != null) && (product.AreAllProgramsWDRC))
                    {
                        // Hours per day, duration period and sync are taken from the opposite side
                        // and set on the service before EnableSatisfy is called for the new side.
                        satisfySrv.SatisfyPerDay = satisfySrv.GetSatisfyPerDayHours(oppositeSide);
                        satisfySrv.SatisfyDurationPeriod = satisfySrv.GetSatisfyDurationPeriod(oppositeSide);
                        satisfySrv.IsSynchEnabled = satisfySrv.GetSatisfySynch(oppositeSide);
                        satisfySrv.EnableSatisfy(newlyAddedSide);
                    }
                 }
            }
             catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }
         }

        /// <summary>
        /// Methods to handle Adapative compression mode settings.
        /// If compresion is off on one side in programs then in below case adaptive compression mode needs to be set off on other side as well.
        /// 1. Making product binaural by adding to new side
        /// 2. Simultation
        /// 3. On Host fitting
        /// 4. On Hispro fitting
        /// Implementing this seperately as per discussion with DSP team instead of writing logic in Synchronize Prgrams.
        /// </summary>
        /// <param name="addedSide"></param>
        public void ApplyCompression(EarSide addedSide)
        {
            // With LEFT_EAR, the added product is the left one and the source is the right one;
            // with RIGHT_EAR, it is the reverse. If either product or either current program is
            // missing, the method returns without changing anything.
            ActiveProduct addedProduct = addedSide == EarSide.LEFT_EAR ? this._Session.ActiveProductLeft : this._Session.ActiveProductRight;
            if ((addedProduct == null) || (addedProduct.CurrentProgram == null))
            {
                return;
            }

            ActiveProduct previousProduct = addedSide == EarSide.RIGHT_EAR ? this._Session.ActiveProductLeft : this._Session.ActiveProductRight;
            if (previousProduct == null)
            {
                return;
            }
            Program previousProg = previousProduct.CurrentProgram;
            if (previousProg == null)
            {
                return;
            }
            // The current program is copied first. The loop then matches programs by ProgramIndex,
            // skipping index 0 and nulls. A program with no match on the source product keeps its
            // mode.
            addedProduct.CurrentProgram.CurrentCompressionMode = previousProg.CurrentCompressionMode;
            // Now Apply compression to subsequent programs
            foreach (Program addedProg in addedProduct.AllPrograms)
            {
                if (addedProg != null && addedProg.ProgramIndex > 0)
                {
                    previousProg = previousProduct.AllPrograms.Where(prg => prg != null && prg.ProgramIndex == addedProg.ProgramIndex).FirstOrDefault();
                    if (previousProg != null)
                    {
                        addedProg.CurrentCompressionMode = previousProg.CurrentCompressionMode;
                    }
                }
            }
        }
        /// <summary>
        /// Builds an ActiveProduct for a side and makes sure the instrument passed by ref suits it.
        /// A new instrument is created when none exists, the product is temporary, or the driver
        /// name differs; an existing one is cleared first. Temporary instruments are stored in
        /// InstrumentTempRight/Left and are not set up on the side. Returns null when product is
        /// null; exceptions after construction are handled and the partly set up product is still
        /// returned.
        /// </summary>
        private ActiveProduct CreateActiveProduct(EarSide side, Product product,
                                                  ref IRatatoskProduct instrument, bool isTempProduct = false)
        {
            ActiveProduct activeProd = null;

            string driverName = string.Empty;
            string logCreation = string.Empty;
            try
            {
                logCreation = side == EarSide.RIGHT_EAR ? "CreatingProductOnRight" : "CreatingProductOnLeft";
                Logger.LogTimeStudyStart(logCreation);
                if (product != null)
                {
                    activeProd = new ActiveProduct(side, product, this);
                    driverName = product.Driver.ToString();

                    if (instrument == null || isTempProduct || (instrument != null && instrument.DriverName != product.Driver.ToString()))
                    {
                        if (instrument != null)
                        {
                            ClearInstrument(side);
                        }

                        instrument = this.DeviceManager.CreateHI(driverName);

                        if (isTempProduct)
                        {
                            if (side == EarSide.RIGHT_EAR)
                            {
                                InstrumentTempRight = null;
                                InstrumentTempRight = instrument;
                            }
                            else
                            {
                                InstrumentTempLeft = null;
                                InstrumentTempLeft = instrument;
                            }
                        }
                        else
                        {
                            this.DeviceManager.SetUpInstrumentSide(instrument, side);
                        }
                    }

                    if (instrument != null)
                    {
                        SetInstrumentFeature(side, instrument, "DeviceCalibrationSetup",
                                             product.DefaultDeviceCalibrationValue);

                        activeProd.MaxMPOValues = GetDeviceMPO(instrument);

                        object activeProdHolder = activeProd;
                        // Device MPO is set before the data load. Data-dependent settings below
                        // run only when LoadActiveProductData reports success.
                        if (ConfigMan.Instance.LoadActiveProductData(ref activeProdHolder))
                        {
                            activeProd.DataLoaded = true;
                            activeProd.LoadDefeaturesOffValues();
                            // Maximum gains use the product's InputLevels, so they are computed
                            // after the data load.
                            activeProd.MaximumGains = GetInstrumentMaximumGains(instrument, activeProd.InputLevels);
                            activeProd.SetAllAroundId();

                            foreach (ProgramSlot progSlot in activeProd.AvailablePrograms)
                            {
                                // SetAllAroundId runs first, so every slot whose default
                                // environment is "Basic" is renamed to the product's all-around
                                // id.
                                if (progSlot.DefaultEnvironmentName == "Basic")
                                {
                                    progSlot.DefaultEnvironmentName = activeProd.AllAroundId;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // The time-study end is logged in finally, so each start is paired even on
                // failure. driverName stays empty when product was null.
                Logger.LogTimeStudyEnd(logCreation, "ActiveProduct: Creating " + driverName);
            }

            return activeProd;
        }

        /// <summary>
        /// Waits for whichever tasks are non-null. The finally block nulls both references even if
        /// a wait throws.
        /// </summary>
        private void WaitForTasksAndClear(ref Task taskRight, ref Task taskLeft)
        {
            try
            {
                if (taskRight != null && taskLeft != null)
                {
                    Task.WaitAll(taskRight, taskLeft);
                }
                else
                {
                    if (taskRight != null)
                    {
                        taskRight.Wait();
                    }
                    if (taskLeft != null)
                    {
                        taskLeft.Wait();
                    }
                }
            }
            finally
            {
                taskRight = null;
                taskLeft = null;
            }
        }

        /// <summary>
        /// True only when the side has an active product and the detected device resolves to a
        /// product equal (==) to that product's ProductStore. A null or empty detection returns
        /// false.
        /// </summary>
        private bool IsFittedSameAsDetected(DetectedDeviceInformation? detectedDevice, EarSide side)
        {
            bool fittedSameAsDetected = false;
            ActiveProduct currentSessionActiveProduct = side == EarSide.RIGHT_EAR ? this._Session.ActiveProductRight : this._Session.ActiveProductLeft;

            if (currentSessionActiveProduct != null && detectedDevice.HasValue && detectedDevice.HasValue)
            {
                Product detectedProduct = Product.GetProductByDeviceName(detectedDevice.Value, true);
                if (detectedProduct != null && currentSessionActiveProduct.ProductStore == detectedProduct)
                {
                    fittedSameAsDetected = true;
                }
            }

            return fittedSameAsDetected;
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Raises when read process completed.
        /// </summary>
        public event FuseWorkerCompletedEventHandler ReadProcessCompleted;

        /// <summary>
        /// Returns false when no instrument object exists for the side.
        /// </summary>
        public bool IsHIFresh(EarSide side)
        {
            bool isHIFresh = false;

            IRatatoskProduct hi = GetInstrumentObject(side);
            if (hi != null)
            {
                isHIFresh = hi.IsFreshInstrument();
            }

            return isHIFresh;
        }
        /// <summary>
        /// The return value reports only whether the read could be started; the read's outcome
        /// arrives through ReadProcessCompleted. NO_EARS returns Success without raising the event.
        /// Test mode skips the side validation.
        /// </summary>
        public CommunicationStatusMessage ReadHearingInstruments(EarSide side, EarSide satisfyUseSessionSide = EarSide.NO_EARS, bool isInTestMode = false)
        {
            CommunicationStatusMessage result = CommunicationStatusMessage.Success;

            if (side != EarSide.NO_EARS)
            {
                try
                {
                    EarSide temporarySide = side;

                    if (!isInTestMode)
                    {
                        temporarySide = this.GetValidReadSide(side);
                    }

                    if (temporarySide != EarSide.NO_EARS)
                    {
                        // The argument is List<object>{ List<EarSide>{ read side, satisfy side },
                        // isInTestMode }; OnReadHearingInstruments must unpack it in this shape.
                        AsyncManager.Run(OnReadHearingInstruments, ProgressChanged, this.ReadProcessCompleted,
                            new List<object> { new List<EarSide> { temporarySide, satisfyUseSessionSide }, isInTestMode }, false);
                    }
                    else
                    {
                        // With no side left to read, completion is raised at once on the calling
                        // thread, carrying the still-unchanged Success result.
                        FuseWorkerCompletedEventArgs args =
                         new FuseWorkerCompletedEventArgs(result, null, result == CommunicationStatusMessage.NoDeviceAttached);

                        if (this.ReadProcessCompleted != null)
                        {
                            this.ReadProcessCompleted(this, args);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                    result = CommunicationStatusMessage.GeneralFailure;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns NO_EARS when one side is connected and the other simulated. Otherwise it filters
        /// the desired side with GetFilteredSide, first by the disconnected side and then by each
        /// requested side whose instrument status is not OK.
        /// </summary>
        private EarSide GetValidReadSide(EarSide desiredSide)
        {
            if (this._Session.IsOneSideConnectedOneSideSimulated(EarSide.BOTH_EARS))
            {
                return EarSide.NO_EARS;
            }

          
            EarSide validEarSide = desiredSide.GetFilteredSide(this._Session.GetDisconnectedSide());

            if (desiredSide.ContainsSide(EarSide.RIGHT_EAR) && this._Session.RightInstrumentStatus != (InstrumentStatus.OK))
            {
                validEarSide = validEarSide.GetFilteredSide(EarSide.RIGHT_EAR);
            }

            if (desiredSide.ContainsSide(EarSide.LEFT_EAR) && this._Session.LeftInstrumentStatus != (InstrumentStatus.OK))
            {
                validEarSide = validEarSide.GetFilteredSide(EarSide.LEFT_EAR);
            }

            return validEarSide;
        }

        /// <summary>
        /// Only a single side is read. Its programs are marked Unknown while each program is read,
        /// except key 8, and are marked Normal afterwards.
        /// </summary>
        private void ReadInstrumentPrograms(EarSide side)
        {
            if (side != EarSide.BOTH_EARS && side != EarSide.NO_EARS)
            {
                Dictionary<int, IRatatoskProgram> programs = side == EarSide.RIGHT_EAR
                                                                 ? this.RightPrograms
                                                                 : this.LeftPrograms;
                if (programs != null)
                {
                    this.MarkProgramsPresetMode(side, ProgramPresetMode.Unknown);
                    foreach (int progKeys in programs.Keys)
                    {
                        if (progKeys != 8)
                        {
                            programs[progKeys].Read();
                        }
                    }
                    this.MarkProgramsPresetMode(side, ProgramPresetMode.Normal);
                }
            }
        }

        /// <summary>
        /// Runs only for a binaural session and calls both products without a null check.
        /// </summary>
        private void ResetCachedGlobalProgramFeatures()
        {
            if (this._Session.IsBinaural)
            {
                this._Session.ActiveProductRight.ResetGlobalProgramFeatures();
                this._Session.ActiveProductLeft.ResetGlobalProgramFeatures();
            }
        }

        /// <summary>
        /// Each product that exists and has satisfy enabled gets the property assigned again
        /// through its setter.
        /// </summary>
        private void ResetSatisfyStatus()
        {
            if (this._Session.ActiveProductRight != null && this._Session.ActiveProductRight.IsSatisfyEnabled)
            {
                this._Session.ActiveProductRight.IsSatisfyEnabled = this._Session.ActiveProductRight.IsSatisfyEnabled;
            }
            if (this._Session.ActiveProductLeft != null && this._Session.ActiveProductLeft.IsSatisfyEnabled)
            {
                this._Session.ActiveProductLeft.IsSatisfyEnabled = this._Session.ActiveProductLeft.IsSatisfyEnabled;
            }
        }

        /// <summary>
        /// Uses the second part of a version with at least three dot-separated parts. For "DV"
        /// software it needs at least 1, for other software more than 4. Example: "2.5.0" with
        /// other software gives 5 &gt; 4, so true; "2.4.1" gives false. An empty version or one
        /// with fewer than three parts returns true.
        /// </summary>
        private bool IsOKToSetVent(EarSide side)
        {
            bool isOKToSetVent = true;
            string software = (string)GetFittingSoftWareDataItem(side, "FittingSoftwareData.ProgrammingSoftware");
            string value = (string)GetFittingSoftWareDataItem(side, "FittingSoftwareData.ProgrammingSoftwareVersion");
            if (!string.IsNullOrEmpty(value))
            {
                string[] split = value.Split('.');
                if (split.Length > 2)
                {
                    int val = int.Parse(split[1]);
                    if (!string.IsNullOrEmpty(software) && software == "DV")
                    {
                        isOKToSetVent = val >= 1;
                    }
                    else
                    {
                        isOKToSetVent = val > 4;
                    }
                }
            }

            return isOKToSetVent;
        }

        /// <summary>
        /// Finds the position of the value in _NewVentValues and returns the entry at the same
        /// position in _OldVentValues. The loop stops at a match; without one, index ends at the
        /// last position. An empty _NewVentValues leaves index at -1, and the input is returned
        /// unchanged.
        /// </summary>
        private string GetOldMappedVentValue(string valueFromInstrument)
        {
            string mappedVent = valueFromInstrument;

            int index = -1;
            foreach (string value in this._NewVentValues)
            {
                index++;
                if (value == valueFromInstrument)
                {
                    break;
                }
            }

            if (index >= 0 && index <= this._OldVentValues.Length)
            {
                mappedVent = this._OldVentValues[index];
            }

            return mappedVent;
        }
        /// <summary>
        /// When shouldValidateVent is false, the instrument's value is always stored as is. When it
        /// is true, the raw value is kept only if the feature knows it as a Ratatosk id and
        /// IsOKToSetVent passes; otherwise the old mapped value is stored. A null feature or null
        /// value changes nothing.
        /// </summary>
        private void SetVentConfigurationValueFromInstrument(EarSide side, Feature feature, object featureValueFromInstrument, bool shouldValidateVent)
        {
            if (feature != null && featureValueFromInstrument != null)
            {
                if (feature.IsFeatureValueExistsForRatatoskID(featureValueFromInstrument.ToString()))
                {
                    if (shouldValidateVent)
                    {
                        if (this.IsOKToSetVent(side))
                        {
                            feature.Value = featureValueFromInstrument;
                        }
                        else
                        {
                            feature.Value = this.GetOldMappedVentValue(featureValueFromInstrument.ToString());
                        }
                    }
                    else
                    {
                        feature.Value = featureValueFromInstrument;
                    }
                }
                else
                {
                    if (shouldValidateVent)
                    {
                        feature.Value = this.GetOldMappedVentValue(featureValueFromInstrument.ToString());
                    }
                    else
                    {
                        feature.Value = featureValueFromInstrument;
                    }
                }
            }
        }

        /// <summary>
        /// If the instrument property's full name for the value under "CorfigConfiguration" differs
        /// from the value, that name is written back to the instrument. The feature always receives
        /// the original value. Nothing happens when the instrument, feature or value is null.
        /// </summary>
        private void ValidateAndSetCorfigConfigValues(EarSide side, Feature feature, object featureValueFromInstrument)
        {
            IRatatoskProduct instrument = GetInstrumentObject(side);
            if (feature != null && featureValueFromInstrument != null && instrument != null)
            {
                string value = featureValueFromInstrument.ToString();
                IRatatoskProperty prop = instrument.GetPropertyObject(feature.RatatoskID);
                if (prop != null)
                {
                    string replaceValueWithCorfig = prop.GetFullNameFromAllowedValues("CorfigConfiguration", value);
                    if (replaceValueWithCorfig != value)
                    {
                        prop.Set(replaceValueWithCorfig);
                    }
                }
                feature.Value = featureValueFromInstrument;
            }
        }
        #endregion Public Methods
    }
}
