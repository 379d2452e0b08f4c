/*
 * Builds a docked explorer panel with a header (title, refresh and close buttons) over four tabs,
 * and fills the Model tab with a tree rebuilt from the model's static stores, where each node
 * carries a "kind:value" string tag. Clicks, double-clicks and a small context menu on that tree
 * are turned into events that carry the node's tag, so the host decides what each tag does. Every
 * rebuild first records the selected node, the expanded nodes and the vertical scroll position,
 * then puts them back. The nested ExplorerTreeView filters window messages so that resizing and
 * selection changes do not move the scroll position. Language switching rewrites header, tab and
 * node texts in place, and DrawingSheetStore.Changed triggers a Model rebuild, queued onto the UI
 * thread once the window handle exists.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace MIBEZO
{
    // الضغط المزدوج على العقد يطلب تنفيذ الإجراء أو إظهار الخصائص.
    public sealed class ProjectExplorerControl : UserControl
    {
        /// <summary>
        /// Creates every child control, wires the events, then runs the first language pass and
        /// tree builds. That order matters because ApplyLanguage and RefreshTree read _tree,
        /// _displayTree, _tablesTree and _placeholderReports, which must already exist when they
        /// run.
        /// </summary>
        public ProjectExplorerControl()
        {
            // Layout stays suspended while children are created and added, and ResumeLayout(false)
            // below ends it, so the form does not lay out again after each Add.
            SuspendLayout();
            Name = "projectExplorerControl";
            BackColor = System.Drawing.Color.White;
            Dock = System.Windows.Forms.DockStyle.Fill;
            MinimumSize = new System.Drawing.Size(0, 0);

            _header = new System.Windows.Forms.Panel();
            _title = new System.Windows.Forms.Label();
            _btnRefresh = new System.Windows.Forms.Button();
            _btnClose = new System.Windows.Forms.Button();
            _headerTip = new System.Windows.Forms.ToolTip();

            _header.Dock = System.Windows.Forms.DockStyle.Top;
            _header.Height = 28;
            _header.BackColor = System.Drawing.Color.FromArgb(180, 210, 240);
            _header.Padding = new System.Windows.Forms.Padding(6, 4, 4, 4);

            _title.AutoSize = false;
            _title.Dock = System.Windows.Forms.DockStyle.Fill;
            _title.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            _title.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            _title.Text = "Project Explorer";

            // زر التحديث
            _btnRefresh.Dock = System.Windows.Forms.DockStyle.Right;
            _btnRefresh.Width = 26;
            _btnRefresh.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            _btnRefresh.Cursor = System.Windows.Forms.Cursors.Hand;
            _btnRefresh.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            _btnRefresh.Text = string.Empty;
            _btnRefresh.FlatAppearance.BorderSize = 0;
            _btnRefresh.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(160, 196, 230);
            // The refresh image is drawn in code as a 14-pixel bitmap by CreateRefreshIcon; the
            // button has no text, so the image and the tooltip set in ApplyHeaderTips are all the
            // user sees.
            _btnRefresh.Image = CreateRefreshIcon(14);
            // Refresh goes through RefreshExplorer, so it rebuilds the display and tables trees as
            // well as the Model tree.
            _btnRefresh.Click += (_, __) => RefreshExplorer();

            // زر الإغلاق
            _btnClose.Text = "×";
            _btnClose.Dock = System.Windows.Forms.DockStyle.Right;
            _btnClose.Width = 26;
            _btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            _btnClose.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            _btnClose.Cursor = System.Windows.Forms.Cursors.Hand;
            _btnClose.FlatAppearance.BorderSize = 0;
            _btnClose.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(160, 196, 230);
            // Close only raises CloseRequested; the control neither hides nor disposes itself, so
            // closing is left to whoever handles the event.
            _btnClose.Click += (_, __) => CloseRequested?.Invoke(this, EventArgs.Empty);

            // ShowAlways lets the header tips appear even while the owning form is not the active
            // window.
            _headerTip.ShowAlways = true;

            // Docking runs in reverse z-order. _btnClose is added last, so it takes the outer
            // edge, _btnRefresh sits just inside it, and _title fills what is left. In Arabic,
            // ApplyLanguage docks both buttons left and the same rule keeps Close outermost there.
            _header.Controls.Add(_title);
            _header.Controls.Add(_btnRefresh);
            _header.Controls.Add(_btnClose);

            _tabs = new System.Windows.Forms.TabControl();
            _tabs.Dock = System.Windows.Forms.DockStyle.Fill;
            _tabs.Font = new System.Drawing.Font("Tahoma", 8.25F);

            _tabModel = new System.Windows.Forms.TabPage();
            _tabDisplay = new System.Windows.Forms.TabPage();
            _tabTables = new System.Windows.Forms.TabPage();
            _tabReports = new System.Windows.Forms.TabPage();

            _tabModel.Text = "Model";
            _tabModel.Name = "tabModel";
            _tabModel.BackColor = System.Drawing.Color.White;
            _tabModel.AutoScroll = false;

            _tabDisplay.Text = "Display";
            _tabDisplay.Name = "tabDisplay";
            _tabDisplay.BackColor = System.Drawing.Color.White;
            _tabDisplay.AutoScroll = false;

            _tabTables.Text = "Tables";
            _tabTables.Name = "tabTables";
            _tabTables.BackColor = System.Drawing.Color.White;
            _tabTables.AutoScroll = false;

            _tabReports.Text = "Reports";
            _tabReports.Name = "tabReports";
            _tabReports.BackColor = System.Drawing.Color.White;
            _tabReports.AutoScroll = false;

            // Only the Model tree uses ExplorerTreeView, whose message filtering keeps its scroll
            // position through rebuilds, resizes and selection changes; the display and tables
            // trees are plain TreeViews.
            _tree = new ExplorerTreeView();
            _tree.Dock = System.Windows.Forms.DockStyle.Fill;
            // With HideSelection off, the selected node stays highlighted after focus leaves the
            // tree, so the current view or element stays visible.
            _tree.HideSelection = false;
            _tree.ShowLines = true;
            _tree.ShowPlusMinus = true;
            _tree.ShowRootLines = true;
            _tree.Font = new System.Drawing.Font("Tahoma", 8.25F);
            _tree.BorderStyle = System.Windows.Forms.BorderStyle.None;
            _tree.BackColor = System.Drawing.Color.White;
            // MouseDown stores the node under each left press in _doubleClickAnchor, and the
            // double-click handler acts only when the double-clicked node is that same object.
            _tree.NodeMouseClick += Tree_NodeMouseClick;
            _tree.NodeMouseDoubleClick += Tree_NodeMouseDoubleClick;
            _tree.MouseDown += Tree_MouseDown;
            _tabModel.Controls.Add(_tree);

            // One context menu serves all element nodes: ShowElementContextMenu stores the clicked
            // node's tag in _contextTag, and these item handlers read it later. An empty tag makes
            // them do nothing.
            _miProperties = new System.Windows.Forms.ToolStripMenuItem();
            _miDelete = new System.Windows.Forms.ToolStripMenuItem();
            // Show Properties raises ActionRequested with the element's tag, the same event a
            // double-click on that node raises, so both routes reach the same host handler.
            _miProperties.Click += (_, __) => { if (!string.IsNullOrEmpty(_contextTag)) ActionRequested?.Invoke(this, _contextTag); };
            _miDelete.Click += (_, __) => { if (!string.IsNullOrEmpty(_contextTag)) DeleteRequested?.Invoke(this, _contextTag); };
            _elementMenu = new System.Windows.Forms.ContextMenuStrip();
            _elementMenu.Font = new System.Drawing.Font("Tahoma", 8.25F);
            _elementMenu.Items.Add(_miProperties);
            // The separator is item 1; ShowElementContextMenu hides or shows it by that index
            // together with Delete, so inserting items before it would shift that index.
            _elementMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            _elementMenu.Items.Add(_miDelete);

            // تبويب العرض
            _displayTree = new System.Windows.Forms.TreeView
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                HideSelection = false,
                ShowLines = true,
                ShowPlusMinus = true,
                ShowRootLines = true,
                Font = new System.Drawing.Font("Tahoma", 8.25F),
                BorderStyle = System.Windows.Forms.BorderStyle.None,
                BackColor = System.Drawing.Color.White
            };
            // The display tree is handed to ProjectExplorerDisplayTab before it is placed on its
            // page; its nodes come from the Rebuild and SyncChecks calls made later.
            ProjectExplorerDisplayTab.Attach(_displayTree);
            _tabDisplay.Controls.Add(_displayTree);

            // تبويب الجداول
            _tablesTree = new System.Windows.Forms.TreeView
            {
                HideSelection = false,
                ShowLines = true,
                ShowPlusMinus = true,
                ShowRootLines = true,
                Font = new System.Drawing.Font("Tahoma", 8.25F),
                BorderStyle = System.Windows.Forms.BorderStyle.None,
                BackColor = System.Drawing.Color.White
            };
            // The tables tree gets no Dock here and is not added to _tabTables in this
            // constructor. Instead ProjectExplorerTablesTab.Attach receives the tree, the page and
            // a callback that raises ShowTablesRequested.
            ProjectExplorerTablesTab.Attach(_tablesTree, _tabTables, () =>
                ShowTablesRequested?.Invoke(this, EventArgs.Empty));
            // The Reports tab holds only a placeholder label; ApplyLanguage replaces its text for
            // Arabic and Russian.
            _placeholderReports = MakePlaceholder("Reports will appear here.");
            _tabReports.Controls.Add(_placeholderReports);

            _tabs.TabPages.Add(_tabModel);
            _tabs.TabPages.Add(_tabDisplay);
            _tabs.TabPages.Add(_tabTables);
            _tabs.TabPages.Add(_tabReports);

            // _tabs is added before _header. Because of reverse z-order docking, the Top-docked
            // header is laid out first and takes its 28 pixels, and the Fill-docked tabs get the
            // rest of the control.
            Controls.Add(_tabs);
            Controls.Add(_header);
            ResumeLayout(false);

            // The handler is attached only after the pages are added. The selection change that
            // comes with the first page therefore does not call the tab helpers before their first
            // Rebuild below.
            _tabs.SelectedIndexChanged += Tabs_SelectedIndexChanged;

            // ApplyLanguage already rebuilds the display tree and localizes the tables tab, so the
            // display Rebuild a few lines down runs a second time on an already-built tree.
            ApplyLanguage();
            // The first RefreshTree finds no nodes to remember, so its captured expansion set is
            // empty and the main folders are opened by default.
            RefreshTree();
            ProjectExplorerDisplayTab.Rebuild(_displayTree);
            ProjectExplorerTablesTab.Rebuild(_tablesTree);
            // Each store change rebuilds the Model tree. Once the handle exists, BeginInvoke
            // queues the rebuild on the UI thread and returns at once, whatever thread raised the
            // event. Before the handle exists, the rebuild runs directly. Any exception from
            // either path is swallowed, so the store's raiser never sees it.
            DrawingSheetStore.Changed += (_, __) =>
            {
                // A control that has been disposed ignores further store notifications instead of
                // touching disposed child controls.
                if (IsDisposed) return;
                try { if (IsHandleCreated) BeginInvoke(RefreshTree); else RefreshTree(); } catch { }
            };
        }

        public event EventHandler CloseRequested;
        /// <summary>
        /// The string argument of ActionRequested, SelectRequested and DeleteRequested is the
        /// node's tag, for example "section:3" or "planstory:2", and the host reads the prefix and
        /// number from it.
        /// </summary>
        public event EventHandler<string> ActionRequested;
        /// <summary>
        /// Raised on a single left click of jaez:, frame:, shell: or joint: nodes, and also when
        /// the context menu opens on frame:, shell: or joint: nodes.
        /// </summary>
        public event EventHandler<string> SelectRequested;
        public event EventHandler<string> DeleteRequested;
        /// <summary>
        /// Raised only through the callback given to ProjectExplorerTablesTab.Attach in the
        /// constructor.
        /// </summary>
        public event EventHandler ShowTablesRequested;

        private readonly Panel _header;
        private readonly Label _title;
        private readonly Button _btnRefresh;
        private readonly Button _btnClose;
        private readonly ToolTip _headerTip;
        private readonly TabControl _tabs;
        private readonly TabPage _tabModel;
        private readonly TabPage _tabDisplay;
        private readonly TabPage _tabTables;
        private readonly TabPage _tabReports;
        private readonly ExplorerTreeView _tree;
        private readonly TreeView _displayTree;
        private readonly TreeView _tablesTree;
        private readonly Label _placeholderReports;
        private readonly ContextMenuStrip _elementMenu;
        private readonly ToolStripMenuItem _miProperties;
        private readonly ToolStripMenuItem _miDelete;
        /// <summary>
        /// Holds the tag of the node the element menu was last opened on. It is not cleared when
        /// the menu closes, so the menu items always read the value from the latest
        /// ShowElementContextMenu.
        /// </summary>
        private string _contextTag;
        /// <summary>
        /// The node under the most recent left press. It is null after a press with any other
        /// button or a press on empty space, which makes the next double-click do nothing.
        /// </summary>
        private TreeNode _doubleClickAnchor;
        /// <summary>
        /// The Win32 WM_SETREDRAW message. A wParam of 0 stops the window from repainting and 1
        /// resumes it; SetControlRedraw sends it to the whole explorer control.
        /// </summary>
        private const int WmSetRedraw = 0x000B;

        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Builds a gray, centered label that fills its parent, with 8 pixels of padding so the
        /// text keeps clear of the tab edges.
        /// </summary>
        private static Label MakePlaceholder(string text)
        {
            return new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, ForeColor = Color.Gray, Text = text, Padding = new Padding(8) };
        }

        /// <summary>يطبق لغة الواجهة على شريط النافذة والتبويبات والأشجار ويعيد تسمية العقد.</summary>
        public void ApplyLanguage()
        {
            if (Myglobals.TheLanguage == 1)
            {
                _title.Text = "مستكشف المشروع";
                // The title is right-aligned for Arabic so it starts next to the right edge, the
                // reading start for right-to-left text.
                _title.TextAlign = ContentAlignment.MiddleRight;
                RightToLeft = RightToLeft.Yes;
                _tabs.RightToLeft = RightToLeft.Yes;
                _tree.RightToLeft = RightToLeft.Yes;
                _displayTree.RightToLeft = RightToLeft.Yes;
                _tablesTree.RightToLeft = RightToLeft.Yes;
                _btnClose.Dock = DockStyle.Left;
                _btnRefresh.Dock = DockStyle.Left;
                _tabModel.Text = "نموذج";
                _tabDisplay.Text = "عرض";
                _tabTables.Text = "جداول";
                _tabReports.Text = "تقارير";
                _placeholderReports.Text = "التقارير ستظهر هنا.";
            }
            else if (Myglobals.TheLanguage == 2)
            {
                _title.Text = "Проводник проекта";
                _title.TextAlign = ContentAlignment.MiddleLeft;
                RightToLeft = RightToLeft.No;
                _tabs.RightToLeft = RightToLeft.No;
                _tree.RightToLeft = RightToLeft.No;
                _displayTree.RightToLeft = RightToLeft.No;
                _tablesTree.RightToLeft = RightToLeft.No;
                _btnClose.Dock = DockStyle.Right;
                _btnRefresh.Dock = DockStyle.Right;
                _tabModel.Text = "Модель";
                _tabDisplay.Text = "Вид";
                _tabTables.Text = "Таблицы";
                _tabReports.Text = "Отчёты";
                _placeholderReports.Text = "Отчёты появятся здесь.";
            }
            else
            {
                _title.Text = "Project Explorer";
                _title.TextAlign = ContentAlignment.MiddleLeft;
                RightToLeft = RightToLeft.No;
                _tabs.RightToLeft = RightToLeft.No;
                _tree.RightToLeft = RightToLeft.No;
                _displayTree.RightToLeft = RightToLeft.No;
                _tablesTree.RightToLeft = RightToLeft.No;
                _btnClose.Dock = DockStyle.Right;
                _btnRefresh.Dock = DockStyle.Right;
                _tabModel.Text = "Model";
                _tabDisplay.Text = "Display";
                _tabTables.Text = "Tables";
                _tabReports.Text = "Reports";
                _placeholderReports.Text = "Reports will appear here.";
            }

            // Each of the three follow-up steps has its own try, so a failure while relabeling one
            // tree does not stop the other trees, the tooltips or the menu text from being
            // updated.
            try { LocalizeListingParents(_tree.Nodes); } catch { }
            try { ProjectExplorerDisplayTab.Rebuild(_displayTree); } catch { }
            try { ProjectExplorerTablesTab.ApplyLanguage(_tabTables); } catch { }

            ApplyHeaderTips();
            LocalizeElementMenu();
        }

        /// <summary>
        /// The menu text is passed in English, Arabic and Russian to UiLang.T, and the menu follows
        /// the Arabic right-to-left setting like the rest of the control.
        /// </summary>
        private void LocalizeElementMenu()
        {
            if (_miProperties != null)
                _miProperties.Text = UiLang.T("Show Properties", "إظهار الخصائص", "Показать свойства");
            if (_miDelete != null)
                _miDelete.Text = UiLang.T("Delete", "حذف", "Удалить");
            if (_elementMenu != null)
                _elementMenu.RightToLeft = Myglobals.TheLanguage == 1 ? RightToLeft.Yes : RightToLeft.No;
        }

        /// <summary>
        /// SetToolTip replaces any earlier tip on the same button, so calling this on every
        /// language change updates the text instead of adding more tips.
        /// </summary>
        private void ApplyHeaderTips()
        {
            if (_headerTip == null) return;
            string tipRefresh = UiLang.T("Refresh", "تحديث", "Обновить");
            string tipClose = UiLang.T("Close", "إغلاق", "Закрыть");
            _headerTip.SetToolTip(_btnRefresh, tipRefresh);
            _headerTip.SetToolTip(_btnClose, tipClose);
        }

        /// <summary>إعادة بناء عقد النموذج وعقد العرض وعقد الجداول.</summary>
        public void RefreshExplorer()
        {
            try { RefreshTree(); } catch { }
            try { ProjectExplorerDisplayTab.Rebuild(_displayTree); } catch { }
            try { ProjectExplorerDisplayTab.SyncChecks(_displayTree); } catch { }
            try { ProjectExplorerTablesTab.Rebuild(_tablesTree); } catch { }
        }

        /// <summary>
        /// Lets the host resync the display tree's check boxes without rebuilding it; any exception
        /// from the helper is swallowed.
        /// </summary>
        public void SyncDisplayChecks()
        {
            try { ProjectExplorerDisplayTab.SyncChecks(_displayTree); } catch { }
        }

        /// <summary>
        /// Draws an open arc with a filled arrowhead on a transparent size-by-size bitmap and
        /// returns it to the caller, who owns it. For size 14, pad 1.6 gives a rectangle at (1.6,
        /// 1.6) that is 14 - 3.2 - 0.5 = 10.3 pixels square.
        /// </summary>
        private static System.Drawing.Image CreateRefreshIcon(int size)
        {
            var bmp = new System.Drawing.Bitmap(size, size);
            using (var g = System.Drawing.Graphics.FromImage(bmp))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                // A transparent background lets the button's own color, including
                // MouseOverBackColor, show around the drawing.
                g.Clear(System.Drawing.Color.Transparent);
                // قوس أزرق داكن بدون تعبئة + رأس سهم مملوء في الجهة اليمنى.
                using (var colorPen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(40, 70, 110), 1.7f))
                {
                    colorPen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                    colorPen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                    float pad = 1.6f;
                    var rect = new System.Drawing.RectangleF(pad, pad, size - pad * 2 - 0.5f, size - pad * 2 - 0.5f);
                    // GDI+ measures angles clockwise from the positive x axis, so the arc runs
                    // from 50 to 300 degrees and leaves a 110-degree gap where the arrowhead sits.
                    g.DrawArc(colorPen, rect, 50f, 250f);
                    // For size 14 the arrow anchor is x = 11.9 - 0.4 = 11.5 and y = 1.6 + 10.3 *
                    // 0.42, about 5.93, near the right end of the arc.
                    float arrowX = rect.Right - 0.4f;
                    float arrowY = rect.Top + rect.Height * 0.42f;
                    using (var brush = new System.Drawing.SolidBrush(colorPen.Color))
                    {
                        // The triangle is placed relative to the anchor. For size 14 its corners
                        // are about (11.7, 1.73), (14.9, 6.53) and (8.7, 7.03), so it points down
                        // across the arc's right side.
                        g.FillPolygon(brush, new[]
                        {
                            new System.Drawing.PointF(arrowX + 0.2f, arrowY - 4.2f),
                            new System.Drawing.PointF(arrowX + 3.4f, arrowY + 0.6f),
                            new System.Drawing.PointF(arrowX - 2.8f, arrowY + 1.1f)
                        });
                    }
                }
            }
            return bmp;
        }

        /// <summary>
        /// Showing the Display tab only resyncs its check boxes, while showing the Tables tab
        /// rebuilds that tree completely. The Model and Reports tabs trigger nothing, and any
        /// exception from the helpers is swallowed.
        /// </summary>
        private void Tabs_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (ReferenceEquals(_tabs.SelectedTab, _tabDisplay)) ProjectExplorerDisplayTab.SyncChecks(_displayTree);
                else if (ReferenceEquals(_tabs.SelectedTab, _tabTables)) ProjectExplorerTablesTab.Rebuild(_tablesTree);
            }
            catch { }
        }

        /// <summary>
        /// Walks every node depth-first and rewrites the text of nodes whose tag exactly matches
        /// one of the listed folder or action tags. Tags not listed, such as root:model,
        /// root:props, action:stories or material:1, keep the text they were built with, so model
        /// entry names are never overwritten.
        /// </summary>
        private static void LocalizeListingParents(System.Windows.Forms.TreeNodeCollection nodes)
        {
            if (nodes == null) return;
            foreach (System.Windows.Forms.TreeNode node in nodes)
            {
                string tag = node?.Tag as string;
                if (tag != null)
                {
                    if (tag == "root:levels") node.Text = UiLang.T("Horizontal levels", "المستويات الافقية", "Горизонтальные уровни");
                    else if (tag == "root:elevs") node.Text = UiLang.T("Elevation sections", "المقاطع ايليفيشن", "Разрезы фасадов");
                    else if (tag == "root:sheets") node.Text = UiLang.T("Sheets", "لوحات الرسم", "Листы");
                    else if (tag == "view3d:full") node.Text = UiLang.T("Full 3D View", "عرض ثلاثي الأبعاد كامل", "Полный 3D вид");
                    else if (tag == "root:view3d") node.Text = UiLang.T("3D Views", "عروض ثلاثية الأبعاد", "3D виды");
                    else if (tag == "root:materials") node.Text = UiLang.T("Materials", "المواد", "Материалы");
                    else if (tag == "action:materials") node.Text = UiLang.T("Define Materials", "تعريف المواد", "Определить материалы");
                    else if (tag == "root:frameSections") node.Text = UiLang.T("Frame Sections", "مقاطع الإطار", "Сечения рам");
                    else if (tag == "action:frameSections") node.Text = UiLang.T("Define Frame Sections", "تعريف مقاطع الإطار", "Определить сечения рам");
                    else if (tag == "root:loadPatterns") node.Text = UiLang.T("Load Patterns", "نماذج الحمولات", "Виды нагрузок");
                    else if (tag == "action:loadPatterns") node.Text = UiLang.T("Define Load Patterns", "تعريف نماذج الحمولات", "Определить виды нагрузок");
                    else if (tag == "root:loadCases") node.Text = UiLang.T("Load Cases", "حالات التحميل", "Расчетные случаи");
                    else if (tag == "action:loadCases") node.Text = UiLang.T("Define Load Cases", "تعريف حالات التحميل", "Определить расчетные случаи");
                    else if (tag == "root:loadCombos") node.Text = UiLang.T("Load Combos", "تركيبات الأحمال", "Комбинации нагрузок");
                    else if (tag == "action:loadCombos") node.Text = UiLang.T("Define Load Combos", "تعريف تركيبات الأحمال", "Определить комбинации нагрузок");
                    else if (tag == "root:slabSections") node.Text = UiLang.T("Slab Sections", "مقاطع البلاطات", "Сечения плит");
                    else if (tag == "action:slabSections") node.Text = UiLang.T("Define Slab Sections", "تعريف مقاطع البلاطات", "Определить сечения плит");
                    else if (tag == "root:wallSections") node.Text = UiLang.T("Wall Sections", "مقاطع الجدران", "Сечения стен");
                    else if (tag == "action:wallSections") node.Text = UiLang.T("Define Wall Sections", "تعريف مقاطع الجدران", "Определить сечения стен");
                    else if (tag == "root:footingSections") node.Text = UiLang.T("Footing Sections", "مقاطع الأساسات", "Сечения фундаментов");
                    else if (tag == "action:footingSections") node.Text = UiLang.T("Define Footing Sections", "تعريف مقاطع الأساسات", "Определить сечения фундаментов");
                    else if (tag == "root:stairSections") node.Text = UiLang.T("Stair Sections", "مقاطع الأدراج", "Сечения лестниц");
                    else if (tag == "action:stairSections") node.Text = UiLang.T("Define Stair Sections", "تعريف مقاطع الأدراج", "Определить сечения лестниц");
                    else if (tag == "root:springs") node.Text = UiLang.T("Spring Properties", "خواص النوابض", "Свойства пружин");
                    else if (tag == "root:pointSprings") node.Text = UiLang.T("Point Springs", "نوابض نقطية", "Точечные пружины");
                    else if (tag == "action:pointSprings") node.Text = UiLang.T("Define Point Springs", "تعريف النوابض النقطية", "Определить точечные пружины");
                    else if (tag == "root:lineSprings") node.Text = UiLang.T("Line Springs", "نوابض خطية", "Линейные пружины");
                    else if (tag == "action:lineSprings") node.Text = UiLang.T("Define Line Springs", "تعريف النوابض الخطية", "Определить линейные пружины");
                    else if (tag == "root:areaSprings") node.Text = UiLang.T("Area Springs", "نوابض مساحية", "Поверхностные пружины");
                    else if (tag == "action:areaSprings") node.Text = UiLang.T("Define Area Springs", "تعريف النوابض المساحية", "Определить поверхностные пружины");
                    else if (tag == "root:diaphragms") node.Text = UiLang.T("Diaphragms", "الديافرامات", "Диафрагмы");
                    else if (tag == "action:diaphragms") node.Text = UiLang.T("Define Diaphragms", "تعريف الديافرامات", "Определить диафрагмы");
                    else if (tag == "root:groups") node.Text = UiLang.T("Groups", "المجموعات", "Группы");
                    else if (tag == "action:groups") node.Text = UiLang.T("Define Groups", "تعريف المجموعات", "Определить группы");
                    else if (tag == "root:massSources") node.Text = UiLang.T("Mass Sources", "مصادر الكتلة", "Источники массы");
                    else if (tag == "action:massSources") node.Text = UiLang.T("Define Mass Sources", "تعريف مصادر الكتلة", "Определить источники массы");
                    else if (tag == "root:beamGroups") node.Text = ProjectExplorerDesignGroups.TitleBeamGroups();
                    else if (tag == "root:columnGroups") node.Text = ProjectExplorerDesignGroups.TitleColumnGroups();
                    else if (tag == "action:beamGroups") node.Text = ProjectExplorerDesignGroups.TitleAssignBeamGroups();
                    else if (tag == "action:columnGroups") node.Text = ProjectExplorerDesignGroups.TitleAssignColumnGroups();
                    else if (tag == "jaezstory:-1") node.Text = ProjectExplorerDesignGroups.TitleUnassigned();
                }
                // The walk continues into children whether or not the parent's tag matched, so
                // recognized folders nested at any depth are still reached.
                if (node != null) LocalizeListingParents(node.Nodes);
            }
        }

        /// <summary>
        /// إعادة بناء الشجرة مع حفظ مكان المستخدم: العقدة المحددة وحالة التوسيع لكل عقدة وموضع التمرير.
        /// </summary>
        public void RefreshTree()
        {
            // The selection anchor and expanded keys are taken before Nodes.Clear, because
            // clearing discards the nodes they are read from.
            var selAnchor = CaptureNode(_tree.SelectedNode);
            var expanded = CaptureExpanded(_tree.Nodes);
            int scrollPos = 0;
            // CaptureScrollPos returns 0 before the handle exists, so the very first build
            // restores position 0.
            try { scrollPos = _tree.CaptureScrollPos(); } catch { }

            // BeginRestore stops redraw, holds the scroll position and sets RestoringView. While
            // that flag is set, WndProc drops TvmEnsureVisible messages and restores the scroll
            // after a caret selection, so reselecting a node later in this method does not scroll
            // the tree.
            _tree.BeginRestore();
            try
            {
                // BeginUpdate is closed in its own finally, so the tree cannot be left in update
                // mode if building throws partway.
                _tree.BeginUpdate();
                try
                {
                    _tree.Nodes.Clear();

                    // Folders created here with fixed English text (Model, Project, Structure
                    // Layout, Properties, Loads) and their action children have tags that
                    // LocalizeListingParents does not list, so they keep this text in every
                    // language.
                    var root = new TreeNode("Model") { Tag = "root:model" };
                    var project = new TreeNode("Project") { Tag = "root:project" };
                    project.Nodes.Add(ActionNode("Project Information", "action:projectInfo"));
                    project.Nodes.Add(ActionNode("Design Preferences", "action:designPrefs"));
                    root.Nodes.Add(project);

                    var layout = new TreeNode("Structure Layout") { Tag = "root:layout" };
                    layout.Nodes.Add(ActionNode("Stories", "action:stories"));
                    layout.Nodes.Add(ActionNode("Grids", "action:grids"));
                    root.Nodes.Add(layout);
                    var levelBlock = BuildHorizontalLevelsNode();
                    root.Nodes.Add(levelBlock);
                    var elevBlock = BuildElevationSectionsNode();
                    root.Nodes.Add(elevBlock);
                    var view3dBlock = Build3DViewsNode();
                    root.Nodes.Add(view3dBlock);
                    var sheetsBlock = BuildSheetsNode();
                    root.Nodes.Add(sheetsBlock);
                    var props = new TreeNode("Properties") { Tag = "root:props" };

                    // ListingFolder puts a "Define ..." action node first, so stored entries are
                    // appended after it and a material's index inside the folder is its position
                    // plus one when there are no gaps.
                    var materials = ListingFolder(
                        "Materials", "المواد", "Материалы",
                        "root:materials", "Define Materials", "تعريف المواد", "Определить материалы",
                        "action:materials");
                    try
                    {
                        // Store indices run from 1 to Material.Number inclusive. Failed or null
                        // lookups are skipped, and the tag keeps the store index: with Number 3
                        // and index 2 missing, the folder lists material:1 and material:3.
                        for (int i = 1; i <= Material.Number; i++)
                        {
                            MIBEZO.Classes.StructuralMaterial mat;
                            if (!MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out mat) || mat == null) continue;
                            // A blank stored name falls back to a numbered label, for example
                            // "Material 2".
                            string label = string.IsNullOrWhiteSpace(mat.Name) ? ("Material " + i.ToString()) : mat.Name;
                            materials.Nodes.Add(new TreeNode(label) { Tag = "material:" + i.ToString() });
                        }
                    }
                    catch { }
                    props.Nodes.Add(materials);

                    var frameSecs = ListingFolder(
                        "Frame Sections", "مقاطع الإطار", "Сечения рам",
                        "root:frameSections", "Define Frame Sections", "تعريف مقاطع الإطار", "Определить сечения рам",
                        "action:frameSections");
                    try
                    {
                        // This loop follows the material pattern. The "section:" prefix is one
                        // that IsElementContextTag and CanDeleteContextTag both accept, so these
                        // nodes get the context menu with Delete.
                        for (int i = 1; i <= Section.Number; i++)
                        {
                            MIBEZO.Classes.StructuralSection sec;
                            if (!MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out sec) || sec == null) continue;
                            string label = string.IsNullOrWhiteSpace(sec.Name) ? ("Section " + i.ToString()) : sec.Name;
                            frameSecs.Nodes.Add(new TreeNode(label) { Tag = "section:" + i.ToString() });
                        }
                    }
                    catch { }
                    props.Nodes.Add(frameSecs);

                    var slabSecs = ListingFolder(
                        "Slab Sections", "مقاطع البلاطات", "Сечения плит",
                        "root:slabSections", "Define Slab Sections", "تعريف مقاطع البلاطات", "Определить сечения плит",
                        "action:slabSections");
                    try
                    {
                        // Slab entries use the "slabsec:" tag prefix and fall back to "Slab n" for
                        // a blank name.
                        for (int i = 1; i <= Slab.Number; i++)
                        {
                            MIBEZO.Classes.StructuralSlab s;
                            if (!MIBEZO.Core.Model.SlabStoreAccess.TryGetSlab(i, out s) || s == null) continue;
                            string label = string.IsNullOrWhiteSpace(s.Name) ? ("Slab " + i.ToString()) : s.Name;
                            slabSecs.Nodes.Add(new TreeNode(label) { Tag = "slabsec:" + i.ToString() });
                        }
                    }
                    catch { }
                    props.Nodes.Add(slabSecs);

                    var wallSecs = ListingFolder(
                        "Wall Sections", "مقاطع الجدران", "Сечения стен",
                        "root:wallSections", "Define Wall Sections", "تعريف مقاطع الجدران", "Определить сечения стен",
                        "action:wallSections");
                    try
                    {
                        // Wall entries use the "wallsec:" tag prefix and fall back to "Wall n" for
                        // a blank name.
                        for (int i = 1; i <= Wall.Number; i++)
                        {
                            MIBEZO.Classes.StructuralWall wl;
                            if (!MIBEZO.Core.Model.WallStoreAccess.TryGetWall(i, out wl) || wl == null) continue;
                            string label = string.IsNullOrWhiteSpace(wl.Name) ? ("Wall " + i.ToString()) : wl.Name;
                            wallSecs.Nodes.Add(new TreeNode(label) { Tag = "wallsec:" + i.ToString() });
                        }
                    }
                    catch { }
                    props.Nodes.Add(wallSecs);

                    var footingSecs = ListingFolder(
                        "Footing Sections", "مقاطع الأساسات", "Сечения фундаментов",
                        "root:footingSections", "Define Footing Sections", "تعريف مقاطع الأساسات", "Определить сечения фундаментов",
                        "action:footingSections");
                    try
                    {
                        // Footing entries use the "footingsec:" tag prefix and fall back to
                        // "Footing n" for a blank name.
                        for (int i = 1; i <= Footing.Number; i++)
                        {
                            MIBEZO.Classes.StructuralFooting fo;
                            if (!MIBEZO.Core.Model.FootingStoreAccess.TryGetFooting(i, out fo) || fo == null) continue;
                            string label = string.IsNullOrWhiteSpace(fo.Name) ? ("Footing " + i.ToString()) : fo.Name;
                            footingSecs.Nodes.Add(new TreeNode(label) { Tag = "footingsec:" + i.ToString() });
                        }
                    }
                    catch { }
                    props.Nodes.Add(footingSecs);

                    var stairSecs = ListingFolder(
                        "Stair Sections", "مقاطع الأدراج", "Сечения лестниц",
                        "root:stairSections", "Define Stair Sections", "تعريف مقاطع الأدراج", "Определить сечения лестниц",
                        "action:stairSections");
                    try
                    {
                        // Stair sections are labeled from their LABEL field rather than a Name,
                        // falling back to "Stair n".
                        for (int i = 1; i <= StairSection.Number; i++)
                        {
                            MIBEZO.Classes.StructuralStairSection ss;
                            if (!MIBEZO.Core.Model.StairSectionStoreAccess.TryGet(i, out ss) || ss == null) continue;
                            string label = string.IsNullOrWhiteSpace(ss.LABEL) ? ("Stair " + i.ToString()) : ss.LABEL;
                            stairSecs.Nodes.Add(new TreeNode(label) { Tag = "stairsec:" + i.ToString() });
                        }
                    }
                    catch { }
                    props.Nodes.Add(stairSecs);

                    // Rebar sizes are only an action node; no stored entries are listed under it.
                    props.Nodes.Add(ActionNode("Reinforcing Bar Sizes", "action:rebarSizes"));

                    // The spring folder has no Define action of its own; it only groups the point,
                    // line and area listing folders built below.
                    var springs = new TreeNode(UiLang.T("Spring Properties", "خواص النوابض", "Свойства пружин")) { Tag = "root:springs" };
                    var pointSprs = ListingFolder("Point Springs", "نوابض نقطية", "Точечные пружины",
                        "root:pointSprings", "Define Point Springs", "تعريف النوابض النقطية", "Определить точечные пружины",
                        "action:pointSprings");
                    try
                    {
                        for (int i = 1; i <= PointSpring.Number; i++)
                        {
                            MIBEZO.Classes.StructuralPointSpring ps;
                            if (!MIBEZO.Core.Model.SpringStoreAccess.TryGetPointSpring(i, out ps) || ps == null) continue;
                            string label = string.IsNullOrWhiteSpace(ps.Name) ? ("PSpr " + i.ToString()) : ps.Name;
                            pointSprs.Nodes.Add(new TreeNode(label) { Tag = "pspring:" + i.ToString() });
                        }
                    }
                    catch { }
                    springs.Nodes.Add(pointSprs);
                    var lineSprs = ListingFolder("Line Springs", "نوابض خطية", "Линейные пружины",
                        "root:lineSprings", "Define Line Springs", "تعريف النوابض الخطية", "Определить линейные пружины",
                        "action:lineSprings");
                    try
                    {
                        for (int i = 1; i <= LineSpring.Number; i++)
                        {
                            MIBEZO.Classes.StructuralLineSpring ls;
                            if (!MIBEZO.Core.Model.SpringStoreAccess.TryGetLineSpring(i, out ls) || ls == null) continue;
                            string label = string.IsNullOrWhiteSpace(ls.Name) ? ("LSpr " + i.ToString()) : ls.Name;
                            lineSprs.Nodes.Add(new TreeNode(label) { Tag = "lspring:" + i.ToString() });
                        }
                    }
                    catch { }
                    springs.Nodes.Add(lineSprs);
                    var areaSprs = ListingFolder("Area Springs", "نوابض مساحية", "Поверхностные пружины",
                        "root:areaSprings", "Define Area Springs", "تعريف النوابض المساحية", "Определить поверхностные пружины",
                        "action:areaSprings");
                    try
                    {
                        for (int i = 1; i <= AreaSpring.Number; i++)
                        {
                            MIBEZO.Classes.StructuralAreaSpring asp;
                            if (!MIBEZO.Core.Model.SpringStoreAccess.TryGetAreaSpring(i, out asp) || asp == null) continue;
                            // The area spring fallback has no space before the number, giving
                            // labels such as "ASpr4", unlike "PSpr 4" and "LSpr 4".
                            string label = string.IsNullOrWhiteSpace(asp.Name) ? ("ASpr" + i.ToString()) : asp.Name;
                            areaSprs.Nodes.Add(new TreeNode(label) { Tag = "aspring:" + i.ToString() });
                        }
                    }
                    catch { }
                    springs.Nodes.Add(areaSprs);
                    props.Nodes.Add(springs);

                    var diaphs = ListingFolder(
                        "Diaphragms", "الديافرامات", "Диафрагмы",
                        "root:diaphragms", "Define Diaphragms", "تعريف الديافرامات", "Определить диафрагмы",
                        "action:diaphragms");
                    try
                    {
                        // Diaphragm names come from the Diaphragms.Name array, read only when the
                        // index is inside it; a missing or blank name becomes "Diaph n".
                        for (int i = 1; i <= Diaphragms.Number; i++)
                        {
                            string nm = Diaphragms.Name != null && i < Diaphragms.Name.Length ? Diaphragms.Name[i] : null;
                            if (string.IsNullOrWhiteSpace(nm)) nm = "Diaph " + i.ToString();
                            diaphs.Nodes.Add(new TreeNode(nm) { Tag = "diaph:" + i.ToString() });
                        }
                    }
                    catch { }
                    props.Nodes.Add(diaphs);

                    root.Nodes.Add(props);
                    // The structural objects folder and the beam and column design-group folders
                    // come from helper builders. Of these, only the structural objects folder is
                    // expanded on the first build.
                    var jaez = ProjectExplorerStructuralObjects.Build();
                    root.Nodes.Add(jaez);
                    var jaezDesignBeam = ProjectExplorerDesignGroups.BuildBeamGroups();
                    root.Nodes.Add(jaezDesignBeam);
                    var jaezDesignColumn = ProjectExplorerDesignGroups.BuildColumnGroups();
                    root.Nodes.Add(jaezDesignColumn);

                    var groups = ListingFolder(
                        "Groups", "المجموعات", "Группы",
                        "root:groups", "Define Groups", "تعريف المجموعات", "Определить группы",
                        "action:groups");
                    // The fixed "All" entry comes right after the Define action and before the
                    // numbered groups, and its tag group:all carries no number.
                    groups.Nodes.Add(new TreeNode("All") { Tag = "group:all" });
                    try
                    {
                        for (int i = 1; i <= GroupsElements.Number; i++)
                        {
                            string grLabel = GroupsElements.Name[i];
                            if (string.IsNullOrWhiteSpace(grLabel)) grLabel = "Group " + i.ToString();
                            groups.Nodes.Add(new TreeNode(grLabel) { Tag = "group:" + i.ToString() });
                        }
                    }
                    catch { }
                    root.Nodes.Add(groups);

                    var loads = new TreeNode("Loads") { Tag = "root:loads" };
                    loads.Nodes.Add(ActionNode("Functions", "action:functions"));

                    var loadPatterns = ListingFolder(
                        "Load Patterns", "نماذج الحمولات", "Виды нагрузок",
                        "root:loadPatterns", "Define Load Patterns", "تعريف نماذج الحمولات", "Определить виды нагрузок",
                        "action:loadPatterns");
                    try
                    {
                        for (int i = 1; i <= Loads.Number; i++)
                        {
                            // Load patterns, cases and combos are fetched with Ensure* calls
                            // instead of TryGet. A null result still produces a node, labeled
                            // "Pattern n", "Case n" or "Combo n".
                            var lp = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i);
                            string label = string.IsNullOrWhiteSpace(lp?.Name) ? ("Pattern " + i.ToString()) : lp.Name;
                            loadPatterns.Nodes.Add(new TreeNode(label) { Tag = "loadPattern:" + i.ToString() });
                        }
                    }
                    catch { }
                    loads.Nodes.Add(loadPatterns);

                    var massSources = ListingFolder(
                        "Mass Sources", "مصادر الكتلة", "Источники массы",
                        "root:massSources", "Define Mass Sources", "تعريف مصادر الكتلة", "Определить источники массы",
                        "action:massSources");
                    try
                    {
                        // Exactly one mass source node is added, always tagged massSource:1, and a
                        // blank name falls back to "MsSrc1".
                        string msName = MassSource.Name;
                        if (string.IsNullOrWhiteSpace(msName)) msName = "MsSrc1";
                        massSources.Nodes.Add(new TreeNode(msName) { Tag = "massSource:1" });
                    }
                    catch { }
                    loads.Nodes.Add(massSources);
                    loads.Nodes.Add(ActionNode("Modal Cases", "action:modalCases"));

                    var loadCases = ListingFolder(
                        "Load Cases", "حالات التحميل", "Расчетные случаи",
                        "root:loadCases", "Define Load Cases", "تعريف حالات التحميل", "Определить расчетные случаи",
                        "action:loadCases");
                    try
                    {
                        for (int i = 1; i <= LoadsCase.Number; i++)
                        {
                            var lc = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i);
                            string label = string.IsNullOrWhiteSpace(lc?.Name) ? ("Case " + i.ToString()) : lc.Name;
                            loadCases.Nodes.Add(new TreeNode(label) { Tag = "loadCase:" + i.ToString() });
                        }
                    }
                    catch { }
                    loads.Nodes.Add(loadCases);

                    var loadCombos = ListingFolder(
                        "Load Combos", "تركيبات الأحمال", "Комбинации нагрузок",
                        "root:loadCombos", "Define Load Combos", "تعريف تركيبات الأحمال", "Определить комбинации нагрузок",
                        "action:loadCombos");
                    try
                    {
                        for (int i = 1; i <= LoadsCombination.Number; i++)
                        {
                            var lco = MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCombination(i);
                            string label = string.IsNullOrWhiteSpace(lco?.Name) ? ("Combo " + i.ToString()) : lco.Name;
                            loadCombos.Nodes.Add(new TreeNode(label) { Tag = "loadCombo:" + i.ToString() });
                        }
                    }
                    catch { }
                    loads.Nodes.Add(loadCombos);

                    root.Nodes.Add(loads);

                    // The root is attached only after its whole subtree is built, so the tree sees
                    // one insertion of a complete branch.
                    _tree.Nodes.Add(root);
                    // An empty captured set means either the first build or that the user had
                    // every node collapsed; both cases reopen the default folders.
                    if (expanded.Count > 0)
                        RestoreExpanded(_tree.Nodes, expanded);
                    else
                    {
                        // أول بناء: فتح العقد الرئيسية
                        root.Expand();
                        project.Expand();
                        layout.Expand();
                        levelBlock.Expand();
                        elevBlock.Expand();
                        view3dBlock.Expand();
                        sheetsBlock.Expand();
                        props.Expand();
                        jaez.Expand();
                        groups.Expand();
                        loads.Expand();
                    }
                }
                finally
                {
                    // EndUpdate runs before ApplySelection, so the selection is applied to nodes
                    // the tree has already laid out.
                    _tree.EndUpdate();
                }

                // ApplySelection runs while RestoringView is still set, so selecting the node
                // keeps the held scroll position instead of scrolling it into view.
                ApplySelection(selAnchor);
                // استعادة موضع التمرير أثناء التجميد حتى لا يتبدّل موقع الشجرة بعد إعادة البناء.
                try { _tree.RestoreScrollPos(scrollPos); } catch { }
            }
            finally
            {
                // The scroll is put back before EndRestore, inside EndRestore before and after the
                // repaint, and once more afterward, so whichever step moves the view is followed
                // by another restore.
                try { _tree.RestoreScrollPos(scrollPos); } catch { }
                _tree.EndRestore();
                // بعد فك التجميد أيضاً
                try { _tree.RestoreScrollPos(scrollPos); } catch { }
            }

            // The display tree's checks are resynced after every Model rebuild, including rebuilds
            // caused by DrawingSheetStore changes.
            try { ProjectExplorerDisplayTab.SyncChecks(_displayTree); } catch { }
        }

        /// <summary>يلغي تحديد عقدة المشهد (مسقط أفقي/واجهة/ثلاثي الأبعاد) إن كانت هي المحددة.</summary>
        public void ClearStaleViewSelection()
        {
            if (IsDisposed) return;
            if (InvokeRequired) { try { BeginInvoke(ClearStaleViewSelection); } catch { } return; }
            try
            {
                string tag = _tree.SelectedNode?.Tag as string;
                if (tag == null) return;
                if (tag.StartsWith("elev:", StringComparison.Ordinal)
                    || tag.StartsWith("planstory:", StringComparison.Ordinal)
                    || tag.StartsWith("view3d:", StringComparison.Ordinal))
                    _tree.SelectedNode = null;
            }
            catch { }
        }

        /// <summary>
        /// A null anchor, meaning nothing was selected before the rebuild, resolves to null, and
        /// the tree's selection is left as the rebuild left it.
        /// </summary>
        private void ApplySelection(NodeAnchor selAnchor)
        {
            try
            {
                // إعادة تحديد العقدة السابقة صراحةً
                var selNew = ResolveNode(_tree.Nodes, selAnchor);
                if (selNew != null) _tree.SelectedNode = selNew;
            }
            catch { }
        }

        // ===== حفظ/استعادة الموضع =====

        private sealed class NodeAnchor
        {
            public string Tag;
            public string Text;
            public int[] IndexPath;
        }

        /// <summary>
        /// Returns null for no node, which ApplySelection treats as nothing to reselect.
        /// </summary>
        private static NodeAnchor CaptureNode(TreeNode node)
        {
            if (node == null) return null;
            return new NodeAnchor { Tag = node.Tag as string, Text = node.Text, IndexPath = IndexPathOf(node) };
        }

        /// <summary>
        /// Keys come from NodeKey. Tagged nodes therefore keep their expansion even if their
        /// position changes between rebuilds, and untagged nodes are matched by index path.
        /// </summary>
        private static HashSet<string> CaptureExpanded(TreeNodeCollection nodes)
        {
            var set = new HashSet<string>();
            CollectExpanded(nodes, set);
            return set;
        }

        private static void CollectExpanded(TreeNodeCollection nodes, HashSet<string> tags)
        {
            if (nodes == null) return;
            foreach (TreeNode n in nodes)
            {
                // Every node's own IsExpanded is recorded, including nodes under collapsed
                // parents, so reopening a parent later shows its children as the user left them.
                if (n.IsExpanded) tags.Add(NodeKey(n));
                CollectExpanded(n.Nodes, tags);
            }
        }

        /// <summary>
        /// Works top-down: each node is expanded or collapsed by key lookup, then its children are
        /// handled the same way.
        /// </summary>
        private static void RestoreExpanded(TreeNodeCollection nodes, HashSet<string> tags)
        {
            if (nodes == null || tags == null) return;
            foreach (TreeNode n in nodes)
            {
                if (tags.Contains(NodeKey(n))) n.Expand(); else n.Collapse();
                RestoreExpanded(n.Nodes, tags);
            }
        }

        /// <summary>
        /// Tries the tag first, then the index path, then the text. For example, with selected
        /// material:3 at path [0,6,0,3], if material 3 is deleted the path picks the node now in
        /// that slot, or the Materials folder when the slot is gone. Because FindByIndexPath
        /// returns the deepest node it reached, the text lookup only runs when even the first index
        /// is out of range.
        /// </summary>
        private static TreeNode ResolveNode(TreeNodeCollection roots, NodeAnchor anchor)
        {
            if (anchor == null || roots == null) return null;
            if (!string.IsNullOrEmpty(anchor.Tag))
            {
                var byTag = FindByTag(roots, anchor.Tag);
                if (byTag != null) return byTag;
            }
            var byPath = FindByIndexPath(roots, anchor.IndexPath);
            if (byPath != null) return byPath;
            if (!string.IsNullOrEmpty(anchor.Text)) return FindByText(roots, anchor.Text);
            return null;
        }

        /// <summary>
        /// Depth-first, parent before children; with duplicate tags, the first match in display
        /// order wins.
        /// </summary>
        private static TreeNode FindByTag(TreeNodeCollection nodes, string tag)
        {
            if (nodes == null || string.IsNullOrEmpty(tag)) return null;
            foreach (TreeNode n in nodes)
            {
                string nt = n.Tag as string;
                if (nt != null && nt == tag) return n;
                var c = FindByTag(n.Nodes, tag);
                if (c != null) return c;
            }
            return null;
        }

        /// <summary>
        /// Same depth-first order as FindByTag, so among nodes with equal text the first in display
        /// order is returned.
        /// </summary>
        private static TreeNode FindByText(TreeNodeCollection nodes, string text)
        {
            if (nodes == null || string.IsNullOrEmpty(text)) return null;
            foreach (TreeNode n in nodes)
            {
                if (n.Text == text) return n;
                var c = FindByText(n.Nodes, text);
                if (c != null) return c;
            }
            return null;
        }

        /// <summary>
        /// Follows one child index per level. When an index is out of range it returns the deepest
        /// node reached so far, and it returns null only when the first step fails or the path is
        /// empty.
        /// </summary>
        private static TreeNode FindByIndexPath(TreeNodeCollection roots, int[] path)
        {
            if (roots == null || path == null || path.Length == 0) return null;
            TreeNodeCollection cur = roots;
            TreeNode found = null;
            for (int d = 0; d < path.Length; d++)
            {
                int i = path[d];
                if (cur == null || i < 0 || i >= cur.Count) return found;
                found = cur[i];
                cur = found.Nodes;
            }
            return found;
        }

        /// <summary>
        /// Builds the path root-first by prepending each ancestor's Index. A material three entries
        /// into the Materials folder under Properties gives [0,6,0,3].
        /// </summary>
        private static int[] IndexPathOf(TreeNode node)
        {
            var list = new System.Collections.Generic.List<int>();
            TreeNode cur = node;
            while (cur != null) { list.Insert(0, cur.Index); cur = cur.Parent; }
            return list.ToArray();
        }

        /// <summary>
        /// The "t:" and "i:" prefixes keep tag keys apart from path keys. A tag of root:model gives
        /// "t:root:model", and an untagged node at path [0,2] gives "i:0/2".
        /// </summary>
        private static string NodeKey(TreeNode node)
        {
            if (node == null) return "";
            string t = node.Tag as string;
            if (t != null && t.Length > 0) return "t:" + t;
            return "i:" + string.Join("/", IndexPathOf(node));
        }

        // ===== بناء العقد =====

        private static TreeNode ActionNode(string text, string tag)
        {
            return new TreeNode(text) { Tag = tag };
        }

        /// <summary>
        /// Builds a folder node with one Define action child; both texts are passed in English,
        /// Arabic and Russian to UiLang.T.
        /// </summary>
        private static TreeNode ListingFolder(
            string folderEn, string folderAr, string folderRu, string folderTag,
            string cmdEn, string cmdAr, string cmdRu, string actionTag)
        {
            var folder = new TreeNode(UiLang.T(folderEn, folderAr, folderRu)) { Tag = folderTag };
            folder.Nodes.Add(ActionNode(UiLang.T(cmdEn, cmdAr, cmdRu), actionTag));
            return folder;
        }

        // ===== بيانات الإسقاط والقطوع =====

        /// <summary>المستويات الأفقية من جدول مستويات الرسم، أو من طوابق النموذج عند غيابه.</summary>
        private static TreeNode BuildHorizontalLevelsNode()
        {
            var folder = new TreeNode(UiLang.T("Horizontal levels", "المستويات الافقية", "Горизонтальные уровни")) { Tag = "root:levels" };
            try
            {
                var labels = new System.Collections.Generic.List<string>();
                var zs = new System.Collections.Generic.List<double>();
                if (DROWcls.AllLevels >= 1 && DROWcls.levelName != null && DROWcls.levelValue != null)
                {
                    for (int i = 1; i <= DROWcls.AllLevels && i < DROWcls.levelName.Length && i < DROWcls.levelValue.Length; i++)
                    {
                        labels.Add(DROWcls.levelName[i] ?? "");
                        zs.Add(DROWcls.levelValue[i]);
                    }
                }
                else
                    CollectPlanLevelsFallback(labels, zs);
                // من آخر مستوى في القائمة إلى أولها.
                for (int k = labels.Count; k >= 1; k--)
                {
                    string name = labels[k - 1];
                    // A blank first entry becomes "Base" and any other blank entry becomes "Level
                    // k", for example "Level 3".
                    if (string.IsNullOrWhiteSpace(name)) name = k == 1 ? "Base" : ("Level " + k.ToString());
                    // The label shows the elevation with two decimals in the current culture after
                    // two spaces, for example "Roof  (12.50)".
                    string lvl = name + "  (" + zs[k - 1].ToString("0.00") + ")";
                    folder.Nodes.Add(new TreeNode(lvl) { Tag = "planstory:" + k.ToString() });
                }
            }
            catch { }
            return folder;
        }

        /// <summary>
        /// Collects model stories 0 through n, then the reference levels whose LevelVisible value
        /// is 0, skipping any elevation already seen by exact double equality so the first name
        /// wins. The result is sorted by ascending elevation: stories at 0, 3 and 6 plus reference
        /// levels at 3 and 1.5 give 0, 1.5, 3, 6.
        /// </summary>
        private static void CollectPlanLevelsFallback(System.Collections.Generic.List<string> names, System.Collections.Generic.List<double> zs)
        {
            var seen = new System.Collections.Generic.List<double>();
            var fromModel = new System.Collections.Generic.List<string>();
            int n = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers();
            for (int k = 0; k <= n; k++)
            {
                double z = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(k);
                bool dup = false;
                for (int j = 0; j < seen.Count; j++) if (seen[j] == z) { dup = true; break; }
                if (dup) continue;
                string nm = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryName(k);
                if (string.IsNullOrWhiteSpace(nm)) nm = k == 0 ? "Base" : ("Story" + k.ToString());
                seen.Add(z); fromModel.Add(nm);
            }
            try
            {
                for (int i = 1; i <= Myglobals.LevelNumbers; i++)
                {
                    if (Myglobals.LevelVisible[i] != 0) continue;
                    double z = Myglobals.LevelLevel[i];
                    bool dup = false;
                    for (int j = 0; j < seen.Count; j++) if (seen[j] == z) { dup = true; break; }
                    if (dup) continue;
                    string nm = Myglobals.LevelID[i]; if (string.IsNullOrEmpty(nm)) nm = ("Ref P" + i.ToString());
                    seen.Add(z); fromModel.Add(nm);
                }
            }
            catch { }
            // Sorting an index array keeps each name paired with its elevation. The sort is not
            // stable, but duplicates were already removed, so no two elevations compare equal.
            var idx = new int[seen.Count];
            for (int i = 0; i < idx.Length; i++) idx[i] = i;
            System.Array.Sort(idx, (a, b) => seen[a].CompareTo(seen[b]));
            for (int i = 0; i < idx.Length; i++) { names.Add(fromModel[idx[i]]); zs.Add(seen[idx[i]]); }
        }

        /// <summary>
        /// For each elevation, the grid line number comes from Myglobals.elevGridLine and, when
        /// that is not positive or throws, from ElevationStoreAccess. The grid line's name becomes
        /// the label, otherwise "Elevation i", and the tag carries both numbers, for example
        /// elev:2:5, or elev:3:0 when no grid line was found.
        /// </summary>
        private static TreeNode BuildElevationSectionsNode()
        {
            var folder = new TreeNode(UiLang.T("Elevation sections", "المقاطع ايليفيشن", "Разрезы фасадов")) { Tag = "root:elevs" };
            try
            {
                int nElev = Myglobals.elevNumbers;
                for (int i = 1; i <= nElev; i++)
                {
                    int gl = 0;
                    try { gl = Myglobals.elevGridLine[i]; } catch { }
                    if (gl <= 0)
                    {
                        MIBEZO.Classes.StructuralElevationView ev;
                        if (MIBEZO.Core.Model.ElevationStoreAccess.TryGet(i, out ev) && ev != null) gl = ev.GridLine;
                    }
                    string label = null;
                    if (gl > 0)
                    {
                        MIBEZO.Classes.StructuralGridLine gr;
                        if (MIBEZO.Core.Model.GridStoreAccess.TryGetGridLine(gl, out gr) && gr != null)
                            label = gr.Name;
                    }
                    if (string.IsNullOrWhiteSpace(label)) label = "Elevation " + i.ToString();
                    folder.Nodes.Add(new TreeNode(label) { Tag = "elev:" + i.ToString() + ":" + gl.ToString() });
                }
            }
            catch { }
            return folder;
        }

        /// <summary>
        /// The New Sheet action comes first, then each non-null sheet in store order, tagged with
        /// its Id formatted with the "N" format string.
        /// </summary>
        private static TreeNode BuildSheetsNode()
        {
            var folder = new TreeNode(UiLang.T("Sheets", "لوحات الرسم", "Листы")) { Tag = "root:sheets" };
            folder.Nodes.Add(ActionNode(UiLang.T("New Sheet", "لوحة جديدة", "Новый лист"), "action:newSheet"));
            try
            {
                for (int i = 0; i < DrawingSheetStore.Sheets.Count; i++)
                {
                    var sheet = DrawingSheetStore.Sheets[i];
                    if (sheet == null) continue;
                    folder.Nodes.Add(new TreeNode(sheet.DisplayTitle) { Tag = "sheet:" + sheet.Id.ToString("N") });
                }
            }
            catch { }
            return folder;
        }

        /// <summary>
        /// Holds a single fixed child, view3d:full, which LocalizeListingParents retitles along
        /// with the folder.
        /// </summary>
        private static TreeNode Build3DViewsNode()
        {
            var folder = new TreeNode(UiLang.T("3D Views", "عروض ثلاثية الأبعاد", "3D виды")) { Tag = "root:view3d" };
            folder.Nodes.Add(new TreeNode(UiLang.T("Full 3D View", "عرض ثلاثي الأبعاد كامل", "Полный 3D вид")) { Tag = "view3d:full" });
            return folder;
        }

        // ===== النقر، النقر المزدوج وقائمة السياق =====

        private void Tree_MouseDown(object sender, MouseEventArgs e)
        {
            if (e == null || e.Button != MouseButtons.Left)
            {
                _doubleClickAnchor = null;
                return;
            }
            try { _doubleClickAnchor = _tree.GetNodeAt(e.Location); }
            catch { _doubleClickAnchor = null; }
        }

        /// <summary>
        /// Untagged nodes and clicks on the expand glyph or indent area are ignored. A right click
        /// opens the element menu, and a left click raises SelectRequested only for jaez:, frame:,
        /// shell: and joint: tags; other tags do nothing on a single click.
        /// </summary>
        private void Tree_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e == null) return;
            string tag = e.Node?.Tag as string;
            if (tag == null || tag.Length == 0) return;
            TreeViewHitTestInfo hit = _tree.HitTest(e.Location);
            if (hit.Location == TreeViewHitTestLocations.PlusMinus
                || hit.Location == TreeViewHitTestLocations.Indent) return; // النقر على رمز التوسيع أو الإزاحة
            if (e.Button == MouseButtons.Right)
            {
                ShowElementContextMenu(e.Node, tag, e.Location);
                return;
            }
            if (e.Button != MouseButtons.Left) return;
            if (tag.StartsWith("jaez:", StringComparison.Ordinal) || tag.StartsWith("frame:", StringComparison.Ordinal)
                || tag.StartsWith("shell:", StringComparison.Ordinal) || tag.StartsWith("joint:", StringComparison.Ordinal))
                SelectRequested?.Invoke(this, tag);
        }

        /// <summary>
        /// Lists the tag prefixes that get the element context menu. Joints and strips are included
        /// here even though they cannot be deleted.
        /// </summary>
        private static bool IsElementContextTag(string tag)
        {
            if (string.IsNullOrEmpty(tag)) return false;
            return tag.StartsWith("frame:", StringComparison.Ordinal)
                || tag.StartsWith("shell:", StringComparison.Ordinal)
                || tag.StartsWith("joint:", StringComparison.Ordinal)
                || tag.StartsWith("strip:", StringComparison.Ordinal)
                || tag.StartsWith("section:", StringComparison.Ordinal)
                || tag.StartsWith("slabsec:", StringComparison.Ordinal)
                || tag.StartsWith("wallsec:", StringComparison.Ordinal)
                || tag.StartsWith("footingsec:", StringComparison.Ordinal)
                || tag.StartsWith("stairsec:", StringComparison.Ordinal);
        }

        /// <summary>
        /// Same prefixes as IsElementContextTag minus joint: and strip:, so those two show only
        /// Show Properties.
        /// </summary>
        private static bool CanDeleteContextTag(string tag)
        {
            if (string.IsNullOrEmpty(tag)) return false;
            return tag.StartsWith("frame:", StringComparison.Ordinal)
                || tag.StartsWith("shell:", StringComparison.Ordinal)
                || tag.StartsWith("section:", StringComparison.Ordinal)
                || tag.StartsWith("slabsec:", StringComparison.Ordinal)
                || tag.StartsWith("wallsec:", StringComparison.Ordinal)
                || tag.StartsWith("footingsec:", StringComparison.Ordinal)
                || tag.StartsWith("stairsec:", StringComparison.Ordinal);
        }

        /// <summary>
        /// Selects the right-clicked node so the highlight matches the menu, stores the tag for the
        /// menu items, and shows Delete and its separator only for deletable tags.
        /// ContextMenuStrip.Show returns immediately, so SelectRequested for frame, shell or joint
        /// nodes is raised while the menu is already open.
        /// </summary>
        private void ShowElementContextMenu(TreeNode node, string tag, Point location)
        {
            if (node == null || !IsElementContextTag(tag) || _elementMenu == null) return;
            _tree.SelectedNode = node;
            _contextTag = tag;
            _miDelete.Visible = CanDeleteContextTag(tag);
            if (_elementMenu.Items.Count > 1) _elementMenu.Items[1].Visible = _miDelete.Visible;
            _elementMenu.Show(_tree, location);
            if (tag.StartsWith("frame:", StringComparison.Ordinal) || tag.StartsWith("shell:", StringComparison.Ordinal) || tag.StartsWith("joint:", StringComparison.Ordinal))
            {
                try { SelectRequested?.Invoke(this, tag); } catch { }
            }
        }

        /// <summary>
        /// Raises ActionRequested only for leaf nodes whose tag has one of the listed prefixes.
        /// Folders return early, so a double-click on them just toggles expansion, and leaves such
        /// as group:, loadPattern:, loadCase: and loadCombo: raise nothing here.
        /// </summary>
        private void Tree_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            string tag = e?.Node?.Tag as string;
            if (tag == null || tag.Length == 0) return;
            TreeViewHitTestInfo hit = _tree.HitTest(e.Location);
            if (hit.Location == TreeViewHitTestLocations.PlusMinus
                || hit.Location == TreeViewHitTestLocations.Indent) return;
            // The double-clicked node must be the very object stored on the last left press; if a
            // rebuild replaced the nodes in between, the objects differ and nothing is raised.
            if (!ReferenceEquals(e.Node, _doubleClickAnchor)) return;
            if (e.Node.Nodes.Count > 0) return;
            if (tag.StartsWith("action:", StringComparison.Ordinal)
                || tag.StartsWith("frame:", StringComparison.Ordinal)
                || tag.StartsWith("joint:", StringComparison.Ordinal)
                || tag.StartsWith("shell:", StringComparison.Ordinal)
                || tag.StartsWith("strip:", StringComparison.Ordinal)
                || tag.StartsWith("planstory:", StringComparison.Ordinal)
                || tag.StartsWith("elev:", StringComparison.Ordinal)
                || tag.StartsWith("view3d:", StringComparison.Ordinal)
                || tag.StartsWith("sheet:", StringComparison.Ordinal)
                || tag.StartsWith("jaez:", StringComparison.Ordinal)
                || tag.StartsWith("aamood:", StringComparison.Ordinal)
                || tag.StartsWith("material:", StringComparison.Ordinal)
                || tag.StartsWith("section:", StringComparison.Ordinal)
                || tag.StartsWith("slabsec:", StringComparison.Ordinal)
                || tag.StartsWith("wallsec:", StringComparison.Ordinal)
                || tag.StartsWith("footingsec:", StringComparison.Ordinal)
                || tag.StartsWith("stairsec:", StringComparison.Ordinal)
                || tag.StartsWith("pspring:", StringComparison.Ordinal)
                || tag.StartsWith("lspring:", StringComparison.Ordinal)
                || tag.StartsWith("aspring:", StringComparison.Ordinal)
                || tag.StartsWith("diaph:", StringComparison.Ordinal)
                || tag.StartsWith("massSource:", StringComparison.Ordinal))
                ActionRequested?.Invoke(this, tag);
        }

        /// <summary>
        /// Returns a handle to use in a using block. It stops the control's painting and holds the
        /// tree's scroll until disposed, and disposing it more than once has no further effect.
        /// </summary>
        public IDisposable FreezeView()
        {
            return new ExplorerViewFreeze(this);
        }

        /// <summary>
        /// Records the current scroll position now and puts it back when the returned handle is
        /// disposed.
        /// </summary>
        public IDisposable PinScroll()
        {
            return new TreeScrollPin(_tree);
        }

        /// <summary>
        /// Sends WM_SETREDRAW to the whole control and does nothing before the handle exists; only
        /// a missing entry point or DLL is caught.
        /// </summary>
        private void SetControlRedraw(bool redraw)
        {
            if (!IsHandleCreated) return;
            // Where user32 is not there (Mono), drawing is simply not suspended.
            try { SendMessage(Handle, WmSetRedraw, redraw ? new IntPtr(1) : IntPtr.Zero, IntPtr.Zero); }
            catch (EntryPointNotFoundException) { }
            catch (DllNotFoundException) { }
        }

        /// <summary>
        /// Stops painting the whole control, then starts a tree restore. Dispose undoes these in
        /// reverse order and forces a repaint, because painting that was skipped while redraw was
        /// off would otherwise wait for the next invalidation.
        /// </summary>
        private sealed class ExplorerViewFreeze : IDisposable
        {
            private readonly ProjectExplorerControl _host;
            private bool _done;

            public ExplorerViewFreeze(ProjectExplorerControl host)
            {
                _host = host;
                try { host.SetControlRedraw(false); } catch { }
                // BeginRestore captures the scroll only when no position is already held, so an
                // existing hold is kept.
                try { host._tree.BeginRestore(); } catch { }
            }

            public void Dispose()
            {
                if (_done) return;
                _done = true;
                // A disposed host is left alone, and the _done flag is set first so a later
                // Dispose call returns at once.
                if (_host == null || _host.IsDisposed) return;
                try { _host._tree.EndRestore(); } catch { }
                try { _host.SetControlRedraw(true); } catch { }
                try
                {
                    _host.Invalidate(true);
                    _host.Update();
                }
                catch { }
            }
        }

        /// <summary>Restores the scroll position captured at creation when disposed.</summary>
        private struct TreeScrollPin : IDisposable
        {
            private readonly ExplorerTreeView _tree;
            private readonly int _pos;

            public TreeScrollPin(ExplorerTreeView tree)
            {
                _tree = tree;
                // A struct constructor must assign every field, so _pos starts at 0 and stays 0
                // when there is no tree or the capture throws.
                _pos = 0;
                try { if (tree != null) _pos = tree.CaptureScrollPos(); }
                catch { }
            }

            public void Dispose()
            {
                if (_tree == null || _tree.IsDisposed) return;
                try
                {
                    _tree.RestoringView = true;
                    try { _tree.RestoreScrollPos(_pos); }
                    catch { }
                }
                finally
                {
                    try { _tree.RestoringView = false; }
                    catch { }
                }
            }
        }

        /// <summary>
        /// شجرة تحافظ على موضع التمرير عند إعادة البناء وتغيير الحجم وتغيير العقدة المحددة،
        /// وتمنع التمرير التلقائي إلى العقدة المحددة أثناء الاستعادة.
        /// </summary>
        private sealed class ExplorerTreeView : TreeView
        {
            /// <summary>
            /// TvmSelectItem is the tree-view select message, and TvgnCaret in its wParam asks to
            /// make an item the selected item; WinForms sends this pair when SelectedNode is set in
            /// code.
            /// </summary>
            private const int TvmSelectItem = 0x110B;   // TV_FIRST + 11
            private const int TvmEnsureVisible = 0x1103;
            private const int TvgnCaret = 0x0009;

            /// <summary>
            /// While true, WndProc drops messages equal to TvmEnsureVisible and puts the scroll
            /// back after a caret selection.
            /// </summary>
            public bool RestoringView;
            /// <summary>
            /// Holds the scroll position captured by BeginRestore, or -1 when no restore is open;
            /// EndRestore resets it to -1.
            /// </summary>
            private int _heldScroll = -1;
            /// <summary>
            /// The scroll position seen at the last WM_WINDOWPOSCHANGING outside a restore; WM_SIZE
            /// restores it when nothing is held.
            /// </summary>
            private int _preSizeScroll = -1;
            private const int WmSetRedraw = 0x000B;
            private const int WmVScroll = 0x0115;
            private const int SbVert = 1;
            private const int SbThumbPosition = 4;
            private const int SifPos = 0x0004;
            private const int WmSize = 0x0005;
            private const int WmWindowPosChanging = 0x0046;

            [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
            private static extern bool GetScrollInfo(IntPtr hwnd, int fnBar, ref ScrollInfo lpsi);

            [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
            private static extern int SetScrollInfo(IntPtr hwnd, int fnBar, ref ScrollInfo lpsi, bool redraw);

            [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
            private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

            /// <summary>
            /// Mirrors the Win32 SCROLLINFO layout, field for field in order. cbSize must be set to
            /// the marshalled size before each call, and fMask selects which fields are read or
            /// written.
            /// </summary>
            private struct ScrollInfo
            {
                public int cbSize;
                public int fMask;
                public int nMin;
                public int nMax;
                public int nPage;
                public int nPos;
                public int nTrackPos;
            }

            /// <summary>
            /// If a first call holds position 12, a second call before EndRestore keeps 12; each
            /// call turns redraw off.
            /// </summary>
            public void BeginRestore()
            {
                RestoringView = true;
                if (_heldScroll < 0)
                {
                    try { _heldScroll = CaptureScrollPos(); }
                    catch { _heldScroll = 0; }
                }
                SetRedraw(false);
            }

            /// <summary>
            /// Restores the held position, turns redraw back on and paints at once, then restores
            /// again in case the repaint moved the view. It finally drops the hold and clears
            /// RestoringView.
            /// </summary>
            public void EndRestore()
            {
                // استعادة الموضع قبل الرسم وبعده
                try { if (_heldScroll >= 0) RestoreScrollPos(_heldScroll); } catch { }
                SetRedraw(true);
                try { Invalidate(true); } catch { }
                try { Update(); } catch { }
                try { if (_heldScroll >= 0) RestoreScrollPos(_heldScroll); } catch { }
                _heldScroll = -1;
                RestoringView = false;
            }

            /// <summary>
            /// Returns 0 before the handle exists. The GetScrollInfo result is not checked, so if
            /// the call fails the zeroed struct also yields 0.
            /// </summary>
            public int CaptureScrollPos()
            {
                if (!IsHandleCreated) return 0;
                ScrollInfo si = new ScrollInfo();
                si.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(ScrollInfo));
                si.fMask = SifPos;
                GetScrollInfo(Handle, SbVert, ref si);
                return si.nPos;
            }

            /// <summary>
            /// SetScrollInfo only moves the scroll bar thumb, so WM_VSCROLL with SB_THUMBPOSITION
            /// follows to make the tree scroll its content. For position 7 the wParam is (7
            /// &lt;&lt; 16) | 4 = 0x00070004, and only the low 16 bits of pos fit into that high
            /// word.
            /// </summary>
            public void RestoreScrollPos(int pos)
            {
                if (!IsHandleCreated) return;
                ScrollInfo si = new ScrollInfo();
                si.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(ScrollInfo));
                si.fMask = SifPos;
                si.nPos = pos;
                SetScrollInfo(Handle, SbVert, ref si, false);
                SendMessage(Handle, WmVScroll, new IntPtr((pos << 16) | SbThumbPosition), IntPtr.Zero);
            }

            private void SetRedraw(bool redraw)
            {
                if (!IsHandleCreated) return;
                try { SendMessage(Handle, WmSetRedraw, redraw ? new IntPtr(1) : IntPtr.Zero, IntPtr.Zero); }
                catch (EntryPointNotFoundException) { }
                catch (DllNotFoundException) { }
            }

            /// <summary>
            /// Keeps the scroll position through resizes, keeps it and the top node through caret
            /// selections outside a restore, and while restoring drops ensure-visible messages and
            /// pins the scroll after selections.
            /// </summary>
            protected override void WndProc(ref Message m)
            {
                // حفظ موضع التمرير قبل تغيّر الحجم أو الموقع.
                if (m.Msg == WmWindowPosChanging)
                {
                    // The pre-resize position is taken only when no restore hold exists; during a
                    // restore the held value is used instead.
                    if (_heldScroll < 0 && IsHandleCreated)
                    {
                        try { _preSizeScroll = CaptureScrollPos(); }
                        catch { }
                    }
                }
                // The held position wins, then the pre-resize one, then the current one. The base
                // handler resizes first, which may scroll the content, and the chosen position is
                // put back afterward.
                if (m.Msg == WmSize)
                {
                    // بعد تغيير الحجم يُعاد موضع التمرير المحفوظ.
                    int s = _heldScroll >= 0 ? _heldScroll : _preSizeScroll;
                    if (s < 0 && IsHandleCreated)
                    {
                        try { s = CaptureScrollPos(); }
                        catch { s = 0; }
                    }
                    base.WndProc(ref m);
                    if (s >= 0)
                    {
                        try { RestoreScrollPos(s); }
                        catch { }
                    }
                    return;
                }
                if (!RestoringView)
                {
                    // Only the low byte of wParam names the selection kind, so masking with 0xFF
                    // matches the caret selection even when higher flag bits are set.
                    if (m.Msg == TvmSelectItem && (((long)m.WParam & 0xFF) == TvgnCaret))
                    {
                        // تغيير العقدة المحددة لا يحرّك العقدة العلوية ولا موضع التمرير.
                        TreeNode top = null;
                        try { top = TopNode; } catch { }
                        int pos = 0;
                        try { pos = CaptureScrollPos(); } catch { }
                        base.WndProc(ref m);
                        RestoreScrollPos(pos);
                        if (top != null)
                        {
                            try { TopNode = top; } catch { }
                        }
                        return;
                    }
                    base.WndProc(ref m);
                    return;
                }
                // While restoring, messages equal to TvmEnsureVisible are dropped so the native
                // tree cannot scroll to a node.
                if (m.Msg == TvmEnsureVisible) return;
                if (m.Msg == TvmSelectItem && (((long)m.WParam & 0xFF) == TvgnCaret))
                {
                    // During a restore the held position is preferred over the current one, so
                    // selection keeps the view from before the rebuild.
                    int p = _heldScroll >= 0 ? _heldScroll : CaptureScrollPos();
                    base.WndProc(ref m);
                    RestoreScrollPos(p);
                    return;
                }
                base.WndProc(ref m);
            }
        }

    }
}
