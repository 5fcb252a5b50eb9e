/*
 * Wraps a COM collection of notifications so managed code can walk it with foreach. GetEnumerator
 * is runtime-implemented and carries DISPID_NEWENUM (-4). The custom marshaler turns the COM
 * object's IEnumVARIANT into a managed IEnumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace MitaRo
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("C832C56E-C7C3-468E-BBC6-FDE1D18CEF6F")]
    [ComImport]
    public class NotificationCollectionClass : INotificationCollection, NotificationCollection, IEnumerable
    {
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern IEnumerator GetEnumerator();
    }
}
