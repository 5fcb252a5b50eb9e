/*
 * Shared enums for the UI. They cover pairing, discovery and connection progress, copy direction
 * between sides, program tab mode and program kind, and drawing tool. In each enum the first
 * member has the value zero, so it is the default for an uninitialized field.
 */
using System;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.CustomControls
{
    public enum PairingState
    {
        Unpaired,
        Pairing,
        Paired,
        NotFound
    }

    public enum DiscoveryState
    {
        Undiscovered,
        Discovering,
        Discovered,
        Failed
    }

    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected
    }

    public enum CopyDirection
    {
        RightToLeft,
        LeftToRight
    }

    public enum ProgramTabMode
    {
        Normal,
        Comparison
    }

    public enum ProgramType
    {
        Real,
        Accessory,
        Virtual
    }

    public enum ToolType
    {
        None,
        Pen,
        Ellipse
    }
}
