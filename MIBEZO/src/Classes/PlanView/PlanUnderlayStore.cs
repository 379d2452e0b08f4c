using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using MIBEZO.Classes.ViewHosting;

namespace MIBEZO.Classes.PlanView
{
    /// <summary>
    /// The plan underlay images of the project: raster pictures placed under the plan of one story
    /// (origin = the picture's lower-left corner in model metres, size in metres, turned by
    /// RotationDeg about the origin, Opacity 0..255). Bitmaps are cached by ContentKey (the source
    /// file path), so clearing the records for a new project keeps already loaded pictures.
    /// </summary>
    public static class PlanUnderlayStore
    {
        private static readonly List<PlanUnderlayImage> Images = new List<PlanUnderlayImage>();
        private static readonly Dictionary<string, Bitmap> Cache = new Dictionary<string, Bitmap>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Id of the selected underlay, or null.</summary>
        public static string SelectedId;

        /// <summary>Share of the visible plan a new or fitted picture covers.</summary>
        private const double FitFill = 0.6;

        public static PlanUnderlayImage Find(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            for (int i = 0; i < Images.Count; i++)
                if (string.Equals(Images[i].Id, id, StringComparison.Ordinal)) return Images[i];
            return null;
        }

        /// <summary>Fills list with the underlays of the story, in drawing order.</summary>
        public static void ForStory(int story, List<PlanUnderlayImage> list)
        {
            list.Clear();
            for (int i = 0; i < Images.Count; i++)
                if (Images[i].Story == story) list.Add(Images[i]);
        }

        public static void Remove(string id)
        {
            Images.RemoveAll(im => string.Equals(im.Id, id, StringComparison.Ordinal));
            if (string.Equals(SelectedId, id, StringComparison.Ordinal)) SelectedId = null;
        }

        public static void ClearSelection()
        {
            SelectedId = null;
        }

        /// <summary>Drops every record (new or opened project); loaded bitmaps stay cached.</summary>
        public static void ClearImagesKeepCache()
        {
            Images.Clear();
            SelectedId = null;
        }

        /// <summary>Copy of every record, for undoing a dialog.</summary>
        public static List<PlanUnderlayImage> Snapshot()
        {
            var copy = new List<PlanUnderlayImage>(Images.Count);
            foreach (PlanUnderlayImage im in Images) copy.Add(im.Clone());
            return copy;
        }

        /// <summary>Puts back the records of a Snapshot.</summary>
        public static void Restore(List<PlanUnderlayImage> snapshot)
        {
            Images.Clear();
            if (snapshot != null)
                foreach (PlanUnderlayImage im in snapshot) Images.Add(im.Clone());
            if (Find(SelectedId) == null) SelectedId = null;
        }

