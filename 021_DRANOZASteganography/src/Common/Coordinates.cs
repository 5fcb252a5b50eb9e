/*
 * Supplies arrays of (X, Y) positions: a fixed table and a generated grid that covers every cell
 * of a width-by-height area in row-major order.
 */
namespace DRANOZA.Steganography.Common;

internal class Coordinates
{
    /// <summary>
    /// Each call evaluates the literal again and returns a new 64-entry array.
    /// </summary>
    internal static (int X, int Y)[] GetCoordinates() =>
        [
            (1, 0),  (4, 0),  (5, 0),  (6, 0),  (7, 0),  (8, 0),  (10, 0), (14, 0), (16, 0), (17, 0), (18, 0),
            (19, 0), (20, 0), (23, 0), (0, 1),  (2, 1),  (4, 1),  (10, 1), (13, 1), (18, 1), (22, 1), (24, 1),
            (1, 2),  (4, 2),  (10, 2), (12, 2), (18, 2), (23, 2), (4, 3),  (5, 3),  (6, 3),  (7, 3),  (8, 3),
            (10, 3), (11, 3), (18, 3), (1, 4),  (8, 4),  (10, 4), (12, 4), (18, 4), (23, 4), (0, 5),  (2, 5),
            (8, 5),  (10, 5), (13, 5), (18, 5), (22, 5), (24, 5), (1, 6),  (4, 6),  (5, 6),  (6, 6),  (7, 6),
            (8, 6),  (10, 6), (14, 6), (16, 6), (17, 6), (18, 6), (19, 6), (20, 6), (23, 6)
        ];

    internal static (int X, int Y)[] GenerateCoordinates(int width, int height)
    {
        var result = new (int X, int Y)[width * height];

        // With width 3, i = 4 gives (1, 1); a zero width or height gives an empty array, so the
        // loop never divides.
        for (var i = 0; i < result.Length; i++)
        {
            var x = i % width;
            var y = i / width;
            result[i] = (x, y);
        }

        return result;
    }
}
