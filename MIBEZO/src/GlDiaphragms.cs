/*
 * Computes a centre point for each diaphragm from the joints assigned to it, then draws over the
 * rest of the scene. It draws a grey stippled line from every such joint to its diaphragm's centre
 * and a filled red disc at each centre. Draw rebuilds the centre arrays on every call before
 * drawing, so TryGetCentroid and DiaphragmCount report whatever the most recent Draw that got past
 * ShouldDraw computed. Joint positions come from the analysis diagram and are deformed when the
 * deformed-shape diagram is active. The rebuild and the line pass apply the same visibility and
 * elevation-plane filters, so line end points and centres agree.
 */
using System;
using MIBEZO.Core.Model;
using Tao.OpenGl;

namespace MIBEZO
{
    /// <summary>
    /// دیافراگم‌ها — مرکز هندسی هر دیافراگم و گره‌هایی که <c>DiaphragmIndex</c> دارند را
    /// مستقیم می‌خواند و خطوط گره↔مرکز دیافراگم و دیسک مرکز را با OpenGL می‌کشد.
    /// <para>گزینهٔ نمایش از <c>Myglobals.ShowDiapram</c> خوانده می‌شود.</para>
    /// </summary>
    internal static class GlDiaphragms
    {
        /// <summary>بخش‌های دایرهٔ نمایش مرکز هر دیافراگم.</summary>
        private const int DiscSegments = 20;
        /// <summary>شعاع دیسک مرکز دیافراگم.</summary>
        private const double DiscRadiusM = 0.12;

        /// <summary>مراکز هندسی هر دیافراگم در مختصات مدل.</summary>
        private static double[] _cx = new double[1];
        private static double[] _cy = new double[1];
        private static double[] _cz = new double[1];
        /// <summary>
        /// _n holds how many joints fed each diaphragm's centre, and zero means that diaphragm is
        /// skipped everywhere. Slot 0 of all four arrays is unused because diaphragm indices start
        /// at 1.
        /// </summary>
        private static int[] _n = new int[1];
        /// <summary>
        /// Number of diaphragms seen on the last rebuild; valid indices run from 1 to this value.
        /// </summary>
        private static int _diaphCount;

        public static void Draw()
        {
            // The rebuild only happens when the diaphragm display is on, so the cached centres
            // keep their last values while it is off.
            if (!ShouldDraw) return;
            RebuildCentroids();
            // With a count of zero or less the arrays are not cleared, but this guard and the
            // range checks keep them from being read.
            if (_diaphCount < 1) return;

            // This must match the condition in RebuildCentroids so the line start points are the
            // same positions that were averaged.
            bool useDeformed = GlAnalysisDiagram.IsActive && Myglobals.DrawDiagram == 3;
            double scale = Myglobals.DeformationScale;

            // Everything changed below falls inside these attribute groups, so glPopAttrib in
            // finally restores lighting, depth, stipple, colour and line width even when a call
            // throws and the exception is swallowed.
            Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_LINE_BIT);
            try
            {
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                // With depth testing and depth writes off, the lines and discs draw over the
                // structure and leave the depth buffer untouched for later passes.
                Gl.glDisable(Gl.GL_DEPTH_TEST);
                Gl.glDisable(Gl.GL_CULL_FACE);
                Gl.glDepthMask(Gl.GL_FALSE);

                Gl.glEnable(Gl.GL_LINE_STIPPLE);
                Gl.glLineStipple(1, unchecked((short)0xF0F0));
                Gl.glLineWidth(1.0f);
                Gl.glColor3ub(128, 128, 128);
                // Each joint contributes one vertex pair: its own position, then its diaphragm's
                // centre.
                Gl.glBegin(Gl.GL_LINES);
                int nj = StructuralModelAnalysisBridge.GetJointCount();
                for (int i = 1; i <= nj; i++)
                {
                    if (StructuralModelAnalysisBridge.GetVisible(i) != 0) continue;
                    int dp = StructuralModelAnalysisBridge.GetDiaphragmIndex(i);
                    // This skips joints with no diaphragm, an index past the count, or a diaphragm
                    // whose centre got no contributing joints.
                    if (dp <= 0 || dp > _diaphCount || _n[dp] <= 0) continue;

                    double jx, jy, jz;
                    GlAnalysisDiagram.GetJointWorldPosition(i, useDeformed, scale, out jx, out jy, out jz);
                    if (!GlExplorerSectionNav.PassesElevationPlanePointFilter(jx, jy, jz))
                        continue;
                    Vertex(jx, jy, jz);
                    Vertex(_cx[dp], _cy[dp], _cz[dp]);
                }
                Gl.glEnd();
                Gl.glDisable(Gl.GL_LINE_STIPPLE);

                Gl.glColor3ub(220, 0, 0);
                // Discs are filtered by their centre, so a centre outside the elevation plane
                // hides the disc even if its joints pass.
                for (int d = 1; d <= _diaphCount; d++)
                {
                    if (_n[d] <= 0) continue;
                    if (!GlExplorerSectionNav.PassesElevationPlanePointFilter(_cx[d], _cy[d], _cz[d]))
                        continue;
                    DrawHorizontalDisc(_cx[d], _cy[d], _cz[d], DiscRadiusM);
                }
            }
            catch { }
            finally
            {
                Gl.glPopAttrib();
            }
        }

