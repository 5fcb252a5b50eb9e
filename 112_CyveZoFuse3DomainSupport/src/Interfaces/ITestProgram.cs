using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.DomainSupport.Interfaces
{
    public interface ITestProgram
    {
        int ProgramIndex { get; set; }

        EarSide Side { get; set; }
        string DisplayName { get; set; }
        bool IsConfigured { get; set; }
    }
}
