/*
 * Holds one static camera for an OpenGL 3D preview and turns mouse, wheel and key input into
 * projection and model-view matrices. It has two modes, chosen by EyeIsRelativeToOrbit. In look-at
 * mode the eye fields are an offset from an orbit pivot, and that pivot is the model bounding-box
 * center plus a pan offset. In free-fly mode angleX and angleY rotate the scene and the eye fields
 * hold the negated eye position. PlaceCamera builds the projection from the viewport and the
 * orthographic or perspective setting, and ApplyMatrices builds the model-view; the orbit, pan and
 * zoom handlers change the eye, pan and scale in between. Model bounds are mapped from model axes
 * (X, Y, Z up) to GL axes (X, Z, −Y) and also feed a sky anchor and an optional push to the
 * authoring-view globals.
 */
using System;
using System.Drawing;
using Tao.OpenGl;
namespace MIBEZO
{
    /// <summary>
    /// The instance methods (PlaceCamera, Update, ApplyMatrices and the mouse and wheel handlers)
    /// read and write the same static fields as the static helpers, so every instance drives one
    /// shared camera.
    /// </summary>
    public class Camara
    {
        /// <summary>
        /// World units moved per key step in Update (tripled for the 100 and 200 codes) and per
        /// free-fly wheel step; FitViewToModel resets it to radius × 0.018, clamped to 0.12..2.5.
        /// </summary>
        public static float forwardSpeed=0.2f;
        public static float rotationSpeed=0.2f;
        /// <summary>
        /// In look-at mode these are the eye's offset from the orbit center, so the eye sits at
        /// OrbitCenter + eye. In free-fly mode ApplyMatrices translates by them directly, so they
        /// hold the negated eye position.
        /// </summary>
        public static float eyex; public static float eyey; public static float eyez;
        /// <summary>
        /// angleX is pitch and angleY is yaw, in degrees, used by the free-fly matrix and key
        /// movement. Update and SwitchToFpsMode clamp pitch to ±89. Opened becomes 1 after the
        /// first Update, and only then does Update apply mouse rotation.
        /// </summary>
        public static float angleY; public static float angleX; public static int Opened;
        /// <summary>
        /// PlaceCamera keeps both sizes at 1 or more, and readers clamp them again, so the aspect
        /// and per-pixel divisions never divide by zero.
        /// </summary>
        public static int ViewportWidth = 1;
        public static int ViewportHeight = 1;
        /// <summary>
        /// Gate for PushEyeToAuthoringView; while false that method returns false and writes
        /// nothing.
        /// </summary>
        public static bool SyncPreviewToAuthoring = false;

        /// <summary>
        /// Derived value: SyncOrbitCenterFromModelAndPan sets it to ModelCenter + PanOffset and
        /// clears HasOrbitCenter when there is no model center.
        /// </summary>
        public static float OrbitCenterX;
        public static float OrbitCenterY;
        public static float OrbitCenterZ;
        public static bool HasOrbitCenter;
        /// <summary>
        /// Center of the bounds from TryGetModelAabb, in GL axes; orbit drags and wheel zoom leave
        /// it alone and move only the pan.
        /// </summary>
        public static float ModelCenterX;
        public static float ModelCenterY;
        public static float ModelCenterZ;
        public static bool HasModelCenter;
        /// <summary>
        /// Pan offset from the model center; PanFromMouseDelta shifts it, orbit drags rotate it,
        /// and ZoomTowardScreenPoint corrects it so the point under the cursor stays fixed.
        /// </summary>
        public static float PanOffsetX;
        public static float PanOffsetY;
        public static float PanOffsetZ;

        /// <summary>
        /// Sets the projection matrix for the given viewport; in perspective the planes depend on
        /// the current eye length, so call it again after a zoom changes that length.
        /// </summary>
        public void PlaceCamera(int width, int height)
        {
            ViewportWidth = Math.Max(1, width);
            ViewportHeight = Math.Max(1, height);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            // Pops any leftover projection matrices so the identity below replaces the base matrix
            // and the stack cannot keep growing between resizes.
            CollapseMatrixStackToBase();
            Gl.glLoadIdentity();
            // Example: 800 × 600 gives 1.333; the height check cannot fail after the clamp above,
            // but keeps a 1.0 fallback.
            float aspect = ViewportHeight > 0 ? ViewportWidth / (float)ViewportHeight : 1f;
            if (Myglobals.View3dGlPerspective == 0)
            {
                // The negated comparison also catches NaN, not only zero or negative, and seeds
                // the scale from the eye distance.
                if (!(OrthographicHalfHeight > 0f))
                    ResetOrthographicScaleFromEye();
                float halfH = Math.Max(0.001f, OrthographicHalfHeight);
                float halfW = halfH * aspect;
                // Symmetric box about the view axis; halfW follows the aspect so that world units
                // have the same size on both screen axes.
                Gl.glOrtho(-halfW, halfW, -halfH, halfH, 0.1f, 5000.0);
            }
            else
            {
                float zNear, zFar;
                GetPerspectiveClipPlanes(out zNear, out zFar);
                // The 50° vertical field of view is twice the 25° half-angle that
                // GetFrustumHalfExtents uses, so pan and zoom per pixel match what is drawn.
                Glu.gluPerspective(50.0, aspect, zNear, zFar);
            }

            // Before the GL view counts as opened, the camera starts in look-at mode at offset
            // (30, 20, 30), about 46.9 units from the pivot.
            if (Myglobals.GLopened == 0)
            {
                EyeIsRelativeToOrbit = true;
                eyex = 30f;
                eyey = 20f;
                eyez = 30f;
                angleX = 25f;
                angleY = 140f;
            }
        }

        /// <summary>
        /// Pops at most 16 times, so a stack that never reports depth 1 cannot loop forever.
        /// </summary>
        private static void CollapseMatrixStackToBase()
        {
            int[] depth = new int[1];
            for (int guard = 0; guard < 16; guard++)
            {
                Gl.glGetIntegerv(Gl.GL_PROJECTION_STACK_DEPTH, depth);
                if (depth[0] <= 1) return;
                Gl.glPopMatrix();
            }
        }

        /// <summary>
        /// World distance one pixel covers on the orbit-center plane; example halfH 10 on a
        /// 500-pixel viewport gives 2 × 10 / 500 = 0.04 units per pixel.
        /// </summary>
        public static void GetPanWorldPerPixel(out float perPixelX, out float perPixelY)
        {
            float halfW, halfH;
            GetFrustumHalfExtents(out halfW, out halfH);
            int w = Math.Max(1, ViewportWidth);
            int h = Math.Max(1, ViewportHeight);
            perPixelX = 2f * halfW / w;
            perPixelY = 2f * halfH / h;
        }
        public static void GetFrustumHalfExtents(out float halfW, out float halfH)
        {
            int w = Math.Max(1, ViewportWidth);
            int h = Math.Max(1, ViewportHeight);
            // An eye length of 0.001 or less, or NaN, falls back to 30 so the extents never
            // collapse to zero.
            float eyeLen = EyeOffsetLength();
            if (!(eyeLen > 0.001f))
                eyeLen = 30f;
            if (Myglobals.View3dGlPerspective == 0)
            {
                if (!(OrthographicHalfHeight > 0f))
                    ResetOrthographicScaleFromEye();
                halfH = Math.Max(0.001f, OrthographicHalfHeight);
            }
            else
                halfH = eyeLen * (float)Math.Tan(25.0 * Math.PI / 180.0);
            // Width follows the viewport aspect, as in PlaceCamera.
            halfW = halfH * (w / (float)h);
        }

