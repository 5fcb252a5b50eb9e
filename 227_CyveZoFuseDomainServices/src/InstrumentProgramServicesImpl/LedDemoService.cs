/*
 * Plays an LED sequence on one ear's instrument through the cached active product, and tells
 * listeners whether a demo can run whenever that ear's active product changes.
 */
using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainServices.Repositories;

namespace CyveZo.Fuse.DomainServices.InstrumentProgramServicesImpl
{
    internal class LedDemoService : InstrumentProgramServiceBase, ILedDemoService
    {
        public event Action<bool> CanDemoChanged;

        public LedDemoService(IDomainRepository<Domain.Interfaces.IActiveProduct> activeProductRepository,IDomainRepository<Domain.Interfaces.IProgram> programCommunicationRepository, EarSide side) : base(activeProductRepository, programCommunicationRepository, side)
        {
        }

        public void DemoLed(string ledId)
        {
            // When the ear is not connected the call does nothing and reports no error.
            if (IsDemoPossible())
            {
                ActiveProduct.ExecuteCommandOnInstrument("LedSequencer.PlaySequenceFromStringArgument", ledId);
            }
        }

        public bool IsDemoPossible()
        {
            return IsConnected();
        }

        protected override void HandleActiveProductChanged(EarSide side)
        {
            // The base call refreshes ActiveProduct first, so IsDemoPossible reads the new
            // product; CanDemoChanged fires on every change for this side, even when the value
            // stays the same.
            base.HandleActiveProductChanged(side);
            if (side == Side)
            {
                RaiseCanDemoChanged(IsDemoPossible());
            }
        }

        private void RaiseCanDemoChanged(bool canDemo)
        {
            Action<bool> handler = CanDemoChanged;
            if (handler != null)
            {
                handler(canDemo);
            }
        }
    }
}
