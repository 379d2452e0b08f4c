/*
 * Builds the Assign > Transferred Loads submenu and the Transparency and Merge Wall Corners
 * submenus of View. Every transfer or delete goes through one wrapper, which runs the model change
 * and then sets the changed flag, rewrites the temp files and redraws, in that order. The view
 * submenus switch integer flags on Myglobals, where 1 means on. Each toggle item keeps its flag
 * getter in Tag, so the parent submenu can tick its items from the live flags each time it opens.
 */
using System;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Assign > Transferred Loads: the weight of architectural walls and the loads of stairs put
    /// on the frames under them, and the deletes of transferred loads; View > Transparency and
    /// View > Merge Wall Corners.
    /// </summary>
    public partial class MainForm
    {
        ToolStripMenuItem TransferredLoadsMenu()
        {
            // The first four commands pass an AmsDraw method as the change itself. Only the last
            // command needs a method of its own, because it has to check for a selection and walk
            // the frames first.
            return SubMenu("Transferred Loads", "الأحمال المنقولة", "Передаваемые нагрузки", MenuIconKind.LoadAssigns,
                Command("Wall Loads to Frames", "أحمال الجدران إلى الإطارات", "Нагрузки от стен на стержни", MenuIconKind.AssignArchWall,
                    () => ChangeTransferredLoads(AmsDraw.SendLoadsFromArchitecturalWallToFrames)),
                Command("Stair Loads to Frames", "أحمال الأدراج إلى الإطارات", "Нагрузки от лестниц на стержни", MenuIconKind.StairLoad,
                    () => ChangeTransferredLoads(AmsDraw.SendLoadsFromStairsToFrames)),
                Separator(),
                Command("Delete Transferred Joint Loads", "حذف أحمال العقد المنقولة", "Удалить передаваемые узловые нагрузки", MenuIconKind.JointLoad,
                    () => ChangeTransferredLoads(AmsDraw.DeleteAllLoadsFromNodes)),
                Command("Delete Transferred Frame Loads", "حذف أحمال الإطارات المنقولة", "Удалить передаваемые нагрузки на стержни", MenuIconKind.FrameLoad,
                    () => ChangeTransferredLoads(AmsDraw.DeleteAllLoadsFromFrames)),
                Command("Delete Transferred Loads of Selected Frames", "حذف الأحمال المنقولة للإطارات المحددة", "Удалить передаваемые нагрузки выбранных стержней", MenuIconKind.Delete,
                    DeleteTransferredLoadsOfSelectedFrames));
        }

        /// <summary>Runs a load transfer or delete over the model, then marks the change and redraws.</summary>
        void ChangeTransferredLoads(Action change)
        {
            // The change runs before the flag and the temp files are set, so MakeTempFiles writes
            // the model as it stands after the transfer or delete, and the redraw comes last.
            change();
            Myglobals.TheFileIsChanged = 1;
            MakeTempFiles(true);
            RefreshView();
        }

        /// <summary>Assign > Transferred Loads > Delete Transferred Loads of Selected Frames.</summary>
        void DeleteTransferredLoadsOfSelectedFrames()
        {
            // A value below 1 means no frame is selected. In that case nothing is changed or
            // marked, and only the message is shown.
            if (FirstSelectedFrame() < 1)
            {
                UiLang.MsgInfo("Select an element first.", "حدد عنصراً أولاً.", "Сначала выберите элемент.");
                return;
            }
            ChangeTransferredLoads(() =>
            {
                // Frames are numbered from 1 up to GetFrameCount inclusive. Each frame whose
                // selected flag is exactly 1 loses its transferred loads and is committed on its
                // own before the next frame is visited.
                for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
                {
                    if (StructuralModelAnalysisBridge.GetFrameSelected(i) != 1) continue;
                    AmsDraw.DeleteAllTransferredLoadsFromFrame(i);
                    StructuralModelMutationService.CommitFrame(i);
                }
            });
        }

        // ---- View toggles ----

        ToolStripMenuItem TransparencyMenu()
        {
            return ViewFlagsMenu("Transparency", "الشفافية", "Прозрачность", MenuIconKind.Transparency,
                ViewFlagToggle("Frames", "الإطارات", "Стержни", MenuIconKind.TransparencyFrames, () => Myglobals.TransparencyFrameObjects, v => Myglobals.TransparencyFrameObjects = v),
                ViewFlagToggle("Shells", "القشريات", "Оболочки", MenuIconKind.TransparencyShells, () => Myglobals.TransparencyShellObjects, v => Myglobals.TransparencyShellObjects = v),
                ViewFlagToggle("Architectural Walls", "الجدران المعمارية", "Архитектурные стены", MenuIconKind.TransparencyArchWall, () => Myglobals.TransparencyArchWallObjects, v => Myglobals.TransparencyArchWallObjects = v),
                ViewFlagToggle("Roofs", "الأسقف المائلة", "Кровли", MenuIconKind.TransparencyRoof, () => Myglobals.TransparencyRoofObjects, v => Myglobals.TransparencyRoofObjects = v),
                ViewFlagToggle("Stairs", "الأدراج", "Лестницы", MenuIconKind.TransparencyStairs, () => Myglobals.TransparencyStairObjects, v => Myglobals.TransparencyStairObjects = v));
        }

        ToolStripMenuItem WallCornersMenu()
        {
            return ViewFlagsMenu("Merge Wall Corners", "دمج زوايا الجدران", "Объединять углы стен", MenuIconKind.WallCornersPlan,
                ViewFlagToggle("Plan", "المسقط", "План", MenuIconKind.WallCornersPlan, () => Myglobals.MergeArchWallCorners, v => Myglobals.MergeArchWallCorners = v),
                ViewFlagToggle("3D", "ثلاثي الأبعاد", "3D", MenuIconKind.WallCorners3D, () => Myglobals.MergeArchWallCorners3D, v => Myglobals.MergeArchWallCorners3D = v));
        }

        /// <summary>A submenu of on/off view flags, ticked from the flags when it opens.</summary>
        ToolStripMenuItem ViewFlagsMenu(string en, string ar, string ru, MenuIconKind icon, params ToolStripItem[] toggles)
        {
            // Every item passed in must be a ToolStripMenuItem whose Tag holds a Func<int>,
            // because the opening handler casts both without a check. ViewFlagToggle builds its
            // items exactly that way.
            ToolStripMenuItem menu = SubMenu(en, ar, ru, icon, toggles);
            menu.DropDownOpening += (s, e) =>
            {
                // The ticks are set from the live flags each time the submenu opens, not kept in
                // step on click, so a flag changed by other code still shows correctly.
                foreach (ToolStripMenuItem i in menu.DropDownItems)
                    i.Checked = ((Func<int>)i.Tag)() == 1;
            };
            return menu;
        }

        ToolStripMenuItem ViewFlagToggle(string en, string ar, string ru, MenuIconKind icon, Func<int> get, Action<int> set)
        {
            // Any value other than 1 counts as off. A flag of 1 becomes 0, and a flag of 0, or of
            // any other number such as 2, becomes 1. The view then redraws with the new flag.
            ToolStripMenuItem item = Command(en, ar, ru, icon, () =>
            {
                set(get() == 1 ? 0 : 1);
                RefreshView();
            });
            // ViewFlagsMenu reads this getter from Tag when the submenu opens, which is how it
            // ticks the item.
            item.Tag = get;
            return item;
        }
    }
}
