/*
 * Draws a textured sky box and a tiled ground quad around the camera when MainClass.IsSky is 1,
 * reading camera state from Camara's static fields. It first derives the camera's world position
 * and an anchor point, then sizes and centres the box from them. The box is drawn without depth
 * testing or depth writes, and the ground is then drawn at MainClass.BaseLevel with depth on.
 * Because the box neither tests nor writes depth, it must be drawn before the scene geometry,
 * which then overdraws it. All GL state changed here is saved and restored with one attribute
 * push.
 */
using System;
using Tao.OpenGl;


namespace MIBEZO
{
    class SkyBox
    {
        // We draw a box around the camera
        // Then have the textures already loaded face inwards
        // So when we draw it, we are inside the box.
        // A tiled ground plane is drawn afterwards at the base level.

        public void Draw()
        {
            // Any IsSky value other than 1 draws nothing, which matches the white background
            // ApplyClearColor chooses for that case.
            if (MainClass.IsSky != 1) // CAN I SEE SKY?
                return; // NO WAY!

            float camX, camY, camZ;
            // With an orbit centre and an eye stored relative to it, the camera sits at centre
            // plus eye. Otherwise the eye values are negated to give the camera position.
            if (Camara.HasOrbitCenter && Camara.EyeIsRelativeToOrbit)
            {
                camX = Camara.OrbitCenterX + Camara.eyex;
                camY = Camara.OrbitCenterY + Camara.eyey;
                camZ = Camara.OrbitCenterZ + Camara.eyez;
            }
            else
            {
                camX = -Camara.eyex;
                camY = -Camara.eyey;
                camZ = -Camara.eyez;
            }

            float anchorX = 0f;
            float anchorZ = 0f;
            // The anchor fixes the box and ground horizontally: the sky anchor comes first, then
            // the orbit centre, and otherwise the camera itself, in which case horizontalDist is
            // zero.
            if (Camara.HasSkyAnchor)
            {
                anchorX = Camara.SkyAnchorX;
                anchorZ = Camara.SkyAnchorZ;
            }
            else if (Camara.HasOrbitCenter)
            {
                anchorX = Camara.OrbitCenterX;
                anchorZ = Camara.OrbitCenterZ;
            }
            else
            {
                anchorX = camX;
                anchorZ = camZ;
            }

            float dx = camX - anchorX;
            float dz = camZ - anchorZ;
            float horizontalDist = (float)Math.Sqrt(dx * dx + dz * dz);
            float eyeDist = (float)Math.Sqrt(Camara.eyex * Camara.eyex + Camara.eyey * Camara.eyey + Camara.eyez * Camara.eyez);

            // The box grows with the larger of the two distances, clamped to 180..1500. A distance
            // of 100 gives 100 × 1.45 + 120 = 265, and 1000 gives 1570, which is clamped to 1500.
            float skyboxSize = Math.Max(180f, Math.Min(Math.Max(horizontalDist, eyeDist) * 1.45f + 120f, 1500f));
            float centerX = anchorX;
            float centerY = camY;
            float centerZ = anchorZ;
            // Without an orbit-relative eye, the box is centred on the camera and sized from the
            // eye distance alone, clamped to 180..1000. With an orbit-relative eye, only the box's
            // Y follows the camera.
            if (!Camara.EyeIsRelativeToOrbit)
            {
                centerX = camX;
                centerY = camY;
                centerZ = camZ;
                skyboxSize = Math.Max(180f, Math.Min(eyeDist * 1.8f + 100f, 1000f));
            }

            // Depth test and depth writes are off so the box never hides or blocks the scene drawn
            // after it. Lighting is off and the colour is white so the textures show unchanged.
            Gl.glPushAttrib(Gl.GL_CURRENT_BIT | Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_TEXTURE_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable( Gl.GL_BLEND );
            Gl.glColor3f(1.0f, 1.0f, 1.0f);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_FALSE);
            Gl.glEnable(Gl.GL_TEXTURE_2D);

            Gl.glPushMatrix();
            Gl.glTranslatef(centerX, centerY, centerZ);
            // The 90° turn about Y applies only to the box faces; the ground is drawn after the
            // matrix is popped, in world coordinates.
            Gl.glRotatef(90f, 0f, 1f, 0f);

            // The faces bind texture names 1 to 5 directly and the ground binds 6, so those names
            // must already hold the images. The box has no bottom face; the ground quad takes its
            // place.
            float s = skyboxSize;

            // Wall z = -size: texture 1
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 1);
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glTexCoord2f(1.0f, 0.0f); Gl.glVertex3f(s, -s, -s);
            Gl.glTexCoord2f(1.0f, 1.0f); Gl.glVertex3f(s, s, -s);
            Gl.glTexCoord2f(0.0f, 1.0f); Gl.glVertex3f(-s, s, -s);
            Gl.glTexCoord2f(0.0f, 0.0f); Gl.glVertex3f(-s, -s, -s);
            Gl.glEnd();

