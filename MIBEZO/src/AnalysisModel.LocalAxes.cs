/*
 * Builds the local axis triads of frame members and of joints in the analysis model, storing each
 * axis as a start point and an end point one unit away. For a frame, CalculateFrameLocalAxis first
 * puts the two joints in a fixed spatial order. It then derives axis 1 along the member, plus
 * provisional axes 2 and 3 from the section's X and Y values and the member rotation. Finally it
 * hands the element to ApplyCsiFrameLocal23, which rebuilds axes 2 and 3 from axis 1 alone. Both
 * frame methods use slots 1 to 3 of the element's AxisX1..AxisZ2 arrays, so axis 1 must be stored
 * before ApplyCsiFrameLocal23 runs. CalculateJointLocalAxis instead fills the model's own
 * AxisX1..AxisZ2 fields with a rotated global triad anchored at the origin.
 */
using System;
using System.Drawing.Drawing2D;
using System.Security.Cryptography;
using System.Windows.Forms.DataVisualization.Charting;

using ETABSv1;
using System.CodeDom;
using Tao.OpenGl;
using MIBEZO.Core.Model;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MIBEZO.Classes;


namespace MIBEZO
{
    partial class AnalysisModel
    {

        /// <summary>
        /// Computes the local axes of frame element i from the global joint coordinates in
        /// JointXReal, JointYReal and JointZReal. It may swap the element's joints, and it writes
        /// slots 1 to 3 of the element's axis arrays, each axis running from the member midpoint to
        /// a point one unit along it.
        /// </summary>
        void CalculateFrameLocalAxis(int i)
        {
            // Joint coordinates are compared after rounding to this many decimals, so ends that
            // differ by less than about 0.00005 count as level.
            int d = 4;

            // Keeps the joint first given, so that a swap can be detected after reordering.
            int ChangeJoin = FrameElement[i].FirstJoint;
            int FirstJoint = FrameElement[i].FirstJoint;
            int SecondJoint = FrameElement[i].SecondJoint;
            // With this flag true, the ternaries below swap whenever the second joint's coordinate
            // is lower, so the lower end becomes the first joint; false would make the higher end
            // first.
            bool OrderBySpatialCoordinates = true;

            // Orders the ends: the joint with the lower Z comes first; on equal Z the lower X
            // wins, and on equal X too the lower Y wins. Example: joints at Z 3.0 and Z 0.0 are
            // swapped so the Z 0.0 joint comes first.
            if (Math.Round(JointZReal[SecondJoint], d) != Math.Round(JointZReal[FirstJoint], d))
            {
                if (OrderBySpatialCoordinates ? Math.Round(JointZReal[SecondJoint], d) < Math.Round(JointZReal[FirstJoint], d) : Math.Round(JointZReal[SecondJoint], d) > Math.Round(JointZReal[FirstJoint], d))
                {
                    FrameElement[i].FirstJoint = SecondJoint;
                    FrameElement[i].SecondJoint = FirstJoint;
                }
                else
                {
                    FrameElement[i].FirstJoint = FirstJoint;
                    FrameElement[i].SecondJoint = SecondJoint;
                }
            }
            else if (Math.Round(JointXReal[SecondJoint], d) != Math.Round(JointXReal[FirstJoint], d))
            {
                if (OrderBySpatialCoordinates ? Math.Round(JointXReal[SecondJoint], d) < Math.Round(JointXReal[FirstJoint], d) : Math.Round(JointXReal[SecondJoint], d) > Math.Round(JointXReal[FirstJoint], d))
                {
                    FrameElement[i].FirstJoint = SecondJoint;
                    FrameElement[i].SecondJoint = FirstJoint;
                }
                else
                {
                    FrameElement[i].FirstJoint = FirstJoint;
                    FrameElement[i].SecondJoint = SecondJoint;
                }
            }
            else
            {
                if (OrderBySpatialCoordinates ? Math.Round(JointYReal[SecondJoint], d) < Math.Round(JointYReal[FirstJoint], d) : Math.Round(JointYReal[SecondJoint], d) > Math.Round(JointYReal[FirstJoint], d))
                {
                    FrameElement[i].FirstJoint = SecondJoint;
                    FrameElement[i].SecondJoint = FirstJoint;
                }
                else
                {
                    FrameElement[i].FirstJoint = FirstJoint;
                    FrameElement[i].SecondJoint = SecondJoint;
                }
            }

            // Reloads the possibly swapped joints; everything below reads the ordered ends.
            FirstJoint = FrameElement[i].FirstJoint;
            SecondJoint = FrameElement[i].SecondJoint;

            // Only a real swap triggers the remap, so an element already in order keeps its end
            // data untouched.
            if (FrameElement[i].FirstJoint != ChangeJoin)
                RemapAnalysisFrameDataAfterEndFlip(i);

            double LocalX = 0, LocalY = 0, LocalZ = 0;

            int IsColumn = 0;
            double X1 = JointXReal[FrameElement[i].FirstJoint];
            double Y1 = JointYReal[FrameElement[i].FirstJoint];
            double Z1 = JointZReal[FrameElement[i].FirstJoint];

            double X2 = JointXReal[FrameElement[i].SecondJoint];
            double Y2 = JointYReal[FrameElement[i].SecondJoint];
            double Z2 = JointZReal[FrameElement[i].SecondJoint];


            // Full member length, used to scale the joint-to-joint vector down to unit length for
            // axis 1.
            double L = Math.Sqrt(Math.Pow(X1 - X2, 2) + Math.Pow(Y1 - Y2, 2) + Math.Pow(Z1 - Z2, 2));


            string section = "";
            // Each lookup can fail without throwing: if no section is found, the designation stays
            // empty and the section X and Y values stay 0.
            if (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(FrameElement[i].Section, out var sectionData1) && sectionData1 != null)
                section = sectionData1.Designation;

            double X = 0, Y = 0;
            if (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(FrameElement[i].Section, out var sectionData2) && sectionData2 != null)
                X = sectionData2.X;
            if (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(FrameElement[i].Section, out var sectionData3) && sectionData3 != null)
                Y = sectionData3.Y;

            // Member rotation converted from degrees to radians; branches below may negate it
            // depending on which way the member runs.
            double AlphaHorizental = (FrameElement[i].RotateAngel * Math.PI / 180);

            // The member midpoint is the anchor of every stored axis.
            double CenterOfWindowX = (X1 + X2) / 2;
            double CenterOfWindowY = (Y1 + Y2) / 2;
            double CenterOfWindowZ = (Z1 + Z2) / 2;

            // Coordinates closer than 1e-4 are snapped to their common midpoint, so a nearly
            // vertical or nearly level member gets an exactly aligned axis 1; L keeps the value
            // computed before the snap.
            if (Math.Abs(X1 - X2) < 1 * Math.Pow(10, -4)) { X1 = CenterOfWindowX; X2 = CenterOfWindowX; }
            if (Math.Abs(Y1 - Y2) < 1 * Math.Pow(10, -4)) { Y1 = CenterOfWindowY; Y2 = CenterOfWindowY; }
            if (Math.Abs(Z1 - Z2) < 1 * Math.Pow(10, -4)) { Z1 = CenterOfWindowZ; Z2 = CenterOfWindowZ; }

            // XM1z, YM1z and ZM1z hold the far end of whichever axis is being built, here axis 1.
            double XM1z = 0, YM1z = 0, ZM1z = 0;

            // For LegacyType 2 the direction runs from the first to the second joint when the
            // first is lower (IsColumn 1), and is reversed otherwise (IsColumn 2).
            if (FrameElement[i].LegacyType == 2)
            {
                if (Z1 < Z2)
                {
                    IsColumn = 1;
                    // Example: ends (0,0,0) and (4,0,3) give L = 5, centre (2,0,1.5) and axis 1
                    // end (2.8,0,2.1).
                    XM1z = CenterOfWindowX + 1.0 / L * (X2 - X1);
                    YM1z = CenterOfWindowY + 1.0 / L * (Y2 - Y1);
                    ZM1z = CenterOfWindowZ + 1.0 / L * (Z2 - Z1);
                }
                else
                {
                    IsColumn = 2;
                    XM1z = CenterOfWindowX - 1.0 / L * (X2 - X1);
                    YM1z = CenterOfWindowY - 1.0 / L * (Y2 - Y1);
                    ZM1z = CenterOfWindowZ - 1.0 / L * (Z2 - Z1);
                }
            }
            else if (FrameElement[i].LegacyType == 1)
            {
                // LegacyType 1 orients axis 1 towards increasing X; when the ends share X, it
                // keeps the first-to-second direction.
                IsColumn = 0;

                if (X1 != X2)
                {

                    if (X1 < X2)
                    {
                        AlphaHorizental = AlphaHorizental;
                        XM1z = CenterOfWindowX + 1.0 / L * (X2 - X1);
                        YM1z = CenterOfWindowY + 1.0 / L * (Y2 - Y1);
                        ZM1z = CenterOfWindowZ + 1.0 / L * (Z2 - Z1);
                    }
                    else
                    {
                        // Reversing the direction makes axis 1 point towards increasing X, and the
                        // rotation is negated with it.
                        AlphaHorizental = -AlphaHorizental;
                        XM1z = CenterOfWindowX - 1.0 / L * (X2 - X1);
                        YM1z = CenterOfWindowY - 1.0 / L * (Y2 - Y1);
                        ZM1z = CenterOfWindowZ - 1.0 / L * (Z2 - Z1);
                    }
                }
                else
                {
                    // When X is equal, the direction is not flipped, but the rotation sign still
                    // flips when the member runs towards decreasing Y.
                    if (Y1 > Y2) AlphaHorizental = -AlphaHorizental;
                    XM1z = CenterOfWindowX + 1.0 / L * (X2 - X1);
                    YM1z = CenterOfWindowY + 1.0 / L * (Y2 - Y1);
                    ZM1z = CenterOfWindowZ + 1.0 / L * (Z2 - Z1);
                }

            }
            else
            {
                // All other types orient axis 1 by Z, reversing both direction and rotation sign
                // when the first end is not lower.
                IsColumn = 0;

                if (Z1 < Z2)
                {
                    AlphaHorizental = AlphaHorizental;
                    XM1z = CenterOfWindowX + 1.0 / L * (X2 - X1);
                    YM1z = CenterOfWindowY + 1.0 / L * (Y2 - Y1);
                    ZM1z = CenterOfWindowZ + 1.0 / L * (Z2 - Z1);
                }
                else
                {
                    AlphaHorizental = -AlphaHorizental;
                    XM1z = CenterOfWindowX - 1.0 / L * (X2 - X1);
                    YM1z = CenterOfWindowY - 1.0 / L * (Y2 - Y1);
                    ZM1z = CenterOfWindowZ - 1.0 / L * (Z2 - Z1);
                }

            }

            // Components within 1e-5 of the centre are snapped onto it, which removes rounding
            // noise from near-zero direction components.
            if (Math.Abs(XM1z - CenterOfWindowX) <= (1e-5)) XM1z = CenterOfWindowX;
            if (Math.Abs(YM1z - CenterOfWindowY) <= (1e-5)) YM1z = CenterOfWindowY;
            if (Math.Abs(ZM1z - CenterOfWindowZ) <= (1e-5)) ZM1z = CenterOfWindowZ;

            // Slot 1 holds axis 1.
            FrameElement[i].AxisX1[1] = CenterOfWindowX;
            FrameElement[i].AxisY1[1] = CenterOfWindowY;
            FrameElement[i].AxisZ1[1] = CenterOfWindowZ;
            FrameElement[i].AxisX2[1] = XM1z;
            FrameElement[i].AxisY2[1] = YM1z;
            FrameElement[i].AxisZ2[1] = ZM1z;

            // A value that equals its 3-decimal rounding at 9 decimals is stored rounded to 3
            // decimals. For example, 2.4999999999 is stored as 2.5, while 2.1234 keeps its full
            // value.
            if (Math.Round(CenterOfWindowX, 9) == Math.Round(CenterOfWindowX, 3)) FrameElement[i].AxisX1[1] = Math.Round(CenterOfWindowX, 3);
            if (Math.Round(CenterOfWindowY, 9) == Math.Round(CenterOfWindowY, 3)) FrameElement[i].AxisY1[1] = Math.Round(CenterOfWindowY, 3);
            if (Math.Round(CenterOfWindowZ, 9) == Math.Round(CenterOfWindowZ, 3)) FrameElement[i].AxisZ1[1] = Math.Round(CenterOfWindowZ, 3);
            if (Math.Round(XM1z, 9) == Math.Round(XM1z, 3)) FrameElement[i].AxisX2[1] = Math.Round(XM1z, 3);
            if (Math.Round(YM1z, 9) == Math.Round(YM1z, 3)) FrameElement[i].AxisY2[1] = Math.Round(YM1z, 3);
            if (Math.Round(ZM1z, 9) == Math.Round(ZM1z, 3)) FrameElement[i].AxisZ2[1] = Math.Round(ZM1z, 3);





            // Direction from the second joint to the first; Alpha is its plan angle and Beta its
            // elevation above the XY plane.
            double X21 = X1 - X2;
            double Y21 = Y1 - Y2;
            double Z21 = Z1 - Z2;

            double XY21 = Math.Sqrt(Math.Pow(X21, 2) + Math.Pow(Y21, 2));

            double Alpha, Beta;
            Alpha = Math.Atan2(Y21, X21);
            Beta = Math.Atan2(Z21, XY21);

            double H, Hy, Hz;
            // H is the length of the (X, Y) section offset. Hy = 2·H·sin(angle/2) is the chord of
            // a circle of radius H turned through the rotation angle, and Hz, Xb, Xa and Ya split
            // that chord into components.
            H = Math.Sqrt(Math.Pow(Y, 2) + Math.Pow(X, 2));

            double YPhi, PhiZ;
            YPhi = (Math.PI - AlphaHorizental) / 2 - Math.Atan2(Y, X);
            PhiZ = Math.PI / 2 - AlphaHorizental - YPhi;

            Hy = 2 * H * Math.Sin(AlphaHorizental / 2);
            Hz = Hy * Math.Cos(YPhi);

            double Xb;
            Xb = Hy * Math.Sin(YPhi);

            double Xa, Ya;
            Xa = Hy * Math.Sin(PhiZ);
            Ya = Hy * Math.Cos(PhiZ);

            double Xnum = 0.0D, Ynum = 0.0D;
            double Znum = 0.0D;
            double HTX = 0.0D, HTY = 0.0D, HTZ = 0.0D;

            Xnum = X1;
            Ynum = Y1;
            Znum = Z1;

            // Builds four offset points: two at the first joint (k = 1, 2) and two at the second
            // (k = 3, 4). Odd k use the offsets (X + Xa, Y − Ya) and even k use (X − Hz, Y + Xb),
            // with the X term on opposite sides. Their average gives a provisional second
            // direction. With rotation 0, Hy and its parts are 0 and the X terms cancel, so the
            // average is the centre moved by Y along (−sinβ·cosα, −sinβ·sinα, cosβ); for a level
            // member that is straight up by Y.
            for (int k = 1; k <= 4; k++)
            {

                // From k = 3 on, the offsets are taken from the second joint.
                if (k > 2)
                {
                    Xnum = X2;
                    Ynum = Y2;
                    Znum = Z2;
                }

                if ((k == 1) || (k == 3))
                {
                    HTX = Xnum - (X + Xa) * Math.Sin(Alpha) - (Y - Ya) * Math.Sin(Beta) * Math.Cos(Alpha);
                    HTY = Ynum + (X + Xa) * Math.Cos(Alpha) - (Y - Ya) * Math.Sin(Beta) * Math.Sin(Alpha);
                    HTZ = Znum + (Y - Ya) * Math.Cos(Beta);
                }

                if ((k == 2) || (k == 4))
                {
                    HTX = Xnum + (X - Hz) * Math.Sin(Alpha) - (Y + Xb) * Math.Sin(Beta) * Math.Cos(Alpha);
                    HTY = Ynum - (X - Hz) * Math.Cos(Alpha) - (Y + Xb) * Math.Sin(Beta) * Math.Sin(Alpha);
                    HTZ = Znum + (Y + Xb) * Math.Cos(Beta);
                }
                LocalX += HTX;
                LocalY += HTY;
                LocalZ += HTZ;

            }

            // When IsColumn is 0, the averaged direction becomes axis 2 and axis 3 is derived from
            // it; for IsColumn 1 or 2, the averaged direction becomes axis 3 and axis 2 is
            // derived.
            if (IsColumn == 0)
            {
                // Averages the four points, then scales the centre-to-average vector to unit
                // length.
                LocalX /= 4.0;
                LocalY /= 4.0;
                LocalZ /= 4.0;
                L = Math.Sqrt(Math.Pow(LocalX - CenterOfWindowX, 2.0) + Math.Pow(LocalY - CenterOfWindowY, 2.0) + Math.Pow(LocalZ - CenterOfWindowZ, 2.0));
                XM1z = CenterOfWindowX + 1.0 / L * (LocalX - CenterOfWindowX);
                YM1z = CenterOfWindowY + 1.0 / L * (LocalY - CenterOfWindowY);
                ZM1z = CenterOfWindowZ + 1.0 / L * (LocalZ - CenterOfWindowZ);

                if (Math.Abs(XM1z - CenterOfWindowX) <= (1e-5)) XM1z = CenterOfWindowX;
                if (Math.Abs(YM1z - CenterOfWindowY) <= (1e-5)) YM1z = CenterOfWindowY;
                if (Math.Abs(ZM1z - CenterOfWindowZ) <= (1e-5)) ZM1z = CenterOfWindowZ;

                FrameElement[i].AxisX1[2] = CenterOfWindowX;
                FrameElement[i].AxisY1[2] = CenterOfWindowY;
                FrameElement[i].AxisZ1[2] = CenterOfWindowZ;
                FrameElement[i].AxisX2[2] = XM1z;
                FrameElement[i].AxisY2[2] = YM1z;
                FrameElement[i].AxisZ2[2] = ZM1z;

                if (Math.Round(CenterOfWindowX, 9) == Math.Round(CenterOfWindowX, 3)) FrameElement[i].AxisX1[2] = Math.Round(CenterOfWindowX, 3);
                if (Math.Round(CenterOfWindowY, 9) == Math.Round(CenterOfWindowY, 3)) FrameElement[i].AxisY1[2] = Math.Round(CenterOfWindowY, 3);
                if (Math.Round(CenterOfWindowZ, 9) == Math.Round(CenterOfWindowZ, 3)) FrameElement[i].AxisZ1[2] = Math.Round(CenterOfWindowZ, 3);
                if (Math.Round(XM1z, 9) == Math.Round(XM1z, 3)) FrameElement[i].AxisX2[2] = Math.Round(XM1z, 3);
                if (Math.Round(YM1z, 9) == Math.Round(YM1z, 3)) FrameElement[i].AxisY2[2] = Math.Round(YM1z, 3);
                if (Math.Round(ZM1z, 9) == Math.Round(ZM1z, 3)) FrameElement[i].AxisZ2[2] = Math.Round(ZM1z, 3);


                // Takes the plane through the stored centre, the axis 1 end and the axis 2 end.
                // Its normal (axis 1 − centre) × (axis 2 − centre), scaled to length A = 1 and
                // placed at the centre, becomes axis 3, perpendicular to both.
                double A = 1.0;
                double X1plane = FrameElement[i].AxisX1[1];
                double Y1plane = FrameElement[i].AxisY1[1];
                double Z1plane = FrameElement[i].AxisZ1[1];
                double X2plane = FrameElement[i].AxisX2[1];
                double Y2plane = FrameElement[i].AxisY2[1];
                double Z2plane = FrameElement[i].AxisZ2[1];
                double X3plane = FrameElement[i].AxisX2[2];
                double Y3plane = FrameElement[i].AxisY2[2];
                double Z3plane = FrameElement[i].AxisZ2[2];

                double X12 = X2plane - X1plane;
                double X13 = X3plane - X1plane;
                double Y12 = Y2plane - Y1plane;
                double Y13 = Y3plane - Y1plane;
                double Z12 = Z2plane - Z1plane;
                double Z13 = Z3plane - Z1plane;
                double XYZ1 = Y12 * Z13 - Z12 * Y13;
                double XYZ2 = Z12 * X13 - X12 * Z13;
                double XYZ3 = X12 * Y13 - Y12 * X13;
                double XYZ4 = -XYZ1 * X1plane - XYZ2 * Y1plane - XYZ3 * Z1plane;

                double 矢量1p = A / Math.Sqrt(Math.Pow(XYZ1, 2) + Math.Pow(XYZ2, 2) + Math.Pow(XYZ3, 2));
                XM1z = CenterOfWindowX + XYZ1 * 矢量1p;
                YM1z = CenterOfWindowY + XYZ2 * 矢量1p;
                ZM1z = CenterOfWindowZ + XYZ3 * 矢量1p;

                if (Math.Abs(XM1z - CenterOfWindowX) <= (1e-5)) XM1z = CenterOfWindowX;
                if (Math.Abs(YM1z - CenterOfWindowY) <= (1e-5)) YM1z = CenterOfWindowY;
                if (Math.Abs(ZM1z - CenterOfWindowZ) <= (1e-5)) ZM1z = CenterOfWindowZ;

                FrameElement[i].AxisX1[3] = CenterOfWindowX;
                FrameElement[i].AxisY1[3] = CenterOfWindowY;
                FrameElement[i].AxisZ1[3] = CenterOfWindowZ;
                FrameElement[i].AxisX2[3] = XM1z;
                FrameElement[i].AxisY2[3] = YM1z;
                FrameElement[i].AxisZ2[3] = ZM1z;

                if (Math.Round(CenterOfWindowX, 9) == Math.Round(CenterOfWindowX, 3)) FrameElement[i].AxisX1[3] = Math.Round(CenterOfWindowX, 3);
                if (Math.Round(CenterOfWindowY, 9) == Math.Round(CenterOfWindowY, 3)) FrameElement[i].AxisY1[3] = Math.Round(CenterOfWindowY, 3);
                if (Math.Round(CenterOfWindowZ, 9) == Math.Round(CenterOfWindowZ, 3)) FrameElement[i].AxisZ1[3] = Math.Round(CenterOfWindowZ, 3);
                if (Math.Round(XM1z, 9) == Math.Round(XM1z, 3)) FrameElement[i].AxisX2[3] = Math.Round(XM1z, 3);
                if (Math.Round(YM1z, 9) == Math.Round(YM1z, 3)) FrameElement[i].AxisY2[3] = Math.Round(YM1z, 3);
                if (Math.Round(ZM1z, 9) == Math.Round(ZM1z, 3)) FrameElement[i].AxisZ2[3] = Math.Round(ZM1z, 3);

            }
            else
            {
                // In the column branch, the averaged direction is stored as axis 3.
                LocalX /= 4.0;
                LocalY /= 4.0;
                LocalZ /= 4.0;
                L = Math.Sqrt(Math.Pow(LocalX - CenterOfWindowX, 2.0) + Math.Pow(LocalY - CenterOfWindowY, 2.0) + Math.Pow(LocalZ - CenterOfWindowZ, 2.0));
                XM1z = CenterOfWindowX + 1.0 / L * (LocalX - CenterOfWindowX);
                YM1z = CenterOfWindowY + 1.0 / L * (LocalY - CenterOfWindowY);
                ZM1z = CenterOfWindowZ + 1.0 / L * (LocalZ - CenterOfWindowZ);

                if (Math.Abs(XM1z - CenterOfWindowX) <= (1e-5)) XM1z = CenterOfWindowX;
                if (Math.Abs(YM1z - CenterOfWindowY) <= (1e-5)) YM1z = CenterOfWindowY;
                if (Math.Abs(ZM1z - CenterOfWindowZ) <= (1e-5)) ZM1z = CenterOfWindowZ;

                FrameElement[i].AxisX1[3] = CenterOfWindowX;
                FrameElement[i].AxisY1[3] = CenterOfWindowY;
                FrameElement[i].AxisZ1[3] = CenterOfWindowZ;
                FrameElement[i].AxisX2[3] = XM1z;
                FrameElement[i].AxisY2[3] = YM1z;
                FrameElement[i].AxisZ2[3] = ZM1z;

                if (Math.Round(CenterOfWindowX, 9) == Math.Round(CenterOfWindowX, 3)) FrameElement[i].AxisX1[3] = Math.Round(CenterOfWindowX, 3);
                if (Math.Round(CenterOfWindowY, 9) == Math.Round(CenterOfWindowY, 3)) FrameElement[i].AxisY1[3] = Math.Round(CenterOfWindowY, 3);
                if (Math.Round(CenterOfWindowZ, 9) == Math.Round(CenterOfWindowZ, 3)) FrameElement[i].AxisZ1[3] = Math.Round(CenterOfWindowZ, 3);
                if (Math.Round(XM1z, 9) == Math.Round(XM1z, 3)) FrameElement[i].AxisX2[3] = Math.Round(XM1z, 3);
                if (Math.Round(YM1z, 9) == Math.Round(YM1z, 3)) FrameElement[i].AxisY2[3] = Math.Round(YM1z, 3);
                if (Math.Round(ZM1z, 9) == Math.Round(ZM1z, 3)) FrameElement[i].AxisZ2[3] = Math.Round(ZM1z, 3);




                // Here the plane points are ordered as the axis 1 end, the centre and the axis 3
                // end. The normal therefore works out to axis 3 × axis 1, which is axis 2 of a
                // right-handed triad.
                double A = 1.0;
                double X1plane = FrameElement[i].AxisX2[1];
                double Y1plane = FrameElement[i].AxisY2[1];
                double Z1plane = FrameElement[i].AxisZ2[1];
                double X2plane = FrameElement[i].AxisX1[1];
                double Y2plane = FrameElement[i].AxisY1[1];
                double Z2plane = FrameElement[i].AxisZ1[1];
                double X3plane = FrameElement[i].AxisX2[3];
                double Y3plane = FrameElement[i].AxisY2[3];
                double Z3plane = FrameElement[i].AxisZ2[3];

                double X21plane = X2plane - X1plane;
                double X31plane = X3plane - X1plane;
                double Y21plane = Y2plane - Y1plane;
                double Y31plane = Y3plane - Y1plane;
                double Z21plane = Z2plane - Z1plane;
                double Z31plane = Z3plane - Z1plane;
                double XY1plane = Y21plane * Z31plane - Z21plane * Y31plane;
                double XY2plane = Z21plane * X31plane - X21plane * Z31plane;
                double XY3plane = X21plane * Y31plane - Y21plane * X31plane;
                double XY4plane = -XY1plane * X1plane - XY2plane * Y1plane - XY3plane * Z1plane;

                double Vector1Divide = A / Math.Sqrt(Math.Pow(XY1plane, 2) + Math.Pow(XY2plane, 2) + Math.Pow(XY3plane, 2));
                XM1z = CenterOfWindowX + XY1plane * Vector1Divide;
                YM1z = CenterOfWindowY + XY2plane * Vector1Divide;
                ZM1z = CenterOfWindowZ + XY3plane * Vector1Divide;

                if (Math.Abs(XM1z - CenterOfWindowX) <= (1e-5)) XM1z = CenterOfWindowX;
                if (Math.Abs(YM1z - CenterOfWindowY) <= (1e-5)) YM1z = CenterOfWindowY;
                if (Math.Abs(ZM1z - CenterOfWindowZ) <= (1e-5)) ZM1z = CenterOfWindowZ;

                FrameElement[i].AxisX1[2] = CenterOfWindowX;
                FrameElement[i].AxisY1[2] = CenterOfWindowY;
                FrameElement[i].AxisZ1[2] = CenterOfWindowZ;
                FrameElement[i].AxisX2[2] = XM1z;
                FrameElement[i].AxisY2[2] = YM1z;
                FrameElement[i].AxisZ2[2] = ZM1z;

                if (Math.Round(CenterOfWindowX, 9) == Math.Round(CenterOfWindowX, 3)) FrameElement[i].AxisX1[2] = Math.Round(CenterOfWindowX, 3);
                if (Math.Round(CenterOfWindowY, 9) == Math.Round(CenterOfWindowY, 3)) FrameElement[i].AxisY1[2] = Math.Round(CenterOfWindowY, 3);
                if (Math.Round(CenterOfWindowZ, 9) == Math.Round(CenterOfWindowZ, 3)) FrameElement[i].AxisZ1[2] = Math.Round(CenterOfWindowZ, 3);
                if (Math.Round(XM1z, 9) == Math.Round(XM1z, 3)) FrameElement[i].AxisX2[2] = Math.Round(XM1z, 3);
                if (Math.Round(YM1z, 9) == Math.Round(YM1z, 3)) FrameElement[i].AxisY2[2] = Math.Round(YM1z, 3);
                if (Math.Round(ZM1z, 9) == Math.Round(ZM1z, 3)) FrameElement[i].AxisZ2[2] = Math.Round(ZM1z, 3);

            }

            // Runs last and, unless it returns early on a degenerate direction, overwrites slots 2
            // and 3 with axes derived from axis 1 and the rotation alone.
            ApplyCsiFrameLocal23(i);

        }

