/*
 * Adds a button to the quake-loading dialog and turns the SP 14 calculator's result into either
 * the dialog's own inputs or the pattern's story loads. Attach wires the click to Run. Run reads
 * the selected pattern's ReqCode, builds per-story masses from the rigid-diaphragm masses found by
 * StoryDiaphragms, and opens Sp14SeismicForm. After the dialog returns OK, Run copies the report
 * to the clipboard and sends the result to ApplyUserCoefficient (code 3) or ApplyUserLoads (code
 * 4). Both apply paths check their inputs first, and on any mismatch they show a warning and
 * return before writing anything. ApplyUserCoefficient only fills the host dialog's controls,
 * while ApplyUserLoads writes into the load pattern object.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO.SeismicSP14
{
    /// <summary>
    /// "Расчёт по СП 14" button on the Add New Quake Loading dialog, added from code.
    ///
    /// When the pattern's auto lateral load is "User Coefficient" (ReqCode 3), the result is
    /// handed back through the built dialog and its regular Ok: the equivalent AMS user
    /// coefficient C goes into User C, K = 1, and the main X/Y and +/-Ecc checkboxes.
    /// Eccentric torsion is transferred through the Ecc. ratio box as e/B.
    ///
    /// For User Loads (ReqCode 4) the result is written directly as story diaphragm loads
    /// (kN, kN.m at the rigid diaphragm centres).
    /// </summary>
    public static class Sp14SeismicLoadingHook
    {
        /// <summary>
        /// Chooses the message text by Myglobals.TheLanguage: 2 gives Russian, 1 gives Arabic, and
        /// any other value gives English.
        /// </summary>
        private static string L(string en, string ru, string ar)
        {
            switch (Myglobals.TheLanguage) { case 2: return ru; case 1: return ar; default: return en; }
        }

        /// <summary>
        /// The button is placed 18 px to the right of Cancel, on the same row and at the same
        /// height. Any exception is swallowed, so the dialog still opens, only without the button.
        /// </summary>
        public static void Attach(Form host, Button okButton, Button cancelButton,
            TextBox tbC, TextBox tbK, TextBox tbEccRatio, CheckBox[] dirs)
        {
            try
            {
                // The button is positioned relative to Cancel, so without it or the host there is
                // nothing to anchor it to.
                if (host == null || cancelButton == null)
                    return;

                Button btn = new Button
                {
                    Name = "buttonSp14",
                    Text = L("SP 14.13330...", "Расчёт по СП 14...", "حساب حسب SP 14..."),
                    AutoSize = true,
                };
                btn.SetBounds(cancelButton.Right + 18, cancelButton.Top, 115, cancelButton.Height);
                // The delegate captures the dialog's controls, and Run reads the selected pattern
                // only at click time, so it sees the pattern's current state.
                btn.Click += delegate { Run(host, tbC, tbK, tbEccRatio, dirs); };

                host.Controls.Add(btn);
                // BringToFront keeps the new button above any existing control that overlaps its
                // bounds.
                btn.BringToFront();

                // The host is widened only when the button plus a 12 px margin would overflow the
                // client area. For example, with a client width of 400 and btn.Right = 410,
                // neededWidth is 22 and the form grows by 22.
                int neededWidth = btn.Right + 12 - host.ClientSize.Width;
                if (neededWidth > 0)
                    host.Width += neededWidth;
            }
            catch { }
        }

        /// <summary>
        /// Each story's rigid-diaphragm index taken from its joints (GetDiaphragmIndex).
        /// Stories without a diaphragm are left at 0 (no mass); stories with more than one
        /// diaphragm keep the first one found and are listed in <paramref name="conflicts"/>.
        /// </summary>
        internal static int[] StoryDiaphragms(out string conflicts)
        {
            // The map is indexed by story number 1..n, and slot 0 stays unused. A value of 0 means
            // no diaphragm was found at that story's level.
            int n = StructuralModelAnalysisBridge.GetStoryNumbers();
            int[] map = new int[n + 1];
            StringBuilder multi = new StringBuilder();

            int joints = StructuralModelAnalysisBridge.GetJointCount();
            for (int j = 1; j <= joints; j++)
            {
                // A joint with an index of 0 or below has no diaphragm and cannot place a story on
                // one.
                int diaph = StructuralModelAnalysisBridge.GetDiaphragmIndex(j);
                if (diaph <= 0)
                    continue;

                double z = StructuralModelAnalysisBridge.GetZ(j);
                for (int s = 1; s <= n; s++)
                {
                    // A joint belongs to a story when its Z is within 1e-3 of the story level. The
                    // break below means a joint is matched to at most the first such story.
                    if (Math.Abs(StructuralModelAnalysisBridge.GetStoryLevel(s) - z) > 1e-3)
                        continue;

                    // The first diaphragm found for a story wins. The same index seen again is
                    // ignored. A different index adds the story name once, followed by a space,
                    // because the search for "name " prevents repeats.
                    if (map[s] == 0)
                        map[s] = diaph;
                    else if (map[s] != diaph && multi.ToString().IndexOf(StructuralModelAnalysisBridge.GetStoryName(s) + " ", StringComparison.Ordinal) < 0)
                        multi.Append(StructuralModelAnalysisBridge.GetStoryName(s)).Append(' ');
                    break;
                }
            }

            // The conflicts string is a space-separated list of story names and is empty when no
            // story has two diaphragms.
            conflicts = multi.ToString();
            return map;
        }

        private static void Run(Form host, TextBox tbC, TextBox tbK, TextBox tbEcc, CheckBox[] dirs)
        {
            try
            {
                // The draft ReqCode decides the path: 3 fills the dialog's User Coefficient boxes,
                // 4 writes story diaphragm loads, and any other value only shows guidance.
                int type = LoadsStoreAccess.EnsureLoadPattern(Loads.Selected).DraftAsce.ReqCode;

                if (type != 3 && type != 4)
                {
                    MessageBox.Show(host,
                        L("The SP 14.13330 result is applied through the 'User Coefficient' auto lateral load.\nIn Define Load Patterns select 'User Coefficient' in the Auto Lateral Load list for this Seismic pattern, press 'Modify Lateral Load' and use this button again.",
                          "Результат по СП 14.13330 передаётся через автоматическую боковую нагрузку 'User Coefficient'.\nВ окне 'Определение варианта нагружения' выберите для этого сейсмического варианта 'User Coefficient', нажмите 'Изменить боковую нагрузку' и снова нажмите эту кнопку.",
                          "تُطبَّق نتيجة SP 14.13330 عبر الحمولة الجانبية التلقائية 'User Coefficient'.\nفي نافذة تعريف نماذج حمولات اختر 'User Coefficient' لهذا النموذج الزلزالي، ثم اضغط 'تعديل الحمولة الجانبية' واستخدم هذا الزر مرة أخرى."),
                        "SP 14.13330", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                string map;
                // The out string holds the conflict story names, not a map. It is passed on so
                // ApplyUserLoads can refuse stories with more than one diaphragm.
                int[] diaphForStory = StoryDiaphragms(out map);

                int n = StructuralModelAnalysisBridge.GetStoryNumbers();
                double[] mass = new double[n + 1];
                for (int s = 1; s <= n; s++)
                {
                    int d = diaphForStory[s];
                    // A story gets a mass only when its diaphragm index is within MassX and that
                    // mass is positive; otherwise it stays 0. For example, MassX[d] = 125000 gives
                    // mass[s] = 125.
                    if (d > 0 && d < Diaphragms.MassX.Length && Diaphragms.MassX[d] > 0)
                        mass[s] = Diaphragms.MassX[d] / 1000.0;
                }

                string applyText = type == 3 ? L("Apply as User Coefficient", "Применить как User Coefficient", "تطبيق كمعامل المستخدم")
                                             : L("Apply to User Loads", "Перенести в нагрузки", "تطبيق على الأحمال");
                // The using block disposes the calculator form whichever path follows.
                using (Sp14SeismicForm form = new Sp14SeismicForm(mass, applyText))
                {
                    // Cancel, or a result without story forces, leaves the dialog and the pattern
                    // unchanged.
                    if (form.ShowDialog(host) != DialogResult.OK || form.StoryForceKN == null)
                        return;

                    // A clipboard failure is ignored so that applying the result still goes ahead.
                    try { Clipboard.SetText(form.LastReport); } catch { }

                    if (type == 3)
                        ApplyUserCoefficient(host, form, tbC, tbK, tbEcc, dirs);
                    else
                        ApplyUserLoads(host, form, diaphForStory, map, n);
                }
            }
            catch (Exception ex)
            {
                // Any exception raised while reading the pattern, building masses or applying is
                // shown as a warning instead of propagating into the host dialog.
                MessageBox.Show(host, ex.Message, "SP 14.13330", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private static void ApplyUserCoefficient(Form host, Sp14SeismicForm f, TextBox tbC,
            TextBox tbK, TextBox tbEcc, CheckBox[] dirs)
        {
            // A NaN or non-positive C means the calculator's distribution cannot be expressed as
            // one coefficient, so nothing is written.
            if (double.IsNaN(f.EquivalentC) || f.EquivalentC <= 0)
            {
                MessageBox.Show(host,
                    L("A user mode shape (5.6) cannot be represented by one AMS User Coefficient (AMS distributes the shear in proportion to w*h). Clear the mode-shape column (formula 5.7) or use a 'User Loads' pattern. Nothing was changed.",
                      "Пользовательская форма колебаний (5.6) не представима одним коэффициентом AMS (AMS распределяет силу пропорционально w*h). Очистите столбец формы (формула 5.7) или используйте вариант 'User Loads'. Ничего не изменено.",
                      "لا يمكن تمثيل شكل النمط المُدخل (5.6) بمعامل واحد في AMS. امسح عمود شكل النمط (المعادلة 5.7). لم يتم تغيير أي شيء."),
                    "SP 14.13330", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The equivalent C is written only when the foundation-top elevation of the
            // calculator matches the level AMS measures the story heights from.
            double botZ = 0.0;
            // With SolverBaseExcluded, the reference level is the elevation of the pattern's
            // bottom story (BStory). Otherwise it is 0. A failed lookup also falls back to 0.
            if (Sp14SeismicForm.SolverBaseExcluded)
            {
                try
                {
                    int botStory = LoadsStoreAccess.EnsureLoadPattern(Loads.Selected).DraftAsce.BStory;
                    botZ = StructuralModelAnalysisBridge.GetStoryLevel(botStory);
                }
                catch { botZ = 0.0; }
            }
            // The calculator's base must match the reference within 1e-6. For example, a
            // BaseElevation of 0 against a bottom story at -3.0 gives a difference of 3, so a
            // warning is shown and nothing changes.
            if (Math.Abs(f.BaseElevation - botZ) > 1e-6)
            {
                string calcTop = f.BaseElevation.ToString("0.###");
                string loadBot = botZ.ToString("0.###");
                MessageBox.Show(host,
                    Sp14SeismicForm.SolverBaseExcluded
                    ? L("The foundation-top elevation in the calculator (" + calcTop + " m) differs from the bottom story of this load pattern (" + loadBot + " m). " +
                      "AMS measures story heights from the bottom story, so the equivalent C would not reproduce the SP 14 forces. Make them equal and try again. Nothing was changed.",
                      "Отметка обреза фундамента в калькуляторе (" + calcTop + " м) не совпадает с нижним этажом этого варианта нагружения (" + loadBot + " м). " +
                      "AMS отсчитывает высоты от нижнего этажа, поэтому эквивалентный C не воспроизведёт силы СП 14. Сделайте их равными и повторите. Ничего не изменено.",
                      "منسوب أعلى الأساس في الحاسبة (" + calcTop + " م) يختلف عن الطابق السفلي لهذا النموذج (" + loadBot + " م). " +
                      "يقيس AMS ارتفاعات الطوابق من الطابق السفلي، لذلك لن يعطي المعامل المكافئ قوى SP 14. اجعلهما متساويين وأعد المحاولة. لم يتم تغيير أي شيء.")
                    : L("AMS User Coefficient distributes the shear using absolute elevations, so the equivalent C is exact only when the foundation top is at elevation 0 (here " + calcTop + " m). Nothing was changed.",
                      "Коэффициент пользователя AMS распределяет силу по абсолютным отметкам, поэтому эквивалентный C точен только при отметке обреза фундамента 0 (здесь " + calcTop + " м). Ничего не изменено.",
                      "يوزع AMS القوة حسب المناسيب المطلقة، لذلك يكون المعامل المكافئ دقيقاً فقط عندما يكون منسوب أعلى الأساس 0 (هنا " + calcTop + " م). لم يتم تغيير أي شيء."),
                    "SP 14.13330", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The current culture is used so the decimal separator matches what the dialog parses;
            // up to 12 decimals are kept, and K is forced to 1.
            tbC.Text = f.EquivalentC.ToString("0.############", CultureInfo.CurrentCulture);
            tbK.Text = "1";

            // Torsion: the direction checkbox and its two eccentric neighbours are set,
            // with the ratio written as e/B.
            int pos = f.DirectionY ? 3 : 0, neg = f.DirectionY ? 0 : 3;
            // Any other array layout leaves every direction checkbox untouched, while C and K are
            // still written.
            if (dirs != null && dirs.Length == 6)
            {
                for (int q = 0; q < 3; q++)
                    dirs[neg + q].Checked = false;
                dirs[pos].Checked = true;

                // Eccentricity is enabled only when both e and B are positive, which also rules
                // out dividing by zero. For example, e = 1.2 m and B = 24 m give a ratio of 0.05.
                bool allowEcc = f.EccUsedM > 0 && f.PlanBM > 0;
                dirs[pos + 1].Checked = allowEcc;
                dirs[pos + 2].Checked = allowEcc;
                if (allowEcc && tbEcc != null)
                    tbEcc.Text = (f.EccUsedM / f.PlanBM).ToString("0.######", CultureInfo.CurrentCulture);
            }

            // The torsion note is added only when the calculator used an eccentricity. It reports
            // whether the ratio was transferred or skipped because B is 0.
            string extra = "";
            if (f.EccUsedM > 0)
                extra = Environment.NewLine + (f.PlanBM > 0
                    ? L("Torsion: Ecc. ratio = e/B and the +/-Ecc directions were set; AMS applies it only at stories with a rigid diaphragm and multiplies the ratio by the diaphragm size.",
                        "Кручение: задано отношение e/B и направления +/-Ecc; AMS применяет его только на этажах с жёсткой диафрагмой и умножает отношение на размер диафрагмы.",
                        "الالتواء: تم ضبط نسبة اللامركزية e/B واتجاهات +/-Ecc؛ يطبقها AMS فقط على الطوابق ذات الديافرام الصلب.")
                    : L("Torsion: B = 0, the SP 14 torsional moment was NOT transferred.",
                        "Кручение: B = 0, крутящий момент СП 14 НЕ передан.",
                        "الالتواء: B = 0، لم يُنقل عزم الالتواء."));

            // The values are in the dialog's controls only; they are stored when the user confirms
            // with OK in this dialog and then in Define Load Patterns.
            MessageBox.Show(host,
                L("Equivalent User Coefficient written: C = ", "Записан эквивалентный коэффициент: C = ", "تمت كتابة المعامل المكافئ: C = ") + tbC.Text + ", K = 1, " + (f.DirectionY ? "Y" : "X") + Environment.NewLine +
                L("Press OK in this window and OK in Define Load Patterns to store it. The report is on the clipboard.",
                  "Нажмите OK в этом окне и OK в окне вариантов нагружения, чтобы сохранить. Отчёт скопирован в буфер обмена.",
                  "اضغط Ok في هذه النافذة ثم إدخال في نافذة نماذج الحمولات للحفظ. التقرير منسوخ إلى الحافظة.") + Environment.NewLine +
                (Sp14SeismicForm.SolverBaseExcluded
                    ? L("C reproduces the SP 14 forces only if the AMS seismic weight of each story above the bottom story equals the masses used in the calculator. Check the base shear in the results.",
                        "C воспроизводит силы СП 14, только если сейсмический вес каждого этажа выше нижнего в AMS равен массам калькулятора. Проверьте базовую силу в результатах.",
                        "يعطي C قوى SP 14 فقط إذا كان الوزن الزلزالي لكل طابق فوق الطابق السفلي في AMS مساوياً للكتل المستخدمة. تحقق من قوة القص القاعدية في النتائج.")
                    : L("C reproduces the SP 14 forces only if the AMS seismic weight of each story equals the masses used in the calculator (plus the mass at the foundation top entered there). Check the base shear in the results.",
                        "C воспроизводит силы СП 14, только если сейсмический вес этажей в AMS равен массам калькулятора (плюс масса на отметке обреза фундамента). Проверьте базовую силу в результатах.",
                        "يعطي C قوى SP 14 فقط إذا كان الوزن الزلزالي لكل طابق في AMS مساوياً للكتل المستخدمة. تحقق من قوة القص القاعدية في النتائج.")) +
                extra,
                "SP 14.13330", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private static void ApplyUserLoads(Form host, Sp14SeismicForm f, int[] map, string conflicts, int n)
        {
            StringBuilder missing = new StringBuilder();
            // A story with a non-zero force or torque but no diaphragm (map value 0 or below)
            // cannot receive a diaphragm load, so its name is collected.
            for (int j = 1; j <= n && j < f.StoryForceKN.Length; j++)
                if ((f.StoryForceKN[j] != 0 || f.StoryTorsionKNm[j] != 0) && map[j] <= 0)
                    missing.Append(StructuralModelAnalysisBridge.GetStoryName(j)).Append(' ');

            // Either a missing diaphragm or a story with two diaphragms stops the write before the
            // pattern is touched.
            if (missing.Length > 0 || conflicts.Length > 0)
            {
                MessageBox.Show(host,
                    L("User Loads act at rigid-diaphragm centres. Stories without one diaphragm: ",
                      "Нагрузки User Loads прикладываются в центрах жёстких диафрагм. Этажи без единственной диафрагмы: ",
                      "تُطبق الأحمال في مراكز الديافرام الصلب. طوابق بدون ديافرام واحد: ") +
                    missing + conflicts + Environment.NewLine +
                    L("Assign one rigid diaphragm per loaded story, or use a 'User Coefficient' pattern. Nothing was changed.",
                      "Назначьте по одной жёсткой диафрагме на этаж или используйте 'User Coefficient'. Ничего не изменено.",
                      "عيّن ديافراماً صلباً واحداً لكل طابق أو استخدم 'User Coefficient'. لم يتم تغيير أي شيء."),
                    "SP 14.13330", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Written into the pattern's committed and draft user loads.
            StructuralLoadPattern lp = LoadsStoreAccess.EnsureLoadPattern(Loads.Selected);
            // The committed and the draft user loads get identical values, so they agree whichever
            // one is read next.
            foreach (StructuralQuakeUserLoads ul in new StructuralQuakeUserLoads[] { lp.UserLoads, lp.DraftUserLoads })
            {
                for (int j = 1; j <= n; j++)
                {
                    // Stories beyond the calculator's result arrays get 0 force and 0 torque
                    // instead of keeping old values.
                    double fj = j < f.StoryForceKN.Length ? f.StoryForceKN[j] : 0.0;
                    double mj = j < f.StoryTorsionKNm.Length ? f.StoryTorsionKNm[j] : 0.0;
                    ul.FSDiaph[j] = map[j];
                    // The force goes entirely into X or Y according to DirectionY, and the other
                    // component is zeroed. The torque goes into FSMz.
                    ul.FSX[j] = f.DirectionY ? 0 : fj;
                    ul.FSY[j] = f.DirectionY ? fj : 0;
                    ul.FSMz[j] = mj;
                    // The two remaining per-story components are reset to 0, so values from an
                    // earlier entry do not stay behind.
                    ul.FSNx[j] = 0;
                    ul.FSNy[j] = 0;
                }
                ul.Applied = 1;
            }

            // All six Dir entries are cleared and only Dir[0] is set, whichever direction the
            // calculator used.
            for (int k = 0; k <= 5; k++)
                lp.DraftAsce.Dir[k] = 0;
            lp.DraftAsce.Dir[0] = 1;

            // Clear the pattern's eccentric values.
            for (int j = 0; j <= n; j++)
                lp.DraftAsce.Ecc[j] = 0;

            MessageBox.Show(host,
                L("SP 14 loads written to this User Loads pattern (kN, kN.m at each story's diaphragm centre). Press OK here and OK in Define Load Patterns. Check the base shear in the results. The report is on the clipboard.",
                  "Нагрузки СП 14 записаны в вариант User Loads (кН, кН·м в центре диафрагмы каждого этажа). Нажмите OK здесь и OK в окне вариантов нагружения. Проверьте базовую силу в результатах. Отчёт скопирован в буфер обмена.",
                  "تمت كتابة أحمال SP 14 في هذا النموذج (kN و kN.m في مركز ديافرام كل طابق). اضغط Ok هنا ثم إدخال في نافذة نماذج الحمولات. تحقق من قوة القص القاعدية في النتائج. التقرير منسوخ إلى الحافظة."),
                "SP 14.13330", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
