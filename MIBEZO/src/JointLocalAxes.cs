using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>Load / write joint local coordinate system (mode + angles) on selected nodes.</summary>
    internal static class JointLocalAxesAssign
    {
        public const int ModeGlobal = 0;
        public const int ModeUserAngles = 1;

        public static void LoadFromSelection(out int mode, out double ax, out double ay, out double az)
        {
            mode = ModeGlobal;
            ax = ay = az = 0;
            int nj = StructuralModelAnalysisBridge.GetJointCount();
            for (int j = 1; j <= nj; j++)
            {
                if (StructuralModelAnalysisBridge.GetSelected(j) != 1)
                    continue;
                mode = StructuralModelAnalysisBridge.GetLocalAxesMode(j);
                ax = StructuralModelAnalysisBridge.GetLocalAngleX(j);
                ay = StructuralModelAnalysisBridge.GetLocalAngleY(j);
                az = StructuralModelAnalysisBridge.GetLocalAngleZ(j);
                return;
            }
        }

        public static void WriteToJoint(int oneBasedIndex, int mode, double ax, double ay, double az)
        {
            StructuralModelAnalysisBridge.SetLocalAxesMode(oneBasedIndex, mode);
            StructuralModelAnalysisBridge.SetLocalAngleX(oneBasedIndex, ax);
            StructuralModelAnalysisBridge.SetLocalAngleY(oneBasedIndex, ay);
            StructuralModelAnalysisBridge.SetLocalAngleZ(oneBasedIndex, az);
        }

        public static bool ApplyToSelected(int mode, double ax, double ay, double az)
        {
            bool any = false;
            int nj = StructuralModelAnalysisBridge.GetJointCount();
            for (int j = 1; j <= nj; j++)
            {
                if (StructuralModelAnalysisBridge.GetSelected(j) != 1)
                    continue;
                WriteToJoint(j, mode, ax, ay, az);
                StructuralModelMutationService.CommitJoint(j);
                any = true;
            }
            return any;
        }

        /// <summary>Draws the local triad preview on the selected joints.</summary>
        public static void UpdatePreview(int mode, double ax, double ay, double az)
        {
            JointLocalAxesPropsDisplay.UpdatePreview(mode, ax, ay, az);
        }

        /// <summary>
        /// When closing the local-axes dialog: hand the preview back to the restraints dialog if it is
        /// still open, otherwise hide it.
        /// </summary>
        public static void HidePreviewUnlessOtherFormOpen(Form closing)
        {
            try
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f == null || f == closing || !f.Visible)
                        continue;
                    string n = f.Name ?? string.Empty;
                    if (n == "JointRestraintsForm" || n == "JointLocalAxesForm")
                    {
                        try
                        {
                            MethodInfo mi = f.GetType().GetMethod("RefreshJointLocalAxesPreviewFromUi",
                                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                            if (mi != null)
                                mi.Invoke(f, null);
                        }
                        catch { }
                        return;
                    }
                }
            }
            catch { }
            JointLocalAxesPropsDisplay.Hide();
        }

        public static void RefreshGdiViews()
        {
            try
            {
                var R = new DROWcls();
                R.Renderelev();
                R.Render2d();
                R.Render3d();
            }
            catch { }
        }

        // ---------------------------------------------------------------
        // "From frame" - align selected joints to a picked frame's local axes
        // ---------------------------------------------------------------

        /// <summary>Snapshot every joint's and frame's 'selected' flag (1 = selected, 0 = not).</summary>
        public static int[][] CaptureJointFrameSelection()
        {
            int nj = StructuralModelAnalysisBridge.GetJointCount();
            int nf = StructuralModelAnalysisBridge.GetFrameCount();
            int[] js = new int[Math.Max(0, nj) + 1];
            int[] fs = new int[Math.Max(0, nf) + 1];
            for (int j = 1; j <= nj; j++)
                js[j] = StructuralModelAnalysisBridge.GetSelected(j);
            for (int f = 1; f <= nf; f++)
                fs[f] = StructuralModelAnalysisBridge.GetFrameSelected(f);
            return new int[][] { js, fs };
        }

        /// <summary>Restore a snapshot taken by <see cref="CaptureJointFrameSelection"/>. True =
        /// the selection actually changed (so the caller knows a redraw is warranted).</summary>
        public static bool RestoreJointFrameSelection(int[][] snap)
        {
            if (snap == null || snap.Length < 2 || snap[0] == null || snap[1] == null) return false;
            bool changed = false;
            int nj = Math.Min(snap[0].Length - 1, StructuralModelAnalysisBridge.GetJointCount());
            for (int j = 1; j <= nj; j++)
            {
                if (StructuralModelAnalysisBridge.GetSelected(j) == snap[0][j]) continue;
                StructuralModelAnalysisBridge.SetSelected(j, snap[0][j]);
                changed = true;
            }
            int nf = Math.Min(snap[1].Length - 1, StructuralModelAnalysisBridge.GetFrameCount());
            for (int f = 1; f <= nf; f++)
            {
                if (StructuralModelAnalysisBridge.GetFrameSelected(f) == snap[1][f]) continue;
                StructuralModelAnalysisBridge.SetFrameSelected(f, snap[1][f]);
                changed = true;
            }
            if (changed) FromFrameLog("selection restored after From Frame");
            return changed;
        }

        /// <summary>Diagnostics for "From Frame" via <c>Debug.WriteLine</c>. Guarded so a logging
        /// failure can never take the command down.</summary>
        private static void FromFrameLog(string text)
        {
            try { Debug.WriteLine("[JointLocalAxes FromFrame] " + text); } catch { }
        }

        /// <summary>
        /// Decides which frame the 'From frame' command should read local axes from:
        ///  - exactly one frame is selected                                       : that frame;
        ///  - no frame selected and exactly one frame connected to the selected joint(s) : that frame;
        ///  - no frame connected to the selected joint(s)                         : 0;
        ///  - otherwise                                                           : show a picker (0 on cancel).
        /// </summary>
        public static int ResolveFrameForFromFrame(IWin32Window owner)
        {
            int only = 0, selectedFrames = 0;
            for (int f = 1; f <= StructuralModelAnalysisBridge.GetFrameCount(); f++)
            {
                if (StructuralModelAnalysisBridge.GetFrameSelected(f) != 1) continue;
                selectedFrames++;
                only = f;
            }
            if (selectedFrames == 1)
                return only;

            var cands = CollectFramesConnectedToSelectedJoints();
            if (cands.Count == 0)
            {
                FromFrameLog("no selected frame and no frame connected to the selected joint(s); nothing applied.");
                return 0;
            }
            if (cands.Count == 1 && selectedFrames == 0)
                return cands[0];

            using (var dlg = new Form())
            {
                dlg.Text = Msg("Pick frame", "اختر إطاراً", "Выбор каркаса");
                dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.MinimizeBox = false;
                dlg.MaximizeBox = false;
                dlg.ClientSize = new Size(320, 280);
                dlg.ShowInTaskbar = false;
                var list = new ListBox { Dock = DockStyle.Top, Height = 200 };
                foreach (int fr in cands)
                {
                    int fi = StructuralModelAnalysisBridge.GetFrameFirstJoint(fr);
                    int fj = StructuralModelAnalysisBridge.GetFrameSecondJoint(fr);
                    list.Items.Add(string.Format("Frame {0}  (I={1}, J={2})", fr, fi, fj));
                }
                if (list.Items.Count > 0)
                    list.SelectedIndex = 0;
                var ok = new Button
                {
                    Text = Msg("OK", "موافق", "ОК"),
                    DialogResult = DialogResult.OK,
                    Left = 140,
                    Top = 220,
                    Width = 75
                };
                var cancel = new Button
                {
                    Text = Msg("Cancel", "إلغاء", "Отмена"),
                    DialogResult = DialogResult.Cancel,
                    Left = 225,
                    Top = 220,
                    Width = 75
                };
                dlg.Controls.Add(list);
                dlg.Controls.Add(ok);
                dlg.Controls.Add(cancel);
                dlg.AcceptButton = ok;
                dlg.CancelButton = cancel;
                if (dlg.ShowDialog(owner) != DialogResult.OK || list.SelectedIndex < 0)
                    return 0;
                return cands[list.SelectedIndex];
            }
        }

        private static List<int> CollectFramesConnectedToSelectedJoints()
        {
            var cands = new SortedSet<int>();
            for (int j = 1; j <= StructuralModelAnalysisBridge.GetJointCount(); j++)
            {
                if (StructuralModelAnalysisBridge.GetSelected(j) != 1)
                    continue;
                int cnt = StructuralModelAnalysisBridge.GetBeamConnectionCount(j);
                for (int k = 1; k <= cnt; k++)
                {
                    int f = StructuralModelAnalysisBridge.GetConnectedFrameIndex(j, k);
                    if (f > 0)
                        cands.Add(f);
                }
            }
            if (cands.Count == 0)
            {
                // fall back: a frame that has one of the selected joints as its end
                for (int f = 1; f <= StructuralModelAnalysisBridge.GetFrameCount(); f++)
                {
                    int i = StructuralModelAnalysisBridge.GetFrameFirstJoint(f);
                    int jj = StructuralModelAnalysisBridge.GetFrameSecondJoint(f);
                    if (StructuralModelAnalysisBridge.GetSelected(i) == 1 || StructuralModelAnalysisBridge.GetSelected(jj) == 1)
                        cands.Add(f);
                }
            }
            return new List<int>(cands);
        }

        /// <summary>
        /// Reads the chosen frame's local axes and applies them to the currently selected joints that are
        /// ends of that frame: 'User angles' mode with angles that reproduce the frame's local axes at
        /// that joint, with a per-joint round-trip check. Joints that fail are skipped.
        /// Returns false (and says why) if the frame is invalid or no selected joint is an end of it, so
        /// nothing is applied silently. <paramref name="message"/> is a short status line for the caller.
        /// </summary>
        public static bool TryApplyFromFrame(int frameIndex, out int appliedCount,
            out double ax, out double ay, out double az, out string message)
        {
            Dictionary<int, double[]> map;
            return TryApplyFromFrame(frameIndex, out appliedCount, out ax, out ay, out az, out message, out map);
        }

        /// <summary>As <see cref="TryApplyFromFrame(int,out int,out double,out double,out double,out string)"/>, but also
        /// returns the verified per-joint angles (1-based joint index -> angle degrees) so
        /// the caller can arm per-joint 'Apply' with the actual per-joint results.</summary>
        public static bool TryApplyFromFrame(int frameIndex, out int appliedCount,
            out double ax, out double ay, out double az, out string message,
            out Dictionary<int, double[]> perJointAngles)
        {
            appliedCount = 0;
            ax = ay = az = 0;
            message = null;
            perJointAngles = new Dictionary<int, double[]>();
            if (frameIndex < 1 || frameIndex > StructuralModelAnalysisBridge.GetFrameCount())
            {
                message = "invalid frame index " + frameIndex;
                FromFrameLog(message);
                return false;
            }
            double[,] Rf;
            if (!TryGetFrameLocalRotationMatrix(frameIndex, out Rf))
            {
                message = "frame " + frameIndex + ": could not read frame local axes (zero-length triad)";
                FromFrameLog(message);
                return false;
            }
            int fI = StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
            int fJ = StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);
            if (fI < 1 || fJ < 1)
            {
                message = "frame " + frameIndex + ": no valid I/J joints";
                FromFrameLog(message);
                return false;
            }
            int skipped = 0;
            int n = StructuralModelAnalysisBridge.GetJointCount();
            for (int j = 1; j <= n; j++)
            {
                if (StructuralModelAnalysisBridge.GetSelected(j) != 1)
                    continue;
                if (j != fI && j != fJ)
                {
                    skipped++;
                    continue;
                }
                int otherJ = (j == fI) ? fJ : fI;
                double[,] Rj;
                int endSign;
                if (!TryBuildJointAxesFromFrameEnd(Rf,
                        StructuralModelAnalysisBridge.GetX(j), StructuralModelAnalysisBridge.GetY(j), StructuralModelAnalysisBridge.GetZ(j),
                        StructuralModelAnalysisBridge.GetX(otherJ), StructuralModelAnalysisBridge.GetY(otherJ), StructuralModelAnalysisBridge.GetZ(otherJ),
                        out Rj, out endSign))
                {
                    skipped++;
                    FromFrameLog("frame " + frameIndex + ", joint " + j + ": could not build joint triad; skipped");
                    continue;
                }
                double jax, jay, jaz, rt;
                if (!TryExtractVerifiedUserAngles(Rj, out jax, out jay, out jaz, out rt))
                {
                    skipped++;
                    FromFrameLog("frame " + frameIndex + ", joint " + j + ": round-trip mismatch " + rt.ToString("E3") + "; skipped");
                    continue;
                }
                WriteToJoint(j, ModeUserAngles, jax, jay, jaz);
                StructuralModelMutationService.CommitJoint(j);
                perJointAngles[j] = new[] { jax, jay, jaz };
                if (appliedCount == 0) { ax = jax; ay = jay; az = jaz; }
                appliedCount++;
                FromFrameLog(string.Format("frame {0}, joint {1} (end {2}): z=({3:F6},{4:F6},{5:F6}) angles X/Y/Z={6:G10}/{7:G10}/{8:G10} rt={9:E2}",
                    frameIndex, j, endSign > 0 ? "I-side (+e1)" : "J-side (-e1)",
                    Rj[0, 2], Rj[1, 2], Rj[2, 2], jax, jay, jaz, rt));
            }
            if (appliedCount == 0)
            {
                message = string.Format("frame {0} (I={1}, J={2}): no selected joint is an end of this frame; nothing applied (skipped {3})",
                    frameIndex, fI, fJ, skipped);
                FromFrameLog(message);
                return false;
            }
            UpdatePreview(ModeUserAngles, ax, ay, az);
            RefreshGdiViews();
            message = string.Format("frame {0}: applied to {1} joint(s), skipped {2}; first X/Y/Z = {3:G6} / {4:G6} / {5:G6}",
                frameIndex, appliedCount, skipped, ax, ay, az);
            FromFrameLog(message);
            return true;
        }

        /// <summary>Applies a previously captured per-joint "From frame" angle map to the selected joints.
        /// Selected joints that are not in the map are left untouched.</summary>
        public static bool ApplyFromFrameMapToSelected(IDictionary<int, double[]> map)
        {
            if (map == null || map.Count == 0) return false;
            bool any = false;
            int n = StructuralModelAnalysisBridge.GetJointCount();
            for (int j = 1; j <= n; j++)
            {
                if (StructuralModelAnalysisBridge.GetSelected(j) != 1)
                    continue;
                double[] a;
                if (!(map.TryGetValue(j, out a) && a != null) || a.Length < 3)
                    continue;
                WriteToJoint(j, ModeUserAngles, a[0], a[1], a[2]);
                StructuralModelMutationService.CommitJoint(j);
                any = true;
            }
            return any;
        }

        /// <summary>
        /// Build a right-handed joint triad from a frame's local axes at one of its ends.
        /// The sign is +1 if the frame's local x (e1) points from this joint toward the other end, else -1.
        /// Joint x = frame y (e2), joint y = sign * frame z (e3), joint z = sign * frame x (e1).
        /// </summary>
        public static bool TryBuildJointAxesFromFrameEnd(double[,] Rf,
            double jointX, double jointY, double jointZ,
            double otherX, double otherY, double otherZ,
            out double[,] Rj, out int endSign)
        {
            Rj = new double[3, 3];
            endSign = 0;
            if (Rf == null || Rf.GetLength(0) < 3 || Rf.GetLength(1) < 3)
                return false;
            double dx = otherX - jointX, dy = otherY - jointY, dz = otherZ - jointZ;
            double len = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            if (len < 1e-12)
                return false;
            double dot = (Rf[0, 0] * dx + Rf[1, 0] * dy + Rf[2, 0] * dz) / len;
            if (Math.Abs(dot) < 1e-6)
                return false;                                  // nearly orthogonal end -> undefined triad
            int s = dot > 0 ? 1 : -1;
            endSign = s;
            for (int i = 0; i < 3; i++)
            {
                Rj[i, 0] = Rf[i, 1];
                Rj[i, 1] = s * Rf[i, 2];
                Rj[i, 2] = s * Rf[i, 0];
            }
            // right-handedness check: x cross y must equal z and det must be +1.
            double tx = Rj[1, 0] * Rj[2, 1] - Rj[2, 0] * Rj[1, 1];
            double ty = Rj[2, 0] * Rj[0, 1] - Rj[0, 0] * Rj[2, 1];
            double tz = Rj[0, 0] * Rj[1, 1] - Rj[1, 0] * Rj[0, 1];
            double maxRowErr = System.Math.Max(System.Math.Abs(tx - Rj[0, 2]),
                System.Math.Max(System.Math.Abs(ty - Rj[1, 2]), System.Math.Abs(tz - Rj[2, 2])));
            double det = tx * Rj[0, 2] + ty * Rj[1, 2] + tz * Rj[2, 2];
            if (maxRowErr > 1e-6 || Math.Abs(det - 1.0) > 1e-6)
            {
                FromFrameLog(string.Format("handedness check failed: det={0:G10} |x*y-z|={1:E3}", det, maxRowErr));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Converts a joint triad to user angles via
        /// JointLoadCoordinateTransform.ExtractUserAnglesFromRotationMatrix and verifies the round trip:
        /// angles -> BuildRotationMatrix should reproduce the input triad within tolerance.
        /// Angles are cleaned/normalized to (-180, 180] and rounded to 2 decimals.
        /// Returns false (out angles still meaningful) if the round trip fails.
        /// </summary>
        public static bool TryExtractVerifiedUserAngles(double[,] Rj,
            out double ax, out double ay, out double az, out double roundTripError)
        {
            double x, y, z;
            JointLoadCoordinateTransform.ExtractUserAnglesFromRotationMatrix(Rj, out x, out y, out z);
            x = CleanAngle(x); y = CleanAngle(y); z = CleanAngle(z);
            double[,] back = new double[3, 3];
            JointLoadCoordinateTransform.BuildRotationMatrix(x, y, z, back);
            roundTripError = 0;
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    double d = Math.Abs(back[i, j] - Rj[i, j]);
                    if (d > roundTripError) roundTripError = d;
                }
            ax = RoundAngle2(x); ay = RoundAngle2(y); az = RoundAngle2(z);
            return roundTripError <= 1e-6;
        }

        /// <summary>Normalize a signed angle (degrees) to the range (-180, 180] and round it to 2 decimals.</summary>
        public static double RoundAngle2(double a)
        {
            a = Math.Round(a, 2, MidpointRounding.AwayFromZero);
            while (a > 180.0) a -= 360.0;
            while (a <= -180.0) a += 360.0;
            a = Math.Round(a, 2, MidpointRounding.AwayFromZero);
            if (a == 0.0) a = 0.0;          // -0.0 -> 0
            return a;
        }

        /// <summary>Reduce a signed angle to the range (-180, 180] and clear numeric noise
        /// around zero (rounding to the nearest 1e-8 deg).</summary>
        private static double CleanAngle(double a)
        {
            a = Math.Round(a, 8);
            while (a > 180.0) a -= 360.0;
            while (a <= -180.0) a += 360.0;
            if (Math.Abs(a) < 1e-9) a = 0.0;
            return a;
        }

        /// <summary>
        /// Local rotation matrix of a frame: column k is the k-th local frame axis in global
        /// coordinates, read from the frame's local axis endpoints.
        /// </summary>
        public static bool TryGetFrameLocalRotationMatrix(int frameIndex, out double[,] R)
        {
            R = new double[3, 3];
            try { AmsDraw.CalculateFrameLocalAxis(frameIndex, 0); }
            catch { /* cached axes may still be valid; just read them below */ }
            for (int axis = 1; axis <= 3; axis++)
            {
                double x1 = StructuralModelAnalysisBridge.GetFrameAxisX1(frameIndex, axis);
                double y1 = StructuralModelAnalysisBridge.GetFrameAxisY1(frameIndex, axis);
                double z1 = StructuralModelAnalysisBridge.GetFrameAxisZ1(frameIndex, axis);
                double x2 = StructuralModelAnalysisBridge.GetFrameAxisX2(frameIndex, axis);
                double y2 = StructuralModelAnalysisBridge.GetFrameAxisY2(frameIndex, axis);
                double z2 = StructuralModelAnalysisBridge.GetFrameAxisZ2(frameIndex, axis);
                double dx = x2 - x1, dy = y2 - y1, dz = z2 - z1;
                double len = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                if (len < 1e-12)
                    return false;
                R[0, axis - 1] = dx / len;
                R[1, axis - 1] = dy / len;
                R[2, axis - 1] = dz / len;
            }
            // Re-orthonormalize so a tiny non-orthogonality in the raw endpoint data does not leak
            // into the angles and falsely fail the round-trip check.
            OrthonormalizeRightHanded(R);
            return true;
        }

        /// <summary>Modified Gram-Schmidt on the columns of R (frame local axes stored as columns):
        /// x = normalize(x); y = normalize(y - (y.x)x); z = x cross y.</summary>
        private static void OrthonormalizeRightHanded(double[,] R)
        {
            NormalizeCol(R, 0);
            double xy = DotCol(R, 0, 1);
            for (int i = 0; i < 3; i++)
                R[i, 1] -= xy * R[i, 0];
            NormalizeCol(R, 1);
            R[0, 2] = R[1, 0] * R[2, 1] - R[2, 0] * R[1, 1];
            R[1, 2] = R[2, 0] * R[0, 1] - R[0, 0] * R[2, 1];
            R[2, 2] = R[0, 0] * R[1, 1] - R[1, 0] * R[0, 1];
            NormalizeCol(R, 2);
        }

        private static double DotCol(double[,] R, int c0, int c1)
        {
            return R[0, c0] * R[0, c1] + R[1, c0] * R[1, c1] + R[2, c0] * R[2, c1];
        }

        private static void NormalizeCol(double[,] R, int c)
        {
            double len = Math.Sqrt(R[0, c] * R[0, c] + R[1, c] * R[1, c] + R[2, c] * R[2, c]);
            if (len < 1e-15)
                return;
            R[0, c] /= len; R[1, c] /= len; R[2, c] /= len;
        }

        private static string Msg(string en, string ar, string ru)
        {
            if (Myglobals.TheLanguage == 1) return ar;
            if (Myglobals.TheLanguage == 2) return ru;
            return en;
        }
    }

    /// <summary>
    /// Remembers the outcome of a "Joint Restraints -> From frame" load so the Local Coordinate
    /// System dialog can apply the per-joint angles instead of a single shared user-angle triad.
    ///
    /// The map (joint index -> [ax,ay,az] in degrees, 1-based joint indices) is used by the
    /// Local-Axes Apply path only while the dialog still shows exactly the captured values.
    /// Any manual angle change afterwards discards the map and falls back to the normal
    /// single-value path.
    /// </summary>
    internal sealed class FromFrameApplyState
    {
        private Dictionary<int, double[]> _map;
        private int _mode;
        private string _x = "";
        private string _y = "";
        private string _z = "";

        public bool HasMap { get { return _map != null && _map.Count > 0; } }

        public void Capture(Dictionary<int, double[]> map, int mode, string x, string y, string z, object owner)
        {
            if (map == null || map.Count == 0)
            {
                Discard(owner);
                return;
            }
            _map = new Dictionary<int, double[]>(map);
            _mode = mode;
            _x = Norm(x); _y = Norm(y); _z = Norm(z);
            // the preview shows this per-joint angle set until it is discarded
            JointLocalAxesPropsDisplay.SetPerJointOverride(owner, _map);
        }

        public bool MatchesUi(int mode, string x, string y, string z)
        {
            return HasMap && mode == _mode && Norm(x) == _x && Norm(y) == _y && Norm(z) == _z;
        }

        /// <summary>Returns the per-joint map only while the dialog still shows the captured values;
        /// otherwise discards it.</summary>
        public Dictionary<int, double[]> GetIfUnchanged(int mode, string x, string y, string z, object owner)
        {
            if (MatchesUi(mode, x, y, z))
                return _map;
            if (_map != null)
                Discard(owner);
            return null;
        }

        /// <summary>Any manual mode/angle edit makes the loaded angles stale -> drop them.</summary>
        public void OnUiChanged(int mode, string x, string y, string z, object owner)
        {
            if (_map != null && !MatchesUi(mode, x, y, z))
                Discard(owner);
        }

        public void Discard(object owner)
        {
            _map = null;
            JointLocalAxesPropsDisplay.ClearPerJointOverride(owner);
        }

        private static string Norm(string s) { return (s ?? "").Trim(); }
    }
}
