/*
 * Selects, corner-drags and deletes wall openings in the GL view, and draws their highlight. A
 * click selects an opening, and a click near a corner of the selected one starts an edit. Mouse
 * moves then update a live rectangle held in static fields, and the next click commits it to the
 * store, resplits the host and remeshes. Hit tests either project opening corners to screen pixels
 * with the current GL matrices, or cast the mouse onto a shell or host plane; model (x, y, z) maps
 * to GL (x, z, -y) throughout. All state is static, so only one edit can be active at a time.
 */
using System;
using Tao.OpenGl;

namespace MIBEZO
{
    /// <summary>
    /// Highlight and edit an existing wall opening: selection and corner grip drag.
    /// </summary>
    internal static class GlWallOpeningGrip
    {
        /// <summary>
        /// True from BeginEdit until CancelEdit; while it is set, the next left click commits the
        /// drag.
        /// </summary>
        private static bool _editing;
        /// <summary>
        /// Id of the opening under edit, found in the store by linear search; it is zero when idle.
        /// </summary>
        private static int _editId;
        private static int _corner;               // 0..3 = corner currently being dragged
        /// <summary>
        /// A corner dragged past its opposite can leave _u0 &gt; _u1 or _v0 &gt; _v1, and the
        /// values reach the store in that order.
        /// </summary>
        private static double _u0, _v0, _u1, _v1; // live edited rectangle
        /// <summary>
        /// Shell of the edited opening, used to map the mouse when the opening has no host.
        /// </summary>
        private static int _shell;

        public static bool IsEditing { get { return _editing; } }

        /// <summary>
        /// Drops the live rectangle without touching the store; selection flags are left as they
        /// are.
        /// </summary>
        public static void CancelEdit()
        {
            _editing = false;
            _editId = 0;
            _corner = -1;
        }

        public static bool TryEscape()
        {
            // Escape is consumed when it ends an edit, a selection or placement draw mode;
            // otherwise false lets the caller handle it.
            bool draw = GlWallOpeningPlace.IsDrawMode;
            bool sel = _editing || Core.Model.WallOpeningStore.HasSelection();
            if (!sel && !draw) return false;
            CancelEdit();
            if (draw) GlWallOpeningPlace.CancelDraw();
            Core.Model.WallOpeningStore.ClearSelection();
            return true;
        }

        public static bool TryClearSelectionOnEscape()
        {
            return TryEscape();
        }

        public static void ClearSelection()
        {
            CancelEdit();
            Core.Model.WallOpeningStore.ClearSelection();
        }

        /// <summary>Left-click in GL view. Returns true if consumed.</summary>
        public static bool TryHandleLeftClick(int mouseX, int mouseY, int viewW, int viewH)
        {
            // While a new opening is being placed, clicks belong to the placement tool.
            if (GlWallOpeningPlace.IsDrawMode) return false;
            // In analysis mode, or with the structure blocked, openings can still be selected but
            // not edited.
            bool analysisMaj = Myglobals.IfAnalysis != 0 || Myglobals.StructureIsBlocked != 0;

            if (_editing)
            {
                if (analysisMaj) return false;
                // A click while editing commits the drag at that position, even if it lands off
                // the opening.
                FinishEdit(mouseX, mouseY, viewW, viewH);
                return true;
            }

            Core.Model.WallOpeningStore.WallOpening o;
            if (!analysisMaj && Core.Model.WallOpeningStore.TryGetSelected(out o) && o != null)
            {
                int corner;
                // Corner grips are checked first, so a click near a corner of the selected opening
                // starts a drag rather than reselecting.
                if (TryHitCorner(o, mouseX, mouseY, viewW, viewH, out corner))
                {
                    BeginEdit(o, corner);
                    return true;
                }
            }

            Core.Model.WallOpeningStore.WallOpening hit;
            if (TryHitOpening(mouseX, mouseY, viewW, viewH, out hit))
            {
                // Selection is single: all openings are deselected before the hit one is flagged.
                Core.Model.WallOpeningStore.ClearSelection();
                hit.Selected = true;
                return true;
            }

            // A click on empty space clears an existing selection, and is reported as consumed
            // only in that case.
            if (Core.Model.WallOpeningStore.HasSelection())
            {
                Core.Model.WallOpeningStore.ClearSelection();
                return true;
            }
            return false;
        }

