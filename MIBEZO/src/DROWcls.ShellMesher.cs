/*
 * Draws footing labels and rebar layouts onto the 2D plan image, builds mesh lines and four-point
 * mesh elements for shells from their corner joints, and holds small drawing helpers for plan-view
 * wall pieces and depth-tested 3D faces and lines. Meshing runs from CalculateShellMesh into
 * CalculateWallMesh, which either reuses stored mesh settings or interpolates evenly spaced lines
 * between opposite shell edges and then stores them. CalculateMeshJoints later reads those stored
 * lines back, intersects each X line with each Y line, and merges coincident points into the
 * shared JointMesh table before grouping them into elements. The drawing helpers get their
 * graphics, pens, depth buffer and eye position through ref parameters rather than fields.
 */
using MIBEZO.Classes.ViewHosting;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Classes.PlanView;

namespace MIBEZO
{
    internal partial class DROWcls
    {
        /// <summary>
        /// Holds the form returned by MainForm.TryGetMainForm when the object is built;
        /// DrawFootingText2D passes it to ViewRenderTargets.PlanBaseOr, and IsFaceSelected checks
        /// it for null before reading stair elements.
        /// </summary>
        private MainForm F = MainForm.TryGetMainForm();
        private double tollerance = 0.001;
        double PowerScaleElev = 1;
        double PowerScale2d = 1;
        double PowerScale3D = 1;

        private int GridNumberSX = 0;
        private int GridNumberSY = 0;


        private double[] TX1Rx = new double[500];
        private double[] TY1Rx = new double[500];
        private double[] TX2Rx = new double[500];
        private double[] TY2Rx = new double[500];
        private double[] TX1Ry = new double[500];
        private double[] TY1Ry = new double[500];
        private double[] TX2Ry = new double[500];
        private double[] TY2Ry = new double[500];
        private int[] bArray = new int[1];
        private int[] BeamTypeToDraw = new int[1];

        double DikkaMilli = 0;
        double AttanDikka = 0.001;
        int RoundAria = 5;
        double DekkaOnLine = 0.0001;
        public int AriaNo = 0;
        /// <summary>
        /// These arrays set a fixed capacity of 10000 areas with up to 100 points each.
        /// </summary>
        public int[] AriaPointNo = new int[10000];
        public double[,] AriaPointX = new double[10000, 100];
        public double[,] AriaPointY = new double[10000, 100];
        public double[] AriaAria = new double[10000];

        private double[] PointXReal = new double[1];
        private double[] PointYReal = new double[1];
        private double[] LineX1Real = new double[1];
        private double[] LineY1Real = new double[1];
        private double[] LineX2Real = new double[1];
        private double[] LineY2Real = new double[1];
        private int[] LineVisible = new int[1];
        private int[] LineF = new int[1];
        private int[] LineS = new int[1];
        int INTERSECTION = 0;
        private double TheX0 = 0;
        private double TheY0 = 0;
        private double TheZ0 = 0;
        private int forarias = 0;
        private double Distance = 0;

