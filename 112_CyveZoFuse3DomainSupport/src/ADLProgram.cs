/*
 * Plain data holder that pairs a program index with its name identifier.
 */
using CyveZo.Fuse3.DomainSupport.Interfaces;

namespace CyveZo.Fuse3.DomainSupport
{
    public class ADLProgram : IADLProgram
    {
        #region IADLProgram Members

        public int ProgramIndex { get; set; }
        public string ProgramNameId { get; set; }

        #endregion
    }
}
