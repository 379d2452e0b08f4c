/*
 * Holds the section designer's working geometry and moves it between three forms: the stored
 * section draft, the section's committed Designer copy, and a text stream with one value per line.
 * The geometry lives in fixed-size arrays indexed from 1, each with its own count. LoadFromDraft
 * and SaveToDraft copy the rectangle, rectangle-bar, bar, line-bar and clip collections field by
 * field, and two private helpers handle the circle, flanged-wall and tee collections; saving also
 * pushes the finished draft into Designer. WriteWorkingGeometry and ReadWorkingGeometry serialise
 * those collections plus profile shapes, whose reinforcement and cage data follow in marker-tagged
 * blocks that the reader treats as optional. CaptureSnapshot and RestoreSnapshot wrap that stream
 * in a string, and ClearGeometry empties the document by zeroing counts. Each collection loop runs
 * from 1 to its count, so slots above a count are ignored rather than cleared.
 */
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using System;
using System.IO;
using System.Text;

namespace MIBEZO
{
    // SectionDesigner-only document. It owns the working geometry arrays used by the
    // designer and copies them to and from the stored section draft.
    public sealed class SectionDesignerDocument
    {
        /// <summary>
        /// Like every array here, Bar is used from index 1, so slot 0 stays empty and at most 1999
        /// bars fit; a larger count makes any loop that reaches index 2000 throw
        /// IndexOutOfRangeException. Each bar takes ten lines in the stream.
        /// </summary>
        public Bars[] Bar = new Bars[2000];
        /// <summary>
        /// The only record of how many Bar slots are live; load, save, write, read and clear all go
        /// by it, never by the array length or by null checks.
        /// </summary>
        public int BarsNumber;
        /// <summary>
        /// Each entry holds two end points, a diameter value, a distance, a bar count and a
        /// material, which makes eight stream lines per entry.
        /// </summary>
        public LineBars[] LineBar = new LineBars[2000];
        public int LineBarsNumber;
        /// <summary>
        /// Each clip holds two end points, three diameter values and a type, which makes eight
        /// stream lines per entry, written last among the non-profile sections.
        /// </summary>
        public Clips[] Clip = new Clips[2000];
        public int ClipsNumber;
        /// <summary>
        /// Each entry may refer to a parent rectangle, flanged wall or tee through its three In...
        /// fields, and carries four edge records (indices 1..4) of coordinates, bar counts,
        /// diameters and distances; that is 10 + 4 × 8 = 42 stream lines per entry.
        /// </summary>
        public RecLineBars[] RecLineBar = new RecLineBars[2000];
        /// <summary>
        /// Despite its name, this count governs RecLineBar; RecShapeNumber is the count for the
        /// RecShape array.
        /// </summary>
        public int RecBarsNumber;
        /// <summary>
        /// The shape arrays hold 500 slots, so at most 499 shapes of each kind fit. Each rectangle
        /// takes 9 + 4 × 5 = 29 stream lines.
        /// </summary>
        public RecShapes[] RecShape = new RecShapes[500];
        public int RecShapeNumber;
        /// <summary>
        /// Circles and circle bar groups each store 32 boundary point pairs, so each entry of
        /// either takes 9 + 64 = 73 stream lines.
        /// </summary>
        public CircleShapes[] CircleShape = new CircleShapes[500];
        public CircleLineBars[] CircleLineBar = new CircleLineBars[500];
        /// <summary>
        /// CircleBarsNumber counts CircleLineBar and CircleShapeNumber counts CircleShape; they are
        /// declared in the opposite order to their arrays.
        /// </summary>
        public int CircleBarsNumber;
        public int CircleShapeNumber;
        /// <summary>
        /// Each flanged wall takes 53 stream lines: one reinforcement flag, three rectangle-bar
        /// links, ten dimensions, twelve covers, three materials and twelve point pairs.
        /// </summary>
        public FlangedWalls[] FlangedWallShape = new FlangedWalls[500];
        public int FlangedWallShapeNumber;
        /// <summary>
        /// Each tee takes 36 stream lines: one reinforcement flag, two rectangle-bar links, six
        /// dimensions, eight covers, three materials and eight point pairs.
        /// </summary>
        public TeeShapes[] TeeShape = new TeeShapes[500];
        public int TeeShapeNumber;
        // ★ Profile shapes
        public ProfileShapes[] ProfileShape = new ProfileShapes[500];
        /// <summary>
        /// Profile shapes pass only through the text stream; neither LoadFromDraft nor SaveToDraft
        /// reads or writes them.
        /// </summary>
        public int ProfileShapeNumber;
        /// <summary>
        /// These four settings belong neither to the draft copy nor to the stream, so snapshots and
        /// restores leave them as they are; ClearGeometry resets only TypeToDesign, back to this
        /// initial 1.
        /// </summary>
        public int TypeToDesign = 1;
        public int FiberLineCount1 = 10;
        public int FiberLineCount2 = 10;
        public double FiberAngle = 0;

        /// <summary>
        /// Replaces the working collections with the draft of section theSection and creates a new
        /// object for each live slot, so the loaded entries are separate from the draft's storage.
        /// Each count is taken from the draft before its loop and then bounds that loop. Profile
        /// shapes and the four settings fields keep their current values. SaveToDraft passes the
        /// same index to EnsureSection, so a load followed by a save addresses the same stored
        /// section.
        /// </summary>
        public void LoadFromDraft(int theSection)
        {
            // Only DraftDesigner is read here; the section's committed Designer is not consulted,
            // so unsaved draft edits are what get loaded.
            StructuralSectionDesigner source = SectionStoreAccess.EnsureSection(theSection).DraftDesigner;

            // If this count is lower than before, the old objects in higher slots stay in the
            // array but are ignored by every loop.
            RecShapeNumber = source.RecShapeNumber;
            for (int i = 1; i <= RecShapeNumber; i++)
            {
                RecShapes shape = new RecShapes();
                shape.ApplyedToRecBars = source.RecShapesApplyedToRecBars[i];
                shape.HasReinforcment = source.RecShapesHasReinforcment[i];
                shape.Width = source.RecShapesWidth[i];
                shape.Height = source.RecShapesHeight[i];
                shape.CenterX = source.RecShapesCenterX[i];
                shape.CenterY = source.RecShapesCenterY[i];
                shape.ConcreteMaterial = source.RecShapesConcreteMaterial[i];
                shape.SteelMaterial = source.RecShapesSteelMaterial[i];
                shape.SteelMaterial2 = source.RecShapesSteelMaterial2[i];
                // The four edge records use indices 1..4 on both sides, matching the second index
                // of the draft's two-dimensional arrays; index 0 is never touched in either.
                for (int j = 1; j <= 4; j++)
                {
                    shape.EDX1R[j] = source.RecShapesEDX1R[i, j];
                    shape.EDY1R[j] = source.RecShapesEDY1R[i, j];
                    shape.EDX2R[j] = source.RecShapesEDX2R[i, j];
                    shape.EDY2R[j] = source.RecShapesEDY2R[i, j];
                    shape.EDCoverR[j] = source.RecShapesEDCoverR[i, j];
                }
                RecShape[i] = shape;
            }

            // The draft stores rectangle bars as parallel flat arrays, one per field. A field
            // added to RecLineBars therefore needs a line here, in SaveToDraft and in both stream
            // methods, and the two stream methods must place it at the same position.
            RecBarsNumber = source.RecBarsNumber;
            for (int i = 1; i <= RecBarsNumber; i++)
            {
                RecLineBars bar = new RecLineBars();
                bar.InRecShape = source.RecLineBarsInRecShape[i];
                bar.InFlangedWallShape = source.RecLineBarsInFlangedWallShape[i];
                bar.InTeeShape = source.RecLineBarsInTeeShape[i];
                bar.Width = source.RecLineBarsWidth[i];
                bar.Height = source.RecLineBarsHeight[i];
                bar.CenterX = source.RecLineBarsCenterX[i];
                bar.CenterY = source.RecLineBarsCenterY[i];
                bar.TIEDR = source.RecLineBarsTIEDR[i];
                bar.TIESh = source.RecLineBarsTIESh[i];
                bar.Material = source.RecLineBarsMaterial[i];
                // Eight per-edge values for each of the four edges, copied from the draft's [i, j]
                // arrays into the entry's own 1-based arrays.
                for (int j = 1; j <= 4; j++)
                {
                    bar.EDX1R[j] = source.RecLineBarsEDX1R[i, j];
                    bar.EDY1R[j] = source.RecLineBarsEDY1R[i, j];
                    bar.EDX2R[j] = source.RecLineBarsEDX2R[i, j];
                    bar.EDY2R[j] = source.RecLineBarsEDY2R[i, j];
                    bar.EDBarsNumbers[j] = source.RecLineBarsEDBarsNumbers[i, j];
                    bar.EDDR[j] = source.RecLineBarsEDDR[i, j];
                    bar.EDDistance[j] = source.RecLineBarsEDDistance[i, j];
                    bar.CORDR[j] = source.RecLineBarsCORDR[i, j];
                }
                RecLineBar[i] = bar;
            }

            // The ten bar fields are copied in the same order in which WriteWorkingGeometry writes
            // them, which keeps the two easy to compare when fields change.
            BarsNumber = source.BarsNumber;
            for (int i = 1; i <= BarsNumber; i++)
            {
                Bars theBar = new Bars();
                theBar.XR = source.BarsXR[i];
                theBar.YR = source.BarsYR[i];
                theBar.DR = source.BarsDR[i];
                theBar.InLine = source.BarsInLine[i];
                theBar.InED = source.BarsInED[i];
                theBar.InREC = source.BarsInREC[i];
                theBar.InCircle = source.BarsInCircle[i];
                theBar.Type = source.BarsType[i];
                theBar.Corner = source.BarsCorner[i];
                theBar.Material = source.BarsMaterial[i];
                Bar[i] = theBar;
            }

            // Line bars have no per-edge data, so each entry is a flat copy of eight fields.
            LineBarsNumber = source.LineBarsNumber;
            for (int i = 1; i <= LineBarsNumber; i++)
            {
                LineBars line = new LineBars();
                line.X1R = source.LineBarsX1R[i];
                line.Y1R = source.LineBarsY1R[i];
                line.X2R = source.LineBarsX2R[i];
                line.Y2R = source.LineBarsY2R[i];
                line.DR = source.LineBarsDR[i];
                line.Distance = source.LineBarsDistance[i];
                line.BarsNumbers = source.LineBarsBarsNumbers[i];
                line.Material = source.LineBarsMaterial[i];
                LineBar[i] = line;
            }

            // Clips are the last flat-array collection in the draft; everything after this goes
            // through per-index record objects.
            ClipsNumber = source.ClipsNumber;
            for (int i = 1; i <= ClipsNumber; i++)
            {
                Clips clip = new Clips();
                clip.X1R = source.ClipsX1R[i];
                clip.Y1R = source.ClipsY1R[i];
                clip.X2R = source.ClipsX2R[i];
                clip.Y2R = source.ClipsY2R[i];
                clip.DR = source.ClipsDR[i];
                clip.DR1 = source.ClipsDR1[i];
                clip.DR2 = source.ClipsDR2[i];
                clip.Type = source.ClipsType[i];
                Clip[i] = clip;
            }

            // The circle, flanged-wall and tee collections are loaded last, through record objects
            // that the draft's Ensure methods return for each index rather than through parallel
            // arrays.
            LoadExtendedShapesFromDraft(source);
        }