        /// <summary>
        /// Footings are numbered from 1 up to forFootingDesigner.FootingNumber, so slot 0 of the
        /// footing arrays is never read here. Any exception is swallowed by the empty catch, so a
        /// failure partway leaves on the plan image whatever was drawn before it.
        /// </summary>
        private void DrawFootingText2D()
        {
            if (forFootingDesigner.FootingNumber > 0)
            {
                try
                {
                    // Nothing is drawn unless the details flag or the rebar flag is 1.
                    // VeiwFootingValue only adds labels inside the rebar branch.
                    if (forFootingDesigner.VeiwFootingDetails == 1 || forFootingDesigner.VeiwFootingRebar == 1)
                    {
                        // Text and lines go straight onto the plan base image, so they stay on it
                        // until that image is redrawn.
                        Graphics g = PlanVisualStyle.FromPlanImage(ViewRenderTargets.PlanBaseOr(F).Image);
                        Pen RebarPen = new Pen(Color.Green, 1f);
                        Pen RebarPen1 = new Pen(Color.Black, 1.0f);
                        Pen RebarPen2 = new Pen(Color.Purple, 1.0f);
                        Font F2 = new Font("Tahoma", Myglobals.TheFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
                        SolidBrush F2B = new SolidBrush(Color.Black);
                        SolidBrush F2B1 = new SolidBrush(Color.Green);
                        SolidBrush F2B2 = new SolidBrush(Color.Purple);
                        SolidBrush F2B3 = new SolidBrush(Color.Blue);
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        float xf1 = 0F;
                        float yf1 = 0;
                        float xf2 = 0;
                        float yf2 = 0;
                        float xf3 = 0;
                        float yf3 = 0;
                        float xf4 = 0;
                        float yf4 = 0;
                        double RoundedVal = 0;
                        // For each footing, its joint gives the screen position and its shell
                        // gives the visibility value and the rotation.
                        for (int FootingNumber = 1; FootingNumber <= forFootingDesigner.FootingNumber; FootingNumber++)
                        {
                            int TheJoint = forFootingDesigner.JointInFooting[FootingNumber];
                            int TheShell = forFootingDesigner.FootingInShell[FootingNumber];
                            // Only footings whose shell reports visibility value 0 and whose joint
                            // Z equals the selected story's level are annotated. That Z test is
                            // exact equality with no tolerance.
                            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellVisible(TheShell) == 0)
                            {
                                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(TheJoint) == levelValue[Myglobals.SelectedStory])
                                {
                                    if (forFootingDesigner.VeiwFootingDetails == 1)
                                    {
                                        // The details text is a stack: the blue number sits 10 px
                                        // right of the joint, and each black line below it drops
                                        // 15 px and moves back to the joint's X. For a joint at
                                        // (200,300), the number is drawn at (210,300), "Footing n"
                                        // at (200,315), BF at 330, LF at 345, DF at 360 and HF at
                                        // 375.
                                        xf3 = (float)MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay2dX(TheJoint) + 10;
                                        yf3 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay2dY(TheJoint);
                                        g.DrawString(FootingNumber.ToString(), F2, F2B3, xf3, yf3);
                                        // Values are rounded to Myglobals.RoundingL decimals only
                                        // for display; the stored footing sizes are not changed.
                                        RoundedVal = Math.Round(forFootingDesigner.FootingBF[FootingNumber], Myglobals.RoundingL);
                                        yf3 = yf3 + 15;
                                        g.DrawString("Footing " + FootingNumber.ToString(), F2, F2B, xf3 - 10, yf3);

                                        yf3 = yf3 + 15;
                                        g.DrawString("BF= " + RoundedVal.ToString(), F2, F2B, xf3 - 10, yf3);
                                        RoundedVal = Math.Round(forFootingDesigner.FootingLF[FootingNumber], Myglobals.RoundingL);
                                        yf3 = yf3 + 15;
                                        g.DrawString("LF= " + RoundedVal.ToString(), F2, F2B, xf3 - 10, yf3);
                                        RoundedVal = Math.Round(forFootingDesigner.FootingdF[FootingNumber], Myglobals.RoundingL);
                                        yf3 = yf3 + 15;
                                        g.DrawString("DF= " + RoundedVal.ToString(), F2, F2B, xf3 - 10, yf3);
                                        RoundedVal = Math.Round(forFootingDesigner.FootingHF[FootingNumber], Myglobals.RoundingL);
                                        yf3 = yf3 + 15;
                                        g.DrawString("HF= " + RoundedVal.ToString(), F2, F2B, xf3 - 10, yf3);
                                    }
                                    if (forFootingDesigner.VeiwFootingRebar == 1)
                                    {
                                        // The shell angle is converted from degrees to radians.
                                        // Its cosine and sine rotate every endpoint about the
                                        // joint's screen position: a point (x,y) relative to the
                                        // joint becomes (x·a + y·b, −x·b + y·a).
                                        double RotateAngle = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellRotateAngle(TheShell) * Math.PI / 180;
                                        double a = Math.Cos(RotateAngle);
                                        double b = Math.Sin(RotateAngle);
                                        // The width drawn along screen X is read from FootingLF,
                                        // and the length along screen Y from FootingBF. D1 and D2
                                        // are read from the FootingN arrays and act as bar counts
                                        // (loop bounds). N1 and N2 are read from the FootingD
                                        // arrays; they are divided by 1000 in the cover and
                                        // printed after "T".
                                        double BfD2 = forFootingDesigner.FootingLF[FootingNumber];
                                        double LfD2 = forFootingDesigner.FootingBF[FootingNumber];
                                        Int32 N1 = forFootingDesigner.FootingD1[FootingNumber];
                                        Int32 N2 = forFootingDesigner.FootingD2[FootingNumber];
                                        Int32 D1 = forFootingDesigner.FootingN1[FootingNumber];
                                        Int32 D2 = forFootingDesigner.FootingN2[FootingNumber];
                                        // The bar zone is the footing size less 0.1 and less
                                        // N/1000. For example, with BfD2 = 2.0 and N2 = 16, BF =
                                        // 2.0 − 0.1 − 0.016 = 1.884. Spacing divides the zone into
                                        // count − 1 gaps, so with LF = 1.884 and D1 = 10, S1 ≈
                                        // 0.2093.
                                        double BF = BfD2 - 0.1 - N2 / 1000.0;
                                        double LF = LfD2 - 0.1 - N1 / 1000.0;
                                        double S1 = LF / (D1 - 1);
                                        double S2 = BF / (D2 - 1);
                                        double xxx1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay2dX(TheJoint);
                                        double yyy1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay2dY(TheJoint);
                                        // These are the unrotated rectangle bounds in pixels,
                                        // centred on the joint: BF spans screen X and LF spans
                                        // screen Y, both scaled by Zoom2d.
                                        float x1 = (float)(xxx1 - BF * Myglobals.Zoom2d / 2);
                                        float y1 = (float)(yyy1 - LF * Myglobals.Zoom2d / 2);
                                        float x2 = (float)(xxx1 + BF * Myglobals.Zoom2d / 2);
                                        float y2 = (float)(yyy1 + LF * Myglobals.Zoom2d / 2);
                                        // D1 green bars run across the width. Bar i sits
                                        // (i−1)·S1·Zoom2d below the top edge, so the last bar
                                        // lands on y2. At 90° (a = 0, b = 1), the relative point
                                        // (10,0) maps to (0,−10).
                                        for (int i = 1; i <= D1; i++)
                                        {
                                            xf1 = (float)(x1 - xxx1);
                                            yf1 = (float)(y1 + (i - 1) * S1 * Myglobals.Zoom2d - yyy1);
                                            xf2 = (float)(x2 - xxx1);
                                            yf2 = yf1;
                                            xf3 = (float)(xf1 * a + yf1 * b + xxx1);
                                            yf3 = (float)(-xf1 * b + yf1 * a + yyy1);
                                            xf4 = (float)(xf2 * a + yf2 * b + xxx1);
                                            yf4 = (float)(-xf2 * b + yf2 * a + yyy1);
                                            g.DrawLine(RebarPen, xf3, yf3, xf4, yf4);
                                        }
                                        // D2 purple bars run along the length, from the left edge
                                        // x1 to the right edge x2, rotated the same way.
                                        for (int i = 1; i <= D2; i++)
                                        {
                                            xf1 = (float)(x1 + (i - 1) * S2 * Myglobals.Zoom2d - xxx1);
                                            yf1 = (float)(y1 - yyy1);
                                            xf2 = xf1;
                                            yf2 = (float)(y2 - yyy1);
                                            xf3 = (float)(xf1 * a + yf1 * b + xxx1);
                                            yf3 = (float)(-xf1 * b + yf1 * a + yyy1);
                                            xf4 = (float)(xf2 * a + yf2 * b + xxx1);
                                            yf4 = (float)(-xf2 * b + yf2 * a + yyy1);
                                            g.DrawLine(RebarPen2, xf3, yf3, xf4, yf4);
                                        }

                                        // Each label hangs on a 30 px black leader. The first
                                        // leaves the bottom edge at one sixth of the width, and
                                        // the second leaves the right edge at one sixth of the
                                        // height. Both leaders are rotated with the bars, so they
                                        // stay square to the footing edges.
                                        if (forFootingDesigner.VeiwFootingValue == 1)
                                        {

                                            xf1 = (float)(x1 + (x2 - x1) / 6 - xxx1);
                                            yf1 = (float)(y2 - yyy1);
                                            xf2 = xf1;
                                            yf2 = (float)(y2 + 30 - yyy1);
                                            xf3 = (float)(xf1 * a + yf1 * b + xxx1);
                                            yf3 = (float)(-xf1 * b + yf1 * a + yyy1);
                                            xf4 = (float)(xf2 * a + yf2 * b + xxx1);
                                            yf4 = (float)(-xf2 * b + yf2 * a + yyy1);
                                            g.DrawLine(RebarPen1, xf3, yf3, xf4, yf4);
                                            String S = D1.ToString() + " T " + N1.ToString();
                                            float Len = (float)g.MeasureString(S, F2).Width;
                                            // Half the measured text width is subtracted so the
                                            // label is centred on the leader's outer end. The text
                                            // itself is drawn unrotated, 2 px below that end.
                                            float xff4 = xf4 - Len / 2;

                                            g.DrawString(S, F2, F2B1, xff4, yf4 + 2);

                                            xf1 = (float)(x2 - xxx1);
                                            yf1 = (float)(y1 + (y2 - y1) / 6 - yyy1);
                                            xf2 = xf1 + 30;
                                            yf2 = yf1;
                                            xf3 = (float)(xf1 * a + yf1 * b + xxx1);
                                            yf3 = (float)(-xf1 * b + yf1 * a + yyy1);
                                            xf4 = (float)(xf2 * a + yf2 * b + xxx1);
                                            yf4 = (float)(-xf2 * b + yf2 * a + yyy1);
                                            g.DrawLine(RebarPen1, xf3, yf3, xf4, yf4);
                                            S = D2.ToString() + " T " + N2.ToString();
                                            Len = (float)g.MeasureString(S, F2).Width;
                                            xff4 = xf4 - Len / 2;

                                            g.DrawString(S, F2, F2B2, xff4, yf4 + 2);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch { }
            }
        } //it is DrawFootingText2D

        public partial class ShellMesher
        {
            /// <summary>
            /// Rounding runs after CalculateWallMesh has stored the mesh lines for this shell, so
            /// it acts on the freshly stored values.
            /// </summary>
            public void CalculateShellMesh(int shellIndex, bool preserveExistingMesh = false)
            {
                CalculateWallMesh(shellIndex, preserveExistingMesh);
                RoundMeshCoordinates(shellIndex);
            }

            /// <summary>
            /// Returns true only when the shell type is 1, its section resolves to a slab through
            /// SlabStoreAccess, and that slab's MType is 1. A failed or null lookup yields false,
            /// so the shell is meshed as usual.
            /// </summary>
            private bool IsSlabExcluded(int shellIndex)
            {
                int section = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSection(shellIndex);
                MIBEZO.Classes.StructuralSlab slab;
                return MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(shellIndex) == 1
                    && MIBEZO.Core.Model.SlabStoreAccess.TryGetSlab(section, out slab)
                    && slab != null
                    && slab.MType == 1;
            }

            /// <summary>
            /// Corner geometry is re-read from the joints even when the existing mesh settings are
            /// kept. StoreMeshLinesForWall runs after either branch, so stored lines always reflect
            /// the current corner positions.
            /// </summary>
            private void CalculateWallMesh(int shellIndex, bool preserveExistingMesh)
            {
                WallGeometry geometry = GetWallGeometry(shellIndex);

                if (preserveExistingMesh)
                {
                    UseExistingMeshSettings(shellIndex);
                }
                else
                {
                    CalculateMeshLinesForWall(shellIndex, geometry);
                }

                StoreMeshLinesForWall(shellIndex, geometry);
            }


            /// <summary>
            /// Corner order here sets the direction of the mesh lines: Point1 is shell joint 4,
            /// Point2 joint 1, Point3 joint 3 and Point4 joint 2.
            /// </summary>
            private WallGeometry GetWallGeometry(int shellIndex)
            {
                // Each corner is a new JointPoint that also carries the model joint id, built by
                // GetJointCoordinates.
                return new WallGeometry
                {
                    Point1 = GetJointCoordinates(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, 4)),
                    Point2 = GetJointCoordinates(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, 1)),
                    Point3 = GetJointCoordinates(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, 3)),
                    Point4 = GetJointCoordinates(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, 2))
                };
            }

            /// <summary>
            /// X lines are interpolated between edge Point1→Point2 and edge Point3→Point4; Y lines
            /// between Point1→Point3 and Point2→Point4. A count of n divisions yields n + 1 lines,
            /// so NumberOfLinesX = 4 gives lines at fractions 0, 0.25, 0.5, 0.75 and 1.
            /// </summary>
            private void CalculateMeshLinesForWall(int shellIndex, WallGeometry geometry)
            {
                MeshSettings settings = GetMeshSettings(shellIndex);

                var xLines = CalculateDirectionalLines(
                    geometry.Point1, geometry.Point2,
                    geometry.Point3, geometry.Point4,
                    settings.NumberOfLinesX);

                var yLines = CalculateDirectionalLines(
                    geometry.Point1, geometry.Point3,
                    geometry.Point2, geometry.Point4,
                    settings.NumberOfLinesY);

                StoreMeshLines(shellIndex, xLines, yLines);
            }

            /// <summary>
            /// Line i joins the point at fraction i/n along the first edge to the same fraction
            /// along the second edge. The first line is start1–start2 and the last is end1–end2, so
            /// the outer lines lie on the shell boundary. For an edge of length 6 with n = 3, the
            /// points fall at distances 0, 2, 4 and 6.
            /// </summary>
            private List<MeshLine> CalculateDirectionalLines(
                JointPoint start1, JointPoint end1,
                JointPoint start2, JointPoint end2,
                int numberOfDivisions)
            {
                var lines = new List<MeshLine>();
                double totalLength1 = CalculateDistance(start1, end1);
                double totalLength2 = CalculateDistance(start2, end2);

                Vector3D direction1 = CalculateDirection(start1, end1, totalLength1);
                Vector3D direction2 = CalculateDirection(start2, end2, totalLength2);

                double divisionLength1 = totalLength1 / numberOfDivisions;
                double divisionLength2 = totalLength2 / numberOfDivisions;

                for (int i = 0; i <= numberOfDivisions; i++)
                {
                    // The factor reduces to i/n, and InterpolatePoint multiplies it back by the
                    // edge length. Each point is therefore the start plus the unit direction times
                    // i·divisionLength.
                    double factor1 = (i * divisionLength1) / totalLength1;
                    JointPoint point1 = InterpolatePoint(start1, end1, direction1, factor1, totalLength1);

                    double factor2 = (i * divisionLength2) / totalLength2;
                    JointPoint point2 = InterpolatePoint(start2, end2, direction2, factor2, totalLength2);

                    lines.Add(new MeshLine(point1, point2));
                }

                return lines;
            }

            /// <summary>
            /// Only shell type 2 is meshed here, after the slab exclusion test. The stored mesh
            /// lines are read 1-based, and the intersection points are collected X-major: the pair
            /// (i,j) lands at list position (i−1)·NY + (j−1). CreateMeshElements reads the list as
            /// that full grid, so it relies on one point per pair.
            /// </summary>
            public void CalculateMeshJoints(int shellIndex)
            {
                if (IsSlabExcluded(shellIndex)) return;
                // The braces after this guard open a plain scope, not a conditional body.
                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(shellIndex) != 2) return;
                {
                    var points = new List<JointPoint>();
                    var elements = new List<MeshElement>();

                    // Find all intersection points

                    for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(shellIndex); i++)
                    {
                        for (int j = 1; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(shellIndex); j++)
                        {
                            JointPoint intersection = FindLineIntersection(
                                GetMeshLineX(shellIndex, i),
                                GetMeshLineY(shellIndex, j));

                            if (intersection != null)
                            {
                                // Existing joints within tolerance are reused, so shells that
                                // share an edge share the same JointMesh entries.
                                var newPoint = AddOrGetJoint(intersection, shellIndex);
                                points.Add(newPoint);
                            }
                        }
                    }

                    // Create elements from points
                    CreateMeshElements(shellIndex, points, elements);

                    // Store the mesh elements
                    StoreMeshElements(elements);
                }
            }

            /// <summary>
            /// Scans JointMesh entries 1..Number in order and returns a copy of the first one
            /// within tolerance, with its id. Each lookup costs one pass over all existing joints.
            /// A new point mutates the caller's object by setting its Id.
            /// </summary>
            private JointPoint AddOrGetJoint(JointPoint point, int shellIndex)
            {
                // Check for existing point
                for (int i = 1; i <= JointMesh.Number; i++)
                {
                    if (IsSamePoint(point, new JointPoint // Convert existing joint to point
                    {
                        X = JointMesh.XReal[i],
                        Y = JointMesh.YReal[i],
                        Z = JointMesh.ZReal[i]
                    }))
                    {
                        return new JointPoint
                        {
                            X = JointMesh.XReal[i],
                            Y = JointMesh.YReal[i],
                            Z = JointMesh.ZReal[i],
                            Id = i
                        };
                    }
                }

                // If allocation fails, the point comes back with Id 0 and is not written to
                // JointMesh.
                if (!MIBEZO.Core.Model.LegacyJointMeshAllocator.TryAllocateNext(true))
                    return new JointPoint { X = point.X, Y = point.Y, Z = point.Z, Id = 0 };

                // Store new joint
                JointMesh.XReal[JointMesh.Number] = point.X;
                // The writes use JointMesh.Number after TryAllocateNext returned true, so the new
                // joint lands in the slot the allocator reports as current.
                JointMesh.YReal[JointMesh.Number] = point.Y;
                JointMesh.ZReal[JointMesh.Number] = point.Z;
                // InShell records which shell created the joint; a reused joint keeps the shell
                // that first created it.
                JointMesh.InShell[JointMesh.Number] = shellIndex;

                point.Id = JointMesh.Number;
                return point;
            }

            /// <summary>
            /// This is a per-axis box test, not a distance test: all three coordinate differences
            /// must be strictly below _tolerance. A difference exactly equal to _tolerance on any
            /// axis counts as a different point.
            /// </summary>
            private bool IsSamePoint(JointPoint p1, JointPoint p2)
            {
                return Math.Abs(p1.X - p2.X) < _tolerance &&
                       Math.Abs(p1.Y - p2.Y) < _tolerance &&
                       Math.Abs(p1.Z - p2.Z) < _tolerance;
            }

            /// <summary>
            /// xLines and yLines here are cell counts, one less than the number of stored lines.
            /// Element ids continue from ShellMesh.Number plus the elements already built in this
            /// call; nothing reaches ShellMesh until StoreMeshElements runs.
            /// </summary>
            private void CreateMeshElements(int shellIndex, List<JointPoint> points, List<MeshElement> elements)
            {
                int xLines = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(shellIndex) - 1;
                int yLines = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(shellIndex) - 1;

                for (int i = 0; i < xLines; i++)
                {
                    for (int j = 0; j < yLines; j++)
                    {
                        // The row stride is yLines + 1, which is the Y line count. The corners
                        // idx, idx+1, idx+yLines+2 and idx+yLines+1 go around the cell in order.
                        // With 3 X lines and 4 Y lines (yLines = 3), cell (1,2) gives idx = 6 and
                        // corners 6, 7, 11 and 10.
                        int idx = i * (yLines + 1) + j;
                        var element = new MeshElement
                        {
                            Id = ShellMesh.Number + elements.Count + 1,
                            ShellIndex = shellIndex,
                            Points = new[]
                            {
                                points[idx],
                                points[idx + 1],
                                points[idx + yLines + 2],
                                points[idx + yLines + 1]
                            }
                        };
                        elements.Add(element);
                    }
                }
            }

            /// <summary>
            /// Copies the model joint's X, Y and Z and keeps its id, so corner points can still be
            /// traced to their source joints.
            /// </summary>
            private JointPoint GetJointCoordinates(int jointId)
            {
                return new JointPoint
                {
                    X = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(jointId),
                    Y = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(jointId),
                    Z = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(jointId),
                    Id = jointId
                };
            }

            private double CalculateDistance(JointPoint p1, JointPoint p2)
            {
                double dx = p2.X - p1.X;
                double dy = p2.Y - p1.Y;
                double dz = p2.Z - p1.Z;
                return Math.Sqrt(dx * dx + dy * dy + dz * dz);
            }

            /// <summary>
            /// Divides the edge vector by its length to get a unit direction. Coincident endpoints
            /// give a length of 0, and the double division then produces NaN components.
            /// </summary>
            private Vector3D CalculateDirection(JointPoint from, JointPoint to, double length)
            {
                return new Vector3D
                {
                    X = (to.X - from.X) / length,
                    Y = (to.Y - from.Y) / length,
                    Z = (to.Z - from.Z) / length
                };
            }

            /// <summary>
            /// The point is start + direction × factor × totalLength. For factor 0.5 on a 6-unit
            /// edge, that is 3 units from the start. Id is left at its default.
            /// </summary>
            private JointPoint InterpolatePoint(JointPoint start, JointPoint end,
                                              Vector3D direction, double factor, double totalLength)
            {
                double scaledDistance = factor * totalLength;
                return new JointPoint
                {
                    X = start.X + (direction.X * scaledDistance),
                    Y = start.Y + (direction.Y * scaledDistance),
                    Z = start.Z + (direction.Z * scaledDistance)
                };
            }

            /// <summary>
            /// Rebuilds stored X line number index of the shell from six per-coordinate getters;
            /// index is 1-based, as CalculateMeshJoints passes it.
            /// </summary>
            private MeshLine GetMeshLineX(int shellIndex, int index)
            {
                return new MeshLine(
                    new JointPoint
                    {
                        X = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXx1(shellIndex, index),
                        Y = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXy1(shellIndex, index),
                        Z = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXz1(shellIndex, index)
                    },
                    new JointPoint
                    {
                        X = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXx2(shellIndex, index),
                        Y = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXy2(shellIndex, index),
                        Z = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXz2(shellIndex, index)
                    });
            }

            /// <summary>
            /// Same as GetMeshLineX, but for the shell's stored Y lines.
            /// </summary>
            private MeshLine GetMeshLineY(int shellIndex, int index)
            {
                return new MeshLine(
                    new JointPoint
                    {
                        X = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYx1(shellIndex, index),
                        Y = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYy1(shellIndex, index),
                        Z = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYz1(shellIndex, index)
                    },
                    new JointPoint
                    {
                        X = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYx2(shellIndex, index),
                        Y = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYy2(shellIndex, index),
                        Z = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYz2(shellIndex, index)
                    });
            }

            /// <summary>
            /// The result comes back through AmsDraw's static fields, not a return value, so it
            /// must be read right after the call, before any other intersection call overwrites it.
            /// Any INTERSECTION value other than 1 yields null.
            /// </summary>
            private JointPoint FindLineIntersection(MeshLine line1, MeshLine line2)
            {
                AmsDraw.TwoLinesIntersection3D(1,
                    line1.Start.X, line1.Start.Y, line1.Start.Z,
                    line1.End.X, line1.End.Y, line1.End.Z,
                    line2.Start.X, line2.Start.Y, line2.Start.Z,
                    line2.End.X, line2.End.Y, line2.End.Z);

                if (AmsDraw.INTERSECTION == 1)
                {
                    return new JointPoint
                    {
                        X = AmsDraw.Xdouble,
                        Y = AmsDraw.Ydouble,
                        Z = AmsDraw.Zdouble
                    };
                }
                return null;
            }
        }

