/*
 * Edits a stored plan underlay image through a PropertyGrid and asks for a real-world distance in
 * metres. PlanUnderlayPropertyModel clones the store record when it is built, edits working
 * fields, and writes to the store only in TryApply; RestoreSnapshot writes the clone's values
 * back. PlanUnderlayPropertyWindow hosts the model in a non-modal grid. Apply calls TryApply and
 * then the host commit, and closing without a successful Apply restores the snapshot. When the
 * record is locked at open, X and Y are shown read-only through PlanUnderlayReadOnlyDescriptor.
 * PlanUnderlayNumberConverter rounds displayed numbers to the global decimals setting, and
 * PlanUnderlayDistanceForm accepts only a positive metre value.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using MIBEZO.Classes.PlanView;

namespace MIBEZO
{
    /// <summary>PropertyGrid model — applies edits to the stored underlay image (Background).</summary>
    public sealed class PlanUnderlayPropertyModel : ICustomTypeDescriptor
    {
        private readonly string _id;
        /// <summary>
        /// Clone taken at open. TryApply compares against it to detect geometry changes and then
        /// refreshes it; RestoreSnapshot copies it back to the store.
        /// </summary>
        private readonly PlanUnderlayImage _snapshot;
        /// <summary>
        /// Base size is fixed at open and never updated, so Scale and Aspect always refer to the
        /// size the dialog started with. Sizes at or below 1e-9 fall back to 1 to avoid division by
        /// zero.
        /// </summary>
        private readonly double _baseW;
        private readonly double _baseH;
        private readonly bool _boundLocked; // record-level lock at dialog open
        private double _width;
        private double _height;
        private double _originX;
        private double _originY;
        private double _rotation;
        /// <summary>
        /// Set only when X or Y really changes. It selects the direct-origin branch in TryApply and
        /// is cleared after each successful apply.
        /// </summary>
        private bool _originEdited;

        private int _opacityPercent = 100;
        private bool _visible = true;
        private bool _proportions = true;

        public PlanUnderlayPropertyModel(string id)
        {
            _id = id;
            var im = PlanUnderlayStore.Find(id);
            // If the id is not in the store, a default image supplies the fields. TryApply looks
            // the id up again, so it then returns false.
            _snapshot = im != null ? im.Clone() : new PlanUnderlayImage();
            _baseW = _snapshot.WidthM > 1e-9 ? _snapshot.WidthM : 1d;
            _baseH = _snapshot.HeightM > 1e-9 ? _snapshot.HeightM : 1d;
            _boundLocked = _snapshot.Locked;

            _width = _snapshot.WidthM;
            _height = _snapshot.HeightM;
            _originX = _snapshot.OriginX;
            _originY = _snapshot.OriginY;
            _rotation = _snapshot.RotationDeg;
            // The store keeps opacity on a 0–255 scale and the grid shows a percent clamped to
            // 1..100. For example, 128 gives 128*100/255 = 50.2, which rounds to 50, while 0
            // becomes 1.
            int p = (int)Math.Round(_snapshot.Opacity * 100.0 / 255.0);
            if (p < 1) p = 1;
            if (p > 100) p = 100;
            _opacityPercent = p;
            _visible = _snapshot.Visible;
        }

        [Browsable(false)]
        public string ImageId => _id;

        [Browsable(false)]
        internal bool BoundLocked => _boundLocked;

        [LangCategory("Background", "الخلفية", "Подложка")]
        [LangDisplayName("Scale", "المقياس", "Масштаб")]
        [TypeConverter(typeof(PlanUnderlayNumberConverter))]
        public double Scale
        {
            // Scale is the current width over the base width. For example, a base of 20 m with a
            // current width of 30 m shows 1.5.
            get => _baseW > 1e-9 ? _width / _baseW : 1d;
            set
            {
                // Non-positive scales are ignored. Valid ones resize both sides from the base
                // size, whatever LockProportions says.
                if (value <= 0) return;
                _width = _baseW * value;
                _height = _baseH * value;
            }
        }

        [LangCategory("Background", "الخلفية", "Подложка")]
        [LangDisplayName("Width (m)", "العرض (م)", "Ширина (м)")]
        [TypeConverter(typeof(PlanUnderlayNumberConverter))]
        public double Width
        {
            get => _width;
            set
            {
                // A zero or negative width is dropped, so the grid shows the previous value again
                // after refresh.
                if (value <= 0) return;
                _width = value;
                // The height follows the base aspect, not the current ratio. With a 20×10 base
                // (aspect 2), setting width 30 gives height 15.
                if (_proportions)
                    _height = value / Aspect();
            }
        }

        [LangCategory("Background", "الخلفية", "Подложка")]
        [LangDisplayName("Height (m)", "الارتفاع (م)", "Высота (м)")]
        [TypeConverter(typeof(PlanUnderlayNumberConverter))]
        public double Height
        {
            get => _height;
            set
            {
                if (value <= 0) return;
                _height = value;
                // This mirrors Width. With a 20×10 base, height 15 gives width 15*2 = 30.
                if (_proportions)
                    _width = value * Aspect();
            }
        }

        [LangCategory("Background", "الخلفية", "Подложка")]
        [LangDisplayName("X (m)", "X (م)", "X (м)")]
        [TypeConverter(typeof(PlanUnderlayNumberConverter))]
        public double X
        {
            get => _originX;
            set
            {
                if (_boundLocked) return; // read-only when the record is locked
                if (Math.Abs(_originX - value) <= 1e-9) return; // no move when unchanged
                _originX = value;
                // Marks that TryApply should write the origin as entered instead of keeping the
                // centre fixed.
                _originEdited = true;
            }
        }

        [LangCategory("Background", "الخلفية", "Подложка")]
        [LangDisplayName("Y (m)", "Y (م)", "Y (м)")]
        [TypeConverter(typeof(PlanUnderlayNumberConverter))]
        public double Y
        {
            get => _originY;
            set
            {
                if (_boundLocked) return;
                if (Math.Abs(_originY - value) <= 1e-9) return;
                _originY = value;
                _originEdited = true;
            }
        }

        [LangCategory("Background", "الخلفية", "Подложка")]
        [LangDisplayName("Rotation °", "الدوران °", "Поворот °")]
        [TypeConverter(typeof(PlanUnderlayNumberConverter))]
        public double Rotation
        {
            get => _rotation;
            // Any value is accepted with no wrapping to 0..360, and TryApply stores it as is.
            set => _rotation = value;
        }

        [LangCategory("Background", "الخلفية", "Подложка")]
        [LangDisplayName("Lock proportions", "تثبيت النسبة", "Сохранять пропорции")]
        public bool LockProportions
        {
            get => _proportions;
            set => _proportions = value;
        }

        [LangCategory("Background", "الخلفية", "Подложка")]
        [LangDisplayName("Visible", "ظاهرة", "Видимость")]
        public bool Visible
        {
            get => _visible;
            set => _visible = value;
        }

        [LangCategory("Background", "الخلفية", "Подложка")]
        [LangDisplayName("Opacity %", "الشفافية %", "Прозрачность %")]
        public int Opacity
        {
            get => _opacityPercent;
            set
            {
                // The same 1..100 clamp as in the constructor. At 1 %, the stored opacity becomes
                // round(2.55) = 3, so the grid cannot make the image fully transparent.
                int p = value;
                if (p < 1) p = 1;
                if (p > 100) p = 100;
                _opacityPercent = p;
            }
        }

        /// <summary>
        /// Width-over-height ratio of the base size, used by the proportional Width and Height
        /// setters. A degenerate height or a ratio below 1e-6 yields 1.
        /// </summary>
        private double Aspect()
        {
            double a = _baseH > 1e-9 ? _baseW / _baseH : 1d;
            if (a < 1e-6) a = 1d;
            return a;
        }

        /// <summary>Writes the fields to the store. False = rejected input.</summary>
        public bool TryApply()
        {
            // Fetches the record again because it may have been removed since the dialog opened. A
            // missing record or a non-positive size rejects the whole apply and writes nothing.
            var im = PlanUnderlayStore.Find(_id);
            if (im == null || _width <= 0 || _height <= 0) return false;

            // Geometry: a position edit sets the edited origin directly;
            // a size/rotation edit applies about the fixed centre. A locked
            // record is changed only by size and rotation.
            bool geometryChanged = Math.Abs(_width - _snapshot.WidthM) > 1e-6
                                   || Math.Abs(_height - _snapshot.HeightM) > 1e-6
                                   || Math.Abs(_rotation - _snapshot.RotationDeg) > 1e-6;
            // With the record locked, size and rotation are written directly and the origin is
            // left as it was, so X/Y edits are never applied.
            if (_boundLocked)
            {
                im.WidthM = _width;
                im.HeightM = _height;
                im.RotationDeg = _rotation;
            }
            else if (_originEdited)
            {
                // An origin edit wins. Size, rotation and the typed origin are all written as
                // entered, with no centre adjustment.
                im.WidthM = _width;
                im.HeightM = _height;
                im.RotationDeg = _rotation;
                im.OriginX = _originX;
                im.OriginY = _originY;
            }
            else if (geometryChanged)
            {
                // Reached only when the record is unlocked, no origin was edited, and size or
                // rotation differs from the snapshot by more than 1e-6. Opacity and visibility
                // changes alone never touch geometry.
                PlanUnderlayStore.SetSizeAndRotationAboutCenter(im, _width, _height, _rotation);
            }

            // Percent is converted back to 0–255. For example, 50 gives 127.5, which Math.Round
            // (round-half-to-even) turns into 128.
            int p = _opacityPercent;
            if (p < 1) p = 1;
            if (p > 100) p = 100;
            im.Opacity = (int)Math.Round(p * 255.0 / 100.0);
            im.Visible = _visible;
            // Hiding the image that is currently selected also clears the store's selection.
            if (!im.Visible && string.Equals(PlanUnderlayStore.SelectedId, im.Id, StringComparison.Ordinal))
                PlanUnderlayStore.ClearSelection();

            // The snapshot becomes the committed state, so the next apply compares against it and
            // a later RestoreSnapshot returns to these values rather than the ones at open.
            _snapshot.WidthM = im.WidthM;
            _snapshot.HeightM = im.HeightM;
            _snapshot.RotationDeg = im.RotationDeg;
            _snapshot.OriginX = im.OriginX;
            _snapshot.OriginY = im.OriginY;
            _snapshot.Opacity = im.Opacity;
            _snapshot.Visible = im.Visible;
            // Working fields are reloaded from the record so the grid shows whatever
            // SetSizeAndRotationAboutCenter actually stored, including any origin it moved.
            _width = im.WidthM;
            _height = im.HeightM;
            _rotation = im.RotationDeg;
            _originX = im.OriginX;
            _originY = im.OriginY;
            _originEdited = false;
            return true;
        }

        /// <summary>
        /// Writes every snapshot field, including Locked, back to the record. It does nothing if
        /// the record has left the store.
        /// </summary>
        public void RestoreSnapshot()
        {
            var im = PlanUnderlayStore.Find(_id);
            if (im == null || _snapshot == null) return;
            im.OriginX = _snapshot.OriginX;
            im.OriginY = _snapshot.OriginY;
            im.WidthM = _snapshot.WidthM;
            im.HeightM = _snapshot.HeightM;
            im.RotationDeg = _snapshot.RotationDeg;
            im.Opacity = _snapshot.Opacity;
            im.Locked = _snapshot.Locked;
            im.Visible = _snapshot.Visible;
        }

        /// <summary>
        /// All descriptor members except GetProperties and GetPropertyOwner forward to the
        /// type-level TypeDescriptor, so attributes, converter and events behave as for an ordinary
        /// class.
        /// </summary>
        AttributeCollection ICustomTypeDescriptor.GetAttributes() => TypeDescriptor.GetAttributes(GetType());
        string ICustomTypeDescriptor.GetClassName() => TypeDescriptor.GetClassName(GetType());
        string ICustomTypeDescriptor.GetComponentName() => TypeDescriptor.GetComponentName(this, true);
        TypeConverter ICustomTypeDescriptor.GetConverter() => TypeDescriptor.GetConverter(GetType());
        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent() => TypeDescriptor.GetDefaultEvent(GetType());
        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty() => TypeDescriptor.GetDefaultProperty(GetType());
        object ICustomTypeDescriptor.GetEditor(Type editorBaseType) => TypeDescriptor.GetEditor(GetType(), editorBaseType);
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents() => TypeDescriptor.GetEvents(GetType());
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes) => TypeDescriptor.GetEvents(GetType(), attributes);
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties() => ((ICustomTypeDescriptor)this).GetProperties(null);

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            // Only browsable properties are listed, which hides ImageId and BoundLocked. The lock
            // state comes from the value captured at open and is not re-read from the store.
            var baseCol = TypeDescriptor.GetProperties(GetType(), attributes);
            bool locked = _boundLocked;
            var list = new System.Collections.Generic.List<PropertyDescriptor>();
            for (int i = 0; i < baseCol.Count; i++)
            {
                var pd = baseCol[i];
                if (!pd.IsBrowsable) continue;
                // X and Y are wrapped as read-only for a locked record. Their setters also return
                // early, so both layers block position edits.
                bool readOnlyPos = locked && (pd.Name == "X" || pd.Name == "Y");
                list.Add(readOnlyPos ? new PlanUnderlayReadOnlyDescriptor(pd) : pd);
            }
            return new PropertyDescriptorCollection(list.ToArray());
        }

        /// <summary>
        /// The model is its own property owner, so descriptor get/set calls act on this instance.
        /// </summary>
        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd) => this;
    }

    /// <summary>Double in the current locale, clamped to the Decimals setting.</summary>
    public sealed class PlanUnderlayNumberConverter : DoubleConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture,
            object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is double d)
            {
                // The decimals setting is clamped to 0..6 before rounding.
                int dp = Myglobals.RoundingL;
                if (dp < 0) dp = 0;
                if (dp > 6) dp = 6;
                double rounded = Math.Round(d, dp);
                // Trailing zeros are dropped. With 3 decimals the format is "0.###", so 2.5 shows
                // as "2.5" and 2.0 as "2". Parsing from string is left to DoubleConverter.
                string fmt = dp == 0 ? "0" : "0." + new string('#', dp);
                var ci = culture ?? CultureInfo.CurrentCulture;
                return rounded.ToString(fmt, ci);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>Delegates to the inner descriptor but always read-only (locked object).</summary>
    internal sealed class PlanUnderlayReadOnlyDescriptor : PropertyDescriptor
    {
        private readonly PropertyDescriptor _inner;
        /// <summary>
        /// The base constructor copies the inner descriptor's name and attributes, so category and
        /// display name still appear.
        /// </summary>
        public PlanUnderlayReadOnlyDescriptor(PropertyDescriptor inner) : base(inner) => _inner = inner;
        public override bool IsReadOnly => true;
        public override TypeConverter Converter => _inner.Converter;
        public override Type ComponentType => _inner.ComponentType;
        public override Type PropertyType => _inner.PropertyType;
        public override bool CanResetValue(object component) => false;
        public override object GetValue(object component) => _inner.GetValue(component);
        public override void ResetValue(object component) { }
        /// <summary>
        /// Writes and resets are ignored, so the grid cannot change a wrapped property even if it
        /// tries.
        /// </summary>
        public override void SetValue(object component, object value) { }
        public override bool ShouldSerializeValue(object component) => false;
    }

    /// <summary>Non-modal Background properties window; changes are committed with the Apply button.</summary>
    public sealed class PlanUnderlayPropertyWindow : Form
    {
        private readonly MainForm _host;
        private readonly PropertyGrid _grid;
        private readonly PlanUnderlayPropertyModel _model;
        /// <summary>
        /// Becomes true after the first successful apply and stays true. Closing after later
        /// unapplied edits then skips the restore.
        /// </summary>
        private bool _applied;

        public PlanUnderlayPropertyWindow(MainForm host, string id)
        {
            _host = host;
            _model = new PlanUnderlayPropertyModel(id);
            this.Text = UiLang.T("Background properties", "خصائص الخلفية", "Свойства подложки");
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(340, 460);
            Font = new Font(SystemFonts.MessageBoxFont.FontFamily, 9f);

            // Language setting 1 switches the form to right-to-left layout; the grid is switched
            // separately below.
            if (Myglobals.TheLanguage == 1)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }

            _grid = new PropertyGrid
            {
                Dock = DockStyle.Fill,
                ToolbarVisible = true,
                HelpVisible = false,
                PropertySort = PropertySort.Categorized,
                SelectedObject = _model
            };
            // The refresh is posted with BeginInvoke so it runs after the grid finishes its edit.
            // Derived values such as Height under locked proportions, or Scale, then repaint.
            // Exceptions during the refresh are swallowed.
            _grid.PropertyValueChanged += (s, e) =>
            {
                if (!_grid.IsHandleCreated) return;
                try
                {
                    _grid.BeginInvoke(new Action(() =>
                    {
                        try { _grid.Refresh(); } catch { }
                    }));
                }
                catch { }
            };
            if (Myglobals.TheLanguage == 1) _grid.RightToLeft = RightToLeft.Yes;
            Controls.Add(_grid);

            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            var apply = new Button { Text = UiLang.Apply, Width = 90, Height = 28, Top = 6, Left = 140 };
            apply.Click += (s, e) => OnApply();
            var close = new Button { Text = UiLang.Close, Width = 90, Height = 28, Top = 6, Left = 238 };
            close.Click += (s, e) => Close();
            bottom.Controls.Add(apply);
            bottom.Controls.Add(close);
            Controls.Add(bottom);

            // Enter applies and Escape goes through Close, which reaches OnFormClosing and its
            // restore check.
            AcceptButton = apply;
            CancelButton = close;

            Load += (s, e) =>
            {
                try { _grid.ExpandAllGridItems(); } catch { }
            };
        }

        public void RefreshGrid()
        {
            try { _grid.Refresh(); } catch { }
        }

        /// <summary>
        /// Rejected input leaves the window open and _applied unchanged. A failure in the host
        /// commit is swallowed after the store has already been updated.
        /// </summary>
        private void OnApply()
        {
            if (_model == null || !_model.TryApply()) return;
            _applied = true;
            try
            {
                if (_host != null)
                    _host.CommitPlanUnderlayFromPropertyGrid();
            }
            catch { }
        }

        /// <summary>Restores the snapshot when closed without Apply.</summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Put back the snapshot only if no apply has succeeded.
            if (!_applied && _model != null)
                _model.RestoreSnapshot();
            base.OnFormClosing(e);
        }
    }

    /// <summary>Distance between two picks — metres.</summary>
    public sealed class PlanUnderlayDistanceForm : Form
    {
        /// <summary>
        /// Set only when OK is accepted with a valid value; otherwise it keeps its default 0.
        /// </summary>
        public double Metres { get; private set; }
        private readonly TextBox _metres = new TextBox();

        public PlanUnderlayDistanceForm(double measuredMetres)
        {
            this.Text = UiLang.T("Image scale", "مقياس الصورة", "Масштаб изображения");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 108);
            Font = new Font(SystemFonts.MessageBoxFont.FontFamily, 9f);

            if (Myglobals.TheLanguage == 1)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }

            Controls.Add(new Label
            {
                Left = 12,
                Top = 16,
                Width = 200,
                Height = 18,
                Text = UiLang.T("Actual distance (m)", "المسافة الفعلية (م)", "Фактическое расстояние (м)")
            });
            _metres.Left = 214;
            _metres.Top = 12;
            _metres.Width = 130;
            // Pre-filled with the measured distance to at most three decimals in the current
            // culture, which TryMetres parses back first.
            _metres.Text = measuredMetres.ToString("0.###", System.Globalization.CultureInfo.CurrentCulture);
            Controls.Add(_metres);

            var ok = new Button { Left = 154, Top = 64, Width = 90, Height = 28, Text = UiLang.Ok };
            ok.Click += (s, e) => OnOk();
            Controls.Add(ok);
            AcceptButton = ok;

            var cancel = new Button { Left = 252, Top = 64, Width = 90, Height = 28, Text = UiLang.Cancel };
            // Setting DialogResult closes the form when it is shown modally, leaving Metres unset.
            cancel.Click += (s, e) => { DialogResult = DialogResult.Cancel; };
            Controls.Add(cancel);
            CancelButton = cancel;
        }

        private void OnOk()
        {
            double v;
            // Unparsable, zero or negative input shows an error and keeps the dialog open.
            if (!TryMetres(_metres.Text, out v) || v <= 0)
            {
                UiLang.MsgError("Enter a distance greater than zero.",
                    "أدخل مسافة أكبر من صفر.",
                    "Введите расстояние больше нуля.");
                return;
            }
            Metres = v;
            DialogResult = DialogResult.OK;
        }

        private static bool TryMetres(string text, out double value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(text)) return false;
            text = text.Trim();
            // The current culture is tried first, then the invariant culture. In a culture whose
            // decimal separator is a comma, "2.5" fails the first parse, because Float does not
            // allow group separators, and the second parse then reads it as 2.5.
            if (double.TryParse(text, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.CurrentCulture, out value))
                return true;
            return double.TryParse(text, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out value);
        }
    }
}
