/*
 * Tests the views against a running program, and tests the camera and tessellation code directly.
 * RunningProgram starts Program.Main once on its own STA thread, waits for the main window and
 * dismisses the startup trial notice. On disposal it empties the model and closes the window.
 * ViewsTests shares that one instance through xUnit's class fixture and touches controls only
 * through OnUi on the program's thread. CameraAndTessellatorTests start no program: they set
 * Camara's static fields, build the matrices, read them back from OpenGL, and check
 * PlanarTessellator's triangles by signed area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.GeometryCore;
using Tao.OpenGl;
using Xunit;

namespace MIBEZO.Tests
{
    /// <summary>The program started once (Program.Main on its own UI thread) for the view tests.</summary>
    public sealed class RunningProgram : IDisposable
    {
        /// <summary>
        /// The thread running Program.Main. Tests check IsAlive on it to see that the program is
        /// still up.
        /// </summary>
        public readonly Thread Ui;
        public readonly MainForm Main;
        /// <summary>
        /// Holds any exception that escaped Program.Main. Tests assert it is still null.
        /// </summary>
        public Exception Failure;

        public RunningProgram()
        {
            // A fresh data folder is prepared before the program starts, so the program starts on
            // it.
            TestEnvironment.FreshAppData();
            // Program is looked up by name and Main is found whatever its visibility.
            MethodInfo main = typeof(MainForm).Assembly.GetType("MIBEZO.Program")
                .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            Ui = new Thread(() =>
            {
                // Main gets an empty argument list. Catching here keeps an escaping exception from
                // ending the test process and keeps it readable through Failure.
                try { main.Invoke(null, new object[] { new string[0] }); }
                catch (Exception ex) { Failure = ex; }
            });
            // Windows Forms needs a single-threaded apartment on its UI thread.
            Ui.SetApartmentState(ApartmentState.STA);
            // A background thread, so a UI thread that never ends does not keep the test process
            // alive.
            Ui.IsBackground = true;
            Ui.Start();
            // Waits until the main form exists, is not disposed, has a handle and is shown. If
            // that never happens within the wait, Main stays null, and ViewsTests' constructor
            // fails on it.
            Main = WaitFor(() =>
            {
                MainForm mf = MainForm.TryGetMainForm();
                return mf != null && !mf.IsDisposed && mf.IsHandleCreated && mf.Visible ? mf : null;
            });
            // Posted to the UI thread and run there once the message loop takes it.
            Main?.BeginInvoke(new Action(TestEnvironment.KeepAwake));
            // When no trial dialog appears, this wait runs all 300 probes, about 30 seconds, and
            // then returns null.
            Form notice = WaitFor(() => TestEnvironment.OpenFormsNow().FirstOrDefault(f => f is StartupTrialDialog));
            if (notice != null)
            {
                Button continueFree = notice.Controls.OfType<Button>().First(b => b.Text.StartsWith("Continue"));
                // The button is clicked through Invoke, so the click runs on the dialog's own
                // thread.
                notice.Invoke(new Action(continueFree.PerformClick));
            }
        }

        /// <summary>
        /// Calls the probe up to 300 times, 100 ms apart, about 30 seconds in all, and returns the
        /// first non-null result. It stops early with null once the UI thread has ended. The probe
        /// runs on the calling thread, so probes that touch controls wrap themselves in OnUi.
        /// </summary>
        public T WaitFor<T>(Func<T> probe) where T : class
        {
            for (int i = 0; i < 300 && Ui.IsAlive; i++)
            {
                T found = probe();
                if (found != null) return found;
                Thread.Sleep(100);
            }
            return null;
        }

        /// <summary>File > New on an unchanged project: an empty model, as at the program's start.</summary>
        public void NewModel()
        {
            // The changed flag is cleared before MakeNewFile, so the project counts as unchanged
            // whatever edits the last test made. The lambda returns 0 only because OnUi takes a
            // function with a result.
            OnUi(() => { Myglobals.TheFileIsChanged = 0; Main.MakeNewFile(0); return 0; });
        }

        public T OnUi<T>(Func<T> f)
        {
            return TestEnvironment.OnUi(Main, f);
        }

        public void Dispose()
        {
            // Only a program that started and is still running is reset and closed.
            if (Main != null && Ui.IsAlive)
            {
                // The tests' model edits are dropped so later tests start from an empty model.
                NewModel();
                // The assertion message carries the reason CloseWindow recorded.
                Assert.True(TestEnvironment.CloseWindow(Main, Ui), "the program did not close: " + TestEnvironment.CloseFailure);
            }
        }
    }

    /// <summary>
    /// xUnit builds one RunningProgram for all tests in this class and disposes it after the last
    /// one, so the tests share one program.
    /// </summary>
    public class ViewsTests : IClassFixture<RunningProgram>
    {
        readonly RunningProgram _p;

        public ViewsTests(RunningProgram p)
        {
            _p = p;
            Assert.NotNull(_p.Main);
            // Runs before every test, giving each test an empty model in the shared program.
            _p.NewModel();
        }

        static void Raise(Control c, string handler, MouseEventArgs e)
        {
            typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });
        }

        static float EyeLength()
        {
            // Length of the eye vector, used to measure how far a wheel notch moves the eye.
            return (float)Math.Sqrt(Camara.eyex * Camara.eyex + Camara.eyey * Camara.eyey + Camara.eyez * Camara.eyez);
        }

        [Fact]
        public void View3DAndRenderedView3DOpenFromTheViewMenuAndFollowOrbitPanAndZoom()
        {
            // View > New 3D View: the wheel zooms the classic view.
            ViewportControl classic = _p.OnUi(() => _p.Main.OpenDocumentView(ViewKind.View3D));
            Assert.Equal(ViewKind.View3D, classic.Session.Kind);
            // One notch down, delta -120, and then one notch up, +120. The zoom after the second
            // must exceed the zoom after the first.
            _p.OnUi(() => { classic.DispatchMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 50, 50, -120)); return 0; });
            double zoomOut = Myglobals.Zoom3d;
            _p.OnUi(() => { classic.DispatchMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 50, 50, 120)); return 0; });
            Assert.True(Myglobals.Zoom3d > zoomOut, "wheel-up did not zoom the 3D view in");

            // View > Rendered 3D View: the GL view opens embedded and draws frames (SwapBuffers
            // and BeginPaint/EndPaint run through the program's Mono stand-ins).
            ViewportControl vp = _p.OnUi(() => _p.Main.ActivateOrOpenView3DRendered());
            // The probe runs on the UI thread each time and returns the embedded RenderForm once
            // its handle exists.
            RenderForm rf = _p.WaitFor(() => _p.OnUi(() => vp.Controls.OfType<RenderForm>().FirstOrDefault(f => f.IsHandleCreated)));
            Assert.NotNull(rf);
            // The flag is turned into a non-null string because WaitFor accepts only reference
            // results.
            Assert.NotNull(_p.WaitFor(() => Myglobals.GLopened == 1 ? "open" : null));
            var box = (PictureBox)typeof(RenderForm).GetField("pictureBox1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(rf);
            // The picture box's centre, used as the pointer position for the wheel and drag
            // events.
            int cx = box.ClientSize.Width / 2, cy = box.ClientSize.Height / 2;

            // Camera mode (the embedded default): a wheel notch steps the eye, recentring the mouse.
            float lenBefore = EyeLength();
            _p.OnUi(() => { rf.HandleExternalMouseWheel(new MouseEventArgs(MouseButtons.None, 0, cx, cy, 120)); return 0; });

            // Manipulate mode: a middle drag pans the orbit centre and the wheel zooms toward the cursor.
            _p.OnUi(() => { rf.Controls.Find("radioManipulate", true).OfType<RadioButton>().First().Checked = true; return 0; });
            // The orbit centre is recorded before the drag. The drag then moves the pointer 40 px
            // right and 25 px down.
            float ocx = Camara.OrbitCenterX, ocy = Camara.OrbitCenterY, ocz = Camara.OrbitCenterZ;
            _p.OnUi(() =>
            {
                Raise(box, "OnMouseDown", new MouseEventArgs(MouseButtons.Middle, 1, cx, cy, 0));
                Raise(box, "OnMouseMove", new MouseEventArgs(MouseButtons.Middle, 0, cx + 40, cy + 25, 0));
                Raise(box, "OnMouseUp", new MouseEventArgs(MouseButtons.Middle, 1, cx + 40, cy + 25, 0));
                return 0;
            });
            // The summed change over all three axes must exceed 1e-3, so a pan along any axis
            // passes.
            Assert.True(Math.Abs(Camara.OrbitCenterX - ocx) + Math.Abs(Camara.OrbitCenterY - ocy) + Math.Abs(Camara.OrbitCenterZ - ocz) > 1e-3,
                "a middle drag did not pan the orbit centre");

            Myglobals.View3dGlPerspective = 1;
            float len = EyeLength();
            _p.OnUi(() => { rf.HandleExternalMouseWheel(new MouseEventArgs(MouseButtons.None, 0, cx, cy, 120)); return 0; });
            // One notch up scales the eye vector by 0.88, checked to 3 decimals. An eye 100 from
            // its origin ends 88 away.
            Assert.Equal(len * 0.88f, EyeLength(), 3);

            // The sleep gives the paint timer time to draw frames on the UI thread before checking
            // that nothing failed.
            Thread.Sleep(500);  // paint-timer frames run
            Assert.True(_p.Ui.IsAlive);
            Assert.Null(_p.Failure);
            Assert.False(rf.IsDisposed);
        }

        [Fact]
        public void DesignMenuOpensTheBeamColumnStairAndFootingDesigners()
        {
            // A slab on four base joints for the footing designer to open on.
            _p.OnUi(() =>
            {
                // Slab property 1 is made thick enough to act as a footing, and Slab.Number is
                // raised to at least 1 so that property is in use.
                var slab = MIBEZO.Core.Model.SlabStoreAccess.EnsureSlab(1);
                slab.Name = "FOOT50"; slab.Thickness = 0.5; slab.MaterialIndex = 1;
                Slab.Number = Math.Max(Slab.Number, 1);
                return 0;
            });
            var api = new AMSAPI(_p.Main);
            // Four base joints at z = 0 making a 2 m square, joined into one slab shell using
            // property 1. The footing designer opens on that shell.
            var joints = new[] { api.AddJoint(0, 0, 0), api.AddJoint(2, 0, 0), api.AddJoint(2, 2, 0), api.AddJoint(0, 2, 0) };
            int shell = api.AddShell(joints, ShellKind.Slab, 1);

            ViewportControl beam = _p.OnUi(() => _p.Main.OpenDocumentView(ViewKind.BeamDesigner));
            ViewportControl column = _p.OnUi(() => _p.Main.OpenDocumentView(ViewKind.ColumnDesigner));
            _p.OnUi(() => { _p.Main.OpenStairDesignerTab(0); return 0; });
            // OpenFoundationDesignerTab reports through its result whether the designer opened for
            // that shell.
            Assert.True(_p.OnUi(() => _p.Main.OpenFoundationDesignerTab(shell)));
            Thread.Sleep(500);

            // Collects every live form with a handle hosted in any viewport, on the UI thread, so
            // the next lines can check each designer type is among them.
            Form[] tools = _p.OnUi(() => _p.Main.DocumentSplitHost.AllViewports()
                .SelectMany(vp => vp.Controls.OfType<Form>()).Where(f => !f.IsDisposed && f.IsHandleCreated).ToArray());
            Assert.Contains(tools, f => f is BeamDesignerForm);
            Assert.Contains(tools, f => f is ColumnDesignerForm);
            Assert.Contains(tools, f => f is StairForm);
            Assert.Contains(tools, f => f is FoundationDesignForm);
            Assert.True(_p.Ui.IsAlive);
            Assert.Null(_p.Failure);
        }
    }

    public class CameraAndTessellatorTests
    {
        static double[] ModelView()
        {
            // OpenGL returns the matrix as 16 values in column-major order.
            var m = new double[16];
            Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, m);
            return m;
        }

        static double[] EyeSpace(double[] m, double x, double y, double z)
        {
            // Multiplies the column-major matrix by (x, y, z, 1) and keeps x, y and z. The
            // translation is m[12], m[13] and m[14].
            return new[]
            {
                m[0] * x + m[4] * y + m[8] * z + m[12],
                m[1] * x + m[5] * y + m[9] * z + m[13],
                m[2] * x + m[6] * y + m[10] * z + m[14],
            };
        }

        static void PlaceOrbitCamera()
        {
            // Every static camera field the orbit uses is set here, so each call restores the same
            // start state whatever an earlier test left.
            Myglobals.View3dGlPerspective = 1;
            Camara.ModelCenterX = 5; Camara.ModelCenterY = 2; Camara.ModelCenterZ = -3;
            Camara.PanOffsetX = Camara.PanOffsetY = Camara.PanOffsetZ = 0;
            Camara.HasModelCenter = true;
            // With zero pan the orbit centre is derived from the model centre (5, 2, -3) alone.
            Camara.SyncOrbitCenterFromModelAndPan();
            // The eye values are an offset from the orbit centre, not a world position.
            Camara.EyeIsRelativeToOrbit = true;
            Camara.eyex = 30; Camara.eyey = 20; Camara.eyez = 30;
            Camara.angleX = 25; Camara.angleY = 140;
            Camara.OrthographicHalfHeight = 0;
            // Builds the camera for an 800 by 600 view.
            new Camara().PlaceCamera(800, 600);
        }

        static double YawDeg()
        {
            // Heading of the eye offset in the x-z plane, in degrees. The placed offset (30, 20,
            // 30) gives 45.
            return Math.Atan2(Camara.eyez, Camara.eyex) * 180 / Math.PI;
        }

        [Fact]
        public void OrbitDragTurnsTheEyeAroundTheOrbitCentreWhichStaysOnTheViewAxis()
        {
            PlaceOrbitCamera();
            var cam = new Camara();
            float dist = Camara.EyeOffsetLength();
            double yaw0 = YawDeg();

            // A horizontal drag of 10 px at the view's orbit sensitivity (2.4) turns rotationSpeed·2.4·0.85 degrees per pixel.
            cam.OrbitFromMouseDelta(10, 0, 2.4f);
            Assert.Equal(dist, Camara.EyeOffsetLength(), 3);
            // A 10 px drag must turn the heading by rotationSpeed times 2.4 times 0.85 times 10
            // degrees. With a rotationSpeed of 1 that is 20.4 degrees.
            Assert.Equal(Camara.rotationSpeed * 2.4 * 0.85 * 10, Math.Abs(YawDeg() - yaw0), 2);
            // Orbiting leaves the orbit centre where it was.
            Assert.Equal(5f, Camara.OrbitCenterX, 3);

            // The orbit centre must map to (0, 0, -dist) in eye space, straight ahead down the
            // view axis at the eye's distance, because OpenGL's eye looks along -Z.
            cam.ApplyMatrices();
            double[] centre = EyeSpace(ModelView(), Camara.OrbitCenterX, Camara.OrbitCenterY, Camara.OrbitCenterZ);
            Assert.Equal(0, centre[0], 3);
            Assert.Equal(0, centre[1], 3);
            Assert.Equal(-dist, centre[2], 3);

            // One jumpy mouse event turns no further than 48 px would.
            PlaceOrbitCamera();
            cam.OrbitFromMouseDelta(48, 0, 2.4f);
            double yaw48 = YawDeg();
            PlaceOrbitCamera();
            // A 500 px jump must give the same heading as 48 px, so the turn for one event is
            // capped at 48 px.
            cam.OrbitFromMouseDelta(500, 0, 2.4f);
            Assert.Equal(yaw48, YawDeg(), 3);
        }

        [Fact]
        public void WheelZoomKeepsTheWorldPointUnderTheCursor()
        {
            PlaceOrbitCamera();
            var cam = new Camara();
            float dist = Camara.EyeOffsetLength();
            int mx = 600, my = 150;
            float px, py, pz;
            // The world point under the pointer on the look-at plane, recorded before the zoom.
            Camara.ScreenToLookAtPlane(mx, my, out px, out py, out pz);

            // One wheel notch of 120 toward pixel (600, 150) in an 800 by 600 view.
            cam.ZoomTowardScreenPoint(mx, my, 800, 600, 120);

            // The notch brings the eye 0.88 times as far from the orbit centre.
            Assert.Equal(dist * 0.88f, Camara.EyeOffsetLength(), 3);
            float qx, qy, qz;
            Camara.ScreenToLookAtPlane(mx, my, out qx, out qy, out qz);
            Assert.Equal(px, qx, 3);
            Assert.Equal(py, qy, 3);
            Assert.Equal(pz, qz, 3);

            // The matrices the view builds put that point at the same place on the screen.
            cam.ApplyMatrices();
            var mv = ModelView();
            var pr = new double[16];
            Gl.glGetDoublev(Gl.GL_PROJECTION_MATRIX, pr);
            double wx, wy, wz;
            // Projects the recorded point through the view's matrices into the 800 by 600
            // viewport.
            Glu.gluProject(px, py, pz, mv, pr, new[] { 0, 0, 800, 600 }, out wx, out wy, out wz);
            // The expected position is the pixel's centre, hence the added 0.5. OpenGL's window y
            // runs up from the bottom, so the expected y is 600 - 150.5 = 449.5.
            Assert.Equal(mx + 0.5, wx, 1);
            Assert.Equal(600 - (my + 0.5), wy, 1);
        }

        static double Area(GeometryTriangle t)
        {
            // Half the z of the cross product of AB and AC. The result is positive when A, B and C
            // run counter-clockwise seen from +Z. For (0,0), (1,0) and (0,1) it is 0.5.
            double ux = t.B.X - t.A.X, uy = t.B.Y - t.A.Y, vx = t.C.X - t.A.X, vy = t.C.Y - t.A.Y;
            return (ux * vy - uy * vx) / 2;
        }

        [Fact]
        public void TessellatorCoversAPolygonWithAHoleExactly()
        {
            // The outline runs counter-clockwise and encloses 10 by 8 = 80.
            var outer = new List<GeometryPoint3>
            {
                new GeometryPoint3(0, 0, 0), new GeometryPoint3(10, 0, 0), new GeometryPoint3(10, 8, 0), new GeometryPoint3(0, 8, 0),
            };
            // The hole runs clockwise, against the outline, and encloses 4 by 3 = 12.
            IList<GeometryPoint3> hole = new List<GeometryPoint3>
            {
                new GeometryPoint3(3, 2, 0), new GeometryPoint3(3, 5, 0), new GeometryPoint3(7, 5, 0), new GeometryPoint3(7, 2, 0),
            };

            List<GeometryTriangle> tris = PlanarTessellator.Tessellate(outer, new List<IList<GeometryPoint3>> { hole });

            Assert.NotEmpty(tris);
            // All triangles face like the outline (+Z), and together cover 80 - 12 = 68.
            Assert.All(tris, t => Assert.True(Area(t) > 0));
            Assert.Equal(68, tris.Sum(Area), 6);
            foreach (GeometryTriangle t in tris)
            {
                // A centroid strictly inside the hole means the triangle overlaps the hole.
                double gx = (t.A.X + t.B.X + t.C.X) / 3, gy = (t.A.Y + t.B.Y + t.C.Y) / 3;
                Assert.False(gx > 3 && gx < 7 && gy > 2 && gy < 5, "a triangle lies in the hole");
            }
        }
    }
}
