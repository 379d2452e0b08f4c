/*
 * Builds a calculation memo for a continuous reinforced concrete beam from the arrays held by a
 * beam designer form, then renders that memo as text lines. Build first copies the code-profile
 * and engine text into a BeamDesignCalcMemoDocument. It then evaluates the span checks and runs a
 * governing-load scan. Next it adds one row per span and one per support (spans + 1); support
 * forces are replaced by scan values when the scan succeeded. Each span row also gets a bent-up
 * shear credit and serviceability results, both computed from fields filled earlier in BuildSpan,
 * so the fill order matters. FormatLines walks the finished document in a fixed order, and
 * FormatText joins those lines into one string.
 */
using System;
using System.Collections.Generic;

using System.Text;
using System.Windows.Forms;

using  MIBEZO.Classes;
using MIBEZO.Core.Model;


namespace MIBEZO
{
    /// <summary>
    /// Deterministic calculation-memo snapshot for reinforced concrete beams.
    /// </summary>
    public static class BeamDesignCalcMemo
    {
        /// <summary>
        /// Engine identifier exposed to callers; its text matches the prefix FormatLines writes in
        /// front of the engine name.
        /// </summary>
        public const string EngineId = "AMS-Live-BeamRc";

        /// <summary>
        /// Convenience overload that passes the global language setting; the second overload
        /// validates and resolves the language.
        /// </summary>
        public static BeamDesignCalcMemoDocument Build(BeamDesignerForm designer)
        {
            return Build(designer, Myglobals.TheLanguage);
        }

        /// <summary>
        /// Returns a document even when the designer is null, in which case only the header text is
        /// filled. Steps run in a fixed order: header text, span checks, governing scan, span rows,
        /// support rows and methodology notes. The early return for a null designer or zero spans
        /// happens before the methodology notes are set, so such a memo has none.
        /// </summary>
        public static BeamDesignCalcMemoDocument Build(BeamDesignerForm designer, int language)
        {
            BeamDesignCalcMemoDocument doc = new BeamDesignCalcMemoDocument();
            int lang = language;
            // Only 0, 1 and 2 (English, Arabic, Russian) are valid; any other value falls back to
            // the global language.
            if (lang < 0 || lang > 2)
                lang = Myglobals.TheLanguage;

            // With a null designer the title stays empty; with a designer and an empty display
            // name it falls back to "Beam " plus SelectedJaezForDesign, so a value of 3 gives
            // "Beam 3".
            doc.BeamTitle = designer != null ? designer.SelectedBeamDisplayName : "";
            if (string.IsNullOrEmpty(doc.BeamTitle) && designer != null)
                doc.BeamTitle = "Beam " + designer.SelectedJaezForDesign.ToString();

            // Engine and code text is fixed here in the resolved language. FormatLines takes its
            // own language argument, so headings can come out in a different language from these
            // stored blocks if the two calls disagree.
            doc.EngineName = BeamDesignCodeProfile.EngineDisplayName(lang);
            doc.EngineNote = BeamDesignCodeProfile.EngineNote(lang);
            doc.CodeReferenceId = BeamDesignCodeProfile.CodeId;
            doc.CodeReferenceBlock =
                BeamDesignCodeProfile.ReferenceBlock(lang);
            doc.CodeMappingBlock =
                BeamDesignCodeProfile.FormatMappedCapabilities(lang);
            // NotChecked holds the items the code profile does not claim; FormatLines prints them
            // under a heading only when the array has entries.
            doc.NotChecked = BeamDesignCodeProfile.NotClaimedItems(lang);

            // With no designer or no spans, the memo still carries the code reference and engine
            // text but has no span or support rows.
            if (designer == null || designer.Spans < 1)
                return doc;

            // The results array is indexed by span number, with slot 0 unused. It drives both the
            // failed-span count and the per-span rows below, so every row and the count share one
            // evaluation.
            BeamDesignCheckResult[] checks = BeamDesignChecks.EvaluateAll(designer);
            // The failed count is taken before the governing scan and does not depend on it.
            doc.FailedSpanCount = BeamDesignChecks.CountFailedSpans(checks);

            // A null result stands for "no governing data"; every later use tests for null before
            // reading it.
            BeamGoverningLoadScan.Result gov = null;
            // A scan failure must not block the memo, so any exception drops the governing-load
            // data and the memo falls back to solver values.
            try
            {
                gov = BeamGoverningLoadScan.Scan(designer);
            }
            catch
            {
                gov = null;
            }

            // Runs even when gov is null; ApplyGoverningLoads then returns at once, so mode, name,
            // formula and combination list stay unset and FormatLines skips the mode lines.
            ApplyGoverningLoads(doc, gov, lang);

            // Spans are numbered from 1 to Spans inclusive, matching the 1-based designer arrays
            // read by BuildSpan.
            for (int span = 1; span <= designer.Spans; span++)
            {
                // Check results are indexed by span number starting at 1, so index 0 is not used;
                // a short or null array sends the span to the per-span fallback evaluation.
                BeamDesignCalcMemoSpan row = BuildSpan(
                    designer, span, checks != null && span < checks.Length ? checks[span] : null);

                // Support columns (n+1 supports: left end + interior + right end).
                row.LeftSupportIndex = span;
                // Example: in a three-span beam, span 2 sits between support 2 and support 3, and
                // the supports run from 1 to 4.
                row.RightSupportIndex = span + 1;

                // Only the governing combination names are copied onto span rows; span force
                // values keep the solver mid-span readings, unlike support rows, whose forces are
                // overwritten below.
                if (gov != null && gov.BySpan != null && span < gov.BySpan.Length && gov.BySpan[span] != null)
                {
                    BeamGoverningLoadScan.SpanGovernors g = gov.BySpan[span];
                    row.GovMuPosCombo = g.MuPosCombo;
                    row.GovMuNegCombo = g.MuNegCombo;
                    row.GovVuCombo = g.VuCombo;
                    row.GovTuCombo = g.TuCombo;
                }

                doc.Spans.Add(row);
            }

            // A beam with n spans has n + 1 support stations, so two spans give supports 1, 2 and
            // 3.
            int supportCount = designer.Spans + 1;
            for (int su = 1; su <= supportCount; su++)
            {
                // BuildSupport fills every field from the solver arrays first. The scan overrides
                // only force values, so required areas and OK flags on a support still come from
                // the solver.
                BeamDesignCalcMemoSupport srow = BuildSupport(designer, su, lang);
                // Support governors are indexed by support number from 1, and a missing or short
                // array leaves the row with solver values and no combo names.
                if (gov != null && gov.BySupport != null && su < gov.BySupport.Length && gov.BySupport[su] != null)
                {
                    BeamGoverningLoadScan.SupportGovernors g = gov.BySupport[su];
                    srow.GovMuPosCombo = g.MuPosCombo;
                    srow.GovMuNegCombo = g.MuNegCombo;
                    srow.GovVuLeftCombo = g.VuLeftCombo;
                    srow.GovVuRightCombo = g.VuRightCombo;
                    srow.GovTuLeftCombo = g.TuLeftCombo;
                    srow.GovTuRightCombo = g.TuRightCombo;

                    // Replace solver reads with governing-scan values when scanning succeeded.
                    if (gov.Scanned)
                    {
                        srow.MuPosKNm = g.MuPosKNm;
                        srow.MuNegKNm = g.MuNegKNm;
                        srow.VuLeftKN = g.VuLeftKN;
                        srow.VuRightKN = g.VuRightKN;
                        srow.TuLeftKNm = g.TuLeftKNm;
                        srow.TuRightKNm = g.TuRightKNm;
                    }
                }
                // Supports are added in station order, which FormatLines relies on when printing
                // them.
                doc.Supports.Add(srow);
            }

            // Methodology notes are set only on the full path; the early return above leaves them
            // unset.
            doc.MethodologyNotes = BuildMethodologyNotes(lang);

            return doc;
        }

