/*
 * Edits a frame hinge property in a modal dialog and sends each hinge to the right editor dialog.
 * FrameHingePropertyDataForm works on a clone of the property it is given. On Load it fills its
 * controls from the clone, and every edit redraws a backbone plot from the live control text. OK
 * checks all input before writing it back into the clone. FrameHingePropertyEditor picks a dialog
 * by the property's interacting, parametric or fiber flags, and after OK copies the dialog's
 * Result field by field onto the caller's object. PickBehaviorThenCreate first asks for a
 * behavior, builds a default property with the next catalog name, then opens the editor on it.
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
    /// Modal editor for a nine-point backbone curve plus scaling, acceptance and curve options. Its
    /// edits live in Result, a clone of the seed, so the caller's object is untouched until
    /// FrameHingePropertyEditor copies Result back after OK.
    /// </summary>
    public class FrameHingePropertyDataForm : Form
    {
        /// <summary>
        /// True while LoadFromResult fills the controls. The grid and text handlers check it, so
        /// the bulk fill neither mirrors rows nor repaints for each cell, and the plot is redrawn
        /// once at the end.
        /// </summary>
        private bool _loading;

        /// <summary>
        /// Set in the constructor and overwritten only by a TrySaveToResult call that passes every
        /// check; the caller reads it after DialogResult.OK.
        /// </summary>
        public StructuralFrameHingeProperty Result { get; private set; }

        private readonly TextBox _txtName = new TextBox();
        private readonly RadioButton _radForce = new RadioButton();
        private readonly RadioButton _radDef = new RadioButton();
        private readonly ComboBox _cboBehavior = new ComboBox();

        /// <summary>
        /// Holds nine rows, one per backbone point in PointLabels order. Column 0 is the label,
        /// column 1 the moment over scale factor and column 2 the rotation over scale factor. Row 4
        /// is the middle point that symmetry pins to zero.
        /// </summary>
        private readonly DataGridView _grid = new DataGridView();
        private readonly CheckBox _chkSym = new CheckBox();
        private readonly CheckBox _chkUseMy = new CheckBox();
        private readonly CheckBox _chkUseRy = new CheckBox();
        private readonly TextBox _txtMyPos = new TextBox();
        private readonly TextBox _txtMyNeg = new TextBox();
        private readonly TextBox _txtRyPos = new TextBox();
        private readonly TextBox _txtRyNeg = new TextBox();
        private readonly TextBox _txtIO = new TextBox();
        private readonly TextBox _txtLS = new TextBox();
        private readonly TextBox _txtCP = new TextBox();
        private readonly CheckBox _chkShowAcc = new CheckBox();

        private readonly RadioButton _radMomRot = new RadioButton();
        private readonly RadioButton _radMomCurv = new RadioButton();
        private readonly RadioButton _radDrop = new RadioButton();
        private readonly RadioButton _radExtrapolate = new RadioButton();
        private readonly ComboBox _cboHysteresis = new ComboBox();

        private readonly Panel _plot = new Panel();

        private readonly Button _btnOk = new Button();
        private readonly Button _btnCancel = new Button();

        public FrameHingePropertyDataForm(StructuralFrameHingeProperty seed)
        {
            // A null seed becomes a default moment hinge named FH1. Either way the form edits a
            // clone, so Cancel discards every change.
            Result = (seed ?? StructuralFrameHingeProperty.CreateDefaultMomentM3("FH1")).Clone();

            Text = "Hinge Property Data";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(780, 620);
            Font = new Font("Tahoma", 8.25f);

            BuildLayout();
            // Controls are filled on Load rather than in the constructor, and only after the
            // language text has been applied.
            Load += (s, e) => { ApplyLanguage(); LoadFromResult(); };
            // When TrySaveToResult shows a message and returns false, the dialog stays open with
            // the user's input intact; AcceptButton sends Enter through this same handler.
            _btnOk.Click += (s, e) => { if (!TrySaveToResult()) return; DialogResult = DialogResult.OK; Close(); };
            _btnCancel.Click += (s, e) => { DialogResult = DialogResult.Cancel; Close(); };
            CancelButton = _btnCancel;
            AcceptButton = _btnOk;
        }

        private void BuildLayout()
        {
            int y = 12;
            Controls.Add(new Label { Text = "Hinge Property Name", Left = 12, Top = y, AutoSize = true });
            _txtName.SetBounds(150, y - 2, 160, 22);
            Controls.Add(_txtName);

            y = 40;
            var gbType = new GroupBox { Text = "Hinge Type", Left = 12, Top = y, Width = 300, Height = 58 };
            _radForce.Text = "Force Controlled (Brittle)";
            _radForce.SetBounds(10, 20, 180, 20);
            _radDef.Text = "Deformation Controlled (Ductile)";
            _radDef.SetBounds(10, 38, 220, 20);
            _radDef.Checked = true;
            gbType.Controls.Add(_radForce);
            gbType.Controls.Add(_radDef);
            Controls.Add(gbType);

            Controls.Add(new Label { Text = "Hinge Behavior", Left = 330, Top = y + 8, AutoSize = true });
            _cboBehavior.DropDownStyle = ComboBoxStyle.DropDownList;
            _cboBehavior.SetBounds(330, y + 28, 220, 22);
            // The list index is the stored Behavior value, so item order must match the numbering
            // used by LoadFromResult and TrySaveToResult, where 5 is the fallback.
            _cboBehavior.Items.AddRange(StructuralFrameHingeProperty.AllBehaviorNames());
            Controls.Add(_cboBehavior);

            y = 110;
            _grid.SetBounds(12, y, 340, 250);
            _grid.AllowUserToAddRows = false;
            _grid.AllowUserToDeleteRows = false;
            _grid.RowHeadersVisible = false;
            _grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
            _grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            _grid.Columns.Add("pt", "Point");
            _grid.Columns.Add("m", "Moment/SF");
            _grid.Columns.Add("r", "Rotation/SF");
            // The point-label column is fixed; only the two value columns can be edited.
            _grid.Columns[0].ReadOnly = true;
            _grid.Columns[0].FillWeight = 60;
            // Both typing and programmatic sets raise CellValueChanged, and the _loading check
            // skips the bulk fill. CellEndEdit repeats the mirror and repaint once the user leaves
            // the cell.
            _grid.CellValueChanged += (s, e) => { if (!_loading) { ApplySymmetryFromPositive(); _plot.Invalidate(); } };
            _grid.CellEndEdit += (s, e) => { ApplySymmetryFromPositive(); _plot.Invalidate(); };
            Controls.Add(_grid);

            _plot.SetBounds(370, y, 390, 250);
            _plot.BorderStyle = BorderStyle.FixedSingle;
            _plot.BackColor = Color.White;
            _plot.Paint += Plot_Paint;
            Controls.Add(_plot);

            y = 370;
            _chkSym.Text = "Symmetric";
            _chkSym.SetBounds(12, y, 100, 20);
            _chkSym.CheckedChanged += (s, e) => { ApplySymmetryFromPositive(); _plot.Invalidate(); };
            Controls.Add(_chkSym);

            var gbScale = new GroupBox { Text = "Scaling", Left = 12, Top = y + 24, Width = 360, Height = 90 };
            _chkUseMy.Text = "Use Yield Moment";
            _chkUseMy.SetBounds(10, 20, 130, 18);
            _chkUseRy.Text = "Use Yield Rotation";
            _chkUseRy.SetBounds(160, 20, 140, 18);
            gbScale.Controls.Add(_chkUseMy);
            gbScale.Controls.Add(_chkUseRy);
            gbScale.Controls.Add(new Label { Text = "Moment SF +/−", Left = 10, Top = 44, AutoSize = true });
            _txtMyPos.SetBounds(110, 42, 70, 20);
            _txtMyNeg.SetBounds(185, 42, 70, 20);
            gbScale.Controls.Add(_txtMyPos);
            gbScale.Controls.Add(_txtMyNeg);
            gbScale.Controls.Add(new Label { Text = "Rotation SF +/−", Left = 10, Top = 68, AutoSize = true });
            _txtRyPos.SetBounds(110, 66, 70, 20);
            _txtRyNeg.SetBounds(185, 66, 70, 20);
            gbScale.Controls.Add(_txtRyPos);
            gbScale.Controls.Add(_txtRyNeg);
            foreach (var tb in new[] { _txtMyPos, _txtMyNeg, _txtRyPos, _txtRyNeg })
                tb.TextChanged += (s, e) => { if (!_loading) _plot.Invalidate(); };
            Controls.Add(gbScale);

            var gbAcc = new GroupBox { Text = "Acceptance Criteria (Plastic Rotation/SF)", Left = 390, Top = y + 24, Width = 370, Height = 90 };
            gbAcc.Controls.Add(new Label { Text = "IO", Left = 12, Top = 28, AutoSize = true, ForeColor = Color.Blue });
            _txtIO.SetBounds(40, 26, 60, 20);
            gbAcc.Controls.Add(_txtIO);
            gbAcc.Controls.Add(new Label { Text = "LS", Left = 120, Top = 28, AutoSize = true, ForeColor = Color.FromArgb(0, 180, 180) });
            _txtLS.SetBounds(148, 26, 60, 20);
            gbAcc.Controls.Add(_txtLS);
            gbAcc.Controls.Add(new Label { Text = "CP", Left = 230, Top = 28, AutoSize = true, ForeColor = Color.Green });
            _txtCP.SetBounds(258, 26, 60, 20);
            gbAcc.Controls.Add(_txtCP);
            _chkShowAcc.Text = "Show Acceptance Criteria on Plot";
            _chkShowAcc.SetBounds(12, 56, 240, 20);
            _chkShowAcc.CheckedChanged += (s, e) => _plot.Invalidate();
            gbAcc.Controls.Add(_chkShowAcc);
            foreach (var tb in new[] { _txtIO, _txtLS, _txtCP })
                tb.TextChanged += (s, e) => { if (!_loading) _plot.Invalidate(); };
            Controls.Add(gbAcc);

            y = 500;
            var gbCurve = new GroupBox { Text = "Type", Left = 12, Top = y, Width = 240, Height = 58 };
            _radMomRot.Text = "Moment - Rotation";
            _radMomRot.SetBounds(10, 20, 140, 18);
            _radMomCurv.Text = "Moment - Curvature";
            _radMomCurv.SetBounds(10, 38, 160, 18);
            gbCurve.Controls.Add(_radMomRot);
            gbCurve.Controls.Add(_radMomCurv);
            Controls.Add(gbCurve);

            var gbLc = new GroupBox { Text = "Load Carrying Capacity Beyond Point E", Left = 260, Top = y, Width = 300, Height = 58 };
            _radDrop.Text = "Drops To Zero";
            _radDrop.SetBounds(10, 20, 120, 18);
            _radExtrapolate.Text = "Is Extrapolated";
            _radExtrapolate.SetBounds(10, 38, 140, 18);
            gbLc.Controls.Add(_radDrop);
            gbLc.Controls.Add(_radExtrapolate);
            Controls.Add(gbLc);

            Controls.Add(new Label { Text = "Hysteresis", Left = 580, Top = y + 8, AutoSize = true });
            _cboHysteresis.DropDownStyle = ComboBoxStyle.DropDownList;
            // Only one hysteresis option exists, and TrySaveToResult always stores HysteresisType
            // 0 whatever this box shows.
            _cboHysteresis.Items.AddRange(new object[] { "Isotropic" });
            _cboHysteresis.SetBounds(580, y + 28, 160, 22);
            Controls.Add(_cboHysteresis);

            _btnOk.Text = "OK";
            _btnOk.SetBounds(580, 575, 80, 28);
            _btnCancel.Text = "Cancel";
            _btnCancel.SetBounds(670, 575, 80, 28);
            Controls.Add(_btnOk);
            Controls.Add(_btnCancel);
        }

        /// <summary>
        /// Runs only when the global language is 1. It then replaces just the title and the OK and
        /// Cancel captions; every other label keeps its English text.
        /// </summary>
        private void ApplyLanguage()
        {
            if (Myglobals.TheLanguage != 1) return;
            Text = "بيانات خاصية المفصل";
            _btnOk.Text = "موافق";
            _btnCancel.Text = "إلغاء";
        }

        /// <summary>
        /// Copies each Result field into the controls, mapping 0/1 codes to radio pairs: HingeType
        /// 0 is force controlled, CurveType 0 is moment-rotation, and a nonzero DropAfterE is drops
        /// to zero.
        /// </summary>
        private void LoadFromResult()
        {
            _loading = true;
            _txtName.Text = Result.Name ?? "FH1";
            _radForce.Checked = Result.HingeType == 0;
            _radDef.Checked = Result.HingeType != 0;
            int b = Result.Behavior;
            // A stored behavior outside the list, negative ones included, selects index 5 instead
            // of throwing from SelectedIndex.
            if (b < 0 || b >= _cboBehavior.Items.Count) b = 5;
            _cboBehavior.SelectedIndex = b;
            _chkSym.Checked = Result.Symmetric;
            _chkUseMy.Checked = Result.UseYieldMoment;
            _chkUseRy.Checked = Result.UseYieldRotation;
            _txtMyPos.Text = Format(Result.MomentSfPos);
            _txtMyNeg.Text = Format(Result.MomentSfNeg);
            _txtRyPos.Text = Format(Result.RotationSfPos);
            _txtRyNeg.Text = Format(Result.RotationSfNeg);
            _txtIO.Text = Format(Result.AcceptanceIO);
            _txtLS.Text = Format(Result.AcceptanceLS);
            _txtCP.Text = Format(Result.AcceptanceCP);
            _chkShowAcc.Checked = Result.ShowAcceptanceOnPlot;
            _radMomRot.Checked = Result.CurveType == 0;
            _radMomCurv.Checked = Result.CurveType != 0;
            _radDrop.Checked = Result.DropAfterE != 0;
            _radExtrapolate.Checked = Result.DropAfterE == 0;
            _cboHysteresis.SelectedIndex = 0;

            // Missing curve arrays fall back to the defaults. Both arrays and PointLabels need at
            // least nine entries, since exactly nine rows are added.
            var mos = Result.MomentOverSf ?? StructuralFrameHingeProperty.DefaultMomentOverSf();
            var ros = Result.RotationOverSf ?? StructuralFrameHingeProperty.DefaultRotationOverSf();
            _grid.Rows.Clear();
            string[] labels = StructuralFrameHingeProperty.PointLabels;
            for (int i = 0; i < 9; i++)
                _grid.Rows.Add(labels[i], Format(mos[i]), Format(ros[i]));
            // Symmetry is not applied to loaded data, so a stored asymmetric curve shows as it is,
            // even with Symmetric checked, until the next edit.
            _loading = false;
            _plot.Invalidate();
        }

        /// <summary>
        /// Rounds to at most four decimals and drops trailing zeros: 0.123456 gives "0.1235" and
        /// 2.0 gives "2". Values saved back from this text keep only that precision.
        /// </summary>
        private static string Format(double v) => v.ToString("0.####", CultureInfo.InvariantCulture);

        /// <summary>
        /// Invariant culture is tried first, so text produced by Format always parses. The current
        /// culture is the fallback: in a comma-decimal culture "1,5" fails the first parse, because
        /// Float allows no group separators, and then reads as 1.5. On failure v is 0.
        /// </summary>
        private static bool TryParse(string s, out double v)
        {
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v)
                || double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out v);
        }

        /// <summary>
        /// Mirrors the positive half of the backbone onto the negative half: rows 5–8 are negated
        /// into rows 3–0, so row 5 goes to row 3 and row 8 to row 0, and the middle row 4 is forced
        /// to 0,0. For example, row 6 with 1.2 and 0.02 writes -1.2 and -0.02 into row 2. While
        /// Symmetric is checked, user edits to rows 0–4 are overwritten.
        /// </summary>
        private void ApplySymmetryFromPositive()
        {
            if (!_chkSym.Checked || _loading) return;
            for (int k = 0; k < 4; k++)
            {
                int iPos = 5 + k;
                int iNeg = 3 - k;
                // Skips pairs whose rows are missing when the grid holds fewer than nine rows.
                if (iPos >= _grid.Rows.Count || iNeg >= _grid.Rows.Count) continue;
                _grid.Rows[iNeg].Cells[1].Value = NegateCell(_grid.Rows[iPos].Cells[1].Value);
                _grid.Rows[iNeg].Cells[2].Value = NegateCell(_grid.Rows[iPos].Cells[2].Value);
            }
            if (_grid.Rows.Count > 4)
            {
                _grid.Rows[4].Cells[1].Value = "0";
                _grid.Rows[4].Cells[2].Value = "0";
            }
        }

        /// <summary>
        /// Unparsable text mirrors as "0" rather than being copied, so the mirrored side always
        /// holds text that parses.
        /// </summary>
        private static string NegateCell(object val)
        {
            double d;
            if (!TryParse(Convert.ToString(val), out d)) return "0";
            return Format(-d);
        }

        /// <summary>
        /// Checks the name first, then the nine grid points, then the seven scale and acceptance
        /// boxes. Nothing is written to Result until all of them pass, so a rejected save leaves
        /// Result as it was. Returns false after showing the first error.
        /// </summary>
        private bool TrySaveToResult()
        {
            string name = (_txtName.Text ?? "").Trim();
            if (name.Length < 1)
            {
                MessageBox.Show(this, "Enter a hinge property name.", Text);
                return false;
            }

            double[] mos = new double[9], ros = new double[9];
            for (int i = 0; i < 9; i++)
            {
                // Reads rows 0–8 directly, relying on LoadFromResult having added nine rows. The
                // error names the failing point by its label.
                if (!TryParse(Convert.ToString(_grid.Rows[i].Cells[1].Value), out mos[i]) ||
                    !TryParse(Convert.ToString(_grid.Rows[i].Cells[2].Value), out ros[i]))
                {
                    MessageBox.Show(this, "Invalid backbone value at point " + StructuralFrameHingeProperty.PointLabels[i], Text);
                    return false;
                }
            }

            double myp, myn, ryp, ryn, io, ls, cp;
            if (!TryParse(_txtMyPos.Text, out myp) || !TryParse(_txtMyNeg.Text, out myn) ||
                !TryParse(_txtRyPos.Text, out ryp) || !TryParse(_txtRyNeg.Text, out ryn) ||
                !TryParse(_txtIO.Text, out io) || !TryParse(_txtLS.Text, out ls) || !TryParse(_txtCP.Text, out cp))
            {
                MessageBox.Show(this, "Invalid scale / acceptance value.", Text);
                return false;
            }

            // No selection falls back to 5. Indices other than 4 and 5 only raise an information
            // message; the value is still saved.
            int beh = _cboBehavior.SelectedIndex;
            if (beh < 0) beh = 5;
            if (beh != 4 && beh != 5)
            {
                MessageBox.Show(this,
                    "Behavior \"" + StructuralFrameHingeProperty.BehaviorName(beh) + "\" is saved. PushOver softening currently applies to Moment M2/M3 only.",
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            Result.Name = name;
            // Radio pairs are stored as 0/1 codes, the reverse of the mapping in LoadFromResult.
            Result.HingeType = _radForce.Checked ? 0 : 1;
            Result.Behavior = beh;
            Result.Symmetric = _chkSym.Checked;
            Result.UseYieldMoment = _chkUseMy.Checked;
            Result.UseYieldRotation = _chkUseRy.Checked;
            Result.MomentSfPos = myp;
            Result.MomentSfNeg = myn;
            Result.RotationSfPos = ryp;
            Result.RotationSfNeg = ryn;
            Result.AcceptanceIO = io;
            Result.AcceptanceLS = ls;
            Result.AcceptanceCP = cp;
            Result.ShowAcceptanceOnPlot = _chkShowAcc.Checked;
            Result.CurveType = _radMomRot.Checked ? 0 : 1;
            // 1 means the load drops to zero beyond point E; 0 means it is extrapolated.
            Result.DropAfterE = _radDrop.Checked ? 1 : 0;
            Result.HysteresisType = 0;
            Result.MomentOverSf = mos;
            Result.RotationOverSf = ros;
            return true;
        }

        /// <summary>
        /// Redraws from the live control text, not from Result, so the plot shows unsaved edits.
        /// Unparsable cells and boxes count as 0 instead of stopping the paint.
        /// </summary>
        private void Plot_Paint(object sender, PaintEventArgs e)
        {
            var g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.Clear(Color.White);
            Rectangle rc = _plot.ClientRectangle;
            // Leaves a 28-pixel margin left and right and a 20-pixel margin top and bottom. A
            // panel too small for a 10-pixel plot area draws nothing beyond the white background.
            rc.Inflate(-28, -20);
            if (rc.Width < 10 || rc.Height < 10) return;

            double[] mA = new double[9], rA = new double[9];
            for (int i = 0; i < 9 && i < _grid.Rows.Count; i++)
            {
                TryParse(Convert.ToString(_grid.Rows[i].Cells[1].Value), out mA[i]);
                TryParse(Convert.ToString(_grid.Rows[i].Cells[2].Value), out rA[i]);
            }

            double myp, myn, ryp, ryn;
            TryParse(_txtMyPos.Text, out myp); TryParse(_txtMyNeg.Text, out myn);
            TryParse(_txtRyPos.Text, out ryp); TryParse(_txtRyNeg.Text, out ryn);
            // A zero or unparsable scale factor is treated as 1, so scaling never flattens the
            // curve onto an axis.
            if (Math.Abs(myp) < 1e-12) myp = 1;
            if (Math.Abs(myn) < 1e-12) myn = 1;
            if (Math.Abs(ryp) < 1e-12) ryp = 1;
            if (Math.Abs(ryn) < 1e-12) ryn = 1;

            bool uy = _chkUseMy.Checked, ur = _chkUseRy.Checked;
            double[] dx = new double[9], dy = new double[9];
            for (int i = 0; i < 9; i++)
            {
                // Each point picks the positive or negative factor by its own sign and applies it
                // only if the matching Use Yield box is checked. For example, rotation -0.02 with
                // negative factor 0.5 and Use Yield Rotation on plots at x = -0.01.
                double sf = rA[i] >= 0 ? ryp : ryn;
                double st = mA[i] >= 0 ? myp : myn;
                dx[i] = rA[i] * (ur ? sf : 1);
                dy[i] = mA[i] * (uy ? st : 1);
            }

            double xmin = dx[0], xmax = dx[0], ymin = dy[0], ymax = dy[0];
            for (int i = 1; i < 9; i++)
            {
                if (dx[i] < xmin) xmin = dx[i];
                if (dx[i] > xmax) xmax = dx[i];
                if (dy[i] < ymin) ymin = dy[i];
                if (dy[i] > ymax) ymax = dy[i];
            }

            // Each acceptance value is plotted at both plus and minus its value, both scaled by
            // the positive rotation factor, and the x range grows to keep every line in view.
            if (_chkShowAcc.Checked)
            {
                double io, ls, cp;
                TryParse(_txtIO.Text, out io); TryParse(_txtLS.Text, out ls); TryParse(_txtCP.Text, out cp);
                double sf = ur ? ryp : 1;
                Expand(ref xmin, ref xmax, io * sf); Expand(ref xmin, ref xmax, ls * sf); Expand(ref xmin, ref xmax, cp * sf);
                Expand(ref xmin, ref xmax, -io * sf); Expand(ref xmin, ref xmax, -ls * sf); Expand(ref xmin, ref xmax, -cp * sf);
            }

            // A flat range, such as every point at zero, is widened by 1 each way, so MapX and
            // MapY never divide by zero.
            if (Math.Abs(xmax - xmin) < 1e-9) { xmin -= 1; xmax += 1; }
            if (Math.Abs(ymax - ymin) < 1e-9) { ymin -= 1; ymax += 1; }
            // Adds 5% horizontal and 8% vertical padding. xmax is computed after xmin has moved,
            // so a range of 0..10 becomes -0.5..10.525.
            xmin -= 0.05 * (xmax - xmin); xmax += 0.05 * (xmax - xmin);
            ymin -= 0.08 * (ymax - ymin); ymax += 0.08 * (ymax - ymin);

            using (var axisPen = new Pen(Color.Gray, 1))
            {
                // The axes cross at value 0 on each axis, which need not be the centre of the
                // plot.
                int ax = MapX(0, xmin, xmax, rc);
                int ay = MapY(0, ymin, ymax, rc);
                g.DrawLine(axisPen, rc.Left, ay, rc.Right, ay);
                g.DrawLine(axisPen, ax, rc.Top, ax, rc.Bottom);
            }

            if (_chkShowAcc.Checked)
            {
                double io, ls, cp;
                TryParse(_txtIO.Text, out io); TryParse(_txtLS.Text, out ls); TryParse(_txtCP.Text, out cp);
                double sf = ur ? ryp : 1;
                DrawAccLine(g, rc, xmin, xmax, ymin, ymax, io * sf, Color.Blue);
                DrawAccLine(g, rc, xmin, xmax, ymin, ymax, ls * sf, Color.FromArgb(0, 180, 180));
                DrawAccLine(g, rc, xmin, xmax, ymin, ymax, cp * sf, Color.Green);
                DrawAccLine(g, rc, xmin, xmax, ymin, ymax, -io * sf, Color.Blue);
                DrawAccLine(g, rc, xmin, xmax, ymin, ymax, -ls * sf, Color.FromArgb(0, 180, 180));
                DrawAccLine(g, rc, xmin, xmax, ymin, ymax, -cp * sf, Color.Green);
            }

            // Joins the nine points in grid order with eight segments, so the curve follows row
            // order, not sorted rotation.
            using (var pen = new Pen(Color.Black, 1.5f))
            {
                for (int i = 0; i < 8; i++)
                {
                    g.DrawLine(pen,
                        MapX(dx[i], xmin, xmax, rc), MapY(dy[i], ymin, ymax, rc),
                        MapX(dx[i + 1], xmin, xmax, rc), MapY(dy[i + 1], ymin, ymax, rc));
                }
            }
            // Marks each point with a 4-pixel dot and writes its label just above and to the
            // right.
            using (var br = new SolidBrush(Color.Black))
            using (var fnt = new Font("Tahoma", 7f))
            {
                string[] labels = StructuralFrameHingeProperty.PointLabels;
                for (int i = 0; i < 9; i++)
                {
                    int x = MapX(dx[i], xmin, xmax, rc);
                    int y = MapY(dy[i], ymin, ymax, rc);
                    g.FillEllipse(br, x - 2, y - 2, 4, 4);
                    g.DrawString(labels[i], fnt, br, x + 3, y - 10);
                }
            }
        }

        /// <summary>
        /// Grows the interval a..b just enough to include v.
        /// </summary>
        private static void Expand(ref double a, ref double b, double v)
        {
            if (v < a) a = v;
            if (v > b) b = v;
        }

        /// <summary>
        /// Draws a dashed vertical line across the full plot height at rotation xVal.
        /// </summary>
        private static void DrawAccLine(Graphics g, Rectangle rc, double xmin, double xmax, double ymin, double ymax, double xVal, Color c)
        {
            int p = MapX(xVal, xmin, xmax, rc);
            using (var pen = new Pen(c, 1f) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
                g.DrawLine(pen, p, rc.Top, p, rc.Bottom);
        }

        /// <summary>
        /// Maps data to pixels linearly: vmin goes to rc.Left and vmax to rc.Right. Callers widen
        /// the range first so vmax is greater than vmin.
        /// </summary>
        private static int MapX(double v, double vmin, double vmax, Rectangle rc)
        {
            return rc.Left + (int)Math.Round((v - vmin) / (vmax - vmin) * rc.Width);
        }

        /// <summary>
        /// Works like MapX but inverted, since screen y grows downward: vmin goes to rc.Bottom and
        /// vmax to rc.Top.
        /// </summary>
        private static int MapY(double v, double vmin, double vmax, Rectangle rc)
        {
            return rc.Bottom - (int)Math.Round((v - vmin) / (vmax - vmin) * rc.Height);
        }
    }

    /// <summary>
    /// Opens the matching hinge dialog and applies its result in place on the caller's object.
    /// </summary>
    public static class FrameHingePropertyEditor
    {
        /// <summary>
        /// Returns false for null or when the dialog is cancelled. EnsureAdvancedDefaults runs
        /// before dispatch. The checks go interacting, then parametric, then fiber, and the first
        /// match wins; the nine-point form is the fallback.
        /// </summary>
        public static bool Edit(IWin32Window owner, StructuralFrameHingeProperty prop)
        {
            if (prop == null) return false;
            prop.EnsureAdvancedDefaults();
            if (prop.IsInteracting)
            {
                using (var form = new FrameHingeInteractingDataForm(prop))
                    return form.ShowDialog(owner) == DialogResult.OK && CopyResult(prop, form.Result);
            }
            if (prop.IsParametric)
            {
                using (var form = new FrameHingeParametricDataForm(prop))
                    return form.ShowDialog(owner) == DialogResult.OK && CopyResult(prop, form.Result);
            }
            if (prop.IsFiber)
            {
                using (var form = new FrameHingeFiberDataForm(prop))
                    return form.ShowDialog(owner) == DialogResult.OK && CopyResult(prop, form.Result);
            }
            using (var form = new FrameHingePropertyDataForm(prop))
                return form.ShowDialog(owner) == DialogResult.OK && CopyResult(prop, form.Result);
        }

        /// <summary>
        /// Copies each field from a clone of src onto target instead of replacing target, so
        /// references to target held elsewhere see the edit. Any field not listed here keeps its
        /// old value on target.
        /// </summary>
        private static bool CopyResult(StructuralFrameHingeProperty target, StructuralFrameHingeProperty src)
        {
            if (src == null) return false;
            var n = src.Clone();
            target.Name = n.Name;
            target.HingeType = n.HingeType;
            target.Behavior = n.Behavior;
            target.CurveType = n.CurveType;
            target.Symmetric = n.Symmetric;
            target.UseYieldMoment = n.UseYieldMoment;
            target.UseYieldRotation = n.UseYieldRotation;
            target.ShowAcceptanceOnPlot = n.ShowAcceptanceOnPlot;
            target.MomentSfPos = n.MomentSfPos;
            target.MomentSfNeg = n.MomentSfNeg;
            target.RotationSfPos = n.RotationSfPos;
            target.RotationSfNeg = n.RotationSfNeg;
            target.AcceptanceIO = n.AcceptanceIO;
            target.AcceptanceLS = n.AcceptanceLS;
            target.AcceptanceCP = n.AcceptanceCP;
            target.DropAfterE = n.DropAfterE;
            target.HysteresisType = n.HysteresisType;
            target.MomentOverSf = n.MomentOverSf;
            target.RotationOverSf = n.RotationOverSf;
            target.Interacting = n.Interacting;
            target.Parametric = n.Parametric;
            target.Fiber = n.Fiber;
            return true;
        }

        /// <summary>
        /// Asks for a behavior, with index 5 selected by default, then creates a default property
        /// named by the catalog and opens it in Edit. Cancelling the picker returns false with prop
        /// null. Cancelling the editor also returns false, but prop is then the new, unedited
        /// default.
        /// </summary>
        public static bool PickBehaviorThenCreate(IWin32Window owner, out StructuralFrameHingeProperty prop)
        {
            prop = null;
            using (var pick = new Form())
            {
                pick.Text = Myglobals.TheLanguage == 1 ? "نوع سلوك المفصل" : "Hinge Behavior";
                pick.FormBorderStyle = FormBorderStyle.FixedDialog;
                pick.StartPosition = FormStartPosition.CenterParent;
                pick.ClientSize = new Size(360, 320);
                pick.MaximizeBox = false;
                pick.MinimizeBox = false;
                var lb = new ListBox { Left = 12, Top = 12, Width = 336, Height = 230, IntegralHeight = false };
                lb.Items.AddRange(StructuralFrameHingeProperty.AllBehaviorNames());
                lb.SelectedIndex = 5;
                var ok = new Button { Text = "OK", Left = 176, Top = 255, Width = 80, DialogResult = DialogResult.OK };
                var cancel = new Button { Text = "Cancel", Left = 268, Top = 255, Width = 80, DialogResult = DialogResult.Cancel };
                pick.Controls.Add(lb);
                pick.Controls.Add(ok);
                pick.Controls.Add(cancel);
                pick.AcceptButton = ok;
                pick.CancelButton = cancel;
                if (pick.ShowDialog(owner) != DialogResult.OK) return false;
                int bi = lb.SelectedIndex;
                // A cleared selection falls back to 5, the same fallback the form uses.
                if (bi < 0) bi = 5;
                string name = FrameHingePropertyCatalog.NextDefaultName();
                prop = StructuralFrameHingeProperty.CreateDefaultForBehavior(name, bi);
                return Edit(owner, prop);
            }
        }
    }
}
