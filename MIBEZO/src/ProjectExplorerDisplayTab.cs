/*
 * Builds a check-box tree of display options grouped under folder nodes and keeps it in step with
 * DisplayViewOptions. Each option node's Tag holds its option key, and each folder's Tag is
 * "folder". Attach sets up the tree's look and hooks the AfterCheck handler, Rebuild fills the
 * nodes, and SyncChecks refreshes the checks from the current option values. When the user checks
 * a node, the handler writes the key through DisplayViewOptions.Set and then calls Apply. A static
 * flag shared by all of these methods stops the handler from reacting to check changes the code
 * makes itself.
 */
using System.Windows.Forms;
using System.Drawing;

namespace MIBEZO
{
    /// <summary>
    /// تبويب العرض داخل شجرة Project Explorer:
    /// أعلى صفوف الشجرة — مجلدات أقسام عرض قابلة للطي و Check يطابق Display.
    /// </summary>
    internal static class ProjectExplorerDisplayTab
    {
        /// <summary>
        /// Shared by every tree attached to this class. It is true while code changes Checked,
        /// because AfterCheck also fires for changes made in code. Without it, each of those
        /// changes would be written back to DisplayViewOptions and would trigger another Apply.
        /// </summary>
        private static bool _suppress;

        /// <summary>
        /// Only sets the look and subscribes the handler; it adds no nodes, so Rebuild must run
        /// before the tree shows anything.
        /// </summary>
        public static void Attach(TreeView tree)
        {
            if (tree == null) return;
            tree.CheckBoxes = true;
            tree.HideSelection = false;
            tree.ShowLines = true;
            tree.ShowPlusMinus = true;
            tree.ShowRootLines = true;
            tree.FullRowSelect = true;
            tree.ItemHeight = 18;
            tree.Indent = 16;
            tree.AfterCheck += Tree_AfterCheck;
        }

