/*
 * Maps string keys from the Project Explorer display tree onto integer flags kept as static fields
 * on several model classes. Get reads a flag as a boolean and Set writes one, but neither redraws
 * anything. Apply then brings the model in line with the current flags: it rebuilds or clears the
 * joint plan, copies strip-type flags onto each strip, deselects elements of hidden types, saves
 * the options and redraws every view. Callers can therefore call Set for several keys and then
 * call Apply once. EnsureDiaphragmsVisibleAfterAssign is a separate path that switches the
 * diaphragm display on and pushes that one change to the explorer, open option forms and render
 * windows.
 */
using System;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using MIBEZO.ShearWallDesigner;

namespace MIBEZO
{
    /// <summary>
    /// Project Explorer "Display" subtree bridge. Every toggle below reads and writes the same static
    /// flags that <see cref="SetVeiwOptionsForm"/> and the ribbon Elements page already use, then
    /// refreshes the relevant renderer so every open window stays in sync.
    /// </summary>
    internal static class DisplayViewOptions
    {
        /// <summary>
        /// Keys are "category:item" strings. The "vis:" keys are backed by inverted NotInVeiw
        /// flags, where 0 means shown, so they test for 0. Most other keys test for exactly 1, so
        /// any other stored value reads as off. For example, NotInVeiwBeam = 1 makes
        /// Get("vis:beam") return false. A null, empty or unrecognised key returns false.
        /// </summary>
        public static bool Get(string key)
        {
            if (string.IsNullOrEmpty(key)) return false;
            switch (key)
            {
                case "vis:beam": return Myglobals.NotInVeiwBeam == 0;
                case "vis:column": return Myglobals.NotInVeiwColumn == 0;
                case "vis:brace": return Myglobals.NotInVeiwBrace == 0;
                case "vis:floor": return Myglobals.NotInVeiwFloor == 0;
                case "vis:wall": return Myglobals.NotInVeiwWall == 0;
                case "vis:footing": return Myglobals.NotInVeiwFooting == 0;
                case "vis:stair": return Myglobals.NotInVeiwST == 0;
                case "vis:archwall": return Myglobals.NotInVeiwAW == 0;
                case "vis:stripa": return Myglobals.NotInVeiwStripA == 0;
                case "vis:stripb": return Myglobals.NotInVeiwStripB == 0;
                case "vis:stripo": return Myglobals.NotInVeiwStripO == 0;
                case "joint:names": return Joint.UniqueNamesJshow == 1;
                case "joint:springs": return Joint.ShowSpring == 1;
                case "joint:mass": return Joint.ShowMass == 1;
                case "joint:axes": return Joint.Localaxis == 1;
                case "frame:names": return Frame.UniqueNamesFshow == 1;
                case "frame:sections": return Frame.SectionsShow == 1;
                case "frame:axes": return Frame.Localaxis == 1;
                case "frame:releases": return Frame.EndReleasesShow == 1;
                case "frame:material": return Frame.MaterialShow == 1;
                case "frame:springs": return Frame.SpringsShow == 1;
                case "frame:line": return Myglobals.VeiwBlueLine == 1;
                case "shell:names": return StructuralModelAnalysisBridge.GetShellUniqueNameShow() == 1;
                case "shell:sections": return StructuralModelAnalysisBridge.GetShellSectionsShow() == 1;
                case "shell:axes": return StructuralModelAnalysisBridge.GetShellLocalaxis() == 1;
                case "shell:material": return StructuralModelAnalysisBridge.GetShellMaterialShow() == 1;
                case "shell:mesh": return Myglobals.ShllAnalysisMeshVeiw == 1;
                case "shell:meshlabel": return Myglobals.ShllAnalysisMeshLabelVeiw == 1;
                case "shell:ribs": return Myglobals.SlabInternalRibs == 1;
                case "group:color": return Myglobals.ColorbyGroups == 1;
                case "group:select": return Groups.SelectByGroups == 1;
                case "jaez:select": return Jaez.SelectByJawaez == 1;
                case "jaez:names": return Jaez.UniqueNamesShow == 1;
                case "aamood:select": return Aamood.SelectByAamood == 1;
                case "aamood:names": return Aamood.UniqueNamesShow == 1;
                case "pier:select": return PierViewOptions.SelectByPiers == 1;
                case "pier:names": return PierViewOptions.UniqueNamesShow == 1;
                case "spec:joints": return Myglobals.ShowJoints == 1;
                case "spec:restraints": return Joint.DrawRestrainsandSprings == 1;
                case "spec:diaph": return Myglobals.ShowDiapram == 1;
                case "spec:stripname": return Myglobals.StripsName == 1;
                case "spec:stripwidth": return Myglobals.StripsWidth == 1;
                case "spec:jointplan": return Myglobals.DrawJointPlan == 1;
                case "spec:jointsec": return JointSEC.Show == 1;
                case "view:horizon": return Myglobals.ShowHorizon == 1;
                case "view:net": return Myglobals.ShowNet == 1;
                // Perspective and orthographic share View3dPerspective, so for any stored value
                // exactly one of the two keys reads true, and any nonzero value counts as
                // perspective.
                case "view:persp": return Myglobals.View3dPerspective != 0;
                case "view:ortho": return Myglobals.View3dPerspective == 0;
                case "extra:graphwin": return Myglobals.GraphicalWindow == 1;
                case "extra:hover3d": return Myglobals.HoverHighlight3d == 1;
                case "extra:hoverg": return Myglobals.HoverHighlightGraphic == 1;
            }
            return false;
        }

