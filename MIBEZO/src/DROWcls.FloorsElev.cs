/*
 * Paints the shells that meet the selected elevation plane onto the elevation base image. It first
 * builds that plane from the elevation's stored points and then tests every shell's joints against
 * it. A shell with only some joints on the plane is cut by it and is drawn as a thick strip or a
 * thin line. A shell with all its joints on the plane is drawn face-on as a closed polygon. Along
 * the way it writes each shell's elevation membership and cut-shape points back through
 * StructuralModelAnalysisBridge, then adds selection markers and optional number, section and
 * material labels at the centroid of the on-plane joints.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using MIBEZO.Core.Model;
using MIBEZO.Classes;

namespace MIBEZO
{
    internal partial class DROWcls
    {
        /// <summary>
        /// Elevation canvas paint: draws the shells lying in the selected elevation plane onto the base elevation image, with selection markers and optional labels.
        /// </summary>
        public void DrawFloorELEV()
        {
            // Group colour components. They are overwritten whenever a shell's first group
            // supplies a colour, so they only hold the last group used.
            int COLR = 0;
            int COLG = 0;
            int COLB = 0;
            // Alpha for group-coloured fills. For example, transparencyDegreeS 3 gives 10 + 90 =
            // 100. Color.FromArgb accepts alpha only in 0–255, so degrees 0 to 8 keep the value
            // valid.
            int colorT = 10 + 30 * Myglobals.transparencyDegreeS;
            // Everything below draws onto the graphics of the elevation's base image, so shapes
            // painted later cover earlier ones.
            Graphics e2D = Classes.ElevationView.ElevVisualStyle.FromElevImage(Classes.ViewHosting.ViewRenderTargets.ElevBaseOr(F).Image);
            using (var fonD = new Font("Tahoma", 11f, FontStyle.Regular, GraphicsUnit.Pixel))
            using (var tB = new SolidBrush(Color.Black))
            using (var wireBlack = new Pen(Color.Black, 1f))
            {
                // Points 1 and 2 of the selected elevation are the first two points that define
                // its plane; elevation points are indexed from 1.
                double jX1 = Myglobals.elevPointX[Myglobals.Selectedelev, 1];
                double jY1 = Myglobals.elevPointY[Myglobals.Selectedelev, 1];
                double jZ1 = Myglobals.elevPointZ[Myglobals.Selectedelev, 1];
                double jX2 = Myglobals.elevPointX[Myglobals.Selectedelev, 2];
                double jY2 = Myglobals.elevPointY[Myglobals.Selectedelev, 2];
                double jZ2 = Myglobals.elevPointZ[Myglobals.Selectedelev, 2];
                // The third plane point starts at zero and is filled by the scan below; if the
                // scan never runs, it stays at the origin.
                double jX3 = 0;
                double jY3 = 0;
                double jZ3 = 0;

                // Scans the remaining elevation points for a third point that is usable for the
                // plane. When no point meets the test, the last point read is kept.
                for (int j = 3; j <= Myglobals.elevPointNumbers[Myglobals.Selectedelev]; j++)
                {
                    // A point with the same plan position as point 1 would give a degenerate
                    // plane, so it is skipped.
                    if (Myglobals.elevPointX[Myglobals.Selectedelev, j] == jX1 && Myglobals.elevPointY[Myglobals.Selectedelev, j] == jY1)
                        continue;
                    jX3 = Myglobals.elevPointX[Myglobals.Selectedelev, j];
                    jY3 = Myglobals.elevPointY[Myglobals.Selectedelev, j];
                    jZ3 = Myglobals.elevPointZ[Myglobals.Selectedelev, j];
                    // The candidate is accepted only when all three coordinates are non-zero and
                    // it lies at least 1 unit from point 2 in plan. The single & evaluates every
                    // term, so the distance is computed even when a coordinate is zero.
                    if (jX3 != 0 & jY3 != 0 & jZ3 != 0 & Math.Sqrt(Math.Pow(jX3 - jX2, 2) + Math.Pow(jY3 - jY2, 2)) >= 1)
                        break;
                }

                // The names are unusual: ax, az and cz are the X, Y and Z differences of P2−P1,
                // while ay, bz and dz are the same differences for P3−P1.
                double ax = jX2 - jX1;
                double ay = jX3 - jX1;
                double az = jY2 - jY1;
                double bz = jY3 - jY1;
                double cz = jZ2 - jZ1;
                double dz = jZ3 - jZ1;
                // These three lines form the cross product of (P2−P1) and (P3−P1), the plane
                // normal. For example, P1=(0,0,0), P2=(10,0,0) and P3=(10,0,5) give the normal
                // (0,−50,0).
                double ayz = az * dz - cz * bz;
                double azx = cz * ay - ax * dz;
                double axy = ax * bz - az * ay;
                // dElev = −normal·P1, so a point P lies on the plane when normal·P + dElev is
                // zero. In the example above dElev is 0, the plane y = 0.
                double dElev = -ayz * jX1 - azx * jY1 - axy * jZ1;

                // Screen positions of a face-on shell's current edge ends, used only for the
                // selection markers.
                float jDisX1 = 0, jDisY1 = 0, jDisx2 = 0, jDisY2 = 0;
                // Shell ids run from 1 to the shell count inclusive.
                for (int ss = 1; ss <= StructuralModelAnalysisBridge.GetShellCount(); ss++)
                {
                    float xAvgS = 0f;
                    float yAvgS = 0f;
                    // A slab record is looked up only for type-1 shells whose section is found in
                    // the slab store. It stays null for every other shell and later drives the
                    // section and material labels.
                    int secLabS = StructuralModelAnalysisBridge.GetShellSection(ss);
                    StructuralSlab slabRecElev =
                        StructuralModelAnalysisBridge.GetShellType(ss) == 1 &&
                        SlabStoreAccess.TryGetSlab(secLabS, out var elevSlabLb) &&
                        elevSlabLb != null
                            ? elevSlabLb
                            : null;
                    bool slabOnElev = slabRecElev != null;
                    // Both elevation flags are cleared for every shell before any filtering. As a
                    // result, a shell that is hidden, filtered out, off the plane, or cut without
                    // a stored shape keeps 0 for this elevation.
                    StructuralModelAnalysisBridge.SetShellShapeAtElevation(ss, 0);
                    StructuralModelAnalysisBridge.SetShellAllPointAtElevation(ss, 0);
                    // && binds tighter than ||, so each shell type is paired with its own view
                    // flag. Type 1 needs NotInVeiwFloor 0, type 2 needs NotInVeiwWall 0 and type 4
                    // needs NotInVeiwFooting 0; no other type passes.
                    if (Myglobals.NotInVeiwFloor == 0 && StructuralModelAnalysisBridge.GetShellType(ss) == 1 || Myglobals.NotInVeiwWall == 0 && StructuralModelAnalysisBridge.GetShellType(ss) == 2 || Myglobals.NotInVeiwFooting == 0 && StructuralModelAnalysisBridge.GetShellType(ss) == 4)
                    {
                        // A visibility value of 0 is the case that gets drawn.
                        if (StructuralModelAnalysisBridge.GetShellVisible(ss) == 0)
                        {
                            // The array is 1-based like the shell joints, with slot 0 unused. It
                            // is sized for the case where every joint lies on the plane.
                            int[] shellJoint = new int[StructuralModelAnalysisBridge.GetShellPointNumbers(ss) + 1];
                            int shellPointAtCurrentElevNo = 0;
                            for (int k = 1; k <= StructuralModelAnalysisBridge.GetShellPointNumbers(ss); k++)
                            {
                                // Each term multiplies a joint coordinate by a normal component.
                                // The sum plus dElev is the plane equation and is zero for a point
                                // on the plane.
                                double dx = ayz * StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetShellJointNo(ss, k));
                                double dy = azx * StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetShellJointNo(ss, k));
                                double dzE = axy * StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(ss, k));
                                double dElev2 = dx + dy + dzE;
                                // The tolerance is compared with the unnormalised plane value, so
                                // the real distance allowed is the tolerance divided by the
                                // normal's length. With the example normal of length 50 and
                                // tolerance 1, a joint may be up to 0.02 units off the plane. For
                                // the same example plane, joint (3,0,7) gives 0 and passes, while
                                // (3,2,1) gives 100 and fails.
                                if (Math.Abs(dElev2 + dElev) <= Myglobals.ElevationTollerance)
                                {
                                    // On-plane joints are packed from index 1 in the order the
                                    // shell lists them. Their display positions are also summed
                                    // for the label anchor.
                                    shellPointAtCurrentElevNo += 1;
                                    shellJoint[shellPointAtCurrentElevNo] = StructuralModelAnalysisBridge.GetShellJointNo(ss, k);
                                    xAvgS += StructuralModelAnalysisBridge.GetDisplayElevX(shellJoint[shellPointAtCurrentElevNo]);
                                    yAvgS += StructuralModelAnalysisBridge.GetDisplayElevY(shellJoint[shellPointAtCurrentElevNo]);
                                }
                            }
                            // A shell with no joint on the plane is left out entirely, labels
                            // included.
                            if (shellPointAtCurrentElevNo <= 0)
                                continue;
                            // Averaging the summed positions gives the centroid of the on-plane
                            // joints, which is where the labels are placed.
                            xAvgS /= shellPointAtCurrentElevNo;
                            yAvgS /= shellPointAtCurrentElevNo;
                            // More than one joint on the plane, but not all of them, means the
                            // plane cuts through the shell. Only the first two collected joints
                            // define the drawn cut.
                            if (shellPointAtCurrentElevNo > 1 & shellPointAtCurrentElevNo != StructuralModelAnalysisBridge.GetShellPointNumbers(ss))
                            {
                                int elevDrawWallFree = 0;
                                // When the shell's first line is selected, the cut is drawn in the
                                // alternate style: WallEdgePen's flag in extruded mode, or the
                                // dash pattern below in thin mode.
                                if (StructuralModelAnalysisBridge.GetShellSelectedLine(ss, 1) == 1)
                                    elevDrawWallFree = 1;
                                // Dash pattern of 5 units drawn and 3 units skipped, repeated.
                                float[] elevDraWall2Store = { 5f, 3f, 5f, 3f };
                                float x1 = StructuralModelAnalysisBridge.GetDisplayElevX(shellJoint[1]);
                                float y1 = StructuralModelAnalysisBridge.GetDisplayElevY(shellJoint[1]);
                                float x2 = StructuralModelAnalysisBridge.GetDisplayElevX(shellJoint[2]);
                                float y2 = StructuralModelAnalysisBridge.GetDisplayElevY(shellJoint[2]);
                                // With ExtrudedShell on, the cut is drawn as a strip as wide as
                                // the wall is thick. Otherwise only walls are drawn, as a thin
                                // line.
                                if (Myglobals.ExtrudedShell == 1)
                                {
                                    double extruded;
                                    double dxt;
                                    // The angle of the cut segment on screen. The Y difference is
                                    // flipped because screen Y grows downwards.
                                    double alphaE2 = Math.Atan2(y1 - y2, x2 - x1);
                                    int sectei = StructuralModelAnalysisBridge.GetShellSection(ss);
                                    double thickA = 0;
                                    // Thickness is taken from the wall store only. A slab or
                                    // footing section that is not found there leaves the thickness
                                    // at 0, so its strip collapses onto the cut line.
                                    if (WallStoreAccess.TryGetWall(sectei, out var elevWallTk) && elevWallTk != null)
                                        thickA = elevWallTk.Thickness;
                                    // (dx2, dy2) is half the thickness, perpendicular to the
                                    // segment on screen. For a horizontal segment the angle is 0,
                                    // so dx2 = 0 and dy2 = t/2; thickness 0.2 at zoom 50 gives a
                                    // 5-pixel offset and a 10-pixel strip.
                                    double dx2 = thickA * Math.Sin(alphaE2) / 2d;
                                    double dy2 = thickA * Math.Cos(alphaE2) / 2d;
                                    dx2 *= Myglobals.Zoomelev;
                                    dy2 *= Myglobals.Zoomelev;
                                    // The shell is marked as cut by this elevation. Its four strip
                                    // corners are stored in screen coordinates, in the loop order
                                    // p1−, p1+, p2+, p2−.
                                    StructuralModelAnalysisBridge.SetShellShapeAtElevation(ss, Myglobals.SelectedelevN);
                                    StructuralModelAnalysisBridge.SetShellShapePointNumberE(ss, 4);
                                    StructuralModelAnalysisBridge.SetShellShapePointX2DE(ss, 1, (float)(x1 - dx2));
                                    StructuralModelAnalysisBridge.SetShellShapePointY2DE(ss, 1, (float)(y1 - dy2));
                                    StructuralModelAnalysisBridge.SetShellShapePointX2DE(ss, 2, (float)(x1 + dx2));
                                    StructuralModelAnalysisBridge.SetShellShapePointY2DE(ss, 2, (float)(y1 + dy2));
                                    StructuralModelAnalysisBridge.SetShellShapePointX2DE(ss, 3, (float)(x2 + dx2));
                                    StructuralModelAnalysisBridge.SetShellShapePointY2DE(ss, 3, (float)(y2 + dy2));
                                    StructuralModelAnalysisBridge.SetShellShapePointX2DE(ss, 4, (float)(x2 - dx2));
                                    StructuralModelAnalysisBridge.SetShellShapePointY2DE(ss, 4, (float)(y2 - dy2));
                                    // Maps each stored screen corner back to model coordinates.
                                    // The horizontal pixel offset from startXelev runs along the
                                    // elevation's baseline P1→P2, and the upward pixel offset from
                                    // startYelev becomes height; both are divided by zoom to get
                                    // model units.
                                    for (int k = 1; k <= 4; k++)
                                    {
                                        // AmsDraw.Angulo's result is treated as degrees and
                                        // converted to radians. The value is the same on every
                                        // pass.
                                        extruded = AmsDraw.Angulo(jX1, jY1, jX2, jY2);
                                        extruded = extruded * Math.PI / 180;
                                        // dxt is the sign of the baseline angle's cosine, ±1. It
                                        // makes the horizontal offset follow the baseline
                                        // direction.
                                        dxt = Math.Cos(extruded) / Math.Abs(Math.Cos(extruded));
                                        double x = StructuralModelAnalysisBridge.GetShellShapePointX2DE(ss, k);
                                        double y = StructuralModelAnalysisBridge.GetShellShapePointY2DE(ss, k);
                                        double ddx = x - Myglobals.startXelev;
                                        double ddY = Myglobals.startYelev - y;
                                        StructuralModelAnalysisBridge.SetShellShapePointXRE(ss, k, jX1 + (dxt * ddx * Math.Cos(extruded)) / Myglobals.Zoomelev);
                                        StructuralModelAnalysisBridge.SetShellShapePointYRE(ss, k, jY1 + (dxt * ddx * Math.Sin(extruded)) / Myglobals.Zoomelev);
                                        StructuralModelAnalysisBridge.SetShellShapePointZRE(ss, k, jZ1 + ddY / Myglobals.Zoomelev);
                                    }
                                    // The array has one slot per corner plus slots 0 and N+1. Both
                                    // extra slots are copies of corner 1, so filling the whole
                                    // array starts and ends the outline on corner 1.
                                    PointF[] points = new PointF[StructuralModelAnalysisBridge.GetShellShapePointNumberE(ss) + 2];
                                    for (int k = 1; k <= StructuralModelAnalysisBridge.GetShellShapePointNumberE(ss); k++)
                                    {
                                        points[k].X = (float)StructuralModelAnalysisBridge.GetShellShapePointX2DE(ss, k);
                                        points[k].Y = (float)StructuralModelAnalysisBridge.GetShellShapePointY2DE(ss, k);
                                    }
                                    points[StructuralModelAnalysisBridge.GetShellShapePointNumberE(ss) + 1].X = points[1].X;
                                    points[StructuralModelAnalysisBridge.GetShellShapePointNumberE(ss) + 1].Y = points[1].Y;
                                    points[0] = points[1];
                                    // Walls get a 50% hatch. It is coloured by the shell's first
                                    // group when group colouring is on and the shell belongs to a
                                    // group; otherwise red over translucent pink is used.
                                    if (StructuralModelAnalysisBridge.GetShellType(ss) == 2)
                                    {
                                        if (StructuralModelAnalysisBridge.GetShellGroupNUM(ss) > 0 & Myglobals.ColorbyGroups == 1)
                                        {
                                            COLR = GroupsElements.ColorR[StructuralModelAnalysisBridge.GetShellGroupIN(ss, 1)];
                                            COLG = GroupsElements.ColorG[StructuralModelAnalysisBridge.GetShellGroupIN(ss, 1)];
                                            COLB = GroupsElements.ColorB[StructuralModelAnalysisBridge.GetShellGroupIN(ss, 1)];
                                            using (var gwGroup = new HatchBrush(HatchStyle.Percent50, Color.FromArgb(colorT, (byte)COLR, (byte)COLG, (byte)COLB), Color.FromArgb(120, Color.Pink)))
                                                e2D.FillPolygon(gwGroup, points);
                                        }
                                        else
                                        {
                                            using (var gw = new HatchBrush(HatchStyle.Percent50, Color.Red, Color.FromArgb(120, Color.Pink)))
                                                e2D.FillPolygon(gw, points);
                                        }
                                    }
                                    // Slab strips get the same group-based hatch, falling back to
                                    // gray over light gray. Other shell types, such as footings,
                                    // get no fill here, only the edges below.
                                    if (StructuralModelAnalysisBridge.GetShellType(ss) == 1)
                                    {
                                        if (StructuralModelAnalysisBridge.GetShellGroupNUM(ss) > 0 & Myglobals.ColorbyGroups == 1)
                                        {
                                            COLR = GroupsElements.ColorR[StructuralModelAnalysisBridge.GetShellGroupIN(ss, 1)];
                                            COLG = GroupsElements.ColorG[StructuralModelAnalysisBridge.GetShellGroupIN(ss, 1)];
                                            COLB = GroupsElements.ColorB[StructuralModelAnalysisBridge.GetShellGroupIN(ss, 1)];
                                            using (var fiGroup = new HatchBrush(HatchStyle.Percent50, Color.FromArgb(colorT, (byte)COLR, (byte)COLG, (byte)COLB), Color.FromArgb(120, Color.Pink)))
                                                e2D.FillPolygon(fiGroup, points);
                                        }
                                        else
                                        {
                                            using (var fi = new HatchBrush(HatchStyle.Percent50, Color.Gray, Color.FromArgb(120, Color.LightGray)))
                                                e2D.FillPolygon(fi, points);
                                        }
                                    }
                                    Pen wEdge = Classes.PlanView.PlanVisualStyle.WallEdgePen(elevDrawWallFree == 1, 1f);
                                    // Draws edges 1–2, 2–3 and 3–4; the next line closes the strip
                                    // with edge 1–4.
                                    for (int iEdge = 1; iEdge < 4; iEdge++)
                                    {
                                        e2D.DrawLine(wEdge, points[iEdge].X, points[iEdge].Y, points[iEdge + 1].X, points[iEdge + 1].Y);
                                    }
                                    e2D.DrawLine(wEdge, points[1].X, points[1].Y, points[4].X, points[4].Y);
                                }
                                else
                                {
                                    // In thin mode only walls are drawn, as a 2-pixel gray line
                                    // between the two cut points. Their two-point shape is stored
                                    // in screen coordinates without model coordinates. Slabs and
                                    // footings draw nothing here, and their shape flag stays 0.
                                    if (StructuralModelAnalysisBridge.GetShellType(ss) == 2)
                                    {
                                        StructuralModelAnalysisBridge.SetShellShapeAtElevation(ss, Myglobals.SelectedelevN);
                                        StructuralModelAnalysisBridge.SetShellShapePointNumberE(ss, 2);
                                        StructuralModelAnalysisBridge.SetShellShapePointX2DE(ss, 1, x1);
                                        StructuralModelAnalysisBridge.SetShellShapePointY2DE(ss, 1, y1);
                                        StructuralModelAnalysisBridge.SetShellShapePointX2DE(ss, 2, x2);
                                        StructuralModelAnalysisBridge.SetShellShapePointY2DE(ss, 2, y2);
                                        using (var wThin = new Pen(Color.Gray, 2f))
                                        {
                                            if (elevDrawWallFree == 1)
                                                wThin.DashPattern = elevDraWall2Store;
                                            e2D.DrawLine(wThin, x1, y1, x2, y2);
                                        }
                                    }
                                }
                                // A selected value of 5 is the state that gets markers. Markers
                                // are drawn for any cut shell, including ones that drew no outline
                                // above.
                                if (StructuralModelAnalysisBridge.GetShellSelected(ss) == 5)
                                {
                                    Color myColor = Color.FromName("Blue");
                                    using (Brush mybrush = new SolidBrush(myColor))
                                    using (Pen myPen22 = new Pen(Color.Black, 1f))
                                    {
                                        // size / 2 is integer division, 3, so each 6-pixel square
                                        // is centred on its cut point.
                                        int size = 6;
                                        e2D.FillRectangle(mybrush, (x1 - size / 2), (y1 - size / 2), size, size);
                                        e2D.DrawRectangle(myPen22, (x1 - size / 2), (y1 - size / 2), size, size);
                                        e2D.FillRectangle(mybrush, (x2 - size / 2), (y2 - size / 2), size, size);
                                        e2D.DrawRectangle(myPen22, (x2 - size / 2), (y2 - size / 2), size, size);

                                        // Integer division gives size / 2 = 4 and size / 3 = 3.
                                        // For a midpoint at (100,50) the triangle's base runs from
                                        // (96,53) to (104,53) and its apex is at (100,44).
                                        size = 9;
                                        double xTri = (x1 + x2) / 2;
                                        double yTri = (y1 + y2) / 2;
                                        Point[] trianglePoints = new Point[4];
                                        trianglePoints[0] = new Point();
                                        trianglePoints[1] = new Point();
                                        trianglePoints[2] = new Point();
                                        trianglePoints[0].X = (int)(xTri - (size / 2));
                                        trianglePoints[0].Y = (int)(yTri + (size / 3));
                                        trianglePoints[1].X = (int)(xTri + (size / 2));
                                        trianglePoints[1].Y = (int)(yTri + (size / 3));
                                        trianglePoints[2].X = (int)(xTri);
                                        trianglePoints[2].Y = (int)(yTri - 2 * (size / 3));
                                        // The fourth point repeats the first so the filled
                                        // triangle is closed.
                                        trianglePoints[3] = trianglePoints[0];
                                        e2D.FillPolygon(mybrush, trianglePoints);
                                        e2D.DrawLine(wireBlack, trianglePoints[0].X, trianglePoints[0].Y, trianglePoints[1].X, trianglePoints[1].Y);
                                        e2D.DrawLine(wireBlack, trianglePoints[1].X, trianglePoints[1].Y, trianglePoints[2].X, trianglePoints[2].Y);
                                        e2D.DrawLine(wireBlack, trianglePoints[2].X, trianglePoints[2].Y, trianglePoints[3].X, trianglePoints[3].Y);
                                    }
                                }
                            }
                            // Every joint lies on the plane, so the shell faces the view and is
                            // drawn as its full polygon. All its points are flagged as being at
                            // this elevation.
                            if (shellPointAtCurrentElevNo == StructuralModelAnalysisBridge.GetShellPointNumbers(ss))
                            {
                                StructuralModelAnalysisBridge.SetShellAllPointAtElevation(ss, Myglobals.SelectedelevN);
                                // Same layout as the strip array: slot 0 and slot N+1 repeat joint
                                // 1 so the polygon closes.
                                PointF[] points = new PointF[StructuralModelAnalysisBridge.GetShellPointNumbers(ss) + 2];
                                for (int k = 1; k < StructuralModelAnalysisBridge.GetShellPointNumbers(ss) + 1; k++)
                                {
                                    points[k].X = StructuralModelAnalysisBridge.GetDisplayElevX(StructuralModelAnalysisBridge.GetShellJointNo(ss, k));
                                    points[k].Y = StructuralModelAnalysisBridge.GetDisplayElevY(StructuralModelAnalysisBridge.GetShellJointNo(ss, k));
                                }
                                points[StructuralModelAnalysisBridge.GetShellPointNumbers(ss) + 1].X = points[1].X;
                                points[StructuralModelAnalysisBridge.GetShellPointNumbers(ss) + 1].Y = points[1].Y;
                                points[0] = points[1];
                                // Face-on walls get a solid fill, either in their first group's
                                // colour at alpha colorT or in red at alpha 80. Other shell types
                                // are outlined only.
                                if (StructuralModelAnalysisBridge.GetShellType(ss) == 2)
                                {
                                    if (StructuralModelAnalysisBridge.GetShellGroupNUM(ss) > 0 & Myglobals.ColorbyGroups == 1)
                                    {
                                        COLR = GroupsElements.ColorR[StructuralModelAnalysisBridge.GetShellGroupIN(ss, 1)];
                                        COLG = GroupsElements.ColorG[StructuralModelAnalysisBridge.GetShellGroupIN(ss, 1)];
                                        COLB = GroupsElements.ColorB[StructuralModelAnalysisBridge.GetShellGroupIN(ss, 1)];
                                        using (Brush myBrush20 = new SolidBrush(Color.FromArgb(colorT, (byte)COLR, (byte)COLG, (byte)COLB)))
                                            e2D.FillPolygon(myBrush20, points);
                                    }
                                    else
                                    {
                                        using (Brush myBrush20 = new SolidBrush(Color.FromArgb(80, Color.Red)))
                                            e2D.FillPolygon(myBrush20, points);
                                    }
                                }
                                if (StructuralModelAnalysisBridge.GetShellType(ss) == 3)
                                {
                                    HatchBrush gWBrush = new HatchBrush(HatchStyle.Percent50, Color.LightGray, Color.FromArgb(30, Color.White));
                                    e2D.FillPolygon(gWBrush, points);
                                }
                                Pen p2 = new Pen(Color.Gray, 1f);
                                // Draws edges k to k+1 for consecutive joints; the following line
                                // closes the outline from the last joint back to joint 1.
                                for (int k = 1; k < StructuralModelAnalysisBridge.GetShellPointNumbers(ss); k++)
                                {
                                    e2D.DrawLine(p2, points[k].X, points[k].Y, points[k + 1].X, points[k + 1].Y);
                                }
                                e2D.DrawLine(p2, points[1].X, points[1].Y, points[StructuralModelAnalysisBridge.GetShellPointNumbers(ss)].X, points[StructuralModelAnalysisBridge.GetShellPointNumbers(ss)].Y);
                                // Wall opening cuts and the release and selection edges are drawn
                                // after the fill and outline so they appear on top of them.
                                if (StructuralModelAnalysisBridge.GetShellType(ss) == 2) DrawWallOpeningCutsElev(e2D, ss);
                                DrawShellEdgeReleaseAndSelectionElev(e2D, ss);
                                // For a selected face-on shell, every vertex gets a square and
                                // every edge midpoint gets a triangle.
                                if (StructuralModelAnalysisBridge.GetShellSelected(ss) == 5)
                                {
                                    for (int k = 1; k <= StructuralModelAnalysisBridge.GetShellPointNumbers(ss); k++)
                                    {
                                        jDisX1 = StructuralModelAnalysisBridge.GetDisplayElevX(StructuralModelAnalysisBridge.GetShellJointNo(ss, k));
                                        jDisY1 = StructuralModelAnalysisBridge.GetDisplayElevY(StructuralModelAnalysisBridge.GetShellJointNo(ss, k));
                                        // The last vertex pairs with joint 1 so the closing edge
                                        // also gets its midpoint marker.
                                        if (k != StructuralModelAnalysisBridge.GetShellPointNumbers(ss))
                                        {
                                            jDisx2 = StructuralModelAnalysisBridge.GetDisplayElevX(StructuralModelAnalysisBridge.GetShellJointNo(ss, k + 1));
                                            jDisY2 = StructuralModelAnalysisBridge.GetDisplayElevY(StructuralModelAnalysisBridge.GetShellJointNo(ss, k + 1));
                                        }
                                        else
                                        {
                                            jDisx2 = StructuralModelAnalysisBridge.GetDisplayElevX(StructuralModelAnalysisBridge.GetShellJointNo(ss, 1));
                                            jDisY2 = StructuralModelAnalysisBridge.GetDisplayElevY(StructuralModelAnalysisBridge.GetShellJointNo(ss, 1));
                                        }
                                        {
                                            Color myColor = Color.FromName("Blue");
                                            using (Brush mybrush = new SolidBrush(myColor))
                                            using (Pen myPen22 = new Pen(Color.Black, 1f))
                                            {
                                                // The same 6-pixel square and 9-pixel triangle
                                                // geometry as the cut-shell markers, applied to
                                                // vertex k and the midpoint of edge k.
                                                int size = 6;
                                                e2D.FillRectangle(mybrush, (jDisX1 - size / 2), (jDisY1 - size / 2), size, size);
                                                e2D.DrawRectangle(myPen22, (jDisX1 - size / 2), (jDisY1 - size / 2), size, size);

                                                size = 9;
                                                double xTri = (jDisX1 + jDisx2) / 2;
                                                double yTri = (jDisY1 + jDisY2) / 2;
                                                Point[] trianglePoints = new Point[4];
                                                trianglePoints[0] = new Point();
                                                trianglePoints[1] = new Point();
                                                trianglePoints[2] = new Point();
                                                trianglePoints[0].X = (int)(xTri - (size / 2));
                                                trianglePoints[0].Y = (int)(yTri + (size / 3));
                                                trianglePoints[1].X = (int)(xTri + (size / 2));
                                                trianglePoints[1].Y = (int)(yTri + (size / 3));
                                                trianglePoints[2].X = (int)(xTri);
                                                trianglePoints[2].Y = (int)(yTri - 2 * (size / 3));
                                                trianglePoints[3] = trianglePoints[0];
                                                e2D.FillPolygon(mybrush, trianglePoints);
                                                e2D.DrawLine(wireBlack, trianglePoints[0].X, trianglePoints[0].Y, trianglePoints[1].X, trianglePoints[1].Y);
                                                e2D.DrawLine(wireBlack, trianglePoints[1].X, trianglePoints[1].Y, trianglePoints[2].X, trianglePoints[2].Y);
                                                e2D.DrawLine(wireBlack, trianglePoints[2].X, trianglePoints[2].Y, trianglePoints[3].X, trianglePoints[3].Y);
                                            }
                                        }
                                    }
                                }
                            }
                            // The shell number is shown only when both the unique-name switch and
                            // dense labels are on.
                            if (StructuralModelAnalysisBridge.GetShellUniqueNameShow() == 1 && Classes.PlanView.PlanVisualStyle.ShowDenseLabels)
                            {
                                string uni = ss.ToString();
                                // Half the measured text width, rounded, so the label is centred
                                // horizontally on the centroid; it sits 10 pixels above it.
                                int OffsetX = Convert.ToInt32(e2D.MeasureString(uni, fonD).Width / 2);
                                Classes.PlanView.PlanVisualStyle.TryDrawLabel(e2D, uni, fonD, tB, xAvgS - OffsetX, yAvgS - 10);
                            }
                            if (StructuralModelAnalysisBridge.GetShellSectionsShow() == 1)
                            {
                                // Only slab shells have a section name. Other shells measure and
                                // draw an empty string, which leaves nothing visible. The label
                                // shares the anchor used by the other labels.
                                string labS = slabOnElev ? slabRecElev.Name : string.Empty;

                                int OffsetX = Convert.ToInt32(e2D.MeasureString(labS, fonD).Width / 2);
                                e2D.DrawString(labS, fonD, tB, xAvgS - OffsetX, yAvgS - 10);
                            }

                            if (StructuralModelAnalysisBridge.GetShellMaterialShow() == 1)
                            {
                                // The material is resolved through the slab's material index. It
                                // is empty when the shell is not a slab or the material lookup
                                // fails.
                                string matS;
                                if (slabOnElev)
                                    matS = MaterialStoreAccess.TryGetMaterial(
                                        slabRecElev.MaterialIndex,
                                        out var elevMatM) && elevMatM != null
                                        ? elevMatM.Name
                                        : string.Empty;
                                else
                                    matS = string.Empty;

                                // Centred the same way as the section label, on the same centroid
                                // anchor.
                                int OffsetX = Convert.ToInt32(e2D.MeasureString(matS, fonD).Width / 2);
                                e2D.DrawString(matS, fonD, tB, xAvgS - OffsetX, yAvgS - 10);
                            }
                        }
                    }

                }
            }
        }
    }
}