        /// <summary>
        /// Writes every working collection except profile shapes into the draft of section
        /// theSection, then mirrors that draft into the section's committed Designer, so one call
        /// both saves the draft and publishes it. Each slot from 1 to its count must hold an
        /// object, otherwise the copy throws NullReferenceException. Draft entries above the new
        /// counts are not cleared; the counts written here decide which entries are live.
        /// </summary>
        public void SaveToDraft(int theSection)
        {
            StructuralSection section = SectionStoreAccess.EnsureSection(theSection);
            // The draft is flagged before any data is copied, while the section's own
            // IsSectionDesigner flag is set only after all collections are in the draft.
            section.Draft.IsSectionDesigner = true;
            StructuralSectionDesigner destination = section.DraftDesigner;

            // Each draft count is assigned before its loop, so the count stored in the draft
            // always matches the number of entries written for that collection.
            destination.RecShapeNumber = RecShapeNumber;
            for (int i = 1; i <= RecShapeNumber; i++)
            {
                destination.RecShapesApplyedToRecBars[i] = RecShape[i].ApplyedToRecBars;
                destination.RecShapesHasReinforcment[i] = RecShape[i].HasReinforcment;
                destination.RecShapesWidth[i] = RecShape[i].Width;
                destination.RecShapesHeight[i] = RecShape[i].Height;
                destination.RecShapesCenterX[i] = RecShape[i].CenterX;
                destination.RecShapesCenterY[i] = RecShape[i].CenterY;
                destination.RecShapesConcreteMaterial[i] = RecShape[i].ConcreteMaterial;
                destination.RecShapesSteelMaterial[i] = RecShape[i].SteelMaterial;
                destination.RecShapesSteelMaterial2[i] = RecShape[i].SteelMaterial2;
                // The four edge records go to the second index of the draft arrays, j = 1..4, the
                // same layout LoadFromDraft reads back.
                for (int j = 1; j <= 4; j++)
                {
                    destination.RecShapesEDX1R[i, j] = RecShape[i].EDX1R[j];
                    destination.RecShapesEDY1R[i, j] = RecShape[i].EDY1R[j];
                    destination.RecShapesEDX2R[i, j] = RecShape[i].EDX2R[j];
                    destination.RecShapesEDY2R[i, j] = RecShape[i].EDY2R[j];
                    destination.RecShapesEDCoverR[i, j] = RecShape[i].EDCoverR[j];
                }
            }

            // RecBarsNumber bounds RecLineBar, not RecShape; the rectangle loop above used
            // RecShapeNumber.
            destination.RecBarsNumber = RecBarsNumber;
            for (int i = 1; i <= RecBarsNumber; i++)
            {
                destination.RecLineBarsInRecShape[i] = RecLineBar[i].InRecShape;
                destination.RecLineBarsInFlangedWallShape[i] = RecLineBar[i].InFlangedWallShape;
                destination.RecLineBarsInTeeShape[i] = RecLineBar[i].InTeeShape;
                destination.RecLineBarsWidth[i] = RecLineBar[i].Width;
                destination.RecLineBarsHeight[i] = RecLineBar[i].Height;
                destination.RecLineBarsCenterX[i] = RecLineBar[i].CenterX;
                destination.RecLineBarsCenterY[i] = RecLineBar[i].CenterY;
                destination.RecLineBarsTIEDR[i] = RecLineBar[i].TIEDR;
                destination.RecLineBarsTIESh[i] = RecLineBar[i].TIESh;
                destination.RecLineBarsMaterial[i] = RecLineBar[i].Material;
                // Eight per-edge values for each of the four edges, the same set and order that
                // LoadFromDraft copies out.
                for (int j = 1; j <= 4; j++)
                {
                    destination.RecLineBarsEDX1R[i, j] = RecLineBar[i].EDX1R[j];
                    destination.RecLineBarsEDY1R[i, j] = RecLineBar[i].EDY1R[j];
                    destination.RecLineBarsEDX2R[i, j] = RecLineBar[i].EDX2R[j];
                    destination.RecLineBarsEDY2R[i, j] = RecLineBar[i].EDY2R[j];
                    destination.RecLineBarsEDBarsNumbers[i, j] = RecLineBar[i].EDBarsNumbers[j];
                    destination.RecLineBarsEDDR[i, j] = RecLineBar[i].EDDR[j];
                    destination.RecLineBarsEDDistance[i, j] = RecLineBar[i].EDDistance[j];
                    destination.RecLineBarsCORDR[i, j] = RecLineBar[i].CORDR[j];
                }
            }

            // Bars are saved after both rectangle collections, the same order LoadFromDraft uses,
            // although the order does not matter for these index-by-index assignments.
            destination.BarsNumber = BarsNumber;
            for (int i = 1; i <= BarsNumber; i++)
            {
                destination.BarsXR[i] = Bar[i].XR;
                destination.BarsYR[i] = Bar[i].YR;
                destination.BarsDR[i] = Bar[i].DR;
                destination.BarsInLine[i] = Bar[i].InLine;
                destination.BarsInED[i] = Bar[i].InED;
                destination.BarsInREC[i] = Bar[i].InREC;
                destination.BarsInCircle[i] = Bar[i].InCircle;
                destination.BarsType[i] = Bar[i].Type;
                destination.BarsCorner[i] = Bar[i].Corner;
                destination.BarsMaterial[i] = Bar[i].Material;
            }

            // Line bars carry no per-edge arrays, so one assignment per field is enough.
            destination.LineBarsNumber = LineBarsNumber;
            for (int i = 1; i <= LineBarsNumber; i++)
            {
                destination.LineBarsX1R[i] = LineBar[i].X1R;
                destination.LineBarsY1R[i] = LineBar[i].Y1R;
                destination.LineBarsX2R[i] = LineBar[i].X2R;
                destination.LineBarsY2R[i] = LineBar[i].Y2R;
                destination.LineBarsDR[i] = LineBar[i].DR;
                destination.LineBarsDistance[i] = LineBar[i].Distance;
                destination.LineBarsBarsNumbers[i] = LineBar[i].BarsNumbers;
                destination.LineBarsMaterial[i] = LineBar[i].Material;
            }

            // Clips are the last flat-array collection before the record-based shapes.
            destination.ClipsNumber = ClipsNumber;
            for (int i = 1; i <= ClipsNumber; i++)
            {
                destination.ClipsX1R[i] = Clip[i].X1R;
                destination.ClipsY1R[i] = Clip[i].Y1R;
                destination.ClipsX2R[i] = Clip[i].X2R;
                destination.ClipsY2R[i] = Clip[i].Y2R;
                destination.ClipsDR[i] = Clip[i].DR;
                destination.ClipsDR1[i] = Clip[i].DR1;
                destination.ClipsDR2[i] = Clip[i].DR2;
                destination.ClipsType[i] = Clip[i].Type;
            }

            // The extended shapes must reach the draft before CopyFrom below, or Designer would
            // receive their previous draft values.
            SaveExtendedShapesToDraft(destination);
            section.IsSectionDesigner = true;
            // DraftDesigner is the source here, so after this call Designer matches the data just
            // saved, including the extended shapes.
            section.Designer.CopyFrom(section.DraftDesigner);
        }

