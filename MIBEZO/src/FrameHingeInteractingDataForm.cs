/*
 * A modal WinForms dialog that edits a frame hinge property for interacting behaviors 6 to 9,
 * using the shared Result object as its single working state. The constructor takes a clone of the
 * seed (or of a default), builds the controls, and then loads control values from Result and its
 * Interacting data. The axial-force, angle and curve sub-editors write into Result as soon as each
 * of them is confirmed. Save then copies the main dialog's own control states into Result when OK
 * is pressed. The small plot panel redraws from the first curve angle and the symmetry choice
 * whenever those change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using MIBEZO.Classes;

namespace MIBEZO
{
    /// <summary>
    /// Frame Hinge Property Data for Moment-Rotation Interacting behaviors (FH6 M2M3,
    /// FH7 P-M2, FH8 P-M3, FH9 P-M2M3).
    /// </summary>
    public class FrameHingeInteractingDataForm : Form
    {
        /// <summary>
        /// Working property that the dialog edits. The sub-editors change it before OK is pressed,
        /// so after Cancel it may still hold their edits, and the caller should check DialogResult
        /// before using it.
        /// </summary>
        public StructuralFrameHingeProperty Result { get; private set; }

        private readonly RadioButton _radMomRot = new RadioButton();
        private readonly RadioButton _radMomCurv = new RadioButton();
        private readonly RadioButton _radUserSf = new RadioButton();
        private readonly RadioButton _radAsceSf = new RadioButton();
        private readonly TextBox _txtUserSf = new TextBox();
        private readonly RadioButton _radDrop = new RadioButton();
        private readonly RadioButton _radExtra = new RadioButton();
        private readonly CheckBox _chkBC = new CheckBox();
        private readonly CheckBox _chkCD = new CheckBox();
        private readonly RadioButton _radSym = new RadioButton();
        private readonly RadioButton _radCirc = new RadioButton();
        private readonly RadioButton _radDbl = new RadioButton();
        private readonly RadioButton _radNone = new RadioButton();
        private readonly Label _lblAxialCount = new Label();
        private readonly Label _lblAngleCount = new Label();
        private readonly Label _lblReq = new Label();
        private readonly Panel _plot = new Panel();
        private readonly Button _btnAxial = new Button();
        private readonly Button _btnAngles = new Button();
        private readonly Button _btnCurve = new Button();
        private readonly Button _btnSurface = new Button();
        private readonly Button _btnOk = new Button();
        private readonly Button _btnCancel = new Button();

        public FrameHingeInteractingDataForm(StructuralFrameHingeProperty seed)
        {
            // A null seed falls back to a behavior-6 default named "FH1". EnsureAdvancedDefaults
            // runs on the object returned by Clone, so Result is the one that gets filled in.
            Result = (seed ?? StructuralFrameHingeProperty.CreateDefaultForBehavior("FH1", 6)).Clone();
            Result.EnsureAdvancedDefaults();
            Text = "Frame Hinge Property Data for " + Result.Name + " - " + StructuralFrameHingeProperty.BehaviorName(Result.Behavior);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(560, 560);
            Font = new Font("Tahoma", 8.25f);
            // BuildUi must run before LoadFromResult because loading sets control states. The
            // CheckedChanged handlers wired in BuildUi must already exist when that happens, so
            // they fire during the load.
            BuildUi();
            LoadFromResult();
            // The dialog closes with OK only when Save returns true. A false return would leave it
            // open for correction.
            _btnOk.Click += (s, e) => { if (Save()) { DialogResult = DialogResult.OK; Close(); } };
            _btnCancel.Click += (s, e) => { DialogResult = DialogResult.Cancel; Close(); };
            CancelButton = _btnCancel;
            AcceptButton = _btnOk;
        }

        private void BuildUi()
        {
            int y = 10;
            var g1 = Group("Hinge Specification Type", 12, y, 340, 70);
            _radMomRot.Text = "Moment - Rotation";
            _radMomRot.SetBounds(12, 20, 150, 18);
            _radMomCurv.Text = "Moment - Curvature";
            _radMomCurv.SetBounds(12, 42, 160, 18);
            // Each GroupBox acts as its own radio-button container, so the pairs in different
            // boxes stay independently selectable.
            g1.Controls.Add(_radMomRot); g1.Controls.Add(_radMomCurv);
            Controls.Add(g1);
            y = 90;
            var g2 = Group("Scale Factor for Rotation, SF", 12, y, 340, 70);
            _radUserSf.Text = "User SF";
            _radUserSf.SetBounds(12, 22, 80, 18);
            _txtUserSf.SetBounds(100, 20, 70, 20);
            // This label is added to the form rather than to g2, so its Top uses form coordinates:
            // 90 + 24 = 114 lines it up beside the text box, which sits at 90 + 20 inside the
            // group.
            Controls.Add(new Label { Text = "rad", Left = 175, Top = y + 24, AutoSize = true });
            _radAsceSf.Text = "SF is Yield Rotation per ASCE 41-13 Eqn. 9-2 (Steel Objects Only)";
            _radAsceSf.SetBounds(12, 44, 310, 18);
            g2.Controls.Add(_radUserSf); g2.Controls.Add(_txtUserSf); g2.Controls.Add(_radAsceSf);
            Controls.Add(g2);
            y = 170;
            var g3 = Group("Load Carrying Capacity Beyond Point E", 12, y, 340, 58);
            _radDrop.Text = "Drops To Zero";
            _radDrop.SetBounds(12, 20, 120, 18);
            _radExtra.Text = "Is Extrapolated";
            _radExtra.SetBounds(12, 38, 120, 18);
            g3.Controls.Add(_radDrop); g3.Controls.Add(_radExtra);
            Controls.Add(g3);
            y = 238;
            var g4 = Group("Additional Backbone Curve Points", 12, y, 340, 58);
            _chkBC.Text = "BC - Between Points B and C"; _chkBC.SetBounds(12, 20, 220, 18);
            _chkCD.Text = "CD - Between Points C and D"; _chkCD.SetBounds(12, 38, 220, 18);
            g4.Controls.Add(_chkBC); g4.Controls.Add(_chkCD);
            Controls.Add(g4);
            y = 306;
            var g5 = Group("Symmetry Condition", 12, y, 340, 120);
            _radCirc.Text = "Moment Rotation Dependence is Circular"; _radCirc.SetBounds(12, 18, 280, 18);
            _radDbl.Text = "Moment Rotation Dependence is Doubly Symmetric about M2 and M3"; _radDbl.SetBounds(12, 38, 320, 18);
            _radSym.Text = "Moment Rotation Dependence is Symmetric"; _radSym.SetBounds(12, 58, 280, 18);
            _radNone.Text = "Moment Rotation Dependence has No Symmetry"; _radNone.SetBounds(12, 78, 280, 18);
            // _lblReq sits below the four symmetry radios inside the 120-pixel-high group.
            // UpdateReq sets its text.
            _lblReq.SetBounds(12, 98, 310, 18); _lblReq.ForeColor = Color.DarkBlue;
            g5.Controls.Add(_radCirc); g5.Controls.Add(_radDbl); g5.Controls.Add(_radSym);
            g5.Controls.Add(_radNone); g5.Controls.Add(_lblReq);
            Controls.Add(g5);
            // The 170-pixel square panel is painted by Plot_Paint. Every redraw comes from calling
            // Invalidate.
            _plot.SetBounds(370, 10, 170, 170);
            _plot.BorderStyle = BorderStyle.FixedSingle;
            _plot.BackColor = Color.White;
            _plot.Paint += Plot_Paint;
            Controls.Add(_plot);
            y = 440;
            Controls.Add(new Label { Text = "Axial Forces for Moment Rotation Curves", Left = 12, Top = y, AutoSize = true });
            _lblAxialCount.SetBounds(280, y, 80, 18); Controls.Add(_lblAxialCount);
            _btnAxial.Text = "Modify/Show Axial Force Values...";
            _btnAxial.SetBounds(12, y + 20, 260, 24);
            _btnAxial.Click += (s, e) => EditAxial();
            Controls.Add(_btnAxial);
            y = 490;
            Controls.Add(new Label { Text = "Curve Angles for Moment Rotation Curves", Left = 12, Top = y - 20, AutoSize = true });
            Controls.Add(new Label { Text = "Number of Angles", Left = 12, Top = y, AutoSize = true });
            _lblAngleCount.SetBounds(130, y, 40, 18); Controls.Add(_lblAngleCount);
            _btnAngles.Text = "Modify/Show Angles..."; _btnAngles.SetBounds(180, y - 2, 180, 24);
            _btnAngles.Click += (s, e) => EditAngles();
            Controls.Add(_btnAngles);
            _btnCurve.Text = "Modify/Show Moment Rotation Curve Data...";
            _btnCurve.SetBounds(12, 520, 280, 24);
            _btnCurve.Click += (s, e) => EditCurve();
            Controls.Add(_btnCurve);
            _btnSurface.Text = SurfaceButtonText();
            _btnSurface.SetBounds(300, 520, 240, 24);
            _btnSurface.Click += (s, e) => MessageBox.Show(this, "Interaction surface data is stored with this property.\nFull surface editor will use the backbone + symmetry settings.", Text);
            Controls.Add(_btnSurface);
            _btnOk.Text = "OK"; _btnOk.SetBounds(380, 555, 70, 26);
            _btnCancel.Text = "Cancel"; _btnCancel.SetBounds(460, 555, 70, 26);
            // The client height grows from the constructor's 560 to 595 so the OK/Cancel row, at
            // 555 + 26 = 581, fits.
            ClientSize = new Size(560, 595);
            Controls.Add(_btnOk); Controls.Add(_btnCancel);
            // The handler fires for both the radio that is unchecked and the one that is checked,
            // so a symmetry switch recomputes the labels and plot twice. This is harmless because
            // each step only recomputes from current state.
            EventHandler h = (s, e) => { UpdateAxialUi(); _plot.Invalidate(); UpdateReq(); };
            _radCirc.CheckedChanged += h; _radDbl.CheckedChanged += h; _radSym.CheckedChanged += h; _radNone.CheckedChanged += h;
            // The user SF box is editable only in user mode. Save still parses its text in ASCE
            // mode.
            _radUserSf.CheckedChanged += (s, e) => _txtUserSf.Enabled = _radUserSf.Checked;
        }

        /// <summary>
        /// Coordinates are relative to whichever container the box is added to. Here that is always
        /// the form.
        /// </summary>
        private static GroupBox Group(string t, int x, int y, int w, int h) { return new GroupBox { Text = t, Left = x, Top = y, Width = w, Height = h }; }

        private string SurfaceButtonText()
        {
            // Behaviors 6, 7 and 8 get specific captions. Behavior 9 and any other value fall
            // through to the P-M2-M3 caption.
            switch (Result.Behavior)
            {
                case 6: return "Modify/Show M2-M3 Interaction Surface Data...";
                case 7: return "Modify/Show P-M2 Interaction Surface Data...";
                case 8: return "Modify/Show P-M3 Interaction Surface Data...";
                default: return "Modify/Show P-M2-M3 Interaction Surface Data...";
            }
        }

        private void LoadFromResult()
        {
            // A missing Interacting block is replaced by a default and stored back. UpdateAxialUi,
            // EditAxial and EditAngles depend on this, since they dereference Result.Interacting
            // after the load.
            var d = Result.Interacting ?? HingeInteractingData.CreateDefaultForBehavior(Result.Behavior);
            Result.Interacting = d;
            // CurveType 0 selects moment-rotation, and any other value selects moment-curvature.
            // Likewise, any nonzero DropAfterE selects "Drops To Zero".
            _radMomRot.Checked = Result.CurveType == 0;
            _radMomCurv.Checked = Result.CurveType != 0;
            _radUserSf.Checked = d.RotationSfMode == 0;
            _radAsceSf.Checked = d.RotationSfMode != 0;
            _txtUserSf.Text = d.UserRotationSf.ToString("0.####", CultureInfo.InvariantCulture);
            _txtUserSf.Enabled = _radUserSf.Checked;
            _radDrop.Checked = Result.DropAfterE != 0;
            _radExtra.Checked = Result.DropAfterE == 0;
            _chkBC.Checked = d.ExtraPointsBC;
            _chkCD.Checked = d.ExtraPointsCD;
            // Circular and doubly symmetric are shown for 6 and 9, symmetric for 7 and 8, and None
            // is never hidden. For a behavior outside 6 to 9, only None is visible.
            bool bending = Result.Behavior == 6 || Result.Behavior == 9;
            bool axial = Result.Behavior == 7 || Result.Behavior == 8;
            _radCirc.Visible = bending || Result.Behavior == 9;
            _radDbl.Visible = bending || Result.Behavior == 9;
            _radSym.Visible = axial || Result.Behavior == 7 || Result.Behavior == 8;
            // Setting one radio unchecks the others in g5. A stored symmetry whose radio is hidden
            // for this behavior is still checked and would be saved again unchanged.
            switch (d.Symmetry)
            {
                case HingeInteractionSymmetry.Circular: _radCirc.Checked = true; break;
                case HingeInteractionSymmetry.DoublySymmetric: _radDbl.Checked = true; break;
                case HingeInteractionSymmetry.Symmetric: _radSym.Checked = true; break;
                default: _radNone.Checked = true; break;
            }
            // These lines repeat the visibility rules above for the same behavior values.
            if (Result.Behavior == 6 || Result.Behavior == 9) { _radCirc.Visible = _radDbl.Visible = true; }
            if (Result.Behavior == 7 || Result.Behavior == 8) { _radSym.Visible = true; _radCirc.Visible = false; _radDbl.Visible = false; }
            UpdateAxialUi(); UpdateReq();
            _plot.Invalidate();
        }

        private void UpdateAxialUi()
        {
            var d = Result.Interacting;
            // Behavior 6 (M2M3) has no axial force levels, so the count shows "N.A." and editing
            // is disabled. Other behaviors show the list count, or 0 when the list is null.
            if (Result.Behavior == 6)
            {
                _lblAxialCount.Text = "N.A.";
                _btnAxial.Enabled = false;
            }
            else
            {
                _lblAxialCount.Text = (d?.AxialForces?.Count ?? 0).ToString();
                _btnAxial.Enabled = true;
            }
            _lblAngleCount.Text = (d?.Angles?.Count ?? 0).ToString();
        }

        private void UpdateReq()
        {
            // The requirement text is the same for every symmetry choice.
            _lblReq.Text = "Requirements: 1. Specify curve at angle of 0°.";
        }

        private void EditAxial()
        {
            var d = Result.Interacting;
            if (d.AxialForces == null) d.AxialForces = new List<HingeAxialForceLevel>();
            // The list is seeded with one P = 0 level before the grid opens. The seed stays even
            // if the user cancels.
            if (d.AxialForces.Count < 1) d.AxialForces.Add(new HingeAxialForceLevel { P = 0 });
            using (var f = new Form { Text = "Axial Force Values", FormBorderStyle = FormBorderStyle.FixedDialog, ClientSize = new Size(280, 200), StartPosition = FormStartPosition.CenterParent })
            {
                var grid = new DataGridView { Left = 10, Top = 10, Width = 250, Height = 120, AllowUserToAddRows = true, RowHeadersVisible = false };
                grid.Columns.Add("p", "P"); grid.Rows.Clear();
                // Values are written with the invariant culture so the first parse attempt below
                // reads them back exactly.
                foreach (var a in d.AxialForces) grid.Rows.Add(a.P.ToString(CultureInfo.InvariantCulture));
                var ok = new Button { Text = "OK", Left = 100, Top = 145, Width = 70, DialogResult = DialogResult.OK };
                f.Controls.Add(grid); f.Controls.Add(ok); f.AcceptButton = ok;
                // Cancel or closing the window returns here with the stored list unchanged, apart
                // from the seeded level.
                if (f.ShowDialog(this) != DialogResult.OK) return;
                // On OK the list is rebuilt entirely from the grid rows, in row order.
                d.AxialForces.Clear();
                for (int i = 0; i < grid.Rows.Count; i++)
                {
                    // The trailing placeholder row that AllowUserToAddRows adds holds no data and
                    // is skipped.
                    if (grid.Rows[i].IsNewRow) continue;
                    double v;
                    // The invariant culture is tried first, then the current culture. For example,
                    // "1.5" parses invariantly, while "1,5" fails there (Float allows no group
                    // separator) and parses as 1.5 under a comma-decimal culture. Rows that fail
                    // both attempts are dropped silently.
                    if (!double.TryParse(Convert.ToString(grid.Rows[i].Cells[0].Value), NumberStyles.Float, CultureInfo.InvariantCulture, out v) &&
                        !double.TryParse(Convert.ToString(grid.Rows[i].Cells[0].Value), out v)) continue;
                    d.AxialForces.Add(new HingeAxialForceLevel { P = v });
                }
                // If every row was dropped, a single P = 0 level is restored, so the list never
                // ends up empty after OK.
                if (d.AxialForces.Count < 1) d.AxialForces.Add(new HingeAxialForceLevel { P = 0 });
                UpdateAxialUi();
            }
        }

        private void EditAngles()
        {
            var d = Result.Interacting;
            if (d.Angles == null) d.Angles = new List<HingeCurveAngle>();
            // Same pattern as EditAxial: at least one angle, 0°, is guaranteed before and after
            // editing.
            if (d.Angles.Count < 1) d.Angles.Add(new HingeCurveAngle { AngleDeg = 0 });
            using (var f = new Form { Text = "Curve Angles", FormBorderStyle = FormBorderStyle.FixedDialog, ClientSize = new Size(280, 200), StartPosition = FormStartPosition.CenterParent })
            {
                var grid = new DataGridView { Left = 10, Top = 10, Width = 250, Height = 120, AllowUserToAddRows = true, RowHeadersVisible = false };
                grid.Columns.Add("a", "Angle (deg)");
                foreach (var a in d.Angles) grid.Rows.Add(a.AngleDeg.ToString(CultureInfo.InvariantCulture));
                var ok = new Button { Text = "OK", Left = 100, Top = 145, Width = 70, DialogResult = DialogResult.OK };
                f.Controls.Add(grid); f.Controls.Add(ok); f.AcceptButton = ok;
                if (f.ShowDialog(this) != DialogResult.OK) return;
                d.Angles.Clear();
                for (int i = 0; i < grid.Rows.Count; i++)
                {
                    if (grid.Rows[i].IsNewRow) continue;
                    double ang;
                    if (!double.TryParse(Convert.ToString(grid.Rows[i].Cells[0].Value), NumberStyles.Float, CultureInfo.InvariantCulture, out ang) &&
                        !double.TryParse(Convert.ToString(grid.Rows[i].Cells[0].Value), out ang)) continue;
                    d.Angles.Add(new HingeCurveAngle { AngleDeg = ang });
                }
                if (d.Angles.Count < 1) d.Angles.Add(new HingeCurveAngle { AngleDeg = 0 });
                // The plot is redrawn because its red ray follows the first angle in the list.
                UpdateAxialUi(); _plot.Invalidate();
            }
        }

        private void EditCurve()
        {
            // The general hinge editor works on a clone. Nothing reaches Result unless that editor
            // returns OK.
            using (var f = new FrameHingePropertyDataForm(Result.Clone()))
            {
                if (f.ShowDialog(this) != DialogResult.OK) return;
                var r = f.Result;
                // Only the backbone curve, scale factors, acceptance criteria, display flags,
                // symmetry flag, drop flag and name are copied back. Behavior, CurveType and
                // Interacting stay as this dialog has them.
                Result.MomentOverSf = r.MomentOverSf;
                Result.RotationOverSf = r.RotationOverSf;
                Result.MomentSfPos = r.MomentSfPos;
                Result.MomentSfNeg = r.MomentSfNeg;
                Result.RotationSfPos = r.RotationSfPos;
                Result.RotationSfNeg = r.RotationSfNeg;
                Result.AcceptanceIO = r.AcceptanceIO;
                Result.AcceptanceLS = r.AcceptanceLS;
                Result.AcceptanceCP = r.AcceptanceCP;
                Result.UseYieldMoment = r.UseYieldMoment;
                Result.UseYieldRotation = r.UseYieldRotation;
                Result.ShowAcceptanceOnPlot = r.ShowAcceptanceOnPlot;
                Result.Symmetric = r.Symmetric;
                // Save later sets DropAfterE and RotationSfPos/RotationSfNeg from this dialog's
                // own controls. Those controls therefore decide the final values of these three
                // fields when OK is pressed.
                Result.DropAfterE = r.DropAfterE;
                Result.Name = r.Name;
            }
        }

        private bool Save()
        {
            // Falls back to a default Interacting block in case the load left none.
            var d = Result.Interacting ?? HingeInteractingData.CreateDefaultForBehavior(Result.Behavior);
            Result.CurveType = _radMomRot.Checked ? 0 : 1;
            d.RotationSfMode = _radUserSf.Checked ? 0 : 1;
            double v;
            // The invariant-then-current-culture parse matches the grid editors. Empty or
            // unparsable text falls back to 1.0. For example, "0.02" sets UserRotationSf,
            // RotationSfPos and RotationSfNeg all to 0.02.
            if (!double.TryParse(_txtUserSf.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out v) &&
                !double.TryParse(_txtUserSf.Text, out v)) v = 1.0;
            d.UserRotationSf = v;
            Result.RotationSfPos = v;
            Result.RotationSfNeg = v;
            Result.DropAfterE = _radDrop.Checked ? 1 : 0;
            d.ExtraPointsBC = _chkBC.Checked;
            d.ExtraPointsCD = _chkCD.Checked;
            // Radio precedence is circular, then doubly symmetric, then symmetric. When none of
            // the first three is checked, the choice is None.
            if (_radCirc.Checked) d.Symmetry = HingeInteractionSymmetry.Circular;
            else if (_radDbl.Checked) d.Symmetry = HingeInteractionSymmetry.DoublySymmetric;
            else if (_radSym.Checked) d.Symmetry = HingeInteractionSymmetry.Symmetric;
            else d.Symmetry = HingeInteractionSymmetry.None;
            Result.Interacting = d;
            // No input is rejected, because every field above has either a fallback value or a
            // default.
            return true;
        }

        private void Plot_Paint(object sender, PaintEventArgs e)
        {
            var g = e.Graphics;
            g.Clear(Color.White);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // For the 170-pixel panel, cx = cy = 85 and r = 85 − 16 = 69, which leaves a margin
            // for the axis labels.
            int cx = _plot.Width / 2, cy = _plot.Height / 2;
            int r = Math.Min(cx, cy) - 16;
            using (var axis = new Pen(Color.Gray, 1))
            {
                // The axes are inset 8 pixels from each edge and cross at the panel centre.
                g.DrawLine(axis, 8, cy, _plot.Width - 8, cy);
                g.DrawLine(axis, cx, 8, cx, _plot.Height - 8);
            }
            using (var small = new Font("Tahoma", 7f))
            {
                using (var b = new SolidBrush(Color.Blue))
                {
                    g.DrawString("M2", small, b, _plot.Width - 28, cy - 14);
                    g.DrawString("M3", small, b, cx + 4, 4);
                }
            }
            // Behaviors 6 and 9 always draw the circle whatever symmetry is selected. For other
            // behaviors the circle appears only when circular is checked.
            bool ellipse = _radCirc.Checked || Result.Behavior == 6 || Result.Behavior == 9;
            if (ellipse)
            {
                using (var dash = new Pen(Color.Black, 1.5f))
                    g.DrawEllipse(dash, cx - r, cy - r, r * 2, r * 2);
            }
            // With no angles the ray points along +M2, at 0 radians. Otherwise it uses the first
            // stored angle converted from degrees.
            double ang = 0;
            if (Result.Interacting?.Angles != null && Result.Interacting.Angles.Count > 0)
                ang = Result.Interacting.Angles[0].AngleDeg * Math.PI / 180.0;
            using (var red = new Pen(Color.Red, 2f))
            {
                // The y offset is subtracted because screen y grows downward. An angle of 90°
                // therefore ends at (85, 16), straight up toward the M3 label.
                g.DrawLine(red, cx, cy, cx + (float)(r * Math.Cos(ang)), cy - (float)(r * Math.Sin(ang)));
            }
            using (var small = new Font("Tahoma", 7f))
                g.DrawString("0°", small, Brushes.Red, cx + r - 18, cy - 14);
        }
    }
}
