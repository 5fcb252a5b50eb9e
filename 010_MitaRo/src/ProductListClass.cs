/*
 * Wraps a creatable COM product list that raises events through _IProductListEvents and can be
 * enumerated with foreach. Its one member, GetEnumerator, uses DISPID_NEWENUM (-4) and a custom
 * marshaler that adapts the COM enumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace MitaRo
{
    /// <summary>
    /// FCanCreate records that the type library marks this class as creatable, so new
    /// ProductListClass() asks COM for an instance.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [Guid("CB0DE4C1-39AC-470B-A8EA-940E57185C54")]
    [ComImport]
    [ComSourceInterfaces("MitaRo._IProductListEvents\0\0")]
    public class ProductListClass : IProductList, ProductList, _IProductListEvents_Event, IEnumerable
    {
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern IEnumerator GetEnumerator();
    }
}
