/*
 * Wraps a COM profile collection so it can be walked with foreach. GetEnumerator uses
 * DISPID_NEWENUM (-4), and a custom marshaler adapts the COM enumerator to IEnumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace MitaRo
{
    [Guid("A1B3A117-D310-4FAC-BEB4-3937C9CA3220")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport]
    public class ProfileCollectionClass : IProfileCollection, ProfileCollection, IEnumerable
    {
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern IEnumerator GetEnumerator();
    }
}
