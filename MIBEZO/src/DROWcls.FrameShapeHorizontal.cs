/*
 * Builds plan-view footprints for frame members and sorts frames into index buckets for drawing
 * one story plan. CalculateFrameShapeRealH works out a four-corner rectangle for a member in model
 * coordinates from its section width and end joints. It then maps the corners to screen space with
 * the shared 2D origin and zoom, and marks the frame in PlanFrameShapeCache.
 * TryBuildPlanBeamExtrudePolygon builds a similar rectangle directly in screen space, and
 * FillPlanExtrudePolygon paints it. ClassifyPlanFrames fills the static bucket arrays sized by
 * EnsurePlanFrameBuckets, and DrawPlanCrossingColumns draws one column bucket from stored shape
 * points.
 */
using System;
using System.Drawing;
namespace MIBEZO
{
    internal partial class DROWcls
    {
        /// <summary>
        /// Frame indices are 1-based, and an index out of range returns without changes. The shape
        /// is recomputed only when ExtrudedFrame is 1. SyncFrameRenderCacheFromLegacy runs at the
        /// end unless the index was rejected or TryReprojectH succeeded, because both of those
        /// return early.
        /// </summary>
        public void CalculateFrameShapeRealH(int i)
        {
            if (i < 1 || i > MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount()) return;
            if (Myglobals.ExtrudedFrame == 1)
            {
                if (MIBEZO.Classes.PlanView.PlanFrameShapeCache.TryReprojectH(i))
                    return;
                double rotationdegree = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRotateAngle(i);

                // Each dimension repeats the same section lookup, so a missing section gives zero
                // for every value and an empty designation. D falls back to HT when it is zero,
                // and bf falls back to B and then to D.
                double D = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(i), out var sect0) && sect0 != null) ? sect0.D : 0;
                if (D == 0)
                    D = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(i), out var sectH) && sectH != null) ? sectH.HT : 0;
                double bf = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(i), out var sectBf) && sectBf != null) ? sectBf.BF : 0;
                double b = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(i), out var sectB) && sectB != null) ? sectB.B : 0;
                if (bf == 0)
                    bf = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(i), out var sectB2) && sectB2 != null) ? sectB2.B : 0;
                double bfb = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(i), out var sectBfb) && sectBfb != null) ? sectBfb.BFB : 0;
                double tf = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(i), out var sectTf) && sectTf != null) ? sectTf.TF : 0;
                double tfb = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(i), out var sectTfb) && sectTfb != null) ? sectTfb.TFB : 0;
                double tw = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(i), out var sectTw) && sectTw != null) ? sectTw.TW : 0;
                double X = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(i), out var sectX) && sectX != null) ? sectX.X : 0;
                double Y = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(i), out var sectY) && sectY != null) ? sectY.Y : 0;
                string T = (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(i), out var sectT) && sectT != null) ? sectT.Designation : string.Empty;
                if (bf == 0)
                    bf = D;
                // Designation rules run after the fallbacks and override them. For "2L" with B=100
                // and BFB=10, bf becomes 2*100+10=210. "2C" doubles the already resolved bf and
                // adds BFB. "L" and "R" take B alone.
                if (T == "2L")
                    bf = (2 * b) + bfb;
                if (T == "2C")
                    bf = (2 * bf) + bfb;
                if (T == "L" || T == "R")
                    bf = b;


                // Each end point is the joint coordinate plus that end's own offset, so the
                // rectangle follows the offset ends rather than the joints.
                double x1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(i)) + MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaX1(i);
                double y1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(i)) + MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaY1(i);
                double x2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(i))+ MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaX2(i);
                double y2 =MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(i))+ MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaY2(i) ;

                double MWidth = 0;
                double rotation = rotationdegree;
                // Angles strictly inside 45–135 or 225–315 use the depth D as the plan width, and
                // all other angles use the flange width. For example, 90 gives D, while 0 or
                // exactly 45 gives bf. The non-short-circuit & gives the same result here as && on
                // bools.
                if ((rotation > 45 & rotation < 135) || (rotation > 225 & rotation < 315))
                {
                    MWidth = D;
                }
                else
                {
                    MWidth = bf;

                }
                // phy is the member direction with the y difference negated, so (−deltay, −deltax)
                // is a half-width vector perpendicular to the member. Example: from (0,0) to (4,0)
                // with MWidth 0.3, phy=0, deltax=0.15 and deltay=0, giving corners (0,−0.15),
                // (0,0.15), (4,0.15) and (4,−0.15).
                double phy = Math.Atan2(y1 - y2, x2 - x1);
                double deltax = (MWidth * Math.Cos(phy)) / 2;
                double deltay = (MWidth * Math.Sin(phy)) / 2;
                // The corners go around the rectangle, first both sides at end one and then end
                // two in reverse, so the outline does not cross itself.
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameShapePointNumber(i, 4);

                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 1, x1 - deltay);
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 1, y1 - deltax);
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameShapePointXR (i, 2, x1 + deltay);
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 2, y1 + deltax);
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 3, x2 + deltay);
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 3, y2 + deltax);
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 4, x2 - deltay);
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 4, y2 - deltax);
 
                for (int c = 1; c <= 4; c++)
                {
                    // This must follow the XR/YR setters because it reads them back. Screen Y
                    // subtracts because screen y grows downward. For example, startY2d 500, Y 2
                    // and Zoom2d 50 give 400.
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameShapePointX2D(i, c, (float)(Myglobals.startX2d + MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameShapePointXR(i, c) * Myglobals.Zoom2d));
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameShapePointY2D(i, c, (float)(Myglobals.startY2d - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameShapePointYR(i, c) * Myglobals.Zoom2d));

                }
                // The frame is marked only after all eight real and eight screen coordinates are
                // stored.
                MIBEZO.Classes.PlanView.PlanFrameShapeCache.MarkH(i);

            }
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SyncFrameRenderCacheFromLegacy(i);



        }

        /// <summary>2D plan footprint from center line + depth (matches horizontal extrude display).</summary>
        private static bool TryBuildPlanBeamExtrudePolygon(int frameIndex, out PointF[] poly)
        {
            // Unlike CalculateFrameShapeRealH, this uses the joints' display positions, so end
            // offsets are not applied and nothing is written back to the model. It returns false
            // with poly null when the frame is not found or its ends are under half a pixel apart.
            poly = null;
            if (!MIBEZO.Core.Model.StructuralModelAnalysisBridge.TryGetFrame(frameIndex, out _)) return false;
            int j1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
            int j2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);
            float ax = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay2dX(j1);
            float ay = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay2dY(j1);
            float bx = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay2dX(j2);
            float by = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay2dY(j2);
            float vx = bx - ax;
            float vy = by - ay;
            float len = (float)Math.Sqrt(vx * vx + vy * vy);
            if (len < 0.5f) return false;
            double rot = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRotateAngle(frameIndex);
            MIBEZO.Classes.StructuralSection sect = null;
            MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(frameIndex), out sect);
            // The width rules match CalculateFrameShapeRealH, with tw holding B. D falls back to
            // HT only when a section was found.
            double D = sect != null ? sect.D : 0;
            if (D == 0 && sect != null) D = sect.HT;
            double bfw = sect != null ? sect.BF : 0;
            double tw = sect != null ? sect.B : 0;
            if (bfw == 0) bfw = tw;
            double bfb = sect != null ? sect.BFB : 0;
            string T = sect != null ? sect.Designation : string.Empty;
            if (bfw == 0) bfw = D;
            if (T == "2L") bfw = 2 * tw + bfb;
            if (T == "2C") bfw = 2 * bfw + bfb;
            if (T == "L" || T == "R") bfw = tw;
            double MWidth = ((rot > 45 && rot < 135) || (rot > 225 && rot < 315)) ? D : bfw;
            // A zero or near-zero width becomes 0.2 model units, so members without section sizes
            // still get a visible strip.
            if (MWidth < 1e-9) MWidth = 0.2;
            // half is in pixels. (px, py) is the unit normal (−vy, vx)/len scaled by half. For
            // example, with v=(100,0) and half 5, px=0 and py=5, giving corners (ax, ay+5), (ax,
            // ay−5), (bx, by−5) and (bx, by+5).
            float half = (float)(MWidth * Myglobals.Zoom2d * 0.5);
            float px = -vy / len * half;
            float py = vx / len * half;
            poly = new PointF[]
            {
                new PointF(ax + px, ay + py),
                new PointF(ax - px, ay - py),
                new PointF(bx - px, by - py),
                new PointF(bx + px, by + py)
            };
            return true;
        }

        /// <summary>
        /// Nothing is drawn for a null Graphics, fewer than three points, or a polygon that
        /// PlanViewportBounds.PointsVisible rejects. The fill and the edge are each optional, and
        /// the edge is drawn as separate segments closed back to the first point.
        /// </summary>
        private static void FillPlanExtrudePolygon(Graphics g, Brush brush, Pen edge, PointF[] poly)
        {
            if (g == null || poly == null || poly.Length < 3) return;
            if (!MIBEZO.Classes.PlanView.PlanViewportBounds.PointsVisible(poly)) return;
            if (brush != null)
                g.FillPolygon(brush, poly);
            if (edge != null)
            {
                for (int k = 0; k < poly.Length - 1; k++)
                    g.DrawLine(edge, poly[k], poly[k + 1]);
                g.DrawLine(edge, poly[poly.Length - 1], poly[0]);
            }
        }

        /// <summary>
        /// The buckets are static, so they are shared by every instance. Only _pfUnselH and
        /// _pfUnselCross are checked, but every bucket is replaced together with them. Reallocation
        /// drops old contents, which ClassifyPlanFrames allows for by resetting all counts first.
        /// </summary>
        private static void EnsurePlanFrameBuckets(int frameCount)
        {
            int n = frameCount + 1;
            if (_pfUnselH != null && _pfUnselCross != null && _pfUnselH.Length >= n && _pfUnselCross.Length >= n) return;
            _pfUnselH = new int[n];
            _pfUnselV = new int[n];
            _pfSelH = new int[n];
            _pfSelV = new int[n];
            _pfHoriz = new int[n];
            _pfColDiag = new int[n];
            _pfUnselCross = new int[n];
            _pfSelCross = new int[n];
        }

        private void ClassifyPlanFrames(int frameCount, double storyZ)
        {
            // Each count is both the next write position in its bucket and the number of valid
            // entries that later draw calls read.
            _nPfUnselH = _nPfUnselV = _nPfSelH = _nPfSelV = _nPfHoriz = _nPfColDiag = 0;
            _nPfUnselCross = _nPfSelCross = 0;
            EnsurePlanFrameBuckets(frameCount);
            bool tahreek = Myglobals.TahreekMaskat2d != 0;
            // Plan extrusion needs the 2D move mode off, extruded display on, no diagram, and
            // beams or braces in view.
            bool drawPlanExtrude = !tahreek
                                   && Myglobals.ExtrudedFrame == 1
                                   && Myglobals.DrawDiagram == 0
                                   && (Myglobals.NotInVeiwBeam == 0 || Myglobals.NotInVeiwBrace == 0);
            bool drawColumns = !tahreek && Myglobals.NotInVeiwColumn == 0 && Myglobals.DrawDiagram == 0;
            bool drawColDiag = Myglobals.DrawDiagram >= 4 && !tahreek && Myglobals.NotInVeiwColumn == 0;

            for (int i = 1; i <= frameCount; i++)
            {
                // A nonzero visibility value skips the frame, so only frames with value 0 are
                // sorted.
                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameVisible(i) != 0) continue;
                int t = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(i);
                int j1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                int j2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                double z1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(j1);
                double z2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(j2);
                int sel = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSelected(i);

                // Type 1 is gated by NotInVeiwBeam and type 3 by NotInVeiwBrace. _pfHoriz takes
                // any such frame whose first joint is within tollerance of the story, even if its
                // second end lies elsewhere. The selected and unselected extrude buckets need both
                // ends on the story and drawPlanExtrude.
                if (t == 1 || t == 3)
                {
                    bool inView = (t == 1 && Myglobals.NotInVeiwBeam == 0) || (t == 3 && Myglobals.NotInVeiwBrace == 0);
                    if (!inView) continue;
                    if (Math.Abs(z1 - storyZ) <= tollerance)
                        _pfHoriz[_nPfHoriz++] = i;
                    if (drawPlanExtrude && Math.Abs(z1 - storyZ) <= tollerance && Math.Abs(z2 - storyZ) <= tollerance)
                    {
                        if (sel == 1) _pfSelH[_nPfSelH++] = i;
                        else _pfUnselH[_nPfUnselH++] = i;
                    }
                }
                else if (t == 2 && Myglobals.NotInVeiwColumn == 0)
                {
                    // The diagram bucket is filled before the drawColumns check. With DrawDiagram
                    // at 4 or more, drawColumns is false, so columns land only in _pfColDiag.
                    if (drawColDiag)
                        _pfColDiag[_nPfColDiag++] = i;
                    if (!drawColumns) continue;
                    // Columns that ColumnPlanCut reports as neither crossing the story nor ending
                    // at it go into no column bucket.
                    PlanColumnCut cut = ColumnPlanCut(i, storyZ, tollerance);
                    if (cut == PlanColumnCut.CrossesStory)
                    {
                        if (sel == 1) _pfSelCross[_nPfSelCross++] = i;
                        else _pfUnselCross[_nPfUnselCross++] = i;
                    }
                    else if (cut == PlanColumnCut.EndsAtStory)
                    {
                        if (sel == 1) _pfSelV[_nPfSelV++] = i;
                        else _pfUnselV[_nPfUnselV++] = i;
                    }
                }
            }
        }

        private void DrawPlanCrossingColumns(Graphics g, int[] ids, int count, Pen edge, bool hatch, Brush fill)
        {
            // Only the first count entries of ids are drawn. Each column's shape is recomputed by
            // CalculateFrameShapeRealV before its screen points 1..np are read, so the points
            // match the current zoom and origin.
            if (g == null || ids == null || count <= 0 || edge == null) return;
            for (int e = 0; e < count; e++)
            {
                int i = ids[e];
                CalculateFrameShapeRealV(i);
                // Indices that do not resolve to a frame, or that have fewer than three shape
                // points, are skipped.
                if (!MIBEZO.Core.Model.StructuralModelAnalysisBridge.TryGetFrame(i, out var f)) continue;
                int np = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameShapePointNumber(i);
                if (np < 3) continue;
                PointF[] pts = new PointF[np];
                for (int j = 0; j < np; j++)
                {
                    pts[j].X = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameShapePointX2D(i, j + 1);
                    pts[j].Y = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameShapePointY2D(i, j + 1);
                }
                if (!MIBEZO.Classes.PlanView.PlanViewportBounds.PointsVisible(pts)) continue;
                // Fill is applied only when the 2D shape type is 0, and hatch wins over the fill
                // brush. The outline is drawn for every visible column whatever its shape type.
                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameShapeType2d(i) == 0)
                {
                    if (hatch)
                        MIBEZO.Classes.PlanView.PlanVisualStyle.FillHatch(g, MIBEZO.Classes.PlanView.PlanVisualStyle.SharedColumnThroughHatch, pts);
                    else if (fill != null)
                        g.FillPolygon(fill, pts);
                }
                for (int j = 0; j < np - 1; j++)
                    g.DrawLine(edge, pts[j], pts[j + 1]);
                g.DrawLine(edge, pts[np - 1], pts[0]);
            }
        }
    }
}
