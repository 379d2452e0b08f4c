/*
 * Two modal dialogs that edit the background images kept in PlanUnderlayStore. The list dialog
 * snapshots the whole store when it is built. It edits the selected story's images live and
 * re-renders the plan through DROWcls.Render2d. It restores the snapshot on close unless OK, Add
 * image or calibration set the commit flag; Add and calibration close with Yes or Retry and leave
 * ids and lengths in public properties for the caller. The properties dialog clones one image and
 * applies its text boxes only in OnOk, except opacity, which changes live; on any other close it
 * copies the clone's fields back. In both dialogs a _loading flag stops event handlers from
 * writing back while code fills the controls.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using MIBEZO.Classes.PlanView;

namespace MIBEZO
{
    // Plan background image.
    //
    // The image sits behind the current story, and beams, walls, slabs and
    // lines draw on top of it.
    public sealed class PlanUnderlayForm : Form
    {
        /// <summary>
        /// Copy of every store image, taken in the constructor. OnFormClosing hands it back to
        /// PlanUnderlayStore.Restore when no commit happened, which undoes live edits, removals and
        /// fits.
        /// </summary>
        private readonly System.Collections.Generic.List<MIBEZO.Classes.PlanView.PlanUnderlayImage> _backup;
        /// <summary>
        /// Images of the selected story, filled by RefreshList. List box entries are added in the
        /// same order, so a list index is also an index into this list, which Selected relies on.
        /// </summary>
        private readonly System.Collections.Generic.List<MIBEZO.Classes.PlanView.PlanUnderlayImage> _story =
            new System.Collections.Generic.List<MIBEZO.Classes.PlanView.PlanUnderlayImage>();

        private readonly ListBox _list = new ListBox();
        private readonly Label _storyLabel = new Label();
        private readonly CheckBox _visible = new CheckBox();
        private readonly TrackBar _opacity = new TrackBar();
        private readonly Label _opacityValue = new Label();
        private readonly TextBox _x = new TextBox();
        private readonly TextBox _y = new TextBox();
        private readonly TextBox _width = new TextBox();
        private readonly TextBox _height = new TextBox();
        private readonly TextBox _rotation = new TextBox();
        private readonly CheckBox _lockAspect = new CheckBox();
        private readonly TextBox _known = new TextBox();
        private readonly CheckBox _straighten = new CheckBox();

        /// <summary>
        /// True while code sets control values, so CheckedChanged, ValueChanged and CommitFields do
        /// not treat those values as user edits.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Set by OnOk, AddImage and BeginCalibrate; while it is false, closing restores _backup.
        /// </summary>
        private bool _commit;
        /// <summary>
        /// Set by Redraw. A cancelled close re-renders only if the plan was already drawn with live
        /// edits, so the restored state appears on screen.
        /// </summary>
        private bool _redrawn;

        /// <summary>True when the image set changed and the caller must redraw.</summary>
        public bool Changed { get; private set; }

        /// <summary>Id of the image to interactively place after OK (Add image).</summary>
        public string PlaceImageId { get; private set; }

        /// <summary>Id of the image to calibrate after OK (Calibrate from a length).</summary>
        public string CalibrateImageId { get; private set; }

        /// <summary>Known real length, in metres, for calibration.</summary>
        public double KnownLengthMetres { get; private set; }

        /// <summary>
        /// When checked, calibration also makes the two clicked points horizontal ("straighten").
        /// </summary>
        public bool Straighten { get; private set; }

        public PlanUnderlayForm()
        {
            // Taken before any control or handler exists, so every change made through this dialog
            // comes after the snapshot and can be undone.
            _backup = PlanUnderlayStore.Snapshot();

            Text = UiLang.T("Plan background image", "صورة خلفية للبلان", "Фоновое изображение плана");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(480, 548);
            Font = new Font(SystemFonts.MessageBoxFont.FontFamily, 9f);

            // With TheLanguage 1 the whole dialog is mirrored right to left, including the
            // hard-coded Left positions below.
            if (Myglobals.TheLanguage == 1)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }

            var info = new Label
            {
                Left = 12,
                Top = 10,
                Width = 456,
                Height = 36,
                Text = UiLang.T(
                    "The image sits behind the current story. Beams, walls, slabs, and lines draw on top of it.",
                    "تظهر الصورة خلف المنسوب الحالي. الجوائز والجدران والبلاطات والخطوط تُرسم فوقها.",
                    "Изображение лежит под текущим этажом. Балки, стены, плиты и линии рисуются поверх него.")
            };
            Controls.Add(info);

            _storyLabel.Left = 12;
            _storyLabel.Top = 48;
            _storyLabel.Width = 456;
            _storyLabel.Height = 18;
            Controls.Add(_storyLabel);

            _list.Left = 12;
            _list.Top = 70;
            _list.Width = 456;
            _list.Height = 96;
            // Each selection change refills the boxes and slider from the newly selected image.
            _list.SelectedIndexChanged += delegate { LoadFields(); };
            Controls.Add(_list);

            var addBtn = new Button
            {
                Left = 12,
                Top = 172,
                Width = 110,
                Height = 26,
                Text = UiLang.T("Add image…", "إضافة صورة…", "Добавить…")
            };
            addBtn.Click += delegate { AddImage(); };
            Controls.Add(addBtn);

            var removeBtn = new Button
            {
                Left = 128,
                Top = 172,
                Width = 110,
                Height = 26,
                Text = UiLang.T("Remove", "حذف", "Удалить")
            };
            removeBtn.Click += delegate { RemoveSelected(); };
            Controls.Add(removeBtn);

            _visible.Left = 12;
            _visible.Top = 208;
            _visible.Width = 220;
            _visible.Text = UiLang.T("Visible", "ظاهرة", "Показывать");
            _visible.CheckedChanged += delegate
            {
                // Skipped while LoadFields sets Checked from the image, so simply selecting an
                // image does not mark Changed or redraw.
                if (_loading) return;
                PlanUnderlayImage img = Selected();
                if (img == null) return;
                img.Visible = _visible.Checked;
                Changed = true;
                Redraw();
            };
            Controls.Add(_visible);

            var opLabel = new Label
            {
                Left = 12,
                Top = 240,
                Width = 90,
                Height = 18,
                Text = UiLang.T("Opacity", "الشفافية", "Прозрачность")
            };
            Controls.Add(opLabel);

            _opacity.Left = 108;
            _opacity.Top = 232;
            _opacity.Width = 250;
            _opacity.Height = 32;
            _opacity.Minimum = 5;
            _opacity.Maximum = 100;
            _opacity.TickFrequency = 10;
            _opacity.Value = 70;
            _opacity.ValueChanged += delegate
            {
                // The percent label updates even while loading, so it always matches the slider.
                _opacityValue.Text = _opacity.Value.ToString(CultureInfo.CurrentCulture) + "%";
                if (_loading) return;
                PlanUnderlayImage img = Selected();
                if (img == null) return;
                // Converts percent to 0–255 alpha. For example, 70% gives 70*255/100 = 178.5,
                // which Math.Round (half to even) makes 178; LoadFields maps 178 back to 69.8,
                // shown as 70.
                img.Opacity = (int)Math.Round((_opacity.Value * 255.0) / 100.0);
                // There is no redraw here. The plan renders on MouseUp or KeyUp, not on every
                // value step while the slider is dragged.
                Changed = true;
            };
            _opacity.MouseUp += delegate { if (!_loading) Redraw(); };
            _opacity.KeyUp += delegate { if (!_loading) Redraw(); };
            Controls.Add(_opacity);

            _opacityValue.Left = 364;
            _opacityValue.Top = 240;
            _opacityValue.Width = 50;
            _opacityValue.Height = 18;
            _opacityValue.Text = "70%";
            Controls.Add(_opacityValue);

            // Each AddField call places a caption label and its text box in one row; both columns
            // share the same vertical positions.
            AddField(UiLang.T("X (m)", "X (م)", "X (м)"), _x, 12, 274);
            AddField(UiLang.T("Y (m)", "Y (م)", "Y (м)"), _y, 246, 274);
            AddField(UiLang.T("Width (m)", "العرض (م)", "Ширина (м)"), _width, 12, 304);
            AddField(UiLang.T("Height (m)", "الارتفاع (م)", "Высота (м)"), _height, 246, 304);
            AddField(UiLang.T("Rotation °", "الدوران °", "Поворот °"), _rotation, 12, 334);

            _lockAspect.Left = 246;
            _lockAspect.Top = 334;
            _lockAspect.Width = 210;
            _lockAspect.Text = UiLang.T("Lock proportions", "تثبيت النسبة", "Сохранять пропорции");
            // Checked by default, so editing width or height also rescales the other side to keep
            // the proportions.
            _lockAspect.Checked = true;
            Controls.Add(_lockAspect);

            var hint = new Label
            {
                Left = 12,
                Top = 364,
                Width = 300,
                Height = 18,
                Text = UiLang.T(
                    "Lower-left corner of the image.",
                    "الركن السفلي الأيسر للصورة.",
                    "Левый нижний угол изображения.")
            };
            Controls.Add(hint);

            var fitBtn = new Button
            {
                Left = 318,
                Top = 360,
                Width = 150,
                Height = 26,
                Text = UiLang.T("Fit to view", "ملاءمة العرض", "По виду")
            };
            fitBtn.Click += delegate { FitSelected(); };
            Controls.Add(fitBtn);

            var lenLabel = new Label
            {
                Left = 12,
                Top = 404,
                Width = 200,
                Height = 18,
                Text = UiLang.T("Known length (m)", "طول معروف (م)", "Известная длина (м)")
            };
            Controls.Add(lenLabel);

            _known.Left = 214;
            _known.Top = 400;
            _known.Width = 70;
            _known.Text = "1";
            Controls.Add(_known);

            _straighten.Left = 12;
            _straighten.Top = 430;
            _straighten.Width = 456;
            _straighten.Text = UiLang.T(
                "Straighten: make the two points horizontal",
                "تعديل الميل: اجعل النقطتين أفقيتين",
                "Выровнять: сделать две точки горизонтальными");
            _straighten.Checked = false;
            Controls.Add(_straighten);

            var calBtn = new Button
            {
                Left = 12,
                Top = 458,
                Width = 280,
                Height = 28,
                Text = UiLang.T("Click two points on the plan…", "انقر نقطتين على البلان…", "Две точки на плане…")
            };
            calBtn.Click += delegate { BeginCalibrate(); };
            Controls.Add(calBtn);

            var okBtn = new Button
            {
                Left = 268,
                Top = 508,
                Width = 94,
                Height = 28,
                Text = UiLang.Ok
            };
            okBtn.Click += delegate { OnOk(); };
            Controls.Add(okBtn);
            AcceptButton = okBtn;

            var cancelBtn = new Button
            {
                Left = 370,
                Top = 508,
                Width = 94,
                Height = 28,
                Text = UiLang.Cancel
            };
            // Closing with Cancel leaves _commit false, so OnFormClosing restores the snapshot.
            // Escape and the title-bar close follow the same path.
            cancelBtn.Click += delegate { DialogResult = DialogResult.Cancel; };
            Controls.Add(cancelBtn);
            CancelButton = cancelBtn;

            // Leaving a number box applies the scale / size / position change.
            foreach (TextBox box in new[] { _x, _y, _width, _height, _rotation })
            {
                // Copy of the loop variable, so each Leave handler compares its own box.
                var local = box;
                // Only leaving the width or height box passes fromSize true, which lets the
                // proportion lock adjust the other size. X, Y and rotation are committed as typed.
                local.Leave += delegate { CommitFields(local == _width || local == _height); };
            }

            // RefreshList(null) runs on Load, so the last image of the story starts selected.
            Load += delegate { RefreshList(null); };
        }

        private void AddImage()
        {
            // A story number below 1 means no story is selected, so there is nothing to attach the
            // image to.
            if (Myglobals.SelectedStory < 1)
            {
                UiLang.MsgError("Select a story in the plan view first.", "اختر منسوبًا في عرض البلان أولًا.", "Сначала выберите этаж на плане.");
                return;
            }
            using (var dialog = new OpenFileDialog())
            {
                dialog.Filter = UiLang.T("Images (*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff",
                    "صور (*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff",
                    "Изображения (*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff");
                dialog.Title = UiLang.T("Plan background image", "صورة خلفية للبلان", "Фоновое изображение плана");
                if (dialog.ShowDialog(this) != DialogResult.OK) return;

                PlanUnderlayImage img;
                string err;
                // On success the image is already added to the store for the selected story.
                // Because _commit is set below, the snapshot is not restored and the image stays.
                if (!PlanUnderlayStore.TryAddFromFile(dialog.FileName, Myglobals.SelectedStory, out img, out err))
                {
                    // A non-empty error text from the store is shown unchanged for every language;
                    // otherwise a fixed per-language message is used.
                    UiLang.MsgError(string.IsNullOrEmpty(err)
                        ? "Could not open the image."
                        : err, string.IsNullOrEmpty(err)
                        ? "تعذر فتح الصورة."
                        : err, string.IsNullOrEmpty(err)
                        ? "Не удалось открыть изображение."
                        : err);
                    return;
                }

                // The dialog closes with Yes, and the caller uses PlaceImageId to place the new
                // image. Any other live edits made earlier in the dialog are kept as well.
                Changed = true;
                PlaceImageId = img.Id;
                _commit = true;
                DialogResult = DialogResult.Yes;
            }
        }

        private void RemoveSelected()
        {
            // Removal acts on the store at once; a cancelled close brings the image back through
            // Restore.
            PlanUnderlayImage img = Selected();
            if (img == null) return;
            PlanUnderlayStore.Remove(img.Id);
            Changed = true;
            // No id is passed, so the list falls back to selecting the last remaining image.
            RefreshList(null);
            Redraw();
        }

        private void FitSelected()
        {
            // Pending box text is stored first, without the proportion lock, so FitToView works on
            // the image as currently shown. LoadFields then shows the fitted values.
            CommitFields(false);
            PlanUnderlayImage img = Selected();
            if (img == null) return;
            PlanUnderlayStore.FitToView(img);
            Changed = true;
            LoadFields();
            Redraw();
        }

        private void BeginCalibrate()
        {
            // Pending box text is committed first: _commit is set below, so values typed but not
            // yet applied would otherwise be lost when the dialog closes.
            CommitFields(false);
            PlanUnderlayImage img = Selected();
            if (img == null)
            {
                UiLang.MsgError("Add an image first.", "أضف صورة أولًا.", "Сначала добавьте изображение.");
                return;
            }
            double known;
            // The length must parse and be greater than zero; an empty entry, 0 or a negative
            // value is rejected before the dialog closes.
            if (!TryParse(_known.Text, out known) || known <= 0)
            {
                UiLang.MsgError(
                    "Enter the real length, in metres, between the two points you will click.",
                    "أدخل الطول الحقيقي بالمتر بين النقطتين اللتين ستنقرهما.",
                    "Введите реальную длину в метрах между двумя точками.");
                return;
            }
            CalibrateImageId = img.Id;
            KnownLengthMetres = known;
            Straighten = _straighten.Checked;
            _commit = true;
            // Retry tells the caller to start two-point calibration using CalibrateImageId,
            // KnownLengthMetres and Straighten.
            DialogResult = DialogResult.Retry;
        }

        private void OnOk()
        {
            // Enter reaches OK without the box losing focus, so a focused size box keeps the lock.
            CommitFields(ActiveControl == _width || ActiveControl == _height);
            _commit = true;
            DialogResult = DialogResult.OK;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Every close without commit, including Cancel, Escape and the title bar, puts the
            // whole store back to the state it had when the dialog opened.
            if (!_commit) PlanUnderlayStore.Restore(_backup);
            if (!_commit && _redrawn) Redraw();
            base.OnFormClosing(e);
        }

        private void AddField(string caption, TextBox box, int left, int top)
        {
            var lab = new Label
            {
                Left = left,
                Top = top + 3,
                Width = 88,
                Height = 18,
                Text = caption
            };
            Controls.Add(lab);

            box.Left = left + 90;
            box.Top = top;
            box.Width = 120;
            Controls.Add(box);
        }

        /// <summary>
        /// Shows the story number, or its level name when DROWcls.levelName has a non-empty entry
        /// at that index.
        /// </summary>
        private void RefreshStoryCaption()
        {
            int story = Myglobals.SelectedStory;
            string name = story.ToString(CultureInfo.CurrentCulture);
            // The bounds check covers a story beyond the name array, and story 0 or below never
            // uses a name.
            if (DROWcls.levelName != null && story > 0 && story < DROWcls.levelName.Length
                && !string.IsNullOrEmpty(DROWcls.levelName[story]))
            {
                name = DROWcls.levelName[story];
            }
            _storyLabel.Text = UiLang.T("Story: ", "المنسوب: ", "Этаж: ") + name;
        }

        private void RefreshList(string selectId)
        {
            RefreshStoryCaption();
            _loading = true;
            _list.Items.Clear();
            // Filled for the currently selected story. The loop below builds the list entries from
            // it in order.
            PlanUnderlayStore.ForStory(Myglobals.SelectedStory, _story);
            int sel = -1;
            for (int i = 0; i < _story.Count; i++)
            {
                // Unnamed images are shown with the fixed text "Image", which is not translated.
                _list.Items.Add(string.IsNullOrEmpty(_story[i].Name) ? "Image" : _story[i].Name);
                if (selectId != null && string.Equals(_story[i].Id, selectId, StringComparison.Ordinal)) sel = i;
            }
            // With no id, or an id that is not found, the last entry is chosen; for example, three
            // images and null select index 2. An empty list leaves nothing selected.
            if (sel < 0 && _list.Items.Count > 0) sel = _list.Items.Count - 1;
            // Setting SelectedIndex raises SelectedIndexChanged, which calls LoadFields. The
            // explicit call below also covers an empty list, where no event fires and the boxes
            // must be cleared and disabled.
            if (sel >= 0) _list.SelectedIndex = sel;
            _loading = false;
            LoadFields();
        }

        private PlanUnderlayImage Selected()
        {
            int i = _list.SelectedIndex;
            // Returns null when nothing is selected or the index is outside _story, so every
            // caller checks for null.
            if (i < 0 || i >= _story.Count) return null;
            return _story[i];
        }

        private void LoadFields()
        {
            _loading = true;
            PlanUnderlayImage img = Selected();
            // With no selection, every editing control except the lock checkbox is disabled.
            bool on = img != null;
            _visible.Enabled = on;
            _opacity.Enabled = on;
            _x.Enabled = on;
            _y.Enabled = on;
            _width.Enabled = on;
            _height.Enabled = on;
            _rotation.Enabled = on;
            if (!on)
            {
                _x.Text = _y.Text = _width.Text = _height.Text = _rotation.Text = "";
                _loading = false;
                return;
            }
            _visible.Checked = img.Visible;
            // Converts alpha back to percent and clamps it into the slider's 5–100 range, because
            // TrackBar.Value throws outside Minimum and Maximum. For example, alpha 0 gives 0%,
            // which is shown as 5.
            int pct = (int)Math.Round(img.Opacity * 100.0 / 255.0);
            if (pct < _opacity.Minimum) pct = _opacity.Minimum;
            if (pct > _opacity.Maximum) pct = _opacity.Maximum;
            _opacity.Value = pct;
            _opacityValue.Text = pct.ToString(CultureInfo.CurrentCulture) + "%";
            _x.Text = Format(img.OriginX);
            _y.Text = Format(img.OriginY);
            _width.Text = Format(img.WidthM);
            _height.Text = Format(img.HeightM);
            _rotation.Text = Format(img.RotationDeg);
            _loading = false;
        }

        private void CommitFields(bool fromSize)
        {
            // Returns at once while fields are being filled, and when no image is selected.
            if (_loading) return;
            PlanUnderlayImage img = Selected();
            if (img == null) return;

            double x, y, w, h, r;
            // If any box fails to parse, or width or height is 1e-6 or less, every typed value is
            // discarded and the boxes reload from the image.
            if (!TryParse(_x.Text, out x) || !TryParse(_y.Text, out y) ||
                !TryParse(_width.Text, out w) || w <= 1e-6 || !TryParse(_height.Text, out h) || h <= 1e-6 ||
                !TryParse(_rotation.Text, out r))
            {
                LoadFields();
                return;
            }

            // The lock applies only when a size box triggered the commit. Leaving X, Y or rotation
            // never rescales the image.
            if (_lockAspect.Checked && fromSize)
            {
                // The ratio comes from the bitmap's pixel size when one is loaded; otherwise it
                // uses the image's current metric width and height.
                System.Drawing.Bitmap bmp = PlanUnderlayStore.BitmapOf(img);
                double aspect = bmp != null && bmp.Height > 0
                    ? bmp.Width / (double)bmp.Height
                    : img.WidthM / img.HeightM;
                // Guards against a zero ratio, which would make h = w / aspect divide by zero.
                if (aspect < 1e-6) aspect = 1.0;
                // Height follows width by default; if the height box changed more, invert.
                if (Math.Abs(w - img.WidthM) >= Math.Abs(h - img.HeightM))
                    h = w / aspect;
                else
                    w = h * aspect;
            }

            // Exact comparison: the image counts as moved only if a parsed value differs from the
            // stored one. Changed and the redraw depend on this.
            bool moved = x != img.OriginX || y != img.OriginY || w != img.WidthM || h != img.HeightM || r != img.RotationDeg;
            img.OriginX = x;
            img.OriginY = y;
            img.WidthM = w;
            img.HeightM = h;
            img.RotationDeg = r;
            // Only the size boxes are rewritten, because only the lock can alter w or h. This is
            // done under _loading so the new text is not taken as an edit.
            if (moved)
            {
                Changed = true;
                _loading = true;
                _width.Text = Format(w);
                _height.Text = Format(h);
                _loading = false;
                Redraw();
            }
        }

        /// <summary>
        /// Renders the plan through a new DROWcls instance. Any exception from rendering is caught
        /// here and does not leave the event handler.
        /// </summary>
        private void Redraw()
        {
            _redrawn = true;
            try
            {
                new DROWcls().Render2d();
            }
            catch
            {
            }
        }

        private static string Format(double value)
        {
            // Shows up to three decimals with the current culture's separator; for example,
            // 1.23456 becomes "1.235" and 2 becomes "2".
            return value.ToString("0.###", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Tries the current culture first, then the invariant culture. On a comma-decimal culture,
        /// "1.5" fails the first parse (Float does not allow group separators) and then reads as
        /// 1.5 from the invariant parse.
        /// </summary>
        private static bool TryParse(string text, out double value)
        {
            value = 0.0;
            if (string.IsNullOrWhiteSpace(text)) return false;
            text = text.Trim();
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value)) return true;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }

    // Properties of the selected background: size (visual scale), position,
    // rotation, opacity, and lock proportions.
    public sealed class PlanUnderlayPropertiesForm : Form
    {
        /// <summary>
        /// Clone of the image at open. OnFormClosing restores from it, and OnOk uses it as the
        /// baseline for deciding what changed.
        /// </summary>
        private readonly MIBEZO.Classes.PlanView.PlanUnderlayImage _backup;
        /// <summary>
        /// The image is looked up again by id in each handler rather than held, so if it is no
        /// longer in the store, each handler skips its work.
        /// </summary>
        private readonly string _id;
        // Set until LoadFields has run: under Mono the slider reports its clamped value when its
        // handle is made, before Load, and that value must not reach the image.
        private bool _loading = true;
        private bool _commit;
        private bool _redrawn;
        /// <summary>
        /// Width and height at open, treated as scale 1. A size of 1e-9 or less is replaced by 1.0
        /// in the constructor, so divisions by these values stay finite.
        /// </summary>
        private double _baseW;
        private double _baseH;
        private readonly TextBox _x = new TextBox();
        private readonly TextBox _y = new TextBox();
        private readonly TextBox _width = new TextBox();
        private readonly TextBox _height = new TextBox();
        private readonly TextBox _scale = new TextBox();
        private readonly TextBox _rotation = new TextBox();
        private readonly TrackBar _opacity = new TrackBar();
        private readonly CheckBox _lock = new CheckBox();

        public bool Changed { get; private set; }

        public PlanUnderlayPropertiesForm(string id)
        {
            _id = id;
            PlanUnderlayImage cur = PlanUnderlayStore.Find(id);
            // An unknown id gets a default image as its backup, so later code can read _backup
            // without a null check.
            _backup = cur != null ? cur.Clone() : new MIBEZO.Classes.PlanView.PlanUnderlayImage();
            _baseW = _backup.WidthM > 1e-9 ? _backup.WidthM : 1.0;
            _baseH = _backup.HeightM > 1e-9 ? _backup.HeightM : 1.0;

            Text = UiLang.T("Background properties", "خصائص الخلفية", "Свойства подложки");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 240);
            Font = new Font(SystemFonts.MessageBoxFont.FontFamily, 9f);
            if (Myglobals.TheLanguage == 1)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }

            AddField(UiLang.T("Scale", "المقياس", "Масштаб"), _scale, 12, 16);
            AddField(UiLang.T("Width (m)", "العرض (م)", "Ширина (м)"), _width, 12, 48);
            AddField(UiLang.T("Height (m)", "الارتفاع (م)", "Высота (м)"), _height, 214, 48);
            AddField(UiLang.T("X (m)", "X (م)", "X (м)"), _x, 12, 80);
            AddField(UiLang.T("Y (m)", "Y (م)", "Y (м)"), _y, 214, 80);
            AddField(UiLang.T("Rotation °", "الدوران °", "Поворот °"), _rotation, 12, 112);
            _lock.Left = 214;
            _lock.Top = 114;
            _lock.Width = 190;
            _lock.Text = UiLang.T("Lock proportions", "تثبيت النسبة", "Сохранять пропорции");
            _lock.Checked = true;
            Controls.Add(_lock);

            Controls.Add(new Label
            {
                Left = 12,
                Top = 156,
                Width = 90,
                Height = 18,
                Text = UiLang.T("Opacity", "الشفافية", "Прозрачность")
            });
            _opacity.Left = 108;
            _opacity.Top = 148;
            _opacity.Width = 280;
            _opacity.Minimum = 5;
            _opacity.Maximum = 100;
            _opacity.TickFrequency = 10;
            // Opacity is the only value written to the image live; it is put back on cancel like
            // the others.
            _opacity.ValueChanged += delegate
            {
                if (_loading) return;
                PlanUnderlayImage img = PlanUnderlayStore.Find(_id);
                if (img == null) return;
                img.Opacity = (int)Math.Round((_opacity.Value * 255.0) / 100.0);
                Changed = true;
            };
            // Only MouseUp redraws here; keyboard changes to the slider show up after the dialog
            // closes.
            _opacity.MouseUp += delegate { if (!_loading) Redraw(); };
            Controls.Add(_opacity);

            var ok = new Button { Left = 214, Top = 196, Width = 90, Height = 28, Text = UiLang.Ok };
            ok.Click += delegate { OnOk(); };
            Controls.Add(ok);
            AcceptButton = ok;
            var cancel = new Button { Left = 312, Top = 196, Width = 90, Height = 28, Text = UiLang.Cancel };
            cancel.Click += delegate { DialogResult = DialogResult.Cancel; };
            Controls.Add(cancel);
            CancelButton = cancel;

            // These Leave handlers only rewrite the other text boxes; none of them writes to the
            // image. The image is changed only in OnOk.
            _scale.Leave += delegate { ApplyScaleBox(); };
            _width.Leave += delegate { ApplySizeBox(true); };
            _height.Leave += delegate { ApplySizeBox(false); };
            Load += delegate { LoadFields(); };
        }

        /// <summary>
        /// Copies back only origin, size, rotation and opacity from the clone; other fields of the
        /// image are not touched.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!_commit)
            {
                PlanUnderlayImage img = PlanUnderlayStore.Find(_id);
                if (img != null && _backup != null)
                {
                    img.OriginX = _backup.OriginX;
                    img.OriginY = _backup.OriginY;
                    img.WidthM = _backup.WidthM;
                    img.HeightM = _backup.HeightM;
                    img.RotationDeg = _backup.RotationDeg;
                    img.Opacity = _backup.Opacity;
                }
            }
            if (!_commit && _redrawn) Redraw();
            base.OnFormClosing(e);
        }

        private void AddField(string caption, TextBox box, int left, int top)
        {
            Controls.Add(new Label { Left = left, Top = top + 3, Width = 88, Height = 18, Text = caption });
            box.Left = left + 90;
            box.Top = top;
            box.Width = 100;
            Controls.Add(box);
        }

        private void LoadFields()
        {
            _loading = true;
            PlanUnderlayImage img = PlanUnderlayStore.Find(_id);
            if (img == null) { _loading = false; return; }
            _x.Text = Fmt(img.OriginX);
            _y.Text = Fmt(img.OriginY);
            _width.Text = Fmt(img.WidthM);
            _height.Text = Fmt(img.HeightM);
            _rotation.Text = Fmt(img.RotationDeg);
            // Scale is measured against the size at open, so it starts at 1. A 4 m image that has
            // been widened to 6 m shows 1.5.
            _scale.Text = Fmt(_baseW > 1e-9 ? img.WidthM / _baseW : 1.0);
            int pct = (int)Math.Round(img.Opacity * 100.0 / 255.0);
            if (pct < _opacity.Minimum) pct = _opacity.Minimum;
            if (pct > _opacity.Maximum) pct = _opacity.Maximum;
            _opacity.Value = pct;
            // A locked image keeps its position: X and Y become read-only, and OnOk ignores them.
            _x.ReadOnly = img.Locked;
            _y.ReadOnly = img.Locked;
            _loading = false;
        }

        private void ApplyScaleBox()
        {
            if (_loading) return;
            double s;
            // An unparsable scale, zero or a negative scale leaves the boxes unchanged.
            if (!TryD(_scale.Text, out s) || s <= 0) return;
            _loading = true;
            // Both sides scale by the same factor from the base size, so proportions hold whatever
            // the lock says; for example, base 4×3 with scale 2 gives 8×6.
            _width.Text = Fmt(_baseW * s);
            _height.Text = Fmt(_baseH * s);
            _loading = false;
        }

        private void ApplySizeBox(bool fromWidth)
        {
            if (_loading) return;
            double w, h;
            // The lock ratio comes from the size at open, not from the bitmap or from the boxes.
            // With base 4×3, a width of 10 gives height 10/1.333 = 7.5 and scale 2.5.
            if (!TryD(_width.Text, out w) || w <= 0 || !TryD(_height.Text, out h) || h <= 0) return;
            if (_lock.Checked)
            {
                double aspect = _baseH > 1e-9 ? _baseW / _baseH : 1.0;
                if (aspect < 1e-6) aspect = 1.0;
                if (fromWidth) h = w / aspect; else w = h * aspect;
            }
            _loading = true;
            _width.Text = Fmt(w);
            _height.Text = Fmt(h);
            // Scale follows width only, so with the lock off a height-only edit leaves the scale
            // box unchanged.
            _scale.Text = Fmt(_baseW > 1e-9 ? w / _baseW : 1.0);
            _loading = false;
        }

        private void OnOk()
        {
            PlanUnderlayImage img = PlanUnderlayStore.Find(_id);
            // If the image is no longer in the store, the dialog closes as cancelled.
            if (img == null) { DialogResult = DialogResult.Cancel; return; }
            // Enter reaches OK without the box losing focus, so the focused box is applied here;
            // an untouched scale box is not.
            if (ActiveControl == _scale && _scale.Text != Fmt(img.WidthM / _baseW)) ApplyScaleBox();
            else if (ActiveControl == _width) ApplySizeBox(true);
            else if (ActiveControl == _height) ApplySizeBox(false);
            double x, y, w, h, r;
            // Any unparsable box, or a width or height of 0 or less, keeps the dialog open with an
            // error and changes nothing.
            if (!TryD(_x.Text, out x) || !TryD(_y.Text, out y) ||
                !TryD(_width.Text, out w) || w <= 0 || !TryD(_height.Text, out h) || h <= 0 ||
                !TryD(_rotation.Text, out r))
            {
                UiLang.MsgError("Enter a positive width and height.", "أدخل عرضًا وارتفاعًا موجبين.", "Введите положительные ширину и высоту.");
                return;
            }
            // A position edit counts only when the image is not locked and X or Y differs from the
            // backup by more than 1e-6.
            bool posChanged = !img.Locked &&
                (Math.Abs(x - _backup.OriginX) > 1e-6 || Math.Abs(y - _backup.OriginY) > 1e-6);
            bool sizeChanged = Math.Abs(w - _backup.WidthM) > 1e-6 || Math.Abs(h - _backup.HeightM) > 1e-6 ||
                               Math.Abs(r - _backup.RotationDeg) > 1e-6;
            // A locked image takes the new size and rotation directly, and its origin is not
            // touched.
            if (img.Locked)
            {
                img.WidthM = w;
                img.HeightM = h;
                img.RotationDeg = r;
            }
            else if (posChanged)
            {
                img.WidthM = w;
                img.HeightM = h;
                img.RotationDeg = r;
                img.OriginX = x;
                img.OriginY = y;
            }
            else if (sizeChanged)
            {
                // Size or rotation alone goes through the store method instead of the fields, so
                // the origin is computed there.
                PlanUnderlayStore.SetSizeAndRotationAboutCenter(img, w, h, r);
            }
            // Opacity is always rewritten from the slider, even when it did not move.
            int pct = _opacity.Value;
            img.Opacity = (int)Math.Round(pct * 255.0 / 100.0);
            // Changed compares the final values against the backup, so a live opacity change that
            // ends at its original value does not count.
            if (posChanged || sizeChanged || img.Opacity != _backup.Opacity) Changed = true;
            _commit = true;
            DialogResult = DialogResult.OK;
        }

        private void Redraw()
        {
            _redrawn = true;
            try
            {
                new DROWcls().Render2d();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same format as the list dialog: up to three decimals in the current culture.
        /// </summary>
        private static string Fmt(double value) { return value.ToString("0.###", CultureInfo.CurrentCulture); }

        /// <summary>
        /// Current culture first, then invariant, so a point decimal is accepted on any culture.
        /// </summary>
        private static bool TryD(string text, out double value)
        {
            value = 0.0;
            if (string.IsNullOrWhiteSpace(text)) return false;
            text = text.Trim();
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value)) return true;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}
