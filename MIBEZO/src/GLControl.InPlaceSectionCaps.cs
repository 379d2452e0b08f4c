/*
 * Draws filled, outlined section caps where building geometry meets the six faces of a section
 * box, working in the box's local frame through GlSectionBox.WorldToLocal and LocalToWorld.
 * RebuildCache gathers cut outlines per box face from three sources: model-cache triangle meshes,
 * single-element solids built on demand along the "soup" path, and raw model surface polygons
 * whose triangle cuts are stitched into loops by BuildLoops. Results are stored in static fields
 * as per-face stroke loops plus per-kind, per-face fill triangles. Draw reuses them until the box
 * bounds, pivot, yaw, geometry revision or schematic flags change. On each face, points are
 * flattened to (u, v) by ToUV and lifted back onto the face plane by FromUV.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Core.Model;
using MIBEZO.GeometryCore;
using MIBEZO.OpenGL.Enhanced;
using Tao.OpenGl;

namespace MIBEZO
{
    public static class GlSectionCaps
    {
        /// <summary>
        /// Float point used for both box-local and world positions; which frame a value is in
        /// depends on the caller.
        /// </summary>
        private struct Vec3
        {
            public float X, Y, Z;
            public Vec3(float x, float y, float z) { X = x; Y = y; Z = z; }
        }

        /// <summary>
        /// Integer grid key that snaps a point to multiples of Quant so segment endpoints differing
        /// by float noise become one graph node. Example: x = 1.0012 gives 1.0012 / 0.0025 =
        /// 400.48, rounded to 400; x = 0.9990 gives 399.6, also 400, so both endpoints meet. Two
        /// values on either side of a rounding midpoint can still land on different keys.
        /// </summary>
        private struct PKey : IEquatable<PKey>
        {
            public readonly int X, Y, Z;
            public PKey(Vec3 p)
            {
                X = (int)Math.Round(p.X / Quant); Y = (int)Math.Round(p.Y / Quant); Z = (int)Math.Round(p.Z / Quant);
            }
            /// <summary>
            /// Returns the snapped grid point, not the original position; BuildLoops uses it only
            /// when no averaged position was recorded for the key.
            /// </summary>
            public Vec3 ToVec() { return new Vec3(X * Quant, Y * Quant, Z * Quant); }
            public bool Equals(PKey o) { return X == o.X && Y == o.Y && Z == o.Z; }
            public override bool Equals(object obj) { return obj is PKey && Equals((PKey)obj); }
            /// <summary>
            /// Each integer is multiplied by a large constant and the three are XORed; int overflow
            /// wraps in the default unchecked context. Equality is still decided by Equals, so a
            /// hash collision only costs extra comparisons.
            /// </summary>
            public override int GetHashCode() { return (X * 73856093) ^ (Y * 19349663) ^ (Z * 83492791); }
        }

        /// <summary>
        /// Coordinate pair on one face plane; which local axes U and V stand for is fixed per face
        /// by ToUV.
        /// </summary>
        private struct UV
        {
            public float U, V;
            public UV(float u, float v) { U = u; V = v; }
        }

        /// <summary>
        /// Segment between two box-local points; BuildLoops adds both adjacency directions, so the
        /// order of A and B does not matter there.
        /// </summary>
        private struct Seg { public Vec3 A, B; }

        /// <summary>
        /// Grid step used by PKey to merge nearby endpoints.
        /// </summary>
        private const float Quant = 0.0025f;
        /// <summary>
        /// Tolerance for overlap margins in the broad-phase box tests, for Near, and for the
        /// minimum overlap of wall-profile thickness pairs.
        /// </summary>
        private const float OnPlaneEps = 0.012f;
        /// <summary>
        /// Smallest absolute shoelace area kept by IsValidLoop; TryChooseNext also uses it as an
        /// angle threshold in radians, and IsValidLoop as a floor for the median edge length.
        /// </summary>
        private const float MinLoopArea = 0.00001f;
        /// <summary>
        /// Segments shorter than this are dropped; callers compare against its square using
        /// SegLenSq.
        /// </summary>
        private const float MinSegKeep = 0.0005f;
        /// <summary>
        /// Range of perpendicular distance between two near-parallel segments that the thickness
        /// passes treat as the two faces of one member.
        /// </summary>
        private const float ThickMin = 0.04f;
        private const float ThickMax = 0.5f;
        /// <summary>
        /// Larger thickness ceiling passed for roof surfaces.
        /// </summary>
        private const float RoofThickMax = 4.5f;
        /// <summary>
        /// Minimum segment length allowed into thickness pairing when the profile is not a wall
        /// profile; wall profiles use 0.008 instead.
        /// </summary>
        private const float LongSegMin = 0.12f;
        /// <summary>
        /// Local-space distance EmitWorld pushes every cap vertex along the face's outward normal.
        /// </summary>
        private const float CapNudge = 0.0035f;

        /// <summary>
        /// Kind indices select the fill bucket and the color entry; CapKindCount sizes both.
        /// </summary>
        private const int CapKindCount = 4;
        private const int CapWall = 0;
        private const int CapSlab = 1;
        private const int CapRoof = 2;
        private const int CapOther = 3;

        /// <summary>
        /// Fill color channels indexed by kind (wall, slab, roof, other); DrawBakedFills always
        /// uses alpha 1.
        /// </summary>
        private static readonly float[] CapFillR = { 0.70f, 0.74f, 0.42f, 0.64f };
        private static readonly float[] CapFillG = { 0.70f, 0.73f, 0.58f, 0.64f };
        private static readonly float[] CapFillB = { 0.72f, 0.70f, 0.38f, 0.65f };

        /// <summary>
        /// Outline loops in box-local coordinates, one list per face index 0–5, shared by all kinds
        /// and drawn after the fills.
        /// </summary>
        private static List<List<Vec3>>[] _cachedStrokes;
        /// <summary>
        /// Indexed [kind][face]; each list is a flat run of vertices where every three entries form
        /// one triangle.
        /// </summary>
        private static List<Vec3>[][] _cachedFillTrisKind;
        /// <summary>
        /// Snapshot of the inputs that CacheMatchesBox compares against to decide whether a rebuild
        /// is needed.
        /// </summary>
        private static float _cacheMinX, _cacheMinY, _cacheMinZ, _cacheMaxX, _cacheMaxY, _cacheMaxZ;
        private static float _cacheYaw, _cachePivotX, _cachePivotY, _cachePivotZ;
        private static int _cacheMeshStamp;
        private static bool _cacheSchematicFrames, _cacheSchematicShells;
        private static bool _cacheValid;

        /// <summary>
        /// Clears the valid flag and drops the fill triangles; either alone makes CacheMatchesBox
        /// fail, so the next Draw rebuilds. The soup caches are not touched; they follow their own
        /// stamps.
        /// </summary>
        public static void Invalidate()
        {
            _cacheValid = false;
            _cachedFillTrisKind = null;
        }

        /// <summary>
        /// Builds only the per-owner soup bounds, resetting the triangle dictionaries when stale;
        /// triangles are still built lazily during cutting. Exceptions are ignored, leaving the
        /// work for the first cut.
        /// </summary>
        public static void WarmSoupSolidCaches()
        {
            if (!EnhancedArchMeshCache.FramesAndSlabsUseSoup) return;
            try { EnsureSoupFrameCaches(); } catch { }
            try { EnsureSoupSlabCaches(); } catch { }
        }

        public static void Draw()
        {
            // No caps are drawn while slice-plane filtering is active or when the section box is
            // off or invalid.
            if (GlExplorerSectionNav.ShouldFilterForSlicePlane) return;
            if (!GlSectionBox.Enabled || !GlSectionBox.HasValidBox()) return;

            // All state changed below falls under these attribute groups, so the glPopAttrib at
            // the end restores it.
            Gl.glPushAttrib(Gl.GL_CURRENT_BIT | Gl.GL_ENABLE_BIT | Gl.GL_POLYGON_BIT | Gl.GL_LINE_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            // Clip planes 0–5 are switched off so clipping set up elsewhere cannot remove the
            // caps, which EmitWorld places slightly outside the box faces.
            Gl.glDisable(Gl.GL_CLIP_PLANE0);
            Gl.glDisable(Gl.GL_CLIP_PLANE1);
            Gl.glDisable(Gl.GL_CLIP_PLANE2);
            Gl.glDisable(Gl.GL_CLIP_PLANE3);
            Gl.glDisable(Gl.GL_CLIP_PLANE4);
            Gl.glDisable(Gl.GL_CLIP_PLANE5);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            // Culling is off so caps show from either side; depth testing stays on with LEQUAL so
            // caps coinciding in depth with existing geometry still pass.
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDepthFunc(Gl.GL_LEQUAL);
            // A negative polygon offset pulls filled polygons toward the viewer in depth; the
            // later -4, -4 call is the value in effect while fills are drawn.
            Gl.glEnable(Gl.GL_POLYGON_OFFSET_FILL);
            Gl.glPolygonOffset(-2f, -2f);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glHint(Gl.GL_LINE_SMOOTH_HINT, Gl.GL_NICEST);
            Gl.glPolygonOffset(-4f, -4f);

            // The empty catch swallows any exception from rebuilding or drawing, so glPopAttrib
            // below always runs; a frame may then show only part of the caps.
            try
            {
                if (!CacheMatchesBox())
                    RebuildCache();

                if (_cachedFillTrisKind != null || _cachedStrokes != null)
                {
                    // Fills are drawn before strokes so the outlines lie on top of them.
                    if (_cachedFillTrisKind != null)
                        DrawBakedFills();

                    if (_cachedStrokes != null)
                    {
                        for (int k = 0; k < 6; k++)
                        {
                            List<List<Vec3>> strokes = _cachedStrokes[k];
                            if (strokes == null) continue;

                            foreach (List<Vec3> loop in strokes)
                            {
                                if (loop == null || loop.Count < 3) continue;
                                StrokeLoop(k, loop);
                            }
                        }
                    }
                }
            }
            catch { }

            Gl.glPopAttrib();
        }

        /// <summary>
        /// Every value is compared with exact float equality, so any change in box extents, pivot
        /// or yaw, however small, forces a rebuild, as do a new geometry revision or a change in
        /// either schematic flag. The pivot is queried fresh on each call.
        /// </summary>
        private static bool CacheMatchesBox()
        {
            float pivX, pivY, pivZ;
            GlSectionBox.GetYawPivot(out pivX, out pivY, out pivZ);
            return _cacheValid
                && _cachedStrokes != null
                && _cachedFillTrisKind != null
                && _cacheMinX == GlSectionBox.MinX
                && _cacheMinY == GlSectionBox.MinY
                && _cacheMinZ == GlSectionBox.MinZ
                && _cacheMaxX == GlSectionBox.MaxX
                && _cacheMaxY == GlSectionBox.MaxY
                && _cacheMaxZ == GlSectionBox.MaxZ
                && _cacheYaw == GlSectionBox.YawDeg
                && _cachePivotX == pivX
                && _cachePivotY == pivY
                && _cachePivotZ == pivZ
                && _cacheMeshStamp == EnhancedArchMeshCache.GeometryRevision()
                && _cacheSchematicFrames == GlSchematicView.UseFrameLines
                && _cacheSchematicShells == GlSchematicView.UseMedianShells;
        }

        /// <summary>
        /// Collects fill loops per kind and face plus shared stroke loops, triangulates the fills,
        /// then records the snapshot. If collection or baking throws, Draw's catch swallows it
        /// before _cacheValid is set, and the snapshot still differs, so the next Draw tries again.
        /// </summary>
        private static void RebuildCache()
        {
            List<List<Vec3>>[][] perKind = new List<List<Vec3>>[CapKindCount][];
            for (int i = 0; i < CapKindCount; i++)
                perKind[i] = NewFaceLoopBags();

            List<List<Vec3>>[] strokes = NewFaceLoopBags();

            CollectElementLoops(perKind, strokes);

            _cachedStrokes = strokes;
            _cachedFillTrisKind = new List<Vec3>[CapKindCount][];
            for (int k = 0; k < CapKindCount; k++)
                _cachedFillTrisKind[k] = BakeFillTriangles(perKind[k]);

            _cacheMinX = GlSectionBox.MinX;
            _cacheMinY = GlSectionBox.MinY;
            _cacheMinZ = GlSectionBox.MinZ;
            _cacheMaxX = GlSectionBox.MaxX;
            _cacheMaxY = GlSectionBox.MaxY;
            _cacheMaxZ = GlSectionBox.MaxZ;
            _cacheYaw = GlSectionBox.YawDeg;
            GlSectionBox.GetYawPivot(out _cachePivotX, out _cachePivotY, out _cachePivotZ);
            _cacheMeshStamp = EnhancedArchMeshCache.GeometryRevision();
            _cacheSchematicFrames = GlSchematicView.UseFrameLines;
            _cacheSchematicShells = GlSchematicView.UseMedianShells;
            _cacheValid = true;
        }

        /// <summary>
        /// One loop list per face index; FaceCutPlane maps 0–5 to MinX, MaxX, MinY, MaxY, MinZ,
        /// MaxZ.
        /// </summary>
        private static List<List<Vec3>>[] NewFaceLoopBags()
        {
            List<List<Vec3>>[] bag = new List<List<Vec3>>[6];
            for (int i = 0; i < 6; i++) bag[i] = new List<List<Vec3>>(64);
            return bag;
        }

        /// <summary>
        /// One segment list per face index, filled by AddFacePlaneCuts for a single group.
        /// </summary>
        private static List<Seg>[] NewFaceBags()
        {
            List<Seg>[] bag = new List<Seg>[6];
            for (int i = 0; i < 6; i++) bag[i] = new List<Seg>(32);
            return bag;
        }

        /// <summary>
        /// Turns one group's raw cut segments into fill and stroke loops, face by face. Collinear
        /// pieces are merged first so thickness pairing sees whole edges. Closure segments are then
        /// appended before BuildLoops, so loops can close across a member's thickness where the raw
        /// cut only produced its two parallel sides.
        /// </summary>
        private static void AppendLoops(
            List<List<Vec3>>[] faceFills, List<List<Vec3>>[] faceStrokes,
            List<Seg>[] faceSegs, bool closeThickness, bool wallProfile = false,
            float thickMax = ThickMax, bool wideApparent = false)
        {
            for (int fi = 0; fi < 6; fi++)
            {
                if (faceSegs[fi].Count == 0) continue;

                List<Seg> segs = MergeCollinearSegs(fi, faceSegs[fi]);
                List<List<Vec3>> quads = new List<List<Vec3>>();
                float capThickMax = thickMax;
                // On vertical faces wide members may be paired further apart: a 0.5 limit becomes
                // 2.5, while the roof limit of 4.5 stays 4.5.
                if (wideApparent && IsVerticalCapFace(fi))
                    capThickMax = Math.Max(thickMax, 2.5f);
                if (closeThickness)
                {
                    // Appends closing segments to segs and their filled quads to quads; wall
                    // profiles additionally pair up leftover open endpoints.
                    AddThicknessClosures(fi, segs, quads, wallProfile, thickMax: capThickMax);
                    if (wallProfile)
                        CloseDanglingThicknessEnds(fi, segs, quads, thickMax: capThickMax);
                }
                List<List<Vec3>> rawLoops = BuildLoops(fi, segs);
                List<List<Vec3>> keptLoops = new List<List<Vec3>>();
                foreach (List<Vec3> loop in rawLoops)
                {
                    if (loop == null || loop.Count < 3) continue;
                    // Three-vertex loops are discarded for wall profiles; quads and wedges cover
                    // those regions instead.
                    if (wallProfile && loop.Count == 3)
                        continue;
                    // A loop whose bounding box overlaps a closure quad's box by more than 0.7 IoU
                    // is dropped, so that area is filled once, by the quad.
                    if (closeThickness && LoopCoveredByQuad(fi, loop, quads))
                        continue;
                    keptLoops.Add(loop);
                }
                EmitFilledProfiles(fi, keptLoops, quads, faceFills[fi], faceStrokes[fi], wallProfile);
            }
        }

        /// <summary>
        /// Chooses, for each element family, which source produces its caps. Triangle meshes from
        /// EnhancedArchMeshCache are preferred; frames and slabs go through per-element soup solids
        /// when FramesAndSlabsUseSoup is set; otherwise raw surface polygons are cut and stitched.
        /// UseFrameLines suppresses frame caps and UseMedianShells suppresses wall and shell caps.
        /// </summary>
        private static void CollectElementLoops(
            List<List<Vec3>>[][] fillsByKind,
            List<List<Vec3>>[] faceStrokes)
        {
            bool frameLines = GlSchematicView.UseFrameLines;
            bool slabLines = GlSchematicView.UseMedianShells;
            bool soup = EnhancedArchMeshCache.FramesAndSlabsUseSoup;

            EnhancedArchMesh modelMesh = null;
            // A failed mesh build is treated as no mesh, so every family falls back to its other
            // source.
            try { modelMesh = EnhancedArchMeshCache.GetOrBuild(); }
            catch { modelMesh = null; }

            bool hasWallMesh = modelMesh != null
                && modelMesh.HasTriangles(EnhancedArchMaterial.Wall);
            bool hasSlabMesh = modelMesh != null
                && modelMesh.HasTriangles(EnhancedArchMaterial.Slab);
            bool hasRoofMesh = modelMesh != null
                && modelMesh.HasTriangles(EnhancedArchMaterial.Roof);
            bool hasFrameMesh = modelMesh != null
                && modelMesh.HasTriangles(EnhancedArchMaterial.StructuralFrame);
            bool hasStairMesh = modelMesh != null
                && modelMesh.HasTriangles(EnhancedArchMaterial.Stair);

            // Mesh walls are skipped when shells are shown as median lines.
            if (hasWallMesh && !slabLines)
                CollectEnhanced(fillsByKind[CapWall], faceStrokes,
                    modelMesh, EnhancedArchMaterial.Wall);
            // Mesh slabs are used only outside soup mode; with soup on, CollectSoupSlabCaps below
            // supplies them instead.
            if (hasSlabMesh && !slabLines && !soup)
                CollectEnhanced(fillsByKind[CapSlab], faceStrokes,
                    modelMesh, EnhancedArchMaterial.Slab);
            if (hasRoofMesh)
                CollectEnhanced(fillsByKind[CapRoof], faceStrokes,
                    modelMesh, EnhancedArchMaterial.Roof);
            if (hasFrameMesh && !frameLines && !soup)
                CollectEnhanced(fillsByKind[CapOther], faceStrokes,
                    modelMesh, EnhancedArchMaterial.StructuralFrame);
            if (hasStairMesh)
                CollectEnhanced(fillsByKind[CapOther], faceStrokes,
                    modelMesh, EnhancedArchMaterial.Stair);

            // Frames: the soup path takes precedence; surface frames are stitched only when no
            // frame mesh exists and frame lines are off.
            if (soup && !frameLines)
                CollectSoupFrameCaps(fillsByKind[CapOther], faceStrokes);
            else if (!hasFrameMesh && !frameLines)
                CollectGrouped(fillsByKind[CapOther], faceStrokes,
                    SurfaceFrame.Number,
                    i =>
                    {
                        // Surfaces with a positive owner share the owner's group; others form a
                        // group keyed by their own index.
                        int owner = SurfaceFrame.InFrame[i];
                        return owner > 0 ? owner : i;
                    },
                    (i, bags) => AccFan(SurfaceFrame.PointNumbers[i],
                        SurfaceFrame.XReal, SurfaceFrame.YReal, SurfaceFrame.ZReal, i, bags),
                    closeThickness: true, wallProfile: false);

            // Shell caps fill the slab color along the soup path but the "other" color along the
            // surface path.
            if (soup && !slabLines)
                CollectSoupSlabCaps(fillsByKind[CapSlab], faceStrokes);
            else if (!slabLines)
                CollectGrouped(fillsByKind[CapOther], faceStrokes,
                    SurfaceShell.Number,
                    i =>
                    {
                        int owner = SurfaceShell.InShell[i];
                        return owner > 0 ? owner : i;
                    },
                    (i, bags) => AccFan(SurfaceShell.PointNumbers[i],
                        SurfaceShell.XReal, SurfaceShell.YReal, SurfaceShell.ZReal, i, bags),
                    closeThickness: true, wallProfile: true,
                    include: hasSlabMesh
                        ? (i => { int t = SurfaceShell.Type[i]; return t != 1 && t != 4; })
                        : null);

            // Architectural walls come from surfaces only when no wall mesh exists, shells are not
            // median lines and soup architecture is not skipped; wideApparent widens their pairing
            // on vertical faces.
            if (!hasWallMesh && !slabLines && !EnhancedArchMeshCache.SkipSoupArchitecture)
                CollectGrouped(fillsByKind[CapWall], faceStrokes,
                    SurfaceArchWall.Number,
                    i =>
                    {
                        int owner = SurfaceArchWall.InShellArch[i];
                        return owner > 0 ? owner : i;
                    },
                    (i, bags) => AccFan(SurfaceArchWall.PointNumbers[i],
                        SurfaceArchWall.XReal, SurfaceArchWall.YReal, SurfaceArchWall.ZReal, i, bags),
                    closeThickness: true, wallProfile: true,
                    wideApparent: true);

            // Stairs from surfaces when the mesh has no stair triangles.
            if (!hasStairMesh && !EnhancedArchMeshCache.SkipSoupArchitecture)
                CollectGrouped(fillsByKind[CapOther], faceStrokes,
                    SurfaceStair.Number,
                    i =>
                    {
                        int owner = SurfaceStair.InStair[i];
                        return owner > 0 ? owner : i;
                    },
                    (i, bags) => AccFan(SurfaceStair.PointNumbers[i],
                        SurfaceStair.XReal, SurfaceStair.YReal, SurfaceStair.ZReal, i, bags),
                    closeThickness: true, wallProfile: false);

            // Roofs from surfaces with the larger RoofThickMax pairing limit.
            if (!hasRoofMesh && !EnhancedArchMeshCache.SkipSoupArchitecture)
                CollectGrouped(fillsByKind[CapRoof], faceStrokes,
                    SurfaceRoof.Number,
                    i =>
                    {
                        int owner = SurfaceRoof.InRoof[i];
                        return owner > 0 ? owner : i;
                    },
                    (i, bags) => AccFan(SurfaceRoof.PointNumbers[i],
                        SurfaceRoof.XReal, SurfaceRoof.YReal, SurfaceRoof.ZReal, i, bags),
                    closeThickness: true, wallProfile: true, thickMax: RoofThickMax,
                    wideApparent: true);
        }

        /// <summary>
        /// Stamps start at values no real revision or count matches, so the first Ensure call
        /// always builds.
        /// </summary>
        private static int _soupFrameGeomStamp = int.MinValue;
        private static int _soupFrameFaceCount = -1;
        private static int _soupSlabGeomStamp = int.MinValue;
        private static int _soupSlabShellCount = -1;
        private static int _soupSlabSurfaceCount = -1;

        /// <summary>
        /// Per-owner world triangles, filled lazily, and per-owner world bounds, filled by the
        /// Ensure methods; keys are frame indices or shell indices.
        /// </summary>
        private static Dictionary<int, List<GeometryTriangle>> _soupFrameWorldTris;
        private static Dictionary<int, EnhancedArchBounds> _soupFrameBounds;
        private static Dictionary<int, List<GeometryTriangle>> _soupSlabWorldTris;
        private static Dictionary<int, EnhancedArchBounds> _soupSlabBounds;

        /// <summary>
        /// Emits caps for every soup frame that is visible and whose bounds reach the section box;
        /// triangles are built per frame on first need.
        /// </summary>
        private static void CollectSoupFrameCaps(
            List<List<Vec3>>[] faceFills, List<List<Vec3>>[] faceStrokes)
        {
            EnsureSoupFrameCaches();
            if (_soupFrameBounds == null || _soupFrameBounds.Count == 0) return;

            float wMinX, wMinY, wMinZ, wMaxX, wMaxY, wMaxZ;
            GlSectionBox.GetWorldAabb(out wMinX, out wMinY, out wMinZ, out wMaxX, out wMaxY, out wMaxZ);
            // Fixed margin added around the box so members just touching it are not rejected.
            const float eps = 0.062f;

            foreach (KeyValuePair<int, EnhancedArchBounds> kv in _soupFrameBounds)
            {
                // A nonzero GetFrameVisible result skips the frame; GlVisibility must also report
                // it visible.
                if (StructuralModelAnalysisBridge.GetFrameVisible(kv.Key) != 0) continue;
                if (!GlVisibility.IsFrameIndexVisible(kv.Key)) continue;
                if (!kv.Value.Overlaps(wMinX - eps, wMinY - eps, wMinZ - eps,
                        wMaxX + eps, wMaxY + eps, wMaxZ + eps))
                    continue;

                List<GeometryTriangle> worldTris = GetOrBuildSoupFrameTris(kv.Key);
                if (worldTris == null || worldTris.Count == 0) continue;

                EmitOwnerWorldSolid(faceFills, faceStrokes, worldTris);
            }
        }

        private static void CollectSoupSlabCaps(
            List<List<Vec3>>[] faceFills, List<List<Vec3>>[] faceStrokes)
        {
            EnsureSoupSlabCaches();
            if (_soupSlabBounds == null || _soupSlabBounds.Count == 0) return;

            float wMinX, wMinY, wMinZ, wMaxX, wMaxY, wMaxZ;
            GlSectionBox.GetWorldAabb(out wMinX, out wMinY, out wMinZ, out wMaxX, out wMaxY, out wMaxZ);
            const float eps = 0.062f;

            foreach (KeyValuePair<int, EnhancedArchBounds> kv in _soupSlabBounds)
            {
                if (StructuralModelAnalysisBridge.GetShellVisible(kv.Key) != 0) continue;
                if (!GlVisibility.IsShellIndexVisible(kv.Key)) continue;
                if (!kv.Value.Overlaps(wMinX - eps, wMinY - eps, wMinZ - eps,
                        wMaxX + eps, wMaxY + eps, wMaxZ + eps))
                    continue;

                List<GeometryTriangle> worldTris = GetOrBuildSoupSlabTris(kv.Key);
                if (worldTris == null || worldTris.Count == 0) continue;

                EmitOwnerWorldSolid(faceFills, faceStrokes, worldTris);
            }
        }

        /// <summary>
        /// Rebuilds per-frame world bounds whenever the geometry revision or the surface frame
        /// count changes. Creating a new triangle dictionary at the same time discards stale
        /// triangles, which are rebuilt lazily per frame.
        /// </summary>
        private static void EnsureSoupFrameCaches()
        {
            int stamp = 0;
            try { stamp = EnhancedArchMeshCache.GeometryRevision(); } catch { }
            int faceCount = 0;
            try { faceCount = SurfaceFrame.Number; } catch { }
            if (_soupFrameBounds != null && _soupFrameWorldTris != null
                && _soupFrameGeomStamp == stamp && _soupFrameFaceCount == faceCount)
                return;

            _soupFrameWorldTris = new Dictionary<int, List<GeometryTriangle>>(256);
            _soupFrameBounds = new Dictionary<int, EnhancedArchBounds>(256);
            _soupFrameGeomStamp = stamp;
            _soupFrameFaceCount = faceCount;

            // Surfaces are indexed from 1; surfaces with no owner or fewer than three points add
            // nothing.
            for (int fi = 1; fi <= faceCount; fi++)
            {
                int owner = SurfaceFrame.InFrame[fi];
                if (owner <= 0) continue;
                int np = SurfaceFrame.PointNumbers[fi];
                if (np < 3) continue;
                EnhancedArchBounds bounds;
                // A missing owner yields default bounds, which Encapsulate then grows; the struct
                // is stored back because it is a copy.
                _soupFrameBounds.TryGetValue(owner, out bounds);
                for (int vi = 1; vi <= np; vi++)
                {
                    // Model coordinates map to world as (X, Z, -Y), the same mapping AccFan uses.
                    float wx = (float)SurfaceFrame.XReal[fi, vi];
                    float wy = (float)SurfaceFrame.ZReal[fi, vi];
                    float wz = -(float)SurfaceFrame.YReal[fi, vi];
                    bounds.Encapsulate(wx, wy, wz);
                }
                _soupFrameBounds[owner] = bounds;
            }
        }

        /// <summary>
        /// Builds a one-frame mesh and keeps only triangles owned by that frame.
        /// </summary>
        private static List<GeometryTriangle> GetOrBuildSoupFrameTris(int frameIndex)
        {
            List<GeometryTriangle> cached;
            if (_soupFrameWorldTris != null && _soupFrameWorldTris.TryGetValue(frameIndex, out cached))
                return cached;

            EnhancedArchMesh one = new EnhancedArchMesh();
            // Builder errors are ignored; the mesh may then be empty or partial.
            try { EnhancedFrameSolidBuilder.EmitOne(one, frameIndex); }
            catch { }

            List<GeometryTriangle> tris = ExtractWorldTris(one,
                EnhancedArchMaterial.StructuralFrame, frameIndex);
            if (_soupFrameWorldTris == null)
                _soupFrameWorldTris = new Dictionary<int, List<GeometryTriangle>>();
            // The result is cached even when empty, so a failed frame is not retried until
            // EnsureSoupFrameCaches resets the dictionary.
            _soupFrameWorldTris[frameIndex] = tris;
            return tris;
        }

        /// <summary>
        /// Like EnsureSoupFrameCaches, but keyed on shell count and shell surface count as well as
        /// the geometry revision; only shell types 1, 2 and 4 get bounds.
        /// </summary>
        private static void EnsureSoupSlabCaches()
        {
            int stamp = 0;
            try { stamp = EnhancedArchMeshCache.GeometryRevision(); } catch { }
            int shellCount = 0;
            try { shellCount = StructuralModelAnalysisBridge.GetShellCount(); } catch { }
            int surfaceCount = 0;
            try { surfaceCount = SurfaceShell.Number; } catch { }
            if (_soupSlabBounds != null && _soupSlabWorldTris != null
                && _soupSlabGeomStamp == stamp && _soupSlabShellCount == shellCount
                && _soupSlabSurfaceCount == surfaceCount)
                return;

            _soupSlabWorldTris = new Dictionary<int, List<GeometryTriangle>>(128);
            _soupSlabBounds = new Dictionary<int, EnhancedArchBounds>(128);
            _soupSlabGeomStamp = stamp;
            _soupSlabShellCount = shellCount;
            _soupSlabSurfaceCount = surfaceCount;

            for (int sh = 1; sh <= shellCount; sh++)
            {
                int type;
                try { type = StructuralModelAnalysisBridge.GetShellType(sh); }
                catch { continue; }
                if (type != 2 && type != 1 && type != 4) continue;

                EnhancedArchBounds bounds = ComputeSoupShellBounds(sh, type);
                // Shells whose bounds never received a point are left out, so CollectSoupSlabCaps
                // never visits them.
                if (bounds.Valid)
                    _soupSlabBounds[sh] = bounds;
            }
        }

        /// <summary>
        /// Type 2 shells are built with the shear-wall builder, all others (including a type that
        /// could not be read, left at 0) with the slab builder; both are read back from the Slab
        /// submesh.
        /// </summary>
        private static List<GeometryTriangle> GetOrBuildSoupSlabTris(int shellIndex)
        {
            List<GeometryTriangle> cached;
            if (_soupSlabWorldTris != null && _soupSlabWorldTris.TryGetValue(shellIndex, out cached))
                return cached;

            int type = 0;
            try { type = StructuralModelAnalysisBridge.GetShellType(shellIndex); } catch { }

            EnhancedArchMesh one = new EnhancedArchMesh();
            try
            {
                if (type == 2)
                    EnhancedShearWallSolidBuilder.EmitOne(one, shellIndex);
                else
                    EnhancedSlabSolidBuilder.EmitOne(one, shellIndex);
            }
            catch { }

            List<GeometryTriangle> tris = ExtractWorldTris(one,
                EnhancedArchMaterial.Slab, shellIndex);
            if (_soupSlabWorldTris == null)
                _soupSlabWorldTris = new Dictionary<int, List<GeometryTriangle>>();
            _soupSlabWorldTris[shellIndex] = tris;
            return tris;
        }

        /// <summary>
        /// For type 2 shells, bounds come from every shell surface whose InShell equals the shell.
        /// Other types use the shell's joints offset by DX, DY, DZ, mapped to world (x, z, -y) and
        /// padded 0.5 up and down in world Y. Example: a joint at (2, 3, 4) with zero offsets adds
        /// (2, 3.5, -3) and (2, 4.5, -3).
        /// </summary>
        private static EnhancedArchBounds ComputeSoupShellBounds(int shell, int type)
        {
            EnhancedArchBounds bounds = default(EnhancedArchBounds);
            if (type == 2)
            {
                for (int fi = 1; fi <= SurfaceShell.Number; fi++)
                {
                    if (SurfaceShell.InShell[fi] != shell) continue;
                    int np = SurfaceShell.PointNumbers[fi];
                    for (int vi = 1; vi <= np; vi++)
                    {
                        float wx = (float)SurfaceShell.XReal[fi, vi];
                        float wy = (float)SurfaceShell.ZReal[fi, vi];
                        float wz = -(float)SurfaceShell.YReal[fi, vi];
                        bounds.Encapsulate(wx, wy, wz);
                    }
                }
            }
            else
            {
                int np;
                // A failed lookup, or fewer than three points, returns the untouched default
                // bounds.
                try { np = StructuralModelAnalysisBridge.GetShellPointNumbers(shell); }
                catch { return bounds; }
                if (np < 3) return bounds;

                double dx = 0, dy = 0, dz = 0;
                try
                {
                    dx = StructuralModelAnalysisBridge.GetShellDX(shell);
                    dy = StructuralModelAnalysisBridge.GetShellDY(shell);
                    dz = StructuralModelAnalysisBridge.GetShellDZ(shell);
                }
                catch { }

                for (int v = 1; v <= np; v++)
                {
                    int pIdx;
                    try { pIdx = StructuralModelAnalysisBridge.GetShellJointNo(shell, v); }
                    catch { return bounds; }
                    float wx = (float)(StructuralModelAnalysisBridge.GetX(pIdx) + dx);
                    float wyUp = (float)(StructuralModelAnalysisBridge.GetY(pIdx) + dy);
                    float wzUp = (float)(StructuralModelAnalysisBridge.GetZ(pIdx) + dz);
                    float wyS = wx;
                    float wzU = wzUp;
                    float wyBlend = -wyUp;
                    bounds.Encapsulate(wyS, wzU - 0.5f, wyBlend);
                    bounds.Encapsulate(wyS, wzU + 0.5f, wyBlend);
                }
            }
            return bounds;
        }

        /// <summary>
        /// Returns world triangles of one material; owner above zero keeps only that owner's
        /// triangles, zero or less keeps all. Triangle t uses indices 3t, 3t+1, 3t+2, and the loop
        /// stops if the index list runs out first.
        /// </summary>
        private static List<GeometryTriangle> ExtractWorldTris(
            EnhancedArchMesh mesh, EnhancedArchMaterial material, int owner)
        {
            List<GeometryTriangle> result = new List<GeometryTriangle>(64);
            if (mesh == null) return result;
            EnhancedArchSubmesh sub;
            if (!mesh.Submeshes.TryGetValue(material, out sub) || sub.Indices.Count < 3)
                return result;

            for (int tri = 0; tri < sub.TriangleOwners.Count; tri++)
            {
                if (owner > 0 && sub.TriangleOwners[tri] != owner) continue;
                int i = tri * 3;
                if (i + 2 >= sub.Indices.Count) break;
                EnhancedArchVertex a = mesh.Vertices[sub.Indices[i]];
                EnhancedArchVertex b = mesh.Vertices[sub.Indices[i + 1]];
                EnhancedArchVertex c = mesh.Vertices[sub.Indices[i + 2]];
                result.Add(new GeometryTriangle(
                    new GeometryPoint3(a.X, a.Y, a.Z),
                    new GeometryPoint3(b.X, b.Y, b.Z),
                    new GeometryPoint3(c.X, c.Y, c.Z)));
            }
            return result;
        }

        /// <summary>
        /// Converts each world triangle to box-local and passes both lists on, because
        /// EmitSolidSection cuts vertical faces in local space and horizontal faces in world space.
        /// </summary>
        private static void EmitOwnerWorldSolid(
            List<List<Vec3>>[] faceFills, List<List<Vec3>>[] faceStrokes,
            List<GeometryTriangle> worldTris)
        {
            if (worldTris == null || worldTris.Count == 0) return;
            List<GeometryTriangle> localTris = new List<GeometryTriangle>(worldTris.Count);
            for (int i = 0; i < worldTris.Count; i++)
            {
                GeometryTriangle w = worldTris[i];
                float lxA, lyA, lzA;
                GlSectionBox.WorldToLocal((float)w.A.X, (float)w.A.Y, (float)w.A.Z,
                    out lxA, out lyA, out lzA);
                float lxB, lyB, lzB;
                GlSectionBox.WorldToLocal((float)w.B.X, (float)w.B.Y, (float)w.B.Z,
                    out lxB, out lyB, out lzB);
                float lxC, lyC, lzC;
                GlSectionBox.WorldToLocal((float)w.C.X, (float)w.C.Y, (float)w.C.Z,
                    out lxC, out lyC, out lzC);
                localTris.Add(new GeometryTriangle(
                    new GeometryPoint3(lxA, lyA, lzA),
                    new GeometryPoint3(lxB, lyB, lzB),
                    new GeometryPoint3(lxC, lyC, lzC)));
            }
            EmitSolidSection(faceFills, faceStrokes, localTris, worldTris);
        }

        /// <summary>
        /// Cuts one material's mesh triangles, grouped by owner so each owner's solid is sectioned
        /// on its own. The submesh is first rejected as a whole by its bounds, then owners whose
        /// bounds miss the padded box are filtered out; if no owner survives nothing is emitted.
        /// Triangles with owner zero or less bypass the filter.
        /// </summary>
        private static void CollectEnhanced(
            List<List<Vec3>>[] faceFills, List<List<Vec3>>[] faceStrokes,
            EnhancedArchMesh mesh, EnhancedArchMaterial material)
        {
            EnhancedArchSubmesh sub;
            if (!mesh.Submeshes.TryGetValue(material, out sub) || sub.Indices.Count < 3)
                return;

            float wMinX, wMinY, wMinZ, wMaxX, wMaxY, wMaxZ;
            GlSectionBox.GetWorldAabb(out wMinX, out wMinY, out wMinZ, out wMaxX, out wMaxY, out wMaxZ);
            float eps = OnPlaneEps;
            if (!sub.Bounds.Overlaps(wMinX - eps, wMinY - eps, wMinZ - eps, wMaxX + eps, wMaxY + eps, wMaxZ + eps))
                return;

            HashSet<int> ownerFilter = null;
            if (sub.OwnerBounds.Count > 0)
            {
                ownerFilter = new HashSet<int>();
                foreach (KeyValuePair<int, EnhancedArchBounds> kv in sub.OwnerBounds)
                {
                    if (kv.Value.Overlaps(
                        wMinX - eps, wMinY - eps, wMinZ - eps,
                        wMaxX + eps, wMaxY + eps, wMaxZ + eps))
                        ownerFilter.Add(kv.Key);
                }
                if (ownerFilter.Count == 0) return;
            }

            // Both dictionaries are filled in step, so every owner key present in one is present
            // in the other.
            Dictionary<int, List<GeometryTriangle>> ownerLocalTris =
                new Dictionary<int, List<GeometryTriangle>>();
            Dictionary<int, List<GeometryTriangle>> ownerWorldTris =
                new Dictionary<int, List<GeometryTriangle>>();

            for (int tri = 0; tri < sub.TriangleOwners.Count; tri++)
            {
                int i = tri * 3;
                if (i + 2 >= sub.Indices.Count) break;
                int owner = sub.TriangleOwners[tri];
                if (ownerFilter != null && owner > 0 && !ownerFilter.Contains(owner)) continue;

                List<GeometryTriangle> worldTriList;
                if (!ownerWorldTris.TryGetValue(owner, out worldTriList))
                {
                    worldTriList = new List<GeometryTriangle>(64);
                    List<GeometryTriangle> localTriList = new List<GeometryTriangle>(64);
                    ownerWorldTris[owner] = worldTriList;
                    ownerLocalTris[owner] = localTriList;
                }
                else
                    worldTriList = ownerWorldTris[owner];

                EnhancedArchVertex av = mesh.Vertices[sub.Indices[i]];
                EnhancedArchVertex bv = mesh.Vertices[sub.Indices[i + 1]];
                EnhancedArchVertex cv = mesh.Vertices[sub.Indices[i + 2]];

                worldTriList.Add(new GeometryTriangle(
                    new GeometryPoint3(av.X, av.Y, av.Z),
                    new GeometryPoint3(bv.X, bv.Y, bv.Z),
                    new GeometryPoint3(cv.X, cv.Y, cv.Z)));

                float lxA, lyA, lzA;
                GlSectionBox.WorldToLocal(av.X, av.Y, av.Z, out lxA, out lyA, out lzA);
                float lxB, lyB, lzB;
                GlSectionBox.WorldToLocal(bv.X, bv.Y, bv.Z, out lxB, out lyB, out lzB);
                float lxC, lyC, lzC;
                GlSectionBox.WorldToLocal(cv.X, cv.Y, cv.Z, out lxC, out lyC, out lzC);
                ownerLocalTris[owner].Add(new GeometryTriangle(
                    new GeometryPoint3(lxA, lyA, lzA),
                    new GeometryPoint3(lxB, lyB, lzB),
                    new GeometryPoint3(lxC, lyC, lzC)));
            }

            foreach (KeyValuePair<int, List<GeometryTriangle>> kv in ownerWorldTris)
                EmitSolidSection(faceFills, faceStrokes, ownerLocalTris[kv.Key], kv.Value);
        }

        /// <summary>
        /// For each face, cuts one owner's solid and emits its section loops. Faces 0, 1 (X) and 4,
        /// 5 (Z) are cut in local space against the exact face rectangle; faces 2 and 3 (Y) go
        /// through EmitHorizontalWorldSection.
        /// </summary>
        private static void EmitSolidSection(
            List<List<Vec3>>[] faceFills, List<List<Vec3>>[] faceStrokes,
            List<GeometryTriangle> localTris, List<GeometryTriangle> worldTris)
        {
            if (localTris == null || localTris.Count == 0) return;

            for (int fi = 0; fi < 6; fi++)
            {
                int axisIndex = fi <= 1 ? 0 : (fi <= 3 ? 1 : 2);

                if (axisIndex == 1)
                {
                    EmitHorizontalWorldSection(
                        fi, worldTris,
                        faceFills[fi], faceStrokes[fi]);
                    continue;
                }

                float cutPlane = FaceCutPlane(fi);

                float umin, umax, vmin, vmax;
                FaceUvBoundsExact(fi, out umin, out umax, out vmin, out vmax);

                // The flag is true for the min faces 0 and 4; the exact face rectangle is passed
                // both to the cut and to the clip after it.
                List<List<GeometryPoint2>> loops = SectionSolidCut.CutKeep(
                    localTris, axisIndex, cutPlane, fi % 2 == 0,
                    umin, umax, vmin, vmax);
                loops = SectionSolidCut.ClipToRect(loops, umin, umax, vmin, vmax);
                if (loops == null || loops.Count == 0) continue;

                List<List<Vec3>> fillLoops = new List<List<Vec3>>(loops.Count);
                foreach (List<GeometryPoint2> loop in loops)
                {
                    if (loop == null || loop.Count < 3) continue;
                    List<Vec3> bl = new List<Vec3>(loop.Count);
                    for (int i = 0; i < loop.Count; i++)
                        bl.Add(FromUV(fi, (float)loop[i].X, (float)loop[i].Y));
                    fillLoops.Add(bl);
                }

                EmitBoundaryLoops(fi, fillLoops, faceFills[fi], faceStrokes[fi]);
            }
        }

        /// <summary>
        /// Cuts world triangles at the world height given by the face's local Y bound, which treats
        /// local and world Y as the same axis. Loops come back in world (X, Z), pass through local
        /// space to be clipped to the box's X and Z range, and return to world plan coordinates for
        /// hole detection and tessellation, each result then being mapped onto the face.
        /// </summary>
        private static void EmitHorizontalWorldSection(
            int fi, List<GeometryTriangle> worldTris,
            List<List<Vec3>> fills, List<List<Vec3>> strokes)
        {
            if (worldTris == null || worldTris.Count == 0) return;

            float wy = FaceCutPlane(fi);

            // The ±100000 rectangle leaves the world cut effectively unbounded; clipping happens
            // afterwards in local space.
            List<List<GeometryPoint2>> loopsWorld = SectionSolidCut.Cut(
                worldTris, 1, wy,
                -100000, 100000, -100000, 100000);
            if (loopsWorld == null || loopsWorld.Count == 0) return;

            List<List<GeometryPoint2>> loopsLocal = new List<List<GeometryPoint2>>(loopsWorld.Count);
            foreach (List<GeometryPoint2> loop in loopsWorld)
            {
                if (loop == null || loop.Count < 3) continue;
                List<GeometryPoint2> lp = new List<GeometryPoint2>(loop.Count);
                for (int i = 0; i < loop.Count; i++)
                {
                    float lx, lz, ly;
                    // The loop's second coordinate is world Z; only local x and z are kept for the
                    // clip.
                    GlSectionBox.WorldToLocal((float)loop[i].X, wy, (float)loop[i].Y,
                        out lx, out ly, out lz);
                    lp.Add(new GeometryPoint2(lx, lz));
                }
                loopsLocal.Add(lp);
            }

            loopsLocal = SectionSolidCut.ClipToRect(
                loopsLocal,
                GlSectionBox.MinX, GlSectionBox.MaxX,
                GlSectionBox.MinZ, GlSectionBox.MaxZ);
            if (loopsLocal == null || loopsLocal.Count == 0) return;

            List<List<Vec3>> worldLoops =
                new List<List<Vec3>>(loopsLocal.Count);
            foreach (List<GeometryPoint2> loop in loopsLocal)
            {
                if (loop == null || loop.Count < 3) continue;
                List<Vec3> bl = new List<Vec3>(loop.Count);
                for (int i = 0; i < loop.Count; i++)
                {
                    float wx, wyOut, wz;
                    GlSectionBox.LocalToWorld((float)loop[i].X, wy, (float)loop[i].Y,
                        out wx, out wyOut, out wz);
                    // Plan loops carry Y = 0, since ToUV for faces 2 and 3 reads only X and Z.
                    bl.Add(new Vec3(wx, 0f, wz));
                }
                worldLoops.Add(bl);
            }
            if (worldLoops.Count == 0) return;

            List<List<Vec3>> outers = new List<List<Vec3>>();
            List<List<List<Vec3>>> holesOf = new List<List<List<Vec3>>>();
            PartitionOutersAndHoles(fi, worldLoops, outers, holesOf);

            for (int i = 0; i < outers.Count; i++)
            {
                List<Vec3> outer = outers[i];
                List<List<Vec3>> holes = holesOf[i];

                if (strokes != null)
                {
                    strokes.Add(WorldPlanLoopToLocal(fi, outer));
                    if (holes != null)
                        foreach (List<Vec3> h in holes)
                            if (h != null && h.Count >= 3)
                                strokes.Add(WorldPlanLoopToLocal(fi, h));
                }

                List<List<Vec3>> tris = TessellateOuterWithHoles(outer, holes);
                // If tessellation gives nothing, the outer loop alone becomes the fill and is
                // triangulated later without its holes.
                if (tris == null || tris.Count == 0)
                {
                    fills.Add(WorldPlanLoopToLocal(fi, outer));
                    continue;
                }

                foreach (List<Vec3> tri in tris)
                    fills.Add(WorldPlanLoopToLocal(fi, tri));
            }
        }

        /// <summary>
        /// Maps a world plan loop to local at the face's height and snaps it onto the face plane.
        /// </summary>
        private static List<Vec3> WorldPlanLoopToLocal(int fi, List<Vec3> worldXZ)
        {
            float wy = FaceCutPlane(fi);
            List<Vec3> local = new List<Vec3>(worldXZ.Count);
            for (int i = 0; i < worldXZ.Count; i++)
            {
                float lx, ly, lz;
                GlSectionBox.WorldToLocal(worldXZ[i].X, wy, worldXZ[i].Z,
                    out lx, out ly, out lz);
                local.Add(FromUV(fi, lx, lz));
            }
            return local;
        }

        /// <summary>
        /// Strokes every outer and hole loop; an outer without holes is stored whole and
        /// triangulated later, otherwise it is tessellated with its holes here.
        /// </summary>
        private static void EmitBoundaryLoops(
            int faceIndex, List<List<Vec3>> loops,
            List<List<Vec3>> fills, List<List<Vec3>> strokes)
        {
            if (loops == null || loops.Count == 0) return;

            List<List<Vec3>> outers = new List<List<Vec3>>();
            List<List<List<Vec3>>> holesOf = new List<List<List<Vec3>>>();
            PartitionOutersAndHoles(faceIndex, loops, outers, holesOf);

            for (int i = 0; i < outers.Count; i++)
            {
                List<Vec3> outer = outers[i];
                List<List<Vec3>> holes = holesOf[i];

                if (strokes != null)
                {
                    strokes.Add(outer);
                    foreach (List<Vec3> h in holes)
                        if (h != null && h.Count >= 3) strokes.Add(h);
                }

                if (holes == null || holes.Count == 0)
                {
                    fills.Add(outer);
                    continue;
                }

                foreach (List<Vec3> tri in TessellateOuterWithHoles(outer, holes))
                    fills.Add(tri);
            }
        }

        /// <summary>
        /// Accumulates cut segments for surfaces 1..count into per-group face bags, then runs
        /// AppendLoops once per group, so segments from different groups never join into one loop.
        /// An include filter returning false skips the surface.
        /// </summary>
        private static void CollectGrouped(
            List<List<Vec3>>[] faceFills, List<List<Vec3>>[] faceStrokes,
            int count, Func<int, int> groupId, Action<int, List<Seg>[]> acc,
            bool closeThickness, bool wallProfile,
            Func<int, bool> include = null,
            float thickMax = ThickMax, bool wideApparent = false)
        {
            Dictionary<int, List<Seg>[]> groups = new Dictionary<int, List<Seg>[]>();

            for (int i = 1; i <= count; i++)
            {
                if (include != null && !include(i)) continue;
                int gid = groupId(i);
                List<Seg>[] bags;
                if (!groups.TryGetValue(gid, out bags))
                {
                    bags = NewFaceBags();
                    groups[gid] = bags;
                }
                acc(i, bags);
            }

            foreach (List<Seg>[] bags in groups.Values)
                AppendLoops(faceFills, faceStrokes, bags, closeThickness, wallProfile,
                    thickMax: thickMax, wideApparent: wideApparent);
        }

        /// <summary>
        /// Reads polygon i with model coordinates mapped to world (x, z, -y); the five overloads
        /// differ only in the array type they accept.
        /// </summary>
        private static void AccFan(int np,
            MIBEZO.Core.Model.SurfaceFrameDouble2D x,
            MIBEZO.Core.Model.SurfaceFrameDouble2D y,
            MIBEZO.Core.Model.SurfaceFrameDouble2D z,
            int i, List<Seg>[] bags)
        {
            AccPlanar(np,
                j => x[i, j], j => z[i, j], j => -y[i, j], bags);
        }

        private static void AccFan(int np,
            MIBEZO.Core.Model.SurfaceShellDouble2D x,
            MIBEZO.Core.Model.SurfaceShellDouble2D y,
            MIBEZO.Core.Model.SurfaceShellDouble2D z,
            int i, List<Seg>[] bags)
        {
            AccPlanar(np,
                j => x[i, j], j => z[i, j], j => -y[i, j], bags);
        }

        private static void AccFan(int np,
            MIBEZO.Core.Model.SurfaceArchWallDouble2D x,
            MIBEZO.Core.Model.SurfaceArchWallDouble2D y,
            MIBEZO.Core.Model.SurfaceArchWallDouble2D z,
            int i, List<Seg>[] bags)
        {
            AccPlanar(np,
                j => x[i, j], j => z[i, j], j => -y[i, j], bags);
        }

        private static void AccFan(int np,
            MIBEZO.Core.Model.SurfaceStairDouble2D x,
            MIBEZO.Core.Model.SurfaceStairDouble2D y,
            MIBEZO.Core.Model.SurfaceStairDouble2D z,
            int i, List<Seg>[] bags)
        {
            AccPlanar(np,
                j => x[i, j], j => z[i, j], j => -y[i, j], bags);
        }

        private static void AccFan(int np,
            MIBEZO.Core.Model.SurfaceRoofDouble2D x,
            MIBEZO.Core.Model.SurfaceRoofDouble2D y,
            MIBEZO.Core.Model.SurfaceRoofDouble2D z,
            int i, List<Seg>[] bags)
        {
            AccPlanar(np,
                j => x[i, j], j => z[i, j], j => -y[i, j], bags);
        }

        /// <summary>
        /// Triangulates a 1-based polygon of np points and cuts every triangle against the box
        /// faces; polygons under three points add nothing.
        /// </summary>
        private static void AccPlanar(int np,
            Func<int, double> x, Func<int, double> y, Func<int, double> z,
            List<Seg>[] bags)
        {
            if (np < 3) return;
            List<GeometryPoint3> pts = new List<GeometryPoint3>(np);
            for (int v = 1; v <= np; v++)
                pts.Add(new GeometryPoint3(x(v), y(v), z(v)));

            List<GeometryTriangle> tris = PlanarTessellator.Tessellate(pts);
            foreach (GeometryTriangle tri in tris)
            {
                GeometryTriangle t = tri;
                AddTriangleCuts(
                    (float)t.A.X, (float)t.A.Y, (float)t.A.Z,
                    (float)t.B.X, (float)t.B.Y, (float)t.B.Z,
                    (float)t.C.X, (float)t.C.Y, (float)t.C.Z,
                    bags);
            }
        }

        /// <summary>
        /// Skips triangles whose world bounds miss the box's world bounds, padded by OnPlaneEps,
        /// then converts the vertices to local before cutting.
        /// </summary>
        private static void AddTriangleCuts(
            float ax, float ay, float az,
            float bx, float by, float bz,
            float cx, float cy, float cz,
            List<Seg>[] faceSegs)
        {
            float tMinX = Math.Min(ax, Math.Min(bx, cx));
            float tMaxX = Math.Max(ax, Math.Max(bx, cx));
            float tMinY = Math.Min(ay, Math.Min(by, cy));
            float tMaxY = Math.Max(ay, Math.Max(by, cy));
            float tMinZ = Math.Min(az, Math.Min(bz, cz));
            float tMaxZ = Math.Max(az, Math.Max(bz, cz));

            float wMinX, wMinY, wMinZ, wMaxX, wMaxY, wMaxZ;
            GlSectionBox.GetWorldAabb(out wMinX, out wMinY, out wMinZ, out wMaxX, out wMaxY, out wMaxZ);

            if (tMaxX < wMinX - OnPlaneEps || tMinX > wMaxX + OnPlaneEps) return;
            if (tMaxY < wMinY - OnPlaneEps || tMinY > wMaxY + OnPlaneEps) return;
            if (tMaxZ < wMinZ - OnPlaneEps || tMinZ > wMaxZ + OnPlaneEps) return;

            GlSectionBox.WorldToLocal(ax, ay, az, out ax, out ay, out az);
            GlSectionBox.WorldToLocal(bx, by, bz, out bx, out by, out bz);
            GlSectionBox.WorldToLocal(cx, cy, cz, out cx, out cy, out cz);

            AddFacePlaneCuts(new Vec3(ax, ay, az), new Vec3(bx, by, bz), new Vec3(cx, cy, cz), faceSegs);
        }

        /// <summary>
        /// Squared distance, so callers compare against MinSegKeep squared and avoid a square root.
        /// </summary>
        private static float SegLenSq(Vec3 a, Vec3 b)
        {
            float dx = a.X - b.X, dy = a.Y - b.Y, dz = a.Z - b.Z;
            return dx * dx + dy * dy + dz * dz;
        }

        /// <summary>
        /// Faces 0, 1, 4 and 5 have X or Z normals.
        /// </summary>
        private static bool IsVerticalCapFace(int face)
        {
            return face == 0 || face == 1 || face == 4 || face == 5;
        }

        /// <summary>
        /// True when both endpoints lie within OnPlaneEps of the face plane.
        /// </summary>
        private static bool EdgeOnFaceIndex(Vec3 a, Vec3 b, int face)
        {
            return VertexOnFaceIndex(a, face) && VertexOnFaceIndex(b, face);
        }

        private static bool VertexOnFaceIndex(Vec3 p, int face)
        {
            switch (face)
            {
                case 0: return Near(p.X, GlSectionBox.MinX);
                case 1: return Near(p.X, GlSectionBox.MaxX);
                case 2: return Near(p.Y, GlSectionBox.MinY);
                case 3: return Near(p.Y, GlSectionBox.MaxY);
                case 4: return Near(p.Z, GlSectionBox.MinZ);
                default: return Near(p.Z, GlSectionBox.MaxZ);
            }
        }

        private static bool Near(float v, float plane)
        {
            return Math.Abs(v - plane) <= OnPlaneEps;
        }

        /// <summary>
        /// Exact local coordinate of each face plane along its axis.
        /// </summary>
        private static float FaceCutPlane(int face)
        {
            switch (face)
            {
                case 0: return GlSectionBox.MinX;
                case 1: return GlSectionBox.MaxX;
                case 2: return GlSectionBox.MinY;
                case 3: return GlSectionBox.MaxY;
                case 4: return GlSectionBox.MinZ;
                default: return GlSectionBox.MaxZ;
            }
        }

        /// <summary>
        /// Face plane moved 0.002 outside the box: MinX = 1 gives 0.998, MaxX = 5 gives 5.002. A
        /// triangle flush with a face then lies wholly on one side and produces no segment; a
        /// crossing triangle is cut just outside, and FromUV puts its segment back on the exact
        /// face.
        /// </summary>
        private static float FacePlaneValue(int face)
        {
            const float eps = 0.002f;
            switch (face)
            {
                case 0: return GlSectionBox.MinX - eps;
                case 1: return GlSectionBox.MaxX + eps;
                case 2: return GlSectionBox.MinY - eps;
                case 3: return GlSectionBox.MaxY + eps;
                case 4: return GlSectionBox.MinZ - eps;
                default: return GlSectionBox.MaxZ + eps;
            }
        }

        /// <summary>
        /// Face rectangle in the (u, v) order used by ToUV: faces 0, 1 use (Y, Z), faces 2, 3 use
        /// (X, Z), faces 4, 5 use (X, Y).
        /// </summary>
        private static void FaceUvBoundsExact(int face,
            out float umin, out float umax, out float vmin, out float vmax)
        {
            if (face <= 1)
            {
                umin = GlSectionBox.MinY; umax = GlSectionBox.MaxY;
                vmin = GlSectionBox.MinZ; vmax = GlSectionBox.MaxZ;
            }
            else if (face <= 3)
            {
                umin = GlSectionBox.MinX; umax = GlSectionBox.MaxX;
                vmin = GlSectionBox.MinZ; vmax = GlSectionBox.MaxZ;
            }
            else
            {
                umin = GlSectionBox.MinX; umax = GlSectionBox.MaxX;
                vmin = GlSectionBox.MinY; vmax = GlSectionBox.MaxY;
            }
        }

        /// <summary>
        /// Local coordinate along the face's normal axis.
        /// </summary>
        private static float VertexOnFaceAxis(Vec3 p, int face)
        {
            if (face <= 1) return p.X;
            if (face <= 3) return p.Y;
            return p.Z;
        }

        /// <summary>
        /// Same rectangles as FaceUvBoundsExact, widened by 0.002 on every side.
        /// </summary>
        private static void FaceUvBounds(int face,
            out float umin, out float umax, out float vmin, out float vmax)
        {
            const float eps = 0.002f;
            if (face <= 1)
            {
                umin = GlSectionBox.MinY - eps; umax = GlSectionBox.MaxY + eps;
                vmin = GlSectionBox.MinZ - eps; vmax = GlSectionBox.MaxZ + eps;
            }
            else if (face <= 3)
            {
                umin = GlSectionBox.MinX - eps; umax = GlSectionBox.MaxX + eps;
                vmin = GlSectionBox.MinZ - eps; vmax = GlSectionBox.MaxZ + eps;
            }
            else
            {
                umin = GlSectionBox.MinX - eps; umax = GlSectionBox.MaxX + eps;
                vmin = GlSectionBox.MinY - eps; vmax = GlSectionBox.MaxY + eps;
            }
        }

        /// <summary>
        /// For each face, finds where a local triangle crosses the face plane and stores that
        /// crossing as a segment on the face. Vertices within 1e-4 of the plane count as on it.
        /// </summary>
        private static void AddFacePlaneCuts(Vec3 a, Vec3 b, Vec3 c, List<Seg>[] faceSegs)
        {
            Vec3[] tri = { a, b, c };
            for (int face = 0; face < 6; face++)
            {
                float plane = FacePlaneValue(face);
                int insideCt = 0, outsideCt = 0, planeCt = 0;
                int[] side = new int[3];
                float[] sd = new float[3];
                for (int i = 0; i < 3; i++)
                {
                    sd[i] = VertexOnFaceAxis(tri[i], face) - plane;
                    if (Math.Abs(sd[i]) <= 0.0001f)
                    {
                        side[i] = 0;
                        planeCt++;
                    }
                    else if (sd[i] > 0f)
                    {
                        side[i] = 1;
                        insideCt++;
                    }
                    else
                    {
                        side[i] = -1;
                        outsideCt++;
                    }
                }
                // No segment unless at least one vertex lies strictly on each side of the plane.
                // Triangles that only touch the plane, lie in it or miss it are skipped.
                if (planeCt == 3) continue;
                if (insideCt == 3 || outsideCt == 3) continue;
                if (insideCt == 0 || outsideCt == 0) continue;

                float umin, umax, vmin, vmax;
                FaceUvBounds(face, out umin, out umax, out vmin, out vmax);

                // The cases that pass give exactly two points: an on-plane vertex plus one edge
                // crossing, or two edge crossings.
                List<UV> pts = new List<UV>(4);
                for (int e = 0; e < 3; e++)
                {
                    int e2 = (e + 1) % 3;
                    if (side[e] == 0)
                    {
                        float qu, qv;
                        ToUV(face, tri[e], out qu, out qv);
                        pts.Add(new UV(qu, qv));
                    }
                    if (side[e] == 0 || side[e2] == 0)
                        continue;
                    if (side[e] == side[e2])
                        continue;
                    float denom = sd[e2] - sd[e];
                    // Interpolation parameter where the signed distance reaches zero, clamped to
                    // the edge.
                    float t = Math.Abs(denom) < 1e-12f ? 0f : (-sd[e] / denom);
                    if (t < 0f) t = 0f;
                    if (t > 1f) t = 1f;
                    Vec3 ip = new Vec3(
                        tri[e].X + (tri[e2].X - tri[e].X) * t,
                        tri[e].Y + (tri[e2].Y - tri[e].Y) * t,
                        tri[e].Z + (tri[e2].Z - tri[e].Z) * t);
                    float pu, pv;
                    ToUV(face, ip, out pu, out pv);
                    pts.Add(new UV(pu, pv));
                }
                if (pts.Count < 2) continue;

                // Keeps the farthest pair of points; with the two points found above this is
                // simply that pair.
                int ia = 0, ib = 1;
                float best = -1f;
                for (int i = 0; i < pts.Count; i++)
                    for (int j = i + 1; j < pts.Count; j++)
                    {
                        float du = pts[j].U - pts[i].U;
                        float dv = pts[j].V - pts[i].V;
                        float d2 = du * du + dv * dv;
                        if (d2 > best) { best = d2; ia = i; ib = j; }
                    }

                float u0 = pts[ia].U, v0 = pts[ia].V, u1 = pts[ib].U, v1 = pts[ib].V;
                // The segment is clipped to the slightly widened face rectangle and dropped if
                // nothing remains.
                if (!ClipUvSegRect(ref u0, ref v0, ref u1, ref v1, umin, umax, vmin, vmax))
                    continue;

                Vec3 s = FromUV(face, u0, v0);
                Vec3 sEnd = FromUV(face, u1, v1);
                if (SegLenSq(s, sEnd) < MinSegKeep * MinSegKeep) continue;
                faceSegs[face].Add(new Seg { A = s, B = sEnd });
            }
        }

        /// <summary>
        /// Adds the closed polygon edges of a UV outline to a face bag, wrapping from the last
        /// point back to the first and skipping edges shorter than MinSegKeep.
        /// </summary>
        private static void AddUvEdges(int face, List<UV> uv, List<Seg>[] faceSegs)
        {
            if (uv == null || uv.Count < 2) return;
            int n = uv.Count;
            for (int i = 0; i < n; i++)
            {
                UV p0 = uv[i], p1 = uv[(i + 1) % n];
                Vec3 s = FromUV(face, p0.U, p0.V);
                Vec3 e = FromUV(face, p1.U, p1.V);
                if (SegLenSq(s, e) < MinSegKeep * MinSegKeep) continue;
                faceSegs[face].Add(new Seg { A = s, B = e });
            }
        }

        /// <summary>Sutherland–Hodgman clip of a UV polygon against [umin,umax]×[vmin,vmax].</summary>
        private static List<UV> ClipUvPolyRect(List<UV> input, float umin, float umax, float vmin, float vmax)
        {
            // Each pass keeps one side of one rectangle edge, in the order u min, u max, v min, v
            // max; a polygon wholly outside comes back empty.
            List<UV> poly = input;
            poly = ClipUvPolyEdge(poly, 0, true, umin);
            poly = ClipUvPolyEdge(poly, 0, false, umax);
            poly = ClipUvPolyEdge(poly, 1, true, vmin);
            poly = ClipUvPolyEdge(poly, 1, false, vmax);
            return poly;
        }

        /// <summary>
        /// Keeps the part of a polygon whose coordinate on axis (0 = U, 1 = V) is at least, or at
        /// most, the plane value, with 1e-6 slack. Every edge that crosses the plane contributes
        /// its intersection point, so the output stays closed.
        /// </summary>
        private static List<UV> ClipUvPolyEdge(List<UV> input, int axis, bool keepGe, float plane)
        {
            List<UV> outPts = new List<UV>(input == null ? 0 : input.Count + 2);
            if (input == null || input.Count == 0)
                return outPts;

            UV prev = input[input.Count - 1];
            float pv = axis == 0 ? prev.U : prev.V;
            bool prevIn = keepGe ? (pv >= plane - 1e-6f) : (pv <= plane + 1e-6f);

            for (int i = 0; i < input.Count; i++)
            {
                UV cur = input[i];
                float cv = axis == 0 ? cur.U : cur.V;
                bool curIn = keepGe ? (cv >= plane - 1e-6f) : (cv <= plane + 1e-6f);

                if (curIn)
                {
                    if (!prevIn)
                        outPts.Add(IntersectUv(prev, cur, axis, plane));
                    outPts.Add(cur);
                }
                else if (prevIn)
                {
                    outPts.Add(IntersectUv(prev, cur, axis, plane));
                }

                prev = cur;
                prevIn = curIn;
            }

            return outPts;
        }

        /// <summary>
        /// Point where segment a–b meets the axis value, with the parameter clamped to [0, 1] and a
        /// zero-length span mapped to a.
        /// </summary>
        private static UV IntersectUv(UV a, UV b, int axis, float plane)
        {
            float ca = axis == 0 ? a.U : a.V;
            float cb = axis == 0 ? b.U : b.V;
            float delta = cb - ca;
            float t = Math.Abs(delta) < 1e-12f ? 0f : (plane - ca) / delta;
            if (t < 0f) t = 0f; if (t > 1f) t = 1f;
            return new UV(a.U + (b.U - a.U) * t, a.V + (b.V - a.V) * t);
        }

        /// <summary>Liang–Barsky clip of a UV segment to an axis-aligned rectangle.</summary>
        private static bool ClipUvSegRect(ref float u0, ref float v0, ref float u1, ref float v1,
            float umin, float umax, float vmin, float vmax)
        {
            float du = u1 - u0;
            float dv = v1 - v0;
            float t0 = 0f, t1 = 1f;

            // Example: u from -1 to 3 at v = 0.5 against [0, 2] × [0, 1]. The first test raises t0
            // to 0.25, the second lowers t1 to 0.75, and the v tests are parallel and inside, so
            // the result runs from u = 0 to u = 2.
            if (!ClipT(-du, u0 - umin, ref t0, ref t1)) return false;
            if (!ClipT(du, umax - u0, ref t0, ref t1)) return false;
            if (!ClipT(-dv, v0 - vmin, ref t0, ref t1)) return false;
            if (!ClipT(dv, vmax - v0, ref t0, ref t1)) return false;

            float nu0 = u0 + t0 * du, nv0 = v0 + t0 * dv;
            float nu1 = u0 + t1 * du, nv1 = v0 + t1 * dv;
            u0 = nu0; v0 = nv0; u1 = nu1; v1 = nv1;
            return true;
        }

        /// <summary>
        /// p is the direction component and q the distance to the boundary. A parallel segment
        /// survives only if it lies inside; otherwise the entering bound t0 or leaving bound t1 is
        /// tightened, and an empty interval returns false.
        /// </summary>
        private static bool ClipT(float p, float q, ref float t0, ref float t1)
        {
            if (Math.Abs(p) < 1e-12f)
                return q >= -1e-8f;
            float r = q / p;
            if (p < 0f)
            {
                if (r > t1) return false;
                if (r > t0) t0 = r;
            }
            else
            {
                if (r < t0) return false;
                if (r < t1) t1 = r;
            }
            return true;
        }

        /// <summary>
        /// Same one-sided polygon clip as ClipUvPolyEdge, applied to 3D points along axis 0, 1 or
        /// 2.
        /// </summary>
        private static List<Vec3> ClipPolyAxis(List<Vec3> input, int axis,
            bool keepGreaterOrEqual, float plane)
        {
            List<Vec3> outPts = new List<Vec3>(input.Count + 2);
            if (input.Count == 0) return outPts;
            Vec3 prev = input[input.Count - 1];
            bool prevIn = Inside(prev, axis, keepGreaterOrEqual, plane);
            for (int i = 0; i < input.Count; i++)
            {
                Vec3 cur = input[i];
                bool curIn = Inside(cur, axis, keepGreaterOrEqual, plane);
                if (curIn)
                {
                    if (!prevIn) outPts.Add(Intersect(prev, cur, axis, plane));
                    outPts.Add(cur);
                }
                else if (prevIn)
                {
                    outPts.Add(Intersect(prev, cur, axis, plane));
                }
                prev = cur;
                prevIn = curIn;
            }
            return outPts;
        }

        private static bool Inside(Vec3 p, int axis, bool keepGreaterOrEqual, float plane)
        {
            float v = axis == 0 ? p.X : (axis == 1 ? p.Y : p.Z);
            return keepGreaterOrEqual ? (v >= plane - 1e-6f) : (v <= plane + 1e-6f);
        }

        /// <summary>
        /// Point where a–b reaches the plane value on the axis, parameter clamped to [0, 1].
        /// </summary>
        private static Vec3 Intersect(Vec3 a, Vec3 b, int axis, float plane)
        {
            float ca = axis == 0 ? a.X : (axis == 1 ? a.Y : a.Z);
            float cb = axis == 0 ? b.X : (axis == 1 ? b.Y : b.Z);
            float delta = cb - ca;
            float t = Math.Abs(delta) < 1e-12f ? 0f : (plane - ca) / delta;
            if (t < 0f) t = 0f;
            if (t > 1f) t = 1f;
            return new Vec3(
                a.X + (b.X - a.X) * t,
                a.Y + (b.Y - a.Y) * t,
                a.Z + (b.Z - a.Z) * t);
        }

        /// <summary>
        /// Stitches segments into closed loops. Endpoints are merged by PKey into an undirected
        /// graph. From every unused edge a walk follows TryChooseNext, marking edges used, until it
        /// returns to its start, reaches a dead end or hits the 8000-step guard. Only closed walks
        /// with at least three distinct vertices that pass IsValidLoop are kept.
        /// </summary>
        private static List<List<Vec3>> BuildLoops(int faceIndex, List<Seg> segs)
        {
            List<List<Vec3>> result = new List<List<Vec3>>();
            if (segs == null || segs.Count == 0) return result;

            Dictionary<PKey, List<PKey>> adj = new Dictionary<PKey, List<PKey>>();
            Dictionary<PKey, Vec3> pos = new Dictionary<PKey, Vec3>();
            for (int si = 0; si < segs.Count; si++)
            {
                Seg s = segs[si];
                PKey a = new PKey(s.A), b = new PKey(s.B);
                // Segments collapsing to one grid key are dropped.
                if (a.Equals(b)) continue;

                Vec3 existing;
                // A repeated key stores the midpoint of its stored and new positions, so later
                // hits weigh more than earlier ones.
                if (pos.TryGetValue(a, out existing))
                    pos[a] = new Vec3(0.5f * (existing.X + s.A.X), 0.5f * (existing.Y + s.A.Y), 0.5f * (existing.Z + s.A.Z));
                else pos[a] = s.A;
                if (pos.TryGetValue(b, out existing))
                    pos[b] = new Vec3(0.5f * (existing.X + s.B.X), 0.5f * (existing.Y + s.B.Y), 0.5f * (existing.Z + s.B.Z));
                else pos[b] = s.B;

                AddAdj(adj, a, b);
                AddAdj(adj, b, a);
            }

            // EdgeId is order-independent, so an edge walked one way is also used in the other
            // direction.
            HashSet<long> used = new HashSet<long>();
            foreach (KeyValuePair<PKey, List<PKey>> kv in adj)
            {
                PKey start = kv.Key;
                foreach (PKey firstNext in kv.Value)
                {
                    long firstId = EdgeId(start, firstNext);
                    if (used.Contains(firstId)) continue;

                    List<PKey> path = new List<PKey>();
                    PKey prev = start, cur = firstNext;
                    used.Add(firstId);
                    path.Add(start);

                    int guard = 0;
                    bool closed = false;
                    while (guard++ < 8000)
                    {
                        path.Add(cur);

                        if (cur.Equals(start)) { closed = true; break; }

                        List<PKey> nbrs;
                        if (!adj.TryGetValue(cur, out nbrs) || nbrs.Count == 0)
                            break;

                        PKey chosen;
                        if (!TryChooseNext(faceIndex, prev, cur, nbrs, pos, used, out chosen))
                            break;

                        used.Add(EdgeId(cur, chosen));
                        prev = cur;
                        cur = chosen;
                    }

                    if (!closed) continue;
                    // The path holds the start twice, so fewer than four entries means fewer than
                    // three distinct vertices.
                    if (path.Count < 4) continue;

                    List<Vec3> loop = new List<Vec3>(path.Count);
                    for (int i = 0; i < path.Count - 1; i++)
                    {
                        Vec3 lp;
                        loop.Add(pos.TryGetValue(path[i], out lp) ? lp : path[i].ToVec());
                    }
                    if (loop.Count >= 3 && IsValidLoop(faceIndex, loop))
                        result.Add(loop);
                }
            }
            return result;
        }

        /// <summary>
        /// Picks the next node from cur by turning counterclockwise from the direction back toward
        /// prev and taking the first unused edge met. Heading +u, an edge toward -v scores π/2,
        /// straight ahead π, and toward +v 3π/2, so in a u-right, v-up frame the sharpest right
        /// turn wins. prev itself is excluded.
        /// </summary>
        private static bool TryChooseNext(
            int faceIndex, PKey prev, PKey cur, List<PKey> nbrs,
            Dictionary<PKey, Vec3> pos, HashSet<long> used, out PKey chosen)
        {
            chosen = default(PKey);
            float pu, pv, cu, cv;
            ToUV(faceIndex, pos[prev], out pu, out pv);
            ToUV(faceIndex, pos[cur], out cu, out cv);

            float dx = cu - pu, dy = cv - pv;
            float bx = -dx, by = -dy;

            float bestAng = float.MaxValue;
            bool found = false;
            PKey best = default(PKey);

            foreach (PKey n in nbrs)
            {
                if (n.Equals(prev)) continue;
                long id = EdgeId(cur, n);
                if (used.Contains(id)) continue;

                float nu, nv;
                ToUV(faceIndex, pos[n], out nu, out nv);
                float ex = nu - cu, ey = nv - cv;
                float len = (float)Math.Sqrt((double)(ex * ex + ey * ey));
                if (len < 1e-8f) continue;

                float ang = SignedAngle(bx, by, ex, ey);
                // Angles of MinLoopArea or less, including all clockwise ones, are moved up by 2π
                // so they rank last.
                if (ang <= MinLoopArea) ang += (float)(2 * Math.PI);

                if (ang < bestAng)
                {
                    bestAng = ang;
                    best = n;
                    found = true;
                }
            }

            if (!found) return false;
            chosen = best;
            return true;
        }

        /// <summary>
        /// Angle from vector a to vector b in (-π, π], positive counterclockwise.
        /// </summary>
        private static float SignedAngle(float ax, float ay, float bx, float by)
        {
            float cross = ax * by - ay * bx;
            float dot = ax * bx + ay * by;
            return (float)Math.Atan2((double)cross, (double)dot);
        }

        /// <summary>
        /// Rejects loops with absolute area under MinLoopArea. Loops whose smaller extent exceeds
        /// 0.5 must also fill at least 2% of their bounding box and must not have a longest edge
        /// above both 12 times the median and 0.75. Example: a 2 × 1 box holding area 0.03 is below
        /// 0.04 and is rejected. Every loop must then be free of self-crossings.
        /// </summary>
        private static bool IsValidLoop(int faceIndex, List<Vec3> loop)
        {
            int n = loop.Count;
            if (n < 3) return false;

            float[] u = new float[n];
            float[] v = new float[n];
            float minU = float.MaxValue, maxU = float.MinValue;
            float minV = float.MaxValue, maxV = float.MinValue;
            for (int i = 0; i < n; i++)
            {
                ToUV(faceIndex, loop[i], out u[i], out v[i]);
                if (u[i] < minU) minU = u[i];
                if (u[i] > maxU) maxU = u[i];
                if (v[i] < minV) minV = v[i];
                if (v[i] > maxV) maxV = v[i];
            }

            // Shoelace already returns half the cross sum, so area2 is the plain area despite its
            // name.
            float area2 = Math.Abs(Shoelace(u, v, n));
            if (area2 < MinLoopArea) return false;

            float span = Math.Min(maxU - minU, maxV - minV);
            if (span > 0.5f)
            {
                float boxArea = Math.Max(0f, maxU - minU) * Math.Max(0f, maxV - minV);
                if (boxArea > 1e-6f && area2 < boxArea * 0.02f)
                    return false;

                List<float> ds = new List<float>(n);
                for (int i = 0; i < n; i++)
                {
                    float dx = u[(i + 1) % n] - u[i];
                    float dy = v[(i + 1) % n] - v[i];
                    ds.Add((float)Math.Sqrt(dx * dx + dy * dy));
                }
                ds.Sort();
                // For an even count ds[Count / 2] is the upper middle value; edges 0.1, 0.1, 0.1
                // and 1.5 give median 0.1, and 1.5 exceeds 1.2 and 0.75, so the loop is rejected.
                float median = ds[ds.Count / 2];
                if (median > MinLoopArea)
                {
                    float maxEdge = ds[ds.Count - 1];
                    if (maxEdge > median * 12f && maxEdge > 0.75f)
                        return false;
                }
            }

            return !SelfIntersects(u, v, n);
        }

        /// <summary>
        /// Signed area, positive when (u, v) runs counterclockwise, summed in double to limit
        /// rounding.
        /// </summary>
        private static float Shoelace(float[] u, float[] v, int n)
        {
            double s = 0;
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                s += (double)u[i] * v[j] - (double)u[j] * v[i];
            }
            return (float)(0.5 * s);
        }

        /// <summary>
        /// Tests every pair of non-adjacent edges, including the wrap-around pair, for a proper
        /// crossing; edges that only touch or overlap collinearly do not count.
        /// </summary>
        private static bool SelfIntersects(float[] u, float[] v, int n)
        {
            for (int i = 0; i < n; i++)
            {
                int i2 = (i + 1) % n;
                for (int j = i + 1; j < n; j++)
                {
                    int j2 = (j + 1) % n;
                    if (i == j) continue;
                    if (i2 == j || j2 == i) continue;
                    if (i == 0 && j == n - 1) continue;
                    if (SegmentsCross(u[i], v[i], u[i2], v[i2], u[j], v[j], u[j2], v[j2]))
                        return true;
                }
            }
            return false;
        }

        private static bool SegmentsCross(float ax, float ay, float bx, float by,
            float cx, float cy, float dx, float dy)
        {
            float d1 = Cross(ax, ay, bx, by, cx, cy);
            float d2 = Cross(ax, ay, bx, by, dx, dy);
            float d3 = Cross(cx, cy, dx, dy, ax, ay);
            float d4 = Cross(cx, cy, dx, dy, bx, by);
            // True only when each segment's endpoints lie strictly on opposite sides of the
            // other's line.
            if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0)))
                return true;
            return false;
        }

        /// <summary>
        /// Z component of (a - o) × (p - o); positive when p lies to the left of the line from o to
        /// a.
        /// </summary>
        private static float Cross(float ox, float oy, float ax, float ay, float px, float py)
        {
            return (ax - ox) * (py - oy) - (ay - oy) * (px - ox);
        }

        /// <summary>
        /// Adds b to a's neighbour list once, so duplicate segments do not add parallel edges.
        /// </summary>
        private static void AddAdj(Dictionary<PKey, List<PKey>> adj, PKey a, PKey b)
        {
            List<PKey> lst;
            if (!adj.TryGetValue(a, out lst)) { lst = new List<PKey>(2); adj[a] = lst; }
            if (!lst.Contains(b)) lst.Add(b);
        }

        /// <summary>
        /// Orders the two keys lexicographically before hashing, so a–b and b–a give the same id.
        /// </summary>
        private static long EdgeId(PKey a, PKey b)
        {
            int cmp = Comparer(a, b);
            PKey lo = cmp <= 0 ? a : b;
            PKey hi = cmp <= 0 ? b : a;
            long ha = lo.X * 73856093L ^ lo.Y * 19349663L ^ lo.Z * 83492791L;
            long hb = hi.X * 73856093L ^ hi.Y * 19349663L ^ hi.Z * 83492791L;
            return ha * 31L + hb;
        }

        private static int Comparer(PKey a, PKey b)
        {
            if (a.X != b.X) return a.X.CompareTo(b.X);
            if (a.Y != b.Y) return a.Y.CompareTo(b.Y);
            return a.Z.CompareTo(b.Z);
        }

        /// <summary>
        /// Triangulates every fill loop of one kind into a flat per-face triangle list for drawing.
        /// </summary>
        private static List<Vec3>[] BakeFillTriangles(List<List<Vec3>>[] faceFills)
        {
            List<Vec3>[] perFace = new List<Vec3>[6];
            for (int fi = 0; fi < 6; fi++)
            {
                perFace[fi] = new List<Vec3>();
                List<List<Vec3>> loops = faceFills == null ? null : faceFills[fi];
                if (loops == null) continue;

                foreach (List<Vec3> loop in loops)
                    AppendFillTriangles(fi, loop, perFace[fi]);
            }
            return perFace;
        }

        /// <summary>
        /// One GL_TRIANGLES batch per kind and face, colored by kind; each vertex is nudged outward
        /// and mapped to world by EmitWorld.
        /// </summary>
        private static void DrawBakedFills()
        {
            if (_cachedFillTrisKind == null) return;

            for (int kind = 0; kind < CapKindCount; kind++)
            {
                List<Vec3>[] perFace = _cachedFillTrisKind[kind];
                if (perFace == null) continue;
                Gl.glColor4f(CapFillR[kind], CapFillG[kind], CapFillB[kind], 1f);
                for (int fi = 0; fi < 6; fi++)
                {
                    List<Vec3> tris = perFace[fi];
                    if (tris == null || tris.Count < 3) continue;
                    Gl.glBegin(Gl.GL_TRIANGLES);
                    for (int i = 0; i < tris.Count; i++)
                        EmitWorld(fi, tris[i].X, tris[i].Y, tris[i].Z);
                    Gl.glEnd();
                }
            }
        }

        /// <summary>
        /// Winds the loop to face outward, then triangulates it and appends three vertices per
        /// triangle to dest.
        /// </summary>
        private static void AppendFillTriangles(int faceIndex, List<Vec3> loop, List<Vec3> dest)
        {
            if (loop == null || dest == null) return;
            int n = loop.Count;
            if (n < 3) return;

            loop = EnsureOutwardWinding(faceIndex, loop);
            n = loop.Count;
            if (n < 3) return;

            List<GeometryPoint3> pts = new List<GeometryPoint3>(n);
            for (int i = 0; i < n; i++)
                pts.Add(new GeometryPoint3(loop[i].X, loop[i].Y, loop[i].Z));

            List<GeometryTriangle> tris = PlanarTessellator.Tessellate(pts);
            if (tris == null) return;

            foreach (GeometryTriangle tri in tris)
            {
                GeometryTriangle t = tri;
                dest.Add(new Vec3((float)t.A.X, (float)t.A.Y, (float)t.A.Z));
                dest.Add(new Vec3((float)t.B.X, (float)t.B.Y, (float)t.B.Z));
                dest.Add(new Vec3((float)t.C.X, (float)t.C.Y, (float)t.C.Z));
            }
        }

        /// <summary>
        /// Draws one closed outline in dark grey at width 1.25, then resets the width to 1.
        /// </summary>
        private static void StrokeLoop(int faceIndex, List<Vec3> loop)
        {
            int n = loop.Count;
            if (n < 3) return;

            Gl.glLineWidth(1.25f);
            Gl.glColor4f(0.22f, 0.22f, 0.24f, 1f);
            Gl.glBegin(Gl.GL_LINE_LOOP);
            for (int i = 0; i < n; i++)
                EmitWorld(faceIndex, loop[i].X, loop[i].Y, loop[i].Z);
            Gl.glEnd();
            Gl.glLineWidth(1f);
        }

        /// <summary>
        /// Smaller of the loop's u and v extents on the face.
        /// </summary>
        private static float LoopMinDim(int faceIndex, List<Vec3> loop)
        {
            float minU = float.MaxValue, maxU = float.MinValue;
            float minV = float.MaxValue, maxV = float.MinValue;
            for (int i = 0; i < loop.Count; i++)
            {
                float u, v;
                ToUV(faceIndex, loop[i], out u, out v);
                if (u < minU) minU = u;
                if (u > maxU) maxU = u;
                if (v < minV) minV = v;
                if (v > maxV) maxV = v;
            }
            return Math.Min(maxU - minU, maxV - minV);
        }

        /// <summary>
        /// Shifts a local point by CapNudge along the face's outward normal before mapping it to
        /// world; on face 1 with MaxX = 5, x = 5 becomes 5.0035. Caps therefore sit slightly
        /// outside the box face, not exactly on it.
        /// </summary>
        private static void EmitWorld(int faceIndex, float lx, float ly, float lz)
        {
            float nx, ny, nz;
            FaceOutward(faceIndex, out nx, out ny, out nz);
            lx += nx * CapNudge;
            ly += ny * CapNudge;
            lz += nz * CapNudge;
            float wx, wy, wz;
            GlSectionBox.LocalToWorld(lx, ly, lz, out wx, out wy, out wz);
            Gl.glVertex3f(wx, wy, wz);
        }

        /// <summary>
        /// The summed edge terms give a vector along the polygon normal scaled by twice its area.
        /// If it points against the face's outward normal the loop is returned reversed as a new
        /// list, otherwise unchanged.
        /// </summary>
        private static List<Vec3> EnsureOutwardWinding(int faceIndex, List<Vec3> loop)
        {
            if (loop == null || loop.Count < 3) return loop;

            float nx, ny, nz;
            FaceOutward(faceIndex, out nx, out ny, out nz);

            double sx = 0, sy = 0, sz = 0;
            for (int i = 0; i < loop.Count; i++)
            {
                Vec3 a = loop[i];
                Vec3 b = loop[(i + 1) % loop.Count];
                sx += (a.Y - b.Y) * (a.Z + b.Z);
                sy += (a.Z - b.Z) * (a.X + b.X);
                sz += (a.X - b.X) * (a.Y + b.Y);
            }

            double dot = sx * nx + sy * ny + sz * nz;
            if (dot >= 0)
                return loop;

            List<Vec3> rev = new List<Vec3>(loop.Count);
            for (int i = loop.Count - 1; i >= 0; i--)
                rev.Add(loop[i]);
            return rev;
        }

        /// <summary>
        /// Unit normal pointing out of the box for each face: -X, +X, -Y, +Y, -Z, +Z.
        /// </summary>
        private static void FaceOutward(int faceIndex, out float nx, out float ny, out float nz)
        {
            nx = ny = nz = 0f;
            switch (faceIndex)
            {
                case 0: nx = -1f; break;
                case 1: nx = 1f; break;
                case 2: ny = -1f; break;
                case 3: ny = 1f; break;
                case 4: nz = -1f; break;
                default: nz = 1f; break;
            }
        }

        /// <summary>
        /// Repeatedly merges near-collinear overlapping segments in (u, v). After each merge the
        /// scan restarts, and it stops when a full pass finds nothing or after 400 passes. Merged
        /// segments are placed back on the exact face plane.
        /// </summary>
        private static List<Seg> MergeCollinearSegs(int faceIndex, List<Seg> segs)
        {
            List<float> u0s = new List<float>(segs.Count), v0s = new List<float>(segs.Count);
            List<float> u1s = new List<float>(segs.Count), v1s = new List<float>(segs.Count);
            for (int i = 0; i < segs.Count; i++)
            {
                float u, v;
                ToUV(faceIndex, segs[i].A, out u, out v); u0s.Add(u); v0s.Add(v);
                ToUV(faceIndex, segs[i].B, out u, out v); u1s.Add(u); v1s.Add(v);
            }

            bool changed = true;
            int passes = 0;
            while (changed && passes++ < 400)
            {
                changed = false;
                for (int i = 0; i < u0s.Count; i++)
                {
                    for (int j = i + 1; j < u0s.Count; j++)
                    {
                        float mu0, mv0, mu1, mv1;
                        if (!TryMergeUvSeg(
                            u0s[i], v0s[i], u1s[i], v1s[i],
                            u0s[j], v0s[j], u1s[j], v1s[j],
                            out mu0, out mv0, out mu1, out mv1))
                            continue;

                        u0s[i] = mu0; v0s[i] = mv0; u1s[i] = mu1; v1s[i] = mv1;
                        u0s.RemoveAt(j); v0s.RemoveAt(j); u1s.RemoveAt(j); v1s.RemoveAt(j);
                        changed = true;
                        break;
                    }
                    if (changed) break;
                }
            }

            List<Seg> result = new List<Seg>(u0s.Count);
            for (int i = 0; i < u0s.Count; i++)
                result.Add(new Seg
                {
                    A = FromUV(faceIndex, u0s[i], v0s[i]),
                    B = FromUV(faceIndex, u1s[i], v1s[i])
                });
            return result;
        }

        /// <summary>
        /// Merges b into a when both are at least MinSegKeep long, their directions differ by under
        /// about 14° (|cos| ≥ 0.97), b's start lies within 0.03 of a's line, and their spans along
        /// a overlap or leave a gap of at most 0.02. Example: a (0,0)–(1,0) and b (1.01,0)–(2,0)
        /// give overlap -0.01, so the result is (0,0)–(2,0), measured along a's line.
        /// </summary>
        private static bool TryMergeUvSeg(
            float au0, float av0, float au1, float av1,
            float bu0, float bv0, float bu1, float bv1,
            out float mu0, out float mv0, out float mu1, out float mv1)
        {
            mu0 = mv0 = mu1 = mv1 = 0f;
            float adx = au1 - au0, ady = av1 - av0;
            float al = (float)Math.Sqrt((double)(adx * adx + ady * ady));
            float bdx = bu1 - bu0, bdy = bv1 - bv0;
            float bl = (float)Math.Sqrt((double)(bdx * bdx + bdy * bdy));
            if (al < MinSegKeep || bl < MinSegKeep) return false;
            adx /= al; ady /= al;
            float dot = (adx * bdx + ady * bdy) / bl;
            if (Math.Abs(dot) < 0.97f) return false;

            float s = Math.Abs((bu0 - au0) * (-ady) + (bv0 - av0) * adx);
            if (s > 0.03f) return false;

            float i0 = 0f, i1 = al;
            float j0 = (bu0 - au0) * adx + (bv0 - av0) * ady;
            float j1 = (bu1 - au0) * adx + (bv1 - av0) * ady;
            float jmn = Math.Min(i0, i1), jmx = Math.Max(i0, i1);
            float kmn = Math.Min(j0, j1), kmx = Math.Max(j0, j1);
            float overlap = Math.Min(jmx, kmx) - Math.Max(jmn, kmn);
            if (overlap < -0.02f) return false;

            float t0 = Math.Min(jmn, kmn), t1 = Math.Max(jmx, kmx);
            mu0 = au0 + adx * t0; mv0 = av0 + ady * t0;
            mu1 = au0 + adx * t1; mv1 = av0 + ady * t1;
            return true;
        }

        /// <summary>
        /// Finds pairs of near-parallel segments a member's thickness apart and closes them with
        /// two cross segments and a filled quad. A thickMax below ThickMin falls back to ThickMax.
        /// Wall profiles accept shorter segments, looser alignment and smaller overlaps than other
        /// profiles.
        /// </summary>
        private static void AddThicknessClosures(int faceIndex, List<Seg> segs,
            List<List<Vec3>> quads, bool wallProfile, float thickMax = ThickMax)
        {
            int n = segs.Count;
            if (n < 2) return;
            if (thickMax < ThickMin) thickMax = ThickMax;

            float longMin = wallProfile ? 0.008f : LongSegMin;
            float alignMin = wallProfile ? 0.88f : 0.97f;
            float overlapMin = wallProfile ? OnPlaneEps : 0.08f;
            float overlapFrac = wallProfile ? 0.08f : 0.35f;

            float[] u0 = new float[n], v0 = new float[n], u1 = new float[n], v1 = new float[n];
            float[] du = new float[n], dv = new float[n], len = new float[n];
            for (int i = 0; i < n; i++)
            {
                ToUV(faceIndex, segs[i].A, out u0[i], out v0[i]);
                ToUV(faceIndex, segs[i].B, out u1[i], out v1[i]);
                du[i] = u1[i] - u0[i]; dv[i] = v1[i] - v0[i];
                len[i] = (float)Math.Sqrt((double)(du[i] * du[i] + dv[i] * dv[i]));
                if (len[i] > 1e-8f) { du[i] /= len[i]; dv[i] /= len[i]; }
            }

            // The per-segment arrays hold only the first n segments, so closing segments appended
            // during pairing are not themselves paired in this call.
            if (wallProfile)
                AddMemberThicknessQuads(faceIndex, segs, quads,
                    u0, v0, u1, v1, du, dv, len, n, longMin, alignMin,
                    overlapMin, overlapFrac, thickMax);
            else
                AddExclusiveThicknessQuads(faceIndex, segs, quads,
                    u0, v0, u1, v1, du, dv, len, n, longMin, alignMin,
                    overlapMin, overlapFrac, thickMax, wallProfile: false);
        }

        /// <summary>
        /// Lets one segment join several quads. A first pass records each long segment's nearest
        /// qualifying partner, requiring overlap of at least 5% of the longer segment, plus the
        /// smallest such distance overall. The second pass keeps a pair only if its distance is
        /// close to those references and it is not a short, far-apart pair.
        /// </summary>
        private static void AddMemberThicknessQuads(int faceIndex, List<Seg> segs,
            List<List<Vec3>> quads,
            float[] u0, float[] v0, float[] u1, float[] v1,
            float[] du, float[] dv, float[] len, int n,
            float longMin, float alignMin, float overlapMin, float overlapFrac,
            float thickMax)
        {
            const float thickMin = ThickMin;
            float[] nearest = new float[n];
            for (int i = 0; i < n; i++)
                nearest[i] = float.MaxValue;

            for (int i = 0; i < n; i++)
            {
                if (len[i] < longMin) continue;
                for (int j = 0; j < n; j++)
                {
                    float dist, o0, o1;
                    if (!TryThicknessOverlap(i, j, u0, v0, u1, v1, du, dv, len,
                        alignMin, thickMin, thickMax, overlapMin, overlapFrac, out dist, out o0, out o1))
                        continue;
                    if (o1 - o0 < 0.05f * Math.Max(len[i], len[j])) continue;
                    if (dist < nearest[i]) nearest[i] = dist;
                }
            }

            float globalNearest = float.MaxValue;
            for (int i = 0; i < n; i++)
                if (nearest[i] < globalNearest) globalNearest = nearest[i];

            for (int i = 0; i < n; i++)
            {
                if (len[i] < longMin) continue;
                for (int j = i + 1; j < n; j++)
                {
                    if (len[j] < longMin) continue;

                    float dist, o0, o1;
                    if (!TryThicknessOverlap(i, j, u0, v0, u1, v1, du, dv, len,
                        alignMin, thickMin, thickMax, overlapMin, overlapFrac, out dist, out o0, out o1))
                        continue;

                    float refThick = NearestThicknessRef(nearest[i], nearest[j], dist);
                    // Tolerance is the larger of 0.025 and 10% of the reference: with a reference
                    // of 0.2, distances from 0.175 to 0.225 pass.
                    float eps = Math.Max(0.025f, 0.1f * refThick);
                    if (Math.Abs(dist - refThick) > eps)
                        continue;

                    // With a global nearest of 0.2, a pair 0.3 apart exceeds both 0.27 and 0.24
                    // and is skipped.
                    if (globalNearest < 1e+30f && dist > globalNearest * 1.35f
                        && dist > globalNearest + thickMin)
                        continue;

                    if (IsFarShortThicknessPair(len[i], len[j], dist))
                        continue;

                    EmitThicknessQuad(faceIndex, segs, quads,
                        u0, v0, u1, v1, du, dv, len, i, j, o0, o1, addWedge: true);
                }
            }
        }

        /// <summary>
        /// Smaller of the two recorded nearest distances, whichever is known, or the pair's own
        /// distance if neither segment recorded one.
        /// </summary>
        private static float NearestThicknessRef(float ni, float nj, float dist)
        {
            bool hi = ni < 1e+30f, hj = nj < 1e+30f;
            if (hi && hj) return Math.Min(ni, nj);
            if (hi) return ni;
            if (hj) return nj;
            return dist;
        }

        /// <summary>
        /// True when both segments are at most 0.55 long and lie more than 0.55 and more than 1.5
        /// times the longer length apart; lengths 0.3 and 0.4 at distance 0.7 qualify.
        /// </summary>
        private static bool IsFarShortThicknessPair(float lenI, float lenJ, float dist)
        {
            if (lenI > 0.55f || lenJ > 0.55f) return false;
            float longer = Math.Max(lenI, lenJ);
            return dist > 0.55f && dist > 1.5f * longer;
        }

        /// <summary>
        /// Measures j against i's line: the perpendicular distance of j's start, and j's span
        /// projected onto i clamped to [0, len i] as o0..o1. Example: i (0,0)–(2,0) and j
        /// (0.5,0.2)–(3,0.2) give dist 0.2 and overlap 0.5..2. Fails when alignment, distance
        /// range, minimum overlap or the fractional overlap (only applied when the shorter is at
        /// least 0.15) is not met.
        /// </summary>
        private static bool TryThicknessOverlap(int i, int j,
            float[] u0, float[] v0, float[] u1, float[] v1,
            float[] du, float[] dv, float[] len,
            float alignMin, float thickMin, float thickMax,
            float overlapMin, float overlapFrac,
            out float dist, out float o0, out float o1)
        {
            dist = o0 = o1 = 0f;
            if (i == j) return false;
            if (len[i] < 1e-8f || len[j] < 1e-8f) return false;
            if (Math.Abs(du[i] * du[j] + dv[i] * dv[j]) < alignMin) return false;

            dist = Math.Abs((u0[j] - u0[i]) * (-dv[i]) + (v0[j] - v0[i]) * du[i]);
            if (dist < thickMin || dist > thickMax) return false;

            float tj0 = (u0[j] - u0[i]) * du[i] + (v0[j] - v0[i]) * dv[i];
            float tj1 = (u1[j] - u0[i]) * du[i] + (v1[j] - v0[i]) * dv[i];
            o0 = Math.Max(0f, Math.Min(tj0, tj1));
            o1 = Math.Min(len[i], Math.Max(tj0, tj1));
            float ov = o1 - o0;
            float shorter = Math.Min(len[i], len[j]);
            if (ov < overlapMin) return false;
            if (shorter >= 0.15f && ov < overlapFrac * shorter) return false;
            return true;
        }

        /// <summary>
        /// Pairs each segment at most once: long segments are sorted by length descending and each
        /// takes its nearest unused partner. The wallProfile argument is passed on as the quad's
        /// addWedge flag.
        /// </summary>
        private static void AddExclusiveThicknessQuads(int faceIndex, List<Seg> segs,
            List<List<Vec3>> quads,
            float[] u0, float[] v0, float[] u1, float[] v1,
            float[] du, float[] dv, float[] len, int n,
            float longMin, float alignMin, float overlapMin, float overlapFrac,
            float thickMax, bool wallProfile)
        {
            bool[] used = new bool[n];
            int[] order = new int[n];
            int m = 0;
            for (int i = 0; i < n; i++)
                if (len[i] >= longMin) order[m++] = i;
            // Selection sort on the index list, longest first.
            for (int i = 0; i < m; i++)
            {
                int best = i;
                for (int k = i + 1; k < m; k++)
                    if (len[order[k]] > len[order[best]]) best = k;
                int t = order[i]; order[i] = order[best]; order[best] = t;
            }

            for (int oi = 0; oi < m; oi++)
            {
                int i = order[oi];
                if (used[i]) continue;

                int bestJ = -1;
                float bestDist = float.MaxValue, bestO0 = 0f, bestO1 = 0f;
                for (int j = 0; j < n; j++)
                {
                    if (j == i || used[j] || len[j] < longMin) continue;
                    float dist, o0, o1;
                    if (!TryThicknessOverlap(i, j, u0, v0, u1, v1, du, dv, len,
                        alignMin, ThickMin, thickMax, overlapMin, overlapFrac, out dist, out o0, out o1))
                        continue;
                    if (dist < bestDist)
                    {
                        bestDist = dist; bestJ = j; bestO0 = o0; bestO1 = o1;
                    }
                }
                if (bestJ < 0) continue;

                used[i] = used[bestJ] = true;
                EmitThicknessQuad(faceIndex, segs, quads,
                    u0, v0, u1, v1, du, dv, len, i, bestJ, bestO0, bestO1, wallProfile);
            }
        }

        /// <summary>
        /// Builds the quad between the overlap span on i and its perpendicular feet on j, adding
        /// the two cross segments as well so BuildLoops can close a loop through them. With the
        /// TryThicknessOverlap example this adds (0.5,0)–(0.5,0.2) and (2,0)–(2,0.2).
        /// </summary>
        private static void EmitThicknessQuad(int faceIndex, List<Seg> segs,
            List<List<Vec3>> quads,
            float[] u0, float[] v0, float[] u1, float[] v1,
            float[] du, float[] dv, float[] len,
            int i, int j, float o0, float o1, bool addWedge)
        {
            float ox0 = u0[i] + du[i] * o0, oy0 = v0[i] + dv[i] * o0;
            float ox1 = u0[i] + du[i] * o1, oy1 = v0[i] + dv[i] * o1;
            float fx0, fy0, fx1, fy1;
            FootOnSeg(ox0, oy0, u0[j], v0[j], u1[j], v1[j], out fx0, out fy0);
            FootOnSeg(ox1, oy1, u0[j], v0[j], u1[j], v1[j], out fx1, out fy1);

            Vec3 p0 = FromUV(faceIndex, ox0, oy0);
            Vec3 p1 = FromUV(faceIndex, ox1, oy1);
            Vec3 q0 = FromUV(faceIndex, fx0, fy0);
            Vec3 q1 = FromUV(faceIndex, fx1, fy1);

            segs.Add(new Seg { A = p0, B = q0 });
            segs.Add(new Seg { A = p1, B = q1 });
            quads.Add(new List<Vec3> { p0, p1, q1, q0 });

            if (addWedge)
                AddSlopedTopWedges(faceIndex, segs, quads,
                    u0[i], v0[i], u1[i], v1[i], len[i],
                    u0[j], v0[j], u1[j], v1[j], len[j],
                    du[i], dv[i], o0, o1);
        }

        /// <summary>
        /// Tries a triangular closure past each end of the overlap, high end first.
        /// </summary>
        private static void AddSlopedTopWedges(int faceIndex, List<Seg> segs,
            List<List<Vec3>> quads,
            float au0, float av0, float au1, float av1, float aLen,
            float bu0, float bv0, float bu1, float bv1, float bLen,
            float du, float dv, float o0, float o1)
        {
            TryAddWedgeBeyond(faceIndex, segs, quads,
                au0, av0, au1, av1, aLen,
                bu0, bv0, bu1, bv1, bLen,
                du, dv, o1, beyondHigh: true);
            TryAddWedgeBeyond(faceIndex, segs, quads,
                au0, av0, au1, av1, aLen,
                bu0, bv0, bu1, bv1, bLen,
                du, dv, o0, beyondHigh: false);
        }

        /// <summary>
        /// Adds a triangle where exactly one of the pair runs at least 0.015 beyond the overlap end
        /// o; when both stop short or both run past, nothing is added. Example: i (0,0)–(2,0) and j
        /// (0.5,0.2)–(3,0.2), low side: i runs 0.5 past o = 0.5, so the triangle (0,0), (0.5,0),
        /// (0.5,0.2) and the segment (0,0)–(0.5,0.2) are added.
        /// </summary>
        private static void TryAddWedgeBeyond(int faceIndex, List<Seg> segs,
            List<List<Vec3>> quads,
            float au0, float av0, float au1, float av1, float aLen,
            float bu0, float bv0, float bu1, float bv1, float bLen,
            float du, float dv, float o, bool beyondHigh)
        {
            float c = beyondHigh ? aLen : 0f;
            float bProj0 = (bu0 - au0) * du + (bv0 - av0) * dv;
            float bProj1 = (bu1 - au0) * du + (bv1 - av0) * dv;
            float b = beyondHigh
                ? Math.Max(bProj0, bProj1)
                : Math.Min(bProj0, bProj1);
            float gapA = beyondHigh ? (c - o) : (o - c);
            float gapB = beyondHigh ? (b - o) : (o - b);
            if (gapA < 0.015f && gapB < 0.015f) return;

            if (gapA < 0.015f || gapB < 0.015f)
            {
                float ox = au0 + du * c, oy = av0 + dv * c;
                float fx, fy;
                FootOnSeg(au0 + du * o, av0 + dv * o,
                    bu0, bv0, bu1, bv1, out fx, out fy);
                // b was taken from one of the two projections, so exact comparison picks the j
                // endpoint it came from.
                float mx = (b == bProj0) ? bu0 : bu1;
                float my = (b == bProj0) ? bv0 : bv1;

                if (gapA >= 0.015f)
                {
                    Vec3 p1 = FromUV(faceIndex, ox, oy);
                    Vec3 p2 = FromUV(faceIndex, au0 + du * o, av0 + dv * o);
                    Vec3 p3 = FromUV(faceIndex, fx, fy);
                    if (SegLenSq(p1, p2) < MinSegKeep * MinSegKeep) return;
                    segs.Add(new Seg { A = p1, B = p3 });
                    quads.Add(new List<Vec3> { p1, p2, p3 });
                }
                else
                {
                    Vec3 p1 = FromUV(faceIndex, mx, my);
                    Vec3 p2 = FromUV(faceIndex, fx, fy);
                    Vec3 p3 = FromUV(faceIndex, au0 + du * o, av0 + dv * o);
                    if (SegLenSq(p1, p2) < MinSegKeep * MinSegKeep) return;
                    segs.Add(new Seg { A = p3, B = p1 });
                    quads.Add(new List<Vec3> { p3, p2, p1 });
                }
                return;
            }
        }

        /// <summary>
        /// Pairs open ends: grid nodes used by exactly one segment. Each is joined to its nearest
        /// other open end between 0.02 and thickMax away, provided both ends' segments run roughly
        /// across the joining line. A quad is attempted between those two segments, and the joining
        /// segment is added either way.
        /// </summary>
        private static void CloseDanglingThicknessEnds(int faceIndex, List<Seg> segs,
            List<List<Vec3>> quads, float thickMax = ThickMax)
        {
            if (segs == null || segs.Count < 2) return;

            Dictionary<PKey, int> degree = new Dictionary<PKey, int>();
            Dictionary<PKey, Vec3> pos = new Dictionary<PKey, Vec3>();
            Dictionary<PKey, List<int>> incident = new Dictionary<PKey, List<int>>();

            for (int i = 0; i < segs.Count; i++)
            {
                PKey a = new PKey(segs[i].A), b = new PKey(segs[i].B);
                if (a.Equals(b)) continue;
                // The position recorded for a key is simply the last endpoint seen, without
                // averaging.
                pos[a] = segs[i].A; pos[b] = segs[i].B;
                int c;
                degree.TryGetValue(a, out c); degree[a] = c + 1;
                degree.TryGetValue(b, out c); degree[b] = c + 1;
                List<int> inc;
                if (!incident.TryGetValue(a, out inc)) { inc = new List<int>(2); incident[a] = inc; }
                inc.Add(i);
                if (!incident.TryGetValue(b, out inc)) { inc = new List<int>(2); incident[b] = inc; }
                inc.Add(i);
            }

            List<PKey> dangling = new List<PKey>();
            foreach (KeyValuePair<PKey, int> kv in degree)
                if (kv.Value == 1) dangling.Add(kv.Key);

            bool[] used = new bool[dangling.Count];
            for (int i = 0; i < dangling.Count; i++)
            {
                if (used[i]) continue;
                Vec3 pi = pos[dangling[i]];
                float pu, pv;
                ToUV(faceIndex, pi, out pu, out pv);

                int best = -1;
                float bestDist = float.MaxValue;
                for (int j = i + 1; j < dangling.Count; j++)
                {
                    if (used[j]) continue;
                    Vec3 pj = pos[dangling[j]];
                    float qu, qv;
                    ToUV(faceIndex, pj, out qu, out qv);
                    float du = qu - pu, dv = qv - pv;
                    float d = (float)Math.Sqrt((double)(du * du + dv * dv));
                    // |cos| < 0.45 in IncidentPerpendicularTo means an angle above about 63°
                    // between the segment and the joining line.
                    if (d < 0.02f || d > thickMax) continue;

                    if (!IncidentPerpendicularTo(faceIndex, incident, segs, dangling[i], du, dv))
                        continue;
                    if (!IncidentPerpendicularTo(faceIndex, incident, segs, dangling[j], du, dv))
                        continue;
                    if (d < bestDist) { bestDist = d; best = j; }
                }

                if (best < 0) continue;

                int sa = incident[dangling[i]][0];
                int sb = incident[dangling[best]][0];
                TryEmitPairQuad(faceIndex, segs, quads, sa, sb, thickMax);
                used[i] = used[best] = true;

                Vec3 a3 = pos[dangling[i]], b3 = pos[dangling[best]];
                segs.Add(new Seg { A = a3, B = b3 });
            }
        }

        /// <summary>
        /// Recomputes the (u, v) arrays over all current segments, closures included, and emits a
        /// quad without wedges when the two segments overlap by at least OnPlaneEps; fractional
        /// overlap is not required.
        /// </summary>
        private static void TryEmitPairQuad(int faceIndex, List<Seg> segs,
            List<List<Vec3>> quads, int i, int j, float thickMax = ThickMax)
        {
            if (quads == null || segs == null) return;
            if (i < 0 || j < 0 || i >= segs.Count || j >= segs.Count || i == j) return;

            int n = segs.Count;
            float[] u0 = new float[n], v0 = new float[n], u1 = new float[n], v1 = new float[n];
            float[] du = new float[n], dv = new float[n], len = new float[n];
            for (int k = 0; k < n; k++)
            {
                ToUV(faceIndex, segs[k].A, out u0[k], out v0[k]);
                ToUV(faceIndex, segs[k].B, out u1[k], out v1[k]);
                du[k] = u1[k] - u0[k]; dv[k] = v1[k] - v0[k];
                len[k] = (float)Math.Sqrt((double)(du[k] * du[k] + dv[k] * dv[k]));
                if (len[k] > 1e-8f) { du[k] /= len[k]; dv[k] /= len[k]; }
            }

            float dist, o0, o1;
            if (!TryThicknessOverlap(i, j,
                u0, v0, u1, v1, du, dv, len,
                0.88f, ThickMin, thickMax, OnPlaneEps, 0f,
                out dist, out o0, out o1))
                return;

            EmitThicknessQuad(faceIndex, segs, quads,
                u0, v0, u1, v1, du, dv, len, i, j, o0, o1, addWedge: false);
        }

        /// <summary>
        /// Checks only the first segment recorded at the node against the joining direction.
        /// </summary>
        private static bool IncidentPerpendicularTo(int faceIndex,
            Dictionary<PKey, List<int>> incident, List<Seg> segs,
            PKey key, float closeU, float closeV)
        {
            List<int> list;
            if (!incident.TryGetValue(key, out list) || list.Count == 0) return false;
            float cl = (float)Math.Sqrt((double)(closeU * closeU + closeV * closeV));
            if (cl < 1e-8f) return false;
            closeU /= cl; closeV /= cl;
            int seg = list[0];
            if (seg < 0 || seg >= segs.Count) return false;
            float u0, v0, u1, v1;
            ToUV(faceIndex, segs[seg].A, out u0, out v0);
            ToUV(faceIndex, segs[seg].B, out u1, out v1);
            float du2 = u1 - u0, dv2 = v1 - v0;
            float ml = (float)Math.Sqrt((double)(du2 * du2 + dv2 * dv2));
            if (ml < 1e-8f) return false;
            du2 /= ml; dv2 /= ml;
            return Math.Abs(du2 * closeU + dv2 * closeV) < 0.45f;
        }

        /// <summary>
        /// Wall profiles are split into outers and holes; other profiles treat every loop as its
        /// own outer. Only loops of four or more vertices are stroked, so triangles are filled but
        /// never outlined. A quad is dropped if an outer already covers it by IoU; when outers
        /// exist it must also sit inside one of them, outside its holes, to be kept.
        /// </summary>
        private static void EmitFilledProfiles(
            int faceIndex, List<List<Vec3>> loops, List<List<Vec3>> quads,
            List<List<Vec3>> fills, List<List<Vec3>> strokes, bool wallProfile)
        {
            List<List<Vec3>> outers = new List<List<Vec3>>();
            List<List<List<Vec3>>> holesOf = new List<List<List<Vec3>>>();

            if (wallProfile)
                PartitionOutersAndHoles(faceIndex, loops, outers, holesOf);
            else
            {
                foreach (List<Vec3> l in loops)
                {
                    outers.Add(l);
                    holesOf.Add(new List<List<Vec3>>());
                }
            }

            for (int i = 0; i < outers.Count; i++)
            {
                List<Vec3> outer = outers[i];
                List<List<Vec3>> holes = holesOf[i];
                if (strokes != null && IsSilhouetteLoop(outer))
                {
                    strokes.Add(outer);
                    foreach (List<Vec3> h in holes)
                        if (IsSilhouetteLoop(h)) strokes.Add(h);
                }

                if (holes.Count == 0)
                {
                    fills.Add(outer);
                    continue;
                }

                List<List<Vec3>> tris = TessellateOuterWithHoles(outer, holes);
                foreach (List<Vec3> tri in tris)
                    fills.Add(tri);
            }

            foreach (List<Vec3> quad in quads)
            {
                if (quad == null || quad.Count < 3) continue;
                if (LoopCoveredByQuad(faceIndex, quad, outers)) continue;
                if (outers.Count > 0 && !QuadInsideSolid(faceIndex, quad, outers, holesOf))
                    continue;
                fills.Add(quad);
                if (strokes != null && IsSilhouetteLoop(quad))
                    strokes.Add(quad);
            }
        }

        private static bool IsSilhouetteLoop(List<Vec3> loop)
        {
            return loop != null && loop.Count >= 4;
        }

        /// <summary>
        /// True when the quad's vertex average lies inside some outer and outside all of that
        /// outer's holes.
        /// </summary>
        private static bool QuadInsideSolid(int faceIndex, List<Vec3> quad,
            List<List<Vec3>> outers, List<List<List<Vec3>>> holesOf)
        {
            if (quad == null || quad.Count < 3 || outers == null || outers.Count == 0)
                return false;

            float cu = 0, cv = 0;
            int qn = quad.Count;
            for (int i = 0; i < qn; i++)
            {
                float u, v;
                ToUV(faceIndex, quad[i], out u, out v);
                cu += u; cv += v;
            }
            cu /= qn; cv /= qn;

            for (int oi = 0; oi < outers.Count; oi++)
            {
                List<Vec3> outer = outers[oi];
                int n = outer.Count;
                float[] u = new float[n], v = new float[n];
                for (int i = 0; i < n; i++)
                    ToUV(faceIndex, outer[i], out u[i], out v[i]);

                if (!PointInPolygon(cu, cv, u, v, n)) continue;

                List<List<Vec3>> holeList = (holesOf != null && oi < holesOf.Count)
                    ? holesOf[oi] : null;
                if (holeList != null)
                {
                    bool inHole = false;
                    for (int h = 0; h < holeList.Count; h++)
                    {
                        List<Vec3> hole = holeList[h];
                        if (hole == null || hole.Count < 3) continue;
                        int hn = hole.Count;
                        float[] hu = new float[hn], hv = new float[hn];
                        for (int i = 0; i < hn; i++)
                            ToUV(faceIndex, hole[i], out hu[i], out hv[i]);
                        if (PointInPolygon(cu, cv, hu, hv, hn))
                        {
                            inHole = true;
                            break;
                        }
                    }
                    if (inHole) continue;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sorts loops by area, largest first, and gives each loop the smallest larger loop that
        /// contains its vertex average, is not itself a hole, and is at least about 2% larger.
        /// Example: A (10) contains B (2), C (3) is separate; B checks C, then A, so B becomes a
        /// hole of A. Holes never parent other loops, so nesting is one level deep.
        /// </summary>
        private static void PartitionOutersAndHoles(int faceIndex, List<List<Vec3>> loops,
            List<List<Vec3>> outers, List<List<List<Vec3>>> holesOf)
        {
            if (loops == null || loops.Count == 0) return;

            int[] order = new int[loops.Count];
            float[] area = new float[loops.Count];
            for (int i = 0; i < loops.Count; i++)
            {
                order[i] = i;
                area[i] = Math.Abs(LoopArea(faceIndex, loops[i]));
            }
            Array.Sort(order, (a, b) => area[b].CompareTo(area[a]));

            int[] parent = new int[loops.Count];
            for (int i = 0; i < parent.Length; i++) parent[i] = -1;

            for (int r = 0; r < order.Length; r++)
            {
                int inner = order[r];
                for (int q = r - 1; q >= 0; q--)
                {
                    int outer = order[q];
                    if (parent[outer] != -1) continue;
                    if (area[inner] >= area[outer] * 0.98f) continue;
                    if (LoopContainsCentroid(faceIndex, loops[outer], loops[inner]))
                    {
                        parent[inner] = outer;
                        break;
                    }
                }
            }

            Dictionary<int, List<List<Vec3>>> holeMap = new Dictionary<int, List<List<Vec3>>>();
            for (int i = 0; i < loops.Count; i++)
            {
                if (parent[i] < 0) continue;
                List<List<Vec3>> hs;
                if (!holeMap.TryGetValue(parent[i], out hs))
                {
                    hs = new List<List<Vec3>>(); holeMap[parent[i]] = hs;
                }
                hs.Add(loops[i]);
            }

            for (int i = 0; i < loops.Count; i++)
            {
                if (parent[i] >= 0) continue;
                outers.Add(loops[i]);
                List<List<Vec3>> hl;
                if (!holeMap.TryGetValue(i, out hl))
                    hl = new List<List<Vec3>>();
                holesOf.Add(hl);
            }
        }

        /// <summary>
        /// Absolute loop area on the face plane.
        /// </summary>
        private static float LoopArea(int faceIndex, List<Vec3> loop)
        {
            if (loop == null || loop.Count < 3) return 0f;
            int n = loop.Count;
            float[] u = new float[n], v = new float[n];
            for (int i = 0; i < n; i++)
                ToUV(faceIndex, loop[i], out u[i], out v[i]);
            return Math.Abs(Shoelace(u, v, n));
        }

        /// <summary>
        /// Tests the inner loop's vertex average, not its area centroid, against the outer polygon.
        /// </summary>
        private static bool LoopContainsCentroid(int faceIndex, List<Vec3> outer, List<Vec3> inner)
        {
            if (outer == null || inner == null || inner.Count < 3 || outer.Count < 3)
                return false;

            float cu = 0, cv = 0;
            int inN = inner.Count;
            for (int i = 0; i < inN; i++)
            {
                float u, v;
                ToUV(faceIndex, inner[i], out u, out v);
                cu += u; cv += v;
            }
            cu /= inN; cv /= inN;

            int n = outer.Count;
            float[] u2 = new float[n], v2 = new float[n];
            for (int i = 0; i < n; i++)
                ToUV(faceIndex, outer[i], out u2[i], out v2[i]);
            return PointInPolygon(cu, cv, u2, v2, n);
        }

        /// <summary>
        /// Even-odd ray test: each edge crossing the horizontal line through the point to its right
        /// flips the result; points exactly on an edge may fall either way.
        /// </summary>
        private static bool PointInPolygon(float px, float py, float[] u, float[] v, int n)
        {
            bool inside = false;
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                if ((v[i] > py) != (v[j] > py) &&
                    (px < (u[j] - u[i]) * (py - v[i]) / (v[j] - v[i] == 0f ? 1e-12f : (v[j] - v[i])) + u[i]))
                    inside = !inside;
            }
            return inside;
        }

        /// <summary>
        /// Triangulates an outer loop with holes via PlanarTessellator; holes under three points
        /// are ignored, and each triangle comes back as a three-point loop.
        /// </summary>
        private static List<List<Vec3>> TessellateOuterWithHoles(List<Vec3> outer, List<List<Vec3>> holes)
        {
            List<List<Vec3>> result = new List<List<Vec3>>();
            if (outer == null || outer.Count < 3) return result;

            List<GeometryPoint3> outerPts = new List<GeometryPoint3>(outer.Count);
            for (int i = 0; i < outer.Count; i++)
                outerPts.Add(new GeometryPoint3(outer[i].X, outer[i].Y, outer[i].Z));

            List<IList<GeometryPoint3>> holePts = new List<IList<GeometryPoint3>>();
            if (holes != null)
            {
                foreach (List<Vec3> h in holes)
                {
                    if (h == null || h.Count < 3) continue;
                    List<GeometryPoint3> pts = new List<GeometryPoint3>(h.Count);
                    for (int i = 0; i < h.Count; i++)
                        pts.Add(new GeometryPoint3(h[i].X, h[i].Y, h[i].Z));
                    holePts.Add(pts);
                }
            }

            List<GeometryTriangle> tris = PlanarTessellator.Tessellate(outerPts, holePts);
            foreach (GeometryTriangle tri in tris)
            {
                GeometryTriangle t = tri;
                result.Add(new List<Vec3>
                {
                    new Vec3((float)t.A.X, (float)t.A.Y, (float)t.A.Z),
                    new Vec3((float)t.B.X, (float)t.B.Y, (float)t.B.Z),
                    new Vec3((float)t.C.X, (float)t.C.Y, (float)t.C.Z)
                });
            }
            return result;
        }

        /// <summary>
        /// Closest point on segment a–b to p, clamped to the ends. Example: p (1, 1) on (0,0)–(2,0)
        /// gives (1, 0); p (3, 1) gives (2, 0).
        /// </summary>
        private static void FootOnSeg(float px, float py, float ax, float ay, float bx, float by,
            out float qx, out float qy)
        {
            float dx = bx - ax, dy = by - ay;
            float len2 = dx * dx + dy * dy;
            float t = len2 < 1e-16f ? 0f : ((px - ax) * dx + (py - ay) * dy) / len2;
            if (t < 0f) t = 0f;
            if (t > 1f) t = 1f;
            qx = ax + dx * t;
            qy = ay + dy * t;
        }

        /// <summary>
        /// Compares bounding boxes only: loop box 1 × 1 and quad box 1 × 0.8 inside it give IoU
        /// 0.8, above 0.7, so the loop counts as covered.
        /// </summary>
        private static bool LoopCoveredByQuad(int faceIndex, List<Vec3> loop, List<List<Vec3>> quads)
        {
            if (quads == null || quads.Count == 0) return false;
            float loMinU, loMinV, loMaxU, loMaxV;
            LoopAabb(faceIndex, loop, out loMinU, out loMinV, out loMaxU, out loMaxV);

            for (int q = 0; q < quads.Count; q++)
            {
                float qMinU, qMinV, qMaxU, qMaxV;
                LoopAabb(faceIndex, quads[q], out qMinU, out qMinV, out qMaxU, out qMaxV);

                float iou = AabbIoU(
                    loMinU, loMinV, loMaxU, loMaxV,
                    qMinU, qMinV, qMaxU, qMaxV);

                if (iou > 0.70f)
                    return true;
            }
            return false;
        }

        private static void LoopAabb(int faceIndex, List<Vec3> loop,
            out float minU, out float minV, out float maxU, out float maxV)
        {
            minU = minV = float.MaxValue;
            maxU = maxV = float.MinValue;
            for (int i = 0; i < loop.Count; i++)
            {
                float u, v;
                ToUV(faceIndex, loop[i], out u, out v);
                if (u < minU) minU = u;
                if (u > maxU) maxU = u;
                if (v < minV) minV = v;
                if (v > maxV) maxV = v;
            }
        }

        /// <summary>
        /// Intersection over union of two rectangles; returns 0 when the union is tiny.
        /// </summary>
        private static float AabbIoU(
            float a0u, float a0v, float a1u, float a1v,
            float b0u, float b0v, float b1u, float b1v)
        {
            float inter0u = Math.Max(a0u, b0u);
            float inter0v = Math.Max(a0v, b0v);
            float inter1u = Math.Min(a1u, b1u);
            float inter1v = Math.Min(a1v, b1v);

            float iw = Math.Max(0f, inter1u - inter0u);
            float ih = Math.Max(0f, inter1v - inter0v);
            float inter = iw * ih;

            float wA = Math.Max(0f, a1u - a0u) * Math.Max(0f, a1v - a0v);
            float wB = Math.Max(0f, b1u - b0u) * Math.Max(0f, b1v - b0v);
            float union = wA + wB - inter;
            if (union < 1e-10f) return 0f;
            return inter / union;
        }

        /// <summary>
        /// Moves each vertex by amount along the bisector of its two edge normals. The normals are
        /// flipped to match the winding, so counterclockwise and clockwise loops both move outward.
        /// An amount of at most 1e-6 returns a plain copy.
        /// </summary>
        private static List<Vec3> OutsetLoop(int faceIndex, List<Vec3> loop, float amount)
        {
            int n = loop.Count;
            List<Vec3> result = new List<Vec3>(n);
            if (amount <= 1e-6f || n < 3)
            {
                result.AddRange(loop);
                return result;
            }

            float[] u = new float[n], v = new float[n];
            for (int i = 0; i < n; i++)
                ToUV(faceIndex, loop[i], out u[i], out v[i]);

            float area2 = Shoelace(u, v, n);
            float sign = area2 >= 0f ? 1f : -1f;

            for (int i = 0; i < n; i++)
            {
                int ip = (i + n - 1) % n;
                int in_ = (i + 1) % n;
                float ex1u = u[i] - u[ip], ex1v = v[i] - v[ip];
                float ex2u = u[in_] - u[i], ex2v = v[in_] - v[i];

                float l1 = (float)Math.Sqrt(ex1u * ex1u + ex1v * ex1v);
                float l2 = (float)Math.Sqrt(ex2u * ex2u + ex2v * ex2v);

                float nu0 = 0f, nv0 = 0f, nu1 = 0f, nv2 = 0f;
                if (l1 > 1e-8f) { nu0 = sign * ex1v / l1; nv0 = sign * (-ex1u) / l1; }
                if (l2 > 1e-8f) { nu1 = sign * ex2v / l2; nv2 = sign * (-ex2u) / l2; }

                float bu = nu0 + nu1, bv = nv0 + nv2;
                float bl = (float)Math.Sqrt(bu * bu + bv * bv);
                float ou = u[i], ovv = v[i];
                if (bl > 1e-8f)
                {
                    ou += bu / bl * amount;
                    ovv += bv / bl * amount;
                }
                result.Add(FromUV(faceIndex, ou, ovv));
            }
            return result;
        }

        /// <summary>
        /// Inverse of ToUV, placing the point on the exact face plane from FaceCutPlane.
        /// </summary>
        private static Vec3 FromUV(int faceIndex, float u, float v)
        {
            float cut = FaceCutPlane(faceIndex);
            switch (faceIndex)
            {
                case 0: return new Vec3(cut, u, v);
                case 1: return new Vec3(cut, u, v);
                case 2: return new Vec3(u, cut, v);
                case 3: return new Vec3(u, cut, v);
                case 4: return new Vec3(u, v, cut);
                default: return new Vec3(u, v, cut);
            }
        }

        /// <summary>
        /// Returns index triples for a counterclockwise polygon by repeatedly cutting off the first
        /// ear found. If no ear is found or the n² guard runs out, the remaining part stays
        /// untriangulated.
        /// </summary>
        private static List<int> EarClip(float[] u, float[] v, int n)
        {
            List<int> tris = new List<int>(Math.Max(0, (n - 2) * 3));
            if (n == 3)
            {
                tris.Add(0); tris.Add(1); tris.Add(2);
                return tris;
            }

            List<int> idx = new List<int>(n);
            for (int i = 0; i < n; i++) idx.Add(i);

            int guard = 0;
            while (idx.Count > 3 && guard++ < n * n)
            {
                bool earFound = false;
                int m = idx.Count;
                for (int k = 0; k < m; k++)
                {
                    int i0 = idx[(k + m - 1) % m];
                    int i1 = idx[k];
                    int i2 = idx[(k + 1) % m];
                    if (!IsEar(u, v, idx, i0, i1, i2))
                        continue;

                    tris.Add(i0); tris.Add(i1); tris.Add(i2);
                    idx.RemoveAt(k);
                    earFound = true;
                    break;
                }
                if (!earFound)
                    break;
            }

            if (idx.Count == 3)
            {
                tris.Add(idx[0]); tris.Add(idx[1]); tris.Add(idx[2]);
            }
            return tris;
        }

        /// <summary>
        /// An ear needs a strictly counterclockwise corner and no other remaining vertex inside or
        /// on its triangle.
        /// </summary>
        private static bool IsEar(float[] u, float[] v, List<int> idx, int i0, int i1, int i2)
        {
            float ax = u[i0], ay = v[i0];
            float bx = u[i1], by = v[i1];
            float cx = u[i2], cy = v[i2];
            float cross = Cross(ax, ay, bx, by, cx, cy);
            if (cross <= 1e-10f) return false;

            for (int i = 0; i < idx.Count; i++)
            {
                int k = idx[i];
                if (k == i0 || k == i1 || k == i2) continue;
                if (PointInTri(u[k], v[k], ax, ay, bx, by, cx, cy))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Inside when the point lies on no strictly opposite sides of the three edges, so boundary
        /// points count as inside.
        /// </summary>
        private static bool PointInTri(float px, float py,
            float ax, float ay, float bx, float by, float cx, float cy)
        {
            float d1 = Cross(ax, ay, bx, by, px, py);
            float d2 = Cross(bx, by, cx, cy, px, py);
            float d3 = Cross(cx, cy, ax, ay, px, py);
            bool hasNeg = d1 < 0f || d2 < 0f || d3 < 0f;
            bool hasPos = d1 > 0f || d2 > 0f || d3 > 0f;
            return !(hasNeg && hasPos);
        }

        /// <summary>
        /// Drops the face's normal axis: faces 0, 1 give (Y, Z), faces 2, 3 give (X, Z), faces 4, 5
        /// give (X, Y).
        /// </summary>
        private static void ToUV(int faceIndex, Vec3 p, out float u, out float v)
        {
            switch (faceIndex)
            {
                case 0:
                case 1:
                    u = p.Y; v = p.Z;
                    break;
                case 2:
                case 3:
                    u = p.X; v = p.Z;
                    break;
                default:
                    u = p.X; v = p.Y;
                    break;
            }
        }
    }
}
