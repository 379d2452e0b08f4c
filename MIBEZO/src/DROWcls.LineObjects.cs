using System;
using System.Collections.Generic;
using System.Drawing;
using MIBEZO.Classes.PlanView;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;
using NetTopologySuite.Geometries;

namespace MIBEZO
{
    internal partial class DROWcls
    {
        /// <summary>Plan distance between two points.</summary>
        private static double DistanceBetweenPoints(Coordinate a, Coordinate b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Makes lines that nearly meet actually meet: a line end lying within tol of another
        /// line (but not on it) is moved onto the nearest point of that line, so the later union
        /// nodes them and the polygonizer can close the faces. Non-line geometries pass through.
        /// </summary>
        private static List<Geometry> ExtendLinesToNearbyPoints(List<Geometry> geometries, double tol)
        {
            var result = new List<Geometry>(geometries.Count);
            for (int i = 0; i < geometries.Count; i++)
            {
                var ls = geometries[i] as LineString;
                if (ls == null || ls.NumPoints < 2)
                {
                    result.Add(geometries[i]);
                    continue;
                }
                var cs = ls.Coordinates;
                var moved = new Coordinate[cs.Length];
                for (int k = 0; k < cs.Length; k++) moved[k] = new Coordinate(cs[k].X, cs[k].Y);
                for (int end = 0; end < 2; end++)
                {
                    int idx = end == 0 ? 0 : moved.Length - 1;
                    Coordinate p = moved[idx];
                    Coordinate best = null;
                    double bestD = tol;
                    for (int j = 0; j < geometries.Count && bestD > 0; j++)
                    {
                        if (j == i) continue;
                        var other = geometries[j] as LineString;
                        if (other == null) continue;
                        var oc = other.Coordinates;
                        for (int k = 0; k + 1 < oc.Length; k++)
                        {
                            Coordinate q = NearestOnSegment(p, oc[k], oc[k + 1]);
                            double d = DistanceBetweenPoints(p, q);
                            // An end already on another line needs nothing.
                            if (d <= 0) { best = null; bestD = 0; break; }
                            if (d <= bestD) { bestD = d; best = q; }
                        }
                    }
                    if (best != null && bestD > 0) moved[idx] = best;
                }
                if (DistanceBetweenPoints(moved[0], moved[moved.Length - 1]) <= 0 && moved.Length == 2)
                {
                    result.Add(ls);
                    continue;
                }
                result.Add(new LineString(moved));
            }
            return result;
        }

        /// <summary>
        /// Computes each plan line's screen endpoints from its real endpoints.
        /// </summary>
        public void CalculateLineObject2d()
        {
            MainForm F = this.F;
            PlanViewportCache.Lines.EnsureCapacity(Myglobals.LineObjectNumber);
            for (int i = 1; i <= Myglobals.LineObjectNumber; i++)
            {
                F.LineObject[i].X12d = GraphicCurveMath.PlanToScreenX(F.LineObject[i].X1Real);
                F.LineObject[i].Y12d = GraphicCurveMath.PlanToScreenY(F.LineObject[i].Y1Real);
                F.LineObject[i].X22d = GraphicCurveMath.PlanToScreenX(F.LineObject[i].X2Real);
                F.LineObject[i].Y22d = GraphicCurveMath.PlanToScreenY(F.LineObject[i].Y2Real);
            }
        }

        /// <summary>
        /// Computes each elevation line's screen endpoints through the elevation projection.
        /// </summary>
        public void CalculateLineObjectelev()
        {
            MainForm F = this.F;
            ElevViewportCache.Lines.EnsureCapacity(Myglobals.LineObjectNumberE);
            for (int i = 1; i <= Myglobals.LineObjectNumberE; i++)
            {
                // The projection reports through AmsDraw's fields, so they are read right after
                // each call.
                AmsDraw.getElevationPoint(F.LineObjectE[i].X1Real, F.LineObjectE[i].Y1Real, F.LineObjectE[i].Z1Real);
                F.LineObjectE[i].X12d = (float)AmsDraw.Xdouble;
                F.LineObjectE[i].Y12d = (float)AmsDraw.Ydouble;
                AmsDraw.getElevationPoint(F.LineObjectE[i].X2Real, F.LineObjectE[i].Y2Real, F.LineObjectE[i].Z2Real);
                F.LineObjectE[i].X22d = (float)AmsDraw.Xdouble;
                F.LineObjectE[i].Y22d = (float)AmsDraw.Ydouble;
            }
        }

        /// <summary>
        /// Draws the plan line objects of the storey in view from their screen endpoints, with end
        /// grips when selected (the worked grip, AnyPoint 1 or 2, in the active colour) and
        /// optional arrow heads.
        /// </summary>
        public void DrawLineObject2d()
        {
            MainForm F = this.F;
            Graphics g = GraphicDrawStyle.FromPlanImage(ViewRenderTargets.PlanBaseOr(F).Image);
            for (int i = 1; i <= Myglobals.LineObjectNumber; i++)
            {
                var ln = F.LineObject[i];
                if (!LayerObject.Visible[ln.InLayer]) continue;
                // A line belongs to the storey when its start Z is within tollerance of the level.
                if (Math.Abs(ln.Z1Real - levelValue[Myglobals.SelectedStory]) > this.tollerance) continue;
                float penW = GraphicDrawStyle.ScreenWidth(ln.Width, Myglobals.Zoom2d);
                Color col = GraphicDrawStyle.ResolveEntityColor(ln.Color, ln.InLayer);
                Pen pen = GraphicDrawStyle.CreateStroke(col, penW, ln.Style);
                float x1 = ln.X12d, y1 = ln.Y12d, x2 = ln.X22d, y2 = ln.Y22d;
                if (ln.Selected == 1 | ln.Selected == 2)
                {
                    pen = GraphicDrawStyle.SelectionStroke(Math.Max(penW, 1.5f));
                    g.DrawLine(pen, x1, y1, x2, y2);
                    if (Myglobals.ToExtendFactor == 0 & Myglobals.ToTrimFactor == 0 & Myglobals.ToOffsetFactor == 0
                        & Myglobals.MoveElements == 0 & Myglobals.RotateElements == 0 & Myglobals.MirrorElements == 0 & Myglobals.ScaleElements == 0)
                    {
                        float gripSize = 8f;
                        using (Pen axisPen = new Pen(Color.Black, 1f))
                        using (Brush grip = new SolidBrush(PlanVisualStyle.Grip))
                        using (Brush gripActive = new SolidBrush(PlanVisualStyle.GripActive))
                        {
                            Brush b1 = ln.Selected == 2 && ln.AnyPoint == 1 ? gripActive : grip;
                            Brush b2 = ln.Selected == 2 && ln.AnyPoint == 2 ? gripActive : grip;
                            g.FillRectangle(b1, x1 - gripSize / 2f, y1 - gripSize / 2f, gripSize, gripSize);
                            g.FillRectangle(b2, x2 - gripSize / 2f, y2 - gripSize / 2f, gripSize, gripSize);
                            g.DrawRectangle(axisPen, x1 - gripSize / 2f, y1 - gripSize / 2f, gripSize, gripSize);
                            g.DrawRectangle(axisPen, x2 - gripSize / 2f, y2 - gripSize / 2f, gripSize, gripSize);
                        }
                    }
                }
                else
                {
                    g.DrawLine(pen, x1, y1, x2, y2);
                }

                if (ln.HasArrow1 == 1 | ln.HasArrow2 == 1)
                {
                    // The direction comes from the real coordinates; the head is sized in screen
                    // units (base LL wide, WW long), tip on the line end.
                    double ang = Math.Atan2(ln.Y2Real - ln.Y1Real, ln.X2Real - ln.X1Real);
                    float LL = (float)(0.03d * Myglobals.Zoom2d);
                    float WW = (float)(0.06d * Myglobals.Zoom2d);
                    using (Brush sb = new SolidBrush(col))
                    {
                        if (ln.HasArrow2 == 1) DrawArrowHead(g, pen, sb, x2, y2, -WW, LL, ang);
                        if (ln.HasArrow1 == 1) DrawArrowHead(g, pen, sb, x1, y1, WW, LL, ang);
                    }
                }
            }
            g.Dispose();
        }

        /// <summary>
        /// Arrow head with its tip at (tipX, tipY): the base lies dx along the line (turned by
        /// -ang, since screen Y runs the other way) with corners LL/2 to either side.
        /// </summary>
        private static void DrawArrowHead(Graphics g, Pen pen, Brush fill, float tipX, float tipY, float dx, float LL, double ang)
        {
            var P2d = new PointF[4];
            float dy = -LL / 2f;
            P2d[0] = new PointF((float)(tipX + dx * Math.Cos(ang) + dy * Math.Sin(ang)), (float)(tipY - dx * Math.Sin(ang) + dy * Math.Cos(ang)));
            dy = LL / 2f;
            P2d[2] = new PointF((float)(tipX + dx * Math.Cos(ang) + dy * Math.Sin(ang)), (float)(tipY - dx * Math.Sin(ang) + dy * Math.Cos(ang)));
            P2d[1] = new PointF(tipX, tipY);
            P2d[3] = P2d[0];
            g.FillPolygon(fill, P2d);
            g.DrawLines(pen, P2d);
        }

        /// <summary>
        /// Projects every shell surface corner (SurfaceShell) into the 3D view; the shell faces
        /// read X3d/Y3d.
        /// </summary>
        public void CalculateShellSurfacesPoint3d()
        {
            for (int s = 1; s <= SurfaceShell.Number; s++)
            {
                for (int k = 1; k <= SurfaceShell.PointNumbers[s]; k++)
                {
                    // Get3DCoordinate hands back its result through AmsDraw.Xint and Yint.
                    AmsDraw.Get3DCoordinate(SurfaceShell.XReal[s, k], SurfaceShell.YReal[s, k], SurfaceShell.ZReal[s, k]);
                    SurfaceShell.X3d[s, k] = AmsDraw.Xint;
                    SurfaceShell.Y3d[s, k] = AmsDraw.Yint;
                }
            }
        }

        private static Coordinate NearestOnSegment(Coordinate p, Coordinate a, Coordinate b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double len2 = dx * dx + dy * dy;
            if (len2 <= 0) return new Coordinate(a.X, a.Y);
            double t = ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2;
            if (t < 0) t = 0;
            else if (t > 1) t = 1;
            return new Coordinate(a.X + t * dx, a.Y + t * dy);
        }
    }
}