        /// <summary>
        /// Axis2：在垂直于纵向 A 的平面上取一条优选正交方向，Axis3 = A×Axis2。
        /// RotateAngel 仅绕 Axis1 旋转。
        /// </summary>
        private void ApplyCsiFrameLocal23(int i)
        {
            // A null element is skipped and keeps whatever axes it already had.
            var fe = FrameElement[i];
            if (fe == null) return;

            // Axis 1 is read back from slot 1, so it must already be stored; e is its unit
            // direction and A its anchor.
            double Ax = fe.AxisX1[1];
            double Ay = fe.AxisY1[1];
            double Az = fe.AxisZ1[1];
            double ex = fe.AxisX2[1] - Ax;
            double ey = fe.AxisY2[1] - Ay;
            double ez = fe.AxisZ2[1] - Az;
            double eLen = Math.Sqrt(ex * ex + ey * ey + ez * ez);
            // MechPivotTol is the cut-off for treating a length as zero; a zero-length axis 1
            // leaves slots 2 and 3 unchanged.
            if (eLen < MechPivotTol) return;
            ex /= eLen; ey /= eLen; ez /= eLen;

            // Axis2：Column 选 X 基向量，否则 Z
            bool prefX;
            if (fe.LegacyType == 2) prefX = true;
            else prefX = false;

            double uax, uay, uaz;
            if (prefX) { uax = 1; uay = 0; uaz = 0; }
            else { uax = 0; uay = 0; uaz = 1; }

            // Removes the reference vector's component along axis 1, leaving the part
            // perpendicular to it. Example: a level beam along X with reference Z has proj 0, so
            // axis 2 is (0,0,1); a column along Z with reference X gives (1,0,0).
            double proj = uax * ex + uay * ey + uaz * ez;
            uax -= proj * ex; uay -= proj * ey; uaz -= proj * ez;
            double len = Math.Sqrt(uax * uax + uay * uay + uaz * uaz);
            // When axis 1 is parallel to the reference, as with a vertical non-column member and
            // reference Z, the fallback is Y for columns and X otherwise; if that also collapses,
            // nothing is written.
            if (len < MechPivotTol)
            {
                if (prefX) { uax = 0; uay = 1; uaz = 0; }
                else { uax = 1; uay = 0; uaz = 0; }
                proj = uax * ex + uay * ey + uaz * ez;
                uax -= proj * ex; uay -= proj * ey; uaz -= proj * ez;
                len = Math.Sqrt(uax * uax + uay * uay + uaz * uaz);
                if (len < MechPivotTol) return;
            }
            uax /= len; uay /= len; uaz /= len;

            // Sets the sign so the preferred component is non-negative: positive X for columns,
            // positive Z otherwise. The same component is tested after a fallback.
            if (prefX)
            {
                if (uax < 0) { uax = -uax; uay = -uay; uaz = -uaz; }
            }
            else
            {
                if (uaz < 0) { uax = -uax; uay = -uay; uaz = -uaz; }
            }

            // Turns axis 2 about axis 1 by RotateAngel degrees. Because axis 2 is perpendicular to
            // e, cos·u + sin·(e × u) is a true rotation; for the beam above, 90° turns (0,0,1)
            // into (0,−1,0). Re-normalising removes rounding drift.
            double angleRad = fe.RotateAngel * Math.PI / 180.0;
            if (Math.Abs(angleRad) > 1e-15)
            {
                double c = Math.Cos(angleRad);
                double s = Math.Sin(angleRad);
                double crx = ey * uaz - ez * uay;
                double cry = ez * uax - ex * uaz;
                double crz = ex * uay - ey * uax;
                double nx = c * uax + s * crx;
                double ny = c * uay + s * cry;
                double nz = c * uaz + s * crz;
                uax = nx; uay = ny; uaz = nz;
                len = Math.Sqrt(uax * uax + uay * uay + uaz * uaz);
                if (len < MechPivotTol) return;
                uax /= len; uay /= len; uaz /= len;
            }

            // Axis 3 = e × axis 2 completes a right-handed triad; for the column example, (0,0,1)
            // × (1,0,0) gives (0,1,0).
            double vx = ey * uaz - ez * uay;
            double vy = ez * uax - ex * uaz;
            double vz = ex * uay - ey * uax;
            len = Math.Sqrt(vx * vx + vy * vy + vz * vz);
            if (len < MechPivotTol) return;
            vx /= len; vy /= len; vz /= len;

            // Both axes start at the stored axis 1 anchor, the rounded member midpoint, and end
            // one unit along their directions.
            fe.AxisX1[2] = Ax; fe.AxisY1[2] = Ay; fe.AxisZ1[2] = Az;
            fe.AxisX2[2] = Ax + uax; fe.AxisY2[2] = Ay + uay; fe.AxisZ2[2] = Az + uaz;

            fe.AxisX1[3] = Ax; fe.AxisY1[3] = Ay; fe.AxisZ1[3] = Az;
            fe.AxisX2[3] = Ax + vx; fe.AxisY2[3] = Ay + vy; fe.AxisZ2[3] = Az + vz;
        }




