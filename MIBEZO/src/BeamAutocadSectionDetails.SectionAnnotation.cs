/*
 * Draws the text annotations around one beam cross-section in AutoCAD model space and returns how
 * high they reach above the section. It gathers bar callouts from the longitudinal bars, sorts
 * them, and places each one by kind: kind 2 stacks downward below the section, kind 3 goes at the
 * side, and every other kind stacks upward above it. All offsets and text sizes are multiplied by
 * the paper scale, so the layout keeps the same proportions on paper. After the callouts it adds
 * an optional stirrup note, the section mark, and finally the stirrup fabrication sketch below the
 * mark.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.Interop.Common;

namespace MIBEZO
{
    public static partial class BeamAutocadSectionDetails
    {
        /// <summary>
        /// Returns the highest Y used by the top callouts, or sectionTopY when there are none, so
        /// the caller knows how far the annotation extends above the section.
        /// </summary>
        public static double AnnotateSection(
            dynamic modelSpace,
            string labelLayer,
            string sectionLayer,
            double sectionLeftX,
            double sectionTopY,
            double widthReal,
            double heightReal,
            double theScale,
            double lineXR,
            int sectionIndex,
            ReinforcementBarsD[] barsD,
            int barsDCount,
            Stirrups[] stirrups,
            int stirrupsCount,
            int selectedSpan,
            int shearPart,
            string stirrupNote,
            bool realisticDetailingThickness,
            double paperScale)
        {
            // With no model space nothing is drawn, and the section top is returned unchanged.
            if (modelSpace == null)
                return sectionTopY;

            // A zero or negative paper scale would collapse every offset and text height, so it
            // falls back to 1.
            if (paperScale < 1e-9)
                paperScale = 1.0;

            double c = paperScale;
            List<BarCallout> items = CollectBarCallouts(barsD, barsDCount, lineXR);
            // Sorting by kind, then Z, then diameter fixes the row each callout gets, because rows
            // are handed out in loop order within each column.
            items.Sort((a, b) =>
            {
                int k = a.Kind.CompareTo(b.Kind);
                if (k != 0) return k;
                k = a.Z.CompareTo(b.Z);
                if (k != 0) return k;
                return a.Diameter.CompareTo(b.Diameter);
            });

            double sectionRightX = sectionLeftX + widthReal * theScale;
            double sectionBottomY = sectionTopY - heightReal * theScale;
            double centerX = sectionLeftX + widthReal * theScale * 0.5;
            // Text height is 6% of the drawn section height, clamped to between 0.22c and 0.35c;
            // for example, with c=1 a drawn height of 5 gives 0.3, and a drawn height of 2 gives
            // 0.12, which is raised to 0.22.
            double textHeight = Math.Max(0.22 * c, Math.Min(0.35 * c, heightReal * theScale * 0.06));
            double tailX = sectionRightX + 0.08 * c;
            double topColumnY = sectionTopY;
            int topCount = 0, botCount = 0, sideCount = 0;
            foreach (var b in items)
            {
                // A count of 3 and a diameter of 16 give the label 3T16.
                string spec = b.Count.ToString(CultureInfo.InvariantCulture) + "T" + b.Diameter.ToString(CultureInfo.InvariantCulture);
                if (b.Kind == 2)
                {
                    // Bottom rows step downward by textHeight + 0.06c; with textHeight 0.3 and
                    // c=1, they sit 0.3 and then 0.66 below the section bottom.
                    double textY = sectionBottomY - textHeight - botCount * (textHeight + 0.06 * c);
                    DrawCombCallout(modelSpace, labelLayer, sectionLeftX, sectionTopY, widthReal, theScale, b, textY, tailX, spec, c);
                    botCount++;
                }
                else if (b.Kind == 3)
                {
                    DrawSideCombCallout(modelSpace, labelLayer, sectionLeftX, sectionTopY, widthReal, theScale, b, tailX, spec, c);
                    sideCount++;
                }
                else
                {
                    // Top rows step upward by the same pitch, and topColumnY records the highest
                    // row for the return value.
                    double textY = sectionTopY + textHeight + topCount * (textHeight + 0.06 * c);
                    if (textY > topColumnY)
                        topColumnY = textY;
                    DrawCombCallout(modelSpace, labelLayer, sectionLeftX, sectionTopY, widthReal, theScale, b, textY, tailX, spec, c);
                    topCount++;
                }
            }

            if (!string.IsNullOrWhiteSpace(stirrupNote))
            {
                double yNote = sectionTopY - heightReal * theScale * 0.5;
                // The note's tick sits at mid-height just inside the right face, and its leader
                // runs out to the shared callout tail X.
                double xNote = sectionRightX - 0.02 * theScale;
                AddLine(modelSpace, labelLayer, AcColor.acMagenta, xNote, yNote - 0.06 * c, xNote, yNote + 0.06 * c);
                AddLine(modelSpace, labelLayer, AcColor.acMagenta, xNote, yNote, tailX - 0.02 * c, yNote);
                AddLabel(modelSpace, labelLayer, stirrupNote, tailX, yNote - 0.04 * c, 0.11 * c, AcColor.acMagenta, false);
            }

            string mark = SectionMark(sectionIndex);
            // Math.Max keeps one row of clearance even with no bottom callouts; with textHeight
            // 0.3, c=1 and no bottom rows, the mark sits 0.91 below the section bottom.
            double markY = sectionBottomY - textHeight - Math.Max(botCount, 1) * (textHeight + 0.06 * c) - 0.25 * c;
            AddLabel(modelSpace, labelLayer, mark, centerX - 0.12 * c, markY, 0.14 * c, AcColor.acWhite);

            // The stirrup sketch is placed 0.45c below the mark so it clears the mark text.
            DrawStirrupFabrication(
                modelSpace,
                sectionLayer,
                sectionLeftX,
                markY - 0.45 * c,
                widthReal,
                theScale,
                stirrups,
                stirrupsCount,
                selectedSpan,
                shearPart,
                realisticDetailingThickness,
                c);

            double result = Math.Max(topColumnY, sectionTopY);
            return result;
        }
    }
}
