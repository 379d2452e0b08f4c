/*
 * Splits a slab shell into smaller shells along the beams that lie at its level. Beams at the
 * slab's height are first cut at every crossing with each other, and the pieces near the shell are
 * kept. Those pieces, together with the shell's own sides split where the pieces cross them, form
 * a graph of nodes and edges. Around each node the neighbours in sight are walked in
 * counterclockwise order to trace closed rings, which are filtered by area, by duplicate area and
 * centroid, and by an inside test. When more than one ring survives, the rings are either
 * collected into DivideCollectedRings or added as new shells through addshells; the AmsDraw
 * geometry helpers, reached through the LaTeXGenerator alias, return results in the shared static
 * fields INTERSECTION, Xdouble and Ydouble, which are read right after each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MIBEZO;
using MIBEZO.Core.Model;
using CsvHelper;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using LibTessDotNet.Dual;
using LaTeXGenerator = MIBEZO.AmsDraw;
using static MIBEZO.Slab;
using static MIBEZO.Myglobals;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;
using Tao.OpenGl;
using ETABSv1;
using CsvHelper.Configuration;

namespace MIBEZO
{
   public partial class AmsDraw
   {
       /// <summary>
       /// Works only when the shell's type is 1; any other shell type gets no further work. The
       /// model and DivideCollectedRings are touched only at the end, and only when at least two
       /// rings were found. Working arrays are 1-based, with slot 0 unused or reserved, and have
       /// fixed sizes: 99999 beam pieces, 9999 nodes, edges and polygons, 99 points per polygon and
       /// 99 crossings per beam.
       /// </summary>
       public static void DivideShellsByBeams01(int ioh, int hala)
        {
            Form mainForm = MainForm.TryGetMainForm();
            bool isSlab = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(ioh) == 1;
            if (isSlab)
            {
                int polygonCount = 0;
                // Two points closer than this in both X and Y count as the same node or crossing;
                // centroids are compared more loosely, at 0.01.
                double tolerance = 0.001;
                double x1 = 0.0;
                double y1 = 0.0;
                double x2 = 0.0;
                double y2 = 0.0;
                double x3 = 0.0;
                double y3 = 0.0;
                double x4 = 0.0;
                double y4 = 0.0;
                double x5 = 0.0;
                double y5 = 0.0;
                int currentNode = 0;
                int lastIndex = 0;
                int neighbourCount = 0;
                int ringCount = 0;
                // The slab's height comes from its first joint. A beam qualifies only if its first
                // joint's Z equals this value exactly, with no tolerance, and all later geometry
                // is done in plan, on X and Y only.
                double z = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(ioh, 1));
                int segmentCount = 0;
                // Beam pieces are kept in four parallel 1-based arrays; segmentCount is the last
                // slot used.
                double[] segStartX = new double[100000];
                double[] segStartY = new double[100000];
                double[] segEndX = new double[100000];
                double[] segEndY = new double[100000];
                List<int> beams = new List<int>();
                int frameCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
                for (int frame = 1; frame <= frameCount; frame++)
                {
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(frame) == 1)
                    {
                        // && binds before ||, so when hala is 1 the visible and selected flags are
                        // not checked at all and every frame of type 1 at this height is taken.
                        if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameVisible(frame) == 0 && MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSelected(frame) == 1 || hala == 1)
                        {
                            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(frame)) == z)
                            {
                                beams.Add(frame);
                            }
                        }
                    }
                }

                // Each beam is split at every point where it crosses another collected beam, so
                // the pieces meet end to end at crossings.
                for (int beamIndex = 0; beamIndex < beams.Count; beamIndex++)
                {
                    int beam = beams[beamIndex];
                    int joint = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(beam);
                    // Beam ends are rounded to Myglobals.rounding places, so crossing distances
                    // and the ends of the pieces built from them share that rounding.
                    double startX = global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(joint), Myglobals.rounding);
                    double startY = global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(joint), Myglobals.rounding);
                    joint = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(beam);
                    double endX = global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(joint), Myglobals.rounding);
                    double endY = global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(joint), Myglobals.rounding);
                    double[] partLength = new double[100];
                    int cutCount = 0;
                    double[] cutX = new double[100];
                    double[] cutY = new double[100];
                    // Every other collected beam is tested, so a crossing between two beams is
                    // found once from each side and both beams are split there.
                    for (int otherIndex = 0; otherIndex < beams.Count; otherIndex++)
                    {
                        int otherBeam = beams[otherIndex];
                        if (otherBeam == beam)
                        {
                            continue;
                        }
                        joint = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(otherBeam);
                        x3 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(joint);
                        y3 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(joint);
                        joint = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(otherBeam);
                        x4 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(joint);
                        y4 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(joint);
                        // Mode 4 is passed as the helper's first argument; when INTERSECTION comes
                        // back as 1, the crossing point is read from Xdouble and Ydouble before
                        // any other helper call.
                        LaTeXGenerator.TwoLinesIntersection2DTrim(4, startX, startY, endX, endY, x3, y3, x4, y4);
                        if (LaTeXGenerator.INTERSECTION == 1)
                        {
                            // Crossings on one beam are told apart by their rounded distance from
                            // its start. When three beams meet at one point, the second beam found
                            // there gives the same distance and is dropped, so the beam is cut
                            // only once at that point.
                            double length = global::System.Math.Round(global::System.Math.Sqrt(global::System.Math.Pow(LaTeXGenerator.Xdouble - startX, 2.0) + global::System.Math.Pow(LaTeXGenerator.Ydouble - startY, 2.0)), Myglobals.rounding);
                            bool known = false;
                            for (int cut = 1; cut <= cutCount; cut++)
                            {
                                if (global::System.Math.Abs(partLength[cut] - length) <= 0.001)
                                {
                                    known = true;
                                    break;
                                }
                            }
                            if (known)
                            {
                                continue;
                            }
                            cutCount++;
                            partLength[cutCount] = length;
                            cutX[cutCount] = global::System.Math.Round(LaTeXGenerator.Xdouble, Myglobals.rounding);
                            cutY[cutCount] = global::System.Math.Round(LaTeXGenerator.Ydouble, Myglobals.rounding);
                        }
                    }
                    // A beam that crosses no other beam stays as one piece from its start to its
                    // end.
                    if (cutCount == 0)
                    {
                        segmentCount++;
                        segStartX[segmentCount] = startX;
                        segStartY[segmentCount] = startY;
                        segEndX[segmentCount] = endX;
                        segEndY[segmentCount] = endY;
                    }
                    else
                    {
                        // Slot 0 of partLength is 0, so index 0 sorts first. OrderBy is stable, so
                        // index 0 stays first even when a crossing also lies at distance 0, and
                        // the loop below reads cutOrder from 1. Example: cuts at distances 4, 1
                        // and 2.5 (indices 1, 2, 3) give cutOrder 0, 2, 3, 1 and pieces
                        // start→cut2, cut2→cut3, cut3→cut1 and cut1→end.
                        int[] cutIndices = new int[cutCount + 1];
                        for (int cut = 1; cut <= cutCount; cut++)
                        {
                            cutIndices[cut] = cut;
                        }
                        List<int> cutOrder = (from x in cutIndices
                                              orderby partLength[x]
                                              select x).ToList<int>();
                        // x1 and y1 carry the end of the previous piece, so each new piece starts
                        // where the last one stopped. The final piece runs from the farthest cut
                        // to the beam's end.
                        x1 = startX;
                        y1 = startY;
                        for (int cut = 1; cut <= cutCount; cut++)
                        {
                            int ordered = cutOrder[cut];
                            x2 = cutX[ordered];
                            y2 = cutY[ordered];
                            segmentCount++;
                            segStartX[segmentCount] = x1;
                            segStartY[segmentCount] = y1;
                            segEndX[segmentCount] = x2;
                            segEndY[segmentCount] = y2;
                            x1 = x2;
                            y1 = y2;
                        }
                        segmentCount++;
                        segStartX[segmentCount] = x1;
                        segStartY[segmentCount] = y1;
                        segEndX[segmentCount] = endX;
                        segEndY[segmentCount] = endY;
                    }
                }

                // Only pieces near the shell are kept. A piece is dropped when both its ends lie
                // outside the range of the four envelope points, either beyond all four X values
                // on one side or beyond all four Y values on one side. Example: for envelope X
                // values from 0 to 10, a piece from (12, 3) to (15, 3) has both ends past every
                // envelope X and is dropped, while a piece from (8, 3) to (15, 3) is kept. Both
                // the ends and the envelope values are rounded to 3 places before the comparison.
                List<int> candidates = new List<int>();
                for (int segment = 1; segment <= segmentCount; segment++)
                {
                    x1 = global::System.Math.Round(segStartX[segment], 3);
                    y1 = global::System.Math.Round(segStartY[segment], 3);
                    x2 = global::System.Math.Round(segEndX[segment], 3);
                    y2 = global::System.Math.Round(segEndY[segment], 3);
                    bool startOutside = (x1 > global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(ioh, 1), 3) & x1 > global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(ioh, 2), 3) & x1 > global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(ioh, 3), 3) & x1 > global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(ioh, 4), 3))
                        || (x1 < global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(ioh, 1), 3) & x1 < global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(ioh, 2), 3) & x1 < global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(ioh, 3), 3) & x1 < global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(ioh, 4), 3))
                        || (y1 > global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(ioh, 1), 3) & y1 > global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(ioh, 2), 3) & y1 > global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(ioh, 3), 3) & y1 > global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(ioh, 4), 3))
                        || (y1 < global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(ioh, 1), 3) & y1 < global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(ioh, 2), 3) & y1 < global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(ioh, 3), 3) & y1 < global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(ioh, 4), 3));
                    bool endOutside = (x2 > global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(ioh, 1), 3) & x2 > global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(ioh, 2), 3) & x2 > global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(ioh, 3), 3) & x2 > global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(ioh, 4), 3))
                        || (x2 < global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(ioh, 1), 3) & x2 < global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(ioh, 2), 3) & x2 < global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(ioh, 3), 3) & x2 < global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoX(ioh, 4), 3))
                        || (y2 > global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(ioh, 1), 3) & y2 > global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(ioh, 2), 3) & y2 > global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(ioh, 3), 3) & y2 > global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(ioh, 4), 3))
                        || (y2 < global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(ioh, 1), 3) & y2 < global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(ioh, 2), 3) & y2 < global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(ioh, 3), 3) & y2 < global::System.Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellEnvelpoY(ioh, 4), 3));
                    if (!startOutside || !endOutside)
                    {
                        candidates.Add(segment);
                    }
                }

                // Graph storage: nodes and edges are 1-based, and polygon slot 0 holds the shell's
                // own outline while slots 1..polygonCount hold the rings found. Each polygon
                // stores its ring with the first point repeated at the end, so polygonPointCounts
                // includes that closing point.
                int nodeCount = 0;
                int edgeCount = 0;
                double[] nodeX = new double[10000];
                double[] nodeY = new double[10000];
                double[] edgeX1 = new double[10000];
                double[] edgeY1 = new double[10000];
                double[] edgeX2 = new double[10000];
                double[] edgeY2 = new double[10000];
                int[] edgeStartNode = new int[10000];
                int[] edgeEndNode = new int[10000];
                int[] polygonPointCounts = new int[10000];
                double[,] polygonX = new double[10000, 100];
                double[,] polygonY = new double[10000, 100];
                double[] polygonArea = new double[10000];
                double[] polygonCenterX = new double[10000];
                double[] polygonCenterY = new double[10000];
                // A dummy entry at index 0 puts the shell's corners at 1..shellPointCount,
                // matching the 1-based count passed with these lists to CheckIfPointInAria2D and
                // IsSegmentInsidePolygon2D. The outline is not closed by repeating its first
                // corner.
                List<double> outlineX = new List<double>();
                List<double> outlineY = new List<double>();
                outlineX.Add(0.0);
                outlineY.Add(0.0);
                int shellPointCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(ioh);
                polygonPointCounts[0] = shellPointCount + 1;
                // Each side of the shell, from one corner to the next and from the last corner
                // back to the first, is cut wherever kept beam pieces cross it. The parts of the
                // side become edges, and the start of each part becomes a node.
                for (int corner = 1; corner <= shellPointCount; corner++)
                {
                    int joint1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(ioh, corner);
                    int joint2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(ioh, corner + 1);
                    if (corner == shellPointCount)
                    {
                        joint2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(ioh, 1);
                    }
                    x1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(joint1);
                    y1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(joint1);
                    x2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(joint2);
                    y2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(joint2);
                    polygonX[0, corner] = x1;
                    polygonY[0, corner] = y1;
                    // Entry 0 is the side's start at distance 0. Further entries are crossings
                    // along the side, stored with their distance from the start so they can be put
                    // in order.
                    List<int> pointOrder = new List<int>();
                    List<double> pointX = new List<double>();
                    List<double> pointY = new List<double>();
                    List<double> pointDistance = new List<double>();
                    int lastPoint = 0;
                    pointOrder.Add(lastPoint);
                    pointX.Add(x1);
                    pointY.Add(y1);
                    pointDistance.Add(0.0);
                    for (int candidate = 0; candidate < candidates.Count; candidate++)
                    {
                        x3 = segStartX[candidates[candidate]];
                        y3 = segStartY[candidates[candidate]];
                        x4 = segEndX[candidates[candidate]];
                        y4 = segEndY[candidates[candidate]];
                        LaTeXGenerator.TwoLinesIntersection2DTrim(4, x1, y1, x2, y2, x3, y3, x4, y4);
                        if (LaTeXGenerator.INTERSECTION == 1)
                        {
                            // A beam piece with both ends on this side runs along it and adds no
                            // cut point.
                            int startOnEdge = LaTeXGenerator.CheckIfPointOnLine2D(x3, y3, x1, y1, x2, y2, 1);
                            int endOnEdge = LaTeXGenerator.CheckIfPointOnLine2D(x4, y4, x1, y1, x2, y2, 1);
                            if (startOnEdge == 1 && endOnEdge == 1)
                            {
                                continue;
                            }
                            // A point within tolerance of one already listed is added only once,
                            // for example where two beam pieces meet on the side.
                            bool known = false;
                            for (int point = 0; point <= lastPoint; point++)
                            {
                                if (global::System.Math.Abs(pointX[point] - LaTeXGenerator.Xdouble) <= tolerance && global::System.Math.Abs(pointY[point] - LaTeXGenerator.Ydouble) <= tolerance)
                                {
                                    known = true;
                                    break;
                                }
                            }
                            if (known)
                            {
                                continue;
                            }
                            lastPoint++;
                            pointOrder.Add(lastPoint);
                            pointX.Add(LaTeXGenerator.Xdouble);
                            pointY.Add(LaTeXGenerator.Ydouble);
                            pointDistance.Add(LaTeXGenerator.Length2D(x1, y1, LaTeXGenerator.Xdouble, LaTeXGenerator.Ydouble));
                        }
                    }
                    // The side's far corner ends the list unless a crossing already lies within
                    // tolerance of it. In that case the last part ends at that crossing.
                    bool endKnown = false;
                    for (int point = 0; point <= lastPoint; point++)
                    {
                        if (global::System.Math.Abs(pointX[point] - x2) <= tolerance && global::System.Math.Abs(pointY[point] - y2) <= tolerance)
                        {
                            endKnown = true;
                            break;
                        }
                    }
                    if (!endKnown)
                    {
                        lastPoint++;
                        pointOrder.Add(lastPoint);
                        pointX.Add(x2);
                        pointY.Add(y2);
                        pointDistance.Add(LaTeXGenerator.Length2D(x1, y1, x2, y2));
                    }
                    // The stable sort by distance keeps the start (entry 0, distance 0) first.
                    // Example: a side from (0,0) to (10,0) crossed at x=7 and then x=3 holds
                    // entries 0, 7, 3, 10, which sort to 0, 3, 7, 10 and give edges 0→3, 3→7 and
                    // 7→10.
                    pointOrder = (from x in pointOrder
                                  orderby pointDistance[x]
                                  select x).ToList<int>();
                    for (int point = 0; point < lastPoint; point++)
                    {
                        int fromPoint = pointOrder[point];
                        int toPoint = pointOrder[point + 1];
                        edgeCount++;
                        edgeX1[edgeCount] = pointX[fromPoint];
                        edgeY1[edgeCount] = pointY[fromPoint];
                        edgeX2[edgeCount] = pointX[toPoint];
                        edgeY2[edgeCount] = pointY[toPoint];
                        // Only the start of each part is added as a node. The side's far corner
                        // becomes a node as the start of the next side, so each corner is added
                        // once.
                        nodeCount++;
                        nodeX[nodeCount] = pointX[fromPoint];
                        nodeY[nodeCount] = pointY[fromPoint];
                    }
                    // The outline takes each side's start corner in the same order as polygonX[0].
                    outlineX.Add(x1);
                    outlineY.Add(y1);
                }
                // Slot 0 is closed by repeating corner 1 and is given the shell's own area and
                // centre. A traced ring that matches the whole shell is therefore caught by the
                // duplicate check further down.
                polygonX[0, shellPointCount + 1] = polygonX[0, 1];
                polygonY[0, shellPointCount + 1] = polygonY[0, 1];
                polygonArea[0] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellArea(ioh);
                polygonCenterX[0] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCenterX(ioh);
                polygonCenterY[0] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCenterY(ioh);

                // Each kept beam piece becomes an edge only when both its ends are nodes. An end
                // either matches a node already found, or passes the inside test against the
                // outline and is added as a new node. Nodes added here are matched by later pieces
                // too, so pieces meeting at an interior crossing share one node.
                for (int candidate = 0; candidate < candidates.Count; candidate++)
                {
                    int startFound = 0;
                    int endFound = 0;
                    x1 = segStartX[candidates[candidate]];
                    y1 = segStartY[candidates[candidate]];
                    x2 = segEndX[candidates[candidate]];
                    y2 = segEndY[candidates[candidate]];
                    for (int node = 1; node <= nodeCount; node++)
                    {
                        if (global::System.Math.Abs(nodeX[node] - x1) <= tolerance && global::System.Math.Abs(nodeY[node] - y1) <= tolerance)
                        {
                            startFound = 1;
                        }
                        if (global::System.Math.Abs(nodeX[node] - x2) <= tolerance && global::System.Math.Abs(nodeY[node] - y2) <= tolerance)
                        {
                            endFound = 1;
                        }
                        if (startFound == 1 & endFound == 1)
                        {
                            break;
                        }
                    }
                    if (startFound == 0)
                    {
                        LaTeXGenerator.CheckIfPointInAria2D(x1, y1, shellPointCount, outlineX, outlineY, 3);
                        if (LaTeXGenerator.INTERSECTION == 1)
                        {
                            startFound = 1;
                            nodeCount++;
                            nodeX[nodeCount] = x1;
                            nodeY[nodeCount] = y1;
                        }
                    }
                    if (endFound == 0)
                    {
                        LaTeXGenerator.CheckIfPointInAria2D(x2, y2, shellPointCount, outlineX, outlineY, 3);
                        if (LaTeXGenerator.INTERSECTION == 1)
                        {
                            endFound = 1;
                            nodeCount++;
                            nodeX[nodeCount] = x2;
                            nodeY[nodeCount] = y2;
                        }
                    }
                    if (startFound == 1 & endFound == 1)
                    {
                        edgeCount++;
                        // The edge keeps the piece's own coordinates, so its ends may differ from
                        // the matched nodes by up to the tolerance.
                        edgeX1[edgeCount] = segStartX[candidates[candidate]];
                        edgeY1[edgeCount] = segStartY[candidates[candidate]];
                        edgeX2[edgeCount] = segEndX[candidates[candidate]];
                        edgeY2[edgeCount] = segEndY[candidates[candidate]];
                    }
                }

                // Links each node to the edges that start or end at it. The ring walk below reads
                // only these lists when it asks whether two nodes are joined by an edge.
                int[] nodeEdgeCounts = new int[nodeCount + 1];
                int[,] nodeEdges = new int[nodeCount + 1, 50];
                for (int node = 1; node <= nodeCount; node++)
                {
                    x2 = nodeX[node];
                    y2 = nodeY[node];
                    for (int edge = 1; edge <= edgeCount; edge++)
                    {
                        x3 = edgeX1[edge];
                        y3 = edgeY1[edge];
                        x4 = edgeX2[edge];
                        y4 = edgeY2[edge];
                        // Edge ends are matched to nodes within the tolerance, as the nodes were
                        // found. Crossings on the slab edges and its corners are not rounded,
                        // while beam ends are. nodeEdges holds at most 49 edges per node.
                        if (global::System.Math.Abs(x2 - x3) <= tolerance & global::System.Math.Abs(y2 - y3) <= tolerance)
                        {
                            edgeStartNode[edge] = node;
                            nodeEdgeCounts[node]++;
                            nodeEdges[node, nodeEdgeCounts[node]] = edge;
                        }
                        if (global::System.Math.Abs(x2 - x4) <= tolerance & global::System.Math.Abs(y2 - y4) <= tolerance)
                        {
                            edgeEndNode[edge] = node;
                            nodeEdgeCounts[node]++;
                            nodeEdges[node, nodeEdgeCounts[node]] = edge;
                        }
                    }
                }

                // ringX and ringY are reused for every ring. neighbours holds the current origin's
                // neighbour nodes, and rotated is scratch space, first for the angle sort and then
                // for the walk order.
                double[] ringX = new double[nodeCount + 2];
                double[] ringY = new double[nodeCount + 2];
                int[] neighbours = new int[nodeCount + 1];
                int[] rotated = new int[nodeCount + 1];
                // Each node in turn is the origin of a search for rings that pass through it. A
                // neighbour is any other node reachable by a straight line that passes the inside
                // test and crosses no edge.
                for (int node = 1; node <= nodeCount; node++)
                {
                    int closed = 0;
                    x1 = nodeX[node];
                    y1 = nodeY[node];
                    ringCount = 1;
                    ringX[ringCount] = x1;
                    ringY[ringCount] = y1;
                    neighbourCount = 0;
                    for (int other = 1; other <= nodeCount; other++)
                    {
                        if (other == node)
                        {
                            continue;
                        }
                        x2 = nodeX[other];
                        y2 = nodeY[other];
                        // A node is a neighbour only if the straight line from the origin to it
                        // passes IsSegmentInsidePolygon2D against the outline.
                        if (!LaTeXGenerator.IsSegmentInsidePolygon2D(x1, y1, x2, y2, shellPointCount, outlineX, outlineY))
                        {
                            continue;
                        }
                        // The edge scan ends at whichever case comes first in edge order. An edge
                        // whose two ends are the origin and this node means the line is that edge
                        // itself, and the node is accepted. Any other edge the line crosses, by
                        // the mode 4 trim test, blocks the node.
                        bool blocked = false;
                        for (int edge = 1; edge <= edgeCount; edge++)
                        {
                            x3 = edgeX1[edge];
                            y3 = edgeY1[edge];
                            x4 = edgeX2[edge];
                            y4 = edgeY2[edge];
                            int startShared = 0;
                            int endShared = 0;
                            if ((global::System.Math.Abs(x1 - x3) <= tolerance && global::System.Math.Abs(y1 - y3) <= tolerance) || (global::System.Math.Abs(x1 - x4) <= tolerance && global::System.Math.Abs(y1 - y4) <= tolerance))
                            {
                                startShared = 1;
                            }
                            if ((global::System.Math.Abs(x2 - x3) <= tolerance && global::System.Math.Abs(y2 - y3) <= tolerance) || (global::System.Math.Abs(x2 - x4) <= tolerance && global::System.Math.Abs(y2 - y4) <= tolerance))
                            {
                                endShared = 1;
                            }
                            if (startShared == 1 & endShared == 1)
                            {
                                break;
                            }
                            LaTeXGenerator.TwoLinesIntersection2DTrim(4, x1, y1, x2, y2, x3, y3, x4, y4);
                            if (LaTeXGenerator.INTERSECTION == 1)
                            {
                                blocked = true;
                                break;
                            }
                        }
                        if (blocked)
                        {
                            continue;
                        }
                        neighbourCount++;
                        neighbours[neighbourCount] = other;
                    }

                    // Neighbours are sorted by direction from the origin. Atan2 gives values from
                    // -π to π, and 2π is added to values at or below 0, so directions run
                    // counterclockwise over (0, 2π] and due east (0) becomes 2π and sorts last.
                    // Example: neighbours east, north and south of the origin get 2π, π/2 and
                    // 3π/2, so the order is north, south, east.
                    currentNode = node;
                    double[] angles = new double[neighbourCount + 1];
                    for (int i = 1; i <= neighbourCount; i++)
                    {
                        angles[i] = global::System.Math.Atan2(nodeY[neighbours[i]] - nodeY[currentNode], nodeX[neighbours[i]] - nodeX[currentNode]);
                        if (angles[i] <= 0.0)
                        {
                            angles[i] = 6.283185307179586 + angles[i];
                        }
                    }
                    // angleIndices holds the neighbour slots 1..neighbourCount for the sort. The
                    // sorted order is written to rotated and copied back, which leaves neighbours
                    // in angle order.
                    int[] angleIndices = new int[neighbourCount];
                    for (int i = 0; i < neighbourCount; i++)
                    {
                        angleIndices[i] = i + 1;
                    }
                    List<int> angleOrder = (from x in angleIndices
                                            orderby angles[x]
                                            select x).ToList<int>();
                    for (int i = 1; i <= neighbourCount; i++)
                    {
                        rotated[i] = neighbours[angleOrder[i - 1]];
                    }
                    for (int i = 1; i <= neighbourCount; i++)
                    {
                        neighbours[i] = rotated[i];
                    }

                    // used marks the neighbours already taken as a ring's first step, so each
                    // attempt starts from a different one. There are at most neighbourCount
                    // attempts, each tracing at most one ring.
                    int[] used = new int[neighbourCount + 1];
                    for (int attempt = 1; attempt <= neighbourCount; attempt++)
                    {
                        ringCount = 1;
                        ringX[ringCount] = nodeX[node];
                        ringY[ringCount] = nodeY[node];
                        int started = 0;
                        // The first step goes to the lowest-angle unused neighbour that is joined
                        // to the origin by one of the origin's own edges. Neighbours that are only
                        // in sight, with no edge to the origin, are passed over and stay unused.
                        for (int first = 1; first <= neighbourCount; first++)
                        {
                            if (used[first] == 0)
                            {
                                x2 = nodeX[neighbours[first]];
                                y2 = nodeY[neighbours[first]];
                                for (int k = 1; k <= nodeEdgeCounts[node]; k++)
                                {
                                    int edge = nodeEdges[node, k];
                                    x3 = edgeX1[edge];
                                    y3 = edgeY1[edge];
                                    x4 = edgeX2[edge];
                                    y4 = edgeY2[edge];
                                    int startShared = 0;
                                    int endShared = 0;
                                    if ((global::System.Math.Abs(x1 - x3) <= tolerance && global::System.Math.Abs(y1 - y3) <= tolerance) || (global::System.Math.Abs(x1 - x4) <= tolerance && global::System.Math.Abs(y1 - y4) <= tolerance))
                                    {
                                        startShared = 1;
                                    }
                                    if ((global::System.Math.Abs(x2 - x3) <= tolerance && global::System.Math.Abs(y2 - y3) <= tolerance) || (global::System.Math.Abs(x2 - x4) <= tolerance && global::System.Math.Abs(y2 - y4) <= tolerance))
                                    {
                                        endShared = 1;
                                    }
                                    if (startShared == 1 & endShared == 1)
                                    {
                                        used[first] = 1;
                                        // rotated is filled with the neighbours after the first
                                        // step, in angle order, then wraps around to those before
                                        // it and ends with the first step itself; lastIndex points
                                        // at that last slot. Example: four neighbours with first =
                                        // 2 give rotated = n3, n4, n1, n2 and lastIndex = 4, so
                                        // the walk starts from n2 and tries n3 next.
                                        lastIndex = neighbourCount;
                                        int count = 0;
                                        for (int n = 1; n <= neighbourCount; n++)
                                        {
                                            if (n > first)
                                            {
                                                count++;
                                                rotated[count] = neighbours[n];
                                            }
                                        }
                                        int afterFirst = count;
                                        for (int n = 1; n <= neighbourCount - afterFirst; n++)
                                        {
                                            count++;
                                            rotated[count] = neighbours[n];
                                        }
                                        ringCount++;
                                        ringX[ringCount] = x2;
                                        ringY[ringCount] = y2;
                                        started = 1;
                                        break;
                                    }
                                }
                                if (started == 1)
                                {
                                    break;
                                }
                            }
                        }

                        if (started != 0)
                        {
                            closed = 0;
                            // The walk goes through rotated in order. Each next neighbour must
                            // share an edge with the node reached last, or the walk stops without
                            // closing. The ring is thus the origin followed by consecutive
                            // neighbours in angle order, each joined to the one before it by an
                            // edge.
                            for (int step = 1; step <= neighbourCount; step++)
                            {
                                x2 = nodeX[rotated[step]];
                                y2 = nodeY[rotated[step]];
                                bool linked = false;
                                for (int k = 1; k <= nodeEdgeCounts[rotated[lastIndex]]; k++)
                                {
                                    int edge = nodeEdges[rotated[lastIndex], k];
                                    x3 = edgeX1[edge];
                                    y3 = edgeY1[edge];
                                    x4 = edgeX2[edge];
                                    y4 = edgeY2[edge];
                                    // x5 and y5 are the node reached last; its own edge list is
                                    // searched for an edge that also ends at the next neighbour.
                                    x5 = nodeX[rotated[lastIndex]];
                                    y5 = nodeY[rotated[lastIndex]];
                                    int lastShared = 0;
                                    int nextShared = 0;
                                    if ((global::System.Math.Abs(x5 - x3) <= tolerance && global::System.Math.Abs(y5 - y3) <= tolerance) || (global::System.Math.Abs(x5 - x4) <= tolerance && global::System.Math.Abs(y5 - y4) <= tolerance))
                                    {
                                        lastShared = 1;
                                    }
                                    if ((global::System.Math.Abs(x2 - x3) <= tolerance && global::System.Math.Abs(y2 - y3) <= tolerance) || (global::System.Math.Abs(x2 - x4) <= tolerance && global::System.Math.Abs(y2 - y4) <= tolerance))
                                    {
                                        nextShared = 1;
                                    }
                                    if (lastShared == 1 & nextShared == 1)
                                    {
                                        // Before moving on, the origin's edges are checked. An
                                        // edge from the origin to this neighbour closes the ring:
                                        // the neighbour and then the origin are appended, so the
                                        // ring ends where it began.
                                        for (int back = 1; back <= nodeEdgeCounts[node]; back++)
                                        {
                                            int backEdge = nodeEdges[node, back];
                                            x3 = edgeX1[backEdge];
                                            y3 = edgeY1[backEdge];
                                            x4 = edgeX2[backEdge];
                                            y4 = edgeY2[backEdge];
                                            int originShared = 0;
                                            int pointShared = 0;
                                            if ((global::System.Math.Abs(x1 - x3) <= tolerance && global::System.Math.Abs(y1 - y3) <= tolerance) || (global::System.Math.Abs(x1 - x4) <= tolerance && global::System.Math.Abs(y1 - y4) <= tolerance))
                                            {
                                                originShared = 1;
                                            }
                                            if ((global::System.Math.Abs(x2 - x3) <= tolerance && global::System.Math.Abs(y2 - y3) <= tolerance) || (global::System.Math.Abs(x2 - x4) <= tolerance && global::System.Math.Abs(y2 - y4) <= tolerance))
                                            {
                                                pointShared = 1;
                                            }
                                            if (originShared == 1 & pointShared == 1)
                                            {
                                                ringCount++;
                                                ringX[ringCount] = x2;
                                                ringY[ringCount] = y2;
                                                ringCount++;
                                                ringX[ringCount] = x1;
                                                ringY[ringCount] = y1;
                                                closed = 1;
                                                break;
                                            }
                                        }
                                        if (closed == 1)
                                        {
                                            break;
                                        }
                                        // lastIndex now points at this step, so the following
                                        // neighbour must share an edge with this one.
                                        lastIndex = step;
                                        ringCount++;
                                        ringX[ringCount] = x2;
                                        ringY[ringCount] = y2;
                                        linked = true;
                                        break;
                                    }
                                }
                                if (closed == 1 || !linked)
                                {
                                    break;
                                }
                            }

                            // A closed ring needs more than three entries: at least three points
                            // plus the closing repeat of the origin.
                            if (ringCount > 3 & closed == 1)
                            {
                                // Repeated points within tolerance are removed from entries
                                // 1..ringCount-1, and the first copy is kept. An unmarked entry
                                // marks every other entry that matches it, so an entry matched by
                                // an earlier one is already marked before its own turn. The
                                // closing entry is then appended again to keep the ring closed.
                                // These scratch arrays hold up to 199 entries.
                                int[] duplicate = new int[200];
                                for (int i = 1; i < ringCount; i++)
                                {
                                    if (duplicate[i] == 0)
                                    {
                                        for (int j = 1; j < ringCount; j++)
                                        {
                                            if (i != j)
                                            {
                                                if (global::System.Math.Abs(ringX[i] - ringX[j]) <= tolerance && global::System.Math.Abs(ringY[i] - ringY[j]) <= tolerance)
                                                {
                                                    duplicate[j] = 1;
                                                }
                                            }
                                        }
                                    }
                                }
                                int uniqueCount = 0;
                                double[] uniqueX = new double[200];
                                double[] uniqueY = new double[200];
                                for (int i = 1; i < ringCount; i++)
                                {
                                    if (duplicate[i] == 0)
                                    {
                                        uniqueCount++;
                                        uniqueX[uniqueCount] = ringX[i];
                                        uniqueY[uniqueCount] = ringY[i];
                                    }
                                }
                                uniqueCount++;
                                uniqueX[uniqueCount] = ringX[ringCount];
                                uniqueY[uniqueCount] = ringY[ringCount];
                                ringCount = uniqueCount;
                                for (int i = 1; i <= ringCount; i++)
                                {
                                    ringX[i] = uniqueX[i];
                                    ringY[i] = uniqueY[i];
                                }
                                if (ringCount > 3)
                                {
                                    // The area comes from the shoelace formula over the closed
                                    // ring and is taken as an absolute value, so it does not
                                    // depend on the ring's direction. Example: (0,0), (1,0),
                                    // (1,1), (0,1), (0,0) gives crossSum1 = 2 and crossSum2 = 0,
                                    // so the area is 1.
                                    double crossSum1 = 0.0;
                                    double crossSum2 = 0.0;
                                    double sumX = 0.0;
                                    double sumY = 0.0;
                                    double sixth = 0.16666666666666666;
                                    double centroidX = 0.0;
                                    double centroidY = 0.0;
                                    int centroidXSign = 1;
                                    int centroidYSign = 1;
                                    int averageXSign = 1;
                                    int averageYSign = 1;
                                    for (int i = 1; i < ringCount; i++)
                                    {
                                        crossSum1 += ringX[i] * ringY[i + 1];
                                        crossSum2 += ringY[i] * ringX[i + 1];
                                        sumX += ringX[i];
                                        sumY += ringY[i];
                                        // The centroid sums use the vertex cross product with
                                        // opposite signs for X and Y and are later divided by the
                                        // unsigned area. Each coordinate's sign therefore depends
                                        // on the ring's direction, and it is set below from the
                                        // vertex average.
                                        centroidX += sixth * (ringX[i] + ringX[i + 1]) * (ringX[i] * ringY[i + 1] - ringY[i] * ringX[i + 1]);
                                        centroidY += sixth * (ringY[i] + ringY[i + 1]) * (ringY[i] * ringX[i + 1] - ringX[i] * ringY[i + 1]);
                                    }
                                    double area = 0.5 * global::System.Math.Sqrt(global::System.Math.Pow(crossSum1 - crossSum2, 2.0));
                                    // Rings under 0.01 in area, such as those whose points lie on
                                    // one line, are dropped, and the next attempt starts.
                                    if (area < 0.01)
                                    {
                                        continue;
                                    }
                                    // sumX and sumY become the plain average of the ring's points,
                                    // leaving out the closing repeat. This average is used for the
                                    // sign check and for the inside test below.
                                    sumX /= ringCount - 1;
                                    sumY /= ringCount - 1;
                                    centroidX /= area;
                                    centroidY /= area;
                                    if (sumX != 0.0)
                                    {
                                        averageXSign = (int)(sumX / global::System.Math.Abs(sumX));
                                    }
                                    if (sumY != 0.0)
                                    {
                                        averageYSign = (int)(sumY / global::System.Math.Abs(sumY));
                                    }
                                    if (centroidX != 0.0)
                                    {
                                        centroidXSign = (int)(centroidX / global::System.Math.Abs(centroidX));
                                    }
                                    if (centroidY != 0.0)
                                    {
                                        centroidYSign = (int)(centroidY / global::System.Math.Abs(centroidY));
                                    }
                                    // A centroid coordinate whose sign differs from the vertex
                                    // average's sign is flipped; both signs are ±1, so the integer
                                    // division gives -1. Example: the unit square traced
                                    // counterclockwise gives centroidX = 0.5 but centroidY = -0.5,
                                    // while the average is (0.5, 0.5), so centroidY becomes 0.5. A
                                    // value of exactly 0 counts as positive.
                                    if (centroidXSign != averageXSign)
                                    {
                                        centroidX *= centroidXSign / averageXSign;
                                    }
                                    if (centroidYSign != averageYSign)
                                    {
                                        centroidY *= centroidYSign / averageYSign;
                                    }
                                    // A ring counts as already found when its area is within
                                    // tolerance, and its centroid within 0.01 in both X and Y, of
                                    // a stored polygon. That includes slot 0, the whole shell. The
                                    // same ring can be traced with each of its corners as origin,
                                    // and this check keeps only one copy.
                                    bool knownPolygon = false;
                                    for (int polygon = 0; polygon <= polygonCount; polygon++)
                                    {
                                        if (global::System.Math.Abs(polygonArea[polygon] - area) <= tolerance && global::System.Math.Abs(polygonCenterX[polygon] - centroidX) <= 0.01 && global::System.Math.Abs(polygonCenterY[polygon] - centroidY) <= 0.01)
                                        {
                                            knownPolygon = true;
                                            break;
                                        }
                                    }
                                    if (knownPolygon)
                                    {
                                        continue;
                                    }
                                    // A ring is stored only if consecutive points change in both X
                                    // and Y somewhere and its first and last points are exactly
                                    // equal. These are exact comparisons, unlike the tolerance
                                    // checks above.
                                    int variesX = 0;
                                    int variesY = 0;
                                    for (int i = 1; i < ringCount; i++)
                                    {
                                        if (ringX[i] != ringX[i + 1])
                                        {
                                            variesX = 1;
                                        }
                                        if (ringY[i] != ringY[i + 1])
                                        {
                                            variesY = 1;
                                        }
                                    }
                                    if (ringX[1] != ringX[ringCount])
                                    {
                                        variesX = 0;
                                    }
                                    if (ringY[1] != ringY[ringCount])
                                    {
                                        variesY = 0;
                                    }
                                    if (variesX != 0 && variesY != 0)
                                    {
                                        // The vertex average must also pass the inside test
                                        // against the shell outline in mode 3. An accepted ring is
                                        // stored with its closing point, along with its area and
                                        // corrected centroid.
                                        LaTeXGenerator.CheckIfPointInAria2D(sumX, sumY, shellPointCount, outlineX, outlineY, 3);
                                        if (LaTeXGenerator.INTERSECTION == 1)
                                        {
                                            polygonCount++;
                                            polygonPointCounts[polygonCount] = ringCount;
                                            for (int i = 1; i <= ringCount; i++)
                                            {
                                                polygonX[polygonCount, i] = ringX[i];
                                                polygonY[polygonCount, i] = ringY[i];
                                            }
                                            polygonArea[polygonCount] = area;
                                            polygonCenterX[polygonCount] = centroidX;
                                            polygonCenterY[polygonCount] = centroidY;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Results are written only when at least two rings were stored. With one ring or
                // none, the model and DivideCollectedRings stay as they are.
                if (polygonCount > 1)
                {
                    // With DivideCollectRingsOnly set, the rings are only appended to
                    // DivideCollectedRings and the model is not changed. The list is created on
                    // first use and not cleared here, so rings from several calls pile up.
                    if (DivideCollectRingsOnly)
                    {
                        if (DivideCollectedRings == null)
                        {
                            DivideCollectedRings = new List<double[][]>();
                        }
                        for (int polygon = 1; polygon <= polygonCount; polygon++)
                        {
                            // The closing repeat is dropped, so each collected ring lists its
                            // points once as {x, y} pairs. Rings with fewer than three points are
                            // skipped.
                            int ringPointCount = polygonPointCounts[polygon] - 1;
                            if (ringPointCount < 3)
                            {
                                continue;
                            }
                            double[][] ring = new double[ringPointCount][];
                            for (int point = 1; point <= ringPointCount; point++)
                            {
                                ring[point - 1] = new double[] { polygonX[polygon, point], polygonY[polygon, point] };
                            }
                            DivideCollectedRings.Add(ring);
                        }
                    }
                    else
                    {
                        // Otherwise the shell is given selected state 3 and committed, and then
                        // one shell per ring is added. Slab.SelectedToDraw holds the shell's
                        // section during the addshells calls, and its earlier value is saved here
                        // for restoring.
                        int selectedToDraw = Slab.SelectedToDraw;
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellSelected(ioh, 3);
                        MIBEZO.Core.Model.StructuralModelMutationService.CommitShell(ioh);
                        Slab.SelectedToDraw = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSection(ioh);

                        for (int polygon = 1; polygon <= polygonCount; polygon++)
                        {
                            // Each ring is passed through the shared Myglobals temp arrays,
                            // 1-based, without its closing point and at the slab's height z. The
                            // arrays are refilled before each addshells call.
                            Myglobals.PointNumbersTemp = polygonPointCounts[polygon] - 1;
                            for (int point = 1; point <= Myglobals.PointNumbersTemp; point++)
                            {
                                Myglobals.PointXTemp[point] = polygonX[polygon, point];
                                Myglobals.PointYTemp[point] = polygonY[polygon, point];
                                Myglobals.PointZTemp[point] = z;
                            }

                            // Each call passes ioh and the original shell's rotate angle.
                            AmsDraw.addshells(1, ioh, 0, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellRotateAngle(ioh));
                        }

                        // Slab.SelectedToDraw gets back the value it had before the new shells
                        // were added.
                        Slab.SelectedToDraw = selectedToDraw;
                    }
                }
            }
        }

   }
}
