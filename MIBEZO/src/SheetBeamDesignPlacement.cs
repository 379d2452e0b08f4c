/*
 * Adds beam-design viewports to drawing sheets, either one viewport on a given or default sheet or
 * one new sheet per beam index. CreateViewport builds a viewport with the beam shop-drawing parts
 * switched on, and both placement paths then lay it out, add it to the sheet and raise the store's
 * change notification. Placement also marks the file as changed and drops cached geometry so the
 * new viewport is collected fresh.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>Helpers to add a beam-design viewport to a sheet (single or one sheet per beam).</summary>
    public static class SheetBeamDesignPlacement
    {
        /// <summary>
        /// Every viewport created here starts with this scale denominator, whatever the beam.
        /// </summary>
        public const double DefaultScaleDenominator = 50.0;

        /// <summary>
        /// The index is clamped to at least 1, so 0 or a negative value yields a viewport for index
        /// 1. A blank or null title becomes the default title, built from a throwaway viewport that
        /// carries only the kind and the clamped index. A non-blank title is trimmed. Model layers
        /// and grids start hidden, and every beam sheet part starts shown.
        /// </summary>
        public static SheetViewport CreateViewport(int jaezIndex, string title = null)
        {
            return new SheetViewport {
                Kind = SheetViewportKind.BeamDesign,
                JaezIndex = Math.Max(1, jaezIndex),
                ScaleDenominator = DefaultScaleDenominator,
                Title = string.IsNullOrWhiteSpace(title)
                    ? SheetViewGeometry.DefaultTitle(new SheetViewport {
                        Kind = SheetViewportKind.BeamDesign,
                        JaezIndex = Math.Max(1, jaezIndex)
                    })
                    : title.Trim(),
                ShowTitle = true,
                ShowScale = true,
                ShowCrop = true,
                ShowSolid = false,
                ShowGraphics = false,
                ShowStructural = false,
                ShowGrids = false,
                BeamShowElevation = true,
                BeamShowSections = true,
                BeamShowBarSchedule = true,
                BeamShowStirrupSchedule = true,
                BeamShowTitleBlock = true,
                BeamShowNotes = true,
                BeamShowQuantities = true
            };
        }

        public static Guid PlaceOnSheet(int jaezIndex, DrawingSheet sheet, bool openDocument)
        {
            // An index below 1 returns Guid.Empty before any sheet is created or changed.
            if (jaezIndex < 1) return Guid.Empty;
            if (sheet == null) sheet = DrawingSheetStore.EnsureAtLeastOne();
            var vp = CreateViewport(jaezIndex);
            // Layout runs while the viewport is not yet in sheet.Viewports; it is added on the
            // next line.
            SheetEditorForm.LayoutNewViewportPublic(sheet, vp);
            sheet.Viewports.Add(vp);
            DrawingSheetStore.RaiseChanged();
            Myglobals.TheFileIsChanged = 1;
            // Only this viewport's cache entry is dropped; other viewports keep their geometry.
            SheetViewGeomCache.InvalidateViewport(vp.Id);
            if (openDocument) {
                // A failure while opening the document is swallowed, so the sheet id is still
                // returned after a successful placement.
                try {
                    MainForm mf = FindMainForm();
                    mf?.OpenSheetDocument(sheet.Id);
                } catch {
                }
            }
            return sheet.Id;
        }

        /// <summary>
        /// Each index of 1 or more gets its own new A1 landscape sheet, and a repeated index gets a
        /// second sheet. Indices below 1 are skipped. firstSheetId is the first sheet created, or
        /// Guid.Empty if none. The return value counts sheets created.
        /// </summary>
        public static int PlaceBatchNewSheets(IList<int> jaezIndices, out Guid firstSheetId)
        {
            firstSheetId = Guid.Empty;
            if (jaezIndices == null || jaezIndices.Count < 1) return 0;

            int placed = 0;
            for (int i = 0; i < jaezIndices.Count; i++) {
                int jz = jaezIndices[i];
                if (jz < 1) continue;
                string lab = SheetBeamDesignGeom.BeamLabel(jz);
                var sheet = new DrawingSheet {
                    Number = DrawingSheetStore.NextSheetNumber(),
                    Name = UiLang.T("Beam shop — ", "تفريد — ", "Армирование — ") + lab,
                    Paper = SheetPaperKind.A1,
                    Landscape = true
                };
                DrawingSheetStore.Sheets.Add(sheet);
                // The sheet name is passed as the title, so the viewport title matches the sheet
                // name.
                var vp = CreateViewport(jz, sheet.Name);
                SheetEditorForm.LayoutNewViewportPublic(sheet, vp);
                sheet.Viewports.Add(vp);
                if (firstSheetId == Guid.Empty) firstSheetId = sheet.Id;
                placed++;
            }
            // Notification and cache invalidation happen once after the loop, and only when at
            // least one sheet was added.
            if (placed > 0) {
                DrawingSheetStore.RaiseChanged();
                Myglobals.TheFileIsChanged = 1;
                SheetViewGeomCache.InvalidateModel();
            }
            return placed;
        }

        /// <summary>
        /// Returns the first open MainForm, or null when none is open or enumeration throws.
        /// </summary>
        private static MainForm FindMainForm()
        {
            try {
                foreach (Form f in Application.OpenForms) {
                    MainForm m = f as MainForm;
                    if (m != null) return m;
                }
            } catch {
            }
            return null;
        }
    }
}
