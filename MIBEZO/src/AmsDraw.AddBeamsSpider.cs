/*
 * Draws a new frame between two 3D points and, when the state argument is 0, splits it wherever it
 * crosses existing frames or shell edges. In state 0 it first stops if the segment duplicates an
 * existing frame in either direction. It then cuts each crossed frame at the crossing into two
 * frames that share a joint, and collects each reported crossing together with its distance from
 * the start. These points are sorted by distance, thinned of duplicates and closed with the end
 * point, and one new frame is built between each consecutive pair, reusing joints found within
 * 0.01 or creating them. If exactly one frame was added, loads, releases and assignments are
 * copied to it from the frame given by AnyBeam, and in state 0 MakeAllSurfaceFrames runs last.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// With the spider drawing method, this routine finds the beams and divides them so that they pass through the given point
        /// </summary>
        /// 
        /// <param name="hala">
        /// State: 0: Drawing Start
        /// </param>
        public static void addbeams00(int hala, int AnyBeam, double FirstX, double FirstY, double FirstZ, double SecondX, double SecondY, double SecondZ, int FrameSection, double FrameRotateAngel, int FrameSecondary)
        {
            // Segments of length 0.01 or less are dropped before anything is read or changed, so
            // no zero-length frame is ever made.
            if (Length3D(FirstX, FirstY, FirstZ, SecondX, SecondY, SecondZ) <= 0.01) { return; }
            var mainForm = MainForm.TryGetMainForm();

            //   محاسبات اولیه برای بدست آوردن مختصات گره شروع و پایان المان
            //  Initial calculations to get the start and end node coordinates of the element

            if (hala == 0)
            {
                // Only in state 0, every existing frame is scanned, and the method stops without
                // changes if one already joins the two points within 0.01 per axis. The & operator
                // evaluates every comparison, but the outcome equals that of &&.
                var legacyExactFrameCount = StructuralModelAnalysisBridge.GetFrameCount();
                for (var arbitraryFrameIndex = 1; arbitraryFrameIndex <= legacyExactFrameCount; arbitraryFrameIndex++)
                {
                    if (Math.Abs(StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameFirstJoint(arbitraryFrameIndex)) - FirstX) < 0.01 &
                        Math.Abs(StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameFirstJoint(arbitraryFrameIndex)) - FirstY) < 0.01 &
                        Math.Abs(StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameFirstJoint(arbitraryFrameIndex)) - FirstZ) < 0.01)
                    {
                        if (Math.Abs(StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(arbitraryFrameIndex)) - SecondX) < 0.01 &
                            Math.Abs(StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(arbitraryFrameIndex)) - SecondY) < 0.01 &
                            Math.Abs(StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(arbitraryFrameIndex)) - SecondZ) < 0.01)
                        {
                            return;
                        }
                    }
                    // Reversed match: a frame drawn from Second to First also counts as a
                    // duplicate.
                    if (Math.Abs(StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameFirstJoint(arbitraryFrameIndex)) - SecondX) < 0.01 &
                        Math.Abs(StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameFirstJoint(arbitraryFrameIndex)) - SecondY) < 0.01 &
                        Math.Abs(StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameFirstJoint(arbitraryFrameIndex)) - SecondZ) < 0.01)
                    {
                        if (Math.Abs(StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(arbitraryFrameIndex)) - FirstX) < 0.01 &
                            Math.Abs(StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(arbitraryFrameIndex)) - FirstY) < 0.01 &
                            Math.Abs(StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(arbitraryFrameIndex)) - FirstZ) < 0.01)
                        {
                            return;
                        }
                    }
                }
            }
            // Endpoints are rounded to the class-wide rounding precision, and all later tolerance
            // checks and stored points use these rounded values; the duplicate check above used
            // the raw inputs.
            double X00 = Math.Round(FirstX, rounding), Y00 = Math.Round(FirstY, rounding), Z00 = Math.Round(FirstZ, rounding), X11 = Math.Round(SecondX, rounding), Y11 = Math.Round(SecondY, rounding), Z11 = Math.Round(SecondZ, rounding);
            // The story and support values are passed unchanged to every joint created here; JLoad
            // flags whether an existing joint was found, and LN33 holds the chosen joint index.
            int JLoad = 0, LN33 = 0, Rstory = 1, Rbase = 1, Restrained = 1, Support1 = 0, Support2 = 0, Support3 = 0, Support4 = 0, Support5 = 0;
            double INTERSECTIONZ2=0.00, INTERSECTIONX2 = 0.00, INTERSECTIONY2 = 0.00;

            // Copies of the rounded endpoints, passed as the second line to each intersection
            // test.
            double Xx = X00, Yy = Y00, Zz = Z00, Xy = X11, Yy2 = Y11, Zy2 = Z11, PPoint = 1;

            // Candidate split points: slot 1 is the start with distance 0, each reported crossing
            // is appended at PPoint, and LZL1 holds its distance from the start, while slot 0
            // stays zero. With 100 slots, at most 98 crossings fit before an index beyond the
            // array raises IndexOutOfRangeException.
            double[] LZX1 = new double[100], LZY1 = new double[100], LZZ1 = new double[100], LZL1 = new double[100];
            LZX1[(int)PPoint] = X00; LZY1[(int)PPoint] = Y00; LZZ1[(int)PPoint] = Z00; LZL1[(int)PPoint] = 0.00;
            double L11=1;
            // L0000 is captured before any frame is added, so frames created by cutting below are
            // not scanned again, and the final block compares against it to tell whether exactly
            // one frame was added.
            int L0000 = StructuralModelAnalysisBridge.GetFrameCount(), A01 = 0;

            // finding the intersection point of each of the previous stylus with the new stylus
            if (hala == 0)
            {
                // For each pre-existing frame, its line is intersected with the new segment; a hit
                // is recorded as a split point of the new beam, and unless it lies on one of this
                // frame's ends, the frame is cut there in two.
                for (var fi = 1; fi <= L0000; fi++)
                {
                    var jointNo = StructuralModelAnalysisBridge.GetFrameFirstJoint(fi);
                    var X0 = StructuralModelAnalysisBridge.GetX(jointNo);
                    var Y0 = StructuralModelAnalysisBridge.GetY(jointNo);
                    var Z0 = StructuralModelAnalysisBridge.GetZ(jointNo);
                    jointNo = StructuralModelAnalysisBridge.GetFrameSecondJoint(fi);
                    var X1 = StructuralModelAnalysisBridge.GetX(jointNo);
                    var Y1 = StructuralModelAnalysisBridge.GetY(jointNo);
                    var Z1 = StructuralModelAnalysisBridge.GetZ(jointNo);
                    // When the existing frame is vertical in plan (same X and Y at both ends), the
                    // flag is set for this one call and reset right after, so it never affects
                    // later intersection tests.
                    if (X0 == X1 & Y0 == Y1) FromColumnBeamIntersection = 1; // control of stylus columns (Z based on the floor height)
                    TwoLinesIntersection3D(1,X0, Y0, Z0, X1, Y1, Z1, Xx, Yy, Zz, Xy, Yy2, Zy2);
                    FromColumnBeamIntersection = 0; //Deactivating stylus column control
                    // TwoLinesIntersection3D reports through shared fields: INTERSECTION is read
                    // as the hit flag and Xdouble, Ydouble, Zdouble as the point, so they are read
                    // before the next call overwrites them.
                    if (INTERSECTION == 1)//If the intersection between the pens is equal to one
                    {
                        // The point is recorded before the endpoint checks below, so a crossing at
                        // an existing frame's end still becomes a split point of the new beam even
                        // though that frame is not cut.
                        PPoint = PPoint + 1;
                        INTERSECTIONX2 = Math.Round(Xdouble, rounding);
                        INTERSECTIONY2 = Math.Round(Ydouble, rounding);
                        INTERSECTIONZ2 = Math.Round(Zdouble, rounding);
                        LZX1[(int)PPoint] = INTERSECTIONX2; LZY1[(int)PPoint] = INTERSECTIONY2; LZZ1[(int)PPoint] = INTERSECTIONZ2;
                        LZL1[(int)PPoint] = Math.Sqrt(Math.Pow(INTERSECTIONX2 - X00, 2) + Math.Pow(INTERSECTIONY2 - Y00, 2) + Math.Pow(INTERSECTIONZ2 - Z00, 2));
                        //  إذا كانت نقطة التقاطع الجديدة هي نقطة تقاطع أو موقع نقطة نهاية لقلم موجود من قبل، يتم تخطيها
                        //  If the new intersection point is an intersection or existing pen endpoint location, skip it.
                        L11 = 0.00;
                        // L11 becomes 1 when the point lies within 0.01 of either end of frame fi,
                        // where cutting would leave a zero-length piece.
                        if (Math.Abs(INTERSECTIONX2 - X0) <= 0.01 & Math.Abs(INTERSECTIONY2 - Y0) <= 0.01 & Math.Abs(INTERSECTIONZ2 - Z0) <= 0.01) L11 = 1.00;
                        if (Math.Abs(INTERSECTIONX2 - X1) <= 0.01 & Math.Abs(INTERSECTIONY2 - Y1) <= 0.01 & Math.Abs(INTERSECTIONZ2 - Z1) <= 0.01) L11 = 1.00;
                        if (Math.Abs(INTERSECTIONX2 - Xx) <= 0.01 & Math.Abs(INTERSECTIONY2 - Yy) <= 0.01 & Math.Abs(INTERSECTIONZ2 - Zz) <= 0.01 & (Math.Abs(INTERSECTIONX2 - X0) <= 0.01 & Math.Abs(INTERSECTIONY2 - Y0) <= 0.01 & Math.Abs(INTERSECTIONZ2 - Z0) <= 0.01)) L11 = 1.00;
                        if (Math.Abs(INTERSECTIONX2 - Xx) <= 0.01 & Math.Abs(INTERSECTIONY2 - Yy) <= 0.01 & Math.Abs(INTERSECTIONZ2 - Zz) <= 0.01 & (Math.Abs(INTERSECTIONX2 - X1) <= 0.01 & Math.Abs(INTERSECTIONY2 - Y1) <= 0.01 & Math.Abs(INTERSECTIONZ2 - Z1) <= 0.01)) L11 = 1.00;
                        if (Math.Abs(INTERSECTIONX2 - Xy) <= 0.01 & Math.Abs(INTERSECTIONY2 - Yy2) <= 0.01 & Math.Abs(INTERSECTIONZ2 - Zy2) <= 0.01 & (Math.Abs(INTERSECTIONX2 - X0) <= 0.01 & Math.Abs(INTERSECTIONY2 - Y0) <= 0.01 & Math.Abs(INTERSECTIONZ2 - Z0) <= 0.01)) L11 = 1.00;
                        if (Math.Abs(INTERSECTIONX2 - Xy) <= 0.01 & Math.Abs(INTERSECTIONY2 - Yy2) <= 0.01 & Math.Abs(INTERSECTIONZ2 - Zy2) <= 0.01 & (Math.Abs(INTERSECTIONX2 - X1) <= 0.01 & Math.Abs(INTERSECTIONY2 - Y1) <= 0.01 & Math.Abs(INTERSECTIONZ2 - Z1) <= 0.01)) L11 = 1.00;
                        if (L11 == 1.00) continue;
                        // إذا كانت النقطة جديدة، فابحث عن البنية في موقع مطابق للنقطة
                        // طريقة التشغيل: إذ لم يعثر على البنية يعطل الجزء الخاص بالبنية والهيكل ، وإن وجدها لا يتأثر الجزء الخاص بهما
                        // If the point is new, find the structure in a location corresponding to the point.
                        // How it works: If the structure is not found, the part of the structure and frame is disabled, and if it is found, the part of them is not affected.
                        JLoad = 0;
                        LN33 = 0;
                        // Any joint within 0.01 of the point is reused; otherwise one is created
                        // with the story defaults, and if creation fails, frame fi is left uncut.
                        for (var A700 = 1; A700 <= StructuralModelAnalysisBridge.GetJointCount(); A700++)
                        {
                            if (Math.Abs(StructuralModelAnalysisBridge.GetX(A700) - INTERSECTIONX2) <= 0.01 & Math.Abs(StructuralModelAnalysisBridge.GetY(A700) - INTERSECTIONY2) <= 0.01 & Math.Abs(StructuralModelAnalysisBridge.GetZ(A700) - INTERSECTIONZ2) <= 0.01)
                            {
                                INTERSECTIONX2 = StructuralModelAnalysisBridge.GetX(fi); INTERSECTIONY2 = StructuralModelAnalysisBridge.GetY(fi); INTERSECTIONZ2 = StructuralModelAnalysisBridge.GetZ(fi);
                                JLoad = 1;
                                LN33 = A700;
                                break;
                            }
                        }
                        if (JLoad == 0 && !StructuralModelMutationService.TryCreateJointWithStoryDefaults(INTERSECTIONX2, INTERSECTIONY2, INTERSECTIONZ2, Rstory, Rbase, Restrained, Support1, Support2, Support3, out LN33)) continue;
                        DeleteJaezFromBeam(fi);
                        DeleteAamoodFromBeam(fi);
                        // A11 runs from the crossing joint to fi's old second joint, read here
                        // before fi is shortened below, since afterwards fi's second joint is the
                        // crossing joint. Example: fi from joint 5 at (0,0,0) to joint 8 at
                        // (0,6,0), crossing at (0,2,0) on joint 12, gives A11 as 12 to 8 and fi as
                        // 5 to 12.
                        if (!StructuralModelMutationService.TryBeginFrame(LN33, StructuralModelAnalysisBridge.GetFrameSecondJoint(fi), out var A11)) continue;

                        // A11 takes over fi's section, rotation, both ends' releases, stiffness
                        // modifiers and secondary flag, copied one by one.
                        StructuralModelAnalysisBridge.SetFrameFirstJoint(A11, LN33);
                        StructuralModelAnalysisBridge.SetFrameSecondJoint(A11, StructuralModelAnalysisBridge.GetFrameSecondJoint(fi));
                        StructuralModelAnalysisBridge.SetFrameRotateAngle(A11, StructuralModelAnalysisBridge.GetFrameRotateAngle(fi));
                        StructuralModelAnalysisBridge.SetFrameSection(A11, StructuralModelAnalysisBridge.GetFrameSection(fi));
                        StructuralModelAnalysisBridge.SetFrameReleaseAxialI(A11, StructuralModelAnalysisBridge.GetFrameReleaseAxialI(fi));
                        StructuralModelAnalysisBridge.SetFrameReleaseShear2I(A11, StructuralModelAnalysisBridge.GetFrameReleaseShear2I(fi));
                        StructuralModelAnalysisBridge.SetFrameReleaseShear3I(A11, StructuralModelAnalysisBridge.GetFrameReleaseShear3I(fi));
                        StructuralModelAnalysisBridge.SetFrameReleaseTorsionI(A11, StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(fi));
                        StructuralModelAnalysisBridge.SetFrameReleaseMoment22I(A11, StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(fi));
                        StructuralModelAnalysisBridge.SetFrameReleaseMoment33I(A11, StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(fi));
                        StructuralModelAnalysisBridge.SetFrameReleaseAxialJ(A11, StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(fi));
                        StructuralModelAnalysisBridge.SetFrameReleaseShear2J(A11, StructuralModelAnalysisBridge.GetFrameReleaseShear2J(fi));
                        StructuralModelAnalysisBridge.SetFrameReleaseShear3J(A11, StructuralModelAnalysisBridge.GetFrameReleaseShear3J(fi));
                        StructuralModelAnalysisBridge.SetFrameReleaseTorsionJ(A11, StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(fi));
                        StructuralModelAnalysisBridge.SetFrameReleaseMoment22J(A11, StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(fi));
                        StructuralModelAnalysisBridge.SetFrameReleaseMoment33J(A11, StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(fi));
                        StructuralModelAnalysisBridge.SetFrameModifiersArea(A11, StructuralModelAnalysisBridge.GetFrameModifiersArea(fi));
                        StructuralModelAnalysisBridge.SetFrameModifiersShear2(A11, StructuralModelAnalysisBridge.GetFrameModifiersShear2(fi));
                        StructuralModelAnalysisBridge.SetFrameModifiersShear3(A11, StructuralModelAnalysisBridge.GetFrameModifiersShear3(fi));
                        StructuralModelAnalysisBridge.SetFrameModifiersTorsional(A11, StructuralModelAnalysisBridge.GetFrameModifiersTorsional(fi));
                        StructuralModelAnalysisBridge.SetFrameModifiersI2(A11, StructuralModelAnalysisBridge.GetFrameModifiersI2(fi));
                        StructuralModelAnalysisBridge.SetFrameModifiersI3(A11, StructuralModelAnalysisBridge.GetFrameModifiersI3(fi));
                        StructuralModelAnalysisBridge.SetFrameModifiersMass(A11, StructuralModelAnalysisBridge.GetFrameModifiersMass(fi));
                        StructuralModelAnalysisBridge.SetFrameModifiersWeight(A11, StructuralModelAnalysisBridge.GetFrameModifiersWeight(fi));
                        StructuralModelAnalysisBridge.SetFrameSecondary(A11, StructuralModelAnalysisBridge.GetFrameSecondary(fi));
                        // Length and legacy type come from A11's own joints: type 1 when the ends
                        // differ in Z by at most 0.001, else 2 when X and Y both match within
                        // 0.001, else 3.
                        var X001 = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameFirstJoint(A11));
                        var Y001 = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameFirstJoint(A11));
                        var Z001 = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameFirstJoint(A11));
                        var X002 = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(A11));
                        var Y002 = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(A11));
                        var Z002 = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(A11));
                        StructuralModelAnalysisBridge.SetFrameLength(A11, Length3D(X001, Y001, Z001, X002, Y002, Z002));

                        if (Math.Abs(Z001 - Z002) <= 0.001)
                        {
                            StructuralModelAnalysisBridge.SetFrameLegacyType(A11, 1);
                        }
                        else
                        {
                            if (Math.Abs(X001 - X002) <= 0.001 & Math.Abs(Y001 - Y002) <= 0.001)
                            {
                                StructuralModelAnalysisBridge.SetFrameLegacyType(A11, 2);
                            }
                            else
                            {
                                StructuralModelAnalysisBridge.SetFrameLegacyType(A11, 3);
                            }
                        }
                        // End offsets are copied unchanged from fi.
                        StructuralModelAnalysisBridge.SetFrameDeltaX1(A11, StructuralModelAnalysisBridge.GetFrameDeltaX1(fi));
                        StructuralModelAnalysisBridge.SetFrameDeltaY1(A11, StructuralModelAnalysisBridge.GetFrameDeltaY1(fi));
                        StructuralModelAnalysisBridge.SetFrameDeltaZ1(A11, StructuralModelAnalysisBridge.GetFrameDeltaZ1(fi));
                        StructuralModelAnalysisBridge.SetFrameDeltaX2(A11, StructuralModelAnalysisBridge.GetFrameDeltaX2(fi));
                        StructuralModelAnalysisBridge.SetFrameDeltaY2(A11, StructuralModelAnalysisBridge.GetFrameDeltaY2(fi));
                        StructuralModelAnalysisBridge.SetFrameDeltaZ2(A11, StructuralModelAnalysisBridge.GetFrameDeltaZ2(fi));
                        // A11's local axes are computed before fi is changed; fi is then shortened
                        // to end at the crossing joint and its axes recomputed.
                        CalculateFrameLocalAxis(A11, 0);
                        StructuralModelAnalysisBridge.SetFrameSecondJoint(fi, LN33);
                        CalculateFrameLocalAxis(fi, 0);
                        // fi's loads are cleared and none are copied to A11, so neither piece
                        // keeps the loads the whole frame carried.
                        StructuralModelAnalysisBridge.ClearFrameLoads(fi);
                        // fi's length and type are recomputed from its new end joints by the same
                        // rule used for A11.
                        X001 = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameFirstJoint(fi));
                        Y001 = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameFirstJoint(fi));
                        Z001 = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameFirstJoint(fi));
                        X002 = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(fi));
                        Y002 = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(fi));
                        Z002 = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(fi));
                        StructuralModelAnalysisBridge.SetFrameLength(fi, Length3D(X001, Y001, Z001, X002, Y002, Z002));

                        if (Math.Abs(Z001 - Z002) <= 0.001)
                        {
                            StructuralModelAnalysisBridge.SetFrameLegacyType(fi, 1);

                        }
                        else
                        {
                            if (Math.Abs(X001 - X002) <= 0.001 & Math.Abs(Y001 - Y002) <= 0.001)
                            {
                                StructuralModelAnalysisBridge.SetFrameLegacyType(fi, 2);

                            }
                            else
                            {
                                StructuralModelAnalysisBridge.SetFrameLegacyType(fi, 3);
                            }

                        }

                        // Both pieces are registered as connected at the crossing joint and then
                        // committed, A11 first.
                        StructuralModelMutationService.RegisterFrameConnection(LN33, A11);
                        StructuralModelMutationService.RegisterFrameConnection(LN33, fi);
                        StructuralModelMutationService.CommitFrame(A11);
                        StructuralModelMutationService.CommitFrame(fi);
                    }
                }
                // Shell edges are only tested, not cut: each edge runs from point A77 to the next,
                // and the last point wraps to point 1, so a shell with 4 points gives edges 1-2,
                // 2-3, 3-4 and 4-1. A crossing adds a split point, so the new beam gets a joint on
                // that edge.
                for (var shellIndex = 1; shellIndex <= StructuralModelAnalysisBridge.GetShellCount(); shellIndex++)
                {
                    for (var A77 = 1; A77 <= StructuralModelAnalysisBridge.GetShellPointNumbers(shellIndex); A77++)
                    {
                        A01 = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, A77);
                        var X71 = StructuralModelAnalysisBridge.GetX(A01);
                        var Y71 = StructuralModelAnalysisBridge.GetY(A01);
                        var Z71 = StructuralModelAnalysisBridge.GetZ(A01);
                        if (A77 != StructuralModelAnalysisBridge.GetShellPointNumbers(shellIndex))
                        {
                            A01 = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, A77 + 1);
                        }
                        else
                        {
                            A01 = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, 1);
                        }
                        var X72 = StructuralModelAnalysisBridge.GetX(A01);
                        var Y72 = StructuralModelAnalysisBridge.GetY(A01);
                        var Z72 = StructuralModelAnalysisBridge.GetZ(A01);
                        TwoLinesIntersection3D(1,X71, Y71, Z71, X72, Y72, Z72, Xx, Yy, Zz, Xy, Yy2, Zy2);
                        if (INTERSECTION == 1)
                        {
                            PPoint = PPoint + 1;
                            INTERSECTIONX2 = Math.Round(Xdouble, rounding);
                            INTERSECTIONY2 = Math.Round(Ydouble, rounding);
                            INTERSECTIONZ2 = Math.Round(Zdouble, rounding);
                            LZX1[(int)PPoint] = INTERSECTIONX2; LZY1[(int)PPoint] = INTERSECTIONY2; LZZ1[(int)PPoint] = INTERSECTIONZ2;
                            LZL1[(int)PPoint] = Math.Sqrt(Math.Pow(INTERSECTIONX2 - X00, 2) + Math.Pow(INTERSECTIONY2 - Y00, 2) + Math.Pow(INTERSECTIONZ2 - Z00, 2));
                        }
                    }
                }
            }

            // Fa34 holds indices 0..PPoint and A101 orders them by distance from the start; LINQ
            // orderby is stable, so equal distances keep index order. Index 0 holds zero data with
            // distance 0 and is dropped below, as is index 1, the start.
            var Fa34 = new int[(int)PPoint + 1];
            for (var i = 1; i <= (int)PPoint; i++) Fa34[i] = i;
            var A101 = (from x in Fa34 orderby LZL1[x] select x).ToList();
            var AXX1 = new double[100];
            var AYY1 = new double[100];
            var AZZ1 = new double[100];
            // AXX1..AZZ1 hold the accepted chain of points, with slot 1 as the start; APPoint
            // counts the filled slots.
            var APPoint = 1.00;
            AXX1[(int)APPoint] = X00; AYY1[(int)APPoint] = Y00; AZZ1[(int)APPoint] = Z00;
            // A candidate is dropped when it lies within 0.01 of the end, within 0.01 of the
            // start, or within 0.01 per axis of a point already accepted. Example: start (0,0,0),
            // end (10,0,0) and crossings at x=7, x=4 and again x=7 sort to 4, 7, 7; x=4 and the
            // first x=7 are kept, and the second x=7 is dropped.
            for (var ppp1 = 0; ppp1 <= (int)PPoint; ppp1++)
            {
                var AAA = A101[ppp1];
                var A11 = 0.00;
                var A13 = Math.Sqrt(Math.Pow(X11 - LZX1[AAA], 2) + Math.Pow(Y11 - LZY1[AAA], 2) + Math.Pow(Z11 - LZZ1[AAA], 2));
                if (A13 <= 0.01) A11 = 1.00;
                if (LZL1[AAA] <= 0.01) A11 = 1.00;
                for (var ii1 = 1; ii1 <= APPoint; ii1++)
                {
                    if (Math.Abs(AXX1[ii1] - LZX1[AAA]) <= 0.01 & Math.Abs(AYY1[ii1] - LZY1[AAA]) <= 0.01 & Math.Abs(AZZ1[ii1] - LZZ1[AAA]) <= 0.01)
                    {
                        A11 = 1;
                        break;
                    }
                }

                if (A11 == 0)
                {
                    APPoint = APPoint + 1;
                    AXX1[(int)APPoint] = LZX1[AAA]; AYY1[(int)APPoint] = LZY1[AAA]; AZZ1[(int)APPoint] = LZZ1[AAA];
                }
            }
            // The end point closes the chain and PPoint now counts chain points, so the example
            // gives (0), (4), (7), (10) and three pieces.
            APPoint = APPoint + 1;
            AXX1[(int)APPoint] = X11; AYY1[(int)APPoint] = Y11; AZZ1[(int)APPoint] = Z11;
            PPoint = APPoint;
            var ii4 = 1.00;
            // Each pass builds one piece between chain points ii4 and ii4+1. When a joint or the
            // frame cannot be created, ii4 advances and that interval gets no frame. With a state
            // other than 0, the chain is only start and end, so a single frame is made.
            while(ii4 < PPoint)
            {
                var XX1 = AXX1[(int)ii4];
                var YY1 = AYY1[(int)ii4];
                var ZZ1 = AZZ1[(int)ii4];
                JLoad = 0;
                for (var A700 = 1; A700 <= StructuralModelAnalysisBridge.GetJointCount(); A700++)
                {
                    if (Math.Abs(StructuralModelAnalysisBridge.GetX(A700) - XX1) <= 0.01 & Math.Abs(StructuralModelAnalysisBridge.GetY(A700) - YY1) <= 0.01 & Math.Abs(StructuralModelAnalysisBridge.GetZ(A700) - ZZ1) <= 0.01)
                    {
                        JLoad = 1;
                        LN33 = A700;
                        // The matched joint's stored coordinates replace the chain point, which
                        // may differ by up to 0.01 per axis.
                        XX1 = StructuralModelAnalysisBridge.GetX(LN33);
                        YY1 = StructuralModelAnalysisBridge.GetY(LN33);
                        ZZ1 = StructuralModelAnalysisBridge.GetZ(LN33);
                        break;
                    }
                }

                if (JLoad == 0 && !StructuralModelMutationService.TryCreateJointWithStoryDefaults(XX1, YY1, ZZ1, Rstory, Rbase, Restrained, Support1, Support2, Support3, out LN33))
                {
                    ii4 = ii4 + 1.00;
                    continue;
                }
                // The piece's end joint is found or created the same way, from the next chain
                // point.
                XX1 = AXX1[(int)(ii4 + 1)];
                YY1 = AYY1[(int)(ii4 + 1)];
                ZZ1 = AZZ1[(int)(ii4 + 1)];
                JLoad = 0;
                int LN331 = 0;
                for (var A700 = 1; A700 <= StructuralModelAnalysisBridge.GetJointCount(); A700++)
                {
                    if (Math.Abs(StructuralModelAnalysisBridge.GetX(A700) - XX1) <= 0.01 & Math.Abs(StructuralModelAnalysisBridge.GetY(A700) - YY1) <= 0.01 & Math.Abs(StructuralModelAnalysisBridge.GetZ(A700) - ZZ1) <= 0.01)
                    {
                        JLoad = 1;
                        LN331 = A700;
                        XX1 = StructuralModelAnalysisBridge.GetX(LN331);
                        YY1 = StructuralModelAnalysisBridge.GetY(LN331);
                        ZZ1 = StructuralModelAnalysisBridge.GetZ(LN331);
                        break;
                    }
                }

                if (JLoad == 0 && !StructuralModelMutationService.TryCreateJointWithStoryDefaults(XX1, YY1, ZZ1, Rstory, Rbase, Restrained, Support1, Support2, Support3, out LN331))
                {
                    ii4 = ii4 + 1.00;
                    continue;
                }

                if (!StructuralModelMutationService.TryBeginFrame(LN33, LN331, out var A11))
                {
                    ii4 = ii4 + 1.00;
                    continue;
                }

                StructuralModelAnalysisBridge.SetFrameFirstJoint(A11, LN33);
                StructuralModelAnalysisBridge.SetFrameSecondJoint(A11, LN331);
                var X0 = StructuralModelAnalysisBridge.GetX(LN33);
                var Y0 = StructuralModelAnalysisBridge.GetY(LN33);
                var Z0 = StructuralModelAnalysisBridge.GetZ(LN33);
                var X1 = StructuralModelAnalysisBridge.GetX(LN331);
                var Y1 = StructuralModelAnalysisBridge.GetY(LN331);
                var Z1 = StructuralModelAnalysisBridge.GetZ(LN331);
                StructuralModelAnalysisBridge.SetFrameLength(A11, Length3D(X0, Y0, Z0, X1, Y1, Z1));

                // Same type rule as for cut frames, except that the Z test here is strict (<
                // 0.001).
                if (Math.Abs(Z0 - Z1) < 0.001)
                {
                    StructuralModelAnalysisBridge.SetFrameLegacyType(A11, 1);
                }
                else
                {
                    if (Math.Abs(X0 - X1) <= 0.001 & Math.Abs(Y0 - Y1) <= 0.001)
                    {
                        StructuralModelAnalysisBridge.SetFrameLegacyType(A11, 2);
                    }
                    else
                    {
                        StructuralModelAnalysisBridge.SetFrameLegacyType(A11, 3);
                    }
                }
                // Output stations for the frame type, so the results have stations along the piece.
                StructuralModelAnalysisBridge.ApplyFrameStationsDefaultsForType(A11, StructuralModelAnalysisBridge.GetFrameType(A11));

                // Offsets start at zero; section, secondary flag and rotation come from the
                // arguments, not from an existing frame.
                StructuralModelAnalysisBridge.SetFrameDeltaX1(A11, 0.00);
                StructuralModelAnalysisBridge.SetFrameDeltaY1(A11, 0.00);
                StructuralModelAnalysisBridge.SetFrameDeltaZ1(A11, 0.00);
                StructuralModelAnalysisBridge.SetFrameDeltaX2(A11, 0.00);
                StructuralModelAnalysisBridge.SetFrameDeltaY2(A11, 0.00);
                StructuralModelAnalysisBridge.SetFrameDeltaZ2(A11, 0.00);
                StructuralModelAnalysisBridge.SetFrameSection(A11, FrameSection);
                StructuralModelAnalysisBridge.SetFrameSecondary(A11, FrameSecondary);
                StructuralModelAnalysisBridge.SetFrameRotateAngle(A11, FrameRotateAngel);
                // allL is the current last frame index, taken as the frame just begun; the
                // connection registration, the local-axis call and the commit below all address
                // the frame by this last index rather than by A11.
                var allL = StructuralModelAnalysisBridge.GetFrameCount();
                StructuralModelMutationService.RegisterFrameConnection(StructuralModelAnalysisBridge.GetFrameFirstJoint(allL), allL);
                StructuralModelMutationService.RegisterFrameConnection(StructuralModelAnalysisBridge.GetFrameSecondJoint(allL), allL);
                // Every release at both ends is set to -1.00; when the final block runs, it copies
                // releases from frame AnyBeam onto the new frame.
                StructuralModelAnalysisBridge.SetFrameReleaseAxialI(A11, -1.00);
                StructuralModelAnalysisBridge.SetFrameReleaseShear2I(A11, -1.00);
                StructuralModelAnalysisBridge.SetFrameReleaseShear3I(A11, -1.00);
                StructuralModelAnalysisBridge.SetFrameReleaseTorsionI(A11, -1.00);
                StructuralModelAnalysisBridge.SetFrameReleaseMoment22I(A11, -1.00);
                StructuralModelAnalysisBridge.SetFrameReleaseMoment33I(A11, -1.00);
                StructuralModelAnalysisBridge.SetFrameReleaseAxialJ(A11, -1.00);
                StructuralModelAnalysisBridge.SetFrameReleaseShear2J(A11, -1.00);
                StructuralModelAnalysisBridge.SetFrameReleaseShear3J(A11, -1.00);
                StructuralModelAnalysisBridge.SetFrameReleaseTorsionJ(A11, -1.00);
                StructuralModelAnalysisBridge.SetFrameReleaseMoment22J(A11, -1.00);
                StructuralModelAnalysisBridge.SetFrameReleaseMoment33J(A11, -1.00);
                // Stiffness modifiers are read from section FrameSection, looked up separately for
                // each of the eight values; when the section is not found or is null, the modifier
                // is set to 0.
                StructuralModelAnalysisBridge.SetFrameModifiersArea(A11, SectionStoreAccess.TryGetSection(FrameSection, out var section170) && section170 != null ? section170.Modifiers.Area : 0D);
                StructuralModelAnalysisBridge.SetFrameModifiersShear2(A11, SectionStoreAccess.TryGetSection(FrameSection, out var section171) && section171 != null ? section171.Modifiers.Shear2 : 0D);
                StructuralModelAnalysisBridge.SetFrameModifiersShear3(A11, SectionStoreAccess.TryGetSection(FrameSection, out var section172) && section172 != null ? section172.Modifiers.Shear3 : 0D);
                StructuralModelAnalysisBridge.SetFrameModifiersTorsional(A11, SectionStoreAccess.TryGetSection(FrameSection, out var section173) && section173 != null ? section173.Modifiers.Torsional : 0D);
                StructuralModelAnalysisBridge.SetFrameModifiersI2(A11, SectionStoreAccess.TryGetSection(FrameSection, out var section174) && section174 != null ? section174.Modifiers.I2 : 0D);
                StructuralModelAnalysisBridge.SetFrameModifiersI3(A11, SectionStoreAccess.TryGetSection(FrameSection, out var section175) && section175 != null ? section175.Modifiers.I3 : 0D);
                StructuralModelAnalysisBridge.SetFrameModifiersMass(A11, SectionStoreAccess.TryGetSection(FrameSection, out var section176) && section176 != null ? section176.Modifiers.Mass : 0D);
                StructuralModelAnalysisBridge.SetFrameModifiersWeight(A11, SectionStoreAccess.TryGetSection(FrameSection, out var section177) && section177 != null ? section177.Modifiers.Weight : 0D);
                CalculateFrameLocalAxis(StructuralModelAnalysisBridge.GetFrameCount(), 0);
                StructuralModelMutationService.CommitFrame(StructuralModelAnalysisBridge.GetFrameCount());
                ii4 = ii4 + 1.00;
            }
            //  هنا  تتم عملية للمحافظة على نفس مجموعات الأحمال والتحرر الموجود في قلم غير منقسم
            //  A process takes place here to preserve the same load and release sets as in an undivided pen!
            if ((AnyBeam != 0) & (StructuralModelAnalysisBridge.GetFrameCount() == L0000 + 1))
            {
                // The last frame is the single piece just built; after the copies, it is committed
                // again so the copied data is included.
                var newFrameIndex = StructuralModelAnalysisBridge.GetFrameCount();
                CopyFrameLoadsFromLegacy(newFrameIndex, AnyBeam);
                CopyFrameReleasesFromLegacy(newFrameIndex, AnyBeam, false);
                CopyFrameAssignmentsFromLegacy(newFrameIndex, AnyBeam);
                StructuralModelMutationService.CommitFrame(newFrameIndex);
            }

            // Runs only in state 0, after every cut frame and new piece has been committed.
            if (hala == 0) MakeAllSurfaceFrames();
        }
    }
}
