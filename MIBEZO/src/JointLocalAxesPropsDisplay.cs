/*
 * Holds the state for the live joint local-axes preview. This state is one shared set of mode and
 * angles, an optional map of per-joint angles tagged with the object that installed it, and an
 * Active flag that GlLocalAxes reads. Each setter asks every OpenGL host to redraw, so the preview
 * follows edits without waiting for another repaint.
 */
using System.Collections.Generic;

namespace MIBEZO
{
    /// <summary>
    /// وضعیت پیش‌نمایش زندهٔ محورهای محلی گره (حالت و زاویه‌های AngleX/Y/Z) و
    /// زاویه‌های اختصاصی هر گره؛ ترسیم آن در <see cref="GlLocalAxes"/> انجام می‌شود.
    /// </summary>
    internal static class JointLocalAxesPropsDisplay
    {
        /// <summary>
        /// Mode 0 makes the preview use zero angles whatever AngleX/Y/Z hold; any other value uses
        /// them.
        /// </summary>
        public static int Mode;
        public static double AngleX;
        public static double AngleY;
        public static double AngleZ;

        /// <summary>
        /// The same arrow length is also used for the joint and cable local axes in GlLocalAxes.
        /// </summary>
        public const double AxisLength = 0.45;
        public const float PreviewLocalLineWidth = 3f;
        public const float PreviewBaseLineWidth = 1f;
        public const double PreviewBaseLengthScale = 0.72;

        private static Dictionary<int, double[]> _perJoint;
        /// <summary>
        /// The object that installed the per-joint map; ClearPerJointOverride checks it so one
        /// caller cannot clear another caller's map.
        /// </summary>
        private static object _perJointOwner;

        public static bool Active { get; private set; }

        public static void Show(int mode, double ax, double ay, double az)
        {
            Mode = mode;
            AngleX = ax;
            AngleY = ay;
            AngleZ = az;
            Active = true;
            RefreshOpenGl();
        }

        /// <summary>
        /// Has exactly the same effect as Show.
        /// </summary>
        public static void UpdatePreview(int mode, double ax, double ay, double az)
        {
            Mode = mode;
            AngleX = ax;
            AngleY = ay;
            AngleZ = az;
            Active = true;
            RefreshOpenGl();
        }

        /// <summary>
        /// Always drops the per-joint map, even when the preview is already inactive; the redraw
        /// only happens if Active was true.
        /// </summary>
        public static void Hide()
        {
            _perJoint = null;
            _perJointOwner = null;
            if (!Active)
                return;
            Active = false;
            RefreshOpenGl();
        }

        public static void GetDisplayAngles(out double rx, out double ry, out double rz)
        {
            if (Mode == 0)
            {
                rx = 0;
                ry = 0;
                rz = 0;
            }
            else
            {
                rx = AngleX;
                ry = AngleY;
                rz = AngleZ;
            }
        }

        public static void GetPreviewTriad(
            out double a1x, out double a1y, out double a1z,
            out double a2x, out double a2y, out double a2z,
            out double a3x, out double a3y, out double a3z)
        {
            double a, b, c;
            GetDisplayAngles(out a, out b, out c);
            GlRestraints.BuildJointLocalTriad(a, b, c,
                out a1x, out a1y, out a1z, out a2x, out a2y, out a2z, out a3x, out a3y, out a3z);
        }

        /// <summary>
        /// A null or empty map acts as a clear request for this owner. Otherwise the entries are
        /// copied into a new dictionary, replacing any earlier map and owner, so later changes to
        /// the caller's map do not show.
        /// </summary>
        public static void SetPerJointOverride(object owner, IDictionary<int, double[]> map)
        {
            if (map == null || map.Count == 0)
            {
                ClearPerJointOverride(owner);
                return;
            }
            _perJoint = new Dictionary<int, double[]>(map);
            _perJointOwner = owner;
            RefreshOpenGl();
        }

        public static void ClearPerJointOverride(object owner)
        {
            if (_perJoint == null)
                return;
            // Clearing is refused only when both owners are non-null and differ, so a null owner
            // clears any map.
            if (owner != null && _perJointOwner != null && owner != _perJointOwner)
                return;
            _perJoint = null;
            _perJointOwner = null;
            RefreshOpenGl();
        }

        public static bool HasPerJointOverride(int joint)
        {
            // The field is read once, so the null check and the lookup see the same map even if it
            // is replaced in between.
            var map = _perJoint;
            return map != null && map.ContainsKey(joint);
        }

        public static void GetPreviewTriadForJoint(int joint,
            out double a1x, out double a1y, out double a1z,
            out double a2x, out double a2y, out double a2z,
            out double a3x, out double a3y, out double a3z)
        {
            var map = _perJoint;
            double[] angles;
            // Angles are used as X, Y, Z in that order. A missing entry, a null array or fewer
            // than three values falls back to the shared preview triad.
            if (map != null && map.TryGetValue(joint, out angles) && angles != null && angles.Length >= 3)
            {
                GlRestraints.BuildJointLocalTriad(angles[0], angles[1], angles[2],
                    out a1x, out a1y, out a1z, out a2x, out a2y, out a2z, out a3x, out a3y, out a3z);
            }
            else
            {
                GetPreviewTriad(out a1x, out a1y, out a1z, out a2x, out a2y, out a2z, out a3x, out a3y, out a3z);
            }
        }

        public static void RefreshOpenGl()
        {
            // Redraw failures are swallowed so that no setter throws because of rendering.
            try
            {
                RenderForm.SoftRedrawAllOpenGlHosts();
            }
            catch { }
        }
    }
}
