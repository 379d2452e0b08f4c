/*
 * Two small dialogs for frequency-domain matching. MatchRangeForm asks for a frequency band,
 * pre-filled from the caller's bounds with fallbacks, and publishes FreqMin and FreqMax only after
 * both parse and satisfy 0 < min < max. FrequencyContentForm plots reference and matched Fourier
 * amplitudes as two curves on one frequency axis, closed by a single OK button.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    // Small bounds prompt for the frequency-domain matching range.
    internal sealed class MatchRangeForm : Form
    {
        private readonly TextBox _min, _max;
        /// <summary>
        /// Written only by AcceptRange on valid input, so after Cancel they keep their default of
        /// zero.
        /// </summary>
        public double FreqMin, FreqMax;

        public MatchRangeForm(double fmin, double fmax, bool timeDomain)
        {
            Text = ThText.S("Set Matching Parameters", "ضبط معاملات المطابقة", "Параметры согласования");
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false; MinimizeBox = false; MaximizeBox = false;
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            // Time-domain mode needs a taller form for the longer note, and labelTop below moves
            // the inputs down by the same amount (74 instead of 52).
            ClientSize = new Size(440, timeDomain ? 214 : 176);

            var note = new Label { Location = new Point(12, 10), Size = new Size(416, timeDomain ? 56 : 36),
                Text = timeDomain
                    ? ThText.S("Time-domain wavelet matching is not available. This range is used when you match in the frequency domain. Outside it, Fourier amplitudes stay as they are.",
                        "المطابقة بالمويجات في المجال الزمني غير متوفرة. هذا المجال يُستخدم عند المطابقة في مجال التردد. خارجه تبقى مطالات فورييه كما هي.",
                        "Вейвлет-согласование во времени недоступно. Диапазон используется при частотном согласовании. Вне его амплитуды Фурье не меняются.")
                    : ThText.S("Frequency range for frequency-domain matching. Outside this range the Fourier amplitudes are left unchanged.",
                        "مجال التردد للمطابقة في مجال التردد. خارج هذا المجال تبقى مطالات فورييه كما هي.",
                        "Диапазон частот частотного согласования. Вне его амплитуды Фурье не меняются.") };
            int labelTop = timeDomain ? 74 : 52;
            var lbl1 = new Label { Location = new Point(12, labelTop), Size = new Size(220, 20),
                Text = ThText.S("Minimum Frequency (Hz)", "التردد الأدنى (هرتز)", "Минимальная частота (Гц)") };
            var lbl2 = new Label { Location = new Point(12, labelTop + 30), Size = new Size(220, 20),
                Text = ThText.S("Maximum Frequency (Hz)", "التردد الأعلى (هرتز)", "Максимальная частота (Гц)") };
            _min = new TextBox { Location = new Point(250, labelTop - 2), Size = new Size(100, 20) };
            _max = new TextBox { Location = new Point(250, labelTop + 28), Size = new Size(100, 20) };
            // The negated comparison also catches NaN, so a non-positive or NaN minimum becomes
            // 0.01.
            if (!(fmin > 0.0)) fmin = 0.01;
            // A maximum that is not above the minimum, or is NaN, becomes 100; for example, fmin =
            // -1 and fmax = 0.005 end up as 0.01 and 100.
            if (!(fmax > fmin)) fmax = 100.0;
            _min.Text = TimeHistory.Format(fmin);
            _max.Text = TimeHistory.Format(fmax);
            var ok = new Button { Size = new Size(72, 23), Location = new Point(12, ClientSize.Height - 36),
                Text = ThText.S("OK", "موافق", "ОК"), UseVisualStyleBackColor = true };
            // OK has no DialogResult, so the form stays open until AcceptRange accepts the input.
            ok.Click += (s, ev) => AcceptRange();
            var cancel = new Button { Size = new Size(72, 23), Location = new Point(96, ClientSize.Height - 36),
                Text = ThText.S("Cancel", "إلغاء", "Отмена"), UseVisualStyleBackColor = true,
                DialogResult = DialogResult.Cancel };
            // Escape maps to Cancel, which closes with DialogResult.Cancel and leaves FreqMin and
            // FreqMax untouched.
            CancelButton = cancel;
            Controls.AddRange(new Control[] { note, lbl1, _min, lbl2, _max, ok, cancel });
        }

        private void AcceptRange()
        {
            double a, b;
            // The checks are negated so that NaN fails them too; "0" and "50" are rejected because
            // the minimum must be positive, while "0.1" and "50" pass.
            if (!TimeHistory.TryParse(_min.Text, out a) || !TimeHistory.TryParse(_max.Text, out b) ||
                !(a > 0.0) || !(b > a))
            {
                MessageBox.Show(this, ThText.S("Enter a minimum frequency greater than zero and a larger maximum.",
                    "أدخل تردداً أدنى أكبر من صفر وتردداً أعلى منه.", "Введите минимальную частоту больше нуля и большую максимальную."),
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The fields are set before DialogResult, so a caller that sees OK reads the validated
            // band.
            FreqMin = a; FreqMax = b; DialogResult = DialogResult.OK; Close();
        }
    }

    // Reference and matched Fourier amplitudes on one frequency axis.
    internal sealed class FrequencyContentForm : Form
    {
        public FrequencyContentForm(double[] fRef, double[] aRef, double[] fMat, double[] aMat)
        {
            Text = ThText.S("Frequency Content", "المحتوى الترددي", "Частотный состав");
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false; MinimizeBox = false;
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new Size(760, 460);
            MinimumSize = new Size(640, 400);

            var proc = new TimeHistoryPlot { Dock = DockStyle.Fill };
            proc.AxisX = ThText.S("Frequency (Hz)", "التردد (هرتز)", "Частота (Гц)");
            proc.AxisY = ThText.S("Fourier amplitude", "مطال فورييه", "Амплитуда Фурье");
            proc.EmptyText = ThText.S("No frequency content", "لا يوجد محتوى ترددي", "Нет частотного состава");
            var series = new List<TimeHistorySeries>();
            // A curve needs at least two points; missing or single-point data is left out rather
            // than plotted.
            if (fRef != null && aRef != null && fRef.Length > 1)
                series.Add(Curve(ThText.S("Reference", "المرجعي", "Исходный"), Color.Blue, fRef, aRef));
            if (fMat != null && aMat != null && fMat.Length > 1)
                series.Add(Curve(ThText.S("Matched", "المطابق", "Согласованный"), Color.Red, fMat, aMat));
            // The second argument is true only when both curves are present.
            proc.SetSeries(series, series.Count > 1);

            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 44 };
            var ok = new Button { Size = new Size(72, 23), Location = new Point(12, 10),
                Text = ThText.S("OK", "موافق", "ОК"), UseVisualStyleBackColor = true,
                DialogResult = DialogResult.OK };
            bottom.Controls.Add(ok);
            // OK serves as both Accept and Cancel, so Enter and Escape both close the form with
            // DialogResult.OK.
            AcceptButton = ok; CancelButton = ok;
            // The Fill plot is added before the Bottom panel so that the panel claims its strip
            // first and the plot fills only the remaining space.
            Controls.Add(proc);
            Controls.Add(bottom);
        }

        /// <summary>
        /// The series holds the caller's arrays by reference, so later changes to them show up in
        /// the plot.
        /// </summary>
        private static TimeHistorySeries Curve(string name, Color color, double[] x, double[] y)
        {
            var s = new TimeHistorySeries();
            s.Name = name; s.Color = color; s.X = x; s.Y = y;
            return s;
        }
    }
}
