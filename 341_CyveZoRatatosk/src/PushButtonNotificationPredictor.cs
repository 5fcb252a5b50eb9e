using System;
using System.Linq;

namespace CyveZo.Ratatosk
{
    using NLog;
    using CyveZo.Ratatosk;

    /// <summary>
    /// Class that can be used to predict if a device detects that the 'Push_To_Detect' button has been pressed.
    /// </summary>
    /// <remarks>
    /// <para>A device can only detect if its 'Push_To_Detect' button has been pressed if it is powered on, a low power modes (i.e. when the power level surpasses some level dependently on the platform), or if the 'Push_To_Detect' button has been pressed for a period of 10 seconds.
    /// The device holds a counter with a wrapping value that contains the number of times the 'Push_To_Detect' button has been continueously pressed divided by 400 ms, starting from the infinite time that the counter has not exceeded value 150.
    /// This class is used to predict, when an initial time of button press is known together with a counter value, at what time the same device will detect a change in the counter value.
    /// When such a change is detected by the device, the event DeviceRecoverButtonPress is send to the host. This event is therefore delayed in relation to the desired time of button press.
    /// This class makes it possible to avoid this delay. Hence the host can compute at what time the button were to be pressed (the estimate is always earlier than the actual time pressed) and perform the PushButton delegation to another device before the delay has transpired.
    /// </para>
    /// </remarks>
    /// <example>
    /// <para>When device 'A' sends the notification DeviceRecoverButtonPress, together with the counter holding value 3, and 'A' has not been in low power the last 10 seconds, we know the desired time of button press, which is approximately: eventArgs.EventOccuranceTime - 600 ms. This given, we can predict when the device detects that the button is pressed, as the next notification DeviceRecoverButtonPress, with counter value 10, is expected to be emitted at: ButtonPressTime + 4000 ms.</para>
    /// </example>
    internal class PushButtonNotificationPredictor
    {
        /// <summary>
        /// Logs under the "Ratatosk.Ble" category.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.Ble");

        /// <summary>
        /// The max value for the push button wrap around counter.
        /// </summary>
        internal const int PushButtonMaxCounter = 150;

        /// <summary>
        /// The time in milliseconds the push to detect button needs to be pressed for before the counter value increases by 1.
        /// </summary>
        internal const double MillisecondsPerCounterValue = 400.0;

        /// <summary>
        /// If the rough estimate of the button press-time is correct, then this will add some time to that estimate to guarantee that the button really was held long enough for us to recieve a pushbutton info notification.
        /// </summary>
        internal static double PushToDetectPredictionUncertaintyInMs
        {
            // Read from configuration on every access, with a default of 1000 ms.
            get
            {
                return RatatoskConfiguration.TryGetSetting<int>("CyveZo.Ratatosk.Communication", "PushToDetectPredictionUncertaintyInMs", 1000);
            }
        }

        /// <summary>
        /// Gets the time of button press.
        /// </summary>
        public DateTime ButtonPressTime { get; private set; }

