/*
 * Converts a viewport point into pixel offsets from the screen centre for a label. When the point
 * is behind the camera or outside a box inset by the label size and a margin, it is pushed onto
 * that box's edge and given an arrow prefix for the side.
 */
namespace BonkCoopNavigation;

using System;

internal readonly record struct MarkerPosition(
    float X,
    float Y,
    bool OffScreen,
    string Direction);

internal static class MarkerLayout
{
    internal static MarkerPosition Project(
        float viewportX,
        float viewportY,
        float depth,
        float width,
        float height,
        float labelWidth,
        float labelHeight)
    {
        var x = (viewportX - 0.5f) * width;
        var y = (viewportY - 0.5f) * height;
        // The half-span after the label size and a 24-pixel margin, at least 1 so divisions stay
        // finite. For width 1920 and label 200, maxX is 836.
        var maxX = MathF.Max(1f, (width - labelWidth) * 0.5f - 24f);
        var maxY = MathF.Max(1f, (height - labelHeight) * 0.5f - 24f);

        if (!(depth <= 0f || MathF.Abs(x) > maxX || MathF.Abs(y) > maxY))
        {
            return new MarkerPosition(x, y, false, string.Empty);
        }

        if (depth <= 0f)
        {
            // A point behind the camera projects mirrored, so it is flipped back.
            x = -x;
            y = -y;
        }
        if (MathF.Abs(x) + MathF.Abs(y) < .001f)
        {
            // At the exact centre the point is pushed downward so the scale below cannot be zero.
            y = -1f;
        }

        // Dividing by the larger ratio puts the point on the box edge. For x 1672, y 100, maxX 836
        // and maxY 500, the scale is 2, giving (836, 50) and "> ".
        float scale = MathF.Max(MathF.Abs(x) / maxX, MathF.Abs(y) / maxY);
        x /= scale;
        y /= scale;

        var direction = MathF.Abs(x) / maxX >= MathF.Abs(y) / maxY
            ? (x < 0f ? "< " : "> ")
            : (y < 0f ? "v " : "^ ");
        return new MarkerPosition(x, y, true, direction);
    }
}
