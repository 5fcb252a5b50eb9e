using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// The Insitu dome type.
    /// </summary>
    public class InsituDomeDisplay : IInsituDomeDisplay
    {
        /// <summary>
        /// Gets or sets the name object for the API dome.
        /// </summary>
        public ObjectName Name { get; set; }

        /// <summary>
        /// Gets or sets the description object for the API dome.
        /// </summary>
        public ObjectName Description { get; set; }

        /// <summary>
        /// Gets or sets the dome image path.
        /// </summary>
        public string DomeImagePath { get; set; }

        /// <summary>
        /// Gets or sets the image to be displayed in the UI
        /// </summary>
        public object DomeImage { get; set; }

        /// <summary>
        /// initializes a new instance of the InsituDomeDisplay.
        /// </summary>
        public InsituDomeDisplay()
        {
        }

        /// <summary>
        /// Initializes a new instance of the InsituDomeDisplay class
        /// </summary>
        /// <param name="name">The dome name object.</param>
        /// <param name="desc">The dome description object.</param>
        /// <param name="imagePath">The path to the image that represents the Insitu dome.</param>
        public InsituDomeDisplay(ObjectName name, ObjectName desc, string imagePath)
        {
            // The image itself is not loaded here; DomeImage stays null until it is set.
            Name = name;
            Description = desc;
            DomeImagePath = imagePath;
        }
    }
}
