/*
 * Draws the 3D structural view. View3DFaceBuffers is a process-wide set of fixed-size parallel
 * arrays indexed by face number from 1; the draw engine fills them each frame after ResetCount,
 * and Snapshot reads them back. View3DRenderer.RenderOnce is the static entry point: it may hand
 * the frame over to document-hosted views, and otherwise calls Render on the shared instance and
 * then refreshes the view cube overlay. Render either does a quick level-of-detail pass while
 * navigating, or rebuilds missing surface caches, projects the geometry, resets the face count and
 * draws faces before lines, joints, meshes or analysis results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Tao.OpenGl;

namespace MIBEZO.Classes.View3D
{
    #region View3D rendering

    /// <summary>
    /// Shared per-face parallel arrays for the 3D view.
    /// Elements are written in place; FaceNumber (count) is reset per frame by ResetCount().
    /// </summary>
    public sealed class View3DFaceBuffers
    {
        /// <summary>
        /// These are the fixed capacities of every array below. Because depths close the ring at
        /// pointCount + 1, a stamped face can have at most MaxPointsPerFace - 2 vertices.
        /// </summary>
        public const int MaxFaces = 100000;
        public const int MaxPointsPerFace = 500;

        /// <summary>
        /// A single instance shared process-wide. Its arrays are written in place each frame rather
        /// than reallocated, and the two-dimensional ones are allocated in full at 100000 × 500
        /// entries each.
        /// </summary>
        public static readonly View3DFaceBuffers Shared = new View3DFaceBuffers();

        /// <summary>Vertex count per face (index = face index).</summary>
        public readonly int[] FacePNumbers = new int[MaxFaces];
        /// <summary>Screen polygon points: [face, vertex].</summary>
        public readonly Point[,] FaceP3D = new Point[MaxFaces, MaxPointsPerFace];

        public readonly int[] FaceShellType = new int[MaxFaces];
        public readonly int[] FaceMember = new int[MaxFaces];
        public readonly double[] DistanceP0 = new double[MaxFaces];
        public readonly float[,] FaceDepthP3D = new float[MaxFaces, MaxPointsPerFace];
        /// <summary>Non-zero when <see cref="FaceDepthP3D"/> was filled with per-vertex eye-to-world depth this frame.</summary>
        public readonly byte[] FaceHasVertexDepth = new byte[MaxFaces];
        public readonly int[] FaceIsSelected = new int[MaxFaces];

        public readonly int[] FaceColorR = new int[MaxFaces];
        public readonly int[] FaceColorG = new int[MaxFaces];
        public readonly int[] FaceColorB = new int[MaxFaces];
        public readonly int[] FaceTransparency = new int[MaxFaces];
        public readonly int[] FaceNotToInsert = new int[MaxFaces];
        public readonly int[] FaceNotToInsert1 = new int[MaxFaces];
        public readonly int[] FaceTexture = new int[MaxFaces];
        public readonly int[] FaceOrder = new int[MaxFaces];

        /// <summary>
        /// The number of faces in use this frame. Valid faces are 1..FaceNumber.
        /// </summary>
        public int FaceNumber;
        public List<int> OrderedFaces;

        public View3DFaceBuffers()
        {
        }

        /// <summary>Resets the face count and the per-vertex depth flags.</summary>
        public void ResetCount()
        {
            // Only the count and the depth flags are cleared. The other arrays keep the previous
            // frame's values, so entries above FaceNumber are stale.
            FaceNumber = 0;
            System.Array.Clear(FaceHasVertexDepth, 0, FaceHasVertexDepth.Length);
        }

        /// <summary>
        /// Stores the negated eye-to-world distance of each vertex (1..pointCount)
        /// and closes the ring at pointCount + 1.
        /// </summary>
        public void StampVertexDepthsFromWorld(int faceIndex, int pointCount,
            Func<int, double> xAt, Func<int, double> yAt, Func<int, double> zAt)
        {
            // Face 0, and any face with fewer than three vertices, is left unstamped and its flag
            // stays 0.
            if (faceIndex <= 0 || pointCount < 3 || xAt == null) return;
            double eyeX = Myglobals.EyeX;
            double eyeY = Myglobals.EyeY;
            double eyeZ = Myglobals.EyeZ;
            // Depth is the straight-line distance from each vertex to the eye point, not the
            // distance along the view axis.
            for (int j = 1; j <= pointCount; j++)
            {
                double dx = xAt(j) - eyeX;
                double dy = yAt(j) - eyeY;
                double dz = zAt(j) - eyeZ;
                // The value is negated so that a farther vertex gets a smaller number. Example:
                // with the eye at the origin, a vertex at (3, 4, 0) stores -5.
                FaceDepthP3D[faceIndex, j] = (float)(-System.Math.Sqrt(dx * dx + dy * dy + dz * dz));
            }
            // Copying vertex 1 into slot pointCount + 1 lets edge loops read vertex j + 1 without
            // wrapping the index.
            FaceDepthP3D[faceIndex, pointCount + 1] = FaceDepthP3D[faceIndex, 1];
            FaceHasVertexDepth[faceIndex] = 1;
        }

        public void StampVertexDepthsFromWorld(int faceIndex, int pointCount,
            double[] x, double[] y, double[] z)
        {
            // The arrays are indexed by vertex number from 1, so each must be longer than
            // pointCount.
            if (x == null || y == null || z == null) return;
            StampVertexDepthsFromWorld(faceIndex, pointCount,
                (j) => x[j], (j) => y[j], (j) => z[j]);
        }

        /// <summary>Read-only snapshot of the current faces.</summary>
        public List<View3DFaceRecord> Snapshot()
        {
            int n = FaceNumber;
            // Math.Max keeps the capacity non-negative. Only the count fields, depth and selection
            // are copied, not colours or polygon points.
            var list = new List<View3DFaceRecord>(Math.Max(0, n));
            for (int i = 1; i <= n; i++)
            {
                list.Add(new View3DFaceRecord
                {
                    Index = i,
                    Member = FaceMember[i],
                    ShellType = FaceShellType[i],
                    PointCount = FacePNumbers[i],
                    Depth = DistanceP0[i],
                    IsSelected = FaceIsSelected[i]
                });
            }
            return list;
        }
    }
    /// <summary>Render entry for the 3D view.</summary>
    internal sealed class View3DRenderer
    {
        private readonly DROWcls _draw;
        private readonly IViewCamera3D _camera;
        /// <summary>
        /// While this static flag is set, RenderOnce returns at once and nothing is drawn.
        /// </summary>
        public static bool SuspendPaintForCubeProbe;

        public static readonly View3DRenderer Shared = new View3DRenderer();

        public View3DRenderer(DROWcls drawEngine = null, IViewCamera3D camera = null)
        {
            // When nothing is supplied, the renderer uses a new draw engine and the shared camera;
            // Shared is built this way.
            _draw = drawEngine ?? new DROWcls();
            _camera = camera ?? ViewCamera3D.Shared;
        }

        public IViewCamera3D Camera => _camera;

        /// <summary>The draw engine used by <see cref="Render"/>.</summary>
        internal DROWcls DrawEngine => _draw;

        public static void RenderOnce()
        {
            if (SuspendPaintForCubeProbe) return;
            // When document-hosted views take the frame, the classic path stops here, and the snap
            // invalidation and cube refresh below do not run.
            if (MIBEZO.Classes.ViewHosting.DocumentViewService.TryRedirectClassicRenderToOwnedSessions(
                MIBEZO.Classes.ViewHosting.ViewKind.View3D))
                return;
            // The snap acceleration data is marked stale before drawing, since the geometry may
            // have changed.
            View3DOsnapAccel.Invalidate();
            Shared.Render();

            // Geometry moved -> the ViewCube orientation indicator must follow it.
            if (Myglobals.SelectedPlan == "3D")
            {
                var m = MainForm.TryGetMainForm();
                if (m != null)
                {
                    // The overlay-only cube draw is used when the navigation, rotation or move
                    // flag equals 1; otherwise the cube overlay is fully refreshed.
                    if (!(Myglobals.TahreekMaskat3d != 1 && Myglobals.Rotate3DVeiw != 1) || Myglobals.MoveVeiw == 1)
                        m.DrawView3dCubeOnOverlayOnly();
                    else
                        m.RefreshView3dCubeOverlay();
                }
            }

            // Completion is reported only outside navigation mode, so quick navigation frames do
            // not signal a finished render.
            if (Myglobals.TahreekMaskat3d != 1)
                MIBEZO.Classes.ViewHosting.DocumentViewService.OnClassicRenderCompleted(
                    MIBEZO.Classes.ViewHosting.ViewKind.View3D);
        }

        /// <summary>Draws the 3D scene onto the View3D base <c>PictureBox</c>.</summary>
        public void Render()
        {
            if (Myglobals.Show3DWindow != 1) return;
            {
                var m = MainForm.TryGetMainForm();
                if (m != null)
                {
                    var baseBox = MIBEZO.Classes.ViewHosting.ViewRenderTargets.View3DBaseOr(m);
                    // With no base picture box, classic drawing is skipped when document views are
                    // on and an active rendered viewport exists.
                    if (baseBox == null && MIBEZO.Classes.ViewHosting.DocumentViewService.DocumentViewsEnabled
                        && MIBEZO.Classes.ViewHosting.DocumentViewService.GetActiveView3DRenderedViewport() != null)
                        return;
                }
            }
            bool navMode = Myglobals.TahreekMaskat3d == 1;
            if (!navMode)
            {
                // In full mode the model is aligned and surface caches are rebuilt only when
                // missing or incomplete. Roofs and stairs are rebuilt only when no surface exists
                // at all.
                MIBEZO.Core.Model.StructuralModelMutationService.EnsureAligned();
                if (Myglobals.ExtrudedShell == 1 && !AmsDraw.SurfaceShellCacheCoversAllShells())
                    AmsDraw.MakeAllSurfaceShells();
                if (Myglobals.ExtrudedFrame == 1 && !AmsDraw.SurfaceFrameCacheCoversAllFrames())
                    AmsDraw.MakeAllSurfaceFrames();
                if (Roof.Number > 0 && !(SurfaceRoof.Number > 0))
                    AmsDraw.MakeAllSurfaceRoofs();
                AmsDraw.EnsureArchWallSurfacesMatchRoofs();
                ArchOpeningSupport.EnsureOpeningsTessellated();
                if (Stair.Number > 0 && !(SurfaceStair.Number > 0))
                    AmsDraw.MakeAllSurfaceStairs();
            }
            // The camera is applied before the pass begins so that every step below uses the
            // current view.
            _camera.ApplyToAmsDraw();
            _draw.BeginView3dPass();

            if (navMode)
            {
                // Fast level-of-detail draw while navigating.
                _draw.DrawNavigationLod(true);
                var hostForm = MainForm.TryGetMainForm();
                // The base box is invalidated so the navigation draw reaches the screen. If
                // View3DBaseOr returns null, nothing is invalidated.
                if (hostForm != null) MIBEZO.Classes.ViewHosting.ViewRenderTargets.View3DBaseOr(hostForm)?.Invalidate();
                return;
            }

            // All of these Calculate steps run before the face count is reset and before any face
            // is built.
            _draw.PlaneAria3d();                                            // calculate plane area for Plan3D
            _draw.CalculateJoint3d();                                       // Calculate Joints for 3D
            _draw.CalculateGridPoint3d();                                   // Calculate Grid Points to do Plane Perspective Grid 
            _draw.CalculateGridLine3d();
            _draw.CalculateSurfacesPoint3d();
            _draw.CalculateSurfacesRoofPoint3d();
            _draw.CalculateShellSurfacesPoint3d();
            _draw.CalculateShellArchPoint3d();
            _draw.CalculatStairPoints3d();
            if (Joint.ShowPower != 0 || Frame.ShowPower != 0) _draw.PowerScale3Dview();
            // The reset comes after projection and before the face builders, so faces built this
            // frame start again from index 1.
            View3DFaceBuffers.Shared.ResetCount();                         // 0 faces
            if (Myglobals.SelectedPlan == "Plan") _draw.DrawSelectedFloor();   // Selected Floor gridding
            if (Myglobals.ShowHorizon == 1) _draw.DrawHorizon3d();             // horizon
            _draw.DrawGrid3d();                                             // grid
            // DrawDiagram 0 draws the model for data entry; any other value takes the results
            // branch below.
            if (Myglobals.DrawDiagram == 0)//mode==0 enter data 
            {
                _draw.SetFramesOrder3d();
                // While power is shown, only non-extruded shell faces and roof faces are built;
                // frame and stair faces are not added.
                if (Joint.ShowPower != 0 || Frame.ShowPower != 0)
                {
                    _draw.CalculateFacesForSurfaceNotExtruded();
                    _draw.CalculateRoofFaces3d();
                }
                else
                {
                    if (Myglobals.ExtrudedShell == 0) _draw.CalculateFacesForSurfaceNotExtruded();
                    if (Myglobals.ExtrudedShell == 1) _draw.CalculateFacesForSurfaceExtruded();
                    _draw.CalculateFacesForFrames3d();
                    _draw.CalculateStairFaces3d();
                    _draw.CalculateRoofFaces3d();
                }

                // Faces are drawn before frames and joints so that the lines land on top of the
                // fills.
                _draw.DrawFaces3d();                                        // faces before lines
                DrawArchOpeningOverlayAfterFaces();                         // arch openings redrawn above the faces
                _draw.DrawFrame3d();                                        // draw  frame (Beam ,,, Column)
                // Exceptions from cable and link drawing are swallowed so that the rest of the
                // frame still draws.
                try
                {
                    CableElementDraw.Paint3d();
                    LinkElementDraw.Paint3d();
                }
                catch
                {
                }
                // Local axes, notations, joints and reinforcement are drawn unless the real shape
                // is shown with extruded frames. The bool & gives the same result as &&, only
                // without short-circuiting.
                if (Myglobals.DrowRealShape == 0 || (Myglobals.DrowRealShape == 1 & Myglobals.ExtrudedFrame == 0))
                {
                    if (Frame.Localaxis == 1)
                    {
                        _draw.CalculateSpecialAxisFrame();
                        _draw.DrawSpecialaxesFrame3d();
                    }
                    _draw.DrawNotationsAndAxesShells3d();
				    _draw.DrawJoint3d();
                    _draw.DrawReinforcement3d();
                    _draw.DrawReinforcement3dC();
                }
                
                if (Myglobals.ShllAnalysisMeshVeiw == 1) _draw.DrawMeshShell3d(); // element meshing

                if (Myglobals.ShllAnalysisMeshLabelVeiw == 1)
                {
                    // A failure while preparing label joints is ignored, and the mesh joints are
                    // still computed and drawn.
                    try { MIBEZO.GlShellMesh.EnsureJointsForLabels(); } catch { }
                    _draw.CalculateMeshJoint3d();
                    _draw.DrawJointMesh3d();
                }
                MIBEZO.ShearWallDesigner.PierGdi.Draw3d();

            }

            else
            {
                // Mode 3 draws no faces, frames or joints; it only computes mesh joints before the
                // results are drawn.
                if (Myglobals.DrawDiagram != 3)//mode==3
                {
                    _draw.CalculateFacesForSurfaceNotExtruded();
                    _draw.DrawFaces3d();                                        // faces before lines
                    _draw.DrawFrame3d();                                        // draw  frame (Beam ,,, Column)
                    try
                    {
                        CableElementDraw.Paint3d();
                        LinkElementDraw.Paint3d();
                    }
                    catch
                    {
                    }
                    _draw.DrawJoint3d();      //  frame Joint
                }
                else
                {
                    _draw.CalculateMeshJoint3d();
                }
                // Results are drawn in every non-zero mode, after any base geometry.
                AnalysisModel.DrawResults3D();   // result data
            }
            DrawViewCubeIfPossible();
        }

        /// <summary>
        /// Redraws arch openings on top of the filled faces.
        /// </summary>
        private static void DrawArchOpeningOverlayAfterFaces()
        {
            // Openings are redrawn only when diagrams do not suppress them, the visibility flag is
            // 0 and at least one opening exists.
            if (ArchOpeningSupport.SuppressArchGraphicsForDiagrams()) return;
            if (Myglobals.NotInVeiwAW != 0) return;
            if (!ArchOpeningSupport.HasAnyInstances()) return;
            var mf = MainForm.TryGetMainForm();
            if (mf == null) return;
            var img = MIBEZO.Classes.ViewHosting.ViewRenderTargets.View3DBaseOr(mf).Image;
            if (img == null) return;
            // The openings are painted with GDI+ straight onto the base image, with antialiasing.
            // The using block disposes the Graphics object afterwards.
            using (var g = Graphics.FromImage(img))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                ArchOpeningSupport.DrawOpenings3dOverlay(g, false);
            }
        }

        private static void DrawViewCubeIfPossible()
        {
        }
    }

    #endregion
}
