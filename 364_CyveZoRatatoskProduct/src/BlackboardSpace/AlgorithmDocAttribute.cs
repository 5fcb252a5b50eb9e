using System;

namespace CyveZo.Ratatosk.Product.BlackboardSpace.CodeGeneration
{
    /// <summary>
    /// The documentation of a blackboard component: a title and its text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class AlgorithmDocAttribute : Attribute
    {
        public AlgorithmDocAttribute(string title, string text)
        {
            Title = title;
            Text = text;
        }

        public string Title { get; }

        public string Text { get; }
    }
}

namespace CyveZo.Ratatosk.Product.Presentation
{
    /// <summary>
    /// A named value that describes a blackboard component, such as its "Description".
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class ConfigurationAttribute : Attribute
    {
        public ConfigurationAttribute(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }
    }
}
