/*
 * Builds reinforcement drawing data for frames read through StructuralModelAnalysisBridge and
 * SectionStoreAccess. InsertDefaultElements scans every frame and, for each vertical frame ending
 * at the selected story level, loads section sizes, cover and bar counts into shared static fields
 * before calling InsertDefaultReinforcement. The three InsertElementsAamood methods walk the spans
 * of AamoodElement entries on MainForm. They take per-span bar layouts from that element or from
 * the active ColumnDesignerForm, rotate each bar offset by the frame angle, and place bars with
 * InsertSingleBar and shapes with InsertIswara. All of them pass data through static fields such
 * as CenterX, CenterY, TheZ, BarDR and TIEDR, so each call overwrites what the previous one left.
 */
using System;
using System.Windows.Forms;

namespace MIBEZO
{
    internal partial class FrameConcreteDesignModel
    {
        /// <summary>
        /// Produces no return value; every result is left in the static fields read by
        /// InsertDefaultReinforcement, which runs once per matching frame.
        /// </summary>
        public static void InsertDefaultElements()
        {
            Form frm = Application.OpenForms["MainForm"];
            // The global counters are zeroed first so that the reinforcement inserted below starts
            // numbering from an empty set.
            Myglobals.BarsNumber = 0;
            Myglobals.RecBarsNumber = 0;
            Myglobals.RecShapeNumber = 0;
            // TheZ is the elevation that the second joint of a frame must match exactly, taken
            // from the selected story's entry in DROWcls.levelValue.
            TheZ = Convert.ToDouble(DROWcls.levelValue[Myglobals.SelectedStory]);
            // Frames are numbered from 1 through GetFrameCount inclusive, and the count is queried
            // again on every pass.
            for (int Frm = 1; Frm <= Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); Frm++)
            {
                int JNTI = Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(Frm);
                int NJNTI = Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(Frm);
                // Equal X and equal Y at both joints select frames whose axis is vertical in the
                // model. Because the operator is the non-short-circuit &, all three comparisons
                // are evaluated. The Z test is an exact double comparison against TheZ.
                if (Core.Model.StructuralModelAnalysisBridge.GetX(JNTI) == Core.Model.StructuralModelAnalysisBridge.GetX(NJNTI) &
                    Core.Model.StructuralModelAnalysisBridge.GetY(JNTI) == Core.Model.StructuralModelAnalysisBridge.GetY(NJNTI) &
                    Core.Model.StructuralModelAnalysisBridge.GetZ(NJNTI) == TheZ)
                {
                    // The first joint's plan position becomes the drawing centre for the section.
                    CenterX = Core.Model.StructuralModelAnalysisBridge.GetX(JNTI);
                    CenterY = Core.Model.StructuralModelAnalysisBridge.GetY(JNTI);
                    int SecName = Core.Model.StructuralModelAnalysisBridge.GetFrameSection(Frm);
                    // EnsureSection is called again for each property read, and the same section
                    // number is passed each time.
                    TIEDR = Core.Model.SectionStoreAccess.EnsureSection(SecName).ConfinementBarSize;
                    double BarsCover = Core.Model.SectionStoreAccess.EnsureSection(SecName).ClearCover;

                    BarDR = Core.Model.SectionStoreAccess.EnsureSection(SecName).LongitudinalBarSize;
                    BarDRCorner = Core.Model.SectionStoreAccess.EnsureSection(SecName).CornerBarSize;
                    // WidthRec takes D and HeightRec takes B in this method, whereas the Aamood
                    // methods assign them the other way round.
                    WidthRec = Core.Model.SectionStoreAccess.EnsureSection(SecName).D;
                    HeightRec = Core.Model.SectionStoreAccess.EnsureSection(SecName).B;
                    int B2Num = Core.Model.SectionStoreAccess.EnsureSection(SecName).NumberOfLongitudinalBars2;
                    int B3Num = Core.Model.SectionStoreAccess.EnsureSection(SecName).NumberOfLongitudinalBars3;

                    RotationAngle = Core.Model.StructuralModelAnalysisBridge.GetFrameRotateAngle(Frm);
                    // Slot 0 is not written. Sides 1 and 3 share the count
                    // NumberOfLongitudinalBars3, and sides 2 and 4 share
                    // NumberOfLongitudinalBars2.
                    EDBarsNumbers[1] = B3Num;
                    EDBarsNumbers[3] = B3Num;
                    EDBarsNumbers[2] = B2Num;
                    EDBarsNumbers[4] = B2Num;
                    // The one clear cover value from the section is copied to all four sides,
                    // slots 1 through 4.
                    for (int i = 1; i <= 4; i++)
                        EDCoverR[i] = BarsCover;

                    // This call must come after every field above has been set, because it reads
                    // them rather than receiving arguments.
                    InsertDefaultReinforcement();
                }
            }
        }

