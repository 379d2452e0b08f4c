/*
 * Exposes a frame's distributed-load values, plan and elevation outline points, 3D axis entries,
 * spring, group, length, section-count and release data through static index-based getters and
 * setters. Every getter asks TryGetFrameDomain first. It falls back to TryGetFrame when that
 * lookup fails or when its own null or range test fails, and returns a fixed default (0, or -1 for
 * releases) when both fail. Setters go through TryGetFrame alone; the shape-point, 3D-axis and
 * group-slot setters also skip out-of-range indices without error. Loads, outline points and axes
 * are numbered from 1, while group slots start at 0. The 3D axis helpers hand out arrays only when
 * all four axis arrays exist and are long enough, and the Ensure variants first attach a missing
 * render cache and axis block.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public static partial class StructuralModelAnalysisBridge
    {
        /// <summary>
        /// Load numbers start at 1 and map to list slot loadIndex - 1. With three distributed
        /// loads, loadIndex 3 reads DistributedLoads[2], while 0 or 4 fails the range test.
        /// </summary>
        public static double GetFrameLoadDValue2(int frameIndex, int loadIndex)
        {
            // The current store is tried first. A failed range test here also sends the call to
            // the fallback below, not only a missing frame.
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && loadIndex >= 1
                && loadIndex <= domainFrame.DistributedLoads.Count)
            {
                return domainFrame.DistributedLoads[loadIndex - 1].Value2;
            }

            // The fallback uses TryGetFrame with the same range rule. It returns 0 when neither
            // frame can supply the load, so a missing load reads the same as a stored zero.
            return TryGetFrame(frameIndex, out StructuralFrameElement frame)
                && loadIndex >= 1
                && loadIndex <= frame.DistributedLoads.Count
                ? frame.DistributedLoads[loadIndex - 1].Value2
                : 0d;
        }

        /// <summary>
        /// Same two-store lookup and 1-based mapping as GetFrameLoadDValue2, written as one nested
        /// conditional; only the Value3 field differs.
        /// </summary>
        public static double GetFrameLoadDValue3(int frameIndex, int loadIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && loadIndex >= 1
                && loadIndex <= domainFrame.DistributedLoads.Count
                ? domainFrame.DistributedLoads[loadIndex - 1].Value3
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && loadIndex >= 1
                    && loadIndex <= frame.DistributedLoads.Count
                    ? frame.DistributedLoads[loadIndex - 1].Value3
                    : 0d;
        }

        /// <summary>
        /// Value4 of the loadIndex-th load, numbered from 1: current store first, then TryGetFrame,
        /// else 0.
        /// </summary>
        public static double GetFrameLoadDValue4(int frameIndex, int loadIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && loadIndex >= 1
                && loadIndex <= domainFrame.DistributedLoads.Count
                ? domainFrame.DistributedLoads[loadIndex - 1].Value4
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && loadIndex >= 1
                    && loadIndex <= frame.DistributedLoads.Count
                    ? frame.DistributedLoads[loadIndex - 1].Value4
                    : 0d;
        }

        /// <summary>
        /// Reads the Uniform field with the same lookup order and range rule as the other load
        /// getters, giving 0 when no store has that load.
        /// </summary>
        public static double GetFrameLoadDUniform(int frameIndex, int loadIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && loadIndex >= 1
                && loadIndex <= domainFrame.DistributedLoads.Count
                ? domainFrame.DistributedLoads[loadIndex - 1].Uniform
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && loadIndex >= 1
                    && loadIndex <= frame.DistributedLoads.Count
                    ? frame.DistributedLoads[loadIndex - 1].Uniform
                    : 0d;
        }

        /// <summary>
        /// The plan outline's point count is kept as its own value, apart from the coordinate
        /// arrays. The point getters below are bounded by array length, not by this count. A frame
        /// with no render cache or plan gives 0.
        /// </summary>
        public static int GetFrameShapePointNumber(int frameIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && domainFrame.RenderCache?.Plan != null
                ? domainFrame.RenderCache.Plan.PointCount
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && frame.RenderCache?.Plan != null
                    ? frame.RenderCache.Plan.PointCount
                    : 0;
        }

        /// <summary>
        /// Point numbers index the array directly, so slot 0 is never read. With an X2D of length
        /// 5, pointIndex 1 to 4 return stored values, while 0 or 5 fall through to the fallback
        /// frame and then to 0f.
        /// </summary>
        public static float GetFrameShapePointX2D(int frameIndex, int pointIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && domainFrame.RenderCache?.Plan?.X2D != null
                && pointIndex >= 1
                && pointIndex < domainFrame.RenderCache.Plan.X2D.Length
                ? domainFrame.RenderCache.Plan.X2D[pointIndex]
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && frame.RenderCache?.Plan?.X2D != null
                    && pointIndex >= 1
                    && pointIndex < frame.RenderCache.Plan.X2D.Length
                    ? frame.RenderCache.Plan.X2D[pointIndex]
                    : 0f;
        }

        /// <summary>
        /// Y counterpart of GetFrameShapePointX2D, reading the float Y2D array with the same bounds
        /// and fallback.
        /// </summary>
        public static float GetFrameShapePointY2D(int frameIndex, int pointIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && domainFrame.RenderCache?.Plan?.Y2D != null
                && pointIndex >= 1
                && pointIndex < domainFrame.RenderCache.Plan.Y2D.Length
                ? domainFrame.RenderCache.Plan.Y2D[pointIndex]
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && frame.RenderCache?.Plan?.Y2D != null
                    && pointIndex >= 1
                    && pointIndex < frame.RenderCache.Plan.Y2D.Length
                    ? frame.RenderCache.Plan.Y2D[pointIndex]
                    : 0f;
        }

        /// <summary>
        /// Reads the double XR array of the plan outline. The null-conditional chain lets a frame
        /// without a render cache, plan or array fall through to the fallback instead of throwing.
        /// </summary>
        public static double GetFrameShapePointXR(int frameIndex, int pointIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && domainFrame.RenderCache?.Plan?.XR != null
                && pointIndex >= 1
                && pointIndex < domainFrame.RenderCache.Plan.XR.Length
                ? domainFrame.RenderCache.Plan.XR[pointIndex]
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && frame.RenderCache?.Plan?.XR != null
                    && pointIndex >= 1
                    && pointIndex < frame.RenderCache.Plan.XR.Length
                    ? frame.RenderCache.Plan.XR[pointIndex]
                    : 0d;
        }

        /// <summary>
        /// YR partner of GetFrameShapePointXR. Each array is bounded by its own length, so X and Y
        /// arrays of different sizes accept different point ranges.
        /// </summary>
        public static double GetFrameShapePointYR(int frameIndex, int pointIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && domainFrame.RenderCache?.Plan?.YR != null
                && pointIndex >= 1
                && pointIndex < domainFrame.RenderCache.Plan.YR.Length
                ? domainFrame.RenderCache.Plan.YR[pointIndex]
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && frame.RenderCache?.Plan?.YR != null
                    && pointIndex >= 1
                    && pointIndex < frame.RenderCache.Plan.YR.Length
                    ? frame.RenderCache.Plan.YR[pointIndex]
                    : 0d;
        }

        /// <summary>
        /// Elevation counterpart of GetFrameShapePointNumber, read from RenderCache.Elevation; 0
        /// when neither store has that block.
        /// </summary>
        public static int GetFrameShapePointNumberE(int frameIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && domainFrame.RenderCache?.Elevation != null
                ? domainFrame.RenderCache.Elevation.PointCount
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && frame.RenderCache?.Elevation != null
                    ? frame.RenderCache.Elevation.PointCount
                    : 0;
        }

        /// <summary>
        /// Elevation X2DE point, with the index used as the array slot from 1 up to Length - 1. The
        /// current store is tried first, and 0f is returned when neither store qualifies.
        /// </summary>
        public static float GetFrameShapePointX2DE(int frameIndex, int pointIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && domainFrame.RenderCache?.Elevation?.X2DE != null
                && pointIndex >= 1
                && pointIndex < domainFrame.RenderCache.Elevation.X2DE.Length
                ? domainFrame.RenderCache.Elevation.X2DE[pointIndex]
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && frame.RenderCache?.Elevation?.X2DE != null
                    && pointIndex >= 1
                    && pointIndex < frame.RenderCache.Elevation.X2DE.Length
                    ? frame.RenderCache.Elevation.X2DE[pointIndex]
                    : 0f;
        }

        /// <summary>
        /// Elevation Y2DE point with the same bounds and fallback as GetFrameShapePointX2DE.
        /// </summary>
        public static float GetFrameShapePointY2DE(int frameIndex, int pointIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && domainFrame.RenderCache?.Elevation?.Y2DE != null
                && pointIndex >= 1
                && pointIndex < domainFrame.RenderCache.Elevation.Y2DE.Length
                ? domainFrame.RenderCache.Elevation.Y2DE[pointIndex]
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && frame.RenderCache?.Elevation?.Y2DE != null
                    && pointIndex >= 1
                    && pointIndex < frame.RenderCache.Elevation.Y2DE.Length
                    ? frame.RenderCache.Elevation.Y2DE[pointIndex]
                    : 0f;
        }

        /// <summary>
        /// Elevation XRE point. Unlike the plan outline, the elevation also carries a ZRE array,
        /// which GetFrameShapePointZRE reads.
        /// </summary>
        public static double GetFrameShapePointXRE(int frameIndex, int pointIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && domainFrame.RenderCache?.Elevation?.XRE != null
                && pointIndex >= 1
                && pointIndex < domainFrame.RenderCache.Elevation.XRE.Length
                ? domainFrame.RenderCache.Elevation.XRE[pointIndex]
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && frame.RenderCache?.Elevation?.XRE != null
                    && pointIndex >= 1
                    && pointIndex < frame.RenderCache.Elevation.XRE.Length
                    ? frame.RenderCache.Elevation.XRE[pointIndex]
                    : 0d;
        }

        /// <summary>
        /// Elevation YRE point, bounded by YRE's own length.
        /// </summary>
        public static double GetFrameShapePointYRE(int frameIndex, int pointIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && domainFrame.RenderCache?.Elevation?.YRE != null
                && pointIndex >= 1
                && pointIndex < domainFrame.RenderCache.Elevation.YRE.Length
                ? domainFrame.RenderCache.Elevation.YRE[pointIndex]
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && frame.RenderCache?.Elevation?.YRE != null
                    && pointIndex >= 1
                    && pointIndex < frame.RenderCache.Elevation.YRE.Length
                    ? frame.RenderCache.Elevation.YRE[pointIndex]
                    : 0d;
        }

        /// <summary>
        /// Third coordinate of an elevation point. Returns 0d when the frame, elevation block or
        /// ZRE array is missing, or when pointIndex is outside 1 to Length - 1.
        /// </summary>
        public static double GetFrameShapePointZRE(int frameIndex, int pointIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && domainFrame.RenderCache?.Elevation?.ZRE != null
                && pointIndex >= 1
                && pointIndex < domainFrame.RenderCache.Elevation.ZRE.Length
                ? domainFrame.RenderCache.Elevation.ZRE[pointIndex]
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && frame.RenderCache?.Elevation?.ZRE != null
                    && pointIndex >= 1
                    && pointIndex < frame.RenderCache.Elevation.ZRE.Length
                    ? frame.RenderCache.Elevation.ZRE[pointIndex]
                    : 0d;
        }

        /// <summary>
        /// Setters go through TryGetFrame only and never consult TryGetFrameDomain. The count is
        /// stored as given, with no check against the plan arrays' lengths and no resizing of them.
        /// </summary>
        public static void SetFrameShapePointNumber(int frameIndex, int value)
        {
            if (TryGetFrame(frameIndex, out StructuralFrameElement frame))
                frame.RenderCache.Plan.PointCount = value;
        }

        /// <summary>
        /// Writes XR[pointIndex] only when 1 &lt;= pointIndex &lt; XR.Length. Any other index, or
        /// an unknown frame, leaves the plan untouched without error.
        /// </summary>
        public static void SetFrameShapePointXR(int frameIndex, int pointIndex, double value)
        {
            if (TryGetFrame(frameIndex, out StructuralFrameElement frame)
                && pointIndex >= 1
                && pointIndex < frame.RenderCache.Plan.XR.Length)
                frame.RenderCache.Plan.XR[pointIndex] = value;
        }

        /// <summary>
        /// YR write with the same silent bounds rule as SetFrameShapePointXR.
        /// </summary>
        public static void SetFrameShapePointYR(int frameIndex, int pointIndex, double value)
        {
            if (TryGetFrame(frameIndex, out StructuralFrameElement frame)
                && pointIndex >= 1
                && pointIndex < frame.RenderCache.Plan.YR.Length)
                frame.RenderCache.Plan.YR[pointIndex] = value;
        }

        /// <summary>
        /// Float write into X2D, with slot 0 excluded as in the getters.
        /// </summary>
        public static void SetFrameShapePointX2D(int frameIndex, int pointIndex, float value)
        {
            if (TryGetFrame(frameIndex, out StructuralFrameElement frame)
                && pointIndex >= 1
                && pointIndex < frame.RenderCache.Plan.X2D.Length)
                frame.RenderCache.Plan.X2D[pointIndex] = value;
        }

        /// <summary>
        /// Float write into Y2D under the same 1 to Length - 1 rule.
        /// </summary>
        public static void SetFrameShapePointY2D(int frameIndex, int pointIndex, float value)
        {
            if (TryGetFrame(frameIndex, out StructuralFrameElement frame)
                && pointIndex >= 1
                && pointIndex < frame.RenderCache.Plan.Y2D.Length)
                frame.RenderCache.Plan.Y2D[pointIndex] = value;
        }

        /// <summary>
        /// Stores the elevation point count as given; the elevation arrays are neither checked nor
        /// resized.
        /// </summary>
        public static void SetFrameShapePointNumberE(int frameIndex, int value)
        {
            if (TryGetFrame(frameIndex, out StructuralFrameElement frame))
                frame.RenderCache.Elevation.PointCount = value;
        }

        /// <summary>
        /// Writes an elevation XRE point when 1 &lt;= pointIndex &lt; XRE.Length, otherwise does
        /// nothing.
        /// </summary>
        public static void SetFrameShapePointXRE(int frameIndex, int pointIndex, double value)
        {
            if (TryGetFrame(frameIndex, out StructuralFrameElement frame)
                && pointIndex >= 1
                && pointIndex < frame.RenderCache.Elevation.XRE.Length)
                frame.RenderCache.Elevation.XRE[pointIndex] = value;
        }

        /// <summary>
        /// YRE write, bounded by YRE's own length.
        /// </summary>
        public static void SetFrameShapePointYRE(int frameIndex, int pointIndex, double value)
        {
            if (TryGetFrame(frameIndex, out StructuralFrameElement frame)
                && pointIndex >= 1
                && pointIndex < frame.RenderCache.Elevation.YRE.Length)
                frame.RenderCache.Elevation.YRE[pointIndex] = value;
        }

        /// <summary>
        /// ZRE write. The same pointIndex may be accepted here and rejected by another elevation
        /// array of a different length.
        /// </summary>
        public static void SetFrameShapePointZRE(int frameIndex, int pointIndex, double value)
        {
            if (TryGetFrame(frameIndex, out StructuralFrameElement frame)
                && pointIndex >= 1
                && pointIndex < frame.RenderCache.Elevation.ZRE.Length)
                frame.RenderCache.Elevation.ZRE[pointIndex] = value;
        }

        /// <summary>
        /// Float X2DE write with the usual 1 to Length - 1 range.
        /// </summary>
        public static void SetFrameShapePointX2DE(int frameIndex, int pointIndex, float value)
        {
            if (TryGetFrame(frameIndex, out StructuralFrameElement frame)
                && pointIndex >= 1
                && pointIndex < frame.RenderCache.Elevation.X2DE.Length)
                frame.RenderCache.Elevation.X2DE[pointIndex] = value;
        }

        /// <summary>
        /// Float Y2DE write with the same range.
        /// </summary>
        public static void SetFrameShapePointY2DE(int frameIndex, int pointIndex, float value)
        {
            if (TryGetFrame(frameIndex, out StructuralFrameElement frame)
                && pointIndex >= 1
                && pointIndex < frame.RenderCache.Elevation.Y2DE.Length)
                frame.RenderCache.Elevation.Y2DE[pointIndex] = value;
        }

        /// <summary>
        /// Copies the six components of one local-axis entry by pairing each getter with its
        /// setter. Reads follow the getters' lookup order, current store first, while writes go
        /// through the setters' TryGetFrame path. For X1, an unknown source frame reads as 0, and
        /// that 0 is then written to the target.
        /// </summary>
        public static void CopyFrameLocalAxis(int sourceFrame, int targetFrame, int axisIndex)
        {
            SetFrameAxisX1(targetFrame, axisIndex, GetFrameAxisX1(sourceFrame, axisIndex));
            SetFrameAxisY1(targetFrame, axisIndex, GetFrameAxisY1(sourceFrame, axisIndex));
            SetFrameAxisZ1(targetFrame, axisIndex, GetFrameAxisZ1(sourceFrame, axisIndex));
            SetFrameAxisX2(targetFrame, axisIndex, GetFrameAxisX2(sourceFrame, axisIndex));
            SetFrameAxisY2(targetFrame, axisIndex, GetFrameAxisY2(sourceFrame, axisIndex));
            SetFrameAxisZ2(targetFrame, axisIndex, GetFrameAxisZ2(sourceFrame, axisIndex));
        }

        /// <summary>
        /// Spring index from the current store first, then the fallback frame; 0 when neither
        /// lookup finds the frame.
        /// </summary>
        public static int GetFrameSpring(int frameIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement frame)
                ? frame.SpringIndex
                : TryGetFrame(frameIndex, out StructuralFrameElement legacyFrame)
                    ? legacyFrame.SpringIndex
                    : 0;
        }

        /// <summary>
        /// Writes the spring index through TryGetFrame only; no range check is applied to value.
        /// </summary>
        public static void SetFrameSpring(int frameIndex, int value)
        {
            if (TryGetFrame(frameIndex, out StructuralFrameElement frame))
                frame.SpringIndex = value;
        }

        /// <summary>
        /// Secondary value from the current store, else the fallback frame, else 0.
        /// </summary>
        public static int GetFrameSecondary(int frameIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                ? domainFrame.Secondary
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    ? frame.Secondary
                    : 0;
        }

        /// <summary>
        /// 2D shape type from the render cache. A frame without a render cache falls to the
        /// fallback store and then to 0.
        /// </summary>
        public static int GetFrameShapeType2d(int frameIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && domainFrame.RenderCache != null
                ? domainFrame.RenderCache.ShapeType2d
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && frame.RenderCache != null
                    ? frame.RenderCache.ShapeType2d
                    : 0;
        }

        /// <summary>
        /// Shape-type writer through TryGetFrame; unknown frames are ignored.
        /// </summary>
        public static void SetFrameShapeType2d(int frameIndex, int value)
        {
            if (TryGetFrame(frameIndex, out StructuralFrameElement frame))
            {
                // A missing render cache is created first so the type can be stored on a frame
                // that has none yet. The new cache stays on the frame.
                if (frame.RenderCache == null)
                    frame.RenderCache = new StructuralFrameRenderCache();

                frame.RenderCache.ShapeType2d = value;
            }
        }

        /// <summary>
        /// Integer X1 entry of the 3D axis block. The helper succeeds only when all four axis
        /// arrays exist and are longer than axisIndex, so a short AxisY2 makes this return 0 even
        /// when AxisX1 holds the entry.
        /// </summary>
        public static int GetFrameAxisX13d(int frameIndex, int axisIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && TryGetFrameAxis3d(domainFrame, axisIndex, out StructuralLegacyInt1DFacade axisX1)
                    ? axisX1[axisIndex]
                    : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                        && TryGetFrameAxis3d(frame, axisIndex, out axisX1)
                        ? axisX1[axisIndex]
                        : 0;
        }

        /// <summary>
        /// EnsureFrameAxis3d may create the render cache and axis block before checking. The value
        /// is written only if all four arrays then accept axisIndex.
        /// </summary>
        public static void SetFrameAxisX13d(int frameIndex, int axisIndex, int value)
        {
            if (TryGetFrame(frameIndex, out StructuralFrameElement frame)
                && EnsureFrameAxis3d(frame, axisIndex, out StructuralLegacyInt1DFacade axisX1))
                axisX1[axisIndex] = value;
        }

        /// <summary>
        /// Y1 entry via the two-out overload, discarding X1, with the same all-four-arrays rule and
        /// 0 default.
        /// </summary>
        public static int GetFrameAxisY13d(int frameIndex, int axisIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && TryGetFrameAxis3d(domainFrame, axisIndex, out _, out StructuralLegacyInt1DFacade axisY1)
                    ? axisY1[axisIndex]
                    : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                        && TryGetFrameAxis3d(frame, axisIndex, out _, out axisY1)
                        ? axisY1[axisIndex]
                        : 0;
        }

        /// <summary>
        /// Y1 writer. Like the X1 writer, it can leave a newly created cache and axis block on the
        /// frame even when the write itself is skipped.
        /// </summary>
        public static void SetFrameAxisY13d(int frameIndex, int axisIndex, int value)
        {
            if (TryGetFrame(frameIndex, out StructuralFrameElement frame)
                && EnsureFrameAxis3d(frame, axisIndex, out _, out StructuralLegacyInt1DFacade axisY1))
                axisY1[axisIndex] = value;
        }

        /// <summary>
        /// X2 entry via the three-out overload. The array is indexed with axisIndex as is, not
        /// axisIndex - 1.
        /// </summary>
        public static int GetFrameAxisX23d(int frameIndex, int axisIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && TryGetFrameAxis3d(domainFrame, axisIndex, out _, out _, out StructuralLegacyInt1DFacade axisX2)
                    ? axisX2[axisIndex]
                    : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                        && TryGetFrameAxis3d(frame, axisIndex, out _, out _, out axisX2)
                        ? axisX2[axisIndex]
                        : 0;
        }

        /// <summary>
        /// X2 writer with the same ensure-then-check sequence.
        /// </summary>
        public static void SetFrameAxisX23d(int frameIndex, int axisIndex, int value)
        {
            if (TryGetFrame(frameIndex, out StructuralFrameElement frame)
                && EnsureFrameAxis3d(frame, axisIndex, out _, out _, out StructuralLegacyInt1DFacade axisX2))
                axisX2[axisIndex] = value;
        }

        /// <summary>
        /// Y2 entry through the full four-out helper, discarding the first three results.
        /// </summary>
        public static int GetFrameAxisY23d(int frameIndex, int axisIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && TryGetFrameAxis3d(domainFrame, axisIndex, out _, out _, out _, out StructuralLegacyInt1DFacade axisY2)
                    ? axisY2[axisIndex]
                    : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                        && TryGetFrameAxis3d(frame, axisIndex, out _, out _, out _, out axisY2)
                        ? axisY2[axisIndex]
                        : 0;
        }

        /// <summary>
        /// Y2 writer, skipped silently when axisIndex &lt; 1 or any axis array is too short.
        /// </summary>
        public static void SetFrameAxisY23d(int frameIndex, int axisIndex, int value)
        {
            if (TryGetFrame(frameIndex, out StructuralFrameElement frame)
                && EnsureFrameAxis3d(frame, axisIndex, out _, out _, out _, out StructuralLegacyInt1DFacade axisY2))
                axisY2[axisIndex] = value;
        }

        /// <summary>
        /// Forwards to the four-out version and discards the extra arrays. Validation still covers
        /// all four arrays, whichever ones the caller keeps.
        /// </summary>
        private static bool TryGetFrameAxis3d(
            StructuralFrameElement frame,
            int axisIndex,
            out StructuralLegacyInt1DFacade axisX1)
        {
            return TryGetFrameAxis3d(frame, axisIndex, out axisX1, out _, out _, out _);
        }

        /// <summary>
        /// Two-out forwarder returning AxisX1 and AxisY1, with the same four-array check.
        /// </summary>
        private static bool TryGetFrameAxis3d(
            StructuralFrameElement frame,
            int axisIndex,
            out StructuralLegacyInt1DFacade axisX1,
            out StructuralLegacyInt1DFacade axisY1)
        {
            return TryGetFrameAxis3d(frame, axisIndex, out axisX1, out axisY1, out _, out _);
        }

        /// <summary>
        /// Three-out forwarder returning AxisX1, AxisY1 and AxisX2, with the same four-array check.
        /// </summary>
        private static bool TryGetFrameAxis3d(
            StructuralFrameElement frame,
            int axisIndex,
            out StructuralLegacyInt1DFacade axisX1,
            out StructuralLegacyInt1DFacade axisY1,
            out StructuralLegacyInt1DFacade axisX2)
        {
            return TryGetFrameAxis3d(frame, axisIndex, out axisX1, out axisY1, out axisX2, out _);
        }

        /// <summary>
        /// Hands out the four axis arrays of the frame's Axis3D block when axisIndex fits all of
        /// them.
        /// </summary>
        private static bool TryGetFrameAxis3d(
            StructuralFrameElement frame,
            int axisIndex,
            out StructuralLegacyInt1DFacade axisX1,
            out StructuralLegacyInt1DFacade axisY1,
            out StructuralLegacyInt1DFacade axisX2,
            out StructuralLegacyInt1DFacade axisY2)
        {
            // Outs are cleared first so every false return leaves them null.
            axisX1 = axisY1 = axisX2 = axisY2 = null;
            // Axis entries start at 1. A null frame, render cache or axis block also fails here.
            if (frame?.RenderCache?.Axis3D == null || axisIndex < 1)
                return false;

            StructuralFrameAxis3D axis = frame.RenderCache.Axis3D;
            // All four arrays are checked together. Example: with lengths 10, 10, 10 and 4, only
            // axisIndex 1 to 3 is accepted, and axisIndex 5 returns false for every caller.
            if (axis.AxisX1 == null
                || axisIndex >= axis.AxisX1.Length
                || axis.AxisY1 == null
                || axisIndex >= axis.AxisY1.Length
                || axis.AxisX2 == null
                || axisIndex >= axis.AxisX2.Length
                || axis.AxisY2 == null
                || axisIndex >= axis.AxisY2.Length)
                return false;

            // Reached only after every null and length check has passed.
            axisX1 = axis.AxisX1;
            axisY1 = axis.AxisY1;
            axisX2 = axis.AxisX2;
            axisY2 = axis.AxisY2;
            return true;
        }

        /// <summary>
        /// The Ensure overloads forward to the four-out version, like the TryGetFrameAxis3d family.
        /// </summary>
        private static bool EnsureFrameAxis3d(
            StructuralFrameElement frame,
            int axisIndex,
            out StructuralLegacyInt1DFacade axisX1)
        {
            return EnsureFrameAxis3d(frame, axisIndex, out axisX1, out _, out _, out _);
        }

        /// <summary>
        /// Two-out forwarder used by the Y1 setter.
        /// </summary>
        private static bool EnsureFrameAxis3d(
            StructuralFrameElement frame,
            int axisIndex,
            out StructuralLegacyInt1DFacade axisX1,
            out StructuralLegacyInt1DFacade axisY1)
        {
            return EnsureFrameAxis3d(frame, axisIndex, out axisX1, out axisY1, out _, out _);
        }

        /// <summary>
        /// Three-out forwarder used by the X2 setter.
        /// </summary>
        private static bool EnsureFrameAxis3d(
            StructuralFrameElement frame,
            int axisIndex,
            out StructuralLegacyInt1DFacade axisX1,
            out StructuralLegacyInt1DFacade axisY1,
            out StructuralLegacyInt1DFacade axisX2)
        {
            return EnsureFrameAxis3d(frame, axisIndex, out axisX1, out axisY1, out axisX2, out _);
        }

        /// <summary>
        /// Attaches any missing render cache and axis block to the frame, then validates through
        /// TryGetFrameAxis3d.
        /// </summary>
        private static bool EnsureFrameAxis3d(
            StructuralFrameElement frame,
            int axisIndex,
            out StructuralLegacyInt1DFacade axisX1,
            out StructuralLegacyInt1DFacade axisY1,
            out StructuralLegacyInt1DFacade axisX2,
            out StructuralLegacyInt1DFacade axisY2)
        {
            // Cleared so the early return hands back null outs.
            axisX1 = axisY1 = axisX2 = axisY2 = null;
            // Nothing is created for a null frame or an axisIndex below 1.
            if (frame == null || axisIndex < 1)
                return false;

            // Creation happens before the array checks and is kept even when the final check
            // fails.
            if (frame.RenderCache == null)
                frame.RenderCache = new StructuralFrameRenderCache();

            // A new axis block is attached only when none exists; an existing one is reused with
            // its arrays as they are.
            if (frame.RenderCache.Axis3D == null)
                frame.RenderCache.Axis3D = new StructuralFrameAxis3D();

            // Final validation follows the TryGetFrameAxis3d rules, so a caller gets arrays only
            // when all four accept axisIndex.
            return TryGetFrameAxis3d(frame, axisIndex, out axisX1, out axisY1, out axisX2, out axisY2);
        }
        /// <summary>
        /// Number of group memberships from the current store first, else 0. It is a separate
        /// count, while GetFrameGroupIN bounds slots by the array length instead.
        /// </summary>
        public static int GetFrameGroupNUM(int frameIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                ? domainFrame.GroupMembershipCount
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    ? frame.GroupMembershipCount
                    : 0;
        }

        /// <summary>
        /// Group slots start at 0, unlike outline points and axes. This getter reads the current
        /// store, else the older one, and returns 0 when the frame or slot is absent in both.
        /// </summary>
        public static int GetFrameGroupIN(int frameIndex, int groupIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && domainFrame.GroupMembership != null
                && groupIndex >= 0
                && groupIndex < domainFrame.GroupMembership.Length
                ? domainFrame.GroupMembership[groupIndex]
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && frame.GroupMembership != null
                    && groupIndex >= 0
                    && groupIndex < frame.GroupMembership.Length
                    ? frame.GroupMembership[groupIndex]
                    : 0;
        }

        /// <summary>
        /// Count writer through TryGetFrame; the membership array is not resized to match.
        /// </summary>
        public static void SetFrameGroupNUM(int frameIndex, int value)
        {
            // Negative counts are clamped, so -3 is stored as 0.
            if (value < 0)
                value = 0;

            if (TryGetFrame(frameIndex, out StructuralFrameElement frame))
                frame.GroupMembershipCount = value;
        }

        /// <summary>
        /// Writes one group slot, indexed from 0, through TryGetFrame.
        /// </summary>
        public static void SetFrameGroupIN(int frameIndex, int groupIndex, int value)
        {
            // Negative slots are dropped before any frame lookup.
            if (groupIndex < 0)
                return;

            // The slot must be below the membership array's length. With length 4, slots 0 to 3
            // are written and slot 4 is ignored.
            if (TryGetFrame(frameIndex, out StructuralFrameElement frame)
                && groupIndex < frame.GroupMembership.Length)
                frame.GroupMembership[groupIndex] = value;
        }

        /// <summary>
        /// Frame length from the current store, else the fallback frame, else 0.
        /// </summary>
        public static double GetFrameLength(int frameIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                ? domainFrame.Length
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    ? frame.Length
                    : 0;
        }

        /// <summary>
        /// Analysis section count from the output stations; 0 when neither store has a frame with
        /// stations.
        /// </summary>
        public static int GetFrameAnalisesSecNumbers(int frameIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && domainFrame.OutputStations != null
                ? domainFrame.OutputStations.AnalysisSectionCount
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && frame.OutputStations != null
                    ? frame.OutputStations.AnalysisSectionCount
                    : 0;
        }

        /// <summary>
        /// AxialI release value. The release getters default to -1 rather than 0 when neither store
        /// yields a frame with a Releases block.
        /// </summary>
        public static double GetFrameReleaseAxialI(int frameIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && domainFrame.Releases != null
                ? domainFrame.Releases.AxialI
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && frame.Releases != null
                    ? frame.Releases.AxialI
                    : -1;
        }

        /// <summary>
        /// Shear2I release, with the same two-store lookup and -1 default.
        /// </summary>
        public static double GetFrameReleaseShear2I(int frameIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && domainFrame.Releases != null
                ? domainFrame.Releases.Shear2I
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && frame.Releases != null
                    ? frame.Releases.Shear2I
                    : -1;
        }

        /// <summary>
        /// Shear3I release, -1 when no Releases block is found.
        /// </summary>
        public static double GetFrameReleaseShear3I(int frameIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && domainFrame.Releases != null
                ? domainFrame.Releases.Shear3I
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && frame.Releases != null
                    ? frame.Releases.Shear3I
                    : -1;
        }

        /// <summary>
        /// TorsionI release, -1 when no Releases block is found.
        /// </summary>
        public static double GetFrameReleaseTorsionI(int frameIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && domainFrame.Releases != null
                ? domainFrame.Releases.TorsionI
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && frame.Releases != null
                    ? frame.Releases.TorsionI
                    : -1;
        }

        /// <summary>
        /// Moment22I release, -1 when no Releases block is found.
        /// </summary>
        public static double GetFrameReleaseMoment22I(int frameIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && domainFrame.Releases != null
                ? domainFrame.Releases.Moment22I
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && frame.Releases != null
                    ? frame.Releases.Moment22I
                    : -1;
        }

        /// <summary>
        /// Moment33I release, -1 when no Releases block is found.
        /// </summary>
        public static double GetFrameReleaseMoment33I(int frameIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && domainFrame.Releases != null
                ? domainFrame.Releases.Moment33I
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && frame.Releases != null
                    ? frame.Releases.Moment33I
                    : -1;
        }

        public static double GetFrameReleaseAxialJ(int frameIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && domainFrame.Releases != null
                ? domainFrame.Releases.AxialJ
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && frame.Releases != null
                    ? frame.Releases.AxialJ
                    : -1;
        }

        /// <summary>
        /// Shear2J release, -1 when absent.
        /// </summary>
        public static double GetFrameReleaseShear2J(int frameIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && domainFrame.Releases != null
                ? domainFrame.Releases.Shear2J
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && frame.Releases != null
                    ? frame.Releases.Shear2J
                    : -1;
        }

        /// <summary>
        /// Shear3J release, -1 when absent.
        /// </summary>
        public static double GetFrameReleaseShear3J(int frameIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && domainFrame.Releases != null
                ? domainFrame.Releases.Shear3J
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && frame.Releases != null
                    ? frame.Releases.Shear3J
                    : -1;
        }

        /// <summary>
        /// TorsionJ release, -1 when absent.
        /// </summary>
        public static double GetFrameReleaseTorsionJ(int frameIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && domainFrame.Releases != null
                ? domainFrame.Releases.TorsionJ
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && frame.Releases != null
                    ? frame.Releases.TorsionJ
                    : -1;
        }

        /// <summary>
        /// Moment22J release, -1 when absent.
        /// </summary>
        public static double GetFrameReleaseMoment22J(int frameIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && domainFrame.Releases != null
                ? domainFrame.Releases.Moment22J
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && frame.Releases != null
                    ? frame.Releases.Moment22J
                    : -1;
        }

        /// <summary>
        /// Moment33J release, -1 when absent.
        /// </summary>
        public static double GetFrameReleaseMoment33J(int frameIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                && domainFrame.Releases != null
                ? domainFrame.Releases.Moment33J
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    && frame.Releases != null
                    ? frame.Releases.Moment33J
                    : -1;
        }
        /// <summary>
        /// Reads the X1 axis component through GetFrameAxisFromStore, passing false and 'X'. The
        /// frame is taken from the current store first, then the fallback, and 0 is returned when
        /// neither has it.
        /// </summary>
        public static double GetFrameAxisX1(int frameIndex, int axisIndex)
        {
            return TryGetFrameDomain(frameIndex, out StructuralFrameElement domainFrame)
                ? GetFrameAxisFromStore(domainFrame, axisIndex, false, 'X')
                : TryGetFrame(frameIndex, out StructuralFrameElement frame)
                    ? GetFrameAxisFromStore(frame, axisIndex, false, 'X')
                    : 0;
        }

        /// <summary>
        /// Writes X1 via SetFrameAxisOnStore with the same false and 'X' arguments as the getter,
        /// on the TryGetFrame frame only.
        /// </summary>
        public static void SetFrameAxisX1(int frameIndex, int axisIndex, double value)
        {
            if (TryGetFrame(frameIndex, out StructuralFrameElement frame))
                SetFrameAxisOnStore(frame, axisIndex, false, 'X', value);
        }

    }
}
