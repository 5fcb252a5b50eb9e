/*
 * Keeps the last LED signal chosen for each side and, on every change, turns both into dongle LED
 * patterns and sends them to the device in one call. Setting one side sends the other side's
 * remembered value again, so callers only name the side they change. Until a side has been set,
 * its field holds the enum's default value, which is converted and sent like any other signal.
 */
using System.Collections.Generic;
using System;
using Nibelung.CPD;
using CyveZo.Ratatosk;

namespace CyveZo.Ratatosk.Communication.FittingDongleDriver
{
    internal class CpdLedController
    {
        internal ICPDevice _cpd;
        Airlink2LedSignal _leftLedValue;
        Airlink2LedSignal _rightLedValue;

        /// <summary>
        /// Several signals share one pattern (TestModeStart, TestMode and TestModeSlowBlink all
        /// give TestRunning), so a pattern can't be mapped back to a single signal. A signal
        /// missing from this table makes SetLed throw.
        /// </summary>
        static readonly Dictionary<Airlink2LedSignal, LedPattern> LedPatternMap = new()
        {
            { Airlink2LedSignal.Off, LedPattern.AllOff },
            { Airlink2LedSignal.Green, LedPattern.Green },
            { Airlink2LedSignal.Yellow, LedPattern.YellowSolid },
            { Airlink2LedSignal.Blue, LedPattern.Blue },
            { Airlink2LedSignal.RgbPattern1, LedPattern.RgbPattern1 },
            { Airlink2LedSignal.RgbPattern2, LedPattern.RgbPattern2 },
            { Airlink2LedSignal.FastBlinkRgb, LedPattern.FastBlinkRgb },
            { Airlink2LedSignal.FastBlinkRed, LedPattern.FastBlinkRed },
            { Airlink2LedSignal.FastBlinkGreen, LedPattern.FastBlinkGreen },
            // The fitting states show as the dongle's own state patterns.
            { Airlink2LedSignal.Standby, LedPattern.Launched },
            { Airlink2LedSignal.DetectionStart, LedPattern.NotConnected },
            { Airlink2LedSignal.DataTransferStart, LedPattern.DataTransfer },
            { Airlink2LedSignal.DataTransferEnd, LedPattern.Connected },
            { Airlink2LedSignal.DownloadToAidStart, LedPattern.DataTransfer },
            { Airlink2LedSignal.TestModeStart, LedPattern.TestRunning },
            { Airlink2LedSignal.TestMode, LedPattern.TestRunning },
            { Airlink2LedSignal.TestModeSlowBlink, LedPattern.TestRunning },
            { Airlink2LedSignal.EarMarkOn, LedPattern.Connected },
            { Airlink2LedSignal.EarMarkSlowBlink, LedPattern.Connected },
            { Airlink2LedSignal.Jallerix2ActProgramOn, LedPattern.Connected },
        };

        public CpdLedController(ICPDevice cpd)
        {
            _cpd = cpd;
        }

        /// <summary>
        /// Stores the signal for the chosen side or sides, then sends both sides. Example: after
        /// SetLed(Blue, Both), calling SetLed(Green, Left) sends Green for left and Blue for right.
        /// </summary>
        public void SetLed(Airlink2LedSignal signal, Side side)
        {
            switch (side)
            {
                case Side.Right:
                    _rightLedValue = signal;
                    break;
                case Side.Left:
                    _leftLedValue = signal;
                    break;
                case Side.Both:
                    _rightLedValue = _leftLedValue = signal;
                    break;
                default:
                    // Throws before either field changes, so an unknown Side leaves both stored
                    // values and the LEDs as they were.
                    throw new ArgumentException($"Unsupported Side: {side} (0x{(byte)side:X2})",
                        nameof(side));
            }

            // Both sides are converted before SetLeds is called. If either signal has no pattern,
            // ArgumentException is thrown after the field was updated, so nothing is sent for that
            // call.
            _cpd.LED.SetLeds(Airlink2LedSignalToLedColor(_leftLedValue), Airlink2LedSignalToLedColor(_rightLedValue));
        }

        static LedPattern Airlink2LedSignalToLedColor(Airlink2LedSignal signal)
        {
            // TryGetValue turns a missing key into an ArgumentException whose message shows the
            // enum value and its byte in hex.
            if (!LedPatternMap.TryGetValue(signal, out LedPattern ledPattern))
                throw new ArgumentException($"Unsupported Airlink2LedSignal: {signal} (0x{(byte)signal:X2})",
                    nameof(signal));

            return ledPattern;
        }
    }
}
