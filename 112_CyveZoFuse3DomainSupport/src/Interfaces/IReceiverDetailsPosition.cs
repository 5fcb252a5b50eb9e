namespace CyveZo.Fuse3.DomainSupport.Interfaces
{
    public interface IReceiverDetailsPosition
    {
        double X { get; set; }
        double Y { get; set; }
    }
}
