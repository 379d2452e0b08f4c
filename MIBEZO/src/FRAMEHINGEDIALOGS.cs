using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MIBEZO.Classes;

namespace MIBEZO
{
    /// <summary>Hinge property data dialog for a parametric P-M2-M3 hinge.</summary>
    public class FrameHingeParametricDataForm : Form
    {
        private readonly RadioButton _radMomRot = new RadioButton();
        private readonly RadioButton _radMomCurv = new RadioButton();
        private readonly CheckBox _chkUseFy = new CheckBox();
        private readonly CheckBox _chkUseUy = new CheckBox();
        private readonly TextBox _txtFt = new TextBox(), _txtFc = new TextBox(), _txtM2 = new TextBox(), _txtM3 = new TextBox();
        private readonly TextBox _txtUt = new TextBox(), _txtUc = new TextBox(), _txtU2 = new TextBox(), _txtU3 = new TextBox();
        private readonly Label _lblKind = new Label();
        private readonly Button _btnYield = new Button(), _btnFd = new Button(), _btnOk = new Button(), _btnCancel = new Button();
        public StructuralFrameHingeProperty Result { get; private set; }

        public FrameHingeParametricDataForm(StructuralFrameHingeProperty seed)
        {
            // Works on the value returned by Clone rather than on seed itself, so edits made in
            // this dialog go to Result and the caller reads them back from Result after OK. A null
            // seed is replaced by a default property named "FH1" with Behavior 10.
            Result = (seed ?? StructuralFrameHingeProperty.CreateDefaultForBehavior("FH1", 10)).Clone();
            Result.EnsureAdvancedDefaults();
            // Behavior 10 selects the concrete title, label and default parametric data; every
            // other value is handled as steel. The flag is computed once and passed to BuildUi,
            // LoadFromResult and Save, so it is not re-read if Behavior changes later.
            var concrete = Result.Behavior == 10;
            Text = concrete ? "Hinge Property Data for a Parametric Concrete P-M2-M3 Hinge (" + Result.Name + ")" : "Hinge Property Data for a Parametric Steel P-M2-M3 Hinge (" + Result.Name + ")";
            FormBorderStyle = FormBorderStyle.FixedDialog; StartPosition = FormStartPosition.CenterParent; MaximizeBox = MinimizeBox = false; ClientSize = new System.Drawing.Size(520, 360);
            Font = new System.Drawing.Font("Tahoma", 8.25f);
            BuildUi(concrete);
            LoadFromResult(concrete);
            // The dialog closes only when Save returns true, so a parse failure leaves it open
            // with the user's entries intact. _btnOk has no DialogResult of its own, so pressing
            // Enter through AcceptButton also runs this handler and its validation.
            _btnOk.Click += (s, e) => { if (Save(concrete)) { DialogResult = DialogResult.OK; Close(); } };
            _btnCancel.Click += (s, e) => { DialogResult = DialogResult.Cancel; Close(); };
            AcceptButton = _btnOk; CancelButton = _btnCancel;
        }

