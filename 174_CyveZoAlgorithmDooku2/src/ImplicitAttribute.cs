using System;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Marks a command parameter that the blackboard hands in itself, such as the channel.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    public sealed class ImplicitAttribute : Attribute
    {
    }
}
