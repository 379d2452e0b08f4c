/*
 * Arranges the stair designer window, fits the 2D section to its canvas, sends redraws to the
 * right diagram painter, and sets the form's Arabic or Russian captions. Drawing code shares the
 * view state Zoom2d, startX2d and startY2d, and the section state AllL, AllZ, MinZ, SpanLength2d
 * and Myglobals.PointZTemp: FitSectionView sets the view state from the section and the canvas
 * size, and painters map heights to the screen as startY2d minus height times Zoom2d. A snapshot
 * of the last usable section can stand in for an empty one; a BorrowSectionGeometry that returns
 * true must be followed by ReturnSectionGeometry. Recorded bar segments in screen pixels support
 * picking a bar near a point, and small helpers add AutoCAD text and gather polyline points.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using DialogResult = System.Windows.Forms.DialogResult;
using ETABSv1;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;
using Tao.OpenGl;

namespace MIBEZO
{
    public partial class StairForm : Form
    {
        private void LayoutStairWorkspace()
        {
            // A nested call made while a layout is in progress returns at once, and nothing is
            // placed until both core group boxes exist.
            if (_layoutBusy || groupBox1 == null || groupBox2 == null) return;
            _layoutBusy = true;
            try
            {
                const int margin = 8;
                // Everything starts 8 px below the top toolstrip, so with toolStrip1.Bottom at 25
                // the first row sits at y 33.
                int top = (toolStrip1 != null ? toolStrip1.Bottom : 0) + margin;
                int left = margin;
                const int leftW = 300;
                int totalW = ClientSize.Width;
                int totalH = ClientSize.Height;

                /* گروه‌های قدیمی ریبون؛
                   اگر هنوز دیده شوند همین‌جا پنهان می‌شوند و روی دیاگرام ننشینند. */
                if (groupBox2 != null) groupBox2.Visible = false;
                if (groupBox4 != null) groupBox4.Visible = false;

                // The property host is a fixed 300 px left column that fills the height down to
                // the bottom margin, and is never shorter than 160 px.
                if (_stairPropHost != null)
                    _stairPropHost.SetBounds(left, top, leftW, Math.Max(160, totalH - top - margin));

                // The middle column starts 8 px right of the left column, at x 316, and takes the
                // rest of the width less 8 px, never under 240; a client width of 1200 gives a
                // width of 876.
                int midX = left + leftW + 8;
                int midW = Math.Max(240, totalW - midX - 8);

                if (toolStrip4 != null)
                {
                    int th = toolStrip4.Height;
                    toolStrip4.SetBounds(midX, top, midW, th);
                }

                // The middle column stacks toolStrip4, groupBox7 and the diagram box from top to
                // bottom with 4 px gaps, and each falls back to the previous y when a control is
                // absent.
                int yAfterStrip = (toolStrip4 != null ? toolStrip4.Bottom : top) + 4;
                int gh = groupBox7 != null ? groupBox7.Height : 40;
                if (groupBox7 != null)
                    groupBox7.SetBounds(midX, yAfterStrip, midW, gh);

                int diagTop = (groupBox7 != null ? groupBox7.Bottom : yAfterStrip) + 4;
                // The diagram box takes all remaining height down to the bottom margin, with a
                // minimum of 120 px.
                int diagH = Math.Max(120, totalH - diagTop - margin);
                groupBox1.SetBounds(midX, diagTop, midW, diagH);

                // The canvas is inset inside groupBox1 by 8 px at the sides and bottom and 18 px
                // at the top to clear the caption, and it stays at least 40 by 40.
                pictureBox1.SetBounds(margin, 18,
                    Math.Max(40, groupBox1.ClientSize.Width - margin * 2),
                    Math.Max(40, groupBox1.ClientSize.Height - 18 - margin));
                // The OpenGL surface is given exactly the 2D canvas rectangle, so both views
                // occupy the same area.
                if (_pictureBoxGl != null)
                {
                    _pictureBoxGl.Location = pictureBox1.Location;
                    _pictureBoxGl.Size = pictureBox1.Size;
                }
            }
            finally
            {
                // Reset in finally so an exception during placement does not leave the flag set,
                // which would make every later layout call return early.
                _layoutBusy = false;
            }
        }

        /// <summary>
        /// Fixed 100-by-5 buffers; any index past these bounds throws.
        /// </summary>
        private float[,] ShapePointX = new float[100, 5];
        private float[,] ShapePointY = new float[100, 5];

        private float[,] recMomentUpSuX = new float[100, 5];
        private float[,] recMomentUpSuY = new float[100, 5];
        private float[,] recMomentDnSuX = new float[100, 5];
        private float[,] recMomentDnSuY = new float[100, 5];
        private float[,] recMomentUpSpX = new float[100, 5];
        private float[,] recMomentUpSpY = new float[100, 5];
        private float[,] recMomentDnSpX = new float[100, 5];
        private float[,] recMomentDnSpY = new float[100, 5];

        /// <summary>
        /// Field initializers run before the constructor body, so this lookup happens before
        /// InitializeComponent.
        /// </summary>
        private System.Windows.Forms.Form F = MainForm.TryGetMainForm();
        private float widthG = 550;
        private float heightG = 550;

        private void FitSectionView()
        {
            // The previous zoom and origin are left unchanged while the canvas is missing or
            // smaller than 80 px in either direction.
            if (pictureBox1 == null) return;
            float pw = pictureBox1.Width;
            float ph = pictureBox1.Height;
            if (pw < 80f || ph < 80f) return;

            // The 100 px padding leaves 50 px on each side, which matches the fixed startX2d of 50
            // below.
            float pad = 100f;
            float availW = Math.Max(40f, pw - pad);
            float availH = Math.Max(40f, ph - pad);
            double spanSum = AllL;
            float availSpan = availW;
            // It starts from whichever of horizontal span AllL and vertical rise AllZ is larger,
            // then limits the zoom so span fits the width and rise fits the height. With AllL 4,
            // AllZ 3 and a width of 500, availW is
            // 400 and Zoom2d is 100 px per unit.
            if (AllZ > spanSum)
            {
                spanSum = AllZ;
                availSpan = availH;
            }
            // When both span and rise are zero, the divisor becomes 1 so Zoom2d is finite.
            if (spanSum < 1e-6)
                spanSum = 1.0;

            Zoom2d = availSpan / spanSum;
            // Each dimension can only lower the zoom, so the section fits both ways whichever one
            // was chosen first.
            if (AllL > 1e-6) Zoom2d = Math.Min(Zoom2d, availW / AllL);
            if (AllZ > 1e-6) Zoom2d = Math.Min(Zoom2d, availH / AllZ);
            startX2d = 50f;
            // startY2d is the screen y of zero height, chosen so that the rise is centred
            // vertically: with a height of 400, AllZ 3 and Zoom2d 100 it is 350, which puts the
            // top of the rise at y 50.
            startY2d = (float)(ph - (ph - AllZ * Zoom2d) / 2.0);
        }

        int lastzoomX2d = 0, lastzoomY2d = 0, timetodo = 0;
        double lastzoomX2dR = 0, lastzoomY2dR = 0;

        int TempX = 0;
        int TempY = 0;
        double TempX12Real = 0;
        double TempY12Real = 0;

        // ---- Plan cuts: picking a bar segment by clicking near it ----
        struct LongBarSeg { public int Bar; public float X1, Y1, X2, Y2; }
        /// <summary>
        /// Screen-space bar segments written by RememberLongSeg and searched by PickLongBar.
        /// </summary>
        List<LongBarSeg> _longBarSegs = new List<LongBarSeg>();
        // -------------------------------------------------------------

        int xmove = 0;
        int ymove = 0;
        int xmove1 = 0;
        int ymove1 = 0;
        /// <summary>
        /// Bar tables hold at most 100 entries; longitudinal bars have up to 10 points each and
        /// step bars up to 4.
        /// </summary>
        int[] LongitudinalBarType = new int[100];
        double[] LongitudinalBarD = new double[100];
        int[] LongitudinalBarN = new int[100];
        int[] LongitudinalBarPoints = new int[100];

        double[,] LongitudinalBarX = new double[100, 10];
        double[,] LongitudinalBarY = new double[100, 10];

        int[] StepsBarPoints = new int[100];
        double[] StepBarD = new double[100];
        double[,] StepsBarPointX = new double[100, 4];
        double[,] StepsBarPointY = new double[100, 4];

        double[] StepBarDSh = new double[100];
        double[] StepsBarPointXSh = new double[100];
        double[] StepsBarPointYSh = new double[100];

        double[] StepsBarTopRightX = new double[100];
        double[] StepsBarTopRightY = new double[100];

        /// <summary>
        /// AutoCAD COM objects, null until they are assigned.
        /// </summary>
        AcadApplication AcadApp = null;
        AcadLine Line = null;
        AcadText Texts = null;
        AcadCircle Circle = null;
        AcadArc Arc = null;
        AcadDimAligned DimAligned = null;

        private System.ComponentModel.IContainer components = null;

        public StairForm()
        {
            InitializeComponent();
            // پنل بوم مثل MainForm: لمس می‌تواند فوکوس بگیرد و MouseWheel/Zoom به‌طور پایدار برسد.
            try
            {
                // SetStyle is protected on Control, so it is called through reflection to make
                // pictureBox1 selectable so it can take focus and receive wheel events; if the
                // call fails, the box just stays unselectable.
                typeof(Control).InvokeMember("SetStyle",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.InvokeMethod,
                    null, pictureBox1, new object[] { ControlStyles.Selectable, true });
                pictureBox1.TabStop = true;
            }
            catch {}
            // Wheel events on the form go to the canvas handler too, so zooming works whichever
            // control has focus.
            this.MouseWheel += pictureBox1_MouseWheel;
            this.Resize += StairForm_Resize;
        }

        private void StairForm_Load(object sender, EventArgs e)
        {
            // Selecting index 4 requires comboBox1 to hold at least five items, or the assignment
            // throws.
            comboBox1.SelectedIndex = 4;
            SelectedJaez = Stair.SelectedforProp;
            // ItIsLoaded stays 0 while loadData runs, so the resize and host-layout paths skip
            // their redraws until the data is in place.
            ItIsLoaded = 0;
            loadData();
            ItIsLoaded = 1;
            EnsureGl3dUi();
            ApplyGl3dButtonText();


            // TheLanguage 1 selects Arabic and 2 selects Russian; any other value keeps the
            // designer captions.
            if (Myglobals.TheLanguage == 1)//Arabic
            {
                this.Text = "مصمم الدرج";
                label1.Text = "ارتفاع الدرج";
                label2.Text = "عدد الدرجات";
                label3.Text = "ارتفاع الدرجة";
                label4.Text = "عرض الدرجة";
                
                label5.Text = "سماكة الدرج";

                label6.Text = "عرض الدرج";
                label7.Text = "مقطع الدرج";

                groupBox2.Text = "بيانات الدرج";

                groupBox3.Text = "نقاط الدرج";

                
                groupBox7.Text = "حالة الحمل/تركيبة الحمل";
                radioButton10.Text = "حالة";
                radioButton11.Text = "تركيبة";


                groupBox4.Text = "التسليح";

                groupBox5.Text = "تسليح الدرجات";
                groupBox6.Text = "قضبان عرضية";

                groupBox8.Text = "كانات";
                groupBox9.Text = "قضبان عرضية";
                groupBox10.Text = "قضبان علوية";
                groupBox11.Text = "قضبان سفلية";

                button1.Text = "حساب";
                button2.Text = "تعيين";

                toolStripButton2.Text = "الشكل";
                toolStripButton1.Text = "الأحمال";
                toolStripButton27.Text = "العزم M3";
                toolStripButton31.Text = "ردود الأفعال";
                toolStripButton4.Text = "قيم التسليح";
                toolStripButton30.Text = "القص V2";
                toolStripButton22.Text = "القوة المحورية P";
                toolStripButton29.Text = "القص V3";
                toolStripButton28.Text = "العزم M2";
                toolStripButton26.Text = "الالتواء";

                toolStripButton5.Text = "رسم سريع في AutoCAD";

                toolStripButton10.Text = "تفضيلات";
            }
            if (Myglobals.TheLanguage == 2)//Russia
            {
                this.Text = "Проектирование лестниц";
                label1.Text = "Высота лестницы";
                label2.Text = "Число ступеней";
                label3.Text = "Высота ступени";
                label4.Text = "Ширина ступени";

                label5.Text = "Толщина лестницы";

                label6.Text = "Ширина лестницы";
                label7.Text = "Сечение лестницы";

                groupBox2.Text = "Данные лестницы";

                groupBox3.Text = "Точки лестницы";

                groupBox7.Text = "Случай нагрузки/Комбинация";
                radioButton10.Text = "Случай";
                radioButton11.Text = "Комбинация";

                
                groupBox4.Text = "Армирование";

                groupBox5.Text = "Армирование ступеней";
                groupBox6.Text = "Поперечные стержни";

                groupBox8.Text = "Хомуты";
                groupBox9.Text = "Поперечные стержни";
                groupBox10.Text = "Верхние стержни";
                groupBox11.Text = "Нижние стержни";

                button1.Text = "Рассчитать";
                button2.Text = "Задать";

                toolStripButton2.Text = "Форма";
                toolStripButton1.Text = "Нагрузки";
                toolStripButton27.Text = "Момент M3";
                toolStripButton31.Text = "Реакции";
                toolStripButton4.Text = "Значения армирования";
                toolStripButton30.Text = "Сдвиг V2";
                toolStripButton22.Text = "Осевая сила P";
                toolStripButton29.Text = "Сдвиг V3";
                toolStripButton28.Text = "Момент M2";
                toolStripButton26.Text = "Кручение";

                toolStripButton5.Text = "Быстрый чертёж в AutoCAD";
                toolStripButton10.Text = "Настройки";
            }
            // Icons and the 3D button caption are applied after the language block, so the block's
            // captions cannot overwrite them.
            ApplyDiagramButtonIcons();
            ApplyGl3dButtonText();
            EnsureStairPropertyGrid();
            // Layout runs last, once the property grid host exists, so that host also gets its
            // bounds.
            LayoutStairWorkspace();
        }

        /// <summary>
        /// Called when the form is hosted inside another window: it forces the Normal state and
        /// re-lays out the controls, and after loading in 2D mode it refits the shape view and
        /// redraws. Any exception is swallowed.
        /// </summary>
        public void ApplyEmbeddedHostLayout()
        {
            if (this.IsDisposed) return;
            try
            {
                this.WindowState = FormWindowState.Normal;
                LayoutStairWorkspace();
                if (ItIsLoaded == 1 && !_gl3dActive)
                {
                    if (AnyDiagram == 0)
                    {
                        try { FitSectionView(); } catch { }
                    }
                    RedrawCurrentDiagram();
                }
            }
            catch { }
        }

        public void HandleExternalMouseWheel(MouseEventArgs e)
        {
            // Forwards the event with this form as sender, so the zoom handler runs as if the
            // wheel event came from the form itself.
            pictureBox1_MouseWheel(this, e);
        }

        private void RedrawCurrentDiagram()
        {
            // Painting is skipped for a canvas under 40 px; AnyDiagram 0 draws the shape, 1 to 8
            // the internal force diagrams, 9 reactions, 10 loads, 86 reinforcement, and any other
            // value draws nothing.
            if (pictureBox1 == null || pictureBox1.Width < 40 || pictureBox1.Height < 40) return;
            if (AnyDiagram == 0)
                DrawDiagram();
            else if (AnyDiagram > 0 && AnyDiagram < 9)
                DrawDiagramStress();
            else if (AnyDiagram == 9)
                DrawDiagramReactions();
            else if (AnyDiagram == 10)
                DrawDiagramLoads();
            else if (AnyDiagram == 86)
                DrawDiagramReinforcement();
        }

        private void StairForm_Resize(object sender, EventArgs e)
        {
            LayoutStairWorkspace();
            if (ItIsLoaded != 1) return;
            /* در مسیر OpenGL 3D اندازهٔ بوم اینجا تنظیم نمی‌شود. */
            if (_gl3dActive) return;
            // Redraws only when the canvas size really changed, so a resize that the minimum sizes
            // absorb costs nothing.
            if (pictureBox1.Size == _lastDiagramSize) return;
            _lastDiagramSize = pictureBox1.Size;
            if (AnyDiagram == 0)
            {
                try { FitSectionView(); }
                catch { /* اندازهٔ بوم ممکن است لحظه‌ای ناقص باشد */ }
            }
            RedrawCurrentDiagram();
        }

        /// <summary>
        /// Snapshot the current section geometry.
        /// </summary>
        void RememberSectionGeometry()
        {
            // A snapshot is taken only for at least two points and a span array that covers them;
            // points are 1-based, hence the n + 1 length.
            int n = Myglobals.PointNumbersTemp;
            if (n >= 2 && Myglobals.PointZTemp != null && SpanLength2d != null && SpanLength2d.Length >= n)
            {
                _secN = n;
                // Existing arrays are reused when they are large enough, and values are copied in,
                // so later edits to the live arrays leave the snapshot as it was.
                if (_secZ == null || _secZ.Length < n + 1) _secZ = new double[n + 1];
                for (int i = 1; i <= n; i++) _secZ[i] = Myglobals.PointZTemp[i];
                if (_secSpan == null || _secSpan.Length < SpanLength2d.Length) _secSpan = new double[SpanLength2d.Length];
                Array.Copy(SpanLength2d, _secSpan, SpanLength2d.Length);
                _secMinZ = MinZ;
                _secAllZ = AllZ;
                _secAllL = AllL;
                double th;
                // Thickness is kept only when textBox5 parses to a value between 0.001 and 5;
                // otherwise the previous value stays.
                if (double.TryParse(textBox5.Text, out th) && th > 0.001 && th < 5.0) _secThick = th;
            }
        }

        // Fall back to the last section geometry when the current one is empty.
        bool BorrowSectionGeometry()
        {
            // The current geometry is unusable with fewer than two points, no heights, or a span
            // array shorter than the point count.
            if (Myglobals.PointNumbersTemp < 2 || Myglobals.PointZTemp == null
                || SpanLength2d == null || SpanLength2d.Length < Myglobals.PointNumbersTemp)
            {
                if (_secN >= 2 && _secZ != null && _secSpan != null)
                {
                    // The live references are parked in the _borrow fields so
                    // ReturnSectionGeometry can put them back; calling it after a false result
                    // would restore whatever these fields held before.
                    _borrowN = Myglobals.PointNumbersTemp;
                    _borrowZ = Myglobals.PointZTemp;
                    _borrowSpan = SpanLength2d;
                    _borrowMinZ = MinZ;
                    _borrowAllZ = AllZ;
                    _borrowAllL = AllL;
                    Myglobals.PointNumbersTemp = _secN;
                    // PointZTemp now refers to the snapshot array itself, so any write made during
                    // the borrow changes the snapshot.
                    Myglobals.PointZTemp = _secZ;
                    SpanLength2d = _secSpan;
                    MinZ = _secMinZ;
                    AllZ = _secAllZ;
                    AllL = _secAllL;
                    return true;
                }
                return false;
            }
            // With usable geometry the snapshot is refreshed and nothing is swapped.
            RememberSectionGeometry();
            return false;
        }

        /// <summary>
        /// Puts back the live section state saved by a BorrowSectionGeometry call that returned
        /// true.
        /// </summary>
        void ReturnSectionGeometry()
        {
            Myglobals.PointNumbersTemp = _borrowN;
            Myglobals.PointZTemp = _borrowZ;
            SpanLength2d = _borrowSpan;
            MinZ = _borrowMinZ;
            AllZ = _borrowAllZ;
            AllL = _borrowAllL;
        }

        /// <summary>
        /// Draws the underside of the stair slab as the profile shifted down by thick, plus
        /// vertical edges at both ends.
        /// </summary>
        void DrawSectionWaist(System.Drawing.Graphics g, System.Drawing.Pen pen, double thick)
        {
            int n = Myglobals.PointNumbersTemp;
            if (g == null || pen == null || n < 2 || SpanLength2d == null) return;
            if (Zoom2d < 1e-6) return;
            /* No Z array → nothing to draw. */
            if (Myglobals.PointZTemp == null) return;
            // A negative, NaN or infinite thickness becomes 0, which draws the waist on top of the
            // profile.
            if (thick < 0d || double.IsNaN(thick) || double.IsInfinity(thick)) thick = 0d;

            // Compress the profile into one polyline going up the gradient.
            // Coalescing repeated points makes the waist stroke continuous instead of
            // leaving small kinks where a segment splits in two.
            const double eps = 1e-9;
            // px and py are 1-based, and count is the number of points kept so far.
            int count = 0;
            double[] px = new double[n + 1];
            double[] py = new double[n + 1];
            double dist = 0d;
            // Walks each segment from point i to i + 1, adding up horizontal distance, and stops
            // early if SpanLength2d is shorter than expected.
            for (int i = 1; i < n; i++)
            {
                if (i >= SpanLength2d.Length) break;
                double z0 = Myglobals.PointZTemp[i] - MinZ;
                double z1 = Myglobals.PointZTemp[i + 1] - MinZ;
                double dist0 = dist;
                dist = dist + SpanLength2d[i];
                double dist1 = dist;
                // The first kept point is the start of the profile at distance 0.
                if (count == 0) { count = 1; px[1] = dist0; py[1] = z0; }
                // A segment whose end coincides with the last kept point, such as a zero span with
                // no height change, adds no point.
                if (Math.Abs(dist1 - px[count]) < eps && Math.Abs(z1 - py[count]) < eps) continue;
                count++;
                px[count] = dist1;
                py[count] = z1;
            }
            // Fewer than two distinct points leave nothing to draw.
            if (count < 2) return;

            // Waist polyline: each point offset by thick
            for (int i = 1; i < count; i++)
            {
                // x is startX2d plus distance times Zoom2d; y subtracts height minus thick, so
                // with thick 0.15 and Zoom2d 100 the waist sits 15 px below the profile.
                float x0 = (float)(startX2d + px[i] * Zoom2d);
                float y0 = (float)(startY2d - (py[i] - thick) * Zoom2d);
                float x1 = (float)(startX2d + px[i + 1] * Zoom2d);
                float y1 = (float)(startY2d - (py[i + 1] - thick) * Zoom2d);
                g.DrawLine(pen, x0, y0, x1, y1);
            }
            // Left closing edge: first point → vertical at first span
            float Sw_SX1 = (float)(startX2d + px[1] * Zoom2d);
            float Sw_SY1 = (float)(startY2d - py[1] * Zoom2d);
            // Each closing edge joins a profile end to the matching waist end.
            float Sw_I   = (float)(startY2d - (py[1] - thick) * Zoom2d);
            g.DrawLine(pen, Sw_SX1, Sw_SY1, Sw_SX1, Sw_I);
            // Right closing edge: last point → vertical
            float Sw_EX1 = (float)(startX2d + px[count] * Zoom2d);
            float Sw_EY1 = (float)(startY2d - py[count] * Zoom2d);
            float Sw_I2  = (float)(startY2d - (py[count] - thick) * Zoom2d);
            g.DrawLine(pen, Sw_EX1, Sw_EY1, Sw_EX1, Sw_I2);
        }

        // ---- plan-cut bar picking ------------------------------------------
        void RememberLongSeg(int bar, float x1, float y1, float x2, float y2)
        {
            // Coordinates are the screen positions the bar was drawn at, so later picks compare
            // against pixels.
            _longBarSegs.Add(new LongBarSeg { Bar = bar, X1 = x1, Y1 = y1, X2 = x2, Y2 = y2 });
        }

        /// <summary>
        /// Returns the pixel distance from a point to the closest point of a segment. With segment
        /// (0,0)-(10,0), point (5,3) projects to t 0.5 and gives 3, while point (15,4) is clamped
        /// to t 1 and gives about 6.4. For a segment of squared length 1 or less, t stays 0 and the
        /// distance is taken to the first end.
        /// </summary>
        static double DistToSeg(float px, float py, float x1, float y1, float x2, float y2)
        {
            float vx = x2 - x1, vy = y2 - y1;
            float len2 = vx * vx + vy * vy;
            float t = 0f;
            if (len2 > 1f)
            {
                t = ((px - x1) * vx + (py - y1) * vy) / len2;
                if (t < 0f) t = 0f; else if (t > 1f) t = 1f;
            }
            float dx = px - (x1 + t * vx), dy = py - (y1 + t * vy);
            return Math.Sqrt(dx * dx + dy * dy);
        }

        int PickLongBar(int x, int y)
        {
            // Finds the bar whose segment lies closest to the point, strictly within 8 px, and
            // returns 0 when none is that close; on a tie the earlier segment wins.
            int best = 0;
            double bestD = 8.0;
            for (int i = 0; i < _longBarSegs.Count; i++)
            {
                var s = _longBarSegs[i];
                double d = DistToSeg(x, y, s.X1, s.Y1, s.X2, s.Y2);
                if (d < bestD) { bestD = d; best = s.Bar; }
            }
            return best;
        }

        void DrawSpecOnBar(System.Drawing.Graphics g, System.Drawing.Font font, System.Drawing.Brush brush,
            float x1, float y1, float x2, float y2, string spec)
        {
            // Always render reinforcement "UP" — never upside-down text.
            const double Deg = 180d / Math.PI;
            // The angle is folded into -90 to 90 degrees, so a segment drawn right to left at 180
            // degrees gets horizontal text.
            float a = (float)(Math.Atan2(y2 - y1, x2 - x1) * Deg);
            if (a > 90f) a -= 180f;
            else if (a < -90f) a += 180f;
            var size = g.MeasureString(spec, font);
            float cx = (x1 + x2) / 2f, cy = (y1 + y2) / 2f;
            // Saving and restoring the graphics state stops the translate and rotate from
            // affecting later drawing.
            var state = g.Save();
            g.TranslateTransform(cx, cy);
            g.RotateTransform(a);
            // The text is centred on the segment midpoint and sits 4 px above the line in the
            // rotated frame.
            g.DrawString(spec, font, brush, -size.Width / 2f, -(size.Height + 4f));
            g.Restore(state);
        }
        // ---- cad helpers ---------------------------------------------------
        static void AddCadLabel(object modelSpace, string text, double x, double y, double height, string layer)
        {
            // Empty text or a height below 0.0001 adds nothing.
            if (string.IsNullOrEmpty(text) || height < 0.0001) return;
            try
            {
                // Model space is bound late through dynamic; the text is inserted at z 0, and any
                // COM failure is swallowed so a bad label does not stop the drawing.
                dynamic ms = modelSpace;
                dynamic t = ms.AddText(text, new double[] { x, y, 0.0 }, height);
                t.Layer = layer;
                t.color = AcColor.acWhite;
            }
            catch {}
        }

        static void AddCadPt(List<double> xy, double x, double y)
        {
            // Points are stored as flat x, y pairs, and a point within 1e-5 of the last one is
            // skipped, so adding (2,3) twice stores it once.
            int n = xy.Count;
            if (n >= 2 && Math.Abs(xy[n - 2] - x) < 1e-5 && Math.Abs(xy[n - 1] - y) < 1e-5) return;
            xy.Add(x); xy.Add(y);
        }

        /// <summary><c>true</c> = موازی، <c>false</c> = پرسپکتیو (Perspective).</summary>
        private bool _glOrthographic = true;
    }
}
