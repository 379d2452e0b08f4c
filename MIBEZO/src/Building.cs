/*
 * Renders one building in OpenGL, placed at a screen-space translation. Draw picks a mode each
 * frame: diagram and load modes draw stick models and skip the building. Otherwise
 * RebuildListsIfNeeded compares a hash of all relevant settings (SceneOptionsKey) with the key the
 * lists were built for. When they differ it records DrawGeometryImmediate twice, once into a
 * colour display list and, if shadows are on, again with _compileShadow set into a flat-black
 * shadow list. Enhanced merged meshes, overlays and the orange selection wash are drawn live each
 * frame on top of the replayed list. Colour setters read the face normal and light directions that
 * the emit helpers leave in fields, so every face sets its normal before its colour.
 */
using MIBEZO.Classes;
using MIBEZO.OpenGL.Enhanced;
using ShadowEngine;
using System;
using System.Windows.Forms;
using MIBEZO.GeometryCore;
using System.Collections.Generic;
using MIBEZO.Core.Model;
using Tao.OpenGl;
using Math = System.Math;

namespace MIBEZO
{
    /// <summary>
    /// Holds the GL list handles and the per-face shading state for the building. Almost all
    /// geometry is read from the static surface tables (SurfaceShell, SurfaceFrame,
    /// SurfaceArchWall, SurfaceRoof, SurfaceStair) and the analysis bridge, not from instance data.
    /// Methods that emit colour depend on fields set earlier in the same pass, so they are not
    /// independent of call order.
    /// </summary>
    public class Building
    {
        /// <summary>
        /// Translation applied with glTranslatef before the compiled geometry, the enhanced mesh
        /// passes and the selection washes. It is also handed to every overlay drawer so they all
        /// line up.
        /// </summary>
        Vector3 screenPos;

        /// <summary>
        /// Main form captured at construction. DrawGeometryImmediate casts it to MainForm to read
        /// the reinforcement and stair element arrays, so those paths need it to be a MainForm
        /// instance.
        /// </summary>
        Form F;
        /// <summary>
        /// GL display list name for the colour pass, 0 when none exists. It is compiled in
        /// RebuildListsIfNeeded and replayed by Draw on every frame.
        /// </summary>
        int _displayList;
        /// <summary>
        /// SceneOptionsKey value the current lists were built for. int.MinValue marks that nothing
        /// is compiled; _listValid and a nonzero _displayList are checked as well before the key is
        /// trusted.
        /// </summary>
        int _compiledKey = int.MinValue;
        /// <summary>
        /// Display list name for the planar shadow, 0 unless the lists were compiled while
        /// MainClass.IsShadow was 1.
        /// </summary>
        int _shadowList;
        bool _listValid;
        /// <summary>
        /// True only while the shadow list is being recorded. The colour setters then send flat
        /// black at 0.4 alpha, no normals are sent, and lighting, depth-mask changes, polygon
        /// offset and outlines are skipped, so the same drawing code yields a plain silhouette.
        /// </summary>
        bool _compileShadow;

        /// <summary>
        /// Unit normal of the face being emitted, in GL axes (x, z, -y). SetFaceNormal writes it
        /// and SetSurfColor and SetOwnedAlbedo read it. When _hasFaceNormal is false, those setters
        /// send the base colour without the sun and fill shading.
        /// </summary>
        bool _hasFaceNormal;
        float _fnx, _fny, _fnz;
        /// <summary>
        /// Sun direction read from GlSceneLighting at the start of each colour compile and used for
        /// the manual shading dot products.
        /// </summary>
        float _lightDirX, _lightDirY, _lightDirZ;
        /// <summary>
        /// Secondary fill direction derived from the sun direction in DrawGeometryImmediate,
        /// normalized, and used as a second light term in the colour lift.
        /// </summary>
        float _fillDirX, _fillDirY, _fillDirZ;
        /// <summary>
        /// Created lazily by whichever enhanced path first needs it, then reused for drawing,
        /// shadow, warm-up and selection washes.
        /// </summary>
        EnhancedArchRenderer _enhancedArchRenderer;
        /// <summary>
        /// Frame index of the face being painted. The frame loop sets it so SetFrameSurfColor can
        /// look up a group colour without taking the frame as a parameter.
        /// </summary>
        int _paintFrame;

        /// <summary>
        /// Palette for the unlit shading path. SetSurfColor also classifies incoming colours by
        /// their resemblance to these (bluish translucent as glass, warm brown as wood, dark grey
        /// as frame) and treats each class differently.
        /// </summary>
        const float SunBaseR = 0.78f, SunBaseG = 0.77f, SunBaseB = 0.74f;
        const float SunWoodR = 0.64f, SunWoodG = 0.42f, SunWoodB = 0.20f;
        const float SunGlassR = 0.42f, SunGlassG = 0.66f, SunGlassB = 0.88f, SunGlassA = 0.45f;
        const float SunFrameR = 0.42f, SunFrameG = 0.42f, SunFrameB = 0.44f;
        /// <summary>
        /// Single concrete tone sent in lit mode; the fixed-function GL lights do the shading there
        /// instead of the manual lift.
        /// </summary>
        const float LitConcreteR = 0.70f, LitConcreteG = 0.70f, LitConcreteB = 0.68f;

        /// <summary>
        /// Four static values copied into a local four-element array at the start of
        /// DrawGeometryImmediate.
        /// </summary>
        public static float light0 = 1000;
        public static float light1 = 1000;
        public static float light2 = 1000;
        public static float light3 = 1;

        /// <summary>
        /// Stores the translation and resolves the main form once; no GL work happens here, so
        /// construction does not need a current context.
        /// </summary>
        public Building(Vector3 screenPos)
        {
            this.screenPos = screenPos;
            F = MainForm.TryGetMainForm();
        }

        /// <summary>
        /// Only drops any compiled lists. Geometry is compiled lazily by the next Draw, which runs
        /// with the rendering context current.
        /// </summary>
        public void Create()
        {
            InvalidateDisplayList();
        }

        /// <summary>
        /// Deletes both lists and resets the key, so the next RebuildListsIfNeeded recompiles even
        /// if no option changed. Call this after edits that SceneOptionsKey does not hash.
        /// glDeleteLists acts on the current GL context, so call it where that context is current.
        /// </summary>
        public void InvalidateDisplayList()
        {
            if (_displayList != 0) { Tao.OpenGl.Gl.glDeleteLists(_displayList, 1); _displayList = 0; }
            if (_shadowList != 0) { Tao.OpenGl.Gl.glDeleteLists(_shadowList, 1); _shadowList = 0; }
            _listValid = false;
            _compiledKey = int.MinValue;
        }

        /// <summary>
        /// Folds every setting that changes the compiled geometry or colours into one int, which
        /// RebuildListsIfNeeded compares for equality. Each read from the bridge or a store that
        /// may throw is wrapped, and a failing source then contributes 0 instead of aborting the
        /// frame. Fields share bit positions and are mixed by multiplication and XOR, so the result
        /// is a change detector, not a decodable record.
        /// </summary>
        static int SceneOptionsKey()
        {
            // Sun angles are truncated to whole degrees and masked to 9 and 7 bits. Azimuth 225.7
            // gives 225 and elevation 35.2 gives 35; later az | (el << 9) = 225 | 17920 = 18145,
            // which is multiplied by 0x10F0D.
            int az = (int)MainClass.SunAzimuth & 511;
            int el = (int)MainClass.SunElevation & 127;
            int frameVis = 0, frameCnt = 0, shellCnt = 0;
            try
            {
                // Visibility of at most the first 64 frames and 32 shells is rolled into frameVis
                // as (frameVis * 33) XOR flag, because multiplication binds before XOR. Visibility
                // changes beyond those indices rely on the count and stamp terms further down.
                int fc = Math.Min(StructuralModelAnalysisBridge.GetFrameCount(), 64);
                for (int k = 1; k <= fc; k++)
                    frameVis = frameVis * 33 ^ StructuralModelAnalysisBridge.GetFrameVisible(k);
                // The frame count goes in the low 16 bits and the frame surface-face count in the
                // high 16 bits, so regenerated faces change the key even when the number of frames
                // does not.
                try { frameCnt = (StructuralModelAnalysisBridge.GetFrameCount() & 0xFFFF) ^ ((SurfaceFrame.Number & 0xFFFF) << 16); }
                catch { }

                int sc = Math.Min(StructuralModelAnalysisBridge.GetShellCount(), 32);
                for (int k = 1; k <= sc; k++)
                    frameVis = frameVis * 33 ^ StructuralModelAnalysisBridge.GetShellVisible(k);
                try { shellCnt = (StructuralModelAnalysisBridge.GetShellCount() & 0xFFFF) ^ ((SurfaceShell.Number & 0xFFFF) << 16); }
                catch { }
            }
            catch { }
            // One bit per element family's transparency flag, bits 0 to 4, shifted to bits 18 to
            // 22 in the base word below.
            int filterBits = Myglobals.TransparencyFrameObjects & 1;
            filterBits |= (Myglobals.TransparencyShellObjects & 1) << 1;
            filterBits |= (Myglobals.TransparencyArchWallObjects & 1) << 2;
            filterBits |= (Myglobals.TransparencyRoofObjects & 1) << 3;
            filterBits |= (Myglobals.TransparencyStairObjects & 1) << 4;
            // Six extrude flags in bits 0 to 5. They are mixed in later by multiplying by 0x10603,
            // so toggling any one of them moves several bits.
            int extrudeBits = Myglobals.ExtrudedFrame & 1;
            extrudeBits |= (Myglobals.ExtrudedShell & 1) << 1;
            extrudeBits |= (Myglobals.ExtrudedArchWall & 1) << 2;
            extrudeBits |= (Myglobals.ExtrudedRoof & 1) << 3;
            extrudeBits |= (Myglobals.ExtrudedStair & 1) << 4;
            extrudeBits |= (Myglobals.ExtrudedViewOn & 1) << 5;
            int roofSel = 0;
            // Roof and roof-surface counts share one value; a failure reading either leaves 0.
            try { roofSel = (Roof.Number & 0xFF) ^ ((SurfaceRoof.Number & 0xFF) << 8); } catch { }
            // Base word: the reinforcement flag from bit 0, transparency at 4, real-shape off at
            // 5, extrudes at 6 and 7, drawlines at 8, render mode at 10, shadow at 11, preview
            // mode at 12 and 13, base level in hundredths at 14. Base level 1.5 gives 150, and
            // -0.5 gives -50 & 0xFF = 206. Several fields overlap bits with others, for example
            // roofSel at 16 to 23. In the slice term the shifts bind before XOR, so bit 30 holds
            // story-slice XOR slice-filter.
            int h = (MainClass.DrawReinforcement) | (MainClass.IsTransparency << 4)
                | ((Myglobals.DrowRealShape == 0 ? 1 : 0) << 5)
                | (MainClass.drawlines << 8) | (((int)MainClass.RenderMode & 1) << 10)
                | (MainClass.IsShadow << 11)
                | ((GlPreviewScope.Mode & 3) << 12)
                | (((int)(MainClass.BaseLevel * 100F) & 0xFF) << 14)
                | ((roofSel & 0xFF) << 16)
                | ((Myglobals.ExtrudedFrame & 1) << 6)
                | ((Myglobals.ExtrudedShell & 1) << 7)
                | ((GlExplorerSectionNav.IsElevationExplorerSliceActive ? 1 : 0) << 29)
                | ((GlExplorerSectionNav.IsStoryExplorerSliceActive ? 1 : 0) << 30 ^ (GlExplorerSectionNav.ShouldFilterForSlicePlane ? 1 : 0) << 30)
                | ((filterBits & 0x1F) << 18)
                | ((GlPreviewScope.Revision & 0x3F) << 22)
                | ((frameVis & 0xF) << 28)
                | ((el & 0xF) << 24);
            // Lit mode changes which colour constants SetSurfColor emits, so it flips a fixed
            // pattern of bits.
            if (MainClass.LitSurfaces && !MainClass.GhostConcrete)
                h ^= 0x20407;
            h ^= frameCnt * 263;
            h ^= shellCnt * 269;
            h ^= extrudeBits * 0x10603;
            h ^= 2817;
            // The visibility stamp is mixed in only when the soup list contains what that
            // visibility filters: outside full enhanced preview, or when frames and slabs still
            // come from the soup.
            if (!(MainClass.RenderMode == GlRenderMode.Enhanced && GlPreviewScope.IsFull)
                || EnhancedArchMeshCache.FramesAndSlabsUseSoup)
                h ^= GlVisibility.Stamp * 0x10301;
            if (EnhancedArchMeshCache.SkipSoupArchitecture)
                h ^= 0xA011;
            // Revision counters of other caches and stores each get a distinct large odd
            // multiplier, so a change in any one of them flips many bits of h rather than one.
            h ^= EnhancedArchMeshCache.GeometryRevision() * 0x10811;
            h ^= GlExplorerSectionNav.SliceFilterStamp() * 16777619;
            h ^= SliceGeometryStamp() * 16777629;
            try { h ^= WallOpeningStore.GeometryStamp() * 16974231; } catch { }
            try { h ^= ((ShellMesh.Number & 0xFFFF)) * 0x10501; } catch { }
            h ^= GlGroupColor.Stamp();
            h ^= (az | (el << 9)) * 0x10F0D;
            return h;
        }

        /// <summary>
        /// Returns 0 unless a slice-plane filter is active, since only then does the clipped
        /// geometry depend on joint positions. Otherwise it hashes the joint count, every joint
        /// coordinate rounded to thousandths (X = 2.3456 becomes 2346), frame connectivity and
        /// several surface counts with the h * 31 + v scheme. If any read throws, the hash built up
        /// to that point is returned.
        /// </summary>
        static int SliceGeometryStamp()
        {
            if (!GlExplorerSectionNav.ShouldFilterForSlicePlane) return 0;
            int h = 23;
            try
            {
                int jn = StructuralModelAnalysisBridge.GetJointCount();
                h = h * 31 + jn;
                for (int j = 1; j <= jn; j++)
                {
                    h = h * 31 + (int)Math.Round(StructuralModelAnalysisBridge.GetX(j) * 1000);
                    h = h * 31 + (int)Math.Round(StructuralModelAnalysisBridge.GetY(j) * 1000);
                    h = h * 31 + (int)Math.Round(StructuralModelAnalysisBridge.GetZ(j) * 1000);
                }
                int fn = StructuralModelAnalysisBridge.GetFrameCount();
                h = h * 31 + fn;
                for (int k = 1; k <= fn; k++)
                {
                    h = h * 31 + StructuralModelAnalysisBridge.GetFrameFirstJoint(k);
                    h = h * 31 + StructuralModelAnalysisBridge.GetFrameSecondJoint(k);
                }
                h = h * 31 + StructuralModelAnalysisBridge.GetShellCount();
                h = h * 31 + ShellArch.Number;
                h = h * 31 + SurfaceRoof.Number;
                h = h * 31 + SurfaceStair.Number;
            }
            catch
            {
            }
            return h;
        }

        /// <summary>
        /// Recompiles only when the lists are missing, invalidated or built for a different key.
        /// DrawGeometryImmediate runs inside GL_COMPILE, so its commands are recorded, not
        /// executed. An exception during recording is swallowed, and glEndList still runs so the
        /// list is always closed and the GL state machine is never left in list mode.
        /// </summary>
        void RebuildListsIfNeeded()
        {
            int options = SceneOptionsKey();
            if (_listValid && _displayList != 0 && options == _compiledKey) return;

            // Old lists are deleted before new names are generated, so each rebuild holds at most
            // two names.
            if (_displayList != 0) { Tao.OpenGl.Gl.glDeleteLists(_displayList, 1); _displayList = 0; }
            if (_shadowList != 0) { Tao.OpenGl.Gl.glDeleteLists(_shadowList, 1); _shadowList = 0; }

            // The colour list is recorded first with _compileShadow false, so normals and shaded
            // colours are written into it.
            _compileShadow = false;
            _displayList = Tao.OpenGl.Gl.glGenLists(1);
            Tao.OpenGl.Gl.glNewList(_displayList, Tao.OpenGl.Gl.GL_COMPILE);
            try { DrawGeometryImmediate(); }
            catch { /* compile lost on display teardown — retry next paint */ }
            Tao.OpenGl.Gl.glEndList();

            // The shadow list is recorded only with shadows on. The same geometry is emitted with
            // _compileShadow set, so every colour becomes black at 0.4 alpha and normals, lighting
            // and outlines are left out. The flag is cleared afterwards because the colour setters
            // read it on any later call.
            if (MainClass.IsShadow == 1)
            {
                _compileShadow = true;
                _shadowList = Tao.OpenGl.Gl.glGenLists(1);
                Tao.OpenGl.Gl.glNewList(_shadowList, Tao.OpenGl.Gl.GL_COMPILE);
                try { DrawGeometryImmediate(); }
                catch { }
                Tao.OpenGl.Gl.glEndList();
                _compileShadow = false;
            }

            // The key is stored only after both lists are closed. The next call then skips work
            // until an option changes or InvalidateDisplayList runs.
            _compiledKey = options;
            _listValid = true;
        }

        /// <summary>
        /// Per-frame entry. Analysis-diagram and load modes replace the building with stick
        /// drawings and never touch the lists. Otherwise the order is: make sure the enhanced mesh
        /// exists, rebuild lists if needed, set lighting, replay the list, switch the sun off, then
        /// draw the enhanced architecture, overlays, links and cables, the selection wash, and
        /// finally the planar shadow. Overlay calls are wrapped one by one so a failing drawer does
        /// not stop the rest.
        /// </summary>
        public void Draw()
        {
            if (GlAnalysisDiagram.IsActive)
            {
                GlSceneLighting.DisableSunLight();
                GlAnalysisDiagram.Draw(screenPos);
                try { LinkElementGl.Draw(screenPos); } catch { }
                try { CableElementGl.Draw(screenPos); } catch { }
            }
            else if (GlLoads.IsActive)
            {
                GlSceneLighting.DisableSunLight();
                GlLoads.DrawStickModel(screenPos);
                try { LinkElementGl.Draw(screenPos); } catch { }
                try { CableElementGl.Draw(screenPos); } catch { }
            }
            else
            {
            // When soup architecture is skipped, the merged mesh is built before the list compile
            // and before DrawEnhancedArchitecture needs it. A failure here is ignored; the draw
            // methods then try TryGet and GetOrBuild themselves.
            if (EnhancedArchMeshCache.SkipSoupArchitecture)
            {
                try { EnhancedArchMeshCache.GetOrBuild(); }
                catch { }
            }
            RebuildListsIfNeeded();
            // Same lit condition as SceneOptionsKey and DrawGeometryImmediate use. The list was
            // recorded for that lighting mode, so the lights set here must match when it is
            // replayed.
            bool litSun = MainClass.LitSurfaces && !MainClass.GhostConcrete;
            if (litSun) GlSceneLighting.EnableArchitecturalLighting();
            else GlSceneLighting.DisableSunLight();
            Tao.OpenGl.Gl.glCallList(_displayList);
            // The sun is switched off right after the list, so the enhanced mesh, overlays and
            // washes drawn next are not lit by it.
            GlSceneLighting.DisableSunLight();
            if (EnhancedArchMeshCache.SkipSoupArchitecture)
                DrawEnhancedArchitecture();
            try { MIBEZO.OpenGL.GlGraphicOverlay.Draw(screenPos); } catch { }
            try { MIBEZO.OpenGL.GlGraphicOverlay.DrawPiles(screenPos); } catch { }
            GlSchematicView.Draw(screenPos);

            try { LinkElementGl.Draw(screenPos); } catch { }
            try { CableElementGl.Draw(screenPos); } catch { }

            DrawSelectionOverlay();
            // The planar shadow is drawn last and skipped during interactive preview. _shadowList
            // is nonzero only when the lists were compiled with shadows on, so a stale or absent
            // list is never called.
            if (MainClass.IsShadow == 1 && !MainClass.InteractivePreview && _shadowList != 0)
            {
                GlSceneLighting.BeginPlanarShadow();
                Tao.OpenGl.Gl.glCallList(_shadowList);
                if (EnhancedArchMeshCache.SkipSoupArchitecture)
                    DrawEnhancedArchitectureShadow();
                GlSceneLighting.EndPlanarShadow();
            }
            }
        }

