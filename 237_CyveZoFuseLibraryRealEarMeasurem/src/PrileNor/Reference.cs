namespace PrileNor
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM interop type for the PRIVEVEX IMC client control. The GUID and DispId must match the
    /// registered type library.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("f5a29cb8-037c-11d3-9651-00c04f8305ac")]
    public interface IIMCClientCtrl
    {
        /// <summary>
        /// pvData and pResult are marshalled both in and out, so the control can return data and a
        /// result code in them.
        /// </summary>
        [DispId(1)]
        void IMCCmd(int CommandID, int lParam, [In, Out, MarshalAs(UnmanagedType.Struct)] ref object pvData, [In, Out] ref int pResult);
    }

    [TypeIdentifier("f5a29cac-037c-11d3-9651-00c04f8305ac", "PrileNor.IMCClientEvents_ServerDataReadyEventHandler")]
    public delegate void IMCClientEvents_ServerDataReadyEventHandler([MarshalAs(UnmanagedType.Struct)] object vaData);
}
