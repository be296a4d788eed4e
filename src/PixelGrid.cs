/*
 * Converts world units to whole pixels at PixelsPerUnit, which starts at 16, and snaps positions
 * onto that pixel grid.
 */
using UnityEngine;

public class PixelGrid : MonoBehaviour
{
    public static int PixelsPerUnit = 16;

    public static int UnitsToWholePixels(float units)
    {
        return Mathf.RoundToInt(units * PixelGrid.PixelsPerUnit);
    }

    /// <summary>
    /// Rounds to the nearest pixel: with 16 pixels per unit, 0.53 × 16 = 8.48, which rounds to 8,
    /// giving 0.5.
    /// </summary>
    public static float SnapFloatToGrid(float floatValue)
    {
        return PixelGrid.UnitsToWholePixels(floatValue) / (float)PixelGrid.PixelsPerUnit;
    }

    public static Vector3 SnapVectorToGrid(Vector3 vec)
    {
        return new Vector3(SnapFloatToGrid(vec.x), SnapFloatToGrid(vec.y), SnapFloatToGrid(vec.z));
    }
}
