/*
 * Builds the face list that the 3D view draws, for extruded frames, architectural walls or shells,
 * structural shells and stair elements. Each face goes into the shared Face* arrays of this class
 * at the slot given by the running FaceNumber counter. A face stores its projected screen points,
 * closed by copying the first point into the slot after the last, plus its point count, a depth
 * value in DistanceP0, a type code in FaceShellType, and its owning element in FaceMember. Neither
 * method resets FaceNumber, so faces from both calls pile up after whatever the counter already
 * holds.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using MIBEZO.Classes;
using MIBEZO.Classes.View3D;
using MIBEZO.Core;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    partial class DROWcls
    {
        /// <summary>
        /// Adds faces for frames only when Myglobals.ExtrudedFrame is 1. Each frame's surfaces
        /// start after StructuralModelAnalysisBridge.FrameResults.StartSurface[l] in SurfaceFrame.
        /// Their world points are projected to screen points here, and each surface becomes one
        /// face.
        /// </summary>
        public void CalculateFacesForFrames3d()
        {
            if (Myglobals.ExtrudedFrame == 1)
            {
                // bArray is read only after this call, starting at index 1. The first zero entry
                // ends the frame loop.
                CollectVisibleFramesFor3dDraw();


                // Scratch buffer for projected points, used from index 1. It is shared by every
                // surface of every frame and overwritten on each pass.
                Point[] PointSub = new Point[500];
                int l = 0;
                for (int Fi = 1; Fi < bArray.Length; Fi++)
                {
                    l = bArray[Fi];
                    if (l == 0) break;
                    // Each lookup falls back to an empty string or 0 when the section is not found
                    // or is null. PName alone decides PlusStart below.
                    string PName = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(l), out StructuralSection profile) && profile != null ? profile.Designation : string.Empty;
                    double PXSide = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(l), out StructuralSection profile2) && profile2 != null ? profile2.D : 0;
                    // A zero D falls back to HT, and a zero BF on the next lines falls back to B.
                    if (PXSide == 0) PXSide = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(l), out StructuralSection profile3) && profile3 != null ? profile3.HT : 0;
                    double pTopWidth = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(l), out StructuralSection profile4) && profile4 != null ? profile4.BF : 0;
                    if (pTopWidth == 0) pTopWidth = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(l), out StructuralSection profile5) && profile5 != null ? profile5.B : 0;
                    double pBotWidth = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(l), out StructuralSection profile6) && profile6 != null ? profile6.BFB : 0;
                    double pTopThick = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(l), out StructuralSection profile7) && profile7 != null ? profile7.TF : 0;
                    double pBotThick = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(l), out StructuralSection profile8) && profile8 != null ? profile8.TFB : 0;
                    double pWeb = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(l), out StructuralSection profile9) && profile9 != null ? profile9.TW : 0;
                    double pXCenter = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(l), out StructuralSection profile10) && profile10 != null ? profile10.X : 0;
                    double pYCenter = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(l), out StructuralSection profile11) && profile11 != null ? profile11.Y : 0;
                    // Converts the frame's rotation from degrees to radians, so 90 becomes about
                    // 1.5708.
                    double PRotateT = StructuralModelAnalysisBridge.GetFrameRotateAngle(l) * Math.PI / 180;

                    Point[] Sub = new Point[8];
                    int st = StructuralModelAnalysisBridge.FrameResults.StartSurface[l];
                    // PlusStart is how many consecutive surfaces after st belong to this section
                    // shape. The designations are all different, so at most one assignment
                    // applies. An unknown designation leaves 0, and the loop below then adds no
                    // faces for that frame. "CR" uses two more surfaces than the circle point
                    // count, and "P" uses exactly that count.
                    int PlusStart = 0;
                    if (PName == "R") PlusStart = 6;
                    if (PName == "T") PlusStart = 10;
                    if (PName == "W" || PName == "I") PlusStart = 14;
                    if (PName == "L") PlusStart = 8;
                    if (PName == "C") PlusStart = 10;
                    if (PName == "CR") PlusStart = Myglobals.CirclePoints + 2;
                    if (PName == "B") PlusStart = 4;
                    if (PName == "P") PlusStart = Myglobals.CirclePoints;
                    if (PName == "2L") PlusStart = 16;
                    if (PName == "2C") PlusStart = 20;

                    // Coordinates are filled from index 1, so a surface can use at most 12
                    // vertices here.
                    double[] x = new double[13], y = new double[13], z = new double[13];
                    if (BeamTypeToDraw[l] == 0)
                    {
                        // Covers surfaces st+1 through st+PlusStart. For an "R" section with st =
                        // 40, that is surfaces 41 to 46.
                        for (int i = st + 1; i <= st + PlusStart; i++)
                        {
                            // The vertex count used is one less than the stored point count. A
                            // stored count of 5 gives four vertices, and slot 5 of the face then
                            // repeats vertex 1.
                            int xxx = SurfaceFrame.PointNumbers[i] - 1;
                            for (int j = 1; j <= xxx; j++)
                            {
                                x[j] = SurfaceFrame.XReal[i, j];
                                y[j] = SurfaceFrame.YReal[i, j];
                                z[j] = SurfaceFrame.ZReal[i, j];

                                // Y and Z are negated before projection. DrawPoint leaves its
                                // screen result in Myglobals.TheX3d and TheY3d, so those are read
                                // immediately after it runs and before the next point overwrites
                                // them.
                                Math3DP.PointG PntG = new Math3DP.PointG(x[j], -y[j], -z[j]);
                                PntG.RotateX = Myglobals.tXValue;
                                PntG.RotateY = Myglobals.tYValue;
                                PntG.RotateZ = Myglobals.tZValue;
                                PntG.DrawPoint();
                                PointSub[j].X = Myglobals.TheX3d;
                                PointSub[j].Y = Myglobals.TheY3d;
                            }

                            FaceNumber++;
                            FaceMember[FaceNumber] = l;
                            for (int j = 1; j <= xxx; j++) FaceP3D[FaceNumber, j] = PointSub[j];
                            FaceP3D[FaceNumber, xxx + 1] = PointSub[1];
                            // CalculateSurfaceDistance reports through the Distance field, so it
                            // must run before Distance is read. The depth is stored as the
                            // negative absolute value, so a Distance of 12.5 is stored as -12.5.
                            CalculateSurfaceDistance(x, y, z, xxx, 0);
                            DistanceP0[FaceNumber] = -Math.Abs(Distance);
                            FacePNumbers[FaceNumber] = xxx;
                            FaceShellType[FaceNumber] = 0;
                            FaceIsSelected[FaceNumber] = StructuralModelAnalysisBridge.GetFrameSelected(l);
                            // Passes the unprojected world coordinates of the same face, which
                            // have the same vertex count as the screen points.
                            View3DFaceBuffers.Shared.StampVertexDepthsFromWorld(FaceNumber, xxx, x, y, z);
                        }
                    }
                    // For this draw type, only the first surface of the frame is used, with
                    // exactly four corners, and it becomes a single quad face.
                    if (BeamTypeToDraw[l] == 100000000)
                    {
                        for (int j = 1; j <= 4; j++)
                        {
                            x[j] = SurfaceFrame.XReal[st + 1, j];
                            y[j] = SurfaceFrame.YReal[st + 1, j];
                            z[j] = SurfaceFrame.ZReal[st + 1, j];

                            Math3DP.PointG PntG = new Math3DP.PointG(x[j], -y[j], -z[j]);
                            PntG.RotateX = Myglobals.tXValue;
                            PntG.RotateY = Myglobals.tYValue;
                            PntG.RotateZ = Myglobals.tZValue;
                            PntG.DrawPoint();
                            PointSub[j].X = Myglobals.TheX3d;
                            PointSub[j].Y = Myglobals.TheY3d;
                        }

                        FaceNumber++;
                        FaceMember[FaceNumber] = l;
                        FaceP3D[FaceNumber, 1] = PointSub[1];
                        FaceP3D[FaceNumber, 2] = PointSub[2];
                        FaceP3D[FaceNumber, 3] = PointSub[3];
                        FaceP3D[FaceNumber, 4] = PointSub[4];
                        FaceP3D[FaceNumber, 5] = PointSub[1];
                        CalculateSurfaceDistance(x, y, z, 4, 0);
                        DistanceP0[FaceNumber] = -Math.Abs(Distance);
                        FacePNumbers[FaceNumber] = 4;
                        FaceShellType[FaceNumber] = 0;
                        View3DFaceBuffers.Shared.StampVertexDepthsFromWorld(FaceNumber, 4, x, y, z);
                    }
                }
            }
        }

        /// <summary>
        /// Adds faces that are not extruded. Arch walls or arch shells come first, unless they are
        /// hidden or suppressed for diagrams. Structural shells of the visible kinds come next,
        /// then stair treads. Screen points are taken already projected from each source rather
        /// than computed here.
        /// </summary>
        public void CalculateFacesForSurfaceNotExtruded()
        {
            if (Myglobals.NotInVeiwAW == 0 && !ArchOpeningSupport.SuppressArchGraphicsForDiagrams())
            {
                // Uses the SurfaceArchWall source when instances exist and it holds surfaces.
                // Otherwise it falls back to the ShellArch store.
                if (ArchOpeningSupport.HasAnyInstances() && SurfaceArchWall.Number > 0)
                {
                    for (int i = 1; i <= SurfaceArchWall.Number; i++)
                    {
                        // A Visible value of 0 means the wall is shown, and any other value skips
                        // it.
                        if (SurfaceArchWall.Visible[i] != 0) continue;
                        int pts = SurfaceArchWall.PointNumbers[i];
                        // Fewer than three points cannot form a polygon, so such walls add no
                        // face.
                        if (pts < 3) continue;
                        double DistanceZ = CalculateDistance(i);
                        FaceNumber++;
                        FaceMember[FaceNumber] = i;
                        FaceIsSelected[FaceNumber] = SurfaceArchWall.Selected[i];
                        FaceOrder[FaceNumber] = SurfaceArchWall.Order[i];
                        for (int j = 1; j <= pts; j++)
                        {
                            FaceP3D[FaceNumber, j].X = SurfaceArchWall.X3d[i, j];
                            FaceP3D[FaceNumber, j].Y = SurfaceArchWall.Y3d[i, j];
                        }
                        // Closes the outline by repeating the first screen point in slot pts+1.
                        FaceP3D[FaceNumber, pts + 1] = FaceP3D[FaceNumber, 1];
                        DistanceP0[FaceNumber] = DistanceZ;
                        FacePNumbers[FaceNumber] = pts;
                        FaceShellType[FaceNumber] = SurfaceArchWall.Type[i];
                        // Only arch-wall faces copy colour, transparency and texture into the face
                        // arrays here.
                        FaceColorR[FaceNumber] = SurfaceArchWall.ColorR[i];
                        FaceColorG[FaceNumber] = SurfaceArchWall.ColorG[i];
                        FaceColorB[FaceNumber] = SurfaceArchWall.ColorB[i];
                        FaceTransparency[FaceNumber] = SurfaceArchWall.Transparency[i];
                        FaceTexture[FaceNumber] = SurfaceArchWall.Texture[i];
                        // Depths come from the wall's world coordinates, read through lambdas
                        // indexed by vertex.
                        View3DFaceBuffers.Shared.StampVertexDepthsFromWorld(FaceNumber, pts,
                            j => SurfaceArchWall.XReal[i, j],
                            j => SurfaceArchWall.YReal[i, j],
                            j => SurfaceArchWall.ZReal[i, j]);
                    }
                }
                else
                {
                    for (int i = 1; i <= ShellArch.Number; i++)
                    {
                        if (ShellArchStoreAccess.EnsureShellArch(i).Visible != 0) continue;
                        double DistanceZ = CalculateDistanceNot(i);
                        FaceNumber++;
                        FaceMember[FaceNumber] = i;
                        FaceIsSelected[FaceNumber] = ShellArchStoreAccess.EnsureShellArch(i).Selected;
                        // ShellArch faces all get order 1 and type code 10.
                        FaceOrder[FaceNumber] = 1;
                        Point[] PointSub = new Point[ShellArchStoreAccess.EnsureShellArch(i).PointNumbers + 2];
                        for (int j = 1; j <= ShellArchStoreAccess.EnsureShellArch(i).PointNumbers; j++)
                        {
                            PointSub[j].X = ShellArchStoreAccess.EnsureShellArch(i).PointX3d[j];
                            PointSub[j].Y = ShellArchStoreAccess.EnsureShellArch(i).PointY3d[j];
                            FaceP3D[FaceNumber, j] = PointSub[j];
                        }
                        DistanceP0[FaceNumber] = DistanceZ;
                        PointSub[ShellArchStoreAccess.EnsureShellArch(i).PointNumbers + 1].X = PointSub[1].X;
                        PointSub[ShellArchStoreAccess.EnsureShellArch(i).PointNumbers + 1].Y = PointSub[1].Y;
                        FaceP3D[FaceNumber, ShellArchStoreAccess.EnsureShellArch(i).PointNumbers + 1] = PointSub[ShellArchStoreAccess.EnsureShellArch(i).PointNumbers + 1];
                        FacePNumbers[FaceNumber] = ShellArchStoreAccess.EnsureShellArch(i).PointNumbers;
                        FaceShellType[FaceNumber] = 10;
                    }
                }
            }

            // The single & and | do not short-circuit, so every condition is evaluated. Type 1 is
            // shown unless floors are hidden, type 2 unless walls are hidden, and type 4 unless
            // footings are hidden. Any other type adds no face.
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetShellCount(); i++)
                if ((Myglobals.NotInVeiwFloor == 0 & StructuralModelAnalysisBridge.GetShellType(i) == 1) |
                        (Myglobals.NotInVeiwWall == 0 & StructuralModelAnalysisBridge.GetShellType(i) == 2) |
                        (Myglobals.NotInVeiwFooting == 0 & StructuralModelAnalysisBridge.GetShellType(i) == 4))
                {
                    if (StructuralModelAnalysisBridge.GetShellVisible(i) == 0)
                    {
                        // Depth comes from CalculateDistance1Not, and the raw value is stored
                        // unchanged.
                        var DistanceZ1 = CalculateDistance1Not(i);
                        FaceNumber++;
                        FaceMember[FaceNumber] = i;
                        FaceIsSelected[FaceNumber] = StructuralModelAnalysisBridge.GetShellSelected(i);
                        FaceOrder[FaceNumber] = 1;
                        Point[] PointSub = new Point[StructuralModelAnalysisBridge.GetShellPointNumbers(i) + 2];
                        for (int j = 1; j <= StructuralModelAnalysisBridge.GetShellPointNumbers(i); j++)
                        {
                            // Each vertex is the display position of the shell's joint at that
                            // position in the outline.
                            PointSub[j].X = StructuralModelAnalysisBridge.GetDisplay3dX(StructuralModelAnalysisBridge.GetShellJointNo(i, j));
                            PointSub[j].Y = StructuralModelAnalysisBridge.GetDisplay3dY(StructuralModelAnalysisBridge.GetShellJointNo(i, j));
                            FaceP3D[FaceNumber, j] = PointSub[j];
                        }
                        DistanceP0[FaceNumber] = DistanceZ1;
                        PointSub[StructuralModelAnalysisBridge.GetShellPointNumbers(i) + 1].X = PointSub[1].X;
                        PointSub[StructuralModelAnalysisBridge.GetShellPointNumbers(i) + 1].Y = PointSub[1].Y;
                        FaceP3D[FaceNumber, StructuralModelAnalysisBridge.GetShellPointNumbers(i) + 1] = PointSub[StructuralModelAnalysisBridge.GetShellPointNumbers(i) + 1];
                        // The shell's own type code is kept so faces can be told apart by kind.
                        FaceShellType[FaceNumber] = StructuralModelAnalysisBridge.GetShellType(i);
                        FacePNumbers[FaceNumber] = StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                    }

                }

            // Each visible stair element adds PointNumbers minus one quad faces. An element with 6
            // points gives 5 faces, each built from that index's four projected corners.
            if (Myglobals.NotInVeiwST == 0)
            {
                for (int i = 1; i <= Stair.Number; i++)
                    if (F.StairElement[i].Visible == 0)
                    {
                        // Every stair face has four vertices.
                        int g = 4;
                        for (int j = 1; j < F.StairElement[i].PointNumbers; j++)
                        {
                            int X1 = F.StairElement[i].PointX3dsub[j, 1];
                            int Y1 = F.StairElement[i].PointY3dsub[j, 1];
                            int X2 = F.StairElement[i].PointX3dsub[j, 2];
                            int Y2 = F.StairElement[i].PointY3dsub[j, 2];
                            int X3 = F.StairElement[i].PointX3dsub[j, 3];
                            int Y3 = F.StairElement[i].PointY3dsub[j, 3];
                            int X4 = F.StairElement[i].PointX3dsub[j, 4];
                            int Y4 = F.StairElement[i].PointY3dsub[j, 4];
                            FaceNumber++;
                            FaceMember[FaceNumber] = i;
                            FaceP3D[FaceNumber, 1].X = X1;
                            FaceP3D[FaceNumber, 1].Y = Y1;
                            FaceP3D[FaceNumber, 2].X = X2;
                            FaceP3D[FaceNumber, 2].Y = Y2;
                            FaceP3D[FaceNumber, 3].X = X3;
                            FaceP3D[FaceNumber, 3].Y = Y3;
                            FaceP3D[FaceNumber, 4].X = X4;
                            FaceP3D[FaceNumber, 4].Y = Y4;
                            FaceP3D[FaceNumber, 5] = FaceP3D[FaceNumber, 1];
                            // Depth is computed from the four real-space corners of the quad
                            // rather than from the screen points.
                            CalculateSurfaceDistance(F.StairElement[i].PointX3dsubR[j, 1], F.StairElement[i].PointY3dsubR[j, 1], F.StairElement[i].PointZ3dsubR[j, 1],
                                F.StairElement[i].PointX3dsubR[j, 2], F.StairElement[i].PointY3dsubR[j, 2], F.StairElement[i].PointZ3dsubR[j, 2],
                                F.StairElement[i].PointX3dsubR[j, 3], F.StairElement[i].PointY3dsubR[j, 3], F.StairElement[i].PointZ3dsubR[j, 3],
                                F.StairElement[i].PointX3dsubR[j, 4], F.StairElement[i].PointY3dsubR[j, 4], F.StairElement[i].PointZ3dsubR[j, 4]);
                            // As with frames, the depth is stored as a negative absolute distance.
                            DistanceP0[FaceNumber] = -Math.Abs(Distance);
                            FacePNumbers[FaceNumber] = g;
                            // Type code 7 marks stair faces.
                            FaceShellType[FaceNumber] = 7;
                            FaceIsSelected[FaceNumber] = F.StairElement[i].Selected;
                        }
                    }
            }
        }
    }
}
