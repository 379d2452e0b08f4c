/*
 * Lets the user copy selected structural members and re-insert them at clicked points in Plan,
 * Elevation or 3D views, while drawing a wireframe preview that follows the cursor. The shared
 * integer Myglobals.PasteVariable drives the flow: BeginCopy sets it to 2 to wait for a base
 * point, CommitBasePoint or TryApplyDefaultBasePoint saves the block and sets it to 1, and each
 * CommitInsert pastes at a click and leaves it at 1 so further clicks paste again until Cancel
 * resets it to 0. The preview is a static list of edges stored relative to the base point. It is
 * captured from the live selection at copy time, or rebuilt from a side cache file or by parsing
 * the clipboard file. The Draw methods add the cursor position to every edge and project the
 * result into the view they serve.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Structural copy and paste for Plan, Elevation and 3D views.
    /// Copy: pick a base point. Paste: one or more clicks at insert points.
    /// </summary>
    public static class StructuralCopyPaste
    {
        /// <summary>
        /// Chooses which view-specific save and paste calls run; Plan and Elevation also handle the
        /// UndoType 1 and 2 clipboards, while View3D only pastes the structural block.
        /// </summary>
        public enum CopyHost { Plan = 0, Elevation = 1, View3D = 2 }

        /// <summary>
        /// Caps the preview edge count. AddSeg, every capture and parse loop, and the cache reader
        /// all check it, so a large selection shows only its first 4000 edges.
        /// </summary>
        private const int MaxPreviewSegs = 4000;
        /// <summary>
        /// Shared by every method in this static class. Each edge is stored relative to the base
        /// point, so drawing only needs to add the cursor position.
        /// </summary>
        private static readonly List<Seg> PreviewSegs = new List<Seg>();

        /// <summary>
        /// One preview edge, with both endpoints in coordinates relative to the base point.
        /// </summary>
        private struct Seg
        {
            public double X1, Y1, Z1, X2, Y2, Z2;
        }

        /// <summary>
        /// State 1 is the repeating insert phase. The Draw methods, EachPreviewWorld and
        /// EnsurePastePreview do nothing in any other state.
        /// </summary>
        public static bool IsPasteMode => Myglobals.PasteVariable == 1;
        /// <summary>
        /// State 2 means a base point is awaited. State 3 also counts as active here, although no
        /// method in this class sets it.
        /// </summary>
        public static bool IsActive => Myglobals.PasteVariable == 1 || Myglobals.PasteVariable == 2 || Myglobals.PasteVariable == 3;

        /// <summary>
        /// Directory.GetParent on a path ending in a separator drops that separator, so this yields
        /// the FileToCopy path itself, and callers test it with File.Exists. A null parent makes
        /// Convert.ToString return an empty string, which the callers check for.
        /// </summary>
        public static string ClipboardPath()
        {
            return Convert.ToString(Directory.GetParent(Myglobals.theApplicationData + "/Blocks/FileToCopy/"));
        }

        /// <summary>
        /// The clipboard counts as present only if that exact file exists; a directory at the same
        /// path does not count.
        /// </summary>
        public static bool HasClipboardFile()
        {
            string path = ClipboardPath();
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }

        /// <summary>
        /// Stops at the first selected item, testing frames, shells, arch shells, stairs and
        /// railings in that order. Every store is indexed from 1 to its count, and Selected == 1 is
        /// the only value treated as selected.
        /// </summary>
        public static bool HasStructuralSelection()
        {
            int nF = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= nF; i++)
            {
                if (StructuralModelAnalysisBridge.GetFrameSelected(i) == 1)
                    return true;
            }

            int nS = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= nS; i++)
            {
                if (StructuralModelAnalysisBridge.GetShellSelected(i) == 1)
                    return true;
            }

            for (int i = 1; i <= ShellArch.Number; i++)
            {
                if (ShellArchStoreAccess.EnsureShellArch(i).Selected == 1)
                    return true;
            }

            for (int i = 1; i <= Stair.Number; i++)
            {
                // Stair and railing slots may be missing or null, so both the Try result and the
                // null check guard the Selected read.
                if (StairStoreAccess.TryGetStair(i, out var st) && st != null && st.Selected == 1)
                    return true;
            }

            for (int i = 1; i <= Railing.Number; i++)
            {
                if (RailingStoreAccess.TryGet(i, out var rl) && rl != null && rl.Selected == 1)
                    return true;
            }

            return false;
        }

        public static void ClearPreview()
        {
            PreviewSegs.Clear();
        }

        /// <summary>
        /// Leaves the clipboard file and the .preview cache on disk, so a later BeginPaste can
        /// still use them.
        /// </summary>
        public static void Cancel()
        {
            Myglobals.PasteVariable = 0;
            ClearPreview();
        }

        /// <summary>
        /// Clearing BlockName here means the later SaveBlock calls receive an empty name.
        /// </summary>
        public static void BeginCopy()
        {
            Myglobals.BlockName = "";
            // A selection is required only when UndoType is 0; with other UndoType values the copy
            // proceeds straight to waiting for a base point.
            if (Myglobals.UndoType == 0 && !HasStructuralSelection())
            {
                UiLang.MsgInfo("Select structural elements first.",
                    "حدد عناصر إنشائية أولاً.",
                    "Сначала выберите конструктивные элементы.");
                return;
            }

            ClearPreview();
            // Does not save anything yet; the save happens when the base point arrives in
            // CommitBasePoint or TryApplyDefaultBasePoint.
            Myglobals.PasteVariable = 2;
        }

        public static void BeginPaste()
        {
            Myglobals.BlockName = "";

            if (Myglobals.UndoType == 0)
            {
                // Pasting into the structural model is refused while analysis results are shown or
                // the structure is blocked; the UndoType 1 and 2 branches below skip this check.
                if (Myglobals.IfAnalysis != 0 || Myglobals.StructureIsBlocked != 0)
                {
                    UiLang.MsgInfo("Cannot paste while the model is locked or analysis results are active.",
                        "لا يمكن اللصق والمنموذج مقفل أو نتائج التحليل ظاهرة.",
                        "Нельзя вставить: модель заблокирована или показаны результаты расчёта.");
                    return;
                }

                // If paste is pressed while the copy still waits for a base point, the selection's
                // per-axis minimum becomes the base point. That saves the block and enters paste
                // mode without a click. If no selection exists or nothing was saved, the code
                // falls through and pastes from the existing clipboard.
                if (Myglobals.PasteVariable == 2 && TryApplyDefaultBasePoint())
                    return;

                if (!HasClipboardFile())
                {
                    UiLang.MsgInfo("Nothing to paste. Copy elements first.",
                        "لا يوجد شيء للصق. انسخ العناصر أولاً.",
                        "Буфер пуст. Сначала скопируйте элементы.");
                    return;
                }

                Myglobals.PasteVariable = 1;
                // Drops any preview held in memory and rebuilds it; the rebuild reads the .preview
                // cache first when that file exists.
                ReloadPastePreview();
                return;
            }

            if (Myglobals.UndoType == 1)
            {
                // UndoType 1 uses its own clipboard file and only switches to paste mode; no
                // preview is built for it here.
                string p = Convert.ToString(Directory.GetParent(Myglobals.theApplicationData + "/Blocks/FileToCopyArch/"));
                if (File.Exists(p))
                    Myglobals.PasteVariable = 1;
                else
                    UiLang.MsgInfo("Nothing to paste. Copy elements first.",
                        "لا يوجد شيء للصق. انسخ العناصر أولاً.",
                        "Буфер пуст. Сначала скопируйте элементы.");
                return;
            }

            if (Myglobals.UndoType == 2)
            {
                // Mirrors the UndoType 1 branch with the FileToCopyArchE clipboard, which
                // CommitInsert pastes only from the Elevation host.
                string p = Convert.ToString(Directory.GetParent(Myglobals.theApplicationData + "/Blocks/FileToCopyArchE/"));
                if (File.Exists(p))
                    Myglobals.PasteVariable = 1;
                else
                    UiLang.MsgInfo("Nothing to paste. Copy elements first.",
                        "لا يوجد شيء للصق. انسخ العناصر أولاً.",
                        "Буфер пуст. Сначала скопируйте элементы.");
            }
        }

        /// <summary>
        /// The return value r of SaveBlock decides the outcome. Non-zero means structural elements
        /// were written, so the preview is captured around the same base point and paste mode
        /// starts.
        /// </summary>
        public static void CommitBasePoint(double x, double y, double z, CopyHost host)
        {
            int r = ElementsBlocks.SaveBlock(1, x, y, z, Myglobals.BlockName);

            // The arch block for the host view is saved on every base-point click, whatever
            // SaveBlock returned. That lets an arch-only copy still reach paste mode through the
            // UndoType checks below.
            if (host == CopyHost.Plan)
                ElementsBlocks.SaveArchBlock(1, x, y, z);
            else if (host == CopyHost.Elevation)
                ElementsBlocks.SaveArchBlockE(1, x, y, z);

            if (r != 0)
            {
                CapturePreviewFromSelection(x, y, z);
                Myglobals.PasteVariable = 1;
                return;
            }

            // Nothing structural was saved, but with a Plan host and UndoType 1 the arch clipboard
            // is the one used, so paste mode still starts, without a preview.
            if (host == CopyHost.Plan && Myglobals.UndoType == 1)
            {
                Myglobals.PasteVariable = 1;
                return;
            }

            if (host == CopyHost.Elevation && Myglobals.UndoType == 2)
            {
                Myglobals.PasteVariable = 1;
                return;
            }

            // Every other combination drops back to idle and tells the user that nothing was
            // copied.
            Myglobals.PasteVariable = 0;
            ClearPreview();
            UiLang.MsgInfo("No structural elements were copied.",
                "لم يُنسخ أي عنصر إنشائي.",
                "Конструктивные элементы не скопированы.");
        }

        /// <summary>
        /// Coordinates are the clicked point in world space; the saved block is placed relative to
        /// its base point by the ElementsBlocks calls.
        /// </summary>
        public static void CommitInsert(double x, double y, double z, CopyHost host)
        {
            if (host == CopyHost.Plan)
            {
                // With UndoType 0 the structural block pastes only when no analysis is active; the
                // UndoType 1 arch paste has no such check.
                if (Myglobals.UndoType == 0 && Myglobals.IfAnalysis == 0)
                    ElementsBlocks.PasteBlock(0, x, y, z, Myglobals.BlockName);
                if (Myglobals.UndoType == 1)
                    ElementsBlocks.PasteArchBlock(0, x, y, z);
            }
            else if (host == CopyHost.Elevation)
            {
                if (Myglobals.UndoType == 0 && Myglobals.IfAnalysis == 0)
                    ElementsBlocks.PasteBlock(0, x, y, z, Myglobals.BlockName);
                if (Myglobals.UndoType == 2)
                    ElementsBlocks.PasteArchBlockE(0, x, y, z);
            }
            else
            {
                // 3D: paste block at click
                if (Myglobals.IfAnalysis == 0)
                    ElementsBlocks.PasteBlock(1, x, y, z, Myglobals.BlockName);
            }

            // Stays in state 1 after every click, so each further click pastes another copy until
            // Cancel or Esc ends the mode.
            Myglobals.PasteVariable = 1;
        }

        /// <summary>
        /// Copies at the selection's default base point without asking the user for a click. It
        /// returns false, leaving the state unchanged, when nothing is selected or SaveBlock
        /// returns 0.
        /// </summary>
        public static bool TryApplyDefaultBasePoint()
        {
            if (!TryGetSelectionLowerLeft(out double x, out double y, out double z))
                return false;

            int r = ElementsBlocks.SaveBlock(1, x, y, z, Myglobals.BlockName);
            if (r == 0)
                return false;

            // The preview must use the same base point as the saved block, or it would draw offset
            // from where the paste actually lands.
            CapturePreviewFromSelection(x, y, z);
            Myglobals.PasteVariable = 1;
            return true;
        }

        /// <summary>Lower-left (min X, min Y, lowest Z) among selected structural members.</summary>
        public static bool TryGetSelectionLowerLeft(out double x, out double y, out double z)
        {
            // Each axis minimum is taken on its own, so the result need not be a vertex of any
            // member. For example, a frame from (2,5,0) to (4,1,3) gives (2,1,0).
            x = y = z = 0;
            // The large starting values are overwritten by the first point seen. If no point is
            // seen, the flag 'any' stays false and the method reports failure instead of returning
            // these values.
            double minX = 1e12, minY = 1e12, minZ = 1e12;
            bool any = false;

            int nF = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= nF; i++)
            {
                if (StructuralModelAnalysisBridge.GetFrameSelected(i) != 1)
                    continue;
                AccMin(StructuralModelAnalysisBridge.GetFrameFirstJoint(i), ref minX, ref minY, ref minZ, ref any);
                AccMin(StructuralModelAnalysisBridge.GetFrameSecondJoint(i), ref minX, ref minY, ref minZ, ref any);
            }

            int nS = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= nS; i++)
            {
                if (StructuralModelAnalysisBridge.GetShellSelected(i) != 1)
                    continue;
                // Shell vertices are numbered from 1 to the shell's point count.
                int np = StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                for (int k = 1; k <= np; k++)
                    AccMin(StructuralModelAnalysisBridge.GetShellJointNo(i, k), ref minX, ref minY, ref minZ, ref any);
            }

            // Arch shells, stairs and railings keep coordinates on the object itself rather than
            // as joint numbers, so they update the minimum directly instead of going through
            // AccMin.
            for (int i = 1; i <= ShellArch.Number; i++)
            {
                var sh = ShellArchStoreAccess.EnsureShellArch(i);
                if (sh.Selected != 1)
                    continue;
                for (int k = 1; k <= sh.PointNumbers; k++)
                {
                    // Here 'any' is set for every stored point without a joint-number check,
                    // unlike AccMin.
                    any = true;
                    if (sh.PointXReal[k] < minX) minX = sh.PointXReal[k];
                    if (sh.PointYReal[k] < minY) minY = sh.PointYReal[k];
                    if (sh.PointZReal[k] < minZ) minZ = sh.PointZReal[k];
                }
            }

            for (int i = 1; i <= Stair.Number; i++)
            {
                if (!StairStoreAccess.TryGetStair(i, out var st) || st == null || st.Selected != 1)
                    continue;
                for (int k = 1; k <= st.PointNumbers; k++)
                {
                    any = true;
                    if (st.PointXR[k] < minX) minX = st.PointXR[k];
                    if (st.PointYR[k] < minY) minY = st.PointYR[k];
                    if (st.PointZR[k] < minZ) minZ = st.PointZR[k];
                }
            }

            for (int i = 1; i <= Railing.Number; i++)
            {
                if (!RailingStoreAccess.TryGet(i, out var rl) || rl == null || rl.Selected != 1)
                    continue;
                for (int k = 1; k <= rl.PointNumbers; k++)
                {
                    any = true;
                    if (rl.PointX[k] < minX) minX = rl.PointX[k];
                    if (rl.PointY[k] < minY) minY = rl.PointY[k];
                    if (rl.PointZ[k] < minZ) minZ = rl.PointZ[k];
                }
            }

            // The out values stay at 0 on failure, so callers must check the return value first.
            if (!any)
                return false;

            x = minX;
            y = minY;
            z = minZ;
            return true;
        }

        /// <summary>
        /// Joint numbers below 1 are ignored and do not set 'any', so a frame with unset joints
        /// adds nothing to the bounding minimum.
        /// </summary>
        private static void AccMin(int joint, ref double minX, ref double minY, ref double minZ, ref bool any)
        {
            if (joint < 1)
                return;
            any = true;
            double jx = StructuralModelAnalysisBridge.GetX(joint);
            double jy = StructuralModelAnalysisBridge.GetY(joint);
            double jz = StructuralModelAnalysisBridge.GetZ(joint);
            if (jx < minX) minX = jx;
            if (jy < minY) minY = jy;
            if (jz < minZ) minZ = jz;
        }

        public static bool HasPreview => PreviewSegs.Count > 0;

        /// <summary>
        /// Builds the preview lazily, only in paste mode and only when the list is empty, so the
        /// draw calls on each repaint do not reread the file once a preview exists.
        /// </summary>
        public static void EnsurePastePreview()
        {
            if (Myglobals.PasteVariable != 1)
                return;
            if (PreviewSegs.Count == 0)
                TryLoadPreviewFromClipboard();
        }

        public static void ReloadPastePreview()
        {
            ClearPreview();
            TryLoadPreviewFromClipboard();
        }

        /// <summary>
        /// The cache sits next to the clipboard file with a .preview suffix; it is null when the
        /// clipboard path is empty.
        /// </summary>
        private static string PreviewCachePath()
        {
            string path = ClipboardPath();
            return string.IsNullOrEmpty(path) ? null : path + ".preview";
        }

        /// <summary>
        /// The format is three base-coordinate lines, then the edge count, then six lines per edge.
        /// An empty preview is never written, and write errors are ignored so the copy itself still
        /// succeeds.
        /// </summary>
        private static void SavePreviewCache(double baseX, double baseY, double baseZ)
        {
            string cache = PreviewCachePath();
            if (string.IsNullOrEmpty(cache) || PreviewSegs.Count == 0)
                return;
            try
            {
                using (StreamWriter sw = new StreamWriter(cache))
                {
                    sw.WriteLine(baseX);
                    sw.WriteLine(baseY);
                    sw.WriteLine(baseZ);
                    sw.WriteLine(PreviewSegs.Count);
                    for (int i = 0; i < PreviewSegs.Count; i++)
                    {
                        var s = PreviewSegs[i];
                        sw.WriteLine(s.X1);
                        sw.WriteLine(s.Y1);
                        sw.WriteLine(s.Z1);
                        sw.WriteLine(s.X2);
                        sw.WriteLine(s.Y2);
                        sw.WriteLine(s.Z2);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The three base lines are skipped because the stored edges are already relative. Any read
        /// or parse error empties the list and returns false, which sends
        /// TryLoadPreviewFromClipboard on to parse the clipboard itself.
        /// </summary>
        private static bool TryLoadPreviewCache()
        {
            string cache = PreviewCachePath();
            if (string.IsNullOrEmpty(cache) || !File.Exists(cache))
                return false;
            try
            {
                using (StreamReader sr = new StreamReader(cache))
                {
                    PreviewSegs.Clear();
                    sr.ReadLine();
                    sr.ReadLine();
                    sr.ReadLine();
                    int n = Convert.ToInt32(sr.ReadLine());
                    // The loop stops at the stored count or at the cap, whichever comes first.
                    for (int i = 0; i < n && PreviewSegs.Count < MaxPreviewSegs; i++)
                    {
                        PreviewSegs.Add(new Seg
                        {
                            X1 = Convert.ToDouble(sr.ReadLine()),
                            Y1 = Convert.ToDouble(sr.ReadLine()),
                            Z1 = Convert.ToDouble(sr.ReadLine()),
                            X2 = Convert.ToDouble(sr.ReadLine()),
                            Y2 = Convert.ToDouble(sr.ReadLine()),
                            Z2 = Convert.ToDouble(sr.ReadLine())
                        });
                    }
                }
                return PreviewSegs.Count > 0;
            }
            catch
            {
                PreviewSegs.Clear();
                return false;
            }
        }

        /// <summary>Preview only — coordinates are local to saved base point (0,0,0).</summary>
        public static bool TryLoadPreviewFromClipboard()
        {
            // The cache always takes priority when it exists, so parsing the full clipboard
            // happens only when no cache is present or the cache cannot be read.
            if (TryLoadPreviewCache())
                return true;

            string path = ClipboardPath();
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return false;

            try
            {
                using (StreamReader sr = new StreamReader(path))
                {
                    PreviewSegs.Clear();
                    // These three values are subtracted from every joint coordinate read below,
                    // which gives the relative edge coordinates that the Draw methods expect.
                    double offX = Convert.ToDouble(sr.ReadLine());
                    double offY = Convert.ToDouble(sr.ReadLine());
                    double offZ = Convert.ToDouble(sr.ReadLine());

                    int fileJ = Convert.ToInt32(sr.ReadLine());
                    if (fileJ < 0)
                        return false;

                    // The arrays are 1-based, so fileJ+1 slots are needed, and at least two are
                    // always allocated; with fileJ = 3 that is 4 slots, indices 0 to 3.
                    int memAlloc = Math.Max(fileJ, 1) + 1;
                    double[] jx = new double[memAlloc];
                    double[] jy = new double[memAlloc];
                    double[] jz = new double[memAlloc];

                    for (int m = 1; m <= fileJ; m++)
                    {
                        jx[m] = Convert.ToDouble(sr.ReadLine());
                        jy[m] = Convert.ToDouble(sr.ReadLine());
                        jz[m] = Convert.ToDouble(sr.ReadLine());
                    }

                    // The per-joint assignment records follow all the coordinates, and each one
                    // must be consumed so that the reader reaches the frame count.
                    for (int m = 1; m <= fileJ; m++)
                        StructuralModelAnalysisBridge.SkipJointBlockAssignmentRecord(sr, 20);

                    int nFile = Convert.ToInt32(sr.ReadLine());
                    for (int m = 1; m <= nFile && PreviewSegs.Count < MaxPreviewSegs; m++)
                    {
                        int p0 = Convert.ToInt32(sr.ReadLine());
                        int p1 = Convert.ToInt32(sr.ReadLine());
                        // Frames whose joint numbers fall outside 1..fileJ add no edge, but their
                        // record body is still skipped so that the stream stays aligned.
                        if (p0 >= 1 && p0 <= fileJ && p1 >= 1 && p1 <= fileJ)
                        {
                            AddSeg(offX, offY, offZ,
                                jx[p0], jy[p0], jz[p0],
                                jx[p1], jy[p1], jz[p1]);
                        }

                        SkipFrameBlockRecordBody(sr);
                    }

                    int nShellFile = Convert.ToInt32(sr.ReadLine());
                    for (int m = 1; m <= nShellFile && PreviewSegs.Count < MaxPreviewSegs; m++)
                    {
                        int np = Convert.ToInt32(sr.ReadLine());
                        // The eight lines before the joint list are not needed for drawing.
                        for (int k = 0; k < 8; k++)
                            sr.ReadLine();
                        int[] jg = new int[np + 1];
                        for (int k = 1; k <= np; k++)
                            jg[k] = Convert.ToInt32(sr.ReadLine());

                        if (np >= 2)
                        {
                            for (int k = 1; k <= np && PreviewSegs.Count < MaxPreviewSegs; k++)
                            {
                                int a = jg[k];
                                // The last vertex connects back to the first, so a shell with np =
                                // 4 gives edges 1-2, 2-3, 3-4 and 4-1.
                                int b = jg[k == np ? 1 : k + 1];
                                if (a < 1 || a > fileJ || b < 1 || b > fileJ)
                                    continue;
                                AddSeg(offX, offY, offZ,
                                    jx[a], jy[a], jz[a],
                                    jx[b], jy[b], jz[b]);
                            }
                        }

                        SkipShellBlockRecordBody(sr);
                    }

                    // Each arch record is two unused lines, a point count, then x, y, z lines per
                    // point, drawn as a closed loop like shells.
                    int nArch = Convert.ToInt32(sr.ReadLine());
                    for (int a = 1; a <= nArch && PreviewSegs.Count < MaxPreviewSegs; a++)
                    {
                        sr.ReadLine();
                        sr.ReadLine();
                        int ca = Convert.ToInt32(sr.ReadLine());
                        double[] ax = new double[ca + 1];
                        double[] ay = new double[ca + 1];
                        double[] az = new double[ca + 1];
                        for (int k = 1; k <= ca; k++)
                        {
                            ax[k] = Convert.ToDouble(sr.ReadLine());
                            ay[k] = Convert.ToDouble(sr.ReadLine());
                            az[k] = Convert.ToDouble(sr.ReadLine());
                        }
                        if (ca >= 2)
                        {
                            for (int k = 1; k <= ca && PreviewSegs.Count < MaxPreviewSegs; k++)
                            {
                                int nk = k == ca ? 1 : k + 1;
                                AddSeg(offX, offY, offZ, ax[k], ay[k], az[k], ax[nk], ay[nk], az[nk]);
                            }
                        }
                    }
                }
            }
            catch
            {
                PreviewSegs.Clear();
                return false;
            }

            if (PreviewSegs.Count > 0)
                SavePreviewCache(0, 0, 0);
            return PreviewSegs.Count > 0;
        }

        /// <summary>All preview edges in world space (command coordinates).</summary>
        public static void EachPreviewWorld(double cursorX, double cursorY, double cursorZ, Action<double, double, double, double, double, double> emit)
        {
            if (emit == null || Myglobals.PasteVariable != 1)
                return;
            EnsurePastePreview();
            if (PreviewSegs.Count == 0)
                return;
            for (int i = 0; i < PreviewSegs.Count; i++)
            {
                var s = PreviewSegs[i];
                emit(cursorX + s.X1, cursorY + s.Y1, cursorZ + s.Z1,
                     cursorX + s.X2, cursorY + s.Y2, cursorZ + s.Z2);
            }
        }

        public static string InsertHint()
        {
            return UiLang.T("Paste — click each copy, Esc to finish",
                "لصق — نقرة لكل نسخة، Esc للإنهاء",
                "Вставка — клик для копии, Esc чтобы закончить");
        }

        public static string BasePointHint()
        {
            return UiLang.T("Select base point", "اختر نقطة الأساس", "Выберите базовую точку");
        }

        /// <summary>
        /// Plan maps world to screen by scaling with Zoom2d from the startX2d/startY2d origin, with
        /// Y negated for screen-down axes. For example, startX2d 100, zoom 2, cursorX 10 and edge
        /// X1 5 give a screen x of 130.
        /// </summary>
        public static void DrawPlan(Graphics graph, double cursorX, double cursorY)
        {
            if (graph == null || Myglobals.PasteVariable != 1)
                return;
            EnsurePastePreview();
            if (PreviewSegs.Count == 0)
                return;

            using (Pen p = MakePreviewPen())
            {
                for (int i = 0; i < PreviewSegs.Count; i++)
                {
                    var s = PreviewSegs[i];
                    float x1 = (float)(Myglobals.startX2d + (cursorX + s.X1) * Myglobals.Zoom2d);
                    float y1 = (float)(Myglobals.startY2d - (cursorY + s.Y1) * Myglobals.Zoom2d);
                    float x2 = (float)(Myglobals.startX2d + (cursorX + s.X2) * Myglobals.Zoom2d);
                    float y2 = (float)(Myglobals.startY2d - (cursorY + s.Y2) * Myglobals.Zoom2d);
                    graph.DrawLine(p, x1, y1, x2, y2);
                }
            }
        }

        public static void DrawElev(Graphics graph, double cursorX, double cursorY, double cursorZ)
        {
            if (graph == null || Myglobals.PasteVariable != 1)
                return;
            EnsurePastePreview();
            if (PreviewSegs.Count == 0)
                return;

            using (Pen p = MakePreviewPen())
            {
                for (int i = 0; i < PreviewSegs.Count; i++)
                {
                    var s = PreviewSegs[i];
                    // getElevationPoint returns its result through the shared
                    // AmsDraw.Xdouble/Ydouble fields. The first endpoint must therefore be copied
                    // out before the second call overwrites them.
                    AmsDraw.getElevationPoint(cursorX + s.X1, cursorY + s.Y1, cursorZ + s.Z1);
                    float x1 = (float)AmsDraw.Xdouble;
                    float y1 = (float)AmsDraw.Ydouble;
                    AmsDraw.getElevationPoint(cursorX + s.X2, cursorY + s.Y2, cursorZ + s.Z2);
                    float x2 = (float)AmsDraw.Xdouble;
                    float y2 = (float)AmsDraw.Ydouble;
                    graph.DrawLine(p, x1, y1, x2, y2);
                }
            }
        }

        public static void Draw3d(Graphics graph, double cursorX, double cursorY, double cursorZ)
        {
            if (graph == null || Myglobals.PasteVariable != 1)
                return;
            EnsurePastePreview();
            if (PreviewSegs.Count == 0)
                return;

            using (Pen p = MakePreviewPen())
            {
                for (int i = 0; i < PreviewSegs.Count; i++)
                {
                    var s = PreviewSegs[i];
                    // Same pattern as the elevation view: the integer screen position in
                    // AmsDraw.Xint/Yint is saved into x1/y1 before the second projection replaces
                    // it.
                    AmsDraw.Get3DCoordinate(cursorX + s.X1, cursorY + s.Y1, cursorZ + s.Z1);
                    int x1 = AmsDraw.Xint;
                    int y1 = AmsDraw.Yint;
                    AmsDraw.Get3DCoordinate(cursorX + s.X2, cursorY + s.Y2, cursorZ + s.Z2);
                    graph.DrawLine(p, x1, y1, AmsDraw.Xint, AmsDraw.Yint);
                }
            }
        }

        /// <summary>
        /// Callers dispose the returned pen through their using blocks.
        /// </summary>
        private static Pen MakePreviewPen()
        {
            return new Pen(Color.FromArgb(210, 0, 140, 220), 1.5f);
        }

        /// <summary>
        /// Rebuilds the preview from the current selection around the base point just saved, then
        /// writes the cache so later pastes can skip parsing the clipboard.
        /// </summary>
        private static void CapturePreviewFromSelection(double baseX, double baseY, double baseZ)
        {
            PreviewSegs.Clear();

            int nFrame = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= nFrame && PreviewSegs.Count < MaxPreviewSegs; i++)
            {
                if (StructuralModelAnalysisBridge.GetFrameSelected(i) != 1)
                    continue;
                int pj = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                int qj = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                // Frame joint numbers are passed to GetX/GetY/GetZ without a range check here,
                // unlike in TryGetSelectionLowerLeft.
                AddSeg(baseX, baseY, baseZ,
                    StructuralModelAnalysisBridge.GetX(pj), StructuralModelAnalysisBridge.GetY(pj), StructuralModelAnalysisBridge.GetZ(pj),
                    StructuralModelAnalysisBridge.GetX(qj), StructuralModelAnalysisBridge.GetY(qj), StructuralModelAnalysisBridge.GetZ(qj));
            }

            int nShell = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= nShell && PreviewSegs.Count < MaxPreviewSegs; i++)
            {
                if (StructuralModelAnalysisBridge.GetShellSelected(i) != 1)
                    continue;
                int np = StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                // Shells with fewer than two vertices have no edge to draw; the rest are closed
                // loops.
                if (np < 2) continue;
                for (int a = 1; a <= np && PreviewSegs.Count < MaxPreviewSegs; a++)
                {
                    int ja = StructuralModelAnalysisBridge.GetShellJointNo(i, a);
                    int jb = StructuralModelAnalysisBridge.GetShellJointNo(i, a == np ? 1 : a + 1);
                    AddSeg(baseX, baseY, baseZ,
                        StructuralModelAnalysisBridge.GetX(ja), StructuralModelAnalysisBridge.GetY(ja), StructuralModelAnalysisBridge.GetZ(ja),
                        StructuralModelAnalysisBridge.GetX(jb), StructuralModelAnalysisBridge.GetY(jb), StructuralModelAnalysisBridge.GetZ(jb));
                }
            }

            for (int i = 1; i <= ShellArch.Number && PreviewSegs.Count < MaxPreviewSegs; i++)
            {
                var sh = ShellArchStoreAccess.EnsureShellArch(i);
                if (sh.Selected != 1 || sh.PointNumbers < 2)
                    continue;
                int np = sh.PointNumbers;
                for (int k = 1; k <= np && PreviewSegs.Count < MaxPreviewSegs; k++)
                {
                    int nk = k == np ? 1 : k + 1;
                    AddSeg(baseX, baseY, baseZ,
                        sh.PointXReal[k], sh.PointYReal[k], sh.PointZReal[k],
                        sh.PointXReal[nk], sh.PointYReal[nk], sh.PointZReal[nk]);
                }
            }

            for (int i = 1; i <= Stair.Number && PreviewSegs.Count < MaxPreviewSegs; i++)
            {
                if (!StairStoreAccess.TryGetStair(i, out var st) || st == null || st.Selected != 1)
                    continue;
                int np = st.PointNumbers;
                if (np < 2) continue;
                // Stairs and railings are drawn as open polylines (k < np), so their last point is
                // not joined back to the first, unlike shells and arch shells.
                for (int k = 1; k < np && PreviewSegs.Count < MaxPreviewSegs; k++)
                {
                    AddSeg(baseX, baseY, baseZ,
                        st.PointXR[k], st.PointYR[k], st.PointZR[k],
                        st.PointXR[k + 1], st.PointYR[k + 1], st.PointZR[k + 1]);
                }
            }

            for (int i = 1; i <= Railing.Number && PreviewSegs.Count < MaxPreviewSegs; i++)
            {
                if (!RailingStoreAccess.TryGet(i, out var rl) || rl == null || rl.Selected != 1)
                    continue;
                int np = rl.PointNumbers;
                if (np < 2) continue;
                for (int k = 1; k < np && PreviewSegs.Count < MaxPreviewSegs; k++)
                {
                    AddSeg(baseX, baseY, baseZ,
                        rl.PointX[k], rl.PointY[k], rl.PointZ[k],
                        rl.PointX[k + 1], rl.PointY[k + 1], rl.PointZ[k + 1]);
                }
            }

            SavePreviewCache(baseX, baseY, baseZ);
        }

        /// <summary>
        /// Subtracts the base point from both endpoints; once the cap is reached, further calls are
        /// ignored.
        /// </summary>
        private static void AddSeg(double bx, double by, double bz,
            double x1, double y1, double z1, double x2, double y2, double z2)
        {
            if (PreviewSegs.Count >= MaxPreviewSegs) return;
            PreviewSegs.Add(new Seg
            {
                X1 = x1 - bx, Y1 = y1 - by, Z1 = z1 - bz,
                X2 = x2 - bx, Y2 = y2 - by, Z2 = z2 - bz
            });
        }

        /// <summary>
        /// Consumes one frame record after its two joint numbers. The fixed line counts and the two
        /// counted sections must match the block writer exactly, or every record read after this
        /// one is misaligned.
        /// </summary>
        private static void SkipFrameBlockRecordBody(StreamReader sr)
        {
            sr.ReadLine();
            sr.ReadLine();
            sr.ReadLine();
            for (int i = 0; i < 6; i++) sr.ReadLine();
            sr.ReadLine();
            sr.ReadLine();
            for (int i = 0; i < 12; i++) sr.ReadLine();
            for (int i = 0; i < 7; i++) sr.ReadLine();
            // A counted section: its count line is followed by twelve lines per entry.
            int nGen = Convert.ToInt32(sr.ReadLine());
            for (int i = 1; i <= nGen; i++)
                for (int k = 0; k < 12; k++) sr.ReadLine();
            int nCons = Convert.ToInt32(sr.ReadLine());
            for (int i = 1; i <= nCons; i++)
                for (int k = 0; k < 6; k++) sr.ReadLine();
            for (int i = 0; i < 14; i++) sr.ReadLine();
        }

        /// <summary>
        /// Consumes the rest of a shell record after its joint list. Its own vertex count opens a
        /// section of four lines per vertex.
        /// </summary>
        private static void SkipShellBlockRecordBody(StreamReader sr)
        {
            int np = Convert.ToInt32(sr.ReadLine());
            for (int l = 1; l <= np; l++)
                for (int k = 0; k < 4; k++) sr.ReadLine();
            for (int i = 0; i < 9; i++) sr.ReadLine();
            sr.ReadLine();
            sr.ReadLine();
            sr.ReadLine();
            // Both counts are read before either list is skipped, so the load entries come first
            // and then the other entries, six lines each.
            int nLoad = Convert.ToInt32(sr.ReadLine());
            int nGen = Convert.ToInt32(sr.ReadLine());
            for (int l = 1; l <= nLoad; l++)
                for (int k = 0; k < 6; k++) sr.ReadLine();
            for (int l = 1; l <= nGen; l++)
                for (int k = 0; k < 6; k++) sr.ReadLine();
            for (int i = 0; i < 6; i++) sr.ReadLine();
        }
    }
}