        /// <summary>
        /// Builds a joint's local triad from the rotation angles rx, ry and rz in degrees. The
        /// result goes into the model-level AxisX1..AxisZ2 arrays, which are replaced by new ones
        /// on each call.
        /// </summary>
        void CalculateJointLocalAxis(int i, double rx, double ry, double rz)
        {
            double iangle = 0, isinangle = 0, icosangle = 0, itempy = 0, itempz = 0;
            // Degrees-to-radians factor.
            const double toRadian = 0.017453292519943295; // M_PI / 180.;
            //开辟空间
            AxisX1 = new double[4];
            // Slots 1 to 3 hold axes 1, 2 and 3; slot 0 is allocated but stays 0.
            AxisY1 = new double[4];
            AxisZ1 = new double[4];
            AxisX2 = new double[4];
            AxisY2 = new double[4];
            AxisZ2 = new double[4];

            double X1 = 0, Y1 = 0, Z1 = 0;
            double X2, Y2, Z2;

            //指定初值
            X1 = 0;
            Y1 = 0;
            Z1 = 0;
            X2 = X1 + 1;
            Y2 = Y1;
            Z2 = Z1;

            // All three axes start at the origin, so their end points double as direction vectors,
            // and only the end points need rotating below.
            for (int j = 1; j <= 3; j++)
            {
                AxisX1[j] = X1;
                AxisY1[j] = Y1;
                AxisZ1[j] = Z1;
            }

            // Starts from the global triad: axis 1 along X, axis 2 along Y and axis 3 along Z.
            AxisX2[1] = AxisX1[1] + 1;
            AxisY2[1] = AxisY1[1];
            AxisZ2[1] = AxisZ1[1];

            AxisX2[2] = AxisX1[2];
            AxisY2[2] = AxisY1[2] + 1;
            AxisZ2[2] = AxisZ1[2];

            AxisX2[3] = AxisX1[3];
            AxisY2[3] = AxisY1[3];
            AxisZ2[3] = AxisZ1[3] + 1;


            //旋转z
            iangle = rz * toRadian;
            icosangle = Math.Cos(iangle);
            isinangle = Math.Sin(iangle);
            // Rotates every end point about Z with x' = x·cos + y·sin and y' = −x·sin + y·cos.
            // Example: rz = 90 turns axis 1 (1,0,0) into (0,−1,0) and axis 2 (0,1,0) into (1,0,0).
            for (int j = 1; j <= 3; j++)
            {
                itempy = AxisX2[j];
                itempz = AxisY2[j];
                AxisX2[j] = itempy * icosangle + itempz * isinangle;
                AxisY2[j] = itempy * (-isinangle) + itempz * icosangle;
            }

            //旋转x
            iangle = rx * toRadian;
            icosangle = Math.Cos(iangle);
            isinangle = Math.Sin(iangle);
            // Then rotates about X with the same sign pattern on (y, z), acting on the already
            // Z-rotated vectors, so the order Z, X, Y changes the result.
            for (int j = 1; j <= 3; j++)
            {
                itempy = AxisY2[j];
                itempz = AxisZ2[j];
                AxisY2[j] = itempy * icosangle + itempz * isinangle;
                AxisZ2[j] = itempy * (-isinangle) + itempz * icosangle;
            }

            //旋转y
            iangle = ry * toRadian;
            icosangle = Math.Cos(iangle);
            isinangle = Math.Sin(iangle);
            // Finally rotates about Y on (x, z) with x' = x·cos + z·sin and z' = −x·sin + z·cos;
            // for example, ry = 90 alone turns axis 1 (1,0,0) into (0,0,−1).
            for (int j = 1; j <= 3; j++)
            {
                itempy = AxisX2[j];
                itempz = AxisZ2[j];
                AxisX2[j] = itempy * icosangle + itempz * isinangle;
                AxisZ2[j] = itempy * (-isinangle) + itempz * icosangle;
            }




        }

       



    }
}
