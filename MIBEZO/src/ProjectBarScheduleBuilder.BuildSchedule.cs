/*
 * Builds a steel reinforcement schedule in which each longitudinal bar or folded group of stirrups
 * becomes one row carrying its length, piece count and weight in tonnes. Build walks every beam
 * element on the main form, sorts the rows by story and beam, and adds a subtotal row per story
 * and a grand total row. BuildForDesigner does the same for the one beam open in a designer form,
 * without story subtotals and with localized labels. Subtotal and total rows reuse SegLength to
 * hold per-diameter weights laid out in DiameterColumns order, and WeightForDiameter reads them
 * back from there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace MIBEZO
{
 public static class ProjectBarScheduleBuilder
 {
 /// <summary>
 /// Returns an empty model when no main form is found. Elements are read 1-based up to Jaez.Number
 /// inclusive, and null elements or elements without bars are skipped. Example bar weight: 3 bars
 /// per line, 2 similar stories and 1 similar beam give 6 pieces, and with L = 4.5 m and a unit
 /// weight of 0.888 kg/m the weight is 6 * 4.5 * 0.000888 = 0.023976 t.
 /// </summary>
 public static ProjectBarScheduleModel Build()
 {
 ProjectBarScheduleModel model = new ProjectBarScheduleModel();

 Form f = MainForm.TryGetMainForm();
 if (f == null)
 return model;

 MainForm mf = (MainForm)f;

 List<ProjectBarScheduleRow> bars = new List<ProjectBarScheduleRow>();
 // The sorted set gives unique diameters in ascending order, and that order becomes the diameter
 // column order for every total row.
 SortedSet<int> diameters = new SortedSet<int>();

 for (int jz = 1; jz <= Jaez.Number; jz++)
 {
 JaezElements item = mf.JaezElement[jz];
 if (item == null)
 continue;

 int reinfCount = item.ReinforcementBarNumber;
 if (reinfCount < 1)
 continue;

 string storyName = ResolveStoryName(item);
 // An unnamed element 7 is labelled "B7".
 string beamName = string.IsNullOrEmpty(item.Name)
 ? ("B" + jz)
 : item.Name;
 int simStories = BeamStirrupFabrication.ClampMultiplier(item.SimilarStories);
 int simBeams = BeamStirrupFabrication.ClampMultiplier(item.SimilarBeams);
 int matLong, matStir;
 // Materials are resolved once per element, so all longitudinal rows of an element share matLong
 // and all its stirrups share matStir.
 ResolveJaezRebarMaterials(item, out matLong, out matStir);
 string matNameLong = MaterialDisplayName(matLong);
 string matNameStir = MaterialDisplayName(matStir);

 for (int bi = 1; bi <= reinfCount; bi++)
 {
 ReinforcementBars rb = ToTempBar(item, bi);
 if (rb == null || rb.PointNumbers < 2)
 continue;

 int dia = rb.Diameter;
 if (dia <= 0)
 continue;

 // A bar count of zero or less is scheduled as one bar per line.
 int perLine = rb.Number > 0 ? rb.Number : 1;
 // Part lengths are filled before the length is measured and before CopySegLengths reads
 // PartLength.
 BeamBentBarGeometry.FillPartLengths(rb);
 // The length is rounded to three decimals, and a bar that rounds to zero is dropped before its
 // diameter is recorded, so it adds no column.
 double L = Math.Round(BeamBentBarGeometry.PolylineLength3D(rb), 3);
 if (L < 1e-6)
 continue;

 double kgm = BeamDesignQuantities.UnitWeightKgPerM(dia);
 double tPerM = kgm / 1000.0;
 int total = perLine * simStories * simBeams;
 double wT = total * L * tPerM;

 diameters.Add(dia);
 bars.Add(new ProjectBarScheduleRow
 {
 Kind = ProjectBarScheduleRowKind.Bar,
 StoryName = storyName,
 SimilarStories = simStories,
 BeamName = beamName,
 SimilarBeams = simBeams,
 JaezIndex = jz,
 BarIndex = bi,
 BarCount = perLine,
 DiameterMm = dia,
 BarLabel = "(" + bi + ") " + perLine + "T" + dia,
 TotalCount = total,
 MaterialId = matLong,
 MaterialName = matNameLong,
 LengthM = L,
 UnitWeightTonPerM = tPerM,
 WeightTon = wT,
 PointCount = rb.PointNumbers,
 PointX = CopyPoints(rb.PointXR, rb.PointNumbers),
 PointZ = CopyPoints(rb.PointZR, rb.PointNumbers),
 SegLength = CopySegLengths(rb)
 });
 }

 // Fold identical entries
 int stirCount = item.stirrupsNumber;
 if (stirCount >= 1)
 {
 List<ProjectBarScheduleRow> stirFolds = new List<ProjectBarScheduleRow>();
 for (int si = 1; si <= stirCount; si++)
 {
 int dia = item.stirrupDiameter[si];
 int pointCount = item.stirrupPointNumbers[si];
 if (dia <= 0 || pointCount < 2)
 continue;
 // The arrays are 1-based with slot 0 unused, and seg holds pointCount entries because a closed
 // loop has as many segments as points.
 double[] px = new double[pointCount + 1];
 double[] pz = new double[pointCount + 1];
 double[] seg = new double[pointCount + 1];
 double L = 0;
 for (int p = 1; p <= pointCount; p++)
 {
 // For stirrups the section's Y coordinates are stored in PointX.
 px[p] = item.stirrupPointYR[si, p];
 pz[p] = item.stirrupPointZR[si, p];
 }
 for (int s = 1; s <= pointCount; s++)
 {
 // The last point wraps to the first to close the loop: a 0.3 by 0.5 rectangle gives segments 0.3,
 // 0.5, 0.3, 0.5 and L = 1.6 before the hook allowance.
 int next = s < pointCount ? s + 1 : 1;
 double dYs = px[next] - px[s];
 double dZs = pz[next] - pz[s];
 double segL = Math.Sqrt(dYs * dYs + dZs * dZs);
 // Each stored segment is rounded, while L adds up the unrounded values.
 seg[s] = Math.Round(segL, 3);
 L += segL;
 }
 L += BeamStirrupFabrication.HookAllowanceM(dia);
 L = Math.Round(L, 3);
 if (L < 1e-6)
 continue;
 // A stirrup joins the first existing fold with the same diameter, point count and material, a
 // total length within 0.02 and every segment within 0.015 at the same position. Segments are
 // compared in order, so the same rectangle started at another corner (0.5, 0.3, 0.5, 0.3) does
 // not join.
 ProjectBarScheduleRow merged = null;
 for (int k = 0; k < stirFolds.Count; k++)
 {
 var ex = stirFolds[k];
 if (ex.DiameterMm != dia || ex.PointCount != pointCount)
 continue;
 if (ex.MaterialId != matStir)
 continue;
 if (Math.Abs(ex.LengthM - L) > 0.02)
 continue;
 bool sameSeg = true;
 for (int p = 1; p <= pointCount; p++)
 {
 if (Math.Abs(ex.SegLength[p] - seg[p]) > 0.015)
 {
 sameSeg = false;
 break;
 }
 }
 if (sameSeg)
 {
 merged = ex;
 break;
 }
 }

 if (merged == null)
 {
 // A new fold keeps the geometry of its first stirrup, and BarIndex 10000 + si sets the stirrups'
 // order among themselves. BarCount starts at 0 and the increment below counts this first stirrup.
 merged = new ProjectBarScheduleRow
 {
 Kind = ProjectBarScheduleRowKind.Bar,
 IsStirrup = true,
 StoryName = storyName,
 SimilarStories = simStories,
 BeamName = beamName,
 SimilarBeams = simBeams,
 JaezIndex = jz,
 BarIndex = 10000 + si,
 BarCount = 0,
 DiameterMm = dia,
 MaterialId = matStir,
 MaterialName = matNameStir,
 LengthM = L,
 PointCount = pointCount,
 PointX = px,
 PointZ = pz,
 SegLength = seg
 };
 stirFolds.Add(merged);
 diameters.Add(dia);
 }

 merged.BarCount++;
 }

 // Per-stirrup rows (one row per folded shape; count = identical stirrups)
 for (int ri = 0; ri < stirFolds.Count; ri++)
 {
 // Weights are set only after all stirrups of the element are folded, because the fold counts are
 // final only then. Example: 20 identical stirrups with 3 similar stories and 2 similar beams give
 // 120 pieces.
 ProjectBarScheduleRow row = stirFolds[ri];
 int sameCoords = row.BarCount;
 double kgm = BeamDesignQuantities.UnitWeightKgPerM(row.DiameterMm);
 double tPerM = kgm / 1000.0;
 int total = sameCoords * simStories * simBeams;
 row.TotalCount = total;
 row.UnitWeightTonPerM = tPerM;
 row.WeightTon = total * row.LengthM * tPerM;
 row.BarLabel = "(Stirrup) " + sameCoords + "T" + row.DiameterMm;
 bars.Add(row);
 }
 }
 }

 // DiameterColumns must be set before FlushStory and PackDiameterWeights run, because both read it
 // to lay out the per-diameter slots.
 model.DiameterColumns = diameters.ToList();

 // Rows are ordered by story, then beam name, then longitudinal bars before stirrups (false sorts
 // before true), then BarIndex. This keeps each story's rows together for the subtotal pass below.
 bars.Sort(delegate (ProjectBarScheduleRow a, ProjectBarScheduleRow b)
 {
 int c = string.Compare(a.StoryName, b.StoryName, StringComparison.CurrentCulture);
 if (c != 0)
 return c;
 c = string.Compare(a.BeamName, b.BeamName, StringComparison.CurrentCulture);
 if (c != 0)
 return c;
 c = a.IsStirrup.CompareTo(b.IsStirrup);
 if (c != 0)
 return c;
 return a.BarIndex.CompareTo(b.BarIndex);
 });

 // The pass is single: a story change flushes the previous story's subtotal before the new story's
 // first row is added, so each subtotal follows its own rows.
 string currentStory = null;
 Dictionary<int, double> storyWeights = new Dictionary<int, double>();
 Dictionary<int, double> grandWeights = new Dictionary<int, double>();
 double grandTotal = 0;

 foreach (ProjectBarScheduleRow r in bars)
 {
 if (currentStory != null && !string.Equals(currentStory, r.StoryName, StringComparison.Ordinal))
 FlushStory(model, currentStory, storyWeights);

 currentStory = r.StoryName;
 model.Rows.Add(r);

 if (!storyWeights.ContainsKey(r.DiameterMm))
 storyWeights[r.DiameterMm] = 0;
 storyWeights[r.DiameterMm] += r.WeightTon;

 if (!grandWeights.ContainsKey(r.DiameterMm))
 grandWeights[r.DiameterMm] = 0;
 grandWeights[r.DiameterMm] += r.WeightTon;
 grandTotal += r.WeightTon;
 }

 // This flushes the last story; when there are no rows currentStory is still null and nothing is
 // added.
 FlushStory(model, currentStory, storyWeights);

 ProjectBarScheduleRow totalRow = new ProjectBarScheduleRow
 {
 Kind = ProjectBarScheduleRowKind.GrandTotal,
 BarLabel = "Total",
 WeightTon = grandTotal
 };
 PackDiameterWeights(totalRow, model.DiameterColumns, grandWeights);
 model.Rows.Add(totalRow);
 model.GrandTotalTon = grandTotal;

 return model;
 }

 /// <summary>
 /// Slot i + 1 of SegLength receives the weight for column i, and diameters missing from the map
 /// get 0 from TryGetValue. Columns [10, 12, 16] with map {12: 0.5} give [0, 0, 0.5, 0].
 /// </summary>
 private static void PackDiameterWeights(ProjectBarScheduleRow row, List<int> diameterColumns, Dictionary<int, double> map)
 {
 row.SegLength = new double[diameterColumns.Count + 1];
 for (int i = 0; i < diameterColumns.Count; i++)
 {
 double v;
 map.TryGetValue(diameterColumns[i], out v);
 row.SegLength[i + 1] = v;
 }
 }

 /// <summary>
 /// A bar row returns its own weight only when its diameter matches. Total rows return the packed
 /// slot for that diameter, and an unknown diameter, a null row or missing arrays yield 0.
 /// </summary>
 public static double WeightForDiameter(ProjectBarScheduleRow row, int diameterMm,
			List<int> diameterColumns)
 {
 if (row == null)
 return 0;
 if (row.Kind == ProjectBarScheduleRowKind.Bar)
 return row.DiameterMm == diameterMm ? row.WeightTon : 0;
 if (row.SegLength == null || diameterColumns == null)
 return 0;
 int idx = diameterColumns.IndexOf(diameterMm);
 if (idx < 0 || idx + 1 >= row.SegLength.Length)
 return 0;
 return row.SegLength[idx + 1];
 }

 /// <summary>
 /// Copies the element's bi-th bar, with its point coordinates and part lengths, into a new
 /// ReinforcementBars, or returns null when it has fewer than two points.
 /// </summary>
 private static ReinforcementBars ToTempBar(JaezElements jz, int bi)
 {
 int pn = jz.ReinforcementPointNumbers[bi];
 if (pn < 2)
 return null;

 ReinforcementBars rb = new ReinforcementBars();
 rb.Diameter = jz.ReinforcementDiameter[bi];
 rb.Number = jz.ReinforcementNumber[bi];
 rb.Kind = jz.ReinforcementKind[bi];
 rb.PointNumbers = pn;

 for (int p = 1; p <= pn; p++)
 {
 rb.PointXR[p] = jz.ReinforcementPointXR[bi, p];
 rb.PointYR[p] = jz.ReinforcementPointYR[bi, p];
 rb.PointZR[p] = jz.ReinforcementPointZR[bi, p];
 rb.PartLength[p] = jz.ReinforcementPartLength[bi, p];
 }
 return rb;
 }

 /// <summary>
 /// Uses the section of the first frame of the first span, and each material id falls back to the
 /// other when below 1. An exception keeps whatever was already assigned, and both values start at
 /// 0.
 /// </summary>
 private static void ResolveJaezRebarMaterials(JaezElements jz, out int longMat, out int stirMat)
 {
 longMat = 0;
 stirMat = 0;
 try
 {
 if (jz == null || jz.SpanNumber < 1)
 return;

 int firstFrame = jz.SpanBeams[1, 1];
 if (firstFrame < 1)
 return;

 int section = Core.Model.StructuralModelAnalysisBridge.GetFrameSection(firstFrame);
 Classes.StructuralSection sec;
 if (!Core.Model.SectionStoreAccess.TryGetSection(section, out sec) || sec == null)
 return;

 longMat = MapSteelListIndexToMaterialId(sec.RebarMaterial1);
 stirMat = MapSteelListIndexToMaterialId(sec.RebarMaterial2);
 if (stirMat < 1)
 stirMat = longMat;
 if (longMat < 1)
 longMat = stirMat;
 }
 catch
 {
 }
 }

 /// <summary>
 /// Treats steelListIndex as a 1-based position among the materials whose MType is 0. If the MType
 /// values of materials 1 to 4 are 1, 0, 2, 0, index 1 maps to 2, index 2 maps to 4, and index 3
 /// maps to 0.
 /// </summary>
 public static int MapSteelListIndexToMaterialId(int steelListIndex)
 {
 if (steelListIndex < 1)
 return 0;

 int order = 0;
 for (int m = 1; m <= Material.Number; m++)
 {
 Classes.StructuralMaterial sm = Core.Model.MaterialStoreAccess.EnsureMaterial(m);
 if (sm.MType != 0)
 continue;
 order++;
 if (order == steelListIndex)
 return m;
 }
 return 0;
 }

 /// <summary>
 /// Returns an empty string for ids below 1, for materials that cannot be found and for null names.
 /// </summary>
 private static string MaterialDisplayName(int materialId)
 {
 if (materialId < 1)
 return "";
 Classes.StructuralMaterial sm;
 if (Core.Model.MaterialStoreAccess.TryGetMaterial(materialId, out sm) && sm != null)
 return sm.Name ?? "";
 return "";
 }

 /// <summary>
 /// Copies slots 1 to n into a new 1-based array, so src must hold at least n + 1 entries.
 /// </summary>
 private static double[] CopyPoints(double[] src, int n)
 {
 double[] dst = new double[n + 1];
 for (int p = 1; p <= n; p++)
 dst[p] = src[p];
 return dst;
 }

 /// <summary>
 /// An open bar with PointNumbers points has PointNumbers - 1 segments, stored in slots 1 to arcs.
 /// A stored part length near zero is replaced by the straight 3D distance, and the labels of the
 /// three differences do not affect it because all three squares are summed.
 /// </summary>
 private static double[] CopySegLengths(ReinforcementBars bar)
 {
 int arcs = bar.PointNumbers - 1;
 double[] seg = new double[bar.PointNumbers];
 for (int s = 1; s <= arcs; s++)
 {
 double len = bar.PartLength[s];
 if (len < 1e-9)
 {
 double dY = bar.PointXR[s + 1] - bar.PointXR[s];
 double dZ = bar.PointYR[s + 1] - bar.PointYR[s];
 double dX = bar.PointZR[s + 1] - bar.PointZR[s];
 len = Math.Sqrt(dY * dY + dZ * dZ + dX * dX);
 }
 seg[s] = Math.Round(len, 3);
 }
 return seg;
 }

 private static string ResolveStoryName(JaezElements jz)
 {
 return TryResolveStoryName(jz);
 }

 /// <summary>
 /// Takes the Z of the first joint of the first frame and matches it within 1e-3, first against the
 /// DROWcls level table and then against story levels 0 to storyN inclusive. A matched empty name,
 /// or no match at all, returns Z formatted with up to three decimals (3.2 becomes "3.2"). A
 /// missing span or frame, or any exception, returns "?".
 /// </summary>
 public static string TryResolveStoryName(JaezElements jz)
 {
 try
 {
 if (jz == null || jz.SpanNumber < 1)
 return "?";
 int firstFrame = jz.SpanBeams[1, 1];
 if (firstFrame < 1)
 return "?";

 int jointI = Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(firstFrame);
 double z = Core.Model.StructuralModelAnalysisBridge.GetZ(jointI);

 if (DROWcls.levelValue != null && DROWcls.levelName != null)
 {
 // The loop is bounded by AllLevels and by both array lengths, so tables of unequal length are not
 // read past their end.
 for (int level = 1; level <= DROWcls.AllLevels && level < DROWcls.levelValue.Length && level < DROWcls.levelName.Length; level++)
 {
 if (Math.Abs(DROWcls.levelValue[level] - z) <= 1e-3)
 return string.IsNullOrEmpty(DROWcls.levelName[level])
 ? z.ToString("0.###")
 : DROWcls.levelName[level];
 }
 }

 int storyN = Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers();
 for (int k = 0; k <= storyN; k++)
 {
 double lvl = Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(k);
 if (Math.Abs(lvl - z) <= 1e-3)
 {
 string nm = Core.Model.StructuralModelAnalysisBridge.GetStoryName(k);
 return string.IsNullOrEmpty(nm) ? z.ToString("0.###") : nm;
 }
 }

 return z.ToString("0.###");
 }
 catch
 {
 return "?";
 }
 }

 /// <summary>
 /// If the main form or the element cannot be found, or the lookup throws, the multipliers stay 1
 /// and the materials stay 0. Story names are empty and no story subtotal rows are produced.
 /// </summary>
 public static ProjectBarScheduleModel BuildForDesigner(BeamDesignerForm d)
 {
 ProjectBarScheduleModel model = new ProjectBarScheduleModel();
 if (d == null)
 return model;

 List<ProjectBarScheduleRow> bars = new List<ProjectBarScheduleRow>();
 SortedSet<int> diameters = new SortedSet<int>();
 string beamName = d.SelectedBeamDisplayName;
 if (string.IsNullOrEmpty(beamName))
 beamName = "Beam " + d.SelectedJaezForDesign;

 int matLong, matStir;
 matLong = 0;
 matStir = 0;
 int simStories = 1;
 int simBeams = 1;
 try
 {
 Form f = MainForm.TryGetMainForm();
 int jzi = d.SelectedJaezForDesign;
 MainForm mf = f as MainForm;
 if (mf != null && jzi >= 1 && jzi <= Jaez.Number && mf.JaezElement[jzi] != null)
 {
 ResolveJaezRebarMaterials(mf.JaezElement[jzi], out matLong, out matStir);
 simStories = BeamStirrupFabrication.ClampMultiplier(mf.JaezElement[jzi].SimilarStories);
 simBeams = BeamStirrupFabrication.ClampMultiplier(mf.JaezElement[jzi].SimilarBeams);
 }
 }
 catch
 {
 }

 string matNameLong = MaterialDisplayName(matLong);
 string matNameStir = MaterialDisplayName(matStir);

 for (int bi = 1; bi <= d.ReinforcementBarNumber; bi++)
 {
 ReinforcementBars rb = d.ReinforcementBar[bi];
 if (rb == null || rb.PointNumbers < 2)
 continue;

 int dia = rb.Diameter;
 if (dia <= 0)
 continue;

 int perLine = rb.Number > 0 ? rb.Number : 1;
 BeamBentBarGeometry.FillPartLengths(rb);
 double L = Math.Round(BeamBentBarGeometry.PolylineLength3D(rb), 3);
 if (L < 1e-6)
 continue;

 double kgm = BeamDesignQuantities.UnitWeightKgPerM(dia);
 double tPerM = kgm / 1000.0;
 int total = perLine * simStories * simBeams;
 double wT = total * L * tPerM;
 diameters.Add(dia);
 bars.Add(new ProjectBarScheduleRow
 {
 Kind = ProjectBarScheduleRowKind.Bar,
 StoryName = "",
 SimilarStories = simStories,
 BeamName = beamName,
 SimilarBeams = simBeams,
 JaezIndex = d.SelectedJaezForDesign,
 BarIndex = bi,
 BarCount = perLine,
 DiameterMm = dia,
 BarLabel = "(" + bi + ") " + perLine + "T" + dia,
 TotalCount = total,
 MaterialId = matLong,
 MaterialName = matNameLong,
 LengthM = L,
 UnitWeightTonPerM = tPerM,
 WeightTon = wT,
 PointCount = rb.PointNumbers,
 PointX = CopyPoints(rb.PointXR, rb.PointNumbers),
 PointZ = CopyPoints(rb.PointZR, rb.PointNumbers),
 SegLength = CopySegLengths(rb)
 });
 }

 List<ProjectBarScheduleRow> stirFolds = new List<ProjectBarScheduleRow>();
 // Stirrups come from the designer's Stirrup objects and are folded with the same tolerances as in
 // Build.
 for (int si = 1; si <= d.stirrupsNumber; si++)
 {
 var s = d.Stirrup[si];
 if (s == null || s.PointNumbers < 2 || s.Diameter <= 0)
 continue;

 int pointCount = s.PointNumbers;
 int dia = s.Diameter;

 // Stirrup polyline + hook allowance (closed loop).
 double[] px = new double[pointCount + 1];
 double[] pz = new double[pointCount + 1];
 double[] seg = new double[pointCount + 1];
 double L = 0;
 for (int p = 1; p <= pointCount; p++)
 {
 px[p] = s.PointYR[p];
 pz[p] = s.PointZR[p];
 }
 for (int p = 1; p <= pointCount; p++)
 {
 int next = p < pointCount ? p + 1 : 1;
 double dY = px[next] - px[p];
 double dZ = pz[next] - pz[p];
 double segL = Math.Sqrt(dY * dY + dZ * dZ);
 seg[p] = Math.Round(segL, 3);
 L += segL;
 }
 L += BeamStirrupFabrication.HookAllowanceM(dia);
 L = Math.Round(L, 3);
 if (L < 1e-6)
 continue;

 ProjectBarScheduleRow merged = null;
 for (int k = 0; k < stirFolds.Count; k++)
 {
 var ex = stirFolds[k];
 if (ex.DiameterMm != dia || ex.PointCount != pointCount)
 continue;
 if (ex.MaterialId != matStir)
 continue;
 if (Math.Abs(ex.LengthM - L) > 0.02)
 continue;
 bool sameSeg = true;
 for (int p = 1; p <= pointCount; p++)
 {
 if (Math.Abs(ex.SegLength[p] - seg[p]) > 0.015)
 {
 sameSeg = false;
 break;
 }
 }
 if (sameSeg)
 {
 merged = ex;
 break;
 }
 }

 if (merged == null)
 {
 merged = new ProjectBarScheduleRow
 {
 Kind = ProjectBarScheduleRowKind.Bar,
 IsStirrup = true,
 StoryName = "",
 SimilarStories = simStories,
 BeamName = beamName,
 SimilarBeams = simBeams,
 JaezIndex = d.SelectedJaezForDesign,
 BarIndex = 10000 + si,
 BarCount = 0,
 DiameterMm = dia,
 MaterialId = matStir,
 MaterialName = matNameStir,
 LengthM = L,
 PointCount = pointCount,
 PointX = px,
 PointZ = pz,
 SegLength = seg
 };
 stirFolds.Add(merged);
 diameters.Add(dia);
 }

 merged.BarCount++;
 }

 for (int ri = 0; ri < stirFolds.Count; ri++)
 {
 ProjectBarScheduleRow row = stirFolds[ri];
 int sameCoords = row.BarCount;
 double kgm = BeamDesignQuantities.UnitWeightKgPerM(row.DiameterMm);
 double tPerM = kgm / 1000.0;
 int total = sameCoords * simStories * simBeams;
 row.TotalCount = total;
 row.UnitWeightTonPerM = tPerM;
 row.WeightTon = total * row.LengthM * tPerM;
 string stirLabel = Myglobals.TheLanguage == 1 ? "إسورة" : Myglobals.TheLanguage == 2 ? "Хомут" : "Stirrup";
 row.BarLabel = "(" + stirLabel + ") " + sameCoords + "T" + row.DiameterMm;
 bars.Add(row);
 }

 model.DiameterColumns = diameters.ToList();

 // There is no story or beam key here, because every row belongs to the one beam.
 bars.Sort(delegate (ProjectBarScheduleRow a, ProjectBarScheduleRow b)
 {
 int c = a.IsStirrup.CompareTo(b.IsStirrup);
 if (c != 0)
 return c;
 return a.BarIndex.CompareTo(b.BarIndex);
 });

 Dictionary<int, double> grandWeights = new Dictionary<int, double>();
 double grandTotal = 0;

 foreach (ProjectBarScheduleRow r in bars)
 {
 model.Rows.Add(r);
 if (!grandWeights.ContainsKey(r.DiameterMm))
 grandWeights[r.DiameterMm] = 0;
 grandWeights[r.DiameterMm] += r.WeightTon;
 grandTotal += r.WeightTon;
 }

 // Language 1 and 2 select translated labels, and any other value uses English.
 string grandLabel = Myglobals.TheLanguage == 1 ? "المجموع" : Myglobals.TheLanguage == 2 ? "Итого" : "Total";
 ProjectBarScheduleRow totalRow = new ProjectBarScheduleRow
 {
 Kind = ProjectBarScheduleRowKind.GrandTotal,
 BarLabel = grandLabel,
 WeightTon = grandTotal
 };
 PackDiameterWeights(totalRow, model.DiameterColumns, grandWeights);
 model.Rows.Add(totalRow);
 model.GrandTotalTon = grandTotal;

 return model;
 }

 /// <summary>
 /// Joins the nonzero segment lengths with " + " using up to two decimals, for example "0.3 + 0.5 +
 /// 0.3 + 0.5". Total rows have PointCount 0 and so return an empty string.
 /// </summary>
 public static string FormatSegmentDims(ProjectBarScheduleRow row)
 {
 if (row == null || row.SegLength == null || row.PointCount < 2)
 return "";

 List<string> parts = new List<string>();
 // For stirrups (closed loop) use PointCount segments; for open bars PointCount-1.
 int endIdx = row.IsStirrup ? row.PointCount : row.PointCount - 1;
 int i = 1;
 while (i <= endIdx)
 {
 // Stops at the end of the array when PointCount claims more segments than SegLength holds.
 if (i >= row.SegLength.Length) break;
 var len = row.SegLength[i];
 if (len < 1e-6) { i++; continue; }
 parts.Add(len.ToString("0.##"));
 i++;
 }
 return string.Join(" + ", parts.ToArray());
 }

 /// <summary>
 /// Adds a story subtotal row, packs its per-diameter weights and then clears the dictionary so the
 /// next story starts from zero. Packing after the add still fills the row, because the model holds
 /// the same object.
 /// </summary>
 private static void FlushStory(ProjectBarScheduleModel model, string currentStory, Dictionary<int, double> storyWeights)
 {
 if (currentStory == null)
 return;

 ProjectBarScheduleRow subRow = new ProjectBarScheduleRow
 {
 Kind = ProjectBarScheduleRowKind.StoryTotal,
 StoryName = currentStory,
 BarLabel = "Total",
 WeightTon = storyWeights.Values.Sum()
 };
 model.Rows.Add(subRow);
 PackDiameterWeights(subRow, model.DiameterColumns, storyWeights);
 storyWeights.Clear();
 }
 }
}
