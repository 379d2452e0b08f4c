/*
 * Edits edge releases and partial-fixity springs for shell objects, using the selection state kept
 * by StructuralModelAnalysisBridge and the release data kept by ShellEdgeReleaseStore. The
 * constructor builds the controls, sets their text for the current language and wires events, then
 * opens on the first selected edge line if there is one. Three radio buttons choose mode 0 (delete
 * releases), 1 (selected edges) or 2 (one edge number), and SetMode enables the controls each mode
 * needs. The edge number box and the four step buttons load that edge's stored release of the
 * first shell in scope into five checkbox and spring rows, where -1 means not released. Apply
 * writes one release built from those rows to every shell in scope, commits each shell, then
 * AfterApply marks the file changed and redraws the views.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public class ShellEdgeReleasesForm : Form
    {
        /// <summary>
        /// Row captions in the order used by every index 0..4 in this form: V1, F2, V3, M1, M2 in
        /// LoadReleaseIntoUi and ReadUiRelease. The English set is also used when TheLanguage is 2.
        /// </summary>
        private static readonly string[] DofEn =
        {
            "In-plane Shear Force Along Edge (1)",
            "In-plane Direct Force Normal to Edge (2)",
            "Out-of-plane Shear Force Along the Edge (3)",
            "Bending Moment About Edge (1)",
            "Twisting Moment Along Edge (2)",
        };

        /// <summary>
        /// Arabic captions in the same row order, used only when TheLanguage is 1.
        /// </summary>
        private static readonly string[] DofAr =
        {
            "قوة القص في المستوى على طول الحافة (1)",
            "القوة العمودية على الحافة في المستوى (2)",
            "قوة القص خارج المستوى على طول الحافة (3)",
            "عزم الانحناء حول الحافة (1)",
            "عزم الالتواء على طول الحافة (2)",
        };

        /// <summary>
        /// Commands of the four step buttons; StepEdge wraps Prev and Next around the shell's edge
        /// count.
        /// </summary>
        private enum EdgeStep
        {
            First,
            Prev,
            Next,
            Last,
        }

        /// <summary>
        /// Captured once at construction; AfterApply regenerates temp files and redraws only when
        /// this is a MainForm.
        /// </summary>
        private readonly Form _main;
        /// <summary>
        /// While true, the TextChanged handler of _txtEdgeNum skips the label refresh and the view
        /// highlight; code sets it around its own writes to the edge number and then calls the
        /// steps it wants.
        /// </summary>
        private bool _suppressEdgeChange;

        private readonly RadioButton _rbNone = new RadioButton();
        private readonly RadioButton _rbSelectedEdges = new RadioButton();
        private readonly RadioButton _rbByEdge = new RadioButton();

        private readonly TextBox _txtEdgeNum = new TextBox();
        private readonly TextBox _txtEdgeLabels = new TextBox();
        private readonly Label _lblEdgeNum = new Label();
        private readonly Label _lblEdgeLabels = new Label();

        private readonly Button _btnFirst = new Button();
        private readonly Button _btnPrev = new Button();
        private readonly Button _btnNext = new Button();
        private readonly Button _btnLast = new Button();

        /// <summary>
        /// The three arrays are parallel, one slot per row; a spring box is enabled only while its
        /// checkbox is checked and the mode is not 0.
        /// </summary>
        private readonly CheckBox[] _chk = new CheckBox[5];
        private readonly TextBox[] _spr = new TextBox[5];
        private readonly Label[] _lblDof = new Label[5];
        private readonly Button _btnClearDofs = new Button();

        private readonly Button _btnReset = new Button();
        private readonly Button _btnGet = new Button();
        private readonly Button _ok = new Button();
        private readonly Button _close = new Button();
        private readonly Button _apply = new Button();

        /// <summary>
        /// The order matters: BuildUi assigns the Names that ApplyLanguage searches for, and
        /// WireEvents runs last, so checking _rbNone inside BuildUi raises no mode change.
        /// </summary>
        public ShellEdgeReleasesForm()
        {
            _main = MainForm.TryGetMainForm();
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(520, 520);
            Font = SystemFonts.MessageBoxFont;
            Name = "ShellEdgeReleasesForm";

            BuildUi();
            ApplyLanguage();
            WireEvents();

            int pickShell;
            int pickEdge;
            // Checking _rbByEdge also runs SetMode(2) through its handler; since the edge text is
            // already filled in, SetMode keeps it, and the following calls load labels and stored
            // values for that edge.
            if (TryFirstSelectedEdge(out pickShell, out pickEdge))
            {
                _suppressEdgeChange = true;
                _txtEdgeNum.Text = pickEdge.ToString(CultureInfo.InvariantCulture);
                _suppressEdgeChange = false;
                _rbByEdge.Checked = true;
                RefreshEdgeLabels();
                LoadReleaseForCurrentEdge();
            }
            else
            {
                // _rbNone is already checked from BuildUi and its handler is not raised here, so
                // mode 0 is set directly.
                SetMode(0);
            }
        }

        /// <summary>
        /// Lays out every control at fixed pixel positions in two group boxes plus the bottom
        /// buttons; the group boxes and column headers get Names so ApplyLanguage can find them
        /// later.
        /// </summary>
        private void BuildUi()
        {
            // Release Options group
            var gbOpt = new GroupBox
            {
                Location = new Point(12, 10),
                Size = new Size(496, 150),
            };
            _rbNone.Location = new Point(16, 22);
            _rbNone.AutoSize = true;
            _rbNone.Checked = true;
            _rbSelectedEdges.Location = new Point(16, 48);
            _rbSelectedEdges.AutoSize = true;
            _rbByEdge.Location = new Point(16, 74);
            _rbByEdge.AutoSize = true;

            _lblEdgeNum.AutoSize = true;
            _lblEdgeNum.Location = new Point(40, 102);
            _txtEdgeNum.Location = new Point(200, 98);
            _txtEdgeNum.Size = new Size(48, 22);
            _txtEdgeNum.TextAlign = HorizontalAlignment.Center;

            // Each step button is 32 px wide and placed 34 px after the previous one, leaving a 2
            // px gap.
            const int navLeft = 254;
            const int navTop = 97;
            ConfigureNavButton(_btnFirst, "<<", navLeft, navTop);
            ConfigureNavButton(_btnPrev, "<", navLeft + 34, navTop);
            ConfigureNavButton(_btnNext, ">", navLeft + 68, navTop);
            ConfigureNavButton(_btnLast, ">>", navLeft + 102, navTop);

            _lblEdgeLabels.AutoSize = true;
            _lblEdgeLabels.Location = new Point(40, 126);
            _txtEdgeLabels.Location = new Point(200, 122);
            _txtEdgeLabels.Size = new Size(260, 22);
            _txtEdgeLabels.ReadOnly = true;

            gbOpt.Controls.Add(_rbNone);
            gbOpt.Controls.Add(_rbSelectedEdges);
            gbOpt.Controls.Add(_rbByEdge);
            gbOpt.Controls.Add(_lblEdgeNum);
            gbOpt.Controls.Add(_txtEdgeNum);
            gbOpt.Controls.Add(_btnFirst);
            gbOpt.Controls.Add(_btnPrev);
            gbOpt.Controls.Add(_btnNext);
            gbOpt.Controls.Add(_btnLast);
            gbOpt.Controls.Add(_lblEdgeLabels);
            gbOpt.Controls.Add(_txtEdgeLabels);

            var gbData = new GroupBox
            {
                Location = new Point(12, 168),
                Size = new Size(496, 250),
            };

            var hdrRelease = new Label
            {
                AutoSize = true,
                Location = new Point(300, 22),
                Text = "Release",
            };
            var hdrSpring = new Label
            {
                AutoSize = true,
                Location = new Point(370, 22),
                Text = "Partial Fixity Springs",
            };
            gbData.Controls.Add(hdrRelease);
            gbData.Controls.Add(hdrSpring);

            // Each row is 28 px below the last; the spring box starts disabled and is enabled by
            // OnDofChecked or SetMode.
            for (int i = 0; i < 5; i++)
            {
                _lblDof[i] = new Label
                {
                    AutoSize = true,
                    Location = new Point(16, 48 + i * 28),
                };

                _chk[i] = new CheckBox
                {
                    Location = new Point(310, 46 + i * 28),
                    Size = new Size(18, 18),
                };

                _spr[i] = new TextBox
                {
                    Location = new Point(370, 44 + i * 28),
                    Size = new Size(90, 22),
                    Enabled = false,
                };

                // A for loop has a single loop variable, so capturing i directly would give every
                // handler the value 5; idx is a fresh copy for each row.
                int idx = i;
                _chk[i].CheckedChanged += (s, e) => OnDofChecked(idx);

                gbData.Controls.Add(_lblDof[i]);
                gbData.Controls.Add(_chk[i]);
                gbData.Controls.Add(_spr[i]);
            }

            _btnClearDofs.Location = new Point(160, 210);
            _btnClearDofs.Size = new Size(180, 26);
            // Clears only the rows on screen; nothing in the store changes until Apply.
            _btnClearDofs.Click += (s, e) => ClearDofUi();
            gbData.Controls.Add(_btnClearDofs);

            _btnReset.Location = new Point(40, 430);
            _btnReset.Size = new Size(200, 26);

            _btnGet.Location = new Point(260, 430);
            _btnGet.Size = new Size(230, 26);

            _ok.Location = new Point(160, 470);
            _ok.Size = new Size(80, 28);
            _close.Location = new Point(250, 470);
            _close.Size = new Size(80, 28);
            _apply.Location = new Point(340, 470);
            _apply.Size = new Size(80, 28);

            Controls.Add(gbOpt);
            Controls.Add(gbData);
            Controls.Add(_btnReset);
            Controls.Add(_btnGet);
            Controls.Add(_ok);
            Controls.Add(_close);
            Controls.Add(_apply);

            gbOpt.Name = "gbOpt";
            gbData.Name = "gbData";
            hdrRelease.Name = "hdrRel";
            hdrSpring.Name = "hdrSpr";
        }

        /// <summary>
        /// TabStop is false, so the Tab key skips the step buttons.
        /// </summary>
        private static void ConfigureNavButton(Button btn, string text, int x, int y)
        {
            btn.Text = text;
            btn.Location = new Point(x, y);
            btn.Size = new Size(32, 24);
            btn.FlatStyle = FlatStyle.System;
            btn.TabStop = false;
        }

        private void WireEvents()
        {
            // Switching radio buttons raises CheckedChanged on both the button being unchecked and
            // the one being checked, so each handler acts only on the one that became checked.
            _rbNone.CheckedChanged += (s, e) => { if (_rbNone.Checked) SetMode(0); };
            _rbSelectedEdges.CheckedChanged += (s, e) => { if (_rbSelectedEdges.Checked) SetMode(1); };
            _rbByEdge.CheckedChanged += (s, e) => { if (_rbByEdge.Checked) SetMode(2); };

            // Typing an edge number updates the end-point labels and the highlight, but does not
            // load that edge's stored release; only stepping, a mode change or selection loading
            // does that.
            _txtEdgeNum.TextChanged += (s, e) =>
            {
                if (_suppressEdgeChange) return;
                RefreshEdgeLabels();
                HighlightCurrentEdgeInView();
            };

            _btnFirst.Click += (s, e) => StepEdge(EdgeStep.First);
            _btnPrev.Click += (s, e) => StepEdge(EdgeStep.Prev);
            _btnNext.Click += (s, e) => StepEdge(EdgeStep.Next);
            _btnLast.Click += (s, e) => StepEdge(EdgeStep.Last);

            _btnReset.Click += (s, e) => ResetForm();
            _btnGet.Click += (s, e) => GetFromSelection();
            // The dialog closes only when Apply returns true; on failure Apply has already shown a
            // message and the dialog stays open.
            _ok.Click += (s, e) => { if (Apply()) Close(); };
            _close.Click += (s, e) => Close();
            _apply.Click += (s, e) => Apply();
        }

        /// <summary>
        /// Looks for the group boxes among the top-level controls and for the headers one level
        /// inside each group box, and skips any that are not found. TheLanguage 1 selects Arabic
        /// text, 2 Russian text, and any other value English.
        /// </summary>
        private void ApplyLanguage()
        {
            GroupBox gbOpt = null, gbData = null;
            Label hdrRel = null, hdrSpr = null;
            foreach (Control c in Controls)
            {
                if (c is GroupBox gb)
                {
                    if (gb.Name == "gbOpt") gbOpt = gb;
                    if (gb.Name == "gbData") gbData = gb;
                    foreach (Control ch in gb.Controls)
                    {
                        if (ch.Name == "hdrRel") hdrRel = ch as Label;
                        if (ch.Name == "hdrSpr") hdrSpr = ch as Label;
                    }
                }
            }

            if (Myglobals.TheLanguage == 1)
            {
                Text = "إسناد سطح - تحرير الحواف";
                if (gbOpt != null) gbOpt.Text = "خيارات تحرير الحافة";
                if (gbData != null) gbData.Text = "بيانات تحرير الحافة";
                _rbNone.Text = "بدون تحرير حواف — حذف أي تحرير موجود";
                _rbSelectedEdges.Text = "تحرير حواف على حواف القشريات المحددة";
                _rbByEdge.Text = "تحرير حواف محددة حافة بحافة";
                _lblEdgeNum.Text = "رقم الحافة:";
                _lblEdgeLabels.Text = "تسميات نقاط نهاية الحافة:";
                if (hdrRel != null) hdrRel.Text = "تحرير";
                if (hdrSpr != null) hdrSpr.Text = "نوابض تثبيت جزئي";
                for (int i = 0; i < 5; i++) _lblDof[i].Text = DofAr[i];
                _btnClearDofs.Text = "مسح كل تحريرات الحافة";
                _btnReset.Text = "إعادة النموذج للقيم الافتراضية";
                _btnGet.Text = "جلب القيم من القشرية المحددة";
                _ok.Text = "موافق";
                _close.Text = "إغلاق";
                _apply.Text = "تطبيق";
            }
            else if (Myglobals.TheLanguage == 2)
            {
                Text = "Назначение оболочки - освобождения краёв";
                if (gbOpt != null) gbOpt.Text = "Параметры освобождения края";
                if (gbData != null) gbData.Text = "Данные освобождения края";
                _rbNone.Text = "Без освобождений — удалить существующие";
                _rbSelectedEdges.Text = "Освобождения на выбранных краях оболочек";
                _rbByEdge.Text = "Освобождения по краям";
                _lblEdgeNum.Text = "Номер края:";
                _lblEdgeLabels.Text = "Метки узлов края:";
                if (hdrRel != null) hdrRel.Text = "Освободить";
                if (hdrSpr != null) hdrSpr.Text = "Пружины частичной заделки";
                for (int i = 0; i < 5; i++) _lblDof[i].Text = DofEn[i];
                _btnClearDofs.Text = "Очистить все освобождения края";
                _btnReset.Text = "Сброс формы";
                _btnGet.Text = "Взять значения с выбранной оболочки";
                _ok.Text = "ОК";
                _close.Text = "Закрыть";
                _apply.Text = "Применить";
            }
            else
            {
                Text = "Shell Assignment - Edge Releases";
                if (gbOpt != null) gbOpt.Text = "Edge Release Options";
                if (gbData != null) gbData.Text = "Edge Release Data";
                _rbNone.Text = "No Edge Releases - Delete Any Existing Edge Releases";
                _rbSelectedEdges.Text = "Edge Releases on Selected Shell Object Edges";
                _rbByEdge.Text = "Edge Releases Specified Edge-By-Edge";
                _lblEdgeNum.Text = "Edge Number:";
                _lblEdgeLabels.Text = "Edge End Point Labels:";
                if (hdrRel != null) hdrRel.Text = "Release";
                if (hdrSpr != null) hdrSpr.Text = "Partial Fixity Springs";
                for (int i = 0; i < 5; i++) _lblDof[i].Text = DofEn[i];
                _btnClearDofs.Text = "Clear All Edge Releases";
                _btnReset.Text = "Reset Form to Default Values";
                _btnGet.Text = "Get Values from Currently Selected Shell Object";
                _ok.Text = "OK";
                _close.Text = "Close";
                _apply.Text = "Apply";
            }
        }

        /// <summary>
        /// Mode 0 disables the rows and the edge controls, mode 1 enables only the rows, and mode 2
        /// enables both. Checkbox states are kept in mode 0; ReadUiRelease is not reached in that
        /// mode because Apply then deletes instead.
        /// </summary>
        private void SetMode(int mode)
        {
            bool dofEnabled = mode != 0;
            bool singleEdge = mode == 2;

            for (int i = 0; i < 5; i++)
            {
                _chk[i].Enabled = dofEnabled;
                _spr[i].Enabled = dofEnabled && _chk[i].Checked;
                _lblDof[i].Enabled = dofEnabled;
            }

            _btnClearDofs.Enabled = dofEnabled;
            _lblEdgeNum.Enabled = singleEdge;
            _txtEdgeNum.Enabled = singleEdge;
            _lblEdgeLabels.Enabled = singleEdge;
            _txtEdgeLabels.Enabled = singleEdge;
            _btnFirst.Enabled = singleEdge;
            _btnPrev.Enabled = singleEdge;
            _btnNext.Enabled = singleEdge;
            _btnLast.Enabled = singleEdge;

            if (singleEdge)
            {
                // An empty edge number is filled from the first selected edge line, or set to 1
                // when no edge line is selected.
                if (string.IsNullOrWhiteSpace(_txtEdgeNum.Text))
                {
                    int pickShell;
                    int pickEdge;
                    if (TryFirstSelectedEdge(out pickShell, out pickEdge))
                        _txtEdgeNum.Text = pickEdge.ToString(CultureInfo.InvariantCulture);
                    else
                        _txtEdgeNum.Text = "1";
                }

                RefreshEdgeLabels();
                HighlightCurrentEdgeInView();
                LoadReleaseForCurrentEdge();
            }
        }

        /// <summary>
        /// Edges are numbered 1..pointCount, one edge per shell point. With 4 points, Prev from 1
        /// gives 4, Next from 4 gives 1, and text that does not parse counts as 1, so Next then
        /// gives 2.
        /// </summary>
        private void StepEdge(EdgeStep step)
        {
            int shell = FirstSelectedShell();
            // Without a shell in scope, or for a shell with no points, the buttons do nothing.
            if (shell <= 0) return;

            int pointCount = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
            if (pointCount < 1) return;

            int edge;
            if (!int.TryParse(_txtEdgeNum.Text.Trim(), NumberStyles.Integer,
                CultureInfo.InvariantCulture, out edge))
                edge = 1;

            switch (step)
            {
                case EdgeStep.First:
                    edge = 1;
                    break;
                case EdgeStep.Prev:
                    edge = edge <= 1 ? pointCount : edge - 1;
                    break;
                case EdgeStep.Next:
                    edge = edge >= pointCount ? 1 : edge + 1;
                    break;
                case EdgeStep.Last:
                    edge = pointCount;
                    break;
            }

            // Suppression stops the TextChanged handler from also highlighting; the three calls
            // below then run once each, in order.
            _suppressEdgeChange = true;
            _txtEdgeNum.Text = edge.ToString(CultureInfo.InvariantCulture);
            _suppressEdgeChange = false;

            RefreshEdgeLabels();
            HighlightCurrentEdgeInView();
            LoadReleaseForCurrentEdge();
        }

        /// <summary>
        /// On the first shell in scope, sets the line-selection flag for the shown edge only and
        /// clears it on that shell's other edges, then sets the shell's selection flag to 1 and
        /// redraws. IsShellInScope, TryFirstSelectedEdge and Apply all read these flags, so
        /// stepping through edges also changes which edges mode 1 later targets on that shell.
        /// </summary>
        private void HighlightCurrentEdgeInView()
        {
            int shell = FirstSelectedShell();
            int edge;
            if (shell <= 0 ||
                !int.TryParse(_txtEdgeNum.Text.Trim(), NumberStyles.Integer,
                    CultureInfo.InvariantCulture, out edge) || edge < 1)
                return;

            int pointCount = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
            // An edge number larger than the shell's edge count leaves the flags and the views
            // unchanged.
            if (edge > pointCount) return;

            for (int ie = 1; ie <= pointCount; ie++)
                StructuralModelAnalysisBridge.SetShellSelectedLine(shell, ie,
                    ie == edge ? 1 : 0);

            StructuralModelAnalysisBridge.SetShellSelected(shell, 1);

            // Any exception from redrawing is caught and ignored, so a drawing failure does not
            // stop edge navigation.
            try
            {
                DROWcls rw = new DROWcls();
                rw.Render2d();
                rw.Render3d();
                rw.Renderelev();
            }
            catch { }
        }

        /// <summary>
        /// Shows the stored release for the current edge of the first shell in scope. A missing
        /// entry, a null entry or one with no release clears the rows. With no shell in scope or an
        /// edge number that is not valid, the rows keep what they showed before.
        /// </summary>
        private void LoadReleaseForCurrentEdge()
        {
            int shell = FirstSelectedShell();
            int edge;
            if (shell <= 0 ||
                !int.TryParse(_txtEdgeNum.Text.Trim(), NumberStyles.Integer,
                    CultureInfo.InvariantCulture, out edge) || edge < 1)
                return;

            StructuralShellEdgeRelease rel;
            if (ShellEdgeReleaseStore.TryGetRelease(shell, edge, out rel) && rel != null &&
                rel.HasAnyRelease)
                LoadReleaseIntoUi(rel);
            else
                ClearDofUi();
        }

        /// <summary>
        /// Also runs whenever code changes a checkbox, such as in SetDof or ClearDofUi. Checking a
        /// row puts "0" in an empty spring box. Unchecking empties the box, and ReadDof then
        /// returns -1 for that row because the box is unchecked.
        /// </summary>
        private void OnDofChecked(int i)
        {
            if (_chk[i].Checked)
            {
                _spr[i].Enabled = !_rbNone.Checked;
                if (string.IsNullOrWhiteSpace(_spr[i].Text))
                    _spr[i].Text = "0";
            }
            else
            {
                _spr[i].Enabled = false;
                _spr[i].Text = "";
            }
        }

        private void ClearDofUi()
        {
            for (int i = 0; i < 5; i++)
            {
                _chk[i].Checked = false;
                _spr[i].Text = "";
                _spr[i].Enabled = false;
            }
        }

        /// <summary>
        /// Checking _rbNone raises SetMode(0) only if it was not already checked, so SetMode(0) is
        /// also called directly. Clearing the edge text is not suppressed, so the TextChanged
        /// handler clears the labels, and the highlight returns early because the empty text does
        /// not parse.
        /// </summary>
        private void ResetForm()
        {
            _rbNone.Checked = true;
            ClearDofUi();
            _txtEdgeNum.Text = "";
            _txtEdgeLabels.Text = "";
            SetMode(0);
        }

        /// <summary>
        /// Copies the first selected edge line into the edge number box. It switches to mode 2
        /// unless mode 0 is active, then loads that edge's stored values.
        /// </summary>
        private void SyncEdgeFieldsFromSelection()
        {
            int shell, edge;
            if (!TryFirstSelectedEdge(out shell, out edge))
                return;

            _suppressEdgeChange = true;
            _txtEdgeNum.Text = edge.ToString(CultureInfo.InvariantCulture);
            _suppressEdgeChange = false;

            RefreshEdgeLabels();
            if (!_rbNone.Checked)
                _rbByEdge.Checked = true;
            LoadReleaseForCurrentEdge();
        }

        /// <summary>
        /// Shows the joint numbers at both ends of the edge. Edge k runs from point k to point k+1,
        /// and the last edge wraps back to point 1: with 4 points, edge 4 shows the joints of
        /// points 4 and 1. The box is emptied when the number is not valid, no shell is in scope,
        /// or the edge is past the shell's edge count.
        /// </summary>
        private void RefreshEdgeLabels()
        {
            int edge;
            if (!int.TryParse(_txtEdgeNum.Text.Trim(), NumberStyles.Integer,
                CultureInfo.InvariantCulture, out edge) || edge < 1)
            {
                _txtEdgeLabels.Text = "";
                return;
            }

            int shell = FirstSelectedShell();
            if (shell <= 0)
            {
                _txtEdgeLabels.Text = "";
                return;
            }

            int pointCount = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
            if (edge > pointCount)
            {
                _txtEdgeLabels.Text = "";
                return;
            }

            int jStart = StructuralModelAnalysisBridge.GetShellJointNo(shell, edge);
            int jEnd = StructuralModelAnalysisBridge.GetShellJointNo(shell,
                edge == pointCount ? 1 : edge + 1);

            _txtEdgeLabels.Text = jStart.ToString(CultureInfo.InvariantCulture) + "; " +
                                  jEnd.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A selected edge line is used first. Otherwise the first shell in scope is used, with its
        /// lowest-numbered edge that has a stored release; edge 0 means none was found.
        /// </summary>
        private void GetFromSelection()
        {
            int shell;
            int edge;
            if (!TryFirstSelectedEdge(out shell, out edge))
            {
                shell = FirstSelectedShell();
                edge = 0;
                if (shell > 0)
                {
                    int pc = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
                    for (int e = 1; e <= pc; e++)
                    {
                        if (ShellEdgeReleaseStore.HasEdgeRelease(shell, e))
                        {
                            edge = e;
                            break;
                        }
                    }
                }
            }

            if (shell <= 0)
            {
                MessageBox.Show(this, SelectShellMsg(), Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            StructuralShellEdgeRelease rel;
            // A shell with nothing to load puts the form in mode 0 with all rows cleared.
            if (edge <= 0 ||
                !ShellEdgeReleaseStore.TryGetRelease(shell, edge, out rel) ||
                rel == null || !rel.HasAnyRelease)
            {
                _rbNone.Checked = true;
                ClearDofUi();
                return;
            }

            // Checking _rbByEdge and setting the edge text can load another shell's values through
            // SetMode and the TextChanged handler; the final LoadReleaseIntoUi call replaces them
            // with this shell's release.
            _rbByEdge.Checked = true;
            _txtEdgeNum.Text = edge.ToString(CultureInfo.InvariantCulture);
            RefreshEdgeLabels();
            LoadReleaseIntoUi(rel);
        }

        private void LoadReleaseIntoUi(StructuralShellEdgeRelease r)
        {
            SetDof(0, r.V1);
            SetDof(1, r.F2);
            SetDof(2, r.V3);
            SetDof(3, r.M1);
            SetDof(4, r.M2);
        }

        /// <summary>
        /// Values above -0.5 count as released, which separates the -1 that means not released from
        /// spring values. Traced: -1 leaves the row unchecked and empty, 0 shows checked with "0",
        /// and 2500 shows checked with "2500". Setting Checked runs OnDofChecked before the text
        /// here is written.
        /// </summary>
        private void SetDof(int i, double spring)
        {
            if (spring > -0.5)
            {
                _chk[i].Checked = true;
                _spr[i].Text = spring.ToString("G", CultureInfo.InvariantCulture);
                _spr[i].Enabled = true;
            }
            else
            {
                _chk[i].Checked = false;
                _spr[i].Text = "";
                _spr[i].Enabled = false;
            }
        }

        /// <summary>
        /// Builds a new release from the five rows; its HasAnyRelease value decides whether Apply
        /// goes on.
        /// </summary>
        private StructuralShellEdgeRelease ReadUiRelease()
        {
            var r = new StructuralShellEdgeRelease();
            r.V1 = ReadDof(0);
            r.F2 = ReadDof(1);
            r.V3 = ReadDof(2);
            r.M1 = ReadDof(3);
            r.M2 = ReadDof(4);
            return r;
        }

        /// <summary>
        /// An unchecked row gives -1. The text is parsed first with the invariant culture, so "1.5"
        /// works in every locale, then with the current culture, so "1,5" works where the comma is
        /// the decimal sign. Text that parses with neither, including an empty box, gives 0.0.
        /// </summary>
        private double ReadDof(int i)
        {
            if (!_chk[i].Checked)
                return -1.0;

            double val;
            if (double.TryParse(_spr[i].Text.Trim(), NumberStyles.Float,
                CultureInfo.InvariantCulture, out val))
                return val;

            if (double.TryParse(_spr[i].Text.Trim(), NumberStyles.Float,
                CultureInfo.CurrentCulture, out val))
                return val;

            return 0.0;
        }

        /// <summary>
        /// Mode 0 deletes through ApplyDelete. Any other mode needs at least one released row, and
        /// a false return leaves the dialog open.
        /// </summary>
        private bool Apply()
        {
            if (_rbNone.Checked)
                return ApplyDelete();

            StructuralShellEdgeRelease rel = ReadUiRelease();
            if (!rel.HasAnyRelease)
            {
                MessageBox.Show(this,
                    Myglobals.TheLanguage == 1 ? "اختر درجة حرية واحدة على الأقل للتحرير." :
                    "Select at least one release DOF.",
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            int nAssigned = 0;

            // Mode 2 applies the same edge number to every shell in scope that has at least that
            // many edges. With edge 5, a three-point shell is skipped and a five-point shell gets
            // its fifth edge.
            if (_rbByEdge.Checked)
            {
                int edge;
                if (!int.TryParse(_txtEdgeNum.Text.Trim(), NumberStyles.Integer,
                    CultureInfo.InvariantCulture, out edge) || edge < 1)
                {
                    MessageBox.Show(this,
                        Myglobals.TheLanguage == 1 ? "أدخل رقم حافة صالحاً." :
                        "Enter a valid edge number.",
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }

                int nShell = StructuralModelAnalysisBridge.GetShellCount();
                for (int i = 1; i <= nShell; i++)
                {
                    if (!IsShellInScope(i))
                        continue;

                    int np = StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                    if (edge > np)
                        continue;

                    ShellEdgeReleaseStore.SetRelease(i, edge, rel);
                    StructuralModelMutationService.CommitShell(i);
                    nAssigned++;
                }
            }
            else
            {
                // Mode 1 releases only the edge lines selected on each shell in scope. When a
                // shell has no selected lines but its selection flag is exactly 1, every edge of
                // that shell is released. A shell in scope only through flag 5 and with no
                // selected lines gets nothing. Every shell in scope is committed, even one that
                // received no release.
                int nShell = StructuralModelAnalysisBridge.GetShellCount();
                for (int i = 1; i <= nShell; i++)
                {
                    if (!IsShellInScope(i))
                        continue;

                    int np = StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                    bool anyLine = false;

                    for (int ie = 1; ie <= np; ie++)
                    {
                        if (StructuralModelAnalysisBridge.GetShellSelectedLine(i, ie) != 1)
                            continue;

                        anyLine = true;
                        ShellEdgeReleaseStore.SetRelease(i, ie, rel);
                        nAssigned++;
                    }

                    if (!anyLine && StructuralModelAnalysisBridge.GetShellSelected(i) == 1)
                    {
                        for (int ie = 1; ie <= np; ie++)
                        {
                            ShellEdgeReleaseStore.SetRelease(i, ie, rel);
                            nAssigned++;
                        }
                    }

                    StructuralModelMutationService.CommitShell(i);
                }
            }

            // A count of zero means no shell or edge was targeted, so the user is asked to select
            // something and the change is not reported as applied.
            if (nAssigned == 0)
            {
                MessageBox.Show(this, SelectShellMsg(), Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            AfterApply();
            return true;
        }

        /// <summary>
        /// On each shell in scope, only the selected edge lines are cleared when there are any;
        /// otherwise all of the shell's releases are cleared. Cleared edge lines count whether or
        /// not they held a release, but a whole-shell clear counts only if the shell had a release,
        /// so clearing whole shells that had none ends with the selection message and a false
        /// return.
        /// </summary>
        private bool ApplyDelete()
        {
            int nDeleted = 0;
            int nShell = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= nShell; i++)
            {
                if (!IsShellInScope(i))
                    continue;

                bool anyLine = false;
                int np = StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                for (int ie = 1; ie <= np; ie++)
                {
                    if (StructuralModelAnalysisBridge.GetShellSelectedLine(i, ie) != 1)
                        continue;

                    anyLine = true;
                    ShellEdgeReleaseStore.ClearEdge(i, ie);
                    nDeleted++;
                }

                if (!anyLine)
                {
                    if (ShellEdgeReleaseStore.ShellHasAnyRelease(i))
                        nDeleted++;
                    ShellEdgeReleaseStore.ClearShell(i);
                }

                StructuralModelMutationService.CommitShell(i);
            }

            if (nDeleted == 0)
            {
                MessageBox.Show(this, SelectShellMsg(), Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            AfterApply();
            return true;
        }

        /// <summary>
        /// Sets the global changed-file flag and the edge release display flag. Temp files are
        /// regenerated and the views redrawn only when the main form was found, and redraw
        /// exceptions are caught and ignored.
        /// </summary>
        private void AfterApply()
        {
            Myglobals.TheFileIsChanged = 1;
            Shell.EdgeReleasesShow = 1;

            var mf = _main as MainForm;
            if (mf != null)
            {
                mf.MakeTempFiles(true);
                try
                {
                    DROWcls rw = new DROWcls();
                    rw.Render2d();
                    rw.Render3d();
                    rw.Renderelev();
                }
                catch { }
            }
        }

        /// <summary>
        /// A shell is in scope only when GetShellVisible returns 0 and either its selection flag is
        /// 1 or 5 or at least one of its edge lines has flag 1.
        /// </summary>
        private static bool IsShellInScope(int shell)
        {
            if (StructuralModelAnalysisBridge.GetShellVisible(shell) != 0)
                return false;

            int sel = StructuralModelAnalysisBridge.GetShellSelected(shell);
            if (sel == 1 || sel == 5)
                return true;

            int np = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
            for (int ie = 1; ie <= np; ie++)
            {
                if (StructuralModelAnalysisBridge.GetShellSelectedLine(shell, ie) == 1)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Shells are numbered from 1, so 0 means no shell is in scope; the lowest-numbered shell
        /// in scope is returned.
        /// </summary>
        private static int FirstSelectedShell()
        {
            int n = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= n; i++)
            {
                if (IsShellInScope(i))
                    return i;
            }
            return 0;
        }

        /// <summary>
        /// Returns the first edge line with flag 1, scanning shells and then edges in increasing
        /// number and skipping shells whose GetShellVisible is not 0. A shell selected as a whole,
        /// with no selected lines, does not count. Both out values are 0 when it returns false.
        /// </summary>
        private static bool TryFirstSelectedEdge(out int shell, out int edge)
        {
            shell = 0;
            edge = 0;
            int n = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= n; i++)
            {
                if (StructuralModelAnalysisBridge.GetShellVisible(i) != 0)
                    continue;

                int np = StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                for (int ie = 1; ie <= np; ie++)
                {
                    if (StructuralModelAnalysisBridge.GetShellSelectedLine(i, ie) == 1)
                    {
                        shell = i;
                        edge = ie;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gives the message for the current language: 1 Arabic, 2 Russian, any other value
        /// English.
        /// </summary>
        private string SelectShellMsg()
        {
            if (Myglobals.TheLanguage == 1) return "حدد قشرية أو حافة أولاً.";
            if (Myglobals.TheLanguage == 2) return "Сначала выберите оболочку или край.";
            return "Select a shell or edge first.";
        }
    }
}
