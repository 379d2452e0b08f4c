/*
 * Builds the three local-axis arrows of one frame member and stores them on the frame through
 * StructuralModelAnalysisBridge. The frame's joints are first reordered so the lower end comes
 * first, compared by Z, then X, then Y. Both end coordinates are then read, the midpoint becomes
 * the shared start of every arrow, and each arrow is sized to 20% of the member length. Axis 1
 * runs along the member, one further axis comes from the section offsets and rotate angle, and the
 * last is the cross product of the other two. Each arrow is stored before later steps read it
 * back; releases are copied when AnyBeam is non-zero, and the frame is committed last.
 */
using System;
using MIBEZO.Core.Model;

namespace MIBEZO
{
   
    public partial class AmsDraw
    {
        /// <summary>
        /// i is the frame index passed to every bridge call. AnyBeam is used only at the end, to
        /// decide whether releases are copied and with which value.
        /// </summary>
        public static void CalculateFrameLocalAxis(int i, int AnyBeam)
        {
            var amsForm = MainForm.TryGetMainForm();
            // Two precisions are used. A_RD (3 decimals) decides joint order, so coordinates that
            // differ only past the third decimal count as equal. A_RD2 (12 decimals) is used for
            // all geometry results.
            int A_RD, A_RD2;
            A_RD = 3; A_RD2 = 12;
            // jq and jqq are overwritten after the reordering below, so from then on they hold the
            // stored order, not the input order.
            int jq = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
            int jqq = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
            // SwRe becomes 1 only when the first pass swaps the joints. The second pass always
            // swaps again, so SwRe == 0 means the final stored order is the reverse of the input
            // order.
            int SwRe = 0;
            // The first pass stores the higher end first, compared by Z, then by X when Z ties,
            // then by Y when X also ties. A full Y tie also takes the swap branch. Example: input
            // Z values 0 then 3 fail the test 3 < 0, so the joints swap, SwRe = 1, and the Z=3
            // joint becomes first.
            if (Math.Round(StructuralModelAnalysisBridge.GetZ(jqq), A_RD) != Math.Round(StructuralModelAnalysisBridge.GetZ(jq), A_RD))
            {
                if (Math.Round(StructuralModelAnalysisBridge.GetZ(jqq), A_RD) < Math.Round(StructuralModelAnalysisBridge.GetZ(jq), A_RD))
                {
                    StructuralModelAnalysisBridge.SetFrameFirstJoint(i, jq);
                    StructuralModelAnalysisBridge.SetFrameSecondJoint(i, jqq);
                }
                else
                {
                    SwRe = 1;
                    StructuralModelAnalysisBridge.SetFrameFirstJoint(i, jqq);
                    StructuralModelAnalysisBridge.SetFrameSecondJoint(i, jq);
                }
            }
            else
            {
                if (Math.Round(StructuralModelAnalysisBridge.GetX(jqq), A_RD) != Math.Round(StructuralModelAnalysisBridge.GetX(jq), A_RD))
                {
                    if (Math.Round(StructuralModelAnalysisBridge.GetX(jqq), A_RD) < Math.Round(StructuralModelAnalysisBridge.GetX(jq), A_RD))
                    {
                        StructuralModelAnalysisBridge.SetFrameFirstJoint(i, jq);
                        StructuralModelAnalysisBridge.SetFrameSecondJoint(i, jqq);
                    }
                    else
                    {
                        SwRe = 1;
                        StructuralModelAnalysisBridge.SetFrameFirstJoint(i, jqq);
                        StructuralModelAnalysisBridge.SetFrameSecondJoint(i, jq);
                    }
                }
                else
                {
                    if (Math.Round(StructuralModelAnalysisBridge.GetY(jqq), A_RD) < Math.Round(StructuralModelAnalysisBridge.GetY(jq), A_RD))
                    {
                        StructuralModelAnalysisBridge.SetFrameFirstJoint(i, jq);
                        StructuralModelAnalysisBridge.SetFrameSecondJoint(i, jqq);
                    }
                    else
                    {
                        SwRe = 1;
                        StructuralModelAnalysisBridge.SetFrameFirstJoint(i, jqq);
                        StructuralModelAnalysisBridge.SetFrameSecondJoint(i, jq);
                    }
                }
            }                
            // The second pass always swaps whatever the first pass stored, so the frame ends with
            // its lower end first. Continuing the example, the Z=0 joint becomes first again,
            // which restores the input order while SwRe stays 1.
            jq = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
            jqq = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
            StructuralModelAnalysisBridge.SetFrameFirstJoint(i, jqq);
            StructuralModelAnalysisBridge.SetFrameSecondJoint(i, jq);
            double Int_delta;
            int BeamLocalRelative = 0;
            // The six values below keep their names as they stand. The first three are X, Y and Z
            // of the first joint; the last three are X, Y and Z of the second joint.
            double Int_WFlangeB = Math.Round(StructuralModelAnalysisBridge.GetX(
                StructuralModelAnalysisBridge.GetFrameFirstJoint(i)), A_RD2);
            double Int_WWebD = Math.Round(StructuralModelAnalysisBridge.GetY(
                StructuralModelAnalysisBridge.GetFrameFirstJoint(i)), A_RD2);
            double Int_WLength = Math.Round(StructuralModelAnalysisBridge.GetZ(
                StructuralModelAnalysisBridge.GetFrameFirstJoint(i)), A_RD2);
            double Int_WLength2 = Math.Round(StructuralModelAnalysisBridge.GetX(
                StructuralModelAnalysisBridge.GetFrameSecondJoint(i)), A_RD2);
            double Int_WFlangeB2 = Math.Round(StructuralModelAnalysisBridge.GetY(
                StructuralModelAnalysisBridge.GetFrameSecondJoint(i)), A_RD2);
            double Int_WWebD2 = Math.Round(StructuralModelAnalysisBridge.GetZ(
                StructuralModelAnalysisBridge.GetFrameSecondJoint(i)), A_RD2);
            // Int_D is the straight-line distance between the joints; for joints (0,0,0) and
            // (3,4,0) it is 5.
            double Int_D = Math.Round(Math.Sqrt(
                Math.Pow(Int_WLength2 - Int_WFlangeB,2) +
                Math.Pow(Int_WFlangeB2 - Int_WWebD,2) +
                Math.Pow(Int_WWebD2 - Int_WLength, 2)),A_RD2);
            // Coincident joints give a zero distance, so the stored frame length is used instead.
            // This keeps the later divisions by Int_D from dividing by zero.
            if (Int_D <= 0)
                Int_D = Math.Round(StructuralModelAnalysisBridge.GetFrameLength(i), A_RD2);
            // Every arrow is drawn with length Int_delta, which is 20% of the member length; for
            // Int_D 5 each arrow is 1 long.
            Int_delta = 0.2 * Int_D;
            double W_X, W_Y, W_Angle;
            MIBEZO.Classes.StructuralSection area;
            // W_X and W_Y fall back to 0 when the section lookup fails or returns null. The lookup
            // runs once for each of the two values.
            W_X = Math.Round(SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out area) && area != null
                ? area.X
                : 0.0, A_RD2);
            MIBEZO.Classes.StructuralSection area2;
            W_Y = Math.Round(SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(i), out area2) && area2 != null
                ? area2.Y
                : 0.0, A_RD2);
            // The rotate angle is stored in degrees and converted to radians here; for example, 90
            // becomes about 1.5708.
            W_Angle = Math.Round(StructuralModelAnalysisBridge.GetFrameRotateAngle(i) * Math.PI / 180, A_RD2);
            double WLXs, WLYs, WLZs;
            double WLXe, WLYe, WLZe;
            double WLX1, WLY1, WLZ1;
            double WLX4, WLY4, WLZ4;
            double WX1, WY1, WZ1;
            // This is the midpoint of the member, the shared start point of all three arrows.
            WLXs = Math.Round((Int_WFlangeB + Int_WLength2) / 2, A_RD2);
            WLYs = Math.Round((Int_WWebD + Int_WFlangeB2) / 2, A_RD2);
            WLZs = Math.Round((Int_WWebD2 + Int_WLength) / 2, A_RD2);
            // When the two ends differ by less than 1E-4 on an axis, both are snapped to the
            // midpoint value on that axis. The later exact comparisons, such as Int_WFlangeB !=
            // Int_WLength2, then treat near-aligned members as aligned.
            if (Math.Abs(Int_WFlangeB - Int_WLength2) < 1E-4)
            {
                Int_WFlangeB = Math.Round(WLXs, A_RD2);
                Int_WLength2 = Math.Round(WLXs, A_RD2);
            }
            if (Math.Abs(Int_WWebD - Int_WFlangeB2) < 1E-4)
            {
                Int_WWebD = Math.Round(WLYs, A_RD2);
                Int_WFlangeB2 = Math.Round(WLYs, A_RD2);
            }
            if (Math.Abs(Int_WWebD2 - Int_WLength) < 1E-4)
            {
                Int_WWebD2 = Math.Round(WLZs, A_RD2);
                Int_WLength = Math.Round(WLZs, A_RD2);
            }
            WLX1 = 0;WLY1 = 0;WLZ1 = 0;
            // Axis 1 is placed along the member, at distance Int_delta from the midpoint. Each
            // branch picks its sign and may change W_Angle, which shapes the offset points used
            // for the next axis. For frame type 2, BeamLocalRelative becomes 1 or 2, which later
            // swaps which of axes 2 and 3 is built from the offsets.
            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(i) == 2)
            {
                // For a rising member (first Z below second Z), axis 1 points toward the second
                // joint and the angle gains a quarter turn. Otherwise axis 1 points toward the
                // first joint and the angle is mirrored as well.
                if (Int_WLength < Int_WWebD2)
                {
                    W_Angle = W_Angle + Math.PI / 2;
                    BeamLocalRelative = 1;
                    WLX1 = WLXs + Int_delta / Int_D * (Int_WLength2 - Int_WFlangeB);
                    WLY1 = WLYs + Int_delta / Int_D * (Int_WFlangeB2 - Int_WWebD);
                    WLZ1 = WLZs + Int_delta / Int_D * (Int_WWebD2 - Int_WLength);
                }
                else
                {
                    W_Angle = -W_Angle - Math.PI / 2;
                    BeamLocalRelative = 2;
                    WLX1 = WLXs - Int_delta / Int_D * (Int_WLength2 - Int_WFlangeB);
                    WLY1 = WLYs - Int_delta / Int_D * (Int_WFlangeB2 - Int_WWebD);
                    WLZ1 = WLZs - Int_delta / Int_D * (Int_WWebD2 - Int_WLength);
                }
            }
            else
            {
                // For type 1, the X difference decides the direction of axis 1. BeamLocalRelative
                // stays 0, so axis 2 is the one built from the offsets.
                if (StructuralModelAnalysisBridge.GetFrameType(i) == 1)
                {
                    BeamLocalRelative = 0;
                    // Exact inequality is reliable here because near-equal X values were snapped
                    // above.
                    if (Int_WFlangeB != Int_WLength2)
                    {
                        if (Int_WFlangeB < Int_WLength2)
                        {
                            W_Angle = W_Angle;
                            WLX1 = WLXs + Int_delta / Int_D * (Int_WLength2 - Int_WFlangeB);
                            WLY1 = WLYs + Int_delta / Int_D * (Int_WFlangeB2 - Int_WWebD);
                            WLZ1 = WLZs + Int_delta / Int_D * (Int_WWebD2 - Int_WLength);
                        }
                        else
                        {
                            W_Angle = -W_Angle;
                            WLX1 = WLXs - Int_delta / Int_D * (Int_WLength2 - Int_WFlangeB);
                            WLY1 = WLYs - Int_delta / Int_D * (Int_WFlangeB2 - Int_WWebD);
                            WLZ1 = WLZs - Int_delta / Int_D * (Int_WWebD2 - Int_WLength);
                        }
                    }
                    else
                    {
                        // With equal X, the X component of axis 1 is zero and the Z component runs
                        // toward the first joint. The Y component uses the absolute difference, so
                        // the Y part of axis 1 is never negative. The angle is mirrored when the
                        // first joint has the larger Y.
                        if (Int_WWebD > Int_WFlangeB2)
                            W_Angle = -W_Angle;
                        WLX1 = WLXs - Int_delta / Int_D * (Int_WLength2 - Int_WFlangeB);
                        WLY1 = WLYs + Int_delta / Int_D * Math.Abs(Int_WFlangeB2 - Int_WWebD);
                        WLZ1 = WLZs - Int_delta / Int_D * (Int_WWebD2 - Int_WLength);
                    }
                }
                else
                {
                    // Any other frame type uses the same Z-based direction rule as type 2, but
                    // without the quarter turn and with BeamLocalRelative 0.
                    BeamLocalRelative = 0;
                    if (Int_WLength < Int_WWebD2)
                    {
                        W_Angle = W_Angle;
                        WLX1 = WLXs + Int_delta / Int_D * (Int_WLength2 - Int_WFlangeB);
                        WLY1 = WLYs + Int_delta / Int_D * (Int_WFlangeB2 - Int_WWebD);
                        WLZ1 = WLZs + Int_delta / Int_D * (Int_WWebD2 - Int_WLength);
                    }
                    else
                    {
                        W_Angle = -W_Angle;
                        WLX1 = WLXs - Int_delta / Int_D * (Int_WLength2 - Int_WFlangeB);
                        WLY1 = WLYs - Int_delta / Int_D * (Int_WFlangeB2 - Int_WWebD);
                        WLZ1 = WLZs - Int_delta / Int_D * (Int_WWebD2 - Int_WLength);
                    }
                }
            }
            // Components within 0.00001 of the midpoint are snapped back to it, so rounding noise
            // does not leave a slightly tilted arrow.
            if (Math.Abs(WLX1 - WLXs) <= 0.00001) WLX1 = WLXs;
            if (Math.Abs(WLY1 - WLYs) <= 0.00001) WLY1 = WLYs;
            if (Math.Abs(WLZ1 - WLZs) <= 0.00001) WLZ1 = WLZs;
            // Arrow index 1 stores the start (midpoint) and the tip of axis 1. The cross-product
            // steps below read these stored values back, so this must run before them.
            StructuralModelAnalysisBridge.SetFrameAxisX1(i, 1, Math.Round(WLXs, A_RD2));
            StructuralModelAnalysisBridge.SetFrameAxisY1(i, 1, Math.Round(WLYs, A_RD2));
            StructuralModelAnalysisBridge.SetFrameAxisZ1(i, 1, Math.Round(WLZs, A_RD2));
            StructuralModelAnalysisBridge.SetFrameAxisX2(i, 1, Math.Round(WLX1, A_RD2));
            StructuralModelAnalysisBridge.SetFrameAxisY2(i, 1, Math.Round(WLY1, A_RD2));
            StructuralModelAnalysisBridge.SetFrameAxisZ2(i, 1, Math.Round(WLZ1, A_RD2));
            double f1, f2, f3, fc1, fc2, fc3;
            // f1..f3 form the vector from the second joint to the first. fc1 is its plan length,
            // fc2 its plan bearing and fc3 its elevation. For (3,4,0), fc1 = 5, fc2 ≈ 0.9273 and
            // fc3 = 0. A vertical member gives fc1 = 0, fc2 = Math.Atan2(0,0) = 0 and fc3 = ±π/2.
            f1 = Math.Round(Int_WFlangeB - Int_WLength2, A_RD2);
            f2 = Math.Round(Int_WWebD - Int_WFlangeB2, A_RD2);
            f3 = Math.Round(Int_WLength - Int_WWebD2, A_RD2);
            fc1 = Math.Round(Math.Sqrt(Math.Pow(f1, 2) + Math.Pow(f2, 2)), A_RD2);
            fc2 = Math.Round(Math.Atan2(f2, f1), A_RD2);
            fc3 = Math.Round(Math.Atan2(f3, fc1), A_RD2);
            double sectionRadius, rotA, rotB, chord, chordA1, chordA2, chordB1, chordB2;
            // sectionRadius is the length of the offset vector (W_X, W_Y). chord is 2·r·sin(θ/2),
            // the chord that vector's tip sweeps when rotated by W_Angle. rotA and rotB split that
            // chord into the parts used for the two kinds of corner point. With W_Angle 0, the
            // chord and all four parts are 0.
            sectionRadius = Math.Round(Math.Sqrt(Math.Pow(W_Y, 2) + Math.Pow(W_X, 2)), A_RD2);
            rotA = Math.Round((Math.PI - W_Angle) / 2 - Math.Atan2(W_Y, W_X), A_RD2);
            rotB = Math.Round(Math.PI / 2 - W_Angle - rotA, A_RD2);
            chord = Math.Round(2 * sectionRadius * Math.Sin(W_Angle / 2), A_RD2);
            chordA1 = Math.Round(chord * Math.Cos(rotA), A_RD2);
            chordA2 = Math.Round(chord * Math.Sin(rotA), A_RD2);
            chordB1 = Math.Round(chord * Math.Sin(rotB), A_RD2);
            chordB2 = Math.Round(chord * Math.Cos(rotB), A_RD2);            
            WX1 = Int_WFlangeB; WY1 = Int_WWebD; WZ1 = Int_WLength;
            WLX4 = 0; WLY4 = 0; WLZ4 = 0;
            WLXe = 0; WLYe = 0; WLZe = 0;
            // Four offset points are summed: two at the first joint (n = 1, 2) and two at the
            // second (n = 3, 4). Each point is offset along a sideways direction (-sin fc2, cos
            // fc2, 0) and along (-sin fc3·cos fc2, -sin fc3·sin fc2, cos fc3). The second
            // direction is perpendicular to the member within its vertical plane.
            for (int n = 1; n <= 4; n++)
            {
                if (n > 2)
                {
                    WX1 = Int_WLength2;
                    WY1 = Int_WFlangeB2;
                    WZ1 = Int_WWebD2;
                }
                // Odd points move W_X + chordB1 sideways and W_Y - chordB2 along the
                // perpendicular. Even points move W_X - chordA1 the opposite way sideways and W_Y
                // + chordA2 along the perpendicular. With W_Angle 0 the sideways parts cancel in
                // the sum, so the average lies W_Y from the midpoint along the perpendicular.
                if (n == 1 || n == 3)
                {
                    WLXe = WX1 - Math.Round((W_X + chordB1) * (Math.Sin(fc2)), A_RD2)
                        - Math.Round((W_Y - chordB2) * (Math.Sin(fc3)) * (Math.Cos(fc2)), A_RD2);
                    WLYe = WY1 + Math.Round((W_X + chordB1) * (Math.Cos(fc2)), A_RD2)
                        - Math.Round((W_Y - chordB2) * (Math.Sin(fc3)) * (Math.Sin(fc2)), A_RD2);
                    WLZe = WZ1 + Math.Round((W_Y - chordB2) * (Math.Cos(fc3)), A_RD2);
                }
                if (n == 2 || n == 4)
                {
                    WLXe = WX1 + Math.Round((W_X - chordA1) * (Math.Sin(fc2)), A_RD2)
                        - Math.Round((W_Y + chordA2) * (Math.Sin(fc3)) * (Math.Cos(fc2)), A_RD2);
                    WLYe = WY1 - Math.Round((W_X - chordA1) * (Math.Cos(fc2)), A_RD2)
                        - Math.Round((W_Y + chordA2) * (Math.Sin(fc3)) * (Math.Sin(fc2)), A_RD2);
                    WLZe = WZ1 + Math.Round((W_Y + chordA2) * (Math.Cos(fc3)), A_RD2);
                }
                // These are running sums of the four points; they are divided by 4 below to give
                // the average.
                WLX4 = Math.Round(WLX4 + WLXe, A_RD2);
                WLY4 = Math.Round(WLY4 + WLYe, A_RD2);
                WLZ4 = Math.Round(WLZ4 + WLZe, A_RD2);
            }
            // With BeamLocalRelative 0, axis 2 points from the midpoint toward the averaged offset
            // point, and axis 3 is the cross product axis 1 × axis 2.
            if (BeamLocalRelative == 0)
            {
                WLX4 = Math.Round(WLX4 / 4, A_RD2);
                WLY4 = Math.Round(WLY4 / 4, A_RD2);
                WLZ4 = Math.Round(WLZ4 / 4, A_RD2);
                Int_D = Math.Round(Math.Sqrt(Math.Pow(WLX4 - WLXs, 2) + Math.Pow(WLY4 - WLYs, 2) + Math.Pow(WLZ4 - WLZs, 2)), A_RD2);
                // If the averaged point coincides with the midpoint (for example W_X and W_Y both
                // 0 and no rotation), the unit perpendicular direction is used instead, with
                // distance 1. The arrow therefore still gets length Int_delta.
                if (Int_D <= 0)
                {
                    WLX4 = WLXs - Math.Sin(fc3) * Math.Cos(fc2);
                    WLY4 = WLYs - Math.Sin(fc3) * Math.Sin(fc2);
                    WLZ4 = WLZs + Math.Cos(fc3);
                    Int_D = 1;
                }
                // This scales the direction to length Int_delta. For an averaged point 2.5 away
                // and Int_delta 1, the tip sits 1/2.5 of the way toward it.
                WLX1 = WLXs + Int_delta / Int_D * (WLX4 - WLXs);
                WLY1 = WLYs + Int_delta / Int_D * (WLY4 - WLYs);
                WLZ1 = WLZs + Int_delta / Int_D * (WLZ4 - WLZs);
                if (Math.Abs(WLX1 - WLXs) <= 0.00001) WLX1 = WLXs;
                if (Math.Abs(WLY1 - WLYs) <= 0.00001) WLY1 = WLYs;
                if (Math.Abs(WLZ1 - WLZs) <= 0.00001) WLZ1 = WLZs;
                // Axis 2 is stored here because the reads below take its tip from arrow index 2.
                StructuralModelAnalysisBridge.SetFrameAxisX1(i, 2, Math.Round(WLXs, A_RD2));
                StructuralModelAnalysisBridge.SetFrameAxisY1(i, 2, Math.Round(WLYs, A_RD2));
                StructuralModelAnalysisBridge.SetFrameAxisZ1(i, 2, Math.Round(WLZs, A_RD2));
                StructuralModelAnalysisBridge.SetFrameAxisX2(i, 2, Math.Round(WLX1, A_RD2));
                StructuralModelAnalysisBridge.SetFrameAxisY2(i, 2, Math.Round(WLY1, A_RD2));
                StructuralModelAnalysisBridge.SetFrameAxisZ2(i, 2, Math.Round(WLZ1, A_RD2));
                double p = Int_delta;//Lng
                double x1 = StructuralModelAnalysisBridge.GetFrameAxisX1(i, 1);
                double y1 = StructuralModelAnalysisBridge.GetFrameAxisY1(i, 1);
                double z1 = StructuralModelAnalysisBridge.GetFrameAxisZ1(i, 1);
                double x2 = StructuralModelAnalysisBridge.GetFrameAxisX2(i, 1);
                double y2 = StructuralModelAnalysisBridge.GetFrameAxisY2(i, 1);
                double z2 = StructuralModelAnalysisBridge.GetFrameAxisZ2(i, 1);
                double x3 = StructuralModelAnalysisBridge.GetFrameAxisX2(i, 2);
                double y3 = StructuralModelAnalysisBridge.GetFrameAxisY2(i, 2);
                double z3 = StructuralModelAnalysisBridge.GetFrameAxisZ2(i, 2);
                // (a0,a1,a2) is axis 1 and (b0,b1,b2) is axis 2, both measured from the shared
                // start point. Their cross product (a, b, c) is perpendicular to both.
                double a0 = x2 - x1;
                double b0 = x3 - x1;
                double a1 = y2 - y1;
                double b1 = y3 - y1;
                double a2 = z2 - z1;
                double b2 = z3 - z1;
                double a = Math.Round(a1 * b2 - a2 * b1, A_RD2);//vector : x
                double b = Math.Round(a2 * b0 - a0 * b2, A_RD2);//vector : y
                double c = Math.Round(a0 * b1 - a1 * b0, A_RD2);//vector : z
                double d = Math.Round(-a * x1 - b * y1 - c * z1, A_RD2);
                // e rescales the cross product to length p. For perpendicular arrows of length 2,
                // the cross product has length 4, so e = 0.5 and the third arrow is also 2 long.
                double e = Math.Round(p / Math.Sqrt((a * a) + (b * b) + (c * c)), A_RD2);
                WLX1 = Math.Round(WLXs + a * e, A_RD2);
                WLY1 = Math.Round(WLYs + b * e, A_RD2);
                WLZ1 = Math.Round(WLZs + c * e, A_RD2);
                if (Math.Abs(WLX1 - WLXs) <= 0.00001) WLX1 = WLXs;
                if (Math.Abs(WLY1 - WLYs) <= 0.00001) WLY1 = WLYs;
                if (Math.Abs(WLZ1 - WLZs) <= 0.00001) WLZ1 = WLZs;
                // Arrow index 3 stores the third axis, which completes a right-handed set with
                // axes 1 and 2.
                StructuralModelAnalysisBridge.SetFrameAxisX1(i, 3, Math.Round(WLXs, A_RD2));
                StructuralModelAnalysisBridge.SetFrameAxisY1(i, 3, Math.Round(WLYs, A_RD2));
                StructuralModelAnalysisBridge.SetFrameAxisZ1(i, 3, Math.Round(WLZs, A_RD2));
                StructuralModelAnalysisBridge.SetFrameAxisX2(i, 3, Math.Round(WLX1, A_RD2));
                StructuralModelAnalysisBridge.SetFrameAxisY2(i, 3, Math.Round(WLY1, A_RD2));
                StructuralModelAnalysisBridge.SetFrameAxisZ2(i, 3, Math.Round(WLZ1, A_RD2));
            }
            else
            {
                // With BeamLocalRelative 1 or 2 (type 2 only), the offset direction becomes axis 3
                // instead. It uses the same averaging, zero-distance fallback and scaling as the
                // other branch.
                WLX4 = Math.Round(WLX4 / 4, A_RD2);
                WLY4 = Math.Round(WLY4 / 4, A_RD2);
                WLZ4 = Math.Round(WLZ4 / 4, A_RD2);
                Int_D = Math.Round(
                     Math.Sqrt(Math.Pow(WLX4 - WLXs, 2) +
                    Math.Pow(WLY4 - WLYs, 2) + Math.Pow(WLZ4 - WLZs, 2)), A_RD2);
                if (Int_D <= 0)
                {
                    WLX4 = WLXs - Math.Sin(fc3) * Math.Cos(fc2);
                    WLY4 = WLYs - Math.Sin(fc3) * Math.Sin(fc2);
                    WLZ4 = WLZs + Math.Cos(fc3);
                    Int_D = 1;
                }
                WLX1 = WLXs + Int_delta / Int_D * (WLX4 - WLXs);
                WLY1 = WLYs + Int_delta / Int_D * (WLY4 - WLYs);
                WLZ1 = WLZs + Int_delta / Int_D * (WLZ4 - WLZs);
                if (Math.Abs(WLX1 - WLXs) <= 0.00001) WLX1 = WLXs;
                if (Math.Abs(WLY1 - WLYs) <= 0.00001) WLY1 = WLYs;
                if (Math.Abs(WLZ1 - WLZs) <= 0.00001) WLZ1 = WLZs;
                // Axis 3 is stored first because the cross product below reads its tip from arrow
                // index 3.
                StructuralModelAnalysisBridge.SetFrameAxisX1(i, 3, Math.Round(WLXs, A_RD2));
                StructuralModelAnalysisBridge.SetFrameAxisY1(i, 3, Math.Round(WLYs, A_RD2));
                StructuralModelAnalysisBridge.SetFrameAxisZ1(i, 3, Math.Round(WLZs, A_RD2));
                StructuralModelAnalysisBridge.SetFrameAxisX2(i, 3, Math.Round(WLX1, A_RD2));
                StructuralModelAnalysisBridge.SetFrameAxisY2(i, 3, Math.Round(WLY1, A_RD2));
                StructuralModelAnalysisBridge.SetFrameAxisZ2(i, 3, Math.Round(WLZ1, A_RD2));
                double p = Int_delta;//Lng
                // These vectors start at the tip of axis 1: (a0,a1,a2) points back to the midpoint
                // and (b0,b1,b2) to the tip of axis 3. Their cross product equals axis 3 × axis 1,
                // so the axis 2 written below completes the same right-handed set as in the other
                // branch.
                double x1 = StructuralModelAnalysisBridge.GetFrameAxisX2(i, 1);
                double y1 = StructuralModelAnalysisBridge.GetFrameAxisY2(i, 1);
                double z1 = StructuralModelAnalysisBridge.GetFrameAxisZ2(i, 1);
                double x2 = StructuralModelAnalysisBridge.GetFrameAxisX1(i, 1);
                double y2 = StructuralModelAnalysisBridge.GetFrameAxisY1(i, 1);
                double z2 = StructuralModelAnalysisBridge.GetFrameAxisZ1(i, 1);
                double x3 = StructuralModelAnalysisBridge.GetFrameAxisX2(i, 3);
                double y3 = StructuralModelAnalysisBridge.GetFrameAxisY2(i, 3);
                double z3 = StructuralModelAnalysisBridge.GetFrameAxisZ2(i, 3);
                double a0 = x2 - x1;
                double b0 = x3 - x1;
                double a1 = y2 - y1;
                double b1 = y3 - y1;
                double a2 = z2 - z1;
                double b2 = z3 - z1;
                double a = Math.Round(a1 * b2 - a2 * b1, A_RD2);//vector : x
                double b = Math.Round(a2 * b0 - a0 * b2, A_RD2);//vector : y
                double c = Math.Round(a0 * b1 - a1 * b0, A_RD2);//vector : z
                double d = Math.Round(-a * x1 - b * y1 - c * z1, A_RD2);
                // The same length scaling as before places the axis 2 tip at distance Int_delta
                // from the midpoint, along the cross product.
                double e = Math.Round(p / Math.Sqrt((a * a) + (b * b) + (c * c)), A_RD2);
                WLX1 = Math.Round(WLXs + a * e, A_RD2);
                WLY1 = Math.Round(WLYs + b * e, A_RD2);
                WLZ1 = Math.Round(WLZs + c * e, A_RD2);
                if (Math.Abs(WLX1 - WLXs) <= 0.00001) WLX1 = WLXs;
                if (Math.Abs(WLY1 - WLYs) <= 0.00001) WLY1 = WLYs;
                if (Math.Abs(WLZ1 - WLZs) <= 0.00001) WLZ1 = WLZs;
                // Arrow index 2 receives the axis derived here, while index 3 already holds the
                // offset-based axis.
                StructuralModelAnalysisBridge.SetFrameAxisX1(i, 2, Math.Round(WLXs, A_RD2));
                StructuralModelAnalysisBridge.SetFrameAxisY1(i, 2, Math.Round(WLYs, A_RD2));
                StructuralModelAnalysisBridge.SetFrameAxisZ1(i, 2, Math.Round(WLZs, A_RD2));
                StructuralModelAnalysisBridge.SetFrameAxisX2(i, 2, Math.Round(WLX1, A_RD2));
                StructuralModelAnalysisBridge.SetFrameAxisY2(i, 2, Math.Round(WLY1, A_RD2));
                StructuralModelAnalysisBridge.SetFrameAxisZ2(i, 2, Math.Round(WLZ1, A_RD2));
            }
            // Releases are copied only when AnyBeam is non-zero. The flag passed is true exactly
            // when the stored joint order ended up reversed relative to the input.
            if (AnyBeam != 0)
            {
                CopyFrameReleasesFromLegacy(i, AnyBeam, SwRe == 0);
            }
            // Commits the frame, with its reordered joints and all three arrows, after every
            // setter above has run.
            StructuralModelMutationService.CommitFrame(i);

        } 
    }
}
