/*
 * Builds the main window's menu bar. Every command is a closure that opens a dialog or window,
 * arms a draw tool or changes the model, and the same method starts the add-in host that fills the
 * Add-Ins menu. Captions go through Caption, which stores a caption function per item in
 * menuCaptions and applies it at once. ApplyMenuCaptions replays that list after a language
 * change, whether the change comes from Tools > Language or from the add-in API. Dialog commands
 * go through ShowMenuDialog, which refreshes the explorer and views afterwards. Draw commands
 * first call LeaveDrawTools, so that only one tool is ever armed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Classes.PlanView;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// The main menu bar (File, Edit, View, Define, Draw, Select, Assign, Analyze, Design, Tools,
    /// Add-Ins, Help), the add-in host behind the Add-Ins menu and the start-up licence notice.
    /// Every caption is kept with the function that gives it in the current language, so the
    /// menus follow a language change.
    /// </summary>
    public partial class MainForm
    {
        /// <summary>
        /// Built by InitializeMainMenu and null until then, which is why ApplyMenuCaptions checks
        /// it before setting right-to-left.
        /// </summary>
        MenuStrip mainMenuStrip;
        /// <summary>Loads the add-ins from the Plugins folder and owns the add-in API.</summary>
        AddInManager addInManager;
        /// <summary>Menu items with the function that gives their caption in the current language.</summary>
        readonly List<KeyValuePair<ToolStripItem, Func<string>>> menuCaptions = new List<KeyValuePair<ToolStripItem, Func<string>>>();
        /// <summary>
        /// Created together in BuildToolsMenu with fixed captions, each in its own language. They
        /// are never passed to Caption, so ApplyMenuCaptions only ticks the one that matches the
        /// current language and never relabels them.
        /// </summary>
        ToolStripMenuItem languageEnglishItem, languageArabicItem, languageRussianItem;

        /// <summary>
        /// Builds the menu bar, docks it at the top as the window's MainMenuStrip and starts the
        /// add-in host. Called once from the constructor after InitializeMainWindow.
        /// </summary>
        void InitializeMainMenu()
        {
            // Layout is suspended while the twelve top menus are added and docked. It resumes with
            // an immediate layout pass once the strip is in the form's controls.
            SuspendLayout();
            mainMenuStrip = new MenuStrip { Name = "mainMenuStrip", Dock = DockStyle.Top };

            // The order of these Add calls is the order of the menus on the bar, left to right, or
            // right to left when ApplyMenuCaptions mirrors the strip for Arabic.
            mainMenuStrip.Items.Add(BuildFileMenu());
            mainMenuStrip.Items.Add(BuildEditMenu());
            mainMenuStrip.Items.Add(BuildViewMenu());
            mainMenuStrip.Items.Add(BuildDefineMenu());
            mainMenuStrip.Items.Add(BuildDrawMenu());
            mainMenuStrip.Items.Add(BuildSelectMenu());
            mainMenuStrip.Items.Add(BuildAssignMenu());
            mainMenuStrip.Items.Add(BuildAnalyzeMenu());
            mainMenuStrip.Items.Add(BuildDesignMenu());
            mainMenuStrip.Items.Add(BuildToolsMenu());
            // The Add-Ins item is not built here like the others. It only gets its caption, and
            // RefreshAddInsMenu fills its drop-down after the add-ins load.
            Caption(addInsMenu, "Add-Ins", "الإضافات", "Надстройки");
            mainMenuStrip.Items.Add(addInsMenu);
            mainMenuStrip.Items.Add(BuildHelpMenu());

            // Setting MainMenuStrip makes this strip the form's primary menu, the one the Alt key
            // and MDI menu merging use.
            MainMenuStrip = mainMenuStrip;
            // Added last, so it docks above the quick toolbar.
            Controls.Add(mainMenuStrip);
            ResumeLayout(true);

            // Add-in host: load the add-ins and list them in the Add-Ins menu.
            addInManager = new AddInManager(this);
            // The handler is attached before LoadAllAddIns runs, so a change raised while loading
            // already reaches the menu through OnAddInsChanged.
            addInManager.AddInsChanged += OnAddInsChanged;
            // The API reports a language change (it polls Myglobals.TheLanguage); the manager then
            // re-reads the add-ins' display names and raises AddInsChanged.
            addInManager.Api.LanguageChanged += (s, e) => ApplyMenuCaptions();
            // The add-ins load here, after the menu bar is laid out, so an add-in that touches the
            // window finds the menus in place.
            addInManager.LoadAllAddIns();
            // The menu is also filled once explicitly after loading, so it is complete even if no
            // change event was raised.
            RefreshAddInsMenu();
            FormClosing += (s, e) =>
            {
                // A handler that ran earlier may have cancelled the close. The add-ins are shut
                // down only when the window really closes and a manager exists.
                if (!e.Cancel && addInManager != null) addInManager.ShutdownAll();
            };
            // Called last, once every menu and the three language items exist, so all captions,
            // the right-to-left setting and the language ticks match the current language.
            ApplyMenuCaptions();
        }

        /// <summary>
        /// Rebuilds the Add-Ins menu from the add-in manager: one command per loaded add-in, then
        /// reload, the add-in report and the plugins folder.
        /// </summary>
        public void RefreshAddInsMenu()
        {
            // With no Add-Ins menu there is nothing to fill. Clearing before populating keeps
            // repeated calls, such as the one after each language change, from stacking duplicate
            // items.
            if (addInsMenu == null) return;
            addInsMenu.DropDownItems.Clear();
            // With no manager yet, the menu is left empty rather than half built.
            if (addInManager == null) return;
            AddInMenuBuilder.Populate(addInsMenu, addInManager);
            // The plugins-folder item is added after everything Populate puts in, so it is always
            // the last entry. Its Tag is the string "AddIn", and its caption is taken once from
            // PluginsFolderText for each rebuild.
            var folder = new ToolStripMenuItem(AddInMenuBuilder.PluginsFolderText) { Tag = "AddIn", Image = MenuIconFactory.Get(MenuIconKind.Folder, 16) };
            folder.Click += (s, e) => addInManager.OpenPluginsFolder();
            addInsMenu.DropDownItems.Add(folder);
        }

        void OnAddInsChanged()
        {
            // The event may arrive off the UI thread, which the next check handles. Once the
            // window is disposed, the event is ignored.
            if (IsDisposed) return;
            // Off the UI thread, the rebuild is queued with BeginInvoke and this call returns at
            // once. BeginInvoke needs a window handle, so without one the rebuild runs directly on
            // the calling thread.
            if (IsHandleCreated && InvokeRequired)
            {
                BeginInvoke(new Action(RefreshAddInsMenu));
                return;
            }
            RefreshAddInsMenu();
        }

        /// <summary>
        /// The first-run licence choice (free / trial / activate), shown when the window first
        /// shows; never in a headless run.
        /// </summary>
        void ShowStartupLicenceNotice()
        {
            if (Program.HeadlessAnalyze) return;
            StartupTrialDialog.ShowIfNeeded();
        }

        // ---- Captions ----

        void Caption(ToolStripItem item, string en, string ar, string ru)
        {
            // The three strings are captured in the closure, and UiLang.T picks among them again
            // each time the caption is applied.
            Caption(item, () => UiLang.T(en, ar, ru));
        }

        void Caption(ToolStripItem item, Func<string> caption)
        {
            // The pair is kept for ApplyMenuCaptions, and the caption is also evaluated now, so
            // the item has text before any language change. Each call adds an entry, so an item
            // captioned twice is set twice on every relabel.
            menuCaptions.Add(new KeyValuePair<ToolStripItem, Func<string>>(item, caption));
            item.Text = caption();
        }

        /// <summary>Sets every menu caption in the current language.</summary>
        void ApplyMenuCaptions()
        {
            // Each caption function is evaluated afresh. This is how items whose text comes from
            // CableUi or AddInMenuBuilder properties follow the language as well.
            foreach (var pair in menuCaptions)
                pair.Key.Text = pair.Value();
            // Only Arabic mirrors the menu bar. English and Russian lay it out left to right.
            if (mainMenuStrip != null)
                mainMenuStrip.RightToLeft = Myglobals.TheLanguage == Myglobals.Language.Arabic ? RightToLeft.Yes : RightToLeft.No;
            // The three language items are created together in BuildToolsMenu, so checking one of
            // them for null covers all three.
            if (languageEnglishItem != null)
            {
                languageEnglishItem.Checked = Myglobals.TheLanguage == Myglobals.Language.English;
                languageArabicItem.Checked = Myglobals.TheLanguage == Myglobals.Language.Arabic;
                languageRussianItem.Checked = Myglobals.TheLanguage == Myglobals.Language.Russian;
            }
        }

        // ---- Item helpers ----

        ToolStripMenuItem Command(string en, string ar, string ru, MenuIconKind icon, Action run)
        {
            // The string overload wraps the three captions in a UiLang.T closure and passes it to
            // the function overload, which builds the item.
            return Command(() => UiLang.T(en, ar, ru), icon, run);
        }

        ToolStripMenuItem Command(Func<string> caption, MenuIconKind icon, Action run)
        {
            // Every menu icon is requested at size 16 from MenuIconFactory, the same size the
            // plugins-folder item uses.
            var item = new ToolStripMenuItem { Image = MenuIconFactory.Get(icon, 16) };
            Caption(item, caption);
            // The click handler ignores the sender and the arguments and just runs the action, so
            // any method group or lambda can serve as a command.
            item.Click += (s, e) => run();
            return item;
        }

        ToolStripMenuItem TopMenu(ToolStripMenuItem root, string en, string ar, string ru, params ToolStripItem[] items)
        {
            // A null root gets a new item. Define passes its existing item instead, so that item
            // keeps its place in the form and its field reference.
            if (root == null) root = new ToolStripMenuItem();
            Caption(root, en, ar, ru);
            // AddRange puts the items into this drop-down. Separator() makes a new instance on
            // each call, because a ToolStripItem can belong to only one owner at a time.
            root.DropDownItems.AddRange(items);
            return root;
        }

        ToolStripMenuItem SubMenu(string en, string ar, string ru, MenuIconKind icon, params ToolStripItem[] items)
        {
            // A submenu is built like a TopMenu, captioned and filled the same way, and then gets
            // an icon.
            var root = TopMenu(null, en, ar, ru, items);
            root.Image = MenuIconFactory.Get(icon, 16);
            return root;
        }

        static ToolStripSeparator Separator()
        {
            return new ToolStripSeparator();
        }

        /// <summary>
        /// Shows a dialog modally, then refreshes the project explorer (a dialog may define or
        /// delete what it lists), the selection summary and the views.
        /// </summary>
        void ShowMenuDialog(Func<Form> create)
        {
            // The form is created only when the command runs, and it is disposed as soon as the
            // modal dialog closes.
            using (Form form = create())
                form.ShowDialog(this);
            // This runs after OK and after Cancel alike, because whatever the dialog did before
            // closing is already in the model.
            RefreshExplorerAndViews();
        }

        /// <summary>Shows a window modeless (one per key), owned by this window.</summary>
        void ShowMenuWindow(string key, Func<Form> create)
        {
            // No refresh callback is passed here. The pile foundation commands call
            // ShowOwnedModelessForm directly when they need one.
            ShowOwnedModelessForm(key, create, null);
        }

        /// <summary>Leaves every draw tool (the cable and link tools and copy / paste too) before another one is armed.</summary>
        void LeaveDrawTools()
        {
            // Each pending tool is cancelled or disarmed in turn, the trim and extend factors are
            // set to zero, and only then is the select tool activated. Whatever is armed next
            // therefore starts from the plain select state.
            PlanUnderlayCalibrator.Cancel();
            // The underlay placement is cancelled only while it is active, whereas the calibrator
            // is cancelled every time.
            if (PlanUnderlayPlace.Active) PlanUnderlayPlace.Cancel();
            // Clearing this flag drops a pending Zoom Window, so a rubber-band zoom doesn't stay
            // armed under a new tool.
            zoomWindowArmed = false;
            CableDrawController.Disarm();
            LinkDrawController.Disarm();
            // Both factors are set to zero in one chained assignment, which ends any trim or
            // extend pick that ArmTrimExtendTool started.
            Myglobals.ToTrimFactor = Myglobals.ToExtendFactor = 0;
            StructuralCopyPaste.Cancel();
            ActivateSelectTool();
        }

        void ArmMenuDrawTool(GlDrawTool tool)
        {
            // Leaving first means that a cable, link, copy or paste tool armed before is gone, and
            // the GL tool is the only one armed afterwards.
            LeaveDrawTools();
            ArmGlDrawTool(tool);
        }

        void ArmGraphicDrawKind(SheetPaperDrawKind kind)
        {
            LeaveDrawTools();
            // Only Text needs a GL tool as well. The other graphic kinds are set by
            // SetGraphicDrawKind alone, after LeaveDrawTools has activated the select tool.
            if (kind == SheetPaperDrawKind.Text) ArmGlDrawTool(GlDrawTool.GraphicText);
            SetGraphicDrawKind(kind);
        }

        // ---- File ----

        ToolStripMenuItem BuildFileMenu()
        {
            // Import and Export are built first and placed in the File list below, between
            // separators.
            var import = SubMenu("Import", "استيراد", "Импорт", MenuIconKind.FileImport,
                Command("IFC File...", "ملف IFC...", "Файл IFC...", MenuIconKind.ImportIfc, ImportIfcFile),
                Command("DXF File...", "ملف DXF...", "Файл DXF...", MenuIconKind.ImportDxf, ImportDxfFile));
            var export = SubMenu("Export", "تصدير", "Экспорт", MenuIconKind.FileExport,
                Command("IFC File...", "ملف IFC...", "Файл IFC...", MenuIconKind.ExportIfc, () => ExportIfcFile()),
                Command("IFC Architectural File...", "ملف IFC معماري...", "Архитектурный файл IFC...", MenuIconKind.ExportIfc, ExportIfcArchitecturalFile),
                Command("IFC File with Reinforcement...", "ملف IFC مع التسليح...", "Файл IFC с армированием...", MenuIconKind.ExportIfc, ExportIfcRebarFile),
                Command("DXF File...", "ملف DXF...", "Файл DXF...", MenuIconKind.ExportDxf, DXFExport.Export),
                Command("ETABS .e2k Text File...", "ملف ETABS النصي ‎.e2k...", "Текстовый файл ETABS .e2k...", MenuIconKind.ExportE2k, () => E2kExporter.ExportWithDialog(this)),
                Command("CSV File...", "ملف CSV...", "Файл CSV...", MenuIconKind.ExportCsv, ExportCsvFile),
                Separator(),
                Command("Draw in AutoCAD...", "الرسم في AutoCAD...", "Чертить в AutoCAD...", MenuIconKind.DrawInAutocad, () => ShowMenuDialog(() => new AutocadExportForm())),
                Command("Create Model in ETABS", "إنشاء النموذج في ETABS", "Создать модель в ETABS", MenuIconKind.CreateInEtabs, CreateModelInEtabs));
            // New and Close both call MakeNewFile, with 0 and 1. Save and Save As both call
            // SaveReal, with 0 and 1. Exit closes the form, which runs the FormClosing handler
            // that shuts the add-ins down.
            return TopMenu(null, "File", "ملف", "Файл",
                Command("New", "جديد", "Новый", MenuIconKind.New, () => MakeNewFile(0)),
                Command("Open...", "فتح...", "Открыть...", MenuIconKind.Open, () => OpenProjectFile(0, null)),
                Command("Save", "حفظ", "Сохранить", MenuIconKind.Save, () => SaveReal(0)),
                Command("Save As...", "حفظ باسم...", "Сохранить как...", MenuIconKind.SaveAs, () => SaveReal(1)),
                Command("Close", "إغلاق", "Закрыть", MenuIconKind.Close, () => MakeNewFile(1)),
                Separator(),
                import,
                export,
                Separator(),
                Command("Exit", "خروج", "Выход", MenuIconKind.Exit, Close));
        }

        static LanguageSettings CurrentLanguageSettings()
        {
            // A new settings object that carries just the current language code, built for each
            // import or export.
            return new LanguageSettings { LanguageCode = Myglobals.TheLanguage };
        }

        /// <summary>File > Import > IFC: the importer offers to save the current project first.</summary>
        void ImportIfcFile()
        {
            string path;
            // The file dialog is disposed before the import starts, and only the chosen path is
            // kept. Cancelling returns with the model untouched.
            using (var dlg = new OpenFileDialog())
            {
                dlg.Filter = "IFC files (*.ifc)|*.ifc|All files (*.*)|*.*";
                dlg.Title = UiLang.T("Import IFC File", "استيراد ملف IFC", "Импорт файла IFC");
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                path = dlg.FileName;
            }
            // A null result and a failed result are treated alike: nothing after the import runs,
            // and the ID values and the undo history stay as they were.
            ImportResult result = new IFCImporter(this, CurrentLanguageSettings(), new ImportOptions()).Import(path);
            if (result == null || !result.IsSuccess) return;
            // After a successful import, the ID values are reset through SetIDValues and
            // SetIDValuesE, and the undo history is cleared. No undo step from before the import
            // remains, and then the explorer and the views refresh.
            SetIDValues();
            SetIDValuesE();
            ResetUndoHistory();
            RefreshExplorerAndViews();
        }

        /// <summary>File > Import > DXF: the drawing's lines, circles and ellipses become graphic objects on the plan level or the elevation shown.</summary>
        void ImportDxfFile()
        {
            string path, error;
            using (var dlg = new OpenFileDialog())
            {
                dlg.Filter = "DXF files (*.dxf)|*.dxf|All files (*.*)|*.*";
                dlg.Title = UiLang.T("Import DXF File", "استيراد ملف DXF", "Импорт файла DXF");
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                path = dlg.FileName;
            }
            // Read errors come back as text through ImportDxf and are shown in the current
            // language. A successful import has already redrawn the view.
            if (!ImportDxf(path, out error))
                UiLang.MsgError("The DXF file could not be read:\n" + error, "تعذرت قراءة ملف DXF:\n" + error, "Не удалось прочитать файл DXF:\n" + error);
        }

        /// <summary>
        /// Reads the whole file before anything is added, so a malformed file (or one without an
        /// ENTITIES section) adds nothing and comes back as false with the reason.
        /// </summary>
        public bool ImportDxf(string path, out string error)
        {
            var cad = new CADImage();
            // Only format, overflow, IO and access exceptions are caught and turned into false
            // with their message. Any other exception goes on to the caller.
            try { cad.LoadFromFile(path); }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is IOException || ex is UnauthorizedAccessException)
            {
                error = ex.Message;
                return false;
            }
            // A null FEntities means the file had no entity section. Nothing is inserted, and none
            // of the Cad globals is changed.
            if (cad.FEntities == null) { error = "No ENTITIES section."; return false; }
            // With an elevation shown the drawing goes on it (DXF x along its grid line, y as height), otherwise on the plan.
            Myglobals.CadLevelorElevation = DocumentViewService.IsActiveElevView() ? 2 : 1;
            // Both the story and the elevation are recorded, whichever target was chosen above.
            Myglobals.CadAtLevel = Myglobals.SelectedStory;
            Myglobals.CadAtElevation = Myglobals.Selectedelev;
            // The ellipse and elliptic-arc settings are set to 1 before every insert instead of
            // being left as they were.
            Myglobals.CadElimentEllipse = 1;
            Myglobals.CadElimentArcEllipse = 1;
            cad.InsertValues();
            // The file counts as changed, and the view redraws, only after InsertValues has run.
            // Error is null on this path.
            Myglobals.TheFileIsChanged = 1;
            RefreshView();
            error = null;
            return true;
        }

        /// <summary>File > Export > IFC: the structural model with the current IFC export choices (or those <paramref name="choices"/> gives; null: cancelled).</summary>
        void ExportIfcFile(Func<ExportOptions> choices = null)
        {
            // The licence check comes first, so a blocked export never asks for choices or opens a
            // file dialog.
            if (!License.CanSaveOrExport()) { License.ShowExportBlocked(this); return; }
            // With no argument, the structural legacy flags are used. A caller whose function
            // returns null cancels here, before any file dialog.
            ExportOptions options = choices == null ? ExportOptions.FromLegacyFlags(IFCExportMode.Structural) : choices();
            if (options == null) return;
            string path;
            using (var dlg = new SaveFileDialog())
            {
                dlg.Filter = "IFC files (*.ifc)|*.ifc|All files (*.*)|*.*";
                dlg.DefaultExt = "ifc";
                dlg.AddExtension = true;
                dlg.OverwritePrompt = true;
                dlg.Title = UiLang.T("Export IFC File", "تصدير ملف IFC", "Экспорт файла IFC");
                // For example, an open project named Tower, with any extension, suggests
                // Tower.ifc. With no file name, the dialog starts empty.
                if (!string.IsNullOrEmpty(Myglobals.TheFileName))
                    dlg.FileName = Path.GetFileNameWithoutExtension(Myglobals.TheFileName) + ".ifc";
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                path = dlg.FileName;
            }
            // Only success is reported. A failed or null result returns without a message.
            ExportResult result = new IFCExporter(this, CurrentLanguageSettings(), options).Export(path);
            if (result != null && result.IsSuccess)
                UiLang.MsgInfo("The IFC file was written:\n" + path, "تم حفظ ملف IFC:\n" + path, "Файл IFC записан:\n" + path);
        }

        /// <summary>File > Export > CSV: the whole model in one sectioned CSV file.</summary>
        void ExportCsvFile()
        {
            // The same licence check as the IFC export, made before the dialog opens.
            if (!License.CanSaveOrExport()) { License.ShowExportBlocked(this); return; }
            using (var dlg = new SaveFileDialog())
            {
                dlg.Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
                dlg.DefaultExt = "csv";
                dlg.AddExtension = true;
                dlg.OverwritePrompt = true;
                dlg.Title = UiLang.T("Export CSV File", "تصدير ملف CSV", "Экспорт файла CSV");
                if (!string.IsNullOrEmpty(Myglobals.TheFileName))
                    dlg.FileName = Path.GetFileNameWithoutExtension(Myglobals.TheFileName) + ".csv";
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                // The file is written inside the dialog's using block and only after OK. There is
                // no success message, unlike the IFC export.
                CSVClass.SaveCSV(dlg.FileName);
            }
        }

        /// <summary>File > Export > Create Model in ETABS (through the ETABS API).</summary>
        async void CreateModelInEtabs()
        {
            // The method is async void, so the menu click returns at the first await while the
            // model is being built. The licence check runs before that.
            if (!License.CanSaveOrExport()) { License.ShowExportBlocked(this); return; }
            await new ETABSAPI().ETABSRun();
        }

        // ---- Edit ----

        ToolStripMenuItem BuildEditMenu()
        {
            // Ctrl+Z / Ctrl+Y stay with the views and the sheet editor, which handle them
            // themselves, so the items carry no shortcut keys.
            return TopMenu(null, "Edit", "تحرير", "Правка",
                Command("Undo", "تراجع", "Отменить", MenuIconKind.Undo, UndoType),
                Command("Redo", "إعادة", "Повторить", MenuIconKind.Redo, RedoType),
                Separator(),
                Command("Copy", "نسخ", "Копировать", MenuIconKind.Copy, StructuralCopyPaste.BeginCopy),
                Command("Paste", "لصق", "Вставить", MenuIconKind.Paste, StructuralCopyPaste.BeginPaste),
                Command("Move", "تحريك", "Переместить", MenuIconKind.Move, ArmMoveTool),
                Command("Rotate", "تدوير", "Повернуть", MenuIconKind.Rotate, RotateCommand),
                Command("Mirror", "عكس", "Зеркально", MenuIconKind.Mirror, MirrorCommand),
                Command("Scale", "تحجيم", "Масштаб", MenuIconKind.Scale, ScaleCommand),
                Command("Replicate", "تكرار", "Размножить", MenuIconKind.Replicate, ReplicateCommand),
                Command("Save Block", "حفظ كتلة", "Сохранить блок", MenuIconKind.SaveBlock, SaveBlockCommand),
                Command("Insert Block", "إدراج كتلة", "Вставить блок", MenuIconKind.InsertBlock, InsertBlockCommand),
                Command("Delete", "حذف", "Удалить", MenuIconKind.Delete, DeleteSelectedMembers),
                Separator(),
                Command("Trim", "قص", "Обрезать", MenuIconKind.Trim, () => ArmTrimExtendTool(true)),
                Command("Extend", "تمديد", "Удлинить", MenuIconKind.Extend, () => ArmTrimExtendTool(false)),
                Command("Divide Frames...", "تقسيم الإطارات...", "Разделить стержни...", MenuIconKind.DivideFrames, DivideFramesCommand),
                Command("Divide Shells by Beams", "تقسيم القشريات بالجوائز", "Разделить оболочки балками", MenuIconKind.DivideShells, DivideShellsByBeamsCommand),
                Command("Round Joint Coordinates...", "تقريب إحداثيات العقد...", "Округлить координаты узлов...", MenuIconKind.MoveJoints, RoundJointsCommand),
                Command("Assign to Group", "إسناد إلى مجموعة", "Добавить в группу", MenuIconKind.AssignToGroup, () => GroupCommand(true)),
                Command("Remove from Group", "إزالة من المجموعة", "Удалить из группы", MenuIconKind.GroupDefinition, () => GroupCommand(false)));
        }

        /// <summary>Edit > Delete: everything selected and visible in the active context.</summary>
        void DeleteSelectedMembers()
        {
            // The delete runs through Form1Modules. The selection list is refilled before the
            // redraw, so it no longer lists deleted members.
            new Form1Modules().DeleteMembers();
            FillSellectedList();
            RefreshView();
        }

        // ---- View ----

        ToolStripMenuItem BuildViewMenu()
        {
            // Each toggle keeps its flag getter in Tag, and the handler below ticks the items from
            // those getters whenever the submenu opens.
            var extruded = SubMenu("Extruded View", "عرض مجسم", "Объёмный вид", MenuIconKind.ExtrudedView,
                ExtrudedToggle("Frames", "الإطارات", "Стержни", MenuIconKind.ExtrudedFrames, () => Myglobals.ExtrudedFrame, v => Myglobals.ExtrudedFrame = v),
                ExtrudedToggle("Shells", "القشريات", "Оболочки", MenuIconKind.ExtrudedShells, () => Myglobals.ExtrudedShell, v => Myglobals.ExtrudedShell = v),
                ExtrudedToggle("Architectural Walls", "الجدران المعمارية", "Архитектурные стены", MenuIconKind.ExtrudedArchWall, () => Myglobals.ExtrudedArchWall, v => Myglobals.ExtrudedArchWall = v),
                ExtrudedToggle("Roofs", "الأسقف المائلة", "Кровли", MenuIconKind.ExtrudedRoof, () => Myglobals.ExtrudedRoof, v => Myglobals.ExtrudedRoof = v),
                ExtrudedToggle("Stairs", "الأدراج", "Лестницы", MenuIconKind.ExtrudedStairs, () => Myglobals.ExtrudedStair, v => Myglobals.ExtrudedStair = v));

            extruded.DropDownOpening += (s, e) =>
            {
                foreach (ToolStripItem i in extruded.DropDownItems)
                {
                    // The as-cast skips any item that has no getter in Tag, so this submenu,
                    // unlike ViewFlagsMenu, accepts other kinds of item.
                    var get = i.Tag as Func<int>;
                    if (get != null) ((ToolStripMenuItem)i).Checked = get() == 1;
                }
            };

            // The toggle does nothing until the quick toolbar has been created.
            var toolbar = Command("Quick Toolbar", "شريط الأدوات السريع", "Панель быстрого доступа", MenuIconKind.Toolbars,
                () => { if (toolStripQuick != null) toolStripQuick.Visible = !toolStripQuick.Visible; });

            // Story Up and Story Down step by +1 and -1 through StepPlanStory, which ignores a
            // step past the first or the last story.
            var view = TopMenu(null, "View", "عرض", "Вид",
                Command("Set Plan View...", "تحديد مستوى العرض...", "Выбрать план...", MenuIconKind.PlanView, () => ShowMenuDialog(() => new SelectPlanForm())),
                Command("Story Up", "الطابق الأعلى", "Этаж выше", MenuIconKind.StoryUp, () => StepPlanStory(1)),
                Command("Story Down", "الطابق الأدنى", "Этаж ниже", MenuIconKind.StoryDown, () => StepPlanStory(-1)),
                Separator(),
                Command("New Plan View", "عرض مسقط جديد", "Новый вид плана", MenuIconKind.NewPlanView, () => OpenDocumentView(ViewKind.Plan)),
                Command("New Elevation View", "عرض واجهة جديد", "Новый вид фасада", MenuIconKind.NewElevationView, () => OpenDocumentView(ViewKind.Elev)),
                Command("New 3D View", "عرض ثلاثي الأبعاد جديد", "Новый 3D-вид", MenuIconKind.New3DView, () => OpenDocumentView(ViewKind.View3D)),
                Command("Rendered 3D View", "عرض ثلاثي الأبعاد مُظلَّل", "3D-вид с визуализацией", MenuIconKind.Rendered3DView, () => ActivateOrOpenView3DRendered()),
                Command("New Sheet...", "لوحة رسم جديدة...", "Новый лист...", MenuIconKind.NewSheet, NewDrawingSheet),
                Separator(),
                Command("Fit to Model", "ملاءمة النموذج", "Показать модель целиком", MenuIconKind.Fit, FitToModel),
                Command("Zoom Window", "تكبير بنافذة", "Увеличить рамкой", MenuIconKind.RubberBandZoom, ArmZoomWindow),
                Command("Zoom In", "تكبير", "Увеличить", MenuIconKind.ZoomIn, () => ZoomStep3D(true)),
                Command("Zoom Out", "تصغير", "Уменьшить", MenuIconKind.ZoomOut, () => ZoomStep3D(false)),
                Separator(),
                Command("Show Selected Only", "إظهار المحدد فقط", "Показать только выбранное", MenuIconKind.ShowSelectedOnly, showselectedonly),
                Command("Hide Selected", "إخفاء المحدد", "Скрыть выбранное", MenuIconKind.HideSelected, makeSelectedObjectInvisible),
                Command("Show All", "إظهار الكل", "Показать всё", MenuIconKind.ShowAllObjects, showAllObjects),
                Command("Invert Visibility", "عكس الإظهار", "Инвертировать видимость", MenuIconKind.InvertVisibility, invertVisibility),
                Separator(),
                extruded,
                TransparencyMenu(),
                WallCornersMenu(),
                Separator(),
                Command("Plan Underlay...", "خلفية المسقط...", "Подложка плана...", MenuIconKind.Viewport, ShowPlanUnderlayImages),
                Command("Plan Underlay Properties...", "خصائص خلفية المسقط...", "Свойства подложки плана...", MenuIconKind.ViewOptions, ShowPlanUnderlayProperties),
                Command("Plan Underlay Property Window", "نافذة خصائص خلفية المسقط", "Окно свойств подложки плана", MenuIconKind.ViewOptions, ShowPlanUnderlayPropertyWindow),
                Command("Plan Underlay Scale from Two Points", "مقياس خلفية المسقط من نقطتين", "Масштаб подложки по двум точкам", MenuIconKind.Measure, ArmPlanUnderlayScale),
                Separator(),
                toolbar);
            // The Project Explorer item is added only if the explorer exists when View is built,
            // and it goes after the quick toolbar item.
            if (projectExplorer != null)
                view.DropDownItems.Add(Command("Project Explorer", "مستكشف المشروع", "Обозреватель проекта", MenuIconKind.ProjectExplorer,
                    () => projectExplorer.Visible = !projectExplorer.Visible));
            // The quick-toolbar tick is recomputed from the toolbar's visibility each time View
            // opens, and it shows off while no toolbar exists.
            view.DropDownOpening += (s, e) => toolbar.Checked = toolStripQuick != null && toolStripQuick.Visible;
            return view;
        }

        ToolStripMenuItem ExtrudedToggle(string en, string ar, string ru, MenuIconKind icon, Func<int> get, Action<int> set)
        {
            // The flip matches the transparency toggles: 1 becomes 0, and anything else becomes 1.
            // The new flags are remembered before the redraw.
            var item = Command(en, ar, ru, icon, () =>
            {
                set(get() == 1 ? 0 : 1);
                RememberExtrudedDisplayFlags();
                RefreshView();
            });
            // The View menu ticks the item from the flag when the submenu opens.
            item.Tag = get;
            return item;
        }

        /// <summary>Shows the story above (+1) or below (-1) the shown one in the plan view.</summary>
        void StepPlanStory(int step)
        {
            // For example, on story 1, Story Down gives 0 and returns with no effect. On the top
            // story, AllLevels, Story Up gives AllLevels + 1 and also returns.
            int story = Myglobals.SelectedStory + step;
            if (story < 1 || story > DROWcls.AllLevels) return;
            ActivateOrShowPlanStory(story);
        }

        /// <summary>View > New Sheet: a new drawing sheet, opened in its own tab.</summary>
        void NewDrawingSheet()
        {
            using (var d = new NewSheetForm(null))
            {
                // Cancel, or OK without a resulting sheet, adds nothing and marks nothing as
                // changed.
                if (d.ShowDialog(this) != DialogResult.OK || d.ResultSheet == null) return;
                // The sheet is stored, the file is marked as changed and the store raises its
                // change, all before the new tab is opened by the sheet's Id.
                DrawingSheetStore.Sheets.Add(d.ResultSheet);
                Myglobals.TheFileIsChanged = 1;
                DrawingSheetStore.RaiseChanged();
                OpenSheetDocument(d.ResultSheet.Id);
            }
        }

        // ---- Define ----

        ToolStripMenuItem BuildDefineMenu()
        {
            // Define reuses an existing item, so its old drop-down items are cleared before
            // TopMenu adds the new ones. Without this step, a second build would list every
            // command twice.
            defineToolStripMenuItem.DropDownItems.Clear();
            return TopMenu(defineToolStripMenuItem, "Define", "تعريف", "Определить",
                Command("Materials...", "المواد...", "Материалы...", MenuIconKind.Material, () => ShowDefineList(CreateDefineList("materials"))),
                Command("Frame Sections...", "مقاطع الإطار...", "Сечения рам...", MenuIconKind.FrameSection, () => ShowDefineList(CreateDefineList("frameSections"))),
                Command("Slab Sections...", "مقاطع البلاطات...", "Сечения плит...", MenuIconKind.Slab, () => ShowDefineList(CreateDefineList("slabSections"))),
                Command("Wall Sections...", "مقاطع الجدران...", "Сечения стен...", MenuIconKind.WallSection, () => ShowDefineList(CreateDefineList("wallSections"))),
                Command("Stair Sections...", "مقاطع الأدراج...", "Сечения лестниц...", MenuIconKind.StairSection, () => ShowDefineList(CreateDefineList("stairSections"))),
                Command("Section Designer", "مصمم المقاطع", "Конструктор сечений", MenuIconKind.SectionDesigner, () => OpenDocumentView(ViewKind.SectionDesigner)),
                Command("Door Types...", "أنواع الأبواب...", "Типы дверей...", MenuIconKind.Door, () => ShowMenuDialog(() => new ArchDoorTypesForm(0))),
                Command("Roof Sections...", "مقاطع الأسقف المائلة...", "Сечения кровель...", MenuIconKind.RoofSection, () => ShowMenuDialog(() => new RoofSectionForm())),
                Command("Footing Sections...", "مقاطع القواعد...", "Сечения фундаментов...", MenuIconKind.FootingSection, () => ShowMenuDialog(() => new FootingPropertiesForm())),
                Command("Pile Foundation Properties...", "خصائص الأساسات الخازوقية...", "Свойства свайных фундаментов...", MenuIconKind.PileProperties,
                    () => ShowOwnedModelessForm("PileFoundationPropertiesForm", () => new PileFoundationPropertiesForm(), RefreshPilePropertyGrid)),
                Command("Pier Labels...", "تعريفات الركائز...", "Метки пилонов...", MenuIconKind.WallSection, () => ShowMenuDialog(() => new PierDefinitionForm())),
                Separator(),
                Command("Point Springs...", "النوابض النقطية...", "Точечные пружины...", MenuIconKind.PointSpringDef, () => ShowDefineList(CreateDefineList("pointSprings"))),
                Command("Line Springs...", "النوابض الخطية...", "Линейные пружины...", MenuIconKind.LineSprings, () => ShowDefineList(CreateDefineList("lineSprings"))),
                Command("Area Spring Properties...", "خصائص النوابض المساحية...", "Свойства поверхностных пружин...", MenuIconKind.SpringProperties, () => ShowMenuDialog(() => new AreaSpringPropertiesForm())),
                Command("Link Properties...", "خصائص الوصلات...", "Свойства связей...", MenuIconKind.DrawLink, () => { ShowMenuDialog(() => new LinkPropertiesForm()); RefreshLinkPropertyGrid(); }),
                Command(() => CableUi.TxtCableDefs, MenuIconKind.DrawCable, ShowCableProperties),
                Command("Frame Hinge Properties...", "خصائص المفاصل اللدنة للإطارات...", "Свойства пластических шарниров...", MenuIconKind.PushOver, () => ShowMenuDialog(() => new FrameHingePropertiesForm())),
                Command("PushOver Options...", "خيارات PushOver...", "Параметры PushOver...", MenuIconKind.PushOver, ShowPushOverOptions),
                Separator(),
                Command("Load Patterns...", "نماذج الحمولات...", "Виды нагрузок...", MenuIconKind.LoadPatterns, () => ShowDefineList(CreateDefineList("loadPatterns"))),
                Command("Load Cases...", "حالات التحميل...", "Случаи нагружения...", MenuIconKind.LoadCases, () => ShowMenuDialog(() => new DefineLoadCasesPropertiesForm())),
                Command("Load Combinations...", "تركيبات الأحمال...", "Комбинации нагрузок...", MenuIconKind.LoadCombinations, () => ShowDefineList(CreateDefineList("loadCombos"))),
                Command("Mass Source...", "مصدر الكتلة...", "Источник массы...", MenuIconKind.MassSource, () => ShowDefineList(CreateDefineList("massSources"))),
                Command("Response Spectrum Functions...", "دوال طيف الاستجابة...", "Функции спектра ответа...", MenuIconKind.ResponseSpectrum, () => ShowMenuDialog(() => new DefineRsponseSpectrumFunctionForm())),
                Command("Time History Functions...", "دوال السجل الزمني...", "Функции временных историй...", MenuIconKind.ResponseSpectrum, () => ShowMenuDialog(() => new TimeHistoryFunctionsForm())),
                Command("Spectra of Time Histories...", "أطياف السجلات الزمنية...", "Спектры временных историй...", MenuIconKind.ResponseSpectrum, () => { TimeHistory.BeginEdit(); ShowMenuDialog(() => new TimeHistorySpectrumForm()); }),
                Command("User Seismic Loads...", "أحمال زلزالية يحددها المستخدم...", "Пользовательские сейсмические нагрузки...", MenuIconKind.Load, ShowUserSeismicLoads),
                Command("Footing Settlement...", "هبوط القواعد...", "Осадка фундаментов...", MenuIconKind.FootingSettlement, () => ShowMenuDialog(() => new FootingSettlementAnalysisForm())),
                Separator(),
                Command("Groups...", "المجموعات...", "Группы...", MenuIconKind.GroupDefinition, () => ShowMenuDialog(() => new Define_Groups())),
                Command("Add Story...", "إضافة طابق...", "Добавить этаж...", MenuIconKind.AddStory, AddStoryCommand),
                Command("Grid Systems...", "أنظمة الشبكة...", "Системы сеток...", MenuIconKind.GridSystems, () => ShowMenuDialog(() => new GridSystemsForm())),
                Command("Reference Planes...", "المستويات المرجعية...", "Опорные плоскости...", MenuIconKind.Elevation, () => ShowMenuDialog(() => new LevelsForm())),
                Command("Textures...", "القوام...", "Текстуры...", MenuIconKind.Texture, () => ShowMenuDialog(() => new TexturesForm())));
        }

        /// <summary>
        /// Define > User Seismic Loads: the loads of the selected seismic load pattern, or of the
        /// first seismic pattern when none is selected.
        /// </summary>
        void ShowUserSeismicLoads()
        {
            // The current selection is kept only if it is an index from 1 to Number whose pattern
            // has the Type "Seismic". Otherwise a seismic pattern is searched for.
            if (Loads.Selected < 1 || Loads.Selected > Loads.Number || LoadsStoreAccess.EnsureLoadPattern(Loads.Selected).Type != "Seismic")
            {
                Loads.Selected = 0;
                // The search runs from the last pattern down and overwrites Selected at each
                // seismic pattern, so it ends on the lowest index. For example, with 1 Dead, 2
                // Seismic and 3 Seismic, it picks 3 and then 2, and 2 stays.
                for (int i = Loads.Number; i >= 1; i--)
                    if (LoadsStoreAccess.EnsureLoadPattern(i).Type == "Seismic") Loads.Selected = i;
            }
            // Zero here means the model has no seismic pattern at all.
            if (Loads.Selected == 0)
            {
                UiLang.MsgInfo("Define a seismic load pattern first.", "عرّف نموذج حمولة زلزالية أولاً.", "Сначала определите сейсмический вид нагрузки.");
                return;
            }
            // The dialog edits the pattern's draft loads; opened from the menu, OK here commits
            // them and makes the pattern a User Loads pattern, so the analysis applies them.
            StructuralLoadPattern lp = LoadsStoreAccess.EnsureLoadPattern(Loads.Selected);
            // The story count bounds the copy in both directions, from committed to draft and
            // back.
            int n = StructuralModelAnalysisBridge.GetStoryNumbers();
            // The drafts are seeded from the committed loads and eccentricity before the dialog
            // opens, so the form starts from what the pattern holds now.
            CopyUserLoads(lp.UserLoads, lp.DraftUserLoads, n);
            lp.DraftAsce.Ecc[1] = lp.Asce.Ecc[1];
            using (var form = new UserSeismicLoadForm())
            {
                // Cancel leaves the committed values as they were, because the dialog has only
                // touched the drafts.
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    CopyUserLoads(lp.DraftUserLoads, lp.UserLoads, n);
                    lp.Asce.Ecc[1] = lp.DraftAsce.Ecc[1];
                    lp.Asce.Dir[0] = lp.DraftAsce.Dir[0];
                    // One chained assignment writes ReqCode 4 into both the committed settings and
                    // the draft settings.
                    lp.Asce.ReqCode = lp.DraftAsce.ReqCode = 4;
                    lp.AutoLateral = "User Loads";
                    // The load store is marked dirty as well as the file, so both record that the
                    // pattern changed.
                    LoadsStoreAccess.MarkDirty();
                    Myglobals.TheFileIsChanged = 1;
                }
            }
            // The list and the view refresh after OK and after Cancel alike.
            FillSellectedList();
            RefreshView();
        }

        /// <summary>Copies the story loads 1..stories and the Applied flag of a pattern's user loads.</summary>
        static void CopyUserLoads(StructuralQuakeUserLoads from, StructuralQuakeUserLoads to, int stories)
        {
            // Stories run from 1 to the given count inclusive, so both objects' arrays need at
            // least that count plus one entries, and index 0 is never copied. For example, 3
            // stories copy indices 1, 2 and 3.
            for (int s = 1; s <= stories; s++)
            {
                to.FSDiaph[s] = from.FSDiaph[s];
                to.FSX[s] = from.FSX[s];
                to.FSY[s] = from.FSY[s];
                to.FSMz[s] = from.FSMz[s];
                to.FSNx[s] = from.FSNx[s];
                to.FSNy[s] = from.FSNy[s];
            }
            to.Applied = from.Applied;
        }

        // ---- Draw ----

        ToolStripMenuItem BuildDrawMenu()
        {
            // The graphic kinds have their own submenu, which goes last in Draw after the
            // draw-on-all-stories command.
            var graphics = SubMenu("Graphics", "الرسومات", "Графика", MenuIconKind.DrawGraphical,
                Command("Line", "خط", "Линия", MenuIconKind.DrawLine, () => ArmGraphicDrawKind(SheetPaperDrawKind.Line)),
                Command("Polyline", "خط متعدد", "Полилиния", MenuIconKind.DrawPolyLine, () => ArmGraphicDrawKind(SheetPaperDrawKind.Polyline)),
                Command("Circle", "دائرة", "Окружность", MenuIconKind.DrawCircle, () => ArmGraphicDrawKind(SheetPaperDrawKind.Circle)),
                Command("Arc", "قوس", "Дуга", MenuIconKind.DrawArc, () => ArmGraphicDrawKind(SheetPaperDrawKind.Arc)),
                Command("Rectangle", "مستطيل", "Прямоугольник", MenuIconKind.DrawRectGraphic, () => ArmGraphicDrawKind(SheetPaperDrawKind.Rectangle)),
                Command("Polygon", "مضلع", "Многоугольник", MenuIconKind.DrawPolygon, () => ArmGraphicDrawKind(SheetPaperDrawKind.Polygon)),
                Command("Text", "نص", "Текст", MenuIconKind.DrawText, () => ArmGraphicDrawKind(SheetPaperDrawKind.Text)),
                Command("Dimension", "بُعد", "Размер", MenuIconKind.DrawDimension, () => ArmGraphicDrawKind(SheetPaperDrawKind.Dimension)));

            // The door, window, opening, slab-opening and wall-opening commands call
            // LeaveDrawTools first and then set their Myglobals mode, so that mode is the only
            // thing pending. Roof opens its property window after arming, and the pile command
            // sets placement active after its GL tool is armed.
            return TopMenu(null, "Draw", "رسم", "Рисование",
                Command("Draw Beam/Column", "رسم جائز/عمود", "Нарисовать балку/колонну", MenuIconKind.DrawBeamColumn, () => ArmMenuDrawTool(GlDrawTool.BeamFrame)),
                Command("Quick Draw Columns", "رسم سريع للأعمدة", "Быстрое рисование колонн", MenuIconKind.QuickDrawColumns, () => ArmMenuDrawTool(GlDrawTool.QuickColumn)),
                Command("Draw Floor/Wall", "رسم بلاطة/جدار", "Нарисовать плиту/стену", MenuIconKind.DrawFloorWall, () => ArmMenuDrawTool(GlDrawTool.ShellPolygon)),
                Command("Quick Draw Floor", "رسم سريع للبلاطة", "Быстрое рисование плиты", MenuIconKind.QuickDrawAreaPoint, () => ArmMenuDrawTool(GlDrawTool.ShellAtPoint)),
                Command("Draw Walls (Plan)", "رسم الجدران (مسقط)", "Нарисовать стены (план)", MenuIconKind.DrawWallsPlan, () => ArmMenuDrawTool(GlDrawTool.ShearWall)),
                Separator(),
                Command("Draw Architectural Wall", "رسم جدار معماري", "Нарисовать архитектурную стену", MenuIconKind.DrawArchWall, () => ArmMenuDrawTool(GlDrawTool.ArchWall)),
                Command("Draw Door", "رسم باب", "Нарисовать дверь", MenuIconKind.DrawDoor, () => { LeaveDrawTools(); Myglobals.DrawArchDoorMode = (int)DoorDrawMode.PickType; }),
                Command("Draw Window", "رسم نافذة", "Нарисовать окно", MenuIconKind.DrawWindow, () => { LeaveDrawTools(); Myglobals.DrawArchWindowMode = (int)WindowDrawMode.PickType; }),
                Command("Draw Opening", "رسم فتحة", "Нарисовать проём", MenuIconKind.DrawOpening, () => { LeaveDrawTools(); Myglobals.DrawArchOpeningMode = (int)OpeningDrawMode.PickType; }),
                Command("Draw Stairs", "رسم درج", "Нарисовать лестницу", MenuIconKind.DrawStairs, () => ArmMenuDrawTool(GlDrawTool.Stair)),
                Command("Draw Roof", "رسم سقف مائل", "Нарисовать кровлю", MenuIconKind.DrawRoof, () => { ArmMenuDrawTool(GlDrawTool.Roof); ShowRoofDrawProperties(); }),
                Command("Draw Railing", "رسم درابزين", "Нарисовать ограждение", MenuIconKind.Railing, () => ArmMenuDrawTool(GlDrawTool.Railing)),
                Separator(),
                Command("Draw Slab Opening", "رسم فتحة بلاطة", "Нарисовать проём в плите", MenuIconKind.DrawSlabOpening, () => { LeaveDrawTools(); Myglobals.DrawSlabOpeningMode = 1; }),
                Command("Draw Shear Wall Opening", "رسم فتحة جدار قص", "Нарисовать проём в стене", MenuIconKind.DrawShearWallOpening, () => { LeaveDrawTools(); Myglobals.DrawWallOpeningMode = 1; }),
                Command("Draw Link", "رسم وصلة", "Нарисовать связь", MenuIconKind.DrawLink, () => { LeaveDrawTools(); LinkDrawController.Arm(); }),
                Command(() => CableUi.TxtDrawCable, MenuIconKind.DrawCable, () => { LeaveDrawTools(); CableDrawController.Arm(); }),
                Command("Draw Pile Foundation", "رسم أساس خازوقي", "Нарисовать свайный фундамент", MenuIconKind.DrawPileFoundation,
                    () => { ArmMenuDrawTool(GlDrawTool.PileFoundation); PileFoundationPlacement.IsActive = true; }),
                Separator(),
                DrawOnAllStoriesCommand(),
                Separator(),
                graphics);
        }

        // ---- Select ----

        ToolStripMenuItem BuildSelectMenu()
        {
            // Select All, Clear Selection and Invert Selection pass 1, 0 and 2 to
            // RunStructuralSelectionCommand. Select Tool is LeaveDrawTools itself, which ends by
            // activating the select tool.
            return TopMenu(null, "Select", "تحديد", "Выбор",
                Command("Select Tool", "أداة التحديد", "Инструмент выбора", MenuIconKind.Select, LeaveDrawTools),
                Separator(),
                Command("Select All", "تحديد الكل", "Выбрать всё", MenuIconKind.SelectAll, () => RunStructuralSelectionCommand(1)),
                Command("Clear Selection", "إلغاء التحديد", "Снять выделение", MenuIconKind.ClearSelection, () => RunStructuralSelectionCommand(0)),
                Command("Invert Selection", "عكس التحديد", "Инвертировать выделение", MenuIconKind.SelectStructural, () => RunStructuralSelectionCommand(2)),
                Command("Doors, Windows and Openings", "الأبواب والنوافذ والفتحات", "Двери, окна и проёмы", MenuIconKind.SelectByOpening, SelectAllOpeningsCommand),
                Separator(),
                Command("Select by Groups...", "التحديد حسب المجموعات...", "Выбор по группам...", MenuIconKind.SelectByGroups, () => ShowMenuDialog(() => new SelectbyGroupsForm())));
        }

        // ---- Assign ----

        ToolStripMenuItem BuildAssignMenu()
        {
            // Joint Information stores the first selected joint from the add-in API in
            // Joint.SelectedforProp before the dialog is created. With no joint selected it stores
            // the element type's default. This relies on addInManager, which InitializeMainMenu
            // creates after the menus are built and before any click.
            var joint = SubMenu("Joint", "العقدة", "Узел", MenuIconKind.JointNode,
                Command("Local Axes...", "المحاور المحلية...", "Локальные оси...", MenuIconKind.LocalAxes, () => ShowMenuDialog(() => new JointLocalAxesForm())),
                Command("Joint Information...", "بيانات العقدة...", "Информация об узле...", MenuIconKind.JointNode, () => { Joint.SelectedforProp = addInManager.Api.GetSelectedJoints().FirstOrDefault(); ShowMenuDialog(() => new JointInformationForm()); }));
            // The frame and shell property and load commands go through methods of their own, and
            // the rest open modal dialogs through ShowMenuDialog.
            var frame = SubMenu("Frame", "الإطار", "Стержень", MenuIconKind.AssignFrame,
                Command("Section, Releases, Modifiers...", "المقطع والتحرير والمعاملات...", "Сечение, освобождения, модификаторы...", MenuIconKind.FrameReleases, AssignFrameProperties),
                Command("Frame Loads...", "أحمال الإطار...", "Нагрузки на стержень...", MenuIconKind.FrameDistributedLoad, AssignFrameLoads),
                Command("Frame Hinges...", "مفاصل الإطارات...", "Шарниры стержней...", MenuIconKind.PushOverHinge, () => ShowMenuDialog(() => new FrameHingeAssignmentForm())));
            var shell = SubMenu("Shell", "القشرية", "Оболочка", MenuIconKind.AssignShell,
                Command("Section, Modifiers, Mesh...", "المقطع والمعاملات والتقسيم...", "Сечение, модификаторы, сетка...", MenuIconKind.AssignShell, AssignShellProperties),
                Command("Shell Loads...", "أحمال القشرية...", "Нагрузки на оболочку...", MenuIconKind.ShellUniformLoad, AssignShellLoads),
                Command("Auto Edge Constraints...", "قيود الحواف التلقائية...", "Автоматические связи кромок...", MenuIconKind.EdgeConstraints, () => ShowMenuDialog(() => new AutoEdgeConstraintsForm())),
                Command("Edge Releases...", "تحرير الحواف...", "Освобождения кромок...", MenuIconKind.FrameReleases, () => ShowMenuDialog(() => new ShellEdgeReleasesForm())),
                Command("Area Springs...", "النوابض المساحية...", "Поверхностные пружины...", MenuIconKind.SpringProperties, () => ShowMenuDialog(() => new ShellAssignmentSpringsForm())),
                Command("Non-uniform Shell Load...", "حمل قشري غير منتظم...", "Неравномерная нагрузка на оболочку...", MenuIconKind.ShellLoad, () => ShowMenuDialog(() => new ShellLoadAssignmentNonUniformForm())));
            var link = SubMenu("Link", "الوصلة", "Связь", MenuIconKind.DrawLink,
                Command("Local Axes...", "المحاور المحلية...", "Локальные оси...", MenuIconKind.LocalAxes, () => ShowMenuDialog(() => new LinkLocalAxesForm())),
                Command("Link Information...", "بيانات الوصلة...", "Информация о связи...", MenuIconKind.DrawLink, ShowSelectedLinkInformation));
            // The cable captions come from CableUi properties, so they follow the language through
            // the caption list. Pretension takes the selected cables when the dialog is created,
            // that is, at the moment of the click.
            var cable = SubMenu("Cable", "الكابل", "Кабель", MenuIconKind.DrawCable,
                Command(() => CableUi.TxtCableAssign, MenuIconKind.DrawCable, () => ShowMenuDialog(() => new CableAssignForm())),
                Command(() => CableUi.TxtCableProps, MenuIconKind.DrawCable, () => ShowMenuDialog(() => new CablePropertiesForm())),
                Command("Cable Pretension...", "الشد المسبق للكابلات...", "Предварительное натяжение кабелей...", MenuIconKind.DrawCable,
                    () => ShowMenuDialog(() => new CablePretensionBatchForm(addInManager.Api, SelectedCables()))),
                Command("Cable Information...", "بيانات الكابل...", "Информация о кабеле...", MenuIconKind.DrawCable, ShowSelectedCableInformation));
            // The submenus built above come first, then the transferred-loads submenu. The pile
            // foundation window is modeless and is given RefreshView as its callback.
            return TopMenu(null, "Assign", "إسناد", "Назначить",
                joint,
                frame,
                shell,
                link,
                cable,
                TransferredLoadsMenu(),
                Separator(),
                Command("Architectural Wall Properties...", "خصائص الجدران المعمارية...", "Свойства архитектурных стен...", MenuIconKind.ArchWallProperties, () => ShowMenuDialog(() => new ArchWallPropertiesForm())),
                Command("Roof Properties...", "خصائص الأسقف المائلة...", "Свойства кровель...", MenuIconKind.RoofProperties, () => ShowMenuDialog(() => new RoofPropertiesForm())),
                Command("Assign Roof Section...", "إسناد مقطع السقف المائل...", "Назначить сечение кровли...", MenuIconKind.Roof, () => ShowMenuDialog(() => new AssignRoofPropertiesForm())),
                Command("Pile Foundation...", "الأساس الخازوقي...", "Свайный фундамент...", MenuIconKind.AssignPileFoundation,
                    () => ShowOwnedModelessForm("AssignPileFoundationPropertiesForm", () => new AssignPileFoundationPropertiesForm(), RefreshView)),
                Command("Groups...", "المجموعات...", "Группы...", MenuIconKind.AssignToGroup, AssignGroupsCommand));
        }

        /// <summary>Assign > Cable > Cable Information: the first selected cable.</summary>
        void ShowSelectedCableInformation()
        {
            // SelectedCables returns the indices in ascending order, so cables[0] is the
            // lowest-numbered selected cable.
            int[] cables = SelectedCables();
            if (cables.Length == 0) { MessageBox.Show(this, CableUi.TxtNoSelected, "AMS"); return; }
            ShowMenuDialog(() => new CableElementInformationForm(cables[0]));
        }

        /// <summary>Assign > Link > Link Information: the first selected link.</summary>
        void ShowSelectedLinkInformation()
        {
            // Links are scanned from index 1 to Count inclusive. Entries that can't be read, are
            // null or have a selected flag other than 1 are skipped.
            for (int i = 1; i <= LinkElementStoreAccess.Count; i++)
            {
                StructuralLinkElement link;
                if (!LinkElementStoreAccess.TryGet(i, out link) || link == null || link.Selected != 1) continue;
                // The index is copied into a local, so the dialog factory holds this value and not
                // the loop variable.
                int index = i;
                ShowMenuDialog(() => new LinkElementInformationForm(index));
                return;
            }
            // This is reached only when no link qualified.
            UiLang.MsgInfo("Select a link first.", "حدد وصلة أولاً.", "Сначала выберите связь.");
        }

        /// <summary>The selected cables (1-based indices).</summary>
        static int[] SelectedCables()
        {
            var list = new List<int>();
            // For example, with cables 2 and 5 selected out of 6, the result is {2, 5}. With none
            // selected it is an empty array, which callers check by its Length.
            for (int i = 1; i <= CableStore.Count; i++)
                if (CableUi.IsSelected(i)) list.Add(i);
            return list.ToArray();
        }

        // ---- Analyze ----

        ToolStripMenuItem BuildAnalyzeMenu()
        {
            // Results tables, cable results, the pushover curve and the hinge status open as keyed
            // modeless windows through ShowMenuWindow. The other result commands are modal
            // dialogs.
            return TopMenu(null, "Analyze", "تحليل", "Расчёт",
                Command("Run Analysis", "تشغيل التحليل", "Выполнить расчёт", MenuIconKind.Analyze, RunAnalysisCommand),
                Command("Unlock Model", "فتح قفل النموذج", "Разблокировать модель", MenuIconKind.LockModel, UnlockModel),
                Separator(),
                Command("Results Tables...", "جداول النتائج...", "Таблицы результатов...", MenuIconKind.Table, () => ShowMenuWindow("ResultsTablesForm", () => new ResultsTablesForm())),
                Command("Deformed Shape...", "الشكل المتشوه...", "Деформированная схема...", MenuIconKind.DeformedShape, () => ShowMenuDialog(() => new ShowDeformedShapeForm())),
                Command("Frame Forces/Diagrams...", "قوى/مخططات الإطارات...", "Усилия/эпюры в стержнях...", MenuIconKind.ForceStressDiagrams, () => ShowMenuDialog(() => new FramesDiagramChoiceForm())),
                Command("Support Reactions...", "ردود أفعال المساند...", "Опорные реакции...", MenuIconKind.SupportReactions, () => ShowMenuDialog(() => new ReactionsForm())),
                Command("Shell Forces/Stresses...", "قوى/إجهادات القشريات...", "Усилия/напряжения в оболочках...", MenuIconKind.ShellForceDiagram, () => ShowMenuDialog(() => new ShellForcesForm())),
                Command("Show Frame Loads...", "إظهار أحمال الإطارات...", "Показать нагрузки на стержни...", MenuIconKind.DisplayFrameLoads, () => ShowMenuDialog(() => new ShowFrameLoadsFrm())),
                Command("Show Shell Loads...", "إظهار أحمال القشريات...", "Показать нагрузки на оболочки...", MenuIconKind.DisplayShellLoads, () => ShowMenuDialog(() => new ShowShellLoadsForm())),
                Command(() => CableUi.TxtCableResults, MenuIconKind.Results, () => ShowMenuWindow("CableResultsForm", () => new CableResultsForm())),
                Separator(),
                Command("Pushover Curve...", "منحنى الدفع التدريجي...", "Кривая Pushover...", MenuIconKind.PushOverCurve, () => ShowMenuWindow("PushOverForceDisplacementForm", () => new PushOverForceDisplacementForm())),
                Command("Pushover Hinge Status...", "حالة المفاصل في الدفع التدريجي...", "Состояние шарниров Pushover...", MenuIconKind.PushOverHinge, () => ShowMenuWindow("PushOverHingeStatusForm", () => new PushOverHingeStatusForm())),
                Command("Pushover Forces...", "قوى الدفع التدريجي...", "Усилия Pushover...", MenuIconKind.ForceStressDiagrams, () => ShowMenuDialog(() => new PushOverForcesForm())),
                Command("Pushover Deformed Shape...", "الشكل المتشوه للدفع التدريجي...", "Деформированная схема Pushover...", MenuIconKind.DeformedShape, () => ShowMenuDialog(() => new PushOverDeformedShapeForm())));
        }

        /// <summary>Analyze > Unlock Model: drops the analysis results after a confirmation.</summary>
        void UnlockModel()
        {
            // Both flags must be zero for this early return, and then nothing is asked. If either
            // one is set, the confirmation follows.
            if (Myglobals.StructureIsBlocked == 0 && Myglobals.IfAnalysis == 0) return;
            if (MessageBox.Show(this, UiLang.UnlockDeletesResults, "AMS", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK) return;
            // The unlock runs only when the confirmation returns OK. Cancel leaves the results and
            // the lock as they were.
            ApiUnlockModelForEdit();
        }

        // ---- Design ----

        ToolStripMenuItem BuildDesignMenu()
        {
            // Steel design and cable check are given the add-in API, so they also rely on
            // addInManager existing. Modal design dialogs refresh the explorer and views through
            // ShowMenuDialog.
            return TopMenu(null, "Design", "تصميم", "Проектирование",
                Command("Concrete Frame Design...", "تصميم الإطارات الخرسانية...", "Расчёт железобетонных рам...", MenuIconKind.ConcreteFrameDesign, () => ShowMenuDialog(() => new FrameDesignForm())),
                Command("Concrete Design Preferences...", "تفضيلات التصميم الخرساني...", "Параметры расчёта железобетона...", MenuIconKind.DesignViewPreferences, () => ShowMenuDialog(() => new FramPreferencesFrame())),
                Separator(),
                Command("Beam Designer", "مصمم الجوائز", "Конструктор балок", MenuIconKind.BeamDesigner, () => OpenDocumentView(ViewKind.BeamDesigner)),
                Command("Beam Reinforcement Detailing", "تفصيل تسليح الجوائز", "Армирование балок", MenuIconKind.BeamRebarDetailing, OpenBeamDetailingTabForCurrentSelection),
                Command("Beam Design Summary...", "ملخص تصميم الجوائز...", "Сводка расчёта балок...", MenuIconKind.BeamDesignSummary, () => BeamDesignProjectSummaryForm.ShowOrFocus(this)),
                Command("Column Designer", "مصمم الأعمدة", "Конструктор колонн", MenuIconKind.ColumnDesigner, () => OpenDocumentView(ViewKind.ColumnDesigner)),
                Command("Column Reinforcement Detailing", "تفصيل تسليح الأعمدة", "Армирование колонн", MenuIconKind.DisplayReinforcement, OpenColumnDetailingTabForCurrentSelection),
                Command("Shear Wall Designer", "مصمم جدران القص", "Конструктор стен", MenuIconKind.Wall, () => OpenDocumentView(ViewKind.ShearWallDesigner)),
                Command("Shear Wall Pier Designer", "مصمم جدران القص (Pier)", "Конструктор пилонов", MenuIconKind.WallSection, OpenShearWallPierForSelection),
                Command("Flanged Wall Design...", "تصميم جدار ذو أجنحة...", "Расчёт стены с полками...", MenuIconKind.SectionDesigner, () => ShowMenuDialog(() => new SectionBarsFPropertyForm2D())),
                Command("Stair Designer", "مصمم الأدراج", "Конструктор лестниц", MenuIconKind.StairProperties, () => OpenStairDesignerTab(0)),
                Command("Footing Designer", "مصمم القواعد", "Конструктор фундаментов", MenuIconKind.FootingDesigner, OpenFootingDesignerForSelection),
                Command("Pile Foundation Design...", "تصميم الأساس الخازوقي...", "Расчёт свайного фундамента...", MenuIconKind.PileProperties, () => ShowMenuDialog(() => new PileFoundationDesignForm())),
                Separator(),
                Command("Steel Design...", "تصميم المنشآت المعدنية...", "Расчёт стальных элементов...", MenuIconKind.StartSteelDesign, () => SteelDesignForm.ShowFor(this, addInManager.Api)),
                Command("Cable Check...", "تحقق الكابلات...", "Проверка кабелей...", MenuIconKind.CableCheck, () => CableCheckForm.ShowFor(this, addInManager.Api)),
                Separator(),
                Command("Project Quantities...", "كميات المشروع...", "Объёмы по проекту...", MenuIconKind.QuantitiesData, () => ProjectQuantitiesForm.ShowOrFocus(this, ProjectQuantitiesInitialTab.Schedule)),
                Command("Bar Schedule...", "جدول التسليح...", "Ведомость арматуры...", MenuIconKind.DisplayRebar, () => ShowMenuDialog(() => new ProjectBarScheduleForm())));
        }

        /// <summary>Design > Footing Designer: opens the designer of the first selected footing shell.</summary>
        void OpenFootingDesignerForSelection()
        {
            // Shells run from 1 to GetShellCount inclusive. A selected shell for which
            // OpenFoundationDesignerTab returns false is passed over, and the message appears only
            // when no shell opened a tab.
            int n = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= n; i++)
            {
                if (StructuralModelAnalysisBridge.GetShellSelected(i) == 1 && OpenFoundationDesignerTab(i))
                    return;
            }
            UiLang.MsgInfo("Select a footing first.", "حدد قاعدة أولاً.", "Сначала выберите фундамент.");
        }

        /// <summary>Design > Shear Wall Pier Designer: opens the pier of the first selected wall.</summary>
        void OpenShearWallPierForSelection()
        {
            int n = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= n; i++)
            {
                // An unselected shell gives an empty label without PierOfShell being called. The
                // first selected shell with a non-empty pier label opens its tab.
                string pier = StructuralModelAnalysisBridge.GetShellSelected(i) == 1 ? ShearWallDesigner.PierViewOptions.PierOfShell(i) : "";
                if (pier.Length == 0) continue;
                OpenShearWallPierTab(pier);
                return;
            }
            UiLang.MsgInfo("Select a wall with a pier label first.", "حدد جداراً له تسمية ركيزة أولاً.", "Сначала выберите стену с меткой пилона.");
        }

        // ---- Tools ----

        ToolStripMenuItem BuildToolsMenu()
        {
            // Each of these items goes straight to SetUiLanguage with its language constant on
            // click, without a Command wrapper or an icon.
            languageEnglishItem = new ToolStripMenuItem("English");
            languageArabicItem = new ToolStripMenuItem("العربية");
            languageRussianItem = new ToolStripMenuItem("Русский");
            languageEnglishItem.Click += (s, e) => SetUiLanguage(Myglobals.Language.English);
            languageArabicItem.Click += (s, e) => SetUiLanguage(Myglobals.Language.Arabic);
            languageRussianItem.Click += (s, e) => SetUiLanguage(Myglobals.Language.Russian);
            var language = SubMenu("Language", "اللغة", "Язык", MenuIconKind.Language,
                languageEnglishItem, languageArabicItem, languageRussianItem);
            return TopMenu(null, "Tools", "أدوات", "Инструменты",
                Command("Display Units...", "وحدات العرض...", "Единицы отображения...", MenuIconKind.Settings, () => ShowMenuDialog(() => new DisplayUnitsForm())),
                language,
                Separator(),
                Command("Lattice Tower Generator...", "مولد الأبراج الشبكية...", "Генератор пространственной башни...", MenuIconKind.Scheme, () => ShowMenuDialog(() => new CreatePashniaForm())));
        }

        /// <summary>Tools > Language: stores the choice and re-labels the menus.</summary>
        void SetUiLanguage(int language)
        {
            // Choosing the language already in use returns before anything is saved or relabelled.
            if (Myglobals.TheLanguage == language) return;
            Myglobals.TheLanguage = language;
            // The choice is saved with the options first. Then the menus, the explorer, the undo
            // combo and the Add-Ins menu are relabelled in turn, and the explorer step is skipped
            // while the explorer is null.
            Myglobals.SaveOptions();
            ApplyMenuCaptions();
            projectExplorer?.ApplyLanguage();
            LabelUndoTypes();
            // The Add-Ins menu is rebuilt rather than relabelled, because AddInMenuBuilder makes
            // its items and they are not in menuCaptions.
            RefreshAddInsMenu();
        }

        /// <summary>The undo kinds of the quick toolbar, in the current language.</summary>
        void LabelUndoTypes()
        {
            // The combo must already hold at least three items. The entries at index 0, 1 and 2
            // are replaced in place.
            UndoTypeCmb.Items[0] = UiLang.T("Model", "النموذج", "Модель");
            UndoTypeCmb.Items[1] = UiLang.T("Plan graphics", "رسومات المسقط", "Графика плана");
            UndoTypeCmb.Items[2] = UiLang.T("Elevation graphics", "رسومات الواجهة", "Графика фасада");
        }

        // ---- Help ----

        ToolStripMenuItem BuildHelpMenu()
        {
            // Both Help forms are modal and disposed when they close. Neither one goes through
            // ShowMenuDialog, so no explorer or view refresh follows.
            return TopMenu(null, "Help", "مساعدة", "Справка",
                Command("Activate...", "تفعيل...", "Активация...", MenuIconKind.Activate, () => { using (var f = new LicenseForm()) f.ShowDialog(this); }),
                Command("About", "حول البرنامج", "О программе", MenuIconKind.About, () => { using (var f = new AboutForm()) f.ShowDialog(this); }));
        }
    }
}
