/*
 * Builds a dialog with one check box per row of the Options table, tags each box with its option
 * key and checks it from the stored option. OK compares every box with the stored value, writes
 * only the ones that differ, then applies the options and refreshes the Project Explorer once.
 * Cancel closes the dialog through its DialogResult and writes nothing. Reads that throw count as
 * off, so the dialog still opens when an option cannot be read.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Set View Options dialog: one check box per display option of DisplayViewOptions (objects
    /// in view, assignments, groups, special objects, view and extras). OK writes the changed
    /// options and applies them to the views; Cancel leaves everything as it was. While the
    /// dialog is open, SyncDiaphragmExtentCheck brings its diaphragm box in line with an option
    /// changed elsewhere.
    /// </summary>
    public class SetVeiwOptionsForm : Form
    {
        // Key, then the English, Arabic and Russian captions.
        private static readonly string[,] Options =
        {
            { "vis:beam", "Beams", "جوائز", "Балки" },
            { "vis:column", "Columns", "أعمدة", "Колонны" },
            { "vis:brace", "Braces", "دعامات", "Связи" },
            { "vis:floor", "Slabs", "بلاطات", "Плиты" },
            { "vis:wall", "Walls", "جدران", "Стены" },
            { "vis:footing", "Footings", "أساسات", "Фундаменты" },
            { "vis:stair", "Stairs", "أدراج", "Лестницы" },
            { "vis:archwall", "Architectural Walls", "جدران معمارية", "Архитектурные стены" },
            { "vis:stripa", "Design Strips A", "شرائح تصميم A", "Полосы A" },
            { "vis:stripb", "Design Strips B", "شرائح تصميم B", "Полосы B" },
            { "vis:stripo", "Design Strips Other", "شرائح تصميم أخرى", "Прочие полосы" },
            { "joint:names", "Unique Names", "الاسم المميز", "Уникальные имена" },
            { "joint:springs", "Point Springs", "نوابض نقطية", "Точечные пружины" },
            { "joint:mass", "Additional Mass", "كتل إضافية", "Доп. массы" },
            { "joint:axes", "Local Axes", "المحاور المحلية", "Локальные оси" },
            { "frame:names", "Unique Names", "الاسم المميز", "Уникальные имена" },
            { "frame:sections", "Sections", "المقاطع", "Сечения" },
            { "frame:axes", "Local Axes", "المحاور المحلية", "Локальные оси" },
            { "frame:releases", "End Releases", "تحرير النهايات", "Освобождения" },
            { "frame:material", "Materials", "المواد", "Материалы" },
            { "frame:springs", "Line Springs", "نوابض خطية", "Линейные пружины" },
            { "frame:line", "Frame Centerline", "خط العنصر الإطاري", "Ось стержня" },
            { "shell:names", "Unique Names", "الاسم المميز", "Уникальные имена" },
            { "shell:sections", "Sections", "المقاطع", "Сечения" },
            { "shell:axes", "Local Axes", "المحاور المحلية", "Локальные оси" },
            { "shell:material", "Materials", "المواد", "Материалы" },
            { "shell:mesh", "Analysis Mesh", "تقسيمات تحليل القشريات", "Расчётная сетка" },
            { "shell:meshlabel", "Analysis Mesh Labels", "أسماء تقسيمات التحليل", "Метки сетки" },
            { "shell:ribs", "Slab Internal Ribs", "الأعصاب الداخلية للبلاطة", "Рёбра плиты" },
            { "group:color", "Color by Groups", "لون العناصر حسب المجموعات", "Цвет по группам" },
            { "group:select", "Select by Groups", "الاختيار حسب التجميعات", "Выбор по группам" },
            { "jaez:select", "Select by Beam Groups", "الاختيار حسب مجموعات الجوائز", "Выбор по группам балок" },
            { "jaez:names", "Beam Group Names", "أسماء مجموعات الجوائز", "Имена групп балок" },
            { "aamood:select", "Select by Column Groups", "الاختيار حسب مجموعات الأعمدة", "Выбор по группам колонн" },
            { "aamood:names", "Column Group Names", "أسماء مجموعات الأعمدة", "Имена групп колонн" },
            { "pier:select", "Select by Piers (Shear Walls)", "اختيار حسب Pier", "Выбор по простенкам" },
            { "pier:names", "Pier Names", "أسماء Pier", "Имена простенков" },
            { "spec:joints", "Show Joints", "إظهار العقد", "Показать узлы" },
            { "spec:restraints", "Joint Restraints and Springs", "قيود العقد والنوابض", "Закрепления и пружины" },
            { "spec:diaph", "Diaphragm Extents", "امتدادات الديافرامات", "Контуры диафрагм" },
            { "spec:stripname", "Strip Names", "أسماء الشرائح", "Имена полос" },
            { "spec:stripwidth", "Strip Width", "عرض الشريحة", "Ширина полосы" },
            { "spec:jointplan", "Frame–Plane Intersections", "نقاط تقاطع الإطارات مع المستوي", "Пересечения со плоскостью" },
            { "spec:jointsec", "Graphic Points", "إظهار النقاط الرسومية", "Графические точки" },
            { "view:horizon", "3D Horizon", "الأفق 3D", "Горизонт 3D" },
            { "view:net", "Plan Grid", "الشبكة في المستوي", "Сетка плана" },
            { "view:persp", "Perspective 3D", "عرض منظوري", "Перспектива" },
            { "view:ortho", "Orthographic 3D", "عرض غير منظوري", "Ортогональный вид" },
            { "extra:graphwin", "Graphic Property Window", "نافذة خصائص العنصر الرسومي", "Окно свойств графики" },
            { "extra:hover3d", "Highlight Structural on Hover", "تمييز العناصر الإنشائية عند مرور المؤشر", "Подсветка конструкций" },
            { "extra:hoverg", "Highlight Graphics on Hover", "تمييز العناصر الرسومية عند مرور المؤشر", "Подсветка графики" }
        };

        /// <summary>
        /// Must match the diaphragm key in Options, or SyncDiaphragmExtentCheck finds no box to
        /// update.
        /// </summary>
        private const string DiaphragmKey = "spec:diaph";

        private readonly FlowLayoutPanel _list = new FlowLayoutPanel();
        private readonly Button _ok = new Button();
        private readonly Button _cancel = new Button();
        /// <summary>
        /// Index i pairs with row i of Options, and each box's Tag holds that row's key.
        /// </summary>
        private readonly CheckBox[] _boxes;

        public SetVeiwOptionsForm()
        {
            Name = "SetVeiwOptionsForm";
            Text = UiLang.T("Set View Options", "خيارات العرض", "Параметры вида");
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(640, 560);

            _list.Dock = DockStyle.Fill;
            _list.FlowDirection = FlowDirection.TopDown;
            _list.AutoScroll = true;
            _list.Padding = new Padding(8);

            // GetLength(0) is the number of rows, so adding a row to Options adds a box without
            // further changes.
            _boxes = new CheckBox[Options.GetLength(0)];
            for (int i = 0; i < _boxes.Length; i++)
            {
                CheckBox box = new CheckBox();
                box.AutoSize = true;
                box.Tag = Options[i, 0];
                // The three caption columns are passed in the same English, Arabic, Russian order
                // that UiLang.T takes.
                box.Text = UiLang.T(Options[i, 1], Options[i, 2], Options[i, 3]);
                box.Checked = ReadOption(Options[i, 0]);
                _boxes[i] = box;
                _list.Controls.Add(box);
            }

            Panel buttons = new Panel();
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 40;
            _ok.Text = UiLang.T("OK", "موافق", "ОК");
            // Positions are computed from the client width at construction; the right anchors keep
            // both buttons aligned to the right edge.
            _ok.Location = new Point(ClientSize.Width - 176, 8);
            _ok.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            // ApplyChecks runs before the dialog closes. Because _ok is the AcceptButton, pressing
            // Enter takes this same path.
            _ok.Click += (s, e) => { ApplyChecks(); DialogResult = DialogResult.OK; Close(); };
            _cancel.Text = UiLang.T("Cancel", "إلغاء", "Отмена");
            _cancel.Location = new Point(ClientSize.Width - 90, 8);
            _cancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _cancel.DialogResult = DialogResult.Cancel;
            buttons.Controls.Add(_ok);
            buttons.Controls.Add(_cancel);
            AcceptButton = _ok;
            CancelButton = _cancel;

            // WinForms docks the last-added control first, so the button strip claims the bottom
            // and the list fills the space above it.
            Controls.Add(_list);
            Controls.Add(buttons);
        }

        /// <summary>Sets the diaphragm extents box from the current option, without applying anything.</summary>
        public void SyncDiaphragmExtentCheck()
        {
            // Only the diaphragm box changes. No CheckedChanged handler exists, so setting Checked
            // writes nothing until OK.
            foreach (CheckBox box in _boxes)
            {
                if ((string)box.Tag == DiaphragmKey)
                    box.Checked = ReadOption(DiaphragmKey);
            }
        }

        private static bool ReadOption(string key)
        {
            // Any exception, such as one for an unknown key, shows the box unchecked instead of
            // failing the dialog.
            try { return DisplayViewOptions.Get(key); }
            catch { return false; }
        }

        /// <summary>
        /// Writes every option whose box differs from the stored value, then refreshes the views
        /// and the Project Explorer display tab once.
        /// </summary>
        private void ApplyChecks()
        {
            // Tracks whether anything was written, so Apply and the explorer refresh run only when
            // needed.
            bool changed = false;
            foreach (CheckBox box in _boxes)
            {
                string key = (string)box.Tag;
                // The stored value is re-read for each box, so an earlier write in this loop is
                // visible to later boxes.
                if (box.Checked == ReadOption(key)) continue;
                // Perspective and orthographic are one choice; only the one switched on is written.
                if ((key == "view:persp" || key == "view:ortho") && !box.Checked) continue;
                // Example: perspective was off and orthographic was on, and the user swaps them.
                // The perspective box is checked, differs from storage and is written. The
                // unchecked orthographic box is then skipped whether or not that write changed it.
                DisplayViewOptions.Set(key, box.Checked);
                changed = true;
            }
            if (!changed) return;
            // Failures while applying or refreshing are swallowed, so OK still closes the dialog.
            // The explorer refresh runs only when a main form is found.
            try { DisplayViewOptions.Apply(); } catch { }
            try
            {
                MainForm mf = MainForm.TryGetMainForm();
                if (mf != null) mf.SyncProjectExplorerDisplay();
            }
            catch { }
        }
    }
}
