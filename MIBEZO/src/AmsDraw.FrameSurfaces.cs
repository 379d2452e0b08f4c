/*
 * Builds the drawable surfaces of one frame member by sweeping its cross-section outline from one
 * end joint to the other. Section sizes come from SectionStoreAccess, and end positions come from
 * StructuralModelAnalysisBridge as joint coordinates plus the member's end offsets. The section's
 * Designation string chooses one outline builder. Each builder first works out corner points at
 * both ends in 1-based local arrays. It then claims surface slots with
 * LegacySurfaceFrameAllocator.TryAllocateNext and fills the shared SurfaceFrame arrays with closed
 * polygons, a Type code and the owning frame. A failed allocation ends the method at once and
 * keeps the surfaces already written.
 */
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using System;

namespace MIBEZO {
    public partial class AmsDraw {
        /// <summary>
        /// The Shape checks are separate ifs, but Shape holds a single string, so at most one
        /// branch runs. An unrecognised or empty designation adds no surfaces, yet StartSurface is
        /// still written. Every branch reads the end coordinates again from the bridge rather than
        /// caching them, so the member geometry must not change while this runs.
        /// </summary>
        public static void MakeSurfaceFrames(int SelectedFrame) {
            var mainForm = MainForm.TryGetMainForm();
            int i = SelectedFrame;
            int j;
            // b carries the Type code for the surface about to be written. Each branch assigns it
            // before every allocation that stores it, so its starting 0 is never written out.
            int b = 0;

            // This runs before any allocation, so it records the SurfaceFrame.Number counter as it
            // stands just before this frame's surfaces are added. An early return later on does
            // not undo it.
            StructuralModelAnalysisBridge.FrameResults.StartSurface[i] = SurfaceFrame.Number;
            // Shape falls back to the empty string when the lookup fails or returns null. No
            // branch below matches the empty string, so a frame whose section cannot be found
            // produces no surfaces.
            string Shape = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(SelectedFrame), out var resolvedSection) && resolvedSection != null
                ? resolvedSection.Designation
                : string.Empty;
            // Depth comes from the section's D field. When D is zero, the next line tries HT
            // instead. If the section is missing, both stay 0, and every depth-based offset
            // collapses onto the member axis.
            double FrameD = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(SelectedFrame), out var resolvedHeight) && resolvedHeight != null
                ? resolvedHeight.D
                : 0.0;
            if (FrameD == 0) FrameD = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(SelectedFrame), out var resolvedWidth) && resolvedWidth != null ? resolvedWidth.HT : 0.0;
            // Width comes from the section's BF field, with B used instead when BF is zero. The R,
            // L and 2L builders overwrite FrameB with FrameTL, which is the section's B, before
            // using it.
            double FrameB = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(SelectedFrame), out var resolvedBF) && resolvedBF != null
                ? resolvedBF.BF
                : 0.0;
            if (FrameB == 0) FrameB = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(SelectedFrame), out var resolvedB) && resolvedB != null ? resolvedB.B : 0.0;
            // Each dimension repeats the same lookup and defaults to 0 when the section is
            // missing. The section fields map as follows: FrameTL is B, FrameTLB is BFB, FrameTtL
            // is TF, FrameTtLB is TFB, FrameTwL is TW and FrameTwLB is TWB.
            double FrameTL = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(SelectedFrame), out var resolvedB2) && resolvedB2 != null ? resolvedB2.B : 0.0;
            double FrameTLB = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(SelectedFrame), out var resolvedBFB) && resolvedBFB != null ? resolvedBFB.BFB : 0.0;
            double FrameTtL = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(SelectedFrame), out var resolvedTF) && resolvedTF != null ? resolvedTF.TF : 0.0;
            double FrameTtLB = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(SelectedFrame), out var resolvedTFB) && resolvedTFB != null ? resolvedTFB.TFB : 0.0;
            double FrameTwL = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(SelectedFrame), out var resolvedTW) && resolvedTW != null ? resolvedTW.TW : 0.0;
            double FrameTwLB = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(SelectedFrame), out var resolvedTWB) && resolvedTWB != null ? resolvedTWB.TWB : 0.0;
            // X and Y come from the section's X and Y fields. The T, W/I, L, C and double-shape
            // builders use them as distances from the member axis to outline edges. Several
            // builders overwrite them first: Y is flipped to FrameD-Y, and X is replaced by
            // -(FrameTLB/2).
            double X = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(SelectedFrame), out var resolvedX) && resolvedX != null ? resolvedX.X : 0.0;
            double Y = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(SelectedFrame), out var resolvedY) && resolvedY != null ? resolvedY.Y : 0.0;

            // The frame rotation is stored in degrees and converted here to radians; a rotation of
            // 90 gives about 1.5708. Branches then add π, negate the value, or (for R) apply
            // quarter turns before the corner corrections read it. The round CR and P builders
            // never use Alpha.
            double Alpha = (StructuralModelAnalysisBridge.GetFrameRotateAngle(SelectedFrame) * Math.PI) / 180;

            // FrameX/Y/Z hold the end the outline is built around. Frame2X/Y/Z first hold the
            // opposite end so the member direction can be computed. Inside the point loops,
            // Frame2X/Y/Z are reused for each computed corner, and FrameX/Y/Z are reloaded with
            // the far end halfway through.
            double FrameX = 0;
            double FrameY = 0;
            double FrameZ = 0;
            double Frame2X = 0;
            double Frame2Y = 0;
            double Frame2Z = 0;
            // dx/dy/dz and the two angles are recomputed in every branch from that branch's own
            // choice of which end comes first. That choice decides the sign of the width axis.
            double dx, dy, dz;
            double dxy, angle1, angle2;
            // These hold the rotation correction. CD is a corner's distance from the axis in
            // section coordinates. DL=2·CD·sin(Alpha/2) is the chord that corner travels when
            // turned by Alpha. CD1 and CD2 split that chord into width and depth parts. Corners in
            // the (+,+) and (-,-) quadrants use |width|+DRB and |depth|-DRT. Corners in the (-,+)
            // and (+,-) quadrants use |width|-DR and |depth|+DLB. This rotates the outline without
            // an explicit rotation matrix.
            double CD;
            double CD1;
            double CD2;
            double DL;
            double DR;
            double DLB;
            double DRB;
            double DRT;

            // J1 to j4 are the four corner slots of the current quadrilateral in the rectangle
            // builder. They index FrameXList, FrameYList and FrameZList.
            int J1 = 0;
            int J2 = 0;
            int j3 = 0;
            int j4 = 0;

            // Solid rectangle. Width is the section's B, and four corners are built at each end.
            // Six quadrilaterals are emitted: the two end caps first, then the four sides. This is
            // the only builder whose Alpha depends on which way the member runs.
            if (Shape == "R") {
                FrameB = FrameTL;
                // Each end point is the joint's global coordinate plus that end's offset. The same
                // sums reappear wherever an end point is needed.
                FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX1(SelectedFrame);
                FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY1(SelectedFrame);
                FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ1(SelectedFrame);
                Frame2X = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX2(SelectedFrame);
                Frame2Y = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY2(SelectedFrame);
                Frame2Z = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ2(SelectedFrame);

                // dx, dy and dz point from the second end toward the first.
                dx = FrameX - Frame2X;
                dy = FrameY - Frame2Y;
                dz = FrameZ - Frame2Z;

                // angle1 is the plan bearing of that vector, and angle2 is its elevation above
                // horizontal. Corners are placed along two unit axes square to the member. The
                // width axis is (-sin angle1, cos angle1, 0) and always lies level. The depth axis
                // is (-sin angle2·cos angle1, -sin angle2·sin angle1, cos angle2).
                dxy = Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2));
                // For a vertical member dxy is 0, so Math.Atan2(0,0) returns 0 and angle1 becomes
                // zero. angle2 is then ±π/2. The width axis becomes global Y, and the depth axis
                // runs along global X.
                angle1 = (Math.Atan2(dy, dx));
                angle2 = (Math.Atan2(dz, dxy));

                // Vertical member (same X and Y): Alpha first gains π/2. If the first end is
                // lower, another π/2 is added, giving Alpha+π. Otherwise the result is mirrored to
                // -Alpha-π. A 0° rotation therefore becomes π or -π. A zero-length member also
                // takes this path and ends in the mirrored case, because FrameZ<Frame2Z is false.
                if ((FrameX == Frame2X) && (FrameY == Frame2Y)) {
                    Alpha = Alpha + (Math.PI / 2);
                    if (FrameZ < Frame2Z) {
                        Alpha = Alpha + (Math.PI / 2);
                    }
                    else {
                        Alpha = -Alpha - (Math.PI / 2);
                    }
                }
                else if (FrameZ == Frame2Z) {
                    // Level member: the rotation keeps its sign when the first end has the smaller
                    // X and is negated when it has the larger X.
                    if (FrameX != Frame2X) {
                        if (FrameX < Frame2X) {
                            Alpha = Alpha;
                        }
                        else {
                            Alpha = -Alpha;
                        }
                    }
                    else {
                        // When X is also equal, the Y order decides instead, and the rotation is
                        // negated when the first end has the larger Y.
                        if (FrameY > Frame2Y) Alpha = -Alpha;
                    }
                }
                else {
                    // Sloped member: the rotation is negated when the first end is the higher one.
                    // Equal Z was handled by the branch above.
                    if (FrameZ < Frame2Z) {
                        Alpha = Alpha;
                    }
                    else {
                        Alpha = -Alpha;
                    }
                }
                // CD is the half-diagonal, and all four rectangle corners share it, so one set of
                // corrections serves every corner. Example: with B=D=2 and Alpha=π/2, CD≈1.414 and
                // DL=2·1.414·sin(π/4)=2.0.
                CD = Math.Sqrt(Math.Pow(FrameD / 2, 2) + Math.Pow(FrameB / 2, 2));

                // Continuing the example: CD1=(π-π/2)/2-atan2(1,1)=π/4-π/4=0, and CD2=π/2-π/2-0=0.
                CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(FrameD / 2, FrameB / 2);

                CD2 = Math.PI / 2 - Alpha - CD1;

                // At Alpha=0, DL is 0, so every correction below is 0 and the corners sit exactly
                // at ±B/2 and ±D/2.
                DL = (2 * CD * Math.Sin(Alpha / 2));

                // In the example, DR=2·cos 0=2, DLB=0, DRB=0 and DRT=2.
                DR = DL * Math.Cos(CD1);

                DLB = DL * Math.Sin(CD1);

                DRB = DL * Math.Sin(CD2);

                DRT = DL * Math.Cos(CD2);

                // The corner stores are 1-based and slot 0 stays unused. Slots 1–4 are the first
                // end, and 5–8 are the same corners at the second end.
                var FrameXList = new double[9];
                var FrameYList = new double[9];
                var FrameZList = new double[9];

                // These are reset here, but the face loop assigns all four before each use.
                J1 = 0;
                J2 = 0;
                j3 = 0;
                j4 = 0;
                int Surface = 0;
                // A level member with no net rotation is lowered by half its depth at both ends,
                // so the box hangs below the joint line instead of being centred on it. DL is
                // reused only to hold that half depth, after the corrections have already been
                // taken from it. Example: D=0.6 drops the centre 0.3 below the joints. Surface=1
                // tells the loop to apply the same drop at the second end.
                if ((FrameZ == Frame2Z) && (Alpha == 0)) {
                    DL = FrameD / 2;
                    FrameZ = FrameZ - DL;
                    Surface = 1;
                }
                // Corners 1–4 are placed around the first end. From j=5 the far end is loaded
                // (dropped again when Surface is 1), and the same four formulas repeat there. Slot
                // j and slot j+4 are therefore matching corners.
                for (j = 1; j <= 8; j++) {
                    if (j > 4) {
                        FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX2(SelectedFrame);
                        FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY2(SelectedFrame);
                        FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ2(SelectedFrame);
                        if (Surface == 1) FrameZ = FrameZ - DL;
                    }
                    // In (width, depth) terms, corner 1 is (B/2+DRB, D/2-DRT). The X, Y and Z
                    // lines expand width·widthAxis plus depth·depthAxis. With B=D=2 and Alpha=π/2
                    // it lands at (1,-1) instead of (1,1), which is a quarter turn.
                    if ((j == 1) || (j == 5)) {
                        Frame2X = FrameX - ((FrameB / 2 + DRB) * Math.Sin(angle1)) - ((FrameD / 2 - DRT) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY + ((FrameB / 2 + DRB) * Math.Cos(angle1)) - ((FrameD / 2 - DRT) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ + ((FrameD / 2 - DRT) * Math.Cos(angle2));
                    }

                    // Corner 2 is (-(B/2-DR), D/2+DLB). In the quarter-turn example this is
                    // (-(1-2), 1+0) = (1,1), the spot corner 1 held unrotated.
                    if ((j == 2) || (j == 6)) {
                        Frame2X = FrameX + ((FrameB / 2 - DR) * Math.Sin(angle1)) - ((FrameD / 2 + DLB) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY - ((FrameB / 2 - DR) * Math.Cos(angle1)) - ((FrameD / 2 + DLB) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ + ((FrameD / 2 + DLB) * Math.Cos(angle2));
                    }

                    // Corner 3 is (-(B/2+DRB), -(D/2-DRT)), the point opposite corner 1 through
                    // the axis. The example gives (-1,1).
                    if ((j == 3) || (j == 7)) {
                        Frame2X = FrameX + ((FrameB / 2 + DRB) * Math.Sin(angle1)) + ((FrameD / 2 - DRT) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY - ((FrameB / 2 + DRB) * Math.Cos(angle1)) + ((FrameD / 2 - DRT) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ - ((FrameD / 2 - DRT) * Math.Cos(angle2));
                    }

                    // Corner 4 is (B/2-DR, -(D/2+DLB)), the point opposite corner 2. The example
                    // gives (-1,-1), so all four corners have turned together.
                    if ((j == 4) || (j == 8)) {
                        Frame2X = FrameX - ((FrameB / 2 - DR) * Math.Sin(angle1)) + ((FrameD / 2 + DLB) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY + ((FrameB / 2 - DR) * Math.Cos(angle1)) + ((FrameD / 2 + DLB) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ - ((FrameD / 2 + DLB) * Math.Cos(angle2));
                    }

                    // Every corner goes to slot j, whichever formula produced it. Because each j
                    // matches exactly one of the four pairs, every slot 1–8 is filled.
                    FrameXList[j] = Frame2X;
                    FrameYList[j] = Frame2Y;
                    FrameZList[j] = Frame2Z;
                }

                // Faces 1 and 2 are the end caps (corners 1–4 and 5–8), both Type 5. Faces 3–6
                // each join one outline edge at the first end to the same edge at the second end.
                // Those edges are 4–1, 1–2, 2–3 and 3–4, and the faces get Types 1 to 4.
                for (int face = 1; face <= 6; face++) {
                    if (face == 1) {
                        b = 5;
                        J1 = 1;
                        J2 = 2;
                        j3 = 3;
                        j4 = 4;
                    }
                    if (face == 2) {
                        b = 5;
                        J1 = 5;
                        J2 = 6;
                        j3 = 7;
                        j4 = 8;
                    }
                    if (face == 3) {
                        b = 1;
                        J1 = 1;
                        J2 = 5;
                        j3 = 8;
                        j4 = 4;
                    }
                    if (face == 4) {
                        b = 2;
                        J1 = 1;
                        J2 = 5;
                        j3 = 6;
                        j4 = 2;
                    }
                    if (face == 5) {
                        b = 3;
                        J1 = 2;
                        J2 = 6;
                        j3 = 7;
                        j4 = 3;
                    }
                    if (face == 6) {
                        b = 4;
                        J1 = 4;
                        J2 = 8;
                        j3 = 7;
                        j4 = 3;
                    }

                    // This claims the next surface slot. Every write that follows addresses
                    // SurfaceFrame.Number, so the call must come first. On failure the method
                    // returns at once, and the member keeps only the faces written so far.
                    if (!MIBEZO.Core.Model.LegacySurfaceFrameAllocator.TryAllocateNext(true))
                        return;

                    // The Type code comes from b for the current face.
                    SurfaceFrame.Type[SurfaceFrame.Number] = b;
                    SurfaceFrame.XReal[SurfaceFrame.Number, 1] = FrameXList[J1];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 1] = FrameYList[J1];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 1] = FrameZList[J1];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 2] = FrameXList[J2];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 2] = FrameYList[J2];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 2] = FrameZList[J2];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 3] = FrameXList[j3];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 3] = FrameYList[j3];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 3] = FrameZList[j3];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 4] = FrameXList[j4];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 4] = FrameYList[j4];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 4] = FrameZList[j4];
                    // The fifth point repeats the first to close the quadrilateral, and
                    // PointNumbers below records that count of 5.
                    SurfaceFrame.XReal[SurfaceFrame.Number, 5] = FrameXList[J1];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 5] = FrameYList[J1];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 5] = FrameZList[J1];

                    // InFrame links each surface back to the member that produced it.
                    SurfaceFrame.InFrame[SurfaceFrame.Number] = SelectedFrame;
                    SurfaceFrame.PointNumbers[SurfaceFrame.Number] = 5;
                }
            }

            // Tee section. It has an eight-corner outline per end, two nine-point caps and eight
            // side quads: ten surfaces in all. Only Rotated33 changes the rotation here. No
            // orientation adjustment is made.
            if (Shape == "T") {
                // After the flip, Y is the distance from the axis up to the edge of width B, and
                // FrameD-Y is the distance down to the narrow tip. Example: with FrameD=300 and
                // section Y=220, Y becomes 80, so the top corners sit at +80 and the tip at -220.
                Y = FrameD - Y;
                // When Rotated33 is 1, the section is given a half turn by adding π to Alpha.
                if (SectionStoreAccess.EnsureSection(StructuralModelAnalysisBridge.GetFrameSection(SelectedFrame)).Rotated33 == 1)
                    Alpha = Alpha + Math.PI;
                int FJ1 = 0;
                int FJ2 = 0;
                int FJ3 = 0;
                int FJ4 = 0;

                // There are 17 slots, used 1-based. Slots 1–8 are the outline at the first end and
                // 9–16 the same outline at the second.
                var arrFrameX = new double[17];
                var arrFrameY = new double[17];
                var arrFrameZ = new double[17];

                // The first joint gives the starting end. The tee never swaps ends.
                FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX1(SelectedFrame);
                FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY1(SelectedFrame);
                FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ1(SelectedFrame);
                Frame2X = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX2(SelectedFrame);
                Frame2Y = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY2(SelectedFrame);
                Frame2Z = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ2(SelectedFrame);

                // The tee uses the same width and depth axes as the rectangle, with dx, dy and dz
                // pointing from the second end to the first.
                dx = FrameX - Frame2X;
                dy = FrameY - Frame2Y;
                dz = FrameZ - Frame2Z;

                dxy = Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2));
                angle1 = (Math.Atan2(dy, dx));
                angle2 = (Math.Atan2(dz, dxy));

                // Correction set 1 covers the two outer corners at (±B/2, Y). CD, CD1, CD2 and DL
                // are overwritten by each following set, so only the DR/DLB/DRB/DRT copies carry
                // forward.
                CD = Math.Sqrt(Math.Pow(Y, 2) + Math.Pow(FrameB / 2, 2));
                CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y, FrameB / 2);
                CD2 = Math.PI / 2 - Alpha - CD1;
                DL = (2 * CD * Math.Sin(Alpha / 2));
                double DR1 = DL * Math.Cos(CD1);
                double DLB1 = DL * Math.Sin(CD1);
                double DRB1 = DL * Math.Sin(CD2);
                double DRT1 = DL * Math.Cos(CD2);

                // Set 2 is for the corners at (±B/2, Y-TF), one thickness TF below the top edge.
                CD = Math.Sqrt(Math.Pow(Y - FrameTtL, 2) + Math.Pow(FrameB / 2, 2));
                CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y - FrameTtL, FrameB / 2);
                CD2 = Math.PI / 2 - Alpha - CD1;
                DL = (2 * CD * Math.Sin(Alpha / 2));
                double DR2 = DL * Math.Cos(CD1);
                double DLB2 = DL * Math.Sin(CD1);
                double DRB2 = DL * Math.Sin(CD2);
                double DRT2 = DL * Math.Cos(CD2);

                // Set 3 is for the corners at (±TW/2, Y-TF), where the width narrows to TW.
                CD = Math.Sqrt(Math.Pow(Y - FrameTtL, 2) + Math.Pow(FrameTwL / 2, 2));
                CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y - FrameTtL, FrameTwL / 2);
                CD2 = Math.PI / 2 - Alpha - CD1;
                DL = (2 * CD * Math.Sin(Alpha / 2));
                double DR3 = DL * Math.Cos(CD1);
                double DLB3 = DL * Math.Sin(CD1);
                double DRB3 = DL * Math.Sin(CD2);
                double DRT3 = DL * Math.Cos(CD2);

                // Set 4 is for the tip corners at (±TWB/2, -(FrameD-Y)). The tip uses TWB, so its
                // width can differ from TW.
                CD = Math.Sqrt(Math.Pow(FrameD - Y, 2) + Math.Pow(FrameTwLB / 2, 2));
                CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(FrameD - Y, FrameTwLB / 2);
                CD2 = Math.PI / 2 - Alpha - CD1;
                DL = (2 * CD * Math.Sin(Alpha / 2));
                double DR4 = DL * Math.Cos(CD1);
                double DLB4 = DL * Math.Sin(CD1);
                double DRB4 = DL * Math.Sin(CD2);
                double DRT4 = DL * Math.Cos(CD2);

                // The corners walk the outline once, before corrections: 1 (B/2, Y), 2 (-B/2, Y),
                // 3 (-B/2, Y-TF), 4 (-TW/2, Y-TF), 5 (-TWB/2, -(D-Y)), 6 (TWB/2, -(D-Y)), 7 (TW/2,
                // Y-TF), 8 (B/2, Y-TF).
                for (j = 1; j <= 16; j++) {
                    // From j=9 the second end is loaded, so slot j+8 matches slot j at the other
                    // end.
                    if (j > 8) {
                        FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX2(SelectedFrame);
                        FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY2(SelectedFrame);
                        FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ2(SelectedFrame);
                    }
                    // Corner 1 is in the (+,+) quadrant, so it takes DRB1 on width and -DRT1 on
                    // depth.
                    if ((j == 1) || (j == 9)) {
                        Frame2X = FrameX - ((FrameB / 2 + DRB1) * Math.Sin(angle1)) - ((Y - DRT1) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY + ((FrameB / 2 + DRB1) * Math.Cos(angle1)) - ((Y - DRT1) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ + ((Y - DRT1) * Math.Cos(angle2));
                    }

                    // Corner 2 is in the (-,+) quadrant, so it takes -DR1 on width and +DLB1 on
                    // depth.
                    if ((j == 2) || (j == 10)) {
                        Frame2X = FrameX + ((FrameB / 2 - DR1) * Math.Sin(angle1)) - ((Y + DLB1) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY - ((FrameB / 2 - DR1) * Math.Cos(angle1)) - ((Y + DLB1) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ + ((Y + DLB1) * Math.Cos(angle2));
                    }

                    // Corner 3 is one TF below corner 2 and uses set 2. Its depth is written as
                    // Y-TF+DLB2.
                    if ((j == 3) || (j == 11)) {
                        Frame2X = FrameX + ((FrameB / 2 - DR2) * Math.Sin(angle1)) - ((Y - FrameTtL + DLB2) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY - ((FrameB / 2 - DR2) * Math.Cos(angle1)) - ((Y - FrameTtL + DLB2) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ + ((Y - FrameTtL + DLB2) * Math.Cos(angle2));
                    }

                    // Corner 4 is the inner corner where the width drops to TW/2. It uses set 3.
                    if ((j == 4) || (j == 12)) {
                        Frame2X = FrameX + ((FrameTwL / 2 - DR3) * Math.Sin(angle1)) - ((Y - FrameTtL + DLB3) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY - ((FrameTwL / 2 - DR3) * Math.Cos(angle1)) - ((Y - FrameTtL + DLB3) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ + ((Y - FrameTtL + DLB3) * Math.Cos(angle2));
                    }

                    // Corner 5 is the tip corner on the negative-width side. It uses set 4's
                    // DRB4/DRT4 because it lies in the (-,-) quadrant.
                    if ((j == 5) || (j == 13)) {
                        Frame2X = FrameX + ((FrameTwLB / 2 + DRB4) * Math.Sin(angle1)) + ((FrameD - Y - DRT4) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY - ((FrameTwLB / 2 + DRB4) * Math.Cos(angle1)) + ((FrameD - Y - DRT4) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ - ((FrameD - Y - DRT4) * Math.Cos(angle2));
                    }

                    // Corner 6 is the other tip corner, in the (+,-) quadrant. It uses DR4/DLB4.
                    if ((j == 6) || (j == 14)) {
                        Frame2X = FrameX - ((FrameTwLB / 2 - DR4) * Math.Sin(angle1)) + ((FrameD - Y + DLB4) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY + ((FrameTwLB / 2 - DR4) * Math.Cos(angle1)) + ((FrameD - Y + DLB4) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ - ((FrameD - Y + DLB4) * Math.Cos(angle2));
                    }

                    // Corner 7 mirrors corner 4 across the depth axis and uses the set 3
                    // components for the (+,+) quadrant.
                    if ((j == 7) || (j == 15)) {
                        Frame2X = FrameX - ((FrameTwL / 2 + DRB3) * Math.Sin(angle1)) - ((Y - FrameTtL - DRT3) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY + ((FrameTwL / 2 + DRB3) * Math.Cos(angle1)) - ((Y - FrameTtL - DRT3) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ + ((Y - FrameTtL - DRT3) * Math.Cos(angle2));
                    }

                    // Corner 8 mirrors corner 3 and closes the outline back toward corner 1.
                    if ((j == 8) || (j == 16)) {
                        Frame2X = FrameX - ((FrameB / 2 + DRB2) * Math.Sin(angle1)) - ((Y - FrameTtL - DRT2) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY + ((FrameB / 2 + DRB2) * Math.Cos(angle1)) - ((Y - FrameTtL - DRT2) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ + ((Y - FrameTtL - DRT2) * Math.Cos(angle2));
                    }

                    // Each corner is stored at its own slot before the next pass overwrites
                    // Frame2X/Y/Z.
                    arrFrameX[j] = Frame2X;
                    arrFrameY[j] = Frame2Y;
                    arrFrameZ[j] = Frame2Z;
                }

                // The first-end cap is one polygon of the eight outline corners plus corner 1
                // again: nine points, Type 5.
                b = 5;
                // If this allocation fails, nothing is written for this member beyond what earlier
                // branches added. For a tee, nothing else would have been added.
                if (!MIBEZO.Core.Model.LegacySurfaceFrameAllocator.TryAllocateNext(true))
                    return;

                SurfaceFrame.Type[SurfaceFrame.Number] = b;
                for (j = 1; j <= 8; j++) {
                    SurfaceFrame.XReal[SurfaceFrame.Number, j] = arrFrameX[j];
                    SurfaceFrame.YReal[SurfaceFrame.Number, j] = arrFrameY[j];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, j] = arrFrameZ[j];
                }

                // The ninth point closes the cap by repeating corner 1.
                SurfaceFrame.XReal[SurfaceFrame.Number, 9] = arrFrameX[1];
                SurfaceFrame.YReal[SurfaceFrame.Number, 9] = arrFrameY[1];
                SurfaceFrame.ZReal[SurfaceFrame.Number, 9] = arrFrameZ[1];
                SurfaceFrame.InFrame[SurfaceFrame.Number] = SelectedFrame;

                SurfaceFrame.PointNumbers[SurfaceFrame.Number] = 9;

                // The second cap is built the same way from slots 9–16 and closed with slot 9.
                if (!MIBEZO.Core.Model.LegacySurfaceFrameAllocator.TryAllocateNext(true))
                    return;
                SurfaceFrame.Type[SurfaceFrame.Number] = b;
                for (j = 1; j <= 8; j++) {
                    // Slot 8+j holds corner j of the second end, so the cap keeps the same winding
                    // order as the first.
                    SurfaceFrame.XReal[SurfaceFrame.Number, j] = arrFrameX[8 + j];
                    SurfaceFrame.YReal[SurfaceFrame.Number, j] = arrFrameY[8 + j];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, j] = arrFrameZ[8 + j];
                }

                SurfaceFrame.XReal[SurfaceFrame.Number, 9] = arrFrameX[9];
                SurfaceFrame.YReal[SurfaceFrame.Number, 9] = arrFrameY[9];
                SurfaceFrame.ZReal[SurfaceFrame.Number, 9] = arrFrameZ[9];
                SurfaceFrame.InFrame[SurfaceFrame.Number] = SelectedFrame;
                SurfaceFrame.PointNumbers[SurfaceFrame.Number] = 9;

                // There are eight side quads. Each joins outline edge k to k+1 at the first end
                // with the matching edge at the second end (corner k pairs with k+8). Face 8
                // closes the loop through edge 8–1.
                for (int face = 1; face <= 8; face++) {
                    if (face == 1) {
                        b = 1;
                        FJ1 = 1;
                        FJ2 = 9;
                        FJ3 = 10;
                        FJ4 = 2;
                    }

                    if (face == 2) {
                        b = 2;
                        FJ1 = 2;
                        FJ2 = 10;
                        FJ3 = 11;
                        FJ4 = 3;
                    }

                    if (face == 3) {
                        b = 3;
                        FJ1 = 4;
                        FJ2 = 12;
                        FJ3 = 11;
                        FJ4 = 3;
                    }

                    if (face == 4) {
                        b = 2;
                        FJ1 = 4;
                        FJ2 = 12;
                        FJ3 = 13;
                        FJ4 = 5;
                    }

                    if (face == 5) {
                        b = 3;
                        FJ1 = 5;
                        FJ2 = 13;
                        FJ3 = 14;
                        FJ4 = 6;
                    }

                    if (face == 6) {
                        b = 4;
                        FJ1 = 6;
                        FJ2 = 14;
                        FJ3 = 15;
                        FJ4 = 7;
                    }

                    if (face == 7) {
                        b = 3;
                        FJ1 = 7;
                        FJ2 = 15;
                        FJ3 = 16;
                        FJ4 = 8;
                    }

                    if (face == 8) {
                        b = 4;
                        FJ1 = 8;
                        FJ2 = 16;
                        FJ3 = 9;
                        FJ4 = 1;
                    }

                    // Each side face needs its own slot. A failure partway leaves both caps and
                    // only the side faces stored so far.
                    if (!MIBEZO.Core.Model.LegacySurfaceFrameAllocator.TryAllocateNext(true))
                        return;

                    SurfaceFrame.Type[SurfaceFrame.Number] = b;
                    SurfaceFrame.XReal[SurfaceFrame.Number, 1] = arrFrameX[FJ1];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 1] = arrFrameY[FJ1];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 1] = arrFrameZ[FJ1];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 2] = arrFrameX[FJ2];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 2] = arrFrameY[FJ2];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 2] = arrFrameZ[FJ2];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 3] = arrFrameX[FJ3];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 3] = arrFrameY[FJ3];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 3] = arrFrameZ[FJ3];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 4] = arrFrameX[FJ4];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 4] = arrFrameY[FJ4];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 4] = arrFrameZ[FJ4];
                    // The fifth point repeats the first corner so every side quad is stored as a
                    // closed ring of 5.
                    SurfaceFrame.XReal[SurfaceFrame.Number, 5] = arrFrameX[FJ1];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 5] = arrFrameY[FJ1];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 5] = arrFrameZ[FJ1];
                    SurfaceFrame.InFrame[SurfaceFrame.Number] = SelectedFrame;
                    SurfaceFrame.PointNumbers[SurfaceFrame.Number] = 5;
                }
            }

            if ((Shape == "W") || (Shape == "I")) {
                // After the flip, Y is the top distance. The bottom corners are also placed at
                // depth -Y, so top and bottom sit the same distance from the axis. Example:
                // FrameD=400 and section Y=200 leave Y at 200, giving top corners at +200 and
                // bottom corners at -200.
                Y = FrameD - Y;
                int FJ1 = 0;
                int FJ2 = 0;
                int FJ3 = 0;
                int FJ4 = 0;

                // There are 25 slots, used 1-based. Slots 1–12 are the first end and 13–24 the
                // second.
                var arrFrameX = new double[25];
                var arrFrameY = new double[25];
                var arrFrameZ = new double[25];

                FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX1(SelectedFrame);
                FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY1(SelectedFrame);
                FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ1(SelectedFrame);
                Frame2X = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX2(SelectedFrame);
                Frame2Y = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY2(SelectedFrame);
                Frame2Z = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ2(SelectedFrame);

                dx = FrameX - Frame2X;
                dy = FrameY - Frame2Y;
                dz = FrameZ - Frame2Z;

                dxy = Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2));
                angle1 = (Math.Atan2(dy, dx));
                angle2 = (Math.Atan2(dz, dxy));

                // Six correction sets, one per pair of mirrored corners. Set 1 is (B/2, Y), set 2
                // is (B/2, Y-TF) and set 3 is (TW/2, Y-TF). Sets 4–6 below cover the bottom.
                CD = Math.Sqrt(Math.Pow(Y, 2) + Math.Pow(FrameB / 2, 2));
                CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y, FrameB / 2);
                CD2 = Math.PI / 2 - Alpha - CD1;
                DL = 2 * CD * Math.Sin(Alpha / 2);
                double DR1 = DL * Math.Cos(CD1);
                double DLB1 = DL * Math.Sin(CD1);
                double DRB1 = DL * Math.Sin(CD2);
                double DRT1 = DL * Math.Cos(CD2);

                CD = Math.Sqrt(Math.Pow(Y - FrameTtL, 2) + Math.Pow(FrameB / 2, 2));
                CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y - FrameTtL, FrameB / 2);
                CD2 = Math.PI / 2 - Alpha - CD1;
                DL = 2 * CD * Math.Sin(Alpha / 2);
                double DR2 = DL * Math.Cos(CD1);
                double DLB2 = DL * Math.Sin(CD1);
                double DRB2 = DL * Math.Sin(CD2);
                double DRT2 = DL * Math.Cos(CD2);

                CD = Math.Sqrt(Math.Pow(Y - FrameTtL, 2) + Math.Pow(FrameTwL / 2, 2));
                CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y - FrameTtL, FrameTwL / 2);
                CD2 = Math.PI / 2 - Alpha - CD1;
                DL = 2 * CD * Math.Sin(Alpha / 2);
                double DR3 = DL * Math.Cos(CD1);
                double DLB3 = DL * Math.Sin(CD1);
                double DRB3 = DL * Math.Sin(CD2);
                double DRT3 = DL * Math.Cos(CD2);

                // Set 4 is for the bottom outer corners at (TLB/2, Y). Set 5 is (TLB/2, Y-TFB) and
                // set 6 is (TW/2, Y-TFB).
                CD = Math.Sqrt(Math.Pow(Y, 2) + Math.Pow(FrameTLB / 2, 2));
                CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y, FrameTLB / 2);
                CD2 = Math.PI / 2 - Alpha - CD1;
                DL = 2 * CD * Math.Sin(Alpha / 2);
                double DR4 = DL * Math.Cos(CD1);
                double DLB4 = DL * Math.Sin(CD1);
                double DRB4 = DL * Math.Sin(CD2);
                double DRT4 = DL * Math.Cos(CD2);

                // Set 5 uses TFB, so the bottom thickness can differ from TF.
                CD = Math.Sqrt(Math.Pow(Y - FrameTtLB, 2) + Math.Pow(FrameTLB / 2, 2));
                CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y - FrameTtLB, FrameTLB / 2);
                CD2 = Math.PI / 2 - Alpha - CD1;
                DL = 2 * CD * Math.Sin(Alpha / 2);
                double DR5 = DL * Math.Cos(CD1);
                double DLB5 = DL * Math.Sin(CD1);
                double DRB5 = DL * Math.Sin(CD2);
                double DRT5 = DL * Math.Cos(CD2);

                CD = Math.Sqrt(Math.Pow(Y - FrameTtLB, 2) + Math.Pow(FrameTwL / 2, 2));
                CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y - FrameTtLB, FrameTwL / 2);
                CD2 = Math.PI / 2 - Alpha - CD1;
                DL = 2 * CD * Math.Sin(Alpha / 2);
                double DR6 = DL * Math.Cos(CD1);
                double DLB6 = DL * Math.Sin(CD1);
                double DRB6 = DL * Math.Sin(CD2);
                double DRT6 = DL * Math.Cos(CD2);

                // Corners before correction: 1 (B/2, Y), 2 (-B/2, Y), 3 (-B/2, Y-TF), 4 (-TW/2,
                // Y-TF), 5 (-TW/2, -(Y-TFB)), 6 (-TLB/2, -(Y-TFB)), 7 (-TLB/2, -Y), 8 (TLB/2, -Y),
                // 9 (TLB/2, -(Y-TFB)), 10 (TW/2, -(Y-TFB)), 11 (TW/2, Y-TF), 12 (B/2, Y-TF). From
                // j=13 the second end is loaded.
                for (j = 1; j <= 24; j++) {
                    if (j > 12) {
                        FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX2(SelectedFrame);
                        FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY2(SelectedFrame);
                        FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ2(SelectedFrame);
                    }
                    // Example: with B=TLB=200, TF=TFB=15, TW=10, Y=200 and Alpha=0, corner 1 is
                    // (100, 200) and corner 2 is (-100, 200).
                    if ((j == 1) || (j == 13)) {
                        Frame2X = FrameX - ((FrameB / 2 + DRB1) * Math.Sin(angle1)) - ((Y - DRT1) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY + ((FrameB / 2 + DRB1) * Math.Cos(angle1)) - ((Y - DRT1) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ + ((Y - DRT1) * Math.Cos(angle2));
                    }

                    if ((j == 2) || (j == 14)) {
                        Frame2X = FrameX + ((FrameB / 2 - DR1) * Math.Sin(angle1)) - ((Y + DLB1) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY - ((FrameB / 2 - DR1) * Math.Cos(angle1)) - ((Y + DLB1) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ + ((Y + DLB1) * Math.Cos(angle2));
                    }

                    if ((j == 3) || (j == 15)) {
                        Frame2X = FrameX + ((FrameB / 2 - DR2) * Math.Sin(angle1)) - ((Y - FrameTtL + DLB2) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY - ((FrameB / 2 - DR2) * Math.Cos(angle1)) - ((Y - FrameTtL + DLB2) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ + ((Y - FrameTtL + DLB2) * Math.Cos(angle2));
                    }

                    if ((j == 4) || (j == 16)) {
                        Frame2X = FrameX + ((FrameTwL / 2 - DR3) * Math.Sin(angle1)) - ((Y - FrameTtL + DLB3) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY - ((FrameTwL / 2 - DR3) * Math.Cos(angle1)) - ((Y - FrameTtL + DLB3) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ + ((Y - FrameTtL + DLB3) * Math.Cos(angle2));
                    }

                    // Corner 5 is where the web meets the bottom thickness, at (-TW/2, -(Y-TFB)).
                    // In the example it is (-5, -185).
                    if ((j == 5) || (j == 17)) {
                        Frame2X = FrameX + ((FrameTwL / 2 + DRB6) * Math.Sin(angle1)) + ((Y - FrameTtLB - DRT6) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY - ((FrameTwL / 2 + DRB6) * Math.Cos(angle1)) + ((Y - FrameTtLB - DRT6) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ - ((Y - FrameTtLB - DRT6) * Math.Cos(angle2));
                    }

                    if ((j == 6) || (j == 18)) {
                        Frame2X = FrameX + ((FrameTLB / 2 + DRB5) * Math.Sin(angle1)) + ((Y - FrameTtLB - DRT5) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY - ((FrameTLB / 2 + DRB5) * Math.Cos(angle1)) + ((Y - FrameTtLB - DRT5) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ - ((Y - FrameTtLB - DRT5) * Math.Cos(angle2));
                    }

                    // Corner 7 is the bottom outer corner on the negative side. In the (-,-)
                    // quadrant it takes DRB4/DRT4. The example gives (-100, -200).
                    if ((j == 7) || (j == 19)) {
                        Frame2X = FrameX + ((FrameTLB / 2 + DRB4) * Math.Sin(angle1)) + ((Y - DRT4) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY - ((FrameTLB / 2 + DRB4) * Math.Cos(angle1)) + ((Y - DRT4) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ - ((Y - DRT4) * Math.Cos(angle2));
                    }

                    // Corner 8 is the bottom outer corner on the positive side, taking DR4/DLB4.
                    // The example gives (100, -200).
                    if ((j == 8) || (j == 20)) {
                        Frame2X = FrameX - ((FrameTLB / 2 - DR4) * Math.Sin(angle1)) + ((Y + DLB4) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY + ((FrameTLB / 2 - DR4) * Math.Cos(angle1)) + ((Y + DLB4) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ - ((Y + DLB4) * Math.Cos(angle2));
                    }

                    if ((j == 9) || (j == 21)) {
                        Frame2X = FrameX - ((FrameTLB / 2 - DR5) * Math.Sin(angle1)) + ((Y - FrameTtLB + DLB5) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY + ((FrameTLB / 2 - DR5) * Math.Cos(angle1)) + ((Y - FrameTtLB + DLB5) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ - ((Y - FrameTtLB + DLB5) * Math.Cos(angle2));
                    }

                    if ((j == 10) || (j == 22)) {
                        Frame2X = FrameX - ((FrameTwL / 2 - DR6) * Math.Sin(angle1)) + ((Y - FrameTtLB + DLB6) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY + ((FrameTwL / 2 - DR6) * Math.Cos(angle1)) + ((Y - FrameTtLB + DLB6) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ - ((Y - FrameTtLB + DLB6) * Math.Cos(angle2));
                    }

                    if ((j == 11) || (j == 23)) {
                        Frame2X = FrameX - ((FrameTwL / 2 + DRB3) * Math.Sin(angle1)) - ((Y - FrameTtL - DRT3) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY + ((FrameTwL / 2 + DRB3) * Math.Cos(angle1)) - ((Y - FrameTtL - DRT3) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ + ((Y - FrameTtL - DRT3) * Math.Cos(angle2));
                    }

                    // Corner 12 sits one TF below corner 1, closing the outline. In the example it
                    // is (100, 185).
                    if ((j == 12) || (j == 24)) {
                        Frame2X = FrameX - ((FrameB / 2 + DRB2) * Math.Sin(angle1)) - ((Y - FrameTtL - DRT2) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY + ((FrameB / 2 + DRB2) * Math.Cos(angle1)) - ((Y - FrameTtL - DRT2) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ + ((Y - FrameTtL - DRT2) * Math.Cos(angle2));
                    }

                    arrFrameX[j] = Frame2X;
                    arrFrameY[j] = Frame2Y;
                    arrFrameZ[j] = Frame2Z;
                }

                // The first-end cap is twelve corners plus corner 1 again: 13 points, Type 5.
                b = 5;
                if (!MIBEZO.Core.Model.LegacySurfaceFrameAllocator.TryAllocateNext(true))
                    return;

                SurfaceFrame.Type[SurfaceFrame.Number] = b;
                for (j = 1; j <= 12; j++) {
                    SurfaceFrame.XReal[SurfaceFrame.Number, j] = arrFrameX[j];
                    SurfaceFrame.YReal[SurfaceFrame.Number, j] = arrFrameY[j];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, j] = arrFrameZ[j];
                }

                // Slot 13 of the cap repeats corner 1. This is distinct from array slot 13, which
                // is the second end's first corner.
                SurfaceFrame.XReal[SurfaceFrame.Number, 13] = arrFrameX[1];
                SurfaceFrame.YReal[SurfaceFrame.Number, 13] = arrFrameY[1];
                SurfaceFrame.ZReal[SurfaceFrame.Number, 13] = arrFrameZ[1];
                SurfaceFrame.InFrame[SurfaceFrame.Number] = SelectedFrame;

                SurfaceFrame.PointNumbers[SurfaceFrame.Number] = 13;

                // The second cap copies slots 13–24 and closes with slot 13.
                if (!MIBEZO.Core.Model.LegacySurfaceFrameAllocator.TryAllocateNext(true))
                    return;
                SurfaceFrame.Type[SurfaceFrame.Number] = b;
                for (j = 1; j <= 12; j++) {
                    SurfaceFrame.XReal[SurfaceFrame.Number, j] = arrFrameX[12 + j];
                    SurfaceFrame.YReal[SurfaceFrame.Number, j] = arrFrameY[12 + j];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, j] = arrFrameZ[12 + j];
                }

                SurfaceFrame.XReal[SurfaceFrame.Number, 13] = arrFrameX[13];
                SurfaceFrame.YReal[SurfaceFrame.Number, 13] = arrFrameY[13];
                SurfaceFrame.ZReal[SurfaceFrame.Number, 13] = arrFrameZ[13];
                SurfaceFrame.InFrame[SurfaceFrame.Number] = SelectedFrame;

                SurfaceFrame.PointNumbers[SurfaceFrame.Number] = 13;

                // Twelve side quads, each joining edge k to k+1 at the first end with corners k+12
                // and k+13 at the second end. Face 12 wraps through edge 12–1. Types follow the
                // listed pattern per face.
                for (int face = 1; face <= 12; face++) {
                    if (face == 1) {
                        b = 1;
                        FJ1 = 1;
                        FJ2 = 13;
                        FJ3 = 14;
                        FJ4 = 2;
                    }

                    if (face == 2) {
                        b = 2;
                        FJ1 = 2;
                        FJ2 = 14;
                        FJ3 = 15;
                        FJ4 = 3;
                    }

                    if (face == 3) {
                        b = 3;
                        FJ1 = 4;
                        FJ2 = 16;
                        FJ3 = 15;
                        FJ4 = 3;
                    }

                    if (face == 4) {
                        b = 2;
                        FJ1 = 4;
                        FJ2 = 16;
                        FJ3 = 17;
                        FJ4 = 5;
                    }

                    if (face == 5) {
                        b = 1;
                        FJ1 = 5;
                        FJ2 = 17;
                        FJ3 = 18;
                        FJ4 = 6;
                    }

                    if (face == 6) {
                        b = 2;
                        FJ1 = 6;
                        FJ2 = 18;
                        FJ3 = 19;
                        FJ4 = 7;
                    }

                    if (face == 7) {
                        b = 3;
                        FJ1 = 8;
                        FJ2 = 20;
                        FJ3 = 19;
                        FJ4 = 7;
                    }

                    if (face == 8) {
                        b = 4;
                        FJ1 = 9;
                        FJ2 = 21;
                        FJ3 = 20;
                        FJ4 = 8;
                    }

                    if (face == 9) {
                        b = 1;
                        FJ1 = 9;
                        FJ2 = 21;
                        FJ3 = 22;
                        FJ4 = 10;
                    }

                    if (face == 10) {
                        b = 4;
                        FJ1 = 10;
                        FJ2 = 22;
                        FJ3 = 23;
                        FJ4 = 11;
                    }

                    if (face == 11) {
                        b = 3;
                        FJ1 = 11;
                        FJ2 = 23;
                        FJ3 = 24;
                        FJ4 = 12;
                    }

                    if (face == 12) {
                        b = 4;
                        FJ1 = 12;
                        FJ2 = 24;
                        FJ3 = 13;
                        FJ4 = 1;
                    }

                    // A failed allocation here leaves the caps and only some of the sides in
                    // place.
                    if (!MIBEZO.Core.Model.LegacySurfaceFrameAllocator.TryAllocateNext(true))
                        return;

                    SurfaceFrame.Type[SurfaceFrame.Number] = b;
                    SurfaceFrame.XReal[SurfaceFrame.Number, 1] = arrFrameX[FJ1];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 1] = arrFrameY[FJ1];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 1] = arrFrameZ[FJ1];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 2] = arrFrameX[FJ2];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 2] = arrFrameY[FJ2];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 2] = arrFrameZ[FJ2];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 3] = arrFrameX[FJ3];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 3] = arrFrameY[FJ3];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 3] = arrFrameZ[FJ3];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 4] = arrFrameX[FJ4];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 4] = arrFrameY[FJ4];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 4] = arrFrameZ[FJ4];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 5] = arrFrameX[FJ1];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 5] = arrFrameY[FJ1];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 5] = arrFrameZ[FJ1];
                    SurfaceFrame.InFrame[SurfaceFrame.Number] = SelectedFrame;
                    SurfaceFrame.PointNumbers[SurfaceFrame.Number] = 5;
                }
            }

            // Single angle. It has a six-corner outline per end, two 7-point caps and six side
            // quads: 14 surfaces. The outline is built around X and Y as read from the section,
            // with no flip of Y.
            if (Shape == "L") {
                // The angle's width is the section's B, not BF.
                FrameB = FrameTL;
                int FJ1 = 0;
                int FJ2 = 0;
                int FJ3 = 0;
                int FJ4 = 0;

                var arrFrameX = new double[13];
                var arrFrameY = new double[13];
                var arrFrameZ = new double[13];

                // Frame22 is the section's Rotated22 flag. It is 0 when the section is missing.
                double Frame22 = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(SelectedFrame), out var resolvedRotation) && resolvedRotation != null
                    ? resolvedRotation.Rotated22
                    : 0;

                // Rotated33=1 adds a half turn and also flips Frame22. With both flags set,
                // Frame22 ends at 0, so the half turn replaces the mirror.
                if (SectionStoreAccess.EnsureSection(StructuralModelAnalysisBridge.GetFrameSection(SelectedFrame)).Rotated33 == 1) {
                    Alpha = Alpha + (Math.PI);
                    if (Frame22 == 1)
                        Frame22 = 0;
                    else
                        Frame22 = 1;
                }

                // Frame22=1 mirrors the section. Alpha is negated and the ends are swapped, so the
                // outline starts at the second joint and dx/dy/dz point the other way. Because
                // angle1 and angle2 follow from the swapped pair, the width axis also reverses.
                if (Frame22 == 1) {
                    Alpha = -Alpha;
                    Frame2X = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX1(SelectedFrame);
                    Frame2Y = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY1(SelectedFrame);
                    Frame2Z = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ1(SelectedFrame);
                    FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX2(SelectedFrame);
                    FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY2(SelectedFrame);
                    FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ2(SelectedFrame);
                }
                else {
                    FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX1(SelectedFrame);
                    FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY1(SelectedFrame);
                    FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ1(SelectedFrame);
                    Frame2X = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX2(SelectedFrame);
                    Frame2Y = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY2(SelectedFrame);
                    Frame2Z = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ2(SelectedFrame);
                }

                // The direction is taken from whichever pair was chosen above, so it follows the
                // swap.
                dx = FrameX - Frame2X;
                dy = FrameY - Frame2Y;
                dz = FrameZ - Frame2Z;

                dxy = Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2));
                angle1 = (Math.Atan2(dy, dx));
                angle2 = (Math.Atan2(dz, dxy));
                // Frame type 2 combined with Frame22=1 gets an extra half turn. Example: a 30°
                // rotation with Frame22=1 becomes -30° and then 150°.
                if ((StructuralModelAnalysisBridge.GetFrameType(SelectedFrame) == 2) && (Frame22 == 1))
                    Alpha = Alpha + Math.PI;

                // The six correction sets match the six corners, each with its own distance pair.
                // Only the components each corner's quadrant needs are kept.
                CD = Math.Sqrt(Math.Pow(FrameD - Y, 2) + Math.Pow(X, 2));
                CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(FrameD - Y, X);
                CD2 = Math.PI / 2 - Alpha - CD1;
                DL = (2 * CD * Math.Sin(Alpha / 2));
                double DRB1 = DL * Math.Sin(CD2);
                double DRT1 = DL * Math.Cos(CD2);

                CD = Math.Sqrt(Math.Pow(FrameD - Y, 2) + Math.Pow(X - FrameTwLB, 2));
                CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(FrameD - Y, X - FrameTwLB);
                CD2 = Math.PI / 2 - Alpha - CD1;
                DL = (2 * CD * Math.Sin(Alpha / 2));
                double DRB2 = DL * Math.Sin(CD2);
                double DRT2 = DL * Math.Cos(CD2);

                // Set 3 is for the inner corner at (X-TW, -(Y-TF)). It keeps DR3 and DLB3.
                CD = Math.Sqrt(Math.Pow(Y - FrameTtL, 2) + Math.Pow(X - FrameTwL, 2));
                CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y - FrameTtL, X - FrameTwL);
                CD2 = Math.PI / 2 - Alpha - CD1;
                DL = (2 * CD * Math.Sin(Alpha / 2));
                double DR3 = DL * Math.Cos(CD1);
                double DLB3 = DL * Math.Sin(CD1);

                CD = Math.Sqrt(Math.Pow(Y - FrameTtL, 2) + Math.Pow(FrameB - X, 2));
                CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y - FrameTtL, FrameB - X);
                CD2 = Math.PI / 2 - Alpha - CD1;
                DL = (2 * CD * Math.Sin(Alpha / 2));
                double DRB4 = DL * Math.Sin(CD2);
                double DRT4 = DL * Math.Cos(CD2);

                CD = Math.Sqrt(Math.Pow(Y, 2) + Math.Pow(FrameB - X, 2));
                CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y, FrameB - X);
                CD2 = Math.PI / 2 - Alpha - CD1;
                DL = (2 * CD * Math.Sin(Alpha / 2));
                double DRB5 = DL * Math.Sin(CD2);
                double DRT5 = DL * Math.Cos(CD2);

                CD = Math.Sqrt(Math.Pow(Y, 2) + Math.Pow(X, 2));
                CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y, X);
                CD2 = Math.PI / 2 - Alpha - CD1;
                DL = (2 * CD * Math.Sin(Alpha / 2));
                double DR6 = DL * Math.Cos(CD1);
                double DLB6 = DL * Math.Sin(CD1);

                // Corners 1–6 are placed around the end chosen first. For j>6 the other end is
                // loaded: the first joint when Frame22 is 1, the second joint otherwise. Slots
                // 7–12 therefore always sit at the end not used for 1–6.
                for (j = 1; j <= 12; j++) {
                    // This decision repeats the swap made above, so a change to the Frame22
                    // condition must be made in both places.
                    if (j > 6) {
                        if (Frame22 == 1) {
                            FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX1(SelectedFrame);
                            FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY1(SelectedFrame);
                            FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ1(SelectedFrame);
                        }
                        else {
                            FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX2(SelectedFrame);
                            FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY2(SelectedFrame);
                            FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ2(SelectedFrame);
                        }
                    }
                    // Uncorrected corners: 1 (X, D-Y), 2 (X-TWB, D-Y), 3 (X-TW, -(Y-TF)), 4
                    // (-(B-X), -(Y-TF)), 5 (-(B-X), -Y), 6 (X, -Y). Example: B=D=100, TW=TWB=TF=10
                    // and X=Y=28 give (28,72), (18,72), (18,-18), (-72,-18), (-72,-28) and
                    // (28,-28).
                    if ((j == 1) || (j == 7)) {
                        Frame2X = FrameX - ((X + DRB1) * Math.Sin(angle1)) - ((FrameD - Y - DRT1) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY + ((X + DRB1) * Math.Cos(angle1)) - ((FrameD - Y - DRT1) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ + ((FrameD - Y - DRT1) * Math.Cos(angle2));
                    }

                    // Corner 2 offsets the top by TWB. Corner 3 uses TW, so the two thicknesses
                    // can give a tapered leg.
                    if ((j == 2) || (j == 8)) {
                        Frame2X = FrameX - ((X - FrameTwLB + DRB2) * Math.Sin(angle1)) - ((FrameD - Y - DRT2) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY + ((X - FrameTwLB + DRB2) * Math.Cos(angle1)) - ((FrameD - Y - DRT2) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ + ((FrameD - Y - DRT2) * Math.Cos(angle2));
                    }

                    // Corner 3 is the inside corner of the angle and uses the DR3/DLB3 components.
                    if ((j == 3) || (j == 9)) {
                        Frame2X = FrameX - ((X - FrameTwL - DR3) * Math.Sin(angle1)) + ((Y - FrameTtL + DLB3) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY + ((X - FrameTwL - DR3) * Math.Cos(angle1)) + ((Y - FrameTtL + DLB3) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ - ((Y - FrameTtL + DLB3) * Math.Cos(angle2));
                    }

                    // Corner 4 is the outer tip of the second leg, at one thickness TF above -Y.
                    if ((j == 4) || (j == 10)) {
                        Frame2X = FrameX + ((FrameB - X + DRB4) * Math.Sin(angle1)) + ((Y - FrameTtL - DRT4) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY - ((FrameB - X + DRB4) * Math.Cos(angle1)) + ((Y - FrameTtL - DRT4) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ - ((Y - FrameTtL - DRT4) * Math.Cos(angle2));
                    }

                    // Corner 5 is the bottom of that tip, at depth -Y.
                    if ((j == 5) || (j == 11)) {
                        Frame2X = FrameX + ((FrameB - X + DRB5) * Math.Sin(angle1)) + ((Y - DRT5) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY - ((FrameB - X + DRB5) * Math.Cos(angle1)) + ((Y - DRT5) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ - ((Y - DRT5) * Math.Cos(angle2));
                    }

                    // Corner 6 is the heel, at (X, -Y). It closes the outline back toward corner
                    // 1.
                    if ((j == 6) || (j == 12)) {
                        Frame2X = FrameX - ((X - DR6) * Math.Sin(angle1)) + ((Y + DLB6) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY + ((X - DR6) * Math.Cos(angle1)) + ((Y + DLB6) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ - ((Y + DLB6) * Math.Cos(angle2));
                    }
                    arrFrameX[j] = Frame2X;
                    arrFrameY[j] = Frame2Y;
                    arrFrameZ[j] = Frame2Z;
                }

                // The caps use Type 5 like those of the other sections.
                b = 5;

                if (!MIBEZO.Core.Model.LegacySurfaceFrameAllocator.TryAllocateNext(true))
                    return;

                SurfaceFrame.Type[SurfaceFrame.Number] = b;
                for (j = 1; j <= 6; j++) {
                    SurfaceFrame.XReal[SurfaceFrame.Number, j] = arrFrameX[j];
                    SurfaceFrame.YReal[SurfaceFrame.Number, j] = arrFrameY[j];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, j] = arrFrameZ[j];
                }

                // The seventh point repeats corner 1 to close the six-corner cap.
                SurfaceFrame.XReal[SurfaceFrame.Number, 7] = arrFrameX[1];
                SurfaceFrame.YReal[SurfaceFrame.Number, 7] = arrFrameY[1];
                SurfaceFrame.ZReal[SurfaceFrame.Number, 7] = arrFrameZ[1];
                SurfaceFrame.InFrame[SurfaceFrame.Number] = SelectedFrame;
                SurfaceFrame.PointNumbers[SurfaceFrame.Number] = 7;

                // The second cap copies slots 7–12 and closes with slot 7.
                if (!MIBEZO.Core.Model.LegacySurfaceFrameAllocator.TryAllocateNext(true))
                    return;
                SurfaceFrame.Type[SurfaceFrame.Number] = b;
                for (j = 1; j <= 6; j++) {
                    SurfaceFrame.XReal[SurfaceFrame.Number, j] = arrFrameX[6 + j];
                    SurfaceFrame.YReal[SurfaceFrame.Number, j] = arrFrameY[6 + j];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, j] = arrFrameZ[6 + j];
                }

                SurfaceFrame.XReal[SurfaceFrame.Number, 7] = arrFrameX[7];
                SurfaceFrame.YReal[SurfaceFrame.Number, 7] = arrFrameY[7];
                SurfaceFrame.ZReal[SurfaceFrame.Number, 7] = arrFrameZ[7];
                SurfaceFrame.InFrame[SurfaceFrame.Number] = SelectedFrame;
                SurfaceFrame.PointNumbers[SurfaceFrame.Number] = 7;

                // Six side quads, one per outline edge. Face 1 covers edge 6–1 (Type 4), faces 2–5
                // cover edges 1–2 to 4–5 with alternating Types 1 and 2, and face 6 covers edge
                // 5–6 (Type 3).
                for (int face = 1; face < 7; face++) {
                    if (face == 1) {
                        b = 4;
                        FJ1 = 1;
                        FJ2 = 7;
                        FJ3 = 12;
                        FJ4 = 6;
                    }

                    if (face == 2) {
                        b = 1;
                        FJ1 = 1;
                        FJ2 = 7;
                        FJ3 = 8;
                        FJ4 = 2;
                    }

                    if (face == 3) {
                        b = 2;
                        FJ1 = 2;
                        FJ2 = 8;
                        FJ3 = 9;
                        FJ4 = 3;
                    }

                    if (face == 4) {
                        b = 1;
                        FJ1 = 3;
                        FJ2 = 9;
                        FJ3 = 10;
                        FJ4 = 4;
                    }

                    if (face == 5) {
                        b = 2;
                        FJ1 = 4;
                        FJ2 = 10;
                        FJ3 = 11;
                        FJ4 = 5;
                    }

                    if (face == 6) {
                        b = 3;
                        FJ1 = 6;
                        FJ2 = 12;
                        FJ3 = 11;
                        FJ4 = 5;
                    }

                    if (!MIBEZO.Core.Model.LegacySurfaceFrameAllocator.TryAllocateNext(true))
                        return;

                    SurfaceFrame.Type[SurfaceFrame.Number] = b;
                    SurfaceFrame.XReal[SurfaceFrame.Number, 1] = arrFrameX[FJ1];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 1] = arrFrameY[FJ1];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 1] = arrFrameZ[FJ1];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 2] = arrFrameX[FJ2];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 2] = arrFrameY[FJ2];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 2] = arrFrameZ[FJ2];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 3] = arrFrameX[FJ3];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 3] = arrFrameY[FJ3];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 3] = arrFrameZ[FJ3];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 4] = arrFrameX[FJ4];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 4] = arrFrameY[FJ4];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 4] = arrFrameZ[FJ4];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 5] = arrFrameX[FJ1];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 5] = arrFrameY[FJ1];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 5] = arrFrameZ[FJ1];
                    SurfaceFrame.InFrame[SurfaceFrame.Number] = SelectedFrame;
                    SurfaceFrame.PointNumbers[SurfaceFrame.Number] = 5;
                }
            }

            // Channel. It has eight corners per end, two 9-point caps and eight side quads: 18
            // surfaces.
            if (Shape == "C") {
                // Y is flipped as for the tee, so afterwards the top edge is at +Y and the bottom
                // edge at -Y.
                Y = FrameD - Y;
                int FJ1 = 0;
                int FJ2 = 0;
                int FJ3 = 0;
                int FJ4 = 0;

                // There are 17 slots, used 1-based. Slots 1–8 are the outline at one end and 9–16
                // at the other.
                var arrFrameX = new double[17];
                var arrFrameY = new double[17];
                var arrFrameZ = new double[17];

                // Frame22 is fixed at 0 in this branch. Points 1–8 are always at the first joint
                // and 9–16 at the second.
                double Frame22 = 0;
                // A Rotated22 flag of 1 is applied only as a half turn of Alpha. Rotated33 is not
                // read for the channel.
                if (SectionStoreAccess.EnsureSection(StructuralModelAnalysisBridge.GetFrameSection(SelectedFrame)).Rotated22 == 1) {
                    Alpha = Alpha + Math.PI;
                }
                if (Frame22 == 1) {
                    Frame2X = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX1(SelectedFrame);
                    Frame2Y = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY1(SelectedFrame);
                    Frame2Z = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ1(SelectedFrame);
                    FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX2(SelectedFrame);
                    FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY2(SelectedFrame);
                    FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ2(SelectedFrame);
                }
                else {
                    FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX1(SelectedFrame);
                    FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY1(SelectedFrame);
                    FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ1(SelectedFrame);
                    Frame2X = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX2(SelectedFrame);
                    Frame2Y = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY2(SelectedFrame);
                    Frame2Z = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ2(SelectedFrame);
                }

                dx = FrameX - Frame2X;
                dy = FrameY - Frame2Y;
                dz = FrameZ - Frame2Z;

                dxy = Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2));
                angle1 = (Math.Atan2(dy, dx));
                angle2 = (Math.Atan2(dz, dxy));

                // There are eight correction sets, one per corner, and they come in pairs with
                // equal inputs. Sets 1 and 8 use (Y, X), 2 and 7 use (Y, B-X), 3 and 6 use (Y-TF,
                // B-X), and 4 and 5 use (Y-TF, X-TW). Within each pair, each member keeps the
                // components for its own quadrant.
                CD = Math.Sqrt(Math.Pow(Y, 2) + Math.Pow(X, 2));
                CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y, X);
                CD2 = Math.PI / 2 - Alpha - CD1;
                DL = 2 * CD * Math.Sin(Alpha / 2);
                double DRB1 = DL * Math.Sin(CD2);
                double DRT1 = DL * Math.Cos(CD2);

                CD = Math.Sqrt(Math.Pow(Y, 2) + Math.Pow(FrameB - X, 2));
                CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y, FrameB - X);
                CD2 = Math.PI / 2 - Alpha - CD1;
                DL = 2 * CD * Math.Sin(Alpha / 2);
                double DR2 = DL * Math.Cos(CD1);
                double DLB2 = DL * Math.Sin(CD1);

                CD = Math.Sqrt(Math.Pow(Y - FrameTtL, 2) + Math.Pow(FrameB - X, 2));
                CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y - FrameTtL, FrameB - X);
                CD2 = Math.PI / 2 - Alpha - CD1;
                DL = 2 * CD * Math.Sin(Alpha / 2);
                double DR3 = DL * Math.Cos(CD1);
                double DLB3 = DL * Math.Sin(CD1);

                // Sets 4 and 5 repeat one computation. Set 4 keeps DRB/DRT for the upper inner
                // corner, and set 5 keeps DR/DLB for the lower inner corner.
                CD = Math.Sqrt(Math.Pow(Y - FrameTtL, 2) + Math.Pow(X - FrameTwL, 2));
                CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y - FrameTtL, X - FrameTwL);
                CD2 = Math.PI / 2 - Alpha - CD1;
                DL = 2 * CD * Math.Sin(Alpha / 2);
                double DRB4 = DL * Math.Sin(CD2);
                double DRT4 = DL * Math.Cos(CD2);

                CD = Math.Sqrt(Math.Pow(Y - FrameTtL, 2) + Math.Pow(X - FrameTwL, 2));
                CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y - FrameTtL, X - FrameTwL);
                CD2 = Math.PI / 2 - Alpha - CD1;
                DL = 2 * CD * Math.Sin(Alpha / 2);
                double DR5 = DL * Math.Cos(CD1);
                double DLB5 = DL * Math.Sin(CD1);

                CD = Math.Sqrt(Math.Pow(Y - FrameTtL, 2) + Math.Pow(FrameB - X, 2));
                CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y - FrameTtL, FrameB - X);
                CD2 = Math.PI / 2 - Alpha - CD1;
                DL = 2 * CD * Math.Sin(Alpha / 2);
                double DRB6 = DL * Math.Sin(CD2);
                double DRT6 = DL * Math.Cos(CD2);

                CD = Math.Sqrt(Math.Pow(Y, 2) + Math.Pow(FrameB - X, 2));
                CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y, FrameB - X);
                CD2 = Math.PI / 2 - Alpha - CD1;
                DL = 2 * CD * Math.Sin(Alpha / 2);
                double DRB7 = DL * Math.Sin(CD2);
                double DRT7 = DL * Math.Cos(CD2);

                CD = Math.Sqrt(Math.Pow(Y, 2) + Math.Pow(X, 2));
                CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y, X);
                CD2 = Math.PI / 2 - Alpha - CD1;
                DL = 2 * CD * Math.Sin(Alpha / 2);
                double DR8 = DL * Math.Cos(CD1);
                double DLB8 = DL * Math.Sin(CD1);

                // Uncorrected corners: 1 (X, Y), 2 (-(B-X), Y), 3 (-(B-X), Y-TF), 4 (X-TW, Y-TF),
                // 5 (X-TW, -(Y-TF)), 6 (-(B-X), -(Y-TF)), 7 (-(B-X), -Y), 8 (X, -Y). The web runs
                // between X and X-TW, and the flanges reach to -(B-X).
                for (j = 1; j <= 16; j++) {
                    if (j > 8) {
                        if (Frame22 == 1) {
                            FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX1(SelectedFrame);
                            FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY1(SelectedFrame);
                            FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ1(SelectedFrame);
                        }
                        else {
                            FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX2(SelectedFrame);
                            FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY2(SelectedFrame);
                            FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ2(SelectedFrame);
                        }
                    }
                    // Corner 1 is the back of the web at the top edge. It takes DRB1/DRT1.
                    if ((j == 1) || (j == 9)) {
                        Frame2X = FrameX - ((X + DRB1) * Math.Sin(angle1)) - ((Y - DRT1) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY + ((X + DRB1) * Math.Cos(angle1)) - ((Y - DRT1) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ + ((Y - DRT1) * Math.Cos(angle2));
                    }

                    if ((j == 2) || (j == 10)) {
                        Frame2X = FrameX + ((FrameB - X - DR2) * Math.Sin(angle1)) - ((Y + DLB2) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY - ((FrameB - X - DR2) * Math.Cos(angle1)) - ((Y + DLB2) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ + ((Y + DLB2) * Math.Cos(angle2));
                    }

                    if ((j == 3) || (j == 11)) {
                        Frame2X = FrameX + ((FrameB - X - DR3) * Math.Sin(angle1)) - ((Y - FrameTtL + DLB3) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY - ((FrameB - X - DR3) * Math.Cos(angle1)) - ((Y - FrameTtL + DLB3) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ + ((Y - FrameTtL + DLB3) * Math.Cos(angle2));
                    }

                    // Corner 4 is the inner corner where the top flange meets the web. Its depth
                    // term is written Y-DRT4-FrameTtL, which has the same value as
                    // Y-FrameTtL-DRT4.
                    if ((j == 4) || (j == 12)) {
                        Frame2X = FrameX - ((X - FrameTwL + DRB4) * Math.Sin(angle1)) - ((Y - FrameTtL - DRT4) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY + ((X - FrameTwL + DRB4) * Math.Cos(angle1)) - ((Y - FrameTtL - DRT4) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ + ((Y - DRT4 - FrameTtL) * Math.Cos(angle2));
                    }

                    // Corner 5 is the inner corner at the bottom flange, mirrored through the axis
                    // from corner 4.
                    if ((j == 5) || (j == 13)) {
                        Frame2X = FrameX - ((X - FrameTwL - DR5) * Math.Sin(angle1)) + ((Y - FrameTtL + DLB5) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY + ((X - FrameTwL - DR5) * Math.Cos(angle1)) + ((Y - FrameTtL + DLB5) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ - ((Y - FrameTtL + DLB5) * Math.Cos(angle2));
                    }

                    if ((j == 6) || (j == 14)) {
                        Frame2X = FrameX + ((FrameB - X + DRB6) * Math.Sin(angle1)) + ((Y - FrameTtL - DRT6) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY - ((FrameB - X + DRB6) * Math.Cos(angle1)) + ((Y - FrameTtL - DRT6) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ - ((Y - FrameTtL - DRT6) * Math.Cos(angle2));
                    }

                    if ((j == 7) || (j == 15)) {
                        Frame2X = FrameX + ((FrameB - X + DRB7) * Math.Sin(angle1)) + ((Y - DRT7) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY - ((FrameB - X + DRB7) * Math.Cos(angle1)) + ((Y - DRT7) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ - ((Y - DRT7) * Math.Cos(angle2));
                    }

                    // Corner 8 is the back of the web at the bottom edge. It closes the outline
                    // toward corner 1.
                    if ((j == 8) || (j == 16)) {
                        Frame2X = FrameX - ((X - DR8) * Math.Sin(angle1)) + ((Y + DLB8) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY + ((X - DR8) * Math.Cos(angle1)) + ((Y + DLB8) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ - ((Y + DLB8) * Math.Cos(angle2));
                    }

                    arrFrameX[j] = Frame2X;
                    arrFrameY[j] = Frame2Y;
                    arrFrameZ[j] = Frame2Z;
                }

                // The first-end cap is eight corners plus corner 1: nine points, Type 5.
                b = 5;
                if (!MIBEZO.Core.Model.LegacySurfaceFrameAllocator.TryAllocateNext(true))
                    return;

                SurfaceFrame.Type[SurfaceFrame.Number] = b;
                for (j = 1; j <= 8; j++) {
                    SurfaceFrame.XReal[SurfaceFrame.Number, j] = arrFrameX[j];
                    SurfaceFrame.YReal[SurfaceFrame.Number, j] = arrFrameY[j];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, j] = arrFrameZ[j];
                }

                SurfaceFrame.XReal[SurfaceFrame.Number, 9] = arrFrameX[1];
                SurfaceFrame.YReal[SurfaceFrame.Number, 9] = arrFrameY[1];
                SurfaceFrame.ZReal[SurfaceFrame.Number, 9] = arrFrameZ[1];
                SurfaceFrame.InFrame[SurfaceFrame.Number] = SelectedFrame;

                SurfaceFrame.PointNumbers[SurfaceFrame.Number] = 9;

                // The second cap is built from slots 9–16 and closed with slot 9.
                if (!MIBEZO.Core.Model.LegacySurfaceFrameAllocator.TryAllocateNext(true))
                    return;
                SurfaceFrame.Type[SurfaceFrame.Number] = b;
                for (j = 1; j <= 8; j++) {
                    SurfaceFrame.XReal[SurfaceFrame.Number, j] = arrFrameX[8 + j];
                    SurfaceFrame.YReal[SurfaceFrame.Number, j] = arrFrameY[8 + j];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, j] = arrFrameZ[8 + j];
                }

                SurfaceFrame.XReal[SurfaceFrame.Number, 9] = arrFrameX[9];
                SurfaceFrame.YReal[SurfaceFrame.Number, 9] = arrFrameY[9];
                SurfaceFrame.ZReal[SurfaceFrame.Number, 9] = arrFrameZ[9];
                SurfaceFrame.InFrame[SurfaceFrame.Number] = SelectedFrame;

                SurfaceFrame.PointNumbers[SurfaceFrame.Number] = 9;

                // Eight side quads covering edges 1–2 through 7–8, plus edge 8–1 in face 8. Each
                // joins corner k with k+8 at the other end.
                for (int face = 1; face <= 8; face++) {
                    if (face == 1) {
                        b = 1;
                        FJ1 = 1;
                        FJ2 = 9;
                        FJ3 = 10;
                        FJ4 = 2;
                    }

                    if (face == 2) {
                        b = 2;
                        FJ1 = 2;
                        FJ2 = 10;
                        FJ3 = 11;
                        FJ4 = 3;
                    }

                    if (face == 3) {
                        b = 3;
                        FJ1 = 4;
                        FJ2 = 12;
                        FJ3 = 11;
                        FJ4 = 3;
                    }

                    if (face == 4) {
                        b = 2;
                        FJ1 = 4;
                        FJ2 = 12;
                        FJ3 = 13;
                        FJ4 = 5;
                    }

                    if (face == 5) {
                        b = 1;
                        FJ1 = 5;
                        FJ2 = 13;
                        FJ3 = 14;
                        FJ4 = 6;
                    }

                    if (face == 6) {
                        b = 2;
                        FJ1 = 6;
                        FJ2 = 14;
                        FJ3 = 15;
                        FJ4 = 7;
                    }

                    if (face == 7) {
                        b = 3;
                        FJ1 = 8;
                        FJ2 = 16;
                        FJ3 = 15;
                        FJ4 = 7;
                    }

                    // Face 8 closes the ring through edge 8–1, so every outline edge has exactly
                    // one side quad.
                    if (face == 8) {
                        b = 4;
                        FJ1 = 1;
                        FJ2 = 9;
                        FJ3 = 16;
                        FJ4 = 8;
                    }

                    if (!MIBEZO.Core.Model.LegacySurfaceFrameAllocator.TryAllocateNext(true))
                        return;

                    SurfaceFrame.Type[SurfaceFrame.Number] = b;
                    SurfaceFrame.XReal[SurfaceFrame.Number, 1] = arrFrameX[FJ1];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 1] = arrFrameY[FJ1];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 1] = arrFrameZ[FJ1];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 2] = arrFrameX[FJ2];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 2] = arrFrameY[FJ2];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 2] = arrFrameZ[FJ2];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 3] = arrFrameX[FJ3];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 3] = arrFrameY[FJ3];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 3] = arrFrameZ[FJ3];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 4] = arrFrameX[FJ4];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 4] = arrFrameY[FJ4];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 4] = arrFrameZ[FJ4];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 5] = arrFrameX[FJ1];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 5] = arrFrameY[FJ1];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 5] = arrFrameZ[FJ1];
                    SurfaceFrame.InFrame[SurfaceFrame.Number] = SelectedFrame;
                    SurfaceFrame.PointNumbers[SurfaceFrame.Number] = 5;
                }
            }

            // Solid round. Each end is a polygon of CirclePoints vertices at radius FrameD/2. One
            // quad per polygon edge (Type 1) is emitted, then two caps, giving CirclePoints+2
            // surfaces. Alpha is never read, since turning a circle changes nothing.
            if (Shape == "CR") {
                // The vertex count comes from the global CirclePoints setting, so the surface
                // count of round members changes with it.
                int circlePoint = Myglobals.CirclePoints;
                int FJ1 = 0;
                int FJ2 = 0;
                int FJ3 = 0;
                int FJ4 = 0;
                // There are 2·circlePoint+1 slots, used 1-based. Slots 1..n are the first end and
                // n+1..2n the second.
                var arrFrameX = new double[2 * circlePoint + 1];
                var arrFrameY = new double[2 * circlePoint + 1];
                var arrFrameZ = new double[2 * circlePoint + 1];

                FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX1(SelectedFrame);
                FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY1(SelectedFrame);
                FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ1(SelectedFrame);
                Frame2X = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX2(SelectedFrame);
                Frame2Y = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY2(SelectedFrame);
                Frame2Z = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ2(SelectedFrame);

                dx = FrameX - Frame2X;
                dy = FrameY - Frame2Y;
                dz = FrameZ - Frame2Z;

                dxy = Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2));
                angle1 = (Math.Atan2(dy, dx));
                angle2 = (Math.Atan2(dz, dxy));
                // angle3 is the step between vertices. With CirclePoints=4 it is π/2, so vertex j
                // sits at angle j·π/2, and vertex 4 at 2π lands where angle 0 would.
                double angle3 = 2 * Math.PI / circlePoint;
                // The radius is half of FrameD. A missing section gives 0 and collapses every
                // vertex onto the axis.
                double L3D = (double)(FrameD / 2);

                // k shifts the second-end indices back, so vertex circlePoint+j uses the same
                // angle as vertex j.
                int k = 0;
                for (j = 1; j <= 2 * circlePoint; j++) {

                    if (j > circlePoint) {
                        FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX2(SelectedFrame);
                        FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY2(SelectedFrame);
                        FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ2(SelectedFrame);
                        k = circlePoint;
                    }
                    // Example with 4 vertices: j=5 gives k=4 and angle4=π/2, the same as j=1.
                    double angle4 = angle3 * (j - k);
                    // Each vertex is offset by cos(angle4)·r along (sin angle1, -cos angle1, 0),
                    // which is the reverse of the width axis used by the polygon outlines, plus
                    // sin(angle4)·r along the depth axis.
                    Frame2X = FrameX + (Math.Cos(angle4) * L3D * Math.Sin(angle1) - Math.Sin(angle4) * L3D * Math.Sin(angle2) * Math.Cos(angle1));
                    Frame2Y = FrameY - (Math.Cos(angle4) * L3D * Math.Cos(angle1) + Math.Sin(angle4) * L3D * Math.Sin(angle2) * Math.Sin(angle1));
                    Frame2Z = FrameZ + (Math.Sin(angle4) * L3D * Math.Cos(angle2));

                    arrFrameX[j] = Frame2X;
                    arrFrameY[j] = Frame2Y;
                    arrFrameZ[j] = Frame2Z;
                }

                // Side quad j joins vertices j and j+1 at the first end with j+circlePoint+1 and
                // j+circlePoint at the second. With 4 vertices the quads are (1,2,6,5), (2,3,7,6)
                // and (3,4,8,7).
                for (j = 1; j <= circlePoint; j++) {
                    FJ1 = j;
                    FJ2 = j + 1;
                    FJ3 = j + circlePoint + 1;
                    FJ4 = j + circlePoint;
                    // The last quad wraps around the polygon. With 4 vertices it is (4,1,5,8).
                    if (j == circlePoint) {
                        FJ1 = circlePoint;
                        FJ2 = 1;
                        FJ3 = 1 + circlePoint;
                        FJ4 = 2 * circlePoint;
                    }
                    // All side quads of the round section share Type 1.
                    b = 1;

                    if (!MIBEZO.Core.Model.LegacySurfaceFrameAllocator.TryAllocateNext(true))
                        return;

                    SurfaceFrame.Type[SurfaceFrame.Number] = b;
                    SurfaceFrame.XReal[SurfaceFrame.Number, 1] = arrFrameX[FJ1];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 1] = arrFrameY[FJ1];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 1] = arrFrameZ[FJ1];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 2] = arrFrameX[FJ2];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 2] = arrFrameY[FJ2];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 2] = arrFrameZ[FJ2];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 3] = arrFrameX[FJ3];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 3] = arrFrameY[FJ3];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 3] = arrFrameZ[FJ3];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 4] = arrFrameX[FJ4];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 4] = arrFrameY[FJ4];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 4] = arrFrameZ[FJ4];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 5] = arrFrameX[FJ1];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 5] = arrFrameY[FJ1];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 5] = arrFrameZ[FJ1];

                    SurfaceFrame.InFrame[SurfaceFrame.Number] = SelectedFrame;
                    SurfaceFrame.PointNumbers[SurfaceFrame.Number] = 5;
                }

                // The first-end cap lists the circlePoint vertices and repeats vertex 1, so
                // PointNumbers is circlePoint+1. It is written with Type 5.
                b = 5;
                if (!MIBEZO.Core.Model.LegacySurfaceFrameAllocator.TryAllocateNext(true))
                    return;
                SurfaceFrame.Type[SurfaceFrame.Number] = b;
                for (j = 1; j <= circlePoint; j++) {
                    SurfaceFrame.XReal[SurfaceFrame.Number, j] = arrFrameX[j];
                    SurfaceFrame.YReal[SurfaceFrame.Number, j] = arrFrameY[j];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, j] = arrFrameZ[j];
                }

                // The closing point is stored at index circlePoint+1 of the surface, one past the
                // last vertex.
                SurfaceFrame.XReal[SurfaceFrame.Number, circlePoint + 1] = arrFrameX[1];
                SurfaceFrame.YReal[SurfaceFrame.Number, circlePoint + 1] = arrFrameY[1];
                SurfaceFrame.ZReal[SurfaceFrame.Number, circlePoint + 1] = arrFrameZ[1];
                SurfaceFrame.InFrame[SurfaceFrame.Number] = SelectedFrame;
                SurfaceFrame.PointNumbers[SurfaceFrame.Number] = circlePoint + 1;

                // The second-end cap is written with Type 1 rather than b. It copies slots
                // circlePoint+1..2·circlePoint.
                if (!MIBEZO.Core.Model.LegacySurfaceFrameAllocator.TryAllocateNext(true))
                    return;
                // This Type is set directly, not from b.
                SurfaceFrame.Type[SurfaceFrame.Number] = 1;
                for (j = 1; j <= circlePoint; j++) {
                    SurfaceFrame.XReal[SurfaceFrame.Number, j] = arrFrameX[circlePoint + j];
                    SurfaceFrame.YReal[SurfaceFrame.Number, j] = arrFrameY[circlePoint + j];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, j] = arrFrameZ[circlePoint + j];
                }

                SurfaceFrame.XReal[SurfaceFrame.Number, circlePoint + 1] = arrFrameX[circlePoint + 1];
                SurfaceFrame.YReal[SurfaceFrame.Number, circlePoint + 1] = arrFrameY[circlePoint + 1];
                SurfaceFrame.ZReal[SurfaceFrame.Number, circlePoint + 1] = arrFrameZ[circlePoint + 1];
                SurfaceFrame.InFrame[SurfaceFrame.Number] = SelectedFrame;
                SurfaceFrame.PointNumbers[SurfaceFrame.Number] = circlePoint + 1;
            }

            // Rectangle with width FrameB (BF, or B when BF is zero). Alpha is used as stored,
            // with no orientation adjustment. Only the four side quads are emitted, with no end
            // caps.
            if (Shape == "B") {
                int FJ1 = 0;
                int FJ2 = 0;
                int FJ3 = 0;
                int FJ4 = 0;

                var arrFrameX = new double[17];
                var arrFrameY = new double[17];
                var arrFrameZ = new double[17];

                FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX1(SelectedFrame);
                FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY1(SelectedFrame);
                FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ1(SelectedFrame);
                Frame2X = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX2(SelectedFrame);
                Frame2Y = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY2(SelectedFrame);
                Frame2Z = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ2(SelectedFrame);

                dx = FrameX - Frame2X;
                dy = FrameY - Frame2Y;
                dz = FrameZ - Frame2Z;

                dxy = Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2));
                angle1 = (Math.Atan2(dy, dx));
                angle2 = (Math.Atan2(dz, dxy));

                // The corrections are the same as the solid rectangle's: one shared half-diagonal
                // for all four corners.
                CD = Math.Sqrt(Math.Pow(FrameD / 2, 2) + Math.Pow(FrameB / 2, 2));
                CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(FrameD / 2, FrameB / 2);
                CD2 = Math.PI / 2 - Alpha - CD1;
                DL = 2 * CD * Math.Sin(Alpha / 2);
                DR = DL * Math.Cos(CD1);
                DLB = DL * Math.Sin(CD1);
                DRB = DL * Math.Sin(CD2);
                DRT = DL * Math.Cos(CD2);

                // Corners 1–4 are placed at the first end and 5–8 at the second, with the same
                // corner formulas as the solid rectangle.
                for (j = 1; j <= 8; j++) {
                    if (j > 4) {
                        FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX2(SelectedFrame);
                        FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY2(SelectedFrame);
                        FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ2(SelectedFrame);
                    }
                    if ((j == 1) || (j == 5)) {
                        Frame2X = FrameX - ((FrameB / 2 + DRB) * Math.Sin(angle1)) - ((FrameD / 2 - DRT) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY + ((FrameB / 2 + DRB) * Math.Cos(angle1)) - ((FrameD / 2 - DRT) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ + ((FrameD / 2 - DRT) * Math.Cos(angle2));
                    }

                    if ((j == 2) || (j == 6)) {
                        Frame2X = FrameX + ((FrameB / 2 - DR) * Math.Sin(angle1)) - ((FrameD / 2 + DLB) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY - ((FrameB / 2 - DR) * Math.Cos(angle1)) - ((FrameD / 2 + DLB) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ + ((FrameD / 2 + DLB) * Math.Cos(angle2));
                    }

                    if ((j == 3) || (j == 7)) {
                        Frame2X = FrameX + ((FrameB / 2 + DRB) * Math.Sin(angle1)) + ((FrameD / 2 - DRT) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY - ((FrameB / 2 + DRB) * Math.Cos(angle1)) + ((FrameD / 2 - DRT) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ - ((FrameD / 2 - DRT) * Math.Cos(angle2));
                    }

                    if ((j == 4) || (j == 8)) {
                        Frame2X = FrameX - ((FrameB / 2 - DR) * Math.Sin(angle1)) + ((FrameD / 2 + DLB) * Math.Sin(angle2) * Math.Cos(angle1));
                        Frame2Y = FrameY + ((FrameB / 2 - DR) * Math.Cos(angle1)) + ((FrameD / 2 + DLB) * Math.Sin(angle2) * Math.Sin(angle1));
                        Frame2Z = FrameZ - ((FrameD / 2 + DLB) * Math.Cos(angle2));
                    }
                    arrFrameX[j] = Frame2X;
                    arrFrameY[j] = Frame2Y;
                    arrFrameZ[j] = Frame2Z;
                }

                // Four side quads, covering edges 4–1, 1–2, 2–3 and 3–4, with Types 1 to 4.
                for (int face = 1; face <= 4; face++) {
                    if (face == 1) {
                        b = 1;
                        FJ1 = 1;
                        FJ2 = 5;
                        FJ3 = 8;
                        FJ4 = 4;
                    }

                    if (face == 2) {
                        b = 2;
                        FJ1 = 1;
                        FJ2 = 5;
                        FJ3 = 6;
                        FJ4 = 2;
                    }

                    if (face == 3) {
                        b = 3;
                        FJ1 = 2;
                        FJ2 = 6;
                        FJ3 = 7;
                        FJ4 = 3;
                    }

                    if (face == 4) {
                        b = 4;
                        FJ1 = 4;
                        FJ2 = 8;
                        FJ3 = 7;
                        FJ4 = 3;
                    }
                    // A failure leaves only the sides written so far. There are no caps to lose.
                    if (!MIBEZO.Core.Model.LegacySurfaceFrameAllocator.TryAllocateNext(true))
                        return;

                    SurfaceFrame.Type[SurfaceFrame.Number] = b;
                    SurfaceFrame.XReal[SurfaceFrame.Number, 1] = arrFrameX[FJ1];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 1] = arrFrameY[FJ1];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 1] = arrFrameZ[FJ1];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 2] = arrFrameX[FJ2];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 2] = arrFrameY[FJ2];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 2] = arrFrameZ[FJ2];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 3] = arrFrameX[FJ3];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 3] = arrFrameY[FJ3];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 3] = arrFrameZ[FJ3];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 4] = arrFrameX[FJ4];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 4] = arrFrameY[FJ4];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 4] = arrFrameZ[FJ4];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 5] = arrFrameX[FJ1];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 5] = arrFrameY[FJ1];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 5] = arrFrameZ[FJ1];
                    SurfaceFrame.InFrame[SurfaceFrame.Number] = SelectedFrame;
                    SurfaceFrame.PointNumbers[SurfaceFrame.Number] = 5;
                }
            }

            // Pipe. It uses the same vertex ring as the solid round, but emits only the side
            // quads, each Type 5, and no caps. That gives CirclePoints surfaces.
            if (Shape == "P") {
                int circlePoint = Myglobals.CirclePoints;
                int FJ1 = 0;
                int FJ2 = 0;
                int FJ3 = 0;
                int FJ4 = 0;

                // There are 2·circlePoint+1 slots, used 1-based, indexed exactly as for the solid
                // round.
                var arrFrameX = new double[2 * circlePoint + 1];
                var arrFrameY = new double[2 * circlePoint + 1];
                var arrFrameZ = new double[2 * circlePoint + 1];

                FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX1(SelectedFrame);
                FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY1(SelectedFrame);
                FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ1(SelectedFrame);
                Frame2X = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX2(SelectedFrame);
                Frame2Y = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY2(SelectedFrame);
                Frame2Z = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ2(SelectedFrame);

                dx = FrameX - Frame2X;
                dy = FrameY - Frame2Y;
                dz = FrameZ - Frame2Z;

                dxy = Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2));
                angle1 = (Math.Atan2(dy, dx));
                angle2 = (Math.Atan2(dz, dxy));
                double angle3 = 2 * Math.PI / circlePoint;
                double L3D = (double)(FrameD / 2);

                int k = 0;
                for (j = 1; j <= 2 * circlePoint; j++) {

                    if (j > circlePoint) {
                        FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX2(SelectedFrame);
                        FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY2(SelectedFrame);
                        FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ2(SelectedFrame);
                        k = circlePoint;
                    }
                    double angle4 = angle3 * (j - k);
                    Frame2X = FrameX + (Math.Cos(angle4) * L3D * Math.Sin(angle1) - Math.Sin(angle4) * L3D * Math.Sin(angle2) * Math.Cos(angle1));
                    Frame2Y = FrameY - (Math.Cos(angle4) * L3D * Math.Cos(angle1) + Math.Sin(angle4) * L3D * Math.Sin(angle2) * Math.Sin(angle1));
                    Frame2Z = FrameZ + (Math.Sin(angle4) * L3D * Math.Cos(angle2));

                    arrFrameX[j] = Frame2X;
                    arrFrameY[j] = Frame2Y;
                    arrFrameZ[j] = Frame2Z;
                }

                // Quad j joins vertices j and j+1 at the first end with the matching vertices at
                // the second end. The last quad wraps to vertex 1, as in the solid round.
                for (j = 1; j <= circlePoint; j++) {
                    FJ1 = j;
                    FJ2 = j + 1;
                    FJ3 = j + circlePoint + 1;
                    FJ4 = j + circlePoint;
                    if (j == circlePoint) {
                        FJ1 = circlePoint;
                        FJ2 = 1;
                        FJ3 = 1 + circlePoint;
                        FJ4 = 2 * circlePoint;
                    }
                    // Pipe sides use Type 5, where the solid round's sides use Type 1.
                    b = 5;
                    if (!MIBEZO.Core.Model.LegacySurfaceFrameAllocator.TryAllocateNext(true))
                        return;

                    SurfaceFrame.Type[SurfaceFrame.Number] = b;
                    SurfaceFrame.XReal[SurfaceFrame.Number, 1] = arrFrameX[FJ1];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 1] = arrFrameY[FJ1];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 1] = arrFrameZ[FJ1];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 2] = arrFrameX[FJ2];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 2] = arrFrameY[FJ2];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 2] = arrFrameZ[FJ2];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 3] = arrFrameX[FJ3];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 3] = arrFrameY[FJ3];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 3] = arrFrameZ[FJ3];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 4] = arrFrameX[FJ4];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 4] = arrFrameY[FJ4];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 4] = arrFrameZ[FJ4];
                    SurfaceFrame.XReal[SurfaceFrame.Number, 5] = arrFrameX[FJ1];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 5] = arrFrameY[FJ1];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 5] = arrFrameZ[FJ1];

                    SurfaceFrame.InFrame[SurfaceFrame.Number] = SelectedFrame;
                    SurfaceFrame.PointNumbers[SurfaceFrame.Number] = 5;
                }
            }

            // Double angle. The single-angle outline is built twice in one loop. Each pass emits
            // two caps and six sides, giving 16 surfaces in all. The slot arrays are reused, and
            // each pass overwrites all twelve entries.
            if (Shape == "2L") {
                // Width is the section's B, as for the single angle.
                FrameB = FrameTL;
                int FJ1 = 0;
                int FJ2 = 0;
                int FJ3 = 0;
                int FJ4 = 0;

                var arrFrameX = new double[13];
                var arrFrameY = new double[13];
                var arrFrameZ = new double[13];

                // Frame22 starts at 0 and is set to 1 for the second pass only.
                double Frame22 = 0;
                // The Alpha changes accumulate across both passes. For a non-type-2 frame with a
                // 30° rotation and Rotated33 0, Alpha starts at 210°, and pass 2 negates it to
                // -210°.
                if (StructuralModelAnalysisBridge.GetFrameType(SelectedFrame) != 2)
                    Alpha = Alpha + Math.PI;

                // Rotated33=1 adds a further half turn before either pass.
                if (SectionStoreAccess.EnsureSection(StructuralModelAnalysisBridge.GetFrameSection(SelectedFrame)).Rotated33 == 1)
                    Alpha = Alpha + Math.PI;

                // Pass 2 sets Frame22 and negates Alpha. It builds from the second joint, as in
                // the mirrored single angle, producing the second angle facing the first.
                for (int d0 = 1; d0 <= 2; d0++) {
                    if (d0 == 2) {
                        Frame22 = 1;
                        Alpha = -Alpha;
                    }
                    // X is replaced each pass by -(FrameTLB/2), from the section's BFB, so the
                    // outline's X reference comes from that half width rather than the section's
                    // X.
                    X = -(FrameTLB / 2);
                    // When Frame22 is 1 the ends are swapped, and the direction below reverses
                    // with them.
                    if (Frame22 == 1) {
                        Frame2X = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX1(SelectedFrame);
                        Frame2Y = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY1(SelectedFrame);
                        Frame2Z = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ1(SelectedFrame);
                        FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX2(SelectedFrame);
                        FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY2(SelectedFrame);
                        FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ2(SelectedFrame);
                    }
                    else {
                        FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX1(SelectedFrame);
                        FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY1(SelectedFrame);
                        FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ1(SelectedFrame);
                        Frame2X = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX2(SelectedFrame);
                        Frame2Y = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY2(SelectedFrame);
                        Frame2Z = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ2(SelectedFrame);
                    }
                    dx = FrameX - Frame2X;
                    dy = FrameY - Frame2Y;
                    dz = FrameZ - Frame2Z;

                    dxy = Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2));
                    angle1 = (Math.Atan2(dy, dx));
                    angle2 = (Math.Atan2(dz, dxy));
                    // For frame type 2, each pass adds π after any negation. Example with a 30°
                    // rotation: pass 1 gives 210°, and pass 2 gives -210°+180° = -30°.
                    if (StructuralModelAnalysisBridge.GetFrameType(SelectedFrame) == 2) Alpha = Alpha + Math.PI;

                    // There are six correction sets, as in the single angle. Each is recomputed
                    // per pass because Alpha differs between passes.
                    CD = Math.Sqrt(Math.Pow(FrameD - Y, 2) + Math.Pow(X, 2));
                    CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(FrameD - Y, X);
                    CD2 = Math.PI / 2 - Alpha - CD1;
                    DL = (2 * CD * Math.Sin(Alpha / 2));
                    double DRB1 = DL * Math.Sin(CD2);
                    double DRT1 = DL * Math.Cos(CD2);

                    // Set 2 uses TW here, where the single angle uses TWB. Corner 2 below matches
                    // it with TW.
                    CD = Math.Sqrt(Math.Pow(FrameD - Y, 2) + Math.Pow(X - FrameTwL, 2));
                    CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(FrameD - Y, X - FrameTwL);
                    CD2 = Math.PI / 2 - Alpha - CD1;
                    DL = (2 * CD * Math.Sin(Alpha / 2));
                    double DRB2 = DL * Math.Sin(CD2);
                    double DRT2 = DL * Math.Cos(CD2);

                    CD = Math.Sqrt(Math.Pow(Y - FrameTtL, 2) + Math.Pow(X - FrameTwL, 2));
                    CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y - FrameTtL, X - FrameTwL);
                    CD2 = Math.PI / 2 - Alpha - CD1;
                    DL = (2 * CD * Math.Sin(Alpha / 2));
                    double DR3 = DL * Math.Cos(CD1);
                    double DLB3 = DL * Math.Sin(CD1);

                    CD = Math.Sqrt(Math.Pow(Y - FrameTtL, 2) + Math.Pow(FrameB - X, 2));
                    CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y - FrameTtL, FrameB - X);
                    CD2 = Math.PI / 2 - Alpha - CD1;
                    DL = (2 * CD * Math.Sin(Alpha / 2));
                    double DRB4 = DL * Math.Sin(CD2);
                    double DRT4 = DL * Math.Cos(CD2);

                    CD = Math.Sqrt(Math.Pow(Y, 2) + Math.Pow(FrameB - X, 2));
                    CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y, FrameB - X);
                    CD2 = Math.PI / 2 - Alpha - CD1;
                    DL = (2 * CD * Math.Sin(Alpha / 2));
                    double DRB5 = DL * Math.Sin(CD2);
                    double DRT5 = DL * Math.Cos(CD2);

                    CD = Math.Sqrt(Math.Pow(Y, 2) + Math.Pow(X, 2));
                    CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y, X);
                    CD2 = Math.PI / 2 - Alpha - CD1;
                    DL = (2 * CD * Math.Sin(Alpha / 2));
                    double DR6 = DL * Math.Cos(CD1);
                    double DLB6 = DL * Math.Sin(CD1);

                    // The corners follow the single-angle order. Slots 1–6 are at the end chosen
                    // first and 7–12 at the other; on pass 2 that puts slots 7–12 at the first
                    // joint.
                    for (j = 1; j <= 12; j++) {
                        if (j > 6) {
                            if (Frame22 == 1) {
                                FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX1(SelectedFrame);
                                FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY1(SelectedFrame);
                                FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ1(SelectedFrame);
                            }
                            else {
                                FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX2(SelectedFrame);
                                FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY2(SelectedFrame);
                                FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ2(SelectedFrame);
                            }
                        }
                        if ((j == 1) || (j == 7)) {
                            Frame2X = FrameX - ((X + DRB1) * Math.Sin(angle1)) - ((FrameD - Y - DRT1) * Math.Sin(angle2) * Math.Cos(angle1));
                            Frame2Y = FrameY + ((X + DRB1) * Math.Cos(angle1)) - ((FrameD - Y - DRT1) * Math.Sin(angle2) * Math.Sin(angle1));
                            Frame2Z = FrameZ + ((FrameD - Y - DRT1) * Math.Cos(angle2));
                        }

                        if ((j == 2) || (j == 8)) {
                            Frame2X = FrameX - ((X - FrameTwL + DRB2) * Math.Sin(angle1)) - ((FrameD - Y - DRT2) * Math.Sin(angle2) * Math.Cos(angle1));
                            Frame2Y = FrameY + ((X - FrameTwL + DRB2) * Math.Cos(angle1)) - ((FrameD - Y - DRT2) * Math.Sin(angle2) * Math.Sin(angle1));
                            Frame2Z = FrameZ + ((FrameD - Y - DRT2) * Math.Cos(angle2));
                        }

                        if ((j == 3) || (j == 9)) {
                            Frame2X = FrameX - ((X - FrameTwL - DR3) * Math.Sin(angle1)) + ((Y - FrameTtL + DLB3) * Math.Sin(angle2) * Math.Cos(angle1));
                            Frame2Y = FrameY + ((X - FrameTwL - DR3) * Math.Cos(angle1)) + ((Y - FrameTtL + DLB3) * Math.Sin(angle2) * Math.Sin(angle1));
                            Frame2Z = FrameZ - ((Y - FrameTtL + DLB3) * Math.Cos(angle2));
                        }

                        if ((j == 4) || (j == 10)) {
                            Frame2X = FrameX + ((FrameB - X + DRB4) * Math.Sin(angle1)) + ((Y - FrameTtL - DRT4) * Math.Sin(angle2) * Math.Cos(angle1));
                            Frame2Y = FrameY - ((FrameB - X + DRB4) * Math.Cos(angle1)) + ((Y - FrameTtL - DRT4) * Math.Sin(angle2) * Math.Sin(angle1));
                            Frame2Z = FrameZ - ((Y - FrameTtL - DRT4) * Math.Cos(angle2));
                        }

                        if ((j == 5) || (j == 11)) {
                            Frame2X = FrameX + ((FrameB - X + DRB5) * Math.Sin(angle1)) + ((Y - DRT5) * Math.Sin(angle2) * Math.Cos(angle1));
                            Frame2Y = FrameY - ((FrameB - X + DRB5) * Math.Cos(angle1)) + ((Y - DRT5) * Math.Sin(angle2) * Math.Sin(angle1));
                            Frame2Z = FrameZ - ((Y - DRT5) * Math.Cos(angle2));
                        }

                        if ((j == 6) || (j == 12)) {
                            Frame2X = FrameX - ((X - DR6) * Math.Sin(angle1)) + ((Y + DLB6) * Math.Sin(angle2) * Math.Cos(angle1));
                            Frame2Y = FrameY + ((X - DR6) * Math.Cos(angle1)) + ((Y + DLB6) * Math.Sin(angle2) * Math.Sin(angle1));
                            Frame2Z = FrameZ - ((Y + DLB6) * Math.Cos(angle2));
                        }
                        arrFrameX[j] = Frame2X;
                        arrFrameY[j] = Frame2Y;
                        arrFrameZ[j] = Frame2Z;
                    }

                    // Each pass writes its own first cap of six corners plus corner 1: seven
                    // points, Type 5.
                    b = 5;

                    if (!MIBEZO.Core.Model.LegacySurfaceFrameAllocator.TryAllocateNext(true))
                        return;

                    SurfaceFrame.Type[SurfaceFrame.Number] = b;
                    for (j = 1; j <= 6; j++) {
                        SurfaceFrame.XReal[SurfaceFrame.Number, j] = arrFrameX[j];
                        SurfaceFrame.YReal[SurfaceFrame.Number, j] = arrFrameY[j];
                        SurfaceFrame.ZReal[SurfaceFrame.Number, j] = arrFrameZ[j];
                    }

                    SurfaceFrame.XReal[SurfaceFrame.Number, 7] = arrFrameX[1];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 7] = arrFrameY[1];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 7] = arrFrameZ[1];
                    SurfaceFrame.InFrame[SurfaceFrame.Number] = SelectedFrame;

                    SurfaceFrame.PointNumbers[SurfaceFrame.Number] = 7;

                    // The second cap of this pass copies slots 7–12 and closes with slot 7.
                    if (!MIBEZO.Core.Model.LegacySurfaceFrameAllocator.TryAllocateNext(true))
                        return;
                    SurfaceFrame.Type[SurfaceFrame.Number] = b;
                    for (j = 1; j <= 6; j++) {
                        SurfaceFrame.XReal[SurfaceFrame.Number, j] = arrFrameX[6 + j];
                        SurfaceFrame.YReal[SurfaceFrame.Number, j] = arrFrameY[6 + j];
                        SurfaceFrame.ZReal[SurfaceFrame.Number, j] = arrFrameZ[6 + j];
                    }

                    SurfaceFrame.XReal[SurfaceFrame.Number, 7] = arrFrameX[7];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 7] = arrFrameY[7];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 7] = arrFrameZ[7];
                    SurfaceFrame.InFrame[SurfaceFrame.Number] = SelectedFrame;

                    SurfaceFrame.PointNumbers[SurfaceFrame.Number] = 7;

                    // Each pass writes six side quads with the single angle's face order and
                    // Types.
                    for (int face = 1; face < 7; face++) {
                        if (face == 1) {
                            b = 4;
                            FJ1 = 1;
                            FJ2 = 7;
                            FJ3 = 12;
                            FJ4 = 6;
                        }

                        if (face == 2) {
                            b = 1;
                            FJ1 = 1;
                            FJ2 = 7;
                            FJ3 = 8;
                            FJ4 = 2;
                        }

                        if (face == 3) {
                            b = 2;
                            FJ1 = 2;
                            FJ2 = 8;
                            FJ3 = 9;
                            FJ4 = 3;
                        }

                        if (face == 4) {
                            b = 1;
                            FJ1 = 3;
                            FJ2 = 9;
                            FJ3 = 10;
                            FJ4 = 4;
                        }

                        if (face == 5) {
                            b = 2;
                            FJ1 = 4;
                            FJ2 = 10;
                            FJ3 = 11;
                            FJ4 = 5;
                        }

                        if (face == 6) {
                            b = 3;
                            FJ1 = 6;
                            FJ2 = 12;
                            FJ3 = 11;
                            FJ4 = 5;
                        }

                        if (!MIBEZO.Core.Model.LegacySurfaceFrameAllocator.TryAllocateNext(true))
                            return;

                        SurfaceFrame.Type[SurfaceFrame.Number] = b;
                        SurfaceFrame.XReal[SurfaceFrame.Number, 1] = arrFrameX[FJ1];
                        SurfaceFrame.YReal[SurfaceFrame.Number, 1] = arrFrameY[FJ1];
                        SurfaceFrame.ZReal[SurfaceFrame.Number, 1] = arrFrameZ[FJ1];
                        SurfaceFrame.XReal[SurfaceFrame.Number, 2] = arrFrameX[FJ2];
                        SurfaceFrame.YReal[SurfaceFrame.Number, 2] = arrFrameY[FJ2];
                        SurfaceFrame.ZReal[SurfaceFrame.Number, 2] = arrFrameZ[FJ2];
                        SurfaceFrame.XReal[SurfaceFrame.Number, 3] = arrFrameX[FJ3];
                        SurfaceFrame.YReal[SurfaceFrame.Number, 3] = arrFrameY[FJ3];
                        SurfaceFrame.ZReal[SurfaceFrame.Number, 3] = arrFrameZ[FJ3];
                        SurfaceFrame.XReal[SurfaceFrame.Number, 4] = arrFrameX[FJ4];
                        SurfaceFrame.YReal[SurfaceFrame.Number, 4] = arrFrameY[FJ4];
                        SurfaceFrame.ZReal[SurfaceFrame.Number, 4] = arrFrameZ[FJ4];
                        SurfaceFrame.XReal[SurfaceFrame.Number, 5] = arrFrameX[FJ1];
                        SurfaceFrame.YReal[SurfaceFrame.Number, 5] = arrFrameY[FJ1];
                        SurfaceFrame.ZReal[SurfaceFrame.Number, 5] = arrFrameZ[FJ1];
                        SurfaceFrame.InFrame[SurfaceFrame.Number] = SelectedFrame;
                        SurfaceFrame.PointNumbers[SurfaceFrame.Number] = 5;
                    }
                }
            }

            // Double channel. The channel outline is built twice, and the second pass is mirrored
            // by swapping ends and negating Alpha. That gives 20 surfaces in all. Rotated22 and
            // Rotated33 are not read here.
            if (Shape == "2C") {
                // Y is flipped once, outside the loop, so both passes use the same value.
                Y = FrameD - Y;
                int FJ1 = 0;
                int FJ2 = 0;
                int FJ3 = 0;
                int FJ4 = 0;

                var arrFrameX = new double[17];
                var arrFrameY = new double[17];
                var arrFrameZ = new double[17];

                // Frame22 starts at 0 and is set to 1 on pass 2 only. Only the second pass swaps
                // ends.
                double Frame22 = 0;
                // Each pass overwrites all sixteen slots before writing its surfaces, so the
                // pass-1 values never leak into pass 2.
                for (int d0 = 1; d0 <= 2; d0++) {
                    if (d0 == 2) {
                        Frame22 = 1;
                        Alpha = -Alpha;
                    }
                    // X is reset each pass to -(FrameTLB/2), so the channel's reference distance
                    // comes from BFB.
                    X = -(FrameTLB / 2);
                    if (Frame22 == 1) {
                        Frame2X = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX1(SelectedFrame);
                        Frame2Y = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY1(SelectedFrame);
                        Frame2Z = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ1(SelectedFrame);
                        FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX2(SelectedFrame);
                        FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY2(SelectedFrame);
                        FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ2(SelectedFrame);
                    }
                    else {
                        FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX1(SelectedFrame);
                        FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY1(SelectedFrame);
                        FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ1(SelectedFrame);
                        Frame2X = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX2(SelectedFrame);
                        Frame2Y = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY2(SelectedFrame);
                        Frame2Z = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ2(SelectedFrame);
                    }

                    dx = FrameX - Frame2X;
                    dy = FrameY - Frame2Y;
                    dz = FrameZ - Frame2Z;

                    dxy = Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2));
                    angle1 = (Math.Atan2(dy, dx));
                    angle2 = (Math.Atan2(dz, dxy));
                    // For frame type 2, each pass adds π after any negation. Example with a 30°
                    // rotation: pass 1 uses 210°, and pass 2 uses -210°+180° = -30°.
                    if (StructuralModelAnalysisBridge.GetFrameType(SelectedFrame) == 2) Alpha = Alpha + Math.PI;

                    // The eight correction sets are paired exactly as in the single channel, and
                    // are recomputed per pass with that pass's Alpha.
                    CD = Math.Sqrt(Math.Pow(Y, 2) + Math.Pow(X, 2));
                    CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y, X);
                    CD2 = Math.PI / 2 - Alpha - CD1;
                    DL = 2 * CD * Math.Sin(Alpha / 2);
                    double DRB1 = DL * Math.Sin(CD2);
                    double DRT1 = DL * Math.Cos(CD2);

                    CD = Math.Sqrt(Math.Pow(Y, 2) + Math.Pow(FrameB - X, 2));
                    CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y, FrameB - X);
                    CD2 = Math.PI / 2 - Alpha - CD1;
                    DL = 2 * CD * Math.Sin(Alpha / 2);
                    double DR2 = DL * Math.Cos(CD1);
                    double DLB2 = DL * Math.Sin(CD1);

                    CD = Math.Sqrt(Math.Pow(Y - FrameTtL, 2) + Math.Pow(FrameB - X, 2));
                    CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y - FrameTtL, FrameB - X);
                    CD2 = Math.PI / 2 - Alpha - CD1;
                    DL = 2 * CD * Math.Sin(Alpha / 2);
                    double DR3 = DL * Math.Cos(CD1);
                    double DLB3 = DL * Math.Sin(CD1);

                    CD = Math.Sqrt(Math.Pow(Y - FrameTtL, 2) + Math.Pow(X - FrameTwL, 2));
                    CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y - FrameTtL, X - FrameTwL);
                    CD2 = Math.PI / 2 - Alpha - CD1;
                    DL = 2 * CD * Math.Sin(Alpha / 2);
                    double DRB4 = DL * Math.Sin(CD2);
                    double DRT4 = DL * Math.Cos(CD2);

                    CD = Math.Sqrt(Math.Pow(Y - FrameTtL, 2) + Math.Pow(X - FrameTwL, 2));
                    CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y - FrameTtL, X - FrameTwL);
                    CD2 = Math.PI / 2 - Alpha - CD1;
                    DL = 2 * CD * Math.Sin(Alpha / 2);
                    double DR5 = DL * Math.Cos(CD1);
                    double DLB5 = DL * Math.Sin(CD1);

                    CD = Math.Sqrt(Math.Pow(Y - FrameTtL, 2) + Math.Pow(FrameB - X, 2));
                    CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y - FrameTtL, FrameB - X);
                    CD2 = Math.PI / 2 - Alpha - CD1;
                    DL = 2 * CD * Math.Sin(Alpha / 2);
                    double DRB6 = DL * Math.Sin(CD2);
                    double DRT6 = DL * Math.Cos(CD2);

                    CD = Math.Sqrt(Math.Pow(Y, 2) + Math.Pow(FrameB - X, 2));
                    CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y, FrameB - X);
                    CD2 = Math.PI / 2 - Alpha - CD1;
                    DL = 2 * CD * Math.Sin(Alpha / 2);
                    double DRB7 = DL * Math.Sin(CD2);
                    double DRT7 = DL * Math.Cos(CD2);

                    CD = Math.Sqrt(Math.Pow(Y, 2) + Math.Pow(X, 2));
                    CD1 = (Math.PI - Alpha) / 2 - Math.Atan2(Y, X);
                    CD2 = Math.PI / 2 - Alpha - CD1;
                    DL = 2 * CD * Math.Sin(Alpha / 2);
                    double DR8 = DL * Math.Cos(CD1);
                    double DLB8 = DL * Math.Sin(CD1);

                    // The corner formulas match the single channel. On pass 2, slots 1–8 are at
                    // the second joint and 9–16 at the first.
                    for (j = 1; j <= 16; j++) {
                        if (j > 8) {
                            if (Frame22 == 1) {
                                FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX1(SelectedFrame);
                                FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY1(SelectedFrame);
                                FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameFirstJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ1(SelectedFrame);
                            }
                            else {
                                FrameX = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaX2(SelectedFrame);
                                FrameY = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaY2(SelectedFrame);
                                FrameZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetFrameSecondJoint(SelectedFrame)) + StructuralModelAnalysisBridge.GetFrameDeltaZ2(SelectedFrame);
                            }
                        }
                        if ((j == 1) || (j == 9)) {
                            Frame2X = FrameX - ((X + DRB1) * Math.Sin(angle1)) - ((Y - DRT1) * Math.Sin(angle2) * Math.Cos(angle1));
                            Frame2Y = FrameY + ((X + DRB1) * Math.Cos(angle1)) - ((Y - DRT1) * Math.Sin(angle2) * Math.Sin(angle1));
                            Frame2Z = FrameZ + ((Y - DRT1) * Math.Cos(angle2));
                        }

                        if ((j == 2) || (j == 10)) {
                            Frame2X = FrameX + ((FrameB - X - DR2) * Math.Sin(angle1)) - ((Y + DLB2) * Math.Sin(angle2) * Math.Cos(angle1));
                            Frame2Y = FrameY - ((FrameB - X - DR2) * Math.Cos(angle1)) - ((Y + DLB2) * Math.Sin(angle2) * Math.Sin(angle1));
                            Frame2Z = FrameZ + ((Y + DLB2) * Math.Cos(angle2));
                        }

                        if ((j == 3) || (j == 11)) {
                            Frame2X = FrameX + ((FrameB - X - DR3) * Math.Sin(angle1)) - ((Y - FrameTtL + DLB3) * Math.Sin(angle2) * Math.Cos(angle1));
                            Frame2Y = FrameY - ((FrameB - X - DR3) * Math.Cos(angle1)) - ((Y - FrameTtL + DLB3) * Math.Sin(angle2) * Math.Sin(angle1));
                            Frame2Z = FrameZ + ((Y - FrameTtL + DLB3) * Math.Cos(angle2));
                        }

                        if ((j == 4) || (j == 12)) {
                            Frame2X = FrameX - ((X - FrameTwL + DRB4) * Math.Sin(angle1)) - ((Y - FrameTtL - DRT4) * Math.Sin(angle2) * Math.Cos(angle1));
                            Frame2Y = FrameY + ((X - FrameTwL + DRB4) * Math.Cos(angle1)) - ((Y - FrameTtL - DRT4) * Math.Sin(angle2) * Math.Sin(angle1));
                            Frame2Z = FrameZ + ((Y - DRT4 - FrameTtL) * Math.Cos(angle2));
                        }

                        if ((j == 5) || (j == 13)) {
                            Frame2X = FrameX - ((X - FrameTwL - DR5) * Math.Sin(angle1)) + ((Y - FrameTtL + DLB5) * Math.Sin(angle2) * Math.Cos(angle1));
                            Frame2Y = FrameY + ((X - FrameTwL - DR5) * Math.Cos(angle1)) + ((Y - FrameTtL + DLB5) * Math.Sin(angle2) * Math.Sin(angle1));
                            Frame2Z = FrameZ - ((Y - FrameTtL + DLB5) * Math.Cos(angle2));
                        }

                        if ((j == 6) || (j == 14)) {
                            Frame2X = FrameX + ((FrameB - X + DRB6) * Math.Sin(angle1)) + ((Y - FrameTtL - DRT6) * Math.Sin(angle2) * Math.Cos(angle1));
                            Frame2Y = FrameY - ((FrameB - X + DRB6) * Math.Cos(angle1)) + ((Y - FrameTtL - DRT6) * Math.Sin(angle2) * Math.Sin(angle1));
                            Frame2Z = FrameZ - ((Y - FrameTtL - DRT6) * Math.Cos(angle2));
                        }

                        if ((j == 7) || (j == 15)) {
                            Frame2X = FrameX + ((FrameB - X + DRB7) * Math.Sin(angle1)) + ((Y - DRT7) * Math.Sin(angle2) * Math.Cos(angle1));
                            Frame2Y = FrameY - ((FrameB - X + DRB7) * Math.Cos(angle1)) + ((Y - DRT7) * Math.Sin(angle2) * Math.Sin(angle1));
                            Frame2Z = FrameZ - ((Y - DRT7) * Math.Cos(angle2));
                        }

                        if ((j == 8) || (j == 16)) {
                            Frame2X = FrameX - ((X - DR8) * Math.Sin(angle1)) + ((Y + DLB8) * Math.Sin(angle2) * Math.Cos(angle1));
                            Frame2Y = FrameY + ((X - DR8) * Math.Cos(angle1)) + ((Y + DLB8) * Math.Sin(angle2) * Math.Sin(angle1));
                            Frame2Z = FrameZ - ((Y + DLB8) * Math.Cos(angle2));
                        }

                        arrFrameX[j] = Frame2X;
                        arrFrameY[j] = Frame2Y;
                        arrFrameZ[j] = Frame2Z;
                    }

                    // Each pass writes its first cap of eight corners plus corner 1: nine points,
                    // Type 5.
                    b = 5;
                    if (!MIBEZO.Core.Model.LegacySurfaceFrameAllocator.TryAllocateNext(true))
                        return;

                    SurfaceFrame.Type[SurfaceFrame.Number] = b;
                    for (j = 1; j <= 8; j++) {
                        SurfaceFrame.XReal[SurfaceFrame.Number, j] = arrFrameX[j];
                        SurfaceFrame.YReal[SurfaceFrame.Number, j] = arrFrameY[j];
                        SurfaceFrame.ZReal[SurfaceFrame.Number, j] = arrFrameZ[j];
                    }

                    SurfaceFrame.XReal[SurfaceFrame.Number, 9] = arrFrameX[1];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 9] = arrFrameY[1];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 9] = arrFrameZ[1];
                    SurfaceFrame.InFrame[SurfaceFrame.Number] = SelectedFrame;

                    SurfaceFrame.PointNumbers[SurfaceFrame.Number] = 9;

                    // The second cap of this pass is built from slots 9–16 and closed with slot 9.
                    if (!MIBEZO.Core.Model.LegacySurfaceFrameAllocator.TryAllocateNext(true))
                        return;
                    SurfaceFrame.Type[SurfaceFrame.Number] = b;
                    for (j = 1; j <= 8; j++) {
                        SurfaceFrame.XReal[SurfaceFrame.Number, j] = arrFrameX[8 + j];
                        SurfaceFrame.YReal[SurfaceFrame.Number, j] = arrFrameY[8 + j];
                        SurfaceFrame.ZReal[SurfaceFrame.Number, j] = arrFrameZ[8 + j];
                    }

                    SurfaceFrame.XReal[SurfaceFrame.Number, 9] = arrFrameX[9];
                    SurfaceFrame.YReal[SurfaceFrame.Number, 9] = arrFrameY[9];
                    SurfaceFrame.ZReal[SurfaceFrame.Number, 9] = arrFrameZ[9];
                    SurfaceFrame.InFrame[SurfaceFrame.Number] = SelectedFrame;

                    SurfaceFrame.PointNumbers[SurfaceFrame.Number] = 9;

                    // Each pass writes eight side quads with the single channel's face order and
                    // Types.
                    for (int face = 1; face <= 8; face++) {
                        if (face == 1) {
                            b = 1;
                            FJ1 = 1;
                            FJ2 = 9;
                            FJ3 = 10;
                            FJ4 = 2;
                        }

                        if (face == 2) {
                            b = 2;
                            FJ1 = 2;
                            FJ2 = 10;
                            FJ3 = 11;
                            FJ4 = 3;
                        }

                        if (face == 3) {
                            b = 3;
                            FJ1 = 4;
                            FJ2 = 12;
                            FJ3 = 11;
                            FJ4 = 3;
                        }

                        if (face == 4) {
                            b = 2;
                            FJ1 = 4;
                            FJ2 = 12;
                            FJ3 = 13;
                            FJ4 = 5;
                        }

                        if (face == 5) {
                            b = 1;
                            FJ1 = 5;
                            FJ2 = 13;
                            FJ3 = 14;
                            FJ4 = 6;
                        }

                        if (face == 6) {
                            b = 2;
                            FJ1 = 6;
                            FJ2 = 14;
                            FJ3 = 15;
                            FJ4 = 7;
                        }

                        if (face == 7) {
                            b = 3;
                            FJ1 = 8;
                            FJ2 = 16;
                            FJ3 = 15;
                            FJ4 = 7;
                        }

                        // Face 8 closes edge 8–1 for this pass, completing that channel's ring of
                        // sides.
                        if (face == 8) {
                            b = 4;
                            FJ1 = 1;
                            FJ2 = 9;
                            FJ3 = 16;
                            FJ4 = 8;
                        }

                        // A failure on pass 2 leaves every surface of pass 1 and the earlier
                        // surfaces of pass 2 in place.
                        if (!MIBEZO.Core.Model.LegacySurfaceFrameAllocator.TryAllocateNext(true))
                            return;

                        SurfaceFrame.Type[SurfaceFrame.Number] = b;
                        SurfaceFrame.XReal[SurfaceFrame.Number, 1] = arrFrameX[FJ1];
                        SurfaceFrame.YReal[SurfaceFrame.Number, 1] = arrFrameY[FJ1];
                        SurfaceFrame.ZReal[SurfaceFrame.Number, 1] = arrFrameZ[FJ1];
                        SurfaceFrame.XReal[SurfaceFrame.Number, 2] = arrFrameX[FJ2];
                        SurfaceFrame.YReal[SurfaceFrame.Number, 2] = arrFrameY[FJ2];
                        SurfaceFrame.ZReal[SurfaceFrame.Number, 2] = arrFrameZ[FJ2];
                        SurfaceFrame.XReal[SurfaceFrame.Number, 3] = arrFrameX[FJ3];
                        SurfaceFrame.YReal[SurfaceFrame.Number, 3] = arrFrameY[FJ3];
                        SurfaceFrame.ZReal[SurfaceFrame.Number, 3] = arrFrameZ[FJ3];
                        SurfaceFrame.XReal[SurfaceFrame.Number, 4] = arrFrameX[FJ4];
                        SurfaceFrame.YReal[SurfaceFrame.Number, 4] = arrFrameY[FJ4];
                        SurfaceFrame.ZReal[SurfaceFrame.Number, 4] = arrFrameZ[FJ4];
                        SurfaceFrame.XReal[SurfaceFrame.Number, 5] = arrFrameX[FJ1];
                        SurfaceFrame.YReal[SurfaceFrame.Number, 5] = arrFrameY[FJ1];
                        SurfaceFrame.ZReal[SurfaceFrame.Number, 5] = arrFrameZ[FJ1];
                        SurfaceFrame.InFrame[SurfaceFrame.Number] = SelectedFrame;
                        SurfaceFrame.PointNumbers[SurfaceFrame.Number] = 5;
                    }
                }
            }
        }
    }
}