        /// <summary>
        /// Uses the same key strings as Get, with null, empty or unrecognised keys ignored.
        /// Show-style flags receive on1, and the inverted NotInVeiw flags receive off0.
        /// </summary>
        public static void Set(string key, bool on)
        {
            if (string.IsNullOrEmpty(key)) return;
            // on1 and off0 are always opposite. For on = true they are 1 and 0, so Set("vis:beam",
            // true) stores NotInVeiwBeam = 0, which Get then reports as visible.
            int on1 = on ? 1 : 0, off0 = on ? 0 : 1;
            switch (key)
            {
                case "vis:beam": Myglobals.NotInVeiwBeam = off0; break;
                case "vis:column": Myglobals.NotInVeiwColumn = off0; break;
                case "vis:brace": Myglobals.NotInVeiwBrace = off0; break;
                case "vis:floor": Myglobals.NotInVeiwFloor = off0; break;
                case "vis:wall": Myglobals.NotInVeiwWall = off0; break;
                case "vis:footing": Myglobals.NotInVeiwFooting = off0; break;
                case "vis:stair": Myglobals.NotInVeiwST = off0; break;
                case "vis:archwall": Myglobals.NotInVeiwAW = off0; break;
                case "vis:stripa": Myglobals.NotInVeiwStripA = off0; break;
                case "vis:stripb": Myglobals.NotInVeiwStripB = off0; break;
                case "vis:stripo": Myglobals.NotInVeiwStripO = off0; break;
                case "joint:names": Joint.UniqueNamesJshow = on1; break;
                case "joint:springs": Joint.ShowSpring = on1; break;
                case "joint:mass": Joint.ShowMass = on1; break;
                case "joint:axes": Joint.Localaxis = on1; break;
                case "frame:names": Frame.UniqueNamesFshow = on1; break;
                case "frame:sections": Frame.SectionsShow = on1; break;
                case "frame:axes": Frame.Localaxis = on1; break;
                case "frame:releases": Frame.EndReleasesShow = on1; break;
                case "frame:material": Frame.MaterialShow = on1; break;
                case "frame:springs": Frame.SpringsShow = on1; break;
                case "frame:line": Myglobals.VeiwBlueLine = on1; break;
                case "shell:names": StructuralModelAnalysisBridge.SetShellUniqueNameShow(on1); break;
                case "shell:sections": StructuralModelAnalysisBridge.SetShellSectionsShow(on1); break;
                case "shell:axes": StructuralModelAnalysisBridge.SetShellLocalaxis(on1); break;
                case "shell:material": StructuralModelAnalysisBridge.SetShellMaterialShow(on1); break;
                case "shell:mesh": Myglobals.ShllAnalysisMeshVeiw = on1; break;
                case "shell:meshlabel": Myglobals.ShllAnalysisMeshLabelVeiw = on1; break;
                case "shell:ribs": Myglobals.SlabInternalRibs = on1; break;
                case "group:color": Myglobals.ColorbyGroups = on1; break;
                case "group:select": Groups.SelectByGroups = on1; break;
                case "jaez:select": Jaez.SelectByJawaez = on1; break;
                case "jaez:names": Jaez.UniqueNamesShow = on1; break;
                case "aamood:select": Aamood.SelectByAamood = on1; break;
                case "aamood:names": Aamood.UniqueNamesShow = on1; break;
                case "pier:select": PierViewOptions.SelectByPiers = on1; break;
                case "pier:names": PierViewOptions.UniqueNamesShow = on1; break;
                case "spec:joints": Myglobals.ShowJoints = on1; break;
                case "spec:restraints": Joint.DrawRestrainsandSprings = on1; break;
                case "spec:diaph": Myglobals.ShowDiapram = on1; break;
                case "spec:stripname": Myglobals.StripsName = on1; break;
                case "spec:stripwidth": Myglobals.StripsWidth = on1; break;
                case "spec:jointplan": Myglobals.DrawJointPlan = on1; break;
                case "spec:jointsec": JointSEC.Show = on1; break;
                case "view:horizon": Myglobals.ShowHorizon = on1; break;
                case "view:net": Myglobals.ShowNet = on1; break;
                // These two keys act as a pair. Only a true value writes View3dPerspective;
                // passing false for either leaves the mode unchanged. Switching to orthographic
                // therefore needs Set("view:ortho", true), not Set("view:persp", false).
                case "view:persp": if (on) Myglobals.View3dPerspective = 1; break;
                case "view:ortho": if (on) Myglobals.View3dPerspective = 0; break;
                case "extra:graphwin": Myglobals.GraphicalWindow = on1; break;
                case "extra:hover3d": Myglobals.HoverHighlight3d = on1; break;
                case "extra:hoverg": Myglobals.HoverHighlightGraphic = on1; break;
            }
        }

