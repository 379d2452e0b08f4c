/*
 * Static UI-side helpers for cables: localized captions, selection state, turning a chosen
 * definition into an unstretched length L0, guarded add/apply/delete edits, and helpers that
 * display results and drawn shapes. Every edit first passes Editable, which refuses changes while
 * Myglobals.IfAnalysis is 1. A successful edit then calls Changed, which clears CableResults and
 * marks the file as modified. ApplyDefinition, AddWithDefaults and Apply all go through Resolve,
 * which sets the cable's section, mode, value, end and L0 before the cable is written to
 * CableStore. The drawing helpers combine CableStore geometry, stored CableResults and the global
 * displacement array to place sampled catenary points in plain or deformed views.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using DRADEREX.Analysis;
using MIBEZO.Core.Model;
using MIBEZO.Classes;

namespace MIBEZO
{
    public static class CableUi
    {
        // Row defaults for new cables.
        public static string DefaultSection = "";
        /// <summary>
        /// 'L' matches the branch Resolve falls into for any mode other than 'T' or 'S'.
        /// </summary>
        public static char DefaultMode = 'L';
        /// <summary>
        /// With mode 'L', a value of 0 makes Resolve use the chord length as L0.
        /// </summary>
        public static double DefaultValue = 0;
        /// <summary>
        /// Resolve keeps only 0 or 1 for the end and replaces anything else with 0.
        /// </summary>
        public static int DefaultEnd = 0;

        /// <summary>
        /// A single highlighted cable index, with 0 meaning none. IsSelected counts it as selected,
        /// but it is not in SelectedSet, so SelectedCount and DeleteSelected ignore it.
        /// </summary>
        public static int Highlight = 0;

        /// <summary>
        /// Holds 1-based cable indices. Because it is a set, selecting the same cable twice stores
        /// it once.
        /// </summary>
        private static readonly HashSet<int> SelectedSet = new HashSet<int>();

        public static bool IsSelected(int cable)
        {
            // Indices of 0 or below are never selected, so a Highlight of 0 cannot mark anything.
            return cable > 0 && (SelectedSet.Contains(cable) || Highlight == cable);
        }
        /// <summary>
        /// Clears the highlight as well as the set.
        /// </summary>
        public static void ClearSelection() { SelectedSet.Clear(); Highlight = 0; }
        public static void SetSelected(int cable, bool on)
        {
            // Indices below 1 are ignored, but nothing checks the upper bound against the cable
            // count.
            if (cable < 1) return;
            if (on) SelectedSet.Add(cable); else SelectedSet.Remove(cable);
        }
        public static int SelectedCount() { return SelectedSet.Count; }

        /// <summary>
        /// Deletes every cable in SelectedSet and returns how many succeeded. For example, with 3
        /// selected and 1 failing it returns 2 and keeps the first failure message in err.
        /// </summary>
        public static int DeleteSelected(out string err)
        {
            // err starts as null so that only the first failing Delete message is kept.
            err = null;
            // On a locked model it returns 0 and leaves the selection as it is.
            if (!Editable(out err)) return 0;
            var list = new List<int>(SelectedSet);
            // Sorting ascending and then looping backwards deletes the highest index first. Cables
            // are addressed by their position in CableStore.All(), so lower indices still in the
            // list keep naming the intended cables if deleting shifts the ones after them.
            list.Sort();
            int done = 0;
            for (int i = list.Count - 1; i >= 0; i--)
            {
                string e;
                if (Delete(list[i], out e)) done++;
                else if (err == null) err = e;
            }
            // The selection is cleared even when some deletions failed.
            ClearSelection();
            // Orphan joints are swept once, after the whole batch, and only if at least one cable
            // was removed.
            if (done > 0)
                RemoveOrphanJointsAfterCableEdit();
            return done;
        }



        // ============================================================
        // Language
        // ============================================================
        public static string T(string en, string ar, string ru)
        {
            // Passes the English, Arabic and Russian texts to UiLang.T, which returns the one for
            // the current language.
            return UiLang.T(en, ar, ru);
        }
        /// <summary>
        /// The captions are properties, so each read calls T again and follows a language switch.
        /// </summary>
        public static string TxtDrawCable { get { return T("Draw Cable", "رسم كابل", "Нарисовать кабель"); } }
        public static string TxtDrawCableTip { get { return T("Draw Cable (Plan, Elev)", "رسم كابل (مسقط، واجهة)", "Нарисовать кабель (план, фасад)"); } }
        public static string TxtCableProps { get { return T("Cable Properties...", "خصائص الكابل...", "Свойства кабеля..."); } }
        public static string TxtCableDefs { get { return T("Cable Definitions...", "تعريفات الكابل...", "Определения кабеля..."); } }
        public static string TxtCableAssign { get { return T("Assign Cable Definition...", "إسناد تعريف الكابل...", "Назначить определение кабеля..."); } }
        public static string TxtCableResults { get { return T("Cable Results...", "نتائج الكابلات...", "Результаты кабелей..."); } }
        public static string TxtCable { get { return T("Cable", "الكابل", "Кабель"); } }
        public static string TxtName { get { return T("Name", "الاسم", "Имя"); } }
        public static string TxtAddDef { get { return T("Add New Definition...", "إضافة تعريف جديد...", "Добавить определение..."); } }
        public static string TxtCopyDef { get { return T("Add Copy of Definition...", "إضافة نسخة من التعريف...", "Добавить копию определения..."); } }
        public static string TxtModifyDef { get { return T("Modify/Show Definition...", "تعديل/إظهار التعريف...", "Изменить/показать определение..."); } }
        public static string TxtDeleteDef { get { return T("Delete Definition", "حذف التعريف", "Удалить определение"); } }
        public static string TxtBadName { get { return T("Enter a name for the cable definition.", "أدخل اسماً لتعريف الكابل.", "Введите имя определения кабеля."); } }
        public static string TxtNameTaken { get { return T("This name is already used.", "هذا الاسم مستخدم مسبقاً.", "Это имя уже используется."); } }
        public static string TxtLength { get { return T("Length (chord)", "الطول (الوتر)", "Длина (хорда)"); } }
        public static string TxtWeight { get { return T("Self-weight", "الوزن الذاتي", "Собственный вес"); } }
        public static string TxtProperty { get { return T("Cable definition", "تعريف الكابل", "Определение кабеля"); } }
        public static string TxtNoSelected { get { return T("No cables are selected.", "لا توجد كابلات محددة.", "Кабели не выбраны."); } }
        public static string TxtL0 { get { return T("Unstretched L0", "الطول غير المشدود L0", "Длина без натяжения L0"); } }
        public static string TxtNewCables { get { return T("(new cables)", "(الكابلات الجديدة)", "(новые кабели)"); } }
        public static string TxtSection { get { return T("Section / material", "المقطع / المادة", "Сечение / материал"); } }
        public static string TxtDefineBy { get { return T("Define by", "التعريف بواسطة", "Задать через"); } }
        public static string TxtModeL { get { return T("Unstretched length L0 (m)", "الطول غير المشدود L0 (م)", "Длина без натяжения L0 (м)"); } }
        public static string TxtModeLNew { get { return T("L0 = chord length", "L0 = طول الوتر", "L0 = длина хорды"); } }
        public static string TxtModeT { get { return T("Pretension (kN)", "الشد المسبق (كن)", "Предварительное натяжение (кН)"); } }
        public static string TxtModeS { get { return T("Mid-span sag (m)", "التدلي في المنتصف (م)", "Провис в середине пролёта (м)"); } }
        public static string TxtEnd { get { return T("Pretension at", "الشد المسبق عند", "Натяжение на"); } }
        public static string TxtEndI { get { return T("End I", "الطرف I", "Конец I"); } }
        public static string TxtEndJ { get { return T("End J", "الطرف J", "Конец J"); } }
        public static string TxtValue { get { return T("Value", "القيمة", "Значение"); } }
        public static string TxtChord { get { return T("Chord", "الوتر", "Хорда"); } }
        public static string TxtDelete { get { return T("Delete cable", "حذف الكابل", "Удалить кабель"); } }
        public static string TxtCase { get { return T("Case", "الحالة التحميلية", "Загружение"); } }
        public static string TxtTI { get { return T("T at I (kN)", "الشد عند I (كن)", "Натяжение в I (кН)"); } }
        public static string TxtTJ { get { return T("T at J (kN)", "الشد عند J (كن)", "Натяжение в J (кН)"); } }
        public static string TxtSag { get { return T("Sag (m)", "التدلي (م)", "Провис (м)"); } }
        public static string TxtState { get { return T("State", "الوضع", "Состояние"); } }
        public static string TxtConv { get { return T("Converged", "متقارب", "Сошлось"); } }
        public static string TxtJoints { get { return T("Joints I-J", "العقد I-J", "Узлы I-J"); } }
        public static string TxtNoResults { get { return T("No cable results. Run the analysis first.", "لا توجد نتائج للكابلات. شغّل التحليل أولاً.", "Нет результатов кабелей. Сначала выполните расчёт."); } }
        public static string TxtLocked { get { return T("Unlock the model (analysis results are shown) before editing cables.", "افتح قفل النموذج (نتائج التحليل معروضة) قبل تعديل الكابلات.", "Разблокируйте модель (показаны результаты расчёта) перед изменением кабелей."); } }
        public static string TxtNoSection { get { return T("No valid frame section (E and area) for the cable.", "لا يوجد مقطع إطار صالح (E والمساحة) للكابل.", "Нет допустимого сечения стержня (E и площадь) для кабеля."); } }
        public static string TxtBadValue { get { return T("Enter a positive number.", "أدخل رقماً موجباً.", "Введите положительное число."); } }
        public static string TxtNoL0 { get { return T("No unstretched length gives this value.", "لا يوجد طول غير مشدود يعطي هذه القيمة.", "Нет длины без натяжения для этого значения."); } }
        public static string TxtNeedW { get { return T("Sag input needs a section with self-weight (w > 0).", "إدخال التدلي يتطلب مقطعاً له وزن ذاتي (w > 0).", "Для провиса нужно сечение с собственным весом (w > 0)."); } }
        public static string TxtWarnings { get { return T("Warnings", "تحذيرات", "Предупреждения"); } }

        public static string StateText(CableState s)
        {
            // Any state other than Taut or Slack, including Straight, shows the "Straight" text.
            switch (s)
            {
                case CableState.Taut: return T("Taut", "مشدود", "Натянут");
                case CableState.Slack: return T("Slack", "مرتخٍ", "Провисший");
                default: return T("Straight", "مستقيم", "Прямой");
            }
        }

        // ---------------- Values ---------------------------------------

        private static readonly CultureInfo ci = CultureInfo.InvariantCulture;

        // Sections that can support a cable: any section of a material whose
        // E and area resolve (so the catenary EA is defined).
        public static List<string> CableSections()
        {
            var names = new List<string>();
            int n = 0;
            // If the section count cannot be read, n stays 0 and the list comes back empty.
            try { n = StructuralModelAnalysisBridge.GetSectionCount(); } catch { }
            for (int i = 1; i <= n; i++)
            {
                StructuralSection sec;
                // Sections are numbered from 1. Missing or unnamed entries are skipped.
                if (!(SectionStoreAccess.TryGetSection(i, out sec) && sec != null) || string.IsNullOrEmpty(sec.Name))
                    continue;
                double ea, w;
                // A section is listed only if CableStore.Props can give EA and weight for it.
                if (CableStore.Props(sec.Name, out ea, out w)) names.Add(sec.Name);
            }
            return names;
        }

        /// <summary>
        /// Builds a label such as "S1 / M1  EA=150 kN, w=12.5 N/m" for ea 150000 and w 12.5. The
        /// material part is left out when it cannot be found, and the EA/w part is left out when
        /// Props fails.
        /// </summary>
        public static string SectionLabel(string sec)
        {
            // EA in kN and w in N/m, with the material behind the section.
            int si = CableStore.FindSection(sec);
            string mat = "";
            StructuralSection section;
            // A non-positive index from FindSection skips the material lookup, so the label falls
            // back to the section name.
            if (si > 0 && SectionStoreAccess.TryGetSection(si, out section) && section != null)
            {
                StructuralMaterial m;
                if (MaterialStoreAccess.TryGetMaterial(section.Material, out m) && m != null) mat = m.Name;
            }
            double ea, w;
            string props = CableStore.Props(sec, out ea, out w)
                ? "  EA=" + (ea / 1000.0).ToString("0.###", ci) + " kN, w=" + w.ToString("0.###", ci) + " N/m"
                : "";
            return sec + (string.IsNullOrEmpty(mat) ? "" : " / " + mat) + props;
        }

        public static double Chord(CableDef d)
        {
            double[] pi = CableStore.JointXYZ(d.JointI), pj = CableStore.JointXYZ(d.JointJ);
            return Math.Sqrt((pj[0]-pi[0])*(pj[0]-pi[0]) + (pj[1]-pi[1])*(pj[1]-pi[1]) + (pj[2]-pi[2])*(pj[2]-pi[2]));
        }

        // Resolve the chosen definition to a working L0. Returns false + err on failure.
        public static bool Resolve(CableDef d, string section, char mode, double value, int end, out string err)
        {
            err = null;
            double ea, w;
            // A section without usable EA/w fails here, before d is touched.
            if (!CableStore.Props(section, out ea, out w)) { err = TxtNoSection; return false; }
            double l0 = -1;
            if (mode == 'T')
            {
                // !(value > 0) also rejects NaN, so a pretension must be a finite positive number.
                if (!(value > 0) || double.IsInfinity(value)) { err = TxtBadValue; return false; }
                // Any end other than 0 or 1 is quietly replaced with 0 rather than rejected.
                if (end != 0 && end != 1) end = 0;
                l0 = CatenaryCable.L0FromTension(CableStore.JointXYZ(d.JointI), CableStore.JointXYZ(d.JointJ), ea, w, value, end);
            }
            else if (mode == 'S')
            {
                if (!(value > 0) || double.IsInfinity(value)) { err = TxtBadValue; return false; }
                // Sag input cannot be solved without self-weight, so w must be positive.
                if (!(w > 0)) { err = TxtNeedW; return false; }
                l0 = CatenaryCable.L0FromSag(CableStore.JointXYZ(d.JointI), CableStore.JointXYZ(d.JointJ), ea, w, value);
                // Sag input has no end choice, so the stored end is reset to 0.
                end = 0;
            }
            else
            {
                // Any unknown mode character is treated as length input and stored as 'L'.
                mode = 'L';
                // Zero is allowed here and means "use the chord length". For example, a value of 0
                // between joints 5 m apart gives L0 = 5.
                if (!(value >= 0) || double.IsInfinity(value) || double.IsNaN(value)) { err = TxtBadValue; return false; }
                l0 = value > 0 ? value : Chord(d);
                end = 0;
            }
            // Catches solver results from L0FromTension or L0FromSag that are zero, negative, NaN
            // or infinite.
            if (!(l0 > 0) || double.IsNaN(l0) || double.IsInfinity(l0)) { err = TxtNoL0; return false; }
            // d is changed only after every check has passed, so a failed Resolve leaves the cable
            // as it was.
            d.Section = section;
            d.L0 = l0;
            d.Mode = mode;
            // In 'L' mode the length is kept only in L0 and Value is stored as 0. For example, an
            // input of 12 gives L0 = 12 and Value = 0.
            d.Value = mode == 'L' ? 0 : value;
            d.End = end;
            return true;
        }

        // Cables can only be edited while no analysis results are shown.
        private static bool Editable(out string err)
        {
            err = null;
            // An IfAnalysis value of 1 means results are shown, so all cable edits are refused
            // until the model is unlocked.
            if (Myglobals.IfAnalysis == 1)
            {
                err = TxtLocked;
                return false;
            }
            return true;
        }

        public static string FirstSection()
        {
            var secs = CableSections();
            // Matching ignores case, so DefaultSection is returned with its own spelling as long
            // as some available section matches it.
            if (!string.IsNullOrEmpty(DefaultSection) && secs.Exists(delegate(string x) { return string.Equals(x, DefaultSection, StringComparison.OrdinalIgnoreCase); }))
                return DefaultSection;
            // Otherwise the first usable section is returned, or an empty string when there is
            // none.
            return secs.Count > 0 ? secs[0] : "";
        }

        /// <summary>Bind a cable to a stored definition row (by index) and recompute its L0.</summary>
        public static bool ApplyDefinition(int cable, int definitionIndex, out string err)
        {
            // err comes from Editable here, so a locked model reports TxtLocked.
            if (!Editable(out err)) return false;
            StructuralCableDefinition def;
            // A definition index with no stored row is reported with the name-error text.
            if (!CableDefinitionStoreAccess.TryGet(definitionIndex, out def) || def == null)
            {
                err = TxtBadName;
                return false;
            }
            CableDef d;
            double value;
            // Errors from CableStore.Get, such as an index out of range, are turned into err
            // instead of being thrown.
            try { d = CableStore.Get(cable); }
            catch (Exception e) { err = e.Message; return false; }

            value = def.Mode == 'L' ? def.Value : def.Value;
            // On failure, DefinitionIndex is not changed and nothing is written.
            if (!Resolve(d, def.SectionName, def.Mode, value, def.End, out err)) return false;
            // The definition index is recorded only after Resolve has set L0 from that definition.
            d.DefinitionIndex = definitionIndex;
            // The cable from Get is written back so that the resolved L0 and the definition link
            // are stored.
            CableStore.Write(d);
            Changed();
            return true;
        }

        // ---------------- Mutations (editable = model not analyzed) -----

        /// <summary>Add a cable on joints (ji,jj); definition from <see cref="CableDefinitionStoreAccess.DefaultDefinitionIndex"/>. Returns the new index (>0) or 0.</summary>
        public static int AddWithDefaults(int ji, int jj, out string err)
        {
            if (!Editable(out err)) return 0;
            // Joints are 1-based and must be distinct and within the current joint count.
            int nj = StructuralModelAnalysisBridge.GetJointCount();
            if (ji < 1 || jj < 1 || ji > nj || jj > nj || ji == jj) { err = "joints"; return 0; }
            var d = new CableDef { JointI = ji, JointJ = jj };
            // Distinct joint numbers can still sit at the same position, and a zero chord gives no
            // usable L0.
            if (!(Chord(d) > 0)) { err = TxtNoL0; return 0; }
            // The default definition is ensured before its index is read.
            CableDefinitionStoreAccess.EnsureDefault();
            int defIdx = CableDefinitionStoreAccess.DefaultDefinitionIndex();
            StructuralCableDefinition def = null;
            CableDefinitionStoreAccess.TryGet(defIdx, out def);
            // If the default row has no section, the first definition row that has a section name
            // is used instead.
            if (def == null || string.IsNullOrWhiteSpace(def.SectionName))
            {
                for (int i = 1; i <= CableDefinition.Number; i++)
                {
                    StructuralCableDefinition candidate;
                    if (!CableDefinitionStoreAccess.TryGet(i, out candidate) || candidate == null) continue;
                    if (string.IsNullOrWhiteSpace(candidate.SectionName)) continue;
                    def = candidate;
                    defIdx = i;
                    break;
                }
            }
            // With no definition that names a section, nothing is added.
            if (def == null || string.IsNullOrWhiteSpace(def.SectionName))
            {
                err = TxtNoSection;
                return 0;
            }
            // The definition's mode, value and end are resolved against this cable's own chord, so
            // the same definition can give different L0 values.
            if (!Resolve(d, def.SectionName, def.Mode, def.Value, def.End, out err)) return 0;
            d.DefinitionIndex = defIdx;
            // CableStore.Add returns the new cable's index, which becomes the return value.
            int added = CableStore.Add(d);
            Changed();
            return added;
        }

        // Compatibility path for old commands/imports; the UI uses ApplyDefinition.
        public static bool Apply(int cable, string section, char mode, double value, int end, out string err)
        {
            // Works like ApplyDefinition, but it takes the section and mode directly and leaves
            // the cable's DefinitionIndex unchanged.
            if (!Editable(out err)) return false;
            CableDef d;
            try { d = CableStore.Get(cable); }
            catch (Exception e) { err = e.Message; return false; }
            if (!Resolve(d, section, mode, value, end, out err)) return false;
            CableStore.Write(d);
            Changed();
            return true;
        }

        public static bool Delete(int cable, out string err)
        {
            if (!Editable(out err)) return false;
            try { CableStore.Delete(cable); }
            catch (Exception e) { err = e.Message; return false; }
            // Clears the highlight if it pointed at the deleted cable. Joint cleanup is left to
            // the caller, as DeleteSelected does.
            if (Highlight == cable) Highlight = 0;
            Changed();
            return true;
        }

        /// <summary>
        /// After deleting cables, drop joints that are no longer connected.
        /// </summary>
        public static void RemoveOrphanJointsAfterCableEdit()
        {
            try
            {
                // Any exception is swallowed, so a failed sweep leaves the joints in place without
                // a message.
                StructuralModelMutationService.RemoveUnconnectedJoints();
            }
            catch
            {
                // No UI dialog here.
            }
        }

        // Cable edits invalidate the results and mark the file changed.
        private static void Changed()
        {
            // Results no longer match the edited cables, so they are dropped. The file is also
            // flagged as changed.
            CableResults.Clear();
            Myglobals.TheFileIsChanged = 1;
        }

        // ---------------- Manager display rows --------------------------

        public static string CableLabel(int i, CableDef d)
        {
            // Produces a row such as "3:  5 - 8  (S1, L0=12.3450 m)".
            return i.ToString(ci) + ":  " + d.JointI.ToString(ci) + " - " + d.JointJ.ToString(ci) +
                "  (" + d.Section + ", L0=" + d.L0.ToString("0.0000", ci) + " m)";
        }

        // Rows for the results manager for one case/combo; empty if none.
        //
        // Columns: cable index, joints i-j, Ti, Tj, sag, state,
        // converged — in kN and metres.
        public static List<string[]> ResultRows(string name, bool combo)
        {
            var rows = new List<string[]>();
            CableCaseResult r = CableResults.Get(name, combo);
            // No stored result for this case or combination gives an empty list.
            if (r == null || r.TI == null) return rows;
            List<CableDef> cables = CableStore.All();
            // Result arrays are 1-based with slot 0 unused, so row c describes cable c.
            for (int c = 1; c < r.TI.Length; c++)
            {
                // The joint column is left blank for result slots beyond the current cable count.
                string j2 = c - 1 < cables.Count ? cables[c-1].JointI.ToString(ci) + "-" + cables[c-1].JointJ.ToString(ci) : "";
                // End tensions are divided by 1000 for kN. The Converged flag belongs to the whole
                // case, so every row shows the same value.
                rows.Add(new string[]
                {
                    c.ToString(ci), j2,
                    (r.TI[c]/1000.0).ToString("0.000", ci), (r.TJ[c]/1000.0).ToString("0.000", ci),
                    r.Sag != null ? r.Sag[c].ToString("0.0000", ci) : "",
                    r.State != null ? StateText(r.State[c]) : "",
                    r.Converged ? T("Yes", "نعم", "Да") : T("No", "لا", "Нет")
                });
            }
            return rows;
        }

        // Case/combo to display: the one the post-process bar points at, falling
        // back to the first solved case.
        public static bool DisplayedCase(out string name, out bool combo)
        {
            name = null; combo = false;
            try
            {
                // A value of 2 selects a combination. The selected indices are 0-based while the
                // load stores are 1-based, hence the + 1.
                if (Myglobals.PatternOrCompinationD == 2)
                {
                    combo = true;
                    name = LoadsStoreAccess.EnsureLoadCombination(Myglobals.SelectedLoadCompinationD + 1).Name;
                }
                else
                    name = LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPatternD + 1).Name;
            }
            catch { name = null; }
            // The chosen case counts only if cable results were stored for it.
            if (name != null && CableResults.Get(name, combo) != null) return true;
            // Fall back to whatever case was solved.
            List<string> avail = CableResults.Names(false);
            // Falls back to the first solved load case, never a combination, and resets combo to
            // false.
            if (avail.Count > 0) { name = avail[0]; combo = false; return true; }
            return false;
        }

        // Drawn position of joint j (1-based), scaled by the deformed contribution
        // when requested. Derived, never stored.
        public static void JointDisplayXYZ(int joint, bool deformedView, out double x, out double y, out double z)
        {
            x = StructuralModelAnalysisBridge.GetX(joint);
            y = StructuralModelAnalysisBridge.GetY(joint);
            z = StructuralModelAnalysisBridge.GetZ(joint);
            // The undeformed position is returned when no deformed view is requested or the joint
            // index is below 1.
            if (!deformedView || joint < 1) return;
            try
            {
                // Rows 0–2 of UDispAll hold the three translations for each joint column. A
                // missing or too-small array leaves the undeformed position.
                if (Globals.UDispAll == null || Globals.UDispAll.GetLength(0) < 3 ||
                    Globals.UDispAll.GetLength(1) < joint) return;
                // The displacement columns are 0-based while joint numbers start at 1.
                int j0 = joint - 1;
                double dx, dy, dz;
                AnalysisModel.ScaleDeformedOffset(Globals.UDispAll[0, j0], Globals.UDispAll[1, j0], Globals.UDispAll[2, j0],
                    Myglobals.DeformationScale, out dx, out dy, out dz);
                x += dx; y += dy; z += dz;
            }
            catch { }
        }

        // Are we drawing a deformed view with scaling?
        public static bool IsDeformedDisplay()
        {
            // A deformed view needs analysis results on screen with DrawDiagram set to 3.
            if (Myglobals.IfAnalysis != 1 || Myglobals.DrawDiagram != 3) return false;
            // Any nonzero one of these three flags turns the deformed view off.
            if (Myglobals.TahreekMaskatelev != 0 || Myglobals.TahreekMaskat2d != 0 ||
                Myglobals.TahreekMaskat3d != 0) return false;
            try
            {
                // An exception while reading this flag is ignored, and the view stays deformed.
                if (GlAnalysisDiagram.SuppressDiagramsForNav) return false;
            }
            catch { }
            return true;
        }

        // Sampled chord->catenary points for a cable, translated by its endpoint
        // displacement for the deformed view:
        // p(t) = lerp(I,J) + shape(t) - lerp(I,J)_undeformed.
        public static double[][] ShapePoints(int cable, CableCaseResult res, bool deformedView, int n)
        {
            List<CableDef> cables = CableStore.All();
            // Returns null for an out-of-range cable or fewer than 2 samples, since t divides by n
            // - 1.
            if (cable < 1 || cable > cables.Count || n < 2) return null;
            // Cable numbers are positions in CableStore.All(), starting at 1.
            CableDef d = cables[cable - 1];
            double[] pi = CableStore.JointXYZ(d.JointI), pj = CableStore.JointXYZ(d.JointJ);
            var pts = new double[n][];
            for (int i = 0; i < n; i++) pts[i] = new double[3];
            try
            {
                // Shape from the result's stored ends, L0, EA and weight; otherwise from the section.
                double[] xi = pi, xj = pj;
                double l0 = d.L0;
                double ea, w;
                // The stored result geometry and properties are used only when every array is
                // present for this cable, so the drawn shape matches the solved state.
                if (res != null && res.XI != null && cable < res.XI.Length && res.XI[cable] != null
                    && res.XJ != null && res.XJ[cable] != null
                    && res.L0 != null && cable < res.L0.Length && !double.IsNaN(res.L0[cable])
                    && res.EA != null && cable < res.EA.Length
                    && res.W != null && cable < res.W.Length)
                {
                    xi = res.XI[cable];
                    xj = res.XJ[cable];
                    l0 = res.L0[cable];
                    ea = res.EA[cable];
                    w = res.W[cable];
                }
                else
                {
                    // Throwing here jumps to the straight-chord fallback in the catch block.
                    if (!CableStore.Props(d.Section, out ea, out w)) throw new InvalidOperationException();
                }
                // Shape fills pts with n samples from xi to xj. The offset below then moves those
                // samples onto the drawn ends.
                CatenaryCable.Shape(xi, xj, l0, ea, w, n, pts);

                // Base = the model's own drawn ends (deformed if asked) minus the
                // shape's ends, blended along the span.
                double ix, iy, iz, jx, jy, jz;
                // In a deformed view the ends are the scaled, displaced joint positions. Otherwise
                // they are the stored coordinates.
                if (deformedView)
                {
                    JointDisplayXYZ(d.JointI, true, out ix, out iy, out iz);
                    JointDisplayXYZ(d.JointJ, true, out jx, out jy, out jz);
                }
                else { ix = pi[0]; iy = pi[1]; iz = pi[2]; jx = pj[0]; jy = pj[1]; jz = pj[2]; }
                for (int k = 0; k < n; k++)
                {
                    // t runs evenly from 0 to 1. With n = 5 it takes the values 0, 0.25, 0.5, 0.75
                    // and 1.
                    double t = (double)k / (n - 1);
                    pts[k][0] += (1 - t) * (ix - xi[0]) + t * (jx - xj[0]);
                    pts[k][1] += (1 - t) * (iy - xi[1]) + t * (jy - xj[1]);
                    pts[k][2] += (1 - t) * (iz - xi[2]) + t * (jz - xj[2]);
                }
                return pts;
            }
            catch
            {
                // Degenerate/inadmissible inputs: fall back to straight chord.
                if (deformedView)
                {
                    // The fallback draws a straight line between the displaced ends, so the cable
                    // still meets its joints in the deformed view.
                    double ix, iy, iz, jx, jy, jz;
                    JointDisplayXYZ(d.JointI, true, out ix, out iy, out iz);
                    JointDisplayXYZ(d.JointJ, true, out jx, out jy, out jz);
                    for (int k = 0; k < n; k++)
                    {
                        double t = (double)k / (n - 1);
                        pts[k][0] = ix + t * (jx - ix);
                        pts[k][1] = iy + t * (jy - iy);
                        pts[k][2] = iz + t * (jz - iz);
                    }
                    return pts;
                }
                // In the undeformed view the fallback is the straight chord between the stored
                // joint positions.
                for (int k = 0; k < n; k++)
                {
                    double t = (double)k / (n - 1);
                    for (int c = 0; c < 3; c++) pts[k][c] = pi[c] + t * (pj[c] - pi[c]);
                }
                return pts;
            }
        }

        // Vertical mid-span sag of a sampled shape (chord-line based).
        public static double ShapeSag(double[][] p)
        {
            // Fewer than two points cannot give a sag, so NaN is returned.
            if (p == null || p.Length < 2) return double.NaN;
            var ox = p[0]; var ex = p[p.Length - 1];
            double ax = ex[0] - ox[0], ay = ex[1] - ox[1], az = ex[2] - ox[2];
            // Only the horizontal (XY) length counts as the chord, and the midpoint is taken along
            // that horizontal run.
            double chord = Math.Sqrt(ax * ax + ay * ay);
            // A vertical cable has no horizontal run, so NaN is returned.
            if (chord < 1e-9) return double.NaN;
            double prevS = 0, prevD = 0;
            for (int k = 0; k < p.Length; k++)
            {
                // s is the horizontal distance of point k from the start, measured along the
                // chord's direction.
                double s = ((p[k][0]-ox[0])*ax + (p[k][1]-ox[1])*ay) / chord;
                // d is the height of the straight chord line at s minus the point's height, which
                // is positive when the cable hangs below the chord.
                double d = ox[2] + az * s / chord - p[k][2];
                // At the first segment that crosses mid-span, d is interpolated linearly. For
                // example, with chord 10, a previous point at s = 4.8 with d = 1.0 and this point
                // at s = 5.2 with d = 1.2, the sag is 1.0 + 0.2·0.2/0.4 = 1.1.
                if (k > 0 && s >= chord / 2 && prevS <= chord / 2)
                    return s - prevS > 1e-12 ? prevD + (d - prevD) * (chord / 2 - prevS) / (s - prevS) : d;
                prevS = s; prevD = d;
            }
            // If no samples cross the horizontal midpoint, NaN is returned.
            return double.NaN;
        }

        // One-line result annotation for a drawn cable; null if no result.
        public static string ResultLabel(CableCaseResult r, int c)
        {
            // Cable indices run from 1 to TI.Length - 1, matching the 1-based result arrays.
            if (r == null || r.TI == null || c < 1 || c >= r.TI.Length) return null;
            // The label shows the larger end tension. For example, TI 12000 and TJ 15500 give
            // "T=15.50 kN".
            double tmaxKn = Math.Max(r.TI[c], r.TJ[c]) / 1000.0;
            return "T=" + tmaxKn.ToString("0.00", ci) + T(" kN", " كن", " кН") +
                "  s=" + (r.Sag != null ? r.Sag[c].ToString("0.000", ci) : "?") + T(" m", " م", " м") +
                "  " + (r.State != null ? StateText(r.State[c]) : "");
        }

        // Should cable result annotations show on the model views right now?
        public static bool ShowOnViewResultLabels()
        {
            // Labels appear only when results are shown and the chosen diagram settings are both
            // 1.
            return Myglobals.IfAnalysis == 1 && Myglobals.DrawDiagram == 1 && Myglobals.AnyDiagram == 1;
        }

        // Re-render every 3D/2D/elevation view so the cable overlay appears.
        public static void RefreshViews()
        {
            // Each render error is swallowed, so one failing view does not stop the others.
            try { DROWcls d = new DROWcls(); d.Render2d(); d.Render3d(); d.Renderelev(); }
            catch { }
            // This block is separate, so the main form still rebuilds its temporary files even if
            // rendering threw.
            try
            {
                MainForm f = MainForm.TryGetMainForm();
                if (f != null && !f.IsDisposed) f.MakeTempFiles(true);
            }
            catch { }
        }
    }

}
