/*
 * Turns the selected stair's analysis results into required reinforcement areas and bar counts,
 * draws them as a diagram, and exports the drawing to AutoCAD through COM. CalculateSpaneMoments
 * reads each span's values from ResultValue3D and sizes steel at the start, middle and end of the
 * span through the static FrameConcreteDesignModel. It stores rounded areas in
 * MomentUpSp/MomentDnSp for spans and MomentUpSu/MomentDnSu for joints. CalculateAllReinforcement
 * turns those areas into bar counts for one diameter, and the button and refresh handlers rerun
 * the area step only when an area array is missing. A value of -1 marks a section the design model
 * could not size, and it is carried through to the joints.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;


using MIBEZO.Classes;
using Tao.OpenGl;
using Autodesk.AutoCAD.Interop.Common;

namespace MIBEZO
{
    public partial class StairForm : Form
    {
        /// <summary>
        /// Fills the four area arrays for SelectedJaez, with index 1..CountOfPoints for spans and
        /// 1..CountOfPoints+1 for joints. It must run before CalculateAllReinforcement, which
        /// returns early while any of them is null.
        /// </summary>
        private void CalculateSpaneMoments()
        {
            // ISNumber[k] holds the global index of the k-th material whose type is Steel (the list
            // the rebar is chosen from, as in the beam and column designers); slot 0 stays unused.
            // The section's rebar material numbers are looked up through it as ordinals, not as
            // global indices.
            int[] ISNumber = new int[Material.Number + 1];
            // Counts the steel materials found so far, so each matching global index gets the next
            // ordinal slot starting at 1.
            int TotalSection = 0;
            for (int I = 1; (I <= Material.Number); I++)
            {
                if ((MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(I).MType == (int)MaterialKind.Steel))
                {
                    TotalSection++;
                    ISNumber[TotalSection] = I;
                }
            }

            // Spans lie between consecutive points, so there is one fewer span than points. The
            // extra slots mean that index 0 and index CountOfPoints+1 exist and stay 0, and the
            // end joints below read them.
            int CountOfPoints = ((MainForm)F).StairElement[SelectedJaez].PointNumbers - 1;
            string SectionShape = "R";
            double[] AsTopSpan = new double[(CountOfPoints + 2) + 1];
            double[] AsBotSpan = new double[(CountOfPoints + 2) + 1];
            double[] AsTopSupport = new double[(CountOfPoints + 2) + 1];
            double[] AsBotSupport = new double[(CountOfPoints + 2) + 1];
            double[] AsTopMiddle = new double[(CountOfPoints + 2) + 1];
            double[] AsBotMiddle = new double[(CountOfPoints + 2) + 1];

            int SelectedSection = ((MainForm)F).StairElement[SelectedJaez].Section;
            double SectionWidth = 0;
            double SectionHeight = 0;
            double CoverBottom = 0;
            double CoverTop = 0;
            int ConcreteMaterial = 0;
            int SteelMaterialID = 0;
            int Steel2MaterialID = 0;
            {
                StructuralStairSection __ss;
                // If the section is not found, every dimension, cover and material ID stays 0 and
                // the design model is given a zero-size section.
                if (MIBEZO.Core.Model.StairSectionStoreAccess.TryGet(SelectedSection, out __ss) && __ss != null)
                {
                    SectionWidth = (__ss.B * 1000d);
                    SectionHeight = (__ss.D * 1000d);
                    ConcreteMaterial = __ss.Material;
                    SteelMaterialID = ISNumber[__ss.RebarMaterial1];
                    Steel2MaterialID = ISNumber[__ss.RebarMaterial2];
                    CoverBottom = __ss.CoverBottom;
                    CoverTop = __ss.CoverTop;
                }
            }

            // These inputs are set once, before the span loop, which changes only M30 between
            // FindReinforcementBeams calls.
            FrameConcreteDesignModel.SEC = SectionShape;
            FrameConcreteDesignModel.WidthRec = SectionWidth;
            FrameConcreteDesignModel.HeightRec = SectionHeight;
            FrameConcreteDesignModel.CoverBottom = CoverBottom;
            FrameConcreteDesignModel.CoverTop = CoverTop;
            FrameConcreteDesignModel.SteelMaterialID = SteelMaterialID;
            FrameConcreteDesignModel.SteelMaterial2ID = Steel2MaterialID;
            FrameConcreteDesignModel.ConcreteMaterial = ConcreteMaterial;

            // Per-span UP/DN section forces, varea per span, joint support = max of left/right spans.
            MomentUpSp = new double[CountOfPoints + 2];
            // The joint arrays are one longer than the span arrays because there is one more joint
            // than there are spans.
            MomentDnSp = new double[CountOfPoints + 2];
            MomentUpSu = new double[CountOfPoints + 3];
            MomentDnSu = new double[CountOfPoints + 3];
            for (int SpanIndex = 1; SpanIndex <= CountOfPoints; SpanIndex++)
            {
                double Varea = 0;
                double ZAmount = 0;
                // The extremes start at 0, so a window whose values are all one sign gives 0 for
                // the other sign, and that side is then designed for a zero moment.
                double MaxPositive = 0;
                double MaxNegative = 0;
                double MaxPositive2 = 0;
                double MaxNegative2 = 0;
                double MaxPositive3 = 0;
                double MaxNegative3 = 0;
                int PointsInSpan = ((MainForm)F).StairElement[SelectedJaez].AnalisesSecNumbers[SpanIndex];
                // The span's points are split into three windows. With PointsInSpan = 10,
                // FirstThird = 3 and LastThird = 4, so the windows are 0..3, 3..7 and 7..10.
                int FirstThird = PointsInSpan / 3;
                int MiddleThird = FirstThird;
                int LastThird = PointsInSpan - FirstThird - MiddleThird;
                // The bounds are inclusive, so each boundary point belongs to both neighbouring
                // windows.
                for (int i = 0; i <= FirstThird; i++)
                {
                    ZAmount = ResultValue3D[SpanIndex, i];
                    if (ZAmount < MaxNegative) MaxNegative = ZAmount;
                    if (ZAmount > MaxPositive) MaxPositive = ZAmount;
                }
                for (int i = FirstThird; i <= FirstThird + LastThird; i++)
                {
                    ZAmount = ResultValue3D[SpanIndex, i];
                    if (ZAmount < MaxNegative2) MaxNegative2 = ZAmount;
                    if (ZAmount > MaxPositive2) MaxPositive2 = ZAmount;
                }
                for (int i = FirstThird + LastThird; i <= PointsInSpan; i++)
                {
                    ZAmount = ResultValue3D[SpanIndex, i];
                    if (ZAmount < MaxNegative3) MaxNegative3 = ZAmount;
                    if (ZAmount > MaxPositive3) MaxPositive3 = ZAmount;
                }
                // Pass 1 designs for the largest positive value and pass 2 for the most negative
                // one, each divided by 1000. For each window, the larger top and bottom areas from
                // the two passes are kept.
                for (int j = 1; j <= 2; j++)
                {
                    if (j == 1) Varea = MaxPositive / 1000;
                    if (j == 2) Varea = MaxNegative / 1000;
                    FrameConcreteDesignModel.M30 = Varea;
                    FrameConcreteDesignModel.FindReinforcementBeams(1, SectionShape);

                    // A -1 result sticks: once a slot holds -1, the != -1 test stops a later,
                    // larger amount from replacing it.
                    if (FrameConcreteDesignModel.ReinforcementAmount1 == -1)
                    {
                        AsTopSpan[SpanIndex] = -1;
                    }
                    else
                    {
                        // The non-short-circuit & gives the same result as && here, because both
                        // operands are plain comparisons.
                        if (((FrameConcreteDesignModel.ReinforcementAmount1 > AsTopSpan[SpanIndex]) & (AsTopSpan[SpanIndex] != -1)))
                        {
                            AsTopSpan[SpanIndex] = FrameConcreteDesignModel.ReinforcementAmount1;
                        }
                    }
                    if (FrameConcreteDesignModel.ReinforcementAmount2 == -1)
                    {
                        AsBotSpan[SpanIndex] = -1;
                    }
                    else
                    {
                        if (((FrameConcreteDesignModel.ReinforcementAmount2 > AsBotSpan[SpanIndex]) & (AsBotSpan[SpanIndex] != -1)))
                        {
                            AsBotSpan[SpanIndex] = FrameConcreteDesignModel.ReinforcementAmount2;
                        }
                    }

                    // The last window, at the end of the span, fills the Support arrays.
                    if (j == 1) Varea = MaxPositive3 / 1000;
                    if (j == 2) Varea = MaxNegative3 / 1000;
                    FrameConcreteDesignModel.M30 = Varea;
                    FrameConcreteDesignModel.FindReinforcementBeams(1, SectionShape);

                    if (FrameConcreteDesignModel.ReinforcementAmount1 == -1)
                    {
                        AsTopSupport[SpanIndex] = -1;
                    }
                    else
                    {
                        if (((FrameConcreteDesignModel.ReinforcementAmount1 > AsTopSupport[SpanIndex]) & (AsTopSupport[SpanIndex] != -1)))
                        {
                            AsTopSupport[SpanIndex] = FrameConcreteDesignModel.ReinforcementAmount1;
                        }
                    }
                    if (FrameConcreteDesignModel.ReinforcementAmount2 == -1)
                    {
                        AsBotSupport[SpanIndex] = -1;
                    }
                    else
                    {
                        if (((FrameConcreteDesignModel.ReinforcementAmount2 > AsBotSupport[SpanIndex]) & (AsBotSupport[SpanIndex] != -1)))
                        {
                            AsBotSupport[SpanIndex] = FrameConcreteDesignModel.ReinforcementAmount2;
                        }
                    }

                    // The middle window fills the Middle arrays, which become the span values
                    // below.
                    if (j == 1) Varea = MaxPositive2 / 1000;
                    if (j == 2) Varea = MaxNegative2 / 1000;
                    FrameConcreteDesignModel.M30 = Varea;
                    FrameConcreteDesignModel.FindReinforcementBeams(1, SectionShape);

                    if (FrameConcreteDesignModel.ReinforcementAmount1 == -1)
                    {
                        AsTopMiddle[SpanIndex] = -1;
                    }
                    else
                    {
                        if (((FrameConcreteDesignModel.ReinforcementAmount1 > AsTopMiddle[SpanIndex]) & (AsTopMiddle[SpanIndex] != -1)))
                        {
                            AsTopMiddle[SpanIndex] = FrameConcreteDesignModel.ReinforcementAmount1;
                        }
                    }
                    if (FrameConcreteDesignModel.ReinforcementAmount2 == -1)
                    {
                        AsBotMiddle[SpanIndex] = -1;
                    }
                    else
                    {
                        if (((FrameConcreteDesignModel.ReinforcementAmount2 > AsBotMiddle[SpanIndex]) & (AsBotMiddle[SpanIndex] != -1)))
                        {
                            AsBotMiddle[SpanIndex] = FrameConcreteDesignModel.ReinforcementAmount2;
                        }
                    }
                }
            }

            // Joint i lies between the end of span i-1 and the start of span i, and it takes the
            // larger of the two top areas. For example, an end value of 300 and a start value of
            // 450 give 450. At joint 1 and at the last joint, one side reads an unfilled 0 slot,
            // so the single adjacent span decides.
            for (int i = 1; i <= CountOfPoints + 1; i++)
            {
                double SupAs = 0;
                double AsLeft = AsTopSpan[i];
                double AsRight = AsTopSupport[i - 1];
                if (AsLeft > AsRight)
                {
                    SupAs = AsTopSpan[i];
                }
                else
                {
                    SupAs = AsTopSupport[i - 1];
                }
                // The max is picked first, so a -1 on one side could lose to a positive area; this
                // line forces -1 whenever either side has it.
                if (AsLeft == -1 || AsRight == -1) SupAs = -1;
                // Math.Round leaves -1 unchanged, so the marker survives the rounding.
                MomentUpSu[i] = Math.Round(SupAs, 0);

                // The bottom side compares magnitudes but stores the chosen value with its sign.
                AsLeft = Math.Abs(AsBotSpan[i]);
                AsRight = Math.Abs(AsBotSupport[i - 1]);
                if (AsLeft > AsRight)
                {
                    SupAs = AsBotSpan[i];
                }
                else
                {
                    SupAs = AsBotSupport[i - 1];
                }
                if (AsBotSpan[i] == -1 || AsBotSupport[i - 1] == -1) SupAs = -1;
                MomentDnSu[i] = Math.Round(SupAs, 0);

                // For i = CountOfPoints+1 the Middle arrays were never filled, so that extra span
                // slot receives 0.
                MomentUpSp[i] = Math.Round(AsTopMiddle[i], 0);
                MomentDnSp[i] = Math.Round(AsBotMiddle[i], 0);
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            if (SelectedJaez == 0) { return; }
            try
            {
                // Areas already computed are reused. An exception in the area step is swallowed,
                // and CalculateAllReinforcement then returns on its own if the arrays are still
                // null.
                if ((MomentUpSp == null || MomentDnSp == null || MomentUpSu == null || MomentDnSu == null)
                    && ResultValue3D != null)
                    CalculateSpaneMoments();
            }
            catch { }
            CalculateAllReinforcement();
            ShowReinforcementDiagram();
        }

        private void ShowReinforcementDiagram()
        {
            if (SelectedJaez == 0) return;
            // A failure switching to the 2D workspace is ignored, so the diagram is still drawn.
            try { Show2dWorkspace(); } catch { }
            // 86 marks the reinforcement diagram as the current view, and RefreshAfterDiameterEdit
            // tests for it before redrawing.
            AnyDiagram = 86;
            // TheLanguage == 1 selects the first title; any other value selects the English one.
            groupBox1.Text = Myglobals.TheLanguage == 1
                ? "قيم التسليح (مساحة مطلوبة mm²)"
                : "Reinforcement Values (required As mm²)";
            DrawDiagramReinforcement();
            // Only toolStripButton4 is left checked, so the toolbar shows the reinforcement view
            // as active.
            toolStripButton22.Checked = false;
            toolStripButton30.Checked = false;
            toolStripButton29.Checked = false;
            toolStripButton28.Checked = false;
            toolStripButton27.Checked = false;
            toolStripButton26.Checked = false;
            toolStripButton23.Checked = false;
            toolStripButton32.Checked = false;
            toolStripButton31.Checked = false;
            toolStripButton2.Checked = false;
            toolStripButton1.Checked = false;
            toolStripButton4.Checked = true;
        }

        /// <summary>When <paramref name="designBar"/> is false, only the reinforcement geometry and views are refreshed.</summary>
        internal void RefreshAfterDiameterEdit(bool designBar)
        {
            // Nothing is recomputed before the form has finished loading or while no stair is
            // selected.
            if (ItIsLoaded != 1 || SelectedJaez == 0)
                return;
            try
            {
                if (designBar)
                {
                    if ((MomentUpSp == null || MomentDnSp == null || MomentUpSu == null || MomentDnSu == null)
                        && ResultValue3D != null)
                        CalculateSpaneMoments();
                    // Bar counts are recomputed only once all four area arrays exist, even if the
                    // area step above failed.
                    if (MomentUpSp != null && MomentDnSp != null && MomentUpSu != null && MomentDnSu != null)
                        CalculateAllReinforcement();
                }
                else
                    RefreshReinforcementGeometryAndViews();
            }
            catch
            {
            }

            // This is evaluated after the try block, so it reflects any arrays the area step has
            // just filled.
            bool designReady = MomentUpSp != null && MomentDnSp != null && MomentUpSu != null && MomentDnSu != null;
            try
            {
                // The 3D GL view takes precedence, and the return skips every 2D redraw.
                if (_gl3dActive)
                {
                    EnsureGlViewAndRebuild();
                    return;
                }

                // Otherwise, a design refresh shows the reinforcement diagram, a geometry-only
                // refresh redraws whichever 2D diagram is current, and any other AnyDiagram value
                // is left as it is.
                if (designBar && designReady)
                    ShowReinforcementDiagram();
                else if (AnyDiagram == 86 && MomentUpSp != null)
                    DrawDiagramReinforcement();
                else if (AnyDiagram == 0)
                    DrawDiagram();
            }
            catch
            {
            }
        }

        private void CalculateAllReinforcement()
        {
            if (SelectedJaez == 0) return;
            if (MomentUpSp == null || MomentDnSp == null || MomentUpSu == null || MomentDnSu == null)
                return;
            int CountOfPoints = ((MainForm)F).StairElement[SelectedJaez].PointNumbers - 1;
            int defaultBarsDiameter;
            // Text that is not a number, or a value of zero or less, falls back to a 14 diameter.
            if (!int.TryParse(comboBox1.Text, out defaultBarsDiameter) || defaultBarsDiameter <= 0)
                defaultBarsDiameter = 14;
            // Only SpanBarsNUP is checked. When it is null or too short, all eight arrays are
            // replaced with zero-filled ones; otherwise the existing arrays are reused.
            if (SpanBarsNUP == null || SpanBarsNUP.Length < CountOfPoints + 2)
            {
                SpanBarsNUP = new int[CountOfPoints + 2];
                SpanBarsDUP = new int[CountOfPoints + 2];
                SpanBarsNDN = new int[CountOfPoints + 2];
                SpanBarsDDN = new int[CountOfPoints + 2];
                SupportBarsNUP = new int[CountOfPoints + 3];
                SupportBarsDUP = new int[CountOfPoints + 3];
                SupportBarsNDN = new int[CountOfPoints + 3];
                SupportBarsDDN = new int[CountOfPoints + 3];
            }
            // Every span and joint gets the default diameter, which overwrites any diameter set
            // earlier for a single location. Counts are recomputed from the stored areas through
            // BarsNeeded.
            for (int I = 1; I <= CountOfPoints; I++)
            {
                SpanBarsDUP[I] = defaultBarsDiameter;
                SpanBarsNUP[I] = BarsNeeded(MomentUpSp[I], defaultBarsDiameter);
                SpanBarsDDN[I] = defaultBarsDiameter;
                SpanBarsNDN[I] = BarsNeeded(MomentDnSp[I], defaultBarsDiameter);
            }
            for (int I = 1; I <= CountOfPoints + 1; I++)
            {
                SupportBarsDUP[I] = defaultBarsDiameter;
                SupportBarsNUP[I] = BarsNeeded(MomentUpSu[I], defaultBarsDiameter);
                SupportBarsDDN[I] = defaultBarsDiameter;
                SupportBarsNDN[I] = BarsNeeded(MomentDnSu[I], defaultBarsDiameter);
            }
            // Rebuilds the bar layout and views from the new counts and diameters.
            RefreshReinforcementGeometryAndViews();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // The edited inputs are captured first, so the bar count and bar creation steps that
            // follow work from the current values.
            MarkStairDesignerDirty();
            CaptureReinforcementFromInputs();
            CalculatBars(); //بدست اوردن تعداد ميلگردها
            CalculatLongitudinalBars(); //ايجاد ميلگردها
            ApplyDesignedBarCountsToLongitudinal();
            // The 2D drawing is redrawn only while AnyDiagram is 0, and a failure rebuilding the
            // GL preview is ignored.
            if (AnyDiagram == 0) DrawDiagram();
            try { RebuildGlPreview(); } catch { }
        }

        private void toolStripButton5_Click(object sender, EventArgs e)
        {
            // Export is refused outright unless License.IsFullVersion is true.
            if (!License.IsFullVersion)
            {
                MessageBox.Show("This feature is only available in the activated version!");
            }
            else
            {
                DialogResult YesOrNot = MessageBox.Show("Export reinforcement to AutoCAD?", "AMS", MessageBoxButtons.YesNo);
                if (YesOrNot == DialogResult.Yes)
                {
                    openAutocad();
                }
            }
        }

        private void openAutocad()
        {
            // The shared point buffers are replaced with fresh three-element arrays at the start
            // of each export.
            Point1 = new double[3];
            Point2 = new double[3];
            Point3 = new double[3];

            // Only indices 1..7 are filled; the layer loop below reads exactly those.
            string[] LayersName = new string[10];
            LayersName[1] = "Borders";
            LayersName[2] = "Labels";
            LayersName[3] = "Dimensions";
            LayersName[4] = "Longitudinal Reinforcement";
            LayersName[5] = "Longitudinal Sub Reinforcement";
            LayersName[6] = "Shear Reinforcement";
            LayersName[7] = "Shear Sub Reinforcement";

            // This counts retries, not minutes. A failed attempt waits 5 s, so after 4 attempts
            // (about 20 s) without AutoCAD the export stops without a message.
            int MaxMinutes = 3;
            int Counter = 0;

            // Each pass is one attempt to connect, create the layers and export.
            while (true)
            {
                string ProgId = "AutoCAD.Application";
                dynamic Acad = null;
                try
                {
                    // Attaches to an AutoCAD instance that is already running through its COM
                    // registration; if that fails, a new instance is started instead.
                    Acad = Marshal.GetActiveObject(ProgId);
                }
                catch
                {
                    try
                    {
                        // If the ProgID is not registered, GetTypeFromProgID returns null and
                        // CreateInstance throws. That is caught, so Acad stays null and the
                        // attempt counts as failed.
                        Type AcadType = Type.GetTypeFromProgID(ProgId);
                        Acad = Activator.CreateInstance(AcadType, true);
                    }
                    catch
                    {
                    }
                }

                int Failed = 0;
                int Drawn = 0;
                if (Acad != null)
                {
                    try
                    {
                        // Creates the seven named layers in the active document and sets each one
                        // to white.
                        for (int I = 1; I <= 7; I++)
                        {
                            SwitchLayer = Acad.ActiveDocument.Layers.Add(LayersName[I]);
                            SwitchLayer.color = AcColor.acWhite;
                        }

                        // An exception in the layer setup marks the attempt as failed, and the
                        // whole sequence runs again from the connect step. Once the export has
                        // begun, what it drew stays in the document, so it is not run again over
                        // it; that error, or the one of the last attempt, is shown.
                        Drawn = 1;
                        ExportStairToAutocad(Acad.ActiveDocument.ModelSpace);
                    }
                    catch (Exception ex)
                    {
                        Failed = 1;
                        // Counter holds the number of earlier failed attempts, so it equals
                        // MaxMinutes only on the fourth and final attempt.
                        if (Drawn == 1 || Counter == MaxMinutes)
                        {
                            MessageBox.Show(ex.Message, "AMS");
                            break;
                        }
                    }
                }

                // A connection that is missing or failed waits and retries. Once Counter passes
                // MaxMinutes, control falls through to the break.
                if (Acad == null || Failed == 1)
                {
                    Thread.Sleep(5000);
                    Counter = Counter + 1;
                    if (Counter <= MaxMinutes)
                    {
                        continue;
                    }
                }
                else
                {
                    // Reached only when the layers and the export both finished without an
                    // exception; AutoCAD is then shown and zoomed to the whole drawing.
                    Acad.Visible = true;
                    Acad.ZoomAll();
                }
                break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the designer-created components before the base Form disposes its own
            // resources.
            if (disposing && (components != null)) { components.Dispose(); }
            base.Dispose(disposing);
        }
    }
}
