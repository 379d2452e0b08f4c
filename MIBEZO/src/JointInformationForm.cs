/*
 * Shows one joint's data in three property grids and writes the edits back to the structural model
 * only when Apply is pressed. On load, the joint index is read from Joint.SelectedforProp and
 * three property models are built; each model copies its values from StructuralModelAnalysisBridge
 * when it is constructed, and the grids edit those copies. Edits on the assignments grid redraw a
 * live local-axes preview through JointLocalAxesPropsDisplay and the GDI views. FormClosing resets
 * the selected joint and, after an Apply, rebuilds the temporary files and redraws the views;
 * FormClosed then hides the preview. Two string converters supply the drop-down lists for spring
 * names and for the local-axes mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace MIBEZO
{
    public partial class JointInformationForm : Form
    {
        /// <summary>
        /// Captured when the form is constructed; FormClosing casts it to MainForm on the applied
        /// path.
        /// </summary>
        Form mainForm = MainForm.TryGetMainForm();

        /// <summary>
        /// These models hold pending edits until Apply. Cancel discards them along with the form.
        /// </summary>
        JointGeometryPropertyModel geometry;
        JointAssignmentsPropertyModel assignments;
        JointLoadsPropertyModel loads;
        /// <summary>
        /// Set only by buttonApply_Click. FormClosing reads it to decide whether to rebuild and
        /// redraw the model.
        /// </summary>
        bool applied;


        /// <summary>
        /// One handler is shared by all three grids. FormClosed is subscribed here, while Load and
        /// FormClosing are wired in InitializeComponent.
        /// </summary>
        public JointInformationForm()
        {
            InitializeComponent();
            propertyGrid1.PropertyValueChanged += propertyGrid_PropertyValueChanged;
            propertyGrid2.PropertyValueChanged += propertyGrid_PropertyValueChanged;
            propertyGrid3.PropertyValueChanged += propertyGrid_PropertyValueChanged;
            this.FormClosed += JointInformationForm_FormClosed;
        }

        private void InformationForm_Load(object sender, EventArgs e)
        {
            LocalizeChrome();

            // textBox1 shows this index, and BeginOrUpdateJointLocalAxesPreview parses it back
            // from the text to select the joint.
            var idx = Joint.SelectedforProp;
            textBox1.Text = idx.ToString();

            geometry = new JointGeometryPropertyModel(idx);
            assignments = new JointAssignmentsPropertyModel(idx);
            loads = new JointLoadsPropertyModel(idx);

            propertyGrid1.SelectedObject = geometry;
            propertyGrid2.SelectedObject = assignments;
            propertyGrid3.SelectedObject = loads;

            // Apply is enabled only when IfAnalysis is 0. buttonApply_Click checks the same
            // condition again.
            buttonApply.Enabled = Myglobals.IfAnalysis == 0;
            // Draws the preview from the stored local axes before the user edits anything.
            BeginOrUpdateJointLocalAxesPreview();
        }

        private void LocalizeChrome()
        {
            // TheLanguage 1 and 2 pick the alternate texts. Any other value falls back to English,
            // replacing the designer text with the same strings.
            if (Myglobals.TheLanguage == 1)
            {
                this.Text = "بيانات العقدة";
                label1.Text = "الاسم المميز";
                tabPage1.Text = "هندسية";
                tabPage2.Text = "إسنادات";
                tabPage3.Text = "حمولات";
                buttonApply.Text = "تطبيق";
                buttonCancel.Text = "إلغاء";
            }
            else if (Myglobals.TheLanguage == 2)
            {
                this.Text = "Информация об узле";
                label1.Text = "Уникальное имя";
                tabPage1.Text = "Геометрия";
                tabPage2.Text = "Назначения";
                tabPage3.Text = "Нагрузки";
                buttonApply.Text = "Применить";
                buttonCancel.Text = "Отмена";
            }
            else
            {
                this.Text = "Joint Object Information";
                label1.Text = "Unique Name";
                tabPage1.Text = "Geometry";
                tabPage2.Text = "Assignment";
                tabPage3.Text = "Loads";
                buttonApply.Text = "Apply";
                buttonCancel.Text = "Cancel";
            }
        }

        /// <summary>
        /// Refresh makes the grid re-read every property, because the models raise PropertyChanged
        /// with a null name. Only assignments edits change the preview; edits to geometry or loads
        /// do not redraw the views.
        /// </summary>
        private void propertyGrid_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            ((PropertyGrid)sender).Refresh();
            if (sender == propertyGrid2 && assignments != null)
                BeginOrUpdateJointLocalAxesPreview();
        }

        private void buttonApply_Click(object sender, EventArgs e)
        {
            if (Myglobals.IfAnalysis != 0)
                return;

            // Writes geometry, then assignments, then loads. Close then raises FormClosing, which
            // sees applied as true and rebuilds.
            geometry.ApplyToModel();
            assignments.ApplyToModel();
            loads.ApplyToModel();

            Myglobals.TheFileIsChanged = 1;
            applied = true;
            Close();
        }
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Nothing is written to the model, and applied stays false, so FormClosing skips the
            // rebuild.
            Close();
        }

        private void JointInformationForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs on every close, Cancel included, so the selected-joint index is cleared either
            // way.
            Joint.SelectedforProp = 0;
            if (applied)
            {
                // After Apply, the views are rebuilt in this order: temporary files, surface
                // frames, selection, the selected list, and finally the 2D, elevation and 3D
                // renders.
                Myglobals.TheFileIsChanged = 1;
                ((MainForm)mainForm).MakeTempFiles(true);
                AmsDraw.MakeAllSurfaceFrames();
                ((MainForm)mainForm).SellectStructur(0);
                ((MainForm)mainForm).FillSellectedList();

                DROWcls dr = new DROWcls();
                dr.Render2d();
                dr.Renderelev();
                dr.Render3d();
            }

        }

        /// <summary>
        /// Uses the unsaved mode and angles buffered in the assignments model rather than the
        /// stored joint, so the preview follows pending edits.
        /// </summary>
        private void BeginOrUpdateJointLocalAxesPreview()
        {
            // Guards calls made before InformationForm_Load has created the models.
            if (assignments == null)
                return;
            int mode;
            double ax, ay, az;
            assignments.GetLocalAxesPreview(out mode, out ax, out ay, out az);
            int jidx = 0;
            int.TryParse(textBox1.Text, out jidx);
            // If the text does not parse, TryParse leaves jidx at 0 and joint selection is
            // skipped. Any exception from SetSelected is swallowed, so the preview still updates.
            if (jidx > 0)
            {
                try
                {
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetSelected(jidx, 1);
                }
                catch
                {
                }
            }
            JointLocalAxesPropsDisplay.UpdatePreview(mode, ax, ay, az);
            RefreshGdiViewsForJointAxesPreview();
        }

        /// <summary>
        /// Redraws the elevation, 2D and 3D views. Any exception is swallowed, so a drawing failure
        /// cannot interrupt editing or closing.
        /// </summary>
        private void RefreshGdiViewsForJointAxesPreview()
        {
            try
            {
                DROWcls dr = new DROWcls();
                dr.Renderelev();
                dr.Render2d();
                dr.Render3d();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Raised after FormClosing. It hides the axes overlay and redraws, so the preview does not
        /// remain on screen.
        /// </summary>
        private void JointInformationForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            JointLocalAxesPropsDisplay.Hide();
            RefreshGdiViewsForJointAxesPreview();
        }
    }
    /// <summary>
    /// Buffers one joint's coordinates in model units and its connectivity as read-only text for a
    /// property grid.
    /// </summary>
    public class JointGeometryPropertyModel : INotifyPropertyChanged
    {
        private readonly int jointIndex;
        private double x;
        private double y;
        private double z;
        private string connectedFrames;
        private string connectedFloors;

        public JointGeometryPropertyModel(int jointIndex)
        {
            this.jointIndex = jointIndex;
            ReloadFromModel();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void ReloadFromModel()
        {
            // Each coordinate is rounded to RoundingL digits on load. ApplyToModel writes the
            // rounded values back, so even an unedited coordinate is stored at this precision.
            x = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(jointIndex), Myglobals.RoundingL);
            y = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(jointIndex), Myglobals.RoundingL);
            z = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(jointIndex), Myglobals.RoundingL);
            // Frame and shell connections become comma-separated index lists through BuildList,
            // which queries the getter with 1-based positions.
            connectedFrames = BuildList(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetBeamConnectionCount(jointIndex), j => MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetConnectedFrameIndex(jointIndex, j));
            connectedFloors = BuildList(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellConnectionCount(jointIndex), j => MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetConnectedShellIndex(jointIndex, j));
            Notify();
        }

        /// <summary>
        /// Only the coordinates are written back; the connection strings are for display only.
        /// </summary>
        public void ApplyToModel()
        {
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetX(jointIndex, x);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetY(jointIndex, y);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetZ(jointIndex, z);
        }

        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("Global X", "وفق المحور العام X", "Глобальный X")]
        public double X
        {
            // The getter converts the stored model length to screen units, and the setter converts
            // back, so the field always stays in model units.
            get { return DisplayUnits.LengthScreen(x); }
            set { x = DisplayUnits.LengthModel(value); Notify(); }
        }

        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("Global Y", "وفق المحور العام Y", "Глобальный Y")]
        public double Y
        {
            get { return DisplayUnits.LengthScreen(y); }
            set { y = DisplayUnits.LengthModel(value); Notify(); }
        }

        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("Global Z", "وفق المحور العام Z", "Глобальный Z")]
        public double Z
        {
            get { return DisplayUnits.LengthScreen(z); }
            set { z = DisplayUnits.LengthModel(value); Notify(); }
        }

        [LangCategory("Connectivity", "الاتصالات", "Связь")]
        [LangDisplayName("Frames", "إطارات", "Каркасы")]
        [ReadOnly(true)]
        public string ConnectedFrames
        {
            get { return connectedFrames; }
        }

        [LangCategory("Connectivity", "الاتصالات", "Связь")]
        [LangDisplayName("Floors", "سطوح", "Поверхности")]
        [ReadOnly(true)]
        public string ConnectedFloors
        {
            get { return connectedFloors; }
        }

        /// <summary>
        /// A count of zero or less gives an empty string. For example, count 3 with a getter
        /// returning 4, 7 and 9 yields "4, 7, 9".
        /// </summary>
        private static string BuildList(int count, Func<int, int> getter)
        {
            if (count <= 0)
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            for (int k = 1; k <= count; k++)
            {
                if (k > 1) sb.Append(", ");
                sb.Append(getter(k));
            }
            return sb.ToString();
        }

        /// <summary>
        /// A null property name tells bound views that every property may have changed.
        /// </summary>
        private void Notify()
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(null));
        }
    }
    /// <summary>
    /// Drop-down of point-spring names. The list is exclusive, so only listed values can be chosen:
    /// the localized none label first, then every spring from 1 to PointSpring.Number that
    /// TryGetPointSpring finds, skipping slots it does not find.
    /// </summary>
    public class JointPointSpringConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            System.Collections.Generic.List<string> l = new System.Collections.Generic.List<string>();
            l.Add(NoneLabel());
            for (int i = 1; i <= PointSpring.Number; i++)
            {
                MIBEZO.Classes.StructuralPointSpring row;
                if (MIBEZO.Core.Model.SpringStoreAccess.TryGetPointSpring(i, out row))
                    l.Add(row.Name);
            }
            return new TypeConverter.StandardValuesCollection(l);
        }

        /// <summary>
        /// Follows the same TheLanguage values as LocalizeChrome; any value other than 1 or 2 gives
        /// "None".
        /// </summary>
        internal static string NoneLabel()
        {
            if (Myglobals.TheLanguage == 1)
                return "بلا";
            if (Myglobals.TheLanguage == 2)
                return "Нет";
            return "None";
        }
        /// <summary>
        /// Accepts null, empty, and the none labels of every language, plus one extra string. A
        /// value set under one language therefore still counts as none after the language changes.
        /// </summary>
        internal static bool IsNone(string value)
        {
            return string.IsNullOrEmpty(value) || value == "None" || value == "بلا" || value == "Нет" || value == "لا";
        }
    }

    /// <summary>
    /// Maps the two display strings of the local-axes mode to the integer mode stored on the joint.
    /// </summary>
    public class JointLocalAxesModeConverter : StringConverter
    {
        public const string Global = "Global";
        public const string UserAngles = "User angles";

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new TypeConverter.StandardValuesCollection(new string[] { Global, UserAngles });
        }

        /// <summary>
        /// Only 1 maps to UserAngles; any other integer, such as 0, 2 or -1, shows as Global.
        /// </summary>
        public static string FromMode(int mode)
        {
            return mode == 1 ? UserAngles : Global;
        }

        /// <summary>
        /// Null or empty gives 0. A case-insensitive match, or any text containing "User", gives 1,
        /// so "user angles" gives 1 and "Global" gives 0.
        /// </summary>
        public static int ToMode(string value)
        {
            if (string.IsNullOrEmpty(value))
                return 0;
            if (string.Equals(value, UserAngles, StringComparison.OrdinalIgnoreCase))
                return 1;
            if (value.IndexOf("User", StringComparison.OrdinalIgnoreCase) >= 0)
                return 1;
            return 0;
        }
    }

    /// <summary>
    /// Buffers joint j's restraints, nodal masses, diaphragm, spring name and local axes until
    /// ApplyToModel.
    /// </summary>
    public class JointAssignmentsPropertyModel : INotifyPropertyChanged
    {
        private readonly int j;
        private bool fixX, fixY, fixZ, fixRX, fixRY, fixRZ;
        private double uxuy, uz, rx, ry, rz;
        private int diaph;
        private string spring;
        private string localAxesMode;
        private double localAngleX, localAngleY, localAngleZ;
        public JointAssignmentsPropertyModel(int jointIndex) { j = jointIndex; ReloadFromModel(); }
        public event PropertyChangedEventHandler PropertyChanged;
        private void Changed() { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(null)); }
        public void ReloadFromModel()
        {
            // The bridge stores restraints as integers. Only 1 reads as fixed, and ApplyToModel
            // writes back only 1 or 0.
            fixX = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixX(j) == 1;
            fixY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixY(j) == 1;
            fixZ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixZ(j) == 1;
            fixRX = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixRx(j) == 1;
            fixRY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixRy(j) == 1;
            fixRZ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixRz(j) == 1;
            // Mass components are addressed by DOF index 0 to 5. Index 1 is not read; UXUY comes
            // from index 0, and ApplyToModel writes it to both 0 and 1.
            uxuy = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetMassNode(j, 0);
            uz = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetMassNode(j, 2);
            rx = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetMassNode(j, 3); ry = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetMassNode(j, 4); rz = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetMassNode(j, 5);
            diaph = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDiaphragmIndex(j);
            // A spring index of 0, or one that TryGetPointSpring cannot find, shows as the
            // localized none label; otherwise the spring's name is shown.
            int si = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetSpringIndex(j);
            MIBEZO.Classes.StructuralPointSpring sp;
            if (si == 0 || !MIBEZO.Core.Model.SpringStoreAccess.TryGetPointSpring(si, out sp)) spring = JointPointSpringConverter.NoneLabel(); else spring = sp.Name;
            // The mode is kept as a display string and turned back into an integer by ToMode in
            // both ApplyToModel and GetLocalAxesPreview.
            localAxesMode = JointLocalAxesModeConverter.FromMode(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetLocalAxesMode(j));
            localAngleX = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetLocalAngleX(j);
            localAngleY = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetLocalAngleY(j);
            localAngleZ = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetLocalAngleZ(j);
            Changed();
        }
        public void ApplyToModel()
        {
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFixX(j, fixX ? 1 : 0);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFixY(j, fixY ? 1 : 0);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFixZ(j, fixZ ? 1 : 0);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFixRx(j, fixRX ? 1 : 0);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFixRy(j, fixRY ? 1 : 0);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFixRz(j, fixRZ ? 1 : 0);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetMassNode(j, 0, uxuy);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetMassNode(j, 1, uxuy);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetMassNode(j, 2, uz);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetMassNode(j, 3, rx);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetMassNode(j, 4, ry);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetMassNode(j, 5, rz);
            // The previous diaphragm is read before overwriting it, so the display adjustment runs
            // only when a positive diaphragm is newly assigned.
            int prevD = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDiaphragmIndex(j);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetDiaphragmIndex(j, diaph);
            if (diaph > 0 && diaph != prevD)
                DisplayViewOptions.EnsureDiaphragmsVisibleAfterAssign(diaph);
            // The chosen name is resolved back to an index by linear search; the lowest-numbered
            // spring with an equal name wins. A none value or an unmatched name stores 0.
            int sid = 0;
            if (!JointPointSpringConverter.IsNone(spring))
                for (int i = 1; i <= PointSpring.Number; i++)
                {
                    MIBEZO.Classes.StructuralPointSpring sp;
                    if (MIBEZO.Core.Model.SpringStoreAccess.TryGetPointSpring(i, out sp) && sp.Name == spring) { sid = i; break; }
                }
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetSpringIndex(j, sid);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetLocalAxesMode(j, JointLocalAxesModeConverter.ToMode(localAxesMode));
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetLocalAngleX(j, localAngleX);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetLocalAngleY(j, localAngleY);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetLocalAngleZ(j, localAngleZ);
        }
        /// <summary>
        /// Returns the buffered, possibly unsaved values that the form uses for the preview;
        /// nothing is written to the model.
        /// </summary>
        public void GetLocalAxesPreview(out int mode, out double ax, out double ay, out double az)
        {
            mode = JointLocalAxesModeConverter.ToMode(localAxesMode);
            ax = localAngleX;
            ay = localAngleY;
            az = localAngleZ;
        }

        /// <summary>
        /// Every setter raises Changed, which triggers the form's grid Refresh and, on this grid,
        /// the preview update.
        /// </summary>
        [LangCategory("Restraints", "القيود", "Ограничения")]
        [LangDisplayName("UX Restrained", "UX مقيد", "UX ограничен")]
        public bool FixX { get { return fixX; } set { fixX = value; Changed(); } }
        [LangCategory("Restraints", "القيود", "Ограничения")]
        [LangDisplayName("UY Restrained", "UY مقيد", "UY ограничен")]
        public bool FixY { get { return fixY; } set { fixY = value; Changed(); } }
        [LangCategory("Restraints", "القيود", "Ограничения")]
        [LangDisplayName("UZ Restrained", "UZ مقيد", "UZ ограничен")]
        public bool FixZ { get { return fixZ; } set { fixZ = value; Changed(); } }
        [LangCategory("Restraints", "القيود", "Ограничения")]
        [LangDisplayName("RX Restrained", "RX مقيد", "RX ограничен")]
        public bool FixRX { get { return fixRX; } set { fixRX = value; Changed(); } }
        [LangCategory("Restraints", "القيود", "Ограничения")]
        [LangDisplayName("RY Restrained", "RY مقيد", "RY ограничен")]
        public bool FixRY { get { return fixRY; } set { fixRY = value; Changed(); } }
        [LangCategory("Restraints", "القيود", "Ограничения")]
        [LangDisplayName("RZ Restrained", "RZ مقيد", "RZ ограничен")]
        public bool FixRZ { get { return fixRZ; } set { fixRZ = value; Changed(); } }
        [LangCategory("Mass", "الكتلة", "Масса")]
        [LangDisplayName("UX, UY", "UX, UY", "UX, UY")]
        public double UXUY { get { return uxuy; } set { uxuy = value; Changed(); } }
        [LangCategory("Mass", "الكتلة", "Масса")]
        [LangDisplayName("UZ", "UZ", "UZ")]
        public double UZ { get { return uz; } set { uz = value; Changed(); } }
        [LangCategory("Mass", "الكتلة", "Масса")]
        [LangDisplayName("RX", "RX", "RX")]
        public double RX { get { return rx; } set { rx = value; Changed(); } }
        [LangCategory("Mass", "الكتلة", "Масса")]
        [LangDisplayName("RY", "RY", "RY")]
        public double RY { get { return ry; } set { ry = value; Changed(); } }
        [LangCategory("Mass", "الكتلة", "Масса")]
        [LangDisplayName("RZ", "RZ", "RZ")]
        public double RZ { get { return rz; } set { rz = value; Changed(); } }
        [LangCategory("Diaphragm", "الغشاء", "Диафрагма")]
        [LangDisplayName("Diaphragm", "الغشاء", "Диафрагма")]
        public int Diaphragm { get { return diaph; } set { diaph = value; Changed(); } }
        /// <summary>
        /// The converter limits this property to the spring names listed by
        /// JointPointSpringConverter.
        /// </summary>
        [LangCategory("Springs", "النوابض", "Пружины")]
        [LangDisplayName("Spring", "النابض", "Пружина")]
        [TypeConverter(typeof(JointPointSpringConverter))]
        public string Spring { get { return spring; } set { spring = value; Changed(); } }
        /// <summary>
        /// The converter limits this property to the Global and User angles strings. The stored
        /// value is re-read through ToMode.
        /// </summary>
        [LangCategory("Local Axes", "المحاور المحلية", "Локальные оси")]
        [LangDisplayName("Mode", "الوضع", "Режим")]
        [LangDescription("Global = identity axes. User angles = rotate joint local triad (rz->rx->ry).", "Global / User angles", "Global / User angles")]
        [TypeConverter(typeof(JointLocalAxesModeConverter))]
        public string LocalAxesMode { get { return localAxesMode; } set { localAxesMode = value; Changed(); } }
        [LangCategory("Local Axes", "المحاور المحلية", "Локальные оси")]
        [LangDisplayName("Angle X", "زاوية X", "Угол X")]
        public double LocalAngleX { get { return localAngleX; } set { localAngleX = value; Changed(); } }
        [LangCategory("Local Axes", "المحاور المحلية", "Локальные оси")]
        [LangDisplayName("Angle Y", "زاوية Y", "Угол Y")]
        public double LocalAngleY { get { return localAngleY; } set { localAngleY = value; Changed(); } }
        [LangCategory("Local Axes", "المحاور المحلية", "Локальные оси")]
        [LangDisplayName("Angle Z", "زاوية Z", "Угол Z")]
        public double LocalAngleZ { get { return localAngleZ; } set { localAngleZ = value; Changed(); } }
    }

    partial class JointInformationForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the designer components when called with disposing true, then releases the base
        /// form's resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonApply = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.propertyGrid2 = new System.Windows.Forms.PropertyGrid();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.propertyGrid3 = new System.Windows.Forms.PropertyGrid();
            this.label1 = new System.Windows.Forms.Label();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonApply
            // 
            this.buttonApply.Location = new System.Drawing.Point(100, 563);
            this.buttonApply.Name = "buttonApply";
            this.buttonApply.Size = new System.Drawing.Size(75, 23);
            this.buttonApply.TabIndex = 105;
            this.buttonApply.Text = "Apply";
            this.buttonApply.UseVisualStyleBackColor = true;
            this.buttonApply.Click += new System.EventHandler(this.buttonApply_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(190, 563);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 106;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.Color.White;
            this.textBox1.Location = new System.Drawing.Point(155, 16);
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new System.Drawing.Size(100, 20);
            this.textBox1.TabIndex = 107;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Location = new System.Drawing.Point(4, 54);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(354, 499);
            this.tabControl1.TabIndex = 108;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.propertyGrid1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(346, 473);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Geometry";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // propertyGrid1
            // 
            this.propertyGrid1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right);
            this.propertyGrid1.Location = new System.Drawing.Point(6, 6);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.Size = new System.Drawing.Size(332, 461);
            this.propertyGrid1.TabIndex = 7;
            this.propertyGrid1.ToolbarVisible = false;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.propertyGrid2);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(346, 473);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Assignment";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // propertyGrid2
            // 
            this.propertyGrid2.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right);
            this.propertyGrid2.Location = new System.Drawing.Point(7, 6);
            this.propertyGrid2.Name = "propertyGrid2";
            this.propertyGrid2.Size = new System.Drawing.Size(332, 461);
            this.propertyGrid2.TabIndex = 8;
            this.propertyGrid2.ToolbarVisible = false;
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.propertyGrid3);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(346, 473);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Loads";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // propertyGrid3
            // 
            this.propertyGrid3.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right);
            this.propertyGrid3.Location = new System.Drawing.Point(7, 6);
            this.propertyGrid3.Name = "propertyGrid3";
            this.propertyGrid3.PropertySort = System.Windows.Forms.PropertySort.NoSort;
            this.propertyGrid3.Size = new System.Drawing.Size(332, 461);
            this.propertyGrid3.TabIndex = 10;
            this.propertyGrid3.ToolbarVisible = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(70, 13);
            this.label1.TabIndex = 114;
            this.label1.Text = "Unique Name";
            // 
            // JointInformationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(359, 598);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonApply);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.Name = "JointInformationForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Joint Object Information";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.JointInformationForm_FormClosing);
            this.Load += new System.EventHandler(this.InformationForm_Load);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.tabPage3.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button buttonApply;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TabPage tabPage3;
        /// <summary>
        /// The grids are bound in InformationForm_Load to the geometry, assignments and loads
        /// models, in that order.
        /// </summary>
        public System.Windows.Forms.PropertyGrid propertyGrid1;
        public System.Windows.Forms.PropertyGrid propertyGrid2;
        private System.Windows.Forms.Label label1;
        public System.Windows.Forms.PropertyGrid propertyGrid3;
    }
}
