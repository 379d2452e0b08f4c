using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Property dialogs opened from a right click on an element of the GL view.
    /// </summary>
    public partial class MainForm
    {
        /// <summary>Opens the door types with the type of door <paramref name="door"/> selected; false when there is no such door.</summary>
        public bool TryShowDoorTypeDialog(int door)
        {
            StructuralShellArchDoor d;
            if (!ArchOpeningStoreAccess.TryGetDoor(door, out d) || d == null) return false;
            using (var f = new ArchDoorTypesForm(d.DoorTypeIndex))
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
        /// joint, link, cable); false for kinds without one, which then get the context menu.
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
                    dialog = new RoofPropertiesForm(hit.Index);
                    break;
                case GlPick.Kind.Stair:
                    dialog = new StairElementPropertiesForm(hit.Index);
                    break;
                case GlPick.Kind.Joint:
                    // The joint dialog shows the selected joint.
                    SellectStructurQuiet();
                    StructuralModelAnalysisBridge.SetSelected(hit.Index, 1);
                    dialog = new JointInformationForm();
                    break;
                case GlPick.Kind.Link:
                    dialog = new LinkElementPropertiesForm(hit.Index);
                    break;
                case GlPick.Kind.Cable:
                    dialog = new CableElementPropertiesForm(hit.Index);
                    break;
            }
            if (dialog == null) return false;
            using (dialog)
                dialog.ShowDialog(this);
            FillSellectedList();
            RefreshView();
            return true;
        }
    }
}
