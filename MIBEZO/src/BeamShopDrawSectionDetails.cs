/*
 * Lays out reinforcement details on a shop drawing through an IBeamShopDraw target: the annotated
 * cross-section with grouped bar callouts, the stirrup shapes for one span and shear zone, and two
 * schedule tables for bent bars and stirrups. AnnotateSection groups the bars crossing a cut
 * position with CollectBarCallouts, draws a comb callout for each group, writes the section mark
 * and then stacks the stirrup shapes below it. The two table methods each draw a header row, then
 * one row per bar or stirrup group with a scaled shape preview in the Shape column, then an outer
 * frame, and return the new bottom Y so the caller can place the next item. Input arrays are read
 * from index 1 up to the given count, so slot 0 is never read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MIBEZO
{
  /// <summary>
  /// Beam shop drawings: section callouts (A-A, B-B), stirrup fabrication shapes,
  /// bar shapes, and beam bar schedule tables.
  /// </summary>
  public static class BeamShopDrawSectionDetails
  {
    public static void AnnotateSection(
      IBeamShopDraw doc,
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
      bool realisticDetailingThickness = false)
    {
      if (doc == null) return;

      // Only bars that cross lineXR become callouts; each group keeps one Y per bar, and the
      // number of bars becomes the count in the label.
      var callouts = CollectBarCallouts(barsD, barsDCount, lineXR);
      // Sorting by kind, then depth Z, then diameter fixes the drawing order, which also fixes the
      // order in which rails stack below and above the section.
      callouts.Sort(
        (a, b) =>
        {
          int c = a.Kind.CompareTo(b.Kind);
          if (c != 0) return c;
          c = a.Z.CompareTo(b.Z);
          if (c != 0) return c;
          return a.Diameter.CompareTo(b.Diameter);
        });

      double rightX = sectionLeftX + widthReal * theScale;
      double sectionBottomY = sectionTopY - heightReal * theScale;
      double midX = sectionLeftX + widthReal * theScale * 0.5;
      // The rail spacing is 6% of the section's paper height, clamped to 0.22..0.35; a paper
      // height of 3.0 gives 0.18, which is raised to 0.22.
      double interval = Math.Max(0.22, Math.Min(0.35, heightReal * theScale * 0.06));
      // Every leader and label starts 0.08 right of the section's right edge, so all callout text
      // lines up in one column.
      double leaderStartX = rightX + 0.08;
      int botCount = 0;
      int sideCount = 0;

      foreach (var g in callouts)
      {
        // Label text is the bar count, then "T", then the diameter: three 16 mm bars give "3T16".
        string text = g.Count.ToString(CultureInfo.InvariantCulture)
                      + "T" + g.Diameter.ToString(CultureInfo.InvariantCulture);

        if (g.Kind == 2)
        {
          // Kind 2 groups stack downward below the section; with interval 0.22 the first rail sits
          // 0.22 below the bottom and the second 0.50 below it.
          double railY = sectionBottomY - interval - botCount * (interval + 0.06);
          DrawCombCallout(doc, labelLayer, sectionLeftX, sectionTopY, widthReal, theScale, g, railY, leaderStartX, text);
          botCount++;
          continue;
        }

        if (g.Kind == 3)
        {
          // Kind 3 groups need no rail row; their callout sits on the wall at the bars' own depth.
          DrawSideCombCallout(doc, labelLayer, sectionLeftX, sectionTopY, widthReal, theScale, g, leaderStartX, text);
          continue;
        }

        {
          // All remaining kinds stack upward above the section's top edge, using the same spacing
          // as the rails below.
          double railY = sectionTopY + interval + sideCount * (interval + 0.06);
          DrawCombCallout(doc, labelLayer, sectionLeftX, sectionTopY, widthReal, theScale, g, railY, leaderStartX, text);
          sideCount++;
        }
      }

      if (!string.IsNullOrWhiteSpace(stirrupNote))
      {
        // The AutoCAD "%%c" diameter control code is replaced with the letter d before the note is
        // written.
        string note = stirrupNote.Replace("%%c", "d");
        double midY = sectionTopY - heightReal * theScale * 0.5;
        double stirLeaderX = rightX - 0.02 * theScale;
        // A short vertical tick at mid-height just inside the right edge, with a leader out to the
        // shared label column.
        doc.AddLine(labelLayer, BeamDxfDocument.ColorMagenta, stirLeaderX, midY - 0.06, stirLeaderX, midY + 0.06);
        doc.AddLine(labelLayer, BeamDxfDocument.ColorMagenta, stirLeaderX, midY, leaderStartX - 0.02, midY);
        doc.AddText(labelLayer, BeamDxfDocument.ColorMagenta, note, leaderStartX, midY - 0.04, 0.11);
      }

      string label = SectionMark(sectionIndex);
      // The mark is placed below the lowest bottom rail; Math.Max reserves one rail row even when
      // no kind 2 group was drawn, so the mark keeps a fixed gap from the section.
      double labelY = sectionBottomY - interval - Math.Max(botCount, 1) * (interval + 0.06) - 0.25;
      doc.AddText(labelLayer, BeamDxfDocument.ColorWhite, label, midX - 0.12, labelY, 0.14);

      // Stirrup shapes start 0.45 below the section mark and stack downward from there.
      DrawStirrupFabrication(
        doc, sectionLayer, sectionLeftX, labelY - 0.45, widthReal, theScale,
        stirrups, stirrupsCount, selectedSpan, shearPart, realisticDetailingThickness);
    }

    /// <summary>Draw bar list under strip elevation; returns new bottom Y.</summary>
    public static double DrawBeamScheduleTable(
      IBeamShopDraw doc,
      string labelLayer,
      string borderLayer,
      double originX,
      double originY,
      ReinforcementBars[] bars,
      int barCount,
      bool weightUnitKg = true)
    {
      // Returning originY unchanged lets the caller keep stacking content with nothing drawn.
      if (doc == null || bars == null || barCount < 1) return originY;

      double rowH = 0.72;
      double headerH = 0.28;
      double barLabelImageW = 0.4;
      double barLabelNameW = 0.95;
      double barLabelShapeW = 3.0;
      double barLabelLenW = 0.85;
      double barLabelNumW = 0.45;
      double barLabelWtW = 0.85;
      // Column order must match the headers and row cells below; index 2 is the Shape column,
      // which is left blank as text and filled by the preview.
      double[] colW = { barLabelImageW, barLabelNameW, barLabelShapeW, barLabelLenW, barLabelNumW, barLabelWtW };
      double tableW = 0.0;
      for (int i = 0; i < colW.Length; i++) tableW += colW[i];

      string hWt = weightUnitKg ? "Wt (kg)" : "Wt (t)";
      var headers = new[] { "#", "Bar", "Shape", "L (m)", "N", hWt };
      // The title sits half a header height above originY; the outer frame's top edge at originY +
      // headerH encloses this band above the header row.
      doc.AddText(labelLayer, BeamDxfDocument.ColorWhite, "Beam bar schedule", originX + 0.08, originY + headerH * 0.5, 0.13, 0.0, 0, 2);

      double y = originY;
      DrawTableRow(doc, labelLayer, borderLayer, originX, y, colW, headers, true, headerH);
      y -= headerH;

      for (int i = 1; i <= barCount; i++)
      {
        var b = bars[i];
        if (b == null || b.PointNumbers < 2) continue;
        // Part lengths are filled before measuring, and the same lengths feed the segment labels
        // in the shape preview.
        BeamBentBarGeometry.FillPartLengths(b);
        double lenPiece = Math.Round(BeamBentBarGeometry.PolylineLength3D(b), 3);
        // A bar with no positive Number is counted as one piece.
        int nEach = b.Number > 0 ? b.Number : 1;
        string label = nEach + "T" + b.Diameter;
        // Weight is length per piece × pieces × unit weight per metre, rounded to 2 decimals; 5.0
        // m × 3 × 0.5 kg/m gives 7.5 kg, shown as "7.5", or "0.0075" when tonnes are chosen.
        double wtKg = Math.Round(lenPiece * nEach * BeamDesignQuantities.UnitWeightKgPerM(b.Diameter), 2);
        string wtText = weightUnitKg ? wtKg.ToString("0.##", CultureInfo.InvariantCulture)
                                : (wtKg / 1000.0).ToString("0.####", CultureInfo.InvariantCulture);

        var cells = new[]
        {
          i.ToString(CultureInfo.InvariantCulture),
          label,
          string.Empty,
          lenPiece.ToString("0.###", CultureInfo.InvariantCulture),
          nEach.ToString(CultureInfo.InvariantCulture),
          wtText
        };
        DrawTableRow(doc, labelLayer, borderLayer, originX, y, colW, cells, false, rowH);

        // The preview box is the Shape cell inset by 0.06 on each side, measured from the row's
        // bottom edge.
        double colShapeX = originX + colW[0] + colW[1];
        DrawBarShapePreview(doc, labelLayer, colShapeX + 0.06, y - rowH + 0.06, colW[2] - 0.12, rowH - 0.12, b);
        y -= rowH;
      }

      // The row lines never draw a top edge, so the frame adds the top line and repeats the bottom
      // and sides around the whole table.
      double headerTop = originY + headerH;
      double bottom = y;
      doc.AddLine(borderLayer, BeamDxfDocument.ColorWhite, originX, headerTop, originX + tableW, headerTop);
      doc.AddLine(borderLayer, BeamDxfDocument.ColorWhite, originX, bottom, originX + tableW, bottom);
      doc.AddLine(borderLayer, BeamDxfDocument.ColorWhite, originX, headerTop, originX, bottom);
      doc.AddLine(borderLayer, BeamDxfDocument.ColorWhite, originX + tableW, headerTop, originX + tableW, bottom);
      return bottom;
    }

    /// <summary>Stirrup bar list under strip elevation; returns new bottom Y.</summary>
    public static double DrawStirrupScheduleTable(
      IBeamShopDraw doc,
      string labelLayer,
      string borderLayer,
      double originX,
      double originY,
      Stirrups[] stirrups,
      int stirrupsCount,
      bool weightUnitKg = true)
    {
      if (doc == null || stirrups == null || stirrupsCount < 1) return originY;

      var groups = new List<StirrupScheduleGroup>();
      // Stirrups are first merged into groups of equal diameter and size so the table lists each
      // distinct shape once with its count.
      for (int i = 1; i <= stirrupsCount; i++)
      {
        var s = stirrups[i];
        if (s == null || s.PointYR == null || s.PointZR == null) continue;
        if (s.Diameter < 1) continue;
        double minY = s.PointYR[1], maxY = s.PointYR[1];
        double minZ = s.PointZR[1], maxZ = s.PointZR[1];
        // At most the first four points (and at least point 1) form the bounding box, which yields
        // width A along Y and height B along Z.
        int ptN = Math.Min(4, Math.Max(1, s.PointNumbers));
        for (int k = 1; k <= ptN; k++)
        {
          if (s.PointYR[k] < minY) minY = s.PointYR[k];
          if (s.PointYR[k] > maxY) maxY = s.PointYR[k];
          if (s.PointZR[k] < minZ) minZ = s.PointZR[k];
          if (s.PointZR[k] > maxZ) maxZ = s.PointZR[k];
        }
        // A and B are never below 0.01 and are rounded to 3 decimals.
        double a = Math.Round(Math.Max(0.01, maxY - minY), 3);
        double bDim = Math.Round(Math.Max(0.01, maxZ - minZ), 3);
        double hookLeg = 0.05;
        // Cut length is the perimeter plus two 0.05 hook legs; A 0.25 and B 0.45 give 2 × 0.70 +
        // 0.10 = 1.5.
        double lenStirrup = Math.Round(2.0 * (a + bDim) + 2.0 * hookLeg, 3);
        StirrupScheduleGroup g = null;
        for (int k = 0; k < groups.Count; k++)
        {
          var gg = groups[k];
          // A stirrup joins a group when its diameter matches and both A and B are within 0.012 of
          // the group's; the group keeps the first stirrup's dimensions, length and sample shape.
          if (gg.Diameter == s.Diameter && Math.Abs(gg.A - a) < 0.012 && Math.Abs(gg.B - bDim) < 0.012)
          {
            g = gg;
            break;
          }
        }
        if (g == null)
        {
          g = new StirrupScheduleGroup
          {
            Diameter = s.Diameter,
            A = a,
            B = bDim,
            L = lenStirrup,
            Count = 0,
            Sample = s
          };
          groups.Add(g);
        }
        g.Count++;
      }

      // No row is drawn when every stirrup was skipped for missing points or a diameter below 1.
      if (groups.Count < 1) return originY;

      double rowH = 0.72;
      double headerH = 0.28;
      double stirLabelImageW = 0.35;
      double stirLabelNameW = 0.7;
      double stirLabelShapeW = 2.2;
      double stirLabelADimW = 0.65;
      double stirLabelBDimW = 0.65;
      double stirLabelLenW = 0.7;
      double stirLabelNumW = 0.4;
      double stirLabelWtW = 0.8;
      double[] colW = { stirLabelImageW, stirLabelNameW, stirLabelShapeW, stirLabelADimW, stirLabelBDimW, stirLabelLenW, stirLabelNumW, stirLabelWtW };
      double tableW = 0.0;
      for (int i = 0; i < colW.Length; i++) tableW += colW[i];

      string hWt = weightUnitKg ? "Wt (kg)" : "Wt (t)";
      var headers = new[] { "#", "Bar", "Shape", "A (m)", "B (m)", "L (m)", "N", hWt };
      doc.AddText(labelLayer, BeamDxfDocument.ColorWhite, "Stirrup schedule", originX + 0.08, originY + headerH * 0.5, 0.13, 0.0, 0, 2);

      double y = originY;
      DrawTableRow(doc, labelLayer, borderLayer, originX, y, colW, headers, true, headerH);
      y -= headerH;

      for (int i = 0; i < groups.Count; i++)
      {
        var g = groups[i];
        // Group weight uses the stored length of the first stirrup in the group, times the group
        // count and the unit weight.
        double wtKg = Math.Round(g.L * g.Count * BeamDesignQuantities.UnitWeightKgPerM(g.Diameter), 2);
        string wtText = weightUnitKg ? wtKg.ToString("0.##", CultureInfo.InvariantCulture)
                                     : (wtKg / 1000.0).ToString("0.####", CultureInfo.InvariantCulture);
        var cells = new[]
        {
          (i + 1).ToString(CultureInfo.InvariantCulture),
          "T" + g.Diameter.ToString(CultureInfo.InvariantCulture),
          string.Empty,
          g.A.ToString("0.###", CultureInfo.InvariantCulture),
          g.B.ToString("0.###", CultureInfo.InvariantCulture),
          g.L.ToString("0.###", CultureInfo.InvariantCulture),
          g.Count.ToString(CultureInfo.InvariantCulture),
          wtText
        };
        DrawTableRow(doc, labelLayer, borderLayer, originX, y, colW, cells, false, rowH);

        double colShapeX = originX + colW[0] + colW[1];
        // The preview draws the first stirrup seen for the group.
        DrawStirrupShapePreview(doc, labelLayer, colShapeX + 0.06, y - rowH + 0.06, colW[2] - 0.12, rowH - 0.12, g.Sample);
        y -= rowH;
      }

      double stirHeaderTop = originY + headerH;
      double stirTableBottom = y;
      doc.AddLine(borderLayer, BeamDxfDocument.ColorWhite, originX, stirHeaderTop, originX + tableW, stirHeaderTop);
      doc.AddLine(borderLayer, BeamDxfDocument.ColorWhite, originX, stirTableBottom, originX + tableW, stirTableBottom);
      doc.AddLine(borderLayer, BeamDxfDocument.ColorWhite, originX, stirHeaderTop, originX, stirTableBottom);
      doc.AddLine(borderLayer, BeamDxfDocument.ColorWhite, originX + tableW, stirHeaderTop, originX + tableW, stirTableBottom);
      return stirTableBottom;
    }

    /// <summary>
    /// One callout group: bars of one kind and diameter at about the same depth Z; Ys holds the Y
    /// of each bar.
    /// </summary>
    private sealed class BarCallout
    {
      public int Kind;
      public int Diameter;
      public double Z;
      public readonly List<double> Ys = new List<double>();
      public int Count => Ys.Count;
    }

    /// <summary>
    /// One stirrup schedule row: shared diameter, dimensions A and B, cut length L, the stirrup
    /// count and the first stirrup seen as the preview sample.
    /// </summary>
    private sealed class StirrupScheduleGroup
    {
      public int Diameter;
      public double A, B, L;
      public int Count;
      public Stirrups Sample;
    }

    /// <summary>Distinct stirrup shapes of the selected span and shear zone, stacked below the section.</summary>
    private static void DrawStirrupFabrication(
      IBeamShopDraw doc,
      string layer,
      double sectionLeftX,
      double originY,
      double widthReal,
      double theScale,
      Stirrups[] stirrups,
      int stirrupsCount,
      int selectedSpan,
      int shearPart,
      bool realisticThickness)
    {
      if (stirrups == null || stirrupsCount < 1) return;

      var indices = new List<int>();
      for (int i = 1; i <= stirrupsCount; i++)
      {
        var s = stirrups[i];
        if (s == null || s.PointYR == null || s.PointZR == null) continue;
        // Only stirrups whose span and group match the selected span and shear part are kept.
        if (s.InSpan != selectedSpan || s.InGroup != shearPart) continue;
        indices.Add(i);
      }

      // The index list is reduced to distinct shapes before drawing, so repeated stirrups of one
      // zone are not drawn twice.
      indices = BeamAutocadSectionDetails.DistinctStirrupIndices(stirrups, indices);
      if (indices.Count == 0) return;

      // Each further shape is shifted down by one step; the step is larger for the filled,
      // realistic-thickness drawing.
      double rowStep = realisticThickness ? 0.22 : 0.12;
      for (int row = 0; row < indices.Count; row++)
      {
        int stirIdx = indices[row];
        double baseY = originY - row * rowStep;
        DrawSectionStirrup(doc, layer, stirrups[stirIdx], sectionLeftX, baseY, widthReal, theScale, realisticThickness);
      }
    }

    private static void DrawSectionStirrup(
      IBeamShopDraw doc,
      string layer,
      Stirrups s,
      double secLeft,
      double secTop,
      double widthReal,
      double theScale,
      bool realisticThickness)
    {
      // At least four points are needed for a closed stirrup outline; with fewer, nothing is
      // drawn.
      if (s == null || s.PointYR == null || s.PointZR == null || s.PointNumbers < 4) return;

      // The filled outline is tried only on a BeamDxfDocument; if it fails or the target is
      // another type, the rounded centreline outline below is drawn instead.
      if (realisticThickness && doc is BeamDxfDocument dxfDoc)
      {
        if (BeamAutocadDetailingThickness.TryDrawFilledStirrupDxf(
              dxfDoc, layer, BeamDxfDocument.ColorYellow, BeamDxfDocument.ColorYellow,
              s, secLeft, widthReal, theScale, secTop))
          return;
      }

      // If the rounded outline cannot be built, nothing is drawn for this stirrup.
      if (!BeamAutocadDetailingThickness.TryBuildRoundedStirrupLwPaper(
            s, secLeft, widthReal, theScale, secTop,
            out var verts, out var bulges, out var hook1, out var hook2))
        return;

      doc.AddLwPolyline(layer, BeamDxfDocument.ColorYellow, verts, true, bulges);
      // Either hook may be absent, and each one is drawn as an open polyline.
      if (hook1 != null) doc.AddLwPolyline(layer, BeamDxfDocument.ColorYellow, hook1, false);
      if (hook2 != null) doc.AddLwPolyline(layer, BeamDxfDocument.ColorYellow, hook2, false);
    }

    /// <summary>Comb callout: a rail with a tick from it to each bar, label at the rail end.</summary>
    private static void DrawCombCallout(
      IBeamShopDraw doc,
      string layer,
      double sectionLeftX,
      double sectionTopY,
      double widthReal,
      double theScale,
      BarCallout g,
      double railY,
      double labelStartX,
      string text)
    {
      // With no bars there is nothing to point at, and the callout is skipped.
      if (g.Ys.Count < 1) return;

      var cutX = new List<double>();
      for (int i = 0; i < g.Ys.Count; i++)
        cutX.Add(sectionLeftX + (widthReal * 0.5 + g.Ys[i]) * theScale);
      cutX.Sort();

      // Z is depth below the top face, so the bar's paper Y is the top minus Z × scale.
      double cutY = sectionTopY - g.Z * theScale;
      double minX = cutX[0];
      // The rail extends past the leftmost bar by 4% of the bars' spread, and by at least 0.03.
      double stub = Math.Max(0.03, (cutX[cutX.Count - 1] - minX) * 0.04);
      double stubX = minX - stub;
      double railX = labelStartX - 0.02;

      // The rail runs from the stub to just before the label, and each bar then gets a vertical
      // tick from the rail down or up to its depth.
      doc.AddLine(layer, BeamDxfDocument.ColorMagenta, stubX, railY, railX, railY);
      for (int i = 0; i < cutX.Count; i++)
        doc.AddLine(layer, BeamDxfDocument.ColorMagenta, cutX[i], railY, cutX[i], cutY);

      doc.AddText(layer, BeamDxfDocument.ColorMagenta, text, labelStartX, railY - 0.04, 0.11);
    }

    /// <summary>Side comb: ticks on the wall, baseline through the ticks, leader to label.</summary>
    private static void DrawSideCombCallout(
      IBeamShopDraw doc,
      string layer,
      double sectionLeftX,
      double sectionTopY,
      double widthReal,
      double theScale,
      BarCallout g,
      double labelStartX,
      string text)
    {
      if (g.Ys.Count < 1) return;
      // Side callouts sit at the bars' own depth, not on a separate rail.
      double wallY = sectionTopY - g.Z * theScale;
      var cutX = new List<double>();
      for (int i = 0; i < g.Ys.Count; i++)
        cutX.Add(sectionLeftX + (widthReal * 0.5 + g.Ys[i]) * theScale);
      cutX.Sort();

      double minX = cutX[0];
      double maxX = cutX[cutX.Count - 1];
      double leaderStubX = labelStartX - 0.02;

      for (int i = 0; i < cutX.Count; i++)
        doc.AddLine(layer, BeamDxfDocument.ColorMagenta, cutX[i], wallY - 0.07, cutX[i], wallY + 0.07);
      // The baseline joining the ticks is only drawn when there are at least two bars.
      if (cutX.Count > 1)
        doc.AddLine(layer, BeamDxfDocument.ColorMagenta, minX, wallY, maxX, wallY);
      // The leader is drawn only when the label column lies to the right of the last bar.
      if (leaderStubX > maxX)
        doc.AddLine(layer, BeamDxfDocument.ColorMagenta, maxX, wallY, leaderStubX, wallY);
      doc.AddText(layer, BeamDxfDocument.ColorMagenta, text, labelStartX, wallY - 0.04, 0.11);
    }

    private static string SectionMark(int index)
    {
      // Indices below 1 are treated as 1, and letters wrap after Z: index 1 gives "A-A", 2 gives
      // "B-B" and 27 gives "A-A" again.
      if (index < 1) index = 1;
      char letter = (char)('A' + ((index - 1) % 26));
      return letter + "-" + letter;
    }

    private static List<BarCallout> CollectBarCallouts(
      ReinforcementBarsD[] barsD, int count, double lineXR)
    {
      var list = new List<BarCallout>();
      if (barsD == null || count < 1) return list;

      for (int i = 1; i <= count; i++)
      {
        var d = barsD[i];
        if (d == null) continue;
        // A bar is skipped unless it covers lineXR along its length; its depth is then read at
        // that position, so bent bars report the Z at the cut.
        if (!BeamBentBarGeometry.LongitudinalCoversX(d, lineXR, 0.0))
          continue;

        double z = BeamBentBarGeometry.ZAtX(d, lineXR);
        // The bar's first point gives its lateral position Y in the section.
        double y = d.PointYR[1];
        int kind = d.Kind;
        int diam = d.Diameter;
        // Z is rounded to 3 decimals for grouping; a bar at 0.060 joins an existing group at 0.052
        // because they differ by less than 0.015.
        double zKey = Math.Round(z, 3);
        BarCallout g = null;
        for (int k = 0; k < list.Count; k++)
        {
          var e = list[k];
          if (e.Kind == kind && e.Diameter == diam && Math.Abs(e.Z - zKey) < 0.015)
          {
            g = e;
            break;
          }
        }
        if (g == null)
        {
          g = new BarCallout { Kind = kind, Diameter = diam, Z = zKey };
          list.Add(g);
        }
        g.Ys.Add(y);
      }
      return list;
    }

    /// <summary>Rectangular closed stirrup (135° hooks) in table shape cell.</summary>
    private static void DrawStirrupShapePreview(
      IBeamShopDraw doc,
      string layer,
      double cellLeft,
      double cellBottom,
      double cellW,
      double cellH,
      Stirrups s)
    {
      // The stirrup is drawn as an idealised rectangle of its bounding box, not from its actual
      // point list.
      if (s == null || s.PointYR == null || s.PointZR == null) return;

      double minY = s.PointYR[1], maxY = s.PointYR[1];
      double minZ = s.PointZR[1], maxZ = s.PointZR[1];
      int ptN = Math.Min(4, Math.Max(1, s.PointNumbers));
      for (int k = 1; k <= ptN; k++)
      {
        if (s.PointYR[k] < minY) minY = s.PointYR[k];
        if (s.PointYR[k] > maxY) maxY = s.PointYR[k];
        if (s.PointZR[k] < minZ) minZ = s.PointZR[k];
        if (s.PointZR[k] > maxZ) maxZ = s.PointZR[k];
      }

      double a = Math.Max(0.02, maxY - minY);
      double b = Math.Max(0.02, maxZ - minZ);
      double padL = 0.16;
      double padR = 0.16;
      double padT = 0.16;
      double padB = 0.16;
      double availW = Math.Max(0.08, cellW - padL - padR);
      double availH = Math.Max(0.08, cellH - padT - padB);
      // One uniform scale is used so the rectangle keeps the stirrup's A:B proportions inside the
      // padded cell.
      double scaleStir = Math.Min(availW / a, availH / b);

      double cx = cellLeft + cellW * 0.5;
      double cy = cellBottom + cellH * 0.5;
      double x1 = cx - a * scaleStir * 0.5;
      double x2 = cx + a * scaleStir * 0.5;
      double y2 = cy + b * scaleStir * 0.5;
      double y1 = cy - b * scaleStir * 0.5;

      // Each corner is cut back by 8% of the shorter side, leaving room for a rounded corner.
      double hookLen = Math.Min(x2 - x1, y2 - y1) * 0.08;
      // A bulge of −tan(22.5°) makes each corner segment a 90° arc turning clockwise, which
      // matches the clockwise vertex order, so every corner rounds outward.
      double th = -Math.Tan(22.5 * Math.PI / 180.0);
      var verts = new[]
      {
        x1 + hookLen, y2,
        x2 - hookLen, y2,
        x2, y2 - hookLen,
        x2, y1 + hookLen,
        x2 - hookLen, y1,
        x1 + hookLen, y1,
        x1, y1 + hookLen,
        x1, y2 - hookLen
      };
      // Bulges alternate so that straight sides (0) and rounded corners (th) follow each other
      // around the closed outline.
      var bulges = new[] { 0.0, th, 0.0, th, 0.0, th, 0.0, th };
      doc.AddLwPolyline(layer, BeamDxfDocument.ColorYellow, verts, true, bulges);

      // Two parallel 45° strokes at the top-right corner mark the hooks, with length capped at 20%
      // of the drawn width.
      double htL = Math.Min(0.12 * scaleStir, (x2 - x1) * 0.2);
      double ang = 45.0 * Math.PI / 180.0;
      doc.AddLine(layer, BeamDxfDocument.ColorYellow,
        x2 - hookLen, y2,
        x2 - hookLen - htL * Math.Cos(ang), y2 - htL * Math.Sin(ang));
      doc.AddLine(layer, BeamDxfDocument.ColorYellow,
        x2, y2 - hookLen,
        x2 - htL * Math.Cos(ang), y2 - hookLen - htL * Math.Sin(ang));

      string aStr = Math.Round(a, 2).ToString("0.##", CultureInfo.InvariantCulture);
      string bStr = Math.Round(b, 2).ToString("0.##", CultureInfo.InvariantCulture);
      double cellTopLim = cellBottom + cellH;
      // The A label sits above the top edge but is clamped below the cell top; the later minimum
      // keeps it at least 0.028 above the rectangle even if it then leaves the cell.
      double aY = Math.Min(y2 + 0.068, cellTopLim - 0.044);
      if (aY < y2 + 0.028) aY = y2 + 0.028;
      // The B label goes right of the rectangle, clamped inside the cell, but never closer than
      // 0.02 to the right edge.
      double bX = Math.Min(x2 + 0.05, cellLeft + cellW - 0.016);
      if (bX < x2 + 0.02) bX = x2 + 0.02;
      doc.AddText(layer, BeamDxfDocument.ColorWhite, aStr, cx, aY, 0.08, 0, 1, 2);
      doc.AddText(layer, BeamDxfDocument.ColorWhite, bStr, bX, cy, 0.08, 0, 0, 2);
    }

    /// <summary>Beam bar: local XR on the horizontal axis, Z on the vertical axis (paper Y decreases as Z grows).</summary>
    private static void DrawBarShapePreview(
      IBeamShopDraw doc,
      string layer,
      double cellLeft,
      double cellBottom,
      double cellW,
      double cellH,
      ReinforcementBars bar)
    {
      if (bar == null || bar.PointNumbers < 2) return;

      double minRx = bar.PointXR[1], maxRx = bar.PointXR[1];
      double minZ = bar.PointZR[1], maxZ = bar.PointZR[1];
      for (int k = 2; k <= bar.PointNumbers; k++)
      {
        if (bar.PointXR[k] < minRx) minRx = bar.PointXR[k];
        if (bar.PointXR[k] > maxRx) maxRx = bar.PointXR[k];
        if (bar.PointZR[k] < minZ) minZ = bar.PointZR[k];
        if (bar.PointZR[k] > maxZ) maxZ = bar.PointZR[k];
      }

      // Spans have a floor of 0.02 so a straight or vertical bar does not divide by zero.
      double spanX = Math.Max(maxRx - minRx, 0.02);
      double spanZ = Math.Max(maxZ - minZ, 0.02);
      double padL = 0.18;
      double padR = 0.18;
      double padT = 0.16;
      double padB = 0.16;
      double availW = Math.Max(0.1, cellW - padL - padR);
      double availH = Math.Max(0.08, cellH - padT - padB);

      // Horizontal and vertical scales are separate, so the preview fills the cell but may distort
      // the bar's proportions.
      double scaleX = availW / spanX;
      double scaleZ = availH / spanZ;

      // Avoid flattening hooks into a near-horizontal line: when the bar has real
      // vertical extent, bias the vertical scale upward and clip the final span.
      if (spanZ < spanX * 0.04)
        scaleZ = Math.Max(scaleZ, availH / Math.Max(spanX * 0.18, 0.08));
      else
      {
        double verticalBoost = Math.Min(4.0, Math.Max(1.0, (spanX * 0.12) / spanZ));
        // The boosted vertical scale is capped at availH / spanZ, so the bar's full height still
        // fits the padded cell.
        scaleZ = Math.Min(scaleZ * verticalBoost, availH / Math.Max(spanZ, 0.02));
      }

      if (scaleX * spanX > availW) scaleX = availW / spanX;

      double centerRx = (minRx + maxRx) * 0.5;
      // The bar's bounding-box centre maps to the centre of the padded area.
      double centerZRef = (minZ + maxZ) * 0.5;
      double cellMidX = cellLeft + padL + availW * 0.5;
      double cellMidY = cellBottom + padT + availH * 0.5;

      // sx and sy are 1-based like the point arrays, so index k is point k on paper.
      var sx = new double[bar.PointNumbers + 1];
      var sy = new double[bar.PointNumbers + 1];
      for (int k = 1; k <= bar.PointNumbers; k++)
      {
        sx[k] = cellMidX + (bar.PointXR[k] - centerRx) * scaleX;
        sy[k] = cellMidY - (bar.PointZR[k] - centerZRef) * scaleZ;
      }

      var verts = new double[bar.PointNumbers * 2];
      for (int k = 1; k <= bar.PointNumbers; k++)
      {
        verts[(k - 1) * 2] = sx[k];
        verts[(k - 1) * 2 + 1] = sy[k];
      }
      // Line colour depends on the bar kind.
      int lineColor = BeamDxfDocument.ColorForLongBarKind(bar.Kind);
      doc.AddLwPolyline(layer, lineColor, verts, false);

      // Segment lengths for shop labels; 3D point distance when no stored segment length.
      for (int i = 1; i < bar.PointNumbers; i++)
      {
        double sMm = bar.PartLength[i];
        // When no part length is stored, the straight 3D distance between the two points is used;
        // near-zero segments get no label.
        if (sMm < 1e-9)
        {
          double dx = bar.PointXR[i + 1] - bar.PointXR[i];
          double dy = bar.PointYR[i + 1] - bar.PointYR[i];
          double dz = bar.PointZR[i + 1] - bar.PointZR[i];
          sMm = Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
        if (sMm < 1e-6) continue;
        // Labels show the length rounded to 2 decimals, drawn along each paper segment from point
        // i to i+1.
        string txt = Math.Round(sMm, 2).ToString("0.##", CultureInfo.InvariantCulture);
        DrawRotatedSegLabel(doc, layer, sx[i], sy[i], sx[i + 1], sy[i + 1], txt, 0.085);
      }
    }

    /// <summary>Centred on segment, offset perpendicular so it stays inside the preview box.</summary>
    private static void DrawRotatedSegLabel(
      IBeamShopDraw doc,
      string layer,
      double x1, double y1, double x2, double y2,
      string label,
      double textH)
    {
      double dx = x2 - x1;
      double dy = y2 - y1;
      double len = Math.Sqrt(dx * dx + dy * dy);
      if (len < 1e-6) return;

      double ux = dx / len;
      double uy = dy / len;
      // The normal is the direction rotated 90° to the left; for near-horizontal segments (|uy| <
      // 0.45) it is flipped if needed so the label sits above the line.
      double nx = -uy;
      double ny = ux;
      double mx = (x1 + x2) * 0.5;
      double my = (y1 + y2) * 0.5;
      if (Math.Abs(uy) < 0.45 && ny < 0) { nx = -nx; ny = -ny; }
      // With text height 0.085 the offset is max(0.08, 0.106) = 0.106 from the segment midpoint.
      double offset = Math.Max(0.08, textH * 1.25);
      double px = mx + nx * offset;
      double py = my + ny * offset;

      double angDeg = Math.Atan2(dy, dx) * 180.0 / Math.PI;
      while (angDeg > 90.0) angDeg -= 180.0;
      while (angDeg < -90.0) angDeg += 180.0;
      doc.AddText(layer, BeamDxfDocument.ColorWhite, label, px, py, textH, angDeg, 1, 2);
    }

    /// <summary>
    /// Draws one row hanging down from yTop: a left edge for each column, the closing right edge
    /// and the bottom line; the row above or the table frame supplies the top line.
    /// </summary>
    private static void DrawTableRow(
      IBeamShopDraw doc,
      string labelLayer,
      string borderLayer,
      double x0,
      double yTop,
      double[] colW,
      string[] cells,
      bool header,
      double rowH)
    {
      double xx = x0;
      double textH = header ? 0.11 : 0.1;
      // Text height is capped at 72% of the row height so text fits short rows.
      if (textH > rowH * 0.72) textH = rowH * 0.72;
      double textY = yTop - rowH * 0.5;
      // Only as many columns as both arrays hold are drawn; empty cells get their border but no
      // text.
      for (int i = 0; i < cells.Length && i < colW.Length; i++)
      {
        doc.AddLine(borderLayer, BeamDxfDocument.ColorWhite, xx, yTop, xx, yTop - rowH);
        if (!string.IsNullOrEmpty(cells[i]))
        {
          // In data rows the Bar column text starts at the column's left edge plus a pad of 12% of
          // its width, clamped to 0.04..0.08; every other cell is centred on its column.
          bool leftAlignedName = !header && i == 1;
          if (!leftAlignedName)
            doc.AddText(labelLayer, BeamDxfDocument.ColorWhite, cells[i],
              xx + colW[i] * 0.5, textY, textH, 0.0, 1, 2);
          else
          {
            double pad = Math.Min(0.08, colW[i] * 0.12);
            if (pad < 0.04) pad = 0.04;
            doc.AddText(labelLayer, BeamDxfDocument.ColorWhite, cells[i],
              xx + pad, textY, textH, 0.0, 0, 2);
          }
        }
        xx += colW[i];
      }
      doc.AddLine(borderLayer, BeamDxfDocument.ColorWhite, xx, yTop, xx, yTop - rowH);
      doc.AddLine(borderLayer, BeamDxfDocument.ColorWhite, x0, yTop - rowH, xx, yTop - rowH);
    }
  }
}