        public static bool TryUpdateDrag(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!_editing) return false;
            double u, v;
            // If the mouse cannot be mapped, the rectangle stays where it was, but the move is
            // still reported as handled.
            if (!TryMapEdit(mouseX, mouseY, viewW, viewH, out u, out v))
                return true;
            u = Clamp01(u);
            v = Clamp01(v);
            // Corner indices match TryHitCorner: 0=(U0,V0), 1=(U1,V0), 2=(U1,V1), 3=(U0,V1). Each
            // case moves only the two coordinates that corner owns; for example, dragging corner 2
            // to (0.7, 0.9) sets _u1=0.7 and _v1=0.9.
            switch (_corner)
            {
                case 0: _u0 = u; _v0 = v; break;
                case 1: _u1 = u; _v0 = v; break;
                case 2: _u1 = u; _v1 = v; break;
                case 3: _u0 = u; _v1 = v; break;
            }
            return true;
        }

        public static bool TryDeleteSelected()
        {
            if (Myglobals.IfAnalysis != 0 || Myglobals.StructureIsBlocked != 0) return false;
            // During an edit, the edited opening becomes the only selection, so the delete targets
            // it.
            if (_editing && _editId > 0)
            {
                Core.Model.WallOpeningStore.ClearSelection();
                for (int i = 0; i < Core.Model.WallOpeningStore.Items.Count; i++)
                    if (Core.Model.WallOpeningStore.Items[i].Id == _editId)
                        Core.Model.WallOpeningStore.Items[i].Selected = true;
            }
            if (!Core.Model.WallOpeningStore.HasSelection()) return false;
            // Remeshing and the edit reset run only when the split code reports a deletion.
            if (!Analysis.WallOpeningSplit.DeleteSelectedOpenings()) return false;
            RemeshAndRefresh();
            CancelEdit();
            return true;
        }

        public static void Draw()
        {
            if (!Core.Model.WallOpeningStore.HasAny()) return;
            bool attrPushed = false;
            try
            {
                Gl.glPushAttrib(Gl.GL_POINT_BIT | Gl.GL_LINE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_COLOR_BUFFER_BIT);
                attrPushed = true;
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
                Gl.glPointSize(8f);

                foreach (Core.Model.WallOpeningStore.WallOpening o in Core.Model.WallOpeningStore.Items)
                {
                    if (!o.Selected && !(_editing && o.Id == _editId)) continue;

                    double u0 = o.U0, v0 = o.V0, u1 = o.U1, v1 = o.V1;
                    // The opening under edit shows its live rectangle instead of its stored
                    // bounds.
                    if (_editing && o.Id == _editId) { u0 = _u0; v0 = _v0; u1 = _u1; v1 = _v1; }

                    Gl.glColor3f(1f, 0.85f, 0.1f);
                    Gl.glLineWidth(3f);
                    // DrawRect sorts the bounds, so the outline stays a proper rectangle after a
                    // corner crosses its opposite.
                    DrawRect(o, u0, v0, u1, v1);

                    // Grips are drawn only when architectural elements may be changed. They use
                    // the unsorted bounds, so each grip stays at the corner being dragged.
                    if (ArchOpeningSupport.CanMutateArchitecturalElements())
                    {
                        Gl.glBegin(Gl.GL_POINTS);
                        EmitOpening(o, u0, v0);
                        EmitOpening(o, u1, v0);
                        EmitOpening(o, u1, v1);
                        EmitOpening(o, u0, v1);
                        Gl.glEnd();
                    }
                }
            }
            finally
            {
                if (attrPushed)
                {
                    try { Gl.glPopAttrib(); } catch { }
                }
            }
        }

        private static void BeginEdit(Core.Model.WallOpeningStore.WallOpening o, int corner)
        {
            _editing = true;
            _editId = o.Id;
            _shell = o.ShellIndex;
            _corner = corner;
            _u0 = o.U0; _v0 = o.V0; _u1 = o.U1; _v1 = o.V1;
        }

