/*
 * Builds one beam shop sheet in AutoCAD model space through late-bound COM calls, and can also
 * stack one sheet per project beam in a single drawing. Export connects to AutoCAD, sets units and
 * layers, and draws the elevation first. The elevation drawer returns the beam's X range,
 * maxExtendS, an origin and a scale. Later steps use these for the section cut marks, the cross
 * sections placed to the right, the schedule tables, the title block and the notes. originY is
 * shared state: T and L sections overwrite it, and the tables follow its last value.
 * ExportAllProjectBeams loads each chosen beam into a hidden designer form, clones the options,
 * and calls Export with a Y origin that steps down per sheet. It saves once at the end.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using Autodesk.AutoCAD.Interop.Common;

namespace MIBEZO
{
    /// <summary>
    /// Composes one shop-sheet layout in AutoCAD model space:
    /// elevation + section cutouts + BBS tables + title block.
    /// </summary>
    public static class BeamAutocadSheetComposer
    {
        /// <summary>
        /// Convenience overload that places the sheet with no vertical offset, so all geometry sits
        /// at the elevation drawer's own Y origin.
        /// </summary>
        public static void Export(BeamDesignerForm d, BeamAutocadExportOptions options)
        {
            Export(d, options, 0d);
        }

        /// <summary>
        /// Export one sheet; sheetOriginY is CAD offset (metres) applied to world coords.
        /// </summary>
        public static void Export(BeamDesignerForm d, BeamAutocadExportOptions options, double sheetOriginY)
        {
            // Only the designer form is required. A null options object is replaced by defaults. A
            // null Layers property on the caller's own options object is filled in place, so later
            // reads need no null checks.
            if (d == null) throw new ArgumentNullException("d");
            if (options == null) options = BeamAutocadExportOptions.CreateDefault();
            if (options.Layers == null) options.Layers = BeamAutocadLayerNames.CreateDefault();

            object acadApp;
            string err;
            // When the connection fails, the connector's message is shown if it gave one,
            // otherwise a generic message in the current UI language, and nothing is drawn. The
            // message filter is not registered on this path, so no Revoke is needed.
            if (!BeamAutocadExporter.TryConnect(out acadApp, out err))
            {
                UiLang.MsgError(
                    err ?? "Cannot start AutoCAD.",
                    err ?? "تعذر تشغيل أوتوكاد.",
                    err ?? "Не удалось запустить AutoCAD.");
                return;
            }

            dynamic acad = acadApp;
            // Registration is paired with Revoke in the finally block below, so it is undone
            // whether drawing finishes, fails or returns early.
            BeamAutocadOleMessageFilter.Register();
            try
            {
                // lineObj and textObj hold the most recently created entity so its properties can
                // be set. ptStart and ptEnd are reused 3D point buffers with z kept at 0.
                dynamic lineObj = null;
                dynamic textObj = null;
                double[] ptStart = new double[3];
                double[] ptEnd = new double[3];

                // Blocks for up to 60000 ms, 60 seconds, until AutoCAD reports ready, before any
                // document or model-space access.
                BeamAutocadCom.WaitUntilReady(acadApp, 60000);

                // 1) Draw elevation FIRST — sets d.Minval / d.Maxval / d.MAXExtendS used by section stacking.
                double minval, maxval, maxExtendS;
                float originX, originY, elevScale;
                // u converts metres to drawing units and multiplies every coordinate, offset and
                // text height below. Zero, negative and tiny values fall back to 1. For example, u
                // = 1000 turns the 0.1 m label height into 100.
                double u = options.CadUnitScale;
                if (u < 1e-09) u = 1d;

                // Units are applied and all named layers are created before any entity is added,
                // so every Layer assignment below names an existing layer.
                BeamAutocadExporter.ApplyDrawingUnits(acadApp, options.DrawingUnits);
                BeamAutocadExporter.LayerSet layerNames =
                    BeamAutocadExporter.EnsureLayers(acadApp, options.Layers);
                string sheetLayerTitle = layerNames.Title;
                string sheetLayerNotes = layerNames.Notes;
                string longPre = layerNames.LongBarPrefix;
                // Creates one layer per longitudinal bar kind and diameter, using the long-bar
                // prefix. A null bar slot is treated as kind 1 with diameter 0.
                BeamAutocadExporter.EnsureLongitudinalLayersForBars(
                    acadApp,
                    d.ReinforcementBarNumber,
                    delegate(int i) { return d.ReinforcementBar[i] != null ? d.ReinforcementBar[i].Kind : 1; },
                    delegate(int i) { return d.ReinforcementBar[i] != null ? d.ReinforcementBar[i].Diameter : 0; },
                    longPre);

                // The elevation drawer reads this array by position, so the order of entries,
                // including the null slots 0, 8 and 9, must be kept.
                string[] layers = new string[]
                {
                    null,
                    layerNames.Borders,
                    layerNames.Labels,
                    layerNames.Dimensions,
                    layerNames.Longitudinal,
                    layerNames.LongitudinalStrip,
                    layerNames.Shear,
                    layerNames.ShearZones,
                    null,
                    null
                };
                // The unit rebar block must exist before any bar is inserted, both by the
                // elevation drawer and in the section loop below.
                BeamAutocadExporter.EnsureUnitRebarBlock(acadApp);
                // The elevation is shifted by sheetOriginY * u. Its out values are the beam's
                // start and end X (minval, maxval), the vertical extent maxExtendS, and the origin
                // and scale used to map stations onto the drawing.
                BeamAutocadElevationDrawer.Draw(
                    d, acadApp, layers, layerNames.Labels, layerNames.Sections,
                    sheetOriginY * u,
                    options.ThicknessLongitudinal, options.ThicknessDetailing, u,
                    longPre,
                    out minval, out maxval, out maxExtendS,
                    out originX, out originY, out elevScale);

                // Stored back on the form so that code reading these properties sees the values
                // from this sheet.
                d.Minval = minval;
                d.Maxval = maxval;
                d.MAXExtendS = maxExtendS;

                // 2) Section cut lines and labels on the elevation.
                float x, ys, xSec, yu;
                float labelX, labelY;
                string SECT;
                // Uses SheetGapM when it is positive, otherwise 3.20, times u. It only sets the
                // spacing between the last cross section and the schedule tables.
                double sectionGap = (options.SheetGapM > 0d ? options.SheetGapM : 3.20d) * u;
                // Sections are indexed from 1 to SectionNumber. Each gets a vertical cut line on
                // the elevation with a distance label and a section mark.
                for (int sec = 1; sec <= d.SectionNumber; sec++)
                {
                    // The station maps to X through the elevation origin and scale. The line runs
                    // from 0.1 above originY down to maxExtendS - 1.75 below it. For example,
                    // originY 0, scale 1 and maxExtendS 3 give a line from y 0.1 to y -1.25.
                    x = (float)(originX + d.SectionDis[sec] * elevScale);
                    ys = (float)(originY + 0.1 * elevScale);
                    xSec = x;
                    yu = (float)(originY - (maxExtendS - 1.75) * elevScale);

                    ptStart[0] = x;
                    ptStart[1] = ys;
                    ptStart[2] = 0;
                    ptEnd[0] = xSec;
                    ptEnd[1] = yu;
                    ptEnd[2] = 0;
                    // The cut line goes on the Sections layer in white. Its text labels go on the
                    // Labels layer.
                    lineObj = acad.ActiveDocument.ModelSpace.AddLine(ptStart, ptEnd);
                    lineObj.Layer = layerNames.Sections;
                    lineObj.color = AcColor.acWhite;

                    // The distance is measured from the beam start minval, not from the world
                    // origin, and rounded to 3 decimals. For example, SectionDis 5.1234 with
                    // minval 1.0 gives "4.123 m".
                    SECT = Math.Round(d.SectionDis[sec] - minval, 3) + " m";

                    labelX = x + (float)(0.01 * u);
                    labelY = yu;
                    ptStart[0] = labelX; ptStart[1] = labelY; ptStart[2] = 0;
                    textObj = acad.ActiveDocument.ModelSpace.AddText(SECT, ptStart, 0.1 * u);
                    textObj.Layer = layerNames.Labels;
                    textObj.Alignment = AcAlignment.acAlignmentLeft;
                    textObj.Backward = false;
                    textObj.Rotation = 0;
                    textObj.color = AcColor.acWhite;

                    // The section mark sits 0.13*u above the distance label, so the two texts of
                    // height 0.1*u stack without overlap. Both are 0.01*u right of the cut line.
                    SECT = BeamAutocadSectionDetails.FormatSectionMark(sec);
                    labelX = x + (float)(0.01 * u);
                    labelY = yu + (float)(0.13 * u);
                    ptStart[0] = labelX; ptStart[1] = labelY; ptStart[2] = 0;
                    textObj = acad.ActiveDocument.ModelSpace.AddText(SECT, ptStart, 0.1 * u);
                    textObj.Layer = layerNames.Labels;
                    textObj.Alignment = AcAlignment.acAlignmentLeft;
                    textObj.Backward = false;
                    textObj.Rotation = 0;
                    textObj.color = AcColor.acWhite;
                }

                // 3) Cross sections to the right of the elevation
                int spanIdx = 0;
                int zoneIdx = 0;
                double station = 0d;
                // cursorX starts at the elevation's right end and moves right as each section is
                // placed. secWidth starts at 0, so the first section begins 4.5*u past maxval*u.
                double cursorX = maxval * u;
                // Uses SectionScale when it is positive, otherwise 4, times u. Section outlines,
                // bars and stirrups are all multiplied by this scale.
                double secScale = (options.SectionScale > 0d ? options.SectionScale : 4d) * u;
                double secWidth = 0d, secHeight = 0d;

                for (int i = 1; i <= d.SectionNumber; i++)
                {
                    // Finds the span. A station at or beyond the total length goes to the last
                    // span. Otherwise the first span whose cumulative [from, to] range holds the
                    // station wins, so a station exactly on a boundary goes to the earlier span.
                    // With lengths 4 and 5, station 4 gives span 1 and station 6 gives span 2.
                    station = d.SectionDis[i];
                    spanIdx = 1;
                    double totalLength = 0d;
                    for (int s = 1; s <= d.Spans; s++)
                        totalLength += d.BeamLength[s];
                    if (station >= totalLength) spanIdx = d.Spans;

                    double from = 0d;
                    double to = 0d;
                    for (int s = 1; s <= d.Spans; s++)
                    {
                        to += d.BeamLength[s];
                        if (station >= from && station <= to)
                        {
                            spanIdx = s;
                            break;
                        }
                        from += d.BeamLength[s];
                    }

                    // Finds the shear zone. Zones start at the span start plus half the support
                    // width plus SpanShearX[span,1], then follow three consecutive lengths.
                    // zoneIdx stays 0 outside them. Example: a span at 0, support 0.4, offset 0.05
                    // and zones 1, 2, 1 put zone 2 at 1.25–3.25, so station 2 gives zone 2.
                    from = 0d;
                    for (int s = 1; s < spanIdx; s++)
                        from += d.BeamLength[s];
                    from = from + d.SupportWeidth[spanIdx] / 2d + d.SpanShearX[spanIdx, 1];
                    to = from;
                    zoneIdx = 0;
                    for (int z = 1; z <= 3; z++)
                    {
                        to += d.SpanShearDis[spanIdx, z];
                        if (station >= from && station <= to)
                        {
                            zoneIdx = z;
                            break;
                        }
                        from += d.SpanShearDis[spanIdx, z];
                    }

                    // The cursor advances by 4.5*u plus the previous section's scaled width before
                    // secWidth is replaced, so each rectangle starts 4.5*u past the right edge of
                    // the one before. The top-left corner is at (cursorX, originY), and originY
                    // here is whatever the elevation or an earlier T or L section left.
                    if (d.SpanSEC[spanIdx] == "R")
                    {
                        cursorX += 4.5 * u + secWidth * secScale;
                        secWidth = d.SpanWidth[spanIdx];
                        secHeight = d.SpanHeight[spanIdx];
                        x = (float)cursorX;
                        ys = originY;
                        double wM = secWidth * secScale;
                        double hM = secHeight * secScale;
                        BeamAutocadExporter.AddLwPolyline(acad.ActiveDocument.ModelSpace, new double[] {
                            x, ys, x + wM, ys, x + wM, ys - hM, x, ys - hM
                        }, true, layerNames.Sections, AcColor.acWhite);
                    }

                    // For a T section, the flange width bf becomes the section width. Points 1 to
                    // 8 trace the flange top, the flange underside, the web at width tw under the
                    // flange tapering to twb at the bottom, and back. Point 9 repeats point 1.
                    if (d.SpanSEC[spanIdx] == "T")
                    {
                        cursorX += 4.5 * u + secWidth * secScale;
                        secWidth = d.SpanBF[spanIdx];
                        secHeight = d.SpanHeight[spanIdx];
                        double hT = d.SpanHeight[spanIdx];
                        PointF[] ptsT = new PointF[10];
                        double bfM = d.SpanBF[spanIdx];
                        double tfM = d.SpanTF[spanIdx];
                        double twM = d.SpanTW[spanIdx];
                        double twbM = d.SpanTWB[spanIdx];
                        // originX and originY are each shifted by half the section size and then
                        // shifted straight back. The net result is originX = cursorX and originY =
                        // the sheet's Y offset. For example, with no offset, h = 0.6 and
                        // secScale = 4: -1.2 + 1.2 = 0.
                        originX = (float)(cursorX + bfM / 2.0 * secScale);
                        originY = (float)(sheetOriginY * u - hT / 2.0 * secScale);
                        // mirrorY is the reflection line used only when the section is rotated. It
                        // sits half the scaled height below the sheet offset.
                        float mirrorY = (float)(sheetOriginY * u - hT / 2.0 * secScale);
                        originX = (float)(originX - bfM / 2.0 * secScale);
                        originY = (float)(originY + hT / 2.0 * secScale);
                        // Worked case: bf 0.8, tf 0.15, tw = twb = 0.3, h 0.6, scale 4, origin
                        // (0,0). The points are (0,0), (3.2,0), (3.2,-0.6), (2.2,-0.6),
                        // (2.2,-2.4), (1.0,-2.4), (1.0,-0.6) and (0,-0.6).
                        ptsT[1].X = originX;
                        ptsT[1].Y = originY;
                        ptsT[2].X = (float)(originX + bfM * secScale);
                        ptsT[2].Y = ptsT[1].Y;
                        ptsT[3].X = ptsT[2].X;
                        ptsT[3].Y = ptsT[2].Y - (float)(tfM * secScale);
                        ptsT[4].X = originX + (float)((bfM / 2.0 + twM / 2.0) * secScale);
                        ptsT[4].Y = ptsT[3].Y;
                        ptsT[5].X = originX + (float)((bfM / 2.0 + twbM / 2.0) * secScale);
                        ptsT[5].Y = originY - (float)(hT * secScale);
                        ptsT[6].X = originX + (float)((bfM / 2.0 - twbM / 2.0) * secScale);
                        ptsT[6].Y = ptsT[5].Y;
                        ptsT[7].X = originX + (float)((bfM / 2.0 - twM / 2.0) * secScale);
                        ptsT[7].Y = ptsT[4].Y;
                        ptsT[8].X = ptsT[1].X;
                        ptsT[8].Y = ptsT[7].Y;
                        ptsT[9] = ptsT[1];
                        // When SpanRotated33 is 1, all nine points are flipped vertically about
                        // mirrorY before output.
                        if (d.SpanRotated33[spanIdx] == 1)
                        {
                            for (int k = 1; k <= 9; k++)
                            {
                                // Each point is reflected about mirrorY = offset - h/2*secScale, so
                                // y' = 2*mirrorY - y. With no sheet offset, h = 0.6 and scale 4,
                                // mirrorY = -1.2, and the
                                // top edge at y = 0 moves to -2.4. The flange ends up at the
                                // bottom.
                                double oldD = ptsT[k].Y - mirrorY;
                                ptsT[k].Y = mirrorY - (float)oldD;
                            }
                        }
                        // Only points 1 to 8 are flattened into x,y pairs. The polyline is drawn
                        // closed, so the repeated point 9 and the unused slot 0 are left out.
                        double[] cadTProfile = new double[16];
                        for (int k = 0; k < 8; k++)
                        {
                            cadTProfile[k * 2] = ptsT[k + 1].X;
                            cadTProfile[k * 2 + 1] = ptsT[k + 1].Y;
                        }
                        BeamAutocadExporter.AddLwPolyline(acad.ActiveDocument.ModelSpace, cadTProfile, true, layerNames.Sections, AcColor.acWhite);
                    }

                    // For R and T sections, bars and stirrups are placed from the section's centre
                    // line at half the full width. Only an L section replaces these with its web
                    // width. For any other SpanSEC value, no outline is drawn and cursorX,
                    // secWidth and secHeight keep their previous values.
                    double halfWidth = secWidth / 2d;
                    double webWidth = secWidth;

                    // Unlike R and T, the L branch sets secWidth to its own width before advancing
                    // cursorX. The advance therefore uses this section's scaled width, not the
                    // previous one's.
                    if (d.SpanSEC[spanIdx] == "L")
                    {
                        double wL = BeamSectionOutlineHelper.FlangeWidthM("L", d.SpanWidth[spanIdx], d.SpanWidth0[spanIdx], d.SpanBF[spanIdx]);
                        secWidth = wL;
                        secHeight = d.SpanHeight[spanIdx];
                        cursorX += 4.5 * u + secWidth * secScale;
                        double tw = d.SpanTW[spanIdx];
                        double twb = d.SpanTWB[spanIdx];
                        double tft = d.SpanTF[spanIdx];
                        double hw = secHeight;
                        double wWeb = BeamSectionOutlineHelper.WebWidthM(tw, twb, wL);
                        halfWidth = wWeb / 2d;
                        webWidth = wWeb;
                        // L sections are always drawn with their top edge at the sheet's Y offset,
                        // whatever the elevation origin was.
                        originY = (float)(sheetOriginY * u);
                        double[] cadLProfile = BeamSectionOutlineHelper.BuildLOutlineCadXy(
                            cursorX, originY,
                            secScale, wL, hw, tft, tw, twb);
                        // Only the first 12 values, six x,y vertices, of the helper's outline
                        // array form the closed polyline.
                        double[] cadLPolyline = new double[12];
                        System.Array.Copy(cadLProfile, cadLPolyline, 12);
                        BeamAutocadExporter.AddLwPolyline(acad.ActiveDocument.ModelSpace, cadLPolyline, true, layerNames.Sections, AcColor.acWhite);
                    }

                    // Longitudinal bars cut by this section.
                    for (int j = 1; j <= d.ReinforcementBarNumberD; j++)
                    {
                        // Bars that do not reach this station are skipped. A bar that does reach
                        // it is placed sideways at PointYR[1] from the section centre line, and
                        // its depth ZAtX at the station is measured down from originY. Both are
                        // scaled.
                        if (!BeamBentBarGeometry.LongitudinalCoversX(d.ReinforcementBarD[j], station, 0d))
                            continue;
                        double barX = cursorX + (halfWidth + d.ReinforcementBarD[j].PointYR[1]) * secScale;
                        double barY = originY - BeamBentBarGeometry.ZAtX(d.ReinforcementBarD[j], station) * secScale;
                        // The diameter is in millimetres, so half of it times 0.001 gives a radius
                        // in metres. For example, 16 mm at secScale 4 gives a radius of 0.032.
                        double barRadius = d.ReinforcementBarD[j].Diameter / 2 * 0.001 * secScale;
                        // Returns the block name for this bar's kind and diameter, creating its
                        // layer if needed. The insert takes its colour from the bar kind.
                        string cadBlk = BeamAutocadExporter.EnsureLongitudinalLayer(
                            acad, d.ReinforcementBarD[j].Kind, d.ReinforcementBarD[j].Diameter, longPre);
                        BeamAutocadExporter.InsertRebarBlock(acad, acad.ActiveDocument.ModelSpace, barX, barY, barRadius, cadBlk,
                            BeamAutocadExporter.ColorForLongBarKind(d.ReinforcementBarD[j].Kind));
                    }

                    // Stirrups must match both the span and the shear zone. Those missing either
                    // profile array are skipped. When zoneIdx is 0, only stirrups with InGroup 0
                    // match. The matches are reduced by DistinctStirrupIndices, and only the
                    // returned indices are drawn, in yellow.
                    List<int> matchingStirrups = new List<int>();
                    for (int si = 1; si <= d.stirrupsNumber; si++)
                    {
                        var st = d.Stirrup[si];
                        if (st == null || st.PointYR == null || st.PointZR == null)
                            continue;
                        if (st.InSpan != spanIdx || st.InGroup != zoneIdx)
                            continue;
                        matchingStirrups.Add(si);
                    }
                    List<int> stirIdxList = BeamAutocadSectionDetails.DistinctStirrupIndices(d.Stirrup, matchingStirrups);
                    for (int k = 0; k < stirIdxList.Count; k++)
                    {
                        BeamAutocadSectionDetails.DrawStirrupCopy(acad.ActiveDocument.ModelSpace, layerNames.Sections, AcColor.acYellow,
                            cursorX, webWidth, secScale, d.Stirrup[stirIdxList[k]], originY, options.ThicknessCrossSection);
                    }

                    // The height dimension runs down the left edge from originY by the scaled
                    // height, offset 0.25*u to the left. Its text is the unscaled height in
                    // metres.
                    float topY = originY;
                    x = (float)cursorX;
                    ys = topY;
                    xSec = x;
                    yu = (float)(topY - secHeight * secScale);
                    BeamAutocadExporter.AddAlignedDimension(acad.ActiveDocument.ModelSpace,
                        x, ys, xSec, yu, -0.25 * u,
                        secHeight, layerNames.Dimensions, null, 0.1 * u);

                    // Combines the three shear-bar groups (SuR, Sp, SuL) for this span and zone
                    // into one note. AnnotateSection draws the note with the bar labels and
                    // returns the highest Y it reached.
                    string schedNote = BeamAutocadSectionDetails.BuildStirrupNote(
                        spanIdx, zoneIdx,
                        d.ShearBarsSuRGR, d.ShearBarsSuRNo, d.ShearBarsSuRD, d.ShearBarsSuRDis,
                        d.ShearBarsSpGR, d.ShearBarsSpNo, d.ShearBarsSpD, d.ShearBarsSpDis,
                        d.ShearBarsSuLGR, d.ShearBarsSuLNo, d.ShearBarsSuLD, d.ShearBarsSuLDis);
                    double annotExtentY = BeamAutocadSectionDetails.AnnotateSection(acad.ActiveDocument.ModelSpace,
                        layerNames.Labels, layerNames.Sections,
                        cursorX, topY, secWidth, secHeight, secScale, station, i,
                        d.ReinforcementBarD, d.ReinforcementBarNumberD, d.Stirrup, d.stirrupsNumber,
                        spanIdx, zoneIdx, schedNote, options.ThicknessDetailing, u);

                    x = (float)cursorX;
                    ys = topY;
                    xSec = (float)(x + secWidth * secScale);
                    yu = ys;
                    // Width dimension, offset past the section annotations.
                    double dimOffset = Math.Max(0.28 * u, annotExtentY - topY + 0.18 * u);
                    BeamAutocadExporter.AddAlignedDimension(acad.ActiveDocument.ModelSpace,
                        x, ys, xSec, yu, dimOffset, secWidth, layerNames.Dimensions, null, 0.1 * u);
                }

                // 4) Bar and stirrup schedules to the right of the sections
                double tableX = cursorX + Math.Max(secWidth * secScale, 1d * u) + sectionGap;
                // tableY follows originY, which may already have been reset to the sheet's Y
                // offset by a T or L section.
                double tableY = originY + 0.5 * u;
                // The tables start past the last section's left edge plus its scaled width (at
                // least 1*u) plus sectionGap. The bar table returns its bottom Y, and the stirrup
                // table starts 1.1*u below that.
                double barTableBottom = BeamAutocadSectionDetails.DrawBeamScheduleTable(acad.ActiveDocument.ModelSpace,
                    layerNames.Labels, layerNames.Borders, tableX, tableY,
                    d.ReinforcementBar, d.ReinforcementBarNumber,
                    options.WeightUnitKg, options.ThicknessScheduleTables, u);
                BeamAutocadSectionDetails.DrawStirrupScheduleTable(acad.ActiveDocument.ModelSpace,
                    layerNames.Labels, layerNames.Borders,
                    tableX, barTableBottom - 1.1 * u,
                    d.Stirrup, d.stirrupsNumber,
                    options.WeightUnitKg, options.ThicknessScheduleTables, u);

                // 5) Title block
                double titleTopY = sheetOriginY * u + 4.2 * u;
                // The title block's top line is 4.2*u above the sheet offset, and its left edge is
                // 1*u right of the elevation's end.
                DrawTitleBlock(acadApp, d, options, maxval * u, titleTopY, sheetLayerTitle, u);

                // 6) General notes
                if (options.IncludeGeneralNotes)
                {
                    // The notes start at the elevation's left end and share the title block's top
                    // line. The layer name comes from the resolved layer set.
                    DrawGeneralNotes(acadApp, d, options,
                        minval * u, titleTopY, sheetLayerNotes, u);
                }

                // If ZoomExtents throws, ZoomAll is tried. If both fail, the error is swallowed,
                // so the save below still runs.
                try { acad.ZoomExtents(); }
                catch
                {
                    try { acad.ZoomAll(); }
                    catch { }
                }

                acad.Visible = true;

                // Saves only when SaveDwg is set and a path is given. A save error gets its own
                // message, and the drawn entities stay in the open document. The multi-beam export
                // clears SaveDwg on its per-sheet options and saves once after the loop.
                if (options.SaveDwg && !string.IsNullOrWhiteSpace(options.DwgPath))
                {
                    try { BeamAutocadExporter.SaveActiveDocument(acadApp, options.DwgPath, options.SaveAsDxf); }
                    catch (Exception ex)
                    {
                        UiLang.MsgError(
                            "Saved drawing failed: " + ex.Message,
                            "فشل حفظ الملف: " + ex.Message,
                            "Не удалось сохранить чертёж: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other exception thrown while drawing is reported with its message. The
                // finally block still revokes the message filter.
                UiLang.MsgError(
                    "AutoCAD export failed: " + ex.Message,
                    "فشل التصدير إلى أوتوكاد: " + ex.Message,
                    "Ошибка экспорта в AutoCAD: " + ex.Message);
            }
            finally
            {
                BeamAutocadOleMessageFilter.Revoke();
            }
        }

        /// <summary>
        /// Draws a box 6.5*u wide: a header row of height rowH, then six rows of height rowGap.
        /// Total height is rowH + 6*rowGap, so with u 1 it is 0.42 + 1.98 = 2.40. The left edge is
        /// 1*u past beamRightX.
        /// </summary>
        private static void DrawTitleBlock(
            object AcadApp, BeamDesignerForm d, BeamAutocadExportOptions options,
            double beamRightX, double topY, string layer, double u)
        {
            // Same unit fallback as Export. A blank layer name falls back to "AMS_Title".
            if (u < 1e-09) u = 1d;
            if (string.IsNullOrWhiteSpace(layer)) layer = "AMS_Title";

            dynamic modelSpace = ((dynamic)AcadApp).ActiveDocument.ModelSpace;
            double left = beamRightX + 1.0 * u;
            double top = topY;
            double bw = 6.5 * u;
            double rowH = 0.42 * u;
            double rowGap = 0.33 * u;
            double totalH = rowH + 6 * rowGap;

            BeamAutocadSectionDetails.AddLine(modelSpace, layer, AcColor.acWhite,
                left, top, left + bw, top);
            BeamAutocadSectionDetails.AddLine(modelSpace, layer, AcColor.acWhite,
                left, top - totalH, left + bw, top - totalH);
            BeamAutocadSectionDetails.AddLine(modelSpace, layer, AcColor.acWhite,
                left, top, left, top - totalH);
            BeamAutocadSectionDetails.AddLine(modelSpace, layer, AcColor.acWhite,
                left + bw, top, left + bw, top - totalH);
            BeamAutocadSectionDetails.AddLine(modelSpace, layer, AcColor.acWhite,
                left, top - rowH, left + bw, top - rowH);

            string proj = options.ProjectName ?? "";
            string story = options.StoryName ?? "";
            // The beam name from the options wins over the form's display name. A blank sheet
            // number becomes "S-01".
            string beam = !string.IsNullOrWhiteSpace(options.BeamName) ? options.BeamName : d.SelectedBeamDisplayName;
            string sheetNo = string.IsNullOrWhiteSpace(options.SheetNumber) ? "S-01" : options.SheetNumber;
            // The ratio is 100 divided by SectionScale, with SectionScale floored at 0.1 and the
            // result rounded. SectionScale 4 gives "1:25 (sec x4)", SectionScale 3 gives "1:33
            // (sec x3)", and 0 gives "1:1000 (sec x0)". The label reads the raw options value, not
            // the default of 4 that Export falls back to.
            string scaleLabel = "1:" + Math.Round(100d / Math.Max(0.1, options.SectionScale), 0).ToString(CultureInfo.InvariantCulture) +
                                " (sec x" + options.SectionScale.ToString("0.#", CultureInfo.InvariantCulture) + ")";
            // Uses the current local date in invariant ISO form, so the digits do not depend on
            // the UI culture.
            string date = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

            double titleSize = 0.16 * u;
            // The baseline is set 0.35 of the text height below the header row's middle, so the
            // text sits near the middle of the row.
            BeamAutocadSectionDetails.AddLabel(modelSpace, layer, "AMS BEAM SHOP DRAWING",
                left + 0.14 * u, top - rowH * 0.5 - titleSize * 0.35, titleSize, AcColor.acYellow);

            // lines and vals are parallel: label r pairs with vals[r]. The loop count of 6 and the
            // 6*rowGap in totalH depend on both arrays having six entries.
            string[] lines = new string[]
            {
                UiLang.T("Project", "المشروع", "Проект"),
                UiLang.T("Story", "الطابق", "Этаж"),
                UiLang.T("Beam", "الجائز", "Балка"),
                UiLang.T("Scale", "المقياس", "Масштаб"),
                UiLang.T("Date", "التاريخ", "Дата"),
                UiLang.T("Sheet", "ورقة", "Лист")
            };
            string[] vals = new string[] { proj, story, beam, scaleLabel, date, sheetNo };

            double y0 = top - rowH;
            double lineH = 0.12 * u;
            // Each pass draws the row's bottom rule and its label and value, then moves y0 down
            // one rowGap. Labels are cyan at 0.12*u from the left edge, values are yellow at
            // 1.7*u, and a null value prints as empty.
            for (int r = 0; r < 6; r++)
            {
                double yRow = y0 - rowGap;
                BeamAutocadSectionDetails.AddLine(modelSpace, layer, AcColor.acWhite,
                    left, yRow, left + bw, yRow);
                double ty = (y0 + yRow) * 0.5 - lineH * 0.35;
                BeamAutocadSectionDetails.AddLabel(modelSpace, layer, lines[r] + ":",
                    left + 0.12 * u, ty, lineH, AcColor.acCyan);
                BeamAutocadSectionDetails.AddLabel(modelSpace, layer, vals[r] ?? "",
                    left + 1.7 * u, ty, lineH, AcColor.acYellow);
                y0 = yRow;
            }
        }

        /// <summary>
        /// Writes the notes downward from (minval, topY - 0.12*u) at 0.28*u line spacing. The
        /// heading uses text height 0.14*u and the numbered lines use 0.11*u.
        /// </summary>
        private static void DrawGeneralNotes(object AcadApp, BeamDesignerForm d,
            BeamAutocadExportOptions options,
            double minval, double topY,
            string layer, double u)
        {
            if (u < 1e-09) u = 1d;
            if (string.IsNullOrWhiteSpace(layer)) layer = "AMS_Notes";
            dynamic modelSpace = ((dynamic)AcadApp).ActiveDocument.ModelSpace;
            double left = minval;
            double top = topY - 0.12 * u;

            // Covers come from span 1 only and are in metres. They are printed in whole
            // centimetres, so 0.04 becomes "4". With no spans, both print as 0.
            double cov = d.Spans >= 1 ? d.SpanCoverTop[1] : 0;
            double covB = d.Spans >= 1 ? d.SpanCoverBottom[1] : 0;
            // A blank steel grade in the options falls back to "B500B" in note 3.
            string steel = string.IsNullOrWhiteSpace(options.SteelGrade) ? "B500B" : options.SteelGrade;

            string[] lines = new string[]
            {
                UiLang.T("GENERAL NOTES", "ملاحظات عامة", "ОБЩИЕ УКАЗАНИЯ"),
                UiLang.T("1. Lengths in metres (m); section dims in centimetres as noted.", "1. الأطوال بالمتر (m)؛ أبعاد المقاطع بالسنتيمتر كما هو موضح.", "1. Длины в метрах (m); размеры сечений в см, как указано."),
                UiLang.T("2. Concrete cover (typ.): top " + (cov * 100).ToString("0", CultureInfo.InvariantCulture) + " cm, bottom " + (covB * 100).ToString("0", CultureInfo.InvariantCulture) + " cm.", "2. الغطاء الخرساني (نمطي): أعلى " + (cov * 100).ToString("0", CultureInfo.InvariantCulture) + " سم، أسفل " + (covB * 100).ToString("0", CultureInfo.InvariantCulture) + " سم.", "2. Защитный слой (тип.): верх " + (cov * 100).ToString("0", CultureInfo.InvariantCulture) + " см, низ " + (covB * 100).ToString("0", CultureInfo.InvariantCulture) + " см."),
                UiLang.T("3. Default steel grade: " + steel + ".", "3. رتبة الفولاذ الافتراضية: " + steel + ".", "3. Класс стали по умолчанию: " + steel + "."),
                UiLang.T("4. Bar marks (#) match elevation detailing, sections, and BBS.", "4. أرقام القضبان (#) متطابقة بين التفريط والمقاطع وجدول القضبان.", "4. Марки стержней (#) совпадают на фасаде, сечениях и в ведомости."),
                UiLang.T("5. Do not scale drawing; use written dimensions.", "5. لا تقيس من الرسم؛ اعتمد الأبعاد المكتوبة.", "5. Не масштабировать чертёж; пользоваться написанными размерами.")
            };
            for (int i = 0; i < lines.Length; i++)
            {
                double tsize = (i == 0 ? 0.14 : 0.11) * u;
                BeamAutocadSectionDetails.AddLabel(modelSpace, layer, lines[i],
                    left, top - i * 0.28 * u, tsize, AcColor.acWhite);
            }
        }

        // ── Multi-beam export (per-beam BBS) ─────────────────────

        public static void ExportAllProjectBeams(IWin32Window owner, BeamAutocadExportOptions options)
        {
            // Passing null for the index list exports every project beam.
            ExportAllProjectBeams(owner, options, null);
        }

        /// <summary>If jaezIndices is null or empty, export every project beam; otherwise export only listed indices (1-based jaez).</summary>
        public static void ExportAllProjectBeams(IWin32Window owner, BeamAutocadExportOptions options, IList<int> jaezIndices)
        {
            // Finds the first open MainForm. Beam data is read from its JaezElement array, indexed
            // from 1 to Jaez.Number.
            if (options == null) options = BeamAutocadExportOptions.CreateDefault();

            MainForm mf = null;
            foreach (Form f in Application.OpenForms)
            {
                mf = f as MainForm;
                if (mf != null) break;
            }
            if (mf == null || Jaez.Number < 1)
            {
                UiLang.MsgError("No project beams found.", "لا توجد جوائز في المشروع.", "Балки проекта не найдены.");
                return;
            }

            // Requested indices are limited to 1..Jaez.Number and de-duplicated, keeping
            // first-seen order. For example, [3, 0, 3, 2] with 3 beams gives [3, 2]. If every
            // requested index is invalid, "No beams selected" is shown.
            var indices = new List<int>();
            if (jaezIndices != null && jaezIndices.Count > 0)
            {
                for (int i = 0; i < jaezIndices.Count; i++)
                {
                    int j = jaezIndices[i];
                    if (j >= 1 && j <= Jaez.Number && !indices.Contains(j)) indices.Add(j);
                }
            }
            else
            {
                for (int j = 1; j <= Jaez.Number; j++) indices.Add(j);
            }
            if (indices.Count < 1)
            {
                UiLang.MsgError(
                    "No beams selected.",
                    "لم يتم تحديد أي جائز.",
                    "Балки не выбраны.");
                return;
            }

            int exported = 0;
            int skippedEmpty = 0;
            int loadFailed = 0;
            bool cancelled = false;
            // Each successfully exported sheet moves the next one 25 units down, multiplied by u
            // inside Export, so sheets stack in one drawing. The third exported sheet sits at
            // originY -50.
            double gridStepM = 25d;
            double originY = 0d;
            // The global strip-designer flag is saved and set to 0 for the whole loop. The finally
            // block restores it even after a cancel or an exception.
            int prevStripDesigner = Myglobals.ItIsStripDesigner;
            Myglobals.ItIsStripDesigner = 0;

            // The progress form is owned by the caller when the owner is a Control. DoEvents lets
            // the form paint and handle its cancel button between beams.
            using (var progress = new BeamAutocadExportProgressForm(indices.Count))
            {
                try
                {
                    if (owner is Control)
                        progress.Show(owner);
                    else
                        progress.Show();
                    progress.BringToFront();
                    Application.DoEvents();

                for (int k = 0; k < indices.Count; k++)
                {
                    Application.DoEvents();
                    // Cancellation is checked before each beam, after the empty check and after
                    // loading. A cancel breaks the loop and also skips the final save.
                    if (progress.CancelRequested)
                    {
                        cancelled = true;
                        break;
                    }
                    int jaez = indices[k];
                    JaezElements jz = mf.JaezElement[jaez];
                    // The fallback name "B" plus the index is used only for the progress display.
                    // The sheet's own title block takes the name from jz.Name or the form.
                    string beamName = (jz != null && !string.IsNullOrEmpty(jz.Name))
                        ? jz.Name
                        : ("B" + jaez);
                    progress.Report(k, indices.Count, beamName);

                    // A null beam entry is skipped without being counted. A beam with no bars and
                    // no stirrups is counted in skippedEmpty.
                    if (jz == null) continue;
                    if (jz.ReinforcementBarNumber < 1 && jz.stirrupsNumber < 1)
                    {
                        skippedEmpty++;
                        continue;
                    }
                    if (progress.CancelRequested)
                    {
                        cancelled = true;
                        break;
                    }

                    // A fresh designer form is created for each beam and disposed after its sheet.
                    // Reading Handle forces the window handle to be created before loading, and
                    // any exception from that is ignored.
                    using (var d = new BeamDesignerForm())
                    {
                        d.SuppressCloseSideEffects = true;
                        d.LoadForExportOnly = true;
                        try { IntPtr _eagerH = d.Handle; }
                        catch { }
                        // A beam that fails to load is counted in loadFailed, and no sheet number
                        // or Y slot is used for it.
                        if (!d.TryLoadJaezForExport(jaez))
                        {
                            loadFailed++;
                            continue;
                        }
                        if (progress.CancelRequested)
                        {
                            cancelled = true;
                            break;
                        }

                        // Per-beam changes go into a clone, so the caller's options and later
                        // beams keep their values. Sheet numbers follow the export count (S-01,
                        // S-02, ...), so skipped beams leave no gaps. SaveDwg is turned off so
                        // Export does not save each sheet.
                        BeamAutocadExportOptions op = CloneOptions(options);
                        op.BeamName = jz.Name;
                        op.StoryName = ResolveStoryName(jz);
                        if (string.IsNullOrWhiteSpace(op.ProjectName))
                            op.ProjectName = TryProjectName();
                        op.SheetNumber = "S-" + (exported + 1).ToString("00", CultureInfo.InvariantCulture);
                        op.SaveDwg = false;

                        // originY moves down only after a successful export, so failed or empty
                        // beams leave no blank slot.
                        ExportWithOriginShift(d, op, originY);
                        exported++;
                        originY -= gridStepM;
                    }
                }

                // After all sheets, a single save reconnects to AutoCAD. Unlike the single-sheet
                // path, a connection or save failure here is silent.
                if (!cancelled && exported > 0 && options.SaveDwg && !string.IsNullOrWhiteSpace(options.DwgPath))
                {
                    progress.ReportSaving();
                    object app;
                    string err;
                    if (BeamAutocadExporter.TryConnect(out app, out err))
                    {
                        try { BeamAutocadExporter.SaveActiveDocument(app, options.DwgPath, options.SaveAsDxf); }
                        catch { }
                    }
                }
                }
                finally
                {
                    // An error while closing the progress form is ignored. The using block
                    // disposes it afterwards.
                    try { progress.Close(); }
                    catch { }
                    Myglobals.ItIsStripDesigner = prevStripDesigner;
                }
            }

            // The messages report the export count, and on zero exports also the empty and
            // load-failed counts. Null beam entries appear in neither count.
            if (cancelled)
            {
                UiLang.MsgInfo(
                    "Export cancelled. Exported " + exported + " beam sheet(s).",
                    "تم إلغاء التصدير. تم تصدير " + exported + " ورقة.",
                    "Экспорт отменён. Экспортировано листов: " + exported + ".");
                return;
            }
            if (exported < 1)
            {
                UiLang.MsgError(
                    "Could not export selected beams (empty=" + skippedEmpty + ", load failed=" + loadFailed + ").",
                    "تعذر تصدير الجوائز المحددة (فارغة=" + skippedEmpty + "، فشل التحميل=" + loadFailed + ").",
                    "Не удалось экспортировать выбранные балки (пустые=" + skippedEmpty + ", ошибка загрузки=" + loadFailed + ").");
                return;
            }

            UiLang.MsgInfo(
                "Exported " + exported + " beam sheet(s) to AutoCAD.",
                "تم تصدير " + exported + " ورقة جائز إلى أوتوكاد.",
                "Экспортировано листов балок в AutoCAD: " + exported + ".");
        }

        /// <summary>
        /// originY is passed unchanged as Export's sheetOriginY, which Export then multiplies by
        /// the unit scale.
        /// </summary>
        private static void ExportWithOriginShift(BeamDesignerForm d, BeamAutocadExportOptions options, double originY)
        {
            Export(d, options, originY);
        }

        /// <summary>
        /// Only the listed fields are copied into a new options object. Any field not listed keeps
        /// the new object's initial value. Layers comes from Layers.Clone(), or from defaults when
        /// it is null.
        /// </summary>
        private static BeamAutocadExportOptions CloneOptions(BeamAutocadExportOptions o)
        {
            return new BeamAutocadExportOptions
            {
                SectionScale = o.SectionScale,
                IncludeGeneralNotes = o.IncludeGeneralNotes,
                ThicknessLongitudinal = o.ThicknessLongitudinal,
                ThicknessCrossSection = o.ThicknessCrossSection,
                ThicknessDetailing = o.ThicknessDetailing,
                ThicknessScheduleTables = o.ThicknessScheduleTables,
                DrawingUnits = o.DrawingUnits,
                Layers = o.Layers != null ? o.Layers.Clone() : BeamAutocadLayerNames.CreateDefault(),
                SaveDwg = o.SaveDwg,
                DwgPath = o.DwgPath,
                ProjectName = o.ProjectName,
                StoryName = o.StoryName,
                BeamName = o.BeamName,
                SheetNumber = o.SheetNumber,
                SteelGrade = o.SteelGrade,
                SheetGapM = o.SheetGapM,
                WeightUnitKg = o.WeightUnitKg,
                SaveAsDxf = o.SaveAsDxf
            };
        }

        /// <summary>
        /// Story lookup is delegated to the project schedule builder for this beam.
        /// </summary>
        private static string ResolveStoryName(JaezElements jz)
        {
            return ProjectBarScheduleBuilder.TryResolveStoryName(jz);
        }

        /// <summary>
        /// The project name is the open file's name without its folder or extension. An empty file
        /// name, or any exception from the path call, gives "".
        /// </summary>
        private static string TryProjectName()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(Myglobals.TheFileName))
                    return System.IO.Path.GetFileNameWithoutExtension(Myglobals.TheFileName);
            }
            catch { }
            return "";
        }
    }
}
