/*
 * Converts a model queried through the AMS API into a ReadResult of MemberSolid entries, each
 * holding one or more oriented BoxSolid boxes and an estimated volume, and counts the members by
 * kind. Read first builds joint and section lookups, then walks frames, shells and, when the
 * architecture interface is present, arch walls, stairs and roofs in that order, all appending to
 * the same result. Surface members are tiled by SurfaceBuilder with a grid cell size that Read
 * picks from the frame plus shell count. An exception during the read is caught and its message
 * stored in result.Error, and members added before it stay in the result.
 */
using System;
using System.Collections.Generic;
using MIBEZO;

namespace DRADEREX.AddIns.CollapseSim
{
    // Structural model reader. Frames become one oriented box each; shells,
    // arch walls and roofs are split into boxes on a surface grid whose cell
    // size is chosen by model size, so every model ends up with a bounded
    // number of boxes. Stairs become one box per guide line segment.
    public static class ModelReader
    {
        /// <summary>
        /// Always returns a result: a null api yields only an Error, and null options are replaced
        /// by defaults, so callers check Error rather than catching exceptions.
        /// </summary>
        public static ReadResult Read(AMSAPI api, ReadOptions options)
        {
            ReadResult result = new ReadResult();
            if (api == null)
            {
                result.Error = "AMS API is not available.";
                return result;
            }
            if (options == null) options = new ReadOptions();

            try
            {
                // Null entries are skipped so lookups never yield null; a later entry with a
                // duplicate index overwrites the earlier one.
                Dictionary<int, JointData> joints = new Dictionary<int, JointData>();
                foreach (JointData j in api.GetJointList())
                    if (j != null) joints[j.Index] = j;

                Dictionary<int, SectionInfo> sections = new Dictionary<int, SectionInfo>();
                foreach (SectionInfo s in api.GetSectionList())
                    if (s != null) sections[s.Index] = s;

                // The same api object is used through each narrower interface; profiles feeds
                // SectionSize with per-section width and depth.
                IAMSSectionApi profiles = api;
                int elementCount = api.FrameCount + api.ShellCount;
                // Cell edge grows with model size so large models get fewer boxes per surface:
                // e.g. 500 elements give 1.75, 1000 give 2.3 and 2500 give 3.0.
                double cell = elementCount > 2000 ? 3.0 : (elementCount > 700 ? 2.3 : 1.75);
                // Because cell is at least 1.75 in every case above, this always evaluates to 1.0,
                // so arch walls are tiled finer than shells and roofs.
                double arch = Math.Min(1.0, cell);           // arch wall surface grid

                // ---- 1) frames (columns, beams) ----
                foreach (FrameData frame in api.GetFrameList())
                {
                    if (frame == null) continue;
                    JointData a, b;
                    // A frame with either end joint missing from the lookup is skipped and not
                    // counted.
                    if (!joints.TryGetValue(frame.StartJoint, out a) ||
                        !joints.TryGetValue(frame.EndJoint, out b))
                        continue;

                    Vec3 p0 = new Vec3(a.X, a.Y, a.Z);
                    Vec3 p1 = new Vec3(b.X, b.Y, b.Z);
                    Vec3 diff = p1 - p0;
                    double length = diff.Length;
                    // Frames shorter than 0.05 are dropped before the division below, which would
                    // otherwise divide by a near-zero length.
                    if (length < 0.05) continue;
                    Vec3 ax = diff * (1.0 / length);

                    double width, depth, area;
                    SectionSize(frame.Section, sections, profiles, out width, out depth, out area);
                    Vec3 ay, az;
                    SectionAxes(ax, frame.RotateAngle, out ay, out az);

                    // A member counts as a column when its unit axis is within about 45.6 degrees
                    // of vertical (|ax.Z| >= 0.7, acos 0.7).
                    bool vertical = Math.Abs(ax.Z) >= 0.7;
                    MemberSolid member = new MemberSolid();
                    member.Kind = vertical ? MemberKind.Column : MemberKind.Beam;
                    member.SourceId = frame.Index;
                    // Volume uses the section area returned by SectionSize, which can differ from
                    // the box's width times depth.
                    member.Volume = area * length;

                    BoxSolid b0 = new BoxSolid();
                    b0.Kind = member.Kind;
                    b0.SourceId = frame.Index;
                    b0.Center = (p0 + p1) * 0.5;
                    b0.Ax = ax; b0.Ay = ay; b0.Az = az;
                    // Half holds half-extents along Ax, Ay and Az: half the length along the
                    // member axis, half the width along ay and half the depth along az.
                    b0.Half = new Vec3(length * 0.5, width * 0.5, depth * 0.5);
                    b0.SplitAlongLongest = true;
                    member.Boxes.Add(b0);

                    result.Members.Add(member);
                    result.Frames++;
                    if (vertical) result.Columns++; else result.Beams++;
                }

                // ---- 2) shells: slabs and plain walls ----
                IAMSShellQueryApi shellApi = api;
                IAMSModelingApi modelingApi = api;
                if (shellApi != null)
                {
                    // Thickness lookups keyed by section index; sections with non-positive
                    // thickness are left out so the defaults below apply.
                    Dictionary<int, double> slabTh = new Dictionary<int, double>();
                    Dictionary<int, double> wallTh = new Dictionary<int, double>();
                    if (modelingApi != null)
                    {
                        foreach (ShellSectionInfo s in modelingApi.GetSlabSections())
                            if (s != null && s.Thickness > 0.0) slabTh[s.Index] = s.Thickness;
                        foreach (ShellSectionInfo s in modelingApi.GetWallSections())
                            if (s != null && s.Thickness > 0.0) wallTh[s.Index] = s.Thickness;
                    }

                    foreach (ShellData shell in shellApi.GetShellList())
                    {
                        // A shell needs at least three joints, and is dropped whole if any joint
                        // is missing rather than kept with a partial outline.
                        if (shell == null || shell.Joints == null || shell.Joints.Count < 3) continue;

                        List<Vec3> corners = new List<Vec3>(shell.Joints.Count);
                        bool complete = true;
                        for (int c = 0; c < shell.Joints.Count; c++)
                        {
                            JointData j;
                            if (!joints.TryGetValue(shell.Joints[c], out j)) { complete = false; break; }
                            corners.Add(new Vec3(j.X, j.Y, j.Z));
                        }
                        if (!complete) continue;

                        bool wall = shell.Kind == ShellKind.Wall;
                        double thickness;
                        if (wall)
                        {
                            // Walls default to 0.25 thick and slabs to 0.20 when their section
                            // gives no positive thickness.
                            if (!wallTh.TryGetValue(shell.SectionId, out thickness) || thickness <= 0.0)
                                thickness = 0.25;
                        }
                        else
                        {
                            if (!slabTh.TryGetValue(shell.SectionId, out thickness) || thickness <= 0.0)
                                thickness = 0.20;
                        }

                        double polyArea = Polygons.Area(corners);
                        // Shells under 0.02 in polygon area are skipped and not counted.
                        if (polyArea < 0.02) continue;

                        MemberSolid member = new MemberSolid();
                        member.Kind = wall ? MemberKind.Wall : MemberKind.Slab;
                        // Shell source ids are stored negated, e.g. shell 7 becomes -7.
                        member.SourceId = -shell.Index;
                        member.Volume = polyArea * thickness;

                        // The polygon is tiled into boxes of roughly cell size with the given
                        // thickness; the last argument is true only for walls here.
                        SurfaceBuilder.Add(member.Boxes, member.Kind, corners, thickness,
                                           cell, null, wall);
                        // Add is not given the source id, so the negated shell id is copied onto
                        // each produced box afterwards.
                        for (int b2 = 0; b2 < member.Boxes.Count; b2++)
                            if (member.Boxes[b2] != null) member.Boxes[b2].SourceId = member.SourceId;

                        // A shell for which the builder produced no boxes is discarded and not
                        // counted.
                        if (member.Boxes.Count == 0) continue;
                        result.Members.Add(member);
                        if (wall) result.Walls++; else result.Slabs++;
                    }
                }

                // ---- 3) architecture extension (arch walls, stairs, roofs) ----
                IAMSArchitectureApi archApi = api;
                if (archApi != null)
                {
                    // Arch walls and roofs are optional through ReadOptions, while stairs are
                    // always read when the architecture interface exists; arch walls use the fixed
                    // arch cell, roofs the size-based cell.
                    if (options.IncludeArchWalls)
                        ReadArchWalls(archApi, result, arch);
                    ReadStairs(archApi, result);
                    if (options.IncludeRoofs)
                        ReadRoofs(archApi, result, cell);
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept; members added before the exception remain in result.
                result.Error = ex.Message;
            }

            return result;
        }

        // ------------------------------------------------------------------
        // Architecture: arch (generalized) walls with openings cut out.
        // ------------------------------------------------------------------
        static void ReadArchWalls(IAMSArchitectureApi arch, ReadResult result, double cell)
        {
            // Per-section thickness and height lookups; thickness comes from TotalThickness or,
            // when that is not positive, from the sum of non-null layer thicknesses, e.g. layers
            // 0.1 and 0.15 give 0.25.
            Dictionary<int, double> thicknessBySection = new Dictionary<int, double>();
            Dictionary<int, double> heightBySection = new Dictionary<int, double>();

            foreach (ArchWallSectionInfo section in arch.GetArchWallSections())
            {
                if (section == null) continue;
                double th = section.TotalThickness;
                if (th <= 0.0 && section.Layers != null)
                {
                    for (int l = 0; l < section.Layers.Count; l++)
                        if (section.Layers[l] != null) th += section.Layers[l].Thickness;
                }
                // Sections whose thickness or height is still not positive are left out so the
                // defaults further down apply.
                if (th > 0.0) thicknessBySection[section.Index] = th;
                if (section.Height > 0.0) heightBySection[section.Index] = section.Height;
            }

            // Opening type size lookup.
            Dictionary<int, double> doorW = new Dictionary<int, double>();
            Dictionary<int, double> doorH = new Dictionary<int, double>();
            Dictionary<int, double> windowW = new Dictionary<int, double>();
            Dictionary<int, double> windowH = new Dictionary<int, double>();
            Dictionary<int, double> windowSill = new Dictionary<int, double>();
            Dictionary<int, double> openingW = new Dictionary<int, double>();
            Dictionary<int, double> openingH = new Dictionary<int, double>();

            // Only window types carry a type-level sill height; a later type with the same index
            // overwrites the earlier one.
            foreach (ArchDoorTypeInfo t in arch.GetDoorTypes())
                if (t != null) { doorW[t.Index] = t.Width; doorH[t.Index] = t.Height; }
            foreach (ArchWindowTypeInfo t in arch.GetWindowTypes())
                if (t != null) { windowW[t.Index] = t.Width; windowH[t.Index] = t.Height; windowSill[t.Index] = t.SillHeight; }
            foreach (ArchOpeningTypeInfo t in arch.GetOpeningTypes())
                if (t != null) { openingW[t.Index] = t.Width; openingH[t.Index] = t.Height; }

            // Visible doors, windows and openings.
            List<ArchHostedOpeningInfo> doors = new List<ArchHostedOpeningInfo>();
            List<ArchHostedOpeningInfo> windows = new List<ArchHostedOpeningInfo>();
            List<ArchHostedOpeningInfo> openings = new List<ArchHostedOpeningInfo>();
            // Doors, windows and openings are fetched by 1-based index up to their counts, and
            // only those with Visible equal to 0 are kept, the same filter the walls use below.
            for (int i = 1; i <= arch.DoorCount; i++)
            {
                ArchHostedOpeningInfo d = arch.GetDoor(i);
                if (d != null && d.Visible == 0) doors.Add(d);
            }
            for (int i = 1; i <= arch.WindowCount; i++)
            {
                ArchHostedOpeningInfo d = arch.GetWindow(i);
                if (d != null && d.Visible == 0) windows.Add(d);
            }
            for (int i = 1; i <= arch.OpeningCount; i++)
            {
                ArchHostedOpeningInfo d = arch.GetOpening(i);
                if (d != null && d.Visible == 0) openings.Add(d);
            }

            foreach (ArchWallInfo wall in arch.GetArchWalls())
            {
                if (wall == null || wall.Visible != 0) continue;
                if (wall.Points == null || wall.Points.Count < 2) continue;

                List<Vec3> outline = new List<Vec3>(4);
                for (int p = 0; p < wall.Points.Count; p++)
                {
                    ArchPoint3D pt = wall.Points[p];
                    // Null points are dropped, so the outline can hold fewer points than the wall
                    // reports.
                    if (pt != null) outline.Add(new Vec3(pt.X, pt.Y, pt.Z));
                }
                if (outline.Count == 2)
                {
                    // Base line only: extrude to the section height (3 m by default).
                    double h = 3.0;
                    // Section heights below 0.2 are also replaced by 3.0; the two top points are
                    // added in reverse order so the four points run around the rectangle: base
                    // start, base end, top end, top start.
                    if (!heightBySection.TryGetValue(wall.SectionIndex, out h) || h < 0.2) h = 3.0;
                    Vec3 p0 = outline[0], p1 = outline[1];
                    outline.Add(new Vec3(p1.X, p1.Y, p1.Z + h));
                    outline.Add(new Vec3(p0.X, p0.Y, p0.Z + h));
                }
                if (outline.Count < 3) continue;

                double thick;
                // Walls without a positive section thickness default to 0.2.
                if (!thicknessBySection.TryGetValue(wall.SectionIndex, out thick) || thick <= 0.0)
                    thick = 0.2;

                double polyArea = Polygons.Area(outline);
                if (polyArea < 0.02) continue;

                // Opening holes in (u,v).
                List<UvRect> holes = new List<UvRect>();
                // Accumulates the volume of the clipped openings, subtracted from the wall volume
                // below.
                double removed = 0.0;

                Vec3 origin, uAxis, vAxis, normal;
                // Holes are collected only when a wall basis can be built; otherwise the wall is
                // kept without openings.
                if (Polygons.TryWallBasis(outline, out origin, out uAxis, out vAxis, out normal))
                {
                    // maxU and maxV are the largest projections of any outline point from origin
                    // onto the u and v axes, used as the wall's length and height for clipping;
                    // starting at 0, they ignore negative extents.
                    double maxU = 0.0, maxV = 0.0;
                    for (int i = 0; i < outline.Count; i++)
                    {
                        Vec3 d = outline[i] - origin;
                        double u = Vec3.Dot(d, uAxis), v = Vec3.Dot(d, vAxis);
                        if (u > maxU) maxU = u;
                        if (v > maxV) maxV = v;
                    }
                    // Doors pass true so their sill is forced to 0; only windows pass a type sill
                    // lookup.
                    CollectHoles(holes, ref removed, doors, doorW, doorH, null, wall.Index, thick, maxU, maxV, true);
                    CollectHoles(holes, ref removed, windows, windowW, windowH, windowSill, wall.Index, thick, maxU, maxV, false);
                    CollectHoles(holes, ref removed, openings, openingW, openingH, null, wall.Index, thick, maxU, maxV, false);
                }

                MemberSolid member = new MemberSolid();
                member.Kind = MemberKind.ArchWall;
                // Clamped at zero in case openings exceed the wall; e.g. a 10 m² face 0.2 thick
                // minus 0.4 of openings gives 1.6.
                member.Volume = Math.Max(0.0, polyArea * thick - removed);

                SurfaceBuilder.Add(member.Boxes, member.Kind, outline, thick, cell, holes, true);
                // A wall with no boxes or no remaining volume is dropped and not counted.
                if (member.Boxes.Count == 0 || member.Volume <= 0.0) continue;

                result.Members.Add(member);
                result.ArchWalls++;
            }
        }

        /// <summary>
        /// Appends one clipped (u,v) rectangle for each item hosted on wallIndex and adds its
        /// volume to removed; items whose type lacks a width or height entry, or has either under
        /// 0.05, are skipped.
        /// </summary>
        static void CollectHoles(List<UvRect> holes, ref double removed,
                                 List<ArchHostedOpeningInfo> items,
                                 Dictionary<int, double> widths, Dictionary<int, double> heights,
                                 Dictionary<int, double> sills,
                                 int wallIndex, double thick, double length, double wallHeight,
                                 bool door)
        {
            for (int i = 0; i < items.Count; i++)
            {
                ArchHostedOpeningInfo item = items[i];
                if (item.WallIndex != wallIndex) continue;
                double w, h;
                if (!widths.TryGetValue(item.TypeIndex, out w)) continue;
                if (!heights.TryGetValue(item.TypeIndex, out h)) continue;
                if (w < 0.05 || h < 0.05) continue;

                // A negative per-item sill means none is set: the type sill is used when positive,
                // otherwise 0.
                double sill = item.SillHeight;
                if (sill < 0.0)
                {
                    double s;
                    sill = sills != null && sills.TryGetValue(item.TypeIndex, out s) && s > 0.0 ? s : 0.0;
                }
                if (door) sill = 0.0;

                // OffsetAlong is used as the opening centre along u; e.g. offset 2.0 and width 0.9
                // give u from 1.55 to 2.45.
                double u0 = item.OffsetAlong - w * 0.5;
                double u1 = item.OffsetAlong + w * 0.5;
                double v0 = sill, v1 = sill + h;

                // Clip to the wall face.
                double cu0 = Math.Max(0.0, u0), cu1 = Math.Min(length, u1);
                // Clipping to [0, length] by [0, wallHeight] trims openings that stick past the
                // wall; one left under 0.05 in either direction is dropped.
                double cv0 = Math.Max(0.0, v0), cv1 = Math.Min(wallHeight, v1);
                if (cu1 - cu0 < 0.05 || cv1 - cv0 < 0.05) continue;

                // Removed volume uses the clipped size, so the trimmed part of an opening is not
                // subtracted.
                removed += (cu1 - cu0) * (cv1 - cv0) * thick;
                holes.Add(new UvRect { U0 = cu0, V0 = cv0, U1 = cu1, V1 = cv1 });
            }
        }

        // ------------------------------------------------------------------
        // Architecture: stairs (polyline guide line -> one box per segment).
        // ------------------------------------------------------------------
        static void ReadStairs(IAMSArchitectureApi arch, ReadResult result)
        {
            foreach (StairInfo stair in arch.GetStairs())
            {
                if (stair == null || stair.Visible != 0) continue;
                if (stair.Points == null || stair.Points.Count < 2) continue;

                List<Vec3> pts = new List<Vec3>(stair.Points.Count);
                for (int i = 0; i < stair.Points.Count; i++)
                {
                    ArchPoint3D p = stair.Points[i];
                    if (p != null) pts.Add(new Vec3(p.X, p.Y, p.Z));
                }
                if (pts.Count < 2) continue;

                // Width defaults to 1.0 when 0.05 or less.
                double width = stair.Width > 0.05 ? stair.Width : 1.0;
                double waist = StairWaist(stair.SectionIndex);
                // run holds the per-step rise: StepHeight, or if below 0.01, total height over
                // step count, e.g. height 3.0 with 18 steps gives about 0.167.
                double run = stair.StepHeight;
                if (run < 0.01 && stair.StepsNumber > 0 && stair.Height > 0.0)
                    run = stair.Height / stair.StepsNumber;

                // Total rise for step distribution.
                double totalRun = 0.0;
                // totalRun sums the absolute vertical change of every segment and is used to share
                // the step count among segments by rise.
                for (int i = 0; i < pts.Count - 1; i++)
                    totalRun += Math.Abs(pts[i + 1].Z - pts[i].Z);

                // PickPoint 1 or 2 puts the whole width on one side of the guide line;
                // centreOffset then shifts the box along side, e.g. width 1.2 with PickPoint 1
                // gives 0.6, and any other value keeps it centred.
                double left = width * 0.5, right = width * 0.5;
                if (stair.PickPoint == 1) { left = width; right = 0.0; }
                else if (stair.PickPoint == 2) { left = 0.0; right = width; }
                double centreOffset = (left - right) * 0.5;

                int remainingSteps = stair.StepsNumber > 0 ? stair.StepsNumber : 0;

                MemberSolid member = new MemberSolid();
                member.Kind = MemberKind.Stair;

                for (int i = 0; i < pts.Count - 1; i++)
                {
                    Vec3 a = pts[i];
                    Vec3 b = pts[i + 1];
                    Vec3 diff = b - a;
                    double runLength = diff.Length;
                    if (runLength < 0.05) continue;

                    Vec3 dir = diff * (1.0 / runLength);
                    // side is horizontal and perpendicular to the segment; for a vertical segment
                    // the cross product vanishes and UnitX is used, and vert completes the frame
                    // as dir cross side.
                    Vec3 side = Vec3.Cross(Vec3.UnitZ, dir);
                    if (side.Length2 < 1e-8) side = Vec3.UnitX;
                    side = side.Normalized();
                    Vec3 vert = Vec3.Cross(dir, side).Normalized();

                    double rise = Math.Abs(b.Z - a.Z);
                    int steps = 0;
                    // Only segments rising more than 0.08 get steps, each its rounded share, e.g.
                    // 18 steps with total rise 3.0 give a 1.5-rise segment 9; the last segment
                    // takes all remaining steps if it rises enough, and shares are capped at what
                    // remains.
                    if (rise > 0.08 && remainingSteps > 0 && totalRun > 1e-6)
                    {
                        steps = (i == pts.Count - 2)
                            ? remainingSteps
                            : (int)Math.Round(stair.StepsNumber * rise / totalRun);
                        if (steps > remainingSteps) steps = remainingSteps;
                        if (steps < 0) steps = 0;
                        remainingSteps -= steps;
                    }

                    // Tread length is StepWidth, or if unset, the segment's horizontal length,
                    // found by Pythagoras, divided by its steps.
                    double stepLength = stair.StepWidth;
                    double horiz = Math.Sqrt(Math.Max(0.0, runLength * runLength - (b.Z - a.Z) * (b.Z - a.Z)));
                    if (stepLength < 0.01 && steps > 0) stepLength = horiz / steps;

                    double depth = waist;
                    // Segments with steps get boxes half a riser deeper than the waist, the
                    // average height of the triangular step teeth.
                    if (steps > 0 && run > 0.0) depth += 0.5 * run;

                    // Volume accounting (waist slab plus the step teeth).
                    member.Volume += runLength * width * waist;
                    if (steps > 0 && stepLength > 0.0 && run > 0.0)
                        member.Volume += steps * width * stepLength * run * 0.5;

                    BoxSolid b0 = new BoxSolid();
                    b0.Kind = MemberKind.Stair;
                    b0.Ax = dir; b0.Ay = side; b0.Az = vert;
                    b0.Half = new Vec3(runLength * 0.5, width * 0.5, depth * 0.5);
                    b0.Center = (a + b) * 0.5 + side * centreOffset;
                    b0.SplitAlongLongest = true;
                    member.Boxes.Add(b0);
                }

                // A stair with no segment of at least 0.05 has no boxes and is dropped.
                if (member.Boxes.Count == 0 || member.Volume <= 0.0) continue;
                result.Members.Add(member);
                result.Stairs++;
            }
        }

        // ------------------------------------------------------------------
        // Architecture: roofs.
        // ------------------------------------------------------------------
        static void ReadRoofs(IAMSArchitectureApi arch, ReadResult result, double cell)
        {
            // Roof thickness per section, from TotalThickness or the sum of non-null layers, kept
            // only when positive.
            Dictionary<int, double> th = new Dictionary<int, double>();
            foreach (RoofSectionInfo section in arch.GetRoofSections())
            {
                if (section == null) continue;
                double t = section.TotalThickness;
                if (t <= 0.0 && section.Layers != null)
                {
                    for (int l = 0; l < section.Layers.Count; l++)
                        if (section.Layers[l] != null) t += section.Layers[l].Thickness;
                }
                if (t > 0.0) th[section.Index] = t;
            }

            foreach (RoofInfo roof in arch.GetRoofs())
            {
                if (roof == null || roof.Visible != 0) continue;
                if (roof.Points == null || roof.Points.Count < 3) continue;

                // If all points share one Z, the polygon is placed at BaseLevel;
                // otherwise the points keep their own Z.
                bool flat = true;
                // Flatness is judged against the first point's Z, or 0 if that point is null; any
                // other point more than 0.05 away makes the roof sloped.
                double base0 = roof.Points[0] != null ? roof.Points[0].Z : 0.0;
                for (int i = 1; i < roof.Points.Count; i++)
                    if (roof.Points[i] != null && Math.Abs(roof.Points[i].Z - base0) > 0.05) flat = false;

                List<Vec3> outline = new List<Vec3>(roof.Points.Count);
                for (int i = 0; i < roof.Points.Count; i++)
                {
                    ArchPoint3D p = roof.Points[i];
                    if (p == null) continue;
                    double z = flat ? roof.BaseLevel : p.Z;
                    outline.Add(new Vec3(p.X, p.Y, z));
                }
                if (outline.Count < 3) continue;

                double t2;
                // Roofs default to 0.15 thick; outlines under 0.05 in area are skipped.
                if (!th.TryGetValue(roof.SectionIndex, out t2) || t2 <= 0.0) t2 = 0.15;
                double poly = Polygons.Area(outline);
                if (poly < 0.05) continue;

                MemberSolid member = new MemberSolid();
                member.Kind = MemberKind.Roof;
                member.Volume = poly * t2;
                // Roofs are tiled without holes and with the last flag false, like slabs.
                SurfaceBuilder.Add(member.Boxes, member.Kind, outline, t2, cell, null, false);
                if (member.Boxes.Count == 0) continue;

                result.Members.Add(member);
                result.Roofs++;
            }
        }

        /// <summary>
        /// Returns the stair section's D only when it lies strictly between 0.02 and 2.0; a
        /// non-positive index, a failed lookup or any exception gives 0.15.
        /// </summary>
        static double StairWaist(int sectionIndex)
        {
            try
            {
                MIBEZO.Classes.StructuralStairSection ss;
                if (sectionIndex > 0 &&
                    MIBEZO.Core.Model.StairSectionStoreAccess.TryGet(sectionIndex, out ss) &&
                    ss != null && ss.D > 0.02 && ss.D < 2.0)
                    return ss.D;
            }
            catch { }
            return 0.15;
        }

        // ------------------------------------------------------------------
        // Section sizing and local axes (structural members).
        // ------------------------------------------------------------------
        static void SectionSize(int sectionIndex, Dictionary<int, SectionInfo> sections,
                                IAMSSectionApi profiles, out double width, out double depth, out double area)
        {
            // All outputs start at zero so every path leaves them assigned.
            width = 0.0; depth = 0.0; area = 0.0;

            SectionInfo info;
            if (sections.TryGetValue(sectionIndex, out info) && info != null && info.Area > 0.0)
                area = info.Area;

            SectionProfileInfo profile;
            if (profiles != null && profiles.TryGetSectionProfile(sectionIndex, out profile) && profile != null)
            {
                width = profile.Width;
                depth = profile.Depth;
                // A profile whose outer diameter exceeds its width uses that diameter for both
                // sides.
                if (profile.OuterDiameter > width) width = depth = profile.OuterDiameter;
            }

            // e.g. area 0.16 gives a 0.4 by 0.4 square; with no area either, the square is 0.3
            // from the fallback 0.09.
            if (width < 0.0001 || depth < 0.0001)
            {
                // Fall back to a square of the section area.
                double side = Math.Sqrt(area > 1e-6 ? area : 0.09);
                width = depth = side;
            }

            // Scale so the bounding box roughly matches the section area.
            if (area > 1e-6 && width * depth > area * 1.15)
            {
                // f shrinks both sides equally so width times depth equals area; e.g. 0.5 by 0.4
                // with area 0.1: 0.2 > 0.115, f ≈ 0.707, giving about 0.354 by 0.283. Boxes within
                // 15% above the area are kept as they are.
                double f = Math.Sqrt(area / (width * depth));
                width *= f; depth *= f;
            }
            // With no known area, the box cross-section becomes the area used for the member
            // volume.
            if (area <= 1e-6) area = width * depth;

            // The 0.04 minimum is applied after area is set, so it does not change the volume.
            if (width < 0.04) width = 0.04;
            if (depth < 0.04) depth = 0.04;
        }

        static void SectionAxes(Vec3 ax, double rotateDegrees, out Vec3 ay, out Vec3 az)
        {
            // ay is seeded from UnitZ unless the member is within about 25.8 degrees of vertical
            // (|ax.Z| >= 0.9), where UnitX avoids a near-zero cross product.
            Vec3 seed = Math.Abs(ax.Z) < 0.9 ? Vec3.UnitZ : Vec3.UnitX;
            ay = Vec3.Cross(seed, ax).Normalized();
            // az = ax cross ay completes a right-handed frame.
            az = Vec3.Cross(ax, ay);

            if (Math.Abs(rotateDegrees) > 0.01)
            {
                double rad = rotateDegrees * Math.PI / 180.0;
                double cos = Math.Cos(rad), sin = Math.Sin(rad);
                // Rodrigues rotation of ay about ax; since ay is perpendicular to ax the dot term
                // is zero, so e.g. 90 degrees turns ay into the previous az.
                Vec3 y2 = ay * cos + Vec3.Cross(ax, ay) * sin + ax * (Vec3.Dot(ax, ay) * (1.0 - cos));
                ay = y2.Normalized();
                az = Vec3.Cross(ax, ay);
            }
        }
    }
}