        /// <summary>
        /// Returns six fixed notes for language 1 or 2, and the English set for any other value, in
        /// the same order in every language.
        /// </summary>
        private static string[] BuildMethodologyNotes(int lang)
        {
            if (lang == 1)
            {
                return new [] {
                    "محطات التصميم: تُحسب التسليح عند منتصف كل فتحة (Span) وعند كل مسند (Support 1…n+1). المسند 1 يسار الجائز المستمر، والمسند n+1 يمينه.",
                    "عزوم المسند Mu+/Mu−: مغلّف العزم الموجب/السالب عند وجهي الإطارات الملتقية على المسند (أقصى قيمة موجبة وأصغر قيمة سالبة).",
                    "قص المسند: Vu يسار = قص الطرف الأيمن للفتحة السابقة؛ Vu يمين = قص الطرف الأيسر للفتحة التالية. لكل وجه Ast مطلوب مستقل وأساور مستقلة.",
                    "الفتل عند المسند: Tu و Al يُبلَّغان لكل وجه (يسار/يمين) بنفس منطق تجميع الإطارات.",
                    "التركيب الحاكم: عند التصميم بمجموعة تراكيب، يُعاد تشغيل مسار القوى لكل تركيب ويُسجَّل التركيب الذي يعطي القيمة الحاكمة لكل كمية على حدة (قد يختلف حاكم Mu عن حاكم Vu).",
                    "جهة كل فحص (معادلة الكود أو المحرك الحي) تُطبع مع الفتحة. المقارنة As منفَّذ ≥ مطلوب ليست شهادة مطابقة قانونية."
                };
            }
            if (lang == 2)
            {
                return new [] {
                    "Расчётные сечения: середина пролёта и опоры 1…n+1 (опора 1 — левый край, n+1 — правый).",
                    "Моменты на опоре Mu+/Mu− — огибающие на стыке примыкающих стержней.",
                    "Срез на опоре: Vu слева — правый конец предыдущего пролёта; Vu справа — левый конец следующего.",
                    "Кручение Tu и Al сообщаются для каждой грани опоры отдельно.",
                    "Определяющая комбинация выбирается отдельно для каждой величины при сканировании набора комбинаций.",
                    "Источник каждой проверки печатается у пролёта. Сравнение As факт ≥ треб. не является юридическим сертификатом."
                };
            }
            // Default English notes, also used when lang has been resolved to 0.
            return new [] {
                "Design stations: mid-span of each span, and each support (1…n+1). Support 1 is the left end of the continuous beam; support n+1 is the right end.",
                "Support Mu+/Mu−: positive/negative moment envelopes from the frame ends meeting at that support (max positive, most negative).",
                "Support shear: Vu left = shear at the right end of the previous span; Vu right = shear at the left end of the next span. Each face has its own required Ast and stirrup layout.",
                "Support torsion: Tu and longitudinal Al are reported per face (left/right) using the same frame aggregation.",
                "Governing combination: when designing from a combination set, each quantity is scanned independently — the combo that governs Mu+ may differ from the one that governs Vu.",
                "The owner of each check is printed on the span. Provided As ≥ required is not a legal code certificate."
            };
        }

        /// <summary>
        /// Builds one support row from solver arrays indexed by support number. Role text depends
        /// on position: su 1 is the left end, su equal to Spans + 1 is the right end, and all
        /// others are interior.
        /// </summary>
        private static BeamDesignCalcMemoSupport BuildSupport(BeamDesignerForm d, int su, int lang)
        {
            BeamDesignCalcMemoSupport r = new BeamDesignCalcMemoSupport();
            r.Support = su;
            int supportCount = d.Spans + 1;
            // Bearing is queried for every support but only changes the label of the two end
            // supports, where false means a free or cantilever end.
            bool hasBearing = d.HasSupportBearing(su);
            if (su == 1)
            {
                r.Role = lang == 1
                    ? (hasBearing ? "مسند طرفي أيسر" : "طرف أيسر حر / كابولي")
                    : (lang == 2 ? (hasBearing ? "Левая крайняя опора" : "Свободный левый конец") : (hasBearing ? "Left end support" : "Left free / cantilever end"));
            }
            else if (su == supportCount)
            {
                r.Role = lang == 1
                    ? (hasBearing ? "مسند طرفي أيمن" : "طرف أيمن حر / كابولي")
                    : (lang == 2 ? (hasBearing ? "Правая крайняя опора" : "Свободный правый конец") : (hasBearing ? "Right end support" : "Right free / cantilever end"));
            }
            else
            {
                // Interior supports get the same continuous label whether or not they have a
                // bearing.
                r.Role = lang == 1 ? "مسند داخلي مستمر" : (lang == 2 ? "Промежуточная опора" : "Interior continuous support");
            }

            // Support width is stored in metres and converted to millimetres, so 0.35 becomes 350
            // mm; a missing entry gives 0 mm.
            r.WidthMm = Safe(d.SupportWeidth, su) * 1000.0;
            // Moments are read as they stand, unlike shear and torsion below, which are divided by
            // 1000.
            r.MuPosKNm = Safe(d.DesignMPosSu, su);
            r.MuNegKNm = Safe(d.DesignMNegSu, su);
            // Required top and bottom areas are read from the arrays named MomentUpSu and
            // MomentDnSu at this support's index.
            r.AsReqTop = Safe(d.MomentUpSu, su);
            r.AsReqBot = Safe(d.MomentDnSu, su);
            // Provided areas come from the bar groups placed at this support, top and bottom
            // separately.
            r.AsProvTop = BeamDesignChecks.ProvidedAs(d.BarsSuUpGR, d.BarsSuUpNo, d.BarsSuUpD, su);
            r.AsProvBot = BeamDesignChecks.ProvidedAs(d.BarsSuDnGR, d.BarsSuDnNo, d.BarsSuDnD, su);
            // Flexure passes with a 0.5 mm² tolerance; a negative required area from the solver
            // always reads as a failure. Example: required 402.6, provided 402.2 gives 402.7 ≥
            // 402.6, so OK.
            r.AsTopOk = r.AsReqTop >= 0.0 && r.AsProvTop + 0.5 >= r.AsReqTop;
            r.AsBotOk = r.AsReqBot >= 0.0 && r.AsProvBot + 0.5 >= r.AsReqBot;

            // Solver shear and torsion arrays appear to be in N and N·m; dividing by 1000 gives kN
            // and kN·m for the memo.
            r.VuLeftKN = Safe(d.ShearSuLVal, su) / 1000.0;
            r.VuRightKN = Safe(d.ShearSuRVal, su) / 1000.0;
            // Required stirrup area for each face is read from ShearSuL and ShearSuR.
            r.AstReqLeft = Safe(d.ShearSuL, su);
            r.AstReqRight = Safe(d.ShearSuR, su);
            // Without a shared check result, a support face fails shear only when the required
            // stirrup area is negative.
            r.ShearLeftOk = r.AstReqLeft >= 0.0;
            r.ShearRightOk = r.AstReqRight >= 0.0;

            // Torsion per face uses the same divide-by-1000 conversion as shear.
            r.TuLeftKNm = Safe(d.TorsionSuLVal, su) / 1000.0;
            r.TuRightKNm = Safe(d.TorsionSuRVal, su) / 1000.0;
            // Longitudinal torsion steel per face is copied without conversion.
            r.AlLeft = Safe(d.TorsionAlSuL, su);
            r.AlRight = Safe(d.TorsionAlSuR, su);

            // Spacing is in centimetres; FormatLines prints the spacing line only when either face
            // is positive.
            r.StirrupSpacingLeftCm = BeamDesignChecks.ProvidedStirrupSpacingCm(
                d.ShearBarsSuLGR, d.ShearBarsSuLDis, su);
            r.StirrupSpacingRightCm = BeamDesignChecks.ProvidedStirrupSpacingCm(
                d.ShearBarsSuRGR, d.ShearBarsSuRDis, su);

            // Bar descriptions use the same group arrays as the provided-area sums above, so the
            // text and the mm² figure describe the same bars.
            r.BarsTopText = FormatLongBars(d.BarsSuUpGR, d.BarsSuUpNo, d.BarsSuUpD, su);
            r.BarsBotText = FormatLongBars(d.BarsSuDnGR, d.BarsSuDnNo, d.BarsSuDnD, su);
            r.StirrupsLeftText = FormatStirrups(
                d.ShearBarsSuLGR, d.ShearBarsSuLNo, d.ShearBarsSuLD, d.ShearBarsSuLDis, su);
            r.StirrupsRightText = FormatStirrups(
                d.ShearBarsSuRGR, d.ShearBarsSuRNo, d.ShearBarsSuRD, d.ShearBarsSuRDis, su);

            // Explanation text is chosen by language, with English for any value other than 1 or
            // 2.
            if (lang == 1)
            {
                r.Explanation = "عند المسند تُؤخذ عزوم الطرف من الإطارات الملتقية (يسار الفتحة التالية ويمين الفتحة السابقة). القص والفتل يُبلَّغان لوجهين: الوجه الأيسر (نهاية الفتحة السابقة) والوجه الأيمن (بداية الفتحة التالية). التسليح العلوي عادةً للعزم السالب المستمر فوق المسند؛ السفلي للعزم الموجب إن وُجد.";
            }
            else if (lang == 2)
            {
                r.Explanation = "На опоре моменты берутся с торцов примыкающих стержней. Срез и кручение — отдельно для левой и правой грани. Верхняя арматура обычно на отрицательный момент над опорой.";
            }
            else
            {
                r.Explanation = "At a support, moments are taken from the frame ends that meet there (right end of the previous span and left end of the next). Shear and torsion are reported on two faces: left face (previous-span end) and right face (next-span start). Top steel typically resists continuous negative moment over the support; bottom steel resists any positive moment at the station.";
            }

            return r;
        }