        /// <summary>
        /// Unpacks the origin and the three axis vectors held in a and forwards them, with the
        /// segment endpoints, to DrawElevSupportLocalLine using a.g and a.penB.
        /// </summary>
        private static void ccl(
            double x1, double y1, double z1,
            double x2, double y2, double z2,
            ref arz a)
        {
            DrawElevSupportLocalLine(
                a.g, a.penB,
                a.ox, a.oy, a.oz,
                a.a1x, a.a1y, a.a1z,
                a.a2x, a.a2y, a.a2z,
                a.a3x, a.a3y, a.a3z,
                x1, y1, z1, x2, y2, z2);
        }

        /// <summary>
        /// Gives the left and right corners at station s along the segment from (x1,y1) in unit
        /// direction (ux,uy), offset by half along the normal. Within 1e-6 of a joined start or
        /// end, the precomputed joint corners are returned instead. Next, crossing cuts may clip
        /// the corners. Otherwise, with start (0,0), u = (1,0), n = (0,1), half = 0.1 and s = 2,
        /// left is (2,0.1) and right is (2,−0.1).
        /// </summary>
        private static void ccm(double s, bool clipAsStart,
            out double lx, out double ly, out double rx, out double ry,
            ref ari a)
        {
            if (s <= 1e-6 && a.joinStart)
            {
                lx = a.lx1; ly = a.ly1; rx = a.rx1; ry = a.ry1;
                return;
            }
            if (s >= a.len - 1e-6 && a.joinEnd)
            {
                lx = a.lx2; ly = a.ly2; rx = a.rx2; ry = a.ry2;
                return;
            }
            if (TryClipBranchCornersAtCrossingStation(a.x1, a.y1, a.x2, a.y2, a.half, s, clipAsStart, a.crossCuts,
                    out lx, out ly, out rx, out ry))
                return;
            double cx = a.x1 + a.ux * s, cy = a.y1 + a.uy * s;
            lx = cx + a.nx * a.half; ly = cy + a.ny * a.half;
            rx = cx - a.nx * a.half; ry = cy - a.ny * a.half;
        }

