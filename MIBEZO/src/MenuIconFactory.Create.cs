/*
 * Builds the menu icons as 32-bit premultiplied-alpha bitmaps. Create first sends import and
 * export names to CreateFileTransfer. Otherwise it sets up a Graphics scaled so that every shape
 * is drawn on a 20-unit grid, builds one shared set of pens and brushes, and switches on the kind.
 * Kinds without their own case fall to DrawByFamily. That method tests the enum name for words in
 * a fixed order, and the first match wins. The shape helpers such as Document, Arrow, PlusBadge
 * and Box3D draw into the same scaled Graphics with the caller's pens and brushes, so their
 * coordinates are also in grid units.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace MIBEZO
{
	internal static partial class MenuIconFactory
	{
		/// <summary>
		/// Draws the icon for one kind on the 20x20 design grid, scaled to the requested size.
		/// Import/export kinds reuse the file-transfer page with the format as label; every other
		/// kind is matched on its name (exact kinds first, then the word families in the names).
		/// </summary>
		private static Bitmap Create(MenuIconKind kind, int size)
		{
			// The enum member name drives the prefix tests below and DrawByFamily, so renaming a
			// member can change which icon it gets.
			string name = kind.ToString();
			// Substring(6) drops the six-letter prefix, and the rest becomes the label. Length > 6
			// keeps a bare prefix from giving an empty label. ImportExport is excluded because it
			// would otherwise become an import page labelled "Export"; it has its own case below.
			if (name.StartsWith("Import", StringComparison.Ordinal) && name.Length > 6 && kind != MenuIconKind.ImportExport)
				return CreateFileTransfer(name.Substring(6), true, size);
			// No ImportExport exclusion is needed here, because that name starts with Import and
			// is handled, or skipped, by the test above.
			if (name.StartsWith("Export", StringComparison.Ordinal) && name.Length > 6)
				return CreateFileTransfer(name.Substring(6), false, size);
			// These names start with "File", so the prefix tests miss them, and they get the fixed
			// label "FILE" instead.
			if (kind == MenuIconKind.FileImport) return CreateFileTransfer("FILE", true, size);
			if (kind == MenuIconKind.FileExport) return CreateFileTransfer("FILE", false, size);

			// The caller owns the returned bitmap; only the Graphics and the pens and brushes are
			// disposed in this method.
			var icon = new Bitmap(size, size, PixelFormat.Format32bppPArgb);
			// A new GDI+ bitmap takes the screen's resolution, so fixing 96 DPI makes the bitmap
			// the same on every machine.
			icon.SetResolution(96, 96);
			using (var g = Graphics.FromImage(icon))
			{
				g.SmoothingMode = SmoothingMode.AntiAlias;
				g.PixelOffsetMode = PixelOffsetMode.HighQuality;
				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
				// The bitmap is cleared to transparent so that only the drawn shapes are opaque
				// and the menu background shows through.
				g.Clear(Color.Transparent);
				// Every coordinate below is in 20x20 grid units. At size 16 the scale is 0.8, so
				// the point 10,10 lands on pixel 8,8. At size 32 the scale is 1.6, so the same
				// point lands on 16,16. Pen widths scale too: the 1.45 outline is about 1.16 px at
				// size 16.
				var scale = size / 20f;
				g.ScaleTransform(scale, scale);

				// This ink colour is shared by the outline pen, inkFill, and the dashed axis and
				// magnifier-handle pens that are created inside the cases.
				var ink = Color.FromArgb(52, 68, 82);
				using (var outline = new Pen(ink, 1.45f))
				using (var blue = new Pen(Color.FromArgb(58, 118, 196), 1.7f))
				using (var green = new Pen(Color.FromArgb(72, 151, 99), 1.7f))
				using (var orange = new Pen(Color.FromArgb(213, 132, 63), 1.85f))
				using (var red = new Pen(Color.FromArgb(200, 64, 56), 1.85f))
				using (var inkFill = new SolidBrush(ink))
				using (var paper = new SolidBrush(Color.FromArgb(250, 251, 252)))
				using (var paleBlue = new SolidBrush(Color.FromArgb(204, 224, 246)))
				using (var concrete = new SolidBrush(Color.FromArgb(200, 204, 210)))
				using (var orangeFill = new SolidBrush(Color.FromArgb(213, 132, 63)))
				using (var greenFill = new SolidBrush(Color.FromArgb(72, 151, 99)))
				using (var blueFill = new SolidBrush(Color.FromArgb(58, 118, 196)))
				using (var redFill = new SolidBrush(Color.FromArgb(200, 64, 56)))
				{
					// Round caps and joins on these five shared pens keep arrow tips and polygon
					// corners smooth at small sizes. Pens created later inside a case do not pass
					// through this loop.
					foreach (var p in new[] { outline, blue, green, orange, red })
					{
						p.StartCap = p.EndCap = LineCap.Round;
						p.LineJoin = LineJoin.Round;
					}

					// Within each case, fills come before outlines so the strokes sit on top, and
					// PlusBadge comes last so it overlaps the base glyph.
					switch (kind)
					{
						case MenuIconKind.New: Document(g, outline, paper); PlusBadge(g, greenFill); break;
						case MenuIconKind.Open:
						case MenuIconKind.Folder:
							// The folder back is filled in concrete and the front flap in orange.
							// The outline traces only the back shape.
							g.FillPolygon(concrete, P(2, 5, 8, 5, 9.5f, 7, 18, 7, 18, 16, 2, 16));
							g.FillPolygon(orangeFill, P(2, 16, 4.5f, 9, 19, 9, 17, 16));
							g.DrawPolygon(outline, P(2, 5, 8, 5, 9.5f, 7, 18, 7, 18, 16, 2, 16));
							break;
						case MenuIconKind.Save:
						case MenuIconKind.SaveAs:
						case MenuIconKind.SaveBlock:
							g.FillRectangle(blueFill, 3, 3, 14, 14); g.DrawRectangle(outline, 3, 3, 14, 14);
							g.FillRectangle(paper, 6, 3.8f, 8, 5); g.FillRectangle(concrete, 6, 11.5f, 8, 5.5f);
							// SaveAs and SaveBlock differ from Save only by the added plus badge.
							if (kind != MenuIconKind.Save) PlusBadge(g, greenFill);
							break;
						case MenuIconKind.Close:
						case MenuIconKind.CloseView:
						case MenuIconKind.Remove:
						case MenuIconKind.Delete:
							Cross(g, red, 4.5f, 4.5f, 15.5f, 15.5f); break;
						case MenuIconKind.Exit:
							g.DrawRectangle(outline, 3, 3, 9, 14);
							// The arrow starts inside the door frame at x 8 and runs out past its
							// edge at x 12 to x 18.
							Arrow(g, red, 8, 10, 18, 10); break;
						case MenuIconKind.Print:
							g.FillRectangle(paper, 6, 2, 8, 6); g.DrawRectangle(outline, 6, 2, 8, 6);
							g.FillRectangle(concrete, 2, 8, 16, 7); g.DrawRectangle(outline, 2, 8, 16, 7);
							g.FillRectangle(paper, 6, 12, 8, 6); g.DrawRectangle(outline, 6, 12, 8, 6);
							break;
						case MenuIconKind.ImportExport:
							Document(g, outline, paper);
							// The green arrow points down, from y 4 to y 12, and the orange arrow
							// points up on the right.
							Arrow(g, green, 7.5f, 4, 7.5f, 12); Arrow(g, orange, 13.5f, 12, 13.5f, 4);
							break;
						// The bool picks the arrow's direction. Redo, Rotate and Update all pass
						// true and differ only by pen colour or the centre dot.
						case MenuIconKind.Undo: CurvedArrow(g, blue, false); break;
						case MenuIconKind.Redo: CurvedArrow(g, blue, true); break;
						case MenuIconKind.Cut:
							g.DrawEllipse(outline, 3, 12, 5, 5); g.DrawEllipse(outline, 12, 12, 5, 5);
							g.DrawLine(outline, 7, 13, 14, 2); g.DrawLine(outline, 13, 13, 6, 2);
							break;
						case MenuIconKind.Copy:
							g.FillRectangle(paper, 2, 2, 10, 12); g.DrawRectangle(outline, 2, 2, 10, 12);
							g.FillRectangle(paper, 8, 6, 10, 12); g.DrawRectangle(outline, 8, 6, 10, 12);
							break;
						case MenuIconKind.Paste:
							g.FillRectangle(concrete, 3, 3, 12, 15); g.DrawRectangle(outline, 3, 3, 12, 15);
							g.FillRectangle(paper, 8, 8, 10, 11); g.DrawRectangle(outline, 8, 8, 10, 11);
							g.FillRectangle(inkFill, 6, 2, 6, 3);
							break;
						case MenuIconKind.Move:
						case MenuIconKind.MoveJoints:
							Arrow(g, blue, 10, 10, 10, 2); Arrow(g, blue, 10, 10, 10, 18);
							Arrow(g, blue, 10, 10, 2, 10); Arrow(g, blue, 10, 10, 18, 10);
							break;
						case MenuIconKind.Rotate: CurvedArrow(g, blue, true); g.FillEllipse(inkFill, 8.5f, 9.5f, 3, 3); break;
						case MenuIconKind.Mirror:
							// The dashed pen is made per call, so the shared outline pen keeps its
							// solid style.
							using (var axis = new Pen(ink, 1f) { DashStyle = DashStyle.Dash }) g.DrawLine(axis, 10, 1, 10, 19);
							g.FillPolygon(paleBlue, P(8, 4, 8, 16, 2, 16)); g.DrawPolygon(blue, P(8, 4, 8, 16, 2, 16));
							g.DrawPolygon(outline, P(12, 4, 12, 16, 18, 16));
							break;
						case MenuIconKind.Measure:
						case MenuIconKind.Dimension:
							g.DrawLine(outline, 2, 14, 18, 14); g.DrawLine(outline, 2, 11, 2, 17); g.DrawLine(outline, 18, 11, 18, 17);
							Arrow(g, blue, 10, 8, 3, 8); Arrow(g, blue, 10, 8, 17, 8);
							break;
						case MenuIconKind.Zoom:
						case MenuIconKind.Fit:
						case MenuIconKind.ToolbarViewZoom:
							g.FillEllipse(paleBlue, 2, 2, 11, 11); g.DrawEllipse(outline, 2, 2, 11, 11);
							// The handle pen is thicker and sets its own round caps, because it is
							// not in the loop that styles the shared pens.
							using (var handle = new Pen(ink, 2.6f) { StartCap = LineCap.Round, EndCap = LineCap.Round }) g.DrawLine(handle, 11.5f, 11.5f, 17.5f, 17.5f);
							if (kind == MenuIconKind.Fit) { g.DrawRectangle(blue, 5, 5, 5, 5); }
							break;
						case MenuIconKind.Text:
							// GraphicsUnit.Pixel under the scale transform means 15 grid units, so
							// the letter grows and shrinks with the icon size.
							using (var font = new Font("Times New Roman", 15f, FontStyle.Bold, GraphicsUnit.Pixel))
								g.DrawString("T", font, inkFill, 3.5f, 1f);
							break;
						case MenuIconKind.Select:
						case MenuIconKind.ShowSelectedOnly:
							MiniPointer(g, outline, paper, 6, 4); break;
						case MenuIconKind.Settings:
						case MenuIconKind.ViewOptions:
						case MenuIconKind.DesignViewPreferences:
						case MenuIconKind.BeamDesignerOptions:
							Gear(g, outline, concrete); break;
						case MenuIconKind.Help:
							g.FillEllipse(blueFill, 2, 2, 16, 16);
							using (var font = new Font("Tahoma", 12f, FontStyle.Bold, GraphicsUnit.Pixel))
							{
								// Subtracting half the measured width and height centres the "?"
								// on the circle centre at 10,10. MeasureString includes padding,
								// so the centring is approximate.
								var m = g.MeasureString("?", font);
								g.DrawString("?", font, Brushes.White, 10 - m.Width / 2f, 10 - m.Height / 2f);
							}
							break;
						case MenuIconKind.Update:
							CurvedArrow(g, green, true); break;
						case MenuIconKind.AddIn:
							Puzzle(g, outline, paleBlue); break;
						case MenuIconKind.Report:
						case MenuIconKind.QuantitiesData:
						case MenuIconKind.BeamDesignSummary:
							Document(g, outline, paper);
							// This draws four text lines, at y 8, 10.5, 13 and 15.5.
							for (int i = 0; i < 4; i++) g.DrawLine(blue, 6.5f, 8 + i * 2.5f, 14.5f, 8 + i * 2.5f);
							break;
						case MenuIconKind.Table:
							g.FillRectangle(paper, 2, 3, 16, 14); g.FillRectangle(paleBlue, 2, 3, 16, 3.5f);
							g.DrawRectangle(outline, 2, 3, 16, 14);
							// Row lines at y 6.5, 10 and 13.5 split the 14-unit-high table into
							// four rows of 3.5. The first row is filled pale blue as a header.
							for (int i = 1; i < 4; i++) g.DrawLine(outline, 2, 3 + i * 3.5f, 18, 3 + i * 3.5f);
							g.DrawLine(outline, 8, 3, 8, 17);
							break;
						case MenuIconKind.Sheet:
						case MenuIconKind.NewSheet:
							g.FillRectangle(paper, 2, 4, 16, 12); g.DrawRectangle(outline, 2, 4, 16, 12);
							g.DrawRectangle(blue, 12, 12, 5, 3);
							if (kind == MenuIconKind.NewSheet) PlusBadge(g, greenFill);
							break;
						case MenuIconKind.Viewport:
							g.FillRectangle(paper, 2, 4, 16, 12); g.DrawRectangle(outline, 2, 4, 16, 12);
							g.FillRectangle(paleBlue, 5, 7, 10, 6); g.DrawRectangle(blue, 5, 7, 10, 6);
							break;
						case MenuIconKind.PlanView:
						case MenuIconKind.NewPlanView:
						case MenuIconKind.WallCornersPlan:
						case MenuIconKind.DrawWallsPlan:
							DrawPlan(g, outline, blue, green, paper, paleBlue);
							if (kind == MenuIconKind.NewPlanView) PlusBadge(g, greenFill);
							break;
						case MenuIconKind.Elevation:
						case MenuIconKind.NewElevationView:
							g.FillRectangle(paper, 2, 3, 16, 14); g.DrawRectangle(outline, 2, 3, 16, 14);
							g.DrawLine(blue, 5, 17, 5, 6); g.DrawLine(blue, 15, 17, 15, 6);
							g.DrawLine(blue, 5, 6, 15, 6); g.DrawLine(blue, 5, 11.5f, 15, 11.5f);
							if (kind == MenuIconKind.NewElevationView) PlusBadge(g, greenFill);
							break;
						case MenuIconKind.Model3D:
						case MenuIconKind.New3DView:
						case MenuIconKind.Rendered3DView:
						case MenuIconKind.View:
						case MenuIconKind.WallCorners3D:
							// Rendered3DView gets concrete faces; the other 3D kinds get pale blue
							// faces.
							Box3D(g, outline, kind == MenuIconKind.Rendered3DView ? concrete : paleBlue);
							if (kind == MenuIconKind.New3DView) PlusBadge(g, greenFill);
							break;
						case MenuIconKind.Grid:
						case MenuIconKind.GridSystems:
						case MenuIconKind.GridVisibility:
						case MenuIconKind.AddGridLine:
							for (int i = 0; i < 3; i++)
							{
								// Three lines each way, at 4, 10 and 16, make a 3x3 grid.
								g.DrawLine(blue, 4 + i * 6, 2, 4 + i * 6, 18);
								g.DrawLine(blue, 2, 4 + i * 6, 18, 4 + i * 6);
							}
							if (kind == MenuIconKind.AddGridLine) PlusBadge(g, greenFill);
							break;
						case MenuIconKind.Beam:
							g.FillRectangle(concrete, 1.5f, 7.5f, 17, 5); g.DrawRectangle(outline, 1.5f, 7.5f, 17, 5);
							break;
						case MenuIconKind.Column:
							g.FillRectangle(concrete, 7.5f, 1.5f, 5, 17); g.DrawRectangle(outline, 7.5f, 1.5f, 5, 17);
							break;
						case MenuIconKind.Footing:
							g.FillRectangle(concrete, 8, 2, 4, 10); g.DrawRectangle(outline, 8, 2, 4, 10);
							g.FillRectangle(concrete, 2.5f, 12, 15, 5); g.DrawRectangle(outline, 2.5f, 12, 15, 5);
							break;
						case MenuIconKind.Slab:
							g.FillPolygon(concrete, P(2, 12, 7, 7, 18, 7, 13, 12)); g.DrawPolygon(outline, P(2, 12, 7, 7, 18, 7, 13, 12));
							g.DrawLines(outline, P(2, 12, 2, 14, 13, 14, 18, 9, 18, 7)); g.DrawLine(outline, 13, 12, 13, 14);
							break;
						case MenuIconKind.Wall:
							g.FillRectangle(concrete, 3, 3, 14, 14); g.DrawRectangle(outline, 3, 3, 14, 14);
							for (int i = 1; i < 4; i++) g.DrawLine(outline, 3, 3 + i * 3.5f, 17, 3 + i * 3.5f);
							break;
						case MenuIconKind.Roof:
						case MenuIconKind.DrawRoof:
							g.FillPolygon(orangeFill, P(1.5f, 11, 10, 3, 18.5f, 11)); g.DrawPolygon(outline, P(1.5f, 11, 10, 3, 18.5f, 11));
							g.FillRectangle(paper, 4, 11, 12, 7); g.DrawRectangle(outline, 4, 11, 12, 7);
							break;
						case MenuIconKind.Door:
							g.FillRectangle(orangeFill, 5, 2, 10, 16); g.DrawRectangle(outline, 5, 2, 10, 16);
							g.FillEllipse(inkFill, 12, 10, 1.8f, 1.8f);
							break;
						case MenuIconKind.Window:
							g.FillRectangle(paleBlue, 3, 3, 14, 14); g.DrawRectangle(outline, 3, 3, 14, 14);
							g.DrawLine(outline, 10, 3, 10, 17); g.DrawLine(outline, 3, 10, 17, 10);
							break;
						case MenuIconKind.Opening:
							g.FillRectangle(concrete, 2, 2, 16, 16); g.DrawRectangle(outline, 2, 2, 16, 16);
							g.FillRectangle(Brushes.White, 6, 6, 8, 8); g.DrawRectangle(outline, 6, 6, 8, 8);
							break;
						case MenuIconKind.Stair:
							// This ten-point outline makes four 4-unit steps that rise from left
							// to right.
							g.FillPolygon(concrete, P(2, 18, 2, 14, 6, 14, 6, 10, 10, 10, 10, 6, 14, 6, 14, 2, 18, 2, 18, 18));
							g.DrawPolygon(outline, P(2, 18, 2, 14, 6, 14, 6, 10, 10, 10, 10, 6, 14, 6, 14, 2, 18, 2, 18, 18));
							break;
						case MenuIconKind.Railing:
							g.DrawLine(outline, 2, 6, 18, 6); g.DrawLine(outline, 2, 17, 18, 17);
							// Five balusters stand at x 3, 6.5, 10, 13.5 and 17.
							for (int i = 0; i < 5; i++) g.DrawLine(blue, 3 + i * 3.5f, 6, 3 + i * 3.5f, 17);
							break;
						case MenuIconKind.JointNode:
						case MenuIconKind.EditJoints:
							g.FillEllipse(blueFill, 6, 6, 8, 8); g.DrawEllipse(outline, 6, 6, 8, 8); break;
						case MenuIconKind.JointRestraints:
							g.FillEllipse(blueFill, 7.5f, 2, 5, 5);
							g.FillPolygon(concrete, P(10, 7, 4, 15, 16, 15)); g.DrawPolygon(outline, P(10, 7, 4, 15, 16, 15));
							g.DrawLine(outline, 2, 17.5f, 18, 17.5f);
							break;
						case MenuIconKind.Diaphragm:
							g.FillPolygon(paleBlue, P(2, 13, 7, 7, 18, 7, 13, 13)); g.DrawPolygon(blue, P(2, 13, 7, 7, 18, 7, 13, 13));
							Cross(g, outline, 6, 8, 14, 12);
							break;
						default:
							// Any kind without a case lands here, so a new enum member still gets
							// some icon.
							DrawByFamily(g, name, outline, blue, green, orange, red, inkFill, paper, paleBlue, concrete, greenFill);
							break;
					}
				}
			}
			// By this point the Graphics, pens and brushes have been disposed; only the bitmap
			// survives.
			return icon;
		}

		/// <summary>
		/// Glyph for the kinds without their own case, chosen from the words in the kind name
		/// (Load, Mesh, Section, Toolbar, Design, Draw, Assign ...). A kind with no known word gets
		/// a page with its first letter.
		/// </summary>
		private static void DrawByFamily(Graphics g, string name, Pen outline, Pen blue, Pen green, Pen orange, Pen red,
			Brush inkFill, Brush paper, Brush paleBlue, Brush concrete, Brush greenFill)
		{
			// Each name takes the first branch it matches, so the order of these tests decides the
			// glyph. For example, a name containing both Load and Design gets the load arrows.
			if (name.StartsWith("Toolbar", StringComparison.Ordinal))
			{
				g.FillRectangle(paper, 1.4f, 2, 17.2f, 11); g.DrawRectangle(outline, 1.4f, 2, 17.2f, 11);
				// DrawToolbarStrip takes brushes, so temporary brushes are made from the pen
				// colours and disposed right after.
				using (var a = new SolidBrush(blue.Color)) using (var b = new SolidBrush(green.Color)) using (var c = new SolidBrush(orange.Color))
					DrawToolbarStrip(g, outline, concrete, a, b, c);
			}
			else if (name.Contains("PushOver"))
			{
				g.DrawLine(outline, 2, 18, 18, 18); g.DrawLine(outline, 2, 18, 2, 2);
				g.DrawBezier(blue, 2, 18, 6, 6, 10, 5, 18, 4);
			}
			else if (name.Contains("Load") || name.Contains("Force") && !name.Contains("Diagram") || name.Contains("Displacement") || name.Contains("Settlement"))
			{
				g.FillRectangle(concrete, 2, 14, 16, 4); g.DrawRectangle(outline, 2, 14, 16, 4);
				Arrow(g, red, 6, 3, 6, 12); Arrow(g, red, 14, 3, 14, 12);
			}
			else if (name.Contains("Diagram") || name.Contains("Reactions") || name.Contains("Plots") || name.Contains("Deformed") || name.Contains("Results"))
			{
				g.DrawLine(outline, 2, 10, 18, 10);
				// The V is filled first and then stroked with the same points, so the blue edge
				// lies over the fill.
				g.FillPolygon(paleBlue, P(2, 10, 10, 17, 18, 10));
				g.DrawLines(blue, P(2, 10, 10, 17, 18, 10));
				// Contains("Deformed") also matches "Undeformed", so those names reach this branch
				// and get an extra blue baseline.
				if (name.Contains("Undeformed")) g.DrawLine(blue, 2, 10, 18, 10);
			}
			else if (name.Contains("Mesh") || name.Contains("Divide") || name.Contains("Ribs"))
			{
				g.FillRectangle(paleBlue, 2, 2, 16, 16); g.DrawRectangle(outline, 2, 2, 16, 16);
				// Lines at 6, 10 and 14 split the 16-unit square into a 4x4 mesh.
				for (int i = 1; i < 4; i++)
				{
					g.DrawLine(blue, 2 + i * 4, 2, 2 + i * 4, 18);
					g.DrawLine(blue, 2, 2 + i * 4, 18, 2 + i * 4);
				}
			}
			else if (name.Contains("Section") || name.Contains("Catalog"))
			{
				g.FillPolygon(concrete, P(3, 2, 17, 2, 17, 5, 11.5f, 5, 11.5f, 15, 17, 15, 17, 18, 3, 18, 3, 15, 8.5f, 15, 8.5f, 5, 3, 5));
				g.DrawPolygon(outline, P(3, 2, 17, 2, 17, 5, 11.5f, 5, 11.5f, 15, 17, 15, 17, 18, 3, 18, 3, 15, 8.5f, 15, 8.5f, 5, 3, 5));
			}
			else if (name.Contains("Spring"))
			{
				g.DrawLines(blue, P(10, 2, 10, 4, 5, 6, 15, 8, 5, 10, 15, 12, 5, 14, 10, 16, 10, 18));
			}
			else if (name.Contains("Axes"))
			{
				Arrow(g, red, 4, 16, 17, 16); Arrow(g, green, 4, 16, 4, 3); Arrow(g, blue, 4, 16, 11, 9);
			}
			else if (name.Contains("Group"))
			{
				g.DrawRectangle(outline, 2, 2, 16, 16);
				g.FillRectangle(paleBlue, 4, 4, 5, 5); g.FillRectangle(paleBlue, 11, 4, 5, 5);
				g.FillRectangle(paleBlue, 4, 11, 5, 5); g.FillRectangle(paleBlue, 11, 11, 5, 5);
			}
			else if (name.Contains("Design") || name.Contains("Check") || name.Contains("Rebar") || name.Contains("Reinforcement"))
			{
				g.FillRectangle(concrete, 3, 3, 14, 14); g.DrawRectangle(outline, 3, 3, 14, 14);
				g.FillEllipse(inkFill, 5, 5, 2.4f, 2.4f); g.FillEllipse(inkFill, 12.6f, 5, 2.4f, 2.4f);
				g.FillEllipse(inkFill, 5, 12.6f, 2.4f, 2.4f); g.FillEllipse(inkFill, 12.6f, 12.6f, 2.4f, 2.4f);
				// Names starting with "Start" add a green right-pointing triangle over the
				// lower-right corner.
				if (name.StartsWith("Start", StringComparison.Ordinal)) { g.FillPolygon(greenFill, P(12, 11, 19, 15, 12, 19)); }
			}
			else if (name.Contains("Visibility") || name.Contains("Hide") || name.Contains("Show") || name.Contains("Transparency") || name.Contains("Display"))
			{
				g.FillEllipse(paper, 1.5f, 5, 17, 10); g.DrawEllipse(outline, 1.5f, 5, 17, 10);
				g.FillEllipse(inkFill, 7, 7, 6, 6);
				// Hide adds a red slash across the eye; the other words keep the plain eye.
				if (name.Contains("Hide")) g.DrawLine(red, 3, 17, 17, 3);
			}
			else if (name.Contains("Convert") || name.Contains("Extrude") || name.Contains("Replicate"))
			{
				g.DrawRectangle(outline, 2, 6, 6, 8); g.FillRectangle(paleBlue, 12, 6, 6, 8); g.DrawRectangle(blue, 12, 6, 6, 8);
				Arrow(g, green, 8.5f, 10, 11.5f, 10);
			}
			else if (name.StartsWith("Draw", StringComparison.Ordinal) || name.StartsWith("Quick", StringComparison.Ordinal) || name.Contains("Graphic"))
			{
				// MiniPencil needs a fill brush, so the orange pen's colour is turned into a
				// temporary one.
				using (var orangeFill = new SolidBrush(orange.Color))
				{
					g.DrawLine(blue, 2, 17, 14, 17); g.DrawLine(blue, 2, 17, 2, 8);
					MiniPencil(g, outline, orangeFill, inkFill, 7, 6);
				}
			}
			else if (name.StartsWith("Assign", StringComparison.Ordinal) || name.Contains("Properties") || name.Contains("Dimensions") || name.Contains("Modifiers") || name.Contains("Releases") || name.Contains("Offsets"))
			{
				g.FillRectangle(paper, 2, 2, 12, 15); g.DrawRectangle(outline, 2, 2, 12, 15);
				DrawCheckRow(g, outline, green, paleBlue, 4, true);
				MiniPointer(g, outline, paper, 11, 9);
			}
			else if (name.Contains("Story") || name.Contains("Block") || name.Contains("Plane"))
			{
				// Three stacked parallelograms move up 5 units each, so their bottom edges sit at
				// y 16, 11 and 6.
				for (int i = 0; i < 3; i++)
				{
					g.FillPolygon(paleBlue, P(2, 16 - i * 5, 6, 12 - i * 5, 18, 12 - i * 5, 14, 16 - i * 5));
					g.DrawPolygon(outline, P(2, 16 - i * 5, 6, 12 - i * 5, 18, 12 - i * 5, 14, 16 - i * 5));
				}
			}
			else
			{
				Document(g, outline, paper);
				using (var font = new Font("Tahoma", 8f, FontStyle.Bold, GraphicsUnit.Pixel))
				{
					// An enum's ToString is never empty, so this always has a character. An
					// undefined value prints as its number, giving a digit or a minus sign.
					string letter = name.Substring(0, 1);
					var m = g.MeasureString(letter, font);
					g.DrawString(letter, font, inkFill, 10.5f - m.Width / 2f, 11 - m.Height / 2f);
				}
			}
		}

		/// <summary>
		/// Draws an oblique cube: a 10x10 front square at 3,7, with top and side faces offset 4
		/// right and 4 up. All fills come before the outlines, so shared edges are not painted
		/// over.
		/// </summary>
		private static void Box3D(Graphics g, Pen outline, Brush face)
		{
			var front = P(3, 7, 13, 7, 13, 17, 3, 17);
			var top = P(3, 7, 7, 3, 17, 3, 13, 7);
			var side = P(13, 7, 17, 3, 17, 13, 13, 17);
			g.FillPolygon(face, front); g.FillPolygon(face, top); g.FillPolygon(face, side);
			g.DrawPolygon(outline, front); g.DrawPolygon(outline, top); g.DrawPolygon(outline, side);
		}
	}
}
