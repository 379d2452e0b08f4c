/*
 * Reads beam-rebar, column-rebar and stair records from CSV rows into per-element objects held by
 * the main form, and sizes the model stores from a count. Each Initialize*Arrays method takes a
 * count and creates, replaces or grows storage. Each Read*Data method fills the element already
 * placed at its index, consuming rows from a shared CsvReader cursor in a fixed order. Every count
 * read earlier decides how many later rows are consumed, so one missing or extra row shifts every
 * value after it. Indexes are 1-based throughout and slot 0 is not filled. A helper writes arch
 * muntin segments as a delimited string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using CsvHelper;
using System.Windows.Forms;
using CsvHelper.Configuration;
using System.Globalization;
using MIBEZO.Core.Model;
using MIBEZO.Classes;


namespace MIBEZO
{
    partial class CSVClass
    {
        private Form F = MainForm.TryGetMainForm();

        private static void InitializeFrameArrays(int count)
        {
            // Frame storage sizing is handed to the coordinator with the count unchanged.
            StructuralModelCoordinator.EnsureLegacyFrameSlots(count);
        }

        /// <summary>
        /// Puts a new JaezElements into slots 1 through count of the form's array, replacing
        /// whatever was there. The array must already have at least count + 1 slots, because index
        /// count itself is written. A count of 0 or less creates nothing.
        /// </summary>
        private static void InitializeJaezArrays(int count)
        {
            var F = MainForm.TryGetMainForm();
            for (int i = 1; i <= count; i++)
            {
                JaezElements e = new JaezElements();
                F.JaezElement[i] = e;
            }
        }
        /// <summary>
        /// Fills the element created by InitializeJaezArrays, so that method must run first for
        /// this index. The row order is: name, type and span count; one block per span; one row
        /// pair per support; shear and bar groups per span; bar groups per support; then three
        /// point lists. Values come from field 1 of each row, and plain int.Parse and double.Parse
        /// use the current culture. The stair reader parses with the invariant culture instead. A
        /// parse failure throws part way, leaving the element partly filled.
        /// </summary>
        private static void ReadJaezData(CsvReader csv, int idx)
        {
            var F = MainForm.TryGetMainForm();
            JaezElements e = F.JaezElement[idx];
            csv.Read();
            e.Name = csv.GetField(1);
            csv.Read();
            e.Type = int.Parse(csv.GetField(1));
            csv.Read();
            e.SpanNumber = int.Parse(csv.GetField(1));

            // Counts beams across all spans so anystart becomes one flat 1-based list. For
            // example, spans with 2 and 3 beams fill anystart[1..2] and then anystart[3..5].
            int TedBarsCounter = 0;
            for (int i = 1; i <= e.SpanNumber; i++)
            {

                // The first of these two reads passes over a row without using it. The length
                // comes from the second row. Each span block therefore starts one row later than
                // its data.
                csv.Read(); csv.Read();
                e.SpanLength[i] = double.Parse(csv.GetField(1));
                csv.Read();
                e.SpanSection[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.SpanCoverTop[i] = double.Parse(csv.GetField(1));
                csv.Read();
                e.SpanCoverBottom[i] = double.Parse(csv.GetField(1));
                csv.Read();
                e.SpanCoverLeft[i] = double.Parse(csv.GetField(1));
                csv.Read();
                e.SpanCoverRight[i] = double.Parse(csv.GetField(1));

                csv.Read();
                e.SpanBeamsNumber[i] = int.Parse(csv.GetField(1));
                // Each beam takes two rows: its beam number, then its anystart value.
                for (int j = 1; j <= e.SpanBeamsNumber[i]; j++)
                {
                    csv.Read();
                    e.SpanBeams[i, j] = int.Parse(csv.GetField(1));

                    TedBarsCounter++; ;
                    csv.Read();
                    e.anystart[TedBarsCounter] = int.Parse(csv.GetField(1));
                }
            }

            // There is one more support than spans. For example, 3 spans read 4 supports, and each
            // support takes two rows: number, then width.
            for (int i = 1; i <= e.SpanNumber + 1; i++)
            {
                csv.Read();
                e.SupportNO[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.SupportWeidth[i] = double.Parse(csv.GetField(1));
            }
            // The span count is held here and bounds both the span loop below and the support loop
            // after it (index + 1).
            int index = e.SpanNumber;
            for (int i = 1; i <= index; i++)
            {
                // One row is passed over at the start of each span's shear and bar data.
                csv.Read();

                // Three positions are read, each with three rows (distance, Z1, Z2), so this loop
                // always takes 9 rows per span.
                for (int j = 1; j <= 3; j++)
                {
                    csv.Read();
                    e.SpanShearDis[i, j] = double.Parse(csv.GetField(1));
                    csv.Read();
                    e.SpanShearZ1[i, j] = double.Parse(csv.GetField(1));
                    csv.Read();
                    e.SpanShearZ2[i, j] = double.Parse(csv.GetField(1));
                }


                csv.Read();
                e.SpanShearX[i, 1] = double.Parse(csv.GetField(1));
                csv.Read();
                e.SpanShearX[i, 2] = double.Parse(csv.GetField(1));
                
                csv.Read();
                // Each group count row is followed by three rows per group: count, diameter, kind.
                // For example, BarsSpUpGR = 2 consumes 1 + 6 = 7 rows.
                e.BarsSpUpGR[i] = int.Parse(csv.GetField(1));
                for (int j = 1; j <= e.BarsSpUpGR[i]; j++)
                {
                   
                    csv.Read();
                    e.BarsSpUpNo[i, j] = int.Parse(csv.GetField(1));
                    csv.Read();
                    e.BarsSpUpD[i, j] = int.Parse(csv.GetField(1));
                    csv.Read();
                    e.BarsSpUpKi[i, j] = int.Parse(csv.GetField(1));
                }
                csv.Read();
                e.BarsSpDnGR[i] = int.Parse(csv.GetField(1));
                for (int j = 1; j <= e.BarsSpDnGR[i]; j++)
                {
                    
                    csv.Read();
                    e.BarsSpDnNo[i, j] = int.Parse(csv.GetField(1));
                    csv.Read();
                    e.BarsSpDnD[i, j] = int.Parse(csv.GetField(1));
                    csv.Read();
                    e.BarsSpDnKi[i, j] = int.Parse(csv.GetField(1));
                }
                csv.Read();
                // Shear bar groups take four rows each, adding a spacing row after the count,
                // diameter and kind rows.
                e.ShearBarsSpGR[i] = int.Parse(csv.GetField(1));
                for (int j = 1; j <= e.ShearBarsSpGR[i]; j++)
                {
                   
                    csv.Read();
                    e.ShearBarsSpNo[i, j] = int.Parse(csv.GetField(1));
                    csv.Read();
                    e.ShearBarsSpD[i, j] = int.Parse(csv.GetField(1));
                    csv.Read();
                    e.ShearBarsSpKi[i, j] = int.Parse(csv.GetField(1));
                    csv.Read();
                    e.ShearBarsSpDis[i, j] = int.Parse(csv.GetField(1));
                }
            }
            // Runs once per support (span count + 1). Each pass skips one row and then reads the
            // upper and lower bar groups (three rows each) and the left and right shear groups
            // (four rows each).
            for (int i = 1; i <= (index + 1); i++)
            {
                csv.Read();
                csv.Read();
                e.BarsSuUpGR[i] = int.Parse(csv.GetField(1));
                for (int j = 1; j <= e.BarsSuUpGR[i]; j++)
                {
                   
                    csv.Read();
                    e.BarsSuUpNo[i, j] = int.Parse(csv.GetField(1));
                    csv.Read();
                    e.BarsSuUpD[i, j] = int.Parse(csv.GetField(1));
                    csv.Read();
                    e.BarsSuUpKi[i, j] = int.Parse(csv.GetField(1));
                }
                csv.Read();
                e.BarsSuDnGR[i] = int.Parse(csv.GetField(1));
                for (int j = 1; j <= e.BarsSuDnGR[i]; j++)
                {
                    
                    csv.Read();
                    e.BarsSuDnNo[i, j] = int.Parse(csv.GetField(1));
                    csv.Read();
                    e.BarsSuDnD[i, j] = int.Parse(csv.GetField(1));
                    csv.Read();
                    e.BarsSuDnKi[i, j] = int.Parse(csv.GetField(1));
                }
                csv.Read();
                e.ShearBarsSuLGR[i] = int.Parse(csv.GetField(1));
                for (int j = 1; j <= e.ShearBarsSuLGR[i]; j++)
                {
                    
                    csv.Read();
                    e.ShearBarsSuLNo[i, j] = int.Parse(csv.GetField(1));
                    csv.Read();
                    e.ShearBarsSuLD[i, j] = int.Parse(csv.GetField(1));
                    csv.Read();
                    e.ShearBarsSuLKi[i, j] = int.Parse(csv.GetField(1));
                    csv.Read();
                    e.ShearBarsSuLDis[i, j] = int.Parse(csv.GetField(1));
                }
                csv.Read();
                e.ShearBarsSuRGR[i] = int.Parse(csv.GetField(1));
                for (int j = 1; j <= e.ShearBarsSuRGR[i]; j++)
                {
                    
                    csv.Read();
                    e.ShearBarsSuRNo[i, j] = int.Parse(csv.GetField(1));
                    csv.Read();
                    e.ShearBarsSuRD[i, j] = int.Parse(csv.GetField(1));
                    csv.Read();
                    e.ShearBarsSuRKi[i, j] = int.Parse(csv.GetField(1));
                    csv.Read();
                    e.ShearBarsSuRDis[i, j] = int.Parse(csv.GetField(1));
                }
            }
            // This read lands directly on the count row of the bar point list. The row that is
            // passed over comes inside the loop, once per bar, not before the count.
            csv.Read();

            e.ReinforcementBarNumber = int.Parse(csv.GetField(1));
            // Each bar uses one skipped row, then kind, diameter, number and point count, then
            // three rows (X, Y, Z) per point. For example, a bar with 2 points takes 1 + 4 + 6 =
            // 11 rows.
            for (int i = 1; i <= e.ReinforcementBarNumber; i++)
            {
                csv.Read();
                csv.Read();
                e.ReinforcementKind[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.ReinforcementDiameter[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.ReinforcementNumber[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.ReinforcementPointNumbers[i] = int.Parse(csv.GetField(1));
                for (int j = 1; j <= e.ReinforcementPointNumbers[i]; j++)
                {
                    csv.Read();
                    e.ReinforcementPointXR[i, j] = double.Parse(csv.GetField(1));
                    csv.Read();
                    e.ReinforcementPointYR[i, j] = double.Parse(csv.GetField(1));
                    csv.Read();
                    e.ReinforcementPointZR[i, j] = double.Parse(csv.GetField(1));
                }
            }
            csv.Read();

            // This list has the same layout as the one above. Its second value is InGroupD instead
            // of a bar number, and diameter comes third.
            e.ReinforcementBarNumberD = int.Parse(csv.GetField(1));
            for (int i = 1; i <= e.ReinforcementBarNumberD; i++)
            {
                csv.Read();
                csv.Read();
                e.ReinforcementKindD[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.ReinforcementInGroupD[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.ReinforcementDiameterD[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.ReinforcementPointNumbersD[i] = int.Parse(csv.GetField(1));
                for (int j = 1; j <= e.ReinforcementPointNumbersD[i]; j++)
                {
                    csv.Read();
                    e.ReinforcementPointXRD[i, j] = double.Parse(csv.GetField(1));
                    csv.Read();
                    e.ReinforcementPointYRD[i, j] = double.Parse(csv.GetField(1));
                    csv.Read();
                    e.ReinforcementPointZRD[i, j] = double.Parse(csv.GetField(1));
                }
            }
            csv.Read();

            // Each stirrup takes one skipped row, five value rows and a point count row, then
            // three rows (X, Y, Z) per point.
            e.stirrupsNumber = int.Parse(csv.GetField(1));
            for (int i = 1; i <= e.stirrupsNumber; i++)
            {
                csv.Read();
                csv.Read();
                e.stirrupInSpan[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.stirrupInGroup[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.stirrupInGroupSub[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.stirrupInNum[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.stirrupDiameter[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.stirrupPointNumbers[i] = int.Parse(csv.GetField(1));
                for (int j = 1; j <= e.stirrupPointNumbers[i]; j++)
                {
                    csv.Read();
                    e.stirrupPointXR[i, j] = double.Parse(csv.GetField(1));
                    csv.Read();
                    e.stirrupPointYR[i, j] = double.Parse(csv.GetField(1));
                    csv.Read();
                    e.stirrupPointZR[i, j] = double.Parse(csv.GetField(1));
                }
            }

        }

        /// <summary>
        /// Same pattern as the Jaez initializer: slots 1 through count receive new AamoodElements,
        /// and the form's array must hold count + 1 slots.
        /// </summary>
        private static void InitializeAamoodArrays(int count)
        {
            var F = MainForm.TryGetMainForm();
            for (int i = 1; i <= count; i++)
            {
                AamoodElements e = new AamoodElements();
                F.AamoodElement[i] = e;
            }
        }
        /// <summary>
        /// Uses the same header, support and cursor rules as ReadJaezData. Each span block has a
        /// single cover and a beam list with no anystart rows. After the supports come per-span bar
        /// and Asawer data. The method then reads only the D-suffixed bar list, with no plain bar
        /// list before it, and finally the stirrups. It must run after InitializeAamoodArrays has
        /// created the element at idx.
        /// </summary>
        private static void ReadAamoodData(CsvReader csv, int idx)
        {
            var F = MainForm.TryGetMainForm();
            AamoodElements e = F.AamoodElement[idx];
            csv.Read();
            e.Name = csv.GetField(1);
            csv.Read();
            e.Type = int.Parse(csv.GetField(1));
            csv.Read();
            e.SpanNumber = int.Parse(csv.GetField(1));
            for (int i = 1; i <= e.SpanNumber; i++)
            {
                
                // As in the Jaez reader, one row is passed over before each span's length row.
                csv.Read(); csv.Read();
                e.SpanLength[i] = double.Parse(csv.GetField(1));
                csv.Read();
                e.SpanSection[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.SpanCover[i] = double.Parse(csv.GetField(1));

                csv.Read();
                e.SpanBeamsNumber[i] = int.Parse(csv.GetField(1));
                for (int j = 1; j <= e.SpanBeamsNumber[i]; j++)
                {
                    csv.Read();
                    e.SpanBeams[i, j] = int.Parse(csv.GetField(1));
                }
            }

            // Support count is span count + 1. Each support takes two rows.
            for (int i = 1; i <= e.SpanNumber + 1; i++)
            {
                csv.Read();
                e.SupportNO[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.SupportWeidth[i] = double.Parse(csv.GetField(1));
            }
            int index = e.SpanNumber;

            for (int i = 1; i <= index; i++)
            {
                // One row is passed over at the start of each span's bar data.
                csv.Read();

                csv.Read();
                e.BarsNumber[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.BarsDiameter[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.BarsDiameterC[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.BarsAmount[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.BarsRatio[i] = double.Parse(csv.GetField(1));
                csv.Read();
                e.BarsDistance[i] = double.Parse(csv.GetField(1));

                // The bar count is copied so the loop bound stays the parsed count. Each bar then
                // takes five rows: X, Y, direction, material and the ED value.
                int barNo = e.BarsNumber[i];
                for (int j = 1; j <= barNo; j++)
                {
                    csv.Read();
                    e.BarXR[i, j] = double.Parse(csv.GetField(1));
                    csv.Read();
                    e.BarYR[i, j] = double.Parse(csv.GetField(1));
                    csv.Read();
                    e.BarDiR[i, j] = int.Parse(csv.GetField(1));
                    csv.Read();
                    e.BarMaterial[i, j] = int.Parse(csv.GetField(1));
                    csv.Read();
                    e.BarED[i, j] = int.Parse(csv.GetField(1));

                }
                csv.Read();
                e.AsawerDisTop[i] = double.Parse(csv.GetField(1));
                csv.Read();
                e.AsawerDisMiddle[i] = double.Parse(csv.GetField(1));
                csv.Read();
                e.AsawerDisBottom[i] = double.Parse(csv.GetField(1));
                csv.Read();
                e.AsawerSTop[i] = double.Parse(csv.GetField(1));
                csv.Read();
                e.AsawerSMiddle[i] = double.Parse(csv.GetField(1));
                csv.Read();
                e.AsawerSBottom[i] = double.Parse(csv.GetField(1));
                csv.Read();
                e.AsawerDiameter[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.AsawerNumber[i] = int.Parse(csv.GetField(1));
                // Each Asawer item has four points with an X row and a Y row each, so it takes 8
                // rows. For example, AsawerNumber = 3 consumes 24 rows after the count.
                int asawerNo = e.AsawerNumber[i];
                for (int j = 1; j <= asawerNo; j++)
                {
                    for (int jj = 1; jj <= 4; jj++)
                    {
                        csv.Read();
                        e.AsawerX[i, j, jj] = double.Parse(csv.GetField(1));
                        csv.Read();
                        e.AsawerY[i, j, jj] = double.Parse(csv.GetField(1));
                    }
                }
            }

            // The count row follows the last span directly. Each bar inside the loop again begins
            // with a skipped row.
            csv.Read();
            e.ReinforcementBarNumberD = int.Parse(csv.GetField(1));
            for (int i = 1; i <= e.ReinforcementBarNumberD; i++)
            {
                csv.Read();
                csv.Read();
                e.ReinforcementKindD[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.ReinforcementInGroupD[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.ReinforcementDiameterD[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.ReinforcementPointNumbersD[i] = int.Parse(csv.GetField(1));
                for (int j = 1; j <= e.ReinforcementPointNumbersD[i]; j++)
                {
                    csv.Read();
                    e.ReinforcementPointXRD[i, j] = double.Parse(csv.GetField(1));
                    csv.Read();
                    e.ReinforcementPointYRD[i, j] = double.Parse(csv.GetField(1));
                    csv.Read();
                    e.ReinforcementPointZRD[i, j] = double.Parse(csv.GetField(1));
                }
            }

            // Stirrups use the same seven-row header and three rows per point as in the Jaez
            // reader.
            csv.Read();
            e.stirrupsNumber = int.Parse(csv.GetField(1));
            for (int i = 1; i <= e.stirrupsNumber; i++)
            {

                csv.Read();
                csv.Read();
                e.stirrupInSpan[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.stirrupInGroup[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.stirrupInGroupSub[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.stirrupInNum[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.stirrupDiameter[i] = int.Parse(csv.GetField(1));
                csv.Read();
                e.stirrupPointNumbers[i] = int.Parse(csv.GetField(1));
                for (int j = 1; j <= e.stirrupPointNumbers[i]; j++)
                {
                    csv.Read();
                    e.stirrupPointXR[i, j] = double.Parse(csv.GetField(1));
                    csv.Read();
                    e.stirrupPointYR[i, j] = double.Parse(csv.GetField(1));
                    csv.Read();
                    e.stirrupPointZR[i, j] = double.Parse(csv.GetField(1));
                }
            }
        }

        /// <summary>
        /// Fills slots 1 through count of the form's stair array with new StairElements, replacing
        /// any existing ones.
        /// </summary>
        private static void InitializeStairArrays(int count)
        {
            var F = MainForm.TryGetMainForm();
            for (int i = 1; i <= count; i++)
            {
                StairElements e = new StairElements();
                F.StairElement[i] = e;
            }
        }
        /// <summary>
        /// Unlike the two rebar readers, several values sit on one row in consecutive fields, and
        /// all numbers are parsed with the invariant culture. The element at idx must already exist
        /// from InitializeStairArrays.
        /// </summary>
        private static void ReadStairData(CsvReader csv, int idx)
        {
            var F = MainForm.TryGetMainForm();
            StairElements e = F.StairElement[idx];

            csv.Read();
            e.Name = csv.GetField(1);
            // This read lands on the point count row.
            csv.Read();

            // Integers and doubles read with the invariant culture do not depend on the machine's
            // decimal separator. The load values below use the invariant culture as well.
            e.PointNumbers = int.Parse(csv.GetField(1), CultureInfo.InvariantCulture);
            // One row sits between the point count and the first point row and is passed over.
            csv.Read();
            for (int j = 1; j <= e.PointNumbers; j++)
            {
                // Each point row carries X, Y and Z in fields 1 to 3.
                csv.Read();
                e.PointXR[j] = double.Parse(csv.GetField(1), CultureInfo.InvariantCulture);
                e.PointYR[j] = double.Parse(csv.GetField(2), CultureInfo.InvariantCulture);
                e.PointZR[j] = double.Parse(csv.GetField(3), CultureInfo.InvariantCulture);
            }

            csv.Read();
            e.Section = int.Parse(csv.GetField(1), CultureInfo.InvariantCulture);
            csv.Read();
            e.Width = double.Parse(csv.GetField(1), CultureInfo.InvariantCulture);
            csv.Read();
            e.Height = double.Parse(csv.GetField(1), CultureInfo.InvariantCulture);
            csv.Read();
            e.StepsNumber = int.Parse(csv.GetField(1), CultureInfo.InvariantCulture);
            csv.Read();
            e.StepHeight = double.Parse(csv.GetField(1), CultureInfo.InvariantCulture);
            csv.Read();
            e.StepWidth = double.Parse(csv.GetField(1), CultureInfo.InvariantCulture);

            // This read lands on the distributed-load count row. The load rows follow with no row
            // passed over.
            csv.Read();

            e.LoadDNumber = int.Parse(csv.GetField(1), CultureInfo.InvariantCulture);
            for (int j = 1; j <= e.LoadDNumber; j++)
            {
                // Field 1 of each load row is not read. The thirteen values run from field 2 to
                // field 14: four values, four distances, type, uniform value, direction, pattern
                // and style.
                csv.Read();
                e.LoadDValue1[j] = double.Parse(csv.GetField(2), CultureInfo.InvariantCulture);
                e.LoadDValue2[j] = double.Parse(csv.GetField(3), CultureInfo.InvariantCulture);
                e.LoadDValue3[j] = double.Parse(csv.GetField(4), CultureInfo.InvariantCulture);
                e.LoadDValue4[j] = double.Parse(csv.GetField(5), CultureInfo.InvariantCulture);
                e.LoadDDistance1[j] = double.Parse(csv.GetField(6), CultureInfo.InvariantCulture);
                e.LoadDDistance2[j] = double.Parse(csv.GetField(7), CultureInfo.InvariantCulture);
                e.LoadDDistance3[j] = double.Parse(csv.GetField(8), CultureInfo.InvariantCulture);
                e.LoadDDistance4[j] = double.Parse(csv.GetField(9), CultureInfo.InvariantCulture);
                e.LoadDType[j] = int.Parse(csv.GetField(10), CultureInfo.InvariantCulture);
                e.LoadDUniform[j] = double.Parse(csv.GetField(11), CultureInfo.InvariantCulture);
                e.LoadDDirection[j] = int.Parse(csv.GetField(12), CultureInfo.InvariantCulture);
                e.LoadDPattern[j] = int.Parse(csv.GetField(13), CultureInfo.InvariantCulture);
                e.LoadDStyle[j] = int.Parse(csv.GetField(14), CultureInfo.InvariantCulture);
            }
            csv.Read();
            e.LoadPNumber = int.Parse(csv.GetField(1), CultureInfo.InvariantCulture);
            for (int j = 1; j <= e.LoadPNumber; j++)
            {
                // Point loads use fields 2 to 7 of their row, again leaving field 1 unread.
                csv.Read();
                e.LoadPValue[j] = double.Parse(csv.GetField(2), CultureInfo.InvariantCulture);
                e.LoadPDistance[j] = double.Parse(csv.GetField(3), CultureInfo.InvariantCulture);
                e.LoadPType[j] = int.Parse(csv.GetField(4), CultureInfo.InvariantCulture);
                e.LoadPDirection[j] = int.Parse(csv.GetField(5), CultureInfo.InvariantCulture);
                e.LoadPPattern[j] = int.Parse(csv.GetField(6), CultureInfo.InvariantCulture);
                e.LoadPStyle[j] = int.Parse(csv.GetField(7), CultureInfo.InvariantCulture);
                
            }
            // One row is passed over. Then one bar row is read per stair point, so the row count
            // follows PointNumbers and not any span count.
            csv.Read();
            for (int j = 1; j <= e.PointNumbers; j++)
            {
                csv.Read();
                e.SpanBarsNUP[j] = int.Parse(csv.GetField(1), CultureInfo.InvariantCulture);
                e.SpanBarsDUP[j] = int.Parse(csv.GetField(2), CultureInfo.InvariantCulture);
                e.SpanBarsNDN[j] = int.Parse(csv.GetField(3), CultureInfo.InvariantCulture);
                e.SpanBarsDDN[j] = int.Parse(csv.GetField(4), CultureInfo.InvariantCulture);
                e.SupportBarsNUP[j] = int.Parse(csv.GetField(5), CultureInfo.InvariantCulture);
                e.SupportBarsDUP[j] = int.Parse(csv.GetField(6), CultureInfo.InvariantCulture);
                e.SupportBarsNDN[j] = int.Parse(csv.GetField(7), CultureInfo.InvariantCulture);
                e.SupportBarsDDN[j] = int.Parse(csv.GetField(8), CultureInfo.InvariantCulture);
            }

            // Each group count row is followed by one row per group entry.
            csv.Read();
            e.GroupNUM = int.Parse(csv.GetField(1), CultureInfo.InvariantCulture);
            for (int j = 1; j <= e.GroupNUM; j++)
            {
                csv.Read();
                e.GroupIN[j] = int.Parse(csv.GetField(1), CultureInfo.InvariantCulture);
            }
            // The last row of a stair record gives a single group value.
            csv.Read();
            e.Group = int.Parse(csv.GetField(1), CultureInfo.InvariantCulture);

        }
        
        private static void InitializeSectionArrays(int count)
        {
            // A count of 0 or less leaves the section store as it is.
            if (count > 0) SectionStoreAccess.EnsureSectionCapacity(count);
        }
        private static void InitializeJointArrays(int count)
        {
            // MassNodeR is replaced by count + 1 rows of six values each, so the 1-based rows 1
            // through count are available and earlier values are discarded. A count of 0 still
            // gives one row. The allocator sync runs after this assignment, so it sees the new
            // array.
            StructuralModelStore.Instance.MassNodeR = new double[count + 1, 6];
            LegacyJointAllocator.SyncCapacityFromArrays();
        }
        private static void InitializeShellArrays(int count)
        {
            // The legacy allocator is asked for at least one slot even when count is 0, while the
            // shell store receives count unchanged.
            LegacyShellAllocator.EnsureCapacity(Math.Max(1, count), false);
            ShellStoreAccess.EnsureShellCapacity(count);
        }
        private static void InitializeShellArchArrays(int count)
        {
            // Number is zeroed before the capacity call and set only afterwards. With count 0,
            // capacity is still ensured for one slot, but Number ends at 0.
            ShellArch.Number = 0;
            ShellArchStoreAccess.EnsureShellArchCapacity(Math.Max(1, count));
            // Keep high-water mark at loaded count for 1-based loop reads
            ShellArch.Number = count;
        }

        private static void InitializeDiaphragmsArrays(int count)
        {
            // Both arrays are created anew with count + 1 slots for 1-based use, so any diaphragm
            // names and rigid flags held before are dropped.
            Diaphragms.Name = new string[count + 1];
            Diaphragms.Rigid = new int[count + 1];
        }

        private static void InitializeStripsArrays(int count)
        {
            // Existing strips are cleared before capacity is ensured for at least one slot. Number
            // is then set to the loaded count, which can be 0.
            StripStoreAccess.ClearStrips();
            StripStoreAccess.EnsureStripCapacity(Math.Max(1, count));
            Strip.Number = count;
        }

        private static void InitializeGroupsArrays(int count)
        {
        }
        private static void InitializeJointMeshArrays(int count)
        {
            // Allocation has a floor of 2048. For example, count 100 allocates 2048 and count 5000
            // allocates 5000.
            LegacyJointMeshAllocator.ResetAndAllocateInitial(Math.Max(count, 2048));
        }
        private static void InitializeShellMeshArrays(int count)
        {
            // Uses the same 2048 floor as the joint mesh allocation.
            LegacyShellMeshAllocator.ResetAndAllocateInitial(Math.Max(count, 2048));
        }

        private static void InitializeLoadsArrays(int count)
        {
            // Load pattern slot sizing is handed to the coordinator with the count unchanged.
            StructuralModelCoordinator.EnsureLegacyLoadPatternSlots(count);
        }
        private static void InitializeLoadsCaseArrays(int count)
        {
            // Load case slot sizing is handed to the coordinator in the same way.
            StructuralModelCoordinator.EnsureLegacyLoadCaseSlots(count);
        }
        private static void InitializeLoadsCombinationArrays(int count)
        {
            // Load combination slot sizing is handed to the coordinator in the same way.
            StructuralModelCoordinator.EnsureLegacyLoadCombinationSlots(count);
        }
        private static void InitializeReducableArrays(int count)
        {
            // A fresh factors object replaces the previous one whatever the count, so earlier
            // reducible-load factors are discarded.
            StructuralModelStore.Instance.Model.ReducibleLoadFactors = new StructuralReducibleLoadFactors();
        }

        /// <summary>
        /// Serialize ArchMuntinSegs as a compact delimited string. Format:
        ///   "V:U:A:B;H:U:A:B"
        /// where V marks a vertical segment (Vertical == 1) and H any other.
        /// </summary>
        private static string FormatMuntinSegs(List<StructuralArchMuntinSeg> segs)
        {
            // A null or empty list gives an empty string and no separators.
            if (segs == null || segs.Count == 0) return "";
            List<string> parts = new List<string>(segs.Count);
            for (int i = 0; i < segs.Count; i++)
            {
                StructuralArchMuntinSeg s = segs[i];
                // Null entries are skipped, so a list holding only nulls also yields an empty
                // string.
                if (s == null) continue;
                // Only Vertical == 1 gives V, and every other value gives H. Calling ToString()
                // with no culture formats with the current culture. For example, a vertical
                // segment with U=3, A=1, B=2 followed by a non-vertical one with U=4, A=0, B=5
                // gives "V:3:1:2;H:4:0:5".
                parts.Add((s.Vertical == 1 ? "V" : "H") + ":" + s.U.ToString() + ":" + s.A.ToString() + ":" + s.B.ToString());
            }
            return string.Join(";", parts);
        }
    }
}
