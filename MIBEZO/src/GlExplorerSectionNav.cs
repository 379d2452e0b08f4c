using System;
using System.Windows.Forms;
using Tao.OpenGl;
using MIBEZO.Classes;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Classes.View3D;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Navegación 3D desde el explorador del proyecto: vista completa, vista superior por piso
    /// y vista en elevación por eje de rejilla, con filtrado de miembros sobre el plano de corte.
    /// </summary>
    internal static class GlExplorerSectionNav
    {
        // ── Geometría de corte ───────────────────────────────────────────
        //
        // Convención ETABS: la cota del piso es la de la losa (DROWcls.levelValue).
        // En modo extendido la caja de sección va desde (cota − StoryFloorPad)
        // hasta (cota + StoryCutHeight), de modo que la losa del piso queda entera
        // y se ven los elementos que arrancan de ella.

        private const float StoryCutHeight = 2.0f;   // 2 m sobre la cota
        private const float StoryFloorPad = 0.08f;   // margen bajo la cota del piso

        private const float ElevFrontOffset = 1.0f;  // 1 m de ventaja sobre el plano de corte

        private const float BoxMinSize = 0.15f;       // tamaño mínimo permitido de la caja

        // ── Modo elevación (navegador) ───────────────────────────────────
        //
        // Sin modo extendido: se filtran los miembros fuera del plano del eje
        // seleccionado (TryGetExplorerElevationPlane) y la caja de sección se oculta.
        // Con modo extendido: edificio completo con la caja de sección activa.
        // Al cambiar de estado se invalidan los display lists del edificio.

        /// <summary> Corte por elevación activo desde el explorador. </summary>
        private static bool _elevationExplorerSliceActive;

        /// <summary> Modo extendido de elevación: no se filtran miembros por el plano. </summary>
        private static bool _extendedElevationActive;

        // ── Vista por planta (navegador: piso seleccionado) ──
        private static bool _storyExplorerSliceActive;
        private static int _storyExplorerIndex;
        // ── Clip planes (modo preview) ──────────────────────────────────
        private static bool _previewSliceClipActive;
        // ── Elevación activa en el explorador ───────────────────────
        // 1-based; 0 = ninguna. El plano lo define la línea de rejilla <see cref="_elevExplorerGridId"/>.
        private static int _elevExplorerIndex;
        private static int _elevExplorerGridId;

        /// <summary>
        /// Tolerancia en metros para considerar que un punto está sobre el plano de corte. ~1 cm.
        /// </summary>
        public const double SlicePlaneTolerance = 0.01;

        // ── Estado público ──────────────────────────────────────────────

        /// <summary> Índice 1-based del diagrama de elevación seleccionado en el explorador (0 = ninguno). </summary>
        public static int ExplorerElevationIndex { get { return _elevExplorerIndex; } }

        /// <summary> ID de gridline que define el plano del diagrama (= <c>Myglobals.elevGridLine[elevIndex]</c> al navegar, o <c>elevN</c> del callback). </summary>
        public static int ExplorerElevationGridId { get { return _elevExplorerGridId; } }

        /// <summary> Índice 1-based del piso seleccionado en el explorador (0 = ninguno). </summary>
        public static int ExplorerStoryIndex { get { return _storyExplorerIndex; } }

        private static int ResolveElevationGridId(int elevIndex, int elevN)
        {
            // A positive elevN is used as the grid id directly. Otherwise the lookup falls back to
            // the global table and then to the elevation store, in that order, and 0 means none
            // was found.
            int g = elevN;
            if (g <= 0 && elevIndex >= 1)
            {
                // The catch turns an index outside the global table into "not found", so the store
                // lookup is still tried.
                try { g = Myglobals.elevGridLine[elevIndex]; }
                catch { g = 0; }
            }
            if (g <= 0 && elevIndex >= 1)
            {
                StructuralElevationView ev;
                if (MIBEZO.Core.Model.ElevationStoreAccess.TryGet(elevIndex, out ev) && ev != null)
                    g = ev.GridLine;
            }
            return g;
        }

        /// <summary>
        /// Plano vertical de corte <b>de la elevación seleccionada</b>, a partir de la línea de rejilla
        /// asociada (normal horizontal y punto de paso). Requiere corte de elevación activo.
        /// </summary>
        public static bool TryGetExplorerElevationPlane(
            out double nx, out double ny, out double d, out double px, out double py)
        {
            // All outputs are zeroed first so every false return leaves them defined.
            d = nx = ny = px = py = 0;
            if (!_elevationExplorerSliceActive)
                return false;

            try
            {
                // A stored grid id wins. Resolving from the index only happens when the id was
                // never set, for example after a reset.
                int gridId = _elevExplorerGridId;
                if (gridId <= 0)
                    gridId = ResolveElevationGridId(_elevExplorerIndex, 0);
                if (gridId <= 0)
                    return false;

                StructuralGridLine gl;
                if (!(gridId > 0 && MIBEZO.Core.Model.GridStoreAccess.TryGetGridLine(gridId, out gl)) || gl == null)
                    return false;

                return GlExplorerSlicePlaneMath.TryVerticalPlaneFromLine(
                    gl.X1Real, gl.Y1Real, gl.X2Real, gl.Y2Real,
                    out nx, out ny, out d, out px, out py);
            }
            catch
            {
                return false;
            }
        }

        public static bool PointOnExplorerElevationPlane(double x, double y, double z)
        {
            double nx, ny, d, px, py;
            if (!TryGetExplorerElevationPlane(out nx, out ny, out d, out px, out py))
                return false;
            return GlExplorerSlicePlaneMath.OnVerticalPlane(nx, ny, d, x, y, SlicePlaneTolerance);
        }

        public static bool SegmentOnExplorerElevationPlane(
            double x1, double y1, double z1, double x2, double y2, double z2)
        {
            double nx, ny, d, px, py;
            if (!TryGetExplorerElevationPlane(out nx, out ny, out d, out px, out py))
                return false;
            return GlExplorerSlicePlaneMath.SegmentOnVerticalPlane(
                nx, ny, d, x1, y1, x2, y2, SlicePlaneTolerance);
        }

        public static bool FrameOnExplorerElevationPlane(int frameIndex)
        {
            double nx, ny, d, px, py;
            if (!TryGetExplorerElevationPlane(out nx, out ny, out d, out px, out py))
                return false;
            int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
            int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);
            if (j1 <= 0 || j2 <= 0) return false;
            return GlExplorerSlicePlaneMath.SegmentOnVerticalPlane(
                nx, ny, d,
                StructuralModelAnalysisBridge.GetX(j1), StructuralModelAnalysisBridge.GetY(j1),
                StructuralModelAnalysisBridge.GetX(j2), StructuralModelAnalysisBridge.GetY(j2),
                SlicePlaneTolerance);
        }

        public static bool TryGetExplorerStoryZ(out double storyZ)
        {
            storyZ = 0;
            try
            {
                int story = _storyExplorerIndex;
                if (_storyExplorerSliceActive && DROWcls.levelValue != null
                    && story >= 1 && story < DROWcls.levelValue.Length)
                {
                    storyZ = DROWcls.levelValue[story];
                    return true;
                }
                // Sin clic explícito en pisos: piso seleccionado.
                return DROWcls.TryGetSelectedStoryZ(out storyZ);
            }
            catch { return false; }
        }

        public static bool PointOnExplorerStoryPlane(double x, double y, double z)
        {
            double storyZ;
            // With no story Z available the point counts as on the plane. This lets story
            // filtering pass everything through instead of hiding the whole model.
            if (!TryGetExplorerStoryZ(out storyZ))
                return true;
                return GlExplorerSlicePlaneMath.OnHorizontalPlane(z, storyZ, SlicePlaneTolerance);
        }

        public static bool SegmentOnExplorerStoryPlane(
            double x1, double y1, double z1, double x2, double y2, double z2)
        {
            // Both ends must lie at the story Z, so a segment crossing the level does not pass.
            return PointOnExplorerStoryPlane(x1, y1, z1)
                && PointOnExplorerStoryPlane(x2, y2, z2);
        }

        public static bool FrameOnExplorerStoryPlane(int frameIndex)
        {
            double storyZ;
            // No story Z means no filtering, the same rule as for points.
            if (!TryGetExplorerStoryZ(out storyZ))
                return true;

            double tol = SlicePlaneTolerance;
            int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
            int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);
            double z1 = StructuralModelAnalysisBridge.GetZ(j1);
            double z2 = StructuralModelAnalysisBridge.GetZ(j2);

            // Columnas conectan dos losas; filtrar estrictamente
            // a Z≈storyZ ocultaría las columnas que llegan al piso.
            if (StructuralModelAnalysisBridge.GetFrameType(frameIndex) == 2)
            {
                // The explicit explorer story wins. Otherwise the globally selected story is used,
                // only to decide the base-story case.
                int story = _storyExplorerSliceActive && _storyExplorerIndex > 0
                    ? _storyExplorerIndex : Myglobals.SelectedStory;
                // A column passes on a story when its top end reaches that level. For example, a
                // column from 0 to 3 m shows on the story at 3 m.
                bool okTop = Math.Abs(Math.Max(z1, z2) - storyZ) <= tol;
                // On story 1 the column base is also accepted, so columns that start at the lowest
                // level still show on that level.
                bool okBase = story == 1 && Math.Abs(Math.Min(z1, z2) - storyZ) <= tol;
                return okTop || okBase;
            }

            // Non-column frames must have both joints at the story Z within 1 cm.
            return Math.Abs(z1 - storyZ) <= tol
                && Math.Abs(z2 - storyZ) <= tol;
        }

        public static bool ShellOnExplorerStoryPlane(int shellIndex)
        {
            double storyZ;
            if (!TryGetExplorerStoryZ(out storyZ))
                return true;

            int n = StructuralModelAnalysisBridge.GetShellPointNumbers(shellIndex);
            // Fewer than three points cannot form a surface, so such shells are rejected while a
            // story filter applies.
            if (n < 3)
                return false;

            // Joint numbering is 1-based, running from 1 to n.
            for (int k = 1; k <= n; k++)
            {
                int j = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, k);
                if (!PointOnExplorerStoryPlane(
                        StructuralModelAnalysisBridge.GetX(j),
                        StructuralModelAnalysisBridge.GetY(j),
                        StructuralModelAnalysisBridge.GetZ(j)))
                {
                    return false;
                }
            }
            return true;
        }

        public static bool ArchWallOnExplorerStoryPlane(int wallIndex)
        {
            double storyZ;
            if (!TryGetExplorerStoryZ(out storyZ))
                return true;

            StructuralShellArchElement sa;
            if (!MIBEZO.Core.Model.ShellArchStoreAccess.TryGetShellArch(wallIndex, out sa) || sa == null)
                return false;
            int n = sa.PointNumbers;
            // A wall with fewer than three points is rejected, matching the rule for shells.
            if (n < 3)
                return false;

            for (int k = 1; k <= n; k++)
            {
                if (!PointOnExplorerStoryPlane(
                        sa.PointXReal[k], sa.PointYReal[k], sa.PointZReal[k]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Huella estable para invalidar display lists al cambiar el corte:
        /// distingue piso (cota), elevación (plano) y salida al modelo completo.
        /// </summary>
        public static int SliceFilterStamp()
        {
            unchecked
            {
                // The 17/31 hash is combined in unchecked context, so overflow wraps instead of
                // throwing.
                int h = 17;
                bool filtEl = ShouldFilterForElevationPlane;
                bool filtSt = ShouldFilterForStoryPlane;
                // Both filter flags go into the hash first, so leaving a slice for the full model
                // also changes the value.
                h = h * 31 + (filtEl ? 1 : 0);
                h = h * 31 + (filtSt ? 1 : 0);
                if (filtEl)
                {
                    h = h * 31 + _elevExplorerIndex;
                    h = h * 31 + _elevExplorerGridId;
                    double nx, ny, d, px, py;
                    if (TryGetExplorerElevationPlane(out nx, out ny, out d, out px, out py))
                    {
                        // The plane coefficients are hashed as well as the ids, so moving the grid
                        // line changes the stamp even when the ids stay the same.
                        h = h * 31 + GlExplorerSlicePlaneMath.StampDouble(nx);
                        h = h * 31 + GlExplorerSlicePlaneMath.StampDouble(ny);
                        h = h * 31 + GlExplorerSlicePlaneMath.StampDouble(d);
                    }
                }
                if (filtSt)
                {
                    h = h * 31 + _storyExplorerIndex;
                    double sz;
                    if (TryGetExplorerStoryZ(out sz))
                        h = h * 31 + GlExplorerSlicePlaneMath.StampDouble(sz);
                }
                return h;
            }
        }

        /// <summary>
        /// Restablece el estado de navegación en memoria antes de cargar otro documento.
        /// </summary>
        public static void ResetForNewDocument()
        {
            // Fields are cleared before the calls below, so anything those calls read sees the
            // state with no slice.
            _elevationExplorerSliceActive = false;
            _storyExplorerSliceActive     = false;
            _storyExplorerIndex           = 0;
            _elevExplorerIndex            = 0;
            _elevExplorerGridId           = 0;
            _previewSliceClipActive       = false;
            // Each cleanup step is guarded on its own, so a failure in one does not skip the rest.
            try { GlViewCube.Cancel(); } catch { }
            try { GlAxesAndGrid.ClearCubeFaceAxisLabels(); } catch { }
            try { GlCubeFaceDrawPlane.ResetForNewDocument(); } catch { }
            try { MainClass.InvalidateAllBuildingDisplayLists(); } catch { }
            try { GlSectionCaps.Invalidate(); } catch { }
            try { MainForm.TryGetMainForm()?.ClearProjectExplorerViewSelection(); } catch { }
        }

        /// <summary>
        /// Clip planes GL durante drag de pan / rotación sin reemplazar display lists.
        /// </summary>
        public static void ApplyElevationSliceClipPlanesForPreview()
        {
            // An explorer slice already filters the members in the display lists. Clip planes here
            // would cut the sliced geometry a second time, so the call returns.
            if (_elevationExplorerSliceActive || _storyExplorerSliceActive)
                return;
            if (!MainClass.InteractivePreview)
                return;
            double px, py, pz, nx, ny, nz;
            if (!TryGetElevationCutPlaneDefinition(out px, out py, out pz, out nx, out ny, out nz))
                return;

            const double eps = SlicePlaneTolerance;
            // AMS → GL: X = X, Y = Z, Z = −Y.
            float planeKeepX = (float)nx, planeKeepY = (float)nz, planeKeepZ = -(float)ny;
            float glPx = (float)px, glPy = (float)pz, glPz = -(float)py;
            float planeNorm = (float)Math.Sqrt(planeKeepX * planeKeepX + planeKeepY * planeKeepY + planeKeepZ * planeKeepZ);
            // A zero-length normal cannot be normalised, so the call returns before enabling any
            // clip plane and before setting the preview flag.
            if (planeNorm < 1e-12f) return;
            planeKeepX /= planeNorm; planeKeepY /= planeNorm; planeKeepZ /= planeNorm;
            float dPlaneKeep = -(planeKeepX * glPx + planeKeepY * glPy + planeKeepZ * glPz);
            // Two opposite planes with the same offset keep only a slab of thickness 2·eps around
            // the cut plane. With eps 0.01 that slab is 2 cm wide, so only members lying on the
            // grid line survive while dragging.
            SetClipPlaneEquation(Gl.GL_CLIP_PLANE0, planeKeepX, planeKeepY, planeKeepZ, dPlaneKeep + (float)eps);
            SetClipPlaneEquation(Gl.GL_CLIP_PLANE1, -planeKeepX, -planeKeepY, -planeKeepZ, -dPlaneKeep + (float)eps);

            Gl.glEnable(Gl.GL_CLIP_PLANE0);
            Gl.glEnable(Gl.GL_CLIP_PLANE1);
            _previewSliceClipActive = true;
        }

        public static void DisableElevationSliceClipPlanesForPreview()
        {
            // The flag keeps this from turning off clip planes that were enabled elsewhere. Only
            // planes this class enabled are disabled.
            if (!_previewSliceClipActive)
                return;
            Gl.glDisable(Gl.GL_CLIP_PLANE0);
            Gl.glDisable(Gl.GL_CLIP_PLANE1);
            _previewSliceClipActive = false;
        }

        private static void SetClipPlaneEquation(int plane, float nx, float ny, float nz, float d)
        {
            double[] peq = { nx, ny, nz, d };
            Gl.glClipPlane(plane, peq);
        }

    // ── Filtros runtime por miembro ───────────────────────────
    // Sin corte activo (edificio completo) devuelven true.
    // Con corte de elevación activo, filtran por el plano del eje seleccionado.

    public static bool PassesElevationPlaneRoofFilter(int roofIndex)
    {
        if (ShouldFilterForElevationPlane)
        {
            bool any = false;
            for (int i = 1; i <= SurfaceRoof.Number; i++)
            {
                // Only surfaces with Visible equal to 0 are examined, and every other value is
                // skipped.
                if (SurfaceRoof.Visible[i] != 0) continue;
                if (SurfaceRoof.InRoof[i] != roofIndex) continue;
                any = true;
                int n = SurfaceRoof.PointNumbers[i];
                for (int k = 1; k <= n; k++)
                {
                    if (!PointOnExplorerElevationPlane(
                            SurfaceRoof.XReal[i, k], SurfaceRoof.YReal[i, k], SurfaceRoof.ZReal[i, k]))
                        return false;
                }
            }
            // A roof with no examined surfaces fails the elevation filter instead of passing by
            // default.
            if (!any) return false;
        }
        // The story filter is applied after the elevation filter, so both must pass.
        return PassesStoryPlaneRoofFilter(roofIndex);
    }

    public static bool PassesElevationPlaneStairFilter(int stairIndex)
    {
        if (ShouldFilterForElevationPlane)
        {
            bool any = false;
            for (int i = 1; i <= SurfaceStair.Number; i++)
            {
                if (SurfaceStair.Visible[i] != 0) continue;
                if (SurfaceStair.InStair[i] != stairIndex) continue;
                any = true;
                int n = SurfaceStair.PointNumbers[i];
                for (int k = 1; k <= n; k++)
                {
                    if (!PointOnExplorerElevationPlane(
                            SurfaceStair.XReal[i, k], SurfaceStair.YReal[i, k], SurfaceStair.ZReal[i, k]))
                        return false;
                }
            }
            // A stair with no examined surfaces is rejected, the same as roofs.
            if (!any) return false;
        }
        return PassesStoryPlaneStairFilter(stairIndex);
    }

    public static bool PassesElevationPlaneRailingFilter(int railingIndex)
    {
        StructuralRailingElement re;
        if (!MIBEZO.Core.Model.RailingStoreAccess.TryGet(railingIndex, out re) || re == null)
            return false;
        int nHe = re.PointNumbers;
        // A railing with no points or no store entry is rejected whether or not a filter applies.
        if (nHe < 1) return false;

        if (ShouldFilterForElevationPlane)
        {
            bool any = false;
            for (int k = 1; k <= nHe; k++)
            {
                if (PointOnExplorerElevationPlane(re.PointX[k], re.PointY[k], re.PointZ[k]))
                    any = true;
                else
                    return false;
            }
            if (!any) return false;
        }

        // The story filter is skipped for railings while railing draw mode is on.
        if (ShouldFilterForStoryPlane && !GlRailingDraw.IsDrawMode)
        {
            for (int k = 1; k <= nHe; k++)
            {
                if (!PointOnExplorerStoryPlane(re.PointX[k], re.PointY[k], re.PointZ[k]))
                    return false;
            }
        }
        return true;
    }

        /// <summary>
        /// True si hay corte de elevación activo sin modo extendido: se filtran los miembros
        /// fuera del plano del eje elegido.
        /// </summary>
        public static bool ShouldFilterForElevationPlane
        {
            get { return _elevationExplorerSliceActive && !_extendedElevationActive; }
        }
        public static bool ShouldFilterForStoryPlane
        {
            get { return _storyExplorerSliceActive && !_extendedStoryActive; }
        }
        public static bool ShouldFilterForSlicePlane
        {
            get { return ShouldFilterForElevationPlane || ShouldFilterForStoryPlane; }
        }
        public static bool IsStoryExplorerSliceActive
        {
            get { return _storyExplorerSliceActive; }
        }
    /// <summary>
    /// This clears only the active flag. The index stays, so it can still feed later column checks
    /// through Myglobals fallback logic.
    /// </summary>
    public static void ClearStoryExplorerSlice() { _storyExplorerSliceActive = false; }

    // Filtros por cota del piso seleccionado
    public static bool PassesStoryPlaneRoofFilter(int roofIndex) {
        if (!ShouldFilterForStoryPlane) return true;
        bool any = false;
        for (int i = 1; i <= SurfaceRoof.Number; i++)
        {
            if (SurfaceRoof.Visible[i] != 0) continue;
            if (SurfaceRoof.InRoof[i] != roofIndex) continue;
            any = true;
            int n = SurfaceRoof.PointNumbers[i];
            for (int k = 1; k <= n; k++)
                if (!PointOnExplorerStoryPlane(SurfaceRoof.XReal[i, k], SurfaceRoof.YReal[i, k], SurfaceRoof.ZReal[i, k]))
                    return false;
        }
        // While filtering, a roof passes only if it has at least one examined surface and every
        // point of those surfaces lies on the story plane.
        return any;
    }

    public static bool PassesStoryPlaneStairFilter(int stairIndex)
    {
        if (!ShouldFilterForStoryPlane) return true;
        bool any = false;
        for (int i = 1; i <= SurfaceStair.Number; i++)
        {
            if (SurfaceStair.Visible[i] != 0) continue;
            if (SurfaceStair.InStair[i] != stairIndex) continue;
            any = true;
            int n = SurfaceStair.PointNumbers[i];
            for (int k = 1; k <= n; k++)
                if (!PointOnExplorerStoryPlane(SurfaceStair.XReal[i, k], SurfaceStair.YReal[i, k], SurfaceStair.ZReal[i, k]))
                    return false;
        }
        return any;
    }

    public static bool PassesStoryPlaneShellFilter(int shellIndex) {
        if (!ShouldFilterForStoryPlane)
            return true;
        return ShellOnExplorerStoryPlane(shellIndex);
    }

    public static bool PassesStoryPlaneArchWallFilter(int wallIndex) {
        if (!ShouldFilterForStoryPlane)
            return true;
        return ArchWallOnExplorerStoryPlane(wallIndex);
    }

    /// <summary>Filtro por planta según el material y el índice del elemento propietario.</summary>
    public static bool PassesStoryPlaneEnhancedOwner(MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial material, int ownerIndex)
    {
        if (!ShouldFilterForStoryPlane)
            return true;
        // Owners with index 0 or below are rejected only when a story filter is active. Without
        // one the method returns true first.
        if (ownerIndex <= 0)
            return false;

        switch (material)
        {
            case MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.StructuralFrame:
                return PassesStoryPlaneFrameFilter(ownerIndex);
            case MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Slab:
                return PassesStoryPlaneShellFilter(ownerIndex);
            case MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Wall:
                return PassesStoryPlaneArchWallFilter(ownerIndex);
            case MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.DoorLeaf:
                return PassesStoryPlaneOpeningOwnerFilter(isDoor: true, ownerIndex);
            case MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Frame:
            case MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Glass:
                return PassesStoryPlaneOpeningOwnerFilter(isDoor: false, ownerIndex);
            case MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Roof:
                return PassesStoryPlaneRoofFilter(ownerIndex);
            case MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Stair:
                return PassesStoryPlaneStairFilter(ownerIndex);
            case MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Railing:
                // Railings go through the elevation railing filter, which also applies the story
                // check. This only happens while the story filter is active.
                return PassesElevationPlaneRailingFilter(ownerIndex);
            // Materials not listed here pass the story filter.
            default:
                return true;
        }
    }

    private static bool PassesStoryPlaneOpeningOwnerFilter(bool isDoor, int openingIndex)
    {
        StructuralShellArchDoor d;
        if (isDoor)
        {
            if (MIBEZO.Core.Model.ArchOpeningStoreAccess.TryGetDoor(openingIndex, out d) && d != null)
                return PassesStoryPlaneArchWallFilter(d.ShellArchIndex);
        }
        else
        {
            StructuralShellArchWindow w2;
            if (MIBEZO.Core.Model.ArchOpeningStoreAccess.TryGetWindow(openingIndex, out w2) && w2 != null)
                return PassesStoryPlaneArchWallFilter(w2.ShellArchIndex);
        }
        // A missing door or window is rejected, and so is a request for the wrong kind of opening.
        return false;
    }

    public static bool PassesStoryPlaneFrameFilter(int frameIndex)
    {
        if (!ShouldFilterForStoryPlane) return true;
        return FrameOnExplorerStoryPlane(frameIndex);
    }

    public static bool PassesStoryPlanePointFilter(double x, double y, double z)
    {
        if (!ShouldFilterForStoryPlane) return true;
        return PointOnExplorerStoryPlane(x, y, z);
    }

    public static bool PassesStoryPlaneSegmentFilter(
        double x1, double y1, double z1, double x2, double y2, double z2)
    {
        if (!ShouldFilterForStoryPlane) return true;
        return SegmentOnExplorerStoryPlane(x1, y1, z1, x2, y2, z2);
    }

    public static bool PassesStoryPlaneGlSegmentFilter(
        float glX1, float glY1, float glZ1, float glX2, float glY2, float glZ2)
    {
        // GL coordinates are mapped back to model coordinates: x = GL X, y = −GL Z, z = GL Y.
        return PassesStoryPlaneSegmentFilter(glX1, -glZ1, glY1, glX2, -glZ2, glY2);
    }

    public static bool PassesElevationPlaneShellFilter(int shellIndex)
    {
        if (ShouldFilterForElevationPlane)
        {
            int n = StructuralModelAnalysisBridge.GetShellPointNumbers(shellIndex);
            // Every joint is checked before the point count, so the loop over n points runs first
            // and a count below 3 is only rejected afterwards.
            for (int k = 1; k <= n; k++)
            {
                int j = StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, k);
                if (!PointOnExplorerElevationPlane(
                        StructuralModelAnalysisBridge.GetX(j),
                        StructuralModelAnalysisBridge.GetY(j),
                        StructuralModelAnalysisBridge.GetZ(j)))
                {
                    return false;
                }
            }
            if (n < 3) return false;
        }
        return PassesStoryPlaneShellFilter(shellIndex);
    }

    public static bool PassesElevationPlaneArchWallFilter(int wallIndex)
    {
        if (ShouldFilterForElevationPlane)
        {
            StructuralShellArchElement sa;
            if (!MIBEZO.Core.Model.ShellArchStoreAccess.TryGetShellArch(wallIndex, out sa) || sa == null) return false;
            int n = sa.PointNumbers;
            for (int k = 1; k <= n; k++)
            {
                if (!PointOnExplorerElevationPlane(
                        sa.PointXReal[k], sa.PointYReal[k], sa.PointZReal[k]))
                {
                    return false;
                }
            }
            if (n < 3) return false;
        }
        return PassesStoryPlaneArchWallFilter(wallIndex);
    }

    public static bool PassesElevationPlaneEnhancedOwner(MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial material, int ownerIndex)
    {
        // Unlike the story variant, owners at 0 or below are rejected even when no filter is
        // active.
        if (ownerIndex <= 0) return false;
        if (ShouldFilterForElevationPlane)
        {
            // Materials not listed leave the elevation check passed and go on to the story filter.
            switch (material)
            {
                case MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.StructuralFrame:
                    if (!FrameOnExplorerElevationPlane(ownerIndex)) return false;
                    break;
                case MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Slab:
                    if (!PassesElevationPlaneShellFilter(ownerIndex)) return false;
                    break;
                case MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Wall:
                    if (!PassesElevationPlaneArchWallFilter(ownerIndex)) return false;
                    break;
                case MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.DoorLeaf:
                    if (!PassesElevationPlaneOpeningOwnerFilter(isDoor: true, ownerIndex))
                        return false;
                    break;
                case MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Frame:
                case MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Glass:
                    if (!PassesElevationPlaneOpeningOwnerFilter(isDoor: false, ownerIndex))
                        return false;
                    break;
                case MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Roof:
                    if (!PassesElevationPlaneRoofFilter(ownerIndex)) return false;
                    break;
                case MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Stair:
                    if (!PassesElevationPlaneStairFilter(ownerIndex)) return false;
                    break;
                case MIBEZO.OpenGL.Enhanced.EnhancedArchMaterial.Railing:
                    if (!PassesElevationPlaneRailingFilter(ownerIndex)) return false;
                    break;
            }
        }
        return PassesStoryPlaneEnhancedOwner(material, ownerIndex);
    }

    private static bool PassesElevationPlaneOpeningOwnerFilter(bool isDoor, int openingIndex)
    {
        StructuralShellArchDoor d;
        if (isDoor)
        {
            if (MIBEZO.Core.Model.ArchOpeningStoreAccess.TryGetDoor(openingIndex, out d) && d != null)
                return PassesElevationPlaneArchWallFilter(d.ShellArchIndex);
        }
        else
        {
            StructuralShellArchWindow w2;
            if (MIBEZO.Core.Model.ArchOpeningStoreAccess.TryGetWindow(openingIndex, out w2) && w2 != null)
                return PassesElevationPlaneArchWallFilter(w2.ShellArchIndex);
        }
        return false;
    }

        public static bool IsElevationDiagramSliceActive { get { return ShouldFilterForElevationPlane; } }
        public static void ClearElevationExplorerSlice() { _elevationExplorerSliceActive = false; }

        /// <summary> Barra sobre el plano de elevación (si se filtra) y dentro del filtro de piso. </summary>
        public static bool PassesElevationPlaneFrameFilter(int frameIndex) =>
            (!ShouldFilterForElevationPlane || FrameOnExplorerElevationPlane(frameIndex))
            && PassesStoryPlaneFrameFilter(frameIndex);

        public static bool PassesElevationPlanePointFilter(double x, double y, double z) =>
            (!ShouldFilterForElevationPlane || PointOnExplorerElevationPlane(x, y, z))
            && PassesStoryPlanePointFilter(x, y, z);

        public static bool PassesElevationPlaneSegmentFilter(
            double x1, double y1, double z1, double x2, double y2, double z2) =>
            (!ShouldFilterForElevationPlane || SegmentOnExplorerElevationPlane(x1, y1, z1, x2, y2, z2))
            && PassesStoryPlaneSegmentFilter(x1, y1, z1, x2, y2, z2);

        /// <summary>Segmento en coordenadas GL (Y GL = Z AMS, Z GL = −Y AMS).</summary>
        public static bool PassesElevationPlaneGlSegmentFilter(
            float glX1, float glY1, float glZ1, float glX2, float glY2, float glZ2) =>
            PassesElevationPlaneSegmentFilter(glX1, -glZ1, glY1, glX2, -glZ2, glY2);

        public static bool IsElevationExplorerSliceActive { get { return _elevationExplorerSliceActive; } }

        /// <summary>Plano de corte de la elevación activa en coordenadas AMS: punto de paso y normal.</summary>
        public static bool TryGetElevationCutPlaneDefinition(
            out double px, out double py, out double pz, out double nx, out double ny, out double nz)
        {
            double d, pxLine, pyLine;
            // All outputs are zeroed so they stay defined when the method returns false.
            pz = nz = ny = nx = py = px = 0;
            if (!TryGetExplorerElevationPlane(out nx, out ny, out d, out pxLine, out pyLine))
                return false;

            // The elevation plane is vertical, so the normal has no Z component.
            nz = 0;
            px = pxLine;
            py = pyLine;
            try
            {
                // The pass-through height is the level-1 value when it exists and 0 otherwise. Any
                // Z lies on a vertical plane, so this only fixes where the point sits.
                if (DROWcls.levelValue != null && DROWcls.levelValue.Length > 1)
                    pz = DROWcls.levelValue[1];
            }
            catch { pz = 0; }
            return true;
        }

        /// <summary>
        /// Intersecta el rayo del ratón con el plano del corte de elevación activo, o false.
        /// </summary>
        public static bool TryRayHitElevationCutPlane(int mouseX, int mouseY, int viewW, int viewH,
            out double wx, out double wy, out double wz)
        {
            double px, py, pz, nx, ny, nz;
            wz = wy = wx = 0;
            if (!TryGetElevationCutPlaneDefinition(out px, out py, out pz, out nx, out ny, out nz))
                return false;

            return GlPick.TryRayHitDraderexPlane(
                mouseX, mouseY, viewW, viewH,
                px, py, pz, nx, ny, nz,
                out wx, out wy, out wz);
        }

        public static void SyncSectionBoxForStoryPlaneFilter()
        {
            // This only acts while a story slice is active, so a box set up for another view is
            // left alone.
            if (!_storyExplorerSliceActive) return;
            if (ShouldFilterForStoryPlane) GlSectionBox.SetEnabled(false);
            else GlSectionBox.SetEnabled(true);
        }

        private static void ApplyStorySectionBoxBounds(int story)
        {
            if (DROWcls.levelValue == null || story < 1 || story >= DROWcls.levelValue.Length) return;
            double storyZ = DROWcls.levelValue[story];
            // The box runs from 8 cm below the level to 2 m above it. For a level at 3.00 the Y
            // range is 2.92 to 5.00.
            float minZ = (float)(storyZ - StoryFloorPad);
            float maxZ = (float)(storyZ + StoryCutHeight);
            // This keeps the box at least 15 cm tall. With the current constants it never
            // triggers.
            if (maxZ - minZ < BoxMinSize) maxZ = minZ + BoxMinSize;
            GlSectionBox.MinY = minZ;
            GlSectionBox.MaxY = maxZ;
        }

        /// <summary>
        /// Activa o desactiva la caja de sección según el modo del corte de elevación.
        /// </summary>
        public static void SyncSectionBoxForElevationPlaneFilter()
        {
            if (!_elevationExplorerSliceActive) return;
            if (ShouldFilterForElevationPlane)
                GlSectionBox.SetEnabled(false);
            else if (_extendedElevationActive || !GlSectionBox.Enabled)
                GlSectionBox.SetEnabled(true);
        }

        /// <summary>
        /// Story view starts in extended mode, with the section box and no member filter. Elevation
        /// view starts unfiltered-off, meaning it filters.
        /// </summary>
        private static bool _extendedStoryActive = true;

        // ── Modos extendidos ────────────────────────────────────────────

        public static bool ExtendedStory
        {
            get { return _extendedStoryActive; }
            set
            {
                // Setting the same value does nothing, which avoids invalidating the display
                // lists.
                if (_extendedStoryActive == value) return;
                _extendedStoryActive = value;
                if (_storyExplorerSliceActive)
                {
                    SyncSectionBoxForStoryPlaneFilter();
                    // Re-applying the bounds is needed because the box may have been fitted to the
                    // whole model while filter mode was on.
                    if (_extendedStoryActive && _storyExplorerIndex > 0)
                        ApplyStorySectionBoxBounds(_storyExplorerIndex);
                }
                try { MainClass.InvalidateAllBuildingDisplayLists(); } catch { }
                try { GlSectionCaps.Invalidate(); } catch { }
                RedrawOpenGl();
            }
        }

        public static bool ExtendedElevation
        {
            get { return _extendedElevationActive; }
            set
            {
                if (_extendedElevationActive == value) return;
                _extendedElevationActive = value;
                SyncSectionBoxForElevationPlaneFilter();
                try { MainClass.InvalidateAllBuildingDisplayLists(); } catch { }
                try { GlSectionCaps.Invalidate(); } catch { }
                RedrawOpenGl();
            }
        }

        public static bool IsOpenGlViewActive()
        {
            // Ventana 3D activa; si no, la sesión de vista activa o la última activada.
            try
            {
                var af = Form.ActiveForm;
                // The active render window counts as a 3D view only when it is visible and not
                // minimized.
                if (af is RenderForm rf && !rf.IsDisposed && rf.Visible && rf.WindowState != FormWindowState.Minimized)
                    return true;
            }
            catch { }

            // The active session is authoritative when it exists. The last activated view is used
            // only when there is none.
            var s = ViewSessionManager.Shared.ActiveSession;
            if (s != null)
                return s.Kind == ViewKind.View3DRendered;
            var last = DocumentViewService.LastActivated;
            return last?.Session != null && last.Session.Kind == ViewKind.View3DRendered;
        }

        /// <summary>Restaura los indicadores de elementos extruidos según los menús principales.</summary>
        private static void RestoreExtrudedFlagsFromMenus()
        {
            try
            {
                MainForm mf = MainForm.TryGetMainForm();
                mf?.RestoreExtrudedDisplayFlagsFromMenus();

            }
            catch { }
        }

        /// <summary>
        /// Vista 3D completa: quita los cortes del explorador, oculta la caja de sección y encuadra el modelo.
        /// </summary>
        public static bool TryApplyFull3DView()
        {
            try
            {
                // Look-at mode must be set before any yaw or pitch is applied, or the angles have
                // no effect.
                PrepareLookAt();
                ClearElevationExplorerSlice();
                ClearStoryExplorerSlice();
                GlCubeFaceDrawPlane.NoteExplorerNavigation();
                try { GlAxesAndGrid.ClearCubeFaceAxisLabels(); } catch { }
                GlSectionBox.SetEnabled(false);
                GlSectionBox.SetShowRotateGrips(true);

                // Encuadra el edificio completo.
                Camara.FitViewToModel();

                RestoreExtrudedFlagsFromMenus();
                try { MainClass.InvalidateAllBuildingDisplayLists(); } catch { }
                try { RenderForm.SyncSectionBoxAfterDocumentReset(); } catch { }
                RedrawOpenGl();
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Vista superior del piso seleccionado (niveles ETABS: la cota es la de la losa).
        ///
        /// Sin modo extendido: se filtran los miembros a la cota del piso y la
        /// <see cref="GlSectionBox"/> se oculta.
        ///
        /// Modo extendido: edificio completo con la <see cref="GlSectionBox"/> activa
        /// y acotada al piso.
        /// </summary>
        public static bool TryApplyStoryTopSection(int story)
        {
            try
            {
                DocumentViewService.EnsurePlanLevelsReady();
                // Story indices below 1 are clamped to 1. An index past the level table makes the
                // call fail.
                if (story < 1) story = 1;
                if (DROWcls.levelValue == null || story >= DROWcls.levelValue.Length) return false;
                double storyZ = DROWcls.levelValue[story];

                // Mantiene sincronía: el piso marcado en el navegador coincide con lo que muestra la vista 3D.
                Myglobals.SelectedStory = story;

                PrepareLookAt();

                // Ajusta la caja al modelo completo; en modo extendido luego se acota en Y al piso.
                GlSectionBox.FitToModel();

                _storyExplorerIndex = story;
                _storyExplorerSliceActive = true;
                GlCubeFaceDrawPlane.NoteExplorerNavigation();
                try { GlAxesAndGrid.SetExplorerStoryAxisLabels(story); } catch { }
                // Story and elevation slices are mutually exclusive. Entering one turns the other
                // off.
                _elevationExplorerSliceActive = false;

                SyncSectionBoxForStoryPlaneFilter();

                if (!_extendedStoryActive)
                {
                    // Solo filtro por piso, sin caja.
                    GlSectionBox.SetEnabled(false);
                }
                else
                {
                    // Modo extendido: caja de sección acotada al piso.
                    ApplyStorySectionBoxBounds(story);
                    GlSectionBox.SetEnabled(true);
                }

                GlSectionCaps.Invalidate();

                RestoreExtrudedFlagsFromMenus();
                try { MainClass.InvalidateAllBuildingDisplayLists(); } catch { }

                // Centra la órbita en el modelo y eleva el pan a la cota del piso.
                float storyzIgnored;
                // The radius returned here is passed on to SnapCamera as the camera distance. It
                // is not used as a height.
                Camara.ComputeOrbitCenterFromModel(out storyzIgnored, false);
                if (Camara.HasModelCenter)
                {
                    // The orbit centre is raised to 1 m above the level. For a level at 3.00 the
                    // target is Y 4.00.
                    float storyCenterY = (float)(storyZ + 1.0);   // 1 m encima de la cota del piso
                    Camara.PanOffsetY = storyCenterY - Camara.ModelCenterY;
                    Camara.SyncOrbitCenterFromModelAndPan();
                }

                // Vista superior.
                double yaw, pitch;
                View3DViewCube.GetFaceCameraAnglesPublic(View3DViewCube.Face.Top, out yaw, out pitch);
                SnapCamera(yaw, pitch, storyzIgnored);
                GlSectionBox.SetShowRotateGrips(false);

                RedrawOpenGl();
                return true;
            }
            catch { return false; }
        }

	/// <summary>
	///     Vista en elevación del eje seleccionado: cámara fuera del edificio,
	///     mirando perpendicular al eje, con el corte en el plano del eje.
	/// </summary>
        public static bool TryApplyElevationSection(int elevIndex, int elevN)
        {
            try
            {
                // Elevation indices below 1 are clamped to 1.
                if (elevIndex < 1) elevIndex = 1;

                // This repeats the grid-id resolution order used by ResolveElevationGridId.
                int gridId = elevN;
                if (gridId <= 0)
                {
                    try { gridId = Myglobals.elevGridLine[elevIndex]; }
                    catch { gridId = 0; }
                }
                if (gridId <= 0)
                {
                    StructuralElevationView ev;
                    if (MIBEZO.Core.Model.ElevationStoreAccess.TryGet(elevIndex, out ev) && ev != null)
                        gridId = ev.GridLine;
                }

                StructuralGridLine gl;
                if (!(gridId > 0 && MIBEZO.Core.Model.GridStoreAccess.TryGetGridLine(gridId, out gl)) || gl == null)
                    return false;

                double x1 = gl.X1Real;
                double y1 = gl.Y1Real;
                double x2 = gl.X2Real;
                double y2 = gl.Y2Real;

                double vx = x2 - x1;
                double vy = y2 - y1;
                double mAxis = Math.Sqrt(vx * vx + vy * vy);
                // A grid line of near-zero length has no direction, so no elevation can be built
                // from it.
                if (mAxis < 1e-6) return false;

                double axisX = vx / mAxis;
                double axisY = vy / mAxis;
                // The in-plan normal is the axis rotated by +90°. For the axis (1, 0) it is (0, 1)
                // before the outward flip.
                double norCamX = -axisY;
                double norCamY =  axisX;
                FlipNormalToOutside(x1, y1, ref norCamX, ref norCamY);

                PrepareLookAt();
                // The box is refitted before the clip, so yaw and MaxX are applied to full-model
                // extents.
                GlSectionBox.FitToModel();

                ApplyElevationClip(x1, y1, x2, y2, norCamX, norCamY);

                GlSectionCaps.Invalidate();

                Myglobals.Selectedelev = elevIndex;
                if (elevN > 0)
                    Myglobals.SelectedelevN = elevN;
                else
                {
                    try { Myglobals.SelectedelevN = Myglobals.elevGridLine[elevIndex]; }
                    catch { }
                }
                try { DROWcls.EnsureElevationPlaneCoefficients(); }
                catch { }

                // The slice state is set only after the clip and globals succeed. An exception
                // earlier leaves the previous slice active.
                _elevationExplorerSliceActive = true;
                _elevExplorerIndex = elevIndex;
                _elevExplorerGridId = gridId;   // Línea de rejilla que define el plano de la elevación.
                ClearStoryExplorerSlice();
                GlCubeFaceDrawPlane.NoteExplorerNavigation();
                try { GlAxesAndGrid.SetExplorerElevationAxisLabels(gridId, norCamX, norCamY); } catch { }

                RestoreExtrudedFlagsFromMenus();
                SyncSectionBoxForElevationPlaneFilter();
                try { MainClass.InvalidateAllBuildingDisplayLists(); } catch { }
                try { GlSectionCaps.Invalidate(); } catch { }

                // Centra la órbita en el punto medio del eje (GL Z = −Y AMS).
                float ignoredZ;
                Camara.ComputeOrbitCenterFromModel(out ignoredZ, true);
                if (Camara.HasModelCenter)
                {
                    float xCenter = (float)(0.5 * (x1 + x2));
                    // GL Z is minus model Y, so the midpoint Y is negated.
                    float yUnity = (float)(-0.5 * (y1 + y2));
                    Camara.PanOffsetX = xCenter - Camara.ModelCenterX;
                    Camara.PanOffsetZ = yUnity - Camara.ModelCenterZ;
                    Camara.SyncOrbitCenterFromModelAndPan();
                }

                // Cámara mirando hacia el plano del eje.
                double yawDeg = Math.Atan2(-norCamX, -norCamY) * 180.0 / Math.PI;
                yawDeg = View3DOrbitCamera.WrapDeg360(yawDeg);
                SnapCamera(yawDeg, 90.0, ignoredZ);
                GlSectionBox.SetShowRotateGrips(false);

                RedrawOpenGl();
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Invierte (<paramref name="nCamX"/>, <paramref name="nCamY"/>) si apunta hacia el centro del
        /// modelo, para que la cámara quede fuera del edificio. Centro en planta:
        ///   <c>(xc, yc) = ((minX + maxX)/2, −(minZ + maxZ)/2)</c>
        /// (AABB en GL: GL Z = −AMS Y, GL X = AMS X).
        /// </summary>
        private static void FlipNormalToOutside(
            double x1, double y1, ref double nCamX, ref double nCamY)
        {
            float minX, minY, minZ, maxX, maxY, maxZ;
            // Without a model AABB the normal is left unchanged.
            if (!Camara.TryGetModelAabb(out minX, out minY, out minZ, out maxX, out maxY, out maxZ, false))
                return;
            double xc = 0.5 * (minX + maxX);
            double yc = -0.5 * (minZ + maxZ);

            // A positive dot product means the normal points from the line toward the model
            // centre. Flipping it puts the camera outside.
            double dot = (xc - x1) * nCamX + (yc - y1) * nCamY;
            if (dot > 0)
            {
                nCamX = -nCamX;
                nCamY = -nCamY;
            }
        }

        /// <summary>Configura <see cref="GlSectionBox.YawDeg"/> y <see cref="GlSectionBox.MaxX"/> para el corte vertical a lo largo del eje.</summary>
        private static void ApplyElevationClip(
            double x1, double y1, double x2, double y2,
            double nCamX, double nCamY)
        {
            double axisX = nCamX;            // normal en planta GL (X, Z = −Y AMS)
            // The plan normal is taken into GL axes, with GL Z = −model Y.
            double axisY = -nCamY;
            double lenInplan = Math.Sqrt(axisX * axisX + axisY * axisY);
            if (lenInplan < 1e-8) return;
            axisX /= lenInplan;
            axisY /= lenInplan;

            // The box yaw aligns its local X with the outward normal, so MaxX is the face toward
            // the camera.
            float yaw = (float)(Math.Atan2(axisY, axisX) * 180.0 / Math.PI);
            GlSectionBox.YawDeg = yaw;
            GlSectionBox.FitLocalExtentsToWorldAabb();

            float midX = (float)((x1 + x2) * 0.5);
            float midZ = (float)(-(y1 + y2) * 0.5);

            // Punto a 1 m del eje hacia la cámara, llevado a coordenadas locales de la caja.
            float pivotX, pivotY, pivotZ;
            GlSectionBox.GetYawPivot(out pivotX, out pivotY, out pivotZ);
            // A point 1 m outward from the axis midpoint becomes the box face, so members on the
            // axis stay inside the box.
            float cameraFacingPlaneX = midX + (float)(axisX * 1.0);
            float cameraFacingPlaneZ = midZ + (float)(axisY * 1.0);
            float localCameraFacingPlaneX, localYIrrelevant, localZIrrelevant;
            GlSectionBox.WorldToLocal(cameraFacingPlaneX, pivotY, cameraFacingPlaneZ,
                                      out localCameraFacingPlaneX, out localYIrrelevant, out localZIrrelevant);

            // La cara de la caja hacia la cámara (MaxX) se coloca en ese punto.
            GlSectionBox.MaxX = localCameraFacingPlaneX;
            // MaxX is kept at least 15 cm beyond MinX so the box never collapses or turns inside
            // out.
            if (GlSectionBox.MaxX - GlSectionBox.MinX < BoxMinSize)
                GlSectionBox.MaxX = GlSectionBox.MinX + BoxMinSize;
        }

        // ── Cámara ──────────────────────────────────────────────────────

        /// <summary>
        /// Cancela la animación del cubo de vista y pasa la cámara a modo lookAt,
        /// necesario para que los ángulos fijados desde el cubo tengan efecto.
        /// </summary>
        private static void PrepareLookAt()
        {
            try { GlViewCube.Cancel(); } catch { }
            Camara.SwitchToLookAtMode();
        }

        /// <summary>Orienta la cámara con yaw/pitch a una distancia proporcional al radio del modelo.</summary>
        private static void SnapCamera(double yawDeg, double pitchDeg, float radius)
        {
            // The radius is clamped to 5–500 and the distance is 2.2 times it, at least 15. A
            // radius of 10 gives a distance of 22 and an orthographic half-height of 7.92.
            if (radius < 5f)  radius = 5f;
            if (radius > 500f) radius = 500f;
            float editingState = radius * 2.2f;
            editingState = Math.Max(editingState, 15f);
            GlViewCube.SetCamaraYawPitch(yawDeg, pitchDeg, editingState);
            Camara.OrthographicHalfHeight = editingState * 0.36f;
            Camara.EyeIsRelativeToOrbit = true;
        }

        // ── Redraw ──────────────────────────────────────────────────────

        private static void RedrawOpenGl()
        {
            try
            {
                RenderForm.RedrawAllOpenForExplorerNav();
            }
            catch { }
        }
    }
}
