/*
 * Keeps one cross-section's bars, line bars, rectangular bars, rectangular shapes, clips and four
 * extended shape kinds in typed lists, and exposes the first five to index-based callers through
 * per-field facades that read and write those same list entries. Count properties and the Ensure
 * methods size the lists, using 1-based indices. CopyFrom first sizes this section's lists from
 * the source counts, then copies values through the facades, then copies the circle, flanged-wall
 * and tee lists field by field. WriteExtendedShapes and ReadExtendedShapes store those four lists
 * as one value per text line. The static block methods wrap the layouts of sections 1 to
 * sectionCount behind a tag line, so files without the tag still load.
 */
using System;
using System.Collections.Generic;

using MIBEZO.Core.Model;
using static MIBEZO.AmsProjectFileIO;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Holds one section's reinforcement. The legacy-style indexed facades read and write the typed
    /// lists underneath, and the four extended shape types are saved as a separate tagged block.
    /// </summary>
    public class StructuralSectionDesigner
    {
        // Legacy counts for bars, line bars and rectangular bars. Count setters grow/trim the typed lists below.
        private int _barsNumber;
        private int _lineBarsNumber;
        private int _recBarsNumber;
        // Counts for rectangular shapes and clips.
        private int _recShapeNumber;
        /// <summary>
        /// Backs ClipsNumber. Like the other count fields, it is stored by the property setter
        /// before the list is resized, so the getter returns the last value assigned, not the list
        /// length.
        /// </summary>
        private int _clipsNumber;
        /// <summary>
        /// Backing counts for CircleBarsNumber, CircleShapeNumber, FlangedWallShapeNumber and
        /// TeeShapeNumber. These lists have no facades and are reached only through those
        /// properties, the Ensure methods, CopyExtendedShapesFrom and the read and write methods.
        /// </summary>
        private int _circleBarsNumber;
        private int _circleShapeNumber;
        private int _flangedWallShapeNumber;
        private int _teeShapeNumber;
        /// Typed bar facades (direct assignment).
        public SectionDesignerBarDoubleFacade BarsXR;
        public SectionDesignerBarDoubleFacade BarsYR;
        public SectionDesignerBarDoubleFacade BarsDR;
        /// <summary>
        /// These seven are int facades over Bars, each mapped to the field of the same name without
        /// its Bars prefix.
        /// </summary>
        public SectionDesignerBarIntFacade BarsInLine;
        public SectionDesignerBarIntFacade BarsInED;
        public SectionDesignerBarIntFacade BarsInREC;
        public SectionDesignerBarIntFacade BarsInCircle;
        public SectionDesignerBarIntFacade BarsType;
        public SectionDesignerBarIntFacade BarsCorner;
        public SectionDesignerBarIntFacade BarsMaterial;
        /// Typed line-bar facade (direct assignment).
        public SectionDesignerLineBarDoubleFacade LineBarsX1R;
        public SectionDesignerLineBarDoubleFacade LineBarsY1R;
        public SectionDesignerLineBarDoubleFacade LineBarsX2R;
        public SectionDesignerLineBarDoubleFacade LineBarsY2R;
        public SectionDesignerLineBarDoubleFacade LineBarsDR;
        public SectionDesignerLineBarDoubleFacade LineBarsDistance;
        /// <summary>
        /// Only BarsNumbers and Material are integer fields on a line bar; the other six line-bar
        /// facades carry doubles.
        /// </summary>
        public SectionDesignerLineBarIntFacade LineBarsBarsNumbers;
        public SectionDesignerLineBarIntFacade LineBarsMaterial;
        /// Typed rec-bar facades (direct assignment).
        public SectionDesignerRecBarIntFacade RecLineBarsInRecShape;
        public SectionDesignerRecBarIntFacade RecLineBarsInFlangedWallShape;
        public SectionDesignerRecBarIntFacade RecLineBarsInTeeShape;
        public SectionDesignerRecBarDoubleFacade RecLineBarsWidth;
        public SectionDesignerRecBarDoubleFacade RecLineBarsHeight;
        public SectionDesignerRecBarDoubleFacade RecLineBarsCenterX;
        public SectionDesignerRecBarDoubleFacade RecLineBarsCenterY;
        /// <summary>
        /// RecLineBarsTIEDR maps to the integer TieDiameter, while RecLineBarsTIESh maps to the
        /// double TieSpacing.
        /// </summary>
        public SectionDesignerRecBarIntFacade RecLineBarsTIEDR;
        public SectionDesignerRecBarDoubleFacade RecLineBarsTIESh;
        public SectionDesignerRecBarIntFacade RecLineBarsMaterial;
        /// Typed rec-bar edge facades (direct assignment).
        public SectionDesignerRecBarEdgeDoubleFacade RecLineBarsEDX1R;
        public SectionDesignerRecBarEdgeDoubleFacade RecLineBarsEDY1R;
        public SectionDesignerRecBarEdgeDoubleFacade RecLineBarsEDX2R;
        public SectionDesignerRecBarEdgeDoubleFacade RecLineBarsEDY2R;
        /// <summary>
        /// EDBarsNumbers, EDDR and CORDR are integer edge fields; EDDR maps to the edge Diameter
        /// and CORDR to CornerDiameter.
        /// </summary>
        public SectionDesignerRecBarEdgeIntFacade RecLineBarsEDBarsNumbers;
        public SectionDesignerRecBarEdgeIntFacade RecLineBarsEDDR;
        public SectionDesignerRecBarEdgeDoubleFacade RecLineBarsEDDistance;
        public SectionDesignerRecBarEdgeIntFacade RecLineBarsCORDR;
        /// Typed rec-shape facades (direct assignment).
        public SectionDesignerRecShapeIntFacade RecShapesApplyedToRecBars;
        public SectionDesignerRecShapeIntFacade RecShapesHasReinforcment;
        public SectionDesignerRecShapeDoubleFacade RecShapesWidth;
        public SectionDesignerRecShapeDoubleFacade RecShapesHeight;
        public SectionDesignerRecShapeDoubleFacade RecShapesCenterX;
        public SectionDesignerRecShapeDoubleFacade RecShapesCenterY;
        public SectionDesignerRecShapeIntFacade RecShapesConcreteMaterial;
        public SectionDesignerRecShapeIntFacade RecShapesSteelMaterial;
        public SectionDesignerRecShapeIntFacade RecShapesSteelMaterial2;
        /// Typed rec-shape edge facades (direct assignment).
        public SectionDesignerRecShapeEdgeDoubleFacade RecShapesEDX1R;
        public SectionDesignerRecShapeEdgeDoubleFacade RecShapesEDY1R;
        public SectionDesignerRecShapeEdgeDoubleFacade RecShapesEDX2R;
        public SectionDesignerRecShapeEdgeDoubleFacade RecShapesEDY2R;
        public SectionDesignerRecShapeEdgeDoubleFacade RecShapesEDCoverR;
        /// Typed clip facades (direct assignment).
        public SectionDesignerClipDoubleFacade ClipsX1R;
        public SectionDesignerClipDoubleFacade ClipsY1R;
        public SectionDesignerClipDoubleFacade ClipsX2R;
        public SectionDesignerClipDoubleFacade ClipsY2R;
        public SectionDesignerClipDoubleFacade ClipsDR;
        public SectionDesignerClipDoubleFacade ClipsDR1;
        public SectionDesignerClipDoubleFacade ClipsDR2;
        public SectionDesignerClipIntFacade ClipsType;

        /// <summary>
        /// Setting the count resizes Bars to exactly that many entries. Growing appends new default
        /// bars and trimming drops entries from the end, so data past the new count is lost.
        /// </summary>
        public int BarsNumber
        {
            // Returns the stored count. It can differ from Bars.Count, because EnsureBar and the
            // facades can add entries without updating this field.
            get => _barsNumber;
            set
            {
                // The field is written first, so the getter reports the new value even though the
                // list is resized afterwards.
                _barsNumber = value;
                // EnsureCount and then TrimCount run with the same value, which matches the list
                // length to the count in both directions. For example, with five bars and value 3,
                // bars four and five are dropped; with value 7, two new default bars are appended
                // after the existing five.
                LegacyListHelper.EnsureCount(Bars, value, () => new StructuralSectionDesignerBar());
                LegacyListHelper.TrimCount(Bars, value);
            }
        }
        /// <summary>
        /// Same pattern as BarsNumber, applied to LineBars with new default line bars.
        /// </summary>
        public int LineBarsNumber
        {
            get => _lineBarsNumber;
            set
            {
                _lineBarsNumber = value;
                LegacyListHelper.EnsureCount(LineBars, value, () => new StructuralSectionDesignerLineBar());
                LegacyListHelper.TrimCount(LineBars, value);
            }
        }
        /// <summary>
        /// Same pattern as BarsNumber, applied to RecBars; trimming also discards the edge data
        /// held by the dropped rectangular bars.
        /// </summary>
        public int RecBarsNumber
        {
            get => _recBarsNumber;
            set
            {
                _recBarsNumber = value;
                LegacyListHelper.EnsureCount(RecBars, value, () => new StructuralSectionDesignerRecBar());
                LegacyListHelper.TrimCount(RecBars, value);
            }
        }
        /// <summary>
        /// Same pattern as BarsNumber, applied to RecShapes.
        /// </summary>
        public int RecShapeNumber
        {
            get => _recShapeNumber;
            set
            {
                _recShapeNumber = value;
                LegacyListHelper.EnsureCount(RecShapes, value, () => new StructuralSectionDesignerRecShape());
                LegacyListHelper.TrimCount(RecShapes, value);
            }
        }
        /// <summary>
        /// Same pattern as BarsNumber, applied to Clips.
        /// </summary>
        public int ClipsNumber
        {
            get => _clipsNumber;
            set
            {
                _clipsNumber = value;
                LegacyListHelper.EnsureCount(Clips, value, () => new StructuralSectionDesignerClip());
                LegacyListHelper.TrimCount(Clips, value);
            }
        }
        // Typed bar/line-bar/rec-bar/rec-shape/clip and extended shape lists. The count setters grow/trim these.
        public List<StructuralSectionDesignerBar> Bars { get; } = new List<StructuralSectionDesignerBar>();
        public List<StructuralSectionDesignerLineBar> LineBars { get; } = new List<StructuralSectionDesignerLineBar>();
        public List<StructuralSectionDesignerRecBar> RecBars { get; } = new List<StructuralSectionDesignerRecBar>();
        public List<StructuralSectionDesignerRecShape> RecShapes { get; } = new List<StructuralSectionDesignerRecShape>();
        public List<StructuralSectionDesignerClip> Clips { get; } = new List<StructuralSectionDesignerClip>();
        /// <summary>
        /// The extended lists below are reached by no facade. Their data is filled only through the
        /// typed objects and the extended read and copy methods.
        /// </summary>
        public List<StructuralSectionDesignerCircleBar> CircleBars
        { get; } = new List<StructuralSectionDesignerCircleBar>();
        public List<StructuralSectionDesignerCircleShape> CircleShapes
        { get; } = new List<StructuralSectionDesignerCircleShape>();
        public List<StructuralSectionDesignerFlangedWall> FlangedWalls
        { get; } = new List<StructuralSectionDesignerFlangedWall>();
        public List<StructuralSectionDesignerTeeShape> TeeShapes
        { get; } = new List<StructuralSectionDesignerTeeShape>();

        /// <summary>
        /// Every facade is bound to this instance and to one field of one element type. Each index
        /// reaches the matching typed list entry, so facades and lists always show the same data.
        /// </summary>
        public StructuralSectionDesigner()
        {
            // Each facade gets this section plus a getter and setter lambda for one field of an
            // element. The lambdas take the element itself, so the facade has to find the entry
            // for an index on its own.
            BarsXR = new SectionDesignerBarDoubleFacade(this, b => b.X, (b, v) => b.X = v);
            BarsYR = new SectionDesignerBarDoubleFacade(this, b => b.Y, (b, v) => b.Y = v);
            // The DR suffix maps to the bar's Diameter field.
            BarsDR = new SectionDesignerBarDoubleFacade(this, b => b.Diameter, (b, v) => b.Diameter = v);
            BarsInLine = new SectionDesignerBarIntFacade(this, b => b.InLine, (b, v) => b.InLine = v);
            BarsInED = new SectionDesignerBarIntFacade(this, b => b.InED, (b, v) => b.InED = v);
            BarsInREC = new SectionDesignerBarIntFacade(this, b => b.InREC, (b, v) => b.InREC = v);
            BarsInCircle = new SectionDesignerBarIntFacade(this, b => b.InCircle, (b, v) => b.InCircle = v);
            BarsType = new SectionDesignerBarIntFacade(this, b => b.Type, (b, v) => b.Type = v);
            BarsCorner = new SectionDesignerBarIntFacade(this, b => b.Corner, (b, v) => b.Corner = v);
            BarsMaterial = new SectionDesignerBarIntFacade(this, b => b.Material, (b, v) => b.Material = v);

            // Line-bar facades follow the same scheme, with the lambdas receiving a
            // StructuralSectionDesignerLineBar.
            LineBarsX1R = new SectionDesignerLineBarDoubleFacade(this, b => b.X1, (b, v) => b.X1 = v);
            LineBarsY1R = new SectionDesignerLineBarDoubleFacade(this, b => b.Y1, (b, v) => b.Y1 = v);
            LineBarsX2R = new SectionDesignerLineBarDoubleFacade(this, b => b.X2, (b, v) => b.X2 = v);
            LineBarsY2R = new SectionDesignerLineBarDoubleFacade(this, b => b.Y2, (b, v) => b.Y2 = v);
            LineBarsDR = new SectionDesignerLineBarDoubleFacade(this, b => b.Diameter, (b, v) => b.Diameter = v);
            LineBarsDistance = new SectionDesignerLineBarDoubleFacade(this, b => b.Distance, (b, v) => b.Distance = v);
            LineBarsBarsNumbers = new SectionDesignerLineBarIntFacade(this, b => b.BarsNumbers, (b, v) => b.BarsNumbers = v);
            LineBarsMaterial = new SectionDesignerLineBarIntFacade(this, b => b.Material, (b, v) => b.Material = v);

            // These lambdas receive a rectangular bar from RecBars. InRecShape, InFlangedWallShape
            // and InTeeShape are plain integer fields copied as they stand.
            RecLineBarsInRecShape = new SectionDesignerRecBarIntFacade(this, r => r.InRecShape, (r, v) => r.InRecShape = v);
            RecLineBarsInFlangedWallShape = new SectionDesignerRecBarIntFacade(this, r => r.InFlangedWallShape, (r, v) => r.InFlangedWallShape = v);
            RecLineBarsInTeeShape = new SectionDesignerRecBarIntFacade(this, r => r.InTeeShape, (r, v) => r.InTeeShape = v);
            RecLineBarsWidth = new SectionDesignerRecBarDoubleFacade(this, r => r.Width, (r, v) => r.Width = v);
            RecLineBarsHeight = new SectionDesignerRecBarDoubleFacade(this, r => r.Height, (r, v) => r.Height = v);
            RecLineBarsCenterX = new SectionDesignerRecBarDoubleFacade(this, r => r.CenterX, (r, v) => r.CenterX = v);
            RecLineBarsCenterY = new SectionDesignerRecBarDoubleFacade(this, r => r.CenterY, (r, v) => r.CenterY = v);
            // TIEDR reads and writes TieDiameter, and TIESh reads and writes TieSpacing.
            RecLineBarsTIEDR = new SectionDesignerRecBarIntFacade(this, r => r.TieDiameter, (r, v) => r.TieDiameter = v);
            RecLineBarsTIESh = new SectionDesignerRecBarDoubleFacade(this, r => r.TieSpacing, (r, v) => r.TieSpacing = v);
            RecLineBarsMaterial = new SectionDesignerRecBarIntFacade(this, r => r.Material, (r, v) => r.Material = v);

            // The edge lambdas receive an edge object rather than the rectangular bar, so the
            // two-index facade resolves both the bar and its edge.
            RecLineBarsEDX1R = new SectionDesignerRecBarEdgeDoubleFacade(this, e => e.X1, (e, v) => e.X1 = v);
            RecLineBarsEDY1R = new SectionDesignerRecBarEdgeDoubleFacade(this, e => e.Y1, (e, v) => e.Y1 = v);
            RecLineBarsEDX2R = new SectionDesignerRecBarEdgeDoubleFacade(this, e => e.X2, (e, v) => e.X2 = v);
            RecLineBarsEDY2R = new SectionDesignerRecBarEdgeDoubleFacade(this, e => e.Y2, (e, v) => e.Y2 = v);
            RecLineBarsEDBarsNumbers = new SectionDesignerRecBarEdgeIntFacade(this, e => e.BarsNumbers, (e, v) => e.BarsNumbers = v);
            // EDDR maps to the edge Diameter, an integer, unlike the double DR facades of bars and
            // line bars.
            RecLineBarsEDDR = new SectionDesignerRecBarEdgeIntFacade(this, e => e.Diameter, (e, v) => e.Diameter = v);
            RecLineBarsEDDistance = new SectionDesignerRecBarEdgeDoubleFacade(this, e => e.Distance, (e, v) => e.Distance = v);
            // CORDR maps to the edge CornerDiameter.
            RecLineBarsCORDR = new SectionDesignerRecBarEdgeIntFacade(this, e => e.CornerDiameter, (e, v) => e.CornerDiameter = v);

            // The facade names keep their spelling, while the fields they map to are
            // AppliedToRecBars and HasReinforcement.
            RecShapesApplyedToRecBars = new SectionDesignerRecShapeIntFacade(this, s => s.AppliedToRecBars, (s, v) => s.AppliedToRecBars = v);
            RecShapesHasReinforcment = new SectionDesignerRecShapeIntFacade(this, s => s.HasReinforcement, (s, v) => s.HasReinforcement = v);
            RecShapesWidth = new SectionDesignerRecShapeDoubleFacade(this, s => s.Width, (s, v) => s.Width = v);
            RecShapesHeight = new SectionDesignerRecShapeDoubleFacade(this, s => s.Height, (s, v) => s.Height = v);
            RecShapesCenterX = new SectionDesignerRecShapeDoubleFacade(this, s => s.CenterX, (s, v) => s.CenterX = v);
            RecShapesCenterY = new SectionDesignerRecShapeDoubleFacade(this, s => s.CenterY, (s, v) => s.CenterY = v);
            RecShapesConcreteMaterial = new SectionDesignerRecShapeIntFacade(this, s => s.ConcreteMaterial, (s, v) => s.ConcreteMaterial = v);
            RecShapesSteelMaterial = new SectionDesignerRecShapeIntFacade(this, s => s.SteelMaterial, (s, v) => s.SteelMaterial = v);
            RecShapesSteelMaterial2 = new SectionDesignerRecShapeIntFacade(this, s => s.SteelMaterial2, (s, v) => s.SteelMaterial2 = v);
            // Rectangular-shape edges use the same two-index form as the rectangular-bar edges.
            RecShapesEDX1R = new SectionDesignerRecShapeEdgeDoubleFacade(this, e => e.X1, (e, v) => e.X1 = v);
            RecShapesEDY1R = new SectionDesignerRecShapeEdgeDoubleFacade(this, e => e.Y1, (e, v) => e.Y1 = v);
            RecShapesEDX2R = new SectionDesignerRecShapeEdgeDoubleFacade(this, e => e.X2, (e, v) => e.X2 = v);
            RecShapesEDY2R = new SectionDesignerRecShapeEdgeDoubleFacade(this, e => e.Y2, (e, v) => e.Y2 = v);
            // EDCoverR maps to the edge Cover field.
            RecShapesEDCoverR = new SectionDesignerRecShapeEdgeDoubleFacade(this, e => e.Cover, (e, v) => e.Cover = v);

            // Clip facades map X1, Y1, X2, Y2, DR, DR1 and DR2 to fields of the same names.
            ClipsX1R = new SectionDesignerClipDoubleFacade(this, c => c.X1, (c, v) => c.X1 = v);
            ClipsY1R = new SectionDesignerClipDoubleFacade(this, c => c.Y1, (c, v) => c.Y1 = v);
            ClipsX2R = new SectionDesignerClipDoubleFacade(this, c => c.X2, (c, v) => c.X2 = v);
            ClipsY2R = new SectionDesignerClipDoubleFacade(this, c => c.Y2, (c, v) => c.Y2 = v);
            ClipsDR = new SectionDesignerClipDoubleFacade(this, c => c.DR, (c, v) => c.DR = v);
            ClipsDR1 = new SectionDesignerClipDoubleFacade(this, c => c.DR1, (c, v) => c.DR1 = v);
            ClipsDR2 = new SectionDesignerClipDoubleFacade(this, c => c.DR2, (c, v) => c.DR2 = v);
            // Type is the only clip field read and written as an integer.
            ClipsType = new SectionDesignerClipIntFacade(this, c => c.Type, (c, v) => c.Type = v);
        }

        /// <summary>
        /// The legacy index is 1-based. EnsureCount grows the list to at least legacyIndex entries
        /// before the index is converted, so any index of 1 or more returns an entry, creating
        /// blank ones as needed. The count field is not updated.
        /// </summary>
        internal StructuralSectionDesignerBar EnsureBar(int legacyIndex)
        {
            // Example: with Bars empty, EnsureBar(3) leaves three entries and returns the third,
            // while BarsNumber stays 0. A later BarsNumber assignment resizes the list to the
            // assigned value.
            LegacyListHelper.EnsureCount(Bars, legacyIndex, () => new StructuralSectionDesignerBar());
            // Indexing happens only after the list has been grown, so for an index of 1 or more
            // the lookup stays inside the list.
            return Bars[JaezAamoodLegacyIndex.ToZeroBased(legacyIndex)];
        }

        /// <summary>
        /// Same as EnsureBar, applied to LineBars.
        /// </summary>
        internal StructuralSectionDesignerLineBar EnsureLineBar(int legacyIndex)
        {
            LegacyListHelper.EnsureCount(LineBars, legacyIndex, () => new StructuralSectionDesignerLineBar());
            return LineBars[JaezAamoodLegacyIndex.ToZeroBased(legacyIndex)];
        }

        /// <summary>
        /// Same as EnsureBar, applied to RecBars.
        /// </summary>
        internal StructuralSectionDesignerRecBar EnsureRecBar(int legacyIndex)
        {
            LegacyListHelper.EnsureCount(RecBars, legacyIndex, () => new StructuralSectionDesignerRecBar());
            return RecBars[JaezAamoodLegacyIndex.ToZeroBased(legacyIndex)];
        }

        /// <summary>
        /// Same as EnsureBar, applied to RecShapes.
        /// </summary>
        internal StructuralSectionDesignerRecShape EnsureRecShape(int legacyIndex)
        {
            LegacyListHelper.EnsureCount(RecShapes, legacyIndex, () => new StructuralSectionDesignerRecShape());
            return RecShapes[JaezAamoodLegacyIndex.ToZeroBased(legacyIndex)];
        }

        /// <summary>
        /// Same as EnsureBar, applied to Clips.
        /// </summary>
        internal StructuralSectionDesignerClip EnsureClip(int legacyIndex)
        {
            LegacyListHelper.EnsureCount(Clips, legacyIndex, () => new StructuralSectionDesignerClip());
            return Clips[JaezAamoodLegacyIndex.ToZeroBased(legacyIndex)];
        }

        /// <summary>
        /// Makes this section take the source's counts and values. Values are written into this
        /// section's own entries through its facades, and the extended lists are copied field by
        /// field afterwards.
        /// </summary>
        public void CopyFrom(StructuralSectionDesigner source)
        {
            // A null source returns before any count or list is touched, so this section stays as
            // it was.
            if (source == null)
            {
                return;
            }

            // The counts are set first so the typed lists are sized to the source before the
            // facade copies below run.
            BarsNumber = source.BarsNumber;
            LineBarsNumber = source.LineBarsNumber;
            RecBarsNumber = source.RecBarsNumber;
            RecShapeNumber = source.RecShapeNumber;
            // After these five assignments, each of the five lists here is sized by its count, as
            // the setters match list length to the count.
            ClipsNumber = source.ClipsNumber;

            // The legacy facades are copied for 1-based indices 1 to 99 no matter how large the
            // counts are, and edge values for four edges per index.
            for (int i = 1; i <= 99; i++)
            {
                // Each statement reads one field at index i through the source facade and writes
                // it through this section's facade of the same name, so the field pairing comes
                // from the constructor's lambdas.
                BarsXR[i] = source.BarsXR[i];
                BarsYR[i] = source.BarsYR[i];
                BarsDR[i] = source.BarsDR[i];
                BarsInLine[i] = source.BarsInLine[i];
                BarsInED[i] = source.BarsInED[i];
                BarsInREC[i] = source.BarsInREC[i];
                BarsInCircle[i] = source.BarsInCircle[i];
                BarsType[i] = source.BarsType[i];
                BarsCorner[i] = source.BarsCorner[i];
                BarsMaterial[i] = source.BarsMaterial[i];

                // Line-bar values for index i, the same way as the bar values above.
                LineBarsX1R[i] = source.LineBarsX1R[i];
                LineBarsY1R[i] = source.LineBarsY1R[i];
                LineBarsX2R[i] = source.LineBarsX2R[i];
                LineBarsY2R[i] = source.LineBarsY2R[i];
                LineBarsDR[i] = source.LineBarsDR[i];
                LineBarsDistance[i] = source.LineBarsDistance[i];
                LineBarsBarsNumbers[i] = source.LineBarsBarsNumbers[i];
                LineBarsMaterial[i] = source.LineBarsMaterial[i];

                // Rectangular-bar values, including the InRecShape, InFlangedWallShape and
                // InTeeShape fields, copied as plain integers.
                RecLineBarsInRecShape[i] = source.RecLineBarsInRecShape[i];
                RecLineBarsInFlangedWallShape[i] = source.RecLineBarsInFlangedWallShape[i];
                RecLineBarsInTeeShape[i] = source.RecLineBarsInTeeShape[i];
                RecLineBarsWidth[i] = source.RecLineBarsWidth[i];
                RecLineBarsHeight[i] = source.RecLineBarsHeight[i];
                RecLineBarsCenterX[i] = source.RecLineBarsCenterX[i];
                RecLineBarsCenterY[i] = source.RecLineBarsCenterY[i];
                RecLineBarsTIEDR[i] = source.RecLineBarsTIEDR[i];
                RecLineBarsTIESh[i] = source.RecLineBarsTIESh[i];
                RecLineBarsMaterial[i] = source.RecLineBarsMaterial[i];

                // Rectangular-shape values, including both steel material fields.
                RecShapesApplyedToRecBars[i] = source.RecShapesApplyedToRecBars[i];
                RecShapesHasReinforcment[i] = source.RecShapesHasReinforcment[i];
                RecShapesWidth[i] = source.RecShapesWidth[i];
                RecShapesHeight[i] = source.RecShapesHeight[i];
                RecShapesCenterX[i] = source.RecShapesCenterX[i];
                RecShapesCenterY[i] = source.RecShapesCenterY[i];
                RecShapesConcreteMaterial[i] = source.RecShapesConcreteMaterial[i];
                RecShapesSteelMaterial[i] = source.RecShapesSteelMaterial[i];
                RecShapesSteelMaterial2[i] = source.RecShapesSteelMaterial2[i];

                // Clip values; the seven coordinate and DR fields are doubles and Type is an
                // integer.
                ClipsX1R[i] = source.ClipsX1R[i];
                ClipsY1R[i] = source.ClipsY1R[i];
                ClipsX2R[i] = source.ClipsX2R[i];
                ClipsY2R[i] = source.ClipsY2R[i];
                ClipsDR[i] = source.ClipsDR[i];
                ClipsDR1[i] = source.ClipsDR1[i];
                ClipsDR2[i] = source.ClipsDR2[i];
                ClipsType[i] = source.ClipsType[i];

                // Edge values are copied for edges 1 to 4 of each index. For one edge facade that
                // is 99 × 4 = 396 reads and writes, across 13 edge facades.
                for (int j = 1; j <= 4; j++)
                {
                    RecLineBarsEDX1R[i, j] = source.RecLineBarsEDX1R[i, j];
                    RecLineBarsEDY1R[i, j] = source.RecLineBarsEDY1R[i, j];
                    RecLineBarsEDX2R[i, j] = source.RecLineBarsEDX2R[i, j];
                    RecLineBarsEDY2R[i, j] = source.RecLineBarsEDY2R[i, j];
                    RecLineBarsEDBarsNumbers[i, j] = source.RecLineBarsEDBarsNumbers[i, j];
                    RecLineBarsEDDR[i, j] = source.RecLineBarsEDDR[i, j];
                    RecLineBarsEDDistance[i, j] = source.RecLineBarsEDDistance[i, j];
                    RecLineBarsCORDR[i, j] = source.RecLineBarsCORDR[i, j];

                    // Rectangular-shape edges share this inner loop with the rectangular-bar
                    // edges, so both use the same four edge indices.
                    RecShapesEDX1R[i, j] = source.RecShapesEDX1R[i, j];
                    RecShapesEDY1R[i, j] = source.RecShapesEDY1R[i, j];
                    RecShapesEDX2R[i, j] = source.RecShapesEDX2R[i, j];
                    RecShapesEDY2R[i, j] = source.RecShapesEDY2R[i, j];
                    RecShapesEDCoverR[i, j] = source.RecShapesEDCoverR[i, j];
                }
            }

            // Circle bars and shapes, flanged walls and tees are not covered by the facade loop
            // above and are copied separately.
            CopyExtendedShapesFrom(source);
        }

        // ---- Extended typed shapes: circle bars/shapes, flanged walls, tees -----
        // Indices are 1-based; EnsureCircleBar(index) etc. grow the lists on demand.
        public int CircleBarsNumber { get => _circleBarsNumber; set { _circleBarsNumber = value; LegacyListHelper.EnsureCount(CircleBars, value, () => new StructuralSectionDesignerCircleBar()); LegacyListHelper.TrimCount(CircleBars, value); } }
        public int CircleShapeNumber { get => _circleShapeNumber; set { _circleShapeNumber = value; LegacyListHelper.EnsureCount(CircleShapes, value, () => new StructuralSectionDesignerCircleShape()); LegacyListHelper.TrimCount(CircleShapes, value); } }
        public int FlangedWallShapeNumber { get => _flangedWallShapeNumber; set { _flangedWallShapeNumber = value; LegacyListHelper.EnsureCount(FlangedWalls, value, () => new StructuralSectionDesignerFlangedWall()); LegacyListHelper.TrimCount(FlangedWalls, value); } }
        public int TeeShapeNumber { get => _teeShapeNumber; set { _teeShapeNumber = value; LegacyListHelper.EnsureCount(TeeShapes, value, () => new StructuralSectionDesignerTeeShape()); LegacyListHelper.TrimCount(TeeShapes, value); } }

        /// <summary>
        /// The index is 1-based and the list grows on demand, as in EnsureBar. The count is not
        /// changed.
        /// </summary>
        public StructuralSectionDesignerCircleBar EnsureCircleBar(int legacyIndex)
        {
            // EnsureCircleBar serves the copy, write and read paths. A count that runs ahead of
            // the list therefore adds blank entries instead of indexing past the end.
            LegacyListHelper.EnsureCount(CircleBars, legacyIndex, () => new StructuralSectionDesignerCircleBar());
            return CircleBars[JaezAamoodLegacyIndex.ToZeroBased(legacyIndex)];
        }

        /// <summary>
        /// Same as EnsureCircleBar, applied to CircleShapes.
        /// </summary>
        public StructuralSectionDesignerCircleShape EnsureCircleShape(int legacyIndex)
        {
            LegacyListHelper.EnsureCount(CircleShapes, legacyIndex, () => new StructuralSectionDesignerCircleShape());
            return CircleShapes[JaezAamoodLegacyIndex.ToZeroBased(legacyIndex)];
        }

        /// <summary>
        /// Same as EnsureCircleBar, applied to FlangedWalls.
        /// </summary>
        public StructuralSectionDesignerFlangedWall EnsureFlangedWall(int legacyIndex)
        {
            LegacyListHelper.EnsureCount(FlangedWalls, legacyIndex, () => new StructuralSectionDesignerFlangedWall());
            return FlangedWalls[JaezAamoodLegacyIndex.ToZeroBased(legacyIndex)];
        }

        /// <summary>
        /// Same as EnsureCircleBar, applied to TeeShapes.
        /// </summary>
        public StructuralSectionDesignerTeeShape EnsureTeeShape(int legacyIndex)
        {
            LegacyListHelper.EnsureCount(TeeShapes, legacyIndex, () => new StructuralSectionDesignerTeeShape());
            return TeeShapes[JaezAamoodLegacyIndex.ToZeroBased(legacyIndex)];
        }

        /// <summary>
        /// Copies only the four extended shape types. A null source leaves this section unchanged.
        /// </summary>
        public void CopyExtendedShapesFrom(StructuralSectionDesigner source)
        {
            // Returning early keeps the counts and lists of all four extended types as they were.
            if (source == null)
            {
                return;
            }

            // Setting the count first sizes this list to the source, growing or trimming it. The
            // loop then writes fields into the existing entries without replacing them.
            CircleBarsNumber = source.CircleBarsNumber;
            // The loop bound is this section's count, which was just set from the source, so both
            // sections are walked over the same 1-based range.
            for (int index = 1; index <= CircleBarsNumber; index++)
            {
                StructuralSectionDesignerCircleBar dst = EnsureCircleBar(index);
                // EnsureCircleBar on the source grows the source list if its count runs ahead of
                // its entries, so reading never goes out of range.
                StructuralSectionDesignerCircleBar src = source.EnsureCircleBar(index);
                // Scalar fields are assigned one by one, so dst stays a separate object that only
                // takes the source's values.
                dst.InCircleShape = src.InCircleShape;
                dst.Diameter = src.Diameter;
                dst.CenterX = src.CenterX;
                dst.CenterY = src.CenterY;
                dst.BarsNumbers = src.BarsNumbers;
                dst.DR = src.DR;
                dst.TieDiameter = src.TieDiameter;
                dst.TieSpacing = src.TieSpacing;
                dst.Material = src.Material;
                // Point arrays are copied element by element into the destination's own arrays.
                // The two sections never share an array, and the copy relies on the destination
                // array being at least as long as the source.
                Array.Copy(src.PointX, dst.PointX, src.PointX.Length);
                Array.Copy(src.PointY, dst.PointY, src.PointY.Length);
            }

            // Circle shapes follow the same steps: take the count, then overwrite each existing
            // entry's scalars and points.
            CircleShapeNumber = source.CircleShapeNumber;
            for (int index = 1; index <= CircleShapeNumber; index++)
            {
                StructuralSectionDesignerCircleShape dst = EnsureCircleShape(index);
                StructuralSectionDesignerCircleShape src = source.EnsureCircleShape(index);
                // AppliedToCircleBars is a single scalar here, while flanged walls and tees hold
                // AppliedToRecBars as an array.
                dst.AppliedToCircleBars = src.AppliedToCircleBars;
                dst.HasReinforcement = src.HasReinforcement;
                dst.Diameter = src.Diameter;
                dst.CenterX = src.CenterX;
                dst.CenterY = src.CenterY;
                dst.Cover = src.Cover;
                dst.ConcreteMaterial = src.ConcreteMaterial;
                dst.SteelMaterial = src.SteelMaterial;
                dst.SteelMaterial2 = src.SteelMaterial2;
                Array.Copy(src.PointX, dst.PointX, src.PointX.Length);
                Array.Copy(src.PointY, dst.PointY, src.PointY.Length);
            }

            // Flanged walls are sized and copied the same way, with a larger set of fields.
            FlangedWallShapeNumber = source.FlangedWallShapeNumber;
            for (int index = 1; index <= FlangedWallShapeNumber; index++)
            {
                StructuralSectionDesignerFlangedWall dst = EnsureFlangedWall(index);
                StructuralSectionDesignerFlangedWall src = source.EnsureFlangedWall(index);
                dst.HasReinforcement = src.HasReinforcement;
                // Element copy into the destination's own array, the same as for the point arrays.
                Array.Copy(src.AppliedToRecBars, dst.AppliedToRecBars, src.AppliedToRecBars.Length);
                // Geometry, the twelve ED cover values and the three materials follow, in the same
                // order as WriteExtendedShapes writes them.
                dst.CenterX = src.CenterX;
                dst.CenterY = src.CenterY;
                dst.Length = src.Length;
                dst.StemWidth = src.StemWidth;
                dst.LeftFlangWidth = src.LeftFlangWidth;
                dst.LeftFlangLength = src.LeftFlangLength;
                dst.RightFlangWidth = src.RightFlangWidth;
                dst.RightFlangLength = src.RightFlangLength;
                dst.LeftFlangEccen = src.LeftFlangEccen;
                dst.RightFlangEccen = src.RightFlangEccen;
                dst.ED1CoverR = src.ED1CoverR;
                dst.ED2CoverR = src.ED2CoverR;
                dst.ED3CoverR = src.ED3CoverR;
                dst.ED4CoverR = src.ED4CoverR;
                dst.ED1LCoverR = src.ED1LCoverR;
                dst.ED2LCoverR = src.ED2LCoverR;
                dst.ED3LCoverR = src.ED3LCoverR;
                dst.ED4LCoverR = src.ED4LCoverR;
                dst.ED1RCoverR = src.ED1RCoverR;
                dst.ED2RCoverR = src.ED2RCoverR;
                dst.ED3RCoverR = src.ED3RCoverR;
                dst.ED4RCoverR = src.ED4RCoverR;
                dst.ConcreteMaterial = src.ConcreteMaterial;
                dst.SteelMaterial = src.SteelMaterial;
                dst.SteelMaterial2 = src.SteelMaterial2;
                Array.Copy(src.PointX, dst.PointX, src.PointX.Length);
                Array.Copy(src.PointY, dst.PointY, src.PointY.Length);
            }

            // Tees are copied last, the same way, with fewer geometry and cover fields.
            TeeShapeNumber = source.TeeShapeNumber;
            for (int index = 1; index <= TeeShapeNumber; index++)
            {
                StructuralSectionDesignerTeeShape dst = EnsureTeeShape(index);
                StructuralSectionDesignerTeeShape src = source.EnsureTeeShape(index);
                dst.HasReinforcement = src.HasReinforcement;
                // The copy length comes from the source array, so this needs the destination tee's
                // array to be at least that long, as for the point arrays.
                Array.Copy(src.AppliedToRecBars, dst.AppliedToRecBars, src.AppliedToRecBars.Length);
                dst.CenterX = src.CenterX;
                dst.CenterY = src.CenterY;
                dst.Height = src.Height;
                dst.FlangWidth = src.FlangWidth;
                dst.FlangThickness = src.FlangThickness;
                dst.WebThickness = src.WebThickness;
                // The eight tee cover values are ED1CoverR to ED4CoverR and ED1cCoverR to
                // ED4cCoverR.
                dst.ED1CoverR = src.ED1CoverR;
                dst.ED2CoverR = src.ED2CoverR;
                dst.ED3CoverR = src.ED3CoverR;
                dst.ED4CoverR = src.ED4CoverR;
                dst.ED1cCoverR = src.ED1cCoverR;
                dst.ED2cCoverR = src.ED2cCoverR;
                dst.ED3cCoverR = src.ED3cCoverR;
                dst.ED4cCoverR = src.ED4cCoverR;
                dst.ConcreteMaterial = src.ConcreteMaterial;
                dst.SteelMaterial = src.SteelMaterial;
                dst.SteelMaterial2 = src.SteelMaterial2;
                Array.Copy(src.PointX, dst.PointX, src.PointX.Length);
                Array.Copy(src.PointY, dst.PointY, src.PointY.Length);
            }
        }

        // Writes the extended shapes of this section, one value per line.
        public void WriteExtendedShapes(System.IO.TextWriter sw)
        {
            // The null check runs before anything is written, so a null writer produces no partial
            // output.
            if (sw == null) throw new ArgumentNullException("sw");

            // Each of the four type blocks starts with its count line, and ReadExtendedShapes
            // loops over exactly that many entries. A section with no extended shapes writes just
            // four lines, each holding 0.
            sw.WriteLine(CircleBarsNumber);
            for (int index = 1; index <= CircleBarsNumber; index++)
            {
                // If the count exceeds the list, EnsureCircleBar appends blank entries here, and
                // their default values are written.
                StructuralSectionDesignerCircleBar c = EnsureCircleBar(index);
                // A circle bar takes 9 scalar lines plus 32 × 2 = 64 point lines, 73 lines in all.
                // Doubles are formatted by the writer's format provider and parsed back by Convert
                // under the current culture, so both sides need matching number formats.
                sw.WriteLine(c.InCircleShape);
                sw.WriteLine(c.Diameter);
                sw.WriteLine(c.CenterX);
                sw.WriteLine(c.CenterY);
                sw.WriteLine(c.BarsNumbers);
                sw.WriteLine(c.DR);
                sw.WriteLine(c.TieDiameter);
                sw.WriteLine(c.TieSpacing);
                sw.WriteLine(c.Material);
                // Points are written for indices 1 to 32, so slot 0 of the arrays is never saved.
                // ReadExtendedShapes must use the same bounds.
                for (int p = 1; p <= 32; p++)
                {
                    // This needs PointX and PointY to have an element at index 32; the X and Y
                    // values of each point are written on consecutive lines.
                    sw.WriteLine(c.PointX[p]);
                    sw.WriteLine(c.PointY[p]);
                }
            }
            // The circle-shape block follows straight after the last circle bar, with no separator
            // line.
            sw.WriteLine(CircleShapeNumber);
            for (int index = 1; index <= CircleShapeNumber; index++)
            {
                StructuralSectionDesignerCircleShape c = EnsureCircleShape(index);
                // A circle shape also takes 9 scalar lines plus 64 point lines, 73 in all.
                sw.WriteLine(c.AppliedToCircleBars);
                sw.WriteLine(c.HasReinforcement);
                sw.WriteLine(c.Diameter);
                sw.WriteLine(c.CenterX);
                sw.WriteLine(c.CenterY);
                sw.WriteLine(c.Cover);
                sw.WriteLine(c.ConcreteMaterial);
                sw.WriteLine(c.SteelMaterial);
                sw.WriteLine(c.SteelMaterial2);
                for (int p = 1; p <= 32; p++)
                {
                    sw.WriteLine(c.PointX[p]);
                    sw.WriteLine(c.PointY[p]);
                }
            }
            // The flanged-wall block follows the last circle shape.
            sw.WriteLine(FlangedWallShapeNumber);
            for (int index = 1; index <= FlangedWallShapeNumber; index++)
            {
                StructuralSectionDesignerFlangedWall c = EnsureFlangedWall(index);
                // A flanged wall takes 1 + 3 + 10 geometry lines + 12 cover lines + 3 material
                // lines = 29 scalar lines, plus 24 point lines, 53 lines in all.
                sw.WriteLine(c.HasReinforcement);
                // Flanged walls store three AppliedToRecBars values, indices 1 to 3. Tees store
                // two.
                for (int k = 1; k <= 3; k++) sw.WriteLine(c.AppliedToRecBars[k]);
                // The ten geometry values run from CenterX to RightFlangEccen, in the same order
                // as ReadExtendedShapes reads them.
                sw.WriteLine(c.CenterX);
                sw.WriteLine(c.CenterY);
                sw.WriteLine(c.Length);
                sw.WriteLine(c.StemWidth);
                sw.WriteLine(c.LeftFlangWidth);
                sw.WriteLine(c.LeftFlangLength);
                sw.WriteLine(c.RightFlangWidth);
                sw.WriteLine(c.RightFlangLength);
                sw.WriteLine(c.LeftFlangEccen);
                sw.WriteLine(c.RightFlangEccen);
                // The four plain ED covers come first, then the four L covers, then the four R
                // covers.
                sw.WriteLine(c.ED1CoverR);
                sw.WriteLine(c.ED2CoverR);
                sw.WriteLine(c.ED3CoverR);
                sw.WriteLine(c.ED4CoverR);
                sw.WriteLine(c.ED1LCoverR);
                sw.WriteLine(c.ED2LCoverR);
                sw.WriteLine(c.ED3LCoverR);
                sw.WriteLine(c.ED4LCoverR);
                sw.WriteLine(c.ED1RCoverR);
                sw.WriteLine(c.ED2RCoverR);
                sw.WriteLine(c.ED3RCoverR);
                sw.WriteLine(c.ED4RCoverR);
                sw.WriteLine(c.ConcreteMaterial);
                sw.WriteLine(c.SteelMaterial);
                sw.WriteLine(c.SteelMaterial2);
                // Flanged walls save 12 points, circle shapes 32 and tees 8. Changing any of these
                // bounds changes the file layout and breaks older files.
                for (int p = 1; p <= 12; p++)
                {
                    sw.WriteLine(c.PointX[p]);
                    sw.WriteLine(c.PointY[p]);
                }
            }
            // The tee block is the last one in the section, so the next section's circle-bar count
            // follows it directly.
            sw.WriteLine(TeeShapeNumber);
            for (int index = 1; index <= TeeShapeNumber; index++)
            {
                StructuralSectionDesignerTeeShape c = EnsureTeeShape(index);
                // A tee takes 1 + 2 + 6 geometry lines + 8 cover lines + 3 material lines = 20
                // scalar lines, plus 16 point lines, 36 lines in all.
                sw.WriteLine(c.HasReinforcement);
                for (int k = 1; k <= 2; k++) sw.WriteLine(c.AppliedToRecBars[k]);
                sw.WriteLine(c.CenterX);
                sw.WriteLine(c.CenterY);
                sw.WriteLine(c.Height);
                sw.WriteLine(c.FlangWidth);
                sw.WriteLine(c.FlangThickness);
                sw.WriteLine(c.WebThickness);
                // Four plain ED covers, then the four c covers, mirrored by the read side.
                sw.WriteLine(c.ED1CoverR);
                sw.WriteLine(c.ED2CoverR);
                sw.WriteLine(c.ED3CoverR);
                sw.WriteLine(c.ED4CoverR);
                sw.WriteLine(c.ED1cCoverR);
                sw.WriteLine(c.ED2cCoverR);
                sw.WriteLine(c.ED3cCoverR);
                sw.WriteLine(c.ED4cCoverR);
                sw.WriteLine(c.ConcreteMaterial);
                sw.WriteLine(c.SteelMaterial);
                sw.WriteLine(c.SteelMaterial2);
                for (int p = 1; p <= 8; p++)
                {
                    sw.WriteLine(c.PointX[p]);
                    sw.WriteLine(c.PointY[p]);
                }
            }
        }

        /// <summary>
        /// Fills this section from lines written by WriteExtendedShapes. It throws FormatException
        /// on text that does not parse and EndOfStreamException if lines run out, which can leave
        /// the section partly filled.
        /// </summary>
        public void ReadExtendedShapes(Func<string> readLine)
        {
            // The null check runs before any line is consumed, so nothing is read and the section
            // is unchanged.
            if (readLine == null) throw new ArgumentNullException("readLine");
            // The original delegate is kept in its own variable because readLine is reassigned on
            // the next line. A wrapper that called readLine would call itself instead of the
            // source.
            Func<string> sourceLine = readLine;
            // Wrap the reader so a missing line throws EndOfStreamException at once; without it a
            // null line would reach Convert.ToInt32 and be read as 0, and the stream would be
            // parsed silently out of step.
            readLine = () => sourceLine() ?? throw new System.IO.EndOfStreamException();
            // Order/fields/types must mirror WriteExtendedShapes exactly.
            int circleBarsCount = System.Convert.ToInt32(readLine());
            for (int index = 1; index <= circleBarsCount; index++)
            {
                // EnsureCircleBar grows the list on demand, so a file with more entries than the
                // current list still fills without going out of range.
                StructuralSectionDesignerCircleBar c = EnsureCircleBar(index);
                // Integer lines go through Convert.ToInt32, so a value such as 1.5 on an integer
                // line throws FormatException instead of being rounded.
                c.InCircleShape = System.Convert.ToInt32(readLine());
                c.Diameter = System.Convert.ToDouble(readLine());
                c.CenterX = System.Convert.ToDouble(readLine());
                c.CenterY = System.Convert.ToDouble(readLine());
                c.BarsNumbers = System.Convert.ToInt32(readLine());
                c.DR = System.Convert.ToInt32(readLine());
                c.TieDiameter = System.Convert.ToInt32(readLine());
                c.TieSpacing = System.Convert.ToDouble(readLine());
                c.Material = System.Convert.ToInt32(readLine());
                // The 32 point pairs are read X then Y, the same interleaving the writer uses.
                for (int p = 1; p <= 32; p++)
                {
                    c.PointX[p] = System.Convert.ToDouble(readLine());
                    c.PointY[p] = System.Convert.ToDouble(readLine());
                }
            }
            // The count is stored only after every entry has been read, so a count read from the
            // file and the list length agree. Setting it last also trims any entries beyond the
            // count that were left over from before the read.
            CircleBarsNumber = circleBarsCount;
            // The circle-shape count comes straight after the last circle-bar point line.
            int circleShapeCount = System.Convert.ToInt32(readLine());
            for (int index = 1; index <= circleShapeCount; index++)
            {
                StructuralSectionDesignerCircleShape c = EnsureCircleShape(index);
                // Fields are read in the write order; AppliedToCircleBars and HasReinforcement are
                // integers, and the next four are doubles.
                c.AppliedToCircleBars = System.Convert.ToInt32(readLine());
                c.HasReinforcement = System.Convert.ToInt32(readLine());
                c.Diameter = System.Convert.ToDouble(readLine());
                c.CenterX = System.Convert.ToDouble(readLine());
                c.CenterY = System.Convert.ToDouble(readLine());
                c.Cover = System.Convert.ToDouble(readLine());
                c.ConcreteMaterial = System.Convert.ToInt32(readLine());
                c.SteelMaterial = System.Convert.ToInt32(readLine());
                c.SteelMaterial2 = System.Convert.ToInt32(readLine());
                for (int p = 1; p <= 32; p++)
                {
                    c.PointX[p] = System.Convert.ToDouble(readLine());
                    c.PointY[p] = System.Convert.ToDouble(readLine());
                }
            }
            // As with circle bars, setting the count after the loop also trims leftover circle
            // shapes.
            CircleShapeNumber = circleShapeCount;
            // The flanged-wall block is parsed with the same 53-line shape per entry that
            // WriteExtendedShapes produces.
            int flangedWallCount = System.Convert.ToInt32(readLine());
            for (int index = 1; index <= flangedWallCount; index++)
            {
                StructuralSectionDesignerFlangedWall c = EnsureFlangedWall(index);
                c.HasReinforcement = System.Convert.ToInt32(readLine());
                // Only slots 1 to 3 of AppliedToRecBars are filled; slot 0 is left as it was.
                for (int k = 1; k <= 3; k++) c.AppliedToRecBars[k] = System.Convert.ToInt32(readLine());
                c.CenterX = System.Convert.ToDouble(readLine());
                c.CenterY = System.Convert.ToDouble(readLine());
                c.Length = System.Convert.ToDouble(readLine());
                c.StemWidth = System.Convert.ToDouble(readLine());
                c.LeftFlangWidth = System.Convert.ToDouble(readLine());
                c.LeftFlangLength = System.Convert.ToDouble(readLine());
                c.RightFlangWidth = System.Convert.ToDouble(readLine());
                c.RightFlangLength = System.Convert.ToDouble(readLine());
                c.LeftFlangEccen = System.Convert.ToDouble(readLine());
                c.RightFlangEccen = System.Convert.ToDouble(readLine());
                c.ED1CoverR = System.Convert.ToDouble(readLine());
                c.ED2CoverR = System.Convert.ToDouble(readLine());
                c.ED3CoverR = System.Convert.ToDouble(readLine());
                c.ED4CoverR = System.Convert.ToDouble(readLine());
                c.ED1LCoverR = System.Convert.ToDouble(readLine());
                c.ED2LCoverR = System.Convert.ToDouble(readLine());
                c.ED3LCoverR = System.Convert.ToDouble(readLine());
                c.ED4LCoverR = System.Convert.ToDouble(readLine());
                c.ED1RCoverR = System.Convert.ToDouble(readLine());
                c.ED2RCoverR = System.Convert.ToDouble(readLine());
                c.ED3RCoverR = System.Convert.ToDouble(readLine());
                c.ED4RCoverR = System.Convert.ToDouble(readLine());
                c.ConcreteMaterial = System.Convert.ToInt32(readLine());
                c.SteelMaterial = System.Convert.ToInt32(readLine());
                c.SteelMaterial2 = System.Convert.ToInt32(readLine());
                // Twelve point pairs for a flanged wall, against 32 for the circle types.
                for (int p = 1; p <= 12; p++)
                {
                    c.PointX[p] = System.Convert.ToDouble(readLine());
                    c.PointY[p] = System.Convert.ToDouble(readLine());
                }
            }
            // Sets the flanged-wall count, trimming any walls beyond it.
            FlangedWallShapeNumber = flangedWallCount;
            // The tee block is the last of the section; after it the reader is positioned at the
            // next section's circle-bar count or at the line after the block.
            int teeShapeCount = System.Convert.ToInt32(readLine());
            for (int index = 1; index <= teeShapeCount; index++)
            {
                StructuralSectionDesignerTeeShape c = EnsureTeeShape(index);
                c.HasReinforcement = System.Convert.ToInt32(readLine());
                // Tees fill only slots 1 and 2 of AppliedToRecBars.
                for (int k = 1; k <= 2; k++) c.AppliedToRecBars[k] = System.Convert.ToInt32(readLine());
                c.CenterX = System.Convert.ToDouble(readLine());
                c.CenterY = System.Convert.ToDouble(readLine());
                c.Height = System.Convert.ToDouble(readLine());
                c.FlangWidth = System.Convert.ToDouble(readLine());
                c.FlangThickness = System.Convert.ToDouble(readLine());
                c.WebThickness = System.Convert.ToDouble(readLine());
                c.ED1CoverR = System.Convert.ToDouble(readLine());
                c.ED2CoverR = System.Convert.ToDouble(readLine());
                c.ED3CoverR = System.Convert.ToDouble(readLine());
                c.ED4CoverR = System.Convert.ToDouble(readLine());
                c.ED1cCoverR = System.Convert.ToDouble(readLine());
                c.ED2cCoverR = System.Convert.ToDouble(readLine());
                c.ED3cCoverR = System.Convert.ToDouble(readLine());
                c.ED4cCoverR = System.Convert.ToDouble(readLine());
                c.ConcreteMaterial = System.Convert.ToInt32(readLine());
                c.SteelMaterial = System.Convert.ToInt32(readLine());
                c.SteelMaterial2 = System.Convert.ToInt32(readLine());
                // Eight point pairs per tee, matching the write side.
                for (int p = 1; p <= 8; p++)
                {
                    c.PointX[p] = System.Convert.ToDouble(readLine());
                    c.PointY[p] = System.Convert.ToDouble(readLine());
                }
            }
            // Once this runs, all four extended counts and lists match the file for this section.
            TeeShapeNumber = teeShapeCount;
        }

        // Reads the optional extended block if the next line is its marker;
        // otherwise resets the extended counts of every section. Returns the
        // line that follows the block (or the line read when there was none).
        internal static string ReadOptionalExtendedBlockThenNextLine(PushbackLineReader reader, int sectionCount)
        {
            // The null check throws before any line is read, so a missing reader leaves the stream
            // position and the sections as they were.
            if (reader == null) throw new ArgumentNullException("reader");
            // Convert.ToString turns a null line at end of file into an empty string, so the tag
            // test below fails and the caller gets an empty string instead of null.
            string first = System.Convert.ToString(reader.ReadLine());
            // The block is present only when this exact line is the tag, compared ordinally. Any
            // other line belongs to whatever follows in the file and is returned to the caller
            // unread.
            if (!string.Equals(first, ExtendedShapesFileTag, StringComparison.Ordinal))
            {
                // Files without the block still load. Every section has its extended counts set to
                // 0, so shapes left over from an earlier load do not survive.
                for (int i = 1; i <= sectionCount; i++)
                {
                    // Sections are fetched through SectionStoreAccess.EnsureSection, the same
                    // lookup that the block read and write use.
                    StructuralSectionDesigner d = SectionStoreAccess.EnsureSection(i).Designer;
                    // Each zero assignment goes through its count setter, which resizes the
                    // matching list to match 0.
                    d.CircleBarsNumber = 0; d.CircleShapeNumber = 0; d.FlangedWallShapeNumber = 0; d.TeeShapeNumber = 0;
                }
                // This line has not been parsed here, so the caller handles it as the first line
                // of whatever comes next in its own format.
                return first;
            }
            // Sections are read in the same order, 1 to sectionCount, that
            // WriteOptionalExtendedBlock writes them. Both sides must use the same sectionCount or
            // the blocks are read out of step.
            for (int i = 1; i <= sectionCount; i++) SectionStoreAccess.EnsureSection(i).Designer.ReadExtendedShapes(() => reader.ReadLine());
            // Return the line after the block so the caller keeps one line of lookahead whether or
            // not the block was there.
            return System.Convert.ToString(reader.ReadLine());
        }

        /// <summary>
        /// Writes the tag, then the extended layout of sections 1 to sectionCount in order. With
        /// sectionCount 0 only the tag line is written, and a reader given 0 reads the tag and
        /// returns the line after it.
        /// </summary>
        internal static void WriteOptionalExtendedBlock(System.IO.TextWriter sw, int sectionCount)
        {
            // The check comes before the tag is written, so a null writer leaves no half-written
            // block.
            if (sw == null) throw new ArgumentNullException("sw");
            // The tag line goes first so readers can detect the block.
            // ReadOptionalExtendedBlockThenNextLine expects it right before the first section.
            sw.WriteLine(ExtendedShapesFileTag);
            // Each section writes its four counted blocks in turn. The read side hands
            // ReadExtendedShapes a raw reader.ReadLine delegate, and the wrapper inside
            // ReadExtendedShapes turns a missing line into EndOfStreamException.
            for (int i = 1; i <= sectionCount; i++) SectionStoreAccess.EnsureSection(i).Designer.WriteExtendedShapes(sw);
        }

        // Marker line for the extended-shape block; files without the marker
        // keep loading with extended shape counts set to 0.
        public const string ExtendedShapesFileTag = "SECTIONDESIGNER_EXT_V1";
    }
}