        /// <summary>
        /// After assigning a solid floor to a diaphragm, make the diaphragm display visible
        /// so assigned floors actually show. Syncs the project explorer and open view-options forms.
        /// </summary>
        public static void EnsureDiaphragmsVisibleAfterAssign(int diaphragmIndex)
        {
            // An index of 0 or below, or a diaphragm display that already equals 1, returns
            // without doing anything. The sync work below therefore runs only when the flag is
            // actually being changed to 1.
            if (diaphragmIndex <= 0 || Myglobals.ShowDiapram == 1) return;
            Myglobals.ShowDiapram = 1;
            // The flag is already set before any sync step runs. Each step has its own empty
            // catch, so a failure in one (for example no main form being available) does not skip
            // the later ones.
            try
            {
                MainForm mf = MainForm.TryGetMainForm();
                if (mf != null) mf.SyncProjectExplorerDisplay();
            }
            catch { }
            try
            {
                // Walks every open form by index and updates only those that are
                // SetVeiwOptionsForm instances, so their diaphragm check matches the new flag.
                for (int i = 0; i < Application.OpenForms.Count; i++)
                {
                    SetVeiwOptionsForm vo = Application.OpenForms[i] as SetVeiwOptionsForm;
                    if (vo != null) vo.SyncDiaphragmExtentCheck();
                }
            }
            catch { }
            try
            {
                RenderForm.RefreshAllOpenSelectionDisplay();
            }
            catch { }
        }

