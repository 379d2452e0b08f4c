/*
 * Runs fixed self-tests on the collapse add-in's geometry helpers, surface builder, collapse
 * engine, renderer, bearing search and debris resting. Run builds small known inputs (a 6 by 6
 * square, a 6 by 3 wall, a demo frame) and passes them through SurfaceBuilder,
 * CollapseEngine.Build and RubbleRenderer. It then calls CheckBearing and CheckRest, which append
 * to the same error list. A failing check only adds its name. The returned text starts PASS when
 * the list is empty, otherwise FAIL with the names, and always ends with figures measured from the
 * demo simulation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DRADEREX.AddIns.CollapseSim
{
    // Built-in checks that run without the host: geometry helpers, surface
    // building, grid cover, opening cut-out, collapse build, chunk sanity,
    // rubble drawing, bottom-up bearing, and debris resting.
    public static class CollapseSelfCheck
    {
        // PASS or "FAIL name, name", followed by the measured figures.
        public static string Run()
        {
            // Each failed check adds its name here; the order of names follows the order the
            // checks run.
            var errors = new List<string>();

            // Square is 6 by 6, so the area must be 36 within Nearly's 0.02 tolerance.
            Check("area", Nearly(Polygons.Area(Square()), 36), errors);

            string name = "quat-z";
            // A quarter turn about Z must carry the X unit vector onto Y: its Y near 1 and its X
            // near 0.
            if (!(Nearly(Quat.FromAxisAngle(Vec3.UnitZ, Math.PI / 2).Rotate(
                Vec3.UnitX).Y, 1) &&
                Nearly(Quat.FromAxisAngle(Vec3.UnitZ, Math.PI / 2).Rotate(
                Vec3.UnitX).X, 0)))
                errors.Add(name);
            // A rotation built from the standard axes must leave the point (0.2, 0.4, 0.6)
            // unchanged.
            Vec3 axes = Quat.FromAxes(Vec3.UnitX, Vec3.UnitY, Vec3.UnitZ)
                .Rotate(new Vec3(0.2, 0.4, 0.6));
            Check("axes", Nearly(axes.X, 0.2) && Nearly(axes.Y, 0.4) &&
                Nearly(axes.Z, 0.6), errors);

            var solids = new List<BoxSolid>();
            SurfaceBuilder.Add(solids, MemberKind.Slab, Square(), 0.2, 2, null, false);
            // Each box's footprint is full width times full depth (Half.X*2 by Half.Y*2); their
            // sum must land within 2 of the square's 36 units.
            double cover = 0;
            for (int i = 0; i < solids.Count; i++)
                cover += solids[i].Half.X * 2 * solids[i].Half.Y * 2;
            Check("grid-cover", cover > 34 && cover < 38, errors);

            // The same wall is built with and without this rectangle; the cut build must yield
            // fewer boxes, and full.Count > 0 rules out both being empty.
            var holes = new List<UvRect>();
            holes.Add(new UvRect { U0 = 2.2, V0 = 0.8, U1 = 3.8, V1 = 2.6 });
            List<Vec3> wall = WallPts();
            var cut = new List<BoxSolid>();
            var full = new List<BoxSolid>();
            SurfaceBuilder.Add(full, MemberKind.Wall, wall, 0.2, 1, null, true);
            SurfaceBuilder.Add(cut, MemberKind.Wall, wall, 0.2, 1, holes, true);
            Check("opening", cut.Count < full.Count && full.Count > 0, errors);

            // The expected solid volume 16.32 is the sum of the demo's Volume fields: 4×0.48 +
            // 4×0.9 + 7.2 + 3.6.
            Simulation sim = CollapseEngine.Build(Demo(), 3);
            Check("solid", Nearly(sim.SolidVolume, 16.32), errors);
            Check("chunks", sim.Chunks.Length > 8, errors);
            // The pile must hold between 0.3 and 8 times the solid volume, and its height must be
            // between 0.08 and 4.5.
            Check("pile", sim.PileVolume > sim.SolidVolume * 0.3 &&
                sim.PileVolume < sim.SolidVolume * 8, errors);
            Check("height", sim.PileHeight > 0.08 && sim.PileHeight < 4.5, errors);

            // One corner buffer is reused for every chunk so no array is allocated per chunk.
            var corners = new Vec3[8];
            for (int i = 0; i < sim.Chunks.Length; i++)
            {
                Chunk c = sim.Chunks[i];
                // A non-finite position stops the whole scan. The inner break only leaves the
                // corner loop, so below-ground can be added once per offending chunk.
                if (!c.EndPos.Finite() || !c.StartPos.Finite())
                {
                    errors.Add("finite");
                    break;
                }
                CollapseEngine.WriteCorners(c.EndPos, c.EndRot, c.Half, corners);
                for (int k = 0; k < 8; k++)
                    if (corners[k].Z < sim.BaseZ - 0.05)
                    {
                        errors.Add("below-ground");
                        break;
                    }
            }

            // The camera is framed on the simulation once, then both renders at 360 by 260
            // (arguments 0 and 1) must each cover more than 200 chunk pixels.
            var renderer = new RubbleRenderer();
            renderer.Camera.Frame(sim);
            renderer.Render(sim, 0, 360, 260, false);
            int pixA = renderer.ChunkPixels;
            renderer.Render(sim, 1, 360, 260, false);
            int pixB = renderer.ChunkPixels;
            Check("pixels", pixA > 200 && pixB > 200, errors);

            CheckBearing(errors);
            CheckRest(errors);

            // These figures are reported only. far starts at 0, so farKind stays -1 if no chunk
            // ends away from the origin.
            double far = 0, top = double.MinValue;
            int farKind = -1;
            for (int i = 0; i < sim.Chunks.Length; i++)
            {
                Chunk c = sim.Chunks[i];
                double d = c.EndPos.Length;
                if (d > far)
                {
                    far = d;
                    farKind = (int)c.Kind;
                }
                CollapseEngine.WriteCorners(c.EndPos, c.EndRot, c.Half, corners);
                for (int k = 0; k < 8; k++)
                    if (corners[k].Z > top)
                        top = corners[k].Z;
            }
            CultureInfo inv = CultureInfo.InvariantCulture;
            string s = " far=" + far.ToString("0.#", inv) + " kind=" + farKind +
                " top=" + top.ToString("0.#", inv) +
                " solid=" + sim.SolidVolume.ToString("0.###", inv) +
                " pile=" + sim.PileVolume.ToString("0.###", inv) +
                " height=" + sim.PileHeight.ToString("0.###", inv) +
                " chunks=" + sim.Chunks.Length +
                " px0=" + pixA + " px1=" + pixB +
                " cover=" + cover.ToString("0.##", inv);
            return errors.Count == 0 ? "PASS" + s :
                "FAIL " + string.Join(", ", errors.ToArray()) + s;
        }

        /// <summary>
        /// A column spanning 3.1 to 6.1 stands at (1,1) over a slab (id -1, z 3) and a ground slab
        /// (id -2, z 0). With an empty set Find must return -1. With -1 in the set it must return
        /// -2, and with both it must return 0.
        /// </summary>
        static void CheckBearing(List<string> errors)
        {
            BearingBody ground = SlabBody(-2, 0);
            BearingBody slab = SlabBody(-1, 3);

            // a column standing on a slab
            var column = new BearingBody
            {
                Id = 7, BotZ = 3.1, TopZ = 6.1, MidZ = 4.6, Flat = false,
                P0 = new Vec3(1, 1, 3.1), P1 = new Vec3(1, 1, 6.1),
                Samples = new List<Vec3>
                {
                    new Vec3(1, 1, 3.1), new Vec3(1, 1, 6.1), new Vec3(1, 1, 4.6)
                }
            };
            var bodies = new List<BearingBody> { ground, slab, column };

            Check("bear-slab", Bearing.Find(bodies, column,
                new HashSet<int>()) == -1, errors);
            Check("bear-next", Bearing.Find(bodies, column,
                new HashSet<int> { -1 }) == -2, errors);
            Check("bear-ground", Bearing.Find(bodies, column,
                new HashSet<int> { -1, -2 }) == 0, errors);
        }

        /// <summary>
        /// Builds a flat 4 by 4 square body at height z, 0.2 thick, with its corners as samples and
        /// P0, P1 at opposite corners.
        /// </summary>
        static BearingBody SlabBody(int id, double z)
        {
            var poly = new List<Vec3>
            {
                new Vec3(0, 0, z), new Vec3(4, 0, z),
                new Vec3(4, 4, z), new Vec3(0, 4, z)
            };
            return new BearingBody
            {
                Id = id, BotZ = z - 0.1, TopZ = z + 0.1, MidZ = z,
                Flat = true, Poly = poly,
                Samples = new List<Vec3>(poly), P0 = poly[0], P1 = poly[2]
            };
        }

        /// <summary>
        /// The slab chunk is 4 by 4 by 0.2 with its top at 0.2. The column is 3 tall, bottom at
        /// 0.3. With roles {2, 0}, the column's lowest corner must end at least 0.18, near the slab
        /// top. With roles {0, 0}, the slab must stay at or above 0 and the column at least 0.15.
        /// </summary>
        static void CheckRest(List<string> errors)
        {
            var slab = new Chunk
            {
                Kind = MemberKind.Slab, SourceId = -1,
                Half = new Vec3(2, 2, 0.1),
                StartPos = new Vec3(0, 0, 0.1), StartRot = Quat.Identity,
                EndRot = Quat.Identity
            };
            var column = new Chunk
            {
                Kind = MemberKind.Column, SourceId = 1,
                Half = new Vec3(0.2, 0.2, 1.5),
                StartPos = new Vec3(0, 0, 1.8), StartRot = Quat.Identity,
                EndRot = Quat.Identity
            };
            var sim = new Simulation { Chunks = new[] { slab, column }, BaseZ = 0 };

            var view = new DamageView { Role = new byte[] { 2, 0 } };
            DebrisRest.Place(sim, view);
            Check("rest-on", MinCornerZ(view.RestPos[1], view.RestRot[1],
                column.Half) >= 0.18, errors);
            view = new DamageView { Role = new byte[] { 0, 0 } };
            DebrisRest.Place(sim, view);
            double baseHeight = MinCornerZ(view.RestPos[0], view.RestRot[0],
                slab.Half);
            double colZ = MinCornerZ(view.RestPos[1], view.RestRot[1],
                column.Half);
            Check("rest-stack", baseHeight >= 0 && colZ >= 0.15, errors);
        }

        /// <summary>
        /// Returns the lowest Z among the box's eight rotated corners.
        /// </summary>
        static double MinCornerZ(Vec3 pos, Quat rot, Vec3 half)
        {
            var c = new Vec3[8];
            CollapseEngine.WriteCorners(pos, rot, half, c);
            double m = c[0].Z;
            for (int i = 1; i < 8; i++)
                if (c[i].Z < m)
                    m = c[i].Z;
            return m;
        }

        static void Check(string name, bool ok, List<string> errors)
        {
            if (!ok)
                errors.Add(name);
        }

        static bool Nearly(double a, double b)
        {
            return Math.Abs(a - b) < 0.02;
        }

        static List<Vec3> Square()
        {
            return new List<Vec3>
            {
                new Vec3(0, 0, 3), new Vec3(6, 0, 3), new Vec3(6, 6, 3), new Vec3(0, 6, 3)
            };
        }

        /// <summary>
        /// Vertical rectangle in the plane x = 3, 6 long along Y and 3 high.
        /// </summary>
        static List<Vec3> WallPts()
        {
            return new List<Vec3>
            {
                new Vec3(3, -3, 0), new Vec3(3, 3, 0),
                new Vec3(3, 3, 3), new Vec3(3, -3, 3)
            };
        }

        // Four columns, four beams, a slab and a wall.
        static List<MemberSolid> Demo()
        {
            // Each column box has Ax along Z, so Half.X 1.5 is half its height. It is 3 tall and
            // 0.4 square, spanning z 0 to 3, which gives Volume 0.48. The slab's 6×6×0.2 gives 7.2
            // and the wall's 6×3×0.2 gives 3.6.
            var members = new List<MemberSolid>();
            double[,] pos = { { -3, -3 }, { 3, -3 }, { 3, 3 }, { -3, 3 } };
            for (int i = 0; i < 4; i++)
            {
                var col = new MemberSolid { Kind = MemberKind.Column, Volume = 0.48 };
                col.Boxes.Add(new BoxSolid
                {
                    Kind = MemberKind.Column, Center = new Vec3(pos[i, 0], pos[i, 1], 1.5),
                    Ax = Vec3.UnitZ, Ay = Vec3.UnitX, Az = Vec3.UnitY,
                    Half = new Vec3(1.5, 0.2, 0.2), SplitAlongLongest = true
                });
                members.Add(col);
            }
            AddBeam(members, new Vec3(0, 3, 3), Vec3.UnitX);
            AddBeam(members, new Vec3(0, -3, 3), Vec3.UnitX);
            AddBeam(members, new Vec3(3, 0, 3), Vec3.UnitY);
            AddBeam(members, new Vec3(-3, 0, 3), Vec3.UnitY);

            var slab = new MemberSolid { Kind = MemberKind.Slab, Volume = 7.2 };
            SurfaceBuilder.Add(slab.Boxes, MemberKind.Slab, Square(), 0.2, 1.75, null, false);
            members.Add(slab);

            var wall = new MemberSolid { Kind = MemberKind.Wall, Volume = 3.6 };
            SurfaceBuilder.Add(wall.Boxes, MemberKind.Wall, WallPts(), 0.2, 1.75, null, true);
            members.Add(wall);
            return members;
        }

        static void AddBeam(List<MemberSolid> members, Vec3 center, Vec3 axis)
        {
            // Ay is the horizontal axis across the beam: Y for beams running along X, otherwise X.
            // Each beam is 6 long, 0.3 wide and 0.5 deep, so its volume is 0.9.
            Vec3 ay = Math.Abs(axis.X) > 0.5 ? Vec3.UnitY : Vec3.UnitX;
            var beam = new MemberSolid { Kind = MemberKind.Beam, Volume = 0.9 };
            beam.Boxes.Add(new BoxSolid
            {
                Kind = MemberKind.Beam, Center = center, Ax = axis, Ay = ay,
                Az = Vec3.UnitZ, Half = new Vec3(3, 0.15, 0.25),
                SplitAlongLongest = true
            });
            members.Add(beam);
        }
    }
}
