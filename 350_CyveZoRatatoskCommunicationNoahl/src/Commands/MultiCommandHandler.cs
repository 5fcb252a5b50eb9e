/*
 * Groups driver commands into multi-command blocks of bounded size. AddCommand opens a block on
 * first use. If the running byte count plus this command plus the trailing user-event command
 * would exceed 1536, it closes the current block and opens a new one. Closing a block sends a user
 * event, ends the block, and waits up to five minutes for the user-event handler to signal.
 * MultiCommandCleared resets the tracking without sending anything, and Cleanup closes any block
 * still open.
 */
using HI_I2C2Lib;
using NOAHlinkDRVLib;
using CyveZo.Ratatosk.Extensions;

namespace CyveZo.Ratatosk.Communication.Noahlink.Service.Commands;

partial class MultiCommandHandler : IDisposable
{
    public static readonly int MultiCommandId = 0x42;
    private const int MaxMultiCommandSize = 1536;
    private const int SendUserEventCommandSize = 6;
    private readonly I2C2 noahLink;
    private readonly NOAHlink inner;
    private readonly byte noahLinkId;
    private readonly AutoResetEvent noahLinkUserEventFired;
    private bool inMultiCommand = false;
    private int multiCommandSize = 0;
    private void inner_OnUserEvent(byte senderTask,
        int param1,
        int param2,
        int param3,
        int param4) =>
        noahLinkUserEventFired.SafeSet();

    public void AddCommand(int size)
    {
        if (!inMultiCommand)
        {
            BeginMultiCommand();
        }
        else if (multiCommandSize + size + SendUserEventCommandSize> MaxMultiCommandSize)
        {
            // Example: with 1500 bytes queued and size 40, 1500 + 40 + 6 = 1546 > 1536, so the
            // block is flushed and the 40 bytes start the new one.
            EndMultiCommand();
            BeginMultiCommand();
        }

        multiCommandSize += size;
    }

    public void MultiCommandCleared()
    {
        inMultiCommand = false;
        multiCommandSize = 0;
    }

    public void Cleanup()
    {
        if (inMultiCommand)
        {
            EndMultiCommand();
        }
    }

    private void BeginMultiCommand()
    {
        noahLink.BeginMultiCmd(MultiCommandId);
        inMultiCommand = true;
        multiCommandSize = 0;
    }

    private void EndMultiCommand()
    {
        noahLink.SendUserEvent((byte) MultiCommandId);
        noahLink.EndMultiCmd(noahLinkId, 1, out _);
        noahLinkUserEventFired.SafeWaitOne(TimeSpan.FromMinutes(5));
        inMultiCommand = false;
    }
}
