/*
 * Designs a placed pile foundation, meaning a store entry not flagged as a definition, under a
 * chosen load combination and shows a text report. Selecting a foundation runs LoadItem, which
 * copies its soil and material values into the text boxes. Calculate parses the boxes back onto
 * the stored object and marks the store dirty. It then evaluates with the selected combination
 * index and formats the result into the report box. Foundations are tracked by their 1-based store
 * index, carried in Row items.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public class PileFoundationDesignForm : Form
    {
        /// <summary>
        /// Holds Row objects, not strings; Current casts SelectedItem back to Row.
        /// </summary>
        private readonly ComboBox _piles = new ComboBox();
        private readonly ComboBox _combo = new ComboBox();
        private readonly TextBox _qp = new TextBox();
        private readonly TextBox _fs = new TextBox();
        private readonly TextBox _friction = new TextBox();
        private readonly TextBox _ratio = new TextBox();
        private readonly TextBox _fc = new TextBox();
        private readonly TextBox _fy = new TextBox();
        private readonly TextBox _cover = new TextBox();
        private readonly TextBox _bar = new TextBox();
        private readonly TextBox _report = new TextBox();

        public PileFoundationDesignForm()
        {
            Text = T("تصميم أساس وتدي", "Pile Foundation Design", "Расчёт свайного фундамента");
            FormBorderStyle = FormBorderStyle.Sizable;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(720, 560);
            MinimumSize = new Size(640, 480);
            Font = new Font("Tahoma", 9);

            Controls.Add(new Label { Text = T("الأساس", "Foundation", "Фундамент"), Location = new Point(12, 16), AutoSize = true });
            _piles.DropDownStyle = ComboBoxStyle.DropDownList;
            _piles.Location = new Point(140, 12);
            _piles.Width = 360;
            // Subscribed before FillPiles runs, so FillPiles setting SelectedIndex to 0 fills the
            // boxes through LoadItem.
            _piles.SelectedIndexChanged += (_, __) => LoadItem();
            Controls.Add(_piles);

            Controls.Add(new Label { Text = T("التركيب", "Combination", "Сочетание"), Location = new Point(12, 48), AutoSize = true });
            _combo.DropDownStyle = ComboBoxStyle.DropDownList;
            _combo.Location = new Point(140, 44);
            _combo.Width = 360;
            Controls.Add(_combo);

            // Left-column fields use the ref overload, which advances y by 32. Right-column fields
            // use y - 28: the first row's left box sits at 80, y becomes 112, and the right field
            // is placed at 84.
            int y = 80;
            Field(T("qp (طن/م²)", "qp (t/m²)", "qp (т/м²)"), _qp, 12, ref y);
            Field(T("fs (طن/م²)", "fs (t/m²)", "fs (т/м²)"), _fs, 250, y - 28);
            y = 112;
            Field(T("طول الاحتكاك (م)", "Friction length (m)", "Длина трения (м)"), _friction, 12, ref y);
            Field(T("نسبة التسليح", "Steel ratio", "Процент армирования"), _ratio, 250, y - 28);
            y = 144;
            Field(T("fc (MPa)", "fc (MPa)", "fc (МПа)"), _fc, 12, ref y);
            Field(T("fy (MPa)", "fy (MPa)", "fy (МПа)"), _fy, 250, y - 28);
            y = 176;
            Field(T("الغطاء (م)", "Cover (m)", "Защитный слой (м)"), _cover, 12, ref y);
            Field(T("قطر القضيب (مم)", "Bar diameter (mm)", "Диаметр стержня (мм)"), _bar, 250, y - 28);

            var run = new Button { Text = T("حساب", "Calculate", "Рассчитать"), Location = new Point(520, 12), Size = new Size(180, 32) };
            run.Click += (_, __) => Run();
            Controls.Add(run);
            _report.Multiline = true;
            _report.ReadOnly = true;
            _report.ScrollBars = ScrollBars.Both;
            _report.Font = new Font("Consolas", 9);
            _report.Location = new Point(12, 216);
            _report.Size = new Size(688, 328);
            _report.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(_report);

            FillPiles();
            FillCombinations();
        }

        /// <summary>
        /// The label goes 4 px below y so its text lines up with the box. The box starts 130 px to
        /// the right of the label and is 90 px wide.
        /// </summary>
        private void Field(string caption, TextBox box, int x, ref int y)
        {
            Controls.Add(new Label { Text = caption, Location = new Point(x, y + 4), AutoSize = true });
            box.Location = new Point(x + 130, y);
            box.Width = 90;
            Controls.Add(box);
            y += 32;
        }

        /// <summary>
        /// Copies y into a local so the caller's value stays unchanged.
        /// </summary>
        private void Field(string caption, TextBox box, int x, int y)
        {
            int local = y;
            Field(caption, box, x, ref local);
        }

        private void FillPiles()
        {
            _piles.Items.Clear();
            var all = StructuralModelStore.Instance.Model.PileFoundations;
            // Only non-definition entries, the placed caps, are listed. If none exist, the boxes
            // stay empty and the report shows a hint instead.
            for (int i = 1; i <= all.Count; i++)
                if (all[i] != null && !all[i].IsDefinition) _piles.Items.Add(new Row(i, all[i].Name));
            if (_piles.Items.Count > 0) _piles.SelectedIndex = 0;
            else _report.Text = T("لا يوجد أساس وتدي موضوع. ارسم قبعة أولاً.", "No placed pile foundation. Draw a cap first.", "Нет размещённого свайного фундамента.");
        }

        private void FillCombinations()
        {
            _combo.Items.Clear();
            int count = StructuralModelStore.Instance.Model.LoadCombinations.Count;
            for (int i = 1; i <= count; i++)
            {
                // An empty combination name falls back to its 1-based index as text.
                string name = LoadsStoreAccess.EnsureLoadCombination(i).Name;
                if (string.IsNullOrEmpty(name)) name = i.ToString(CultureInfo.InvariantCulture);
                _combo.Items.Add(name);
            }
            // A placeholder keeps SelectedIndex = 0 valid when there are no combinations. Run maps
            // that case to -1.
            if (_combo.Items.Count == 0) _combo.Items.Add(T("حالة التحميل الأولى", "First load case", "Первый загрузочный случай"));
            _combo.SelectedIndex = 0;
        }

        private void LoadItem()
        {
            var p = Current();
            if (p == null) return;
            _qp.Text = F(p.Qp);
            _fs.Text = F(p.Fs);
            _friction.Text = F(p.FrictionLength);
            _ratio.Text = F(p.SteelRatio);
            _fc.Text = F(p.Fc);
            _fy.Text = F(p.Fy);
            _cover.Text = F(p.Cover);
            _bar.Text = F(p.BarDiameterMm);
        }

        private void Run()
        {
            var p = Current();
            if (p == null) return;
            // An unparsable box takes its fallback value. Friction length falls back to the
            // foundation's PileLength.
            p.Qp = Num(_qp.Text, 0);
            p.Fs = Num(_fs.Text, 0);
            p.FrictionLength = Num(_friction.Text, p.PileLength);
            p.SteelRatio = Num(_ratio.Text, 0.005);
            p.Fc = Num(_fc.Text, 25);
            p.Fy = Num(_fy.Text, 420);
            p.Cover = Num(_cover.Text, 0.075);
            p.BarDiameterMm = Num(_bar.Text, 16);
            PileFoundationStoreAccess.MarkDirty();
            int combo = _combo.SelectedIndex;
            // Sends -1 when the store has no combinations, which is the case where the placeholder
            // item is selected.
            if (StructuralModelStore.Instance.Model.LoadCombinations.Count < 1) combo = -1;
            var result = PileFoundationDesign.Evaluate(p, combo);
            _report.Text = PileFoundationDesign.Format(p, result, Myglobals.TheLanguage);
        }

        private StructuralPileFoundation Current()
        {
            // Returns null when nothing is selected or the entry can no longer be fetched, and
            // both callers then do nothing.
            Row row = _piles.SelectedItem as Row;
            if (row == null) return null;
            StructuralPileFoundation p;
            return PileFoundationStoreAccess.TryGet(row.Index, out p) ? p : null;
        }

        private static double Num(string text, double fallback)
        {
            double value;
            // Tries the invariant culture first, then the current culture. "2.5" parses
            // invariantly to 2.5. "2,5" fails there, because Float allows no group separators, and
            // gives 2.5 in a comma-decimal culture. "abc" or null returns the fallback.
            if (double.TryParse((text ?? "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value)) return value;
            if (double.TryParse((text ?? "").Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out value)) return value;
            return fallback;
        }

        private static string F(double value)
        {
            // Shows at most three decimals in the current culture, so 0.0753 displays as 0.075
            // with a period separator. Num can read this back under either culture.
            return value.ToString("0.###", CultureInfo.CurrentCulture);
        }

        private static string T(string ar, string en, string ru)
        {
            // TheLanguage 1 selects Arabic, 2 selects Russian, and any other value selects
            // English.
            if (Myglobals.TheLanguage == 1) return ar;
            if (Myglobals.TheLanguage == 2) return ru;
            return en;
        }

        /// <summary>
        /// Display item for _piles. Index 4 named "Cap A" shows as "Cap A  [4]", and a blank name
        /// shows as "PF  [4]".
        /// </summary>
        private sealed class Row
        {
            public readonly int Index;
            private readonly string _name;

            public Row(int index, string name)
            {
                Index = index;
                _name = string.IsNullOrEmpty(name) ? "PF" : name;
            }

            public override string ToString()
            {
                return _name + "  [" + Index.ToString(CultureInfo.InvariantCulture) + "]";
            }
        }
    }
}