        /// <summary>
        /// The controls are created in the field initializers, so BuildUi only places them and
        /// wires events, and LoadFromResult must run after it to fill them. Both check boxes call
        /// UpdateEnabled, which keeps the text boxes in step with the check boxes.
        /// </summary>
        private void BuildUi(bool concrete)
        {
            var group = new GroupBox { Text = "Hinge Specification Type", Left = 12, Top = 12, Width = 490, Height = 70 };
            _radMomRot.Text = "Moment - Rotation"; _radMomRot.SetBounds(12, 22, 150, 18);
            _radMomCurv.Text = "Moment - Curvature"; _radMomCurv.SetBounds(12, 44, 160, 18);
            group.Controls.Add(_radMomRot); group.Controls.Add(_radMomCurv); Controls.Add(group);
            _lblKind.Text = concrete ? "Parametric Concrete P-M2-M3" : "Parametric Steel P-M2-M3"; _lblKind.SetBounds(12, 90, 300, 18); _lblKind.Font = new System.Drawing.Font(Font, System.Drawing.FontStyle.Bold); Controls.Add(_lblKind);
            var yieldForcesGroup = new GroupBox { Text = "Force Scale Factors", Left = 12, Top = 115, Width = 240, Height = 150 };
            _chkUseFy.Text = "Use Yield Forces"; _chkUseFy.SetBounds(12, 22, 140, 18); _chkUseFy.CheckedChanged += (s, e) => UpdateEnabled();
            AddLabeled(yieldForcesGroup, "Tension", 48, _txtFt); AddLabeled(yieldForcesGroup, "Compression", 72, _txtFc); AddLabeled(yieldForcesGroup, "Bending, Axis 2", 96, _txtM2); AddLabeled(yieldForcesGroup, "Bending, Axis 3", 120, _txtM3);
            yieldForcesGroup.Controls.Add(_chkUseFy); Controls.Add(yieldForcesGroup);
            var yieldDefGroup = new GroupBox { Text = "Deformation Scale Factors", Left = 270, Top = 115, Width = 230, Height = 150 };
            _chkUseUy.Text = "Use Yield Deformations"; _chkUseUy.SetBounds(12, 22, 180, 18); _chkUseUy.CheckedChanged += (s, e) => UpdateEnabled();
            AddLabeled(yieldDefGroup, "Tension", 48, _txtUt, "mm"); AddLabeled(yieldDefGroup, "Compression", 72, _txtUc, "mm"); AddLabeled(yieldDefGroup, "Bending, Axis 2", 96, _txtU2, "rad"); AddLabeled(yieldDefGroup, "Bending, Axis 3", 120, _txtU3, "rad");
            yieldDefGroup.Controls.Add(_chkUseUy); Controls.Add(yieldDefGroup);
            _btnYield.Text = "Modify/Show Yield Surface Shape Parameters..."; _btnYield.SetBounds(12, 280, 300, 26); _btnYield.Click += (s, e) => MessageBox.Show(this, "Yield surface shape parameters are stored with the property.", Text); Controls.Add(_btnYield);
            // The force-deformation dialog gets a clone of Result, so cancelling it leaves Result
            // untouched. On OK, only the moment and rotation curves, the three acceptance values,
            // DropAfterE and Name are copied back; any other field that dialog changes is dropped.
            _btnFd.Text = "Modify/Show Force-Deformation Relationship..."; _btnFd.SetBounds(12, 310, 300, 26); _btnFd.Click += (s, e) => { using (var dlg = new FrameHingePropertyDataForm(Result.Clone())) { if (dlg.ShowDialog(this) == DialogResult.OK) { Result.MomentOverSf = dlg.Result.MomentOverSf; Result.RotationOverSf = dlg.Result.RotationOverSf; Result.AcceptanceIO=dlg.Result.AcceptanceIO; Result.AcceptanceLS=dlg.Result.AcceptanceLS; Result.AcceptanceCP=dlg.Result.AcceptanceCP; Result.DropAfterE=dlg.Result.DropAfterE; Result.Name=dlg.Result.Name; } } }; Controls.Add(_btnFd);
            _btnOk.Text = "OK"; _btnOk.SetBounds(340, 310, 70, 26); _btnCancel.Text = "Cancel"; _btnCancel.SetBounds(420, 310, 70, 26); Controls.Add(_btnOk); Controls.Add(_btnCancel);
        }
        /// <summary>
        /// Lays out one caption, a 60-pixel text box and an optional unit label at the given
        /// vertical offset. The box is raised two pixels so its text lines up with the caption. An
        /// empty or null unit adds no unit label.
        /// </summary>
        private static void AddLabeled(Control parent, string caption, int top, TextBox box, string unit = "") { parent.Controls.Add(new Label { Text = caption, Left = 12, Top = top, Width = 110 }); box.SetBounds(130, top - 2, 60, 20); parent.Controls.Add(box); if (!string.IsNullOrEmpty(unit)) parent.Controls.Add(new Label { Text = unit, Left = 195, Top = top, AutoSize = true }); }
        private void LoadFromResult(bool concrete)
        {
            // Stores the default parametric data back into Result when none exists, so later reads
            // of Result.Parametric, including Save, find an object.
            var d = Result.Parametric ?? (concrete ? HingeParametricData.CreateDefaultConcrete() : HingeParametricData.CreateDefaultSteel()); Result.Parametric = d;
            // CurveType 0 selects moment-rotation and any other value selects moment-curvature.
            // Save writes back only 0 or 1, so any other stored value becomes 1 after OK.
            _radMomRot.Checked = Result.CurveType == 0; _radMomCurv.Checked = Result.CurveType != 0;
            _chkUseFy.Checked = d.UseYieldForces; _chkUseUy.Checked = d.UseYieldDeformations;
            Set(_txtFt,d.SfTension); Set(_txtFc,d.SfCompression); Set(_txtM2,d.SfBend2); Set(_txtM3,d.SfBend3); Set(_txtUt,d.DefSfTension); Set(_txtUc,d.DefSfCompression); Set(_txtU2,d.DefSfBend2); Set(_txtU3,d.DefSfBend3);
            UpdateEnabled();
        }
        /// <summary>
        /// Formats with up to four decimals and a period as separator, whatever the user's culture;
        /// for example 1.23456 shows as "1.2346" and 2.0 shows as "2".
        /// </summary>
        private static void Set(TextBox t,double v){ t.Text=v.ToString("0.####",System.Globalization.CultureInfo.InvariantCulture);}
        /// <summary>
        /// A checked "use yield" box disables its four scale-factor boxes. Save still parses and
        /// stores those disabled values, so they must hold valid numbers.
        /// </summary>
        private void UpdateEnabled(){ var fy=!_chkUseFy.Checked; _txtFt.Enabled=_txtFc.Enabled=_txtM2.Enabled=_txtM3.Enabled=fy; var uy=!_chkUseUy.Checked; _txtUt.Enabled=_txtUc.Enabled=_txtU2.Enabled=_txtU3.Enabled=uy; }
        /// <summary>
        /// Tries the invariant culture first and then the current culture. For example, "1,5" fails
        /// the invariant parse because Float does not allow thousands separators, but it becomes
        /// 1.5 under a culture that uses a comma as decimal separator.
        /// </summary>
        private static bool Parse(TextBox t, out double v) { return double.TryParse(t.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v) || double.TryParse(t.Text, out v); }
        private bool Save(bool concrete)
        {
            var p = Result.Parametric ?? new HingeParametricData();
            // CurveType and the two flags are assigned before any value is validated, so they keep
            // their new values even when a later parse fails and the dialog stays open.
            Result.CurveType = _radMomRot.Checked ? 0 : 1;
            p.UseYieldForces = _chkUseFy.Checked; p.UseYieldDeformations = _chkUseUy.Checked;
            double ft,fc,m2c,m3,ut,uc,u2c,u3;
            // The checks stop at the first field that fails to parse, and a single message covers
            // all eight fields. No scale factor is written unless all eight parse.
            if (!Parse(_txtFt,out ft)||!Parse(_txtFc,out fc)||!Parse(_txtM2,out m2c)||!Parse(_txtM3,out m3)||!Parse(_txtUt,out ut)||!Parse(_txtUc,out uc)||!Parse(_txtU2,out u2c)||!Parse(_txtU3,out u3)){MessageBox.Show(this,"Invalid scale factor.",Text);return false;}
            p.SfTension=ft;p.SfCompression=fc;p.SfBend2=m2c;p.SfBend3=m3;p.DefSfTension=ut;p.DefSfCompression=uc;p.DefSfBend2=u2c;p.DefSfBend3=u3;
            Result.Parametric=p;
            // Copies the axis-3 factors into the older single-curve fields, with the same value
            // for the positive and negative sides. For example, SfBend3 = 1.2 sets both
            // MomentSfPos and MomentSfNeg to 1.2. Axis-2, tension and compression factors are not
            // copied here.
            Result.UseYieldMoment=p.UseYieldForces;Result.UseYieldRotation=p.UseYieldDeformations;Result.RotationSfPos=p.DefSfBend3;Result.RotationSfNeg=p.DefSfBend3;Result.MomentSfPos=p.SfBend3;Result.MomentSfNeg=p.SfBend3;
            return true;
        }
    }

