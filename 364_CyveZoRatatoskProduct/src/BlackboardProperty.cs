/*
 * Models one named, typed blackboard value together with the rules around it. Static
 * CreateProperty turns a PropertyAttribute into a ValueProperty<T>, CustomProperty<T> or
 * ArrayValueProperty<T> by reflection. Along the way it converts the default value and attaches
 * range, length and allowed-value constraints, and Clone rebuilds a copy through the same path.
 * The internal Attach and Add methods then wire the property to validators, value domain
 * coordinators, trigger and adapter commands, and incoming and outgoing transformations. Value and
 * SetValue are left to subclasses, which have ValidateValue, ApplyAdapter, AlertOthers and
 * RaiseChangeEvent available around a change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

using NLog;

using CyveZo.Ratatosk.PropertyInfos;
using CyveZo.Ratatosk.Product.Properties;

namespace CyveZo.Ratatosk.Product
{
    public abstract class BlackboardProperty
    {
        /// <summary>
        /// Owning blackboard, null until assigned through Blackboard; IsGattProperty and
        /// ShouldForceValueUpdate treat a null blackboard as false.
        /// </summary>
        protected Blackboard blackboard;

        internal BlackboardComponent Parent;

        /// <summary>
        /// Edges of the transformation graph; they change only through AddOutgoingTransformation,
        /// AddIncomingTransformation and ClearTransformations, and are exposed through the
        /// read-only wrappers built in the constructor.
        /// </summary>
        private readonly List<BlackboardTransformation> outgoingTransformations = new List<BlackboardTransformation>();

        private readonly List<BlackboardTransformation> incomingTransformations = new List<BlackboardTransformation>();

        private readonly List<PropertyValidator> validators = new List<PropertyValidator>();

        /// <summary>
        /// Not readonly because Clone replaces a clone's list with this instance's list, so the
        /// original and its clones share one coordinator list.
        /// </summary>
        private List<ValueDomainCoordinator> coordinators = new List<ValueDomainCoordinator>();

        private readonly List<BlackboardCommand> triggers = new List<BlackboardCommand>();

        private string name;

        /// <summary>
        /// At most one adapter is held; AddAdapter overwrites any earlier one, and null makes
        /// ApplyAdapter pass values through unchanged.
        /// </summary>
        private BlackboardCommand adapter;

        private object defaultValue;

        /// <summary>
        /// Null means no restriction; when set, SetFromString and ValidateValue require the value's
        /// string form to equal one entry exactly, case included.
        /// </summary>
        private string[] possibleValues;

        internal static Logger Logger = LogManager.GetLogger("Ratatosk.Product");

        protected BlackboardProperty()
        {
            // The wrappers are views over the private lists, so later additions show through
            // without rebuilding them.
            IncomingTransformations = new ReadOnlyCollection<BlackboardTransformation>(incomingTransformations);
            OutgoingTransformations = new ReadOnlyCollection<BlackboardTransformation>(outgoingTransformations);
        }

        internal BlackboardProperty(string name, Type type)
            : this()
        {
            Name = name;
            Type = type;

            // bool.ToString yields "True" and "False", the same strings CreateValueTypeProperty
            // assigns for bool.
            if (Type == typeof(bool))
            {
                possibleValues = new[] { true.ToString(), false.ToString() };
            }

            if (Type.IsEnum)
            {
                possibleValues = Enum.GetNames(Type);
            }
        }

        /// <summary>
        /// Occurs when the value of this property changes.
        /// </summary>
        public event EventHandler<BlackboardPropertyChangedEventArgs> OnPropertyChanged;

        /// <summary>
        /// Gets the name of this property.
        /// </summary>
        [ConfigurationProperty]
        public string Name
        {
            get => name;

            protected set
            {
                // Any underscore in a name is rejected with BlackboardException.
                if (value.Contains("_"))
                {
                    throw new BlackboardException(Product.Properties.Resources.UnderscoresAreIllegal, value);
                }

                name = value;
            }
        }

        /// <summary>
        /// Gets the CLR type of this property's value.
        /// </summary>
        [ConfigurationProperty]
        public virtual Type Type { get; protected set; }

        /// <summary>
        /// Gets the name of the component to which this property belongs.
        /// </summary>
        public string ComponentName { get; protected internal set; }

        /// <summary>
        /// Gets the blackboard.
        /// </summary>
        internal Blackboard Blackboard
        {
            get => blackboard;
            set => blackboard = value;
        }

        /// <summary>
        /// Within this class only Clone sets this, on the copy it returns.
        /// </summary>
        internal bool IsClone { get; private set; }

        /// <summary>
        /// Gets the outgoing transformations.
        /// </summary>
        public ReadOnlyCollection<BlackboardTransformation> OutgoingTransformations { get; }

        /// <summary>
        /// Gets the incoming transformations.
        /// </summary>
        public ReadOnlyCollection<BlackboardTransformation> IncomingTransformations { get; }

        /// <summary>
        /// Determines whether value setter should update fully or not.
        /// </summary>
        protected bool ShouldValueSetterNotUpdateFully { get; set; }

        /// <summary>
        /// Gets or sets the default value of this property, which used to reset value of this property.
        /// </summary>
        public virtual object DefaultValue
        {
            get => defaultValue;

            internal set
            {
                defaultValue = value;
                // The default is applied immediately through SetValue; this setter itself raises
                // no change event, unlike SetValueAndRaiseEvent.
                SetValue(value);
            }
        }

        /// <summary>
        /// Gets or sets the value of this property.
        /// </summary>
        public abstract object Value { get; set; }

        internal void SetValueAndRaiseEvent(object value)
        {
            // The value is stored before subscribers run, so handlers reading Property.Value see
            // the new value.
            SetValue(value);
            RaiseChangeEvent();
        }

        internal abstract void SetValue(object value);

        internal List<ValueDomainCoordinator> Coordinators
        {
            get => coordinators;
        }

        internal List<BlackboardCommand> Triggers
        {
            get => triggers;
        }

        /// <summary>
        /// Gets the the visibility condition for this property which can be used when generating a program.
        /// </summary>
        [ConfigurationProperty]
        public string IsVisibleOn { get; internal set; }

        /// <summary>
        /// Gets a value that indicates whether this property is shared among binaural devices.
        /// </summary>
        [ConfigurationProperty]
        public bool IsShared { get; internal set; }

        public bool IsNotForPreset { get; internal set; }

        /// <summary>
        /// True when the blackboard has any encoder that lists this Name and whose encoded type is
        /// exactly GattVariable or IEnumerable&lt;GattVariable&gt;; with no blackboard the
        /// null-propagation yields false.
        /// </summary>
        public bool IsGattProperty => Blackboard?.GetEncoders().Where(e => e.PropertyNames.Contains(Name)).Any(e => e.EncodedType == typeof(GattVariable)
                                                                                                                    || e.EncodedType == typeof(IEnumerable<GattVariable>)) ?? false;

        internal bool IsVisible(ProgramType programType)
        {
            // Split() with no arguments splits on whitespace, so "A B" yields two names; an empty
            // IsVisibleOn yields one empty entry, which the filter below drops, so the result is
            // false.
            var visibilities = IsVisibleOn.Trim().Split();
            if ((visibilities.Length == 1) && (visibilities[0] == "*"))
            {
                return true;
            }

            // Each token must be an exact ProgramType name, otherwise Enum.Parse throws
            // ArgumentException; the property is visible only for the listed program types.
            return visibilities.Where(s => s.Trim() != "").Select(s => (ProgramType)Enum.Parse(typeof(ProgramType), s.Trim())).Any(pt => pt == programType);
        }

        /// <summary>
        /// Gets a value that indicates whether this property is derived from the configuration file.
        /// </summary>
        public bool FromConfiguration { get; internal set; }

        /// <summary>
        /// Gets a value that indicates whether null or List Empty is a valid value for this property or not.
        /// </summary>

        public bool MustNotBeNull { get; internal set; }

        /// <summary>
        /// Gets the inclusive minimum value for this property.
        /// </summary>
        public object MinimumValue { get; protected set; }

        /// <summary>
        /// Gets the inclusive maximum value for this property.
        /// </summary>
        public object MaximumValue { get; protected set; }

        public string BinauralSynchronizeTo { get; internal set; }

        public bool UseEqualForComparison { get; internal set; }

        internal List<PropertyValidator> Validators
        {
            get => validators;
        }

        /// <summary>
        /// Gets possible values for this property.
        /// </summary>
        public virtual IEnumerable<string> PossibleValues
        {
            get => possibleValues;
            // Copies into an array, so later changes to the source sequence leave the stored list
            // unchanged.
            protected set => possibleValues = value.ToArray();
        }

        /// <summary>
        /// Gets a value indicating whether this property is a custom property.
        /// </summary>
        internal virtual bool IsCustom
        {
            get => false;
        }

        /// <summary>
        /// Gets the description text for this property.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// False when no blackboard is attached.
        /// </summary>
        protected bool ShouldForceValueUpdate { get => Blackboard != null && Blackboard.ShouldForcePropertyUpdate; }

        public override int GetHashCode()
        {
            // Only Name feeds the hash, so two properties with the same name in different
            // components hash alike.
            return Name.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }

        internal virtual string ToShortString()
        {
            return "[" + Name + "]";
        }

        /// <summary>
        /// Sets the value of this property from its string representation.
        /// </summary>
        /// <param name="value">The string value.</param>
        public virtual void SetFromString(string value)
        {
            // The allowed-list check runs before parsing, so an unlisted string fails with
            // IllegalStringValue rather than a parse error; it is skipped when possibleValues is
            // null.
            if ((possibleValues != null) && !possibleValues.Contains(value))
            {
                throw new PropertyValidationException(Product.Properties.Resources.IllegalStringValue, value, name);
            }

            // Parsing uses a FeaturePropertyInfo for Type built without an allowed list, and the
            // result goes through the subclass's Value setter.
            Value = FeaturePropertyInfo.CreatePropertyInfo(Type, (IEnumerable<string>)null).Parse(value);
        }

        /// <summary>
        /// Adds a property validator instance to validate the current property.
        /// </summary>
        /// <param name="validator">Property validator.</param>
        internal virtual void AttachValidator(PropertyValidator validator)
        {
            validators.Add(validator);
        }

        /// <summary>
        /// Adds a value domain coordinator to this property.
        /// </summary>
        /// <param name="coordinator">Value domain coordinator.</param>
        internal void AttachCoordinator(ValueDomainCoordinator coordinator)
        {
            // Coordinators are deduplicated by Identity, so attaching the same one twice keeps a
            // single entry.
            if (coordinators.Any(c => c.Identity.Equals(coordinator.Identity)))
            {
                return;
            }

            coordinators.Add(coordinator);
        }

        /// <summary>
        /// Removes the specified validator from the list of validators for this property.
        /// </summary>
        /// <param name="validator">Validator to remove.</param>
        internal void DetachValidator(PropertyValidator validator)
        {
            validators.Remove(validator);
        }

        /// <summary>
        /// Removes the specified coordinator from the list of coordinators for this property.
        /// </summary>
        /// <param name="coordinator">Coordinator to remove.</param>
        internal void DetachCoordinator(ValueDomainCoordinator coordinator)
        {
            // Removes every entry whose Identity matches, not just the first.
            coordinators.RemoveAll(c => c.Identity == coordinator.Identity);
        }

        internal void AddTrigger(BlackboardCommand cmd)
        {
            // Commands that are not triggers, or that trigger on another property name, are
            // ignored without error.
            if (!cmd.IsTrigger || cmd.TriggerPropertyName != Name)
            { return; }
            triggers.Add(cmd);
        }

        internal void AddAdapter(BlackboardCommand cmd)
        {
            if (!cmd.IsAdapter || cmd.AdapterPropertyName != Name)
            { return; }
            // Replaces any previous adapter, since a property holds only one.
            adapter = cmd;
        }

        /// <summary>
        /// Adds validator for required length for this array property.
        /// </summary>
        /// <param name="requiredLength">The number of elements this property requires.</param>
        internal virtual void AttachLengthValidator(int requiredLength)
        {
        }

        internal virtual void ValidateValue(object value)
        {
            // Null is checked first; a null value that is allowed skips the allowed-list check and
            // is still passed to every validator.
            if ((value == null) && MustNotBeNull)
            {
                throw new PropertyValidationException(Product.Properties.Resources.PropertyMustNotBeNull, name);
            }

            if ((possibleValues != null) && (value != null) && (!possibleValues.Contains(value.ToString())))
            {
                throw new PropertyValidationException(Product.Properties.Resources.IllegalStringValue, value, name);
            }

            foreach (PropertyValidator validator in validators)
            {
                // A validator that needs extra properties runs only when
                // SetExtraProperties(Blackboard) returns true, and is otherwise skipped without
                // error; the first validator that throws stops the rest.
                if (!validator.HasExtraProperties || validator.SetExtraProperties(Blackboard))
                {
                    validator.Validate(value);
                }
            }
        }

        /// <summary>
        /// Adds outgoing transformation.
        /// </summary>
        /// <param name="transformation">Transformation to add.</param>
        internal void AddOutgoingTransformation(BlackboardTransformation transformation)
        {
            // Each existing incoming transformation learns the new outgoing one's successors, and
            // the new one takes their predecessors, linking paths through this property.
            // AddIncomingTransformation does the mirror image, so the links end up the same
            // whichever side is added first.
            outgoingTransformations.Add(transformation);
            foreach (BlackboardTransformation blackboardTransformation in incomingTransformations)
            {
                blackboardTransformation.AddSuccessors(transformation.Successors);
                transformation.AddPredecessors(blackboardTransformation.Predecessors);
            }
        }

        /// <summary>
        /// Adds incoming transformation.
        /// </summary>
        /// <param name="transformation">Transformation to add.</param>
        internal void AddIncomingTransformation(BlackboardTransformation transformation)
        {
            incomingTransformations.Add(transformation);
            foreach (BlackboardTransformation blackboardTransformation in outgoingTransformations)
            {
                blackboardTransformation.AddPredecessors(transformation.Predecessors);
                transformation.AddSuccessors(blackboardTransformation.Successors);
            }
        }

        /// <summary>
        /// Converts the string into property name writting in Pascal-Casing format.
        /// </summary>
        /// <param name="text">The text to be converted.</param>
        /// <returns>String converted in Pascal-Casing format.</returns>
        internal static string ToPascalCasing(string text)
        {
            // Splits on underscores, upper-cases each segment's first character with invariant
            // culture and joins with dots: "gain_level" becomes "Gain.Level". Every segment must
            // be non-empty, since Substring(0, 1) throws on an empty one.
            string[] pascalPieces = text.Split('_').Select(s => s.Substring(0, 1).ToUpperInvariant() + s.Substring(1)).ToArray();
            return string.Join(".", pascalPieces);
        }

        internal static BlackboardProperty CreateProperty(PropertyAttribute attribute)
        {
            // Shorthand that also sets the initial value from the default.
            return CreateProperty(attribute, true);
        }

        internal static BlackboardProperty CreateProperty(PropertyAttribute attribute, bool setInitialValue)
        {
            Type type = attribute.Type;
            string attributeName = attribute.Name;
            // The conversion runs outside the try below, so a bad default surfaces as Convert's
            // ArgumentException, not wrapped.
            object defaultValue = Convert(attribute.DefaultValue, type, attributeName);

            Type genericPropertyType;
            BlackboardProperty property;
            try
            {
                // A custom serializer selects CustomProperty only for non-arrays; for arrays the
                // serializer is handed to ArrayValueProperty instead, whose type argument is the
                // element type (int[] gives ArrayValueProperty<int>).
                if ((attribute.CustomSerializerType != null) && !type.IsArray)
                {
                    genericPropertyType = typeof(CustomProperty<>).MakeGenericType(type);
                    property = CreateCustomTypeProperty(genericPropertyType, attribute, setInitialValue);
                }
                else if (!type.IsArray)
                {
                    genericPropertyType = typeof(ValueProperty<>).MakeGenericType(type);
                    property = CreateValueTypeProperty(genericPropertyType, attribute, setInitialValue);
                }
                else
                {
                    genericPropertyType = typeof(ArrayValueProperty<>).MakeGenericType(type.GetElementType());
                    property = CreateArrayTypeProperty(genericPropertyType, attribute, setInitialValue);
                }
            }
            catch (Exception e)
            {
                // Any reflection or constructor failure is rethrown with the name, the raw default
                // and the type, keeping the original exception as the inner one.
                throw new BlackboardException("Failed to create BlackboardProperty with name: " + attributeName + ", "
                    + string.Format("DefaultValue: {0} and type: {1}", attribute.DefaultValue, attribute.Type), e);
            }

            property.IsNotForPreset = attribute.IsNotForPreset;
            property.IsShared = attribute.IsShared;
            // Normalised to a trimmed, non-null string, so IsVisible's Trim and Split always have
            // a string to work on.
            property.IsVisibleOn = attribute.IsVisibleOn == null ? "" : attribute.IsVisibleOn.Trim();
            property.FromConfiguration = attribute.FromConfiguration;
            property.MustNotBeNull = attribute.MustNotBeNull;
            // Configuration-derived properties must carry a default; null here means the
            // attribute's default was null.
            if (property.FromConfiguration && (defaultValue == null))
            {
                throw new BlackboardException(Product.Properties.Resources.ConfigurationPropMustHaveDefault);
            }

            object minValue = attribute.MinValue;
            object maxValue = attribute.MaxValue;

            if ((minValue != null) || (maxValue != null))
            {
                // Ranges are accepted only for value types and arrays; strings and other reference
                // types are rejected.
                if (!type.IsValueType && !type.IsArray)
                {
                    throw new BlackboardException(Product.Properties.Resources.OnlyValuePropCanHaveRange);
                }

                // AttachRangeValidator is looked up by reflection on the constructed generic type
                // as a non-public instance method and is called with the raw minimum and maximum,
                // either of which may be null.
                genericPropertyType.GetMethod("AttachRangeValidator", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                                   .Invoke(property, new object[] { minValue, maxValue });
            }

            property.Description = attribute.Description;

            property.BinauralSynchronizeTo = attribute.BinauralSynchronizeTo;
            property.UseEqualForComparison = attribute.UseEqualForComparison;

            return property;
        }

        private static BlackboardProperty CreateCustomTypeProperty(Type genericPropertyType, PropertyAttribute propertyAttribute, bool setInitialValue)
        {
            Type type = propertyAttribute.Type;
            string attributeName = propertyAttribute.Name;
            Type customSerializerType = propertyAttribute.CustomSerializerType;
            object defaultValue = Convert(propertyAttribute.DefaultValue, type, attributeName);
            // The constructor is matched by its arguments, the name and a serializer instance, so
            // the serializer type needs a parameterless constructor. The default is then applied
            // through DefaultValue, and setInitialValue also assigns it through Value.
            var property = (BlackboardProperty)Activator.CreateInstance(
                genericPropertyType,
                System.Reflection.BindingFlags.CreateInstance
                    | System.Reflection.BindingFlags.Instance
                    | System.Reflection.BindingFlags.NonPublic
                    | System.Reflection.BindingFlags.Public,
                null,
                new object[] { attributeName, Activator.CreateInstance(customSerializerType) },
                CultureInfo.InvariantCulture);
            if (defaultValue != null)
            {
                property.DefaultValue = defaultValue;
                if (setInitialValue)
                {
                    property.Value = property.DefaultValue;
                }
            }

            return property;
        }

        private static BlackboardProperty CreateValueTypeProperty(Type genericPropertyType, PropertyAttribute propertyAttribute, bool setInitialValue)
        {
            Type type = propertyAttribute.Type;
            string attributeName = propertyAttribute.Name;
            object defaultValue = Convert(propertyAttribute.DefaultValue, type, attributeName);
            var property = (BlackboardProperty)Activator.CreateInstance(
                genericPropertyType,
                System.Reflection.BindingFlags.CreateInstance
                    | System.Reflection.BindingFlags.Instance
                    | System.Reflection.BindingFlags.NonPublic
                    | System.Reflection.BindingFlags.Public,
                null,
                new object[] { attributeName, defaultValue, setInitialValue },
                CultureInfo.InvariantCulture);
            // AllowedValues is valid only for strings; a string property takes the list as given,
            // even null, while bool and enum get fixed lists regardless of the attribute.
            if ((type != typeof(string)) && (propertyAttribute.AllowedValues != null))
            {
                throw new BlackboardException("Property '{0}' of type '{1}' cannot specify any AllowedValues.", attributeName, type);
            }
            else if (type == typeof(string))
            {
                property.possibleValues = propertyAttribute.AllowedValues;
            }
            else if (type == typeof(bool))
            {
                property.possibleValues = new[] { "True", "False" };
            }
            else if (type.IsEnum)
            {
                property.possibleValues = Enum.GetNames(type);
            }
            return property;
        }

        private static BlackboardProperty CreateArrayTypeProperty(Type genericPropertyType, PropertyAttribute propertyAttribute, bool setInitialValue)
        {
            Type type = propertyAttribute.Type;
            string attributeName = propertyAttribute.Name;
            Type customSerializerType = propertyAttribute.CustomSerializerType;
            object defaultValue = Convert(propertyAttribute.DefaultValue, type, attributeName);
            // RequiredLength is boxed, and the cast below throws InvalidCastException unless it
            // holds an int; 0 or -1 is rejected as non-positive.
            object requiredLength = propertyAttribute.RequiredLength;
            object serializer = null;
            if (customSerializerType != null)
            {
                serializer = Activator.CreateInstance(customSerializerType);
            }

            var property = (BlackboardProperty)Activator.CreateInstance(
                genericPropertyType,
                System.Reflection.BindingFlags.CreateInstance
                    | System.Reflection.BindingFlags.Instance
                    | System.Reflection.BindingFlags.NonPublic
                    | System.Reflection.BindingFlags.Public,
                null,
                new object[] { attributeName, type.GetArrayRank(), defaultValue, serializer, setInitialValue },
                CultureInfo.InvariantCulture);
            if (requiredLength != null)
            {
                int len = (int)requiredLength;
                if (len <= 0)
                {
                    throw new BlackboardException(Product.Properties.Resources.BlackboardPropertyRequiredLengthNonPositive);
                }

                property.AttachLengthValidator(len);
            }

            return property;
        }

        /// <summary>
        /// Creates copy of property.
        /// </summary>
        /// <returns>Copied property.</returns>
        internal BlackboardProperty Clone()
        {
            // The copy is rebuilt from an attribute that carries the current settings, the stored
            // default and the minimum and maximum.
            var attribute = new PropertyAttribute(name, Type)
            {
                DefaultValue = defaultValue,
                FromConfiguration = this.FromConfiguration,
                IsShared = this.IsShared,
                IsVisibleOn = this.IsVisibleOn,
                MaxValue = this.MaximumValue,
                MinValue = this.MinimumValue,
                MustNotBeNull = this.MustNotBeNull,
                Description = this.Description,
                IsNotForPreset = this.IsNotForPreset,
                BinauralSynchronizeTo = this.BinauralSynchronizeTo,
                UseEqualForComparison = this.UseEqualForComparison
            };

            // Bool and enum are skipped because CreateValueTypeProperty throws when a non-string
            // type has AllowedValues and rebuilds those lists itself.
            if ((Type != typeof(bool)) && (!Type.IsEnum))
            {
                attribute.AllowedValues = this.possibleValues;
            }

            if (this.IsCustom)
            {
                // Only the serializer's runtime type is copied, so the clone gets a fresh
                // serializer made by that type's parameterless constructor.
                attribute.CustomSerializerType = this.GetType().GetProperty("Serializer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(this, null).GetType();
            }

            // false prevents the default from becoming the initial value; the current Value is
            // copied on the next line instead.
            var result = BlackboardProperty.CreateProperty(attribute, false);

            result.Value = Value;
            result.Blackboard = blackboard;
            result.Parent = Parent;
            // The clone shares this list instance, so coordinators attached or detached on either
            // one affect both.
            result.coordinators = coordinators;
            // Triggers, the adapter, validators added through AttachValidator, transformations,
            // ComponentName and event subscribers are not copied.
            result.IsClone = true;

            return result;
        }

        /// <summary>
        /// Clears incoming and outgoing transformations from this property.
        /// </summary>
        internal void ClearTransformations()
        {
            // Only this property's lists are cleared; predecessor and successor sets already
            // merged into the transformations stay as they are.
            outgoingTransformations.Clear();
            incomingTransformations.Clear();
        }

        internal void RaiseChangeEvent()
        {
            // Copying the delegate first means a handler that unsubscribes between the check and
            // the call cannot make it null.
            EventHandler<BlackboardPropertyChangedEventArgs> handler = OnPropertyChanged;
            if (handler != null)
            {
                handler(this, new BlackboardPropertyChangedEventArgs(this));
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to convert if possible. Otherwise throw custom exception.")]
        private static object Convert(object val, Type type, string propertyName)
        {
            // Only value types are converted; null and reference types are returned unchanged. For
            // int, "5" becomes 5, while "abc" raises ArgumentException naming the property and
            // type.
            if (val == null || !type.IsValueType)
            {
                return val;
            }

            try
            {
                // ChangeType uses the current culture, so decimal separators in string defaults
                // follow the thread's culture.
                return System.Convert.ChangeType(val, type);
            }
            catch
            {
                throw new ArgumentException(string.Format("Default value '{0}' for {1} is not a valid {2}.", val, propertyName, type.Name));
            }
        }

        /// <summary>
        /// This method alert other related commands or coordinators.
        /// </summary>
        protected virtual void AlertOthers()
        {
            // Every coordinator runs before any trigger, and each trigger receives Value as read
            // at its own call.
            foreach (ValueDomainCoordinator coordinator in Coordinators)
            {
                coordinator.Invoke();
            }

            foreach (BlackboardCommand cmd in Triggers)
            {
                cmd.Invoke(Value);
            }
        }

        protected virtual object ApplyAdapter(object value)
        {
            try
            {
                // With no adapter the value is returned unchanged.
                return adapter == null ? value : adapter.Invoke(value);
            }
            catch (Exception e)
            {
                // The failure is rethrown with the adapter name, the property name and the
                // message; the original exception is not attached as an inner one.
                throw new BlackboardException("Failed to invoke the adapter {0} on property {1}, message:{2}", adapter.Name, Name, e.Message);
            }
        }
    }
}
