/*
 * Exercises the collapse kernel end to end and reports one PASS or FAIL line. The checks cover
 * polygon area, quaternion rotation, surface gridding with and without openings, a full simulation
 * built from a synthetic frame, rendering, bearing search, sphere hit tests, the fall impact
 * factor and debris rest placement. Every check writes into one shared error list, and none of
 * them stops the run. Run then turns that list into the verdict and appends the measured figures.
 * The private helpers build the fixtures: the square footprint, the wall outline, the flat slab
 * bodies and the demo members.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DRADEREX.AddIns.CollapseSim
{
    /// <summary>Self-test of the collapse kernel. Returns a single line that
    /// starts with PASS or FAIL and lists the measured figures.</summary>
    public static class CollapseSelfCheck
    {
        /// <summary>
        /// Runs every check in a fixed order, with no early exit, so a FAIL line names all the
        /// checks that failed rather than just the first one. The figures use InvariantCulture so
        /// the decimal separator does not depend on the machine's locale.
        /// </summary>
        public static string Run()
        {
            // Holds the names of the failed checks; a name can repeat, for example once for each
            // chunk that ends below ground.
            List<string> errors = new List<string>();

            // Footprint and solids.
            Check("area", Nearly(Polygons.Area(Square()), 36.0), errors);

            // Quaternion convention, then rotation from axes.
            string convention = "quat-z";
            // A +90° turn about Z should carry the X axis onto Y under the convention expected
            // here. If that first test fails, rotated stays false and the failure is reported as
            // quat-z.
            Quat q = Quat.FromAxisAngle(Vec3.UnitZ, Math.PI / 2);
            bool rotated = false;
            if (Nearly(q.Rotate(Vec3.UnitX).Y, 1.0))
            {
                q = Quat.FromAxisAngle(Vec3.UnitZ, Math.PI / 2);
                rotated = Nearly(q.Rotate(Vec3.UnitX).X, 0.0);
            }
            Check(convention, rotated, errors);

            // Axes equal to the world axes should give the identity rotation, so the point (0.2,
            // 0.4, 0.6) must come back unchanged.
            q = Quat.FromAxes(Vec3.UnitX, Vec3.UnitY, Vec3.UnitZ);
            Vec3 p = q.Rotate(new Vec3(0.2, 0.4, 0.6));
            Check("axes", Nearly(p.X, 0.2) && Nearly(p.Y, 0.4) && Nearly(p.Z, 0.6), errors);

            // Slab cover stays close to the footprint area.
            List<BoxSolid> grid = new List<BoxSolid>();
            SurfaceBuilder.Add(grid, MemberKind.Slab, Square(), 0.2, 2.0, null, false);
            double covered = 0;
            // Adds up each box's full plan size, 2·Half.X by 2·Half.Y. The result must land within
            // ±2 of the 36 m² footprint.
            for (int i = 0; i < grid.Count; i++) covered += grid[i].Half.X * 2 * grid[i].Half.Y * 2;
            Check("grid-cover", covered > 34.0 && covered < 38.0, errors);

            // Openings: cells under a hole are left out.
            List<UvRect> openings = new List<UvRect>();
            // The opening is 1.6 by 1.8 in the wall's U/V coordinates.
            openings.Add(new UvRect { U0 = 2.2, V0 = 0.8, U1 = 3.8, V1 = 2.6 });
            List<Vec3> wall = WallPts();
            List<BoxSolid> filled = new List<BoxSolid>();
            List<BoxSolid> whole = new List<BoxSolid>();
            // Grids the same wall twice, once without and once with the opening. Cells lost under
            // the hole must make the second grid smaller.
            SurfaceBuilder.Add(whole, MemberKind.Wall, wall, 0.2, 1.0, null, true);
            SurfaceBuilder.Add(filled, MemberKind.Wall, wall, 0.2, 1.0, openings, true);
            Check("opening", filled.Count < whole.Count && whole.Count > 0, errors);

            // Whole simulation.
            Simulation sim = CollapseEngine.Build(Demo(), 3);
            // The expected total equals the sum of Demo's declared volumes: 4 × 0.48 + 4 × 0.9 +
            // 7.2 + 3.6 = 16.32.
            Check("solid", Nearly(sim.SolidVolume, 16.32), errors);
            Check("chunks", sim.Chunks.Length > 8, errors);
            // For a solid volume of 16.32 this allows a pile between about 4.9 and 130.6.
            Check("pile", sim.PileVolume > sim.SolidVolume * 0.30 && sim.PileVolume < sim.SolidVolume * 8.0, errors);
            Check("height", sim.PileHeight > 0.08 && sim.PileHeight < 4.5, errors);

            // This buffer is reused for every chunk; WriteCorners overwrites all eight entries
            // each time.
            Vec3[] corners = new Vec3[8];
            for (int i = 0; i < sim.Chunks.Length; i++)
            {
                Chunk c = sim.Chunks[i];
                // Stops at the first chunk whose start or end position is not finite, so "finite"
                // is added at most once.
                if (!c.EndPos.Finite() || !c.StartPos.Finite()) { errors.Add("finite"); break; }
                CollapseEngine.WriteCorners(c.EndPos, c.EndRot, c.Half, corners);
                // Allows 0.05 below BaseZ. The break leaves only the corner loop, so each sinking
                // chunk adds its own "below-ground".
                for (int k = 0; k < 8; k++) if (corners[k].Z < sim.BaseZ - 0.05) { errors.Add("below-ground"); break; }
            }

            // Renderer: static state and a collapsed state both draw.
            RubbleRenderer renderer = new RubbleRenderer();
            // Frames the camera on the simulation before either render, so both frames use the
            // same view.
            renderer.Camera.Frame(sim);
            renderer.Render(sim, 0.0, 360, 260, false);
            // ChunkPixels is read right after each render because the next render replaces it.
            int maskedStart = renderer.ChunkPixels;
            renderer.Render(sim, 1.0, 360, 260, false);
            int maskedEnd = renderer.ChunkPixels;
            Check("pixels", maskedStart > 200 && maskedEnd > 200, errors);

            CheckBearing(errors);
            CheckRest(errors);

            // The values from here to the end of the loop are for the report only. far is the
            // largest distance of a chunk's end position from the origin, farKind is that chunk's
            // kind (-1 if none is beyond 0), and topZ is the highest end-state corner.
            double far = 0;
            int farKind = -1;
            double topZ = double.MinValue;
            for (int i = 0; i < sim.Chunks.Length; i++)
            {
                Chunk c = sim.Chunks[i];
                double d = c.EndPos.Length;
                if (d > far) { far = d; farKind = (int)c.Kind; }
                CollapseEngine.WriteCorners(c.EndPos, c.EndRot, c.Half, corners);
                for (int k = 0; k < 8; k++) if (corners[k].Z > topZ) topZ = corners[k].Z;
            }

            string detail = " far=" + far.ToString("0.#", CultureInfo.InvariantCulture)
                + " kind=" + farKind.ToString()
                + " top=" + topZ.ToString("0.#", CultureInfo.InvariantCulture)
                + " solid=" + sim.SolidVolume.ToString("0.###", CultureInfo.InvariantCulture)
                + " pile=" + sim.PileVolume.ToString("0.###", CultureInfo.InvariantCulture)
                + " height=" + sim.PileHeight.ToString("0.###", CultureInfo.InvariantCulture)
                + " chunks=" + sim.Chunks.Length
                + " px0=" + maskedStart + " px1=" + maskedEnd
                + " cover=" + covered.ToString("0.##", CultureInfo.InvariantCulture);

            // PASS requires an empty error list.
            if (errors.Count == 0) return "PASS" + detail;
            return "FAIL " + string.Join(", ", errors.ToArray()) + detail;
        }

        /// <summary>
        /// Stacks a vertical body from z 3.1 to 6.1 above two 4 × 4 slabs, one at z 0 (id -2) and
        /// one at z 3 (id -1) whose top is at 3.1. With an empty set the expected answer is -1.
        /// With -1 in the set it is -2, and with both it is 0, the ground.
        /// </summary>
        private static void CheckBearing(List<string> errors)
        {
            BearingBody slabLow = SlabBody(-2, 0.0);
            BearingBody slabHigh = SlabBody(-1, 3.0);
            BearingBody beam = new BearingBody();
            beam.Id = 7;
            beam.BotZ = 3.1; beam.TopZ = 6.1; beam.MidZ = 4.6;
            beam.P0 = new Vec3(1, 1, 3.1);
            beam.P1 = new Vec3(1, 1, 6.1);
            beam.Samples = new List<Vec3>();
            beam.Samples.Add(new Vec3(1, 1, 3.1));
            beam.Samples.Add(new Vec3(1, 1, 6.1));
            beam.Samples.Add(new Vec3(1, 1, 4.6));
            List<BearingBody> bodies = new List<BearingBody>();
            bodies.Add(slabLow);
            bodies.Add(slabHigh);
            bodies.Add(beam);

            Check("bear-slab", Bearing.Find(bodies, beam, new HashSet<int>()) == -1, errors);
            Check("bear-next", Bearing.Find(bodies, beam, new HashSet<int> { -1 }) == -2, errors);
            Check("bear-ground", Bearing.Find(bodies, beam, new HashSet<int> { -1, -2 }) == 0, errors);

            Chunk high = new Chunk();
            high.StartPos = new Vec3(0, 0, 12.0);
            high.StartRot = Quat.Identity;
            high.Half = new Vec3(0.2, 0.2, 1.5);
            Chunk low = new Chunk();
            low.StartPos = new Vec3(0, 0, 1.0);
            low.StartRot = Quat.Identity;
            low.Half = new Vec3(0.2, 0.2, 1.5);
            Vec3 hole = new Vec3(0, 0, 12.0);
            // The high chunk's centre coincides with the sphere centre, so it must hit. The low
            // chunk's top is at 1 + 1.5 = 2.5, which is 9.5 below the centre and far outside the
            // radius of 3.
            Check("hit-roof", DebrisRest.HitsSphere(high, hole, 3.0), errors);
            Check("hit-base", !DebrisRest.HitsSphere(low, hole, 3.0), errors);
            Check("under-base", !DebrisRest.UnderHole(low, hole, 3.0), errors);

            // The expected values fit 1 + √(1 + 2a/b). With a = 0 this gives 2, and with a/b = 2
            // it gives 1 + √5 ≈ 3.236.
            Check("impact-sudden", Nearly(FallEnergy.Factor(0.0, 0.01), 2.0), errors);
            Check("impact-drop", Nearly(FallEnergy.Factor(0.02, 0.01), 1.0 + Math.Sqrt(5.0)), errors);
        }

        /// <summary>
        /// Builds a flat 4 × 4 body centred at height z and 0.2 thick. Samples gets its own list of
        /// the outline corners, and P0/P1 are opposite corners.
        /// </summary>
        private static BearingBody SlabBody(int id, double z)
        {
            BearingBody b = new BearingBody();
            b.Id = id;
            b.BotZ = z - 0.1; b.TopZ = z + 0.1; b.MidZ = z;
            b.Flat = true;
            List<Vec3> poly = new List<Vec3>();
            poly.Add(new Vec3(0, 0, z));
            poly.Add(new Vec3(4, 0, z));
            poly.Add(new Vec3(4, 4, z));
            poly.Add(new Vec3(0, 4, z));
            b.Poly = poly;
            b.Samples = new List<Vec3>(poly);
            b.P0 = poly[0];
            b.P1 = poly[2];
            return b;
        }

        /// <summary>
        /// The floor's top is at 0.1 + 0.1 = 0.2. The column's bottom starts at 1.8 − 1.5 = 0.3, so
        /// it must come to rest on the floor. The 0.18 bound allows 0.02 of sink. Role entries are
        /// matched to Chunks by index.
        /// </summary>
        private static void CheckRest(List<string> errors)
        {
            // Slab top at z = 0.2, flat floor under everything.
            Chunk floor = new Chunk();
            floor.Kind = MemberKind.Slab;
            floor.SourceId = -1;
            floor.Half = new Vec3(2, 2, 0.1);
            floor.StartPos = new Vec3(0, 0, 0.1);
            floor.StartRot = Quat.Identity;
            floor.EndRot = Quat.Identity;

            // A column just above the floor.
            Chunk column = new Chunk();
            column.Kind = MemberKind.Column;
            column.SourceId = 1;
            column.Half = new Vec3(0.2, 0.2, 1.5);
            column.StartPos = new Vec3(0, 0, 1.8);
            column.StartRot = Quat.Identity;
            column.EndRot = Quat.Identity;
            Simulation sim = new Simulation();
            sim.Chunks = new Chunk[] { floor, column };
            sim.BaseZ = 0.0;
            DamageView d1 = new DamageView();
            d1.Role = new byte[] { (byte)MemberRole.Support, (byte)MemberRole.Debris };
            DebrisRest.Place(sim, d1);
            Check("rest-on", MinCornerZ(d1.RestPos[1], d1.RestRot[1], column.Half) >= 0.18, errors);

            // Two stacked debris members must come to rest on different planes.
            DamageView d2 = new DamageView();
            // With both members marked Debris, the floor may go down to the ground (≥ 0), but the
            // column must still stay above it (≥ 0.15) and not pass through.
            d2.Role = new byte[] { (byte)MemberRole.Debris, (byte)MemberRole.Debris };
            DebrisRest.Place(sim, d2);
            double b0 = MinCornerZ(d2.RestPos[0], d2.RestRot[0], floor.Half);
            double b1 = MinCornerZ(d2.RestPos[1], d2.RestRot[1], column.Half);
            Check("rest-stack", b0 >= 0.0 && b1 >= 0.15, errors);

            // One member over the void, one over the floor.
            Chunk beamA = new Chunk();
            beamA.Kind = MemberKind.Beam;
            beamA.SourceId = 4;
            beamA.Half = new Vec3(0.4, 0.2, 0.15);
            beamA.StartPos = new Vec3(0, 0, 3.0);
            beamA.StartRot = Quat.Identity; beamA.EndRot = Quat.Identity;
            Chunk beamB = new Chunk();
            beamB.Kind = MemberKind.Beam;
            beamB.SourceId = 5;
            beamB.Half = new Vec3(0.4, 0.2, 0.15);
            // At x = 6, beamB lies outside the floor's ±2 half-width in plan, so it must drop
            // nearly to the ground, below 0.12. beamA at x = 0 must stay on the floor.
            beamB.StartPos = new Vec3(6.0, 0, 3.0);
            beamB.StartRot = Quat.Identity; beamB.EndRot = Quat.Identity;
            Simulation sim2 = new Simulation();
            sim2.Chunks = new Chunk[] { floor, beamA, beamB };
            sim2.BaseZ = 0.0;
            DamageView d3 = new DamageView();
            d3.Role = new byte[] { (byte)MemberRole.Support, (byte)MemberRole.Debris, (byte)MemberRole.Debris };
            DebrisRest.Place(sim2, d3);
            Check("rest-over", MinCornerZ(d3.RestPos[1], d3.RestRot[1], beamA.Half) >= 0.18, errors);
            Check("rest-void", MinCornerZ(d3.RestPos[2], d3.RestRot[2], beamB.Half) < 0.12, errors);
            // Both beams must keep their plan X within 0.01, so placement here only moves them
            // down.
            Check("rest-plan", Math.Abs(d3.RestPos[2].X - 6.0) < 0.01 && Math.Abs(d3.RestPos[1].X) < 0.01, errors);
        }

        /// <summary>
        /// Returns the lowest corner of the oriented box. With the identity rotation this is pos.Z
        /// − half.Z, for example 1.8 − 1.5 = 0.3.
        /// </summary>
        private static double MinCornerZ(Vec3 pos, Quat rot, Vec3 half)
        {
            Vec3[] c = new Vec3[8];
            CollapseEngine.WriteCorners(pos, rot, half, c);
            double lo = c[0].Z;
            for (int i = 1; i < 8; i++) if (c[i].Z < lo) lo = c[i].Z;
            return lo;
        }

        private static void Check(string name, bool ok, List<string> errors)
        {
            if (!ok) errors.Add(name);
        }

        private static bool Nearly(double a, double b)
        {
            // An absolute tolerance of 0.02, used the same way for small values and for totals
            // such as 16.32.
            return Math.Abs(a - b) < 0.02;
        }

        private static List<Vec3> Square()
        {
            List<Vec3> p = new List<Vec3>();
            p.Add(new Vec3(0, 0, 3));
            p.Add(new Vec3(6, 0, 3));
            p.Add(new Vec3(6, 6, 3));
            p.Add(new Vec3(0, 6, 3));
            return p;
        }

        /// <summary>
        /// A vertical 6 × 3 rectangle in the plane x = 3, running from y −3 to 3 and z 0 to 3.
        /// </summary>
        private static List<Vec3> WallPts()
        {
            List<Vec3> p = new List<Vec3>();
            p.Add(new Vec3(3, -3, 0));
            p.Add(new Vec3(3, 3, 0));
            p.Add(new Vec3(3, 3, 3));
            p.Add(new Vec3(3, -3, 3));
            return p;
        }

        /// <summary>The shape of a model part, without a model: four columns,
        /// four edge beams, one slab, one wall.</summary>
        private static List<MemberSolid> Demo()
        {
            // Each member's Volume is the full box size: a column is 3 × 0.4 × 0.4 = 0.48, a slab
            // is 6 × 6 × 0.2 = 7.2 and a wall is 6 × 3 × 0.2 = 3.6. Columns put their long local X
            // axis along world Z and span z 0 to 3 at the ±3 corners.
            List<MemberSolid> members = new List<MemberSolid>();
            double[,] fp = { { -3, -3 }, { 3, -3 }, { 3, 3 }, { -3, 3 } };
            for (int i = 0; i < 4; i++)
            {
                MemberSolid m = new MemberSolid();
                m.Kind = MemberKind.Column;
                m.Volume = 0.48;
                m.Boxes.Add(new BoxSolid {
                    Kind = MemberKind.Column, Center = new Vec3(fp[i, 0], fp[i, 1], 1.5),
                    Ax = Vec3.UnitZ, Ay = Vec3.UnitX, Az = Vec3.UnitY, Half = new Vec3(1.5, 0.2, 0.2),
                    SplitAlongLongest = true });
                members.Add(m);
            }

            AddBeam(members, new Vec3(0, 3, 3), Vec3.UnitX);
            AddBeam(members, new Vec3(0, -3, 3), Vec3.UnitX);
            AddBeam(members, new Vec3(3, 0, 3), Vec3.UnitY);
            AddBeam(members, new Vec3(-3, 0, 3), Vec3.UnitY);

            MemberSolid slab = new MemberSolid();
            slab.Kind = MemberKind.Slab;
            slab.Volume = 7.2;
            SurfaceBuilder.Add(slab.Boxes, MemberKind.Slab, Square(), 0.2, 1.75, null, false);
            members.Add(slab);

            MemberSolid wall = new MemberSolid();
            wall.Kind = MemberKind.Wall;
            wall.Volume = 3.6;
            SurfaceBuilder.Add(wall.Boxes, MemberKind.Wall, WallPts(), 0.2, 1.75, null, true);
            members.Add(wall);

            return members;
        }

        private static void AddBeam(List<MemberSolid> members, Vec3 center, Vec3 axis)
        {
            // Chooses a side axis perpendicular to the beam: UnitY for a beam along X, otherwise
            // UnitX. The 6 × 0.3 × 0.5 box gives the volume of 0.9.
            Vec3 y = Math.Abs(axis.X) > 0.5 ? Vec3.UnitY : Vec3.UnitX;
            MemberSolid m = new MemberSolid();
            m.Kind = MemberKind.Beam;
            m.Volume = 0.9;
            m.Boxes.Add(new BoxSolid {
                Kind = MemberKind.Beam, Center = center, Ax = axis, Ay = y, Az = Vec3.UnitZ,
                Half = new Vec3(3.0, 0.15, 0.25), SplitAlongLongest = true });
            members.Add(m);
        }
    }
}
