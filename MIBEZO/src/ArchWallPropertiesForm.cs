/*
 * Shows a property grid for editing the walls currently flagged as selected in the shell-arch
 * store, one set of values for all of them at once. A 300 ms timer compares a comma-joined list of
 * selected indexes with the last one loaded, and reloads the model when it differs. The model
 * shows a value only when every selected wall agrees on it, and otherwise shows the no-change
 * text; it keeps a snapshot of what it loaded. Apply first pushes any pending grid edit into the
 * model, then writes only the fields that differ from that snapshot onto each selected wall. It
 * then rebuilds the wall surfaces, commits or redraws, and reloads so the next snapshot matches
 * the walls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public class ArchWallPropertiesForm : Form
    {
        /// <summary>
        /// Grid bound to _model. Its rows come from the model's custom descriptor rather than plain
        /// reflection.
        /// </summary>
        readonly PropertyGrid _grid;
        readonly Button _btnApply;
        /// <summary>
        /// Polls the selection. It is stopped and disposed when the form closes.
        /// </summary>
        readonly Timer _watch;
        /// <summary>
        /// Re-entry guards. While either flag is set, the timer tick does nothing, so a reload
        /// cannot swap the grid's object halfway through an apply or another reload.
        /// </summary>
        bool _reloading;
        bool _applying;
        readonly ArchWallPropertyModel _model = new ArchWallPropertyModel();
        /// <summary>
        /// Selection signature recorded by the last reload. The timer compares it with the live
        /// selection, e.g. "2,5,9".
        /// </summary>
        string _signature = "";

        public ArchWallPropertiesForm()
        {
            Text = UiLang.T("Architectural Wall Properties", "خصائص الجدار المعماري", "Свойства архитектурной стены");
            Width = 460;
            Height = 420;
            MinimumSize = new Size(380, 320);
            StartPosition = FormStartPosition.CenterScreen;
            Font = new Font("Segoe UI", 9F);
            FormBorderStyle = FormBorderStyle.Sizable;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            TopMost = false;
            // When TheLanguage is 1, both the form and the grid are laid out right to left.
            if (Myglobals.TheLanguage == 1)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }

            _grid = new PropertyGrid
            {
                Dock = DockStyle.Fill,
                ToolbarVisible = false,
                HelpVisible = false,
                PropertySort = PropertySort.NoSort,
                Font = Font
            };
            // Height is derived from the level and offset rows, so the grid is refreshed after any
            // edit to repaint it. Refresh errors are ignored.
            _grid.PropertyValueChanged += delegate { try { _grid.Refresh(); } catch { } };
            if (Myglobals.TheLanguage == 1) _grid.RightToLeft = RightToLeft.Yes;

            // FlowDirection.RightToLeft puts the first added button, Close, at the right edge with
            // Apply to its left. Setting RightToLeft.No on the panel keeps that order even when
            // the form is right to left.
            var bottom = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                Height = 46,
                FlowDirection = FlowDirection.RightToLeft,
                Padding = new Padding(8),
                WrapContents = false,
                RightToLeft = RightToLeft.No
            };
            var btnClose = new Button { Text = UiLang.Close, Width = 90, Height = 28 };
            _btnApply = new Button { Text = UiLang.Apply, Width = 90, Height = 28 };
            btnClose.Click += delegate { Close(); };
            _btnApply.Click += delegate { Apply(); };
            bottom.Controls.Add(btnClose);
            bottom.Controls.Add(_btnApply);

            Controls.Add(_grid);
            Controls.Add(bottom);
            // Enter runs Apply and Esc closes the form.
            AcceptButton = _btnApply;
            CancelButton = btnClose;

            // When architectural elements cannot be changed, the grid and Apply are disabled but
            // the values still load for viewing.
            if (!ArchOpeningSupport.CanMutateArchitecturalElements())
            {
                _btnApply.Enabled = false;
                _grid.Enabled = false;
            }

            // Loads before the timer exists, so the first tick already has a signature to compare
            // against.
            ReloadFromSelection();

            _watch = new Timer { Interval = 300 };
            _watch.Tick += delegate
            {
                // Skips a tick while a reload or apply is running, because both rebuild the grid
                // and change the signature themselves.
                if (_reloading || _applying) return;
                if (IsDisposed) return;
                if (SelectionSignature() == _signature) return;
                ReloadFromSelection();
            };
            _watch.Start();
            FormClosed += delegate { _watch.Stop(); _watch.Dispose(); };
        }

        public ArchWallPropertiesForm(int wallIndex) : this() { }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            TopMost = false;
            // Centres the form on the working area of the owner's screen, or of its own screen
            // when there is no live owner. Math.Max(0, …) keeps the top-left corner inside the
            // area when the form is larger. Example: a 1920×1040 area and a 460×420 form give an
            // offset of (730, 310) from the area's corner.
            Screen screen = Owner != null && !Owner.IsDisposed
                ? Screen.FromControl(Owner)
                : Screen.FromControl(this);
            Rectangle work = screen.WorkingArea;
            Location = new Point(
                work.Left + Math.Max(0, (work.Width - Width) / 2),
                work.Top + Math.Max(0, (work.Height - Height) / 2));
        }

        /// <summary>Reloads the wall parameters from the currently selected walls.</summary>
        public void ReloadFromSelection()
        {
            // Returns at once if a reload is already running, which prevents recursion.
            if (IsDisposed || _reloading) return;
            _reloading = true;
            try
            {
                // The signature is taken before loading, so the timer compares against exactly the
                // selection the model was built from.
                _signature = SelectionSignature();
                _model.LoadFromExplicitSelection();
                // Reassigning SelectedObject rebuilds every row. This also drops the grid's hold
                // on values from the previous selection.
                _grid.SelectedObject = _model;
                _grid.PropertySort = PropertySort.NoSort;
                TopMost = false;
            }
            finally
            {
                _reloading = false;
            }
        }

        /// <summary>
        /// Scans store indexes 1 through ShellArch.Number in ascending order. Indexes with no
        /// element are skipped, and an element counts as selected only when its Selected field
        /// equals 1.
        /// </summary>
        internal static System.Collections.Generic.List<int> SelectedWallIndexes()
        {
            var list = new System.Collections.Generic.List<int>();
            for (int n = 1; n <= ShellArch.Number; n++)
            {
                MIBEZO.Classes.StructuralShellArchElement w;
                if (!MIBEZO.Core.Model.ShellArchStoreAccess.TryGetShellArch(n, out w) || w == null) continue;
                if (w.Selected == 1) list.Add(n);
            }
            return list;
        }

        /// <summary>
        /// Joins the selected indexes with commas, e.g. [2, 5, 9] gives "2,5,9". With no selection
        /// the result is an empty string. Because the order is ascending, the same set always gives
        /// the same text.
        /// </summary>
        static string SelectionSignature()
        {
            var idx = SelectedWallIndexes();
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < idx.Count; i++)
            {
                if (i > 0) sb.Append(',');
                sb.Append(idx[i]);
            }
            return sb.ToString();
        }

        void Apply()
        {
            // Repeats the permission check because Apply can also be reached through AcceptButton.
            if (!ArchOpeningSupport.CanMutateArchitecturalElements()) return;
            if (_applying) return;
            _applying = true;
            try
            {
                // Runs before the Try* calls, so a value still being typed or chosen in an open
                // drop-down is written into the model and is not lost.
                CommitPropertyGrid(_grid);
                int newSection;
                bool changedSection = _model.TrySection(out newSection);
                bool newInverted;
                bool changedDirection = _model.TryDirection(out newInverted);
                int lowerStory;
                bool changedLower = _model.TryLowerStory(out lowerStory);
                double lowerMetres;
                bool changedLowerOffset = _model.TryLowerOffset(out lowerMetres);
                int upperStory;
                bool changedUpper = _model.TryUpperStory(out upperStory);
                double upperMetres;
                bool changedUpperOffset = _model.TryUpperOffset(out upperMetres);
                bool changedLevels = changedLower || changedLowerOffset || changedUpper || changedUpperOffset;
                // If no field differs from the snapshot, nothing is written. The finally block
                // still clears _applying.
                if (!changedSection && !changedDirection && !changedLevels) return;

                // Reads the selection again, so the walls that get written are the ones selected
                // now, not the ones selected when the form last loaded.
                var indexes = SelectedWallIndexes();
                var changed = new System.Collections.Generic.HashSet<int>();
                bool any = false;
                foreach (int index in indexes)
                {
                    MIBEZO.Classes.StructuralShellArchElement w;
                    if (!MIBEZO.Core.Model.ShellArchStoreAccess.TryGetShellArch(index, out w) || w == null) continue;
                    if (changedSection) w.SectionIndex = newSection;
                    if (changedDirection) w.Inversed = newInverted ? 1 : 0;
                    // Level edits are merged into each wall's own resolved levels. Example: if
                    // only the upper story changed, each wall keeps its own lower story and both
                    // offsets, and gets the new upper story. LevelBound is set to 1 before
                    // ArchWallLevelBinding.Apply is called on the wall.
                    if (changedLevels)
                    {
                        int curLower;
                        double curLowerMetres;
                        int curUpper;
                        double curUpperMetres;
                        MIBEZO.Classes.ArchWallLevelBinding.Resolve(
                            w, out curLower, out curLowerMetres, out curUpper, out curUpperMetres);
                        if (changedLower) curLower = lowerStory;
                        if (changedLowerOffset) curLowerMetres = lowerMetres;
                        if (changedUpper) curUpper = upperStory;
                        if (changedUpperOffset) curUpperMetres = upperMetres;
                        w.LevelBound = 1;
                        w.BottomStory = curLower;
                        w.BottomOffset = curLowerMetres;
                        w.TopStory = curUpper;
                        w.TopOffset = curUpperMetres;
                        MIBEZO.Classes.ArchWallLevelBinding.Apply(w, true);
                    }
                    // Rebuilds the surface of each edited wall. A failure on one wall is ignored,
                    // so the others are still processed.
                    try { AmsDraw.MakeSurfaceArchWalls(index); } catch { }
                    changed.Add(index);
                    any = true;
                }
                if (!any) return;

                // Runs only if at least one wall was actually found and edited. It marks the store
                // and the file as changed.
                ShellArchStoreAccess.MarkDirty();
                Myglobals.TheFileIsChanged = 1;
                // Prefers the owner as the main form and falls back to TryGetMainForm when the
                // owner is not one.
                var main = Owner as MainForm;
                if (main == null) main = MainForm.TryGetMainForm();
                // Temp files are remade in both branches. When CommitEditedArchWalls returns
                // false, the 2D, elevation and 3D views are also rendered here through a new
                // DROWcls. Errors in either step are ignored.
                if (ArchOpeningSupport.CommitEditedArchWalls(changed))
                {
                    if (main != null)
                    {
                        try { main.MakeTempFiles(false); }
                        catch { }
                    }
                }
                else
                {
                    if (main != null)
                    {
                        try { main.MakeTempFiles(false); }
                        catch { }
                    }
                    try
                    {
                        var drow = new DROWcls();
                        drow.Render2d();
                        drow.Renderelev();
                        drow.Render3d();
                    }
                    catch { }
                }
                // Reloads so the snapshot matches the values just written. Without this, the next
                // Apply would treat them as changes again.
                ReloadFromSelection();
            }
            finally
            {
                _applying = false;
            }
        }

        /// <summary>
        /// Finds the grid's child control whose type name is PropertyGridView. Through reflection
        /// it calls that control's parameterless CloseDropDown and then CommitValue, public or not,
        /// when they exist. Only the first such child is used. Any exception is swallowed, so if
        /// the method is missing the pending edit simply stays uncommitted.
        /// </summary>
        static void CommitPropertyGrid(PropertyGrid grid)
        {
            if (grid == null || grid.IsDisposed) return;
            try
            {
                foreach (Control c in grid.Controls)
                {
                    if (c == null || c.GetType().Name != "PropertyGridView") continue;
                    var close = c.GetType().GetMethod("CloseDropDown", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                    if (close != null) close.Invoke(c, null);
                    var commit = c.GetType().GetMethod("CommitValue", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                    if (commit != null) commit.Invoke(c, null);
                    break;
                }
            }
            catch { }
        }
    }

    /// <summary>ETABS-style Architectural Wall Properties, filtered by current selection.</summary>
    public sealed class ArchWallPropertyModel : ICustomTypeDescriptor
    {
        /// <summary>
        /// Fixes the order of the rows the grid shows, since GetProperties builds its list from
        /// this array. A name that has no matching property is skipped.
        /// </summary>
        static readonly string[] RowOrder =
        {
            "Section",
            "Direction",
            "LowerLevel",
            "OffsetFromLowerLevel",
            "UpperLevel",
            "OffsetFromUpperLevel",
            "Height",
            "ClippedHeightValue"
        };

        /// <summary>
        /// Recomputed on every read. All no-change comparisons use the current text, which is the
        /// same value the converters put in their lists.
        /// </summary>
        public static string NoChangeText
        {
            get { return UiLang.T("(no change)", "(بدون تغيير)", "(без изменения)"); }
        }
        /// <summary>
        /// Section choices rebuilt by LoadSections. The Section row maps display names to ids
        /// through this list.
        /// </summary>
        readonly System.Collections.Generic.List<ArchWallSectionChoice> _sections =
            new System.Collections.Generic.List<ArchWallSectionChoice>();

        /// <summary>
        /// Editable state. -1, or NoChangeText for the string fields, means "leave as is", which
        /// also covers a selection whose walls disagree. _direction is 0 for normal and 1 for
        /// inverted.
        /// </summary>
        int _sectionIndex = -1;
        int _direction = -1;
        int _bottomStory = -1;
        int _topStory = -1;
        string _bottomOffset = NoChangeText;
        string _topOffset = NoChangeText;
        string _clipped = NoChangeText;
        /// <summary>
        /// Snapshot of the editable values as loaded. The Try* methods report a change only when
        /// the current value differs from these. The clipped height is read-only and has no
        /// snapshot.
        /// </summary>
        int _snapSection = -1;
        int _snapDirection = -1;
        int _snapBottom = -1;
        int _snapTop = -1;

        string _snapBottomOffset;
        string _snapTopOffset;

        internal void LoadFromExplicitSelection()
        {
            // Resets every field to no-change first. With no selected walls the grid therefore
            // shows no-change in every row and the snapshot matches it.
            LoadSections();
            _sectionIndex = -1;
            _direction = -1;
            _bottomStory = -1;
            _topStory = -1;
            _bottomOffset = NoChangeText;
            _topOffset = NoChangeText;
            _clipped = NoChangeText;

            var indexes = ArchWallPropertiesForm.SelectedWallIndexes();
            bool any = false;
            bool mixedSection = false;
            bool mixedInversed = false;
            bool mixedBottom = false;
            bool mixedTop = false;
            bool mixedBottomOffset = false;
            bool mixedTopOffset = false;
            bool mixedClip = false;
            int sect = 0;
            int inv = 0;
            int bot = 0;
            int top = 0;
            double botMe = 0;
            double topMe = 0;
            double refClip = 0;

            foreach (int n in indexes)
            {
                MIBEZO.Classes.StructuralShellArchElement w;
                if (!MIBEZO.Core.Model.ShellArchStoreAccess.TryGetShellArch(n, out w) || w == null) continue;
                int lower;
                double lowerMetres;
                int upper;
                double upperMetres;
                // Levels come from ArchWallLevelBinding.Resolve, not from the raw fields, so they
                // are compared in the same form Apply writes them. Any nonzero Inversed counts as
                // inverted.
                MIBEZO.Classes.ArchWallLevelBinding.Resolve(w, out lower, out lowerMetres, out upper, out upperMetres);
                int curInv = w.Inversed == 0 ? 0 : 1;
                double curClip = ClippedHeightOf(w);
                // The first wall found sets the reference values. Each later wall only marks a
                // field as mixed.
                if (!any)
                {
                    any = true;
                    sect = w.SectionIndex;
                    inv = curInv;
                    bot = lower;
                    top = upper;
                    botMe = lowerMetres;
                    topMe = upperMetres;
                    refClip = curClip;
                    continue;
                }
                if (w.SectionIndex != sect) mixedSection = true;
                if (curInv != inv) mixedInversed = true;
                if (lower != bot) mixedBottom = true;
                if (upper != top) mixedTop = true;
                // Offsets and the clipped height count as equal within 0.001 m. Example: 1.2000
                // and 1.2004 still agree, while 1.2 and 1.21 make the row mixed.
                if (System.Math.Abs(lowerMetres - botMe) > 0.001) mixedBottomOffset = true;
                if (System.Math.Abs(upperMetres - topMe) > 0.001) mixedTopOffset = true;
                if (System.Math.Abs(curClip - refClip) > 0.001) mixedClip = true;
            }
            if (any)
            {
                if (!mixedSection) _sectionIndex = sect;
                if (!mixedInversed) _direction = inv;
                if (!mixedBottom) _bottomStory = bot;
                if (!mixedTop) _topStory = top;
                if (!mixedBottomOffset) _bottomOffset = FormatMetres(botMe);
                if (!mixedTopOffset) _topOffset = FormatMetres(topMe);
                if (!mixedClip) _clipped = FormatMetres(refClip);
            }
            _snapSection = _sectionIndex;
            _snapDirection = _direction;
            _snapBottom = _bottomStory;
            _snapTop = _topStory;
            _snapBottomOffset = _bottomOffset;
            _snapTopOffset = _topOffset;
        }

        /// <summary>
        /// True only for a real section id, which starts at 1, that differs from the loaded one.
        /// Choosing no-change (-1) is never reported.
        /// </summary>
        internal bool TrySection(out int id)
        {
            id = _sectionIndex;
            return _sectionIndex > 0 && _sectionIndex != _snapSection;
        }
        /// <summary>
        /// _direction is 0 or 1 once chosen. -1 (no-change) is never reported as a change.
        /// </summary>
        internal bool TryDirection(out bool inverted)
        {
            inverted = _direction != 0;
            return _direction >= 0 && _direction != _snapDirection;
        }
        internal bool TryLowerStory(out int story)
        {
            story = _bottomStory;
            return _bottomStory >= 0 && _bottomStory != _snapBottom;
        }
        internal bool TryUpperStory(out int story)
        {
            story = _topStory;
            return _topStory >= 0 && _topStory != _snapTop;
        }
        /// <summary>
        /// Compares the formatted text with the snapshot, then parses it. Example: a loaded "0.3"
        /// edited to "0.50" is stored as "0.5" by NormalizeOffset, which differs and parses to 0.5.
        /// Setting it back to no-change fails the parse, so nothing is written.
        /// </summary>
        internal bool TryLowerOffset(out double metres)
        {
            metres = 0;
            return _bottomOffset != _snapBottomOffset && TryMetres(_bottomOffset, out metres);
        }
        internal bool TryUpperOffset(out double metres)
        {
            metres = 0;
            return _topOffset != _snapTopOffset && TryMetres(_topOffset, out metres);
        }

        internal void LoadSections()
        {
            // Ids are store indexes 1 through ArchWallS.Number; empty slots are skipped. A section
            // with an empty name is shown as "Wall n". A name already used gets its index
            // appended, e.g. a second "W20" at index 5 becomes "W20 (5)", so every name maps to
            // one id.
            _sections.Clear();
            for (int n = 1; n <= ArchWallS.Number; n++)
            {
                MIBEZO.Classes.StructuralArchWallSection w;
                if (!MIBEZO.Core.Model.ArchWallStoreAccess.TryGetArchWall(n, out w) || w == null) continue;
                string name = w.Name;
                if (string.IsNullOrEmpty(name)) name = "Wall " + n;

                if (_sections.Exists(delegate (ArchWallSectionChoice s) { return s.Name == name; }))
                    name = name + " (" + n + ")";
                _sections.Add(new ArchWallSectionChoice(n, name));
            }
        }

        internal string[] SectionNames
        {
            get
            {
                var names = new string[_sections.Count];
                for (int i = 0; i < _sections.Count; i++) names[i] = _sections[i].Name;
                return names;
            }
        }

        [LangDisplayName("Section", "المقطع", "Сечение")]
        [TypeConverter(typeof(ArchWallSectionConverter))]
        public string Section
        {
            get { return SectionName(_sectionIndex); }
            set
            {
                // An empty value or the no-change text clears the choice. A name not in the list
                // leaves the previous choice unchanged.
                if (IsNoChange(value)) { _sectionIndex = -1; return; }
                for (int i = 0; i < _sections.Count; i++)
                {
                    if (_sections[i].Name == value)
                    {
                        _sectionIndex = _sections[i].Id;
                        return;
                    }
                }
            }
        }

        [LangDisplayName("Direction", "الاتجاه", "Направление")]
        [TypeConverter(typeof(ArchWallDirectionConverter))]
        public string Direction
        {
            get
            {
                // Any chosen text other than InvertedText is stored as normal (0).
                if (_direction < 0) return NoChangeText;
                return _direction != 0 ? InvertedText : NormalText;
            }
            set
            {
                if (IsNoChange(value)) _direction = -1;
                else _direction = value == InvertedText ? 1 : 0;
            }
        }

        [LangDisplayName("Lower level", "المستوي السفلي", "Нижний уровень")]
        [TypeConverter(typeof(ArchWallStoryConverter))]
        public string LowerLevel
        {
            get
            {
                // Story captions come from ArchWallLevelBinding. A caption that TryMatchStory
                // cannot parse leaves the previous story unchanged.
                if (_bottomStory < 0) return NoChangeText;
                return MIBEZO.Classes.ArchWallLevelBinding.StoryCaption(_bottomStory);
            }
            set
            {
                if (IsNoChange(value)) { _bottomStory = -1; return; }
                int story;
                if (TryMatchStory(value, out story)) _bottomStory = story;
            }
        }

        [LangDisplayName("Offset from lower level (m)", "الإزاحة عن المستوي السفلي (م)", "Смещение от нижнего уровня (м)")]
        [TypeConverter(typeof(ArchWallOffsetConverter))]
        public string OffsetFromLowerLevel
        {
            get { return _bottomOffset; }
            // Stored already normalized, so the offset Try* methods can compare text directly with
            // the snapshot.
            set { _bottomOffset = NormalizeOffset(value); }
        }

        [LangDisplayName("Upper level", "المستوي العلوي", "Верхний уровень")]
        [TypeConverter(typeof(ArchWallStoryConverter))]
        public string UpperLevel
        {
            get
            {
                if (_topStory < 0) return NoChangeText;
                return MIBEZO.Classes.ArchWallLevelBinding.StoryCaption(_topStory);
            }
            set
            {
                if (IsNoChange(value)) { _topStory = -1; return; }
                int story;
                if (TryMatchStory(value, out story)) _topStory = story;
            }
        }

        [LangDisplayName("Offset from upper level (m)", "الإزاحة عن المستوي العلوي (م)", "Смещение от верхнего уровня (м)")]
        [TypeConverter(typeof(ArchWallOffsetConverter))]
        public string OffsetFromUpperLevel
        {
            get { return _topOffset; }
            set { _topOffset = NormalizeOffset(value); }
        }

        [ReadOnly(true)]
        [LangDisplayName("Height (m)", "الارتفاع (م)", "Высота (м)")]
        public string Height
        {
            // Shown only when both stories and both offsets are set. The result is the absolute
            // difference of the two elevations and is never below 0.05. Example: elevations 0 and
            // 3.2 show "3.2", and equal elevations show "0.05".
            get
            {
                double lowerMetres;
                double upperMetres;
                if (_bottomStory < 0 || _topStory < 0
                    || !TryMetres(_bottomOffset, out lowerMetres)
                    || !TryMetres(_topOffset, out upperMetres))
                    return NoChangeText;
                double elevLower = MIBEZO.Classes.ArchWallLevelBinding.Elevation(_bottomStory, lowerMetres);
                double elevUpper = MIBEZO.Classes.ArchWallLevelBinding.Elevation(_topStory, upperMetres);
                double h = System.Math.Abs(elevUpper - elevLower);
                if (h < 0.05) h = 0.05;
                return FormatMetres(h);
            }
        }

        [ReadOnly(true)]
        [LangDisplayName("Clipped height (m)", "الارتفاع بعد القطع (م)", "Высота после обрезки (м)")]
        public string ClippedHeightValue { get { return _clipped; } }
        string SectionName(int id)
        {
            // Ids below 1, and ids not found in the current list, show as no-change.
            if (id < 1) return NoChangeText;
            for (int i = 0; i < _sections.Count; i++)
                if (_sections[i].Id == id) return _sections[i].Name;
            return NoChangeText;
        }

        static bool TryMatchStory(string caption, out int story)
        {
            story = -1;
            if (IsNoChange(caption)) return false;
            return MIBEZO.Classes.ArchWallLevelBinding.TryParseStoryCaption(caption, out story);
        }

        /// <summary>
        /// Trims before comparing, so "  (no change) " also counts as no change.
        /// </summary>
        static bool IsNoChange(string text)
        {
            return string.IsNullOrWhiteSpace(text) || text.Trim() == NoChangeText;
        }
        static string FormatMetres(double value)
        {
            // Up to three decimals in the current culture. Example: 1.23456 becomes "1.235" and
            // 2.0 becomes "2".
            return value.ToString("0.###", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Empty or unparseable text becomes no-change. Values are clamped to ±500 m and then
        /// reformatted, e.g. "612" becomes "500" and "-0.25" stays "-0.25".
        /// </summary>
        static string NormalizeOffset(string text)
        {
            if (IsNoChange(text)) return NoChangeText;
            double v;
            if (!TryMetres(text, out v)) return NoChangeText;
            if (v < -500) v = -500;
            if (v > 500) v = 500;
            return FormatMetres(v);
        }

        /// <summary>
        /// Tries the current culture first and then the invariant culture, so a point decimal such
        /// as "1.5" is still accepted where the current culture uses a comma.
        /// </summary>
        static bool TryMetres(string text, out double value)
        {
            value = 0;
            if (IsNoChange(text)) return false;
            text = text.Trim();
            return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value)
                || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Needs at least five entries in PointZReal and reads indexes 1 to 4. By default the
        /// result is max(Z[3], Z[4]) − Z[1]. When there are four or more points and Z[3] &lt; Z[1]
        /// and Z[4] &lt; Z[2], it is max(Z[1], Z[2]) − min(Z[3], Z[4]). Example: Z[1]=Z[2]=3 and
        /// Z[3]=Z[4]=0 give 3. Negative results become 0, and the value is rounded to three
        /// decimals.
        /// </summary>
        static double ClippedHeightOf(MIBEZO.Classes.StructuralShellArchElement wall)
        {
            if (wall == null || wall.PointZReal == null || wall.PointZReal.Length < 5) return 0;
            double topZ = wall.PointZReal[1];
            double bottomZ = Math.Max(wall.PointZReal[3], wall.PointZReal[4]);
            if (wall.PointNumbers >= 4 && wall.PointZReal[3] < wall.PointZReal[1] && wall.PointZReal[4] < wall.PointZReal[2])
            {
                topZ = Math.Min(wall.PointZReal[3], wall.PointZReal[4]);
                bottomZ = Math.Max(wall.PointZReal[1], wall.PointZReal[2]);
            }
            double h = bottomZ - topZ;
            if (h < 0) h = 0;
            return System.Math.Round(h, 3);
        }

        /// <summary>
        /// These two texts must match the entries ArchWallDirectionConverter lists, because the
        /// Direction setter compares against InvertedText.
        /// </summary>
        static string NormalText { get { return UiLang.T("Normal", "عادي", "Обычное"); } }
        static string InvertedText { get { return UiLang.T("Inverted", "معكوس", "Инвертированное"); } }

        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            return TypeDescriptor.GetAttributes(GetType());
        }

        string ICustomTypeDescriptor.GetClassName()
        {
            return TypeDescriptor.GetClassName(GetType());
        }

        string ICustomTypeDescriptor.GetComponentName()
        {
            return TypeDescriptor.GetComponentName(GetType());
        }

        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            return TypeDescriptor.GetConverter(GetType());
        }

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(GetType());
        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            // No default property, so the grid does not start on any particular row.
            return null;
        }

        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(GetType(), editorBaseType);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return TypeDescriptor.GetEvents(GetType());
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(GetType(), attributes);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return ((ICustomTypeDescriptor)this).GetProperties(null);
        }

        /// <summary>
        /// Ignores the attribute filter and returns the type's properties in RowOrder. The
        /// collection is read-only, which is why the row order cannot be changed afterwards.
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            var baseCol = TypeDescriptor.GetProperties(GetType());
            var list = new System.Collections.Generic.List<PropertyDescriptor>();
            for (int i = 0; i < RowOrder.Length; i++)
            {
                PropertyDescriptor pd = baseCol[RowOrder[i]];
                if (pd != null) list.Add(pd);
            }
            return new PropertyDescriptorCollection(list.ToArray(), true);
        }

        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            // Edits made through a descriptor always go to this model instance.
            return this;
        }
    }

    /// <summary>
    /// Pairs a section's store index with the unique name shown in the Section drop-down. A null
    /// name is stored as an empty string.
    /// </summary>
    public sealed class ArchWallSectionChoice
    {
        public int Id { get; private set; }
        public string Name { get; private set; }

        public ArchWallSectionChoice(int id, string name)
        {
            Id = id;
            Name = name ?? string.Empty;
        }
    }

    /// <summary>
    /// An exclusive list, so only no-change or one of the model's current section names can be
    /// chosen. When the context has no model, only no-change is offered.
    /// </summary>
    public sealed class ArchWallSectionConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            var model = context == null ? null : context.Instance as ArchWallPropertyModel;
            if (model == null)
                return new StandardValuesCollection(new string[] { ArchWallPropertyModel.NoChangeText });

            var names = model.SectionNames;
            var list = new string[names.Length + 1];
            list[0] = ArchWallPropertyModel.NoChangeText;
            for (int i = 0; i < names.Length; i++)
                list[i + 1] = names[i];
            return new StandardValuesCollection(list);
        }
    }

    /// <summary>
    /// An exclusive list of no-change, normal and inverted. The last two must equal the model's
    /// NormalText and InvertedText for the setter to tell them apart.
    /// </summary>
    public sealed class ArchWallDirectionConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(new string[]
            {
                ArchWallPropertyModel.NoChangeText,
                UiLang.T("Normal", "عادي", "Обычное"),
                UiLang.T("Inverted", "معكوس", "Инвертированное")
            });
        }
    }

    /// <summary>Story combo for architectural walls (0=Base .. N=top story).</summary>
    public sealed class ArchWallStoryConverter : StringConverter
    {
        /// <summary>
        /// Exclusive, so typed story captions are not accepted.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Lists no-change and then one caption per story from 0 to GetStoryNumbers. Example: 3
            // stories give 5 entries, namely no-change and the captions for stories 0, 1, 2 and 3.
            int storiesAbove = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers();
            var values = new string[storiesAbove + 2];
            values[0] = ArchWallPropertyModel.NoChangeText;
            for (int s = 0; s <= storiesAbove; s++)
                values[s + 1] = MIBEZO.Classes.ArchWallLevelBinding.StoryCaption(s);
            return new StandardValuesCollection(values);
        }
    }

    /// <summary>Editable metres with a drop-down; still accepts typed metres.</summary>
    public sealed class ArchWallOffsetConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }

        /// <summary>
        /// Not exclusive, so the user can type any number and the setter normalizes it.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return false; }

        /// <summary>
        /// Offers no-change and the row's current value, read back through its own descriptor. When
        /// the current value is empty or already no-change, only no-change is listed.
        /// </summary>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            string current = null;
            if (context != null && context.PropertyDescriptor != null && context.Instance != null)
            {
                object raw = context.PropertyDescriptor.GetValue(context.Instance);
                current = raw as string;
            }
            if (string.IsNullOrWhiteSpace(current) || current == ArchWallPropertyModel.NoChangeText)
                return new StandardValuesCollection(new string[] { ArchWallPropertyModel.NoChangeText });
            return new StandardValuesCollection(new string[]
            {
                ArchWallPropertyModel.NoChangeText,
                current
            });
        }
    }

    /// <summary>Formats double values as metres.</summary>
    public sealed class ArchWallMetresConverter : DoubleConverter
    {
        /// <summary>
        /// Formats doubles with up to three decimals in the given culture, or the current culture
        /// when none is given, e.g. 2.5 gives "2.5". Every other conversion goes to
        /// DoubleConverter.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is double)
            {
                double d = (double)value;
                return d.ToString("0.###", culture ?? CultureInfo.CurrentCulture);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
