/*
 * Builds an About dialog in code at construction. InitializeComponent creates the logo picture box
 * and the fixed dialog frame. BuildUi then derives a pixel scale from the screen DPI and the
 * preview scale and stacks four bands in a one-column table: header, accent strip, body and
 * footer. Version and build date come from helpers with fallbacks, and the licence state is read
 * once to set the badge text and colours. Each text has three variants chosen by UiLang.T, and
 * Arabic switches the dialog to right-to-left layout.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using MIBEZO.Licensing;

namespace MIBEZO
{
    public class AboutForm : Form
    {
        private const string WebsiteUrl = "https://www.structure-tools.example/";
        private const string FacebookUrl = "https://www.facebook.com/example.page/";
        private const string ContactEmail = "info@structure-tools.example";
        private const string Authors = "Sam Example, Alex Sample";
        private const string CopyrightYear = "2026";
        static readonly Color Navy = Color.FromArgb(23, 43, 77);
        static readonly Color NavySoft = Color.FromArgb(190, 205, 228);
        static readonly Color Accent = Color.FromArgb(198, 40, 40);
        static readonly Color TextDark = Color.FromArgb(33, 37, 41);
        static readonly Color TextMuted = Color.FromArgb(96, 104, 114);
        static readonly Color FooterBack = Color.FromArgb(243, 245, 248);
        /// <summary>
        /// _fontScale is fixed at construction. _px is only set in BuildUi and stays 0 until then,
        /// so P returns 0 if it is called earlier.
        /// </summary>
        readonly float _fontScale;
        float _px;
        Button _close;

        public AboutForm() : this(1f) { }

        public AboutForm(float previewScale)
        {
            // A zero or negative scale falls back to 1, so fonts and sizes never collapse or flip
            // sign; for example -2 becomes 1.
            _fontScale = previewScale <= 0f ? 1f : previewScale;
            // Must run before BuildUi, because BuildUi sizes and places pictureBox1, which is
            // created here.
            InitializeComponent();
            BuildUi();
        }

        /// <summary>
        /// Prefers the version reported by the running main form. An exception or an empty string
        /// falls through to the assembly's informational version, and then to the assembly version.
        /// </summary>
        static string ProgramVersion()
        {
            try
            {
                MainForm mf = MainForm.TryGetMainForm();
                if (mf != null && !string.IsNullOrEmpty(mf.thisVersion)) return mf.thisVersion;
            }
            catch { }
            AssemblyInformationalVersionAttribute info = (AssemblyInformationalVersionAttribute)Attribute.GetCustomAttribute(
                typeof(AboutForm).Assembly, typeof(AssemblyInformationalVersionAttribute));
            return info != null ? info.InformationalVersion : typeof(AboutForm).Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// If BuildInfo throws, the assembly file's last-write time is used instead, and "-" if
        /// that fails too. The first value is UTC and the fallback is local time.
        /// </summary>
        static string BuildDate()
        {
            try
            {
                DateTime d = BuildInfo.BuildDateUtc;
                return d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            catch
            {
                try { return File.GetLastWriteTime(typeof(AboutForm).Assembly.Location).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); }
                catch { return "-"; }
            }
        }

        /// <summary>
        /// Formats with the invariant culture and at most two decimals, so every language shows the
        /// same digits; for example 12.5 gives "12.5" and 10 gives "10".
        /// </summary>
        static string LimitM()
        {
            return 0d.ToString("0.##", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The same limit string is inserted into each language variant, so the badge and the
        /// WhatsNew list show the same figure.
        /// </summary>
        static string LicenseText(bool activated)
        {
            if (activated)
                return UiLang.T("License: activated (full version)",
                                "الترخيص: نسخة مفعّلة (كاملة)",
                                "Лицензия: активирована (полная версия)");
            string l = LimitM();
            return UiLang.T(
                "License: free version — analysis of structures up to " + l + " m high",
                "الترخيص: نسخة مجانية — تحليل المنشآت حتى ارتفاع " + l + " م",
                "Лицензия: бесплатная версия — анализ конструкций высотой до " + l + " м");
        }

        /// <summary>
        /// Public release-note lines in the current UI language, built fresh on each call.
        /// </summary>
        public static string[] WhatsNew()
        {
            string api = "2.29";
            string lim = LimitM();
            return new[]
            {
                UiLang.T("Shear wall openings: draw, resize and delete openings in walls.", "فتحات الجدران القصّية: رسمها وتغيير حجمها وحذفها.", "Проёмы в стенах: рисование, изменение размера и удаление."),
                UiLang.T("Pier names, Select by Piers and a shear wall window for each pier.", "أسماء الدعامات (Piers) والاختيار حسبها ونافذة جدار قصّي لكل دعامة.", "Имена пилонов (Pier), выбор по пилонам и окно стены для каждого пилона."),
                UiLang.T("SP 14.13330 equivalent static seismic load calculator.", "حاسبة الحمل الزلزالي الستاتيكي المكافئ حسب SP 14.13330.", "Калькулятор эквивалентной статической сейсмической нагрузки по СП 14.13330."),
                UiLang.T("Joint Reactions table now lists wall mesh-joint reactions (static load patterns).", "جدول ردود أفعال العقد يعرض الآن ردود عقد شبكة الجدران (للأنماط الستاتيكية).", "Таблица реакций узлов теперь показывает реакции узлов сетки стен (статические загружения)."),
                UiLang.T("Add-in API " + api + ".", "واجهة الإضافات API " + api + ".", "API надстроек " + api + "."),
                UiLang.T("Free version limit: structures up to " + lim + " m high.", "حد النسخة المجانية: منشآت حتى ارتفاع " + lim + " م.", "Ограничение бесплатной версии: конструкции высотой до " + lim + " м.")
            };
        }

        /// <summary>
        /// Converts 96-dpi design units to device pixels. At 144 dpi with scale 1, _px is 1.5, so
        /// P(20) = 30.
        /// </summary>
        int P(float v) { return (int)Math.Round(v * _px); }
        /// <summary>
        /// Applies only _fontScale and not DPI, because point-sized fonts already grow with the
        /// display DPI.
        /// </summary>
        Font F(float pt, FontStyle st = FontStyle.Regular) { return new Font("Segoe UI", pt * _fontScale, st, GraphicsUnit.Point); }

        /// <summary>
        /// A MaximumSize of width maxW and height 0 makes the auto-sized label wrap at maxW and
        /// grow downward. UseMnemonic false shows ampersands as written.
        /// </summary>
        Label L(string text, Font f, Color c, int maxW)
        {
            return new Label
            {
                Text = text,
                Font = f,
                ForeColor = c,
                AutoSize = true,
                BackColor = Color.Transparent,
                MaximumSize = new Size(maxW, 0),
                Margin = new Padding(0),
                UseMnemonic = false
            };
        }

        /// <summary>
        /// Builds a bare auto-sizing table with no margin or padding, so spacing comes only from
        /// the padding each caller sets.
        /// </summary>
        static TableLayoutPanel Table(int cols)
        {
            TableLayoutPanel t = new TableLayoutPanel
            {
                ColumnCount = cols,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Margin = new Padding(0),
                Padding = new Padding(0)
            };
            return t;
        }

        void BuildUi()
        {
            // Combines DPI and preview scale, and must happen before any call to P below.
            using (Graphics g = CreateGraphics()) _px = (g.DpiX / 96f) * _fontScale;
            bool ar = Myglobals.TheLanguage == 1;
            bool activated = false;
            // A failing licence check is treated as not activated.
            try { activated = FreeVersionLimit.IsActivated(); } catch { }

            SuspendLayout();
            Font = F(9f);
            BackColor = Color.White;
            Text = UiLang.T("About AMS", "حول AMS", "О программе AMS");
            // RightToLeftLayout mirrors the form as well, so the logo and the close button move to
            // the opposite side.
            if (ar) { RightToLeft = RightToLeft.Yes; RightToLeftLayout = true; }

            int cardW = P(520f);
            int pad = P(20f);
            // With _px = 1, cardW = 520 and pad = 20, so inner = 480.
            int inner = cardW - 2 * pad;

            TableLayoutPanel root = Table(1);
            // A single absolute column pins the card width. The bands fill it through
            // DockStyle.Fill.
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, cardW));
            root.Location = new Point(0, 0);

            TableLayoutPanel head = Table(2);
            head.BackColor = Navy;
            head.Dock = DockStyle.Fill;
            head.Padding = new Padding(pad, P(16f), pad, P(16f));
            head.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            head.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            pictureBox1.Size = new Size(P(72f), P(72f));
            pictureBox1.BackColor = Color.White;
            pictureBox1.Padding = new Padding(P(4f));
            pictureBox1.Margin = new Padding(0, 0, P(16f), 0);
            head.Controls.Add(pictureBox1, 0, 0);
            // Header text width is inner minus logo and gap; with _px = 1 that is 480 - 72 - 16 =
            // 392.
            int textW = inner - P(72f) - P(16f);
            FlowLayoutPanel hs = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown,
                AutoSize = true,
                WrapContents = false,
                Margin = new Padding(0),
                Anchor = AnchorStyles.Left | AnchorStyles.Right
            };
            hs.Controls.Add(L("AMS", F(22f, FontStyle.Bold), Color.White, textW));
            hs.Controls.Add(L(UiLang.T("Version ", "الإصدار ", "Версия ") + ProgramVersion(), F(11f, FontStyle.Bold), Color.White, textW));
            hs.Controls.Add(L(UiLang.T("Add-in API ", "واجهة الإضافات ", "API надстроек ") + "2.29" + "   ·   " + UiLang.T("Build ", "البناء ", "Сборка ") + BuildDate(), F(9f), NavySoft, textW));
            head.Controls.Add(hs, 1, 0);
            root.Controls.Add(head);

            // The floor of 2 keeps the accent strip visible at small scales; with _px = 0.25, P(3)
            // rounds to 1 and is raised to 2.
            Panel strip = new Panel { Height = Math.Max(2, P(3f)), BackColor = Accent, Dock = DockStyle.Fill, Margin = new Padding(0) };
            root.Controls.Add(strip);

            FlowLayoutPanel body = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoSize = true,
                Dock = DockStyle.Fill,
                Margin = new Padding(0),
                Padding = new Padding(pad, P(14f), pad, P(10f))
            };
            // A check mark with green text marks the activated state. A bullet with amber text
            // marks the free state.
            Label lic = L((activated ? "✔  " : "●  ") + LicenseText(activated), F(9f, FontStyle.Bold),
                activated ? Color.FromArgb(27, 94, 32) : Color.FromArgb(138, 80, 0), inner);
            lic.BackColor = activated ? Color.FromArgb(232, 245, 233) : Color.FromArgb(255, 243, 224);
            lic.Padding = new Padding(P(8f), P(5f), P(8f), P(5f));
            lic.Margin = new Padding(0, 0, 0, P(14f));
            body.Controls.Add(lic);
            // A fixed 1-pixel-high label serves as the divider line.
            Label div = new Label { AutoSize = false, Size = new Size(inner, 1), BackColor = Color.FromArgb(222, 226, 230), Margin = new Padding(0, P(4f), 0, P(10f)) };
            body.Controls.Add(div);

            Label prod = L(UiLang.T("A product of:", "منتج من:", "Продукт:") + "  Sam Example, Alex Sample", F(9f), TextDark, inner);
            prod.Margin = new Padding(0, 0, 0, P(6f));
            body.Controls.Add(prod);

            // Wraps the links onto extra lines once they exceed the inner width.
            FlowLayoutPanel links = new FlowLayoutPanel
            {
                AutoSize = true,
                WrapContents = true,
                MaximumSize = new Size(inner, 0),
                Margin = new Padding(0, 0, 0, P(6f))
            };
            links.Controls.Add(Link("www.structure-tools.example", WebsiteUrl));
            links.Controls.Add(Link("facebook", FacebookUrl));
            links.Controls.Add(Link(ContactEmail, "mailto:" + ContactEmail));
            body.Controls.Add(links);
            body.Controls.Add(L("© " + CopyrightYear + "  AMS", F(8.5f), TextMuted, inner));
            root.Controls.Add(body);

            TableLayoutPanel foot = Table(2);
            foot.BackColor = FooterBack;
            foot.Dock = DockStyle.Fill;
            foot.Padding = new Padding(pad, P(10f), pad, P(10f));
            foot.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            foot.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            // The empty label fills the stretching first column, which pushes the button in the
            // auto-sized second column to the trailing edge.
            foot.Controls.Add(new Label { AutoSize = true, Text = "", Margin = new Padding(0) }, 0, 0);
            // DialogResult ends a modal ShowDialog. The Click handler also calls Close, which
            // covers a form shown modelessly.
            _close = new Button
            {
                Text = UiLang.Close,
                Font = F(9f),
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                MinimumSize = new Size(P(96f), P(30f)),
                Padding = new Padding(P(8f), 0, P(8f), 0),
                Margin = new Padding(0),
                FlatStyle = FlatStyle.Flat,
                BackColor = Navy,
                ForeColor = Color.White,
                DialogResult = DialogResult.Cancel
            };
            _close.FlatAppearance.BorderSize = 0;
            _close.Click += (s, e) => Close();
            foot.Controls.Add(_close, 1, 0);
            root.Controls.Add(foot);

            // One row per band added above, in the order they were added.
            root.RowCount = root.Controls.Count;
            root.AutoSize = true;
            Controls.Add(root);
            // Enter and Escape both go to the close button.
            AcceptButton = _close;
            CancelButton = _close;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // ResumeLayout(true) forces a layout pass, so PreferredSize reflects the measured
            // content. Setting ClientSize from it replaces the designer's 520x560.
            ResumeLayout(true);
            ClientSize = root.PreferredSize;
        }

        /// <summary>
        /// Stores the target in the first link range's LinkData. A click opens it through the
        /// shell, and any failure to launch is ignored.
        /// </summary>
        LinkLabel Link(string text, string url)
        {
            LinkLabel l = new LinkLabel
            {
                Text = text,
                Font = F(9f),
                AutoSize = true,
                Margin = new Padding(0, 0, P(18f), 0),
                LinkColor = Color.FromArgb(21, 101, 192),
                ActiveLinkColor = Accent,
                VisitedLinkColor = Color.FromArgb(21, 101, 192),
                LinkBehavior = LinkBehavior.HoverUnderline,
                TabStop = true,
                UseMnemonic = false
            };
            l.Links[0].LinkData = url;
            l.LinkClicked += (s, e) =>
            {
                // UseShellExecute lets both web addresses and mailto targets open in their default
                // handler.
                try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo((string)e.Link.LinkData) { UseShellExecute = true }); }
                catch { }
            };
            return l;
        }

        /// <summary>
        /// Only an ownerless dialog is positioned here: it is centred over a visible, non-minimised
        /// main form, otherwise on the screen. Focus then goes to the close button.
        /// </summary>
        private void AboutForm_Load(object sender, EventArgs e)
        {
            if (Owner == null)
            {
                Form main = null;
                try { main = MainForm.TryGetMainForm(); } catch { }
                if (main != null && main.Visible && main.WindowState != FormWindowState.Minimized)
                {
                    StartPosition = FormStartPosition.Manual;
                    Rectangle mb = main.Bounds;
                    // Centres the dialog on the main window. For Left 100, Width 800 and dialog
                    // width 400, X = 100 + 200 = 300.
                    Point p = new Point(mb.Left + (mb.Width - Width) / 2, mb.Top + (mb.Height - Height) / 2);
                    Rectangle wa = Screen.FromControl(main).WorkingArea;
                    // Clamps the position so the dialog stays inside the screen's working area,
                    // even when the main window is partly off-screen.
                    p.X = Math.Max(wa.Left, Math.Min(p.X, wa.Right - Width));
                    p.Y = Math.Max(wa.Top, Math.Min(p.Y, wa.Bottom - Height));
                    Location = p;
                }
                else
                {
                    CenterToScreen();
                }
            }
            if (_close != null) _close.Focus();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Loads the logo image from the form's resources. The frame settings here are later
        /// overridden by BuildUi and the Load handler.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AboutForm));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabStop = false;
            // 
            // AboutForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(520, 560);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.KeyPreview = true;
            this.Name = "AboutForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About";
            this.Load += new System.EventHandler(this.AboutForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.ComponentModel.IContainer components = null;
    }
}
