using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeature.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse.DomainServices
{
    /// <summary>
    /// Provides the feature service interface API for use by the TSG protocol API.
    /// </summary>
    public interface ITsgFeatureService : IFeatureService, ISetFeatures
    {
        /// <summary>
        /// Determines whether the domain is in a stable state
        /// </summary>
        bool IsDomainStable();
        /// <summary>
        /// Determines whether device sides are linked with a TSG Link
        /// </summary>
        bool IsTsgLinked { get; }
        /// <summary>
        /// Determines if TSG link is possible between devices, e.g. the device has two sides or it is full-fix. 
        /// NOTE: if this returns false, EarSide.LEFT_EAR and EarSide.RIGHT_EAR are the same DeviceEarSide instance
        /// </summary>
        bool IsTsgLinkAvailable { get; }
        /// <summary>
        /// Checks if a TSG link exists between devices in both programs, not just the active program
        /// </summary>
        bool DoesTsgLinkExist { get; }
        /// <summary>
        /// Provides a device ear side TSG Domain
        /// </summary>
        /// <param name="side">Specify for which side to retrieve the TSG Domain.</param>
        /// <returns>Tsg Domain</returns>
        IEnumerable<IFeature> GetTsgDomainFeatures(EarSide side);

        /// <summary>
        /// Sets a desired value to some feature. This value is the current program's copy
        /// </summary>
        /// <remarks>
        /// While the program is in the allProgram state, 
        /// sets a feature value to appropriate program feature value. 
        /// Otherwise, set the current program value.
        /// Dirty Feature are cheched
        /// </remarks>
        /// <typeparam name="T">value's type</typeparam>
        /// <param name="featureId">the feature's domain `Id`, taken from `DomainName`</param>
        /// <param name="value">the value of the feature whether it was one of the feautre's values or not</param>
        /// <param name="side">which ear device (enum EarSide)</param>
        void SetCurrentProgramFeatureValue<T>(string featureId, EarSide side, T value);

        /// <summary>
        /// Stores a selection such as the use of both devices in harmony
        /// </summary>
        /// <param name="isTsgLinked">Store TSG Link Value</param>
        void LinkTsg(bool isTsgLinked);
        /// <summary>
        /// Asserts if the two small studio 'Per Session' features are the same across both programs
        /// </summary>
        /// <param name="programIndex">optional; defaults to GetCurrentProgramNumber, or must be a valid program index</param>
        /// <returns>will always be true if IsTsgLinked (private field) is currently true, otherwise the comparison</returns>
        bool AreLinkableFeaturesIdentical(int? programIndex = null);
        /// <summary>
        /// Links all "Per Device" features in both programs
        /// </summary>
        void LinkTsgInAllPrograms();
        /// <summary>
        /// Method registers code to get notified to apply E2E
        /// </summary>
        Action<bool> ApplyE2E { get; set; }
    }
}