        /// <summary>
        /// Copies the scan's active mode, load name, formula, note and combination list into the
        /// document. Only mode and note pass through translation; name and formula are kept as the
        /// scan gave them.
        /// </summary>
        private static void ApplyGoverningLoads(
            BeamDesignCalcMemoDocument doc,
            BeamGoverningLoadScan.Result gov,
            int lang)
        {
            if (doc == null || gov == null)
                return;

            doc.DesignLoadMode = TranslateDesignMode(gov.ActiveDesignMode, lang);
            doc.DesignLoadName = gov.ActiveDesignLoadName;
            doc.DesignLoadFormula = gov.ActiveDesignFormula;
            doc.GoverningScanNote = TranslateGovNote(gov.Note, lang);

            // Without a combination list the mode lines are still filled, but no combination rows
            // are added.
            if (gov.Combinations == null)
                return;

            for (int i = 0; i < gov.Combinations.Count; i++)
            {
                BeamGoverningLoadScan.ComboRow c = gov.Combinations[i];
                // Null entries are skipped, so the document list can be shorter than the scan list
                // while keeping its order.
                if (c == null)
                    continue;

                doc.DesignLoadCombinations.Add(new BeamDesignCalcMemoLoadCombo
                {
                    Name = c.Name,
                    Formula = c.Formula,
                    ActiveInUiDesign = c.UsedInActiveDesign
                });
            }
        }

        /// <summary>
        /// Matching is by substring, tested in order: an "Envelope" prefix first, then "case", then
        /// "combination". A mode containing both "case" and "combination" takes the load-case text
        /// because "case" is tested first. Unmatched modes are returned unchanged.
        /// </summary>
        private static string TranslateDesignMode(string mode, int lang)
        {
            if (string.IsNullOrEmpty(mode))
                return mode;

            if (lang == 1)
            {
                if (mode.StartsWith("Envelope", StringComparison.OrdinalIgnoreCase))
                    return "المغلف (مجموعة تراكيب التصميم)";
                if (mode.IndexOf("case", StringComparison.OrdinalIgnoreCase) >= 0)
                    return "حالة تحميل";
                if (mode.IndexOf("combination", StringComparison.OrdinalIgnoreCase) >= 0)
                    return "تركيب حمولات";
            }
            else if (lang == 2 && mode.StartsWith("Envelope", StringComparison.OrdinalIgnoreCase))
                return "Огибающая (набор комбинаций)";

            return mode;
        }

        /// <summary>
        /// Only Arabic notes are translated; for every other language, Russian included, the note
        /// is returned unchanged.
        /// </summary>
        private static string TranslateGovNote(string note, int lang)
        {
            if (string.IsNullOrEmpty(note) || lang != 1)
                return note;

            // Checks run in order, so a note containing "Envelope mode" takes the first
            // translation even if it also contains a later phrase.
            if (note.IndexOf("Envelope mode", StringComparison.OrdinalIgnoreCase) >= 0)
                return "أحمال حاكمة من وضع المغلف على مجموعة تراكيب التصميم (الأخطر لكل كمية).";
            if (note.IndexOf("single load case", StringComparison.OrdinalIgnoreCase) >= 0)
                return "التصميم استخدم حالة تحميل واحدة.";
            if (note.IndexOf("Governing loads from design combination", StringComparison.OrdinalIgnoreCase) >= 0)
                return "أحمال حاكمة من مسح مغلّف تراكيب التصميم (منتصف الفتحة ووجوه المساند).";
            return note;
        }

        /// <summary>
        /// Fills one span row in a fixed order: section and materials, dimensions, moments, flexure
        /// and shear checks, worst shear and torsion, span length, and bar text. Bent-up credit and
        /// serviceability come last because they read the materials, dimensions and areas set
        /// earlier; moving them up would feed them zeros.
        /// </summary>
        private static BeamDesignCalcMemoSpan BuildSpan(
            BeamDesignerForm d,
            int span,
            BeamDesignCheckResult check)
        {
            BeamDesignCalcMemoSpan r = new BeamDesignCalcMemoSpan();
            r.Span = span;
            r.SectionType = SafeStr(d.SpanSEC, span);
            // An empty section type is treated as rectangular ("R").
            if (string.IsNullOrEmpty(r.SectionType))
                r.SectionType = "R";
            // This flag only decides whether FormatLines prints the unsupported-section note; the
            // span is still filled either way.
            r.SectionSupported = AmsLiveBeamRc.IsFlexureSupported(r.SectionType);

            StructuralSection sec;
            // Section and material lookup is skipped in strip-designer mode, so fc and fy stay
            // zero and later defaults apply.
            if (Myglobals.ItIsStripDesigner == 0
                && SectionStoreAccess.TryGetSection(SafeInt(d.SpanSection, span), out sec)
                && sec != null)
            {
                r.SectionLabel = sec.Label;
                // Materials come from the section's concrete and two rebar ids; if the section is
                // not found, fc and fy stay at zero.
                FillMaterials(sec.Material, sec.RebarMaterial1, sec.RebarMaterial2, r);
            }
            else
            {
                // Fallback label built from the span number, so span 2 is labelled "S2".
                r.SectionLabel = "S" + span.ToString();
            }

            // Each dimension is stored in metres and converted to millimetres; a missing entry
            // reads as 0 mm, which later gates and defaults depend on.
            r.WidthMm = Safe(d.SpanWidth, span) * 1000.0;
            r.HeightMm = Safe(d.SpanHeight, span) * 1000.0;
            r.BfMm = Safe(d.SpanBF, span) * 1000.0;
            r.TfMm = Safe(d.SpanTF, span) * 1000.0;
            r.TwMm = Safe(d.SpanTW, span) * 1000.0;
            r.CoverTopMm = Safe(d.SpanCoverTop, span) * 1000.0;
            r.CoverBotMm = Safe(d.SpanCoverBottom, span) * 1000.0;

            // Mid-span moment envelopes, also reused by FillServiceability as the service moment.
            r.MuPosKNm = Safe(d.DesignMPosSp, span);
            r.MuNegKNm = Safe(d.DesignMNegSp, span);

            // With a shared check result, both required and provided areas come from it, and each
            // OK flag is true when its fail bit is clear.
            if (check != null)
            {
                r.AsReqTop = check.AsReqTop;
                r.AsProvTop = check.AsProvTop;
                r.AsReqBot = check.AsReqBot;
                r.AsProvBot = check.AsProvBot;
                r.AstReq = check.ShearReq;
                r.AsTopOk = (check.Flags & BeamDesignCheckFlags.AsTopFail) == 0;
                r.AsBotOk = (check.Flags & BeamDesignCheckFlags.AsBotFail) == 0;
                r.ShearOk = (check.Flags & BeamDesignCheckFlags.ShearFail) == 0;
            }
            else
            {
                // When no precomputed check exists, required areas come straight from the designer
                // arrays and only the provided areas come from a fresh evaluation.
                BeamDesignCheckResult fallback = BeamDesignChecks.EvaluateSpan(d, span);
                r.AsReqTop = Safe(d.MomentUpSp, span);
                r.AsReqBot = Safe(d.MomentDnSp, span);
                r.AstReq = Safe(d.ShearSp, span);
                r.AsProvTop = fallback.AsProvTop;
                r.AsProvBot = fallback.AsProvBot;
                // Same 0.5 mm² tolerance rule as the support rows, so both paths judge flexure
                // alike.
                r.AsTopOk = r.AsReqTop >= 0.0 && r.AsProvTop + 0.5 >= r.AsReqTop;
                r.AsBotOk = r.AsReqBot >= 0.0 && r.AsProvBot + 0.5 >= r.AsReqBot;
                // Shear passes here on the sign of the required area alone, as on support faces.
                r.ShearOk = r.AstReq >= 0.0;
            }

            // Span shear is the largest of the mid-span value and the span's two support faces
            // (right face of its left support, left face of its right support), which reports one
            // worst value per span.
            double vu = Math.Max(Safe(d.ShearSpVal, span), Math.Max(Safe(d.ShearSuLVal, span + 1), Safe(d.ShearSuRVal, span)));
            r.VuKN = vu / 1000.0;

            // Example: mid-span 12000, left face of the next support 15000, right face of this
            // support 9000 gives 15000, printed as 15 kN·m.
            double tu = Math.Max(Safe(d.TorsionSpVal, span), Math.Max(Safe(d.TorsionSuLVal, span + 1), Safe(d.TorsionSuRVal, span)));
            r.TuKNm = tu / 1000.0;
            // Al is taken as the largest longitudinal torsion steel area among mid-span and the
            // two faces.
            r.AlTorsion = Math.Max(Safe(d.TorsionAlSp, span), Math.Max(Safe(d.TorsionAlSuL, span + 1), Safe(d.TorsionAlSuR, span)));

            // Span length in millimetres; a missing value gives 0, which keeps deflection from
            // running.
            r.SpanMm = Safe(d.BeamLength, span) * 1000.0;

            // Bar text uses the span bar arrays, separate from the support bar arrays used in
            // BuildSupport.
            r.BarsTopText = FormatLongBars(d.BarsSpUpGR, d.BarsSpUpNo, d.BarsSpUpD, span);
            r.BarsBotText = FormatLongBars(d.BarsSpDnGR, d.BarsSpDnNo, d.BarsSpDnD, span);
            r.StirrupsText = FormatStirrups(d.ShearBarsSpGR, d.ShearBarsSpNo, d.ShearBarsSpD, d.ShearBarsSpDis, span);

            // Must follow materials and dimensions, because the credit reads fy, fc, width, height
            // and cover from the row.
            FillBentUpShearCredit(r, d, span);
            // The check is passed through so stirrup spacing can come from it; on the fallback
            // path it is null and a default spacing is used.
            FillServiceability(r, d, span, check);
            return r;
        }

