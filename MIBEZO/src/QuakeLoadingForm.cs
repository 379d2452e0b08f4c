using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using MIBEZO.SeismicSP14;

namespace MIBEZO
{
    /// <summary>
    /// The Add New Quake Loading dialog of a seismic load pattern, opened by Modify Lateral Load
    /// in Define Load Patterns: the auto lateral load, the User Coefficient C and K, the
    /// eccentricity ratio and the six directions, with the SP 14 button. It edits the draft of
    /// the pattern it makes Loads.Selected; OK writes the boxes and commits the draft, Cancel
    /// puts the draft back as committed.
    /// </summary>
    public class QuakeLoadingForm : Form
    {
        readonly StructuralLoadPattern pattern;
        readonly int stories;

        public readonly ComboBox LateralBox = new ComboBox();
        public readonly TextBox CBox = new TextBox();
        public readonly TextBox KBox = new TextBox();
        public readonly TextBox EccBox = new TextBox();
        /// <summary>X, X + Ecc, X - Ecc, Y, Y + Ecc, Y - Ecc: the pattern's Dir flags 0 to 5.</summary>
        public readonly CheckBox[] DirBoxes = new CheckBox[6];

        public QuakeLoadingForm(int loadPattern)
        {
            Loads.Selected = loadPattern;
            pattern = LoadsStoreAccess.EnsureLoadPattern(loadPattern);
            stories = StructuralModelAnalysisBridge.GetStoryNumbers();
            CopyAsce(pattern.Asce, pattern.DraftAsce, stories);

            Text = UiLang.T("Quake Loading - ", "الحمولة الزلزالية - ", "Сейсмическая нагрузка - ") + pattern.Name;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(380, 262);
            Font = new Font("Tahoma", 8.25f);

            AddRow(UiLang.T("Auto Lateral Load", "الحمولة الجانبية التلقائية", "Авто боковая нагрузка"), LateralBox, 12, 220);
            AddRow(UiLang.T("User Coefficient C", "معامل المستخدم C", "Коэффициент C"), CBox, 44, 90);
            AddRow(UiLang.T("Height Exponent K", "أس الارتفاع K", "Показатель высоты K"), KBox, 72, 90);
            AddRow(UiLang.T("Ecc. Ratio", "نسبة اللامركزية", "Эксцентриситет"), EccBox, 100, 90);
            string[] dirs = {
                UiLang.T("X Dir", "اتجاه X", "Направление X"), UiLang.T("X Dir + Ecc", "اتجاه X + لامركزية", "X + эксц."), UiLang.T("X Dir - Ecc", "اتجاه X - لامركزية", "X - эксц."),
                UiLang.T("Y Dir", "اتجاه Y", "Направление Y"), UiLang.T("Y Dir + Ecc", "اتجاه Y + لامركزية", "Y + эксц."), UiLang.T("Y Dir - Ecc", "اتجاه Y - لامركزية", "Y - эксц.") };
            for (int d = 0; d < 6; d++)
            {
                DirBoxes[d] = new CheckBox { Text = dirs[d], Location = new Point(d < 3 ? 12 : 196, 134 + 26 * (d % 3)), Size = new Size(170, 22) };
                Controls.Add(DirBoxes[d]);
            }

            LateralBox.DropDownStyle = ComboBoxStyle.DropDownList;
            SeismicAutoCatalog.FillLateralCombo(LateralBox);
            LateralBox.SelectedItem = SeismicAutoCatalog.NameOf(pattern.DraftAsce.ReqCode);
            CBox.Text = pattern.UserCoeff.C.ToString(CultureInfo.CurrentCulture);
            KBox.Text = pattern.UserCoeff.K.ToString(CultureInfo.CurrentCulture);
            ShowDraft();
            LateralBox.SelectedIndexChanged += (s, e) => ChooseCode((string)LateralBox.SelectedItem);

            Button ok = new Button { Text = UiLang.Ok, Location = new Point(12, 224), Size = new Size(90, 26) };
            Button cancel = new Button { Text = UiLang.Cancel, DialogResult = DialogResult.Cancel, Location = new Point(110, 224), Size = new Size(90, 26) };
            ok.Click += (s, e) =>
            {
                string error = Commit();
                if (error != null) UiLang.MsgError(error, error, error);
                else DialogResult = DialogResult.OK;
            };
            Controls.AddRange(new Control[] { ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            // Anything but OK leaves the pattern as committed.
            FormClosed += (s, e) => { if (DialogResult != DialogResult.OK) CopyAsce(pattern.Asce, pattern.DraftAsce, stories); };
            Sp14SeismicLoadingHook.Attach(this, ok, cancel, CBox, KBox, EccBox, DirBoxes);
        }

        void AddRow(string caption, Control box, int top, int width)
        {
            Controls.Add(new Label { Text = caption, Location = new Point(12, top + 3), Size = new Size(136, 18) });
            box.Location = new Point(150, top);
            box.Width = width;
            Controls.Add(box);
        }

        /// <summary>Shows the draft's eccentricity ratio, its directions and whether C and K apply.</summary>
        void ShowDraft()
        {
            StructuralQuakeAsce q = pattern.DraftAsce;
            EccBox.Text = q.Ecc[1].ToString(CultureInfo.CurrentCulture);
            for (int d = 0; d < 6; d++) DirBoxes[d].Checked = q.Dir[d] == 1;
            CBox.Enabled = KBox.Enabled = q.ReqCode == SeismicAutoCatalog.UserCoefficient;
        }

        /// <summary>Makes the named code the draft's; an extended code also takes its defaults.</summary>
        public void ChooseCode(string name)
        {
            pattern.DraftAsce.ReqCode = SeismicAutoCatalog.IdOf(name);
            SeismicAutoCatalog.ApplyDefaults(Loads.Selected, name);
            ShowDraft();
        }

        /// <summary>
        /// Writes the boxes into the pattern and commits its draft; the reason when a box is not a
        /// number (nothing is changed then), otherwise null.
        /// </summary>
        public string Commit()
        {
            double c, k, ecc;
            if (!double.TryParse(CBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out c)
                || !double.TryParse(KBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out k)
                || !double.TryParse(EccBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out ecc))
                return UiLang.T("C, K and the eccentricity ratio must be numbers.", "يجب أن تكون C و K ونسبة اللامركزية أرقاماً.", "C, K и эксцентриситет должны быть числами.");

            StructuralQuakeAsce q = pattern.DraftAsce;
            for (int d = 0; d < 6; d++) q.Dir[d] = DirBoxes[d].Checked ? 1 : 0;
            for (int s = 0; s <= stories; s++) q.Ecc[s] = ecc;
            // A pattern without a story range yet is spread over all stories.
            if (q.TStory == 0) q.TStory = stories;
            pattern.UserCoeff.C = c;
            pattern.UserCoeff.K = k;
            CopyAsce(q, pattern.Asce, stories);
            pattern.AutoLateral = SeismicAutoCatalog.NameOf(q.ReqCode);
            LoadsStoreAccess.MarkDirty();
            Myglobals.TheFileIsChanged = 1;
            return null;
        }

        /// <summary>Copies a pattern's code values, its directions and its eccentricities 0..stories.</summary>
        static void CopyAsce(StructuralQuakeAsce from, StructuralQuakeAsce to, int stories)
        {
            to.ReqCode = from.ReqCode;
            for (int d = 0; d < 6; d++) to.Dir[d] = from.Dir[d];
            for (int s = 0; s <= stories; s++) to.Ecc[s] = from.Ecc[s];
            to.Ss = from.Ss; to.S1 = from.S1; to.TL = from.TL; to.Fa = from.Fa; to.Fv = from.Fv;
            to.SDS = from.SDS; to.SD1 = from.SD1; to.R = from.R; to.O = from.O; to.cd = from.cd; to.I = from.I;
            to.Siteclass = from.Siteclass; to.TStory = from.TStory; to.BStory = from.BStory;
            to.TheselectedPeriod = from.TheselectedPeriod; to.TheselectedCt = from.TheselectedCt;
            to.TheselectedCt1 = from.TheselectedCt1; to.TA = from.TA; to.TModeindex = from.TModeindex;
            to.Overwrite = from.Overwrite;
        }
    }
}
