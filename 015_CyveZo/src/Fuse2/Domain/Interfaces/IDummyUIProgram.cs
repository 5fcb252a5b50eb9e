using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.Fuse3.DomainSupport;

namespace CyveZo.Fuse2.Domain.Interfaces
{
    /// <summary>
    /// Placeholder program used by the UI. It carries activation flags and an environment before a
    /// real IProgram exists.
    /// </summary>
    public interface IDummyUIProgram:IUIProgram
    {
        /// <summary>
        /// Set/Gets if the category is active
        /// </summary>
        bool IsActive { get; set; }

        /// <summary>
        /// Set/Gets if the category is being activated
        /// </summary>
        bool IsActivated { get; set; }

        /// <summary>
        /// Binds this placeholder to a domain environment. Call this before CreateDummyProgram so
        /// the created program has an environment.
        /// </summary>
        void SetEnvironment(DomainEnvironment domainEnvironment);

        /// <summary>
        /// Builds an IProgram from the state of this placeholder.
        /// </summary>
        IProgram CreateDummyProgram();

        /// <summary>
        /// Copies the state of an existing program back into this placeholder, the reverse of
        /// CreateDummyProgram.
        /// </summary>
        void ReadProgramIntoDummyUIProgram(IProgram readProgram);

    }
}
