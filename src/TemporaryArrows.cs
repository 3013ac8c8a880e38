/*
 * Places an arrow on a circle of the given radius around an origin. It points toward a target in
 * the XZ plane and carries its heading in degrees.
 */
namespace BonkCoopNavigation;

using System;

internal readonly record struct ArrowPlacement(
    float X,
    float Z,
    float HeadingDegrees);

internal static class ArrowLayout
{
    internal static bool TryPlace(
        float originX,
        float originZ,
        float targetX,
        float targetZ,
        float radius,
        out ArrowPlacement placement)
    {
        placement = default;
        // Targets closer than 0.15 get no arrow, where the direction would be unstable.
        const double deadZone = 0.15;

        double deltaX = (double)targetX - originX;
        double deltaZ = (double)targetZ - originZ;
        double distance = Math.Sqrt(deltaX * deltaX + deltaZ * deltaZ);
        if (!double.IsFinite(distance) || distance < deadZone ||
            !float.IsFinite(radius) || radius <= 0f)
        {
            return false;
        }

        // Atan2(x, z) makes 0 degrees face +Z and 90 face +X. A delta of (3, 4) with radius 2
        // gives (1.2, 1.6) and about 36.87 degrees.
        placement = new ArrowPlacement(
            (float)(deltaX / distance * radius),
            (float)(deltaZ / distance * radius),
            (float)(Math.Atan2(deltaX, deltaZ) * 180d / Math.PI));
        return true;
    }
}