        /// <summary>
        /// Draws the piece between stations s0 and s1 as a filled quad plus its two side faces;
        /// pieces shorter than 1e-4 are skipped. Only the start station may be clipped as a start,
        /// while the end station always passes false.
        /// </summary>
        private void ccn(double s0, double s1, bool drawStartCap, bool drawEndCap, bool clipStart,
            ref arh a, ref ari b)
        {
            if (s1 - s0 < 1e-4) return;
            ccm(s0, clipStart, out double lx0, out double ly0, out double rx0, out double ry0, ref b);
            ccm(s1, false, out double lx1, out double ly1, out double rx1, out double ry1, ref b);
            var poly = new System.Drawing.Point[5];
            // The polygon runs left0, left1, right1, right0 and closes by repeating the first
            // point. The end cap is therefore poly[1]–poly[2] at s1, and the start cap is
            // poly[3]–poly[0] at s0.
            poly[0] = PlanToScreen(lx0, ly0);
            poly[1] = PlanToScreen(lx1, ly1);
            poly[2] = PlanToScreen(rx1, ry1);
            poly[3] = PlanToScreen(rx0, ry0);
            poly[4] = poly[0];

            // Only the fill depends on viewport visibility; the faces and caps below are drawn
            // either way. The alpha comes from a.T and the colour channels from b, cast to byte.
            if (PlanViewportBounds.PointsVisible(poly))
            {
                using (var fill = new SolidBrush(Color.FromArgb(a.T, (byte)b.R, (byte)b.G, (byte)b.B)))
                    a.g.FillPolygon(fill, poly);
            }
            // Gaps are defined along the whole left face (lx1,ly1)–(lx2,ly2), and only those
            // overlapping this piece are applied; the right face is handled the same way.
            DrawPlanFaceWithGaps(a.g, b.pen, lx0, ly0, lx1, ly1,
                FaceGapsOverlappingSegment(b.lx1, b.ly1, b.lx2, b.ly2, lx0, ly0, lx1, ly1, b.leftFaceGaps));
            DrawPlanFaceWithGaps(a.g, b.pen, rx0, ry0, rx1, ry1,
                FaceGapsOverlappingSegment(b.rx1, b.ry1, b.rx2, b.ry2, rx0, ry0, rx1, ry1, b.rightFaceGaps));
            if (drawEndCap) a.g.DrawLine(b.pen, poly[1], poly[2]);
            if (drawStartCap) a.g.DrawLine(b.pen, poly[3], poly[0]);
        }

