/*
 * Computes and draws the structural grid in three views: plan, elevation and a rotated 3D
 * projection, plus two hand-offs to a level-of-detail navigation drawer. CalculateGridLine3d fills
 * the shared grid-line store with projected 3D segments: per-level copies of each visible grid
 * line, then vertical posts at grid points between consecutive levels, then exactly three axis
 * segments, which DrawGrid3d reads back and styles as the X, Y and Z axes. Every projection goes
 * through Math3DP.PointG.DrawPoint, whose screen result is read from Myglobals.TheX3d/TheY3d, so
 * each result must be copied out before the next projection. The 3D and elevation methods first
 * reset their counter (GridLine.Number3d or Numberelev) to zero, then request each new entry from
 * LegacyGridLineAllocator and write it at the index the counter holds afterwards.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    partial class DROWcls
    {
        /// <summary>
        /// Projects every grid segment into 3D screen coordinates and stores them in the
        /// X13d/Y13d/X23d/Y23d fields of store entries 1..Number3d. These fields are separate from
        /// the X1Real/Y1Real source fields of the same entries, so the k-th 3D slot holds the k-th
        /// projected segment, not a projection of source line k. Must run again whenever levels,
        /// grid lines or the rotation values change before DrawGrid3d.
        /// </summary>
        public void CalculateGridLine3d()
        {
            int i, j;
            double Xi = 0, Yi = 0, Xj = 0, Yj = 0, Xki = 0, Xkj = 0;
            // Source grid lines occupy store indices 1..Num3Dgl, X lines first, then Y lines, then
            // XY lines.
            int Num3Dgl = GridLine.OnX + GridLine.OnY + GridLine.OnXY;
            // Reset so that the 3D slots are refilled from index 1 on every call.
            GridLine.Number3d = 0;
            // One slot per visible line per level, one per grid point per gap between levels, plus
            // 3 axis segments. Example: 3 levels, 5 lines, 4 points gives 3*5 + 2*4 + 3 = 26.
            int legacyCap3d = AllLevels * Num3Dgl + Math.Max(0, AllLevels - 1) * GridPoint.Number2d + 3;
            // The Math.Max keeps room for the source lines themselves; with 0 levels and 10 lines
            // the formula gives 3, but indices up to 10 are still read.
            if (!LegacyGridLineAllocator.EnsureCapacity(Math.Max(legacyCap3d, Num3Dgl), showError: true))
                return;
            // Outer loop over levels, so all lines of level 1 are stored before any of level 2.
            for (j = 1; j <= AllLevels; j++)
            {
                for (i = 1; i <= Num3Dgl; i++)
                {
                    var cls = GridStoreAccess.EnsureGridLine(i);

                    // Only lines with Visible equal to 0 get a 3D copy; the others take no slot.
                    if (cls.Visible == 0)
                    {
                        // On allocation failure the method returns early, leaving the entries
                        // already written in place and no axis entries appended.
                        if (!LegacyGridLineAllocator.TryAllocateNext3d(showError: true))
                            return;
                        Xi = cls.X1Real;
                        // Y is negated to match the projection's axis convention; the Y axis
                        // segment below is likewise drawn towards -Y.
                        Yi = -1 * cls.Y1Real;
                        Xj = cls.X2Real;
                        Yj = -1 * cls.Y2Real;
                        // Both ends sit at the same height, the negated level value, so level
                        // heights lie along -Z, which is where the Z axis segment points.
                        Xki = -1 * levelValue[j];
                        Xkj = -1 * levelValue[j];
                        // The rotation values must be set before DrawPoint, which projects the
                        // point and leaves the screen result in Myglobals.TheX3d/TheY3d.
                        Math3DP.PointG myPointGrid = new Math3DP.PointG(Xi, Yi, Xki);
                        myPointGrid.RotateX = Myglobals.tXValue;
                        myPointGrid.RotateY = Myglobals.tYValue;
                        myPointGrid.RotateZ = Myglobals.tZValue;
                        myPointGrid.DrawPoint();
                        // The entry is fetched after the allocation so that it is the slot the
                        // counter now points at; the start point is copied before the end point is
                        // projected over the same globals.
                        var g = GridStoreAccess.EnsureGridLine(GridLine.Number3d);
                        g.X13d = Myglobals.TheX3d;
                        g.Y13d = Myglobals.TheY3d;
                        myPointGrid = new Math3DP.PointG(Xj, Yj, Xkj);
                        myPointGrid.RotateX = Myglobals.tXValue;
                        myPointGrid.RotateY = Myglobals.tYValue;
                        myPointGrid.RotateZ = Myglobals.tZValue;
                        myPointGrid.DrawPoint();
                        g = GridStoreAccess.EnsureGridLine(GridLine.Number3d);
                        g.X23d = Myglobals.TheX3d;
                        g.Y23d = Myglobals.TheY3d;
                    }
                }
            }
            // Vertical posts join level j to level j+1, so with a single level none are added.
            for (j = 1; j < AllLevels; j++)
            {
                for (i = 1; i <= GridPoint.Number2d; i++)
                {
                    var cls = GridStoreAccess.EnsureGridPoint(i);
                    if (!LegacyGridLineAllocator.TryAllocateNext3d(showError: true))
                        return;
                    Xi = cls.XReal;
                    Yi = -1 * cls.YReal;
                    // A post keeps the grid point's plan position at both ends and only changes
                    // height.
                    Xj = Xi;
                    Yj = Yi;
                    Xki = -1 * levelValue[j];
                    // Example: levels 0.0 and 3.0 give a post from Z = 0 to Z = -3.
                    Xkj = -1 * levelValue[j + 1];
                    Math3DP.PointG myPointGrid = new Math3DP.PointG(Xi, Yi, Xki);
                    myPointGrid.RotateX = Myglobals.tXValue;
                    myPointGrid.RotateY = Myglobals.tYValue;
                    myPointGrid.RotateZ = Myglobals.tZValue;
                    myPointGrid.DrawPoint();
                    var g2 = GridStoreAccess.EnsureGridLine(GridLine.Number3d);
                    g2.X13d = Myglobals.TheX3d;
                    g2.Y13d = Myglobals.TheY3d;
                    myPointGrid = new Math3DP.PointG(Xj, Yj, Xkj);
                    myPointGrid.RotateX = Myglobals.tXValue;
                    myPointGrid.RotateY = Myglobals.tYValue;
                    myPointGrid.RotateZ = Myglobals.tZValue;
                    myPointGrid.DrawPoint();
                    g2 = GridStoreAccess.EnsureGridLine(GridLine.Number3d);
                    g2.X23d = Myglobals.TheX3d;
                    g2.Y23d = Myglobals.TheY3d;
                }
            }
            // Appends exactly three segments from the origin, in the order X, Y, Z, each 2 units
            // long; DrawGrid3d finds them as the last three entries and styles them by that order.
            for (i = 1; i < 4; i++)
            {
                if (!LegacyGridLineAllocator.TryAllocateNext3d(showError: true))
                    return;
                if (i == 1)
                {
                    Math3DP.PointG myPointGrid = new Math3DP.PointG(0, 0, 0);
                    myPointGrid.RotateX = Myglobals.tXValue;
                    myPointGrid.RotateY = Myglobals.tYValue;
                    myPointGrid.RotateZ = Myglobals.tZValue;
                    myPointGrid.DrawPoint();
                    var g3 = GridStoreAccess.EnsureGridLine(GridLine.Number3d);
                    g3.X13d = Myglobals.TheX3d;
                    g3.Y13d = Myglobals.TheY3d;
                    myPointGrid = new Math3DP.PointG(2, 0, 0);
                    myPointGrid.RotateX = Myglobals.tXValue;
                    myPointGrid.RotateY = Myglobals.tYValue;
                    myPointGrid.RotateZ = Myglobals.tZValue;
                    myPointGrid.DrawPoint();
                    g3 = GridStoreAccess.EnsureGridLine(GridLine.Number3d);
                    g3.X23d = Myglobals.TheX3d;
                    g3.Y23d = Myglobals.TheY3d;
                }
                if (i == 2)
                {
                    Math3DP.PointG myPointGrid = new Math3DP.PointG(0, 0, 0);
                    myPointGrid.RotateX = Myglobals.tXValue;
                    myPointGrid.RotateY = Myglobals.tYValue;
                    myPointGrid.RotateZ = Myglobals.tZValue;
                    myPointGrid.DrawPoint();
                    var g3 = GridStoreAccess.EnsureGridLine(GridLine.Number3d);
                    g3.X13d = Myglobals.TheX3d;
                    g3.Y13d = Myglobals.TheY3d;
                    myPointGrid = new Math3DP.PointG(0, -2, 0);
                    myPointGrid.RotateX = Myglobals.tXValue;
                    myPointGrid.RotateY = Myglobals.tYValue;
                    myPointGrid.RotateZ = Myglobals.tZValue;
                    myPointGrid.DrawPoint();
                    g3 = GridStoreAccess.EnsureGridLine(GridLine.Number3d);
                    g3.X23d = Myglobals.TheX3d;
                    g3.Y23d = Myglobals.TheY3d;
                }
                if (i == 3)
                {
                    Math3DP.PointG myPointGrid = new Math3DP.PointG(0, 0, 0);
                    myPointGrid.RotateX = Myglobals.tXValue;
                    myPointGrid.RotateY = Myglobals.tYValue;
                    myPointGrid.RotateZ = Myglobals.tZValue;
                    myPointGrid.DrawPoint();
                    var g3 = GridStoreAccess.EnsureGridLine(GridLine.Number3d);
                    g3.X13d = Myglobals.TheX3d;
                    g3.Y13d = Myglobals.TheY3d;
                    myPointGrid = new Math3DP.PointG(0, 0, -2);
                    myPointGrid.RotateX = Myglobals.tXValue;
                    myPointGrid.RotateY = Myglobals.tYValue;
                    myPointGrid.RotateZ = Myglobals.tZValue;
                    myPointGrid.DrawPoint();
                    g3 = GridStoreAccess.EnsureGridLine(GridLine.Number3d);
                    g3.X23d = Myglobals.TheX3d;
                    g3.Y23d = Myglobals.TheY3d;
                }
            }
        }

        /// <summary>
        /// Draws the elevation view for the selected elevation grid line: one horizontal line per
        /// level, then one vertical line for each other elevation grid line that crosses it. The
        /// coordinates drawn are also stored in the X1elev..Y2elev fields of store entries
        /// 1..Numberelev.
        /// </summary>
        public void DrowGridelev()
        {
            // Reset even when nothing is drawn, so the stored elevation entries are treated as
            // empty when the grid is hidden.
            GridLine.Numberelev = 0;
            if (Myglobals.ShowGrid == 1 & Myglobals.elevNumbers > 0)
            {
                // Room for one entry per level, one per other elevation line that may intersect,
                // plus one.
                int legacyCapElev = AllLevels + Myglobals.elevNumbers + 1;
                if (!LegacyGridLineAllocator.EnsureCapacity(legacyCapElev, showError: true))
                    return;
                Graphics g = MIBEZO.Classes.ElevationView.ElevVisualStyle.FromElevImage(MIBEZO.Classes.ViewHosting.ViewRenderTargets.ElevBaseOr(F).Image);
                var pen = new Pen(Color.LightGray, 1.3f);
                var font = new Font("Tahoma", 10, FontStyle.Regular, GraphicsUnit.Pixel);
                var mySoldBlackBrush = new SolidBrush(Color.Gray);
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                // If the lookup yields null, all four coordinates fall back to 0 and the level
                // lines get zero length.
                GridStoreAccess.TryGetGridLine(Myglobals.elevGridLine[Myglobals.Selectedelev], out var selGl);
                double MainX1 = selGl?.X1Real ?? 0;
                double MainY1 = selGl?.Y1Real ?? 0;
                double MainX2 = selGl?.X2Real ?? 0;
                double MainY2 = selGl?.Y2Real ?? 0;
                // Length of the selected grid line in real units; it sets how far each level line
                // extends.
                double Distance = Math.Sqrt(Math.Pow(MainX1 - MainX2, 2) + Math.Pow(MainY1 - MainY2, 2));
                // Label offsets scale with the elevation zoom.
                float dis = Convert.ToSingle(1 * Myglobals.Zoomelev);
                float dn = Convert.ToSingle(0.5 * Myglobals.Zoomelev);
                for (int levelId = 1; levelId <= AllLevels; levelId++)
                {
                    if (!LegacyGridLineAllocator.TryAllocateNextElev(showError: true))
                        return;
                    float X1 = Myglobals.startXelev;
                    // Screen Y grows downward, so higher levels are drawn higher. Example:
                    // startYelev 500, level 3.0, zoom 40 gives Y = 380.
                    float Y1 = Convert.ToSingle(Myglobals.startYelev - (levelValue[levelId] * Myglobals.Zoomelev));
                    float X2 = Convert.ToSingle(Myglobals.startXelev + (Distance * Myglobals.Zoomelev));
                    float Y2 = Y1;
                    var e = GridStoreAccess.EnsureGridLine(GridLine.Numberelev);
                    e.X1elev = X1; e.Y1elev = Y1; e.X2elev = X2; e.Y2elev = Y2;
                    g.DrawLine(pen, X1, Y1, X2, Y2);
                    // Level name is placed just past the right end of the level line.
                    g.DrawString(levelName[levelId], font, mySoldBlackBrush, X2 + dis, Y2 - 7);
                }
                // Distance is overwritten inside this loop; the level lines above have already
                // used the full line length.
                for (int p = 1; p <= Myglobals.elevNumbers; p++)
                {
                    // The selected line is skipped; only other lines can cross it.
                    if (p != Myglobals.Selectedelev)
                    {
                        GridStoreAccess.TryGetGridLine(Myglobals.elevGridLine[p], out var ogl);
                        double mPointX1 = ogl?.X1Real ?? 0;
                        double mPointY1 = ogl?.Y1Real ?? 0;
                        double mPointX2 = ogl?.X2Real ?? 0;
                        double mPointY2 = ogl?.Y2Real ?? 0;
                        // TwoLinesIntersection2D reports its outcome through INTERSECTION and the
                        // crossing point through TheX0/TheY0, which are read right after the call.
                        TwoLinesIntersection2D(MainX1, MainY1, MainX2, MainY2, mPointX1, mPointY1, mPointX2, mPointY2);
                        if (INTERSECTION == 1)
                        {
                            if (!LegacyGridLineAllocator.TryAllocateNextElev(showError: true))
                                return;
                            // Horizontal placement is the real distance from the selected line's
                            // first end to the crossing. Example: 6 units at zoom 40 with
                            // startXelev 50 gives X = 290.
                            Distance = Math.Sqrt(Math.Pow(MainX1 - TheX0, 2) + Math.Pow(MainY1 - TheY0, 2));
                            float X1 = Convert.ToSingle(Myglobals.startXelev + (Distance * Myglobals.Zoomelev));
                            // The vertical line spans from the height of level 1 to the height of
                            // level AllLevels.
                            float Y1 = Convert.ToSingle(Myglobals.startYelev - (levelValue[1] * Myglobals.Zoomelev));
                            float X2 = X1;
                            float Y2 = Convert.ToSingle(Myglobals.startYelev - (levelValue[AllLevels] * Myglobals.Zoomelev));
                            var e = GridStoreAccess.EnsureGridLine(GridLine.Numberelev);
                            e.X1elev = X1; e.Y1elev = Y1; e.X2elev = X2; e.Y2elev = Y2;
                            g.DrawLine(pen, X1, Y1, X2, Y2);
                            // Two names are stacked above the top end: the selected line's name
                            // lower, the crossing line's name 10 pixels higher.
                            g.DrawString(selGl?.Name ?? "", font, mySoldBlackBrush, X2 - 5, Y2 - dn - 10);
                            g.DrawString(ogl?.Name ?? "", font, mySoldBlackBrush, X2 - 5, Y2 - dn - 20);
                        }
                    }
                }
                font.Dispose();
                mySoldBlackBrush.Dispose();
                g.Dispose();
            }
        }

        /// <summary>
        /// Draws the plan view of the grid from the stored 2D coordinates (X12d..Y22d): each
        /// visible line with a circle and its name, dimension lines with spacing labels for the X
        /// and Y groups, and a small red/green axis indicator at startX2d/startY2d.
        /// </summary>
        public void DrowGrid2d()
        {
            if (Myglobals.ShowGrid == 1)
            {
                Graphics g = MIBEZO.Classes.PlanView.PlanVisualStyle.FromPlanImage(MIBEZO.Classes.ViewHosting.ViewRenderTargets.PlanBaseOr(F).Image);
                var pen = new Pen(Color.FromArgb(255, 150, 150, 150), 1);
                var font = new Font("Tahoma", 11, FontStyle.Regular, GraphicsUnit.Pixel);
                var brush = new SolidBrush(Color.FromArgb(255, 150, 150, 150));
                // Text rendering depends on TahreekMaskat2d: value 1 selects single-bit grid-fit,
                // any other value anti-aliasing.
                g.TextRenderingHint = (Myglobals.TahreekMaskat2d == 1) ? System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit
                    : System.Drawing.Text.TextRenderingHint.AntiAlias;
                // Atxt scales the gap between grid ends and their marks with the plan zoom; the
                // other offsets stay fixed in pixels.
                float Atxt = Convert.ToSingle(2 * Myglobals.Zoom2d);
                float d1 = 10;
                float Radius = 40;
                float Ntxt = 5;
                float nx = 28;
                float nx2 = 25;
                float dis = 15;
                float ndis = 20;
                // Goes over all X, Y and XY lines, indices 1..OnX+OnY+OnXY.
                for (int i = 1; i < GridLine.OnX + GridLine.OnY + GridLine.OnXY + 1; i++)
                {
                    var cls = GridStoreAccess.EnsureGridLine(i);

                    if (cls.Visible == 0)
                    {
                        float PointXi = cls.X12d;
                        float PointYi = cls.Y12d;
                        float PointXj = cls.X22d;
                        float PointYj = cls.Y22d;
                        g.DrawLine(pen, PointXi, PointYi, PointXj, PointYj);
                        // Placement of the circle depends on orientation: a vertical line gets it
                        // above its second end, a horizontal line left of its first end, a slanted
                        // line next to its first end without the zoom offset.
                        if (PointXi == PointXj)
                        {
                            // Diameter is Radius/2 = 20 px; centre sits Atxt + 20 px above the
                            // end. Example: Zoom2d 5 gives Atxt 10, so the centre is 30 px above.
                            g.DrawEllipse(pen, PointXj - Radius / 4, PointYj - Atxt - d1 - Radius / 2, Radius / 2, Radius / 2);
                            g.DrawString(cls.Name, font, brush, PointXj - Ntxt, PointYj - Atxt - nx);
                        }
                        else if (PointYi == PointYj)
                        {
                            g.DrawEllipse(pen, PointXi - Atxt - d1 - Radius / 2, PointYi - Radius / 4, Radius / 2, Radius / 2);
                            g.DrawString(cls.Name, font, brush, PointXi - Atxt - nx2, PointYi - Ntxt);
                        }
                        else
                        {
                            g.DrawEllipse(pen, PointXi - d1 - Radius / 2, PointYi - Radius / 4, Radius / 2, Radius / 2);
                            g.DrawString(cls.Name, font, brush, PointXi - nx2, PointYi - Ntxt);
                        }
                    }
                }
                // Dimension row for the X group: one segment per pair of neighbouring X lines
                // (indices i and i+1), so OnX lines give OnX-1 segments and a single line gives
                // none.
                for (int i = 1; i < GridLine.OnX; i++)
                {
                    var cls0 = GridStoreAccess.EnsureGridLine(i);
                    var cls1 = GridStoreAccess.EnsureGridLine(i + 1);
                    // Integer midpoint of the two lines' first-end X. Example: 100 and 250 give
                    // 175, and the label starts at 165.
                    int Datai = (cls0.X12d + cls1.X12d) / 2;
                    int PointYi = cls0.Y22d;
                    int PointXj = cls1.X12d;
                    int PointYj = PointYi;
                    // The label shows the Distance stored on the first line of each pair.
                    g.DrawString(cls0.Distance + " m", font, brush, Datai - 10, PointYi - Atxt - dis);
                    Datai = cls0.X12d;
                    g.DrawLine(pen, Datai, PointYi - Atxt, PointXj, PointYj - Atxt);
                }
                // For each X line, a short extension from its second end up past the dimension row
                // and a 45-degree tick of plus or minus 4 px where the row crosses it.
                for (int i = 1; i < GridLine.OnX + 1; i++)
                {
                    var cls = GridStoreAccess.EnsureGridLine(i);
                    float PointXi = cls.X22d;
                    float PointYi = cls.Y22d;
                    float PointXj = cls.X22d;
                    float PointYj = cls.Y22d - Atxt - d1;
                    g.DrawLine(pen, PointXi, PointYi, PointXj, PointYj);
                    PointXi = cls.X22d - 4;
                    PointYi = cls.Y22d + 4 - Atxt;
                    PointXj = cls.X22d + 4;
                    PointYj = cls.Y22d - 4 - Atxt;
                    g.DrawLine(pen, PointXi, PointYi, PointXj, PointYj);
                }
                // Same dimension scheme for the Y group, indices OnX+1..OnX+OnY, drawn as a
                // vertical row left of the lines' first ends.
                for (int i = GridLine.OnX + 1; i < GridLine.OnX + GridLine.OnY; i++)
                {
                    var cls0 = GridStoreAccess.EnsureGridLine(i);
                    var cls1 = GridStoreAccess.EnsureGridLine(i + 1);
                    int PointXi = cls0.X12d;
                    // Integer midpoint in Y between neighbouring Y lines, used to centre the
                    // spacing label vertically.
                    int Datai = (cls0.Y12d + cls1.Y12d) / 2;
                    int PointXj = cls0.X12d;
                    int PointYj = cls1.Y12d;
                    g.DrawString(cls0.Distance + " m", font, brush, PointXi - Atxt - ndis, Datai - 5);
                    Datai = cls0.Y12d;
                    g.DrawLine(pen, PointXi - Atxt, Datai, PointXj - Atxt, PointYj);
                }
                // For each Y line, a short extension left of its first end and a 45-degree tick
                // where the vertical dimension row crosses it.
                for (int i = GridLine.OnX + 1; i < GridLine.OnX + GridLine.OnY + 1; i++)
                {
                    var cls = GridStoreAccess.EnsureGridLine(i);
                    float PointXi = cls.X12d;
                    float PointYi = cls.Y12d;
                    float PointXj = cls.X12d - Atxt - d1;
                    float PointYj = cls.Y12d;
                    g.DrawLine(pen, PointXi, PointYi, PointXj, PointYj);
                    PointXi = cls.X12d + 4 - Atxt;
                    PointYi = cls.Y12d + 4;
                    PointXj = cls.X12d - 4 - Atxt;
                    PointYj = cls.Y12d - 4;
                    g.DrawLine(pen, PointXi, PointYi, PointXj, PointYj);
                }
                // Larger font for the axis indicator letters.
                font = new Font("Tahoma", 12, FontStyle.Regular, GraphicsUnit.Pixel);
                // Indicator origin comes from the plan start point; arrows are 30 px long with 5
                // by 3 px heads.
                int X0 = Myglobals.startX2d;
                int Y0 = Myglobals.startY2d;
                int X = X0 + 30;
                int Y = Y0;
                // Red arrow pointing right, labelled X.
                pen = new Pen(Color.Red, 1);
                brush = new SolidBrush(Color.Red);
                g.DrawLine(pen, X0, Y0, X, Y);
                g.DrawLine(pen, X, Y, X - 5, Y + 3);
                g.DrawLine(pen, X, Y, X - 5, Y - 3);
                g.DrawString("X", font, brush, X + 3, Y - 7);
                X = X0;
                Y = Y0 - 30;
                // Green arrow pointing up on screen, labelled Y.
                pen = new Pen(Color.Green, 1);
                brush = new SolidBrush(Color.Green);
                g.DrawLine(pen, X0, Y0, X, Y);
                g.DrawLine(pen, X, Y, X - 3, Y + 5);
                g.DrawLine(pen, X, Y, X + 3, Y + 5);
                g.DrawString("Y", font, brush, X - 4, Y - 14);
                font.Dispose();
                brush.Dispose();
                g.Dispose();
            }
        }

        /// <summary>
        /// Draws the 3D view from the segments stored by CalculateGridLine3d, then adds, at height
        /// zero, a one-unit extension beyond each end of every visible grid line with its name.
        /// </summary>
        public void DrawGrid3d()
        {
            if (Myglobals.ShowGrid == 1)
            {
                // Depends on CalculateGridLine3d having filled entries 1..Number3d with the
                // current rotation; stale entries are drawn as stored.
                Graphics g = Graphics.FromImage(MIBEZO.Classes.ViewHosting.ViewRenderTargets.View3DBaseOr(F).Image);
                var pen = new Pen(Color.LightGray);
                var font = new Font("Tahoma", 10, FontStyle.Regular, GraphicsUnit.Pixel);
                var mySoldBlackBrush = new SolidBrush(Color.LightGray);
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                int X1 = 0, Y1 = 0, X2 = 0, Y2 = 0;
                // Each stored segment is drawn at the end of the loop body with whatever pen the
                // branches above left set.
                for (int i = 1; i <= GridLine.Number3d; i++)
                {
                    var gl = GridStoreAccess.EnsureGridLine(i);
                    X1 = gl.X13d;
                    Y1 = gl.Y13d;
                    X2 = gl.X23d;
                    Y2 = gl.Y23d;
                    // Ordinary segments use a thin light-gray pen; only the last three entries
                    // take the axis styles below.
                    if (i < GridLine.Number3d - 2) pen = new Pen(Color.LightGray, 1);
                    // Third-last entry, the X axis from (0,0,0) to (2,0,0): red, width 2.
                    if (i == GridLine.Number3d - 2)
                    {
                        pen = new Pen(Color.Red, 2);
                        mySoldBlackBrush = new SolidBrush(Color.Red);
                        // Arrowhead: two strokes from the projected axis tip back to points 1.8
                        // along the axis and 0.1 off it on either side in Z.
                        Math3DP.PointG myPointGrid = new Math3DP.PointG(1.8, 0, 0.1);
                        myPointGrid.RotateX = Myglobals.tXValue;
                        myPointGrid.RotateY = Myglobals.tYValue;
                        myPointGrid.RotateZ = Myglobals.tZValue;
                        myPointGrid.DrawPoint();
                        int X0 = Myglobals.TheX3d;
                        int Y0 = Myglobals.TheY3d;
                        // X2,Y2 is the stored projected tip of the axis; X0,Y0 the freshly
                        // projected arrowhead point.
                        g.DrawLine(pen, X2, Y2, X0, Y0);
                        myPointGrid = new Math3DP.PointG(1.8, 0, -0.1);
                        myPointGrid.RotateX = Myglobals.tXValue;
                        myPointGrid.RotateY = Myglobals.tYValue;
                        myPointGrid.RotateZ = Myglobals.tZValue;
                        myPointGrid.DrawPoint();
                        X0 = Myglobals.TheX3d;
                        Y0 = Myglobals.TheY3d;
                        g.DrawLine(pen, X2, Y2, X0, Y0);
                        g.DrawString("X", font, mySoldBlackBrush, X2, Y2);
                    }
                    // Second-last entry, the Y axis towards (0,-2,0): green, with the arrowhead
                    // offset in Z.
                    if (i == GridLine.Number3d - 1)
                    {
                        pen = new Pen(Color.Green, 2);
                        mySoldBlackBrush = new SolidBrush(Color.Green);
                        Math3DP.PointG myPointGrid = new Math3DP.PointG(0, -1.8, 0.1);
                        myPointGrid.RotateX = Myglobals.tXValue;
                        myPointGrid.RotateY = Myglobals.tYValue;
                        myPointGrid.RotateZ = Myglobals.tZValue;
                        myPointGrid.DrawPoint();
                        int X0 = Myglobals.TheX3d;
                        int Y0 = Myglobals.TheY3d;
                        g.DrawLine(pen, X2, Y2, X0, Y0);
                        myPointGrid = new Math3DP.PointG(0, -1.8, -0.1);
                        myPointGrid.RotateX = Myglobals.tXValue;
                        myPointGrid.RotateY = Myglobals.tYValue;
                        myPointGrid.RotateZ = Myglobals.tZValue;
                        myPointGrid.DrawPoint();
                        X0 = Myglobals.TheX3d;
                        Y0 = Myglobals.TheY3d;
                        g.DrawLine(pen, X2, Y2, X0, Y0);
                        g.DrawString("Y", font, mySoldBlackBrush, X2, Y2);
                    }
                    // Last entry, the Z axis towards (0,0,-2): blue, with the arrowhead offsets
                    // taken diagonally in X and Y.
                    if (i == GridLine.Number3d)
                    {
                        pen = new Pen(Color.Blue, 2);
                        mySoldBlackBrush = new SolidBrush(Color.Blue);
                        Math3DP.PointG myPointGrid = new Math3DP.PointG(-0.1, 0.1, -1.8);
                        myPointGrid.RotateX = Myglobals.tXValue;
                        myPointGrid.RotateY = Myglobals.tYValue;
                        myPointGrid.RotateZ = Myglobals.tZValue;
                        myPointGrid.DrawPoint();
                        int X0 = Myglobals.TheX3d;
                        int Y0 = Myglobals.TheY3d;
                        g.DrawLine(pen, X2, Y2, X0, Y0);
                        myPointGrid = new Math3DP.PointG(0.1, -0.1, -1.8);
                        myPointGrid.RotateX = Myglobals.tXValue;
                        myPointGrid.RotateY = Myglobals.tYValue;
                        myPointGrid.RotateZ = Myglobals.tZValue;
                        myPointGrid.DrawPoint();
                        X0 = Myglobals.TheX3d;
                        Y0 = Myglobals.TheY3d;
                        g.DrawLine(pen, X2, Y2, X0, Y0);
                        g.DrawString("Z", font, mySoldBlackBrush, X2, Y2);
                    }
                    // Drawn after the branches, so the axis segments themselves use their coloured
                    // width-2 pen.
                    g.DrawLine(pen, X1, Y1, X2, Y2);
                }
                // Gray brush and light-gray pen for the grid-end extensions and names.
                mySoldBlackBrush = new SolidBrush(Color.Gray);
                pen = new Pen(Color.LightGray, 1);
                // Uses the real plan coordinates of the source lines, not the stored 3D slots, and
                // always at Z = 0.
                for (int i = 1; i <= GridLine.OnX + GridLine.OnY + GridLine.OnXY; i++)
                {
                    var cls = GridStoreAccess.EnsureGridLine(i);
                    if (cls.Visible == 0)
                    {
                        // The angle from AmsDraw.Angulo is treated as degrees and converted to
                        // radians for Cos and Sin.
                        double Bayes = AmsDraw.Angulo(cls.X1Real, cls.Y1Real, cls.X2Real, cls.Y2Real);
                        Bayes = Bayes * Math.PI / 180;
                        // The offset is taken before Y is negated, because the direction comes
                        // from the unnegated real coordinates.
                        double pX1 = cls.X1Real - 1 * Math.Cos(Bayes);
                        double pY1 = cls.Y1Real - 1 * Math.Sin(Bayes);
                        pY1 = -1 * pY1;
                        double pZ1 = 0;
                        Math3DP.PointG myPointGrid = new Math3DP.PointG(pX1, pY1, pZ1);
                        myPointGrid.RotateX = Myglobals.tXValue;
                        myPointGrid.RotateY = Myglobals.tYValue;
                        myPointGrid.RotateZ = Myglobals.tZValue;
                        myPointGrid.DrawPoint();
                        X1 = Myglobals.TheX3d;
                        Y1 = Myglobals.TheY3d;
                        pX1 = cls.X1Real;
                        pY1 = cls.Y1Real;
                        pY1 = -1 * pY1;
                        pZ1 = 0;
                        myPointGrid = new Math3DP.PointG(pX1, pY1, pZ1);
                        myPointGrid.RotateX = Myglobals.tXValue;
                        myPointGrid.RotateY = Myglobals.tYValue;
                        myPointGrid.RotateZ = Myglobals.tZValue;
                        myPointGrid.DrawPoint();
                        X2 = Myglobals.TheX3d;
                        Y2 = Myglobals.TheY3d;
                        g.DrawLine(pen, X1, Y1, X2, Y2);
                        // The name is drawn at the outer end of the extension, one unit beyond the
                        // line's first end.
                        g.DrawString(cls.Name, font, mySoldBlackBrush, X1, Y1);
                        // Second extension goes one unit past the second end, in the opposite
                        // direction from the first.
                        pX1 = cls.X2Real + 1 * Math.Cos(Bayes);
                        pY1 = cls.Y2Real + 1 * Math.Sin(Bayes);
                        pY1 = -1 * pY1;
                        pZ1 = 0;
                        myPointGrid = new Math3DP.PointG(pX1, pY1, pZ1);
                        myPointGrid.RotateX = Myglobals.tXValue;
                        myPointGrid.RotateY = Myglobals.tYValue;
                        myPointGrid.RotateZ = Myglobals.tZValue;
                        myPointGrid.DrawPoint();
                        X1 = Myglobals.TheX3d;
                        Y1 = Myglobals.TheY3d;
                        pX1 = cls.X2Real;
                        pY1 = cls.Y2Real;
                        pY1 = -1 * pY1;
                        pZ1 = 0;
                        myPointGrid = new Math3DP.PointG(pX1, pY1, pZ1);
                        myPointGrid.RotateX = Myglobals.tXValue;
                        myPointGrid.RotateY = Myglobals.tYValue;
                        myPointGrid.RotateZ = Myglobals.tZValue;
                        myPointGrid.DrawPoint();
                        X2 = Myglobals.TheX3d;
                        Y2 = Myglobals.TheY3d;
                        g.DrawLine(pen, X1, Y1, X2, Y2);
                        g.DrawString(cls.Name, font, mySoldBlackBrush, X1, Y1);
                    }
                }
                g.Dispose();
            }
        }

        /// <summary>
        /// Hands the 3D navigation drawing to View3DNavLod.Draw, passing drawGrid through.
        /// </summary>
        public void DrawNavigationLod(bool drawGrid)
        {
            // F is filled lazily from the main form when it has not been set.
            if (F == null) F = MainForm.TryGetMainForm();
            // Nothing is drawn unless F is a MainForm; the pattern also gives the typed reference
            // passed on.
            if (!(F is MainForm mf)) return;
            MIBEZO.Classes.View3D.View3DNavLod.Draw(mf, drawGrid);
        }

        /// <summary>
        /// Shortcut that always asks the navigation drawer to include the grid.
        /// </summary>
        public void DrawGrid3dLod()
        {
            DrawNavigationLod(drawGrid: true);
        }

        /// <summary>
        /// Draws frames onto the 3D view image through View3DNavLod.DrawFramesOnto, between the
        /// begin and end calls of AmsDraw's 3D projection navigation batch.
        /// </summary>
        public void DrawFrame3dLod()
        {
            // Returns before starting the batch when there is no image to draw on.
            if (MIBEZO.Classes.ViewHosting.ViewRenderTargets.View3DBaseOr(F).Image == null) return;
            AmsDraw.Begin3DProjectionNavBatch();
            Graphics g = Graphics.FromImage(MIBEZO.Classes.ViewHosting.ViewRenderTargets.View3DBaseOr(F).Image);
            // Anti-aliasing is turned off for this pass.
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            MIBEZO.Classes.View3D.View3DNavLod.DrawFramesOnto(g);
            g.Dispose();
            AmsDraw.End3DProjectionNavBatch();
        }
    }
}
