/*
 * Edits one stored stair, picked by index, through two property grids: one for geometry and one
 * for loads. On opening, the dialog fills StairPropsModel and StairLoadsModel from the stair.
 * Edits stay in those models until Apply. Apply checks the segment lengths and clamps the values.
 * It then writes the stair in a fixed order: plan lengths, section, pick point, width, steps,
 * height scale, base level, loads. After that it recalculates the stair, marks the model changed,
 * asks for redraws and reads the result back into the grids. The segment list reaches the grid
 * through a custom type descriptor, so each path part shows as an expandable row whose Length
 * edits the shared draft in place. While the dialog is open, GlStairPartLabels.ActiveStairIndex
 * points at this stair.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO {

    /// <summary>
    /// Stair properties: geometry and loads.
    /// </summary>
    public class StairElementPropertiesForm : Form {
        /// <summary>
        /// Key used to fetch the stair from StairStoreAccess. Load and Apply each fetch it again,
        /// and the stair object itself is never kept in a field.
        /// </summary>
        readonly int _stairIndex;
        readonly PropertyGrid _gridProps;
        readonly PropertyGrid _gridLoads;
        readonly Button _btnOk;
        readonly Button _btnApply;
        readonly Button _btnClose;
        /// <summary>
        /// Edit buffers shown by the grids. Grid edits only change these objects, and the stair
        /// changes only when Apply copies them across.
        /// </summary>
        readonly StairPropsModel _props = new StairPropsModel();
        readonly StairLoadsModel _loads = new StairLoadsModel();

        public StairElementPropertiesForm(int stairIndex) {
            _stairIndex = stairIndex;
            Text = UiLang.T("Stair Properties", "خصائص الدرج", "Свойства лестницы");
            Width = 560;
            Height = 560;
            MinimumSize = new System.Drawing.Size(480, 420);
            StartPosition = FormStartPosition.CenterParent;
            Font = new System.Drawing.Font("Segoe UI", 9f);
            FormBorderStyle = FormBorderStyle.Sizable;
            MaximizeBox = false;
            MinimizeBox = false;
            // When the language setting is 1, the whole form mirrors to a right-to-left layout.
            if (Myglobals.TheLanguage == 1) {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }

            var tabs = new TabControl { Dock = DockStyle.Fill };
            var pageGeometry = new TabPage(UiLang.T("Geometry", "هندسية", "Геометрия"));
            var pageLoads = new TabPage(UiLang.T("Loads", "حمولات", "Нагрузки"));

            _gridProps = MakeGrid();
            _gridLoads = MakeGrid();

            pageGeometry.Controls.Add(_gridProps);
            pageLoads.Controls.Add(_gridLoads);
            tabs.TabPages.Add(pageGeometry);
            tabs.TabPages.Add(pageLoads);

            // The panel forces RightToLeft off so the button order stays the same in a mirrored
            // form. With a RightToLeft flow, the first control added sits at the right edge.
            var panelButtons = new FlowLayoutPanel {
                Dock = DockStyle.Bottom,
                Height = 46,
                FlowDirection = FlowDirection.RightToLeft,
                Padding = new Padding(8),
                WrapContents = false,
                RightToLeft = RightToLeft.No
            };

            // Because its DialogResult is Cancel, Close (and Escape, through CancelButton)
            // dismisses the form without applying anything.
            _btnClose = new Button { Text = UiLang.Close, Width = 90, Height = 28, DialogResult = DialogResult.Cancel };
            _btnApply = new Button { Text = UiLang.Apply, Width = 90, Height = 28 };
            _btnOk = new Button { Text = UiLang.Ok, Width = 90, Height = 28 };
            // OK closes only when Apply returns true. A rejected segment length keeps the dialog
            // open with the edits intact.
            _btnOk.Click += (_, __) => { if (Apply()) Close(); };
            _btnApply.Click += (_, __) => Apply();

            // Added in this order, the buttons read OK, Apply, Close from left to right.
            panelButtons.Controls.Add(_btnClose);
            panelButtons.Controls.Add(_btnApply);
            panelButtons.Controls.Add(_btnOk);
            // The panel is added last, so it docks to the bottom first and the Fill tab control
            // takes the space left above it.
            Controls.Add(tabs);
            Controls.Add(panelButtons);
            AcceptButton = _btnOk;
            CancelButton = _btnClose;
            // When editing is not allowed, only viewing is possible. Apply also checks this again
            // itself.
            if (!ArchOpeningSupport.CanMutateArchitecturalElements()) {
                _btnOk.Enabled = false;
                _btnApply.Enabled = false;
            }

            // Set here and again on Shown, so this stair is the active one when the dialog appears
            // even if the value changed in between. Exceptions from the redraw are swallowed so
            // they cannot stop the dialog opening.
            GlStairPartLabels.ActiveStairIndex = _stairIndex;
            Shown += (_, __) => {
                GlStairPartLabels.ActiveStairIndex = _stairIndex;
                try {
                    RenderForm.RefreshAllOpenSelectionDisplay();
                } catch { }
            };
            // Resets the index only if it still points at this stair, so closing does not clear a
            // stair that something else has since made active.
            FormClosed += (_, __) => {
                if (GlStairPartLabels.ActiveStairIndex == _stairIndex)
                    GlStairPartLabels.ActiveStairIndex = 0;
                try {
                    RenderForm.RefreshAllOpenSelectionDisplay();
                } catch { }
            };
            LoadData();
        }

        /// <summary>
        /// The toolbar is hidden and the help pane is shown, so LangDescription text appears under
        /// the grid. Properties are grouped by category and use the form's font.
        /// </summary>
        PropertyGrid MakeGrid() {
            return new PropertyGrid {
                Dock = DockStyle.Fill,
                ToolbarVisible = false,
                HelpVisible = true,
                PropertySort = PropertySort.Categorized,
                Font = Font
            };
        }

        /// <summary>
        /// Sections must be loaded before Read, because Read maps the stair's section id to a
        /// listed name. If the stair is not found, the grids show the models with their defaults.
        /// </summary>
        void LoadData() {
            _props.LoadSections();

            StairElements stair;
            if (StairStoreAccess.TryGetStair(_stairIndex, out stair) && stair != null) {
                _props.Read(stair);
                _loads.Read(stair);
            }

            _gridProps.SelectedObject = _props;
            _gridLoads.SelectedObject = _loads;
        }

        /// <summary>
        /// Returns false and changes nothing when editing is not allowed, the stair is missing or a
        /// segment length is rejected. TryApplySegmentLengths runs first because it can still
        /// reject before any field is written.
        /// </summary>
        bool Apply() {
            if (!ArchOpeningSupport.CanMutateArchitecturalElements())
                return false;

            StairElements stair;
            if (!StairStoreAccess.TryGetStair(_stairIndex, out stair) || stair == null)
                return false;

            if (!TryApplySegmentLengths(stair))
                return false;

            // A SectionId of zero or less, which happens when no section was listed, leaves the
            // stair's section as it was.
            if (_props.SectionId > 0)
                stair.Section = _props.SectionId;

            // The alignment label is turned back into a pick point. Any value outside 0 to 2 falls
            // back to 0.
            int pickPoint = StairSection.ParsePickPointLabel(_props.Alignment);
            if (pickPoint < 0 || pickPoint > 2)
                pickPoint = 0;
            stair.PickPoint = pickPoint;

            // Values are clamped rather than rejected. For example, a width of 0.01 becomes 0.05
            // and 80 becomes 50.
            double width = _props.Width;
            if (width < 0.05) width = 0.05;
            if (width > 50.0) width = 50.0;
            stair.Width = width;

            int steps = _props.Steps;
            if (steps < 1) steps = 1;
            if (steps > 500) steps = 500;
            stair.StepsNumber = steps;

            // Height scaling keeps the lowest Z fixed. The base-level shift then moves the scaled
            // path so that its first point sits at baseLevel, so the two calls must keep this
            // order.
            double height = _props.Height;
            if (height < 0.05) height = 0.05;
            if (height > 100.0) height = 100.0;
            ApplyHeightScale(stair, height);

            double baseLevel = _props.BaseLevel;
            if (baseLevel < -1000.0) baseLevel = -1000.0;
            if (baseLevel > 1000.0) baseLevel = 1000.0;
            ApplyBaseLevel(stair, baseLevel);

            _loads.Write(stair);

            // Recalculates this stair only, and in this order: flight metrics, then points, then
            // surfaces.
            AmsDraw.RecalculateStairFlightMetrics(_stairIndex);
            AmsDraw.CalculatStairPoints(_stairIndex);
            AmsDraw.MakeSurfaceStairs(_stairIndex, 1);

            // Marks both the structural store and the drawing file as changed, so the edit is
            // treated as unsaved.
            StructuralModelStore.Instance.MarkDirty();
            Myglobals.TheFileIsChanged = 1;
            try {
                RenderForm.RefreshAllOpenAfterStairUpdates(new System.Collections.Generic.List<int> { _stairIndex }, true);
            } catch { }

            // The full 2D, 3D and elevation redraw is queued on the main form's thread, so it runs
            // after this handler returns. IsDisposed is checked again inside because the main form
            // may close before the queued call runs. Errors there are swallowed.
            var mf = MainForm.TryGetMainForm();
            if (mf != null && !mf.IsDisposed) {
                try {
                    mf.BeginInvoke(new Action(() => {
                        try {
                            if (mf.IsDisposed)
                                return;
                            var ro = new DROWcls();
                            ro.Render2d();
                            ro.Render3d();
                            ro.Renderelev();
                            mf.MakeTempFiles(true);
                        } catch { }
                    }));
                } catch { }
            }

            // Reads the stair back so the grids show the clamped and recalculated values; for
            // example, a width typed as 80 now shows 50.
            _props.Read(stair);
            _loads.Read(stair);
            _gridProps.Refresh();
            _gridLoads.Refresh();
            return true;
        }

        /// <summary>
        /// Rebuilds the plan positions of points 2 to n along their old directions, using the typed
        /// lengths. Drafts whose Part lies outside 1 to n-1 are ignored. A length of 0 keeps the
        /// current length. A non-zero length below 0.05, including a negative one, shows a warning
        /// and returns false before any point is changed.
        /// </summary>
        bool TryApplySegmentLengths(StairElements stair) {
            int pointNumbers = stair.PointNumbers;
            if (pointNumbers < 2)
                return true;

            // Indexed by part number from 1 to n-1, and index 0 is unused. Entries stay 0 unless a
            // draft supplies a length.
            var lengthByPart = new double[pointNumbers];
            foreach (StairSegmentDraft draft in _props.SegmentDrafts) {
                if (draft.Part < 1 || draft.Part >= pointNumbers)
                    continue;
                if (draft.Length != 0.0 && draft.Length < 0.05) {
                    MessageBox.Show(UiLang.T("Each segment length must be at least 0.05 m.", "يجب أن يكون طول كل جزء 0.05 م على الأقل.", "Длина каждого участка должна быть не менее 0.05 м."),
                        UiLang.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                lengthByPart[draft.Part] = draft.Length;
            }

            // The old coordinates are copied into 1-based arrays because the loop below overwrites
            // the stair's points while it still needs the old directions.
            var oldX = new double[pointNumbers + 1];
            var oldY = new double[pointNumbers + 1];
            var oldZ = new double[pointNumbers + 1];
            for (int i = 1; i <= pointNumbers; i++) {
                oldX[i] = stair.PointXR[i];
                oldY[i] = stair.PointYR[i];
                oldZ[i] = stair.PointZR[i];
            }

            // Point 1 keeps its position and anchors the rebuilt path.
            stair.PointXR[1] = oldX[1];
            stair.PointYR[1] = oldY[1];
            stair.PointZR[1] = oldZ[1];

            // Each new end point is the new start point plus the old direction times the target
            // length, so changing one length shifts every later point. Example: for the points
            // (0,0), (3,0), (3,4), setting part 1 to 5 gives (5,0) and then (5,4).
            for (int part = 1; part < pointNumbers; part++) {
                double dx = oldX[part + 1] - oldX[part];
                double dy = oldY[part + 1] - oldY[part];
                double planeLength = Math.Sqrt(dx * dx + dy * dy);
                double ux;
                double uy;
                // A part with no plan length (purely vertical or coincident points) takes the
                // previous part's direction. If that is also zero, or this is part 1, it uses +X.
                if (planeLength < 1e-9) {
                    if (part > 1) {
                        dx = oldX[part] - oldX[part - 1];
                        dy = oldY[part] - oldY[part - 1];
                        planeLength = Math.Sqrt(dx * dx + dy * dy);
                    }
                    if (planeLength < 1e-9) {
                        ux = 1.0;
                        uy = 0.0;
                    } else {
                        ux = dx / planeLength;
                        uy = dy / planeLength;
                    }
                } else {
                    ux = dx / planeLength;
                    uy = dy / planeLength;
                }

                // A positive typed length is used; otherwise the planeLength computed above is
                // used.
                double targetLength = lengthByPart[part] > 0.0 ? lengthByPart[part] : planeLength;
                stair.PointXR[part + 1] = stair.PointXR[part] + ux * targetLength;
                stair.PointYR[part + 1] = stair.PointYR[part] + uy * targetLength;
                // Z values come from the old points, so plan edits never change elevations.
                stair.PointZR[part + 1] = oldZ[part + 1];
            }

            return true;
        }

        /// <summary>
        /// Finds the Z range and scales each point's height above the minimum so the range equals
        /// newHeight. Example: Z values 0, 1.5 and 3 with newHeight 4.5 give a scale of 1.5 and the
        /// results 0, 2.25 and 4.5. A flat path only has Height stored.
        /// </summary>
        static void ApplyHeightScale(StairElements stair, double newHeight) {
            int pointNumbers = stair.PointNumbers;
            if (pointNumbers < 1)
                return;

            double minZ = stair.PointZR[1];
            double maxZ = stair.PointZR[1];
            for (int i = 2; i <= pointNumbers; i++) {
                if (stair.PointZR[i] < minZ) minZ = stair.PointZR[i];
                if (stair.PointZR[i] > maxZ) maxZ = stair.PointZR[i];
            }

            double rawSpan = maxZ - minZ;
            if (rawSpan < 1e-9) {
                stair.Height = newHeight;
                return;
            }

            double scale = newHeight / rawSpan;
            for (int i = 1; i <= pointNumbers; i++)
                stair.PointZR[i] = minZ + (stair.PointZR[i] - minZ) * scale;
            stair.Height = newHeight;
        }

        /// <summary>
        /// Moves every point by the same amount so that point 1, not the lowest point, lands on
        /// baseLevel. Example: point 1 at Z 2 with a base of 0.5 gives a delta of -1.5 for every
        /// point.
        /// </summary>
        static void ApplyBaseLevel(StairElements stair, double baseLevel) {
            int pointNumbers = stair.PointNumbers;
            if (pointNumbers < 1)
                return;

            double delta = baseLevel - stair.PointZR[1];
            if (Math.Abs(delta) < 1e-12)
                return;

            for (int i = 1; i <= pointNumbers; i++)
                stair.PointZR[i] += delta;
        }
    }

    /// <summary>
    /// Geometry tab: section, dimensions, alignment, steps and path segments.
    /// </summary>
    public class StairPropsModel {
        /// <summary>
        /// Wraps the same list as _segments, so a Length edited in the grid lands in the drafts
        /// that the form reads on Apply.
        /// </summary>
        readonly StairSegmentCollection _segmentView;

        int _sectionId;
        /// <summary>
        /// Parallel lists built by LoadSections. Index i pairs a section id with its display name.
        /// </summary>
        readonly System.Collections.Generic.List<int> _sectionIds = new System.Collections.Generic.List<int>();
        readonly System.Collections.Generic.List<string> _sectionNames = new System.Collections.Generic.List<string>();
        readonly System.Collections.Generic.List<StairSegmentDraft> _segments = new System.Collections.Generic.List<StairSegmentDraft>();
        /// <summary>
        /// Raw values shared with the form. The public wrapper properties below are what the grid
        /// shows and edits.
        /// </summary>
        internal double Width;
        internal double Height;
        internal double BaseLevel;
        internal int Steps;
        string _sectionName = string.Empty;
        string _alignment = StairSection.PickCenterLabel;

        public StairPropsModel() {
            _segmentView = new StairSegmentCollection(_segments);
        }

        internal int SectionId {
            get {
                return _sectionId;
            }
        }

        internal System.Collections.Generic.List<StairSegmentDraft> SegmentDrafts {
            get {
                return _segments;
            }
        }

        /// <summary>
        /// Lists section ids from 1 to StairSection.Number and skips missing ones. A section with
        /// an empty label is shown as "Stair i". Duplicate names can occur, and the Section setter
        /// takes the first match.
        /// </summary>
        internal void LoadSections() {
            _sectionIds.Clear();
            _sectionNames.Clear();
            for (int i = 1; i <= StairSection.Number; i++) {
                StructuralStairSection section;
                if (!StairSectionStoreAccess.TryGet(i, out section) || section == null)
                    continue;
                string name = section.LABEL;
                if (string.IsNullOrEmpty(name))
                    name = "Stair " + i;
                _sectionIds.Add(i);
                _sectionNames.Add(name);
            }
        }

        /// <summary>
        /// If the stair's section id is not listed, the first listed section is used instead. If
        /// none is listed, the name is empty and the id stays the stair's own. A height below 0.05
        /// is replaced by the path's vertical rise, with a floor of 0.05. The base level is taken
        /// from point 1.
        /// </summary>
        internal void Read(StairElements stair) {
            _sectionId = stair.Section;
            _sectionName = NameOf(_sectionId);
            if (_sectionName == null && _sectionIds.Count > 0) {
                _sectionId = _sectionIds[0];
                _sectionName = _sectionNames[0];
            }
            if (_sectionName == null)
                _sectionName = string.Empty;

            Width = stair.Width < 0.05 ? 0.05 : stair.Width;
            double height = stair.Height;
            if (height < 0.05)
                height = Math.Max(0.05, PathRise(stair));
            Height = height;
            BaseLevel = stair.PointNumbers >= 1 ? stair.PointZR[1] : 0.0;

            int pickPoint = stair.PickPoint;
            if (pickPoint < 0 || pickPoint > 2)
                pickPoint = 0;
            _alignment = StairSection.PickPointLabel(pickPoint);
            Steps = stair.StepsNumber < 1 ? 1 : stair.StepsNumber;

            // Segments are rebuilt on every Read, one for each pair of consecutive points. A Z
            // difference above 0.05 marks a flight and anything else a landing. Example: from
            // (0,0,0) to (3,4,1.2) gives a flight of length 5.
            _segments.Clear();
            int pointNumbers = stair.PointNumbers;
            for (int part = 1; part < pointNumbers; part++) {
                double planeLength = Math.Sqrt(Math.Pow(stair.PointXR[part] - stair.PointXR[part + 1], 2)
                    + Math.Pow(stair.PointYR[part] - stair.PointYR[part + 1], 2));
                bool isFlight = Math.Abs(stair.PointZR[part] - stair.PointZR[part + 1]) > 0.05;
                _segments.Add(new StairSegmentDraft {
                    Part = part,
                    Kind = isFlight
                        ? UiLang.T("Flight", "شاحط", "Марш")
                        : UiLang.T("Landing", "بسطة", "Площадка"),
                    Length = Math.Round(planeLength, 3)
                });
            }
        }

        /// <summary>
        /// Returns null when the id is not listed, and Read relies on that null to pick its
        /// fallback.
        /// </summary>
        string NameOf(int id) {
            for (int i = 0; i < _sectionIds.Count; i++) {
                if (_sectionIds[i] == id)
                    return _sectionNames[i];
            }
            return null;
        }

        /// <summary>
        /// Vertical span across all points, or 0 when the stair has no points.
        /// </summary>
        static double PathRise(StairElements stair) {
            int pointNumbers = stair.PointNumbers;
            if (pointNumbers < 1)
                return 0.0;
            double minZ = stair.PointZR[1];
            double maxZ = stair.PointZR[1];
            for (int i = 2; i <= pointNumbers; i++) {
                if (stair.PointZR[i] < minZ) minZ = stair.PointZR[i];
                if (stair.PointZR[i] > maxZ) maxZ = stair.PointZR[i];
            }
            return maxZ - minZ;
        }

        /// <summary>
        /// The typed name is always stored, but the id changes only on an exact name match.
        /// Unmatched text keeps the previous id.
        /// </summary>
        [LangCategory("Stair", "الدرج", "Лестница")]
        [LangDisplayName("Section", "المقطع", "Сечение")]
        [TypeConverter(typeof(StairSectionNameConverter))]
        public string Section {
            get {
                return _sectionName;
            }
            set {
                _sectionName = value ?? string.Empty;
                for (int i = 0; i < _sectionNames.Count; i++) {
                    if (_sectionNames[i] == _sectionName) {
                        _sectionId = _sectionIds[i];
                        return;
                    }
                }
            }
        }

        [LangCategory("Stair", "الدرج", "Лестница")]
        [LangDisplayName("Width (m)", "العرض (م)", "Ширина (м)")]
        public double WidthM {
            get {
                return Width;
            }
            set {
                Width = value;
            }
        }

        [LangCategory("Stair", "الدرج", "Лестница")]
        [LangDisplayName("Height (m)", "الارتفاع (م)", "Высота (м)")]
        public double HeightM {
            get {
                return Height;
            }
            set {
                Height = value;
            }
        }

        [LangCategory("Stair", "الدرج", "Лестница")]
        [LangDisplayName("Base level (m)", "منسوب البداية (م)", "Отметка начала (м)")]
        public double BaseLevelM {
            get {
                return BaseLevel;
            }
            set {
                BaseLevel = value;
            }
        }

        /// <summary>
        /// An empty value falls back to the centre label. Other text is kept as typed and is parsed
        /// only when Apply runs.
        /// </summary>
        [LangCategory("Stair", "الدرج", "Лестница")]
        [LangDisplayName("Alignment", "المحاذاة", "Выравнивание")]
        [TypeConverter(typeof(StairAlignConverter))]
        public string Alignment {
            get {
                return _alignment;
            }
            set {
                _alignment = string.IsNullOrEmpty(value) ? StairSection.PickCenterLabel : value;
            }
        }

        [LangCategory("Stair", "الدرج", "Лестница")]
        [LangDisplayName("Number of steps", "عدد الدرجات", "Число ступеней")]
        public int StepsNumber {
            get {
                return Steps;
            }
            set {
                Steps = value;
            }
        }

        /// <summary>
        /// Has no setter, so editing happens in the expanded per-part rows.
        /// </summary>
        [LangCategory("Path", "المسار", "Путь")]
        [LangDisplayName("Segments", "الأجزاء", "Участки")]
        [LangDescription("Plan length of each path part. Type follows the current rise.",
            "طول كل جزء في المسقط. النوع يتبع فرق الارتفاع الحالي.",
            "Длина участка в плане. Тип следует текущему перепаду.")]
        public StairSegmentCollection Segments {
            get {
                return _segmentView;
            }
        }

        internal System.Collections.Generic.IList<string> SectionNames {
            get {
                return _sectionNames;
            }
        }
    }

    /// <summary>
    /// One plan part between points Part and Part+1. A Length of 0 tells TryApplySegmentLengths to
    /// keep the current length.
    /// </summary>
    public class StairSegmentDraft {
        public int Part;
        public string Kind;
        public double Length;
    }

    /// <summary>
    /// Supplies its own property list so the grid shows one child row per draft instead of
    /// reflecting members. The converter makes the row expandable, and ToString gives the collapsed
    /// text: the count, or "(none)".
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class StairSegmentCollection : ICustomTypeDescriptor {
        readonly System.Collections.Generic.List<StairSegmentDraft> items;

        internal StairSegmentCollection(System.Collections.Generic.List<StairSegmentDraft> items) {
            this.items = items;
        }

        public override string ToString() {
            if (items.Count == 0)
                return UiLang.T("(none)", "(لا يوجد)", "(нет)");
            return items.Count.ToString();
        }

        public PropertyDescriptorCollection GetProperties() {
            return GetProperties(null);
        }

        /// <summary>
        /// The attribute filter is ignored. New descriptors are made on each call, and each one
        /// wraps a draft by reference.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes) {
            PropertyDescriptor[] descs = new PropertyDescriptor[items.Count];
            for (int i = 0; i < items.Count; i++)
                descs[i] = new StairSegmentDescriptor(items[i]);
            return new PropertyDescriptorCollection(descs);
        }

        public AttributeCollection GetAttributes() {
            return AttributeCollection.Empty;
        }

        public string GetClassName() {
            return null;
        }

        public string GetComponentName() {
            return null;
        }

        public TypeConverter GetConverter() {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent() {
            return null;
        }

        public PropertyDescriptor GetDefaultProperty() {
            return null;
        }

        public object GetEditor(Type editorBaseType) {
            return null;
        }

        public EventDescriptorCollection GetEvents() {
            return EventDescriptorCollection.Empty;
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes) {
            return EventDescriptorCollection.Empty;
        }

        /// <summary>
        /// Descriptors read from the draft they wrap, so the owner passed back here is not used to
        /// get values.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd) {
            return this;
        }
    }

    /// <summary>
    /// The name "Part" plus the number is unique per part, while the display name is only the
    /// number. GetValue returns a new StairSegmentItem over the same draft, so edits through it
    /// reach the draft.
    /// </summary>
    sealed class StairSegmentDescriptor : PropertyDescriptor {
        readonly StairSegmentDraft draft;

        public StairSegmentDescriptor(StairSegmentDraft draft) : base("Part" + draft.Part, null) {
            this.draft = draft;
        }

        public override string DisplayName {
            get {
                return draft.Part.ToString();
            }
        }

        public override Type ComponentType {
            get {
                return typeof(StairSegmentCollection);
            }
        }

        public override bool IsReadOnly {
            get {
                return false;
            }
        }

        public override Type PropertyType {
            get {
                return typeof(StairSegmentItem);
            }
        }

        public override object GetValue(object component) {
            return new StairSegmentItem(draft);
        }

        /// <summary>
        /// Left empty because the item is edited in place through its own properties and is never
        /// replaced as a whole.
        /// </summary>
        public override void SetValue(object component, object value) {
        }

        public override bool CanResetValue(object component) {
            return false;
        }

        public override void ResetValue(object component) {
        }

        /// <summary>
        /// Returning false means the grid never shows a segment as changed from its default.
        /// </summary>
        public override bool ShouldSerializeValue(object component) {
            return false;
        }
    }

    /// <summary>
    /// An expandable row for one draft. Its collapsed text is the kind and the length to at most
    /// three decimals, for example "Flight  2.5".
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class StairSegmentItem {
        readonly StairSegmentDraft draft;

        internal StairSegmentItem(StairSegmentDraft draft) {
            this.draft = draft;
        }

        public override string ToString() {
            return draft.Kind + "  " + draft.Length.ToString("0.###");
        }

        /// <summary>
        /// Part and Type are read-only. Type is fixed when Read runs and does not change when
        /// Length is edited.
        /// </summary>
        [ReadOnly(true)]
        [LangCategory("Segment", "جزء", "Участок")]
        [LangDisplayName("Part", "الجزء", "Участок")]
        public int Part {
            get {
                return draft.Part;
            }
        }

        [ReadOnly(true)]
        [LangCategory("Segment", "جزء", "Участок")]
        [LangDisplayName("Type", "النوع", "Тип")]
        public string Type {
            get {
                return draft.Kind;
            }
        }

        /// <summary>
        /// Writes straight into the shared draft. The minimum-length check happens only when Apply
        /// runs.
        /// </summary>
        [LangCategory("Segment", "جزء", "Участок")]
        [LangDisplayName("Length (m)", "الطول (م)", "Длина (м)")]
        public double Length {
            get {
                return draft.Length;
            }
            set {
                draft.Length = value;
            }
        }
    }
}
