/*
 * Property change event data that also carries the typed values from before and after the change,
 * alongside the inherited property name.
 */
using System.ComponentModel;

namespace CyveZo.Fuse2.UICommon
{
    public class PropertyValueChangedEventArgs<T> : PropertyChangedEventArgs
    {

        public T OldValue
        {
            get;
        }

        public T NewValue
        {
            get;
        }

        public PropertyValueChangedEventArgs( string propertyName, T oldValue, T newValue ) :
        base( propertyName )
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
