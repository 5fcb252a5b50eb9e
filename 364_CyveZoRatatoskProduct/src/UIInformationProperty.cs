/*
 * Data-driven blackboard property holding an untyped value that must be an instance of its Type.
 * It can be built from a DataRow with Name, Type and DefaultValue columns, or from a name and a
 * type. Both constructors clear IsVisibleOn and IsShared, so it takes part in no dependencies. The
 * public Value setter validates, stores, notifies and then marks the blackboard dirty. The
 * internal SetValue does the same checks and notification without marking anything dirty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using CyveZo.Ratatosk.Product.Properties;

namespace CyveZo.Ratatosk.Product
{
    [IsDataDriven]
    public class UIInformationProperty : BlackboardProperty
    {
        #region Fields

        private object value;

        #endregion

        #region Serializable Properties

        /// <summary>
        /// The id of the property.
        /// </summary>
        /// <remarks>
        /// Serialized to only be used for blackboard properties where the program is only known at run-time
        /// through deserialization.
        /// </remarks>
        [ConfigurationProperty()]
        private Guid Id { get; set; }

        /// <summary>Specifies whether the property is for preset or not.</summary>
        [ConfigurationProperty()]
        public bool IsForPreset { get; set; }

        /// <summary>
        /// Formats PossibleValues as a braced list, e.g. "1" and "2" give "{1, 2}". A null or empty
        /// list gives "{}".
        /// </summary>
        private string DefinedValues
        {
            get
            {
                if (PossibleValues == null || !PossibleValues.Any())
                    return "{}";
                else
                    return "{" + string.Join(", ", PossibleValues.ToArray()) + "}";
            }
            set
            {
                // The string is parsed into an array of Type, and each element is re-serialized
                // with the serializer for Type. A null parse result yields an empty list, not
                // null.
                var vals = (Array)ArrayStringSerializer.FromString(value, Type);
                var serializedValues = new List<string>();
                if (vals != null)
                {
                    var ser = ValueSerializer.CreateSerializer(Type);
                    serializedValues.AddRange(vals.Cast<object>().Select((t, i) => ser.Serialize(vals.GetValue(i))));
                }
                PossibleValues = serializedValues;
            }
        }
        #endregion

        public override object Value
        {
            get
            {
                return value;
            }
            set
            {
                Logger?.Trace($"UIInformationProperty.Value {ToShortString()}: value: {value}");

                // Null is rejected, and there is no check for an unchanged value, so assigning the
                // same value again still raises the events.
                if (value == null)
                    throw new ArgumentNullException("value");

                // Verify that the type is correct.
                if (!Type.IsInstanceOfType(value))
                    throw new ArgumentException(string.Format(Resources.InvalidTypeOfValueForProperty, Name, Type, value, value.GetType()));

                this.value = value;

                RaiseChangeEvent();
                AlertOthers();

                try
                {
                    // Marking dirty is skipped when ShouldValueSetterNotUpdateFully is set or when
                    // the property is detached. A cycle is rethrown wrapped with this property's
                    // name.
                    if (!ShouldValueSetterNotUpdateFully && Blackboard != null)
                    {
                        Blackboard.SetDirty(this);
                    }
                }
                catch (GraphCycleException e)
                { throw new GraphCycleException(e, Resources.DetectedCycleOnUpdate, Name); }
            }
        }

        internal override void SetValue(object value)
        {
            // Verify not null.
            if (value == null)
                throw new ArgumentNullException("value");

            // Verify that the type is correct.
            if (!Type.IsInstanceOfType(value))
                throw new ArgumentException(string.Format(Resources.InvalidTypeOfValueForProperty, Name, Type, value, value.GetType()));

            this.value = value;

            // These should be for internal use only.
            RaiseChangeEvent();
            AlertOthers();
        }

        internal UIInformationProperty(DataRow row) : base((string)row["Name"], Type.GetType((string)row["Type"]))
        {
            // A DBNull default becomes null before parsing.
            var defaultValue = row["DefaultValue"];
            if (defaultValue == DBNull.Value)
                defaultValue = null;

            SetFromString((string)defaultValue);
            // The default is whatever SetFromString stored, read back through Value.
            DefaultValue = Value;

            //Not used, since we don't support dependencies for UIInformationPropertys
            IsVisibleOn = "";
            IsShared = false;
        }

        public UIInformationProperty(string name, Type type) : base(name, type)
        {
            IsVisibleOn = "";
            IsShared = false;
        }
    }
}
