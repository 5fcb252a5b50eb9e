/*
 * Gathers every setting of one measurement as public fields of a serializable struct with no
 * validation. The settings run from identification, mode, signal and averaging, through coupler,
 * ear piece, transducer and reference microphone, to manufacturer, module and date.
 */
using System;

namespace Privevex.IMC2.DataDefinitions
{
    [Serializable]
    public struct MeasurementConditions
    {
        public TMeasurementIdentification   MeasurementIdentification;      // The measurement identification.
        public TMeasurementMode             MeasurementMode;
        public int                          DevTypeCode;
        public TSide                        Side;
        /// <summary>
        /// Copying the struct copies only the array reference, so two copies share and mutate the
        /// same Percentiles array; the array is null by default.
        /// </summary>
        public int[]                        Percentiles;
        public TSignalType                  SignalType;
        public int                          SignalLevel;
        /// <summary>
        /// Being nullable, SignalFrequencyRange can mark absence with null, unlike the other int
        /// fields, whose unset value is 0.
        /// </summary>
        public int?                         SignalFrequencyRange;
        public TSignalOutput                SignalOutput;
        public TAveragingType               AveragingType;
        public int                          AveragingTime;
        public TMLECorrection               MLECorrection;
        public TCouplerType                 CouplerType;
        public TCouplerAdapter              CouplerAdapter;
        public TEarPiece                    EarPiece;
        public TTransducerType              TransducerType;
        public string                       TransducerId;
        public int                          FreeFieldAngle;
        public int                          SignalDuration;
        public TVocalEffort                 VocalEffort;
        public TReferenceMicrophonePosition ReferenceMicrophonePostion;
        public TMeasurementResolution       MeasurementResolution;
        public int                          ManufactureCode;
        public int                          ModuleID;
        /// <summary>
        /// A default instance has Date equal to DateTime.MinValue.
        /// </summary>
        public DateTime                     Date;
    }
}
