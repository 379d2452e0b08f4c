/*
 * Builds elevation-view outlines for frame members and draws temperature-load labels on plan
 * views. CalculateFrameShapeRealHE reads a frame's section dimensions and joint display positions,
 * turns the member into a four-corner polygon in elevation screen coordinates, stores those
 * corners through StructuralModelAnalysisBridge, converts each corner back to real X, Y, Z along
 * the selected elevation line, and finally syncs the frame's render cache.
 * CalculateFrameShapeRealHECAD repeats the same geometry for an explicit elevation index with a
 * scale of 1.0, keeping its corners in local arrays instead of the bridge.
 * DrawFrameTemperatureLabelsPlan keeps the frames that lie at the selected story and uses
 * TryGetFrameTemperatureDelta and FormatFrameTemperatureLabel to mark each one with a tick and
 * text.
 */
using MIBEZO.Core.Model;
using CsvHelper;
using CsvHelper.Configuration;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Management;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Xml.Serialization;
using Point = System.Drawing.Point;

namespace MIBEZO
{
    internal partial class DROWcls
    {
        /// <summary>
        /// For each visible frame in the selected story's plan, draws a short tick perpendicular to
        /// the frame at its midpoint. When value display is on, it also draws a label with the
        /// summed temperature change for the active load pattern.
        /// </summary>
        void DrawFrameTemperatureLabelsPlan(Graphics g, Font drawFont, Brush drawBrush)
        {
            // Story indices start at 1, so index 0, negatives and anything at or past the array
            // length would fall outside levelValue; in those cases nothing is drawn.
            if (levelValue == null || Myglobals.SelectedStory < 1 || Myglobals.SelectedStory >= levelValue.Length)
                return;

            int activePattern = Myglobals.SelectedLoadPatterntoShow;

            using (Pen pen = new Pen(Color.OrangeRed, 1.5f))
            {
                for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
                {
                    // Frames whose visibility flag is any nonzero value are skipped; only a flag
                    // of 0 is drawn.
                    if (StructuralModelAnalysisBridge.GetFrameVisible(i) != 0)
                        continue;

                    // Frame types 1, 2 and 3 are filtered by NotInVeiwBeam, NotInVeiwColumn and
                    // NotInVeiwBrace respectively; any other type value passes this filter.
                    int frameType = StructuralModelAnalysisBridge.GetFrameType(i);
                    if (frameType == 1 && Myglobals.NotInVeiwBeam != 0) continue;
                    if (frameType == 2 && Myglobals.NotInVeiwColumn != 0) continue;
                    if (frameType == 3 && Myglobals.NotInVeiwBrace != 0) continue;

                    double levelZ = levelValue[Myglobals.SelectedStory];
                    double z1 = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameFirstJoint(i));
                    double z2 = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(i));

                    // A non-column frame belongs to the plan only when both joints lie within
                    // tollerance of the story elevation. For example, level 3.0 with tollerance
                    // 0.01 accepts z values from 2.99 to 3.01.
                    bool inPlan = Math.Abs(z1 - levelZ) <= tollerance && Math.Abs(z2 - levelZ) <= tollerance;
                    // For type 2 the both-ends test is replaced: the frame is drawn only when
                    // ColumnPlanCut classifies it as ending at this story.
                    if (frameType == 2)
                        inPlan = ColumnPlanCut(z1, z2, levelZ, tollerance) == PlanColumnCut.EndsAtStory;

                    if (!inPlan)
                        continue;

                    double dT;
                    // Frames with no temperature load in the active pattern, or whose matching
                    // loads sum to effectively zero, get neither a tick nor a label.
                    if (!TryGetFrameTemperatureDelta(i, activePattern, out dT))
                        continue;

                    int x1 = StructuralModelAnalysisBridge.GetDisplay2dX(StructuralModelAnalysisBridge.GetFrameFirstJoint(i));
                    int y1 = StructuralModelAnalysisBridge.GetDisplay2dY(StructuralModelAnalysisBridge.GetFrameFirstJoint(i));
                    int x2 = StructuralModelAnalysisBridge.GetDisplay2dX(StructuralModelAnalysisBridge.GetFrameSecondJoint(i));
                    int y2 = StructuralModelAnalysisBridge.GetDisplay2dY(StructuralModelAnalysisBridge.GetFrameSecondJoint(i));

                    // The tick starts at the midpoint of the frame's 2D display segment.
                    float cx = (x1 + x2) * 0.5f;
                    float cy = (y1 + y2) * 0.5f;
                    // Subtracting a quarter turn from the segment direction gives the
                    // perpendicular. For a segment from (0,0) to (100,0) the angle is -pi/2, so
                    // cos is 0, sin is -1, and the tick points toward smaller y.
                    double angle = Math.Atan2(y2 - y1, x2 - x1) - Math.PI / 2.0;
                    // Tick length scales with Zoom2d. With Zoom2d 40 the offset is 10, so the
                    // example above ends at (50, -10).
                    float offset = (float)(0.25 * Myglobals.Zoom2d);
                    float lx = (float)(cx + offset * Math.Cos(angle));
                    float ly = (float)(cy + offset * Math.Sin(angle));

                    g.DrawLine(pen, cx, cy, lx, ly);
                    // The tick is drawn regardless of this flag; only the text depends on
                    // ShowPowerValue being 1, and it is placed 4 in x and 2 in y from the tick
                    // end.
                    if (Frame.ShowPowerValue == 1)
                        g.DrawString(FormatFrameTemperatureLabel(dT), drawFont, drawBrush, lx + 4, ly + 2);
                }
            }
        }

        /// <summary>
        /// Sums every uniform temperature load on the frame whose pattern equals the given one,
        /// walking load indices from 1. Reports success only when at least one load matched and the
        /// total is not effectively zero.
        /// </summary>
        static bool TryGetFrameTemperatureDelta(int frameIndex, int pattern, out double dT)
        {
            dT = 0.0;
            bool hasTemperature = false;
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameLoadTNumber(frameIndex); i++)
            {
                if (StructuralModelAnalysisBridge.GetFrameLoadTPattern(frameIndex, i) != pattern)
                    continue;

                dT += StructuralModelAnalysisBridge.GetFrameLoadTUniform(frameIndex, i);
                hasTemperature = true;
            }

            // Loads that cancel, such as +10 and -10 in the same pattern, give a zero sum and
            // return false even though matches were found; dT still holds that sum.
            return hasTemperature && Math.Abs(dT) >= 1e-12;
        }

        /// <summary>
        /// Produces label text such as "+12.346 C" from 12.34567, or "-5 C" from -5.
        /// </summary>
        static string FormatFrameTemperatureLabel(double dT)
        {
            // Rounding to three places happens before the sign test, so a tiny positive value such
            // as 0.0004 rounds to 0, gets no plus sign and prints "0 C". The "0.###" format drops
            // trailing zeros and uses the current culture's decimal separator.
            double rounded = Math.Round(dT, 3);
            string text = rounded.ToString("0.###");
            if (rounded > 0.0)
                text = "+" + text;

            return text + " C";
        }

        /// <summary>
        /// Fills the frame's four elevation-view corner points for the elevation in
        /// Myglobals.Selectedelev, first in screen coordinates and then in real model coordinates.
        /// A frame index outside 1 to the frame count leaves everything unchanged.
        /// </summary>
        public void CalculateFrameShapeRealHE(int i)
        {
            // Check if the frame index is valid
            if (i < 1 || i > StructuralModelAnalysisBridge.GetFrameCount())
                return;

            // The rotation angle is compared against degree ranges below, so it is treated as
            // degrees.
            double angle = StructuralModelAnalysisBridge.GetFrameRotateAngle(i);

            // Each dimension comes from its own lookup of the frame's section; a missing section
            // yields 0 for numbers and an empty designation. D falls back to HT when D is 0.
            double D = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out var section) && section != null ? section.D : 0;
            if (D == 0) D = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out var legacySection) && legacySection != null ? legacySection.HT : 0; //  i = 62 Profile I H,B,tw "IPE100"
            double BF = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out var sectionBf) && sectionBf != null ? sectionBf.BF : 0;
            double B = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out var sectionB) && sectionB != null ? sectionB.B : 0;
            // BF falls back to B. If that is also 0, the step further down falls back to D, so a
            // section with only a depth uses that depth for both thickness choices below.
            if (BF == 0) BF = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out var sectionBFmain) && sectionBFmain != null ? sectionBFmain.B : 0;
            double BFB = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out var sectionBfb) && sectionBfb != null ? sectionBfb.BFB : 0; // i = 110 Profile I H,B,tw,tbf,ttf
            double TF = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out var sectionTf) && sectionTf != null ? sectionTf.TF : 0;
            double TFB = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out var sectionTfb) && sectionTfb != null ? sectionTfb.TFB : 0;
            double TW = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out var sectionTw) && sectionTw != null ? sectionTw.TW : 0;
            double X = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out var sectionX) && sectionX != null ? sectionX.X : 0;
            double Y = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out var sectionY) && sectionY != null ? sectionY.Y : 0;
            string Designation = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out var sectionDesignation) && sectionDesignation != null ? sectionDesignation.Designation : string.Empty;  
            if (BF == 0) BF = D; // i = 62 Profile I H,B,tw "IPE100"
            // Designation overrides run after the fallbacks. "2L" with B 75 and BFB 10 gives 160,
            // "L" and "R" use B alone, and "2C" doubles the already resolved BF and adds BFB.
            if (Designation == "2L") BF = 2 * B + BFB;
            if (Designation == "L" || Designation == "R") BF = B;
            if (Designation == "2C") BF = 2 * BF + BFB;
            double x1 = StructuralModelAnalysisBridge.GetDisplayElevX(StructuralModelAnalysisBridge.GetFrameFirstJoint(i));
            double y1 = StructuralModelAnalysisBridge.GetDisplayElevY(StructuralModelAnalysisBridge.GetFrameFirstJoint(i));
            double x2 = StructuralModelAnalysisBridge.GetDisplayElevX(StructuralModelAnalysisBridge.GetFrameSecondJoint(i));
            double y2 = StructuralModelAnalysisBridge.GetDisplayElevY(StructuralModelAnalysisBridge.GetFrameSecondJoint(i));
            // Display y grows downward, so y1 - y2 flips the sign and gives a conventional
            // counter-clockwise angle for the member on screen.
            double ohm = Math.Atan2(y1 - y2, x2 - x1);
            double thick = 0;

            // The first entry and the (1 + AllLevels) entry of the elevation point arrays are the
            // two plan endpoints of the selected elevation line.
            double x1s = Myglobals.elevPointX[Myglobals.Selectedelev, 1];
            double y1s = Myglobals.elevPointY[Myglobals.Selectedelev, 1];
            double z1s = Myglobals.elevPointZ[Myglobals.Selectedelev, 1];
            double x2s = Myglobals.elevPointX[Myglobals.Selectedelev, 1 + AllLevels];
            double y2s = Myglobals.elevPointY[Myglobals.Selectedelev, 1 + AllLevels];
            // fi is the plan direction of the elevation line in degrees, normalized to 0..360 and
            // then turned by the frame's rotation. A line along +Y gives 90, so with rotation 0
            // the frame's Y offsets and BF are used below.
            double fi = Math.Atan2((y2s - y1s), (x2s - x1s));
            fi = fi * 180 / Math.PI;
            if (fi < 0) fi += 360;

            fi += angle; if (fi > 360) fi -= 360;

            // A frame whose ends differ by less than 0.01 in display y is handled as horizontal;
            // its outline hangs below the joint line instead of being centered on it.
            if (Math.Abs(y1 - y2) < .01)
            {
                double DeltaY1 = 0;
                double DeltaY2 = 0;
                double DeltaZ1 = StructuralModelAnalysisBridge.GetFrameDeltaZ1(i);
                double DeltaZ2 = StructuralModelAnalysisBridge.GetFrameDeltaZ2(i);
                // In the horizontal case the visible depth depends only on the frame's own
                // rotation: near 90 or 270 degrees BF is shown, otherwise D.
                if ((angle > 45 & angle < 135) || (angle > 225 & angle < 315))
                {
                    thick = BF;
                }
                else
                {
                    thick = D;
                }

                // The end offsets depend on fi: the Y offsets are used when the rotated view
                // direction is near 90 or 270 degrees, the X offsets otherwise.
                if ((fi > 45 & fi < 135) || (fi > 225 & fi < 315))
                {
                    DeltaY1 = StructuralModelAnalysisBridge.GetFrameDeltaY1(i); DeltaY2 = StructuralModelAnalysisBridge.GetFrameDeltaY2(i);
                }
                else
                {
                    DeltaY1 = StructuralModelAnalysisBridge.GetFrameDeltaX1(i); DeltaY2 = StructuralModelAnalysisBridge.GetFrameDeltaX2(i);
                }

                //  DeltaZ  -  z,X plane
                x1 = x1 + DeltaY1 * Myglobals.Zoomelev; x2 = x2 + DeltaY2 * Myglobals.Zoomelev;
                // End offsets are scaled to pixels by Zoomelev, and positive DeltaZ is subtracted
                // because screen y grows downward. ohm is then recomputed so the outline follows
                // the offset ends.
                y1 = y1 - DeltaZ1 * Myglobals.Zoomelev; y2 = y2 - DeltaZ2 * Myglobals.Zoomelev;
                ohm = Math.Atan2(y1 - y2, x2 - x1);


                double y = thick * Math.Sin(ohm);
                double x = thick * Math.Cos(ohm);
                // Only the magnitude is kept, so the depth is never laid off toward smaller y. For
                // a level member ohm is near 0 and x is about thick times Zoomelev; for example,
                // 0.3 at zoom 50 gives 15 pixels.
                y = Math.Abs(y * Myglobals.Zoomelev);
                x = Math.Abs(x * Myglobals.Zoomelev);
                // Corners 1 and 2 sit on the offset joints, and corners 3 and 4 repeat them x
                // lower (15 pixels in that example), tracing the rectangle in order.
                StructuralModelAnalysisBridge.SetFrameShapePointNumberE(i, 4);
                StructuralModelAnalysisBridge.SetFrameShapePointX2DE(i, 1, (float)x1);
                StructuralModelAnalysisBridge.SetFrameShapePointY2DE(i, 1, (float)y1);
                StructuralModelAnalysisBridge.SetFrameShapePointX2DE(i, 2, (float)x2);
                StructuralModelAnalysisBridge.SetFrameShapePointY2DE(i, 2, (float)y2);
                StructuralModelAnalysisBridge.SetFrameShapePointX2DE(i, 3, (float)x2);
                StructuralModelAnalysisBridge.SetFrameShapePointY2DE(i, 3, (float)(y2 + x));
                StructuralModelAnalysisBridge.SetFrameShapePointX2DE(i, 4, (float)x1);
                StructuralModelAnalysisBridge.SetFrameShapePointY2DE(i, 4, (float)(y1 + x));
            }
            else
            {
                double DeltaY1 = 0;
                double DeltaY2 = 0;
                double DeltaZ1 = StructuralModelAnalysisBridge.GetFrameDeltaZ1(i);
                double DeltaZ2 = StructuralModelAnalysisBridge.GetFrameDeltaZ2(i);
                // For sloped and vertical members, both the depth and the offsets are chosen by fi
                // alone.
                if ((fi > 45 & fi < 135) || (fi > 225 & fi < 315))
                {
                    thick = BF;
                    DeltaY1 = StructuralModelAnalysisBridge.GetFrameDeltaY1(i); DeltaY2 = StructuralModelAnalysisBridge.GetFrameDeltaY2(i);
                }
                else
                {
                    thick = D;
                    DeltaY1 = StructuralModelAnalysisBridge.GetFrameDeltaX1(i); DeltaY2 = StructuralModelAnalysisBridge.GetFrameDeltaX2(i);
                }

                //  DeltaZ  -  z,X plane
                x1 = x1 + DeltaY1 * Myglobals.Zoomelev; x2 = x2 + DeltaY2 * Myglobals.Zoomelev;
                y1 = y1 - DeltaZ1 * Myglobals.Zoomelev; y2 = y2 - DeltaZ2 * Myglobals.Zoomelev;
                ohm = Math.Atan2(y1 - y2, x2 - x1);
                // Half the depth is applied on each side so the outline is centered on the member
                // axis.
                double y = thick * Math.Sin(ohm) / 2;
                double x = thick * Math.Cos(ohm) / 2;
                y *= Myglobals.Zoomelev;
                x *= Myglobals.Zoomelev;
                StructuralModelAnalysisBridge.SetFrameShapePointNumberE(i, 4);
                // Along the member the screen direction is (cos ohm, -sin ohm), so (y, x) is a
                // perpendicular of half-depth length. For a vertical column ohm is 90 degrees and
                // x is 0, so the corners move by plus or minus y in screen x; depth 0.4 at zoom 50
                // gives 10 pixels.
                StructuralModelAnalysisBridge.SetFrameShapePointX2DE(i, 1, (float)(x1 - y));
                StructuralModelAnalysisBridge.SetFrameShapePointY2DE(i, 1, (float)(y1 - x));

                StructuralModelAnalysisBridge.SetFrameShapePointX2DE(i, 2, (float)(x1 + y));
                StructuralModelAnalysisBridge.SetFrameShapePointY2DE(i, 2, (float)(y1 + x));
                StructuralModelAnalysisBridge.SetFrameShapePointX2DE(i, 3, (float)(x2 + y));
                StructuralModelAnalysisBridge.SetFrameShapePointY2DE(i, 3, (float)(y2 + x));
                StructuralModelAnalysisBridge.SetFrameShapePointX2DE(i, 4, (float)(x2 - y));
                StructuralModelAnalysisBridge.SetFrameShapePointY2DE(i, 4, (float)(y2 - x));
            }



            #region X,Y

            // Converts each screen corner back to real coordinates along the elevation line,
            // reading back the corners just stored through the bridge.
            for (int j = 1; j <= 4; j++)
            {
                // From here on, x2s and y2s come from the real end point of the elevation's grid
                // line (0 when the grid line is not found), not from the elevation point arrays
                // used for fi.
                GridStoreAccess.TryGetGridLine(Myglobals.elevGridLine[Myglobals.Selectedelev], out var elevationGridLine);
                x2s = elevationGridLine != null ? elevationGridLine.X2Real : 0;
                y2s = elevationGridLine != null ? elevationGridLine.Y2Real : 0;
                // The result of Angulo is treated as degrees and converted to radians.
                double angleS = AmsDraw.Angulo(x1s, y1s, x2s, y2s);
                angleS = angleS * Math.PI / 180;

                // rr is the sign of cos(angleS), so rr times cos(angleS) equals its absolute value
                // and moving right on screen increases real X. At 180 degrees, for example, rr is
                // -1 and X still grows with m.
                double rr = Math.Cos(angleS) / Math.Abs(Math.Cos(angleS));
                double x = StructuralModelAnalysisBridge.GetFrameShapePointX2DE(i, j);
                double y = StructuralModelAnalysisBridge.GetFrameShapePointY2DE(i, j);
                // m is the horizontal pixel distance from the view origin, and n is the upward
                // pixel distance because screen y grows downward.
                double m = (x - Myglobals.startXelev);
                double n = Myglobals.startYelev - y;

                // With m 100, Zoomelev 50 and angleS 0, the corner lies 2 units from the
                // elevation's start point along X with no change in Y. Z rises from the start
                // elevation by n divided by the zoom.
                StructuralModelAnalysisBridge.SetFrameShapePointXRE(i, j, x1s + rr * m * Math.Cos(angleS) / Myglobals.Zoomelev);
                StructuralModelAnalysisBridge.SetFrameShapePointYRE(i, j, y1s + rr * m * Math.Sin(angleS) / Myglobals.Zoomelev);
                StructuralModelAnalysisBridge.SetFrameShapePointZRE(i, j, z1s + n / Myglobals.Zoomelev);

            }
            #endregion X,Y
            // Runs after all four 2D and real corners are written, so the render cache picks up
            // the finished outline.
            StructuralModelAnalysisBridge.SyncFrameRenderCacheFromLegacy(i);
        }

        /// <summary>
        /// Repeats the outline geometry for the elevation index passed in, using a unit scale in
        /// place of Zoomelev. Corners and their real coordinates are computed into local 1-based
        /// arrays.
        /// </summary>
        public void CalculateFrameShapeRealHECAD(int i, int Selectedelev)
        {
            // Invalid frames are rejected through TryGetFrame instead of the count check used in
            // CalculateFrameShapeRealHE.
            if (!StructuralModelAnalysisBridge.TryGetFrame(i, out var frame)) return;
            double angle = StructuralModelAnalysisBridge.GetFrameRotateAngle(i);

            double D = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out var section) && section != null ? section.D : 0;
            if (D == 0) D = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out var legacySection) && legacySection != null ? legacySection.HT : 0; //  i = 62 Profile I H,B,tw "IPE100"
            double BF = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out var sectionBf) && sectionBf != null ? sectionBf.BF : 0;
            double B = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out var sectionB) && sectionB != null ? sectionB.B : 0;
            if (BF == 0) BF = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out var sectionBFmain) && sectionBFmain != null ? sectionBFmain.B : 0;
            double BFB = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out var sectionBfb) && sectionBfb != null ? sectionBfb.BFB : 0; // i = 110 Profile I H,B,tw,tbf,ttf
            double TF = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out var sectionTf) && sectionTf != null ? sectionTf.TF : 0;
            double TFB = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out var sectionTfb) && sectionTfb != null ? sectionTfb.TFB : 0;
            double TW = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out var sectionTw) && sectionTw != null ? sectionTw.TW : 0;
            double X = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out var sectionX) && sectionX != null ? sectionX.X : 0;
            double Y = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out var sectionY) && sectionY != null ? sectionY.Y : 0;
            string Designation = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out var sectionDesignation) && sectionDesignation != null ? sectionDesignation.Designation : string.Empty;  
            if (BF == 0) BF = D; // i = 62 Profile I H,B,tw "IPE100"
            if (Designation == "2L") BF = 2 * B + BFB;
            if (Designation == "L" || Designation == "R") BF = B;
            if (Designation == "2C") BF = 2 * BF + BFB;
            double x1 = StructuralModelAnalysisBridge.GetDisplayElevX(StructuralModelAnalysisBridge.GetFrameFirstJoint(i));
            double y1 = StructuralModelAnalysisBridge.GetDisplayElevY(StructuralModelAnalysisBridge.GetFrameFirstJoint(i));
            double x2 = StructuralModelAnalysisBridge.GetDisplayElevX(StructuralModelAnalysisBridge.GetFrameSecondJoint(i));
            double y2 = StructuralModelAnalysisBridge.GetDisplayElevY(StructuralModelAnalysisBridge.GetFrameSecondJoint(i));
            double ohm = Math.Atan2(y1 - y2, x2 - x1);
            double thick = 0;

            double x1s = Myglobals.elevPointX[Selectedelev, 1];
            double y1s = Myglobals.elevPointY[Selectedelev, 1];
            double z1s = Myglobals.elevPointZ[Selectedelev, 1];
            double x2s = Myglobals.elevPointX[Selectedelev, 1 + AllLevels];
            double y2s = Myglobals.elevPointY[Selectedelev, 1 + AllLevels];
            double fi = Math.Atan2((y2s - y1s), (x2s - x1s));
            fi = fi * 180 / Math.PI;
            if (fi < 0) fi += 360;

            fi += angle; if (fi > 360) fi -= 360;
            // rotateScale 1.0 takes the place of Zoomelev, so the offsets, the depth and the
            // real-coordinate division all use unscaled values.
            double rotateScale = 1.0;
            int outPointCount = 0;
            // Arrays of five hold corners 1 to 4 at 1-based positions; slot 0 is never set.
            float[] pointX = new float[5];
            float[] pointY = new float[5];
            double[] xNew = new double[5];
            double[] yNew = new double[5];
            double[] zNew = new double[5];

            // Uses the same horizontal test, depth choice and corner order as
            // CalculateFrameShapeRealHE, but writes to the local arrays.
            if (Math.Abs(y1 - y2) < .01)
            {
                double DeltaY1 = 0;
                double DeltaY2 = 0;
                double DeltaZ1 = StructuralModelAnalysisBridge.GetFrameDeltaZ1(i);
                double DeltaZ2 = StructuralModelAnalysisBridge.GetFrameDeltaZ2(i);
                if ((angle > 45 & angle < 135) || (angle > 225 & angle < 315))
                {
                    thick = BF;
                }
                else
                {
                    thick = D;
                }

                if ((fi > 45 & fi < 135) || (fi > 225 & fi < 315))
                {
                    DeltaY1 = StructuralModelAnalysisBridge.GetFrameDeltaY1(i); DeltaY2 = StructuralModelAnalysisBridge.GetFrameDeltaY2(i);
                }
                else
                {
                    DeltaY1 = StructuralModelAnalysisBridge.GetFrameDeltaX1(i); DeltaY2 = StructuralModelAnalysisBridge.GetFrameDeltaX2(i);
                }

                //  DeltaZ  -  z,X plane
                x1 = x1 + DeltaY1 * rotateScale; x2 = x2 + DeltaY2 * rotateScale;
                y1 = y1 - DeltaZ1 * rotateScale; y2 = y2 - DeltaZ2 * rotateScale;
                ohm = Math.Atan2(y1 - y2, x2 - x1);


                double y = thick * Math.Sin(ohm);
                double x = thick * Math.Cos(ohm);
                y = Math.Abs(y * rotateScale);
                x = Math.Abs(x * rotateScale);
                outPointCount = 4;
                pointX[1] = (float)(x1);
                pointY[1] = (float)(y1);
                pointX[2] = (float)(x2);
                pointY[2] = (float)(y2);
                pointX[3] = (float)(x2);
                pointY[3] = (float)(y2 + x);
                pointX[4] = (float)(x1);
                pointY[4] = (float)(y1 + x);
            }
            else
            {
                double DeltaY1 = 0;
                double DeltaY2 = 0;
                double DeltaZ1 = StructuralModelAnalysisBridge.GetFrameDeltaZ1(i);
                double DeltaZ2 = StructuralModelAnalysisBridge.GetFrameDeltaZ2(i);
                // The sloped branch again centers half the depth on each side of the axis, as
                // above.
                if ((fi > 45 & fi < 135) || (fi > 225 & fi < 315))
                {
                    thick = BF;
                    DeltaY1 = StructuralModelAnalysisBridge.GetFrameDeltaY1(i); DeltaY2 = StructuralModelAnalysisBridge.GetFrameDeltaY2(i);
                }
                else
                {
                    thick = D;
                    DeltaY1 = StructuralModelAnalysisBridge.GetFrameDeltaX1(i); DeltaY2 = StructuralModelAnalysisBridge.GetFrameDeltaX2(i);
                }

                //  DeltaZ  -  z,X plane
                x1 = x1 + DeltaY1 * rotateScale; x2 = x2 + DeltaY2 * rotateScale;
                y1 = y1 - DeltaZ1 * rotateScale; y2 = y2 - DeltaZ2 * rotateScale;
                ohm = Math.Atan2(y1 - y2, x2 - x1);
                double y = thick * Math.Sin(ohm) / 2;
                double x = thick * Math.Cos(ohm) / 2;
                y *= rotateScale;
                x *= rotateScale;
                outPointCount = 4;
                pointX[1] = (float)(x1 - y);
                pointY[1] = (float)(y1 - x);

                pointX[2] = (float)(x1 + y);
                pointY[2] = (float)(y1 + x);
                pointX[3] = (float)(x2 + y);
                pointY[3] = (float)(y2 + x);
                pointX[4] = (float)(x2 - y);
                pointY[4] = (float)(y2 - x);
            }

            // Real coordinates use the same start point, grid line and sign rule as above, but
            // divide by rotateScale instead of Zoomelev.
            for (int j = 1; j <= 4; j++)
            {
                GridStoreAccess.TryGetGridLine(Myglobals.elevGridLine[Selectedelev], out var elevationGridLine);
                x2s = elevationGridLine != null ? elevationGridLine.X2Real : 0;
                y2s = elevationGridLine != null ? elevationGridLine.Y2Real : 0;
                double angleS = AmsDraw.Angulo(x1s, y1s, x2s, y2s);
                angleS = angleS * Math.PI / 180;

                double rr = Math.Cos(angleS) / Math.Abs(Math.Cos(angleS));
                double x = pointX[j];
                double y = pointY[j];
                double m = (x - Myglobals.startXelev);
                double n = Myglobals.startYelev - y;

                xNew[j] = x1s + rr * m * Math.Cos(angleS) / rotateScale;
                yNew[j] = y1s + rr * m * Math.Sin(angleS) / rotateScale;
                zNew[j] = z1s + n / rotateScale;
            }
        }
    }
}
