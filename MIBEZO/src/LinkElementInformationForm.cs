/*
 * Links are edited through a property grid. LinkElementPropertyModel reads a link's property name,
 * joints, local axis angle and joint-to-joint length, and LinkElementInformationForm shows it with
 * Apply and Cancel. Grid edits to the property name and rotation angle change only the model's
 * fields until ApplyToModel writes them onto the stored link object and marks the store and file
 * as changed. After a successful Apply the form closes, and on closing it redraws the 2D, 3D and
 * elevation views and refreshes the main form's temp files. Cancel closes without any of this.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>Link element properties model with localized grid labels.</summary>
    public sealed class LinkElementPropertyModel : INotifyPropertyChanged
    {
        private readonly int _linkIndex;
        private string _propertyName;
        private double _angle;
        private int _jointI;
        private int _jointJ;
        private double _length;

        public LinkElementPropertyModel(int linkIndex)
        {
            _linkIndex = linkIndex;
            ReloadFromModel();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Changed()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        /// <summary>
        /// Every field is reset first, so a missing link shows "Link1", joints 0, angle 0 and
        /// length 0. A stored property index below 1 is read as property 1.
        /// </summary>
        public void ReloadFromModel()
        {
            LinkStoreAccess.EnsureDefaultLinkProperty();
            _propertyName = "Link1";
            _angle = 0.0;
            _jointI = _jointJ = 0;
            _length = 0.0;

            StructuralLinkElement link;
            if (LinkElementStoreAccess.TryGet(_linkIndex, out link) && link != null)
            {
                int pi = link.PropertyIndex < 1 ? 1 : link.PropertyIndex;
                StructuralLinkProperty prop;
                if (LinkStoreAccess.TryGetLinkProperty(pi, out prop) && prop != null && !string.IsNullOrEmpty(prop.Name))
                    _propertyName = prop.Name;
                else
                    _propertyName = "Link" + pi.ToString();

                _angle = link.LocalAxisAngle;
                _jointI = link.JointI;
                _jointJ = link.JointJ;
                // Length is the straight distance between the two joints: joints at (0,0,0) and
                // (3,4,0) give 5. Any exception from the coordinate lookups leaves the length at
                // 0.
                try
                {
                    double xi = StructuralModelAnalysisBridge.GetX(_jointI);
                    double yi = StructuralModelAnalysisBridge.GetY(_jointI);
                    double zi = StructuralModelAnalysisBridge.GetZ(_jointI);
                    double xj = StructuralModelAnalysisBridge.GetX(_jointJ);
                    double yj = StructuralModelAnalysisBridge.GetY(_jointJ);
                    double zj = StructuralModelAnalysisBridge.GetZ(_jointJ);
                    double dx = xj - xi;
                    double dy = yj - yi;
                    double dz = zj - zi;
                    _length = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                }
                catch { _length = 0.0; }
            }
            Changed();
        }

        /// <summary>
        /// Returns false without writing when the analysis flag is set or the link cannot be found.
        /// The name is matched case-insensitively against names built the same way as the
        /// converter's, and the first match wins. An unmatched name assigns property 1, and the
        /// angle is written unchanged.
        /// </summary>
        public bool ApplyToModel()
        {
            if (Myglobals.IfAnalysis == 1) return false;

            StructuralLinkElement link;
            if (!LinkElementStoreAccess.TryGet(_linkIndex, out link) || link == null) return false;

            int propertyIndex = 1;
            for (int i = 1; i <= LinkProperty.Number; i++)
            {
                string nm = "Link" + i.ToString();
                StructuralLinkProperty ps;
                if (LinkStoreAccess.TryGetLinkProperty(i, out ps) && ps != null && !string.IsNullOrEmpty(ps.Name))
                    nm = ps.Name;
                if (string.Equals(nm, _propertyName, StringComparison.OrdinalIgnoreCase))
                {
                    propertyIndex = i;
                    break;
                }
            }

            link.PropertyIndex = propertyIndex;
            link.LocalAxisAngle = _angle;
            // Both the store and the global file flag are marked as changed after the link object
            // is modified.
            StructuralModelStore.Instance.MarkDirty();
            Myglobals.TheFileIsChanged = 1;
            return true;
        }

        [LangCategory("General", "عام", "Общее")]
        [LangDisplayName("Link", "اللينك", "Link")]
        [ReadOnly(true)]
        public int LinkIndex { get { return _linkIndex; } }

        [LangCategory("General", "عام", "Общее")]
        [LangDisplayName("Joint I", "العقدة I", "Узел I")]
        [ReadOnly(true)]
        public int JointI { get { return _jointI; } }

        [LangCategory("General", "عام", "Общее")]
        [LangDisplayName("Joint J", "العقدة J", "Узел J")]
        [ReadOnly(true)]
        public int JointJ { get { return _jointJ; } }

        [LangCategory("General", "عام", "Общее")]
        [LangDisplayName("Length (m)", "الطول (م)", "Длина (м)")]
        [ReadOnly(true)]
        public string Length { get { return _length.ToString("0.0000", CultureInfo.InvariantCulture); } }

        [LangCategory("Assignments", "إسنادات", "Назначения")]
        [LangDisplayName("Property", "الخاصية", "Свойство")]
        [TypeConverter(typeof(LinkPropertyNameConverter))]
        public string Property
        {
            get { return _propertyName; }
            // Null becomes empty text, which matches no generated name, so applying it assigns
            // property 1.
            set { _propertyName = value ?? ""; Changed(); }
        }

        [LangCategory("Assignments", "إسنادات", "Назначения")]
        [LangDisplayName("Rotation Angle (deg)", "زاوية الدوران (درجة)", "Угол поворота (°)")]
        public double RotationAngle
        {
            get { return _angle; }
            // Any double is accepted here; the value reaches the link only through ApplyToModel.
            set { _angle = value; Changed(); }
        }
    }

    /// <summary>Dropdown of link property names.</summary>
    public sealed class LinkPropertyNameConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }
        /// <summary>
        /// Uses the same naming fallback as ApplyToModel, so a name picked from this list resolves
        /// back to its own index.
        /// </summary>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            LinkStoreAccess.EnsureDefaultLinkProperty();
            var names = new System.Collections.Generic.List<string>();
            for (int i = 1; i <= LinkProperty.Number; i++)
            {
                string nm = "Link" + i.ToString();
                StructuralLinkProperty ps;
                if (LinkStoreAccess.TryGetLinkProperty(i, out ps) && ps != null && !string.IsNullOrEmpty(ps.Name))
                    nm = ps.Name;
                names.Add(nm);
            }
            return new StandardValuesCollection(names);
        }
    }

    /// <summary>Link Element Information: ETABS-style property grid.</summary>
    public sealed class LinkElementInformationForm : Form
    {
        private readonly int _linkIndex;
        private LinkElementPropertyModel _model;
        /// <summary>
        /// Set only after ApplyToModel succeeds; the FormClosed handler redraws only when it is
        /// true.
        /// </summary>
        private bool _applied;

        private readonly PropertyGrid _grid = new PropertyGrid();
        private readonly Label _lblName = new Label { AutoSize = true };
        private readonly TextBox _txtName = new TextBox { ReadOnly = true };
        private readonly Button _apply = new Button();
        private readonly Button _cancel = new Button();

        public LinkElementInformationForm(int linkIndex)
        {
            _linkIndex = linkIndex;

            FormBorderStyle = FormBorderStyle.Sizable;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 480);
            MinimumSize = new Size(360, 360);
            Font = new Font("Segoe UI", 9F);

            _lblName.SetBounds(12, 12, 100, 20);
            _txtName.SetBounds(120, 10, 100, 23);
            // Shows the link index in a read-only box.
            _txtName.Text = linkIndex.ToString();

            _grid.SetBounds(12, 44, 396, 380);
            // Anchored on all four sides, so the grid grows and shrinks with the resizable form
            // while the buttons stay at the bottom right.
            _grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _grid.ToolbarVisible = false;
            _grid.HelpVisible = false;

            _apply.SetBounds(220, 438, 85, 28);
            _cancel.SetBounds(315, 438, 85, 28);
            _apply.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _cancel.DialogResult = DialogResult.Cancel;
            CancelButton = _cancel;

            _apply.Click += ApplyClick;
            _cancel.Click += (_, __) => Close();

            Controls.AddRange(new Control[] { _lblName, _txtName, _grid, _apply, _cancel });

            ApplyLanguage();
            // The model reads the link while it is constructed, and the grid edits this same
            // instance.
            _model = new LinkElementPropertyModel(linkIndex);
            _grid.SelectedObject = _model;

            if (Myglobals.IfAnalysis == 1) _apply.Enabled = false;

            // Drawing and the temp-file refresh each have their own try block, so an exception
            // while drawing does not skip MakeTempFiles.
            FormClosed += (_, __) =>
            {
                if (!_applied) return;
                try
                {
                    var drawer = new DROWcls();
                    drawer.Render2d();
                    drawer.Render3d();
                    drawer.Renderelev();
                }
                catch { /* optional */ }

                try
                {
                    MainForm mf = MainForm.TryGetMainForm();
                    if (mf != null && !mf.IsDisposed) mf.MakeTempFiles(drawModels: true);
                }
                catch { /* optional */ }
            };
        }

        private void ApplyLanguage()
        {
            // Language 1 selects the Arabic strings, 2 the Russian ones, and any other value
            // English.
            bool ar = Myglobals.TheLanguage == 1;
            bool ru = Myglobals.TheLanguage == 2;
            Text = ar ? "بيانات عنصر اللينك" : ru ? "Информация о Link" : "Link Element Information";
            _lblName.Text = ar ? "الاسم المميز" : ru ? "Уникальное имя" : "Unique Name";
            _apply.Text = ar ? "تطبيق" : ru ? "Применить" : "Apply";
            _cancel.Text = ar ? "إلغاء" : ru ? "Отмена" : "Cancel";
        }

        /// <summary>
        /// Returns without closing when analysis is active or ApplyToModel fails, so the user can
        /// correct the values and retry.
        /// </summary>
        private void ApplyClick(object sender, EventArgs e)
        {
            if (Myglobals.IfAnalysis == 1) return;
            if (!_model.ApplyToModel()) return;
            _applied = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