        /// <summary>
        /// isAll equal to 0 limits the pass to the selected story, and isAll equal to 1 visits
        /// every story level. Any other value loops over the model's story count, but TheZ keeps
        /// whatever value it already had.
        /// </summary>
        public static void InsertElementsAamood(int isAll)
        {
            // pointNumber runs across all stories, elements and spans. It serves as the id of each
            // inserted bar and ends up as Myglobals.BarsNumber.
            int pointNumber = 0;
            Form frm = Application.OpenForms["MainForm"];
            double deg2rad = (Math.PI / 180.0);
            Myglobals.BarsNumber = 0;
            Myglobals.RecBarsNumber = 0;
            Myglobals.RecShapeNumber = 0;
            // The story count from the bridge is converted to int and then overridden with 1 when
            // only the selected story is wanted.
            int storyN = Convert.ToInt32(Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers());
            if (isAll == 0)
            {
                storyN = 1;
                TheZ = Convert.ToDouble(DROWcls.levelValue[Myglobals.SelectedStory]);
            }
            // The value 0 here is passed to both InsertSingleBar and InsertIswara. The
            // ColumnDesignerForm variants pass 1 instead.
            int barIsSingleNumberEtabs = 0;
            for (int storyNumberI = 1; storyNumberI <= storyN; storyNumberI++)
            {
                if (isAll == 1)
                    TheZ = Convert.ToDouble(Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(storyNumberI));
                // AamoodElement entries are indexed from 1 through Aamood.Number.
                for (int aamoodI = 1; aamoodI <= Aamood.Number; aamoodI++)
                {
                    int spanNumbers = ((MainForm)frm).AamoodElement[aamoodI].SpanNumber;
                    for (int spanNumberI = 1; spanNumberI <= spanNumbers; spanNumberI++)
                    {
                        // Bar layouts are read in reverse span order while SpanBeams is read
                        // forward. With 3 spans, span 1 uses layout slot 3 and span 3 uses slot 1.
                        BarsNumberGet = ((MainForm)frm).AamoodElement[aamoodI].BarsNumber[spanNumbers - spanNumberI + 1];
                        int frmName = ((MainForm)frm).AamoodElement[aamoodI].SpanBeams[spanNumberI, 1];
                        int JNTI = Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(frmName);
                        int NJNTI = Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(frmName);
                        // A span is drawn only when its frame type is 2, its second joint lies
                        // exactly at TheZ, and it has a non-zero bar count. The & operator
                        // evaluates all three tests.
                        if (Core.Model.StructuralModelAnalysisBridge.GetFrameType(frmName) == 2 &
                            Core.Model.StructuralModelAnalysisBridge.GetZ(NJNTI) == TheZ &
                            BarsNumberGet != 0)
                        {
                            int SecName = Core.Model.StructuralModelAnalysisBridge.GetFrameSection(frmName);
                            // The centre is the first joint shifted by the frame's DeltaX2 and
                            // DeltaY2 values.
                            CenterX = Core.Model.StructuralModelAnalysisBridge.GetX(JNTI) + Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaX2(frmName);
                            CenterY = Core.Model.StructuralModelAnalysisBridge.GetY(JNTI) + Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaY2(frmName);
                            WidthRec = Core.Model.SectionStoreAccess.EnsureSection(SecName).B;
                            HeightRec = Core.Model.SectionStoreAccess.EnsureSection(SecName).D;
                            // Here 90 degrees is added to the frame angle. The ColumnDesignerForm
                            // variants add nothing.
                            RotationAngle = Core.Model.StructuralModelAnalysisBridge.GetFrameRotateAngle(frmName) + 90.0;
                            double BarsCover = Core.Model.SectionStoreAccess.EnsureSection(SecName).ClearCover;
                            for (int i = 1; i <= 4; i++)
                                EDCoverR[i] = BarsCover;

                            BarDR = ((MainForm)frm).AamoodElement[aamoodI].BarsDiameter[spanNumbers - spanNumberI + 1];
                            TIEDR = Core.Model.SectionStoreAccess.EnsureSection(SecName).ConfinementBarSize;
                            // TIEDR is raised to at least the value AmsDraw.GetTieDiameter returns
                            // for BarDR. For example, a section tie of 8 against a returned 10
                            // gives TIEDR 10.
                            if (AmsDraw.GetTieDiameter(BarDR) > TIEDR)
                                TIEDR = AmsDraw.GetTieDiameter(BarDR);
                            BarDRCorner = ((MainForm)frm).AamoodElement[aamoodI].BarsDiameterC[spanNumbers - spanNumberI + 1];
                            BarsDistance = ((MainForm)frm).AamoodElement[aamoodI].BarsDistance[spanNumbers - spanNumberI + 1];
                            // Each array gets BarsNumberGet + 1 slots so that bars can be
                            // addressed 1 through BarsNumberGet, and the arrays are reallocated
                            // for every span.
                            BarXRget = new double[BarsNumberGet + 1];
                            BarYRget = new double[BarsNumberGet + 1];
                            BarDiRget = new int[BarsNumberGet + 1];
                            BarMaterialget = new int[BarsNumberGet + 1];
                            BarEDget = new int[BarsNumberGet + 1];

                            for (int bn = 1; bn <= BarsNumberGet; bn++)
                            {
                                pointNumber = pointNumber + 1;
                                BarEDget[bn] = ((MainForm)frm).AamoodElement[aamoodI].BarED[spanNumbers - spanNumberI + 1, bn];
                                BarXRget[bn] = ((MainForm)frm).AamoodElement[aamoodI].BarXR[spanNumbers - spanNumberI + 1, bn];
                                BarYRget[bn] = ((MainForm)frm).AamoodElement[aamoodI].BarYR[spanNumbers - spanNumberI + 1, bn];

                                // With angle a, these lines compute X = x·cos a − y·sin a and Y =
                                // x·sin a + y·cos a, which rotates the offset counterclockwise by
                                // a. At a = 90, the offset (100, 0) becomes (0, 100), apart from
                                // rounding.
                                double X = BarXRget[bn] * Math.Cos(deg2rad * (-1 * RotationAngle)) + BarYRget[bn] * Math.Sin(deg2rad * (-1 * RotationAngle));
                                double Y = -1 * BarXRget[bn] * Math.Sin(deg2rad * (-1 * RotationAngle)) + BarYRget[bn] * Math.Cos(deg2rad * (-1 * RotationAngle));

                                // The offsets and the diameter are divided by 1000 before being
                                // added to CenterX and CenterY. TheZ is passed unscaled.
                                InsertSingleBar(pointNumber, CenterX + X / 1000, CenterY + Y / 1000, TheZ, BarDR / 1000, 1, 0, 0, 0, 0, 0, 1, barIsSingleNumberEtabs);
                            }

                            // Shape entries are copied from index 0 through AsawerNumber into
                            // fresh 50 by 5 arrays. An AsawerNumber above 49 would throw
                            // IndexOutOfRangeException. Corners occupy slots 1 through 4.
                            AsawerNumber = ((MainForm)frm).AamoodElement[aamoodI].AsawerNumber[spanNumbers - spanNumberI + 1];
                            AsawerX = new double[50, 5];
                            AsawerY = new double[50, 5];
                            for (int ii = 0; ii <= AsawerNumber; ii++)
                                for (int j = 1; j <= 4; j++)
                                {
                                    AsawerX[ii, j] = ((MainForm)frm).AamoodElement[aamoodI].AsawerX[spanNumbers - spanNumberI + 1, ii, j];
                                    AsawerY[ii, j] = ((MainForm)frm).AamoodElement[aamoodI].AsawerY[spanNumbers - spanNumberI + 1, ii, j];
                                }

                            for (int ii = 0; ii <= AsawerNumber; ii++)
                            {
                                // The width is the X gap between corners 1 and 2, and the height
                                // is the Y gap between corners 1 and 4.
                                double sizeX = Math.Abs(AsawerX[ii, 1] - AsawerX[ii, 2]);
                                double sizeY = Math.Abs(AsawerY[ii, 1] - AsawerY[ii, 4]);
                                // Entries whose width and height are both effectively zero are
                                // skipped before any scaling.
                                if (sizeX < 0.000000001 && sizeY < 0.000000001)
                                    continue;
                                double aMultiplier;
                                // If either dimension exceeds 2, both are divided by 1000. A 400
                                // by 300 entry becomes 0.4 by 0.3, while 0.4 by 0.3 stays
                                // unchanged.
                                if (sizeX > 2 | sizeY > 2)
                                    aMultiplier = 1000;
                                else
                                    aMultiplier = 1;
                                sizeX = sizeX / aMultiplier;
                                sizeY = sizeY / aMultiplier;

                                // After scaling, entries smaller than 0.02 in both directions are
                                // dropped. A 15 by 10 entry scales to 0.015 by 0.010 and is
                                // skipped.
                                if (sizeX < 0.02 && sizeY < 0.02)
                                    continue;
                                // Every shape is placed at the span centre, so the corner
                                // positions only set its size and not its location.
                                InsertIswara(CenterX, CenterY, TheZ, sizeX, sizeY, BarDR / 1000, TIEDR / 1000, RotationAngle, barIsSingleNumberEtabs);
                            }
                        }
                    }
                }
            }

            // The total number of bars placed across all stories is published once, at the end.
            Myglobals.BarsNumber = pointNumber;
        }

