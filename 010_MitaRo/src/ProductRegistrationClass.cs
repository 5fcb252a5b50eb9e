/*
 * Wraps a creatable COM product registration object, whose four runtime-implemented methods add,
 * remove, repair and set share keys. Each method forwards its BSTR or bool arguments to the COM
 * object unchanged.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace MitaRo
{
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [Guid("220DDBC6-6573-448E-AA31-02FC1A89DBEA")]
    [ComImport]
    public class ProductRegistrationClass : IProductRegistration, ProductRegistration
    {
        /// <summary>
        /// Both strings are marshaled as BSTRs. The DispIds in this class start at 2, and each one
        /// must match the ID the COM object assigns.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void AddProduct([MarshalAs(UnmanagedType.BStr)] string ProductCode, [MarshalAs(UnmanagedType.BStr)] string ProductIniPath);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(3)]
        public virtual extern void RemoveProduct([MarshalAs(UnmanagedType.BStr)] string ProductCode);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(4)]
        public virtual extern void Repair();
        /// <summary>
        /// The uninstall flag is passed through as given; what it changes is decided on the COM
        /// side.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(5)]
        public virtual extern void SetShareKeys(bool uninstall);
    }
}
