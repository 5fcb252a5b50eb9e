/*
 * Carries one DataReady value as the payload of an event.
 */
using System;
using Privevex.IMC2.DataDefinitions;

namespace CyveZo.Fuse2.AutoREM2.Backend;

public class DataReadyEventArgs : EventArgs
{
    readonly DataReady _DataReady;
    public DataReady DataReady => _DataReady;

    public DataReadyEventArgs(DataReady dataReady)
    {
        _DataReady = dataReady;
    }
}
