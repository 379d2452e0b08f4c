/*
 * Draws an architectural mesh through OpenGL: its triangle submeshes (one per material), its
 * feature edges and its shadow silhouette. Draw, DrawShadow and WarmUpload first try the modern
 * pipeline. Failing that, they use vertex and index buffers whose entry points Probe loads once
 * through wglGetProcAddress, and immediate-mode glBegin/glEnd is the last fallback. UploadIfNeeded
 * keys the buffers on the mesh reference and its MutationSerial. An exception on any buffer path
 * clears _gpuSupported for good, so later calls stay in immediate mode. While the slice-plane
 * filter is on, a shared static cache of kept triangle indices and edges drives every filtered
 * draw. Per-triangle owner lists let the emitters drop an owner being edited or hidden.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using MIBEZO.OpenGL;
using Tao.OpenGl;

namespace MIBEZO.OpenGL.Enhanced
{
    /// <summary>
    /// Keeps at most one uploaded mesh's GPU buffers at a time, plus one set of filtered index
    /// buffers built against that same vertex buffer. Callers must invoke every method with a
    /// current GL context, because the loaded function pointers and the buffer ids belong to the
    /// context that was current when they were created.
    /// </summary>
    internal sealed class EnhancedArchRenderer
    {
        /// <summary>
        /// Raw enum values passed as plain integers to the delegate-loaded buffer functions and to
        /// the glVertexPointer, glNormalPointer and glDrawElements imports below, which take ints
        /// rather than Tao constants.
        /// </summary>
        private const uint ArrayBuffer=34962;
        private const uint ElementArrayBuffer=34963;
        private const uint StaticDraw=35044;
        private const int Float=0x1406;
        private const int UnsignedInt=0x1405;
        /// <summary>
        /// One element buffer per material whose submesh has any indices. Each buffer holds the
        /// submesh's full index list, so a draw uses sm.Indices.Count as its count. UploadIfNeeded
        /// swaps the whole map at once.
        /// </summary>
        private readonly Dictionary<EnhancedArchMaterial,uint> _indexBuffers=new Dictionary<EnhancedArchMaterial,uint>();
        /// <summary>
        /// Element buffers that hold only the triangles the elevation filter kept. Their indices
        /// refer to the current _vertexBuffer, so every replacement of the main buffers deletes
        /// them too.
        /// </summary>
        private readonly Dictionary<EnhancedArchMaterial,uint> _filteredIndexBuffers=new Dictionary<EnhancedArchMaterial,uint>();
        /// <summary>
        /// Index count for each filtered buffer, kept in step with _filteredIndexBuffers. Materials
        /// whose count is below 3 are not drawn.
        /// </summary>
        private readonly Dictionary<EnhancedArchMaterial,int> _filteredIndexCounts=new Dictionary<EnhancedArchMaterial,int>();
        /// <summary>
        /// Interleaved buffer with six floats per vertex: position, then normal.
        /// </summary>
        private uint _vertexBuffer;
        /// <summary>
        /// _lineBuffer is zero when there is no visible feature edge. In that case DrawFeatureEdges
        /// falls back to immediate mode.
        /// </summary>
        private uint _vao,_lineBuffer;
        /// <summary>
        /// Two indices per visible edge. Five visible edges give 10.
        /// </summary>
        private int _lineIndexCount;
        /// <summary>
        /// The mesh that the current buffers were built from. Together with
        /// _uploadedMutationSerial, it lets UploadIfNeeded skip work when nothing changed.
        /// </summary>
        private EnhancedArchMesh _uploadedMesh;
        /// <summary>
        /// Starts at -1 with _uploadedMesh null, so the first UploadIfNeeded call never finds a
        /// match and always uploads.
        /// </summary>
        private int _uploadedMutationSerial=-1;
        /// <summary>
        /// Probe is the only place that sets _gpuSupported to true, and it runs only once. After
        /// any catch turns the flag off, it stays off for this instance.
        /// </summary>
        private bool _probed,_gpuSupported;
        /// <summary>
        /// These stay null until Probe resolves them. Probe treats a missing _deleteBuffers as
        /// acceptable, so every delete path checks it for null.
        /// </summary>
        private GlGenBuffers _genBuffers;
        private GlBindBuffer _bindBuffer;
        private GlBufferData _bufferData;
        private GlDeleteBuffers _deleteBuffers;
        private GlGenVertexArrays _genVertexArrays;
        private GlBindVertexArray _bindVertexArray;

        /// <summary>
        /// Resolves extension and post-1.1 entry points for the GL context that is current when it
        /// is called.
        /// </summary>
        [DllImport("opengl32.dll",EntryPoint="wglGetProcAddress")]
        private static extern IntPtr wglGetProcAddress(string name);

        /// <summary>
        /// Immediate import of the fixed-function array setup. While an array buffer is bound, the
        /// pointer argument is a byte offset into that buffer.
        /// </summary>
        [DllImport("opengl32.dll",EntryPoint="glVertexPointer",CallingConvention=CallingConvention.StdCall)]
        private static extern void glVertexPointer(int size,int type,int stride,IntPtr pointer);

        [DllImport("opengl32.dll",EntryPoint="glNormalPointer",CallingConvention=CallingConvention.StdCall)]
        private static extern void glNormalPointer(int type,int stride,IntPtr pointer);

        /// <summary>
        /// While an element buffer is bound, the indices argument is a byte offset, so IntPtr.Zero
        /// means start at the first index.
        /// </summary>
        [DllImport("opengl32.dll",EntryPoint="glDrawElements",CallingConvention=CallingConvention.StdCall)]
        private static extern void glDrawElements(int mode,int count,int type,IntPtr indices);

        /// <summary>
        /// The ElevationFilterCache.CacheKey that the filtered GPU buffers were built for.
        /// UploadIfNeeded and DeleteGpu reset it to -1 so that the next filtered draw rebuilds.
        /// </summary>
        private int _filteredGpuKey=-1;
        /// <summary>
        /// The GlVisibility.Stamp in force when _lineBuffer was filled.
        /// EnsureFeatureLinesMatchVisibility rebuilds the line buffer when the live stamp differs.
        /// </summary>
        private int _uploadedLineVisStamp=int.MinValue;

        private MIBEZO.OpenGL.Modern.EnhancedModernPipeline _modern;

        /// <summary>
        /// Creates the modern pipeline on first access. Dispose sets the field back to null, so a
        /// later access builds a fresh one.
        /// </summary>
        private MIBEZO.OpenGL.Modern.EnhancedModernPipeline Modern
        {
            get
            {
                if(_modern==null)
                {
                    _modern=new MIBEZO.OpenGL.Modern.EnhancedModernPipeline();
                }
                return _modern;
            }
        }

        /// <summary>
        /// Passes the visibility change on to the modern pipeline. This class itself reads
        /// GlVisibility.Stamp directly wherever it needs it.
        /// </summary>
        internal static void NoteVisibilityStampChanged()
        {
            MIBEZO.OpenGL.Modern.EnhancedModernPipeline.NoteVisibilityStampChanged();
        }

        /// <summary>
        /// Builds GPU buffers before the first draw so that the upload cost falls outside a frame.
        /// It returns silently when the modern pipeline took the mesh or when buffer support is
        /// missing. A failed upload only turns off buffer use and does not propagate.
        /// </summary>
        internal void WarmUpload(EnhancedArchMesh mesh)
        {
            if(mesh==null || mesh.Vertices.Count==0) return;
            if(Modern.TryWarmUpload(mesh)) return;
            Probe();
            if(!_gpuSupported) return;
            // UploadIfNeeded leaves the old buffers intact when it throws, so turning off
            // _gpuSupported here is the only cleanup needed.
            try{ UploadIfNeeded(mesh); }catch{ _gpuSupported=false; }
        }

        /// <summary>
        /// Chooses a path in a fixed order: the slice-filtered drawing, then the modern pipeline,
        /// then lit immediate mode, buffers, and unlit immediate mode last. Feature edges are drawn
        /// after the fills when outlines is set, except in schematic view.
        /// </summary>
        internal void Draw(EnhancedArchMesh mesh,bool outlines)
        {
            if(mesh==null || mesh.Vertices.Count==0) return;
            // Under the slice filter the modern pipeline is never tried.
            // DrawElevationPlaneFiltered handles both fills and edges, then returns.
            if(GlExplorerSectionNav.ShouldFilterForSlicePlane)
            {
                DrawElevationPlaneFiltered(mesh,outlines);
                return;
            }
            // Ghosted concrete forces the unlit path even when lit surfaces are switched on.
            bool lit=MainClass.LitSurfaces && !MainClass.GhostConcrete;
            if(Modern.TryDraw(mesh,lit,outlines)) return;
            // Saves the enable, colour, depth and lighting state. The finally block restores it,
            // so the polygon offset, colour material and lighting changes made below do not leak
            // to the caller even when a draw throws.
            Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT|Gl.GL_ENABLE_BIT|Gl.GL_DEPTH_BUFFER_BIT|Gl.GL_LIGHTING_BIT);
            try
            {
                Gl.glEnable(Gl.GL_COLOR_MATERIAL);
                // With colour material on, each glColor4f call sets ambient and diffuse together.
                // The per-material colours therefore tint lit surfaces as well.
                Gl.glColorMaterial(Gl.GL_FRONT_AND_BACK,Gl.GL_AMBIENT_AND_DIFFUSE);
                if(outlines)
                {
                    // Pushes filled triangles slightly back in depth so that edge lines drawn
                    // later at the same depth pass the LEQUAL test. The perspective view uses the
                    // larger factor and units (1.25, 3.0 against 1.0, 2.0).
                    Gl.glEnable(Gl.GL_POLYGON_OFFSET_FILL);
                    if(Myglobals.View3dGlPerspective!=0) Gl.glPolygonOffset(1.25f,3.0f);
                    else Gl.glPolygonOffset(1.0f,2.0f);
                }
                // The lit path always uses immediate mode with per-face normals computed on the
                // fly. It never touches the GPU buffers.
                if(lit) DrawLitArchitectural(mesh);
                else
                {
                    Probe();
                    if(_gpuSupported)
                    {
                        try{ UploadIfNeeded(mesh); DrawGpu(mesh); }
                        catch{ _gpuSupported=false; DrawCompatibility(mesh); }
                    }
                    else DrawCompatibility(mesh);
                }
                if(outlines && !GlSchematicView.IsActive)
                {
                    // The offset applies only to fills, so it is switched off before the lines.
                    // Otherwise the lines would be pushed back with the surfaces.
                    Gl.glDisable(Gl.GL_POLYGON_OFFSET_FILL);
                    DrawFeatureEdges(mesh);
                }
            }
            finally{ Gl.glPopAttrib(); }
        }

        /// <summary>
        /// Emits only positions for slabs, roofs and the horizontal-facing faces of structural
        /// frames. No colour or normal is set, so whatever colour, depth or stencil state the
        /// caller has chosen applies to these triangles.
        /// </summary>
        internal static void FillHorizontalSurfaceStencil(EnhancedArchMesh mesh)
        {
            if(mesh==null || mesh.Vertices.Count==0) return;

            FillOrientedSurfaceStencil(mesh,EnhancedArchMaterial.Slab,true);
            FillOrientedSurfaceStencil(mesh,EnhancedArchMaterial.Roof,true);
            FillOrientedSurfaceStencil(mesh,EnhancedArchMaterial.StructuralFrame,true);
        }

        /// <summary>
        /// Emits the vertical-facing walls and structural frame faces. Structural frames appear in
        /// both this pass and the horizontal one, split by each face's orientation.
        /// </summary>
        internal static void FillVerticalSurfaceStencil(EnhancedArchMesh mesh)
        {
            if(mesh==null || mesh.Vertices.Count==0) return;

            FillOrientedSurfaceStencil(mesh,EnhancedArchMaterial.Wall,false);
            FillOrientedSurfaceStencil(mesh,EnhancedArchMaterial.StructuralFrame,false);
        }

        /// <summary>
        /// Walks the submesh one triangle at a time and drops owners that are being edited or
        /// hidden. It then keeps a triangle only if its face orientation matches the horizontal
        /// argument. The face normal is the unnormalised cross product of the two edges from v0.
        /// </summary>
        private static void FillOrientedSurfaceStencil(EnhancedArchMesh mesh,EnhancedArchMaterial material,bool horizontal)
        {
            EnhancedArchSubmesh submesh;
            if(!mesh.Submeshes.TryGetValue(material,out submesh) || submesh.Indices.Count<3) return;

            int editingOwner;
            bool catalogEdit=TryGetEditingOmitOwner(material,out editingOwner);

            bool visFilter=NeedsVisibilityOwnerFilter(material);
            // Uses the owner list length when one exists, and otherwise treats the index list as
            // plain triangles. Twelve indices with no owners give 4 triangles.
            int triCount=submesh.TriangleOwners.Count>0?submesh.TriangleOwners.Count:submesh.Indices.Count/3;

            Gl.glBegin(Gl.GL_TRIANGLES);
            for(int t=0;t<triCount;t++)
            {
                // The owner checks run only for triangles that have an owner entry. Triangles past
                // the end of the owner list are never filtered.
                if(submesh.TriangleOwners.Count>t)
                {
                    int owner=submesh.TriangleOwners[t];
                    if(catalogEdit && owner==editingOwner) continue;
                    if(visFilter && ShouldSkipVisibilityOwner(material,owner)) continue;
                }
                int i=t*3;
                // Stops at a truncated index tail instead of reading past the list. With 10
                // indices, triangle 3 starts at 9, needs 11, and ends the loop.
                if(i+2>=submesh.Indices.Count) break;

                EnhancedArchVertex v0=mesh.Vertices[submesh.Indices[i]];
                EnhancedArchVertex v1=mesh.Vertices[submesh.Indices[i+1]];
                EnhancedArchVertex v2=mesh.Vertices[submesh.Indices[i+2]];

                float ex0=v1.X-v0.X;
                float ey0=v1.Y-v0.Y;
                float ez0=v1.Z-v0.Z;
                float ex1=v2.X-v0.X;
                float ey1=v2.Y-v0.Y;
                float ez1=v2.Z-v0.Z;
                float nx=ey0*ez1-ez0*ey1;
                float ny=ez0*ex1-ex0*ez1;
                float nz=ex0*ey1-ey0*ex1;
                float nlen=nx*nx+ny*ny+nz*nz;
                // Skips degenerate triangles. The test compares the squared normal length with
                // 1e-20, which means a cross product shorter than 1e-10.
                if(nlen<1e-20f) continue;

                // The test reads "horizontal" when the Y component, the GL up axis, carries at
                // least 52% of the squared normal. A 30° roof pitch gives ny²/n² = cos²30° = 0.75,
                // so the face counts as horizontal. A 50° pitch gives 0.41, so it counts as
                // vertical. The cutoff angle is about 43.9°.
                bool isHorizontal=ny*ny>=0.52f*nlen;
                if(horizontal != isHorizontal) continue;

                Gl.glVertex3f(v0.X,v0.Y,v0.Z);
                Gl.glVertex3f(v1.X,v1.Y,v1.Z);
                Gl.glVertex3f(v2.X,v2.Y,v2.Z);
            }
            Gl.glEnd();
        }

        /// <summary>
        /// Draws the opaque materials inside the transparency passes, under architectural lighting.
        /// From the structural frame onward it switches to the matte material. Glass is drawn
        /// afterwards, outside the passes, with alpha blending.
        /// </summary>
        private void DrawLitArchitectural(EnhancedArchMesh mesh)
        {
            MainClass.RunTransparencyPasses(delegate
            {
                GlSceneLighting.EnableArchitecturalLighting();
                DrawLitMaterial(mesh,EnhancedArchMaterial.Wall,0.70f,0.70f,0.68f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Wall));
                DrawLitMaterial(mesh,EnhancedArchMaterial.Slab,0.70f,0.70f,0.68f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Slab));
                DrawLitMaterial(mesh,EnhancedArchMaterial.Roof,0.42f,0.60f,0.46f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Roof));
                DrawLitMaterial(mesh,EnhancedArchMaterial.Stair,0.70f,0.70f,0.68f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Stair));
                DrawLitMaterial(mesh,EnhancedArchMaterial.Railing,0.52f,0.53f,0.55f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Railing));
                GlSceneLighting.ApplyMatteArchitecturalMaterial();
                DrawLitMaterial(mesh,EnhancedArchMaterial.StructuralFrame,0.70f,0.70f,0.68f,MainClass.AlphaForMaterial(EnhancedArchMaterial.StructuralFrame));
                DrawLitMaterial(mesh,EnhancedArchMaterial.DoorLeaf,0.58f,0.42f,0.30f,MainClass.AlphaForMaterial(EnhancedArchMaterial.DoorLeaf));
                DrawLitMaterial(mesh,EnhancedArchMaterial.Frame,0.38f,0.38f,0.39f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Frame));
            });

            EnhancedArchSubmesh glassMesh;
            // Glass is skipped when it is missing, has no indices, or is hidden by the schematic
            // view.
            if(!mesh.Submeshes.TryGetValue(EnhancedArchMaterial.Glass,out glassMesh) || glassMesh.Indices.Count==0) return;
            if(GlSchematicView.ShouldSkipEnhancedMaterial(EnhancedArchMaterial.Glass)) return;
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA,Gl.GL_ONE_MINUS_SRC_ALPHA);
            // Glass still tests depth but does not write it, so later blended surfaces behind it
            // are not rejected.
            Gl.glDepthMask(Gl.GL_FALSE);
            GlSceneLighting.ApplyMatteArchitecturalMaterial();
            Gl.glColor4f(0.40f,0.70f,0.82f,0.38f);
            // The slice check repeats here because this method also runs outside Draw's filtered
            // branch, and glass must honour the elevation filter like the other materials.
            if(GlExplorerSectionNav.ShouldFilterForSlicePlane) EmitFilteredFaceNormalTriangles(mesh,glassMesh,EnhancedArchMaterial.Glass);
            else EmitFaceNormalTriangles(mesh,glassMesh);
            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glDisable(Gl.GL_BLEND);
        }

        /// <summary>
        /// Checks in order: the current transparency pass, the group colour override (which may
        /// draw the material itself), schematic hiding, and whether the submesh is usable. With the
        /// slice filter off, the edited owner takes priority over visibility filtering, and only
        /// one of the two omissions applies.
        /// </summary>
        private static void DrawLitMaterial(EnhancedArchMesh mesh,EnhancedArchMaterial material,float r,float g,float b,float a)
        {
            if(MainClass.SkipTransparencyPass(a)) return;
            if(GlGroupColor.TryDrawEnhanced(mesh,material,r,g,b,a,true)) return;
            if(GlSchematicView.ShouldSkipEnhancedMaterial(material)) return;
            EnhancedArchSubmesh submesh;
            if(!mesh.Submeshes.TryGetValue(material,out submesh) || submesh.Indices.Count<3) return;
            Gl.glColor4f(r,g,b,a);
            if(GlExplorerSectionNav.ShouldFilterForSlicePlane) EmitFilteredFaceNormalTriangles(mesh,submesh,material);
            else
            {
                int editOwner;
                if(TryGetEditingOmitOwner(material,out editOwner)) EmitFaceNormalTrianglesOmitOwner(mesh,submesh,editOwner);
                else if(NeedsVisibilityOwnerFilter(material))
                    EmitFaceNormalTrianglesVisibilityFiltered(mesh,submesh,material);
                else EmitFaceNormalTriangles(mesh,submesh);
            }
        }

        /// <summary>
        /// Only structural frames and slabs have partial visibility. For every other material the
        /// filtered emitters are never chosen.
        /// </summary>
        private static bool NeedsVisibilityOwnerFilter(EnhancedArchMaterial material)
        {
            if(material==EnhancedArchMaterial.StructuralFrame)
                return GlVisibility.NeedsPartialStructuralFrameFilter();
            if(material==EnhancedArchMaterial.Slab)
                return GlVisibility.NeedsPartialSlabFilter();
            return false;
        }

        /// <summary>
        /// Frame owners are looked up as frame indices and slab owners as shell indices. For any
        /// other material this returns false.
        /// </summary>
        private static bool ShouldSkipVisibilityOwner(EnhancedArchMaterial material,int owner)
        {
            if(material==EnhancedArchMaterial.StructuralFrame)
                return !GlVisibility.IsFrameIndexVisible(owner);
            if(material==EnhancedArchMaterial.Slab)
                return !GlVisibility.IsShellIndexVisible(owner);
            return false;
        }

        /// <summary>
        /// Emits flat-shaded triangles with one unit normal per face, skipping owners that
        /// visibility hides. The loop is bounded by the owner list, so triangles with no owner
        /// entry are not drawn. For v0 (0,0,0), v1 (1,0,0) and v2 (0,0,-1), the cross product is
        /// (0,1,0).
        /// </summary>
        internal static void EmitFaceNormalTrianglesVisibilityFiltered(
            EnhancedArchMesh mesh,EnhancedArchSubmesh sm,EnhancedArchMaterial material)
        {
            Gl.glBegin(Gl.GL_TRIANGLES);
            for(int t=0;t<sm.TriangleOwners.Count;t++)
            {
                if(ShouldSkipVisibilityOwner(material,sm.TriangleOwners[t])) continue;
                int i=t*3;
                if(i+2>=sm.Indices.Count) break;
                EnhancedArchVertex v0=mesh.Vertices[sm.Indices[i]];
                EnhancedArchVertex v1=mesh.Vertices[sm.Indices[i+1]];
                EnhancedArchVertex v2=mesh.Vertices[sm.Indices[i+2]];
                float ex0=v1.X-v0.X,ey0=v1.Y-v0.Y,ez0=v1.Z-v0.Z;
                float ex1=v2.X-v0.X,ey1=v2.Y-v0.Y,ez1=v2.Z-v0.Z;
                float nx=ey0*ez1-ez0*ey1,ny=ez0*ex1-ex0*ez1,nz=ex0*ey1-ey0*ex1;
                float nlen=nx*nx+ny*ny+nz*nz;
                if(nlen<1e-20f) continue;
                float inv=1.0f/(float)Math.Sqrt(nlen);
                nx*=inv; ny*=inv; nz*=inv;
                Gl.glNormal3f(nx,ny,nz);
                Gl.glVertex3f(v0.X,v0.Y,v0.Z);
                Gl.glVertex3f(v1.X,v1.Y,v1.Z);
                Gl.glVertex3f(v2.X,v2.Y,v2.Z);
            }
            Gl.glEnd();
        }

        /// <summary>
        /// Same owner filtering as the face-normal variant, but it sends each vertex's stored
        /// normal. This is the unlit and compatibility path, where smooth normals do no harm.
        /// </summary>
        internal static void EmitTrianglesVisibilityFiltered(
            EnhancedArchMesh mesh,EnhancedArchSubmesh sm,EnhancedArchMaterial material)
        {
            Gl.glBegin(Gl.GL_TRIANGLES);
            for(int t=0;t<sm.TriangleOwners.Count;t++)
            {
                if(ShouldSkipVisibilityOwner(material,sm.TriangleOwners[t])) continue;
                int i=t*3;
                if(i+2>=sm.Indices.Count) break;
                for(int k=0;k<3;k++)
                {
                    EnhancedArchVertex v=mesh.Vertices[sm.Indices[i+k]];
                    Gl.glNormal3f(v.Nx,v.Ny,v.Nz);
                    Gl.glVertex3f(v.X,v.Y,v.Z);
                }
            }
            Gl.glEnd();
        }

        /// <summary>
        /// An editing index above zero marks that owner as being edited on stairs, roofs, slabs or
        /// railings. Zero or a negative index means nothing is being edited. For any other material
        /// it returns false, with skipOwner set to 0.
        /// </summary>
        private static bool TryGetEditingOmitOwner(EnhancedArchMaterial material,out int skipOwner)
        {
            skipOwner=0;
            if(material==EnhancedArchMaterial.Stair)
            {
                skipOwner=GlStairPathGrip.EditingStairIndex;
                return skipOwner>0;
            }
            if(material==EnhancedArchMaterial.Roof)
            {
                skipOwner=GlRoofFootprintGrip.EditingRoofIndex;
                return skipOwner>0;
            }
            if(material==EnhancedArchMaterial.Slab)
            {
                skipOwner=GlSlabFootprintGrip.EditingShellIndex;
                return skipOwner>0;
            }
            if(material==EnhancedArchMaterial.Railing)
            {
                skipOwner=GlRailingPathGrip.EditingRailingIndex;
                return skipOwner>0;
            }
            return false;
        }

        /// <summary>
        /// Only reports whether an owner is being edited. Callers that need the owner index call
        /// TryGetEditingOmitOwner again.
        /// </summary>
        private static bool ShouldOmitEditingOwner(EnhancedArchMaterial material)
        {
            int dummy;
            return TryGetEditingOmitOwner(material,out dummy);
        }

        /// <summary>
        /// Drops every triangle of the edited owner so that the grip preview can replace it. Like
        /// the visibility emitter, it only reaches triangles that have an owner entry.
        /// </summary>
        internal static void EmitFaceNormalTrianglesOmitOwner(
            EnhancedArchMesh mesh,EnhancedArchSubmesh sm,int skipOwner)
        {
            Gl.glBegin(Gl.GL_TRIANGLES);
            for(int t=0;t<sm.TriangleOwners.Count;t++)
            {
                if(sm.TriangleOwners[t]==skipOwner) continue;
                int i=t*3;
                if(i+2>=sm.Indices.Count) break;

                EnhancedArchVertex v0=mesh.Vertices[sm.Indices[i]];
                EnhancedArchVertex v1=mesh.Vertices[sm.Indices[i+1]];
                EnhancedArchVertex v2=mesh.Vertices[sm.Indices[i+2]];
                float ex0=v1.X-v0.X,ey0=v1.Y-v0.Y,ez0=v1.Z-v0.Z;
                float ex1=v2.X-v0.X,ey1=v2.Y-v0.Y,ez1=v2.Z-v0.Z;
                float nx=ey0*ez1-ez0*ey1,ny=ez0*ex1-ex0*ez1,nz=ex0*ey1-ey0*ex1;
                float nlen=nx*nx+ny*ny+nz*nz;
                if(nlen<1e-20f) continue;
                float inv=1.0f/(float)Math.Sqrt(nlen);
                nx*=inv; ny*=inv; nz*=inv;

                Gl.glNormal3f(nx,ny,nz);
                Gl.glVertex3f(v0.X,v0.Y,v0.Z);
                Gl.glVertex3f(v1.X,v1.Y,v1.Z);
                Gl.glVertex3f(v2.X,v2.Y,v2.Z);
            }
            Gl.glEnd();
        }

        /// <summary>
        /// Per-vertex-normal counterpart of EmitFaceNormalTrianglesOmitOwner, used by the unlit and
        /// buffer paths.
        /// </summary>
        internal static void EmitTrianglesOmitOwner(
            EnhancedArchMesh mesh,EnhancedArchSubmesh sm,int skipOwner)
        {
            Gl.glBegin(Gl.GL_TRIANGLES);
            for(int t=0;t<sm.TriangleOwners.Count;t++)
            {
                if(sm.TriangleOwners[t]==skipOwner) continue;
                int i=t*3;
                if(i+2>=sm.Indices.Count) break;
                for(int k=0;k<3;k++)
                {
                    EnhancedArchVertex v=mesh.Vertices[sm.Indices[i+k]];
                    Gl.glNormal3f(v.Nx,v.Ny,v.Nz);
                    Gl.glVertex3f(v.X,v.Y,v.Z);
                }
            }
            Gl.glEnd();
        }

        /// <summary>
        /// Omits the stair currently being edited. If no stair is being edited, it compares owners
        /// with the raw index and drops only triangles whose owner equals that value.
        /// </summary>
        internal static void EmitFaceNormalTrianglesOmitStair(EnhancedArchMesh mesh,EnhancedArchSubmesh sm)
        {
            EmitFaceNormalTrianglesOmitOwner(mesh,sm,GlStairPathGrip.EditingStairIndex);
        }

        internal static void EmitTrianglesOmitStair(EnhancedArchMesh mesh,EnhancedArchSubmesh sm)
        {
            EmitTrianglesOmitOwner(mesh,sm,GlStairPathGrip.EditingStairIndex);
        }

        #region Elevation plane section filter

        /// <summary>
        /// A static cache shared by every renderer instance. It holds the filtered indices and edge
        /// set for one mesh at a time, so drawing two meshes in turn rebuilds it on each switch.
        /// </summary>
        private static class ElevationFilterCache
        {
            private static readonly Dictionary<EnhancedArchMaterial,List<int>> FilteredIndices=
                new Dictionary<EnhancedArchMaterial,List<int>>();
            private static readonly HashSet<long> FilteredEdgeKeys=new HashSet<long>();
            private static EnhancedArchMesh _mesh;
            private static int _cacheKey;

            /// <summary>
            /// Arithmetic wraps on overflow under the default unchecked context. For example, 100
            /// vertices with every stamp at 0 gives 100, then 3300, 108900 and 3593700.
            /// </summary>
            private static int ComputeKey(EnhancedArchMesh mesh)
            {
                /* Index-only cache: keyed on vertex count, visibility, slice filter
                 * and geometry revision, never on vertex positions. */
                int key=mesh!=null?mesh.Vertices.Count:0;
                key=key*33 ^ GlVisibility.Stamp;
                key=key*33 ^ GlExplorerSectionNav.SliceFilterStamp();
                key=key*33 ^ EnhancedArchMeshCache.GeometryRevision();
                return key;
            }

            /// <summary>
            /// Rebuilds only when the mesh reference or the combined key differs from the last
            /// call. The key is stored only after Rebuild succeeds.
            /// </summary>
            internal static void Ensure(EnhancedArchMesh mesh)
            {
                if(mesh==null) return;
                int key=ComputeKey(mesh);
                if(ReferenceEquals(_mesh,mesh) && _cacheKey==key) return;
                Rebuild(mesh);
                _mesh=mesh;
                _cacheKey=key;
            }

            /// <summary>
            /// For each material, keeps the triangles whose owner passes the elevation plane test
            /// and that are not frame end caps. It records their three edges as it goes. Submeshes
            /// with no owner list are skipped completely, so they have no filtered indices and no
            /// filtered edges.
            /// </summary>
            private static void Rebuild(EnhancedArchMesh mesh)
            {
                FilteredIndices.Clear();
                FilteredEdgeKeys.Clear();

                foreach(KeyValuePair<EnhancedArchMaterial,EnhancedArchSubmesh> pair in mesh.Submeshes)
                {
                    EnhancedArchMaterial material=pair.Key;
                    EnhancedArchSubmesh sm=pair.Value;
                    // Without owners the plane test cannot run, so such a material is left out of
                    // every filtered draw.
                    if(sm.TriangleOwners.Count==0) continue;

                    List<int> keptIndices=new List<int>(sm.Indices.Count);
                    for(int t=0;t<sm.TriangleOwners.Count;t++)
                    {
                        int owner=sm.TriangleOwners[t];
                        if(!GlExplorerSectionNav.PassesElevationPlaneEnhancedOwner(material,owner)) continue;

                        int i=t*3;
                        if(i+2>=sm.Indices.Count) break;
                        int i0=sm.Indices[i];
                        int i1=sm.Indices[i+1];
                        int i2=sm.Indices[i+2];
                        EnhancedArchVertex v0=mesh.Vertices[i0];
                        EnhancedArchVertex v1=mesh.Vertices[i1];
                        EnhancedArchVertex v2=mesh.Vertices[i2];
                        if(ShouldSkipElevationFilteredTriangle(material,owner,v0,v1,v2)) continue;

                        keptIndices.Add(i0);
                        keptIndices.Add(i1);
                        keptIndices.Add(i2);
                        AddEdge(i0,i1);
                        AddEdge(i1,i2);
                        AddEdge(i2,i0);
                    }
                    // Only non-empty lists are stored, so TryGetIndices fails for materials where
                    // the filter removed everything.
                    if(keptIndices.Count>0) FilteredIndices[material]=keptIndices;
                }
            }

            /// <summary>
            /// Sorts the pair so that an edge shared by two triangles in opposite winding maps to
            /// one key. For example, (7,3) becomes (3&lt;&lt;32)|7. Casting b to uint stops a sign
            /// extension from overwriting the high half.
            /// </summary>
            private static void AddEdge(int a,int b)
            {
                if(a>b){ int t=a; a=b; b=t; }
                FilteredEdgeKeys.Add(((long)a<<32) | (uint)b);
            }

            /// <summary>
            /// Uses the same ordering and packing as AddEdge, so either endpoint order finds the
            /// edge.
            /// </summary>
            internal static bool ContainsEdge(int a,int b)
            {
                if(a>b){ int t=a; a=b; b=t; }
                return FilteredEdgeKeys.Contains(((long)a<<32) | (uint)b);
            }

            internal static bool TryGetIndices(EnhancedArchMaterial material,out List<int> indices)
            {
                // A missing, null or empty list all count as nothing to draw.
                return FilteredIndices.TryGetValue(material,out indices) && indices!=null && indices.Count>0;
            }

            internal static int CacheKey { get { return _cacheKey; } }
        }

        /// <summary>
        /// Treats a frame triangle as an end cap when its unit normal lies within about 34.9° of
        /// the member axis (|cos| above 0.82). Faces along the sides of a beam have normals near
        /// perpendicular to the axis and are kept. Non-positive frame indices and axes that cannot
        /// be resolved are never skipped.
        /// </summary>
        private static bool ShouldSkipElevationFrameEndCap(int frameIndex,float triNx,float triNy,float triNz)
        {
            if(frameIndex<=0) return false;
            float ax,ay,az;
            if(!TryGetFrameAxisGl(frameIndex,out ax,out ay,out az)) return false;
            float cos=Math.Abs(triNx*ax+triNy*ay+triNz*az);
            return cos>0.82f;
        }

        /// <summary>
        /// Builds the member axis from its two joints and maps model coordinates into GL as (X, Z,
        /// -Y). For a column from (0,0,0) to (0,0,3), the axis is (0,3,0), which normalises to
        /// (0,1,0). Coincident joints return false.
        /// </summary>
        private static bool TryGetFrameAxisGl(int frameIndex,out float ax,out float ay,out float az)
        {
            int start=MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
            int end=MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);
            ax=(float)(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(end)-MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(start));
            ay=(float)(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(end)-MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(start));
            az=-(float)(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(end)-MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(start));
            float len2=ax*ax+ay*ay+az*az;
            if(len2<1e-12f) return false;
            float inv=1.0f/(float)Math.Sqrt(len2);
            ax*=inv; ay*=inv; az*=inv;
            return true;
        }

        /// <summary>
        /// Only structural frame triangles with a positive owner can be dropped here. Degenerate
        /// triangles are kept, because their normal is undefined.
        /// </summary>
        private static bool ShouldSkipElevationFilteredTriangle(
            EnhancedArchMaterial material,int ownerIndex,
            EnhancedArchVertex a,EnhancedArchVertex b,EnhancedArchVertex c)
        {
            if(material!=EnhancedArchMaterial.StructuralFrame || ownerIndex<=0) return false;
            float ex0=b.X-a.X,ey0=b.Y-a.Y,ez0=b.Z-a.Z;
            float ex1=c.X-a.X,ey1=c.Y-a.Y,ez1=c.Z-a.Z;
            float nx=ey0*ez1-ez0*ey1,ny=ez0*ex1-ex0*ez1,nz=ex0*ey1-ey0*ex1;
            float len2=nx*nx+ny*ny+nz*nz;
            if(len2<1e-20f) return false;
            float inv=1.0f/(float)Math.Sqrt(len2);
            return ShouldSkipElevationFrameEndCap(ownerIndex,nx*inv,ny*inv,nz*inv);
        }

        /// <summary>
        /// Applies the filters live instead of through the cache. The order is the elevation plane
        /// test, frame end caps, the edited owner, and visibility. It then emits flat-shaded faces.
        /// Both the lit glass and lit material paths use it whenever the slice filter is on.
        /// </summary>
        private static void EmitFilteredFaceNormalTriangles(
            EnhancedArchMesh mesh,EnhancedArchSubmesh sm,EnhancedArchMaterial material)
        {
            Gl.glBegin(Gl.GL_TRIANGLES);
            for(int t=0;t<sm.TriangleOwners.Count;t++)
            {
                if(!GlExplorerSectionNav.PassesElevationPlaneEnhancedOwner(material,sm.TriangleOwners[t])) continue;
                int i=t*3;
                if(i+2>=sm.Indices.Count) break;

                EnhancedArchVertex v0=mesh.Vertices[sm.Indices[i]];
                EnhancedArchVertex v1=mesh.Vertices[sm.Indices[i+1]];
                EnhancedArchVertex v2=mesh.Vertices[sm.Indices[i+2]];
                if(ShouldSkipElevationFilteredTriangle(material,sm.TriangleOwners[t],v0,v1,v2)) continue;
                int editOwner;
                if(TryGetEditingOmitOwner(material,out editOwner) && sm.TriangleOwners[t]==editOwner) continue;
                if(ShouldSkipVisibilityOwner(material,sm.TriangleOwners[t])) continue;

                float ex0=v1.X-v0.X;
                float ey0=v1.Y-v0.Y;
                float ez0=v1.Z-v0.Z;
                float ex1=v2.X-v0.X;
                float ey1=v2.Y-v0.Y;
                float ez1=v2.Z-v0.Z;
                float nx=ey0*ez1-ez0*ey1;
                float ny=ez0*ex1-ex0*ez1;
                float nz=ex0*ey1-ey0*ex1;
                float nlen=nx*nx+ny*ny+nz*nz;
                if(nlen<1e-20f) continue;
                float inv=1.0f/(float)Math.Sqrt(nlen);
                nx*=inv; ny*=inv; nz*=inv;

                Gl.glNormal3f(nx,ny,nz);
                Gl.glVertex3f(v0.X,v0.Y,v0.Z);
                Gl.glVertex3f(v1.X,v1.Y,v1.Z);
                Gl.glVertex3f(v2.X,v2.Y,v2.Z);
            }
            Gl.glEnd();
        }

        /// <summary>
        /// Per-vertex-normal version of the live filtered emitter. The Submeshes indexer throws
        /// when the material has no submesh, so callers must pass a material that exists.
        /// </summary>
        private static void DrawFilteredCompatibility(EnhancedArchMesh mesh,EnhancedArchMaterial material)
        {
            EnhancedArchSubmesh sm=mesh.Submeshes[material];
            Gl.glBegin(Gl.GL_TRIANGLES);
            for(int t=0;t<sm.TriangleOwners.Count;t++)
            {
                if(!GlExplorerSectionNav.PassesElevationPlaneEnhancedOwner(material,sm.TriangleOwners[t])) continue;
                int i=t*3;
                if(i+2>=sm.Indices.Count) break;
                EnhancedArchVertex v0=mesh.Vertices[sm.Indices[i]];
                EnhancedArchVertex v1=mesh.Vertices[sm.Indices[i+1]];
                EnhancedArchVertex v2=mesh.Vertices[sm.Indices[i+2]];
                if(ShouldSkipElevationFilteredTriangle(material,sm.TriangleOwners[t],v0,v1,v2)) continue;
                int editOwner;
                if(TryGetEditingOmitOwner(material,out editOwner) && sm.TriangleOwners[t]==editOwner) continue;
                if(ShouldSkipVisibilityOwner(material,sm.TriangleOwners[t])) continue;

                for(int k=0;k<3;k++)
                {
                    EnhancedArchVertex v=mesh.Vertices[sm.Indices[i+k]];
                    Gl.glNormal3f(v.Nx,v.Ny,v.Nz);
                    Gl.glVertex3f(v.X,v.Y,v.Z);
                }
            }
            Gl.glEnd();
        }

        /// <summary>
        /// Emits every triangle in the submesh with a per-face unit normal. It applies no owner or
        /// visibility filter.
        /// </summary>
        private static void EmitFaceNormalTriangles(EnhancedArchMesh mesh,EnhancedArchSubmesh sm)
        {
            Gl.glBegin(Gl.GL_TRIANGLES);
            // The loop condition drops a trailing partial triangle. Eight indices emit two
            // triangles.
            for(int i=0;i+2<sm.Indices.Count;i+=3)
            {
                EnhancedArchVertex v0=mesh.Vertices[sm.Indices[i]];
                EnhancedArchVertex v1=mesh.Vertices[sm.Indices[i+1]];
                EnhancedArchVertex v2=mesh.Vertices[sm.Indices[i+2]];
                float ex0=v1.X-v0.X;
                float ey0=v1.Y-v0.Y;
                float ez0=v1.Z-v0.Z;
                float ex1=v2.X-v0.X;
                float ey1=v2.Y-v0.Y;
                float ez1=v2.Z-v0.Z;
                float nx=ey0*ez1-ez0*ey1;
                float ny=ez0*ex1-ex0*ez1;
                float nz=ex0*ey1-ey0*ex1;
                float nlen=nx*nx+ny*ny+nz*nz;
                if(nlen<1e-20f) continue;
                float inv=1.0f/(float)Math.Sqrt(nlen);
                nx*=inv; ny*=inv; nz*=inv;
                Gl.glNormal3f(nx,ny,nz);
                Gl.glVertex3f(v0.X,v0.Y,v0.Z);
                Gl.glVertex3f(v1.X,v1.Y,v1.Z);
                Gl.glVertex3f(v2.X,v2.Y,v2.Z);
            }
            Gl.glEnd();
        }

        /// <summary>
        /// Filtered counterpart of Draw. It fills the cache first, and in interactive preview it
        /// may draw unlit fills from the filtered index buffers. Otherwise it draws in immediate
        /// mode from the cached index lists, then adds the edges that belong to kept triangles.
        /// </summary>
        private void DrawElevationPlaneFiltered(EnhancedArchMesh mesh,bool outlines)
        {
            ElevationFilterCache.Ensure(mesh);
            bool lit=MainClass.LitSurfaces && !MainClass.GhostConcrete;
            Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT|Gl.GL_ENABLE_BIT|Gl.GL_DEPTH_BUFFER_BIT|Gl.GL_LIGHTING_BIT);
            try
            {
                Gl.glEnable(Gl.GL_COLOR_MATERIAL);
                Gl.glColorMaterial(Gl.GL_FRONT_AND_BACK,Gl.GL_AMBIENT_AND_DIFFUSE);
                if(outlines)
                {
                    Gl.glEnable(Gl.GL_POLYGON_OFFSET_FILL);
                    Gl.glPolygonOffset(
                        Myglobals.View3dGlPerspective!=0 ? 1.25f : 1.0f,
                        Myglobals.View3dGlPerspective!=0 ? 3.0f : 2.0f);
                }
                /* Interactive preview draws the filtered indices from the uploaded vertex buffer. */
                bool drewFilteredGpu=MainClass.InteractivePreview && !lit &&
                    TryDrawElevationFilteredGpu(mesh);
                // A failure on the GPU attempt falls through to immediate mode in the same frame.
                if(!drewFilteredGpu)
                {
                    if(lit) DrawLitElevationFiltered(mesh);
                    else DrawUnlitElevationFiltered(mesh);
                }
                if(outlines && !GlSchematicView.IsActive)
                {
                    Gl.glDisable(Gl.GL_POLYGON_OFFSET_FILL);
                    DrawFilteredFeatureEdges(mesh);
                }
            }
            finally{ Gl.glPopAttrib(); }
        }

        /// <summary>
        /// Returns false without drawing when buffers are unavailable. An exception during upload
        /// or draw turns off buffer use and also returns false, so the caller redraws in immediate
        /// mode.
        /// </summary>
        private bool TryDrawElevationFilteredGpu(EnhancedArchMesh mesh)
        {
            Probe();
            if(!_gpuSupported) return false;
            try
            {
                UploadFilteredGpuIfNeeded(mesh);
                DrawFilteredGpuUnlit(mesh);
                return true;
            }
            catch
            {
                _gpuSupported=false;
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the filtered element buffers when the cache key, the mesh reference or its
        /// serial has changed. UploadIfNeeded runs first, because the filtered indices must point
        /// into the current vertex buffer. Replacing that vertex buffer already deletes the old
        /// filtered buffers and clears _filteredGpuKey.
        /// </summary>
        private void UploadFilteredGpuIfNeeded(EnhancedArchMesh mesh)
        {
            ElevationFilterCache.Ensure(mesh);
            int key=ElevationFilterCache.CacheKey;
            if(_filteredGpuKey==key && ReferenceEquals(_uploadedMesh,mesh) && _uploadedMutationSerial==mesh.MutationSerial) return;

            UploadIfNeeded(mesh);
            DeleteFilteredGpuBuffers();

            uint[] ids=new uint[1];
            // Walks every enum value, not only the submesh keys. Materials without cached indices
            // get no buffer.
            foreach(EnhancedArchMaterial material in Enum.GetValues(typeof(EnhancedArchMaterial)))
            {
                List<int> idx;
                if(!ElevationFilterCache.TryGetIndices(material,out idx)) continue;
                _genBuffers(1,ids);
                _filteredIndexBuffers[material]=ids[0];
                _filteredIndexCounts[material]=idx.Count;
                _bindBuffer(ElementArrayBuffer,ids[0]);
                UploadInts(ElementArrayBuffer,idx);
            }
            // Unbinds so that later immediate-mode element draws do not read from the last
            // filtered buffer.
            _bindBuffer(ElementArrayBuffer,0);
            _filteredGpuKey=key;
        }

        /// <summary>
        /// Does nothing when glDeleteBuffers was not resolved, and the maps are then left as they
        /// are. Zero ids are skipped.
        /// </summary>
        private void DeleteFilteredGpuBuffers()
        {
            if(_deleteBuffers==null) return;
            foreach(uint id in _filteredIndexBuffers.Values)
                if(id!=0) _deleteBuffers(1,new uint[]{id});
            _filteredIndexBuffers.Clear();
            _filteredIndexCounts.Clear();
        }

        /// <summary>
        /// Binds the shared vertex buffer once, with 24-byte strides (six floats of four bytes) and
        /// the normal at byte 12, then draws each material's filtered buffer. Lighting stays off
        /// for the whole call. The client states and bindings are reset at the end so that
        /// immediate-mode code afterwards is not affected.
        /// </summary>
        private void DrawFilteredGpuUnlit(EnhancedArchMesh mesh)
        {
            Gl.glDisable(Gl.GL_LIGHTING);
            _bindVertexArray(_vao);
            _bindBuffer(ArrayBuffer,_vertexBuffer);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);
            glVertexPointer(3,Float,24,IntPtr.Zero);
            glNormalPointer(Float,24,new IntPtr(12));

            MainClass.RunTransparencyPasses(delegate
            {
                DrawFilteredGpuMaterial(mesh,EnhancedArchMaterial.Wall,0.70f,0.72f,0.73f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Wall));
                DrawFilteredGpuMaterial(mesh,EnhancedArchMaterial.Slab,0.78f,0.76f,0.72f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Slab));
                DrawFilteredGpuMaterial(mesh,EnhancedArchMaterial.Roof,0.28f,0.58f,0.38f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Roof));
                DrawFilteredGpuMaterial(mesh,EnhancedArchMaterial.Stair,0.78f,0.77f,0.74f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Stair));
                DrawFilteredGpuMaterial(mesh,EnhancedArchMaterial.Railing,0.58f,0.59f,0.61f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Railing));
                DrawFilteredGpuMaterial(mesh,EnhancedArchMaterial.StructuralFrame,0.47f,0.47f,0.47f,MainClass.AlphaForMaterial(EnhancedArchMaterial.StructuralFrame));
                DrawFilteredGpuMaterial(mesh,EnhancedArchMaterial.DoorLeaf,0.40f,0.22f,0.10f,MainClass.AlphaForMaterial(EnhancedArchMaterial.DoorLeaf));
                DrawFilteredGpuMaterial(mesh,EnhancedArchMaterial.Frame,0.16f,0.17f,0.18f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Frame));
            });

            List<int> glassIdx;
            if(ElevationFilterCache.TryGetIndices(EnhancedArchMaterial.Glass,out glassIdx) && !GlSchematicView.ShouldSkipEnhancedMaterial(EnhancedArchMaterial.Glass))
            {
                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA,Gl.GL_ONE_MINUS_SRC_ALPHA);
                Gl.glDepthMask(Gl.GL_FALSE);
                // Glass uses a fixed alpha here instead of AlphaForMaterial, so it is drawn after
                // the passes with blending on and depth writes off.
                DrawFilteredGpuMaterial(mesh,EnhancedArchMaterial.Glass,0.35f,0.68f,0.82f,0.43f);
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glDisable(Gl.GL_BLEND);
            }

            Gl.glDisableClientState(Gl.GL_NORMAL_ARRAY);
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            _bindBuffer(ArrayBuffer,0);
            _bindBuffer(ElementArrayBuffer,0);
            _bindVertexArray(0);
        }

        /// <summary>
        /// While an owner of this material is being edited, it draws the whole submesh in immediate
        /// mode without that owner, because the uploaded filtered buffer cannot exclude it.
        /// Otherwise it issues one glDrawElements over the filtered buffer.
        /// </summary>
        private void DrawFilteredGpuMaterial(EnhancedArchMesh mesh,EnhancedArchMaterial material,float r,float g,float b,float a)
        {
            if(MainClass.SkipTransparencyPass(a)) return;
            if(GlGroupColor.TryDrawEnhanced(mesh,material,r,g,b,a,false)) return;
            if(GlSchematicView.ShouldSkipEnhancedMaterial(material)) return;
            if(ShouldOmitEditingOwner(material))
            {
                EnhancedArchSubmesh sm;
                if(!mesh.Submeshes.TryGetValue(material,out sm) || sm.Indices.Count<3) return;
                Gl.glColor4f(r,g,b,a);
                int editOwner;
                if(TryGetEditingOmitOwner(material,out editOwner))
                    EmitTrianglesOmitOwner(mesh,sm,editOwner);
                return;
            }
            uint buffer;
            int count;
            // A missing buffer, a missing count, or fewer than 3 indices each mean there is
            // nothing to draw.
            if(!_filteredIndexBuffers.TryGetValue(material,out buffer) || !_filteredIndexCounts.TryGetValue(material,out count) || count<3) return;
            Gl.glColor4f(r,g,b,a);
            _bindBuffer(ElementArrayBuffer,buffer);
            glDrawElements(Gl.GL_TRIANGLES,count,UnsignedInt,IntPtr.Zero);
        }

        /// <summary>
        /// Immediate-mode counterpart of DrawFilteredGpuUnlit, using the same colours and ordering.
        /// It reads the cached index lists and sends the stored per-vertex normals.
        /// </summary>
        private void DrawUnlitElevationFiltered(EnhancedArchMesh mesh)
        {
            Gl.glDisable(Gl.GL_LIGHTING);
            MainClass.RunTransparencyPasses(delegate
            {
                DrawCachedMaterial(mesh,EnhancedArchMaterial.Wall,0.70f,0.72f,0.73f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Wall));
                DrawCachedMaterial(mesh,EnhancedArchMaterial.Slab,0.78f,0.76f,0.72f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Slab));
                DrawCachedMaterial(mesh,EnhancedArchMaterial.Roof,0.28f,0.58f,0.38f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Roof));
                DrawCachedMaterial(mesh,EnhancedArchMaterial.Stair,0.78f,0.77f,0.74f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Stair));
                DrawCachedMaterial(mesh,EnhancedArchMaterial.Railing,0.58f,0.59f,0.61f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Railing));
                DrawCachedMaterial(mesh,EnhancedArchMaterial.StructuralFrame,0.47f,0.47f,0.47f,MainClass.AlphaForMaterial(EnhancedArchMaterial.StructuralFrame));
                DrawCachedMaterial(mesh,EnhancedArchMaterial.DoorLeaf,0.40f,0.22f,0.10f,MainClass.AlphaForMaterial(EnhancedArchMaterial.DoorLeaf));
                DrawCachedMaterial(mesh,EnhancedArchMaterial.Frame,0.16f,0.17f,0.18f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Frame));
            });
            List<int> glassIdx;
            if(ElevationFilterCache.TryGetIndices(EnhancedArchMaterial.Glass,out glassIdx) && !GlSchematicView.ShouldSkipEnhancedMaterial(EnhancedArchMaterial.Glass))
            {
                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA,Gl.GL_ONE_MINUS_SRC_ALPHA);
                Gl.glDepthMask(Gl.GL_FALSE);
                Gl.glColor4f(0.35f,0.68f,0.82f,0.43f);
                EmitCachedTriangles(mesh,glassIdx);
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glDisable(Gl.GL_BLEND);
            }
        }

        /// <summary>
        /// Lit, filtered counterpart of DrawLitArchitectural. Both use the same colours and the
        /// same switch to the matte material before the structural frame. Here, faces come from the
        /// cached index lists with normals computed per face.
        /// </summary>
        private void DrawLitElevationFiltered(EnhancedArchMesh mesh)
        {
            MainClass.RunTransparencyPasses(delegate
            {
                GlSceneLighting.EnableArchitecturalLighting();
                DrawCachedLitMaterial(mesh,EnhancedArchMaterial.Wall,0.70f,0.70f,0.68f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Wall));
                DrawCachedLitMaterial(mesh,EnhancedArchMaterial.Slab,0.70f,0.70f,0.68f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Slab));
                DrawCachedLitMaterial(mesh,EnhancedArchMaterial.Roof,0.42f,0.60f,0.46f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Roof));
                DrawCachedLitMaterial(mesh,EnhancedArchMaterial.Stair,0.70f,0.70f,0.68f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Stair));
                DrawCachedLitMaterial(mesh,EnhancedArchMaterial.Railing,0.52f,0.53f,0.55f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Railing));
                GlSceneLighting.ApplyMatteArchitecturalMaterial();
                DrawCachedLitMaterial(mesh,EnhancedArchMaterial.StructuralFrame,0.70f,0.70f,0.68f,MainClass.AlphaForMaterial(EnhancedArchMaterial.StructuralFrame));
                DrawCachedLitMaterial(mesh,EnhancedArchMaterial.DoorLeaf,0.58f,0.42f,0.30f,MainClass.AlphaForMaterial(EnhancedArchMaterial.DoorLeaf));
                DrawCachedLitMaterial(mesh,EnhancedArchMaterial.Frame,0.38f,0.38f,0.39f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Frame));
            });
            List<int> glassIdx;
            if(ElevationFilterCache.TryGetIndices(EnhancedArchMaterial.Glass,out glassIdx) && !GlSchematicView.ShouldSkipEnhancedMaterial(EnhancedArchMaterial.Glass))
            {
                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA,Gl.GL_ONE_MINUS_SRC_ALPHA);
                Gl.glDepthMask(Gl.GL_FALSE);
                GlSceneLighting.ApplyMatteArchitecturalMaterial();
                Gl.glColor4f(0.40f,0.70f,0.82f,0.38f);
                EmitCachedFaceNormalTriangles(mesh,glassIdx);
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glDisable(Gl.GL_BLEND);
            }
        }

        /// <summary>
        /// Checks the same gates as DrawFilteredGpuMaterial. An edited owner draws the full submesh
        /// without that owner, and otherwise the cached filtered triangles are drawn.
        /// </summary>
        private static void DrawCachedMaterial(EnhancedArchMesh mesh,EnhancedArchMaterial material,float r,float g,float b,float a)
        {
            if(MainClass.SkipTransparencyPass(a)) return;
            if(GlGroupColor.TryDrawEnhanced(mesh,material,r,g,b,a,false)) return;
            if(GlSchematicView.ShouldSkipEnhancedMaterial(material)) return;
            if(ShouldOmitEditingOwner(material))
            {
                EnhancedArchSubmesh sm;
                if(!mesh.Submeshes.TryGetValue(material,out sm) || sm.Indices.Count<3) return;
                Gl.glColor4f(r,g,b,a);
                int editOwner;
                if(TryGetEditingOmitOwner(material,out editOwner))
                    EmitTrianglesOmitOwner(mesh,sm,editOwner);
                return;
            }
            List<int> idx;
            if(!ElevationFilterCache.TryGetIndices(material,out idx)) return;
            Gl.glColor4f(r,g,b,a);
            EmitCachedTriangles(mesh,idx);
        }

        /// <summary>
        /// Lit version of DrawCachedMaterial. The edited-owner path and the cached path both
        /// compute face normals so that shading stays flat.
        /// </summary>
        private static void DrawCachedLitMaterial(EnhancedArchMesh mesh,EnhancedArchMaterial material,float r,float g,float b,float a)
        {
            if(MainClass.SkipTransparencyPass(a)) return;
            if(GlGroupColor.TryDrawEnhanced(mesh,material,r,g,b,a,true)) return;
            if(GlSchematicView.ShouldSkipEnhancedMaterial(material)) return;
            if(ShouldOmitEditingOwner(material))
            {
                EnhancedArchSubmesh sm;
                if(!mesh.Submeshes.TryGetValue(material,out sm) || sm.Indices.Count<3) return;
                Gl.glColor4f(r,g,b,a);
                int editOwner;
                if(TryGetEditingOmitOwner(material,out editOwner))
                    EmitFaceNormalTrianglesOmitOwner(mesh,sm,editOwner);
                return;
            }
            List<int> idx;
            if(!ElevationFilterCache.TryGetIndices(material,out idx)) return;
            Gl.glColor4f(r,g,b,a);
            EmitCachedFaceNormalTriangles(mesh,idx);
        }

        /// <summary>
        /// The index list is a flat run of triangles. Each vertex sends its own normal just before
        /// its position.
        /// </summary>
        private static void EmitCachedTriangles(EnhancedArchMesh mesh,List<int> indices)
        {
            Gl.glBegin(Gl.GL_TRIANGLES);
            for(int i=0;i+2<indices.Count;i+=3)
            {
                EnhancedArchVertex v0=mesh.Vertices[indices[i]];
                EnhancedArchVertex v1=mesh.Vertices[indices[i+1]];
                EnhancedArchVertex v2=mesh.Vertices[indices[i+2]];
                Gl.glNormal3f(v0.Nx,v0.Ny,v0.Nz);
                Gl.glVertex3f(v0.X,v0.Y,v0.Z);
                Gl.glNormal3f(v1.Nx,v1.Ny,v1.Nz);
                Gl.glVertex3f(v1.X,v1.Y,v1.Z);
                Gl.glNormal3f(v2.Nx,v2.Ny,v2.Nz);
                Gl.glVertex3f(v2.X,v2.Y,v2.Z);
            }
            Gl.glEnd();
        }

        /// <summary>
        /// Computes one normal per cached triangle and drops degenerate triangles, just as the
        /// other face-normal emitters do.
        /// </summary>
        private static void EmitCachedFaceNormalTriangles(EnhancedArchMesh mesh,List<int> indices)
        {
            Gl.glBegin(Gl.GL_TRIANGLES);
            for(int i=0;i+2<indices.Count;i+=3)
            {
                EnhancedArchVertex v0=mesh.Vertices[indices[i]];
                EnhancedArchVertex v1=mesh.Vertices[indices[i+1]];
                EnhancedArchVertex v2=mesh.Vertices[indices[i+2]];
                float ex0=v1.X-v0.X;
                float ey0=v1.Y-v0.Y;
                float ez0=v1.Z-v0.Z;
                float ex1=v2.X-v0.X;
                float ey1=v2.Y-v0.Y;
                float ez1=v2.Z-v0.Z;
                float nx=ey0*ez1-ez0*ey1;
                float ny=ez0*ex1-ex0*ez1;
                float nz=ex0*ey1-ey0*ex1;
                float nlen=nx*nx+ny*ny+nz*nz;
                if(nlen<1e-20f) continue;
                float inv=1.0f/(float)Math.Sqrt(nlen);
                Gl.glNormal3f(nx*inv,ny*inv,nz*inv);
                Gl.glVertex3f(v0.X,v0.Y,v0.Z);
                Gl.glVertex3f(v1.X,v1.Y,v1.Z);
                Gl.glVertex3f(v2.X,v2.Y,v2.Z);
            }
            Gl.glEnd();
        }

        #endregion

        /// <summary>
        /// Draws the filtered triangles as opaque black positions, with lighting and blending off
        /// and depth writes on. It draws materials in DrawShadowMaterials' order, using the cached
        /// index lists.
        /// </summary>
        private void DrawShadowFiltered(EnhancedArchMesh mesh)
        {
            ElevationFilterCache.Ensure(mesh);
            Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT|Gl.GL_ENABLE_BIT|Gl.GL_DEPTH_BUFFER_BIT|Gl.GL_LIGHTING_BIT);
            try
            {
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_BLEND);
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glColor4f(0.0f,0.0f,0.0f,1.0f);
                DrawShadowMaterials(mesh,delegate(EnhancedArchMaterial material)
                {
                    List<int> idx;
                    if(!ElevationFilterCache.TryGetIndices(material,out idx)) return;
                    Gl.glBegin(Gl.GL_TRIANGLES);
                    for(int i=0;i<idx.Count;i++)
                    {
                        EnhancedArchVertex v=mesh.Vertices[idx[i]];
                        Gl.glVertex3f(v.X,v.Y,v.Z);
                    }
                    Gl.glEnd();
                });
            }
            finally{ Gl.glPopAttrib(); }
        }

        /// <summary>
        /// Chooses the filtered shadow, then the modern pipeline, then buffers, then immediate
        /// mode. Only positions are sent, with colour fixed to opaque black. The pushed attributes
        /// are restored even when the buffer path returns early.
        /// </summary>
        internal void DrawShadow(EnhancedArchMesh mesh)
        {
            if(mesh==null || mesh.Vertices.Count==0) return;
            if(GlExplorerSectionNav.ShouldFilterForSlicePlane)
            {
                DrawShadowFiltered(mesh);
                return;
            }
            if(Modern.TryDrawShadow(mesh)) return;

            Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT|Gl.GL_ENABLE_BIT|Gl.GL_DEPTH_BUFFER_BIT|Gl.GL_LIGHTING_BIT);
            try
            {
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_BLEND);
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glColor4f(0.0f,0.0f,0.0f,1.0f);

                Probe();
                // The buffer path sets up only the position array. Shadow draws need no normals,
                // so this stays the same 24-byte stride with no normal pointer.
                System.Action<EnhancedArchMaterial> draw=null;
                if(_gpuSupported)
                {
                    try
                    {
                        UploadIfNeeded(mesh);
                        _bindVertexArray(_vao);
                        _bindBuffer(ArrayBuffer,_vertexBuffer);
                        Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
                        glVertexPointer(3,Float,24,IntPtr.Zero);
                        draw=delegate(EnhancedArchMaterial material)
                        {
                            uint buffer;
                            // Materials that had no indices at upload time have no buffer and are
                            // skipped.
                            if(!_indexBuffers.TryGetValue(material,out buffer)) return;
                            EnhancedArchSubmesh sm;
                            if(!mesh.Submeshes.TryGetValue(material,out sm) || sm.Indices.Count==0) return;
                            _bindBuffer(ElementArrayBuffer,buffer);
                            glDrawElements(Gl.GL_TRIANGLES,sm.Indices.Count,UnsignedInt,IntPtr.Zero);
                        };
                        DrawShadowMaterials(mesh,draw);
                        Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
                        _bindBuffer(ArrayBuffer,0);
                        _bindBuffer(ElementArrayBuffer,0);
                        _bindVertexArray(0);
                        // Returning from inside the try still runs the outer finally, so
                        // glPopAttrib is paired.
                        return;
                    }
                    catch{ _gpuSupported=false; }
                }
                DrawShadowMaterials(mesh,delegate(EnhancedArchMaterial material)
                {
                    EnhancedArchSubmesh sm;
                    if(!mesh.Submeshes.TryGetValue(material,out sm) || sm.Indices.Count==0) return;
                    Gl.glBegin(Gl.GL_TRIANGLES);
                    for(int i=0;i<sm.Indices.Count;i++)
                    {
                        EnhancedArchVertex v=mesh.Vertices[sm.Indices[i]];
                        Gl.glVertex3f(v.X,v.Y,v.Z);
                    }
                    Gl.glEnd();
                });
            }
            finally{ Gl.glPopAttrib(); }
        }

        /// <summary>
        /// Roof is always drawn, even when schematic view hides it elsewhere. Glass never casts a
        /// shadow here.
        /// </summary>
        private static void DrawShadowMaterials(EnhancedArchMesh mesh,System.Action<EnhancedArchMaterial> draw)
        {
            if(!GlSchematicView.ShouldSkipEnhancedMaterial(EnhancedArchMaterial.Wall)) draw(EnhancedArchMaterial.Wall);
            if(!GlSchematicView.ShouldSkipEnhancedMaterial(EnhancedArchMaterial.Slab)) draw(EnhancedArchMaterial.Slab);
            draw(EnhancedArchMaterial.Roof);
            if(!GlSchematicView.ShouldSkipEnhancedMaterial(EnhancedArchMaterial.Stair)) draw(EnhancedArchMaterial.Stair);
            if(!GlSchematicView.ShouldSkipEnhancedMaterial(EnhancedArchMaterial.Railing)) draw(EnhancedArchMaterial.Railing);
            if(!GlSchematicView.ShouldSkipEnhancedMaterial(EnhancedArchMaterial.DoorLeaf)) draw(EnhancedArchMaterial.DoorLeaf);
            if(!GlSchematicView.ShouldSkipEnhancedMaterial(EnhancedArchMaterial.Frame)) draw(EnhancedArchMaterial.Frame);
            if(!GlSchematicView.ShouldSkipEnhancedMaterial(EnhancedArchMaterial.StructuralFrame)) draw(EnhancedArchMaterial.StructuralFrame);
        }

        /// <summary>
        /// Runs once per instance. Buffer support needs every entry point except glDeleteBuffers,
        /// which later code checks for null before each use.
        /// </summary>
        private void Probe()
        {
            if(_probed) return;
            _probed=true;
            try
            {
                _genBuffers=Proc<GlGenBuffers>("glGenBuffers");
                _bindBuffer=Proc<GlBindBuffer>("glBindBuffer");
                _bufferData=Proc<GlBufferData>("glBufferData");
                _deleteBuffers=Proc<GlDeleteBuffers>("glDeleteBuffers");
                _genVertexArrays=Proc<GlGenVertexArrays>("glGenVertexArrays");
                _bindVertexArray=Proc<GlBindVertexArray>("glBindVertexArray");
                _gpuSupported=_genBuffers!=null && _bindBuffer!=null && _bufferData!=null && _genVertexArrays!=null && _bindVertexArray!=null;
            }
            catch{ _gpuSupported=false; }
        }

        /// <summary>
        /// Tries the core name first, then the ARB-suffixed extension name. It returns null when
        /// neither resolves.
        /// </summary>
        private static T Proc<T>(string name) where T:class
        {
            IntPtr p=wglGetProcAddress(name);
            if(p==IntPtr.Zero) p=wglGetProcAddress(name+"ARB");
            return p==IntPtr.Zero ? null : Marshal.GetDelegateForFunctionPointer(p,typeof(T)) as T;
        }

        /// <summary>
        /// Builds a complete new set of buffers before touching the current ones. If anything
        /// throws, only the new buffers are deleted and the previously uploaded mesh stays current.
        /// The mesh and serial are not recorded, and the exception goes on to the caller's fallback.
        /// </summary>
        private void UploadIfNeeded(EnhancedArchMesh mesh)
        {
            // Runs on every call, before the up-to-date check.
            mesh.ApplyPendingBoundaryStrip();
            if(ReferenceEquals(_uploadedMesh,mesh) && _uploadedMutationSerial==mesh.MutationSerial) return;
            uint newVertexBuffer=0;
            uint newVao=0;
            uint newLineBuffer=0;
            int newLineIndexCount=0;
            Dictionary<EnhancedArchMaterial,uint> newIndexBuffers=new Dictionary<EnhancedArchMaterial,uint>();
            try
            {
                uint[] ids=new uint[1];
                _genBuffers(1,ids);
                newVertexBuffer=ids[0];
                _genVertexArrays(1,ids);
                newVao=ids[0];
                _bindVertexArray(newVao);
                _bindBuffer(ArrayBuffer,newVertexBuffer);
                // Packs each vertex into six floats. Vertex 2 occupies floats 12 to 17, at byte
                // offset 48, which matches the 24-byte stride used by every pointer setup.
                float[] vertices=new float[mesh.Vertices.Count*6];
                for(int i=0;i<mesh.Vertices.Count;i++)
                {
                    EnhancedArchVertex v=mesh.Vertices[i];
                    vertices[i*6]=v.X;
                    vertices[i*6+1]=v.Y;
                    vertices[i*6+2]=v.Z;
                    vertices[i*6+3]=v.Nx;
                    vertices[i*6+4]=v.Ny;
                    vertices[i*6+5]=v.Nz;
                }
                Upload(ArrayBuffer,vertices);
                // Empty submeshes get no buffer, so the draw delegates find nothing and return
                // early for them.
                foreach(KeyValuePair<EnhancedArchMaterial,EnhancedArchSubmesh> pair in mesh.Submeshes)
                {
                    if(pair.Value.Indices.Count==0) continue;
                    _genBuffers(1,ids);
                    newIndexBuffers[pair.Key]=ids[0];
                    _bindBuffer(ElementArrayBuffer,ids[0]);
                    UploadInts(ElementArrayBuffer,pair.Value.Indices);
                }
                // The line buffer is built in the same pass so that its indices match the new
                // vertex numbering.
                UploadFeatureLinesInto(mesh,ids,out newLineBuffer,out newLineIndexCount);
                _bindBuffer(ArrayBuffer,0);
                _bindBuffer(ElementArrayBuffer,0);
                _bindVertexArray(0);
            }
            catch
            {
                DeleteGpuBuffers(newVertexBuffer,newVao,newLineBuffer,newIndexBuffers);
                throw;
            }

            uint oldVertexBuffer=_vertexBuffer;
            uint oldVao=_vao;
            uint oldLineBuffer=_lineBuffer;
            // A copy is needed because _indexBuffers is cleared below, while the old ids still
            // have to be deleted afterwards.
            Dictionary<EnhancedArchMaterial,uint> oldIndexBuffers=new Dictionary<EnhancedArchMaterial,uint>(_indexBuffers);

            _vertexBuffer=newVertexBuffer;
            _vao=newVao;
            _lineBuffer=newLineBuffer;
            _lineIndexCount=newLineIndexCount;
            _indexBuffers.Clear();
            foreach(KeyValuePair<EnhancedArchMaterial,uint> pair in newIndexBuffers) _indexBuffers[pair.Key]=pair.Value;
            _uploadedMesh=mesh;
            _uploadedMutationSerial=mesh.MutationSerial;
            _uploadedLineVisStamp=GlVisibility.Stamp;
            // The filtered buffers index the old vertex layout. Clearing the key and the buffers
            // forces UploadFilteredGpuIfNeeded to rebuild against the new one.
            _filteredGpuKey=-1;
            DeleteFilteredGpuBuffers();
            // Old buffers are deleted only after the fields point at the new set, so the renderer
            // never holds a deleted id.
            DeleteGpuBuffers(oldVertexBuffer,oldVao,oldLineBuffer,oldIndexBuffers);
        }

        /// <summary>
        /// Rebuilds only the line buffer, when feature edge visibility has changed since the
        /// upload. It applies only to the mesh whose vertex buffer is current, because the line
        /// indices refer to it. If the new build fails, the old buffer stays in place.
        /// </summary>
        private void EnsureFeatureLinesMatchVisibility(EnhancedArchMesh mesh)
        {
            if(!_gpuSupported || mesh==null) return;
            if(!ReferenceEquals(_uploadedMesh,mesh)) return;
            // A zero line buffer always counts as out of date, so every call retries the gathering
            // when no edges were visible before.
            if(_uploadedLineVisStamp==GlVisibility.Stamp && _lineBuffer!=0) return;
            if(_genBuffers==null || _bindBuffer==null || _bufferData==null) return;

            uint[] ids=new uint[1];
            uint newLineBuffer=0;
            int newCount=0;
            try { UploadFeatureLinesInto(mesh,ids,out newLineBuffer,out newCount); }
            catch
            {
                if(newLineBuffer!=0 && _deleteBuffers!=null) _deleteBuffers(1,new uint[]{newLineBuffer});
                return;
            }
            uint oldLine=_lineBuffer;
            _lineBuffer=newLineBuffer;
            _lineIndexCount=newCount;
            _uploadedLineVisStamp=GlVisibility.Stamp;
            if(oldLine!=0 && _deleteBuffers!=null) _deleteBuffers(1,new uint[]{oldLine});
        }

        /// <summary>
        /// Gathers every boundary edge that the mesh reports as visible, in pairs of vertex
        /// indices, and uploads them to a fresh element buffer. With no edges, or none visible, it
        /// creates no buffer and reports 0 and 0.
        /// </summary>
        private void UploadFeatureLinesInto(EnhancedArchMesh mesh,uint[] ids,out uint lineBuffer,out int lineIndexCount)
        {
            lineBuffer=0;
            lineIndexCount=0;
            if(mesh.BoundaryEdges==null || mesh.BoundaryEdges.Count==0) return;
            List<int> lineIndices=new List<int>(mesh.BoundaryEdges.Count*2);
            for(int i=0;i<mesh.BoundaryEdges.Count;i++)
            {
                EnhancedArchEdge edge=mesh.BoundaryEdges[i];
                if(!mesh.IsFeatureEdgeVisible(edge.A,edge.B)) continue;
                lineIndices.Add(edge.A);
                lineIndices.Add(edge.B);
            }
            if(lineIndices.Count==0) return;
            _genBuffers(1,ids);
            lineBuffer=ids[0];
            _bindBuffer(ElementArrayBuffer,lineBuffer);
            UploadInts(ElementArrayBuffer,lineIndices);
            lineIndexCount=lineIndices.Count;
        }

        /// <summary>
        /// Gathers edges the same way as UploadFeatureLinesInto. It writes the result straight into
        /// the line fields and stamps the visibility, without creating a separate candidate buffer.
        /// </summary>
        private void UploadFeatureLines(EnhancedArchMesh mesh,uint[] ids)
        {
            _lineBuffer=0;
            _lineIndexCount=0;
            if(mesh.BoundaryEdges==null || mesh.BoundaryEdges.Count==0) return;
            List<int> lineIndices=new List<int>(mesh.BoundaryEdges.Count*2);
            for(int i=0;i<mesh.BoundaryEdges.Count;i++)
            {
                EnhancedArchEdge edge=mesh.BoundaryEdges[i];
                if(!mesh.IsFeatureEdgeVisible(edge.A,edge.B)) continue;
                lineIndices.Add(edge.A);
                lineIndices.Add(edge.B);
            }
            if(lineIndices.Count==0) return;
            _genBuffers(1,ids);
            _lineBuffer=ids[0];
            _bindBuffer(ElementArrayBuffer,_lineBuffer);
            UploadInts(ElementArrayBuffer,lineIndices);
            _lineIndexCount=lineIndices.Count;
            _uploadedLineVisStamp=GlVisibility.Stamp;
        }

        private void Upload(uint target,float[] values)
        {
            // Stages the floats in unmanaged memory at four bytes each. glBufferData copies them
            // into the bound buffer, so the memory is freed straight after the call.
            IntPtr data=Marshal.AllocHGlobal(values.Length*4);
            try
            {
                Marshal.Copy(values,0,data,values.Length);
                _bufferData(target,new IntPtr(values.Length*4),data,StaticDraw);
            }
            finally{ Marshal.FreeHGlobal(data); }
        }

        private void UploadInts(uint target,List<int> values)
        {
            // Indices go over as 32-bit values, matching the UnsignedInt type passed to
            // glDrawElements. ToArray makes a full copy of the list before it is marshalled.
            IntPtr data=Marshal.AllocHGlobal(values.Count*4);
            try
            {
                Marshal.Copy(values.ToArray(),0,data,values.Count);
                _bufferData(target,new IntPtr(values.Count*4),data,StaticDraw);
            }
            finally{ Marshal.FreeHGlobal(data); }
        }

        /// <summary>
        /// Binds the interleaved vertex buffer and draws each material from its own element buffer.
        /// Materials with an edited owner or a partial visibility filter are emitted in immediate
        /// mode instead, because the uploaded index buffers cannot drop individual owners.
        /// </summary>
        private void DrawGpu(EnhancedArchMesh mesh)
        {
            _bindVertexArray(_vao);
            _bindBuffer(ArrayBuffer,_vertexBuffer);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);
            glVertexPointer(3,Float,24,IntPtr.Zero);
            glNormalPointer(Float,24,new IntPtr(12));
            DrawMaterials(mesh,delegate(EnhancedArchMaterial material)
            {
                uint buffer;
                // The edited-owner check comes before the visibility check, so while an owner is
                // being edited, the visibility filter does not apply to that material.
                if(ShouldOmitEditingOwner(material))
                {
                    EnhancedArchSubmesh sm=mesh.Submeshes[material];
                    int editOwner;
                    if(TryGetEditingOmitOwner(material,out editOwner))
                        EmitTrianglesOmitOwner(mesh,sm,editOwner);
                    return;
                }
                if(NeedsVisibilityOwnerFilter(material))
                {
                    EnhancedArchSubmesh sm=mesh.Submeshes[material];
                    EmitTrianglesVisibilityFiltered(mesh,sm,material);
                    return;
                }
                if(!_indexBuffers.TryGetValue(material,out buffer)) return;
                EnhancedArchSubmesh submesh=mesh.Submeshes[material];
                _bindBuffer(ElementArrayBuffer,buffer);
                // The count is the full submesh index count, which is the same list UploadIfNeeded
                // put into this buffer.
                glDrawElements(Gl.GL_TRIANGLES,submesh.Indices.Count,UnsignedInt,IntPtr.Zero);
            });
            Gl.glDisableClientState(Gl.GL_NORMAL_ARRAY);
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            _bindBuffer(ArrayBuffer,0);
            _bindBuffer(ElementArrayBuffer,0);
            _bindVertexArray(0);
        }

        /// <summary>
        /// Immediate-mode version of DrawGpu. It uses the same owner omission and visibility
        /// decisions, and otherwise sends every index with its stored normal.
        /// </summary>
        private void DrawCompatibility(EnhancedArchMesh mesh)
        {
            DrawMaterials(mesh,delegate(EnhancedArchMaterial material)
            {
                EnhancedArchSubmesh submesh=mesh.Submeshes[material];
                if(ShouldOmitEditingOwner(material))
                {
                    int editOwner;
                    if(TryGetEditingOmitOwner(material,out editOwner))
                        EmitTrianglesOmitOwner(mesh,submesh,editOwner);
                    return;
                }
                if(NeedsVisibilityOwnerFilter(material))
                {
                    EmitTrianglesVisibilityFiltered(mesh,submesh,material);
                    return;
                }
                Gl.glBegin(Gl.GL_TRIANGLES);
                for(int i=0;i<submesh.Indices.Count;i++)
                {
                    EnhancedArchVertex v=mesh.Vertices[submesh.Indices[i]];
                    Gl.glNormal3f(v.Nx,v.Ny,v.Nz);
                    Gl.glVertex3f(v.X,v.Y,v.Z);
                }
                Gl.glEnd();
            });
        }

        /// <summary>
        /// Runs the transparency passes over the opaque materials in a fixed order, with colours
        /// set per material. The draw delegate decides whether buffers or immediate mode emit the
        /// triangles. Glass follows outside the passes, blended with depth writes off.
        /// </summary>
        private static void DrawMaterials(EnhancedArchMesh mesh,System.Action<EnhancedArchMaterial> draw)
        {
            bool lit=MainClass.LitSurfaces && !MainClass.GhostConcrete;
            MainClass.RunTransparencyPasses(delegate
            {
                if(lit)
                {
                    Gl.glEnable(Gl.GL_LIGHTING);
                    Gl.glEnable(Gl.GL_COLOR_MATERIAL);
                    Gl.glColorMaterial(Gl.GL_FRONT_AND_BACK,Gl.GL_AMBIENT_AND_DIFFUSE);
                    GlSceneLighting.EnableStudioLighting();
                    GlSceneLighting.ApplyConcreteMaterial();
                }
                else Gl.glDisable(Gl.GL_LIGHTING);
                DrawOpaque(EnhancedArchMaterial.Wall,mesh,draw,0.70f,0.72f,0.73f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Wall));
                DrawOpaque(EnhancedArchMaterial.Slab,mesh,draw,0.78f,0.76f,0.72f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Slab));
                DrawOpaque(EnhancedArchMaterial.Roof,mesh,draw,0.28f,0.58f,0.38f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Roof));
                DrawOpaque(EnhancedArchMaterial.Stair,mesh,draw,0.78f,0.77f,0.74f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Stair));
                DrawOpaque(EnhancedArchMaterial.Railing,mesh,draw,0.58f,0.59f,0.61f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Railing));
                // From the structural frame onward, the lit path uses the steel material. On the
                // unlit path, lighting is switched on before door leaves and frames.
                if(lit) GlSceneLighting.ApplySteelMaterial();
                DrawOpaque(EnhancedArchMaterial.StructuralFrame,mesh,draw,0.47f,0.47f,0.47f,MainClass.AlphaForMaterial(EnhancedArchMaterial.StructuralFrame));
                if(!lit) Gl.glEnable(Gl.GL_LIGHTING);
                else GlSceneLighting.ApplySteelMaterial();
                DrawOpaque(EnhancedArchMaterial.DoorLeaf,mesh,draw,0.40f,0.22f,0.10f,MainClass.AlphaForMaterial(EnhancedArchMaterial.DoorLeaf));
                DrawOpaque(EnhancedArchMaterial.Frame,mesh,draw,0.16f,0.17f,0.18f,MainClass.AlphaForMaterial(EnhancedArchMaterial.Frame));
            });
            // The Submeshes indexer throws if the mesh has no glass entry.
            EnhancedArchSubmesh glassMesh=mesh.Submeshes[EnhancedArchMaterial.Glass];
            if(glassMesh.Indices.Count==0 || GlSchematicView.ShouldSkipEnhancedMaterial(EnhancedArchMaterial.Glass)) return;
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA,Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glDepthMask(Gl.GL_FALSE);
            Gl.glColor4f(0.35f,0.68f,0.82f,0.43f);
            draw(EnhancedArchMaterial.Glass);
            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glDisable(Gl.GL_BLEND);
        }

        /// <summary>
        /// Checks the same gates as DrawLitMaterial. The group colour override receives the lit
        /// flag, so it can match the shading used for the surrounding materials.
        /// </summary>
        private static void DrawOpaque(EnhancedArchMaterial material,EnhancedArchMesh mesh,System.Action<EnhancedArchMaterial> draw,float r,float g,float b,float a)
        {
            if(MainClass.SkipTransparencyPass(a)) return;
            if(GlGroupColor.TryDrawEnhanced(mesh,material,r,g,b,a,MainClass.LitSurfaces && !MainClass.GhostConcrete)) return;
            if(GlSchematicView.ShouldSkipEnhancedMaterial(material)) return;
            if(mesh.Submeshes[material].Indices.Count==0) return;
            Gl.glColor4f(r,g,b,a);
            draw(material);
        }

        /// <summary>
        /// Draws only the boundary edges that belong to a kept triangle and that the mesh reports
        /// as visible, in immediate mode. Edges of triangles cut away by the plane disappear
        /// together with their faces.
        /// </summary>
        private void DrawFilteredFeatureEdges(EnhancedArchMesh mesh)
        {
            ElevationFilterCache.Ensure(mesh);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_TRUE);
            // LEQUAL lets lines that sit exactly on the offset fills pass the depth test. The
            // state is reset to LESS and width 1 at the end.
            Gl.glDepthFunc(Gl.GL_LEQUAL);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA,Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glHint(Gl.GL_LINE_SMOOTH_HINT,Gl.GL_NICEST);
            Gl.glColor4ub(28,28,32,255);
            Gl.glLineWidth(1.15f);
            Gl.glBegin(Gl.GL_LINES);
            foreach(EnhancedArchEdge edge in mesh.BoundaryEdges)
            {
                if(!ElevationFilterCache.ContainsEdge(edge.A,edge.B)) continue;
                if(!mesh.IsFeatureEdgeVisible(edge.A,edge.B)) continue;
                EnhancedArchVertex v0=mesh.Vertices[edge.A];
                EnhancedArchVertex v1=mesh.Vertices[edge.B];
                Gl.glVertex3f(v0.X,v0.Y,v0.Z);
                Gl.glVertex3f(v1.X,v1.Y,v1.Z);
            }
            Gl.glEnd();
            Gl.glDisable(Gl.GL_LINE_SMOOTH);
            Gl.glDisable(Gl.GL_BLEND);
            Gl.glDepthFunc(Gl.GL_LESS);
            Gl.glLineWidth(1.0f);
        }

        /// <summary>
        /// Draws the outlines, using the line buffer when it belongs to this mesh and holds edges.
        /// Otherwise it draws the same visible edges in immediate mode.
        /// </summary>
        private void DrawFeatureEdges(EnhancedArchMesh mesh)
        {
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glDepthFunc(Gl.GL_LEQUAL);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA,Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glHint(Gl.GL_LINE_SMOOTH_HINT,Gl.GL_NICEST);
            Gl.glColor4ub(28,28,32,255);
            Gl.glLineWidth(1.15f);
            if(_gpuSupported) EnsureFeatureLinesMatchVisibility(mesh);
            // The reference check stops a line buffer built for a different mesh from being drawn
            // against this mesh's vertices.
            if(_gpuSupported && _lineBuffer!=0 && _lineIndexCount>0 && ReferenceEquals(_uploadedMesh,mesh)) DrawFeatureEdgesGpu();
            else DrawFeatureEdgesImmediate(mesh);
            Gl.glDisable(Gl.GL_LINE_SMOOTH);
            Gl.glDisable(Gl.GL_BLEND);
            Gl.glDepthFunc(Gl.GL_LESS);
            Gl.glLineWidth(1.0f);
        }

        /// <summary>
        /// Draws the line buffer over the shared vertex positions, then unbinds everything so that
        /// later immediate-mode calls are not affected.
        /// </summary>
        private void DrawFeatureEdgesGpu()
        {
            _bindVertexArray(_vao);
            _bindBuffer(ArrayBuffer,_vertexBuffer);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            glVertexPointer(3,Float,24,IntPtr.Zero);
            _bindBuffer(ElementArrayBuffer,_lineBuffer);
            glDrawElements(Gl.GL_LINES,_lineIndexCount,UnsignedInt,IntPtr.Zero);
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            _bindBuffer(ArrayBuffer,0);
            _bindBuffer(ElementArrayBuffer,0);
            _bindVertexArray(0);
        }

        private static void DrawFeatureEdgesImmediate(EnhancedArchMesh mesh)
        {
            Gl.glBegin(Gl.GL_LINES);
            foreach(EnhancedArchEdge edge in mesh.BoundaryEdges)
            {
                if(!mesh.IsFeatureEdgeVisible(edge.A,edge.B)) continue;
                EnhancedArchVertex v0=mesh.Vertices[edge.A];
                EnhancedArchVertex v1=mesh.Vertices[edge.B];
                Gl.glVertex3f(v0.X,v0.Y,v0.Z);
                Gl.glVertex3f(v1.X,v1.Y,v1.Z);
            }
            Gl.glEnd();
        }

        /// <summary>Highlight selected roof panels; respects the section plane filter.</summary>
        internal void DrawSelectedRoofs(EnhancedArchMesh mesh,System.Collections.Generic.HashSet<int> owners)
        {
            DrawSelectedOwners(mesh,EnhancedArchMaterial.Roof,owners);
        }

        /// <summary>
        /// Emits only the positions of triangles whose owner is in the set, so the caller chooses
        /// colour and blending. When the slice filter is on, owners that fail the plane test are
        /// also left out.
        /// </summary>
        internal void DrawSelectedOwners(EnhancedArchMesh mesh,EnhancedArchMaterial material,System.Collections.Generic.HashSet<int> owners)
        {
            if(mesh==null || owners==null || owners.Count==0) return;
            EnhancedArchSubmesh sm;
            if(!mesh.Submeshes.TryGetValue(material,out sm) || sm==null) return;
            if(sm.TriangleOwners==null || sm.Indices==null) return;
            Gl.glBegin(Gl.GL_TRIANGLES);
            for(int t=0;t<sm.TriangleOwners.Count;t++)
            {
                int tri=sm.TriangleOwners[t];
                if(!owners.Contains(tri)) continue;
                if(GlExplorerSectionNav.ShouldFilterForSlicePlane &&
                   !GlExplorerSectionNav.PassesElevationPlaneEnhancedOwner(material,tri)) continue;
                int i=t*3;
                if(i+2>=sm.Indices.Count) break;
                for(int k=0;k<3;k++)
                {
                    EnhancedArchVertex v=mesh.Vertices[sm.Indices[i+k]];
                    Gl.glVertex3f(v.X,v.Y,v.Z);
                }
            }
            Gl.glEnd();
        }

        /// <summary>
        /// Errors during cleanup are swallowed, so Dispose can run even when the context is already
        /// gone.
        /// </summary>
        internal void Dispose()
        {
            try{ DeleteGpu(); }catch{}
            if(_modern!=null)
            {
                try{ _modern.Dispose(); }catch{}
                _modern=null;
            }
        }

        /// <summary>
        /// Does nothing when glDeleteBuffers was never resolved. Zero ids mark buffers that were
        /// never created and are skipped.
        /// </summary>
        private void DeleteGpuBuffers(uint vertexBuffer,uint vao,uint lineBuffer,Dictionary<EnhancedArchMaterial,uint> indexBuffers)
        {
            if(_deleteBuffers!=null)
            {
                if(vertexBuffer!=0) _deleteBuffers(1,new uint[]{vertexBuffer});
                if(lineBuffer!=0) _deleteBuffers(1,new uint[]{lineBuffer});
                if(indexBuffers!=null)
                {
                    foreach(uint id in indexBuffers.Values)
                        if(id!=0) _deleteBuffers(1,new uint[]{id});
                }
            }
        }

        /// <summary>
        /// Releases the filtered and main buffers and resets every tracking field, so the next
        /// UploadIfNeeded always builds from scratch.
        /// </summary>
        private void DeleteGpu()
        {
            DeleteFilteredGpuBuffers();
            _filteredGpuKey=-1;
            DeleteGpuBuffers(_vertexBuffer,_vao,_lineBuffer,_indexBuffers);
            _vertexBuffer=0;
            _lineBuffer=0;
            _lineIndexCount=0;
            _vao=0;
            _indexBuffers.Clear();
            _uploadedMesh=null;
            _uploadedMutationSerial=-1;
        }

        /// <summary>
        /// The pointers that wglGetProcAddress returns use the stdcall convention that opengl32
        /// exports, so each delegate declares it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void GlGenBuffers(int n,uint[] buffers);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void GlBindBuffer(uint target,uint buffer);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void GlBufferData(uint target,IntPtr size,IntPtr data,uint usage);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void GlDeleteBuffers(int n,uint[] buffers);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void GlGenVertexArrays(int n,uint[] arrays);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void GlBindVertexArray(uint array);
    }
}
