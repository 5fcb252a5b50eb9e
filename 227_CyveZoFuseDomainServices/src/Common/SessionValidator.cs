/*
 * Checks that the session's object graph is present, one level at a time, before callers
 * dereference it. The levels are the session, an ear's active product, that product's programs, a
 * program's environment and the environment's features. Each check calls the one above it first,
 * so a true from a deep check means every object on that path is non-null. Every per-ear check
 * first throws ArgumentException for NO_EARS or BOTH_EARS instead of returning false.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using System;

namespace CyveZo.Fuse.DomainServices.Common
{
    internal class SessionValidator
    {
        private readonly ISession _Session;

        public SessionValidator(ISession session)
        {
            // A null session is accepted here. Every check that starts from IsSessionValid then
            // returns false.
            this._Session = session;
        }

        public bool IsSessionValid()
        {
            return this._Session != null;
        }

        public bool IsAudiogramsValid()
        {
            return this.IsSessionValid() && (this._Session.Audiograms != null);
        }

        public bool IsAudiogramValid(EarSide side)
        {
            VerifyEarSideOrThrow(side);
            // ContainsKey runs first, so the indexer is never reached for an ear that has no
            // entry.
            return this.IsAudiogramsValid() && 
                this._Session.Audiograms.ContainsKey(side) && 
                (this._Session.Audiograms[side] != null);
        }

        public bool IsActiveProductValid(EarSide side)
        {
            VerifyEarSideOrThrow(side);
            return this.IsSessionValid() && (_Session.GetActiveProduct(side) != null);
        }

        public bool IsHiFeaturesValid(EarSide side)
        {
            VerifyEarSideOrThrow(side);
            return this.IsActiveProductValid(side) &&
                (this._Session.GetActiveProduct(side).HIFeatures != null);
        }

        public bool IsAllFeaturesValid(EarSide side)
        {
            VerifyEarSideOrThrow(side);
            return this.IsActiveProductValid(side) && 
                (this._Session.GetActiveProduct(side).AllFeatures != null);
        }

        public bool IsProgramValid(EarSide side, int? programIndex = null)
        {
            VerifyEarSideOrThrow(side);
            // The same programIndex, null included, goes to GetProgram here and in the deeper
            // checks, so they all inspect the same program.
            return this.IsActiveProductValid(side) && 
                (this._Session.GetActiveProduct(side).GetProgram(programIndex) != null);
        }

        public bool IsEnvironmentValid(EarSide side, int? programIndex = null)
        {
            VerifyEarSideOrThrow(side);
            return this.IsProgramValid(side, programIndex) && 
                (this._Session.GetActiveProduct(side).GetProgram(programIndex).Environment != null);
        }

        public bool IsProductEnvironmentValid(EarSide side)
        {
            VerifyEarSideOrThrow(side);
            return this.IsProgramValid(side) && (this._Session.GetActiveProduct(side).Environments.Values != null);
        }

        public bool IsFeaturesValid(EarSide side, int? programIndex = null)
        {
            VerifyEarSideOrThrow(side);
            return this.IsEnvironmentValid(side, programIndex) && 
                (_Session.GetActiveProduct(side).GetProgram(programIndex).Environment.Features != null);
        }

        public bool IsInstrumentProgramValid(EarSide side)
        {
            VerifyEarSideOrThrow(side);
            return this.IsProgramValid(side);
        }

        public bool IsAllProgramsValid(EarSide side)
        {
            VerifyEarSideOrThrow(side);
            return IsActiveProductValid(side) && this._Session.GetActiveProduct(side).AllPrograms != null;
        }

        public bool IsBinaural()
        {
            return this._Session.IsBinaural;
        }

        private static void VerifyEarSideOrThrow(EarSide side)
        {
            // An empty or combined side is treated as a caller error, so callers such as
            // FeatureLocator check the side before calling.
            if (side == EarSide.NO_EARS || side == EarSide.BOTH_EARS)
                throw new ArgumentException("side");
        }
    }
}
