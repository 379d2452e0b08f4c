/*
 * Collects the settings for one long beam bar: count, diameter, top, bottom or middle kind, layer
 * or height, and an X range. The caller seeds the public Result fields, and the Load handler
 * copies them into the controls. Placement is either typed X1/X2 or filled from a span of the host
 * beam designer, whose span, support and cover data are read through _host. On OK the controls are
 * read back into the Result fields, and the height is resolved last, because it depends on the
 * kind, span and diameter just stored.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Dialog for adding a single long bar to the beam designer.
    /// Supports:
    ///   - Top bar:    X start / end
    ///   - Bottom bar: X start / end
    ///   - Middle bar: X start / end and height Z
    /// Placement is by X-coordinates, typed in or taken from a selected span.
    /// </summary>
    public class BeamAddBentBarForm : Form
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used; every host-dependent step then
        /// falls back to fixed defaults or is skipped.
        /// </summary>
        private BeamDesignerForm _host;
        /// <summary>
        /// Set while Load fills the controls so that the selection and radio handlers do not run on
        /// half-initialised state.
        /// </summary>
        private bool _suppress;

        // Kind
        private Label labelKind;
        private ComboBox comboKind;

        // Placement mode
        private RadioButton rbByXY;
        private RadioButton rbBySpan;

        // X-coordinate inputs
        private Label labelX1;
        private TextBox textX1;
        private Label labelX2;
        private TextBox textX2;

        // Span combo
        private Label labelSpan;
        private ComboBox comboSpan;

        // Other controls
        private Label labelNo;
        private NumericUpDown numBars;
        private Label labelD;
        private ComboBox comboD;
        private Label labelLayer;
        private ComboBox comboLayer;
        private Label labelZ;
        private TextBox textZ;
        private Button buttonOk;
        private Button buttonCancel;

        /// <summary>
        /// Serve as seed values before the dialog is shown and as outputs after OK. ResultKind 1, 2
        /// and 3 map to comboKind indexes 0, 1 and 2, and ResultLevel and ResultInSpan are 1-based.
        /// </summary>
        public int ResultKind = 2;
        public int ResultNumber = 2;
        public int ResultDiameter = 12;
        public int ResultLevel = 1;
        public int ResultInSpan = 1;
        public double ResultX1 = 0;
        public double ResultX2 = 1;
        public double ResultZ = 0.05;

        public BeamAddBentBarForm()
        {
            InitializeComponent();
        }

        public BeamAddBentBarForm(BeamDesignerForm host)
            : this()
        {
            _host = host;
        }

        private void BeamAddBentBarForm_Load(object sender, EventArgs e)
        {
            _suppress = true;
            // Must run before the kind selection below, because it is what fills comboKind's
            // items.
            ApplyLanguage();
            if (comboD.Items.Count > 0)
            {
                int idx = comboD.Items.IndexOf(ResultDiameter.ToString());
                // A diameter that is not in the list, such as 9, falls back to the "12" entry.
                comboD.SelectedIndex = idx >= 0 ? idx : comboD.Items.IndexOf("12");
            }
            // Clamped to the 1..40 range set on numBars, since assigning a Value outside
            // Minimum/Maximum throws.
            numBars.Value = Math.Max(1, Math.Min(40, ResultNumber));
            if (comboKind.Items.Count > 0)
            {
                if (ResultKind == 1) comboKind.SelectedIndex = 0;      // Top
                else if (ResultKind == 3) comboKind.SelectedIndex = 2; // Middle
                else comboKind.SelectedIndex = 1; // Bottom
            }
            if (comboLayer.Items.Count > 0)
                comboLayer.SelectedIndex = Math.Max(0, Math.Min(comboLayer.Items.Count - 1, ResultLevel - 1));
            FillSpanCombo();

            textX1.Text = ResultX1.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
            textX2.Text = ResultX2.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
            textZ.Text = ResultZ.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);

            rbByXY.Checked = true;
            // Both sync calls run explicitly here because _suppress blocks the handlers that would
            // otherwise call them.
            SyncKindUi();
            SyncPlacementUi();
            _suppress = false;
        }

        /// <summary>Apply Arabic or English labels to all controls.</summary>
        private void ApplyLanguage()
        {
            // Any language value other than 1 gets the English texts and left-to-right layout.
            bool ar = Myglobals.TheLanguage == 1; // 1 = Arabic
            if (ar)
            {
                Text = "إضافة قضيب";
                RightToLeft = System.Windows.Forms.RightToLeft.Yes;
                RightToLeftLayout = true;
                labelNo.Text   = "العدد";
                labelD.Text    = "القطر mm";
                labelKind.Text = "النوع";
                labelLayer.Text= "الطبقة";
                labelZ.Text    = "الارتفاع m";
                rbByXY.Text    = "X بداية / نهاية";
                rbBySpan.Text  = "تحديد الفتحة";
                labelX1.Text   = "X1 m";
                labelX2.Text   = "X2 m";
                labelSpan.Text = "الفتحة";
                buttonOk.Text  = "موافق";
                buttonCancel.Text = "إلغاء";
                comboKind.Items.Clear();
                comboKind.Items.AddRange(new object[] { "علوي", "سفلي", "وسطي" });
            }
            else
            {
                Text = "Add Bar";
                RightToLeft = System.Windows.Forms.RightToLeft.No;
                RightToLeftLayout = false;
                labelNo.Text   = "Count";
                labelD.Text    = "Ø mm";
                labelKind.Text = "Type";
                labelLayer.Text= "Layer";
                labelZ.Text    = "Height m";
                rbByXY.Text    = "X start / end";
                rbBySpan.Text  = "By span";
                labelX1.Text   = "X1 m";
                labelX2.Text   = "X2 m";
                labelSpan.Text = "Span";
                buttonOk.Text  = "OK";
                buttonCancel.Text = "Cancel";
                comboKind.Items.Clear();
                comboKind.Items.AddRange(new object[] { "Top", "Bottom", "Middle" });
            }
        }

        private void FillSpanCombo()
        {
            comboSpan.Items.Clear();
            // Without a host, or with Spans below 1, the list still holds one entry.
            int n = _host != null ? Math.Max(1, _host.Spans) : 1;
            for (int i = 1; i <= n; i++) comboSpan.Items.Add(i.ToString());
            int s = ResultInSpan;
            if (s < 1) s = 1;
            // With Spans = 3 and ResultInSpan = 5, the combo selects "3".
            if (s > n) s = n;
            if (comboSpan.Items.Count > 0) comboSpan.SelectedIndex = s - 1;
        }

        private void comboKind_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_suppress) return;
            SyncKindUi();
        }

        private void PlacementMode_Changed(object sender, EventArgs e)
        {
            if (_suppress) return;
            SyncPlacementUi();
        }

        private void comboSpan_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_suppress || !rbBySpan.Checked) return;
            ApplySpanToXY();
        }

        /// <summary>Show/hide controls according to selected kind.</summary>
        private void SyncKindUi()
        {
            // Index 2 is the middle kind. Middle bars use a typed height instead of a layer, and
            // the Z controls sit at the same position as the layer controls.
            bool mid = comboKind.SelectedIndex == 2;

            labelLayer.Visible = !mid;
            comboLayer.Visible = !mid;
            labelZ.Visible = mid;
            textZ.Visible  = mid;

            // Default Z to mid-height for a middle bar when no value is entered
            if (mid && _host != null)
            {
                int sp = CurrentSpanIndex();
                // CurrentSpanIndex already limits sp to Spans, so the 0.50 fallback is reached
                // only when Spans is below 1.
                double h = sp <= _host.Spans ? _host.SpanHeight[sp] : 0.50;
                double zDefault = 0.50 * h;
                // The mid-height default (SpanHeight 0.6 gives 0.3) is written only into an empty
                // box, so a typed or seeded value is kept.
                if (string.IsNullOrWhiteSpace(textZ.Text))
                    textZ.Text = zDefault.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Show/hide X/span controls according to placement mode.</summary>
        private void SyncPlacementUi()
        {
            bool bySpan = rbBySpan.Checked;

            labelX1.Visible = !bySpan;
            textX1.Visible  = !bySpan;
            labelX2.Visible = !bySpan;
            textX2.Visible  = !bySpan;

            labelSpan.Visible = bySpan;
            comboSpan.Visible = bySpan;

            // Switching to span mode overwrites X1/X2 at once, so the hidden boxes always hold the
            // span's coordinates.
            if (bySpan) ApplySpanToXY();
        }

        /// <summary>Returns the currently selected span index (1-based).</summary>
        private int CurrentSpanIndex()
        {
            // No selection (index -1) becomes span 1.
            int sp = comboSpan.SelectedIndex + 1;
            if (sp < 1) sp = 1;
            if (_host != null && sp > _host.Spans) sp = Math.Max(1, _host.Spans);
            return sp;
        }

        /// <summary>Auto-fill X1 / X2 from the selected span's face coordinates.</summary>
        private void ApplySpanToXY()
        {
            if (_host == null) return;
            int sp = CurrentSpanIndex();
            double x0 = _host.GetSpanReferenceX(sp, 0);  // face X
            double x2 = _host.GetSpanReferenceX(sp, 2);

            // A cover of zero or less is treated as 0.025. The same value is also used at the far
            // end.
            double top = _host.SpanCoverTop[sp] > 0 ? _host.SpanCoverTop[sp] : 0.025;
            double bot = top;
            if (sp == 1)
            {
                double wR = -_host.SupportWeidth[1] / 2.0;
                // For the first span, the bar starts one cover inside the outer face of support 1.
                // A support width of 0.3 gives -0.15 + 0.025 = -0.125.
                x0 = wR + top;
            }
            if (sp == _host.Spans)
            {
                double wL = 0;
                for (int j = 1; j <= _host.Spans; j++) wL += _host.BeamLength[j];
                // For the last span, the end is the sum of all span lengths plus half the last
                // support. Lengths 4 and 5 with a 0.3 support give 9.15, so X2 = 9.125.
                double end = wL + _host.SupportWeidth[_host.Spans + 1] / 2.0;
                x2 = end - bot;
            }
            // If the adjusted range is shorter than 0.05, it reverts to the plain reference points
            // of the span.
            if (x2 < x0 + 0.05)
            {
                x0 = _host.GetSpanReferenceX(sp, 0);
                x2 = _host.GetSpanReferenceX(sp, 2);
            }

            textX1.Text = x0.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
            textX2.Text = x2.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Resolve Z for the current kind/level.</summary>
        private double ResolveResultZ()
        {
            // Reads the Result fields rather than the controls, so buttonOk must store kind, span
            // and diameter before calling this.
            int kind = ResultKind;
            int sp   = ResultInSpan;
            int dia  = ResultDiameter;

            if (_host == null)
            {
                double zv = 0.05;
                // On a failed parse TryParse writes 0, so here an unreadable entry yields 0.
                double.TryParse(textZ.Text, System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out zv);
                return zv;
            }

            if (sp < 1) sp = 1;
            if (sp > _host.Spans) sp = _host.Spans;

            double h = _host.SpanHeight[sp];
            double ct = _host.SpanCoverTop[sp];
            double cb = _host.SpanCoverBottom[sp];

            if (kind == 3)
            {
                // Middle bar: Z from textZ
                double zv = 0.5 * h;
                double.TryParse(textZ.Text, System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out zv);
                // An unreadable or near-zero entry becomes mid-height. The upper clamp keeps the
                // bar 0.01 below the top: h = 0.6 and an entry of 0.7 give 0.59.
                if (zv < 0.01) zv = 0.5 * h;
                if (zv > h - 0.01) zv = h - 0.01;
                return zv;
            }

            int lvl = comboLayer.SelectedIndex + 1;
            if (lvl < 1) lvl = 1;

            // Top and bottom bars get their height from the layer number, the span's covers and
            // height, and the bar diameter.
            return BeamBentBarGeometry.LayerZ(
                kind, lvl,
                ct, cb, h,
                dia);
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            ResultKind = comboKind.SelectedIndex == 0 ? 1
                       : comboKind.SelectedIndex == 2 ? 3
                       : 2;

            ResultNumber = (int)numBars.Value;
            if (ResultNumber < 1) ResultNumber = 1;

            int dVal = 12;
            // A missing or unparsable selection gives 0 through TryParse, which the next check
            // turns into 12.
            int.TryParse(comboD.SelectedItem != null ? comboD.SelectedItem.ToString() : "12", out dVal);
            if (dVal < 6) dVal = 12;
            ResultDiameter = dVal;

            ResultLevel = ResultKind == 3
                ? 1
                : Math.Max(1, comboLayer.SelectedIndex + 1);

            // X values
            if (rbBySpan.Checked)
            {
                ResultInSpan = CurrentSpanIndex();
                // Refreshes X1/X2 so the parsed values below match the chosen span even if the
                // boxes were stale.
                ApplySpanToXY(); // ensure X1/X2 reflect the chosen span
            }

            double x1v = 0, x2v = 1;
            double.TryParse(textX1.Text, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out x1v);
            double.TryParse(textX2.Text, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out x2v);

            // Reversed input is swapped, so ResultX1 <= ResultX2 always holds.
            if (x2v < x1v) { double tmp = x1v; x1v = x2v; x2v = tmp; }
            ResultX1 = x1v;
            ResultX2 = x2v;

            // Re-compute InSpan from X centre (in case user typed X manually in X/Y mode)
            if (!rbBySpan.Checked && _host != null)
                ResultInSpan = _host.InferBarInSpanFromX((x1v + x2v) * 0.5);

            // Runs last because it depends on ResultKind, ResultInSpan and ResultDiameter set
            // above.
            ResultZ = ResolveResultZ();

            DialogResult = DialogResult.OK;
            Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        // -----------------------------------------------------------------
        // Designer
        // -----------------------------------------------------------------
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Several controls share a position: the Z controls share one with the layer controls, and
        /// the span controls share one with X1. Visibility alone decides which of each pair shows.
        /// The texts set here are replaced by ApplyLanguage on Load.
        /// </summary>
        private void InitializeComponent()
        {
            labelNo    = new Label();
            numBars    = new NumericUpDown();
            labelD     = new Label();
            comboD     = new ComboBox();
            labelKind  = new Label();
            comboKind  = new ComboBox();
            labelLayer = new Label();
            comboLayer = new ComboBox();
            labelZ     = new Label();
            textZ      = new TextBox();

            rbByXY   = new RadioButton();
            rbBySpan = new RadioButton();

            labelX1 = new Label();
            textX1  = new TextBox();
            labelX2 = new Label();
            textX2  = new TextBox();

            labelSpan = new Label();
            comboSpan = new ComboBox();

            buttonOk     = new Button();
            buttonCancel = new Button();

            ((System.ComponentModel.ISupportInitialize)(numBars)).BeginInit();
            SuspendLayout();

            // labelNo
            labelNo.Location = new System.Drawing.Point(12, 15);
            labelNo.Name = "labelNo";
            labelNo.Size = new System.Drawing.Size(90, 20);
            labelNo.Text = "العدد";

            // numBars
            numBars.Location = new System.Drawing.Point(110, 12);
            numBars.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            numBars.Maximum = new decimal(new int[] { 40, 0, 0, 0 });
            numBars.Name = "numBars";
            numBars.Size = new System.Drawing.Size(70, 22);
            numBars.Value = new decimal(new int[] { 2, 0, 0, 0 });

            // labelD
            labelD.Location = new System.Drawing.Point(200, 15);
            labelD.Name = "labelD";
            labelD.Size = new System.Drawing.Size(70, 20);
            labelD.Text = "القطر mm";

            // comboD
            comboD.DropDownStyle = ComboBoxStyle.DropDownList;
            comboD.FormattingEnabled = true;
            comboD.Items.AddRange(new object[] { "8", "10", "12", "14", "16", "18", "20", "22", "25", "28", "32" });
            comboD.Location = new System.Drawing.Point(275, 12);
            comboD.Name = "comboD";
            comboD.Size = new System.Drawing.Size(70, 24);

            // labelKind
            labelKind.Location = new System.Drawing.Point(12, 48);
            labelKind.Name = "labelKind";
            labelKind.Size = new System.Drawing.Size(90, 20);
            labelKind.Text = "النوع";

            // comboKind
            comboKind.DropDownStyle = ComboBoxStyle.DropDownList;
            comboKind.FormattingEnabled = true;
            comboKind.Location = new System.Drawing.Point(110, 45);
            comboKind.Name = "comboKind";
            comboKind.Size = new System.Drawing.Size(140, 24);
            comboKind.SelectedIndexChanged += new EventHandler(comboKind_SelectedIndexChanged);

            // labelLayer
            labelLayer.Location = new System.Drawing.Point(12, 81);
            labelLayer.Name = "labelLayer";
            labelLayer.Size = new System.Drawing.Size(90, 20);
            labelLayer.Text = "الطبقة";

            // comboLayer
            comboLayer.DropDownStyle = ComboBoxStyle.DropDownList;
            comboLayer.FormattingEnabled = true;
            comboLayer.Items.AddRange(new object[] { "1", "2", "3", "4", "5", "6" });
            comboLayer.Location = new System.Drawing.Point(110, 78);
            comboLayer.Name = "comboLayer";
            comboLayer.Size = new System.Drawing.Size(70, 24);

            // labelZ (hidden by default)
            labelZ.Location = new System.Drawing.Point(12, 81);
            labelZ.Name = "labelZ";
            labelZ.Size = new System.Drawing.Size(90, 20);
            labelZ.Text = "الارتفاع m";
            labelZ.Visible = false;

            // textZ (hidden by default)
            textZ.Location = new System.Drawing.Point(110, 78);
            textZ.Name = "textZ";
            textZ.Size = new System.Drawing.Size(90, 22);
            textZ.Visible = false;

            // rbByXY
            rbByXY.AutoSize = true;
            rbByXY.Checked = true;
            rbByXY.Location = new System.Drawing.Point(12, 115);
            rbByXY.Name = "rbByXY";
            rbByXY.Size = new System.Drawing.Size(120, 20);
            rbByXY.TabIndex = 10;
            rbByXY.TabStop = true;
            rbByXY.Text = "X بداية / نهاية";
            rbByXY.CheckedChanged += new EventHandler(PlacementMode_Changed);

            // rbBySpan
            rbBySpan.AutoSize = true;
            rbBySpan.Location = new System.Drawing.Point(160, 115);
            rbBySpan.Name = "rbBySpan";
            rbBySpan.Size = new System.Drawing.Size(100, 20);
            rbBySpan.TabIndex = 11;
            rbBySpan.Text = "تحديد الفتحة";
            rbBySpan.CheckedChanged += new EventHandler(PlacementMode_Changed);

            // labelX1
            labelX1.Location = new System.Drawing.Point(12, 148);
            labelX1.Name = "labelX1";
            labelX1.Size = new System.Drawing.Size(90, 20);
            labelX1.Text = "X1 m";

            // textX1
            textX1.Location = new System.Drawing.Point(110, 145);
            textX1.Name = "textX1";
            textX1.Size = new System.Drawing.Size(90, 22);

            // labelX2
            labelX2.Location = new System.Drawing.Point(210, 148);
            labelX2.Name = "labelX2";
            labelX2.Size = new System.Drawing.Size(50, 20);
            labelX2.Text = "X2 m";

            // textX2
            textX2.Location = new System.Drawing.Point(265, 145);
            textX2.Name = "textX2";
            textX2.Size = new System.Drawing.Size(90, 22);

            // labelSpan (hidden by default)
            labelSpan.Location = new System.Drawing.Point(12, 148);
            labelSpan.Name = "labelSpan";
            labelSpan.Size = new System.Drawing.Size(90, 20);
            labelSpan.Text = "الفتحة";
            labelSpan.Visible = false;

            // comboSpan (hidden by default)
            comboSpan.DropDownStyle = ComboBoxStyle.DropDownList;
            comboSpan.FormattingEnabled = true;
            comboSpan.Location = new System.Drawing.Point(110, 145);
            comboSpan.Name = "comboSpan";
            comboSpan.Size = new System.Drawing.Size(140, 24);
            comboSpan.Visible = false;
            comboSpan.SelectedIndexChanged += new EventHandler(comboSpan_SelectedIndexChanged);

            // buttonOk
            buttonOk.Location = new System.Drawing.Point(150, 195);
            buttonOk.Name = "buttonOk";
            buttonOk.Size = new System.Drawing.Size(90, 28);
            buttonOk.Text = "موافق";
            buttonOk.Click += new EventHandler(buttonOk_Click);

            // buttonCancel
            buttonCancel.Location = new System.Drawing.Point(250, 195);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(90, 28);
            buttonCancel.Text = "إلغاء";
            buttonCancel.Click += new EventHandler(buttonCancel_Click);

            // Form properties
            AcceptButton = buttonOk;
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new System.Drawing.Size(370, 240);
            Controls.Add(labelNo);
            Controls.Add(numBars);
            Controls.Add(labelD);
            Controls.Add(comboD);
            Controls.Add(labelKind);
            Controls.Add(comboKind);
            Controls.Add(labelLayer);
            Controls.Add(comboLayer);
            Controls.Add(labelZ);
            Controls.Add(textZ);
            Controls.Add(rbByXY);
            Controls.Add(rbBySpan);
            Controls.Add(labelX1);
            Controls.Add(textX1);
            Controls.Add(labelX2);
            Controls.Add(textX2);
            Controls.Add(labelSpan);
            Controls.Add(comboSpan);
            Controls.Add(buttonOk);
            Controls.Add(buttonCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "BeamAddBentBarForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "إضافة قضيب";
            Load += new EventHandler(BeamAddBentBarForm_Load);

            ((System.ComponentModel.ISupportInitialize)(numBars)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
