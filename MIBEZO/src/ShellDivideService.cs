/*
 * Validates and runs slab (floor-shell) division, either by selected beams or by visible grid
 * lines, then deletes the replaced parents, refreshes meshes and reports a localized result.
 * Validate gates on analysis state, structure lock, candidate shells, slab geometry and the cutter
 * count; Execute re-runs Validate and then divides each candidate. The shared
 * AmsDraw.DivideParentsRemovedImmediate counter, together with the drop in shells whose selected
 * state is 3, gives the number of parents replaced. ExecuteAllShellsWithCoplanarBeams skips the
 * selection and visibility checks and divides every floor shell by beams. Overflow errors are
 * caught at several levels so that completed splits are kept and reported.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Divide slabs (shells) by beam cutters or by grid lines.
    /// </summary>
    public static class ShellDivideService
    {
        /// <summary>Visible shells, no analysis output, optional cutters exist.</summary>
        public static ShellDivideResult Validate(ShellDivideMode mode)
        {
            // One result object serves every outcome; Success is set only at the end, so each
            // early return leaves it as constructed and carries only a Message.
            ShellDivideResult structureBlocked = new ShellDivideResult();

            if (Myglobals.IfAnalysis == 1)
            {
                structureBlocked.Message = L(
                    "Cannot divide shells while analysis results are active.",
                    "لا يمكن تقسيم القشريات أثناء تفعيل نتائج التحليل.",
                    "Нельзя разделять оболочки при активных результатах анализа.");
                return structureBlocked;
            }
            // Checked after the analysis flag, so when both apply the user sees the analysis
            // message.
            if (Myglobals.StructureIsBlocked != 0)
            {
                structureBlocked.Message = L(
                    "The structure is locked; divide is blocked.",
                    "الهيكل مقفول؛ التقسيم غير مسموح.",
                    "Конструкция заблокирована; разделение недоступно.");
                return structureBlocked;
            }

            // Candidates are floor shells (type 1) that are visible and either selected or
            // repairable self-touching; see CollectCandidateShells.
            List<int> candidates = CollectCandidateShells();
            structureBlocked.CandidateShells = candidates.Count;
            if (candidates.Count == 0)
            {
                structureBlocked.Message = L(
                    "Select at least one visible floor slab (shell type floor).",
                    "حدّد بلاطة ظاهرة واحدة على الأقل (قشرية من نوع بلاطة).",
                    "Выберите хотя бы одну видимую плиту.");
                return structureBlocked;
            }

            // Reject only slabs that can neither be parsed nor repaired.
            bool anyRepairable = false;
            // The first candidate that neither parses into a sane polygon nor counts as repairable
            // aborts validation for all of them.
            foreach (int shell in candidates)
            {
                // Set before the parse test, so a repairable shell counts even when its polygon
                // also fails to parse.
                if (AmsDraw.ShellIsRepairableSelfTouch(shell)) anyRepairable = true;

                int numberJ = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
                NetTopologySuite.Geometries.Polygon parsed;
                string badReason;
                bool parsedOk = AmsDraw.TryBuildSaneShellPolygon(shell, numberJ, out parsed, out badReason);
                if (!parsedOk && !AmsDraw.ShellIsRepairableSelfTouch(shell))
                {
                    structureBlocked.Message = L(
                        "Selected slab geometry is corrupted (fan/overflow). Use Undo until the slab is normal, then divide again.",
                        "هندسة البلاطة المحددة تالفة (مروحة/فيض). استخدم تراجع حتى تعود البلاطة طبيعية ثم أعد التقسيم.",
                        "Геометрия плиты повреждена. Отмените до нормальной плиты и повторите.");
                    return structureBlocked;
                }
            }

            int cutterCount = CountCutters(mode);
            structureBlocked.CutterCount = cutterCount;
            // Example: Beams mode, no selected beams, one repairable slab; the condition is false,
            // validation continues, and the next step reports CutterCount as 1.
            if (cutterCount == 0 && !(mode == ShellDivideMode.Beams && anyRepairable))
            {
                // Without braces the if/else picks only which message to set; the return below
                // runs for both modes.
                if (mode == ShellDivideMode.Beams)
                structureBlocked.Message = L(
                    "Select at least one visible beam to cut the slabs.",
                    "حدّد جائزاً ظاهراً واحداً على الأقل لقص البلاطات.",
                    "Выберите хотя бы одну видимую балку для разреза.");
                else
                structureBlocked.Message = L(
                    "No visible grid lines are available to cut the slabs.",
                    "لا توجد خطوط شبكة ظاهرة لقص البلاطات.",
                    "Нет видимых линий сетки для разреза.");
                return structureBlocked;
            }

            // Repairable slab with no cutters: treat as one "attempt" so apply runs.
            if (cutterCount == 0 && anyRepairable) structureBlocked.CutterCount = 1;

            structureBlocked.Success = true;
            structureBlocked.Message = null;
            return structureBlocked;
        }

        /// <summary>Run divide on validated state.</summary>
        public static ShellDivideResult Execute(ShellDivideMode mode)
        {
            // Execute always re-validates, so calling it directly is safe even if the caller
            // skipped Validate.
            ShellDivideResult validation = Validate(mode);
            if (!validation.Success)
                return validation;

            // A fresh result object carries over only the counts from validation.
            ShellDivideResult output = new ShellDivideResult
            {
                CandidateShells = validation.CandidateShells,
                CutterCount = validation.CutterCount
            };

            try
            {
                AmsDraw.joJoint();
                // Reset so that ParentsReplaced reflects only shells removed during this run.
                AmsDraw.DivideParentsRemovedImmediate = 0;

                // Collected again rather than reused from Validate; the list is then sorted
                // descending, so the highest-numbered shell is divided first.
                List<int> candidates = CollectCandidateShells();
                int[] ordered = candidates.ToArray();
                Array.Sort(ordered);
                Array.Reverse(ordered);

                AmsDraw.LogShellDivideDiag(
                    "Execute beams candidates=[" + string.Join(",", ordered) + "]");

                try
                {
                    // Diagnostic only: logs up to 20 shells with 8 or more points. Any exception
                    // is swallowed so logging cannot stop the divide.
                    int total = StructuralModelAnalysisBridge.GetShellCount();
                    List<string> manyPoints = new List<string>();
                    for (int shellNo = 1; shellNo <= total && manyPoints.Count < 20; shellNo++)
                    {
                        int points = StructuralModelAnalysisBridge.GetShellPointNumbers(shellNo);
                        if (points < 8)
                            continue;
                        manyPoints.Add("i=" + shellNo.ToString() +
                            " t=" + StructuralModelAnalysisBridge.GetShellType(shellNo).ToString() +
                            " v=" + StructuralModelAnalysisBridge.GetShellVisible(shellNo).ToString() +
                            " N=" + points.ToString() +
                            " st=" + AmsDraw.ShellIsRepairableSelfTouch(shellNo).ToString());
                    }
                    if (manyPoints.Count > 0)
                        AmsDraw.LogShellDivideDiag("N>=8 " + string.Join(" | ", manyPoints));
                }
                catch { }

                try
                {
                    // Diagnostic only: notes visible floor shells that are repairable but missing
                    // from the ordered list.
                    int total = StructuralModelAnalysisBridge.GetShellCount();
                    for (int shellNo = 1; shellNo <= total; shellNo++)
                    {
                        if (StructuralModelAnalysisBridge.GetShellType(shellNo) != 1)
                            continue;
                        if (StructuralModelAnalysisBridge.GetShellVisible(shellNo) != 0)
                            continue;
                        if (AmsDraw.ShellIsRepairableSelfTouch(shellNo) && Array.IndexOf(ordered, shellNo) < 0)
                        {
                            AmsDraw.LogShellDivideDiag("NOTE: self-touch shell " + shellNo.ToString() +
                                " is visible but NOT selected — select it then divide");
                        }
                    }
                }
                catch { }

                // Beams mode passes 0 and grid mode passes 1 to the divide routines;
                // ExecuteAllShellsWithCoplanarBeams passes 1 even though it divides by beams.
                int whatToDraw = (mode == ShellDivideMode.Beams) ? 0 : 1;

                // Type, visibility and candidacy are re-checked per shell because earlier
                // iterations have already changed the model since the list was collected.
                foreach (int shell in ordered)
                {
                    if (StructuralModelAnalysisBridge.GetShellType(shell) != 1)
                        continue;
                    if (StructuralModelAnalysisBridge.GetShellVisible(shell) != 0) continue;
                    if (!IsStillCandidateShell(shell) && !AmsDraw.ShellIsRepairableSelfTouch(shell))
                        continue;

                // Counts every shell a divide was started on, including ones that later overflow.
                output.AttemptedShells++;
                try
                {
                    if (mode == ShellDivideMode.Beams)
                        AmsDraw.DivideShellsByBeams(shell, whatToDraw);
                    else
                        AmsDraw.DivideShellsByGrids(shell, whatToDraw);

                    // One-line trace so we can see which path each shell takes.
                    AmsDraw.LogShellDivideDiag(
                        "shell=" + shell + " engine=" + (AmsDraw.LastHybridEngine ?? "-") +
                        " diag=" + (AmsDraw.LastHybridDiag ?? AmsDraw.LastGeneralBeamDiag ?? "-"));
                }
                catch (OverflowException)
                {
                    // Coordinate blow-up on this shell — leave it unchanged and restore its
                    // selection. Other shells still run.
                    AmsDraw.LogShellDivideDiag("shell=" + shell + " OverflowException");
                    try
                    {
                        // State 3 is the state counted as marked for deletion; setting it back to
                        // 1 and committing keeps a failed shell from being deleted with the
                        // replaced parents.
                        if (StructuralModelAnalysisBridge.GetShellSelected(shell) == 3)
                        {
                            StructuralModelAnalysisBridge.SetShellSelected(shell, 1);
                            StructuralModelMutationService.CommitShell(shell);
                        }
                    }
                    catch { }
                }
                }

                // Captured before DeleteShells so that the drop in this count afterwards gives the
                // parents removed by deletion.
                int shellsMarkedForDelete = CountShellsMarkedForDelete();
                try
                {
                    Form1Modules deleteSlabs = new Form1Modules();
                    // Deletes the shells currently in selected state 3.
                    deleteSlabs.DeleteShells();
                }
                catch (OverflowException)
                {
                    // The post-delete count is unknown after an overflow, so every shell marked
                    // before deletion is counted. Example: 2 immediate removals plus 3 marked
                    // gives 5, reported as success.
                    output.ParentsReplaced = AmsDraw.DivideParentsRemovedImmediate + shellsMarkedForDelete;
                    if (output.ParentsReplaced > 0)
                    {
                        output.Success = true;
                        MarkFileChangedAfterDivide();
                        output.Message = string.Format(
                            L("Split {0} slab(s) using {1} cutter(s).",
                              "تم تقسيم {0} بلاطة باستخدام {1} أداة قص.",
                              "Разделено плит: {0}, резаков: {1}."),
                            output.ParentsReplaced, output.CutterCount);
                        return output;
                    }
                    output.Success = false;
                    output.Message = L(
                        "Divide produced invalid geometry (coordinate overflow). Use Undo, then try again.",
                        "التقسيم أنتج هندسة غير صالحة (فيض إحداثيات). استخدم تراجع ثم أعد المحاولة.",
                        "Разделение дало неверную геометрию (переполнение). Отмените и повторите.");
                    return output;
                }

                // Example: 2 removed immediately, 3 marked before and 0 after deletion gives 2 + 3
                // = 5. Math.Max keeps a rise in marked shells from lowering the total.
                output.ParentsReplaced = AmsDraw.DivideParentsRemovedImmediate
                    + Math.Max(0, shellsMarkedForDelete - CountShellsMarkedForDelete());
                if (output.ParentsReplaced < AmsDraw.DivideParentsRemovedImmediate)
                    output.ParentsReplaced = AmsDraw.DivideParentsRemovedImmediate;

                // Rebuild the cached shell/joint meshes when a split happened.
                if (AmsDraw.DivideParentsRemovedImmediate > 0)
                {
                    // An overflow here keeps the divided model unchanged; other failures are
                    // logged and the divide is still reported as successful.
                    try { RefreshShellMeshesAfterDivide(); }
                    catch (OverflowException) { /* keep model; user can Undo */ }
                    catch (Exception refreshEx) { AmsDraw.LogShellDivideDiag("RefreshShellMeshes failed: " + refreshEx.Message); }
                }
                // When nothing was replaced the scene is still redrawn here; a split with
                // immediate removals has already been redrawn by RefreshShellMeshesAfterDivide.
                if (output.ParentsReplaced == 0)
                {
                    try
                    {
                        DROWcls divideDrawSync = new DROWcls();
                        divideDrawSync.Render2d();
                        divideDrawSync.Render3d();
                    }
                    catch (OverflowException)
                    {
                        // Leave scene as-is; user can Undo if the divide created bad geometry.
                    }
                }

                // Success is true even when no slab was split; the message then explains what to
                // select.
                output.Success = true;
                if (output.ParentsReplaced == 0)
                {
                    // Appends the last hybrid-engine diagnostic in brackets when one exists.
                    string hint = string.IsNullOrEmpty(AmsDraw.LastHybridDiag)
                        ? "" : " [" + AmsDraw.LastHybridDiag + "]";
                    if (mode == ShellDivideMode.Beams)
                    {
                        output.Message = L(
                            "No slab was split. Select beams that cross or form closed regions with the slab boundary.",
                            "لم تُقسَّم أي بلاطة. حدّد جوائز تقطع البلاطة أو تشكّل مناطق مغلقة مع حدودها.",
                            "Ни одна плита не разделена. Выберите балки, пересекающие плиту или образующие замкнутые области.") + hint;
                    }
                    else
                    {
                        output.Message = L(
                            "No slab was split. Need visible horizontal and vertical grid lines crossing the slab.",
                            "لم تُقسَّم أي بلاطة. يلزم خطوط شبكة أفقية وعمودية ظاهرة تقطع البلاطة.",
                            "Ни одна плита не разделена. Нужны видимые гориз. и верт. оси сетки.") + hint;
                    }
                }
                else
                {
                    // Only a real split marks the file as changed and creates undo temp files.
                    MarkFileChangedAfterDivide();
                    string engineTag = string.IsNullOrEmpty(AmsDraw.LastHybridEngine)
                        ? "" : " (" + AmsDraw.LastHybridEngine + ")";
                    output.Message = string.Format(
                        L("Split {0} slab(s) using {1} cutter(s).",
                          "تم تقسيم {0} بلاطة باستخدام {1} أداة قص.",
                          "Разделено плит: {0}, резаков: {1}.") + engineTag,
                        output.ParentsReplaced, output.CutterCount);
                }
            }
            catch (OverflowException)
            {
                // Keep any split that already completed.
                try
                {
                    // Counts immediate removals plus all shells still marked for deletion, since
                    // the failure may have happened before or during deletion.
                    output.ParentsReplaced = AmsDraw.DivideParentsRemovedImmediate + CountShellsMarkedForDelete();
                }
                catch { }
                // Any completed split turns an overflow into a reported success.
                if (output.ParentsReplaced > 0)
                {
                    output.Success = true;
                    MarkFileChangedAfterDivide();
                    output.Message = string.Format(
                        L("Split {0} slab(s) using {1} cutter(s).",
                          "تم تقسيم {0} بلاطة باستخدام {1} أداة قص.",
                          "Разделено плит: {0}, резаков: {1}."),
                        output.ParentsReplaced, output.CutterCount);
                }
                else
                {
                    output.Success = false;
                    string hint = string.IsNullOrEmpty(AmsDraw.LastHybridDiag)
                        ? "" : " [" + AmsDraw.LastHybridDiag + "]";
                    output.Message = L(
                        "Coordinate overflow during divide. Use Undo and check the slab/beam geometry.",
                        "فيض إحداثيات أثناء التقسيم. استخدم تراجع وتحقق من هندسة البلاطة/الجوائز.",
                        "Переполнение координат. Отмените и проверьте геометрию.") + hint;
                }
            }
            catch (Exception ex)
            {
                // Any other exception reports failure with the exception text; earlier model
                // changes are not rolled back here.
                output.Success = false;
                output.Message = L("Divide failed: ", "فشل التقسيم: ", "Ошибка разделения: ") + ex.Message;
            }

            return output;
        }
        /// <summary>Divide every floor shell by beams only (no grid).</summary>
        public static ShellDivideResult ExecuteAllShellsWithCoplanarBeams()
        {
            // Unlike Validate, only the structure lock is checked; the analysis flag, visibility
            // and selection are not consulted.
            ShellDivideResult result = new ShellDivideResult();
            if (Myglobals.StructureIsBlocked != 0)
            {
                result.Message = L(
                    "The structure is locked; divide is blocked.",
                    "الهيكل مقفول؛ التقسيم غير مسموح.",
                    "Конструкция заблокирована; разделение недоступно.");
                return result;
            }

            try
            {
                AmsDraw.DivideParentsRemovedImmediate = 0;
                int shellCount = StructuralModelAnalysisBridge.GetShellCount();
                // Iterates from the highest shell number down, dividing every floor shell whether
                // or not it is visible or selected.
                for (int shellNo = shellCount; shellNo >= 1; shellNo--)
                {
                    if (StructuralModelAnalysisBridge.GetShellType(shellNo) != 1)
                        continue;
                    result.AttemptedShells++;
                    AmsDraw.DivideShellsByBeams(shellNo, 1);
                }

                int shellsMarkedForDelete = CountShellsMarkedForDelete();
                new Form1Modules().DeleteShells();
                // Same counting as Execute: immediate removals plus the drop in shells marked for
                // deletion.
                result.ParentsReplaced = AmsDraw.DivideParentsRemovedImmediate
                    + Math.Max(0, shellsMarkedForDelete - CountShellsMarkedForDelete());
                // The mesh rebuild runs only when shells were removed immediately and none were
                // marked for deletion before the delete step.
                if (AmsDraw.DivideParentsRemovedImmediate > 0 && shellsMarkedForDelete == 0)
                    RefreshShellMeshesAfterDivide();
                result.Success = true;
                // CandidateShells mirrors AttemptedShells because no selection filter applies
                // here.
                result.CandidateShells = result.AttemptedShells;
                if (result.ParentsReplaced > 0)
                    MarkFileChangedAfterDivide();
            }
            catch (Exception ex)
            {
                // Success leaves Message unset; only failure produces text.
                result.Success = false;
                result.Message = L("Divide failed: ", "فشل التقسيم: ", "Ошибка разделения: ") + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Scans shells 1..count in ascending order and returns floor shells (type 1) with visible
        /// flag 0 that are selected or repairable.
        /// </summary>
        private static List<int> CollectCandidateShells()
        {
            List<int> candidates = new List<int>();
            int shellCount = StructuralModelAnalysisBridge.GetShellCount();
            for (int shell = 1; shell <= shellCount; shell++)
            {
                if (StructuralModelAnalysisBridge.GetShellType(shell) != 1)
                    continue;
                // Visible and Selected==1 (or designer selected for prop).
                if (StructuralModelAnalysisBridge.GetShellVisible(shell) != 0)
                    continue;
                // Repeats the visibility test already done above, then checks selection.
                bool selected = IsStillCandidateShell(shell);
                // A visible but unselected shell is still accepted when it is repairable.
                bool repairable = AmsDraw.ShellIsRepairableSelfTouch(shell);
                if (!selected && !repairable)
                    continue;
                candidates.Add(shell);
                // Logs shells that were added only because they are repairable, with their point
                // count.
                if (repairable && !selected)
                {
                    AmsDraw.LogShellDivideDiag("auto-include self-touch shell=" + shell.ToString() +
                        " N=" + StructuralModelAnalysisBridge.GetShellPointNumbers(shell).ToString());
                }
            }
            return candidates;
        }

        /// <summary>
        /// Returns true for a visible shell with selected state 1, or for the shell returned by
        /// GetShellSelectedForProp; an exception from that lookup counts as not selected.
        /// </summary>
        private static bool IsStillCandidateShell(int i)
        {
            if (StructuralModelAnalysisBridge.GetShellVisible(i) != 0)
                return false;
            if (StructuralModelAnalysisBridge.GetShellSelected(i) == 1)
                return true;
            try
            {
                if (StructuralModelAnalysisBridge.GetShellSelectedForProp() == i)
                    return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// In Beams mode, counts frames of type 1 that are visible (flag 0) and selected (state 1).
        /// Otherwise it counts visible grid lines.
        /// </summary>
        private static int CountCutters(ShellDivideMode mode)
        {
            if (mode == ShellDivideMode.Beams)
            {
                int count = 0;
                int frameCount = StructuralModelAnalysisBridge.GetFrameCount();
                for (int frame = 1; frame <= frameCount; frame++)
                {
                    if (StructuralModelAnalysisBridge.GetFrameType(frame) != 1)
                        continue;
                    if (StructuralModelAnalysisBridge.GetFrameVisible(frame) != 0)
                        continue;
                    if (StructuralModelAnalysisBridge.GetFrameSelected(frame) != 1)
                        continue;
                    count++;
                }
                return count;
            }

            int glCount = 0;
            int glTotal = GridLine.OnX + GridLine.OnY + GridLine.OnXY;
            for (int gl = 1; gl <= glTotal; gl++)
            {
                var line = MIBEZO.Core.Model.GridStoreAccess.EnsureGridLine(gl);
                // A null line is skipped rather than counted.
                if (line == null)
                    continue;
                if (line.Visible == 0)
                    glCount++;
            }
            return glCount;
        }

        /// <summary>
        /// Counts shells in selected state 3; Execute compares this count before and after
        /// DeleteShells.
        /// </summary>
        private static int CountShellsMarkedForDelete()
        {
            int deleteCount = 0;
            int shellCount = StructuralModelAnalysisBridge.GetShellCount();
            for (int shell = 1; shell <= shellCount; shell++)
            {
                if (StructuralModelAnalysisBridge.GetShellSelected(shell) == 3)
                    deleteCount++;
            }
            return deleteCount;
        }

        /// <summary>Mesh + joint rebuild after a divide.</summary>
        private static void RefreshShellMeshesAfterDivide()
        {
            // Both mesh counters are reset to 0 and rebuilt for every shell, not only the divided
            // ones.
            DROWcls draw = new DROWcls();
            JointMesh.Number = 0;
            ShellMesh.Number = 0;
            int shellCount = StructuralModelAnalysisBridge.GetShellCount();
            AmsDraw.LogShellDivideDiag("RefreshShellMeshesAfterDivide shells=" + shellCount);
            for (int shell = 1; shell <= shellCount; shell++)
            {
                AmsDraw.CalculatePropertiesShell(shell);
                draw.CalculateShellMeshLines(shell, 1);
                draw.CalculateMeshJoints(shell);
            }
            // Surfaces are rebuilt after all per-shell meshes exist. Removal of unconnected joints
            // and the elevation render are allowed to fail silently.
            AmsDraw.MakeAllSurfaceShells();
            try { StructuralModelMutationService.RemoveUnconnectedJoints(); } catch { }
            draw.Render2d();
            draw.Render3d();
            try { draw.Renderelev(); } catch { }
        }

        /// <summary>
        /// Sets the changed flag, prepares the model for saving and, when the main form is
        /// available, writes undo temp files and refreshes its undo type and selection list. Any
        /// failure is logged and not rethrown.
        /// </summary>
        private static void MarkFileChangedAfterDivide()
        {
            try
            {
                Myglobals.TheFileIsChanged = 1;
                Form1Modules.PrepareModelForPersistence();

                System.Windows.Forms.Form mainBase = MainForm.TryGetMainForm();
                MainForm main = mainBase as MainForm;
                if (main != null)
                {
                    main.MakeTempFiles(true);
                    try { main.UndoTypeCmb.SelectedIndex = 0; } catch { }
                    try { main.FillSellectedList(); } catch { }
                }
                AmsDraw.LogShellDivideDiag("MarkFileChangedAfterDivide ok");
            }
            catch (Exception ex)
            {
                AmsDraw.LogShellDivideDiag("MarkFileChangedAfterDivide failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Language 1 selects Arabic, 2 selects Russian, and any other value falls back to English.
        /// </summary>
        private static string L(string en, string ar, string ru)
        {
            if (Myglobals.TheLanguage == 1)
                return ar;
            if (Myglobals.TheLanguage == 2)
                return ru;
            return en;
        }
    }
}
