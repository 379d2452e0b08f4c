/*
 * A Windows Forms dialog that loads one footing's draft from the footing store into its fields on
 * Load, checks the typed name and numbers when OK is pressed, and writes them back to the store.
 * Load fills the material and soil combos from their stores first, so the stored material and soil
 * indices can then be matched to rows. The OK handler reads the global mode, footing count and
 * selection, may advance the count, and then adds or replaces the name in the list box of the
 * properties form found at construction. Key-press handlers limit the numeric boxes to digits and
 * one dot, and for the base level a leading minus.
 */
using System;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Edits one footing's draft data in the footing store and mirrors its name into the list box
    /// of the open "FootingPropertiesForm". Myglobals.EditOrNew selects the mode: 1 and 3 append a
    /// new footing, and 2 rewrites the footing at Footing.Selected.
    /// </summary>
    public class FootingPropertiesDataForm : Form
    {
        private Label label31;
        private Label label4;
        private Label label91;
        private Label label1;
        /// <summary>
        /// Rows are MaterialComboItem objects rather than strings, so the selected row carries the
        /// material's store number back to the OK handler.
        /// </summary>
        private ComboBox Materialtxt;
        private TextBox Nametxt;
        /// <summary>
        /// Five fixed rows from the designer; the stored MType is the row position plus one.
        /// </summary>
        private ComboBox MTypetxt;
        private Button button4;
        private GroupBox groupBox1;
        private TextBox Thicknesstxt;
        private Label label3;
        /// <summary>
        /// Hidden in the designer, with two fixed rows; Load still selects a row, so a ProType code
        /// is saved in every mode.
        /// </summary>
        private ComboBox ProTypetxt;
        private Button button5;
        private Label label2;
        private Label label5;
        private ComboBox Rebartxt;
        private Label label6;
        /// <summary>
        /// Rows hold only soil names, so the saved SoilIndex is the row position plus one rather
        /// than a store number; the third row is saved as 3.
        /// </summary>
        private ComboBox Soilcmb;
        private Label label22;
        private TextBox LevelTxt;
        private Label label8;
        /// <summary>
        /// Checked maps to BaseLevelType 1 and unchecked to 0.
        /// </summary>
        private CheckBox LevelAutochc;
        private Label label10;
        private Label label11;
        private TextBox Widthtxt;
        private Label label7;
        private Label label9;
        private TextBox Lengthtxt;
        /// <summary>
        /// This is looked up once, when the dialog is constructed. The OK handler casts it without
        /// a check, so the properties form must already be open and must stay open.
        /// </summary>
        private Form footingProperteisForm = Application.OpenForms["FootingPropertiesForm"];

        /// <summary>
        /// The properties-form lookup in the field initializer runs before this body, so that form
        /// must already be open when the dialog is created, not only when it is shown.
        /// </summary>
        public FootingPropertiesDataForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both checks run before Footing.Numberd changes. A rejected name therefore allocates no
        /// footing number.
        /// </summary>
        private void button5_Click(object sender, EventArgs e)
        {
            int footingNumber;
            MIBEZO.Classes.StructuralFooting sel;
            // Footing numbers run from 1 to Footing.Numberd. Empty slots are skipped rather than
            // treated as an end.
            for (int i = 1; i <= Footing.Numberd; i++)
            {
                if (!MIBEZO.Core.Model.FootingStoreAccess.TryGetFooting(i, out MIBEZO.Classes.StructuralFooting foot) || foot == null)
                    continue;
                // When a footing is added, any existing footing with the same name blocks the
                // save.
                if (Myglobals.EditOrNew == 1 || Myglobals.EditOrNew == 3)
                {
                    // String == is an ordinal, case-sensitive comparison, so "Conc" blocks "Conc"
                    // but lets "conc" through.
                    if (foot.Draft.Name == Nametxt.Text)
                    {
                        // Each language code shows its own message; a TheLanguage value other than
                        // 0, 1 or 2 shows none but the save is still refused.
                        if (Myglobals.TheLanguage == 0) MessageBox.Show("Duplicate footing name " + Nametxt.Text);
                        if (Myglobals.TheLanguage == 1) MessageBox.Show("اسم الأساس مكرر " + Nametxt.Text);
                        if (Myglobals.TheLanguage == 2) MessageBox.Show("Дубликат названия стен " + Nametxt.Text);
                        return;
                    }
                }
                else if (Footing.Selected != i && foot.Draft.Name == Nametxt.Text)
                {
                    // In edit mode (2) the footing's own slot is skipped, so saving without
                    // renaming passes, while taking another footing's name is refused.
                    if (Myglobals.TheLanguage == 0) MessageBox.Show("Duplicate footing name " + Nametxt.Text);
                    if (Myglobals.TheLanguage == 1) MessageBox.Show("اسم الأساس مكرر " + Nametxt.Text);
                    if (Myglobals.TheLanguage == 2) MessageBox.Show("Дубликат названия стен " + Nametxt.Text);
                    return;
                }
            }

            // This runs after the duplicate loop, so a blank name that equals a stored blank name
            // reports a duplicate instead of this message.
            if (string.IsNullOrWhiteSpace(Nametxt.Text))
            {
                if (Myglobals.TheLanguage == 0) MessageBox.Show("A footing name must be entered!");
                if (Myglobals.TheLanguage == 1) MessageBox.Show("يجب إدخال اسم الأساس!");
                if (Myglobals.TheLanguage == 2) MessageBox.Show("Название стены должно быть введено!");
                return;
            }

            // TryParse uses the current culture's number format, and a lone "." or "-" let through
            // by the key filters fails here. The || chain stops at the first failure, and nothing
            // is written to the store.
            if (!double.TryParse(Lengthtxt.Text, out double length) || !double.TryParse(Widthtxt.Text, out double width)
                || !double.TryParse(Thicknesstxt.Text, out double thickness) || !double.TryParse(LevelTxt.Text, out double baseLevel))
            {
                MessageBox.Show("Length, width, thickness and base level must be valid numbers!");
                return;
            }

            // The new footing takes the next number and becomes the selection. Its list row,
            // Selected - 1, then lines up with the row that Items.Add appends.
            footingNumber = Footing.Selected;
            if (Myglobals.EditOrNew == 1 || Myglobals.EditOrNew == 3)
            {
                // Example: with Numberd 4, the new footing becomes number 5, Selected becomes 5,
                // and its list row is 4.
                Footing.Numberd++;
                Footing.Selected = Footing.Numberd;
                footingNumber = Footing.Numberd;
            }

            // In edit mode footingNumber is still Footing.Selected, so the draft of the selected
            // footing is overwritten field by field.
            sel = MIBEZO.Core.Model.FootingStoreAccess.EnsureFooting(footingNumber);
            // The name is stored exactly as typed, including any leading or trailing spaces.
            sel.Draft.Name = Nametxt.Text;
            // The stored value is the material's store index from the row's tag, not the combo
            // position, because each combo lists only a filtered subset. With no selection it
            // falls back to 0.
            sel.Draft.MaterialIndex = ComboTagIndex(Materialtxt, 0);
            sel.Draft.Material2Index = ComboTagIndex(Rebartxt, 0);
            // The combo rows are 0-based and the stored codes are 1-based. For example, the second
            // soil row is stored as SoilIndex 2, and no selection (-1) is stored as 0.
            sel.Draft.MType = MTypetxt.SelectedIndex + 1;
            // ProTypetxt is hidden, so this is normally the row Load picked: the stored code, or
            // row 0, which is saved as 1.
            sel.Draft.ProType = ProTypetxt.SelectedIndex + 1;
            sel.Draft.Length = length;
            sel.Draft.Width = width;
            sel.Draft.Thickness = thickness;
            sel.Draft.SoilIndex = Soilcmb.SelectedIndex + 1;
            sel.Draft.BaseLevel = baseLevel;
            // The code is 1 when "Auto" is checked and 0 otherwise. The level value is stored
            // either way.
            sel.Draft.BaseLevelType = 0;
            if (LevelAutochc.Checked)
                sel.Draft.BaseLevelType = 1;

            // The new name goes in at the selected row and the old entry is removed, which keeps
            // list rows in footing-number order. Footing n sits at row n - 1, so footing 3 is row
            // 2.
            if (Myglobals.EditOrNew == 2)
            {
                ((FootingPropertiesForm)footingProperteisForm).listBox1.Items.Insert(((FootingPropertiesForm)footingProperteisForm).listBox1.SelectedIndex, sel.Draft.Name);
                ((FootingPropertiesForm)footingProperteisForm).listBox1.Items.Remove(((FootingPropertiesForm)footingProperteisForm).listBox1.SelectedItem);
                ((FootingPropertiesForm)footingProperteisForm).listBox1.SetSelected(Footing.Selected - 1, true);
            }

            // The appended row is row Selected - 1 only if the list already holds one row per
            // footing number from 1 up.
            if (Myglobals.EditOrNew == 1 || Myglobals.EditOrNew == 3)
            {
                ((FootingPropertiesForm)footingProperteisForm).listBox1.Items.Add(sel.Draft.Name);
                ((FootingPropertiesForm)footingProperteisForm).listBox1.SetSelected(Footing.Selected - 1, true);
            }

            // The dialog closes only after the store and the list are updated; every earlier
            // return leaves it open so the input can be corrected.
            Close();
        }

        /// <summary>
        /// Cancel closes without touching the store, the footing counters or the list.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The order matters: combos are filled before stored indices are matched to rows, and the
        /// MType and ProType defaults are set after the field pass.
        /// </summary>
        private void FootingPropertiesDataForm_Load(object sender, EventArgs e)
        {
            // Language 0 keeps the designer's English texts. Language 2 relabels only some
            // controls, so the rest stay in English.
            if (Myglobals.TheLanguage == 1)
            {
                Text = "بيانات خصائص الأساس";
                button5.Text = "إدخال";
                button4.Text = "إلغاء";
                label1.Text = "اسم الخاصية";
                label31.Text = "مادة الأساس";
                label5.Text = "مادة التسليح";
                label2.Text = "نمط النمذجة";
                groupBox1.Text = "بيانات الخاصية";
                label11.Text = "الطول";
                label91.Text = "العرض";
                label9.Text = "السماكة";
                label3.Text = "النمط";
                label6.Text = "نموذج التربة";
                label22.Text = "مستوى القاعدة";
                LevelAutochc.Text = "تلقائي";
            }

            if (Myglobals.TheLanguage == 2)
            {
                Text = "Данные о свойствах стены";
                button5.Text = "Войти";
                button4.Text = "Отмена";
                label1.Text = "Имя свойства";
                label31.Text = "Материал плиты";
                label2.Text = "Тип моделирования";
                groupBox1.Text = "Данные о свойствах";
                label3.Text = "Тип";
                label91.Text = "Толщина";
            }

            // OK stays disabled while IfAnalysis is 1, so the dialog can be viewed but not saved.
            if (Myglobals.IfAnalysis == 1)
                button5.Enabled = false;

            // Materials with MType 1 fill the footing-material list and those with MType 0 fill
            // the rebar list. Each row carries its store index.
            for (int M = 1; M <= Material.Number; M++)
            {
                // Material numbers can have gaps; each row keeps its store number M, so a gap does
                // not shift later materials.
                if (!MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(M, out MIBEZO.Classes.StructuralMaterial mat) || mat == null)
                    continue;
                // A material whose MType is neither 0 nor 1 appears in neither combo.
                if (mat.MType == 1)
                    Materialtxt.Items.Add(new MaterialComboItem(M, mat.Name));

                if (mat.MType == 0)
                    Rebartxt.Items.Add(new MaterialComboItem(M, mat.Name));
            }

            for (int j = 1; j <= Soil.Number; j++)
            {
                if (MIBEZO.Core.Model.SoilStoreAccess.TryGetSoil(j, out MIBEZO.Classes.StructuralSoil soil) && soil != null)
                    Soilcmb.Items.Add(soil.Name);
            }

            // If the selected slot holds no footing, every field keeps its designer default.
            int footingNumber = Footing.Selected;
            if (MIBEZO.Core.Model.FootingStoreAccess.TryGetFooting(footingNumber, out MIBEZO.Classes.StructuralFooting init) && init != null)
            {
                Nametxt.Text = init.Draft.Name;
                // The copy mode (3) keeps the source values but appends "_1" to the name so that
                // the duplicate check passes.
                if (Myglobals.EditOrNew == 1)
                    Nametxt.Text = "New Footing";

                if (Myglobals.EditOrNew == 3)
                    Nametxt.Text = init.Draft.Name + "_1";

                // Add mode ignores the source values and uses fixed defaults: 1 by 1 m, 0.5 m
                // thick, base level -1.5 m with Auto checked, and the first row of each non-empty
                // combo.
                if (Myglobals.EditOrNew == 1)
                {
                    if (Soilcmb.Items.Count > 0) Soilcmb.SelectedIndex = 0;
                    if (Materialtxt.Items.Count > 0) Materialtxt.SelectedIndex = 0;
                    if (Rebartxt.Items.Count > 0) Rebartxt.SelectedIndex = 0;
                    Lengthtxt.Text = "1";
                    Widthtxt.Text = "1";
                    Thicknesstxt.Text = "0.5";
                    LevelTxt.Text = "-1.5";
                    LevelAutochc.Checked = true;
                }
                else
                {
                    // Edit (2) and copy (3) both reach this branch, so a copy starts with every
                    // stored value of its source.
                    SelectComboByMaterialIndex(Materialtxt, init.Draft.MaterialIndex);
                    SelectComboByMaterialIndex(Rebartxt, init.Draft.Material2Index);
                    // A SoilIndex of 0 means no soil was stored, and the combo is left unselected.
                    if (init.Draft.SoilIndex > 0 && init.Draft.SoilIndex <= Soilcmb.Items.Count)
                    {
                        // Example: SoilIndex 2 selects row 1. A SoilIndex above the row count
                        // leaves the combo unselected, which OK would then save as 0.
                        Soilcmb.SelectedIndex = init.Draft.SoilIndex - 1;
                    }

                    // ToString and the TryParse calls on OK both use the current culture, so these
                    // values parse back in the same format.
                    Lengthtxt.Text = init.Draft.Length.ToString();
                    Widthtxt.Text = init.Draft.Width.ToString();
                    Thicknesstxt.Text = init.Draft.Thickness.ToString();
                    LevelTxt.Text = init.Draft.BaseLevel.ToString();
                    // Any nonzero BaseLevelType checks Auto.
                    if (init.Draft.BaseLevelType == 0)
                    {
                        LevelAutochc.Checked = false;
                    }
                    else
                    {
                        LevelAutochc.Checked = true;
                    }
                }
            }

            // These defaults apply first, so a stored code of 0 or out of range still leaves a
            // valid row selected.
            MTypetxt.SelectedIndex = 0;
            ProTypetxt.SelectedIndex = 0;
            // The store is read again here, so MType and ProType come from the selected footing in
            // every mode, including add.
            if (MIBEZO.Core.Model.FootingStoreAccess.TryGetFooting(footingNumber, out MIBEZO.Classes.StructuralFooting find) && find != null)
            {
                // Example: a stored MType of 5 selects row 4, the last of the five modeling types,
                // while 6 keeps row 0.
                if (find.Draft.MType > 0 && find.Draft.MType <= MTypetxt.Items.Count)
                    MTypetxt.SelectedIndex = find.Draft.MType - 1;

                if (find.Draft.ProType > 0)
                    ProTypetxt.SelectedIndex = find.Draft.ProType - 1;
            }
        }

        /// <summary>
        /// The three checks run independently, and any one of them can drop the key.
        /// </summary>
        private void LevelTxt_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Control characters pass so that Backspace and editing keys keep working. Only one
            // '.' is allowed.
            if (!(char.IsControl(e.KeyChar) | char.IsDigit(e.KeyChar) | (e.KeyChar == '.') | (e.KeyChar == '-')))
                e.Handled = true;

            // Example: with "-1.5" in the box, another '.' is dropped, but digits are still
            // accepted.
            if (e.KeyChar == '.' & (sender as TextBox).Text.IndexOf('.') > -1)
                e.Handled = true;

            // A minus is accepted only at caret position 0, which makes it a leading sign.
            if (e.KeyChar == '-' & (sender as TextBox).SelectionStart != 0)
                e.Handled = true;
        }

        private void Thicknesstxt_KeyPress(object sender, KeyPressEventArgs e)
        {
            // No minus is accepted, so thickness, length and width can only be typed as
            // non-negative numbers.
            if (!(char.IsControl(e.KeyChar) | char.IsDigit(e.KeyChar) | (e.KeyChar == '.')))
                e.Handled = true;

            if (e.KeyChar == '.' & (sender as TextBox).Text.IndexOf('.') > -1)
                e.Handled = true;
        }

        /// <summary>
        /// Attached to Lengthtxt in InitializeComponent; it uses the same filter as thickness.
        /// </summary>
        private void textBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!(char.IsControl(e.KeyChar) | char.IsDigit(e.KeyChar) | (e.KeyChar == '.')))
                e.Handled = true;

            if (e.KeyChar == '.' & (sender as TextBox).Text.IndexOf('.') > -1)
                e.Handled = true;
        }

        /// <summary>
        /// Attached to Widthtxt in InitializeComponent; it uses the same filter as thickness.
        /// </summary>
        private void textBox2_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!(char.IsControl(e.KeyChar) | char.IsDigit(e.KeyChar) | (e.KeyChar == '.')))
                e.Handled = true;

            if (e.KeyChar == '.' & (sender as TextBox).Text.IndexOf('.') > -1)
                e.Handled = true;
        }

        /// <summary>
        /// From a material combo, return the selected registry Index (1…n). Fallback when unset.
        /// </summary>
        private static int ComboTagIndex(ComboBox combo, int fallback)
        {
            // A null combo, no selection, a row that is not a MaterialComboItem, or an Index of 0
            // or less all return the fallback.
            if (combo == null || combo.SelectedItem == null)
                return fallback;
            if (combo.SelectedItem is MaterialComboItem mi && mi.Index > 0)
                return mi.Index;
            return fallback;
        }

        /// <summary>Pick the combo row whose tag is <paramref name="materialIndex"/>; else first row.</summary>
        private static void SelectComboByMaterialIndex(ComboBox combo, int materialIndex)
        {
            // An empty combo is left unselected. An index of 0 or below, or one not found, selects
            // the first row.
            if (combo == null || combo.Items.Count < 1)
                return;
            // Example: with rows tagged 2, 5 and 7, materialIndex 5 selects row 1, while
            // materialIndex 4 falls through to row 0.
            if (materialIndex > 0)
            {
                for (int i = 0; i < combo.Items.Count; i++)
                {
                    if (combo.Items[i] is MaterialComboItem mi && mi.Index == materialIndex)
                    {
                        combo.SelectedIndex = i;
                        return;
                    }
                }
            }
            combo.SelectedIndex = 0;
        }

        /// <summary>
        /// This is a combo row that pairs a display name with the material's 1-based store index.
        /// </summary>
        private sealed class MaterialComboItem
        {
            /// <summary>
            /// ComboTagIndex reads this back on OK and SelectComboByMaterialIndex matches on it;
            /// Name only affects what the row shows.
            /// </summary>
            public int Index { get; }
            public string Name { get; }

            public MaterialComboItem(int index, string name)
            {
                Index = index;
                Name = name ?? string.Empty;
            }

            /// <summary>
            /// The combo draws its text from ToString. A null name is shown as an empty row.
            /// </summary>
            public override string ToString() => Name;
        }

        /// <summary>
        /// The components container is released only when it is set; base.Dispose then handles the
        /// form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The numeric boxes get their KeyPress filters here, and the buttons and Load get their
        /// handlers, so renaming a handler means updating these hookups. ProTypetxt and label3 are
        /// hidden. The designer values ("Conc", 1, 1, 0.5, -1.5, Auto checked) are what the dialog
        /// shows when the selected slot holds no footing.
        /// </summary>
        private void InitializeComponent()
        {
            label31 = new System.Windows.Forms.Label();
            label4 = new System.Windows.Forms.Label();
            label91 = new System.Windows.Forms.Label();
            label1 = new System.Windows.Forms.Label();
            Materialtxt = new System.Windows.Forms.ComboBox();
            Nametxt = new System.Windows.Forms.TextBox();
            MTypetxt = new System.Windows.Forms.ComboBox();
            button4 = new System.Windows.Forms.Button();
            groupBox1 = new System.Windows.Forms.GroupBox();
            label10 = new System.Windows.Forms.Label();
            label11 = new System.Windows.Forms.Label();
            Widthtxt = new System.Windows.Forms.TextBox();
            label7 = new System.Windows.Forms.Label();
            label9 = new System.Windows.Forms.Label();
            Lengthtxt = new System.Windows.Forms.TextBox();
            Thicknesstxt = new System.Windows.Forms.TextBox();
            label3 = new System.Windows.Forms.Label();
            ProTypetxt = new System.Windows.Forms.ComboBox();
            button5 = new System.Windows.Forms.Button();
            label2 = new System.Windows.Forms.Label();
            label5 = new System.Windows.Forms.Label();
            Rebartxt = new System.Windows.Forms.ComboBox();
            label6 = new System.Windows.Forms.Label();
            Soilcmb = new System.Windows.Forms.ComboBox();
            label22 = new System.Windows.Forms.Label();
            LevelTxt = new System.Windows.Forms.TextBox();
            label8 = new System.Windows.Forms.Label();
            LevelAutochc = new System.Windows.Forms.CheckBox();
            groupBox1.SuspendLayout();
            SuspendLayout();
            // 
            // label31
            // 
            label31.AutoSize = true;
            label31.Location = new System.Drawing.Point(18, 39);
            label31.Name = "label31";
            label31.Size = new System.Drawing.Size(84, 13);
            label31.TabIndex = 170;
            label31.Text = "Footing Material";
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(277, 73);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(15, 13);
            label4.TabIndex = 147;
            label4.Text = "m";
            // 
            // label91
            // 
            label91.AutoSize = true;
            label91.Location = new System.Drawing.Point(8, 47);
            label91.Name = "label91";
            label91.Size = new System.Drawing.Size(35, 13);
            label91.TabIndex = 146;
            label91.Text = "Width";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(18, 10);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(79, 13);
            label1.TabIndex = 172;
            label1.Text = "Property Name";
            // 
            // Materialtxt
            // 
            Materialtxt.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            Materialtxt.FormattingEnabled = true;
            Materialtxt.Location = new System.Drawing.Point(122, 36);
            Materialtxt.Name = "Materialtxt";
            Materialtxt.Size = new System.Drawing.Size(165, 21);
            Materialtxt.TabIndex = 169;
            // 
            // Nametxt
            // 
            Nametxt.Location = new System.Drawing.Point(122, 7);
            Nametxt.Name = "Nametxt";
            Nametxt.Size = new System.Drawing.Size(165, 20);
            Nametxt.TabIndex = 171;
            Nametxt.Text = "Conc";
            // 
            // MTypetxt
            // 
            MTypetxt.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            MTypetxt.FormattingEnabled = true;
            MTypetxt.Items.AddRange(new object[] { "Shell-Thin", "Shell-thick", "Membrane", "Layered", "Foundation" });
            MTypetxt.Location = new System.Drawing.Point(109, 97);
            MTypetxt.Name = "MTypetxt";
            MTypetxt.Size = new System.Drawing.Size(165, 21);
            MTypetxt.TabIndex = 173;
            // 
            // button4
            // 
            button4.Location = new System.Drawing.Point(192, 305);
            button4.Name = "button4";
            button4.Size = new System.Drawing.Size(72, 23);
            button4.TabIndex = 177;
            button4.Text = "Cancel";
            button4.UseVisualStyleBackColor = true;
            button4.Click += button4_Click;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(label2);
            groupBox1.Controls.Add(MTypetxt);
            groupBox1.Controls.Add(label10);
            groupBox1.Controls.Add(label11);
            groupBox1.Controls.Add(Widthtxt);
            groupBox1.Controls.Add(label7);
            groupBox1.Controls.Add(label9);
            groupBox1.Controls.Add(Lengthtxt);
            groupBox1.Controls.Add(label4);
            groupBox1.Controls.Add(label91);
            groupBox1.Controls.Add(Thicknesstxt);
            groupBox1.Controls.Add(label3);
            groupBox1.Controls.Add(ProTypetxt);
            groupBox1.Location = new System.Drawing.Point(11, 156);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(351, 132);
            groupBox1.TabIndex = 175;
            groupBox1.TabStop = false;
            groupBox1.Text = "Property Data";
            // 
            // label10
            // 
            label10.AutoSize = true;
            label10.Location = new System.Drawing.Point(277, 47);
            label10.Name = "label10";
            label10.Size = new System.Drawing.Size(15, 13);
            label10.TabIndex = 153;
            label10.Text = "m";
            // 
            // label11
            // 
            label11.AutoSize = true;
            label11.Location = new System.Drawing.Point(7, 22);
            label11.Name = "label11";
            label11.Size = new System.Drawing.Size(40, 13);
            label11.TabIndex = 152;
            label11.Text = "Length";
            // 
            // Widthtxt
            // 
            Widthtxt.Location = new System.Drawing.Point(109, 45);
            Widthtxt.Name = "Widthtxt";
            Widthtxt.Size = new System.Drawing.Size(165, 20);
            Widthtxt.TabIndex = 151;
            Widthtxt.Text = "1";
            Widthtxt.KeyPress += textBox2_KeyPress;
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new System.Drawing.Point(277, 21);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(15, 13);
            label7.TabIndex = 150;
            label7.Text = "m";
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Location = new System.Drawing.Point(8, 74);
            label9.Name = "label9";
            label9.Size = new System.Drawing.Size(53, 13);
            label9.TabIndex = 149;
            label9.Text = "Thickness";
            // 
            // Lengthtxt
            // 
            Lengthtxt.Location = new System.Drawing.Point(109, 19);
            Lengthtxt.Name = "Lengthtxt";
            Lengthtxt.Size = new System.Drawing.Size(165, 20);
            Lengthtxt.TabIndex = 148;
            Lengthtxt.Text = "1";
            Lengthtxt.KeyPress += textBox1_KeyPress;
            // 
            // Thicknesstxt
            // 
            Thicknesstxt.Location = new System.Drawing.Point(109, 71);
            Thicknesstxt.Name = "Thicknesstxt";
            Thicknesstxt.Size = new System.Drawing.Size(165, 20);
            Thicknesstxt.TabIndex = 145;
            Thicknesstxt.Text = "0.5";
            Thicknesstxt.KeyPress += Thicknesstxt_KeyPress;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(10, 110);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(31, 13);
            label3.TabIndex = 144;
            label3.Text = "Type";
            label3.Visible = false;
            // 
            // ProTypetxt
            // 
            ProTypetxt.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            ProTypetxt.FormattingEnabled = true;
            ProTypetxt.Items.AddRange(new object[] { "Specified", "Auto Select List" });
            ProTypetxt.Location = new System.Drawing.Point(140, 107);
            ProTypetxt.Name = "ProTypetxt";
            ProTypetxt.Size = new System.Drawing.Size(165, 21);
            ProTypetxt.TabIndex = 143;
            ProTypetxt.Visible = false;
            // 
            // button5
            // 
            button5.Location = new System.Drawing.Point(96, 305);
            button5.Name = "button5";
            button5.Size = new System.Drawing.Size(72, 23);
            button5.TabIndex = 176;
            button5.Text = "Ok";
            button5.UseVisualStyleBackColor = true;
            button5.Click += button5_Click;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(8, 100);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(77, 13);
            label2.TabIndex = 174;
            label2.Text = "Modeling Type";
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(18, 70);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(77, 13);
            label5.TabIndex = 179;
            label5.Text = "Rebar Material";
            // 
            // Rebartxt
            // 
            Rebartxt.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            Rebartxt.FormattingEnabled = true;
            Rebartxt.Location = new System.Drawing.Point(122, 65);
            Rebartxt.Name = "Rebartxt";
            Rebartxt.Size = new System.Drawing.Size(165, 21);
            Rebartxt.TabIndex = 178;
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new System.Drawing.Point(19, 98);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(62, 13);
            label6.TabIndex = 181;
            label6.Text = "Soil Pattern";
            // 
            // Soilcmb
            // 
            Soilcmb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            Soilcmb.FormattingEnabled = true;
            Soilcmb.Location = new System.Drawing.Point(123, 95);
            Soilcmb.Name = "Soilcmb";
            Soilcmb.Size = new System.Drawing.Size(165, 21);
            Soilcmb.TabIndex = 180;
            // 
            // label22
            // 
            label22.AutoSize = true;
            label22.Location = new System.Drawing.Point(20, 130);
            label22.Name = "label22";
            label22.Size = new System.Drawing.Size(58, 13);
            label22.TabIndex = 182;
            label22.Text = "Base Level";
            // 
            // LevelTxt
            // 
            LevelTxt.Location = new System.Drawing.Point(122, 128);
            LevelTxt.Name = "LevelTxt";
            LevelTxt.Size = new System.Drawing.Size(165, 20);
            LevelTxt.TabIndex = 148;
            LevelTxt.Text = "-1.5";
            LevelTxt.KeyPress += LevelTxt_KeyPress;
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Location = new System.Drawing.Point(289, 131);
            label8.Name = "label8";
            label8.Size = new System.Drawing.Size(15, 13);
            label8.TabIndex = 148;
            label8.Text = "m";
            // 
            // LevelAutochc
            // 
            LevelAutochc.AutoSize = true;
            LevelAutochc.Checked = true;
            LevelAutochc.CheckState = System.Windows.Forms.CheckState.Checked;
            LevelAutochc.Location = new System.Drawing.Point(313, 131);
            LevelAutochc.Name = "LevelAutochc";
            LevelAutochc.Size = new System.Drawing.Size(49, 17);
            LevelAutochc.TabIndex = 183;
            LevelAutochc.Text = "Auto";
            LevelAutochc.UseVisualStyleBackColor = true;
            // 
            // FootingPropertiesDataForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(368, 345);
            Controls.Add(LevelAutochc);
            Controls.Add(label8);
            Controls.Add(LevelTxt);
            Controls.Add(label22);
            Controls.Add(label6);
            Controls.Add(label5);
            Controls.Add(Rebartxt);
            Controls.Add(Soilcmb);
            Controls.Add(label31);
            Controls.Add(label1);
            Controls.Add(Materialtxt);
            Controls.Add(Nametxt);
            Controls.Add(button4);
            Controls.Add(groupBox1);
            Controls.Add(button5);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            Name = "FootingPropertiesDataForm";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Footing Properties Data";
            Load += FootingPropertiesDataForm_Load;
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Dispose releases this container only when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
    }
}
