/*
 * Renders a lightweight schematic layer inside the host 3D scene. Whenever a category's extruded
 * toggle in Myglobals is 0, ShouldSkipEnhancedMaterial suppresses that category's volumetric art,
 * and flat translucent polygons replace shells, architectural walls and roofs, polylines replace
 * stairs, and centrelines replace frames. Draw paints unselected elements in their normal colours,
 * and DrawSelectionWash paints selected ones in orange, or red for frames, so each element falls
 * into at most one of the two passes. Both passes push GL attributes and the model-view matrix,
 * translate by the caller's screen position and restore both in finally blocks. Every element loop
 * walks 1-based indices, filters by visibility, selection and the elevation-plane filters, and
 * maps model coordinates (x, y, z) to GL space as (x, z, -y).
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using MIBEZO.Classes;
using MIBEZO.GeometryCore;
using MIBEZO.OpenGL.Enhanced;
using MIBEZO.Core.Model;
using ShadowEngine;
using Tao.OpenGl;

namespace MIBEZO
{
    /// <summary>
    /// Schematic 3D — linework for frames plus median surfaces for shells/walls/roofs and paths for stairs.
    /// Draws inside an existing world frame and restores the GL state and model-view matrix it changes.
    /// </summary>
    internal static class GlSchematicView
    {
        /// <summary>
        /// True when the analysis diagram is off and at least one category toggle is 0; a single
        /// category at 0 is enough to enter schematic mode for that category alone.
        /// </summary>
        public static bool IsActive
        {
            get { return !GlAnalysisDiagram.IsActive && (Myglobals.ExtrudedFrame == 0 || Myglobals.ExtrudedShell == 0 || Myglobals.ExtrudedArchWall == 0 || Myglobals.ExtrudedRoof == 0 || Myglobals.ExtrudedStair == 0); }
        }

        public static bool UseFrameLines
        {
            get { return Myglobals.ExtrudedFrame == 0; }
        }

        public static bool UseMedianShells
        {
            get { return Myglobals.ExtrudedShell == 0; }
        }

        public static bool UseMedianArchWalls
        {
            get { return Myglobals.ExtrudedArchWall == 0; }
        }

        public static bool UseMedianRoofs
        {
            get { return Myglobals.ExtrudedRoof == 0; }
        }

        public static bool UseMedianStairs
        {
            get { return Myglobals.ExtrudedStair == 0; }
        }

        /// <summary>
        /// Schematic replaces volumetric art with median surfaces or linework for every
        /// category whose extruded toggle is off.
        /// </summary>
        public static bool ShouldSkipEnhancedMaterial(EnhancedArchMaterial material)
        {
            // The general visibility rule is checked first, so a material hidden there stays
            // hidden even when schematic mode is inactive.
            if (GlVisibility.ShouldSkipEnhancedMaterial(material))
                return true;
            // Outside schematic mode nothing beyond the general rule is suppressed, so all
            // enhanced materials render normally.
            if (!IsActive)
                return false;
            if (UseFrameLines && material == EnhancedArchMaterial.StructuralFrame)
                return true;
            if (UseMedianShells && material == EnhancedArchMaterial.Slab)
                return true;
            // The wall category also covers door leaves, frames and glass, so openings disappear
            // together with the wall and only the wall's median polygon represents them.
            bool useMedianArchWalls = UseMedianArchWalls
                && (material == EnhancedArchMaterial.Wall
                    || material == EnhancedArchMaterial.DoorLeaf
                    || material == EnhancedArchMaterial.Frame
                    || material == EnhancedArchMaterial.Glass);
            if (useMedianArchWalls)
                return true;
            if (UseMedianRoofs && material == EnhancedArchMaterial.Roof)
                return true;
            if (UseMedianStairs && (material == EnhancedArchMaterial.Stair || material == EnhancedArchMaterial.Railing))
                return true;
            return false;
        }

        /// <summary>
        /// Main schematic pass for unselected elements; must be called while the world frame's
        /// projection and camera are already set up, since it only adds a translation on top of the
        /// current model-view matrix.
        /// </summary>
        public static void Draw(Vector3 screenPos)
        {
            if (!IsActive)
                return;
            if (!UseFrameLines && !UseMedianShells && !UseMedianArchWalls && !UseMedianRoofs && !UseMedianStairs)
                return;

            // Records whether glPushMatrix ran, so an exception thrown before that point does not
            // trigger an unmatched glPopMatrix in finally.
            bool pushedModelView = false;
            try
            {
                // glPushAttrib does not save the modelview matrix, so the matching pop happens in finally.
                Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_LINE_BIT);
                // With lighting and texturing off, the raw glColor values set by the helpers
                // appear unshaded.
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glPushMatrix();
                pushedModelView = true;
                // All later vertices are in model space offset by screenPos, the same offset the
                // caller's frame uses.
                Gl.glTranslatef(screenPos.X, screenPos.Y, screenPos.Z);

                // Translucent surfaces are drawn before the frame lines, and only when the preview
                // scope is full; frames are always considered and are filtered one by one through
                // GlPreviewScope.IsFrameAllowed.
                if (UseMedianShells && GlPreviewScope.IsFull) DrawMedianShells();
                if (UseMedianArchWalls && GlPreviewScope.IsFull) DrawMedianArchWalls();
                if (UseMedianRoofs && GlPreviewScope.IsFull) DrawMedianRoofs();
                if (UseMedianStairs && GlPreviewScope.IsFull) DrawMedianStairs();
                if (UseFrameLines) DrawFrameCenterlines();
            }
            catch { }
            finally
            {
                if (pushedModelView)
                    Gl.glPopMatrix();
                // Restores the blend, blend function, depth test, depth mask and line width that
                // the helpers change freely, so none of their state leaks into the rest of the
                // scene.
                Gl.glPopAttrib();
            }
        }

        /// <summary>
        /// Fills each visible, unselected analysis shell on the active elevation plane with a
        /// translucent polygon, coloured by group or by shell type.
        /// </summary>
        private static void DrawMedianShells()
        {
            byte alpha = ShellAlpha();
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            // Depth is tested but not written, so overlapping translucent shells do not hide one
            // another depending on the order they are drawn.
            Gl.glDepthMask(Gl.GL_FALSE);

            // Shell indices are 1-based and run up to and including the count; a count of 0 draws
            // nothing.
            int shellCount = StructuralModelAnalysisBridge.GetShellCount();
            for (int shellIndex = 1; shellIndex <= shellCount; shellIndex++)
            {
                int type = StructuralModelAnalysisBridge.GetShellType(shellIndex);
                if (!IsStructuralShellTypeVisible(type))
                    continue;
                // A visible flag of 0 means shown, so any nonzero value hides the shell.
                if (StructuralModelAnalysisBridge.GetShellVisible(shellIndex) != 0)
                    continue;
                // Selected shells are left to DrawSelectedMedianShells, so each shell is drawn in
                // exactly one pass.
                if (StructuralModelAnalysisBridge.GetShellSelected(shellIndex) == 1)
                    continue;
                if (!ShellLiesOnElevationPlane(shellIndex))
                    continue;
                int n = StructuralModelAnalysisBridge.GetShellPointNumbers(shellIndex);
                if (n < 3)
                    continue;

                byte r, g, b;
                GetShellColor(shellIndex, type, out r, out g, out b);
                // Each accessor resolves the joint number for vertex j separately and then reads
                // one coordinate. Model Z becomes GL Y, and model Y becomes negated GL Z, matching
                // VertexReal.
                EmitMedianPolygon(
                    n,
                    j =>
                    {
                        int nameJ = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, j);
                        return StructuralModelAnalysisBridge.GetX(nameJ);
                    },
                    j =>
                    {
                        int nameJ = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, j);
                        return StructuralModelAnalysisBridge.GetZ(nameJ);
                    },
                    j =>
                    {
                        int nameJ = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, j);
                        return -(float)StructuralModelAnalysisBridge.GetY(nameJ);
                    },
                    r,
                    g,
                    b,
                    alpha);
            }
        }

        private static void DrawMedianArchWalls()
        {
            // A nonzero NotInVeiwAW or disabled arch-wall visibility suppresses the whole category
            // before any GL state is touched.
            if (Myglobals.NotInVeiwAW != 0 || !GlVisibility.ArchWalls)
                return;

            byte alpha = ShellAlpha();
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_FALSE);

            for (int shellIndex = 1; shellIndex <= ShellArch.Number; shellIndex++)
            {
                // A failed lookup or a null entry skips just that index, so gaps in the wall store
                // are tolerated.
                if (!ShellArchStoreAccess.TryGetShellArch(shellIndex, out StructuralShellArchElement wall) || wall == null)
                    continue;
                if (wall.Visible != 0 || wall.Selected == 1)
                    continue;
                if (!ArchWallLiesOnElevationPlane(shellIndex))
                    continue;
                int n = wall.PointNumbers;
                if (n < 3)
                    continue;

                byte r, g, b;
                GetArchWallColor(shellIndex, wall, out r, out g, out b);
                // The wall's point arrays are read at 1-based indices 1..n, so they must hold at
                // least n+1 slots.
                EmitMedianPolygon(
                    n,
                    j => wall.PointXReal[j],
                    j => wall.PointZReal[j],
                    j => -(float)wall.PointYReal[j],
                    r,
                    g,
                    b,
                    alpha);
            }
        }

        /// <summary>
        /// Mirrors DrawMedianShells with the selection test inverted and a fixed translucent orange
        /// (255,165,0, alpha 110) in place of group or type colours.
        /// </summary>
        private static void DrawSelectedMedianShells()
        {
            Gl.glColor4ub(255, 165, 0, 110);
            int shellCount = StructuralModelAnalysisBridge.GetShellCount();
            for (int shellIndex = 1; shellIndex <= shellCount; shellIndex++)
            {
                int type = StructuralModelAnalysisBridge.GetShellType(shellIndex);
                if (!IsStructuralShellTypeVisible(type))
                    continue;
                if (StructuralModelAnalysisBridge.GetShellVisible(shellIndex) != 0)
                    continue;
                if (StructuralModelAnalysisBridge.GetShellSelected(shellIndex) != 1)
                    continue;
                if (!ShellLiesOnElevationPlane(shellIndex))
                    continue;
                int n = StructuralModelAnalysisBridge.GetShellPointNumbers(shellIndex);
                if (n < 3)
                    continue;
                EmitMedianPolygon(
                    n,
                    j =>
                    {
                        int nameJ = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, j);
                        return StructuralModelAnalysisBridge.GetX(nameJ);
                    },
                    j =>
                    {
                        int nameJ = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, j);
                        return StructuralModelAnalysisBridge.GetZ(nameJ);
                    },
                    j =>
                    {
                        int nameJ = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, j);
                        return -(float)StructuralModelAnalysisBridge.GetY(nameJ);
                    },
                    255,
                    165,
                    0,
                    110);
            }
        }

        /// <summary>
        /// Selected counterpart of DrawMedianArchWalls, using the same filters except the selection
        /// test and the fixed orange wash.
        /// </summary>
        private static void DrawSelectedMedianArchWalls()
        {
            if (Myglobals.NotInVeiwAW != 0 || !GlVisibility.ArchWalls)
                return;

            for (int i = 1; i <= ShellArch.Number; i++)
            {
                if (!ShellArchStoreAccess.TryGetShellArch(i, out StructuralShellArchElement wall) || wall == null)
                    continue;
                if (wall.Visible != 0 || wall.Selected != 1)
                    continue;
                if (!ArchWallLiesOnElevationPlane(i))
                    continue;
                int n = wall.PointNumbers;
                if (n < 3)
                    continue;

                EmitMedianPolygon(
                    n,
                    j => wall.PointXReal[j],
                    j => wall.PointZReal[j],
                    j => -(float)wall.PointYReal[j],
                    255,
                    165,
                    0,
                    110);
            }
        }

        /// <summary>
        /// Roofs use one fixed green (46,160,70) with no group colouring, and they are filtered
        /// through the roof-specific elevation-plane check.
        /// </summary>
        private static void DrawMedianRoofs()
        {
            if (!GlVisibility.Roofs)
                return;

            byte alpha = ShellAlpha();
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_FALSE);

            for (int roofIndex = 1; roofIndex <= Roof.Number; roofIndex++)
            {
                if (!RoofStoreAccess.TryGet(roofIndex, out StructuralRoofElement roof) || roof == null)
                    continue;
                if (roof.Visible != 0 || roof.Selected == 1)
                    continue;
                if (!GlExplorerSectionNav.PassesElevationPlaneRoofFilter(roofIndex))
                    continue;
                int n = roof.PointNumbers;
                if (n < 3)
                    continue;

                EmitMedianPolygon(
                    n,
                    j => roof.PointX[j],
                    j => roof.PointZ[j],
                    j => -(float)roof.PointY[j],
                    46,
                    160,
                    70,
                    alpha);
            }
        }

        /// <summary>
        /// Selected counterpart of DrawMedianRoofs, painting the same polygons in the orange wash.
        /// </summary>
        private static void DrawSelectedMedianRoofs()
        {
            if (!GlVisibility.Roofs)
                return;

            for (int i = 1; i <= Roof.Number; i++)
            {
                if (!RoofStoreAccess.TryGet(i, out StructuralRoofElement roof) || roof == null)
                    continue;
                if (roof.Visible != 0 || roof.Selected != 1)
                    continue;
                if (!GlExplorerSectionNav.PassesElevationPlaneRoofFilter(i))
                    continue;
                int n = roof.PointNumbers;
                if (n < 3)
                    continue;

                EmitMedianPolygon(
                    n,
                    j => roof.PointX[j],
                    j => roof.PointZ[j],
                    j => -(float)roof.PointY[j],
                    255,
                    165,
                    0,
                    110);
            }
        }

        private static void DrawMedianStairs()
        {
            DrawStairPaths(false, 0, 139, 139, ShellAlpha());
        }

        private static void DrawSelectedMedianStairs()
        {
            DrawStairPaths(true, 255, 165, 0, 110);
        }

        /// <summary>
        /// Draws each stair as a polyline through its points, in a single GL_LINES batch for every
        /// stair that passes the filters; selectedOnly chooses between the normal pass and the
        /// selection wash.
        /// </summary>
        private static void DrawStairPaths(bool selectedOnly, byte r, byte g, byte b, byte a)
        {
            if (!GlVisibility.Stairs)
                return;

            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            // Depth testing is switched off, so stair paths stay visible through the translucent
            // surfaces drawn earlier.
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glLineWidth(2f);
            Gl.glColor4ub(r, g, b, a);
            Gl.glBegin(Gl.GL_LINES);

            for (int stairIndex = 1; stairIndex <= Stair.Number; stairIndex++)
            {
                if (!StairStoreAccess.TryGetStair(stairIndex, out StairElements stairElement) || stairElement == null)
                    continue;
                if (stairElement.Visible != 0)
                    continue;
                // In the normal pass selected stairs are skipped, and in the selection pass
                // unselected ones are; this keeps the two passes disjoint.
                if (selectedOnly ? stairElement.Selected != 1 : stairElement.Selected == 1)
                    continue;
                if (!GlExplorerSectionNav.PassesElevationPlaneStairFilter(stairIndex))
                    continue;
                int n = stairElement.PointNumbers;
                if (n < 2)
                    continue;
                // Consecutive points are paired into segments; with n = 4 this emits 1-2, 2-3 and
                // 3-4, six vertices in all, and the arrays are read up to index n.
                for (int j = 1; j < n; j++)
                {
                    VertexReal(stairElement.PointXR[j], stairElement.PointYR[j], stairElement.PointZR[j]);
                    VertexReal(stairElement.PointXR[j + 1], stairElement.PointYR[j + 1], stairElement.PointZR[j + 1]);
                }
            }

            Gl.glEnd();
            // Turns depth testing back on regardless of its earlier value; the surrounding
            // glPopAttrib restores the caller's setting when the pass ends.
            Gl.glEnable(Gl.GL_DEPTH_TEST);
        }

        /// <summary>
        /// Overlay pass for selected elements, meant to run after Draw so the orange and red
        /// highlights blend over the scene.
        /// </summary>
        public static void DrawSelectionWash(Vector3 screenPos)
        {
            if (!IsActive)
                return;
            if (!UseFrameLines && !UseMedianShells && !UseMedianArchWalls && !UseMedianRoofs && !UseMedianStairs)
                return;

            bool pushedModelView = false;
            try
            {
                Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_LINE_BIT);
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                // Depth writes are disabled for the whole wash, and the depth test keeps whatever
                // state the caller had until a helper changes it.
                Gl.glDepthMask(Gl.GL_FALSE);
                Gl.glPushMatrix();
                pushedModelView = true;
                Gl.glTranslatef(screenPos.X, screenPos.Y, screenPos.Z);

                if (UseMedianShells && GlPreviewScope.IsFull) DrawSelectedMedianShells();
                if (UseMedianArchWalls && GlPreviewScope.IsFull) DrawSelectedMedianArchWalls();
                if (UseMedianRoofs && GlPreviewScope.IsFull) DrawSelectedMedianRoofs();
                if (UseMedianStairs && GlPreviewScope.IsFull) DrawSelectedMedianStairs();
                if (UseFrameLines) DrawSelectedFrameLines();
            }
            catch { }
            finally
            {
                if (pushedModelView)
                    Gl.glPopMatrix();
                Gl.glPopAttrib();
            }
        }

        /// <summary>
        /// Draws the centreline of each unselected, visible, in-scope frame as one line segment, in
        /// group colour or blue.
        /// </summary>
        private static void DrawFrameCenterlines()
        {
            // With depth testing off, the centrelines draw on top of every surface in the scene.
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glLineWidth(2f);
            Gl.glColor3ub(0, 0, 255);
            Gl.glBegin(Gl.GL_LINES);

            int frameCount = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= frameCount; i++)
            {
                if (!GlPreviewScope.IsFrameAllowed(i))
                    continue;
                if (!GlAnalysisDiagram.IsFrameTypeVisible(i))
                    continue;
                if (StructuralModelAnalysisBridge.GetFrameVisible(i) != 0)
                    continue;
                if (StructuralModelAnalysisBridge.GetFrameSelected(i) == 1)
                    continue;
                if (!StructuralModelAnalysisBridge.TryGetFrame(i, out StructuralFrameElement _))
                    continue;
                if (!GlExplorerSectionNav.PassesElevationPlaneFrameFilter(i))
                    continue;

                // The colour is set per frame inside the GL_LINES batch, which immediate mode
                // allows; a frame skipped further down simply has its colour replaced on the next
                // iteration.
                if (GlGroupColor.TryFrame(i, out float gr, out float gg, out float gb))
                    Gl.glColor3f(gr, gg, gb);
                else
                    Gl.glColor3ub(0, 0, 255);

                int fn = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                int fm = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                // Joint numbers must be positive and must resolve to existing joints. These checks
                // only validate the joints, since the endpoints themselves come from
                // GetFrameWorldEnds.
                if (fn <= 0 || fm <= 0)
                    continue;
                if (!StructuralModelAnalysisBridge.TryGetJoint(fn, out _)
                    || !StructuralModelAnalysisBridge.TryGetJoint(fm, out _))
                    continue;

                GlAnalysisDiagram.GetFrameWorldEnds(i, out double wx1, out double wy1, out double wz1, out double wx2, out double wy2, out double wz2);
                VertexReal(wx1, wy1, wz1);
                VertexReal(wx2, wy2, wz2);
            }

            Gl.glEnd();
            Gl.glEnable(Gl.GL_DEPTH_TEST);
        }

        /// <summary>
        /// Red, slightly thicker (2.5) lines for selected frames, with the same scope, type,
        /// visibility and elevation-plane filters as DrawFrameCenterlines.
        /// </summary>
        private static void DrawSelectedFrameLines()
        {
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glLineWidth(2.5f);
            Gl.glColor3ub(255, 0, 0);
            Gl.glBegin(Gl.GL_LINES);

            int frameCount = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= frameCount; i++)
            {
                // The selection flag is checked first, so most frames are rejected before the
                // other lookups run.
                if (StructuralModelAnalysisBridge.GetFrameSelected(i) != 1)
                    continue;
                if (!GlPreviewScope.IsFrameAllowed(i))
                    continue;
                if (!GlAnalysisDiagram.IsFrameTypeVisible(i))
                    continue;
                if (StructuralModelAnalysisBridge.GetFrameVisible(i) != 0)
                    continue;
                if (!GlExplorerSectionNav.PassesElevationPlaneFrameFilter(i))
                    continue;

                int n = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                int m = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                if (n <= 0 || m <= 0)
                    continue;
                if (!StructuralModelAnalysisBridge.TryGetJoint(n, out _) || !StructuralModelAnalysisBridge.TryGetJoint(m, out _))
                    continue;

                GlAnalysisDiagram.GetFrameWorldEnds(i, out double wx1, out double wy1, out double wz1, out double wx2, out double wy2, out double wz2);
                VertexReal(wx1, wy1, wz1);
                VertexReal(wx2, wy2, wz2);
            }

            Gl.glEnd();
            Gl.glEnable(Gl.GL_DEPTH_TEST);
        }

        private static bool ShellLiesOnElevationPlane(int shellIndex)
        {
            return GlExplorerSectionNav.PassesElevationPlaneShellFilter(shellIndex);
        }

        private static bool ArchWallLiesOnElevationPlane(int wallIndex)
        {
            return GlExplorerSectionNav.PassesElevationPlaneArchWallFilter(wallIndex);
        }

        /// <summary>
        /// The general shell-type visibility must pass first. After that, only types 1, 2 and 4 can
        /// be shown, each gated by its own NotInVeiw flag being 0; any other type returns false.
        /// </summary>
        private static bool IsStructuralShellTypeVisible(int type)
        {
            if (!GlVisibility.IsShellTypeVisible(type))
                return false;
            if (Myglobals.NotInVeiwFloor == 0 && type == 1)
                return true;
            if (Myglobals.NotInVeiwWall == 0 && type == 2)
                return true;
            return Myglobals.NotInVeiwFooting == 0 && type == 4;
        }

        /// <summary>
        /// Maps transparencyDegreeS to an alpha of 10 + 30·t, clamped to [70, 255]: t = 0 gives 10,
        /// raised to 70; t = 5 gives 160; t = 9 gives 280, capped at 255.
        /// </summary>
        private static byte ShellAlpha()
        {
            int transparencyDegreeS = 10 + 30 * Myglobals.transparencyDegreeS;
            if (transparencyDegreeS < 70)
                transparencyDegreeS = 70;
            if (transparencyDegreeS > 255)
                transparencyDegreeS = 255;
            return (byte)transparencyDegreeS;
        }

        /// <summary>
        /// Group colouring wins when it is enabled and the shell belongs to at least one group;
        /// otherwise the colour comes from the shell type.
        /// </summary>
        private static void GetShellColor(int shellIndex, int type, out byte r, out byte g, out byte b)
        {
            if (Myglobals.ColorbyGroups == 1 && StructuralModelAnalysisBridge.GetShellGroupNUM(shellIndex) > 0)
            {
                // Only the shell's first group (slot 1) sets the colour, and its components are
                // cast straight to bytes.
                int numGroup = StructuralModelAnalysisBridge.GetShellGroupIN(shellIndex, 1);
                r = (byte)GroupsElements.ColorR[numGroup];
                g = (byte)GroupsElements.ColorG[numGroup];
                b = (byte)GroupsElements.ColorB[numGroup];
                return;
            }

            Color color;
            // Type 2 is red and type 4 is brown; every other type, including 1, falls back to
            // gray.
            switch (type)
            {
                case 2:
                    color = Color.Red;
                    break;
                case 4:
                    color = Color.Brown;
                    break;
                default:
                    color = Color.Gray;
                    break;
            }

            r = color.R;
            g = color.G;
            b = color.B;
        }

        /// <summary>
        /// Uses the colour of the wall's first group (slot 1) when group colouring is on and the
        /// wall has groups, otherwise tan.
        /// </summary>
        private static void GetArchWallColor(int archIndex, StructuralShellArchElement wall, out byte r, out byte g, out byte b)
        {
            if (wall.GroupInCount > 0 && Myglobals.ColorbyGroups == 1)
            {
                int g0 = wall.GroupIn[1];
                r = (byte)GroupsElements.ColorR[g0];
                g = (byte)GroupsElements.ColorG[g0];
                b = (byte)GroupsElements.ColorB[g0];
                return;
            }

            Color color = Color.Tan;
            r = color.R;
            g = color.G;
            b = color.B;
        }

        /// <summary>
        /// Triangulates a planar polygon in its own plane and emits GL_TRIANGLES
        /// from the coordinates supplied by the accessors.
        /// </summary>
        private static void EmitMedianPolygon(int n, Func<int, double> gx, Func<int, double> gy, Func<int, float> gz, byte r, byte g, byte b, byte a)
        {
            // Fewer than three points cannot form an area, so nothing is emitted.
            if (n < 3)
                return;

            // Accessors are called with 1-based indices 1..n and must already return GL-space
            // coordinates, since no further axis swap happens here.
            var polygon = new List<GeometryPoint3>(n);
            for (int j = 1; j <= n; j++)
                polygon.Add(new GeometryPoint3(gx(j), gy(j), gz(j)));

            List<GeometryTriangle> triangles = PlanarTessellator.Tessellate(polygon);
            // A degenerate polygon that tessellates to no triangles emits nothing and leaves the
            // current colour unchanged.
            if (triangles.Count == 0)
                return;

            Gl.glColor4ub(r, g, b, a);
            Gl.glBegin(Gl.GL_TRIANGLES);
            foreach (GeometryTriangle tri in triangles)
            {
                Gl.glVertex3f((float)tri.A.X, (float)tri.A.Y, (float)tri.A.Z);
                Gl.glVertex3f((float)tri.B.X, (float)tri.B.Y, (float)tri.B.Z);
                Gl.glVertex3f((float)tri.C.X, (float)tri.C.Y, (float)tri.C.Z);
            }
            Gl.glEnd();
        }

        /// <summary>
        /// Converts a model point to GL axes: (2, 5, 3) becomes (2, 3, -5), so model Z points up on
        /// screen and model Y runs into negative GL Z.
        /// </summary>
        private static void VertexReal(double x, double y, double z)
        {
            Gl.glVertex3f((float)x, (float)z, -(float)y);
        }
    }
}