        /// <summary>
        /// Copies circle bar groups, circles, flanged walls and tees from the draft's per-index
        /// records into new working objects. It translates the draft spellings (AppliedTo...,
        /// HasReinforcement, TieDiameter, TieSpacing, Cover, PointX) to the working ones
        /// (ApplyedTo..., HasReinforcment, TIEDR, TIESh, CoverR, PointXR or PointXReal). Each
        /// record is fetched with the Ensure call that the save helper also uses for index k.
        /// </summary>
        private void LoadExtendedShapesFromDraft(StructuralSectionDesigner dd)
        {
            CircleBarsNumber = dd.CircleBarsNumber;
            for (int k = 1; k <= CircleBarsNumber; k++)
            {
                StructuralSectionDesignerCircleBar b = dd.EnsureCircleBar(k);
                CircleLineBars dst = new CircleLineBars();
                dst.InCircleShape = b.InCircleShape;
                dst.Diameter = b.Diameter;
                dst.CenterX = b.CenterX;
                dst.CenterY = b.CenterY;
                dst.BarsNumbers = b.BarsNumbers;
                dst.DR = b.DR;
                dst.TIEDR = b.TieDiameter;
                dst.TIESh = b.TieSpacing;
                dst.Material = b.Material;
                // There are 32 point pairs per circle bar group, indices 1..32, copied pairwise
                // into the working PointXR and PointYR arrays.
                for (int j = 1; j <= 32; j++) { dst.PointXR[j] = b.PointX[j]; dst.PointYR[j] = b.PointY[j]; }
                CircleLineBar[k] = dst;
            }
            // Circles are loaded after circle bar groups, matching the save helper's order.
            CircleShapeNumber = dd.CircleShapeNumber;
            for (int k = 1; k <= CircleShapeNumber; k++)
            {
                StructuralSectionDesignerCircleShape b = dd.EnsureCircleShape(k);
                CircleShapes dst = new CircleShapes();
                dst.ApplyedToCircleBars = b.AppliedToCircleBars;
                dst.HasReinforcment = b.HasReinforcement;
                dst.Diameter = b.Diameter;
                dst.CenterX = b.CenterX;
                dst.CenterY = b.CenterY;
                dst.CoverR = b.Cover;
                dst.ConcreteMaterial = b.ConcreteMaterial;
                dst.SteelMaterial = b.SteelMaterial;
                dst.SteelMaterial2 = b.SteelMaterial2;
                // Circles use the same 32-point layout as circle bar groups.
                for (int j = 1; j <= 32; j++) { dst.PointXR[j] = b.PointX[j]; dst.PointYR[j] = b.PointY[j]; }
                CircleShape[k] = dst;
            }
            // Flanged walls come next; they link to rectangle bars through three AppliedToRecBars
            // slots, against two for tees.
            FlangedWallShapeNumber = dd.FlangedWallShapeNumber;
            for (int k = 1; k <= FlangedWallShapeNumber; k++)
            {
                StructuralSectionDesignerFlangedWall b = dd.EnsureFlangedWall(k);
                FlangedWalls dst = new FlangedWalls();
                dst.HasReinforcment = b.HasReinforcement;
                for (int j = 1; j <= 3; j++) dst.ApplyedToRecBars[j] = b.AppliedToRecBars[j];
                dst.CenterX = b.CenterX;
                dst.CenterY = b.CenterY;
                dst.Length = b.Length;
                dst.StemWidth = b.StemWidth;
                dst.LeftFlangWidth = b.LeftFlangWidth;
                dst.LeftFlangLength = b.LeftFlangLength;
                dst.RightFlangWidth = b.RightFlangWidth;
                dst.RightFlangLength = b.RightFlangLength;
                dst.LeftFlangEccen = b.LeftFlangEccen;
                dst.RightFlangEccen = b.RightFlangEccen;
                // The twelve cover values form three groups of four: the plain ED set, the L set
                // and the R set, each numbered 1..4.
                dst.ED1CoverR = b.ED1CoverR; dst.ED2CoverR = b.ED2CoverR; dst.ED3CoverR = b.ED3CoverR; dst.ED4CoverR = b.ED4CoverR;
                dst.ED1LCoverR = b.ED1LCoverR; dst.ED2LCoverR = b.ED2LCoverR; dst.ED3LCoverR = b.ED3LCoverR; dst.ED4LCoverR = b.ED4LCoverR;
                dst.ED1RCoverR = b.ED1RCoverR; dst.ED2RCoverR = b.ED2RCoverR; dst.ED3RCoverR = b.ED3RCoverR; dst.ED4RCoverR = b.ED4RCoverR;
                dst.ConcreteMaterial = b.ConcreteMaterial;
                dst.SteelMaterial = b.SteelMaterial;
                dst.SteelMaterial2 = b.SteelMaterial2;
                // A flanged-wall outline has 12 point pairs, copied into PointXReal and PointYReal
                // rather than the PointXR names used by the circles.
                for (int j = 1; j <= 12; j++) { dst.PointXReal[j] = b.PointX[j]; dst.PointYReal[j] = b.PointY[j]; }
                FlangedWallShape[k] = dst;
            }
            // Tees are the last extended collection, loaded the same way as flanged walls but with
            // two cover groups and eight points.
            TeeShapeNumber = dd.TeeShapeNumber;
            for (int k = 1; k <= TeeShapeNumber; k++)
            {
                StructuralSectionDesignerTeeShape b = dd.EnsureTeeShape(k);
                TeeShapes dst = new TeeShapes();
                dst.HasReinforcment = b.HasReinforcement;
                for (int j = 1; j <= 2; j++) dst.ApplyedToRecBars[j] = b.AppliedToRecBars[j];
                dst.CenterX = b.CenterX;
                dst.CenterY = b.CenterY;
                dst.Height = b.Height;
                dst.FlangWidth = b.FlangWidth;
                dst.FlangThickness = b.FlangThickness;
                dst.WebThickness = b.WebThickness;
                dst.ED1CoverR = b.ED1CoverR; dst.ED2CoverR = b.ED2CoverR; dst.ED3CoverR = b.ED3CoverR; dst.ED4CoverR = b.ED4CoverR;
                dst.ED1cCoverR = b.ED1cCoverR; dst.ED2cCoverR = b.ED2cCoverR; dst.ED3cCoverR = b.ED3cCoverR; dst.ED4cCoverR = b.ED4cCoverR;
                dst.ConcreteMaterial = b.ConcreteMaterial;
                dst.SteelMaterial = b.SteelMaterial;
                dst.SteelMaterial2 = b.SteelMaterial2;
                // A tee outline has 8 point pairs, indices 1..8.
                for (int j = 1; j <= 8; j++) { dst.PointXReal[j] = b.PointX[j]; dst.PointYReal[j] = b.PointY[j]; }
                TeeShape[k] = dst;
            }
        }

