using System.Linq.Expressions;
using System.Timers;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.UI.Support.ViewModelSupport.Commands;

namespace CyveZo.Fuse.UI.Support.Commands
{
    /// @class CyveZo#Fuse#UI#Support#ViewModelSupport#Commands#TimeoutTogglePlayCommand
    /// @brief  A timeout toggle play command. This may be for internal use by Melody only.
    /// @date  3/21/2016
    public class TimeoutTogglePlayCommand : TogglePlayCommand
    {
        #region Fields

        /// @var  _Timeout
        /// @brief  The timeout in ms.  Set to a default of 500ms.
        /// @date  3/21/2016
        private int _Timeout = 500;
        #endregion

        #region Properties

        /// @property  Timeout
        /// @brief  Gets or sets the milliseconds to time out play, when timeout is complete
        /// this b will send a <see cref="RaisePropertyChanged"/> event, which in turn updates the melody button
        /// to reflect teh IsPLaying state.
        /// @returns  The time in milliseconds to keep repeated play calling. Defaults to 500.
        /// @date  3/21/2016
        public int Timeout
        {
            get
            {
                return _Timeout;
            }
            set
            {
                // TWO-WAY BINDING IS NOT SUPPORTED FOR THIS COMMAND
                _Timeout = value;
            }
        }
        #endregion

        #region Constructors
        /// @fn  public TimeoutTogglePlayCommand(IMelodyPlayingService service, string featureId)
        /// @brief  Constructor.
        /// @param  [in,out]  service    The melody playing service object.
        /// @param  featureId  Identifier for the feature.
        public TimeoutTogglePlayCommand(IMelodyPlayingService service, string featureId)
            : base(service, featureId)
        {
        }
        #endregion

        #region Public Methods

        /// @fn  public override void Execute(object parameter)
        /// @brief  Starts the timer and sends CommandChangedProeprty when it completes. This in
        /// turn calls a property getter.
        /// @param  parameter  The sender&apos;s parameter of the command..
        public override void Execute(object parameter)
        {
            base.Execute(parameter);
            // Each Execute makes its own timer with no field holding it, so repeated presses run
            // several timers side by side.
            var timer = new Timer(_Timeout){AutoReset = true, Enabled = true};
            // Elapsed fires on a thread-pool thread, not the UI thread.
            timer.Elapsed += (s, args) =>
                {
                    // a property changed is sent which forces the UI to grab IsPlaying and
                    // if it is still true then the timer is reset.
                    RaisePropertyChanged(() => IsPlaying);
                    if (IsPlaying)
                    {
                        // Setting Interval again restarts the countdown, so polling goes on every
                        // Timeout ms while IsPlaying is true.
                        timer.Interval = _Timeout;
                        return;
                    }

                    // The timer stops and is released on the first tick where IsPlaying is false.
                    timer.Dispose();
                };
        }
        #endregion
    }
}