        internal static bool ShouldDraw =>
            Myglobals.ShowDiapram == 1 && Myglobals.TahreekMaskat3d == 0
            && GlEndReleases.IsStickDisplay && Diaphragms.Number > 0;

        internal static int DiaphragmCount => _diaphCount;

        /// <summary>
        /// Returns the cached centre from the last rebuild. It returns false, with zeros in the
        /// outputs, for an index outside 1..DiaphragmCount or a diaphragm with no contributing
        /// joints.
        /// </summary>
        internal static bool TryGetCentroid(int diaphIndex, out double x, out double y, out double z)
        {
            x = y = z = 0;
            if (diaphIndex <= 0 || diaphIndex > _diaphCount) return false;
            if (_n[diaphIndex] <= 0) return false;
            x = _cx[diaphIndex];
            y = _cy[diaphIndex];
            z = _cz[diaphIndex];
            return true;
        }

        /// <summary>
        /// Sums the positions of visible, plane-filtered joints per diaphragm, then turns each sum
        /// into a centre. Example: joints at (0,0,3) and (4,2,3) in diaphragm 1 give sums (4,2,6)
        /// and _n[1]=2, so the averaged centre is (2,1,3).
        /// </summary>
        private static void RebuildCentroids()
        {
            _diaphCount = Diaphragms.Number;
            if (_diaphCount < 1) return;
            EnsureSize(_diaphCount);
            // The clears are needed because the arrays are reused between calls and the sums
            // accumulate into them.
            System.Array.Clear(_cx, 0, _diaphCount + 1);
            System.Array.Clear(_cy, 0, _diaphCount + 1);
            System.Array.Clear(_cz, 0, _diaphCount + 1);
            System.Array.Clear(_n, 0, _diaphCount + 1);

            bool useDeformed = GlAnalysisDiagram.IsActive && Myglobals.DrawDiagram == 3;
            double scale = Myglobals.DeformationScale;
            int nj = StructuralModelAnalysisBridge.GetJointCount();
            for (int i = 1; i <= nj; i++)
            {
                if (StructuralModelAnalysisBridge.GetVisible(i) != 0) continue;
                int dp = StructuralModelAnalysisBridge.GetDiaphragmIndex(i);
                if (dp <= 0 || dp > _diaphCount) continue;
                double jx, jy, jz;
                GlAnalysisDiagram.GetJointWorldPosition(i, useDeformed, scale, out jx, out jy, out jz);
                if (!GlExplorerSectionNav.PassesElevationPlanePointFilter(jx, jy, jz))
                    continue;
                _cx[dp] += jx;
                _cy[dp] += jy;
                _cz[dp] += jz;
                _n[dp]++;
            }

            // پس از تحلیل و در نمای تغییرشکل‌نیافته، مرکز از «Diaphragms.X/Y/Z[i]» خوانده می‌شود؛
            // در غیر این صورت میانگین مختصات گره‌های دیافراگم به‌کار می‌رود.
            bool locked = Myglobals.IfAnalysis == 1 && !useDeformed;
            for (int d = 1; d <= _diaphCount; d++)
            {
                // The counts still matter in the stored-centre case: a diaphragm with no
                // contributing joints is left at zero and not drawn.
                if (_n[d] <= 0) continue;
                // Stored centres are used only when the X array exists and is long enough for
                // index d; otherwise the averaged centre is kept.
                if (locked && Diaphragms.X != null && d < Diaphragms.X.Length)
                {
                    _cx[d] = Diaphragms.X[d];
                    _cy[d] = Diaphragms.Y[d];
                    _cz[d] = Diaphragms.Z[d];
                }
                else
                {
                    _cx[d] /= _n[d];
                    _cy[d] /= _n[d];
                    _cz[d] /= _n[d];
                }
            }
        }

