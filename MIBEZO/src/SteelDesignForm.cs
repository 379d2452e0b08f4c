/*
 * Provides one modeless steel design window. A sidebar edits the global design preferences, a
 * per-frame override and the optimizer rules, and a grid lists the per-frame results of the last
 * run. Preferences and overrides are loaded from SteelDesignStore when the window opens. They are
 * written back from the controls before each design run, and overrides are also saved whenever one
 * is set or cleared. Design runs and section optimization go through the AMSAPI instance. The grid
 * is refilled from SteelDesignStore.LastRun, and selecting a row fills the details box.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using MIBEZO.SteelDesign;

namespace MIBEZO
{
    public sealed class SteelDesignForm : Form
    {
        /// <summary>
        /// Holds the one live instance so that ShowFor can reuse it instead of opening a second
        /// window. ShowFor sets it, and OnFormClosed clears it.
        /// </summary>
        private static SteelDesignForm open;
        /// <summary>
        /// Every design, optimization, selection and currency query goes through this object.
        /// ShowFor refuses to build the form without it.
        /// </summary>
        private readonly AMSAPI api;
        private readonly Label banner = new Label();
        private readonly Label status = new Label();
        private readonly DataGridView grid = new DataGridView();
        private readonly TextBox details = new TextBox();
        private readonly ComboBox code = new ComboBox();
        /// <summary>
        /// These are the global preference editors. LoadPrefs copies SteelDesignStore.Settings into
        /// them, and ReadPrefs copies them back with parsing and fallbacks.
        /// </summary>
        private readonly TextBox k22 = new TextBox();
        private readonly TextBox k33 = new TextBox();
        private readonly CheckBox fullLb = new CheckBox();
        private readonly TextBox lb = new TextBox();
        private readonly CheckBox calcCb = new CheckBox();
        private readonly TextBox cb = new TextBox();
        private readonly CheckBox checkDefl = new CheckBox();
        private readonly TextBox defl = new TextBox();
        private readonly Label codeNote = new Label();
        private readonly ComboBox conn = new ComboBox();
        private readonly ComboBox leg = new ComboBox();
        private readonly TextBox spacing = new TextBox();
        private readonly CheckBox snug = new CheckBox();
        private readonly CheckBox slenderness = new CheckBox();
        private readonly ComboBox connType = new ComboBox();
        private readonly ComboBox connLeg = new ComboBox();
        private readonly TextBox connHoles = new TextBox();
        private readonly TextBox connDia = new TextBox();
        private readonly TextBox connLen = new TextBox();
        /// <summary>
        /// These are the per-frame override editors. Each use* check box decides whether the value
        /// beside it is stored in the override for the frame chosen in frameNo.
        /// </summary>
        private readonly CheckBox useAngle = new CheckBox();
        private readonly ComboBox ovConn = new ComboBox();
        private readonly ComboBox ovLeg = new ComboBox();
        private readonly CheckBox useSpacing = new CheckBox();
        private readonly TextBox ovSpacing = new TextBox();
        private readonly CheckBox useSnug = new CheckBox();
        private readonly CheckBox ovSnug = new CheckBox();
        /// <summary>
        /// Changing this value reloads the override editors for the new frame through LoadOverride,
        /// including when UseSelection sets it.
        /// </summary>
        private readonly NumericUpDown frameNo = new NumericUpDown();
        private readonly CheckBox useRole = new CheckBox();
        private readonly ComboBox role = new ComboBox();
        private readonly CheckBox useGroup = new CheckBox();
        private readonly TextBox group = new TextBox();
        private readonly CheckBox useK22 = new CheckBox();
        private readonly TextBox ovK22 = new TextBox();
        private readonly CheckBox useK33 = new CheckBox();
        private readonly TextBox ovK33 = new TextBox();
        private readonly CheckBox useLb = new CheckBox();
        private readonly TextBox ovLb = new TextBox();
        /// <summary>
        /// These optimizer inputs are not persisted. ReadOptions turns them into a
        /// SteelOptimizeOptions on each preview or apply, and LoadPrefs resets target and the two
        /// check boxes each time the form opens.
        /// </summary>
        private readonly TextBox target = new TextBox();
        private readonly CheckBox sameGroup = new CheckBox();
        private readonly CheckBox webChord = new CheckBox();
        private readonly TextBox ruleRole = new TextBox();
        private readonly TextBox ruleGroup = new TextBox();
        private readonly TextBox families = new TextBox();
        private readonly TextBox minDepth = new TextBox();
        private readonly TextBox maxDepth = new TextBox();
        private readonly TextBox minThk = new TextBox();
        private readonly TextBox custom = new TextBox();

        /// <summary>
        /// Build must run before LoadPrefs, because LoadPrefs selects combo box indices that only
        /// exist after PrefRows and MemberRows have filled the items. FillGrid comes last so the
        /// grid shows whatever run is already stored.
        /// </summary>
        private SteelDesignForm(AMSAPI api)
        {
            this.api = api;
            Text = SteelDesignText.Title;
            StartPosition = FormStartPosition.CenterParent;
            Width = 1180;
            Height = 760;
            MinimumSize = new Size(900, 560);
            // A language value of 1 mirrors the whole window right to left. Build then forces the
            // grid and the details box back to left to right.
            if (Myglobals.TheLanguage == 1)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
            Build();
            LoadPrefs();
            RefreshBanner();
            FillGrid();
        }

        /// <summary>
        /// If a window is still open, it is raised and refreshed with the banner and grid instead
        /// of being replaced, so at most one instance exists. A null api returns silently without
        /// opening anything.
        /// </summary>
        public static void ShowFor(IWin32Window owner, AMSAPI api)
        {
            if (api == null) return;
            if (open != null && !open.IsDisposed)
            {
                open.BringToFront();
                open.RefreshBanner();
                open.FillGrid();
                return;
            }
            open = new SteelDesignForm(api);
            open.Show(owner);
        }

        /// <summary>
        /// The identity check clears the static field only when this instance is the one it holds.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (ReferenceEquals(open, this)) open = null;
            base.OnFormClosed(e);
        }

        /// <summary>
        /// In WinForms, docked controls are laid out in reverse order of addition. The Fill panel
        /// center is therefore added first, so the right sidebar, banner, status line and action
        /// bar claim their edges before it takes the rest. The same order keeps the grid above the
        /// details box inside center.
        /// </summary>
        private void Build()
        {
            var actions = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, Padding = new Padding(6, 6, 6, 0) };
            actions.Controls.Add(Button(SteelDesignText.Run, RunDesign));
            actions.Controls.Add(Button(SteelDesignText.Preview, PreviewOpt));
            actions.Controls.Add(Button(SteelDesignText.ApplyOpt, ApplyOpt));
            actions.Controls.Add(Button(SteelDesignText.Export, ExportCsv));
            actions.Controls.Add(Button(SteelDesignText.Report, ExportReport));
            actions.Controls.Add(Button(SteelDesignText.Close, () => Close()));
            status.Dock = DockStyle.Bottom; status.Height = 22; status.TextAlign = ContentAlignment.MiddleLeft;
            banner.Dock = DockStyle.Top; banner.Height = 36; banner.Padding = new Padding(8, 8, 8, 0);

            var right = new Panel { Dock = DockStyle.Right, Width = 340 };
            var scroll = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            var sidebar = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, Width = 320, Padding = new Padding(8) };
            sidebar.Controls.Add(Group(SteelDesignText.Preferences, PrefRows()));
            sidebar.Controls.Add(Group(SteelDesignText.MemberBox, MemberRows()));
            sidebar.Controls.Add(Group(SteelDesignText.OptimizeBox, OptRows()));
            scroll.Controls.Add(sidebar);
            right.Controls.Add(scroll);

            grid.Dock = DockStyle.Fill; grid.ReadOnly = true; grid.AllowUserToAddRows = false; grid.AllowUserToDeleteRows = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.MultiSelect = false; grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
            grid.RightToLeft = RightToLeft.No;
            grid.Columns.Add("frame", SteelDesignText.Col("frame"));
            grid.Columns.Add("name", SteelDesignText.Col("name"));
            grid.Columns.Add("section", SteelDesignText.Col("section"));
            grid.Columns.Add("role", SteelDesignText.Col("role"));
            grid.Columns.Add("group", SteelDesignText.Col("group"));
            grid.Columns.Add("source", SteelDesignText.Col("source"));
            grid.Columns.Add("status", SteelDesignText.Col("status"));
            grid.Columns.Add("ratio", SteelDesignText.Col("ratio"));
            grid.Columns.Add("clause", SteelDesignText.Col("clause"));
            grid.Columns.Add("combo", SteelDesignText.Col("combo"));
            grid.Columns.Add("axial", SteelDesignText.AxialHeader);
            grid.Columns.Add("from", SteelDesignText.Col("from"));
            // Any change of the current row rebuilds the details text through ShowRow.
            grid.SelectionChanged += (a, b) => ShowRow();
            details.Dock = DockStyle.Bottom; details.Height = 160; details.Multiline = true; details.ReadOnly = true; details.ScrollBars = ScrollBars.Vertical;
            details.RightToLeft = RightToLeft.No;
            var center = new Panel { Dock = DockStyle.Fill };
            center.Controls.Add(grid);
            center.Controls.Add(details);
            Controls.Add(center);
            Controls.Add(right);
            Controls.Add(banner);
            Controls.Add(status);
            Controls.Add(actions);
        }

        /// <summary>
        /// The item order in each combo box here is significant. LoadPrefs and ReadPrefs translate
        /// by index: for connType, 0 is unset, 1 is Bolted and 2 is Welded, and for connLeg, 0 is
        /// unset, 1 is Long and 2 is Short.
        /// </summary>
        private Control[] PrefRows()
        {
            code.DropDownStyle = ComboBoxStyle.DropDownList; code.Width = 180;
            foreach (IDesignCode c in DesignCodeCatalog.All)
            {
                // Only codes that report IsImplemented are offered. codeNote tells the user that
                // the others are hidden.
                if (!c.IsImplemented) continue;
                code.Items.Add(c.Id);
            }
            codeNote.Text = SteelDesignText.CodesHidden;
            codeNote.AutoSize = true; codeNote.MaximumSize = new Size(280, 0);
            FillConnection(conn);
            FillLeg(leg);
            spacing.Width = 80;
            snug.Text = SteelDesignText.SnugLabel; snug.AutoSize = true;
            slenderness.Text = SteelDesignText.SlendernessPref; slenderness.AutoSize = true; slenderness.MaximumSize = new Size(280, 0);
            connType.DropDownStyle = ComboBoxStyle.DropDownList; connType.Width = 220;
            connType.Items.Add(SteelDesignText.ConnUnset); connType.Items.Add(SteelDesignText.ConnBolted); connType.Items.Add(SteelDesignText.ConnWelded);
            connLeg.DropDownStyle = ComboBoxStyle.DropDownList; connLeg.Width = 140;
            connLeg.Items.Add(SteelDesignText.ConnUnset); connLeg.Items.Add(SteelDesignText.LongerLeg); connLeg.Items.Add(SteelDesignText.ShorterLeg);
            connHoles.Width = connDia.Width = connLen.Width = 80;
            k22.Width = k33.Width = lb.Width = cb.Width = defl.Width = 80;
            fullLb.Text = SteelDesignText.FullLb; fullLb.AutoSize = true;
            // The Lb box is disabled while the full-length option is ticked, and the Cb box is
            // disabled while Cb is calculated.
            fullLb.CheckedChanged += (a, b) => lb.Enabled = !fullLb.Checked;
            calcCb.Text = SteelDesignText.CalcCb; calcCb.AutoSize = true;
            calcCb.CheckedChanged += (a, b) => cb.Enabled = !calcCb.Checked;
            checkDefl.Text = SteelDesignText.CheckDefl; checkDefl.AutoSize = true;
            return new Control[]
            {
                Labeled(SteelDesignText.Code, code), codeNote,
                Labeled(SteelDesignText.AngleConnectionLabel, conn),
                Labeled(SteelDesignText.ConnectedLegLabel, leg),
                Labeled(SteelDesignText.SpacingLabel, spacing), snug,
                slenderness,
                Labeled(SteelDesignText.ConnTypeLabel, connType),
                Labeled(SteelDesignText.ConnectedLegLabel, connLeg),
                Labeled(SteelDesignText.ConnHolesLabel, connHoles),
                Labeled(SteelDesignText.ConnDiaLabel, connDia),
                Labeled(SteelDesignText.ConnLenLabel, connLen),
                Labeled(SteelDesignText.K22, k22), Labeled(SteelDesignText.K33, k33),
                fullLb, Labeled(SteelDesignText.LbMeters, lb),
                calcCb, Labeled(SteelDesignText.Cb, cb),
                checkDefl, Labeled(SteelDesignText.DeflLimit, defl),
            };
        }

        /// <summary>
        /// The role combo box stores raw role ids as its items. The Format handler shows only the
        /// localized name, so SelectedItem stays the raw id that SaveOverride stores and SelectRole
        /// compares against.
        /// </summary>
        private Control[] MemberRows()
        {
            frameNo.Minimum = 1; frameNo.Maximum = 1000000; frameNo.Width = 80;
            frameNo.ValueChanged += (a, b) => LoadOverride();
            role.DropDownStyle = ComboBoxStyle.DropDownList; role.Width = 140;
            role.Items.Add("beam"); role.Items.Add("column"); role.Items.Add("brace");
            role.Items.Add("chord"); role.Items.Add("web");
            role.Format += (sender, e) => e.Value = SteelDesignText.RoleName(e.ListItem as string);
            useRole.Text = SteelDesignText.OverrideRole; useGroup.Text = SteelDesignText.OverrideGroup;
            useK22.Text = SteelDesignText.K22; useK33.Text = SteelDesignText.K33; useLb.Text = SteelDesignText.LbMeters;
            useAngle.Text = SteelDesignText.OverrideAngle; useSpacing.Text = SteelDesignText.OverrideSpacing;
            useSnug.Text = SteelDesignText.SnugLabel; ovSnug.Text = SteelDesignText.SnugLabel;
            FillConnection(ovConn);
            FillLeg(ovLeg);
            ovSpacing.Width = 80;
            foreach (CheckBox item in new[] { useRole, useGroup, useK22, useK33, useLb, useAngle, useSpacing, useSnug, ovSnug }) item.AutoSize = true;
            group.Width = ovK22.Width = ovK33.Width = ovLb.Width = 120;
            var frameRow = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
            frameRow.Controls.Add(frameNo);
            frameRow.Controls.Add(Button(SteelDesignText.UseSelection, UseSelection));
            var buttons = new FlowLayoutPanel { AutoSize = true };
            buttons.Controls.Add(Button(SteelDesignText.UseOverride, SaveOverride));
            buttons.Controls.Add(Button(SteelDesignText.ClearOverride, ClearOverride));
            return new Control[]
            {
                Labeled(SteelDesignText.FrameNo, frameRow),
                useRole, role,
                useGroup, group,
                useK22, ovK22,
                useK33, ovK33,
                useLb, ovLb,
                useAngle, ovConn, ovLeg,
                useSpacing, ovSpacing,
                useSnug, ovSnug,
                buttons,
            };
        }

        private Control[] OptRows()
        {
            target.Width = families.Width = custom.Width = 160;
            minDepth.Width = maxDepth.Width = minThk.Width = ruleRole.Width = ruleGroup.Width = 80;
            sameGroup.Text = SteelDesignText.SameGroup; webChord.Text = SteelDesignText.WebChord;
            sameGroup.AutoSize = true; webChord.AutoSize = true;
            return new Control[]
            {
                Labeled(SteelDesignText.Target, target), sameGroup, webChord,
                Labeled(SteelDesignText.RuleRole, ruleRole), Labeled(SteelDesignText.RuleGroup, ruleGroup),
                Labeled(SteelDesignText.Families, families), Labeled(SteelDesignText.MinDepth, minDepth),
                Labeled(SteelDesignText.MaxDepth, maxDepth), Labeled(SteelDesignText.MinThk, minThk),
                Labeled(SteelDesignText.Custom, custom),
            };
        }

        /// <summary>
        /// The store is loaded fresh from disk before the controls are filled. A stored code id
        /// that is not implemented is replaced by the fixed default id and saved at once, so the
        /// code list never has to select a hidden code.
        /// </summary>
        private void LoadPrefs()
        {
            SteelDesignStore.LoadSettings();
            SteelDesignStore.LoadOverrides();
            SteelDesignSettings settings = SteelDesignStore.Settings;
            if (!DesignCodeCatalog.Get(settings.CodeId).IsImplemented)
            {
                settings.CodeId = "AISC360-16";
                SteelDesignStore.SaveSettings();
            }
            SelectCode(settings.CodeId);
            // An out-of-range stored connection index falls back to item 1. For example, 5 with
            // three items selects item 1, the same default that ReadPrefs and LoadOverride use.
            conn.SelectedIndex = settings.AngleConnection >= 0 && settings.AngleConnection < conn.Items.Count ? settings.AngleConnection : 1;
            leg.SelectedIndex = settings.ConnectedLeg == 1 ? 1 : 0;
            spacing.Text = Num(settings.ConnectorSpacing);
            snug.Checked = settings.SnugTight;
            slenderness.Checked = settings.CheckSlenderness;
            connType.SelectedIndex = settings.ConnType == "Bolted" ? 1 : settings.ConnType == "Welded" ? 2 : 0;
            connLeg.SelectedIndex = settings.ConnLeg == "Short" ? 2 : (settings.ConnLeg == "Long" ? 1 : 0);
            // A zero hole count, diameter or length is shown as an empty box rather than "0", so
            // an unset connection looks blank.
            connHoles.Text = settings.ConnHoles > 0 ? settings.ConnHoles.ToString(CultureInfo.InvariantCulture) : "";
            connDia.Text = settings.ConnHoleDia > 0 ? Num(settings.ConnHoleDia) : "";
            connLen.Text = settings.ConnLength > 0 ? Num(settings.ConnLength) : "";
            k22.Text = Num(settings.K22);
            k33.Text = Num(settings.K33);
            fullLb.Checked = settings.FullLengthLb;
            lb.Text = Num(settings.Lb);
            // Enabled is set explicitly because assigning Checked a value it already has raises no
            // CheckedChanged event, and the handlers wired in PrefRows would then leave the boxes
            // in the wrong state.
            lb.Enabled = !settings.FullLengthLb;
            calcCb.Checked = settings.CalculateCb;
            cb.Text = Num(settings.Cb);
            cb.Enabled = !settings.CalculateCb;
            checkDefl.Checked = settings.CheckDeflection;
            defl.Text = Num(settings.DeflectionLimit);
            target.Text = "1";
            sameGroup.Checked = true;
            webChord.Checked = true;
            if (role.Items.Count > 0) role.SelectedIndex = 0;
            LoadOverride();
        }

        /// <summary>
        /// The id match ignores case. If nothing matches, the first listed code is selected, and an
        /// empty list leaves no selection.
        /// </summary>
        private void SelectCode(string id)
        {
            for (int i = 0; i < code.Items.Count; i++)
            {
                if (!string.Equals(code.Items[i] as string, id, StringComparison.OrdinalIgnoreCase)) continue;
                code.SelectedIndex = i;
                return;
            }
            if (code.Items.Count > 0) code.SelectedIndex = 0;
        }

        /// <summary>
        /// This only updates the in-memory SteelDesignStore.Settings, and RunDesign saves them
        /// afterwards. Unparsable or non-positive entries fall back: K22, K33 and Cb become 1.0,
        /// the deflection limit becomes 360, and the other numbers become 0.
        /// </summary>
        private void ReadPrefs()
        {
            SteelDesignSettings settings = SteelDesignStore.Settings;
            settings.CodeId = code.SelectedItem as string ?? "AISC360-16";
            settings.K22 = Positive(k22.Text, 1.0);
            settings.K33 = Positive(k33.Text, 1.0);
            settings.FullLengthLb = fullLb.Checked;
            settings.Lb = NonNegative(lb.Text);
            settings.CalculateCb = calcCb.Checked;
            settings.Cb = Positive(cb.Text, 1.0);
            // Positive accepts values between 0 and 1, so Cb is clamped here. For example, "0.5"
            // parses to 0.5 and is raised to 1.0.
            if (settings.Cb < 1.0) settings.Cb = 1.0;
            settings.CheckDeflection = checkDefl.Checked;
            settings.DeflectionLimit = Positive(defl.Text, 360);
            settings.AngleConnection = conn.SelectedIndex < 0 ? 1 : conn.SelectedIndex;
            settings.ConnectedLeg = leg.SelectedIndex == 1 ? 1 : 0;
            settings.ConnectorSpacing = NonNegative(spacing.Text);
            settings.SnugTight = snug.Checked;
            settings.CheckSlenderness = slenderness.Checked;
            settings.ConnType = connType.SelectedIndex == 1 ? "Bolted" : (connType.SelectedIndex == 2 ? "Welded" : "");
            settings.ConnLeg = connLeg.SelectedIndex == 2 ? "Short" : (connLeg.SelectedIndex == 1 ? "Long" : "");
            // Math.Round uses round-half-to-even by default, so "2.5" holes becomes 2, "3.5"
            // becomes 4 and "2.6" becomes 3.
            settings.ConnHoles = (int)Math.Round(NonNegative(connHoles.Text));
            settings.ConnHoleDia = NonNegative(connDia.Text);
            settings.ConnLength = NonNegative(connLen.Text);
            // Any single connection entry marks the connection as present. For example, a hole
            // diameter alone with no type selected still gives HasConnection true.
            settings.HasConnection = settings.ConnType.Length > 0 || settings.ConnHoles > 0 || settings.ConnHoleDia > 0 || settings.ConnLength > 0;
        }

        /// <summary>
        /// When the frame has no override or a null entry, every check box is cleared, the text
        /// boxes are emptied and the combo boxes return to their defaults. Without that, the
        /// previous frame's values would stay visible. The role combo box keeps its last selection
        /// in that case.
        /// </summary>
        private void LoadOverride()
        {
            int frame = (int)frameNo.Value;
            SteelMemberOverride ov;
            if (!SteelDesignStore.Overrides.TryGetValue(frame, out ov) || ov == null)
            {
                useRole.Checked = useGroup.Checked = useK22.Checked = useK33.Checked = useLb.Checked = useAngle.Checked = useSpacing.Checked = useSnug.Checked = ovSnug.Checked = false;
                group.Text = ovK22.Text = ovK33.Text = ovLb.Text = ovSpacing.Text = "";
                if (ovConn.Items.Count > 1) ovConn.SelectedIndex = 1;
                if (ovLeg.Items.Count > 0) ovLeg.SelectedIndex = 0;
                return;
            }
            useRole.Checked = ov.HasRole;
            if (ov.HasRole) SelectRole(ov.Role);
            useGroup.Checked = ov.HasGroup;
            group.Text = ov.HasGroup ? (ov.Group ?? "") : "";
            useK22.Checked = ov.HasK22;
            ovK22.Text = ov.HasK22 ? Num(ov.K22) : "";
            useK33.Checked = ov.HasK33;
            ovK33.Text = ov.HasK33 ? Num(ov.K33) : "";
            useLb.Checked = ov.HasLb;
            ovLb.Text = ov.HasLb ? Num(ov.Lb) : "";
            useAngle.Checked = ov.HasAngle;
            // A stored connection index outside the list leaves ovConn's current selection
            // unchanged rather than throwing.
            if (ov.HasAngle && ov.AngleConnection >= 0 && ov.AngleConnection < ovConn.Items.Count) ovConn.SelectedIndex = ov.AngleConnection;
            if (ov.HasAngle) ovLeg.SelectedIndex = ov.ConnectedLeg == 1 ? 1 : 0;
            useSpacing.Checked = ov.HasSpacing;
            ovSpacing.Text = ov.HasSpacing ? Num(ov.ConnectorSpacing) : "";
            useSnug.Checked = ov.HasSnug;
            ovSnug.Checked = ov.HasSnug && ov.SnugTight;
        }

        /// <summary>
        /// The stored role is passed through SteelRoles.Canonical before the case-insensitive
        /// comparison. If no item matches, the previous selection stays.
        /// </summary>
        private void SelectRole(string id)
        {
            string canonical = SteelRoles.Canonical(id);
            for (int i = 0; i < role.Items.Count; i++)
            {
                if (!string.Equals(role.Items[i] as string, canonical, StringComparison.OrdinalIgnoreCase)) continue;
                role.SelectedIndex = i;
                return;
            }
        }

        /// <summary>
        /// This builds a fresh override from the ticked boxes only, so anything left unticked is
        /// dropped from the saved entry. A ticked K22, K33 or Lb whose text is blank, zero or
        /// unparsable is also dropped: for example, "0" gives K22 0, and HasK22 becomes false.
        /// </summary>
        private void SaveOverride()
        {
            int frame = (int)frameNo.Value;
            var ov = new SteelMemberOverride();
            // The role is taken only when a non-empty raw id is selected, so ticking the role box
            // with no selection adds nothing.
            if (useRole.Checked && role.SelectedItem is string roleId && roleId.Length > 0)
            {
                ov.HasRole = true; ov.Role = roleId;
            }
            if (useGroup.Checked) { ov.HasGroup = true; ov.Group = group.Text ?? ""; }
            if (useK22.Checked) { ov.K22 = Positive(ovK22.Text, 0); ov.HasK22 = ov.K22 > 0; }
            if (useK33.Checked) { ov.K33 = Positive(ovK33.Text, 0); ov.HasK33 = ov.K33 > 0; }
            if (useLb.Checked) { ov.Lb = NonNegative(ovLb.Text); ov.HasLb = ov.Lb > 0; }
            if (useAngle.Checked)
            {
                ov.HasAngle = true;
                ov.AngleConnection = ovConn.SelectedIndex < 0 ? 1 : ovConn.SelectedIndex;
                ov.ConnectedLeg = ovLeg.SelectedIndex == 1 ? 1 : 0;
            }
            if (useSpacing.Checked) { ov.HasSpacing = true; ov.ConnectorSpacing = NonNegative(ovSpacing.Text); }
            if (useSnug.Checked) { ov.HasSnug = true; ov.SnugTight = ovSnug.Checked; }
            // An override with no active field is removed instead of stored, so that frame reverts
            // to having no override entry. The result is saved immediately, and the banner is
            // refreshed.
            if (!ov.HasRole && !ov.HasGroup && !ov.HasK22 && !ov.HasK33 && !ov.HasLb && !ov.HasAngle && !ov.HasSpacing && !ov.HasSnug)
                SteelDesignStore.Overrides.Remove(frame);
            else SteelDesignStore.Overrides[frame] = ov;
            SteelDesignStore.SaveOverrides();
            status.Text = SteelDesignText.UseOverride;
            RefreshBanner();
        }

        /// <summary>
        /// This deletes the entry for the current frame and reloads the editors, which resets them
        /// to their blank defaults.
        /// </summary>
        private void ClearOverride()
        {
            SteelDesignStore.Overrides.Remove((int)frameNo.Value);
            SteelDesignStore.SaveOverrides();
            LoadOverride();
            status.Text = SteelDesignText.ClearOverride;
            RefreshBanner();
        }

        /// <summary>
        /// Only the first selected frame is used. It is clamped to the NumericUpDown range, so a
        /// frame 0 becomes 1, and setting Value triggers LoadOverride. An empty or null selection
        /// leaves the value unchanged.
        /// </summary>
        private void UseSelection()
        {
            IReadOnlyList<int> selected = api.GetSelectedFrames();
            if (selected != null && selected.Count > 0) frameNo.Value = Math.Min(frameNo.Maximum, Math.Max(frameNo.Minimum, selected[0]));
        }

        /// <summary>
        /// The controls are read into settings, and both settings and overrides are saved before
        /// the run starts. The banner and grid are refreshed only when the api returns a run
        /// result.
        /// </summary>
        private void RunDesign()
        {
            ReadPrefs();
            SteelDesignStore.SaveSettings();
            SteelDesignStore.SaveOverrides();
            SteelDesignRunInfo info = api.RunSteelDesign();
            if (info == null) status.Text = SteelDesignText.NoAnalysis;
            else
            {
                // A run that did not happen is reported as the unimplemented-code message only
                // when the analysis is current and the selected code lacks an implementation.
                // Otherwise it is reported as missing analysis. A completed run shows its own
                // message, with null shown as empty.
                if (!info.Ran && api.IsAnalysisCurrent && !DesignCodeCatalog.Get(SteelDesignStore.Settings.CodeId).IsImplemented) status.Text = SteelDesignText.CodeLaterMessage;
                else if (!info.Ran) status.Text = SteelDesignText.NoAnalysis;
                else status.Text = info.Message ?? "";
                RefreshBanner();
                FillGrid();
            }
        }

        /// <summary>
        /// The second argument false asks only for a preview, and its rows are listed in the
        /// details box.
        /// </summary>
        private void PreviewOpt()
        {
            SteelOptimizeInfo preview = api.OptimizeSections(ReadOptions(), false);
            ShowOptimize(preview, false);
        }

        /// <summary>
        /// The optimizer runs twice: first as a preview, to count changes for the confirmation
        /// prompt, and again with true to apply after the user says Yes. Answering No leaves the
        /// model and the status untouched.
        /// </summary>
        private void ApplyOpt()
        {
            SteelOptimizeInfo preview = api.OptimizeSections(ReadOptions(), false);
            // A null result, or a message with no changes and no rows, is handed to ShowOptimize
            // to report and stops here, without asking for confirmation.
            if (preview == null || (!string.IsNullOrEmpty(preview.Message) && preview.ChangeCount == 0 && (preview.Rows == null || preview.Rows.Count == 0)))
            {
                ShowOptimize(preview, false);
                return;
            }
            if (preview.ChangeCount <= 0)
            {
                ShowOptimize(preview, false);
                status.Text = SteelDesignText.NoChanges;
                return;
            }
            DialogResult confirm = MessageBox.Show(this, SteelDesignText.ConfirmApply(preview.ChangeCount), Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (confirm != DialogResult.Yes) return;
            SteelOptimizeInfo applied = api.OptimizeSections(ReadOptions(), true);
            ShowOptimize(applied, true);
            // With applied set to true, ShowOptimize does not write the status, so the applied
            // count and the undo flag are reported here. They are reported only when the api says
            // the changes were applied.
            if (applied != null && applied.Applied) status.Text = SteelDesignText.Applied(applied.ChangeCount, applied.UndoRecorded);
            RefreshBanner();
        }

        /// <summary>
        /// The exact message text "Design is not current." is matched literally and replaced by the
        /// localized NotCurrent status. A null result is reported the same way.
        /// </summary>
        private void ShowOptimize(SteelOptimizeInfo info, bool applied)
        {
            if (info == null) { status.Text = SteelDesignText.NotCurrent; return; }
            if (!applied && info.ChangeCount == 0 && (info.Message == "Design is not current." || info.Rows == null || info.Rows.Count == 0))
            {
                if (info.Message == "Design is not current.") { status.Text = SteelDesignText.NotCurrent; return; }
            }
            if (info.Message == "Design is not current.") { status.Text = SteelDesignText.NotCurrent; return; }
            var text = new StringBuilder();
            if (info.Rows != null)
            {
                // Only rows flagged WillChange are listed, with ratios fixed to three decimals in
                // the invariant culture. For example, frame 12 going from ratio 0.95 to 0.87
                // prints "12  A -> B  0.950 -> 0.870".
                foreach (SteelOptimizeChangeInfo row in info.Rows)
                {
                    if (row == null || !row.WillChange) continue;
                    text.Append(row.FrameIndex.ToString(CultureInfo.InvariantCulture));
                    text.Append("  ").Append(row.OldName).Append(" -> ").Append(row.NewName);
                    text.Append("  ").Append(row.OldRatio.ToString("0.000", CultureInfo.InvariantCulture));
                    text.Append(" -> ").Append(row.NewRatio.ToString("0.000", CultureInfo.InvariantCulture));
                    text.AppendLine();
                }
            }
            if (text.Length == 0) text.AppendLine(SteelDesignText.NoChanges);
            details.Text = text.ToString();
            // After a preview, the status shows the optimizer's message when any change is
            // counted, and NoChanges otherwise.
            if (!applied) status.Text = info.ChangeCount != 0 ? (info.Message ?? "") : SteelDesignText.NoChanges;
        }

        /// <summary>
        /// At most one rule is added. It is added only when some rule text is non-blank or some
        /// depth or thickness entry parses above zero, so an all-empty rule panel sends no rules. A
        /// target ratio that is blank or zero becomes 1.0.
        /// </summary>
        private SteelOptimizeOptions ReadOptions()
        {
            var options = new SteelOptimizeOptions();
            options.TargetRatio = Positive(target.Text, 1.0);
            options.SameSectionPerGroup = sameGroup.Checked;
            options.WebNotLargerThanChord = webChord.Checked;
            bool rule = !string.IsNullOrWhiteSpace(ruleRole.Text) || !string.IsNullOrWhiteSpace(ruleGroup.Text) || !string.IsNullOrWhiteSpace(families.Text) ||
                !string.IsNullOrWhiteSpace(custom.Text) || NonNegative(minDepth.Text) > 0 || NonNegative(maxDepth.Text) > 0 || NonNegative(minThk.Text) > 0;
            if (rule)
            {
                options.Rules.Add(new SteelOptimizeRuleInfo
                {
                    Role = ruleRole.Text ?? "",
                    Group = ruleGroup.Text ?? "",
                    Families = families.Text ?? "",
                    MinDepth = NonNegative(minDepth.Text),
                    MaxDepth = NonNegative(maxDepth.Text),
                    MinThickness = NonNegative(minThk.Text),
                    CustomList = custom.Text ?? "",
                });
            }
            return options;
        }

        private void RefreshBanner()
        {
            banner.Text = api.IsDesignCurrent ? SteelDesignText.ReadyBanner : SteelDesignText.StaleBanner;
        }

        /// <summary>
        /// The grid is always cleared first. When no run is stored, it stays empty, and the details
        /// box keeps its old text.
        /// </summary>
        private void FillGrid()
        {
            grid.Rows.Clear();
            if (SteelDesignStore.LastRun == null) return;
            foreach (SteelFrameResult r in SteelDesignStore.LastRun)
            {
                if (r == null) continue;
                // A result with no Design object is shown using the values of a new
                // SteelDesignResult, so the row still appears.
                SteelDesignResult d = r.Design ?? new SteelDesignResult();
                string st = SteelDesignText.Status(d.Status);
                if (d.DeflectionExceeded) st = st + " · " + SteelDesignText.DeflectionWord;
                // GovP is divided by 1000 and shown with two decimals in the current culture. For
                // example, -125000 shows as -125.00 with the compression word. The tension flag
                // takes precedence over the sign, and a GovP of exactly 0 without that flag gets
                // no suffix.
                string axial = (d.GovP / 1000.0).ToString("0.00", CultureInfo.CurrentCulture);
                if (d.GoverningAxialIsTension) axial = axial + " " + SteelDesignText.Tension;
                else if (d.GovP < 0) axial = axial + " " + SteelDesignText.Compression;
                int row = grid.Rows.Add(r.FrameIndex.ToString(CultureInfo.InvariantCulture), r.FrameName, r.SectionName,
                    SteelDesignText.RoleName(r.Role), r.Group, r.Source, st, d.Ratio.ToString("0.000", CultureInfo.CurrentCulture),
                    d.Clause, d.Combo, axial, PrettyInputs(r.InputSummary));
                // The result object is kept in the row's Tag, so that ShowRow can rebuild the
                // details without looking the frame up again.
                grid.Rows[row].Tag = r;
            }
            if (grid.Rows.Count > 0) grid.Rows[0].Selected = true;
            // ShowRow is also called directly, so the details reflect the new first row even if
            // selecting it raises no SelectionChanged event.
            ShowRow();
        }

        /// <summary>
        /// This works from the grid's current row rather than its selected rows. A row with no
        /// design result empties the details box.
        /// </summary>
        private void ShowRow()
        {
            if (grid.CurrentRow == null) return;
            SteelFrameResult r = grid.CurrentRow.Tag as SteelFrameResult;
            if (r == null || r.Design == null) { details.Text = ""; return; }
            var text = new StringBuilder();
            text.AppendLine(PrettyInputs(r.InputSummary));
            if (r.Design.DeflectionChecked)
                text.AppendLine(SteelDesignText.DeflectionLine(r.Design.DeflectionLoverDelta, r.Design.DeflectionExceeded));
            text.AppendLine(SteelDesignText.Limits);
            if (r.Design.Limits != null)
            {
                foreach (SteelLimitLine line in r.Design.Limits)
                {
                    if (line == null) continue;
                    text.Append(line.Clause).Append("  ");
                    text.Append(line.Ratio.ToString("0.000", CultureInfo.CurrentCulture));
                    // Demand and capacity use G6 in the invariant culture, so 12345.678 prints as
                    // 12345.7, while the ratio follows the current culture.
                    text.Append("  ").Append(line.Demand.ToString("G6", CultureInfo.InvariantCulture));
                    text.Append(" / ").Append(line.Capacity.ToString("G6", CultureInfo.InvariantCulture));
                    text.AppendLine();
                }
            }
            text.AppendLine(SteelDesignText.NoteHeading);
            if (r.Design.NoteKeys != null)
            {
                // Each stored note key is printed through SteelDesignText.Note rather than as the
                // raw key.
                foreach (string noteKey in r.Design.NoteKeys) text.AppendLine(SteelDesignText.Note(noteKey));
            }
            details.Text = text.ToString();
        }

        /// <summary>
        /// Item order matters here: index 1 is the default used by LoadPrefs, ReadPrefs,
        /// LoadOverride and SaveOverride when nothing valid is selected.
        /// </summary>
        private static void FillConnection(ComboBox box)
        {
            box.DropDownStyle = ComboBoxStyle.DropDownList; box.Width = 220;
            box.Items.Add(SteelDesignText.ConnPrincipal);
            box.Items.Add(SteelDesignText.ConnPlanar);
            box.Items.Add(SteelDesignText.ConnSpace);
        }

        /// <summary>
        /// Index 0 is the longer leg and index 1 the shorter, matching ConnectedLeg values 0 and 1.
        /// </summary>
        private static void FillLeg(ComboBox box)
        {
            box.DropDownStyle = ComboBoxStyle.DropDownList; box.Width = 140;
            box.Items.Add(SteelDesignText.LongerLeg);
            box.Items.Add(SteelDesignText.ShorterLeg);
        }

        /// <summary>
        /// The report is written from SteelDesignStore.LastRun, not from the grid. An empty or
        /// missing run reports NoReport without opening a dialog.
        /// </summary>
        private void ExportReport()
        {
            if (SteelDesignStore.LastRun == null || SteelDesignStore.LastRun.Count == 0)
            {
                status.Text = SteelDesignText.NoReport;
                return;
            }
            using (var dlg = new SaveFileDialog { Filter = "HTML (*.html)|*.html", FileName = "steel-design.html" })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                SteelDesignReport.Write(dlg.FileName, SteelDesignStore.LastRun);
                status.Text = SteelDesignText.ReportSaved;
            }
        }

        /// <summary>
        /// The export copies the grid as displayed: localized headers, translated roles and
        /// statuses, and culture-formatted numbers, in grid order. An empty grid still yields the
        /// header line.
        /// </summary>
        private void ExportCsv()
        {
            using (var dlg = new SaveFileDialog { Filter = "CSV|*.csv", FileName = "steel-design.csv" })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                var builder = new StringBuilder();
                for (int c = 0; c < grid.Columns.Count; c++)
                {
                    if (c > 0) builder.Append(',');
                    builder.Append(Csv(grid.Columns[c].HeaderText));
                }
                builder.AppendLine();
                foreach (DataGridViewRow row in grid.Rows)
                {
                    if (row.IsNewRow) continue;
                    for (int c = 0; c < grid.Columns.Count; c++)
                    {
                        if (c > 0) builder.Append(',');
                        object value = row.Cells[c].Value;
                        // Null cells are written as empty fields, and each value goes through Csv
                        // for quoting.
                        builder.Append(Csv(value == null ? "" : value.ToString()));
                    }
                    builder.AppendLine();
                }
                File.WriteAllText(dlg.FileName, builder.ToString(), Encoding.UTF8);
            }
        }

        /// <summary>
        /// The raw origin tokens ui, tag and default are swapped for their localized words, in that
        /// order. An empty or null summary gives an empty string.
        /// </summary>
        private static string PrettyInputs(string summary)
        {
            if (string.IsNullOrEmpty(summary)) return "";
            return summary.Replace("ui", SteelDesignText.Origin("ui")).Replace("tag", SteelDesignText.Origin("tag")).Replace("default", SteelDesignText.Origin("default"));
        }

        /// <summary>
        /// A field is quoted only when it contains a comma, a quote or a line break, and inner
        /// quotes are doubled. For example, a,"b" becomes "a,""b""".
        /// </summary>
        private static string Csv(string text)
        {
            if (text == null) return "";
            if (text.IndexOfAny(new[] { ',', '"', '\n', '\r' }) < 0) return text;
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// "G" gives the shortest general form in the current culture, so 1.0 shows as "1" and 0.5
        /// as "0.5" with a dot culture.
        /// </summary>
        private static string Num(double value) { return value.ToString("G", CultureInfo.CurrentCulture); }

        /// <summary>
        /// Any value that NonNegative turns into 0 takes the fallback. For example, "-2" and "0"
        /// both give 1.0 when the fallback is 1.0.
        /// </summary>
        private static double Positive(string text, double fallback)
        {
            double value = NonNegative(text);
            return value > 0 ? value : fallback;
        }

        /// <summary>
        /// Text that TryNum cannot parse, negative values and NaN all become 0, so callers never
        /// see a negative number.
        /// </summary>
        private static double NonNegative(string text)
        {
            double value;
            return SteelMemberInputs.TryNum(text, out value) && value >= 0 && !double.IsNaN(value) ? value : 0;
        }

        /// <summary>
        /// The Action is wrapped in a Click handler, so the parameterless methods above can serve
        /// as button handlers directly.
        /// </summary>
        private static Button Button(string text, Action click)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (a, b) => click();
            return button;
        }

        /// <summary>
        /// Each sidebar section is a fixed-width GroupBox with a top-down panel that does not wrap,
        /// so rows stack vertically in the order given.
        /// </summary>
        private static GroupBox Group(string title, Control[] rows)
        {
            var group = new GroupBox { Text = title, AutoSize = true, Width = 300, Padding = new Padding(8) };
            var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, Dock = DockStyle.Fill };
            foreach (Control row in rows) panel.Controls.Add(row);
            group.Controls.Add(panel);
            return group;
        }

        private static Control Labeled(string caption, Control editor)
        {
            var panel = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
            // The minimum label width of 110 lines up the editors of consecutive rows, whatever
            // the caption length.
            var label = new Label { Text = caption, AutoSize = true, Padding = new Padding(0, 6, 6, 0), MinimumSize = new Size(110, 0) };
            panel.Controls.Add(label);
            panel.Controls.Add(editor);
            return panel;
        }
    }
}
