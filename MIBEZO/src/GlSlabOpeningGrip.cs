/*
 * Lets the user select, move, reshape and delete slab openings in both the OpenGL 3D view and the
 * GDI+ plan view. Each opening is stored as a rectangle (U0..V1) or a polygon (PolyU/PolyV) in the
 * u,v parameter space of its host slab's four corners; world points are mapped to u,v by inverse
 * bilinear projection and back by bilinear interpolation. A press either selects or calls Arm,
 * which snapshots the shape into base and live arrays. Move events feed ApplyDrag, which rewrites
 * only the live arrays. Release or a second click runs FinishEdit, which writes to
 * SlabOpeningStore, resplits the host and remeshes. Draw and DrawPlan show the live shape during
 * an edit and the stored shape otherwise.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Analysis;
using MIBEZO.Classes.PlanView;
using MIBEZO.Core.Model;
using Tao.OpenGl;

namespace MIBEZO
{
    /// <summary>
    /// Select slab openings (GL + MIBEZO_Plan) to toggle selection, drag corner vertices
    /// to edit, or empty a selection with one click and Delete to remove several openings.
    /// </summary>
    internal static class GlSlabOpeningGrip
    {
        /// <summary>
        /// Side of the square grip drawn in plan view, in pixels. It is also the base of the vertex
        /// hit tolerances: 14 px (GripPixels + 4) in plan and 16 px (GripPixels * 1.6) in GL, both
        /// measured as Manhattan distance.
        /// </summary>
        private const int GripPixels       = 10;

        /// <summary>
        /// True while an opening's geometry gesture is armed by Arm; Draw and DrawPlan then show
        /// the live shape for _editId.
        /// </summary>
        private static bool _editing;
        /// <summary>
        /// True while a plan-view press owns the pointer, whether it armed an edit or only changed
        /// the selection.
        /// </summary>
        private static bool _planDrag;
        /// <summary>
        /// Records which view armed the gesture; the GL handlers ignore plan gestures and the plan
        /// finish only commits plan edits.
        /// </summary>
        private static bool _fromPlan;
        /// <summary>
        /// True when this gesture may edit geometry (opening was already selected).
        /// First click only arms selection so dragging never moves a just-selected opening.
        /// </summary>
        private static bool _canEdit;
        /// <summary>
        /// Set once the pointer passes the 4-pixel threshold; decides between committing the edit
        /// and simply ending the gesture.
        /// </summary>
        private static bool _moved;
        /// <summary>
        /// True when the edited opening is a polygon; otherwise the rectangle fields _u0.._v1 are
        /// edited and mirrored into the live arrays.
        /// </summary>
        private static bool _poly;
        /// <summary>
        /// Id of the opening under the gesture, 0 when none; TryUpdatePlanDrag refuses ids below 1.
        /// </summary>
        private static int  _editId;
        /// <summary>
        /// Index of the grabbed corner in ReadShape order, or -1 when the whole shape is being
        /// translated.
        /// </summary>
        private static int  _vertex;
        /// <summary>
        /// Pixel position of the press, compared against each move for the drag threshold.
        /// </summary>
        private static int  _downPx;
        private static int  _downPy;
        /// <summary>
        /// The u,v under the pointer at press time; a whole-shape move translates by (current u,v
        /// minus this).
        /// </summary>
        private static double _grabU;
        private static double _grabV;
        /// <summary>
        /// Rectangle under edit, copied from the opening in Arm and passed to
        /// SlabOpeningStore.TryUpdate by FinishEdit.
        /// </summary>
        private static double _u0, _v0, _u1, _v1;
        /// <summary>
        /// Shape snapshot taken at press time and never changed during the drag, so each frame
        /// recomputes from it and clamping never accumulates.
        /// </summary>
        private static double[] _baseU, _baseV;
        /// <summary>
        /// Shape shown while dragging; for polygons this is what FinishEdit commits.
        /// </summary>
        private static double[] _liveU, _liveV;

        /// <summary>
        /// Lets callers know whether an edit is armed, from either view.
        /// </summary>
        public static bool IsEditing
        {
            get { return _editing; }
        }

        /// <summary>
        /// True while a plan press (edit or select-only) still owns the pointer.
        /// </summary>
        public static bool IsPlanDragging
        {
            get { return _planDrag; }
        }

        /// <summary>
        /// Deselects every opening in the store and drops any armed gesture without committing its
        /// live shape.
        /// </summary>
        public static void ClearSelection()
        {
            SlabOpeningStore.ClearSelection();
            CancelEdit();
        }

        /// <summary>
        /// Resets gesture state without touching the store, so an uncommitted live shape is
        /// discarded. _downPx, _grabU and _u0.._v1 are left as they are and are rewritten by the
        /// next Arm.
        /// </summary>
        public static void CancelEdit()
        {
            _editing = false;
            _planDrag = false;
            _fromPlan = false;
            _canEdit = false;
            _moved = false;
            _poly = false;
            _editId = 0;
            _vertex = -1;
            _liveU = null;
            _liveV = null;
            _baseU = null;
            _baseV = null;
        }

        /// <summary>
        /// Returns true only when Escape was consumed. In draw mode it returns false so the
        /// placement tool can handle Escape itself.
        /// </summary>
        public static bool TryEscape()
        {
            if (GlSlabOpeningPlace.IsDrawMode) return false;
            if (!_editing && !_planDrag && !SlabOpeningStore.HasSelection()) return false;
            SlabOpeningStore.ClearSelection();
            CancelEdit();
            return true;
        }

        public static bool TryHandlePlanDown(double worldX, double worldY, double storyZ, int mouseX, int mouseY)
        {
            if (GlSlabOpeningPlace.IsDrawMode) return false;
            // While analysis is active or the structure is blocked, plan presses are not consumed
            // at all. The GL click path still allows selection in that state.
            if (Myglobals.IfAnalysis != 0 || Myglobals.StructureIsBlocked != 0) return false;

            SlabOpeningStore.SlabOpening hit;
            int vertex;
            // Grips are tested first, so a press near a corner of an already selected opening
            // drags that corner rather than the whole shape. Holding Ctrl or Shift skips grips so
            // the press toggles selection instead.
            if (TryHitPlanVertex(worldX, worldY, storyZ, mouseX, mouseY, out hit, out vertex)
                && hit.Selected && !AdditiveSelect())
            {
                Arm(hit, vertex, true, mouseX, mouseY, worldX, worldY, storyZ);
                return true;
            }

            // A press inside an opening selects it on the first click, which arms selection only.
            // A plain click on an opening that is already selected arms a whole-shape move.
            if (TryHitPlanOpening(worldX, worldY, storyZ, out hit))
            {
                bool beginEdit;
                ApplySelection(hit, out beginEdit);
                if (beginEdit)
                    Arm(hit, -1, true, mouseX, mouseY, worldX, worldY, storyZ);
                else
                    ArmSelectOnly(hit, mouseX, mouseY);
                return true;
            }

            // Returning false means the press did not hit any opening on this story.
            return false;
        }

        /// <summary>
        /// Maps each opening on the story to screen pixels and selects it if it lies fully inside
        /// the rectangle (windowOnly) or crosses it. It only adds to the selection and never clears
        /// it. The returned count includes openings that were already selected.
        /// </summary>
        public static int SelectInPlanRect(int minX, int maxX, int minY, int maxY,
            bool windowOnly, double storyZ)
        {
            int picked = 0;
            foreach (SlabOpeningStore.SlabOpening o in SlabOpeningStore.Items)
            {
                if (!OnStory(o, storyZ)) continue;

                double[] us, vs;
                ReadShape(o, out us, out vs);
                float[] sx = new float[us.Length];
                float[] sy = new float[us.Length];
                int n = 0;
                for (int i = 0; i < us.Length; i++)
                {
                    double x, y, z;
                    // Vertices whose host corners cannot be found are skipped. An opening with
                    // fewer than 3 mapped vertices cannot form a polygon and is ignored.
                    if (!TryWorld(o, us[i], vs[i], out x, out y, out z)) continue;
                    int px, py;
                    PlanSelectionRect.WorldToScreen(x, y, out px, out py);
                    sx[n] = px;
                    sy[n] = py;
                    n++;
                }
                if (n < 3) continue;
                // The arrays are trimmed to n so the polygon tests receive exactly the mapped
                // vertices.
                if (n != sx.Length)
                {
                    float[] csx = new float[n];
                    float[] csy = new float[n];
                    Array.Copy(sx, csx, n);
                    Array.Copy(sy, csy, n);
                    sx = csx;
                    sy = csy;
                }

                bool hit = windowOnly
                    ? PlanSelectionRect.PolygonFullyInside(sx, sy, n,
                          minX, maxX, minY, maxY)
                    : PlanSelectionRect.PolygonCrosses(sx, sy, n,
                          minX, maxX, minY, maxY);
                if (!hit) continue;

                o.Selected = true;
                picked++;
            }
            return picked;
        }

        /// <summary>Moves a plan-selected opening while dragging (after threshold).</summary>
        public static bool TryUpdatePlanDrag(double worldX, double worldY, double storyZ, int mouseX, int mouseY)
        {
            if (!_planDrag || !_canEdit || _editId < 1) return false;
            if (!_moved)
            {
                int dx = mouseX - _downPx;
                int dy = mouseY - _downPy;
                // 16 is 4 pixels squared. For example, dx=3 and dy=2 give 13 < 16, so the shape
                // stays put.
                if (dx * dx + dy * dy < 16) return true;
            }

            _moved = true;
            double u, v;
            SlabOpeningStore.SlabOpening o = Find(_editId);
            // If the pointer falls outside the host's mapping, or the opening no longer exists,
            // the frame is skipped but the gesture continues.
            if (!TryProject(o, worldX, worldY, storyZ, out u, out v)) return true;

            ApplyDrag(u, v);
            return true;
        }

        /// <summary>Commits a moved plan edit, otherwise ends the plan gesture.</summary>
        public static void TryFinishPlanDrag()
        {
            if (!_planDrag && !_editing) return;
            if (_fromPlan && _moved && _editing)
            {
                FinishEdit();
                return;
            }

            _planDrag = false;
            _fromPlan = false;
            _canEdit = false;
            _editing = false;
            _moved = false;
            _vertex = -1;
            _liveU = null;
            _liveV = null;
            _baseU = null;
            _baseV = null;
        }

        /// <summary>
        /// Handles a GL-view click. It returns true when openings consumed the click.
        /// </summary>
        public static bool TryHandleLeftClick(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (GlSlabOpeningPlace.IsDrawMode) return false;

            // Editing is allowed only outside analysis and when the structure is not blocked;
            // selection is still allowed either way.
            bool editable = Myglobals.IfAnalysis == 0 && Myglobals.StructureIsBlocked == 0;

            // A click while a GL edit is still armed ends it: it commits if the pointer moved and
            // discards the edit otherwise.
            if (_editing && !_fromPlan)
            {
                if (!editable) return false;
                if (_moved) FinishEdit();
                else CancelEdit();
                return true;
            }

            SlabOpeningStore.SlabOpening hit;
            int vertex;
            // Grips of selected openings are tested before bodies, and only when editing is
            // allowed and no additive modifier is held.
            if (editable && TryHitGlVertex(mouseX, mouseY, viewW, viewH, out hit, out vertex)
                && hit.Selected && !AdditiveSelect())
            {
                Arm(hit, vertex, false, mouseX, mouseY, 0, 0, 0);
                // The grab point is the ray's hit on the host slab. If the ray misses, it falls
                // back to the grabbed vertex's stored u,v. Vertex drags in ApplyDrag do not use
                // the grab point in any case.
                if (!TryPickUv(hit, mouseX, mouseY, viewW, viewH, out _grabU, out _grabV))
                {
                    _grabU = (_vertex >= 0 && _baseU != null) ? _baseU[_vertex] : 0;
                    _grabV = (_vertex >= 0 && _baseV != null) ? _baseV[_vertex] : 0;
                }
                return true;
            }

            // Selection toggles even when editing is blocked. A move is armed only when editing is
            // allowed and the opening was already selected.
            if (TryHitGlOpening(mouseX, mouseY, viewW, viewH, out hit))
            {
                bool beginEdit;
                ApplySelection(hit, out beginEdit);
                if (editable && beginEdit)
                {
                    Arm(hit, -1, false, mouseX, mouseY, 0, 0, 0);
                    if (!TryPickUv(hit, mouseX, mouseY, viewW, viewH, out _grabU, out _grabV))
                    {
                        _grabU = 0;
                        _grabV = 0;
                    }
                }
                return true;
            }

            // A plain click on empty space clears the selection. With Ctrl or Shift held, the
            // selection is kept and the click is not consumed.
            if (SlabOpeningStore.HasSelection() && !AdditiveSelect())
            {
                SlabOpeningStore.ClearSelection();
                CancelEdit();
                return true;
            }

            return false;
        }

        /// <summary>
        /// GL counterpart of TryUpdatePlanDrag. Here _moved is set only after a successful pick, so
        /// ray misses before the first hit do not count as movement. It returns false if the edited
        /// opening has disappeared.
        /// </summary>
        public static bool TryUpdateDrag(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!_editing || _fromPlan) return false;
            if (!_moved)
            {
                int dx = mouseX - _downPx;
                int dy = mouseY - _downPy;
                if (dx * dx + dy * dy < 16) return true;
            }

            SlabOpeningStore.SlabOpening o = Find(_editId);
            if (o == null) return false;

            double u, v;
            if (!TryPickUv(o, mouseX, mouseY, viewW, viewH, out u, out v)) return true;

            _moved = true;
            ApplyDrag(u, v);
            return true;
        }

        /// <summary>
        /// A release without movement only clears _editing; the other fields stay until the next
        /// Arm or CancelEdit. Because LiveOrStored requires _editing, the stored shape is drawn
        /// again.
        /// </summary>
        public static bool TryConsumeMouseUp()
        {
            if (!_editing || _fromPlan) return false;
            if (_moved) FinishEdit();
            else
            {
                _editing = false;
                _moved = false;
            }
            return true;
        }

        /// <summary>
        /// Deletes the selected openings through SlabOpeningSplit and remeshes only on success. If
        /// editing is blocked, nothing is selected or the split layer fails, it returns false and
        /// keeps the gesture state.
        /// </summary>
        public static bool TryDeleteSelected()
        {
            if (Myglobals.IfAnalysis != 0 || Myglobals.StructureIsBlocked != 0) return false;
            // The opening under an armed edit is marked selected so that Delete includes it.
            if (_editing && _editId > 0)
            {
                for (int i = 0; i < SlabOpeningStore.Items.Count; i++)
                    if (SlabOpeningStore.Items[i].Id == _editId)
                        SlabOpeningStore.Items[i].Selected = true;
            }
            if (!SlabOpeningStore.HasSelection()) return false;
            if (!SlabOpeningSplit.DeleteSelectedOpenings()) return false;
            RemeshAndRefresh();
            CancelEdit();
            return true;
        }

        /// <summary>
        /// Draws a GL overlay of every selected opening, plus the one being edited, as yellow line
        /// loops with vertex points.
        /// </summary>
        public static void Draw()
        {
            if (!SlabOpeningStore.HasAny()) return;

            // pushed ensures glPopAttrib runs only if glPushAttrib succeeded. The pushed state
            // restores lighting, depth test, line width and point size afterwards.
            bool pushed = false;
            try
            {
                Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_LINE_BIT | Gl.GL_POINT_BIT | Gl.GL_ENABLE_BIT);
                pushed = true;
                Gl.glDisable(Gl.GL_LIGHTING);
                // Depth test is off so the outline is visible through the slab surface it lies on.
                Gl.glDisable(Gl.GL_DEPTH_TEST);
                Gl.glPointSize(8.0f);
                Gl.glColor3f(1.0f, 0.85f, 0.10f);
                Gl.glLineWidth(3.0f);

                foreach (SlabOpeningStore.SlabOpening o in SlabOpeningStore.Items)
                {
                    if (!o.Selected && !(_editing && o.Id == _editId)) continue;

                    double[] us, vs;
                    LiveOrStored(o, out us, out vs);

                    Gl.glBegin(Gl.GL_LINE_LOOP);
                    for (int i = 0; i < us.Length; i++) Emit(o, us[i], vs[i]);
                    Gl.glEnd();

                    // Vertex points (grips) are drawn only when architectural elements may be
                    // mutated.
                    if (ArchOpeningSupport.CanMutateArchitecturalElements())
                    {
                        Gl.glBegin(Gl.GL_POINTS);
                        for (int i = 0; i < us.Length; i++) Emit(o, us[i], vs[i]);
                        Gl.glEnd();
                    }
                }
            }
            finally
            {
                if (pushed)
                {
                    try { Gl.glPopAttrib(); }
                    catch { }
                }
            }
        }

        /// <summary>GDI+ selection overlay on MIBEZO_Plan.</summary>
        public static void DrawPlan(Graphics g)
        {
            // Draws a GDI+ overlay of the selected openings on the plan view.
            if (g == null || !SlabOpeningStore.HasAny()) return;

            bool any = false;
            // This scan exits before any GDI+ objects are created when nothing is selected or
            // being edited.
            for (int j = 0; j < SlabOpeningStore.Items.Count; j++)
            {
                if (SlabOpeningStore.Items[j].Selected || (_editing && SlabOpeningStore.Items[j].Id == _editId))
                {
                    any = true;
                    break;
                }
            }
            if (!any) return;

            // Each opening gets a translucent fill (alpha 48), an outline, and a square grip
            // centred on every mapped vertex. For example, a vertex at (100,50) gets the grip
            // rectangle (95,45,10,10).
            using (SolidBrush fill = new SolidBrush(Color.FromArgb(48, 255, 214, 40)))
            using (Pen edge = new Pen(Color.FromArgb(255, 196, 20), 2f))
            using (SolidBrush grip = new SolidBrush(Color.FromArgb(255, 196, 20)))
            using (Pen gripEdge = new Pen(Color.FromArgb(120, 80, 0), 1f))
            {
                foreach (SlabOpeningStore.SlabOpening o in SlabOpeningStore.Items)
                {
                    if (!o.Selected && !(_editing && o.Id == _editId)) continue;

                    double[] us, vs;
                    LiveOrStored(o, out us, out vs);

                    Point[] pts = new Point[us.Length];
                    int n = 0;
                    for (int i = 0; i < us.Length; i++)
                    {
                        double x, y, z;
                        if (!TryWorld(o, us[i], vs[i], out x, out y, out z)) continue;
                        pts[n++] = PlanPoint(x, y);
                    }
                    // FillPolygon uses the whole array, so unmapped slots are trimmed off and
                    // shapes with fewer than 3 points are skipped.
                    if (n < 3) continue;
                    if (n != pts.Length)
                    {
                        Point[] trim = new Point[n];
                        Array.Copy(pts, trim, n);
                        pts = trim;
                    }

                    g.FillPolygon(fill, pts);
                    g.DrawPolygon(edge, pts);

                    int gp = GripPixels;
                    for (int i = 0; i < pts.Length; i++)
                    {
                        Rectangle r = new Rectangle(pts[i].X - gp / 2, pts[i].Y - gp / 2, gp, gp);
                        g.FillRectangle(grip, r);
                        g.DrawRectangle(gripEdge, r);
                    }
                }
            }
        }

        /// <summary>
        /// Starts an edit: it snapshots the stored shape into _baseU/_baseV and clones it into the
        /// live arrays, so drags never touch the store before FinishEdit. For rectangles, ReadShape
        /// gives the corners as (u0,v0),(u1,v0),(u1,v1),(u0,v1), which is the vertex numbering
        /// ApplyDrag uses.
        /// </summary>
        private static void Arm(SlabOpeningStore.SlabOpening o, int vertex, bool fromPlan,
            int mouseX, int mouseY, double worldX, double worldY, double storyZ)
        {
            _editing = true;
            _planDrag = fromPlan;
            _fromPlan = fromPlan;
            _canEdit = true;
            _moved = false;
            _editId = o.Id;
            _vertex = vertex;
            _downPx = mouseX;
            _downPy = mouseY;
            _poly = o.HasPolygon;
            ReadShape(o, out _baseU, out _baseV);
            _liveU = (double[])_baseU.Clone();
            _liveV = (double[])_baseV.Clone();
            if (!_poly)
            {
                _u0 = o.U0; _v0 = o.V0; _u1 = o.U1; _v1 = o.V1;
            }

            // Plan presses compute the grab point here by projecting the world point. GL callers
            // pass zeros for the world arguments and set _grabU/_grabV themselves after Arm
            // returns.
            if (fromPlan)
            {
                if (!TryProject(o, worldX, worldY, storyZ, out _grabU, out _grabV))
                {
                    _grabU = (vertex >= 0) ? _baseU[vertex] : 0;
                    _grabV = (vertex >= 0) ? _baseV[vertex] : 0;
                }
            }
        }

        /// <summary>
        /// Applies one drag frame to the live shape. The target u,v is first clamped to 0..1.
        /// </summary>
        private static void ApplyDrag(double u, double v)
        {
            u = Clamp01(u);
            v = Clamp01(v);

            if (_vertex >= 0)
            {
                // A polygon moves only the grabbed vertex; an index beyond the array is ignored.
                if (_poly)
                {
                    if (_vertex < _liveU.Length)
                    {
                        _liveU[_vertex] = u;
                        _liveV[_vertex] = v;
                    }
                }
                else
                {
                    // A rectangle corner moves the two edges that meet there. For example,
                    // dragging corner 1 to (0.7,0.2) sets u1=0.7 and v0=0.2, and SyncRectLive then
                    // rebuilds all four live corners.
                    if (_vertex == 0) { _u0 = u; _v0 = v; }
                    else if (_vertex == 1) { _u1 = u; _v0 = v; }
                    else if (_vertex == 2) { _u1 = u; _v1 = v; }
                    else if (_vertex == 3) { _u0 = u; _v1 = v; }
                    SyncRectLive();
                }
            }
            else
            {
                // Whole-shape moves use the offset from the grab point, applied to the press-time
                // snapshot rather than to the previous frame.
                double du = u - _grabU;
                double dv = v - _grabV;
                if (_poly)
                {
                    if (_baseU != null && _liveU != null)
                        Translate(_baseU, _baseV, du, dv, _liveU, _liveV);
                }
                else
                {
                    double lo, hi, low, loh;
                    double u0 = (_baseU != null) ? _baseU[0] : _u0;
                    double u1 = (_baseU != null) ? _baseU[1] : _u1;
                    double v0 = (_baseV != null) ? _baseV[0] : _v0;
                    // v1 is read from base index 2, because ReadShape stores (u1,v1) there.
                    double v1 = (_baseV != null && _baseV.Length > 2) ? _baseV[2] : _v1;
                    // These bounds keep the moved rectangle inside 0..1. For example, with u0=0.2
                    // and u1=0.5, du is limited to [-0.2, 0.5]; a requested du of 0.7 becomes 0.5,
                    // giving u0=0.7 and u1=1.0.
                    lo = -Math.Min(u0, u1);
                    hi = 1.0 - Math.Max(u0, u1);
                    low = -Math.Min(v0, v1);
                    loh = 1.0 - Math.Max(v0, v1);

                    if (du < lo) du = lo;
                    if (du > hi) du = hi;
                    if (dv < low) dv = low;
                    if (dv > loh) dv = loh;
                    _u0 = u0 + du;
                    _u1 = u1 + du;
                    _v0 = v0 + dv;
                    _v1 = v1 + dv;
                    SyncRectLive();
                }
            }
        }

        /// <summary>
        /// Rewrites the four live corners from _u0.._v1 in ReadShape order, so the drawn shape
        /// matches what FinishEdit commits. It does nothing if the live arrays are missing or have
        /// fewer than 4 entries.
        /// </summary>
        private static void SyncRectLive()
        {
            if (_liveU == null || _liveU.Length < 4) return;
            double u0 = _u0;
            double u1 = _u1;
            double v0 = _v0;
            double v1 = _v1;
            _liveU[0] = u0; _liveV[0] = v0;
            _liveU[1] = u1; _liveV[1] = v0;
            _liveU[2] = u1; _liveV[2] = v1;
            _liveU[3] = u0; _liveV[3] = v1;
        }

        /// <summary>
        /// Translates a polygon by (du,dv) while keeping every vertex inside 0..1. It intersects
        /// each vertex's allowed offset range and clamps to it. For example, base u values {0.1,
        /// 0.6, 0.4} give lo=-0.1 and hi=0.4, so du=0.5 becomes 0.4. The output arrays must be at
        /// least as long as the base arrays.
        /// </summary>
        private static void Translate(double[] bu, double[] bv, double du, double dv,
            double[] ou, double[] ov)
        {
            // The ±1e9 starting values are replaced as soon as the first vertex is examined.
            double lo = -1e9, hi = 1e9, low = -1e9, loh = 1e9;
            for (int i = 0; i < bu.Length; i++)
            {
                if (-bu[i] > lo) lo = -bu[i];
                if (1.0 - bu[i] < hi) hi = 1.0 - bu[i];
                if (-bv[i] > low) low = -bv[i];
                if (1.0 - bv[i] < loh) loh = 1.0 - bv[i];
            }
            if (du < lo) du = lo;
            if (du > hi) du = hi;
            if (dv < low) dv = low;
            if (dv > loh) dv = loh;
            for (int i = 0; i < bu.Length; i++)
            {
                ou[i] = bu[i] + du;
                ov[i] = bv[i] + dv;
            }
        }

        /// <summary>
        /// Commits the live shape through SlabOpeningStore: polygons go to TryUpdatePolygon and
        /// rectangles to TryUpdate.
        /// </summary>
        private static void FinishEdit()
        {
            // The id, shape kind and host are captured before CancelEdit clears the gesture.
            // CancelEdit runs before any message box or remesh, so events arriving meanwhile see
            // no half-finished edit.
            int id = _editId;
            bool poly = _poly;
            SlabOpeningStore.SlabOpening o = Find(id);
            int hostId = (o != null) ? o.HostId : 0;
            string err = null;
            bool ok = (o != null);
            if (ok && poly)
                ok = SlabOpeningStore.TryUpdatePolygon(id, _liveU, _liveV, out err);
            else if (ok)
                ok = SlabOpeningStore.TryUpdate(id, _u0, _v0, _u1, _v1, out err);
            CancelEdit();
            // If the store rejects the shape, its message (or a default text) is shown and the
            // opening stays selected, with no resplit or remesh.
            if (!ok)
            {
                MessageBox.Show(err ?? "Invalid opening.", "AMS");
                KeepSelected(id);
                return;
            }

            if (hostId != 0)
            {
                // Resplit errors are swallowed, and the remesh still runs.
                try { SlabOpeningSplit.ResplitHost(hostId); }
                catch { }
            }
            KeepSelected(id);
            RemeshAndRefresh();
        }

        /// <summary>
        /// Reselects every item with this id; it does nothing if the opening no longer exists.
        /// </summary>
        private static void KeepSelected(int id)
        {
            for (int i = 0; i < SlabOpeningStore.Items.Count; i++)
                if (SlabOpeningStore.Items[i].Id == id)
                    SlabOpeningStore.Items[i].Selected = true;
        }

        /// <summary>
        /// True when Ctrl or Shift is held at call time. Such clicks toggle selection and bypass
        /// the grips.
        /// </summary>
        private static bool AdditiveSelect()
        {
            Keys m = Control.ModifierKeys;
            return (m & Keys.Control) == Keys.Control || (m & Keys.Shift) == Keys.Shift;
        }

        /// <summary>
        /// Without a modifier, a click on an unselected opening only selects it, while a click on
        /// an already selected one requests an edit. With Ctrl or Shift, the opening's selection
        /// toggles. Other openings' selection is never changed here.
        /// </summary>
        private static void ApplySelection(SlabOpeningStore.SlabOpening hit, out bool beginEdit)
        {
            beginEdit = false;
            if (hit == null) return;

            if (AdditiveSelect())
            {
                hit.Selected = !hit.Selected;
                return;
            }

            if (!hit.Selected)
            {
                hit.Selected = true;
                return;
            }

            beginEdit = true;
        }

        /// <summary>
        /// Records a plan press that only changed the selection. The plan view keeps the pointer,
        /// so TryFinishPlanDrag ends it, while _canEdit false blocks movement and the null live
        /// arrays make drawing use the stored shape.
        /// </summary>
        private static void ArmSelectOnly(SlabOpeningStore.SlabOpening hit, int mouseX, int mouseY)
        {
            _planDrag = true;
            _fromPlan = true;
            _canEdit = false;
            _editing = false;
            _moved = false;
            _poly = (hit != null && hit.HasPolygon);
            _vertex = -1;
            _editId = (hit != null) ? hit.Id : 0;
            _liveU = null;
            _liveV = null;
            _baseU = null;
            _baseV = null;
            _downPx = mouseX;
            _downPy = mouseY;
        }

        private static void RemeshAndRefresh()
        {
            // The store already holds the change, so the file is marked changed before re-meshing.
            Myglobals.TheFileIsChanged = 1;
            try
            {
                // A re-mesh failure is reported to the user, and the views are still refreshed.
                try { SlabOpeningAddForm.RemeshAllSlabs(); }
                catch (Exception ex) { MessageBox.Show(ex.Message ?? "Re-meshing failed.", "AMS"); }
                // Without a main form, only the building display lists are invalidated.
                MainForm mf = MainForm.TryGetMainForm();
                if (mf != null)
                {
                    mf.MakeTempFiles(true);
                    // The plan, elevation and 3D renders are regenerated after the temp files are
                    // rebuilt; the outer catch swallows any failure in this refresh.
                    new DROWcls().Render2d();
                    new DROWcls().Renderelev();
                    new DROWcls().Render3d();
                    try { mf.pictureBox3Draw(); } catch { }
                }
                MainClass.InvalidateAllBuildingDisplayLists();
            }
            catch { }
        }

        /// <summary>
        /// Uses the live arrays only for the opening being edited, and only when they pair up with
        /// at least 3 vertices. Otherwise it reads the stored shape.
        /// </summary>
        private static void LiveOrStored(SlabOpeningStore.SlabOpening o, out double[] us, out double[] vs)
        {
            if (_editing && o.Id == _editId && _liveU != null && _liveV != null
                && _liveU.Length == _liveV.Length && _liveU.Length >= 3)
            {
                us = _liveU;
                vs = _liveV;
            }
            else
                ReadShape(o, out us, out vs);
        }

        /// <summary>
        /// Returns copies, so callers may modify the arrays freely. A rectangle becomes the corners
        /// (u0,v0),(u1,v0),(u1,v1),(u0,v1), and a null opening becomes four zero corners.
        /// </summary>
        private static void ReadShape(SlabOpeningStore.SlabOpening o, out double[] us, out double[] vs)
        {
            if (o != null && o.HasPolygon)
            {
                us = (double[])o.PolyU.Clone();
                vs = (double[])o.PolyV.Clone();
                return;
            }
            double u0 = (o != null) ? o.U0 : 0, v0 = (o != null) ? o.V0 : 0;
            double u1 = (o != null) ? o.U1 : 0, v1 = (o != null) ? o.V1 : 0;
            us = new double[] { u0, u1, u1, u0 };
            vs = new double[] { v0, v0, v1, v1 };
        }

        /// <summary>
        /// Linear search by id; it returns null when the opening is gone, for example after a
        /// delete.
        /// </summary>
        private static SlabOpeningStore.SlabOpening Find(int id)
        {
            for (int i = 0; i < SlabOpeningStore.Items.Count; i++)
                if (SlabOpeningStore.Items[i].Id == id)
                    return SlabOpeningStore.Items[i];
            return null;
        }

        /// <summary>
        /// Among openings on the story that contain the point (with an edge tolerance), it picks
        /// the one with the smallest u,v area, so a small opening lying inside a larger one can
        /// still be clicked.
        /// </summary>
        private static bool TryHitPlanOpening(double x, double y, double storyZ, out SlabOpeningStore.SlabOpening hit)
        {
            hit = null;
            double best = double.MaxValue;
            foreach (SlabOpeningStore.SlabOpening o in SlabOpeningStore.Items)
            {
                if (!OnStory(o, storyZ)) continue;
                double u, v;
                if (!TryProject(o, x, y, storyZ, out u, out v)) continue;
                if (!ContainsLoose(o, u, v)) continue;
                double a = Math.Abs(ShapeArea(o));
                if (a < best)
                {
                    best = a;
                    hit = o;
                }
            }
            return hit != null;
        }

        /// <summary>
        /// Searches only selected openings on the story, using their stored shape and Manhattan
        /// pixel distance. The nearest vertex closer than 14 px wins.
        /// </summary>
        private static bool TryHitPlanVertex(double x, double y, double storyZ, int mouseX, int mouseY,
            out SlabOpeningStore.SlabOpening hit, out int vertex)
        {
            hit = null;
            vertex = -1;
            double best = GripPixels + 4;
            foreach (SlabOpeningStore.SlabOpening o in SlabOpeningStore.Items)
            {
                if (!o.Selected || !OnStory(o, storyZ)) continue;
                double[] us, vs;
                ReadShape(o, out us, out vs);
                for (int i = 0; i < us.Length; i++)
                {
                    double vx, vy, vz;
                    if (!TryWorld(o, us[i], vs[i], out vx, out vy, out vz)) continue;
                    Point p = PlanPoint(vx, vy);
                    double d = Math.Abs(p.X - mouseX) + Math.Abs(p.Y - mouseY);
                    if (d < best)
                    {
                        best = d;
                        hit = o;
                        vertex = i;
                    }
                }
            }
            return hit != null && vertex >= 0;
        }

        /// <summary>
        /// Casts the pointer ray against each opening's host plane and keeps the nearest hit. Hits
        /// more than 0.08 beyond the scene depth from GlPick are dropped, so openings hidden behind
        /// other geometry are not picked. If GlPick finds nothing, the distance is MaxValue and
        /// nothing is dropped.
        /// </summary>
        private static bool TryHitGlOpening(int mouseX, int mouseY, int viewW, int viewH,
            out SlabOpeningStore.SlabOpening hit)
        {
            hit = null;
            double ox, oy, oz, dx, dy, dz;
            if (!TryRay(mouseX, mouseY, viewW, viewH, out ox, out oy, out oz, out dx, out dy, out dz))
                return false;

            double sceneDist = SceneDistance(mouseX, mouseY, viewW, viewH, ox, oy, oz);
            double best = double.MaxValue;
            foreach (SlabOpeningStore.SlabOpening o in SlabOpeningStore.Items)
            {
                double u, v, t;
                if (!RayOpening(o, ox, oy, oz, dx, dy, dz, out u, out v, out t)) continue;
                // Unlike plan picking, there is no story filter here; occlusion alone limits the
                // candidates.
                if (t > sceneDist + 0.08) continue;
                if (!ContainsLoose(o, u, v)) continue;
                if (t < best)
                {
                    best = t;
                    hit = o;
                }
            }
            return hit != null;
        }

        /// <summary>
        /// Tests vertices of selected openings only, with a Manhattan tolerance of 16 px. Vertices
        /// whose projected depth is out of range are skipped.
        /// </summary>
        private static bool TryHitGlVertex(int mouseX, int mouseY, int viewW, int viewH,
            out SlabOpeningStore.SlabOpening hit, out int vertex)
        {
            hit = null;
            vertex = -1;
            double best = GripPixels * 1.6;
            foreach (SlabOpeningStore.SlabOpening o in SlabOpeningStore.Items)
            {
                if (!o.Selected) continue;
                double[] us, vs;
                ReadShape(o, out us, out vs);
                for (int i = 0; i < us.Length; i++)
                {
                    double wx, wy, wz;
                    if (!TryWorld(o, us[i], vs[i], out wx, out wy, out wz)) continue;
                    double sx, sy;
                    if (!WorldToScreen(wx, wy, wz, viewW, viewH, out sx, out sy)) continue;
                    double d = Math.Abs(sx - mouseX) + Math.Abs(sy - mouseY);
                    if (d < best)
                    {
                        best = d;
                        hit = o;
                        vertex = i;
                    }
                }
            }
            return hit != null && vertex >= 0;
        }

        /// <summary>
        /// Intersects the ray with the plane through corner 1, whose normal is the cross product of
        /// the edges to corners 2 and 4. A ray parallel to the plane (den near 0) or a hit behind
        /// the origin is rejected. The hit point is mapped back to u,v by inverse bilinear
        /// projection on all four corners. Because TryRay normalises the direction, t is a
        /// world-space distance.
        /// </summary>
        private static bool RayOpening(SlabOpeningStore.SlabOpening o,
            double ox, double oy, double oz, double dx, double dy, double dz,
            out double u, out double v, out double t)
        {
            u = v = 0; t = double.MaxValue;
            double x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4;
            if (!TryCorners(o, out x1, out y1, out z1, out x2, out y2, out z2,
                    out x3, out y3, out z3, out x4, out y4, out z4))
                return false;

            double e1x = x2 - x1, e1y = y2 - y1, e1z = z2 - z1;
            double e2x = x4 - x1, e2y = y4 - y1, e2z = z4 - z1;
            double nx = e1y * e2z - e1z * e2y;
            double ny = e1z * e2x - e1x * e2z;
            double nz = e1x * e2y - e1y * e2x;
            double den = nx * dx + ny * dy + nz * dz;
            if (Math.Abs(den) < 1e-12) return false;
            t = (nx * (x1 - ox) + ny * (y1 - oy) + nz * (z1 - oz)) / den;
            if (t < 0) return false;

            double px = ox + t * dx, py = oy + t * dy, pz = oz + t * dz;
            double residual;
            return SlabOpeningCut.TryInverseBilinear(x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4,
                px, py, pz, out u, out v, out residual);
        }

        /// <summary>
        /// GlPick reports its hit in GL axes; (x, -z, y) converts it to world axes, the inverse of
        /// Emit's mapping. The distance from the ray origin is then comparable with RayOpening's t.
        /// </summary>
        private static double SceneDistance(int mouseX, int mouseY, int viewW, int viewH,
            double ox, double oy, double oz)
        {
            GlPick.Hit gh;
            if (!GlPick.TryHit(mouseX, mouseY, viewW, viewH, out gh) || gh.Kind == GlPick.Kind.None)
                return double.MaxValue;

            double cx = gh.GlX, cy = -gh.GlZ, cz = gh.GlY;
            double dx = cx - ox, dy = cy - oy, dz = cz - oz;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// Returns the u,v where the pointer ray meets the opening's host slab, with no containment
        /// test. It serves both the grab point and drag frames.
        /// </summary>
        private static bool TryPickUv(SlabOpeningStore.SlabOpening o, int mouseX, int mouseY, int viewW, int viewH,
            out double u, out double v)
        {
            u = v = 0;
            double ox, oy, oz, dx, dy, dz;
            if (!TryRay(mouseX, mouseY, viewW, viewH, out ox, out oy, out oz, out dx, out dy, out dz))
                return false;
            double t;
            return RayOpening(o, ox, oy, oz, dx, dy, dz, out u, out v, out t);
        }

        /// <summary>
        /// Unprojects the pointer at the near (0) and far (1) depths using the GL matrices and
        /// viewport currently set. Window y is flipped because GL's origin is bottom-left.
        /// </summary>
        private static bool TryRay(int mouseX, int mouseY, int viewW, int viewH,
            out double ox, out double oy, out double oz, out double dx, out double dy, out double dz)
        {
            ox = oy = oz = dx = dy = dz = 0;
            try

            {
                double[] model = new double[16], proj = new double[16];
                int[] vp = new int[4];
                Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, model);
                Gl.glGetDoublev(Gl.GL_PROJECTION_MATRIX, proj);
                Gl.glGetIntegerv(Gl.GL_VIEWPORT, vp);

                double winY = vp[3] - mouseY;
                double nx, ny, nz, fx, fy, fz;
                if (Glu.gluUnProject(mouseX, winY, 0.0, model, proj, vp, out nx, out ny, out nz) == 0)
                    return false;
                if (Glu.gluUnProject(mouseX, winY, 1.0, model, proj, vp, out fx, out fy, out fz) == 0)
                    return false;

                // Converts from GL axes to world axes as (x, -z, y). The direction is the far
                // point minus the near point, normalised to unit length.
                ox = nx; oy = -nz; oz = ny;
                dx = fx - nx;
                dy = -fz - oy;
                dz = fy - oz;
                double len = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                if (len < 1e-12) return false;
                dx /= len; dy /= len; dz /= len;
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Converts world coordinates to GL axes (x, z, -y), the same mapping Emit uses, projects
        /// them, and flips y to top-left pixel coordinates.
        /// </summary>
        private static bool WorldToScreen(double x, double y, double z, int vw, int vh,
            out double sx, out double sy)
        {
            sx = sy = 0;
            try
            {
                double[] model = new double[16], proj = new double[16];
                int[] vp = new int[4];
                Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, model);
                Gl.glGetDoublev(Gl.GL_PROJECTION_MATRIX, proj);
                Gl.glGetIntegerv(Gl.GL_VIEWPORT, vp);

                double px, py, pz;
                if (Glu.gluProject(x, z, -y, model, proj, vp, out px, out py, out pz) == 0)
                    return false;
                sx = px;
                sy = vp[3] - py;
                // A depth outside the 0..1 range, with a 0.05 margin, marks the point as not on
                // screen.
                return pz >= -0.05 && pz <= 1.05;
            }
            catch { return false; }
        }

        /// <summary>
        /// An opening is on the story when the mean z of its host corners lies within 2.0 of
        /// storyZ. For example, corners at z=3.0 and storyZ=3.5 give 0.5, which passes.
        /// </summary>
        private static bool OnStory(SlabOpeningStore.SlabOpening o, double storyZ)
        {
            double x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4;
            if (!TryCorners(o, out x1, out y1, out z1, out x2, out y2, out z2, out x3, out y3, out z3, out x4, out y4, out z4))
                return false;
            double z = 0.25 * (z1 + z2 + z3 + z4);
            return Math.Abs(z - storyZ) <= 2.0;
        }

        /// <summary>
        /// Maps a world point into the opening's host u,v by inverse bilinear projection. The
        /// residual is discarded, so a plan point given at storyZ still projects onto the slab.
        /// </summary>
        private static bool TryProject(SlabOpeningStore.SlabOpening o, double x, double y, double z,
            out double u, out double v)
        {
            u = v = 0;
            if (o == null) return false;
            double x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4;
            if (!TryCorners(o, out x1, out y1, out z1, out x2, out y2, out z2, out x3, out y3, out z3, out x4, out y4, out z4))
                return false;
            double r;
            return SlabOpeningCut.TryInverseBilinear(x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4,
                x, y, z, out u, out v, out r);
        }

        /// <summary>
        /// Host corners come from the host record when HostId is set and found. Otherwise a shell
        /// index of at least 1 is used to query the slab geometry, and failing both the method
        /// returns false with all outputs zero.
        /// </summary>
        private static bool TryCorners(SlabOpeningStore.SlabOpening o,
            out double x1, out double y1, out double z1,
            out double x2, out double y2, out double z2,
            out double x3, out double y3, out double z3,
            out double x4, out double y4, out double z4)
        {
            x1 = y1 = z1 = x2 = y2 = z2 = x3 = y3 = z3 = x4 = y4 = z4 = 0;
            if (o == null) return false;

            SlabOpeningStore.SlabHost h;
            if (o.HostId != 0 && SlabOpeningStore.TryGetHost(o.HostId, out h))
            {
                x1 = h.X1; y1 = h.Y1; z1 = h.Z1;
                x2 = h.X2; y2 = h.Y2; z2 = h.Z2;
                x3 = h.X3; y3 = h.Y3; z3 = h.Z3;
                x4 = h.X4; y4 = h.Y4; z4 = h.Z4;
                return true;
            }

            if (o.ShellIndex < 1) return false;
            return SlabOpeningGeometry.TryGetSlabCorners(o.ShellIndex,
                out x1, out y1, out z1, out x2, out y2, out z2, out x3, out y3, out z3, out x4, out y4, out z4);
        }

        /// <summary>
        /// Bilinear interpolation of the host corners. It returns false when the corners cannot be
        /// found, and callers then skip that vertex.
        /// </summary>
        private static bool TryWorld(SlabOpeningStore.SlabOpening o, double u, double v,
            out double x, out double y, out double z)
        {
            x = y = z = 0;
            double a, b, c, d, e, f, g, h, i, j, k, l;
            if (!TryCorners(o, out a, out b, out c, out d, out e, out f, out g, out h, out i, out j, out k, out l))
                return false;
            SlabOpeningCut.Bilinear(a, b, c, d, e, f, g, h, i, j, k, l, u, v, out x, out y, out z);
            return true;
        }

        /// <summary>
        /// Exact containment is tried first. Failing that, a band of 0.03 in u,v around the edges
        /// also counts as a hit, so borders and thin openings can be clicked.
        /// </summary>
        private static bool ContainsLoose(SlabOpeningStore.SlabOpening o, double u, double v)
        {
            if (SlabOpeningStore.OpeningContains(o, u, v)) return true;
            if (o != null && o.HasPolygon)
            {
                const double band = 0.03;
                double[] pu = o.PolyU;
                double[] pv = o.PolyV;
                int n = pu.Length;
                for (int i = 0; i < n; i++)
                {
                    // The modulo closes the polygon, so the edge from the last vertex back to the
                    // first is tested too.
                    int j = (i + 1) % n;
                    if (DistToSeg(u, v, pu[i], pv[i], pu[j], pv[j]) <= band) return true;
                }
                return false;
            }
            if (o == null) return false;

            // A rectangle hit is near a u-edge within the v span (widened by the band), or near a
            // v-edge within the u span. For example, with U0=0.2 and U1=0.4, u=0.42 gives du=0.02
            // ≤ 0.03, which is a hit when v is inside the span.
            double du = Math.Min(Math.Abs(u - o.U0), Math.Abs(u - o.U1));
            double dv = Math.Min(Math.Abs(v - o.V0), Math.Abs(v - o.V1));
            bool onEdgeU = du <= 0.03 && v >= o.V0 - 0.03 && v <= o.V1 + 0.03;
            bool onEdgeV = dv <= 0.03 && u >= o.U0 - 0.03 && u <= o.U1 + 0.03;
            return onEdgeU || onEdgeV;
        }

        /// <summary>
        /// Projects the point onto the segment, clamps t to [0,1] and returns the Euclidean
        /// distance. For example, (0.5,0.1) against (0,0)-(1,0) gives t=0.5 and a distance of 0.1.
        /// A degenerate segment falls back to Manhattan distance to its endpoint.
        /// </summary>
        private static double DistToSeg(double px, double py, double ax, double ay, double bx, double by)
        {
            double vx = bx - ax, vy = by - ay;
            double len2 = vx * vx + vy * vy;
            if (len2 < 1e-18) return Math.Abs(px - ax) + Math.Abs(py - ay);
            double t = ((px - ax) * vx + (py - ay) * vy) / len2;
            if (t < 0) t = 0;
            if (t > 1) t = 1;
            double dx = px - (ax + t * vx);
            double dy = py - (ay + t * vy);
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Shoelace area of the shape in u,v units; its sign depends on winding, so callers take
        /// the absolute value. For example, a rectangle spanning 0.2..0.4 by 0.1..0.3 gives 0.04.
        /// </summary>
        private static double ShapeArea(SlabOpeningStore.SlabOpening o)
        {
            double[] us, vs;
            ReadShape(o, out us, out vs);
            double s = 0;
            for (int i = 0; i < us.Length; i++)
            {
                int j = (i + 1) % us.Length;
                s += us[i] * vs[j] - us[j] * vs[i];
            }
            return 0.5 * s;
        }

        /// <summary>
        /// Emits a GL vertex with axes (x, z, -y), so world z becomes GL y. A vertex whose host
        /// corners are missing is skipped.
        /// </summary>
        private static void Emit(SlabOpeningStore.SlabOpening o, double u, double v)
        {
            double x, y, z;
            if (!TryWorld(o, u, v, out x, out y, out z)) return;
            Gl.glVertex3d(x, z, -y);
        }

        /// <summary>Maps world XY to plan-view pixels.</summary>
        private static Point PlanPoint(double x, double y)
        {
            // Plan y is subtracted because screen y grows downward. For example, startX2d=100,
            // Zoom2d=20 and x=2.5 give px=150.
            int px = (int)Math.Round(Myglobals.startX2d + x * Myglobals.Zoom2d);
            int py = (int)Math.Round(Myglobals.startY2d - y * Myglobals.Zoom2d);
            return new Point(px, py);
        }

        /// <summary>
        /// Keeps drag targets inside the host's 0..1 parameter range.
        /// </summary>
        private static double Clamp01(double x)
        {
            if (x < 0) return 0;
            if (x > 1) return 1;
            return x;
        }
    }
}