        /// <summary>
        /// Grows the four arrays to n+1 slots so that index n is valid. They never shrink, and
        /// growing drops the old contents, which RebuildCentroids clears anyway. Example: n=3 on
        /// the initial length-1 arrays allocates length 4.
        /// </summary>
        private static void EnsureSize(int n)
        {
            int need = n + 1;
            if (_cx.Length >= need) return;
            _cx = new double[need];
            _cy = new double[need];
            _cz = new double[need];
            _n = new int[need];
        }

        /// <summary>
        /// نمایش یک مرکز دیافراگم به‌صورت دیسک دایره‌ای در صفحهٔ افقی مدل (X-Y).
        /// <see cref="DiscRadiusM"/> شعاع.
        /// </summary>
        private static void DrawHorizontalDisc(double cx, double cy, double cz, double radius)
        {
            // دیسک پر به‌عنوان نشانگر مرکز دیافراگم — فقط از لحاظ بصری؛
            // هیچ اثری روی منطق تحلیل سازه ندارد.
            Gl.glBegin(Gl.GL_TRIANGLE_FAN);
            // The fan starts at the centre. The loop runs DiscSegments+1 times, so the last rim
            // vertex at angle 2π repeats the first and closes the fan.
            Vertex(cx, cy, cz);
            for (int i = 0; i <= DiscSegments; i++)
            {
                double ang = i * Math.PI * 2.0 / DiscSegments;
                Vertex(cx + Math.Cos(ang) * radius, cy + Math.Sin(ang) * radius, cz);
            }
            Gl.glEnd();

            // The outline uses a darker red and only DiscSegments vertices, since GL_LINE_LOOP
            // joins the last vertex back to the first.
            Gl.glColor3ub(160, 0, 0);
            Gl.glLineWidth(1.5f);
            Gl.glBegin(Gl.GL_LINE_LOOP);
            for (int i = 0; i < DiscSegments; i++)
            {
                double ang = i * Math.PI * 2.0 / DiscSegments;
                Vertex(cx + Math.Cos(ang) * radius, cy + Math.Sin(ang) * radius, cz);
            }
            Gl.glEnd();
            // Restores the fill colour for the next disc in Draw's loop; the 1.5 line width stays
            // until Draw pops its attributes.
            Gl.glColor3ub(220, 0, 0);
        }

        private static void Vertex(double x, double y, double z)
        {
            // مدل: Z ارتفاع → OpenGL (X, Z, -Y)
            Gl.glVertex3f((float)x, (float)z, -(float)y);
        }
    }
}
