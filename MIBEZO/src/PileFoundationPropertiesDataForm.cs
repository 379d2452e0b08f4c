/*
 * Edits one pile foundation definition in a modal dialog opened from the properties list window.
 * On load it reads the mode from Myglobals.EditOrNew and the one-based row from
 * PileFoundation.Selected. It then fills its fields from a new item, from the host's draft at that
 * row, or from a renamed copy of that draft. Ok parses the fields into a fresh
 * StructuralPileFoundation and rejects a name another draft already uses. It then adds or replaces
 * the entry in the host's Drafts and reloads the host list, leaving the commit to the host.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public class PileFoundationPropertiesDataForm : Form
    {
        /// <summary>
        /// One input per edited property; text boxes are filled by F and read back by Num, so they
        /// hold culture-formatted numbers.
        /// </summary>
        private readonly TextBox Nametxt = new TextBox();
        private readonly ComboBox LayoutCmb = new ComboBox();
        private readonly ComboBox ShapeCmb = new ComboBox();
        private readonly TextBox SizeTxt = new TextBox();
        private readonly TextBox LengthTxt = new TextBox();
        private readonly TextBox NxTxt = new TextBox();
        private readonly TextBox NyTxt = new TextBox();
        private readonly TextBox SxTxt = new TextBox();
        private readonly TextBox SyTxt = new TextBox();
        private readonly TextBox AngleTxt = new TextBox();
        private readonly TextBox EdgeTxt = new TextBox();
        private readonly TextBox CapLTxt = new TextBox();
        private readonly TextBox CapWTxt = new TextBox();
        private readonly TextBox CapTTxt = new TextBox();
        private readonly ComboBox MaterialCmb = new ComboBox();
        private readonly TextBox QpTxt = new TextBox();
        private readonly TextBox FsTxt = new TextBox();
        private readonly TextBox FrictionTxt = new TextBox();
        private readonly TextBox RatioTxt = new TextBox();
        private readonly TextBox FcTxt = new TextBox();
        private readonly TextBox FyTxt = new TextBox();
        private readonly TextBox CoverTxt = new TextBox();
        private readonly TextBox BarTxt = new TextBox();

        public PileFoundationPropertiesDataForm()
        {
            Name = "PileFoundationPropertiesDataForm";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            Font = new System.Drawing.Font("Tahoma", 8.25F);
            Text = "Pile Foundation Property Data";
            Load += PileFoundationPropertiesDataForm_Load;

            // Each row helper places its control at y and moves y down 26 pixels. With 20 rows
            // starting at 12, y reaches 532, and the extra 16 puts the button row at 548 and the
            // client height at 592.
            int y = 12;
            Field("Property Name", Nametxt, ref y);
            Combo("Layout", LayoutCmb, ref y);
            LayoutCmb.DropDownStyle = ComboBoxStyle.DropDownList;
            // Item order is the stored code: index 0 is layout 0, and index 1 stands for every
            // other value, both on load and in ReadToItem.
            LayoutCmb.Items.AddRange(new object[] { "Single pile", "Grid" });
            Combo("Pile section", ShapeCmb, ref y);
            ShapeCmb.DropDownStyle = ComboBoxStyle.DropDownList;
            // Index 0 is PileShape 0 and index 1 is PileShape 1; on load any other stored value
            // shows as index 0.
            ShapeCmb.Items.AddRange(new object[] { "Circle", "Square" });
            Field("Diameter / side (m)", SizeTxt, ref y);
            Field("Pile length (m)", LengthTxt, ref y);
            FieldPair("Count X × Y", NxTxt, NyTxt, ref y);
            FieldPair("Spacing X × Y (m)", SxTxt, SyTxt, ref y);
            Field("Angle (deg)", AngleTxt, ref y);
            Field("Edge distance (m)", EdgeTxt, ref y);
            FieldPair("Cap length × width (m)", CapLTxt, CapWTxt, ref y);
            Field("Cap thickness (m)", CapTTxt, ref y);
            Combo("Cap material", MaterialCmb, ref y);
            // Items are added on load rather than here, so the list matches the materials defined
            // when the dialog opens.
            MaterialCmb.DropDownStyle = ComboBoxStyle.DropDownList;
            Field("qp (t/m²)", QpTxt, ref y);
            Field("fs (t/m²)", FsTxt, ref y);
            Field("Friction length (m)", FrictionTxt, ref y);
            Field("Steel ratio", RatioTxt, ref y);
            Field("fc (MPa)", FcTxt, ref y);
            Field("fy (MPa)", FyTxt, ref y);
            Field("Cover (m)", CoverTxt, ref y);
            Field("Bar diameter (mm)", BarTxt, ref y);
            y += 16;

            Button s = new Button { Text = "Suggest cap size", Location = new System.Drawing.Point(140, y), Size = new System.Drawing.Size(120, 26) };
            s.Click += (_, __) => SuggestCap();
            Controls.Add(s);
            Button ok = new Button { Text = "Ok", Location = new System.Drawing.Point(270, y), Size = new System.Drawing.Size(60, 26) };
            ok.Click += button5_Click;
            Controls.Add(ok);
            Button cancel = new Button { Text = "Cancel", Location = new System.Drawing.Point(340, y), Size = new System.Drawing.Size(60, 26) };
            // Cancel closes without touching the host's drafts; no button sets a DialogResult.
            cancel.Click += (_, __) => Close();
            Controls.Add(cancel);
            // Enter runs the Ok handler and Esc runs Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new System.Drawing.Size(420, y + 44);
        }

        /// <summary>
        /// The label sits at x 12, 3 pixels lower than the box at x 180, so the two line up on one
        /// row.
        /// </summary>
        private void Field(string caption, TextBox box, ref int y)
        {
            Controls.Add(new Label { Text = caption, Location = new System.Drawing.Point(12, y + 3), AutoSize = true });
            box.Location = new System.Drawing.Point(180, y);
            box.Width = 220;
            Controls.Add(box);
            y += 26;
        }

        /// <summary>
        /// The two boxes are 100 and 110 wide, so the pair ends at x 400, the same right edge as
        /// single boxes.
        /// </summary>
        private void FieldPair(string caption, TextBox a, TextBox b, ref int y)
        {
            Controls.Add(new Label { Text = caption, Location = new System.Drawing.Point(12, y + 3), AutoSize = true });
            a.Location = new System.Drawing.Point(180, y); a.Width = 100;
            b.Location = new System.Drawing.Point(290, y); b.Width = 110;
            Controls.Add(a); Controls.Add(b);
            y += 26;
        }

        private void Combo(string caption, ComboBox box, ref int y)
        {
            Controls.Add(new Label { Text = caption, Location = new System.Drawing.Point(12, y + 3), AutoSize = true });
            box.Location = new System.Drawing.Point(180, y);
            box.Width = 220;
            Controls.Add(box);
            y += 26;
        }

        private void PileFoundationPropertiesDataForm_Load(object sender, EventArgs e)
        {
            if (Myglobals.TheLanguage == 1)
            {
                Text = "بيانات خاصية الأساس الوتدي";
                ApplyArabicLabels();
            }
            else if (Myglobals.TheLanguage == 2)
            {
                Text = "Данные свойства свайного фундамента";
            }

            // Index 0 is always the None entry and index i holds material number i, so
            // CapMaterialIndex maps directly to a combo index. A material that cannot be read or
            // has no name is listed by its number.
            MaterialCmb.Items.Clear();
            MaterialCmb.Items.Add(UiLang.T("None", "بدون", "Нет"));
            for (int i = 1; i <= Material.Number; i++)
            {
                StructuralMaterial mat;
                string sn = i.ToString(System.Globalization.CultureInfo.InvariantCulture);
                if (MaterialStoreAccess.TryGetMaterial(i, out mat) && mat != null && !string.IsNullOrEmpty(mat.Name)) sn = mat.Name;
                MaterialCmb.Items.Add(sn);
            }

            StructuralPileFoundation source = null;
            PileFoundationPropertiesForm host = FindHost();
            // New mode names the item one past the host's row count: with 3 listed definitions it
            // becomes PF4. Its cap gets the suggested size.
            if (Myglobals.EditOrNew == 1)
            {
                source = new StructuralPileFoundation
                {
                    Name = "PF" + (PileFoundation.Numberd + 1).ToString(System.Globalization.CultureInfo.InvariantCulture)
                };
                PileFoundationGeometry.ApplySuggestedCap(source);
            }
            else if (host != null && PileFoundation.Selected >= 1 && PileFoundation.Selected < host.Drafts.Count)
            {
                // Modify (2) and copy (3) need a row from 1 to Drafts.Count-1, matching the host
                // list, which starts at slot 1.
                source = host.Drafts[PileFoundation.Selected];
                // The copy is a separate object filled by CopyFrom and renamed with a "-2" suffix,
                // so PF2 becomes PF2-2 and a null name gives PF-2. Its ShellIndex is reset to 0.
                if (Myglobals.EditOrNew == 3 && source != null)
                {
                    StructuralPileFoundation copy = new StructuralPileFoundation();
                    copy.CopyFrom(source);
                    copy.Name = (source.Name ?? "PF") + "-2";
                    copy.ShellIndex = 0;
                    source = copy;
                }
            }
            // Reached when no host is open, the row is out of range, or the mode is none of the
            // above; the dialog then shows a default PF1 item.
            if (source == null)
            {
                source = new StructuralPileFoundation { Name = "PF1" };
                PileFoundationGeometry.ApplySuggestedCap(source);
            }

            Nametxt.Text = source.Name;
            LayoutCmb.SelectedIndex = source.Layout == 0 ? 0 : 1;
            ShapeCmb.SelectedIndex = source.PileShape == 1 ? 1 : 0;
            SizeTxt.Text = F(source.PileSize);
            LengthTxt.Text = F(source.PileLength);
            NxTxt.Text = source.Nx.ToString(System.Globalization.CultureInfo.InvariantCulture);
            NyTxt.Text = source.Ny.ToString(System.Globalization.CultureInfo.InvariantCulture);
            SxTxt.Text = F(source.Sx);
            SyTxt.Text = F(source.Sy);
            AngleTxt.Text = F(source.AngleDeg);
            EdgeTxt.Text = F(source.EdgeDistance);
            CapLTxt.Text = F(source.CapLength);
            CapWTxt.Text = F(source.CapWidth);
            CapTTxt.Text = F(source.CapThickness);
            int mi = source.CapMaterialIndex;
            // A stored index outside the combo, such as 5 when only 3 materials exist, falls back
            // to 0 (None).
            if (mi < 0 || mi >= MaterialCmb.Items.Count) mi = 0;
            MaterialCmb.SelectedIndex = mi;
            QpTxt.Text = F(source.Qp);
            FsTxt.Text = F(source.Fs);
            FrictionTxt.Text = F(source.FrictionLength);
            RatioTxt.Text = F(source.SteelRatio);
            FcTxt.Text = F(source.Fc);
            FyTxt.Text = F(source.Fy);
            CoverTxt.Text = F(source.Cover);
            BarTxt.Text = F(source.BarDiameterMm);
        }

        /// <summary>
        /// Captions are swapped by matching the English button texts set in the constructor. The
        /// field labels keep their captions.
        /// </summary>
        private void ApplyArabicLabels()
        {
            foreach (Control c in Controls)
            {
                Button b = c as Button;
                if (b != null)
                {
                    if (b.Text == "Ok") b.Text = "إدخال";
                    else if (b.Text == "Cancel") b.Text = "إلغاء";
                    else if (b.Text == "Suggest cap size") b.Text = "اقتراح أبعاد القبعة";
                }
            }
            // Only item texts change; the index mapping used by load and ReadToItem stays the
            // same.
            if (LayoutCmb.Items.Count >= 2) { LayoutCmb.Items[0] = "وتد مفرد"; LayoutCmb.Items[1] = "شبكة"; }
            if (ShapeCmb.Items.Count >= 2) { ShapeCmb.Items[0] = "دائرة"; ShapeCmb.Items[1] = "مربع"; }
        }

        /// <summary>
        /// Builds a throwaway item from the current inputs, so the suggestion reflects unsaved
        /// edits. Only the cap length and width are written back; every other box keeps what the
        /// user typed.
        /// </summary>
        private void SuggestCap()
        {
            StructuralPileFoundation item = ReadToItem();
            PileFoundationGeometry.ApplySuggestedCap(item);
            CapLTxt.Text = F(item.CapLength);
            CapWTxt.Text = F(item.CapWidth);
        }

        /// <summary>
        /// Without an open host there is no draft list to store the result in, so the dialog just
        /// closes.
        /// </summary>
        private void button5_Click(object sender, EventArgs e)
        {
            PileFoundationPropertiesForm host = FindHost();
            if (host == null) { Close(); return; }

            string name = (Nametxt.Text ?? "").Trim();
            // A blank name becomes PF before the duplicate check, so it clashes with an existing
            // draft named PF.
            if (name.Length == 0) name = "PF";
            for (int i = 1; i < host.Drafts.Count; i++)
            {
                if (host.Drafts[i] == null) continue;
                // New and copy compare against every draft, while modify skips its own row so it
                // can save without renaming. The comparison ignores case, so pf1 clashes with PF1.
                if ((Myglobals.EditOrNew == 1 || Myglobals.EditOrNew == 3)
                    || (Myglobals.EditOrNew == 2 && i != PileFoundation.Selected))
                {
                    if (string.Equals(host.Drafts[i].Name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        UiLang.MsgWarn("Duplicate pile foundation name " + name, "اسم الأساس الوتدي مكرر " + name, "Дубликат имени свайного фундамента " + name);
                        // Returns with the dialog still open so the name can be corrected.
                        return;
                    }
                }
            }

            // The stored item is built from the boxes, not from the loaded source. Properties this
            // form does not edit keep the values a new StructuralPileFoundation starts with, and
            // the three index links are reset to 0.
            StructuralPileFoundation item = ReadToItem();
            item.Name = name;
            item.ShellIndex = 0;
            item.JointIndex = 0;
            item.FootingSectionIndex = 0;

            // New and copy append the item; ReloadList is given Count-1, the item's slot, which is
            // also its one-based row when no draft is null.
            if (Myglobals.EditOrNew == 1 || Myglobals.EditOrNew == 3)
            {
                host.Drafts.Add(item);
                host.ReloadList(host.Drafts.Count - 1);
            }
            else if (Myglobals.EditOrNew == 2 && PileFoundation.Selected >= 1 && PileFoundation.Selected < host.Drafts.Count)
            {
                // Modify replaces the draft in place and keeps its row selected. With an
                // out-of-range row nothing is stored and the dialog only closes.
                host.Drafts[PileFoundation.Selected] = item;
                host.ReloadList(PileFoundation.Selected);
            }
            Close();
        }

        /// <summary>
        /// Unparseable boxes fall back to fixed defaults: a blank length gives 12, and a blank
        /// friction length takes the parsed pile length. Counts are rounded and held at 1 or more,
        /// so "2.6" gives 3 and "0" gives 1.
        /// </summary>
        private StructuralPileFoundation ReadToItem()
        {
            StructuralPileFoundation p = new StructuralPileFoundation();
            p.Name = (Nametxt.Text ?? "").Trim();
            // SelectedIndex -1 (nothing chosen) counts as layout 0.
            p.Layout = LayoutCmb.SelectedIndex <= 0 ? 0 : 1;
            p.PileShape = ShapeCmb.SelectedIndex == 1 ? 1 : 0;
            p.PileSize = Num(SizeTxt.Text, 0.6);
            p.PileLength = Num(LengthTxt.Text, 12);
            p.Nx = Math.Max(1, (int)Math.Round(Num(NxTxt.Text, 2)));
            p.Ny = Math.Max(1, (int)Math.Round(Num(NyTxt.Text, 2)));
            p.Sx = Num(SxTxt.Text, 1.5);
            p.Sy = Num(SyTxt.Text, 1.5);
            p.AngleDeg = Num(AngleTxt.Text, 0);
            p.EdgeDistance = Num(EdgeTxt.Text, 0.2);
            p.CapLength = Num(CapLTxt.Text, 1);
            p.CapWidth = Num(CapWTxt.Text, 1);
            p.CapThickness = Num(CapTTxt.Text, 0.7);
            // A missing selection (-1) is stored as 0, the None entry.
            p.CapMaterialIndex = Math.Max(0, MaterialCmb.SelectedIndex);
            p.Qp = Num(QpTxt.Text, 0);
            p.Fs = Num(FsTxt.Text, 0);
            p.FrictionLength = Num(FrictionTxt.Text, p.PileLength);
            p.SteelRatio = Num(RatioTxt.Text, 0.005);
            p.Fc = Num(FcTxt.Text, 25);
            p.Fy = Num(FyTxt.Text, 420);
            p.Cover = Num(CoverTxt.Text, 0.075);
            p.BarDiameterMm = Num(BarTxt.Text, 16);
            return p;
        }

        /// <summary>
        /// Returns the first open properties list window. Load and Ok work against its Drafts, so
        /// with none open Load shows PF1 and Ok only closes.
        /// </summary>
        private PileFoundationPropertiesForm FindHost()
        {
            foreach (Form f in System.Windows.Forms.Application.OpenForms)
            {
                PileFoundationPropertiesForm host = f as PileFoundationPropertiesForm;
                if (host != null) return host;
            }
            return null;
        }

        /// <summary>
        /// Tries the invariant culture first, then the current one. In a comma-decimal culture,
        /// "1.5" parses as 1.5 on the first try; "1,5", which the invariant Float style rejects,
        /// parses as 1.5 on the second. Blank or unreadable text gives the fallback.
        /// </summary>
        private static double Num(string text, double fallback)
        {
            double v;
            if (double.TryParse((text ?? "").Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v)) return v;
            if (double.TryParse((text ?? "").Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out v)) return v;
            return fallback;
        }

        /// <summary>
        /// Uses at most three decimals in the current culture, so 1.23456 shows as 1.235; values
        /// passing through the form are rounded to three decimals.
        /// </summary>
        private static string F(double value)
        {
            return value.ToString("0.###", System.Globalization.CultureInfo.CurrentCulture);
        }
    }
}
