/*
 * Designs one spread footing and previews it, keeping all footing data in the forFootingDesigner
 * fields rather than in the form. On Load, the designer's shell arrays are sized, the footings are
 * found and the one for BoundShellIndex is chosen; the Design button then fills the designer's
 * working fields, and Apply copies them into that footing's per-footing arrays and the model
 * geometry. The Gl* properties and ShowResult read those same fields every time, so the text and
 * the OpenGL preview always show the latest loaded or designed state. _designed gates Apply and
 * the designed part of the result text.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Spread-footing designer tab for one footing shell. It designs the footing with
    /// forFootingDesigner (envelope of the design combinations or of every load case), shows the
    /// result, writes the designed size back to the model on request, and previews the footing,
    /// column and bars in FootingDesignerGlView through the Gl* values.
    /// </summary>
    public class FoundationDesignForm : Form
    {
        /// <summary>Shell (type 4) the tab was opened for; 0 takes the first footing.</summary>
        public int BoundShellIndex;

        /// <summary>1-based footing number in forFootingDesigner, 0 when there is none.</summary>
        public int GlSelectedFootingIndex { get; private set; }

        #region Preview values (metres, mm for diameters)

        /// <summary>
        /// Each getter reads the designer's current field on every call, with no copy kept here, so
        /// after GetBasicDataValues the preview shows the input footing and after a design run it
        /// shows the designed size.
        /// </summary>
        public double GlFootingLength { get { return forFootingDesigner.LF; } }
        public double GlFootingWidth { get { return forFootingDesigner.BF; } }
        public double GlFootingThickness { get { return forFootingDesigner.HF; } }
        public double GlColumnDepth { get { return forFootingDesigner.lC; } }
        public double GlColumnWidth { get { return forFootingDesigner.bC; } }
        /// <summary>Footing edge to column face along the length (left side).</summary>
        public double GlExtensionLeft { get { return forFootingDesigner.LFl; } }
        /// <summary>Footing edge to column face along the width (top side).</summary>
        public double GlExtensionTop { get { return forFootingDesigner.BFt; } }
        public int GlBarCountDir1 { get { return forFootingDesigner.N1; } }
        public int GlBarCountDir2 { get { return forFootingDesigner.N2; } }
        public int GlBarDiamDir1Mm { get { return forFootingDesigner.D1; } }
        public int GlBarDiamDir2Mm { get { return forFootingDesigner.D2; } }
        public int GlBarCountTop1 { get { return forFootingDesigner.NTop1; } }
        public int GlBarCountTop2 { get { return forFootingDesigner.NTop2; } }
        public int GlBarDiamTop1Mm { get { return forFootingDesigner.DTop1; } }
        public int GlBarDiamTop2Mm { get { return forFootingDesigner.DTop2; } }
        /// <summary>
        /// The top mesh is drawn when either direction has at least one top bar; with both counts
        /// zero it is hidden.
        /// </summary>
        public bool GlShowTopMesh { get { return forFootingDesigner.NTop1 > 0 || forFootingDesigner.NTop2 > 0; } }
        /// <summary>True when the bottom bars are partly cut off (alternate bars stop short).</summary>
        public bool GlBarCutoff { get { return forFootingDesigner.CutHalfLen1 > 0 || forFootingDesigner.CutHalfLen2 > 0; } }
        public bool GlShowColumnRebar { get { return _showColumn != null && _showColumn.Checked; } }
        /// <summary>True draws the bars as the code cage (hooked ends) instead of straight bars.</summary>
        public bool GlCodeCageMode { get { return _codeCage != null && _codeCage.Checked; } }

        #endregion

        private RadioButton _byCombination, _byCases;
        private NumericUpDown _diam1, _diam2;
        private CheckBox _showColumn, _codeCage;
        private TextBox _result;
        private Panel _glHost;
        private FootingDesignerGlView _gl;
        /// <summary>
        /// Holds the return value of the last DesignFootingEnvelope call; false until a design
        /// succeeds, and it blocks ApplyToModel and the designed block of ShowResult.
        /// </summary>
        private bool _designed;

        public FoundationDesignForm()
        {
            Name = "FoundationDesignForm";
            Text = T("Footing Designer", "مصمم الأساسات", "Расчёт фундаментов");
            ClientSize = new Size(1000, 640);
            BuildUi();
            // Design data is read on Load rather than in the constructor, so a BoundShellIndex set
            // after construction is honoured.
            Load += (s, e) => OnDesignerLoad();
            // The GL view is disposed once on close and the field cleared, so a later RebuildView
            // does nothing.
            FormClosed += (s, e) => { if (_gl != null) { _gl.Dispose(); _gl = null; } };
        }

        private static string T(string en, string ar, string ru)
        {
            // A TheLanguage value of 1 picks Arabic, 2 picks Russian, and any other value English.
            return Myglobals.TheLanguage == 1 ? ar : (Myglobals.TheLanguage == 2 ? ru : en);
        }

        private void BuildUi()
        {
            Panel side = new Panel { Dock = DockStyle.Left, Width = 320, Padding = new Padding(6) };
            _byCombination = new RadioButton { Text = T("Design combinations", "تراكيب التصميم", "Расчётные сочетания"), Left = 8, Top = 8, Width = 290, Checked = true };
            _byCases = new RadioButton { Text = T("All load cases", "كل حالات التحميل", "Все загружения"), Left = 8, Top = 32, Width = 290 };
            Label l1 = new Label { Text = T("Bar Φ dir. 1 (mm)", "قطر الاتجاه 1 (مم)", "Ø напр. 1 (мм)"), Left = 8, Top = 62, Width = 150 };
            // Both bar diameters are limited to 8..40 mm, start at 14, and reach the design as
            // whole millimetres through an int cast.
            _diam1 = new NumericUpDown { Left = 170, Top = 60, Width = 70, Minimum = 8, Maximum = 40, Value = 14 };
            Label l2 = new Label { Text = T("Bar Φ dir. 2 (mm)", "قطر الاتجاه 2 (مم)", "Ø напр. 2 (мм)"), Left = 8, Top = 90, Width = 150 };
            _diam2 = new NumericUpDown { Left = 170, Top = 88, Width = 70, Minimum = 8, Maximum = 40, Value = 14 };
            Button design = new Button { Text = T("Design", "تصميم", "Расчёт"), Left = 8, Top = 120, Width = 140 };
            Button apply = new Button { Text = T("Apply to model", "تطبيق على النموذج", "Применить к модели"), Left = 156, Top = 120, Width = 140 };
            _showColumn = new CheckBox { Text = T("Column bars", "تسليح العمود", "Арматура колонны"), Left = 8, Top = 152, Width = 140, Checked = true };
            _codeCage = new CheckBox { Text = T("Code cage", "قفص حسب الكود", "Каркас по норме"), Left = 156, Top = 152, Width = 140 };
            _result = new TextBox { Left = 8, Top = 182, Width = 296, Height = 420, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left, Font = new Font(FontFamily.GenericMonospace, 9f) };
            design.Click += (s, e) => RunDesign();
            apply.Click += (s, e) => ApplyToModel();
            // Toggling these check boxes only redraws the preview; the footing is not redesigned.
            _showColumn.CheckedChanged += (s, e) => RebuildView();
            _codeCage.CheckedChanged += (s, e) => RebuildView();
            side.Controls.AddRange(new Control[] { _byCombination, _byCases, l1, _diam1, l2, _diam2, design, apply, _showColumn, _codeCage, _result });
            _glHost = new Panel { Dock = DockStyle.Fill, BackColor = Color.Black };
            // The fill panel is added before the side panel; WinForms docks the later-added
            // control first, so the side panel takes its 320 px on the left and the GL host fills
            // the rest.
            Controls.Add(_glHost);
            Controls.Add(side);
        }

        private void OnDesignerLoad()
        {
            int shells = StructuralModelAnalysisBridge.GetShellCount();
            // The arrays are sized to the shell count plus 2 so that 1-based indexes fit with a
            // spare slot, e.g. 10 shells give length 12 (indexes 0..11); they are only replaced
            // when too short, never shrunk.
            if (forFootingDesigner.FootingInShell == null || forFootingDesigner.FootingInShell.Length < shells + 2)
                forFootingDesigner.FootingInShell = new int[shells + 2];
            if (forFootingDesigner.JointInFooting == null || forFootingDesigner.JointInFooting.Length < shells + 2)
                forFootingDesigner.JointInFooting = new int[shells + 2];
            forFootingDesigner.findFootings();
            GlSelectedFootingIndex = 0;
            // This takes the first footing whose shell equals BoundShellIndex, or footing 1 when
            // BoundShellIndex is below 1; with no match the index stays 0 and the form shows only
            // the message.
            for (int i = 1; i <= forFootingDesigner.FootingNumber; i++)
                if (BoundShellIndex < 1 || forFootingDesigner.FootingInShell[i] == BoundShellIndex) { GlSelectedFootingIndex = i; break; }
            if (GlSelectedFootingIndex < 1)
            {
                _result.Text = T("No footing found.", "لا يوجد أساس.", "Фундамент не найден.");
                return;
            }
            // This loads the column size and loads of the chosen footing, so ShowResult can list
            // them before any design.
            forFootingDesigner.GetBasicDataValues(GlSelectedFootingIndex);
            ShowResult();
            try
            {
                // Any exception while creating the view leaves _gl null; the text result still
                // works, and RebuildView skips drawing.
                _gl = new FootingDesignerGlView(this, _glHost);
                RebuildView();
            }
            catch (Exception) { _gl = null; }
        }

        private void RunDesign()
        {
            // Without a footing found on Load there is nothing to design.
            if (GlSelectedFootingIndex < 1) return;
            if (!forFootingDesigner.HasFootingAnalysisResults())
            {
                forFootingDesigner.WarnFootingAnalysisRequired();
                return;
            }
            // The combination option maps to mode 2 and the all-cases option to mode 1.
            int mode = _byCombination.Checked ? 2 : 1;
            // A failed run sets _designed to false, which disables Apply and makes ShowResult
            // print "Not designed yet" even if an earlier run succeeded.
            _designed = forFootingDesigner.DesignFootingEnvelope(GlSelectedFootingIndex, mode,
                (int)_diam1.Value, (int)_diam2.Value, 1, 1, 0, 0, 0.0, 0.0);
            ShowResult();
            RebuildView();
        }

        private void ApplyToModel()
        {
            // Apply works only after a successful design of a valid footing.
            if (!_designed || GlSelectedFootingIndex < 1) return;
            // The footing keeps its designed size and bars, which the settlement check and the
            // project file read.
            int f = GlSelectedFootingIndex;
            // These copies are made even when ApplyGeometryToModel then returns false.
            forFootingDesigner.FootingBF[f] = forFootingDesigner.BF; forFootingDesigner.FootingLF[f] = forFootingDesigner.LF;
            forFootingDesigner.FootingdF[f] = forFootingDesigner.dF; forFootingDesigner.FootingHF[f] = forFootingDesigner.HF;
            forFootingDesigner.FootingN1[f] = forFootingDesigner.N1; forFootingDesigner.FootingN2[f] = forFootingDesigner.N2;
            forFootingDesigner.FootingD1[f] = forFootingDesigner.D1; forFootingDesigner.FootingD2[f] = forFootingDesigner.D2;
            // Only a successful geometry write marks the analysis as stale and flags the file as
            // changed.
            if (forFootingDesigner.ApplyGeometryToModel(GlSelectedFootingIndex, forFootingDesigner.LF, forFootingDesigner.BF, forFootingDesigner.HF))
            {
                forFootingDesigner.MarkAnalysisStaleAfterGeometryChange();
                Myglobals.TheFileIsChanged = 1;
            }
        }

        private void ShowResult()
        {
            // Measured values follow the current culture; integer counts and the footing number
            // use the invariant culture, so they never get group separators.
            CultureInfo ci = CultureInfo.CurrentCulture;
            // Lengths are shown in metres to three decimals, e.g. 1.5 prints as "1.500" in a
            // culture with a dot separator.
            Func<double, string> m = v => v.ToString("0.000", ci);
            _result.Text =
                T("Footing ", "الأساس ", "Фундамент ") + GlSelectedFootingIndex.ToString(CultureInfo.InvariantCulture) + Environment.NewLine
                + T("Column b × l (m): ", "العمود (م): ", "Колонна b × l (м): ") + m(forFootingDesigner.bC) + " × " + m(forFootingDesigner.lC) + Environment.NewLine
                + "P = " + forFootingDesigner.P.ToString("0.0", ci) + "   M3 = " + forFootingDesigner.Moment3.ToString("0.0", ci) + "   M2 = " + forFootingDesigner.Moment2.ToString("0.0", ci) + Environment.NewLine
                + (_designed
                    ? T("L × B × H (m): ", "الأبعاد (م): ", "L × B × H (м): ") + m(forFootingDesigner.LF) + " × " + m(forFootingDesigner.BF) + " × " + m(forFootingDesigner.HF) + Environment.NewLine
                      + "qmax / qmin = " + forFootingDesigner.qMax.ToString("0.00", ci) + " / " + forFootingDesigner.qMin.ToString("0.00", ci) + Environment.NewLine
                      // A soil pressure above qa means no size up to the limit could carry the load.
                      + (forFootingDesigner.qMax > forFootingDesigner.qa + 1e-9 ? T("qmax > qa: NOT ADEQUATE", "qmax > qa: غير كافٍ", "qmax > qa: НЕ ДОСТАТОЧНО") + Environment.NewLine : "")
                      + T("Bottom dir. 1: ", "سفلي اتجاه 1: ", "Низ напр. 1: ") + forFootingDesigner.N1.ToString(CultureInfo.InvariantCulture) + " Φ" + forFootingDesigner.D1.ToString(CultureInfo.InvariantCulture) + Environment.NewLine
                      + T("Bottom dir. 2: ", "سفلي اتجاه 2: ", "Низ напр. 2: ") + forFootingDesigner.N2.ToString(CultureInfo.InvariantCulture) + " Φ" + forFootingDesigner.D2.ToString(CultureInfo.InvariantCulture) + Environment.NewLine
                      + (GlShowTopMesh
                          ? T("Top mesh: ", "الشبكة العلوية: ", "Верхняя сетка: ") + forFootingDesigner.NTop1.ToString(CultureInfo.InvariantCulture) + " Φ" + forFootingDesigner.DTop1.ToString(CultureInfo.InvariantCulture)
                            + " / " + forFootingDesigner.NTop2.ToString(CultureInfo.InvariantCulture) + " Φ" + forFootingDesigner.DTop2.ToString(CultureInfo.InvariantCulture) + Environment.NewLine
                          : "")
                    : T("Not designed yet.", "لم يصمم بعد.", "Ещё не рассчитан."));
        }

        private void RebuildView()
        {
            // Drawing waits until the view reports it is ready, and it is skipped when the view
            // could not be created.
            if (_gl != null && _gl.IsReady) _gl.Rebuild();
        }

        /// <summary>Layout when docked inside a viewport tab.</summary>
        public void ApplyEmbeddedHostLayout()
        {
            // When embedded, the border is removed and the form fills its host; the layout runs
            // before the redraw so the preview uses the new size.
            FormBorderStyle = FormBorderStyle.None;
            Dock = DockStyle.Fill;
            PerformLayout();
            RebuildView();
        }

        /// <summary>Closes the windows this designer opened.</summary>
        public void CloseOwnedDesignWindow()
        {
            // An owned form that is already disposed is skipped, so the remaining ones are still
            // closed.
            foreach (Form f in OwnedForms)
            {
                try { f.Close(); } catch (ObjectDisposedException) { }
            }
        }
    }
}
