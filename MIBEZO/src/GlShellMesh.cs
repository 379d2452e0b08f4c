/*
 * Draws the analysis mesh of shells as a line overlay in the 3D view. For mesh labels, it also
 * builds the JointMesh point table from the crossings of each shell's X and Y mesh lines. Both
 * paths read shell data through StructuralModelAnalysisBridge with 1-based shell indices and share
 * IsShellMeshVisible, so a shell hidden from the overlay gets no joints either; Draw also applies
 * the elevation-plane filter. Model coordinates are mapped to OpenGL as (x, z, -y).
 * EnsureJointsForLabels keeps a change key in _jointsEnsureKey so the intersection pass is not
 * repeated every frame after it found nothing.
 */
using System;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>Shell mesh overlay — Draw (Render3d) + EnsureJointsForLabels.</summary>
    internal static class GlShellMesh
    {
        /// <summary>
        /// Holds the key from the previous EnsureJointsForLabels call; it starts at int.MinValue
        /// and is compared with a fresh key to decide whether to run the intersection pass again.
        /// </summary>
        private static int _jointsEnsureKey = int.MinValue;

        /// <summary>
        /// Runs only when the shell mesh view flag is 1, TahreekMaskat3d is 0.0 and no analysis
        /// diagram is active. All segments go into one GL_LINES batch: for each passing shell, its
        /// X mesh lines and then its Y lines, each as one two-vertex segment via EmitSeg. Any
        /// exception is swallowed so a bad shell cannot break the frame, and the finally block pops
        /// the attributes.
        /// </summary>
        public static void Draw()
        {
            if (Myglobals.ShllAnalysisMeshVeiw != 1) return;
            if (Myglobals.TahreekMaskat3d != 0.0) return;
            if (GlAnalysisDiagram.IsActive) return;

            bool attribPushed = false;
            try
            {
                // State is pushed so the lighting, depth and line changes below do not
                // leak into later passes. The flag makes sure the pop runs only when the push did.
                Tao.OpenGl.Gl.glPushAttrib(Tao.OpenGl.Gl.GL_COLOR_BUFFER_BIT | Tao.OpenGl.Gl.GL_ENABLE_BIT | Tao.OpenGl.Gl.GL_DEPTH_BUFFER_BIT | Tao.OpenGl.Gl.GL_POLYGON_BIT | Tao.OpenGl.Gl.GL_LINE_BIT | Tao.OpenGl.Gl.GL_VIEWPORT_BIT);
                attribPushed = true;
                Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_LIGHTING);
                Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_TEXTURE_2D);
                Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_CULL_FACE);
                // Coplanar with shell quads — enable depth if not already enabled.
                Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_DEPTH_TEST);
                // Depth writes are forced on; the mask belongs to GL_DEPTH_BUFFER_BIT and is
                // restored by the pop.
                Tao.OpenGl.Gl.glDepthMask(1);
                Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_LINE_SMOOTH);
                Tao.OpenGl.Gl.glHint(Tao.OpenGl.Gl.GL_LINE_SMOOTH_HINT, Tao.OpenGl.Gl.GL_NICEST);
                // Polygon offset does not act on GL_LINES, so a slightly narrowed depth range (kept
                // by GL_VIEWPORT_BIT) pulls the lines toward the viewer; they win the depth test
                // against the coplanar shell faces instead of z-fighting with them.
                Tao.OpenGl.Gl.glDepthRange(0.0, 0.99999);
                Tao.OpenGl.Gl.glLineWidth(1f);
                // White is used only when UseLightMeshColor allows it; otherwise the fixed RGB
                // (139, 69, 19) is used.
                if (UseLightMeshColor())
                    Tao.OpenGl.Gl.glColor3ub(255, 255, 255);
                else
                    Tao.OpenGl.Gl.glColor3ub(139, 69, 19);

                Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_LINES);
                int shellCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount();
                // Shell indices run from 1 through GetShellCount inclusive; a count of 0 leaves
                // the batch empty.
                for (int shell = 1; shell <= shellCount; shell++)
                {
                    if (!IsShellMeshVisible(shell)) continue;
                    // Only the overlay applies the elevation-plane filter;
                    // PopulateJointsFromMeshLineIntersections does not.
                    if (!GlExplorerSectionNav.PassesElevationPlaneShellFilter(shell)) continue;

                    int nx = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(shell);
                    for (int i = 1; i <= nx; i++)
                    {
                        EmitSeg(
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXx1(shell, i),
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXy1(shell, i),
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXz1(shell, i),
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXx2(shell, i),
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXy2(shell, i),
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXz2(shell, i));
                    }
                    int ny = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(shell);
                    for (int i = 1; i <= ny; i++)
                    {
                        EmitSeg(
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYx1(shell, i),
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYy1(shell, i),
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYz1(shell, i),
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYx2(shell, i),
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYy2(shell, i),
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYz2(shell, i));
                    }
                }
                Tao.OpenGl.Gl.glEnd();
            }
            catch
            {
            }
            finally
            {
                if (attribPushed) Tao.OpenGl.Gl.glPopAttrib();
            }
        }

        /// <summary>
        /// Fills JointMesh from mesh line intersections when it is empty.
        /// </summary>
        public static void EnsureJointsForLabels()
        {
            if (Myglobals.ShllAnalysisMeshLabelVeiw != 1) return;
            if (Myglobals.TahreekMaskat3d != 0.0) return;
            int key = BuildJointsEnsureKey();
            // Existing joints are never replaced: the key is recorded and the method returns, so
            // if JointMesh is later emptied, the next check compares against this key.
            if (JointMesh.Number > 0)
            {
                _jointsEnsureKey = key;
                return;
            }
            // An unchanged key means the shell line counts and JointMesh.Number match the last
            // attempt, which found nothing, so the pass is not rerun on every frame.
            if (key == _jointsEnsureKey)
                return;
            try
            {
                PopulateJointsFromMeshLineIntersections();
            }
            catch
            {
            }
            // The key is rebuilt after the pass because it folds in JointMesh.Number, which the
            // pass may have raised. With no joints added it equals key, and the next call stops at
            // the equality check. A swallowed exception still records the key, so a failing pass
            // is retried only after its inputs change.
            _jointsEnsureKey = BuildJointsEnsureKey();
        }

        /// <summary>
        /// Folds the shell count, the mesh line counts of visible shells (Y counts weighted by 31)
        /// and JointMesh.Number into one int. Because &lt;&lt; binds tighter than ^, the result is
        /// (shellCount &lt;&lt; 16) ^ countSum ^ (Number &lt;&lt; 8). Example: two visible shells
        /// with nx=3, ny=2 and nx=1, ny=0 give countSum 3 + 62 + 1 = 66; with no joints the key is
        /// 131072 ^ 66 = 131138.
        /// </summary>
        private static int BuildJointsEnsureKey()
        {
            int countSum = 0;
            int shellCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount();
            for (int shell = 1; shell <= shellCount; shell++)
            {
                if (!IsShellMeshVisible(shell)) continue;
                countSum += MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(shell);
                countSum += MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(shell) * 31;
            }

            return shellCount << 16 ^ countSum ^ JointMesh.Number << 8;
        }

        /// <summary>
        /// For every visible shell with at least one line in each direction, pairs each X mesh line
        /// with each Y mesh line and adds their crossing as a joint tagged with that shell. Work
        /// grows as nx × ny per shell, and each add also scans all existing joints.
        /// </summary>
        private static void PopulateJointsFromMeshLineIntersections()
        {
            int shellCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount();
            for (int shell = 1; shell <= shellCount; shell++)
            {
                if (!IsShellMeshVisible(shell)) continue;

                int nx = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(shell);
                int ny = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(shell);
                if (nx < 1 || ny < 1) continue;

                for (int ix = 1; ix <= nx; ix++)
                {
                    double x1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXx1(shell, ix);
                    double y1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXy1(shell, ix);
                    double z1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXz1(shell, ix);
                    double x2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXx2(shell, ix);
                    double y2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXy2(shell, ix);
                    double z2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXz2(shell, ix);

                    for (int iya = 1; iya <= ny; iya++)
                    {
                        double x3 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYx1(shell, iya);
                        double y3 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYy1(shell, iya);
                        double z3 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYz1(shell, iya);
                        double x4 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYx2(shell, iya);
                        double y4 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYy2(shell, iya);
                        double z4 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYz2(shell, iya);

                        double x;
                        double y;
                        double z;
                        // A Y line whose endpoints agree within 0.001 on every axis is taken as a
                        // point and used directly, since it has no direction to intersect with.
                        if (Math.Abs(x3 - x4) < 0.001 && Math.Abs(y3 - y4) < 0.001 && Math.Abs(z3 - z4) < 0.001)
                        {
                            x = x3;
                            y = y3;
                            z = z3;
                        }
                        else
                        {
                            // The result comes back through AmsDraw's static INTERSECTION and
                            // Xdouble/Ydouble/Zdouble fields, so they must be read right after
                            // this call. Any INTERSECTION value other than 1 drops the pair.
                            AmsDraw.TwoLinesIntersection3D(1,
                                x1, y1, z1, x2, y2, z2,
                                x3, y3, z3, x4, y4, z4);
                            if (AmsDraw.INTERSECTION != 1) continue;
                            x = AmsDraw.Xdouble;
                            y = AmsDraw.Ydouble;
                            z = AmsDraw.Zdouble;
                        }

                        AddUniqueMeshJoint(x, y, z, shell);
                    }
                }
            }
        }

        /// <summary>
        /// A point within 0.001 of an existing joint on all three axes is dropped, so the shell
        /// that adds a point first keeps it in InShell. Storage is 1-based up to JointMesh.Number.
        /// When TryAllocateNext(false) fails, the point is not stored. Otherwise the fields are
        /// written at JointMesh.Number as read after that call, and InGlobal is set to 0.
        /// </summary>
        private static void AddUniqueMeshJoint(double x, double y, double z, int shellIndex)
        {
            const double eps = 0.001;
            for (int n = 1; n <= JointMesh.Number; n++)
            {
                if (Math.Abs(JointMesh.XReal[n] - x) < eps &&
                    Math.Abs(JointMesh.YReal[n] - y) < eps &&
                    Math.Abs(JointMesh.ZReal[n] - z) < eps)
                    return;
            }

            if (!MIBEZO.Core.Model.LegacyJointMeshAllocator.TryAllocateNext(false))
                return;

            JointMesh.XReal[JointMesh.Number] = x;
            JointMesh.YReal[JointMesh.Number] = y;
            JointMesh.ZReal[JointMesh.Number] = z;
            JointMesh.InShell[JointMesh.Number] = shellIndex;
            JointMesh.InGlobal[JointMesh.Number] = 0;
        }

        /// <summary>
        /// Returns true only when the loads overlay is inactive, no transparency blending is
        /// needed, real-shape drawing is on, and extruded shells or extruded frames are on.
        /// </summary>
        private static bool UseLightMeshColor()
        {
            if (GlLoads.IsActive) return false;
            if (MainClass.NeedsTransparencyBlend) return false;
            if (Myglobals.DrowRealShape == 0) return false;
            if (Myglobals.ExtrudedShell == 0 && Myglobals.ExtrudedFrame == 0) return false;
            return true;
        }

        /// <summary>
        /// A shell counts as visible when its index is positive, GetShellVisible returns 0 and
        /// GlVisibility accepts its type. The type must also be 1, 2 or 4 with NotInVeiwFloor,
        /// NotInVeiwWall or NotInVeiwFooting respectively at 0; any other type is treated as
        /// hidden.
        /// </summary>
        private static bool IsShellMeshVisible(int shellIndex)
        {
            if (shellIndex <= 0) return false;
            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellVisible(shellIndex) != 0) return false;

            int type = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(shellIndex);
            if (!GlVisibility.IsShellTypeVisible(type)) return false;

            return (Myglobals.NotInVeiwFloor == 0 && type == 1)
                || (Myglobals.NotInVeiwWall == 0 && type == 2)
                || (Myglobals.NotInVeiwFooting == 0 && type == 4);
        }

        /// <summary>
        /// Maps model (x, y, z) to OpenGL (x, z, -y), so model z is up on screen; for example, (2,
        /// 5, 3) becomes (2, 3, -5). Values are narrowed to float. It must be called inside the
        /// open GL_LINES batch of Draw.
        /// </summary>
        private static void EmitSeg(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            Tao.OpenGl.Gl.glVertex3f((float)x1, (float)z1, -(float)y1);
            Tao.OpenGl.Gl.glVertex3f((float)x2, (float)z2, -(float)y2);
        }
    }
}