        /// <summary>
        /// Works from the current flag values rather than from what changed, so calling it twice
        /// gives the same result. Order matters: model state is adjusted first, options are saved
        /// next, and the views are redrawn last so they draw from the adjusted state.
        /// </summary>
        public static void Apply()
        {
            // The main form is looked up once here because only the stair branch needs it, cast to
            // MainForm for its StairElement array.
            Form mf = MainForm.TryGetMainForm();
            if (Myglobals.DrawJointPlan == 1) AmsDraw.BeamsWithPlan(); else JointPlan.Number = 0;

            // Strips are indexed from 1 to Strip.Number. Types 1, 2 and 3 take Visible from the
            // matching strip flag, and any other type keeps its current Visible. Any strip whose
            // Visible ends up as 0 is also deselected. For example, with NotInVeiwStripA = 0,
            // every type-1 strip gets Visible 0 and Selected 0.
            for (int i = 1; i <= Strip.Number; i++)
            {
                int t = Strip.Type[i];
                if (t == 1) Strip.Visible[i] = Myglobals.NotInVeiwStripA;
                else if (t == 2) Strip.Visible[i] = Myglobals.NotInVeiwStripB;
                else if (t == 3) Strip.Visible[i] = Myglobals.NotInVeiwStripO;
                if (Strip.Visible[i] == 0) Strip.Selected[i] = 0;
            }

            // These record only that some frame or shell type is hidden, not that a selection
            // actually changed. Either one makes jointVisible run once at the end instead of once
            // per type.
            bool framesChanged = false, shellsChanged = false;
            // Each hidden frame type triggers a full scan that deselects frames of that type
            // without removing them. The type codes are 1 for beams, 2 for columns and 3 for
            // braces, the same codes the structural objects tree uses for its labels.
            if (Myglobals.NotInVeiwBeam == 1)
            {
                framesChanged = true;
                for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
                    if (StructuralModelAnalysisBridge.GetFrameType(i) == 1)
                        StructuralModelAnalysisBridge.SetFrameSelected(i, 0);
            }
            if (Myglobals.NotInVeiwColumn == 1)
            {
                framesChanged = true;
                for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
                    if (StructuralModelAnalysisBridge.GetFrameType(i) == 2)
                        StructuralModelAnalysisBridge.SetFrameSelected(i, 0);
            }
            if (Myglobals.NotInVeiwBrace == 1)
            {
                framesChanged = true;
                for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
                    if (StructuralModelAnalysisBridge.GetFrameType(i) == 3)
                        StructuralModelAnalysisBridge.SetFrameSelected(i, 0);
            }
            // Shell type codes here are 1 for floors, 2 for walls and 4 for footings. Shells of
            // any other type are never deselected by these branches.
            if (Myglobals.NotInVeiwFloor == 1)
            {
                shellsChanged = true;
                for (int i = 1; i <= StructuralModelAnalysisBridge.GetShellCount(); i++)
                    if (StructuralModelAnalysisBridge.GetShellType(i) == 1)
                        StructuralModelAnalysisBridge.SetShellSelected(i, 0);
            }
            if (Myglobals.NotInVeiwWall == 1)
            {
                shellsChanged = true;
                for (int i = 1; i <= StructuralModelAnalysisBridge.GetShellCount(); i++)
                    if (StructuralModelAnalysisBridge.GetShellType(i) == 2)
                        StructuralModelAnalysisBridge.SetShellSelected(i, 0);
            }
            if (Myglobals.NotInVeiwFooting == 1)
            {
                shellsChanged = true;
                for (int i = 1; i <= StructuralModelAnalysisBridge.GetShellCount(); i++)
                    if (StructuralModelAnalysisBridge.GetShellType(i) == 4)
                        StructuralModelAnalysisBridge.SetShellSelected(i, 0);
            }
            // Arch walls and stairs are deselected here but do not set framesChanged or
            // shellsChanged. Hiding only these types therefore does not rerun jointVisible.
            if (Myglobals.NotInVeiwAW == 1)
            {
                for (int i = 1; i <= ShellArch.Number; i++) ShellArchStoreAccess.EnsureShellArch(i).Selected = 0;
                for (int i = 1; i <= SurfaceArchWall.Number; i++) SurfaceArchWall.Selected[i] = 0;
            }
            if (Myglobals.NotInVeiwST == 1)
            {
                // Stair elements live on the MainForm instance, so they are cleared only when a
                // main form is found. Surface stairs are cleared either way.
                MainForm F = mf as MainForm;
                if (F != null) for (int i = 1; i <= Stair.Number; i++) F.StairElement[i].Selected = 0;
                for (int i = 1; i <= SurfaceStair.Number; i++) SurfaceStair.Selected[i] = 0;
            }

            if (framesChanged || shellsChanged) AmsDraw.jointVisible();
            Myglobals.SaveOptions();

            // Redraws the 2D, elevation and 3D views with a new DROWcls, then asks open render
            // windows to refresh. A failure in that last call is swallowed, so it cannot escape
            // Apply after the options have been saved.
            DROWcls du = new DROWcls();
            du.Render2d();
            du.Renderelev();
            du.Render3d();
            try
            {
                RenderForm.RefreshAllOpenAfterExtrudedViewChange();
            }
            catch { }
        }
    }
}
