/*
 * Builds a project-wide beam design summary without drawing anything. For each beam it runs a
 * ForBeamDesigner and reads its per-span results. It folds the spans into one
 * BeamDesignProjectSummaryRow of maxima and pass/fail flags, covering flexure, shear and torsion,
 * deflection, crack width, seismic stirrup spacing and development length. The static class
 * returns the rows and can write them as CSV or SpreadsheetML text. BeamDesignProjectSummaryForm
 * recomputes the rows when it is shown or refreshed, lists them in a colour-coded grid and saves
 * the last computed rows through either exporter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// ملخص تصميم الجوائز في المشروع كله.
    /// يحسب (As, Vu, Tu, δ، شق، Ld) لكل جائز دون رسم.
    /// </summary>
    public static class BeamDesignProjectSummary
    {
        /// <summary>
        /// Returns one row per beam index from 1 to Jaez.Number inclusive, skipping null beams and
        /// beams with no spans. The list is empty when the main form can't be found or when both
        /// analysis flags are zero. The optional progress callback gets a message such as "3 / 12 ·
        /// B3" before each beam is evaluated.
        /// </summary>
        public static List<BeamDesignProjectSummaryRow> Build(Action<string> progress)
        {
            List<BeamDesignProjectSummaryRow> rows = new List<BeamDesignProjectSummaryRow>();
            Form mainForm = MainForm.TryGetMainForm();
            MainForm main = mainForm as MainForm;
            if (main == null)
            {
                return rows;
            }

            if (Myglobals.IfAnalysis == 0 && Myglobals.IfAnalysisBeam == 0)
            {
                return rows;
            }

            for (int ji = 1; ji <= Jaez.Number; ji++)
            {
                JaezElements jz = main.JaezElement[ji];
                if (jz == null || jz.SpanNumber < 1)
                {
                    continue;
                }

                if (progress != null)
                {
                    progress(ji + " / " + Jaez.Number + " · " + (jz.Name ?? ("B" + ji)));
                }

                // A failing beam is caught here so the rest of the project is still evaluated. It
                // becomes an "ERR: …" row with every check flag false. The form counts only "NG"
                // rows as needing review, so ERR rows are not counted there.
                try
                {
                    rows.Add(EvaluateOne(ji, jz));
                }
                catch (Exception ex)
                {
                    rows.Add(new BeamDesignProjectSummaryRow
                    {
                        JaezIndex = ji,
                        BeamName = string.IsNullOrEmpty(jz.Name) ? ("B" + ji) : jz.Name,
                        Spans = jz.SpanNumber,
                        Designed = false,
                        FlexOk = false,
                        ShearOk = false,
                        DeflOk = false,
                        CrackOk = false,
                        SeismicOk = false,
                        Status = "ERR: " + ex.Message
                    });
                }
            }

            return rows;
        }

        /// <summary>
        /// The designer is configured first, then CalculateValues and CalculateReinforcement run in
        /// that order. The per-span arrays are read only after both calls. Each span's values are
        /// folded into running maxima and AND-ed flags. Serviceability flags only count when at
        /// least one span actually reached the serviceability checks.
        /// </summary>
        private static BeamDesignProjectSummaryRow EvaluateOne(int ji, JaezElements jz)
        {
            BeamDesignProjectSummaryRow row = new BeamDesignProjectSummaryRow();
            row.JaezIndex = ji;
            row.BeamName = string.IsNullOrEmpty(jz.Name) ? ("B" + ji) : jz.Name;
            row.Spans = jz.SpanNumber;
            row.StoryName = ProjectBarScheduleBuilder.TryResolveStoryName(jz);

            ForBeamDesigner db = new ForBeamDesigner();
            db.OrderBeams(ji);
            db.PatternOrCompination = 2;
            db.SelectedLoadPattern = 0;
            db.SelectedLoadCompination = 0;
            db.CalculateValues();
            db.CalculateReinforcement(ji, 0);

            double maxAsReqTop = 0, maxAsReqBot = 0, maxAsProvTop = 0, maxAsProvBot = 0;
            double maxUtilTop = 0, maxUtilBot = 0, maxVu = 0, maxTu = 0, maxAl = 0;
            double maxDeltaLt = 0, maxCrack = 0, maxLd = 0;
            bool flexOk = true, shearOk = true, deflOk = true, crackOk = true, seismicOk = true;
            bool anySpan = false;
            bool anyServiceability = false;

            for (int i = 1; i <= jz.SpanNumber; i++)
            {
                anySpan = true;
                // The MomentUpSp and MomentDnSp entries are used as required top and bottom steel.
                // They are compared with provided area and stored as MaxAsReq. A negative entry
                // marks the beam as failing flexure, and a negative ShearSp entry marks it as
                // failing shear.
                double mu = Safe(db.MomentUpSp, i);
                double md = Safe(db.MomentDnSp, i);
                double vu = Safe(db.ShearSp, i);
                double provT = SpanAs(jz, i, true);
                double provB = SpanAs(jz, i, false);

                if (mu < 0 || md < 0) flexOk = false;
                if (vu < 0) shearOk = false;

                if (mu > maxAsReqTop) maxAsReqTop = mu;
                if (md > maxAsReqBot) maxAsReqBot = md;
                if (provT > maxAsProvTop) maxAsProvTop = provT;
                if (provB > maxAsProvBot) maxAsProvBot = provB;

                // The provided area is floored at 1e-6 so the call never receives zero when a face
                // has no bars. A utilization of 900 or more is not allowed to set the maximum, so
                // an empty face cannot dominate the column.
                double utilT = BeamDesignCalcMemo.Utilization(mu, Math.Max(provT, 1e-6));
                double utilB = BeamDesignCalcMemo.Utilization(md, Math.Max(provB, 1e-6));
                if (mu > 0 && utilT > maxUtilTop && utilT < 900) maxUtilTop = utilT;
                if (md > 0 && utilB > maxUtilBot && utilB < 900) maxUtilBot = utilB;
                // Provided steel may fall short of required steel by up to 0.5 before flexure
                // fails. For example, provided 402 against required 402.4 passes, while required
                // 403 fails.
                if (mu >= 0 && provT + 0.5 < mu) flexOk = false;
                if (md >= 0 && provB + 0.5 < md) flexOk = false;

                // The ShearSpVal and TorsionSpVal entries are divided by 1000 before being
                // compared, giving the figures stored in MaxVuKN and MaxTuKNm. The TorsionAlSp
                // value is kept as read.
                double vuKN = Safe(db.ShearSpVal, i) / 1000.0;
                if (vuKN > maxVu) maxVu = vuKN;
                double tuKN = Safe(db.TorsionSpVal, i) / 1000.0;
                if (tuKN > maxTu) maxTu = tuKN;
                if (Safe(db.TorsionAlSp, i) > maxAl) maxAl = Safe(db.TorsionAlSp, i);

                EvaluateServiceabilitySpan(jz, db, i, provT, provB,
                    ref maxDeltaLt, ref maxCrack, ref maxLd,
                    ref deflOk, ref crackOk, ref seismicOk, ref anyServiceability);
            }

            row.Designed = anySpan;
            row.MaxAsReqTop = maxAsReqTop;
            row.MaxAsReqBot = maxAsReqBot;
            row.MaxAsProvTop = maxAsProvTop;
            row.MaxAsProvBot = maxAsProvBot;
            row.MaxUtilTop = maxUtilTop;
            row.MaxUtilBot = maxUtilBot;
            row.MaxVuKN = maxVu;
            row.MaxTuKNm = maxTu;
            row.MaxAl = maxAl;
            row.MaxDeltaLtMm = maxDeltaLt;
            row.MaxCrackWmm = maxCrack;
            row.MaxLdMm = maxLd;
            row.FlexOk = flexOk;
            row.ShearOk = shearOk;
            // If no span got past the guards in EvaluateServiceabilitySpan, the deflection, crack
            // and seismic checks report OK rather than failing by default.
            row.DeflOk = (!anyServiceability) || deflOk;
            row.CrackOk = (!anyServiceability) || crackOk;
            row.SeismicOk = (!anyServiceability) || seismicOk;
            row.Status = BuildStatus(anySpan, flexOk, shearOk, row.DeflOk, row.CrackOk, row.SeismicOk);
            return row;
        }

        /// <summary>تحقق δ و w_max و إجهاد سحب الفولاذ لكل فتحة.</summary>
        private static void EvaluateServiceabilitySpan(
            JaezElements jz, ForBeamDesigner calc, int span,
            double provT, double provB,
            ref double maxDeltaLt, ref double maxCrack, ref double maxLd,
            ref bool deflOk, ref bool crackOk, ref bool seismicOk, ref bool anySvc)
        {
            // Span length is multiplied by 1000 into millimetres. Any indexing error leaves it at
            // 0, and spans shorter than 50 mm are skipped without touching any flag.
            double lMm = 0;
            try { lMm = jz.SpanLength[span] * 1000.0; } catch { }
            if (lMm < 50) { return; }

            // These are the fallbacks when data is missing: 40 mm covers, fc 25 MPa and fy 400
            // MPa. fy is never overridden below. fc is replaced only by a stored material value
            // above 1.
            double bMm = 0, hMm = 0, coverBot = 40, coverTop = 40, fcMPa = 25, fyMPa = 400;
            int secIx = 0;
            try { secIx = jz.SpanSection[span]; } catch { }
            MIBEZO.Classes.StructuralSection sec;
            if (MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(secIx, out sec) && sec != null)
            {
                hMm = sec.D * 1000.0;
                bMm = sec.B * 1000.0;
                // A section whose D converts to under 1 mm takes its height from HT instead.
                if (hMm < 1) hMm = sec.HT * 1000.0;
                MIBEZO.Classes.StructuralMaterial mat;
                if (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(sec.Material, out mat)
                    && mat != null && mat.fc > 1) fcMPa = mat.fc;
            }
            try
            {
                coverBot = jz.SpanCoverBottom[span] * 1000.0;
                coverTop = jz.SpanCoverTop[span] * 1000.0;
            }
            catch { }
            // Covers that are missing, zero or negative fall back to 40 mm. After that, sections
            // under 50 mm high or 20 mm wide are skipped.
            if (coverBot < 1) coverBot = 40;
            if (coverTop < 1) coverTop = 40;
            if (hMm < 50 || bMm < 20) { return; }

            // The governing service moment is the larger absolute value of the positive and
            // negative design moments. anySvc is set only after this non-zero check, so skipped
            // spans leave the serviceability flags as they are.
            double mMom = Math.Max(Math.Abs(Safe(calc.DesignMPosSp, span)), Math.Abs(Safe(calc.DesignMNegSp, span)));
            if (mMom < 1e-6) { return; }
            anySvc = true;

            // Steel for the serviceability checks is the larger of the placed bar area and the
            // required area, so an under-reinforced span is still checked with at least the
            // required steel.
            double asBot = Math.Max(provB, Safe(calc.MomentDnSp, span));
            double asTop = Math.Max(provT, Safe(calc.MomentUpSp, span));

            // — الترخيم الآني —
            AmsLiveBeamDeflectionResult def = AmsLiveBeamServiceability.InstantDeflection(
                new AmsLiveBeamDeflectionInput
                {
                    SpanMm = lMm, MomentKNm = mMom, HeightMm = hMm, WidthMm = bMm,
                    CoverBotMm = coverBot, AsBotMm2 = asBot > 0 ? asBot : (0.01 * bMm * (hMm - coverBot)),
                    FcMPa = fcMPa, LimitRatio = 250.0
                });
            if (def.Computed)
            {
                // The instant deflection is scaled by a multiplier built from the top steel, the
                // width and an effective depth floored at 50 mm. The span fails if the instant
                // check fails, or if the scaled deflection exceeds the returned limit by more than
                // 1e-6.
                double lam = AmsLiveBeamServiceability.LongTermMultiplier(
                    asTop, bMm, Math.Max(50, hMm - coverBot), 2.0, 0.5);
                double dlt = def.DeltaMm * lam;
                if (dlt > maxDeltaLt) maxDeltaLt = dlt;
                if (!def.Ok || dlt > def.LimitMm + 1e-6) deflOk = false;
            }

            // — الشق w ≤ 0.3 mm —
            AmsLiveBeamCrackResult crack = AmsLiveBeamServiceability.CrackWidth(
                new AmsLiveBeamCrackInput
                {
                    WidthMm = bMm, CoverBotMm = coverBot,
                    AsBotMm2 = asBot > 0 ? asBot : 500,
                    BarDiamMm = MaxBarDiam(jz, span, false), BarCount = 0,
                    MomentKNm = mMom, HeightMm = hMm, FyMPa = fyMPa, EsMPa = 200000,
                    WmaxMm = 0.3
                });
            if (crack.Computed)
            {
                if (crack.Wmm > maxCrack) maxCrack = crack.Wmm;
                if (!crack.Ok) crackOk = false;
            }

            // — تباعد الأساور عند المفاصل البلاستيكية (150 mm افتراضياً) —
            double provSpacingCm = MinStirrupSpacingCm(jz, span);
            // Stirrup spacing is stored in centimetres, so it is multiplied by 10. With no
            // positive spacing the check assumes 150 mm. The longitudinal diameter is the largest
            // of the top and bottom bars, defaulting to 14 mm, and the stirrup diameter passed
            // here is fixed at 8 mm.
            double provSpacingMm = provSpacingCm > 0 ? provSpacingCm * 10.0 : 150;
            double dbLong = Math.Max(MaxBarDiam(jz, span, true), MaxBarDiam(jz, span, false));
            if (dbLong < 1) dbLong = 14;
            AmsLiveBeamSeismicStirrupResult sz = AmsLiveBeamServiceability.SeismicStirrupSpacing(
                new AmsLiveBeamSeismicStirrupInput
                {
                    HeightMm = hMm, CoverTopMm = coverTop, LongBarDiamMm = dbLong,
                    StirrupDiamMm = 8, ProvidedSpacingMm = provSpacingMm, InPlasticHingeZone = true
                });
            if (sz.Computed && !sz.Ok) seismicOk = false;

            // — Ld لكل فتحة (علوي / سفلي) —
            int nTop = CountBars(jz, span, true);
            int nBot = CountBars(jz, span, false);
            // Clear spacing between bars is the cover-to-cover width shared over n−1 gaps minus
            // one bar diameter, never less than one diameter. For b = 300, cover 40, three bars
            // and db 16: 220 / 2 − 16 = 94 mm. With zero or one bar it is simply db.
            double cNetTop = nTop > 1 ? Math.Max(dbLong, (bMm - 2 * coverTop) / (nTop - 1) - dbLong) : dbLong;
            double cNetBot = nBot > 1 ? Math.Max(dbLong, (bMm - 2 * coverBot) / (nBot - 1) - dbLong) : dbLong;
            double dbSt = MaxStirrupDiam(jz, span);
            if (dbSt < 1) dbSt = 8;
            // The stirrup diameter defaults to 8 mm when no stirrup groups are recorded. The
            // transverse index gets the spacing in millimetres, the value 2 and a bar count of at
            // least 1.
            double ktrTop = AmsLiveBeamServiceability.TransverseIndexKtrMm(dbSt, provSpacingMm, 2, Math.Max(1, nTop));
            double ktrBot = AmsLiveBeamServiceability.TransverseIndexKtrMm(dbSt, provSpacingMm, 2, Math.Max(1, nBot));
            AmsLiveBeamServiceability.AmsLiveBeamLdResult ldTop = AmsLiveBeamServiceability.DevelopmentLengthDetailed(
                new AmsLiveBeamServiceability.AmsLiveBeamLdInput
                {
                    FyMPa = fyMPa, FcMPa = fcMPa, BarDiamMm = dbLong, TopBar = true,
                    ClearCoverMm = coverTop, ClearSpacingMm = cNetTop, KtrMm = ktrTop
                });
            AmsLiveBeamServiceability.AmsLiveBeamLdResult ldBot = AmsLiveBeamServiceability.DevelopmentLengthDetailed(
                new AmsLiveBeamServiceability.AmsLiveBeamLdInput
                {
                    FyMPa = fyMPa, FcMPa = fcMPa, BarDiamMm = dbLong, TopBar = false,
                    ClearCoverMm = coverBot, ClearSpacingMm = cNetBot, KtrMm = ktrBot
                });
            // Only the larger of the top and bottom development lengths is kept as a maximum. Ld
            // sets no pass/fail flag.
            double ldMax = Math.Max(ldTop.LdMm, ldBot.LdMm);
            if (ldMax > maxLd) maxLd = ldMax;
        }

        /// <summary>
        /// Sums the bar counts over groups 1..g of the chosen face. Zero groups give 0.
        /// </summary>
        private static int CountBars(JaezElements jz, int span, bool top)
        {
            int g = top ? jz.BarsSpUpGR[span] : jz.BarsSpDnGR[span];
            int n = 0;
            for (int j = 1; j <= g; j++)
            {
                n += top ? jz.BarsSpUpNo[span, j] : jz.BarsSpDnNo[span, j];
            }
            return n;
        }

        /// <summary>
        /// Returns the largest stirrup diameter over the span's shear-bar groups, or 0 when there
        /// are none.
        /// </summary>
        private static double MaxStirrupDiam(JaezElements jz, int span)
        {
            int g = jz.ShearBarsSpGR[span];
            double m = 0;
            for (int j = 1; j <= g; j++)
            {
                int d = jz.ShearBarsSpD[span, j];
                if (d > m) m = d;
            }
            return m;
        }

        /// <summary>
        /// Returns "—" when the beam had no spans and "OK" when every flag holds. Otherwise it
        /// joins the failed checks, for example "NG flex+defl". The form's colouring and review
        /// count depend on the "NG" prefix.
        /// </summary>
        private static string BuildStatus(bool any, bool flexOk, bool shearOk, bool deflOk, bool crackOk, bool seismicOk)
        {
            if (!any) return "—";
            List<string> ng = new List<string>();
            if (!flexOk) ng.Add("flex");
            if (!shearOk) ng.Add("shear/VT");
            if (!deflOk) ng.Add("defl");
            if (!crackOk) ng.Add("crack");
            if (!seismicOk) ng.Add("seis");
            if (ng.Count == 0) return "OK";
            return "NG " + string.Join("+", ng.ToArray());
        }

        /// <summary>
        /// Returns the largest bar diameter on the chosen face, or 0 with no groups. Callers
        /// substitute defaults for 0.
        /// </summary>
        private static double MaxBarDiam(JaezElements jz, int span, bool top)
        {
            int g = top ? jz.BarsSpUpGR[span] : jz.BarsSpDnGR[span];
            double m = 0;
            for (int j = 1; j <= g; j++)
            {
                int d = top ? jz.BarsSpUpD[span, j] : jz.BarsSpDnD[span, j];
                if (d > m) m = d;
            }
            return m;
        }

        /// <summary>
        /// Returns the smallest positive spacing over the span's stirrup groups. Zero and negative
        /// entries are ignored, and 0 means no usable spacing was found.
        /// </summary>
        private static double MinStirrupSpacingCm(JaezElements jz, int span)
        {
            int g = jz.ShearBarsSpGR[span];
            double best = 0;
            for (int j = 1; j <= g; j++)
            {
                int sp = jz.ShearBarsSpDis[span, j];
                if (sp <= 0) continue;
                if (best <= 0 || sp < best) best = sp;
            }
            return best;
        }

        /// <summary>
        /// Provided area is the sum of n·π·d²/4 over groups that have both a positive count and a
        /// positive diameter. For example, three 16 mm bars give 3 × 201.06 ≈ 603 mm².
        /// </summary>
        private static double SpanAs(JaezElements jz, int span, bool top)
        {
            int g = top ? jz.BarsSpUpGR[span] : jz.BarsSpDnGR[span];
            double a = 0;
            for (int j = 1; j <= g; j++)
            {
                int n = top ? jz.BarsSpUpNo[span, j] : jz.BarsSpDnNo[span, j];
                int d = top ? jz.BarsSpUpD[span, j] : jz.BarsSpDnD[span, j];
                if (n > 0 && d > 0)
                {
                    a += n * Math.PI * d * d / 4.0;
                }
            }
            return a;
        }

        /// <summary>
        /// Returns 0 for a null array or an out-of-range index, so a missing designer result reads
        /// as zero rather than throwing.
        /// </summary>
        private static double Safe(double[] a, int i)
        {
            if (a == null || i < 0 || i >= a.Length)
            {
                return 0;
            }

            return a[i];
        }

        /// <summary>
        /// The header lists 17 columns, and the append chain below writes the same fields in the
        /// same order. Utilizations are written as percentages. A null list still yields the header
        /// line.
        /// </summary>
        public static string ToCsv(List<BeamDesignProjectSummaryRow> rows)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Jaez,Name,Story,Spans,AsReqTop,AsProvTop,UtilTop%,AsReqBot,AsProvBot,UtilBot%,Vu_kN,Tu_kNm,Al_mm2,DeltaLt_mm,Crack_mm,Ld_mm,Status");
            if (rows == null)
            {
                return sb.ToString();
            }

            for (int i = 0; i < rows.Count; i++)
            {
                BeamDesignProjectSummaryRow r = rows[i];
                sb.Append(r.JaezIndex).Append(',')
                    .Append(Csv(r.BeamName)).Append(',')
                    .Append(Csv(r.StoryName)).Append(',')
                    .Append(r.Spans).Append(',')
                    .Append(r.MaxAsReqTop.ToString("0")).Append(',')
                    .Append(r.MaxAsProvTop.ToString("0")).Append(',')
                    .Append((r.MaxUtilTop * 100.0).ToString("0")).Append(',')
                    .Append(r.MaxAsReqBot.ToString("0")).Append(',')
                    .Append(r.MaxAsProvBot.ToString("0")).Append(',')
                    .Append((r.MaxUtilBot * 100.0).ToString("0")).Append(',')
                    .Append(r.MaxVuKN.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)).Append(',')
                    .Append(r.MaxTuKNm.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)).Append(',')
                    .Append(r.MaxAl.ToString("0")).Append(',')
                    .Append(r.MaxDeltaLtMm.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)).Append(',')
                    .Append(r.MaxCrackWmm.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture)).Append(',')
                    .Append(r.MaxLdMm.ToString("0")).Append(',')
                    .Append(Csv(r.Status)).AppendLine();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Fields containing a comma, quote or newline are wrapped in quotes with inner quotes
        /// doubled. For example, a"b becomes "a""b". Null and empty give an empty field.
        /// </summary>
        internal static string Csv(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return "";
            }

            if (s.IndexOfAny(new char[] { ',', '"', '\n' }) >= 0)
            {
                return "\"" + s.Replace("\"", "\"\"") + "\"";
            }

            return s;
        }

        /// <summary>SpreadsheetML 2003.</summary>
        public static string ToExcelXml(List<BeamDesignProjectSummaryRow> rows)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\"?>");
            sb.AppendLine("<?mso-application progid=\"Excel.Sheet\"?>");
            sb.AppendLine("<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\"");
            sb.AppendLine(" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\">");
            sb.AppendLine("<Worksheet ss:Name=\"BeamDesign\"><Table>");
            string[] hdr = { "Jaez", "Name", "Story", "Spans", "AsReqTop", "AsProvTop", "UtilTop%",
                             "AsReqBot", "AsProvBot", "UtilBot%", "Vu_kN", "Tu_kNm", "Al_mm2",
                             "DeltaLt_mm", "Crack_mm", "Ld_mm", "Status" };
            sb.Append("<Row>");
            for (int i = 0; i < hdr.Length; i++)
            {
                sb.Append("<Cell><Data ss:Type=\"String\">").Append(Xml(hdr[i])).Append("</Data></Cell>");
            }

            sb.AppendLine("</Row>");
            if (rows != null)
            {
                for (int r = 0; r < rows.Count; r++)
                {
                    BeamDesignProjectSummaryRow x = rows[r];
                    sb.Append("<Row>");
                    CellN(sb, x.JaezIndex);
                    CellS(sb, x.BeamName);
                    CellS(sb, x.StoryName);
                    CellN(sb, x.Spans);
                    CellN(sb, x.MaxAsReqTop);
                    CellN(sb, x.MaxAsProvTop);
                    CellN(sb, x.MaxUtilTop * 100.0);
                    CellN(sb, x.MaxAsReqBot);
                    CellN(sb, x.MaxAsProvBot);
                    CellN(sb, x.MaxUtilBot * 100.0);
                    CellN(sb, x.MaxVuKN);
                    CellN(sb, x.MaxTuKNm);
                    CellN(sb, x.MaxAl);
                    CellN(sb, x.MaxDeltaLtMm);
                    CellN(sb, x.MaxCrackWmm);
                    CellN(sb, x.MaxLdMm);
                    CellS(sb, x.Status);
                    sb.AppendLine("</Row>");
                }
            }

            sb.AppendLine("</Table></Worksheet></Workbook>");
            return sb.ToString();
        }

        /// <summary>
        /// Invariant formatting keeps a dot as the decimal separator, which the Number cell type
        /// expects regardless of the user's culture.
        /// </summary>
        private static void CellN(StringBuilder sb, double v)
        {
            sb.Append("<Cell><Data ss:Type=\"Number\">")
                .Append(v.ToString(System.Globalization.CultureInfo.InvariantCulture))
                .Append("</Data></Cell>");
        }

        private static void CellS(StringBuilder sb, string s)
        {
            sb.Append("<Cell><Data ss:Type=\"String\">").Append(Xml(s)).Append("</Data></Cell>");
        }

        /// <summary>
        /// The ampersand is replaced first so the entities added by the later replacements are not
        /// escaped a second time.
        /// </summary>
        private static string Xml(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }
    }

    /// <summary>نافذة ملخص التصميم للمشروع كله.</summary>
    public sealed class BeamDesignProjectSummaryForm : Form
    {
        /// <summary>
        /// The grid and buttons are built once in the constructor. _rows holds the most recent
        /// Build result, which both exports read.
        /// </summary>
        private readonly DataGridView _grid;
        private readonly Label _status;
        private readonly Button _btnRefresh;
        private readonly Button _btnCsv;
        private readonly Button _btnExcel;
        private readonly Button _btnClose;
        private List<BeamDesignProjectSummaryRow> _rows = new List<BeamDesignProjectSummaryRow>();

        public BeamDesignProjectSummaryForm()
        {
            // TheLanguage 1 and 2 select the Arabic and Cyrillic titles. Any other value gives
            // English.
            Text = Myglobals.TheLanguage == 1
                ? ("ملخص تصميم كل الجوائز — " + SyrianArabBeamCodeProfile.ShortLabel(1))
                : (Myglobals.TheLanguage == 2
                    ? ("Сводка балок — " + SyrianArabBeamCodeProfile.ShortLabel(2))
                    : ("All beams design summary — " + SyrianArabBeamCodeProfile.ShortLabel(0)));
            StartPosition = FormStartPosition.CenterScreen;
            Size = new Size(1100, 560);
            MinimumSize = new Size(800, 400);

            _status = new Label
            {
                Dock = DockStyle.Bottom,
                Height = 22,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(8, 0, 0, 0)
            };

            Panel bar = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 48,
                Padding = new Padding(8)
            };

            _btnClose = new Button { Text = Myglobals.TheLanguage == 1 ? "إغلاق" : "Close", Width = 100, Height = 28 };
            _btnClose.Click += (s, e) => Close();
            _btnCsv = new Button { Text = Myglobals.TheLanguage == 1 ? "تصدير CSV…" : "Export CSV…", Width = 120, Height = 28 };
            _btnCsv.Click += (s, e) => ExportCsv();
            _btnExcel = new Button { Text = Myglobals.TheLanguage == 1 ? "تصدير Excel…" : "Export Excel…", Width = 120, Height = 28 };
            _btnExcel.Click += (s, e) => ExportExcel();
            _btnRefresh = new Button { Text = Myglobals.TheLanguage == 1 ? "تحديث التصميم" : "Refresh design", Width = 130, Height = 28 };
            _btnRefresh.Click += (s, e) => RefreshData();

            // The buttons are positioned by fixed Left offsets inside the bar rather than by
            // docking.
            bar.Controls.Add(_btnClose);
            bar.Controls.Add(_btnCsv);
            bar.Controls.Add(_btnExcel);
            bar.Controls.Add(_btnRefresh);
            _btnClose.Left = 8;
            _btnCsv.Left = 120;
            _btnExcel.Left = 250;
            _btnRefresh.Left = 380;
            _btnClose.Top = _btnCsv.Top = _btnExcel.Top = _btnRefresh.Top = 10;

            _grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                BackgroundColor = Color.White,
                RowHeadersVisible = false
            };

            // WinForms docks the last-added controls first. That puts _status at the very bottom
            // and the button bar above it, and lets the grid, added first, fill what remains.
            Controls.Add(_grid);
            Controls.Add(bar);
            Controls.Add(_status);

            // The data is computed on Shown rather than in the constructor, so the window is
            // visible while the progress text updates.
            Shown += (s, e) => RefreshData();
        }

        /// <summary>
        /// Recomputes every beam on the UI thread. DoEvents after each label change lets the status
        /// text repaint between beams. The final status line counts rows whose status starts with
        /// "NG".
        /// </summary>
        private void RefreshData()
        {
            _status.Text = Myglobals.TheLanguage == 1 ? "جاري الحساب…" : "Computing…";
            Application.DoEvents();
            _rows = BeamDesignProjectSummary.Build(delegate (string msg) { _status.Text = msg; Application.DoEvents(); });
            FillGrid();
            int bad = 0;
            for (int i = 0; i < _rows.Count; i++) if (_rows[i].Status != null && _rows[i].Status.StartsWith("NG", StringComparison.Ordinal)) bad++;
            _status.Text = Myglobals.TheLanguage == 1
                ? string.Format("جوائز: {0} · تحتاج مراجعة: {1} · {2}", _rows.Count, bad, "SAC-RC-6-2024")
                : string.Format("Beams: {0} · need review: {1} · {2}", _rows.Count, bad, "SAC-RC-6-2024");
        }

        /// <summary>
        /// Columns are rebuilt on every refresh. The grid shows utilization percentages instead of
        /// the steel areas that the exports include. Rows are tinted red for "NG", green for "OK",
        /// and left uncoloured for "ERR" or "—".
        /// </summary>
        private void FillGrid()
        {
            _grid.Columns.Clear();
            _grid.Rows.Clear();
            string[] cols = Myglobals.TheLanguage == 1
                ? new[] { "#", "الاسم", "طابق", "فتحات", "As↑%", "As↓%", "Vu", "Tu", "Al", "δ_lt", "شق", "Ld", "الحالة" }
                : new[] { "#", "Name", "Story", "Spans", "Util↑%", "Util↓%", "Vu", "Tu", "Al", "δ_lt", "crack", "Ld", "Status" };
            for (int i = 0; i < cols.Length; i++) _grid.Columns.Add("c" + i, cols[i]);

            for (int i = 0; i < _rows.Count; i++)
            {
                BeamDesignProjectSummaryRow r = _rows[i];
                int ri = _grid.Rows.Add(
                    r.JaezIndex, r.BeamName, r.StoryName, r.Spans,
                    (r.MaxUtilTop * 100.0).ToString("0"),
                    (r.MaxUtilBot * 100.0).ToString("0"),
                    r.MaxVuKN.ToString("0.#"),
                    r.MaxTuKNm.ToString("0.##"),
                    r.MaxAl.ToString("0"),
                    r.MaxDeltaLtMm.ToString("0.#"),
                    r.MaxCrackWmm.ToString("0.##"),
                    r.MaxLdMm.ToString("0"),
                    r.Status);
                if (r.Status != null && r.Status.StartsWith("NG", StringComparison.Ordinal))
                {
                    _grid.Rows[ri].DefaultCellStyle.BackColor = Color.FromArgb(255, 220, 220);
                }
                else if (r.Status == "OK")
                {
                    _grid.Rows[ri].DefaultCellStyle.BackColor = Color.FromArgb(220, 245, 220);
                }
            }
        }

        /// <summary>
        /// Writes the CSV of the last computed rows as UTF-8 and shows the saved path in the status
        /// bar. Cancelling the dialog writes nothing.
        /// </summary>
        private void ExportCsv()
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = "CSV (*.csv)|*.csv";
                dlg.FileName = "beam-design-summary.csv";
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                File.WriteAllText(dlg.FileName, BeamDesignProjectSummary.ToCsv(_rows), Encoding.UTF8);
                _status.Text = dlg.FileName;
            }
        }

        /// <summary>
        /// Saves the SpreadsheetML text under an .xls name as UTF-8.
        /// </summary>
        private void ExportExcel()
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = "Excel XML (*.xls)|*.xls";
                dlg.FileName = "beam-design-summary.xls";
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                File.WriteAllText(dlg.FileName, BeamDesignProjectSummary.ToExcelXml(_rows), Encoding.UTF8);
                _status.Text = dlg.FileName;
            }
        }

        /// <summary>
        /// Reuses the first open, undisposed summary window and recomputes its data. Otherwise it
        /// opens a new modeless window owned by owner.
        /// </summary>
        public static void ShowOrFocus(IWin32Window owner)
        {
            foreach (Form f in Application.OpenForms)
            {
                BeamDesignProjectSummaryForm s = f as BeamDesignProjectSummaryForm;
                if (s != null && !s.IsDisposed)
                {
                    s.BringToFront();
                    s.RefreshData();
                    return;
                }
            }

            BeamDesignProjectSummaryForm fresh = new BeamDesignProjectSummaryForm();
            fresh.Show(owner);
        }
    }
}