        /// <summary>أعد بناء شجرة العرض (استدعِ بعد Display.ini / الإظهار الافتراضي).</summary>
        public static void Rebuild(TreeView tree)
        {
            if (tree == null) return;
            // BeginUpdate paired with EndUpdate in the finally block lets the tree repaint once
            // after all the nodes are replaced, even if a step throws.
            tree.BeginUpdate();
            _suppress = true;
            try
            {
                tree.Nodes.Clear();

                // Option keys use a group prefix before the colon, and the handler compares them
                // as plain strings. The view:persp and view:ortho keys below are matched by name
                // elsewhere, so renaming them changes how they behave.
                var viewRoot = Folder("Objects in View", "العناصر في العرض", "Объекты на экране");
                Add(viewRoot, "vis:beam", "Beams", "جوائز", "Балки");
                Add(viewRoot, "vis:column", "Columns", "أعمدة", "Колонны");
                Add(viewRoot, "vis:brace", "Braces", "دعامات", "Связи");
                Add(viewRoot, "vis:floor", "Slabs", "بلاطات", "Плиты");
                Add(viewRoot, "vis:wall", "Walls", "جدران", "Стены");
                Add(viewRoot, "vis:footing", "Footings", "أساسات", "Фундаменты");
                Add(viewRoot, "vis:stair", "Stairs", "أدراج", "Лестницы");
                Add(viewRoot, "vis:archwall", "Architectural Walls", "جدران معمارية", "Архитектурные стены");
                Add(viewRoot, "vis:stripa", "Design Strips A", "شرائح تصميم A", "Полосы A");
                Add(viewRoot, "vis:stripb", "Design Strips B", "شرائح تصميم B", "Полосы B");
                Add(viewRoot, "vis:stripo", "Design Strips Other", "شرائح تصميم أخرى", "Прочие полосы");
                viewRoot.Expand();
                tree.Nodes.Add(viewRoot);

                var jointRoot = Folder("Joint Assignments", "إسنادات العقد", "Присвоения узлов");
                Add(jointRoot, "joint:names", "Unique Names", "الاسم المميز", "Уникальные имена");
                Add(jointRoot, "joint:springs", "Point Springs", "نوابض نقطية", "Точечные пружины");
                Add(jointRoot, "joint:mass", "Additional Mass", "كتل إضافية", "Доп. массы");
                Add(jointRoot, "joint:axes", "Local Axes", "المحاور المحلية", "Локальные оси");
                jointRoot.Expand();
                tree.Nodes.Add(jointRoot);

                var frameRoot = Folder("Frame Assignments", "إسنادات الإطارات", "Присвоения рам");
                Add(frameRoot, "frame:names", "Unique Names", "الاسم المميز", "Уникальные имена");
                Add(frameRoot, "frame:sections", "Sections", "المقاطع", "Сечения");
                Add(frameRoot, "frame:axes", "Local Axes", "المحاور المحلية", "Локальные оси");
                Add(frameRoot, "frame:releases", "End Releases", "تحرير النهايات", "Освобождения");
                Add(frameRoot, "frame:material", "Materials", "المواد", "Материалы");
                Add(frameRoot, "frame:springs", "Line Springs", "نوابض خطية", "Линейные пружины");
                Add(frameRoot, "frame:line", "Frame Centerline", "خط العنصر الإطاري", "Ось стержня");
                frameRoot.Expand();
                tree.Nodes.Add(frameRoot);

                var shellRoot = Folder("Shell Assignments", "إسنادات السطوح", "Присвоения оболочек");
                Add(shellRoot, "shell:names", "Unique Names", "الاسم المميز", "Уникальные имена");
                Add(shellRoot, "shell:sections", "Sections", "المقاطع", "Сечения");
                Add(shellRoot, "shell:axes", "Local Axes", "المحاور المحلية", "Локальные оси");
                Add(shellRoot, "shell:material", "Materials", "المواد", "Материалы");
                Add(shellRoot, "shell:mesh", "Analysis Mesh", "تقسيمات تحليل القشريات", "Расчётная сетка");
                Add(shellRoot, "shell:meshlabel", "Analysis Mesh Labels", "أسماء تقسيمات التحليل", "Метки сетки");
                Add(shellRoot, "shell:ribs", "Slab Internal Ribs", "الأعصاب الداخلية للبلاطة", "Рёбра плиты");
                shellRoot.Expand();
                tree.Nodes.Add(shellRoot);

                var groupRoot = Folder("Groups", "المجموعات", "Группы");
                Add(groupRoot, "group:color", "Color by Groups", "لون العناصر حسب المجموعات", "Цвет по группам");
                Add(groupRoot, "group:select", "Select by Groups", "الاختيار حسب التجميعات", "Выбор по группам");
                Add(groupRoot, "jaez:select", "Select by Beam Groups", "الاختيار حسب مجموعات الجوائز", "Выбор по группам балок");
                Add(groupRoot, "jaez:names", "Beam Group Names", "أسماء مجموعات الجوائز", "Имена групп балок");
                Add(groupRoot, "aamood:select", "Select by Column Groups", "الاختيار حسب مجموعات الأعمدة", "Выбор по группам колонн");
                Add(groupRoot, "aamood:names", "Column Group Names", "أسماء مجموعات الأعمدة", "Имена групп колонн");
                Add(groupRoot, "pier:select", "Select by Piers (Shear Walls)", "اختيار حسب Pier", "Выбор по простенкам");
                Add(groupRoot, "pier:names", "Pier Names", "أسماء Pier", "Имена простенков");
                groupRoot.Expand();
                tree.Nodes.Add(groupRoot);

                var specialRoot = Folder("Special Objects", "عناصر مميزة", "Особые объекты");
                Add(specialRoot, "spec:joints", "Show Joints", "إظهار العقد", "Показать узлы");
                Add(specialRoot, "spec:restraints", "Joint Restraints and Springs", "قيود العقد والنوابض", "Закрепления и пружины");
                Add(specialRoot, "spec:diaph", "Diaphragm Extents", "امتدادات الديافرامات", "Контуры диафрагм");
                Add(specialRoot, "spec:stripname", "Strip Names", "أسماء الشرائح", "Имена полос");
                Add(specialRoot, "spec:stripwidth", "Strip Width", "عرض الشريحة", "Ширина полосы");
                Add(specialRoot, "spec:jointplan", "Frame–Plane Intersections", "نقاط تقاطع الإطارات مع المستوي", "Пересечения со плоскостью");
                Add(specialRoot, "spec:jointsec", "Graphic Points", "إظهار النقاط الرسومية", "Графические точки");
                specialRoot.Expand();
                tree.Nodes.Add(specialRoot);

                var viewRootPref = Folder("View and Grid", "العرض والشبكة", "Вид и сетка");
                Add(viewRootPref, "view:horizon", "3D Horizon", "الأفق 3D", "Горизонт 3D");
                Add(viewRootPref, "view:net", "Plan Grid", "الشبكة في المستوي", "Сетка плана");
                Add(viewRootPref, "view:persp", "Perspective 3D", "عرض منظوري", "Перспектива");
                Add(viewRootPref, "view:ortho", "Orthographic 3D", "عرض غير منظوري", "Ортогональный вид");
                viewRootPref.Expand();
                tree.Nodes.Add(viewRootPref);

                var extra = Folder("Extras", "إضافيات", "Дополнительно");
                Add(extra, "extra:graphwin", "Graphic Property Window", "نافذة خصائص العنصر الرسومي", "Окно свойств графики");
                Add(extra, "extra:hover3d", "Highlight Structural on Hover", "تمييز العناصر الإنشائية عند مرور المؤشر", "Подсветка конструкций");
                Add(extra, "extra:hoverg", "Highlight Graphics on Hover", "تمييز العناصر الرسومية عند مرور المؤشر", "Подсветка графики");
                extra.Expand();
                tree.Nodes.Add(extra);

                // Runs only after every option node exists, because a folder's check state is
                // derived from its children.
                SyncFolderChecks(tree.Nodes);
            }
            finally
            {
                _suppress = false;
                tree.EndUpdate();
            }
        }

