using System;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Class used by print page. Has Name and Description properties.
    /// Slot name and program description what appears in print page programs list
    /// </summary>
    public class PrintProgram
    {
        /// <summary>
        /// Get/set slot name
        /// </summary>
        public String Name { get; set; }
        /// <summary>
        /// Get/set program description
        /// </summary>
        public String Description { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public PrintProgram(String name, String description)
        {
            // Name is the bold heading and Description the wrapped text of one program entry. Both
            // are stored exactly as given, including empty strings.
            Name = name;
            Description = description;
        }
    }
}