        /// <summary>
        /// Writes the working circle, flanged-wall and tee collections back into the draft records,
        /// field for field, the reverse of LoadExtendedShapesFromDraft with the same renaming. Each
        /// draft count is set before its loop. Draft records above a lowered count are left in
        /// place, and the count alone marks them as unused.
        /// </summary>
        private void SaveExtendedShapesToDraft(StructuralSectionDesigner dd)
        {
            dd.CircleBarsNumber = CircleBarsNumber;
            for (int k = 1; k <= CircleBarsNumber; k++)
            {
                // Both helpers use EnsureCircleBar(k), so saving writes into the same record
                // object that loading reads from for that index.
                StructuralSectionDesignerCircleBar b = dd.EnsureCircleBar(k);
                CircleLineBars src = CircleLineBar[k];
                b.InCircleShape = src.InCircleShape;
                b.Diameter = src.Diameter;
                b.CenterX = src.CenterX;
                b.CenterY = src.CenterY;
                b.BarsNumbers = src.BarsNumbers;
                b.DR = src.DR;
                b.TieDiameter = src.TIEDR;
                b.TieSpacing = src.TIESh;
                b.Material = src.Material;
                for (int j = 1; j <= 32; j++) { b.PointX[j] = src.PointXR[j]; b.PointY[j] = src.PointYR[j]; }
            }
            // Circles follow circle bar groups, in the same order LoadExtendedShapesFromDraft
            // reads them.
            dd.CircleShapeNumber = CircleShapeNumber;
            for (int k = 1; k <= CircleShapeNumber; k++)
            {
                StructuralSectionDesignerCircleShape b = dd.EnsureCircleShape(k);
                CircleShapes src = CircleShape[k];
                b.AppliedToCircleBars = src.ApplyedToCircleBars;
                b.HasReinforcement = src.HasReinforcment;
                b.Diameter = src.Diameter;
                b.CenterX = src.CenterX;
                b.CenterY = src.CenterY;
                b.Cover = src.CoverR;
                b.ConcreteMaterial = src.ConcreteMaterial;
                b.SteelMaterial = src.SteelMaterial;
                b.SteelMaterial2 = src.SteelMaterial2;
                for (int j = 1; j <= 32; j++) { b.PointX[j] = src.PointXR[j]; b.PointY[j] = src.PointYR[j]; }
            }
            // The three AppliedToRecBars links and twelve covers are copied in the same grouping
            // used on load.
            dd.FlangedWallShapeNumber = FlangedWallShapeNumber;
            for (int k = 1; k <= FlangedWallShapeNumber; k++)
            {
                StructuralSectionDesignerFlangedWall b = dd.EnsureFlangedWall(k);
                FlangedWalls src = FlangedWallShape[k];
                b.HasReinforcement = src.HasReinforcment;
                for (int j = 1; j <= 3; j++) b.AppliedToRecBars[j] = src.ApplyedToRecBars[j];
                b.CenterX = src.CenterX;
                b.CenterY = src.CenterY;
                b.Length = src.Length;
                b.StemWidth = src.StemWidth;
                b.LeftFlangWidth = src.LeftFlangWidth;
                b.LeftFlangLength = src.LeftFlangLength;
                b.RightFlangWidth = src.RightFlangWidth;
                b.RightFlangLength = src.RightFlangLength;
                b.LeftFlangEccen = src.LeftFlangEccen;
                b.RightFlangEccen = src.RightFlangEccen;
                b.ED1CoverR = src.ED1CoverR; b.ED2CoverR = src.ED2CoverR; b.ED3CoverR = src.ED3CoverR; b.ED4CoverR = src.ED4CoverR;
                b.ED1LCoverR = src.ED1LCoverR; b.ED2LCoverR = src.ED2LCoverR; b.ED3LCoverR = src.ED3LCoverR; b.ED4LCoverR = src.ED4LCoverR;
                b.ED1RCoverR = src.ED1RCoverR; b.ED2RCoverR = src.ED2RCoverR; b.ED3RCoverR = src.ED3RCoverR; b.ED4RCoverR = src.ED4RCoverR;
                b.ConcreteMaterial = src.ConcreteMaterial;
                b.SteelMaterial = src.SteelMaterial;
                b.SteelMaterial2 = src.SteelMaterial2;
                for (int j = 1; j <= 12; j++) { b.PointX[j] = src.PointXReal[j]; b.PointY[j] = src.PointYReal[j]; }
            }
            // Tees are written last, with their two links, eight covers and eight point pairs.
            dd.TeeShapeNumber = TeeShapeNumber;
            for (int k = 1; k <= TeeShapeNumber; k++)
            {
                StructuralSectionDesignerTeeShape b = dd.EnsureTeeShape(k);
                TeeShapes src = TeeShape[k];
                b.HasReinforcement = src.HasReinforcment;
                for (int j = 1; j <= 2; j++) b.AppliedToRecBars[j] = src.ApplyedToRecBars[j];
                b.CenterX = src.CenterX;
                b.CenterY = src.CenterY;
                b.Height = src.Height;
                b.FlangWidth = src.FlangWidth;
                b.FlangThickness = src.FlangThickness;
                b.WebThickness = src.WebThickness;
                b.ED1CoverR = src.ED1CoverR; b.ED2CoverR = src.ED2CoverR; b.ED3CoverR = src.ED3CoverR; b.ED4CoverR = src.ED4CoverR;
                b.ED1cCoverR = src.ED1cCoverR; b.ED2cCoverR = src.ED2cCoverR; b.ED3cCoverR = src.ED3cCoverR; b.ED4cCoverR = src.ED4cCoverR;
                b.ConcreteMaterial = src.ConcreteMaterial;
                b.SteelMaterial = src.SteelMaterial;
                b.SteelMaterial2 = src.SteelMaterial2;
                for (int j = 1; j <= 8; j++) { b.PointX[j] = src.PointXReal[j]; b.PointY[j] = src.PointYReal[j]; }
            }
        }