        /// <summary>
        /// Draws the merged mesh's shadow at screenPos. Draw brackets this call with
        /// BeginPlanarShadow and EndPlanarShadow. The pushed flag lets the finally block pop only a
        /// matrix that was actually pushed, keeping the matrix stack balanced on an exception or on
        /// the null-mesh return. TryGet is tried first, and GetOrBuild only when it yields null.
        /// </summary>
        private void DrawEnhancedArchitectureShadow()
        {
            bool pushed = false;
            try
            {
                if (_enhancedArchRenderer == null)
                    _enhancedArchRenderer = new EnhancedArchRenderer();
                Gl.glPushMatrix();
                pushed = true;
                Gl.glTranslatef(screenPos.X, screenPos.Y, screenPos.Z);

                EnhancedArchMesh mesh = EnhancedArchMeshCache.TryGet()
                                     ?? EnhancedArchMeshCache.GetOrBuild();
                if (mesh == null) return;
                _enhancedArchRenderer.DrawShadow(mesh);
            }
            catch { }
            finally
            {
                if (pushed) Gl.glPopMatrix();
            }
        }

        /// <summary>
        /// Same push, translate and pop pattern as the shadow pass, drawing the merged mesh in
        /// colour. Edges are requested from the renderer when MainClass.drawlines is 1. Any
        /// exception is swallowed, and the matrix stack is still restored.
        /// </summary>
        private void DrawEnhancedArchitecture()
        {
            bool pushed = false;
            try
            {
                if (_enhancedArchRenderer == null)
                    _enhancedArchRenderer = new EnhancedArchRenderer();
                Gl.glPushMatrix();
                pushed = true;
                Gl.glTranslatef(screenPos.X, screenPos.Y, screenPos.Z);

                EnhancedArchMesh mesh = EnhancedArchMeshCache.TryGet()
                                     ?? EnhancedArchMeshCache.GetOrBuild();
                if (mesh == null) return;
                _enhancedArchRenderer.Draw(mesh, MainClass.drawlines == 1);
            }
            catch { }
            finally
            {
                if (pushed) Gl.glPopMatrix();
            }
        }

        /// <summary>
        /// Uploads an already built mesh to the renderer ahead of drawing. It does nothing when
        /// soup architecture is in use or when nothing is cached; it uses TryGet only, so it never
        /// triggers a build.
        /// </summary>
        public void WarmEnhancedGpu()
        {
            if (!EnhancedArchMeshCache.SkipSoupArchitecture)
                return;
            try
            {
                if (_enhancedArchRenderer == null)
                    _enhancedArchRenderer = new EnhancedArchRenderer();
                EnhancedArchMesh mesh = EnhancedArchMeshCache.TryGet();
                if (mesh == null) return;
                _enhancedArchRenderer.WarmUpload(mesh);
            }
            catch { }
        }

        /// <summary>
        /// Draws the wash for end faces of shaped sections whose outline is concave, so a single
        /// GL_POLYGON (btg) would fill it wrongly. Only face types 0 and 5 are handled. Other
        /// faces, a missing section, or a designation outside the list return false, and the caller
        /// falls back to btg. The point groups match the ones DrawGeometryImmediate uses to paint
        /// these sections, so the wash covers exactly the painted end face.
        /// </summary>
        static bool TryEmitConcaveFrameSelection(int face, int frameIndex)
        {
            int ft = SurfaceFrame.Type[face];
            if (ft != 0 && ft != 5)
                return false;
            int secIdx = StructuralModelAnalysisBridge.GetFrameSection(frameIndex);
            MIBEZO.Classes.StructuralSection s;
            if (!SectionStoreAccess.TryGetSection(secIdx, out s) || s == null) return false;
            string d = s.Designation ?? string.Empty;
            double secD = s.D;
            double secTF = s.TF;
            if (d == "T") { EmitWashQuadPts(face, 1, 2, 3, 8); EmitWashQuadPts(face, 7, 4, 5, 6); return true; }
            if (d == "L" || d == "2L") { EmitWashLEnd(face, secD, secTF); return true; }
            if (d == "I" || d == "W") { EmitWashQuadPts(face, 1, 2, 3, 12); EmitWashQuadPts(face, 4, 5, 10, 11); EmitWashQuadPts(face, 6, 7, 8, 9); return true; }
            if (d == "C" || d == "2C") { EmitWashCEnd(face, secD, secTF); return true; }
            return false;
        }

        /// <summary>
        /// Splits an angle end face into two quads that meet at a point on the segment from point 1
        /// to point 6, at fraction (D - TF) / D from point 1. For D = 0.10 and TF = 0.01 the
        /// fraction is 0.09 / 0.10 = 0.9, so the split point lies 90% of the way to point 6. A
        /// depth at or below 1e-12 would make the fraction divide by zero, so the face is then
        /// washed as two triangles, each a quad with a repeated vertex.
        /// </summary>
        static void EmitWashLEnd(int face, double secD, double secTF)
        {
            if (secD <= 1e-12) { EmitWashQuadPts(face, 1, 2, 3, 3); EmitWashQuadPts(face, 4, 5, 6, 6); return; }
            double tNext = secD - secTF;
            double ax = SurfaceFrame.XReal[face, 1], ay = SurfaceFrame.YReal[face, 1], az = SurfaceFrame.ZReal[face, 1];
            double fx2 = SurfaceFrame.XReal[face, 6], fy2 = SurfaceFrame.YReal[face, 6], fz2 = SurfaceFrame.ZReal[face, 6];
            double afx = ax - tNext / secD * (ax - fx2);
            double afy = ay - tNext / secD * (ay - fy2);
            double afz = az - tNext / secD * (az - fz2);
            EmitWashQuad(ax, ay, az, SurfaceFrame.XReal[face, 2], SurfaceFrame.YReal[face, 2], SurfaceFrame.ZReal[face, 2],
                SurfaceFrame.XReal[face, 3], SurfaceFrame.YReal[face, 3], SurfaceFrame.ZReal[face, 3], afx, afy, afz);
            EmitWashQuad(SurfaceFrame.XReal[face, 4], SurfaceFrame.YReal[face, 4], SurfaceFrame.ZReal[face, 4],
                SurfaceFrame.XReal[face, 5], SurfaceFrame.YReal[face, 5], SurfaceFrame.ZReal[face, 5], fx2, fy2, fz2, afx, afy, afz);
        }

        /// <summary>
        /// Channel end face: two points on the segment from point 1 to point 8, at fractions TF / D
        /// and (D - TF) / D. With D = 0.20 and TF = 0.02 these are 0.1 and 0.9. The quads are the
        /// two flanges (1-2-3-near and 6-7-8-far) and the web between them (near-4-5-far). A depth
        /// at or below 1e-12 falls back to the single quad 1-2-3-4.
        /// </summary>
        static void EmitWashCEnd(int face, double secD, double secTF)
        {
            if (secD <= 1e-12) { EmitWashQuadPts(face, 1, 2, 3, 4); return; }
            double tNext = secTF, tFar = secD - secTF;
            double ax = SurfaceFrame.XReal[face, 1], ay = SurfaceFrame.YReal[face, 1], az = SurfaceFrame.ZReal[face, 1];
            double bx = SurfaceFrame.XReal[face, 8], by = SurfaceFrame.YReal[face, 8], bz = SurfaceFrame.ZReal[face, 8];
            double an_x = ax - tNext / secD * (ax - bx), an_y = ay - tNext / secD * (ay - by), an_z = az - tNext / secD * (az - bz);
            double af_x = ax - tFar / secD * (ax - bx), af_y = ay - tFar / secD * (ay - by), af_z = az - tFar / secD * (az - bz);
            EmitWashQuad(ax, ay, az, SurfaceFrame.XReal[face, 2], SurfaceFrame.YReal[face, 2], SurfaceFrame.ZReal[face, 2], SurfaceFrame.XReal[face, 3], SurfaceFrame.YReal[face, 3], SurfaceFrame.ZReal[face, 3], an_x, an_y, an_z);
            EmitWashQuad(SurfaceFrame.XReal[face, 6], SurfaceFrame.YReal[face, 6], SurfaceFrame.ZReal[face, 6], SurfaceFrame.XReal[face, 7], SurfaceFrame.YReal[face, 7], SurfaceFrame.ZReal[face, 7], bx, by, bz, af_x, af_y, af_z);
            EmitWashQuad(an_x, an_y, an_z, SurfaceFrame.XReal[face, 4], SurfaceFrame.YReal[face, 4], SurfaceFrame.ZReal[face, 4], SurfaceFrame.XReal[face, 5], SurfaceFrame.YReal[face, 5], SurfaceFrame.ZReal[face, 5], af_x, af_y, af_z);
        }

        /// <summary>
        /// Reads four stored points of a frame face by index and washes them as one quad.
        /// </summary>
        static void EmitWashQuadPts(int face, int a, int b, int c, int d)
        {
            EmitWashQuad(SurfaceFrame.XReal[face, a], SurfaceFrame.YReal[face, a], SurfaceFrame.ZReal[face, a],
                SurfaceFrame.XReal[face, b], SurfaceFrame.YReal[face, b], SurfaceFrame.ZReal[face, b],
                SurfaceFrame.XReal[face, c], SurfaceFrame.YReal[face, c], SurfaceFrame.ZReal[face, c],
                SurfaceFrame.XReal[face, d], SurfaceFrame.YReal[face, d], SurfaceFrame.ZReal[face, d]);
        }

        /// <summary>
        /// Model coordinates are Z-up and GL space here is Y-up, so each vertex is sent as (x, z,
        /// -y), the same mapping used throughout the file. Each quad gets its own glBegin and glEnd
        /// and uses whatever colour and state the caller set.
        /// </summary>
        static void EmitWashQuad(double ax, double ay, double az, double bx, double by, double bz, double cx, double cy, double cz, double dx, double dy, double dz)
        {
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glVertex3f((float)ax, (float)az, -(float)ay);
            Gl.glVertex3f((float)bx, (float)bz, -(float)by);
            Gl.glVertex3f((float)cx, (float)cz, -(float)cy);
            Gl.glVertex3f((float)dx, (float)dz, -(float)dy);
            Gl.glEnd();
        }

        /// <summary>
        /// Paints a translucent orange wash over selected elements on every frame. It is drawn
        /// outside the compiled lists, so selection changes need no recompile. It returns early
        /// when nothing is selected and no deletion hold exists. State is saved with glPushAttrib
        /// and restored at the end. Depth writes are off, so the wash never hides geometry drawn
        /// after it.
        /// </summary>
        void DrawSelectionOverlay()
        {
            if (!GlSelection.AnySelected() && !EnhancedArchMeshCache.HasSelectionHold())
                return;

            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT
                          | Gl.GL_POLYGON_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            // A negative polygon offset pulls the wash polygons toward the viewer, so they pass
            // the depth test against the coplanar surfaces they cover.
            Gl.glEnable(Gl.GL_POLYGON_OFFSET_FILL);
            Gl.glPolygonOffset(-1.0f, -1.0f);
            Gl.glDepthMask(Gl.GL_FALSE);
            // Orange at alpha 110 of 255, about 43% opaque, so the selected surface stays readable
            // beneath the wash.
            Gl.glColor4ub(255, 165, 0, 110);

            if (GlPreviewScope.IsFull)
            {
                // Enhanced path: orange wash for selected merged-mesh owners (slabs, wall leaves, frames).
                if (EnhancedArchMeshCache.SkipSoupArchitecture)
                {
                    // The hold is peeked once here and reused for walls, doors and windows. It
                    // lists elements pending deletion whose wash must stay until the mesh is
                    // rebuilt.
                    if (_enhancedArchRenderer == null) _enhancedArchRenderer = new EnhancedArchRenderer();
                    var hold = EnhancedArchMeshCache.PeekSelectionHold();
                    var selWall = new HashSet<int>();
                    var selDoor = new HashSet<int>();
                    var selWin  = new HashSet<int>();
                    // Only walls that are shown (Visible == 0, the shown state in every check in
                    // this file) and selected (Selected == 1) enter the set. Elements the store
                    // cannot return are skipped.
                    for (int i = 1; i <= ShellArch.Number; i++)
                    {
                        MIBEZO.Classes.StructuralShellArchElement w;
                        if (!ShellArchStoreAccess.TryGetShellArch(i, out w) || w == null) continue;
                        if (w.Visible != 0 || w.Selected != 1) continue;
                        selWall.Add(i);
                    }
                    for (int i = 1; i <= ShellArchDoor.Number; i++)
                    {
                        MIBEZO.Classes.StructuralShellArchDoor d;
                        if (!ArchOpeningStoreAccess.TryGetDoor(i, out d) || d == null) continue;
                        if (d.Visible != 0 || d.Selected != 1) continue;
                        // Doors and windows whose grip handling asks to suppress the wash are left
                        // out, even when selected.
                        if (GlArchOpeningGrip.SuppressSelectionWash(true, i)) continue;
                        selDoor.Add(i);
                    }
                    for (int i = 1; i <= ShellArchWindow.Number; i++)
                    {
                        MIBEZO.Classes.StructuralShellArchWindow w;
                        if (!ArchOpeningStoreAccess.TryGetWindow(i, out w) || w == null) continue;
                        if (w.Visible != 0 || w.Selected != 1) continue;
                        if (GlArchOpeningGrip.SuppressSelectionWash(false, i)) continue;
                        selWin.Add(i);
                    }
                    // Union the deletion-hold set so the orange wash persists until the rebuild.
                    if (hold != null)
                    {
                        EnhancedArchMeshCache.MergeSelectionHold(selWall, hold.Walls);
                        EnhancedArchMeshCache.MergeSelectionHold(selDoor, hold.Doors);
                        EnhancedArchMeshCache.MergeSelectionHold(selWin,  hold.Windows);
                    }
                    // Mesh owners are drawn in the building's translated frame; the matching pop
                    // follows after all owner kinds are drawn.
                    Gl.glPushMatrix();
                    Gl.glTranslatef(screenPos.X, screenPos.Y, screenPos.Z);
                    EnhancedArchMesh mesh = EnhancedArchMeshCache.TryGet();
                    if (mesh != null)
                    {
                        // Wall / door / window leaves: skipped while median shell view is active.
                        if (!GlSchematicView.UseMedianShells)
                        {
                            // A selected window is washed on both its Frame and its Glass
                            // material, so the whole unit turns orange; doors are washed on the
                            // leaf material only.
                            _enhancedArchRenderer.DrawSelectedOwners(mesh, EnhancedArchMaterial.Wall,      selWall);
                            _enhancedArchRenderer.DrawSelectedOwners(mesh, EnhancedArchMaterial.DoorLeaf,  selDoor);
                            _enhancedArchRenderer.DrawSelectedOwners(mesh, EnhancedArchMaterial.Frame,     selWin);
                            _enhancedArchRenderer.DrawSelectedOwners(mesh, EnhancedArchMaterial.Glass,     selWin);
                        }
                        if (!EnhancedArchMeshCache.FramesAndSlabsUseSoup && !GlSchematicView.UseMedianShells)
                        {
                            // Only shell types 1, 2 and 4 are collected for the Slab material.
                            // They must be shown both by the analysis flag and selected, and held
                            // slabs are merged in before drawing.
                            var selSlab = new HashSet<int>();
                            int nS = StructuralModelAnalysisBridge.GetShellCount();
                            for (int i = 1; i <= nS; i++)
                            {
                                int st = StructuralModelAnalysisBridge.GetShellType(i);
                                if (st != 1 && st != 2 && st != 4)
                                    continue;
                                if (StructuralModelAnalysisBridge.GetShellVisible(i) != 0) continue;
                                if (StructuralModelAnalysisBridge.GetShellSelected(i) != 1) continue;
                                selSlab.Add(i);
                            }
                            if (hold != null) EnhancedArchMeshCache.MergeSelectionHold(selSlab, hold.Slabs);
                            _enhancedArchRenderer.DrawSelectedOwners(mesh, EnhancedArchMaterial.Slab, selSlab);
                        }
                        if (!EnhancedArchMeshCache.FramesAndSlabsUseSoup && !GlSchematicView.UseFrameLines)
                        {
                            // Frames pass the preview-scope filter as well as the visibility and
                            // selection flags, matching the frames the soup path would paint.
                            var selFrm = new HashSet<int>();
                            int nF = StructuralModelAnalysisBridge.GetFrameCount();
                            for (int i = 1; i <= nF; i++)
                            {
                                if (!GlPreviewScope.IsFrameAllowed(i)) continue;
                                if (StructuralModelAnalysisBridge.GetFrameVisible(i) != 0) continue;
                                if (StructuralModelAnalysisBridge.GetFrameSelected(i) != 1) continue;
                                selFrm.Add(i);
                            }
                            if (hold != null) EnhancedArchMeshCache.MergeSelectionHold(selFrm, hold.Frames);
                            _enhancedArchRenderer.DrawSelectedOwners(mesh, EnhancedArchMaterial.StructuralFrame, selFrm);
                        }
                        // Wash stair and railing owners when selected.
                        var selStair = new HashSet<int>();
                        // Stairs are read from the main form. Indices at or past the StairElement
                        // array length are skipped, and an exception for one stair is swallowed so
                        // the rest are still checked.
                        int nSt = Stair.Number;
                        for (int s = 1; s <= nSt; s++)
                        {
                            try
                            {
                                var mf = MainForm.TryGetMainForm();
                                if (mf == null || s >= mf.StairElement.Length) continue;
                                if (mf.StairElement[s].Visible != 0) continue;
                                if (mf.StairElement[s].Selected != 1) continue;
                                selStair.Add(s);
                            }
                            catch { }
                        }
                        if (hold != null) EnhancedArchMeshCache.MergeSelectionHold(selStair, hold.Stairs);
                        _enhancedArchRenderer.DrawSelectedOwners(mesh, EnhancedArchMaterial.Stair, selStair);
                        var selRailing = new HashSet<int>();
                        // Railings come from their store and are washed on the Railing material,
                        // with held railings merged in.
                        int nR = Railing.Number;
                        for (int i = 1; i <= nR; i++)
                        {
                            MIBEZO.Classes.StructuralRailingElement r;
                            if (!RailingStoreAccess.TryGet(i, out r) || r == null) continue;
                            if (r.Visible != 0) continue;
                            if (r.Selected != 1) continue;
                            selRailing.Add(i);
                        }
                        if (hold != null) EnhancedArchMeshCache.MergeSelectionHold(selRailing, hold.Railings);
                        _enhancedArchRenderer.DrawSelectedOwners(mesh, EnhancedArchMaterial.Railing, selRailing);
                    }
                    Gl.glPopMatrix();
                    // Void openings have no mesh owner, so they get an outline drawn through
                    // GlArchOpeningPlace instead of a wash.
                    DrawSelectedVoidOutlines();
                }
                else
                {
                    // Soup path: each wall face is washed on its own, with the same visibility and
                    // elevation-plane filters the paint loop uses.
                    for (int i = 1; i <= SurfaceArchWall.Number; i++)
                    {
                        if (SurfaceArchWall.Visible[i] != 0) continue;
                        if (!GlSelection.IsSurfaceSelectedArch(i)) continue;
                        if (!GlExplorerSectionNav.PassesElevationPlaneArchWallFilter(SurfaceArchWall.InShellArch[i])) continue;
                        int ii = i;
                        EmitArchWallPolyTriangulated(ii, SurfaceArchWall.PointNumbers[i],
                            j => (float)SurfaceArchWall.XReal[ii, j],
                            j => (float)SurfaceArchWall.ZReal[ii, j],
                            j => -(float)SurfaceArchWall.YReal[ii, j]);
                    }
                    DrawSelectedVoidOutlines();
                }

                // Shell faces are washed on both paths. A shell that has a wall opening is washed
                // with its analysis mesh panels, as DrawGeometryImmediate paints it, so the
                // openings stay clear. Other shells go through the planar tessellator so concave
                // outlines fill correctly.
                for (int i = 1; i <= SurfaceShell.Number; i++)
                {
                    if (SkipSoupSlabFace(i)) continue;
                    int shell = SurfaceShell.InShell[i];
                    if (shell <= 0) continue;
                    if (SurfaceShell.Visible[i] != 0) continue;
                    if (StructuralModelAnalysisBridge.GetShellVisible(shell) != 0) continue;
                    if (StructuralModelAnalysisBridge.GetShellSelected(shell) != 1) continue;
                    if (!GlVisibility.IsShellIndexVisible(shell)) continue;
                    if (!GlExplorerSectionNav.PassesElevationPlaneShellFilter(shell)) continue;
                    int ii = i;
                    if (ShellHasWallOpening(shell))
                        EmitWallShellMeshQuads(shell, 1.0f);
                    else
                        EmitShellPolyTriangulated(ii, SurfaceShell.PointNumbers[i],
                            j => (float)SurfaceShell.XReal[ii, j],
                            j => (float)SurfaceShell.ZReal[ii, j],
                            j => -(float)SurfaceShell.YReal[ii, j]);
                }

                // Selected stairs.
                if (!SkipSoupStairs())
                {
                    // Stair faces are washed only when soup stairs are drawn. A stair counts when
                    // its element is selected or it is in the deletion hold. The main-form read is
                    // wrapped, and a failure counts as not selected.
                    for (int s = 1; s <= SurfaceStair.Number; s++)
                    {
                        if (SurfaceStair.Visible[s] != 0) continue;
                        int st = SurfaceStair.InStair[s];
                        bool stairSel = false;
                        try
                        {
                            var mf = MainForm.TryGetMainForm();
                            if (mf != null && st >= 1 && st <= Stair.Number)
                                stairSel = mf.StairElement[st].Selected == 1;
                        }
                        catch { }
                        var hold = EnhancedArchMeshCache.PeekSelectionHold();
                        if (!stairSel && (hold == null || !hold.Stairs.Contains(st))) continue;
                        if (!GlExplorerSectionNav.PassesElevationPlaneStairFilter(st)) continue;
                        int ii = s;
                        btg(SurfaceStair.PointNumbers[ii],
                            j => (float)SurfaceStair.XReal[ii, j],
                            j => (float)SurfaceStair.ZReal[ii, j],
                            j => -(float)SurfaceStair.YReal[ii, j]);
                    }
                }

                // Culling is disabled for the roof washes so they show from both sides. The inner
                // push and pop restore it even if a roof draw throws.
                Gl.glPushAttrib(Gl.GL_ENABLE_BIT);
                Gl.glDisable(Gl.GL_CULL_FACE);
                try
                {
                    if (EnhancedArchMeshCache.SkipSoupArchitecture)
                    {
                        // Enhanced path: whole roof owners are washed through the merged mesh,
                        // with held roofs merged in. The renderer exists only if an earlier
                        // enhanced call created it.
                        var roofSel = CollectSelectedRoofOwnersForEnhancedWash();
                        var slabHold = EnhancedArchMeshCache.PeekSelectionHold();
                        if (slabHold != null)
                            EnhancedArchMeshCache.MergeSelectionHold(roofSel, slabHold.Roofs);
                        if (_enhancedArchRenderer != null && roofSel.Count > 0)
                        {
                            Gl.glPushMatrix();
                            Gl.glTranslatef(screenPos.X, screenPos.Y, screenPos.Z);
                            var mesh = EnhancedArchMeshCache.TryGet();
                            if (mesh != null)
                                _enhancedArchRenderer.DrawSelectedRoofs(mesh, roofSel);
                            Gl.glPopMatrix();
                        }
                    }
                    else
                    {
                        // Soup path: every face of a selected roof is washed, plus faces linked to
                        // those by shared edges (see CollectSelectedRoofAssemblyFaces). Type 10
                        // faces go through EmitRoofSideSelection and the rest through
                        // EmitRoofPolyTriangulated, with the same GL mapping.
                        var assemblyRoofFaces = CollectSelectedRoofAssemblyFaces();
                        for (int i = 1; i <= SurfaceRoof.Number; i++)
                        {
                            if (SurfaceRoof.Visible[i] != 0) continue;
                            if (!assemblyRoofFaces.Contains(i)) continue;
                            if (!GlExplorerSectionNav.PassesElevationPlaneRoofFilter(SurfaceRoof.InRoof[i])) continue;
                            int ii = i;
                            int rkt = SurfaceRoof.Type[i];
                            if (rkt == 10) { EmitRoofSideSelection(ii, SurfaceRoof.PointNumbers[i]); continue; }
                            EmitRoofPolyTriangulated(ii, SurfaceRoof.PointNumbers[i],
                                j => (float)SurfaceRoof.XReal[ii, j],
                                j => (float)SurfaceRoof.ZReal[ii, j],
                                j => -(float)SurfaceRoof.YReal[ii, j]);
                        }
                    }
                }
                finally { Gl.glPopAttrib(); }
            }

            // Frame faces are washed unless schematic frame lines replace them. Filters mirror the
            // paint loop: owner index, preview scope, visibility and selection.
            if (!SkipSoupFrames())
            {
                for (int i = 1; i <= SurfaceFrame.Number; i++)
                {
                    int fr = SurfaceFrame.InFrame[i];
                    if (fr <= 0) continue;
                    if (!GlPreviewScope.IsFrameAllowed(fr)) continue;
                    if (StructuralModelAnalysisBridge.GetFrameVisible(fr) != 0) continue;
                    if (!GlVisibility.IsFrameIndexVisible(fr)) continue;
                    if (StructuralModelAnalysisBridge.GetFrameSelected(fr) != 1) continue;
                    if (!GlExplorerSectionNav.PassesElevationPlaneFrameFilter(fr)) continue;
                    int ii = i;
                    if (TryEmitConcaveFrameSelection(ii, fr)) continue;
                    // The trimmed count drops padding points at the origin and a repeated closing
                    // vertex, either of which would add a stray vertex to the GL_POLYGON.
                    int ptN = SurfaceFrameBoundaryPointCount(i);
                    btg(ptN,
                        j => (float)SurfaceFrame.XReal[ii, j],
                        j => (float)SurfaceFrame.ZReal[ii, j],
                        j => -(float)SurfaceFrame.YReal[ii, j]);
                }
            }

            // Dashed shell outlines draw inside the outer attribute push, which restores the
            // enable bits they change.
            DrawSelectedShellOutlines();
            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glPopAttrib();

            // Schematic washes, released edges and selected edges come after the pop; each one
            // sets up its own state.
            if (GlSchematicView.IsActive)
                GlSchematicView.DrawSelectionWash(screenPos);

            DrawReleasedShellEdges();
            DrawSelectedShellEdges();
        }

