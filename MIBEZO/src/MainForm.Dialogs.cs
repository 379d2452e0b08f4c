using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Classes.PlanView;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Property dialogs opened from a right click on an element of the GL view, and the plan
    /// underlay windows with the plan clicks that place and scale an underlay.
    /// </summary>
    public partial class MainForm
    {
        /// <summary>
        /// Opens the door type pick with the type of door <paramref name="door"/> selected; Apply
        /// gives the chosen type to that door and the selected doors. False when there is no such door.
        /// </summary>
        public bool TryShowDoorTypeDialog(int door)
        {
            StructuralShellArchDoor d;
            if (!ArchOpeningStoreAccess.TryGetDoor(door, out d) || d == null) return false;
            using (var f = new ArchDoorTypePickForm(door))
            {
                if (f.ShowDialog(this) == DialogResult.OK)
                    RefreshView();
            }
            return true;
        }

        /// <summary>
        /// Window types have no dialog of their own yet, so the click is left to the view's
        /// context menu (false).
        /// </summary>
        public bool TryShowWindowTypeDialog(int window)
        {
            return false;
        }

        /// <summary>
        /// Railing types have no dialog of their own yet, so the click is left to the view's
        /// context menu (false).
        /// </summary>
        public bool TryShowRailingTypeDialog(int railing)
        {
            return false;
        }

        /// <summary>
        /// Opens the property dialog of the element under the pointer (arch wall, roof, stair,
        /// joint, link, cable, frame); false for kinds without one, which then get the context menu.
        /// </summary>
        public bool TryOpenGlHitElementProperties(GlPick.Hit hit)
        {
            if (hit.Index < 1) return false;
            Form dialog = null;
            switch (hit.Kind)
            {
                case GlPick.Kind.ArchWall:
                    dialog = new ArchWallPropertiesForm(hit.Index);
                    break;
                case GlPick.Kind.Roof:
                    // The roof dialog edits the selected roofs (the edges of a single one), so the
                    // roof under the pointer becomes the selection.
                    GlSelection.ApplyHit(hit, false);
                    dialog = new RoofEdgeEditForm(hit.Index);
                    break;
                case GlPick.Kind.Stair:
                    dialog = new StairElementPropertiesForm(hit.Index);
                    break;
                case GlPick.Kind.Joint:
                    // The joint dialog shows the selected joint.
                    SellectStructurQuiet();
                    StructuralModelAnalysisBridge.SetSelected(hit.Index, 1);
                    Joint.SelectedforProp = hit.Index;
                    dialog = new JointInformationForm();
                    break;
                case GlPick.Kind.Link:
                    dialog = new LinkElementPropertiesForm(hit.Index);
                    break;
                case GlPick.Kind.Cable:
                    dialog = new CableElementPropertiesForm(hit.Index);
                    break;
                case GlPick.Kind.Frame:
                    dialog = new SectionPropertyGridForm(UiLang.T("Frame Geometry", "هندسة الإطار", "Геометрия стержня"), new FrameGeometryPropertyModel(hit.Index));
                    break;
            }
            if (dialog == null) return false;
            using (dialog)
                dialog.ShowDialog(this);
            FillSellectedList();
            RefreshView();
            return true;
        }

        // ---- Plan underlay ----

        /// <summary>
        /// View > Plan Underlay: the images of the shown story. An added image then follows the
        /// pointer until a click drops it; calibration then takes two clicks on the plan.
        /// </summary>
        void ShowPlanUnderlayImages()
        {
            using (var f = new PlanUnderlayForm())
            {
                DialogResult r = f.ShowDialog(this);
                if (r == DialogResult.Yes || r == DialogResult.Retry) LeaveDrawTools();
                if (r == DialogResult.Yes) PlanUnderlayPlace.Begin(f.PlaceImageId);
                else if (r == DialogResult.Retry) PlanUnderlayCalibrator.Arm(f.CalibrateImageId, f.KnownLengthMetres, f.Straighten);
                if (f.Changed) CommitPlanUnderlayFromPropertyGrid();
            }
        }

        /// <summary>The selected underlay, else the topmost one of the shown story; null when there is none.</summary>
        string CurrentPlanUnderlayId()
        {
            if (PlanUnderlayStore.Find(PlanUnderlayStore.SelectedId) != null) return PlanUnderlayStore.SelectedId;
            var list = new List<PlanUnderlayImage>();
            PlanUnderlayStore.ForStory(Myglobals.SelectedStory, list);
            if (list.Count > 0) return list[list.Count - 1].Id;
            UiLang.MsgInfo("Add a plan underlay first.", "أضف خلفية للمسقط أولاً.", "Сначала добавьте подложку плана.");
            return null;
        }

        /// <summary>View > Plan Underlay Properties: OK stores the entered size, position and opacity.</summary>
        void ShowPlanUnderlayProperties()
        {
            string id = CurrentPlanUnderlayId();
            if (id == null) return;
            using (var f = new PlanUnderlayPropertiesForm(id))
            {
                if (f.ShowDialog(this) == DialogResult.OK && f.Changed) CommitPlanUnderlayFromPropertyGrid();
            }
        }

        /// <summary>View > Plan Underlay Property Window: a modeless grid; Apply stores the edits.</summary>
        void ShowPlanUnderlayPropertyWindow()
        {
            string id = CurrentPlanUnderlayId();
            if (id == null) return;
            ShowOwnedModelessForm("PlanUnderlayPropertyWindow", () => new PlanUnderlayPropertyWindow(this, id), null);
        }

        /// <summary>
        /// View > Plan Underlay Scale from Two Points: two clicks on the plan, then the real
        /// distance between them is asked for.
        /// </summary>
        void ArmPlanUnderlayScale()
        {
            string id = CurrentPlanUnderlayId();
            if (id == null) return;
            LeaveDrawTools();
            PlanUnderlayCalibrator.Arm(id, 0, false);
        }

        /// <summary>
        /// A left click on the plan while an underlay is placed or calibrated: placing, the click
        /// drops the image; calibrating, it takes a point, and after the second one without a known
        /// length the distance dialog asks for the real distance. False when neither runs.
        /// </summary>
        bool PlanUnderlayMouseDown(MouseEventArgs e)
        {
            if (PlanUnderlayPlace.Active)
            {
                if (!PlanUnderlayPlace.CanCommit()) return true;
                PlanUnderlayPlace.Move(e.X, e.Y);
                PlanUnderlayPlace.Commit();
                CommitPlanUnderlayFromPropertyGrid();
                return true;
            }
            if (!PlanUnderlayCalibrator.Active) return false;
            bool applied;
            if (PlanUnderlayCalibrator.AcceptSecondOrStoreFirst(GraphicCurveMath.PlanToWorldX(e.X), GraphicCurveMath.PlanToWorldY(e.Y), out applied)
                && !applied && PlanUnderlayCalibrator.KnownMetres <= 1e-9)
            {
                double dx = PlanUnderlayCalibrator.X2 - PlanUnderlayCalibrator.X1, dy = PlanUnderlayCalibrator.Y2 - PlanUnderlayCalibrator.Y1;
                using (var f = new PlanUnderlayDistanceForm(Math.Sqrt(dx * dx + dy * dy)))
                {
                    applied = f.ShowDialog(this) == DialogResult.OK && PlanUnderlayStore.TryCalibrate(PlanUnderlayCalibrator.ImageId,
                        PlanUnderlayCalibrator.X1, PlanUnderlayCalibrator.Y1, PlanUnderlayCalibrator.X2, PlanUnderlayCalibrator.Y2, f.Metres, false);
                }
            }
            if (applied) CommitPlanUnderlayFromPropertyGrid();
            DocumentView_RefreshPlanOverlay();
            return true;
        }
    }
}
