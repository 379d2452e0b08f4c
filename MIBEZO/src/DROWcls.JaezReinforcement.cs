/*
 * Draws the reinforcement of the elements in F.JaezElement onto two images: the elevation view and
 * the 3D view. The elevation method builds the plane of the selected elevation from its points. It
 * keeps only elements that have a beam in that plane with GetFrameVisible equal to 0. It then
 * draws names, stirrup zones and longitudinal bars as offsets from a screen origin at a joint of
 * the element's first beam. The 3D method rotates local bar and stirrup coordinates along the plan
 * direction of the first beam and projects them through AmsDraw. Both methods read shared state in
 * Myglobals and Jaez, and both return at once when DrawDiagram is 3.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    partial class DROWcls
    {
        /// <summary>
        /// Draws in Elevation View, Jaez top reinforcements and sub reinforcements base on
        /// Jaez.LReinforcement Show and Jaez.SubReinforcementShow
        /// </summary>
        public void DrawJwaezelev()
        {
            // When DrawDiagram equals 3 nothing is drawn in the elevation view; the 3D method
            // opens with the same test.
            if (Myglobals.DrawDiagram == 3)
                return;

            // Points 1 and 2 of the selected elevation anchor the plane. These arrays are read
            // from index 1 upward, so index 0 is not used here.
            double x1 = Myglobals.elevPointX[Myglobals.Selectedelev, 1];
            double y1 = Myglobals.elevPointY[Myglobals.Selectedelev, 1];
            double z1 = Myglobals.elevPointZ[Myglobals.Selectedelev, 1];
            double x2 = Myglobals.elevPointX[Myglobals.Selectedelev, 2];
            double y2 = Myglobals.elevPointY[Myglobals.Selectedelev, 2];
            double z2 = Myglobals.elevPointZ[Myglobals.Selectedelev, 2];
            double x3 = 0;
            double y3 = 0;
            double z3 = 0;

            // Searches from point 3 for a third point that differs from point 1 in plan, has all
            // three coordinates nonzero, and lies at least 1 unit from point 2 in plan. If no
            // point passes the full test, x3, y3 and z3 keep the last point that differed from
            // point 1, or stay 0 when none did.
            for (int i = 3; i <= Myglobals.elevPointNumbers[Myglobals.Selectedelev]; i++)
            {
                if (Myglobals.elevPointX[Myglobals.Selectedelev, i] != x1 || Myglobals.elevPointY[Myglobals.Selectedelev, i] != y1)
                {
                    x3 = Myglobals.elevPointX[Myglobals.Selectedelev, i];
                    y3 = Myglobals.elevPointY[Myglobals.Selectedelev, i];
                    z3 = Myglobals.elevPointZ[Myglobals.Selectedelev, i];
                    if (x3 != 0 & y3 != 0 & z3 != 0 & Math.Sqrt(Math.Pow(x3 - x2, 2) + Math.Pow(y3 - y2, 2)) >= 1)
                    {
                        break;
                    }
                }
            }

            // a, c, e form the vector from point 1 to point 2, and b, d, f the vector from point 1
            // to point 3; the next lines take their cross product as the plane normal.
            double a = x2 - x1;
            double b = x3 - x1;
            double c = y2 - y1;
            double d = y3 - y1;
            double e = z2 - z1;
            double f = z3 - z1;

            // The plane is xpo·x + ypo·y + zpo·z + dpo = 0. Example: points (0,5,0), (4,5,0) and
            // (6,5,3) give a=4, b=6, c=0, d=0, e=0, f=3. The normal is then (0,−12,0) and dpo is
            // 60, which is the plane y = 5.
            double xpo = c * f - e * d;
            double ypo = e * b - a * f;
            double zpo = a * d - b * c;
            double dpo = -xpo * x1 - ypo * y1 - zpo * z1;

            float xi, yi, xj, yj, xk, yk;

            xi = 0;
            yi = 0;
            xj = 0;
            yj = 0;
            xk = 0;
            yk = 0;

            // All elevation drawing goes through this Graphics object onto the image of the
            // elevation render target for F.
            Graphics g = Classes.ElevationView.ElevVisualStyle.FromElevImage(Classes.ViewHosting.ViewRenderTargets.ElevBaseOr(F).Image);

            Pen p1 = new Pen(Color.Blue, 1);

            // theFont, sized by TheFontSize, draws the element names. theFont1, at 10 pixels,
            // measures and draws the reinforcement labels.
            Font theFont = new Font("Tahoma", Myglobals.TheFontSize, FontStyle.Bold, GraphicsUnit.Pixel);
            Font theFont1 = new Font("Tahoma", 10, FontStyle.Bold, GraphicsUnit.Pixel);
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            SolidBrush theBrush = new SolidBrush(Color.Black);

            int aheam = 0;

            // Elements are visited from 1 to Jaez.Number. Name text is red for Type 2 elements and
            // black for all others.
            for (int i = 1; i <= Jaez.Number; i++)
            {
                theBrush = new SolidBrush(Color.Black);
                if (F.JaezElement[i].Type == 2)
                    theBrush = new SolidBrush(Color.Red);

                // checkerror drops to 0 once a beam of the element is found that lies in the
                // elevation plane and has GetFrameVisible equal to 0; the element is drawn only in
                // that case.
                int checkerror = 1;
                for (int j = 1; j <= F.JaezElement[i].SpanNumber; j++)
                {
                    for (int jj = 1; jj <= F.JaezElement[i].SpanBeamsNumber[j]; jj++)
                    {

                        int startOnPlane = 0;
                        int endOnPlane = 0;
                        int beamOnPlane = 0;

                        int Beam = F.JaezElement[i].SpanBeams[j, jj];

                        double x3d = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameFirstJoint(Beam));
                        double y3d = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameFirstJoint(Beam));
                        double z3d = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameFirstJoint(Beam));

                        // The test value is the distance to the plane multiplied by the length of
                        // the normal, so the tolerance scales with that length. With the normal
                        // (0,−12,0) above, a joint 0.1 off the plane gives 1.2.
                        double d1 = xpo * x3d;
                        double d2 = ypo * y3d;
                        double d3 = zpo * z3d;
                        double d4 = d1 + d2 + d3;
                        if (Math.Abs(d4 + dpo) <= Myglobals.ElevationTollerance)
                            startOnPlane = 1;

                        // The second joint goes through the same test; beamOnPlane needs both
                        // joints to pass.
                        x3d = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(Beam));
                        y3d = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(Beam));
                        z3d = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(Beam));
                        d1 = xpo * x3d;
                        d2 = ypo * y3d;
                        d3 = zpo * z3d;
                        d4 = d1 + d2 + d3;
                        if (Math.Abs(d4 + dpo) <= Myglobals.ElevationTollerance)
                            endOnPlane = 1;

                        if (startOnPlane == 1 && endOnPlane == 1)
                            beamOnPlane = 1;

                        // اگر یکی از کلیه اعضا قابل نمایش نباشند این دستور اجرا می شود
                        if (StructuralModelAnalysisBridge.GetFrameVisible(Beam) == 0 && beamOnPlane == 1)
                        {
                            // aheam is taken from the first beam of the first span, whichever beam
                            // matched. It fixes the screen origin for everything drawn for this
                            // element.
                            aheam = F.JaezElement[i].SpanBeams[1, 1];
                            checkerror = 0;
                            // This break leaves only the beam loop; the check after it leaves the
                            // span loop as well.
                            break;
                        }

                    }
                    if (checkerror == 0)
                        break;
                } // برای دهانه ها

                if (checkerror == 0)
                {
                    // نام المان جایزه
                    if (Jaez.UniqueNamesShow == 1)
                    {
                        // One label per span: the element Name, an underscore and the span index,
                        // so span 2 of an element named "A" reads "A_2".
                        for (int j = 1; j <= F.JaezElement[i].SpanNumber; j++)
                        {
                            int startBeam = F.JaezElement[i].SpanBeams[j, 1];
                            startBeam = StructuralModelAnalysisBridge.GetFrameFirstJoint(startBeam);
                            int EndBeam = F.JaezElement[i].SpanBeams[j, F.JaezElement[i].SpanBeamsNumber[j]];
                            EndBeam = StructuralModelAnalysisBridge.GetFrameSecondJoint(EndBeam);

                            xi = StructuralModelAnalysisBridge.GetDisplayElevX(startBeam);
                            yi = StructuralModelAnalysisBridge.GetDisplayElevY(startBeam);
                            xj = StructuralModelAnalysisBridge.GetDisplayElevX(EndBeam);
                            yj = StructuralModelAnalysisBridge.GetDisplayElevY(EndBeam);

                            // The label sits midway between the first joint of the span's first
                            // beam and the second joint of its last beam. It is centred by half
                            // its measured width and raised 15 pixels.
                            float xLoc = (xi + xj) / 2;
                            float yLoc = (yi + yj) / 2;

                            string strg1 = F.JaezElement[i].Name + "_" + j.ToString();
                            int len = System.Convert.ToInt32(g.MeasureString(strg1, theFont1).Width / 2);

                            g.DrawString(strg1, theFont, theBrush, xLoc - len, yLoc - 15);
                        }
                    }

                    if (Jaez.LReinforcementShow == 1 || Jaez.SReinforcementShow == 1 || Jaez.SubReinforcementShow == 1 || Jaez.SubReinforcementSShow == 1)
                    {

                        // تعیین عرض برش سطر و عمق تیر مشخص
                        double ymax = -1e6;
                        // tempd is indexed from 1 like the spans. ymax becomes the largest section
                        // D among the spans, and a span whose section is not found counts as 0.
                        // With SpanNumber 0, ymax stays −1e6.
                        double[] tempd = new double[F.JaezElement[i].SpanNumber + 1];

                        for (int j = 1; j <= F.JaezElement[i].SpanNumber; j++)
                        {
                            Classes.StructuralSection sec;
                            if (SectionStoreAccess.TryGetSection(F.JaezElement[i].SpanSection[j], out sec) && sec != null)
                                tempd[j] = sec.D;
                            else
                                tempd[j] = 0;
                            if (tempd[j] > ymax) ymax = tempd[j];
                        }

                        theBrush = new SolidBrush(Color.Blue);
                        SolidBrush redBrush = new SolidBrush(Color.Brown);
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        p1 = new Pen(Color.Blue, 1);

                        // ابتدای محاسبه محدوده و مختصات
                        double x = -F.JaezElement[i].SupportWeidth[1] / 2;

                        double deltax = 0;
                        double len = 0;
                        double storedSpacing = 0;
                        double stirrupSpacing = 0;
                        int barsInGroup = 0;
                        double diameter = 0;
                        int numbars = 0;

                        // Every later position is originX or originY plus a model offset times
                        // Zoomelev. anystart[1] equal to 2 moves the origin to the second joint of
                        // aheam.
                        float originX = StructuralModelAnalysisBridge.GetDisplayElevX(StructuralModelAnalysisBridge.GetFrameFirstJoint(aheam));
                        float originY = StructuralModelAnalysisBridge.GetDisplayElevY(StructuralModelAnalysisBridge.GetFrameFirstJoint(aheam));

                        if (F.JaezElement[i].anystart[1] == 2)
                        {
                            originX = StructuralModelAnalysisBridge.GetDisplayElevX(StructuralModelAnalysisBridge.GetFrameSecondJoint(aheam));
                            originY = StructuralModelAnalysisBridge.GetDisplayElevY(StructuralModelAnalysisBridge.GetFrameSecondJoint(aheam));
                        }

                        if (Jaez.SReinforcementShow == 1 | Jaez.SubReinforcementSShow == 1)
                        {
                            for (int j = 1; j <= F.JaezElement[i].SpanNumber; j++)
                            {
                                xi = 0;
                                yi = 0;
                                xj = 0;
                                yj = 0;


                                // x is the running distance from the origin joint in model units
                                // and starts half the first support width behind it. Each span
                                // adds its support width and the offset SpanShearX[j,1] before its
                                // zones. Example: SupportWeidth[1] = 0.4 starts x at −0.2, and
                                // with SpanShearX[1,1] = 0.1 the first zone begins at 0.3.
                                x = x + F.JaezElement[i].SupportWeidth[j] + F.JaezElement[i].SpanShearX[j, 1];


                                // Each span has three zones: jj 1 and 3 are the ends and jj 2 is
                                // the middle. A zone whose length is 0 or less draws nothing and
                                // does not move x.
                                for (int jj = 1; jj <= 3; jj++)
                                {
                                    len = F.JaezElement[i].SpanShearDis[j, jj];
                                    if (len > 0)
                                    {

                                        p1 = new Pen(Color.Brown, 1);
                                        deltax = x;
                                        if (jj == 1)
                                            numbars = F.JaezElement[i].ShearBarsSuRGR[j];
                                        if (jj == 2)
                                            numbars = F.JaezElement[i].ShearBarsSpGR[j];
                                        // Zone 3 reads the ShearBarsSuL data at index j + 1, the
                                        // support after the span, while zone 1 reads ShearBarsSuR
                                        // at j.
                                        if (jj == 3)
                                            numbars = F.JaezElement[i].ShearBarsSuLGR[j + 1];

                                        string stg = "";

                                        // Each group appends "count C diameter / spacing" to the
                                        // label, and groups are joined by " + ". Groups (2,10,15)
                                        // and (1,8,20) give "2C10/15 + 1C8/20".
                                        for (int count = 1; count <= numbars; count++)
                                        {

                                            if (jj == 1)
                                            {
                                                storedSpacing = F.JaezElement[i].ShearBarsSuRDis[j, count];
                                                diameter = F.JaezElement[i].ShearBarsSuRD[j, count];
                                                barsInGroup = F.JaezElement[i].ShearBarsSuRNo[j, count];
                                            }
                                            if (jj == 2)
                                            {
                                                storedSpacing = F.JaezElement[i].ShearBarsSpDis[j, count];
                                                diameter = F.JaezElement[i].ShearBarsSpD[j, count];
                                                barsInGroup = F.JaezElement[i].ShearBarsSpNo[j, count];
                                            }
                                            if (jj == 3)
                                            {
                                                storedSpacing = F.JaezElement[i].ShearBarsSuLDis[j + 1, count];
                                                diameter = F.JaezElement[i].ShearBarsSuLD[j + 1, count];
                                                barsInGroup = F.JaezElement[i].ShearBarsSuLNo[j + 1, count];
                                            }

                                            if (count != numbars)
                                            {
                                                stg = stg + barsInGroup.ToString() + "C" + diameter.ToString() + "/" + storedSpacing.ToString() + " + ";
                                            }
                                            else
                                            {
                                                stg = stg + barsInGroup.ToString() + "C" + diameter.ToString() + "/" + storedSpacing.ToString();
                                            }

                                            // The stirrup lines are drawn inside the group loop.
                                            // Each group with a positive spacing therefore draws
                                            // its own set of lines across the whole zone, starting
                                            // at deltax.
                                            if (Jaez.SReinforcementShow == 1)
                                            {

                                                // Spacing is stored 100 times larger than the zone
                                                // length unit. The count is rounded up and the
                                                // spacing spread evenly, so it never exceeds the
                                                // nominal value. len 1.0 and storedSpacing 15 give ceil(6.67) =
                                                // 7 gaps of about 0.143.
                                                stirrupSpacing = storedSpacing / 100;

                                                if (stirrupSpacing > 0)
                                                {
                                                    int stirrupCount = Convert.ToInt32(Math.Ceiling(len / stirrupSpacing));
                                                    stirrupSpacing = len / stirrupCount;
                                                    int startnum = 0;
                                                    // The end zones leave out the stirrup at one end:
                                                    // zone 1 stops at k = count − 1, zone 3 starts at k
                                                    // = 1, and zone 2 draws both ends. With count 7,
                                                    // zones 1 and 3 draw 7 lines and zone 2 draws 8.
                                                    if (jj == 1) 
                                                        stirrupCount = stirrupCount - 1;
                                                    if (jj == 3)
                                                        startnum = 1;
                                                    for (int k = startnum; k <= stirrupCount; k++)
                                                    {

                                                        // Each stirrup is a vertical screen line at a fixed
                                                        // x. It runs from depth SpanShearZ1 to depth
                                                        // SpanShearZ2 relative to the origin, scaled by
                                                        // Zoomelev.
                                                        xi = originX + (float)((deltax + k * stirrupSpacing) * Myglobals.Zoomelev);
                                                        yi = originY + (float)(((double)F.JaezElement[i].SpanShearZ1[j, jj] * Myglobals.Zoomelev));

                                                        xj = xi;
                                                        yj = originY + (float)(F.JaezElement[i].SpanShearZ2[j, jj] * Myglobals.Zoomelev);

                                                        g.DrawLine(p1, xi, yi, xj, yj);

                                                    }

                                                }
                                            }
                                        }
                                        // The zone dimension line uses width-2 pens: violet for
                                        // the two end zones and lime green for the middle zone.
                                        if (jj == 1)
                                            p1 = new Pen(Color.Violet, 2);
                                        if (jj == 2)
                                            p1 = new Pen(Color.LimeGreen, 2);
                                        if (jj == 3)
                                            p1 = new Pen(Color.Violet, 2);

                                        xi = originX + (float)((x) * Myglobals.Zoomelev);
                                        // The dimension line sits at ymax + 0.2 from the origin,
                                        // so it clears the deepest section of the element. Here x
                                        // advances by the zone length, which sets where the next
                                        // zone starts.
                                        yi = originY + (float)((ymax + 0.2) * Myglobals.Zoomelev);
                                        x = x + F.JaezElement[i].SpanShearDis[j, jj];
                                        xj = originX + (float)((x) * Myglobals.Zoomelev);
                                        yj = yi;

                                        if (Jaez.SubReinforcementSShow == 1)
                                        {

                                            g.DrawLine(p1, xi, yi, xj, yj);

                                            int len2 = Convert.ToInt32(g.MeasureString(stg, theFont1).Width / 2);
                                            // The group text is centred just above the line, and
                                            // the zone length, rounded to 3 decimals with "m"
                                            // added, is centred just below it.
                                            g.DrawString(stg, theFont1, redBrush, (xi + xj) / 2 - len2, yi - 14);

                                            stg = Math.Round(F.JaezElement[i].SpanShearDis[j, jj], 3).ToString() + "m";
                                            len2 = Convert.ToInt32(g.MeasureString(stg, theFont1).Width / 2);

                                            g.DrawString(stg, theFont1, redBrush, (xi + xj) / 2 - len2, yi + 1);

                                        }
                                    }
                                }
                                // The second offset SpanShearX[j,2] ends the span before the next
                                // span adds its support width.
                                x = x + F.JaezElement[i].SpanShearX[j, 2];
                            }
                        } //If(SReinforcementShow = 1)

                        if (Jaez.LReinforcementShow == 1 || Jaez.SubReinforcementShow == 1)
                        {
                            p1 = new Pen(Color.Purple, 1);

                            // ymin is the smallest YR among only the first two points of each bar.
                            double ymin = 1000000;
                            for (int j = 1; j <= F.JaezElement[i].ReinforcementBarNumber; j++)
                            {
                                if (ymin > F.JaezElement[i].ReinforcementPointYR[j, 1])
                                    ymin = F.JaezElement[i].ReinforcementPointYR[j, 1];
                                if (ymin > F.JaezElement[i].ReinforcementPointYR[j, 2])
                                    ymin = F.JaezElement[i].ReinforcementPointYR[j, 2];
                            }

                            // overHeight moves the bar whose YR equals ymin to ymax + 0.5 from the
                            // origin; kinds 2 and 3 use ymax − 0.1 instead. Example: ymax 0.6 and
                            // ymin 0.05 give 1.05, so a YR of 0.05 is plotted at 1.1.
                            double overHeight = ymax + 0.5 - ymin;

                            double overHeightR = ymax - 0.1 - ymin;

                            for (int ii = 1; ii <= F.JaezElement[i].ReinforcementBarNumber; ii++)
                            {
                                int PointNumbers = F.JaezElement[i].ReinforcementPointNumbers[ii];

                                // The arrays are sized PointNumbers + 1 to keep 1-based indexing.
                                // px and pz give the bar's shape from XR and ZR. py holds the
                                // shifted YR values, and only py[1] is read below.
                                float[] px = new float[PointNumbers + 1];
                                float[] py = new float[PointNumbers + 1];
                                float[] pz = new float[PointNumbers + 1];

                                double overHeight2 = overHeight;
                                if (F.JaezElement[i].ReinforcementKind[ii] == 2)
                                    overHeight2 = overHeightR;
                                if (F.JaezElement[i].ReinforcementKind[ii] == 3)
                                    overHeight2 = overHeightR;

                                for (int jj = 1; jj <= PointNumbers; jj++)
                                {
                                    px[jj] = originX + (float)((F.JaezElement[i].ReinforcementPointXR[ii, jj]) * Myglobals.Zoomelev);
                                    pz[jj] = originY + (float)((F.JaezElement[i].ReinforcementPointZR[ii, jj]) * Myglobals.Zoomelev);
                                    py[jj] = originY + (float)((F.JaezElement[i].ReinforcementPointYR[ii, jj] + overHeight2) * Myglobals.Zoomelev);

                                }

                                // تشخیص راستای عمود بر کلگی
                                string stg = "";

                                stg = "";
                                stg = F.JaezElement[i].ReinforcementNumber[ii].ToString() + "D" + F.JaezElement[i].ReinforcementDiameter[ii].ToString();
                                // vpup sets the vertical direction of the end ticks: 1 for kind 1,
                                // −1 for kind 2, and 0 for kind 3, which makes the ticks
                                // horizontal.
                                int vpup = 1;

                                if (F.JaezElement[i].ReinforcementKind[ii] == 1)
                                {
                                    p1 = new Pen(Color.Purple, 1);
                                    theBrush = new SolidBrush(Color.Purple);
                                }

                                if (F.JaezElement[i].ReinforcementKind[ii] == 2)
                                {
                                    p1 = new Pen(Color.Green, 1);
                                    theBrush = new SolidBrush(Color.Green);
                                    vpup = -1;
                                }

                                if (F.JaezElement[i].ReinforcementKind[ii] == 3)
                                {
                                    p1 = new Pen(Color.Teal, 1);
                                    theBrush = new SolidBrush(Color.Teal);
                                    vpup = 0;
                                }

                                // barsR carries this bar's kind and points so BeamBentBarGeometry
                                // can classify the bar and measure its length.
                                ReinforcementBars barsR = new ReinforcementBars();
                                barsR.Kind = F.JaezElement[i].ReinforcementKind[ii];
                                barsR.PointNumbers = PointNumbers;
                                for (int jj = 1; jj <= PointNumbers; jj++)
                                {
                                    barsR.PointXR[jj] = F.JaezElement[i].ReinforcementPointXR[ii, jj];
                                    barsR.PointYR[jj] = F.JaezElement[i].ReinforcementPointYR[ii, jj];
                                    barsR.PointZR[jj] = F.JaezElement[i].ReinforcementPointZR[ii, jj];
                                }

                                bool bentBarR = BeamBentBarGeometry.IsBentDetailingBar(barsR);

                                // Reference height of the sub-reinforcement view: the lowest node
                                // for bent detailing bars, otherwise the first mostly horizontal segment.
                                float textBaseZ = pz[1];
                                // For a bent detailing bar the reference is the smallest pz among
                                // all nodes.
                                if (bentBarR)
                                {
                                    float lowestZ = pz[1];
                                    for (int cnt = 2; cnt <= PointNumbers; cnt++)
                                        if (pz[cnt] < lowestZ) lowestZ = pz[cnt];
                                    textBaseZ = lowestZ;
                                }
                                else
                                {
                                    // A segment counts as mostly horizontal when its screen x
                                    // extent exceeds its z extent by more than half a pixel. If no
                                    // segment qualifies, textBaseZ stays at pz[1].
                                    for (int cnt = 1; cnt < PointNumbers; cnt++)
                                    {
                                        float spanX = Math.Abs(px[cnt + 1] - px[cnt]);
                                        float spanZ = Math.Abs(pz[cnt + 1] - pz[cnt]);
                                        if (spanX > spanZ + 0.5f)
                                        {
                                            textBaseZ = pz[cnt];
                                            break;
                                        }
                                    }
                                }
                                float textBaseY = py[1];

                                // Identify the longest chord of the bar,
                                // regardless of how many intermediate nodes the bar has.
                                int chord1Idx = 1;
                                int chord2Idx = PointNumbers;
                                // Chords are measured in model coordinates in 3D, not on screen.
                                // On a tie the earlier segment is kept because the test is strict.
                                // With a single point both indices stay at 1.
                                if (PointNumbers >= 2)
                                {
                                    double maxChord = -1.0;
                                    for (int cnt = 1; cnt < PointNumbers; cnt++)
                                    {
                                        double dx = barsR.PointXR[cnt + 1] - barsR.PointXR[cnt];
                                        double dy = barsR.PointYR[cnt + 1] - barsR.PointYR[cnt];
                                        double dz = barsR.PointZR[cnt + 1] - barsR.PointZR[cnt];
                                        double chord = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                                        if (chord > maxChord)
                                        {
                                            maxChord = chord;
                                            chord1Idx = cnt;
                                            chord2Idx = cnt + 1;
                                        }
                                    }
                                }

                                // Text anchor (elevation screen coords): midpoint of the longest chord
                                float textX1 = px[chord1Idx];
                                float textX2 = px[chord2Idx];
                                // The anchor gets the same vertical shift as the sub-reinforcement
                                // lines, so the label sits on the chord as it is drawn there.
                                float textY1 = textBaseY + (pz[chord1Idx] - textBaseZ);
                                float textY2 = textBaseY + (pz[chord2Idx] - textBaseZ);

                                // Total bar length to print
                                double lenText = Math.Round(BeamBentBarGeometry.PolylineLength3D(barsR), 3);
                                // Example: bar 3 with ReinforcementNumber 2, diameter 16 and
                                // length 4.25 reads "(3) 2D16 , L= 4.25 m".
                                string lengthLabel = "(" + ii.ToString() + ") " + stg
                                                   + " , L= " + lenText.ToString() + " m";

                                // Segment k joins nodes k and k + 1. A bar with fewer than 2
                                // points draws no segment and gets no label.
                                for (int k = 1; k < F.JaezElement[i].ReinforcementPointNumbers[ii]; k++)
                                {
                                    float offset = (float)(0.05 * Myglobals.Zoomelev);

                                    xi = px[k];
                                    xj = px[k + 1];

                                    if (Jaez.LReinforcementShow == 1)
                                    {
                                        yi = pz[k];
                                        yj = pz[k + 1];
                                        g.DrawLine(p1, xi, yi, xj, yj);

                                        // Two-point bars get short end ticks of 0.05 model units:
                                        // the first points back past the start and the second
                                        // forward past the end.
                                        if (PointNumbers <= 2)
                                        {

                                            g.DrawLine(p1, xi, yi, xi - offset, yi + vpup * offset);
                                            g.DrawLine(p1, xj, yj, xj + offset, yj + vpup * offset);

                                        }
                                    }

                                    if (Jaez.SubReinforcementShow == 1)
                                    {
                                        // The sub-reinforcement copy keeps the bar's shape but
                                        // moves it so that height textBaseZ lands on py[1].
                                        // Example: pz 100, 100, 130 with textBaseZ 100 and py[1]
                                        // 250 plot at 250, 250 and 280.
                                        yi = textBaseY + (pz[k] - textBaseZ);
                                        yj = textBaseY + (pz[k + 1] - textBaseZ);
                                        g.DrawLine(p1, xi, yi, xj, yj);

                                        if (PointNumbers <= 2)
                                        {
                                            g.DrawLine(p1, xi, yi, xi - offset, yi + vpup * offset);
                                            g.DrawLine(p1, xj, yj, xj + offset, yj + vpup * offset);
                                        }

                                        // Print the total bar length once per bar, on the longest chord.
                                        if (k == 1)
                                        {
                                            // The label is drawn on the pass where k is 1, but its
                                            // position comes from the longest chord: centred on
                                            // its midpoint and 12 pixels above it.
                                            int len2 = Convert.ToInt32(g.MeasureString(lengthLabel, theFont1).Width / 2);
                                            g.DrawString(lengthLabel, theFont1, theBrush, (textX1 + textX2) / 2 - len2, (textY1 + textY2) / 2 - 12);
                                        }
                                    }

                                }

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws in 3D view, Jaez top reinforcements and sub reinforcements base on
        /// Jaez.LReinforcement Show and Jaez.SubReinforcementShow
        /// </summary>
        public void DrawReinforcement3d()
        {
            if ( Myglobals.DrawDiagram == 3)
                return;


            // Drawing happens only when a 3D flag is set. Beamtransparency and Shelltransparency
            // are set to 10 and 20 before any line is drawn.
            if (Jaez.LReinforcementShow3D == 1 || Jaez.SReinforcementShow3D == 1)
            {
                Beamtransparency = 10;
                Shelltransparency = 20;
                Graphics g = Graphics.FromImage(Classes.ViewHosting.ViewRenderTargets.View3DBaseOr(F).Image);
                for (int i = 1; i <= Jaez.Number; i++)
                {
                    // Only the first beam of the first span is tested for visibility and used to
                    // place the element in 3D.
                    int Beam = F.JaezElement[i].SpanBeams[1, 1];
                    if (StructuralModelAnalysisBridge.GetFrameVisible(Beam) == 0)
                    {
                        int Beam2 = F.JaezElement[i].SpanBeams[1, 1];
                        int st = StructuralModelAnalysisBridge.GetFrameFirstJoint(Beam2);
                        int en = StructuralModelAnalysisBridge.GetFrameSecondJoint(Beam2);
                        // anystart[1] equal to 2 swaps the ends, so the local axis starts at the
                        // beam's second joint.
                        if (F.JaezElement[i].anystart[1] == 2)
                        {
                            st = StructuralModelAnalysisBridge.GetFrameSecondJoint(Beam2);
                            en = StructuralModelAnalysisBridge.GetFrameFirstJoint(Beam2);
                        }

                        // st2 to st4 give the start point and st5 to st7 the end point; each is a
                        // joint coordinate plus that frame end's offset.
                        double st2 = StructuralModelAnalysisBridge.GetX(st) + StructuralModelAnalysisBridge.GetFrameDeltaX1(Beam2);
                        double st3 = StructuralModelAnalysisBridge.GetY(st) + StructuralModelAnalysisBridge.GetFrameDeltaY1(Beam2);
                        double st4 = StructuralModelAnalysisBridge.GetZ(st) + StructuralModelAnalysisBridge.GetFrameDeltaZ1(Beam2);
                        double st5 = StructuralModelAnalysisBridge.GetX(en) + StructuralModelAnalysisBridge.GetFrameDeltaX2(Beam2);
                        double st6 = StructuralModelAnalysisBridge.GetY(en) + StructuralModelAnalysisBridge.GetFrameDeltaY2(Beam2);
                        double st7 = StructuralModelAnalysisBridge.GetZ(en) + StructuralModelAnalysisBridge.GetFrameDeltaZ2(Beam2);

                        // زاویه محور محلی جایزه نسبت به محور سراسری ایکس
                        double yyy = Math.Atan2(st6 - st3, st5 - st2);

                        if (Jaez.LReinforcementShow3D == 1)
                        {
                            for (int ii = 1; ii <= F.JaezElement[i].ReinforcementBarNumberD; ii++)
                            {
                                // The pen width is the bar diameter times Zoom3d divided by 1000,
                                // never below 1; a diameter of 20 at Zoom3d 50 gives 1.
                                float diameter = (float)(F.JaezElement[i].ReinforcementDiameterD[ii] * Myglobals.Zoom3d / 1000);
                                if (diameter < 1) diameter = 1;
                                Pen p1 = new Pen(Color.Green, Math.Max(1, diameter));
                                int NourPoint = F.JaezElement[i].ReinforcementPointNumbersD[ii];
                                if (NourPoint < 2) NourPoint = 2;   // guarantee at least one segment for single-point rows
                                for (int j = 1; j < NourPoint; j++)
                                {
                                    double IYbar = F.JaezElement[i].ReinforcementPointXRD[ii, j];
                                    double JXbar = F.JaezElement[i].ReinforcementPointYRD[ii, j];
                                    double J1Xbar = F.JaezElement[i].ReinforcementPointZRD[ii, j];
                                    double IYbar2 = F.JaezElement[i].ReinforcementPointXRD[ii, j + 1];
                                    double JXbar2 = F.JaezElement[i].ReinforcementPointYRD[ii, j + 1];
                                    double J1Xbar2 = F.JaezElement[i].ReinforcementPointZRD[ii, j + 1];

                                    // A local point (X along the axis, Y across it, Z downward) is
                                    // rotated by the plan angle yyy about the start point, and Z
                                    // is subtracted from the start height. Example: with yyy at
                                    // 90°, X = 2 and Y = 0.3 give xx = st2 + 0.3 and yy = st3 + 2.
                                    double xx1 = st2 + IYbar * Math.Cos(yyy) + JXbar * Math.Sin(yyy);
                                    double yy1 = st3 + IYbar * Math.Sin(yyy) - JXbar * Math.Cos(yyy);
                                    double zz1 = st4 - J1Xbar;

                                    double xx2 = st2 + IYbar2 * Math.Cos(yyy) + JXbar2 * Math.Sin(yyy);
                                    double yy2 = st3 + IYbar2 * Math.Sin(yyy) - JXbar2 * Math.Cos(yyy);
                                    double zz2 = st4 - J1Xbar2;

                                    // Get3DCoordinate leaves its result in AmsDraw.Xint and Yint.
                                    // Each pair must be read before the next call overwrites it.
                                    AmsDraw.Get3DCoordinate(xx1, yy1, zz1);
                                    int xep = AmsDraw.Xint;
                                    int yep = AmsDraw.Yint;
                                    AmsDraw.Get3DCoordinate(xx2, yy2, zz2);
                                    int xep2 = AmsDraw.Xint;
                                    int yep2 = AmsDraw.Yint;
                                    g.DrawLine(p1, xep, yep, xep2, yep2);
                                }
                            }
                        }

                        if (Jaez.SReinforcementShow3D == 1)
                        {
                            // Stirrups are drawn in green with a fixed pen width of 2.
                            for (int ii = 1; ii <= F.JaezElement[i].stirrupsNumber; ii++)
                            {
                                float diameter = (float)(F.JaezElement[i].stirrupDiameter[ii] * Myglobals.Zoom3d / 1000);
                                if (diameter < 1) diameter = 1;
                                Pen p1 = new Pen(Color.Green, 2);
                                // A stirrup with n nodes draws n segments, including the one that
                                // closes it back to node 1.
                                for (int j = 1; j <= F.JaezElement[i].stirrupPointNumbers[ii]; j++)
                                {
                                    double IYbar = F.JaezElement[i].stirrupPointXR[ii, j];
                                    double JXbar = F.JaezElement[i].stirrupPointYR[ii, j];
                                    double J1Xbar = F.JaezElement[i].stirrupPointZR[ii, j];

                                    // The last node closes the stirrup back to its first node.
                                    double IYbar2, JXbar2, J1Xbar2;
                                    if (j != F.JaezElement[i].stirrupPointNumbers[ii])
                                    {
                                        IYbar2 = F.JaezElement[i].stirrupPointXR[ii, j + 1];
                                        JXbar2 = F.JaezElement[i].stirrupPointYR[ii, j + 1];
                                        J1Xbar2 = F.JaezElement[i].stirrupPointZR[ii, j + 1];
                                    }
                                    else
                                    {
                                        IYbar2 = F.JaezElement[i].stirrupPointXR[ii, 1];
                                        JXbar2 = F.JaezElement[i].stirrupPointYR[ii, 1];
                                        J1Xbar2 = F.JaezElement[i].stirrupPointZR[ii, 1];
                                    }

                                    double xx1 = st2 + IYbar * Math.Cos(yyy) + JXbar * Math.Sin(yyy);
                                    double yy1 = st3 + IYbar * Math.Sin(yyy) - JXbar * Math.Cos(yyy);
                                    double zz1 = st4 - J1Xbar;

                                    double xx2 = st2 + IYbar2 * Math.Cos(yyy) + JXbar2 * Math.Sin(yyy);
                                    double yy2 = st3 + IYbar2 * Math.Sin(yyy) - JXbar2 * Math.Cos(yyy);
                                    double zz2 = st4 - J1Xbar2;

                                    AmsDraw.Get3DCoordinate(xx1, yy1, zz1);
                                    int xep = AmsDraw.Xint;
                                    int yep = AmsDraw.Yint;
                                    AmsDraw.Get3DCoordinate(xx2, yy2, zz2);
                                    int xep2 = AmsDraw.Xint;
                                    int yep2 = AmsDraw.Yint;
                                    g.DrawLine(p1, xep, yep, xep2, yep2);

                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
