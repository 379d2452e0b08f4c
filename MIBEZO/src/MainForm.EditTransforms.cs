using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Classes.ViewHosting;

namespace MIBEZO
{
    /// <summary>
    /// Edit > Rotate, Mirror, Scale, Replicate, Save Block and Insert Block: the numbers are typed
    /// in the property-grid prompt, then the tool is armed and the points the routine takes are
    /// clicked on the plan (AmsDraw's plan routines) or on an elevation (its E routines).
    /// </summary>
    public partial class MainForm
    {
        /// <summary>What Edit > Rotate asks for: the angle in degrees (counterclockwise), the copies and whether the original moves.</summary>
        public sealed class RotateDraft
        {
            public double Angle { get; set; } = 90;
            public int Copies { get; set; } = 1;
            public bool DeleteOriginal { get; set; } = true;
        }

        /// <summary>What Edit > Mirror asks for: whether the original is mirrored (true) or kept beside its mirror image.</summary>
        public sealed class MirrorDraft
        {
            public bool DeleteOriginal { get; set; } = true;
        }

        /// <summary>What Edit > Scale asks for: the factor about the clicked point.</summary>
        public sealed class ScaleDraft
        {
            public double Factor { get; set; } = 2;
        }

        /// <summary>What Edit > Replicate asks for: the copies, the step between them and whether the original moves.</summary>
        public sealed class ReplicateDraft
        {
            public int Copies { get; set; } = 1;
            public double Dx { get; set; }
            public double Dy { get; set; }
            public double Dz { get; set; }
            public bool DeleteOriginal { get; set; }
        }

        /// <summary>What Edit > Save Block asks for: the block's name.</summary>
        public class BlockDraft
        {
            public string Name { get; set; } = "Block1";
        }

        /// <summary>What Edit > Insert Block asks for: the block's name (one Save Block wrote) and whether the new elements form a group.</summary>
        public sealed class InsertBlockDraft
        {
            [TypeConverter(typeof(SavedBlockNameConverter))]
            public string Name { get; set; } = SavedBlockNameConverter.Names().FirstOrDefault();
            public bool GroupElements { get; set; }
        }

        /// <summary>The blocks Save Block wrote: the names of the .abf files of the Blocks folder.</summary>
        public sealed class SavedBlockNameConverter : StringConverter
        {
            public static string[] Names()
            {
                string dir = Myglobals.theApplicationData + "/Blocks";
                return Directory.Exists(dir) ? Directory.GetFiles(dir, "*.abf").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToArray() : new string[0];
            }