    /// <summary>Fiber P-M2-M3 / Fiber P-M3 hinge property data.</summary>
    public class FrameHingeFiberDataForm : Form
    {
        private readonly RadioButton _radDefault = new RadioButton(), _radUser = new RadioButton();
        private readonly CheckBox _chkRel = new CheckBox();
        private readonly TextBox _txtLen = new TextBox();
        private readonly Button _btnDefine = new Button(), _btnOk = new Button(), _btnCancel = new Button();
        private readonly Label _lblTitle = new Label();
        public StructuralFrameHingeProperty Result { get; private set; }

        public FrameHingeFiberDataForm(StructuralFrameHingeProperty seed)
        {
            // A null seed is replaced by a default with Behavior 13. As in the parametric form,
            // the dialog edits a clone that the caller reads back through Result.
            Result = (seed ?? StructuralFrameHingeProperty.CreateDefaultForBehavior("FH1", 13)).Clone();
            Result.EnsureAdvancedDefaults();
            // Behavior 12 selects the P-M3 title and default fiber data; every other value is
            // treated as P-M2-M3.
            bool isPm3 = Result.Behavior == 12;
            Text = isPm3 ? "Hinge Property Data for " + Result.Name + " - Fiber P-M3" : "Hinge Property Data for " + Result.Name + " - Fiber P-M2-M3";
            FormBorderStyle = FormBorderStyle.FixedDialog; StartPosition = FormStartPosition.CenterParent; MaximizeBox = MinimizeBox = false; ClientSize = new System.Drawing.Size(420, 220);
            Font = new System.Drawing.Font("Tahoma", 8.25f);
            BuildUi(); LoadFromResult();
            _btnOk.Click += (s, e) => { if (Save()) { DialogResult = DialogResult.OK; Close(); } };
            _btnCancel.Click += (s, e) => { DialogResult = DialogResult.Cancel; Close(); };
            AcceptButton = _btnOk; CancelButton = _btnCancel;
        }
        private void BuildUi()
        {
            _lblTitle.Text = StructuralFrameHingeProperty.BehaviorName(Result.Behavior); _lblTitle.SetBounds(12, 12, 380, 18); _lblTitle.Font = new System.Drawing.Font(Font, System.Drawing.FontStyle.Bold); Controls.Add(_lblTitle);
            var defGrp = new GroupBox { Text = "Fiber Definition", Left = 12, Top = 40, Width = 220, Height = 80 };
            _radDefault.Text = "Default From Frame Section"; _radDefault.SetBounds(12, 24, 190, 18);
            _radUser.Text = "User Defined"; _radUser.SetBounds(12, 48, 140, 18);
            defGrp.Controls.Add(_radDefault); defGrp.Controls.Add(_radUser); Controls.Add(defGrp);
            var lenGrp = new GroupBox { Text = "Hinge Length", Left = 250, Top = 40, Width = 150, Height = 80 };
            _txtLen.SetBounds(12, 24, 80, 20); _chkRel.Text = "Relative Length"; _chkRel.SetBounds(12, 50, 120, 18);
            lenGrp.Controls.Add(_txtLen); lenGrp.Controls.Add(_chkRel); Controls.Add(lenGrp);
            _btnDefine.Text = "Define/Show Fibers..."; _btnDefine.SetBounds(12, 135, 200, 28); _btnDefine.Click += (s, e) => EditFibers(); Controls.Add(_btnDefine);
            _btnOk.Text = "OK"; _btnOk.SetBounds(240, 160, 70, 28); _btnCancel.Text = "Cancel"; _btnCancel.SetBounds(320, 160, 70, 28); Controls.Add(_btnOk); Controls.Add(_btnCancel);
        }
        private void LoadFromResult()
        {
            // Creates default fiber data that matches the behavior when none exists and stores it
            // in Result, so EditFibers and Save normally find a non-null Fiber.
            var f = Result.Fiber ?? (Result.Behavior == 12 ? HingeFiberData.CreateDefaultPm3() : HingeFiberData.CreateDefaultPm23());
            Result.Fiber = f;
            // FiberSource 0 selects "Default From Frame Section" and any other value selects "User
            // Defined". Save writes back only 0 or 1.
            _radDefault.Checked = f.FiberSource == 0; _radUser.Checked = f.FiberSource != 0; _chkRel.Checked = f.RelativeLength; _txtLen.Text = f.HingeLength.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
        }
        private bool Save()
        {
            // Writes the source and relative-length choices before parsing the length, so these
            // two fields are already changed on the shared fiber object if the length turns out to
            // be invalid.
            var f = Result.Fiber ?? new HingeFiberData(); f.FiberSource = _radUser.Checked ? 1 : 0; f.RelativeLength = _chkRel.Checked;
            // Uses the same two-step parse as the parametric form: the invariant culture first,
            // then the current culture. Only text that fails both keeps the dialog open.
            double len; if (!double.TryParse(_txtLen.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out len) && !double.TryParse(_txtLen.Text, out len)) { MessageBox.Show(this, "Invalid hinge length.", Text); return false; }
            f.HingeLength = len; Result.Fiber = f; return true;
        }
        private void EditFibers()
        {
            // The P-M3 default is used here whatever the behavior, but it only applies when Fiber
            // is still null, because LoadFromResult has normally set it already.
            var f = Result.Fiber ?? HingeFiberData.CreateDefaultPm3();
            Result.Fiber = f; // ensure hinge has a fiber object even before OK
            // The fiber editor is built inline as a plain Form and disposed when the using block
            // ends. Its values reach the fiber data only after the OK check at the end.
            using (var dlg = new Form())
            {
                dlg.Text = "Define Fibers for Hinge " + Result.Name + (Result.Behavior == 12 ? " (Fiber P-M3)" : " (Fiber P-M2-M3)");
                dlg.FormBorderStyle = FormBorderStyle.Sizable; dlg.StartPosition = FormStartPosition.CenterParent; dlg.ClientSize = new System.Drawing.Size(720, 420);
                var chkOverlay = new CheckBox { Text = "Overlay User Defined Wall on Plot", Left = 12, Top = 12, Width = 240, Checked = f.OverlayUserWall };
                // Overlay dimensions are shown with up to three decimals, while hinge length and
                // scale factors use four.
                var txtL = new TextBox { Left = 90, Top = 40, Width = 80, Text = f.OverlayLengthMm.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) };
                var txtT = new TextBox { Left = 90, Top = 68, Width = 80, Text = f.OverlayThicknessMm.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) };
                var chkGray = new CheckBox { Text = "Make All Fibers Gray", Left = 12, Top = 96, Width = 180, Checked = f.MakeAllFibersGray };
                dlg.Controls.Add(chkOverlay); dlg.Controls.Add(new Label { Text = "Length", Left = 12, Top = 42, AutoSize = true }); dlg.Controls.Add(txtL); dlg.Controls.Add(new Label { Text = "mm", Left = 175, Top = 42, AutoSize = true });
                dlg.Controls.Add(new Label { Text = "Thickness", Left = 12, Top = 70, AutoSize = true }); dlg.Controls.Add(txtT); dlg.Controls.Add(new Label { Text = "mm", Left = 175, Top = 70, AutoSize = true }); dlg.Controls.Add(chkGray);
                var plot = new Panel { Left = 280, Top = 12, Width = 420, Height = 160, BorderStyle = BorderStyle.FixedSingle, BackColor = System.Drawing.Color.White };
                plot.Paint += (s, e) => {
                    var g = e.Graphics; g.Clear(System.Drawing.Color.White); g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    // The centre is computed from the panel's current size on each paint, so the
                    // axes and overlay stay centred when the sizable dialog is resized. Axis "2"
                    // is drawn vertically and axis "3" horizontally.
                    int cx = plot.Width / 2, cy = plot.Height / 2;
                    using (var ap = new System.Drawing.Pen(System.Drawing.Color.Blue, 1)) { g.DrawLine(ap, cx, 10, cx, plot.Height - 10); g.DrawLine(ap, 10, cy, plot.Width - 10, cy); }
                    using (var fm = new System.Drawing.Font("Tahoma", 8f)) { g.DrawString("2", fm, System.Drawing.Brushes.Blue, cx + 4, 8); g.DrawString("3", fm, System.Drawing.Brushes.Blue, 8, cy - 14); }
                    if (chkOverlay.Checked)
                    {
                        // TryParse sets its output to 0 on failure, overwriting the initial 1. The
                        // clamp on the next line then raises 0, negative values and unparseable
                        // text to 1.
                        double sL=1, sT=1; double.TryParse(txtL.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out sL); double.TryParse(txtT.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out sT);
                        // Fits the wall inside a 20-pixel margin on each side. For example, on a
                        // 420 by 160 panel with length 3000 and thickness 200, the scale is
                        // min(120/3000, 380/200) = 0.04. That gives a rectangle 8 pixels wide and
                        // 120 tall, so length runs along the vertical axis.
                        if (sL < 1) sL = 1; if (sT < 1) sT = 1; float scale = Math.Min((plot.Height-40) / (float)sL, (plot.Width-40) / (float)sT);
                        float w = (float)sT * scale, h = (float)sL * scale;
                        using (var br = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(180, 200, 200, 200))) using (var pn = new System.Drawing.Pen(System.Drawing.Color.Black, 1))
                        { g.FillRectangle(br, cx - w / 2, cy - h / 2, w, h); g.DrawRectangle(pn, cx - w / 2, cy - h / 2, w, h); }
                    }
                };
                // Any change to the overlay box or either dimension repaints the preview at once.
                // The "Make All Fibers Gray" box does not trigger a repaint.
                chkOverlay.CheckedChanged += (s, e) => plot.Invalidate(); txtL.TextChanged += (s, e) => plot.Invalidate(); txtT.TextChanged += (s, e) => plot.Invalidate();
                dlg.Controls.Add(plot);
                var grid = new DataGridView { Left = 12, Top = 190, Width = 690, Height = 160, AllowUserToAddRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
                grid.Columns.Add("n", "Fiber Number"); grid.Columns.Add("a", "Area (cm²)"); grid.Columns.Add("c2", "Coord2 (mm)"); grid.Columns.Add("c3", "Coord3 (mm)"); grid.Columns.Add("mat", "Material /// Stress Strain Curve");
                // Fiber numbers are display-only. The add, delete and sort handlers regenerate
                // them, and saving ignores column 0.
                grid.Columns[0].ReadOnly = true;
                // Guarantees at least one row to edit. This replacement is made on the shared
                // fiber object before the dialog opens, so it persists even if the user cancels.
                if (f.Fibers == null || f.Fibers.Count < 1) f.Fibers = new List<HingeFiberRow> { new HingeFiberRow() };
                for (int i = 0; i < f.Fibers.Count; i++)
                {
                    var row = f.Fibers[i];
                    // Joins material and curve with " /// " only when a curve is named. The save
                    // loop splits on the same "///" marker, so a plain material name round-trips
                    // without a separator.
                    string mat = string.IsNullOrEmpty(row.StressStrainCurve) ? (row.MaterialName ?? "") : row.MaterialName + " /// " + row.StressStrainCurve;
                    grid.Rows.Add(i + 1, row.AreaCm2.ToString(System.Globalization.CultureInfo.InvariantCulture), row.Coord2Mm.ToString(System.Globalization.CultureInfo.InvariantCulture), row.Coord3Mm.ToString(System.Globalization.CultureInfo.InvariantCulture), mat);
                }
                dlg.Controls.Add(grid);
                var addBtn = new Button { Text = "Add Fiber", Left = 12, Top = 360, Width = 100 }; var delBtn = new Button { Text = "Delete Selected Fibers", Left = 120, Top = 360, Width = 150 }; var sortBtn = new Button { Text = "Sort by Coord2", Left = 280, Top = 360, Width = 120 };
                // The new row is numbered Rows.Count + 1 because no placeholder row is shown, so
                // the count equals the number of existing fibers.
                addBtn.Click += (s, e) => { grid.Rows.Add(grid.Rows.Count + 1, "0", "0", "0", ""); };
                // After removal, every remaining row is renumbered from 1 so the numbers stay
                // consecutive.
                delBtn.Click += (s, e) => { foreach (DataGridViewRow r in grid.SelectedRows) if (!r.IsNewRow) grid.Rows.Remove(r); for (int i = 0; i < grid.Rows.Count; i++) grid.Rows[i].Cells[0].Value = i + 1; };
                sortBtn.Click += (s, e) => {
                    var rows = new List<Tuple<double, DataGridViewRow>>();
                    // Text that fails to parse gives a sort key of 0, so such rows sort with the
                    // fibers at Coord2 = 0.
                    foreach (DataGridViewRow r in grid.Rows) if (!r.IsNewRow) { double c2; double.TryParse(Convert.ToString(r.Cells[2].Value), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out c2); rows.Add(Tuple.Create(c2, r)); }
                    // List.Sort is not stable, so rows with equal Coord2 may change their relative
                    // order. The grid is cleared and refilled, and the rows are renumbered in
                    // their new order.
                    rows.Sort((a, b) => a.Item1.CompareTo(b.Item1)); grid.Rows.Clear();
                    for (int i = 0; i < rows.Count; i++) { var r = rows[i].Item2; grid.Rows.Add(i + 1, r.Cells[1].Value, r.Cells[2].Value, r.Cells[3].Value, r.Cells[4].Value); }
                };
                dlg.Controls.Add(addBtn); dlg.Controls.Add(delBtn); dlg.Controls.Add(sortBtn);
                Button ok = new Button { Text = "OK", Left = 540, Top = 360, Width = 70, DialogResult = DialogResult.OK }, cancel = new Button { Text = "Cancel", Left = 620, Top = 360, Width = 70, DialogResult = DialogResult.Cancel };
                dlg.Controls.Add(ok); dlg.Controls.Add(cancel); dlg.AcceptButton = ok; dlg.CancelButton = cancel;
                // On Cancel, nothing from the grid or overlay fields is written. Fiber was already
                // assigned to Result before the dialog opened.
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                f.OverlayUserWall = chkOverlay.Checked; f.MakeAllFibersGray = chkGray.Checked;
                // Unparseable overlay text is stored as 0 here, unlike the preview, which draws it
                // as 1.
                double tmp; double.TryParse(txtL.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out tmp); f.OverlayLengthMm = tmp;
                double.TryParse(txtT.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out tmp); f.OverlayThicknessMm = tmp;
                // The fiber list is rebuilt from scratch, so the grid order, including any sort,
                // becomes the stored order.
                f.Fibers.Clear();
                for (int i = 0; i < grid.Rows.Count; i++)
                {
                    if (grid.Rows[i].IsNewRow) continue;
                    var row = new HingeFiberRow();
                    double tmp1; double.TryParse(Convert.ToString(grid.Rows[i].Cells[1].Value), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out tmp1); row.AreaCm2 = tmp1;
                    double tmp2; double.TryParse(Convert.ToString(grid.Rows[i].Cells[2].Value), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out tmp2); row.Coord2Mm = tmp2;
                    double tmp3; double.TryParse(Convert.ToString(grid.Rows[i].Cells[3].Value), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out tmp3); row.Coord3Mm = tmp3;
                    var matText = Convert.ToString(grid.Rows[i].Cells[4].Value) ?? "";
                    int sep = matText.IndexOf("///", StringComparison.Ordinal);
                    // Splits at the first "///" and trims both sides. For example, "C30 ///
                    // Parabolic" gives material "C30" and curve "Parabolic". Text without the
                    // marker becomes the material name, and the curve stays at its default.
                    if (sep >= 0) { row.MaterialName = matText.Substring(0, sep).Trim(); row.StressStrainCurve = matText.Substring(sep + 3).Trim(); }
                    else row.MaterialName = matText.Trim();
                    f.Fibers.Add(row);
                }
                // Keeps at least one fiber row after every edit, matching the guarantee made
                // before the dialog opened.
                if (f.Fibers.Count < 1) f.Fibers.Add(new HingeFiberRow());
            }
        }
    }
}