        // Magenta dashed lines along every released shell edge. Only renders while
        // Edge Releases is toggled on and the shell owner is visible.
        internal static void DrawReleasedShellEdges()
        {
            // The shells are scanned first so GL state is touched only when some shown shell has a
            // release. The scan stops at the first hit.
            if (Shell.EdgeReleasesShow != 1) return;
            int shellCount = StructuralModelAnalysisBridge.GetShellCount();
            bool any = false;
            for (int k = 1; k <= shellCount && !any; k++)
            {
                if (StructuralModelAnalysisBridge.GetShellVisible(k) != 0) continue;
                if (!ShellEdgeReleaseStore.ShellHasAnyRelease(k)) continue;
                any = true;
            }
            if (!any) return;

            // Depth test and depth writes are off, so released edges show through surfaces.
            // Stipple 0x0F0F with factor 1 draws 4 pixels on and 4 off, 2.5 pixels wide, in
            // magenta.
            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_LINE_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_FALSE);
            Gl.glEnable(Gl.GL_LINE_STIPPLE);
            Gl.glLineStipple(1, 0x0F0F);
            Gl.glLineWidth(2.5f);
            Gl.glColor4ub(255, 0, 255, 255);

            Gl.glBegin(Gl.GL_LINES);
            for (int shell = 1; shell <= shellCount; shell++)
            {
                if (StructuralModelAnalysisBridge.GetShellVisible(shell) != 0) continue;
                if (!GlVisibility.IsShellIndexVisible(shell)) continue;
                if (!GlExplorerSectionNav.PassesElevationPlaneShellFilter(shell)) continue;
                // Edge i joins shell corner i to corner i + 1, and the last wraps to corner 1;
                // with 4 corners, edge 4 runs from corner 4 to corner 1. An edge with a joint
                // number of 0 or less is skipped.
                int n = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
                for (int i = 1; i <= n; i++)
                {
                    if (!ShellEdgeReleaseStore.HasEdgeRelease(shell, i)) continue;
                    int j0 = StructuralModelAnalysisBridge.GetShellJointNo(shell, i);
                    int j1 = StructuralModelAnalysisBridge.GetShellJointNo(shell, i == n ? 1 : i + 1);
                    if (j0 <= 0 || j1 <= 0) continue;
                    Gl.glVertex3f((float)StructuralModelAnalysisBridge.GetX(j0),
                                  (float)StructuralModelAnalysisBridge.GetZ(j0),
                                  -(float)StructuralModelAnalysisBridge.GetY(j0));
                    Gl.glVertex3f((float)StructuralModelAnalysisBridge.GetX(j1),
                                  (float)StructuralModelAnalysisBridge.GetZ(j1),
                                  -(float)StructuralModelAnalysisBridge.GetY(j1));
                }
            }
            Gl.glEnd();

            Gl.glDisable(Gl.GL_LINE_STIPPLE);
            Gl.glLineWidth(1.0f);
            Gl.glPopAttrib();
        }

        /// <summary>
        /// Dashed cyan loop through the joints of each selected, shown shell. It changes lighting,
        /// texture, stipple and line width without pushing attributes. It relies on the
        /// glPushAttrib in DrawSelectionOverlay, its only caller here, and resets stipple and width
        /// itself. Pattern 0x00FF gives 8 pixels on and 8 off.
        /// </summary>
        static void DrawSelectedShellOutlines()
        {
            int n = StructuralModelAnalysisBridge.GetShellCount();
            bool any = false;
            for (int i = 1; i <= n; i++)
            {
                if (StructuralModelAnalysisBridge.GetShellSelected(i) != 1) continue;
                if (StructuralModelAnalysisBridge.GetShellVisible(i) != 0) continue;
                if (!GlVisibility.IsShellIndexVisible(i)) continue;
                any = true; break;
            }
            if (!any) return;

            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glEnable(Gl.GL_LINE_STIPPLE);
            Gl.glLineStipple(1, 0x00FF);
            Gl.glLineWidth(2.5f);
            Gl.glColor4ub(0, 220, 255, 255);

            for (int i = 1; i <= n; i++)
            {
                if (StructuralModelAnalysisBridge.GetShellSelected(i) != 1) continue;
                if (StructuralModelAnalysisBridge.GetShellVisible(i) != 0) continue;
                if (!GlVisibility.IsShellIndexVisible(i)) continue;
                if (!GlExplorerSectionNav.PassesElevationPlaneShellFilter(i)) continue;

                int pts = StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                // Shells with fewer than 2 points are skipped. A joint number of 0 or less is left
                // out of the loop, which then closes over the remaining corners.
                if (pts < 2) continue;
                Gl.glBegin(Gl.GL_LINE_LOOP);
                for (int j = 1; j <= pts; j++)
                {
                    int jn = StructuralModelAnalysisBridge.GetShellJointNo(i, j);
                    if (jn <= 0) continue;
                    double x = StructuralModelAnalysisBridge.GetX(jn);
                    double y = StructuralModelAnalysisBridge.GetY(jn);
                    double z = StructuralModelAnalysisBridge.GetZ(jn);
                    Gl.glVertex3f((float)x, (float)z, -(float)y);
                }
                Gl.glEnd();
            }

            Gl.glDisable(Gl.GL_LINE_STIPPLE);
            Gl.glLineWidth(1.0f);
        }

        // Red solid highlight on the selected perimeter edges of shells.
        internal static void DrawSelectedShellEdges()
        {
            // Per-edge selection: GetShellSelectedLine(i, j) == 1 marks edge j, which runs from
            // corner j to corner j + 1 and wraps. The first loop only checks whether any such edge
            // exists on a shown shell, and returns before any GL state changes if none does.
            int n = StructuralModelAnalysisBridge.GetShellCount();
            bool any = false;
            for (int i = 1; i <= n && !any; i++)
            {
                if (StructuralModelAnalysisBridge.GetShellVisible(i) != 0) continue;
                if (!GlVisibility.IsShellIndexVisible(i)) continue;
                int pts = StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                for (int j = 1; j <= pts; j++)
                {
                    if (StructuralModelAnalysisBridge.GetShellSelectedLine(i, j) == 1) { any = true; break; }
                }
            }
            if (!any) return;

            // Drawn with blending, without depth test and with depth writes off, as 3.5-pixel
            // solid red lines. They appear over every surface and wash.
            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_LINE_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_FALSE);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glDisable(Gl.GL_LINE_STIPPLE);
            Gl.glLineWidth(3.5f);
            Gl.glColor4ub(255, 0, 0, 255);

            Gl.glBegin(Gl.GL_LINES);
            for (int i = 1; i <= n; i++)
            {
                if (StructuralModelAnalysisBridge.GetShellVisible(i) != 0) continue;
                if (!GlVisibility.IsShellIndexVisible(i)) continue;
                if (!GlExplorerSectionNav.PassesElevationPlaneShellFilter(i)) continue;
                int pts = StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                for (int j = 1; j <= pts; j++)
                {
                    if (StructuralModelAnalysisBridge.GetShellSelectedLine(i, j) != 1) continue;
                    int jn1 = StructuralModelAnalysisBridge.GetShellJointNo(i, j);
                    int jn2 = StructuralModelAnalysisBridge.GetShellJointNo(i, j == pts ? 1 : j + 1);
                    if (jn1 <= 0 || jn2 <= 0) continue;
                    float x1 = (float)StructuralModelAnalysisBridge.GetX(jn1);
                    float y1 = (float)StructuralModelAnalysisBridge.GetZ(jn1);
                    float z1 = -(float)StructuralModelAnalysisBridge.GetY(jn1);
                    float x2 = (float)StructuralModelAnalysisBridge.GetX(jn2);
                    float y2 = (float)StructuralModelAnalysisBridge.GetZ(jn2);
                    float z2 = -(float)StructuralModelAnalysisBridge.GetY(jn2);
                    Gl.glVertex3f(x1, y1, z1);
                    Gl.glVertex3f(x2, y2, z2);
                }
            }
            Gl.glEnd();

