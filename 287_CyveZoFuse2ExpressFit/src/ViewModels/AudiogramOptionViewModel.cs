using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    /// <summary>
    /// The view model for the audiogram interaction.
    /// </summary>
    public class AudiogramOptionViewModel
    {
        #region Properties

        /// <summary>
        /// Name of the option
        /// </summary>
        public ObjectName Name { get; }

        /// <summary>
        /// Audiogram curve for the option
        /// </summary>
        public IAudiogramCurve Curve { get; }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AudiogramOptionViewModel"/> class.
        /// </summary>
        public AudiogramOptionViewModel(ObjectName name, IAudiogramCurve curve)
        {
            // Name and curve are stored as given, with no null check, and cannot change
            // afterwards, so each option keeps the same name and curve for its whole life.
            Name = name;
            Curve = curve;
        }
        #endregion

    }
}
