using System;
using System.Windows.Controls;
using CyveZo.Fuse.Domain;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// A page of the dispenser print (used by the patient print page): the print's
    /// elements and the session's activated products, a side without one null.
    /// </summary>
    public abstract class PrintPageBase : UserControl, IDisposable
    {
        protected ActiveProduct _ActiveProductLeft;
        protected ActiveProduct _ActiveProductRight;

        protected PrintPageBase(DispenserPrintData printData)
        {
            if (printData == null)
                throw new ArgumentNullException("printData", "A print page needs the print's data.");

            PrintData = printData;
            Session session = Session.Instance;
            _ActiveProductLeft = session.LeftProductActivated ? session.ActiveProductLeft : null;
            _ActiveProductRight = session.RightProductActivated ? session.ActiveProductRight : null;
        }

        public DispenserPrintData PrintData { get; private set; }

        public virtual void Dispose()
        {
            _ActiveProductLeft = null;
            _ActiveProductRight = null;
        }
    }
}
