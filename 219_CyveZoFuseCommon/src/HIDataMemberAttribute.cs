namespace CyveZo.Fuse.Common
{
    using System;
 
    /// <summary>
    /// Attribute used to annotate any HI Lens DataContract class members that we want serialized.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = false)]
    public sealed class HIDataMemberAttribute : Attribute
    {
    }
}
