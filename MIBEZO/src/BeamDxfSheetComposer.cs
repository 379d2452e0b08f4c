/*
 * Writes one or more beam shop-drawing sheets into a DXF document. ExportAllProjectBeams builds
 * the list of beams to export and asks for a path if needed. It then loads each beam into a hidden
 * BeamDesignerForm and calls DrawSheet with a per-beam copy of the options and a Y origin that
 * moves 25 units lower for each sheet drawn, so every sheet lands in one BeamDxfDocument that is
 * saved once at the end. DrawSheet first copies the resolved layer names into the static layer
 * fields, which every private draw helper reads. It then draws the elevation, the cross-sections
 * to its right, the title block, the notes and the schedules. Myglobals.ItIsStripDesigner is set
 * to zero while the export runs and restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Composes beam elevation, sections, title block, notes and schedules into DXF sheets (paper-space coordinates, meters scaled by the CAD unit scale).
    /// </summary>
    public static class BeamDxfSheetComposer
    {
        /// <summary>
        /// Mutable shared layer names; DrawSheet overwrites all eight from the options before any
        /// helper draws, so these initial values are replaced before they are used by DrawSheet's
        /// helpers.
        /// </summary>
        static string LBorders = "Borders";
        static string LLabels = "Labels";
        static string LDims = "Dimensions";
        static string LLong = "Longitudinal";
        static string LShear = "Shear";
        static string LSec = "Sections";
        static string LTitle = "AMS_Title";
        static string LNotes = "AMS_Notes";

        /// <summary>Export each selected project beam to its own DXF sheet in one file.</summary>
        public static void ExportAllProjectBeams(IWin32Window owner, BeamAutocadExportOptions options, IList<int> jaezIndices)
        {
            // A null options object is replaced by defaults, so later reads of options need no
            // null check.
            if (options == null) options = BeamAutocadExportOptions.CreateDefault();
            // The first open MainForm supplies the JaezElement array that the beam data is read
            // from.
            MainForm mf = null;
            foreach (Form f in Application.OpenForms)
            {
                mf = f as MainForm;
                if (mf != null) break;
            }
            // Beam indices are 1-based, running from 1 to Jaez.Number.
            if (mf == null || Jaez.Number < 1)
            {
                UiLang.MsgError("No project beams found.", "لا توجد جوائز في المشروع.", "Балки проекта не найдены.");
                return;
            }
            var beamIndices = new List<int>();
            // An explicit selection is kept in range and deduplicated in first-seen order; for
            // example {3, 0, 3, 7} with Jaez.Number = 5 gives {3}. A null or empty selection
            // exports every beam.
            if (jaezIndices != null && jaezIndices.Count > 0)
            {
                for (int k = 0; k < jaezIndices.Count; k++)
                {
                    int ji = jaezIndices[k];
                    if (ji >= 1 && ji <= Jaez.Number && !beamIndices.Contains(ji))
                        beamIndices.Add(ji);
                }
            }
            else
            {
                for (int ji = 1; ji <= Jaez.Number; ji++)
                    beamIndices.Add(ji);
            }
            // Reached only when a non-empty selection has no index inside 1..Jaez.Number.
            if (beamIndices.Count < 1)
            {
                UiLang.MsgError("No beams selected.", "لم يتم تحديد أي جائز.", "Балки не выбраны.");
                return;
            }

            // With no preset path the user is asked; cancelling the dialog returns before anything
            // is drawn or changed.
            string dxfPath = options.DwgPath;
            if (string.IsNullOrWhiteSpace(dxfPath))
            {
                using (var sfd = new SaveFileDialog())
                {
                    sfd.Filter = "AutoCAD DXF (*.dxf)|*.dxf";
                    sfd.DefaultExt = "dxf";
                    // A project named "Tower" suggests "Tower_Beams.dxf"; a blank project name
                    // suggests "AMS_Beams_Beams.dxf".
                    string suggested = string.IsNullOrWhiteSpace(options.ProjectName) ? "AMS_Beams" : options.ProjectName;
                    sfd.FileName = suggested + "_Beams.dxf";
                    if (sfd.ShowDialog(owner) != DialogResult.OK) return;
                    dxfPath = sfd.FileName;
                }
            }
            // Any other extension is replaced, so "plan.dwg" becomes "plan.dxf", and
            // ChangeExtension appends ".dxf" to a path that has no extension.
            if (!dxfPath.EndsWith(".dxf", StringComparison.OrdinalIgnoreCase))
                dxfPath = Path.ChangeExtension(dxfPath, ".dxf");

            // One document collects the sheets of all beams; it is saved only after the loop.
            var doc = new BeamDxfDocument { InsUnits = (int)options.DrawingUnits };
            // drawn counts sheets added; emptyRebar and loadFail count the beams skipped for those
            // reasons and appear only in the failure message.
            int drawn = 0;
            int emptyRebar = 0;
            int loadFail = 0;
            bool cancelled = false;
            // Each drawn sheet moves the next origin down by sheetPitch, so sheets sit at Y = 0,
            // -25, -50 and so on. Skipped beams do not consume a slot.
            double sheetY0 = 0;
            double sheetPitch = 25.0;
            // The previous value is saved here and put back in the finally block, also on an
            // exception or the early return below.
            int oldItUn = Myglobals.ItIsStripDesigner;
            Myglobals.ItIsStripDesigner = 0;
            using (var prog = new BeamAutocadExportProgressForm(beamIndices.Count))
            {
                try
                {
                // The progress form is modeless; the DoEvents calls let it repaint and register
                // Cancel between beams.
                if (owner is Control) prog.Show(owner); else prog.Show();
                prog.BringToFront();
                Application.DoEvents();
                for (int seq = 0; seq < beamIndices.Count; seq++)
                {
                    Application.DoEvents();
                    // Cancel is checked once per beam, before the next beam is loaded, so a sheet
                    // being drawn is always finished.
                    if (prog.CancelRequested) { cancelled = true; break; }
                    int ji = beamIndices[seq];
                    JaezElements j = mf.JaezElement[ji];
                    // The progress label falls back to "B" plus the index, e.g. "B4", when the
                    // element is missing or unnamed.
                    string beamDrawn = (j != null && !string.IsNullOrEmpty(j.Name)) ? j.Name : ("B" + ji);
                    prog.Report(seq, beamIndices.Count, beamDrawn);
                    // A null element is skipped without being counted as empty or as a load
                    // failure.
                    if (j == null) continue;
                    // A beam needs at least one longitudinal bar or one stirrup to be drawn.
                    if (j.ReinforcementBarNumber < 1 && j.stirrupsNumber < 1)
                    {
                        emptyRebar++;
                        continue;
                    }
                    using (var bd = new BeamDesignerForm())
                    {
                        // The designer form is only a data source here. Reading Handle creates its
                        // window handle before the beam is loaded, and any exception from that is
                        // ignored.
                        bd.SuppressCloseSideEffects = true;
                        bd.LoadForExportOnly = true;
                        try { IntPtr hForceCtor = bd.Handle; } catch { }
                        // A beam that fails to load is counted and skipped; the using block still
                        // disposes the form.
                        if (!bd.TryLoadJaezForExport(ji)) { loadFail++; continue; }
                        // Each beam gets its own copy, so its name, story and sheet number do not
                        // leak into the shared options or into the next beam.
                        var optsForBeam = CloneOptions(options);
                        optsForBeam.BeamName = j.Name;
                        optsForBeam.StoryName = ProjectBarScheduleBuilder.TryResolveStoryName(j);
                        if (string.IsNullOrWhiteSpace(optsForBeam.ProjectName))
                            optsForBeam.ProjectName = SuggestProjectName();
                        // The number follows drawn sheets only, so the third drawn sheet is "S-03"
                        // even if beams were skipped; the 100th becomes "S-100".
                        optsForBeam.SheetNumber = "S-" + (drawn + 1).ToString("00", CultureInfo.InvariantCulture);
                        DrawSheet(doc, bd, optsForBeam, sheetY0);
                        drawn++;
                        sheetY0 -= sheetPitch;
                    }
                }
                // Saving happens here only for a finished, non-cancelled run that drew something;
                // the cancelled case is saved after the progress form closes.
                if (!cancelled && drawn > 0)
                {
                    prog.ReportSaving();
                    // This return still runs the finally block, which closes the progress form and
                    // restores the global, but it skips the closing messages.
                    if (doc.EntityCount < 1)
                    {
                        UiLang.MsgError("DXF has no drawable entities.", "ملف DXF لا يحتوي على عناصر للرسم.", "В DXF нет объектов.");
                        return;
                    }
                    // A save exception is not caught here; it leaves the method after the finally
                    // block has run.
                    doc.Save(dxfPath);
                }
                }
                finally
                {
                    try { prog.Close(); } catch { }
                    Myglobals.ItIsStripDesigner = oldItUn;
                }
            }
            // On cancel, any sheets already drawn are still written, with save errors ignored, and
            // the message reports how many.
            if (cancelled)
            {
                if (drawn > 0)
                {
                    try { doc.Save(dxfPath); } catch { }
                }
                UiLang.MsgInfo("Export cancelled. Wrote " + drawn + " beam sheet(s) to DXF.",
                    "تم إلغاء التصدير. تم كتابة " + drawn + " ورقة إلى DXF.",
                    "Экспорт отменён. Записано листов в DXF: " + drawn + ".");
            }
            else if (drawn < 1)
            {
                // Reached when nothing was drawn without a cancel; beams with a null element
                // appear in neither count.
                UiLang.MsgError("Could not export selected beams (empty=" + emptyRebar + ", load failed=" + loadFail + ").",
                    "تعذر تصدير الجوائز المحددة (فارغة=" + emptyRebar + "، فشل التحميل=" + loadFail + ").",
                    "Не удалось экспортировать выбранные балки.");
            }
            else
                UiLang.MsgInfo("Saved DXF: " + dxfPath + " (" + drawn + " sheet(s)).",
                    "تم حفظ DXF: " + dxfPath + " (" + drawn + " ورقة).",
                    "DXF сохранён: " + dxfPath + " (" + drawn + ").");
        }

        /// <summary>
        /// <paramref name="sheetOriginY"/> — DXF paper Y offset (meters) so each beam gets its own page below.
        /// </summary>
        public static void DrawSheet(IBeamShopDraw doc, BeamDesignerForm d, BeamAutocadExportOptions options, double sheetOriginY)
        {
            if (options == null) options = BeamAutocadExportOptions.CreateDefault();
            // The layer names are normalized and copied into the static fields used by every
            // helper below, so they must be set before any drawing.
            var layerNames = (options.Layers ?? BeamAutocadLayerNames.CreateDefault()).Normalized();
            LBorders = layerNames.Borders;
            LLabels = layerNames.Labels;
            LDims = layerNames.Dimensions;
            LLong = layerNames.Longitudinal;
            LShear = layerNames.Shear;
            LSec = layerNames.Sections;
            LTitle = layerNames.Title;
            LNotes = layerNames.Notes;

            // CadUnitScale converts metres to drawing units; zero or a negative value falls back
            // to 1. csc is the same factor as a float for the elevation arithmetic.
            double cadScale = options.CadUnitScale;
            if (cadScale < 1e-9) cadScale = 1.0;
            var csc = (float)cadScale;
            float left = 0;
            // Elevation Y values are measured downwards from this baseline as baseline - value *
            // csc, so a deeper point gets a lower Y.
            float baseline = (float)(sheetOriginY * cadScale);

            // maxS is the deepest span plus 0.5 m; with spans of 0.6 and 0.8 it is 1.3. It sets
            // how far the support lines, break symbols and section marks reach.
            double maxS = -1e9;
            for (int i = 1; i <= d.Spans; i++)
                if (d.SpanHeight[i] > maxS) maxS = d.SpanHeight[i];
            maxS += 0.5;
            // x starts at the outer face of the first support, taking support 1's centre as x = 0.
            // notesLeft keeps that unscaled metre value for DrawNotes.
            double x = -d.SupportWeidth[1] / 2.0;
            double notesLeft = x;
            double maxR;
            // options is non-null here, so only DrawElevation decides.
            bool drawElevation = options == null || options.DrawElevation;
            if (drawElevation)
            {
                doc.SetPart(SheetBeamPart.Elevation, 0);
                for (int i = 1; i <= d.Spans; i++)
                {
                    // Despite its name, top holds this span's left X; for span 1 it is the outer
                    // face of support 1, and for later spans it is the previous support's centre.
                    float top = left + (float)(x * csc);
                    float bottom = baseline;
                    x += d.BeamLength[i];

                    // The half widths make x end at the outer face of the last support. With spans
                    // 5 and 4 m and 0.4 m supports, x goes -0.2, then 5.0, then 9.2.
                    if (i == 1) x += d.SupportWeidth[i] / 2.0;
                    if (i == d.Spans) x += d.SupportWeidth[i + 1] / 2.0;

                    float right = left + (float)(x * csc);

                    // This line runs along the baseline from support centre to support centre, or
                    // from an outer face at either end.
                    doc.AddLine(LBorders, BeamDxfDocument.ColorRed, top, bottom, right, bottom);

                    // outer perimeter (full section height along the outline)
                    double sw = d.SupportWeidth[i] / 2.0;
                    // For the first span, top sits on the outer face, so the full support width is
                    // needed to reach the inner face. The outer face is drawn as a vertical line
                    // out to the maxS reach.
                    if (i == 1)
                    {
                        sw = d.SupportWeidth[i];
                        float topLeftReach = baseline - (float)(maxS * csc);
                        doc.AddLine(LBorders, BeamDxfDocument.ColorRed, top, bottom, top, topLeftReach);
                    }
                    // After this shift, top is the inner face of the left support, and right is
                    // moved to the inner face of the right support below.
                    top += (float)(sw * csc);
                    float ybottomtop = baseline - (float)(d.SpanHeight[i] * csc);

                    sw = d.SupportWeidth[i + 1] / 2.0;
                    if (i == d.Spans)
                    {
                        sw = d.SupportWeidth[i + 1];
                        float topRightReach = baseline - (float)(maxS * csc);
                        doc.AddLine(LBorders, BeamDxfDocument.ColorRed, right, bottom, right, topRightReach);
                    }
                    right -= (float)(sw * csc);
                    // This is the beam face at this span's own height, running between the two
                    // inner support faces.
                    doc.AddLine(LBorders, BeamDxfDocument.ColorRed, top, ybottomtop, right, ybottomtop);

                    // The inner support faces run from the span face out to the common maxS reach,
                    // so supports show as columns past the deepest beam.
                    float ytopbottom = baseline - (float)(maxS * csc);
                    doc.AddLine(LBorders, BeamDxfDocument.ColorRed, top, ybottomtop, top, ytopbottom);
                    doc.AddLine(LBorders, BeamDxfDocument.ColorRed, right, ybottomtop, right, ytopbottom);
                }

                // Break symbols sit at the maxS reach and are centred on support centres at
                // cumulative span lengths (0, L1, L1+L2, ...). Zero-width supports get none.
                double supportBottomY = baseline - maxS * csc;
                double supportX = 0;
                for (int i = 1; i <= d.Spans + 1; i++)
                {
                    double width = d.SupportWeidth[i];
                    if (width > 1e-6)
                        DrawSupportBreak(doc,
                            left + (supportX - width * 0.5) * csc,
                            left + (supportX + width * 0.5) * csc,
                            supportBottomY);
                    if (i <= d.Spans)
                        supportX += d.BeamLength[i];
                }

                // maxR is the unscaled metre X of the last support's outer face; it places the
                // sections and the title block.
                maxR = x;

                // Span dimensions run from support centre to support centre, one metre beyond the
                // maxS reach. A span of 3.3333 m reads "333.3 cm"; 5.25 m reads "525 cm".
                double topDy = baseline - (maxS + 1) * csc;
                double xcr = 0;
                for (int i = 1; i <= d.Spans; i++)
                {
                    double xl = left + xcr * csc;
                    xcr += d.BeamLength[i];
                    double xr = left + xcr * csc;
                    doc.AddLine(LDims, BeamDxfDocument.ColorYellow, xl, topDy, xr, topDy);
                    double len = Math.Round(d.BeamLength[i] * 100.0, 1);
                    string txt = len.ToString("0.#", CultureInfo.InvariantCulture) + " cm";
                    // The text offsets here are fixed drawing units and are not multiplied by csc.
                    double tx = (xl + xr) * 0.5 - 0.25;
                    doc.AddText(LDims, BeamDxfDocument.ColorYellow, txt, tx, topDy + 0.08, 0.12);
                }

                // Each section cut is drawn at SectionDis, measured from support 1's centre. It
                // reuses x, which is safe because maxR was captured above.
                for (int i = 1; i <= d.SectionNumber; i++)
                {
                    x = left + d.SectionDis[i] * csc;
                    double yTop = baseline + 0.35;
                    double yBot = baseline - maxS * csc - 0.15;
                    doc.AddLine(LSec, BeamDxfDocument.ColorCyan, x, yTop, x, yBot);
                    doc.AddText(LLabels, BeamDxfDocument.ColorCyan, BeamAutocadSectionDetails.FormatSectionMark(i), x + 0.05, yTop + 0.05, 0.12);
                }

                // Stirrup ticks take their thickness setting from the longitudinal flag.
                DrawShearElevation(doc, d, left, baseline, csc, maxS, options != null && options.ThicknessLongitudinal);

                // Each bar with at least two points is drawn twice: its true path, and a detailing
                // copy shifted vertically. Bars with fewer points are skipped.
                for (int ll = 1; ll <= d.ReinforcementBarNumber; ll++)
                {
                    ReinforcementBars br = d.ReinforcementBar[ll];
                    if (br == null || br.PointNumbers < 2) continue;
                    int np = br.PointNumbers;
                    int dxfColor = BeamDxfDocument.ColorForLongBarKind(br.Kind);
                    // topBarEnd is replaced by runZ just below. The copy moves each point by
                    // bottomBarEnd - topBarEnd, so points at height runZ land at baseline -
                    // PointYR[1] * csc.
                    double bottomBarEnd = baseline - br.PointYR[1] * csc;
                    double topBarEnd = baseline - br.PointZR[1] * csc;
                    double baseLineSpan;
                    double topRunSpan;
                    double runZ;
                    BeamBentBarGeometry.GetLongitudinalRun(br, out baseLineSpan, out topRunSpan, out runZ);

                    topBarEnd = baseline - runZ * csc;
                    // Flat x,y arrays: point ipt (1-based) goes to indices 2*(ipt-1) and
                    // 2*(ipt-1)+1. xBottom holds the true path and xTop the shifted copy.
                    var xBottom = new double[np * 2];
                    var xTop = new double[np * 2];
                    for (int ipt = 1; ipt <= np; ipt++)
                    {
                        double xr = left + br.PointXR[ipt] * csc;
                        double yb = baseline - br.PointZR[ipt] * csc;
                        xBottom[(ipt - 1) * 2] = xr;
                        xBottom[(ipt - 1) * 2 + 1] = yb;
                        xTop[(ipt - 1) * 2] = xr;
                        xTop[(ipt - 1) * 2 + 1] = bottomBarEnd + (yb - topBarEnd);
                    }
                    var dxfDoc = doc as BeamDxfDocument;
                    List<double[]> stripInner;
                    List<double[]> stripOuter;
                    List<double[]> simplifiedY;
                    double stripWidthPx;
                    // The true path is drawn as a filled strip only when ThicknessLongitudinal is
                    // set, the target is a BeamDxfDocument and the strip can be built; otherwise
                    // it is a thin polyline.
                    if (options != null && options.ThicknessLongitudinal && dxfDoc != null
                        && BeamAutocadDetailingThickness.TryBuildStripSides(br, left, baseline, csc, baseline, baseline,
                            out stripInner, out stripOuter, out simplifiedY, out stripWidthPx))
                    {
                        BeamAutocadDetailingThickness.DrawFilledOpenBarDxf(dxfDoc, LLong, dxfColor, stripInner, stripOuter);
                    }
                    else
                        doc.AddLwPolyline(LLong, dxfColor, xBottom, false);
                    // The shifted copy follows the same rule, but under ThicknessDetailing and
                    // offset by the two bar-end values.
                    if (options != null && options.ThicknessDetailing && dxfDoc != null
                        && BeamAutocadDetailingThickness.TryBuildStripSides(br, left, baseline, csc, bottomBarEnd, topBarEnd,
                            out stripInner, out stripOuter, out simplifiedY, out stripWidthPx))
                    {
                        BeamAutocadDetailingThickness.DrawFilledOpenBarDxf(dxfDoc, LLong, dxfColor, stripInner, stripOuter);
                    }
                    else
                        doc.AddLwPolyline(LLong, dxfColor, xTop, false);

                    // PartLength is filled before it is read. A missing or near-zero entry falls
                    // back to the 3D distance between the two points, and segments under 0.1 mm
                    // get no label.
                    BeamBentBarGeometry.FillPartLengths(br);
                    for (int ipt = 1; ipt < np; ipt++)
                    {
                        double len = (br.PartLength != null && ipt < br.PartLength.Length) ? br.PartLength[ipt] : 0.0;
                        if (len < 1e-9)
                        {
                            double dxp = br.PointXR[ipt + 1] - br.PointXR[ipt];
                            double dyp = br.PointYR[ipt + 1] - br.PointYR[ipt];
                            double dzp = br.PointZR[ipt + 1] - br.PointZR[ipt];
                            len = Math.Sqrt(dxp * dxp + dyp * dyp + dzp * dzp);
                        }
                        if (len < 0.0001) continue;
                        double x1 = left + br.PointXR[ipt] * csc;
                        double x2 = left + br.PointXR[ipt + 1] * csc;
                        double y1 = baseline - br.PointZR[ipt] * csc;
                        double y2 = baseline - br.PointZR[ipt + 1] * csc;
                        double y1m = bottomBarEnd + (y1 - topBarEnd);
                        double y2m = bottomBarEnd + (y2 - topBarEnd);
                        // Lengths are rounded to two decimals, e.g. 1.23456 becomes "1.23". Each
                        // label sits near the midpoint of the copy's segment.
                        double lenR = Math.Round(len, 2);
                        string partLabel = lenR.ToString("0.##", CultureInfo.InvariantCulture);
                        doc.AddText(LLabels, dxfColor, partLabel,
                            (x1 + x2) * 0.5 - 0.08,
                            (y1m + y2m) * 0.5 - 0.12,
                            0.08);
                    }

                    // The label takes the form "(mark) countTdiameter , L= total m", e.g. "(2)
                    // 4T16 , L= 7.85 m", with the total rounded to 3 decimals.
                    double bentTotal = Math.Round(BeamBentBarGeometry.PolylineLength3D(br), 3);
                    string txt = "(" + ll.ToString() + ") " + br.Number.ToString() + "T" + br.Diameter.ToString()
                        + " , L= " + bentTotal.ToString()
                        + " m";
                    // The label goes on the main-run segment of the copy; bent detailing bars sit
                    // 0.02 above it and other bars 0.05 above.
                    int seg = BeamAutocadElevationDrawer.MainRunSegmentIndex(br);
                    double mx1 = left + br.PointXR[seg] * csc;
                    double mx2 = left + br.PointXR[seg + 1] * csc;
                    double my1 = baseline - br.PointZR[seg] * csc;
                    double my2 = baseline - br.PointZR[seg + 1] * csc;
                    double tx = (mx1 + mx2) * 0.5 - 0.35;
                    double my1m = bottomBarEnd + (my1 - topBarEnd);
                    double my2m = bottomBarEnd + (my2 - topBarEnd);
                    double ty = (my1m + my2m) * 0.5;
                    double yOff = BeamBentBarGeometry.IsBentDetailingBar(br) ? 0.02 : 0.05;
                    doc.AddText(LLabels, dxfColor, txt, tx, ty + yOff, 0.12);
                }
            }
            else
            {
                // Without an elevation, maxR is still computed the same way (9.2 in the earlier
                // example), so the sections, title block and schedules keep their positions.
                for (int i = 1; i <= d.Spans; i++)
                {
                    x += d.BeamLength[i];
                    if (i == 1) x += d.SupportWeidth[i] / 2.0;
                    if (i == d.Spans) x += d.SupportWeidth[i + 1] / 2.0;
                }
                maxR = x;
            }

            // A non-positive SectionScale falls back to 4. With a scale of 4 and cadScale 1, a 0.3
            // m width draws 1.2 units wide. maxRR starts at the elevation's right end in drawing
            // units.
            double scaleT = (options.SectionScale > 0 ? options.SectionScale : 4.0) * cadScale;
            double maxRR = maxR * cadScale;
            double maxWidthM = 0;
            double maxHeightM = 0;
            double sheetGap = (options.SheetGapM > 0 ? options.SheetGapM : 3.2) * cadScale;
            bool drawSections = options == null || options.DrawSections;
            if (drawSections)
            {
                // Each cut takes its span and shear zone from its position; section types other
                // than R, T or L are skipped.
                for (int i = 1; i <= d.SectionNumber; i++)
                {
                    double lineXrSec = d.SectionDis[i];
                    int span = ResolveSpanAtX(d, lineXrSec);
                    int shearPart = ResolveShearPartAtX(d, span, lineXrSec);
                    string secType = NormalizeSectionType(d, span);
                    if (secType != "R" && secType != "T" && secType != "L")
                        continue;
                    // These values are reassigned for every section that passes the type check, so
                    // after the loop they hold the last such section's size for tableMinval.
                    maxWidthM = BeamSectionOutlineHelper.LayoutWidthM(secType, d.SpanWidth[span],
                        d.SpanWidth0 != null ? d.SpanWidth0[span] : 0.0, d.SpanBF[span]);
                    if (maxWidthM < 1e-6) maxWidthM = d.SpanWidth[span];
                    maxHeightM = d.SpanHeight[span];
                    if (maxWidthM < 1e-6 || maxHeightM < 1e-6)
                        continue;
                    doc.SetPart(SheetBeamPart.Section, i);
                    // Each section is placed 4.5 m (scaled) plus its own scaled width beyond the
                    // previous maxRR. With maxR 9.2, scale 4 and width 0.3, it spans 14.9 to 16.1.
                    maxRR += 4.5 * cadScale + maxWidthM * scaleT;
                    double currentSecX = maxRR;
                    double curSecTop = baseline;
                    double barHalfWidth = maxWidthM / 2.0;
                    double stirrupWidth = maxWidthM;
                    // Bars and stirrups are centred on barHalfWidth and sized to stirrupWidth; the
                    // L case switches both to the web width.
                    switch (secType)
                    {
                        // The rectangle hangs down from the baseline, width * scaleT wide and
                        // height * scaleT deep.
                        case "R": doc.AddLwPolyline(LSec, BeamDxfDocument.ColorGreen,
                                new double[] { currentSecX, curSecTop, currentSecX + maxWidthM * scaleT, curSecTop,
                                currentSecX + maxWidthM * scaleT, curSecTop - maxHeightM * scaleT, currentSecX,
                                curSecTop - maxHeightM * scaleT },
                                true); break;

                        case "T":
                            {
                                DrawTeeSectionOutline(doc, d, span, currentSecX, curSecTop, scaleT);
                                break;
                            }
                        case "L":
                            {
                                double webW = BeamSectionOutlineHelper.WebWidthM(d.SpanTW[span], d.SpanTWB[span], maxWidthM);
                                barHalfWidth = webW / 2.0;
                                stirrupWidth = webW;
                                double bfc = d.SpanTF[span];
                                double twc = d.SpanTW[span];
                                double twbc = d.SpanTWB[span];
                                var lOutline = BeamSectionOutlineHelper.BuildLOutlineCadXy(
                                    currentSecX, curSecTop, scaleT, maxWidthM, maxHeightM, bfc, twc, twbc);
                                // Only the first six vertices (12 values) of the L outline are
                                // drawn, as a closed polyline.
                                var lPts = new double[12];
                                Array.Copy(lOutline, lPts, 12);
                                doc.AddLwPolyline(LSec, BeamDxfDocument.ColorGreen, lPts, true);
                                break;
                            }
                    }

                    // Bars come from the ReinforcementBarD list and are shown only where they
                    // cover the cut. Lateral position is PointYR[1] from the centre; height is the
                    // bar's Z at the cut.
                    for (int ix = 1; ix <= d.ReinforcementBarNumberD; ix++)
                    {
                        if (d.ReinforcementBarD[ix] == null) continue;
                        if (!BeamBentBarGeometry.LongitudinalCoversX(d.ReinforcementBarD[ix], lineXrSec, 0.0))
                            continue;
                        double cx = currentSecX + (barHalfWidth + d.ReinforcementBarD[ix].PointYR[1]) * scaleT;
                        double cy = curSecTop - BeamBentBarGeometry.ZAtX(d.ReinforcementBarD[ix], lineXrSec) * scaleT;
                        // The radius is Diameter / 2 * 0.001 * scaleT, so a 16 bar at scaleT 4
                        // gives 0.032, with a floor of 0.008.
                        double rr = d.ReinforcementBarD[ix].Diameter / 2.0 * 0.001 * scaleT;
                        int barCol = BeamDxfDocument.ColorForLongBarKind(d.ReinforcementBarD[ix].Kind);
                        doc.AddFilledDisk(LLong, barCol, cx, cy, Math.Max(rr, 0.008), 16);
                    }
                    // If the cut's zone has no stirrups, or the cut lies outside every zone (zone
                    // 0), zones 1 to 3 are tried in order and the first non-empty one is used.
                    var sectionStirrups = new List<int>();
                    CollectSectionStirrups(d, span, shearPart, sectionStirrups);
                    if (sectionStirrups.Count == 0)
                    {
                        for (int anyGroup = 1; anyGroup <= 3 && sectionStirrups.Count == 0; anyGroup++)
                            CollectSectionStirrups(d, span, anyGroup, sectionStirrups);
                    }
                    // Duplicate shapes are dropped so overlapping identical hoops draw once.
                    var drawnShapes = DistinctStirrupShapes(d, sectionStirrups);
                    for (int sr = 0; sr < drawnShapes.Count; sr++)
                    {
                        bool thic = options != null && options.ThicknessCrossSection;
                        DrawSectionStirrup(doc, d.Stirrup[drawnShapes[sr]], currentSecX, curSecTop, stirrupWidth, scaleT, thic);
                    }
                    string stirrupInfo = BeamAutocadSectionDetails.BuildStirrupNote(
                        span, shearPart,
                        d.ShearBarsSuRGR, d.ShearBarsSuRNo, d.ShearBarsSuRD, d.ShearBarsSuRDis,
                        d.ShearBarsSpGR, d.ShearBarsSpNo, d.ShearBarsSpD, d.ShearBarsSpDis,
                        d.ShearBarsSuLGR, d.ShearBarsSuLNo, d.ShearBarsSuLD, d.ShearBarsSuLDis);
                    BeamShopDrawSectionDetails.AnnotateSection(doc, LLabels, LSec, currentSecX, curSecTop, maxWidthM, maxHeightM,
                        scaleT, lineXrSec, i, d.ReinforcementBarD, d.ReinforcementBarNumberD,
                        d.Stirrup, d.stirrupsNumber, span, shearPart, stirrupInfo, options != null && options.ThicknessDetailing);

                    // Width and height labels are rounded to whole centimetres, e.g. 0.3 m reads
                    // "30 cm".
                    string wcm = Math.Round(maxWidthM * 100.0, 0).ToString(CultureInfo.InvariantCulture);
                    string hcm = Math.Round(maxHeightM * 100.0, 0).ToString(CultureInfo.InvariantCulture);
                    doc.AddText(LDims, BeamDxfDocument.ColorYellow, wcm + " cm",
                        currentSecX + maxWidthM * scaleT * 0.5 - 0.15, curSecTop + 0.25, 0.1);
                    doc.AddText(LDims, BeamDxfDocument.ColorYellow, hcm + " cm",
                        currentSecX - 0.55, curSecTop - maxHeightM * scaleT * 0.5, 0.1);
                }
            }

            // Title block and notes tops sit 4.2 above sheetOriginY, which is used here without
            // the cadScale multiplication applied to baseline.
            double sheetY = sheetOriginY + 4.2;
            if (options == null || options.DrawTitleBlock)
            {
                doc.SetPart(SheetBeamPart.Title, 0);
                DrawTitle(doc, d, options, maxR, sheetY);
            }

            if (options == null || options.IncludeGeneralNotes)
            {
                doc.SetPart(SheetBeamPart.Notes, 0);
                DrawNotes(doc, d, options, notesLeft, sheetY);
            }

            // Schedules start right of the last section: its left edge, plus its scaled width (at
            // least 1), plus sheetGap. Continuing the example gives 14.9 + 1.2 + 3.2 = 19.3.
            double tableMinval = maxRR + Math.Max(maxWidthM * scaleT, 1.0) + sheetGap;
            // The bar table returns its bottom Y. The stirrup table starts 1.1 below that, or at
            // the bar table's top position when the bar schedule is turned off.
            double tableMaxval = baseline + 0.5;
            double barTableEnd = tableMaxval;
            if (options == null || options.DrawBarSchedule)
            {
                doc.SetPart(SheetBeamPart.BarSchedule, 0);
                barTableEnd = BeamShopDrawSectionDetails.DrawBeamScheduleTable(doc, LLabels, LBorders,
                tableMinval, tableMaxval,
                d.ReinforcementBar, d.ReinforcementBarNumber,
                options == null || options.WeightUnitKg);
            }
            if (options == null || options.DrawStirrupSchedule)
            {
                doc.SetPart(SheetBeamPart.StirrupSchedule, 0);
                double tableTop = (options != null && !options.DrawBarSchedule)
                    ? tableMaxval
                    : barTableEnd - 1.1;
                BeamShopDrawSectionDetails.DrawStirrupScheduleTable(doc, LLabels, LBorders,
                    tableMinval, tableTop,
                    d.Stirrup, d.stirrupsNumber, options == null || options.WeightUnitKg);
            }
        }
        /// <summary>
        /// Draws stirrup ticks for each span's three shear zones, walking a running x from the
        /// first support's inner face (plus SpanShearX[i,1]) across the consecutive zones. Then
        /// SpanShearX[i,2] and the next support width are added before the next span.
        /// </summary>
        static void DrawShearElevation(IBeamShopDraw doc, BeamDesignerForm d, double startX, double startY, double zoome, double maxExtendS, bool thicknessLongitudinal = false)
        {
            double x = -d.SupportWeidth[1] / 2.0;
            for (int i = 1; i <= d.Spans; i++)
            {
                x = x + d.SupportWeidth[i] + d.SpanShearX[i, 1];
                for (int o = 1; o <= 3; o++)
                {
                    double zone = d.SpanShearDis[i, o];
                    // A zone of zero or negative length draws nothing and does not advance x.
                    if (zone <= 0) continue;
                    double lineCurrentX = x;
                    int reBarNo = 0;
                    if (o == 1) reBarNo = d.ShearBarsSuRGR[i];
                    if (o == 2) reBarNo = d.ShearBarsSpGR[i];
                    // Zone 3 reads the i+1 entries of its arrays, while zones 1 and 2 read entry
                    // i.
                    if (o == 3) reBarNo = d.ShearBarsSuLGR[i + 1];
                    string stirrupDesc = "";
                    for (int u = 1; u <= reBarNo; u++)
                    {
                        double spacing;
                        double diameter;
                        int count;
                        if (o == 1)
                        {
                            spacing = d.ShearBarsSuRDis[i, u] ;
                            diameter = d.ShearBarsSuRD[i, u];
                            count = d.ShearBarsSuRNo[i, u];
                        }
                        else if (o == 2)
                        {
                            spacing = d.ShearBarsSpDis[i, u];
                            diameter = d.ShearBarsSpD[i, u];
                            count = d.ShearBarsSpNo[i, u];
                        }
                        else
                        {
                            spacing = d.ShearBarsSuLDis[i + 1, u] ;
                            diameter = d.ShearBarsSuLD[i + 1, u];
                            count = d.ShearBarsSuLNo[i + 1, u];
                        }
                        // Groups are joined with " + ", e.g. "5C8/10 + 3C8/15"; the text is built
                        // even for a group whose spacing later skips its ticks.
                        if (u != reBarNo)
                            stirrupDesc += count + "C" + diameter + "/" + spacing + " + ";
                        else
                            stirrupDesc += count + "C" + diameter + "/" + spacing ;
                        // Spacing is divided by 100 to compare with the zone length in metres.
                        spacing = spacing / 100.0;

                        if (spacing <= 0) continue;
                        // The tick count is rounded up and the spacing evened out: a 1.0 zone at
                        // 0.15 gives 7 intervals of about 0.1429. Every group spreads over the
                        // whole zone from the same start.
                        int lines = Convert.ToInt32(Math.Ceiling((double)zone / spacing)) ;
                        if (lines < 1) lines = 1;
                        spacing = (double)zone / lines;
                        int w = 0;
                        // Zone 1 skips its end tick and zone 3 skips its start tick, while zone 2
                        // draws both ends, so each shared zone boundary gets one tick.
                        if (o == 1) lines = lines - 1;
                        if (o == 3) w = 1;
                        for (int q = w; q <= lines; q++)
                        {
                            double stX = (double)(startX + ((double)lineCurrentX + (q * spacing)) * zoome);
                            double stY1 = (double)(startY - d.SpanShearZ1[i, o] * zoome);
                            double stY2 = (double)(startY - d.SpanShearZ2[i, o] * zoome);
                            BeamAutocadDetailingThickness.DrawElevationStirrupTickDxf(doc, LShear,
                                BeamDxfDocument.ColorYellow, stX, stY1, stY2, diameter, (double)zoome, thicknessLongitudinal);
                        }
                    }
                    // Zone dimension line with the stirrup description and the zone length
                    double xl1 = (double)(startX + (double)lineCurrentX * zoome);
                    // Each zone's dimension line is drawn at the annotation height, from the zone
                    // start captured in xl1 to x after it is advanced by the zone length.
                    double yAnno = (double)(startY - BeamAutocadElevationDrawer.ShearAnnotationYFromSoffit(d) * zoome);

                    x += d.SpanShearDis[i, o];
                    double xl2 = (double)(startX + (double)x * zoome);
                    // Middle zones are yellow and the end zones cyan. The zone length is labelled
                    // rounded to 3 decimals, e.g. "1.25m".
                    int colD = o == 2 ? BeamDxfDocument.ColorYellow : BeamDxfDocument.ColorCyan;
                    doc.AddLine(LShear, colD, xl1, yAnno, xl2, yAnno);
                    if (!string.IsNullOrEmpty(stirrupDesc))
                        doc.AddText(LLabels, colD, stirrupDesc + "",
                            (xl1 + xl2) * 0.5 - 0.3, yAnno + 0.12, 0.11);
                    doc.AddText(LLabels, colD, Math.Round(d.SpanShearDis[i, o], 3).ToString(CultureInfo.InvariantCulture) + "m",
                        (xl1 + xl2) * 0.5 - 0.3, yAnno - 0.14, 0.11);
                }
                x = x + d.SpanShearX[i, 2];
            }
        }

        /// <summary>Which span window contains this section's global x.</summary>
        static int ResolveSpanAtX(BeamDesignerForm d, double lineXr)
        {
            // Span windows run between cumulative BeamLength values from support 1's centre. With
            // spans 5 and 4, x = 5 gives span 1, x = 7 gives span 2, x ≥ 9 gives span 2, and a
            // negative x falls back to 1.
            int fallback = 1;
            double maxX = 0;
            for (int i = 1; i <= d.Spans; i++) maxX += d.BeamLength[i];
            if (lineXr >= maxX) return d.Spans;

            double x1 = 0;
            double x2 = 0;
            for (int i = 1; i <= d.Spans; i++)
            {
                x2 += d.BeamLength[i];
                if (lineXr >= x1 && lineXr <= x2) return i;
                x1 += d.BeamLength[i];
            }
            return fallback;
        }

        /// <summary>1/2/3 = R / span / L shear zone in <paramref name="selectedSpan"/>, 0 = outside the shear zones.</summary>
        static int ResolveShearPartAtX(BeamDesignerForm d, int selectedSpan, double lineXr)
        {
            // Zone 1 starts at the span start plus half the left support plus SpanShearX. With a
            // 0.4 support, 0.1 offset and zones 1.0/2.5/1.0, x = 1.3 gives 1 (a shared bound goes
            // to the lower zone) and x = 0.2 gives 0.
            double x = 0;
            for (int i = 1; i < selectedSpan; i++) x += d.BeamLength[i];
            x = x + d.SupportWeidth[selectedSpan] / 2.0 + d.SpanShearX[selectedSpan, 1];
            double x2 = x;
            for (int o = 1; o <= 3; o++)
            {
                x2 = x2 + d.SpanShearDis[selectedSpan, o];
                if ((lineXr >= x) && (lineXr <= x2))
                    return o;
                x = x + d.SpanShearDis[selectedSpan, o];
            }
            return 0;
        }

        static string NormalizeSectionType(BeamDesignerForm d, int span)
        {
            // T, L and R are matched case-insensitively. Any other code with positive width and
            // height becomes "R". Otherwise the raw code, or "" for an out-of-range span, is
            // returned, which the caller skips.
            string raw = (d.SpanSEC != null && span >= 1 && span < d.SpanSEC.Length) ? d.SpanSEC[span] : null;
            if (string.Equals(raw, "T", StringComparison.OrdinalIgnoreCase)) return "T";
            if (string.Equals(raw, "L", StringComparison.OrdinalIgnoreCase)) return "L";
            if (string.Equals(raw, "R", StringComparison.OrdinalIgnoreCase)) return "R";
            if (d.SpanWidth != null && span >= 1 && span < d.SpanWidth.Length && d.SpanWidth[span] > 1e-6
                && d.SpanHeight != null && span < d.SpanHeight.Length && d.SpanHeight[span] > 1e-6)
                return "R";
            return raw ?? "";
        }

        /// <summary>T-section outline (flange and tapered web).</summary>
        static void DrawTeeSectionOutline(IBeamShopDraw doc, BeamDesignerForm d, int span, double secLeft, double secTop, double theScale)
        {
            // The eight vertices run from the flange's top-left corner clockwise, with the web
            // centred on bf/2. With bf 1.0, Tw 0.3 and TWB 0.25, the web spans 0.35–0.65 at the
            // flange and 0.375–0.625 at the bottom, times the scale.
            double bf = d.SpanBF[span];
            double Tf = d.SpanTF[span];
            double Tw = d.SpanTW[span];
            double TWB = d.SpanTWB[span];
            double h = d.SpanHeight[span];
            double secX = secLeft;
            // startSecX2 holds the section's top Y despite its name; the T outline takes its width
            // from SpanBF, not from the caller's layout width.
            double startSecX2 = secTop;
            double[] xs = new double[] {
                secX,
                secX + bf * theScale,
                secX + bf * theScale,
                secX + (bf / 2 + Tw / 2) * theScale,
                secX + (bf / 2 + TWB / 2) * theScale,
                secX + (bf / 2 - TWB / 2) * theScale,
                secX + (bf / 2 - Tw / 2) * theScale,
                secX,
            };
            double[] ys = new double[] {
                startSecX2,
                startSecX2,
                startSecX2 - Tf * theScale,
                startSecX2 - Tf * theScale,
                startSecX2 - h * theScale,
                startSecX2 - h * theScale,
                startSecX2 - Tf * theScale,
                startSecX2 - Tf * theScale,
            };
            var outline = new double[xs.Length * 2];
            for (int k = 0; k < xs.Length; k++) { outline[k * 2] = xs[k]; outline[k * 2 + 1] = ys[k]; }
            doc.AddLwPolyline(LSec, BeamDxfDocument.ColorGreen, outline, true);
        }

        /// <summary>Rounded hoop in DXF paper space (see BeamAutocadDetailingThickness).</summary>
        static void DrawSectionStirrup(IBeamShopDraw doc, Stirrups s,
            double secLeft, double secTop, double widthReal, double theScale, bool realisticThickness = false)
        {
            // At least four points are needed. A filled hoop is tried first when requested and the
            // target is a BeamDxfDocument; otherwise a rounded closed polyline with bulges, plus
            // up to two open polylines, is drawn. If that cannot be built, nothing is drawn.
            if (s == null || s.PointYR == null || s.PointZR == null || s.PointNumbers < 4)
                return;

            if (realisticThickness)
            {
                var dxf = doc as BeamDxfDocument;
                if (dxf != null && BeamAutocadDetailingThickness.TryDrawFilledStirrupDxf(dxf, LSec,
                    BeamDxfDocument.ColorYellow, BeamDxfDocument.ColorYellow, s, secLeft, widthReal, theScale, secTop))
                    return;
            }

            if (!BeamAutocadDetailingThickness.TryBuildRoundedStirrupLwPaper(s, secLeft, widthReal, theScale, secTop,
                out var vertsA, out var bulgesA, out var openA, out var openB))
                return;

            doc.AddLwPolyline(LSec, BeamDxfDocument.ColorYellow, vertsA, true, bulgesA);
            if (openA != null) doc.AddLwPolyline(LSec, BeamDxfDocument.ColorYellow, openA, false);
            if (openB != null) doc.AddLwPolyline(LSec, BeamDxfDocument.ColorYellow, openB, false);
        }

        static void CollectSectionStirrups(BeamDesignerForm d, int selectedSpan, int shearPart, List<int> stirrupIdx)
        {
            // Appends to the caller's list without clearing it; zone 0 adds nothing, which
            // triggers the caller's fallback to other zones.
            if (d == null || stirrupIdx == null || shearPart < 1) return;
            for (int st = 1; st <= d.stirrupsNumber; st++)
            {
                Stirrups s = d.Stirrup[st];
                if (s == null) continue;
                if (s.InSpan != selectedSpan || s.InGroup != shearPart) continue;
                if (s.PointYR == null || s.PointZR == null || s.PointNumbers < 4) continue;
                stirrupIdx.Add(st);
            }
        }

        /// <summary>Drops stirrups whose diameter, position and bounding size duplicate one already kept.</summary>
        static List<int> DistinctStirrupShapes(BeamDesignerForm d, List<int> indices)
        {
            // Builds a bounding box over at most the first four points (and at least point 1). The
            // key is diameter|InGroupSub|InNum|width|height, rounded to 3 decimals; the first
            // stirrup with each key is kept, in input order.
            var keep = new List<int>();
            if (d == null || indices == null) return keep;
            var seen = new HashSet<string>();
            for (int q = 0; q < indices.Count; q++)
            {
                int idx = indices[q];
                Stirrups st = d.Stirrup[idx];
                if (st == null || st.PointYR == null || st.PointZR == null) continue;
                double y0 = st.PointYR[1], y1 = st.PointYR[1], z0 = st.PointZR[1], z1 = st.PointZR[1];
                int n = Math.Min(4, Math.Max(1, st.PointNumbers));
                for (int i = 1; i <= n; i++)
                {
                    if (st.PointYR[i] < y0) y0 = st.PointYR[i];
                    if (st.PointYR[i] > y1) y1 = st.PointYR[i];
                    if (st.PointZR[i] < z0) z0 = st.PointZR[i];
                    if (st.PointZR[i] > z1) z1 = st.PointZR[i];
                }
                string key = st.Diameter + "|" + st.InGroupSub + "|" + st.InNum + "|" + Math.Round(y1 - y0, 3).ToString("0.###", CultureInfo.InvariantCulture)
                    + "|" + Math.Round(z1 - z0, 3).ToString("0.###", CultureInfo.InvariantCulture);
                if (!seen.Add(key)) continue;
                keep.Add(idx);
            }
            return keep;
        }

        static void DrawSupportBreak(IBeamShopDraw doc, double xLeft, double xRight, double yBottom)
        {
            // Inputs are already in drawing units. The symbol is a horizontal line reaching
            // armReach past each face, with a spike up and down at the centre.
            double widthM = xRight - xLeft;
            if (widthM < 1e-6) return;
            double midX = 0.5 * (xLeft + xRight);
            double half = 0.5 * widthM;
            // The sizes are clamped in absolute units. For a 0.4 width (half 0.2): armReach 0.12,
            // inner 0.09, depth 0.18. For a 0.1 width, inner would be 0.08 > 0.05, so it becomes
            // 0.0225.
            double armReach = Math.Max(0.12, Math.Min(half * 0.55, 0.45));
            double inner = Math.Max(0.08, Math.Min(half * 0.45, 0.35));
            if (inner > half - 1e-6) inner = half * 0.45;
            double depth = Math.Max(0.14, Math.Min(half * 0.9, 0.6));
            var verts = new double[] {
                xLeft - armReach, yBottom,
                midX - inner, yBottom,
                midX, yBottom + depth,
                midX, yBottom - depth,
                midX + inner, yBottom,
                xRight + armReach, yBottom
            };
            doc.AddLwPolyline(LBorders, BeamDxfDocument.ColorRed, verts, false);
        }

        static void DrawTitle(IBeamShopDraw doc, BeamDesignerForm d, BeamAutocadExportOptions options, double beamRightX, double topY)
        {
            // The box is 6.5 wide and 0.42 + 6 × 0.33 = 2.4 tall, placed one unit right of
            // beamRightX with its top at topY; both are unscaled metre values from DrawSheet.
            const double width = 6.5;
            double rowH = 0.42;
            double titleRowH = 0.33;
            double height = rowH + 6.0 * titleRowH;
            double left = beamRightX + 1.0;
            double top = topY;

            doc.AddLine(LTitle, BeamDxfDocument.ColorCyan, left, top, left + width, top);
            doc.AddLine(LTitle, BeamDxfDocument.ColorCyan, left, top - height, left + width, top - height);
            doc.AddLine(LTitle, BeamDxfDocument.ColorCyan, left, top, left, top - height);
            doc.AddLine(LTitle, BeamDxfDocument.ColorCyan, left + width, top, left + width, top - height);
            doc.AddLine(LTitle, BeamDxfDocument.ColorCyan, left, top - rowH, left + width, top - rowH);

            string project = options.ProjectName ?? "";
            string story = options.StoryName ?? "";
            string beam = !string.IsNullOrWhiteSpace(options.BeamName) ? options.BeamName : d.SelectedBeamDisplayName;
            // The beam name falls back to the designer's display name and the sheet to "S-01". The
            // scale row shows the raw SectionScale, e.g. "sec x4", even when it is not positive.
            string sheet = string.IsNullOrWhiteSpace(options.SheetNumber) ? "S-01" : options.SheetNumber;
            string scale = "sec x" + options.SectionScale.ToString("0.#", CultureInfo.InvariantCulture);
            string date = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

            doc.AddText(LTitle, BeamDxfDocument.ColorYellow, "AMS BEAM SHOP DRAWING", left + 0.14, top - rowH * 0.5, 0.16, 0.0, 0, 2);

            string[] labels = new[] { "Project", "Story", "Beam", "Scale", "Date", "Sheet" };
            string[] values = new[] { project, story, beam, scale, date, sheet };
            double y = top - rowH;
            // Each row draws its bottom rule and centres its label (at +0.12) and value (at +1.7)
            // vertically between the rules.
            for (int t = 0; t < 6; t++)
            {
                double lineY = y - titleRowH;
                doc.AddLine(LTitle, BeamDxfDocument.ColorCyan, left, lineY, left + width, lineY);
                double textY = (y + lineY) * 0.5;
                doc.AddText(LTitle, BeamDxfDocument.ColorCyan, labels[t] + ":", left + 0.12, textY, 0.12, 0.0, 0, 2);
                doc.AddText(LTitle, BeamDxfDocument.ColorYellow, values[t] ?? "", left + 1.7, textY, 0.12, 0.0, 0, 2);
                y = lineY;
            }
        }

        static void DrawNotes(IBeamShopDraw doc, BeamDesignerForm d, BeamAutocadExportOptions options, double minval, double topY)
        {
            double left = minval;
            // Cover values come from span 1 only and print as whole centimetres, e.g. 0.04 prints
            // "4". With no spans both show 0. The steel grade defaults to B500B.
            double top = topY - 0.12;
            double cover1 = d.Spans >= 1 ? d.SpanCoverTop[1] : 0;
            double cover2 = d.Spans >= 1 ? d.SpanCoverBottom[1] : 0;
            string grade = string.IsNullOrWhiteSpace(options.SteelGrade) ? "B500B" : options.SteelGrade;
            string[] lines = new[]
            {
                "GENERAL NOTES",
                "1. Lengths in metres (m); section dims in centimetres as noted.",
                "2. Concrete cover (typ.): top " + (cover1 * 100.0).ToString("0", CultureInfo.InvariantCulture) + " cm, bottom " + (cover2 * 100.0).ToString("0", CultureInfo.InvariantCulture) + " cm.",
                "3. Default steel grade: " + grade + ".",
                "4. Bar marks (#) match elevation detailing, sections, and BBS.",
                "5. Do not scale drawing; use written dimensions.",
            };
            // Lines step down 0.28; the heading is 0.14 high and the rest 0.11.
            for (int i = 0; i < lines.Length; i++)
                doc.AddText(LNotes, BeamDxfDocument.ColorCyan, lines[i], left, top - i * 0.28, i == 0 ? 0.14 : 0.11);
        }

        static BeamAutocadExportOptions CloneOptions(BeamAutocadExportOptions o)
        {
            // Layers are cloned, or set to defaults when null, so per-sheet changes stay separate.
            // SaveAsDxf is forced on, and properties not assigned here keep whatever a new
            // instance starts with.
            return new BeamAutocadExportOptions
            {
                SectionScale = o.SectionScale,
                DrawTitleBlock = o.DrawTitleBlock,
                DrawBarSchedule = o.DrawBarSchedule,
                DrawStirrupSchedule = o.DrawStirrupSchedule,
                DrawSections = o.DrawSections,
                DrawElevation = o.DrawElevation,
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
                SaveAsDxf = true,
            };
        }

        static string SuggestProjectName()
        {
            // Uses the current project file name without its extension, e.g. "Tower.ams" gives
            // "Tower"; an empty name or a path error gives "".
            try
            {
                if (!string.IsNullOrWhiteSpace(Myglobals.TheFileName)) return Path.GetFileNameWithoutExtension(Myglobals.TheFileName);
            }
            catch { }
            return "";
        }
    }
}