        /// <summary>Perspective near/far from current eye distance; far stays beyond ETABS axes but near rises for close zoom (reduces footpath Z-fighting).</summary>
        public static void GetPerspectiveClipPlanes(out float zNear, out float zFar)
        {
            // Same 30-unit fallback as GetFrustumHalfExtents, so a zero eye still gives usable
            // planes.
            float eyeLen = EyeOffsetLength();
            if (!(eyeLen > 0.001f))
                eyeLen = 30f;
            // Near plane is 2% of the eye distance, at least 0.05; far is 80 × distance, at least
            // 200 × near. Example distance 10 gives near 0.2 and far 800.
            zNear = Math.Max(0.05f, eyeLen * 0.02f);
            zFar = Math.Max(zNear * 200f, eyeLen * 80f);
            // Far is held to 500..20000; example distance 1 gives near 0.05 and far 80, raised to
            // 500.
            if (zFar < 500f)
                zFar = 500f;
            if (zFar > 20000f)
                zFar = 20000f;
            // Once far reaches the 20000 cap near can catch up, for example distance 12000 gives
            // near 240 ≥ 200, so near becomes 100 and the far/near ratio stays at 200.
            if (zNear >= zFar * 0.01f)
                zNear = Math.Max(0.05f, zFar * 0.005f);
        }

        /// <summary>The eye counts as near-vertical when its horizontal share is at most this fraction of its length.</summary>
        public const float NearVerticalSin = 0.10f;

        /// <summary>Ortho half-height (world units) for framing model; only used when Myglobals.View3dGlPerspective == 0.</summary>
        public static float OrthographicHalfHeight = 0f;

        /// <summary>
        /// A zero-length eye counts as vertical. Example eye (0, 10, 0.5): horizontal 0.5 ≤ 0.1 ×
        /// 10.01, so true.
        /// </summary>
        public static bool IsNearVerticalEye()
        {
            float len = EyeOffsetLength();
            if (len < 1e-6f)
                return true;
            // Horizontal part of the eye offset in the GL X–Z plane, since Y is up here.
            float horiz = (float)Math.Sqrt(eyex * eyex + eyez * eyez);
            return horiz <= NearVerticalSin * len;
        }

        /// <summary>Snapshot orbit yaw before a drag (reserved; yaw is now sourced from eye position every frame).</summary>
        public static void BeginOrbitGesture()
        {
            // Same as EndOrbitGesture: refreshes OrbitYawDeg only when the eye is not near
            // vertical.
            SyncOrbitYawFromEyeIfPossible();
        }

        /// <summary>Refresh orbit yaw from eye — safe to call when orbit interaction ends.</summary>
        public static void EndOrbitGesture()
        {
            SyncOrbitYawFromEyeIfPossible();
        }

        /// <summary>Orbit yaw (degrees) of the scene camera around the vertical axis.</summary>
        public static double OrbitYawDeg = 0.0;

        /// <summary>Screen-right in the horizontal plane (eye ring) and a horizontal up vector for a near-vertical eye.</summary>
        public static void GetNearVerticalBasis(out double upX, out double upY, out double upZ,
            out float rightX, out float rightZ)
        {
            // Right is (cos yaw, 0, sin yaw), the same vector GetViewAxes builds from a tilted
            // eye, so an eye passing over the pole keeps the last screen-right.
            double yawRad = OrbitYawDeg * Math.PI / 180.0;
            double cosY = Math.Cos(yawRad);
            double sinY = Math.Sin(yawRad);
            rightX = (float)cosY;
            rightZ = (float)sinY;
            // With right fixed, up is the horizontal vector at 90° to it, negated when the eye is
            // below the pivot so the screen does not flip. Example yaw 0 above gives right (1, 0,
            // 0) and up (0, 0, −1).
            if (eyey >= 0f)
            {
                upX = sinY;
                upY = 0.0;
                upZ = -cosY;
            }
            else
            {
                upX = -sinY;
                upY = 0.0;
                upZ = cosY;
            }
        }
        /// <summary>Keep orbit yaw locked to the eye — ignore timer/parasitic matrix jitter while the camera is high.</summary>
        public static void SyncOrbitYawFromEyeIfPossible()
        {
            // Leaves OrbitYawDeg unchanged for a zero or near-vertical eye, where the yaw from
            // position is unstable.
            float len = EyeOffsetLength();
            if (len < 1e-6f)
                return;
            float horiz = (float)Math.Sqrt(eyex * eyex + eyez * eyez);
            if (horiz <= NearVerticalSin * len)
                return;
            // Yaw is atan2(−x, z), mapped to 0..360. Example eye (30, 20, 30): atan2(−30, 30) =
            // −45°, stored as 315°.
            double y = Math.Atan2(-(double)eyex, eyez) * 180.0 / Math.PI;
            if (y < 0)
                y += 360.0;
            OrbitYawDeg = y;
        }

        /// <summary>
        /// Right, Top, View-forward (look-at basis) from the eye. Right stays horizontal; Top is right × forward,
        /// falling back to the near-vertical basis when degenerate.
        /// </summary>
        public static void GetViewAxes(out float rx, out float ry, out float rz,
            out float ux, out float uy, out float uz,
            out float fx, out float fy, out float fz)
        {
            // Forward points from the eye toward the pivot; a length below 0.0001 is replaced by 1
            // so the division stays finite.
            float len = EyeOffsetLength();
            if (len < 0.0001f)
                len = 1f;
            fx = -eyex / len;
            fy = -eyey / len;
            fz = -eyez / len;

            float horiz = (float)Math.Sqrt(eyex * eyex + eyez * eyez);
            float rlen;
            // Uses the same 10% test as IsNearVerticalEye; a tilted eye always has horiz > 0 here,
            // so the divisions below are finite.
            bool nearVertical = horiz <= NearVerticalSin * len;

            if (!nearVertical)
            {
                // Right is the horizontal unit vector at 90° to the eye's horizontal direction.
                // Example eye (30, 20, 30): horiz 42.43 gives right (0.707, 0, −0.707).
                rx = eyez / horiz;
                rz = -eyex / horiz;
                ry = 0f;
                double desiredYaw = Math.Atan2(-(double)eyex, eyez) * 180.0 / Math.PI;
                if (desiredYaw < 0) desiredYaw += 360.0;
                // Side effect: each call with a tilted eye records the yaw, so the near-vertical
                // basis later continues from this heading.
                OrbitYawDeg = desiredYaw;
            }
            else
            {
                double ux0, uy0, uz0;
                float rxw, rzw;
                GetNearVerticalBasis(out ux0, out uy0, out uz0, out rxw, out rzw);
                rx = rxw;
                rz = rzw;
                ry = 0f;
            }

            // Up is right × forward with ry = 0. Example eye (30, 20, 30): forward (−0.64, −0.43,
            // −0.64) gives up about (−0.30, 0.90, −0.30), already unit length.
            ux = -rz * fy;
            uy = rz * fx - rx * fz;
            uz = rx * fy;
            rlen = (float)Math.Sqrt(ux * ux + uy * uy + uz * uz);
            // A zero forward vector (zero eye) leaves the cross product zero, so the horizontal up
            // from the near-vertical basis is used instead.
            if (rlen < 0.0001f)
            {
                double ux0, uy0, uz0;
                float rxw, rzw;
                GetNearVerticalBasis(out ux0, out uy0, out uz0, out rxw, out rzw);
                ux = (float)ux0; uy = (float)uy0; uz = (float)uz0;
            }
            else
            {
                ux /= rlen; uy /= rlen; uz /= rlen;
            }
        }

