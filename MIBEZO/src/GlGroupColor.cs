/*
 * Colors frames, shells, architectural walls and stairs by the first group assigned to each, and
 * draws enhanced architectural submeshes in those colors while group coloring is on. Each Try
 * lookup checks Active and a 1-based index, then passes the element's first group id to TryRgb,
 * which clamps the group's color bytes and scales them to 0..1. TryDrawEnhanced resolves one color
 * per triangle owner, then emits immediate-mode triangles, skipping owners removed by visibility
 * filters, the slice plane or an active grip edit. Stamp folds group colors and per-element
 * first-group ids into a single hash value.
 */
using System;
using System.Collections.Generic;
using Tao.OpenGl;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// OpenGL coloring by group material color, used when <see cref="Myglobals.ColorbyGroups"/> is on.
    /// </summary>
    internal static class GlGroupColor
    {
        /// <summary>
        /// True only when ColorbyGroups is exactly 1; any other value turns off every lookup and
        /// makes TryDrawEnhanced return false.
        /// </summary>
        public static bool Active
        {
            get { return Myglobals.ColorbyGroups == 1; }
        }

        /// <summary>
        /// Indexes are 1-based, so 0 or a negative index fails; only group slot 1 is read, so an
        /// element in several groups takes its first group's color.
        /// </summary>
        public static bool TryFrame(int index, out float r, out float g, out float b)
        {
            // The outputs are zeroed first because C# requires out parameters to be assigned
            // before each early return; callers get black with false.
            r = g = b = 0f;
            if (!Active || index < 1)
                return false;
            // A group count of zero or less means the frame has no group, so no color is produced.
            if (StructuralModelAnalysisBridge.GetFrameGroupNUM(index) <= 0)
                return false;
            return TryRgb(StructuralModelAnalysisBridge.GetFrameGroupIN(index, 1), out r, out g, out b);
        }

        public static bool TryShell(int index, out float r, out float g, out float b)
        {
            r = g = b = 0f;
            if (!Active || index < 1)
                return false;
            if (StructuralModelAnalysisBridge.GetShellGroupNUM(index) <= 0)
                return false;
            return TryRgb(StructuralModelAnalysisBridge.GetShellGroupIN(index, 1), out r, out g, out b);
        }

        /// <summary>
        /// Wall records come from ShellArchStoreAccess rather than the bridge; a missing or null
        /// record fails like an ungrouped wall.
        /// </summary>
        public static bool TryArchWall(int index, out float r, out float g, out float b)
        {
            r = g = b = 0f;
            if (!Active || index < 1)
                return false;
            MIBEZO.Classes.StructuralShellArchElement wall;
            if (!ShellArchStoreAccess.TryGetShellArch(index, out wall) || wall == null)
                return false;
            if (wall.GroupInCount <= 0)
                return false;
            return TryRgb(ShellArchStoreAccess.GetGroupIn(wall, 1), out r, out g, out b);
        }

        /// <summary>
        /// Stairs live in the main form's array, which is read from slot 1, so the index must be
        /// below its length; any exception, such as a GroupIN array too short for slot 1, becomes
        /// false.
        /// </summary>
        public static bool TryStair(int index, out float r, out float g, out float b)
        {
            r = g = b = 0f;
            if (!Active || index < 1)
                return false;
            try
            {
                MainForm frm = MainForm.TryGetMainForm();
                if (frm == null || frm.StairElement == null || index >= frm.StairElement.Length)
                    return false;
                StairElements st = frm.StairElement[index];
                if (st == null || st.GroupNUM <= 0 || st.GroupIN == null)
                    return false;
                return TryRgb(st.GroupIN[1], out r, out g, out b);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the fixed 0x51C0 when inactive; otherwise it folds values as h = h * 31 + x,
        /// wrapping on overflow inside unchecked. With no groups, frames, shells, walls or stair
        /// form, h is 0x6A11 (27153) * 31 + 0 = 841743.
        /// </summary>
        public static int Stamp()
        {
            if (!Active)
                return unchecked(0x51C0);
            unchecked
            {
                int h = 0x6A11;
                try
                {
                    int gn = GroupsElements.Number;
                    h = h * 31 + gn;
                    for (int i = 1; i <= gn; i++)
                    {
                        h = h * 31 + GroupsElements.ColorR[i];
                        // G and B are shifted before folding, so at their steps a G of 1 adds 256
                        // and a B of 1 adds 65536.
                        h = h * 31 + (GroupsElements.ColorG[i] << 8);
                        h = h * 31 + (GroupsElements.ColorB[i] << 16);
                    }
                    int fc = StructuralModelAnalysisBridge.GetFrameCount();
                    for (int i = 1; i <= fc; i++)
                    {
                        if (StructuralModelAnalysisBridge.GetFrameGroupNUM(i) <= 0)
                            continue;
                        // Each grouped element adds its index and its first group id, so moving an
                        // element to another group changes h; ungrouped elements add nothing.
                        h = h * 31 + i;
                        h = h * 31 + StructuralModelAnalysisBridge.GetFrameGroupIN(i, 1);
                    }
                    int sc = StructuralModelAnalysisBridge.GetShellCount();
                    for (int i = 1; i <= sc; i++)
                    {
                        if (StructuralModelAnalysisBridge.GetShellGroupNUM(i) <= 0)
                            continue;
                        h = h * 31 + i;
                        h = h * 31 + StructuralModelAnalysisBridge.GetShellGroupIN(i, 1);
                    }
                    for (int i = 1; i <= ShellArch.Number; i++)
                    {
                        MIBEZO.Classes.StructuralShellArchElement w;
                        if (!ShellArchStoreAccess.TryGetShellArch(i, out w) || w == null)
                            continue;
                        if (w.GroupInCount <= 0)
                            continue;
                        h = h * 31 + i;
                        h = h * 31 + ShellArchStoreAccess.GetGroupIn(w, 1);
                    }
                    MainForm sf = MainForm.TryGetMainForm();
                    if (sf != null && sf.StairElement != null)
                    {
                        // The loop bound is clamped to Length - 1, so a Stair.Number larger than
                        // the array never indexes past its end.
                        int top = Math.Min(Stair.Number, sf.StairElement.Length - 1);
                        for (int i = 1; i <= top; i++)
                        {
                            StairElements st = sf.StairElement[i];
                            if (st == null || st.GroupNUM <= 0 || st.GroupIN == null)
                                continue;
                            h = h * 31 + i;
                            h = h * 31 + st.GroupIN[1];
                        }
                    }
                }
                catch
                {
                }
                // If any read throws, the empty catch keeps the hash built up to that point and
                // returns it.
                return h;
            }
        }

        /// <summary>
        /// Returns false and emits nothing when inactive, the mesh is null, the material is
        /// unsupported or skipped, the submesh is missing or has fewer than 3 indices, or no owner
        /// has a group color. On true it leaves no shader bound, lighting set by lit, and the GL
        /// color changed.
        /// </summary>
        public static bool TryDrawEnhanced(MIBEZO.OpenGL.Enhanced.EnhancedArchMesh mesh, MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial material, float fallbackR, float fallbackG, float fallbackB, float alpha, bool lit)
        {
            if (!Active || mesh == null)
                return false;
            if (!Supports(material))
                return false;
            if (GlSchematicView.ShouldSkipEnhancedMaterial(material))
                return false;
            MIBEZO.OpenGL.Enhanced.EnhancedArchSubmesh sub;
            if (!mesh.Submeshes.TryGetValue(material, out sub) || sub == null)
                return false;
            if (sub.Indices == null || sub.TriangleOwners == null || sub.Indices.Count < 3)
                return false;

            // First pass does one lookup per distinct owner; a null entry marks an owner with no
            // group color so it is not looked up again and is drawn in the fallback color.
            Dictionary<int, float[]> colors = new Dictionary<int, float[]>();
            bool any = false;
            int triCount = sub.TriangleOwners.Count;
            for (int t = 0; t < triCount; t++)
            {
                int owner = sub.TriangleOwners[t];
                if (colors.ContainsKey(owner))
                    continue;
                float cr, cg, cb;
                if (TryOwner(material, owner, out cr, out cg, out cb))
                {
                    colors[owner] = new float[] { cr, cg, cb };
                    any = true;
                }
                else
                {
                    colors[owner] = null;
                }
            }
            if (!any)
                return false;

            // An owner being edited through a grip is left out; 0 means none, since owner indexes
            // start at 1.
            int omit = OmitOwner(material);
            bool sliceFilter = GlExplorerSectionNav.ShouldFilterForSlicePlane;
            bool frameFilter = material == MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.StructuralFrame && GlVisibility.NeedsPartialStructuralFrameFilter();
            bool slabFilter = material == MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Slab && GlVisibility.NeedsPartialSlabFilter();

            // The shader is unbound because the triangles below use fixed-function glBegin,
            // glColor4f and glNormal3f.
            MIBEZO.OpenGL.Modern.GlShaderProgram.UseNone();
            if (lit)
                GlSceneLighting.EnableArchitecturalLighting();
            else
                Gl.glDisable(Gl.GL_LIGHTING);

            Gl.glBegin(Gl.GL_TRIANGLES);
            for (int t = 0; t < triCount; t++)
            {
                int owner = sub.TriangleOwners[t];
                if (omit > 0 && owner == omit)
                    continue;
                if (frameFilter && !GlVisibility.IsFrameIndexVisible(owner))
                    continue;
                if (slabFilter && !GlVisibility.IsShellIndexVisible(owner))
                    continue;
                if (sliceFilter && !GlExplorerSectionNav.PassesElevationPlaneEnhancedOwner(material, owner))
                    continue;
                // Triangle t reads indices 3t to 3t + 2; for t = 4 that is 12, 13 and 14, which
                // needs Count of at least 15, and once indices run out the loop stops.
                int baseIndex = t * 3;
                if (baseIndex + 2 >= sub.Indices.Count)
                    break;

                float[] c;
                if (!colors.TryGetValue(owner, out c) || c == null)
                    Gl.glColor4f(fallbackR, fallbackG, fallbackB, alpha);
                else
                    Gl.glColor4f(c[0], c[1], c[2], alpha);

                MIBEZO.OpenGL.Enhanced.EnhancedArchVertex v0 = mesh.Vertices[sub.Indices[baseIndex]];
                MIBEZO.OpenGL.Enhanced.EnhancedArchVertex v1 = mesh.Vertices[sub.Indices[baseIndex + 1]];
                MIBEZO.OpenGL.Enhanced.EnhancedArchVertex v2 = mesh.Vertices[sub.Indices[baseIndex + 2]];
                if (lit)
                {
                    // The face normal is the cross product (v1 - v0) x (v2 - v0) scaled to unit
                    // length; for v0 = (0,0,0), v1 = (1,0,0), v2 = (0,1,0) it is (0,0,1). A
                    // degenerate triangle with squared length below 1e-20 would divide by almost
                    // zero, so it is skipped when lit.
                    float ux = v1.X - v0.X;
                    float uy = v1.Y - v0.Y;
                    float uz = v1.Z - v0.Z;
                    float wx = v2.X - v0.X;
                    float wy = v2.Y - v0.Y;
                    float wz = v2.Z - v0.Z;
                    float nx = uy * wz - uz * wy;
                    float ny = uz * wx - ux * wz;
                    float nz = ux * wy - uy * wx;
                    float lenSq = nx * nx + ny * ny + nz * nz;
                    if (lenSq < 1e-20f)
                        continue;
                    float inv = 1f / (float)Math.Sqrt(lenSq);
                    Gl.glNormal3f(nx * inv, ny * inv, nz * inv);
                }
                // Unlit triangles are emitted without a normal, degenerate ones included.
                Gl.glVertex3f(v0.X, v0.Y, v0.Z);
                Gl.glVertex3f(v1.X, v1.Y, v1.Z);
                Gl.glVertex3f(v2.X, v2.Y, v2.Z);
            }
            // Each continue and the break keep control inside the loop, so glEnd always closes the
            // glBegin before returning.
            Gl.glEnd();
            return true;
        }

        /// <summary>
        /// These four materials are exactly the ones TryOwner maps to a lookup.
        /// </summary>
        private static bool Supports(MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial material)
        {
            return material == MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Wall
                || material == MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Slab
                || material == MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.StructuralFrame
                || material == MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Stair;
        }

        /// <summary>
        /// The owner value is an index into a different store per material: shell arch for Wall,
        /// shell for Slab, frame for StructuralFrame and stair for Stair.
        /// </summary>
        private static bool TryOwner(MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial material, int owner, out float r, out float g, out float b)
        {
            if (material == MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Wall)
                return TryArchWall(owner, out r, out g, out b);
            if (material == MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Slab)
                return TryShell(owner, out r, out g, out b);
            if (material == MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.StructuralFrame)
                return TryFrame(owner, out r, out g, out b);
            if (material == MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Stair)
                return TryStair(owner, out r, out g, out b);
            r = g = b = 0f;
            return false;
        }

        /// <summary>
        /// Stairs and slabs hide the element their grip is editing; other materials omit nothing.
        /// </summary>
        private static int OmitOwner(MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial material)
        {
            if (material == MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Stair)
                return GlStairPathGrip.EditingStairIndex;
            if (material == MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Slab)
                return GlSlabFootprintGrip.EditingShellIndex;
            return 0;
        }

        /// <summary>
        /// A group id below 1 or one not found in the group store fails; each component is clamped
        /// to 0..255 and divided by 255, so ColorR 300 gives 1.0 and ColorG 128 gives about 0.502.
        /// </summary>
        private static bool TryRgb(int groupId, out float r, out float g, out float b)
        {
            r = g = b = 0f;
            if (groupId < 1)
                return false;
            MIBEZO.Classes.StructuralGroup grp;
            if (!GroupStoreAccess.TryGet(groupId, out grp) || grp == null)
                return false;
            r = ClampByte(grp.ColorR) / 255f;
            g = ClampByte(grp.ColorG) / 255f;
            b = ClampByte(grp.ColorB) / 255f;
            return true;
        }

        private static int ClampByte(int v)
        {
            if (v < 0) return 0;
            if (v > 255) return 255;
            return v;
        }
    }
}
