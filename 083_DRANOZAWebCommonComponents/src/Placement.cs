/*
 * Four placement sides; Top is first, so it is the default value.
 */
namespace DRANOZA.Web.CommonComponents;

public enum Placement
{
    Top,
    Right,
    Bottom,
    Left,
}