        /// <summary>Map a screen point onto the view plane through the orbit center.</summary>
        public static void ScreenToLookAtPlane(int mouseX, int mouseY, out float px, out float py, out float pz)
        {
            // The +0.5 samples the pixel center and Y is flipped because screen rows grow
            // downward. Example width 800, x 399 gives NDC −0.00125, almost the middle.
            int w = Math.Max(1, ViewportWidth), h = Math.Max(1, ViewportHeight);
            float ndcX = (mouseX + 0.5f) / w * 2f - 1f;
            float ndcY = 1f - (mouseY + 0.5f) / h * 2f;
            float halfW, halfH;
            GetFrustumHalfExtents(out halfW, out halfH);
            float rx, ry, rz, ux, uy, uz, fx, fy, fz;
            GetViewAxes(out rx, out ry, out rz, out ux, out uy, out uz, out fx, out fy, out fz);
            // Without an orbit center the plane passes through the origin.
            float cx = HasOrbitCenter ? OrbitCenterX : 0f;
            float cy = HasOrbitCenter ? OrbitCenterY : 0f;
            float cz = HasOrbitCenter ? OrbitCenterZ : 0f;
            // The result lies in the plane through the pivot spanned by right and up, scaled by
            // the same half extents as the projection, so equal pixels give equal world steps.
            px = cx + ndcX * halfW * rx + ndcY * halfH * ux;
            py = cy + ndcX * halfW * ry + ndcY * halfH * uy;
            pz = cz + ndcX * halfW * rz + ndcY * halfH * uz;
        }

        /// <summary>Syncing from the authoring view is not supported; always returns false.</summary>
        public static bool TrySyncFromAuthoringView()
        {
            return false;
        }