        /// <summary>
        /// Gets the push to detect counter.
        /// </summary>
        public int PushToDetectCounter { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PushButtonNotificationPredictor" /> class.
        /// </summary>
        public PushButtonNotificationPredictor()
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PushButtonNotificationPredictor" /> class.
        /// </summary>
        /// <param name="buttonPressTime">The time of button press.</param>
        /// <param name="initialPushToDetectCounter">The initial push to detect counter.</param>
        public PushButtonNotificationPredictor(DateTime buttonPressTime, int initialPushToDetectCounter)
        {
            this.PushToDetectCounter = initialPushToDetectCounter;
            this.ButtonPressTime = buttonPressTime;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PushButtonNotificationPredictor" /> class as a clone of another PushButtonNotificationPredictor instance.
        /// </summary>
        /// <param name="original">The original.</param>
        public PushButtonNotificationPredictor(PushButtonNotificationPredictor original)
        {
            this.ButtonPressTime = original.ButtonPressTime;
            this.PushToDetectCounter = original.PushToDetectCounter;
        }

        /// <summary>
        /// Uses a 'Push_To_Detcount' counter value received together with a b 'DeviceRecoverButtonPress' notification to guess if the counter value was the first value emitted after fx. pressing the button, or the notification was part of a sequence of notifications caused by the button remaining pressed.
        /// After this method, the property 'ButtonPressTime' will hold the best estimate of when the button was actually pressed; this estimate will always be earlier than the actual time the button was pressed, by an amount of milliseconds that equals the value averageDetectPredictionDelayInMs; this prediction-delay is not constant, but benefits a lot from being kept as small as possible. The 'averageDetectPredictionDelayInMs' is totally dependent on the OS used by the device and should be determined empirically. 
        /// </summary>
        /// <param name="counter">The counter.</param>
        /// <returns><c>true</c> if the button was pressed again while a previous predection was still active; otherwise <c>false</c></returns>
        public bool UpdatePushButtonCounter(int counter)
        {
            return this.UpdatePushButtonCounter(DateTime.Now, counter);
        }

        /// <summary>
        /// Uses a 'Push_To_Detcount' counter value received together with a 'DeviceRecoverButtonPress' notification plus an estimated time of message arrival in the host to guess if the counter value was the first value emitted after pressing the button, or the notification was part of a sequence of notifications caused by the button remaining pressed.
        /// After this method, the 'ButtonPressTime' property will holds the best estimate of when the button was actually pressed; this estimate will always be earlier than the actual time the button was pressed, by an amount of milliseconds that equals the value averageDetectPredictionDelayInMs; this prediction-delay is not constant, but benefits a lot from being kept as small as possible. The 'averageDetectPredictionDelayInMs' is totally dependent on the OS used by the device and should be determined empirically. 
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        /// <param name="counter">The counter.</param>
        /// <returns><c>true</c> if the button was pressed again while a previous predection was still active; otherwise <c>false</c></returns>
        public bool UpdatePushButtonCounter(DateTime dateTime, int counter)
        {
            // Rejects values above 150. Negative counters are not checked.
            if (counter > PushButtonMaxCounter)
            {
                throw new ArgumentException("Unexpected value counter");
            }


            // A rising counter is taken as the start of a new press sequence. For example, 3 then
            // 10 is a new press.
            if (counter > this.PushToDetectCounter) //the counter has increased since last recieved value
            {
                if (PushButtonNotificationPredictor.Logger.IsTraceEnabled)
                {
                    PushButtonNotificationPredictor.Logger.Trace($"ButtonPress is predicted: ButtonPressTime={this.ButtonPressTime}, PushToDetectCounter={this.PushToDetectCounter}, ActualValue={counter}");
                }

                this.UpdateButtonPressTime(dateTime, counter);
                return true;
            }

            
            // A counter of 0 on either side skips the time check and is simply stored.
            if (counter > 0 && this.PushToDetectCounter > 0)//If we have already a button press detected
            {
                var timeSinceButtonPress = dateTime - this.ButtonPressTime; //total time since the button was pressed
                // The counter is expected to fall by one every 400 ms from 150, with the
                // uncertainty allowed for. For example, 5000 ms after the press with 1000 ms
                // uncertainty gives 150 - 10 = 140. A counter above that value means a fresh
                // press.
                var expectedCounter = PushButtonMaxCounter - (int)((timeSinceButtonPress.TotalMilliseconds - PushButtonNotificationPredictor.PushToDetectPredictionUncertaintyInMs) / MillisecondsPerCounterValue);

                if (counter > expectedCounter)
                {
                    if (PushButtonNotificationPredictor.Logger.IsTraceEnabled)
                    {
                        PushButtonNotificationPredictor.Logger.Trace($"ButtonPress is predicted: ButtonPressTime={this.ButtonPressTime}, ExpectedValue={expectedCounter}, ActualValue={counter}");
                    }

                    this.UpdateButtonPressTime(dateTime, counter);
                    return true;
                }
            }
            this.PushToDetectCounter = counter;
            return false;
        }

        /// <summary>
        /// Updates the button press time assuming this new recieved actual counter value is the initial value counted after the button has been depressed and then pressed again.
        /// From the counter values we can know the total time button was held, but we do not know the exact time it was pressed for the first time. So the best we can do is to guess...
        /// </summary>
        /// <param name="dateTime">The estimated time of message arrival.</param>
        /// <param name="counter">The counter.</param>
        private void UpdateButtonPressTime(DateTime dateTime, int counter)
        {
            this.PushToDetectCounter = counter;
            // Counts backwards from dateTime by (150 - counter) × 400 ms. For example, a counter of 148
            // puts the press 800 ms before dateTime.
            this.ButtonPressTime = dateTime.AddMilliseconds((counter - PushButtonMaxCounter) * MillisecondsPerCounterValue);
        }
    }
}