            Gl.glLineWidth(1.0f);
            Gl.glPopAttrib();
        }

        /// <summary>
        /// Orange outline for each selected, shown void opening in a shown wall that has at least 2
        /// points. Missing sizes fall back to width 1.0, height 1.2 and sill 0.9, and a positive
        /// sill on the opening overrides its type's sill. With both sills at 0 the outline uses
        /// 0.9; an opening sill of 1.1 gives 1.1.
        /// </summary>
        static void DrawSelectedVoidOutlines()
        {
            for (int i = 1; i <= ShellArchOpening.Number; i++)
            {
                MIBEZO.Classes.StructuralShellArchOpening o;
                if (!ArchOpeningStoreAccess.TryGetOpening(i, out o) || o == null) continue;
                if (o.Visible != 0 || o.Selected != 1) continue;
                if (GlArchOpeningGrip.SuppressSelectionWash(
                        ArchOpeningSupport.ArchOpeningKind.Void, i))
                    continue;
                MIBEZO.Classes.StructuralShellArchElement wall;
                if (!ShellArchStoreAccess.TryGetShellArch(o.ShellArchIndex, out wall) || wall == null) continue;
                if (wall.Visible != 0 || wall.PointNumbers < 2) continue;
                MIBEZO.Classes.StructuralArchOpeningType t;
                if (!ArchOpeningStoreAccess.TryGetOpeningType(o.OpeningTypeIndex, out t) || t == null) continue;
                double ow = t.Width > 0 ? t.Width : 1.0;
                double oh = t.Height > 0 ? t.Height : 1.2;
                double os = o.SillHeight > 0 ? o.SillHeight : (t.SillHeight > 0 ? t.SillHeight : 0.9);
                GlArchOpeningPlace.DrawOpeningStoredOutline(
                    wall, o.OffsetAlong, false,
                    ow, oh, os,
                    1f, 165f / 255f, 0f);
            }
        }

        /// <summary>
        /// Roof owners count as selected when Selected is 1 or 2. If any are found, the owners of
        /// faces linked to their faces by shared edges are added too, so a roof that meets a
        /// selected roof along an edge is washed with it. Returns an empty set when nothing is
        /// selected or there are no roof faces.
        /// </summary>
        static System.Collections.Generic.HashSet<int> CollectSelectedRoofOwnersForEnhancedWash()
        {
            var owners = new System.Collections.Generic.HashSet<int>();
            for (int i = 1; i <= Roof.Number; i++)
            {
                MIBEZO.Classes.StructuralRoofElement roof;
                if (!RoofStoreAccess.TryGet(i, out roof) || roof == null) continue;
                if (roof.Visible != 0) continue;
                if (roof.Selected != 1 && roof.Selected != 2) continue;
                owners.Add(i);
            }
            if (owners.Count == 0 || SurfaceRoof.Number <= 0)
                return owners;
            foreach (int faceIdx in CollectSelectedRoofAssemblyFaces())
            {
                int ownerIdx = SurfaceRoof.InRoof[faceIdx];
                if (ownerIdx > 0) owners.Add(ownerIdx);
            }
            return owners;
        }

        /// <summary>
        /// Seeds the set with every shown face whose roof is selected (Selected 1 or 2), then grows
        /// it by flood fill over shown faces that share an edge with any face already in it. A
        /// lookup that throws for one face only leaves that face out of the seed.
        /// </summary>
        private static System.Collections.Generic.HashSet<int> CollectSelectedRoofAssemblyFaces()
        {
            var selected = new System.Collections.Generic.HashSet<int>();
            for (int i = 1; i <= SurfaceRoof.Number; i++)
            {
                if (SurfaceRoof.Visible[i] != 0) continue;
                try
                {
                    int ownerIdx = SurfaceRoof.InRoof[i];
                    MIBEZO.Classes.StructuralRoofElement roof;
                    if (RoofStoreAccess.TryGet(ownerIdx, out roof) && roof != null
                        && (roof.Selected == 1 || roof.Selected == 2))
                        selected.Add(i);
                }
                catch { }
            }
            if (selected.Count == 0) return selected;
            // Each pass adds at most one face and then restarts the scan. The guard allows at most
            // SurfaceRoof.Number + 1 passes, which covers every face. A pass costs about faces ×
            // selected faces × vertex pairs.
            bool added = true;
            int guard = 0;
            while (added && guard++ <= SurfaceRoof.Number)
            {
                added = false;
                for (int i = 1; i <= SurfaceRoof.Number; i++)
                {
                    if (selected.Contains(i) || SurfaceRoof.Visible[i] != 0) continue;
                    bool adjacent = false;
                    foreach (var o in selected)
                    {
                        if (!RoofFacesShareEdge(i, o)) continue;
                        adjacent = true; break;
                    }
                    if (adjacent) { selected.Add(i); added = true; break; }
                }
            }
            return selected;
        }

        /// <summary>
        /// Two faces share an edge when two vertices of a each lie within 0.015 of some vertex of
        /// b. The inner break counts each vertex of a once, even if it is near several vertices of
        /// b. Two squares meeting along a side match two corners and return true; squares touching
        /// at one corner return false.
        /// </summary>
        private static bool RoofFacesShareEdge(int a, int b)
        {
            int matches = 0;
            int pa = SurfaceRoof.PointNumbers[a], pb = SurfaceRoof.PointNumbers[b];
            const double tol = 0.015;
            for (int i = 1; i <= pa; i++)
            for (int j = 1; j <= pb; j++)
            {
                double dx = SurfaceRoof.XReal[a, i] - SurfaceRoof.XReal[b, j];
                double dy = SurfaceRoof.YReal[a, i] - SurfaceRoof.YReal[b, j];
                double dz = SurfaceRoof.ZReal[a, i] - SurfaceRoof.ZReal[b, j];
                if (dx * dx + dy * dy + dz * dz > tol * tol) continue;
                if (++matches >= 2) return true;
                break;
            }
            return false;
        }

        /// <summary>
        /// Normalizes and stores the face normal. A length under 1e-8, as with collinear points,
        /// clears _hasFaceNormal so the colour setters fall back to the unshaded colour. glNormal3f
        /// is sent only for the colour list.
        /// </summary>
        void SetFaceNormal(float nx, float ny, float nz)
        {
            float mag = (float)Math.Sqrt(nx * nx + ny * ny + nz * nz);
            if (mag < 1e-8f) { _hasFaceNormal = false; return; }
            _fnx = nx / mag; _fny = ny / mag; _fnz = nz / mag;
            _hasFaceNormal = true;
            if (!_compileShadow) Gl.glNormal3f(_fnx, _fny, _fnz);
        }

        /// <summary>
        /// Normal of triangle a-b-c as the cross product (b - a) × (c - a), so counterclockwise
        /// corners seen from outside point it outward.
        /// </summary>
        void SetNormalFromTriangle(float ax, float ay, float az,
                                   float bx, float by, float bz,
                                   float cx, float cy, float cz)
        {
            float ux = bx - ax, uy = by - ay, uz = bz - az;
            float vx = cx - ax, vy = cy - ay, vz = cz - az;
            SetFaceNormal(
                uy * vz - uz * vy,
                uz * vx - ux * vz,
                ux * vy - uy * vx);
        }

        /// <summary>
        /// Clears the previous face's normal first, so a short or skipped face is never shaded with
        /// stale data. It then takes the normal of the first three vertices mapped to GL axes. In a
        /// shadow compile, or for faces under 3 points, no normal is set.
        /// </summary>
        void EmitNormalFromSurface(SurfaceShellDouble2D xReal, SurfaceShellDouble2D yReal,
            SurfaceShellDouble2D zReal, int i, int nPoints)
        {
            _hasFaceNormal = false;
            if (_compileShadow || nPoints < 3) return;
            float ax = (float)xReal[i, 1], ay = (float)zReal[i, 1], az = -(float)yReal[i, 1];
            float bx = (float)xReal[i, 2], by = (float)zReal[i, 2], bz = -(float)yReal[i, 2];
            float cx = (float)xReal[i, 3], cy = (float)zReal[i, 3], cz = -(float)yReal[i, 3];
            SetNormalFromTriangle(ax, ay, az, bx, by, bz, cx, cy, cz);
        }

        /// <summary>
        /// Same as the shell overload, for frame face tables.
        /// </summary>
        void EmitNormalFromSurface(SurfaceFrameDouble2D xReal, SurfaceFrameDouble2D yReal,
            SurfaceFrameDouble2D zReal, int i, int nPoints)
        {
            _hasFaceNormal = false;
            if (_compileShadow || nPoints < 3) return;
            float ax = (float)xReal[i, 1], ay = (float)zReal[i, 1], az = -(float)yReal[i, 1];
            float bx = (float)xReal[i, 2], by = (float)zReal[i, 2], bz = -(float)yReal[i, 2];
            float cx = (float)xReal[i, 3], cy = (float)zReal[i, 3], cz = -(float)yReal[i, 3];
            SetNormalFromTriangle(ax, ay, az, bx, by, bz, cx, cy, cz);
        }

        /// <summary>
        /// Same as the shell overload, for architectural wall faces.
        /// </summary>
        void EmitNormalFromSurface(SurfaceArchWallDouble2D xReal, SurfaceArchWallDouble2D yReal,
            SurfaceArchWallDouble2D zReal, int i, int nPoints)
        {
            _hasFaceNormal = false;
            if (_compileShadow || nPoints < 3) return;
            float ax = (float)xReal[i, 1], ay = (float)zReal[i, 1], az = -(float)yReal[i, 1];
            float bx = (float)xReal[i, 2], by = (float)zReal[i, 2], bz = -(float)yReal[i, 2];
            float cx = (float)xReal[i, 3], cy = (float)zReal[i, 3], cz = -(float)yReal[i, 3];
            SetNormalFromTriangle(ax, ay, az, bx, by, bz, cx, cy, cz);
        }

        /// <summary>
        /// Same as the shell overload, for stair faces.
        /// </summary>
        void EmitNormalFromSurface(SurfaceStairDouble2D xReal, SurfaceStairDouble2D yReal,
            SurfaceStairDouble2D zReal, int i, int nPoints)
        {
            _hasFaceNormal = false;
            if (_compileShadow || nPoints < 3) return;
            float ax = (float)xReal[i, 1], ay = (float)zReal[i, 1], az = -(float)yReal[i, 1];
            float bx = (float)xReal[i, 2], by = (float)zReal[i, 2], bz = -(float)yReal[i, 2];
            float cx = (float)xReal[i, 3], cy = (float)zReal[i, 3], cz = -(float)yReal[i, 3];
            SetNormalFromTriangle(ax, ay, az, bx, by, bz, cx, cy, cz);
        }

        /// <summary>
        /// Same as the shell overload, for roof faces.
        /// </summary>
        void EmitNormalFromSurface(SurfaceRoofDouble2D xReal, SurfaceRoofDouble2D yReal,
            SurfaceRoofDouble2D zReal, int i, int nPoints)
        {
            _hasFaceNormal = false;
            if (_compileShadow || nPoints < 3) return;
            float ax = (float)xReal[i, 1], ay = (float)zReal[i, 1], az = -(float)yReal[i, 1];
            float bx = (float)xReal[i, 2], by = (float)zReal[i, 2], bz = -(float)yReal[i, 2];
            float cx = (float)xReal[i, 3], cy = (float)zReal[i, 3], cz = -(float)yReal[i, 3];
            SetNormalFromTriangle(ax, ay, az, bx, by, bz, cx, cy, cz);
        }

        /// <summary>
        /// Tessellates a loop of n vertices (1-based accessors, already in GL coordinates) with
        /// PlanarTessellator. It emits the triangles in one GL_TRIANGLES batch, so concave outlines
        /// fill correctly where GL_POLYGON would not. Loops under 3 points, or ones that yield no
        /// triangles, draw nothing. The caller must set colour and normal beforehand.
        /// </summary>
        void EmitPlanarPolyTriangulated(int n,
            Func<int, double> planX, Func<int, double> planY,
            Func<int, float> gx, Func<int, float> gy, Func<int, float> gz)
        {
            if (n < 3) return;
            var pts = new List<GeometryPoint3>(n);
            for (int j = 1; j <= n; j++) pts.Add(new GeometryPoint3(gx(j), gy(j), gz(j)));
            var tris = PlanarTessellator.Tessellate(pts);
            if (tris.Count == 0) return;
            Gl.glBegin(Gl.GL_TRIANGLES);
            foreach (var t in tris)
            {
                Gl.glVertex3f((float)t.A.X, (float)t.A.Y, (float)t.A.Z);
                Gl.glVertex3f((float)t.B.X, (float)t.B.Y, (float)t.B.Z);
                Gl.glVertex3f((float)t.C.X, (float)t.C.Y, (float)t.C.Z);
            }
            Gl.glEnd();
        }

        /// <summary>
        /// Checks that every turn of the plan ring bends the same way, using the sign of each
        /// corner's cross product. Near-zero turns (|cross| ≤ 1e-12) are skipped, so collinear
        /// points are allowed; if all turns are negligible the result is false. The square
        /// (0,0),(1,0),(1,1),(0,1) gives +1 at every corner, so true; an L shape has one -1 turn,
        /// so false.
        /// </summary>
        static bool PlanRingIsConvex(List<int> idx,
            Func<int, double> planX, Func<int, double> planY)
        {
            if (idx.Count < 3) return false;
            int sign = 0;
            for (int j = 0; j < idx.Count; j++)
            {
                int i0 = idx[(j - 1 + idx.Count) % idx.Count];
                int i1 = idx[j];
                int i2 = idx[(j + 1) % idx.Count];
                double cross = (planX(i1) - planX(i0)) * (planY(i2) - planY(i1))
                             - (planY(i1) - planY(i0)) * (planX(i2) - planX(i1));
                if (Math.Abs(cross) <= 1e-12) continue;
                int s = cross > 0 ? 1 : -1;
                if (sign != 0 && s != sign) return false;
                sign = s;
            }
            return sign != 0;
        }

        /// <summary>
        /// Removes, in place, ring vertices that add nothing in plan: those next to a near-zero
        /// edge (squared length 1e-10 or less) and those lying straight between their neighbours
        /// (small relative cross, non-negative dot). Vertices where the ring doubles back (dot &lt;
        /// -1e-10) are kept. Each pass removes one vertex and restarts, for at most 256 passes and
        /// never below 3 vertices. In (0,0),(1,0),(2,0),(2,1), vertex (1,0) has both edges (1,0),
        /// cross 0 and dot 1, so it is removed.
        /// </summary>
        static void SimplifyPlanRing(List<int> idx, Func<int, double> planX, Func<int, double> planY)
        {
            bool changed = true;
            int guard = 0;
            while (changed && idx.Count >= 3 && guard++ < 256)
            {
                changed = false;
                for (int i = 0; i < idx.Count; i++)
                {
                    int prev = idx[(i - 1 + idx.Count) % idx.Count];
                    int cur = idx[i];
                    int next = idx[(i + 1) % idx.Count];
                    double ax = planX(cur) - planX(prev), ay = planY(cur) - planY(prev);
                    double bx = planX(next) - planX(cur), by = planY(next) - planY(cur);
                    double la2 = ax * ax + ay * ay, lb2 = bx * bx + by * by;
                    double cross = ax * by - ay * bx, dot = ax * bx + ay * by;
                    if (la2 > 1e-10 && lb2 > 1e-10
                        && (Math.Abs(cross) > 1e-10 * Math.Max(1, Math.Sqrt(la2 * lb2))
                            || dot < -1e-10))
                        continue;
                    idx.RemoveAt(i);
                    changed = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Plan accessors come from the roof's X and Y; the GL accessors are passed through
        /// unchanged.
        /// </summary>
        void EmitRoofPolyTriangulated(int face, int n, Func<int, float> gx, Func<int, float> gy, Func<int, float> gz)
        {
            EmitPlanarPolyTriangulated(n,
                j => SurfaceRoof.XReal[face, j],
                j => SurfaceRoof.YReal[face, j],
                gx, gy, gz);
        }

        /// <summary>
        /// Uses the standard (x, z, -y) mapping; the caller uses it for type 10 roof faces.
        /// </summary>
        void EmitRoofSideSelection(int face, int n)
        {
            EmitRoofPolyTriangulated(face, n,
                j => (float)SurfaceRoof.XReal[face, j],
                j => (float)SurfaceRoof.ZReal[face, j],
                j => -(float)SurfaceRoof.YReal[face, j]);
        }

        /// <summary>
        /// True for type 2 shells that have stored wall openings while an analysis mesh exists.
        /// Such shells are painted and washed from mesh panels so the openings show. Any exception
        /// gives false, and the shell is then drawn as a plain polygon.
        /// </summary>
        static bool ShellHasWallOpening(int shellIndex)
        {
            try { return shellIndex > 0
                && StructuralModelAnalysisBridge.GetShellType(shellIndex) == 2
                && WallOpeningStore.HasAnyForShell(shellIndex)
                && ShellMesh.Number > 0; }
            catch { return false; }
        }

        /// <summary>
        /// For each mesh panel of the shell with at least 4 joints, the first four joints form
        /// triangles a-b-c and a-c-d; a panel with any joint index of 0 or less is skipped. Joint
        /// positions come from GlShellForceContour.GetMeshJointWorld and are mapped to GL axes. The
        /// normal of a-b-c is sent per panel, but the colour is left to the caller and is not
        /// recomputed per panel.
        /// </summary>
        void EmitWallShellMeshQuads(int shellIndex, float alpha)
        {
            if (shellIndex <= 0) return;
            for (int p = 1; p <= ShellMesh.Number; p++)
            {
                if (ShellMesh.InShell[p] != shellIndex) continue;
                if (ShellMesh.PointNumbers[p] < 4) continue;
                int ja = ShellMesh.JointNo[p, 1], jb = ShellMesh.JointNo[p, 2];
                int jc = ShellMesh.JointNo[p, 3], jd = ShellMesh.JointNo[p, 4];
                if (ja <= 0 || jb <= 0 || jc <= 0 || jd <= 0) continue;
                double ax, ay, az, bx, by, bz, cx, cy, cz, dx, dy, dz;
                GlShellForceContour.GetMeshJointWorld(ja, out ax, out ay, out az);
                GlShellForceContour.GetMeshJointWorld(jb, out bx, out by, out bz);
                GlShellForceContour.GetMeshJointWorld(jc, out cx, out cy, out cz);
                GlShellForceContour.GetMeshJointWorld(jd, out dx, out dy, out dz);
                float ax1 = (float)ax, ay1 = (float)az, az1 = -(float)ay;
                float bx1 = (float)bx, by1 = (float)bz, bz1 = -(float)by;
                float cx1 = (float)cx, cy1 = (float)cz, cz1 = -(float)cy;
                float dx1 = (float)dx, dy1 = (float)dz, dz1 = -(float)dy;
                SetNormalFromTriangle(ax1, ay1, az1, bx1, by1, bz1, cx1, cy1, cz1);
                Gl.glBegin(Gl.GL_TRIANGLES);
                Gl.glVertex3f(ax1, ay1, az1); Gl.glVertex3f(bx1, by1, bz1); Gl.glVertex3f(cx1, cy1, cz1);
                Gl.glVertex3f(ax1, ay1, az1); Gl.glVertex3f(cx1, cy1, cz1); Gl.glVertex3f(dx1, dy1, dz1);
                Gl.glEnd();
            }
        }

        /// <summary>
        /// Plan accessors come from the shell's X and Y.
        /// </summary>
        void EmitShellPolyTriangulated(int face, int n, Func<int, float> gx, Func<int, float> gy, Func<int, float> gz)
        {
            EmitPlanarPolyTriangulated(n,
                j => SurfaceShell.XReal[face, j],
                j => SurfaceShell.YReal[face, j],
                gx, gy, gz);
        }

        /// <summary>
        /// Plan accessors here are the wall's X and Z, unlike shells and roofs, which pass X and Y.
        /// </summary>
        void EmitArchWallPolyTriangulated(int face, int n, Func<int, float> gx, Func<int, float> gy, Func<int, float> gz)
        {
            EmitPlanarPolyTriangulated(n,
                j => SurfaceArchWall.XReal[face, j],
                j => SurfaceArchWall.ZReal[face, j],
                gx, gy, gz);
        }

        /// <summary>
        /// Sends three vertices by index; it must be called between glBegin(GL_TRIANGLES) and
        /// glEnd.
        /// </summary>
        static void EmitGlTri(int a, int b, int c,
            Func<int, float> gx, Func<int, float> gy, Func<int, float> gz)
        {
            Gl.glVertex3f(gx(a), gy(a), gz(a));
            Gl.glVertex3f(gx(b), gy(b), gz(b));
            Gl.glVertex3f(gx(c), gy(c), gz(c));
        }

        /// <summary>
        /// Accepts triangle i0-i1-i2 as an ear only if it turns counterclockwise in plan (cross
        /// &gt; 1e-12, so clockwise and flat triangles are rejected) and no other ring vertex lies
        /// inside it or on its edges.
        /// </summary>
        static bool PlanEarOk(List<int> idx, int i0, int i1, int i2,
            Func<int, double> planX, Func<int, double> planY)
        {
            double ax = planX(i0), ay = planY(i0);
            double bx = planX(i1), by = planY(i1);
            double cx = planX(i2), cy = planY(i2);
            double cross = (bx - ax) * (cy - ay) - (by - ay) * (cx - ax);
            if (cross <= 1e-12) return false;
            for (int j = 0; j < idx.Count; j++)
            {
                int k = idx[j];
                if (k == i0 || k == i1 || k == i2) continue;
                if (PlanPointInTri(planX(k), planY(k), ax, ay, bx, by, cx, cy)) return false;
            }
            return true;
        }

        /// <summary>
        /// Inside test by edge sides: a point is inside when all three signs agree within 1e-12,
        /// either all positive or all negative. Points on an edge count as inside, and the
        /// triangle's winding does not matter. For (0.25, 0.25) in (0,0),(1,0),(0,1): c1 = 0.25, c2
        /// = 0.5, c3 = 0.25, all positive, so inside.
        /// </summary>
        static bool PlanPointInTri(double px, double py,
            double ax, double ay, double bx, double by, double cx, double cy)
        {
            double c1 = (bx - ax) * (py - ay) - (by - ay) * (px - ax);
            double c2 = (cx - bx) * (py - by) - (cy - by) * (px - bx);
            double c3 = (ax - cx) * (py - cy) - (ay - cy) * (px - cx);
            bool allPos = c1 >= -1e-12 && c2 >= -1e-12 && c3 >= -1e-12;
            bool allNeg = c1 <= 1e-12 && c2 <= 1e-12 && c3 <= 1e-12;
            return allPos || allNeg;
        }

        /// <summary>
        /// Same as the other overloads, for plain two-dimensional arrays.
        /// </summary>
        void EmitNormalFromSurface(double[,] xReal, double[,] yReal, double[,] zReal, int i, int nPoints)
        {
            _hasFaceNormal = false;
            if (_compileShadow || nPoints < 3) return;
            float ax = (float)xReal[i, 1], ay = (float)zReal[i, 1], az = -(float)yReal[i, 1];
            float bx = (float)xReal[i, 2], by = (float)zReal[i, 2], bz = -(float)yReal[i, 2];
            float cx = (float)xReal[i, 3], cy = (float)zReal[i, 3], cz = -(float)yReal[i, 3];
            SetNormalFromTriangle(ax, ay, az, bx, by, bz, cx, cy, cz);
        }

        /// <summary>
        /// Every colour setter sends its final colour through here.
        /// </summary>
        static void RawGlColor(float r, float g, float b, float a)
        {
            Gl.glColor4f(r, g, b, a);
        }

        /// <summary>
        /// A frame group colour, looked up by _paintFrame, takes the owned-albedo path. Otherwise
        /// 0.70, 0.70, 0.68 goes to SetSurfColor. Its channels differ by only 0.02 but red is not
        /// below 0.55, so it is neither frame-neutral nor group-coloured. It ends as LitConcrete in
        /// lit mode and is replaced by the SunBase tone in unlit mode.
        /// </summary>
        void SetFrameSurfColor(float a)
        {
            if (GlGroupColor.TryFrame(_paintFrame, out float gr, out float gg, out float gb))
                SetOwnedAlbedo(gr, gg, gb, a);
            else
                SetSurfColor(0.70f, 0.70f, LitConcreteB, a);
        }

        /// <summary>
        /// Colour for group-assigned albedo, which keeps its hue, unlike SetSurfColor's
        /// classification. A shadow compile gives black at 0.4 alpha. Lit mode sends the colour
        /// raw, because GL lighting shades it. With no face normal it is also sent raw. Otherwise
        /// the same manual lift as SetSurfColor is applied.
        /// </summary>
        void SetOwnedAlbedo(float r, float g, float b, float a)
        {
            if (_compileShadow)
            {
                RawGlColor(0f, 0f, 0f, 0.4f);
                return;
            }
            if (MainClass.LitSurfaces && !MainClass.GhostConcrete)
            {
                RawGlColor(r, g, b, a);
                return;
            }
            if (!_hasFaceNormal)
            {
                RawGlColor(r, g, b, a);
                return;
            }
            // Lift example: a vertical face square to the sun has facing 1 and upFace 0, so
            // reachHalf = 1.0, reach = 1 and topHotspot = 1. Then lift = 0.78 + 0 + 0.18 + 0.08 ×
            // fillDot + 0.04, which is at least 1.0 and so clamps to 1. Facing is the absolute dot
            // product, so back faces are lit like front faces.
            float ndl = _fnx * _lightDirX + _fny * _lightDirY + _fnz * _lightDirZ;
            float facing = ndl >= 0 ? ndl : -ndl;
            float reachHalf = facing * 0.55f + 0.45f;
            float reach = reachHalf * reachHalf;
            float fillDot = _fnx * _fillDirX + _fny * _fillDirY + _fnz * _fillDirZ;
            if (fillDot < 0) fillDot = -fillDot;
            float upFace = _fny >= 0 ? _fny : -_fny;
            float downFace = 1.0f - upFace;
            float topHotspot = facing * downFace;
            float lift = SunBaseR + 0.04f * upFace;
            lift += 0.18f * reach + 0.08f * fillDot + 0.04f * topHotspot;
            // Lift is held between SunBaseR and 1, so no face drops below the base brightness.
            if (lift < SunBaseR) lift = SunBaseR;
            if (lift > 1f) lift = 1f;
            // Small per-channel tints: red rises slightly with sun facing, blue with the fill and
            // away-facing terms, and green is left alone. The channels are then clamped to 0..1.
            float depthR = 0.98f + 0.03f * facing;
            float depthG = 0.97f + 0.03f * fillDot + 0.02f * (1f - facing);
            float rr = r * lift * depthR;
            float gr = g * lift;
            float br = b * lift * depthG;
            if (rr > 1f) rr = 1f;
            if (gr > 1f) gr = 1f;
            if (br > 1f) br = 1f;
            if (rr < 0f) rr = 0f;
            if (gr < 0f) gr = 0f;
            if (br < 0f) br = 0f;
            RawGlColor(rr, gr, br, a);
        }

        /// <summary>
        /// A shell group colour wins over the passed default and keeps its hue; otherwise the
        /// default goes through SetSurfColor's classification.
        /// </summary>
        void SetShellOrGroup(int shell, float r, float g, float b, float a)
        {
            if (GlGroupColor.TryShell(shell, out float gr, out float gg, out float gb))
                SetOwnedAlbedo(gr, gg, gb, a);
            else
                SetSurfColor(r, g, b, a);
        }

        /// <summary>
        /// Same group-colour override, for architectural wall owners.
        /// </summary>
        void SetWallOrGroup(int wall, float r, float g, float b, float a)
        {
            if (GlGroupColor.TryArchWall(wall, out float gr, out float gg, out float gb))
                SetOwnedAlbedo(gr, gg, gb, a);
            else
                SetSurfColor(r, g, b, a);
        }

        /// <summary>
        /// Same group-colour override, for stair owners.
        /// </summary>
        void SetStairOrGroup(int stair, float r, float g, float b, float a)
        {
            if (GlGroupColor.TryStair(stair, out float gr, out float gg, out float gb))
                SetOwnedAlbedo(gr, gg, gb, a);
            else
                SetSurfColor(r, g, b, a);
        }

        /// <summary>
        /// Shading colour for soup surfaces. In a shadow compile every face is black at 0.4 alpha.
        /// Otherwise the incoming colour is classified first, then either sent flat in lit mode or
        /// remapped and lifted by the manual sun and fill terms in unlit mode. Callers rely on this
        /// classification: passing a palette constant selects its class.
        /// </summary>
        void SetSurfColor(float r, float g, float b, float a)
        {
            if (_compileShadow)
            {
                RawGlColor(0f, 0f, 0f, 0.4f);
                return;
            }

            // Class examples: the glass constants (0.42, 0.66, 0.88, alpha 0.45) pass every glass
            // test. Wood 0.64, 0.42, 0.20 has 0.64 > 0.50, 0.42 > 0.25 and a red-blue spread of
            // 0.44. Frame grey 0.42, 0.42, 0.44 has maxDelta 0.02 with red below 0.55. The roof
            // green 0.18, 0.63, 0.27 has maxDelta 0.45, so it counts as group-coloured and keeps
            // its hue.
            bool isGlassTinted = (a < 0.85f && b > r + 0.05f && b > g);
            bool isWoodTinted  = !isGlassTinted && (r > g + 0.08f && g > b + 0.05f && r - b > 0.15f);
            float maxDelta = Math.Max(Math.Abs(r - g), Math.Max(Math.Abs(g - b), Math.Abs(r - b)));
            bool isFrameNeutral = !isGlassTinted && !isWoodTinted && maxDelta < 0.05f && r < 0.55f;
            bool isGroupColored = !isGlassTinted && !isWoodTinted && !isFrameNeutral
                && maxDelta >= 0.12f;

            // Lit mode: glass and group colours pass through, wood becomes the wood constant, and
            // everything else, frame grey included, becomes LitConcrete.
            if (MainClass.LitSurfaces && !MainClass.GhostConcrete)
            {
                if (isGlassTinted) { RawGlColor(r, g, b, a); return; }
                if (isWoodTinted)  { RawGlColor(SunWoodR, SunWoodG, SunWoodB, a); return; }
                if (isGroupColored) { RawGlColor(r, g, b, a); return; }
                RawGlColor(LitConcreteR, LitConcreteG, LitConcreteB, a);
                return;
            }

            // Unlit mode: an unclassified colour is replaced by the SunBase tone, and
            // frame-neutral greys by the SunFrame tone. Glass, wood and group colours keep their
            // values.
            if (!isGlassTinted && !isWoodTinted && !isFrameNeutral && !isGroupColored)
            {
                r = SunBaseR; g = SunBaseG; b = SunBaseB;
            }
            else if (isFrameNeutral)
            {
                r = SunFrameR; g = SunFrameG; b = SunFrameB;
            }
            float basR = r, basG = g, basB = b;

            if (!_hasFaceNormal)
            {
                RawGlColor(basR, basG, basB, a);
                return;
            }

            // Same lift formula as SetOwnedAlbedo. SunGlassA is 0.45 here, so the reach base is
            // facing × 0.55 + 0.45, as there.
            float ndl = _fnx * _lightDirX + _fny * _lightDirY + _fnz * _lightDirZ;
            float facing = ndl >= 0 ? ndl : -ndl;
            float reachHalf = facing * 0.55f + SunGlassA;
            float reach = reachHalf * reachHalf;

            float fillDot = _fnx * _fillDirX + _fny * _fillDirY + _fnz * _fillDirZ;
            if (fillDot < 0) fillDot = -fillDot;

            float upFace = _fny >= 0 ? _fny : -_fny;
            float downFace = 1.0f - upFace;
            float topHotspot = facing * downFace;

            float lift = SunBaseR + 0.04f * upFace;
            lift += 0.18f * reach + 0.08f * fillDot + 0.04f * topHotspot;
            if (lift < SunBaseR) lift = SunBaseR;
            if (lift > 1f) lift = 1f;

            // Glass gets no red or blue depth tint, so its bluish hue is only scaled by the lift.
            float depthR = isGlassTinted ? 1f : 0.98f + 0.03f * facing;
            float depthG = isGlassTinted ? 1f
                         : 0.97f + 0.03f * fillDot + 0.02f * (1f - facing);

            float rr = basR * lift * depthR;
            float gr = basG * lift;
            float br = basB * lift * depthG;
            if (rr > 1f) rr = 1f;
            if (gr > 1f) gr = 1f;
            if (br > 1f) br = 1f;
            if (rr < 0f) rr = 0f;
            if (gr < 0f) gr = 0f;
            if (br < 0f) br = 0f;

            RawGlColor(rr, gr, br, a);
        }

        /// <summary>
        /// Converts byte components to 0..1 floats at full opacity and applies the usual
        /// classification.
        /// </summary>
        void SetSurfColorUb(byte r, byte g, byte b)
        {
            SetSurfColor(r / 255f, g / 255f, b / 255f, 1f);
        }

        /// <summary>
        /// Unit normal of the first three points in model axes (not GL-mapped), in double
        /// precision. It returns false for fewer than 3 points or a cross-product length under
        /// 1e-12; the outputs are zero in both cases.
        /// </summary>
        static bool TryFaceNormalModel(Func<int, double> xAt, Func<int, double> yAt, Func<int, double> zAt, int np,
            out float nx, out float ny, out float nz)
        {
            nx = ny = nz = 0;
            if (np < 3) return false;
            double ax = xAt(1), ay = yAt(1), az = zAt(1);
            double bx = xAt(2), by = yAt(2), bz = zAt(2);
            double cx = xAt(3), cy = yAt(3), cz = zAt(3);
            double ux = bx - ax, uy = by - ay, uz = bz - az;
            double vx = cx - ax, vy = cy - ay, vz = cz - az;
            double pxl = uy * vz - uz * vy;
            double pyl = uz * vx - ux * vz;
            double pzl = ux * vy - uy * vx;
            double mag = Math.Sqrt(pxl * pxl + pyl * pyl + pzl * pzl);
            if (mag < 1e-12) return false;
            nx = (float)(pxl / mag); ny = (float)(pyl / mag); nz = (float)(pzl / mag);
            return true;
        }

        /// <summary>
        /// Adds each edge of a closed loop to the shared map, keyed by its quantized unordered
        /// endpoints; edge j runs to j + 1 and the last wraps to 1. The first sighting stores the
        /// face normal, which is zero for a degenerate face. A later sighting from another face
        /// compares normals. A nearly parallel pair marks the edge as a coplanar seam to suppress;
        /// otherwise it is marked as a crease that must be drawn.
        /// </summary>
        static void AccumulateOutlineLoop(
            Dictionary<OutlineEdgeKey, OutlineEdgeInfo> map,
            Func<int, double> xAt, Func<int, double> yAt, Func<int, double> zAt, int np)
        {
            if (np < 2) return;
            if (!TryFaceNormalModel(xAt, yAt, zAt, np, out float fnx, out float fny, out float fnz))
            { fnx = 0; fny = 0; fnz = 0; }
            for (int j = 1; j <= np; j++)
            {
                int jn = j == np ? 1 : j + 1;
                double ax = xAt(j), ay = yAt(j), az = zAt(j);
                double bx = xAt(jn), by = yAt(jn), bz = zAt(jn);
                var k = new OutlineEdgeKey(ax, ay, az, bx, by, bz);
                OutlineEdgeInfo info;
                if (!map.TryGetValue(k, out info))
                {
                    info = new OutlineEdgeInfo { Count = 1, Nx = fnx, Ny = fny, Nz = fnz,
                        Ax = (float)ax, Ay = (float)ay, Az = (float)az,
                        Bx = (float)bx, By = (float)by, Bz = (float)bz };
                    map[k] = info;
                }
                else
                {
                    // OutlineEdgeInfo is a class, so changing the instance from TryGetValue
                    // updates the map entry without storing it back.
                    info.Count++;
                    float dot = info.Nx * fnx + info.Ny * fny + info.Nz * fnz;
                    if (dot < 0) dot = -dot;
                    // 0.985 is about the cosine of 10 degrees, so faces meeting at more than about
                    // 10 degrees keep their shared edge as a crease line.
                    if (dot < 0.985f) info.HasCrease = true;
                    else info.Suppress = true;
                }
            }
        }

        /// <summary>
        /// True when two edges lie on one line and overlap by more than an endpoint. Direction
        /// cosines must be at least 0.995, and both endpoints of b must lie within 0.001 of a's
        /// line, since 1e-6 bounds the squared distance. Edges shorter than 1e-5 never match.
        /// </summary>
        static bool EdgesColinearOverlap(
            float aAx, float aAy, float aAz, float aBx, float aBy, float aBz,
            float bAx, float bAy, float bAz, float bBx, float bBy, float bBz)
        {
            float da_x = aBx - aAx, da_y = aBy - aAy, da_z = aBz - aAz;
            float la = (float)Math.Sqrt(da_x * da_x + da_y * da_y + da_z * da_z);
            if (la < 1e-5f) return false;
            da_x /= la; da_y /= la; da_z /= la;
            float db_x = bBx - bAx, db_y = bBy - bAy, db_z = bBz - bAz;
            float lb = (float)Math.Sqrt(db_x * db_x + db_y * db_y + db_z * db_z);
            if (lb < 1e-5f) return false;
            db_x /= lb; db_y /= lb; db_z /= lb;
            float par = Math.Abs(da_x * db_x + da_y * db_y + da_z * db_z);
            if (par < 0.995f) return false;
            float px_ax = bAx - aAx, px_ay = bAy - aAy, px_az = bAz - aAz;
            float px_bx = bBx - aAx, px_by = bBy - aAy, px_bz = bBz - aAz;
            float d1 = (px_ay * da_z - px_az * da_y) * (px_ay * da_z - px_az * da_y)
                     + (px_az * da_x - px_ax * da_z) * (px_az * da_x - px_ax * da_z)
                     + (px_ax * da_y - px_ay * da_x) * (px_ax * da_y - px_ay * da_x);
            float d2 = (px_by * da_z - px_bz * da_y) * (px_by * da_z - px_bz * da_y)
                     + (px_bz * da_x - px_bx * da_z) * (px_bz * da_x - px_bx * da_z)
                     + (px_bx * da_y - px_by * da_x) * (px_bx * da_y - px_by * da_x);
            if (d1 > 1e-6f || d2 > 1e-6f) return false;
            // b's endpoints are projected onto a as fractions of a's length. For a from (0,0,0) to
            // (1,0,0) and b from (0.5,0,0) to (2,0,0), t1 = 0.5 and t2 = 2, so they overlap. For b
            // from (1,0,0) to (2,0,0), t1 = 1 is not below 0.98, so they only touch and the result
            // is false.
            float t1 = (px_ax * da_x + px_ay * da_y + px_az * da_z) / la;
            float t2 = (px_bx * da_x + px_by * da_y + px_bz * da_z) / la;
            if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
            return t2 > 0.02f && t1 < 0.98f;
        }

        /// <summary>
        /// Hides edges that would draw as seams where a long edge of one face runs along several
        /// shorter edges of a neighbour (T-junctions), which exact endpoint keys cannot pair.
        /// Creases and already suppressed edges are kept as they are. Any non-crease edge seen
        /// twice is suppressed. A single edge is suppressed if any near-parallel coplanar edge
        /// overlaps it. The check compares every pair, so it is quadratic in the edge count.
        /// </summary>
        static void SuppressTJunctionCoplanar(Dictionary<OutlineEdgeKey, OutlineEdgeInfo> map)
        {
            var arr = new List<OutlineEdgeInfo>(map.Count);
            foreach (var kv in map) arr.Add(kv.Value);
            for (int i = 0; i < arr.Count; i++)
            {
                var a = arr[i];
                if (a.Suppress || a.HasCrease) continue;
                if (a.Count >= 2) { a.Suppress = true; continue; }
                for (int j = 0; j < arr.Count; j++)
                {
                    if (i == j) continue;
                    var b = arr[j];
                    float dot = a.Nx * b.Nx + a.Ny * b.Ny + a.Nz * b.Nz;
                    if (dot < 0) dot = -dot;
                    // An edge whose own normal is zero (degenerate face) skips the normal test and
                    // is matched on geometry alone.
                    if (dot < 0.985f && (a.Nx != 0 || a.Ny != 0 || a.Nz != 0)) continue;
                    if (!EdgesColinearOverlap(a.Ax, a.Ay, a.Az, a.Bx, a.By, a.Bz, b.Ax, b.Ay, b.Az, b.Bx, b.By, b.Bz)) continue;
                    a.Suppress = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Sends vertex pairs only; the caller wraps the call in glBegin(GL_LINES) and glEnd. An
        /// edge is drawn when it was seen once and not suppressed, or when it is a crease.
        /// </summary>
        static void EmitOutlineEdges(Dictionary<OutlineEdgeKey, OutlineEdgeInfo> map)
        {
            SuppressTJunctionCoplanar(map);
            foreach (var kv in map)
            {
                var info = kv.Value;
                if (info.Suppress) continue;
                if (info.Count >= 2 && !info.HasCrease) continue;
                // Model axes to GL axes: (x, z, -y).
                Gl.glVertex3f(info.Ax, info.Az, -info.Ay);
                Gl.glVertex3f(info.Bx, info.Bz, -info.By);
            }
        }

        /// <summary>
        /// Hash key for an undirected edge. Endpoints are quantized, then ordered, so edges A-B and
        /// B-A made by neighbouring faces meet in one entry.
        /// </summary>
        struct OutlineEdgeKey : IEquatable<OutlineEdgeKey>
        {
            public readonly long X1, Y1, Z1, X2, Y2, Z2;
            public OutlineEdgeKey(double ax, double ay, double az, double bx, double by, double bz)
            {
                // Coordinates are scaled by 500 and rounded, a grid of 0.002. 1.2345 becomes
                // round(617.25) = 617, so points closer than about one grid step usually share a
                // key, though values straddling a rounding boundary can still differ.
                const double s = 500.0;
                long Qx(double v) => (long)Math.Round(v * s);
                long AX = Qx(ax), AY = Qx(ay), AZ = Qx(az);
                long BX = Qx(bx), BY = Qx(by), BZ = Qx(bz);
                // The endpoint that is smaller in X, then Y, then Z is stored first, which makes
                // the key independent of direction.
                bool swap = (AX > BX) || (AX == BX && AY > BY) || (AX == BX && AY == BY && AZ > BZ);
                if (swap) { X1 = BX; Y1 = BY; Z1 = BZ; X2 = AX; Y2 = AY; Z2 = AZ; }
                else       { X1 = AX; Y1 = AY; Z1 = AZ; X2 = BX; Y2 = BY; Z2 = BZ; }
            }
            public bool Equals(OutlineEdgeKey o) => X1 == o.X1 && Y1 == o.Y1 && Z1 == o.Z1
                                                 && X2 == o.X2 && Y2 == o.Y2 && Z2 == o.Z2;
            public override bool Equals(object obj) => obj is OutlineEdgeKey o && Equals(o);
            /// <summary>
            /// Each 64-bit field is folded to 32 bits by XOR of its halves and combined with
            /// multiplier 397. Overflow is allowed by unchecked.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    int h = (int)(X1 ^ (X1 >> 32));
                    h = h * 397 ^ (int)(Y1 ^ (Y1 >> 32));
                    h = h * 397 ^ (int)(Z1 ^ (Z1 >> 32));
                    h = h * 397 ^ (int)(X2 ^ (X2 >> 32));
                    h = h * 397 ^ (int)(Y2 ^ (Y2 >> 32));
                    h = h * 397 ^ (int)(Z2 ^ (Z2 >> 32));
                    return h;
                }
            }
        }

        /// <summary>
        /// Per-edge record stored by reference in the map. Count is the number of sightings; the
        /// normal is that of the first face seen. HasCrease and Suppress are set during
        /// accumulation and by the T-junction pass, and EmitOutlineEdges reads them.
        /// </summary>
        sealed class OutlineEdgeInfo
        {
            public int Count;
            public float Nx, Ny, Nz;
            public float Ax, Ay, Az, Bx, By, Bz;
            public bool HasCrease;
            public bool Suppress;
        }

        /// <summary>
        /// Collects the loops of every shown surface kind into one map, so an edge shared by, for
        /// example, a slab and a wall is seen twice and handled once. In full preview it collects
        /// shells, soup walls without glass, soup stairs and soup roofs without type 9. Frames are
        /// added unless frame lines replace them. It then emits the surviving edges.
        /// </summary>
        void DrawOutlineEdgesFiltered()
        {
            var map = new Dictionary<OutlineEdgeKey, OutlineEdgeInfo>(4096);

            if (GlPreviewScope.IsFull)
            {
                for (int i = 1; i <= SurfaceShell.Number; i++)
                {
                    if (SurfaceShell.Visible[i] != 0) continue;
                    if (SkipSoupSlabFace(i)) continue;
                    int shell = SurfaceShell.InShell[i];
                    if (shell <= 0) continue;
                    if (StructuralModelAnalysisBridge.GetShellVisible(shell) != 0) continue;
                    if (!GlVisibility.IsShellIndexVisible(shell)) continue;
                    if (!GlExplorerSectionNav.PassesElevationPlaneShellFilter(shell)) continue;
                    int ii = i;
                    int np = SurfaceShell.PointNumbers[i];
                    AccumulateOutlineLoop(map,
                        j => SurfaceShell.XReal[ii, j], j => SurfaceShell.YReal[ii, j], j => SurfaceShell.ZReal[ii, j], np);
                }

                if (!EnhancedArchMeshCache.SkipSoupArchitecture)
                {
                    for (int i = 1; i <= SurfaceArchWall.Number; i++)
                    {
                        if (SurfaceArchWall.Visible[i] != 0) continue;
                        if (SurfaceArchWall.Texture[i] == 2) continue; // glass
                        if (!GlExplorerSectionNav.PassesElevationPlaneArchWallFilter(SurfaceArchWall.InShellArch[i])) continue;
                        int ii = i;
                        int np = SurfaceArchWall.PointNumbers[i];
                        AccumulateOutlineLoop(map,
                            j => SurfaceArchWall.XReal[ii, j],
                            j => SurfaceArchWall.YReal[ii, j],
                            j => SurfaceArchWall.ZReal[ii, j], np);
                    }
                }

                if (GlVisibility.Stairs && !SkipSoupStairs())
                {
                    for (int i = 1; i <= SurfaceStair.Number; i++)
                    {
                        if (SurfaceStair.Visible[i] != 0) continue;
                        int ii = i;
                        int np = SurfaceStair.PointNumbers[i];
                        AccumulateOutlineLoop(map,
                            j => SurfaceStair.XReal[ii, j], j => SurfaceStair.YReal[ii, j], j => SurfaceStair.ZReal[ii, j], np);
                    }
                }

                if (!EnhancedArchMeshCache.SkipSoupArchitecture)
                {
                    for (int i = 1; i <= SurfaceRoof.Number; i++)
                    {
                        if (SurfaceRoof.Visible[i] != 0) continue;
                        // Type 9 roof faces are left out here as in the paint loop, so outlines
                        // match what is drawn.
                        if (SurfaceRoof.Type[i] == 9) continue;
                        int ii = i;
                        int np = SurfaceRoof.PointNumbers[i];
                        if (np < 3) continue;
                        AccumulateOutlineLoop(map,
                            j => SurfaceRoof.XReal[ii, j], j => SurfaceRoof.YReal[ii, j], j => SurfaceRoof.ZReal[ii, j], np);
                    }
                }
            }

            if (!SkipSoupFrames())
            {
                for (int i = 1; i <= SurfaceFrame.Number; i++)
                {
                    if (SurfaceFrame.InFrame[i] <= 0) continue;
                    if (!GlPreviewScope.IsFrameAllowed(SurfaceFrame.InFrame[i])) continue;
                    if (StructuralModelAnalysisBridge.GetFrameVisible(SurfaceFrame.InFrame[i]) != 0) continue;
                    if (!GlVisibility.IsFrameIndexVisible(SurfaceFrame.InFrame[i])) continue;
                    if (!GlExplorerSectionNav.PassesElevationPlaneFrameFilter(SurfaceFrame.InFrame[i])) continue;
                    AccumulateSurfaceFrameOutline(map, i);
                }
            }

            EmitOutlineEdges(map);
        }

        /// <summary>
        /// Number of meaningful points in a frame face. Points exactly at the origin are treated as
        /// padding and ignored, and the index of the last other point is taken. If that last point
        /// repeats point 1 it is dropped. With 6 stored points where 5 and 6 are at the origin and
        /// 4 equals 1, the result is 3. Fewer than 3 real points returns that count if it is 2,
        /// otherwise the stored count.
        /// </summary>
        static int SurfaceFrameBoundaryPointCount(int face)
        {
            int stored = SurfaceFrame.PointNumbers[face];
            if (stored < 2) return stored;

            int last = 0;
            for (int j = 1; j <= stored; j++)
            {
                double x = SurfaceFrame.XReal[face, j];
                double y = SurfaceFrame.YReal[face, j];
                double z = SurfaceFrame.ZReal[face, j];
                if (x == 0.0 && y == 0.0 && z == 0.0) continue;
                last = j;
            }
            if (last < 3) return last >= 2 ? last : stored;

            double dx = SurfaceFrame.XReal[face, last] - SurfaceFrame.XReal[face, 1];
            double dy = SurfaceFrame.YReal[face, last] - SurfaceFrame.YReal[face, 1];
            double dz = SurfaceFrame.ZReal[face, last] - SurfaceFrame.ZReal[face, 1];
            if (dx * dx + dy * dy + dz * dz < 1e-16) return last - 1;
            return last;
        }

        /// <summary>
        /// Outline loop for a frame face after compacting out origin padding and a duplicate
        /// closing point, the same rules as SurfaceFrameBoundaryPointCount. Unlike that method it
        /// also removes origin points in the middle of the list. Fewer than 2 points remaining adds
        /// nothing.
        /// </summary>
        static void AccumulateSurfaceFrameOutline(
            Dictionary<OutlineEdgeKey, OutlineEdgeInfo> map, int face)
        {
            int stored = SurfaceFrame.PointNumbers[face];
            if (stored < 2) return;

            double[] xs = new double[stored];
            double[] ys = new double[stored];
            double[] zs = new double[stored];
            int n = 0;
            for (int j = 1; j <= stored; j++)
            {
                double x = SurfaceFrame.XReal[face, j];
                double y = SurfaceFrame.YReal[face, j];
                double z = SurfaceFrame.ZReal[face, j];
                if (x == 0.0 && y == 0.0 && z == 0.0) continue;
                xs[n] = x; ys[n] = y; zs[n] = z;
                n++;
            }
            if (n >= 3)
            {
                double dx = xs[n - 1] - xs[0];
                double dy = ys[n - 1] - ys[0];
                double dz = zs[n - 1] - zs[0];
                if (dx * dx + dy * dy + dz * dz < 1e-16)
                    n--; // drop duplicate closing vertex.
            }
            if (n < 2) return;

            // The accessors shift the 1-based index used by AccumulateOutlineLoop onto the 0-based
            // compacted arrays.
            AccumulateOutlineLoop(map,
                j => xs[j - 1], j => ys[j - 1], j => zs[j - 1], n);
        }

        /// <summary>
        /// Emits the whole soup scene once, normally while a display list is recording. In order:
        /// reinforcement lines, shells, architectural walls, roofs, stair faces, generated steps,
        /// frames, then outlines. Everything sits under one push, translate and pop. Colour setting
        /// relies on the light fields set here, so this must run before any setter in the pass.
        /// </summary>
        void DrawGeometryImmediate()
        {
            Gl.glPushMatrix();
            // In lit mode GL lighting drives colour through GL_COLOR_MATERIAL, and GL_NORMALIZE
            // keeps normals unit length. In shadow mode and unlit mode lighting is off and the
            // setters shade manually.
            bool litSun = MainClass.LitSurfaces && !MainClass.GhostConcrete && !_compileShadow;
            if (litSun)
            {
                Gl.glEnable(Gl.GL_LIGHTING);
                Gl.glEnable(Gl.GL_NORMALIZE);
                Gl.glEnable(Gl.GL_COLOR_MATERIAL);
                Gl.glColorMaterial(Gl.GL_FRONT_AND_BACK, Gl.GL_AMBIENT_AND_DIFFUSE);
            }
            else Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glTranslatef(screenPos.X, screenPos.Y, screenPos.Z);

            // Fill direction is half the opposite of the sun's horizontal part plus a fixed upward
            // 0.82, normalized. Sun (1, 0, 0) gives (-0.5, 0.82, 0), length about 0.960, so the
            // fill is about (-0.52, 0.854, 0).
            if (!_compileShadow)
            {
                GlSceneLighting.GetSunDirection(out _lightDirX, out _lightDirY, out _lightDirZ);
                _fillDirX = -_lightDirX * 0.5f;
                _fillDirY = 0.82f;
                _fillDirZ = -_lightDirZ * 0.5f;
                float fdm = (float)Math.Sqrt(_fillDirX * _fillDirX + _fillDirY * _fillDirY + _fillDirZ * _fillDirZ);
                if (fdm > 1e-6f) { _fillDirX /= fdm; _fillDirY /= fdm; _fillDirZ /= fdm; }
            }

            float[] source = new float[4];
            source[0] = light0; source[1] = light1; source[2] = light2; source[3] = light3;
            Gl.glDisable(Gl.GL_BLEND);

            // Filled surfaces are pushed back in depth when outlines are on, so the lines drawn
            // later with LEQUAL are not buried in the faces they lie on.
            if (!_compileShadow && MainClass.drawlines == 1)
            {
                Gl.glEnable(Gl.GL_POLYGON_OFFSET_FILL);
                Gl.glPolygonOffset(1.0f, 2.0f);
            }

            // The array receives the driver's aliased line-width range; its second value is used
            // later as the maximum outline width.
            float[] viewport = new float[] { 0, 15 };
            float nearX = 0, nearY = 0, nearZ = 0;
            Gl.glGetFloatv(Gl.GL_ALIASED_LINE_WIDTH_RANGE, viewport);

            // Reinforcement bars and stirrups as light-grey lines.
            if (!_compileShadow && MainClass.DrawReinforcement == 1)
            {
                Gl.glColor3ub(170, 178, 188);
                Gl.glLineWidth(2.25f);
                Gl.glBegin(Gl.GL_LINES);

                // The first span beam of each element decides its visibility; elements outside the
                // preview scope are skipped.
                for (int i = 1; i <= Aamood.Number; i++)
                {
                    if (!GlPreviewScope.IsAamoodAllowed(i)) continue;
                    int bot1 = ((MainForm)F).AamoodElement[i].SpanBeams[1, 1];
                    if (StructuralModelAnalysisBridge.GetFrameVisible(bot1) != 0) continue;

                    int spanNumber = ((MainForm)F).AamoodElement[i].SpanNumber;
                    int reinBars = ((MainForm)F).AamoodElement[i].ReinforcementBarNumberD;
                    for (int j = 1; j <= reinBars; j++)
                    {
                        int beamIndex = ((MainForm)F).AamoodElement[i].ReinforcementInGroupD[j];
                        // Span indices are reversed: with spanNumber 3, group value 1 maps to row
                        // 3 of SpanBeams and value 3 to row 1. The bar is placed from that beam's
                        // second joint plus its end offsets.
                        beamIndex = ((MainForm)F).AamoodElement[i].SpanBeams[spanNumber - beamIndex + 1, 1];
                        int joint1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(beamIndex);
                        int joint2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(beamIndex);
                        double p0x = StructuralModelAnalysisBridge.GetX(joint2) + StructuralModelAnalysisBridge.GetFrameDeltaX2(beamIndex);
                        double p0y = StructuralModelAnalysisBridge.GetY(joint2) + StructuralModelAnalysisBridge.GetFrameDeltaY2(beamIndex);
                        double p0z = StructuralModelAnalysisBridge.GetZ(joint1) + StructuralModelAnalysisBridge.GetFrameDeltaZ1(beamIndex);
                        double p0zEnd = StructuralModelAnalysisBridge.GetZ(joint2) + StructuralModelAnalysisBridge.GetFrameDeltaZ2(beamIndex);

                        // Both ends of a bar use the first point's plan position and differ only
                        // in Z, so each bar is drawn as one vertical segment.
                        double xx1 = p0x + ((MainForm)F).AamoodElement[i].ReinforcementPointXRD[j, 1];
                        double yy1 = p0y + ((MainForm)F).AamoodElement[i].ReinforcementPointYRD[j, 1];

                        double x1 = xx1, y1 = yy1, z1 = ((MainForm)F).AamoodElement[i].ReinforcementPointZRD[j, 1],
                            x2 = xx1, y2 = yy1, z2 = ((MainForm)F).AamoodElement[i].ReinforcementPointZRD[j, 2];
                        float d = ((MainForm)F).AamoodElement[i].ReinforcementDiameterD[j] / 1000;

                        Gl.glVertex3f((float)x1, (float)z1, -(float)y1);
                        Gl.glVertex3f((float)x2, (float)z2, -(float)y2);
                    }

                    // Each stirrup is a closed loop: point k joins point k + 1, and the last point
                    // joins point 1. All are offset from the span beam's second joint.
                    for (int j = 1; j <= ((MainForm)F).AamoodElement[i].stirrupsNumber; j++)
                    {
                        int st = ((MainForm)F).AamoodElement[i].stirrupInSpan[j];
                        st = ((MainForm)F).AamoodElement[i].SpanBeams[spanNumber - st + 1, 1];
                        int j1 = StructuralModelAnalysisBridge.GetFrameSecondJoint(st);
                        double px = StructuralModelAnalysisBridge.GetX(j1) + StructuralModelAnalysisBridge.GetFrameDeltaX2(st);
                        double py = StructuralModelAnalysisBridge.GetY(j1) + StructuralModelAnalysisBridge.GetFrameDeltaY2(st);
                        double D = ((MainForm)F).AamoodElement[i].stirrupDiameter[j] / 1000;

                        for (int k = 1; k <= ((MainForm)F).AamoodElement[i].stirrupPointNumbers[j]; k++)
                        {
                            double x1 = px + ((MainForm)F).AamoodElement[i].stirrupPointXR[j, k];
                            double y1 = py + ((MainForm)F).AamoodElement[i].stirrupPointYR[j, k];
                            double z1 = ((MainForm)F).AamoodElement[i].stirrupPointZR[j, k];
                            double x2 = 0.0, y2 = 0.0, z2 = 0.0;

                            if (k != ((MainForm)F).AamoodElement[i].stirrupPointNumbers[j])
                            {
                                x2 = px + ((MainForm)F).AamoodElement[i].stirrupPointXR[j, k + 1];
                                y2 = py + ((MainForm)F).AamoodElement[i].stirrupPointYR[j, k + 1];
                                z2 = ((MainForm)F).AamoodElement[i].stirrupPointZR[j, k + 1];
                            }
                            else
                            {
                                x2 = px + ((MainForm)F).AamoodElement[i].stirrupPointXR[j, 1];
                                y2 = py + ((MainForm)F).AamoodElement[i].stirrupPointYR[j, 1];
                                z2 = ((MainForm)F).AamoodElement[i].stirrupPointZR[j, 1];
                            }

                            Gl.glVertex3f((float)x1, (float)z1, -(float)y1);
                            Gl.glVertex3f((float)x2, (float)z2, -(float)y2);
                        }
                    }
                }

                for (int i = 1; i <= Jaez.Number; i++)
                {
                    if (!GlPreviewScope.IsJaezAllowed(i)) continue;
                    int bot1 = ((MainForm)F).JaezElement[i].SpanBeams[1, 1];
                    if (StructuralModelAnalysisBridge.GetFrameVisible(bot1) != 0) continue;

                    int reinBars = ((MainForm)F).JaezElement[i].ReinforcementBarNumberD;
                    int bot1f = ((MainForm)F).JaezElement[i].SpanBeams[1, 1];
                    // Local bar and stirrup coordinates are mapped to world space through a basis
                    // built from the element's first span beam. No joint offset is added, unlike
                    // the loop above.
                    GlJaezRebarMap.FrameBasis beamBasis = GlJaezRebarMap.Build(
                        bot1f, ((MainForm)F).JaezElement[i].anystart[1]);
                    for (int j = 1; j <= reinBars; j++)
                    {
                        double d = ((MainForm)F).JaezElement[i].ReinforcementDiameterD[j] / 1000;
                        double xx1 = ((MainForm)F).JaezElement[i].ReinforcementPointXRD[j, 1];
                        double yy1 = ((MainForm)F).JaezElement[i].ReinforcementPointYRD[j, 1];
                        double z1 = ((MainForm)F).JaezElement[i].ReinforcementPointZRD[j, 1];
                        double xx21 = ((MainForm)F).JaezElement[i].ReinforcementPointXRD[j, 2];
                        double yy21 = ((MainForm)F).JaezElement[i].ReinforcementPointYRD[j, 2];
                        double z2 = ((MainForm)F).JaezElement[i].ReinforcementPointZRD[j, 2];
                        double x1, y1, z1w, x2, y2, z2w;
                        GlJaezRebarMap.ToWorld(ref beamBasis, xx1, yy1, z1, out x1, out y1, out z1w);
                        GlJaezRebarMap.ToWorld(ref beamBasis, xx21, yy21, z2, out x2, out y2, out z2w);
                        Gl.glVertex3f((float)x1, (float)z1w, -(float)y1);
                        Gl.glVertex3f((float)x2, (float)z2w, -(float)y2);
                    }

                    for (int j = 1; j <= ((MainForm)F).JaezElement[i].stirrupsNumber; j++)
                    {
                        double D = ((MainForm)F).JaezElement[i].stirrupDiameter[j] / 1000;
                        for (int k = 1; k <= ((MainForm)F).JaezElement[i].stirrupPointNumbers[j]; k++)
                        {
                            double x1 = ((MainForm)F).JaezElement[i].stirrupPointXR[j, k];
                            double y1 = ((MainForm)F).JaezElement[i].stirrupPointYR[j, k];
                            double z1 = ((MainForm)F).JaezElement[i].stirrupPointZR[j, k];
                            double x2 = 0, y2 = 0, z2 = 0;
                            if (k != ((MainForm)F).JaezElement[i].stirrupPointNumbers[j])
                            {
                                x2 = ((MainForm)F).JaezElement[i].stirrupPointXR[j, k + 1];
                                y2 = ((MainForm)F).JaezElement[i].stirrupPointYR[j, k + 1];
                                z2 = ((MainForm)F).JaezElement[i].stirrupPointZR[j, k + 1];
                            }
                            else
                            {
                                x2 = ((MainForm)F).JaezElement[i].stirrupPointXR[j, 1];
                                y2 = ((MainForm)F).JaezElement[i].stirrupPointYR[j, 1];
                                z2 = ((MainForm)F).JaezElement[i].stirrupPointZR[j, 1];
                            }
                            double wx1, wy1, wz1, wx2, wy2, wz2;
                            GlJaezRebarMap.ToWorld(ref beamBasis, x1, y1, z1, out wx1, out wy1, out wz1);
                            GlJaezRebarMap.ToWorld(ref beamBasis, x2, y2, z2, out wx2, out wy2, out wz2);
                            Gl.glVertex3f((float)wx1, (float)wz1, -(float)wy1);
                            Gl.glVertex3f((float)wx2, (float)wz2, -(float)wy2);
                        }
                    }
                }
                Gl.glEnd();
            }

            // Surfaces, per material alpha.
            float aslab = MainClass.AlphaForMaterial(EnhancedArchMaterial.StructuralFrame);
            // Per-material alphas: aslab holds the StructuralFrame alpha and feeds frames, aradig
            // feeds shells, awall feeds walls, asake feeds roofs and apelle feeds stairs.
            float aradig = MainClass.AlphaForMaterial(EnhancedArchMaterial.Slab);
            float awall = MainClass.AlphaForMaterial(EnhancedArchMaterial.Wall);
            float asake = MainClass.AlphaForMaterial(EnhancedArchMaterial.Roof);
            float apelle = MainClass.AlphaForMaterial(EnhancedArchMaterial.Stair);

            // Translucency: pass 0 = opaque (depth write); pass 1 = alpha-blended
            // transparents (depth-test, no depth write).
            bool translD = !_compileShadow && MainClass.NeedsTransparencyBlend;
            // With blending needed, the colour compile makes two passes: pass 0 opaque with depth
            // writes, pass 1 blended with depth test but no depth writes. Shadow compiles always
            // use one pass. The pass index is published before any SkipTransparencyPass call in
            // the pass, and -1 means no split.
            int opPasses = translD ? 2 : 1;
            for (int pass = 0; pass < opPasses; ++pass)
            {
                MainClass.TransparencyDrawPass = translD ? pass : -1;
                bool translucentPass = translD && pass == 1;
                // In the single-pass case blending is on whenever transparency or ghost concrete
                // is active. In a shadow compile the depth mask is left untouched.
                bool blended = translucentPass || (!translD && (MainClass.NeedsTransparencyBlend || MainClass.GhostConcrete));
                if (blended)
                {
                    { Gl.glEnable(Gl.GL_BLEND); Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA); if (!_compileShadow) Gl.glDepthMask(Gl.GL_FALSE); }
                }
                else
                {
                    { Gl.glDisable(Gl.GL_BLEND); Gl.glDepthMask(Gl.GL_TRUE); }
                }

                // Shell area members (slabs, walls, ramps...) with sun/fill lighting.
                bool skipShells = MainClass.SkipTransparencyPass(aradig);
                // Shells are skipped when median shells replace them or outside full preview. Each
                // face needs a positive owner and visibility by both the surface and the analysis
                // flag.
                if (!skipShells && GlPreviewScope.IsFull && !GlSchematicView.UseMedianShells)
                {
                    for (int m = 1; m <= SurfaceShell.Number; m++)
                    {
                        int shel = SurfaceShell.InShell[m];
                        if (shel <= 0) continue;
                        if (SkipSoupSlabFace(m)) continue;
                        if (!GlVisibility.IsShellIndexVisible(shel)) continue;
                        if (!GlExplorerSectionNav.PassesElevationPlaneShellFilter(shel)) continue;
                        if (SurfaceShell.Visible[m] != 0 || StructuralModelAnalysisBridge.GetShellVisible(shel) != 0) continue;
                        int n = SurfaceShell.PointNumbers[m];
                        if (n < 3) continue;

                        int idx = m;
                        // The normal must be set before the colour, because SetShellOrGroup reads
                        // _hasFaceNormal and _fnx to _fnz to shade the face.
                        EmitNormalFromSurface(SurfaceShell.XReal, SurfaceShell.YReal, SurfaceShell.ZReal, m, n);
                        SetShellOrGroup(shel, SunBaseR, SunBaseG, SunBaseB, aradig);
                        // Shells with wall openings are painted from mesh panels instead of their
                        // outline.
                        if (ShellHasWallOpening(shel))
                        {
                            EmitWallShellMeshQuads(shel, aradig);
                            continue;
                        }
                        EmitShellPolyTriangulated(idx, n,
                            j => (float)SurfaceShell.XReal[idx, j],
                            j => (float)SurfaceShell.ZReal[idx, j],
                            j => -(float)SurfaceShell.YReal[idx, j]);
                    }
                }

                // Architectural wall faces: opaque faces first, glass in a blended second pass.
                // Glass / wood / frame tints keep their own constants.
                bool skipWalls = MainClass.SkipTransparencyPass(awall);
                // Glass is drawn in the translucent pass when passes are split, otherwise in the
                // single pass. Opaque wall faces follow the material's own skip rule.
                bool glassPass = !translD || translucentPass;
                if ((!skipWalls || glassPass) && GlPreviewScope.IsFull && !EnhancedArchMeshCache.SkipSoupArchitecture
                    && !GlSchematicView.UseMedianArchWalls && GlVisibility.ArchWalls)
                {
                    for (int wallPass = 0; wallPass < 2; ++wallPass)
                    {
                        if (wallPass == 0 && skipWalls) continue;
                        if (wallPass == 1 && !glassPass) continue;
                        // Wall sub-pass 1 draws only glass. In a colour compile it turns blending
                        // on and depth writes off. Afterwards opaque state is restored for the
                        // roofs, stairs and frames that follow, unless the outer pass is already
                        // blended.
                        if (wallPass == 1 && !_compileShadow) { Gl.glEnable(Gl.GL_BLEND); Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA); Gl.glDepthMask(Gl.GL_FALSE); }
                    for (int m = 1; m <= SurfaceArchWall.Number; m++)
                    {
                        if (SurfaceArchWall.Visible[m] != 0) continue;
                        if (!GlExplorerSectionNav.PassesElevationPlaneArchWallFilter(SurfaceArchWall.InShellArch[m])) continue;

                        int tex = SurfaceArchWall.Texture[m];
                        int tr = SurfaceArchWall.Transparency[m];
                        // A face is glass if its texture is 2 or its transparency is between 1 and
                        // 179; texture 1 faces are doors. Door and window visibility toggles hide
                        // those faces entirely.
                        bool isGlass = (tex == 2) || (tr > 0 && tr < 180);
                        if (tex == 1 && !GlVisibility.Doors) continue;
                        if (isGlass && !GlVisibility.Windows) continue;
                        if (wallPass == 0 && isGlass) continue;
                        if (wallPass == 1 && !isGlass) continue;

                        int idx = m;
                        EmitNormalFromSurface(SurfaceArchWall.XReal, SurfaceArchWall.YReal, SurfaceArchWall.ZReal,
                            m, SurfaceArchWall.PointNumbers[m]);
                        // Glass, door and texture 3 faces get the matching palette constant, so
                        // SetSurfColor classifies them as glass, wood or frame neutral. Other
                        // faces use the wall's group colour or SunBase.
                        if (isGlass)
                            SetSurfColor(SunGlassR, SunGlassG, SunGlassB, SunGlassA);
                        else if (tex == 1) SetSurfColor(SunWoodR, SunWoodG, SunWoodB, awall);
                        else if (tex == 3) SetSurfColor(SunFrameR, SunFrameG, SunFrameB, awall);
                        else {
                            SetWallOrGroup(SurfaceArchWall.InShellArch[m], SunBaseR, SunBaseG, SunBaseB, awall);
                        }
                        EmitArchWallPolyTriangulated(idx, SurfaceArchWall.PointNumbers[m],
                            j => (float)SurfaceArchWall.XReal[idx, j],
                            j => (float)SurfaceArchWall.ZReal[idx, j],
                            j => -(float)SurfaceArchWall.YReal[idx, j]);
                    }
                        // restore depth write for subsequent types
                        if (wallPass == 1 && !_compileShadow && !blended) { Gl.glDepthMask(Gl.GL_TRUE); Gl.glDisable(Gl.GL_BLEND); }
                    }
                }

                // Roof faces with the same sun/fill lighting as shell areas; side-roof faces are skipped.
                bool skipRoofs = MainClass.SkipTransparencyPass(asake);
                if (!skipRoofs && GlPreviewScope.IsFull && !EnhancedArchMeshCache.SkipSoupArchitecture && !GlSchematicView.UseMedianRoofs && GlVisibility.Roofs)
                {
                    for (int m = 1; m <= SurfaceRoof.Number; m++)
                    {
                        if (SurfaceRoof.Visible[m] != 0) continue;
                        if (SurfaceRoof.Type[m] == 9) continue;
                        int n = SurfaceRoof.PointNumbers[m];
                        if (n < 3) continue;

                        int idx = m;
                        EmitNormalFromSurface(SurfaceRoof.XReal, SurfaceRoof.YReal, SurfaceRoof.ZReal,
                            m, n);
                        // Fixed roof green. Its channel spread is about 0.45, so SetSurfColor
                        // keeps the hue as group-coloured in both lit and unlit modes.
                        SetSurfColor(0.18039216f, 0.6274510f, 0.27450982f, asake);
                        EmitRoofPolyTriangulated(idx, n,
                            j => (float)SurfaceRoof.XReal[idx, j],
                            j => (float)SurfaceRoof.ZReal[idx, j],
                            j => -(float)SurfaceRoof.YReal[idx, j]);
                    }
                }

                // Stair surfaces, then generated steps (riser, tread, side caps).
                bool skipStairs = MainClass.SkipTransparencyPass(apelle);
                // Stored stair faces are sent as GL_QUADS over all their points, so the point
                // count is read in groups of four.
                if (!skipStairs && GlPreviewScope.IsFull && GlVisibility.Stairs && !SkipSoupStairs())
                {
                    for (int m = 1; m <= SurfaceStair.Number; m++)
                    {
                        if (SurfaceStair.Visible[m] != 0) continue;
                        int stairIdx = SurfaceStair.InStair[m];
                        if (stairIdx <= 0 || !GlExplorerSectionNav.PassesElevationPlaneStairFilter(stairIdx)) continue;
                        EmitNormalFromSurface(SurfaceStair.XReal, SurfaceStair.YReal, SurfaceStair.ZReal,
                            m, SurfaceStair.PointNumbers[m]);
                        Gl.glBegin(Gl.GL_QUADS);
                        // The colour is set between glBegin and glEnd, which GL allows, after the
                        // normal from EmitNormalFromSurface.
                        SetStairOrGroup(stairIdx, SunBaseR, SunBaseG, SunBaseB, apelle);
                        for (int vn = 1; vn <= SurfaceStair.PointNumbers[m]; vn++)
                        {
                            Gl.glVertex3f((float)SurfaceStair.XReal[m, vn], (float)SurfaceStair.ZReal[m, vn], -(float)SurfaceStair.YReal[m, vn]);
                        }
                        Gl.glEnd();
                    }
                }

                // Steps are generated from each stair's point path, separate from the stored stair
                // faces, and use the same skip rules.
                if (!skipStairs && GlPreviewScope.IsFull && GlVisibility.Stairs && !SkipSoupStairs())
                {
                    for (int m = 1; m <= Stair.Number; m++)
                    {
                        if (((MainForm)F).StairElement[m].Visible != 0) continue;
                        if (!GlExplorerSectionNav.PassesElevationPlaneStairFilter(m)) continue;
                        int stepsNo = ((MainForm)F).StairElement[m].StepsNumber;
                        double stepHeight = ((MainForm)F).StairElement[m].StepHeight;
                        double stepWidth = ((MainForm)F).StairElement[m].StepWidth;
                        // Walks the path until the first segment whose end heights differ and
                        // steps only that one; the break below ends the walk.
                        for (int n = ((MainForm)F).StairElement[m].PointNumbers, km = 1; km < n; km++)
                        {
                            double z1 = ((MainForm)F).StairElement[m].PointZR[km];
                            double z2 = ((MainForm)F).StairElement[m].PointZR[km + 1];
                            if (z1 != z2)
                            {
                                double p1 = ((MainForm)F).StairElement[m].PointXR[km];
                                double p2 = ((MainForm)F).StairElement[m].PointXR[km + 1];
                                double m1 = ((MainForm)F).StairElement[m].PointYR[km];
                                double m2 = ((MainForm)F).StairElement[m].PointYR[km + 1];
                                double h = z2 - z1;
                                double ll = AmsDraw.Length2D(p1, m1, p2, m2);
                                double angle = Math.Atan2(m2 - m1, p2 - p1);
                                // The step run vector is stepWidth along the segment's plan
                                // direction. A segment along +X with stepWidth 0.3 gives cc = 0.3
                                // and ss = 0, so step 2 starts 0.6 along X and two step heights
                                // up.
                                double cc = stepWidth * Math.Cos(angle);
                                double ss = stepWidth * Math.Sin(angle);
                                // A descending flight is stepped from its low end (corners 3 and 2) back
                                // towards point km, so the steps still climb.
                                bool desc = z2 < z1;
                                if (desc) { cc = -cc; ss = -ss; }
                                // Corners cl and cr select the two edges of the segment's 3D
                                // outline at which stepping starts.
                                int cl = desc ? 3 : 1, cr = desc ? 2 : 4;

                                for (int step = 0; step < stepsNo; ++step)
                                {
                                    double x1 = ((MainForm)F).StairElement[m].PointX3dsubR[km, cl] + cc * step;
                                    double y1 = ((MainForm)F).StairElement[m].PointY3dsubR[km, cl] + ss * step;
                                    double z1b = ((MainForm)F).StairElement[m].PointZ3dsubR[km, cl] + stepHeight * step;
                                    double x2b = x1, y2b = y1, z2_2 = z1b + stepHeight; // riser from z_lower UP to z_upper
                                    double x3 = ((MainForm)F).StairElement[m].PointX3dsubR[km, cr] + cc * step;
                                    double y3 = ((MainForm)F).StairElement[m].PointY3dsubR[km, cr] + ss * step;
                                    double z3 = z2_2; double x4 = x3, y4 = y3, z4 = z1b;

                                    // Riser face
                                    {
                                        Gl.glBegin(Gl.GL_QUADS);
                                        SetNormalFromTriangle((float)x1, (float)z1b, -(float)y1, (float)x2b, (float)z2_2, -(float)y2b, (float)x3, (float)z3, -(float)y3);
                                        // Riser grey 0.392 has equal channels with red below 0.55,
                                        // so SetSurfColor treats it as frame neutral and remaps it
                                        // to the SunFrame tone in unlit mode. Tread 0.7 falls
                                        // through to SunBase, and side caps at 0.5 also become
                                        // SunFrame.
                                        SetStairOrGroup(m, 0.392F, 0.392F, 0.392F, apelle);
                                        Gl.glVertex3f((float)x1, (float)z1b, -(float)y1);
                                        Gl.glVertex3f((float)x2b, (float)z2_2, -(float)y2b);
                                        Gl.glVertex3f((float)x3, (float)z3, -(float)y3);
                                        Gl.glVertex3f((float)x4, (float)z4, -(float)y4);
                                        Gl.glEnd();
                                    }

                                    // Tread face: the riser's top edge carried forward by one step width.
                                    double bx1 = x1, by1 = y1, bz1 = z1b;
                                    double bx4 = x4, by4 = y4, bz4 = z4;
                                    // The riser's bottom corners were kept in bx1 and bx4 for the
                                    // side caps. Its top corners now become the tread's back edge.
                                    x1 = x2b; y1 = y2b; z1b = z2_2;
                                    x4 = x3; y4 = y3; z4 = z3;
                                    x2b = x1 + cc; y2b = y1 + ss; z2_2 = z1b;
                                    x3 = x4 + cc; y3 = y4 + ss; z3 = z4;
                                    {
                                        Gl.glBegin(Gl.GL_QUADS);
                                        SetNormalFromTriangle((float)x1, (float)z1b, -(float)y1, (float)x2b, (float)z2_2, -(float)y2b, (float)x3, (float)z3, -(float)y3);
                                        SetStairOrGroup(m, 0.7F, 0.7F, 0.7F, apelle);
                                        Gl.glVertex3f((float)x1, (float)z1b, -(float)y1);
                                        Gl.glVertex3f((float)x2b, (float)z2_2, -(float)y2b);
                                        Gl.glVertex3f((float)x3, (float)z3, -(float)y3);
                                        Gl.glVertex3f((float)x4, (float)z4, -(float)y4);
                                        Gl.glEnd();
                                    }

                                    // Side caps (two vertical triangles at both ends of the step)
                                    {
                                        Gl.glBegin(Gl.GL_TRIANGLES);
                                        SetNormalFromTriangle((float)bx1, (float)bz1, -(float)by1, (float)x1, (float)z1b, -(float)y1, (float)x2b, (float)z2_2, -(float)y2b);
                                        SetStairOrGroup(m, 0.5F, 0.5F, 0.5F, apelle);
                                        Gl.glVertex3f((float)bx1, (float)bz1, -(float)by1);
                                        Gl.glVertex3f((float)x1, (float)z1b, -(float)y1);
                                        Gl.glVertex3f((float)x2b, (float)z2_2, -(float)y2b);
                                        Gl.glEnd();
                                        Gl.glBegin(Gl.GL_TRIANGLES);
                                        SetNormalFromTriangle((float)bx4, (float)bz4, -(float)by4, (float)x4, (float)z4, -(float)y4, (float)x3, (float)z3, -(float)y3);
                                        SetStairOrGroup(m, 0.5F, 0.5F, 0.5F, apelle);
                                        Gl.glVertex3f((float)bx4, (float)bz4, -(float)by4);
                                        Gl.glVertex3f((float)x4, (float)z4, -(float)y4);
                                        Gl.glVertex3f((float)x3, (float)z3, -(float)y3);
                                        Gl.glEnd();
                                    }
                                }
                                // Only the first sloped segment of a path gets generated steps.
                                break; // only the first sloped segment gets steps
                            }
                        }
                    }
                }

                // Frame members, by section designation.
                float frameA = aslab;
                // Frames are skipped when the frame material's pass skip applies or frame lines
                // replace them.
                if (!MainClass.SkipTransparencyPass(aslab) && !SkipSoupFrames())
                {
                    for (int indexFace = 1; indexFace <= SurfaceFrame.Number; ++indexFace)
                    {
                        int frameNumber = SurfaceFrame.InFrame[indexFace];
                        if (frameNumber <= 0) continue;
                        // _paintFrame is set before the filters, so SetFrameSurfColor always looks
                        // up the frame of the face being painted.
                        _paintFrame = frameNumber;
                        if (!GlPreviewScope.IsFrameAllowed(frameNumber)) continue;
                        if (!GlVisibility.IsFrameIndexVisible(frameNumber)) continue;
                        if (!GlExplorerSectionNav.PassesElevationPlaneFrameFilter(frameNumber)) continue;
                        int Ad = StructuralModelAnalysisBridge.GetFrameSection(frameNumber);
                        MIBEZO.Classes.StructuralSection sectionRef = null;
                        // A missing section leaves an empty designation and zero dimensions, which
                        // routes the face to the generic quad branch.
                        SectionStoreAccess.TryGetSection(Ad, out sectionRef);
                        string d = sectionRef != null ? sectionRef.Designation : string.Empty;
                        double secD = sectionRef != null ? sectionRef.D : 0.0;
                        double secTF = sectionRef != null ? sectionRef.TF : 0.0;
                        if (StructuralModelAnalysisBridge.GetFrameVisible(frameNumber) == 0)
                        {
                            // The normal uses at most the first 4 points, so long profile faces
                            // still take it from their first corners.
                            EmitNormalFromSurface(SurfaceFrame.XReal, SurfaceFrame.YReal, SurfaceFrame.ZReal,
                                indexFace, System.Math.Min(4, SurfaceFrame.PointNumbers[indexFace]));
                            // Any designation other than these eight, including the empty one, is
                            // drawn as GL_QUADS over all stored points.
                            if (d != "T" && d != "L" && d != "2L" && d != "I" && d != "W" && d != "CR" && d != "C" && d != "2C")
                            {
                                Gl.glBegin(Gl.GL_QUADS);
                                SetFrameSurfColor(frameA);
                                for (int vertexIndex = 1; vertexIndex <= SurfaceFrame.PointNumbers[indexFace]; ++vertexIndex)
                                {
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, vertexIndex], (float)SurfaceFrame.ZReal[indexFace, vertexIndex], -(float)SurfaceFrame.YReal[indexFace, vertexIndex]);
                                }
                                Gl.glEnd();
                            }

                            if (d == "T")
                            {
                                SetFrameSurfColor(frameA);
                                // For the shaped designations, faces of type other than 0 and 5
                                // are drawn as one quad of points 1 to 4. Types 0 and 5 are drawn
                                // from the point groups that TryEmitConcaveFrameSelection also
                                // washes.
                                if (SurfaceFrame.Type[indexFace] != 0
                                    && SurfaceFrame.Type[indexFace] != 5)
                                {
                                    Gl.glBegin(Gl.GL_QUADS);
                                    for (int vertexIndex = 1; vertexIndex <= 4; ++vertexIndex)
                                    {
                                        Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, vertexIndex], (float)SurfaceFrame.ZReal[indexFace, vertexIndex], -(float)SurfaceFrame.YReal[indexFace, vertexIndex]);
                                    }
                                    Gl.glEnd();
                                }
                                else
                                {
                                    Gl.glBegin(Gl.GL_QUADS);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 1], (float)SurfaceFrame.ZReal[indexFace, 1], -(float)SurfaceFrame.YReal[indexFace, 1]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 2], (float)SurfaceFrame.ZReal[indexFace, 2], -(float)SurfaceFrame.YReal[indexFace, 2]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 3], (float)SurfaceFrame.ZReal[indexFace, 3], -(float)SurfaceFrame.YReal[indexFace, 3]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 8], (float)SurfaceFrame.ZReal[indexFace, 8], -(float)SurfaceFrame.YReal[indexFace, 8]);
                                    Gl.glEnd();

                                    Gl.glBegin(Gl.GL_QUADS);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 7], (float)SurfaceFrame.ZReal[indexFace, 7], -(float)SurfaceFrame.YReal[indexFace, 7]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 4], (float)SurfaceFrame.ZReal[indexFace, 4], -(float)SurfaceFrame.YReal[indexFace, 4]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 5], (float)SurfaceFrame.ZReal[indexFace, 5], -(float)SurfaceFrame.YReal[indexFace, 5]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 6], (float)SurfaceFrame.ZReal[indexFace, 6], -(float)SurfaceFrame.YReal[indexFace, 6]);
                                    Gl.glEnd();
                                }
                            }

                            if (d == "L")
                            {
                                SetFrameSurfColor(frameA);
                                if (SurfaceFrame.Type[indexFace] != 0
                                    && SurfaceFrame.Type[indexFace] != 5)
                                {
                                    Gl.glBegin(Gl.GL_QUADS);
                                    for (int vertexIndex = 1; vertexIndex <= 4; ++vertexIndex)
                                    {
                                        Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, vertexIndex], (float)SurfaceFrame.ZReal[indexFace, vertexIndex], -(float)SurfaceFrame.YReal[indexFace, vertexIndex]);
                                    }
                                    Gl.glEnd();
                                }
                                else
                                {
                                    // The split point lies on the segment from point 1 to point 6
                                    // at fraction (D - TF) / D, the same point EmitWashLEnd
                                    // computes. The face becomes quads 1-2-3-split and
                                    // 4-5-6-split.
                                    double tNext = secD - secTF;
                                    double farX0 = secD;
                                    nearX = (float)(SurfaceFrame.XReal[indexFace, 1] - tNext / farX0 * (SurfaceFrame.XReal[indexFace, 1] - SurfaceFrame.XReal[indexFace, 6]));
                                    nearY = (float)(SurfaceFrame.YReal[indexFace, 1] - tNext / farX0 * (SurfaceFrame.YReal[indexFace, 1] - SurfaceFrame.YReal[indexFace, 6]));
                                    nearZ = (float)(SurfaceFrame.ZReal[indexFace, 1] - tNext / farX0 * (SurfaceFrame.ZReal[indexFace, 1] - SurfaceFrame.ZReal[indexFace, 6]));

                                    Gl.glBegin(Gl.GL_QUADS);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 1], (float)SurfaceFrame.ZReal[indexFace, 1], -(float)SurfaceFrame.YReal[indexFace, 1]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 2], (float)SurfaceFrame.ZReal[indexFace, 2], -(float)SurfaceFrame.YReal[indexFace, 2]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 3], (float)SurfaceFrame.ZReal[indexFace, 3], -(float)SurfaceFrame.YReal[indexFace, 3]);
                                    Gl.glVertex3f(nearX, nearZ, -nearY);
                                    Gl.glEnd();

                                    Gl.glBegin(Gl.GL_QUADS);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 4], (float)SurfaceFrame.ZReal[indexFace, 4], -(float)SurfaceFrame.YReal[indexFace, 4]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 5], (float)SurfaceFrame.ZReal[indexFace, 5], -(float)SurfaceFrame.YReal[indexFace, 5]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 6], (float)SurfaceFrame.ZReal[indexFace, 6], -(float)SurfaceFrame.YReal[indexFace, 6]);
                                    Gl.glVertex3f(nearX, nearZ, -nearY);
                                    Gl.glEnd();
                                }
                            }

                            if (d == "2L")
                            {
                                SetFrameSurfColor(frameA);
                                if (SurfaceFrame.Type[indexFace] != 0
                                    && SurfaceFrame.Type[indexFace] != 5)
                                {
                                    Gl.glBegin(Gl.GL_QUADS);
                                    for (int vertexIndex = 1; vertexIndex <= 4; ++vertexIndex)
                                    {
                                        Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, vertexIndex], (float)SurfaceFrame.ZReal[indexFace, vertexIndex], -(float)SurfaceFrame.YReal[indexFace, vertexIndex]);
                                    }
                                    Gl.glEnd();
                                }
                                else
                                {
                                    // 2L is drawn the same way as L, from the same stored points.
                                    double tNext = secD - secTF;
                                    double farX0 = secD;
                                    nearX = (float)(SurfaceFrame.XReal[indexFace, 1] - tNext / farX0 * (SurfaceFrame.XReal[indexFace, 1] - SurfaceFrame.XReal[indexFace, 6]));
                                    nearY = (float)(SurfaceFrame.YReal[indexFace, 1] - tNext / farX0 * (SurfaceFrame.YReal[indexFace, 1] - SurfaceFrame.YReal[indexFace, 6]));
                                    nearZ = (float)(SurfaceFrame.ZReal[indexFace, 1] - tNext / farX0 * (SurfaceFrame.ZReal[indexFace, 1] - SurfaceFrame.ZReal[indexFace, 6]));

                                    Gl.glBegin(Gl.GL_QUADS);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 1], (float)SurfaceFrame.ZReal[indexFace, 1], -(float)SurfaceFrame.YReal[indexFace, 1]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 2], (float)SurfaceFrame.ZReal[indexFace, 2], -(float)SurfaceFrame.YReal[indexFace, 2]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 3], (float)SurfaceFrame.ZReal[indexFace, 3], -(float)SurfaceFrame.YReal[indexFace, 3]);
                                    Gl.glVertex3f(nearX, nearZ, -nearY);
                                    Gl.glEnd();

                                    Gl.glBegin(Gl.GL_QUADS);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 4], (float)SurfaceFrame.ZReal[indexFace, 4], -(float)SurfaceFrame.YReal[indexFace, 4]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 5], (float)SurfaceFrame.ZReal[indexFace, 5], -(float)SurfaceFrame.YReal[indexFace, 5]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 6], (float)SurfaceFrame.ZReal[indexFace, 6], -(float)SurfaceFrame.YReal[indexFace, 6]);
                                    Gl.glVertex3f(nearX, nearZ, -nearY);
                                    Gl.glEnd();
                                }
                            }

                            if (d == "I" || d == "W")
                            {
                                SetFrameSurfColor(frameA);
                                if (SurfaceFrame.Type[indexFace] != 0
                                    && SurfaceFrame.Type[indexFace] != 5)
                                {
                                    Gl.glBegin(Gl.GL_QUADS);
                                    for (int vertexIndex = 1; vertexIndex <= 4; ++vertexIndex)
                                    {
                                        Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, vertexIndex], (float)SurfaceFrame.ZReal[indexFace, vertexIndex], -(float)SurfaceFrame.YReal[indexFace, vertexIndex]);
                                    }
                                    Gl.glEnd();
                                }
                                else
                                {
                                    Gl.glBegin(Gl.GL_QUADS);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 1], (float)SurfaceFrame.ZReal[indexFace, 1], -(float)SurfaceFrame.YReal[indexFace, 1]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 2], (float)SurfaceFrame.ZReal[indexFace, 2], -(float)SurfaceFrame.YReal[indexFace, 2]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 3], (float)SurfaceFrame.ZReal[indexFace, 3], -(float)SurfaceFrame.YReal[indexFace, 3]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 12], (float)SurfaceFrame.ZReal[indexFace, 12], -(float)SurfaceFrame.YReal[indexFace, 12]);
                                    Gl.glEnd();

                                    Gl.glBegin(Gl.GL_QUADS);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 4], (float)SurfaceFrame.ZReal[indexFace, 4], -(float)SurfaceFrame.YReal[indexFace, 4]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 5], (float)SurfaceFrame.ZReal[indexFace, 5], -(float)SurfaceFrame.YReal[indexFace, 5]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 10], (float)SurfaceFrame.ZReal[indexFace, 10], -(float)SurfaceFrame.YReal[indexFace, 10]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 11], (float)SurfaceFrame.ZReal[indexFace, 11], -(float)SurfaceFrame.YReal[indexFace, 11]);
                                    Gl.glEnd();

                                    Gl.glBegin(Gl.GL_QUADS);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 6], (float)SurfaceFrame.ZReal[indexFace, 6], -(float)SurfaceFrame.YReal[indexFace, 6]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 7], (float)SurfaceFrame.ZReal[indexFace, 7], -(float)SurfaceFrame.YReal[indexFace, 7]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 8], (float)SurfaceFrame.ZReal[indexFace, 8], -(float)SurfaceFrame.YReal[indexFace, 8]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 9], (float)SurfaceFrame.ZReal[indexFace, 9], -(float)SurfaceFrame.YReal[indexFace, 9]);
                                    Gl.glEnd();
                                }
                            }

                            // CR faces are drawn as one GL_POLYGON over all stored points, with
                            // the colour set inside the begin.
                            if (d == "CR")
                            {
                                Gl.glBegin(Gl.GL_POLYGON);
                                SetFrameSurfColor(frameA);
                                for (int vertexIndex = 1; vertexIndex <= SurfaceFrame.PointNumbers[indexFace]; ++vertexIndex)
                                {
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, vertexIndex], (float)SurfaceFrame.ZReal[indexFace, vertexIndex], -(float)SurfaceFrame.YReal[indexFace, vertexIndex]);
                                }
                                Gl.glEnd();
                            }

                            if (d == "C")
                            {
                                SetFrameSurfColor(frameA);
                                if (SurfaceFrame.Type[indexFace] != 0
                                    && SurfaceFrame.Type[indexFace] != 5)
                                {
                                    Gl.glBegin(Gl.GL_QUADS);
                                    for (int vertexIndex = 1; vertexIndex <= 4; ++vertexIndex)
                                    {
                                        Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, vertexIndex], (float)SurfaceFrame.ZReal[indexFace, vertexIndex], -(float)SurfaceFrame.YReal[indexFace, vertexIndex]);
                                    }
                                    Gl.glEnd();
                                }
                                else
                                {
                                    // Points on the segment from point 1 to point 8 at fractions
                                    // TF / D and (D - TF) / D split the channel into two flanges
                                    // and a web, matching EmitWashCEnd.
                                    double cTf = secTF;
                                    double cFar = secD - secTF;
                                    double cR = secD;
                                    nearX = (float)(SurfaceFrame.XReal[indexFace, 1] - cTf / cR * (SurfaceFrame.XReal[indexFace, 1] - SurfaceFrame.XReal[indexFace, 8]));
                                    nearY = (float)(SurfaceFrame.YReal[indexFace, 1] - cTf / cR * (SurfaceFrame.YReal[indexFace, 1] - SurfaceFrame.YReal[indexFace, 8]));
                                    nearZ = (float)(SurfaceFrame.ZReal[indexFace, 1] - cTf / cR * (SurfaceFrame.ZReal[indexFace, 1] - SurfaceFrame.ZReal[indexFace, 8]));
                                    float cXn = (float)(SurfaceFrame.XReal[indexFace, 1] - cFar / cR * (SurfaceFrame.XReal[indexFace, 1] - SurfaceFrame.XReal[indexFace, 8]));
                                    float cYn = (float)(SurfaceFrame.YReal[indexFace, 1] - cFar / cR * (SurfaceFrame.YReal[indexFace, 1] - SurfaceFrame.YReal[indexFace, 8]));
                                    float cZn = (float)(SurfaceFrame.ZReal[indexFace, 1] - cFar / cR * (SurfaceFrame.ZReal[indexFace, 1] - SurfaceFrame.ZReal[indexFace, 8]));

                                    Gl.glBegin(Gl.GL_QUADS);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 1], (float)SurfaceFrame.ZReal[indexFace, 1], -(float)SurfaceFrame.YReal[indexFace, 1]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 2], (float)SurfaceFrame.ZReal[indexFace, 2], -(float)SurfaceFrame.YReal[indexFace, 2]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 3], (float)SurfaceFrame.ZReal[indexFace, 3], -(float)SurfaceFrame.YReal[indexFace, 3]);
                                    Gl.glVertex3f(nearX, nearZ, -nearY);
                                    Gl.glEnd();

                                    Gl.glBegin(Gl.GL_QUADS);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 6], (float)SurfaceFrame.ZReal[indexFace, 6], -(float)SurfaceFrame.YReal[indexFace, 6]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 7], (float)SurfaceFrame.ZReal[indexFace, 7], -(float)SurfaceFrame.YReal[indexFace, 7]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 8], (float)SurfaceFrame.ZReal[indexFace, 8], -(float)SurfaceFrame.YReal[indexFace, 8]);
                                    Gl.glVertex3f((float)cXn, (float)cZn, -(float)cYn);
                                    Gl.glEnd();

                                    Gl.glBegin(Gl.GL_QUADS);
                                    Gl.glVertex3f(nearX, nearZ, -nearY);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 4], (float)SurfaceFrame.ZReal[indexFace, 4], -(float)SurfaceFrame.YReal[indexFace, 4]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 5], (float)SurfaceFrame.ZReal[indexFace, 5], -(float)SurfaceFrame.YReal[indexFace, 5]);
                                    Gl.glVertex3f((float)cXn, (float)cZn, -(float)cYn);
                                    Gl.glEnd();
                                }
                            }

                            if (d == "2C")
                            {
                                SetFrameSurfColor(frameA);
                                if (SurfaceFrame.Type[indexFace] != 0
                                    && SurfaceFrame.Type[indexFace] != 5)
                                {
                                    Gl.glBegin(Gl.GL_QUADS);
                                    for (int vertexIndex = 1; vertexIndex <= 4; ++vertexIndex)
                                    {
                                        Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, vertexIndex], (float)SurfaceFrame.ZReal[indexFace, vertexIndex], -(float)SurfaceFrame.YReal[indexFace, vertexIndex]);
                                    }
                                    Gl.glEnd();
                                }
                                else
                                {
                                    // 2C is drawn the same way as C.
                                    double cTf = secTF;
                                    double cFar = secD - secTF;
                                    double cR = secD;
                                    nearX = (float)(SurfaceFrame.XReal[indexFace, 1] - cTf / cR * (SurfaceFrame.XReal[indexFace, 1] - SurfaceFrame.XReal[indexFace, 8]));
                                    nearY = (float)(SurfaceFrame.YReal[indexFace, 1] - cTf / cR * (SurfaceFrame.YReal[indexFace, 1] - SurfaceFrame.YReal[indexFace, 8]));
                                    nearZ = (float)(SurfaceFrame.ZReal[indexFace, 1] - cTf / cR * (SurfaceFrame.ZReal[indexFace, 1] - SurfaceFrame.ZReal[indexFace, 8]));
                                    float cXn = (float)(SurfaceFrame.XReal[indexFace, 1] - cFar / cR * (SurfaceFrame.XReal[indexFace, 1] - SurfaceFrame.XReal[indexFace, 8]));
                                    float cYn = (float)(SurfaceFrame.YReal[indexFace, 1] - cFar / cR * (SurfaceFrame.YReal[indexFace, 1] - SurfaceFrame.YReal[indexFace, 8]));
                                    float cZn = (float)(SurfaceFrame.ZReal[indexFace, 1] - cFar / cR * (SurfaceFrame.ZReal[indexFace, 1] - SurfaceFrame.ZReal[indexFace, 8]));

                                    Gl.glBegin(Gl.GL_QUADS);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 1], (float)SurfaceFrame.ZReal[indexFace, 1], -(float)SurfaceFrame.YReal[indexFace, 1]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 2], (float)SurfaceFrame.ZReal[indexFace, 2], -(float)SurfaceFrame.YReal[indexFace, 2]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 3], (float)SurfaceFrame.ZReal[indexFace, 3], -(float)SurfaceFrame.YReal[indexFace, 3]);
                                    Gl.glVertex3f(nearX, nearZ, -nearY);
                                    Gl.glEnd();

                                    Gl.glBegin(Gl.GL_QUADS);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 6], (float)SurfaceFrame.ZReal[indexFace, 6], -(float)SurfaceFrame.YReal[indexFace, 6]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 7], (float)SurfaceFrame.ZReal[indexFace, 7], -(float)SurfaceFrame.YReal[indexFace, 7]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 8], (float)SurfaceFrame.ZReal[indexFace, 8], -(float)SurfaceFrame.YReal[indexFace, 8]);
                                    Gl.glVertex3f((float)cXn, (float)cZn, -(float)cYn);
                                    Gl.glEnd();

                                    Gl.glBegin(Gl.GL_QUADS);
                                    Gl.glVertex3f(nearX, nearZ, -nearY);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 4], (float)SurfaceFrame.ZReal[indexFace, 4], -(float)SurfaceFrame.YReal[indexFace, 4]);
                                    Gl.glVertex3f((float)SurfaceFrame.XReal[indexFace, 5], (float)SurfaceFrame.ZReal[indexFace, 5], -(float)SurfaceFrame.YReal[indexFace, 5]);
                                    Gl.glVertex3f((float)cXn, (float)cZn, -(float)cYn);
                                    Gl.glEnd();
                                }
                            }
                        }
                    }
                }
            }

            // The pass index is reset and depth writes restored, so later drawing outside this
            // method sees opaque defaults.
            MainClass.TransparencyDrawPass = -1;
            if (!_compileShadow) Gl.glDepthMask(Gl.GL_TRUE);

            // Dark boundary / crease outlines over the surfaces.
            if (!_compileShadow && MainClass.drawlines == 1 && !GlExplorerSectionNav.ShouldFilterForSlicePlane)
            {
                // Outlines are drawn in colour compiles only, with drawlines on and no slice
                // filter. Polygon offset and lighting are turned off, and the lines are
                // depth-tested with LEQUAL so edges lying exactly on faces still pass. Smooth,
                // blended, near-black lines.
                Gl.glDisable(Gl.GL_POLYGON_OFFSET_FILL);
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_BLEND);
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
                Gl.glDepthFunc(Gl.GL_LEQUAL);
                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                Gl.glEnable(Gl.GL_LINE_SMOOTH);
                Gl.glHint(Gl.GL_LINE_SMOOTH_HINT, Gl.GL_NICEST);
                float olw = 1.15f;
                // The 1.15 width is clamped to the driver's maximum aliased width when that
                // maximum is known; a maximum of 1.0 gives width 1.0.
                if (viewport[1] > 0f && olw > viewport[1]) olw = viewport[1];
                Gl.glLineWidth(olw);
                Gl.glColor4ub(28, 28, 32, 255);
                Gl.glBegin(Gl.GL_LINES);
                // Edge accumulation, suppression and vertex emission all happen inside this single
                // GL_LINES batch.
                DrawOutlineEdgesFiltered();
                Gl.glEnd();
                Gl.glDisable(Gl.GL_LINE_SMOOTH);
                Gl.glDisable(Gl.GL_BLEND);
                Gl.glDepthFunc(Gl.GL_LESS);
                Gl.glLineWidth(1.0f);
            }

            // Resets the current colour to white so later drawing does not inherit the last
            // outline or surface colour; the pop matches the push at the start.
            Gl.glColor3ub(255, 255, 255);    // reset colour-neutral default
            Gl.glPopMatrix();
        }

        /// <summary>
        /// Returns true only while median shells replace the soup shells. In every other case, for
        /// every shell type and render mode, it returns false, so slab faces stay in the soup.
        /// </summary>
        static bool SkipSoupSlabFace(int surfaceIndex)
        {
            if (GlSchematicView.UseMedianShells) return true;
            int shellType = SurfaceShell.Type[surfaceIndex];
            if (shellType != 1 && shellType != 2 && shellType != 4)
                return false;
            if (MainClass.RenderMode != GlRenderMode.Enhanced || !GlPreviewScope.IsFull) return false;

            return false;
        }

        /// <summary>
        /// Returns false for every index.
        /// </summary>
        static bool EnhancedOwnsSlabOwner(int shellIndex)
        {
            if (shellIndex <= 0) return false;

            return false;
        }

        /// <summary>
        /// Fills a loop of n points (1-based accessors) as one GL_POLYGON. GL fills this correctly
        /// only for convex, planar loops, which is why concave frame ends go through
        /// TryEmitConcaveFrameSelection first. Fewer than 3 points draws nothing.
        /// </summary>
        internal static void btg(int n, Func<int, float> gx, Func<int, float> gy, Func<int, float> gz)
        {
            if (n < 3) return;
            Gl.glBegin(Gl.GL_POLYGON);
            for (int j = 1; j <= n; j++) Gl.glVertex3f(gx(j), gy(j), gz(j));
            Gl.glEnd();
        }

        /// <summary>
        /// Soup stairs are skipped when median stairs replace them or when the enhanced mesh
        /// carries architecture.
        /// </summary>
        static bool SkipSoupStairs()
        {
            if (GlSchematicView.UseMedianStairs) return true;
            return EnhancedArchMeshCache.SkipSoupArchitecture;
        }

        // Frame members stay on the surface path unless schematic frame lines are shown.
        static bool SkipSoupFrames()
        {
            // Schematic frame lines are the only case that skips frame faces.
            if (GlSchematicView.UseFrameLines) return true;
            return false;
        }
    }
}