        /// <summary>
        /// When the depth buffer is active, the face is filled there, with per-vertex depths if
        /// FaceHasVertexDepth is set and otherwise one depth from DistanceP0, and gFill is never
        /// touched. The plain path needs at least 3 vertices, and poly must be longer than the
        /// vertex count because vertices are read from poly[1] onward.
        /// </summary>
        private void cco(Color col, Point[] poly, int faceIdx, ref ars a)
        {
            float cd = (float)this.DistanceP0[faceIdx];
            if (a.zbuf.IsActive)
            {
                if (FaceHasVertexDepth[faceIdx] != 0)
                    a.zbuf.FillPolygon(poly, 1, FacePNumbers[faceIdx], col, cd,
                        FaceDepthP3D, faceIdx);
                else
                    a.zbuf.FillPolygon(poly, 1, FacePNumbers[faceIdx], col, cd);
                return;
            }
            if (a.gFill == null)
                return;

            int n = FacePNumbers[faceIdx];
            if (n < 3 || poly == null || poly.Length <= n)
                return;

            var pts = new System.Drawing.Point[n];
            for (int v = 0; v < n; ++v)
            {
                var p = poly[v + 1];
                // One vertex beyond ±1,000,000 pixels skips the whole face rather than clipping
                // it.
                if (p.X <= -1000000 || p.X >= 1000000 || p.Y <= -1000000 || p.Y >= 1000000)
                    return;
                pts[v] = p;
            }

            // Overflow and argument errors from GDI+ fill are swallowed, so such a face is just
            // not drawn.
            try
            {
                using (var fill = new SolidBrush(col))
                    a.gFill.FillPolygon(fill, pts);
            }
            catch (OverflowException)
            {
            }
            catch (ArgumentException)
            {
            }
        }

