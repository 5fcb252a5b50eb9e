using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;

namespace DRANOZA.Web.FirmwareUpdate.Models;

/// <summary>
/// Two detected devices of one pair, listed and selected together; selection state is applied to
/// both.
/// </summary>
public class DeviceEntityPair : IDeviceEntity
{
    public DeviceEntityPair(DeviceEntity left, DeviceEntity right, bool isLinked = true)
    {
        IsLinked = isLinked;
        Left = left;
        Right = right;
    }

    public bool IsLinked { get; set; }

    public DeviceEntity Left { get; }

    public DeviceEntity Right { get; }

    public EarSide SideOf(DeviceEntity deviceEntity)
    {
        if (deviceEntity.Equals(Left)) return EarSide.Left;
        if (deviceEntity.Equals(Right)) return EarSide.Right;
        return EarSide.None;
    }

    public DeviceEntity DeviceEntityOf(EarSide side)
    {
        return side switch
        {
            EarSide.Left => Left,
            EarSide.Right => Right,
            _ => throw new InvalidOperationException($"{side} not allowed")
        };
    }

    public List<DeviceEntity> AsList()
    {
        return new List<DeviceEntity> { Left, Right };
    }

    public void SetSelected(bool isSelected)
    {
        Left.SetSelected(isSelected);
        Right.SetSelected(isSelected);
    }
}
