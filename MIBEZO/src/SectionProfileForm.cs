/*
 * A modal dialog for editing one profile shape that the owning SectionDrawForm holds at a given
 * index. The constructor builds the controls and prefills them from that shape, putting in
 * defaults where stored values are missing. FillMaterials fills the material lists from the
 * material store, and Select picks the stored or default entry in each. OK parses every field,
 * falls back to defaults on bad input, writes the values back to the shape, rebuilds it and has
 * the owner sync, regenerate and redraw. Cancel closes the dialog without writing anything back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    public class SectionProfileForm : Form
    {
        /// <summary>
        /// Owner and index together identify the shape being edited; OkClick looks the shape up
        /// again through them instead of keeping a reference.
        /// </summary>
        private readonly SectionDrawForm owner;
        private readonly int index;
        private readonly TextBox widthBox = new TextBox();
        private readonly TextBox heightBox = new TextBox();
        private readonly TextBox thicknessBox = new TextBox();
        private readonly TextBox thickness2Box = new TextBox();
        private readonly ComboBox concreteBox = new ComboBox();
        private readonly ComboBox barBox = new ComboBox();
        private readonly ComboBox tieBox    = new ComboBox();
        private readonly ComboBox reinforcingBox = new ComboBox();
        private readonly TextBox coverBox = new TextBox();
        private readonly TextBox barSizeBox = new TextBox();
        private readonly TextBox perEdgeBox = new TextBox();
        private readonly TextBox tieSizeBox = new TextBox();
        private readonly TextBox tieSpacingBox = new TextBox();

        public SectionProfileForm(SectionDrawForm owner, int index)
        {
            this.owner = owner;
            this.index = index;
            var shape = owner.ProfileShape[index];
            Text = ProfileShapes.KindName(shape.Kind);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false; StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(620, 340);
            Font = new Font("Tahoma", 8.25f);
            // The captions depend on Kind: Kind 3 labels the width as a diameter, and Kinds 1 and
            // 4 relabel the thickness rows.
            string wCaption = shape.Kind == 3 ? "Diameter" : "Width";
            string tCaption = shape.Kind == 1 ? "Horiz. thickness" : shape.Kind == 4 ? "Vertical arm" : "Thickness";
            string t2Caption = shape.Kind == 1 ? "Vert. thickness" : "Horiz. arm";
            AddRow(wCaption, widthBox, shape.Width.ToString(), 12);
            AddRow("Height",  heightBox, shape.Height.ToString(), 40);
            AddRow(tCaption,  thicknessBox, shape.Thickness.ToString(), 68);
            // For other kinds thickness2Box is never placed on the form and keeps empty text, so
            // OkClick's parse fails and Thickness2 is set equal to Thickness.
            if (shape.Kind == 1 || shape.Kind == 4) AddRow(t2Caption, thickness2Box, shape.Thickness2.ToString(), 96);
            // Disabling the box is enough for Kind 3 because OkClick stores Width as Height for
            // that kind whatever this box holds.
            if (shape.Kind == 3) heightBox.Enabled = false;

            var materials = new GroupBox();
            materials.Text = "Materials"; materials.Location = new Point(12, 128); materials.Size = new Size(256, 108);
            materials.Controls.Add(LabelAt("Concrete", 10, 23));
            materials.Controls.Add(LabelAt("Steel of Bars", 10, 49));
            materials.Controls.Add(LabelAt("Steel of Tie", 10, 75));
            concreteBox.DropDownStyle = barBox.DropDownStyle = tieBox.DropDownStyle = ComboBoxStyle.DropDownList;
            concreteBox.Location = new Point(108, 20); barBox.Location = new Point(108, 46); tieBox.Location = new Point(108, 72);
            concreteBox.Size = barBox.Size = tieBox.Size = new Size(136, 21);
            materials.Controls.Add(concreteBox); materials.Controls.Add(barBox); materials.Controls.Add(tieBox);
            Controls.Add(materials);
            // Items must be added before FillMaterials calls Select, which can only pick an item
            // that is already in the list.
            FillMaterials(shape);
            AddReinforcing(shape);

            var ok = new Button();
            ok.Text = "OK"; ok.Location = new Point(18, 292); ok.Click += OkClick;
            var cancel = new Button();
            cancel.Text = "Cancel"; cancel.Location = new Point(130, 292); cancel.Click += delegate { Close(); };
            Controls.Add(ok); Controls.Add(cancel);
            AcceptButton = ok; CancelButton = cancel;
        }

        private void AddRow(string caption, TextBox box, string value, int y)
        {
            Controls.Add(LabelAt(caption, 12, y + 3));
            box.Location = new Point(120, y); box.Size = new Size(148, 21); box.Text = value;
            Controls.Add(box);
        }

        private static Label LabelAt(string text, int x, int y)
        {
            return new Label { AutoSize = true, Text = text, Location = new Point(x, y) };
        }

        private void FillMaterials(ProfileShapes shape)
        {
            // Walks material ids 1 to Material.Number; MType 1 goes to the concrete list and MType
            // 0 to both steel lists; unnamed materials and other types are skipped.
            for (int i = 1; i <= Material.Number; i++)
            {
                var m = MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(i);
                if (m == null || string.IsNullOrEmpty(m.Name)) continue;
                if (m.MType == 1) concreteBox.Items.Add(m.Name);   // Concrete
                if (m.MType == 0) { barBox.Items.Add(m.Name); tieBox.Items.Add(m.Name); }  // Steel
            }
            // A stored id of zero or less means none was chosen, so the global default id is used
            // instead.
            Select(concreteBox, shape.ConcreteMaterial > 0 ? shape.ConcreteMaterial : Globals.DefaultConcreteMaterialID);
            Select(barBox,      shape.SteelMaterial    > 0 ? shape.SteelMaterial    : Globals.DefaultSteelMaterialID);
            Select(tieBox,      shape.SteelMaterial2   > 0 ? shape.SteelMaterial2   : Globals.DefaultSteelMaterial2ID);
        }

        private void AddReinforcing(ProfileShapes shape)
        {
            // Language 1 switches the reinforcing captions to Arabic; the rest of the form stays
            // in English.
            bool ar = Myglobals.TheLanguage == 1;
            var r = new GroupBox();
            r.Text = ar ? "التسليح" : "Reinforcing"; r.Location = new Point(292, 12); r.Size = new Size(312, 250);
            reinforcingBox.DropDownStyle = ComboBoxStyle.DropDownList;
            reinforcingBox.Items.Add(ar ? "لا" : "No"); reinforcingBox.Items.Add(ar ? "نعم" : "Yes");
            // Only a stored value of 1 shows Yes; any other value shows No.
            reinforcingBox.SelectedIndex = shape.HasReinforcement == 1 ? 1 : 0;
            reinforcingBox.Location = new Point(150, 22); reinforcingBox.Size = new Size(140, 21);
            r.Controls.Add(LabelAt(ar ? "تسليح" : "Reinforcing", 12, 25)); r.Controls.Add(reinforcingBox);
            string barsCaption = shape.Kind == 3 ? (ar ? "عدد القضبان" : "Number of bars") : (ar ? "قضبان كل ضلع" : "Bars per edge");
            AddReinRow(r, ar ? "غطاء" : "Clear cover", coverBox, (shape.Cover > 0 ? shape.Cover : 25).ToString(), 54);
            AddReinRow(r, ar ? "قطر القضيب" : "Bar size", barSizeBox, (shape.BarDiameter > 0 ? shape.BarDiameter : 16).ToString(), 86);
            // For Kind 3, a stored count of 0 shows 8; other kinds show the stored count even when
            // it is 0.
            AddReinRow(r, barsCaption, perEdgeBox, (shape.BarsPerEdge > 0 || shape.Kind != 3 ? shape.BarsPerEdge : 8).ToString(), 118);
            AddReinRow(r, ar ? "قطر الإسورة" : "Tie bar", tieSizeBox, (shape.TieDiameter > 0 ? shape.TieDiameter : 10).ToString(), 150);
            AddReinRow(r, ar ? "تباعد الإسورة" : "Tie spacing", tieSpacingBox, (shape.TieSpacing > 0 ? shape.TieSpacing : 150).ToString(), 182);
            // Overrides the row above for Kind 3, so a stored count of 2 also shows 8.
            if (shape.Kind == 3 && shape.BarsPerEdge < 3) perEdgeBox.Text = "8";
            Controls.Add(r);
        }

        private static void AddReinRow(Control parent, string caption, TextBox box, string value, int y)
        {
            parent.Controls.Add(LabelAt(caption, 12, y + 3));
            box.Location = new Point(150, y); box.Size = new Size(140, 21); box.Text = value;
            parent.Controls.Add(box);
        }

        /// <summary>
        /// Matches by name because the combo holds names only; an unknown id or an unlisted name
        /// selects the first item, and an empty list leaves nothing selected.
        /// </summary>
        private static void Select(ComboBox box, int id)
        {
            string name = "";
            if (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(id, out var material) && material != null)
                name = material.Name;
            if (!string.IsNullOrEmpty(name) && box.Items.Contains(name)) box.SelectedItem = name;
            else if (box.Items.Count > 0) box.SelectedIndex = 0;
        }

        /// <summary>
        /// Reverse lookup from the selected name to an id; with duplicate names the lowest id wins,
        /// and no match, for example an empty list, returns the fallback.
        /// </summary>
        private static int MaterialId(ComboBox box, int fallback)
        {
            for (int i = 1; i <= Material.Number; i++)
            {
                var m = MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(i);
                if (m != null && m.Name == box.Text) return i;
            }
            return fallback;
        }

        private void OkClick(object sender, EventArgs e)
        {
            var shape = owner.ProfileShape[index];
            // An unparsable or non-positive width returns without closing, so the dialog stays
            // open with nothing saved; thickness is handled the same way.
            if (!double.TryParse(widthBox.Text, out double w) || w <= 0) return;
            // A bad height falls back to the width, so a blank height with width 300 gives a 300
            // by 300 shape.
            if (!double.TryParse(heightBox.Text, out double h) || h <= 0) h = w;
            if (!double.TryParse(thicknessBox.Text, out double t) || t <= 0) return;
            if (!double.TryParse(thickness2Box.Text, out double t2) || t2 <= 0) t2 = t;
            shape.Width = w; shape.Height = shape.Kind == 3 ? w : h; shape.Thickness = t; shape.Thickness2 = t2;
            shape.ConcreteMaterial = MaterialId(concreteBox, Globals.DefaultConcreteMaterialID);
            shape.SteelMaterial    = MaterialId(barBox,      Globals.DefaultSteelMaterialID);
            shape.SteelMaterial2   = MaterialId(tieBox,      Globals.DefaultSteelMaterial2ID);
            shape.HasReinforcement = reinforcingBox.SelectedIndex == 1 ? 1 : 0;
            // Cover may be 0, unlike the sizes below; each fallback equals the default shown when
            // the form opened.
            if (!double.TryParse(coverBox.Text, out double cover) || cover < 0) cover = 25;
            if (!double.TryParse(barSizeBox.Text, out double bar) || bar <= 0) bar = 16;
            // A count of 0 is accepted here; only unparsable or negative text falls back to 8 for
            // Kind 3 and to 1 otherwise.
            if (!int.TryParse(perEdgeBox.Text, out int perEdge) || perEdge < 0) perEdge = shape.Kind == 3 ? 8 : 1;
            if (!double.TryParse(tieSizeBox.Text, out double tie) || tie <= 0) tie = 10;
            if (!double.TryParse(tieSpacingBox.Text, out double spacing) || spacing <= 0) spacing = 150;
            shape.Cover = cover;
            shape.BarDiameter = bar; shape.BarsPerEdge = perEdge; shape.TieDiameter = tie; shape.TieSpacing = spacing;
            // Rebuild runs on the updated shape before the owner calls that follow, which then
            // sync reinforcement, make temp files, refresh the mesh and bars, and redraw, in that
            // order.
            shape.Rebuild();
            owner.SyncProfileReinforcement(index);
            // Sets the owner's design type field to 5 before its temp files are regenerated.
            owner.theTypeToDesign = 5;
            owner.MakeTempFiles();
            owner.RefreshSectionMeshAndBars(true, true);
            owner.Render2d();
            Close();
        }
    }
}
