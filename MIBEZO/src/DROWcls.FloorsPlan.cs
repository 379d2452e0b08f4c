/*
 * Paints the plan view of the selected storey onto the plan image. Each shell is filtered by type,
 * view flags and visibility. Slabs and footings are then filled as polygons, with selection, load,
 * label, span-arrow and rib overlays. Walls are drawn as thickened outlines from the two joints
 * that lie at the storey level. Positions come either from per-joint display coordinates or from a
 * direct mapping of model coordinates through startX2d, startY2d and Zoom2d. AmsDraw serves as
 * shared scratch: its projection and intersection calls leave results in static fields that are
 * read right after each call. Wall drawing also writes the computed outline back into each wall's
 * shape points, and the join cores are filled only after every shell has been drawn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using MIBEZO;
using MIBEZO.Classes;
using MIBEZO.Classes.PlanView;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;
using MIBEZO.Properties;
using PlanView = MIBEZO.Classes.PlanView;

namespace MIBEZO
{
    partial class DROWcls
    {

        /// <summary>
        /// Every shell property is read through StructuralModelAnalysisBridge where it is used
        /// rather than held in a local, so the same getter appears many times below. The storey
        /// drawn is Myglobals.SelectedStory, matched against its levelValue entry within
        /// tollerance, and both the slab test and the wall test depend on these two fields.
        /// </summary>
        public void DrawFloor2d()
        {
            // u, number and h are method-wide scratch ints reused for unrelated jobs. u counts
            // joints in the handle and outline loops, h is the handle size, and in group colouring
            // all three carry colour channels. Each use assigns them before reading them, so
            // nothing carries over between jobs.
            int u = 0;
            int number = 0;
            int h = 0;
            // Alpha is 10 + 30 × transparencyDegreeS, so degree 3 gives 100 and degree 8 gives
            // 250. Color.FromArgb throws above 255, which means the degree must stay within 0..8
            // for every fill that uses this value.
            int Transparency = 10 + 30 * Myglobals.transparencyDegreeS;
            // GroupC indexes the three GroupsElements colour arrays. It is reassigned for every
            // group-coloured slab, footing or wall and holds no meaning from one shell to the
            // next.
            int GroupC = 0;
            List<String> Mname = new List<string>();
            // Mname is built under the same GetShellMaterialShow() == 1 test that guards the
            // material labels, so it is filled whenever those labels are drawn. It keeps only
            // materials with MType 1, in index order.
            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMaterialShow() == 1)
            {
                // Material indices are 1-based up to Material.Number inclusive.
                for (int i = 1; i <= Material.Number; i++)
                {
                    // The type is read through EnsureMaterial and the name through TryGetMaterial,
                    // so index i is looked up twice.
                    var mt = MaterialStoreAccess.EnsureMaterial(i).MType;
                    // A failed name lookup still adds an empty string, so Mname holds exactly one
                    // entry for each material of type 1.
                    if (mt == 1) Mname.Add(MaterialStoreAccess.TryGetMaterial(i, out var m) && m != null ? m.Name : string.Empty);
                }
            }

            // All later drawing goes through this one Graphics in shell order. A shell drawn later
            // paints over an earlier one where they overlap, and the join cores at the end paint
            // over all of them.
            Graphics planGfx = PlanView.PlanVisualStyle.FromPlanImage(ViewRenderTargets.PlanBaseOr(F).Image);
            // blackPen outlines the triangular drag handles. The wall branch replaces it with a
            // grey pen, and the replacement holds for every shell drawn after it, so handle
            // triangles of later slabs are outlined in grey.
            Pen blackPen = new Pen(Color.Black, 1f);
            // MArrow draws both the shafts and the barbs of the one-way span arrows.
            Pen MArrow = new Pen(Color.Black, 1f);
            // MRebar draws every rib face line, in the one-way and two-way rib blocks alike.
            Pen MRebar = new Pen(Color.Gray, 1f);
            // The dash lengths scale with pen width. At width 1 the pattern is 5 px on and 3 px
            // off.
            float[] dashValues = { 5, 3, 5, 3 };
            MRebar.DashPattern = dashValues;

            // A pixel-unit font keeps labels the same screen size at any zoom.
            Font MyFont = new Font("Tahoma", 11, FontStyle.Regular, GraphicsUnit.Pixel);
            // MyBrush paints every label in black: load totals, shell numbers, section names and
            // material names, for slabs, footings and walls.
            SolidBrush MyBrush = new SolidBrush(Color.Black);
            // TahreekMaskat2d 1 selects grid-fitted one-bit text instead of antialiased text.
            planGfx.TextRenderingHint = (Myglobals.TahreekMaskat2d == 1) ? System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit : System.Drawing.Text.TextRenderingHint.AntiAlias;

            // These floats are scratch coordinates shared by all branches. scrnXa and scrnYa hold
            // the label and rib anchor. scrnX1/scrnY1 and scrnXb/scrnYb hold the two ends of a
            // drawn segment, and scrnXc to scrnYd hold the two ends of a rib probe line.
            float scrnX = 0, scrnY = 0, scrnX1 = 0, scrnY1 = 0, scrnXa = 0, scrnYa = 0, scrnXb = 0, scrnYb = 0, scrnXc = 0, scrnYc = 0, scrnXd = 0, scrnYd = 0;
            // elmStorBase and storyBase are pixel offsets added to every slab or footing outline
            // point. They come from the shell's DX and DY and stay 0 when the offset is skipped.
            int elmStorBase = 0;
            int storyBase = 0;
            // Xmid and Ymid hold the rib origin shift in model units, computed from RibsD1 in the
            // one-way rib block.
            double Xmid = 0;
            double Ymid = 0;

            // Shell numbers run from 1 to GetShellCount() inclusive.
            for (int shell = 1; shell <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount(); shell++)
            {
                // The same section index serves two stores: SlabStoreAccess for floors here, and
                // FootingStoreAccess for footings in the label code below.
                int shLayerIdx = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSection(shell);
                // shLayer stays null unless TryGetSlab succeeds. The lookup sits after the type
                // test in a short-circuit && chain, so a non-floor shell never queries the slab
                // store.
                StructuralSlab shLayer = null;
                // shLayerValid is true only for floor shells (type 1) whose slab section exists.
                // Every use of shLayer below is guarded by it.
                bool shLayerValid = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(shell) == 1 && MIBEZO.Core.Model.SlabStoreAccess.TryGetSlab(shLayerIdx, out shLayer) && shLayer != null;
                // Shell types: 1 is a floor, 2 a wall, 4 a footing. Each type passes only when its
                // own NotInVeiw flag is 0. The non-short-circuit & and | evaluate every call.
                if ((((Myglobals.NotInVeiwFloor == 0) & (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(shell) == 1))
                    | ((Myglobals.NotInVeiwWall == 0) & (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(shell) == 2)))
                    | ((Myglobals.NotInVeiwFooting == 0) & (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(shell) == 4)))
                {
                    // Only shells whose visible flag is 0 are drawn.
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellVisible(shell) == 0)
                    {
                        // Slabs and footings share this path and need the shell to lie at the
                        // selected storey within the tolerance. Walls use their own level test
                        // further down.
                        if ((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(shell) == 1 || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(shell) == 4) && MIBEZO.Core.Model.StructuralModelAnalysisBridge.IsShellAtSelectedStory(shell, tollerance))
                        {
                            // Both offsets are cleared for every slab or footing, so an offset
                            // computed for the previous shell never leaks into a shell that skips
                            // the offset test.
                            elmStorBase = 0;
                            storyBase = 0;
                            // The extrusion offset is skipped while the shell is in selection
                            // state 5, when ExtrudedShell is off, or when TahreekMaskat2d is 1.
                            if (!(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSelected(shell) == 5) & (Myglobals.ExtrudedShell == 1) & (Myglobals.TahreekMaskat2d == 0))
                            {
                                // Offsets are truncated to whole pixels. Example: DX 0.27 with
                                // Zoom2d 40 gives 10.8, which is stored as 10.
                                elmStorBase = (int)(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellDX(shell) * Myglobals.Zoom2d);
                                // DY is negated because screen Y grows downward.
                                storyBase = (int)(-MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellDY(shell) * Myglobals.Zoom2d);
                            }

                            // Selection state 5 draws handles at the unshifted joint positions: a
                            // square at each joint and a triangle at each edge midpoint.
                            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSelected(shell) == 5)
                            {
                                // u is shared with other loops in this method, so it is reset to
                                // the first joint here.
                                u = 1;
                                // The joint count is queried on every pass, and handles are drawn
                                // for joints 1..N of the shell's current count.
                                while (u <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell))
                                {
                                    // Handle positions are the joints' plain display coordinates.
                                    // The extrusion offset never applies in state 5 anyway,
                                    // because the offset test above excludes that state.
                                    scrnX = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay2dX(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(shell, u));
                                    scrnY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay2dY(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(shell, u));
                                    // The last joint pairs with joint 1, so the closing edge also
                                    // gets a midpoint triangle.
                                    if (u != MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell))
                                    {
                                        // Example with N = 4: joints 1, 2 and 3 pair with joints
                                        // 2, 3 and 4 here, and joint 4 takes the else branch.
                                        scrnX1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay2dX(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(shell, u + 1));
                                        scrnY1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay2dY(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(shell, u + 1));
                                    }
                                    else
                                    {
                                        scrnX1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay2dX(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(shell, 1));
                                        scrnY1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay2dY(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(shell, 1));
                                    }

                                    var mColor = Color.FromName("Blue");
                                    Brush MyBrush1 = new SolidBrush(mColor);
                                    Pen MyPen1 = new Pen(Color.Black, 1f);
                                    // h is an int, so h / 2 is 3 and the square is 6 × 6 px
                                    // centred on the joint.
                                    h = 6;
                                    planGfx.FillRectangle(MyBrush1, scrnX - h / 2, scrnY - h / 2, h, h);
                                    planGfx.DrawRectangle(MyPen1, scrnX - h / 2, scrnY - h / 2, h, h);

                                    // With h = 9 and integer division, the triangle is 8 px wide
                                    // (±4), its base is 3 px below the midpoint and its apex 6 px
                                    // above.
                                    h = 9;
                                    // triangleX and triangleY are the midpoint of the edge from
                                    // joint u to its partner. Example: joints at (100, 50) and
                                    // (140, 90) give (120, 70).
                                    float triangleX = (scrnX + scrnX1) / 2;
                                    float triangleY = (scrnY + scrnY1) / 2;
                                    // Points 0 to 2 are the base-left corner, the base-right
                                    // corner and the apex. The apex has the smaller screen Y, so
                                    // the triangle points up on screen.
                                    PointF[] points = new PointF[4];
                                    points[0].X = triangleX - h / 2;
                                    points[0].Y = triangleY + h / 3;
                                    points[1].X = triangleX + h / 2;
                                    points[1].Y = triangleY + h / 3;
                                    points[2].X = triangleX;
                                    points[2].Y = triangleY - 2 * h / 3;
                                    // The fourth point repeats the first so the third DrawLine
                                    // closes the triangle.
                                    points[3] = points[0];
                                    // FillPolygon closes the shape by itself. The repeated fourth
                                    // point matters only for the three separate DrawLine calls.
                                    planGfx.FillPolygon(MyBrush1, points);
                                    planGfx.DrawLine(blackPen, points[0].X, points[0].Y, points[1].X, points[1].Y);
                                    planGfx.DrawLine(blackPen, points[1].X, points[1].Y, points[2].X, points[2].Y);
                                    planGfx.DrawLine(blackPen, points[2].X, points[2].Y, points[3].X, points[3].Y);
                                    u = u + 1;
                                }
                            }
                            scrnXa = 0;
                            scrnYa = 0;
                            // Joints are stored from index 1. Slot N + 1 repeats joint 1, so edge
                            // e always runs from points_a[e] to points_a[e + 1] for e in 1..N.
                            var points_a = new Point[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell) + 2];
                            // For a shell with N joints the array has N + 2 slots. Slots 1..N take
                            // the joints shifted by the extrusion offset, and slots 0 and N + 1
                            // are filled after the loop. Example: N = 4 gives 6 slots, numbered 0
                            // to 5.
                            for (u = 1; u <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell); u++)
                            {
                                // Point holds ints, so each outline vertex sits on a whole pixel.
                                // The rib intersections below are computed against these
                                // whole-pixel edges.
                                points_a[u].X = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay2dX(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(shell, u)) + elmStorBase;
                                points_a[u].Y = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay2dY(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(shell, u)) + storyBase;
                            }

                            points_a[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell) + 1].X = points_a[1].X;
                            points_a[MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell) + 1].Y = points_a[1].Y;
                            // Slot 0 also repeats joint 1, so whole-array fills add no stray vertex.
                            points_a[0] = points_a[1];
                            // Off-screen shells are skipped before any fill, selection or label is
                            // drawn.
                            if (!PlanViewportBounds.PointsAabbVisible(points_a, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell))) continue;
                            // The projected shell centre becomes the anchor for the loads, labels
                            // and span arrows below. These must run before the rib block, which
                            // reassigns scrnXa and scrnYa.
                            AmsDraw.Get2DCoordinate(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCenterX(shell),
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCenterY(shell), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCenterZ(shell));
                            // Get2DCoordinate leaves its result in the static AmsDraw.Xint and
                            // Yint. They must be read before the next AmsDraw projection, such as
                            // the axis projection for span arrows, overwrites them.
                            scrnXa = AmsDraw.Xint;
                            scrnYa = AmsDraw.Yint;
                            // Only types 1 and 4 reach this branch, so the else path handles
                            // footings.
                            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(shell) == 1)
                            {
                                // The non-short-circuit & evaluates both sides. Group colouring
                                // needs the shell to be in at least one group and ColorbyGroups to
                                // be 1; otherwise the default slab style below is used.
                                if ((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellGroupNUM(shell) > 0) & (Myglobals.ColorbyGroups == 1))
                                {
                                    // Only the first group the shell belongs to sets its colour.
                                    // u, number and h hold R, G and B from here and no longer hold
                                    // loop state.
                                    GroupC = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellGroupIN(shell, 1);
                                    // Color.FromArgb below throws when a channel lies outside
                                    // 0..255, so the group colour arrays must hold values in that
                                    // range for every group a shell can name.
                                    u = GroupsElements.ColorR[GroupC];
                                    number = GroupsElements.ColorG[GroupC];
                                    h = GroupsElements.ColorB[GroupC];

                                    // With TahreekMaskat2d 1, the group fill also gets a 1 px
                                    // slab-edge outline.
                                    if (Myglobals.TahreekMaskat2d == 1)
                                    {
                                        using (var bGrp = new SolidBrush(Color.FromArgb(Transparency, u, number, h)))
                                            planGfx.FillPolygon(bGrp, points_a);
                                        using (var penGrp = new Pen(PlanView.PlanVisualStyle.SlabEdge, 1f))
                                            PlanView.PlanVisualStyle.DrawPolygonEdges(planGfx, penGrp, points_a, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell));
                                    }
                                    else
                                    {
                                        // In this case the group-coloured slab is filled, and no
                                        // outline is drawn for it here.
                                        using (var bGrp2 = new SolidBrush(Color.FromArgb(Transparency, u, number, h)))
                                            planGfx.FillPolygon(bGrp2, points_a);
                                    }

                                }
                                else
                                {
                                    // In the default slab style, TahreekMaskat2d 1 selects
                                    // FillSlabPanFast. Any other value uses the brush from
                                    // CreateSlabFillBrush with the optional hatch.
                                    if (Myglobals.TahreekMaskat2d == 1)
                                    {
                                        // This fill draws no hatch. The edges are still outlined.
                                        PlanView.PlanVisualStyle.FillSlabPanFast(planGfx, points_a, Transparency);
                                        using (var penEdgeFast = new Pen(PlanView.PlanVisualStyle.SlabEdge, 1f))
                                            PlanView.PlanVisualStyle.DrawPolygonEdges(planGfx, penEdgeFast, points_a, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell));
                                    }
                                    else
                                    {
                                        // The fill and the optional hatch are both drawn before
                                        // the edges, so the 1 px edge stays visible on top of
                                        // them.
                                        planGfx.FillPolygon(PlanView.PlanVisualStyle.CreateSlabFillBrush(Transparency), points_a);
                                        // The hatch is laid over the fill only while ribs are
                                        // shown.
                                        if (PlanView.PlanVisualStyle.ShowSlabRibs)
                                            PlanView.PlanVisualStyle.FillHatch(planGfx, PlanView.PlanVisualStyle.CreateSlabHatchBrush(), points_a);
                                        using (var penEdge = new Pen(PlanView.PlanVisualStyle.SlabEdge, 1f))
                                            PlanView.PlanVisualStyle.DrawPolygonEdges(planGfx, penEdge, points_a, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell));
                                    }
                                }
                            }
                            else
                            {   //footing
                                // A group-coloured footing gets no outline. The default footing
                                // fill gets a 1.25 px edge.
                                if ((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellGroupNUM(shell) > 0) & (Myglobals.ColorbyGroups == 1))
                                {
                                    // This is the same first-group lookup as for slabs, and the
                                    // channel values must meet the same 0..255 rule.
                                    GroupC = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellGroupIN(shell, 1);
                                    u = GroupsElements.ColorR[GroupC];
                                    number = GroupsElements.ColorG[GroupC];
                                    h = GroupsElements.ColorB[GroupC];
                                    using (var bFtGrp = new SolidBrush(Color.FromArgb(Transparency, u, number, h)))
                                        planGfx.FillPolygon(bFtGrp, points_a);
                                }
                                else
                                {
                                    // Footings use their own fill brush and edge colour. Unlike
                                    // slabs, they have no fast variant for TahreekMaskat2d 1.
                                    planGfx.FillPolygon(PlanView.PlanVisualStyle.CreateFootingFillBrush(Transparency), points_a);
                                    using (var penFt = new Pen(PlanView.PlanVisualStyle.FootingEdge, 1.25f))
                                        PlanView.PlanVisualStyle.DrawPolygonEdges(planGfx, penFt, points_a, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell));
                                }
                            }

                            // The shell is highlighted when it is selected as a whole (state 1) or
                            // when any of its edges is selected.
                            bool shellHighlighted = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSelected(shell) == 1;
                            // The per-edge scan runs only when the whole-shell test has failed,
                            // and it stops at the first selected edge.
                            if (!shellHighlighted)
                            {
                                for (int j = 1; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell); j++)
                                {
                                    // GetShellSelectedLine(shell, j) == 1 marks edge j. Edges are
                                    // numbered 1..N like the joints.
                                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSelectedLine(shell, j) == 1) { shellHighlighted = true; break; }
                                }
                            }
                            // The property blink suppression overrides both kinds of selection.
                            if (Myglobals.SuppressShellSelectionForPropBlink(shell)) shellHighlighted = false;
                            // The selection fill and its outline are drawn over the shell fill and
                            // edges. The drawing order is fill, then selection, then edge
                            // overlays.
                            if (shellHighlighted)
                            {
                                using (var selFill = new SolidBrush(PlanView.PlanVisualStyle.SelectionFill))
                                    planGfx.FillPolygon(selFill, points_a);
                                // The thicker 4 px pen is used while the property highlight is
                                // visible. Otherwise a 2.5 px outline is drawn.
                                using (var selPen = Myglobals.IsShellPropHighlightVisible(shell)
                                    ? PlanView.PlanVisualStyle.SelectionActivePen(4f)
                                    : PlanView.PlanVisualStyle.SelectionOutlinePen(2.5f))
                                    PlanView.PlanVisualStyle.DrawPolygonEdges(planGfx, selPen, points_a, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell));
                            }

                            // Edge releases and edge selection are drawn after the fill and
                            // highlight so they stay on top. They use the same extrusion offsets
                            // as the outline.
                            DrawShellEdgeReleaseAndSelectionPlan(planGfx, shell, elmStorBase, storyBase);

                            // In diagram mode 3, loads, labels, span arrows and ribs are left out
                            // for slabs and footings.
                            if (!(Myglobals.DrawDiagram == 3))
                            {
                                // Draw Loads
                                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellShowPower() == 1)
                                {
                                    // If the shell is missing from ShellStoreAccess, no load total
                                    // is drawn and the load loop is skipped.
                                    if (MIBEZO.Core.Model.ShellStoreAccess.TryGetShell(shell, out var shellObj) && shellObj != null)
                                    {
                                        // A null load list counts as zero loads. The loop is
                                        // 1-based while the list index is i − 1.
                                        int loadCount = shellObj.Loads?.Count ?? 0;
                                        // totalLoadKpa sums the raw values of the matching loads.
                                        // loadN counts them, so a total of zero from matching
                                        // loads can be told apart from having no matching loads at
                                        // all.
                                        double totalLoadKpa = 0;
                                        int loadN = 0;
                                        // Every load of the shell is sampled at the same point,
                                        // the shell centre in model coordinates.
                                        double loadX = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCenterX(shell);
                                        double loadY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCenterY(shell);
                                        double loadZ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCenterZ(shell);
                                        for (int i = 1; i <= loadCount; i++)
                                        {
                                            var lft = shellObj.Loads[i - 1];
                                            // Only loads passing the display filter count toward
                                            // the total and toward loadN.
                                            if (!SlabLoadTransferEngine.ShellLoadMatchesDisplayFilter(lft)) continue;
                                            // Each load is evaluated at the shell centre and the
                                            // values are summed. This is one number per shell, not
                                            // a distribution.
                                            totalLoadKpa += SlabLoadTransferEngine.EvaluateShellLoadRaw(lft, loadX, loadY, loadZ);
                                            loadN++;
                                        }

                                        // Nothing is tinted or printed unless at least one load
                                        // passed the filter.
                                        if (loadN > 0)
                                        {
                                            // Only LoadDisplayMode 2 tints the polygon. In every
                                            // other mode only the number is printed.
                                            if (Shell.LoadDisplayMode == 2)
                                            {
                                                // fill = |q| / (|q| + 1), so the tint strength grows
                                                // with magnitude and never reaches 1, and the sign
                                                // is ignored. Example: q = 3 gives 0.75 and alpha 40
                                                // + 105 = 145. q = 0.5 gives 0.333 and alpha 86.
                                                double fill = Math.Min(1.0, Math.Abs(totalLoadKpa) / Math.Max(1e-6, Math.Abs(totalLoadKpa) + 1.0));
                                                // fill stays below 1 and the int cast truncates, so
                                                // alpha runs from 40 at q = 0 up to at most 179.
                                                // Example: q = 9 gives fill 0.9 and alpha 40 + 126 =
                                                // 166.
                                                int alpha = (int)(40 + 140 * fill);
                                                // The tint colour is fixed at RGB (220, 40, 180)
                                                // whatever the sign of the load, so only its opacity
                                                // varies.
                                                using (var br = new SolidBrush(Color.FromArgb(alpha, 220, 40, 180)))
                                                    planGfx.FillPolygon(br, points_a);
                                            }

                                            // Magnitudes below 1e-12 print as "0". Others are
                                            // rounded to 3 places and trailing zeros are dropped:
                                            // 2.5 gives "2.5", and 1.23456 gives "1.235".
                                            string drawKpa = Math.Abs(totalLoadKpa) < 1e-12
                                                ? "0"
                                                : Math.Round(totalLoadKpa, 3).ToString("0.###");
                                            // Loads, numbers, sections and material all draw
                                            // centred on the same anchor, 10 px above the centre.
                                            // When several are switched on they overlap.
                                            int offset1 = Convert.ToInt32(planGfx.MeasureString(drawKpa, MyFont).Width / 2);
                                            // The load total goes straight to DrawString, while
                                            // shell numbers go through TryDrawLabel.
                                            planGfx.DrawString(drawKpa, MyFont, MyBrush, scrnXa - offset1, scrnYa - 10);
                                        }
                                    }
                                }
                                // Shell numbers also require dense labels to be enabled. Sections
                                // and material do not.
                                if ((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellUniqueNameShow() == 1) & PlanView.PlanVisualStyle.ShowDenseLabels)
                                {
                                    // Draw Numbers
                                    string drawText = shell.ToString();
                                    // Convert.ToInt32 rounds halves to even. Example: a 23 px
                                    // width gives 11.5, which rounds to 12, and a 25 px width
                                    // gives 12.5, which also rounds to 12.
                                    int offset = Convert.ToInt32(planGfx.MeasureString(drawText, MyFont).Width / 2);
                                    // Only shell numbers go through TryDrawLabel, and its return
                                    // value is not used here.
                                    PlanView.PlanVisualStyle.TryDrawLabel(planGfx, drawText, MyFont, MyBrush, scrnXa - offset, scrnYa - 10);
                                }
                                // Section names are shown whenever GetShellSectionsShow is 1,
                                // whatever ShowDenseLabels is.
                                if ((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSectionsShow() == 1))
                                {
                                    // Draw Sections
                                    string drawSect = "";
                                    // A footing (type 4) never has a valid slab, so its name comes
                                    // only from the footing store, looked up by the same section
                                    // index.
                                    if (shLayerValid) drawSect = shLayer.Name;
                                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(shell) == 4)
                                    {
                                        if (MIBEZO.Core.Model.FootingStoreAccess.TryGetFooting(shLayerIdx, out var ft) && ft != null) drawSect = ft.Name;
                                    }
                                    // When neither store supplies a name, drawSect stays empty and
                                    // nothing visible is printed.
                                    int offset = Convert.ToInt32(planGfx.MeasureString(drawSect, MyFont).Width / 2);
                                    planGfx.DrawString(drawSect, MyFont, MyBrush, scrnXa - offset, scrnYa - 10);
                                }
                                if ((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMaterialShow() == 1))
                                {
                                    // Draw Material
                                    string drawMat = "";
                                    // For a floor, the material comes from the slab section's
                                    // MaterialIndex. A failed lookup leaves an empty name.
                                    if (shLayerValid) drawMat = (MaterialStoreAccess.TryGetMaterial(shLayer.MaterialIndex, out var sMat) && sMat != null ? sMat.Name : string.Empty).ToString();
                                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(shell) == 4)
                                    {
                                        // For a footing the slab test above never holds, so this
                                        // is the only source of its material name.
                                        if (MIBEZO.Core.Model.FootingStoreAccess.TryGetFooting(shLayerIdx, out var ftMat) && ftMat != null)
                                        {
                                            int mi = ftMat.MaterialIndex;
                                            // The footing's material name is looked up by its
                                            // MaterialIndex.
                                            drawMat = MaterialStoreAccess.TryGetMaterial(mi, out var fMat) && fMat != null ? fMat.Name : string.Empty;
                                        }
                                    }
                                    int offset = Convert.ToInt32(planGfx.MeasureString(drawMat, MyFont).Width / 2);
                                    planGfx.DrawString(drawMat, MyFont, MyBrush, scrnXa - offset, scrnYa - 10);
                                }

                                // One-way slabs get a double arrow along the span from the shell
                                // centre, one third of the way toward the first axis point, then
                                // mirrored.
                                if ((shLayerValid) && (shLayer.MType == 3) && (shLayer.OneWay == 1))
                                {
                                    // The arrow is centred on the projected shell centre, which
                                    // scrnXa and scrnYa still hold at this point.
                                    scrnX = scrnXa;
                                    scrnY = scrnYa;
                                    // This projection overwrites AmsDraw.Xint and Yint. The centre
                                    // is kept because it was copied into scrnX and scrnY first.
                                    AmsDraw.Get2DCoordinate(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAxisX2(shell, 1), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAxisY2(shell, 1), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAxisZ2(shell, 1));
                                    // The arrow tip lies one third of the way from the centre
                                    // toward the projected axis point. Example: a centre at (100,
                                    // 100) and an axis point at (160, 130) give a tip at (120,
                                    // 110).
                                    scrnX1 = scrnX + (AmsDraw.Xint - scrnX) / 3;
                                    scrnY1 = scrnY + (AmsDraw.Yint - scrnY) / 3;

                                    // The angle is taken in screen coordinates with Y down, so the
                                    // barb direction matches what is drawn.
                                    double eng1 = Math.Atan2(scrnY1 - scrnY, scrnX1 - scrnX);
                                    planGfx.DrawLine(MArrow, scrnX, scrnY, scrnX1, scrnY1);
                                    // One barb per end at 0.5 rad from the shaft, 0.25 × Zoom2d px
                                    // long. Example: Zoom2d 40 gives a 10 px barb.
                                    scrnXb = (int)(scrnX1 - 0.25 * Myglobals.Zoom2d * Math.Cos(eng1 + 0.5));
                                    // Subtracting along eng1 + 0.5 places the barb behind the tip,
                                    // turned 0.5 rad off the shaft. Only one barb is drawn per
                                    // end, so each arrowhead is a single stroke.
                                    scrnYb = (int)(scrnY1 - 0.25 * Myglobals.Zoom2d * Math.Sin(eng1 + 0.5));
                                    planGfx.DrawLine(MArrow, scrnX1, scrnY1, scrnXb, scrnYb);
                                    // This reflects the arrow tip through the centre to draw the
                                    // opposite half.
                                    scrnX1 = scrnX - (scrnX1 - scrnX);
                                    // Example: a tip at (120, 110) mirrored about a centre at
                                    // (100, 100) gives (80, 90).
                                    scrnY1 = scrnY - (scrnY1 - scrnY);
                                    planGfx.DrawLine(MArrow, scrnX, scrnY, scrnX1, scrnY1);
                                    // The mirrored angle differs from eng1 by π, modulo 2π. Each
                                    // barb is therefore turned the same way relative to its own
                                    // shaft.
                                    eng1 = Math.Atan2(scrnY1 - scrnY, scrnX1 - scrnX);
                                    scrnXb = (int)(scrnX1 - 0.25 * Myglobals.Zoom2d * Math.Cos(eng1 + 0.5));
                                    scrnYb = (int)(scrnY1 - 0.25 * Myglobals.Zoom2d * Math.Sin(eng1 + 0.5));
                                    planGfx.DrawLine(MArrow, scrnX1, scrnY1, scrnXb, scrnYb);
                                }

                                // Ribs need a floor shell, SlabInternalRibs set to 1 and
                                // ShowSlabRibs on. Footings never get ribs, and the && chain stops
                                // at the first false test.
                                if ((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(shell) == 1) && (Myglobals.SlabInternalRibs == 1) && PlanView.PlanVisualStyle.ShowSlabRibs)
                                {
                                    // ProType 3 draws one family of ribs along a single direction.
                                    // ProType 4, handled after this block, draws two perpendicular
                                    // families.
                                    if ((shLayerValid) && (shLayer.ProType == 3))
                                    {

                                        // engUZ is in degrees here and only places the rib grid
                                        // origin. It is replaced by a screen-space angle in
                                        // radians further down.
                                        double engUZ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellRotateAngle(shell);
                                        // RibDirection 2 turns the origin shift by 90 degrees, so
                                        // RibsD1 is applied across the other direction.
                                        if (shLayer.RibDirection == 2) engUZ = engUZ + 90;

                                        // The rib grid origin is the shell centre shifted by
                                        // RibsD1. The sin/cos pairing here matches the normal used
                                        // for the rib offsets below.
                                        Xmid = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellRibsD1(shell) * Math.Sin(engUZ * Math.PI / 180);
                                        // Example: RibsD1 0.2 at an angle of 0 degrees gives Xmid
                                        // 0 and Ymid 0.2. At 90 degrees it gives Xmid 0.2 and Ymid
                                        // about 0.
                                        Ymid = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellRibsD1(shell) * Math.Cos(engUZ * Math.PI / 180);
                                        // World to screen: X grows right from startX2d, and Y is
                                        // subtracted because screen Y grows downward.
                                        scrnXa = (float)(Myglobals.startX2d + (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCenterX(shell) + Xmid) * Myglobals.Zoom2d);
                                        // This plain plan mapping ignores Z and adds no extrusion
                                        // offset. The outline in points_a that the ribs are
                                        // clipped against does include that offset.
                                        scrnYa = (float)(Myglobals.startY2d - (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCenterY(shell) + Ymid) * Myglobals.Zoom2d);

                                        // scrnX and scrnY keep the origin, so the next lines can
                                        // measure a third of the way to the axis point from it.
                                        scrnX = scrnXa;
                                        scrnY = scrnYa;
                                        // The axis point gets the same Xmid and Ymid shift as the
                                        // origin, so the shift does not change the direction
                                        // between them.
                                        scrnX1 = (float)(Myglobals.startX2d + (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAxisX2(shell, 1) + Xmid) * Myglobals.Zoom2d);
                                        scrnY1 = (float)(Myglobals.startY2d - (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAxisY2(shell, 1) + Ymid) * Myglobals.Zoom2d);
                                        // Only the direction of this one-third point matters,
                                        // because it feeds nothing but the Atan2 below.
                                        scrnX1 = scrnX + (scrnX1 - scrnX) / 3;
                                        scrnY1 = scrnY + (scrnY1 - scrnY) / 3;

                                        // The rib direction is taken from the screen vector toward
                                        // one third of the way to the first axis point.
                                        // RibDirection 2 turns it by a further quarter turn.
                                        engUZ = Math.Atan2(scrnY1 - scrnY, scrnX1 - scrnX);
                                        if (shLayer.RibDirection == 2) engUZ = engUZ + (Math.PI / 2);
                                        // Spacing1 takes RibSpacing and Length1 takes
                                        // StemWidthatTop. Both are model lengths that the loops
                                        // turn into pixels through Zoom2d.
                                        double Spacing1 = shLayer.RibSpacing;
                                        double Length1 = shLayer.StemWidthatTop;
                                        // Envelope points 1 and 3 give the distance that bounds
                                        // the rib count. The rib loops use the envelope for
                                        // nothing else.
                                        double Length2 = AmsDraw.Length2D(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(shell, 1), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(shell, 1), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(shell, 3), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(shell, 3));
                                        // Ribs are laid out on each side of the origin. cmax ×
                                        // spacing must cover at least half the distance between
                                        // envelope points 1 and 3, plus two spacings. Example:
                                        // distance 10, spacing 0.6 gives (int)8.33 + 2 = 10 ribs
                                        // per side.
                                        int cmax = (int)(Length2 / (2 * Spacing1)) + 2;
                                        // From here on Length2 is no longer the envelope distance.
                                        // It is the half-length of the probe line, 50 model units
                                        // each way, scaled by Zoom2d. It must exceed the slab size
                                        // or the probe will not reach both slab edges.
                                        Length2 = 50;
                                        // This loop lays ribs on the side reached along (−sin,
                                        // cos) from the origin. The loop marked Second mirrors it
                                        // on the other side.
                                        for (int c = 1; c <= cmax; c++)
                                        {
                                            // Each rib gives two parallel lines at its centreline
                                            // c·s − s/2, offset by ± half the stem width along the
                                            // normal (−sin, cos). Example: s = 0.6, w = 0.15, c =
                                            // 1 gives a centre at 0.3 and edges at 0.375 and
                                            // 0.225, times Zoom2d in pixels.
                                            scrnX = (float)(scrnXa - ((Spacing1 * c) - Spacing1 / 2 + Length1 / 2) * Myglobals.Zoom2d * Math.Sin(engUZ));
                                            // scrnX and scrnY are the foot of the rib's outer face
                                            // line, straight across from the origin, and the probe
                                            // runs through this point along engUZ.
                                            scrnY = (float)(scrnYa + ((Spacing1 * c) - Spacing1 / 2 + Length1 / 2) * Myglobals.Zoom2d * Math.Cos(engUZ));
                                            // The probe ends lie ±Length2 × Zoom2d pixels from
                                            // that point along the rib direction. Example: Zoom2d
                                            // 40 puts the ends 2000 px away on each side.
                                            scrnXc = (float)(scrnX + Length2 * Myglobals.Zoom2d * Math.Cos(engUZ));
                                            scrnYc = (float)(scrnY + Length2 * Myglobals.Zoom2d * Math.Sin(engUZ));
                                            scrnXd = (float)(scrnX - Length2 * Myglobals.Zoom2d * Math.Cos(engUZ));
                                            scrnYd = (float)(scrnY - Length2 * Myglobals.Zoom2d * Math.Sin(engUZ));

                                            // c1 counts hits on the outline: 0 means none, 1 means
                                            // the first point is kept, 2 means a second point
                                            // differing from the first was found. An intersection
                                            // at a vertex is reported by both adjacent edges, and
                                            // requiring a different point keeps it from being
                                            // taken as the pair.
                                            int c1 = 0;
                                            // Edge e of the outline runs from points_a[e] to
                                            // points_a[e + 1], so the loop also covers the closing
                                            // edge through slot N + 1.
                                            for (int e = 1; e <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell); e++)
                                            {
                                                // The probe ends are truncated to int before the
                                                // test. The result comes back in
                                                // AmsDraw.INTERSECTION, Xdouble and Ydouble and must
                                                // be read before the next call overwrites it.
                                                AmsDraw.TwoLinesIntersection2DTrim(1, points_a[e].X, points_a[e].Y, points_a[e + 1].X,
                                                    points_a[e + 1].Y, (int)scrnXc, (int)scrnYc, (int)scrnXd, (int)scrnYd);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    // The first hit is kept in scrnX1/scrnY1. Every
                                                    // later hit goes into scrnXb/scrnYb until one of
                                                    // them differs from the first.
                                                    if (c1 == 0)
                                                    {
                                                        c1 = 1;
                                                        scrnX1 = (float)AmsDraw.Xdouble;
                                                        scrnY1 = (float)AmsDraw.Ydouble;
                                                    }
                                                    else
                                                    {
                                                        scrnXb = (float)AmsDraw.Xdouble;
                                                        scrnYb = (float)AmsDraw.Ydouble;
                                                        // A repeat of the first point leaves c1 at 1, so the
                                                        // search moves on to the next edge.
                                                        if ((scrnXb != scrnX1) || (scrnYb != scrnY1)) { c1 = 2; }
                                                    }
                                                }
                                                // Stop at the first distinct pair, so only the first
                                                // two crossings in edge order bound the rib line.
                                                if (c1 == 2)
                                                {
                                                    break;
                                                }
                                            }
                                            // The dashed segment runs from the first crossing to
                                            // the second, so the rib line spans only between two
                                            // edges of the outline.
                                            planGfx.DrawLine(MRebar, scrnX1, scrnY1, scrnXb, scrnYb);

                                            // The inner face of the same rib sits at c·s − s/2 −
                                            // w/2. Example: s = 0.6, w = 0.15 and c = 2 give
                                            // 0.825, while the outer face of that rib lies at
                                            // 0.975.
                                            scrnX = (float)(scrnXa - ((Spacing1 * c) - Spacing1 / 2 - Length1 / 2) * Myglobals.Zoom2d * Math.Sin(engUZ));
                                            scrnY = (float)(scrnYa + ((Spacing1 * c) - Spacing1 / 2 - Length1 / 2) * Myglobals.Zoom2d * Math.Cos(engUZ));
                                            scrnXc = (float)(scrnX + Length2 * Myglobals.Zoom2d * Math.Cos(engUZ));
                                            scrnYc = (float)(scrnY + Length2 * Myglobals.Zoom2d * Math.Sin(engUZ));
                                            scrnXd = (float)(scrnX - Length2 * Myglobals.Zoom2d * Math.Cos(engUZ));
                                            scrnYd = (float)(scrnY - Length2 * Myglobals.Zoom2d * Math.Sin(engUZ));

                                            // c1 is reset because the inner face line runs its own
                                            // search over all edges.
                                            c1 = 0;
                                            for (int e = 1; e <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell); e++)
                                            {
                                                AmsDraw.TwoLinesIntersection2DTrim(1, points_a[e].X, points_a[e].Y, points_a[e + 1].X,
                                                    points_a[e + 1].Y, (int)scrnXc, (int)scrnYc, (int)scrnXd, (int)scrnYd);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    if (c1 == 0)
                                                    {
                                                        c1 = 1;
                                                        scrnX1 = (float)AmsDraw.Xdouble;
                                                        scrnY1 = (float)AmsDraw.Ydouble;
                                                    }
                                                    else
                                                    {
                                                        scrnXb = (float)AmsDraw.Xdouble;
                                                        scrnYb = (float)AmsDraw.Ydouble;
                                                        if ((scrnXb != scrnX1) || (scrnYb != scrnY1)) { c1 = 2; }
                                                    }
                                                }
                                                if (c1 == 2)
                                                {
                                                    break;
                                                }
                                            }
                                            // Each rib is shown as two dashed lines, one for each
                                            // face, so the stem width is visible between them.
                                            planGfx.DrawLine(MRebar, scrnX1, scrnY1, scrnXb, scrnYb);
                                        }

                                        //Second
                                        for (int c = 1; c <= cmax; c++)
                                        {
                                            // Here the signs are flipped, so these ribs mirror the
                                            // first set on the other side of the origin. Together
                                            // the two loops draw up to 2 × cmax ribs.
                                            scrnX = (float)(scrnXa + ((Spacing1 * c) - Spacing1 / 2 + Length1 / 2) * Myglobals.Zoom2d * Math.Sin(engUZ));
                                            scrnY = (float)(scrnYa - ((Spacing1 * c) - Spacing1 / 2 + Length1 / 2) * Myglobals.Zoom2d * Math.Cos(engUZ));
                                            scrnXc = (float)(scrnX + Length2 * Myglobals.Zoom2d * Math.Cos(engUZ));
                                            scrnYc = (float)(scrnY + Length2 * Myglobals.Zoom2d * Math.Sin(engUZ));
                                            scrnXd = (float)(scrnX - Length2 * Myglobals.Zoom2d * Math.Cos(engUZ));
                                            scrnYd = (float)(scrnY - Length2 * Myglobals.Zoom2d * Math.Sin(engUZ));

                                            // c1 is declared per rib in each loop, so no hit count
                                            // carries over from the previous rib.
                                            int c1 = 0;
                                            for (int e = 1; e <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell); e++)
                                            {
                                                AmsDraw.TwoLinesIntersection2DTrim(1, points_a[e].X, points_a[e].Y, points_a[e + 1].X,
                                                    points_a[e + 1].Y, (int)scrnXc, (int)scrnYc, (int)scrnXd, (int)scrnYd);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    if (c1 == 0)
                                                    {
                                                        c1 = 1;
                                                        scrnX1 = (float)AmsDraw.Xdouble;
                                                        scrnY1 = (float)AmsDraw.Ydouble;
                                                    }
                                                    else
                                                    {
                                                        scrnXb = (float)AmsDraw.Xdouble;
                                                        scrnYb = (float)AmsDraw.Ydouble;
                                                        if ((scrnXb != scrnX1) || (scrnYb != scrnY1)) { c1 = 2; }
                                                    }
                                                }
                                                if (c1 == 2)
                                                {
                                                    break;
                                                }
                                            }
                                            planGfx.DrawLine(MRebar, scrnX1, scrnY1, scrnXb, scrnYb);

                                            // This is the inner face of the mirrored rib, w closer
                                            // to the origin than its outer face. Example: s = 0.6,
                                            // w = 0.15 and c = 1 give 0.225 on this side.
                                            scrnX = (float)(scrnXa + ((Spacing1 * c) - Spacing1 / 2 - Length1 / 2) * Myglobals.Zoom2d * Math.Sin(engUZ));
                                            scrnY = (float)(scrnYa - ((Spacing1 * c) - Spacing1 / 2 - Length1 / 2) * Myglobals.Zoom2d * Math.Cos(engUZ));
                                            scrnXc = (float)(scrnX + Length2 * Myglobals.Zoom2d * Math.Cos(engUZ));
                                            scrnYc = (float)(scrnY + Length2 * Myglobals.Zoom2d * Math.Sin(engUZ));
                                            scrnXd = (float)(scrnX - Length2 * Myglobals.Zoom2d * Math.Cos(engUZ));
                                            scrnYd = (float)(scrnY - Length2 * Myglobals.Zoom2d * Math.Sin(engUZ));

                                            // The inner face search starts again with no hits.
                                            c1 = 0;
                                            for (int e = 1; e <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell); e++)
                                            {
                                                AmsDraw.TwoLinesIntersection2DTrim(1, points_a[e].X, points_a[e].Y, points_a[e + 1].X,
                                                    points_a[e + 1].Y, (int)scrnXc, (int)scrnYc, (int)scrnXd, (int)scrnYd);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    if (c1 == 0)
                                                    {
                                                        c1 = 1;
                                                        scrnX1 = (float)AmsDraw.Xdouble;
                                                        scrnY1 = (float)AmsDraw.Ydouble;
                                                    }
                                                    else
                                                    {
                                                        scrnXb = (float)AmsDraw.Xdouble;
                                                        scrnYb = (float)AmsDraw.Ydouble;
                                                        if ((scrnXb != scrnX1) || (scrnYb != scrnY1)) { c1 = 2; }
                                                    }
                                                }
                                                if (c1 == 2)
                                                {
                                                    break;
                                                }
                                            }
                                            planGfx.DrawLine(MRebar, scrnX1, scrnY1, scrnXb, scrnYb);
                                        }
                                    }

                                    // Two-way ribs use the unshifted projected centre, because
                                    // scrnXa is only moved by the one-way rib block above.
                                    if ((shLayerValid) && (shLayer.ProType == 4))
                                    {
                                        //Regular Two-ways ribbed slab

                                        scrnX = scrnXa;
                                        scrnY = scrnYa;
                                        // This projection again writes AmsDraw.Xint and Yint. The
                                        // centre was already copied into scrnX and scrnY, so only
                                        // the axis point is read from them.
                                        AmsDraw.Get2DCoordinate(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAxisX2(shell, 1), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAxisY2(shell, 1), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAxisZ2(shell, 1));
                                        scrnX1 = scrnX + (AmsDraw.Xint - scrnX) / 3;
                                        scrnY1 = scrnY + (AmsDraw.Yint - scrnY) / 3;

                                        // Unlike the one-way block, no RibDirection turn is
                                        // applied here. The first family always follows the axis
                                        // direction, and the second is turned perpendicular
                                        // further down.
                                        double eng1 = Math.Atan2(scrnY1 - scrnY, scrnX1 - scrnX);
                                        // RibSpacing1 sizes the first family, and RibSpacing2 is
                                        // read later for the second.
                                        double Spacing1 = shLayer.RibSpacing1;
                                        double Length1 = shLayer.StemWidthatTop;
                                        double Length2 = AmsDraw.Length2D(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(shell, 1), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(shell, 1), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(shell, 3), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(shell, 3));
                                        // The count uses the same rule as the one-way block: half
                                        // the envelope distance over the spacing, plus two.
                                        int cmax = (int)(Length2 / (2 * Spacing1)) + 2;
                                        // In this block the probe half-length has its own
                                        // variable, so Length2 keeps the envelope distance and can
                                        // size the second rib family at the rotated angle.
                                        double Length3 = 50;
                                        // First family, with ribs on the (−sin, cos) side of the
                                        // centre.
                                        for (int c = 1; c <= cmax; c++)
                                        {
                                            // The int casts snap the probe and the rib ends to
                                            // whole pixels before intersection.
                                            scrnX = (int)(scrnXa - ((Spacing1 * c) - Spacing1 / 2 + Length1 / 2) * Myglobals.Zoom2d * Math.Sin(eng1));
                                            scrnY = (int)(scrnYa + ((Spacing1 * c) - Spacing1 / 2 + Length1 / 2) * Myglobals.Zoom2d * Math.Cos(eng1));
                                            // scrnXc to scrnYd already hold whole-pixel values, so
                                            // the intersection calls take them without further
                                            // casts.
                                            scrnXc = (int)(scrnX + Length3 * Myglobals.Zoom2d * Math.Cos(eng1));
                                            scrnYc = (int)(scrnY + Length3 * Myglobals.Zoom2d * Math.Sin(eng1));
                                            scrnXd = (int)(scrnX - Length3 * Myglobals.Zoom2d * Math.Cos(eng1));
                                            scrnYd = (int)(scrnY - Length3 * Myglobals.Zoom2d * Math.Sin(eng1));

                                            // Each rib's search starts with no hits.
                                            int c1 = 0;
                                            for (int e = 1; e <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell); e++)
                                            {
                                                AmsDraw.TwoLinesIntersection2DTrim(1, points_a[e].X, points_a[e].Y, points_a[e + 1].X,
                                                    points_a[e + 1].Y, scrnXc, scrnYc, scrnXd, scrnYd);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    if (c1 == 0)
                                                    {
                                                        c1 = 1;
                                                        // The intersection points are truncated to int, so
                                                        // the distinct-point test compares whole pixels. Two
                                                        // hits that truncate to the same pixel count as one
                                                        // point.
                                                        scrnX1 = (int)AmsDraw.Xdouble;
                                                        scrnY1 = (int)AmsDraw.Ydouble;
                                                    }
                                                    else
                                                    {
                                                        scrnXb = (int)AmsDraw.Xdouble;
                                                        scrnYb = (int)AmsDraw.Ydouble;
                                                        if ((scrnXb != scrnX1) || (scrnYb != scrnY1)) { c1 = 2; }
                                                    }
                                                }
                                                if (c1 == 2)
                                                {
                                                    break;
                                                }
                                            }
                                            planGfx.DrawLine(MRebar, scrnX1, scrnY1, scrnXb, scrnYb);

                                            // The inner face of the same rib, at c·s − s/2 − w/2
                                            // from the centre.
                                            scrnX = (int)(scrnXa - ((Spacing1 * c) - Spacing1 / 2 - Length1 / 2) * Myglobals.Zoom2d * Math.Sin(eng1));
                                            scrnY = (int)(scrnYa + ((Spacing1 * c) - Spacing1 / 2 - Length1 / 2) * Myglobals.Zoom2d * Math.Cos(eng1));
                                            scrnXc = (int)(scrnX + Length3 * Myglobals.Zoom2d * Math.Cos(eng1));
                                            scrnYc = (int)(scrnY + Length3 * Myglobals.Zoom2d * Math.Sin(eng1));
                                            scrnXd = (int)(scrnX - Length3 * Myglobals.Zoom2d * Math.Cos(eng1));
                                            scrnYd = (int)(scrnY - Length3 * Myglobals.Zoom2d * Math.Sin(eng1));

                                            // The inner face line runs its own edge search.
                                            c1 = 0;
                                            for (int e = 1; e <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell); e++)
                                            {
                                                AmsDraw.TwoLinesIntersection2DTrim(1, points_a[e].X, points_a[e].Y, points_a[e + 1].X,
                                                    points_a[e + 1].Y, scrnXc, scrnYc, scrnXd, scrnYd);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    if (c1 == 0)
                                                    {
                                                        c1 = 1;
                                                        scrnX1 = (int)AmsDraw.Xdouble;
                                                        scrnY1 = (int)AmsDraw.Ydouble;
                                                    }
                                                    else
                                                    {
                                                        scrnXb = (int)AmsDraw.Xdouble;
                                                        scrnYb = (int)AmsDraw.Ydouble;
                                                        if ((scrnXb != scrnX1) || (scrnYb != scrnY1)) { c1 = 2; }
                                                    }
                                                }
                                                if (c1 == 2)
                                                {
                                                    break;
                                                }
                                            }
                                            planGfx.DrawLine(MRebar, scrnX1, scrnY1, scrnXb, scrnYb);
                                        }

                                        //Second
                                        for (int c = 1; c <= cmax; c++)
                                        {
                                            // Mirrored side of the first family, with the signs
                                            // flipped relative to the previous loop.
                                            scrnX = (int)(scrnXa + ((Spacing1 * c) - Spacing1 / 2 + Length1 / 2) * Myglobals.Zoom2d * Math.Sin(eng1));
                                            scrnY = (int)(scrnYa - ((Spacing1 * c) - Spacing1 / 2 + Length1 / 2) * Myglobals.Zoom2d * Math.Cos(eng1));
                                            scrnXc = (int)(scrnX + Length3 * Myglobals.Zoom2d * Math.Cos(eng1));
                                            scrnYc = (int)(scrnY + Length3 * Myglobals.Zoom2d * Math.Sin(eng1));
                                            scrnXd = (int)(scrnX - Length3 * Myglobals.Zoom2d * Math.Cos(eng1));
                                            scrnYd = (int)(scrnY - Length3 * Myglobals.Zoom2d * Math.Sin(eng1));

                                            // Each mirrored rib's search starts with no hits.
                                            int c1 = 0;
                                            for (int e = 1; e <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell); e++)
                                            {
                                                AmsDraw.TwoLinesIntersection2DTrim(1, points_a[e].X, points_a[e].Y, points_a[e + 1].X,
                                                    points_a[e + 1].Y, scrnXc, scrnYc, scrnXd, scrnYd);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    if (c1 == 0)
                                                    {
                                                        c1 = 1;
                                                        scrnX1 = (int)AmsDraw.Xdouble;
                                                        scrnY1 = (int)AmsDraw.Ydouble;
                                                    }
                                                    else
                                                    {
                                                        scrnXb = (int)AmsDraw.Xdouble;
                                                        scrnYb = (int)AmsDraw.Ydouble;
                                                        if ((scrnXb != scrnX1) || (scrnYb != scrnY1)) { c1 = 2; }
                                                    }
                                                }
                                                if (c1 == 2)
                                                {
                                                    break;
                                                }
                                            }
                                            planGfx.DrawLine(MRebar, scrnX1, scrnY1, scrnXb, scrnYb);

                                            // The inner face of the mirrored rib, w closer to the
                                            // centre than its outer face.
                                            scrnX = (int)(scrnXa + ((Spacing1 * c) - Spacing1 / 2 - Length1 / 2) * Myglobals.Zoom2d * Math.Sin(eng1));
                                            scrnY = (int)(scrnYa - ((Spacing1 * c) - Spacing1 / 2 - Length1 / 2) * Myglobals.Zoom2d * Math.Cos(eng1));
                                            scrnXc = (int)(scrnX + Length3 * Myglobals.Zoom2d * Math.Cos(eng1));
                                            scrnYc = (int)(scrnY + Length3 * Myglobals.Zoom2d * Math.Sin(eng1));
                                            scrnXd = (int)(scrnX - Length3 * Myglobals.Zoom2d * Math.Cos(eng1));
                                            scrnYd = (int)(scrnY - Length3 * Myglobals.Zoom2d * Math.Sin(eng1));

                                            // The inner face search starts again from zero hits.
                                            c1 = 0;
                                            for (int e = 1; e <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell); e++)
                                            {
                                                AmsDraw.TwoLinesIntersection2DTrim(1, points_a[e].X, points_a[e].Y, points_a[e + 1].X,
                                                    points_a[e + 1].Y, scrnXc, scrnYc, scrnXd, scrnYd);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    if (c1 == 0)
                                                    {
                                                        c1 = 1;
                                                        scrnX1 = (int)AmsDraw.Xdouble;
                                                        scrnY1 = (int)AmsDraw.Ydouble;
                                                    }
                                                    else
                                                    {
                                                        scrnXb = (int)AmsDraw.Xdouble;
                                                        scrnYb = (int)AmsDraw.Ydouble;
                                                        if ((scrnXb != scrnX1) || (scrnYb != scrnY1)) { c1 = 2; }
                                                    }
                                                }
                                                if (c1 == 2)
                                                {
                                                    break;
                                                }
                                            }
                                            planGfx.DrawLine(MRebar, scrnX1, scrnY1, scrnXb, scrnYb);
                                        }


                                        // The second family runs perpendicular to the first: the
                                        // angle is turned by π/2 and RibSpacing2 is used.
                                        eng1 = eng1 + (Math.PI / 2);
                                        Spacing1 = shLayer.RibSpacing2;
                                        // Both families use the same StemWidthatTop; only the
                                        // spacing differs between them.
                                        Length1 = shLayer.StemWidthatTop;


                                        // The rib count is recomputed from the envelope distance
                                        // with RibSpacing2. The perpendicular family can have a
                                        // different count from the first.
                                        cmax = (int)(Length2 / (2 * Spacing1)) + 2;
                                        // Second family, with ribs on the (−sin, cos) side of the
                                        // centre along the turned angle.
                                        for (int c = 1; c <= cmax; c++)
                                        {
                                            // With eng1 now a quarter turn further on, these
                                            // probes run perpendicular to the lines of the first
                                            // family. Example: a first family running along the
                                            // screen X axis gives a second family running along Y.
                                            scrnX = (int)(scrnXa - ((Spacing1 * c) - Spacing1 / 2 + Length1 / 2) * Myglobals.Zoom2d * Math.Sin(eng1));
                                            scrnY = (int)(scrnYa + ((Spacing1 * c) - Spacing1 / 2 + Length1 / 2) * Myglobals.Zoom2d * Math.Cos(eng1));
                                            scrnXc = (int)(scrnX + Length3 * Myglobals.Zoom2d * Math.Cos(eng1));
                                            scrnYc = (int)(scrnY + Length3 * Myglobals.Zoom2d * Math.Sin(eng1));
                                            scrnXd = (int)(scrnX - Length3 * Myglobals.Zoom2d * Math.Cos(eng1));
                                            scrnYd = (int)(scrnY - Length3 * Myglobals.Zoom2d * Math.Sin(eng1));

                                            // This search starts with no hits for the outer face
                                            // of the rib.
                                            int c1 = 0;
                                            for (int e = 1; e <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell); e++)
                                            {
                                                AmsDraw.TwoLinesIntersection2DTrim(1, points_a[e].X, points_a[e].Y, points_a[e + 1].X,
                                                    points_a[e + 1].Y, scrnXc, scrnYc, scrnXd, scrnYd);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    if (c1 == 0)
                                                    {
                                                        c1 = 1;
                                                        scrnX1 = (int)AmsDraw.Xdouble;
                                                        scrnY1 = (int)AmsDraw.Ydouble;
                                                    }
                                                    else
                                                    {
                                                        scrnXb = (int)AmsDraw.Xdouble;
                                                        scrnYb = (int)AmsDraw.Ydouble;
                                                        if ((scrnXb != scrnX1) || (scrnYb != scrnY1)) { c1 = 2; }
                                                    }
                                                }
                                                if (c1 == 2)
                                                {
                                                    break;
                                                }
                                            }
                                            planGfx.DrawLine(MRebar, scrnX1, scrnY1, scrnXb, scrnYb);

                                            // The inner face of this second-family rib, at c·s −
                                            // s/2 − w/2 with the RibSpacing2 spacing.
                                            scrnX = (int)(scrnXa - ((Spacing1 * c) - Spacing1 / 2 - Length1 / 2) * Myglobals.Zoom2d * Math.Sin(eng1));
                                            scrnY = (int)(scrnYa + ((Spacing1 * c) - Spacing1 / 2 - Length1 / 2) * Myglobals.Zoom2d * Math.Cos(eng1));
                                            scrnXc = (int)(scrnX + Length3 * Myglobals.Zoom2d * Math.Cos(eng1));
                                            scrnYc = (int)(scrnY + Length3 * Myglobals.Zoom2d * Math.Sin(eng1));
                                            scrnXd = (int)(scrnX - Length3 * Myglobals.Zoom2d * Math.Cos(eng1));
                                            scrnYd = (int)(scrnY - Length3 * Myglobals.Zoom2d * Math.Sin(eng1));

                                            // The inner face search starts again.
                                            c1 = 0;
                                            for (int e = 1; e <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell); e++)
                                            {
                                                AmsDraw.TwoLinesIntersection2DTrim(1, points_a[e].X, points_a[e].Y, points_a[e + 1].X,
                                                    points_a[e + 1].Y, scrnXc, scrnYc, scrnXd, scrnYd);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    if (c1 == 0)
                                                    {
                                                        c1 = 1;
                                                        scrnX1 = (int)AmsDraw.Xdouble;
                                                        scrnY1 = (int)AmsDraw.Ydouble;
                                                    }
                                                    else
                                                    {
                                                        scrnXb = (int)AmsDraw.Xdouble;
                                                        scrnYb = (int)AmsDraw.Ydouble;
                                                        if ((scrnXb != scrnX1) || (scrnYb != scrnY1)) { c1 = 2; }
                                                    }
                                                }
                                                if (c1 == 2)
                                                {
                                                    break;
                                                }
                                            }
                                            planGfx.DrawLine(MRebar, scrnX1, scrnY1, scrnXb, scrnYb);
                                        }

                                        //Second
                                        for (int c = 1; c <= cmax; c++)
                                        {
                                            // Mirrored side of the second family. After this loop
                                            // each family has up to 2 × cmax ribs, with cmax
                                            // computed for each family from its own spacing.
                                            scrnX = (int)(scrnXa + ((Spacing1 * c) - Spacing1 / 2 + Length1 / 2) * Myglobals.Zoom2d * Math.Sin(eng1));
                                            scrnY = (int)(scrnYa - ((Spacing1 * c) - Spacing1 / 2 + Length1 / 2) * Myglobals.Zoom2d * Math.Cos(eng1));
                                            scrnXc = (int)(scrnX + Length3 * Myglobals.Zoom2d * Math.Cos(eng1));
                                            scrnYc = (int)(scrnY + Length3 * Myglobals.Zoom2d * Math.Sin(eng1));
                                            scrnXd = (int)(scrnX - Length3 * Myglobals.Zoom2d * Math.Cos(eng1));
                                            scrnYd = (int)(scrnY - Length3 * Myglobals.Zoom2d * Math.Sin(eng1));

                                            // This search starts with no hits for the mirrored
                                            // rib.
                                            int c1 = 0;
                                            for (int e = 1; e <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell); e++)
                                            {
                                                AmsDraw.TwoLinesIntersection2DTrim(1, points_a[e].X, points_a[e].Y, points_a[e + 1].X,
                                                    points_a[e + 1].Y, scrnXc, scrnYc, scrnXd, scrnYd);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    if (c1 == 0)
                                                    {
                                                        c1 = 1;
                                                        scrnX1 = (int)AmsDraw.Xdouble;
                                                        scrnY1 = (int)AmsDraw.Ydouble;
                                                    }
                                                    else
                                                    {
                                                        scrnXb = (int)AmsDraw.Xdouble;
                                                        scrnYb = (int)AmsDraw.Ydouble;
                                                        if ((scrnXb != scrnX1) || (scrnYb != scrnY1)) { c1 = 2; }
                                                    }
                                                }
                                                if (c1 == 2)
                                                {
                                                    break;
                                                }
                                            }
                                            planGfx.DrawLine(MRebar, scrnX1, scrnY1, scrnXb, scrnYb);

                                            // The inner face of the mirrored second-family rib.
                                            // This is the last rib line drawn for the shell.
                                            scrnX = (int)(scrnXa + ((Spacing1 * c) - Spacing1 / 2 - Length1 / 2) * Myglobals.Zoom2d * Math.Sin(eng1));
                                            scrnY = (int)(scrnYa - ((Spacing1 * c) - Spacing1 / 2 - Length1 / 2) * Myglobals.Zoom2d * Math.Cos(eng1));
                                            scrnXc = (int)(scrnX + Length3 * Myglobals.Zoom2d * Math.Cos(eng1));
                                            scrnYc = (int)(scrnY + Length3 * Myglobals.Zoom2d * Math.Sin(eng1));
                                            scrnXd = (int)(scrnX - Length3 * Myglobals.Zoom2d * Math.Cos(eng1));
                                            scrnYd = (int)(scrnY - Length3 * Myglobals.Zoom2d * Math.Sin(eng1));

                                            // The final inner face search starts from zero hits.
                                            c1 = 0;
                                            for (int e = 1; e <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell); e++)
                                            {
                                                AmsDraw.TwoLinesIntersection2DTrim(1, points_a[e].X, points_a[e].Y, points_a[e + 1].X,
                                                    points_a[e + 1].Y, scrnXc, scrnYc, scrnXd, scrnYd);
                                                if (AmsDraw.INTERSECTION == 1)
                                                {
                                                    if (c1 == 0)
                                                    {
                                                        c1 = 1;
                                                        scrnX1 = (int)AmsDraw.Xdouble;
                                                        scrnY1 = (int)AmsDraw.Ydouble;
                                                    }
                                                    else
                                                    {
                                                        scrnXb = (int)AmsDraw.Xdouble;
                                                        scrnYb = (int)AmsDraw.Ydouble;
                                                        if ((scrnXb != scrnX1) || (scrnYb != scrnY1)) { c1 = 2; }
                                                    }
                                                }
                                                if (c1 == 2)
                                                {
                                                    break;
                                                }
                                            }
                                            planGfx.DrawLine(MRebar, scrnX1, scrnY1, scrnXb, scrnYb);
                                        }
                                    }
                                }
                            }
                            //End Of Slab
                        }
                        // Walls are tested separately from the slab and footing branch above. Any
                        // shell that passed the type, view and visibility filters reaches this
                        // test.
                        if ((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(shell) == 2) | (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(shell) == 3))
                        {
                            // Starting at −1000000 lets the first joint's Z replace the value.
                            double Xmax = -1000000;
                            // x1_a to y2_a hold the two chosen joints in display pixels, and x1w
                            // to y2w hold the same joints in model coordinates.
                            int x1_a = 0;
                            int y1_a = 0;
                            int x2_a = 0;
                            int y2_a = 0;
                            // wallJoints moves from 0 to 1 to 2 as the first and second level
                            // joints are found. Once it reaches 2, neither branch matches again.
                            int wallJoints = 0;
                            // Mat is the wall section index, used for the thickness, the section
                            // name and the material.
                            int Mat = 0;
                            double x1w = 0;
                            double y1w = 0;
                            double x2w = 0;
                            double y2w = 0;

                            // Xmax collects the highest joint Z of the wall. The wall is drawn
                            // only on the storey its top lies on.
                            for (u = 1; u <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell); u++)
                            {
                                if (Xmax < MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(shell, u))) Xmax = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(shell, u));
                            }
                            // Example: with a tollerance of 0.01 and the storey at 3.0, a wall
                            // whose highest joint is at 3.005 is drawn, and a wall whose top is at
                            // 6.0 is not.
                            if (Math.Abs(Xmax - levelValue[Myglobals.SelectedStory]) <= tollerance)
                            {
                                // The first two joints lying at the storey level define the wall
                                // line. Any later joints at that level are ignored once wallJoints
                                // reaches 2.
                                for (int jx1 = 1; jx1 <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell); jx1++)
                                {
                                    // Joint numbers start at 1, which is why UDispAll is indexed
                                    // with i1 − 1 below.
                                    int i1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(shell, jx1);

                                    if ((Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(i1) - levelValue[Myglobals.SelectedStory]) <= tollerance) & (wallJoints == 0))
                                    {
                                        x1_a = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay2dX(i1);
                                        y1_a = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay2dY(i1);
                                        x1w = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(i1);
                                        y1w = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(i1);
                                        // Displacements shift only the model coordinates x1w and
                                        // y1w. The display coordinates x1_a and y1_a stay
                                        // undeformed.
                                        if ((Myglobals.IfAnalysis == 1) & (Myglobals.DrawDiagram == 3) & (Myglobals.TahreekMaskat2d == 0))
                                        {
                                            // Rows 0 and 1 of column i1 − 1 are scaled by
                                            // DeformationScale. The third component is passed as 0
                                            // and its result is discarded.
                                            AnalysisModel.ScaleDeformedOffset(Globals.UDispAll[0, i1 - 1], Globals.UDispAll[1, i1 - 1], 0, Myglobals.DeformationScale, out var ddx, out var ddy, out _);
                                            x1w += ddx;
                                            y1w += ddy;
                                        }
                                        wallJoints = 1;
                                    }
                                    else if ((Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(i1) - levelValue[Myglobals.SelectedStory]) <= tollerance) & (wallJoints == 1))
                                    {
                                        // The second joint found at the storey level becomes the
                                        // far end of the wall line.
                                        x2_a = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay2dX(i1);
                                        y2_a = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay2dY(i1);
                                        x2w = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(i1);
                                        y2w = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(i1);
                                        if ((Myglobals.IfAnalysis == 1) & (Myglobals.DrawDiagram == 3) & (Myglobals.TahreekMaskat2d == 0))
                                        {
                                            AnalysisModel.ScaleDeformedOffset(Globals.UDispAll[0, i1 - 1], Globals.UDispAll[1, i1 - 1], 0, Myglobals.DeformationScale, out var ddx, out var ddy, out _);
                                            x2w += ddx;
                                            y2w += ddy;
                                        }
                                        wallJoints = 2;
                                    }

                                }

                                // The screen line uses display coordinates, unchanged by any
                                // displacement. It serves as the centreline, the drag handle
                                // positions and the label anchor.
                                scrnX = x1_a;
                                // scrnX to scrnY1 are overwritten here and read again by the drag
                                // handles below.
                                scrnY = y1_a;
                                scrnX1 = x2_a;
                                scrnY1 = y2_a;

                                // The midpoint of the wall line anchors all wall labels.
                                float scrnA = (scrnX + scrnX1) / 2;
                                float scrnB = (scrnY + scrnY1) / 2;

                                // This replaces the black pen for the rest of the method. The grey
                                // centreline and the handle triangles below both use it.
                                blackPen = new Pen(Color.Gray, 1f);

                                // The grey centreline is drawn in every diagram mode. The thick
                                // outline and fills below appear only when DrawDiagram is 0.
                                planGfx.DrawLine(blackPen, scrnX, scrnY, scrnX1, scrnY1);

                                Mat = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSection(shell);
                                if ((Myglobals.DrawDiagram == 0))
                                {
                                    // If the wall section is not found, the thickness stays 0, so
                                    // halfDx and halfDy are 0 and the outline collapses onto the
                                    // wall line. Mitring is also skipped, because it needs a
                                    // positive thickness.
                                    double wallThk = 0;
                                    if (MIBEZO.Core.Model.WallStoreAccess.TryGetWall(Mat, out var wMat) && wMat != null) wallThk = wMat.Thickness;
                                    // The outline is offset by half the thickness along the left
                                    // normal (−sin, cos). Example: a wall along +X with thickness
                                    // 0.3 gives left at y + 0.15 and right at y − 0.15. A wall
                                    // along +Y gives left at x − 0.15 and right at x + 0.15.
                                    double theta = Math.Atan2(y2w - y1w, x2w - x1w);
                                    double halfDy = wallThk * Math.Cos(theta) / 2.0;
                                    double halfDx = wallThk * Math.Sin(theta) / 2.0;
                                    double left1X = x1w - halfDx;
                                    double left1Y = y1w + halfDy;
                                    double right1X = x1w + halfDx;
                                    double right1Y = y1w - halfDy;
                                    double right2X = x2w + halfDx;
                                    double right2Y = y2w - halfDy;
                                    double left2X = x2w - halfDx;
                                    double left2Y = y2w + halfDy;

                                    // miterA and miterB record which ends took mitred corners, so
                                    // the cap line at such an end can be left out when drawing.
                                    bool miterA = false;
                                    bool miterB = false;
                                    // Corners are mitred only when merging is on, the wall has
                                    // thickness and TahreekMaskat2d is 0. Otherwise the plain
                                    // rectangular ends stay.
                                    if (Myglobals.MergeArchWallCorners == 1 && wallThk > 0 && Myglobals.TahreekMaskat2d == 0)
                                    {
                                        // Each face is offset by half the thickness from the wall
                                        // line, the same distance as halfDx and halfDy above.
                                        double offsetW = wallThk * 0.5;
                                        // This must stay equal to the value passed to
                                        // FillShearWallJoinCores after the loop, so the mitres and
                                        // the core fills agree.
                                        const double planElevW = 0.05;
                                        // The mitre search works at the selected storey level, and
                                        // the same level is passed to FillShearWallJoinCores after
                                        // the shell loop.
                                        double zCutW = levelValue[Myglobals.SelectedStory];
                                        // true asks for the start end (x1w, y1w) and false for the
                                        // far end. On success the corner points replace the plain
                                        // perpendicular ones.
                                        if (TryMiterShearWallJoint(shell, true, x1w, y1w, x2w, y2w, offsetW, zCutW, planElevW, out var startLeftX, out var startLeftY, out var startRightX, out var startRightY))
                                        {
                                            left1X = startLeftX;
                                            left1Y = startLeftY;
                                            right1X = startRightX;
                                            right1Y = startRightY;
                                            miterA = true;
                                        }
                                        if (TryMiterShearWallJoint(shell, false, x1w, y1w, x2w, y2w, offsetW, zCutW, planElevW, out var endLeftX, out var endLeftY, out var endRightX, out var endRightY))
                                        {
                                            left2X = endLeftX;
                                            left2Y = endLeftY;
                                            right2X = endRightX;
                                            right2Y = endRightY;
                                            miterB = true;
                                        }
                                    }

                                    // Drawing writes the wall outline back into the shell's shape
                                    // points, in world and screen coordinates. The order is left1,
                                    // right1, right2, left2, which gives a closed quad: the end
                                    // caps are edges 1–2 and 3–4, and the long sides are 2–3 and
                                    // 4–1.
                                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellShapePointNumber(shell, 4);
                                    // Shape point 1 is left1, point 2 is right1, point 3 is right2
                                    // and point 4 is left2, all in model coordinates. Their screen
                                    // coordinates are set from them in the loop below.
                                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellShapePointXR(shell, 1, left1X);
                                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellShapePointYR(shell, 1, left1Y);
                                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellShapePointXR(shell, 2, right1X);
                                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellShapePointYR(shell, 2, right1Y);
                                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellShapePointXR(shell, 3, right2X);
                                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellShapePointYR(shell, 3, right2Y);
                                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellShapePointXR(shell, 4, left2X);
                                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellShapePointYR(shell, 4, left2Y);
                                    // Slots 1..4 hold the corners and slot 5 repeats corner 1 to
                                    // close the outline.
                                    var pointsWall = new PointF[6];
                                    for (int pt = 1; pt <= 4; pt++)
                                    {
                                        // Each stored corner maps to screen as startX2d + X ×
                                        // Zoom2d and startY2d − Y × Zoom2d. Example: startX2d 100,
                                        // X 2.5 and Zoom2d 40 give 200 px.
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellShapePointX2D(shell, pt, (float)(Myglobals.startX2d + MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellShapePointXR(shell, pt) * Myglobals.Zoom2d));
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellShapePointY2D(shell, pt, (float)(Myglobals.startY2d - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellShapePointYR(shell, pt) * Myglobals.Zoom2d));
                                        // The screen corners are read back from the shell, so
                                        // pointsWall holds exactly what was stored.
                                        pointsWall[pt].X = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellShapePointX2D(shell, pt);
                                        pointsWall[pt].Y = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellShapePointY2D(shell, pt);
                                    }
                                    pointsWall[5].X = pointsWall[1].X;
                                    pointsWall[5].Y = pointsWall[1].Y;
                                    // Slot 0 also repeats corner 1, so whole-array fills add no stray vertex.
                                    pointsWall[0] = pointsWall[1];
                                    // This check comes after the shape points are stored.
                                    // Off-screen walls still get updated geometry but skip fills,
                                    // selection, handles and labels.
                                    if (!PlanViewportBounds.PointsAabbVisible(pointsWall, 4)) continue;
                                    // A wall counts as selected when it is selected as a whole or
                                    // when any of its edges is selected.
                                    bool wallSelected = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSelected(shell) == 1;
                                    // Unlike the slab test, this edge scan runs even when the
                                    // whole wall is already selected. The break ends it at the
                                    // first selected edge.
                                    for (int j = 1; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shell); j++)
                                    {
                                        if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSelectedLine(shell, j) == 1) { wallSelected = true; break; }
                                    }
                                    // WallEdgePen takes the selection flag, so a selected wall
                                    // uses its selected edge style on every side drawn.
                                    Pen wallPen = PlanView.PlanVisualStyle.WallEdgePen(wallSelected, 1f);
                                    // A mitred end has its cap line left out, so walls joined at a
                                    // corner show no seam across the joint. The two long sides are
                                    // always drawn.
                                    if (!miterA) planGfx.DrawLine(wallPen, pointsWall[1].X, pointsWall[1].Y, pointsWall[2].X, pointsWall[2].Y);
                                    // Side 2–3 joins right1 to right2, and side 1–4 joins left1 to
                                    // left2. These long faces never depend on mitring.
                                    planGfx.DrawLine(wallPen, pointsWall[2].X, pointsWall[2].Y, pointsWall[3].X, pointsWall[3].Y);
                                    if (!miterB) planGfx.DrawLine(wallPen, pointsWall[3].X, pointsWall[3].Y, pointsWall[4].X, pointsWall[4].Y);
                                    planGfx.DrawLine(wallPen, pointsWall[1].X, pointsWall[1].Y, pointsWall[4].X, pointsWall[4].Y);
                                    // Group colouring replaces the default fill. Neither path
                                    // draws extra edges, because the outline was already drawn
                                    // above.
                                    if ((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellGroupNUM(shell) > 0) & (Myglobals.ColorbyGroups == 1))
                                    {
                                        GroupC = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellGroupIN(shell, 1);
                                        u = GroupsElements.ColorR[GroupC];
                                        number = GroupsElements.ColorG[GroupC];
                                        h = GroupsElements.ColorB[GroupC];
                                        using (var bWgrp = new SolidBrush(Color.FromArgb(Transparency, u, number, h)))
                                            planGfx.FillPolygon(bWgrp, pointsWall);
                                    }
                                    else
                                    {
                                        // The fast wall fill takes no transparency, unlike the
                                        // other two wall fills.
                                        if (Myglobals.TahreekMaskat2d == 1)
                                            PlanView.PlanVisualStyle.FillWallPanFast(planGfx, pointsWall);
                                        else
                                        {
                                            planGfx.FillPolygon(PlanView.PlanVisualStyle.CreateWallFillBrush(Transparency), pointsWall);
                                            // Wall hatching follows the same ShowSlabRibs switch
                                            // as slab hatching.
                                            if (PlanView.PlanVisualStyle.ShowSlabRibs)
                                                PlanView.PlanVisualStyle.FillHatch(planGfx, PlanView.PlanVisualStyle.CreateWallHatchBrush(), pointsWall);
                                        }
                                    }
                                    // The blink suppression hides the selection overlay, but not
                                    // the selected edge pen chosen above.
                                    if ((wallSelected || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSelected(shell) == 1) && !Myglobals.SuppressShellSelectionForPropBlink(shell))
                                    {
                                        using (var selFillW = new SolidBrush(PlanView.PlanVisualStyle.SelectionFill))
                                            planGfx.FillPolygon(selFillW, pointsWall);
                                        using (var selPenW = Myglobals.IsShellPropHighlightVisible(shell)
                                            ? PlanView.PlanVisualStyle.SelectionActivePen(4f)
                                            : PlanView.PlanVisualStyle.SelectionOutlinePen(2.5f))
                                        {
                                            // The selection outline follows the same cap rule as
                                            // the plain outline.
                                            if (!miterA) planGfx.DrawLine(selPenW, pointsWall[1].X, pointsWall[1].Y, pointsWall[2].X, pointsWall[2].Y);
                                            planGfx.DrawLine(selPenW, pointsWall[2].X, pointsWall[2].Y, pointsWall[3].X, pointsWall[3].Y);
                                            if (!miterB) planGfx.DrawLine(selPenW, pointsWall[3].X, pointsWall[3].Y, pointsWall[4].X, pointsWall[4].Y);
                                            planGfx.DrawLine(selPenW, pointsWall[1].X, pointsWall[1].Y, pointsWall[4].X, pointsWall[4].Y);
                                        }
                                    }

                                    // wallElmBase and wallStoryBase follow the same rule as the
                                    // slab offsets: they are skipped in state 5, with
                                    // ExtrudedShell off, or with TahreekMaskat2d 1.
                                    int wallElmBase = 0;
                                    int wallStoryBase = 0;
                                    // These offsets apply only to the edge release overlay. The
                                    // wall outline above is not shifted.
                                    if (!(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSelected(shell) == 5) & (Myglobals.ExtrudedShell == 1) & (Myglobals.TahreekMaskat2d == 0))
                                    {
                                        wallElmBase = (int)(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellDX(shell) * Myglobals.Zoom2d);
                                        wallStoryBase = (int)(-MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellDY(shell) * Myglobals.Zoom2d);
                                    }

                                    // The wall's edge releases and selected edges are drawn last
                                    // in this block, over the fill and the selection overlay.
                                    DrawShellEdgeReleaseAndSelectionPlan(planGfx, shell, wallElmBase, wallStoryBase);
                                }

                                //Draw Drag
                                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSelected(shell) == 5)
                                {
                                    // A wall in state 5 that passed the level test gets drag
                                    // handles whatever DrawDiagram is: a square at each end of the
                                    // wall line and a triangle at its midpoint.
                                    var mColor = Color.FromName("Blue");
                                    Brush MyBrush1 = new SolidBrush(mColor);
                                    Pen MyPen1 = new Pen(Color.Black, 1f);
                                    // The squares are 6 px and centred on each end of the wall
                                    // line, as for slabs.
                                    h = 6;
                                    planGfx.FillRectangle(MyBrush1, scrnX - h / 2, scrnY - h / 2, h, h);
                                    planGfx.DrawRectangle(MyPen1, scrnX - h / 2, scrnY - h / 2, h, h);
                                    planGfx.FillRectangle(MyBrush1, scrnX1 - h / 2, scrnY1 - h / 2, h, h);
                                    planGfx.DrawRectangle(MyPen1, scrnX1 - h / 2, scrnY1 - h / 2, h, h);


                                    // This is the same 9 px triangle as the slab handles. Its
                                    // outline uses blackPen, which now holds the grey pen.
                                    h = 9;
                                    float triangleX = (scrnX + scrnX1) / 2;
                                    float triangleY = (scrnY + scrnY1) / 2;
                                    PointF[] points = new PointF[4];
                                    points[0].X = triangleX - h / 2;
                                    points[0].Y = triangleY + h / 3;
                                    points[1].X = triangleX + h / 2;
                                    points[1].Y = triangleY + h / 3;
                                    points[2].X = triangleX;
                                    points[2].Y = triangleY - 2 * h / 3;
                                    points[3] = points[0];
                                    planGfx.FillPolygon(MyBrush1, points);
                                    planGfx.DrawLine(blackPen, points[0].X, points[0].Y, points[1].X, points[1].Y);
                                    planGfx.DrawLine(blackPen, points[1].X, points[1].Y, points[2].X, points[2].Y);
                                    planGfx.DrawLine(blackPen, points[2].X, points[2].Y, points[3].X, points[3].Y);

                                }

                                // Like slab labels, wall labels stack on one anchor, and shell
                                // numbers again also require ShowDenseLabels.
                                if ((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellUniqueNameShow() == 1) & PlanView.PlanVisualStyle.ShowDenseLabels)
                                {
                                    // Draw Numbers
                                    string drawText = shell.ToString();
                                    int offset = Convert.ToInt32(planGfx.MeasureString(drawText, MyFont).Width / 2);
                                    // Wall labels are centred on the wall midpoint, 10 px above
                                    // it.
                                    PlanView.PlanVisualStyle.TryDrawLabel(planGfx, drawText, MyFont, MyBrush, scrnA - offset, scrnB - 10);

                                }
                                if ((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSectionsShow() == 1))
                                {
                                    // Draw Sections
                                    string drawText = shell.ToString();
                                    // If the wall section is not found, the shell number is shown
                                    // instead.
                                    if (MIBEZO.Core.Model.WallStoreAccess.TryGetWall(Mat, out var wMatShow) && wMatShow != null) drawText = wMatShow.Name.ToString();
                                    // The name is centred by half its measured width, as for the
                                    // other labels.
                                    int offset = Convert.ToInt32(planGfx.MeasureString(drawText, MyFont).Width / 2);
                                    planGfx.DrawString(drawText, MyFont, MyBrush, scrnA - offset, scrnB - 10);

                                }
                                if ((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMaterialShow() == 1))
                                {
                                    // Draw Material
                                    int mi = 0;
                                    // mKey starts from the lookup at index 0 and is replaced when
                                    // the wall section is found. Without a section it keeps the
                                    // result of that first lookup, or an empty string.
                                    string mKey = MaterialStoreAccess.TryGetMaterial(mi, out var mw) && mw != null ? mw.Name : string.Empty;
                                    if (MIBEZO.Core.Model.WallStoreAccess.TryGetWall(Mat, out var wMat) && wMat != null)
                                    {
                                        mi = wMat.MaterialIndex;
                                        mKey = (MaterialStoreAccess.TryGetMaterial(mi, out var mm) && mm != null ? mm.Name : string.Empty).ToString();
                                    }
                                    int offset = Convert.ToInt32(planGfx.MeasureString(mKey, MyFont).Width / 2);
                                    // The material name is printed at the same midpoint anchor as
                                    // the number and the section.
                                    planGfx.DrawString(mKey, MyFont, MyBrush, scrnA - offset, scrnB - 10);
                                }
                            }
                        }
                    }
                }
            }

            // This runs after every shell, so the joint cores paint over the wall ends that meet
            // there. The conditions repeat those for mitring, plus wall visibility. The 0.05 must
            // match planElevW above.
            if (Myglobals.MergeArchWallCorners == 1 && Myglobals.NotInVeiwWall == 0 && Myglobals.DrawDiagram == 0 && Myglobals.TahreekMaskat2d == 0)
                FillShearWallJoinCores(planGfx, Transparency, levelValue[Myglobals.SelectedStory], 0.05);
        } // edn sub
    }
}
