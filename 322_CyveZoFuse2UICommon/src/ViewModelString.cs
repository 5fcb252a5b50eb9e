/*
 * Holds a bindable table of localized strings for a view model, filled by reflecting over the
 * public fields of a constants class. AddStrings passes tuple-valued fields to AddTuple, and it
 * resolves every other field value as a string ID through StringService, storing the result under
 * the field name. RemoveStrings removes entries by field name for the non-tuple fields only. The
 * other methods pass single string IDs straight to StringService.
 */
using System;
using System.Linq;
using System.Reflection;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.UICommon
{
    using CyveZo.Fuse3.Collections;

    [System.CLSCompliant( false )]
	public class ViewModelString
    {
        #region Properties

        public IStringServiceManager StringService { get; set; }

        [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays" )]
        public IBindableHash<ObjectName> Strings { get; private set; }

        #endregion Properties

        #region Constructor(s)

        public ViewModelString()
            : this( null )
        { }

        public ViewModelString( IStringServiceManager stringService )
        {
            StringService = stringService;
            Strings = new BindableHash<ObjectName>();
        }

        #endregion Constructor(s)

        #region Methods

        #region Strings

        public void AddStrings( Type constantClass )
        {
            if ( constantClass == null )
                return;

            // Expects static fields, because GetValue is called with a null target.
            foreach ( var fieldInfo in constantClass.GetFields().Where( fi => fi != null ) )
            {
                var value = fieldInfo.GetValue( null );
                if ( value == null )
                    continue;

                // Differentiate between String Id strings and other strings
                var stringTuple = value as Tuple<string, ObjectName>;
                // Tuple fields are added whether or not a StringService is set; other values need
                // one and are skipped without it.
                if ( stringTuple != null )
                    Strings.AddTuple( stringTuple );
                else if ( StringService != null )
                {
                    Strings.Add( fieldInfo.Name
                        , StringService.GetString( value as string )
                        );
                }
            }
        }

        public void RemoveStrings( Type constantClass )
        {
            if ( constantClass == null )
                return;

            foreach ( var fieldInfo in constantClass.GetFields().Where( fi => fi != null ) )
            {
                var value = fieldInfo?.GetValue( null );
                if ( value == null ) continue;
                // Tuple-valued fields are skipped, so entries added through AddTuple remain in
                // Strings.
                if ( value is Tuple<string, ObjectName> ) continue;
                Strings.Remove( fieldInfo.Name );
            }
        }

        public void ClearStrings()
        {
            Strings?.Clear();
        }

        public ObjectName GetString( string stringId )
        {
            // Returns null without calling the service when the ID is null or empty or no service
            // is set.
            return 
                !string.IsNullOrEmpty( stringId )
                && StringService != null
                ? StringService.GetString( stringId )
                : null;
        }

        public bool UpdateString( string stringId, string value )
        {
            // Returns false in those same cases; otherwise returns whatever
            // StringService.UpdateString reports.
            return
                !string.IsNullOrEmpty( stringId )
                && StringService != null
                && StringService.UpdateString( stringId, value );
        }

        public string GetPhysicalString( string stringId )
        {
            var objectName = GetString( stringId );

            // Turns every missing result, such as an unknown ID or an absent service, into an
            // empty string, so callers never receive null.
            return objectName == null || string.IsNullOrEmpty( objectName.StringValue )
                ? string.Empty
                : objectName.StringValue;
        }

        #endregion Strings

        #endregion Methods

    }
}
