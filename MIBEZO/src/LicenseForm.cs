/*
 * Builds and drives a fixed-size activation dialog that shows this computer's machine identifier
 * and the current license state. From it the user can save a request file, install a license from
 * pasted text or a file, or remove the installed license. The constructor lays out the controls
 * once and then calls RefreshStatus, which reads the fingerprint again and re-evaluates
 * LicenseService before filling the two status labels. Every install path ends in AfterInstall,
 * which re-evaluates, reports the outcome in a message box and then refreshes the labels; removal
 * refreshes directly. Install failures are caught in the button handlers and shown through
 * ShowInvalid.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Licensing;

namespace MIBEZO
{
    /// <summary>Full activation form (Windows Forms UI).</summary>
    public class LicenseForm : Form
    {
        /// <summary>
        /// Bold headline of the license state; RefreshStatus rewrites it on every call.
        /// </summary>
        private Label _status;
        private Label _machine;
        /// <summary>
        /// Second line under the headline: update coverage, expiry detail or empty, depending on
        /// the evaluated status.
        /// </summary>
        private Label _updates;
        /// <summary>
        /// Read-only and monospaced so the machine identifier can be selected and copied exactly as
        /// shown.
        /// </summary>
        private TextBox _machineBox;
        /// <summary>
        /// Accepts either the full text of a license file or a short text key; OnActivatePaste
        /// decides which one it is.
        /// </summary>
        private TextBox _pasteBox;
        /// <summary>
        /// The name and email boxes are prefilled from Myglobals and are written into the saved
        /// request file.
        /// </summary>
        private TextBox _nameBox;
        private TextBox _emailBox;
        private Button _copy;
        private Button _saveReq;
        private Button _loadLic;
        private Button _activatePaste;
        private Button _buy;
        private Button _remove;
        private Button _close;
        private LinkLabel _legacy;

        /// <summary>
        /// The UI must exist before RefreshStatus runs, because that method writes into
        /// _machineBox, _status and _updates.
        /// </summary>
        public LicenseForm()
        {
            BuildUi();
            RefreshStatus();
        }

        private void BuildUi()
        {
            // Language value 1 mirrors the whole form to right-to-left below. UiLang.T receives
            // English, Arabic and Russian text for every caption.
            bool ar = Myglobals.TheLanguage == 1;
            Font = new Font("Segoe UI", 9F);
            Text = UiLang.T("Activate AMS", "تفعيل AMS", "Активация AMS");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Color.White;
            // Fixed 520 by 520 client area; the footer's close button is positioned from this
            // width further down.
            ClientSize = new Size(520, 520);
            if (ar)
            {
                // RightToLeftLayout is needed as well as RightToLeft so the form mirrors its
                // control placement and not only its text direction.
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }

            // Single full-width column: each control added to root becomes its own row, so the
            // order of the Add calls below is the visual order from top to bottom.
            var root = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                Padding = new Padding(16),
                AutoSize = false
            };
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));

            var header = new Panel { Height = 48, Dock = DockStyle.Top, BackColor = Navy };
            var title = new Label
            {
                Text = UiLang.T("AMS License", "ترخيص AMS", "Лицензия AMS"),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 12F, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(16, 12),
                BackColor = Color.Transparent
            };
            header.Controls.Add(title);

            // Both labels start empty and are filled by RefreshStatus at the end of construction.
            _status = Lbl("", true);
            _updates = Lbl("", false);
            _updates.ForeColor = TextMuted;
            // Gap panels act only as fixed vertical spacing between rows.
            root.Controls.Add(Gap(4));
            root.Controls.Add(_status);
            root.Controls.Add(_updates);
            root.Controls.Add(Gap(8));

            root.Controls.Add(Section(UiLang.T("Machine ID", "معرّف الجهاز", "Идентификатор компьютера")));
            _machineBox = new TextBox
            {
                ReadOnly = true,
                Dock = DockStyle.Top,
                Font = new Font("Consolas", 9F)
            };
            root.Controls.Add(_machineBox);

            // WrapContents is false so Copy and Save request stay on one line.
            var idRow = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0, 4, 0, 8) };
            _copy = Btn(UiLang.T("Copy", "نسخ", "Копировать"), delegate
            {
                // Clipboard errors, for example when another process holds the clipboard, are
                // ignored, so a failed copy shows nothing.
                try { Clipboard.SetText(_machineBox.Text); } catch { }
            });
            _saveReq = Btn(UiLang.T("Save request file…", "حفظ ملف الطلب…", "Сохранить файл запроса…"), OnSaveRequest);
            idRow.Controls.Add(_copy);
            idRow.Controls.Add(_saveReq);
            root.Controls.Add(idRow);

            root.Controls.Add(Section(UiLang.T("Your name / email (for the request)", "اسمك / بريدك (لطلب التفعيل)", "Имя / email (для запроса)")));
            // Two equal 50% columns place name and email side by side in row 0.
            var nameRow = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Top };
            nameRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            nameRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            _nameBox = new TextBox { Dock = DockStyle.Fill };
            _emailBox = new TextBox { Dock = DockStyle.Fill };
            // Prefill is best effort: null values become empty text, and any exception leaves the
            // boxes blank.
            try
            {
                _nameBox.Text = Myglobals.AMSUserName ?? "";
                _emailBox.Text = Myglobals.AMSUserMail ?? "";
            }
            catch { }
            nameRow.Controls.Add(_nameBox, 0, 0);
            nameRow.Controls.Add(_emailBox, 1, 0);
            root.Controls.Add(nameRow);

            root.Controls.Add(Gap(8));
            root.Controls.Add(Section(UiLang.T("Paste license key", "الصق مفتاح الترخيص", "Вставьте ключ лицензии")));
            // Multiline so that long license-file text can be pasted; the vertical scrollbar
            // covers content taller than the 70-pixel height.
            _pasteBox = new TextBox
            {
                Multiline = true,
                Height = 70,
                Dock = DockStyle.Top,
                ScrollBars = ScrollBars.Vertical,
                Font = new Font("Consolas", 8F)
            };
            root.Controls.Add(_pasteBox);

            // WrapContents is true so the four action buttons move onto a second line when they do
            // not fit the column width.
            var actions = new FlowLayoutPanel { AutoSize = true, WrapContents = true, Margin = new Padding(0, 4, 0, 4) };
            _activatePaste = Btn(UiLang.T("Activate", "تفعيل", "Активировать"), OnActivatePaste);
            _loadLic = Btn(UiLang.T("Load license file…", "تحميل ملف الترخيص…", "Загрузить файл лицензии…"), OnLoadFile);
            _buy = Btn(UiLang.T("Buy", "شراء", "Купить"), delegate
            {
                try
                {
                    // UseShellExecute passes the address to the shell so the default handler opens
                    // it; any failure to launch is silently ignored.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = "https://shop.example",
                        UseShellExecute = true
                    });
                }
                catch { }
            });
            _remove = Btn(UiLang.T("Remove license", "إزالة الترخيص", "Удалить лицензию"), OnRemove);
            actions.Controls.Add(_activatePaste);
            actions.Controls.Add(_loadLic);
            actions.Controls.Add(_buy);
            actions.Controls.Add(_remove);
            root.Controls.Add(actions);

            // Footer (outside header/content): Close button
            var footer = new Panel { Height = 48, Width = ClientSize.Width, Dock = DockStyle.Bottom, BackColor = FooterBack };
            _close = Btn(UiLang.Close, delegate { Close(); });
            _close.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            // Right edge sits 24 pixels in from the client width. For example, a button 80 pixels
            // wide on the 520-pixel form lands at x = 520 − 80 − 24 = 416.
            _close.Location = new Point(ClientSize.Width - _close.Width - 24, 10);
            footer.Controls.Add(_close);

            // WinForms docks controls in reverse collection order. Adding root first lets the
            // header and footer claim the top and bottom edges, and the filled panel takes the
            // space left between them.
            Controls.Add(root);
            Controls.Add(footer);
            Controls.Add(header);
            // Enter triggers Activate and Esc triggers Close. The multiline paste box does not
            // accept Return, so Enter there also activates.
            AcceptButton = _activatePaste;
            CancelButton = _close;
        }

        /// <summary>
        /// Auto-sized dark label: bold gives 10 pt bold, otherwise 9 pt regular; both have 2-pixel
        /// top and bottom margins.
        /// </summary>
        private Label Lbl(string t, bool bold)
        {
            return new Label
            {
                Text = t,
                AutoSize = true,
                ForeColor = TextDark,
                Font = new Font("Segoe UI", bold ? 10F : 9F, bold ? FontStyle.Bold : FontStyle.Regular),
                Margin = new Padding(0, 2, 0, 2)
            };
        }

        /// <summary>
        /// Navy bold 9 pt heading with a 6-pixel top margin to separate groups of fields.
        /// </summary>
        private Label Section(string t)
        {
            return new Label
            {
                Text = t,
                AutoSize = true,
                ForeColor = Navy,
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                Margin = new Padding(0, 6, 0, 2)
            };
        }

        /// <summary>
        /// Empty panel h pixels high, used as a spacer row in the single-column layout.
        /// </summary>
        private static Control Gap(int h)
        {
            return new Panel { Height = h, Margin = new Padding(0) };
        }

        /// <summary>
        /// Auto-sized button 28 pixels high whose 8-pixel right margin spaces buttons in flow rows;
        /// the given handler is attached to Click.
        /// </summary>
        private Button Btn(string t, EventHandler h)
        {
            var b = new Button { Text = t, AutoSize = true, Margin = new Padding(0, 0, 8, 0), Height = 28 };
            b.Click += h;
            return b;
        }

        /// <summary>
        /// Recomputes everything the form displays. The fingerprint override is reset to null
        /// first, with errors ignored, so the identifier comes from MachineFingerprint.Current
        /// after that reset. Invalidate comes before each read of Current, here and in
        /// AfterInstall, so the shown state follows the latest install or removal.
        /// </summary>
        private void RefreshStatus()
        {
            try { MIBEZO.Licensing.MachineFingerprint.SetOverride(null); } catch { }

            MachineFp mf = MachineFingerprint.Current();
            _machineBox.Text = mf.MachineId ?? "";

            LicenseService.Invalidate();
            LicenseEval e = LicenseService.Current;
            switch (e.Status)
            {
                case LicenseStatus.Licensed:
                    _status.Text = UiLang.T(
                        "Licensed to " + e.LicensedTo + " (" + e.Edition + ")",
                        "مرخّص لـ " + e.LicensedTo + " (" + e.Edition + ")",
                        "Лицензия: " + e.LicensedTo + " (" + e.Edition + ")");
                    // Dates use yyyy-MM-dd with the invariant culture, so every language shows the
                    // same year-month-day digits.
                    _updates.Text = UiLang.T(
                        "Updates until " + e.UpdatesUntil.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
                        "التحديثات حتى " + e.UpdatesUntil.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
                        "Обновления до " + e.UpdatesUntil.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case LicenseStatus.LegacyLicensed:
                    _status.Text = UiLang.T("Licensed (legacy activation)", "مفعّل (التفعيل القديم)", "Активировано (старый способ)");
                    _updates.Text = "";
                    break;
                case LicenseStatus.Trial:
                    // A missing trial record shows 0 days instead of throwing.
                    int days = e.Trial != null ? e.Trial.DaysRemaining : 0;
                    _status.Text = UiLang.T(
                        "Trial: " + days + " day(s) remaining",
                        "الفترة التجريبية: متبقّي " + days + " يوم",
                        "Пробный период: осталось " + days + " дн.");
                    _updates.Text = "";
                    break;
                case LicenseStatus.UpdatesExpired:
                    _status.Text = UiLang.T(
                        "License updates expired for this build",
                        "انتهت فترة التحديثات لهذا الإصدار",
                        "Срок обновлений истёк для этой сборки");
                    // Shows both dates so the user can compare the license's update coverage with
                    // this build's date from BuildInfo.
                    _updates.Text = UiLang.T(
                        "Your license covers versions released until " + e.UpdatesUntil.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + ". This version was built on " + BuildInfo.BuildDateUtc.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + ".",
                        "ترخيصك يغطي الإصدارات حتى " + e.UpdatesUntil.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + ". بُني هذا الإصدار في " + BuildInfo.BuildDateUtc.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + ".",
                        "Лицензия покрывает версии до " + e.UpdatesUntil.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + ". Эта сборка от " + BuildInfo.BuildDateUtc.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + ".");
                    break;
                case LicenseStatus.Expired:
                    _status.Text = LicenseMessages.ExpiredTitle();
                    _updates.Text = LicenseMessages.Expired(e.ExpiresAt);
                    break;
                // A clock rollback reuses the expired headline but explains the rollback on the
                // second line.
                case LicenseStatus.ClockRollback:
                    _status.Text = LicenseMessages.ExpiredTitle();
                    _updates.Text = LicenseMessages.ClockRollback();
                    break;
                case LicenseStatus.WrongMachine:
                    _status.Text = UiLang.T("License is for another computer", "الترخيص لجهاز آخر", "Лицензия для другого компьютера");
                    _updates.Text = "";
                    break;
                case LicenseStatus.SignatureInvalid:
                    _status.Text = UiLang.T("License file is invalid or tampered", "ملف الترخيص غير صالح أو معدّل", "Файл лицензии повреждён или подделан");
                    _updates.Text = "";
                    break;
                // Covers every status not listed above, including Free and Unreadable; for those
                // two the headline is replaced after the switch.
                default:
                    // Up to two decimals with the invariant culture, for example 7.5 shows as 7.5
                    // and 10 as 10.
                    string limit = FreeVersionLimit.MaxHeightM.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
                    _status.Text = UiLang.T(
                        "Free version — structures up to " + limit + " m",
                        "النسخة المجانية — منشآت حتى " + limit + " م",
                        "Бесплатная версия — конструкции до " + limit + " м");
                    _updates.Text = "";
                    break;
            }

            // For a full license, the license type line is placed above the update date. For Free
            // and Unreadable, the default branch's headline gives way to the short free-mode text
            // while its empty second line stays.
            if (e.Status == LicenseStatus.Licensed)
                _updates.Text = LicenseMessages.TypeLine(e) + Environment.NewLine + _updates.Text;
            else if (e.Status == LicenseStatus.Free || e.Status == LicenseStatus.Unreadable)
                _status.Text = LicenseMessages.FreeModeShort();
        }

        /// <summary>
        /// Asks for a destination, proposing the .amsreq name, then has LicenseService write the
        /// request with the current name and email text. Cancelling the dialog does nothing, and
        /// any exception from writing is shown with its message as an error.
        /// </summary>
        private void OnSaveRequest(object s, EventArgs e)
        {
            using (var dlg = new SaveFileDialog())
            {
                dlg.Filter = "AMS request (*.amsreq)|*.amsreq|All files|*.*";
                dlg.FileName = "AMS_activation_request.amsreq";
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                try
                {
                    LicenseService.SaveRequestFile(dlg.FileName, _nameBox.Text, _emailBox.Text);
                    MessageBox.Show(UiLang.T("Request file saved.", "تم حفظ ملف الطلب.", "Файл запроса сохранён."),
                        "AMS", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "AMS", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Reads the chosen file as UTF-8 text and installs it through ApplyLicenseText; read
        /// errors and install errors both end in ShowInvalid with the exception message.
        /// </summary>
        private void OnLoadFile(object s, EventArgs e)
        {
            using (var dlg = new OpenFileDialog())
            {
                dlg.Filter = "AMS license (*.amslic)|*.amslic|All files|*.*";
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                try
                {
                    string text = System.IO.File.ReadAllText(dlg.FileName, System.Text.Encoding.UTF8);
                    ApplyLicenseText(text);
                }
                catch (Exception ex)
                {
                    ShowInvalid(ex.Message);
                }
            }
        }

        /// <summary>
        /// Surrounding whitespace is trimmed, and blank input is rejected before any parsing is
        /// attempted.
        /// </summary>
        private void OnActivatePaste(object s, EventArgs e)
        {
            string key = (_pasteBox.Text ?? "").Trim();
            if (key.Length == 0)
            {
                ShowInvalid(UiLang.T("Paste a license key first.", "الصق مفتاح الترخيص أولاً.", "Сначала вставьте ключ."));
                return;
            }
            try
            {
                // Text that LicenseFile recognises as full license-file content takes the same
                // path as a loaded file; anything else is parsed as a short text key.
                if (LicenseFile.LooksLikeAmslic(key))
                {
                    ApplyLicenseText(key);
                    return;
                }
                // Exceptions from FromTextKey or InstallLicense are caught below and reported
                // through ShowInvalid.
                LicenseData data = LicenseFile.FromTextKey(key);
                LicenseService.InstallLicense(data);
                AfterInstall();
            }
            catch (Exception ex)
            {
                ShowInvalid(ex.Message);
            }
        }

        /// <summary>
        /// Shared by file loading and pasting. It catches nothing, so install exceptions reach the
        /// calling handler's catch and are shown as an invalid key.
        /// </summary>
        private void ApplyLicenseText(string text)
        {
            LicenseService.InstallLicenseText(text);
            AfterInstall();
        }

        /// <summary>
        /// Re-evaluates after an install and reports the outcome: success for Licensed, warnings
        /// for another machine, expiry, clock rollback or expired updates, and a generic failure
        /// for every other status, such as Trial or Free. RefreshStatus runs last in every case so
        /// the labels match the new state.
        /// </summary>
        private void AfterInstall()
        {
            LicenseService.Invalidate();
            LicenseEval e = LicenseService.Current;
            if (e.Status == LicenseStatus.Licensed)
            {
                MessageBox.Show(UiLang.T("Activated!", "تم التفعيل!", "Активировано!"),
                    "AMS", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (e.Status == LicenseStatus.WrongMachine)
            {
                MessageBox.Show(
                    UiLang.T("This license is for another computer.", "هذا الترخيص لجهاز آخر.", "Эта лицензия для другого компьютера."),
                    "AMS", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else if (e.Status == LicenseStatus.Expired || e.Status == LicenseStatus.ClockRollback)
            {
                MessageBox.Show(
                    e.Status == LicenseStatus.Expired ? LicenseMessages.Expired(e.ExpiresAt) : LicenseMessages.ClockRollback(),
                    "AMS", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else if (e.Status == LicenseStatus.UpdatesExpired)
            {
                MessageBox.Show(_updates.Text, "AMS", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                MessageBox.Show(UiLang.T("License could not be activated.", "تعذّر تفعيل الترخيص.", "Не удалось активировать лицензию."),
                    "AMS", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            RefreshStatus();
        }

        /// <summary>
        /// Only a Yes answer removes the license; the labels are then refreshed to show the
        /// resulting state.
        /// </summary>
        private void OnRemove(object s, EventArgs e)
        {
            if (MessageBox.Show(
                    UiLang.T("Remove the installed license?", "إزالة الترخيص المثبّت؟", "Удалить установленную лицензию?"),
                    "AMS", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            LicenseService.RemoveLicense();
            RefreshStatus();
        }

        /// <summary>
        /// Shows the fixed invalid-key heading and, when detail is non-empty, puts the detail on a
        /// second line.
        /// </summary>
        private void ShowInvalid(string detail)
        {
            MessageBox.Show(
                UiLang.T("Invalid license key.", "مفتاح ترخيص غير صالح.", "Недействительный ключ лицензии.") +
                (string.IsNullOrEmpty(detail) ? "" : "\n" + detail),
                "AMS", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Palette shared by the header background, section titles, label text and the footer.
        /// </summary>
        private static readonly Color Navy = Color.FromArgb(23, 43, 77);
        private static readonly Color TextDark = Color.FromArgb(33, 37, 41);
        private static readonly Color TextMuted = Color.FromArgb(96, 104, 114);
        private static readonly Color FooterBack = Color.FromArgb(243, 245, 248);
    }
}