        /// <summary>مزامنة علامات الشجرة مع Display.ini الحالي.</summary>
        public static void SyncChecks(TreeView tree)
        {
            if (tree == null) return;
            _suppress = true;
            try
            {
                // Option nodes are refreshed first and folders second, since folder checks are
                // computed from the option nodes' new values.
                SyncNodeValues(tree.Nodes);
                SyncFolderChecks(tree.Nodes);
            }
            finally
            {
                _suppress = false;
            }
        }

        /// <summary>
        /// Walks the whole tree recursively and skips folder nodes and nodes without a key. If Get
        /// throws for a key, that node keeps its previous check.
        /// </summary>
        private static void SyncNodeValues(TreeNodeCollection nodes)
        {
            if (nodes == null) return;
            foreach (TreeNode n in nodes)
            {
                string key = n.Tag as string;
                if (!string.IsNullOrEmpty(key) && key != "folder")
                {
                    try { n.Checked = DisplayViewOptions.Get(key); }
                    catch { }
                }
                SyncNodeValues(n.Nodes);
            }
        }

        /// <summary>
        /// The "folder" tag is the marker that the other methods test to tell group nodes from
        /// option nodes.
        /// </summary>
        private static TreeNode Folder(string en, string ar, string ru)
        {
            return new TreeNode(UiLang.T(en, ar, ru)) { Tag = "folder" };
        }

        /// <summary>
        /// The initial check comes from the stored option value. If Get throws, the node stays at
        /// the TreeNode default of unchecked.
        /// </summary>
        private static void Add(TreeNode parent, string key, string en, string ar, string ru)
        {
            var n = new TreeNode(UiLang.T(en, ar, ru)) { Tag = key };
            try { n.Checked = DisplayViewOptions.Get(key); }
            catch { }
            parent.Nodes.Add(n);
        }

        /// <summary>
        /// Handles a check change made by the user. A folder pushes its state to its children, and
        /// an option writes its own key. The parent folder's check is then recomputed, and Apply
        /// runs once at the end.
        /// </summary>
        private static void Tree_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // This skips changes made by this class's own code and also prevents re-entry while
            // the handler is changing other nodes.
            if (_suppress || e?.Node == null) return;
            var owner = sender as TreeView;
            string key = e.Node.Tag as string;
            if (string.IsNullOrEmpty(key)) return;

