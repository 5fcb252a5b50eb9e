/*
 * Holds nine logger error values for a charger. Each is stored as an int, but its setter limits it
 * to 0 through 65535, the ushort range, through the shared CheckArgument. The default constructor
 * leaves every value at zero. The copy constructor lets the AdlPropertiesVersion chain copy
 * Version and Platform; then, only when the source is itself a charger object, it copies the nine
 * values through the setters, so each one is validated again.
 */
using CyveZo.XPlatform.ADL.Interface;
using System;

namespace CyveZo.XPlatform.ADL
{
    public class AdlPropertiesEpsonCharger : AdlPropertiesVersion, IAdlPropertiesEpsonCharger
    {
        /// <summary>
        /// Representing error state in logger of epson charger
        /// </summary>
        private int _halfHourError;

        /// <summary>
        /// Each backing field here is written only through its matching property setter, which
        /// keeps it within 0 to 65535.
        /// </summary>
        private int _voltageCommonCollectorLowError;

        private int _tempLowError;

        private int _flashCycleError;

        private int _overVoltageError;

        private int _flashSystemError;

        private int _batteryError;

        private int _adError;

        private int _tempHighError;

        public int EpsonChargerHalfHourError
        {
            get => _halfHourError;
            // CheckArgument runs before the assignment, so a rejected value throws and the
            // previous value is kept.
            set { CheckArgument(value, nameof(EpsonChargerHalfHourError)); _halfHourError = value; }
        }

        public int EpsonChargerVoltageCommonCollectorLowError
        {
            get => _voltageCommonCollectorLowError;
            set { CheckArgument(value, nameof(EpsonChargerVoltageCommonCollectorLowError)); _voltageCommonCollectorLowError = value; }
        }

        public int EpsonChargerTempLowError
        {
            get => _tempLowError;
            set { CheckArgument(value, nameof(EpsonChargerTempLowError)); _tempLowError = value; }
        }

        public int EpsonChargerFlashCycleError
        {
            get => _flashCycleError;
            set { CheckArgument(value, nameof(EpsonChargerFlashCycleError)); _flashCycleError = value; }
        }

        public int EpsonChargerOverVoltageError
        {
            get => _overVoltageError;
            set { CheckArgument(value, nameof(EpsonChargerOverVoltageError)); _overVoltageError = value; }
        }

        public int EpsonChargerFlashSystemError
        {
            get => _flashSystemError;
            set { CheckArgument(value, nameof(EpsonChargerFlashSystemError)); _flashSystemError = value; }
        }

        public int EpsonChargerBatteryError
        {
            get => _batteryError;
            set { CheckArgument(value, nameof(EpsonChargerBatteryError)); _batteryError = value; }
        }

        public int EpsonChargerAdError
        {
            get => _adError;
            set { CheckArgument(value, nameof(EpsonChargerAdError)); _adError = value; }
        }

        public int EpsonChargerTempHighError
        {
            get => _tempHighError;
            set { CheckArgument(value, nameof(EpsonChargerTempHighError)); _tempHighError = value; }
        }

        public AdlPropertiesEpsonCharger()
        {

        }


        /// <summary>
        /// Initializer using other ADL properties as base.
        /// </summary>
        /// <param name="baseProperties"></param>
        public AdlPropertiesEpsonCharger(ADLPropertiesBase baseProperties) : base(baseProperties)
        {
            // A source of another type leaves all nine values at their zero defaults.
            if (!(baseProperties is AdlPropertiesEpsonCharger properties)) return;
            EpsonChargerHalfHourError = properties.EpsonChargerHalfHourError;
            EpsonChargerVoltageCommonCollectorLowError = properties.EpsonChargerVoltageCommonCollectorLowError;
            EpsonChargerTempLowError = properties.EpsonChargerTempLowError;
            EpsonChargerFlashCycleError = properties.EpsonChargerFlashCycleError;
            EpsonChargerOverVoltageError = properties.EpsonChargerOverVoltageError;
            EpsonChargerFlashSystemError = properties.EpsonChargerFlashSystemError;
            EpsonChargerBatteryError = properties.EpsonChargerBatteryError;
            EpsonChargerAdError = properties.EpsonChargerAdError;
            EpsonChargerTempHighError = properties.EpsonChargerTempHighError;
        }

        /// <summary>
        /// Shared by all nine setters; the property name is used only in the exception message.
        /// </summary>
        private static void CheckArgument(int value, string property)
        {
            // Example: 65535 is accepted, while 65536 or -1 throws ArgumentOutOfRangeException, so
            // every stored value fits in an unsigned 16-bit number.
            if (value < 0 || value > ushort.MaxValue)
            {
                throw new ArgumentOutOfRangeException($"The number {value} for the property {property} is overflowing");
            }
        }

    }
}
