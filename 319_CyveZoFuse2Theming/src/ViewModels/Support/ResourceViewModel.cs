using System;
using Prism.Mvvm;
using CyveZo.Fuse2.Theming.Serializable.Configuration;

namespace CyveZo.Fuse2.Theming.ViewModels.Support
{
    /// <summary>
    /// One theme resource shown in the theming pages: its key, value, the key of the resource it
    /// follows, and its type, sub-type and the user mode from which it is shown.
    /// </summary>
    public abstract class ResourceViewModel<T> : BindableBase, IDisposable, ICloneable
    {
        private string _Key;
        private string _ParentKey;
        private T _Value;
        private bool _IsVisible;

        protected ResourceViewModel(ConfigurationTypes type, SubConfigurationTypes subType, UserModes userMode)
        {
            Type = type;
            SubType = subType;
            UserMode = userMode;
        }

        public ConfigurationTypes Type { get; }

        public SubConfigurationTypes SubType { get; }

        public UserModes UserMode { get; }

        public string Key
        {
            get { return _Key; }
            set { SetProperty(ref _Key, value); }
        }

        public string ParentKey
        {
            get { return _ParentKey; }
            set { SetProperty(ref _ParentKey, value); }
        }

        public T Value
        {
            get { return _Value; }
            set { SetProperty(ref _Value, value); }
        }

        public bool IsVisible
        {
            get { return _IsVisible; }
            set { SetProperty(ref _IsVisible, value); }
        }

        public bool IsValidKey()
        {
            return !string.IsNullOrWhiteSpace(Key);
        }

        public bool IsValidParentKey()
        {
            return !string.IsNullOrWhiteSpace(ParentKey);
        }

        public virtual bool IsValid()
        {
            return IsValidKey() && Value != null;
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public void Dispose()
        {
        }
    }

    public class StringResourceViewModel : ResourceViewModel<string>
    {
        public StringResourceViewModel(ConfigurationTypes type, SubConfigurationTypes subType, UserModes userMode)
            : base(type, subType, userMode)
        {
        }

        public override bool IsValid()
        {
            return IsValidKey() && !string.IsNullOrWhiteSpace(Value);
        }
    }

    public class DoubleResourceViewModel : ResourceViewModel<double>
    {
        public DoubleResourceViewModel(ConfigurationTypes type, SubConfigurationTypes subType, UserModes userMode)
            : base(type, subType, userMode)
        {
        }
    }
}