        /// <summary>
        /// groups[index] gives how many bar groups exist at the station, and numbers and diams are
        /// read at [index, group]. A null array, an out-of-range index or a count below 1 each give
        /// a dash. Example: one group of 4 bars of 20 prints "4 D 20".
        /// </summary>
        public static string FormatLongBars(int[] groups, int[,] numbers, int[,] diams, int index)
        {
            if (groups == null || numbers == null || diams == null)
                return "—";
            if (index < 0 || index >= groups.Length)
                return "—";
            int n = groups[index];
            if (n < 1)
                return "—";

            StringBuilder sb = new StringBuilder();
            for (int b = 1; b <= n; b++)
            {
                // Group slots are 1-based; the loop stops at the array's second dimension so a
                // group count larger than the stored slots never reads out of range.
                if (b >= numbers.GetLength(1) || b >= diams.GetLength(1))
                    break;
                int cnt = numbers[index, b];
                int ph = diams[index, b];
                // Groups with a zero count or zero diameter are skipped, so "3 D 16 + 2 D 12"
                // lists only real layers; if none remain the dash is returned.
                if (cnt < 1 || ph < 1)
                    continue;
                if (sb.Length > 0)
                    sb.Append(" + ");
                // Each group prints as count, "D", diameter, and groups are joined with " + ".
                sb.Append(cnt).Append(" D ").Append(ph);
            }
            return sb.Length > 0 ? sb.ToString() : "—";
        }

        /// <summary>
        /// Walks groups exactly as FormatLongBars does, adding a spacing array read at the same
        /// [index, group] slot.
        /// </summary>
        public static string FormatStirrups(
            int[] groups,
            int[,] numbers,
            int[,] diams,
            int[,] spacing,
            int index)
        {
            if (groups == null || numbers == null || diams == null || spacing == null)
                return "—";
            if (index < 0 || index >= groups.Length)
                return "—";
            int n = groups[index];
            if (n < 1)
                return "—";

            StringBuilder sb = new StringBuilder();
            for (int b = 1; b <= n; b++)
            {
                // The walk stops at the narrowest of the three arrays, so one short array cuts the
                // listing for all three.
                if (b >= numbers.GetLength(1) || b >= diams.GetLength(1) || b >= spacing.GetLength(1))
                    break;
                int cnt = numbers[index, b];
                int ph = diams[index, b];
                int sp = spacing[index, b];
                // Only count and diameter can skip a group; a zero spacing keeps the group and
                // just drops the "/ s" part.
                if (cnt < 1 || ph < 1)
                    continue;
                if (sb.Length > 0)
                    sb.Append(" + ");
                // "C" marks a stirrup group, set apart from the "D" used for longitudinal bars.
                sb.Append(cnt).Append(" C ").Append(ph);
                // Spacing is appended only when positive. Example: 2 legs of 8 at 150 prints "2 C
                // 8 / 150".
                if (sp > 0)
                    sb.Append(" / ").Append(sp);
            }
            return sb.Length > 0 ? sb.ToString() : "—";
        }

        /// <summary>
        /// Shear-only bent-up bar credit for the span.
        /// </summary>
        private static void FillBentUpShearCredit(
            BeamDesignCalcMemoSpan row,
            BeamDesignerForm d,
            int span)
        {
            // The credit is cleared first, so every early return below leaves zero; FormatLines
            // prints the bent-up line only when Vb is above 0.05 kN.
            row.BentUpVbKN = 0.0;
            row.BentUpAvMm2 = 0.0;
            row.BentUpAlphaDeg = 0.0;

            // Bent-up credit applies only when the global switch is on and the beam is continuous,
            // meaning it has at least two spans.
            if (ForBeamDesigner.ApplyBentUpBars0 != 1 || d == null || d.Spans < 2)
                return;

            // Settings come from the global column design code pack; when it is disabled no credit
            // is given, even with the beam switch on.
            AmsLiveBeamBentUpParams pack = ColumnDesignCodePack.FromGlobals().ToBentUpParams();
            if (!pack.Enabled)
                return;

            // A span qualifies if it has a span before it or a span after it; with two or more
            // spans every span meets one of these.
            bool mid = span >= 2;
            bool end = span < d.Spans;
            if (!mid && !end)
                return;

            double av;
            double alphaDeg;
            // The credit is an automatic estimate based on two bars of 12 mm, not on the bars
            // actually placed.
            AmsLiveBeamBentUpShear.EstimateAutoBentUp(2, 12.0, out av, out alphaDeg);

            // Missing materials or widths fall back to fy 400 MPa, fc 25 MPa and bw 300 mm so the
            // estimate can still be produced.
            double fy = row.FyLongMPa > 1.0 ? row.FyLongMPa : 400.0;
            double fc = row.FcMPa > 1.0 ? row.FcMPa : 25.0;
            double bw = row.WidthMm > 1.0 ? row.WidthMm : 300.0;
            // The design web width is derived from the section shape and replaces bw only when it
            // comes out above 1 mm; otherwise the width or the 300 mm default stays.
            double bwEq = AmsLiveBeamRc.DesignWebWidthMm(new AmsLiveBeamShearInput
            {
                SectionType = row.SectionType,
                WidthMm = bw,
                HeightMm = row.HeightMm,
                TwMm = row.TwMm,
                TwbMm = row.TwMm,
                BfMm = row.BfMm,
                TfMm = row.TfMm
            });
            if (bwEq > 1.0)
                bw = bwEq;
            // Effective depth is height minus top cover, with 50 mm cover assumed when it is
            // absent. Example: 600 − 50 = 550 mm. If that gives under 1 mm, 0.9h is used instead.
            double depth = row.HeightMm - (row.CoverTopMm > 0.0 ? row.CoverTopMm : 50.0);
            if (depth < 1.0)
                depth = row.HeightMm * 0.9;

            // Vb is computed from the estimated bent-up area and angle with the row's fy and fc,
            // the web width and the effective depth, all in millimetres and MPa.
            double vb = AmsLiveBeamBentUpShear.ComputeVbKN(
                av,
                fy,
                alphaDeg,
                pack,
                fc,
                bw,
                depth);
            // All three outputs are stored together, so a printed Vb always comes with the area
            // and angle used for it.
            row.BentUpVbKN = vb;
            row.BentUpAvMm2 = av;
            row.BentUpAlphaDeg = alphaDeg;
        }

