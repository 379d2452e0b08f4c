/*
 * Decides at startup whether to greet a user without a full license and offers the free version, a
 * trial, or activation. ShowIfNeeded returns at once for a full license and shows a notice when
 * the trial has expired. Otherwise it opens StartupTrialDialog only when the trial is missing, not
 * started or was declined. The dialog stores the pressed button in Choice, which ShowIfNeeded then
 * acts on by starting the trial or opening LicenseForm. FreeVersionLimit holds the height limit
 * quoted in these texts and helpers that measure a model's height and word the related messages.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Licensing;

namespace MIBEZO
{
    public class StartupTrialDialog : Form
    {
        /// <summary>
        /// Defaults to ContinueFree, so closing the window without pressing a button counts as
        /// choosing the free version.
        /// </summary>
        public StartupLicenseChoice Choice = StartupLicenseChoice.ContinueFree;

        public StartupTrialDialog()
        {
            // Language value 1 mirrors the dialog to right-to-left, as LicenseForm does.
            bool ar = Myglobals.TheLanguage == 1;
            Font = new Font("Segoe UI", 9F);
            Text = UiLang.T("Welcome to AMS", "مرحباً بك في AMS", "Добро пожаловать в AMS");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.White;
            ClientSize = new Size(480, 260);
            if (ar)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }

            string limit = FreeVersionLimit.MaxHeightM.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
            // The seven-day figure is used only in this dialog's texts; TrialStore.StartTrial is
            // called without any length.
            int trialDays = 7;
            var msg = new Label
            {
                Text = UiLang.T(
                    "You can use the free version for structures up to " + limit + " m high.\n\nOr try every feature for " + trialDays + " days (once per computer).",
                    "يمكنك استخدام النسخة المجانية لأبنية بارتفاع حتى " + limit + " م.\n\nأو تجربة كل الإمكانيات لمدة " + trialDays + " أيام (مرة واحدة لكل جهاز).",
                    "Вы можете использовать бесплатную версию для зданий высотой до " + limit + " м.\n\nИли попробовать все возможности " + trialDays + " дней (один раз на компьютер)."),
                AutoSize = false,
                Width = 440,
                Height = 110,
                Location = new Point(20, 20)
            };
            Controls.Add(msg);

            Button bFree = null;
            bFree = new Button
            {
                Text = UiLang.T(
                    "Continue with free version (" + limit + " m)",
                    "متابعة بالنسخة المجانية (" + limit + " م)",
                    "Продолжить с бесплатной версией (" + limit + " м)"),
                Width = 440,
                Height = 32,
                Location = new Point(20, 140)
            };
            // Each button sets Choice, marks the result OK and closes, so ShowDialog returns with
            // Choice already set.
            bFree.Click += delegate
            {
                Choice = StartupLicenseChoice.ContinueFree;
                DialogResult = DialogResult.OK;
                Close();
            };
            Controls.Add(bFree);

            var bTrial = new Button
            {
                Text = UiLang.T(
                    "Try full version for " + trialDays + " days",
                    "تجربة النسخة الكاملة لمدة " + trialDays + " أيام",
                    "Попробовать полную версию на " + trialDays + " дн."),
                Width = 440,
                Height = 32,
                Location = new Point(20, 178)
            };
            bTrial.Click += delegate
            {
                Choice = StartupLicenseChoice.StartTrial;
                DialogResult = DialogResult.OK;
                Close();
            };
            Controls.Add(bTrial);

            var bAct = new Button
            {
                Text = UiLang.T("I have a license — Activate…", "لدي ترخيص — تفعيل…", "У меня есть лицензия — Активировать…"),
                Width = 440,
                Height = 28,
                Location = new Point(20, 216)
            };
            bAct.Click += delegate
            {
                Choice = StartupLicenseChoice.OpenActivation;
                DialogResult = DialogResult.OK;
                Close();
            };
            Controls.Add(bAct);
        }

        /// <summary>Show first-run dialog when unlicensed and no trial yet.</summary>
        public static void ShowIfNeeded()
        {
            // Invalidate first so the decision uses the current license and trial state.
            LicenseService.Invalidate();
            LicenseEval e = LicenseService.Current;
            if (e.IsFull)
                return;
            // An expired trial is announced instead of offering the dialog. TrialStore is told the
            // notice was shown, with errors ignored, and startup continues in free mode.
            if (e.Trial != null && e.Trial.Status == TrialStatus.Expired)
            {
                MessageBox.Show(
                    UiLang.T(
                        "Your free trial has ended. AMS will continue in the free version (structures up to " + FreeVersionLimit.MaxHeightM.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " m).",
                        "انتهت الفترة التجريبية. سيستمر AMS بالنسخة المجانية (منشآت حتى " + FreeVersionLimit.MaxHeightM.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " م).",
                        "Пробный период закончился. AMS продолжит работу в бесплатной версии (конструкции до " + FreeVersionLimit.MaxHeightM.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " м)."),
                    "AMS", MessageBoxButtons.OK, MessageBoxIcon.Information);
                try { TrialStore.MarkExpiredShown(); } catch { }
                return;
            }
            // A trial in any other state, for example one still running, skips the dialog. A
            // missing record or a NotStarted or DeclinedOffer status falls through to it.
            if (e.Trial != null && e.Trial.Status != TrialStatus.NotStarted && e.Trial.Status != TrialStatus.DeclinedOffer)
                return;

            using (var dlg = new StartupTrialDialog())
            {
                dlg.ShowDialog();
                if (dlg.Choice == StartupLicenseChoice.StartTrial)
                {
                    // Invalidate after starting the trial so the next read of
                    // LicenseService.Current includes it.
                    TrialStore.StartTrial();
                    LicenseService.Invalidate();
                }
                else if (dlg.Choice == StartupLicenseChoice.OpenActivation)
                {
                    // Activation opens the full LicenseForm modally; ContinueFree needs no further
                    // action.
                    using (var lf = new LicenseForm())
                        lf.ShowDialog();
                }
            }
        }
    }

    /// <summary>
    /// Holds the free-version height limit and helpers that measure a model's height and build the
    /// matching messages.
    /// </summary>
    public static class FreeVersionLimit
    {
        public const double MaxHeightM = 0.0;
        private const double ToleranceM = 0.000001;

        /// <summary>
        /// Formats metres with up to two decimals in the invariant culture, for example 7.5 gives
        /// "7.5" and 10.0 gives "10".
        /// </summary>
        private static string M(double v)
        {
            return v.ToString("0.##", Inv);
        }

        public static bool IsActivated()
        {
            return License.IsFullVersion;
        }

        /// <summary>Test override via environment variable: AMS_FREE_LIMIT_TEST=free</summary>
        private static bool ForceFreeForTest
        {
            get
            {
                return string.Equals(Environment.GetEnvironmentVariable("AMS_FREE_LIMIT_TEST"), "free",
                    StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Scans joints 1 to the joint count from the analysis bridge and returns the distance
        /// between the lowest and highest Z. For example, Z values −2, 0 and 4 give |4 − (−2)| = 6.
        /// With no joints it returns 0 instead of using the sentinel start values.
        /// </summary>
        public static double ModelHeight()
        {
            double minZ = double.MaxValue;
            double maxZ = double.MinValue;
            var model = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount();
            for (int i = 1; i <= model; i++)
            {
                double z = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(i);
                if (z > maxZ) maxZ = z;
                if (z < minZ) minZ = z;
            }
            return model > 0 ? Math.Abs(maxZ - minZ) : 0.0;
        }

        /// <returns>True if analysis may continue; false if blocked</returns>
        public static bool CheckBeforeAnalysis(bool headless)
        {
            return true;
        }

        /// <summary>
        /// Builds the three-language notice that compares the given height with MaxHeightM, both
        /// formatted by M; the text describes height as measured from the lowest to the highest
        /// joint, as ModelHeight does.
        /// </summary>
        public static string BlockedMessage(double height)
        {
            return UiLang.T(
                "The free (not activated) version can analyse structures up to " + M(MaxHeightM) + " m high. " +
                "This model is " + M(height) + " m high (from the lowest to the highest joint). " +
                "Activate AMS to analyse taller structures.",
                "النسخة المجانية (غير المفعّلة) تسمح بتحليل منشآت بارتفاع لا يزيد عن " + M(MaxHeightM) + " م. " +
                "ارتفاع هذا النموذج " + M(height) + " م (من أدنى عقدة إلى أعلى عقدة). " +
                "فعّل AMS لتحليل منشآت أعلى.",
                "Бесплатная (неактивированная) версия позволяет анализировать конструкции " +
                "высотой не более " + M(MaxHeightM) + " м. " +
                "Высота этой модели " + M(height) + " м (от нижнего до верхнего узла). " +
                "Активируйте AMS для анализа более высоких конструкций.");
        }

        public static string AboutText()
        {
            return UiLang.T(
                "Free mode: full analysis and design. Saving and export require a license.",
                "النسخة المجانية: تحليل وتصميم كاملان. الحفظ والتصدير يحتاجان ترخيصاً.",
                "Бесплатный режим: полный анализ и проектирование. Для сохранения и экспорта нужна лицензия.");
        }

        /// <summary>
        /// Invariant culture so decimal separators in these messages do not depend on the user's
        /// regional settings.
        /// </summary>
        private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;
    }
}