        /// <summary>
        /// Loads a picture file as a new underlay of the story, sized to cover part of the visible
        /// plan at its own aspect ratio. The caller places it afterwards.
        /// </summary>
        public static bool TryAddFromFile(string path, int story, out PlanUnderlayImage img, out string error)
        {
            img = null;
            error = null;
            Bitmap bmp;
            try
            {
                bmp = LoadBitmap(path);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
            if (bmp == null || bmp.Width < 1 || bmp.Height < 1)
            {
                error = null;
                return false;
            }
            string key = Path.GetFullPath(path);
            Bitmap old;
            if (Cache.TryGetValue(key, out old) && !ReferenceEquals(old, bmp)) old.Dispose();
            Cache[key] = bmp;

            img = new PlanUnderlayImage
            {
                Id = Guid.NewGuid().ToString("N"),
                Story = story,
                Name = Path.GetFileName(path),
                Opacity = 255,
                Visible = true,
                Locked = false,
                ContentKey = key,
                WidthM = bmp.Width / 100.0,
                HeightM = bmp.Height / 100.0
            };
            Images.Add(img);
            FitToView(img);
            return true;
        }

        /// <summary>The picture of an underlay, loaded from its source file on first use; null if missing.</summary>
        public static Bitmap BitmapOf(PlanUnderlayImage img)
        {
            if (img == null || string.IsNullOrEmpty(img.ContentKey)) return null;
            Bitmap bmp;
            if (Cache.TryGetValue(img.ContentKey, out bmp)) return bmp;
            try
            {
                bmp = File.Exists(img.ContentKey) ? LoadBitmap(img.ContentKey) : null;
            }
            catch
            {
                bmp = null;
            }
            // A missing file is remembered as null so it is not searched for on every repaint.
            Cache[img.ContentKey] = bmp;
            return bmp;
        }

        private static Bitmap LoadBitmap(string path)
        {
            // A copy is kept so the file is not held open.
            using (Image src = Image.FromFile(path))
                return new Bitmap(src);
        }

        /// <summary>
        /// Centres the picture in the visible plan and sizes it to cover part of it, keeping the
        /// picture's aspect ratio and rotation.
        /// </summary>
        public static void FitToView(PlanUnderlayImage img)
        {
            if (img == null) return;
            double z = Myglobals.Zoom2d;
            if (Math.Abs(z) < 1e-12) return;
            int w = Myglobals.BitampWidth2d > 0 ? Myglobals.BitampWidth2d : 800;
            int h = Myglobals.BitampHight2d > 0 ? Myglobals.BitampHight2d : 600;
            double viewW = w / Math.Abs(z), viewH = h / Math.Abs(z);
            double cx = (w * 0.5 - Myglobals.startX2d) / z;
            double cy = (Myglobals.startY2d - h * 0.5) / z;

            Bitmap bmp = BitmapOf(img);
            double aspect = bmp != null && bmp.Height > 0 ? bmp.Width / (double)bmp.Height
                : (img.HeightM > 1e-9 ? img.WidthM / img.HeightM : 1.0);
            if (aspect < 1e-6) aspect = 1.0;
            double width = viewW * FitFill;
            double height = width / aspect;
            if (height > viewH * FitFill)
            {
                height = viewH * FitFill;
                width = height * aspect;
            }
            img.WidthM = width;
            img.HeightM = height;
            SetCentre(img, cx, cy);
        }

        /// <summary>Changes size and rotation while the picture's centre stays where it is.</summary>
        public static void SetSizeAndRotationAboutCenter(PlanUnderlayImage img, double widthM, double heightM, double rotationDeg)
        {
            if (img == null) return;
            double cx, cy;
            GetCentre(img, out cx, out cy);
            img.WidthM = widthM;
            img.HeightM = heightM;
            img.RotationDeg = rotationDeg;
            SetCentre(img, cx, cy);
        }

        private static void GetCentre(PlanUnderlayImage img, out double cx, out double cy)
        {
            double t = img.RotationDeg * Math.PI / 180.0;
            double hw = img.WidthM * 0.5, hh = img.HeightM * 0.5;
            cx = img.OriginX + hw * Math.Cos(t) - hh * Math.Sin(t);
            cy = img.OriginY + hw * Math.Sin(t) + hh * Math.Cos(t);
        }

        private static void SetCentre(PlanUnderlayImage img, double cx, double cy)
        {
            double t = img.RotationDeg * Math.PI / 180.0;
            double hw = img.WidthM * 0.5, hh = img.HeightM * 0.5;
            img.OriginX = cx - (hw * Math.Cos(t) - hh * Math.Sin(t));
            img.OriginY = cy - (hw * Math.Sin(t) + hh * Math.Cos(t));
        }

        /// <summary>
        /// Scales the picture about the first pick so the two picked points lie KnownMetres apart;
        /// with straighten it is also turned about that point to rotation 0. False when the picks
        /// coincide or the underlay is missing.
        /// </summary>
        public static bool TryCalibrate(string id, double x1, double y1, double x2, double y2, double knownMetres, bool straighten)
        {
            PlanUnderlayImage img = Find(id);
            if (img == null || knownMetres <= 1e-9) return false;
            double d = Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
            if (d < 1e-9) return false;
            double f = knownMetres / d;
            img.OriginX = x1 + (img.OriginX - x1) * f;
            img.OriginY = y1 + (img.OriginY - y1) * f;
            img.WidthM *= f;
            img.HeightM *= f;
            if (straighten && Math.Abs(img.RotationDeg) > 1e-9)
            {
                double t = -img.RotationDeg * Math.PI / 180.0;
                double dx = img.OriginX - x1, dy = img.OriginY - y1;
                img.OriginX = x1 + dx * Math.Cos(t) - dy * Math.Sin(t);
                img.OriginY = y1 + dx * Math.Sin(t) + dy * Math.Cos(t);
                img.RotationDeg = 0;
            }
            return true;
        }

        /// <summary>
        /// Topmost visible underlay of the selected story under the plan screen point.
        /// </summary>
        public static bool TryHit(int screenX, int screenY, out PlanUnderlayImage hit)
        {
            hit = null;
            double z = Myglobals.Zoom2d;
            if (Math.Abs(z) < 1e-12) return false;
            double wx = (screenX - Myglobals.startX2d) / z;
            double wy = (Myglobals.startY2d - screenY) / z;
            for (int i = Images.Count - 1; i >= 0; i--)
            {
                PlanUnderlayImage im = Images[i];
                if (!im.Visible || im.Story != Myglobals.SelectedStory) continue;
                double t = -im.RotationDeg * Math.PI / 180.0;
                double dx = wx - im.OriginX, dy = wy - im.OriginY;
                double u = dx * Math.Cos(t) - dy * Math.Sin(t);
                double v = dx * Math.Sin(t) + dy * Math.Cos(t);
                if (u >= 0 && u <= im.WidthM && v >= 0 && v <= im.HeightM)
                {
                    hit = im;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Draws the visible underlays of the selected story into the plan bitmap (before the
        /// model), the selected one with an outline.
        /// </summary>
        public static void Paint()
        {
            if (Images.Count == 0) return;
            PictureBox box = ViewRenderTargets.PlanBaseOr(MainForm.TryGetMainForm());
            if (box == null || box.Image == null) return;
            double z = Myglobals.Zoom2d;
            if (Math.Abs(z) < 1e-12) return;
            using (Graphics g = Graphics.FromImage(box.Image))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBilinear;
                foreach (PlanUnderlayImage im in Images)
                {
                    if (!im.Visible || im.Story != Myglobals.SelectedStory) continue;
                    if (im.WidthM <= 1e-9 || im.HeightM <= 1e-9) continue;
                    PointF[] corners = ScreenCorners(im, z);
                    Bitmap bmp = BitmapOf(im);
                    if (bmp != null)
                    {
                        // DrawImage takes the upper-left, upper-right and lower-left corners.
                        PointF[] dest = { corners[3], corners[2], corners[0] };
                        float alpha = Math.Max(0, Math.Min(255, im.Opacity)) / 255f;
                        using (var attrs = new ImageAttributes())
                        {
                            var cm = new ColorMatrix { Matrix33 = alpha };
                            attrs.SetColorMatrix(cm);
                            try
                            {
                                g.DrawImage(bmp, dest, new RectangleF(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel, attrs);
                            }
                            catch (OverflowException) { }
                            catch (ArgumentException) { }
                        }
                    }
                    else
                    {
                        // A missing picture still shows where it sits.
                        using (var pen = new Pen(Color.Gray, 1f) { DashStyle = DashStyle.Dash })
                            g.DrawPolygon(pen, corners);
                    }
                    if (string.Equals(im.Id, SelectedId, StringComparison.Ordinal))
                    {
                        using (var pen = new Pen(Color.DodgerBlue, 2f))
                            g.DrawPolygon(pen, corners);
                    }
                }
            }
        }

        /// <summary>Screen corners: lower-left, lower-right, upper-right, upper-left.</summary>
        private static PointF[] ScreenCorners(PlanUnderlayImage im, double z)
        {
            double t = im.RotationDeg * Math.PI / 180.0;
            double c = Math.Cos(t), s = Math.Sin(t);
            double[,] local = { { 0, 0 }, { im.WidthM, 0 }, { im.WidthM, im.HeightM }, { 0, im.HeightM } };
            var pts = new PointF[4];
            for (int k = 0; k < 4; k++)
            {
                double wx = im.OriginX + local[k, 0] * c - local[k, 1] * s;
                double wy = im.OriginY + local[k, 0] * s + local[k, 1] * c;
                pts[k] = new PointF((float)(Myglobals.startX2d + wx * z), (float)(Myglobals.startY2d - wy * z));
            }
            return pts;
        }

        /// <summary>Writes the PLANBG_V1 tag and the lines ReadBody takes back.</summary>
        public static void Write(TextWriter w)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            w.WriteLine("PLANBG_V1");
            w.WriteLine(Images.Count.ToString(inv));
            foreach (PlanUnderlayImage im in Images)
                w.WriteLine(string.Join("\t", im.Id, im.Story.ToString(inv), im.Name, im.OriginX.ToString("R", inv),
                    im.OriginY.ToString("R", inv), im.WidthM.ToString("R", inv), im.HeightM.ToString("R", inv),
                    im.RotationDeg.ToString("R", inv), im.Opacity.ToString(inv), im.Visible.ToString(),
                    im.Locked.ToString(), im.ContentKey));
        }

        /// <summary>
        /// Reads the PLANBG_V1 block of a project file: a count line, then one tab-separated line
        /// per underlay (id, story, name, originX, originY, width, height, rotation, opacity,
        /// visible, locked, source file). Unreadable lines are skipped.
        /// </summary>
        public static void ReadBody(Func<string> readLine)
        {
            ClearImagesKeepCache();
            CultureInfo inv = CultureInfo.InvariantCulture;
            string head = readLine();
            int count;
            if (head == null || !int.TryParse(head.Trim(), NumberStyles.Integer, inv, out count) || count < 0) return;
            for (int i = 0; i < count; i++)
            {
                string line = readLine();
                if (line == null) break;
                string[] f = line.Split('\t');
                if (f.Length < 12) continue;
                var im = new PlanUnderlayImage { Id = f[0], Name = f[2], ContentKey = f[11] };
                int story, opacity;
                double ox, oy, w, h, r;
                bool visible, locked;
                if (!int.TryParse(f[1], NumberStyles.Integer, inv, out story)
                    || !double.TryParse(f[3], NumberStyles.Float, inv, out ox)
                    || !double.TryParse(f[4], NumberStyles.Float, inv, out oy)
                    || !double.TryParse(f[5], NumberStyles.Float, inv, out w)
                    || !double.TryParse(f[6], NumberStyles.Float, inv, out h)
                    || !double.TryParse(f[7], NumberStyles.Float, inv, out r)
                    || !int.TryParse(f[8], NumberStyles.Integer, inv, out opacity)
                    || !bool.TryParse(f[9], out visible)
                    || !bool.TryParse(f[10], out locked))
                    continue;
                if (string.IsNullOrEmpty(im.Id)) im.Id = Guid.NewGuid().ToString("N");
                im.Story = story;
                im.OriginX = ox;
                im.OriginY = oy;
                im.WidthM = w;
                im.HeightM = h;
                im.RotationDeg = r;
                im.Opacity = opacity;
                im.Visible = visible;
                im.Locked = locked;
                Images.Add(im);
            }
        }
    }
}