        /// <summary>
        /// Writes the whole document as one value per line, in a fixed order of sections: bars,
        /// line bars, rectangle bars, rectangles, circle bars, circles, flanged walls, tees, clips,
        /// then profile shapes with their REBAR and LCAGE blocks. Each section starts with its
        /// count, and ReadWorkingGeometry must consume exactly this sequence. Numbers are formatted
        /// through the writer's format provider and parsed back by Convert under the current
        /// culture, so writing and reading should use the same number culture. An empty document
        /// produces 14 lines: nine zeros, then 0, REBAR, 0, LCAGE, 0.
        /// </summary>
        public void WriteWorkingGeometry(TextWriter writer)
        {
            // Line-based geometry stream; also used for snapshots.
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            // Each bar takes ten lines, so a document with 3 bars uses 1 + 30 = 31 lines for this
            // section.
            writer.WriteLine(BarsNumber);
            for (int i = 1; i <= BarsNumber; i++)
            {
                writer.WriteLine(Bar[i].XR);
                writer.WriteLine(Bar[i].YR);
                writer.WriteLine(Bar[i].DR);
                writer.WriteLine(Bar[i].InLine);
                writer.WriteLine(Bar[i].InED);
                writer.WriteLine(Bar[i].InREC);
                writer.WriteLine(Bar[i].InCircle);
                writer.WriteLine(Bar[i].Type);
                writer.WriteLine(Bar[i].Corner);
                writer.WriteLine(Bar[i].Material);
            }

            // Each line bar takes eight lines after the count.
            writer.WriteLine(LineBarsNumber);
            for (int i = 1; i <= LineBarsNumber; i++)
            {
                writer.WriteLine(LineBar[i].X1R);
                writer.WriteLine(LineBar[i].Y1R);
                writer.WriteLine(LineBar[i].X2R);
                writer.WriteLine(LineBar[i].Y2R);
                writer.WriteLine(LineBar[i].DR);
                writer.WriteLine(LineBar[i].Distance);
                writer.WriteLine(LineBar[i].BarsNumbers);
                writer.WriteLine(LineBar[i].Material);
            }

            // Rectangle bars are written before rectangles here, while the draft methods handle
            // rectangles first; only this stream order matters to the reader.
            writer.WriteLine(RecBarsNumber);
            for (int i = 1; i <= RecBarsNumber; i++)
            {
                writer.WriteLine(RecLineBar[i].InRecShape);
                writer.WriteLine(RecLineBar[i].InFlangedWallShape);
                writer.WriteLine(RecLineBar[i].InTeeShape);
                writer.WriteLine(RecLineBar[i].Width);
                writer.WriteLine(RecLineBar[i].Height);
                writer.WriteLine(RecLineBar[i].CenterX);
                writer.WriteLine(RecLineBar[i].CenterY);
                writer.WriteLine(RecLineBar[i].TIEDR);
                writer.WriteLine(RecLineBar[i].TIESh);
                writer.WriteLine(RecLineBar[i].Material);
                // Eight values for each of the four edges, 32 lines after the ten scalar fields,
                // for 42 lines per entry.
                for (int j = 1; j <= 4; j++)
                {
                    writer.WriteLine(RecLineBar[i].EDX1R[j]);
                    writer.WriteLine(RecLineBar[i].EDY1R[j]);
                    writer.WriteLine(RecLineBar[i].EDX2R[j]);
                    writer.WriteLine(RecLineBar[i].EDY2R[j]);
                    writer.WriteLine(RecLineBar[i].EDBarsNumbers[j]);
                    writer.WriteLine(RecLineBar[i].EDDR[j]);
                    writer.WriteLine(RecLineBar[i].EDDistance[j]);
                    writer.WriteLine(RecLineBar[i].CORDR[j]);
                }
            }

            // Each rectangle takes 9 scalar lines plus 4 × 5 edge values, 29 lines in all.
            writer.WriteLine(RecShapeNumber);
            for (int i = 1; i <= RecShapeNumber; i++)
            {
                writer.WriteLine(RecShape[i].ApplyedToRecBars);
                writer.WriteLine(RecShape[i].HasReinforcment);
                writer.WriteLine(RecShape[i].Width);
                writer.WriteLine(RecShape[i].Height);
                writer.WriteLine(RecShape[i].CenterX);
                writer.WriteLine(RecShape[i].CenterY);
                writer.WriteLine(RecShape[i].ConcreteMaterial);
                writer.WriteLine(RecShape[i].SteelMaterial);
                writer.WriteLine(RecShape[i].SteelMaterial2);
                for (int j = 1; j <= 4; j++)
                {
                    writer.WriteLine(RecShape[i].EDX1R[j]);
                    writer.WriteLine(RecShape[i].EDY1R[j]);
                    writer.WriteLine(RecShape[i].EDX2R[j]);
                    writer.WriteLine(RecShape[i].EDY2R[j]);
                    writer.WriteLine(RecShape[i].EDCoverR[j]);
                }
            }

            // Each circle bar group takes 9 scalar lines plus 32 X/Y pairs, 73 lines in all.
            writer.WriteLine(CircleBarsNumber);
            for (int i = 1; i <= CircleBarsNumber; i++)
            {
                writer.WriteLine(CircleLineBar[i].InCircleShape);
                writer.WriteLine(CircleLineBar[i].Diameter);
                writer.WriteLine(CircleLineBar[i].CenterX);
                writer.WriteLine(CircleLineBar[i].CenterY);
                writer.WriteLine(CircleLineBar[i].BarsNumbers);
                writer.WriteLine(CircleLineBar[i].DR);
                writer.WriteLine(CircleLineBar[i].TIEDR);
                writer.WriteLine(CircleLineBar[i].TIESh);
                writer.WriteLine(CircleLineBar[i].Material);
                // The points are interleaved X then Y for each index, not all X values followed by
                // all Y values.
                for (int j = 1; j <= 32; j++)
                {
                    writer.WriteLine(CircleLineBar[i].PointXR[j]);
                    writer.WriteLine(CircleLineBar[i].PointYR[j]);
                }
            }

            // Circles use the same 9 + 64 = 73 line layout as circle bar groups.
            writer.WriteLine(CircleShapeNumber);
            for (int i = 1; i <= CircleShapeNumber; i++)
            {
                writer.WriteLine(CircleShape[i].ApplyedToCircleBars);
                writer.WriteLine(CircleShape[i].HasReinforcment);
                writer.WriteLine(CircleShape[i].Diameter);
                writer.WriteLine(CircleShape[i].CenterX);
                writer.WriteLine(CircleShape[i].CenterY);
                writer.WriteLine(CircleShape[i].CoverR);
                writer.WriteLine(CircleShape[i].ConcreteMaterial);
                writer.WriteLine(CircleShape[i].SteelMaterial);
                writer.WriteLine(CircleShape[i].SteelMaterial2);
                for (int j = 1; j <= 32; j++)
                {
                    writer.WriteLine(CircleShape[i].PointXR[j]);
                    writer.WriteLine(CircleShape[i].PointYR[j]);
                }
            }

            // Each flanged wall takes 53 lines; its three rectangle-bar links come right after the
            // reinforcement flag.
            writer.WriteLine(FlangedWallShapeNumber);
            for (int i = 1; i <= FlangedWallShapeNumber; i++)
            {
                writer.WriteLine(FlangedWallShape[i].HasReinforcment);
                for (int j = 1; j <= 3; j++) writer.WriteLine(FlangedWallShape[i].ApplyedToRecBars[j]);
                writer.WriteLine(FlangedWallShape[i].CenterX);
                writer.WriteLine(FlangedWallShape[i].CenterY);
                writer.WriteLine(FlangedWallShape[i].Length);
                writer.WriteLine(FlangedWallShape[i].StemWidth);
                writer.WriteLine(FlangedWallShape[i].LeftFlangWidth);
                writer.WriteLine(FlangedWallShape[i].LeftFlangLength);
                writer.WriteLine(FlangedWallShape[i].RightFlangWidth);
                writer.WriteLine(FlangedWallShape[i].RightFlangLength);
                writer.WriteLine(FlangedWallShape[i].LeftFlangEccen);
                writer.WriteLine(FlangedWallShape[i].RightFlangEccen);
                writer.WriteLine(FlangedWallShape[i].ED1CoverR);
                writer.WriteLine(FlangedWallShape[i].ED2CoverR);
                writer.WriteLine(FlangedWallShape[i].ED3CoverR);
                writer.WriteLine(FlangedWallShape[i].ED4CoverR);
                writer.WriteLine(FlangedWallShape[i].ED1LCoverR);
                writer.WriteLine(FlangedWallShape[i].ED2LCoverR);
                writer.WriteLine(FlangedWallShape[i].ED3LCoverR);
                writer.WriteLine(FlangedWallShape[i].ED4LCoverR);
                writer.WriteLine(FlangedWallShape[i].ED1RCoverR);
                writer.WriteLine(FlangedWallShape[i].ED2RCoverR);
                writer.WriteLine(FlangedWallShape[i].ED3RCoverR);
                writer.WriteLine(FlangedWallShape[i].ED4RCoverR);
                writer.WriteLine(FlangedWallShape[i].ConcreteMaterial);
                writer.WriteLine(FlangedWallShape[i].SteelMaterial);
                writer.WriteLine(FlangedWallShape[i].SteelMaterial2);
                for (int j = 1; j <= 12; j++)
                {
                    writer.WriteLine(FlangedWallShape[i].PointXReal[j]);
                    writer.WriteLine(FlangedWallShape[i].PointYReal[j]);
                }
            }

            // Each tee takes 36 lines, with its two rectangle-bar links right after the
            // reinforcement flag.
            writer.WriteLine(TeeShapeNumber);
            for (int i = 1; i <= TeeShapeNumber; i++)
            {
                writer.WriteLine(TeeShape[i].HasReinforcment);
                for (int j = 1; j <= 2; j++) writer.WriteLine(TeeShape[i].ApplyedToRecBars[j]);
                writer.WriteLine(TeeShape[i].CenterX);
                writer.WriteLine(TeeShape[i].CenterY);
                writer.WriteLine(TeeShape[i].Height);
                writer.WriteLine(TeeShape[i].FlangWidth);
                writer.WriteLine(TeeShape[i].FlangThickness);
                writer.WriteLine(TeeShape[i].WebThickness);
                writer.WriteLine(TeeShape[i].ED1CoverR);
                writer.WriteLine(TeeShape[i].ED2CoverR);
                writer.WriteLine(TeeShape[i].ED3CoverR);
                writer.WriteLine(TeeShape[i].ED4CoverR);
                writer.WriteLine(TeeShape[i].ED1cCoverR);
                writer.WriteLine(TeeShape[i].ED2cCoverR);
                writer.WriteLine(TeeShape[i].ED3cCoverR);
                writer.WriteLine(TeeShape[i].ED4cCoverR);
                writer.WriteLine(TeeShape[i].ConcreteMaterial);
                writer.WriteLine(TeeShape[i].SteelMaterial);
                writer.WriteLine(TeeShape[i].SteelMaterial2);
                for (int j = 1; j <= 8; j++)
                {
                    writer.WriteLine(TeeShape[i].PointXReal[j]);
                    writer.WriteLine(TeeShape[i].PointYReal[j]);
                }
            }

            // Clips are the last section that every reader of this format consumes
            // unconditionally.
            writer.WriteLine(ClipsNumber);
            for (int i = 1; i <= ClipsNumber; i++)
            {
                writer.WriteLine(Clip[i].X1R);
                writer.WriteLine(Clip[i].Y1R);
                writer.WriteLine(Clip[i].X2R);
                writer.WriteLine(Clip[i].Y2R);
                writer.WriteLine(Clip[i].DR);
                writer.WriteLine(Clip[i].DR1);
                writer.WriteLine(Clip[i].DR2);
                writer.WriteLine(Clip[i].Type);
            }

            // ★ Profile shapes — always at the very end so a reader without
            //   profile support can stop after the clips.
            writer.WriteLine(ProfileShapeNumber);
            // Each profile shape takes ten lines here: Kind, center, width, height, two
            // thicknesses and three materials; its reinforcement comes later in the REBAR block.
            for (int i = 1; i <= ProfileShapeNumber; i++)
            {
                ProfileShapes ps = ProfileShape[i];
                writer.WriteLine(ps.Kind);
                writer.WriteLine(ps.CenterX); writer.WriteLine(ps.CenterY);
                writer.WriteLine(ps.Width);   writer.WriteLine(ps.Height);
                writer.WriteLine(ps.Thickness); writer.WriteLine(ps.Thickness2);
                writer.WriteLine(ps.ConcreteMaterial);
                writer.WriteLine(ps.SteelMaterial); writer.WriteLine(ps.SteelMaterial2);
            }

            // ★ Reinforcement block for profile shapes.
            writer.WriteLine("REBAR");
            // The profile count is written again after the REBAR marker; the reader limits this
            // block to the smaller of that count and the number of profile shapes it has read.
            writer.WriteLine(ProfileShapeNumber);
            for (int i = 1; i <= ProfileShapeNumber; i++)
            {
                // Six reinforcement values per profile shape, in the order the reader assigns them
                // before calling BuildReinforcement.
                ProfileShapes ps = ProfileShape[i];
                writer.WriteLine(ps.HasReinforcement);
                writer.WriteLine(ps.Cover);
                writer.WriteLine(ps.BarDiameter);
                writer.WriteLine(ps.BarsPerEdge);
                writer.WriteLine(ps.TieDiameter);
                writer.WriteLine(ps.TieSpacing);
            }

            // ★ Cage assignment block for profile shapes.
            writer.WriteLine("LCAGE");
            // Each profile shape writes a one-line cage code followed by a payload for that code:
            // 52 lines after code 2, 5 after code 3, 26 after code 1 and none after code 0. The
            // code depends on Kind and, for Kind 3, on PipeCageSet; the BoxCageSet and LCageSet
            // flags do not affect it.
            writer.WriteLine(ProfileShapeNumber);
            for (int i = 1; i <= ProfileShapeNumber; i++)
            {
                ProfileShapes ps = ProfileShape[i];
                // Every Kind 2 shape writes a full box cage, whether or not a cage has been set
                // for it.
                if (ps.Kind == 2)
                {
                    writer.WriteLine(2);   // box cage
                    // Four box cages, e = 1..4, each with a tie value plus four corner, four
                    // edge-count and four edge-diameter values: 13 lines each, 52 in total.
                    for (int e = 1; e <= 4; e++)
                    {
                        writer.WriteLine(ps.BoxTie[e]);
                        for (int v = 1; v <= 4; v++) writer.WriteLine(ps.BoxCorner[e, v]);
                        for (int v = 1; v <= 4; v++) writer.WriteLine(ps.BoxEdgeN[e, v]);
                        for (int v = 1; v <= 4; v++) writer.WriteLine(ps.BoxEdgeD[e, v]);
                    }
                }
                else if (ps.Kind == 3 && ps.PipeCageSet == 1)
                {
                    writer.WriteLine(3);   // pipe inner bars
                    writer.WriteLine(ps.InnerBarCount);
                    writer.WriteLine(ps.InnerTieDiameter);
                    writer.WriteLine(ps.InnerBarDiameter);
                    writer.WriteLine(ps.InnerCover);
                    writer.WriteLine(ps.InnerRotation);
                }
                else if (ps.Kind != 1 && ps.Kind != 4)
                {
                    // This branch is reached by Kind 3 shapes whose PipeCageSet is not 1 and by
                    // any Kind other than 1 to 4; the lone 0 tells the reader to move on to the
                    // next shape.
                    writer.WriteLine(0);   // no assignment
                }
                else
                {
                    // Kinds 1 and 4 share the web/flange layout: two tie values and six groups of
                    // four, 26 lines after the code.
                    writer.WriteLine(1);   // web/flange cage
                    writer.WriteLine(ps.WebTie);
                    writer.WriteLine(ps.FlangeTie);
                    for (int v = 1; v <= 4; v++) writer.WriteLine(ps.WebCorner[v]);
                    for (int v = 1; v <= 4; v++) writer.WriteLine(ps.WebEdgeN[v]);
                    for (int v = 1; v <= 4; v++) writer.WriteLine(ps.WebEdgeD[v]);
                    for (int v = 1; v <= 4; v++) writer.WriteLine(ps.FlangeCorner[v]);
                    for (int v = 1; v <= 4; v++) writer.WriteLine(ps.FlangeEdgeN[v]);
                    for (int v = 1; v <= 4; v++) writer.WriteLine(ps.FlangeEdgeD[v]);
                }
            }
        }

