/*
 * Draws per-shell annotations onto the 3D view bitmap and fills the shared 3D face buffers with
 * one record per visible arch-wall and shell surface. The overlay pass walks the analysis shells
 * and skips hidden ones and those whose type (1, 2 or 4) is switched out of view. For each
 * remaining shell it draws load markers, local axes, a summed load value, and number, section and
 * material labels at the shell's projected center. The face pass appends a closed screen-space
 * vertex ring, colors and a negative centroid-to-eye distance for each surface. The Face*
 * properties forward to View3DFaceBuffers.Shared, so every DROWcls instance reads and writes the
 * same buffers, and FaceNumber carries on from whatever count those buffers already hold.
 */
using MIBEZO.Classes;
using MIBEZO.Classes.PlanView;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;
using System;
using System.Drawing;
using System.Windows.Forms;
using static MIBEZO.MainForm;

namespace MIBEZO
{
    internal partial class DROWcls
    {
        // ------------------------------ 3dشیل ------------------------------ 
        public void DrawNotationsAndAxesShells3d()
        {
            //رسم نمادها و محورهای داخلی—شیل ۳bحoptimizing3dDrawing  
            if ((StructuralModelAnalysisBridge.GetShellLocalaxis() == 1) || (StructuralModelAnalysisBridge.GetShellShowPower() == 1)
                || (StructuralModelAnalysisBridge.GetShellUniqueNameShow() == 1) || (StructuralModelAnalysisBridge.GetShellSectionsShow() == 1)
                || (StructuralModelAnalysisBridge.GetShellMaterialShow() == 1) || (F.toolStripButton70.Checked))
            {
                // Every overlay is painted directly into the image returned by
                // ViewRenderTargets.View3DBaseOr(F), on top of what is already there. The 11-pixel
                // Tahoma font is used for every label below, and myPen starts blue.
                Graphics g = Graphics.FromImage(ViewRenderTargets.View3DBaseOr(F).Image); Pen myPen = new Pen(Color.Blue, 1); Font drawFontSAngels = new Font("Tahoma", 11, FontStyle.Regular, GraphicsUnit.Pixel);
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                // XX/YY and LX/LY hold screen pixels for the current and next point, and X..ZL
                // hold model coordinates. The load-marker, axis and label blocks all reuse these
                // same variables.
                int XX = 0; int YY = 0;
                int LX = 0; int LY = 0;
                double X = 0; double Y = 0; double Z = 0; double XL = 0; double YL = 0; double ZL = 0;
                // This black brush paints the text of every label in this method, despite its
                // name.
                SolidBrush PinMemersIconColor = new SolidBrush(Color.Black);

                // ظ…طµط§ظ„ط­ ظ…طµط§ظ„ظ‡ ظ‡ط§  
                System.Collections.Generic.List<string> MMatN = new System.Collections.Generic.List<string>();
                // MMatN is filled only when material labels are on. It holds the names of
                // materials whose MType is 1, in ascending material index, with an empty string
                // when a lookup fails. List positions are 0-based and skip other types: if only
                // materials 1 and 3 have MType 1, MMatN is [name of 1, name of 3].
                if ((StructuralModelAnalysisBridge.GetShellMaterialShow() == 1) )
                    for (int Im = 1; Im <= Material.Number; Im++) if (MaterialStoreAccess.EnsureMaterial(Im).MType == 1) MMatN.Add(MaterialStoreAccess.TryGetMaterial(Im, out var matRow) && matRow != null ? matRow.Name : string.Empty);

                // Shell indices are 1-based, from 1 through GetShellCount().
                for (int SN = 1; SN <= StructuralModelAnalysisBridge.GetShellCount(); SN++)
                {
                    // SSN is the shell's section index. It is used for the slab lookup and, for
                    // type 4 shells, for the footing lookup.
                    int SSN = StructuralModelAnalysisBridge.GetShellSection(SN);
                    // Slabrow is set only for type 1 shells whose slab exists, and is null
                    // otherwise. Because of this, wall shells get empty section and material
                    // labels.
                    var Slabrow = StructuralModelAnalysisBridge.GetShellType(SN) == 1 && SlabStoreAccess.TryGetSlab(SSN, out var planSlab) ? planSlab : null;
                    // The non-short-circuit & and | evaluate every operand. A shell passes only
                    // when its type is 1, 2 or 4 and the matching NotInVeiw flag is 0, so any
                    // other type is never annotated.
                    if (((Myglobals.NotInVeiwFloor == 0) & (StructuralModelAnalysisBridge.GetShellType(SN) == 1)) |
                        ((Myglobals.NotInVeiwWall == 0) & (StructuralModelAnalysisBridge.GetShellType(SN) == 2)) |
                        ((Myglobals.NotInVeiwFooting == 0) & (StructuralModelAnalysisBridge.GetShellType(SN) == 4)))
                    {
                        // A visible value of 0 means the shell is shown. Load markers are drawn
                        // only for shells whose selected state is 5, and the remaining overlays
                        // are drawn for every shown shell.
                        if (StructuralModelAnalysisBridge.GetShellVisible(SN) == 0)
                        {
                            //رسم جایگاه بارهای نقطه ای و بار خطی  
                            if (StructuralModelAnalysisBridge.GetShellSelected(SN) == 5)
                                for (int LI = 1; LI <= StructuralModelAnalysisBridge.GetShellPointNumbers(SN); LI++)
                                {
                                    // Corner LI is the start of the current edge. Its screen
                                    // position places the square marker, and its model coordinates
                                    // feed the edge midpoint.
                                    XX = StructuralModelAnalysisBridge.GetDisplay3dX(StructuralModelAnalysisBridge.GetShellJointNo(SN, LI)); YY = StructuralModelAnalysisBridge.GetDisplay3dY(StructuralModelAnalysisBridge.GetShellJointNo(SN, LI));
                                    X = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetShellJointNo(SN, LI)); Y = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetShellJointNo(SN, LI)); Z = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(SN, LI));
                                    // The last corner pairs with corner 1 to close the ring, so a
                                    // 4-point shell gets the edges 1-2, 2-3, 3-4 and 4-1, each
                                    // with one triangle.
                                    if (LI != StructuralModelAnalysisBridge.GetShellPointNumbers(SN))
                                    {
                                        LX = StructuralModelAnalysisBridge.GetDisplay3dX(StructuralModelAnalysisBridge.GetShellJointNo(SN, LI + 1)); LY = StructuralModelAnalysisBridge.GetDisplay3dY(StructuralModelAnalysisBridge.GetShellJointNo(SN, LI + 1));
                                        XL = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetShellJointNo(SN, LI + 1)); YL = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetShellJointNo(SN, LI + 1)); ZL = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(SN, LI + 1));
                                    }
                                    else
                                    {
                                        LX = StructuralModelAnalysisBridge.GetDisplay3dX(StructuralModelAnalysisBridge.GetShellJointNo(SN, 1)); LY = StructuralModelAnalysisBridge.GetDisplay3dY(StructuralModelAnalysisBridge.GetShellJointNo(SN, 1));
                                        XL = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetShellJointNo(SN, 1)); YL = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetShellJointNo(SN, 1)); ZL = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(SN, 1));
                                    }
                                    //drawing loads  
                                    Brush LoadIconBrush = new SolidBrush(Color.FromName("Blue"));
                                    Pen LoadIconPen = new Pen(Color.Black, 1);
                                    // With IconSize 6, integer division gives 6/2 = 3, so the
                                    // square spans XX-3 to XX+3 and is centered on the joint.
                                    int IconSize = 6;
                                    g.FillRectangle(LoadIconBrush, XX - IconSize / 2, YY - IconSize / 2, IconSize, IconSize);
                                    g.DrawRectangle(LoadIconPen, XX - IconSize / 2, YY - IconSize / 2, IconSize, IconSize);
                                    // The triangle uses IconSize 9. Integer division gives 9/2 =
                                    // 4, 9/3 = 3 and 2*9/3 = 6, so the vertices are (MidX-4,
                                    // MidY+3), (MidX+4, MidY+3) and (MidX, MidY-6).
                                    IconSize = 9;
                                    // The edge midpoint is taken in model space and then
                                    // projected, rather than by averaging the two screen points.
                                    // The projected pixel is read from AmsDraw.Xint and
                                    // AmsDraw.Yint right after the call.
                                    AmsDraw.Get3DCoordinate((X + XL) / 2, (Y + YL) / 2, (Z + ZL) / 2);
                                    int MidX = AmsDraw.Xint; int MidY = AmsDraw.Yint;
                                    // Four points are used, with the fourth repeating the first,
                                    // so the filled polygon and the three outline lines form a
                                    // closed triangle.
                                    Point[] Triangle = new Point[4];
                                    Triangle[0].X = MidX - IconSize / 2; Triangle[0].Y = MidY + IconSize / 3;
                                    Triangle[1].X = MidX + IconSize / 2; Triangle[1].Y = MidY + IconSize / 3;
                                    Triangle[2].X = MidX; Triangle[2].Y = MidY - 2 * IconSize / 3;
                                    Triangle[3] = Triangle[0];
                                    g.FillPolygon(LoadIconBrush, Triangle);
                                    // The outline uses myPen. That pen is blue here whether or not
                                    // the axis block ran, because the axis block always ends by
                                    // setting it to blue.
                                    g.DrawLine(myPen, Triangle[0].X, Triangle[0].Y, Triangle[1].X, Triangle[1].Y);
                                    g.DrawLine(myPen, Triangle[1].X, Triangle[1].Y, Triangle[2].X, Triangle[2].Y);
                                    g.DrawLine(myPen, Triangle[2].X, Triangle[2].Y, Triangle[3].X, Triangle[3].Y);
                                }
                            //محورهای داخلی را رسم می کند شیل05  
                            if (StructuralModelAnalysisBridge.GetShellLocalaxis() == 1)
                            {
                                Point[] FaceLocalAxis = new Point[8];
                                // The start point of axis 1 is projected once, and XX/YY become
                                // the shared screen origin of all three axes.
                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetShellAxisX1(SN, 1), StructuralModelAnalysisBridge.GetShellAxisY1(SN, 1), StructuralModelAnalysisBridge.GetShellAxisZ1(SN, 1)); XX = AmsDraw.Xint; YY = AmsDraw.Yint;
                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetShellAxisX2(SN, 1), StructuralModelAnalysisBridge.GetShellAxisY2(SN, 1), StructuralModelAnalysisBridge.GetShellAxisZ2(SN, 1)); LX = AmsDraw.Xint; LY = AmsDraw.Yint;
                                // The projected endpoints are stored back through the 3d setters
                                // before drawing, so the screen positions of the axes stay on the
                                // shell after this pass.
                                StructuralModelAnalysisBridge.SetShellAxisX13d(SN, 1, XX); StructuralModelAnalysisBridge.SetShellAxisY13d(SN, 1, YY); StructuralModelAnalysisBridge.SetShellAxisX23d(SN, 1, LX); StructuralModelAnalysisBridge.SetShellAxisY23d(SN, 1, LY);

                                // Axes 2 and 3 store the same origin XX/YY taken from axis 1. Only
                                // their end points are projected, from the AxisX2/Y2/Z2 values.
                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetShellAxisX2(SN, 2), StructuralModelAnalysisBridge.GetShellAxisY2(SN, 2), StructuralModelAnalysisBridge.GetShellAxisZ2(SN, 2)); LX = AmsDraw.Xint; LY = AmsDraw.Yint;
                                StructuralModelAnalysisBridge.SetShellAxisX13d(SN, 2, XX); StructuralModelAnalysisBridge.SetShellAxisY13d(SN, 2, YY); StructuralModelAnalysisBridge.SetShellAxisX23d(SN, 2, LX); StructuralModelAnalysisBridge.SetShellAxisY23d(SN, 2, LY);

                                AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetShellAxisX2(SN, 3), StructuralModelAnalysisBridge.GetShellAxisY2(SN, 3), StructuralModelAnalysisBridge.GetShellAxisZ2(SN, 3)); LX = AmsDraw.Xint; LY = AmsDraw.Yint;
                                StructuralModelAnalysisBridge.SetShellAxisX13d(SN, 3, XX); StructuralModelAnalysisBridge.SetShellAxisY13d(SN, 3, YY); StructuralModelAnalysisBridge.SetShellAxisX23d(SN, 3, LX); StructuralModelAnalysisBridge.SetShellAxisY23d(SN, 3, LY);

                                // The lines are drawn from the values just stored, read back
                                // through the getters, rather than from the local variables.
                                XX = StructuralModelAnalysisBridge.GetShellAxisX13d(SN, 1); YY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAxisY13d(SN, 1); LX = StructuralModelAnalysisBridge.GetShellAxisX23d(SN, 1); LY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAxisY23d(SN, 1);
                                // Axis 1 is drawn red, axis 2 green and axis 3 blue.
                                myPen = new Pen(Color.Red, 1);
                                g.DrawLine(myPen, XX, YY, LX, LY);

                                XX = StructuralModelAnalysisBridge.GetShellAxisX13d(SN, 2); YY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAxisY13d(SN, 2); LX = StructuralModelAnalysisBridge.GetShellAxisX23d(SN, 2); LY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAxisY23d(SN, 2);
                                myPen = new Pen(Color.Green, 1);
                                g.DrawLine(myPen, XX, YY, LX, LY);

                                XX = StructuralModelAnalysisBridge.GetShellAxisX13d(SN, 3); YY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAxisY13d(SN, 3); LX = StructuralModelAnalysisBridge.GetShellAxisX23d(SN, 3); LY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAxisY23d(SN, 3);
                                myPen = new Pen(Color.Blue, 1);
                                g.DrawLine(myPen, XX, YY, LX, LY);
                            }

                            // The shell center is projected once. LeX/LeY is the anchor for the
                            // load value and for every label below.
                            AmsDraw.Get3DCoordinate(StructuralModelAnalysisBridge.GetShellCenterX(SN), StructuralModelAnalysisBridge.GetShellCenterY(SN), StructuralModelAnalysisBridge.GetShellCenterZ(SN));
                            float LeX = AmsDraw.Xint; float LeY = AmsDraw.Yint;

                            //رسم فشار باد مجموع  شیل 06  
                            if (StructuralModelAnalysisBridge.GetShellShowPower() == 1)
                            {
                                // The load sum needs the stored shell element. If TryGetShell
                                // finds none, nothing is written for this shell.
                                StructuralShellElement planShellEl = ShellStoreAccess.TryGetShell(SN, out var planSh) ? planSh : null;
                                if (planShellEl != null)
                                {
                                    // A null Loads list counts as 0 loads, so the loop does not
                                    // run and no value is drawn.
                                    int psil = planShellEl.Loads?.Count ?? 0;
                                    double planShellLdSum = 0.0;
                                    int planShellActN = 0;
                                    double plCx = StructuralModelAnalysisBridge.GetShellCenterX(SN);
                                    double plCy = StructuralModelAnalysisBridge.GetShellCenterY(SN);
                                    double plCz = StructuralModelAnalysisBridge.GetShellCenterZ(SN);
                                    // Psil counts from 1, and the list is read at Psil - 1 because
                                    // the list itself is 0-based.
                                    for (int Psil = 1; Psil <= psil; Psil++)
                                    {
                                        var psl = planShellEl.Loads[Psil - 1];
                                        // Loads rejected by the display filter are neither added
                                        // to the sum nor counted in planShellActN.
                                        if (!SlabLoadTransferEngine.ShellLoadMatchesDisplayFilter(psl)) continue;
                                        // Each load is evaluated at the shell's center coordinates
                                        // and added to a running sum.
                                        planShellLdSum += SlabLoadTransferEngine.EvaluateShellLoadRaw(psl, plCx, plCy, plCz);
                                        planShellActN++;
                                    }
                                    // The value is written only when at least one load passed the
                                    // filter. Two passing loads of +3 and -3 still produce "0".
                                    if (planShellActN > 0)
                                    {
                                        // A sum within 1e-12 of zero prints "0". Otherwise the sum
                                        // is rounded to 3 decimals and trailing zeros are dropped,
                                        // so 2.50049 prints "2.5" and -1.23456 prints "-1.235".
                                        string lwdj = Math.Abs(planShellLdSum) < 1e-12 ? "0" : Math.Round(planShellLdSum, 3).ToString("0.###");
                                        // Half the measured text width centers the string
                                        // horizontally. A width of 30.6 pixels gives 15.3, which
                                        // Convert.ToInt32 rounds to 15.
                                        int in_ = Convert.ToInt32(g.MeasureString(lwdj, drawFontSAngels).Width / 2);
                                        // The text is drawn 10 pixels above the projected center.
                                        g.DrawString(lwdj, drawFontSAngels, PinMemersIconColor, LeX - in_, LeY - 10);
                                    }
                                }
                            }
                            //شماره المان را می نویسد شیل 01  
                            if (StructuralModelAnalysisBridge.GetShellUniqueNameShow() == 1 & PlanVisualStyle.ShowDenseLabels)
                            {
                                // The label is the shell's 1-based index SN. It is drawn only when
                                // dense labels are enabled.
                                String LStr = SN.ToString();
                                int i = Convert.ToInt32(g.MeasureString(LStr, drawFontSAngels).Width / 2);
                                PlanVisualStyle.TryDrawLabel(g, LStr, drawFontSAngels, PinMemersIconColor, LeX - i, LeY - 10);
                            }
                            //مشخصات مقطع المان را می نویسد شیل 02  
                            if (StructuralModelAnalysisBridge.GetShellSectionsShow() == 1)
                            {
                                // The label stays empty unless a slab or a footing is found.
                                String LStr = "";
                                if (Slabrow != null) LStr = Slabrow.Name;
                                //در صورت پی بودن مشخصات پی را می نویسد  
                                if (StructuralModelAnalysisBridge.GetShellType(SN) == 4)
                                {
                                    // For a type 4 shell, the footing name found under the same
                                    // section index replaces the label.
                                    if (FootingStoreAccess.TryGetFooting(SSN, out var fSl) && fSl != null) LStr = fSl.Name;
                                }
                                int i = Convert.ToInt32(g.MeasureString(LStr, drawFontSAngels).Width / 2);
                                // All labels share the anchor LeX - i, LeY - 10, so when several
                                // kinds are switched on their text overlaps at the center.
                                g.DrawString(LStr, drawFontSAngels, PinMemersIconColor, LeX - i, LeY - 10);
                            }
                            //مشخصات مصالح المان را می نویسد شیل 03  
                            if (StructuralModelAnalysisBridge.GetShellMaterialShow() == 1)
                            {
                                String LStr = "";
                                // A slab's material name is looked up by the slab's MaterialIndex,
                                // and is empty when the lookup fails.
                                if (Slabrow != null) LStr = (MaterialStoreAccess.TryGetMaterial(Slabrow.MaterialIndex, out var matN) && matN != null ? matN.Name : string.Empty).ToString();
                                //در صورت پی بودن مشخصات مصالح پی را می نویسد  
                                if (StructuralModelAnalysisBridge.GetShellType(SN) == 4)
                                {
                                    // A footing's material label is entry MaterialIndex - 1 of
                                    // MMatN, which counts only MType 1 materials. With
                                    // MaterialIndex 2 it shows MMatN[1], the second MType 1
                                    // material in index order.
                                    if (FootingStoreAccess.TryGetFooting(SSN, out var fSl) && fSl != null) LStr = MMatN[fSl.MaterialIndex - 1];
                                }

                                int i = Convert.ToInt32(g.MeasureString(LStr, drawFontSAngels).Width / 2);
                                g.DrawString(LStr, drawFontSAngels, PinMemersIconColor, LeX - i, LeY - 10);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// FaceNumber is the count of filled face slots, shared through View3DFaceBuffers.Shared.
        /// The face pass only increments it.
        /// </summary>
        public static int FaceNumber
        {
            get => MIBEZO.Classes.View3D.View3DFaceBuffers.Shared.FaceNumber;
            set => MIBEZO.Classes.View3D.View3DFaceBuffers.Shared.FaceNumber = value;
        }

        /// <summary>
        /// OrderdFaces reads and replaces the shared ordered-face list. This file never fills it.
        /// </summary>
        public static System.Collections.Generic.List<int> OrderdFaces
        {
            get => MIBEZO.Classes.View3D.View3DFaceBuffers.Shared.OrderedFaces;
            set => MIBEZO.Classes.View3D.View3DFaceBuffers.Shared.OrderedFaces = value;
        }

        /// <summary>
        /// This is the vertex count per face, indexed by face slot, without the closing copy of the
        /// first vertex.
        /// </summary>
        public static int[] FacePNumbers => MIBEZO.Classes.View3D.View3DFaceBuffers.Shared.FacePNumbers;

        /// <summary>
        /// FaceP3D holds screen points as [face, vertex] with 1-based vertices. Slot n+1 repeats
        /// vertex 1 so the ring is closed.
        /// </summary>
        public static Point[,] FaceP3D => MIBEZO.Classes.View3D.View3DFaceBuffers.Shared.FaceP3D;

        /// <summary>
        /// FaceShellType is copied from each surface's Type. FaceMember is the index of the face's
        /// source surface in its own list, either an arch wall or a shell surface.
        /// </summary>
        public static int[] FaceShellType => MIBEZO.Classes.View3D.View3DFaceBuffers.Shared.FaceShellType;

        public static int[] FaceMember => MIBEZO.Classes.View3D.View3DFaceBuffers.Shared.FaceMember;

        /// <summary>
        /// These instance-only properties point at the same shared arrays as the static ones above.
        /// </summary>
        int[] FaceOrder => MIBEZO.Classes.View3D.View3DFaceBuffers.Shared.FaceOrder;
        /// <summary>
        /// DistanceP0 holds each face's negative centroid-to-eye distance, as returned by the
        /// CalculateDistance helpers.
        /// </summary>
        double[] DistanceP0 => MIBEZO.Classes.View3D.View3DFaceBuffers.Shared.DistanceP0;
        float[,] FaceDepthP3D => MIBEZO.Classes.View3D.View3DFaceBuffers.Shared.FaceDepthP3D;
        byte[] FaceHasVertexDepth => MIBEZO.Classes.View3D.View3DFaceBuffers.Shared.FaceHasVertexDepth;
        int[] FaceIsSelected => MIBEZO.Classes.View3D.View3DFaceBuffers.Shared.FaceIsSelected;
        int[] FaceColorR => MIBEZO.Classes.View3D.View3DFaceBuffers.Shared.FaceColorR;
        int[] FaceColorG => MIBEZO.Classes.View3D.View3DFaceBuffers.Shared.FaceColorG;
        int[] FaceColorB => MIBEZO.Classes.View3D.View3DFaceBuffers.Shared.FaceColorB;
        int[] FaceTransparency => MIBEZO.Classes.View3D.View3DFaceBuffers.Shared.FaceTransparency;
        /// <summary>
        /// FaceNotToInsert is indexed by arch-wall index, and FaceNotToInsert1 by shell-surface
        /// index. A nonzero entry keeps that surface out of the buffers.
        /// </summary>
        int[] FaceNotToInsert => MIBEZO.Classes.View3D.View3DFaceBuffers.Shared.FaceNotToInsert;
        int[] FaceNotToInsert1 => MIBEZO.Classes.View3D.View3DFaceBuffers.Shared.FaceNotToInsert1;
        int[] FaceTexture => MIBEZO.Classes.View3D.View3DFaceBuffers.Shared.FaceTexture;

        /// <summary>
        /// This returns minus the distance from the eye to the mean of the arch wall's 1-based real
        /// vertices. A centroid of (3,4,0) with the eye at the origin gives -5, so farther faces
        /// get smaller values.
        /// </summary>
        double CalculateDistance(int SelectedSurface)
        {
            double Dist = 0; double X = 0; double Y = 0; double Z = 0;
            for (int i = 1; i <= SurfaceArchWall.PointNumbers[SelectedSurface]; i++)
            {
                X += SurfaceArchWall.XReal[SelectedSurface, i];
                Y += SurfaceArchWall.YReal[SelectedSurface, i];
                Z += SurfaceArchWall.ZReal[SelectedSurface, i];
            }
            // With 0 points, 0/0 in double gives NaN, and the distance comes out NaN.
            double xMean = X / SurfaceArchWall.PointNumbers[SelectedSurface];
            double yMean = Y / SurfaceArchWall.PointNumbers[SelectedSurface];
            double zMean = Z / SurfaceArchWall.PointNumbers[SelectedSurface];
            Dist = -Math.Sqrt(Math.Pow(xMean - Myglobals.EyeX, 2) + Math.Pow(yMean - Myglobals.EyeY, 2) + Math.Pow(zMean - Myglobals.EyeZ, 2));
            return Dist;
        }
        /// <summary>
        /// This is the same negative centroid distance for a shell surface, except that 0 returns 0
        /// when a surface has no points.
        /// </summary>
        double CalculateDistance1(int SelectedSurface)
        {
            int PointCount = 0; double Dist = 0; double X = 0; double Y = 0; double Z = 0;
            PointCount = SurfaceShell.PointNumbers[SelectedSurface];
            if (PointCount <= 0) return 0;
            for (int i = 1; i <= PointCount; i++)
            {
                X += SurfaceShell.XReal[SelectedSurface, i];
                Y += SurfaceShell.YReal[SelectedSurface, i];
                Z += SurfaceShell.ZReal[SelectedSurface, i];
            }
            double xMean = X / PointCount;
            double yMean = Y / PointCount;
            double zMean = Z / PointCount;
            Dist = -Math.Sqrt(Math.Pow(xMean - Myglobals.EyeX, 2) + Math.Pow(yMean - Myglobals.EyeY, 2) + Math.Pow(zMean - Myglobals.EyeZ, 2));
            return Dist;
        }
        /// <summary>
        /// The negative centroid distance here uses a shell-arch record's PointXReal/YReal/ZReal,
        /// and EnsureShellArch is called on every access.
        /// </summary>
        double CalculateDistanceNot(int SelectedSurface)
        {
            double Dist = 0; double X = 0; double Y = 0; double Z = 0;
            for (int i = 1; i <= MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(SelectedSurface).PointNumbers; i++)
            {
                X += MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(SelectedSurface).PointXReal[i];
                Y += MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(SelectedSurface).PointYReal[i];
                Z += MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(SelectedSurface).PointZReal[i];
            }
            double xMean = X / MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(SelectedSurface).PointNumbers;
            double yMean = Y / MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(SelectedSurface).PointNumbers;
            double zMean = Z / MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(SelectedSurface).PointNumbers;
            Dist = -Math.Sqrt(Math.Pow(xMean - Myglobals.EyeX, 2) + Math.Pow(yMean - Myglobals.EyeY, 2) + Math.Pow(zMean - Myglobals.EyeZ, 2));
            return Dist;
        }
        /// <summary>
        /// The negative centroid distance here uses the model joints of an analysis shell, fetched
        /// through GetShellJointNo and GetX/GetY/GetZ.
        /// </summary>
        double CalculateDistance1Not(int SelectedSurface)
        {
            double Dist = 0; double X = 0; double Y = 0; double Z = 0;
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetShellPointNumbers(SelectedSurface); i++)
            { int LID = StructuralModelAnalysisBridge.GetShellJointNo(SelectedSurface, i); X += StructuralModelAnalysisBridge.GetX(LID); Y += StructuralModelAnalysisBridge.GetY(LID); Z += StructuralModelAnalysisBridge.GetZ(LID); }
            double xMean = X / StructuralModelAnalysisBridge.GetShellPointNumbers(SelectedSurface);
            double yMean = Y / StructuralModelAnalysisBridge.GetShellPointNumbers(SelectedSurface);
            double zMean = Z / StructuralModelAnalysisBridge.GetShellPointNumbers(SelectedSurface);
            Dist = -Math.Sqrt(Math.Pow(xMean - Myglobals.EyeX, 2) + Math.Pow(yMean - Myglobals.EyeY, 2) + Math.Pow(zMean - Myglobals.EyeZ, 2));
            return Dist;
        }

        /// <summary>
        /// This appends arch-wall faces first, then shell-surface faces, to the shared buffers. The
        /// slots start right after the current FaceNumber.
        /// </summary>
        public void CalculateFacesForSurfaceExtruded()
        {
            double distance;
            System.Drawing.Point[] Points;

            // Arch walls are skipped entirely when NotInVeiwAW is nonzero.
            if (Myglobals.NotInVeiwAW == 0)
                for (int i = 1; i <= SurfaceArchWall.Number; i++)
                {
                    // A wall is added only when its Visible value is 0 and it is not flagged in
                    // FaceNotToInsert.
                    if ((SurfaceArchWall.Visible[i] == 0) & (FaceNotToInsert[i] == 0))
                    {
                        distance = CalculateDistance(i);

                        // FaceNumber is incremented before use, so with a count of 0 the first
                        // face fills slot 1, keeping slots 1-based.
                        FaceNumber++;

                        FaceMember[FaceNumber] = i;
                        FaceIsSelected[FaceNumber] = SurfaceArchWall.Selected[i];
                        FaceOrder[FaceNumber] = SurfaceArchWall.Order[i];
                        // The array has n+2 entries: index 0 is unused, 1..n are the vertices and
                        // n+1 is the closing copy.
                        Points = new System.Drawing.Point[SurfaceArchWall.PointNumbers[i] + 2];

                        for (int j = 1; j <= SurfaceArchWall.PointNumbers[i]; j++)
                        {
                            Points[j].X = SurfaceArchWall.X3d[i, j];
                            Points[j].Y = SurfaceArchWall.Y3d[i, j];
                            FaceP3D[FaceNumber, j] = Points[j];
                        }

                        // The closing point copies vertex 1, and FaceP3D receives it too. A
                        // 4-point wall writes slots 1 to 5.
                        Points[SurfaceArchWall.PointNumbers[i] + 1].X = Points[1].X;
                        Points[SurfaceArchWall.PointNumbers[i] + 1].Y = Points[1].Y;
                        DistanceP0[FaceNumber] = distance;

                        FaceP3D[FaceNumber, (SurfaceArchWall.PointNumbers[i] + 1)] = Points[(SurfaceArchWall.PointNumbers[i] + 1)];

                        FaceShellType[FaceNumber] = SurfaceArchWall.Type[i];
                        FacePNumbers[FaceNumber] = SurfaceArchWall.PointNumbers[i];

                        // Vertex depths are stamped from the real-world coordinates, not from the
                        // 2D screen points.
                        MIBEZO.Classes.View3D.View3DFaceBuffers.Shared.StampVertexDepthsFromWorld(FaceNumber, SurfaceArchWall.PointNumbers[i],
                            (j) => SurfaceArchWall.XReal[i, j],
                            (j) => SurfaceArchWall.YReal[i, j],
                            (j) => SurfaceArchWall.ZReal[i, j]);

                        FaceColorR[FaceNumber] = SurfaceArchWall.ColorR[i];
                        FaceColorG[FaceNumber] = SurfaceArchWall.ColorG[i];
                        FaceColorB[FaceNumber] = SurfaceArchWall.ColorB[i];
                        FaceTransparency[FaceNumber] = SurfaceArchWall.Transparency[i];
                        FaceTexture[FaceNumber] = SurfaceArchWall.Texture[i];

                    }
                }

            // Shell surfaces are filtered by the type of their owning analysis shell, InShell[i],
            // using the same type and flag test as the overlay pass.
            for (int i = 1; i <= SurfaceShell.Number; i++)
            {
                if (!(((Myglobals.NotInVeiwFloor == 0) & (StructuralModelAnalysisBridge.GetShellType(SurfaceShell.InShell[i]) == 1)) |
                        ((Myglobals.NotInVeiwWall == 0) & (StructuralModelAnalysisBridge.GetShellType(SurfaceShell.InShell[i]) == 2)) |
                        ((Myglobals.NotInVeiwFooting == 0) & (StructuralModelAnalysisBridge.GetShellType(SurfaceShell.InShell[i]) == 4))))
                {
                    continue;
                }
                // A surface is added only when both it and its owning shell have visible value 0,
                // and FaceNotToInsert1 is 0.
                if ((SurfaceShell.Visible[i] == 0) & (StructuralModelAnalysisBridge.GetShellVisible(SurfaceShell.InShell[i]) == 0) & (FaceNotToInsert1[i] == 0))
                {
                    distance = CalculateDistance1(i);

                    FaceNumber++;
                    FaceMember[FaceNumber] = i;
                    // The selection state comes from the owning shell rather than from the
                    // surface, so selecting a shell marks all of its surfaces.
                    FaceIsSelected[FaceNumber] = StructuralModelAnalysisBridge.GetShellSelected(SurfaceShell.InShell[i]);
                    FaceOrder[FaceNumber] = SurfaceShell.Order[i];
                    Points = new System.Drawing.Point[SurfaceShell.PointNumbers[i] + 2];
                    for (int j = 1; j <= SurfaceShell.PointNumbers[i]; j++)
                    {
                        Points[j].X = SurfaceShell.X3d[i, j];
                        Points[j].Y = SurfaceShell.Y3d[i, j];
                        FaceP3D[FaceNumber, j] = Points[j];
                    }
                    // The distance from CalculateDistance1 is stored here. It is 0 for a surface
                    // with no points.
                    DistanceP0[FaceNumber] = distance;

                    // Slot n+1 repeats vertex 1 so the shell face ring closes the same way as the
                    // arch-wall faces.
                    Points[(SurfaceShell.PointNumbers[i] + 1)].X = Points[1].X;
                    Points[(SurfaceShell.PointNumbers[i] + 1)].Y = Points[1].Y;

                    FaceP3D[FaceNumber, (SurfaceShell.PointNumbers[i] + 1)] = Points[(SurfaceShell.PointNumbers[i] + 1)];

                    FaceShellType[FaceNumber] = SurfaceShell.Type[i];
                    FacePNumbers[FaceNumber] = SurfaceShell.PointNumbers[i];
                    MIBEZO.Classes.View3D.View3DFaceBuffers.Shared.StampVertexDepthsFromWorld(FaceNumber, SurfaceShell.PointNumbers[i],
                        (j) => SurfaceShell.XReal[i, j],
                        (j) => SurfaceShell.YReal[i, j],
                        (j) => SurfaceShell.ZReal[i, j]);
                    FaceColorR[FaceNumber] = SurfaceShell.ColorR[i];
                    FaceColorG[FaceNumber] = SurfaceShell.ColorG[i];
                    FaceColorB[FaceNumber] = SurfaceShell.ColorB[i];
                    FaceTransparency[FaceNumber] = SurfaceShell.Transparency[i];
                }

            }
        }

    }
}
