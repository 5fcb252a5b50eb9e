/*
 * Snapshots one named property of an object by reflection so it can be written back later. The
 * constructor sets the target, checks the property name through the Property setter, then captures
 * the current value. Restore writes the captured value back. Non-value-type results are passed
 * through Utils.Clone when captured.
 */
using System;
using System.Reflection;
using System.Globalization;

using CyveZo.Fuse.Support;


namespace CyveZo.Fuse.Library.UndoRedo
{
    internal class RecordEntry
    {
        //#
        //#  Properties
        //#

        public object DataContext { get; set; }


        private string property;
        public string Property 
        {
            get { return property; }
            set 
            {
                // The check reads DataContext's type, so DataContext must be set first; a null
                // DataContext throws NullReferenceException here.
                if (DataContext.GetType().GetProperty(value) == null)
                    throw new FieldAccessException(string.Format(CultureInfo.InvariantCulture, "{0} is not a property of {1}", value, DataContext));

                property = value;
            }
        }

        public object Value {get;private set;}


        //#
        //#  Constructor
        //#

        public RecordEntry(object datacontext, string property)
        {
            DataContext = datacontext;
            // This assignment runs the validating setter, so a bad name throws before Store is
            // reached.
            Property = property;

            Store();
        }


        public void Store()
        {
            Value = DataContext.GetType().GetProperty(Property).GetValue(DataContext, null);
            if (Value != null && !Value.GetType().IsValueType)
                Value = Utils.Clone(Value);
        }

        public void Store(object value)
        {
            // Unlike Store(), this overload passes only ICloneable values through Clone; other
            // objects are kept as given.
            Value = value is ICloneable ? (value as ICloneable).Clone() : value;
        }



        public void Restore()
        {
            // Writes back the captured value even if the property changed several times since
            // Store.
            DataContext.GetType().GetProperty(Property).SetValue(DataContext, Value, null);
        }

    }
}
