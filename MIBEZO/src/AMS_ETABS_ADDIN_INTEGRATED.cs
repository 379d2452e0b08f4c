/*
 * Builds the add-ins menu from the manager's load report. Entries that are loaded and have an
 * instance are sorted by Order and then by name. Entries without a category go straight under the
 * root, and the rest go into alphabetical category submenus. A separator, a reload item and a
 * report item come last. Every added item carries the same tag. A command item runs its add-in
 * through the manager by name, and falls back to the instance captured when the menu was built.
 * AddInInfo holds the per-add-in metadata, state and instance that this builder reads.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Populates <c>addInToolStripMenuItem</c>: one item per loaded add-in
    /// (clicking it executes the add-in), plus a reload item and a report.
    /// </summary>
    internal static class AddInMenuBuilder
    {
        /// <summary>
        /// Tag set on every item Populate adds: command items, submenus, the separator, the reload
        /// item and the report item.
        /// </summary>
        private const string MenuTag = "AddIn";

        public static string PluginsFolderText
        {
            get { return UiLang.T("Open plugins folder", "فتح مجلد الإضافات", "Открыть папку плагинов"); }
        }

        /// <summary>
        /// Only appends items and never clears the drop-down, so a rebuild needs the old items
        /// removed first. A null root or manager returns without adding anything.
        /// </summary>
        public static void Populate(ToolStripMenuItem root, AddInManager manager)
        {
            if (root == null || manager == null) return;

            // Entries in another state, and loaded entries with a null Instance, get no command
            // item. Example: Order 0 "Zeta" sorts before Order 1 "Alpha". Within the same Order,
            // names compare case-insensitively, and GroupBy later keeps this order inside each
            // submenu.
            var loaded = manager.LoadReport
                .Where(i => i.State == AddInState.Loaded && i.Instance != null)
                .OrderBy(i => i.Order)
                .ThenBy(i => ResolveName(i), StringComparer.CurrentCultureIgnoreCase)
                .ToList();

            // The category is DisplayCategory when that is non-blank, otherwise Category.
            // Blank-category items are added before any submenu.
            foreach (var uncategorized in loaded.Where(i => string.IsNullOrWhiteSpace(ResolveCategory(i))))
                root.DropDownItems.Add(CreateCommandItem(manager, uncategorized));

            // The key is trimmed and compared case-insensitively, so "Tools" and " tools" share
            // one submenu, which takes its text from the first entry seen.
            foreach (var group in loaded.Where(i => !string.IsNullOrWhiteSpace(ResolveCategory(i)))
                                         .GroupBy(i => ResolveCategory(i).Trim(), StringComparer.CurrentCultureIgnoreCase)
                                         .OrderBy(g => g.Key, StringComparer.CurrentCultureIgnoreCase))
            {
                var sub = new ToolStripMenuItem(group.Key) { Tag = MenuTag };
                foreach (var info in group) sub.DropDownItems.Add(CreateCommandItem(manager, info));
                root.DropDownItems.Add(sub);
            }

            // Counts every report entry that is not Loaded. A loaded entry with a null instance is
            // neither shown nor counted.
            int problems = manager.LoadReport.Count(i => i.State != AddInState.Loaded);

            root.DropDownItems.Add(new ToolStripSeparator { Tag = MenuTag });

            var reloadItem = new ToolStripMenuItem(UiLang.T("Reload add-ins", "إعادة تحميل الإضافات",
                                                                                  "Перезагрузить надстройки")) { Tag = MenuTag };
            reloadItem.ToolTipText = "Unload and load all add-ins from the Plugins folder again (no restart needed for new DLL versions).";
            reloadItem.Click += (s, e) =>
            {
                // When the owning form has a window handle, the reload is queued with BeginInvoke
                // so it runs after this click handler returns. Otherwise it runs at once on the
                // calling thread.
                var form = root.Owner == null ? null : root.Owner.FindForm();
                if (form != null && form.IsHandleCreated) form.BeginInvoke(manager.ReloadAll);
                else manager.ReloadAll();
            };
            root.DropDownItems.Add(reloadItem);

            string reportText = UiLang.T("Add-in report", "تقرير الإضافات", "Отчёт о надстройках");
            // The caption carries the problem count, for example "Add-in report (2)" when two
            // entries failed.
            var reportItem = new ToolStripMenuItem(problems > 0 ? reportText + " (" + problems + ")" : reportText) { Tag = MenuTag };
            reportItem.ToolTipText = "Show loaded add-ins, API version and load errors.";
            // problems is captured when the menu is built, so the icon reflects the state at
            // populate time. The report text itself is rebuilt on each click.
            reportItem.Click += (s, e) => MessageBox.Show(manager.BuildReport(), "AMS add-ins",
                MessageBoxButtons.OK, problems > 0 ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
            root.DropDownItems.Add(reportItem);
        }

        /// <summary>
        /// Display values win only when non-blank. An entry with DisplayName "" shows Name.
        /// </summary>
        private static string ResolveName(AddInInfo i) { return string.IsNullOrWhiteSpace(i.DisplayName) ? i.Name : i.DisplayName; }
        private static string ResolveCategory(AddInInfo i) { return string.IsNullOrWhiteSpace(i.DisplayCategory) ? i.Category : i.DisplayCategory; }

        private static ToolStripMenuItem CreateCommandItem(AddInManager manager, AddInInfo info)
        {
            // The tooltip shows the display description (or the base description), then a version
            // line and an author line. Every command item gets the same Name, so items can't be
            // found by Name alone.
            var item = new ToolStripMenuItem(ResolveName(info))
            {
                Name = "addInCommandToolStripMenuItem",
                Tag = MenuTag,
                ToolTipText = (string.IsNullOrWhiteSpace(info.DisplayDescription) ? info.Description : info.DisplayDescription)
                              + "\n" + UiLang.T("Version", "الإصدار", "Версия") + ": " + info.Version
                              + "\n" + UiLang.T("Author", "المؤلف", "Автор") + ": " + info.Author
            };
            // Reading Icon runs add-in code. Any exception is swallowed and the item simply has no
            // image.
            try
            {
                var icon = info.Instance == null ? null : info.Instance.Icon;
                if (icon != null) item.Image = icon;
            }
            catch { }
            // The name and instance are copied into locals so the click handler does not read
            // info, which a later reload may change.
            string name = info.Name;
            IAddIn captured = info.Instance;
            item.Click += (s, e) =>
            {
                // Run by discovered name first (always reads the latest loaded version);
                // fall back to the captured instance if the manager no longer knows it.
                if (!string.IsNullOrEmpty(name) && manager.GetAddIn(name) != null) manager.ExecuteAddIn(name);
                else manager.ExecuteAddIn(captured);
            };
            return item;
        }
    }

    public sealed class AddInDisplayInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
    }

    /// <summary>
    /// One entry per discovered add-in in the manager's load report. The menu uses only entries
    /// whose State is Loaded with a non-null Instance, ordered by Order. The Display fields
    /// override Name, Description and Category when they are non-blank.
    /// </summary>
    public sealed class AddInInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Version { get; set; }
        public string Author { get; set; }
        public string Category { get; set; }
        public string DisplayName { get; set; }
        public string DisplayDescription { get; set; }
        public string DisplayCategory { get; set; }
        public string MinApiVersion { get; set; }
        public int Order { get; set; }
        public string AssemblyPath { get; set; }
        public string TypeName { get; set; }
        public AddInState State { get; set; }
        public string Error { get; set; }
        public IAddIn Instance { get; set; }
        public DateTime LoadedAtUtc { get; set; }
    }
}
