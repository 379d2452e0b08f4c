/*
 * Turns an orbit yaw and pitch into the three rotation inputs and the eye position used by the 3D
 * view, and stores all of them in shared Myglobals statics. ApplyAngles wraps both angles into [0,
 * 360) and picks one of four 90° yaw sectors. It then derives tX/tY/tZ through
 * ComputeAnglesForSector, can place the eye, and can mirror the result into AmsDraw. Helpers
 * measure the distance to the nearest sector boundary and return a smoothstep weight and the
 * sector pair on each side of that boundary.
 */
using System;

namespace MIBEZO.Classes.View3D;

/// <summary>
/// Orbit yaw (valDX 0–360, left↔right) and pitch (valDY 0–360, up↔down).
/// tX/tY/tZ are camera rotation inputs, not displayed viewport values.
/// </summary>
public static class View3DOrbitCamera
{
    public const float CouplingLegacy = 8f;
    public const float CouplingSmooth = 3.5f;

    /// <summary>Within ±this of a 45° boundary, blend adjacent sector coupling to avoid grid pop.</summary>
    public const double BoundaryBlendHalfDeg = 2.5;

    public const double MaxBlendSeparationPx = 18.0;

    public static float LastCoupling { get; private set; } = CouplingSmooth;

    public static double WrapDeg360(double a)
    {
        // C# % keeps the sign of the dividend, so -30 stays -30 here and the next line turns it
        // into 330.
        a %= 360.0;
        if (a < 0) a += 360.0;
        return a;
    }

    public static int SectorForYaw(double yawDeg)
    {
        yawDeg = WrapDeg360(yawDeg);
        if (yawDeg >= 315.0 || yawDeg < 45.0) return 1;
        if (yawDeg < 135.0) return 2;
        if (yawDeg < 225.0) return 3;
        return 4;
    }

    /// <summary>Nearest yaw boundary (45/135/225/315); returns distance in degrees.</summary>
    public static double DistanceToNearestBoundary(double yawDeg, out double nearestBoundary)
    {
        yawDeg = WrapDeg360(yawDeg);
        double[] boundaries = { 45.0, 135.0, 225.0, 315.0 };
        nearestBoundary = 45.0;
        double best = 999.0;
        for (int i = 0; i < boundaries.Length; i++)
        {
            double raw = Math.Abs(ShortestDegDelta(yawDeg, boundaries[i]));
            // The strict comparison keeps the earlier boundary on a tie, so yaw 0, which is 45°
            // from both 45 and 315, reports 45.
            if (raw < best)
            {
                best = raw;
                nearestBoundary = boundaries[i];
            }
        }
        return best;
    }

    public static double ShortestDegDelta(double from, double to)
    {
        double d = (to - from) % 360.0;
        if (d > 180.0) d -= 360.0;
        if (d < -180.0) d += 360.0;
        return d;
    }

    public static void ComputeAnglesForSector(double yawDeg, double pitchDeg, float coupling, int tadweer,
        out float tX, out float tY, out float tZ)
    {
        yawDeg = WrapDeg360(yawDeg);
        pitchDeg = WrapDeg360(pitchDeg);
        const double DEG2RAD = Math.PI / 180.0;
        // signed is the yaw measured from the middle of the sector, within about ±45°. Sectors 2
        // and 4 count it in the opposite direction, and any tadweer other than 1–3 is handled as
        // sector 4.
        double signed;
        if (tadweer == 1)
            signed = yawDeg >= 180.0 ? yawDeg - 360.0 : yawDeg;
        else if (tadweer == 2)
            signed = 90.0 - yawDeg;
        else if (tadweer == 3)
            signed = yawDeg - 180.0;
        else
            signed = 270.0 - yawDeg;

        // Equals coupling·½·sin(2·pitch)·sin(signed), so it is zero at pitch 0, 90, 180 and 270
        // and at the middle of the sector.
        float coupledTilt = (float)(coupling * Math.Cos(DEG2RAD * pitchDeg) * Math.Sin(DEG2RAD * pitchDeg)
                                    * Math.Sin(DEG2RAD * signed));

        // Example for sector 1 with yaw 30 and pitch 90: the tilt and tZ are about 0, tX = 90 and
        // tY = -30, which the wrap below turns into 330.
        if (tadweer == 1 || tadweer == 3)
        {
            tX = (float)pitchDeg;
            tY = 0f - (float)(signed * Math.Sin(DEG2RAD * pitchDeg)) - coupledTilt;
            tZ = (float)(signed * Math.Cos(DEG2RAD * pitchDeg)) - coupledTilt;
        }
        else
        {
            tX = (float)(0 - pitchDeg);
            tY = 0f + (float)(signed * Math.Sin(DEG2RAD * pitchDeg)) + coupledTilt;
            tZ = (float)(signed * Math.Cos(DEG2RAD * pitchDeg)) - coupledTilt;
        }

        tX = (float)WrapDeg360(tX);
        tY = (float)WrapDeg360(tY);
        tZ = (float)WrapDeg360(tZ);
    }

