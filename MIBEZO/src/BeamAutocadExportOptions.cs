/*
 * Holds the settings for the beam AutoCAD export and builds the modal two-tab WinForms dialog that
 * fills them in. Prompt creates the controls, shows the dialog and, on OK, copies the control
 * values into a new options object. While doing so it normalizes the layer names, fills blank text
 * fields with fixed defaults and takes project, beam and story names from the open file and the
 * beam designer form. PromptForProject runs Prompt and then asks for a save path if none was
 * chosen. The remaining private helpers derive suggested names and build a file name from them.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace MIBEZO
{
    public sealed class BeamAutocadExportOptions
    {
        /// <summary>
        /// Single source for the default section scale: used both as the property initializer and
        /// as the starting value of the dialog's scale spinner.
        /// </summary>
        public const double DefaultSectionScale = 4.0;

        /// <summary>
        /// Prompt only sets SectionScale, the thickness flags, units, layers, weight unit, steel
        /// grade, sheet number, save settings and the three names, so SheetGapM and the Draw* flags
        /// keep their initializer values in objects it returns.
        /// </summary>
        public double SectionScale { get; set; } = DefaultSectionScale;
        public double SheetGapM { get; set; } = 3.2;
        public bool IncludeGeneralNotes { get; set; } = true;
        public bool DrawElevation { get; set; } = true;
        public bool DrawSections { get; set; } = true;
        public bool DrawBarSchedule { get; set; } = true;
        public bool DrawStirrupSchedule { get; set; } = true;
        public bool DrawTitleBlock { get; set; } = true;
        public bool ThicknessLongitudinal { get; set; } = true;
        public bool ThicknessCrossSection { get; set; } = true;
        public bool ThicknessDetailing { get; set; } = true;
        public bool ThicknessScheduleTables { get; set; } = false;
        public BeamAutocadDrawingUnits DrawingUnits { get; set; } = BeamAutocadDrawingUnits.Meters;
        public BeamAutocadLayerNames Layers { get; set; } = BeamAutocadLayerNames.CreateDefault();
        public string SteelGrade { get; set; } = "B500B";
        public bool WeightUnitKg { get; set; } = true;
        public bool SaveDwg { get; set; }
        public string DwgPath { get; set; }
        public bool SaveAsDxf { get; set; }
        public string ProjectName { get; set; }
        public string StoryName { get; set; }
        public string BeamName { get; set; }
        public string SheetNumber { get; set; }

        /// <summary>
        /// Recomputed on every read from DrawingUnits through UnitScale: 1 for metres, 100 for
        /// centimetres, 1000 for millimetres.
        /// </summary>
        public double CadUnitScale => BeamAutocadLayerNames.UnitScale(DrawingUnits);

        public static BeamAutocadExportOptions CreateDefault()
        {
            return new BeamAutocadExportOptions();
        }

        /// <summary>
        /// Shows the dialog modally and returns a new options object on OK, or null on Cancel or
        /// close, so callers must test for null.
        /// </summary>
        public static BeamAutocadExportOptions Prompt(IWin32Window owner)
        {
            using (var dlg = new Form())
            {
                dlg.Text = UiLang.T("AutoCAD export", "تصدير أوتوكاد", "Экспорт в AutoCAD");
                dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.MinimizeBox = false;
                dlg.MaximizeBox = false;
                dlg.ShowInTaskbar = false;
                dlg.ClientSize = new System.Drawing.Size(520, 560);
                // The whole dialog is mirrored when the global language setting is 1; the other
                // values keep left-to-right layout.
                dlg.RightToLeft = Myglobals.TheLanguage == 1 ? RightToLeft.Yes : RightToLeft.No;

                var tabs = new TabControl
                {
                    Location = new System.Drawing.Point(8, 8),
                    Size = new System.Drawing.Size(504, 500)
                };
                var tabGeneral = new TabPage(UiLang.T("General", "عام", "Общее"));
                var tabLayers = new TabPage(UiLang.T("Layers", "الطبقات", "Слои"));
                tabs.TabPages.Add(tabGeneral);
                tabs.TabPages.Add(tabLayers);

                // y is a running vertical cursor on the General tab: each control is placed at the
                // current y, then y grows by a row gap, so inserting a control means adding its
                // own increment.
                int y = 12;

                var lblScale = new Label
                {
                    AutoSize = true,
                    Location = new System.Drawing.Point(12, y),
                    Text = UiLang.T("Section scale (default 4):", "مقياس المقطع (الافتراضي 4):", "Масштаб сечения (по умолчанию 4):")
                };
                y += 22;
                // The spinner limits input to 1 to 20 in steps of 0.5, and its starting value of 4
                // comes from DefaultSectionScale, which lies inside that range.
                var numScale = new NumericUpDown
                {
                    Location = new System.Drawing.Point(12, y),
                    Width = 100,
                    DecimalPlaces = 1,
                    Minimum = 1m,
                    Maximum = 20m,
                    Increment = 0.5m,
                    Value = (decimal)DefaultSectionScale
                };
                y += 30;

                var lblUnits = new Label
                {
                    AutoSize = true,
                    Location = new System.Drawing.Point(12, y),
                    Text = UiLang.T("Drawing units in AutoCAD:", "وحدات الرسم في أوتوكاد:", "Единицы чертежа в AutoCAD:")
                };
                y += 22;
                var cboUnits = new ComboBox
                {
                    Location = new System.Drawing.Point(12, y),
                    Width = 220,
                    DropDownStyle = ComboBoxStyle.DropDownList
                };
                cboUnits.Items.Add(UiLang.T("Meters (m)", "متر (m)", "Метры (m)"));
                cboUnits.Items.Add(UiLang.T("Centimeters (cm)", "سنتيمتر (cm)", "Сантиметры (cm)"));
                cboUnits.Items.Add(UiLang.T("Millimeters (mm)", "مليمتر (mm)", "Миллиметры (mm)"));
                // Item order is meaningful: index 0 is metres, 1 centimetres and 2 millimetres,
                // matching the mapping applied after OK, so reordering items requires changing
                // that mapping too.
                cboUnits.SelectedIndex = 0;
                y += 34;

                var chkNotes = new CheckBox
                {
                    AutoSize = true,
                    Location = new System.Drawing.Point(12, y),
                    Checked = true,
                    Text = UiLang.T("Include general notes", "تضمين الملاحظات العامة", "Включить общие указания")
                };
                y += 26;
                var chkThickLong = new CheckBox
                {
                    AutoSize = true,
                    Location = new System.Drawing.Point(12, y),
                    Checked = true,
                    MaximumSize = new System.Drawing.Size(460, 0),
                    Text = UiLang.T("Bar thickness on longitudinal elevation", "سماكة القضبان في المقطع الطولي", "Толщина стержней на продольном виде")
                };
                y += 24;
                var chkThickSection = new CheckBox
                {
                    AutoSize = true,
                    Location = new System.Drawing.Point(12, y),
                    Checked = true,
                    MaximumSize = new System.Drawing.Size(460, 0),
                    Text = UiLang.T("Bar thickness on cross-sections", "سماكة القضبان في المقطع العرضي", "Толщина стержней на поперечных сечениях")
                };
                y += 24;
                var chkThickStrip = new CheckBox
                {
                    AutoSize = true,
                    Location = new System.Drawing.Point(12, y),
                    Checked = true,
                    MaximumSize = new System.Drawing.Size(460, 0),
                    Text = UiLang.T("Bar thickness on detailing strip (unroll)", "سماكة القضبان في تفريد التسليح", "Толщина стержней на развёртке")
                };
                y += 24;
                var chkThickSched = new CheckBox
                {
                    AutoSize = true,
                    Location = new System.Drawing.Point(12, y),
                    Checked = false,
                    MaximumSize = new System.Drawing.Size(460, 0),
                    Text = UiLang.T("Bar thickness in quantity / schedule tables", "سماكة القضبان في جداول كميات التسليح", "Толщина стержней в таблицах количества")
                };
                y += 28;

                var chkKg = new CheckBox
                {
                    AutoSize = true,
                    Location = new System.Drawing.Point(12, y),
                    Checked = true,
                    Text = UiLang.T("Weights in kg (off = tonnes)", "الأوزان بالكيلوغرام (إيقاف = طن)", "Вес в кг (выкл. = тонны)")
                };
                y += 26;
                var lblSteel = new Label
                {
                    AutoSize = true,
                    Location = new System.Drawing.Point(12, y),
                    Text = UiLang.T("Steel grade:", "رتبة الفولاذ:", "Класс стали:")
                };
                // Placed at y - 2 beside its label so the text box lines up with the label on the
                // same row instead of taking a row of its own.
                var txtSteel = new TextBox { Location = new System.Drawing.Point(140, y - 2), Width = 120, Text = "B500B" };
                y += 28;
                var lblSheet = new Label
                {
                    AutoSize = true,
                    Location = new System.Drawing.Point(12, y),
                    Text = UiLang.T("Sheet no.:", "رقم الورقة:", "Лист №:")
                };
                var txtSheet = new TextBox { Location = new System.Drawing.Point(140, y - 2), Width = 120, Text = "S-01" };
                y += 28;

                var chkSave = new CheckBox
                {
                    AutoSize = true,
                    Location = new System.Drawing.Point(12, y),
                    Checked = false,
                    Text = UiLang.T("Save file after export", "حفظ الملف بعد التصدير", "Сохранить файл после экспорта")
                };
                y += 24;
                // Index 0 is DWG and index 1 is DXF; every format test in this class checks
                // SelectedIndex == 1 for DXF. The combo starts disabled until saving is turned on.
                var cboFormat = new ComboBox
                {
                    Location = new System.Drawing.Point(12, y),
                    Width = 100,
                    DropDownStyle = ComboBoxStyle.DropDownList,
                    Enabled = false
                };
                cboFormat.Items.Add("DWG");
                cboFormat.Items.Add("DXF");
                cboFormat.SelectedIndex = 0;

                var txtPath = new TextBox
                {
                    Location = new System.Drawing.Point(120, y),
                    Width = 260,
                    Enabled = false
                };
                var btnBrowse = new Button { Text = "…", Location = new System.Drawing.Point(388, y - 1), Width = 36, Enabled = false };

                // Keeps a typed path consistent with the chosen format: for example
                // "C:\out\B1.dwg" becomes "C:\out\B1.dxf" when DXF is picked. A blank path is left
                // alone, and if Path.ChangeExtension throws, the text stays as typed.
                Action syncPathExt = () =>
                {
                    if (string.IsNullOrWhiteSpace(txtPath.Text))
                        return;
                    string extNew = cboFormat.SelectedIndex == 1 ? ".dxf" : ".dwg";
                    try
                    {
                        txtPath.Text = Path.ChangeExtension(txtPath.Text, extNew);
                    }
                    catch
                    {
                    }
                };

                // The path box, browse button and format combo are enabled and disabled together,
                // following the save check box.
                chkSave.CheckedChanged += (s, e) =>
                {
                    bool en = chkSave.Checked;
                    txtPath.Enabled = en;
                    btnBrowse.Enabled = en;
                    cboFormat.Enabled = en;
                };
                cboFormat.SelectedIndexChanged += (s, e) => syncPathExt();
                // The file filter lists the current format first, and the suggested file name is
                // built from the beam and story names. The path is written before the combo is
                // changed, so the SelectedIndexChanged handler sees the new path. A chosen
                // extension other than .dxf or .dwg leaves the format unchanged.
                btnBrowse.Click += (s, e) =>
                {
                    using (var sfd = new SaveFileDialog())
                    {
                        bool dxf = cboFormat.SelectedIndex == 1;
                        sfd.Filter = dxf
                            ? "AutoCAD DXF (*.dxf)|*.dxf|AutoCAD DWG (*.dwg)|*.dwg"
                            : "AutoCAD DWG (*.dwg)|*.dwg|AutoCAD DXF (*.dxf)|*.dxf";
                        sfd.DefaultExt = dxf ? "dxf" : "dwg";
                        sfd.FileName = dxf ? SuggestDrawingFileName(owner, true) : SuggestDrawingFileName(owner, false);
                        if (sfd.ShowDialog(dlg) == DialogResult.OK)
                        {
                            txtPath.Text = sfd.FileName;
                            string ext = Path.GetExtension(sfd.FileName);
                            if (string.Equals(ext, ".dxf", StringComparison.OrdinalIgnoreCase)) cboFormat.SelectedIndex = 1;
                            else if (string.Equals(ext, ".dwg", StringComparison.OrdinalIgnoreCase)) cboFormat.SelectedIndex = 0;
                        }
                    }
                };

                tabGeneral.Controls.Add(lblScale);
                tabGeneral.Controls.Add(numScale);
                tabGeneral.Controls.Add(lblUnits);
                tabGeneral.Controls.Add(cboUnits);
                tabGeneral.Controls.Add(chkNotes);
                tabGeneral.Controls.Add(chkThickLong);
                tabGeneral.Controls.Add(chkThickSection);
                tabGeneral.Controls.Add(chkThickStrip);
                tabGeneral.Controls.Add(chkThickSched);
                tabGeneral.Controls.Add(chkKg);
                tabGeneral.Controls.Add(lblSteel);
                tabGeneral.Controls.Add(txtSteel);
                tabGeneral.Controls.Add(lblSheet);
                tabGeneral.Controls.Add(txtSheet);
                tabGeneral.Controls.Add(chkSave);
                tabGeneral.Controls.Add(cboFormat);
                tabGeneral.Controls.Add(txtPath);
                tabGeneral.Controls.Add(btnBrowse);

                // ── Layers tab (editable logical layer names) ──
                var ln = BeamAutocadLayerNames.CreateDefault();
                int ly = 10;
                // Adds one label and text box row to the Layers tab at the captured cursor ly and
                // advances it by 28. Each call therefore lands below the previous one. It returns
                // the text box so its text can be read back after OK; a null starting value shows
                // as empty.
                Func<string, string, string, string, TextBox> addLayerRow = (en, ar, ru, value) =>
                {
                    var l = new Label
                    {
                        AutoSize = true,
                        Location = new System.Drawing.Point(12, ly + 3),
                        MaximumSize = new System.Drawing.Size(180, 0),
                        Text = UiLang.T(en, ar, ru)
                    };
                    var t = new TextBox { Location = new System.Drawing.Point(200, ly), Width = 270, Text = value ?? "" };
                    tabLayers.Controls.Add(l);
                    tabLayers.Controls.Add(t);
                    ly += 28;
                    return t;
                };
                var txtLBorders = addLayerRow("Borders", "الحدود", "Границы", ln.Borders);
                var txtLLabels = addLayerRow("Labels", "التسميات", "Подписи", ln.Labels);
                var txtLDims = addLayerRow("Dimensions", "الأبعاد", "Размеры", ln.Dimensions);
                var txtLLong = addLayerRow("Longitudinal", "التسليح الطولي", "Продольная", ln.Longitudinal);
                var txtLLongStrip = addLayerRow("Longitudinal strip", "تفريد طولي", "Развёртка прод.", ln.LongitudinalStrip);
                var txtLShear = addLayerRow("Shear / stirrups", "الأساور / القص", "Хомуты", ln.Shear);
                var txtLShearZones = addLayerRow("Shear zones", "مناطق القص", "Зоны хомутов", ln.ShearZones);
                var txtLSec = addLayerRow("Sections", "المقاطع", "Сечения", ln.Sections);
                var txtLTitle = addLayerRow("Title block", "كتلة العنوان", "Штамп", ln.Title);
                var txtLNotes = addLayerRow("Notes", "الملاحظات", "Примечания", ln.Notes);
                var txtLPrefix = addLayerRow("Long-bar prefix", "بادئة قضبان طولية", "Префикс стержней", ln.LongBarPrefix);
                // Placed just under the last layer row, because ly already holds the position
                // after the final addLayerRow call.
                var btnResetLayers = new Button
                {
                    Text = UiLang.T("Reset defaults", "إعادة الافتراضي", "Сброс"),
                    Location = new System.Drawing.Point(200, ly + 4),
                    Width = 140
                };
                // Only puts the default names back into the text boxes; nothing is applied until
                // the dialog is accepted with OK.
                btnResetLayers.Click += (s, e) =>
                {
                    var d = BeamAutocadLayerNames.CreateDefault();
                    txtLBorders.Text = d.Borders; txtLLabels.Text = d.Labels; txtLDims.Text = d.Dimensions;
                    txtLLong.Text = d.Longitudinal; txtLLongStrip.Text = d.LongitudinalStrip; txtLShear.Text = d.Shear;
                    txtLShearZones.Text = d.ShearZones; txtLSec.Text = d.Sections; txtLTitle.Text = d.Title;
                    txtLNotes.Text = d.Notes; txtLPrefix.Text = d.LongBarPrefix;
                };
                tabLayers.Controls.Add(btnResetLayers);

                // Its DialogResult closes the dialog with OK when clicked; AcceptButton and
                // CancelButton below also bind Enter and Esc to the two buttons.
                var push = new Button
                {
                    Text = UiLang.Ok,
                    DialogResult = DialogResult.OK,
                    Location = new System.Drawing.Point(324, 518),
                    Width = 88
                };
                var cancel = new Button
                {
                    Text = UiLang.Cancel,
                    DialogResult = DialogResult.Cancel,
                    Location = new System.Drawing.Point(420, 518),
                    Width = 88
                };
                dlg.Controls.Add(tabs);
                dlg.Controls.Add(push);
                dlg.Controls.Add(cancel);
                dlg.AcceptButton = push;
                dlg.CancelButton = cancel;

                // Any result other than OK, including closing the window, discards every edit.
                if (dlg.ShowDialog(owner) != DialogResult.OK)
                    return null;

                // Turns the units combo index back into the enum: 1 gives Centimeters, 2
                // Millimeters, and 0 or anything else gives Meters.
                BeamAutocadDrawingUnits du = cboUnits.SelectedIndex == 1 ? BeamAutocadDrawingUnits.Centimeters
                    : cboUnits.SelectedIndex == 2 ? BeamAutocadDrawingUnits.Millimeters
                        : BeamAutocadDrawingUnits.Meters;
                bool saveAsDxf = cboFormat.SelectedIndex == 1;
                // The typed layer names go through Normalized, so blank entries revert to their
                // defaults and illegal characters become '_'. A blank steel grade or sheet number
                // falls back to the same literals the text boxes started with. DwgPath is null
                // whenever saving is off.
                var opts = new BeamAutocadExportOptions
                {
                    SectionScale = Math.Max(1.0, (double)numScale.Value),
                    IncludeGeneralNotes = chkNotes.Checked,
                    ThicknessLongitudinal = chkThickLong.Checked,
                    ThicknessCrossSection = chkThickSection.Checked,
                    ThicknessDetailing = chkThickStrip.Checked,
                    ThicknessScheduleTables = chkThickSched.Checked,
                    DrawingUnits = du,
                    Layers = new BeamAutocadLayerNames
                    {
                        Borders = txtLBorders.Text, Labels = txtLLabels.Text, Dimensions = txtLDims.Text,
                        Longitudinal = txtLLong.Text, LongitudinalStrip = txtLLongStrip.Text, Shear = txtLShear.Text,
                        ShearZones = txtLShearZones.Text, Sections = txtLSec.Text, Title = txtLTitle.Text,
                        Notes = txtLNotes.Text, LongBarPrefix = txtLPrefix.Text
                    }.Normalized(),
                    WeightUnitKg = chkKg.Checked,
                    SteelGrade = string.IsNullOrWhiteSpace(txtSteel.Text) ? "B500B" : txtSteel.Text.Trim(),
                    SheetNumber = string.IsNullOrWhiteSpace(txtSheet.Text) ? "S-01" : txtSheet.Text.Trim(),
                    SaveDwg = chkSave.Checked,
                    SaveAsDxf = saveAsDxf,
                    DwgPath = chkSave.Checked ? txtPath.Text.Trim() : null,
                    ProjectName = SuggestProjectName(),
                    BeamName = SuggestBeamName(owner),
                    StoryName = SuggestStoryName(owner)
                };
                // Makes sure a save request always has a usable path. A blank path becomes the
                // suggested file name in the user's Personal folder, for example "B1_Ground.dxf".
                // A DXF save whose path lacks .dxf gets its extension changed, so
                // "C:\out\plan.dwg" becomes "C:\out\plan.dxf". A DWG save whose path ends in .dxf
                // is left as is.
                if (opts.SaveDwg && string.IsNullOrWhiteSpace(opts.DwgPath))
                    opts.DwgPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                        SuggestDrawingFileName(owner, opts.SaveAsDxf));
                else if (opts.SaveDwg && opts.SaveAsDxf && opts.DwgPath != null &&
                         !opts.DwgPath.EndsWith(".dxf", StringComparison.OrdinalIgnoreCase))
                    opts.DwgPath = Path.ChangeExtension(opts.DwgPath, ".dxf");
                return opts;
            }
        }

        /// <summary>
        /// Page setup dialog, then ask where to save the batch AutoCAD file (DXF by default).
        /// </summary>
        public static BeamAutocadExportOptions PromptForProject(IWin32Window owner)
        {
            // The one-argument overload asks for the batch file with DXF as the preferred format.
            return PromptForProject(owner, preferDxf: true);
        }

        public static BeamAutocadExportOptions PromptForProject(IWin32Window owner, bool preferDxf)
        {
            var opts = Prompt(owner);
            if (opts == null)
                return null;

            // Prompt already fills a blank path when saving is on, so this branch runs when the
            // user left saving off; the batch export then still gets a target file.
            if (!opts.SaveDwg || string.IsNullOrWhiteSpace(opts.DwgPath))
            {
                using (var sfd = new SaveFileDialog())
                {
                    sfd.Filter = preferDxf
                        ? "AutoCAD DXF (*.dxf)|*.dxf|AutoCAD DWG (*.dwg)|*.dwg"
                        : "AutoCAD DWG (*.dwg)|*.dwg|AutoCAD DXF (*.dxf)|*.dxf";
                    sfd.DefaultExt = preferDxf ? "dxf" : "dwg";
                    string proj = SuggestProjectName();
                    if (string.IsNullOrWhiteSpace(proj))
                        proj = "AMS_Beams";
                    // Suggested name is the project file's base name plus "_Beams". For example,
                    // an open file "Tower.ams" gives "Tower_Beams.dxf"; with no file the fallback
                    // gives "AMS_Beams_Beams.dxf".
                    sfd.FileName = proj + "_Beams." + (preferDxf ? "dxf" : "dwg");
                    // Cancelling here also throws away the settings from Prompt: the caller gets
                    // null, exactly as if the first dialog had been cancelled.
                    if (sfd.ShowDialog(owner) != DialogResult.OK)
                        return null;
                    opts.SaveDwg = true;
                    opts.DwgPath = sfd.FileName;
                    // A .dxf extension always means DXF. When DXF is preferred, any extension
                    // other than .dwg also means DXF. For example, "out.txt" is saved as DXF and
                    // renamed to "out.dxf" below.
                    opts.SaveAsDxf = string.Equals(Path.GetExtension(sfd.FileName), ".dxf", StringComparison.OrdinalIgnoreCase)
                        || (preferDxf && !string.Equals(Path.GetExtension(sfd.FileName), ".dwg", StringComparison.OrdinalIgnoreCase));
                    if (opts.SaveAsDxf && !opts.DwgPath.EndsWith(".dxf", StringComparison.OrdinalIgnoreCase))
                        opts.DwgPath = Path.ChangeExtension(opts.DwgPath, ".dxf");
                }
            }
            else
            {
                // Keeps Prompt's format choice but also switches to DXF when the path ends in
                // .dxf; this branch never turns DXF off.
                opts.SaveAsDxf = opts.SaveAsDxf
                    || string.Equals(Path.GetExtension(opts.DwgPath), ".dxf", StringComparison.OrdinalIgnoreCase);
            }

            return opts;
        }

        /// <summary>
        /// Returns the open file's name without folder or extension, or an empty string when no
        /// file name is set or reading it throws.
        /// </summary>
        private static string SuggestProjectName()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(Myglobals.TheFileName))
                    return Path.GetFileNameWithoutExtension(Myglobals.TheFileName);
            }
            catch
            {
            }

            return "";
        }

        /// <summary>
        /// Uses the owner when it is the beam designer, otherwise the session's designer if TryGet
        /// finds one, and returns an empty string when neither exists.
        /// </summary>
        private static string SuggestBeamName(IWin32Window owner)
        {
            BeamDesignerForm designer = owner as BeamDesignerForm;
            if (designer == null)
                BeamDesignerSession.TryGet(out designer);
            return designer != null ? designer.SelectedBeamDisplayName : "";
        }

        /// <summary>
        /// Finds the designer the same way as SuggestBeamName, reads its selected
        /// SelectedJaezForDesign index and resolves the story from the matching JaezElement entry
        /// of the first open MainForm. A missing designer or main form, an index below 1, or any
        /// exception gives an empty string.
        /// </summary>
        private static string SuggestStoryName(IWin32Window owner)
        {
            try
            {
                BeamDesignerForm designer = owner as BeamDesignerForm;
                if (designer == null)
                    BeamDesignerSession.TryGet(out designer);
                if (designer == null)
                    return "";
                int jaezIdx = designer.SelectedJaezForDesign;
                MainForm main = null;
                // Takes the first MainForm found among the application's open forms; foreach
                // leaves main null when none is open.
                foreach (Form f in Application.OpenForms)
                {
                    main = f as MainForm;
                    if (main != null)
                        break;
                }
                if (main == null || jaezIdx < 1)
                    return "";
                return ProjectBarScheduleBuilder.TryResolveStoryName(main.JaezElement[jaezIdx]);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Builds "beam_story.ext", or "beam.ext" when there is no story. A blank beam name becomes
        /// "Beam". For example, beam "B1" on story "Ground" with dxf true gives "B1_Ground.dxf",
        /// and beam "B1/2" with no story gives "B1_2.dwg".
        /// </summary>
        private static string SuggestDrawingFileName(IWin32Window owner, bool dxf)
        {
            string beam = SuggestBeamName(owner);
            string story = SuggestStoryName(owner);
            if (string.IsNullOrWhiteSpace(beam))
                beam = "Beam";
            string tokenBeam = SanitizeFileToken(beam);
            string tokenStory = SanitizeFileToken(story);
            string ext = dxf ? ".dxf" : ".dwg";
            if (!string.IsNullOrEmpty(tokenStory))
                return tokenBeam + "_" + tokenStory + ext;
            return tokenBeam + ext;
        }

        /// <summary>
        /// Replaces every character that Path.GetInvalidFileNameChars reports with '_' and trims
        /// the result; a blank input returns an empty string, so the story part is dropped.
        /// </summary>
        private static string SanitizeFileToken(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return "";
            foreach (char ch in Path.GetInvalidFileNameChars())
                s = s.Replace(ch, '_');
            return s.Trim();
        }
    }
}
