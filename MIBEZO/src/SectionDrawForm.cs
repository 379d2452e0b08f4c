/*
 * Runs the section designer tab: it loads one frame section's stored designer geometry into
 * drawing caches, lets mouse tools add, select and edit shapes, and writes the result back to that
 * section. The working geometry (_doc) is copied into the caches by FillCaches, and those caches
 * are shared with the main window and Myglobals' counts. Tools and grids edit the caches;
 * FillDocument copies them back before materials are set or the section is saved. Every edit ends
 * in ShapesChanged, which marks the project changed, rebuilds the fibre mesh from rectangles and
 * ties, and repaints. Screen and real points are tied by startX2d/startY2d (pixel origin) and
 * Zoom2d (pixels per mm), with real y up and screen y down. LoadSection runs on Load and creates
 * the renderer, so nothing is painted before it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Clip (cross tie) drawing cache of the section designer: real coordinates (R), screen
    /// coordinates (2D) and the hook side at each end (Dir1, Dir2: 0 or 1).
    /// </summary>
    public class ClipsG
    {
        /// <summary>
        /// The clip tool sets DR to 10 and DR1, DR2 to 16. FillCaches and FillDocument copy the
        /// real ends, these sizes and Type, but never the screen fields, Dir1, Dir2 or Selected.
        /// </summary>
        public double X1R; public double Y1R; public double X2R; public double Y2R;
        public double DR; public double DR1; public double DR2; public int Type;
        public int X12D; public int Y12D; public int X22D; public int Y22D;
        public int Dir1; public int Dir2; public int Selected;
    }

    /// <summary>
    /// 2-D section designer tab. It loads the stored designer geometry of section
    /// Section.SelectedToDraw into the drawing caches (real coordinates in mm, screen positions
    /// from startX2d/startY2d and Zoom2d) and SectionDesignerRenderer paints them, with the net,
    /// grid intersections and fibres. Its tools draw rectangles, flanged walls, bars, circles,
    /// tees, profiles, ties, lines and circles of bars and clips, select a shape and open its form
    /// or grid, and save the drawing as the section's designer geometry and
    /// properties; its section box opens another frame section.
    /// </summary>
    public class SectionDrawForm : Form
    {
        #region Geometry (1-based arrays)

        // The shapes, ties and bars are the main window's section-designer caches and their counts
        // Myglobals', so the AmsDraw routines and the flanged-wall form work on what is drawn here.
        public BarsG[] Bar;
        /// <summary>
        /// The count lives in Myglobals and the array is the main window's, so both outlive this
        /// form. Arrays are 1-based and the count is the highest index in use.
        /// </summary>
        public int BarsNumber { get { return Myglobals.BarsNumber; } set { Myglobals.BarsNumber = value; } }
        public LineBarsG[] LineBar;
        public int LineBarsNumber { get { return Myglobals.LineBarsNumber; } set { Myglobals.LineBarsNumber = value; } }
        /// <summary>
        /// Unlike the shapes above, clips and their count belong to this form only. FillCaches
        /// refills them from the working geometry.
        /// </summary>
        public ClipsG[] Clip = new ClipsG[2000];
        public int ClipsNumber;
        public MultiLineBarsG[] RecLineBar;
        public int RecBarsNumber { get { return Myglobals.RecBarsNumber; } set { Myglobals.RecBarsNumber = value; } }
        public RecShapesG[] RecShape;
        public int RecShapeNumber { get { return Myglobals.RecShapeNumber; } set { Myglobals.RecShapeNumber = value; } }
        public CircleShapesG[] CircleShape;
        public int CircleShapeNumber { get { return Myglobals.CircleShapeNumber; } set { Myglobals.CircleShapeNumber = value; } }
        /// <summary>
        /// FillCaches and FillDocument copy these entries by reference, so a circle of bars edited
        /// here is the same object as the working geometry's.
        /// </summary>
        public CircleLineBars[] CircleLineBar = new CircleLineBars[500];
        public int CircleBarsNumber;
        public TeeShapesG[] TeeShape;
        public int TeeShapeNumber { get { return Myglobals.TeeShapeNumber; } set { Myglobals.TeeShapeNumber = value; } }
        public FlangedWallsG[] FlangedWallShape;
        public int FlangedWallShapeNumber { get { return Myglobals.FlangedWallShapeNumber; } set { Myglobals.FlangedWallShapeNumber = value; } }
        /// <summary>
        /// FillCaches and LoadSection replace this array with the working geometry's own array, so
        /// after a load the two are one and the same.
        /// </summary>
        public ProfileShapes[] ProfileShape = new ProfileShapes[500];
        public int ProfileShapeNumber;
        /// <summary>
        /// Read from the working geometry on load and written back by SaveSection and
        /// SyncProfileReinforcement.
        /// </summary>
        public int theTypeToDesign = 1;

        #endregion

        #region View state

        /// <summary>
        /// Pixels per mm. A real x maps to screen x = startX2d + x * Zoom2d; with startX2d 400 and
        /// Zoom2d 0.5, screen x 450 is 100 mm.
        /// </summary>
        public double Zoom2d = 1.0;
        public int startX2d, startY2d;
        /// <summary>
        /// Refreshed from the picture box by Render2d and FitView before use.
        /// </summary>
        public int BitampWidth2d = 800, BitampHight2d = 600;
        public int showNet = 1, showFibers, showGlobalAxis = 1;

        // Major net lines written by the renderer (x-lines TX/TY..Rx and y-lines ..Ry).
        public int GridNumberSX, GridNumberSY;
        public double[] TX1Rx = new double[5000], TY1Rx = new double[5000], TX2Rx = new double[5000], TY2Rx = new double[5000];
        public double[] TX1Ry = new double[5000], TY1Ry = new double[5000], TX2Ry = new double[5000], TY2Ry = new double[5000];
        /// <summary>
        /// Number of net intersections in GridXR/GridYR (real) and GridX2D/GridY2D (screen).
        /// ToWorld snaps clicks to them, 1-based.
        /// </summary>
        public int GridPointNumber;
        public double[] GridXR = new double[250000], GridYR = new double[250000];
        public int[] GridX2D = new int[250000], GridY2D = new int[250000];

        // Result of checkintersection.
        public int INTERSECTION;
        /// <summary>
        /// Set only when INTERSECTION is 1; otherwise they keep the previous crossing's values.
        /// </summary>
        public double TheX0, TheY0;

        // Fibre mesh and its screen coordinates.
        public meshclass CallMesh = new meshclass();
        /// <summary>
        /// Sized one past the mesh limits so the arrays can be used 1-based.
        /// </summary>
        public int[,] AriaPointXintF = new int[meshclass.MaxAreas + 1, meshclass.MaxAreaPoints + 1];
        public int[,] AriaPointYintF = new int[meshclass.MaxAreas + 1, meshclass.MaxAreaPoints + 1];
        public int[] GridFiberX1D = new int[meshclass.MaxLines + 1], GridFiberY1D = new int[meshclass.MaxLines + 1];
        public int[] GridFiberX2D = new int[meshclass.MaxLines + 1], GridFiberY2D = new int[meshclass.MaxLines + 1];

        #endregion

        /// <summary>
        /// Transparent child of pictureBox2 that receives every mouse event of the drawing.
        /// </summary>
        public PictureBox pictureBox1;
        public PictureBox pictureBox2;

        /// <summary>
        /// Working geometry of the section being drawn; the public arrays above are copies of it
        /// for drawing and hit tests.
        /// </summary>
        private readonly SectionDesignerDocument _doc = new SectionDesignerDocument();
        /// <summary>
        /// Receives a snapshot of the working geometry each time a section loads.
        /// </summary>
        private readonly SectionDesignerUndoStack _undo = new SectionDesignerUndoStack();
        /// <summary>
        /// The constructor reads the shared cache arrays from it, so the form needs the main window
        /// to exist.
        /// </summary>
        private readonly MainForm _main = MainForm.TryGetMainForm();
        private SectionDesignerRenderer _renderer;
        /// <summary>
        /// 1-based index of the frame section shown; 0 means none, and SaveSection then creates
        /// one.
        /// </summary>
        private int _section;
        // The frame sections, the one drawn here picked; picking one opens it and makes it the
        // section the frame tool draws with.
        private readonly ToolStripComboBox _pick = new ToolStripComboBox { Name = "sectionPick", DropDownStyle = ComboBoxStyle.DropDownList };
        /// <summary>
        /// Last pointer position while panning; each move adds the difference to the origin.
        /// </summary>
        private Point _panFrom;
        private bool _panning;
        // Drawing tool: 0 select, 1 rectangle (drag two corners), 2 flanged wall, 3 bar; dragged
        // as the rectangle: 4 circle, 5 tee, 6 profile, 7 tie and 9 circle of bars (in the box
        // of the two corners), 8 line of bars and 10 clip (from the first point to the second).
        private int _tool;
        private bool _dragging;
        /// <summary>
        /// Snapped real point (mm) where a drag tool started.
        /// </summary>
        private double _dragX, _dragY;

        /// <summary>
        /// Binds the shared arrays, builds the toolbar and wires the mouse events. Loading waits
        /// for the Load event.
        /// </summary>
        public SectionDrawForm()
        {
            Name = "SectionDrawForm";
            Text = Lang("Section Designer", "مصمم المقاطع", "Конструктор сечений");
            ClientSize = new Size(900, 650);
            // These are the main window's arrays themselves, not copies, so shapes drawn here show
            // wherever the main window draws them.
            Bar = _main.BarG; LineBar = _main.LineBarG; RecLineBar = _main.MultiLineBarsG; RecShape = _main.RecShapeG;
            CircleShape = _main.CircleShapeG; TeeShape = _main.TeeShapeG; FlangedWallShape = _main.FlangedWallShapeG;
            pictureBox2 = new PictureBox { Dock = DockStyle.Fill, BackColor = Color.White };
            pictureBox1 = new PictureBox { Dock = DockStyle.Fill, BackColor = Color.Transparent };
            // The drawing box sits inside the white box, and all handlers are wired to the inner
            // one.
            pictureBox2.Controls.Add(pictureBox1);
            Controls.Add(pictureBox2);
            // Flow layout wraps the many buttons onto extra rows when the tab is narrow.
            ToolStrip tools = new ToolStrip { Name = "sectionTools", Dock = DockStyle.Top, LayoutStyle = ToolStripLayoutStyle.Flow };
            tools.Items.Add(ToolButton("Select", "تحديد", "Выбор", 0));
            tools.Items.Add(ToolButton("Rectangle", "مستطيل", "Прямоугольник", 1));
            tools.Items.Add(ToolButton("Flanged Wall", "جدار ذو أجنحة", "Стена с полками", 2));
            tools.Items.Add(ToolButton("Bar", "قضيب", "Стержень", 3));
            tools.Items.Add(ToolButton("Circle", "دائرة", "Круг", 4));
            tools.Items.Add(ToolButton("Tee", "مقطع T", "Тавр", 5));
            tools.Items.Add(ToolButton("Profile", "مقطع جانبي", "Профиль", 6));
            tools.Items.Add(ToolButton("Tie", "كانة", "Хомут", 7));
            tools.Items.Add(ToolButton("Line Bars", "قضبان خطية", "Стержни по линии", 8));
            tools.Items.Add(ToolButton("Circle Bars", "قضبان دائرية", "Стержни по кругу", 9));
            tools.Items.Add(ToolButton("Clip", "مشبك", "Шпилька", 10));
            tools.Items.Add(new ToolStripSeparator());
            tools.Items.Add(new ToolStripButton(Lang("Properties...", "الخصائص...", "Свойства..."), null, (s, e) => ShowSelectedProperties()) { Name = "sectionProperties" });
            tools.Items.Add(new ToolStripButton(Lang("Save Section", "حفظ المقطع", "Сохранить сечение"), null, (s, e) => SaveSection()) { Name = "sectionSave" });
            tools.Items.Add(new ToolStripButton(Lang("Save Shapes", "حفظ الأشكال", "Сохранить фигуры"), null, (s, e) => ShapesFile(true)) { Name = "sectionSaveShapes" });
            tools.Items.Add(new ToolStripButton(Lang("Open Shapes", "فتح الأشكال", "Открыть фигуры"), null, (s, e) => ShapesFile(false)) { Name = "sectionOpenShapes" });
            // Clear empties the working geometry, then FillCaches sets every cache count from it
            // (to zero), and ShapesChanged rebuilds the mesh and repaints.
            tools.Items.Add(new ToolStripButton(Lang("Clear", "مسح", "Очистить"), null, (s, e) => { _doc.ClearGeometry(); FillCaches(); ShapesChanged(); }) { Name = "sectionClear" });
            tools.Items.Add(_pick);
            // SelectionChangeCommitted fires only on a user pick, not when ListSections sets
            // SelectedIndex, so relisting does not reload. Item 0 is section 1.
            _pick.ComboBox.SelectionChangeCommitted += (s, e) => { Section.SelectedToDraw = _pick.SelectedIndex + 1; LoadSection(); };
            Controls.Add(tools);
            pictureBox1.MouseWheel += (s, e) => ZoomAt(e.Delta, e.X, e.Y);
            pictureBox1.MouseDown += OnSectionMouseDown;
            pictureBox1.MouseUp += OnSectionMouseUp;
            // The first click of the double-click already ran SelectAt through MouseDown; this
            // repeats it and opens the properties only when something is hit.
            pictureBox1.MouseDoubleClick += (s, e) => { if (_tool == 0 && e.Button == MouseButtons.Left && SelectAt(e.X, e.Y)) ShowSelectedProperties(); };
            pictureBox1.MouseMove += (s, e) =>
            {
                // Moves do nothing unless a middle-button press or a select-tool press on empty
                // space started a pan.
                if (!_panning) return;
                // The origin moves by the pointer's pixel step. A 20 px move right moves startX2d
                // by 20, so the drawing follows the pointer at any zoom.
                startX2d += e.X - _panFrom.X;
                startY2d += e.Y - _panFrom.Y;
                _panFrom = e.Location;
                Render2d();
            };
            // A PictureBox gets wheel events only while focused, so it takes the focus as the
            // pointer enters.
            pictureBox1.MouseEnter += (s, e) => pictureBox1.Focus();
            // The renderer exists only after Load, so a resize before that is ignored.
            Resize += (s, e) => { if (_renderer != null) Render2d(); };
            Load += (s, e) => LoadSection();
            // The caches hold this tab's drawing only: the plan draws them too, so they are
            // emptied when the tab goes.
            Disposed += (s, e) =>
            {
                // The arrays stay shared with the main window, but with the counts at zero nothing
                // from this tab is drawn or read there.
                BarsNumber = LineBarsNumber = RecBarsNumber = RecShapeNumber = CircleShapeNumber = TeeShapeNumber = FlangedWallShapeNumber = 0;
                // Selection indices are cleared with the counts so that nothing points at shapes
                // that are no longer counted.
                _main.SelectedFlangedWallShape = _main.SelectedRecBar = _main.SelectedRecBar1 = _main.SelectedRecBar2 = _main.SelectedRecBar3 = 0;
            };
        }

        private static string Lang(string en, string ar, string ru)
        {
            // Language 1 gives Arabic, 2 Russian, and any other value English.
            return Myglobals.TheLanguage == 1 ? ar : (Myglobals.TheLanguage == 2 ? ru : en);
        }

        private ToolStripButton ToolButton(string en, string ar, string ru, int tool)
        {
            // The name prefix marks tool buttons, and Select starts checked to match the initial
            // _tool of 0.
            ToolStripButton b = new ToolStripButton(Lang(en, ar, ru)) { Name = "sectionTool" + tool, CheckOnClick = false, Checked = tool == 0 };
            b.Click += (s, e) =>
            {
                _tool = tool;
                // Only buttons named with the tool prefix are unchecked, so Save, Clear and the
                // others are left alone.
                foreach (ToolStripItem item in b.Owner.Items)
                    if (item is ToolStripButton other && other.Name.StartsWith("sectionTool")) other.Checked = other == b;
            };
            return b;
        }

        /// <summary>
        /// Middle button pans. A left press with the select tool selects, and pans only when
        /// nothing is under the pointer. Other tools snap the point, and then either act at once
        /// (wall, bar) or start a drag.
        /// </summary>
        private void OnSectionMouseDown(object sender, MouseEventArgs e)
        {
            // Short-circuit evaluation runs SelectAt only for a left press with the select tool,
            // and SelectAt changes the selection whether or not it hits.
            if (e.Button == MouseButtons.Middle || (e.Button == MouseButtons.Left && _tool == 0 && !SelectAt(e.X, e.Y)))
            {
                _panning = true;
                _panFrom = e.Location;
                return;
            }
            if (e.Button != MouseButtons.Left) return;
            double x, y;
            // The press point is snapped to a net intersection when one is within 8 px.
            ToWorld(e.X, e.Y, out x, out y);
            // Tool 1 and tools 4 to 10 finish on mouse-up, in OnSectionMouseUp.
            if (_tool == 1 || _tool >= 4) { _dragging = true; _dragX = x; _dragY = y; }
            if (_tool == 2) AddFlangedWall(x, y);
            if (_tool == 3)
            {
                // The count is raised first, and the new count is passed as the index of the bar
                // to insert.
                BarsNumber = BarsNumber + 1;
                FrameConcreteDesignModel.InsertSingleBar(BarsNumber, x, y, 0, 16, 1, 0, 0, 0, 0, 0, 1f, 0);
            }
            // Only tools 2 and 3 complete on the press; the drag tools refresh on release.
            if (_tool == 2 || _tool == 3) ShapesChanged();
        }

        /// <summary>
        /// Ends a pan, then finishes a drag tool by building its shape from the press point and the
        /// snapped release point.
        /// </summary>
        private void OnSectionMouseUp(object sender, MouseEventArgs e)
        {
            // Any button release ends a pan, even one that was not panning.
            _panning = false;
            if (!_dragging) return;
            _dragging = false;
            double x, y;
            ToWorld(e.X, e.Y, out x, out y);
            bool line = _tool == 8 || _tool == 10;
            // Line tools (8, 10) refuse only a zero-length drag. Box tools refuse a drag with no
            // width or no height. A drag from (0,0) to (500,0) adds nothing with the rectangle
            // tool but a horizontal line of bars with tool 8.
            if (line ? x == _dragX && y == _dragY : x == _dragX || y == _dragY) return;
            // The box is normalised with real y up: a drag from (600,100) to (200,400) gives left
            // 200, top 400, w 400, h 300.
            double left = Math.Min(x, _dragX), top = Math.Max(y, _dragY), w = Math.Abs(x - _dragX), h = Math.Abs(y - _dragY);
            // For that box, cx 400 and cy 250. d is the shorter side, 300, so a circle fits inside
            // the box.
            double cx = left + w / 2, cy = top - h / 2, d = Math.Min(w, h);
            if (_tool == 1) AddRecShape(left, top, w, h);
            if (_tool == 4)
            {
                CircleShapeNumber = CircleShapeNumber + 1;
                // New circles get a 40 mm cover, matching the rectangles' and tees'.
                CircleShape[CircleShapeNumber] = new CircleShapesG { Scale = 1, Diameter = d, CenterX = cx, CenterY = cy, CoverR = 40 };
                Ring(cx, cy, d, CircleShape[CircleShapeNumber].PointXR, CircleShape[CircleShapeNumber].PointYR);
            }
            // The flange is a quarter of the height and the web a quarter of the width: for a 400
            // x 300 box, flange 75 thick and web 100.
            if (_tool == 5) AddTee(cx, cy, w, h, h / 4, w / 4);
            if (_tool == 6)
            {
                // A new profile takes the same quarter proportions as the tee.
                ProfileShapes p = new ProfileShapes { Kind = 1, CenterX = cx, CenterY = cy, Width = w, Height = h, Thickness = h / 4, Thickness2 = w / 4 };
                p.Rebuild();
                ProfileShapeNumber = ProfileShapeNumber + 1;
                ProfileShape[ProfileShapeNumber] = p;
            }
            if (_tool == 7)
            {
                // The lines below treat RecLineBar[RecBarsNumber] as the tie this call has just
                // added.
                FrameConcreteDesignModel.InsertIswara(cx, cy, 0, w, h, 16, 10, 0, 0);
                // Drawn in a rectangle, it is that rectangle's tie; in a tee, the tee's web tie
                // (or its flange tie when it has one).
                for (int i = 1; i <= RecShapeNumber; i++)
                    if (Math.Abs(cx - RecShape[i].CenterX) < RecShape[i].Width / 2 && Math.Abs(cy - RecShape[i].CenterY) < RecShape[i].Height / 2)
                    { RecLineBar[RecBarsNumber].InRecShape = i; RecShape[i].ApplyedToRecBars = RecBarsNumber; RecShape[i].HasReinforcment = 1; break; }
                // Tees are tried only when no rectangle claimed the tie, and the test uses the
                // flange width as the tee's breadth. The first tie goes to slot 1 (web); later
                // ones go to slot 2 (flange), replacing any tie already there.
                for (int i = 1; i <= TeeShapeNumber && RecLineBar[RecBarsNumber].InRecShape == 0; i++)
                    if (Math.Abs(cx - TeeShape[i].CenterX) < TeeShape[i].FlangWidth / 2 && Math.Abs(cy - TeeShape[i].CenterY) < TeeShape[i].Height / 2)
                    { RecLineBar[RecBarsNumber].InTeeShape = i; TeeShape[i].ApplyedToRecBars[TeeShape[i].ApplyedToRecBars[1] == 0 ? 1 : 2] = RecBarsNumber; TeeShape[i].HasReinforcment = 1; break; }
            }
            if (_tool == 8)
            {
                LineBarsNumber = LineBarsNumber + 1;
                // Three bars at the ends and the middle, so the spacing is half the length: a drag
                // from (0,0) to (600,800) is 1000 long and gives a spacing of 500.
                LineBar[LineBarsNumber] = new LineBarsG { Scale = 1, X1R = _dragX, Y1R = _dragY, X2R = x, Y2R = y, DR = 16, BarsNumbers = 3, Distance = Math.Sqrt(w * w + h * h) / 2 };
                for (int j = 0; j < 3; j++)
                {
                    BarsNumber = BarsNumber + 1;
                    // j = 0, 1, 2 put the bars at the start, the midpoint and the end. The line's
                    // index ties each bar to its line.
                    FrameConcreteDesignModel.InsertSingleBar(BarsNumber, _dragX + (x - _dragX) * j / 2, _dragY + (y - _dragY) * j / 2, 0, 16, 1, 0, 0, 0, 0, LineBarsNumber, 1f, 0);
                }
            }
            if (_tool == 9)
            {
                // Defaults: 8 bars of 16, tie 10, tie spacing 150.
                CircleLineBars c = new CircleLineBars { Diameter = d, CenterX = cx, CenterY = cy, BarsNumbers = 8, DR = 16, TIEDR = 10, TIESh = 150 };
                Ring(cx, cy, d, c.PointXR, c.PointYR);
                CircleBarsNumber = CircleBarsNumber + 1;
                CircleLineBar[CircleBarsNumber] = c;
                // Drawn in a circle, it is that circle's reinforcement.
                for (int i = 1; i <= CircleShapeNumber; i++)
                    if (Math.Sqrt((cx - CircleShape[i].CenterX) * (cx - CircleShape[i].CenterX) + (cy - CircleShape[i].CenterY) * (cy - CircleShape[i].CenterY)) < CircleShape[i].Diameter / 2)
                    { c.InCircleShape = i; CircleShape[i].ApplyedToCircleBars = CircleBarsNumber; CircleShape[i].HasReinforcment = 1; break; }
                PlaceCircleBars(CircleBarsNumber);
            }
            if (_tool == 10)
            {
                ClipsNumber = ClipsNumber + 1;
                Clip[ClipsNumber] = new ClipsG { X1R = _dragX, Y1R = _dragY, X2R = x, Y2R = y, DR = 10, DR1 = 16, DR2 = 16 };
            }
            ShapesChanged();
        }

        /// <summary>
        /// Puts the bars of circle of bars k on it, evenly from its right and inside its tie, in
        /// place of the bars it had.
        /// </summary>
        private void PlaceCircleBars(int k)
        {
            // Compacts the bar array in order, keeping every bar not tied to circle k, so indices
            // of later bars shift down.
            int kept = 0;
            for (int i = 1; i <= BarsNumber; i++)
                if (Bar[i].InCircle != k) Bar[++kept] = Bar[i];
            BarsNumber = kept;
            CircleLineBars c = CircleLineBar[k];
            // Bar centres sit inside the tie: a 500 mm ring with tie 10 and bars 16 gives r = (500
            // - 20 - 16) / 2 = 232.
            double r = (c.Diameter - 2 * c.TIEDR - c.DR) / 2;
            for (int j = 0; j < c.BarsNumbers; j++)
            {
                BarsNumber = BarsNumber + 1;
                // Even steps from angle 0 (the right side) anticlockwise: 8 bars fall every 45
                // degrees. A count of 0 places none.
                double a = 2 * Math.PI * j / c.BarsNumbers;
                FrameConcreteDesignModel.InsertSingleBar(BarsNumber, c.CenterX + r * Math.Cos(a), c.CenterY + r * Math.Sin(a), 0, c.DR, 1, 0, 0, 0, k, 0, 1f, 0);
            }
        }

        /// <summary>The 32 points 1..32 of a circle of diameter d about (cx, cy), from its right going anticlockwise.</summary>
        private static void Ring(double cx, double cy, double d, double[] xs, double[] ys)
        {
            // Index 0 is left untouched, so the arrays need at least 33 entries. Points are 11.25
            // degrees apart.
            for (int j = 1; j <= 32; j++)
            {
                xs[j] = cx + d / 2 * Math.Cos(2 * Math.PI * (j - 1) / 32);
                ys[j] = cy + d / 2 * Math.Sin(2 * Math.PI * (j - 1) / 32);
            }
        }

        /// <summary>
        /// Adds a tee centred on (cx, cy), flange w wide and tf thick on top of a web tw thick, h
        /// high overall, with 40 mm covers; its outline points 1..8 run clockwise from the top-left
        /// corner. With an index, it takes the place of that tee instead.
        /// </summary>
        private void AddTee(double cx, double cy, double w, double h, double tf, double tw, int index = 0)
        {
            TeeShapesG t = new TeeShapesG
            {
                Scale = 1, CenterX = cx, CenterY = cy, Height = h, FlangWidth = w, FlangThickness = tf, WebThickness = tw,
                ED1CoverR = 40, ED2CoverR = 40, ED3CoverR = 40, ED4CoverR = 40, ED1cCoverR = 40, ED2cCoverR = 40, ED3cCoverR = 40, ED4cCoverR = 40
            };
            // With cy 0, h 600 and tf 150: top 300, flange underside 150, bottom -300.
            double top = cy + h / 2, under = top - tf, bottom = cy - h / 2;
            // Entry 0 fills the unused index so the outline is 1-based. The points are top-left,
            // top-right, right flange underside, web top-right, web bottom-right, web bottom-left,
            // web top-left, left flange underside.
            double[] px = { 0, cx - w / 2, cx + w / 2, cx + w / 2, cx + tw / 2, cx + tw / 2, cx - tw / 2, cx - tw / 2, cx - w / 2 };
            double[] py = { 0, top, top, under, under, bottom, bottom, under, under };
            Array.Copy(px, t.PointXReal, 9);
            Array.Copy(py, t.PointYReal, 9);
            // A replacement is a fresh record with 40 mm covers, so the caller has to restore
            // anything else, as EditTee does for reinforcement and ties.
            if (index > 0) { TeeShape[index] = t; return; }
            TeeShapeNumber = TeeShapeNumber + 1;
            TeeShape[TeeShapeNumber] = t;
        }

        /// <summary>Real point (mm) of a screen point, on the nearest net intersection within 8 px.</summary>
        private void ToWorld(int sx, int sy, out double x, out double y)
        {
            // Without a nearby intersection, the point is rounded to whole mm with y flipped:
            // startX2d 400, Zoom2d 0.5, sx 451 gives x 102.
            x = Math.Round((sx - startX2d) / Zoom2d);
            y = Math.Round((startY2d - sy) / Zoom2d);
            // 64 is 8 px squared, so only intersections within 8 px are candidates.
            int best = 64;
            for (int i = 1; i <= GridPointNumber; i++)
            {
                int d = (GridX2D[i] - sx) * (GridX2D[i] - sx) + (GridY2D[i] - sy) * (GridY2D[i] - sy);
                // Because of <=, a later point at the same distance wins. A point 5 px right and 5
                // px down (50) snaps.
                if (d <= best) { best = d; x = GridXR[i]; y = GridYR[i]; }
            }
        }

        /// <summary>
        /// Adds a concrete rectangle from its top-left corner, edges 1 top, 2 right, 3 bottom and 4
        /// left running clockwise as the frame design lays them out, with a 40 mm cover; with an
        /// index, it takes the place of that rectangle instead.
        /// </summary>
        private void AddRecShape(double left, double top, double width, double height, int index = 0)
        {
            RecShapesG r = new RecShapesG { Scale = 1, Width = width, Height = height, CenterX = left + width / 2, CenterY = top - height / 2 };
            // Five points close the loop, so edge j runs from point j-1 to point j. With left 0,
            // top 400, w 300, h 400: edge 1 (0,400)-(300,400), edge 2 down to (300,0), edge 3 back
            // to (0,0), edge 4 up to (0,400).
            double[] px = { left, left + width, left + width, left, left };
            double[] py = { top, top, top - height, top - height, top };
            for (int j = 1; j <= 4; j++)
            {
                r.EDX1R[j] = px[j - 1]; r.EDY1R[j] = py[j - 1]; r.EDX2R[j] = px[j]; r.EDY2R[j] = py[j];
                r.EDCoverR[j] = 40;
            }
            // A replacement is a fresh record, so reinforcement and tie link are lost unless the
            // caller restores them, as EditRectangle does.
            if (index > 0) { RecShape[index] = r; return; }
            RecShapeNumber = RecShapeNumber + 1;
            RecShape[RecShapeNumber] = r;
        }

        /// <summary>
        /// Adds a flanged wall centred on (x, y): a 3000 mm stem 250 mm thick with a 1000 x 250 mm
        /// flange at each end, 40 mm covers, outline points as the flanged-wall form numbers them.
        /// </summary>
        private void AddFlangedWall(double x, double y)
        {
            FlangedWallsG w = new FlangedWallsG
            {
                Scale = 1, CenterX = x, CenterY = y, Length = 3000, StemWidth = 250, LeftFlangWidth = 1000, LeftFlangLength = 250,
                RightFlangWidth = 1000, RightFlangLength = 250, ED1CoverR = 40, ED2CoverR = 40, ED3CoverR = 40, ED4CoverR = 40,
                ED1LCoverR = 40, ED2LCoverR = 40, ED3LCoverR = 40, ED4LCoverR = 40, ED1RCoverR = 40, ED2RCoverR = 40, ED3RCoverR = 40, ED4RCoverR = 40
            };
            // At x 0: l 1500, the left flange's inner face xl = -1500 + 250 = -1250, and the right
            // one's xr = 1250.
            double l = w.Length / 2, xl = x - l + w.LeftFlangLength, xr = x + l - w.RightFlangLength;
            // With y 0 the outline runs clockwise from (-1500,500): (-1250,500), (-1250,125),
            // (1250,125), (1250,500), (1500,500), then down the right end and back along the
            // bottom to (-1500,-500). Entry 0 is unused.
            double[] px = { 0, x - l, xl, xl, xr, xr, x + l, x + l, xr, xr, xl, xl, x - l };
            double[] py = { 0, y + w.LeftFlangWidth / 2, y + w.LeftFlangWidth / 2, y + w.StemWidth / 2, y + w.StemWidth / 2, y + w.RightFlangWidth / 2, y + w.RightFlangWidth / 2,
                y - w.RightFlangWidth / 2, y - w.RightFlangWidth / 2, y - w.StemWidth / 2, y - w.StemWidth / 2, y - w.LeftFlangWidth / 2, y - w.LeftFlangWidth / 2 };
            Array.Copy(px, w.PointXReal, 13);
            Array.Copy(py, w.PointYReal, 13);
            FlangedWallShapeNumber = FlangedWallShapeNumber + 1;
            FlangedWallShape[FlangedWallShapeNumber] = w;
        }

        /// <summary>
        /// Edits are already in the caches, so only the mesh is rebuilt; refilling the caches would
        /// overwrite them with the working geometry.
        /// </summary>
        private void ShapesChanged()
        {
            Myglobals.TheFileIsChanged = 1;
            RefreshSectionMeshAndBars(true, false);
            Render2d();
        }

        /// <summary>
        /// Selects the bar, flanged wall, rectangle or profile under the screen point (clearing the
        /// others); a flanged wall also becomes the main window's selected wall with its stem and
        /// flange bar groups, as the flanged-wall form reads them. False when nothing is there.
        /// </summary>
        private bool SelectAt(int sx, int sy)
        {
            // Selection uses the unsnapped, unrounded real point, so clicks between net points
            // still hit.
            double x = (sx - startX2d) / Zoom2d, y = (startY2d - sy) / Zoom2d;
            // Every shape kind is deselected first, so at most one shape ends up selected.
            for (int i = 1; i <= BarsNumber; i++) Bar[i].Selected = 0;
            for (int i = 1; i <= RecShapeNumber; i++) for (int j = 1; j <= 4; j++) RecShape[i].EDSelected[j] = 0;
            for (int i = 1; i <= FlangedWallShapeNumber; i++) FlangedWallShape[i].Selected = 0;
            for (int i = 1; i <= CircleShapeNumber; i++) CircleShape[i].Selected = 0;
            for (int i = 1; i <= TeeShapeNumber; i++) TeeShape[i].Selected = 0;
            for (int i = 1; i <= ProfileShapeNumber; i++) if (ProfileShape[i] != null) ProfileShape[i].Selected = 0;
            _main.SelectedFlangedWallShape = 0;
            _main.SelectedRecBar = _main.SelectedRecBar1 = _main.SelectedRecBar2 = _main.SelectedRecBar3 = 0;
            bool hit = false;
            // First hit wins in the order bars, flanged walls, circles, tees, rectangles,
            // profiles. A bar is hit within its radius plus 3 px: with DR 16 and Zoom2d 0.5 that
            // is 8 + 6 = 14 mm.
            for (int i = 1; i <= BarsNumber && !hit; i++)
                if (Math.Sqrt((Bar[i].XR - x) * (Bar[i].XR - x) + (Bar[i].YR - y) * (Bar[i].YR - y)) <= Bar[i].DR / 2 + 3 / Zoom2d) { Bar[i].Selected = 1; hit = true; }
            for (int i = 1; i <= FlangedWallShapeNumber && !hit; i++)
            {
                FlangedWallsG w = FlangedWallShape[i];
                // The test is the outline's bounding box (Skip(1) drops unused entry 0), so a
                // click in the notch beside the stem still selects the wall.
                if (x < w.PointXReal.Skip(1).Min() || x > w.PointXReal.Skip(1).Max() || y < w.PointYReal.Skip(1).Min() || y > w.PointYReal.Skip(1).Max()) continue;
                w.Selected = 1;
                _main.SelectedFlangedWallShape = i;
                // Groups 1, 2 and 3 come from the wall's ApplyedToRecBars, and SelectedRecBar
                // repeats group 1.
                _main.SelectedRecBar = _main.SelectedRecBar1 = w.ApplyedToRecBars[1];
                _main.SelectedRecBar2 = w.ApplyedToRecBars[2];
                _main.SelectedRecBar3 = w.ApplyedToRecBars[3];
                hit = true;
            }
            for (int i = 1; i <= CircleShapeNumber && !hit; i++)
                if (Math.Sqrt((CircleShape[i].CenterX - x) * (CircleShape[i].CenterX - x) + (CircleShape[i].CenterY - y) * (CircleShape[i].CenterY - y)) <= CircleShape[i].Diameter / 2)
                { CircleShape[i].Selected = 1; hit = true; }
            for (int i = 1; i <= TeeShapeNumber && !hit; i++)
                if (Math.Abs(x - TeeShape[i].CenterX) <= TeeShape[i].FlangWidth / 2 && Math.Abs(y - TeeShape[i].CenterY) <= TeeShape[i].Height / 2)
                { TeeShape[i].Selected = 1; hit = true; }
            for (int i = 1; i <= RecShapeNumber && !hit; i++)
                if (Math.Abs(x - RecShape[i].CenterX) <= RecShape[i].Width / 2 && Math.Abs(y - RecShape[i].CenterY) <= RecShape[i].Height / 2)
                { for (int j = 1; j <= 4; j++) RecShape[i].EDSelected[j] = 1; hit = true; }
            for (int i = 1; i <= ProfileShapeNumber && !hit; i++)
                if (ProfileShape[i] != null && Math.Abs(x - ProfileShape[i].CenterX) <= ProfileShape[i].Width / 2 && Math.Abs(y - ProfileShape[i].CenterY) <= ProfileShape[i].Height / 2)
                { ProfileShape[i].Selected = 1; hit = true; }
            Render2d();
            return hit;
        }

        /// <summary>Opens the property grid of the selected bar (its size), or the flanged-wall form, the grid of the rectangle, circle or tee, or the profile form of the selected shape.</summary>
        private void ShowSelectedProperties()
        {
            for (int i = 1; i <= BarsNumber; i++)
                if (Bar[i].Selected == 1)
                {
                    // The grid edits the bar itself, so the size is kept to restore it when the
                    // dialog is not accepted.
                    double size = Bar[i].DR;
                    using (SectionPropertyGridForm form = new SectionPropertyGridForm(Lang("Bar", "قضيب", "Стержень"), Bar[i]))
                        if (form.ShowDialog(TopLevelControl ?? this) != DialogResult.OK) Bar[i].DR = size;
                    ShapesChanged();
                    return;
                }
            // The flanged-wall form takes no argument; it works from the main window's selected
            // wall and bar groups set by SelectAt.
            if (_main.SelectedFlangedWallShape >= 1)
            {
                using (SectionBarsFPropertyForm2D form = new SectionBarsFPropertyForm2D())
                    form.ShowDialog(TopLevelControl ?? this);
                ShapesChanged();
                return;
            }
            for (int i = 1; i <= RecShapeNumber; i++)
                if (RecShape[i].EDSelected[1] == 1)
                {
                    EditRectangle(i);
                    return;
                }
            for (int i = 1; i <= CircleShapeNumber; i++)
                if (CircleShape[i].Selected == 1)
                {
                    EditCircle(i);
                    return;
                }
            for (int i = 1; i <= TeeShapeNumber; i++)
                if (TeeShape[i].Selected == 1)
                {
                    EditTee(i);
                    return;
                }
            for (int i = 1; i <= ProfileShapeNumber; i++)
                if (ProfileShape[i] != null && ProfileShape[i].Selected == 1)
                {
                    // The profile form receives this form and the index, and no refresh follows
                    // here.
                    using (SectionProfileForm form = new SectionProfileForm(this, i))
                        form.ShowDialog(TopLevelControl ?? this);
                    return;
                }
        }

        /// <summary>
        /// Opens the rectangle's grid (RectSectionGrid) and puts its edits into the rectangle: its
        /// size, centre and covers, whether it is reinforced, the spacing and bars of its tie, and
        /// its concrete, rebar and tie materials by name. A size that is not positive is refused,
        /// as the rectangle tool refuses a rectangle of no size.
        /// </summary>
        private void EditRectangle(int i)
        {
            // Writing the caches first makes sure a rectangle drawn since the last load has a
            // working record whose materials can be read.
            FillDocument();
            RecShapesG r = RecShape[i];
            RecShapes d = _doc.RecShape[i];
            // The tie index is used only when it is within the tie count; otherwise the tie fields
            // stay out of the grid.
            int t = r.ApplyedToRecBars >= 1 && r.ApplyedToRecBars <= RecBarsNumber ? r.ApplyedToRecBars : 0;
            RectSectionGrid grid = new RectSectionGrid
            {
                Width = r.Width, Height = r.Height, CenterX = r.CenterX, CenterY = r.CenterY,
                CoverTop = r.EDCoverR[1], CoverRight = r.EDCoverR[2], CoverBottom = r.EDCoverR[3], CoverLeft = r.EDCoverR[4],
                Reinforcing = r.HasReinforcment != 0 ? SectionYesNo.Yes : SectionYesNo.No,
                Concrete = MaterialName(d.ConcreteMaterial), RebarMaterial = MaterialName(d.SteelMaterial), TieMaterial = MaterialName(d.SteelMaterial2)
            };
            if (t > 0) { grid.TieSpacing = _doc.RecLineBar[t].TIESh; grid.Bars = Cage(RecLineBar[t]); }
            using (SectionPropertyGridForm form = new SectionPropertyGridForm(Lang("Rectangle", "مستطيل", "Прямоугольник"), grid))
                if (form.ShowDialog(TopLevelControl ?? this) != DialogResult.OK || grid.Width <= 0 || grid.Height <= 0) return;
            // Rebuilt from the centre: centre (0,0), 300 x 500 gives left -150 and top 250.
            AddRecShape(grid.CenterX - grid.Width / 2, grid.CenterY + grid.Height / 2, grid.Width, grid.Height, i);
            // Entry 0 fills the unused index of the 1-based cover array.
            RecShape[i].EDCoverR = new double[] { 0, grid.CoverTop, grid.CoverRight, grid.CoverBottom, grid.CoverLeft };
            RecShape[i].HasReinforcment = grid.Reinforcing == SectionYesNo.Yes ? 1 : 0;
            // The rebuilt record has no tie link, so the old one is copied back.
            RecShape[i].ApplyedToRecBars = r.ApplyedToRecBars;
            if (t > 0) SetCage(RecLineBar[t], grid.Bars);
            // FillDocument reuses existing records, so d is still the working record of this
            // rectangle and the material lines below reach the saved geometry.
            FillDocument();
            // Tie spacing exists only in the working record, so it is set after the caches are
            // written back.
            if (t > 0) _doc.RecLineBar[t].TIESh = grid.TieSpacing;
            // An empty or unknown material name keeps the material the rectangle already had.
            d.ConcreteMaterial = MaterialId(grid.Concrete, d.ConcreteMaterial);
            d.SteelMaterial = MaterialId(grid.RebarMaterial, d.SteelMaterial);
            d.SteelMaterial2 = MaterialId(grid.TieMaterial, d.SteelMaterial2);
            ShapesChanged();
        }

        /// <summary>
        /// Opens the circle's grid (CircleSectionGrid) and puts its edits into the circle: its
        /// diameter, centre and cover, whether it is reinforced, the bars and tie of its circle of
        /// bars (which follows the circle inside its cover), and its materials by name. A diameter
        /// that is not positive is refused.
        /// </summary>
        private void EditCircle(int i)
        {
            FillDocument();
            CircleShapesG c = CircleShape[i];
            CircleShapes d = _doc.CircleShape[i];
            // The circle of bars is the same object in the caches and the working geometry, so
            // editing it here edits both.
            CircleLineBars bars = c.ApplyedToCircleBars >= 1 && c.ApplyedToCircleBars <= CircleBarsNumber ? CircleLineBar[c.ApplyedToCircleBars] : null;
            CircleSectionGrid grid = new CircleSectionGrid
            {
                Diameter = c.Diameter, CenterX = c.CenterX, CenterY = c.CenterY, Cover = c.CoverR,
                Reinforcing = c.HasReinforcment != 0 ? SectionYesNo.Yes : SectionYesNo.No,
                Concrete = MaterialName(d.ConcreteMaterial), RebarMaterial = MaterialName(d.SteelMaterial), TieMaterial = MaterialName(d.SteelMaterial2)
            };
            if (bars != null) { grid.BarDiameter = bars.DR; grid.BarCount = bars.BarsNumbers; grid.TieDiameter = bars.TIEDR; grid.TieSpacing = bars.TIESh; }
            using (SectionPropertyGridForm form = new SectionPropertyGridForm(Lang("Circle", "دائرة", "Круг"), grid))
                if (form.ShowDialog(TopLevelControl ?? this) != DialogResult.OK || grid.Diameter <= 0) return;
            // The circle is edited in place rather than rebuilt, so its other fields stay as they
            // were.
            c.Diameter = grid.Diameter; c.CenterX = grid.CenterX; c.CenterY = grid.CenterY; c.CoverR = grid.Cover;
            c.HasReinforcment = grid.Reinforcing == SectionYesNo.Yes ? 1 : 0;
            Ring(c.CenterX, c.CenterY, c.Diameter, c.PointXR, c.PointYR);
            if (bars != null)
            {
                bars.DR = grid.BarDiameter; bars.BarsNumbers = grid.BarCount; bars.TIEDR = grid.TieDiameter; bars.TIESh = grid.TieSpacing;
                // The bars' ring is the circle less two covers: a 600 mm circle with cover 40
                // gives 520. PlaceCircleBars then uses r = (520 - 20 - 16) / 2 = 242 for tie 10
                // and bars 16.
                bars.CenterX = c.CenterX; bars.CenterY = c.CenterY; bars.Diameter = c.Diameter - 2 * c.CoverR;
                Ring(bars.CenterX, bars.CenterY, bars.Diameter, bars.PointXR, bars.PointYR);
                PlaceCircleBars(c.ApplyedToCircleBars);
            }
            FillDocument();
            d.ConcreteMaterial = MaterialId(grid.Concrete, d.ConcreteMaterial);
            d.SteelMaterial = MaterialId(grid.RebarMaterial, d.SteelMaterial);
            d.SteelMaterial2 = MaterialId(grid.TieMaterial, d.SteelMaterial2);
            ShapesChanged();
        }

        /// <summary>
        /// Opens the tee's grid (TeeSectionGrid) and puts its edits into the tee: its centre,
        /// height, flange width and thickness, web thickness, whether it is reinforced, and its
        /// materials by name. A size that is not positive is refused.
        /// </summary>
        private void EditTee(int i)
        {
            FillDocument();
            TeeShapesG t = TeeShape[i];
            TeeShapes d = _doc.TeeShape[i];
            TeeSectionGrid grid = new TeeSectionGrid
            {
                XCenter = t.CenterX, YCenter = t.CenterY, Height = t.Height, Width = t.FlangWidth, FlangeThickness = t.FlangThickness, WebThickness = t.WebThickness,
                Reinforcing = t.HasReinforcment != 0 ? SectionYesNo.Yes : SectionYesNo.No,
                Concrete = MaterialName(d.ConcreteMaterial), RebarMaterial = MaterialName(d.SteelMaterial), TieMaterial = MaterialName(d.SteelMaterial2)
            };
            // Slot 1 is the web tie and slot 2 the flange tie, each used only when within the tie
            // count.
            int web = t.ApplyedToRecBars[1] >= 1 && t.ApplyedToRecBars[1] <= RecBarsNumber ? t.ApplyedToRecBars[1] : 0;
            int flange = t.ApplyedToRecBars[2] >= 1 && t.ApplyedToRecBars[2] <= RecBarsNumber ? t.ApplyedToRecBars[2] : 0;
            if (web > 0) grid.WebRebar = Cage(RecLineBar[web]);
            if (flange > 0) grid.FlangeRebar = Cage(RecLineBar[flange]);
            using (SectionPropertyGridForm form = new SectionPropertyGridForm(Lang("Tee", "مقطع T", "Тавр"), grid))
                if (form.ShowDialog(TopLevelControl ?? this) != DialogResult.OK || grid.Width <= 0 || grid.Height <= 0 || grid.FlangeThickness <= 0 || grid.WebThickness <= 0) return;
            // The tee is rebuilt in place from the grid's sizes, with its outline worked out
            // again.
            AddTee(grid.XCenter, grid.YCenter, grid.Width, grid.Height, grid.FlangeThickness, grid.WebThickness, i);
            TeeShape[i].HasReinforcment = grid.Reinforcing == SectionYesNo.Yes ? 1 : 0;
            // The rebuilt tee's tie links are replaced by the old tee's array.
            TeeShape[i].ApplyedToRecBars = t.ApplyedToRecBars;
            if (web > 0) SetCage(RecLineBar[web], grid.WebRebar);
            if (flange > 0) SetCage(RecLineBar[flange], grid.FlangeRebar);
            FillDocument();
            d.ConcreteMaterial = MaterialId(grid.Concrete, d.ConcreteMaterial);
            d.SteelMaterial = MaterialId(grid.RebarMaterial, d.SteelMaterial);
            d.SteelMaterial2 = MaterialId(grid.TieMaterial, d.SteelMaterial2);
            ShapesChanged();
        }

        /// <summary>The bars of a tie as the grids show them: tie, corner and edge bars.</summary>
        private static SectionCageBars Cage(MultiLineBarsG tie)
        {
            // Sizes are cast to int for the grid; index 1 to 4 follow the tie's corners and edges.
            return new SectionCageBars
            {
                TieBar = (int)tie.TIEDR, CornerBar1 = (int)tie.CORDR[1], CornerBar2 = (int)tie.CORDR[2], CornerBar3 = (int)tie.CORDR[3], CornerBar4 = (int)tie.CORDR[4],
                EdgeBar1 = new SectionEdgeBar(tie.EDBarsNumbers[1], (int)tie.EDDR[1]), EdgeBar2 = new SectionEdgeBar(tie.EDBarsNumbers[2], (int)tie.EDDR[2]),
                EdgeBar3 = new SectionEdgeBar(tie.EDBarsNumbers[3], (int)tie.EDDR[3]), EdgeBar4 = new SectionEdgeBar(tie.EDBarsNumbers[4], (int)tie.EDDR[4])
            };
        }

        /// <summary>Puts the bars edited in a grid into the tie; none leaves it.</summary>
        private static void SetCage(MultiLineBarsG tie, SectionCageBars b)
        {
            // A grid that has no bars leaves the tie unchanged.
            if (b == null) return;
            tie.TIEDR = b.TieBar;
            // Entry 0 fills the unused index so the corner sizes stay 1-based.
            tie.CORDR = new double[] { 0, b.CornerBar1, b.CornerBar2, b.CornerBar3, b.CornerBar4 };
            SectionEdgeBar[] edges = { null, b.EdgeBar1, b.EdgeBar2, b.EdgeBar3, b.EdgeBar4 };
            // An edge left null keeps its old count and size.
            for (int j = 1; j <= 4; j++)
                if (edges[j] != null) { tie.EDBarsNumbers[j] = edges[j].Number; tie.EDDR[j] = edges[j].Size; }
        }

        /// <summary>The name of a material, empty for none.</summary>
        private static string MaterialName(int index)
        {
            StructuralMaterial m;
            // An index the store does not resolve gives an empty name, which MaterialId later maps
            // back to the old material.
            return MaterialStoreAccess.TryGetMaterial(index, out m) && m != null ? m.Name : "";
        }

        /// <summary>The material of a name, or <paramref name="old"/> when no material has it.</summary>
        private static int MaterialId(string name, int old)
        {
            // A null name is treated as empty and the name is trimmed; only a positive id replaces
            // the old one.
            int id = AMSAPI.FindMaterialByName((name ?? "").Trim());
            return id > 0 ? id : old;
        }

        /// <summary>The concrete of the first concrete shape that has one; 0 when none has.</summary>
        private int ShapesConcrete()
        {
            // Reads the working geometry, so it must follow FillDocument. The search order is
            // rectangles, walls, circles, tees, profiles.
            for (int i = 1; i <= _doc.RecShapeNumber; i++) if (_doc.RecShape[i].ConcreteMaterial > 0) return _doc.RecShape[i].ConcreteMaterial;
            for (int i = 1; i <= _doc.FlangedWallShapeNumber; i++) if (_doc.FlangedWallShape[i].ConcreteMaterial > 0) return _doc.FlangedWallShape[i].ConcreteMaterial;
            for (int i = 1; i <= _doc.CircleShapeNumber; i++) if (_doc.CircleShape[i].ConcreteMaterial > 0) return _doc.CircleShape[i].ConcreteMaterial;
            for (int i = 1; i <= _doc.TeeShapeNumber; i++) if (_doc.TeeShape[i].ConcreteMaterial > 0) return _doc.TeeShape[i].ConcreteMaterial;
            for (int i = 1; i <= _doc.ProfileShapeNumber; i++) if (_doc.ProfileShape[i] != null && _doc.ProfileShape[i].ConcreteMaterial > 0) return _doc.ProfileShape[i].ConcreteMaterial;
            return 0;
        }

        /// <summary>
        /// Saves the rectangles, ties, lines of bars and bars to the shapes file beside the project
        /// file (AmsDraw.SaveReinforcedShapes), or opens them from it in place of what is drawn
        /// (AmsDraw.OpenReinforcedShapes). The file is named after the project's file, so a project
        /// not yet saved has none.
        /// </summary>
        private void ShapesFile(bool save)
        {
            // A file name without a dot is taken to mean the project has not been saved.
            if (Myglobals.TheFileName.LastIndexOf(".") < 0)
            {
                UiLang.MsgInfo("Save the project first: the shapes file is kept beside it.", "احفظ المشروع أولاً: يُحفظ ملف الأشكال بجانبه.", "Сначала сохраните проект: файл фигур хранится рядом с ним.");
                return;
            }
            if (save) { AmsDraw.SaveReinforcedShapes(); return; }
            // Opening replaces what is drawn, and FillDocument then copies it into the working
            // geometry before refreshing.
            AmsDraw.OpenReinforcedShapes();
            FillDocument();
            ShapesChanged();
        }

        /// <summary>Stores what is drawn as the section-designer geometry of the section.</summary>
        private void SaveSection()
        {
            // With no section loaded, a new one is made one past the current count and labelled,
            // for example FSEC7 when six exist.
            if (_section < 1)
            {
                // Drawn with no frame section picked: saved as a new frame section, named and
                // labelled as the frame sections list names one, which the frame drawing then
                // takes and Assign > Frame lists.
                _section = Section.Number + 1;
                SectionStoreAccess.EnsureSection(_section).Label = "FSEC" + _section;
                Section.SelectedToDraw = _section;
            }
            // The caches are written back first so that every edit since the load is saved.
            FillDocument();
            _doc.TypeToDesign = theTypeToDesign;
            _doc.SaveToDraft(_section);
            SetSectionProperties(SectionStoreAccess.EnsureSection(_section));
            // The section is of its shapes' concrete.
            if (ShapesConcrete() > 0) SectionStoreAccess.EnsureSection(_section).Material = ShapesConcrete();
            // Relisting shows a newly made section and picks it.
            ListSections();
            Myglobals.TheFileIsChanged = 1;
        }

        /// <summary>
        /// Gives the section the properties of its drawn concrete, the rectangles and the flanged
        /// walls' flanges and stem (drawn in mm, stored in m), worked out as a rectangle's are:
        /// shear areas 5/6 of the area, torsion constant the sum of the parts'. A drawing with
        /// no concrete leaves them.
        /// </summary>
        private void SetSectionProperties(StructuralSection s)
        {
            List<double[]> rects = new List<double[]>();
            // Each rectangle becomes (xmin, ymin, xmax, ymax).
            for (int i = 1; i <= RecShapeNumber; i++)
                rects.Add(new[] { RecShape[i].CenterX - RecShape[i].Width / 2, RecShape[i].CenterY - RecShape[i].Height / 2, RecShape[i].CenterX + RecShape[i].Width / 2, RecShape[i].CenterY + RecShape[i].Height / 2 });
            for (int i = 1; i <= FlangedWallShapeNumber; i++)
            {
                double[] x = FlangedWallShape[i].PointXReal, y = FlangedWallShape[i].PointYReal;
                // A flanged wall gives three rectangles from its outline: with the default wall at
                // the origin, left flange -1500..-1250 by -500..500, stem -1250..1250 by
                // -125..125, right flange 1250..1500 by -500..500. Circles, tees and profiles are
                // not counted.
                rects.Add(new[] { x[1], y[12], x[2], y[1] });
                rects.Add(new[] { x[3], y[10], x[4], y[3] });
                rects.Add(new[] { x[5], y[7], x[6], y[6] });
            }
            // Without a rectangle or wall the section keeps its stored properties.
            if (rects.Count == 0) return;
            // mm to m: 300 mm becomes 0.3.
            rects = rects.Select(r => r.Select(v => v / 1000).ToArray()).ToList();
            // A 300 x 500 mm rectangle gives 0.15 m², so both shear areas are 0.125 m².
            double area = rects.Sum(r => (r[2] - r[0]) * (r[3] - r[1]));
            SectionCalcResult p = Modify_Show_PropertyForm.FromRectangles(rects, rects.Sum(r => Modify_Show_PropertyForm.RectTorsion(r[2] - r[0], r[3] - r[1])), area * 5 / 6, area * 5 / 6);
            s.A = p.A; s.I33 = p.I33; s.I22 = p.I22; s.AS2 = p.AS2; s.AS3 = p.AS3; s.J = p.J; s.X = p.X; s.Y = p.Y;
            s.S33POS = p.S33Pos; s.S33NEG = p.S33Neg; s.S22POS = p.S22Pos; s.S22NEG = p.S22Neg; s.R33 = p.R33; s.R22 = p.R22; s.Z33 = p.Z33; s.Z22 = p.Z22;
            // B and D are the overall width and depth across all rectangles, in m.
            s.B = rects.Max(r => r[2]) - rects.Min(r => r[0]);
            s.D = rects.Max(r => r[3]) - rects.Min(r => r[1]);
        }

        /// <summary>Lists the frame sections in the section box, the one drawn here picked.</summary>
        private void ListSections()
        {
            // Item i - 1 is section i, which the combo's handler relies on.
            _pick.Items.Clear();
            for (int i = 1; i <= Section.Number; i++) _pick.Items.Add(SectionStoreAccess.EnsureSection(i).Label);
            // With no section loaded, _section is 0 and the index -1 clears the selection.
            _pick.SelectedIndex = _section - 1;
        }

        private void LoadSection()
        {
            // A new renderer is made on every load, so Render2d works from the first load on.
            _renderer = new SectionDesignerRenderer(this);
            _section = Section.SelectedToDraw;
            // With no valid section, the working geometry is not reloaded and the caches are
            // filled from what it already holds.
            if (_section < 1 || _section > Section.Number) _section = 0;
            else
            {
                _doc.LoadFromDraft(_section);
                ProfileShape = _doc.ProfileShape;
                ProfileShapeNumber = _doc.ProfileShapeNumber;
                theTypeToDesign = _doc.TypeToDesign;
                string root = Path.Combine(Path.GetTempPath(), "MIBEZO");
                // Failures to prepare the undo folder are swallowed so the section still opens.
                try { _undo.Reset(root, () => { }); } catch (IOException) { } catch (UnauthorizedAccessException) { }
                // The first undo step is the geometry as loaded.
                MakeTempFiles();
            }
            // Caches are filled before the mesh, since the mesh reads the caches.
            RefreshSectionMeshAndBars(true, true);
            FitView();
            Render2d();
            ListSections();
        }

        /// <summary>Centres the section and picks a zoom that shows all of it.</summary>
        private void FitView()
        {
            // The box covers rectangle corners, circles, tee and wall outlines and bar centres;
            // ties and profiles are not included.
            double minX = double.MaxValue, maxX = double.MinValue, minY = double.MaxValue, maxY = double.MinValue;
            Action<double, double> grow = (x, y) => { minX = Math.Min(minX, x); maxX = Math.Max(maxX, x); minY = Math.Min(minY, y); maxY = Math.Max(maxY, y); };
            for (int i = 1; i <= RecShapeNumber; i++) for (int j = 1; j <= 4; j++) { grow(RecShape[i].EDX1R[j], RecShape[i].EDY1R[j]); }
            for (int i = 1; i <= CircleShapeNumber; i++) { grow(CircleShape[i].CenterX - CircleShape[i].Diameter / 2, CircleShape[i].CenterY - CircleShape[i].Diameter / 2); grow(CircleShape[i].CenterX + CircleShape[i].Diameter / 2, CircleShape[i].CenterY + CircleShape[i].Diameter / 2); }
            for (int i = 1; i <= TeeShapeNumber; i++) for (int j = 1; j <= 8; j++) grow(TeeShape[i].PointXReal[j], TeeShape[i].PointYReal[j]);
            for (int i = 1; i <= FlangedWallShapeNumber; i++) for (int j = 1; j <= 12; j++) grow(FlangedWallShape[i].PointXReal[j], FlangedWallShape[i].PointYReal[j]);
            for (int i = 1; i <= BarsNumber; i++) grow(Bar[i].XR, Bar[i].YR);
            int w = Math.Max(100, pictureBox1.Width), h = Math.Max(100, pictureBox1.Height);
            BitampWidth2d = w; BitampHight2d = h;
            // Nothing drawn gives a 1000 mm box about the origin.
            if (minX > maxX) { minX = -500; maxX = 500; minY = -500; maxY = 500; }
            // At least 1 mm each way, so a single bar or point does not divide by zero.
            double spanX = Math.Max(maxX - minX, 1.0), spanY = Math.Max(maxY - minY, 1.0);
            // The section fills 80% of the tighter side: an 800 x 600 box with 1000 x 1000 mm
            // gives 0.8 * min(0.8, 0.6) = 0.48.
            Zoom2d = 0.8 * Math.Min(w / spanX, h / spanY);
            // The box centre maps to the middle of the view: a centre at 0 gives startX2d 400 for
            // width 800.
            startX2d = (int)Math.Round(w / 2.0 - (minX + maxX) / 2.0 * Zoom2d);
            startY2d = (int)Math.Round(h / 2.0 + (minY + maxY) / 2.0 * Zoom2d);
        }

        private void ZoomAt(int delta, int mx, int my)
        {
            // Only the wheel direction matters: each event zooms by 1.2 or 1/1.2, whatever its
            // delta.
            double f = delta > 0 ? 1.2 : 1.0 / 1.2;
            // Real point under the pointer before the zoom.
            double wx = (mx - startX2d) / Zoom2d, wy = (startY2d - my) / Zoom2d;
            // Zoom is kept between 1e-4 and 1e4 pixels per mm.
            Zoom2d = Math.Max(1e-4, Math.Min(1e4, Zoom2d * f));
            // Moving the origin keeps that real point under the pointer: wx 100 at zoom 1 with mx
            // 500, zoomed to 1.2, gives startX2d 500 - 120 = 380.
            startX2d = (int)Math.Round(mx - wx * Zoom2d);
            startY2d = (int)Math.Round(my + wy * Zoom2d);
            Render2d();
        }

        /// <summary>Wheel turns that reach the hosting viewport zoom about the pointer.</summary>
        public void HandleExternalMouseWheel(MouseEventArgs e)
        {
            if (e == null) return;
            // The event's coordinates belong to another control, so the pointer position is taken
            // from the cursor and mapped into the drawing box.
            Point p = pictureBox1.PointToClient(Cursor.Position);
            ZoomAt(e.Delta, p.X, p.Y);
        }

        /// <summary>Repaints the section at the current zoom and origin.</summary>
        public void Render2d()
        {
            if (_renderer == null) return;
            // At least 1 px each way, even while the box is collapsed.
            BitampWidth2d = Math.Max(1, pictureBox1.Width);
            BitampHight2d = Math.Max(1, pictureBox1.Height);
            _renderer.Render();
        }

        /// <summary>Keeps an undo step of the working geometry.</summary>
        public void MakeTempFiles()
        {
            StringWriter w = new StringWriter();
            // The snapshot is written from the working geometry, not the caches; only the profile
            // count, kept here, is copied over first.
            _doc.ProfileShapeNumber = ProfileShapeNumber;
            _doc.WriteWorkingGeometry(w);
            _undo.PushSnapshot(w.ToString());
        }

        /// <summary>
        /// Writes profile <paramref name="index"/> and its reinforcement into the stored section
        /// draft so the designer and the design read the same geometry.
        /// </summary>
        public void SyncProfileReinforcement(int index)
        {
            if (index < 1 || index > ProfileShapeNumber || ProfileShape[index] == null) return;
            ProfileShape[index].HasReinforcement = 1;
            FillDocument();
            // The profile array and count are handed over as the working geometry's own.
            _doc.ProfileShape = ProfileShape;
            _doc.ProfileShapeNumber = ProfileShapeNumber;
            _doc.TypeToDesign = theTypeToDesign;
            // Without a loaded section the draft is not written, though the project is still
            // marked changed.
            if (_section >= 1) _doc.SaveToDraft(_section);
            Myglobals.TheFileIsChanged = 1;
        }

        /// <summary>
        /// Rebuilds the drawing caches from the working geometry (bars) and the fibre mesh from
        /// the concrete outlines and ties (mesh).
        /// </summary>
        public void RefreshSectionMeshAndBars(bool mesh, bool bars)
        {
            // Bars (caches) are filled before the mesh because BuildMesh reads the caches.
            if (bars) FillCaches();
            if (mesh) BuildMesh();
        }

        private void FillCaches()
        {
            // Each record is rebuilt as a new object, so all selection marks are cleared by a
            // refill.
            BarsNumber = _doc.BarsNumber;
            for (int i = 1; i <= BarsNumber; i++)
            {
                Bars b = _doc.Bar[i];
                Bar[i] = new BarsG { XR = b.XR, YR = b.YR, DR = b.DR, Type = b.Type, InLine = b.InLine, InED = b.InED, InREC = b.InREC, InCircle = b.InCircle, Corner = b.Corner, Scale = 1f };
            }
            LineBarsNumber = _doc.LineBarsNumber;
            for (int i = 1; i <= LineBarsNumber; i++)
            {
                LineBars l = _doc.LineBar[i];
                LineBar[i] = new LineBarsG { X1R = l.X1R, Y1R = l.Y1R, X2R = l.X2R, Y2R = l.Y2R, DR = l.DR, Distance = l.Distance, BarsNumbers = l.BarsNumbers, Scale = 1f };
            }
            ClipsNumber = _doc.ClipsNumber;
            for (int i = 1; i <= ClipsNumber; i++)
            {
                Clips c = _doc.Clip[i];
                Clip[i] = new ClipsG { X1R = c.X1R, Y1R = c.Y1R, X2R = c.X2R, Y2R = c.Y2R, DR = c.DR, DR1 = c.DR1, DR2 = c.DR2, Type = c.Type };
            }
            RecBarsNumber = _doc.RecBarsNumber;
            for (int i = 1; i <= RecBarsNumber; i++)
            {
                RecLineBars r = _doc.RecLineBar[i];
                MultiLineBarsG g = new MultiLineBarsG { Width = r.Width, Height = r.Height, CenterX = r.CenterX, CenterY = r.CenterY, TIEDR = r.TIEDR, InRecShape = r.InRecShape, InFlangedWallShape = r.InFlangedWallShape, InTeeShape = r.InTeeShape, Scale = 1f };
                for (int j = 1; j <= 4; j++)
                {
                    g.EDX1R[j] = r.EDX1R[j]; g.EDY1R[j] = r.EDY1R[j]; g.EDX2R[j] = r.EDX2R[j]; g.EDY2R[j] = r.EDY2R[j];
                    g.EDBarsNumbers[j] = r.EDBarsNumbers[j]; g.EDDR[j] = r.EDDR[j]; g.EDDistance[j] = r.EDDistance[j]; g.CORDR[j] = r.CORDR[j];
                }
                RecLineBar[i] = g;
            }
            RecShapeNumber = _doc.RecShapeNumber;
            for (int i = 1; i <= RecShapeNumber; i++)
            {
                RecShapes r = _doc.RecShape[i];
                RecShapesG g = new RecShapesG { Width = r.Width, Height = r.Height, CenterX = r.CenterX, CenterY = r.CenterY, HasReinforcment = r.HasReinforcment, ApplyedToRecBars = r.ApplyedToRecBars, Scale = 1f };
                for (int j = 1; j <= 4; j++)
                {
                    g.EDX1R[j] = r.EDX1R[j]; g.EDY1R[j] = r.EDY1R[j]; g.EDX2R[j] = r.EDX2R[j]; g.EDY2R[j] = r.EDY2R[j]; g.EDCoverR[j] = r.EDCoverR[j];
                }
                RecShape[i] = g;
            }
            CircleShapeNumber = _doc.CircleShapeNumber;
            for (int i = 1; i <= CircleShapeNumber; i++)
            {
                CircleShapes c = _doc.CircleShape[i];
                CircleShapesG g = new CircleShapesG { Diameter = c.Diameter, CenterX = c.CenterX, CenterY = c.CenterY, CoverR = c.CoverR, HasReinforcment = c.HasReinforcment, ApplyedToCircleBars = c.ApplyedToCircleBars, Scale = 1f };
                Array.Copy(c.PointXR, g.PointXR, Math.Min(c.PointXR.Length, g.PointXR.Length));
                Array.Copy(c.PointYR, g.PointYR, Math.Min(c.PointYR.Length, g.PointYR.Length));
                CircleShape[i] = g;
            }
            CircleBarsNumber = _doc.CircleBarsNumber;
            // Circles of bars are shared by reference rather than copied.
            for (int i = 1; i <= CircleBarsNumber; i++) CircleLineBar[i] = _doc.CircleLineBar[i];
            TeeShapeNumber = _doc.TeeShapeNumber;
            for (int i = 1; i <= TeeShapeNumber; i++)
            {
                TeeShapes t = _doc.TeeShape[i];
                TeeShapesG g = new TeeShapesG
                {
                    HasReinforcment = t.HasReinforcment, CenterX = t.CenterX, CenterY = t.CenterY, Height = t.Height, WebThickness = t.WebThickness,
                    FlangWidth = t.FlangWidth, FlangThickness = t.FlangThickness, ED1CoverR = t.ED1CoverR, ED2CoverR = t.ED2CoverR, ED3CoverR = t.ED3CoverR,
                    ED4CoverR = t.ED4CoverR, ED1cCoverR = t.ED1cCoverR, ED2cCoverR = t.ED2cCoverR, ED3cCoverR = t.ED3cCoverR, ED4cCoverR = t.ED4cCoverR, Scale = 1f
                };
                // Copies indices 0 to 3 of the tie links.
                Array.Copy(t.ApplyedToRecBars, g.ApplyedToRecBars, 4);
                Array.Copy(t.PointXReal, g.PointXReal, 9);
                Array.Copy(t.PointYReal, g.PointYReal, 9);
                TeeShape[i] = g;
            }
            FlangedWallShapeNumber = _doc.FlangedWallShapeNumber;
            for (int i = 1; i <= FlangedWallShapeNumber; i++)
            {
                FlangedWalls f = _doc.FlangedWallShape[i];
                FlangedWallsG g = new FlangedWallsG
                {
                    HasReinforcment = f.HasReinforcment, CenterX = f.CenterX, CenterY = f.CenterY, Length = f.Length, StemWidth = f.StemWidth,
                    LeftFlangWidth = f.LeftFlangWidth, LeftFlangLength = f.LeftFlangLength, RightFlangWidth = f.RightFlangWidth, RightFlangLength = f.RightFlangLength,
                    LeftFlangEccen = f.LeftFlangEccen, RightFlangEccen = f.RightFlangEccen,
                    ED1CoverR = f.ED1CoverR, ED2CoverR = f.ED2CoverR, ED3CoverR = f.ED3CoverR, ED4CoverR = f.ED4CoverR,
                    ED1LCoverR = f.ED1LCoverR, ED2LCoverR = f.ED2LCoverR, ED3LCoverR = f.ED3LCoverR, ED4LCoverR = f.ED4LCoverR,
                    ED1RCoverR = f.ED1RCoverR, ED2RCoverR = f.ED2RCoverR, ED3RCoverR = f.ED3RCoverR, ED4RCoverR = f.ED4RCoverR, Scale = 1f
                };
                Array.Copy(f.ApplyedToRecBars, g.ApplyedToRecBars, 4);
                Array.Copy(f.PointXReal, g.PointXReal, 13);
                Array.Copy(f.PointYReal, g.PointYReal, 13);
                FlangedWallShape[i] = g;
            }
            // The profile array is shared with the working geometry, not copied.
            ProfileShape = _doc.ProfileShape;
            ProfileShapeNumber = _doc.ProfileShapeNumber;
        }

        /// <summary>
        /// Writes the drawing caches back into the working geometry, the reverse of FillCaches. A
        /// record keeps the materials it had; a new one takes the default materials.
        /// </summary>
        private void FillDocument()
        {
            _doc.BarsNumber = BarsNumber;
            for (int i = 1; i <= BarsNumber; i++)
            {
                BarsG g = Bar[i];
                // An existing record is reused so fields not held in the cache, such as its
                // material, survive; a new one gets the default steel.
                Bars b = _doc.Bar[i] ?? new Bars { Material = Globals.DefaultSteelMaterialID };
                b.XR = g.XR; b.YR = g.YR; b.DR = g.DR; b.Type = g.Type; b.InLine = g.InLine; b.InED = g.InED; b.InREC = g.InREC; b.InCircle = g.InCircle; b.Corner = g.Corner;
                _doc.Bar[i] = b;
            }
            _doc.LineBarsNumber = LineBarsNumber;
            for (int i = 1; i <= LineBarsNumber; i++)
            {
                LineBarsG g = LineBar[i];
                LineBars l = _doc.LineBar[i] ?? new LineBars { Material = Globals.DefaultSteelMaterialID };
                l.X1R = g.X1R; l.Y1R = g.Y1R; l.X2R = g.X2R; l.Y2R = g.Y2R; l.DR = g.DR; l.Distance = g.Distance; l.BarsNumbers = g.BarsNumbers;
                _doc.LineBar[i] = l;
            }
            _doc.ClipsNumber = ClipsNumber;
            for (int i = 1; i <= ClipsNumber; i++)
            {
                ClipsG g = Clip[i];
                // Clips are always written as new records.
                _doc.Clip[i] = new Clips { X1R = g.X1R, Y1R = g.Y1R, X2R = g.X2R, Y2R = g.Y2R, DR = g.DR, DR1 = g.DR1, DR2 = g.DR2, Type = g.Type };
            }
            _doc.RecBarsNumber = RecBarsNumber;
            for (int i = 1; i <= RecBarsNumber; i++)
            {
                MultiLineBarsG g = RecLineBar[i];
                RecLineBars r = _doc.RecLineBar[i] ?? new RecLineBars { Material = Globals.DefaultSteelMaterial2ID };
                // Sizes go back as int via Convert.ToInt32, which rounds halves to even: 12.5
                // becomes 12.
                r.Width = g.Width; r.Height = g.Height; r.CenterX = g.CenterX; r.CenterY = g.CenterY; r.TIEDR = Convert.ToInt32(g.TIEDR);
                r.InRecShape = g.InRecShape; r.InFlangedWallShape = g.InFlangedWallShape; r.InTeeShape = g.InTeeShape;
                for (int j = 1; j <= 4; j++)
                {
                    r.EDX1R[j] = g.EDX1R[j]; r.EDY1R[j] = g.EDY1R[j]; r.EDX2R[j] = g.EDX2R[j]; r.EDY2R[j] = g.EDY2R[j];
                    r.EDBarsNumbers[j] = g.EDBarsNumbers[j]; r.EDDR[j] = Convert.ToInt32(g.EDDR[j]); r.EDDistance[j] = g.EDDistance[j]; r.CORDR[j] = Convert.ToInt32(g.CORDR[j]);
                }
                _doc.RecLineBar[i] = r;
            }
            _doc.RecShapeNumber = RecShapeNumber;
            for (int i = 1; i <= RecShapeNumber; i++)
            {
                RecShapesG g = RecShape[i];
                RecShapes r = _doc.RecShape[i] ?? new RecShapes { ConcreteMaterial = Globals.DefaultConcreteMaterialID, SteelMaterial = Globals.DefaultSteelMaterialID, SteelMaterial2 = Globals.DefaultSteelMaterial2ID };
                r.Width = g.Width; r.Height = g.Height; r.CenterX = g.CenterX; r.CenterY = g.CenterY; r.HasReinforcment = g.HasReinforcment; r.ApplyedToRecBars = g.ApplyedToRecBars;
                for (int j = 1; j <= 4; j++)
                {
                    r.EDX1R[j] = g.EDX1R[j]; r.EDY1R[j] = g.EDY1R[j]; r.EDX2R[j] = g.EDX2R[j]; r.EDY2R[j] = g.EDY2R[j]; r.EDCoverR[j] = g.EDCoverR[j];
                }
                _doc.RecShape[i] = r;
            }
            _doc.CircleShapeNumber = CircleShapeNumber;
            for (int i = 1; i <= CircleShapeNumber; i++)
            {
                CircleShapesG g = CircleShape[i];
                CircleShapes c = _doc.CircleShape[i] ?? new CircleShapes { ConcreteMaterial = Globals.DefaultConcreteMaterialID, SteelMaterial = Globals.DefaultSteelMaterialID, SteelMaterial2 = Globals.DefaultSteelMaterial2ID };
                c.Diameter = g.Diameter; c.CenterX = g.CenterX; c.CenterY = g.CenterY; c.CoverR = g.CoverR; c.HasReinforcment = g.HasReinforcment; c.ApplyedToCircleBars = g.ApplyedToCircleBars;
                Array.Copy(g.PointXR, c.PointXR, Math.Min(c.PointXR.Length, g.PointXR.Length));
                Array.Copy(g.PointYR, c.PointYR, Math.Min(c.PointYR.Length, g.PointYR.Length));
                _doc.CircleShape[i] = c;
            }
            _doc.CircleBarsNumber = CircleBarsNumber;
            for (int i = 1; i <= CircleBarsNumber; i++) _doc.CircleLineBar[i] = CircleLineBar[i];
            _doc.TeeShapeNumber = TeeShapeNumber;
            for (int i = 1; i <= TeeShapeNumber; i++)
            {
                TeeShapesG g = TeeShape[i];
                TeeShapes t = _doc.TeeShape[i] ?? new TeeShapes { ConcreteMaterial = Globals.DefaultConcreteMaterialID, SteelMaterial = Globals.DefaultSteelMaterialID, SteelMaterial2 = Globals.DefaultSteelMaterial2ID };
                t.HasReinforcment = g.HasReinforcment; t.CenterX = g.CenterX; t.CenterY = g.CenterY; t.Height = g.Height; t.WebThickness = g.WebThickness;
                t.FlangWidth = g.FlangWidth; t.FlangThickness = g.FlangThickness; t.ED1CoverR = g.ED1CoverR; t.ED2CoverR = g.ED2CoverR; t.ED3CoverR = g.ED3CoverR;
                t.ED4CoverR = g.ED4CoverR; t.ED1cCoverR = g.ED1cCoverR; t.ED2cCoverR = g.ED2cCoverR; t.ED3cCoverR = g.ED3cCoverR; t.ED4cCoverR = g.ED4cCoverR;
                Array.Copy(g.ApplyedToRecBars, t.ApplyedToRecBars, 4);
                Array.Copy(g.PointXReal, t.PointXReal, 9);
                Array.Copy(g.PointYReal, t.PointYReal, 9);
                _doc.TeeShape[i] = t;
            }
            _doc.FlangedWallShapeNumber = FlangedWallShapeNumber;
            for (int i = 1; i <= FlangedWallShapeNumber; i++)
            {
                FlangedWallsG g = FlangedWallShape[i];
                FlangedWalls f = _doc.FlangedWallShape[i] ?? new FlangedWalls { ConcreteMaterial = Globals.DefaultConcreteMaterialID, SteelMaterial = Globals.DefaultSteelMaterialID, SteelMaterial2 = Globals.DefaultSteelMaterial2ID };
                f.HasReinforcment = g.HasReinforcment; f.CenterX = g.CenterX; f.CenterY = g.CenterY; f.Length = g.Length; f.StemWidth = g.StemWidth;
                f.LeftFlangWidth = g.LeftFlangWidth; f.LeftFlangLength = g.LeftFlangLength; f.RightFlangWidth = g.RightFlangWidth; f.RightFlangLength = g.RightFlangLength;
                f.LeftFlangEccen = g.LeftFlangEccen; f.RightFlangEccen = g.RightFlangEccen;
                f.ED1CoverR = g.ED1CoverR; f.ED2CoverR = g.ED2CoverR; f.ED3CoverR = g.ED3CoverR; f.ED4CoverR = g.ED4CoverR;
                f.ED1LCoverR = g.ED1LCoverR; f.ED2LCoverR = g.ED2LCoverR; f.ED3LCoverR = g.ED3LCoverR; f.ED4LCoverR = g.ED4LCoverR;
                f.ED1RCoverR = g.ED1RCoverR; f.ED2RCoverR = g.ED2RCoverR; f.ED3RCoverR = g.ED3RCoverR; f.ED4RCoverR = g.ED4RCoverR;
                Array.Copy(g.ApplyedToRecBars, f.ApplyedToRecBars, 4);
                Array.Copy(g.PointXReal, f.PointXReal, 13);
                Array.Copy(g.PointYReal, f.PointYReal, 13);
                _doc.FlangedWallShape[i] = f;
            }
        }

        /// <summary>
        /// Meshes the rectangular concrete shapes with a 10 × 10 grid of lines plus their outlines
        /// and the rectangular ties, as the frame design does for a section.
        /// </summary>
        private void BuildMesh()
        {
            // Each build starts from an empty mesh.
            CallMesh = new meshclass();
            int n = 0, shapes = 0;
            // At most MaxShapes rectangles are meshed; any more are left out.
            for (int i = 1; i <= RecShapeNumber && shapes < meshclass.MaxShapes; i++)
            {
                RecShapesG r = RecShape[i];
                shapes++;
                CallMesh.ShapeType[shapes] = 1;
                for (int j = 1; j <= 4; j++) { CallMesh.ShapePointX[shapes, j] = r.EDX1R[j]; CallMesh.ShapePointY[shapes, j] = r.EDY1R[j]; }
                double x0 = r.CenterX - r.Width / 2, y0 = r.CenterY - r.Height / 2;
                // k from 1 to 9 gives nine inner lines each way, so 10 x 10 cells: a 300 mm width
                // gets lines every 30 mm. The n + 2 test keeps both lines of a step within
                // MaxLines.
                for (int k = 1; k < 10 && n + 2 <= meshclass.MaxLines; k++)
                {
                    n++; CallMesh.LineX1Real[n] = x0 + r.Width * k / 10.0; CallMesh.LineY1Real[n] = y0; CallMesh.LineX2Real[n] = x0 + r.Width * k / 10.0; CallMesh.LineY2Real[n] = y0 + r.Height;
                    n++; CallMesh.LineX1Real[n] = x0; CallMesh.LineY1Real[n] = y0 + r.Height * k / 10.0; CallMesh.LineX2Real[n] = x0 + r.Width; CallMesh.LineY2Real[n] = y0 + r.Height * k / 10.0;
                }
                // The four outline edges follow, added while room remains.
                for (int j = 1; j <= 4 && n < meshclass.MaxLines; j++)
                {
                    n++; CallMesh.LineX1Real[n] = r.EDX1R[j]; CallMesh.LineY1Real[n] = r.EDY1R[j]; CallMesh.LineX2Real[n] = r.EDX2R[j]; CallMesh.LineY2Real[n] = r.EDY2R[j];
                }
            }
            int ties = 0;
            // Ties go in as tie shapes, with their edges also added as mesh lines.
            for (int i = 1; i <= RecBarsNumber && ties < meshclass.MaxShapes; i++)
            {
                MultiLineBarsG t = RecLineBar[i];
                ties++;
                CallMesh.TieType[ties] = 1;
                for (int j = 1; j <= 4; j++)
                {
                    CallMesh.TiePointX[ties, j] = t.EDX1R[j]; CallMesh.TiePointY[ties, j] = t.EDY1R[j];
                    if (n < meshclass.MaxLines) { n++; CallMesh.LineX1Real[n] = t.EDX1R[j]; CallMesh.LineY1Real[n] = t.EDY1R[j]; CallMesh.LineX2Real[n] = t.EDX2R[j]; CallMesh.LineY2Real[n] = t.EDY2R[j]; }
                }
            }
            CallMesh.AllLine = n;
            CallMesh.ShapeNumbers = shapes;
            CallMesh.TieNumbers = ties;
            // Meshing runs only when at least one rectangle was added; ties alone are not meshed.
            if (shapes > 0) CallMesh.DoMeshPlease();
        }

        /// <summary>
        /// Intersection of the segment (x1, y1)-(x2, y2) with (x3, y3)-(x4, y4): INTERSECTION is 1
        /// and (TheX0, TheY0) the point when they cross, else INTERSECTION is 0.
        /// </summary>
        public void checkintersection(double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4)
        {
            INTERSECTION = 0;
            // Cross product of the two directions; near zero means parallel or collinear, reported
            // as no crossing.
            double d = (x2 - x1) * (y4 - y3) - (y2 - y1) * (x4 - x3);
            if (Math.Abs(d) < 1e-12) return;
            // t and u are the positions along each segment. For (0,0)-(2,0) and (1,-1)-(1,1): d 4,
            // t 0.5, u 0.5, crossing at (1,0).
            double t = ((x3 - x1) * (y4 - y3) - (y3 - y1) * (x4 - x3)) / d;
            double u = ((x3 - x1) * (y2 - y1) - (y3 - y1) * (x2 - x1)) / d;
            // The small tolerance lets segments that only touch at an end count as crossing.
            if (t < -1e-9 || t > 1 + 1e-9 || u < -1e-9 || u > 1 + 1e-9) return;
            TheX0 = x1 + t * (x2 - x1);
            TheY0 = y1 + t * (y2 - y1);
            INTERSECTION = 1;
        }

        /// <summary>Angle in degrees of the line from (x1, y1) to (x2, y2), screen y down.</summary>
        public double Angulo(double x1, double y1, double x2, double y2)
        {
            // dy is negated because screen y grows downward: a screen step from (0,0) to (10,-10)
            // gives 45 degrees. Results run from -180 to 180.
            return Math.Atan2(-(y2 - y1), x2 - x1) * 180.0 / Math.PI;
        }
    }
}
