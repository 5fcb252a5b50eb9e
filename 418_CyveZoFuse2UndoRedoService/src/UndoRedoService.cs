using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.UndoRedoService.Interfaces;

namespace CyveZo.Fuse2.UndoRedoService
{
    /// <summary>
    /// Two stacks of steps: a new step empties the redo stack.
    /// </summary>
    public class UndoRedoService : IUndoRedoService
    {
        private readonly object _Lock = new object();
        private readonly Stack<IUndoRedoAction> _UndoActions = new Stack<IUndoRedoAction>();
        private readonly Stack<IUndoRedoAction> _RedoActions = new Stack<IUndoRedoAction>();
        private CompositeAction _Composite;
        private int _SuspendCount;

        public bool IsActive => _SuspendCount == 0;

        public bool IsExecuting { get; private set; }

        public IReadOnlyCollection<IUndoRedoAction> UndoActions
        {
            get { lock (_Lock) { return _UndoActions.ToList(); } }
        }

        public IReadOnlyCollection<IUndoRedoAction> RedoActions
        {
            get { lock (_Lock) { return _RedoActions.ToList(); } }
        }

        public event EventHandler ActionsChanged;

        public void Add(IUndoRedoAction action)
        {
            if (action == null || !IsActive || IsExecuting)
            {
                return;
            }
            lock (_Lock)
            {
                if (_Composite != null)
                {
                    _Composite.Actions.Add(action);
                    return;
                }
                _UndoActions.Push(action);
                _RedoActions.Clear();
            }
            ActionsChanged?.Invoke(this, EventArgs.Empty);
        }

        public Task Undo()
        {
            return Execute(_UndoActions, _RedoActions, action => action.Undo());
        }

        public Task Redo()
        {
            return Execute(_RedoActions, _UndoActions, action => action.Redo());
        }

        private async Task Execute(Stack<IUndoRedoAction> from, Stack<IUndoRedoAction> to, Func<IUndoRedoAction, Task> run)
        {
            IUndoRedoAction action;
            lock (_Lock)
            {
                if (IsExecuting || from.Count == 0)
                {
                    return;
                }
                action = from.Pop();
                IsExecuting = true;
            }
            try
            {
                await run(action).ConfigureAwait(true);
            }
            finally
            {
                lock (_Lock)
                {
                    to.Push(action);
                    IsExecuting = false;
                }
                ActionsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Clear()
        {
            lock (_Lock)
            {
                _UndoActions.Clear();
                _RedoActions.Clear();
                _Composite = null;
            }
            ActionsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Suspend(bool clearActions = false)
        {
            lock (_Lock)
            {
                _SuspendCount++;
            }
            if (clearActions)
            {
                Clear();
            }
        }

        public void Resume()
        {
            lock (_Lock)
            {
                if (_SuspendCount > 0)
                {
                    _SuspendCount--;
                }
            }
        }

        public void StartCompositeAction(string name)
        {
            lock (_Lock)
            {
                _Composite ??= new CompositeAction(name);
            }
        }

        public void EndCompositeAction()
        {
            CompositeAction composite;
            lock (_Lock)
            {
                composite = _Composite;
                _Composite = null;
            }
            if (composite != null && composite.Actions.Count > 0)
            {
                Add(composite);
            }
        }

        /// <summary>
        /// Steps recorded between StartCompositeAction and EndCompositeAction: undone last first.
        /// </summary>
        private sealed class CompositeAction : IUndoRedoAction
        {
            public CompositeAction(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public List<IUndoRedoAction> Actions { get; } = new List<IUndoRedoAction>();

            public async Task Undo()
            {
                for (int i = Actions.Count - 1; i >= 0; i--)
                {
                    await Actions[i].Undo().ConfigureAwait(true);
                }
            }

            public async Task Redo()
            {
                foreach (IUndoRedoAction action in Actions)
                {
                    await action.Redo().ConfigureAwait(true);
                }
            }
        }
    }
}