        /// <summary>
        /// Draws one element chosen by anyAamood across every story, using bar layouts held by the
        /// active ColumnDesignerForm instead of the element. Bars are placed in a vertical drawing
        /// plane rather than in plan.
        /// </summary>
        public static void InsertElementsAamood10000(int anyAamood)
        {
            int barIsSingleNumberEtabs = 1;
            Form frm = Application.OpenForms["MainForm"];
            // The session form is cast to ColumnDesignerForm on every access, and its counters are
            // reset before placement begins.
            Form columnDesignerForm1 = ColumnDesignerSession.Active;

            double deg2rad = (Math.PI / 180.0);
            ((ColumnDesignerForm)columnDesignerForm1).theBarsNumber = 0;
            ((ColumnDesignerForm)columnDesignerForm1).RecBarsNumber = 0;
            int pointNumber = 0;
            // The fixed value −3 is used as the horizontal centre for every span drawn by this
            // method.
            double aamoodWidth = -3;
            // aamoodI is declared in the loop initializer and never changes, so only the element
            // chosen by anyAamood is visited. GetStoryNumbers is queried again on every pass.
            for (int aamoodI = anyAamood, storyNumberI = 1; storyNumberI <= Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); storyNumberI++)
            {
                TheZ = Convert.ToDouble(Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(storyNumberI));
                int spanNumbers = ((MainForm)frm).AamoodElement[aamoodI].SpanNumber;
                for (int spanNumberI = 1; spanNumberI <= spanNumbers; spanNumberI++)
                {
                    // The bar count comes from the designer form in reversed span order, while the
                    // frame comes from the element in forward order.
                    BarsNumberGet = ((ColumnDesignerForm)columnDesignerForm1).ReinforcementNumber[spanNumbers - spanNumberI + 1];
                    int frmName = ((MainForm)frm).AamoodElement[aamoodI].SpanBeams[spanNumberI, 1];
                    int JNTI = Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(frmName);
                    int NJNTI = Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(frmName);
                    if (Core.Model.StructuralModelAnalysisBridge.GetFrameType(frmName) == 2 &
                        Core.Model.StructuralModelAnalysisBridge.GetZ(NJNTI) == TheZ &
                        BarsNumberGet != 0)
                    {
                        int SecName = Core.Model.StructuralModelAnalysisBridge.GetFrameSection(frmName);
                        CenterX = Convert.ToDouble(aamoodWidth);
                        // The vertical centre is the midpoint between this story's level and the
                        // level of the story before it. Levels 0 and 3 give CenterY 1.5. For story
                        // 1, level 0 is requested.
                        CenterY = Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(storyNumberI) + Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(storyNumberI - 1);
                        CenterY = CenterY / 2;
                        WidthRec = Core.Model.SectionStoreAccess.EnsureSection(SecName).B;
                        HeightRec = Core.Model.SectionStoreAccess.EnsureSection(SecName).D;
                        // Unlike InsertElementsAamood, no 90 degrees is added, so bar offsets
                        // rotate by the frame angle alone.
                        RotationAngle = Core.Model.StructuralModelAnalysisBridge.GetFrameRotateAngle(frmName) + 0;
                        double BarsCover = Core.Model.SectionStoreAccess.EnsureSection(SecName).ClearCover;
                        for (int i = 1; i <= 4; i++)
                            EDCoverR[i] = Convert.ToDouble(BarsCover);

                        BarDR = ((ColumnDesignerForm)columnDesignerForm1).ReinforcementDiameter[spanNumbers - spanNumberI + 1];
                        TIEDR = Core.Model.SectionStoreAccess.EnsureSection(SecName).ConfinementBarSize;
                        if (AmsDraw.GetTieDiameter(BarDR) > TIEDR)
                            TIEDR = AmsDraw.GetTieDiameter(BarDR);
                        // The corner bar size is set to the same diameter as the main bars.
                        BarDRCorner = ((ColumnDesignerForm)columnDesignerForm1).ReinforcementDiameter[spanNumbers - spanNumberI + 1];
                        BarsDistance = ((ColumnDesignerForm)columnDesignerForm1).ReinforcementDistance[spanNumbers - spanNumberI + 1];
                        BarXRget = new double[BarsNumberGet + 1];
                        BarYRget = new double[BarsNumberGet + 1];
                        BarDiRget = new int[BarsNumberGet + 1];
                        BarMaterialget = new int[BarsNumberGet + 1];
                        BarEDget = new int[BarsNumberGet + 1];
                        for (int bn = 1; bn <= BarsNumberGet; bn++)
                        {
                            pointNumber = pointNumber + 1;
                            BarEDget[bn] = ((ColumnDesignerForm)columnDesignerForm1).BarED[spanNumbers - spanNumberI + 1, bn];
                            BarXRget[bn] = ((ColumnDesignerForm)columnDesignerForm1).BarXR[spanNumbers - spanNumberI + 1, bn];
                            BarYRget[bn] = ((ColumnDesignerForm)columnDesignerForm1).BarYR[spanNumbers - spanNumberI + 1, bn];

                            double X = BarXRget[bn] * Math.Cos(deg2rad * (-1 * RotationAngle)) + BarYRget[bn] * Math.Sin(deg2rad * (-1 * RotationAngle));
                            double Y = -1 * BarXRget[bn] * Math.Sin(deg2rad * (-1 * RotationAngle)) + BarYRget[bn] * Math.Cos(deg2rad * (-1 * RotationAngle));

                            // RecBarsNumber + 1 is read from the designer form at each call and
                            // passed on, and barIsSingleNumberEtabs is 1 for this method.
                            InsertSingleBar(pointNumber, CenterX + X / 1000, CenterY + Y / 1000, TheZ, BarDR / 1000, 1, 0, 0, ((ColumnDesignerForm)columnDesignerForm1).RecBarsNumber + 1, 0, 0, 1, barIsSingleNumberEtabs);
                        }
                        AsawerNumber = ((ColumnDesignerForm)columnDesignerForm1).AsawerNumber[spanNumbers - spanNumberI + 1];
                        AsawerX = new double[50, 5];
                        AsawerY = new double[50, 5];
                        for (int ii = 0; ii <= AsawerNumber; ii++)
                            for (int j = 1; j <= 4; j++)
                            {
                                AsawerX[ii, j] = ((ColumnDesignerForm)columnDesignerForm1).AsawerX[spanNumbers - spanNumberI + 1, ii, j];
                                AsawerY[ii, j] = ((ColumnDesignerForm)columnDesignerForm1).AsawerY[spanNumbers - spanNumberI + 1, ii, j];
                            }

                        // Shape sizes pass through the same zero test, the division by 1000 for
                        // values above 2, and the 0.02 cutoff used in InsertElementsAamood.
                        for (int ii = 0; ii <= AsawerNumber; ii++)
                        {
                            double sizeX = Math.Abs(AsawerX[ii, 1] - AsawerX[ii, 2]);
                            double sizeY = Math.Abs(AsawerY[ii, 1] - AsawerY[ii, 4]);
                            if (sizeX < 0.000000001 && sizeY < 0.000000001)
                                continue;
                            double aMultiplier;
                            if (sizeX > 2 | sizeY > 2)
                                aMultiplier = 1000;
                            else
                                aMultiplier = 1;
                            sizeX = sizeX / aMultiplier;
                            sizeY = sizeY / aMultiplier;

                            if (sizeX < 0.02 && sizeY < 0.02)
                                continue;
                            InsertIswara(CenterX, CenterY, TheZ, sizeX, sizeY, BarDR / 1000, TIEDR / 1000, RotationAngle, barIsSingleNumberEtabs);
                        }
                    }
                }
            }
            ((ColumnDesignerForm)columnDesignerForm1).theBarsNumber = pointNumber;
        }

        /// <summary>
        /// Draws one element like InsertElementsAamood10000 but without a story loop. Every span of
        /// the element is drawn, and each span's vertical centre comes from its own joint
        /// elevations.
        /// </summary>
        public static void InsertElementsAamood1(int anyAamood)
        {
            int barIsSingleNumberEtabs = 1;
            MainForm? frm = MainForm.TryGetMainForm();
            Form? columnDesignerForm1 = ColumnDesignerSession.Active;
            // The method returns without changing anything when the main form or the designer
            // session is missing, or when anyAamood is below 1.
            if (frm == null || columnDesignerForm1 == null || anyAamood < 1)
                return;

            double deg2rad = (Math.PI / 180.0);
            ((ColumnDesignerForm)columnDesignerForm1).theBarsNumber = 0;
            ((ColumnDesignerForm)columnDesignerForm1).RecBarsNumber = 0;
            int pointNumber = 0;
            double aamoodWidth = -3;
            int aamoodI = anyAamood;
            // A null entry at the requested index also ends the call, before the designer counters
            // are touched by any span.
            AamoodElements? elem = frm.AamoodElement[aamoodI];
            if (elem == null)
                return;
            int spanNumbers = elem.SpanNumber;
            for (int spanNumberI = 1; spanNumberI <= spanNumbers; spanNumberI++)
            {
                BarsNumberGet = ((ColumnDesignerForm)columnDesignerForm1).ReinforcementNumber[spanNumbers - spanNumberI + 1];
                int frmName = elem.SpanBeams[spanNumberI, 1];
                int JNTI = Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(frmName);
                int NJNTI = Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(frmName);
                // Only the frame type and bar count are tested. There is no elevation filter, so
                // spans on every level are included.
                if (Core.Model.StructuralModelAnalysisBridge.GetFrameType(frmName) == 2 &
                    BarsNumberGet != 0)
                {
                    int SecName = Core.Model.StructuralModelAnalysisBridge.GetFrameSection(frmName);
                    CenterX = Convert.ToDouble(aamoodWidth);
                    // CenterY is the mean of the two joint elevations. Joints at Z 0 and 3.2 give
                    // CenterY 1.6.
                    CenterY = Core.Model.StructuralModelAnalysisBridge.GetZ(JNTI) + Core.Model.StructuralModelAnalysisBridge.GetZ(NJNTI);
                    CenterY = CenterY / 2;
                    WidthRec = Core.Model.SectionStoreAccess.EnsureSection(SecName).B;
                    HeightRec = Core.Model.SectionStoreAccess.EnsureSection(SecName).D;
                    RotationAngle = Core.Model.StructuralModelAnalysisBridge.GetFrameRotateAngle(frmName) + 0;
                    double BarsCover = Core.Model.SectionStoreAccess.EnsureSection(SecName).ClearCover;
                    for (int i = 1; i <= 4; i++)
                        EDCoverR[i] = Convert.ToDouble(BarsCover);

                    BarDR = ((ColumnDesignerForm)columnDesignerForm1).ReinforcementDiameter[spanNumbers - spanNumberI + 1];
                    TIEDR = Core.Model.SectionStoreAccess.EnsureSection(SecName).ConfinementBarSize;
                    if (AmsDraw.GetTieDiameter(BarDR) > TIEDR)
                        TIEDR = AmsDraw.GetTieDiameter(BarDR);
                    BarDRCorner = ((ColumnDesignerForm)columnDesignerForm1).ReinforcementDiameter[spanNumbers - spanNumberI + 1];
                    BarsDistance = ((ColumnDesignerForm)columnDesignerForm1).ReinforcementDistance[spanNumbers - spanNumberI + 1];
                    BarXRget = new double[BarsNumberGet + 1];
                    BarYRget = new double[BarsNumberGet + 1];
                    BarDiRget = new int[BarsNumberGet + 1];
                    BarMaterialget = new int[BarsNumberGet + 1];
                    BarEDget = new int[BarsNumberGet + 1];
                    for (int bn = 1; bn <= BarsNumberGet; bn++)
                    {
                        pointNumber = pointNumber + 1;
                        BarEDget[bn] = ((ColumnDesignerForm)columnDesignerForm1).BarED[spanNumbers - spanNumberI + 1, bn];
                        BarXRget[bn] = ((ColumnDesignerForm)columnDesignerForm1).BarXR[spanNumbers - spanNumberI + 1, bn];
                        BarYRget[bn] = ((ColumnDesignerForm)columnDesignerForm1).BarYR[spanNumbers - spanNumberI + 1, bn];

                        double X = BarXRget[bn] * Math.Cos(deg2rad * (-1 * RotationAngle)) + BarYRget[bn] * Math.Sin(deg2rad * (-1 * RotationAngle));
                        double Y = -1 * BarXRget[bn] * Math.Sin(deg2rad * (-1 * RotationAngle)) + BarYRget[bn] * Math.Cos(deg2rad * (-1 * RotationAngle));

                        // TheZ is not assigned in this method, so bars and shapes receive whatever
                        // elevation an earlier call left in it.
                        InsertSingleBar(pointNumber, CenterX + X / 1000, CenterY + Y / 1000, TheZ, BarDR / 1000, 1, 0, 0, ((ColumnDesignerForm)columnDesignerForm1).RecBarsNumber + 1, 0, 0, 1, barIsSingleNumberEtabs);
                    }
                    AsawerNumber = ((ColumnDesignerForm)columnDesignerForm1).AsawerNumber[spanNumbers - spanNumberI + 1];
                    AsawerX = new double[50, 5];
                    AsawerY = new double[50, 5];
                    for (int ii = 0; ii <= AsawerNumber; ii++)
                        for (int j = 1; j <= 4; j++)
                        {
                            AsawerX[ii, j] = ((ColumnDesignerForm)columnDesignerForm1).AsawerX[spanNumbers - spanNumberI + 1, ii, j];
                            AsawerY[ii, j] = ((ColumnDesignerForm)columnDesignerForm1).AsawerY[spanNumbers - spanNumberI + 1, ii, j];
                        }

                    for (int ii = 0; ii <= AsawerNumber; ii++)
                    {
                        double sizeX = Math.Abs(AsawerX[ii, 1] - AsawerX[ii, 2]);
                        double sizeY = Math.Abs(AsawerY[ii, 1] - AsawerY[ii, 4]);
                        if (sizeX < 0.000000001 && sizeY < 0.000000001)
                            continue;
                        double aMultiplier;
                        if (sizeX > 2 | sizeY > 2)
                            aMultiplier = 1000;
                        else
                            aMultiplier = 1;
                        sizeX = sizeX / aMultiplier;
                        sizeY = sizeY / aMultiplier;

                        if (sizeX < 0.02 && sizeY < 0.02)
                            continue;
                        // As in the other variants, every shape of the span is centred on the span
                        // centre, and its width and height come from the scaled corner gaps.
                        InsertIswara(CenterX, CenterY, TheZ, sizeX, sizeY, BarDR / 1000, TIEDR / 1000, RotationAngle, barIsSingleNumberEtabs);
                    }
                }
            }
            ((ColumnDesignerForm)columnDesignerForm1).theBarsNumber = pointNumber;
        }
    }
}
