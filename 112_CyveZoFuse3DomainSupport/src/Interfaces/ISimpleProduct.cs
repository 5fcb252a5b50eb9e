namespace CyveZo.Fuse3.DomainSupport.Interfaces
{
    public interface ISimpleProduct
    {
        string ProductID { get; set; }
        string ModelName { get; set; }
        int CustomerCode { get; set; }
        string FamilyGroup { get; set; }
        string FamilyName { get; set; }
        short MaxProgramCount { get; set; }
    }
}