        public void ReadWorkingGeometry(Func<string> readLine)
        {
            if (readLine == null)
                throw new ArgumentNullException(nameof(readLine));

            // With a null or empty snapshot, this and every later count read as 0 from the null
            // line, and the method then stops at the profile check, leaving an empty document.
            BarsNumber = Convert.ToInt32(readLine());
            for (int i = 1; i <= BarsNumber; i++)
            {
                Bars item = new Bars();
                item.XR = Convert.ToDouble(readLine());
                item.YR = Convert.ToDouble(readLine());
                item.DR = Convert.ToDouble(readLine());
                item.InLine = Convert.ToInt32(readLine());
                item.InED = Convert.ToInt32(readLine());
                item.InREC = Convert.ToInt32(readLine());
                item.InCircle = Convert.ToInt32(readLine());
                item.Type = Convert.ToInt32(readLine());
                item.Corner = Convert.ToInt32(readLine());
                item.Material = Convert.ToInt32(readLine());
                Bar[i] = item;
            }

            // Line bars are read straight after bars, mirroring the writer; moving a section on
            // only one side shifts every later value.
            LineBarsNumber = Convert.ToInt32(readLine());
            for (int i = 1; i <= LineBarsNumber; i++)
            {
                LineBars item = new LineBars();
                item.X1R = Convert.ToDouble(readLine());
                item.Y1R = Convert.ToDouble(readLine());
                item.X2R = Convert.ToDouble(readLine());
                item.Y2R = Convert.ToDouble(readLine());
                item.DR = Convert.ToDouble(readLine());
                item.Distance = Convert.ToDouble(readLine());
                item.BarsNumbers = Convert.ToInt32(readLine());
                item.Material = Convert.ToInt32(readLine());
                LineBar[i] = item;
            }

            // This reads the RecLineBar count; the rectangles' count comes after all rectangle bar
            // entries.
            RecBarsNumber = Convert.ToInt32(readLine());
            for (int i = 1; i <= RecBarsNumber; i++)
            {
                RecLineBars item = new RecLineBars();
                item.InRecShape = Convert.ToInt32(readLine());
                item.InFlangedWallShape = Convert.ToInt32(readLine());
                item.InTeeShape = Convert.ToInt32(readLine());
                item.Width = Convert.ToDouble(readLine());
                item.Height = Convert.ToDouble(readLine());
                item.CenterX = Convert.ToDouble(readLine());
                item.CenterY = Convert.ToDouble(readLine());
                item.TIEDR = Convert.ToInt32(readLine());
                item.TIESh = Convert.ToDouble(readLine());
                item.Material = Convert.ToInt32(readLine());
                // The four edge records are read as eight values each, in the writer's order, for
                // 32 lines per entry.
                for (int j = 1; j <= 4; j++)
                {
                    item.EDX1R[j] = Convert.ToDouble(readLine());
                    item.EDY1R[j] = Convert.ToDouble(readLine());
                    item.EDX2R[j] = Convert.ToDouble(readLine());
                    item.EDY2R[j] = Convert.ToDouble(readLine());
                    item.EDBarsNumbers[j] = Convert.ToInt32(readLine());
                    item.EDDR[j] = Convert.ToInt32(readLine());
                    item.EDDistance[j] = Convert.ToDouble(readLine());
                    item.CORDR[j] = Convert.ToInt32(readLine());
                }
                RecLineBar[i] = item;
            }

            // Rectangles follow rectangle bars, as in the writer, each read as 9 scalars and 4 × 5
            // edge values.
            RecShapeNumber = Convert.ToInt32(readLine());
            for (int i = 1; i <= RecShapeNumber; i++)
            {
                RecShapes item = new RecShapes();
                item.ApplyedToRecBars = Convert.ToInt32(readLine());
                item.HasReinforcment = Convert.ToInt32(readLine());
                item.Width = Convert.ToDouble(readLine());
                item.Height = Convert.ToDouble(readLine());
                item.CenterX = Convert.ToDouble(readLine());
                item.CenterY = Convert.ToDouble(readLine());
                item.ConcreteMaterial = Convert.ToInt32(readLine());
                item.SteelMaterial = Convert.ToInt32(readLine());
                item.SteelMaterial2 = Convert.ToInt32(readLine());
                for (int j = 1; j <= 4; j++)
                {
                    item.EDX1R[j] = Convert.ToDouble(readLine());
                    item.EDY1R[j] = Convert.ToDouble(readLine());
                    item.EDX2R[j] = Convert.ToDouble(readLine());
                    item.EDY2R[j] = Convert.ToDouble(readLine());
                    item.EDCoverR[j] = Convert.ToDouble(readLine());
                }
                RecShape[i] = item;
            }

            // Each circle bar group reads 9 scalars and then 32 interleaved X/Y pairs.
            CircleBarsNumber = Convert.ToInt32(readLine());
            for (int i = 1; i <= CircleBarsNumber; i++)
            {
                CircleLineBars item = new CircleLineBars();
                item.InCircleShape = Convert.ToInt32(readLine());
                item.Diameter = Convert.ToDouble(readLine());
                item.CenterX = Convert.ToDouble(readLine());
                item.CenterY = Convert.ToDouble(readLine());
                item.BarsNumbers = Convert.ToInt32(readLine());
                item.DR = Convert.ToInt32(readLine());
                item.TIEDR = Convert.ToInt32(readLine());
                item.TIESh = Convert.ToDouble(readLine());
                item.Material = Convert.ToInt32(readLine());
                for (int j = 1; j <= 32; j++)
                {
                    item.PointXR[j] = Convert.ToDouble(readLine());
                    item.PointYR[j] = Convert.ToDouble(readLine());
                }
                CircleLineBar[i] = item;
            }

            // Circles use the same 73-line layout as circle bar groups.
            CircleShapeNumber = Convert.ToInt32(readLine());
            for (int i = 1; i <= CircleShapeNumber; i++)
            {
                CircleShapes item = new CircleShapes();
                item.ApplyedToCircleBars = Convert.ToInt32(readLine());
                item.HasReinforcment = Convert.ToInt32(readLine());
                item.Diameter = Convert.ToDouble(readLine());
                item.CenterX = Convert.ToDouble(readLine());
                item.CenterY = Convert.ToDouble(readLine());
                item.CoverR = Convert.ToDouble(readLine());
                item.ConcreteMaterial = Convert.ToInt32(readLine());
                item.SteelMaterial = Convert.ToInt32(readLine());
                item.SteelMaterial2 = Convert.ToInt32(readLine());
                for (int j = 1; j <= 32; j++)
                {
                    item.PointXR[j] = Convert.ToDouble(readLine());
                    item.PointYR[j] = Convert.ToDouble(readLine());
                }
                CircleShape[i] = item;
            }

            // Flanged walls read the reinforcement flag first, then the three links, then the
            // remaining fields in the writer's order.
            FlangedWallShapeNumber = Convert.ToInt32(readLine());
            for (int i = 1; i <= FlangedWallShapeNumber; i++)
            {
                FlangedWalls item = new FlangedWalls();
                item.HasReinforcment = Convert.ToInt32(readLine());
                for (int j = 1; j <= 3; j++) item.ApplyedToRecBars[j] = Convert.ToInt32(readLine());
                item.CenterX = Convert.ToDouble(readLine());
                item.CenterY = Convert.ToDouble(readLine());
                item.Length = Convert.ToDouble(readLine());
                item.StemWidth = Convert.ToDouble(readLine());
                item.LeftFlangWidth = Convert.ToDouble(readLine());
                item.LeftFlangLength = Convert.ToDouble(readLine());
                item.RightFlangWidth = Convert.ToDouble(readLine());
                item.RightFlangLength = Convert.ToDouble(readLine());
                item.LeftFlangEccen = Convert.ToDouble(readLine());
                item.RightFlangEccen = Convert.ToDouble(readLine());
                item.ED1CoverR = Convert.ToDouble(readLine());
                item.ED2CoverR = Convert.ToDouble(readLine());
                item.ED3CoverR = Convert.ToDouble(readLine());
                item.ED4CoverR = Convert.ToDouble(readLine());
                item.ED1LCoverR = Convert.ToDouble(readLine());
                item.ED2LCoverR = Convert.ToDouble(readLine());
                item.ED3LCoverR = Convert.ToDouble(readLine());
                item.ED4LCoverR = Convert.ToDouble(readLine());
                item.ED1RCoverR = Convert.ToDouble(readLine());
                item.ED2RCoverR = Convert.ToDouble(readLine());
                item.ED3RCoverR = Convert.ToDouble(readLine());
                item.ED4RCoverR = Convert.ToDouble(readLine());
                item.ConcreteMaterial = Convert.ToInt32(readLine());
                item.SteelMaterial = Convert.ToInt32(readLine());
                item.SteelMaterial2 = Convert.ToInt32(readLine());
                for (int j = 1; j <= 12; j++)
                {
                    item.PointXReal[j] = Convert.ToDouble(readLine());
                    item.PointYReal[j] = Convert.ToDouble(readLine());
                }
                FlangedWallShape[i] = item;
            }

            // Tees read two links, where flanged walls read three; a wrong link count would shift
            // every later value in the stream.
            TeeShapeNumber = Convert.ToInt32(readLine());
            for (int i = 1; i <= TeeShapeNumber; i++)
            {
                TeeShapes item = new TeeShapes();
                item.HasReinforcment = Convert.ToInt32(readLine());
                for (int j = 1; j <= 2; j++) item.ApplyedToRecBars[j] = Convert.ToInt32(readLine());
                item.CenterX = Convert.ToDouble(readLine());
                item.CenterY = Convert.ToDouble(readLine());
                item.Height = Convert.ToDouble(readLine());
                item.FlangWidth = Convert.ToDouble(readLine());
                item.FlangThickness = Convert.ToDouble(readLine());
                item.WebThickness = Convert.ToDouble(readLine());
                item.ED1CoverR = Convert.ToDouble(readLine());
                item.ED2CoverR = Convert.ToDouble(readLine());
                item.ED3CoverR = Convert.ToDouble(readLine());
                item.ED4CoverR = Convert.ToDouble(readLine());
                item.ED1cCoverR = Convert.ToDouble(readLine());
                item.ED2cCoverR = Convert.ToDouble(readLine());
                item.ED3cCoverR = Convert.ToDouble(readLine());
                item.ED4cCoverR = Convert.ToDouble(readLine());
                item.ConcreteMaterial = Convert.ToInt32(readLine());
                item.SteelMaterial = Convert.ToInt32(readLine());
                item.SteelMaterial2 = Convert.ToInt32(readLine());
                for (int j = 1; j <= 8; j++)
                {
                    item.PointXReal[j] = Convert.ToDouble(readLine());
                    item.PointYReal[j] = Convert.ToDouble(readLine());
                }
                TeeShape[i] = item;
            }

            // After clips, the stream holds either nothing more or the profile section.
            ClipsNumber = Convert.ToInt32(readLine());
            for (int i = 1; i <= ClipsNumber; i++)
            {
                Clips item = new Clips();
                item.X1R = Convert.ToDouble(readLine());
                item.Y1R = Convert.ToDouble(readLine());
                item.X2R = Convert.ToDouble(readLine());
                item.Y2R = Convert.ToDouble(readLine());
                item.DR = Convert.ToInt32(readLine());
                item.DR1 = Convert.ToInt32(readLine());
                item.DR2 = Convert.ToInt32(readLine());
                item.Type = Convert.ToInt32(readLine());
                Clip[i] = item;
            }

            // ★ Geometry streams may end before the profile section. Only consume the
            //   profile/REBAR block when it is present.
            string pnLine = readLine();
            // IsNullOrEmpty covers both an ended stream (null) and a blank line; either one leaves
            // no profile shapes and skips the REBAR and LCAGE blocks.
            if (string.IsNullOrEmpty(pnLine))
            {
                ProfileShapeNumber = 0;
                return;
            }
            // From here on a profile count is present, so the ten lines of each shape must follow.
            ProfileShapeNumber = Convert.ToInt32(pnLine);
            for (int i = 1; i <= ProfileShapeNumber; i++)
            {
                ProfileShapes item = new ProfileShapes();
                item.Kind = Convert.ToInt32(readLine());
                item.CenterX = Convert.ToDouble(readLine());
                item.CenterY = Convert.ToDouble(readLine());
                item.Width = Convert.ToDouble(readLine());
                item.Height = Convert.ToDouble(readLine());
                item.Thickness = Convert.ToDouble(readLine());
                item.Thickness2 = Convert.ToDouble(readLine());
                item.ConcreteMaterial = Convert.ToInt32(readLine());
                item.SteelMaterial = Convert.ToInt32(readLine());
                item.SteelMaterial2 = Convert.ToInt32(readLine());
                // Rebuild runs once the shape's geometry and materials are set, and before any
                // reinforcement values from the later blocks are applied.
                item.Rebuild();
                ProfileShape[i] = item;
            }

            // ★ Optional REBAR block.
            string marker = readLine();
            // Any other value, including null at the end of the stream, leaves each profile shape
            // with the reinforcement values that a new ProfileShapes starts with.
            if (marker == "REBAR")
            {
                int rn = Convert.ToInt32(readLine());
                // The loop stops at the smaller of rn and the profile count, and updates the
                // objects created above rather than creating new ones.
                for (int i = 1; i <= rn && i <= ProfileShapeNumber; i++)
                {
                    ProfileShapes item = ProfileShape[i];
                    item.HasReinforcement = Convert.ToInt32(readLine());
                    item.Cover = Convert.ToDouble(readLine());
                    item.BarDiameter = Convert.ToDouble(readLine());
                    item.BarsPerEdge = Convert.ToInt32(readLine());
                    item.TieDiameter = Convert.ToDouble(readLine());
                    item.TieSpacing = Convert.ToDouble(readLine());
                    // BuildReinforcement runs for each shape right after its six reinforcement
                    // values are set, and runs again if a cage record for that shape follows.
                    item.BuildReinforcement();
                }
                string lcageMarker = readLine();
                // LCAGE is looked for only inside a REBAR block, so without REBAR the cage data is
                // never read.
                if (lcageMarker == "LCAGE")
                {
                    int ln = Convert.ToInt32(readLine());
                    for (int i = 1; i <= ln && i <= ProfileShapeNumber; i++)
                    {
                        // The cage code read from the stream chooses the layout, not item.Kind.
                        // Code 0, or any code not listed below, reads nothing more for this shape.
                        int kind = Convert.ToInt32(readLine());
                        ProfileShapes item = ProfileShape[i];
                        if (kind == 2)
                        {
                            for (int e = 1; e <= 4; e++)
                            {
                                // Each of the four box cages reads one tie value and then three
                                // groups of four, 13 lines each.
                                item.BoxTie[e] = Convert.ToInt32(readLine());
                                for (int v = 1; v <= 4; v++) item.BoxCorner[e, v] = Convert.ToInt32(readLine());
                                for (int v = 1; v <= 4; v++) item.BoxEdgeN[e, v] = Convert.ToInt32(readLine());
                                for (int v = 1; v <= 4; v++) item.BoxEdgeD[e, v] = Convert.ToInt32(readLine());
                            }
                            // A restored box cage always gets BoxCageSet = 1, because the writer
                            // emits code 2 for every Kind 2 shape, set or not.
                            item.BoxCageSet = 1; item.BuildReinforcement();
                        }
                        else if (kind == 3)
                        {
                            // Five pipe inner-bar values are read, in the same order the writer
                            // emits them.
                            item.InnerBarCount     = Convert.ToInt32(readLine());
                            item.InnerTieDiameter  = Convert.ToDouble(readLine());
                            item.InnerBarDiameter  = Convert.ToDouble(readLine());
                            item.InnerCover        = Convert.ToDouble(readLine());
                            item.InnerRotation     = Convert.ToDouble(readLine());
                            // Setting PipeCageSet to 1 means that, for a Kind 3 shape, the next
                            // write emits code 3 and this data again.
                            item.PipeCageSet       = 1; item.BuildReinforcement();
                        }
                        else if (kind == 1)
                        {
                            // Code 1 reads two ties and six groups of four, 26 values, the layout
                            // the writer uses for Kinds 1 and 4.
                            item.WebTie    = Convert.ToInt32(readLine());
                            item.FlangeTie = Convert.ToInt32(readLine());
                            for (int v = 1; v <= 4; v++) item.WebCorner[v]   = Convert.ToInt32(readLine());
                            for (int v = 1; v <= 4; v++) item.WebEdgeN[v]    = Convert.ToInt32(readLine());
                            for (int v = 1; v <= 4; v++) item.WebEdgeD[v]    = Convert.ToInt32(readLine());
                            for (int v = 1; v <= 4; v++) item.FlangeCorner[v] = Convert.ToInt32(readLine());
                            for (int v = 1; v <= 4; v++) item.FlangeEdgeN[v]  = Convert.ToInt32(readLine());
                            for (int v = 1; v <= 4; v++) item.FlangeEdgeD[v]  = Convert.ToInt32(readLine());
                            // The shape is marked with LCageSet = 1 and its reinforcement is
                            // rebuilt with the cage values just read.
                            item.LCageSet = 1; item.BuildReinforcement();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Serialises the current geometry into one string through WriteWorkingGeometry.
        /// StringWriter ends each value with Environment.NewLine, which StringReader.ReadLine in
        /// RestoreSnapshot splits on, so the two round-trip line by line.
        /// </summary>
        public string CaptureSnapshot()
        {
            StringBuilder sb = new StringBuilder();
            using (StringWriter writer = new StringWriter(sb))
                WriteWorkingGeometry(writer);
            return sb.ToString();
        }

        public void RestoreSnapshot(string snapshot)
        {
            // A null snapshot is read as empty text, and ReadWorkingGeometry turns that into an
            // empty document because every count parses from a null line to 0. Lines after the
            // last block the reader needs are ignored.
            using (StringReader reader = new StringReader(snapshot ?? string.Empty))
                ReadWorkingGeometry(() => reader.ReadLine());
        }

        /// <summary>
        /// Empties the document by zeroing every count and resetting TypeToDesign to 1. The array
        /// slots keep their old objects, which stay unused because every loop stops at its count.
        /// FiberLineCount1, FiberLineCount2 and FiberAngle are not reset.
        /// </summary>
        public void ClearGeometry()
        {
            BarsNumber = 0;
            LineBarsNumber = 0;
            ClipsNumber = 0;
            RecBarsNumber = 0;
            RecShapeNumber = 0;
            CircleBarsNumber = 0;
            CircleShapeNumber = 0;
            FlangedWallShapeNumber = 0;
            TeeShapeNumber = 0;
            ProfileShapeNumber = 0;
            TypeToDesign = 1;
        }
    }
}