        private static void FinishEdit(int mouseX, int mouseY, int viewW, int viewH)
        {
            // Applies the final mouse position before committing.
            TryUpdateDrag(mouseX, mouseY, viewW, viewH);
            string err;
            if (!Core.Model.WallOpeningStore.TryUpdate(_editId, _u0, _v0, _u1, _v1, out err))
            {
                // On rejection the edit is dropped, and the stored opening keeps its previous
                // bounds.
                System.Windows.Forms.MessageBox.Show(err ?? "Invalid opening size.", "AMS");
                CancelEdit();
                return;
            }
            // The host id is read before CancelEdit, because CancelEdit zeroes _editId.
            int host = 0;
            for (int i = 0; i < Core.Model.WallOpeningStore.Items.Count; i++)
                if (Core.Model.WallOpeningStore.Items[i].Id == _editId) host = Core.Model.WallOpeningStore.Items[i].HostId;
            CancelEdit();
            // Resplit exceptions are ignored, so remeshing and redraw still happen.
            if (host != 0) { try { Analysis.WallOpeningSplit.ResplitHost(host); } catch { } }
            RemeshAndRefresh();
        }

        private static void RemeshAndRefresh()
        {
            try
            {
                // Rebuilds wall meshes, marks the file as changed, regenerates temporary files and
                // redraws the plan, elevation and 3D views, then invalidates cached display lists.
                // Any exception silently stops the remaining steps.
                WallOpeningAddForm.RemeshAllWalls();
                Myglobals.TheFileIsChanged = 1;
                MainForm mf = MainForm.TryGetMainForm();
                if (mf != null)
                {
                    mf.MakeTempFiles(true);
                    new DROWcls().Render2d();
                    new DROWcls().Renderelev();
                    new DROWcls().Render3d();
                }
                MainClass.InvalidateAllBuildingDisplayLists();
            }
            catch { }
        }

        private static bool TryHitOpening(int mouseX, int mouseY, int viewW, int viewH, out Core.Model.WallOpeningStore.WallOpening hit)
        {
            hit = null;
            // Threshold for the second stage: a near-edge candidate needs edge+edgeV below 0.06 in
            // (u,v) units.
            double bestD = 0.06;
            Core.Model.WallOpeningStore.WallOpening best = null;

            double cx = 0, cy = 0, cz = 0;
            int shell = 0;
            GlPick.Hit gh;
            // Converts the GL pick point back to model axes, where GL (X, Y, Z) is model (X, -Z,
            // Y).
            if (GlPick.TryHit(mouseX, mouseY, viewW, viewH, out gh) && gh.Kind == GlPick.Kind.Shell)
            {
                cx = gh.GlX;
                cy = -gh.GlZ;
                cz = gh.GlY;
                shell = gh.Index;
            }

            Core.Model.WallOpeningStore.WallOpening proj = null;
            double projD = double.MaxValue;
            // In the first stage, an opening wins when its projected quad contains the cursor.
            // Among several, the smallest screen area is taken, so a small opening drawn inside a
            // larger one can still be picked.
            foreach (Core.Model.WallOpeningStore.WallOpening o in Core.Model.WallOpeningStore.Items)
            {
                double area;
                if (!TryOpeningOnScreen(o, mouseX, mouseY, viewW, viewH, out area)) continue;
                if (area < projD) { projD = area; proj = o; }
            }
            if (proj != null)
            {
                hit = proj;
                return true;
            }

            foreach (Core.Model.WallOpeningStore.WallOpening o in Core.Model.WallOpeningStore.Items)
            {
                double u, v, dist;
                // Openings on the picked shell are tested by projecting the hit point to (u,v),
                // rejecting points more than 0.25 off the shell. Other openings use their nearest
                // sampled screen point.
                if (shell > 0 && shell == o.ShellIndex)
                {
                    if (!Analysis.WallOpeningGeometry.TryProjectAmsToUv(o.ShellIndex, cx, cy, cz,
                            out u, out v, out dist)) continue;
                    if (dist > 0.25) continue;
                }
                else
                {
                    if (!TryClosestUvOnScreen(o, mouseX, mouseY, viewW, viewH, out u, out v)) continue;
                    dist = 0;
                }
                // The inside test allows a 0.03 margin. Near-edge allows 0.05 from an edge line,
                // within that edge's span widened by 0.05. Example: u = U1+0.04 and v = V1+0.01 is
                // not inside; edge 0.04 plus edgeV 0.01 gives d = 0.05, which beats 0.06.
                bool inside = u >= o.U0 - 0.03 && u <= o.U1 + 0.03 && v >= o.V0 - 0.03 && v <= o.V1 + 0.03;
                double edge = Math.Min(Math.Abs(u - o.U0), Math.Abs(u - o.U1));
                double edgeV = Math.Min(Math.Abs(v - o.V0), Math.Abs(v - o.V1));
                bool nearEdge = (edge < 0.05 && v >= o.V0 - 0.05 && v <= o.V1 + 0.05)
                    || (edgeV < 0.05 && u >= o.U0 - 0.05 && u <= o.U1 + 0.05);
                if (!inside && !nearEdge) continue;
                double d = inside ? 0 : edge + edgeV;
                if (d < bestD || inside)
                {
                    bestD = inside ? 0 : d;
                    best = o;
                    // The first opening found inside, in list order, is taken at once.
                    if (inside) break;
                }
            }
            if (best != null)
            {
                hit = best;
                return true;
            }
            return false;
        }

