/*
 * Keeps a two-level checked tree of table names in step with the shared selection arrays in
 * Myglobals. Attach wires the tree's events and a Show button once; Rebuild fills the tree from
 * the four name lists, checking each name the arrays already hold. Every check change rewrites the
 * arrays from the whole tree. Showing rewrites them again, then calls the host's callback only
 * when at least one table is checked. The static _suppress flag stops the handler from reacting to
 * check changes the code makes itself.
 */
using System;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Tables tab of the Project Explorer: a checked tree of the tables the results table window
    /// can show, grouped by model definition, assignments, loads and analysis results. Checking a
    /// table writes the selection arrays (Myglobals.SelectedTables / SelectedTablesS /
    /// SelectedTablesN) that the table window lists; the Show button or a double-click on a
    /// table asks the host to open the window.
    /// </summary>
    internal static class ProjectExplorerTablesTab
    {
        /// <summary>
        /// ApplyLanguage finds the button among the tab's controls by this name.
        /// </summary>
        private const string ShowButtonName = "tablesShowButton";

        // Names must match the table names ResultsTablesForm dispatches on, character for character.
        private static readonly string[] ModelTables =
        {
            "Story Data", "Grid Lines", "Joint Coordinates", "Joint Coordinates Data",
            "Column Connectivity", "Column Connectivity Data", "Beam Connectivity", "Beam Connectivity Data",
            "Brace Connectivity", "Brace Connectivity Data", "Material Properties - Summary",
            "Material Properties - Steel", "Material Properties - Concrete", "Frame Sections - Summary",
            "Frame Sections", "Concrete Beam Rebar Data", "Concrete Column Rebar Data",
            "Shell Sections - Summary", "Shell Sections - Slab", "Shell Sections - Wall", "Shell Sections - Footing",
            "Diaphragms", "Spring Properties - Point", "Spring Properties - Line"
        };

        /// <summary>
        /// Each array becomes one folder of the tree, and its order is the order the checked tables
        /// take in the selection arrays.
        /// </summary>
        private static readonly string[] AssignmentTables =
        {
            "Joint Assignments - Summary", "Joint Assignments - Restraints", "Joint Assignments - Springs",
            "Joint Assignments - Diaphragms", "Frame Assignments - Summary", "Frame Assignments - Sections",
            "Frame Assignments - Local Axes", "Frame Assignments - Property Modifiers", "Frame Assignments - Releases",
            "Frame Assignments - Springs", "Frame Assignments - End Points Offsets", "Frame Assignments - Output Stations",
            "Frame Assignments - Mesh Options", "Shell Assignments - Summary", "Shell Assignments - Sections",
            "Shell Assignments - Local Axes", "Shell Assignments - Property Modifiers", "Shell Assignments - Mesh Options"
        };

        private static readonly string[] LoadTables =
        {
            "Load Patterns", "Load Cases - Summary", "Load Cases - Static - Linear", "Load Cases - Modal - Eigen",
            "Load Cases - Modal - Ritz", "Load Cases - Response Spectrum", "Load Combinations",
            "Response Spectrum Functions - User Define", "Response Spectrum Functions - UBC 97",
            "Response Spectrum Functions - ASCE 7-10", "P-delta Options", "Mass Source",
            "Joint Loads - Force", "Joint Loads - Displacement", "Frame Loads - Distributed", "Frame Loads - Point",
            "Frame Loads - Temperature", "Shell Loads - Uniform"
        };

        private static readonly string[] ResultTables =
        {
            "Modal Periods and Frequencies", "Modal Participation Factors", "Modal Participating Mass Ratios",
            "Modal Direction Factors", "Modal Load Participation Ratios", "Modal Joint Displacements", "Modal Mode Shapes",
            "Modal Joint Masses", "Response Spectrum Modal Information", "Centers of Mass and Rigidity",
            "Story Stiffness", "Story Drifts", "Story Max/Avg Drifts", "Story Max/Avg Displacements", "Story Forces",
            "Joint Displacements", "Joint Drifts", "Joint Masses", "Joint Reactions", "Base Reactions",
            "Joint velocities - relative", "Joint velocities - absolute", "Joint accelerations - relative",
            "Column Forces", "Beam Forces", "Brace Forces"
        };

        /// <summary>
        /// True while the code itself changes check marks, so Tree_AfterCheck ignores those events
        /// instead of rewriting the selection for each one.
        /// </summary>
        private static bool _suppress;

        /// <summary>
        /// Puts the tree and a Show button on the tab page. showTables is called to open the
        /// table window for the checked tables.
        /// </summary>
        public static void Attach(TreeView tree, TabPage tab, Action showTables)
        {
            // Nothing is attached when either control is missing. The tree is left empty here;
            // Rebuild fills it.
            if (tree == null || tab == null) return;
            tree.CheckBoxes = true;
            tree.FullRowSelect = true;
            tree.ItemHeight = 18;
            tree.Indent = 16;
            tree.Dock = DockStyle.Fill;

            Button show = new Button();
            show.Name = ShowButtonName;
            show.Dock = DockStyle.Bottom;
            show.Height = 28;
            show.Text = ShowText();
            // The click handler captures the tree and the callback passed to this call.
            show.Click += (_, __) => ShowChecked(tree, showTables);

            tree.AfterCheck += Tree_AfterCheck;
            tree.NodeMouseDoubleClick += (_, e) =>
            {
                // A double-click on a table shows that table even when it was not checked yet.
                if (e.Node == null || e.Node.Tag as string == "folder") return;
                // Checking the node raises AfterCheck, which already stores the selection with
                // this table in it.
                if (!e.Node.Checked) e.Node.Checked = true;
                ShowChecked(tree, showTables);
            };

            // The tree is added first, so it sits in front in the z-order and docks last, filling
            // the space the bottom-docked button leaves.
            tab.Controls.Add(tree);
            tab.Controls.Add(show);
        }

        /// <summary>Builds the table tree again, keeping the tables that are already selected checked.</summary>
        public static void Rebuild(TreeView tree)
        {
            if (tree == null) return;
            // BeginUpdate holds repainting until all four folders are in place.
            tree.BeginUpdate();
            // Any AfterCheck raised while nodes are replaced is ignored, so the arrays are only
            // read here, never written. The finally block clears the flag and ends the update even
            // if building fails.
            _suppress = true;
            try
            {
                tree.Nodes.Clear();
                tree.Nodes.Add(Folder(UiLang.T("Model Definition", "تعريف النموذج", "Определение модели"), ModelTables));
                tree.Nodes.Add(Folder(UiLang.T("Assignments", "الإسنادات", "Назначения"), AssignmentTables));
                tree.Nodes.Add(Folder(UiLang.T("Loads", "الأحمال", "Нагрузки"), LoadTables));
                tree.Nodes.Add(Folder(UiLang.T("Analysis Results", "نتائج التحليل", "Результаты расчёта"), ResultTables));
            }
            finally
            {
                _suppress = false;
                tree.EndUpdate();
            }
        }

        /// <summary>Tab and button captions in the current language.</summary>
        public static void ApplyLanguage(TabPage tab)
        {
            if (tab == null) return;
            tab.Text = UiLang.T("Tables", "الجداول", "Таблицы");
            // Only the Show button is relabelled here; the table names stay in English in every
            // language.
            foreach (Control c in tab.Controls)
            {
                if (c.Name == ShowButtonName) c.Text = ShowText();
            }
        }

        private static string ShowText()
        {
            return UiLang.T("Show Tables", "عرض الجداول", "Показать таблицы");
        }

        /// <summary>
        /// Makes a folder node tagged "folder" with one child per table, each child tagged with its
        /// table name. The folder is checked only when every child is. For example, with 24 tables
        /// and 23 selected it stays unchecked, and an empty list gives an unchecked folder.
        /// </summary>
        private static TreeNode Folder(string text, string[] tables)
        {
            TreeNode folder = new TreeNode(text) { Tag = "folder" };
            bool all = tables.Length > 0;
            foreach (string t in tables)
            {
                TreeNode n = new TreeNode(t) { Tag = t, Checked = IsSelected(t) };
                all &= n.Checked;
                folder.Nodes.Add(n);
            }
            folder.Checked = all;
            return folder;
        }

        /// <summary>
        /// Searches slots 1 to SelectedTablesN, also stopping at the length of SelectedTablesS. A
        /// slot counts only when its flag is 1 and its name equals the table exactly, case
        /// included.
        /// </summary>
        private static bool IsSelected(string table)
        {
            for (int i = 1; i <= Myglobals.SelectedTablesN && i < Myglobals.SelectedTablesS.Length; i++)
            {
                if (Myglobals.SelectedTables[i] == 1 && Myglobals.SelectedTablesS[i] == table) return true;
            }
            return false;
        }

        private static void Tree_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // Events raised by the code's own check changes are ignored, as are empty arguments.
            if (_suppress || e == null || e.Node == null) return;
            TreeView tree = sender as TreeView;
            // The flag makes each child's AfterCheck return at once, so the selection is stored a
            // single time after the cascade rather than once per child.
            _suppress = true;
            try
            {
                // A folder check applies to all its tables.
                if (e.Node.Tag as string == "folder")
                {
                    // Only folder checks cascade; checking or unchecking one table leaves its
                    // folder's box unchanged.
                    foreach (TreeNode n in e.Node.Nodes) n.Checked = e.Node.Checked;
                }
            }
            finally
            {
                _suppress = false;
            }
            StoreSelection(tree);
        }

        /// <summary>
        /// Writes the checked tables, in tree order, to the 1-based selection arrays; tables past
        /// the last slot are left out.
        /// </summary>
        private static void StoreSelection(TreeView tree)
        {
            if (tree == null) return;
            // Slot 0 is unused, so a pair of 51-element arrays gives 50 slots, and the shorter
            // array sets the limit.
            int slots = Math.Min(Myglobals.SelectedTables.Length, Myglobals.SelectedTablesS.Length) - 1;
            int n = 0;
            foreach (TreeNode folder in tree.Nodes)
            {
                foreach (TreeNode t in folder.Nodes)
                {
                    // Checked tables beyond the last slot are skipped; with 50 slots, a 51st
                    // checked table is left out.
                    if (!t.Checked || n >= slots) continue;
                    n++;
                    Myglobals.SelectedTables[n] = 1;
                    // The child's Tag holds the table name set by Folder.
                    Myglobals.SelectedTablesS[n] = t.Tag as string;
                }
            }
            // Slots past the new count are cleared so names from a longer earlier selection do not
            // linger.
            for (int i = n + 1; i <= slots; i++)
            {
                Myglobals.SelectedTables[i] = 0;
                Myglobals.SelectedTablesS[i] = null;
            }
            // IsSelected reads only up to this count.
            Myglobals.SelectedTablesN = n;
        }

        private static void ShowChecked(TreeView tree, Action showTables)
        {
            // The arrays are rewritten first so the table window sees the current check marks.
            StoreSelection(tree);
            // With nothing checked, a message is shown and the callback is not called; a null
            // callback is also skipped.
            if (Myglobals.SelectedTablesN == 0)
            {
                MessageBox.Show(UiLang.T("Check at least one table.", "اختر جدولاً واحداً على الأقل.", "Отметьте хотя бы одну таблицу."));
                return;
            }
            if (showTables != null) showTables();
        }
    }
}
