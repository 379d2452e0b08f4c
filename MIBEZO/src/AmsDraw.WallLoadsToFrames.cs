/*
 * Builds stair loads from architectural wall panels by working in plan, and also appends flat
 * drawing lines to the form's line table. The wall-load pass first strips every style -1 load from
 * frames and stairs, then runs ArchWallLoadTransfer.Run, then walks each weighted wall panel
 * against each stair segment that sits at the panel's lowest Z. The panel's base line is clipped
 * to the segment's four-corner outline, and the clipped piece is tested against type-1 frame
 * footprints at that level. Where no footprint holds it, a point load or a line load is written to
 * the stair for each self-weight load pattern, and frame loads are committed once at the end.
 * Geometry results pass through the shared INTERSECTION, Xdouble and Ydouble fields, so each is
 * read straight after the call that sets it. The private helpers at the end compare beam and stair
 * directions, beam levels and depths, and plan distances.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Classes;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Appends one horizontal line with both ends at height theZ to MainForm.LineObject.
        /// Myglobals.LineObjectNumber is incremented before the slot is filled, so the slot used is
        /// one past the counter's value on entry, and afterwards the counter equals that slot.
        /// </summary>
        public static void AddLineObjectel(double theZ, double X1, double Y1, double X2, double Y2)
        {
            MainForm myform = MainForm.TryGetMainForm();

            LineObjects objectt = new LineObjects();
            // Incrementing before the writes makes every later line below address the new slot,
            // not the one filled by the previous call.
            Myglobals.LineObjectNumber++;

            myform.LineObject[Myglobals.LineObjectNumber] = objectt;
            myform.LineObject[Myglobals.LineObjectNumber].X1Real = X1;
            myform.LineObject[Myglobals.LineObjectNumber].Y1Real = Y1;
            // Both ends get the same theZ, so the stored line never rises or falls.
            myform.LineObject[Myglobals.LineObjectNumber].Z1Real = theZ;

            myform.LineObject[Myglobals.LineObjectNumber].X2Real = X2;
            myform.LineObject[Myglobals.LineObjectNumber].Y2Real = Y2;
            myform.LineObject[Myglobals.LineObjectNumber].Z2Real = theZ;

            // The four membership fields are set to 0 and the layer to 1. The colour is read from
            // Myglobals.SelectedColorToDraw when the call is made, so later changes to that global
            // do not touch lines already added.
            myform.LineObject[Myglobals.LineObjectNumber].InReinforcementLine = 0;
            myform.LineObject[Myglobals.LineObjectNumber].InPolyLine = 0;
            myform.LineObject[Myglobals.LineObjectNumber].InClosedPolyLine = 0;
            myform.LineObject[Myglobals.LineObjectNumber].InBlock = 0;

            myform.LineObject[Myglobals.LineObjectNumber].InLayer = 1;
            myform.LineObject[Myglobals.LineObjectNumber].Color = Myglobals.SelectedColorToDraw;
            myform.LineObject[Myglobals.LineObjectNumber].Width = 1;
            myform.LineObject[Myglobals.LineObjectNumber].Style = 1;
        }

        // === Wall loads from architectural shell panels ===
        public static void SendLoadsFromArchitecturalWallToFrames()
        {
            // The loops below set this flag to 1 only when they write a stair load for a
            // self-weight pattern.
            TransfereChangeW = 0;

            // One tolerance of 0.001 serves every comparison in this method: plan coordinates,
            // corner matches, level matches and the short-piece cutoff.
            double Tolerance = 0.001;

            MainForm myform = MainForm.TryGetMainForm();

            // The wall loads of an earlier run (style -1 on frames and stairs) come off first, as
            // the shell loads do in Run, so re-running replaces them instead of adding to them.
            for (int F = 1; F <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); F++)
                DeleteAllLoadsFromFrame(F, -1);
            // Stairs are cleared too, because the stair pass below writes its loads with style -1
            // into the same stair arrays.
            for (int K = 1; K <= Stair.Number; K++)
                DeleteAllLoadsFromStair(K, -1);

            // Run is called after the clearing and before the stair pass. Anything it adds is
            // therefore kept, and the stair loads below are appended after it.
            ArchWallLoadTransfer.Run();

            for (int S = 1; S <= ShellArch.Number; S++)
            {
                // Weight and thickness stay 0 when the section lookup fails or returns null, and
                // the pWeight > 0 test then skips the panel entirely.
                double pWeight = 0;
                double pThisAllThickness = 0;
                MIBEZO.Classes.StructuralArchWallSection arch;
                if (MIBEZO.Core.Model.ArchWallStoreAccess.TryGetArchWall(
                        MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(S).SectionIndex, out arch) && arch != null)
                {
                    pWeight = arch.Weight;
                    pThisAllThickness = arch.AllThickness;
                }

                if (pWeight > 0)
                {
                    // Points 1 and 2 of the panel form the wall's base line. Only their X and Y
                    // are used for clipping and crossing below.
                    double pWallX1 = MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(S).PointXReal[1];
                    double pWallY1 = MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(S).PointYReal[1];
                    double pWallZ1 = MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(S).PointZReal[1];

                    double pWallX2 = MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(S).PointXReal[2];
                    double pWallY2 = MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(S).PointYReal[2];
                    double pWallZ2 = MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(S).PointZReal[2];

                    // Zlevel is the lowest Z among the panel's points, and stairs and frames are
                    // matched against it. Example: points at Z 3.0, 3.0, 6.0 and 6.0 give Zlevel
                    // 3.0. A panel with every point above 10000 keeps 10000.
                    double Zlevel = 10000;
                    for (int i = 1; i <= MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(S).PointNumbers; i++)
                        if (MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(S).PointZReal[i] < Zlevel)
                            Zlevel = MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(S).PointZReal[i];

                    for (int K = 1; K <= Stair.Number; K++)
                    {
                        // j2 is the stair's point count. Segments run from point j to point j+1
                        // for j = 1 to j2 - 1, and j2 is used again below as the stair's last
                        // point.
                        int j2 = myform.StairElement[K].PointNumbers;

                        for (int j = 1; j < j2; j++)
                        {
                            double p0Z = myform.StairElement[K].PointZR[j];
                            double p1Z = myform.StairElement[K].PointZR[j + 1];

                            // Only a segment whose two ends both lie at the wall's base level,
                            // within tolerance, can take this wall's load.
                            if (Math.Abs(p0Z - Zlevel) <= Tolerance && Math.Abs(p1Z - Zlevel) <= Tolerance)
                            {
                                // The clipped ends start as the full wall base line and are moved
                                // onto the segment outline by the cases below.
                                double pStairX1 = pWallX1;
                                double pStairY1 = pWallY1;
                                double pStairZ1 = pWallZ1;

                                double pStairX2 = pWallX2;
                                double pStairY2 = pWallY2;
                                double pStairZ2 = pWallZ2;

                                // Index 0 holds a 0 placeholder, so the four outline corners of
                                // segment j sit at indices 1 to 4, as the outline calls below
                                // expect.
                                List<double> X = new List<double> { 0 };
                                List<double> Y = new List<double> { 0 };

                                for (int i = 1; i <= 4; i++)
                                {
                                    X.Add(myform.StairElement[K].PointX3dsubR[j, i]);
                                    Y.Add(myform.StairElement[K].PointY3dsubR[j, i]);
                                }

                                // pFlag1 and pFlag2 record whether wall end 1 and wall end 2 fall
                                // inside the outline or on one of its corners.
                                int pFlag1 = 0, pFlag2 = 0;

                                // The inside test is read from the shared INTERSECTION field
                                // straight after each call, before the next call overwrites it.
                                CheckIfPointInAria2D(pStairX1, pStairY1, 4, X, Y, 0);
                                if (INTERSECTION == 1) pFlag1 = 1;

                                CheckIfPointInAria2D(pStairX2, pStairY2, 4, X, Y, 0);
                                if (INTERSECTION == 1) pFlag2 = 1;

                                // A wall end that matches a corner within tolerance counts as
                                // inside, which covers ends sitting exactly on the outline's
                                // corners.
                                for (int i = 1; i <= 4; i++)
                                {
                                    if (Math.Abs(pStairX1 - X[i]) <= Tolerance & Math.Abs(pStairY1 - Y[i]) <= Tolerance) pFlag1 = 1;
                                    if (Math.Abs(pStairX2 - X[i]) <= Tolerance & Math.Abs(pStairY2 - Y[i]) <= Tolerance) pFlag2 = 1;
                                }

                                // Only end 1 is inside: the four outline edges are walked, with
                                // edge 4 closing back to corner 1. End 2 is replaced by the first
                                // edge crossing of the wall line that is not end 1 itself, which
                                // trims the wall to the outline.
                                if (pFlag1 == 1 & pFlag2 == 0)
                                {
                                    for (int i = 1; i <= 4; i++)
                                    {
                                        double pLineStartX = X[i], pLineStartY = Y[i];
                                        double pLineEndX = 0, pLineEndY = 0;
                                        if (i != 4) { pLineEndX = X[i + 1]; pLineEndY = Y[i + 1]; }
                                        else { pLineEndX = X[1]; pLineEndY = Y[1]; }

                                        TwoLinesIntersection2DTrim(0, pWallX1, pWallY1, pWallX2, pWallY2,
                                                     pLineStartX, pLineStartY, pLineEndX, pLineEndY);
                                        if (INTERSECTION == 1)
                                        {
                                            if (Math.Abs(Xdouble - pStairX1) > Tolerance || Math.Abs(Ydouble - pStairY1) > Tolerance)
                                            {
                                                pFlag2 = 1;
                                                pStairX2 = Xdouble;
                                                pStairY2 = Ydouble;
                                                break;
                                            }
                                        }
                                    }
                                }

                                // The mirror case: only end 2 is inside, so end 1 moves to the
                                // first edge crossing that differs from end 2.
                                if (pFlag1 == 0 & pFlag2 == 1)
                                {
                                    for (int i = 1; i <= 4; i++)
                                    {
                                        double pLineStartX = X[i], pLineStartY = Y[i];
                                        double pLineEndX = 0, pLineEndY = 0;
                                        if (i != 4) { pLineEndX = X[i + 1]; pLineEndY = Y[i + 1]; }
                                        else { pLineEndX = X[1]; pLineEndY = Y[1]; }

                                        TwoLinesIntersection2DTrim(0, pWallX1, pWallY1, pWallX2, pWallY2,
                                                     pLineStartX, pLineStartY, pLineEndX, pLineEndY);
                                        if (INTERSECTION == 1)
                                        {
                                            if (Math.Abs(Xdouble - pStairX2) > Tolerance || Math.Abs(Ydouble - pStairY2) > Tolerance)
                                            {
                                                pFlag1 = 1;
                                                pStairX1 = Xdouble;
                                                pStairY1 = Ydouble;
                                                break;
                                            }
                                        }
                                    }
                                }

                                // Neither end is inside. The first edge crossing becomes end 1,
                                // and later crossings set end 2, with the last one winning.
                                // Example: a wall crossing edges 1 and 3 gets end 1 on edge 1 and
                                // end 2 on edge 3.
                                if (pFlag1 == 0 & pFlag2 == 0)
                                {
                                    for (int i = 1; i <= 4; i++)
                                    {
                                        double pLineStartX = X[i], pLineStartY = Y[i];
                                        double pLineEndX = 0, pLineEndY = 0;
                                        if (i != 4) { pLineEndX = X[i + 1]; pLineEndY = Y[i + 1]; }
                                        else { pLineEndX = X[1]; pLineEndY = Y[1]; }

                                        TwoLinesIntersection2DTrim(0, pWallX1, pWallY1, pWallX2, pWallY2,
                                                     pLineStartX, pLineStartY, pLineEndX, pLineEndY);
                                        if ((INTERSECTION == 1) & (pFlag1 == 0))
                                        {
                                            pFlag1 = 1;
                                            pStairX1 = Xdouble;
                                            pStairY1 = Ydouble;
                                            // Clearing INTERSECTION here stops the crossing just
                                            // taken as end 1 from also being taken as end 2 by the
                                            // test that follows.
                                            INTERSECTION = 0;
                                        }

                                        if ((INTERSECTION == 1) & (pFlag1 == 1))
                                        {
                                            pFlag2 = 1;
                                            pStairX2 = Xdouble;
                                            pStairY2 = Ydouble;
                                        }
                                    }
                                }

                                // A clipped piece no longer than the wall's total thickness plus
                                // tolerance is dropped by clearing pFlag1. Example: with a
                                // thickness of 0.25, a 0.2 piece that only clips a corner gets no
                                // load.
                                double L1 = Length2D(pStairX1, pStairY1, pStairX2, pStairY2);
                                if (L1 <= pThisAllThickness + Tolerance)
                                    pFlag1 = 0;

                                if (pFlag1 == 1 & pFlag2 == 1)
                                {
                                    double X1 = myform.StairElement[K].PointXR[j];
                                    double Y1 = myform.StairElement[K].PointYR[j];
                                    double X2 = myform.StairElement[K].PointXR[j + 1];
                                    double Y2 = myform.StairElement[K].PointYR[j + 1];

                                    // The clipped wall piece is crossed with the stair's own line
                                    // from point j to point j+1. A crossing leads to the
                                    // point-load path below. Otherwise the piece runs alongside
                                    // the segment and the line-load path after it applies.
                                    TwoLinesIntersection2DTrim(0, pStairX1, pStairY1, pStairX2, pStairY2, X1, Y1, X2, Y2);

                                    if (INTERSECTION == 1)
                                    {
                                        double pIntersectionX = Xdouble;
                                        double pIntersectionY = Ydouble;
                                        int SupportBeamFound = 0;

                                        // Find supporting beams for wall load transfer.
                                        for (int F = 1; F <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); F++)
                                        {
                                            int pJAfram1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(F);
                                            double pJAfram1Z = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(pJAfram1);

                                            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(F) == 1 & Math.Abs(pJAfram1Z - Zlevel) <= Tolerance)
                                            {
                                                int pJAfram2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(F);

                                                double pXj1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(pJAfram1);
                                                double pYj1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(pJAfram1);
                                                double pXj2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(pJAfram2);
                                                double pYj2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(pJAfram2);

                                                double pFrateaAngle = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRotateAngle(F);
                                                double pFrateaDepth;
                                                MIBEZO.Classes.StructuralSection _frSecDepth;
                                                // Depth D and width B come from the frame's section.
                                                // A missing section gives 0, and the footprint then
                                                // has zero width.
                                                pFrateaDepth = MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(F), out _frSecDepth) && _frSecDepth != null
                                                    ? _frSecDepth.D
                                                    : 0;

                                                double pFrateaWidth;
                                                MIBEZO.Classes.StructuralSection _frSecWidth;
                                                pFrateaWidth = MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(F), out _frSecWidth) && _frSecWidth != null
                                                    ? _frSecWidth.B
                                                    : 0;

                                                // Apply frame joint offsets to coordinates.
                                                double pDeltaX1 = pXj1 + MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaX1(F);
                                                double pDeltaY1 = pYj1 + MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaY1(F);
                                                double pDeltaX2 = pXj2 + MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaX2(F);
                                                double pDeltaY2 = pYj2 + MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaY2(F);

                                                double pSectionWidth = 0;

                                                // Use depth or width depending on frame angle.
                                                double pNormalizedAngle = pFrateaAngle;
                                                // For angles strictly between 45 and 135 or between
                                                // 225 and 315, D is the plan width; otherwise B is.
                                                // Example: an angle of 90 uses D, while 0 or exactly
                                                // 45 uses B.
                                                if ((pNormalizedAngle > 45 & pNormalizedAngle < 135) || (pNormalizedAngle > 225 & pNormalizedAngle < 315))
                                                {
                                                    pSectionWidth = pFrateaDepth;
                                                }
                                                else
                                                {
                                                    pSectionWidth = pFrateaWidth;
                                                }

                                                // Theta is measured with Y reversed, so the offset
                                                // (pDy, pDx) lies perpendicular to the axis with
                                                // half the section width. Example: an axis from
                                                // (0,0) to (4,0) with width 0.3 gives corners
                                                // (0,-0.15), (0,0.15), (4,0.15) and (4,-0.15).
                                                double pTheta = Math.Atan2(pDeltaY1 - pDeltaY2, pDeltaX2 - pDeltaX1);
                                                double pDx = pSectionWidth * Math.Cos(pTheta) / 2;
                                                double pDy = pSectionWidth * Math.Sin(pTheta) / 2;

                                                // Index 0 is a placeholder again, so the footprint's
                                                // four corners sit at indices 1 to 4.
                                                List<double> pXT = new List<double>();
                                                List<double> pYT = new List<double>();
                                                pXT.Add(0);
                                                pYT.Add(0);

                                                pXT.Add(pDeltaX1 - pDy);
                                                pYT.Add(pDeltaY1 - pDx);

                                                pXT.Add(pDeltaX1 + pDy);
                                                pYT.Add(pDeltaY1 + pDx);

                                                pXT.Add(pDeltaX2 + pDy);
                                                pYT.Add(pDeltaY2 + pDx);

                                                pXT.Add(pDeltaX2 - pDy);
                                                pYT.Add(pDeltaY2 - pDx);

                                                CheckIfPointInAria2D(pIntersectionX, pIntersectionY, 4, pXT, pYT, 0);

                                                if (INTERSECTION == 1) SupportBeamFound = 1;

                                                // A crossing point that matches either unshifted
                                                // joint within tolerance also counts as supported,
                                                // even when it lies outside the footprint.
                                                if (Math.Abs(pXj1 - pIntersectionX) <= Tolerance & Math.Abs(pYj1 - pIntersectionY) <= Tolerance) SupportBeamFound = 1;

                                                if (Math.Abs(pXj2 - pIntersectionX) <= Tolerance & Math.Abs(pYj2 - pIntersectionY) <= Tolerance) SupportBeamFound = 1;

                                                if (SupportBeamFound == 1)
                                                {
                                                    break;
                                                }
                                            }
                                        }

                                        // No beam holds the crossing point, so the wall becomes a
                                        // point load on the stair at that point.
                                        if (SupportBeamFound == 0)
                                        {
                                            double pWallWidth = myform.StairElement[K].Width;
                                            double pArchWallLength = Length2D(pStairX1, pStairY1, pStairX2, pStairY2);
                                            // The wall height is the Z difference between panel
                                            // points 2 and 3.
                                            double pArchWallHeight = Math.Abs(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(S).PointZReal[3] - MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(S).PointZReal[2]);

                                            // Load = weight × height × clipped length / stair
                                            // width. Example: weight 2.5, height 3, length 1.2 and
                                            // width 1.5 give 6.0, which is stored as 6000 after
                                            // the ×1000 below.
                                            double pValue = pWeight * pArchWallHeight * pArchWallLength / pWallWidth;

                                            double pXS = myform.StairElement[K].PointXR[1];
                                            double pYS = myform.StairElement[K].PointYR[1];
                                            double pXE = myform.StairElement[K].PointXR[j2];
                                            double pYE = myform.StairElement[K].PointYR[j2];
                                            double pXLength = Length2D(pXS, pYS, pXE, pYE);
                                            double pXFromStart = Length2D(pXS, pYS, pIntersectionX, pIntersectionY);
                                            // The position is a fraction of the straight distance
                                            // from the stair's first point to its last point, not
                                            // the length along the polyline. Example: first (0,0),
                                            // last (10,0) and a crossing at (4,0) give 0.4.
                                            double pPointDistance = pXFromStart / pXLength;

                                            if (pValue != 0)
                                            {
                                                // One load is written for each load pattern whose
                                                // SelfWeight is nonzero. The pattern index is stored
                                                // zero-based as i - 1.
                                                for (int i = 1; i <= Loads.Number; i++)
                                                {
                                                    if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).SelfWeight != 0)
                                                    {
                                                        TransfereChangeW = 1;

                                                        double pUnit = 1000;
                                                        myform.StairElement[K].LoadPNumber = myform.StairElement[K].LoadPNumber + 1;
                                                        int A = myform.StairElement[K].LoadPNumber;

                                                        // Style -1 tags the load as a wall load, so the
                                                        // clearing at the start of the next run removes it.
                                                        myform.StairElement[K].LoadPStyle[A] = -1;
                                                        myform.StairElement[K].LoadPType[A] = 1;
                                                        myform.StairElement[K].LoadPPattern[A] = i - 1;
                                                        myform.StairElement[K].LoadPDirection[A] = 5;

                                                        myform.StairElement[K].LoadPValue[A] = pValue * pUnit;
                                                        myform.StairElement[K].LoadPDistance[A] = pPointDistance;
                                                    }
                                                }
                                            }
                                        }
                                        // After a crossing, the segment loop for this stair ends
                                        // whether or not a load was written, and the next stair is
                                        // checked.
                                        break;
                                    }

                                    // In the alongside case, only the midpoint of the clipped
                                    // piece is tested against the beam footprints. A piece whose
                                    // midpoint sits on a beam adds nothing to the stair.
                                    double pCenterX = (pStairX1 + pStairX2) / 2;
                                    double pCenterY = (pStairY1 + pStairY2) / 2;

                                    int IsIntersect = 0;

                                    // This builds the same frame footprint as the crossing search
                                    // above, but tests the midpoint instead.
                                    for (int F = 1; F <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); F++)
                                    {
                                        int pJAfram1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(F);
                                        double pJAfram1Z = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(pJAfram1);

                                        if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(F) == 1 & Math.Abs(pJAfram1Z - Zlevel) <= Tolerance)
                                        {
                                            int pJAfram2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(F);

                                            double pXj1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(pJAfram1);
                                            double pYj1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(pJAfram1);
                                            double pXj2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(pJAfram2);
                                            double pYj2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(pJAfram2);

                                            double pFrateaAngle = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRotateAngle(F);

                                            double pFrateaDepth;
                                            MIBEZO.Classes.StructuralSection _frSecDepth;
                                            pFrateaDepth = MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(F), out _frSecDepth) && _frSecDepth != null
                                                ? _frSecDepth.D
                                                : 0;

                                            double pFrateaWidth;
                                            MIBEZO.Classes.StructuralSection _frSecWidth;
                                            pFrateaWidth = MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(F), out _frSecWidth) && _frSecWidth != null
                                                ? _frSecWidth.B
                                                : 0;

                                            double pDeltaX1 = pXj1 + MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaX1(F);
                                            double pDeltaY1 = pYj1 + MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaY1(F);
                                            double pDeltaX2 = pXj2 + MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaX2(F);
                                            double pDeltaY2 = pYj2 + MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaY2(F);

                                            double pSectionWidth = 0;

                                            double pARad = pFrateaAngle;
                                            if ((pARad > 45 & pARad < 135) || (pARad > 225 & pARad < 315))
                                            {
                                                pSectionWidth = pFrateaDepth;
                                            }
                                            else
                                            {
                                                pSectionWidth = pFrateaWidth;
                                            }

                                            double pTheta = Math.Atan2(pDeltaY1 - pDeltaY2, pDeltaX2 - pDeltaX1);
                                            double pDx = pSectionWidth * Math.Cos(pTheta) / 2;
                                            double pDy = pSectionWidth * Math.Sin(pTheta) / 2;

                                            List<double> pXT = new List<double>();
                                            List<double> pYT = new List<double>();
                                            pXT.Add(0);
                                            pYT.Add(0);

                                            pXT.Add(pDeltaX1 - pDy);
                                            pYT.Add(pDeltaY1 - pDx);

                                            pXT.Add(pDeltaX1 + pDy);
                                            pYT.Add(pDeltaY1 + pDx);

                                            pXT.Add(pDeltaX2 + pDy);
                                            pYT.Add(pDeltaY2 + pDx);

                                            pXT.Add(pDeltaX2 - pDy);
                                            pYT.Add(pDeltaY2 - pDx);

                                            CheckIfPointInAria2D(pCenterX, pCenterY, 4, pXT, pYT, 0);

                                            if (INTERSECTION == 1) IsIntersect = 1;

                                            if (Math.Abs(pXj1 - pCenterX) <= Tolerance & Math.Abs(pYj1 - pCenterY) <= Tolerance) IsIntersect = 1;

                                            if (Math.Abs(pXj2 - pCenterX) <= Tolerance & Math.Abs(pYj2 - pCenterY) <= Tolerance) IsIntersect = 1;

                                            if (IsIntersect == 1)
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    // No beam holds the midpoint, so the wall becomes a line load
                                    // along this segment.
                                    if (IsIntersect == 0)
                                    {
                                        double pArchWallHeight = Math.Abs(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(S).PointZReal[3] - MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(S).PointZReal[2]);

                                        // Here the intensity per unit length is weight × height,
                                        // with no division by the stair width. Example: weight 2.5
                                        // and height 3 give 7.5, which is stored as 7500.
                                        double pValue = pWeight * pArchWallHeight;

                                        if (pValue != 0)
                                        {
                                            double pXS = myform.StairElement[K].PointXR[1];
                                            double pYS = myform.StairElement[K].PointYR[1];

                                            double pXE = myform.StairElement[K].PointXR[j2];
                                            double pYE = myform.StairElement[K].PointYR[j2];

                                            double pXLength = Length2D(pXS, pYS, pXE, pYE);

                                            double pX1 = myform.StairElement[K].PointXR[j];
                                            double pY1 = myform.StairElement[K].PointYR[j];

                                            double pX2 = myform.StairElement[K].PointXR[j + 1];
                                            double pY2 = myform.StairElement[K].PointYR[j + 1];

                                            // Each clipped end is replaced by its foot point on
                                            // the segment's line, read from Xdouble and Ydouble,
                                            // before its distance from the stair's first point is
                                            // measured.
                                            DistanceFromPointToLine2d(pStairX1, pStairY1, pX1, pY1, pX2, pY2);
                                            pStairX1 = Xdouble; pStairY1 = Ydouble;

                                            double pXFromStart1 = Length2D(pXS, pYS, pStairX1, pStairY1);

                                            DistanceFromPointToLine2d(pStairX2, pStairY2, pX1, pY1, pX2, pY2);
                                            pStairX2 = Xdouble; pStairY2 = Ydouble;

                                            double pXFromStart2 = Length2D(pXS, pYS, pStairX2, pStairY2);

                                            // The fractions use the first-to-last straight length
                                            // and are clamped to the range 0 to 1. Example: first
                                            // (0,0), last (10,0), with ends projecting to (6,0)
                                            // and (3,0), gives 0.6 and 0.3. The swap below orders
                                            // them as 0.3 and 0.6.
                                            double pDistance1 = pXFromStart1 / pXLength;
                                            double pDistance2 = pXFromStart2 / pXLength;

                                            if (pDistance1 > 1) pDistance1 = 1;
                                            if (pDistance2 > 1) pDistance2 = 1;

                                            if (pDistance1 < 0) pDistance1 = 0;
                                            if (pDistance2 < 0) pDistance2 = 0;

                                            // Skip zero-length load segment.
                                            if (pDistance1 == pDistance2)
                                            {
                                                // Equal fractions end the segment loop for this
                                                // stair without writing any load.
                                                break;
                                            }

                                            if (pDistance2 < pDistance1)
                                            {
                                                double val = pDistance2;
                                                pDistance2 = pDistance1;
                                                pDistance1 = val;
                                            }

                                            for (int i = 1; i <= Loads.Number; i++)
                                            {
                                                if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).SelfWeight != 0)
                                                {
                                                    TransfereChangeW = 1;

                                                    double pUnit = 1000;
                                                    myform.StairElement[K].LoadDNumber = myform.StairElement[K].LoadDNumber + 1;
                                                    int A = myform.StairElement[K].LoadDNumber;

                                                    myform.StairElement[K].LoadDStyle[A] = -1;
                                                    myform.StairElement[K].LoadDType[A] = 1;
                                                    myform.StairElement[K].LoadDPattern[A] = i - 1;
                                                    myform.StairElement[K].LoadDDirection[A] = 5;

                                                    // Values 1 and 2 are 0, and values 3 and 4 carry the
                                                    // load. Distances 1 to 3 are pDistance1 and distance
                                                    // 4 is pDistance2, so the nonzero pair runs from
                                                    // pDistance1 to pDistance2.
                                                    myform.StairElement[K].LoadDValue1[A] = 0;
                                                    myform.StairElement[K].LoadDValue2[A] = 0;
                                                    myform.StairElement[K].LoadDValue3[A] = pValue * pUnit;
                                                    myform.StairElement[K].LoadDValue4[A] = pValue * pUnit;

                                                    myform.StairElement[K].LoadDDistance1[A] = pDistance1;
                                                    myform.StairElement[K].LoadDDistance2[A] = pDistance1;
                                                    myform.StairElement[K].LoadDDistance3[A] = pDistance1;
                                                    myform.StairElement[K].LoadDDistance4[A] = pDistance2;
                                                }
                                            }
                                        }
                                        // The segment loop stops only when no beam held the
                                        // midpoint. When a beam was found, the loop goes on to the
                                        // stair's next segment.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // This runs once, after every panel and stair has been processed.
            CommitAllFrameLoadsToStore();

        }

        public static void InsertLoadsFromArchWalls(int i, int j, double Dis1, double Dis2, double Val)
        {
            // Only i, the two distances and the value are forwarded; j is not passed on.
            ArchWallLoadTransfer.InsertBeamUdl(i, Dis1, Dis2, Val);
        }

        private static bool BeamFollowsStairRun(double runDx, double runDy, double frameAngle)
        {
            // The stair run and the frame angle are compared as directions, with frameAngle in
            // radians. A run shorter than 1e-9 never counts as following.
            double rLen = Math.Sqrt(runDx * runDx + runDy * runDy);
            if (rLen < 1e-9) return false;
            double runAngle = Math.Atan2(runDy, runDx);
            // Folding the run angle into the range 0 to π makes opposite runs equal. Example: a
            // run of (0,-1) gives -π/2 and becomes π/2.
            if (runAngle < 0) runAngle += Math.PI;
            double d = Math.Abs(runAngle - frameAngle);
            if (d > Math.PI) d -= Math.PI;
            // The difference is folded so that 180 degrees apart counts as 0. Example: a run of
            // (-1,0) gives π, and against a frame angle of 0 the difference goes from π to 0, so
            // the run follows the beam.
            if (d > Math.PI / 2) d = Math.PI - d;
            return d <= Math.PI / 18.0; // ~10 degrees
        }

        /// <summary>
        /// Returns true when a stair edge next to point j does not follow the beam direction.
        /// </summary>
        private static bool StairBeamCrossesLocalRun(StairElements stair, int j, int nPts, double frameAngle)
        {
            // The edge into j (from j-1) is checked only when j > 1, and the edge out of j (to
            // j+1) only when j < nPts. A single edge that does not follow the beam is enough for a
            // true result.
            bool meetsInclinedRun = false;

            if (j > 1)
            {
                double dx = stair.PointXR[j] - stair.PointXR[j - 1];
                double dy = stair.PointYR[j] - stair.PointYR[j - 1];
                if (!BeamFollowsStairRun(dx, dy, frameAngle))
                    meetsInclinedRun = true;
            }

            if (j < nPts)
            {
                double dx = stair.PointXR[j + 1] - stair.PointXR[j];
                double dy = stair.PointYR[j + 1] - stair.PointYR[j];
                if (!BeamFollowsStairRun(dx, dy, frameAngle))
                    meetsInclinedRun = true;
            }

            return meetsInclinedRun;
        }

        // Support beam must meet the stair landing Z.
        private static bool StairLevelMeetsBeam(int frame, double stairZ)
        {
            int j1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(frame);
            int j2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(frame);
            // Each end's Z adds the frame's Z offset at that end to the joint's Z.
            double z1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(j1) +
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaZ1(frame);
            double z2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(j2) +
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaZ2(frame);
            double beamDepth = BeamDepthMeters(frame);
            // The rotation angle is in degrees and converted to radians. A beam counts as level
            // only when both end Z values agree within 0.001 and it has no rotation.
            double angle = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRotateAngle(frame) * Math.PI / 180.0;
            bool level = Math.Abs(z1 - z2) < 0.001 && Math.Abs(angle) < 1e-8;
            double zTop = Math.Max(z1, z2);
            double zBottom = Math.Min(z1, z2);

            // Level beams span from top down by full depth; tilted beams by half depth either side.
            double floorTop = level ? zTop : zTop + beamDepth * 0.5;
            double floorBottom = level ? zBottom - beamDepth : zBottom - beamDepth * 0.5;
            // The stair Z must fall in the band widened by 0.01 on both sides. Example: a level
            // beam at Z 3.0 with depth 0.5 accepts 2.49 to 3.01. A tilted beam from 3.0 to 3.6
            // with the same depth accepts 2.74 to 3.86.
            return stairZ <= floorTop + 0.01 && stairZ >= floorBottom - 0.01;
        }

        private static double BeamDepthMeters(int frame)
        {
            // A missing or null section gives 0.5.
            double fallback = 0.5;
            MIBEZO.Classes.StructuralSection sec;
            if (!MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(frame), out sec)
                || sec == null)
                return fallback;

            double depth = 0;
            // The first field above 1e-9 wins, in the order Depth, Height, Draft.Depth,
            // Draft.Height, HT.
            if (sec.Depth > 1e-9) depth = sec.Depth;
            else if (sec.Height > 1e-9) depth = sec.Height;
            else if (sec.Draft != null && sec.Draft.Depth > 1e-9) depth = sec.Draft.Depth;
            else if (sec.Draft != null && sec.Draft.Height > 1e-9) depth = sec.Draft.Height;
            else if (sec.HT > 1e-9) depth = sec.HT;
            // Values over 5 are divided by 1000, so 600 becomes 0.6. A result of 0.05 or less
            // keeps the 0.5 fallback; for example, 40 becomes 0.04 and gives 0.5.
            if (depth > 5) depth /= 1000.0;
            if (depth > 0.05) fallback = depth;
            return fallback;
        }

        private static double DistPointToLine(double px, double py, double x1, double y1, double x2, double y2)
        {
            // This is the perpendicular distance to the infinite line through the two points, as
            // the cross-product size over the line length. Example: point (2,3) and line
            // (0,0)-(4,0) give |2·0 - 3·4| / 4 = 3.
            double lx = x2 - x1;
            double ly = y2 - y1;
            double ll = Math.Sqrt(lx * lx + ly * ly);
            if (ll < 1e-9)
            {
                double ddx = px - x1, ddy = py - y1;
                return Math.Sqrt(ddx * ddx + ddy * ddy);
            }
            return Math.Abs((px - x1) * ly - (py - y1) * lx) / ll;
        }

        private static bool SameSupportLine(StairSupportHit a, StairSupportHit b)
        {
            // Angles in radians are folded so that near-opposite directions match. Example: 0.01
            // and 3.13 differ by 3.12, which becomes about 0.022 (about 1.2 degrees), inside the
            // 5-degree limit.
            double da = Math.Abs(a.Angle - b.Angle);
            if (da > Math.PI / 2) da = Math.PI - da;
            if (da > 5 * Math.PI / 180) return false;
            // Both ends of b must lie within 0.05 of a's infinite line, so collinear hits that do
            // not overlap still match.
            double d1 = DistPointToLine(b.Ax1, b.Ay1, a.Ax1, a.Ay1, a.Ax2, a.Ay2);
            double d2 = DistPointToLine(b.Ax2, b.Ay2, a.Ax1, a.Ay1, a.Ax2, a.Ay2);
            return Math.Max(d1, d2) <= 0.05;
        }

        private static double PlanDistToSegment(double px, double py, double x1, double y1, double x2, double y2)
        {
            // Unlike DistPointToLine, this measures to the segment itself: the projection
            // parameter is clamped to the range 0 to 1 before the foot point is formed.
            double lx = x2 - x1, ly = y2 - y1;
            double ll2 = lx * lx + ly * ly;
            if (ll2 < 1e-12)
            {
                double dxp = px - x1, dyp = py - y1;
                return Math.Sqrt(dxp * dxp + dyp * dyp);
            }
            // Example: for the segment (0,0)-(4,0) and the point (6,1), t = 1.5 is clamped to 1,
            // the foot is (4,0), and the distance is √5, about 2.236.
            double tproj = ((px - x1) * lx + (py - y1) * ly) / ll2;
            if (tproj < 0) tproj = 0;
            else if (tproj > 1) tproj = 1;
            double fx = x1 + tproj * lx, fy = y1 + tproj * ly;
            double dxq = px - fx, dyq = py - fy;
            return Math.Sqrt(dxq * dxq + dyq * dyq);
        }
    }
}
