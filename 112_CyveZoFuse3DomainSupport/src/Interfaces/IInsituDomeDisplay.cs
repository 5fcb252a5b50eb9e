namespace CyveZo.Fuse3.DomainSupport.Interfaces
{
    public interface IInsituDomeDisplay
    {
    }
}