        private static bool TryClosestUvOnScreen(Core.Model.WallOpeningStore.WallOpening o, int mouseX, int mouseY, int viewW, int viewH,
            out double u, out double v)
        {
            u = v = 0;
            double bestSP = 16.0;
            bool found = false;
            // Samples a 9 by 9 grid of (u,v) points over the rectangle. It keeps the point closest
            // to the cursor by pixel Manhattan distance, and only if that distance is under 16.
            for (int ii = 0; ii <= 8; ii++)
            {
                for (int jj = 0; jj <= 8; jj++)
                {
                    double uu = o.U0 + (o.U1 - o.U0) * ii / 8.0;
                    double vv = o.V0 + (o.V1 - o.V0) * jj / 8.0;
                    double x, y, z;
                    if (!OpeningPoint(o, uu, vv, out x, out y, out z)) continue;
                    double sx, sy;
                    if (!WorldToScreen(x, y, z, viewW, viewH, out sx, out sy)) continue;
                    double sp = Math.Abs(sx - mouseX) + Math.Abs(sy - mouseY);
                    if (sp < bestSP) { bestSP = sp; u = uu; v = vv; found = true; }
                }
            }
            return found;
        }

        private static bool TryHitCorner(Core.Model.WallOpeningStore.WallOpening o, int mouseX, int mouseY, int viewW, int viewH, out int corner)
        {
            corner = -1;
            double[] uu = { o.U0, o.U1, o.U1, o.U0 };
            double[] vv = { o.V0, o.V0, o.V1, o.V1 };
            // A corner counts as hit within 14 pixels Manhattan distance; the nearest such corner
            // wins, and -1 means none was hit.
            double best = 14.0;
            for (int c = 0; c < 4; c++)
            {
                double x, y, z;
                if (!OpeningPoint(o, uu[c], vv[c], out x, out y, out z)) continue;
                double sx, sy;
                if (!WorldToScreen(x, y, z, viewW, viewH, out sx, out sy)) continue;
                double d = Math.Abs(sx - mouseX) + Math.Abs(sy - mouseY);
                if (d < best) { best = d; corner = c; }
            }
            return corner >= 0;
        }

        private static bool TryMapToUv(int shell, int mouseX, int mouseY, int viewW, int viewH, out double u, out double v)
        {
            u = v = 0;
            GlPick.Hit h;
            if (!GlPick.TryHit(mouseX, mouseY, viewW, viewH, out h)) return false;
            // Any pick hit is accepted. Its GL point is converted to model axes and projected onto
            // the given shell, and the projection distance is ignored.
            double cx = h.GlX, cy = -h.GlZ, cz = h.GlY;
            double dist;
            return Analysis.WallOpeningGeometry.TryProjectAmsToUv(shell, cx, cy, cz, out u, out v, out dist);
        }

