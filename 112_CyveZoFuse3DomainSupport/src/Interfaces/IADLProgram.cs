namespace CyveZo.Fuse3.DomainSupport.Interfaces
{
    public interface IADLProgram
    {
        int ProgramIndex { get; set; }
        string ProgramNameId { get; set; }
    }
}