            // Wall z = +size: texture 2
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 2);
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glTexCoord2f(1.0f, 0.0f); Gl.glVertex3f(-s, -s, s);
            Gl.glTexCoord2f(1.0f, 1.0f); Gl.glVertex3f(-s, s, s);
            Gl.glTexCoord2f(0.0f, 1.0f); Gl.glVertex3f(s, s, s);
            Gl.glTexCoord2f(0.0f, 0.0f); Gl.glVertex3f(s, -s, s);
            Gl.glEnd();

            // Wall x = -size: texture 3
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 3);
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glTexCoord2f(1.0f, 1.0f); Gl.glVertex3f(-s, s, -s);
            Gl.glTexCoord2f(0.0f, 1.0f); Gl.glVertex3f(-s, s, s);
            Gl.glTexCoord2f(0.0f, 0.0f); Gl.glVertex3f(-s, -s, s);
            Gl.glTexCoord2f(1.0f, 0.0f); Gl.glVertex3f(-s, -s, -s);
            Gl.glEnd();

            // Wall x = +size: texture 4
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 4);
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glTexCoord2f(0.0f, 0.0f); Gl.glVertex3f(s, -s, -s);
            Gl.glTexCoord2f(1.0f, 0.0f); Gl.glVertex3f(s, -s, s);
            Gl.glTexCoord2f(1.0f, 1.0f); Gl.glVertex3f(s, s, s);
            Gl.glTexCoord2f(0.0f, 1.0f); Gl.glVertex3f(s, s, -s);
            Gl.glEnd();

            // Top: texture 5
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 5);
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glTexCoord2f(0.0f, 1.0f); Gl.glVertex3f(s, s, -s);
            Gl.glTexCoord2f(0.0f, 0.0f); Gl.glVertex3f(s, s, s);
            Gl.glTexCoord2f(1.0f, 0.0f); Gl.glVertex3f(-s, s, s);
            Gl.glTexCoord2f(1.0f, 1.0f); Gl.glVertex3f(-s, s, -s);
            Gl.glEnd();
            Gl.glPopMatrix();

            // Depth is turned back on before the ground, so the ground is depth-tested and writes
            // depth like scene geometry.
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_TRUE);

            // Ground: texture 6, tiled
            float groundExtent = Math.Max(skyboxSize * 2f, Math.Max(horizontalDist, eyeDist) * 3f + 100f);
            // The ground reaches at least twice the box size and is capped at 2500 units on each
            // side of the anchor. With a box of 265 and a distance of 100, it is max(530, 400) =
            // 530.
            if (groundExtent > 2500f) groundExtent = 2500f;
            float groundY = MainClass.BaseLevel;
            float minX = anchorX - groundExtent;
            float maxX = anchorX + groundExtent;
            float minZ = anchorZ - groundExtent;
            float maxZ = anchorZ + groundExtent;
            // Texture coordinates run from 0 to tiles, one repeat per 25 units with a minimum of
            // 8, so an extent of 530 gives 21.2 repeats per side when the texture wraps by
            // repeating.
            float tiles = Math.Max(8f, groundExtent / 25f);

            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 6);
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glNormal3f(0f, 1f, 0f);
            Gl.glTexCoord2f(0f, 0f); Gl.glVertex3f(minX, groundY, minZ);
            Gl.glTexCoord2f(tiles, 0f); Gl.glVertex3f(maxX, groundY, minZ);
            Gl.glTexCoord2f(tiles, tiles); Gl.glVertex3f(maxX, groundY, maxZ);
            Gl.glTexCoord2f(0f, tiles); Gl.glVertex3f(minX, groundY, maxZ);
            Gl.glEnd();

            Gl.glDisable(Gl.GL_TEXTURE_2D);
            // Restores the lighting, blending, depth state, texture binding and colour saved at
            // the start.
            Gl.glPopAttrib();
        }
    }
}
