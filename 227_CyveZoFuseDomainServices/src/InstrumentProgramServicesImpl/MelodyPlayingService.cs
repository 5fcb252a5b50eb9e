/*
 * Plays, stops and polls melodies on one ear's current program by sending named instrument
 * commands. A feature ID is resolved through the feature locator, and only a melody feature sends
 * its command; the last ID played is remembered and reported while the instrument says playback is
 * not done. Every public call checks IsPlayingPossible first, so with no connection or no program
 * it does nothing or returns false or null.
 */
using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainServices.Common;
using CyveZo.Fuse.DomainServices.Repositories;

namespace CyveZo.Fuse.DomainServices.InstrumentProgramServicesImpl
{
    internal class MelodyPlayingService : InstrumentProgramServiceBase, IMelodyPlayingService
    {
        public static readonly string PlayCommand = "MelodyPlayer.Demo";
        public static readonly string StopCommand = "MelodyPlayer.Abort";
        public static readonly string IsDoneCommand = "MelodyPlayer.IsDone";

        private readonly IFeatureLocator _Locator;
        /// <summary>
        /// Set on each successful play and never cleared; it is returned only while IsPlaying is
        /// true.
        /// </summary>
        private string _LastPlayedFeature;
        


        public event Action<string> FeaturePlayed;
        public event Action<bool> PlayabilityChanged;

        public MelodyPlayingService(IDomainRepository<Domain.Interfaces.IActiveProduct> activeProductRepository,
            IDomainRepository<Domain.Interfaces.IProgram> programCommunicationRepository,
            IFeatureLocator featureLocator, EarSide side)
            : base(activeProductRepository, programCommunicationRepository, side)
        {
            Validator.VerifyNonNull(featureLocator);

            _Locator = featureLocator;
        }

        public bool IsPlayingPossible()
        {
            return IsConnected() && Program != null;
        }

        public void Play(string featureId)
        {
            if (IsPlayingPossible())
            {
                // The as cast yields null for a missing or non-melody feature, and PlayFeature
                // then skips the command and raises no FeaturePlayed.
                IMelodyFeature feature = _Locator.FindFeature(featureId, Side) as IMelodyFeature;
                PlayFeature(feature);
            }
        }

        public void Stop()
        {
            if (IsPlayingPossible())
            {
				Program.ExecuteCommandOnInstrument(StopCommand);
			}
        }

        public bool IsPlaying()
        {
            if (IsPlayingPossible())
            {
				// The instrument answers the done query; a result of false means a melody is still
				// playing, so true gives false, false gives true, and null or a non-bool result
				// gives false.
				object result = Program.ExecuteCommandOnInstrument(IsDoneCommand);
				return (result is bool) && !(bool)result;
            }
            return false;
        }

        public string GetPlayingFeature()
        {
            return IsPlaying() ? _LastPlayedFeature : null;
        }

        private void PlayFeature(IMelodyFeature myFeature)
        {
            // Program is checked again because the cached program can be refreshed to null by a
            // change notification.
            if (myFeature != null && Program != null)
            {
                _LastPlayedFeature = myFeature.ID;
                Program.ExecuteCommandOnInstrument(PlayCommand,myFeature.Command);
                RaiseFeaturePlayed(myFeature.ID);
            }
        }

        private void RaiseFeaturePlayed(string featureId)
        {
            Action<string> handler = FeaturePlayed;
            if (handler != null)
            {
                handler(featureId);
            }
        }

        private void RaisePlayabilityChanged(bool isPlayable)
        {
            Action<bool> handler = PlayabilityChanged;
            if (handler != null)
            {
                handler(isPlayable);
            }
        }

        protected override void HandleActiveProductChanged(EarSide side)
        {
            // The base refreshes ActiveProduct before IsPlayingPossible reads it; changes to the
            // program alone raise no PlayabilityChanged.
            base.HandleActiveProductChanged(side);
            if (side == Side)
            {
                RaisePlayabilityChanged(IsPlayingPossible());
            }
        }
    }
}
