namespace CyveZo.Fuse3.DomainSupport.Interfaces
{
    public interface IObservation
    {
        long ID { get; }
        long DescriptionID { get; }
        long SideID { get; }
        int RelatedProgramIndex { get; }
        long RelatedProgramNameId { get; }
    }
}
