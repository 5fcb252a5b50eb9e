/*
 * Wraps a creatable COM profile list, marked FCanCreate, so new ProfileListClass() asks COM for an
 * instance. Its runtime-implemented GetEnumerator adapts the COM enumerator so foreach can walk
 * the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace MitaRo
{
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("C47FF9EF-8B0F-4EF1-B3B6-0476C39D0F8C")]
    [ComImport]
    public class ProfileListClass : IProfileList, ProfileList, IEnumerable
    {
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern IEnumerator GetEnumerator();
    }
}
