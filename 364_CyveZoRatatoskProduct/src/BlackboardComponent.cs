namespace CyveZo.Ratatosk.Product
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Product.Properties;

    /// <summary>
    /// A part of a blackboard. Its <see cref="PropertyAttribute"/>s declare properties; its public methods are its
    /// commands (instance), and its transformations, encoders, decoders, validators, value domain coordinators and
    /// binaural rules (static, marked by their attributes). <see cref="Blackboard.Add(BlackboardComponent)"/> takes
    /// them all.
    /// </summary>
    public abstract class BlackboardComponent : IDisposable
    {
        private List<BlackboardProperty> constructedProperties;
        private List<BlackboardTransformation> transformations;
        private List<BlackboardCommand> commands;
        private Dictionary<string, List<PropertyDecoder>> decoders;
        private List<PropertyEncoder> encoders;
        private List<PropertyEncoder> foreignEntityEncoders;
        private Dictionary<string, List<PropertyValidator>> validators;
        private Dictionary<string, List<PropertyValidator>> calibrationValidators;
        private List<ValueDomainCoordinator> coordinators;
        private Dictionary<string, BinauralValidationRule> binauralRules;
        private List<InternalCalibrationProperty> calibrationProperties;
        private string name;
        private string displayName;

        /// <summary>
        /// Gets or sets the configuration id of the component.
        /// </summary>
        [ConfigurationProperty]
        internal Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the component; by default the name of its class.
        /// </summary>
        public string Name
        {
            get { return name ?? GetType().Name; }
            set { name = value; }
        }

        /// <summary>
        /// Gets or sets the name the component is shown and stored under; by default its <see cref="Name"/>.
        /// </summary>
        public string DisplayName
        {
            get { return displayName ?? Name; }
            set { displayName = value; }
        }

        /// <summary>
        /// Gets or sets the blackboard that the component is part of.
        /// </summary>
        public virtual Blackboard Blackboard { get; set; }

        /// <summary>
        /// The properties of the component, made on first use by <see cref="ConstructProperties"/>.
        /// </summary>
        protected List<BlackboardProperty> properties
        {
            get
            {
                if (constructedProperties == null)
                {
                    constructedProperties = ConstructProperties().ToList();
                }

                return constructedProperties;
            }
        }

        public IEnumerable<BlackboardProperty> GetProperties()
        {
            foreach (var property in properties)
            {
                property.Parent = this;
                property.ComponentName = Name;
            }

            return properties.ToList();
        }

        internal IEnumerable<BlackboardTransformation> GetTransformations()
        {
            return transformations ?? (transformations = ConstructTransformations().ToList());
        }

        internal IEnumerable<BlackboardCommand> GetCommands()
        {
            ReadMethods();
            return commands;
        }

        internal Dictionary<string, List<PropertyDecoder>> GetDecoders()
        {
            return decoders ?? (decoders = ConstructDecoders());
        }

        internal IEnumerable<PropertyEncoder> GetEncoders()
        {
            if (encoders == null)
            {
                encoders = ConstructEncoders();
                foreach (var encoder in encoders)
                {
                    encoder.Parent = this;
                }
            }

            return encoders;
        }

        internal IEnumerable<PropertyEncoder> GetForeignEntityEncoders()
        {
            ReadMethods();
            return foreignEntityEncoders;
        }

        internal Dictionary<string, List<PropertyValidator>> GetValidators()
        {
            ReadMethods();
            return validators;
        }

        internal Dictionary<string, List<PropertyValidator>> GetCalibrationValidators()
        {
            ReadMethods();
            return calibrationValidators;
        }

        internal IEnumerable<ValueDomainCoordinator> GetCoordinators()
        {
            ReadMethods();
            return coordinators;
        }

        internal Dictionary<string, BinauralValidationRule> GetBinauralRules()
        {
            ReadMethods();
            return binauralRules;
        }

        internal IEnumerable<InternalCalibrationProperty> GetCalibrationProperties()
        {
            return calibrationProperties ?? (calibrationProperties = GetType()
                       .GetCustomAttributes(typeof(CalibrationItemAttribute), false)
                       .Cast<CalibrationItemAttribute>()
                       .Select(a => InternalCalibrationProperty.CreateCalibrationProperty(this, a))
                       .ToList());
        }

        internal string GetCalibrationSwitchPropertyName()
        {
            var attribute = (CalibrationSwitchPropertyNameAttribute)Attribute.GetCustomAttribute(GetType(), typeof(CalibrationSwitchPropertyNameAttribute), false);
            return attribute == null ? null : attribute.Name;
        }

        internal string GetCalibrationPropertyName()
        {
            var attribute = (CalibrationPropertyNameAttribute)Attribute.GetCustomAttribute(GetType(), typeof(CalibrationPropertyNameAttribute), false);
            return attribute == null ? null : attribute.Name;
        }

        /// <summary>
        /// Sets the properties marked FromConfiguration to the values stored for the program.
        /// </summary>
        public virtual void LoadConfigurableProperties(Guid programId)
        {
            var configurable = properties.Where(p => p.FromConfiguration).ToDictionary(p => p.Name);
            if (configurable.Count == 0)
            {
                return;
            }

            foreach (var pair in Configuration.GetCustomData<HearingInstrumentProgram, BlackboardComponent>(this, programId, DisplayName))
            {
                BlackboardProperty property;
                if (configurable.TryGetValue(pair.Key, out property))
                {
                    property.SetFromString(pair.Value);
                }
            }
        }

        /// <summary>
        /// Stores the values of the properties marked FromConfiguration for the blackboard's program.
        /// </summary>
        public virtual void SaveConfigurableProperties()
        {
            var configurable = properties.Where(p => p.FromConfiguration).ToList();
            if (configurable.Count == 0 || Blackboard == null)
            {
                return;
            }

            Configuration.ClearCustomData<HearingInstrumentProgram, BlackboardComponent>(this, Blackboard.ProgramId, DisplayName);
            Configuration.SetCustomData<HearingInstrumentProgram, BlackboardComponent>(this, Blackboard.ProgramId, DisplayName,
                configurable.Where(p => p.Value != null)
                            .Select(p => new KeyValuePair<string, string>(p.Name, ValueSerializer.CreateSerializer(p.Value.GetType()).Serialize(p.Value))));
        }

        /// <summary>
        /// Makes the properties that the class's <see cref="PropertyAttribute"/>s declare.
        /// </summary>
        protected virtual IEnumerable<BlackboardProperty> ConstructProperties()
        {
            return GetType().GetCustomAttributes(typeof(PropertyAttribute), true)
                            .Cast<PropertyAttribute>()
                            .Select(BlackboardProperty.CreateProperty)
                            .ToList();
        }

        /// <summary>
        /// Makes the transformations of the component's transformation methods.
        /// </summary>
        protected virtual IEnumerable<BlackboardTransformation> ConstructTransformations()
        {
            var manual = Attribute.IsDefined(GetType(), typeof(HasManualStateMaintenanceAttribute), false);
            return GetMembers()
                   .Where(m => !IsOtherMember(m) && BlackboardTransformation.IsTransformation(m, manual))
                   .Select(m => BlackboardTransformation.CreateTransformation(this, m))
                   .ToList();
        }

        /// <summary>
        /// Makes the decoders of the component's decoder methods, by the property they decode.
        /// </summary>
        protected virtual Dictionary<string, List<PropertyDecoder>> ConstructDecoders()
        {
            return GetMembers()
                   .Where(PropertyDecoder.IsDecoder)
                   .Select(m => PropertyDecoder.CreateDecoder(this, m))
                   .GroupBy(d => d.PropertyName)
                   .ToDictionary(g => g.Key, g => g.ToList());
        }

        /// <summary>
        /// Makes the encoders of the component's encoder methods.
        /// </summary>
        protected virtual List<PropertyEncoder> ConstructEncoders()
        {
            return GetMembers()
                   .Where(PropertyEncoder.IsEncoder)
                   .Select(m => (PropertyEncoder)new MethodPropertyEncoder(this, m, ((PropertyEncoderAttribute)Attribute.GetCustomAttribute(m, typeof(PropertyEncoderAttribute))).PropertyNames)
                   {
                       NotForPreset = Attribute.IsDefined(m, typeof(NotForPresetAttribute))
                   })
                   .ToList();
        }

        /// <summary>
        /// The public methods the component's own classes declare.
        /// </summary>
        private IEnumerable<MethodInfo> GetMembers()
        {
            return GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                            .Where(m => !m.IsSpecialName
                                        && typeof(BlackboardComponent).IsAssignableFrom(m.DeclaringType)
                                        && m.DeclaringType != typeof(BlackboardComponent)
                                        && m.GetBaseDefinition().DeclaringType != typeof(BlackboardComponent)
                                        && m.GetBaseDefinition().DeclaringType != typeof(object));
        }

        /// <summary>
        /// Whether the method is an encoder, decoder, validator, coordinator or binaural rule.
        /// </summary>
        private static bool IsOtherMember(MethodInfo method)
        {
            return PropertyEncoder.IsEncoder(method) || PropertyDecoder.IsDecoder(method) || PropertyValidator.IsValidator(method)
                   || Attribute.IsDefined(method, typeof(ForeignEntityEncoderAttribute))
                   || ValueDomainCoordinator.IsCoordinator(method) || BinauralValidationRule.IsValidationRule(method);
        }

        /// <summary>
        /// Sorts the component's public methods into commands, foreign entity encoders, validators, coordinators and
        /// binaural rules, once.
        /// </summary>
        private void ReadMethods()
        {
            if (commands != null)
            {
                return;
            }

            var newCommands = new List<BlackboardCommand>();
            foreignEntityEncoders = new List<PropertyEncoder>();
            validators = new Dictionary<string, List<PropertyValidator>>();
            calibrationValidators = new Dictionary<string, List<PropertyValidator>>();
            coordinators = new List<ValueDomainCoordinator>();
            binauralRules = new Dictionary<string, BinauralValidationRule>();
            var manual = Attribute.IsDefined(GetType(), typeof(HasManualStateMaintenanceAttribute), false);

            foreach (var method in GetMembers())
            {
                if (PropertyEncoder.IsEncoder(method) || PropertyDecoder.IsDecoder(method))
                {
                    // Made by ConstructEncoders and ConstructDecoders.
                }
                else if (Attribute.IsDefined(method, typeof(ForeignEntityEncoderAttribute)) && method.IsStatic)
                {
                    var attribute = (ForeignEntityEncoderAttribute)Attribute.GetCustomAttribute(method, typeof(ForeignEntityEncoderAttribute));
                    foreignEntityEncoders.Add(new ForeignEntityEncoder(this, method, attribute.EntityNames));
                }
                else if (PropertyValidator.IsValidator(method))
                {
                    var validator = PropertyValidator.CreateValidator(method);
                    var target = Attribute.IsDefined(method, typeof(CalibrationValidationAttribute)) ? calibrationValidators : validators;
                    if (!target.ContainsKey(validator.PropertyName))
                    {
                        target[validator.PropertyName] = new List<PropertyValidator>();
                    }

                    target[validator.PropertyName].Add(validator);
                }
                else if (ValueDomainCoordinator.IsCoordinator(method))
                {
                    coordinators.Add(new ValueDomainCoordinator(method) { Parent = this });
                }
                else if (BinauralValidationRule.IsValidationRule(method))
                {
                    binauralRules.Add(Name + "." + method.Name, new BinauralValidationRule(method));
                }
                else if (BlackboardTransformation.IsTransformation(method, manual))
                {
                    // Made by ConstructTransformations.
                }
                else if (!method.IsStatic && BlackboardCommand.IsCommand(method))
                {
                    newCommands.Add(BlackboardCommand.CreateCommand(this, method));
                }
                // A public static method that returns a value and is none of the above is a helper that
                // the components' own methods call (Freqlow's MATLAB ports, the encoder ShapingFilterRecipe
                // hands on): it is passed over.
                else if (!method.IsStatic || method.ReturnType == typeof(void))
                {
                    throw new BlackboardException(Resources.InvalidComponent, GetType().Name + "." + method.Name);
                }
            }

            commands = newCommands;
        }

        /// <summary>
        /// Lets go of what the component made for its blackboard; the blackboard made from it is disposed first.
        /// </summary>
        public virtual void Dispose()
        {
            constructedProperties = null;
            transformations = null;
            commands = null;
            decoders = null;
            encoders = null;
            foreignEntityEncoders = null;
            validators = null;
            calibrationValidators = null;
            coordinators = null;
            binauralRules = null;
            calibrationProperties = null;
        }
    }
}
