/*
 * Sets up the fixed-function OpenGL lighting, materials, clear colour and planar ground shadows
 * for the scene, all as static calls on the current GL context. A sun direction is derived from
 * MainClass.SunElevation and SunAzimuth. The fill light and the shadow projection are both
 * computed from that direction, so changing the sun moves all three together. Each lighting preset
 * enables the same three directional lights with different strengths and then sets a material, and
 * DisableSunLight turns them off again. BeginPlanarShadow and EndPlanarShadow must bracket the
 * geometry whose flattened shadow is drawn, because the first pushes a matrix and attributes that
 * the second pops.
 */
using Tao.OpenGl;
using System;

namespace MIBEZO
{
    public static class GlSceneLighting
    {
        /// <summary>
        /// Only the value 1 of MainClass.IsSky selects the pale blue sky tone; any other value
        /// gives white. The colour takes effect at the next glClear.
        /// </summary>
        public static void ApplyClearColor()
        {
            if (MainClass.IsSky == 1)
                Gl.glClearColor(0.62f, 0.74f, 0.88f, 1f);
            else
                Gl.glClearColor(1f, 1f, 1f, 1f);
        }

        /// <summary>
        /// Converts degrees to radians and builds a spherical-to-Cartesian vector with Y up,
        /// pointing toward the sun. For example, elevation 30 and azimuth 0 give (0.866, 0.5, 0),
        /// and elevation 90 gives about (0, 1, 0).
        /// </summary>
        public static void GetSunDirection(out float x, out float y, out float z)
        {
            double altRad = MainClass.SunElevation * Math.PI / 180.0;
            double azRad = MainClass.SunAzimuth * Math.PI / 180.0;
            double cosAlt = Math.Cos(altRad);
            x = (float)(cosAlt * Math.Cos(azRad));
            y = (float)(Math.Sin(altRad));
            z = (float)(cosAlt * Math.Sin(azRad));
            // The vector is unit length up to rounding, so the division only corrects float error.
            // The fixed fallback direction is used only when the length comes out below 1e-6.
            float mag = (float)Math.Sqrt(x * x + y * y + z * z);
            if (mag < 1e-6f)
            {
                x = 0.45f; y = 0.82f; z = 0.35f;
            }
            else
            {
                x /= mag; y /= mag; z /= mag;
            }
        }

        /// <summary>
        /// The fill comes from the side opposite the sun horizontally: sun (0.866, 0.5, 0) becomes
        /// (-0.476, 0.85, 0), which normalises to about (-0.489, 0.872, 0). The sun's Y is ignored
        /// and the fill's Y before normalising is always 0.85, so a higher sun, with a shorter
        /// horizontal part, gives a more vertical fill.
        /// </summary>
        public static void GetFillDirectionEye(out float x, out float y, out float z)
        {
            float sx, sy, sz;
            GetSunDirection(out sx, out sy, out sz);
            x = -sx * 0.55f;
            y = 0.85f;
            z = -sz * 0.55f;
            float mag = (float)Math.Sqrt(x * x + y * y + z * z);
            if (mag < 1e-6f) { x = -0.3f; y = 0.9f; z = -0.2f; }
            else { x /= mag; y /= mag; z /= mag; }
        }

        /// <summary>
        /// Returns exactly what GetFillDirectionEye returns; both lighting presets call this one.
        /// </summary>
        private static void GetFillDirection(out float x, out float y, out float z)
        {
            GetFillDirectionEye(out x, out y, out z);
        }

        /// <summary>
        /// Moderato: luci basse + shininess bassa.
        /// </summary>
        public static void EnableArchitecturalLighting()
        {

            // Each GL_POSITION below has w = 0, which makes the light directional. OpenGL
            // transforms it by the modelview matrix current at the call, so the caller's matrix at
            // this point decides whether the lights stay fixed in the world.
            float sx, sy, sz;
            GetSunDirection(out sx, out sy, out sz);
            float fxd, fyd, fzd;
            GetFillDirection(out fxd, out fyd, out fzd);

            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_COLOR_MATERIAL);
            Gl.glShadeModel(Gl.GL_SMOOTH);
            // Two-sided lighting lights back faces with flipped normals, and GL_NORMALIZE rescales
            // normals after scaling transforms. With LOCAL_VIEWER off, specular is computed from a
            // fixed view direction.
            Gl.glLightModeli(Gl.GL_LIGHT_MODEL_TWO_SIDE, Gl.GL_TRUE);
            Gl.glLightModeli(Gl.GL_LIGHT_MODEL_LOCAL_VIEWER, Gl.GL_FALSE);
            Gl.glEnable(Gl.GL_NORMALIZE);
            // With colour material on both faces, glColor supplies ambient and diffuse, so the
            // material methods set only specular, emission and shininess.
            Gl.glColorMaterial(Gl.GL_FRONT_AND_BACK, Gl.GL_AMBIENT_AND_DIFFUSE);

