/*
 * Draws small menu icons with GDI+ on a 20-by-20 design grid that is scaled to the requested pixel
 * size. CreateFileTransfer makes a transparent premultiplied-ARGB bitmap and scales its Graphics
 * so every helper can use grid units. It then has Document draw a page, centres up to four
 * uppercase label characters on it, and adds an arrow that points down for inbound or up for
 * outbound. The other helpers draw shapes onto a caller's Graphics in the same grid units and
 * build their point arrays through P.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace MIBEZO
{
	internal static partial class MenuIconFactory
	{
		/// <summary>
		/// Static, so its entries are shared by every part of this partial class for the life of
		/// the process.
		/// </summary>
		private static readonly Dictionary<string, Image> Cache = new Dictionary<string, Image>();

		private static Bitmap CreateFileTransfer(string label, bool inbound, int size)
		{
			var icon = new Bitmap(size, size, PixelFormat.Format32bppPArgb);
			icon.SetResolution(96, 96);
			using (var g = Graphics.FromImage(icon))
			{
				g.SmoothingMode = SmoothingMode.AntiAlias;
				g.PixelOffsetMode = PixelOffsetMode.HighQuality;
				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
				g.Clear(Color.Transparent);

				// Maps grid units to pixels: size 16 gives 0.8, so the grid's far corner (20,20)
				// lands at pixel 16; size 32 gives 1.6.
				var scale = size / 20f;
				g.ScaleTransform(scale, scale);
				var ink = Color.FromArgb(52, 68, 82);
				var green = Color.FromArgb(72, 151, 99);
				var orange = Color.FromArgb(213, 132, 63);

				using (var outline = new Pen(ink, 1.45f))
				using (var inPen = new Pen(green, 1.85f))
				using (var outPen = new Pen(orange, 1.85f))
				using (var textBrush = new SolidBrush(ink))
				using (var fillBrush = new SolidBrush(Color.FromArgb(250, 251, 252)))
				{
					outline.StartCap = outline.EndCap = LineCap.Round;
					inPen.StartCap = inPen.EndCap = LineCap.Round;
					outPen.StartCap = outPen.EndCap = LineCap.Round;

					Document(g, outline, fillBrush);
					var text = label.ToUpperInvariant();
					// Keeps at most four characters so the text fits the page width; a null label
					// would throw at ToUpperInvariant.
					if (text.Length > 4) text = text.Substring(0, 4);
					using (var font = new Font("Tahoma", 6f, FontStyle.Bold, GraphicsUnit.Pixel))
					{
						var measured = g.MeasureString(text, font);
						// Subtracting half the measured width centres the text on x 10.5, the same
						// x as the arrow shaft.
						g.DrawString(text, font, textBrush, 10.5f - measured.Width / 2f, 12.2f);
					}
					// Inbound runs from y 3.2 to 11.2, so its head is at the bottom; outbound
					// reverses the ends to put the head on top.
					if (inbound)
						Arrow(g, inPen, 10.5f, 3.2f, 10.5f, 11.2f);
					else
						Arrow(g, outPen, 10.5f, 11.2f, 10.5f, 3.2f);
				}
			}
			return icon;
		}

		/// <summary>
		/// Pairs consecutive values into points; with an odd count, integer division drops the last
		/// value.
		/// </summary>
		private static PointF[] P(params float[] values)
		{
			var points = new PointF[values.Length / 2];
			for (int i = 0; i < points.Length; i++)
				points[i] = new PointF(values[i * 2], values[i * 2 + 1]);
			return points;
		}

		private static void Document(Graphics g, Pen outline, Brush fill)
		{
			// Five corners leave the top-right corner cut between (13,2) and (17,6); filling
			// before outlining keeps the outline visible.
			g.FillPolygon(fill, P(4, 2, 13, 2, 17, 6, 17, 18, 4, 18));
			g.DrawPolygon(outline, P(4, 2, 13, 2, 17, 6, 17, 18, 4, 18));
			// Draws the folded flap inside the cut corner.
			g.DrawLines(outline, P(13, 2, 13, 6, 17, 6));
		}
		private static void Arrow(Graphics g, Pen pen, float x1, float y1, float x2, float y2)
		{
			g.DrawLine(pen, x1, y1, x2, y2);
			// Each head stroke is 3.1 units long, set 0.65 radians either side of the shaft
			// direction. For a shaft from (10.5,3.2) to (10.5,11.2), a is π/2, so the strokes end
			// near (8.6,8.7) and (12.4,8.7).
			double a = Math.Atan2(y2 - y1, x2 - x1);
			g.DrawLine(pen, x2, y2, x2 - 3.1f * (float)Math.Cos(a - .65), y2 - 3.1f * (float)Math.Sin(a - .65));
			g.DrawLine(pen, x2, y2, x2 - 3.1f * (float)Math.Cos(a + .65), y2 - 3.1f * (float)Math.Sin(a + .65));
		}

		private static void MiniPencil(Graphics g, Pen ink, Brush orangeFill, Brush inkFill, float x, float y)
		{
			g.DrawLine(ink, x, y + 6.2f, x + 5.4f, y + .6f);
			g.FillPolygon(orangeFill, P(x + 4.6f, y - .2f, x + 7f, y - .4f, x + 6.4f, y + 2f));
			g.FillEllipse(inkFill, x - .4f, y + 5.4f, 1.8f, 1.8f);
		}
		private static void MiniPointer(Graphics g, Pen ink, Brush fill, float x, float y)
		{
			var tip = P(x, y, x + 5.6f, y + 4.4f, x + 3.2f, y + 4.8f, x + 4.6f, y + 8.8f, x + 2.8f, y + 9.2f, x + 1.6f, y + 5.2f, x, y + 6.8f);
			g.FillPolygon(fill, tip); g.DrawPolygon(ink, tip);
		}
		private static void Cross(Graphics g, Pen pen, float x1, float y1, float x2, float y2) { g.DrawLine(pen, x1, y1, x2, y2); g.DrawLine(pen, x2, y1, x1, y2); }
		private static void CurvedArrow(Graphics g, Pen pen, bool right)
		{
			// The head is a filled triangle in the pen's own colour, so it matches the arc.
			using (var headBrush = new SolidBrush(pen.Color))
			{
				if (right) { g.DrawArc(pen, 3, 5, 14, 11, 205, 230); g.FillPolygon(headBrush, P(15, 4, 19, 7, 14, 9)); }
				else { g.DrawArc(pen, 3, 5, 14, 11, 105, 230); g.FillPolygon(headBrush, P(5, 4, 1, 7, 6, 9)); }
			}
		}
		/// <summary>
		/// A full-size gear centred on the grid, with a white hole.
		/// </summary>
		private static void Gear(Graphics g, Pen outline, Brush fill) { MiniGear(g, outline, fill, Brushes.White, 10, 10, 9); }
		private static void DrawCheckRow(Graphics g, Pen box, Pen check, Brush checkFill, float y, bool checkedOn)
		{
			g.FillRectangle(Brushes.White, 2.4f, y, 5.2f, 5.2f);
			g.DrawRectangle(box, 2.4f, y, 5.2f, 5.2f);
			// The tick uses its own 1.55-wide round-capped pen that takes only the colour of
			// check.
			if (checkedOn)
				using (var tick = new Pen(check.Color, 1.55f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
					g.DrawLines(tick, new[] { new PointF(3.3f, y + 2.6f), new PointF(4.5f, y + 4.2f), new PointF(6.8f, y + 1.2f) });
			g.FillRectangle(checkFill, 9.2f, y + 1.6f, 8.4f, 2f);
		}
		private static void MiniGear(Graphics g, Pen outline, Brush fill, Brush hole, float cx, float cy, float radius)
		{
			var p = new PointF[24];
			for (int i = 0; i < 24; i++)
			{
				double angle = i * Math.PI / 12;
				// Vertices fall every 15 degrees, and each third one reaches the full radius,
				// giving eight tooth tips. With radius 9, the tips sit at 9 and the rest at 6.84.
				float r = i % 3 == 1 ? radius : radius * .76f;
				p[i] = new PointF(cx + (float)Math.Cos(angle) * r, cy + (float)Math.Sin(angle) * r);
			}
			g.FillPolygon(fill, p); g.DrawPolygon(outline, p);
			// The hole radius is about a third of the gear radius, 3.06 for radius 9.
			float r2 = radius * .34f;
			g.FillEllipse(hole, cx - r2, cy - r2, r2 * 2, r2 * 2);
			g.DrawEllipse(outline, cx - r2, cy - r2, r2 * 2, r2 * 2);
		}
		private static void DrawToolbarStrip(Graphics g, Pen outline, Brush plate, Brush a, Brush b, Brush c)
		{
			g.FillRectangle(plate, 1.4f, 14.4f, 17.2f, 4.4f);
			g.DrawRectangle(outline, 1.4f, 14.4f, 17.2f, 4.4f);
			g.FillRectangle(a, 3f, 15.2f, 2.8f, 2.8f); g.FillRectangle(b, 8.6f, 15.2f, 2.8f, 2.8f); g.FillRectangle(c, 14.2f, 15.2f, 2.8f, 2.8f);
		}
		private static void DrawPlan(Graphics g, Pen ink, Pen blue, Pen green, Brush paper, Brush paleBlue)
		{
			g.FillRectangle(paper, 2f, 3f, 16f, 14f); g.DrawRectangle(ink, 2f, 3f, 16f, 14f);
			g.DrawLine(blue, 2f, 10f, 11.2f, 10f); g.DrawLine(blue, 11.2f, 10f, 11.2f, 17f); g.FillRectangle(paleBlue, 12.4f, 4.4f, 4.4f, 4f);
			g.DrawRectangle(green, 12.4f, 4.4f, 4.4f, 4f);
		}
		private static void PlusBadge(Graphics g, Brush fill)
		{
			g.FillEllipse(fill, 13, 1, 6.6f, 6.6f);
			using (var white = new Pen(Color.White, 1.5f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
			{
				g.DrawLine(white, 14.3f, 4.3f, 18.3f, 4.3f); g.DrawLine(white, 16.3f, 2.3f, 16.3f, 6.3f);
			}
		}
		private static void Puzzle(Graphics g, Pen outline, Brush fill)
		{
			using (var path = new GraphicsPath())
			{
				// Sixteen corners trace a puzzle piece, with a tab on top and notches on the right
				// side and the bottom edge.
				path.AddPolygon(P(3, 5, 8, 5, 8, 3, 12, 3, 12, 5, 17, 5, 17, 10, 15, 10, 15, 14, 17, 14, 17, 18, 11, 18, 11, 16, 7, 16, 7, 18, 3, 18));
				path.CloseFigure();
				g.FillPath(fill, path); g.DrawPath(outline, path);
			}
		}
	}
}
