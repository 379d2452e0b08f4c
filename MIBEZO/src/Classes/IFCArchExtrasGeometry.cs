/*
 * Derives IFC-ready geometry from architectural walls, their openings and stairs held in the model
 * stores. A wall's axis comes from its first two plan points, and its vertical extent comes from
 * all its point heights plus any roof clip. OpeningLocalCentre then expresses an opening rectangle
 * relative to that axis's midpoint and base. The opening helpers look up the door, void or window
 * record by instance index to test selection and host wall, and build names from kind plus index.
 * Stair faces combine stored surface polygons with riser and tread quads generated for each step.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    internal static class IFCArchExtrasGeometry
    {
        /// <summary>
        /// Lower bound in metres below which a length, height or thickness counts as zero; it also
        /// floors opening sizes so they never come out zero or negative.
        /// </summary>
        private const double MinSizeM = 1e-6;

        /// <summary>
        /// (X1,Y1) is the first plan point and Dir is the unit direction toward the second. Mid is
        /// the plan midpoint at base height, and LengthM and HeightM are the plan length and full
        /// vertical extent.
        /// </summary>
        internal struct ArchWallAxis
        {
            public double X1;
            public double Y1;
            public double ZBase;
            public double DirX;
            public double DirY;
            public double MidX;
            public double MidY;
            public double MidZ;
            public double LengthM;
            public double HeightM;
        }

        /// <summary>
        /// Returns false, with axis left zeroed, for a null wall, fewer than two points, points
        /// closer than MinSizeM in plan, or a height under MinSizeM. Points are read from index 1
        /// upward, so slot 0 of the arrays is not used here.
        /// </summary>
        internal static bool TryBuildArchWallAxis(StructuralShellArchElement arch, out ArchWallAxis axis)
        {
            axis = default(ArchWallAxis);
            if (arch == null || arch.PointNumbers < 2) return false;

            double x1m = arch.PointXReal[1];
            double y1m = arch.PointYReal[1];
            double x2m = arch.PointXReal[2];
            double y2m = arch.PointYReal[2];

            double dx = x2m - x1m;
            double dy = y2m - y1m;
            double len = Math.Sqrt(dx * dx + dy * dy);
            if (len < MinSizeM) return false;

            // Seeds base and top from the two axis points, then widens them over at most 49
            // points; e.g. heights 0, 0, 3, 3 give base 0 and top 3.
            double zb = Math.Min(arch.PointZReal[1], arch.PointZReal[2]);
            double zt = zb;
            int n = Math.Min(arch.PointNumbers, 49);
            for (int p = 1; p <= n; p++)
            {
                double z = arch.PointZReal[p];
                if (z < zb) zb = z;
                if (z > zt) zt = z;
            }

            // When a roof clip is flagged, the top is raised to the higher clip height but never
            // lowered, so a clip below the wall's points leaves the height unchanged.
            if (arch.RoofClipHasIntent == 1)
            {
                zt = Math.Max(zt, arch.RoofClipTopZ1);
                zt = Math.Max(zt, arch.RoofClipTopZ2);
            }

            double hm = zt - zb;
            if (hm < MinSizeM) return false;

            axis.X1 = x1m;
            axis.Y1 = y1m;
            axis.ZBase = zb;
            // Dividing by len, already checked above MinSizeM, gives a unit vector; e.g. from
            // (0,0) to (3,4) len is 5 and the direction is (0.6, 0.8).
            axis.DirX = dx / len;
            axis.DirY = dy / len;
            axis.LengthM = len;
            axis.HeightM = hm;
            axis.MidX = (x1m + x2m) * 0.5;
            axis.MidY = (y1m + y2m) * 0.5;
            // MidZ is the base height, not mid-height, so anything placed from the midpoint sits
            // on the wall's bottom.
            axis.MidZ = zb;
            return true;
        }

        /// <summary>
        /// Thickness falls back in order from AllThickness to TotalThickness to the sum of layer
        /// thicknesses, each used only when the previous one is at or below MinSizeM. Returns false
        /// for a null wall, no section found for arch.SectionIndex, or no positive thickness from
        /// any source.
        /// </summary>
        internal static bool TryResolveArchWallThickness(StructuralShellArchElement arch, out double thicknessM, out int matIndex)
        {
            thicknessM = 0;
            matIndex = 0;
            if (arch == null) return false;
            StructuralArchWallSection w;
            if (!ArchWallStoreAccess.TryGetArchWall(arch.SectionIndex, out w) || w == null) return false;

            double t = w.AllThickness;
            if (t <= MinSizeM) t = w.TotalThickness;
            if (t <= MinSizeM && w.Layers != null)
            {
                // t is added to rather than replaced, so any tiny leftover value from
                // TotalThickness is included in the layer sum.
                for (int i = 0; i < w.Layers.Count; i++)
                    t += w.Layers[i].Thickness;
            }
            if (t <= MinSizeM) return false;
            thicknessM = t;

            // The material comes from the first layer whichever source supplied the thickness, and
            // it stays 0 when there are no layers.
            if (w.Layers != null && w.Layers.Count > 0)
                matIndex = w.Layers[0].MaterialIndex;
            return true;
        }

        /// <summary>
        /// Width and height are floored at MinSizeM. localX is the centre of the S range minus half
        /// the wall length, and localZ is the centre of the Z range minus the wall base; e.g.
        /// length 5, S 1..2, Z 0.9..2.1 and base 0 give localX -1.0, localZ 1.5, width 1 and height
        /// 1.2.
        /// </summary>
        internal static void OpeningLocalCentre(ArchWallAxis axis, ArchOpeningSupport.OpeningRect op,
            out double localX, out double localZ, out double widthM, out double heightM)
        {
            widthM = Math.Max(op.S1 - op.S0, MinSizeM);
            heightM = Math.Max(op.Z1 - op.Z0, MinSizeM);
            localX = (0.5 * (op.S0 + op.S1)) - 0.5 * axis.LengthM;
            localZ = (0.5 * (op.Z0 + op.Z1)) - axis.ZBase;
        }

        /// <summary>
        /// The kind is tested door first, then void, and anything else is looked up as a window.
        /// The result is true only when the record is found, is non-null and its Selected value
        /// equals 1.
        /// </summary>
        internal static bool IsOpeningSelected(ArchOpeningSupport.OpeningRect op)
        {
            if (op.IsDoor)
            {
                StructuralShellArchDoor d;
                return ArchOpeningStoreAccess.TryGetDoor(op.InstanceIndex, out d)
                    && d != null && d.Selected == 1;
            }
            if (op.IsVoid)
            {
                StructuralShellArchOpening v;
                return ArchOpeningStoreAccess.TryGetOpening(op.InstanceIndex, out v)
                    && v != null && v.Selected == 1;
            }
            StructuralShellArchWindow w;
            return ArchOpeningStoreAccess.TryGetWindow(op.InstanceIndex, out w)
                && w != null && w.Selected == 1;
        }

        /// <summary>
        /// Uses the same door, void and window dispatch as IsOpeningSelected but compares the
        /// record's ShellArchIndex with wallIndex; a record that can't be found gives false.
        /// </summary>
        internal static bool OpeningHostIsWall(ArchOpeningSupport.OpeningRect op, int wallIndex)
        {
            if (op.IsDoor)
            {
                StructuralShellArchDoor d;
                return ArchOpeningStoreAccess.TryGetDoor(op.InstanceIndex, out d)
                    && d != null && d.ShellArchIndex == wallIndex;
            }
            if (op.IsVoid)
            {
                StructuralShellArchOpening v;
                return ArchOpeningStoreAccess.TryGetOpening(op.InstanceIndex, out v)
                    && v != null && v.ShellArchIndex == wallIndex;
            }
            StructuralShellArchWindow w;
            return ArchOpeningStoreAccess.TryGetWindow(op.InstanceIndex, out w)
                && w != null && w.ShellArchIndex == wallIndex;
        }

        /// <summary>
        /// Joins a kind prefix with the instance index, so the same index in different kinds still
        /// yields different names, e.g. DoorOpening7 and WindowOpening7.
        /// </summary>
        internal static string OpeningName(ArchOpeningSupport.OpeningRect op)
        {
            if (op.IsDoor) return "DoorOpening" + op.InstanceIndex;
            if (op.IsVoid) return "Opening" + op.InstanceIndex;
            return "WindowOpening" + op.InstanceIndex;
        }

        /// <summary>
        /// Only a door gets the Door prefix; every other opening, a void included, gets the Window
        /// prefix.
        /// </summary>
        internal static string FillName(ArchOpeningSupport.OpeningRect op)
        {
            if (op.IsDoor) return "Door" + op.InstanceIndex;
            return "Window" + op.InstanceIndex;
        }

        internal struct Vec3
        {
            public double X;
            public double Y;
            public double Z;
        }

        /// <summary>
        /// Returns an empty list for an index outside 1..Stair.Number, a stair the store can't
        /// supply, or a stair whose Visible value is not 0. Otherwise each stored surface of this
        /// stair becomes one or more faces, and the generated step faces are appended last.
        /// </summary>
        internal static List<List<Vec3>> CollectStairFaces(int stairIndex)
        {
            var faces = new List<List<Vec3>>();
            if (stairIndex < 1 || stairIndex > Stair.Number) return faces;
            StairElements visStair;
            if (!StairStoreAccess.TryGetStair(stairIndex, out visStair) || visStair == null) return faces;
            if (visStair.Visible != 0) return faces;

            for (int i = 1; i <= SurfaceStair.Number; i++)
            {
                // Surfaces of all stairs are scanned and kept only when InStair matches; a surface
                // with fewer than three points forms no face and is skipped.
                if (SurfaceStair.InStair[i] != stairIndex) continue;
                int n = SurfaceStair.PointNumbers[i];
                if (n < 3) continue;

                // A four-point surface is kept as one quad in its stored point order.
                if (n == 4)
                {
                    faces.Add(new List<Vec3>
                    {
                        V(SurfaceStair.XReal[i, 1], SurfaceStair.YReal[i, 1], SurfaceStair.ZReal[i, 1]),
                        V(SurfaceStair.XReal[i, 2], SurfaceStair.YReal[i, 2], SurfaceStair.ZReal[i, 2]),
                        V(SurfaceStair.XReal[i, 3], SurfaceStair.YReal[i, 3], SurfaceStair.ZReal[i, 3]),
                        V(SurfaceStair.XReal[i, 4], SurfaceStair.YReal[i, 4], SurfaceStair.ZReal[i, 4])
                    });
                    continue;
                }

                // Any other polygon is fanned from point 1 into n-2 triangles; e.g. five points
                // give (1,2,3), (1,3,4) and (1,4,5). Vec3 is a struct, so each triangle holds its
                // own copy of v0.
                Vec3 v0 = V(SurfaceStair.XReal[i, 1], SurfaceStair.YReal[i, 1], SurfaceStair.ZReal[i, 1]);
                for (int k = 2; k < n; k++)
                {
                    faces.Add(new List<Vec3>
                    {
                        v0,
                        V(SurfaceStair.XReal[i, k],   SurfaceStair.YReal[i, k],   SurfaceStair.ZReal[i, k]),
                        V(SurfaceStair.XReal[i, k+1], SurfaceStair.YReal[i, k+1], SurfaceStair.ZReal[i, k+1])
                    });
                }
            }

            AppendProceduralStepFaces(visStair, faces);
            return faces;
        }

        /// <summary>
        /// Adds a riser quad and a tread quad for every step on each run between consecutive stair
        /// points whose heights differ; a run whose height change is within 1e-9 gets none. Every
        /// sloped run gets the full StepsNumber steps, and nothing is added for fewer than one step
        /// or fewer than two points.
        /// </summary>
        private static void AppendProceduralStepFaces(StairElements stair, List<List<Vec3>> faces)
        {
            int steps = stair.StepsNumber;
            if (steps < 1) return;
            double sH = stair.StepHeight;
            double sW = stair.StepWidth;
            int n = stair.PointNumbers;
            if (n < 2) return;

            for (int ri = 1; ri < n; ri++)
            {
                double z1 = stair.PointZR[ri];
                double z2 = stair.PointZR[ri + 1];
                if (Math.Abs(z1 - z2) <= 1e-9) continue;

                double hx1 = stair.PointXR[ri], hx2 = stair.PointXR[ri + 1];
                double hy1 = stair.PointYR[ri], hy2 = stair.PointYR[ri + 1];
                // Only the plan direction of the run matters; the cosine and sine of its angle
                // form a unit vector, which is then scaled to the step width.
                double runAngle = Math.Atan2(hy2 - hy1, hx2 - hx1);

                double deltaX = sW * Math.Cos(runAngle);
                double deltaY = sW * Math.Sin(runAngle);
                // For a descending run the plan offset is negated, alongside the swap of side
                // points described below.
                bool desc = z2 < z1;
                if (desc) { deltaX = -deltaX; deltaY = -deltaY; }
                int cl = desc ? 3 : 1, cr = desc ? 2 : 4;

                for (int j = 0; j < steps; j++)
                {
                    // Sub-points 1 and 4 of each run (3 and 2 when the run descends, stepping back
                    // from its low end) are the two side edges that every step is stepped from.
                    double px = stair.PointX3dsubR[ri, cl] + deltaX * j;
                    double py = stair.PointY3dsubR[ri, cl] + deltaY * j;
                    double pz = stair.PointZ3dsubR[ri, cl] + sH * j;

                    // The riser for step j starts at the left side point moved j step widths along
                    // and j step heights up, rises sH, crosses to the right side and drops back.
                    // E.g. with sW 0.3, sH 0.17 along +X, step 2 starts 0.6 along and 0.34 up and
                    // tops out at 0.51.
                    double tx0 = px, ty0 = py, tz0 = pz + sH;
                    double tx3 = stair.PointX3dsubR[ri, cr] + deltaX * j;
                    double ty3 = stair.PointY3dsubR[ri, cr] + deltaY * j;
                    // The right edge takes the left side's height, so both ends of a step are
                    // level even if the two side points differ in Z.
                    double tz3Top = pz + sH;

                    faces.Add(Quad(px, py, pz, tx0, ty0, tz0, tx3, ty3, tz3Top, tx3, ty3, pz));

                    // The tread starts at the riser top and runs one step width forward at that
                    // height; pz now holds the top, so the fourth corner tz3s also sits at tread
                    // level.
                    px = tx0; py = ty0; pz = tz0;
                    tx0 = px + deltaX; ty0 = py + deltaY; tz0 = pz;
                    double tx3b = tx3 + deltaX, ty3b = ty3 + deltaY, tz3b = tz3Top;
                    double tx3s = tx3, ty3s = ty3, tz3s = pz;

                    faces.Add(Quad(px, py, pz, tx0, ty0, tz0, tx3b, ty3b, tz3b, tx3s, ty3s, tz3s));
                }
            }
        }

        /// <summary>
        /// Keeps the four corners in argument order, so each caller sets the face winding by the
        /// order it passes them.
        /// </summary>
        private static List<Vec3> Quad(
            double x1, double y1, double z1,
            double x2, double y2, double z2,
            double x3, double y3, double z3,
            double x4, double y4, double z4)
        {
            return new List<Vec3>
            {
                V(x1, y1, z1),
                V(x2, y2, z2),
                V(x3, y3, z3),
                V(x4, y4, z4)
            };
        }

        private static Vec3 V(double x, double y, double z)
        {
            return new Vec3 { X = x, Y = y, Z = z };
        }
    }
}
