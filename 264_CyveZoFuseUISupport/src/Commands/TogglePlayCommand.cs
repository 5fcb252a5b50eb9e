/*
 * Starts or stops melody playback of one feature through a shared service, and reports whether
 * that feature is the one playing. The constructor subscribes to the service's events, turning
 * them into IsPlaying change notifications and CanExecuteChanged, so Dispose must be called to
 * detach them.
 */
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.DomainServices;
using System;
using System.Windows.Input;

namespace CyveZo.Fuse.UI.Support.Commands
{
    public class TogglePlayCommand : PresentationBase, ICommand, IDisposable
    {
        private readonly ArgumentValidator _Validator = new ArgumentValidator();

        private readonly Action<string> _FeaturePlayedHandler;
        private readonly IMelodyPlayingService _Service;
        private readonly string _FeatureId;
        private bool _IsPlayRequestInProgress;

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// True only when this command requested play and the service reports this feature as
        /// playing, so another feature starting makes it false while the flag stays set.
        /// </summary>
        public virtual bool IsPlaying => _IsPlayRequestInProgress && _Service.GetPlayingFeature() == _FeatureId;

        public TogglePlayCommand(IMelodyPlayingService service, string featureId)
        {
            _Validator.VerifyParamsNonNull(service, featureId);

            _Service = service;
            _FeatureId = featureId;
            // Kept in a field so Dispose can remove the same delegate; the played id is ignored.
            _FeaturePlayedHandler = s => RaisePropertyChanged(() => IsPlaying);
            _Service.FeaturePlayed += _FeaturePlayedHandler;
            _Service.PlayabilityChanged += RaiseCanExecuteChanged;
        }

        public virtual bool CanExecute(object parameter)
        {
            return _Service.IsPlayingPossible();
        }

        public virtual void Execute(object parameter)
        {
            if (IsPlaying)
            {
                _IsPlayRequestInProgress = false;
                _Service.Stop();
            }
            else
            {
                _IsPlayRequestInProgress = true;
                _Service.Play(_FeatureId);
            }

            RaisePropertyChanged(() => IsPlaying);
        }

        public void Dispose()
        {
            _Service.FeaturePlayed -= _FeaturePlayedHandler;
            _Service.PlayabilityChanged -= RaiseCanExecuteChanged;
        }

        /// <summary>
        /// The bool is ignored; listeners must call CanExecute again to get the service's current
        /// state.
        /// </summary>
        private void RaiseCanExecuteChanged(bool canExecute)
        {
            CanExecuteChanged?.Invoke(this, new EventArgs());
        }
    }
}
