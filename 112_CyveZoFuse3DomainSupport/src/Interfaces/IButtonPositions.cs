namespace CyveZo.Fuse3.DomainSupport.Interfaces
{
    public interface IButtonPositions
    {
        double StartX { get; set; }
        double StartY { get; set; }
        double EndX { get; set; }
        double EndY { get; set; }
    }
}
