// Stand-in for Prism (Prism.Core): Prism.Commands, delegate and composite commands.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>Base of the delegate commands: raises CanExecuteChanged on the thread that made it.</summary>
    public abstract class DelegateCommandBase : ICommand, IActiveAware
    {
        private readonly SynchronizationContext _synchronizationContext;
        private readonly HashSet<string> _observedProperties = new HashSet<string>();
        private bool _isActive;

        protected DelegateCommandBase()
        {
            _synchronizationContext = SynchronizationContext.Current;
        }

        public virtual event EventHandler CanExecuteChanged;

        public event EventHandler IsActiveChanged;

        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive == value)
                    return;
                _isActive = value;
                OnIsActiveChanged();
            }
        }

        protected virtual void OnIsActiveChanged() => IsActiveChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void OnCanExecuteChanged() => CanExecuteChangedRaiser.Raise(CanExecuteChanged, this, _synchronizationContext);

        public void RaiseCanExecuteChanged() => OnCanExecuteChanged();

        void ICommand.Execute(object parameter) => Execute(parameter);

        bool ICommand.CanExecute(object parameter) => CanExecute(parameter);

        protected abstract void Execute(object parameter);

        protected abstract bool CanExecute(object parameter);

        /// <summary>Raises CanExecuteChanged whenever the property the expression reads changes.</summary>
        protected internal void ObservesPropertyInternal<T>(Expression<Func<T>> propertyExpression)
        {
            var members = new Stack<MemberExpression>();
            var expression = propertyExpression.Body;
            while (expression is MemberExpression member)
            {
                members.Push(member);
                expression = member.Expression;
            }
            if (members.Count == 0 || !(expression is ConstantExpression root))
                throw new NotSupportedException("Only property expressions on an object are observed: " + propertyExpression);
            var key = propertyExpression.ToString();
            if (!_observedProperties.Add(key))
                throw new ArgumentException($"{key} is already being observed.", nameof(propertyExpression));
            Observe(root.Value, members.ToList(), 0);
        }

        private void Observe(object owner, IList<MemberExpression> chain, int index)
        {
            if (index >= chain.Count)
                return;
            var member = chain[index];
            object current = owner;
            if (member.Member is System.Reflection.FieldInfo field)
            {
                current = field.GetValue(owner);
                Observe(current, chain, index + 1);
                return;
            }
            if (owner is INotifyPropertyChanged notifier)
            {
                object child = null;
                PropertyChangedEventHandler handler = null;
                handler = (s, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == member.Member.Name)
                    {
                        if (index + 1 < chain.Count)
                            Observe(GetValue(owner, member), chain, index + 1);
                        RaiseCanExecuteChanged();
                    }
                };
                notifier.PropertyChanged += handler;
                child = GetValue(owner, member);
                Observe(child, chain, index + 1);
            }
        }

        private static object GetValue(object owner, MemberExpression member) =>
            owner == null ? null : (member.Member as System.Reflection.PropertyInfo)?.GetValue(owner);
    }

    /// <summary>A command that runs a delegate; CanExecute asks another.</summary>
    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _executeMethod;
        private Func<bool> _canExecuteMethod;

        public DelegateCommand(Action executeMethod) : this(executeMethod, () => true)
        {
        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute() => _executeMethod();

        public bool CanExecute() => _canExecuteMethod();

        protected override void Execute(object parameter) => Execute();

        protected override bool CanExecute(object parameter) => CanExecute();

        public DelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            ObservesPropertyInternal(propertyExpression);
            return this;
        }

        public DelegateCommand ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            _canExecuteMethod = canExecuteExpression.Compile();
            ObservesPropertyInternal(canExecuteExpression);
            return this;
        }
    }

    /// <summary>A command whose delegates take a parameter of type T.</summary>
    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _executeMethod;
        private Func<T, bool> _canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, _ => true)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute(T parameter) => _executeMethod(parameter);

        public bool CanExecute(T parameter) => _canExecuteMethod(parameter);

        protected override void Execute(object parameter) => Execute(Convert(parameter));

        protected override bool CanExecute(object parameter) => CanExecute(Convert(parameter));

        private static T Convert(object parameter) => parameter == null ? default : (T)parameter;

        public DelegateCommand<T> ObservesProperty<TType>(Expression<Func<TType>> propertyExpression)
        {
            ObservesPropertyInternal(propertyExpression);
            return this;
        }

        public DelegateCommand<T> ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            var canExecute = canExecuteExpression.Compile();
            _canExecuteMethod = _ => canExecute();
            ObservesPropertyInternal(canExecuteExpression);
            return this;
        }
    }

    /// <summary>A command that runs every command registered with it; it can run when all of them can.</summary>
    public class CompositeCommand : ICommand
    {
        private readonly List<ICommand> _registeredCommands = new List<ICommand>();
        private readonly bool _monitorCommandActivity;
        private readonly SynchronizationContext _synchronizationContext;

        public CompositeCommand() : this(false)
        {
        }

        public CompositeCommand(bool monitorCommandActivity)
        {
            _monitorCommandActivity = monitorCommandActivity;
            _synchronizationContext = SynchronizationContext.Current;
        }

        public virtual event EventHandler CanExecuteChanged;

        public IList<ICommand> RegisteredCommands
        {
            get
            {
                lock (_registeredCommands)
                    return _registeredCommands.ToList();
            }
        }

        public virtual void RegisterCommand(ICommand command)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command));
            if (command == this)
                throw new ArgumentException("Cannot register a CompositeCommand in itself.");
            lock (_registeredCommands)
            {
                if (_registeredCommands.Contains(command))
                    throw new InvalidOperationException("Cannot register the same command twice in the same CompositeCommand.");
                _registeredCommands.Add(command);
            }
            command.CanExecuteChanged += OnRegisteredCommandCanExecuteChanged;
            OnCanExecuteChanged();
            if (_monitorCommandActivity && command is IActiveAware activeAware)
                activeAware.IsActiveChanged += OnRegisteredCommandCanExecuteChanged;
        }

        public virtual void UnregisterCommand(ICommand command)
        {
            bool removed;
            lock (_registeredCommands)
                removed = _registeredCommands.Remove(command);
            if (!removed)
                return;
            command.CanExecuteChanged -= OnRegisteredCommandCanExecuteChanged;
            if (_monitorCommandActivity && command is IActiveAware activeAware)
                activeAware.IsActiveChanged -= OnRegisteredCommandCanExecuteChanged;
            OnCanExecuteChanged();
        }

        public virtual bool CanExecute(object parameter)
        {
            var commands = RegisteredCommands.Where(ShouldExecute).ToList();
            return commands.Count > 0 && commands.All(c => c.CanExecute(parameter));
        }

        public virtual void Execute(object parameter)
        {
            foreach (var command in RegisteredCommands.Where(ShouldExecute))
                command.Execute(parameter);
        }

        protected virtual bool ShouldExecute(ICommand command) =>
            !_monitorCommandActivity || !(command is IActiveAware activeAware) || activeAware.IsActive;

        protected virtual void OnCanExecuteChanged() => CanExecuteChangedRaiser.Raise(CanExecuteChanged, this, _synchronizationContext);

        private void OnRegisteredCommandCanExecuteChanged(object sender, EventArgs e) => OnCanExecuteChanged();
    }

    /// <summary>Raises CanExecuteChanged on the context the command was created on.</summary>
    internal static class CanExecuteChangedRaiser
    {
        public static void Raise(EventHandler handler, object sender, SynchronizationContext context)
        {
            if (handler == null)
                return;
            if (context != null && context != SynchronizationContext.Current)
                context.Post(_ => handler(sender, EventArgs.Empty), null);
            else
                handler(sender, EventArgs.Empty);
        }
    }
}