        /// <summary>
        /// Deflection, crack width, seismic stirrup spacing and development length for the span.
        /// </summary>
        private static void FillServiceability(
            BeamDesignCalcMemoSpan row,
            BeamDesignerForm d,
            int span,
            BeamDesignCheckResult check)
        {
            // The controlling service moment is the larger absolute value of the mid-span Mu+ and
            // Mu−, and the same value drives both deflection and crack checks.
            double mfield = Math.Max(Math.Abs(row.MuPosKNm), Math.Abs(row.MuNegKNm));
            // Deflection is computed only for a real span and depth above 50 mm, a known fc and a
            // nonzero moment; otherwise the flag stays false and no line is printed.
            if (row.SpanMm > 50.0 && row.HeightMm > 50.0 && row.FcMPa > 1.0 && mfield > 0.0)
            {
                // Width falls back to web thickness when the row has no width. Tension steel is
                // the larger of provided and required bottom area, and compression steel is the
                // larger of top. Es is fixed at 200000 MPa and the limit ratio at 250.
                AmsLiveBeamDeflectionInput dIn = new AmsLiveBeamDeflectionInput
                {
                    SpanMm = row.SpanMm,
                    MomentKNm = mfield,
                    HeightMm = row.HeightMm,
                    WidthMm = row.WidthMm > 1.0 ? row.WidthMm : row.TwMm,
                    CoverBotMm = row.CoverBotMm,
                    AsBotMm2 = Math.Max(row.AsProvBot, row.AsReqBot),
                    AsCompMm2 = Math.Max(row.AsProvTop, row.AsReqTop),
                    FcMPa = row.FcMPa,
                    FyMPa = row.FyLongMPa,
                    EsMPa = 200000.0,
                    LimitRatio = 250.0
                };
                // The active code kind picks the code-specific deflection routine, so the same
                // input can give different results under another code.
                AmsLiveBeamDeflectionResult dr = AmsLiveBeamServiceability.DeflectionForCode(
                    BeamRcCodeBridge.ActiveKind,
                    dIn);
                // FormatLines prints the deflection line only when the engine reports Computed,
                // even if this block ran.
                row.DeflectionComputed = dr.Computed;
                row.DeltaMm = dr.DeltaMm;
                row.DeltaLimitMm = dr.LimitMm;
                row.DeltaLongTermMm = dr.DeltaLongTermMm;
                // If the engine returns no long-term limit, the immediate limit is used so the
                // comparison never uses zero.
                row.DeltaLongTermLimitMm = dr.LongTermLimitMm > 0.0
                    ? dr.LongTermLimitMm
                    : dr.LimitMm;
                // The immediate OK flag comes from the engine, while the long-term flag is worked
                // out here from the stored values.
                row.DeflectionOk = dr.Ok;
                // 1e-6 absorbs floating-point noise at the limit.
                row.DeflectionLongTermOk = row.DeltaLongTermMm <= row.DeltaLongTermLimitMm + 1e-6;
            }

            // Unlike deflection, the crack check does not require a known fc or a span length; it
            // needs a moment, some bottom steel and a depth above 50 mm.
            if (mfield > 0.0 && row.AsProvBot + row.AsReqBot > 0.0 && row.HeightMm > 50.0)
            {
                double asTension = Math.Max(row.AsProvBot, row.AsReqBot);
                // Bar diameter is fixed at 14 mm and bar count passed as 0. Cover defaults to 40
                // mm and fy to 400 MPa, and the width limit of 0.3 mm matches the "limit 0.3" text
                // FormatLines prints.
                AmsLiveBeamCrackInput cIn = new AmsLiveBeamCrackInput
                {
                    WidthMm = row.WidthMm > 1.0 ? row.WidthMm : row.TwMm,
                    CoverBotMm = row.CoverBotMm > 0.0 ? row.CoverBotMm : 40.0,
                    AsBotMm2 = asTension,
                    BarDiamMm = 14.0,
                    BarCount = 0.0,
                    MomentKNm = mfield,
                    HeightMm = row.HeightMm,
                    FyMPa = row.FyLongMPa > 0.0 ? row.FyLongMPa : 400.0,
                    EsMPa = 200000.0,
                    FcMPa = row.FcMPa,
                    WmaxMm = 0.3
                };
                AmsLiveBeamCrackResult cr = AmsLiveBeamServiceability.CrackForCode(
                    BeamRcCodeBridge.ActiveKind,
                    cIn);
                row.CrackComputed = cr.Computed;
                row.CrackWmm = cr.Wmm;
                row.CrackOk = cr.Ok;
                // The engine can return a bar-spacing check instead of a width; FormatLines picks
                // the spacing line or the width line from this flag.
                row.CrackIsSpacing = cr.IsSpacingCheck;
                row.CrackSpacingMm = cr.SpacingMm;
                row.CrackSpacingLimitMm = cr.SpacingLimitMm;
            }

            // If no stirrup spacing is provided, 150 mm is assumed. A check result gives spacing
            // in cm, so ×10 converts it to mm: 15 cm becomes 150 mm.
            double spacing = 150.0;
            // Only a shared check result supplies spacing; on BuildSpan's fallback path check is
            // null, so 150 mm is used.
            if (check != null && check.StirrupSpacingCm > 0.0)
                spacing = check.StirrupSpacingCm * 10.0;

            // The seismic spacing check runs for every span with no gate, using fixed 14 mm bars,
            // 8 mm stirrups and the plastic-hinge-zone case.
            AmsLiveBeamSeismicStirrupInput sIn = new AmsLiveBeamSeismicStirrupInput
            {
                HeightMm = row.HeightMm,
                CoverTopMm = row.CoverTopMm,
                LongBarDiamMm = 14.0,
                StirrupDiamMm = 8.0,
                ProvidedSpacingMm = spacing,
                InPlasticHingeZone = true
            };
            AmsLiveBeamSeismicStirrupResult sr =
                AmsLiveBeamServiceability.SeismicStirrupSpacing(sIn);
            // Computed is copied so FormatLines prints the seismic line only when the engine
            // produced a result.
            row.SeismicComputed = sr.Computed;
            row.SeismicMaxStirrupMm = sr.MaxSpacingMm;
            row.SeismicOk = sr.Ok;

            // Development length uses its own defaults: fy 400 MPa, fc 25 MPa and cover 40 mm. It
            // tests above 0 rather than the above 1 test used for the bent-up credit.
            double fy = row.FyLongMPa > 0.0 ? row.FyLongMPa : 400.0;
            double fc = row.FcMPa > 0.0 ? row.FcMPa : 25.0;
            double cover = row.CoverTopMm > 0.0 ? row.CoverTopMm : 40.0;
            // db is the largest diameter among the span's top and bottom groups, with 14 mm used
            // when no group has one.
            double db = MaxLongBarDiamMm(d, span);
            if (db < 1.0)
                db = 14.0;
            // Only top span bars are counted, and if none are found two bars are assumed.
            int n = CountLongBars(d, span, top: true);
            if (n < 1)
                n = 2;
            // Clear bar spacing is (b − 2·cover)/(n − 1) − db, kept at least db. Example: b=300,
            // cover=40, n=3, db=16 gives 220/2 − 16 = 94 mm.
            double cc = row.WidthMm > 1.0
                ? Math.Max(db, (row.WidthMm - 2.0 * cover) / Math.Max(1, n - 1) - db)
                : db;
            // Largest stirrup diameter in the span groups, falling back to 8 mm when none is
            // found.
            double stirD = MaxStirrupDiamMm(d, span);
            if (stirD < 1.0)
                stirD = 8.0;
            // Ktr uses the same stirrup spacing as the seismic check, with two legs assumed.
            double ktr = AmsLiveBeamServiceability.TransverseIndexKtrMm(stirD, spacing, 2, n);
            // Ktr is kept on the row so the printed Ld line shows the value fed into the
            // development-length formula.
            row.LdKtrMm = ktr;

            // Bars are treated as top bars, uncoated and in normal-weight concrete; the clear
            // spacing and Ktr from above feed the (cb + Ktr)/db term reported back.
            AmsLiveBeamServiceability.AmsLiveBeamLdResult ld =
                AmsLiveBeamServiceability.DevelopmentLengthDetailed(
                    new AmsLiveBeamServiceability.AmsLiveBeamLdInput
                    {
                        FyMPa = fy,
                        FcMPa = fc,
                        BarDiamMm = db,
                        TopBar = true,
                        EpoxyCoated = false,
                        LightweightConcrete = false,
                        ClearCoverMm = cover,
                        ClearSpacingMm = cc,
                        KtrMm = ktr
                    });
            // Ld, splice length and the modification factors are stored for the single Ld line in
            // FormatLines, which prints only when Ld is positive.
            row.LdMm = ld.LdMm;
            row.SpliceMm = ld.SpliceMm;
            row.LdCbKtrOverDb = ld.CbKtrOverDb;
            row.LdPsiT = ld.PsiT;
            row.LdPsiS = ld.PsiS;
        }

