/*
 * Turns the current graphic selection into rows for a property grid and writes edits made there
 * back into the model. Load first gathers the selected items from either the plan stores or the
 * elevation stores into per-kind index arrays and settles on one kind (or Mixed). It then reads
 * the shared appearance values and the kind's geometry into string fields, using the varies marker
 * wherever the items disagree. GetProperties lists only the rows that Show allows for that kind,
 * and each setter changes every selected item of the matching kind before calling Commit to hand
 * the edit to the host. The loading flag, the elevSpace switch and the host reference are shared
 * by all of these steps, and the setters only work after a Load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Bridge object exposed as the PropertyGrid's <c>SelectedObject</c> when one or more
    /// graphic (plan or elevation-view) items are selected.
    ///
    /// The object is built once per selection and handed to the grid; only the rows that
    /// apply to the selected kind are listed. For a multi-selection, rows whose value
    /// differs across items are shown as <see cref="VariesToken"/> and skipped when applying.
    ///
    /// Every dimension is an editable property. Editing one transforms every selected
    /// item of that kind — e.g. changing a Line's Length keeps its start point and moves its end.
    /// </summary>
    public sealed class GraphicSelectionProperties : ICustomTypeDescriptor
    {
        /// <summary>
        /// Marker shown in a row when the selected items disagree on its value. IsVaries also
        /// treats blank input as this marker, so a setter ignores either one and leaves the items
        /// unchanged.
        /// </summary>
        public const string VariesToken = "*VARIES*";

        /// <summary>
        /// Form passed to the most recent Load; ReloadLive, Commit and ForEachPolyMember go through
        /// it, so none of them can work before the first Load.
        /// </summary>
        private MainForm host;
        /// <summary>
        /// True only while Load is running, and every setter returns early while it is set. A write
        /// that the grid pushes back during a reload therefore cannot change the model or trigger
        /// Commit.
        /// </summary>
        private bool loading;

        // --- selection ---
        private GraphicPropertyKind kind = GraphicPropertyKind.None;
        /// <summary>
        /// Number of selected entities once polyline segments are merged: each polyline counts once
        /// however many of its segments are selected.
        /// </summary>
        private int count;

        // Member indices, by kind.
        private int[] lines = new int[0];
        /// <summary>
        /// Each of these arrays holds the 1-based store indices of the selected items of one kind,
        /// except polys, which holds polyline ids. CollectFromSpace replaces all of them together,
        /// so they always describe the same selection and the same space.
        /// </summary>
        private int[] circles = new int[0];
        private int[] arcs = new int[0];
        private int[] ellipses = new int[0];
        private int[] arcEllipses = new int[0];
        private int[] texts = new int[0];
        private int[] polys = new int[0];

        // True when the objects live in the elevation plane (the elevation graphics
        // overlay) rather than world plan space — the grid then reads/writes the
        // elevation stores instead of the plan ones.
        private bool elevSpace;

        /// <summary>
        /// Kind chosen by CollectFromSpace: None, Mixed, or the single kind present. Show and most
        /// setters branch on it.
        /// </summary>
        public GraphicPropertyKind Kind { get { return kind; } }

        // True while the values shown/applied are ELEVATION-space coordinates (the
        // elevation graphics overlay), so the grid labels them accordingly instead of
        // as plan X/Y — an elevation line is in elevation space, not world space.
        public bool ElevationSpace { get { return elevSpace; } }

        // Overlay accessors — an elevation-space operation reads/writes the elevation
        // stores rather than the plan ones.
        private StructuralGraphicLine LineAt(int i)
        {
            // Each accessor takes the model from the shared store on every call and picks the
            // E-suffixed store when elevSpace is set. Calls made after a space switch therefore
            // reach the other store's items at the same index.
            MIBEZO.Classes.StructuralModel m = StructuralModelStore.Instance.Model;
            return elevSpace ? m.GraphicLinesE[i] : m.GraphicLines[i];
        }
        /// <summary>
        /// Same choice as LineAt, applied to circles.
        /// </summary>
        private StructuralGraphicCircle CircleAt(int i)
        {
            MIBEZO.Classes.StructuralModel m = StructuralModelStore.Instance.Model;
            return elevSpace ? m.GraphicCirclesE[i] : m.GraphicCircles[i];
        }
        private StructuralGraphicArch ArchAt(int i)
        {
            MIBEZO.Classes.StructuralModel m = StructuralModelStore.Instance.Model;
            return elevSpace ? m.GraphicArchesE[i] : m.GraphicArches[i];
        }
        private StructuralGraphicEllipse EllipseAt(int i)
        {
            MIBEZO.Classes.StructuralModel m = StructuralModelStore.Instance.Model;
            return elevSpace ? m.GraphicEllipsesE[i] : m.GraphicEllipses[i];
        }
        private StructuralGraphicArchEllipse ArchEllipseAt(int i)
        {
            MIBEZO.Classes.StructuralModel m = StructuralModelStore.Instance.Model;
            return elevSpace ? m.GraphicArchEllipsesE[i] : m.GraphicArchEllipses[i];
        }
        private StructuralGraphicText TextAt(int i)
        {
            MIBEZO.Classes.StructuralModel m = StructuralModelStore.Instance.Model;
            return elevSpace ? m.GraphicTextsE[i] : m.GraphicTexts[i];
        }
        /// <summary>
        /// Item counts from the global counters, one pair per kind and space. CollectFromSpace
        /// loops from 1 up to and including these counts, so the stores are read as 1-based.
        /// </summary>
        private int LineCount() { return elevSpace ? Myglobals.LineObjectNumberE : Myglobals.LineObjectNumber; }
        private int CircleCount() { return elevSpace ? Myglobals.CircleObjectNumberE : Myglobals.CircleObjectNumber; }
        private int ArchCount() { return elevSpace ? Myglobals.ArchObjectNumberE : Myglobals.ArchObjectNumber; }
        private int EllipseCount() { return elevSpace ? Myglobals.EllipseObjectNumberE : Myglobals.EllipseObjectNumber; }
        private int ArchEllipseCount() { return elevSpace ? Myglobals.ArchEllipseObjectNumberE : Myglobals.ArchEllipseObjectNumber; }
        private int TextCount() { return elevSpace ? Myglobals.TextObjectNumberE : Myglobals.TextObjectNumber; }
        /// <summary>
        /// Polyline header layer and closed flags are kept in separate per-space arrays indexed by
        /// polyline id. These helpers read and write the array that matches elevSpace.
        /// </summary>
        private int PolyLayer(int pid) { return elevSpace ? PolyLineObjectE.InLayer[pid] : PolyLineObject.InLayer[pid]; }
        private void SetPolyLayer(int pid, int v) { if (elevSpace) PolyLineObjectE.InLayer[pid] = v; else PolyLineObject.InLayer[pid] = v; }
        private int PolyClosed(int pid) { return elevSpace ? PolyLineObjectE.IsClosed[pid] : PolyLineObject.IsClosed[pid]; }
        private void SetPolyClosed(int pid, int v) { if (elevSpace) PolyLineObjectE.IsClosed[pid] = v; else PolyLineObject.IsClosed[pid] = v; }

        /// <summary>Build the property set for the current graphic selection and reload rows.</summary>
        public void Load(MainForm form)
        {
            // The form is stored before collecting, because the later reads go through it:
            // ForEachPolyMember asks it for the membership index.
            host = form;
            // The flag is raised for the whole rebuild so grid writes are ignored, and the finally
            // block clears it even when a read throws.
            loading = true;
            try
            {
                // Order matters here. Collect sets kind, the index arrays and elevSpace, and
                // ReadGeneral and ReadGeometry then read through those.
                Collect();
                ReadGeneral();
                ReadGeometry();
            }
            finally
            {
                loading = false;
            }
        }

        /// <summary>
        /// Re-read the selected items from the LIVE model and refresh the rows — without
        /// changing the selection — so every row shows the real, current values.
        /// </summary>
        public void ReloadLive()
        {
            // Before any Load there is no host to work with, so the call does nothing. Afterwards
            // it repeats Load on the current model flags, which means a selection changed
            // elsewhere also shows up.
            if (host == null) return;
            Load(host);
        }

        // -----------------------------------------------------------------
        // Collection
        // -----------------------------------------------------------------

        private void Collect()
        {
            // Graphics are drawn on the plan AND a separate elevation overlay. Start from
            // the space the host reports as active; a selection lives in exactly one space,
            // so if nothing is selected there, read the other one.
            bool recorded = false;
            // If the host query throws, the plan space is tried first, because recorded stays
            // false.
            try { recorded = host.IsElevationGraphicViewActive(); } catch { }
            // The second pass runs only when the first found nothing. A selection in the other
            // space is still shown, and elevSpace ends up naming the space that was read last.
            CollectFromSpace(recorded);
            if (count == 0) CollectFromSpace(!recorded);
        }

        /// <summary>
        /// Fills the index arrays for one space. It keeps only items that are selected, pass the
        /// Visible test, sit at the active level and are not on a hidden layer. Lines and arcs that
        /// belong to a polyline are folded into their polyline's id.
        /// </summary>
        private void CollectFromSpace(bool elevation)
        {
            // Set first, because every accessor and count helper below reads it.
            elevSpace = elevation;

            // Plan graphics live at the displayed story's elevation; elevation-space ones
            // are kept by their stamped atElevation instead.
            double planElevation = 0;
            // Only plan items need the displayed story's level. If the level lookup throws,
            // planElevation stays 0 and only plan items at Z = 0 match.
            if (!elevSpace)
            {
                try { planElevation = DROWcls.levelValue[Myglobals.SelectedStory]; }
                catch { }
            }

            // The HashSet removes duplicates. Example: three selected segments of polyline 4 add 4
            // three times, but polys ends up as {4} and counts once.
            List<int> linesL = new List<int>();
            HashSet<int> polyIds = new HashSet<int>();

            StructuralGraphicLine l;
            // The index runs from 1 through LineCount inclusive, matching the 1-based stores.
            for (int i = 1; i <= LineCount(); i++)
            {
                l = LineAt(i);
                // An item is kept only when Selected is non-zero and Visible is exactly 0; all
                // other combinations are skipped.
                if (l.Selected == 0 || l.Visible != 0) continue;
                // Elevation items must match the active elevation by their stamped value. Plan
                // lines must have both end Z values exactly equal to the story level, so a sloped
                // line, or one whose Z differs by any rounding, is left out.
                if (elevSpace ? !GraphicStore.MatchesActiveElev(l.AtElevation)
                              : (l.Z1Real != planElevation || l.Z2Real != planElevation))
                    continue;
                // Layer index 0 or below is not checked. A positive index is dropped when that
                // layer is hidden.
                if (l.InLayer >= 1 && !LayerObject.Visible[l.InLayer]) continue;
                // A segment that belongs to a polyline is represented only by its polyline id and
                // never appears in lines, so per-line edits do not touch polyline segments.
                if (l.InPolyLine != 0) polyIds.Add(l.InPolyLine);
                else linesL.Add(i);
            }

            List<int> circlesL = new List<int>();
            StructuralGraphicCircle c;
            for (int i = 1; i <= CircleCount(); i++)
            {
                c = CircleAt(i);
                if (c.Selected == 0 || c.Visible != 0) continue;
                if (elevSpace ? !GraphicStore.MatchesActiveElev(c.AtElevation) : (c.ZReal != planElevation)) continue;
                if (c.InLayer >= 1 && !LayerObject.Visible[c.InLayer]) continue;
                circlesL.Add(i);
            }

            List<int> arcsL = new List<int>();
            StructuralGraphicArch a;
            for (int i = 1; i <= ArchCount(); i++)
            {
                a = ArchAt(i);
                if (a.Selected == 0 || a.Visible != 0) continue;
                if (elevSpace ? !GraphicStore.MatchesActiveElev(a.AtElevation) : (a.ZReal != planElevation)) continue;
                if (a.InLayer >= 1 && !LayerObject.Visible[a.InLayer]) continue;
                if (a.InPolyLine != 0) polyIds.Add(a.InPolyLine);
                else arcsL.Add(i);
            }

            List<int> ellipsesL = new List<int>();
            StructuralGraphicEllipse e;
            for (int i = 1; i <= EllipseCount(); i++)
            {
                e = EllipseAt(i);
                if (e.Selected == 0 || e.Visible != 0) continue;
                if (elevSpace ? !GraphicStore.MatchesActiveElev(e.AtElevation) : (e.ZReal != planElevation)) continue;
                if (e.InLayer >= 1 && !LayerObject.Visible[e.InLayer]) continue;
                ellipsesL.Add(i);
            }

            List<int> arcEllipsesL = new List<int>();
            StructuralGraphicArchEllipse ae;
            for (int i = 1; i <= ArchEllipseCount(); i++)
            {
                ae = ArchEllipseAt(i);
                if (ae.Selected == 0 || ae.Visible != 0) continue;
                if (elevSpace ? !GraphicStore.MatchesActiveElev(ae.AtElevation) : (ae.ZReal != planElevation)) continue;
                if (ae.InLayer >= 1 && !LayerObject.Visible[ae.InLayer]) continue;
                arcEllipsesL.Add(i);
            }

            List<int> textsL = new List<int>();
            StructuralGraphicText t;
            for (int i = 1; i <= TextCount(); i++)
            {
                t = TextAt(i);
                if (t.Selected == 0 || t.Visible != 0) continue;
                if (elevSpace ? !GraphicStore.MatchesActiveElev(t.AtElevation) : (t.ZReal != planElevation)) continue;
                if (t.InLayer >= 1 && !LayerObject.Visible[t.InLayer]) continue;
                textsL.Add(i);
            }

            // The arrays are replaced outright, so nothing from an earlier selection or space
            // carries over.
            lines = linesL.ToArray();
            circles = circlesL.ToArray();
            arcs = arcsL.ToArray();
            ellipses = ellipsesL.ToArray();
            arcEllipses = arcEllipsesL.ToArray();
            texts = textsL.ToArray();
            // HashSet order is not sorted, so polys[0] is whichever id CopyTo puts first. It only
            // matters when exactly one polyline is selected.
            polys = new int[polyIds.Count];
            polyIds.CopyTo(polys);

            // Distinct kinds present — determines the category a mixed set falls into.
            int kinds = 0;
            // Counts how many kinds are present. Example: two lines and one circle give kinds = 2
            // and count = 3, which makes the kind Mixed.
            if (lines.Length > 0)       kinds++;
            if (polys.Length > 0)       kinds++;
            if (circles.Length > 0)     kinds++;
            if (arcs.Length > 0)        kinds++;
            if (ellipses.Length > 0)    kinds++;
            if (arcEllipses.Length > 0) kinds++;
            if (texts.Length > 0)       kinds++;

            // Sum across all kinds, with polylines counted by id rather than by segment.
            count = lines.Length + polys.Length + circles.Length + arcs.Length + ellipses.Length + arcEllipses.Length + texts.Length;

            // Checked in order: empty, then mixed, then the single kind present. The final else
            // can only be Text, because every other array is empty by then.
            if (count == 0)
                kind = GraphicPropertyKind.None;
            else if (kinds > 1)
                kind = GraphicPropertyKind.Mixed;
            else if (lines.Length > 0)
                kind = GraphicPropertyKind.Line;
            else if (polys.Length > 0)
                kind = GraphicPropertyKind.PolyLine;
            else if (circles.Length > 0)
                kind = GraphicPropertyKind.Circle;
            else if (arcs.Length > 0)
                kind = GraphicPropertyKind.Arc;
            else if (ellipses.Length > 0)
                kind = GraphicPropertyKind.Ellipse;
            else if (arcEllipses.Length > 0)
                kind = GraphicPropertyKind.ArcEllipse;
            else
                kind = GraphicPropertyKind.Text;

            // The label is also returned as the class and component name through the type
            // descriptor.
            objectType = BuildObjectTypeLabel();
            // A handle is shown only for a single entity. Two or more show the varies marker and
            // an empty selection shows an empty string.
            handle = (count == 1) ? FirstHandle() : ((count == 0) ? "" : VariesToken);
            // The chosen vertex is kept only while exactly one polyline stays selected, which lets
            // a reload land on the same vertex. Any other selection resets it to 1.
            if (kind != GraphicPropertyKind.PolyLine || polys.Length != 1) vertexIndex = 1;
        }

        /// <summary>
        /// Gives the singular name for one item. For several items it gives the plural with the
        /// count in brackets, e.g. three lines give "Lines (3)". The concatenation binds only to
        /// the plural branch of each conditional.
        /// </summary>
        private string BuildObjectTypeLabel()
        {
            if (kind == GraphicPropertyKind.None)    return Loc("No selection", "لا تحديد", "Нет выбора");
            if (kind == GraphicPropertyKind.Mixed)   return Loc("Mixed", "مختلط", "Смешанный") + " (" + count + ")";
            if (kind == GraphicPropertyKind.Line)    return lines.Length == 1 ? Loc("Line", "خط", "Линия") : Loc("Lines", "خطوط", "Линии") + " (" + lines.Length + ")";
            if (kind == GraphicPropertyKind.PolyLine)
                return polys.Length == 1 ? Loc("Polyline", "بولي لاين", "Полилиния") : Loc("Polylines", "بولي لاين", "Полилинии") + " (" + polys.Length + ")";
            if (kind == GraphicPropertyKind.Circle)  return circles.Length == 1 ? Loc("Circle", "دائرة", "Окружность") : Loc("Circles", "دوائر", "Окружности") + " (" + circles.Length + ")";
            if (kind == GraphicPropertyKind.Arc)     return arcs.Length == 1 ? Loc("Arc", "قوس", "Дуга") : Loc("Arcs", "أقواس", "Дуги") + " (" + arcs.Length + ")";
            if (kind == GraphicPropertyKind.Ellipse) return ellipses.Length == 1 ? Loc("Ellipse", "قطع ناقص", "Эллипс") : Loc("Ellipses", "قطوع ناقصة", "Эллипсы") + " (" + ellipses.Length + ")";
            if (kind == GraphicPropertyKind.ArcEllipse) return arcEllipses.Length == 1 ? Loc("Elliptical arc", "قوس قطع ناقص", "Эллиптическая дуга") : Loc("Elliptical arcs", "أقواس قطع ناقص", "Эллиптические дуги") + " (" + arcEllipses.Length + ")";
            return texts.Length == 1 ? Loc("Text", "نص", "Текст") : Loc("Texts", "نصوص", "Тексты") + " (" + texts.Length + ")";
        }

        // L#/PL#/C#/A#/E#/AE#/T#
        private string FirstHandle()
        {
            // The first array of length 1 gives the prefix plus its index, e.g. circle 12 gives
            // "C12". Because count is 1 when this runs, exactly one array has a single entry.
            if (lines.Length == 1) return "L" + lines[0];
            if (polys.Length == 1) return "PL" + polys[0];
            if (circles.Length == 1) return "C" + circles[0];
            if (arcs.Length == 1) return "A" + arcs[0];
            if (ellipses.Length == 1) return "E" + ellipses[0];
            if (arcEllipses.Length == 1) return "AE" + arcEllipses[0];
            if (texts.Length == 1) return "T" + texts[0];
            return "";
        }

        /// <summary>
        /// Language 1 picks Arabic, 2 picks Russian, and any other value falls back to English.
        /// </summary>
        private static string Loc(string en, string ar, string ru)
        {
            return Myglobals.TheLanguage == 1 ? ar : (Myglobals.TheLanguage == 2 ? ru : en);
        }

        // -----------------------------------------------------------------
        // General (layer / color / lineweight / linetype)
        // -----------------------------------------------------------------

        private void ReadGeneral()
        {
            // Each appearance value keeps a first-seen value, a set flag and a varies flag. An
            // attribute that no item supplies stays unset and is shown as varies.
            int layerVal = 0;
            string colorVal = "";
            int widthVal = 0;
            int styleVal = 0;

            bool layerSet = false, colorSet = false, widthSet = false, styleSet = false;
            bool layerVar = false, colorVar = false, widthVar = false, styleVar = false;

            // Folds one item into the four running values. Zero, negative or empty inputs are
            // skipped rather than counted as a difference, so an item without a colour does not
            // make Color vary. Colours are compared without regard to case, so "Red" and "red"
            // match.
            Action<int, string, int, int> acc = delegate(int ly, string cl, int w, int st)
            {
                if (ly > 0)
                {
                    if (!layerSet) { layerVal = ly; layerSet = true; }
                    else if (ly != layerVal) layerVar = true;
                }
                if (!string.IsNullOrEmpty(cl))
                {
                    if (!colorSet) { colorVal = cl; colorSet = true; }
                    else if (!string.Equals(cl, colorVal, StringComparison.OrdinalIgnoreCase)) colorVar = true;
                }
                if (w > 0)
                {
                    if (!widthSet) { widthVal = w; widthSet = true; }
                    else if (w != widthVal) widthVar = true;
                }
                if (st > 0)
                {
                    if (!styleSet) { styleVal = st; styleSet = true; }
                    else if (st != styleVal) styleVar = true;
                }
            };

            // Every loop stops early once all four values already vary, since more items cannot
            // change the outcome.
            for (int k = 0; k < lines.Length; k++)
            {
                StructuralGraphicLine L = LineAt(lines[k]);
                acc(L.InLayer, L.Color, L.Width, L.Style);
                if (layerVar && colorVar && widthVar && styleVar) break;
            }
            for (int k = 0; k < circles.Length; k++)
            {
                StructuralGraphicCircle C = CircleAt(circles[k]);
                acc(C.InLayer, C.Color, C.Width, C.Style);
                if (layerVar && colorVar && widthVar && styleVar) break;
            }
            for (int k = 0; k < arcs.Length; k++)
            {
                StructuralGraphicArch A = ArchAt(arcs[k]);
                acc(A.InLayer, A.Color, A.Width, A.Style);
                if (layerVar && colorVar && widthVar && styleVar) break;
            }
            for (int k = 0; k < ellipses.Length; k++)
            {
                StructuralGraphicEllipse E = EllipseAt(ellipses[k]);
                acc(E.InLayer, E.Color, E.Width, E.Style);
                if (layerVar && colorVar && widthVar && styleVar) break;
            }
            for (int k = 0; k < arcEllipses.Length; k++)
            {
                StructuralGraphicArchEllipse A = ArchEllipseAt(arcEllipses[k]);
                acc(A.InLayer, A.Color, A.Width, A.Style);
                if (layerVar && colorVar && widthVar && styleVar) break;
            }
            for (int k = 0; k < texts.Length; k++)
            {
                StructuralGraphicText T = TextAt(texts[k]);
                acc(T.InLayer, T.Color, T.Width, T.Style);
                if (layerVar && colorVar && widthVar && styleVar) break;
            }
            // A polyline's appearance is that of its member segments, so read those too.
            for (int k = 0; k < polys.Length; k++)
            {
                int pid = polys[k];
                // Layer sits on the POLYLINE header, not its members.
                acc(PolyLayer(pid), null, 0, 0);
                // After the header's layer, the colour, width and style of each member line and
                // arc are folded in. A member's own layer is also compared, so a member on another
                // layer than its header makes Layer vary.
                ForEachPolyMember(pid,
                    delegate(StructuralGraphicLine L) { acc(L.InLayer, L.Color, L.Width, L.Style); },
                    delegate(StructuralGraphicArch A) { acc(A.InLayer, A.Color, A.Width, A.Style); });
                if (layerVar && colorVar && widthVar && styleVar) break;
            }

            // Layer shows the layer's name when all items agree. Lineweight gets an " mm" suffix,
            // which ParseWidth reads back. Linetype shows the plain style number.
            layer = (!layerVar && layerSet) ? ((layerVal >= 1) ? LayerObject.Name[layerVal] : VariesToken) : VariesToken;
            color = (!colorVar && colorSet) ? colorVal : VariesToken;
            lineweight = (!widthVar && widthSet) ? (widthVal + " mm") : VariesToken;
            linetype = (!styleVar && styleSet) ? styleVal.ToString() : VariesToken;
        }

        // -----------------------------------------------------------------
        // Geometry
        // -----------------------------------------------------------------

        private void ReadGeometry()
        {
            // Every geometry row starts as the varies marker. Rows for other kinds, and derived
            // rows that are not computed below, keep showing that marker.
            startX = startY = startZ = endX = endY = endZ = length = angle = deltaX = deltaY = VariesToken;
            centerX = centerY = centerZ = diameter = radius = circumference = area = VariesToken;
            startAngle = endAngle = majorDiameter = minorDiameter = rotation = VariesToken;
            positionX = positionY = positionZ = contents = height = fontName = VariesToken;
            closed = vertexCount = vertexX = vertexY = vertexZ = bulge = VariesToken;
            totalLength = segmentLength = segmentAngle = contourElevation = VariesToken;

            // Each branch compares every selected item with the first one field by field, and
            // marks a field as varying on the first mismatch. The comparisons are exact double
            // equality.
            if (kind == GraphicPropertyKind.Line && lines.Length > 0)
            {
                StructuralGraphicLine first = LineAt(lines[0]);
                double sx = first.X1Real, sy = first.Y1Real, sz = first.Z1Real;
                double ex = first.X2Real, ey = first.Y2Real, ez = first.Z2Real;
                bool sxV = false, syV = false, szV = false, exV = false, eyV = false, ezV = false;

                // The loop starts at 1 because item 0 is the reference, and it stops once all six
                // coordinates vary.
                for (int k = 1; k < lines.Length; k++)
                {
                    StructuralGraphicLine L = LineAt(lines[k]);
                    if (L.X1Real != sx) sxV = true;
                    if (L.Y1Real != sy) syV = true;
                    if (L.Z1Real != sz) szV = true;
                    if (L.X2Real != ex) exV = true;
                    if (L.Y2Real != ey) eyV = true;
                    if (L.Z2Real != ez) ezV = true;
                    if (sxV && syV && szV && exV && eyV && ezV) break;
                }

                // Fmt rounds each value for display or returns the marker when its flag is set.
                startX = Fmt(sxV, sx); startY = Fmt(syV, sy); startZ = Fmt(szV, sz);
                endX = Fmt(exV, ex);   endY = Fmt(eyV, ey);   endZ = Fmt(ezV, ez);

                // Derived values show only when every end point matches.
                if (!sxV && !syV && !szV && !exV && !eyV && !ezV)
                {
                    // Example: start (0,0,0) and end (3,4,0) give length 5, angle 53.13 degrees,
                    // delta X 3 and delta Y 4. Length includes Z, while the angle uses only the
                    // plan components.
                    double len, ang;
                    LineMetrics(sx, sy, sz, ex, ey, ez, out len, out ang);
                    length = Fmt(false, len);
                    angle = Fmt(false, ang);
                    deltaX = Fmt(false, ex - sx);
                    deltaY = Fmt(false, ey - sy);
                }
            }
            else if (kind == GraphicPropertyKind.Circle && circles.Length > 0)
            {
                // Same pattern for circles: centre and diameter are compared with the first
                // circle.
                StructuralGraphicCircle first = CircleAt(circles[0]);
                double cx = first.XReal, cy = first.YReal, cz = first.ZReal, d = first.Diameter;
                bool cxV = false, cyV = false, czV = false, dV = false;

                for (int k = 1; k < circles.Length; k++)
                {
                    StructuralGraphicCircle C = CircleAt(circles[k]);
                    if (C.XReal != cx) cxV = true;
                    if (C.YReal != cy) cyV = true;
                    if (C.ZReal != cz) czV = true;
                    if (C.Diameter != d) dV = true;
                }

                centerX = Fmt(cxV, cx); centerY = Fmt(cyV, cy); centerZ = Fmt(czV, cz);
                diameter = Fmt(dV, d);
                // Radius shares the diameter's varies flag and is half of it.
                radius = Fmt(dV, d * 0.5);
                if (!dV)
                {
                    // Computed only when every diameter matches. Example: d = 2 gives
                    // circumference 6.2832 and area 3.1416, before rounding to the display
                    // precision.
                    circumference = Fmt(false, Math.PI * d);
                    area = Fmt(false, Math.PI * (d * 0.5) * (d * 0.5));
                }
            }
            else if (kind == GraphicPropertyKind.Arc && arcs.Length > 0)
            {
                // Arcs add start and end angles to the circle fields. No circumference or area is
                // shown for arcs.
                StructuralGraphicArch first = ArchAt(arcs[0]);
                double cx = first.XReal, cy = first.YReal, cz = first.ZReal;
                double d = first.Diameter, a1 = first.Angle1, a2 = first.Angle2;
                bool cxV = false, cyV = false, czV = false, dV = false, a1V = false, a2V = false;

                for (int k = 1; k < arcs.Length; k++)
                {
                    StructuralGraphicArch A = ArchAt(arcs[k]);
                    if (A.XReal != cx) cxV = true;
                    if (A.YReal != cy) cyV = true;
                    if (A.ZReal != cz) czV = true;
                    if (A.Diameter != d) dV = true;
                    if (A.Angle1 != a1) a1V = true;
                    if (A.Angle2 != a2) a2V = true;
                }

                centerX = Fmt(cxV, cx); centerY = Fmt(cyV, cy); centerZ = Fmt(czV, cz);
                diameter = Fmt(dV, d);
                radius = Fmt(dV, d * 0.5);
                startAngle = Fmt(a1V, a1);
                endAngle = Fmt(a2V, a2);
            }
            else if (kind == GraphicPropertyKind.Ellipse && ellipses.Length > 0)
            {
                // Diameter1 is shown as the major diameter and Diameter2 as the minor one, and the
                // values are not compared with each other.
                StructuralGraphicEllipse first = EllipseAt(ellipses[0]);
                double cx = first.XReal, cy = first.YReal, cz = first.ZReal;
                double d1 = first.Diameter1, d2 = first.Diameter2, rot = first.RotatedAngle;
                bool cxV = false, cyV = false, czV = false, d1V = false, d2V = false, rV = false;

                for (int k = 1; k < ellipses.Length; k++)
                {
                    StructuralGraphicEllipse E = EllipseAt(ellipses[k]);
                    if (E.XReal != cx) cxV = true;
                    if (E.YReal != cy) cyV = true;
                    if (E.ZReal != cz) czV = true;
                    if (E.Diameter1 != d1) d1V = true;
                    if (E.Diameter2 != d2) d2V = true;
                    if (E.RotatedAngle != rot) rV = true;
                }

                centerX = Fmt(cxV, cx); centerY = Fmt(cyV, cy); centerZ = Fmt(czV, cz);
                majorDiameter = Fmt(d1V, d1);
                minorDiameter = Fmt(d2V, d2);
                rotation = Fmt(rV, rot);
            }
            else if (kind == GraphicPropertyKind.ArcEllipse && arcEllipses.Length > 0)
            {
                // Elliptical arcs combine the ellipse fields with the arc's start and end angles.
                StructuralGraphicArchEllipse first = ArchEllipseAt(arcEllipses[0]);
                double cx = first.XReal, cy = first.YReal, cz = first.ZReal;
                double d1 = first.Diameter1, d2 = first.Diameter2, rot = first.RotatedAngle;
                double a1 = first.Angle1, a2 = first.Angle2;
                bool cxV = false, cyV = false, czV = false;
                bool d1V = false, d2V = false, rV = false, a1V = false, a2V = false;

                for (int k = 1; k < arcEllipses.Length; k++)
                {
                    StructuralGraphicArchEllipse A = ArchEllipseAt(arcEllipses[k]);
                    if (A.XReal != cx) cxV = true;
                    if (A.YReal != cy) cyV = true;
                    if (A.ZReal != cz) czV = true;
                    if (A.Diameter1 != d1) d1V = true;
                    if (A.Diameter2 != d2) d2V = true;
                    if (A.RotatedAngle != rot) rV = true;
                    if (A.Angle1 != a1) a1V = true;
                    if (A.Angle2 != a2) a2V = true;
                }

                centerX = Fmt(cxV, cx); centerY = Fmt(cyV, cy); centerZ = Fmt(czV, cz);
                majorDiameter = Fmt(d1V, d1);
                minorDiameter = Fmt(d2V, d2);
                rotation = Fmt(rV, rot);
                startAngle = Fmt(a1V, a1);
                endAngle = Fmt(a2V, a2);
            }
            else if (kind == GraphicPropertyKind.Text && texts.Length > 0)
            {
                StructuralGraphicText first = TextAt(texts[0]);
                double px = first.XReal, py = first.YReal, pz = first.ZReal;
                double h = first.Size, rot = first.RotatedAngle;
                // A null text value or font is treated as an empty string, so null and "" do not
                // count as different.
                string val = first.Val ?? "", fnt = first.FontName ?? "";
                bool pxV = false, pyV = false, pzV = false, hV = false, rV = false, vV = false, fV = false;

                for (int k = 1; k < texts.Length; k++)
                {
                    StructuralGraphicText T = TextAt(texts[k]);
                    if (T.XReal != px) pxV = true;
                    if (T.YReal != py) pyV = true;
                    if (T.ZReal != pz) pzV = true;
                    if (T.Size != h) hV = true;
                    if (T.RotatedAngle != rot) rV = true;
                    if ((T.Val ?? "") != val) vV = true;
                    if ((T.FontName ?? "") != fnt) fV = true;
                }

                positionX = Fmt(pxV, px); positionY = Fmt(pyV, py); positionZ = Fmt(pzV, pz);
                height = Fmt(hV, h);
                rotation = Fmt(rV, rot);
                contents = vV ? VariesToken : val;
                fontName = fV ? VariesToken : fnt;
            }
            else if (kind == GraphicPropertyKind.PolyLine && polys.Length > 0)
            {
                // Polyline rows are read by a separate method so that the Vertex setter can
                // refresh them without rebuilding the rest.
                ReadPolylineGeometry();
            }
        }

        /// <summary>
        /// Reads the closed flag, vertex count and contour elevation across all selected polylines.
        /// For exactly one polyline it also reads the chosen vertex, the bulge, the total length
        /// and the segment that starts at that vertex.
        /// </summary>
        private void ReadPolylineGeometry()
        {
            bool closedV = false;
            // The closed flag comes from the header array, while the vertex count comes from the
            // geometry object, so the two come from separate stores.
            int firstClosed = PolyClosed(polys[0]);
            bool vertsV = false;
            int firstVerts = 0;

            // With a single polyline the loop runs once. The rebuild below and the per-vertex rows
            // apply only in that case.
            bool single = (polys.Length == 1);

            for (int k = 0; k < polys.Length; k++)
            {
                // A geometry object may be missing. Such a polyline is then counted as having 0
                // vertices.
                StructuralGraphicPolyLine p = GraphicPolyLineGeom.Get(polys[k], elevSpace);
                // A single polyline with fewer than two vertices has its vertices
                // rebuilt from its member segments before it is read.
                if (single && p != null && p.VertexCount < 2)
                {
                    GraphicPolyLineGeom.RebuildVerticesFromMembers(polys[k], elevSpace);
                    p = GraphicPolyLineGeom.Get(polys[k], elevSpace);
                }
                // Vertex counts are compared with the first polyline's count. Example: 4 and 5
                // vertices make VertexCount vary.
                int verts = p != null ? p.VertexCount : 0;
                if (k == 0) firstVerts = verts;
                else if (verts != firstVerts) vertsV = true;

                if (PolyClosed(polys[k]) != firstClosed) closedV = true;
                // A multi-selection stops once both values already vary. A single polyline never
                // reaches a second pass anyway.
                if (!single && vertsV && closedV) break;
            }

            // Closed is shown as a localized Yes/No, which the Closed setter accepts back in any
            // of the three languages.
            closed = closedV ? VariesToken : (firstClosed != 0 ? Loc("Yes", "نعم", "Да") : Loc("No", "لا", "Нет"));
            vertexCount = vertsV ? VariesToken : firstVerts.ToString();

            // Filled for both single and multi-selection, so this row is set even when the
            // per-vertex rows are not.
            contourElevation = FormatContourElevation();

            // Per-vertex values only for a single polyline.
            if (!single) return;
            // Read again because the rebuild above may have replaced the object. With no vertices
            // the per-vertex rows keep their earlier values.
            StructuralGraphicPolyLine pl = GraphicPolyLineGeom.Get(polys[0], elevSpace);
            if (pl == null || pl.VertexCount < 1) return;

            // The stored index is clamped to 1..VertexCount, so a vertex kept from a reload still
            // points at a real vertex. Example: vertexIndex 7 on a 5-vertex polyline becomes 5.
            if (vertexIndex < 1) vertexIndex = 1;
            if (vertexIndex > pl.VertexCount) vertexIndex = pl.VertexCount;

            int vi = vertexIndex - 1;
            vertexX = Fmt(false, pl.VertexX[vi]);
            vertexY = Fmt(false, pl.VertexY[vi]);
            vertexZ = Fmt(false, pl.VertexZ[vi]);

            // A missing bulge array or entry is shown as 0.
            double b = (pl.Bulge != null && vi < pl.Bulge.Length) ? pl.Bulge[vi] : 0;
            bulge = Fmt(false, b);

            // Total length (sum of segment lengths).
            double total = 0;
            // An open polyline has one fewer segment than vertices, and a closed one has one more,
            // closing back to vertex 0. Example: 3 vertices give 2 segments, or 3 when closed.
            // Each segment adds the straight 3D distance between its two vertices; bulge values do
            // not enter this sum.
            int segs = (pl.IsClosed != 0) ? pl.VertexCount : pl.VertexCount - 1;
            for (int k = 0; k < segs; k++)
            {
                int k2 = k + 1;
                // The wrap to 0 is reached only for the closing segment of a closed polyline.
                if (k2 >= pl.VertexCount) k2 = 0;
                double dx = pl.VertexX[k2] - pl.VertexX[k];
                double dy = pl.VertexY[k2] - pl.VertexY[k];
                double dz = pl.VertexZ[k2] - pl.VertexZ[k];
                total += Math.Sqrt(dx * dx + dy * dy + dz * dz);
            }
            totalLength = Fmt(false, total);

            // Length / angle of the segment that STARTS at this vertex.
            int vi2 = vi + 1;
            // At the last vertex, a closed polyline's segment runs back to vertex 0. An open
            // polyline has no segment there, so vi2 equals vi.
            if (vi2 >= pl.VertexCount) vi2 = (pl.IsClosed != 0) ? 0 : vi;
            // When no segment starts at the vertex, the segment length and angle rows are not
            // assigned here.
            if (vi2 != vi)
            {
                double len, ang;
                LineMetrics(pl.VertexX[vi], pl.VertexY[vi], pl.VertexZ[vi],
                            pl.VertexX[vi2], pl.VertexY[vi2], pl.VertexZ[vi2], out len, out ang);
                segmentLength = Fmt(false, len);
                segmentAngle = Fmt(false, ang);
            }
        }

        /// <summary>
        /// Length is measured in 3D. The angle comes from Atan2 of the plan deltas, converted to
        /// degrees and shifted into [0, 360). Example: dx = -1, dy = -1 gives -135, which is
        /// reported as 225.
        /// </summary>
        private static void LineMetrics(double x1, double y1, double z1, double x2, double y2, double z2, out double len, out double ang)
        {
            double dx = x2 - x1, dy = y2 - y1, dz = z2 - z1;
            len = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            ang = Math.Atan2(dy, dx) * 180.0 / Math.PI;
            if (ang < 0) ang += 360.0;
        }

        /// <summary>
        /// A NaN or infinite elevation means the polyline is not a contour. The result is the
        /// shared value when all polylines agree, an empty string when none has one, and the marker
        /// otherwise. Example: one polyline at 12.5 and another without a value give the marker.
        /// </summary>
        private string FormatContourElevation()
        {
            bool vary = false;
            bool set = false;
            double val = double.NaN;
            for (int k = 0; k < polys.Length; k++)
            {
                StructuralGraphicPolyLine ln = GraphicPolyLineGeom.Get(polys[k], elevSpace);
                double v = (ln == null) ? double.NaN : ln.ContourElevation;
                bool v2 = !double.IsNaN(v) && !double.IsInfinity(v);
                if (k == 0)
                {
                    set = v2;
                    val = v;
                    continue;
                }
                // A difference is either a mix of set and unset values, or two set values that are
                // not exactly equal.
                if (v2 != set || (v2 && v != val)) vary = true;
            }
            if (vary) return VariesToken;
            // The empty result is what the grid shows for a non-contour polyline, and the
            // ContourElevation setter treats blank input as "clear".
            return set ? Fmt(false, val) : "";
        }

        /// <summary>
        /// Rounds to the global number of display digits and formats in the current culture, which
        /// TryNum reads back first.
        /// </summary>
        private static string Fmt(bool varies, double v)
        {
            return (varies) ? VariesToken : Math.Round(v, Myglobals.RoundingL).ToString();
        }

        /// <summary>
        /// Null, empty or whitespace input counts as varies, as does the marker in any letter case.
        /// Setters built on TryNum or IsVaries therefore ignore a blank entry.
        /// </summary>
        private static bool IsVaries(string s)
        {
            return string.IsNullOrWhiteSpace(s) || string.Equals(s, VariesToken, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The current culture is tried before the invariant one. Example: under a comma-decimal
        /// culture "1,5" parses to 1.5 on the first try, and "1.5" fails there (Float allows no
        /// group separators) and then parses to 1.5 as invariant.
        /// </summary>
        private static bool TryNum(string s, out double d)
        {
            d = 0;
            if (IsVaries(s)) return false;
            return double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out d)
                || double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
        }

        /// <summary>
        /// Searches the layer names from 1 up to LayerObject.Number, ignoring case. A varies or
        /// unknown name returns 0, which the Layer setter rejects.
        /// </summary>
        private static int FindLayer(string name)
        {
            if (IsVaries(name)) return 0;
            for (int i = 1; i <= LayerObject.Number; i++)
            {
                if (string.Equals(LayerObject.Name[i], name, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return 0;
        }

        // Accepts "2", "2 mm", "2mm" — widths run from 1 to 10.
        private static int ParseWidth(string s)
        {
            // Only the leading digits are read. "2 mm" and "2mm" give 2, "12" gives 0 because it
            // is above 10, and "mm" gives 0 because there are no digits.
            if (IsVaries(s)) return 0;
            int i = 0;
            while (i < s.Length && char.IsDigit(s[i])) i++;
            int val;
            if (i > 0 && int.TryParse(s.Substring(0, i), out val) && val >= 1 && val <= 10) return val;
            return 0;
        }

        /// <summary>
        /// Hand the edit to the host; a single selected polyline's id is passed along.
        /// </summary>
        private void Commit(bool tessellatePoly)
        {
            // Guarded like the setters, so nothing goes to the host during a reload or before the
            // first Load.
            if (loading || host == null) return;
            // A polyline id is sent only when exactly one polyline is selected. In every other
            // case 0 is sent.
            int polyId = ((kind == GraphicPropertyKind.PolyLine) && polys.Length == 1) ? polys[0] : 0;
            host.CommitGraphicPropertyEdit(tessellatePoly, polyId);
        }

        /// <summary>
        /// Visit every member line and arc of a polyline.
        /// </summary>
        private void ForEachPolyMember(int pid,
                                       Action<StructuralGraphicLine> onLine,
                                       Action<StructuralGraphicArch> onArc)
        {
            // The host's membership index for the current space lists which lines and arcs belong
            // to the polyline id. The members are then reached through the space-aware accessors.
            GraphicMembershipIndex gfx = elevSpace ? host.ElevGfx() : host.PlanGfx();
            int[] li = gfx.LinesInPoly(pid);
            for (int k = 0; k < li.Length; k++) onLine(LineAt(li[k]));
            int[] ai = gfx.ArcsInPoly(pid);
            for (int k = 0; k < ai.Length; k++) onArc(ArchAt(ai[k]));
        }

        // -----------------------------------------------------------------
        // Visibility per kind — only the properties that apply are listed.
        // -----------------------------------------------------------------

        private bool Show(string name)
        {
            // The descriptor name must equal the property name as written here, so renaming a
            // property without updating these strings hides its row.
            if (name == "ObjectType" || name == "Count" || name == "Handle") return true;
            if (name == "Layer" || name == "Color" || name == "Lineweight" || name == "Linetype")
                return kind != GraphicPropertyKind.None;

            // The per-kind counts appear only for a mixed selection, because a single-kind
            // selection already shows its total in Count.
            if (name == "LinesCount" || name == "PolyLinesCount" || name == "CirclesCount" ||
                name == "ArcsCount" || name == "EllipsesCount" || name == "ArcEllipsesCount" || name == "TextsCount")
                return kind == GraphicPropertyKind.Mixed;

            if (kind == GraphicPropertyKind.Line)
                return name == "StartX" || name == "StartY" || name == "StartZ" ||
                       name == "EndX" || name == "EndY" || name == "EndZ" ||
                       name == "Length" || name == "Angle" || name == "DeltaX" || name == "DeltaY";
            if (kind == GraphicPropertyKind.Circle)
                return name == "CenterX" || name == "CenterY" || name == "CenterZ" ||
                       name == "Diameter" || name == "Radius" || name == "Circumference" || name == "Area";
            if (kind == GraphicPropertyKind.Arc)
                return name == "CenterX" || name == "CenterY" || name == "CenterZ" ||
                       name == "Diameter" || name == "Radius" || name == "StartAngle" || name == "EndAngle";
            if (kind == GraphicPropertyKind.Ellipse)
                return name == "CenterX" || name == "CenterY" || name == "CenterZ" ||
                       name == "MajorDiameter" || name == "MinorDiameter" || name == "Rotation";
            if (kind == GraphicPropertyKind.ArcEllipse)
                return name == "CenterX" || name == "CenterY" || name == "CenterZ" ||
                       name == "MajorDiameter" || name == "MinorDiameter" || name == "Rotation" ||
                       name == "StartAngle" || name == "EndAngle";
            if (kind == GraphicPropertyKind.Text)
                return name == "PositionX" || name == "PositionY" || name == "PositionZ" ||
                       name == "Contents" || name == "Height" || name == "Rotation" || name == "Font";
            // Summary rows apply to any number of polylines. The vertex and segment rows need
            // exactly one, because they read polys[0].
            if (kind == GraphicPropertyKind.PolyLine)
            {
                if (name == "Closed" || name == "VertexCount" || name == "TotalLength" || name == "ContourElevation") return true;
                if (polys.Length != 1) return false;
                return name == "Vertex" || name == "VertexX" || name == "VertexY" || name == "VertexZ" ||
                       name == "Bulge" || name == "SegmentLength" || name == "SegmentAngle";
            }
            return false;
        }

        // -----------------------------------------------------------------
        // ICustomTypeDescriptor
        // -----------------------------------------------------------------

        public PropertyDescriptorCollection GetProperties() { return GetProperties(null); }

        /// <summary>
        /// Starts from the properties declared on this class, filtered by the given attributes, and
        /// keeps only those that Show allows for the current kind. The grid then lists just that
        /// subset.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            PropertyDescriptorCollection all = TypeDescriptor.GetProperties(typeof(GraphicSelectionProperties), attributes);
            List<PropertyDescriptor> shown = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor pd in all)
            {
                if (Show(pd.Name)) shown.Add(pd);
            }
            return new PropertyDescriptorCollection(shown.ToArray());
        }

        /// <summary>
        /// The remaining descriptor members use this class's static type information. There are no
        /// events, and every property is owned by this instance.
        /// </summary>
        public AttributeCollection GetAttributes() { return TypeDescriptor.GetAttributes(typeof(GraphicSelectionProperties)); }
        /// <summary>
        /// The selection label serves as both the class name and the component name.
        /// </summary>
        public string GetClassName() { return objectType; }
        public string GetComponentName() { return objectType; }
        public TypeConverter GetConverter() { return TypeDescriptor.GetConverter(typeof(GraphicSelectionProperties)); }
        public EventDescriptor GetDefaultEvent() { return null; }
        /// <summary>
        /// Layer is preferred when it is listed. Otherwise the first listed row is used, or null
        /// when nothing is listed.
        /// </summary>
        public PropertyDescriptor GetDefaultProperty()
        {
            PropertyDescriptorCollection pds = GetProperties();
            return pds["Layer"] != null ? pds["Layer"] : (pds.Count > 0 ? pds[0] : null);
        }
        public object GetEditor(Type editorBaseType) { return TypeDescriptor.GetEditor(typeof(GraphicSelectionProperties), editorBaseType); }
        public EventDescriptorCollection GetEvents(Attribute[] attributes) { return EventDescriptorCollection.Empty; }
        public EventDescriptorCollection GetEvents() { return EventDescriptorCollection.Empty; }
        public object GetPropertyOwner(PropertyDescriptor pd) { return this; }

        // -----------------------------------------------------------------
        // Exposed properties
        // -----------------------------------------------------------------

        [LangCategory("General", "عام", "Общие")]
        [LangDisplayName("Object", "العنصر", "Объект")]
        [LangDescription("Type of the current graphic selection.", "نوع التحديد الرسومي الحالي.", "Тип текущего графического выбора.")]
        [ReadOnly(true)]
        public string ObjectType { get { return objectType; } }

        /// <summary>
        /// Entity count, with each polyline counted once.
        /// </summary>
        [LangCategory("General", "عام", "Общие")]
        [LangDisplayName("Count", "العدد", "Количество")]
        [ReadOnly(true)]
        public int Count { get { return count; } }

        /// <summary>
        /// Shows an identifier such as "L5" or "PL2" for a single entity, the marker for several
        /// and an empty string for none.
        /// </summary>
        [LangCategory("General", "عام", "Общие")]
        [LangDisplayName("Handle", "المعرف", "Идентификатор")]
        [ReadOnly(true)]
        public string Handle { get { return handle; } }

        /// <summary>
        /// Set by CollectFromSpace from BuildObjectTypeLabel.
        /// </summary>
        private string objectType = "";

        /// <summary>
        /// Start at the marker until the first ReadGeneral replaces them.
        /// </summary>
        private string layer = "*VARIES*";
        private string color = "*VARIES*";
        private string lineweight = "*VARIES*";
        private string linetype = "*VARIES*";

        /// <summary>
        /// Layer edits apply to every selected item of every kind, so they also work on a mixed
        /// selection.
        /// </summary>
        [LangCategory("General", "عام", "Общие")]
        [LangDisplayName("Layer", "الطبقة", "Слой")]
        [LangDescription("Drawing layer. Applied to every selected graphic.", "طبقة الرسم. تُطبَّق على كل العناصر المحددة.", "Слой чертежа. Применяется ко всем выбранным объектам.")]
        [System.ComponentModel.Editor(typeof(GraphicLayerColorUiEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.TypeConverter(typeof(GraphicLayerNameConverter))]
        public string Layer
        {
            get { return layer; }
            set
            {
                // A blank or varies entry is ignored, so the layer stays unchanged.
                if (loading || IsVaries(value)) return;
                // A name that matches no layer returns 0 and the edit is dropped without changing
                // anything.
                int ly = FindLayer(value);
                if (ly < 1) return;
                // Each kind's array is written in turn, so a mixed selection moves every item to
                // the same layer.
                for (int i = 0; i < lines.Length; i++) LineAt(lines[i]).InLayer = ly;
                for (int i = 0; i < circles.Length; i++) CircleAt(circles[i]).InLayer = ly;
                for (int i = 0; i < arcs.Length; i++) ArchAt(arcs[i]).InLayer = ly;
                for (int i = 0; i < ellipses.Length; i++) EllipseAt(ellipses[i]).InLayer = ly;
                for (int i = 0; i < arcEllipses.Length; i++) ArchEllipseAt(arcEllipses[i]).InLayer = ly;
                for (int i = 0; i < texts.Length; i++) TextAt(texts[i]).InLayer = ly;
                // A polyline carries its layer on the POLYLINE header; set the header
                // AND every member line/arc so both follow the change.
                for (int i = 0; i < polys.Length; i++)
                {
                    int pid = polys[i];
                    // Header and members are written together. Otherwise the next ReadGeneral
                    // would find a member on a different layer and show Layer as varying.
                    SetPolyLayer(pid, ly);
                    ForEachPolyMember(pid,
                        delegate(StructuralGraphicLine L) { L.InLayer = ly; },
                        delegate(StructuralGraphicArch A) { A.InLayer = ly; });
                }
                layer = value;
                Commit(false); return;
            }
        }

        /// <summary>
        /// The colour string is written unchanged to every plain item and to each polyline's member
        /// lines and arcs. No polyline header value is written.
        /// </summary>
        [LangCategory("General", "عام", "Общие")]
        [LangDisplayName("Color", "اللون", "Цвет")]
        [System.ComponentModel.Editor(typeof(GraphicNamedColorUiEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.TypeConverter(typeof(GraphicColorNameConverter))]
        public string Color
        {
            get { return color; }
            set
            {
                // There is no validation beyond the blank/marker check, so any other text is
                // stored as the colour.
                if (loading || IsVaries(value)) return;
                for (int i = 0; i < lines.Length; i++) LineAt(lines[i]).Color = value;
                for (int i = 0; i < circles.Length; i++) CircleAt(circles[i]).Color = value;
                for (int i = 0; i < arcs.Length; i++) ArchAt(arcs[i]).Color = value;
                for (int i = 0; i < ellipses.Length; i++) EllipseAt(ellipses[i]).Color = value;
                for (int i = 0; i < arcEllipses.Length; i++) ArchEllipseAt(arcEllipses[i]).Color = value;
                for (int i = 0; i < texts.Length; i++) TextAt(texts[i]).Color = value;
                // A polyline's colour lives on its members, matching how ReadGeneral reads it.
                for (int i = 0; i < polys.Length; i++)
                    ForEachPolyMember(polys[i],
                                      delegate(StructuralGraphicLine L) { L.Color = value; },
                                      delegate(StructuralGraphicArch A) { A.Color = value; });
                color = value;
                Commit(false); return;
            }
        }

        /// <summary>
        /// Width entries go through ParseWidth, so only values 1 to 10 are accepted, with or
        /// without an "mm" suffix.
        /// </summary>
        [LangCategory("General", "عام", "Общие")]
        [LangDisplayName("Lineweight", "سماكة الخط", "Толщина линии")]
        [System.ComponentModel.TypeConverter(typeof(GraphicLineweightConverter))]
        public string Lineweight
        {
            get { return lineweight; }
            set
            {
                if (loading || IsVaries(value)) return;
                // Example: "3 mm" gives 3 and "15" gives 0, and 0 makes the setter return without
                // changes.
                int w = ParseWidth(value);
                if (w < 1) return;
                for (int i = 0; i < lines.Length; i++) LineAt(lines[i]).Width = w;
                for (int i = 0; i < circles.Length; i++) CircleAt(circles[i]).Width = w;
                for (int i = 0; i < arcs.Length; i++) ArchAt(arcs[i]).Width = w;
                for (int i = 0; i < ellipses.Length; i++) EllipseAt(ellipses[i]).Width = w;
                for (int i = 0; i < arcEllipses.Length; i++) ArchEllipseAt(arcEllipses[i]).Width = w;
                for (int i = 0; i < texts.Length; i++) TextAt(texts[i]).Width = w;
                for (int i = 0; i < polys.Length; i++)
                    ForEachPolyMember(polys[i],
                                      delegate(StructuralGraphicLine L) { L.Width = w; },
                                      delegate(StructuralGraphicArch A) { A.Width = w; });
                // Stored in the same "N mm" form that ReadGeneral produces, so the row looks the
                // same after a reload.
                lineweight = w + " mm";
                Commit(false); return;
            }
        }

        /// <summary>
        /// Style numbers 1 to 10 are accepted as plain integers and written to every selected item
        /// and polyline member.
        /// </summary>
        [LangCategory("General", "عام", "Общие")]
        [LangDisplayName("Linetype", "نمط الخط", "Тип линии")]
        [System.ComponentModel.TypeConverter(typeof(GraphicLinetypeConverter))]
        public string Linetype
        {
            get { return linetype; }
            set
            {
                if (loading || IsVaries(value)) return;
                int st;
                // Text that is not a whole number, or a number outside 1..10, leaves every item
                // unchanged.
                if (!int.TryParse(value, out st) || st < 1 || st > 10) return;
                for (int i = 0; i < lines.Length; i++) LineAt(lines[i]).Style = st;
                for (int i = 0; i < circles.Length; i++) CircleAt(circles[i]).Style = st;
                for (int i = 0; i < arcs.Length; i++) ArchAt(arcs[i]).Style = st;
                for (int i = 0; i < ellipses.Length; i++) EllipseAt(ellipses[i]).Style = st;
                for (int i = 0; i < arcEllipses.Length; i++) ArchEllipseAt(arcEllipses[i]).Style = st;
                for (int i = 0; i < texts.Length; i++) TextAt(texts[i]).Style = st;
                for (int i = 0; i < polys.Length; i++)
                    ForEachPolyMember(polys[i],
                                      delegate(StructuralGraphicLine L) { L.Style = st; },
                                      delegate(StructuralGraphicArch A) { A.Style = st; });
                linetype = st.ToString();
                Commit(false); return;
            }
        }

        /// <summary>
        /// Read-only counts, listed only for a mixed selection; each gives the length of one index
        /// array.
        /// </summary>
        [LangCategory("Selection", "التحديد", "Выбор")]
        [LangDisplayName("Lines", "خطوط", "Линии")]
        [ReadOnly(true)]
        public int LinesCount { get { return lines.Length; } }

        [LangCategory("Selection", "التحديد", "Выбор")]
        [LangDisplayName("Polylines", "بولي لاين", "Полилинии")]
        [ReadOnly(true)]
        public int PolyLinesCount { get { return polys.Length; } }

        [LangCategory("Selection", "التحديد", "Выбор")]
        [LangDisplayName("Circles", "دوائر", "Окружности")]
        [ReadOnly(true)]
        public int CirclesCount { get { return circles.Length; } }

        [LangCategory("Selection", "التحديد", "Выбор")]
        [LangDisplayName("Arcs", "أقواس", "Дуги")]
        [ReadOnly(true)]
        public int ArcsCount { get { return arcs.Length; } }

        [LangCategory("Selection", "التحديد", "Выбор")]
        [LangDisplayName("Ellipses", "قطوع ناقصة", "Эллипсы")]
        [ReadOnly(true)]
        public int EllipsesCount { get { return ellipses.Length; } }

        [LangCategory("Selection", "التحديد", "Выбор")]
        [LangDisplayName("Elliptical arcs", "أقواس قطع ناقص", "Эллиптические дуги")]
        [ReadOnly(true)]
        public int ArcEllipsesCount { get { return arcEllipses.Length; } }

        [LangCategory("Selection", "التحديد", "Выбор")]
        [LangDisplayName("Texts", "نصوص", "Тексты")]
        [ReadOnly(true)]
        public int TextsCount { get { return texts.Length; } }

        /// <summary>
        /// Set by CollectFromSpace from FirstHandle.
        /// </summary>
        private string handle;

        // --- Line geometry ------------------------------------------------

        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("Start X", "بداية X", "Начало X")]
        public string StartX { get { return startX; } set { ApplyLineCoord(value, 1); } }

        /// <summary>
        /// The codes passed to ApplyLineCoord are 1-3 for start X/Y/Z and 4-6 for end X/Y/Z.
        /// </summary>
        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("Start Y", "بداية Y", "Начало Y")]
        public string StartY { get { return startY; } set { ApplyLineCoord(value, 2); } }

        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("Start Z", "بداية Z", "Начало Z")]
        public string StartZ { get { return startZ; } set { ApplyLineCoord(value, 3); } }

        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("End X", "نهاية X", "Конец X")]
        public string EndX { get { return endX; } set { ApplyLineCoord(value, 4); } }

        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("End Y", "نهاية Y", "Конец Y")]
        public string EndY { get { return endY; } set { ApplyLineCoord(value, 5); } }

        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("End Z", "نهاية Z", "Конец Z")]
        public string EndZ { get { return endZ; } set { ApplyLineCoord(value, 6); } }

        /// <summary>
        /// Display strings for the line rows; ReadGeometry sets them to numbers or the marker.
        /// </summary>
        private string startX, startY, startZ;
        private string endX, endY, endZ;

        /// <summary>
        /// Each selected line is scaled along its own direction. Example: (0,0,0)-(3,4,0) set to 10
        /// gives s = 2 and moves the end to (6,8,0).
        /// </summary>
        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("Length", "الطول", "Длина")]
        [LangDescription("World length. Editing keeps the start point and moves the end.", "الطول الفراغي. التعديل يثبّت البداية ويحرّك النهاية.", "Мировая длина. Изменение сохраняет начало и перемещает конец.")]
        [RefreshProperties(RefreshProperties.All)]
        public string Length
        {
            get { return length; }
            set
            {
                double d;
                // A negative length is rejected, while 0 collapses every line onto its start
                // point.
                if (loading || !TryNum(value, out d) || d < 0) return;
                for (int k = 0; k < lines.Length; k++)
                {
                    StructuralGraphicLine L = LineAt(lines[k]);
                    double dx = L.X2Real - L.X1Real, dy = L.Y2Real - L.Y1Real, dz = L.Z2Real - L.Z1Real;
                    double len = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                    // A zero-length line has no direction, so its end is placed d units along +X
                    // from the start.
                    if (len < 1e-12) { L.X2Real = L.X1Real + d; continue; }
                    // The ratio keeps the direction. Z is scaled as well, so a sloped line keeps
                    // its slope.
                    double s = d / len;
                    L.X2Real = L.X1Real + dx * s;
                    L.Y2Real = L.Y1Real + dy * s;
                    L.Z2Real = L.Z1Real + dz * s;
                }
                Commit(false); return;
            }
        }
        private string length;

        /// <summary>
        /// Each line's end point is set at the given plan angle, keeping the line's plan length.
        /// The Z values are not changed.
        /// </summary>
        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("Angle", "الزاوية", "Угол")]
        [LangDescription("Plan angle in degrees from the +X axis.", "الزاوية الأفقية بالدرجات من محور +X.", "Угол в плане в градусах от оси +X.")]
        [RefreshProperties(RefreshProperties.All)]
        public string Angle
        {
            get { return angle; }
            set
            {
                double d;
                if (loading || !TryNum(value, out d)) return;
                // Degrees are converted to radians once, because the same direction is applied to
                // every selected line.
                double rad = d * Math.PI / 180.0;
                double c = Math.Cos(rad), sn = Math.Sin(rad);
                for (int k = 0; k < lines.Length; k++)
                {
                    StructuralGraphicLine L = LineAt(lines[k]);
                    double dx = L.X2Real - L.X1Real, dy = L.Y2Real - L.Y1Real;
                    // Only the plan length is used. Example: start (0,0), end (3,4), angle 0 moves
                    // the end to (5,0), and the Z of the end stays as it was.
                    double len = Math.Sqrt(dx * dx + dy * dy);
                    L.X2Real = L.X1Real + len * c;
                    L.Y2Real = L.Y1Real + len * sn;
                }
                Commit(false); return;
            }
        }
        private string angle;

        /// <summary>
        /// The plan differences end minus start, shown only when all selected lines match exactly.
        /// </summary>
        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("Delta X", "فرق X", "ΔX")]
        [ReadOnly(true)]
        public string DeltaX { get { return deltaX; } }

        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("Delta Y", "فرق Y", "ΔY")]
        [ReadOnly(true)]
        public string DeltaY { get { return deltaY; } }

        private string deltaX, deltaY;

        /// <summary>
        /// Writes one coordinate, chosen by the code 1-6, to every selected line. Any code other
        /// than 1-5 writes end Z.
        /// </summary>
        private void ApplyLineCoord(string value, int which)
        {
            double d;
            if (loading || !TryNum(value, out d)) return;
            for (int k = 0; k < lines.Length; k++)
            {
                StructuralGraphicLine L = LineAt(lines[k]);
                // All selected lines receive the same value, so a multi-selection lines up on that
                // coordinate.
                if (which == 1) L.X1Real = d; else if (which == 2) L.Y1Real = d; else if (which == 3) L.Z1Real = d;
                else if (which == 4) L.X2Real = d; else if (which == 5) L.Y2Real = d; else L.Z2Real = d;
            }
            Commit(false);
        }

        // --- Circle / arc geometry ----------------------------------------

        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("Center X", "المركز X", "Центр X")]
        public string CenterX { get { return centerX; } set { ApplyCenter(value, 1); } }

        /// <summary>
        /// Center rows are shared by circles, arcs, ellipses and elliptical arcs; ApplyCenter
        /// branches on kind.
        /// </summary>
        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("Center Y", "المركز Y", "Центр Y")]
        public string CenterY { get { return centerY; } set { ApplyCenter(value, 2); } }

        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("Center Z", "المركز Z", "Центр Z")]
        public string CenterZ { get { return centerZ; } set { ApplyCenter(value, 3); } }

        /// <summary>
        /// Diameter is written only for circles or arcs. Ellipses use the major and minor diameter
        /// rows instead.
        /// </summary>
        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("Diameter", "القطر", "Диаметр")]
        [RefreshProperties(RefreshProperties.All)]
        public string Diameter
        {
            get { return diameter; }
            set
            {
                double d;
                // Zero, negative, blank or unparseable input leaves the items unchanged.
                if (loading || !TryNum(value, out d) || d <= 0) return;
                if (kind == GraphicPropertyKind.Circle)
                {
                    for (int k = 0; k < circles.Length; k++) CircleAt(circles[k]).Diameter = d;
                }
                else if (kind == GraphicPropertyKind.Arc)
                {
                    for (int k = 0; k < arcs.Length; k++) ArchAt(arcs[k]).Diameter = d;
                }
                // Commit runs even when the kind is neither circle nor arc and nothing was
                // written.
                Commit(false); return;
            }
        }

        /// <summary>
        /// A radius edit becomes a diameter edit, so the Diameter setter's checks and its single
        /// Commit apply.
        /// </summary>
        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("Radius", "نصف القطر", "Радиус")]
        [RefreshProperties(RefreshProperties.All)]
        public string Radius
        {
            get { return radius; }
            set
            {
                double d;
                if (loading || !TryNum(value, out d) || d <= 0) return;
                // Formatted in the current culture so that TryNum's first parse reads it back.
                // Example: radius 2.5 becomes "5".
                Diameter = (d * 2.0).ToString(CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Both rows are shown only for circles and only when every diameter matches.
        /// </summary>
        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("Circumference", "المحيط", "Длина окружности")]
        [ReadOnly(true)]
        public string Circumference { get { return circumference; } }

        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("Area", "المساحة", "Площадь")]
        [ReadOnly(true)]
        public string Area { get { return area; } }

        /// <summary>
        /// Start and end angle rows are shared by arcs and elliptical arcs through ApplyAnglePair.
        /// </summary>
        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("Start angle", "زاوية البداية", "Начальный угол")]
        public string StartAngle { get { return startAngle; } set { ApplyAnglePair(value, true); } }

        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("End angle", "زاوية النهاية", "Конечный угол")]
        public string EndAngle { get { return endAngle; } set { ApplyAnglePair(value, false); } }

        // Circle / arc / ellipse centre (world or elevation space, per elevSpace).
        private void ApplyCenter(string value, int which)
        {
            // One coordinate, chosen by the code 1-3, is written to every item of the current
            // kind. In a Mixed selection no branch matches, but Commit still runs.
            double d;
            if (loading || !TryNum(value, out d)) return;
            if (kind == GraphicPropertyKind.Circle)
            {
                for (int k = 0; k < circles.Length; k++)
                {
                    StructuralGraphicCircle C = CircleAt(circles[k]);
                    if (which == 1) C.XReal = d; else if (which == 2) C.YReal = d; else C.ZReal = d;
                }
            }
            else if (kind == GraphicPropertyKind.Arc)
            {
                for (int k = 0; k < arcs.Length; k++)
                {
                    StructuralGraphicArch A = ArchAt(arcs[k]);
                    if (which == 1) A.XReal = d; else if (which == 2) A.YReal = d; else A.ZReal = d;
                }
            }
            else if (kind == GraphicPropertyKind.Ellipse)
            {
                for (int k = 0; k < ellipses.Length; k++)
                {
                    StructuralGraphicEllipse E = EllipseAt(ellipses[k]);
                    if (which == 1) E.XReal = d; else if (which == 2) E.YReal = d; else E.ZReal = d;
                }
            }
            else if (kind == GraphicPropertyKind.ArcEllipse)
            {
                for (int k = 0; k < arcEllipses.Length; k++)
                {
                    StructuralGraphicArchEllipse A = ArchEllipseAt(arcEllipses[k]);
                    if (which == 1) A.XReal = d; else if (which == 2) A.YReal = d; else A.ZReal = d;
                    // An elliptical arc's drawn outline is recomputed right after each centre
                    // change, so it follows the new position.
                    RefreshArchEllipse(arcEllipses[k]);
                }
            }
            // The host is notified once, after every item has been updated.
            Commit(false); return;
        }

        // An arc's start/end angle, in degrees.
        private void ApplyAnglePair(string value, bool start)
        {
            // Writes Angle1 for a start edit or Angle2 for an end edit. Elliptical arcs also get
            // their outline recomputed.
            double d;
            if (loading || !TryNum(value, out d)) return;
            if (kind == GraphicPropertyKind.Arc)
            {
                for (int k = 0; k < arcs.Length; k++)
                {
                    if (start) ArchAt(arcs[k]).Angle1 = d; else ArchAt(arcs[k]).Angle2 = d;
                }
            }
            else if (kind == GraphicPropertyKind.ArcEllipse)
            {
                for (int k = 0; k < arcEllipses.Length; k++)
                {
                    if (start) ArchEllipseAt(arcEllipses[k]).Angle1 = d; else ArchEllipseAt(arcEllipses[k]).Angle2 = d;
                    RefreshArchEllipse(arcEllipses[k]);
                }
            }
            Commit(false); return;
        }

        /// <summary>
        /// Display strings for derived circle values and the arc angle rows.
        /// </summary>
        private string circumference;
        private string area;
        private string startAngle;
        private string endAngle;

        /// <summary>
        /// The major row writes Diameter1 and the minor row writes Diameter2. Only positive values
        /// are accepted, and elliptical arcs are recomputed after each change.
        /// </summary>
        private void ApplyEllipseDiam(string value, bool major)
        {
            double d;
            if (loading || !TryNum(value, out d) || d <= 0) return;
            if (kind == GraphicPropertyKind.Ellipse)
            {
                for (int k = 0; k < ellipses.Length; k++)
                {
                    if (major) EllipseAt(ellipses[k]).Diameter1 = d; else EllipseAt(ellipses[k]).Diameter2 = d;
                }
            }
            else if (kind == GraphicPropertyKind.ArcEllipse)
            {
                for (int k = 0; k < arcEllipses.Length; k++)
                {
                    if (major) ArchEllipseAt(arcEllipses[k]).Diameter1 = d; else ArchEllipseAt(arcEllipses[k]).Diameter2 = d;
                    RefreshArchEllipse(arcEllipses[k]);
                }
            }
            Commit(false); return;
        }

        // Rotation of an ellipse / elliptical arc / text, in degrees.
        private void ApplyRotation(string value)
        {
            // One rotation value is applied to ellipses, elliptical arcs and texts. Only
            // elliptical arcs need their outline recomputed.
            double d;
            if (loading || !TryNum(value, out d)) return;
            if (kind == GraphicPropertyKind.Ellipse)
            {
                for (int k = 0; k < ellipses.Length; k++) EllipseAt(ellipses[k]).RotatedAngle = d;
            }
            else if (kind == GraphicPropertyKind.ArcEllipse)
            {
                for (int k = 0; k < arcEllipses.Length; k++)
                {
                    ArchEllipseAt(arcEllipses[k]).RotatedAngle = d;
                    RefreshArchEllipse(arcEllipses[k]);
                }
            }
            else if (kind == GraphicPropertyKind.Text)
            {
                for (int k = 0; k < texts.Length; k++) TextAt(texts[k]).RotatedAngle = d;
            }
            Commit(false); return;
        }

        // An elliptical arc's drawn outline is computed in the Calculate* call, so a
        // geometry edit has to recompute that one member.
        private void RefreshArchEllipse(int i)
        {
            // Read again from the store so that the values just written are used.
            StructuralGraphicArchEllipse A = ArchEllipseAt(i);
            // Diameters are halved into radii before the call. Example: Diameter1 = 10 and
            // Diameter2 = 4 give 5 and 2.
            AmsDraw.CalculateArchEllipseTwoPoints(i, A.XReal, A.YReal, A.Diameter1 / 2.0, A.Diameter2 / 2.0,
                                                 A.Angle1, A.Angle2, A.RotatedAngle);
        }

        /// <summary>
        /// Display strings for the centre and size rows, set by ReadGeometry.
        /// </summary>
        private string centerX, centerY, centerZ;
        private string diameter;
        private string radius;

        private string majorDiameter;
        private string minorDiameter;
        private string rotation;

        /// <summary>
        /// Both diameter rows and the rotation row route to the shared helpers above.
        /// </summary>
        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("Major diameter", "القطر الأكبر", "Большая ось")]
        public string MajorDiameter { get { return majorDiameter; } set { ApplyEllipseDiam(value, true); } }

        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("Minor diameter", "القطر الأصغر", "Малая ось")]
        public string MinorDiameter { get { return minorDiameter; } set { ApplyEllipseDiam(value, false); } }

        /// <summary>
        /// Rotation is listed for ellipses, elliptical arcs and texts.
        /// </summary>
        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("Rotation", "الدوران", "Поворот")]
        public string Rotation { get { return rotation; } set { ApplyRotation(value); } }

        // --- Text ---------------------------------------------------------

        [LangCategory("Text", "نص", "Текст")]
        [LangDisplayName("Position X", "الموضع X", "Положение X")]
        public string PositionX { get { return positionX; } set { ApplyTextPos(value, 1); } }

        /// <summary>
        /// Position codes 1-3 select X, Y or Z in ApplyTextPos.
        /// </summary>
        [LangCategory("Text", "نص", "Текст")]
        [LangDisplayName("Position Y", "الموضع Y", "Положение Y")]
        public string PositionY { get { return positionY; } set { ApplyTextPos(value, 2); } }

        [LangCategory("Text", "نص", "Текст")]
        [LangDisplayName("Position Z", "الموضع Z", "Положение Z")]
        public string PositionZ { get { return positionZ; } set { ApplyTextPos(value, 3); } }

        /// <summary>
        /// The same text content is written to every selected text item.
        /// </summary>
        [LangCategory("Text", "نص", "Текст")]
        [LangDisplayName("Contents", "المحتوى", "Содержимое")]
        public string Contents
        {
            get { return contents; }
            set
            {
                // An empty or whitespace-only entry counts as the varies marker, so text content
                // cannot be set to blank here.
                if (loading || value == null || IsVaries(value)) return;
                for (int k = 0; k < texts.Length; k++) TextAt(texts[k]).Val = value;
                contents = value;
                Commit(false); return;
            }
        }

        /// <summary>
        /// The value is stored as the text's Size and must be positive.
        /// </summary>
        [LangCategory("Text", "نص", "Текст")]
        [LangDisplayName("Height", "الارتفاع", "Высота")]
        public string Height
        {
            get { return height; }
            set
            {
                double d;
                if (loading || !TryNum(value, out d) || d <= 0) return;
                for (int k = 0; k < texts.Length; k++) TextAt(texts[k]).Size = d;
                Commit(false); return;
            }
        }

        /// <summary>
        /// Any non-blank, non-marker font name is stored as entered.
        /// </summary>
        [LangCategory("Text", "نص", "Текст")]
        [LangDisplayName("Font", "الخط", "Шрифт")]
        [System.ComponentModel.TypeConverter(typeof(GraphicFontNameConverter))]
        public string Font
        {
            get { return fontName; }
            set
            {
                // The shown value is updated at once, before any reload, so the row reflects the
                // edit.
                if (loading || IsVaries(value)) return;
                for (int k = 0; k < texts.Length; k++) TextAt(texts[k]).FontName = value;
                fontName = value;
                Commit(false); return;
            }
        }

        /// <summary>
        /// Writes one coordinate, chosen by the code 1-3, to every selected text item.
        /// </summary>
        private void ApplyTextPos(string value, int which)
        {
            double d;
            if (loading || !TryNum(value, out d)) return;
            for (int k = 0; k < texts.Length; k++)
            {
                StructuralGraphicText T = TextAt(texts[k]);
                if (which == 1) T.XReal = d; else if (which == 2) T.YReal = d; else T.ZReal = d;
            }
            Commit(false); return;
        }

        /// <summary>
        /// Display strings for the text rows, set by ReadGeometry.
        /// </summary>
        private string positionX, positionY, positionZ;
        private string contents;
        private string height;
        private string fontName;

        // --- Polyline -----------------------------------------------------

        private int vertexIndex = 1;
        /// <summary>
        /// Display strings for the polyline rows, set by ReadPolylineGeometry.
        /// </summary>
        private string closed;
        private string vertexCount;
        private string vertexX, vertexY, vertexZ;
        private string bulge;
        private string totalLength;
        private string segmentLength;
        private string segmentAngle;
        private string contourElevation;

        /// <summary>
        /// Blank input clears the contour value (stored as NaN). A number sets the same elevation
        /// on every selected polyline, while the marker or unparseable text changes nothing.
        /// Vertices are not moved.
        /// </summary>
        [LangCategory("Polyline", "بولي لاين", "Полилиния")]
        [LangDisplayName("Contour elevation", "ارتفاع الكونتور", "Отметка горизонтали")]
        [LangDescription("Ground elevation of this contour. Leave empty when the polyline is not a contour. Saved with the drawing and read by add-ins (API 2.29). Vertices stay where they are.",
                         "منسوب الأرض لهذا الكونتور. اتركه فارغاً إن لم يكن الخط كونتوراً. يُحفظ مع الرسم وتقرأه الإضافات (API 2.29). الرؤوس تبقى في مكانها.",
                         "Отметка рельефа этой горизонтали. Пусто — полилиния не горизонталь. Сохраняется с чертежом и читается надстройками (API 2.29). Вершины остаются на месте.")]
        public string ContourElevation
        {
            get { return contourElevation; }
            set
            {
                if (loading) return;
                // Blank is checked first, before TryNum, because TryNum would treat blank as
                // varies and reject it.
                bool clear = string.IsNullOrWhiteSpace(value);
                double d = 0;
                // The marker is rejected explicitly, since it is not blank and must not reach the
                // write loop.
                if (!clear && (string.Equals(value, VariesToken, StringComparison.OrdinalIgnoreCase) || !TryNum(value, out d)))
                    return;
                for (int k = 0; k < polys.Length; k++)
                {
                    StructuralGraphicPolyLine p = GraphicPolyLineGeom.Get(polys[k], elevSpace);
                    // A polyline whose geometry object is missing is skipped.
                    if (p != null) p.ContourElevation = clear ? double.NaN : d;
                }
                Commit(false);
            }
        }

        /// <summary>
        /// Yes/No in any of the three languages is accepted, as are 1/0 and true/false. Any other
        /// text is ignored.
        /// </summary>
        [LangCategory("Polyline", "بولي لاين", "Полилиния")]
        [LangDisplayName("Closed", "مغلق", "Заمкнутая")]
        [RefreshProperties(RefreshProperties.All)]
        public string Closed
        {
            get { return closed; }
            set
            {
                if (loading || IsVaries(value)) return;
                // The localized words are matched exactly, while "true" and "false" ignore case.
                bool on = value == "1" || value == "Yes" || value == "نعم" || value == "Да" ||
                          string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
                bool off = value == "0" || value == "No" || value == "لا" || value == "Нет" ||
                           string.Equals(value, "false", StringComparison.OrdinalIgnoreCase);
                if (!on && !off) return;
                int flag = on ? 1 : 0;
                for (int k = 0; k < polys.Length; k++)
                {
                    int pid = polys[k];
                    // The flag is written to three places: the header array, the geometry object
                    // and each member line. The arc delegate does nothing, so member arcs carry no
                    // closed flag.
                    SetPolyClosed(pid, flag);
                    StructuralGraphicPolyLine p = GraphicPolyLineGeom.Get(pid, elevSpace);
                    if (p != null) p.IsClosed = flag;
                    ForEachPolyMember(pid,
                        delegate(StructuralGraphicLine L) { L.InClosedPolyLine = flag; },
                        delegate(StructuralGraphicArch A) { });
                }
                // Passes the tessellation flag to the host because closing or opening changes the
                // outline itself.
                Commit(true); return;
            }
        }

        /// <summary>
        /// Shows the count when all polylines agree and the marker otherwise.
        /// </summary>
        [LangCategory("Polyline", "بولي لاين", "Полилиния")]
        [LangDisplayName("Vertices", "الرؤوس", "Вершины")]
        [ReadOnly(true)]
        public string VertexCount { get { return vertexCount; } }

        /// <summary>
        /// Changing the vertex only moves the view to another vertex. The model is not edited, so
        /// there is no Commit.
        /// </summary>
        [LangCategory("Polyline", "بولي لاين", "Полилиния")]
        [LangDisplayName("Vertex", "رأس", "Вершина")]
        [LangDescription("1-based vertex to inspect or edit.", "رقم الرأس (يبدأ من 1) للعرض أو التعديل.", "Номер вершины (с 1) для просмотра или правки.")]
        [RefreshProperties(RefreshProperties.All)]
        public int Vertex
        {
            get { return vertexIndex; }
            set
            {
                // Only a single polyline has per-vertex rows, so the value is ignored for several.
                if (loading || polys.Length != 1) return;
                StructuralGraphicPolyLine p = GraphicPolyLineGeom.Get(polys[0], elevSpace);
                if (p == null || p.VertexCount < 1) return;
                int v = value;
                // Clamped to the valid range. Example: entering 9 on a 4-vertex polyline selects
                // vertex 4, and 0 selects vertex 1.
                if (v < 1) v = 1;
                if (v > p.VertexCount) v = p.VertexCount;
                vertexIndex = v;
                // Only the polyline rows are re-read. The grid re-queries them because of
                // RefreshProperties.All.
                ReadPolylineGeometry();
            }
        }

        /// <summary>
        /// Vertex coordinate codes 1-3 select X, Y or Z in ApplyVertexCoord.
        /// </summary>
        [LangCategory("Polyline", "بولي لاين", "Полилиния")]
        [LangDisplayName("Vertex X", "رأس X", "Вершина X")]
        public string VertexX { get { return vertexX; } set { ApplyVertexCoord(value, 1); } }

        [LangCategory("Polyline", "بولي لاين", "Полилиния")]
        [LangDisplayName("Vertex Y", "رأس Y", "Вершина Y")]
        public string VertexY { get { return vertexY; } set { ApplyVertexCoord(value, 2); } }

        [LangCategory("Polyline", "بولي لاين", "Полилиния")]
        [LangDisplayName("Vertex Z", "رأس Z", "Вершина Z")]
        public string VertexZ { get { return vertexZ; } set { ApplyVertexCoord(value, 3); } }

        /// <summary>
        /// The value is written into the bulge slot of the current vertex of the single selected
        /// polyline.
        /// </summary>
        [LangCategory("Polyline", "بولي لاين", "Полилиния")]
        [LangDisplayName("Bulge", "التحدب", "Выпуклость")]
        [LangDescription("DXF bulge of the edge that starts at this vertex (0 = straight).", "تحدب DXF للحافة التي تبدأ من هذا الرأس (0 = مستقيم).", "DXF-выпуклость ребра от этой вершины (0 = прямое).")]
        public string Bulge
        {
            get { return bulge; }
            set
            {
                double d;
                if (loading || !TryNum(value, out d) || polys.Length != 1) return;
                StructuralGraphicPolyLine p = GraphicPolyLineGeom.Get(polys[0], elevSpace);
                // Without a bulge array there is nowhere to store the value, and the edit is
                // dropped.
                if (p == null || p.Bulge == null) return;
                int vi = vertexIndex - 1;
                if (vi < 0 || vi >= p.VertexCount) return;
                // Written directly into the array, then Commit is asked to tessellate so the edge
                // is rebuilt.
                p.Bulge[vi] = d;
                Commit(true);
            }
        }

        /// <summary>
        /// Read-only values filled for a single polyline; their computation is in
        /// ReadPolylineGeometry.
        /// </summary>
        [LangCategory("Polyline", "بولي لاين", "Полилиния")]
        [LangDisplayName("Total length", "الطول الكلي", "Общая длина")]
        [ReadOnly(true)]
        public string TotalLength { get { return totalLength; } }

        [LangCategory("Polyline", "بولي لاين", "Полилиния")]
        [LangDisplayName("Segment length", "طول القطعة", "Длина сегмента")]
        [ReadOnly(true)]
        public string SegmentLength { get { return segmentLength; } }

        [LangCategory("Polyline", "بولي لاين", "Полилиния")]
        [LangDisplayName("Segment angle", "زاوية القطعة", "Угол сегмента")]
        [ReadOnly(true)]
        public string SegmentAngle { get { return segmentAngle; } }

        /// <summary>
        /// Moves one coordinate of the current vertex of the single selected polyline and keeps the
        /// other two.
        /// </summary>
        private void ApplyVertexCoord(string value, int which)
        {
            double d;
            if (loading || !TryNum(value, out d) || polys.Length != 1) return;
            StructuralGraphicPolyLine p = GraphicPolyLineGeom.Get(polys[0], elevSpace);
            if (p == null) return;
            int vi = vertexIndex - 1;
            if (vi < 0 || vi >= p.VertexCount) return;
            // The current coordinates are read first so that SetVertex receives all three values,
            // with only the edited one replaced.
            double vx = p.VertexX[vi], vy = p.VertexY[vi], vz = p.VertexZ[vi];
            if (which == 1) vx = d; else if (which == 2) vy = d; else vz = d;
            // The change goes through SetVertex rather than the arrays, and the tessellation flag
            // asks the host to rebuild the outline.
            GraphicPolyLineGeom.SetVertex(p, vi, vx, vy, vz);
            Commit(true);
        }
    }
}