        private static bool WorldToScreen(double x, double y, double z, int vw, int vh, out double sx, out double sy)
        {
            sx = sy = 0;
            try
            {
                // Reads the matrices and viewport current at call time, so it must run with the
                // view's GL context and camera already set.
                double[] model = new double[16], proj = new double[16];
                int[] vp = new int[4];
                Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, model);
                Gl.glGetDoublev(Gl.GL_PROJECTION_MATRIX, proj);
                Gl.glGetIntegerv(Gl.GL_VIEWPORT, vp);
                double wx, wy, wz;
                if (Glu.gluProject(x, z, -y, model, proj, vp, out wx, out wy, out wz) == 0) return false;
                sx = wx;
                // GL window y grows upward from the bottom while mouse y grows downward, so y is
                // flipped using the viewport height.
                sy = vp[3] - wy;
                return true;
            }
            catch { return false; }
        }

        private static void DrawRect(Core.Model.WallOpeningStore.WallOpening o, double u0, double v0, double u1, double v1)
        {
            double a = Math.Min(u0, u1), b = Math.Max(u0, u1);
            double c = Math.Min(v0, v1), d = Math.Max(v0, v1);
            Gl.glBegin(Gl.GL_LINE_LOOP);
            EmitOpening(o, a, c);
            EmitOpening(o, b, c);
            EmitOpening(o, b, d);
            EmitOpening(o, a, d);
            Gl.glEnd();
        }

        private static void EmitOpening(Core.Model.WallOpeningStore.WallOpening o, double u, double v)
        {
            double x, y, z;
            // An unresolvable point is skipped, which leaves the line loop or point batch with
            // fewer vertices.
            if (!OpeningPoint(o, u, v, out x, out y, out z)) return;
            Gl.glVertex3d(x, z, -y);
        }

        private static bool OpeningPoint(Core.Model.WallOpeningStore.WallOpening o, double u, double v, out double x, out double y, out double z)
        {
            x = y = z = 0;
            if (o == null) return false;
            // A host-based opening whose host is missing falls back to its shell; with no shell
            // either, no point is produced.
            if (o.HostId != 0)
            {
                Core.Model.WallOpeningStore.WallHost h;
                if (Core.Model.WallOpeningStore.TryGetHost(o.HostId, out h))
                {
                    Analysis.WallOpeningGeometry.CornerOnHost(h, u, v, out x, out y, out z);
                    return true;
                }
            }
            if (o.ShellIndex < 1) return false;
            Analysis.WallOpeningGeometry.CornerAms(o.ShellIndex, u, v, out x, out y, out z);
            return true;
        }

        private static bool TryMapEdit(int mouseX, int mouseY, int viewW, int viewH, out double u, out double v)
        {
            u = v = 0;
            Core.Model.WallOpeningStore.WallOpening o = null;
            for (int i = 0; i < Core.Model.WallOpeningStore.Items.Count; i++)
                if (Core.Model.WallOpeningStore.Items[i].Id == _editId) { o = Core.Model.WallOpeningStore.Items[i]; break; }
            Core.Model.WallOpeningStore.WallHost h;
            // Host-based edits cast the mouse ray onto the host plane, so dragging works even with
            // the cursor off the wall. Other edits need a pick hit, which is projected onto the
            // edit's shell.
            if (o != null && o.HostId != 0 && Core.Model.WallOpeningStore.TryGetHost(o.HostId, out h))
                return TryRayToHost(h, mouseX, mouseY, viewW, viewH, out u, out v);
            return TryMapToUv(_shell, mouseX, mouseY, viewW, viewH, out u, out v);
        }

        private static bool TryRayToHost(Core.Model.WallOpeningStore.WallHost h, int mouseX, int mouseY, int viewW, int viewH,
            out double u, out double v)
        {
            u = v = 0;
            double dist;
            try
            {
                double[] model = new double[16], proj = new double[16];
                int[] vp = new int[4];
                Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, model);
                Gl.glGetDoublev(Gl.GL_PROJECTION_MATRIX, proj);
                Gl.glGetIntegerv(Gl.GL_VIEWPORT, vp);
                double oy = (vp[3] - mouseY);
                double nx, ny, nz, fx, fy, fz;
                // Unprojecting at window depths 0 and 1 gives points on the near and far planes,
                // which define the mouse ray.
                if (Glu.gluUnProject(mouseX, oy, 0.0, model, proj, vp, out nx, out ny, out nz) == 0) return false;
                if (Glu.gluUnProject(mouseX, oy, 1.0, model, proj, vp, out fx, out fy, out fz) == 0) return false;
                double ox = nx, oyw = -nz, oz = ny;
                double ex = fx, eyw = -fz, ez = fy;
                double dx = ex - ox, dyw = eyw - oyw, dzw = ez - oz;
                double q1x = h.X3 - h.X2, q1y = h.Y3 - h.Y2, q1z = h.Z3 - h.Z2;
                double q2x = h.X1 - h.X2, q2y = h.Y1 - h.Y2, q2z = h.Z1 - h.Z2;
                // The host plane normal is cross(P3-P2, P1-P2).
                double nxh = (q1y * q2z - q1z * q2y);
                double nyh = (q1z * q2x - q1x * q2z);
                double nzh = (q1x * q2y - q1y * q2x);
                double denom = nxh * dx + nyh * dyw + nzh * dzw;
                // A ray parallel to the host plane has no intersection.
                if (Math.Abs(denom) < 1e-12) return false;
                // The intersection uses t = n·(P2-O) / n·d. Since t is not limited to [0,1], the
                // whole line through the near and far points is intersected.
                double t = (nxh * (h.X2 - ox) + nyh * (h.Y2 - oyw) + nzh * (h.Z2 - oz)) / denom;
                double hx = ox + t * dx, hyw = oyw + t * dyw, hz = oz + t * dzw;
                return Analysis.WallOpeningGeometry.TryProjectHost(h, hx, hyw, hz, out u, out v, out dist);
            }
            catch { return false; }
        }

        private static bool TryOpeningOnScreen(Core.Model.WallOpeningStore.WallOpening o, int mouseX, int mouseY, int viewW, int viewH, out double area)
        {
            area = 0;
            double[] uu = { o.U0, o.U1, o.U1, o.U0 };
            double[] vv = { o.V0, o.V0, o.V1, o.V1 };
            double[] ex = new double[4], ey = new double[4];
            for (int c = 0; c < 4; c++)
            {
                double x, y, z;
                if (!OpeningPoint(o, uu[c], vv[c], out x, out y, out z)) return false;
                if (!WorldToScreen(x, y, z, viewW, viewH, out ex[c], out ey[c])) return false;
            }
            // The projected quad is split along the 0-2 diagonal into two triangles.
            if (!PointInTri(mouseX, mouseY, ex[0], ey[0], ex[1], ey[1], ex[2], ey[2])
                && !PointInTri(mouseX, mouseY, ex[0], ey[0], ex[2], ey[2], ex[3], ey[3]))
                return false;
            // Each term is twice one triangle's area, so the sum is twice the quad's area. Below 4
            // (two square pixels), the opening is too small on screen to count.
            area = Math.Abs((ex[1] - ex[0]) * (ey[2] - ey[0]) - (ey[1] - ey[0]) * (ex[2] - ex[0]))
                 + Math.Abs((ex[2] - ex[0]) * (ey[3] - ey[0]) - (ey[2] - ey[0]) * (ex[3] - ex[0]));
            if (area < 4) return false;
            return true;
        }

        private static bool PointInTri(double px, double py, double ax, double ay, double bx, double by, double cx, double cy)
        {
            // Each d is the cross product of an edge with the vector to the point. The point is
            // inside or on an edge when the signs never disagree, for either winding.
            double d1 = (bx - ax) * (py - ay) - (by - ay) * (px - ax);
            double d2 = (cx - bx) * (py - by) - (cy - by) * (px - bx);
            double d3 = (ax - cx) * (py - cy) - (ay - cy) * (px - cx);
            bool hasNeg = (d1 < 0) || (d2 < 0) || (d3 < 0);
            bool hasPos = (d1 > 0) || (d2 > 0) || (d3 > 0);
            return !(hasNeg && hasPos);
        }

        private static double Clamp01(double x)
        {
            // Keeps dragged coordinates within [0, 1].
            if (x < 0) return 0;
            if (x > 1) return 1;
            return x;
        }
    }
}
