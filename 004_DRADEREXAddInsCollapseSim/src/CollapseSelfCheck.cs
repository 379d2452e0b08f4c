/*
 * Runs a fixed series of geometry, tiling and collapse-simulation checks and returns a single
 * report line, "PASS" or "FAIL" plus the names of the failed checks, followed by measured metrics.
 * Each check adds its name to one shared error list when its condition is false. The early checks
 * test polygon area, quaternion rotations and surface tiling in isolation. The later ones build a
 * demo frame of four columns, four beams, a slab and a wall, simulate it, inspect every chunk's
 * final pose and render two frames.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DRADEREX.AddIns.CollapseSim
{
    public static class CollapseSelfCheck
    {
        public static string Run()
        {
            var errors = new List<string>();

            // The square is 6 by 6, so its area should be 36.
            Check("area", Nearly(Polygons.Area(Square()), 36), errors);

            const string quatZ = "quat-z";
            // A quarter turn about Z should send UnitX to UnitY, giving Y near 1 and X near 0.
            Quat r = Quat.FromAxisAngle(Vec3.UnitZ, Math.PI / 2);
            if (Nearly(r.Rotate(Vec3.UnitX).Y, 1))
            {
                r = Quat.FromAxisAngle(Vec3.UnitZ, Math.PI / 2);
                Check(quatZ, Nearly(r.Rotate(Vec3.UnitX).X, 0), errors);
            }
            else
            {
                Check(quatZ, false, errors);
            }

            // Axes equal to the world axes should act as the identity, so the test vector must
            // come back unchanged.
            r = Quat.FromAxes(Vec3.UnitX, Vec3.UnitY, Vec3.UnitZ);
            Vec3 test = r.Rotate(new Vec3(0.2, 0.4, 0.6));
            Check("axes", Nearly(test.X, 0.2) && Nearly(test.Y, 0.4) && Nearly(test.Z, 0.6), errors);

            var slab = new List<BoxSolid>();
            SurfaceBuilder.Add(slab, MemberKind.Slab, Square(), 0.2, 2.0, null, false);
            double area = 0;
            // Half extents are doubled to get each box's full footprint; the summed footprints
            // must lie between 34 and 38 to count as covering the 36 m² square.
            for (int i = 0; i < slab.Count; i++) area += slab[i].Half.X * 2 * slab[i].Half.Y * 2;
            Check("grid-cover", area > 34 && area < 38, errors);

            // The opening is given in the wall's UV coordinates; the wall with the hole must yield
            // fewer boxes than the same wall built without it.
            var holes = new List<UvRect>
            {
                new UvRect { U0 = 2.2, V0 = 0.8, U1 = 3.8, V1 = 2.6 },
            };
            List<Vec3> w = WallPts();
            var hole = new List<BoxSolid>();
            var whole = new List<BoxSolid>();
            SurfaceBuilder.Add(whole, MemberKind.Wall, w, 0.2, 1.0, null, true);
            SurfaceBuilder.Add(hole, MemberKind.Wall, w, 0.2, 1.0, holes, true);
            Check("opening", hole.Count < whole.Count && whole.Count > 0, errors);

            Simulation sim = CollapseEngine.Build(Demo(), 3);
            // 16.32 is the sum of the Volume values declared in Demo: 4×0.48 + 4×0.9 + 7.2 + 3.6.
            Check("solid", Nearly(sim.SolidVolume, 16.32), errors);
            Check("chunks", sim.Chunks.Length > 8, errors);
            Check("pile", sim.PileVolume > sim.SolidVolume * 0.3 && sim.PileVolume < sim.SolidVolume * 8, errors);
            Check("height", sim.PileHeight > 0.08 && sim.PileHeight < 4.5, errors);

            // One 8-corner buffer is shared: WriteCorners overwrites it for each chunk in both
            // loops below.
            var corners = new Vec3[8];
            for (int i = 0; i < sim.Chunks.Length; i++)
            {
                Chunk c = sim.Chunks[i];
                // A non-finite position ends the scan with a single "finite" error.
                if (!c.EndPos.Finite() || !c.StartPos.Finite())
                {
                    errors.Add("finite");
                    break;
                }
                CollapseEngine.WriteCorners(c.EndPos, c.EndRot, c.Half, corners);
                for (int k = 0; k < 8; k++)
                {
                    // Corners may sit up to 0.05 below BaseZ. The break only leaves the corner
                    // loop, so "below-ground" can be added once for each offending chunk.
                    if (corners[k].Z < sim.BaseZ - 0.05)
                    {
                        errors.Add("below-ground");
                        break;
                    }
                }
            }

            var r0 = new RubbleRenderer();
            // The camera is framed once from the simulation, then frames 0 and 1 are rendered at
            // 360×260. ChunkPixels is read after each render.
            r0.Camera.Frame(sim);
            r0.Render(sim, 0, 360, 260, false);
            int px0 = r0.ChunkPixels;
            r0.Render(sim, 1, 360, 260, false);
            int px1 = r0.ChunkPixels;
            Check("pixels", px0 > 200 && px1 > 200, errors);

            double far = 0;
            // farKind stays -1 when no chunk ends farther than 0 from the origin.
            int farKind = -1;
            double top = double.MinValue;
            for (int i = 0; i < sim.Chunks.Length; i++)
            {
                Chunk c = sim.Chunks[i];
                double d = c.EndPos.Length;
                if (d > far) { far = d; farKind = (int)c.Kind; }
                CollapseEngine.WriteCorners(c.EndPos, c.EndRot, c.Half, corners);
                for (int k = 0; k < 8; k++)
                    if (corners[k].Z > top) top = corners[k].Z;
            }

            // The invariant culture keeps the decimal separator a dot on every locale.
            string metrics = " far=" + far.ToString("0.#", CultureInfo.InvariantCulture) +
                             " kind=" + farKind +
                             " top=" + top.ToString("0.#", CultureInfo.InvariantCulture) +
                             " solid=" + sim.SolidVolume.ToString("0.###", CultureInfo.InvariantCulture) +
                             " pile=" + sim.PileVolume.ToString("0.###", CultureInfo.InvariantCulture) +
                             " height=" + sim.PileHeight.ToString("0.###", CultureInfo.InvariantCulture) +
                             " chunks=" + sim.Chunks.Length +
                             " px0=" + px0 + " px1=" + px1 +
                             " cover=" + area.ToString("0.##", CultureInfo.InvariantCulture);
            if (errors.Count == 0) return "PASS" + metrics;
            return "FAIL " + string.Join(", ", errors.ToArray()) + metrics;
        }

        private static void Check(string name, bool ok, List<string> errors)
        {
            if (!ok) errors.Add(name);
        }

        private static bool Nearly(double a, double b) { return Math.Abs(a - b) < 0.02; }

        private static List<Vec3> Square()
        {
            return new List<Vec3>
            {
                new Vec3(0, 0, 3), new Vec3(6, 0, 3),
                new Vec3(6, 6, 3), new Vec3(0, 6, 3),
            };
        }

        private static List<Vec3> WallPts()
        {
            return new List<Vec3>
            {
                new Vec3(3, -3, 0), new Vec3(3, 3, 0),
                new Vec3(3, 3, 3), new Vec3(3, -3, 3),
            };
        }

        private static List<MemberSolid> Demo()
        {
            var members = new List<MemberSolid>();
            // Columns stand at the four corners (±3, ±3). Ax is UnitZ with Half.X 1.5, so each
            // column spans Z from 0 to 3.
            double[,] pos = { { -3, -3 }, { 3, -3 }, { 3, 3 }, { -3, 3 } };
            for (int i = 0; i < 4; i++)
            {
                var col = new MemberSolid { Kind = MemberKind.Column, Volume = 0.48 };
                col.Boxes.Add(new BoxSolid
                {
                    Kind = MemberKind.Column,
                    Center = new Vec3(pos[i, 0], pos[i, 1], 1.5),
                    Ax = Vec3.UnitZ, Ay = Vec3.UnitX, Az = Vec3.UnitY,
                    Half = new Vec3(1.5, 0.2, 0.2), SplitAlongLongest = true,
                });
                members.Add(col);
            }
            // The beams run along the four edges of the frame at height 3, under the slab.
            AddBeam(members, new Vec3(0, 3, 3), Vec3.UnitX);
            AddBeam(members, new Vec3(0, -3, 3), Vec3.UnitX);
            AddBeam(members, new Vec3(3, 0, 3), Vec3.UnitY);
            AddBeam(members, new Vec3(-3, 0, 3), Vec3.UnitY);
            var slab = new MemberSolid { Kind = MemberKind.Slab, Volume = 36 * 0.2 };
            SurfaceBuilder.Add(slab.Boxes, MemberKind.Slab, Square(), 0.2, 1.75, null, false);
            members.Add(slab);
            var wall = new MemberSolid { Kind = MemberKind.Wall, Volume = 6 * 0.2 * 3 };
            SurfaceBuilder.Add(wall.Boxes, MemberKind.Wall, WallPts(), 0.2, 1.75, null, true);
            members.Add(wall);
            return members;
        }

        private static void AddBeam(List<MemberSolid> members, Vec3 center, Vec3 axis)
        {
            // Picks a horizontal axis at right angles to the beam: X-aligned beams get UnitY, all
            // others get UnitX.
            Vec3 side = Math.Abs(axis.X) > 0.5 ? Vec3.UnitY : Vec3.UnitX;
            // 6×0.3×0.5 = 0.9, the doubled Half extents multiplied together.
            var beam = new MemberSolid { Kind = MemberKind.Beam, Volume = 6 * 0.3 * 0.5 };
            beam.Boxes.Add(new BoxSolid
            {
                Kind = MemberKind.Beam,
                Center = center,
                Ax = axis, Ay = side, Az = Vec3.UnitZ,
                Half = new Vec3(3, 0.15, 0.25), SplitAlongLongest = true,
            });
            members.Add(beam);
        }
    }
}
