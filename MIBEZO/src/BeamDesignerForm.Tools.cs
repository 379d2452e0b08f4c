/*
 * Adds the bar commands to the beam designer: an Add Bar menu with one item per shape, hook,
 * split, merge and end-length edits on the selected bar groups, copy and paste of the whole
 * reinforcement through BeamDesignerRebarClipboard or a file, and saving or reopening the design
 * data beside the project. Each bar edit changes ReinforcementBar (the 1-based groups, counted by
 * ReinforcementBarNumber). It then rebuilds the drawn bars in ReinforcementBarD whose InGroup
 * points at that group, so the two arrays stay linked by index. Every edit ends in AfterBarEdit,
 * which marks the beam as changed and refreshes the views.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    public partial class BeamDesignerForm
    {
        #region Bar tools, reinforcement clipboard and design data file

        /// <summary>Where the selected bar is split (property-grid prompt).</summary>
        public sealed class BarSplitPoint { public double X { get; set; } }

        /// <summary>How much each end of the selected bars grows (negative shortens).</summary>
        public sealed class BarEndsChange { public double Change { get; set; } }

        /// <summary>Add Bar: one item per shape, with its icon.</summary>
        private ToolStripMenuItem AddBarMenu()
        {
            // Every caption comes from T, which picks the Arabic, Russian or English text by
            // Myglobals.TheLanguage.
            ToolStripMenuItem add = new ToolStripMenuItem(T("Add bar", "إضافة قضيب", "Добавить стержень"));
            foreach (BeamBarShapeId shape in Enum.GetValues(typeof(BeamBarShapeId)))
            {
                // One 48 by 24 icon is drawn per shape; the bitmap is handed to the menu item and
                // the Graphics object is disposed right after drawing.
                Bitmap icon = new Bitmap(48, 24);
                using (Graphics g = Graphics.FromImage(icon)) BeamBarShapeTemplates.DrawIcon(g, shape, new Rectangle(0, 0, 48, 24), false);
                // The lambda captures this per-iteration copy, so each item adds its own shape.
                // DisplayName gets true when the language is 1, the same value T treats as Arabic.
                BeamBarShapeId s = shape;
                add.DropDownItems.Add(BeamBarShapeTemplates.DisplayName(shape, Myglobals.TheLanguage == 1), icon, (o, e) => AddBar(s));
            }
            return add;
        }

        /// <summary>Edits of the selected bar groups (tool strip and the 3-D view's context menu).</summary>
        private ToolStripItem[] BarEditItems()
        {
            // Split, Lengthen and the hook items work on SelectedGroups and do nothing when no
            // group is selected; Merge needs at least two.
            return new ToolStripItem[]
            {
                new ToolStripMenuItem(T("Hooks at both ends", "خطافات في الطرفين", "Крюки на обоих концах"), null, (s, e) => SetHooks(true, true)),
                new ToolStripMenuItem(T("Hook at left end", "خطاف في الطرف الأيسر", "Крюк слева"), null, (s, e) => SetHooks(true, false)),
                new ToolStripMenuItem(T("Hook at right end", "خطاف في الطرف الأيمن", "Крюк справа"), null, (s, e) => SetHooks(false, true)),
                new ToolStripMenuItem(T("No hooks", "بدون خطافات", "Без крюков"), null, (s, e) => SetHooks(false, false)),
                new ToolStripMenuItem(T("Split bar...", "تقسيم القضيب...", "Разделить стержень..."), null, (s, e) => SplitSelectedBar()),
                new ToolStripMenuItem(T("Merge bars", "دمج القضبان", "Объединить стержни"), null, (s, e) => MergeSelectedBars()),
                new ToolStripMenuItem(T("Lengthen ends...", "تطويل الأطراف...", "Удлинить концы..."), null, (s, e) => AdjustSelectedBarEnds())
            };
        }

        /// <summary>Copy, paste, save and load the beam's reinforcement.</summary>
        private ToolStripItem[] RebarClipboardItems()
        {
            return new ToolStripItem[]
            {
                new ToolStripMenuItem(T("Copy reinforcement", "نسخ التسليح", "Копировать армирование"), null, (s, e) => CopyReinforcement()),
                new ToolStripMenuItem(T("Paste reinforcement", "لصق التسليح", "Вставить армирование"), null, (s, e) => PasteReinforcement()),
                new ToolStripMenuItem(T("Save reinforcement to file...", "حفظ التسليح في ملف...", "Сохранить армирование в файл..."), null, (s, e) => SaveReinforcementFile()),
                new ToolStripMenuItem(T("Load reinforcement from file...", "تحميل التسليح من ملف...", "Загрузить армирование из файла..."), null, (s, e) => LoadReinforcementFile())
            };
        }

        /// <summary>
        /// Indices of the selected bar groups, in ascending order; MergeSelectedBars relies on that
        /// order so its first index is the lower one.
        /// </summary>
        private List<int> SelectedGroups()
        {
            List<int> groups = new List<int>();
            for (int i = 1; i <= ReinforcementBarNumber; i++)
                if (ReinforcementBar[i] != null && ReinforcementBar[i].Selected == 1) groups.Add(i);
            return groups;
        }

        /// <summary>The drawn bars of the group follow its polyline, each keeping its own Y.</summary>
        private void SyncDrawnBars(int group)
        {
            // Only PointYR[1] of each drawn bar is read here, so it must hold the bar's lateral
            // position before the call; the rest of the polyline is replaced from the group.
            for (int i = 1; i <= ReinforcementBarNumberD; i++)
                if (ReinforcementBarD[i] != null && ReinforcementBarD[i].InGroup == group)
                    BeamBentBarGeometry.CopyPolylineToBarD(ReinforcementBar[group], ReinforcementBarD[i], ReinforcementBarD[i].PointYR[1]);
        }

        /// <summary>
        /// Shared tail of every bar edit: the form flag makes switching beam or closing offer to
        /// save, then MakeTempFiles and RefreshAfterEdit run in that order.
        /// </summary>
        private void AfterBarEdit()
        {
            TheFileIsChanged = 1;
            MakeTempFiles();
            RefreshAfterEdit();
        }

        /// <summary>
        /// BeamAddBentBarForm gives count, diameter, kind and the X range; the shape's points come
        /// from BeamBarShapeTemplates, rising from its layer to the opposite one.
        /// </summary>
        private void AddBar(BeamBarShapeId shape)
        {
            // Without a loaded beam there are no span covers or sizes to place a bar in.
            if (SelectedJaezForDesign < 1) return;
            using (BeamAddBentBarForm form = new BeamAddBentBarForm(this))
            {
                if (form.ShowDialog(this) != DialogResult.OK) return;
                // The chosen span is clamped to 1..Spans because it indexes the cover and size
                // arrays, e.g. 0 becomes 1 and 7 on a 5-span beam becomes 5.
                int sp = Math.Max(1, Math.Min(Spans, form.ResultInSpan));
                ReinforcementBars b = new ReinforcementBars { Kind = form.ResultKind, Number = form.ResultNumber, Diameter = form.ResultDiameter, Level = form.ResultLevel, InSpan = sp };
                // The rise is the Z distance between layer 2 and layer 1 of this span for this bar
                // diameter; the shape template uses it with a 45-degree angle and the hook length
                // for the diameter to bend the bar between layers.
                double rise = BeamBentBarGeometry.LayerZ(2, 1, SpanCoverTop[sp], SpanCoverBottom[sp], SpanHeight[sp], b.Diameter)
                    - BeamBentBarGeometry.LayerZ(1, 1, SpanCoverTop[sp], SpanCoverBottom[sp], SpanHeight[sp], b.Diameter);
                b.PointNumbers = BeamBarShapeTemplates.Build(shape, form.ResultX1, form.ResultX2, 0, form.ResultZ,
                    BeamBentBarGeometry.HookLengthM(b.Diameter), rise, 45, b.PointXR, b.PointYR, b.PointZR, b.Kind);
                // Part lengths are derived from the new points before the group is stored, since
                // saving copies PartLength to the model.
                BeamBentBarGeometry.FillPartLengths(b);
                ReinforcementBar[++ReinforcementBarNumber] = b;
                // The bars are spread over the clear width between the side covers.
                double half = SpanWidth[sp] / 2.0 - SpanCoverLeft[sp];
                for (int k = 0; k < b.Number; k++)
                {
                    ReinforcementBarsD d = new ReinforcementBarsD { InGroup = ReinforcementBarNumber };
                    // Bar k of n gets Y = -half + 2·half·k/(n-1), so the bars run evenly from one
                    // side cover to the other: with half 0.10 and 3 bars the Y values are -0.10, 0
                    // and 0.10. A single bar sits at 0, which also avoids dividing by n-1 = 0; a
                    // count of 0 adds no drawn bar.
                    BeamBentBarGeometry.CopyPolylineToBarD(b, d, b.Number == 1 ? 0 : -half + 2 * half * k / (b.Number - 1));
                    ReinforcementBarD[++ReinforcementBarNumberD] = d;
                }
            }
            // Reached only after the dialog was accepted, because the cancel path returns from
            // inside the using block.
            AfterBarEdit();
        }

        /// <summary>End hooks of the selected bar groups (BeamBentBarGeometry.SetEndHooks).</summary>
        private void SetHooks(bool left, bool right)
        {
            List<int> groups = SelectedGroups();
            if (groups.Count == 0) return;
            foreach (int g in groups)
            {
                // Every selected group gets the same end hooks and its drawn bars are rebuilt at
                // once, before the single refresh at the end.
                BeamBentBarGeometry.SetEndHooks(ReinforcementBar[g], left, right);
                SyncDrawnBars(g);
            }
            AfterBarEdit();
        }

        /// <summary>Splits the selected bar group at a point; the right piece becomes a new group.</summary>
        private void SplitSelectedBar()
        {
            List<int> groups = SelectedGroups();
            if (groups.Count == 0) return;
            // Only the first selected group is split, even when several are selected.
            int g = groups[0];
            double x1, x2;
            BeamBentBarGeometry.GetXRange(ReinforcementBar[g], out x1, out x2);
            // The prompt starts at the middle of the group's X range rounded to 3 decimals, e.g. a
            // bar from 0 to 4.5 proposes 2.25; the property grid edits at.X in place.
            BarSplitPoint at = new BarSplitPoint { X = Math.Round((x1 + x2) / 2.0, 3) };
            using (SectionPropertyGridForm form = new SectionPropertyGridForm(T("Split bar", "تقسيم القضيب", "Разделить стержень"), at))
                if (form.ShowDialog(this) != DialogResult.OK) return;
            ReinforcementBars left = new ReinforcementBars(), right = new ReinforcementBars();
            // The same X is passed as both cut points, so the two pieces meet there with no gap.
            // On false the group is left untouched and the beam is not marked as changed.
            if (!BeamBentBarGeometry.TrySplitLongitudinalAtX(ReinforcementBar[g], at.X, at.X, left, right))
            {
                UiLang.MsgInfo("The bar cannot be split there.", "لا يمكن تقسيم القضيب هنا.", "Стержень нельзя разделить здесь.");
                return;
            }
            // The left piece keeps the group's index, so its drawn bars need no renumbering; the
            // right piece is appended as a new group.
            ReinforcementBar[g] = left;
            ReinforcementBar[++ReinforcementBarNumber] = right;
            // The count is fixed before the loop so the copies appended below are not scanned
            // again. Each drawn bar of the group gets a twin in the new group with the same
            // lateral Y, so the right piece has as many bars, placed the same way.
            int drawn = ReinforcementBarNumberD;
            for (int i = 1; i <= drawn; i++)
                if (ReinforcementBarD[i] != null && ReinforcementBarD[i].InGroup == g)
                {
                    ReinforcementBarsD copy = new ReinforcementBarsD { InGroup = ReinforcementBarNumber };
                    copy.PointYR[1] = ReinforcementBarD[i].PointYR[1];
                    ReinforcementBarD[++ReinforcementBarNumberD] = copy;
                }
            // The twins hold only Y so far; the two syncs give the old drawn bars the left
            // polyline and the twins the right one.
            SyncDrawnBars(g);
            SyncDrawnBars(ReinforcementBarNumber);
            AfterBarEdit();
        }

        /// <summary>Merges the first two selected bar groups into the first one.</summary>
        private void MergeSelectedBars()
        {
            List<int> groups = SelectedGroups();
            if (groups.Count < 2) return;
            // SelectedGroups is ascending, so a < b and removing b below never shifts a's index.
            // Any further selected groups are ignored.
            int a = groups[0], b = groups[1];
            ReinforcementBars merged = new ReinforcementBars();
            if (!BeamBentBarGeometry.TryMergeLongitudinalPolylines(ReinforcementBar[a], ReinforcementBar[b], merged))
            {
                UiLang.MsgInfo("These bars cannot be merged.", "لا يمكن دمج هذه القضبان.", "Эти стержни нельзя объединить.");
                return;
            }
            ReinforcementBar[a] = merged;
            SyncDrawnBars(a);
            // Group b and its drawn bars go; the groups after it move down by one.
            for (int i = b; i < ReinforcementBarNumber; i++) ReinforcementBar[i] = ReinforcementBar[i + 1];
            ReinforcementBarNumber--;
            // Drawn bars are compacted in place with n as the write index: bars of group b are
            // dropped and bars of later groups get InGroup lowered by one, e.g. removing group 3
            // of 5 turns InGroup 4 and 5 into 3 and 4 while 1 and 2 keep theirs.
            int n = 0;
            for (int i = 1; i <= ReinforcementBarNumberD; i++)
            {
                ReinforcementBarsD d = ReinforcementBarD[i];
                if (d == null || d.InGroup == b) continue;
                if (d.InGroup > b) d.InGroup--;
                ReinforcementBarD[++n] = d;
            }
            ReinforcementBarNumberD = n;
            AfterBarEdit();
        }

        /// <summary>Lengthens (or shortens) both ends of the selected bar groups.</summary>
        private void AdjustSelectedBarEnds()
        {
            List<int> groups = SelectedGroups();
            if (groups.Count == 0) return;
            // The prompt starts at 0.1, which is applied to each end of every selected group.
            BarEndsChange change = new BarEndsChange { Change = 0.1 };
            using (SectionPropertyGridForm form = new SectionPropertyGridForm(T("Lengthen ends", "تطويل الأطراف", "Удлинить концы"), change))
                if (form.ShowDialog(this) != DialogResult.OK) return;
            foreach (int g in groups)
                if (BeamBentBarGeometry.AdjustEndsLength(ReinforcementBar[g], 1, change.Change)) SyncDrawnBars(g);
            AfterBarEdit();
        }

        /// <summary>
        /// Sum of the span lengths 1..Spans, stored with the copied reinforcement beside its span
        /// count and beam name.
        /// </summary>
        private double TotalLength()
        {
            double total = 0;
            for (int k = 1; k <= Spans; k++) total += BeamLength[k];
            return total;
        }

        private void CopyReinforcement()
        {
            if (SelectedJaezForDesign < 1) return;
            // The snapshot bytes go on the clipboard together with the span count that a later
            // paste checks.
            BeamDesignerRebarClipboard.Set(Snapshot(), Spans, TotalLength(), SelectedBeamDisplayName);
        }

        /// <summary>Puts the copied reinforcement on this beam; the beam stays this one.</summary>
        private void PasteReinforcement()
        {
            byte[] snap;
            int spans;
            double length;
            string name;
            if (SelectedJaezForDesign < 1) return;
            if (!BeamDesignerRebarClipboard.TryGet(out snap, out spans, out length, out name))
            {
                UiLang.MsgInfo("No reinforcement has been copied.", "لم يتم نسخ أي تسليح.", "Армирование не скопировано.");
                return;
            }
            // Only the span count must match; the copied total length and beam name are not
            // compared, so a paste onto a beam with other span lengths is accepted.
            if (spans != Spans)
            {
                UiLang.MsgInfo("The copied reinforcement has another number of spans.", "التسليح المنسوخ لعدد آخر من الفتحات.", "Скопированное армирование для другого числа пролётов.");
                return;
            }
            // The beam index is kept across Restore and written back, so whatever index the
            // snapshot carries, the pasted data stays on the beam open here and later saves go to
            // it.
            int ji = SelectedJaezForDesign;
            Restore(snap);
            SelectedJaezForDesign = ji;
            AfterBarEdit();
        }

        private void SaveReinforcementFile()
        {
            if (SelectedJaezForDesign < 1) return;
            // The license check comes before the file dialog, so a blocked user is never asked for
            // a file name.
            if (!License.CanSaveOrExport()) { License.ShowSaveBlocked(this); return; }
            using (SaveFileDialog dlg = new SaveFileDialog { Filter = BeamDesignerRebarClipboard.FileFilter })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                BeamDesignerRebarClipboard.SaveToFile(dlg.FileName, Snapshot(), Spans, TotalLength(), SelectedBeamDisplayName);
            }
        }

        /// <summary>A saved reinforcement file is put on the clipboard and pasted on this beam.</summary>
        private void LoadReinforcementFile()
        {
            if (SelectedJaezForDesign < 1) return;
            using (OpenFileDialog dlg = new OpenFileDialog { Filter = BeamDesignerRebarClipboard.FileFilter })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                byte[] snap;
                int spans;
                double length;
                string name;
                if (!BeamDesignerRebarClipboard.TryLoadFromFile(dlg.FileName, out snap, out spans, out length, out name))
                {
                    UiLang.MsgInfo("This is not a beam reinforcement file.", "هذا ليس ملف تسليح جائز.", "Это не файл армирования балки.");
                    return;
                }
                // A valid file first replaces the clipboard contents, so the paste below goes
                // through the same span-count check as a copied one and the file's data stays
                // available for later pastes.
                BeamDesignerRebarClipboard.Set(snap, spans, length, name);
            }
            PasteReinforcement();
        }

        /// <summary>
        /// Writes the beams' design data beside the project file (AmsDraw.SaveJawaezFile); a
        /// project without a file is saved first.
        /// </summary>
        private void SaveDesignData()
        {
            if (!License.CanSaveOrExport()) { License.ShowSaveBlocked(this); return; }
            // Pending edits of the open beam are written to the model first so the saved design
            // data includes them.
            FlushDirtyChangesSilent();
            // A project with no file name is saved first; if it still has none afterwards, nothing
            // is written.
            if (string.IsNullOrEmpty(Myglobals.TheFileName) && Main != null) Main.SaveReal(0);
            if (string.IsNullOrEmpty(Myglobals.TheFileName)) return;
            AmsDraw.SaveJawaezFile();
        }

        /// <summary>Reads the beams' design data file beside the project (AmsDraw.OpenJawaezFile).</summary>
        private void OpenDesignData()
        {
            // Needs a project file name and lets the user save or discard pending edits;
            // cancelling that prompt stops the open.
            if (string.IsNullOrEmpty(Myglobals.TheFileName) || !PromptAndFlushDirtyChanges()) return;
            AmsDraw.OpenJawaezFile();
            // The current beam is reloaded from the model so the working arrays and views show the
            // data just read.
            LoadJaez(SelectedJaezForDesign);
        }

        #endregion
    }
}
