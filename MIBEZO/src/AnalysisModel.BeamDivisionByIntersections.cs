using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    // *******************************************
    // AnalysisModel
    // *******************************************
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Works frame by frame and writes one result per frame: the segment count into
        /// FrameintersectionsN[frame] and the segment lengths into FrameintersectionsL[frame,
        /// 1..n]. A frame that needs no division, or whose candidate cuts all fall away, gets a
        /// single segment of the full frame length.
        /// </summary>
        private void DivideBeamsByIntersections()
        {
            // Cut positions within this distance of each other or of a frame end count as the same
            // point. It is compared with lengths that have already been divided by TcProbeRatio.
            const double tol = 0.01;

            for (int frame = 1; frame <= StructuralModelAnalysisBridge.GetFrameCount(); frame++)
            {
                double rigidFactor = StructuralModelAnalysisBridge.GetFrameRigidzonefactor(frame);

                // Release flags are set only when the rigid-zone factor is not exactly 1. Any
                // release getter that returns something other than -1 marks its end. A flag is
                // never cleared here, so a value set earlier carries through to the next steps.
                if (rigidFactor != 1d)
                {
                    if (StructuralModelAnalysisBridge.GetFrameReleaseAxialI(frame) != -1d
                        || StructuralModelAnalysisBridge.GetFrameReleaseShear2I(frame) != -1d
                        || StructuralModelAnalysisBridge.GetFrameReleaseShear3I(frame) != -1d
                        || StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(frame) != -1d
                        || StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(frame) != -1d
                        || StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(frame) != -1d)
                    {
                        FrameElementreleaseI[frame] = 1;
                    }

                    if (StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(frame) != -1d
                        || StructuralModelAnalysisBridge.GetFrameReleaseShear2J(frame) != -1d
                        || StructuralModelAnalysisBridge.GetFrameReleaseShear3J(frame) != -1d
                        || StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(frame) != -1d
                        || StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(frame) != -1d
                        || StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(frame) != -1d)
                    {
                        FrameElementreleaseJ[frame] = 1;
                    }
                }

                // Offsets are divided by TcProbeRatio so they share a scale with GetFrameLength.
                // The rigid part is the offset times the factor: for example, offset 0.4 with
                // factor 0.5 gives a rigid zone of 0.2.
                double offsetI = StructuralModelAnalysisBridge.GetFrameEndOffsetI(frame) / TcProbeRatio;
                double offsetJ = StructuralModelAnalysisBridge.GetFrameEndOffsetJ(frame) / TcProbeRatio;
                double rigidI = offsetI * rigidFactor;
                double rigidJ = offsetJ * rigidFactor;
                // These locals are read after the update above, so they include any flag that was
                // already set.
                int releaseI = FrameElementreleaseI[frame];
                int releaseJ = FrameElementreleaseJ[frame];
                bool cutReleaseI = false;
                bool cutReleaseJ = false;

                if (rigidFactor == 0d)
                {
                    // A released end with an offset but no rigid zone gets its own segment; the release moves there.
                    if (releaseI == 1 && offsetI != 0d)
                    {
                        cutReleaseI = true;
                        FrameElementreleaseI[frame] = 0;
                    }

                    if (releaseJ == 1 && offsetJ != 0d)
                    {
                        cutReleaseJ = true;
                        FrameElementreleaseJ[frame] = 0;
                    }
                }

                // For an active rigid-link frame, rigid zones and release cuts are ignored, so
                // only the auto-mesh and meshing settings below can add cuts.
                if (RLActiveFrame(frame))
                {
                    rigidI = 0d;
                    rigidJ = 0d;
                    releaseI = 0;
                    releaseJ = 0;
                    cutReleaseI = false;
                    cutReleaseJ = false;
                }

                // Division is attempted only if auto-mesh is on or an end contributes a rigid or
                // release cut. Otherwise the frame stays whole.
                bool divide = StructuralModelAnalysisBridge.GetFrameAutoMesh(frame) == 1
                    || rigidI != 0d || rigidJ != 0d || cutReleaseI || cutReleaseJ;
                if (!divide)
                {
                    FrameintersectionsN[frame] = 1;
                    FrameintersectionsL[frame, 1] = StructuralModelAnalysisBridge.GetFrameLength(frame);
                    continue;
                }

                int jointIndex = StructuralModelAnalysisBridge.GetFrameFirstJoint(frame);
                // End coordinates are rounded to `rounding` digits before the intersection tests.
                // The other segment's joints in TryLineIntersectionDistance are not rounded.
                double xI = Math.Round(StructuralModelAnalysisBridge.GetX(jointIndex), rounding);
                double yI = Math.Round(StructuralModelAnalysisBridge.GetY(jointIndex), rounding);
                double zI = Math.Round(StructuralModelAnalysisBridge.GetZ(jointIndex), rounding);
                jointIndex = StructuralModelAnalysisBridge.GetFrameSecondJoint(frame);
                double xJ = Math.Round(StructuralModelAnalysisBridge.GetX(jointIndex), rounding);
                double yJ = Math.Round(StructuralModelAnalysisBridge.GetY(jointIndex), rounding);
                double zJ = Math.Round(StructuralModelAnalysisBridge.GetZ(jointIndex), rounding);

                double frameLength = StructuralModelAnalysisBridge.GetFrameLength(frame);
                // Cuts are stored from index 1 and index 0 stays 0 to stand for the frame start.
                // The array size PreCheckMaxCases bounds how many cuts fit.
                double[] partLengths = new double[PreCheckMaxCases];
                int count = 0;

                // Rigid zones and end releases
                if (rigidI != 0d)
                {
                    AddUniquePartLength(partLengths, ref count, rigidI, tol);
                    if (releaseI != 0)
                    {
                        AddUniquePartLength(partLengths, ref count, offsetI, tol);
                    }
                }

                if (cutReleaseI)
                {
                    AddUniquePartLength(partLengths, ref count, offsetI, tol);
                }

                if (rigidJ != 0d)
                {
                    if (releaseJ != 0)
                    {
                        AddUniquePartLength(partLengths, ref count, frameLength - offsetJ, tol);
                    }

                    AddUniquePartLength(partLengths, ref count, frameLength - rigidJ, tol);
                }

                if (cutReleaseJ)
                {
                    AddUniquePartLength(partLengths, ref count, frameLength - offsetJ, tol);
                }

                // Point loads
                if (StructuralModelAnalysisBridge.GetFrameMeshAtJoints(frame) == 1)
                {
                    for (int pattern = 0; pattern < Loads.Number; pattern++)
                    {
                        // Patterns are looked up one-based through EnsureLoadPattern(pattern + 1),
                        // but each load's pattern is compared against the zero-based loop value.
                        if (LoadsStoreAccess.EnsureLoadPattern(pattern + 1).Exists != 1)
                        {
                            continue;
                        }

                        for (int load = 1; load <= StructuralModelAnalysisBridge.GetFrameLoadPNumber(frame); load++)
                        {
                            if (StructuralModelAnalysisBridge.GetFrameLoadPPattern(frame, load) != pattern)
                            {
                                continue;
                            }

                            // The distance is read as a fraction of the length; 0 and 1 are the
                            // frame ends and need no cut.
                            double relative = StructuralModelAnalysisBridge.GetFrameLoadPDistance(frame, load);
                            if (relative == 0d || relative == 1d)
                            {
                                continue;
                            }

                            double position = relative * frameLength;
                            // Loads within tol of the J end, or whose position rounded to 3
                            // decimals is within tol of the start, are skipped.
                            if (Math.Abs(frameLength - position) <= tol || Math.Round(position, 3) <= tol)
                            {
                                continue;
                            }

                            if (rigidFactor != 0d && (rigidI != 0d || rigidJ != 0d))
                            {
                                double startZone = (!cutReleaseI && (releaseI == 0 || rigidI == 0d)) ? rigidI : offsetI;
                                double endZone = (!cutReleaseJ && (releaseJ == 0 || rigidJ == 0d)) ? rigidJ : offsetJ;
                                if (position < startZone + tol || position > frameLength - endZone - tol)
                                {
                                    continue;
                                }
                            }

                            // When rigid-link gaps are on, loads lying within a kept gap length of
                            // either end are also skipped.
                            if (RigidLinkMode && RLActiveFrame(frame) && RLGapOn())
                            {
                                double gapI = RLGapKeep(frame, 0);
                                double gapJ = RLGapKeep(frame, 1);
                                if ((gapI > 0d && position < gapI + tol) || (gapJ > 0d && position > frameLength - gapJ - tol))
                                {
                                    continue;
                                }
                            }

                            AddUniquePartLength(partLengths, ref count, position, tol);
                        }
                    }
                }

                // Crossing frames and shell edges
                if (StructuralModelAnalysisBridge.GetFrameMeshAtFrames(frame) == 1)
                {
                    for (int other = 1; other <= StructuralModelAnalysisBridge.GetFrameCount(); other++)
                    {
                        if (other == frame)
                        {
                            continue;
                        }

                        int startJoint = StructuralModelAnalysisBridge.GetFrameFirstJoint(other);
                        int endJoint = StructuralModelAnalysisBridge.GetFrameSecondJoint(other);
                        if (!TryLineIntersectionDistance(xI, yI, zI, xJ, yJ, zJ, startJoint, endJoint, out double position))
                        {
                            continue;
                        }

                        if (Math.Abs(frameLength - position) <= tol || Math.Round(position, 3) <= tol)
                        {
                            continue;
                        }

                        AddUniquePartLength(partLengths, ref count, position, tol);
                    }

                    // Each shell edge runs from one corner to the next, and the last corner wraps
                    // back to corner 1.
                    for (int shell = 1; shell <= StructuralModelAnalysisBridge.GetShellCount(); shell++)
                    {
                        int corners = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
                        for (int corner = 1; corner <= corners; corner++)
                        {
                            int startJoint = StructuralModelAnalysisBridge.GetShellJointNo(shell, corner);
                            int endJoint = StructuralModelAnalysisBridge.GetShellJointNo(shell, corner == corners ? 1 : corner + 1);
                            if (!TryLineIntersectionDistance(xI, yI, zI, xJ, yJ, zJ, startJoint, endJoint, out double position))
                            {
                                continue;
                            }

                            if (Math.Abs(frameLength - position) <= tol || Math.Round(position, 3) <= tol)
                            {
                                continue;
                            }

                            AddUniquePartLength(partLengths, ref count, position, tol);
                        }
                    }
                }

                // This is reached when division was requested but every candidate was filtered
                // out.
                if (count == 0)
                {
                    FrameintersectionsN[frame] = 1;
                    FrameintersectionsL[frame, 1] = StructuralModelAnalysisBridge.GetFrameLength(frame);
                    continue;
                }

                // Index 0 holds the frame start (length 0).
                List<int> order = Enumerable.Range(0, count + 1).OrderBy(x => partLengths[x]).ToList();
                double[] segments = new double[PreCheckMaxCases];
                int segmentCount = 0;
                double covered = 0d;
                // Each segment is the gap between neighbouring sorted cuts. For example, with
                // length 6 and cuts 0.2, 0.4, 5.6, 5.8 the gaps are 0.2, 0.2, 5.2 and 0.2.
                for (int p = 1; p <= count; p++)
                {
                    segmentCount++;
                    segments[segmentCount] = partLengths[order[p]] - partLengths[order[p - 1]];
                    covered += segments[segmentCount];
                }

                // The last segment runs from the largest cut to the J end, because covered equals
                // the largest cut. In the example this is 6 - 5.8 = 0.2, giving count + 1 = 5
                // segments.
                segmentCount++;
                segments[segmentCount] = StructuralModelAnalysisBridge.GetFrameLength(frame) - covered;
                FrameintersectionsN[frame] = segmentCount;
                for (int p = 1; p <= segmentCount; p++)
                {
                    FrameintersectionsL[frame, p] = segments[p];
                }
            }
        }

        /// <summary>
        /// Adds a position only if no stored entry at indices 1..count lies within tol of it, so
        /// the first value added in a cluster is the one kept. It writes in place and advances
        /// count through ref.
        /// </summary>
        private static void AddUniquePartLength(double[] partLengths, ref int count, double position, double tol)
        {
            for (int p = 1; p <= count; p++)
            {
                if (Math.Abs(partLengths[p] - position) <= tol)
                {
                    return;
                }
            }

            count++;
            partLengths[count] = position;
        }

        private bool TryLineIntersectionDistance(double xI, double yI, double zI, double xJ, double yJ, double zJ, int startJoint, int endJoint, out double distance)
        {
            distance = 0d;
            double xA = StructuralModelAnalysisBridge.GetX(startJoint);
            double yA = StructuralModelAnalysisBridge.GetY(startJoint);
            double zA = StructuralModelAnalysisBridge.GetZ(startJoint);
            double xB = StructuralModelAnalysisBridge.GetX(endJoint);
            double yB = StructuralModelAnalysisBridge.GetY(endJoint);
            double zB = StructuralModelAnalysisBridge.GetZ(endJoint);

            // The intersection result comes back through the static AmsDraw fields INTERSECTION,
            // Xdouble, Ydouble and Zdouble, so they must be read right after this call and before
            // any other call to it.
            AmsDraw.TwoLinesIntersection3D(2, xI, yI, zI, xJ, yJ, zJ, xA, yA, zA, xB, yB, zB);
            if (AmsDraw.INTERSECTION != 1)
            {
                return false;
            }

            distance = Math.Round(Math.Sqrt(Math.Pow(AmsDraw.Xdouble - xI, 2d) + Math.Pow(AmsDraw.Ydouble - yI, 2d) + Math.Pow(AmsDraw.Zdouble - zI, 2d)), rounding);
            return true;
        }

        /// <summary>
        /// Returns the number of station intervals for each part (indices 1..nParts), or null when
        /// the split does not apply. Rigid-zone parts get one interval each, and flexible parts
        /// share the target in proportion to their length.
        /// </summary>
        private int[] StationIntervalsMinN(int frame, int nParts, int firstElem, int? frameParts)
        {
            // Null for fewer than two parts, for stations type 0, for active rigid-link frames,
            // for a non-positive rigid factor, or when neither end offset is positive.
            if (nParts < 2 || StructuralModelAnalysisBridge.GetFrameStationsType(frame) == 0)
            {
                return null;
            }

            if (RigidLinkMode && RLActiveFrame(frame))
            {
                return null;
            }

            double rigidFactor = StructuralModelAnalysisBridge.GetFrameRigidzonefactor(frame);
            double offsetI = StructuralModelAnalysisBridge.GetFrameEndOffsetI(frame) / TcProbeRatio;
            double offsetJ = StructuralModelAnalysisBridge.GetFrameEndOffsetJ(frame) / TcProbeRatio;
            if (!(rigidFactor > 0d) || (!(offsetI > 0d) && !(offsetJ > 0d)))
            {
                return null;
            }

            double frameLength = StructuralModelAnalysisBridge.GetFrameLength(frame);
            // Arrays are indexed from 1 to match part numbers.
            double[] partLength = new double[nParts + 1];
            bool[] inRigidZone = new bool[nParts + 1];
            double position = 0d;
            double flexibleLength = 0d;
            int flexibleCount = 0;
            int rigidCount = 0;

            for (int part = 1; part <= nParts; part++)
            {
                // Only whether frameParts has a value matters here: with a value the element comes
                // from FrameParts, and without one elements are taken in sequence from firstElem.
                int element = frameParts.HasValue ? FrameParts[frame, part] : firstElem + part - 1;
                partLength[part] = FrameElement[element].Length;
                double start = position;
                double end = position + partLength[part];
                position = end;
                inRigidZone[part] = (offsetI > 0d && end <= offsetI + 1e-06)
                    || (offsetJ > 0d && start >= frameLength - offsetJ - 1e-06);
                if (inRigidZone[part])
                {
                    rigidCount++;
                }
                else
                {
                    flexibleCount++;
                    flexibleLength += partLength[part];
                }
            }

            // Null unless the frame has both rigid and flexible parts and some flexible length.
            if (rigidCount == 0 || flexibleCount == 0 || !(flexibleLength > 0d))
            {
                return null;
            }

            int minStations = StructuralModelAnalysisBridge.GetFrameMinNumberStationsV(frame);
            // The target is at least one interval per flexible part. For example, minStations 11
            // gives 10.
            int target = Math.Max(minStations - 1, flexibleCount);
            int[] intervals = new int[nParts + 1];
            int assigned = 0;

            for (int part = 1; part <= nParts; part++)
            {
                if (inRigidZone[part])
                {
                    intervals[part] = 1;
                }
                else
                {
                    // Each flexible part gets the floor of its share, but at least 1. For example,
                    // target 10 with flexible lengths 2 and 3 (total 5) gives 4 and 6. With three
                    // parts of length 1 it gives 3 each, for 9.
                    intervals[part] = Math.Max(1, (int)Math.Floor(target * partLength[part] / flexibleLength));
                    assigned += intervals[part];
                }
            }

            // Hand out the remaining intervals to the flexible parts with the longest spacing.
            while (assigned < target)
            {
                // The flexible part with the largest spacing wins, and on a tie the strict
                // comparison keeps the lowest part index. In the three-part example the first part
                // goes from 3 to 4. A flexible part always exists here, so best is set before use.
                int best = -1;
                double bestSpacing = -1d;
                for (int part = 1; part <= nParts; part++)
                {
                    if (inRigidZone[part])
                    {
                        continue;
                    }

                    double spacing = partLength[part] / intervals[part];
                    if (spacing > bestSpacing)
                    {
                        bestSpacing = spacing;
                        best = part;
                    }
                }

                intervals[best]++;
                assigned++;
            }

            return intervals;
        }

        /// <summary>
        /// Finds the largest station count that any frame's parts add up to, plus 2. It returns 0
        /// if the part or element arrays are not set.
        /// </summary>
        private int ComputeMaxAggregatedFrameStations()
        {
            int maxStations = 0;
            int frameCount = StructuralModelAnalysisBridge.GetFrameCount();
            if (FramePartsN == null || FrameParts == null || FrameElement == null)
            {
                return 0;
            }

            for (int frame = 1; frame <= frameCount; frame++)
            {
                int parts = FramePartsN[frame];
                if (parts < 1)
                {
                    continue;
                }

                // Starting at -1 and adding stations + 1 per part means n parts give the sum of
                // their stations plus n - 1. A frame whose parts are all skipped stays at -1 and
                // never raises the maximum.
                int total = -1;
                for (int part = 1; part <= parts; part++)
                {
                    int element = FrameParts[frame, part];
                    // Element numbers outside 1..FrameNumber, or with no element object, are
                    // skipped.
                    if (element < 1 || element > FrameNumber || FrameElement[element] == null)
                    {
                        continue;
                    }

                    int sections = FrameElement[element].AnalisesSecNumbers;
                    if (sections < 1)
                    {
                        sections = 1;
                    }

                    // ElementAnalisesSecNumbers is zero-based, so element e is read at e - 1, and
                    // it can only raise the count.
                    if (ElementAnalisesSecNumbers != null && element - 1 >= 0 && element - 1 < ElementAnalisesSecNumbers.Length
                        && ElementAnalisesSecNumbers[element - 1] > sections)
                    {
                        sections = ElementAnalisesSecNumbers[element - 1];
                    }

                    double offsetI;
                    double offsetJ;
                    try
                    {
                        // Offsets come from RLStnOff. If that call throws, the element's own
                        // offsets divided by TcProbeRatio are used instead.
                        offsetI = RLStnOff(element - 1, 0, FrameElement[element].EndOffsetI / TcProbeRatio);
                        offsetJ = RLStnOff(element - 1, 1, FrameElement[element].EndOffsetJ / TcProbeRatio);
                    }
                    catch
                    {
                        offsetI = FrameElement[element].EndOffsetI / TcProbeRatio;
                        offsetJ = FrameElement[element].EndOffsetJ / TcProbeRatio;
                    }

                    int faceI = 0;
                    int faceJ = 0;
                    try
                    {
                        // Face counts stay 0 if RLFace throws.
                        faceI = RLFace(element - 1, 0);
                        faceJ = RLFace(element - 1, 1);
                    }
                    catch
                    {
                    }

                    // There is one station per section, one more for each nonzero end offset, and
                    // the face counts are added. For example, 5 sections with only offsetI nonzero
                    // give 6 stations.
                    int stations = sections;
                    if (offsetI != 0d)
                    {
                        stations++;
                    }

                    stations += faceI + faceJ;
                    if (offsetJ != 0d)
                    {
                        stations++;
                    }

                    double clearLength = FrameElement[element].Length - offsetI - offsetJ;
                    // An element whose offsets use up its whole length counts as a single station.
                    if (clearLength <= 0d)
                    {
                        stations = 1;
                    }

                    total += stations + 1;
                }

                if (total > maxStations)
                {
                    maxStations = total;
                }
            }

            return maxStations + 2;
        }

        /// <summary>
        /// Finds the largest per-frame station count, sets Frame.AnalisesSecNumbers from it, and
        /// then reallocates every frame and element result array to that size. Any results already
        /// stored are dropped.
        /// </summary>
        private void BeamsVariableSet()
        {
            int maxStations = 0;

            for (int frame = 1; frame <= StructuralModelAnalysisBridge.GetFrameCount(); frame++)
            {
                int stations = 0;
                int parts = FramePartsN[frame];
                int stationsType = StructuralModelAnalysisBridge.GetFrameStationsType(frame);
                double maxSpacing = StructuralModelAnalysisBridge.GetFrameMaxStationSpacingV(frame);
                int minStations = StructuralModelAnalysisBridge.GetFrameMinNumberStationsV(frame);

                if (stationsType == 0)
                {
                    // Stations type 0 spaces stations by the maximum spacing: ceil(length /
                    // (spacing / TcProbeRatio)) + 1 per part. For example, length 5 and scaled
                    // spacing 1 give 6.
                    for (int part = 1; part <= parts; part++)
                    {
                        stations += (int)Math.Ceiling(FrameElement[FrameParts[frame, part]].Length / (maxSpacing / TcProbeRatio));
                        stations++;
                    }
                }
                else
                {
                    // Otherwise, more parts than minStations gives two stations per part. If not,
                    // minStations 7 over 2 parts gives 7/2 = 3 and then (3 + 1) * 2 = 8.
                    if (parts > minStations)
                    {
                        stations = 2 * parts;
                    }
                    else
                    {
                        stations = (int)Math.Ceiling((double)(minStations / parts));
                        stations = (stations + 1) * parts;
                    }

                    // When rigid end zones apply, the proportional intervals replace the estimate,
                    // with intervals + 1 stations per part.
                    int[] intervals = StationIntervalsMinN(frame, parts, 0, frame);
                    if (intervals != null)
                    {
                        stations = 0;
                        for (int part = 1; part <= parts; part++)
                        {
                            stations += intervals[part] + 1;
                        }
                    }

                    if (minStations > stations)
                    {
                        stations = minStations;
                    }
                }

                if (stations > maxStations)
                {
                    maxStations = stations;
                }
            }

            int aggregated = ComputeMaxAggregatedFrameStations();
            // The count is the frame maximum plus a margin of 4 in rigid-link mode or 2 otherwise,
            // but never less than the aggregated count.
            Frame.AnalisesSecNumbers = Math.Max(maxStations + (RigidLinkMode ? 4 : 2), aggregated);
            if (PushOver.Do == 1 && PushOver.SubdivideAtHinges != 0)
            {
                // Pushover analysis with hinge subdivision needs at least 8 slots above the frame
                // maximum.
                Frame.AnalisesSecNumbers = Math.Max(Frame.AnalisesSecNumbers, maxStations + 8);
            }

            // The case dimension covers the larger of the load case count and the mode count, plus
            // one slot.
            int cases = Globals.CasesNumberAll;
            if (Modals.ModesNumberAll > cases)
            {
                cases = Modals.ModesNumberAll;
            }

            cases++;

            int frameCount = StructuralModelAnalysisBridge.GetFrameCount();
            int sections = Frame.AnalisesSecNumbers;
            // The first and last dimensions are sized with +1 for one-based frame and section
            // indices. The bridge arrays are indexed by frame, and the arrays below by analysis
            // element (ElementNumberALL).
            StructuralModelAnalysisBridge.FrameResults.ResultL = new double[frameCount + 1, sections + 1];
            StructuralModelAnalysisBridge.FrameResults.ResultValue1 = new double[frameCount + 1, cases, sections + 1];
            StructuralModelAnalysisBridge.FrameResults.ResultValue2 = new double[frameCount + 1, cases, sections + 1];
            StructuralModelAnalysisBridge.FrameResults.ResultValue3 = new double[frameCount + 1, cases, sections + 1];
            StructuralModelAnalysisBridge.FrameResults.ResultValue4 = new double[frameCount + 1, cases, sections + 1];
            StructuralModelAnalysisBridge.FrameResults.ResultValue5 = new double[frameCount + 1, cases, sections + 1];
            StructuralModelAnalysisBridge.FrameResults.ResultValue6 = new double[frameCount + 1, cases, sections + 1];
            StructuralModelAnalysisBridge.FrameResults.ResultValue7 = new double[frameCount + 1, cases, sections + 1];
            StructuralModelAnalysisBridge.FrameResults.ResultValue8 = new double[frameCount + 1, cases, sections + 1];
            StructuralModelAnalysisBridge.FrameResults.ResultValue9 = new double[frameCount + 1, cases, sections + 1];
            StructuralModelAnalysisBridge.FrameResults.ResultValue7L = new double[frameCount + 1, cases, sections + 1];
            StructuralModelAnalysisBridge.FrameResults.ResultValue8L = new double[frameCount + 1, cases, sections + 1];
            StructuralModelAnalysisBridge.FrameResults.ResultValue9L = new double[frameCount + 1, cases, sections + 1];

            ResultValue1 = new double[ElementNumberALL + 1, cases, sections + 1];
            ResultValue2 = new double[ElementNumberALL + 1, cases, sections + 1];
            ResultValue3 = new double[ElementNumberALL + 1, cases, sections + 1];
            ResultValue4 = new double[ElementNumberALL + 1, cases, sections + 1];
            ResultValue5 = new double[ElementNumberALL + 1, cases, sections + 1];
            ResultValue6 = new double[ElementNumberALL + 1, cases, sections + 1];
            ResultValue7 = new double[ElementNumberALL + 1, cases, sections + 1];
            ResultValue8 = new double[ElementNumberALL + 1, cases, sections + 1];
            ResultValue9 = new double[ElementNumberALL + 1, cases, sections + 1];
            ResultValue7L = new double[ElementNumberALL + 1, cases, sections + 1];
            ResultValue8L = new double[ElementNumberALL + 1, cases, sections + 1];
            ResultValue9L = new double[ElementNumberALL + 1, cases, sections + 1];
            ResultValue7LR = new double[ElementNumberALL + 1, cases, sections + 1];
            ResultValue8LR = new double[ElementNumberALL + 1, cases, sections + 1];
            ResultValue9LR = new double[ElementNumberALL + 1, cases, sections + 1];
        }

        /// <summary>
        /// Gives each shell mesh joint a global joint number in JointMesh_G and JointMesh.InGlobal,
        /// either by reusing a model joint within a squared distance of 1e-6 or by appending a new
        /// joint. Only joints that existed before this call are candidates, so joints appended here
        /// are never matched again.
        /// </summary>
        private void AddShellMeshJoints()
        {
            var originalNumJoints = JointNumber;
            JointMeshStoreAccess.ClearInGlobal();
            JointMesh_G = new int[JointMesh.Number + 1];
            var tol = 1.0e-06;
            var cornerStore = BuildShellCornerStoreSet(originalNumJoints);
            for (int i = 1; i <= JointMesh.Number; i++)
            {
                double xMesh = JointMesh.XReal[i];
                double yMesh = JointMesh.YReal[i];
                double zMesh = JointMesh.ZReal[i];
                int bestJointIndex = 0;
                // The starting value is only a ceiling; the first candidate within tolerance
                // always takes over because bestJointIndex is 0.
                double bestDistanceSquared = tol;
                bool bestIsStoreCorner = false;

                for (int j = 1; j <= originalNumJoints; j++)
                {
                    double dxMesh = JointXReal[j] - xMesh;
                    double dyMesh = JointYReal[j] - yMesh;
                    double dzMesh = JointZReal[j] - zMesh;
                    double distanceSquared = dxMesh * dxMesh + dyMesh * dyMesh + dzMesh * dzMesh;
                    // Squared distances are compared, so 1e-6 corresponds to a distance of 0.001.
                    if (distanceSquared > tol)
                    {
                        continue;
                    }

                    bool candIsCorner = cornerStore.Contains(j);
                    // This captures whether the current best is a shell corner, before the
                    // candidate can replace it.
                    bool winIsCorner = bestJointIndex != 0 && bestIsStoreCorner;

                        // Distances within 1e-30 of each other count as a tie and go to the tie
                        // rule.
                        if (bestJointIndex == 0 || distanceSquared < bestDistanceSquared - 1.0e-30)
                        {
                            bestJointIndex = j;
                            bestDistanceSquared = distanceSquared;
                            bestIsStoreCorner = candIsCorner;
                        }
                        else if (distanceSquared > bestDistanceSquared + 1.0e-30)
                        {
                            /* strictly worse candidate, leave best as it is */
                            continue;
                        }
                        else
                        {
                            /* Equal distance: a shell corner joint wins over a non-corner joint;
                               otherwise the lower index wins. */
                            bool wasTieBetter = (candIsCorner && !winIsCorner) || (candIsCorner == winIsCorner && j < bestJointIndex);
                            if (wasTieBetter)
                            {
                                bestJointIndex = j;
                                bestDistanceSquared = distanceSquared;
                                bestIsStoreCorner = candIsCorner;
                            }
                        }
                }

                // The continue also skips the InGlobal assignment at the end of the loop.
                if (bestJointIndex == 0 && DROWcls.MeshJointUsedOnlyByFoundationShell(i))
                {
                    // Foundation shell mesh joint with no model partner: no global joint is created for it.
                    JointMesh_G[i] = 0;
                    if (JointMesh.InGlobal != null && i < JointMesh.InGlobal.Length)
                    {
                        JointMesh.InGlobal[i] = 0;
                    }
                    continue;
                }

                if (bestJointIndex > 0)
                {
                    JointMesh_G[i] = bestJointIndex;
                }
                else
                {
                    // A new joint takes the mesh coordinates and its own number as its order, with
                    // all six restraints free.
                    JointNumber += 1;
                    JointMesh_G[i] = JointNumber;
                    JointXReal[JointNumber] = JointMesh.XReal[i];
                    JointYReal[JointNumber] = JointMesh.YReal[i];
                    JointZReal[JointNumber] = JointMesh.ZReal[i];
                    JointOrder[JointNumber] = JointNumber;
                    JointFixX[JointNumber] = 0;
                    JointFixY[JointNumber] = 0;
                    JointFixZ[JointNumber] = 0;
                    JointFixRX[JointNumber] = 0;
                    JointFixRY[JointNumber] = 0;
                    JointFixRZ[JointNumber] = 0;
                }

                /* Keep InGlobal[] pointing at the same shared global joint. */
                JointMesh.InGlobal[i] = JointMesh_G[i];            
            }

            /* Hard-merge frame ends that resolve onto shell mesh joints, then finish the shell mesh restraints. */
            HardMergeFrameEndsOntoMeshMasters(TcAbsFloorN);
            // These steps run in this order only after every mesh joint has been mapped.
            ApplyShellMeshEdgeRestraints();
            NormalizeHorizontalShellMeshQuadOrders();
            PreAnalysisCheckShellDistortion();
            DiagLogWallBaseRestraintProvenance("after-edgeRestraint");
            RelaxShellDrillingRestraints();
        }

        /// <summary>
        /// Collects the model joint numbers used as shell corners that lie in 1..jointCap, so
        /// corners can win distance ties. The set is empty when FrameStaticLinearOnly is set, and
        /// ties then go only to the lower index.
        /// </summary>
        private HashSet<int> BuildShellCornerStoreSet(int jointCap)
        {
            var set = new HashSet<int>();
            if (FrameStaticLinearOnly)
            {
                return set;
            }

            int shellCount = StructuralModelAnalysisBridge.GetShellCount();
            for (int ai = 1; ai <= shellCount; ai++)
            {
                int n = StructuralModelAnalysisBridge.GetShellPointNumbers(ai);
                for (int k = 1; k <= n; k++)
                {
                    int j = StructuralModelAnalysisBridge.GetShellJointNo(ai, k);
                    if (j > 0 && j <= jointCap)
                    {
                        set.Add(j);
                    }
                }
            }

            return set;
        }
    }
}