    public static void ApplyAngles(double yawDeg, double pitchDeg, float coupling = CouplingSmooth,
        bool pushToAmsDraw = true, bool updateEye = true)
    {
        yawDeg = WrapDeg360(yawDeg);
        pitchDeg = WrapDeg360(pitchDeg);
        Myglobals.valDX = yawDeg;
        Myglobals.valDY = pitchDeg;
        LastCoupling = coupling;

        int tadweer = SectorForYaw(yawDeg);
        Myglobals.Tadweer = tadweer;

        // Myglobals has to be written before the push below, because ApplyToAmsDraw reads these
        // values back out of Myglobals.
        ComputeAnglesForSector(yawDeg, pitchDeg, coupling, tadweer, out var tX, out var tY, out var tZ);
        Myglobals.tXValue = tX;
        Myglobals.tYValue = tY;
        Myglobals.tZValue = tZ;

        const double DEG2RAD = Math.PI / 180.0;
        if (updateEye)
        {
            // The eye sits 500 units from the pivot along the yaw direction, and pitch sets its
            // height: at pitch 0 it is 500 above the pivot, and at pitch 90 it is level with the
            // pivot.
            Myglobals.EyeX = Myglobals.RotatePointX3d - 500.0 * Math.Sin(DEG2RAD * yawDeg);
            Myglobals.EyeY = Myglobals.RotatePointY3d - 500.0 * Math.Cos(DEG2RAD * yawDeg);
            Myglobals.EyeZ = Myglobals.RotatePointZ3d + 500.0 * Math.Cos(DEG2RAD * pitchDeg);
        }

        if (pushToAmsDraw)
            ViewCamera3D.Shared.ApplyToAmsDraw();
    }

    /// <summary>0 = left sector, 1 = right sector (smoothstep inside boundary band).</summary>
    public static double BoundaryBlendWeight(double yawDeg, double nearestBoundary, double halfWidth)
    {
        yawDeg = WrapDeg360(yawDeg);
        double unwrapped = yawDeg;
        // With a half-width of 2.5, the band for boundary 315 runs from 312.5 to 317.5. Yaws just
        // past 0 are shifted up by 360 so they clamp to 1 (sector 1) instead of 0.
        if (nearestBoundary == 315.0 && yawDeg < 180.0)
            unwrapped = yawDeg + 360.0;

        double low = nearestBoundary - halfWidth;
        double high = nearestBoundary + halfWidth;
        double t = (unwrapped - low) / (high - low);
        if (t < 0) t = 0;
        if (t > 1) t = 1;
        // Applies smoothstep to the clamped position: yaw 46.25 at boundary 45 with a half-width
        // of 2.5 gives t = 0.75 and a weight of 0.84375.
        return t * t * (3.0 - 2.0 * t);
    }

    public static void BoundarySectors(double nearestBoundary, out int leftSector, out int rightSector)
    {
        // Left is the sector below the boundary, matching a weight of 0 from BoundaryBlendWeight.
        // Any value other than 45, 135 or 225 falls into the 315 pair.
        if (nearestBoundary == 45.0) { leftSector = 1; rightSector = 2; }
        else if (nearestBoundary == 135.0) { leftSector = 2; rightSector = 3; }
        else if (nearestBoundary == 225.0) { leftSector = 3; rightSector = 4; }
        else { leftSector = 4; rightSector = 1; }
    }
}
