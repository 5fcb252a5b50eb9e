using System;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.Patient
{
    /// <summary>
    /// Builds the client-area menus; the patient module hands it to the menu provider registry.
    /// </summary>
    public interface IPatientMenusProvider : IMenuProvider, IDisposable
    {
    }
}