        /// <summary>
        /// The face's own flag is checked first (1 or 5). Otherwise the owning member decides, by
        /// shell type: 0 frames; 1, 2 and 4 shells, mapped through SurfaceShell.InShell when shells
        /// are extruded; 10 and 20 arch walls; 7 stairs; 8 roofs. Any other type returns false.
        /// </summary>
        private bool IsFaceSelected(int faceIdx)
        {
            if (FaceIsSelected[faceIdx] == 1 || FaceIsSelected[faceIdx] == 5)
                return true;
            int shellType = FaceShellType[faceIdx];
            int memberIdx = FaceMember[faceIdx];
            if (shellType == 0)
            {
                int f = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSelected(memberIdx);
                return f == 1 || f == 5;
            }
            if (shellType == 1 || shellType == 2 || shellType == 4)
            {
                int extShell = (Myglobals.ExtrudedShell == 1)
                    ? SurfaceShell.InShell[memberIdx]
                    : memberIdx;
                int sel = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSelected(extShell);
                return sel == 1 || sel == 5;
            }
            // Arch walls count as selected only when Selected is 1; the value 5 accepted for other
            // types is not checked here.
            if (shellType == 10 || shellType == 20)
            {
                int arch = (Myglobals.ExtrudedShell == 1 || ArchOpeningSupport.HasAnyInstances())
                    ? SurfaceArchWall.InShellArch[memberIdx]
                    : memberIdx;
                return MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(arch).Selected == 1;
            }
            if (shellType == 7)
            {
                int stair = memberIdx;
                MainForm main = F;
                // A missing main form yields false instead of throwing.
                return main != null && main.StairElement[stair].Selected == 1;
            }
            if (shellType == 8)
            {
                int roof = SurfaceRoof.InRoof[memberIdx];
                MIBEZO.Classes.StructuralRoofElement rf;
                return MIBEZO.Core.Model.RoofStoreAccess.TryGet(roof, out rf) && rf != null && rf.Selected == 1;
            }
            return false;
        }

