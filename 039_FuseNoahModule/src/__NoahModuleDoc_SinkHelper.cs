/*
 * Receives the DocumentClick callback of __NoahModuleDoc and forwards it to one stored delegate.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace FuseNoahModule
{
	[TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
	public sealed class __NoahModuleDoc_SinkHelper : __NoahModuleDoc
	{
		
		public __NoahModuleDoc_DocumentClickEventHandler m_DocumentClickDelegate;

		
		public int m_dwCookie;

		
		public void DocumentClick()
		{
			// With no delegate stored, the callback is ignored.
			if (m_DocumentClickDelegate != null)
			{
				m_DocumentClickDelegate();
				return;
			}
		}

		internal __NoahModuleDoc_SinkHelper()
		{
			m_dwCookie = 0;
			m_DocumentClickDelegate = null;
		}
	}
}
