/*
 * Adds an SP 14 button to the user diaphragm-load form and copies the calculator's per-story
 * results into its grid. Run reads the diaphragm name in column 1 of each row, looks up that
 * diaphragm's mass, and opens Sp14SeismicForm with these masses. After OK, it writes force and
 * torque into columns 2 to 4 of the same rows and sets the ecc ratio box to 0. It then copies the
 * report to the clipboard and shows a message that names any loaded story without a diaphragm.
 */
using System;
using System.Text;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO.SeismicSP14
{
    /// <summary>
    /// Wires the SP 14 calculator into the Define User Loads form (Diaphragm Loads) by
    /// attaching a button from code, so the built original form stays untouched. The
    /// result is copied into the grid; the user still confirms with OK, as for any
    /// user-load calculator.
    /// </summary>
    public static class Sp14UserLoadsHook
    {
        public static void Attach(Form host, DataGridView userGrid, TextBox eccRatio)
        {
            try
            {
                if (host == null || userGrid == null)
                    return;

                int lang = Myglobals.TheLanguage;
                Button btn = new Button
                {
                    Text = lang == 2 ? "Расчёт по СП 14..." : (lang == 1 ? "حساب حسب SP 14..." : "SP 14.13330..."),
                };
                // The button sits 200 px from the right edge and 41 px from the bottom, but never
                // closer than 10 px to the top-left. The anchor keeps it at the bottom-right
                // corner when the form is resized.
                btn.SetBounds(Math.Max(10, host.ClientSize.Width - 200), Math.Max(10, host.ClientSize.Height - 41), 185, 32);
                btn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
                btn.Click += delegate { Run(host, userGrid, eccRatio); };

                host.Controls.Add(btn);
                btn.BringToFront();
            }
            catch { }
        }

        private static void Run(Form host, DataGridView g, TextBox eccRatio)
        {
            int n = StructuralModelAnalysisBridge.GetStoryNumbers();

            // Diaphragm masses in metric tonnes from the built tables.
            double[] mass = new double[n + 1];
            for (int i = 0; i < g.Rows.Count && i < n; i++)
            {
                // Row 0 is the top story, so with n = 5, row 0 maps to story 5 and row 4 to story
                // 1.
                int story = n - i;
                string diaph = Convert.ToString(g.Rows[i].Cells[1].Value);
                // Every diaphragm is scanned, so if several have a matching name and a positive
                // mass, the last one found sets the story mass.
                for (int k = 1; k <= Diaphragms.Number; k++)
                    if (!string.IsNullOrEmpty(diaph) && Diaphragms.Name[k] == diaph && Diaphragms.MassX[k] > 0)
                        mass[story] = Diaphragms.MassX[k] / 1000.0;
            }

            using (Sp14SeismicForm form = new Sp14SeismicForm(mass))
            {
                if (form.ShowDialog(host) != DialogResult.OK || form.StoryForceKN == null)
                    return;

                StringBuilder missing = new StringBuilder();
                for (int i = 0; i < g.Rows.Count && i < n; i++)
                {
                    int story = n - i;
                    double f = form.StoryForceKN[story];
                    double mt = form.StoryTorsionKNm[story];

                    // Columns 2 and 3 receive the force in X or Y according to DirectionY, with
                    // the other set to 0. Column 4 gets the torque.
                    g.Rows[i].Cells[2].Value = form.DirectionY ? 0.0 : f;
                    g.Rows[i].Cells[3].Value = form.DirectionY ? f : 0.0;
                    g.Rows[i].Cells[4].Value = mt;

                    // Only a non-zero force is checked here; the row's name from column 0 is
                    // listed when its diaphragm cell is empty.
                    if (f != 0.0 && string.IsNullOrEmpty(Convert.ToString(g.Rows[i].Cells[1].Value)))
                        missing.Append(Convert.ToString(g.Rows[i].Cells[0].Value)).Append(' ');
                }

                if (eccRatio != null)
                    eccRatio.Text = "0";                 // manual ecc -> story diaphragm centre

                // A clipboard failure is ignored, so the grid stays filled and the message still
                // appears.
                try { Clipboard.SetText(form.LastReport); } catch { }

                string msg = (Myglobals.TheLanguage == 2 ? "Нагрузки СП 14 перенесены (кН, кН·м). Отчёт скопирован в буфер обмена."
                            : (Myglobals.TheLanguage == 1 ? "تم نقل أحمال SP 14 إلى الجدول (kN و kN.m). التقرير منسوخ إلى الحافظة."
                            : "SP 14 loads copied into the grid (kN, kN.m). The report is on the clipboard.")) + Environment.NewLine
                            + (Myglobals.TheLanguage == 2 ? "Нагрузки прикладываются в центре жёсткой диафрагмы каждого этажа. Проверьте базовую поперечную силу в результатах."
                            : (Myglobals.TheLanguage == 1 ? "تُطبق الأحمال في مركز الديافرام الصلب لكل طابق. تحقق من قوة القص القاعدية في النتائج."
                            : "The loads act at the rigid-diaphragm centre of each story. Check the base shear in the results."));
                // The warning is added only when at least one loaded row lacks a diaphragm; the
                // grid values are written either way.
                if (missing.Length > 0)
                    msg += Environment.NewLine + (Myglobals.TheLanguage == 2 ? "Внимание: этажи без диафрагмы (нагрузка не будет приложена): "
                            : (Myglobals.TheLanguage == 1 ? "تنبيه: طوابق بدون ديافرام (لن يُطبق الحمل عليها): "
                            : "Warning: stories without a diaphragm (load will NOT be applied): ")) + missing;

                MessageBox.Show(host, msg, "SP 14.13330", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
