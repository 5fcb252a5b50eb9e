/*
 * Converts between a byte record and an ADL properties object: DeSerialization takes fields from a
 * SerializationReader, and Serialization gives the same fields to a SerializationWriter, both in
 * one fixed sequence. Optional groups are present only when the object implements the matching
 * interface. Zero filler slots written by Serialization are consumed by bare ReadInt16/ReadInt32
 * calls at the same points, so a field added to one method must be added at the same position in
 * the other. During reading, Check compares time values with the total use time and clears the
 * shared _valid flag, and for AdlPropertiesDooku3V1 the finally block merges that flag into Valid.
 */
namespace CyveZo.XPlatform.ADL.Serializer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CyveZo.XPlatform.ADL.Interface;

    /// <summary>
    /// Generic over the concrete properties type so DeSerialization can create it with new T() and
    /// return it typed. The non-generic interface members at the end forward to these methods. The
    /// two private fields are per-call state reset at the start of DeSerialization, so one instance
    /// serves one deserialization at a time.
    /// </summary>
    internal class DataLoggingSerialization<T> : IAdlPropertiesSerialization
        where T : ADLPropertiesBase, new()
    {
        /// <summary>
        /// Filled during DeSerialization once the header fields are read. If reading fails earlier,
        /// it keeps whatever the previous call left, or null before any call.
        /// </summary>
        public Dictionary<string, object> DebugDataLogging { get; private set; }

        /// <summary>
        /// Result of the last DeSerialization. It is reset to Success at the start and recomputed
        /// only in the finally block when the created object is an AdlPropertiesDooku3V1; for other
        /// types it stays Success whatever Check found.
        /// </summary>
        public ValidStatus Valid { get; private set; }

        /// <summary>
        /// Upper bound used by Check. It is set from the reader before the first Check call, which
        /// is why TotalUseTime is read ahead of the time arrays.
        /// </summary>
        private double _totalTime;
        /// <summary>
        /// Running AND of every Check result and of the clogging version test. Once false it stays
        /// false until the next DeSerialization resets it.
        /// </summary>
        private bool _valid;

        /// <summary>
        /// Builds a new T and fills it from rawData in the writer's order, using interface casts to
        /// decide which optional groups the record holds. It returns null only when the Dooku3V1
        /// validation in the finally block fails; an exception from the reader still propagates
        /// after the finally block has run.
        /// </summary>
        public T DeSerialization(byte[] rawData)
        {
            this.Valid = ValidStatus.Success;
            this._valid = true;

            var properties = new T();
            // Cast once because the update interface gates two separate groups further down, one
            // before and one after the phone group.
            var adlPropertiesDooku2Extender = properties as IAdlPropertiesUpdate;

            try
            {
                using (var reader = SerializationReader.GetReader(rawData))
                {
                    var adlPropertiesWithVersion = properties as IAdlPropertiesVersion;
                    if (adlPropertiesWithVersion != null)
                    {
                        adlPropertiesWithVersion.Platform = reader.Platform;
                        adlPropertiesWithVersion.Version = reader.Version;
                    }

                    int[] histogramOnTime = reader.HistogramOnTime;
                    int numberOfDeviceBoots = reader.NumberOfDeviceBoots;
                    int numberOfPresetSwitches = reader.NumberOfPresetSwitches;
                    this._totalTime = reader.TotalUseTime;

                    DebugDataLogging = new Dictionary<string, object>() {
                        {"TotalUseTime", this._totalTime},
                        {"NumberOfDeviceBoots", numberOfDeviceBoots}
                    };

                    properties.HistogramOnTime = histogramOnTime;
                    properties.NumberOfDeviceBoots = numberOfDeviceBoots;
                    properties.NumberOfPresetSwitches = numberOfPresetSwitches;
                    properties.TotalUseTime = this._totalTime;
                    // Skips the 4-byte slot that Serialization fills with Write(0) right after
                    // TotalUseTime. Removing it would shift every later field.
                    reader.ReadInt32();
                    // Check returns its argument unchanged, so it can wrap the assignment while
                    // also updating _valid.
                    properties.UseTimePerPreset = this.Check(reader.UseTimePerPreset);
                    properties.HistogramOnMeanVolumeControlLevelPreset1 = reader.HistogramOnMeanVolumeControlLevelPreset1;
                    properties.MeanVolumeControlLevelPerPreset = reader.MeanVolumeControlLevelPerPreset;
                    properties.HistogramOnClassifiedEnvironmentPerPreset = this.Check(reader.HistogramOnClassifiedEnvironmentPerPreset);
                    properties.HistogramOnInputPowerPreset1 = this.Check(reader.HistogramOnInputPowerPreset1);
                    properties.MeanVolumeControlLevelPerEnvironmentPreset1 = reader.MeanVolumeControlLevelPerEnvironmentPreset1;
                    properties.Bass3StateHistogram = this.Check(reader.Bass3StateHistogram);

                    properties.SatisfyProgressPercentage = reader.SatisfyProgressPercentage;

                    // First of the two update-gated groups. The phone group sits between them, so
                    // this order must match the writer exactly.
                    if (adlPropertiesDooku2Extender != null)
                    {
                        adlPropertiesDooku2Extender.HistogramOnUseTimeFromFullChargeToLowBat = reader.HistogramOnUseTimeFromFullChargeToLowBat;
                    }

                    var adlPropertiesPhone = properties as IAdlPropertiesPhone;
                    if (adlPropertiesPhone != null)
                    {
                        adlPropertiesPhone.UseTimeInPhoneStreaming = this.Check(reader.UseTimeInPhoneStreaming);
                    }

                    if (adlPropertiesDooku2Extender != null)
                    {
                        adlPropertiesDooku2Extender.TotalUseTimeInCharger = reader.TotalUseTimeInCharger;
                        adlPropertiesDooku2Extender.HistogramOnChargeWhenEnteringCharger = reader.HistogramOnChargeWhenEnteringCharger;
                        adlPropertiesDooku2Extender.HistogramOnChargeWhenExitingCharger = reader.HistogramOnChargeWhenExitingCharger;
                        adlPropertiesDooku2Extender.NumberOfPowerDowns = reader.NumberOfPowerDowns;
                        adlPropertiesDooku2Extender.HistogramOnChargingTime = reader.HistogramOnChargingTime;
                        adlPropertiesDooku2Extender.HistogramOnIdleTimeInCharger = reader.HistogramOnIdleTimeInCharger;
                    }

                    var adlPropeprtiesMagneticInduction = properties as IAdlPropertiesMagneticInduction;
                    if (adlPropeprtiesMagneticInduction != null)
                    {
                        adlPropeprtiesMagneticInduction.UseTimeMiLinkUp = reader.UseTimeMiLinkUp;
                        adlPropeprtiesMagneticInduction.UseTimeMiLinkDown = reader.UseTimeMiLinkDown;
                    }

                    var adlPropertiesDooku2EpsonChargerError = properties as IAdlPropertiesEpsonCharger;
                    if (adlPropertiesDooku2EpsonChargerError != null)
                    {
                        adlPropertiesDooku2EpsonChargerError.EpsonChargerTempHighError = reader.EpsonChargerTempHighError;
                        adlPropertiesDooku2EpsonChargerError.EpsonChargerAdError = reader.EpsonChargerAdError;
                        adlPropertiesDooku2EpsonChargerError.EpsonChargerBatteryError = reader.EpsonChargerBatteryError;
                        adlPropertiesDooku2EpsonChargerError.EpsonChargerFlashSystemError = reader.EpsonChargerFlashSystemError;
                        adlPropertiesDooku2EpsonChargerError.EpsonChargerOverVoltageError = reader.EpsonChargerOverVoltageError;
                        adlPropertiesDooku2EpsonChargerError.EpsonChargerFlashCycleError = reader.EpsonChargerFlashCycleError;
                        adlPropertiesDooku2EpsonChargerError.EpsonChargerTempLowError = reader.EpsonChargerTempLowError;
                        adlPropertiesDooku2EpsonChargerError.EpsonChargerVoltageCommonCollectorLowError = reader.EpsonChargerVoltageCommonCollectorLowError;
                        // Consumes the 16-bit zero filler that Write((short)0) puts between the
                        // voltage error and the half-hour error.
                        reader.ReadInt16();
                        adlPropertiesDooku2EpsonChargerError.EpsonChargerHalfHourError = reader.EpsonChargerHalfHourError;

                        // Clogging is only present inside the charger-error group. Serialization
                        // writes the front pair, a version increment, then the rear pair and the
                        // mid pair.
                        var adlPropertiesDooktMicrophoneClogging = properties as IAdlPropertiesMicrophoneClogging;
                        if (adlPropertiesDooktMicrophoneClogging != null)
                        {
                            List<double> microphoneCloggingValuesFromAdl = new List<double>();
                            // Each MicrophoneClogging read returns the next pair, so the list ends
                            // up as front, rear, mid, with the version increment read between the
                            // first and second pair.
                            microphoneCloggingValuesFromAdl.AddRange(reader.MicrophoneClogging);

                            var ifDooku3Version = reader.Dooku3VersionAdd;
                            microphoneCloggingValuesFromAdl.AddRange(reader.MicrophoneClogging);
                            microphoneCloggingValuesFromAdl.AddRange(reader.MicrophoneClogging);

                            // Restores front, mid, rear order by taking indices 0-1, then 4-5,
                            // then 2-3. Example: Clogging {1,2,3,4,5,6} is written as 1,2 then 5,6
                            // then 3,4, giving the list {1,2,5,6,3,4}, which this line turns back
                            // into {1,2,3,4,5,6}.
                            adlPropertiesDooktMicrophoneClogging.Clogging = microphoneCloggingValuesFromAdl.Take(2).Concat(microphoneCloggingValuesFromAdl.Skip(4).Take(2)).Concat(microphoneCloggingValuesFromAdl.Skip(2).Take(2)).ToArray();

                            // Undoes the minus one that Serialization applies to Version. A stored
                            // version 4 plus the increment 1 read back gives 5 again.
                            var adlPropertiesDooku3V1 = properties as IAdlPropertiesVersion;
                            if (adlPropertiesDooku3V1 != null)
                            {
                                // increase version
                                adlPropertiesDooku3V1.Version = adlPropertiesDooku3V1.Version + ifDooku3Version;
                            }

                            // A zero increment makes the record fail validation. Any earlier
                            // Check result is kept.
                            this._valid &= ifDooku3Version != 0;
                        }
                        else
                        {
                            // Without clogging support, the two 4-byte zero slots that
                            // Serialization writes in its else branch are skipped so the accessory
                            // field lines up.
                            reader.ReadInt32();
                            reader.ReadInt32();
                        }
                    }

                    var adlPropertiesDooku2Accessory = properties as IAdlPropertiesAccessory;
                    if (adlPropertiesDooku2Accessory != null)
                    {
                        adlPropertiesDooku2Accessory.Accessory = reader.Accessory;
                    }

                    var adlPropertiesDooku2TappingOnDevice = properties as IAdlPropertiesTappingOnDevice;
                    if (adlPropertiesDooku2TappingOnDevice != null)
                    {
                        adlPropertiesDooku2TappingOnDevice.TappingOnDevice = reader.TappingOnDevice;
                    }
                }
            }
            finally
            {
                // Runs even when reading threw. If GetReader or the call below throws here, that
                // exception replaces any exception from the try block.
                if (properties is AdlPropertiesDooku3V1)
                {
                    using (var writer = SerializationReader.GetReader(rawData))
                    {
                        // The argument is the index of the last whole 4-byte word of rawData, e.g.
                        // 99 for a 400-byte record. The second reader's Valid is read after this
                        // call.
                        writer.ReadInt32(rawData.Length / 4 - 1);
                        ValidStatus localValid = writer.Valid;

                        // A failed Check combined with a Success reader status becomes
                        // ErrorOutOfTimeLimit. A non-Success reader status is kept as is even when
                        // Check passed. Example: _valid false with Success gives
                        // ErrorOutOfTimeLimit, while _valid true with any status gives that
                        // status.
                        this.Valid = !this._valid && localValid == ValidStatus.Success ? ValidStatus.ErrorOutOfTimeLimit : localValid;
                        if (this.Valid != ValidStatus.Success)
                        {
                            // Callers receive null and must read Valid for the reason.
                            properties = null;
                        }
                    }
                }
            }

            return properties;
        }

        /// <summary>
        /// Accepts values from 0 up to the total use time plus 0.002. With a total of 10.0, the
        /// value 10.0015 passes, while 10.003 or -0.001 clear _valid. NaN also fails because both
        /// comparisons are false.
        /// </summary>
        private double Check(double value)
        {
            this._valid &= value >= 0 && value <= this._totalTime + 0.002;
            return value;
        }

        private double[] Check(double[] value)
        {
            foreach (var v in value)
            {
                Check(v);
            }
            return value;
        }

        /// <summary>
        /// Walks both dimensions from lower to upper bound inclusive. A dimension of length zero
        /// has an upper bound below its lower bound, so the body never runs.
        /// </summary>
        private double[,] Check(double[,] value)
        {
            int rows = value.GetUpperBound(0);
            int cols = value.GetUpperBound(1);
            for (int row = value.GetLowerBound(0); row <= rows; row++)
            {
                for (int col = value.GetLowerBound(1); col <= cols; col++)
                {
                    double v = value[row, col];
                    Check(v);
                }
            }
            return value;
        }

        /// <summary>
        /// Writes the same field sequence that DeSerialization reads, including the zero filler
        /// slots. CheckParameter runs first, so a wrongly sized array throws before any writer is
        /// created; a null argument fails there with NullReferenceException.
        /// </summary>
        public byte[] Serialization(ADLPropertiesBase adlPropertiesDooku2)
        {
            this.CheckParameter(adlPropertiesDooku2);

            var adlPropertiesDooku2Extender = adlPropertiesDooku2 as IAdlPropertiesUpdate;

            using (var writer = SerializationWriter.GetWriter())
            {
                var adlPropertiesWithVersion = adlPropertiesDooku2 as IAdlPropertiesVersion;
                if (adlPropertiesWithVersion != null)
                {
                    writer.Platform = adlPropertiesWithVersion.Platform;

                    // not that beautiful
                    var version = adlPropertiesDooku2 is IAdlPropertiesMicrophoneClogging ?
                                    adlPropertiesWithVersion.Version - 1 :
                                    adlPropertiesWithVersion.Version;
                    // For clogging-capable objects the stored version is one less, and the
                    // Dooku3VersionAdd(1) written later lets DeSerialization add it back. For
                    // example, Version 5 is stored as 4.
                    writer.Version = version;
                }

                writer.HistogramOnTime = adlPropertiesDooku2.HistogramOnTime;
                writer.NumberOfDeviceBoots = adlPropertiesDooku2.NumberOfDeviceBoots;
                writer.NumberOfPresetSwitches = adlPropertiesDooku2.NumberOfPresetSwitches;
                writer.TotalUseTime = adlPropertiesDooku2.TotalUseTime;
                writer.Write(0);
                writer.UseTimePerPreset = adlPropertiesDooku2.UseTimePerPreset;
                writer.HistogramOnMeanVolumeControlLevelPreset1 = adlPropertiesDooku2.HistogramOnMeanVolumeControlLevelPreset1;
                writer.MeanVolumeControlLevelPerPreset = adlPropertiesDooku2.MeanVolumeControlLevelPerPreset;
                writer.HistogramOnClassifiedEnvironmentPerPreset = adlPropertiesDooku2.HistogramOnClassifiedEnvironmentPerPreset;
                writer.HistogramOnInputPowerPreset1 = adlPropertiesDooku2.HistogramOnInputPowerPreset1;
                writer.MeanVolumeControlLevelPerEnvironmentPreset1 = adlPropertiesDooku2.MeanVolumeControlLevelPerEnvironmentPreset1;
                writer.Bass3StateHistogram = adlPropertiesDooku2.Bass3StateHistogram;

                writer.SatisfyProgressPercentage = adlPropertiesDooku2.SatisfyProgressPercentage;

                if (adlPropertiesDooku2Extender != null)
                {
                    writer.HistogramOnUseTimeFromFullChargeToLowBat = adlPropertiesDooku2Extender.HistogramOnUseTimeFromFullChargeToLowBat;
                }

                var adlPropertiesPhone = adlPropertiesDooku2 as IAdlPropertiesPhone;
                if (adlPropertiesPhone != null)
                {
                    writer.UseTimeInPhoneStreaming = adlPropertiesPhone.UseTimeInPhoneStreaming;
                }

                if (adlPropertiesDooku2Extender != null)
                {
                    writer.TotalUseTimeInCharger = adlPropertiesDooku2Extender.TotalUseTimeInCharger;
                    writer.HistogramOnChargeWhenEnteringCharger = adlPropertiesDooku2Extender.HistogramOnChargeWhenEnteringCharger;
                    writer.HistogramOnChargeWhenExitingCharger = adlPropertiesDooku2Extender.HistogramOnChargeWhenExitingCharger;
                    writer.NumberOfPowerDowns = adlPropertiesDooku2Extender.NumberOfPowerDowns;
                    writer.HistogramOnChargingTime = adlPropertiesDooku2Extender.HistogramOnChargingTime;
                    writer.HistogramOnIdleTimeInCharger = adlPropertiesDooku2Extender.HistogramOnIdleTimeInCharger;
                }

                var adlPropeprtiesMagneticInduction = adlPropertiesDooku2 as IAdlPropertiesMagneticInduction;
                if (adlPropeprtiesMagneticInduction != null)
                {
                    writer.UseTimeMiLinkUp = adlPropeprtiesMagneticInduction.UseTimeMiLinkUp;
                    writer.UseTimeMiLinkDown = adlPropeprtiesMagneticInduction.UseTimeMiLinkDown;
                }

                var adlPropertiesDooku2EpsonChargerError = adlPropertiesDooku2 as IAdlPropertiesEpsonCharger;
                if (adlPropertiesDooku2EpsonChargerError != null)
                {
                    writer.EpsonChargerTempHighError = adlPropertiesDooku2EpsonChargerError.EpsonChargerTempHighError;
                    writer.EpsonChargerAdError = adlPropertiesDooku2EpsonChargerError.EpsonChargerAdError;
                    writer.EpsonChargerBatteryError = adlPropertiesDooku2EpsonChargerError.EpsonChargerBatteryError;
                    writer.EpsonChargerFlashSystemError = adlPropertiesDooku2EpsonChargerError.EpsonChargerFlashSystemError;
                    writer.EpsonChargerOverVoltageError = adlPropertiesDooku2EpsonChargerError.EpsonChargerOverVoltageError;
                    writer.EpsonChargerFlashCycleError = adlPropertiesDooku2EpsonChargerError.EpsonChargerFlashCycleError;
                    writer.EpsonChargerTempLowError = adlPropertiesDooku2EpsonChargerError.EpsonChargerTempLowError;
                    writer.EpsonChargerVoltageCommonCollectorLowError = adlPropertiesDooku2EpsonChargerError.EpsonChargerVoltageCommonCollectorLowError;
                    writer.Write((short)0);
                    writer.EpsonChargerHalfHourError = adlPropertiesDooku2EpsonChargerError.EpsonChargerHalfHourError;

                    var adlPropertiesDooktMicrophoneClogging = adlPropertiesDooku2 as IAdlPropertiesMicrophoneClogging;
                    if (adlPropertiesDooktMicrophoneClogging != null)
                    {
                        // Clogging is split into three pairs at indices 0-1, 2-3 and 4-5.
                        var front = adlPropertiesDooktMicrophoneClogging.Clogging.Take(2).ToArray();
                        var mid = adlPropertiesDooktMicrophoneClogging.Clogging.Skip(2).Take(2).ToArray();
                        var rear = adlPropertiesDooktMicrophoneClogging.Clogging.Skip(4).Take(2).ToArray();

                        writer.MicrophoneClogging = front;

                        // The order is front, increment, rear, mid. DeSerialization depends on
                        // exactly this order to rebuild the array.
                        writer.Dooku3VersionAdd(1);
                        writer.MicrophoneClogging = rear;
                        writer.MicrophoneClogging = mid;
                    }
                    else
                    {
                        writer.Write(0);
                        writer.Write(0);
                    }
                }

                var adlPropertiesDooku2Accessory = adlPropertiesDooku2 as IAdlPropertiesAccessory;
                if (adlPropertiesDooku2Accessory != null)
                {
                    writer.Accessory = adlPropertiesDooku2Accessory.Accessory;
                }

                var adlPropertiesDooku2TappingOnDevice = adlPropertiesDooku2 as IAdlPropertiesTappingOnDevice;
                if (adlPropertiesDooku2TappingOnDevice != null)
                {
                    writer.TappingOnDevice = adlPropertiesDooku2TappingOnDevice.TappingOnDevice;
                }

                // Sets the writer's Valid flag only for the same type for which DeSerialization
                // reads a Valid status back.
                if (adlPropertiesDooku2 is AdlPropertiesDooku3V1)
                {
                    writer.Valid = true;
                }

                return writer.GetBuffer();
            }
        }

        /// <summary>
        /// Enforces fixed array lengths: 4 for Bass3StateHistogram and, for update-capable objects,
        /// 12, 11, 11, 10 and 8 for the five charger-related histograms. Each mismatch throws
        /// ArgumentException naming the field and both sizes.
        /// </summary>
        private void CheckParameter(ADLPropertiesBase adlPropertiesDooku2)
        {
            if (adlPropertiesDooku2.Bass3StateHistogram.Length != 4)
            {
                throw new ArgumentException(String.Format("Bass3StateHistogram has the wrong size {0} != {1}", adlPropertiesDooku2.Bass3StateHistogram.Length, 4), "adlPropertiesDooku2");
            }

            var adlPropertiesDooku2Extender = adlPropertiesDooku2 as IAdlPropertiesUpdate;

            if (adlPropertiesDooku2Extender != null)
            {
                if (adlPropertiesDooku2Extender.HistogramOnUseTimeFromFullChargeToLowBat.Length != 12)
                {
                    throw new ArgumentException(String.Format("HistogramOnUseTimeFromFullChargeToLowBat has the wrong size {0} != {1}", adlPropertiesDooku2Extender.HistogramOnUseTimeFromFullChargeToLowBat.Length, 12), "adlPropertiesDooku2");
                }

                if (adlPropertiesDooku2Extender.HistogramOnChargeWhenEnteringCharger.Length != 11)
                {
                    throw new ArgumentException(String.Format("HistogramOnChargeWhenEnteringCharger has the wrong size {0} != {1}", adlPropertiesDooku2Extender.HistogramOnChargeWhenEnteringCharger.Length, 11), "adlPropertiesDooku2");
                }

                if (adlPropertiesDooku2Extender.HistogramOnChargeWhenExitingCharger.Length != 11)
                {
                    throw new ArgumentException(String.Format("HistogramOnChargeWhenExitingCharger has the wrong size {0} != {1}", adlPropertiesDooku2Extender.HistogramOnChargeWhenExitingCharger.Length, 11), "adlPropertiesDooku2");
                }

                if (adlPropertiesDooku2Extender.HistogramOnChargingTime.Length != 10)
                {
                    throw new ArgumentException(String.Format("HistogramOnChargingTime has the wrong size {0} != {1}", adlPropertiesDooku2Extender.HistogramOnChargingTime.Length, 10), "adlPropertiesDooku2");
                }

                if (adlPropertiesDooku2Extender.HistogramOnIdleTimeInCharger.Length != 8)
                {
                    throw new ArgumentException(String.Format("HistogramOnIdleTimeInCharger has the wrong size {0} != {1}", adlPropertiesDooku2Extender.HistogramOnIdleTimeInCharger.Length, 8), "adlPropertiesDooku2");
                }
            }
        }

        /// <summary>
        /// Explicit interface members forward to the typed methods. The T result is returned as
        /// ADLPropertiesBase through the type constraint.
        /// </summary>
        ADLPropertiesBase IAdlPropertiesSerialization.DeSerialization(byte[] data)
        {
            return this.DeSerialization(data);
        }

        byte[] IAdlPropertiesSerialization.Serialization(ADLPropertiesBase data)
        {
            return this.Serialization(data);
        }
    }
}