        /// <summary>
        /// Returns the larger of the top and bottom span diameters, or 0 when neither has a group.
        /// </summary>
        private static double MaxLongBarDiamMm(BeamDesignerForm d, int span)
        {
            double dmax = 0.0;
            dmax = Math.Max(dmax, MaxDiam(d.BarsSpUpGR, d.BarsSpUpD, span));
            dmax = Math.Max(dmax, MaxDiam(d.BarsSpDnGR, d.BarsSpDnD, span));
            return dmax;
        }

        /// <summary>
        /// Reads only the span stirrup groups; support stirrups are not considered.
        /// </summary>
        private static double MaxStirrupDiamMm(BeamDesignerForm d, int span)
        {
            return MaxDiam(d.ShearBarsSpGR, d.ShearBarsSpD, span);
        }

        /// <summary>
        /// Adds the bar counts of every group at the span, top or bottom by the flag. Returns 0 for
        /// null arrays or an out-of-range span, and the loop stops at the array's second dimension.
        /// </summary>
        private static int CountLongBars(BeamDesignerForm d, int span, bool top)
        {
            int[] gr = top ? d.BarsSpUpGR : d.BarsSpDnGR;
            int[,] no = top ? d.BarsSpUpNo : d.BarsSpDnNo;
            if (gr == null || no == null || span < 0 || span >= gr.Length)
                return 0;
            int total = 0;
            int groups = gr[span];
            for (int b = 1; b <= groups; b++)
            {
                if (b >= no.GetLength(1))
                    break;
                total += no[span, b];
            }
            return total;
        }

        /// <summary>
        /// Returns the largest diameter among groups 1..groups[span], bounded by the array width,
        /// so diameters 16 and 20 give 20; no groups give 0.
        /// </summary>
        private static double MaxDiam(int[] groups, int[,] diams, int span)
        {
            if (groups == null || diams == null || span < 0 || span >= groups.Length)
                return 0.0;
            double dmax = 0.0;
            int n = groups[span];
            for (int b = 1; b <= n; b++)
            {
                if (b >= diams.GetLength(1))
                    break;
                if (diams[span, b] > dmax)
                    dmax = diams[span, b];
            }
            return dmax;
        }

        /// <summary>
        /// Concrete fc and name come straight from the concrete id; if it is not found, fc stays 0
        /// and the memo's material line can drop out.
        /// </summary>
        private static void FillMaterials(int concreteId, int rebar1, int rebar2, BeamDesignCalcMemoSpan row)
        {
            StructuralMaterial mc;
            if (MaterialStoreAccess.TryGetMaterial(concreteId, out mc) && mc != null)
            {
                row.FcMPa = mc.fc;
                row.ConcreteName = mc.Name;
            }

            // Rebar ids on the section are positions within the list of steel materials, so they
            // are mapped to material-store ids first.
            int steelId = ResolveSteelMaterialId(rebar1);
            int stirrupId = ResolveSteelMaterialId(rebar2);
            StructuralMaterial ms;
            // Longitudinal fy and name come from the first rebar material; if it is not found, fy
            // stays 0 and later defaults take over.
            if (MaterialStoreAccess.TryGetMaterial(steelId, out ms) && ms != null)
            {
                row.FyLongMPa = ms.MinYeildFy;
                row.RebarLongName = ms.Name;
            }

            StructuralMaterial mst;
            // Stirrup fy comes from the second rebar material when found.
            if (MaterialStoreAccess.TryGetMaterial(stirrupId, out mst) && mst != null)
                row.FyShearMPa = mst.MinYeildFy;

            // If no stirrup steel is found, stirrups take the longitudinal fy.
            if (row.FyShearMPa < 1.0)
                row.FyShearMPa = row.FyLongMPa;
        }

        /// <summary>
        /// Maps TheRebarMaterialList index (1-based among steel entries) to TheMaterial id.
        /// </summary>
        private static int ResolveSteelMaterialId(int steelListIndex)
        {
            // Zero or negative positions map to id 0 without a search.
            if (steelListIndex <= 0)
                return 0;

            int steelCount = 0;
            // Material ids are walked from 1 to Material.Number, counting steel entries. Example:
            // id 1 concrete, ids 2 and 3 steel; steel position 2 resolves to id 3.
            for (int i = 1; i <= Material.Number; i++)
            {
                StructuralMaterial m;
                if (!MaterialStoreAccess.TryGetMaterial(i, out m) || m == null)
                    continue;
                // Only materials with MType 0 count as steel when walking the list.
                if (m.MType != 0)
                    continue;
                steelCount++;
                if (steelCount == steelListIndex)
                    return i;
            }
            // If the position is not found, the raw index is returned unchanged as the material
            // id.
            return steelListIndex;
        }

        /// <summary>
        /// Out-of-range or null arrays read as zero, so missing data shows as zero instead of
        /// throwing.
        /// </summary>
        private static double Safe(double[] a, int i)
        {
            if (a == null || i < 0 || i >= a.Length)
                return 0.0;
            return a[i];
        }

        /// <summary>
        /// Same bounds rule as Safe; a missing section index gives 0, which is then passed to the
        /// section lookup.
        /// </summary>
        private static int SafeInt(int[] a, int i)
        {
            if (a == null || i < 0 || i >= a.Length)
                return 0;
            return a[i];
        }

        /// <summary>
        /// Null arrays, out-of-range indexes and null entries all read as an empty string, which
        /// BuildSpan turns into "R".
        /// </summary>
        private static string SafeStr(string[] a, int i)
        {
            if (a == null || i < 0 || i >= a.Length || a[i] == null)
                return "";
            return a[i];
        }

        /// <summary>
        /// Returns required over provided, so 300 against 400 gives 0.75; values above 1 mean the
        /// provided steel is short.
        /// </summary>
        public static double Utilization(double required, double provided)
        {
            // Negative required means failure and yields 999, a sentinel that FormatUtilization
            // prints as a dash. Zero required gives zero use; zero provided against positive
            // demand also gives 999.
            if (required < 0.0)
                return 999.0;
            // This branch is reached only when required is exactly zero.
            if (required <= 0.0)
                return 0.0;
            if (provided <= 0.0)
                return 999.0;
            return required / provided;
        }

        /// <summary>
        /// Negative demand prints "FAIL" before Utilization is called, so only zero provided steel
        /// reaches the dash.
        /// </summary>
        public static string FormatUtilization(double required, double provided)
        {
            if (required < 0.0)
                return "FAIL";
            double u = Utilization(required, provided);
            // Any value of 900 or more is a sentinel, not a real ratio.
            if (u >= 900.0)
                return "—";
            // Example: required 400, provided 500 gives 80%.
            return (u * 100.0).ToString("0") + "%";
        }