        /// <summary>
        /// Returns the per-vertex depth when the face has one, and otherwise the face's single
        /// DistanceP0 depth, which is the same fallback cco uses.
        /// </summary>
        private float FaceDepthAtVertex(int faceIdx, int vertIdx)
        {
            if (FaceHasVertexDepth[faceIdx] != 0)
                return FaceDepthP3D[faceIdx, vertIdx];
            return (float)DistanceP0[faceIdx];
        }

        /// <summary>
        /// Skips the line if either endpoint lies beyond ±1,000,000 pixels. When depth is retained,
        /// it also skips the line if the depth buffer rejects the segment. GDI+ overflow and
        /// argument errors are swallowed.
        /// </summary>
        private static void ccs(
            Pen pen,
            Point a,
            Point b,
            float za,
            float zb,
            ref ars c)
        {
            if (a.X <= -1000000 || a.X >= 1000000 || a.Y <= -1000000 || a.Y >= 1000000)
                return;
            if (b.X <= -1000000 || b.X >= 1000000 || b.Y <= -1000000 || b.Y >= 1000000)
                return;
            if (c.zbuf.HasRetainedDepth && !c.zbuf.WouldPassSegment(a.X, a.Y, za, b.X, b.Y, zb, 5))
                return;
            try { c.g.DrawLine(pen, a, b); }
            catch (OverflowException) { }
            catch (ArgumentException) { }
        }

        /// <summary>
        /// With retained depth, each world endpoint's depth is the negated distance from the eye
        /// (a.ex, a.ey, a.ez), so nearer points get larger values. An endpoint at (3,4,0) with the
        /// eye at the origin gets −5. Without retained depth, the line is drawn with no test.
        /// </summary>
        private static void cct(double x1w, double y1w, double z1w, double x2w, double y2w, double z2w,
            int sx1, int sy1, int sx2, int sy2, ref ary a)
        {
            if (a.zRetain.HasRetainedDepth)
            {
                double ddx = x1w - a.ex, ddy = y1w - a.ey, ddz = z1w - a.ez;
                double ddx2 = x2w - a.ex, ddy2 = y2w - a.ey, ddz2 = z2w - a.ez;
                float zv1 = (float)-Math.Sqrt(ddx * ddx + ddy * ddy + ddz * ddz);
                float zv2 = (float)-Math.Sqrt(ddx2 * ddx2 + ddy2 * ddy2 + ddz2 * ddz2);
                if (!a.zRetain.WouldPassSegment(sx1, sy1, zv1, sx2, sy2, zv2, 5))
                    return;
            }
            a.g.DrawLine(a.pen, sx1, sy1, sx2, sy2);
        }
    }

}
