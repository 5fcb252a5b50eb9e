using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.UndoRedoService.Interfaces
{
    /// <summary>
    /// Records the user's fitting changes so that they can be undone and redone.
    /// </summary>
    public interface IUndoRedoService
    {
        /// <summary>
        /// False while suspended: nothing is recorded then.
        /// </summary>
        bool IsActive { get; }

        /// <summary>
        /// True while an undo or redo runs, so that the changes it makes are not recorded again.
        /// </summary>
        bool IsExecuting { get; }

        IReadOnlyCollection<IUndoRedoAction> UndoActions { get; }

        IReadOnlyCollection<IUndoRedoAction> RedoActions { get; }

        event EventHandler ActionsChanged;

        void Add(IUndoRedoAction action);

        Task Undo();

        Task Redo();

        void Clear();

        /// <summary>
        /// Stops recording until <see cref="Resume"/>; with clearActions the recorded steps are dropped too.
        /// </summary>
        void Suspend(bool clearActions = false);

        void Resume();

        /// <summary>
        /// Steps added until <see cref="EndCompositeAction"/> are undone and redone as one.
        /// </summary>
        void StartCompositeAction(string name);

        void EndCompositeAction();
    }
}
