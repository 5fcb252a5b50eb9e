using System;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Collections;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Presentation.Interfaces
{
    /// <summary>
    /// View Model performs actions for StringService
    /// </summary>
    public interface IStringServiceViewModel : IDisposable
    {
        /// <summary>
        /// Gets the string service manager instance.
        /// </summary>
        /// <value>
        /// The string service.
        /// </value>
        IStringServiceManager StringService { get; }
        /// <summary>
        /// Gets the strings hash.
        /// </summary>
        /// <value>
        /// The strings.
        /// </value>
        IBindableHash<ObjectName> Strings { get; }

        /// <summary>
        /// Gets or sets the refresh strings action.
        /// </summary>
        /// <value>
        /// The refresh strings.
        /// </value>
        Action RefreshStrings { get; set; }

        /// <summary>
        /// Adds the strings from Type constant class definition and updates hash
        /// </summary>
        /// <param name="constantClass">The constants class.</param>
        void AddStrings(Type constantClass);

        /// <summary>
        /// Clears the strings.
        /// </summary>
        void ClearStrings();

        /// <summary>
        /// Gets the physical string from stringId (key).
        /// </summary>
        /// <param name="stringId">The string identifier.</param>
        /// <returns></returns>
        string GetPhysicalString(string stringId);


        /// <summary>
        /// Gets the string.
        /// </summary>
        /// <param name="stringId">The string identifier.</param>
        /// <returns></returns>
        ObjectName GetString(string stringId);

        /// <summary>
        /// Removes the strings.
        /// </summary>
        /// <param name="constantClass">The constant class.</param>
        void RemoveStrings(Type constantClass);

        /// <summary>
        /// Updates the string.
        /// </summary>
        /// <param name="stringId">The string identifier.</param>
        /// <param name="value">The value.</param>
        /// <returns>{True if successful, othewise false (bad stringId)}</returns>
        bool UpdateString(string stringId, string value);

        /// <summary>
        /// Updates the string translation.
        /// </summary>
        /// <param name="stringId">The string identifier.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        bool UpdateStringTranslation(string stringId, string value);
    }
}
