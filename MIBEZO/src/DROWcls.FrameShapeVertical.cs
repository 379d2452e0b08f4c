/*
 * Builds the closed outline of one frame's cross-section in the X-Y plane, centred on the frame's
 * first joint, and stores it as numbered shape points in two forms: real-model coordinates and
 * screen coordinates. CalculateFrameShapeRealV reads the section's dimensions and chooses a branch
 * by the section designation. The branch lays out corner points in section-local axes, rotates
 * them by the frame's rotate angle and shifts them to the joint, optionally moved by the extrusion
 * offsets. Each real point is then mapped to the screen through Myglobals.startX2d, startY2d and
 * Zoom2d. When extrusion is on, a cached reprojection can replace the whole rebuild, and the frame
 * is marked in that cache and synced only after the points are written.
 */
using System;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using MIBEZO.Classes;
using MIBEZO.Classes.PlanView;

using System.Drawing;

namespace MIBEZO
{
    partial class DROWcls
    {
        /// <summary>
        /// Recomputes shape points for frame i, writing the point count, shape type, real
        /// coordinates and screen coordinates through StructuralModelAnalysisBridge. It returns
        /// nothing, and callers read the results back from the bridge by frame index and 1-based
        /// point index.
        /// </summary>
        public void CalculateFrameShapeRealV(int i)
        {
            // Frame indices are 1-based and run from 1 to GetFrameCount() inclusive. Any index
            // outside that range returns before anything is read or written, so the stored points
            // of that index stay as they were.
            if (i < 1 || i > StructuralModelAnalysisBridge.GetFrameCount()) return;
            // Only in extruded mode, a successful reprojection from PlanFrameShapeCache ends the
            // call early. In that case nothing below runs, including MarkV and the render sync at
            // the end. In non-extruded mode the cache is not consulted and the outline is always
            // rebuilt.
            if (Myglobals.ExtrudedFrame == 1 && PlanFrameShapeCache.TryReprojectV(i)) return;
            PointF[] tem2 = new PointF[6] { new PointF(), new PointF(), new PointF(), new PointF(), new PointF(), new PointF() };
            // The angle is negated before the quarter turn is added. The point formulas p = x·cos
            // + y·sin, q = −x·sin + y·cos rotate by −anRad, so the net turn applied to local
            // points equals the frame angle minus 90°. Example: angle 90 gives anRad 0, and local
            // (x, y) is used unchanged.
            double anRad = -StructuralModelAnalysisBridge.GetFrameRotateAngle(i) * Math.PI / 180.0;
            // With a rotate angle of 0, anRad is π/2, so cos is 0 and sin is 1. The formulas then
            // map local (x, y) to (y, −x), which puts the section's depth axis along global X.
            anRad += Math.PI * 0.5;
            // These hold section dimensions in model units. In the branches, X and Y act as the
            // offsets from the section's left edge and bottom edge to the point placed on the
            // joint. Temp is the distance from that point up to the top edge.
            double H, BF, B, BFB, TF, TFB, TW, TWB, X, Y, Temp;
            string strSec;
            StructuralSection PropsI;
            // Every lookup below fetches the same section again. If the section is missing or
            // null, each dimension falls back to 0 and the designation falls back to an empty
            // string.
            H = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out PropsI) && PropsI != null ? PropsI.D : 0;
            // The depth comes from D, and only when D is 0 is HT used instead, so a section that
            // stores its depth in HT still gets a non-zero H.
            if (H == 0) { StructuralSection PropsIh; H = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out PropsIh) && PropsIh != null ? PropsIh.HT : 0; }
            // BF is the top flange width. When BF is 0 it takes B instead. The R, L and 2L
            // branches overwrite BF with B anyway.
            BF = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection PropsB1) && PropsB1 != null ? PropsB1.BF : 0;
            if (BF == 0) { StructuralSection PropsBb; BF = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out PropsBb) && PropsBb != null ? PropsBb.B : 0; }
            // B is the overall width. It is read separately because several branches replace BF
            // with it regardless of the fallback above.
            B = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection PropsB2) && PropsB2 != null ? PropsB2.B : 0;
            // BFB and TFB are the bottom flange width and thickness, used by W/I. The 2L and 2C
            // branches reuse BFB as the gap between their two parts.
            BFB = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection PropsC1) && PropsC1 != null ? PropsC1.BFB : 0;
            TF = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection PropsC2) && PropsC2 != null ? PropsC2.TF : 0;
            TFB = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection PropsC3) && PropsC3 != null ? PropsC3.TFB : 0;
            // TW and TWB are the two web or leg thicknesses. In T they are the web widths at the
            // flange and at the bottom, and in L they are the leg thicknesses at the bottom and at
            // the top.
            TW = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection PropsC4) && PropsC4 != null ? PropsC4.TW : 0;
            TWB = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection PropsC5) && PropsC5 != null ? PropsC5.TWB : 0;
            // X is the horizontal distance from the section's back edge to the joint point, used
            // by L and C. The 2L and 2C branches overwrite it.
            X = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection PropsC6) && PropsC6 != null ? PropsC6.X : 0;
            Y = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection PropsC7) && PropsC7 != null ? PropsC7.Y : 0;
            // Temp = H − Y puts the top edge at +Temp and the bottom edge at −Y, so the full depth
            // is H. Example: H 400, Y 150 gives a top edge at 250 and a bottom edge at −150.
            Temp = H - Y;
            // The designation picks the branch by exact, case-sensitive string match. An empty or
            // unmatched designation runs no branch, so the old points and count stay as they were,
            // yet the frame is still marked and synced at the end.
            strSec = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out StructuralSection PPP) && PPP != null ? PPP.Designation : string.Empty;
            double deltaX = 0.0; double deltaY = 0.0;
            // The extrusion offsets are applied only when ExtrudedFrame is 1. Otherwise they stay
            // 0 and the outline sits exactly on the joint.
            if (Myglobals.ExtrudedFrame == 1) { deltaX = StructuralModelAnalysisBridge.GetFrameDeltaX2(i); deltaY = StructuralModelAnalysisBridge.GetFrameDeltaY2(i); }
            // fx and fy are the global insertion point of the outline. Each branch either adds
            // them inside its point blocks or adds them in its loop after mirroring.
            double fx = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameFirstJoint(i)) + deltaX;
            double fy = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameFirstJoint(i)) + deltaY;

            // The R branch builds a solid rectangle: four corners at (±BF/2, ±H/2) in the order
            // (+,+), (+,−), (−,−), (−,+), rotated and shifted. Example: B 300, H 500 at angle 0
            // puts corner 1 at fx+250, fy−150.
            if (strSec == "R")
            {
                // For R, the width always comes from B, which discards the BF and flange fallback
                // values read earlier.
                BF = B;
                // Shape type 0 is what every open-profile branch and the CR circle set. Only B and
                // P set type 1, even though their outlines match R and CR.
                StructuralModelAnalysisBridge.SetFrameShapeType2d(i, 0);
                { double x = BF; double y = H; double p = x / 2.0; double q = y / 2.0; double a = p * Math.Cos(anRad) + q * Math.Sin(anRad); double b = -p * Math.Sin(anRad) + q * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointNumber(i, 4); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 1, fx + a); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 1, fy + b); }
                { double x = BF; double y = H; double p = x / 2.0; double q = -y / 2.0; double a = p * Math.Cos(anRad) + q * Math.Sin(anRad); double b = -p * Math.Sin(anRad) + q * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 2, fx + a); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 2, fy + b); }
                { double x = BF; double y = H; double p = -x / 2.0; double q = -y / 2.0; double a = p * Math.Cos(anRad) + q * Math.Sin(anRad); double b = -p * Math.Sin(anRad) + q * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 3, fx + a); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 3, fy + b); }
                { double x = BF; double y = H; double p = -x / 2.0; double q = y / 2.0; double a = p * Math.Cos(anRad) + q * Math.Sin(anRad); double b = -p * Math.Sin(anRad) + q * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 4, fx + a); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 4, fy + b); }
                // Converts each real point to screen pixels. X grows with startX2d, and Y is
                // subtracted from startY2d because screen Y grows downward. Example: startX2d 100,
                // startY2d 400, Zoom2d 2, XR 10, YR 10 gives (120, 380).
                for (int j = 1; j <= 4; j++) { StructuralModelAnalysisBridge.SetFrameShapePointX2D(i, j, (float)(Myglobals.startX2d + (StructuralModelAnalysisBridge.GetFrameShapePointXR(i, j) * Myglobals.Zoom2d))); StructuralModelAnalysisBridge.SetFrameShapePointY2D(i, j, (float)(Myglobals.startY2d - (StructuralModelAnalysisBridge.GetFrameShapePointYR(i, j) * Myglobals.Zoom2d))); }
            }

            // The T branch builds an eight-point T. The flange spans ±BF/2 from the top edge Temp
            // down to Temp−TF. The web narrows from ±TW/2 under the flange to ±TWB/2 at the bottom
            // edge −Y. Points run clockwise from the top-right corner.
            if (strSec == "T")
            {
                // When the section's Rotated33 flag is 1, half a turn is added, which turns the T
                // upside down around the joint point. This must happen before the points are
                // rotated.
                if (SectionStoreAccess.EnsureSection(StructuralModelAnalysisBridge.GetFrameSection(i)).Rotated33 == 1) anRad += Math.PI;
                StructuralModelAnalysisBridge.SetFrameShapeType2d(i, 0); StructuralModelAnalysisBridge.SetFrameShapePointNumber(i, 8);
                { double x = BF / 2.0; double y = Temp; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 1, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 1, fy + q); }
                { double x = BF / 2.0; double y = Temp - TF; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 2, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 2, fy + q); }
                { double x = TW / 2.0; double y = Temp - TF; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 3, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 3, fy + q); }
                { double x = TWB / 2.0; double y = -Y; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 4, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 4, fy + q); }
                { double x = -TWB / 2.0; double y = -Y; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 5, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 5, fy + q); }
                { double x = -TW / 2.0; double y = Temp - TF; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 6, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 6, fy + q); }
                { double x = -BF / 2.0; double y = Temp - TF; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 7, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 7, fy + q); }
                { double x = -BF / 2.0; double y = Temp; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 8, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 8, fy + q); }
                // The eight T points already include fx and fy, so this loop only converts them to
                // screen coordinates.
                for (int j = 1; j <= 8; j++) { StructuralModelAnalysisBridge.SetFrameShapePointX2D(i, j, (float)(Myglobals.startX2d + (StructuralModelAnalysisBridge.GetFrameShapePointXR(i, j) * Myglobals.Zoom2d))); StructuralModelAnalysisBridge.SetFrameShapePointY2D(i, j, (float)(Myglobals.startY2d - (StructuralModelAnalysisBridge.GetFrameShapePointYR(i, j) * Myglobals.Zoom2d))); }
            }

            if (strSec == "W" || strSec == "I")
            {
                // Twelve points are declared before any are written, so the count matches the
                // indices 1 to 12 that the loop below converts.
                StructuralModelAnalysisBridge.SetFrameShapeType2d(i, 0); StructuralModelAnalysisBridge.SetFrameShapePointNumber(i, 12);
                { double x = BF / 2.0; double y = Temp; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 1, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 1, fy + q); }
                { double x = BF / 2.0; double y = Temp - TF; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 2, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 2, fy + q); }
                { double x = TW / 2.0; double y = Temp - TF; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 3, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 3, fy + q); }
                { double x = TW / 2.0; double y = -(Temp - TFB); double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 4, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 4, fy + q); }
                { double x = BFB / 2.0; double y = -(Temp - TFB); double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 5, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 5, fy + q); }
                { double x = BFB / 2.0; double y = -Temp; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 6, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 6, fy + q); }
                { double x = -BFB / 2.0; double y = -Temp; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 7, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 7, fy + q); }
                { double x = -BFB / 2.0; double y = -(Temp - TFB); double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 8, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 8, fy + q); }
                { double x = -TW / 2.0; double y = -(Temp - TFB); double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 9, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 9, fy + q); }
                { double x = -TW / 2.0; double y = Temp - TF; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 10, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 10, fy + q); }
                { double x = -BF / 2.0; double y = Temp - TF; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 11, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 11, fy + q); }
                { double x = -BF / 2.0; double y = Temp; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 12, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 12, fy + q); }
                // As in T, the points already carry fx and fy, so the loop only converts them to
                // screen coordinates.
                for (int j = 1; j <= 12; j++) { StructuralModelAnalysisBridge.SetFrameShapePointX2D(i, j, (float)(Myglobals.startX2d + (StructuralModelAnalysisBridge.GetFrameShapePointXR(i, j) * Myglobals.Zoom2d))); StructuralModelAnalysisBridge.SetFrameShapePointY2D(i, j, (float)(Myglobals.startY2d - (StructuralModelAnalysisBridge.GetFrameShapePointYR(i, j) * Myglobals.Zoom2d))); }
            }

            // The L branch builds a six-point angle. The vertical leg runs up from the back edge
            // −X, with thickness TW at the bottom and TWB at the top. The horizontal leg reaches
            // BF−X and is TF thick along the bottom edge −Y.
            if (strSec == "L")
            {
                // Each of Rotated22 and Rotated33 reverses the rotation direction. When both are
                // 1, the two negations cancel and anRad returns to its original value.
                if (SectionStoreAccess.EnsureSection(StructuralModelAnalysisBridge.GetFrameSection(i)).Rotated22 == 1) anRad = -anRad;
                if (SectionStoreAccess.EnsureSection(StructuralModelAnalysisBridge.GetFrameSection(i)).Rotated33 == 1) anRad = -anRad;
                // Like R, the L width comes from B, so the BF read earlier has no effect here.
                BF = B;
                // Unlike the previous branches, these six points are stored without fx and fy. The
                // loop below mirrors them about the joint first and only then shifts them.
                StructuralModelAnalysisBridge.SetFrameShapeType2d(i, 0); StructuralModelAnalysisBridge.SetFrameShapePointNumber(i, 6);
                { double x = -X; double y = Temp; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 1, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 1, q); }
                { double x = -X + TWB; double y = Temp; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 2, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 2, q); }
                { double x = -X + TW; double y = -Y + TF; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 3, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 3, q); }
                { double x = BF - X; double y = -Y + TF; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 4, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 4, q); }
                { double x = BF - X; double y = -Y; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 5, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 5, q); }
                { double x = -X; double y = -Y; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 6, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 6, q); }
                // The order inside the loop matters. Mirroring about the local origin must come
                // before the shift by fx and fy, or the mirror would reflect the global position
                // of the frame.
                for (int j = 1; j <= 6; j++)
                {
                    // With Rotated33 set, the rotated Y is negated, which mirrors the angle
                    // top-to-bottom about the joint point.
                    if (SectionStoreAccess.EnsureSection(StructuralModelAnalysisBridge.GetFrameSection(i)).Rotated33 == 1) StructuralModelAnalysisBridge.SetFrameShapePointYR(i, j, -StructuralModelAnalysisBridge.GetFrameShapePointYR(i, j));
                    // With Rotated22 set, the rotated X is negated, which mirrors the angle
                    // left-to-right about the joint point.
                    if (SectionStoreAccess.EnsureSection(StructuralModelAnalysisBridge.GetFrameSection(i)).Rotated22 == 1) StructuralModelAnalysisBridge.SetFrameShapePointXR(i, j, -StructuralModelAnalysisBridge.GetFrameShapePointXR(i, j));
                    // Only now are the points moved to the joint, after any mirroring, so each one
                    // ends up at fx + mirrored offset.
                    StructuralModelAnalysisBridge.SetFrameShapePointXR(i, j, StructuralModelAnalysisBridge.GetFrameShapePointXR(i, j) + fx); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, j, StructuralModelAnalysisBridge.GetFrameShapePointYR(i, j) + fy);
                    StructuralModelAnalysisBridge.SetFrameShapePointX2D(i, j, (float)(Myglobals.startX2d + (StructuralModelAnalysisBridge.GetFrameShapePointXR(i, j) * Myglobals.Zoom2d))); StructuralModelAnalysisBridge.SetFrameShapePointY2D(i, j, (float)(Myglobals.startY2d - (StructuralModelAnalysisBridge.GetFrameShapePointYR(i, j) * Myglobals.Zoom2d)));
                }
            }

            // The C branch builds an eight-point channel. The web runs from −X to −X+TW, the two
            // flanges reach out to BF−X with thickness TF, and the outline runs from the top edge
            // Temp to the bottom edge −Y.
            if (strSec == "C")
            {
                // Only Rotated22 affects a channel. It reverses the rotation direction here, and
                // the loop below negates X, so the channel opens to the other side.
                if (SectionStoreAccess.EnsureSection(StructuralModelAnalysisBridge.GetFrameSection(i)).Rotated22 == 1) anRad = -anRad;
                // As in L, these points are stored relative to the joint, and fx and fy are added
                // in the loop below after any mirroring.
                StructuralModelAnalysisBridge.SetFrameShapeType2d(i, 0); StructuralModelAnalysisBridge.SetFrameShapePointNumber(i, 8);
                { double x = -X; double y = Temp; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 1, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 1, q); }
                { double x = BF - X; double y = Temp; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 2, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 2, q); }
                { double x = BF - X; double y = Temp - TF; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 3, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 3, q); }
                { double x = -(X - TW); double y = Temp - TF; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 4, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 4, q); }
                { double x = -(X - TW); double y = -Y + TF; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 5, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 5, q); }
                { double x = BF - X; double y = -Y + TF; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 6, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 6, q); }
                { double x = BF - X; double y = -Y; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 7, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 7, q); }
                { double x = -X; double y = -Y; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 8, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 8, q); }
                // The loop mirrors, shifts and converts each point in that order. Changing the
                // order would mirror the global position instead of the local outline.
                for (int j = 1; j <= 8; j++)
                {
                    if (SectionStoreAccess.EnsureSection(StructuralModelAnalysisBridge.GetFrameSection(i)).Rotated22 == 1) StructuralModelAnalysisBridge.SetFrameShapePointXR(i, j, -StructuralModelAnalysisBridge.GetFrameShapePointXR(i, j));
                    // This adds the joint position to every point, including the ones just
                    // mirrored.
                    StructuralModelAnalysisBridge.SetFrameShapePointXR(i, j, StructuralModelAnalysisBridge.GetFrameShapePointXR(i, j) + fx); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, j, StructuralModelAnalysisBridge.GetFrameShapePointYR(i, j) + fy);
                    StructuralModelAnalysisBridge.SetFrameShapePointX2D(i, j, (float)(Myglobals.startX2d + (StructuralModelAnalysisBridge.GetFrameShapePointXR(i, j) * Myglobals.Zoom2d))); StructuralModelAnalysisBridge.SetFrameShapePointY2D(i, j, (float)(Myglobals.startY2d - (StructuralModelAnalysisBridge.GetFrameShapePointYR(i, j) * Myglobals.Zoom2d)));
                }
            }

            // The CR branch builds a circle with diameter H. The number of points comes from
            // Myglobals.CirclePoints, and the circle is centred on the joint and is not rotated.
            // If CirclePoints is 0, the step becomes infinite, the loop never runs and the point
            // count is set to 0.
            if (strSec == "CR")
            {
                StructuralModelAnalysisBridge.SetFrameShapeType2d(i, 0); int pointNumber = Myglobals.CirclePoints; double angle = 2.0 * Math.PI / pointNumber; StructuralModelAnalysisBridge.SetFrameShapePointNumber(i, pointNumber);
                // The angles run from one step up to a full 2π, so the last point equals the
                // angle-0 point. Example: 4 points and H 200 give offsets (0,100), (−100,0),
                // (0,−100) and (100,0).
                for (int j = 1; j <= pointNumber; j++) { double angleP = angle * j; StructuralModelAnalysisBridge.SetFrameShapePointXR(i, j, fx + (Math.Cos(angleP) * H / 2.0)); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, j, fy + (Math.Sin(angleP) * H / 2.0)); StructuralModelAnalysisBridge.SetFrameShapePointX2D(i, j, (float)(Myglobals.startX2d + (StructuralModelAnalysisBridge.GetFrameShapePointXR(i, j) * Myglobals.Zoom2d))); StructuralModelAnalysisBridge.SetFrameShapePointY2D(i, j, (float)(Myglobals.startY2d - (StructuralModelAnalysisBridge.GetFrameShapePointYR(i, j) * Myglobals.Zoom2d))); }
            }

            // The B branch repeats the R rectangle exactly, using BF as it was read (BF, or B when
            // BF is 0), but sets shape type 1 for whatever later reads the type.
            if (strSec == "B")
            {
                // Type 1 is set only here and in P, which separates these outlines from the
                // geometrically identical R and CR outlines.
                StructuralModelAnalysisBridge.SetFrameShapeType2d(i, 1);
                { double x = BF; double y = H; double p = x / 2.0; double q = y / 2.0; double a = p * Math.Cos(anRad) + q * Math.Sin(anRad); double b = -p * Math.Sin(anRad) + q * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointNumber(i, 4); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 1, fx + a); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 1, fy + b); }
                { double x = BF; double y = H; double p = x / 2.0; double q = -y / 2.0; double a = p * Math.Cos(anRad) + q * Math.Sin(anRad); double b = -p * Math.Sin(anRad) + q * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 2, fx + a); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 2, fy + b); }
                { double x = BF; double y = H; double p = -x / 2.0; double q = -y / 2.0; double a = p * Math.Cos(anRad) + q * Math.Sin(anRad); double b = -p * Math.Sin(anRad) + q * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 3, fx + a); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 3, fy + b); }
                { double x = BF; double y = H; double p = -x / 2.0; double q = y / 2.0; double a = p * Math.Cos(anRad) + q * Math.Sin(anRad); double b = -p * Math.Sin(anRad) + q * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 4, fx + a); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 4, fy + b); }
                // As in R, the corners already include fx and fy, so this loop only converts them
                // to screen coordinates.
                for (int j = 1; j <= 4; j++) { StructuralModelAnalysisBridge.SetFrameShapePointX2D(i, j, (float)(Myglobals.startX2d + (StructuralModelAnalysisBridge.GetFrameShapePointXR(i, j) * Myglobals.Zoom2d))); StructuralModelAnalysisBridge.SetFrameShapePointY2D(i, j, (float)(Myglobals.startY2d - (StructuralModelAnalysisBridge.GetFrameShapePointYR(i, j) * Myglobals.Zoom2d))); }
            }

            // The P branch builds the same circle as CR: CirclePoints points with diameter H,
            // centred on the joint and not rotated. The only difference is shape type 1.
            if (strSec == "P")
            {
                StructuralModelAnalysisBridge.SetFrameShapeType2d(i, 1); int pointNumber = Myglobals.CirclePoints; double angle = 2.0 * Math.PI / pointNumber; StructuralModelAnalysisBridge.SetFrameShapePointNumber(i, pointNumber);
                // Point angles run from 2π/n up to 2π, matching CR point for point.
                for (int j = 1; j <= pointNumber; j++) { double angleP = angle * j; StructuralModelAnalysisBridge.SetFrameShapePointXR(i, j, fx + (Math.Cos(angleP) * H / 2.0)); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, j, fy + (Math.Sin(angleP) * H / 2.0)); StructuralModelAnalysisBridge.SetFrameShapePointX2D(i, j, (float)(Myglobals.startX2d + (StructuralModelAnalysisBridge.GetFrameShapePointXR(i, j) * Myglobals.Zoom2d))); StructuralModelAnalysisBridge.SetFrameShapePointY2D(i, j, (float)(Myglobals.startY2d - (StructuralModelAnalysisBridge.GetFrameShapePointYR(i, j) * Myglobals.Zoom2d))); }
            }

            // The 2L branch builds two back-to-back angles as one fourteen-point list. Points 1 to
            // 7 form the first angle and close on itself, and points 8 to 14 mirror it across the
            // local vertical axis.
            if (strSec == "2L")
            {
                // The width comes from B, as in L.
                BF = B;
                // The flip here is the inverse of T: half a turn is added when Rotated33 is 0 and
                // skipped when it is 1.
                if (SectionStoreAccess.EnsureSection(StructuralModelAnalysisBridge.GetFrameSection(i)).Rotated33 == 0) anRad += Math.PI;
                // The count of 14 covers two rings of seven, each made of six corners plus a
                // repeat of its first point.
                StructuralModelAnalysisBridge.SetFrameShapeType2d(i, 0); StructuralModelAnalysisBridge.SetFrameShapePointNumber(i, 14);
                // X is overwritten so that −X = BFB/2, which places the back of each angle BFB/2
                // from the joint. Example: BFB 10 puts the backs at x = 5 and x = −5, a gap of 10.
                X = -BFB / 2.0;
                { double x = -X; double y = Temp; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 1, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 1, fy + q); }
                { double x = -X + TW; double y = Temp; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 2, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 2, fy + q); }
                { double x = -X + TW; double y = -Y + TF; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 3, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 3, fy + q); }
                { double x = BF - X; double y = -Y + TF; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 4, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 4, fy + q); }
                { double x = BF - X; double y = -Y; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 5, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 5, fy + q); }
                { double x = -X; double y = -Y; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 6, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 6, fy + q); }
                // Point 7 copies point 1, which already includes fx and fy, so the first angle
                // closes exactly without recomputing it.
                StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 7, StructuralModelAnalysisBridge.GetFrameShapePointXR(i, 1)); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 7, StructuralModelAnalysisBridge.GetFrameShapePointYR(i, 1));
                { double x = -(-X); double y = Temp; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 8, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 8, fy + q); }
                { double x = -(-X + TW); double y = Temp; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 9, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 9, fy + q); }
                { double x = -(-X + TW); double y = -Y + TF; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 10, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 10, fy + q); }
                { double x = -(BF - X); double y = -Y + TF; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 11, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 11, fy + q); }
                { double x = -(BF - X); double y = -Y; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 12, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 12, fy + q); }
                { double x = -(-X); double y = -Y; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 13, fx + p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 13, fy + q); }
                // Point 14 copies point 8 to close the mirrored angle, the same way point 7 closes
                // the first.
                StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 14, StructuralModelAnalysisBridge.GetFrameShapePointXR(i, 8)); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 14, StructuralModelAnalysisBridge.GetFrameShapePointYR(i, 8));
                // All fourteen points already include the joint offset, so the loop only converts
                // them to screen coordinates.
                for (int j = 1; j <= 14; j++) { StructuralModelAnalysisBridge.SetFrameShapePointX2D(i, j, (float)(Myglobals.startX2d + (StructuralModelAnalysisBridge.GetFrameShapePointXR(i, j) * Myglobals.Zoom2d))); StructuralModelAnalysisBridge.SetFrameShapePointY2D(i, j, (float)(Myglobals.startY2d - (StructuralModelAnalysisBridge.GetFrameShapePointYR(i, j) * Myglobals.Zoom2d))); }
            }

            // The 2C branch builds two back-to-back channels as eighteen points. Points 1 to 9
            // form the first channel and close on itself, and points 10 to 18 mirror it across the
            // local vertical axis. No Rotated flag is read here.
            if (strSec == "2C")
            {
                StructuralModelAnalysisBridge.SetFrameShapeType2d(i, 0); StructuralModelAnalysisBridge.SetFrameShapePointNumber(i, 18);
                // As in 2L, the channel backs sit BFB/2 either side of the joint. Example: BFB 20
                // and BF 100 put the first back at x = 10 with flange tips at x = 110, and the
                // mirror at −10 and −110.
                X = -BFB / 2.0;
                { double x = -X; double y = Temp; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 1, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 1, q); }
                { double x = BF - X; double y = Temp; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 2, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 2, q); }
                { double x = BF - X; double y = Temp - TF; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 3, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 3, q); }
                { double x = -X + TW; double y = Temp - TF; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 4, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 4, q); }
                { double x = -X + TW; double y = -Y + TF; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 5, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 5, q); }
                { double x = BF - X; double y = -Y + TF; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 6, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 6, q); }
                { double x = BF - X; double y = -Y; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 7, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 7, q); }
                { double x = -X; double y = -Y; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 8, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 8, q); }
                // Point 9 copies point 1 before either has the joint offset. The loop below adds
                // fx and fy to both, so the copy stays equal to point 1.
                StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 9, StructuralModelAnalysisBridge.GetFrameShapePointXR(i, 1)); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 9, StructuralModelAnalysisBridge.GetFrameShapePointYR(i, 1));
                { double x = -(-X); double y = Temp; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 10, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 10, q); }
                { double x = -(BF - X); double y = Temp; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 11, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 11, q); }
                { double x = -(BF - X); double y = Temp - TF; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 12, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 12, q); }
                { double x = -(-X + TW); double y = Temp - TF; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 13, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 13, q); }
                { double x = -(-X + TW); double y = -Y + TF; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 14, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 14, q); }
                { double x = -(BF - X); double y = -Y + TF; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 15, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 15, q); }
                { double x = -(BF - X); double y = -Y; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 16, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 16, q); }
                { double x = -(-X); double y = -Y; double p = x * Math.Cos(anRad) + y * Math.Sin(anRad); double q = -x * Math.Sin(anRad) + y * Math.Cos(anRad); StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 17, p); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 17, q); }
                // Point 18 closes the mirrored channel by copying point 10, again before the
                // offset is added.
                StructuralModelAnalysisBridge.SetFrameShapePointXR(i, 18, StructuralModelAnalysisBridge.GetFrameShapePointXR(i, 10)); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, 18, StructuralModelAnalysisBridge.GetFrameShapePointYR(i, 10));
                // The joint offset is added here for all eighteen points, copies included,
                // followed by the screen conversion.
                for (int j = 1; j <= 18; j++) { StructuralModelAnalysisBridge.SetFrameShapePointXR(i, j, StructuralModelAnalysisBridge.GetFrameShapePointXR(i, j) + fx); StructuralModelAnalysisBridge.SetFrameShapePointYR(i, j, StructuralModelAnalysisBridge.GetFrameShapePointYR(i, j) + fy); StructuralModelAnalysisBridge.SetFrameShapePointX2D(i, j, (float)(Myglobals.startX2d + (StructuralModelAnalysisBridge.GetFrameShapePointXR(i, j) * Myglobals.Zoom2d))); StructuralModelAnalysisBridge.SetFrameShapePointY2D(i, j, (float)(Myglobals.startY2d - (StructuralModelAnalysisBridge.GetFrameShapePointYR(i, j) * Myglobals.Zoom2d))); }
            }

            // The frame is marked in PlanFrameShapeCache only after a full rebuild. An early
            // return at the top skips this call.
            PlanFrameShapeCache.MarkV(i);
            // This runs last, after every branch and the cache mark, so the sync sees the finished
            // point count and coordinates. It also runs when no designation matched.
            StructuralModelAnalysisBridge.SyncFrameRenderCacheFromLegacy(i);
        }

    }
}
