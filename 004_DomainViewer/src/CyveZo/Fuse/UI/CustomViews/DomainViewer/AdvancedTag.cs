using System.Reflection;

namespace CyveZo.Fuse.UI.CustomViews.DomainViewer
{
    /// <summary>
    /// Defines the type of the node if it is standard, list, dictionary, enumerable
    /// </summary>
    enum NodeType
    {
        /// <summary>
        /// A plain value with no child nodes.
        /// </summary>
        Standard,
        /// <summary>
        /// Any IList, which includes arrays.
        /// </summary>
        List,
        /// <summary>
        /// An IDictionary that is not also an IList.
        /// </summary>
        Dictionary,
        /// <summary>
        /// Any other IEnumerable except string, counted by walking it.
        /// </summary>
        Enumerable
    }
    /// <summary>
    /// Represents the structure of the nodes in the advanced tag tree. Each one represents either a property or a collection
    /// </summary>
    class AdvancedTag
    {
        /// <summary>
        /// Creates a new Advanced Tag
        /// </summary>
        /// <param name="name">The name of the property</param>
        /// <param name="type">The type of the node</param>
        /// <param name="currentObject">The value of the property</param>
        /// <param name="parentObject">The Tag's parent</param>
        /// <param name="propInfo">The property information</param>
        public AdvancedTag(string name, NodeType type, object currentObject, object parentObject, PropertyInfo propInfo = null)
        {
            // SuggestedName and Header are not set here; callers fill them later and both stay
            // null until then.
            this.Name = name;
            this.NodeType = type;
            this.CurrentObject = currentObject;
            this.ParentObject = parentObject;
            this.PropInfo = propInfo;
        }

        /// <summary>
        /// Gets or sets the Tag's parent
        /// </summary>
        public object ParentObject { get; set; }
        /// <summary>
        /// Gets or sets the property value
        /// </summary>
        public object CurrentObject { get; set; }
        /// <summary>
        /// Gets or sets the property info
        /// </summary>
        public System.Reflection.PropertyInfo PropInfo { get; set; }
        /// <summary>
        /// Gets or sets the property name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the suggested name for this object to display in the tab titles. eg. CapablityFrequency 1000, ParameterType : SoundInputLevel.
        /// </summary>
        public string SuggestedName { get; set; }
        /// <summary>
        /// Gets or sets the node type
        /// </summary>
        public NodeType NodeType { get; set; }
        /// <summary>
        /// Gets or sets the tree view header
        /// </summary>
        public string Header { get; set; }
    }
}
