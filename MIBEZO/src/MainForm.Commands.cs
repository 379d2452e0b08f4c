using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Commands of the main window: undo history ("temp files"), selection, visibility and the
    /// refresh of the graphic id lists.
    /// </summary>
    public partial class MainForm
    {
        // ---- Undo history of the model ("temp files") ----

        /// <summary>Folder of this session's undo snapshots of the model.</summary>
        string undoFolder;
        /// <summary>Set after a snapshot was written in the current message-loop turn.</summary>
        bool tempFilesWrittenThisTurn;

        string UndoFolder
        {
            get
            {
                if (undoFolder == null)
                {
                    undoFolder = Path.Combine(Path.GetTempPath(), "AMS_undo_" + System.Diagnostics.Process.GetCurrentProcess().Id);
                    Directory.CreateDirectory(undoFolder);
                }
                return undoFolder;
            }
        }

        string UndoSnapshotPath(int position)
        {
            return Path.Combine(UndoFolder, "model_" + position + ".tmp");
        }

        /// <summary>
        /// Records the model after an edit as the next step of the object undo history; steps
        /// after the current position (the redo branch) are dropped. <paramref name="alone"/> marks
        /// a snapshot that stands for a whole command (the project is then flagged as changed);
        /// <paramref name="drawModels"/> redraws the views afterwards.
        /// </summary>
        public void MakeTempFiles(bool alone = true, bool drawModels = false)
        {
            MarkSnapshotWrittenThisTurn();
            int position = Math.Max(0, Myglobals.TempSelectedFile) + 1;
            if (!WriteModelSnapshot(UndoSnapshotPath(position)))
                return;
            // Later steps belong to an undone branch and can no longer be redone.
            for (int i = position + 1; i <= Myglobals.TempFile; i++)
            {
                try { File.Delete(UndoSnapshotPath(i)); } catch { }
            }
            Myglobals.TempFile = position;
            Myglobals.TempSelectedFile = position;
            UnifiedUndoStack.Note(0);
            if (alone)
                Myglobals.TheFileIsChanged = 1;
            if (drawModels)
                RefreshView();
        }

        /// <summary>The one-parameter form that add-ins find by reflection.</summary>
        public void MakeTempFiles(bool alone) => MakeTempFiles(alone, false);

        /// <summary>Writes one undo snapshot per message-loop turn, however often it is asked for.</summary>
        public void MakeTempFilesIfNotYetThisTurn(bool alone)
        {
            if (tempFilesWrittenThisTurn) return;
            MakeTempFiles(alone);
        }

        /// <summary>Sets the "written this turn" flag; it clears when the message loop next runs.</summary>
        void MarkSnapshotWrittenThisTurn()
        {
            if (tempFilesWrittenThisTurn) return;
            tempFilesWrittenThisTurn = true;
            if (!IsHandleCreated)
            {
                tempFilesWrittenThisTurn = false;
                return;
            }
            try { BeginInvoke(new Action(() => tempFilesWrittenThisTurn = false)); }
            catch { tempFilesWrittenThisTurn = false; }
        }

        /// <summary>Records the plan graphics as the next step of the plan graphic history.</summary>
        public void MakeTempFilesArch(bool alone)
        {
            int count = GraphicUndoStack.PushPlan();
            Myglobals.TempFileArch = count;
            Myglobals.TempSelectedFileArch = count;
            UnifiedUndoStack.Note(1);
            // The rebuild around a loaded story or elevation holds IWasLoaded at 0: no change.
            if (alone && IWasLoaded != 0)
                Myglobals.TheFileIsChanged = 1;
        }

        /// <summary>Records the elevation graphics as the next step of the elevation graphic history.</summary>
        public void MakeTempFilesArchE(bool alone)
        {
            int count = GraphicUndoStack.PushElev();
            Myglobals.TempFileArchE = count;
            Myglobals.TempSelectedFileArchE = count;
            UnifiedUndoStack.Note(2);
            // The rebuild around a loaded story or elevation holds IWasLoaded at 0: no change.
            if (alone && IWasLoaded != 0)
                Myglobals.TheFileIsChanged = 1;
        }

        /// <summary>
        /// Saves the model to <paramref name="path"/> through the project writer, keeping the
        /// project's own file name.
        /// </summary>
        bool WriteModelSnapshot(string path)
        {
            string oldName = Myglobals.TheFileName;
            int oldChanged = Myglobals.TheFileIsChanged;
            string oldTitle = Text;
            try
            {
                Myglobals.TheFileName = path;
                SaveProjectFile(0);
                return theSaveIsDone == 1 && File.Exists(path);
            }
            catch (Exception ex)
            {
                Log("Undo snapshot could not be written: " + ex.Message, LogLevel.Warning);
                return false;
            }
            finally
            {
                // The snapshot is not the user's project: name, changed flag and title stay.
                Myglobals.TheFileName = oldName;
                Myglobals.TheFileIsChanged = oldChanged;
                StructuralModelStore.Instance.Model.Metadata.FileName = oldName;
                Text = oldTitle;
            }
        }

        /// <summary>Loads the model from a snapshot written by <see cref="WriteModelSnapshot"/>.</summary>
        bool ReadModelSnapshot(string path)
        {
            if (!File.Exists(path)) return false;
            string oldName = Myglobals.TheFileName;
            string oldTitle = Text;
            try
            {
                // hala 1 opens the named file without questions.
                OpenProjectFile(1, path);
                return true;
            }
            catch (Exception ex)
            {
                Log("Undo snapshot could not be read: " + ex.Message, LogLevel.Warning);
                return false;
            }
            finally
            {
                Myglobals.TheFileName = oldName;
                StructuralModelStore.Instance.Model.Metadata.FileName = oldName;
                Text = oldTitle;
            }
        }

        /// <summary>
        /// Undo: with the history kind "Model" the most recent step of the unified history is
        /// undone (model, plan graphics or elevation graphics, whichever came last); kinds 1 and 2
        /// step only the plan or the elevation graphics.
        /// </summary>
        public void UndoType()
        {
            // With a sheet tab in paper space the sheet's own history is stepped.
            var sheet = ActivePaperSheet();
            if (sheet != null) { sheet.UndoSheetChanges(); return; }
            int kind = UndoTypeCmb != null && UndoTypeCmb.SelectedIndex > 0 ? UndoTypeCmb.SelectedIndex : -1;
            if (kind < 0 && !UnifiedUndoStack.TryPopUndo(out kind)) return;
            if (!UnifiedUndoStack.DomainCanUndo(kind)) return;
            StepHistory(kind, -1);
        }

        /// <summary>Redo, the counterpart of <see cref="UndoType"/>.</summary>
        public void RedoType()
        {
            var sheet = ActivePaperSheet();
            if (sheet != null) { sheet.RedoSheetChanges(); return; }
            int kind = UndoTypeCmb != null && UndoTypeCmb.SelectedIndex > 0 ? UndoTypeCmb.SelectedIndex : -1;
            if (kind < 0 && !UnifiedUndoStack.TryPopRedo(out kind)) return;
            if (!UnifiedUndoStack.DomainCanRedo(kind)) return;
            StepHistory(kind, 1);
        }

        /// <summary>The sheet of the focused tab when it is in paper space, else null.</summary>
        static SheetEditorForm ActivePaperSheet()
        {
            var sheet = DocumentViewService.GetFocusedDocumentViewport()?.EmbeddedSheetEditor;
            return sheet != null && !sheet.IsDisposed && sheet.IsPaperSpace ? sheet : null;
        }

        void StepHistory(int kind, int step)
        {
            if (kind == 1)
            {
                int target = Myglobals.TempSelectedFileArch + step;
                if (!GraphicUndoStack.TryRestorePlan(target)) return;
                Myglobals.TempSelectedFileArch = target;
                SetIDValues();
            }
            else if (kind == 2)
            {
                int target = Myglobals.TempSelectedFileArchE + step;
                if (!GraphicUndoStack.TryRestoreElev(target)) return;
                Myglobals.TempSelectedFileArchE = target;
                SetIDValuesE();
            }
            else
            {
                int target = Myglobals.TempSelectedFile + step;
                if (target < 1 || target > Myglobals.TempFile) return;
                if (!ReadModelSnapshot(UndoSnapshotPath(target))) return;
                Myglobals.TempSelectedFile = target;
                SectionEditUndoTracker.OnSnapshotRestored(target);
            }
            Myglobals.TheFileIsChanged = 1;
            RenderForm.ScheduleDeferredGdiViewsRefreshOnly();
            try { RenderForm.RefreshAllOpenAfterModelChange(); } catch { }
        }

        /// <summary>
        /// Starts the undo history afresh for a new or opened project: the old steps are dropped
        /// and the current model and graphics become step 1 of each history.
        /// </summary>
        public void ResetUndoHistory()
        {
            for (int i = 1; i <= Myglobals.TempFile; i++)
            {
                try { File.Delete(UndoSnapshotPath(i)); } catch { }
            }
            Myglobals.TempFile = 0;
            Myglobals.TempSelectedFile = 0;
            Myglobals.TempFileArch = 0;
            Myglobals.TempSelectedFileArch = 0;
            Myglobals.TempFileArchE = 0;
            Myglobals.TempSelectedFileArchE = 0;
            GraphicUndoStack.ClearPlan();
            GraphicUndoStack.ClearElev();
            UnifiedUndoStack.Clear();
            MakeTempFiles(false);
            MakeTempFilesArch(false);
            MakeTempFilesArchE(false);
        }

        // ---- Graphic id lists ----

        /// <summary>Refreshes the id lists of the plan graphics (1-based ids of every object).</summary>
        public void SetIDValues()
        {
            ID = Enumerable.Range(1, Math.Max(0, LineObject.Count)).ToArray();
            ID1 = Enumerable.Range(1, Math.Max(0, CircleObject.Count)).ToArray();
            ID2 = Enumerable.Range(1, Math.Max(0, ArchObject.Count)).ToArray();
            ID3 = Enumerable.Range(1, Math.Max(0, EllipseObject.Count)).ToArray();
            ID5 = Enumerable.Range(1, Math.Max(0, RegionObject.Count)).ToArray();
            ID6 = Enumerable.Range(1, Math.Max(0, ArchEllipseObject.Count)).ToArray();
            GraphicMembershipIndex.NoteChanged();
        }

        /// <summary>Refreshes the id lists of the elevation graphics.</summary>
        public void SetIDValuesE()
        {
            IDE = Enumerable.Range(1, Math.Max(0, LineObjectE.Count)).ToArray();
            ID1E = Enumerable.Range(1, Math.Max(0, CircleObjectE.Count)).ToArray();
            ID2E = Enumerable.Range(1, Math.Max(0, ArchObjectE.Count)).ToArray();
            ID3E = Enumerable.Range(1, Math.Max(0, EllipseObjectE.Count)).ToArray();
            ID5E = Enumerable.Range(1, Math.Max(0, RegionObjectE.Count)).ToArray();
            ID6E = Enumerable.Range(1, Math.Max(0, ArchEllipseObjectE.Count)).ToArray();
            GraphicMembershipIndex.NoteChanged();
        }

        // ---- Selection ----

        /// <summary>
        /// Shows what is selected (joints, frames, shells) in the status strip and refreshes the
        /// property panel when it shows graphic properties.
        /// </summary>
        public void FillSellectedList()
        {
            int joints = 0, frames = 0, shells = 0;
            try
            {
                int nj = StructuralModelAnalysisBridge.GetJointCount();
                for (int i = 1; i <= nj; i++) if (StructuralModelAnalysisBridge.GetSelected(i) == 1) joints++;
                int nf = StructuralModelAnalysisBridge.GetFrameCount();
                for (int i = 1; i <= nf; i++) if (StructuralModelAnalysisBridge.GetFrameSelected(i) == 1) frames++;
                int ns = StructuralModelAnalysisBridge.GetShellCount();
                for (int i = 1; i <= ns; i++) if (StructuralModelAnalysisBridge.GetShellSelected(i) == 1) shells++;
            }
            catch { }
            if (anallyselbl2 == null) return;
            if (joints + frames + shells == 0)
            {
                anallyselbl2.Text = "";
                anallyselbl2.Visible = false;
                return;
            }
            var parts = new List<string>();
            if (joints > 0) parts.Add(joints + " Points");
            if (frames > 0) parts.Add(frames + " Frames");
            if (shells > 0) parts.Add(shells + " Shells");
            anallyselbl2.Text = string.Join(", ", parts) + " selected";
            anallyselbl2.Visible = true;
        }

        /// <summary>
        /// Selection command: 0 clears the selection of joints, frames, shells, cables, doors,
        /// windows, openings, railings and graphics; 1 selects every visible joint, frame and
        /// shell and every cable; 2 inverts the selection of joints, frames, shells and cables.
        /// </summary>
        public void SellectStructur(int what)
        {
            int nj = StructuralModelAnalysisBridge.GetJointCount();
            for (int i = 1; i <= nj; i++)
            {
                if (StructuralModelAnalysisBridge.GetVisible(i) != 0 && what != 0) continue;
                StructuralModelAnalysisBridge.SetSelected(i, NewSelection(what, StructuralModelAnalysisBridge.GetSelected(i)));
            }
            int nf = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= nf; i++)
            {
                if (StructuralModelAnalysisBridge.GetFrameVisible(i) != 0 && what != 0) continue;
                StructuralModelAnalysisBridge.SetFrameSelected(i, NewSelection(what, StructuralModelAnalysisBridge.GetFrameSelected(i)));
            }
            int ns = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= ns; i++)
            {
                if (StructuralModelAnalysisBridge.GetShellVisible(i) != 0 && what != 0) continue;
                StructuralModelAnalysisBridge.SetShellSelected(i, NewSelection(what, StructuralModelAnalysisBridge.GetShellSelected(i)));
            }
            int nc = CableStore.All().Count;
            for (int i = 1; i <= nc; i++)
                CableUi.SetSelected(i, NewSelection(what, CableUi.IsSelected(i) ? 1 : 0) == 1);
            if (what != 1) CableUi.Highlight = 0;
            if (what == 0)
            {
                ClearArchSelection();
                GraphicStore.ClearPlanSelection();
                GraphicStore.ClearElevSelection();
            }
            FillSellectedList();
            RefreshView();
        }

        static int NewSelection(int what, int current)
        {
            if (what == 1) return 1;
            if (what == 2) return current == 1 ? 0 : 1;
            return 0;
        }

        /// <summary>Selection command of the GL view's selection menu (see <see cref="SellectStructur"/>).</summary>
        public void RunStructuralSelectionCommand(int what)
        {
            SellectStructur(what);
            DocumentViewService.RefreshAuthoringViewsAfterGlSelection();
        }

        /// <summary>Unchecks the draw-tool toggles so no draw tool stays armed.</summary>
        public void UnCheckAll()
        {
            ActivateSelectTool();
        }

        // ---- Visibility ----

        /// <summary>Hides the selected joints, frames and shells and clears their selection.</summary>
        public void makeSelectedObjectInvisible()
        {
            ApplyVisibility((visible, selected) => selected == 1 ? 1 : visible, true);
        }

        /// <summary>Shows only the selected joints, frames and shells.</summary>
        public void showselectedonly()
        {
            ApplyVisibility((visible, selected) => selected == 1 ? 0 : 1, false);
        }

        /// <summary>Shows every joint, frame and shell again.</summary>
        public void showAllObjects()
        {
            ApplyVisibility((visible, selected) => 0, false);
        }

        /// <summary>Hidden objects become visible and visible ones hidden.</summary>
        public void invertVisibility()
        {
            ApplyVisibility((visible, selected) => visible == 0 ? 1 : 0, true);
        }

        /// <summary>The visible flags are 0 for shown, 1 for hidden.</summary>
        void ApplyVisibility(Func<int, int, int> rule, bool clearSelection)
        {
            int nj = StructuralModelAnalysisBridge.GetJointCount();
            for (int i = 1; i <= nj; i++)
            {
                StructuralModelAnalysisBridge.SetVisible(i, rule(StructuralModelAnalysisBridge.GetVisible(i), StructuralModelAnalysisBridge.GetSelected(i)));
                if (clearSelection) StructuralModelAnalysisBridge.SetSelected(i, 0);
            }
            int nf = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= nf; i++)
            {
                StructuralModelAnalysisBridge.SetFrameVisible(i, rule(StructuralModelAnalysisBridge.GetFrameVisible(i), StructuralModelAnalysisBridge.GetFrameSelected(i)));
                if (clearSelection) StructuralModelAnalysisBridge.SetFrameSelected(i, 0);
            }
            int ns = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= ns; i++)
            {
                StructuralModelAnalysisBridge.SetShellVisible(i, rule(StructuralModelAnalysisBridge.GetShellVisible(i), StructuralModelAnalysisBridge.GetShellSelected(i)));
                if (clearSelection) StructuralModelAnalysisBridge.SetShellSelected(i, 0);
            }
            FillSellectedList();
            DROWcls d = new DROWcls();
            d.Render2d();
            d.Render3d();
            d.Renderelev();
            try { RenderForm.RefreshAllOpenAfterVisibilityChange(); } catch { }
        }

        /// <summary>Re-numbers the graphic blocks after a delete so their ids stay contiguous.</summary>
        public void arrangeBlocks()
        {
            SetIDValues();
            SetIDValuesE();
        }

        /// <summary>
        /// Enables or disables the model-editing commands of the window (the workspace and the
        /// quick toolbar), e.g. while a batch job runs.
        /// </summary>
        public void EnableDisable(bool enable)
        {
            if (panelWorkspace != null) panelWorkspace.Enabled = enable;
            if (toolStripQuick != null) toolStripQuick.Enabled = enable;
        }
    }
}