            public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }

            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }

            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                return new StandardValuesCollection(Names());
            }
        }

        enum EditTransformTool { None, Rotate, Mirror, Scale, SaveBlock, InsertBlock }

        EditTransformTool editTransformTool;
        object editTransformDraft;
        bool editTransformHasFirst;
        double editTransformX, editTransformY, editTransformZ;

        void RotateCommand() { ArmEditTransform(EditTransformTool.Rotate, new RotateDraft(), UiLang.T("Rotate", "تدوير", "Повернуть")); }
        void MirrorCommand() { ArmEditTransform(EditTransformTool.Mirror, new MirrorDraft(), UiLang.T("Mirror", "عكس", "Зеркально")); }
        void ScaleCommand() { ArmEditTransform(EditTransformTool.Scale, new ScaleDraft(), UiLang.T("Scale", "تحجيم", "Масштаб")); }
        void SaveBlockCommand() { ArmEditTransform(EditTransformTool.SaveBlock, new BlockDraft(), UiLang.T("Save Block", "حفظ كتلة", "Сохранить блок")); }
        void InsertBlockCommand()
        {
            var d = new InsertBlockDraft();
            if (d.Name == null)
            {
                MessageBox.Show(this, UiLang.T("No block has been saved yet (Edit > Save Block).", "لم تحفظ أي كتلة بعد (تحرير > حفظ كتلة).", "Ещё не сохранено ни одного блока (Правка > Сохранить блок)."), Text);
                return;
            }
            ArmEditTransform(EditTransformTool.InsertBlock, d, UiLang.T("Insert Block", "إدراج كتلة", "Вставить блок"));
        }

        /// <summary>
        /// Edit > Replicate: the selection is moved or copied at once by the typed step, on the
        /// elevation when an elevation is the active view, otherwise on the plan.
        /// </summary>
        void ReplicateCommand()
        {
            var d = new ReplicateDraft();
            if (!AskEditTransform(d, UiLang.T("Replicate", "تكرار", "Размножить"))) return;
            LeaveDrawTools();
            if (DocumentViewService.IsActiveElevView())
                AmsDraw.MoveElementE(d.Copies, d.Dx, d.Dy, d.Dz, d.DeleteOriginal ? 1 : 0);
            else
                AmsDraw.MoveElement(d.Copies, d.Dx, d.Dy, d.DeleteOriginal ? 1 : 0);
            FinishEditTransform();
        }

        bool AskEditTransform(object draft, string title)
        {
            using (var form = new SectionPropertyGridForm(title, draft))
                return form.ShowDialog(this) == DialogResult.OK;
        }

        /// <summary>The prompt answered, the tool is armed with its mode flag; the clicks on the view follow.</summary>
        void ArmEditTransform(EditTransformTool tool, object draft, string title)
        {
            if (!AskEditTransform(draft, title)) return;
            LeaveDrawTools();
            GlElementMove.ResetPointPicking();
            Myglobals.MoveElements = 0;
            editTransformTool = tool;
            editTransformDraft = draft;
            Myglobals.RotateElements = tool == EditTransformTool.Rotate ? 1 : 0;
            Myglobals.MirrorElements = tool == EditTransformTool.Mirror ? 1 : 0;
            Myglobals.ScaleElements = tool == EditTransformTool.Scale ? 1 : 0;
        }

        /// <summary>Leaves the armed edit tool (every tool change does).</summary>
        void ClearEditTransform()
        {
            if (editTransformTool != EditTransformTool.None)
            {
                BlankEditTransformOverlay(false)?.Invalidate();
                BlankEditTransformOverlay(true)?.Invalidate();
            }
            editTransformTool = EditTransformTool.None;
            editTransformHasFirst = false;
            Myglobals.RotateElements = 0;
            Myglobals.MirrorElements = 0;
            Myglobals.ScaleElements = 0;
        }

        /// <summary>The mode ends as the move tool's does: selection, views redrawn; the project is marked changed.</summary>
        void FinishEditTransform()
        {
            Myglobals.TheFileIsChanged = 1;
            ActivateSelectTool();
            FillSellectedList();
            RefreshView();
        }

        /// <summary>
        /// While an edit tool is armed, the overlay of the view under the pointer shows the
        /// selection as the click there would leave it (the routines' preview draws); false when
        /// none is armed.
        /// </summary>
        bool EditTransformHover(double x, double y, double z, bool elevation)
        {
            if (editTransformTool == EditTransformTool.None) return false;
            PictureBox box = BlankEditTransformOverlay(elevation);
            if (box == null) return true;
            switch (editTransformTool)
            {
                case EditTransformTool.Rotate:
                    double angle = ((RotateDraft)editTransformDraft).Angle;
                    if (elevation) AmsDraw.RotateElementDrawE(x, y, z, angle);
                    else AmsDraw.RotateElementDraw(x, y, angle);
                    break;
                case EditTransformTool.Mirror:
                    if (!editTransformHasFirst) break;
                    if (elevation) AmsDraw.MirrorElementDrawE(editTransformX, editTransformY, editTransformZ, x, y, z);
                    else AmsDraw.MirrorElementDraw(editTransformX, editTransformY, x, y);
                    break;
                case EditTransformTool.Scale:
                    double factor = ((ScaleDraft)editTransformDraft).Factor;
                    if (elevation) AmsDraw.ScaleElementDrawE(x, y, z, factor);
                    else AmsDraw.ScaleElementDraw(x, y, factor);
                    break;
            }
            box.Invalidate();
            return true;
        }

        /// <summary>Gives the plan's (or elevation's) overlay a clear image for the preview draws; null without a view.</summary>
        PictureBox BlankEditTransformOverlay(bool elevation)
        {
            PictureBox box = elevation ? ViewRenderTargets.ElevOverlayOr(this) : ViewRenderTargets.PlanOverlayOr(this);
            if (box == null) return null;
            Image old = box.Image;
            box.Image = new Bitmap(System.Math.Max(2, box.ClientSize.Width), System.Math.Max(2, box.ClientSize.Height));
            old?.Dispose();
            return box;
        }

        /// <summary>A plan click of the armed edit tool at the world point; false when none is armed.</summary>
        bool EditTransformPlanClick(double x, double y, double z)
        {
            return EditTransformClick(x, y, z, false);
        }

        /// <summary>A left click on an elevation at screen (sx, sy); false when no edit tool is armed.</summary>
        bool EditTransformElevClick(int sx, int sy)
        {
            if (editTransformTool == EditTransformTool.None) return false;
            AmsDraw.getRealFromElevationPoint(sx, sy);
            return EditTransformClick(AmsDraw.Xdouble, AmsDraw.Ydouble, AmsDraw.Zdouble, true);
        }

        /// <summary>The pointer over an elevation at screen (sx, sy) while an edit tool is armed: its preview.</summary>
        void EditTransformElevHover(int sx, int sy)
        {
            if (editTransformTool == EditTransformTool.None) return;
            AmsDraw.getRealFromElevationPoint(sx, sy);
            EditTransformHover(AmsDraw.Xdouble, AmsDraw.Ydouble, AmsDraw.Zdouble, true);
        }

        bool EditTransformClick(double x, double y, double z, bool elevation)
        {
            switch (editTransformTool)
            {
                case EditTransformTool.None:
                    return false;
                case EditTransformTool.Rotate:
                    var r = (RotateDraft)editTransformDraft;
                    if (elevation) AmsDraw.RotateElementE(r.Copies, x, y, z, r.Angle, r.DeleteOriginal ? 1 : 0);
                    else AmsDraw.RotateElement(r.Copies, x, y, r.Angle, r.DeleteOriginal ? 1 : 0);
                    break;
                case EditTransformTool.Mirror:
                    // The mirror line is two points: the first click keeps its point.
                    if (!editTransformHasFirst)
                    {
                        editTransformHasFirst = true;
                        editTransformX = x;
                        editTransformY = y;
                        editTransformZ = z;
                        return true;
                    }
                    int del = ((MirrorDraft)editTransformDraft).DeleteOriginal ? 1 : 0;
                    if (elevation) AmsDraw.MirrorElementE(editTransformX, editTransformY, editTransformZ, x, y, z, del);
                    else AmsDraw.MirrorElement(editTransformX, editTransformY, x, y, del);
                    break;
                case EditTransformTool.Scale:
                    double factor = ((ScaleDraft)editTransformDraft).Factor;
                    if (elevation) AmsDraw.ScaleElementE(x, y, z, factor);
                    else AmsDraw.ScaleElement(x, y, factor);
                    break;
                case EditTransformTool.SaveBlock:
                    Directory.CreateDirectory(Myglobals.theApplicationData + "/Blocks");
                    ElementsBlocks.SaveBlock1(1, x, y, z, ((BlockDraft)editTransformDraft).Name);
                    break;
                case EditTransformTool.InsertBlock:
                    var b = (InsertBlockDraft)editTransformDraft;
                    Myglobals.Groupelements = b.GroupElements ? 1 : 0;
                    // Save Block wrote "<name>.abf"; PasteBlock1 takes the name with its extension.
                    ElementsBlocks.PasteBlock1(0, x, y, z, b.Name + ".abf");
                    break;
            }
            FinishEditTransform();
            return true;
        }
    }
}