        public static void FitViewToModel()
        {
            // Passing true resets the pan, so the fitted pivot is the bounds center.
            float radius;
            ComputeOrbitCenterFromModel(out radius, true);
            // With no orbit center the camera centers on the origin with a radius of 20.
            if (!HasOrbitCenter)
            {
                EyeIsRelativeToOrbit = true;
                ModelCenterX = ModelCenterY = ModelCenterZ = 0f;
                PanOffsetX = PanOffsetY = PanOffsetZ = 0f;
                HasModelCenter = true;
                SyncOrbitCenterFromModelAndPan();
                radius = 20f;
            }
            SyncSkyAnchorFromModel();
            // Radius is held to at least 5; with a 10% margin plus 8% more it becomes the fit
            // range. Example radius 10 gives fitRange 11.8 and eye distance max(26.55, 15) =
            // 26.55.
            if (radius < 5f)
                radius = 5f;
            float fitRange = radius * 1.18f;
            float eye = Math.Max(fitRange * 2.25f, 15f);
            double yaw, pitch;
            // Reads the view cube's iso yaw and pitch and places the eye there at the fitted
            // distance.
            MIBEZO.Classes.View3D.View3DViewCube.GetFaceCameraAnglesPublic(MIBEZO.Classes.View3D.View3DViewCube.Face.Iso, out yaw, out pitch);
            GlViewCube.SetCamaraYawPitch(yaw, pitch, eye);
            float aspect = 1.5f;
            if (ViewportWidth > 0 && ViewportHeight > 0)
                aspect = ViewportWidth / (float)ViewportHeight;
            if (!(aspect > 0.05f)) aspect = 1.5f;
            // Portrait viewports scale the half-height by 1/aspect so the width still covers
            // fitRange; aspect 0.5 gives 23.6 while 1.5 gives 11.8.
            OrthographicHalfHeight = fitRange * Math.Max(1f, 1f / aspect);
            angleX = 28f;
            angleY = 140f;
            EyeIsRelativeToOrbit = true;
            // Key step scales with model size; radius 10 gives 0.18.
            forwardSpeed = Math.Max(0.12f, Math.Min(radius * 0.018f, 2.5f));
            rotationSpeed = 0.12f;
        }
        public static float EyeOffsetLength()
        {
            // Length of the eye vector; in look-at mode this is the distance to the pivot.
            return (float)Math.Sqrt(eyex * eyex + eyey * eyey + eyez * eyez);
        }
        public static void ResetOrthographicScaleFromEye()
        {
            float eyeLen = EyeOffsetLength();
            // Distances up to 1, or NaN, use 30, which gives 10.8.
            if (!(eyeLen > 1f)) eyeLen = 30f;
            OrthographicHalfHeight = Math.Max(0.001f, eyeLen * 0.36f);
        }
        /// <summary>
        /// Per-frame input step: turns the mouse delta and a button code into angle and position
        /// changes, then loads the model-view matrix.
        /// </summary>
        public void Update(int pressedButton)
        {
            Point x = RenderForm.MousePos;
            // Difference between the position stored in MainClass and RenderForm's current mouse
            // position, in pixels.
            int difX = MainClass.mouseX - x.X;
            int difY = MainClass.mouseY - x.Y;
            float moveX = 0;
            float moveY = 0;
            // With code 750 rotation uses a fixed 0.07 degrees per pixel with no pitch clamp, and
            // no movement below is applied.
            if (pressedButton == 750)
            {
                angleX -= 0.07f * difY;
                angleY -= 0.07f * difX;
            }
            if (!(pressedButton == 750))
            {
                // Rotation applies only after a previous Update set Opened, so the first call just
                // loads the matrix.
                if (Opened == 1)
                {
                    angleX -= rotationSpeed * difY;
                    angleY -= rotationSpeed * difX;
                    if (angleX > 89)
                    {
                        angleX = 89;
                    }
                    if (angleX < -89)
                    {
                        angleX = -89;
                    }
                }
                // Codes 5 and 6 only change height; every other non-zero code moves in the X–Z
                // plane first, and combined codes such as 15 or 46 do both.
                if ((pressedButton != 0) & !(pressedButton == 5) & !(pressedButton == 6))
                {
                    if (pressedButton == 100)//w
                    {
                        // Heading (−sin, cos) of angleY at triple speed. Example angleY 0 and
                        // forwardSpeed 0.2: moveX 0 and moveY 0.6.
                        moveX = -(float)Math.Sin(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed*3f;
                        moveY = (float)Math.Cos(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed*3f;
                    }
                    if (pressedButton == 200)//s
                    {
                        moveX = (float)Math.Sin(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed*3f;
                        moveY = -(float)Math.Cos(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed*3f;
                    }
                    if ((pressedButton == 1) | (pressedButton == 15) | (pressedButton == 16))//a
                    {
                        moveX = -(float)Math.Sin(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed;
                        moveY = (float)Math.Cos(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed;
                    }
                    if ((pressedButton == 2) | (pressedButton == 25) | (pressedButton == 26))//d
                    {
                        moveX = (float)Math.Sin(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed;
                        moveY = -(float)Math.Cos(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed;
                    }
                    if ((pressedButton == 3) | (pressedButton == 35) | (pressedButton == 36))//right
                    {
                        moveX = (float)Math.Cos(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed;
                        moveY = (float)Math.Sin(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed;
                    }
                    if ((pressedButton == 4) | (pressedButton == 45) | (pressedButton == 46))//left
                    {
                        moveX = -(float)Math.Cos(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed;
                        moveY = -(float)Math.Sin(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed;
                    }
                    // Diagonal codes add a forward or backward step to a sideways step, so the
                    // move is about 1.41 × forwardSpeed.
                    if (pressedButton == 13)//wa
                    {
                        moveX = -(float)Math.Sin(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed;
                        moveY = (float)Math.Cos(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed;
                        moveX += (float)Math.Cos(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed;
                        moveY += (float)Math.Sin(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed;
                    }
                    if (pressedButton == 14)//sa
                    {
                        moveX = -(float)Math.Sin(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed;
                        moveY = (float)Math.Cos(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed;
                        moveX -= (float)Math.Cos(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed;
                        moveY -= (float)Math.Sin(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed;
                    }
                    if (pressedButton == 23)//wd
                    {
                        moveX = (float)Math.Sin(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed;
                        moveY = -(float)Math.Cos(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed;
                        moveX += (float)Math.Cos(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed;
                        moveY += (float)Math.Sin(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed;
                    }
                    if (pressedButton == 24)//sd
                    {
                        moveX = (float)Math.Sin(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed;
                        moveY = -(float)Math.Cos(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed;
                        moveX -= (float)Math.Cos(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed;
                        moveY -= (float)Math.Sin(ShadowEngine.Helper.DegreeToRad(angleY)) * forwardSpeed;
                    }
                    // The move is added to the eye fields, which in free-fly mode hold the negated
                    // position, and eyey is left unchanged.
                    float tempPosX = eyex + moveX;
                    float tempPosZ = eyez + moveY;

                    eyex = tempPosX;
                    eyez = tempPosZ;
                }
                // Codes ending in 5 lower eyey and codes ending in 6 raise it, each by
                // forwardSpeed, kept inside about ±5000.
                if ((pressedButton == 5) | (pressedButton == 15) | (pressedButton == 25) | (pressedButton == 35) | (pressedButton == 45))//q
                {
                    if (eyey - 0.2f > -5000)
                    {
                        eyey -= forwardSpeed;
                    }
                }
                if ((pressedButton == 6) | (pressedButton == 16) | (pressedButton == 26) | (pressedButton == 36) | (pressedButton == 46))//e
                {
                    if (eyey + 0.2f < 5000)
                    {
                        eyey += forwardSpeed;
                    }
                }

            }
            // The matrix is rebuilt after the input is applied, and only then is Opened set for
            // the next call.
            ApplyMatrices();
            Opened = 1;

        }

        /// <summary>
        /// True selects look-at mode around the orbit center; false selects the angle-and-translate
        /// free-fly matrix.
        /// </summary>
        public static bool EyeIsRelativeToOrbit;
        public void ApplyMatrices()
        {
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();

            // Look-at needs both a pivot and an eye offset; otherwise the free-fly path runs.
            if (HasOrbitCenter && EyeIsRelativeToOrbit)
            {
                // GetViewAxes gives the up vector and also refreshes OrbitYawDeg for a tilted eye.
                GetViewAxes(out _, out _, out _, out float ux, out float uy, out float uz, out _, out _, out _);
                Glu.gluLookAt(
                    OrbitCenterX + eyex, OrbitCenterY + eyey, OrbitCenterZ + eyez,
                    OrbitCenterX,        OrbitCenterY,        OrbitCenterZ,
                    ux, uy, uz);
            }
            else
            {
                // Pitch about X, then yaw about Y, then translation by the negated eye position.
                Gl.glRotatef(angleX, 1, 0, 0);
                Gl.glRotatef(angleY, 0, 1, 0);
                Gl.glTranslatef(eyex, eyey, eyez);
            }
        }

        public static void SwitchToFpsMode()
        {
            float absX, absY, absZ;
            // Recovers the world eye from pivot + offset and points the angles along the look
            // direction. Example offset (30, 20, 30): yaw atan2(−30, 30) = −45° and pitch
            // −atan2(−20, 42.43) ≈ 25.2°.
            if (HasOrbitCenter && EyeIsRelativeToOrbit)
            {
                absX = OrbitCenterX + eyex;
                absY = OrbitCenterY + eyey;
                absZ = OrbitCenterZ + eyez;
                float vx = -eyex, vy = -eyey, vz = -eyez;
                float hz = (float)Math.Sqrt(vx * vx + vz * vz);
                angleY = (float)(Math.Atan2(vx, -vz) * 180.0 / Math.PI);
                angleX = (float)(-Math.Atan2(vy, Math.Max(hz, 0.0001f)) * 180.0 / Math.PI);
            }
            else
            {
                // Already in free-fly: the eye fields hold the negated position, so the next line
                // restores them unchanged.
                absX = -eyex; absY = -eyey; absZ = -eyez;
            }
            // Free-fly stores the negated position because ApplyMatrices translates by these
            // fields.
            eyex = -absX; eyey = -absY; eyez = -absZ;
            if (angleX > 89)  angleX = 89;
            if (angleX < -89) angleX = -89;
            EyeIsRelativeToOrbit = false;
            Opened = 1;
        }

        public static void SwitchToLookAtMode()
        {
            // Already in look-at mode: refits only when there is no pivot or the eye is within 1
            // unit of it.
            if (EyeIsRelativeToOrbit)
            {
                if (!HasOrbitCenter || EyeOffsetLength() < 1f)
                    FitViewToModel();
                return;
            }

            // Undoes the free-fly negation to get the world eye, then takes the model center (pan
            // kept) as pivot.
            float absX = -eyex, absY = -eyey, absZ = -eyez;
            float radius;
            ComputeOrbitCenterFromModel(out radius);
            if (!HasOrbitCenter) { FitViewToModel(); return; }

            // The offset keeps the eye's world position; the view direction becomes the line to
            // the pivot, whatever angleX and angleY held.
            eyex = absX - OrbitCenterX;
            eyey = absY - OrbitCenterY;
            eyez = absZ - OrbitCenterZ;
            EyeIsRelativeToOrbit = true;
            if (EyeOffsetLength() < 1f)
                FitViewToModel();
        }

        /// <summary>Apply a look-at model-view matrix from the authoring view's eye and rotate-point globals.</summary>
        public void ApplyAuthoringLookAtMatrices()
        {
            // The authoring globals use model axes with Z up; every point is mapped to GL as (x,
            // z, −y).
            double ex = Myglobals.EyeX;
            double ey = Myglobals.EyeY;
            double ez = Myglobals.EyeZ;
            double rx = Myglobals.RotatePointX3d;
            double ry = Myglobals.RotatePointY3d;
            double rz = Myglobals.RotatePointZ3d;
            // A rotate point at the origin is replaced by the orbit center, mapped from GL back to
            // model axes.
            if (Math.Abs(rx) < 1e-12 && Math.Abs(ry) < 1e-12 && Math.Abs(rz) < 1e-12 && HasOrbitCenter)
            {
                // GL orbit center is model (ETABS x, Z-up) — remap to classic
                rx = OrbitCenterX;
                ry = -OrbitCenterZ;
                rz = OrbitCenterY;
            }
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
            // Classic view: plan uses X right / −ETABS Y up; vertical uses Z up → GL (X, Z, −Y)
            double upY = 1.0, upZ = 0.0;
            double hx = ex - rx, hy = ey - ry;
            // Straight above or below the pivot, up lies in plan, flipped by side as in
            // GetNearVerticalBasis, so X stays to the right.
            if (hx * hx + hy * hy < 1e-12)
            {
                upY = 0.0;
                upZ = ez >= rz ? -1.0 : 1.0;
            }
            Glu.gluLookAt(ex, ez, -ey, rx, rz, -ry, 0.0, upY, upZ);
        }

        /// <summary>Perspective FOV (degrees) scaled from the current zoom against the last fit zoom, clamped to 10..75.</summary>
        public static float AuthoringFovDegrees()
        {
            // Zoom below 1 is treated as 1. Example: base 40 and zoom 80 give 22.5°; zoom 200
            // gives 9, raised to 10; zoom 20 gives 90, lowered to 75.
            double z = Myglobals.Zoom3d;
            if (z < 1.0) z = 1.0;
            double baseZoom = MIBEZO.Classes.View3D.View3DZoom.LastFitZoom;
            // A missing or invalid last-fit zoom uses 40 as baseline.
            if (!(baseZoom > 1.0)) baseZoom = 40.0;
            double fov = 45.0 * (baseZoom / z);
            if (fov < 10.0) fov = 10.0;
            if (fov > 75.0) fov = 75.0;
            return (float)fov;
        }

        /// <summary>
        /// Model bounding box center as the orbit pivot.
        /// </summary>
        public static void ComputeOrbitCenterFromModel()
        {
            float radius;
            ComputeOrbitCenterFromModel(out radius, false);
        }

        /// <summary>
        /// These overloads end in the main one below; they drop the radius and reset the pan only
        /// when asked.
        /// </summary>
        public static void ComputeOrbitCenterFromModel(bool resetPan)
        {
            float radius;
            ComputeOrbitCenterFromModel(out radius, resetPan);
        }

        public static void ComputeOrbitCenterFromModel(out float radius)
        {
            ComputeOrbitCenterFromModel(out radius, false);
        }

        public static void ComputeOrbitCenterFromModel(out float radius, bool resetPan)
        {
            // Both flags are cleared first, so when no bounds are found the camera has no model
            // center and no pivot.
            HasOrbitCenter = false;
            HasModelCenter = false;
            radius = 0f;

            float minX, minY, minZ, maxX, maxY, maxZ;
            if (!TryGetModelAabb(out minX, out minY, out minZ, out maxX, out maxY, out maxZ, true))
                return;

            ModelCenterX = 0.5f * (minX + maxX);
            ModelCenterY = 0.5f * (minY + maxY);
            ModelCenterZ = 0.5f * (minZ + maxZ);
            float dx = maxX - minX, dy = maxY - minY, dz = maxZ - minZ;
            // Radius is half the box diagonal. Example box 10 × 4 × 6: center at its middle and
            // radius 0.5 × √152 ≈ 6.16.
            radius = 0.5f * (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
            HasModelCenter = true;
            // Without a reset the old pan is kept, so the pivot is the new center plus the
            // previous offset.
            if (resetPan)
                PanOffsetX = PanOffsetY = PanOffsetZ = 0f;
            SyncOrbitCenterFromModelAndPan();
            SyncSkyAnchorFromModel();
        }

        /// <summary>
        /// World AABB in preview GL space (X right, Y up, Z toward viewer = -ETABS Y). FULL scope uses
        /// selected or visible element bounds (plus the structural grid); scoped previews use the scoped
        /// surface frames and frame joints. When <paramref name="forOrbitPivot"/> is true, grid-pick and
        /// explorer slice filtering are honoured.
        /// </summary>
        public static bool TryGetModelAabb(out float minX, out float minY, out float minZ,
            out float maxX, out float maxY, out float maxZ, bool forOrbitPivot = false)
        {
            // Running bounds, set from the first point the closure sees and widened by every later
            // one.
            float loX = 0, loY = 0, loZ = 0, hiX = 0, hiY = 0, hiZ = 0;
            bool any = false;
            Action<float, float, float> acc = delegate (float x, float y, float z)
            {
                if (!any)
                {
                    hiX = loX = x;
                    hiY = loY = y;
                    hiZ = loZ = z;
                    any = true;
                    return;
                }
                if (x < loX) loX = x; if (x > hiX) hiX = x;
                if (y < loY) loY = y; if (y > hiY) hiY = y;
                if (z < loZ) loZ = z; if (z > hiZ) hiZ = z;
            };

            // Both filters apply only for pivot and fit bounds, so ordinary bounds ignore grid
            // picks and slice filters.
            bool filterGridOrbitPivot = forOrbitPivot && GlSectionBox.IsPickFilteringActive;
            // Orbit pivot / fit-model bounds must match what draws when explorer is filtering slices or scope.
            bool filterExplorer = forOrbitPivot && GlExplorerSectionNav.ShouldFilterForSlicePlane;
            if (GlPreviewScope.IsFull)
            {
                bool fitToTestElements = false;
                bool fitRes = false;
                double gx0 = 0, gy0 = 0, gz0 = 0, gx1 = 0, gy1 = 0, gz1 = 0;
                // For the pivot, selected elements come first; visible elements are the fallback
                // when nothing is selected.
                if (forOrbitPivot)
                {
                    fitToTestElements = MIBEZO.Classes.View3D.View3DZoom.TryComputeSelectedElementBounds(
                        out gx0, out gy0, out gz0,
                        out gx1, out gy1, out gz1,
                        true,
                        filterGridOrbitPivot,
                        filterExplorer);
                    fitRes = fitToTestElements;
                }
                if (!fitRes)
                {
                    fitRes = MIBEZO.Classes.View3D.View3DZoom.TryComputeVisibleElementBounds(
                        out gx0, out gy0, out gz0,
                        out gx1, out gy1, out gz1,
                        true,
                        filterGridOrbitPivot,
                        filterExplorer);
                }
                if (fitRes)
                {
                    // Element bounds come in model axes and are stored as GL (x, z, −y).
                    acc((float)gx0, (float)gz0, -(float)gy0);
                    acc((float)gx1, (float)gz1, -(float)gy1);
                    acc((float)gx0, (float)gz1, -(float)gy1);
                    acc((float)gx1, (float)gz0, -(float)gy0);
                }
                else if (filterGridOrbitPivot)
                {
                    float gMinX, gMinY, gMinZ, gMaxX, gMaxY, gMaxZ;
                    GlSectionBox.GetWorldAabb(out gMinX, out gMinY, out gMinZ, out gMaxX, out gMaxY, out gMaxZ);
                    acc(gMinX, gMinY, gMinZ);
                    acc(gMaxX, gMaxY, gMaxZ);
                }
                // The structural grid is added only when it is drawn and no filter or selection
                // fit is active.
                if (GlAxesAndGrid.ShowAxesGrid && !filterGridOrbitPivot && !filterExplorer && !fitToTestElements)
                    AccStructuralGrid(acc);
            }
            else
            {
                // Scoped previews use only the allowed frames: surface frame points plus frame end
                // joints.
                AccSurfaceScopedFrames(acc);
                AccScopedFrameJoints(acc);
            }
            // With no points at all the default ±20 box gives finite bounds.
            if (!any)
                AccDefaultAxesGridExtent(acc);
            minX = loX; minY = loY; minZ = loZ;
            maxX = hiX; maxY = hiY; maxZ = hiZ;
            return any;
        }

        /// <summary>
        /// Adds both ends of each usable grid line at every story level height, mapped to GL (x,
        /// level, −y).
        /// </summary>
        static void AccStructuralGrid(Action<float, float, float> acc)
        {
            if (acc == null) return;
            if (!GlAxesAndGrid.ShowAxesGrid) return;
            int n = GridLine.OnX + GridLine.OnY + GridLine.OnXY;
            if (n < 1) return;
            int storyLevels = DROWcls.AllLevels;
            double[] lv = DROWcls.levelValue;
            // Without level data one level is used from a zeroed array, so lines sit at height 0.
            if (storyLevels < 1 || lv == null)
            {
                storyLevels = 1;
                lv = new double[2];
            }
            bool used = false;
            for (int i = 1; i <= n; i++)
            {
                MIBEZO.Classes.StructuralGridLine g;
                // An index whose lookup throws is skipped and does not stop the walk.
                try { g = MIBEZO.Core.Model.GridStoreAccess.EnsureGridLine(i); }
                catch { continue; }
                // Lines with a Visible value other than 0 are skipped, as are lines shorter than
                // 1e-4 units.
                if (g == null || g.Visible != 0)
                    continue;
                double dx = g.X2Real - g.X1Real;
                double dy = g.Y2Real - g.Y1Real;
                if (dx * dx + dy * dy < 1e-8)
                    continue;
                used = true;
                for (int L = 1; L <= storyLevels; L++)
                {
                    float z = 0f;
                    if (L >= 0 && L < lv.Length)
                        z = (float)lv[L];
                    acc((float)g.X1Real, z, -(float)g.Y1Real);
                    acc((float)g.X2Real, z, -(float)g.Y2Real);
                }
            }
            // When no line passes the checks the default ±20 box is used instead.
            if (!used)
                AccDefaultAxesGridExtent(acc);
        }

        /// <summary>No reliable grid in the shell—keep a modest horizontal box around the origin (no X/Y axes in GL).</summary>
        static void AccDefaultAxesGridExtent(Action<float, float, float> acc)
        {
            // Four corners of a 40 × 40 square at height 0 in GL X–Z; its half diagonal is about
            // 28.3, the radius a fit then uses.
            if (acc == null) return;
            acc(-20f, 0f,  20f);
            acc( 20f, 0f, -20f);
            acc(-20f, 0f, -20f);
            acc( 20f, 0f,  20f);
        }

        /// <summary>Orbit center = model center + pan. Called after model center or pan *intentionally* changes.</summary>
        public static void SyncOrbitCenterFromModelAndPan()
        {
            // Keeps the rule OrbitCenter = ModelCenter + PanOffset; with no model center the pivot
            // is cleared.
            if (!HasModelCenter)
            {
                HasOrbitCenter = false;
                return;
            }
            OrbitCenterX = ModelCenterX + PanOffsetX;
            OrbitCenterY = ModelCenterY + PanOffsetY;
            OrbitCenterZ = ModelCenterZ + PanOffsetZ;
            HasOrbitCenter = true;
        }

        /// <summary>
        /// Called when model geometry changes (scope, Update Model): recomputes the model center and, if an
        /// orbit center existed, adjusts the pan so the orbit center stays where it was.
        /// </summary>
        public static void RetargetModelCenterPreserveLookAt()
        {
            // The old pivot is saved first because ComputeOrbitCenterFromModel clears the flag and
            // sets a new center.
            float oldOx = OrbitCenterX, oldOy = OrbitCenterY, oldOz = OrbitCenterZ;
            bool hadOrbit = HasOrbitCenter;
            float radius;
            ComputeOrbitCenterFromModel(out radius);
            if (!HasModelCenter)
                return;
            if (hadOrbit)
            {
                // New pan = old pivot − new center. Example old pivot (5, 0, 5) and new center (8,
                // 0, 2) give pan (−3, 0, 3), so the pivot stays at (5, 0, 5).
                PanOffsetX = oldOx - ModelCenterX;
                PanOffsetY = oldOy - ModelCenterY;
                PanOffsetZ = oldOz - ModelCenterZ;
                SyncOrbitCenterFromModelAndPan();
            }
            SyncSkyAnchorFromModel();
        }

        static void AccScopedFrameJoints(Action<float, float, float> acc)
        {
            // Adds each allowed frame's two end joints in GL axes; joint indices below 1 are
            // skipped.
            int nf = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
            for (int f = 1; f <= nf; f++)
            {
                if (!GlPreviewScope.IsFrameAllowed(f)) continue;
                int j1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(f);
                int j2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(f);
                if (j1 >= 1) acc((float)MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(j1), (float)MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(j1), -(float)MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(j1));
                if (j2 >= 1) acc((float)MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(j2), (float)MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(j2), -(float)MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(j2));
            }
        }

        /// <summary>
        /// Sky recenter pivot in GL Y-up space (gx = model X, gy = model Z, gz = -model Y).
        /// Uses ModelCenterX/Y/Z when the model center is known; otherwise OrbitCenter*.
        /// </summary>
        public static float SkyAnchorX = 0f, SkyAnchorY = 0f, SkyAnchorZ = 0f;
        /// <summary>
        /// True once either sync method has set an anchor; when neither center exists the anchor
        /// keeps its last value.
        /// </summary>
        public static bool HasSkyAnchor;
        public static void SyncSkyAnchorFromModel()
        {
            // The model center wins; the two sync methods hand off only on opposite HasModelCenter
            // values, so they cannot call each other in a loop.
            if (!HasModelCenter) { SyncSkyAnchorFromOrbit(); return; }
            SkyAnchorX = ModelCenterX;
            SkyAnchorY = ModelCenterY;
            SkyAnchorZ = ModelCenterZ;
            HasSkyAnchor = true;
        }
        public static void SyncSkyAnchorFromOrbit()
        {
            // Uses the orbit center only when no model center exists.
            if (HasModelCenter) { SyncSkyAnchorFromModel(); return; }
            if (!HasOrbitCenter) return;
            SkyAnchorX = OrbitCenterX;
            SkyAnchorY = OrbitCenterY;
            SkyAnchorZ = OrbitCenterZ;
            HasSkyAnchor = true;
        }

        static void AccSurfaceScopedFrames(Action<float, float, float> acc)
        {
            int n = SurfaceFrame.Number;
            // Arrays are 1-based; a surface is skipped when its owning frame (InFrame) is not
            // allowed in the scope.
            if (n <= 0 || SurfaceFrame.PointNumbers == null || SurfaceFrame.XReal == null) return;
            for (int k = 1; k <= n; k++)
            {
                if (!GlPreviewScope.IsFrameAllowed(SurfaceFrame.InFrame[k])) continue;
                int sn = SurfaceFrame.PointNumbers[k];
                for (int m = 1; m <= sn; m++)
                    acc((float)SurfaceFrame.XReal[k, m], (float)SurfaceFrame.ZReal[k, m], -(float)SurfaceFrame.YReal[k, m]);
            }
        }
        static void AccSurface(int count, MIBEZO.Core.Model.SurfaceShellInt1D pointNumbers, MIBEZO.Core.Model.SurfaceShellDouble2D x, MIBEZO.Core.Model.SurfaceShellDouble2D y, MIBEZO.Core.Model.SurfaceShellDouble2D z, Action<float, float, float> acc)
        {
            if (count <= 0 || pointNumbers == null || x == null) return;
            for (int k = 1; k <= count; k++)
            {
                int n = pointNumbers[k];
                for (int m = 1; m <= n; m++) acc((float)x[k, m], (float)z[k, m], -(float)y[k, m]);
            }
        }
        static void AccSurface(int count, MIBEZO.Core.Model.SurfaceFrameInt1D pointNumbers, MIBEZO.Core.Model.SurfaceFrameDouble2D x, MIBEZO.Core.Model.SurfaceFrameDouble2D y, MIBEZO.Core.Model.SurfaceFrameDouble2D z, Action<float, float, float> acc)
        {
            if (count <= 0 || pointNumbers == null || x == null) return;
            for (int k = 1; k <= count; k++)
            {
                int n = pointNumbers[k];
                for (int m = 1; m <= n; m++) acc((float)x[k, m], (float)z[k, m], -(float)y[k, m]);
            }
        }
        static void AccSurface(int count, MIBEZO.Core.Model.SurfaceArchWallInt1D pointNumbers, MIBEZO.Core.Model.SurfaceArchWallDouble2D x, MIBEZO.Core.Model.SurfaceArchWallDouble2D y, MIBEZO.Core.Model.SurfaceArchWallDouble2D z, Action<float, float, float> acc)
        {
            if (count <= 0 || pointNumbers == null || x == null) return;
            for (int k = 1; k <= count; k++)
            {
                int n = pointNumbers[k];
                for (int m = 1; m <= n; m++) acc((float)x[k, m], (float)z[k, m], -(float)y[k, m]);
            }
        }
        static void AccSurface(int count, MIBEZO.Core.Model.SurfaceStairInt1D pointNumbers, MIBEZO.Core.Model.SurfaceStairDouble2D x, MIBEZO.Core.Model.SurfaceStairDouble2D y, MIBEZO.Core.Model.SurfaceStairDouble2D z, Action<float, float, float> acc)
        {
            if (count <= 0 || pointNumbers == null || x == null) return;
            for (int k = 1; k <= count; k++)
            {
                int n = pointNumbers[k];
                for (int m = 1; m <= n; m++) acc((float)x[k, m], (float)z[k, m], -(float)y[k, m]);
            }
        }
        static void AccSurface(int count, MIBEZO.Core.Model.SurfaceRoofInt1D pointNumbers, MIBEZO.Core.Model.SurfaceRoofDouble2D x, MIBEZO.Core.Model.SurfaceRoofDouble2D y, MIBEZO.Core.Model.SurfaceRoofDouble2D z, Action<float, float, float> acc)
        {
            if (count <= 0 || pointNumbers == null || x == null) return;
            for (int k = 1; k <= count; k++)
            {
                int n = pointNumbers[k];
                for (int m = 1; m <= n; m++) acc((float)x[k, m], (float)z[k, m], -(float)y[k, m]);
            }
        }

        static void AccSurface(int count, int[] pointNumbers, double[,] x, double[,] y, double[,] z, Action<float, float, float> acc)
        {
            if (count <= 0 || pointNumbers == null || x == null) return;
            for (int k = 1; k <= count; k++)
            {
                int n = pointNumbers[k];
                for (int m = 1; m <= n; m++) acc((float)x[k, m], (float)z[k, m], -(float)y[k, m]);
            }
        }

        /// <summary>Push the preview eye and orbit pivot into the authoring view globals. No-op when SyncPreviewToAuthoring is false.</summary>
        public static bool PushEyeToAuthoringView()
        {
            // With look-at active the pivot and absolute eye are mapped from GL (x, y, z) to model
            // axes as (x, −z, y).
            if (!SyncPreviewToAuthoring) return false;
            float gx = eyex, gy = eyey, gz = eyez;
            if (HasOrbitCenter && EyeIsRelativeToOrbit)
            {
                gx += OrbitCenterX;
                gy += OrbitCenterY;
                gz += OrbitCenterZ;
                Myglobals.RotatePointX3d = OrbitCenterX;
                Myglobals.RotatePointY3d = -OrbitCenterZ;
                Myglobals.RotatePointZ3d = OrbitCenterY;
            }
            Myglobals.EyeX = gx;
            Myglobals.EyeY = -gz;
            Myglobals.EyeZ = gy;
            // Mirror the preview orbit onto the classic globals without adopting a new fit baseline.
            MIBEZO.Classes.View3D.View3DOrbitCamera.ApplyAngles(angleY, angleX, 3.5f, true, false);
            return true;
        }

        /// <summary>Orbit from mouse deltas (pixels), each delta clamped to ±48.</summary>
        public void OrbitFromMouseDelta(int difX, int difY, float speedScale)
        {
            // Each axis is held to ±48 pixels so one jerky event cannot spin the view; a zero
            // delta returns.
            float dx = difX, dy = difY;
            if (dx > 48f) dx = 48f; else if (dx < -48f) dx = -48f;
            if (dy > 48f) dy = 48f; else if (dy < -48f) dy = -48f;
            if (dx == 0f && dy == 0f) return;

            // Degrees per pixel; example rotationSpeed 0.12 and scale 1 give 0.102, so 10 pixels
            // turn about 1°.
            float increment = rotationSpeed * speedScale * 0.85f;
            // Free-fly mode changes only the angles, with no pitch clamp here.
            if (!HasOrbitCenter || !EyeIsRelativeToOrbit)
            {
                angleX += increment * dy;
                angleY += increment * dx;
            }
            else
            {
                // Keep fixed world pan: rotate PanOffset direction when eye-relative orbits around fixed model.
                if (!HasModelCenter)
                {
                    // Sets up a model center at the pivot with zero pan, so later pan rotation has
                    // an origin.
                    ModelCenterX = OrbitCenterX; ModelCenterY = OrbitCenterY; ModelCenterZ = OrbitCenterZ;
                    PanOffsetX = PanOffsetY = PanOffsetZ = 0f;
                    HasModelCenter = true;
                }

                double yawFrom, pitchFrom;
                GlViewCube.GetCamaraYawPitch(out yawFrom, out pitchFrom);
                // Orbit distance is kept, at least 1, while yaw and pitch change.
                float orbitDist = EyeOffsetLength();
                if (orbitDist < 1f)
                    orbitDist = 1f;
                double dYaw = (0.0 - (double)(increment * dx)); // horizontal drag -> left/right turn (negated for inverted horizontal)
                double dPitch = (double)(increment * dy); // vertical drag -> up/down turn

                // The pan offset is rotated by the same deltas before the eye moves, so a panned
                // pivot turns with the view.
                ApplyPanYawPitchDelta(yawFrom, dYaw, dPitch);

                double yaw = yawFrom + dYaw;
                double pitch = pitchFrom + dPitch;
                // Pitch is held to 0..180 before the eye is placed at the new angles.
                if (pitch < 0) pitch = 0;
                if (pitch > 180) pitch = 180;
                GlViewCube.SetCamaraYawPitch(yaw, pitch, orbitDist);
                SyncOrbitCenterFromModelAndPan();
                // Keep display angles in sync for model floor or UI that reads angleX/angleY.
                angleY += increment * dx;
                angleX += increment * dy;
                EyeIsRelativeToOrbit = true;
            }
        }

        /// <summary>
        /// Rotates (x, z) about the Y axis; 90° takes (1, 0, 0) to (0, 0, −1), and y is untouched.
        /// </summary>
        static void ApplyRy(ref float x, ref float y, ref float z, float deg)
        {
            double r = ShadowEngine.Helper.DegreeToRad(deg);
            float cr = (float)Math.Cos(r), sr = (float)Math.Sin(r);
            float nx = cr * x + sr * z, nz = -sr * x + cr * z;
            x = nx; z = nz;
        }

        /// <summary>Rotate the pan offset by the same yaw/pitch deltas the eye uses, so the orbit pivot follows the view.</summary>
        public static void ApplyPanYawPitchDelta(double yawFromDeg, double yawDeltaDeg, double pitchDeltaDeg)
        {
            // Does nothing without a model center or pivot.
            if (!HasModelCenter && !HasOrbitCenter) return;
            if (!HasModelCenter)
            {
                // Fallback so the pivot offset has a stable origin when FitView hasn't computed bounds yet.
                ModelCenterX = OrbitCenterX; ModelCenterY = OrbitCenterY; ModelCenterZ = OrbitCenterZ;
                PanOffsetX = PanOffsetY = PanOffsetZ = 0f;
                HasModelCenter = true;
            }

            // The pitch axis comes from the yaw before this drag's turn.
            double yawFromRad = yawFromDeg * Math.PI / 180.0;
            float cosY = (float)Math.Cos(yawFromRad);
            float sinY = (float)Math.Sin(yawFromRad);

            // Yaw the pivot offset around world-up (+Y here) by -yawDelta.
            ApplyRy(ref PanOffsetX, ref PanOffsetY, ref PanOffsetZ, (float)(-yawDeltaDeg));

            // Pitch delta spins around the horizontal right axis (cosY, 0, sinY).
            if (Math.Abs(pitchDeltaDeg) > 1e-10)
            {
                RotateVecAroundAxis(ref PanOffsetX, ref PanOffsetY, ref PanOffsetZ,
                    cosY, 0f, sinY, (float)pitchDeltaDeg);
            }

            SyncOrbitCenterFromModelAndPan();
        }

        /// <summary>Rodrigues rotation around a unit axis (ax, ay, az).</summary>
        static void RotateVecAroundAxis(ref float x, ref float y, ref float z,
            float ax, float ay, float az, float deg)
        {
            // Rodrigues formula v·c + (a × v)·s + a·(a·v)·(1 − c); example axis (1, 0, 0), 90°, v
            // (0, 1, 0) gives (0, 0, 1). The axis must be unit length.
            double r = ShadowEngine.Helper.DegreeToRad(deg);
            float c = (float)Math.Cos(r), s = (float)Math.Sin(r);
            float vDotA = ax * x + ay * y + az * z;
            float crsX = ay * z - az * y, crsY = az * x - ax * z, crsZ = ax * y - ay * x;
            float omc = 1f - c;
            x = x * c + crsX * s + ax * vDotA * omc;
            y = y * c + crsY * s + ay * vDotA * omc;
            z = z * c + crsZ * s + az * vDotA * omc;
        }

        /// <summary>Pan from mouse deltas: moves the orbit pivot in look-at mode, or the eye in free-fly mode.</summary>
        public void PanFromMouseDelta(int difX, int difY, float speedScale)
        {
            // Turns pixel deltas into world moves using the per-pixel size of the pivot plane.
            if (difX == 0 && difY == 0) return;
            float perPixX, perPixY;
            GetPanWorldPerPixel(out perPixX, out perPixY);

            if (!HasOrbitCenter || !EyeIsRelativeToOrbit)
            {
                // Legacy free-fly — mouse dx moves along camera right, dy moves vertically.
                double ry = ShadowEngine.Helper.DegreeToRad(angleY);
                // Free-fly: X drag moves along (cos, sin) of angleY and Y drag changes height,
                // both on the negated-position fields.
                float cosR = (float)Math.Cos(ry);
                float sinR = (float)Math.Sin(ry);
                eyex -= difX * cosR * perPixX;
                eyez -= difX * sinR * perPixX;
                eyey += difY * perPixY;
                return;
            }

            // Sets up a model center with zero pan so the pan change below has an origin.
            if (!HasModelCenter)
            {
                ModelCenterX = OrbitCenterX;
                ModelCenterY = OrbitCenterY;
                ModelCenterZ = OrbitCenterZ;
                PanOffsetX = PanOffsetY = PanOffsetZ = 0f;
                HasModelCenter = true;
            }

            float rxv, ryv, rz, uxv, uyv, uzv, fx, fy, fz;
            GetViewAxes(out rxv, out ryv, out rz, out uxv, out uyv, out uzv, out fx, out fy, out fz);
            // Right has no Y part, so X drag changes only PanOffsetX and Z. Example 0.04 per
            // pixel, 10 pixels, right (1, 0, 0): PanOffsetX falls by 0.4.
            PanOffsetX -= difX * rxv * perPixX;
            PanOffsetZ -= difX * rz * perPixX;
            PanOffsetX += difY * uxv * perPixY;
            PanOffsetY += difY * uyv * perPixY;
            PanOffsetZ += difY * uzv * perPixY;
            SyncOrbitCenterFromModelAndPan();
        }

        /// <summary>Zoom along the camera axis (orthographic scale, orbit distance, or free-fly step).</summary>
        public void ZoomAlongView(int wheelDelta)
        {
            // One step per 120 units of wheel delta, at least one; 240 gives two steps. A zero
            // delta counts as one outward step.
            int n = Math.Abs(wheelDelta) / 120;
            if (n < 1) n = 1;
            if (HasOrbitCenter && EyeIsRelativeToOrbit)
            {
                if (Myglobals.View3dGlPerspective == 0)
                {
                    // 12% in / 14% out per wheel step.
                    if (!(OrthographicHalfHeight > 0f)) ResetOrthographicScaleFromEye();
                    // Orthographic zoom scales only the half-height, held to 0.001..5000; two
                    // inward steps multiply it by 0.88² ≈ 0.774.
                    float wheelZoom = wheelDelta > 0 ? (float)Math.Pow(0.88, n) : (float)Math.Pow(1.14, n);
                    OrthographicHalfHeight *= wheelZoom;
                    if (OrthographicHalfHeight < 0.001f) OrthographicHalfHeight = 0.001f;
                    if (OrthographicHalfHeight > 5000f) OrthographicHalfHeight = 5000f;
                    return;
                }
                float oldLen = EyeOffsetLength();
                if (oldLen < 0.001f) oldLen = 1f;
                // Perspective zoom scales the eye offset and keeps its direction, with length held
                // to 1..5000; example 46.9 becomes about 41.3 after one inward step.
                float zoomScale = wheelDelta > 0 ? (float)Math.Pow(0.88, n) : (float)Math.Pow(1.14, n);
                float newLen = oldLen * zoomScale;
                if (newLen < 1f) newLen = 1f;
                if (newLen > 5000f) newLen = 5000f;
                float mul = newLen / oldLen;
                eyex *= mul; eyey *= mul; eyez *= mul;
                return;
            }

            // Free-fly zoom steps 1.6 × n × forwardSpeed along the same heading as forward key
            // movement.
            float step = (wheelDelta > 0 ? 1.6f : -1.6f) * n;
            double rad = ShadowEngine.Helper.DegreeToRad(angleY);
            eyex += -(float)Math.Sin(rad) * forwardSpeed * step;
            eyez += (float)Math.Cos(rad) * forwardSpeed * step;
        }

        /// <summary>
        /// Scroll zoom at the view-plane point under the screen position so the model follows the crosshair.
        /// </summary>
        public void ZoomTowardScreenPoint(int mouseX, int mouseY, int viewW, int viewH, int wheelDelta)
        {
            // Sizes of 1 or less are ignored and the last viewport size is kept.
            if (viewW > 1) ViewportWidth = viewW;
            if (viewH > 1) ViewportHeight = viewH;
            if (!HasOrbitCenter || !EyeIsRelativeToOrbit)
            {
                ZoomAlongView(wheelDelta);
                return;
            }
            // Establish model center/pan from the current orbit center so the look-at is preserved.
            if (!HasModelCenter)
            {
                ModelCenterX = OrbitCenterX;
                ModelCenterY = OrbitCenterY;
                ModelCenterZ = OrbitCenterZ;
                PanOffsetX = PanOffsetY = PanOffsetZ = 0f;
                HasModelCenter = true;
                SyncOrbitCenterFromModelAndPan();
            }
            float tx, ty, tz;
            // Takes the pivot-plane point under the cursor before and after the zoom; a zoom
            // shrinks or grows the frustum extents, so the same pixel maps to a new point.
            ScreenToLookAtPlane(mouseX, mouseY, out tx, out ty, out tz);
            ZoomAlongView(wheelDelta);
            float nx, ny, nz;
            ScreenToLookAtPlane(mouseX, mouseY, out nx, out ny, out nz);
            // The pan moves by the difference; example a point 10 units right of the pivot maps to
            // 8.8 after a 12% zoom in, so the pan moves 1.2 right and the point is under the
            // cursor again.
            PanOffsetX += (tx - nx);
            PanOffsetY += (ty - ny);
            PanOffsetZ += (tz - nz);
            SyncOrbitCenterFromModelAndPan();
        }
    }
}
