/*
 * Draws a three-story elevation and enlarged cross-sections of the selected member in a running or
 * newly started AutoCAD instance, through late-bound COM calls. openAutocad repeats its attach
 * attempt until it gets an application or runs out of tries, then creates seven named layers and
 * reads story levels from the analysis bridge. It then draws in order: level marks and height
 * dimensions, per-story outlines with text labels, grouped bar lines, optional shear zones, bar
 * elevations with end hooks, stirrup lines, and doubled-size sections with their bars. Every
 * entity is built from the form fields Point1 and Point2, which are refilled before each call, and
 * the last created entity is held in Line, Texts, Arc or Circle. Per-story form arrays are read at
 * index storyCount - span, so span 0, between levels[0] and levels[1], uses index 3.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace MIBEZO
{
    public partial class ColumnDesignerForm
    {
        /// <summary>
        /// Takes no arguments and returns nothing; all of its input comes from form fields, and its
        /// only effects are entities added to the active AutoCAD document or an error box.
        /// </summary>
        private void openAutocad()
        {
			// Both arrays hold x, y and z and are shared by every AddLine, AddText, AddArc and
			// AddCircle call below, so each call must come after the assignments for the point it
			// needs.
			Point1 = new double[3];
			Point2 = new double[3];
			// Names sit at indices 1 to 7 to match the layer loop and every later layerNames
			// lookup; index 0 is never assigned.
			string[] layerNames = new string[10];
			layerNames[1] = "Borders";
			layerNames[2] = "Labels";
			layerNames[3] = "Dimensions";
			layerNames[4] = "Longitudinal Reinforcement";
			layerNames[5] = "Longitudinal Sub Reinforcement";
			layerNames[6] = "Shear Reinforcement";
			layerNames[7] = "Shear Sub Reinforcement";
			// Fixed at three: it sizes levels, bounds every story loop, reverses the per-story
			// indices, and also caps the retry count below.
			int storyCount = 3;
			int retryCount = 0;
			while (true)
			{
				// Declared dynamic, so every AutoCAD member is resolved at run time; a missing
				// member fails only when reached, inside the try.
				dynamic acadApp = null;
				try
				{
					// GetActiveObject throws when no instance is registered as running, and the
					// fallback then starts a new one from the ProgID. If both fail, acadApp stays
					// null and the attempt counts as a failure below.
					acadApp = Marshal.GetActiveObject("AutoCAD.Application");
				}
				catch
				{
					try
					{
						acadApp = Activator.CreateInstance(Type.GetTypeFromProgID("AutoCAD.Application"), true);
					}
					catch
					{
					}
				}
				// Reset on each pass so one attempt's outcome does not carry into the next; the
				// catch sets failed, and drawn marks that all the layers were created.
				int failed = 0;
				int drawn = 0;
				if (acadApp != null)
				{
					try
					{
						// Adds the seven layers to the active document and colors each white; this
						// runs again on each attempt that attaches.
						for (int k = 1; k <= 7; k++)
						{
							SwitchLayer = (Autodesk.AutoCAD.Interop.Common.AcadLayer)acadApp.ActiveDocument.Layers.Add(layerNames[k]);
							SwitchLayer.color = Autodesk.AutoCAD.Interop.Common.AcColor.acWhite;
						}
						drawn = 1;
						// Every coordinate taken from the data is multiplied by scale, so at 1 the
						// data lengths are drawn unchanged; originX and originY anchor the drawing
						// at 0,0.
						float scale = 1f;
						float x1 = 0f;
						float y1 = 0f;
						float x2 = 0f;
						float y2 = 0f;
						float labelY = 0f;
						float y3 = 0f;
						float baseX = 0f;
						float baseY = 0f;
						float originX = 0f;
						float originY = 0f;
						string text = "";
						double textHeight = 0.16;
						Point1[2] = 0.0;
						Point2[2] = 0.0;
						// levels[0] is the z of the first joint of the frame in SpanBeams[1,1],
						// and levels[j] is the z of the second joint of SpanBeams[j,1]; with three
						// stories, levels holds four boundary heights.
						double[] levels = new double[storyCount + 1];
						int frame = F.AamoodElement[selectedAamood].SpanBeams[1, 1];
						int joint = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(frame);
						levels[0] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(joint);
						for (int j = 1; j <= storyCount; j++)
						{
							frame = F.AamoodElement[selectedAamood].SpanBeams[j, 1];
							joint = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(frame);
							levels[j] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(joint);
						}
						double maxWidth = 0.0;
						// anySide picks the face: 2 or 4 read WidthSec and FrameDeltaY2, 1 or 3
						// read HeightSec and FrameDeltaX2. Any other value leaves maxWidth at 0
						// and falls to the FrameDeltaX2 branches.
						if (anySide == 2 || anySide == 4)
						{
							maxWidth = WidthSec[storyCount];
						}
						if (anySide == 1 || anySide == 3)
						{
							maxWidth = HeightSec[storyCount];
						}
						TheMaxWidth = maxWidth;
						// Faces 1 and 4 mirror every horizontal offset taken from the frame data
						// by multiplying it by -1.
						int sideSign = 1;
						if (anySide == 1 || anySide == 4)
						{
							sideSign = -1;
						}
						// This offset, for story index 1, is saved below as startX and stays
						// fixed; the dimension column, labels, bar groups and shear zones are
						// placed from it rather than from each span's own offset.
						baseX = originX;
						baseY = originY;
						if (anySide == 2 || anySide == 4)
						{
							baseX = (float)(baseX + sideSign * FrameDeltaY2[1] * scale);
						}
						else
						{
							baseX = (float)(baseX + sideSign * FrameDeltaX2[1] * scale);
						}
						// The dimension line sits half the reference width plus 0.5 left of
						// startX; with maxWidth 0.4 and scale 1 it lands at startX - 0.7, and the
						// level tick spans 0.2 on each side of it.
						x1 = baseX - (float)((maxWidth / 2.0 + 0.5) * scale);
						x2 = x1;
						y2 = baseY + (float)(levels[0] * scale);
						Point1[0] = x1 - (float)(0.2 * scale);
						Point1[1] = y2;
						Point2[0] = x2 + (float)(0.2 * scale);
						Point2[1] = y2;
						Line = (Autodesk.AutoCAD.Interop.Common.AcadLine)acadApp.ActiveDocument.ModelSpace.AddLine(Point1, Point2);
						Line.Layer = layerNames[3];
						Line.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acWhite;
						// Bottom level text, 0.02 right of the dimension line and 0.05 above the
						// tick; it is the plain ToString of the z value, with no rounding.
						text = levels[0].ToString();
						Point1[0] = x1 + 0.02f;
						Point1[1] = y2 + 0.05f;
						Texts = (Autodesk.AutoCAD.Interop.Common.AcadText)acadApp.ActiveDocument.ModelSpace.AddText(text, Point1, textHeight);
						Texts.Layer = layerNames[3];
						Texts.Alignment = Autodesk.AutoCAD.Interop.Common.AcAlignment.acAlignmentLeft;
						Texts.Backward = false;
						Texts.Rotation = 0.0;
						Texts.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acRed;
						// sideToggle changes sign after each span, so bar-group lines of adjacent
						// spans are offset 0.6 apart horizontally.
						float startX = baseX;
						int sideToggle = 1;
						float rightX = 0f;
						// Each pass draws one span between levels[span] and levels[span + 1],
						// reading per-story arrays at storyCount - span: span 0 reads index 3 and
						// span 2 reads index 1.
						for (int span = 0; span < storyCount; span++)
						{
							// baseX is recomputed from the span's own frame offset (index span +
							// 1) and places only this span's outline; startX keeps the other items
							// in one column.
							baseX = originX;
							baseY = originY;
							if (anySide == 2 || anySide == 4)
							{
								baseX = (float)(baseX + sideSign * FrameDeltaY2[span + 1] * scale);
							}
							else
							{
								baseX = (float)(baseX + sideSign * FrameDeltaX2[span + 1] * scale);
							}
							y1 = baseY + (float)(levels[span] * scale);
							y2 = baseY + (float)(levels[span + 1] * scale);
							x1 = startX - (float)((maxWidth / 2.0 + 0.5) * scale);
							x2 = x1;
							// Tick and text at the span's top level; the bottom level got its mark
							// before the loop or in the previous pass.
							Point1[0] = x1 - (float)(0.2 * scale);
							Point1[1] = y2;
							Point2[0] = x2 + (float)(0.2 * scale);
							Point2[1] = y2;
							Line = (Autodesk.AutoCAD.Interop.Common.AcadLine)acadApp.ActiveDocument.ModelSpace.AddLine(Point1, Point2);
							Line.Layer = layerNames[3];
							Line.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acWhite;
							text = levels[span + 1].ToString();
							Point1[0] = x1 + 0.02f;
							Point1[1] = y2 + 0.05f;
							Texts = (Autodesk.AutoCAD.Interop.Common.AcadText)acadApp.ActiveDocument.ModelSpace.AddText(text, Point1, textHeight);
							Texts.Layer = layerNames[3];
							Texts.Alignment = Autodesk.AutoCAD.Interop.Common.AcAlignment.acAlignmentLeft;
							Texts.Backward = false;
							Texts.Rotation = 0.0;
							Texts.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acRed;
							// Vertical dimension line from y1 to y2, with the story height as text
							// at its midpoint, 0.02 to the right; levels 3 and 6 give the text
							// "3", and the difference is not rounded.
							Point1[0] = x1;
							Point1[1] = y1;
							Point2[0] = x2;
							Point2[1] = y2;
							Line = (Autodesk.AutoCAD.Interop.Common.AcadLine)acadApp.ActiveDocument.ModelSpace.AddLine(Point1, Point2);
							Line.Layer = layerNames[3];
							Line.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acWhite;
							text = (levels[span + 1] - levels[span]).ToString();
							labelY = (y1 + y2) / 2f;
							Point1[0] = x1 + 0.02f;
							Point1[1] = labelY;
							Texts = (Autodesk.AutoCAD.Interop.Common.AcadText)acadApp.ActiveDocument.ModelSpace.AddText(text, Point1, textHeight);
							Texts.Layer = layerNames[3];
							Texts.Alignment = Autodesk.AutoCAD.Interop.Common.AcAlignment.acAlignmentLeft;
							Texts.Backward = false;
							Texts.Rotation = 0.0;
							Texts.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acRed;
							// The three labels start at the story midpoint, 1.0 plus half the
							// reference width right of startX, and step down 0.25 each: section
							// size, longitudinal bars, stirrups. The stirrup count shown is
							// AsawerNumber plus one.
							x1 = startX + (float)((maxWidth / 2.0 + 1.0) * scale);
							text = "Section: (Width= " + WidthSec[storyCount - span].ToString() + " x Height= " + HeightSec[storyCount - span].ToString() + ")";
							Point1[0] = x1;
							Point1[1] = labelY;
							Texts = (Autodesk.AutoCAD.Interop.Common.AcadText)acadApp.ActiveDocument.ModelSpace.AddText(text, Point1, textHeight);
							Texts.Layer = layerNames[2];
							Texts.Alignment = Autodesk.AutoCAD.Interop.Common.AcAlignment.acAlignmentLeft;
							Texts.Backward = false;
							Texts.Rotation = 0.0;
							Texts.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acRed;
							labelY -= 0.25f;
							text = "Bars: " + ReinforcementNumber[storyCount - span].ToString() + " D " + ReinforcementDiameter[storyCount - span].ToString();
							Point1[0] = x1;
							Point1[1] = labelY;
							Texts = (Autodesk.AutoCAD.Interop.Common.AcadText)acadApp.ActiveDocument.ModelSpace.AddText(text, Point1, textHeight);
							Texts.Layer = layerNames[2];
							Texts.Alignment = Autodesk.AutoCAD.Interop.Common.AcAlignment.acAlignmentLeft;
							Texts.Backward = false;
							Texts.Rotation = 0.0;
							Texts.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acRed;
							labelY -= 0.25f;
							text = "Stirrups: " + (AsawerNumber[storyCount - span] + 1).ToString() + " D " + AsawerDiameter[storyCount - span].ToString();
							Point1[0] = x1;
							Point1[1] = labelY;
							Texts = (Autodesk.AutoCAD.Interop.Common.AcadText)acadApp.ActiveDocument.ModelSpace.AddText(text, Point1, textHeight);
							Texts.Layer = layerNames[2];
							Texts.Alignment = Autodesk.AutoCAD.Interop.Common.AcAlignment.acAlignmentLeft;
							Texts.Backward = false;
							Texts.Rotation = 0.0;
							Texts.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acRed;
							// Outline width follows the same anySide rule as maxWidth but uses
							// this span's section entry, centered on baseX; rightX keeps the right
							// edge for the shear ticks. With a width of 0.4 the edges are at baseX
							// ± 0.2.
							if (anySide == 2 || anySide == 4)
							{
								x1 = baseX - (float)(WidthSec[storyCount - span] / 2.0 * scale);
								x2 = baseX + (float)(WidthSec[storyCount - span] / 2.0 * scale);
								rightX = x2;
							}
							else
							{
								x1 = baseX - (float)(HeightSec[storyCount - span] / 2.0 * scale);
								x2 = baseX + (float)(HeightSec[storyCount - span] / 2.0 * scale);
								rightX = x2;
							}
							// Four lines close the rectangle on the first layer: bottom, top,
							// left, then right.
							Point1[0] = x1;
							Point1[1] = y1;
							Point2[0] = x2;
							Point2[1] = y1;
							Line = (Autodesk.AutoCAD.Interop.Common.AcadLine)acadApp.ActiveDocument.ModelSpace.AddLine(Point1, Point2);
							Line.Layer = layerNames[1];
							Line.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acWhite;
							Point1[0] = x1;
							Point1[1] = y2;
							Point2[0] = x2;
							Point2[1] = y2;
							Line = (Autodesk.AutoCAD.Interop.Common.AcadLine)acadApp.ActiveDocument.ModelSpace.AddLine(Point1, Point2);
							Line.Layer = layerNames[1];
							Line.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acWhite;
							Point1[0] = x1;
							Point1[1] = y1;
							Point2[0] = x1;
							Point2[1] = y2;
							Line = (Autodesk.AutoCAD.Interop.Common.AcadLine)acadApp.ActiveDocument.ModelSpace.AddLine(Point1, Point2);
							Line.Layer = layerNames[1];
							Line.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acWhite;
							Point1[0] = x2;
							Point1[1] = y1;
							Point2[0] = x2;
							Point2[1] = y2;
							Line = (Autodesk.AutoCAD.Interop.Common.AcadLine)acadApp.ActiveDocument.ModelSpace.AddLine(Point1, Point2);
							Line.Layer = layerNames[1];
							Line.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acWhite;
							// Collects the bars whose ReinforcementInGroupD equals span + 1 into
							// groups keyed by diameter and by length rounded to three decimals.
							// Matching is exact equality on the rounded value, so lengths 3.0004
							// and 2.9996 both become 3 and merge when their diameters match.
							int barCount = ReinforcementBarNumberD;
							List<int> groupCounts = new List<int>();
							List<int> groupDiameters = new List<int>();
							List<double> groupLengths = new List<double>();
							List<double> groupStarts = new List<double>();
							List<double> groupEnds = new List<double>();
							for (int bar = 1; bar <= barCount; bar++)
							{
								int barGroup = ReinforcementInGroupD[bar];
								if (barGroup != span + 1)
								{
									continue;
								}
								double zStart = ReinforcementPointZRD[bar, 1];
								double zEnd = ReinforcementPointZRD[bar, 2];
								double length = Math.Round(zEnd - zStart, 3);
								int diameter = ReinforcementDiameterD[bar];
								int index;
								// Linear search for a matching group; the loop body is empty
								// because the condition advances index, which ends at Count when
								// nothing matches.
								for (index = 0; index < groupCounts.Count && (length != groupLengths[index] || diameter != groupDiameters[index]); index++)
								{
								}
								// A match only raises the count; a group's start and end z stay
								// those of its first bar.
								if (index < groupCounts.Count)
								{
									groupCounts[index]++;
									continue;
								}
								groupCounts.Add(1);
								groupDiameters.Add(diameter);
								groupLengths.Add(length);
								groupStarts.Add(zStart);
								groupEnds.Add(zEnd);
							}
							// Each group gets a vertical line from its rounded start to end z at
							// startX + (maxWidth/2 + 3.5 + 0.5·group + 0.3·sideToggle)·scale; with
							// maxWidth 0.4 and scale 1, group 0 sits at startX + 4.0 on span 0 and
							// startX + 3.4 on span 1. Its label reads count, diameter and length.
							for (int group = 0; group < groupCounts.Count; group++)
							{
								x1 = startX + (float)((maxWidth / 2.0 + 3.5 + 0.5 * group + 0.3 * sideToggle) * scale);
								y1 = baseY + (float)(Math.Round(groupStarts[group], 3) * scale);
								x2 = x1;
								y2 = baseY + (float)(Math.Round(groupEnds[group], 3) * scale);
								Point1[0] = x1;
								Point1[1] = y1;
								Point2[0] = x2;
								Point2[1] = y2;
								Line = (Autodesk.AutoCAD.Interop.Common.AcadLine)acadApp.ActiveDocument.ModelSpace.AddLine(Point1, Point2);
								Line.Layer = layerNames[5];
								Line.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acGreen;
								text = groupCounts[group].ToString() + " D " + groupDiameters[group].ToString() + " L= " + groupLengths[group].ToString() + " m";
								Point1[0] = x1 + 0.01f;
								Point1[1] = (y1 + y2) / 2f;
								Texts = (Autodesk.AutoCAD.Interop.Common.AcadText)acadApp.ActiveDocument.ModelSpace.AddText(text, Point1, textHeight);
								Texts.Layer = layerNames[5];
								Texts.Alignment = Autodesk.AutoCAD.Interop.Common.AcAlignment.acAlignmentLeft;
								Texts.Backward = false;
								Texts.Rotation = 0.0;
								Texts.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acGreen;
							}
							// Shear zones stack the bottom, middle and top lengths upward from
							// levels[span]. Each has a vertical line at x1, a tick at its top
							// running to rightX, and Dis and S labels 0.2 apart at its midpoint.
							// With lengths 0.6, 1.8 and 0.6 above level 0, ticks land at 0, 0.6,
							// 2.4 and 3.0.
							if (veiwRenforcementShear == 1)
							{
								x1 = startX + (float)((maxWidth / 2.0 + 0.25) * scale);
								// zTo equals zFrom here, so this first tick marks the span's base
								// level.
								double zFrom = levels[span];
								double zTo = zFrom;
								labelY = baseY + (float)(zFrom * scale);
								y3 = baseY + (float)(zTo * scale);
								Point1[0] = x1 + 0.2f;
								Point1[1] = y3;
								Point2[0] = rightX;
								Point2[1] = y3;
								Line = (Autodesk.AutoCAD.Interop.Common.AcadLine)acadApp.ActiveDocument.ModelSpace.AddLine(Point1, Point2);
								Line.Layer = layerNames[7];
								Line.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acWhite;
								zFrom = levels[span];
								zTo = zFrom + AsawerDisBottom[storyCount - span];
								labelY = baseY + (float)(zFrom * scale);
								y3 = baseY + (float)(zTo * scale);
								Point1[0] = x1;
								Point1[1] = labelY;
								Point2[0] = x1;
								Point2[1] = y3;
								Line = (Autodesk.AutoCAD.Interop.Common.AcadLine)acadApp.ActiveDocument.ModelSpace.AddLine(Point1, Point2);
								Line.Layer = layerNames[7];
								Line.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acWhite;
								Point1[0] = x1 + 0.2f;
								Point1[1] = y3;
								Point2[0] = rightX;
								Point2[1] = y3;
								Line = (Autodesk.AutoCAD.Interop.Common.AcadLine)acadApp.ActiveDocument.ModelSpace.AddLine(Point1, Point2);
								Line.Layer = layerNames[7];
								Line.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acWhite;
								text = "Dis= " + Math.Round(AsawerDisBottom[storyCount - span], 3).ToString();
								labelY = (labelY + y3) / 2f;
								Point1[0] = x1 + 0.2f;
								Point1[1] = labelY;
								Texts = (Autodesk.AutoCAD.Interop.Common.AcadText)acadApp.ActiveDocument.ModelSpace.AddText(text, Point1, textHeight);
								Texts.Layer = layerNames[7];
								Texts.Alignment = Autodesk.AutoCAD.Interop.Common.AcAlignment.acAlignmentLeft;
								Texts.Backward = false;
								Texts.Rotation = 0.0;
								Texts.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acWhite;
								text = "S= " + Math.Round(AsawerSBottom[storyCount - span], 3).ToString();
								Point1[0] = x1 + 0.2f;
								Point1[1] = labelY - 0.2f;
								Texts = (Autodesk.AutoCAD.Interop.Common.AcadText)acadApp.ActiveDocument.ModelSpace.AddText(text, Point1, textHeight);
								Texts.Layer = layerNames[7];
								Texts.Alignment = Autodesk.AutoCAD.Interop.Common.AcAlignment.acAlignmentLeft;
								Texts.Backward = false;
								Texts.Rotation = 0.0;
								Texts.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acWhite;
								// Each zone starts where the previous one ended, so the three
								// lengths add up along the span.
								zFrom = zTo;
								zTo = zFrom + AsawerDisMiddle[storyCount - span];
								labelY = baseY + (float)(zFrom * scale);
								y3 = baseY + (float)(zTo * scale);
								Point1[0] = x1;
								Point1[1] = labelY;
								Point2[0] = x1;
								Point2[1] = y3;
								Line = (Autodesk.AutoCAD.Interop.Common.AcadLine)acadApp.ActiveDocument.ModelSpace.AddLine(Point1, Point2);
								Line.Layer = layerNames[7];
								Line.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acWhite;
								labelY = baseY + (float)(zFrom * scale);
								y3 = baseY + (float)(zTo * scale);
								Point1[0] = x1 + 0.2f;
								Point1[1] = y3;
								Point2[0] = rightX;
								Point2[1] = y3;
								Line = (Autodesk.AutoCAD.Interop.Common.AcadLine)acadApp.ActiveDocument.ModelSpace.AddLine(Point1, Point2);
								Line.Layer = layerNames[7];
								Line.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acWhite;
								text = "Dis= " + Math.Round(AsawerDisMiddle[storyCount - span], 3).ToString();
								labelY = (labelY + y3) / 2f;
								Point1[0] = x1 + 0.2f;
								Point1[1] = labelY;
								Texts = (Autodesk.AutoCAD.Interop.Common.AcadText)acadApp.ActiveDocument.ModelSpace.AddText(text, Point1, textHeight);
								Texts.Layer = layerNames[7];
								Texts.Alignment = Autodesk.AutoCAD.Interop.Common.AcAlignment.acAlignmentLeft;
								Texts.Backward = false;
								Texts.Rotation = 0.0;
								Texts.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acWhite;
								text = "S= " + Math.Round(AsawerSMiddle[storyCount - span], 3).ToString();
								Point1[0] = x1 + 0.2f;
								Point1[1] = labelY - 0.2f;
								Texts = (Autodesk.AutoCAD.Interop.Common.AcadText)acadApp.ActiveDocument.ModelSpace.AddText(text, Point1, textHeight);
								Texts.Layer = layerNames[7];
								Texts.Alignment = Autodesk.AutoCAD.Interop.Common.AcAlignment.acAlignmentLeft;
								Texts.Backward = false;
								Texts.Rotation = 0.0;
								Texts.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acWhite;
								zFrom = zTo;
								zTo = zFrom + AsawerDisTop[storyCount - span];
								labelY = baseY + (float)(zFrom * scale);
								y3 = baseY + (float)(zTo * scale);
								Point1[0] = x1;
								Point1[1] = labelY;
								Point2[0] = x1;
								Point2[1] = y3;
								Line = (Autodesk.AutoCAD.Interop.Common.AcadLine)acadApp.ActiveDocument.ModelSpace.AddLine(Point1, Point2);
								Line.Layer = layerNames[7];
								Line.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acWhite;
								labelY = baseY + (float)(zFrom * scale);
								y3 = baseY + (float)(zTo * scale);
								Point1[0] = x1 + 0.2f;
								Point1[1] = y3;
								Point2[0] = rightX;
								Point2[1] = y3;
								Line = (Autodesk.AutoCAD.Interop.Common.AcadLine)acadApp.ActiveDocument.ModelSpace.AddLine(Point1, Point2);
								Line.Layer = layerNames[7];
								Line.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acWhite;
								text = "Dis= " + Math.Round(AsawerDisTop[storyCount - span], 3).ToString();
								labelY = (labelY + y3) / 2f;
								Point1[0] = x1 + 0.2f;
								Point1[1] = labelY;
								Texts = (Autodesk.AutoCAD.Interop.Common.AcadText)acadApp.ActiveDocument.ModelSpace.AddText(text, Point1, textHeight);
								Texts.Layer = layerNames[7];
								Texts.Alignment = Autodesk.AutoCAD.Interop.Common.AcAlignment.acAlignmentLeft;
								Texts.Backward = false;
								Texts.Rotation = 0.0;
								Texts.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acWhite;
								text = "S= " + Math.Round(AsawerSTop[storyCount - span], 3).ToString();
								Point1[0] = x1 + 0.2f;
								Point1[1] = labelY - 0.2f;
								Texts = (Autodesk.AutoCAD.Interop.Common.AcadText)acadApp.ActiveDocument.ModelSpace.AddText(text, Point1, textHeight);
								Texts.Layer = layerNames[7];
								Texts.Alignment = Autodesk.AutoCAD.Interop.Common.AcAlignment.acAlignmentLeft;
								Texts.Backward = false;
								Texts.Rotation = 0.0;
								Texts.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acWhite;
							}
							// Flipped here so the next span's group lines shift to the other side.
							sideToggle = -sideToggle;
						}
						// From here baseX and baseY are back at the origin: bar and stirrup
						// elevations add their own frame offsets, and the section views are placed
						// from the origin.
						baseX = originX;
						baseY = originY;
						if (veiwRenforcement == 1)
						{
							// A bar is skipped when flagged hidden with 1 (the bounds check allows
							// a null or shorter array), when it has fewer than two points, or when
							// its group is outside 1 to storyCount. The frame row storyCount -
							// barGroup + 1 turns group 1 into SpanBeams row 3.
							int barTotal = ReinforcementBarNumberD;
							bool alongY = anySide == 2 || anySide == 4;
							for (int bar = 1; bar <= barTotal; bar++)
							{
								if (ReinforcementHiddenD != null && bar < ReinforcementHiddenD.Length && ReinforcementHiddenD[bar] == 1)
								{
									continue;
								}
								int pointCount = ReinforcementPointNumbersD[bar];
								if (pointCount < 2)
								{
									continue;
								}
								int barGroup = ReinforcementInGroupD[bar];
								if (barGroup < 1 || barGroup > storyCount)
								{
									continue;
								}
								int barFrame = F.AamoodElement[selectedAamood].SpanBeams[storyCount - barGroup + 1, 1];
								// Converts the frame rotation from degrees to radians, negates it
								// and adds a quarter turn, then rotates the plan point by that
								// angle. For a rotation of 0 the angle is π/2, with cos 0 and sin
								// 1, so rotatedX is -py and rotatedY is px.
								double angle = -MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRotateAngle(barFrame) * Math.PI / 180.0 + Math.PI / 2.0;
								double cos = Math.Cos(angle);
								double sin = Math.Sin(angle);
								// Each pair of consecutive points makes one segment, so a bar with
								// n points gives n - 1 lines.
								for (int point = 1; point < pointCount; point++)
								{
									double px = ReinforcementPointXRD[bar, point];
									double py = ReinforcementPointYRD[bar, point];
									double rotatedX1 = px * cos - py * sin;
									double rotatedY1 = px * sin + py * cos;
									px = ReinforcementPointXRD[bar, point + 1];
									py = ReinforcementPointYRD[bar, point + 1];
									double rotatedX2 = px * cos - py * sin;
									double rotatedY2 = px * sin + py * cos;
									float axisX;
									// On faces 2 and 4 the horizontal position is the rotated x
									// plus the story's FrameDeltaY2; on the others it is the
									// rotated y plus FrameDeltaX2. Both are multiplied by sideSign
									// and rounded to three decimals before scaling. axisX is the
									// frame offset alone, the same center the span outline uses.
									if (alongY)
									{
										axisX = baseX + (float)(Math.Round(sideSign * FrameDeltaY2[storyCount - barGroup + 1], 3) * scale);
										x1 = baseX + (float)(Math.Round(sideSign * (rotatedX1 + FrameDeltaY2[storyCount - barGroup + 1]), 3) * scale);
										y1 = baseY + (float)(Math.Round(ReinforcementPointZRD[bar, point], 3) * scale);
										x2 = baseX + (float)(Math.Round(sideSign * (rotatedX2 + FrameDeltaY2[storyCount - barGroup + 1]), 3) * scale);
										y2 = baseY + (float)(Math.Round(ReinforcementPointZRD[bar, point + 1], 3) * scale);
									}
									else
									{
										axisX = baseX + (float)(Math.Round(sideSign * FrameDeltaX2[storyCount - barGroup + 1], 3) * scale);
										x1 = baseX + (float)(Math.Round(sideSign * (rotatedY1 + FrameDeltaX2[storyCount - barGroup + 1]), 3) * scale);
										y1 = baseY + (float)(Math.Round(ReinforcementPointZRD[bar, point], 3) * scale);
										x2 = baseX + (float)(Math.Round(sideSign * (rotatedY2 + FrameDeltaX2[storyCount - barGroup + 1]), 3) * scale);
										y2 = baseY + (float)(Math.Round(ReinforcementPointZRD[bar, point + 1], 3) * scale);
									}
									Point1[0] = x1;
									Point1[1] = y1;
									Point2[0] = x2;
									Point2[1] = y2;
									Line = (Autodesk.AutoCAD.Interop.Common.AcadLine)acadApp.ActiveDocument.ModelSpace.AddLine(Point1, Point2);
									Line.Layer = layerNames[4];
									Line.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acGreen;
									// A short hook is added only at the bar's first point (end 1
									// of segment 1) and its last point (end 2 of the last
									// segment). It points toward axisX: with scale 1, x1 = 0.3 and
									// axisX = 0 it runs to 0.25, going 0.05 down at the start and
									// 0.05 up at the end.
									for (int end = 1; end <= 2; end++)
									{
										bool atStart = end == 1;
										if (atStart ? point != 1 : point != pointCount - 1)
										{
											continue;
										}
										int hookDirection = (atStart ? x1 : x2) > axisX ? -1 : 1;
										float hookStartX = atStart ? x1 : x2;
										float hookStartY = atStart ? y1 : y2;
										float hookEndY = atStart ? (float)(hookStartY - 0.05 * scale) : (float)(hookStartY + 0.05 * scale);
										float hookEndX = (float)(hookStartX + hookDirection * 0.05 * scale);
										Point1[0] = hookStartX;
										Point1[1] = hookStartY;
										Point2[0] = hookEndX;
										Point2[1] = hookEndY;
										Line = (Autodesk.AutoCAD.Interop.Common.AcadLine)acadApp.ActiveDocument.ModelSpace.AddLine(Point1, Point2);
										Line.Layer = layerNames[4];
										Line.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acGreen;
									}
								}
							}
						}
						if (veiwRenforcementShear == 1)
						{
							// One line per stirrup, with the same rotation and offsets as the
							// bars. Faces 2 and 4 join points 1 and 2 by rotated x; the other
							// faces join points 1 and 4 by rotated y, each with its own z.
							for (int stirrup = 1; stirrup <= stirrupsNumber; stirrup++)
							{
								int stirrupSpan = stirrupInSpan[stirrup];
								int stirrupFrame = F.AamoodElement[selectedAamood].SpanBeams[storyCount - stirrupSpan + 1, 1];
								double angle = -MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRotateAngle(stirrupFrame) * Math.PI / 180.0 + Math.PI / 2.0;
								double cos = Math.Cos(angle);
								double sin = Math.Sin(angle);
								double px = stirrupPointXR[stirrup, 1];
								double py = stirrupPointYR[stirrup, 1];
								double rotatedX1 = px * cos - py * sin;
								double rotatedY1 = px * sin + py * cos;
								px = stirrupPointXR[stirrup, 2];
								py = stirrupPointYR[stirrup, 2];
								double rotatedX2 = px * cos - py * sin;
								px = stirrupPointXR[stirrup, 4];
								py = stirrupPointYR[stirrup, 4];
								double rotatedY4 = px * sin + py * cos;
								if (anySide == 2 || anySide == 4)
								{
									x1 = baseX + (float)(Math.Round(sideSign * (rotatedX1 + FrameDeltaY2[storyCount - stirrupSpan + 1]), 3) * scale);
									y1 = baseY + (float)(Math.Round(stirrupPointZR[stirrup, 1], 3) * scale);
									x2 = baseX + (float)(Math.Round(sideSign * (rotatedX2 + FrameDeltaY2[storyCount - stirrupSpan + 1]), 3) * scale);
									y2 = baseY + (float)(Math.Round(stirrupPointZR[stirrup, 2], 3) * scale);
									Point1[0] = x1;
									Point1[1] = y1;
									Point2[0] = x2;
									Point2[1] = y2;
									Line = (Autodesk.AutoCAD.Interop.Common.AcadLine)acadApp.ActiveDocument.ModelSpace.AddLine(Point1, Point2);
									Line.Layer = layerNames[6];
									Line.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acWhite;
								}
								else
								{
									x1 = baseX + (float)(Math.Round(sideSign * (rotatedY1 + FrameDeltaX2[storyCount - stirrupSpan + 1]), 3) * scale);
									y1 = baseY + (float)(Math.Round(stirrupPointZR[stirrup, 1], 3) * scale);
									x2 = baseX + (float)(Math.Round(sideSign * (rotatedY4 + FrameDeltaX2[storyCount - stirrupSpan + 1]), 3) * scale);
									y2 = baseY + (float)(Math.Round(stirrupPointZR[stirrup, 4], 3) * scale);
									Point1[0] = x1;
									Point1[1] = y1;
									Point2[0] = x2;
									Point2[1] = y2;
									Line = (Autodesk.AutoCAD.Interop.Common.AcadLine)acadApp.ActiveDocument.ModelSpace.AddLine(Point1, Point2);
									Line.Layer = layerNames[6];
									Line.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acWhite;
								}
							}
						}
						// Section views are drawn at twice the scale of the elevation.
						float sectionScale = 2f;
						PointF[] corners = new PointF[6];
						// For each story, a WidthSec by HeightSec rectangle doubled in size is
						// centered 3 left of the origin, at the midpoint of GetStoryLevel(story)
						// and GetStoryLevel(story + 1); a 0.3 by 0.5 section becomes a 0.6 by 1.0
						// rectangle. Per-story arrays are again read at storyCount - story.
						for (int story = 0; story < storyCount; story++)
						{
							float centerX = (float)(baseX - 3f * scale);
							float centerY = (float)(baseY + (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(story) + MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(story + 1)) / 2.0 * scale);
							corners[1].X = centerX - (float)(WidthSec[storyCount - story] / 2.0 * scale * sectionScale);
							corners[1].Y = centerY - (float)(HeightSec[storyCount - story] / 2.0 * scale * sectionScale);
							corners[2].X = centerX + (float)(WidthSec[storyCount - story] / 2.0 * scale * sectionScale);
							corners[2].Y = centerY - (float)(HeightSec[storyCount - story] / 2.0 * scale * sectionScale);
							corners[3].X = centerX + (float)(WidthSec[storyCount - story] / 2.0 * scale * sectionScale);
							corners[3].Y = centerY + (float)(HeightSec[storyCount - story] / 2.0 * scale * sectionScale);
							corners[4].X = centerX - (float)(WidthSec[storyCount - story] / 2.0 * scale * sectionScale);
							corners[4].Y = centerY + (float)(HeightSec[storyCount - story] / 2.0 * scale * sectionScale);
							// corners[5] repeats corners[1] so that the four-edge loop closes the
							// rectangle.
							corners[5].X = corners[1].X;
							corners[5].Y = corners[1].Y;
							for (int corner = 1; corner <= 4; corner++)
							{
								Point1[0] = corners[corner].X;
								Point1[1] = corners[corner].Y;
								Point2[0] = corners[corner + 1].X;
								Point2[1] = corners[corner + 1].Y;
								Line = (Autodesk.AutoCAD.Interop.Common.AcadLine)acadApp.ActiveDocument.ModelSpace.AddLine(Point1, Point2);
								Line.Layer = layerNames[1];
								Line.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acWhite;
							}
						}
						// Each multi-line bar outline is enlarged two times about its own CenterX
						// and CenterY, so its center stays where the data puts it. The edge loop
						// runs to PointNumbers + 1 and reads that many entries from the edge
						// arrays.
						for (int rec = 1; rec <= RecBarsNumber; rec++)
						{
							float recCenterX = (float)MultiLineBarsG[rec].CenterX;
							float recCenterY = (float)MultiLineBarsG[rec].CenterY;
							int pointNumbers = MultiLineBarsG[rec].PointNumbers;
							for (int point = 1; point <= pointNumbers + 1; point++)
							{
								x1 = (float)MultiLineBarsG[rec].EDX1R[point];
								y1 = (float)MultiLineBarsG[rec].EDY1R[point];
								x2 = (float)MultiLineBarsG[rec].EDX2R[point];
								y2 = (float)MultiLineBarsG[rec].EDY2R[point];
								x1 = recCenterX + (x1 - recCenterX) * sectionScale;
								y1 = recCenterY + (y1 - recCenterY) * sectionScale;
								x2 = recCenterX + (x2 - recCenterX) * sectionScale;
								y2 = recCenterY + (y2 - recCenterY) * sectionScale;
								Point1[0] = x1;
								Point1[1] = y1;
								Point2[0] = x2;
								Point2[1] = y2;
								Line = (Autodesk.AutoCAD.Interop.Common.AcadLine)acadApp.ActiveDocument.ModelSpace.AddLine(Point1, Point2);
								Line.Layer = layerNames[6];
								Line.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acWhite;
								// An arc is drawn only where CornerDR is positive; doubling and
								// then halving gives back CornerDR, which sectionScale then
								// doubles. Angles are converted from degrees and the end angle is
								// start plus sweep, so 90 and 90 give an arc from π/2 to π.
								double cornerDiameter = 2.0 * MultiLineBarsG[rec].CornerDR[point];
								if (cornerDiameter > 0.0)
								{
									double startAngle = MultiLineBarsG[rec].CornerAngle1[point];
									double sweepAngle = MultiLineBarsG[rec].CornerAngle2[point];
									startAngle = startAngle * Math.PI / 180.0;
									sweepAngle = sweepAngle * Math.PI / 180.0;
									double radius = cornerDiameter / 2.0;
									x1 = (float)MultiLineBarsG[rec].CornerXR[point];
									y1 = (float)MultiLineBarsG[rec].CornerYR[point];
									x1 = recCenterX + (x1 - recCenterX) * sectionScale;
									y1 = recCenterY + (y1 - recCenterY) * sectionScale;
									radius *= sectionScale;
									Point1[0] = x1;
									Point1[1] = y1;
									Arc = (Autodesk.AutoCAD.Interop.Common.AcadArc)acadApp.ActiveDocument.ModelSpace.AddArc(Point1, radius, startAngle, startAngle + sweepAngle);
									Arc.Layer = layerNames[6];
									Arc.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acWhite;
								}
							}
						}
						// Bars become circles of radius DR/2 times 2, that is DR. Null bars, and
						// bars whose InREC is not a valid index into MultiLineBarsG, are skipped.
						// Each bar center is enlarged about the center of its own outline,
						// matching that outline's scaling.
						for (int bar = 1; bar <= theBarsNumber; bar++)
						{
							if (BarG[bar] == null)
							{
								continue;
							}
							int inREC = BarG[bar].InREC;
							if (inREC < 1 || MultiLineBarsG == null || inREC >= MultiLineBarsG.Length || MultiLineBarsG[inREC] == null)
							{
								continue;
							}
							float recCenterX = (float)MultiLineBarsG[inREC].CenterX;
							float recCenterY = (float)MultiLineBarsG[inREC].CenterY;
							x1 = (float)BarG[bar].XR;
							y1 = (float)BarG[bar].YR;
							x1 = recCenterX + (x1 - recCenterX) * sectionScale;
							y1 = recCenterY + (y1 - recCenterY) * sectionScale;
							Point1[0] = x1;
							Point1[1] = y1;
							double barRadius = BarG[bar].DR / 2.0;
							barRadius *= sectionScale;
							Circle = (Autodesk.AutoCAD.Interop.Common.AcadCircle)acadApp.ActiveDocument.ModelSpace.AddCircle(Point1, barRadius);
							Circle.Layer = layerNames[4];
							Circle.color = Autodesk.AutoCAD.Interop.Common.ACAD_COLOR.acRed;
						}
					}
					catch (Exception ex)
					{
						// Any exception during drawing lands here, including COM errors and
						// out-of-range array reads. Geometry drawn before the failure stays in the
						// document, so once drawing has begun it is not tried again over it; that
						// error, or the one of the last attempt, is shown.
						failed = 1;
						if (drawn == 1 || retryCount == storyCount)
						{
							MessageBox.Show(this, ex.Message, "AMS", MessageBoxButtons.OK, MessageBoxIcon.Error);
							break;
						}
					}
				}
				// A failed attach or an exception while setting up the layers waits five seconds
				// and retries. The limit reuses storyCount, so there are at most four attempts and
				// about fifteen seconds of waiting. After the last failure the loop ends without
				// showing the application.
				if (acadApp == null || failed == 1)
				{
					Thread.Sleep(5000);
					retryCount++;
					if (retryCount <= storyCount)
					{
						continue;
					}
				}
				else
				{
					// Reached only when the whole drawing completed; it shows the application and
					// zooms to the whole drawing.
					acadApp.Visible = true;
					acadApp.ZoomAll();
				}
				break;
			}
		}
    }
}
