using System.Collections.Generic;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.ADL;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

/// <summary>
/// Access to the applied ADL and to the hearing-profile observations for both hearing instruments.
/// </summary>
public interface IFittingAPIADLHandler
{
    /// <summary>
    /// Retrieves the applied ADL for the given ear side
    /// </summary>
    /// <param name="side">The ear side</param>
    /// <returns>The ADL for the given ear side</returns>
    IADL GetADL(EarSide side);

    /// <summary>
    /// Retrieves the observations for the L and R hi from the database. This will return a
    /// dictionary with the lookup key constructed using the ADLEntryKey method. 
    /// </summary>
    /// <returns>A dictionary containing with the lookup key as the id and the obervation as the value</returns>
    Dictionary<long, IObservation> GetObservations();

    /// <summary>
    /// This method takes in the L and R ADL properties and calculates the observations stored in the database
    /// for the left and right hi. This is done to support scripting to process the Air Flow Correction and
    /// comparing against ECC. This will return a dictionary with the lookup key constructed using the
    /// ADLEntryKey method. 
    /// </summary>
    /// <param name="leftProperties">The left ADL Properties</param>
    /// <param name="rightProperties">The right ADL Properties</param>
    /// <returns>A dictionary containing with the lookup key as the id and the obervation as the value</returns>
    Dictionary<long, IObservation> CalculateObservations(ADLPropertiesBase leftProperties,
        ADLPropertiesBase rightProperties);

    /// <summary>
    /// Takes only a side, so the programs are set from state the handler already holds for that
    /// ear.
    /// </summary>
    void SetPrograms(EarSide side);
}
