/*
 * Runs the startup license check and, when the app is not licensed, shows a modal notice that
 * records which of three buttons the user pressed. ShowIfNeeded first clears session leftovers and
 * re-evaluates the license. A Licensed status returns early, with an extra warning only for a term
 * license close to its end. Any other status may show a warning box and then opens the notice
 * dialog. After the dialog closes, its Choice field decides whether the activation form follows,
 * so the dialog only records the choice and ShowIfNeeded acts on it.
 */
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Licensing;

namespace MIBEZO
{
    /// <summary>
    /// Startup notice shown when the app runs in its default <b>free</b> mode.
    /// Offers Activate… / Buy / Continue. RTL per UiLang.
    /// </summary>
    public class StartupFreeNoticeDialog : Form
    {
        /// <summary>
        /// Continue is the first member, so it is also the enum's default value.
        /// </summary>
        public enum ChoiceKind { Continue, Activate, Buy }

        /// <summary>
        /// Starts as Continue, so closing the window from the title bar without pressing a button
        /// counts as Continue and skips activation.
        /// </summary>
        public ChoiceKind Choice = ChoiceKind.Continue;

        public StartupFreeNoticeDialog()
        {
            // Only language 1 (Arabic) mirrors the layout; English and Russian keep left-to-right.
            var ar = Myglobals.TheLanguage == 1;
            Font = new Font("Segoe UI", 9f);
            Text = UiLang.T("AMS — Free mode", "AMS — النسخة المجانية", "AMS — бесплатный режим");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.White;
            // Buttons 140 wide at x 20, 180 and 340 end at 480, leaving a 20 px margin on each
            // side of the 500 px client area.
            ClientSize = new Size(500, 230);
            if (ar) { RightToLeft = RightToLeft.Yes; RightToLeftLayout = true; }

            // With AutoSize off, long notice text wraps inside the 460x100 box instead of widening
            // the label past the form.
            var msg = new Label
            {
                AutoSize = false, Width = 460, Height = 100,
                Location = new Point(20, 20),
                Text = LicenseMessages.FreeModeNotice()
            };
            Controls.Add(msg);

            var btnActivate = new Button
            {
                Text = UiLang.T("Activate…", "تفعيل…", "Активировать…"),
                Width = 140, Height = 32, Location = new Point(20, 140)
            };
            // Each handler sets Choice before closing, because ShowIfNeeded reads it after
            // ShowDialog returns.
            btnActivate.Click += (s, e) => { Choice = ChoiceKind.Activate; DialogResult = DialogResult.OK; Close(); };
            Controls.Add(btnActivate);

            var btnBuy = new Button
            {
                Text = UiLang.T("Buy", "شراء", "Купить"),
                Width = 140, Height = 32, Location = new Point(180, 140)
            };
            // The empty catch means a failed browser launch still records Buy and closes the
            // dialog; ShowIfNeeded takes no further step for Buy.
            btnBuy.Click += (s, e)
                => { Choice = ChoiceKind.Buy; try { Process.Start(new ProcessStartInfo { FileName = "https://shop.example", UseShellExecute = true }); } catch { } DialogResult = DialogResult.OK; Close(); };
            Controls.Add(btnBuy);

            var btnContinue = new Button
            {
                Text = UiLang.T("Continue", "متابعة", "Продолжить"),
                Width = 140, Height = 32, Location = new Point(340, 140)
            };
            btnContinue.Click += (s, e) => { Choice = ChoiceKind.Continue; DialogResult = DialogResult.OK; Close(); };
            Controls.Add(btnContinue);
            // Pressing Enter selects Continue.
            AcceptButton = btnContinue;
        }

        /// <summary>Shows the free-mode notice unless licensed; expired and clock-rollback
        /// installs get a warning first. Licensed term installs are warned when about to lapse.</summary>
        public static void ShowIfNeeded()
        {
            // A failed purge is ignored so that startup still reaches the license check.
            try { Licensing.SessionProjectStore.PurgeLeftovers(); } catch { }
            Licensing.LicenseService.Invalidate();
            // Licensed returns without the dialog. Expired and ClockRollback show a warning and
            // then fall through to the dialog. Any other status goes straight to the dialog.
            var eval = Licensing.LicenseService.Current;
            if (eval.Status == Licensing.LicenseStatus.Licensed)
            {
                // Heads-up when a term license is about to lapse.
                if (eval.IsTerm && eval.DaysRemaining <= 5)
                {
                    // The check is inclusive, so 5 days remaining warns and 6 does not; zero or
                    // negative values also pass. The try keeps a failed message box from stopping
                    // startup.
                    try { MessageBox.Show(LicenseMessages.ExpiringSoon(eval.DaysRemaining, eval.ExpiresAt), "AMS",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning); } catch { }
                }
                return;
            }
            else if (eval.Status == Licensing.LicenseStatus.Expired)
            {
                try { MessageBox.Show(LicenseMessages.Expired(eval.ExpiresAt), "AMS",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning); } catch { }
            }          
            else if (eval.Status == Licensing.LicenseStatus.ClockRollback)
            {
                try { MessageBox.Show(LicenseMessages.ClockRollback(), "AMS",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning); } catch { }
            
            }
            // The using block disposes the dialog only after Choice has been read. Only Activate
            // leads to the license form.
            using (var dlg = new StartupFreeNoticeDialog())
            {
                dlg.ShowDialog();
                if (dlg.Choice == ChoiceKind.Activate)
                {
                    using (var f = new LicenseForm()) f.ShowDialog();
                }
            }
        }
    }
}
