/*
 * Declares the contract for one program slot, which exposes a single Program and a list of
 * Environments with a current one. The current environment can be changed by object or by string,
 * and the slot raises events carrying two Environment or two Program values. Environment lookups
 * take a string id.
 */
using System.Collections.Generic;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeature.Interfaces;
using System;

namespace CyveZo.Fuse.Domain.Interfaces
{
    public interface IProgramSlot
    {
        string AutoProgramType { get; set; }
        Environment CurrentEnvironment { get; set; }
        event EventHandler<EventArgs<Environment, Environment>> CurrentEnvironmentChanged;
        string DefaultEnvironmentName { get; set; }
        /// <summary>
        /// Dispose is declared here directly rather than by inheriting IDisposable, so a using
        /// statement cannot dispose a slot through this interface type.
        /// </summary>
        void Dispose();
        List<string> EnvironmentExcludes { get; set; }
        List<string> EnvironmentIncludes { get; set; }
        ObservableList<Environment> Environments { get; }
        Environment GetAlternateEnvironment(string id);
        Environment GetEnvironment(string id);
        void InitialFit();
        bool IsActive { get; }
        bool IsAutoProgram { get; }
        bool IsAvailable { get; set; }
        bool IsHIEnabled { get; set; }
        Program Program { get; }
        int SlotIndex { get; set; }
        event EventHandler<EventArgs<Program, Program>> ProgramChangedEvent;
        void ResetEnvironment();
        void SetCurrentEnvironment(string environment);
        void ResetAllFeaturesValue();
        IFeature GetEnvironmentFeatureById(string featureId);
        ObjectName GetEnvironmentDescription();
    }
}
