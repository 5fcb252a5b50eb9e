using CyveZo.Fuse.Common;
using System;
using System.ComponentModel;

namespace CyveZo.Fuse.InSitu
{
    /// <summary>
    /// Defines the inteface for a PreparationWizardTask object.
    /// </summary>
    public interface IPreparationWizardTask
    {
        #region Events

        /// <summary>
        /// Raised when a property value changed
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the task is running
        /// </summary>
        event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// Raised when a task is completed
        /// </summary>
        event EventHandler Completed;

        #endregion Events

        #region Properties
        /// <summary>
        /// Gets the unique sting ID that identifies the wizard task
        /// </summary>
        string ID { get; }

        /// <summary>
        /// Gets the name of the wizard task.
        /// </summary>
        ObjectName Name { get; }

        /// <summary>
        /// Gets the status of the wizard task.
        /// </summary>
        TaskStates State { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// This function is called to indicate that the retrieval of the data can begin.
        /// </summary>
        void Run();

        /// <summary>
        /// Determines whether the preparation assistant can move forward
        /// </summary>
        /// <returns>True if the preparation assistant can move forward or else returns false.</returns>
        bool CanMoveForward();

        /// <summary>
        /// Determines whether the preparation assistant can move backward
        /// </summary>
        /// <returns>True if the preparation assistant can move backward or else returns false.</returns>
        bool CanMoveBackward();
        #endregion Methods
    }
}
