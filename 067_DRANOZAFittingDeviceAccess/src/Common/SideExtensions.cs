using CyveZo.Ratatosk;
using CyveZo.XPlatform.Common;

namespace DRANOZA.Fitting.DeviceAccess.Common;

/// <summary>
/// Converts between the device library's Side and the application's EarSide.
/// </summary>
public static class SideExtensions
{
    public static bool Includes(this Side side, Side otherSide)
    {
        return side == otherSide || side == Side.Both;
    }

    /// <summary>
    /// Left with Right gives Both; any other pair keeps the first side.
    /// </summary>
    public static Side Include(this Side side, Side otherSide)
    {
        return (side == Side.Left && otherSide == Side.Right) || (side == Side.Right && otherSide == Side.Left) ? Side.Both : side;
    }

    public static EarSide ToEarSide(this Side side)
    {
        return side switch
        {
            Side.Left => EarSide.Left,
            Side.Right => EarSide.Right,
            Side.Both => EarSide.Both,
            _ => EarSide.None
        };
    }

    /// <summary>
    /// Every value other than Left and Right maps to Side.Both.
    /// </summary>
    public static Side ToRatatoskSide(this EarSide side)
    {
        return side switch
        {
            EarSide.Left => Side.Left,
            EarSide.Right => Side.Right,
            _ => Side.Both
        };
    }

    internal static EarSide GetConnectedSide(this IFittingSession fittingSession)
    {
        var left = fittingSession?.IsLeftConnected ?? false;
        var right = fittingSession?.IsRightConnected ?? false;

        return left && right ? EarSide.Both : left ? EarSide.Left : right ? EarSide.Right : EarSide.None;
    }
}