            _suppress = true;
            try
            {
                // Checking or unchecking a folder sets every descendant except the perspective and
                // orthographic pair. It then writes the folder's direct option children to the
                // options in one pass. Because of this, checking "View and Grid" switches 3D
                // Horizon and Plan Grid but leaves the projection choice as it was.
                if (key == "folder")
                {
                    SetChildrenChecked(e.Node, e.Node.Checked);
                    ApplySubtree(e.Node);
                }
                else
                {
                    // Perspective and orthographic act as a pair of choices. Checking one unchecks
                    // the other node in the same folder, and only the newly checked key is passed
                    // to Set.
                    if (key == "view:persp" && e.Node.Checked)
                    {
                        DisplayViewOptions.Set("view:persp", true);
                        UncheckSibling(e.Node, "view:ortho");
                    }
                    else if (key == "view:ortho" && e.Node.Checked)
                    {
                        DisplayViewOptions.Set("view:ortho", true);
                        UncheckSibling(e.Node, "view:persp");
                    }
                    else if (key == "view:persp" || key == "view:ortho")
                    {
                        if (!e.Node.Checked) e.Node.Checked = true;
                    }
                    else
                    {
                        DisplayViewOptions.Set(key, e.Node.Checked);
                    }

                    // After a single option changes, its folder is checked again only if every
                    // sibling is now checked.
                    if (e.Node.Parent != null)
                        SyncFolderCheck(e.Node.Parent);
                }
            }
            finally
            {
                _suppress = false;
            }

            // Apply runs after the flag is cleared, once for each user action. Any exception it
            // throws is ignored, so the tree's checks stay as they are.
            try { DisplayViewOptions.Apply(); }
            catch { }

            if (owner != null)
            {
                // Moves the selection to the node that was just toggled.
                try { owner.SelectedNode = e.Node; }
                catch { }
            }
        }

        /// <summary>
        /// Looks only at the direct children of the folder, not nested folders, and writes each
        /// option's current check. The projection pair is left out so that a folder toggle never
        /// changes it.
        /// </summary>
        private static void ApplySubtree(TreeNode folder)
        {
            foreach (TreeNode child in folder.Nodes)
            {
                string key = child.Tag as string;
                if (string.IsNullOrEmpty(key) || key == "folder") continue;
                if (key == "view:persp" || key == "view:ortho") continue;
                DisplayViewOptions.Set(key, child.Checked);
            }
        }

        /// <summary>
        /// Recurses through all descendants except the projection pair. It is called while the flag
        /// is set, so the child changes do not run the handler one by one.
        /// </summary>
        private static void SetChildrenChecked(TreeNode node, bool on)
        {
            foreach (TreeNode child in node.Nodes)
            {
                string key = child.Tag as string;
                if (key == "view:persp" || key == "view:ortho") continue;
                child.Checked = on;
                SetChildrenChecked(child, on);
            }
        }

        /// <summary>
        /// Unchecks the first sibling whose key matches and then stops. A node with no parent is
        /// left alone.
        /// </summary>
        private static void UncheckSibling(TreeNode node, string otherKey)
        {
            if (node?.Parent == null) return;
            foreach (TreeNode sib in node.Parent.Nodes)
            {
                if (sib.Tag as string == otherKey)
                {
                    sib.Checked = false;
                    break;
                }
            }
        }

        /// <summary>
        /// Visits children before their parent, so any nested folder's state is settled before the
        /// folder above it is computed.
        /// </summary>
        private static void SyncFolderChecks(TreeNodeCollection nodes)
        {
            if (nodes == null) return;
            foreach (TreeNode n in nodes)
            {
                SyncFolderChecks(n.Nodes);
                if (n.Tag as string == "folder")
                    SyncFolderCheck(n);
            }
        }

        /// <summary>
        /// A folder is checked only when all its children are checked. For example, if 10 of the 11
        /// nodes under "Objects in View" are checked, the folder shows unchecked. A folder with no
        /// children keeps its current check.
        /// </summary>
        private static void SyncFolderCheck(TreeNode folder)
        {
            if (folder == null || folder.Nodes.Count == 0) return;
            bool all = true;
            bool any = false;
            foreach (TreeNode c in folder.Nodes)
            {
                if (c.Checked) any = true;
                else all = false;
            }
            folder.Checked = all && any;
        }
    }
}
