/*
 * Wraps command delegates so that running a command first writes an analytics log entry and then
 * runs the caller's action. The shared base class stores the automation id, category and extra
 * parameters, resolves the logger from the Prism container once at construction, and builds a
 * fresh parameter dictionary on each execution. The non-generic and generic subclasses supply
 * their own execute and can-execute delegates. Prism's object-typed Execute and CanExecute calls
 * arrive at the object overrides and are routed to the typed methods, and the Observes methods
 * return the same instance so calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using CyveZo.Fuse3.Analytics.Data.Models;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;
using Prism.Commands;
using Prism.Ioc;
using CyveZo.Fuse3.Logging.Interfaces.Extensions;

namespace CyveZo.Fuse3.Presentation.Commands
{
    public class AnalyticsDelegateCommand : AnalyticsDelegateCommandBase
    {
        private readonly Action _ExecuteMethod;
        /// <summary>
        /// Not readonly because ObservesCanExecute can replace it with a compiled expression after
        /// construction.
        /// </summary>
        private Func<bool> _CanExecuteMethod;

        /// <summary>
        /// The short form defaults can-execute to a predicate that is always true and the category
        /// to Action.
        /// </summary>
        public AnalyticsDelegateCommand(Action executeMethod, string automationId) 
            : this(executeMethod, () => true, automationId, Category.Action) { }

        public AnalyticsDelegateCommand(Action executeMethod, Func<bool> canExecuteMethod, string automationId, Category category = Category.Action, 
            IDictionary<object, object> parameters = null, Func<IDictionary<object, object>> parametersFunction = null) 
            : base (automationId, category, parameters, parametersFunction)
        {
            // Both delegates are checked here because Execute and CanExecute call them without
            // null checks.
            if (executeMethod == null)
            {
                throw new ArgumentNullException(nameof(executeMethod), "executeMethod cannot be null.");
            }

            if (canExecuteMethod == null)
            {
                throw new ArgumentNullException(nameof(canExecuteMethod), "canExecuteMethod cannot be null.");
            }

            _ExecuteMethod = executeMethod;
            _CanExecuteMethod = canExecuteMethod;
        }

        public static void ExecuteAnalytics(string automationId)
        {
            // The action is empty, so executing only writes the analytics entry for the given id.
            var command = new AnalyticsDelegateCommand(() => { }, automationId);
            command.Execute();
        }

        public override void Execute()
        {
            // Logging comes before the action, so an entry is written even when the action then
            // throws; when no logger was registered, the null-conditional skips logging and only
            // the action runs.
            AnalyticsLogger?.Log(AutomationId + " Action Analytics", this.Category, this.GetParameters());
            _ExecuteMethod();
        }

        public override bool CanExecute()
        {
            return _CanExecuteMethod();
        }

        public AnalyticsDelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            this.ObservesPropertyInternal(propertyExpression);
            return this;
        }

        public AnalyticsDelegateCommand ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            // A null expression leaves the current predicate and observations unchanged.
            if (canExecuteExpression != null)
            {
                // The compiled expression replaces the constructor's predicate, and observing the
                // same expression lets Prism raise CanExecuteChanged when the properties it reads
                // change.
                _CanExecuteMethod = canExecuteExpression.Compile();
                this.ObservesPropertyInternal(canExecuteExpression);
            }

            return this;
        }
    }

    /// <summary>
    /// Holds the analytics settings shared by both command types and adapts Prism's
    /// object-parameter Execute and CanExecute to the parameterless virtual methods that the
    /// non-generic command overrides.
    /// </summary>
    public class AnalyticsDelegateCommandBase : DelegateCommandBase
    {
        public IAnalyticsLogger AnalyticsLogger { get; }

        public string AutomationId { get; private set; }

        public Category Category { get; private set; }

        /// <summary>
        /// Fixed extra entries, merged after ParametersFunction's result on every execution; may be
        /// null.
        /// </summary>
        public IDictionary<object, object> Parameters { get; private set; }

        /// <summary>
        /// Evaluated anew on each execution, so its entries can reflect state at the moment the
        /// command runs; may be null.
        /// </summary>
        public Func<IDictionary<object, object>> ParametersFunction { get; private set; }

        public AnalyticsDelegateCommandBase(string automationId, Category category = Category.Action, 
            IDictionary<object, object> parameters = null, Func<IDictionary<object, object>> parametersFunction = null)
        {
            if (automationId == null)
            {
                throw new ArgumentNullException(nameof(automationId), "automationId cannot be null.");
            }

            AutomationId = automationId;
            Category = category;
            Parameters = parameters;
            ParametersFunction = parametersFunction;

            // When IAnalyticsLogger is not registered, AnalyticsLogger stays null and commands run
            // without logging. The lookup happens only here, so a registration made later does not
            // reach commands that already exist.
            if (Prism.Ioc.ContainerLocator.Container.IsRegistered<IAnalyticsLogger>())
            {
                AnalyticsLogger = Prism.Ioc.ContainerLocator.Container.Resolve<IAnalyticsLogger>();
            }
        }

        /// <summary>
        /// Default no-op; the generic command does not override it and runs through Execute(T)
        /// instead.
        /// </summary>
        public virtual void Execute()
        {
        }

        public virtual bool CanExecute()
        {
            return true;
        }

        public AnalyticsDelegateCommandBase ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            ObservesPropertyInternal(propertyExpression);
            return this;
        }

        public virtual AnalyticsDelegateCommandBase ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            ObservesPropertyInternal(canExecuteExpression);
            return this;
        }
        
        /// <summary>
        /// This method is used in case the AutomationId string is not available during the constructor and needs to be modified later.
        /// </summary>
        public void UpdateAutomationId(string automationId)
        {
            // The new id is used by the next execution, because GetParameters and the log message
            // both read AutomationId when the command runs.
            if (automationId == null)
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            AutomationId = automationId;
        }

        /// <summary>
        /// Starts a new dictionary with the key "Action" mapped to an item carrying AutomationId,
        /// then merges ParametersFunction's result and then Parameters. With id "Save" and both
        /// sources null, the result is just "Action" mapped to an item with Id "Save". How clashing
        /// keys are handled depends on MergeDictionary.
        /// </summary>
        internal IDictionary<object, object> GetParameters()
        {
            ActionAnalyticsItem actionAnalyticsItem = new ActionAnalyticsItem
            {
                Id = AutomationId
            };

            IDictionary<object, object> analyticsParameters = new Dictionary<object, object> { { "Action", actionAnalyticsItem } };

            IDictionary<object, object> parametersFunctionResult = ParametersFunction?.Invoke();
            if (parametersFunctionResult != null)
            {
                analyticsParameters.MergeDictionary(parametersFunctionResult);
            }

            if (Parameters != null)
            {
                analyticsParameters.MergeDictionary(Parameters);
            }

            return analyticsParameters;
        }

        /// <summary>
        /// The parameter Prism passes is dropped because the parameterless command takes none.
        /// </summary>
        protected override void Execute(object parameter)
        {
            Execute();
        }

        protected override bool CanExecute(object parameter)
        {
            return CanExecute();
        }
    }

    public class AnalyticsDelegateCommand<T> : AnalyticsDelegateCommandBase
    {
        private readonly Action<T> _ExecuteMethod;
        private Func<T, bool> _CanExecuteMethod;

        /// <summary>
        /// The short form defaults can-execute to a predicate that accepts any parameter and the
        /// category to Action.
        /// </summary>
        public AnalyticsDelegateCommand(Action<T> executeMethod, string automationId) 
            : this(executeMethod, (T o) => true, automationId, Category.Action) { }

        public AnalyticsDelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod, string automationId,  Category category = Category.Action,
            IDictionary<object, object> parameters = null, Func<IDictionary<object, object>> parametersFunction = null) 
            : base (automationId, category, parameters, parametersFunction)
        {
            if (executeMethod == null)
            {
                throw new ArgumentNullException(nameof(executeMethod), "executeMethod cannot be null.");
            }

            if (canExecuteMethod == null)
            {
                throw new ArgumentNullException(nameof(canExecuteMethod), "canExecuteMethod cannot be null.");
            }

            // Validate T is object or Nullable, else throw InvalidCastException
            var typeInfo = typeof(T).GetTypeInfo();
            // Execute(object) casts the incoming parameter to T, and a null cannot be unboxed to a
            // plain value type, so only reference types and Nullable<> pass: int is rejected here,
            // while int? and string are accepted.
            if (typeInfo.IsValueType)
            {
                if (!(typeInfo.IsGenericType && typeof(Nullable<>).GetTypeInfo().IsAssignableFrom(typeInfo.GetGenericTypeDefinition().GetTypeInfo())))
                {
                    throw new InvalidCastException("T for DelegateAnalyticCommand<T>; is not an object nor Nullable.");
                }
            }

            _ExecuteMethod = executeMethod;
            _CanExecuteMethod = canExecuteMethod;
        }

        public static void ExecuteAnalytics(string automationId)
        {
            // The bare name resolves to the non-generic command, so T plays no part and only the
            // analytics entry is written.
            var command = new AnalyticsDelegateCommand(() => { }, automationId);
            command.Execute();
        }

        /// <summary>
        /// Same order as the parameterless command: log first, then run the action with the
        /// parameter.
        /// </summary>
        public void Execute(T parameter)
        {
            AnalyticsLogger?.Log(AutomationId + " Action Analytics", this.Category, this.GetParameters());
            _ExecuteMethod(parameter);
        }

        public bool CanExecute(T parameter)
        {
            return _CanExecuteMethod(parameter);
        }

        public AnalyticsDelegateCommand<T> ObservesProperty<TType>(Expression<Func<TType>> propertyExpression)
        {
            ObservesPropertyInternal(propertyExpression);
            return this;
        }

        public AnalyticsDelegateCommand<T> ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            // The bool expression takes no parameter, so its body is wrapped in a new lambda over
            // a T named o that the body never reads; the resulting predicate ignores the command
            // parameter.
            var anyTypeFunction = Expression.Lambda<Func<T, bool>>(canExecuteExpression?.Body, Expression.Parameter(typeof(T), "o"));
            _CanExecuteMethod = anyTypeFunction.Compile();
            ObservesPropertyInternal(canExecuteExpression);
            return this;
        }

        protected override void Execute(object parameter)
        {
            // The constructor limits T to reference or Nullable types, so a null parameter casts
            // to null here.
            this.Execute((T)parameter);
        }

        protected override bool CanExecute(object parameter)
        {
            return this.CanExecute((T)parameter);
        }
    }
}