            // The high global ambient against weak diffuse lights (0.28 for the sun) keeps shading
            // contrast low.
            float[] ambient = new float[] { 0.48f, 0.49f, 0.51f, 1.0f };
            Gl.glLightModelfv(Gl.GL_LIGHT_MODEL_AMBIENT, ambient);

            // Luce 1: sole
            float[] l0Pos = new float[] { sx, sy, sz, 0.0f };
            float[] l0Amb = new float[] { 0.02f, 0.02f, 0.018f, 1.0f };
            float[] l0Dif = new float[] { 0.28f, 0.27f, 0.24f, 1.0f };
            float[] l0Spe = new float[] { 0.015f, 0.015f, 0.014f, 1.0f };
            Gl.glEnable(Gl.GL_LIGHT0);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_POSITION, l0Pos);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_AMBIENT, l0Amb);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_DIFFUSE, l0Dif);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_SPECULAR, l0Spe);

            // Luce 2: fill opposto — più mite
            float[] l1Pos = new float[] { fxd, fyd, fzd, 0.0f };
            float[] l1Amb = new float[] { 0.0f, 0.0f, 0.0f, 1.0f };
            float[] l1Dif = new float[] { 0.22f, 0.24f, 0.27f, 1.0f };
            float[] l1Spe = new float[] { 0.0f, 0.0f, 0.0f, 1.0f };
            Gl.glEnable(Gl.GL_LIGHT1);
            Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_POSITION, l1Pos);
            Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_AMBIENT, l1Amb);
            Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_DIFFUSE, l1Dif);
            Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_SPECULAR, l1Spe);

            // Luce 3: terra bounce
            float[] l2Pos = new float[] { 0.08f, -1.0f, 0.04f, 0.0f };
            float[] l2Amb = new float[] { 0.0f, 0.0f, 0.0f, 1.0f };
            float[] l2Dif = new float[] { 0.14f, 0.13f, 0.12f, 1.0f };
            float[] l2Spe = new float[] { 0.0f, 0.0f, 0.0f, 1.0f };
            // Light 2's direction (0.08, -1, 0.04) points toward a light below the scene, so it
            // mainly reaches downward-facing surfaces.
            Gl.glEnable(Gl.GL_LIGHT2);
            Gl.glLightfv(Gl.GL_LIGHT2, Gl.GL_POSITION, l2Pos);
            Gl.glLightfv(Gl.GL_LIGHT2, Gl.GL_AMBIENT, l2Amb);
            Gl.glLightfv(Gl.GL_LIGHT2, Gl.GL_DIFFUSE, l2Dif);
            Gl.glLightfv(Gl.GL_LIGHT2, Gl.GL_SPECULAR, l2Spe);

            // Called last so the matte values replace whatever material was current.
            ApplyMatteArchitecturalMaterial();
        }

        /// <summary>
        /// Quasi nessuna specular, shininess 2 (quasi 0). Obbliga il matte.
        /// </summary>
        public static void ApplyMatteArchitecturalMaterial()
        {
            // Ambient and diffuse are not set here; they follow glColor only while
            // GL_COLOR_MATERIAL is enabled, as both presets do.
            float[] spec = new float[] { 0.01f, 0.01f, 0.01f, 1.0f };
            float[] em = new float[] { 0f, 0f, 0f, 1f };
            float[] shin = new float[] { 2.0f };
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_SPECULAR, spec);
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_EMISSION, em);
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_SHININESS, shin);
        }

        /// <summary>
        /// Uses the same three-light layout as the architectural preset, but with LOCAL_VIEWER on,
        /// so highlights use the direction from each vertex to the eye. The sun is also stronger
        /// (0.92 diffuse, 0.35 specular) against a lower global ambient.
        /// </summary>
        public static void EnableStudioLighting()
        {
            float sx, sy, sz;
            GetSunDirection(out sx, out sy, out sz);
            float fxd, fyd, fzd;
            GetFillDirection(out fxd, out fyd, out fzd);

            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_COLOR_MATERIAL);
            Gl.glShadeModel(Gl.GL_SMOOTH);
            Gl.glLightModeli(Gl.GL_LIGHT_MODEL_TWO_SIDE, Gl.GL_TRUE);
            Gl.glLightModeli(Gl.GL_LIGHT_MODEL_LOCAL_VIEWER, 1);
            Gl.glEnable(Gl.GL_NORMALIZE);
            Gl.glColorMaterial(Gl.GL_FRONT_AND_BACK, Gl.GL_AMBIENT_AND_DIFFUSE);

            float[] ambient = new float[] { 0.28f, 0.30f, 0.33f, 1.0f };
            Gl.glLightModelfv(Gl.GL_LIGHT_MODEL_AMBIENT, ambient);

            float[] l0Pos = new float[] { sx, sy, sz, 0.0f };
            float[] l0Amb = new float[] { 0.05f, 0.05f, 0.045f, 1.0f };
            float[] l0Dif = new float[] { 0.92f, 0.88f, 0.78f, 1.0f };
            float[] l0Spe = new float[] { 0.35f, 0.34f, 0.30f, 1.0f };
            Gl.glEnable(Gl.GL_LIGHT0);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_POSITION, l0Pos);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_AMBIENT, l0Amb);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_DIFFUSE, l0Dif);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_SPECULAR, l0Spe);

            float[] l1Pos = new float[] { fxd, fyd, fzd, 0.0f };
            float[] l1Amb = new float[] { 0.0f, 0.0f, 0.0f, 1.0f };
            float[] l1Dif = new float[] { 0.28f, 0.34f, 0.42f, 1.0f };
            float[] l1Spe = new float[] { 0.05f, 0.06f, 0.08f, 1.0f };
            Gl.glEnable(Gl.GL_LIGHT1);
            Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_POSITION, l1Pos);
            Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_AMBIENT, l1Amb);
            Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_DIFFUSE, l1Dif);
            Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_SPECULAR, l1Spe);

            float[] l2Pos = new float[] { 0.1f, -1.0f, 0.05f, 0.0f };
            float[] l2Amb = new float[] { 0.0f, 0.0f, 0.0f, 1.0f };
            float[] l2Dif = new float[] { 0.14f, 0.13f, 0.11f, 1.0f };
            float[] l2Spe = new float[] { 0.0f, 0.0f, 0.0f, 1.0f };
            Gl.glEnable(Gl.GL_LIGHT2);
            Gl.glLightfv(Gl.GL_LIGHT2, Gl.GL_POSITION, l2Pos);
            Gl.glLightfv(Gl.GL_LIGHT2, Gl.GL_AMBIENT, l2Amb);
            Gl.glLightfv(Gl.GL_LIGHT2, Gl.GL_DIFFUSE, l2Dif);
            Gl.glLightfv(Gl.GL_LIGHT2, Gl.GL_SPECULAR, l2Spe);

            // Concrete specular of 0.12 with shininess 12 gives broad, faint highlights.
            ApplyConcreteMaterial();
        }

        /// <summary>
        /// Luci Studio con materiale acciaio.
        /// </summary>
        public static void EnableSunLight()
        {
            // The steel material is applied after the studio preset's concrete material and
            // replaces its specular and shininess.
            EnableStudioLighting();
            ApplySteelMaterial();
        }

        public static void ApplyConcreteMaterial()
        {
            float[] spec = new float[] { 0.12f, 0.12f, 0.11f, 1.0f };
            float[] em = new float[] { 0f, 0f, 0f, 1f };
            float[] shin = new float[] { 12.0f };
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_SPECULAR, spec);
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_EMISSION, em);
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_SHININESS, shin);
        }

        /// <summary>
        /// Compared with concrete, shininess 48 narrows the highlight and specular 0.55 brightens
        /// it.
        /// </summary>
        public static void ApplySteelMaterial()
        {
            float[] spec = new float[] { 0.55f, 0.55f, 0.58f, 1.0f };
            float[] em = new float[] { 0f, 0f, 0f, 1f };
            float[] shin = new float[] { 48.0f };
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_SPECULAR, spec);
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_EMISSION, em);
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_SHININESS, shin);
        }

        /// <summary>
        /// Turns off the lights, colour material and the two light-model flags. It leaves global
        /// ambient, GL_NORMALIZE, the shade model and the material values as the last preset set
        /// them.
        /// </summary>
        public static void DisableSunLight()
        {
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_LIGHT0);
            Gl.glDisable(Gl.GL_LIGHT1);
            Gl.glDisable(Gl.GL_LIGHT2);
            Gl.glDisable(Gl.GL_COLOR_MATERIAL);
            Gl.glLightModeli(Gl.GL_LIGHT_MODEL_TWO_SIDE, 0);
            Gl.glLightModeli(Gl.GL_LIGHT_MODEL_LOCAL_VIEWER, 0);
        }

        /// <summary>
        /// Projects geometry onto the plane Y = MainClass.BaseLevel from a point light placed 800
        /// units along the sun direction, using the matrix (plane·light)·I − light⊗plane.
        /// </summary>
        public static void BeginPlanarShadow()
        {
            float sx, sy, sz;
            GetSunDirection(out sx, out sy, out sz);

            float d = 800f;
            float lx = sx * d;
            float ly = sy * d;
            float lz = sz * d;

            // Clamping the light's height to at least 80 keeps it well above a ground near zero
            // when the sun is low, so shadows stay finite. It also tilts the projection away from
            // the exact sun direction.
            if (ly < 80f) ly = 80f;

            float groundY = MainClass.BaseLevel;

            // Piano Y = groundY,  il punto rasente è (0, groundY, 0),  n = (0, 1, 0).
            float px = 0f, py = 1f, pz = 0f;
            // The plane is (0, 1, 0, -groundY), so a point's plane value is y - groundY.
            float pd = -groundY;

            float dotPoly = px*lx + py*ly + pz*lz + pd*1.0f;

            // Matrice 4x4 column-major per grandezze sole + proiezione piane.
            float[] m = new float[16];
            // Worked example with groundY 0 and the sun overhead: the light is (0, 800, 0),
            // dotPoly is 800, and a vertex (x, y, z) maps to (800x, 0, 800z, 800 - y). After the w
            // division it lands at Y 0 with X and Z scaled by 800/(800 - y), so a point at height
            // 100 moves outward by 8/7.
            m[ 0] = dotPoly - px*lx;
            m[ 4] = -py*lx;
            m[ 8] = -pz*lx;
            m[12] = -pd*lx;

            m[ 1] = -px*ly;
            m[ 5] = dotPoly - py*ly;
            m[ 9] = -pz*ly;
            m[13] = -pd*ly;

            m[ 2] = -px*lz;
            m[ 6] = -py*lz;
            m[10] = dotPoly - pz*lz;
            m[14] = -pd*lz;

            m[ 3] = -px;
            m[ 7] = -py;
            m[11] = -pz;
            m[15] = dotPoly - pd;

            // The pushed bits cover every state changed below except the current colour, which
            // stays at the shadow tint after EndPlanarShadow.
            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_POLYGON_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            // Lighting and texturing are off, so every projected vertex takes the flat 40% dark
            // tint, blended over the ground.
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            // The negative offset and the 0.002 lift below pull the flattened geometry toward the
            // viewer so it passes the depth test against the coplanar ground. Depth writes are off
            // so the shadow does not hide geometry drawn later.
            Gl.glEnable(Gl.GL_POLYGON_OFFSET_FILL);
            Gl.glPolygonOffset(-2f, -2f);

            Gl.glDepthMask(Gl.GL_FALSE);
            Gl.glColor4f(0.05f, 0.06f, 0.07f, 0.40f);

            // The matrix is pushed and left in place, so geometry drawn until EndPlanarShadow is
            // flattened.
            Gl.glPushMatrix();
            Gl.glTranslatef(0f, 0.002f, 0f);
            Gl.glMultMatrixf(m);
        }

        public static void EndPlanarShadow()
        {
            // Pops in the reverse order of BeginPlanarShadow; PopAttrib also restores the depth
            // mask saved there.
            Gl.glPopMatrix();
            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glPopAttrib();
        }
    }
}
