// Stand-in for Microsoft.Xaml.Behaviors: behaviors and trigger actions attached to WPF elements.
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors.Core")]
[assembly: XmlnsPrefix("http://schemas.microsoft.com/xaml/behaviors", "b")]

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>Something that is attached to one element at a time.</summary>
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }

        void Attach(DependencyObject dependencyObject);

        void Detach();
    }

    /// <summary>Adds behavior to the element it is attached to.</summary>
    public abstract class Behavior : Freezable, IAttachedObject
    {
        private readonly Type _associatedType;
        private DependencyObject _associatedObject;

        internal Behavior(Type associatedType)
        {
            _associatedType = associatedType;
        }

        protected DependencyObject AssociatedObject => _associatedObject;

        DependencyObject IAttachedObject.AssociatedObject => AssociatedObject;

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == _associatedObject)
                return;
            if (_associatedObject != null)
                throw new InvalidOperationException("A behavior is attached to one element at a time.");
            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException($"{GetType().Name} attaches to {_associatedType.Name}, not {dependencyObject.GetType().Name}.");
            _associatedObject = dependencyObject;
            if (dependencyObject != null)
                OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            _associatedObject = null;
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    /// <summary>A behavior for elements of type T.</summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    /// <summary>The behaviors attached to one element; adding one attaches it to that element.</summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        private DependencyObject _associatedObject;

        internal BehaviorCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        internal void Attach(DependencyObject associatedObject)
        {
            _associatedObject = associatedObject;
            foreach (var behavior in this)
                behavior.Attach(associatedObject);
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (Behavior behavior in e.OldItems)
                    behavior.Detach();
            }
            if (e.NewItems != null && _associatedObject != null)
            {
                foreach (Behavior behavior in e.NewItems)
                    behavior.Attach(_associatedObject);
            }
        }

        protected override Freezable CreateInstanceCore() => new BehaviorCollection();
    }

    /// <summary>The attached property that holds an element's behaviors.</summary>
    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new FrameworkPropertyMetadata(null));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (!(obj.GetValue(BehaviorsProperty) is BehaviorCollection behaviors))
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
                behaviors.Attach(obj);
            }
            return behaviors;
        }
    }

    /// <summary>An action run with a parameter on the element it is attached to.</summary>
    public abstract class TriggerAction : Freezable, IAttachedObject
    {
        private DependencyObject _associatedObject;

        protected DependencyObject AssociatedObject => _associatedObject;

        DependencyObject IAttachedObject.AssociatedObject => AssociatedObject;

        public bool IsEnabled { get; set; } = true;

        /// <summary>Runs the action, if it is enabled.</summary>
        public void CallInvoke(object parameter)
        {
            if (IsEnabled)
                Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        public void Attach(DependencyObject dependencyObject)
        {
            _associatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            _associatedObject = null;
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    /// <summary>A trigger action that acts on a target: the TargetObject if set, else the element it is attached to.</summary>
    public abstract class TargetedTriggerAction<T> : TriggerAction where T : class
    {
        public static readonly DependencyProperty TargetObjectProperty = DependencyProperty.Register(
            "TargetObject", typeof(object), typeof(TargetedTriggerAction<T>), new FrameworkPropertyMetadata(null));

        public object TargetObject
        {
            get => GetValue(TargetObjectProperty);
            set => SetValue(TargetObjectProperty, value);
        }

        protected T Target => (TargetObject ?? AssociatedObject) as T;
    }
}

namespace Microsoft.Xaml.Behaviors.Core
{
    /// <summary>Sets a property of the target to Value when invoked.</summary>
    public class ChangePropertyAction : TargetedTriggerAction<object>
    {
        public static readonly DependencyProperty PropertyNameProperty = DependencyProperty.Register(
            "PropertyName", typeof(string), typeof(ChangePropertyAction), null);

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(object), typeof(ChangePropertyAction), null);

        public string PropertyName
        {
            get => (string)GetValue(PropertyNameProperty);
            set => SetValue(PropertyNameProperty, value);
        }

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        protected override void Invoke(object parameter)
        {
            if (AssociatedObject == null || string.IsNullOrEmpty(PropertyName) || Target == null)
                return;
            var property = Target.GetType().GetProperty(PropertyName, BindingFlags.Instance | BindingFlags.Public)
                ?? throw new ArgumentException($"{Target.GetType().Name} has no property {PropertyName}.");
            if (!property.CanWrite)
                throw new ArgumentException($"{Target.GetType().Name}.{PropertyName} cannot be set.");
            var value = Value;
            if (value != null && !property.PropertyType.IsInstanceOfType(value))
                value = System.ComponentModel.TypeDescriptor.GetConverter(property.PropertyType).ConvertFrom(value);
            property.SetValue(Target, value);
        }
    }
}
