/*
 * Draws the 3D view's faces and edges, and sets the plan tab's title. DrawFaces3d sorts the faces
 * by DistanceP0 and fills them in that order. The fills go through the shared depth buffer when
 * real extruded shapes are on and no diagram or joint/frame force is shown. Otherwise the fills
 * use GDI, and depth is rebuilt from the faces afterward. Face edges are then drawn through the
 * two local helpers that bundle the buffer and Graphics for cco and ccs, followed by shell
 * overlays drawn straight on the same bitmap. RenamePlan builds the plan tab title from the story,
 * the diagram kind and the selected load case, combination or pushover step. It then adds a
 * session suffix when the form is a MainForm.
 */
using MIBEZO.Classes;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace MIBEZO
{
    internal partial class DROWcls
    {
        /// <summary>
        /// Fills every face back to front by DistanceP0 order, draws their outlines, then overlays
        /// selected-face outlines, shell edge releases and selected shell edges on the 3D view
        /// bitmap.
        /// </summary>
        public void DrawFaces3d()
        {
            // With no faces nothing is drawn and the depth buffer is not touched. The ordering
            // below also needs at least one face so that OrderdFaces[1] exists.
            if ((FaceNumber > 0))
            {
                // If the target's Image is not a Bitmap, viewBitmap is null. Then neither Begin
                // nor a GDI fill surface is set up, and fills are handed a state whose gFill is
                // null.
                var viewTarget = MIBEZO.Classes.ViewHosting.ViewRenderTargets.View3DBaseOr(F);
                Bitmap viewBitmap = viewTarget.Image as Bitmap;

                var zb = MIBEZO.Classes.View3D.View3DDepthBuffer.Shared;
                // clearView selects the depth-buffered fill path. It needs extruded shells and
                // real shape on, no joint or frame force display, and no analysis diagram. It
                // matches the global part of the per-face shaded test further down, and adds the
                // ExtrudedShell == 1 requirement.
                bool clearView = MIBEZO.Myglobals.ExtrudedShell == 1 && MIBEZO.Myglobals.DrowRealShape == 1
                                 && Joint.ShowPower == 0 && Frame.ShowPower == 0
                                 && (MIBEZO.Myglobals.IfAnalysis == 0 || MIBEZO.Myglobals.DrawDiagram == 0);

                // gFill stays null on the depth-buffer path. DrawDepthFace passes it along in
                // either case.
                Graphics gFill = null;
                if (clearView && viewBitmap != null)
                    zb.Begin(viewBitmap);
                else
                {
                    // On the GDI path, depth kept from an earlier pass is dropped. A fresh depth
                    // map is built from the faces once all fills are done.
                    zb.ClearRetained();
                    if (viewBitmap != null)
                    {
                        gFill = Graphics.FromImage(viewBitmap);
                        // SourceOver blends the translucent fills over what is already on the
                        // bitmap. Smoothing is off, so polygon fills keep hard edges.
                        gFill.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
                        gFill.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                    }
                }

                // FaceNumbers holds the 1-based face indices 1..FaceNumber, the indexing used by
                // every per-face array here.
                int[] FaceNumbers = new int[FaceNumber];
                int k = 0;
                double Z, Z0, Zr, aaa;
                int Ri, Rf, Ci, Cf, Mi, Mf, dR, dC, dM;
                int Rm, Rs, Cm, Cs, Mm, Ms, ddR, ddC, ddM;
                int Rw, Rd, Cw, Cd, Mw, Md, dRw, dCw, dMw;
                int Rqi, Rf1s, Ram, Dra, Qra, Cqi, dRc, dMc, dCc;
                int ColorR, ColorG, ColorB;
                int PenR, PenG, PenB;
                int Transparency;
                int Transparencybr, TransparencySh, TransparencyFr, TransparencySt, TransparencyWa;
                int Transparencybrunit;
                int Mem, Gp;
                TransformImage T;

                for (k = 0; k <= FaceNumber - 1; k++)
                    FaceNumbers[k] = k + 1;

                // Faces are ordered by ascending DistanceP0 and filled in that order. Faces at
                // equal distance keep their index order because OrderBy is a stable sort.
                OrderdFaces = FaceNumbers.OrderBy(x => DistanceP0[x]).ToList();
                // Inserting 0 at the front makes OrderdFaces 1-based. Entries 1..FaceNumber are
                // faces, and entry 0 is a placeholder that every loop skips.
                OrderdFaces.Insert(0, 0);
                // Z0 and Z are the negated distances of the first and last faces in sort order, so
                // Z0 >= Z. For example, distances 10 and 30 give Z0 = -10 and Z = -30.
                Z0 = -DistanceP0[OrderdFaces[1]];
                Z = -DistanceP0[OrderdFaces[FaceNumber]];
                // aaa is the depth range, 20 in that example. It turns a face's depth Zr into the
                // fraction (Zr - Z) / aaa, which is 0 for the farthest face and 1 for the nearest.
                aaa = Z0 - Z;
                // One face, or all faces at a single distance, give a zero range. Using 1 instead
                // avoids dividing by zero, and every fraction then comes out 0.
                if ((aaa == 0)) aaa = 1;
                // Each shading ramp keeps red in an R variable, blue in an M variable and green in
                // a C variable. This one runs from DimGray (Ri, Mi, Ci) to WhiteSmoke (Rf, Mf,
                // Cf).
                Ri = Color.DimGray.R;
                Rf = Color.WhiteSmoke.R;
                Mi = Color.DimGray.B;
                Mf = Color.WhiteSmoke.B;
                Ci = Color.DimGray.G;
                Cf = Color.WhiteSmoke.G;
                // Each d is start minus end. End plus d times the depth fraction therefore gives
                // the end color at the farthest face and the start color at the nearest. With
                // DimGray red 105 and WhiteSmoke red 245, dR = -140.
                dR = Ri - Rf;
                dM = Mi - Mf;
                dC = Ci - Cf;
                // The type 2 ramp goes from DarkRed at the nearest face to Red at the farthest.
                Rm = Color.DarkRed.R;
                Rs = Color.Red.R;
                Mm = Color.DarkRed.B;
                Ms = Color.Red.B;
                Cm = Color.DarkRed.G;
                Cs = Color.Red.G;
                ddR = Rm - Rs;
                ddM = Mm - Ms;
                ddC = Cm - Cs;
                // The type 4 ramp goes from Brown at the nearest face to SandyBrown at the
                // farthest.
                Rw = Color.Brown.R;
                Rd = Color.SandyBrown.R;
                Mw = Color.Brown.B;
                Md = Color.SandyBrown.B;
                Cw = Color.Brown.G;
                Cd = Color.SandyBrown.G;
                dRw = Rw - Rd;
                dMw = Mw - Md;
                dCw = Cw - Cd;
                // The type 7 ramp goes from Cyan at the nearest face to DarkCyan at the farthest.
                // Rqi/Rf1s pair up for red, Ram/Dra for blue and Qra/Cqi for green.
                Rqi = Color.Cyan.R;
                Rf1s = Color.DarkCyan.R;
                Ram = Color.Cyan.B;
                Dra = Color.DarkCyan.B;
                Qra = Color.Cyan.G;
                Cqi = Color.DarkCyan.G;
                dRc = Rqi - Rf1s;
                dMc = Ram - Dra;
                dCc = Qra - Cqi;

                ColorR = 0;
                ColorG = 0;
                ColorB = 0;
                // Both base alphas rise in steps of 30 from 10. A degree of 0 gives 10, 3 gives
                // 100 and 8 gives 250.
                Transparencybr = 10 + MIBEZO.Myglobals.transparencyDegreeS * 30;
                TransparencySt = 10 + MIBEZO.Myglobals.transparencyDegreeF * 30;
                // Each flat fill's alpha comes from FaceFillAlpha, called with a type code and a
                // source value. Code 10 is used for arch faces, 0 for frames, 1 for shell types 1,
                // 2 and 4, 7 for stair faces and 8 for diaphragms.
                TransparencySh = FaceFillAlpha(10, Shelltransparency);
                TransparencyFr = FaceFillAlpha(0, TransparencySt);
                TransparencyWa = FaceFillAlpha(1, Transparencybr);
                // Solid diaphragm (8): same opacity source as arch shells.
                int TransparencyDiaphragm = FaceFillAlpha(8, Shelltransparency);
                Transparencybrunit = FaceFillAlpha(7, Transparencybr);
                Gp = 0;
                Mem = 0;
                T = new TransformImage();

                // This fill pass walks the sorted list from entry 0 and skips the placeholder, so
                // faces with the smallest DistanceP0 are filled first.
                for (int fi = 0; fi <= FaceNumber; fi++)
                {
                    Pen P = penBorder;
                    int z = OrderdFaces[fi];
                    if (z != 0)
                    {
                        // The array is sized FacePNumbers + 2 so that slots 1..FacePNumbers + 1
                        // can be copied from FaceP3D. Slot 0 keeps the default Point (0,0).
                        Point[] p = new Point[FacePNumbers[z] + 2];
                        int index;
                        int loopTo = FacePNumbers[z] + 1;
                        for (index = 1; index <= loopTo; index++)
                            p[index] = FaceP3D[z, index];
                        // Flat branch: the face gets a translucent per-type fill in any of these
                        // cases: real shape is off, the face type is not an extruded solid, an
                        // analysis diagram is showing, or real shape is on while joint or frame
                        // forces are shown.
                        if ((MIBEZO.Myglobals.DrowRealShape == 0) || !FaceTypeUsesExtrudedSolid(FaceShellType[z]) || ((MIBEZO.Myglobals.IfAnalysis == 1) & (MIBEZO.Myglobals.DrawDiagram != 0)) || ((MIBEZO.Myglobals.DrowRealShape == 1) & ((Joint.ShowPower != 0) || (Frame.ShowPower != 0))))
                        {
                            if ((FaceShellType[z] == 10) || (FaceShellType[z] == 20))
                            {
                                // Arch faces (types 10 and 20) look up their member through
                                // SurfaceArchWall.InShellArch when extruded shells are on or any
                                // arch opening exists. Otherwise FaceMember is passed to
                                // EnsureShellArch directly.
                                if (MIBEZO.Myglobals.ExtrudedShell == 1 || ArchOpeningSupport.HasAnyInstances())
                                    Mem = SurfaceArchWall.InShellArch[FaceMember[z]];
                                else
                                    Mem = FaceMember[z];
                                // Group coloring uses the element's first group (index 1), and
                                // only when ColorbyGroups is 1. Otherwise the type's fixed color
                                // is used. Because & does not short-circuit, EnsureShellArch is
                                // still called when group coloring is off.
                                if (MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(Mem).GroupInCount > 0 & MIBEZO.Myglobals.ColorbyGroups == 1)
                                {
                                    Gp = MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(Mem).GroupIn[1];
                                    ColorR = GroupsElements.ColorR[Gp];
                                    ColorG = GroupsElements.ColorG[Gp];
                                    ColorB = GroupsElements.ColorB[Gp];
                                    DrawDepthFace(Color.FromArgb(TransparencySh, (byte)ColorR, (byte)ColorG, (byte)ColorB), p, z);
                                }
                                else
                                {
                                    DrawDepthFace(Color.FromArgb(TransparencySh, Color.Tan), p, z);
                                }
                            }
                            // Type 0 faces read their group through the frame accessors and fall
                            // back to DarkSlateBlue.
                            if ((FaceShellType[z] == 0))
                            {
                                Mem = FaceMember[z];
                                if ((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameGroupNUM(Mem) > 0) & MIBEZO.Myglobals.ColorbyGroups == 1)
                                {
                                    Gp = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameGroupIN(Mem, 1);
                                    ColorR = GroupsElements.ColorR[Gp];
                                    ColorG = GroupsElements.ColorG[Gp];
                                    ColorB = GroupsElements.ColorB[Gp];
                                    DrawDepthFace(Color.FromArgb(TransparencyFr, (byte)ColorR, (byte)ColorG, (byte)ColorB), p, z);
                                }
                                else
                                {
                                    DrawDepthFace(Color.FromArgb(TransparencyFr, Color.DarkSlateBlue), p, z);
                                }
                            }
                            // Types 1, 2 and 4 share alpha TransparencyWa and differ only in
                            // fallback color: Gray, Red and Brown. When ExtrudedShell is 1,
                            // FaceMember is mapped through SurfaceShell.InShell first.
                            if ((FaceShellType[z] == 1))
                            {
                                if (MIBEZO.Myglobals.ExtrudedShell == 0) Mem = FaceMember[z];
                                if (MIBEZO.Myglobals.ExtrudedShell == 1) Mem = SurfaceShell.InShell[FaceMember[z]];
                                if ((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellGroupNUM(Mem) > 0) & MIBEZO.Myglobals.ColorbyGroups == 1)
                                {
                                    Gp = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellGroupIN(Mem, 1);
                                    ColorR = GroupsElements.ColorR[Gp];
                                    ColorG = GroupsElements.ColorG[Gp];
                                    ColorB = GroupsElements.ColorB[Gp];
                                    DrawDepthFace(Color.FromArgb(TransparencyWa, (byte)ColorR, (byte)ColorG, (byte)ColorB), p, z);
                                }
                                else
                                {
                                    DrawDepthFace(Color.FromArgb(TransparencyWa, Color.Gray), p, z);
                                }
                            }

                            if ((FaceShellType[z] == 2))
                            {
                                if (MIBEZO.Myglobals.ExtrudedShell == 0) Mem = FaceMember[z];
                                if (MIBEZO.Myglobals.ExtrudedShell == 1) Mem = SurfaceShell.InShell[FaceMember[z]];
                                if ((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellGroupNUM(Mem) > 0) & MIBEZO.Myglobals.ColorbyGroups == 1)
                                {
                                    Gp = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellGroupIN(Mem, 1);
                                    ColorR = GroupsElements.ColorR[Gp];
                                    ColorG = GroupsElements.ColorG[Gp];
                                    ColorB = GroupsElements.ColorB[Gp];
                                    DrawDepthFace(Color.FromArgb(TransparencyWa, (byte)ColorR, (byte)ColorG, (byte)ColorB), p, z);
                                }
                                else
                                {
                                    DrawDepthFace(Color.FromArgb(TransparencyWa, Color.Red), p, z);
                                }
                            }

                            if ((FaceShellType[z] == 4))
                            {
                                if (MIBEZO.Myglobals.ExtrudedShell == 0) Mem = FaceMember[z];
                                if (MIBEZO.Myglobals.ExtrudedShell == 1) Mem = SurfaceShell.InShell[FaceMember[z]];
                                if ((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellGroupNUM(Mem) > 0) & MIBEZO.Myglobals.ColorbyGroups == 1)
                                {
                                    Gp = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellGroupIN(Mem, 1);
                                    ColorR = GroupsElements.ColorR[Gp];
                                    ColorG = GroupsElements.ColorG[Gp];
                                    ColorB = GroupsElements.ColorB[Gp];
                                    DrawDepthFace(Color.FromArgb(TransparencyWa, (byte)ColorR, (byte)ColorG, (byte)ColorB), p, z);
                                }
                                else
                                {
                                    DrawDepthFace(Color.FromArgb(TransparencyWa, Color.Brown), p, z);
                                }
                            }
                            // Stair faces index F.StairElement directly by FaceMember and fall
                            // back to DarkCyan.
                            if ((FaceShellType[z] == 7))
                            {
                                Mem = FaceMember[z];
                                if (F.StairElement[Mem].GroupNUM > 0 & MIBEZO.Myglobals.ColorbyGroups == 1)
                                {
                                    Gp = F.StairElement[Mem].GroupIN[1];
                                    ColorR = GroupsElements.ColorR[Gp];
                                    ColorG = GroupsElements.ColorG[Gp];
                                    ColorB = GroupsElements.ColorB[Gp];
                                    DrawDepthFace(Color.FromArgb(Transparencybrunit, (byte)ColorR, (byte)ColorG, (byte)ColorB), p, z);
                                }
                                else
                                {
                                    DrawDepthFace(Color.FromArgb(Transparencybrunit, Color.DarkCyan), p, z);
                                }
                            }
                            // Diaphragm faces carry their own color in FaceColorR/G/B and have no
                            // group coloring.
                            if ((FaceShellType[z] == 8))
                            {
                                DrawDepthFace(Color.FromArgb(TransparencyDiaphragm, (byte)FaceColorR[z], (byte)FaceColorG[z], (byte)FaceColorB[z]), p, z);
                            }
                        }
                        // Shaded branch: opaque, depth-ramped fills for extruded-solid faces in
                        // real-shape mode with no diagram or force display. When DrowRealShape and
                        // IfAnalysis are each 0 or 1, this test is the exact opposite of the flat
                        // test, so each face takes exactly one branch.
                        if ((MIBEZO.Myglobals.DrowRealShape == 1) & FaceTypeUsesExtrudedSolid(FaceShellType[z]) & (MIBEZO.Myglobals.IfAnalysis == 0 || MIBEZO.Myglobals.DrawDiagram == 0) & ((Joint.ShowPower == 0) & (Frame.ShowPower == 0)))
                        {
                            // Arch faces run from half their face color at the farthest face to
                            // the full color at the nearest. Unlike the other shaded types, they
                            // keep the face's own FaceTransparency alpha instead of 255.
                            if ((FaceShellType[z] == 10) || (FaceShellType[z] == 20))
                            {
                                Zr = -DistanceP0[z];
                                ColorR = (int)(FaceColorR[z] * 0.5);
                                ColorG = (int)(FaceColorG[z] * 0.5);
                                ColorB = (int)(FaceColorB[z] * 0.5);
                                PenR = FaceColorR[z] - ColorR;
                                PenG = FaceColorG[z] - ColorG;
                                PenB = FaceColorB[z] - ColorB;
                                // Example: a FaceColorR of 200 gives a base of 100 and a span of
                                // 100. At depth fraction 0.5 the red value is 100 + 50 = 150.
                                ColorR = ColorR + (int)(PenR * (Zr - Z) / aaa);
                                ColorG = ColorG + (int)(PenG * (Zr - Z) / aaa);
                                ColorB = ColorB + (int)(PenB * (Zr - Z) / aaa);
                                Transparency = FaceTransparency[z];
                                DrawDepthFace(Color.FromArgb(Transparency, (byte)ColorR, (byte)ColorG, (byte)ColorB), p, z);
                            }
                            // Frame faces (type 0) and type 1 faces share the DimGray to
                            // WhiteSmoke ramp. Example: a face at distance 20, between 10 and 30,
                            // has fraction 0.5, so its red value is 245 + (int)(-140 * 10 / 20) =
                            // 175.
                            if ((FaceShellType[z] == 0))
                            {
                                Zr = -DistanceP0[z];
                                ColorR = Rf + (int)(dR * (Zr - Z) / aaa);
                                ColorB = Mf + (int)(dM * (Zr - Z) / aaa);
                                ColorG = Cf + (int)(dC * (Zr - Z) / aaa);
                                DrawDepthFace(Color.FromArgb(255, (byte)ColorR, (byte)ColorG, (byte)ColorB), p, z);
                            }
                            if ((FaceShellType[z] == 1))
                            {
                                Zr = -DistanceP0[z];
                                ColorR = Rf + (int)(dR * (Zr - Z) / aaa);
                                ColorB = Mf + (int)(dM * (Zr - Z) / aaa);
                                ColorG = Cf + (int)(dC * (Zr - Z) / aaa);
                                DrawDepthFace(Color.FromArgb(255, (byte)ColorR, (byte)ColorG, (byte)ColorB), p, z);
                            }
                            if ((FaceShellType[z] == 2))
                            {
                                Zr = -DistanceP0[z];
                                // The red channel starts at Red's 255 for the farthest face and
                                // falls toward DarkRed's 139 as faces get nearer.
                                ColorR = Rs + (int)(ddR * (Zr - Z) / aaa);
                                ColorB = Ms + (int)(ddM * (Zr - Z) / aaa);
                                ColorG = Cs + (int)(ddC * (Zr - Z) / aaa);
                                DrawDepthFace(Color.FromArgb(255, (byte)ColorR, (byte)ColorG, (byte)ColorB), p, z);
                            }
                            if ((FaceShellType[z] == 4))
                            {
                                Zr = -DistanceP0[z];
                                // Same ramp form as above, starting from SandyBrown at the
                                // farthest face.
                                ColorR = Rd + (int)(dRw * (Zr - Z) / aaa);
                                ColorB = Md + (int)(dMw * (Zr - Z) / aaa);
                                ColorG = Cd + (int)(dCw * (Zr - Z) / aaa);
                                DrawDepthFace(Color.FromArgb(255, (byte)ColorR, (byte)ColorG, (byte)ColorB), p, z);
                            }
                            if ((FaceShellType[z] == 7))
                            {
                                Zr = -DistanceP0[z];
                                // Starts at DarkCyan for the farthest face and reaches Cyan at the
                                // nearest.
                                ColorR = Rf1s + (int)(dRc * (Zr - Z) / aaa);
                                ColorB = Dra + (int)(dMc * (Zr - Z) / aaa);
                                ColorG = Cqi + (int)(dCc * (Zr - Z) / aaa);
                                DrawDepthFace(Color.FromArgb(255, (byte)ColorR, (byte)ColorG, (byte)ColorB), p, z);
                            }
                            if ((FaceShellType[z] == 8))
                            {
                                // Face color shaded by depth.
                                Zr = -DistanceP0[z];
                                // Diaphragms run from 55% of their face color at the farthest face
                                // to the full color at the nearest. Max(0, ...) keeps each base
                                // channel from going negative.
                                int baseR = System.Math.Max(0, (int)(FaceColorR[z] * 0.55));
                                int baseG = System.Math.Max(0, (int)(FaceColorG[z] * 0.55));
                                int baseB = System.Math.Max(0, (int)(FaceColorB[z] * 0.55));
                                int rn = baseR + (int)((FaceColorR[z] - baseR) * (Zr - Z) / aaa);
                                int gn = baseG + (int)((FaceColorG[z] - baseG) * (Zr - Z) / aaa);
                                int bn = baseB + (int)((FaceColorB[z] - baseB) * (Zr - Z) / aaa);
                                DrawDepthFace(Color.FromArgb(255, (byte)rn, (byte)gn, (byte)bn), p, z);
                            }
                        }
                        // A selected face gets an extra gold fill at alpha 90 on top of whichever
                        // fill it just received.
                        if (IsFaceSelected(z))
                        {
                            DrawDepthFace(Color.FromArgb(90, Color.Gold), p, z);
                        }
                    }
                }

                // End is called only when the buffer reports itself active, which pairs it with
                // the Begin on the clearView path.
                if (zb.IsActive)
                    zb.End();
                if (gFill != null)
                {
                    // The GDI fill surface is released before the edges are drawn through a
                    // separate Graphics on the same image.
                    gFill.Dispose();
                    gFill = null;
                }

                // Rebuild depth from FaceP3D when using the GDI fallback.
                if (!clearView && viewBitmap != null && FaceNumber > 0)
                {
                    // Depth is rebuilt from the projected points, per-vertex depths and face
                    // distances. This lets the edge pass below check lines against depth even
                    // though the fills went through GDI.
                    zb.BuildDepthFromFaces(FaceP3D, FacePNumbers, DistanceP0, FaceDepthP3D, FaceHasVertexDepth, FaceNumber, viewBitmap.Width, viewBitmap.Height);
                }

                // Edges: draw on the 3D view bitmap.
                var g = Graphics.FromImage(MIBEZO.Classes.ViewHosting.ViewRenderTargets.View3DBaseOr(F).Image);
                // Arch-opening lookups are made only when at least one opening instance exists.
                bool archOpeningEdges = ArchOpeningSupport.HasAnyInstances();
                // Outlines are drawn in the same distance order as the fills.
                for (int fi = 0; fi <= FaceNumber; fi++)
                {
                    int ff = OrderdFaces[fi];
                    if (ff == 0) continue;
                    {
                        Point[] p = new Point[FacePNumbers[ff] + 2];
                        int index;
                        int loopTo1 = FacePNumbers[ff] + 1;
                        for (index = 1; index <= loopTo1; index++)
                            p[index] = FaceP3D[ff, index];
                        // Selected faces are outlined with a 3-pixel orange pen, and all others
                        // with the shared penBorder.
                        Pen edgePen = penBorder;
                        if (IsFaceSelected(ff))
                            edgePen = new Pen(Color.Orange, 3f);
                        // archCut marks an unselected arch face whose wall has openings. For such
                        // faces only the edges that IsCutWallOuterEdge accepts are drawn, and the
                        // rest are skipped.
                        bool archCut = false;
                        int archWall = 0;
                        int archSeg = 0;
                        if (archOpeningEdges
                            && (FaceShellType[ff] == 10 || FaceShellType[ff] == 20)
                            && !IsFaceSelected(ff))
                        {
                            int seg = FaceMember[ff];
                            // seg must lie in 1..SurfaceArchWall.Number before InShellArch is
                            // indexed, and the wall index aw must be positive before its openings
                            // are checked.
                            if (seg > 0 && seg <= SurfaceArchWall.Number)
                            {
                                int aw = SurfaceArchWall.InShellArch[seg];
                                if (aw > 0 && ArchOpeningSupport.WallHasOpenings(aw))
                                {
                                    archCut = true;
                                    archWall = aw;
                                    archSeg = seg;
                                }
                            }
                        }
                        // Edges join consecutive vertices 1..FacePNumbers, and a closing edge
                        // joins the last vertex back to vertex 1. For four vertices that gives
                        // 1-2, 2-3, 3-4, then 1-4.
                        int edgeLoop = 1;
                        while (edgeLoop < FacePNumbers[ff])
                        {
                            // A skipped edge still advances edgeLoop before continue; otherwise
                            // the while loop would never end.
                            if (archCut && !ArchOpeningSupport.IsCutWallOuterEdge(archWall, archSeg, edgeLoop, edgeLoop + 1)) { edgeLoop++; continue; }
                            DrawDepth3dLine(edgePen, p[edgeLoop], p[edgeLoop + 1],
                                FaceDepthAtVertex(ff, edgeLoop), FaceDepthAtVertex(ff, edgeLoop + 1));
                            edgeLoop++;
                        }
                        int lastVertex = FacePNumbers[ff];
                        // The closing edge goes through the same arch filter, checked as the pair
                        // (1, lastVertex).
                        if (!archCut || ArchOpeningSupport.IsCutWallOuterEdge(archWall, archSeg, 1, lastVertex))
                            DrawDepth3dLine(edgePen, p[1], p[lastVertex],
                                FaceDepthAtVertex(ff, 1), FaceDepthAtVertex(ff, lastVertex));
                    }
                }
                // Face picks: emphasize selected polygon edges
                using (var facePickPen = new Pen(Color.OrangeRed, 3f))
                {
                    // This second outline pass for selected faces runs after every face's outline
                    // is drawn. Outlines of faces later in the order therefore cannot cover it. It
                    // starts at entry 1, past the placeholder.
                    for (int fi = 1; fi <= FaceNumber; fi++)
                    {
                        int ff = OrderdFaces[fi];
                        if (ff == 0) continue;
                        if (!IsFaceSelected(ff)) continue;
                        Point[] p = new Point[FacePNumbers[ff] + 2];
                        for (int v = 1; v <= FacePNumbers[ff] + 1; v++)
                            p[v] = FaceP3D[ff, v];
                        for (int edgeLoop = 1; edgeLoop < FacePNumbers[ff]; edgeLoop++)
                        {
                            DrawDepth3dLine(facePickPen, p[edgeLoop], p[edgeLoop + 1],
                                FaceDepthAtVertex(ff, edgeLoop), FaceDepthAtVertex(ff, edgeLoop + 1));
                        }
                        // The closing edge here has no arch filter, so a selected face always gets
                        // its full outline.
                        DrawDepth3dLine(facePickPen, p[1], p[FacePNumbers[ff]],
                            FaceDepthAtVertex(ff, 1), FaceDepthAtVertex(ff, FacePNumbers[ff]));
                    }
                }
                {
                    // The shell count is read once and used by both overlays.
                    int shellCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount();
                    // Shell edge releases get a magenta dashed overlay in 3D.
                    if (Shell.EdgeReleasesShow == 1)
                    {
                        using (var releasePen = new Pen(Color.Magenta, 3f))
                        {
                            // Dashes are 4 on and 2 off, in units of the pen width as GDI+ applies
                            // DashPattern.
                            releasePen.DashPattern = new float[] { 4, 2 };
                            for (int sh = 1; sh <= shellCount; sh++)
                            {
                                // A shell is skipped when GetShellVisible returns non-zero or the
                                // shell is not active in the 3D view. Both overlays use the same
                                // filter.
                                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellVisible(sh) != 0) continue;
                                if (!MIBEZO.Core.Model.StructuralModelAnalysisBridge.IsShellActiveIn3dView(sh)) continue;
                                int nPts = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(sh);
                                for (int e = 1; e <= nPts; e++)
                                {
                                    if (!MIBEZO.Core.Model.ShellEdgeReleaseStore.HasEdgeRelease(sh, e)) continue;
                                    int ja = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(sh, e);
                                    // Edge e joins joint e to joint e + 1, and the last edge wraps
                                    // back. With 4 points, edge 4 joins joints 4 and 1.
                                    int jb = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(sh, e == nPts ? 1 : e + 1);
                                    // Endpoints are the joints' 3D display coordinates. These
                                    // lines go straight onto g with no depth test, after all
                                    // fills, so they are never hidden by faces.
                                    var ptA = new Point(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay3dX(ja), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay3dY(ja));
                                    var ptB = new Point(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay3dX(jb), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay3dY(jb));
                                    // If DrawLine throws OverflowException or ArgumentException
                                    // for an edge, that edge is skipped and the loop moves to the
                                    // next one.
                                    try { g.DrawLine(releasePen, ptA, ptB); }
                                    catch (OverflowException) { }
                                    catch (ArgumentException) { }
                                }
                            }
                        }
                    }
                    // Shell pick highlight from the SelectedLine flags.
                    using (var shellPickPen = MIBEZO.Classes.PlanView.PlanVisualStyle.SelectedShellEdgePen(3.5f))
                    {
                        // Shell edges whose SelectedLine flag is exactly 1 are outlined with the
                        // plan view's selected-shell pen at width 3.5.
                        for (int sh = 1; sh <= shellCount; sh++)
                        {
                            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellVisible(sh) != 0) continue;
                            if (!MIBEZO.Core.Model.StructuralModelAnalysisBridge.IsShellActiveIn3dView(sh)) continue;
                            int nPts = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(sh);
                            for (int e = 1; e <= nPts; e++)
                            {
                                // Any flag value other than 1 counts as not selected.
                                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSelectedLine(sh, e) != 1) continue;
                                int ja = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(sh, e);
                                int jb = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(sh, e == nPts ? 1 : e + 1);
                                var ptA = new Point(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay3dX(ja), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay3dY(ja));
                                var ptB = new Point(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay3dX(jb), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay3dY(jb));
                                try { g.DrawLine(shellPickPen, ptA, ptB); }
                                catch (OverflowException) { }
                                catch (ArgumentException) { }
                            }
                        }
                    }
                }

                // g is disposed after all edge work. DrawDepth3dLine captures it, so no edge call
                // can come after this line.
                g.Dispose();

                // Fills one face through the depth buffer when it is active, else with GDI (cco).
                void DrawDepthFace(Color col, Point[] poly, int faceIdx)
                {
                    // Each fill builds a new ars holding the depth buffer and the GDI fill surface
                    // and passes it by ref to cco. Both fill paths go through this one call.
                    var state = new ars { zbuf = zb, gFill = gFill };
                    cco(col, poly, faceIdx, ref state);
                }

                // Draws one edge unless the retained depth hides it (ccs).
                void DrawDepth3dLine(Pen pen, Point a, Point b, float depthA, float depthB)
                {
                    // The edge state carries the depth buffer and the edge Graphics g instead of
                    // gFill.
                    var state = new ars { zbuf = zb, g = g };
                    ccs(pen, a, b, depthA, depthB, ref state);
                }
            }
        }

        // Renames Plan View Tab according to loads and take care of story level
        public void RenamePlan()
        {
            // Base title, for example "Plan View - L1 - Z= 3 (m)". levelName and levelValue are
            // both indexed by the selected story.
            string MyText = "Plan View" + " - " + levelName[MIBEZO.Myglobals.SelectedStory] + " - Z= " + levelValue[MIBEZO.Myglobals.SelectedStory].ToString() + " (m)";
            // Outside analysis mode the base title is used unchanged.
            if (MIBEZO.Myglobals.IfAnalysis == 1)
            {
                if (MIBEZO.Myglobals.DrawDiagram == 1)
                {
                    string LCname = "";
                    string tempText = "";
                    // AnyDiagram values 1 to 6 each add a diagram label. Any other value adds
                    // none.
                    if (MIBEZO.Myglobals.AnyDiagram == 1) MyText += " - Axial Force Diagram";
                    if (MIBEZO.Myglobals.AnyDiagram == 2) MyText += " - Shear Force 2-2 Diagram";
                    if (MIBEZO.Myglobals.AnyDiagram == 3) MyText += " - Shear Force 3-3 Diagram";
                    if (MIBEZO.Myglobals.AnyDiagram == 4) MyText += " - Moment 2-2 Diagram";
                    if (MIBEZO.Myglobals.AnyDiagram == 5) MyText += " - Moment 3-3 Diagram";
                    if (MIBEZO.Myglobals.AnyDiagram == 6) MyText += " - Torsion";
                    // The else below pairs with the inner PatternOrCompination test. For pushover
                    // results this block is skipped, and LCname is set by the pushover line
                    // instead.
                    if (MIBEZO.Myglobals.ItIsPushOverResaults == 0)
                        if (MIBEZO.Myglobals.PatternOrCompination == 1)
                        {
                            // Selected indices are 0-based and the load stores are 1-based, hence
                            // the + 1.
                            LCname = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(MIBEZO.Myglobals.SelectedLoadPattern + 1).Name;
                            // Type 1 cases add mode and period text. The period is
                            // Modals.Tsec[IsAnyModal, mode - 1] rounded to 3 decimals, so mode 2
                            // reads column 1.
                            if ((MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(MIBEZO.Myglobals.SelectedLoadPattern + 1).Type == 1))
                            {
                                int myModal = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(MIBEZO.Myglobals.SelectedLoadPattern + 1).IsAnyModal;
                                MyText += " - Mode Shape";
                                tempText = " - Mode " + String.Format("{0}", MIBEZO.Myglobals.SelectedLoadPattern1) + " - Period " + String.Format("{0}", Math.Round(Modals.Tsec[myModal, MIBEZO.Myglobals.SelectedLoadPattern1 - 1], 3));
                            }
                            // For type 0 cases, the first seismic pattern whose name equals the
                            // case's AnyLoadPattern supplies DirNum for a " Step s/n" suffix. With
                            // no match, tempText stays empty.
                            if ((MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(MIBEZO.Myglobals.SelectedLoadPattern + 1).Type == 0))
                                for (int i = 1; i <= Loads.Number; i++)
                                    if ((MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Type == "Seismic"))
                                        if ((MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(MIBEZO.Myglobals.SelectedLoadPattern + 1).AnyLoadPattern == MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Name))
                                        {
                                            int myDirNum = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.DirNum;
                                            tempText = " Step " + String.Format("{0}", MIBEZO.Myglobals.SelectedLoadPattern1) + "/" + String.Format("{0}", myDirNum);
                                            // break stops at the first match, so a later pattern
                                            // with the same name is never read.
                                            break;
                                        }

                        }
                        else
                            LCname = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCombination(MIBEZO.Myglobals.SelectedLoadCompination + 1).Name;
                    // For pushover results, LCname is replaced by the pushover step number.
                    if ((MIBEZO.Myglobals.ItIsPushOverResaults == 1)) LCname = "PushOver Diagram " + String.Format("{0}", MIBEZO.Myglobals.SelectedLoadPatternPush);
                    // The title is assembled as base title, diagram label, load name in
                    // parentheses, then any mode or step text.
                    F.tabPagePlan.Text = MyText + " - (" + LCname + ")" + tempText;
                }

                // Reactions use their own R-suffixed selections and have no pushover branch, so
                // the case or combination is always named.
                if (MIBEZO.Myglobals.DrawDiagram == 2)
                {
                    string LCname = "";
                    string tempText = "";
                    MyText += " - Restraint Reactions";
                    // This follows the same case/combination, modal and seismic-step logic as the
                    // force diagram, with the R selections.
                    if (MIBEZO.Myglobals.PatternOrCompinationR == 1)
                    {
                        LCname = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(MIBEZO.Myglobals.SelectedLoadPatternR + 1).Name;
                        if ((MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(MIBEZO.Myglobals.SelectedLoadPatternR + 1).Type == 1))
                        {
                            int myModal = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(MIBEZO.Myglobals.SelectedLoadPatternR + 1).IsAnyModal;
                            MyText += " - Mode Shape";
                            tempText = " - Mode " + String.Format("{0}", MIBEZO.Myglobals.SelectedLoadPatternR1) + " - Period " + String.Format("{0}", Math.Round(Modals.Tsec[myModal, MIBEZO.Myglobals.SelectedLoadPatternR1 - 1], 3));
                        }
                        if ((MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(MIBEZO.Myglobals.SelectedLoadPatternR + 1).Type == 0))
                            for (int i = 1; i <= Loads.Number; i++)
                                if ((MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Type == "Seismic"))
                                    if ((MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(MIBEZO.Myglobals.SelectedLoadPatternR + 1).AnyLoadPattern == MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Name))
                                    {
                                        int myDirNum = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.DirNum;
                                        tempText = " Step " + String.Format("{0}", MIBEZO.Myglobals.SelectedLoadPatternR1) + "/" + String.Format("{0}", myDirNum);
                                        break;
                                    }
                    }
                    else
                        LCname = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCombination(MIBEZO.Myglobals.SelectedLoadCompinationR + 1).Name;
                    F.tabPagePlan.Text = MyText + " - (" + LCname + ")" + tempText;
                }
                // Displacements repeat the force-diagram logic with D-suffixed selections,
                // including the pushover override.
                if (MIBEZO.Myglobals.DrawDiagram == 3)
                {
                    string LCname = "";
                    string tempText = "";
                    MyText += " - Displacements";
                    if (MIBEZO.Myglobals.ItIsPushOverResaults == 0)
                        if (MIBEZO.Myglobals.PatternOrCompinationD == 1)
                        {
                            LCname = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(MIBEZO.Myglobals.SelectedLoadPatternD + 1).Name;
                            if ((MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(MIBEZO.Myglobals.SelectedLoadPatternD + 1).Type == 1))
                            {
                                int myModal = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(MIBEZO.Myglobals.SelectedLoadPatternD + 1).IsAnyModal;
                                MyText += " - Mode Shape";
                                tempText = " - Mode " + String.Format("{0}", MIBEZO.Myglobals.SelectedLoadPatternD1) + " - Period " + String.Format("{0}", Math.Round(Modals.Tsec[myModal, MIBEZO.Myglobals.SelectedLoadPatternD1 - 1], 3));
                            }
                            if ((MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(MIBEZO.Myglobals.SelectedLoadPatternD + 1).Type == 0))
                                for (int i = 1; i <= Loads.Number; i++)
                                    if ((MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Type == "Seismic"))
                                        if ((MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(MIBEZO.Myglobals.SelectedLoadPatternD + 1).AnyLoadPattern == MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Name))
                                        {
                                            int myDirNum = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.DirNum;
                                            tempText = " Step " + String.Format("{0}", MIBEZO.Myglobals.SelectedLoadPatternD1) + "/" + String.Format("{0}", myDirNum);
                                            break;
                                        }
                        }
                        else
                            LCname = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCombination(MIBEZO.Myglobals.SelectedLoadCompinationD + 1).Name;
                    // The pushover step for displacements comes from SelectedLoadPatternDPush,
                    // separate from the force diagram's step.
                    if ((MIBEZO.Myglobals.ItIsPushOverResaults == 1)) LCname = "PushOver Diagram " + String.Format("{0}", MIBEZO.Myglobals.SelectedLoadPatternDPush);
                    F.tabPagePlan.Text = MyText + " - (" + LCname + ")" + tempText;
                }

                // DrawDiagram 0 shows just the base title.
                if (MIBEZO.Myglobals.DrawDiagram == 0) F.tabPagePlan.Text = MyText;
            }
            else
            {
                F.tabPagePlan.Text = MyText;
            }

            // The tab gets the session suffix and is synced with the document view service only
            // when F is a MainForm.
            if ((object)F is MainForm evmf)
            {
                // The suffix is appended to whatever text the tab already holds, so this must come
                // after the assignments above.
                evmf.tabPagePlan.Text = evmf.tabPagePlan.Text + MIBEZO.Classes.ViewHosting.ViewSession.LoadDisplayTitleSuffixFromMyglobals();
                // The final tab text is passed on here so the document view service has the story
                // and title that were just built.
                MIBEZO.Classes.ViewHosting.DocumentViewService.SyncPlanStoryAndTitles(evmf.tabPagePlan.Text, false);
            }
        }
    }
}
