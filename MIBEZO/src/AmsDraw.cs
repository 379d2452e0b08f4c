/*
 * Maps model coordinates to screen pixels for the 2D plan, 3D and elevation views, and keeps the
 * model's visibility flags and joint coordinates consistent. For a 3D point, the code shifts it
 * relative to the rotation pivot, turns it by tXValue, tYValue and tZValue in an order picked by
 * Tadweer, then divides by a depth term in ProjectRotatedToScreen. Get3DCoordinate and
 * Get3DCoordinateF first try to mix two projections when the orbit camera is near a sector
 * boundary. Results pass through shared static fields: Xint and Yint hold integer screen points,
 * Xdouble, Ydouble, Zdouble, sharaInt and ALFAdouble hold elevation results, and TheStartX and
 * TheStartY hold a computed view origin. Begin3DProjectionNavBatch snapshots the view state and
 * its sines and cosines so Get3DCoordinateNav can reuse them until End3DProjectionNavBatch is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Classes;
using Tao.OpenGl;
using MIBEZO.Classes.View3D;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        public static bool DivideCollectRingsOnly;
        public static List<double[][]> DivideCollectedRings;

        private System.Windows.Forms.Form F => MainForm.TryGetMainForm();

        /// <summary>
        /// Xint and Yint hold the last integer screen point written by Get2DCoordinate,
        /// Get3DCoordinate, the blended path or Get3DCoordinateNav. Callers read them right after
        /// the call, because the next projection overwrites them.
        /// </summary>
        public static int Xint, Yint;
        /// <summary>
        /// Set by Get3DStartPoint to the screen origin that places a chosen world point under a
        /// given pixel.
        /// </summary>
        public static int TheStartX, TheStartY;
        /// <summary>
        /// Picks the rotation order in Project3DCore. For 1 and 2, tXValue turns the Y–Z plane or
        /// the X–Z plane first. 3 and 4 use the same orders with the turned coordinates negated.
        /// Project3DCore treats any other value like 4.
        /// </summary>
        public static int Tadweer;
        public static float Aperture;

        /// <summary>
        /// The pivot is subtracted from each world point before rotating, so the view turns about
        /// this point.
        /// </summary>
        public static double RotatePointX3d;
        public static double RotatePointY3d;
        public static double RotatePointZ3d;
        public static float tXValue;
        public static float tYValue;
        public static float tZValue;
        public static int startX3d, startY3d;
        public static double Zoom3d;

        /// <summary>
        /// Origin and scale for Get2DCoordinate.
        /// </summary>
        public static int startX2d, startY2d;
        public static double Zoom2d;

        // Navigation-only batch matrices. Valid between Begin/End3DProjectionNavBatch.
        private static double _navCosX, _navSinX, _navCosY, _navSinY, _navCosZ, _navSinZ;
        private static double _navPivotX, _navPivotY, _navPivotZ;
        private static double _navAperture, _navZoom;
        private static int _navTadweer, _navStartX, _navStartY;
        private static bool _navBatchReady;
        /// <summary>
        /// Begin3DProjectionNavBatch and End3DProjectionNavBatch both clear this flag. While it is
        /// set, Get3DCoordinateNav projects with the left and right sector settings stored in the
        /// _navBlend fields and mixes the two results by _navBlendWeight.
        /// </summary>
        private static bool _navBlendActive;
        private static int _navBlendLeft, _navBlendRight;
        private static float _navBlendTXL, _navBlendTYL, _navBlendTZL;
        private static float _navBlendTXR, _navBlendTYR, _navBlendTZR;
        private static double _navBlendWeight;
        /// <summary>
        /// Outputs of the elevation methods, which read and overwrite them. getElevationPoint also
        /// reads Xdouble and Ydouble after calling DistanceFromPointToLine2d.
        /// </summary>
        public static double Xdouble, Ydouble, Zdouble, ALFAdouble;
        public static int sharaInt;

        /// <summary>
        /// getElevationPoint reads Distance right after DistanceFromPointToLine2d.
        /// </summary>
        public static double Distance;
        public static int INTERSECTION;
        public static double[] intersectionPointX = new double[5];
        public static double[] intersectionPointY = new double[5];
        public static PointF intersection1, intersection2, intersection3, intersection4;

        public static double TheX0, TheY0, TheZ0;
        public static double Xr5, Yr5, Zr5;

        private static int JaezNumber, AamoodNumber;
        public static int selectedsection, TransfereChangeW, TransfereChangeS, TransfereChangeSL;

        private static double Thedistance;

        private const double MaxShellCoordAbs = 100000d;
        private const double BeamDivideMaxCoord = 100000d;
        private const double BeamDivideMaxSpan = 500d;
        private const double BeamEndBridgeTol = 0.005;
        private const double MinFaceArea = 0.001;
        private const double GenTol = 0.005;
        private const double GenJointSnap = 0.005;
        private const double GenSealTol = 0.005;
        private const double GenMinJointSep = 0.01;
        private const double GenMinFaceArea = 0.001;
        private const double GenParallelMergeDist = 0.005;
        private const int GenMaxFaces = 5000;
        private const double GenMinCoverage = 0.9;
        public static string LastGeneralBeamDiag;
        private const double ArrSnap = 0.01;
        private const double ArrZTol = 0.005;
        private const double HybridMaxRings = 2000d;
        private const double HybridMaxCoordAbs = 100000d;
        private const double HybridMinRingArea = 0.001;
        private const double HybridMinRingWidthCeil = 0.04;
        private const double HybridMinRingWidthFloor = 0.005;
        public static bool DivideNtsCollectOnly;
        public static List<NetTopologySuite.Geometries.Coordinate[]> DivideNtsCollectedRings;
        public static double DivideNtsShellArea;
        public static double DivideNtsShellZ;
        public static string LastHybridEngine;
        public static string LastHybridDiag;
        public static double LastHybridScoreClassic;
        public static double LastHybridScoreNts;
        public static int DivideParentsRemovedImmediate;

        /// <summary>
        /// Recomputes every joint's Visible flag from the frames and shells that currently draw. A
        /// joint stays shown only if at least one shown element uses it.
        /// </summary>
        public static void jointVisible()
        {
            int JointN = StructuralModelAnalysisBridge.GetJointCount();
            if (JointN < 1) return;
            // Joint numbers are 1-based, so the array is sized JointN+1 and slot 0 goes unused.
            // Numbers outside 1..JointN are skipped silently.
            bool[] jointChecked = new bool[JointN + 1];

            int FrameN = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= FrameN; i++)
            {
                // A frame that does not draw does not keep its end joints visible.
                if (!IsFrameEffectivelyShown(i)) continue;
                int P1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                int P2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                if (P1 >= 1 && P1 <= JointN) jointChecked[P1] = true;
                if (P2 >= 1 && P2 <= JointN) jointChecked[P2] = true;
            }

            int ShellN = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= ShellN; i++)
            {
                if (!IsShellEffectivelyShown(i)) continue;
                // Every corner joint of a shown shell is marked, from 1 up to the shell's point
                // count.
                int P = StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                for (int j = 1; j <= P; j++)
                {
                    int v = StructuralModelAnalysisBridge.GetShellJointNo(i, j);
                    if (v >= 1 && v <= JointN) jointChecked[v] = true;
                }
            }

            // Writes 0 for marked joints and 1 for the rest, and 0 is the shown state (see
            // IsJointEffectivelyShown). A joint that was visible but is now used by no shown
            // element becomes hidden.
            for (int i = 1; i <= JointN; i++)
                StructuralModelAnalysisBridge.SetVisible(i, jointChecked[i] ? 0 : 1);
        }

        /// <summary>True if this frame draws (view toggles + frame Visible flag). Snap queries use this.</summary>
        public static bool IsFrameEffectivelyShown(int frameIndex)
        {
            // An index of 0 or less, or any nonzero Visible flag, hides the frame whatever its
            // type. Types 1, 2 and 3 also need their NotInVeiw flag to be zero and their
            // GlVisibility toggle to be on. Any other type depends on the Visible flag alone.
            if (frameIndex <= 0) return false;
            if (StructuralModelAnalysisBridge.GetFrameVisible(frameIndex) != 0) return false;

            int ft = StructuralModelAnalysisBridge.GetFrameType(frameIndex);
            if (ft == 1 && (Myglobals.NotInVeiwBeam != 0 || !GlVisibility.Beams)) return false;
            if (ft == 2 && (Myglobals.NotInVeiwColumn != 0 || !GlVisibility.Columns)) return false;
            if (ft == 3 && (Myglobals.NotInVeiwBrace != 0 || !GlVisibility.Braces)) return false;
            return true;
        }

        /// <summary>True if this shell draws (view toggles + shell Visible flag). Joint visibility uses this.</summary>
        public static bool IsShellEffectivelyShown(int shellIndex)
        {
            // Works the same way as for frames. Only types 1, 2 and 4 are gated by view toggles,
            // so type 3 and any other type depend on the Visible flag alone.
            if (shellIndex <= 0) return false;
            if (StructuralModelAnalysisBridge.GetShellVisible(shellIndex) != 0) return false;

            int st = StructuralModelAnalysisBridge.GetShellType(shellIndex);
            if (st == 1 && (Myglobals.NotInVeiwFloor != 0 || !GlVisibility.Floors)) return false;
            if (st == 2 && (Myglobals.NotInVeiwWall != 0 || !GlVisibility.ShearWalls)) return false;
            if (st == 4 && (Myglobals.NotInVeiwFooting != 0 || !GlVisibility.Footings)) return false;
            return true;
        }

        /// <summary>Joint row exists and Visible 0.</summary>
        public static bool IsJointEffectivelyShown(int jointIndex)
        {
            // Only the lower bound is checked here. A positive index is passed straight to
            // GetVisible, and a flag of 0 means shown.
            if (jointIndex <= 0) return false;
            return StructuralModelAnalysisBridge.GetVisible(jointIndex) == 0;
        }

        /// <summary>
        /// Snaps near-equal joint coordinates together with a 0.001 tolerance. X and Y are snapped
        /// pairwise between joints, then Z is snapped to story levels and level values. The
        /// pairwise pass is quadratic in the joint count.
        /// </summary>
        public static void joJoint()
        {
            int JN = StructuralModelAnalysisBridge.GetJointCount();
            for (int i = 1; i <= JN; i++)
            {
                for (int j = i + 1; j <= JN; j++)
                {
                    double x1 = StructuralModelAnalysisBridge.GetX(i), y1 = StructuralModelAnalysisBridge.GetY(i);
                    double x2 = StructuralModelAnalysisBridge.GetX(j), y2 = StructuralModelAnalysisBridge.GetY(j);
                    // Joint i is read fresh for each pair, so a lower-numbered joint's value wins.
                    // Example: joints at X 5.0000 and 5.0008 differ by 0.0008, so the second joint
                    // takes X 5.0000.
                    if (Math.Abs(x1 - x2) <= 0.001)
                        StructuralModelAnalysisBridge.SetCoordinates(j, x1, StructuralModelAnalysisBridge.GetY(j), StructuralModelAnalysisBridge.GetZ(j));
                    // j's X is re-read here so that an X snap just made on the line above is not
                    // overwritten with the old value.
                    if (Math.Abs(y1 - y2) <= 0.001)
                        StructuralModelAnalysisBridge.SetCoordinates(j, StructuralModelAnalysisBridge.GetX(j), y1, StructuralModelAnalysisBridge.GetZ(j));
                }
            }
            // The loop bound is inclusive, so StoryLevel[0] is checked too. A Z within 0.001 of a
            // level is set to that level exactly.
            for (int i = 0; i <= Myglobals.StoryNumbers; i++)
            {
                double sl = Myglobals.StoryLevel[i];
                for (int j = 1; j <= JN; j++)
                {
                    double z2 = StructuralModelAnalysisBridge.GetZ(j);
                    if (Math.Abs(sl - z2) <= 0.001)
                        StructuralModelAnalysisBridge.SetCoordinates(j, StructuralModelAnalysisBridge.GetX(j), StructuralModelAnalysisBridge.GetY(j), sl);
                }
            }
            // This pass runs after the story pass. A joint within tolerance of both a story level
            // and a LevelLevel value ends on the LevelLevel value.
            for (int i = 0; i <= Myglobals.LevelNumbers; i++)
            {
                double ll = Myglobals.LevelLevel[i];
                for (int j = 1; j <= JN; j++)
                {
                    double z2 = StructuralModelAnalysisBridge.GetZ(j);
                    if (Math.Abs(ll - z2) <= 0.001)
                        StructuralModelAnalysisBridge.SetCoordinates(j, StructuralModelAnalysisBridge.GetX(j), StructuralModelAnalysisBridge.GetY(j), ll);
                }
            }
        }

        /// <summary>
        /// Turns the temporary point buffer (PointXTemp, PointYTemp and PointZTemp, 1-based,
        /// PointNumbersTemp points) into a new strip. At least two points are needed, and nothing
        /// is added when an identical strip already exists.
        /// </summary>
        public static void addStrips(int theType, double stWL, double stWR, double enWL, double enWR, int CoverType, double CoverTop, double CoverBottom, int Rebar, double RedusedLive, int designMe, int designType, int duplicated)
        {
            if (Myglobals.PointNumbersTemp > 1)
            {
                var f = MainForm.TryGetMainForm();
                bool stripMatch = false;
                // A strip counts as a duplicate when its segment count equals PointNumbersTemp-1
                // and every point matches within 0.01 in X, Y and Z. The first point that differs
                // breaks out with stripMatch false, and strips with a different segment count are
                // skipped.
                for (int i = 1; i <= Strip.Number; i++)
                {
                    if (Strip.SegmentNumber[i] != Myglobals.PointNumbersTemp - 1) continue;
                    for (int j = 1; j <= Myglobals.PointNumbersTemp; j++)
                    {
                        if (Math.Abs(Strip.PointX[i, j] - Myglobals.PointXTemp[j]) > 0.01 ||
                            Math.Abs(Strip.PointY[i, j] - Myglobals.PointYTemp[j]) > 0.01 ||
                            Math.Abs(Strip.PointZ[i, j] - Myglobals.PointZTemp[j]) > 0.01)
                        {
                            stripMatch = false;
                            break;
                        }
                        stripMatch = true;
                    }
                    if (stripMatch) break;
                }
                if (!stripMatch)
                {
                    // The new strip takes the next 1-based index. A fresh StripElements object is
                    // stored in the main form's StripElement array at the same index, and Visible
                    // and Selected start at 0.
                    Strip.Number++;
                    StripElements newStrip = new StripElements();
                    f.StripElement[Strip.Number] = newStrip;
                    Strip.SegmentNumber[Strip.Number] = Myglobals.PointNumbersTemp - 1;
                    Strip.Type[Strip.Number] = theType;
                    Strip.Visible[Strip.Number] = 0;
                    Strip.Selected[Strip.Number] = 0;
                    Strip.CoverType[Strip.Number] = CoverType;
                    Strip.CoverTop[Strip.Number] = CoverTop;
                    Strip.CoverBottom[Strip.Number] = CoverBottom;
                    Strip.Rebar[Strip.Number] = Rebar;
                    Strip.RedusedLive[Strip.Number] = RedusedLive;
                    Strip.designMe[Strip.Number] = designMe;
                    Strip.designType[Strip.Number] = designType;
                    Strip.duplicated[Strip.Number] = duplicated;
                    // The start and end width values are copied unchanged to every point of the
                    // strip.
                    for (int i = 1; i <= Myglobals.PointNumbersTemp; i++)
                    {
                        Strip.PointX[Strip.Number, i] = Myglobals.PointXTemp[i];
                        Strip.PointY[Strip.Number, i] = Myglobals.PointYTemp[i];
                        Strip.PointZ[Strip.Number, i] = Myglobals.PointZTemp[i];
                        Strip.stWL[Strip.Number, i] = stWL;
                        Strip.stWR[Strip.Number, i] = stWR;
                        Strip.enWL[Strip.Number, i] = enWL;
                        Strip.enWR[Strip.Number, i] = enWR;
                    }
                    // SegmentL is a plan length that ignores Z. Example: points (0,0) and (3,4)
                    // give a segment length of 5.
                    for (int i = 1; i < Myglobals.PointNumbersTemp; i++)
                        Strip.SegmentL[Strip.Number, i] = Math.Sqrt(
                            Math.Pow(Myglobals.PointXTemp[i] - Myglobals.PointXTemp[i + 1], 2) +
                            Math.Pow(Myglobals.PointYTemp[i] - Myglobals.PointYTemp[i + 1], 2));
                    // Entries 1 through 19 of PartLoadF start at 1.
                    for (int i = 1; i < 20; i++) Strip.PartLoadF[Strip.Number, i] = 1;
                }
            }
        }

        /// <summary>
        /// Z is ignored and screen Y grows downward. Example: startX2d 100, Zoom2d 50 and X 2 give
        /// Xint 200; startY2d 400 and Y 1 give Yint 350. Convert.ToInt32 rounds halves to even, so
        /// 2.5 becomes 2.
        /// </summary>
        public static void Get2DCoordinate(double X, double Y, double Z)
        {
            Xint = startX2d + Convert.ToInt32(X * Zoom2d);
            Yint = startY2d - Convert.ToInt32(Y * Zoom2d);
        }

        /// <summary>
        /// Tries the boundary blend first. Otherwise it projects with the current global view
        /// state. Both paths write Xint and Yint.
        /// </summary>
        public static void Get3DCoordinate(double X, double Y, double Z)
        {
            if (TryGet3DCoordinateBlended(X, Y, Z))
                return;

            Project3DCore(X, Y, Z, Tadweer, tXValue, tYValue, tZValue,
                RotatePointX3d, RotatePointY3d, RotatePointZ3d, Aperture, Zoom3d, startX3d, startY3d, out Xint, out Yint);
        }

        /// <summary>
        /// Returns false without writing anything when rotX (Myglobals.valDX) is 2.5 or more from
        /// the nearest orbit boundary, and the caller then uses the single projection.
        /// </summary>
        private static bool TryGet3DCoordinateBlended(double worldX, double worldY, double worldZ)
        {
            double rotX = Myglobals.valDX;
            double rotY = Myglobals.valDY;

            double dist = View3DOrbitCamera.DistanceToNearestBoundary(rotX, out double blendBoundary);
            double blendRange = 2.5;
            if (dist >= blendRange)
                return false;

            // The two sectors next to the boundary are passed to Project3DCore as its tadweer
            // argument. Each uses its own angles from ComputeAnglesForSector and shares the pivot,
            // aperture, zoom and origin.
            View3DOrbitCamera.BoundarySectors(blendBoundary, out int sectorLeft, out int sectorRight);
            float coupling = View3DOrbitCamera.LastCoupling;

            View3DOrbitCamera.ComputeAnglesForSector(rotX, rotY, coupling, sectorLeft,
                out float angLeftX, out float angLeftY, out float angLeftZ);
            View3DOrbitCamera.ComputeAnglesForSector(rotX, rotY, coupling, sectorRight,
                out float angRightX, out float angRightY, out float angRightZ);

            Project3DCore(worldX, worldY, worldZ, sectorLeft,
                angLeftX, angLeftY, angLeftZ,
                RotatePointX3d, RotatePointY3d, RotatePointZ3d, Aperture, Zoom3d, startX3d, startY3d,
                out int outLeft, out int outLeftY);

            Project3DCore(worldX, worldY, worldZ, sectorRight,
                angRightX, angRightY, angRightZ,
                RotatePointX3d, RotatePointY3d, RotatePointZ3d, Aperture, Zoom3d, startX3d, startY3d,
                out int outRight, out int outRightY);

            // Both projections must be inside ±20000 pixels and no more than 18 pixels apart.
            // Otherwise the blend is dropped and the single projection is used.
            if (!IsReasonableScreen(outLeft, outLeftY) || !IsReasonableScreen(outRight, outRightY))
                return false;

            double deltaX = outLeft - outRight;
            double deltaY = outLeftY - outRightY;
            double screenDist = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
            const double maxScreenDelta = 18;
            if (screenDist > maxScreenDelta)
                return false;

            // Linear mix of the two results. Example: left X 100, right X 110 and weight 0.3 give
            // Xint 103.
            double weight = View3DOrbitCamera.BoundaryBlendWeight(rotX, blendBoundary, blendRange);
            Xint = (int)Math.Round(outLeft * (1 - weight) + outRight * weight);
            Yint = (int)Math.Round(outLeftY * (1 - weight) + outRightY * weight);
            return true;
        }

        /// <summary>
        /// Rejects projections with either coordinate at 20000 pixels or more from zero.
        /// </summary>
        private static bool IsReasonableScreen(int x, int y)
        {
            return Math.Abs(x) < 20000 && Math.Abs(y) < 20000;
        }

        /// <summary>Perspective/orthographic screen mapping after camera rotation.</summary>
        public static void ProjectRotatedToScreen(double x, double y, double z,
            float aperture, double zoom, int startX, int startY,
            out double screenX, out double screenY)
        {
            // When View3dPerspective is 0 the depth divisor is the constant aperture, which gives
            // an orthographic view; otherwise it is z+aperture. A divisor smaller than 0.35 in
            // size is forced to ±0.35 with its sign kept, and exactly 0 becomes +0.35. Example: x
            // 2, d 4, zoom 1 gives screenX = startX + 25.
            double d;
            if (Myglobals.View3dPerspective == 0)
                d = aperture;
            else
                d = z + aperture;
            if (Math.Abs(d) < 0.35)
                d = 0.35 * (d < 0 ? -1 : 1);
            screenX = startX + (x / d) * zoom * 50;
            screenY = startY + (y / d) * zoom * 50;
        }

        /// <summary>
        /// Translates a world point to the pivot, turns it about two axes by tX and tY in the order
        /// set by tadweer, turns it in the X–Y plane by tZ, then maps it to pixels. Angles are in
        /// degrees.
        /// </summary>
        internal static void Project3DCore(double worldX, double worldY, double worldZ,
            int tadweer, float tX, float tY, float tZ,
            double pivotX, double pivotY, double pivotZ, float aperture, double zoom,
            int startX, int startY, out int outX, out int outY)
        {
            // Equal to pi/180, so multiplying a degree angle by it gives radians for Math.Cos and
            // Math.Sin.
            double D_R = 0.017453292519943295;
            // Y and Z are negated relative to the pivot, while X keeps its sign.
            double x = worldX - pivotX;
            double y = -worldY + pivotY;
            double z = -worldZ + pivotZ;
            double x1 = x, y1 = y, z1 = z;

            // The Y–Z plane is turned by tX, then the X–Z plane is turned by tY using the already
            // turned z.
            if (tadweer == 1)
            {
                double a = tX * D_R;
                double c = Math.Cos(a), s = Math.Sin(a);
                y1 = y * c + z * s;
                z1 = y * -s + z * c;
                y = y1; z = z1;
                a = tY * D_R;
                c = Math.Cos(a); s = Math.Sin(a);
                x1 = x * c + z * s;
                z1 = x * -s + z * c;
            }
            else if (tadweer == 2)
            {
                // The order is reversed: the X–Z plane is turned by tX, then the Y–Z plane by tY.
                double a = tX * D_R;
                double c = Math.Cos(a), s = Math.Sin(a);
                x1 = x * c + z * s;
                z1 = x * -s + z * c;
                x = x1; z = z1;
                a = tY * D_R;
                c = Math.Cos(a); s = Math.Sin(a);
                y1 = y * c + z * s;
                z1 = y * -s + z * c;
            }
            else if (tadweer == 3)
            {
                // Same order as tadweer 1, with y and then x negated as they are turned.
                double a = tX * D_R;
                double c = Math.Cos(a), s = Math.Sin(a);
                y1 = -y * c + z * s;
                z1 = -(-y * s) + z * c;
                y = y1; z = z1;
                a = tY * D_R;
                c = Math.Cos(a); s = Math.Sin(a);
                x1 = -x * c + z * s;
                z1 = -(-x * s) + z * c;
            }
            else
            {
                // Covers 4 and any value not matched above. It follows the tadweer 2 order with x
                // and then y negated.
                double a = tX * D_R;
                double c = Math.Cos(a), s = Math.Sin(a);
                x1 = -x * c + z * s;
                z1 = -(-x * s) + z * c;
                x = x1; z = z1;
                a = tY * D_R;
                c = Math.Cos(a); s = Math.Sin(a);
                y1 = -y * c + z * s;
                z1 = -(-y * s) + z * c;
            }

            // Commits the results of the two-axis stage before the tZ turn reads them.
            x = x1; y = y1; z = z1;
            // For 2 and 4 the tZ result comes back with its axes swapped and negated. Example: tZ
            // 0 gives x1 = y and y1 = -x.
            if (tadweer == 2 || tadweer == 4)
            {
                double a = tZ * D_R;
                double c = Math.Cos(a), s = Math.Sin(a);
                y1 = -x * c + y * s;
                x1 = -(-x * s) + y * c;
            }
            else
            {
                double a = tZ * D_R;
                double c = Math.Cos(a), s = Math.Sin(a);
                x1 = x * c + y * s;
                y1 = -x * s + y * c;
            }

            // Math.Round rounds to the nearest pixel, with halves going to even.
            ProjectRotatedToScreen(x1, y1, z1, aperture, zoom, startX, startY, out double sx, out double sy);
            outX = (int)Math.Round(sx);
            outY = (int)Math.Round(sy);
        }

        /// <summary>
        /// Uses the same math as Project3DCore with the global view state but keeps sub-pixel float
        /// output. On the blended path it returns the already rounded Xint and Yint and overwrites
        /// them. On the normal path it leaves Xint and Yint untouched.
        /// </summary>
        public static void Get3DCoordinateF(double worldX, double worldY, double worldZ, out float outX, out float outY)
        {
            if (TryGet3DCoordinateBlended(worldX, worldY, worldZ))
            {
                outX = Xint;
                outY = Yint;
                return;
            }

            double D_R = 0.017453292519943295;
            double x = worldX - RotatePointX3d;
            double y = -worldY + RotatePointY3d;
            double z = -worldZ + RotatePointZ3d;
            double x1 = x, y1 = y, z1 = z;

            // Snapshots the globals. The rotation steps below copy Project3DCore line for line, so
            // a change to one must be made in both.
            int tadweer = Tadweer;
            float tX = tXValue, tY = tYValue, tZ = tZValue;

            if (tadweer == 1)
            {
                double a = tX * D_R;
                double c = Math.Cos(a), s = Math.Sin(a);
                y1 = y * c + z * s;
                z1 = y * -s + z * c;
                y = y1; z = z1;
                a = tY * D_R;
                c = Math.Cos(a); s = Math.Sin(a);
                x1 = x * c + z * s;
                z1 = x * -s + z * c;
            }
            else if (tadweer == 2)
            {
                double a = tX * D_R;
                double c = Math.Cos(a), s = Math.Sin(a);
                x1 = x * c + z * s;
                z1 = x * -s + z * c;
                x = x1; z = z1;
                a = tY * D_R;
                c = Math.Cos(a); s = Math.Sin(a);
                y1 = y * c + z * s;
                z1 = y * -s + z * c;
            }
            else if (tadweer == 3)
            {
                double a = tX * D_R;
                double c = Math.Cos(a), s = Math.Sin(a);
                y1 = -y * c + z * s;
                z1 = -(-y * s) + z * c;
                y = y1; z = z1;
                a = tY * D_R;
                c = Math.Cos(a); s = Math.Sin(a);
                x1 = -x * c + z * s;
                z1 = -(-x * s) + z * c;
            }
            else
            {
                double a = tX * D_R;
                double c = Math.Cos(a), s = Math.Sin(a);
                x1 = -x * c + z * s;
                z1 = -(-x * s) + z * c;
                x = x1; z = z1;
                a = tY * D_R;
                c = Math.Cos(a); s = Math.Sin(a);
                y1 = -y * c + z * s;
                z1 = -(-y * s) + z * c;
            }

            x = x1; y = y1; z = z1;
            if (tadweer == 2 || tadweer == 4)
            {
                double a = tZ * D_R;
                double c = Math.Cos(a), s = Math.Sin(a);
                y1 = -x * c + y * s;
                x1 = -(-x * s) + y * c;
            }
            else
            {
                double a = tZ * D_R;
                double c = Math.Cos(a), s = Math.Sin(a);
                x1 = x * c + y * s;
                y1 = -x * s + y * c;
            }

            ProjectRotatedToScreen(x1, y1, z1, Aperture, Zoom3d, startX3d, startY3d, out double sx, out double sy);
            outX = (float)sx;
            outY = (float)sy;
        }

        /// <summary>
        /// Captures the view state and its sines and cosines once, so each Get3DCoordinateNav call
        /// needs no trigonometry. Changes made to the globals after this call are not seen until
        /// Begin is called again.
        /// </summary>
        public static void Begin3DProjectionNavBatch()
        {
            _navTadweer = Tadweer;
            _navPivotX = RotatePointX3d;
            _navPivotY = RotatePointY3d;
            _navPivotZ = RotatePointZ3d;
            _navAperture = Aperture;
            _navZoom = Zoom3d;
            _navStartX = startX3d;
            _navStartY = startY3d;
            _navCosX = Math.Cos(tXValue * 0.017453292519943295);
            _navSinX = Math.Sin(tXValue * 0.017453292519943295);
            _navCosY = Math.Cos(tYValue * 0.017453292519943295);
            _navSinY = Math.Sin(tYValue * 0.017453292519943295);
            _navCosZ = Math.Cos(tZValue * 0.017453292519943295);
            _navSinZ = Math.Sin(tZValue * 0.017453292519943295);
            _navBatchReady = true;
            _navBlendActive = false;
        }

        /// <summary>
        /// After this call, Get3DCoordinateNav falls back to Get3DCoordinate.
        /// </summary>
        public static void End3DProjectionNavBatch()
        {
            _navBatchReady = false;
            _navBlendActive = false;
        }

        /// <summary>Same math as Project3DCore, with the rotation matrices precomputed by Begin3DProjectionNavBatch.</summary>
        public static void Get3DCoordinateNav(double X, double Y, double Z)
        {
            // With no active batch, the point goes through the full blended or normal projection.
            if (!_navBatchReady)
            {
                Get3DCoordinate(X, Y, Z);
                return;
            }

            // If either blended projection is out of range, or the two are more than 18 pixels
            // apart, control falls through to the single cached projection below.
            if (_navBlendActive)
            {
                Project3DCore(X, Y, Z, _navBlendLeft, _navBlendTXL, _navBlendTYL, _navBlendTZL,
                    _navPivotX, _navPivotY, _navPivotZ, (float)_navAperture, _navZoom, _navStartX, _navStartY,
                    out int blendLeftX, out int blendLeftY);
                Project3DCore(X, Y, Z, _navBlendRight, _navBlendTXR, _navBlendTYR, _navBlendTZR,
                    _navPivotX, _navPivotY, _navPivotZ, (float)_navAperture, _navZoom, _navStartX, _navStartY,
                    out int blendRightX, out int blendRightY);
                if (IsReasonableScreen(blendLeftX, blendLeftY) && IsReasonableScreen(blendRightX, blendRightY))
                {
                    double deltaX = (double)blendLeftX - blendRightX;
                    double deltaY = (double)blendLeftY - blendRightY;
                    if (Math.Sqrt(deltaX * deltaX + deltaY * deltaY) <= 18)
                    {
                        double weight = _navBlendWeight;
                        Xint = (int)Math.Round(blendLeftX * (1 - weight) + blendRightX * weight);
                        Yint = (int)Math.Round(blendLeftY * (1 - weight) + blendRightY * weight);
                        return;
                    }
                }
            }

            X -= _navPivotX;
            Y = -Y + _navPivotY;
            Z = -Z + _navPivotZ;
            double a = X, b = Y, c = Z;
            int tadweer = _navTadweer;
            // Unlike Project3DCore, a tadweer value outside 1–4 matches none of these branches, so
            // the two-axis stage leaves the translated point unturned. The tZ step below still
            // applies.
            if (tadweer == 1)
            {
                b = Y * _navCosX + Z * _navSinX;
                c = Y * -_navSinX + Z * _navCosX;
                Y = b; Z = c;
                a = X * _navCosY + Z * _navSinY;
                c = X * -_navSinY + Z * _navCosY;
            }
            else if (tadweer == 2)
            {
                a = X * _navCosX + Z * _navSinX;
                c = X * -_navSinX + Z * _navCosX;
                X = a; Z = c;
                b = Y * _navCosY + Z * _navSinY;
                c = Y * -_navSinY + Z * _navCosY;
            }
            else if (tadweer == 3)
            {
                b = -(Y * _navCosX) + Z * _navSinX;
                c = -(Y * -_navSinX) + Z * _navCosX;
                Y = b; Z = c;
                a = -(X * _navCosY) + Z * _navSinY;
                c = -(X * -_navSinY) + Z * _navCosY;
            }
            else if (tadweer == 4)
            {
                a = -(X * _navCosX) + Z * _navSinX;
                c = -(X * -_navSinX) + Z * _navCosX;
                X = a; Z = c;
                b = -(Y * _navCosY) + Z * _navSinY;
                c = -(Y * -_navSinY) + Z * _navCosY;
            }

            X = a; Y = b; Z = c;
            // Same tZ step as in Project3DCore, using the cached sine and cosine.
            if (tadweer == 2 || tadweer == 4)
            {
                b = -(X * _navCosZ) + Y * _navSinZ;
                a = -(X * -_navSinZ) + Y * _navCosZ;
            }
            else
            {
                a = X * _navCosZ + Y * _navSinZ;
                b = X * -_navSinZ + Y * _navCosZ;
            }

            X = a; Y = b; Z = c;
            ProjectRotatedToScreen(X, Y, Z, (float)_navAperture, _navZoom, _navStartX, _navStartY, out double sx, out double sy);
            Xint = (int)Math.Round(sx);
            Yint = (int)Math.Round(sy);
        }

        /// <summary>
        /// Finds the screen origin that makes world point (X,Y,Z) project onto pixel (X0,Y0) at
        /// zoom TheZoom, using the current angles, pivot and aperture. The origin is written to
        /// TheStartX and TheStartY.
        /// </summary>
        public static void Get3DStartPoint(int X0, int Y0, double X, double Y, double Z, double TheZoom)
        {
            double D_R = 0.017453292519943295;
            X = X - RotatePointX3d;
            Y = -Y + RotatePointY3d;
            Z = -Z + RotatePointZ3d;
            double XTemp = X, YTemp = Y, ZTemp = Z;
            // Separate if blocks are used, so a Tadweer outside 1–4 skips both rotation stages and
            // projects the translated point unturned.
            if (Tadweer == 1)
            {
                double AB = tXValue * D_R;
                double COS = Math.Cos(AB);
                double SIN = Math.Sin(AB);
                YTemp = Y * COS + Z * SIN;
                ZTemp = Y * (-SIN) + Z * COS;
                Y = YTemp;
                Z = ZTemp;
                AB = tYValue * D_R;
                COS = Math.Cos(AB);
                SIN = Math.Sin(AB);
                XTemp = X * COS + Z * SIN;
                ZTemp = X * (-SIN) + Z * COS;
            }
            if (Tadweer == 2)
            {
                double AB = tXValue * D_R;
                double COS = Math.Cos(AB);
                double SIN = Math.Sin(AB);
                XTemp = X * COS + Z * SIN;
                ZTemp = X * (-SIN) + Z * COS;
                X = XTemp;
                Z = ZTemp;
                AB = tYValue * D_R;
                COS = Math.Cos(AB);
                SIN = Math.Sin(AB);
                YTemp = Y * COS + Z * SIN;
                ZTemp = Y * (-SIN) + Z * COS;
            }
            if (Tadweer == 3)
            {
                double AB = tXValue * D_R;
                double COS = Math.Cos(AB);
                double SIN = Math.Sin(AB);
                YTemp = (-Y) * COS + Z * SIN;
                ZTemp = (-(-Y * SIN)) + Z * COS;
                Y = YTemp;
                Z = ZTemp;
                AB = tYValue * D_R;
                COS = Math.Cos(AB);
                SIN = Math.Sin(AB);
                XTemp = (-X) * COS + Z * SIN;
                ZTemp = (-(-X * SIN)) + Z * COS;
            }
            if (Tadweer == 4)
            {
                double AB = tXValue * D_R;
                double COS = Math.Cos(AB);
                double SIN = Math.Sin(AB);
                XTemp = (-X) * COS + Z * SIN;
                ZTemp = (-(-X * SIN)) + Z * COS;
                X = XTemp;
                Z = ZTemp;
                AB = tYValue * D_R;
                COS = Math.Cos(AB);
                SIN = Math.Sin(AB);
                YTemp = (-Y) * COS + Z * SIN;
                ZTemp = (-(-Y * SIN)) + Z * COS;
            }

            X = XTemp;
            Y = YTemp;
            Z = ZTemp;
            if (Tadweer == 2 || Tadweer == 4)
            {
                double AB = tZValue * D_R;
                double COS = Math.Cos(AB);
                double SIN = Math.Sin(AB);
                YTemp = -(X * COS) + Y * SIN;
                XTemp = -(X * (-SIN)) + Y * COS;
            }
            if (Tadweer == 1 || Tadweer == 3)
            {
                double AB = tZValue * D_R;
                double COS = Math.Cos(AB);
                double SIN = Math.Sin(AB);
                XTemp = X * COS + Y * SIN;
                YTemp = X * (-SIN) + Y * COS;
            }

            X = XTemp;
            Y = YTemp;
            Z = ZTemp;
            // Projects with origin (0,0), then subtracts. Example: a projection of (40,-10) with
            // X0 300 and Y0 200 gives TheStartX 260 and TheStartY 210. The int cast truncates
            // toward zero, unlike the Math.Round used elsewhere.
            ProjectRotatedToScreen(X, Y, Z, Aperture, TheZoom, 0, 0, out double projX, out double projY);
            TheStartX = (int)(X0 - projX);
            TheStartY = (int)(Y0 - projY);
        }

        /// <summary>
        /// Maps a model point into the elevation view of grid line Myglobals.SelectedelevN and
        /// writes the result to Xdouble, Ydouble, sharaInt and ALFAdouble. If the grid lookup
        /// fails, it returns with those fields unchanged.
        /// </summary>
        public static void getElevationPoint(double X0, double Y0, double Z0)
        {
            StructuralGridLine gridLine = null;
            if (!GridStoreAccess.TryGetGridLine(Myglobals.SelectedelevN, out gridLine) || gridLine == null)
                return;
            double X1 = gridLine.X1Real, Y1 = gridLine.Y1Real, X2 = gridLine.X2Real, Y2 = gridLine.Y2Real;
            // D1 is the straight plan distance from the grid line's start to the point.
            double D1 = Math.Sqrt(Math.Pow(X1 - X0, 2) + Math.Pow(Y1 - Y0, 2));
            // The next lines read Distance, Xdouble and Ydouble, so this method depends on this
            // call to leave its results in them.
            DistanceFromPointToLine2d(X0, Y0, X1, Y1, X2, Y2);
            double D2 = Math.Sqrt(Math.Pow(X1 - Xdouble, 2) + Math.Pow(Y1 - Ydouble, 2));
            // Example: D1 5, Distance 3 and D2 4 give ALFA = atan2(3,4). Its cosine is 0.8, so D1
            // becomes 4 along the line.
            double ALFA = Math.Atan2(Distance, D2);
            int Sh = 1;
            // The sign is -1 when the line is not vertical and the point lies left of the start,
            // or when the line is vertical and the point lies below the start. The & operator
            // evaluates both sides but gives the same result as &&.
            if (X1 != X2 & X0 < X1) Sh = -1;
            if (X1 == X2 & Y0 < Y1) Sh = -1;
            D1 = D1 * Sh * Math.Cos(ALFA);
            // X is measured from startXelev. Z is subtracted from startYelev because screen Y
            // grows downward.
            Xdouble = Myglobals.startXelev + D1 * Myglobals.Zoomelev;
            Ydouble = Myglobals.startYelev - Z0 * Myglobals.Zoomelev;
            sharaInt = Sh;
            ALFAdouble = ALFA;
        }

        /// <summary>
        /// Takes the grid line and zoom as arguments instead of globals. Offsets start from zero
        /// rather than from startXelev and startYelev, and Z is added rather than subtracted.
        /// </summary>
        public static void getElevationPoint(double X0, double Y0, double Z0, int SelectedelevN, double Zoomelev)
        {
            StructuralGridLine gridLine = null;
            if (!GridStoreAccess.TryGetGridLine(SelectedelevN, out gridLine) || gridLine == null)
                return;
            double X1 = gridLine.X1Real, Y1 = gridLine.Y1Real, X2 = gridLine.X2Real, Y2 = gridLine.Y2Real;
            double Xelev = 0, Yelev = 0;
            double D1 = Math.Sqrt(Math.Pow(X1 - X0, 2) + Math.Pow(Y1 - Y0, 2));
            DistanceFromPointToLine2d(X0, Y0, X1, Y1, X2, Y2);
            double D2 = Math.Sqrt(Math.Pow(X1 - Xdouble, 2) + Math.Pow(Y1 - Ydouble, 2));
            double ALFA = Math.Atan2(Distance, D2);
            int Sh = 1;
            if (X1 != X2 & X0 < X1) Sh = -1;
            if (X1 == X2 & Y0 < Y1) Sh = -1;
            D1 = D1 * Sh * Math.Cos(ALFA);
            Xdouble = Xelev + D1 * Zoomelev;
            Ydouble = Yelev + Z0 * Zoomelev;
            sharaInt = Sh;
            ALFAdouble = ALFA;
        }

        /// <summary>
        /// Inverse of getElevationPoint: a screen point becomes an along-line distance and a
        /// height, then a plan position on the selected elevation's grid line. Zoomelev must be
        /// nonzero. Example: startXelev 100, Zoomelev 20 and X0 180 give D1 4; startYelev 500 and
        /// Y0 440 give Z0 3.
        /// </summary>
        public static void getRealFromElevationPoint(double X0, double Y0)
        {
            double D1 = (X0 - Myglobals.startXelev) / Myglobals.Zoomelev;
            double Z0 = (Myglobals.startYelev - Y0) / Myglobals.Zoomelev;
            StructuralGridLine alevGrid = null;
            // The lookup result is not checked. When no grid line is found, all four endpoints
            // default to 0.
            GridStoreAccess.TryGetGridLine(Myglobals.elevGridLine[Myglobals.Selectedelev], out alevGrid);
            double X1 = alevGrid != null ? alevGrid.X1Real : 0;
            double Y1 = alevGrid != null ? alevGrid.Y1Real : 0;
            double X2 = alevGrid != null ? alevGrid.X2Real : 0;
            double Y2 = alevGrid != null ? alevGrid.Y2Real : 0;
            double D2 = Math.Sqrt(Math.Pow(X1 - X2, 2) + Math.Pow(Y1 - Y2, 2));
            double ALFA = 0;
            // The angle is narrowed to float before it is converted from degrees to radians, so it
            // loses precision.
            ALFA = (float)Angulo(X1, Y1, X2, Y2);
            ALFA = ALFA * Math.PI / 180;
            // Example: a line starting at (2,1) at 0 degrees with D1 4 gives Xdouble 6 and Ydouble
            // 1.
            Xdouble = X1 + D1 * Math.Cos(ALFA);
            Ydouble = Y1 + D1 * Math.Sin(ALFA);
            Zdouble = Z0;
        }
    }
}
