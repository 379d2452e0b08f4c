/*
 * Creates, reads and deletes polylines in the plan and elevation graphic stores, exposes frame
 * force and material data from the analysis results, and runs the analysis. Each public method
 * checks its arguments first and then runs the real work inside Invoke, where the Core helpers
 * assume those checks were already made. Polylines use 1-based indices counted by
 * PolyLineObject.Number or PolyLineObjectE.Number, and every segment line keeps an InPolyLine
 * back-reference that deletion renumbers. RunAnalysis holds the analysisRunning flag for the whole
 * run, and InvalidateAnalysisForEdit reads that flag. After the solver returns, the pre-analysis
 * log in the temp directory is scanned for an abort marker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class AMSAPI : IAMSGraphicsApi
    {
        // ------------------------------------------------------------------
        //  POLYLINES
        // ------------------------------------------------------------------

        public int AddClosedRectangle(GraphicViewSpace space,
                                      double x1, double y1, double z1,
                                      double x2, double y2, double z2,
                                      int layer = 0)
        {
            // Every coordinate is checked before Invoke, so a bad value is rejected before any
            // model state is touched.
            RequireFinite(x1, "x1");
            RequireFinite(y1, "y1");
            RequireFinite(z1, "z1");
            RequireFinite(x2, "x2");
            RequireFinite(y2, "y2");
            RequireFinite(z2, "z2");
            RequireGraphicSpace(space);
            // The Core call returns 0 when the rectangle is too thin to draw, otherwise the
            // 1-based index of the new polyline.
            return Invoke<int>(() => AddClosedRectangleCore(space, x1, y1, z1, x2, y2, z2, layer));
        }

        /// <summary>
        /// Adds many rectangles in one update scope and reports per-item outcomes instead of
        /// stopping at the first bad one. Example: five rectangles where the third has zero width
        /// and the fourth has a NaN coordinate give Created 3, Skipped 1, Failed 1.
        /// </summary>
        public GraphicBatchResult AddClosedRectangles(
            IEnumerable<ClosedRectangleRequest> rectangles,
            CancellationToken cancellationToken = default,
            Action<int, int> progress = null)
        {
            if (rectangles == null) throw new ArgumentNullException("rectangles");
            // The input is copied here, before Invoke, so Requested is known up front and the
            // caller's sequence is enumerated only once.
            List<ClosedRectangleRequest> list = new List<ClosedRectangleRequest>(rectangles);
            return Invoke(() =>
            {
                GraphicBatchResult result = new GraphicBatchResult { Requested = list.Count };

                // The using block closes the update scope whether the loop finishes, breaks on
                // cancellation, or leaves through an exception.
                using (BeginUpdate())
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        // Cancellation is checked before each item, so rectangles added earlier
                        // stay in the model and the remaining ones are not counted under any
                        // outcome.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            result.Cancelled = true;
                            break;
                        }
                        ClosedRectangleRequest rect = list[i];
                        // The checks sit inside the try so an invalid rectangle becomes a Failed
                        // entry rather than ending the batch.
                        try
                        {
                            RequireFinite(rect.X1, "X1");
                            RequireFinite(rect.Y1, "Y1");
                            RequireFinite(rect.Z1, "Z1");
                            RequireFinite(rect.X2, "X2");
                            RequireFinite(rect.Y2, "Y2");
                            RequireFinite(rect.Z2, "Z2");
                            RequireGraphicSpace(rect.Space);
                            int polyIndex = AddClosedRectangleCore(rect.Space,
                                rect.X1, rect.Y1, rect.Z1, rect.X2, rect.Y2, rect.Z2, rect.Layer);
                            RecordGraphicBatchItem(result, polyIndex);
                        }
                        catch (Exception ex)
                        {
                            RecordGraphicBatchError(result, ex);
                        }
                        // Progress is reported after every processed item, including failed and
                        // skipped ones, as items done so far and the total.
                        if (progress != null) progress(i + 1, list.Count);
                    }
                }
                return result;
            });
        }

        /// <summary>
        /// Every vertex is checked before Invoke, and a null entry throws. Lists with zero or one
        /// vertex pass this check and then get 0 from AddPolyLineCore, while a closed list of two
        /// vertices throws from inside the Core call.
        /// </summary>
        public int AddPolyLine(GraphicViewSpace space, IReadOnlyList<GraphicPoint3> vertices,
                               bool closed, int layer = 0)
        {
            if (vertices == null) throw new ArgumentNullException("vertices");
            RequireGraphicSpace(space);
            for (int i = 0; i < vertices.Count; i++)
            {
                if (vertices[i] == null)
                    throw new ArgumentException("Vertex list must not contain null entries.", "vertices");
                RequireFinite(vertices[i].X, "X");
                RequireFinite(vertices[i].Y, "Y");
                RequireFinite(vertices[i].Z, "Z");
            }
            return Invoke<int>(() => AddPolyLineCore(space, vertices, closed, layer));
        }

        public bool TryGetPolyLine(int index, GraphicViewSpace space, out GraphicPolyLineData data)
        {
            RequireGraphicSpace(space);
            // A lambda cannot assign an out parameter, so the result goes through this captured
            // local and is copied out afterwards.
            GraphicPolyLineData local = null;
            bool found = Invoke(() =>
            {
                local = BuildPolyLineDataOrNull(index, space);
                return local != null;
            });
            data = local;
            return found;
        }

        /// <summary>
        /// Walks indices 1 to the current count and drops any index that BuildPolyLineDataOrNull
        /// rejects, so an item's position in the list can differ from its Index.
        /// </summary>
        public IReadOnlyList<GraphicPolyLineData> GetPolyLineList(GraphicViewSpace space)
        {
            RequireGraphicSpace(space);
            return Invoke<IReadOnlyList<GraphicPolyLineData>>(() =>
            {
                int count = (space == GraphicViewSpace.Elevation)
                    ? PolyLineObjectE.Number
                    : PolyLineObject.Number;
                List<GraphicPolyLineData> result = new List<GraphicPolyLineData>();
                for (int i = 1; i <= count; i++)
                {
                    GraphicPolyLineData p = BuildPolyLineDataOrNull(i, space);
                    if (p != null) result.Add(p);
                }
                return result;
            });
        }

        /// <summary>
        /// Returns false for an index outside 1..count. A successful delete shifts every later
        /// polyline down by one index.
        /// </summary>
        public bool DeletePolyLine(int index, GraphicViewSpace space)
        {
            RequireGraphicSpace(space);
            return Invoke<bool>(() => DeletePolyLineCore(index, space));
        }

        public bool TrySetContourElevation(int index, GraphicViewSpace space, double elevation)
        {
            RequireGraphicSpace(space);
            // An index outside the range or a missing polyline returns false with no change
            // notification.
            return Invoke(() =>
            {
                bool inE = space == GraphicViewSpace.Elevation;
                int count = inE ? PolyLineObjectE.Number : PolyLineObject.Number;
                if (index < 1 || index > count) return false;

                StructuralGraphicPolyLine poly = GraphicPolyLineGeom.Get(index, inE);
                if (poly == null) return false;

                // NaN or an infinite elevation is stored as NaN, the same value AddPolyLineCore
                // gives each new polyline.
                poly.ContourElevation = (double.IsNaN(elevation) || double.IsInfinity(elevation))
                    ? double.NaN
                    : elevation;
                GraphicStore.NoteGeometryChanged();
                return true;
            });
        }

        /// <summary>
        /// Returns how many polylines were actually removed. Indices past the current count make
        /// DeletePolyLineCore return false and are not counted.
        /// </summary>
        public int DeletePolyLines(GraphicViewSpace space, IEnumerable<int> indices)
        {
            if (indices == null) throw new ArgumentNullException("indices");
            RequireGraphicSpace(space);

            // highest index first, so earlier removals do not shift later ones
            SortedSet<int> descending = new SortedSet<int>(
                Comparer<int>.Create((a, b) => b.CompareTo(a)));
            foreach (int index in indices)
            {
                // Zero and negative indices are dropped, and the set collapses duplicates, so each
                // polyline is deleted at most once.
                if (index > 0) descending.Add(index);
            }

            return Invoke(() =>
            {
                int deleted = 0;
                // All deletions share one update scope.
                using (BeginUpdate())
                {
                    foreach (int index in descending)
                    {
                        if (DeletePolyLineCore(index, space)) deleted++;
                    }
                }
                return deleted;
            });
        }

        /// <summary>
        /// Returns 0 without adding anything when the X or the Y extent is within
        /// GraphicDegenerateEps.
        /// </summary>
        private int AddClosedRectangleCore(GraphicViewSpace space,
                                           double x1, double y1, double z1,
                                           double x2, double y2, double z2,
                                           int layer)
        {
            if (Math.Abs(x2 - x1) <= GraphicDegenerateEps || Math.Abs(y2 - y1) <= GraphicDegenerateEps)
                return 0;

            // Corners go (x1,y1), (x2,y1), (x2,y2), (x1,y2). The first two take z1 and the last
            // two take z2, so the rectangle can slope in Z along Y. Example: (0,0) to (4,3) gives
            // four corners and four closed segments.
            GraphicPoint3[] corners = new GraphicPoint3[]
            {
                new GraphicPoint3(x1, y1, z1),
                new GraphicPoint3(x2, y1, z1),
                new GraphicPoint3(x2, y2, z2),
                new GraphicPoint3(x1, y2, z2)
            };
            return AddPolyLineCore(space, corners, true, layer);
        }

        /// <summary>
        /// Writes the polyline header, its vertex geometry and one line object per segment, then
        /// notes the geometry change and returns the new 1-based index.
        /// </summary>
        private int AddPolyLineCore(GraphicViewSpace space, IReadOnlyList<GraphicPoint3> vertices,
                                    bool closed, int layer)
        {
            int vertexCount = vertices.Count;
            // Fewer than two vertices is not an error and yields 0, which the batch path counts as
            // Skipped.
            if (vertexCount < 2) return 0;
            if (closed && vertexCount < 3)
                throw new ArgumentException("A closed polyline needs at least 3 vertices.", "vertices");

            bool inE = space == GraphicViewSpace.Elevation;
            int polyCount = inE ? PolyLineObjectE.Number : PolyLineObject.Number;
            int lineCount = inE ? Myglobals.LineObjectNumberE : Myglobals.LineObjectNumber;
            // A closed polyline has one segment per vertex and an open one has one fewer. Example:
            // 4 vertices give 4 segments when closed and 3 when open.
            int segmentCount = closed ? vertexCount : vertexCount - 1;
            // Both capacity checks run before any counter changes. Example: 99,998 existing lines
            // plus 3 new segments is 100,001, which is refused.
            if (polyCount >= 100000)
                throw new InvalidOperationException("Graphic polyline capacity exceeded.");
            if (lineCount + segmentCount > 100000)
                throw new InvalidOperationException("Graphic polyline capacity exceeded.");

            // A non-positive layer falls back to the selected drawing layer, or to 1.
            int layerIndex = ResolveLayer(layer);
            if (inE)
            {
                // Number is raised first, and the new polyline's per-index slots are written at
                // that new value.
                PolyLineObjectE.Number = polyCount + 1;
                PolyLineObjectE.InLayer[PolyLineObjectE.Number] = layerIndex;
                PolyLineObjectE.IsClosed[PolyLineObjectE.Number] = closed ? 1 : 0;
                PolyLineObjectE.Selected[PolyLineObjectE.Number] = 0;
            }
            else
            {
                PolyLineObject.Number = polyCount + 1;
                PolyLineObject.InLayer[PolyLineObject.Number] = layerIndex;
                PolyLineObject.IsClosed[PolyLineObject.Number] = closed ? 1 : 0;
                PolyLineObject.Selected[PolyLineObject.Number] = 0;
            }

            int polyIndex = inE ? PolyLineObjectE.Number : PolyLineObject.Number;
            // Elevation polylines record the selected elevation, clamped to at least 0. Plan
            // polylines always use 0.
            int atElevation = inE ? Math.Max(0, Myglobals.SelectedelevN) : 0;
            // The lookup comes after Number is raised so that Get can reach the new index.
            StructuralGraphicPolyLine poly = GraphicPolyLineGeom.Get(polyIndex, inE);
            if (poly == null)
                throw new InvalidOperationException("Graphic polyline capacity exceeded.");

            // The vertices are copied into parallel arrays that feed both SetVertices and the
            // segment endpoints below.
            double[] xs = new double[vertexCount];
            double[] ys = new double[vertexCount];
            double[] zs = new double[vertexCount];
            for (int i = 0; i < vertexCount; i++)
            {
                xs[i] = vertices[i].X;
                ys[i] = vertices[i].Y;
                zs[i] = vertices[i].Z;
            }
            GraphicPolyLineGeom.SetVertices(poly, xs, ys, zs, vertexCount, closed);
            poly.InLayer = layerIndex;
            poly.Selected = 0;
            poly.AtElevation = atElevation;
            poly.ContourElevation = double.NaN;

            // The drawing attributes are resolved once and shared by every segment of this
            // polyline.
            string color = ResolveColor();
            int width = ResolveWidth();
            int style = ResolveStyle();

            for (int s = 0; s < segmentCount; s++)
            {
                int startIdx = s;
                int endIdx = s + 1;
                // Segment s joins vertex s to vertex s+1. The wrap to 0 only happens on the
                // closing segment, because open polylines stop one segment short.
                if (endIdx >= vertexCount) endIdx = 0;

                if (inE)
                {
                    // InPolyLine links each segment back to its polyline, and DeletePolyLineCore
                    // uses that link to find and renumber the segments.
                    LineObjectsE line = new LineObjectsE
                    {
                        X1Real = xs[startIdx], Y1Real = ys[startIdx], Z1Real = zs[startIdx],
                        X2Real = xs[endIdx], Y2Real = ys[endIdx], Z2Real = zs[endIdx],
                        InPolyLine = polyIndex,
                        InClosedPolyLine = closed ? 1 : 0,
                        InLayer = layerIndex,
                        Color = color,
                        Width = width,
                        Style = style,
                        Visible = 0,
                        InBlock = 0,
                        AtElevation = atElevation
                    };
                    GraphicStore.AddElevLine(line);
                }
                else
                {
                    LineObjects line = new LineObjects
                    {
                        X1Real = xs[startIdx], Y1Real = ys[startIdx], Z1Real = zs[startIdx],
                        X2Real = xs[endIdx], Y2Real = ys[endIdx], Z2Real = zs[endIdx],
                        InPolyLine = polyIndex,
                        InClosedPolyLine = closed ? 1 : 0,
                        InLayer = layerIndex,
                        Color = color,
                        Width = width,
                        Style = style,
                        Visible = 0,
                        InBlock = 0
                    };
                    GraphicStore.AddPlanLine(line);
                }
            }

            GraphicStore.NoteGeometryChanged();
            return polyIndex;
        }

        /// <summary>
        /// Deletes in three steps: remove the polyline's own lines and arches, decrement the
        /// InPolyLine of members belonging to later polylines, then remove the polyline itself.
        /// Example: deleting 2 of 4 drops polyline 2's members and changes back-references 3 and 4
        /// to 2 and 3, which match their new positions.
        /// </summary>
        private bool DeletePolyLineCore(int index, GraphicViewSpace space)
        {
            bool inE = space == GraphicViewSpace.Elevation;
            int count = inE ? PolyLineObjectE.Number : PolyLineObject.Number;
            if (index < 1 || index > count) return false;

            if (inE)
            {
                IndexedEntityCollection<StructuralGraphicLine> lines =
                    StructuralModelStore.Instance.Model.GraphicLinesE;
                // The loop runs from the end toward 1, so a removal never shifts an item that has
                // not been visited yet.
                for (int i = lines.Count; i >= 1; i--)
                {
                    // Lines are removed through GraphicStore, while arches below are removed
                    // straight from the collection and then flagged with MarkDirty and
                    // GraphicMembershipIndex.NoteChanged.
                    if (lines[i].InPolyLine == index) GraphicStore.RemoveElevLineAt(i);
                }

                IndexedEntityCollection<StructuralGraphicArch> arches =
                    StructuralModelStore.Instance.Model.GraphicArchesE;
                for (int i = arches.Count; i >= 1; i--)
                {
                    if (arches[i].InPolyLine == index)
                    {
                        arches.RemoveAt(i);
                        StructuralModelStore.Instance.MarkDirty();
                        GraphicMembershipIndex.NoteChanged();
                    }
                }

                // The collections are read again after the removals before the renumbering pass.
                lines = StructuralModelStore.Instance.Model.GraphicLinesE;
                for (int i = 1; i <= lines.Count; i++)
                {
                    if (lines[i].InPolyLine > index) lines[i].InPolyLine--;
                }
                arches = StructuralModelStore.Instance.Model.GraphicArchesE;
                for (int i = 1; i <= arches.Count; i++)
                {
                    if (arches[i].InPolyLine > index) arches[i].InPolyLine--;
                }
                // Removing the polyline last shifts later polylines down by one, which matches the
                // decrements just applied.
                StructuralModelStore.Instance.Model.GraphicPolyLinesE.RemoveAt(index);
            }
            else
            {
                IndexedEntityCollection<StructuralGraphicLine> lines =
                    StructuralModelStore.Instance.Model.GraphicLines;
                for (int i = lines.Count; i >= 1; i--)
                {
                    if (lines[i].InPolyLine == index) GraphicStore.RemovePlanLineAt(i);
                }

                IndexedEntityCollection<StructuralGraphicArch> arches =
                    StructuralModelStore.Instance.Model.GraphicArches;
                for (int i = arches.Count; i >= 1; i--)
                {
                    if (arches[i].InPolyLine == index)
                    {
                        arches.RemoveAt(i);
                        StructuralModelStore.Instance.MarkDirty();
                        GraphicMembershipIndex.NoteChanged();
                    }
                }

                lines = StructuralModelStore.Instance.Model.GraphicLines;
                for (int i = 1; i <= lines.Count; i++)
                {
                    if (lines[i].InPolyLine > index) lines[i].InPolyLine--;
                }
                arches = StructuralModelStore.Instance.Model.GraphicArches;
                for (int i = 1; i <= arches.Count; i++)
                {
                    if (arches[i].InPolyLine > index) arches[i].InPolyLine--;
                }
                StructuralModelStore.Instance.Model.GraphicPolyLines.RemoveAt(index);
            }

            GraphicStore.NoteGeometryChanged();
            return true;
        }

        /// <summary>
        /// Returns null for an index outside the range or a missing polyline. Otherwise it copies
        /// the vertices and flags into a new data object.
        /// </summary>
        private static GraphicPolyLineData BuildPolyLineDataOrNull(int index, GraphicViewSpace space)
        {
            bool inE = space == GraphicViewSpace.Elevation;
            int count = inE ? PolyLineObjectE.Number : PolyLineObject.Number;
            if (index < 1 || index > count) return null;

            StructuralGraphicPolyLine poly = GraphicPolyLineGeom.Get(index, inE);
            if (poly == null) return null;

            // When fewer than two vertices are stored, the vertices are rebuilt for this index and
            // read again. After a rebuild, a single vertex is enough to return data.
            if (poly.VertexCount < 2)
            {
                GraphicPolyLineGeom.RebuildVerticesFromMembers(index, inE);
                poly = GraphicPolyLineGeom.Get(index, inE);
                if (poly == null || poly.VertexCount < 1) return null;
            }

            List<GraphicPoint3> vertices = new List<GraphicPoint3>(poly.VertexCount);
            for (int i = 0; i < poly.VertexCount; i++)
                vertices.Add(new GraphicPoint3(poly.VertexX[i], poly.VertexY[i], poly.VertexZ[i]));

            // IsClosed is true for any non-zero value, but IsSelected only when Selected is
            // exactly 1.
            return new GraphicPolyLineData
            {
                Index = index,
                Space = space,
                IsClosed = poly.IsClosed != 0,
                Vertices = vertices,
                Layer = poly.InLayer,
                IsSelected = poly.Selected == 1,
                ContourElevation = poly.ContourElevation
            };
        }

        /// <summary>
        /// Any value besides Plan and Elevation throws, including integers cast to the enum.
        /// </summary>
        private static void RequireGraphicSpace(GraphicViewSpace space)
        {
            if (space != GraphicViewSpace.Plan && space != GraphicViewSpace.Elevation)
                throw new ArgumentOutOfRangeException("space", "GraphicSpace must be Plan or Elevation.");
        }

        /// <summary>
        /// Example: layer 0 with selected layer 0 resolves to 1, and with selected layer 5 it
        /// resolves to 5.
        /// </summary>
        private static int ResolveLayer(int layer)
        {
            if (layer > 0) return layer;
            int selected = Myglobals.SelectedLayerToDraw;
            return selected > 0 ? selected : 1;
        }

        private static string ResolveColor()
        {
            string color = Myglobals.SelectedColorToDraw;
            // A null or empty selected colour becomes "0".
            return string.IsNullOrEmpty(color) ? "0" : color;
        }

        private static int ResolveWidth()
        {
            int width = Myglobals.SelectedWidthToDraw;
            // A non-positive width resolves to 1, and ResolveStyle applies the same rule to the
            // style.
            return width > 0 ? width : 1;
        }

        private static int ResolveStyle()
        {
            int style = Myglobals.SelectedLinSToDraw;
            return style > 0 ? style : 1;
        }

        /// <summary>
        /// A polyIndex of 0 means the rectangle was too thin, so it counts as Skipped rather than
        /// Created.
        /// </summary>
        private static void RecordGraphicBatchItem(GraphicBatchResult result, int polyIndex)
        {
            if (polyIndex > 0)
            {
                result.Created++;
                result.PolyLineIndices.Add(polyIndex);
            }
            else
            {
                result.Skipped++;
            }
        }

        /// <summary>
        /// Every error raises Failed. The message list keeps only distinct texts and stops growing
        /// at MaxBatchErrors.
        /// </summary>
        private static void RecordGraphicBatchError(GraphicBatchResult result, Exception ex)
        {
            result.Failed++;
            if (result.Errors.Count < MaxBatchErrors && !result.Errors.Contains(ex.Message))
                result.Errors.Add(ex.Message);
        }

        // ------------------------------------------------------------------
        //  FRAME RESULTS
        // ------------------------------------------------------------------

        public bool HasFrameAnalysisResults
        {
            get
            {
                // True whenever cached results exist, even if they are stale. IsAnalysisCurrent
                // also checks staleness.
                return Invoke(() =>
                {
                    FrameAnalysisResultsCache cache = StructuralModelAnalysisBridge.FrameResults;
                    return cache != null && cache.ResultValue1 != null;
                });
            }
        }

        public int GetFrameStationCount(int frameIndex)
        {
            // Frame indices are 1-based. Any index outside 1..frame count returns 0.
            return Invoke(() =>
            {
                if (frameIndex < 1 || frameIndex > StructuralModelAnalysisBridge.GetFrameCount())
                    return 0;
                return StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(frameIndex);
            });
        }

        public IReadOnlyList<AnalysisCaseInfo> GetAnalysisCases()
        {
            // Lists every load case that can be read and gives each one a zero-based
            // OutputCaseIndex into the result arrays.
            return Invoke<IReadOnlyList<AnalysisCaseInfo>>(() =>
            {
                List<AnalysisCaseInfo> result = new List<AnalysisCaseInfo>();
                var model = StructuralModelStore.Instance.Model;
                for (int caseIndex = 1; caseIndex <= model.LoadCases.Count; caseIndex++)
                {
                    StructuralLoadCase loadCase;
                    if (!LoadsStoreAccess.TryGetLoadCase(caseIndex, out loadCase) || loadCase == null)
                        continue;

                    // The default is the case position minus one. A type 0 case with
                    // AnyLoadPattern set instead takes the position of the first pattern whose
                    // name matches that pattern name or the case name, ignoring case. Example:
                    // case 3 linked to pattern 1 gets OutputCaseIndex 0 instead of 2.
                    int outputCaseIndex = caseIndex - 1;
                    if (loadCase.Type == 0 && !string.IsNullOrEmpty(loadCase.AnyLoadPattern))
                    {
                        for (int patternIndex = 1; patternIndex <= model.LoadPatterns.Count; patternIndex++)
                        {
                            StructuralLoadPattern pattern;
                            if (!LoadsStoreAccess.TryGetLoadPattern(patternIndex, out pattern) || pattern == null)
                                continue;
                            if (string.Equals(pattern.Name, loadCase.AnyLoadPattern, StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(pattern.Name, loadCase.Name, StringComparison.OrdinalIgnoreCase))
                            {
                                outputCaseIndex = patternIndex - 1;
                                break;
                            }
                        }
                    }

                    result.Add(new AnalysisCaseInfo
                    {
                        Index = caseIndex,
                        Name = loadCase.Name ?? "Case" + caseIndex.ToString(),
                        Type = loadCase.Type,
                        OutputCaseIndex = outputCaseIndex
                    });
                }
                return result;
            });
        }

        public bool TryGetFrameForceAtStation(int frameIndex, int outputCaseIndex, int stationIndex,
                                              out FrameForceInfo force)
        {
            FrameForceInfo local = null;
            // Returns false when results are stale, absent, or any index falls outside the
            // ResultValue1 bounds. The frame index is 1-based and the case and station indices are
            // 0-based.
            bool found = Invoke(() =>
            {
                // The local is reset at the start of each call so a refused call always returns a
                // null force.
                local = null;
                if (AnalysisModel.TcResultsStale()) return false;

                FrameAnalysisResultsCache cache = StructuralModelAnalysisBridge.FrameResults;
                if (cache == null || cache.ResultValue1 == null) return false;
                if (frameIndex < 1 || frameIndex >= cache.ResultValue1.GetLength(0)) return false;
                if (outputCaseIndex < 0 || outputCaseIndex >= cache.ResultValue1.GetLength(1)) return false;
                if (stationIndex < 0 || stationIndex >= cache.ResultValue1.GetLength(2)) return false;

                local = ReadForce(cache, frameIndex, outputCaseIndex, stationIndex);
                return local != null;
            });
            force = local;
            return found;
        }

        public bool TryGetFrameEndForces(int frameIndex, int outputCaseIndex,
                                         out FrameForceInfo atI, out FrameForceInfo atJ)
        {
            FrameForceInfo iForce = null;
            FrameForceInfo jForce = null;
            bool found = Invoke(() =>
            {
                iForce = null;
                jForce = null;
                if (AnalysisModel.TcResultsStale()) return false;

                FrameAnalysisResultsCache cache = StructuralModelAnalysisBridge.FrameResults;
                if (cache == null || cache.ResultValue1 == null) return false;
                if (frameIndex < 1 || frameIndex >= cache.ResultValue1.GetLength(0)) return false;
                if (outputCaseIndex < 0 || outputCaseIndex >= cache.ResultValue1.GetLength(1)) return false;

                int lastStation = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(frameIndex);
                // When the frame reports no section count, the last slot of the station dimension
                // is used. Example: a third dimension of 11 gives station 10.
                if (lastStation <= 0) lastStation = cache.ResultValue1.GetLength(2) - 1;
                if (lastStation < 0) return false;

                iForce = ReadForce(cache, frameIndex, outputCaseIndex, 0);
                jForce = ReadForce(cache, frameIndex, outputCaseIndex, lastStation);
                // If lastStation lies past the array, ReadForce returns null and the whole call
                // reports false.
                return iForce != null && jForce != null;
            });
            atI = iForce;
            atJ = jForce;
            return found;
        }

        public bool TryGetSectionMaterial(int sectionIndex, out MaterialStrengthInfo material)
        {
            MaterialStrengthInfo local = null;
            // Follows the chain from section to material index to material and returns false at
            // the first link that is missing.
            bool found = Invoke(() =>
            {
                local = null;
                if (sectionIndex < 1 || sectionIndex > StructuralModelAnalysisBridge.GetSectionCount())
                    return false;

                StructuralSection section;
                if (!SectionStoreAccess.TryGetSection(sectionIndex, out section) || section == null)
                    return false;

                int materialIndex = section.Material;
                if (materialIndex < 1) return false;

                StructuralMaterial mat;
                if (!MaterialStoreAccess.TryGetMaterial(materialIndex, out mat) || mat == null)
                    return false;

                local = new MaterialStrengthInfo
                {
                    Index = materialIndex,
                    Name = mat.Name ?? string.Empty,
                    Fy = mat.YieldStress,
                    Fu = mat.UltimateStress > 0d ? mat.UltimateStress : mat.YieldStress * 1.5,
                    E = mat.YoungModulus,
                    IsSteel = mat.Kind == MaterialKind.Steel
                };
                return true;
            });
            material = local;
            return found;
        }

        /// <summary>
        /// The station is bounds-checked against ResultValue1 only. Each component is read through
        /// Safe, so a missing or smaller array yields 0 for that component instead of throwing.
        /// </summary>
        private static FrameForceInfo ReadForce(FrameAnalysisResultsCache cache,
                                                int frameIndex, int outputCaseIndex, int stationIndex)
        {
            if (cache == null || cache.ResultValue1 == null) return null;
            if (stationIndex < 0 || stationIndex >= cache.ResultValue1.GetLength(2)) return null;

            double distance = 0d;
            // The station distance comes from ResultL when it holds this frame and station,
            // otherwise it stays 0.
            if (cache.ResultL != null &&
                frameIndex < cache.ResultL.GetLength(0) &&
                stationIndex < cache.ResultL.GetLength(1))
                distance = cache.ResultL[frameIndex, stationIndex];

            return new FrameForceInfo
            {
                FrameIndex = frameIndex,
                OutputCaseIndex = outputCaseIndex,
                StationIndex = stationIndex,
                StationDistance = distance,
                AxialP = Safe(cache.ResultValue1, frameIndex, outputCaseIndex, stationIndex),
                ShearV2 = Safe(cache.ResultValue2, frameIndex, outputCaseIndex, stationIndex),
                MomentM3 = Safe(cache.ResultValue3, frameIndex, outputCaseIndex, stationIndex),
                ShearV3 = Safe(cache.ResultValue4, frameIndex, outputCaseIndex, stationIndex),
                MomentM2 = Safe(cache.ResultValue5, frameIndex, outputCaseIndex, stationIndex),
                TorsionT = Safe(cache.ResultValue6, frameIndex, outputCaseIndex, stationIndex)
            };
        }

        /// <summary>
        /// Returns 0 for a null array or any negative or out-of-range index, and otherwise the
        /// stored value.
        /// </summary>
        private static double Safe(double[,,] values, int frame, int outputCase, int station)
        {
            if (values == null) return 0d;
            if (frame < 0 || outputCase < 0 || station < 0) return 0d;
            if (frame >= values.GetLength(0) ||
                outputCase >= values.GetLength(1) ||
                station >= values.GetLength(2)) return 0d;
            return values[frame, outputCase, station];
        }

        // ------------------------------------------------------------------
        //  ANALYSIS
        // ------------------------------------------------------------------

        public bool IsAnalysisCurrent
        {
            get { return Invoke<bool>(() => IsAnalysisCurrentCore()); }
        }

        internal static bool IsAnalysisCurrentCore()
        {
            // Current means IfAnalysis is 1, a cache with ResultValue1 exists, and the results are
            // not stale.
            if (Myglobals.IfAnalysis != 1) return false;
            FrameAnalysisResultsCache cache = StructuralModelAnalysisBridge.FrameResults;
            return cache != null && cache.ResultValue1 != null && !AnalysisModel.TcResultsStale();
        }

        /// <summary>
        /// A concurrent call returns Busy at once instead of waiting. A call that gets past the
        /// guard reports progress at 0, 10, 20 and 100 percent and maps the solver outcome and the
        /// pre-analysis log to a status.
        /// </summary>
        public AnalysisRunResult RunAnalysis(IProgress<AnalysisProgressInfo> progress = null,
                                             CancellationToken cancellationToken = default)
        {
            Stopwatch sw = Stopwatch.StartNew();
            Action<int, string> report = (percent, stage) =>
            {
                // With no progress sink, report does nothing.
                if (progress == null) return;
                try
                {
                    progress.Report(new AnalysisProgressInfo { Percent = percent, Stage = stage });
                }
                catch
                {
                    // a failing progress callback must not break the run
                }
            };

            // Only the call that changes the flag from 0 to 1 goes on, and the outer finally
            // resets it on every path.
            if (Interlocked.CompareExchange(ref analysisRunning, 1, 0) != 0)
            {
                return new AnalysisRunResult
                {
                    Status = AnalysisRunStatus.Busy,
                    Message = "An analysis run is already in progress."
                };
            }

            try
            {
                report(0, "Checking model");
                // A cancellation seen here returns without entering Invoke.
                if (cancellationToken.IsCancellationRequested)
                    return Done(AnalysisRunStatus.Cancelled, "Cancelled before start.", sw);

                return Invoke(() =>
                {
                    // The checks run in this order: headless mode, results already current,
                    // missing project file.
                    if (Program.HeadlessAnalyze)
                        return Done(AnalysisRunStatus.Refused,
                            "The process runs in headless command-line analysis mode, where the analysis path exits the process when it ends. RunAnalysis is not available in that mode.",
                            sw);
                    // When modalMassDiffers is set, the run goes ahead even if the results are
                    // current.
                    if (IsAnalysisCurrentCore() && !modalMassDiffers)
                        return Done(AnalysisRunStatus.AlreadyCurrent, "Results are already current.", sw);
                    if (string.IsNullOrWhiteSpace(Myglobals.TheFileName))
                        return Done(AnalysisRunStatus.NoProjectFile,
                            "The model has no project file. Save it first (the UI analysis path saves before solving).",
                            sw);

                    // The model is unlocked before solving when the modal mass flag is set with
                    // results present, or when the results are stale.
                    if (modalMassDiffers && Myglobals.IfAnalysis == 1) mainForm.ApiUnlockModelForEdit();
                    if (AnalysisModel.TcResultsStale()) mainForm.ApiUnlockModelForEdit();

                    report(10, "Preparing (load transfer, connectivity, save)");
                    if (cancellationToken.IsCancellationRequested)
                        return Done(AnalysisRunStatus.Cancelled, "Cancelled before the solver started.", sw);

                    report(20, "Solving");
                    int outcome;
                    // The previous silent flag is saved and restored in finally, and
                    // modalMassDiffers is cleared even if the solver throws.
                    bool wasSilent = AnalysisModel.ApiSilentRun;
                    AnalysisModel.ApiSilentRun = true;
                    // The log's length and first line are recorded before solving, so only text
                    // written after this point is scanned for an abort.
                    long logStart = PrecheckLogLength();
                    string logHead = PrecheckLogHead();
                    try
                    {
                        outcome = mainForm.ApiRunAnalysis();
                    }
                    finally
                    {
                        AnalysisModel.ApiSilentRun = wasSilent;
                        modalMassDiffers = false;
                    }
                    report(100, "Done");

                    // An abort marker in the log takes priority over the outcome, so it gives
                    // Failed even when the solver returned 1.
                    string abortReason = PrecheckAbortSince(logStart, logHead);
                    if (abortReason != null)
                    {
                        mainForm.ApiUnlockModelForEdit();
                        return Done(AnalysisRunStatus.Failed,
                            "Analysis stopped by the pre-analysis check: " + abortReason, sw);
                    }
                    // Outcome 1 means Completed, 2 means Failed with no frame results, and any
                    // other value means Refused.
                    if (outcome == 1)
                        return Done(AnalysisRunStatus.Completed, "Analysis completed.", sw);
                    if (outcome == 2)
                        return Done(AnalysisRunStatus.Failed, "The solver ran but produced no frame results.", sw);
                    return Done(AnalysisRunStatus.Refused,
                        "Analysis did not run (no load case to analyse, free-version limit, or the save before analysis did not complete).",
                        sw);
                });
            }
            finally
            {
                Interlocked.Exchange(ref analysisRunning, 0);
            }
        }

        private static string PrecheckLogPath()
        {
            // The log has a fixed name in the user's temp directory.
            return Path.Combine(Path.GetTempPath(), "AMS_analysis_diag.txt");
        }

        private static long PrecheckLogLength()
        {
            // A missing file or an I/O error gives 0, which makes the later scan start at the
            // beginning.
            try
            {
                FileInfo info = new FileInfo(PrecheckLogPath());
                return info.Exists ? info.Length : 0L;
            }
            catch
            {
                return 0L;
            }
        }

        private static string PrecheckLogHead()
        {
            try
            {
                string path = PrecheckLogPath();
                if (!File.Exists(path)) return null;
                // FileShare.ReadWrite lets the file be read while another handle has it open for
                // writing. A missing file or any error returns null.
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    return new StreamReader(stream).ReadLine();
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the trimmed text after the first "PRECHECK_ABORT " found from start, up to the
        /// end of that line, or null. Example: "PRECHECK_ABORT  missing loads " followed by a
        /// newline gives "missing loads".
        /// </summary>
        private static string PrecheckAbortSince(long start, string head)
        {
            const string Marker = "PRECHECK_ABORT ";
            try
            {
                string path = PrecheckLogPath();
                if (!File.Exists(path)) return null;
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // the log was truncated or rewritten: scan it from the start
                    if (stream.Length < start || !string.Equals(PrecheckLogHead(), head, StringComparison.Ordinal))
                        start = 0L;
                    // Reading starts at the recorded length, so markers from earlier runs are
                    // skipped.
                    stream.Seek(start, SeekOrigin.Begin);
                    string text = new StreamReader(stream).ReadToEnd();

                    int markerPos = text.IndexOf(Marker, StringComparison.Ordinal);
                    if (markerPos < 0) return null;
                    int lineEnd = text.IndexOfAny(new char[] { '\r', '\n' }, markerPos);
                    int valueStart = markerPos + Marker.Length;
                    // When the marker sits on the last line with no line break, the rest of the
                    // text is taken.
                    return (lineEnd < 0
                        ? text.Substring(valueStart)
                        : text.Substring(valueStart, lineEnd - valueStart)).Trim();
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// ResultsCurrent is evaluated when the result is built, after any solving has happened.
        /// </summary>
        private static AnalysisRunResult Done(AnalysisRunStatus status, string message, Stopwatch sw)
        {
            return new AnalysisRunResult
            {
                Status = status,
                Message = message,
                ElapsedSeconds = sw.Elapsed.TotalSeconds,
                ResultsCurrent = IsAnalysisCurrentCore()
            };
        }

        public void InvalidateAnalysis()
        {
            InvalidateAnalysisForEdit();
        }

        internal void InvalidateAnalysisForEdit()
        {
            // Returns without doing anything while a RunAnalysis call holds the flag. Otherwise it
            // unlocks only when results exist or StructureIsBlocked is 1.
            if (Volatile.Read(ref analysisRunning) != 0) return;
            Invoke(new Action(() =>
            {
                if (Myglobals.IfAnalysis == 1 || Myglobals.StructureIsBlocked == 1)
                    mainForm.ApiUnlockModelForEdit();
            }));
        }
    }
}