        /// <summary>
        /// Emits the header, code blocks, not-claimed items, load modes and combinations,
        /// methodology, one block per span, one per support and the failed count, in that order. A
        /// null document gives an empty array. Several labels have only Arabic and English forms,
        /// so language 2 prints those in English.
        /// </summary>
        public static string[] FormatLines(BeamDesignCalcMemoDocument doc, int language)
        {
            if (doc == null)
                return new string[0];

            List<string> lines = new List<string>();
            string title = language == 1
                ? "مذكرة حسابية — تصميم الجائز"
                : (language == 2 ? "Расчётная записка — балка" : "Calculation memo — beam design");
            lines.Add(title);
            lines.Add(doc.BeamTitle ?? "");
            // The engine prefix is written literally in every language.
            lines.Add("AMS-Live-BeamRc · " + doc.EngineName);
            if (!string.IsNullOrEmpty(doc.CodeReferenceId))
                lines.Add((language == 1 ? "مرجع الكود: " : "Code ref: ") + doc.CodeReferenceId);
            AppendSplitLines(lines, doc.EngineNote);
            // The design-route rule line is always printed, whatever the document holds.
            lines.Add(BeamDesignRoute.FormatRule(language));
            if (!string.IsNullOrEmpty(doc.CodeReferenceBlock))
            {
                lines.Add("");
                AppendSplitLines(lines, doc.CodeReferenceBlock);
            }
            if (!string.IsNullOrEmpty(doc.CodeMappingBlock))
            {
                lines.Add("");
                AppendSplitLines(lines, doc.CodeMappingBlock);
            }
            if (doc.NotChecked != null && doc.NotChecked.Length > 0)
            {
                string ncHdr = language == 1 ? "غير مُدّعى / يحتاج قفل بند: "
                    : (language == 2 ? "Не заявлено: " : "Not claimed / needs clause lock: ");
                lines.Add(ncHdr);
                for (int ni = 0; ni < doc.NotChecked.Length; ni++)
                    lines.Add("  · " + doc.NotChecked[ni]);
            }

            lines.Add("");
            lines.Add(language == 1 ? "—— تراكيب / حالات التصميم ——"
                : (language == 2 ? "—— Комбинации / загружения ——" : "—— Design loads / combinations ——"));
            // Mode, load name and formula lines appear only when a mode was set by
            // ApplyGoverningLoads; a null load name prints as an empty value.
            if (!string.IsNullOrEmpty(doc.DesignLoadMode))
            {
                lines.Add((language == 1 ? "وضع التصميم الحالي: " : "Active design mode: ") + doc.DesignLoadMode);
                lines.Add((language == 1 ? "التحميل المستخدم في آخر تصميم: " : "Load used in last design: ") + doc.DesignLoadName);
                if (!string.IsNullOrEmpty(doc.DesignLoadFormula))
                    lines.Add((language == 1 ? "الصيغة: " : "Formula: ") + doc.DesignLoadFormula);
            }

            if (doc.DesignLoadCombinations != null)
            {
                for (int ci = 0; ci < doc.DesignLoadCombinations.Count; ci++)
                {
                    BeamDesignCalcMemoLoadCombo c = doc.DesignLoadCombinations[ci];
                    if (c == null)
                        continue;
                    // The star marks the combination used by the last interactive design.
                    string star = c.ActiveInUiDesign ? " ★" : "";
                    // Each combination prints as name, optional star, then "= formula" when a
                    // formula exists.
                    lines.Add("  · " + c.Name + star + (string.IsNullOrEmpty(c.Formula) ? "" : "  =  " + c.Formula));
                }
            }

            if (!string.IsNullOrEmpty(doc.GoverningScanNote))
                lines.Add(doc.GoverningScanNote);

            if (doc.MethodologyNotes != null && doc.MethodologyNotes.Length > 0)
            {
                lines.Add("");
                lines.Add(language == 1 ? "—— منهجية الحساب (شرح) ——"
                    : (language == 2 ? "—— Методика ——" : "—— Calculation methodology ——"));
                for (int mi = 0; mi < doc.MethodologyNotes.Length; mi++)
                    lines.Add("  · " + doc.MethodologyNotes[mi]);
            }

            lines.Add("");

            // Span blocks are printed in the order Build added them, one blank line after each.
            for (int i = 0; i < doc.Spans.Count; i++)
            {
                BeamDesignCalcMemoSpan row = doc.Spans[i];
                string dims = AmsLiveBeamRc.FormatSectionDims(
                    row.SectionType,
                    row.WidthMm,
                    row.HeightMm,
                    row.BfMm,
                    row.TfMm,
                    row.TwMm);
                // The span header text is English in every language, with label and section
                // dimensions.
                lines.Add(string.Format(
                    "—— Span {0} · {1} · {2} ——",
                    row.Span,
                    row.SectionLabel,
                    dims));
                // The compact route line depends on language and section type.
                lines.Add(BeamDesignRoute.CompactLine(language, row.SectionType));
                if (!row.SectionSupported)
                {
                    lines.Add(language == 1
                        ? "المقطع غير مدعوم في محرك التصميم (يُرسم فقط)."
                        : "Section type not designed by live engine.");
                }
                // The material line is printed only when FillMaterials found a concrete or steel
                // value.
                if (row.FcMPa > 0.0 || row.FyLongMPa > 0.0)
                {
                    lines.Add(string.Format(
                        "fc={0:0.#} MPa ({1})  fy={2:0.#} MPa ({3})  cover T/B={4:0}/{5:0} mm",
                        row.FcMPa,
                        row.ConcreteName ?? "",
                        row.FyLongMPa,
                        row.RebarLongName ?? "",
                        row.CoverTopMm,
                        row.CoverBotMm));
                }
                // An all-zero moment line is left out, for example when the solver has not run.
                if (row.MuPosKNm != 0.0 || row.MuNegKNm != 0.0)
                {
                    lines.Add(string.Format(
                        "Mu+={0:0.##} kN·m   Mu-={1:0.##} kN·m   (mid-span envelopes)",
                        row.MuPosKNm,
                        row.MuNegKNm));
                }
                // The governing line appears when either the Mu+ or the Vu combo name is set; any
                // missing names print as a dash.
                if (!string.IsNullOrEmpty(row.GovMuPosCombo) || !string.IsNullOrEmpty(row.GovVuCombo))
                {
                    lines.Add(string.Format(
                        "Governing: Mu+[{0}]  Mu-[{1}]  Vu[{2}]  Tu[{3}]",
                        row.GovMuPosCombo ?? "—",
                        row.GovMuNegCombo ?? "—",
                        row.GovVuCombo ?? "—",
                        row.GovTuCombo ?? "—"));
                }
                // Each flexure line prints required, provided, utilization and the OK/NG flag from
                // the row, so the flag and the percentage can come from different rules.
                lines.Add(string.Format(
                    "As top  req={0:0}  prov={1:0} mm²  util={2}  {3}",
                    row.AsReqTop,
                    row.AsProvTop,
                    FormatUtilization(row.AsReqTop, row.AsProvTop),
                    row.AsTopOk ? "OK" : "NG"));
                lines.Add(string.Format(
                    "As bot  req={0:0}  prov={1:0} mm²  util={2}  {3}",
                    row.AsReqBot,
                    row.AsProvBot,
                    FormatUtilization(row.AsReqBot, row.AsProvBot),
                    row.AsBotOk ? "OK" : "NG"));
                lines.Add(language == 1 ? "—— التسليح المنفَّذ ——" : "—— Provided reinforcement ——");
                lines.Add(string.Format(
                    "  Top: {0}   ({1:0} mm²)",
                    string.IsNullOrEmpty(row.BarsTopText) ? "—" : row.BarsTopText,
                    row.AsProvTop));
                lines.Add(string.Format(
                    "  Bot: {0}   ({1:0} mm²)",
                    string.IsNullOrEmpty(row.BarsBotText) ? "—" : row.BarsBotText,
                    row.AsProvBot));
                lines.Add(string.Format(
                    "  Stirrups: {0}",
                    string.IsNullOrEmpty(row.StirrupsText) ? "—" : row.StirrupsText));
                // One shear line combines the worst shear, torsion, required stirrup area and Al;
                // its OK flag reflects only the shear check.
                lines.Add(string.Format(
                    "Vu={0:0.##} kN   Tu={1:0.##} kN·m   Ast req={2:0} mm²/s   Al={3:0} mm²   {4}",
                    row.VuKN,
                    row.TuKNm,
                    row.AstReq,
                    row.AlTorsion,
                    row.ShearOk ? "OK" : "NG"));
                if (row.BentUpVbKN > 0.05)
                {
                    lines.Add(language == 1
                        ? string.Format(
                            "مكسح: Vb={0:0.##} kN  Av={1:0} mm²  α={2:0}°  (قص فقط — لا مساهمة في الفتل)",
                            row.BentUpVbKN,
                            row.BentUpAvMm2,
                            row.BentUpAlphaDeg)
                        : string.Format(
                            "Bent-up: Vb={0:0.##} kN  Av={1:0} mm²  α={2:0}°  (shear only — no torsion credit)",
                            row.BentUpVbKN,
                            row.BentUpAvMm2,
                            row.BentUpAlphaDeg));
                }

                // The long-term limit falls back to the immediate limit here as well, so a zero
                // long-term limit never prints.
                if (row.DeflectionComputed)
                {
                    lines.Add(string.Format(
                        "δ_i={0:0.##} mm (≤{1:0.##})  δ_lt={2:0.##} mm (≤{3:0.##})  L={4:0} mm   i:{5}  lt:{6}",
                        row.DeltaMm,
                        row.DeltaLimitMm,
                        row.DeltaLongTermMm,
                        row.DeltaLongTermLimitMm > 0.0 ? row.DeltaLongTermLimitMm : row.DeltaLimitMm,
                        row.SpanMm,
                        row.DeflectionOk ? "OK" : "NG",
                        row.DeflectionLongTermOk ? "OK" : "NG"));
                }
                // The crack block prints either the spacing form or the width form, never both.
                if (row.CrackComputed)
                {
                    if (row.CrackIsSpacing)
                    {
                        lines.Add(string.Format(
                            "tension bar spacing s={0:0} mm  s_max={1:0} mm   {2}",
                            row.CrackSpacingMm,
                            row.CrackSpacingLimitMm,
                            row.CrackOk ? "OK" : "NG"));
                    }
                    else
                    {
                        lines.Add(string.Format(
                            "crack w={0:0.###} mm (limit 0.3)   {1}",
                            row.CrackWmm,
                            row.CrackOk ? "OK" : "NG"));
                    }
                }
                if (row.SeismicComputed)
                {
                    lines.Add(string.Format(
                        "seismic stirrup s_max={0:0} mm   {1}",
                        row.SeismicMaxStirrupMm,
                        row.SeismicOk ? "OK" : "NG"));
                }
                if (row.LdMm > 0.0)
                {
                    lines.Add(string.Format(
                        "Ld≈{0:0} mm  splice≈{1:0} mm  Ktr={2:0.#} mm  ψt={3:0.##} ψs={4:0.##} (cb+Ktr)/db={5:0.##}",
                        row.LdMm,
                        row.SpliceMm,
                        row.LdKtrMm,
                        row.LdPsiT,
                        row.LdPsiS,
                        row.LdCbKtrOverDb));
                }

                // Both indices are always set by Build, so this line only drops for rows built
                // elsewhere.
                if (row.LeftSupportIndex > 0 || row.RightSupportIndex > 0)
                {
                    lines.Add(language == 1
                        ? string.Format("مسندا الفتحة: يسار=Su{0}  يمين=Su{1}",
                            row.LeftSupportIndex, row.RightSupportIndex)
                        : string.Format("Span supports: left=Su{0}  right=Su{1}",
                            row.LeftSupportIndex, row.RightSupportIndex));
                }
                lines.Add("");
            }

            // Support blocks follow all span blocks, skipping null entries.
            if (doc.Supports != null && doc.Supports.Count > 0)
            {
                lines.Add(language == 1 ? "—— حسابات المساند (محطات الارتكاز) ——"
                    : (language == 2 ? "—— Расчёт опор ——" : "—— Support station calculations ——"));
                for (int su = 0; su < doc.Supports.Count; su++)
                {
                    BeamDesignCalcMemoSupport s = doc.Supports[su];
                    if (s == null)
                        continue;
                    // The header shows support number, role text and width in millimetres.
                    lines.Add(string.Format(
                        "—— Support {0} · {1} · width={2:0} mm ——",
                        s.Support,
                        s.Role ?? "",
                        s.WidthMm));
                    lines.Add(string.Format(
                        "Mu+={0:0.##} kN·m   Mu-={1:0.##} kN·m",
                        s.MuPosKNm,
                        s.MuNegKNm));
                    if (!string.IsNullOrEmpty(s.GovMuPosCombo) || !string.IsNullOrEmpty(s.GovMuNegCombo))
                    {
                        lines.Add(string.Format(
                            "Governing Mu: +[{0}]  -[{1}]",
                            s.GovMuPosCombo ?? "—",
                            s.GovMuNegCombo ?? "—"));
                    }
                    lines.Add(string.Format(
                        "As top  req={0:0}  prov={1:0} mm²  util={2}  {3}",
                        s.AsReqTop,
                        s.AsProvTop,
                        FormatUtilization(s.AsReqTop, s.AsProvTop),
                        s.AsTopOk ? "OK" : "NG"));
                    lines.Add(string.Format(
                        "As bot  req={0:0}  prov={1:0} mm²  util={2}  {3}",
                        s.AsReqBot,
                        s.AsProvBot,
                        FormatUtilization(s.AsReqBot, s.AsProvBot),
                        s.AsBotOk ? "OK" : "NG"));
                    lines.Add(language == 1 ? "—— التسليح المنفَّذ ——" : "—— Provided reinforcement ——");
                    lines.Add(string.Format(
                        "  Top: {0}   ({1:0} mm²)",
                        string.IsNullOrEmpty(s.BarsTopText) ? "—" : s.BarsTopText,
                        s.AsProvTop));
                    lines.Add(string.Format(
                        "  Bot: {0}   ({1:0} mm²)",
                        string.IsNullOrEmpty(s.BarsBotText) ? "—" : s.BarsBotText,
                        s.AsProvBot));
                    lines.Add(string.Format(
                        "  Stirrups L: {0}",
                        string.IsNullOrEmpty(s.StirrupsLeftText) ? "—" : s.StirrupsLeftText));
                    lines.Add(string.Format(
                        "  Stirrups R: {0}",
                        string.IsNullOrEmpty(s.StirrupsRightText) ? "—" : s.StirrupsRightText));
                    // Each face shows its shear, required stirrup area and governing combo in
                    // brackets, with left and right OK flags at the end.
                    lines.Add(string.Format(
                        "Vu L={0:0.##} kN (Ast={1:0}) [{2}]   Vu R={3:0.##} kN (Ast={4:0}) [{5}]   {6}/{7}",
                        s.VuLeftKN,
                        s.AstReqLeft,
                        s.GovVuLeftCombo ?? "—",
                        s.VuRightKN,
                        s.AstReqRight,
                        s.GovVuRightCombo ?? "—",
                        s.ShearLeftOk ? "OK" : "NG",
                        s.ShearRightOk ? "OK" : "NG"));
                    // Torsion per face has no OK flag; it prints the value, Al and combo only.
                    lines.Add(string.Format(
                        "Tu L={0:0.##} kN·m (Al={1:0}) [{2}]   Tu R={3:0.##} kN·m (Al={4:0}) [{5}]",
                        s.TuLeftKNm,
                        s.AlLeft,
                        s.GovTuLeftCombo ?? "—",
                        s.TuRightKNm,
                        s.AlRight,
                        s.GovTuRightCombo ?? "—"));
                    // Spacing is printed in centimetres, as stored by BuildSupport.
                    if (s.StirrupSpacingLeftCm > 0.0 || s.StirrupSpacingRightCm > 0.0)
                    {
                        lines.Add(string.Format(
                            "Stirrup spacing L/R = {0:0}/{1:0} cm",
                            s.StirrupSpacingLeftCm,
                            s.StirrupSpacingRightCm));
                    }
                    lines.Add("");
                }
            }

            // The failed count comes from the shared span checks only; support NG flags do not add
            // to it.
            if (doc.FailedSpanCount > 0)
            {
                lines.Add(language == 1
                    ? "فتحات بحاجة لمراجعة: " + doc.FailedSpanCount
                    : "Spans needing review: " + doc.FailedSpanCount);
            }

            return lines.ToArray();
        }

        /// <summary>
        /// Joins the output of FormatLines into one string in the same order.
        /// </summary>
        public static string FormatText(BeamDesignCalcMemoDocument doc, int language)
        {
            string[] lines = FormatLines(doc, language);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < lines.Length; i++)
            {
                // Lines are joined with no trailing newline, and empty entries stay as blank
                // lines.
                if (i > 0)
                    sb.AppendLine();
                sb.Append(lines[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Splits a multi-line block into separate lines. An empty or null block adds nothing, and
        /// a trailing newline adds a final empty line: "a\r\nb\n" gives "a", "b" and "".
        /// </summary>
        private static void AppendSplitLines(List<string> lines, string block)
        {
            if (string.IsNullOrEmpty(block) || lines == null)
                return;
            // Mixed line endings are normalised, so CRLF, CR and LF blocks each split into the
            // same lines.
            string[] parts = block.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            for (int i = 0; i < parts.Length; i++)
                lines.Add(parts[i] ?? "");
        }
    }
}
