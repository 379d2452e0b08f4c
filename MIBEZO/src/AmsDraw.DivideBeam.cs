/*
 * Splits one frame element into consecutive collinear segments along its axis and moves the
 * original frame's point and distributed loads onto each new segment, with positions rewritten as
 * fractions of that segment. DivideBeam builds each segment with addbeams, copies its loads and
 * assignments, resets its releases and commits it, then handles end releases and rigid zones over
 * the whole range of new frames, using flags read before the loop. DivideBeamSEC walks the same
 * division points but creates no frames; it only records each interior point in JointSEC, reusing
 * a stored point or a model joint lying within 0.01 on every axis.
 */
using System;
using System.Windows.Forms;

using System.Timers;
using Tao.OpenGl;
using LibTessDotNet;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Microsoft.Web.WebView2.WinForms;
using MIBEZO.Core.Model;
using MIBEZO.Classes;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.Linq.Expressions;
using System.Data.SqlTypes;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        public static void DivideBeam(int AnyBeam, int Parts, double[] PartLength)
        {
            System.Windows.Forms.Form DummyForm3 = MainForm.TryGetMainForm();
            // If the frame cannot be found, the method returns before anything is created.
            if (!StructuralModelAnalysisBridge.TryGetFrame(AnyBeam, out StructuralFrameElement AnyBeamReader)) return;

            // These release flags and inertia values come from the original frame before any
            // segment exists; they decide stiffening for the first and last segments and the
            // release handling after the loop.
            ComputeDivideBeamReleaseFlags(AnyBeam, out int beamM2StartRelease, out int beamM3StartRelease, out double beamPlusMajorInertia, out double MinClearMajorLength, out double beamMinMinorInertia, out double beamPlusMinorInertia);

            int section = StructuralModelAnalysisBridge.GetFrameSection(AnyBeam);
            double ang = StructuralModelAnalysisBridge.GetFrameRotateAngle(AnyBeam);
            int secondary = StructuralModelAnalysisBridge.GetFrameSecondary(AnyBeam);
            int Ijoint = StructuralModelAnalysisBridge.GetFrameFirstJoint(AnyBeam);
            int Jjoint = StructuralModelAnalysisBridge.GetFrameSecondJoint(AnyBeam);
            double Xiback = StructuralModelAnalysisBridge.GetX(Ijoint);
            double Yiback = StructuralModelAnalysisBridge.GetY(Ijoint);
            double Ziback = StructuralModelAnalysisBridge.GetZ(Ijoint);
            double Xjback = StructuralModelAnalysisBridge.GetX(Jjoint);
            double Yjback = StructuralModelAnalysisBridge.GetY(Jjoint);
            double Zjback = StructuralModelAnalysisBridge.GetZ(Jjoint);

            double BeamLength = StructuralModelAnalysisBridge.GetFrameLength(AnyBeam);
            double CosX = (Xjback - Xiback) / BeamLength;
            double CosY = (Yjback - Yiback) / BeamLength;
            double CosZ = (Zjback - Ziback) / BeamLength;

            double Xii = Xiback;
            double Yii = Yiback;
            double Zii = Ziback;
            double DividePointi = 0;
            double DividePointj = 0;
            // Frames numbered above this count are the new segments; the final release step uses
            // that range.
            int PreviusFrameCount = StructuralModelAnalysisBridge.GetFrameCount();
            double SynchronizedPartLength = 0;

            for (int i = 1; i <= Parts; i++)
            {
                SynchronizedPartLength = Math.Round(PartLength[i], 15);
                double Xj = Xii + SynchronizedPartLength * CosX;
                double Yj = Yii + SynchronizedPartLength * CosY;
                double Zj = Zii + SynchronizedPartLength * CosZ;
                
                // A coordinate that matches its 3-decimal form to 9 decimals is snapped to 3
                // decimals, so 2.9999999999 becomes 3.0, while 1.2345 stays as it is because it
                // differs from 1.235 or 1.234.
                if (Math.Round(Xj, 9) == Math.Round(Xj, 3)) { Xj = Math.Round(Xj, 3); }
                if (Math.Round(Yj, 9) == Math.Round(Yj, 3)) { Yj = Math.Round(Yj, 3); }
                if (Math.Round(Zj, 9) == Math.Round(Zj, 3)) { Zj = Math.Round(Zj, 3); }
                // Each segment runs from the previous end point to the new one, so the snapped end
                // becomes the exact start of the next segment.
                addbeams(1, 0, Xii, Yii, Zii, Xj, Yj, Zj, section, ang, secondary);

                Xii = Xj;
                Yii = Yj;
                Zii = Zj;

                DividePointj = Math.Round((DividePointj + SynchronizedPartLength), 15);

                // The new segment is taken to be the highest frame number, the one addbeams just
                // appended.
                int NewFrame = StructuralModelAnalysisBridge.GetFrameCount();
                int PointLoadCount = 0;
                // Point load distances are stored as fractions of the original length, so
                // multiplying by BeamLength turns them into absolute distances that can be
                // compared with the division points.
                for (int JEq = 1; JEq <= StructuralModelAnalysisBridge.GetFrameLoadPNumber(AnyBeam); JEq++)
                {
                    double LPValue = StructuralModelAnalysisBridge.GetFrameLoadPValue(AnyBeam, JEq);
                    double TempDistance = StructuralModelAnalysisBridge.GetFrameLoadPDistance(AnyBeam, JEq) * BeamLength;
                    TempDistance = Math.Round(TempDistance, 15);
                    // The interval is half-open, so a load sitting exactly on a shared division
                    // point goes to the later segment at relative position 0. With parts 2 and 3,
                    // a load at 2 lands on segment 2 at 0, and a load at 3.5 lands there at (3.5 -
                    // 2) / 3 = 0.5.
                    if (TempDistance >= DividePointi & TempDistance < DividePointj)
                    {
                        PointLoadCount++;
                        StructuralModelAnalysisBridge.SetFramePointLoad(
                            NewFrame,
                            PointLoadCount,
                            StructuralModelAnalysisBridge.GetFrameLoadPPattern(AnyBeam, JEq),
                            StructuralModelAnalysisBridge.GetFrameLoadPType(AnyBeam, JEq),
                            StructuralModelAnalysisBridge.GetFrameLoadPDirection(AnyBeam, JEq),
                            StructuralModelAnalysisBridge.GetFrameLoadPStyle(AnyBeam, JEq),
                            LPValue,
                            Math.Round((TempDistance - DividePointi) / SynchronizedPartLength, 15)
                        );
                    }
                    // A load exactly at the far end of the beam fails the half-open test, so it is
                    // placed on the last segment at relative position 1.0; this relies on exact
                    // equality after rounding to 15 places.
                    if (TempDistance == DividePointj & i == Parts)
                    {
                        PointLoadCount++;
                        StructuralModelAnalysisBridge.SetFramePointLoad(
                            NewFrame,
                            PointLoadCount,
                            StructuralModelAnalysisBridge.GetFrameLoadPPattern(AnyBeam, JEq),
                            StructuralModelAnalysisBridge.GetFrameLoadPType(AnyBeam, JEq),
                            StructuralModelAnalysisBridge.GetFrameLoadPDirection(AnyBeam, JEq),
                            StructuralModelAnalysisBridge.GetFrameLoadPStyle(AnyBeam, JEq),
                            LPValue,
                            1.0
                        );
                    }
                }
                // The point load count is written after the loop because loads are numbered as
                // they are added.
                StructuralModelAnalysisBridge.SetFrameLoadPNumber(NewFrame, PointLoadCount);

                int DistributedLoadCount = 0;
                double TempDis1 = 0;
                double TempVal1 = 0;
                double TempDis2 = 0;
                double TempVal2 = 0;
                // Each distributed load is compared with the segment in four overlap cases, tried
                // in order, so the first match wins when endpoints coincide. Intensity at a cut
                // point is found by linear interpolation between the load's two end values.
                for (int JEq = 1; JEq <= StructuralModelAnalysisBridge.GetFrameLoadDNumber(AnyBeam); JEq++)
                {
                    double DLValue1 = StructuralModelAnalysisBridge.GetFrameLoadDValue1(AnyBeam, JEq);
                    double DLDistance1 = StructuralModelAnalysisBridge.GetFrameLoadDDistance1(AnyBeam, JEq) * BeamLength; DLDistance1 = Math.Round(DLDistance1, 15);
                    double DLValue2 = StructuralModelAnalysisBridge.GetFrameLoadDValue2(AnyBeam, JEq);
                    double DLDistance2 = StructuralModelAnalysisBridge.GetFrameLoadDDistance2(AnyBeam, JEq) * BeamLength; DLDistance2 = Math.Round(DLDistance2, 15);
                    double DLValueU = StructuralModelAnalysisBridge.GetFrameLoadDUniform(AnyBeam, JEq);

                    int Load_Condition_Become_1 = 0;
                    if (DLValue1 != 0 | DLValue2 != 0)
                    {
                        // The load lies entirely inside the segment, so it keeps its end values
                        // and only its positions are rescaled.
                        if (DLDistance1 >= DividePointi & DLDistance2 <= DividePointj)
                        {
                            TempDis1 = Math.Round(((DLDistance1 - DividePointi) / SynchronizedPartLength), 15);//相对坐标1
                            TempDis2 = Math.Round(((DLDistance2 - DividePointi) / SynchronizedPartLength), 15);//相对坐标2

                            TempVal1 = DLValue1;
                            TempVal2 = DLValue2;
                            Load_Condition_Become_1 = 1;
                        }
                        else if (DLDistance1 >= DividePointi & DLDistance1 <= DividePointj & DLDistance2 >= DividePointj)
                        {
                            // The load starts inside the segment and runs past its end. For a load
                            // from 1 to 5 with values 0 and 8 on segment [0, 3], the start is at
                            // 1/3 and the value at the cut is (3 - 1) / 4 * 8 = 4, placed at
                            // position 1.
                            TempDis1 = Math.Round(((DLDistance1 - DividePointi) / SynchronizedPartLength), 15);//相对坐标1
                            TempVal1 = DLValue1;
                            double TempTop1 = DLValue2 - DLValue1;
                            double TempTop2 = DLDistance2 - DLDistance1;
                            double TempTop3 = DividePointj - DLDistance1;
                            TempDis2 = 1; TempVal2 = TempTop3 / TempTop2 * TempTop1 + DLValue1;
                            Load_Condition_Become_1 = 1;
                        }
                        else if (DLDistance1 <= DividePointi & DLDistance2 >= DividePointi & DLDistance2 <= DividePointj)
                        {
                            // The load started before the segment and ends inside it, so the value
                            // at the segment start is interpolated and placed at position 0.
                            TempDis2 = Math.Round(((DLDistance2 - DividePointi) / SynchronizedPartLength), 15);//相对2
                            TempVal2 = DLValue2;
                            double TempTop1 = DLValue2 - DLValue1;
                            double TempTop2 = DLDistance2 - DLDistance1;
                            double TempTop3 = DividePointi - DLDistance1;
                            TempDis1 = 0; TempVal1 = TempTop3 / TempTop2 * TempTop1 + DLValue1;
                            Load_Condition_Become_1 = 1;
                        }
                        else if (DLDistance1 <= DividePointi & DLDistance2 >= DividePointj)
                        {//图形基本为梯形
                            // The load covers the whole segment, so both segment ends get
                            // interpolated values.
                            double TempTop1 = DLValue2 - DLValue1;
                            double TempTop2 = DLDistance2 - DLDistance1;
                            double TempTop3 = DividePointi - DLDistance1;
                            TempVal1 = TempTop3 / TempTop2 * TempTop1 + DLValue1;


                            TempTop3 = DividePointj - DLDistance1;
                            TempVal2 = TempTop3 / TempTop2 * TempTop1 + DLValue1;

                            TempDis1 = 0; TempDis2 = 1;
                            Load_Condition_Become_1 = 1;
                        }
                    }
                    // If no linear case applied but the load has a nonzero uniform part, it is
                    // carried across the whole segment with zero linear values.
                    if (Load_Condition_Become_1 == 0 & DLValueU != 0)
                    {
                        TempVal1 = 0;
                        TempVal2 = 0;
                        TempDis1 = 0;
                        TempDis2 = 1;
                        Load_Condition_Become_1 = 1;
                    }
                    if (Load_Condition_Become_1 == 1)
                    {
                        DistributedLoadCount++;
                        // The last two value and distance slots repeat the second end, which gives
                        // a two-point profile.
                        StructuralModelAnalysisBridge.SetFrameDistributedLoad(
                            NewFrame,
                            DistributedLoadCount,
                            StructuralModelAnalysisBridge.GetFrameLoadDPattern(AnyBeam, JEq),
                            StructuralModelAnalysisBridge.GetFrameLoadDType(AnyBeam, JEq),
                            StructuralModelAnalysisBridge.GetFrameLoadDDirection(AnyBeam, JEq),
                            StructuralModelAnalysisBridge.GetFrameLoadDStyle(AnyBeam, JEq),
                            DLValueU,
                            TempVal1,
                            TempVal2,
                            TempVal2,
                            TempVal2,
                            TempDis1,
                            TempDis2,
                            TempDis2,
                            TempDis2
                        );
                    }
                }
                StructuralModelAnalysisBridge.SetFrameLoadDNumber(NewFrame, DistributedLoadCount);


                // Assignments are copied first, then the first or last segment may be stiffened,
                // and then releases are cleared. End releases are applied afterwards over the full
                // range.
                CopyFrameAssignmentsFromLegacy(NewFrame, AnyBeam);
                // & binds tighter than ||, so this reads (minor flag and first segment) or (plus
                // flag and last segment). With Parts = 1 both tests apply to the single segment.
                if ((beamMinMinorInertia != 0) & (i == 1) || (beamPlusMinorInertia != 0) & (i == Parts))
                {
                    StiffenRigidZoneSegmentModifiers(NewFrame);
                }

                ResetFrameReleases(NewFrame);

                // Commits the newest frame, which is the segment created in this pass.
                StructuralModelMutationService.CommitFrame(StructuralModelAnalysisBridge.GetFrameCount());
                // The end of this segment becomes the start of the next, keeping the load
                // intervals contiguous.
                DividePointi = DividePointj;
            }

            int newFrameCount = StructuralModelAnalysisBridge.GetFrameCount();
            // If no frame was added, no releases are applied.
            if (newFrameCount > PreviusFrameCount)
            {
                ApplyRigidZoneSplitReleases(
                    PreviusFrameCount + 1,
                    newFrameCount,
                    AnyBeam,
                    beamM2StartRelease,
                    beamM3StartRelease,
                    beamMinMinorInertia,
                    beamPlusMinorInertia,
                    beamPlusMajorInertia,
                    MinClearMajorLength);
            }
        }

        /// <summary>
        /// The loop stops before Parts, so only the Parts - 1 interior division points are
        /// recorded; the J end is never stored. No frames or loads are changed.
        /// </summary>
        public static void DivideBeamSEC(int AnyBeam, int Parts, double[] PartLength)
        {
            System.Windows.Forms.Form DummyForm3 = MainForm.TryGetMainForm();
            int Ijoint = StructuralModelAnalysisBridge.GetFrameFirstJoint(AnyBeam);
            int Jjoint = StructuralModelAnalysisBridge.GetFrameSecondJoint(AnyBeam);
            double Xiback = StructuralModelAnalysisBridge.GetX(Ijoint);
            double Yiback = StructuralModelAnalysisBridge.GetY(Ijoint);
            double Ziback = StructuralModelAnalysisBridge.GetZ(Ijoint);
            double Xjback = StructuralModelAnalysisBridge.GetX(Jjoint);
            double Yjback = StructuralModelAnalysisBridge.GetY(Jjoint);
            double Zjback = StructuralModelAnalysisBridge.GetZ(Jjoint);

            double BeamLength = StructuralModelAnalysisBridge.GetFrameLength(AnyBeam);
            double CosX = (Xjback - Xiback) / BeamLength;
            double CosY = (Yjback - Yiback) / BeamLength;
            double CosZ = (Zjback - Ziback) / BeamLength;

            double Xii = Xiback;
            double Yii = Yiback;
            double Zii = Ziback;

            double SynchronizedPartLength = 0;

            for (int i = 1; i < Parts; i++)
            {
                SynchronizedPartLength = Math.Round(PartLength[i], 15);

                double Xj = Xii + SynchronizedPartLength * CosX;
                double Yj = Yii + SynchronizedPartLength * CosY;
                double Zj = Zii + SynchronizedPartLength * CosZ;

                // Points are rounded to 11 decimals before the same 3-decimal snap that DivideBeam
                // uses.
                Xj = Math.Round(Xj, 11);
                Yj = Math.Round(Yj, 11);
                Zj = Math.Round(Zj, 11);

                if (Math.Round(Xj, 9) == Math.Round(Xj, 3)) { Xj = Math.Round(Xj, 3); }
                if (Math.Round(Yj, 9) == Math.Round(Yj, 3)) { Yj = Math.Round(Yj, 3); }
                if (Math.Round(Zj, 9) == Math.Round(Zj, 3)) { Zj = Math.Round(Zj, 3); }

                bool found = false;
                // JointSEC is 1-based, and Number is the count of stored points. A match needs
                // every axis within 0.01, which is a box test, not a distance test.
                for (int jju = 1; jju <= JointSEC.Number; jju++)
                {
                    if (Math.Abs(JointSEC.XReal[jju] - Xj) <= 0.01 & Math.Abs(JointSEC.YReal[jju] - Yj) <= 0.01 & Math.Abs(JointSEC.ZReal[jju] - Zj) <= 0.01)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    // When no stored point matches, a model joint in the same box is recorded
                    // using the joint's own coordinates rather than the computed ones.
                    for (int u = 1; u <= StructuralModelAnalysisBridge.GetJointCount(); u++)
                    {
                        if (Math.Abs(StructuralModelAnalysisBridge.GetX(u) - Xj) <= 0.01 & Math.Abs(StructuralModelAnalysisBridge.GetY(u) - Yj) <= 0.01 & Math.Abs(StructuralModelAnalysisBridge.GetZ(u) - Zj) <= 0.01)
                        {
                            JointSEC.Number++;
                            JointSEC.XReal[JointSEC.Number] = StructuralModelAnalysisBridge.GetX(u);
                            JointSEC.YReal[JointSEC.Number] = StructuralModelAnalysisBridge.GetY(u);
                            JointSEC.ZReal[JointSEC.Number] = StructuralModelAnalysisBridge.GetZ(u);
                            JointSEC.Frame[JointSEC.Number] = AnyBeam;
                            found = true;
                            break;
                        }
                    }
                }
                if (!found)
                {
                    // With no match anywhere, the computed point is stored and tagged with the
                    // frame it came from.
                    JointSEC.Number++;
                    JointSEC.XReal[JointSEC.Number] = Xj;
                    JointSEC.YReal[JointSEC.Number] = Yj;
                    JointSEC.ZReal[JointSEC.Number] = Zj;
                    JointSEC.Frame[JointSEC.Number] = AnyBeam;
                }
                // The next point is built from the computed point, not from any matched joint, so
                // snapping to a joint does not shift the later points.
                Xii = Xj;
                Yii = Yj;
                Zii = Zj;
            }
        }


    }
}
