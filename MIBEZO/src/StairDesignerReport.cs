/*
 * Builds a printable calculation sheet for the stair open in the designer and shows it in a print
 * preview. ShowPreview checks that a stair is open, asks for a report language with AskLanguage,
 * and fetches the report data from the form. BuildItems then turns that data into a flat list of
 * typed Items: banner, section headings, text lines, table heads, table rows and notes. PrintPage
 * draws those Items top to bottom, page after page, through a shared State that remembers the next
 * Item and the page number. ItemHeight and DrawItem must agree on each Kind code.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;

namespace MIBEZO
{
    public static class StairDesignerReport
    {
        /// <summary>
        /// Fill for the title banner; the banner text is drawn over it in white.
        /// </summary>
        private static readonly Color BannerColor = Color.FromArgb(28, 55, 90);
        /// <summary>
        /// Fill shared by section headings (Kind 1) and table head rows (Kind 3).
        /// </summary>
        private static readonly Color HeadBg = Color.FromArgb(236, 242, 248);
        /// <summary>
        /// Fill for every second table body row, so rows alternate with plain white.
        /// </summary>
        private static readonly Color Alt = Color.FromArgb(248, 250, 252);
        /// <summary>
        /// Pen colour for table cell borders and note frames.
        /// </summary>
        private static readonly Color Line = Color.FromArgb(200, 210, 220);
        /// <summary>
        /// Fill behind note boxes (Kind 5).
        /// </summary>
        private static readonly Color NoteBg = Color.FromArgb(255, 249, 230);
        /// <summary>
        /// One printable block. Kind selects the layout: 0 banner, 1 section heading, 2 text line,
        /// 3 table head, 4 table row, 5 note.
        /// </summary>
        private sealed class Item
        {
            public int Kind;
            /// <summary>
            /// Kinds 0, 1, 2 and 5 read only Cells[0]. Kinds 3 and 4 hold one string per column,
            /// and there must be no more cells than Widths entries, because DrawItem reads
            /// Widths[i] for each cell.
            /// </summary>
            public string[] Cells;
            /// <summary>
            /// Column widths as fractions of the printable width, used only by Kinds 3 and 4. Every
            /// width array built in BuildItems sums to 1.0, so the columns fill the full margin
            /// width. For example, the span table uses 0.08 + 3×0.12 + 4×0.14 = 1.00.
            /// </summary>
            public float[] Widths;
            /// <summary>
            /// Set on every second row of a table; DrawItem then fills that row with the Alt colour
            /// instead of white.
            /// </summary>
            public bool Alt;
        }

        /// <summary>
        /// Paging state shared by the BeginPrint and PrintPage handlers of one PrintDocument. It
        /// lives across calls, so each page carries on where the last one stopped.
        /// </summary>
        private sealed class State
        {
            public List<Item> Items;
            /// <summary>
            /// Index of the next Item to draw. It advances only after an Item is fully drawn, so no
            /// Item is split across pages.
            /// </summary>
            public int Index;
            /// <summary>
            /// Page number shown in the footer; it is incremented at the start of each PrintPage
            /// call.
            /// </summary>
            public int Page;
            public int Language;
            public string Title;
        }

        /// <summary>
        /// Entry point for the report. It returns silently on a null or disposed form, and shows a
        /// message when the form's own selection field and Stair.SelectedforProp both show no
        /// stair. It also returns if the language dialog is cancelled or the data builder returns
        /// null. Exceptions from building the data, or from setting up and showing the preview,
        /// become a warning box rather than reaching the caller.
        /// </summary>
        public static void ShowPreview(StairForm form)
        {
            if (form == null || form.IsDisposed) return;
            if (form.GlSelectedStair == 0 && !(Stair.SelectedforProp > 0))
            {
                UiLang.MsgInfo("No stair is open in the designer.", "\u0644\u0627 \u064a\u0648\u062c\u062f \u062f\u0631\u062c \u0645\u0641\u062a\u0648\u062d \u0641\u064a \u0627\u0644\u0645\u0635\u0645\u0645.", "\u0412 \u043a\u043e\u043d\u0441\u0442\u0440\u0443\u043a\u0442\u043e\u0440\u0435 \u043d\u0435 \u043e\u0442\u043a\u0440\u044b\u0442\u0430 \u043b\u0435\u0441\u0442\u043d\u0438\u0446\u0430.");
                return;
            }
            int lang;
            if (!AskLanguage(form, out lang)) return;
            StairCalcReportData data;
            // Any exception from the form's data builder stops the report here, and its message is
            // shown to the user.
            try { data = form.BuildCalcReportData(); }
            catch (Exception ex) { MessageBox.Show(form, ex.Message, "Stair Report", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            if (data == null) return;
            State state = new State();
            state.Language = lang;
            state.Title = data.Title;
            // Items are built once, in the chosen language. Repeated renders of the document reuse
            // this same list.
            state.Items = BuildItems(data, lang);
            try
            {
                PrintDocument doc = new PrintDocument();
                // Sanitize swaps characters that are not allowed in file names, so the title can
                // serve as a file name for print-to-file output.
                doc.DocumentName = "StairReport_" + Sanitize(data.Title);
                ApplyPaper(doc);
                // The preview may render the document more than once, for example when it is
                // printed from the preview window. Resetting Index and Page at each BeginPrint
                // makes every render start again at the banner and page 1. Without this, a second
                // pass would start at the end of the list and print a lone footer page.
                doc.BeginPrint += delegate { state.Index = 0; state.Page = 0; };
                // Both handlers capture the same State object, which is how page breaks carry over
                // between PrintPage calls.
                doc.PrintPage += delegate(object s, PrintPageEventArgs e) { PrintPage(state, e); };
                using (PrintPreviewDialog d = new PrintPreviewDialog())
                {
                    d.Document = doc;
                    d.Width = 1000;
                    d.Height = 720;
                    d.Text = T(lang, "Stair calculation report / PDF", "\u062a\u0642\u0631\u064a\u0631 \u062d\u0633\u0627\u0628 \u0627\u0644\u062f\u0631\u062c / PDF", "\u041e\u0442\u0447\u0451\u0442 \u043f\u043e \u043b\u0435\u0441\u0442\u043d\u0438\u0446\u0435 / PDF");
                    d.ShowDialog(form);
                }
            }
            catch (Exception ex) { MessageBox.Show(form, ex.Message, "Stair Report", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
        }

        /// <summary>
        /// Shows a small modal dialog with a language list. It returns false on Cancel or close,
        /// and the caller then stops. On OK, lang holds the chosen combo index: 0 for English and 1
        /// or 2 for the other two entries.
        /// </summary>
        private static bool AskLanguage(StairForm owner, out int lang)
        {
            // Maps the global setting onto the three supported codes. Any value other than 1 or 2
            // becomes 0, so cb.SelectedIndex below is always a valid index.
            lang = Myglobals.TheLanguage == 1 ? 1 : (Myglobals.TheLanguage == 2 ? 2 : 0);
            using (Form f = new Form())
            {
                f.Text = T(lang, "Report options", "\u062e\u064a\u0627\u0631\u0627\u062a \u0627\u0644\u062a\u0642\u0631\u064a\u0631", "\u041f\u0430\u0440\u0430\u043c\u0435\u0442\u0440\u044b \u043e\u0442\u0447\u0451\u0442\u0430");
                f.FormBorderStyle = FormBorderStyle.FixedDialog; f.StartPosition = FormStartPosition.CenterParent;
                f.MinimizeBox = false; f.MaximizeBox = false; f.ClientSize = new Size(380, 130);
                f.Font = new Font("Segoe UI", 9F);
                // Language 1 gets a mirrored right-to-left layout. RightToLeftLayout only takes
                // effect together with RightToLeft.Yes.
                if (lang == 1) { f.RightToLeft = RightToLeft.Yes; f.RightToLeftLayout = true; }
                Label lb = new Label(); lb.Text = T(lang, "Language", "\u0627\u0644\u0644\u063a\u0629", "\u042f\u0437\u044b\u043a"); lb.AutoSize = true; lb.Location = new Point(16, 22);
                ComboBox cb = new ComboBox(); cb.DropDownStyle = ComboBoxStyle.DropDownList;
                cb.Items.Add("English"); cb.Items.Add("\u0627\u0644\u0639\u0631\u0628\u064a\u0629"); cb.Items.Add("\u0420\u0443\u0441\u0441\u043a\u0438\u0439");
                cb.SelectedIndex = lang; cb.Location = new Point(140, 18); cb.Width = 210;
                Button ok = new Button(); ok.Text = T(lang, "Preview", "\u0645\u0639\u0627\u064a\u0646\u0629", "\u041f\u0440\u043e\u0441\u043c\u043e\u0442\u0440"); ok.DialogResult = DialogResult.OK; ok.Location = new Point(170, 78); ok.Width = 90;
                Button cn = new Button(); cn.Text = T(lang, "Cancel", "\u0625\u0644\u063a\u0627\u0621", "\u041e\u0442\u043c\u0435\u043d\u0430"); cn.DialogResult = DialogResult.Cancel; cn.Location = new Point(268, 78); cn.Width = 90;
                // AcceptButton and CancelButton let Enter and Esc close the dialog with OK or
                // Cancel. The buttons' DialogResult values are what ShowDialog returns.
                f.Controls.Add(lb); f.Controls.Add(cb); f.Controls.Add(ok); f.Controls.Add(cn); f.AcceptButton = ok; f.CancelButton = cn;
                if (f.ShowDialog(owner) != DialogResult.OK) return false;
                // With DropDownList style and a preset index, the selection should not be
                // negative. The check still falls back to language 0 if it is.
                lang = cb.SelectedIndex < 0 ? 0 : cb.SelectedIndex;
                return true;
            }
        }

        /// <summary>
        /// Selects the first A4 entry that the current printer lists. If there is none, the
        /// printer's default paper is kept. The sheet is then set to landscape with 40-unit margins
        /// on every side, so MarginBounds in PrintPage is the page minus these margins.
        /// </summary>
        private static void ApplyPaper(PrintDocument doc)
        {
            foreach (PaperSize ps in doc.PrinterSettings.PaperSizes)
                if (ps.Kind == PaperKind.A4) { doc.DefaultPageSettings.PaperSize = ps; break; }
            doc.DefaultPageSettings.Landscape = true;
            doc.DefaultPageSettings.Margins = new Margins(40, 40, 40, 40);
        }

        /// <summary>
        /// Produces the whole report as Items in print order: banner, project and material lines,
        /// two span moment tables, the span steel table, the support table, the bar schedule,
        /// distribution lines and a closing note. Row colours restart with each table because alt
        /// is reset to false before each loop. Empty text fields print as a dash through Blank.
        /// </summary>
        private static List<Item> BuildItems(StairCalcReportData data, int lang)
        {
            List<Item> items = new List<Item>();
            items.Add(Banner(T(lang, "STAIR CALCULATION REPORT", "\u062a\u0642\u0631\u064a\u0631 \u062d\u0633\u0627\u0628 \u0627\u0644\u062f\u0631\u062c", "\u0420\u0410\u0421\u0427\u0401\u0422 \u041b\u0415\u0421\u0422\u041d\u0418\u0426\u042b")));
            // A null or empty project name prints as a dash. data.Title is used as is.
            string project = string.IsNullOrEmpty(data.Project) ? "—" : data.Project;
            items.Add(Text(T(lang, "Project", "\u0627\u0644\u0645\u0634\u0631\u0648\u0639", "\u041f\u0440\u043e\u0435\u043a\u0442") + ":  " + project
                + "      " + T(lang, "Stair", "\u0627\u0644\u062f\u0631\u062c", "\u041b\u0435\u0441\u0442\u043d\u0438\u0446\u0430") + ":  " + data.Title));
            items.Add(Text(T(lang, "Section", "\u0627\u0644\u0645\u0642\u0637\u0639", "\u0421\u0435\u0447\u0435\u043d\u0438\u0435") + ":  " + Blank(data.SectionName)
                + "      " + T(lang, "Concrete", "\u0627\u0644\u062e\u0631\u0633\u0627\u0646\u0629", "\u0411\u0435\u0442\u043e\u043d") + ":  " + Blank(data.Concrete)
                + "      " + T(lang, "Steel", "\u0627\u0644\u0641\u0648\u0644\u0627\u0630", "\u0421\u0442\u0430\u043b\u044c") + ":  " + Blank(data.Steel)));
            // M rounds each length to at most three decimals and drops trailing zeros. For
            // example, WidthM 1.2 prints "1.2 m" and 1.23456 prints "1.235 m".
            items.Add(Text(T(lang, "Width", "\u0627\u0644\u0639\u0631\u0636", "\u0428\u0438\u0440\u0438\u043d\u0430") + " " + M(data.WidthM) + " m"
                + "     " + T(lang, "Height", "\u0627\u0644\u0627\u0631\u062a\u0641\u0627\u0639", "\u0412\u044b\u0441\u043e\u0442\u0430") + " " + M(data.HeightM) + " m"
                + "     " + T(lang, "Thickness", "\u0627\u0644\u0633\u0645\u0627\u0643\u0629", "\u0422\u043e\u043b\u0449\u0438\u043d\u0430") + " " + M(data.ThicknessM) + " m"
                + "     " + T(lang, "Steps", "\u0627\u0644\u062f\u0631\u062c\u0627\u062a", "\u0421\u0442\u0443\u043f\u0435\u043d\u0438") + " " + data.Steps
                + "     " + T(lang, "Rise", "\u0627\u0644\u0642\u0627\u0626\u0645\u0629", "\u041f\u043e\u0434\u0441\u0442\u0443\u043f\u043e\u043a") + " " + M(data.StepRise) + " m"
                + "     " + T(lang, "Going", "\u0627\u0644\u0646\u0627\u0626\u0645\u0629", "\u041f\u0440\u043e\u0441\u0442\u0443\u043f\u044c") + " " + M(data.StepRun) + " m"));
            items.Add(Text(T(lang, "Top cover", "\u062a\u063a\u0637\u064a\u0629 \u0639\u0644\u0648\u064a\u0629", "\u0417\u0430\u0449\u0438\u0442\u043d\u044b\u0439 \u0441\u043b\u043e\u0439 \u0441\u0432\u0435\u0440\u0445\u0443") + " " + M(data.CoverTopMm) + " mm"
                + "     " + T(lang, "Bottom cover", "\u062a\u063a\u0637\u064a\u0629 \u0633\u0641\u0644\u064a\u0629", "\u0417\u0430\u0449\u0438\u0442\u043d\u044b\u0439 \u0441\u043b\u043e\u0439 \u0441\u043d\u0438\u0437\u0443") + " " + M(data.CoverBottomMm) + " mm"));
            items.Add(Section(T(lang, "Spans — M3 envelope (diagram value / 1000)", "\u0627\u0644\u0641\u062a\u062d\u0627\u062a — \u0645\u063a\u0644\u0641 M3 (\u0642\u064a\u0645\u0629 \u0627\u0644\u0645\u062e\u0637\u0637 \u00f7 1000)", "\u041f\u0440\u043e\u043b\u0451\u0442\u044b — \u043e\u0433\u0438\u0431\u0430\u044e\u0449\u0430\u044f M3 (\u0437\u043d\u0430\u0447\u0435\u043d\u0438\u0435 \u044d\u043f\u044e\u0440\u044b / 1000)")));
            // Without moments, the note is added and every moment cell in both span tables below
            // prints a dash instead of a number.
            if (!data.HasMoments)
                items.Add(Note(T(lang,
                    "No analysis stations are loaded. Run the analysis, then open the designer again, to fill the moments.",
                    "\u0644\u0627 \u062a\u0648\u062c\u062f \u0645\u062d\u0637\u0627\u062a \u062a\u062d\u0644\u064a\u0644 \u0645\u062d\u0645\u0651\u0644\u0629. \u0634\u063a\u0651\u0644 \u0627\u0644\u062a\u062d\u0644\u064a\u0644 \u062b\u0645 \u0623\u0639\u062f \u0641\u062a\u062d \u0627\u0644\u0645\u0635\u0645\u0645 \u0644\u0645\u0644\u0621 \u0627\u0644\u0639\u0632\u0648\u0645.",
                    "\u0421\u0442\u0430\u043d\u0446\u0438\u0438 \u0440\u0430\u0441\u0447\u0451\u0442\u0430 \u043d\u0435 \u0437\u0430\u0433\u0440\u0443\u0436\u0435\u043d\u044b. \u0412\u044b\u043f\u043e\u043b\u043d\u0438\u0442\u0435 \u0440\u0430\u0441\u0447\u0451\u0442 \u0438 \u0441\u043d\u043e\u0432\u0430 \u043e\u0442\u043a\u0440\u043e\u0439\u0442\u0435 \u043a\u043e\u043d\u0441\u0442\u0440\u0443\u043a\u0442\u043e\u0440.")));
            // Eight columns: number, type, plan length, developed length, then positive and
            // negative moment at the left end and at mid span. The right-end moments are printed
            // as a second table keyed by the same span number.
            float[] spanW = new float[] { 0.08F, 0.12F, 0.12F, 0.12F, 0.14F, 0.14F, 0.14F, 0.14F };
            items.Add(Head(spanW, new string[] { "#", T(lang, "Type", "\u0627\u0644\u0646\u0648\u0639", "\u0422\u0438\u043f"),
                T(lang, "Plan m", "\u0645\u0633\u0642\u0637 \u0645", "\u041f\u043b\u0430\u043d \u043c"),
                T(lang, "Dev. m", "\u0645\u0637\u0648\u0631 \u0645", "\u0420\u0430\u0437\u0432. \u043c"),
                "M+ L", "M− L",
                "M+ " + T(lang, "mid", "\u0648\u0633\u0637", "\u0441\u0440\u0435\u0434"),
                "M− " + T(lang, "mid", "\u0648\u0633\u0637", "\u0441\u0440\u0435\u0434") }));
            bool alt = false;
            foreach (StairSpanCalcRow s in data.Spans)
            {
                items.Add(Row(spanW, alt, new string[] { s.Index.ToString(), s.IsFlight ? T(lang, "Flight", "\u0634\u0627\u062d\u0637", "\u041c\u0430\u0440\u0448") : T(lang, "Landing", "\u0628\u0633\u0637\u0629", "\u041f\u043b\u043e\u0449\u0430\u0434\u043a\u0430"),
                    M(s.PlanLength), M(s.DevelopedLength),
                    data.HasMoments ? M(s.MomentPosLeft) : "—", data.HasMoments ? M(s.MomentNegLeft) : "—",
                    data.HasMoments ? M(s.MomentPosMid) : "—", data.HasMoments ? M(s.MomentNegMid) : "—" }));
                alt = !alt;
            }
            // The second span table holds only the right-end moments. Its three fractions also sum
            // to 1.0.
            float[] rightW = new float[] { 0.16F, 0.42F, 0.42F };
            items.Add(Head(rightW, new string[] { "#", "M+ " + T(lang, "right", "\u064a\u0645\u064a\u0646", "\u043f\u0440\u0430\u0432\u043e"),
                "M− " + T(lang, "right", "\u064a\u0645\u064a\u0646", "\u043f\u0440\u0430\u0432\u043e") }));
            alt = false;
            foreach (StairSpanCalcRow s in data.Spans)
            {
                items.Add(Row(rightW, alt, new string[] { s.Index.ToString(),
                    data.HasMoments ? M(s.MomentPosRight) : "—", data.HasMoments ? M(s.MomentNegRight) : "—" }));
                alt = !alt;
            }
            items.Add(Section(T(lang, "Required steel and provided bars", "\u0627\u0644\u0641\u0648\u0644\u0627\u0630 \u0627\u0644\u0645\u0637\u0644\u0648\u0628 \u0648\u0627\u0644\u0642\u0636\u0628\u0627\u0646 \u0627\u0644\u0645\u0639\u062a\u0645\u062f\u0629", "\u0422\u0440\u0435\u0431\u0443\u0435\u043c\u0430\u044f \u0430\u0440\u043c\u0430\u0442\u0443\u0440\u0430 \u0438 \u043f\u0440\u0438\u043d\u044f\u0442\u044b\u0435 \u0441\u0442\u0435\u0440\u0436\u043d\u0438")));
            // The note only warns. The table below is still printed, and AsText shows NaN areas as
            // dashes and negative areas as "NG".
            if (!data.HasDesign)
                items.Add(Note(T(lang,
                    "Reinforcement areas are empty. Use Calculate in the designer before this report if you need As.",
                    "\u0645\u0633\u0627\u062d\u0627\u062a \u0627\u0644\u062a\u0633\u0644\u064a\u062d \u0641\u0627\u0631\u063a\u0629. \u0627\u0633\u062a\u062e\u062f\u0645 \u0627\u062d\u0633\u0628 \u0641\u064a \u0627\u0644\u0645\u0635\u0645\u0645 \u0642\u0628\u0644 \u0647\u0630\u0627 \u0627\u0644\u062a\u0642\u0631\u064a\u0631 \u0625\u0630\u0627 \u0623\u0631\u062f\u062a As.",
                    "\u041f\u043b\u043e\u0449\u0430\u0434\u0438 \u0430\u0440\u043c\u0430\u0442\u0443\u0440\u044b \u043f\u0443\u0441\u0442\u044b. \u041d\u0430\u0436\u043c\u0438\u0442\u0435 \u00ab\u0420\u0430\u0441\u0447\u0451\u0442\u00bb \u0432 \u043a\u043e\u043d\u0441\u0442\u0440\u0443\u043a\u0442\u043e\u0440\u0435, \u0435\u0441\u043b\u0438 \u043d\u0443\u0436\u0435\u043d As.")));
            float[] barW = new float[] { 0.10F, 0.14F, 0.18F, 0.18F, 0.20F, 0.20F };
            items.Add(Head(barW, new string[] { T(lang, "Span", "\u0641\u062a\u062d\u0629", "\u041f\u0440\u043e\u043b\u0451\u0442"), T(lang, "Type", "\u0627\u0644\u0646\u0648\u0639", "\u0422\u0438\u043f"),
                "As " + T(lang, "top", "\u0639\u0644\u0648\u064a", "\u0432\u0435\u0440\u0445") + " mm²",
                "As " + T(lang, "bottom", "\u0633\u0641\u0644\u064a", "\u043d\u0438\u0437") + " mm²",
                T(lang, "Top bars", "\u0639\u0644\u0648\u064a", "\u0412\u0435\u0440\u0445"),
                T(lang, "Bottom bars", "\u0633\u0641\u0644\u064a", "\u041d\u0438\u0437") }));
            alt = false;
            foreach (StairSpanCalcRow s in data.Spans)
            {
                items.Add(Row(barW, alt, new string[] { s.Index.ToString(), s.IsFlight ? T(lang, "Flight", "\u0634\u0627\u062d\u0637", "\u041c\u0430\u0440\u0448") : T(lang, "Landing", "\u0628\u0633\u0637\u0629", "\u041f\u043b\u043e\u0449\u0430\u0434\u043a\u0430"),
                    AsText(s.AsTop), AsText(s.AsBottom), Blank(s.BarsTop), Blank(s.BarsBottom) }));
                alt = !alt;
            }
            items.Add(Section(T(lang, "Supports", "\u0627\u0644\u0645\u0633\u0627\u0646\u062f", "\u041e\u043f\u043e\u0440\u044b")));
            float[] supW = new float[] { 0.16F, 0.21F, 0.21F, 0.21F, 0.21F };
            items.Add(Head(supW, new string[] { "#", "As " + T(lang, "top", "\u0639\u0644\u0648\u064a", "\u0432\u0435\u0440\u0445"), "As " + T(lang, "bottom", "\u0633\u0641\u0644\u064a", "\u043d\u0438\u0437"),
                T(lang, "Top bars", "\u0639\u0644\u0648\u064a", "\u0412\u0435\u0440\u0445"), T(lang, "Bottom bars", "\u0633\u0641\u0644\u064a", "\u041d\u0438\u0437") }));
            alt = false;
            // Supports get their own table with the same area and bar columns as the spans, but
            // without a Type column.
            foreach (StairSupportCalcRow sp in data.Supports)
            {
                items.Add(Row(supW, alt, new string[] { sp.Index.ToString(), AsText(sp.AsTop), AsText(sp.AsBottom), Blank(sp.BarsTop), Blank(sp.BarsBottom) }));
                alt = !alt;
            }
            items.Add(Section(T(lang, "Longitudinal bar schedule", "\u062a\u0641\u0631\u064a\u062f \u0627\u0644\u0642\u0636\u0628\u0627\u0646 \u0627\u0644\u0637\u0648\u0644\u064a\u0629", "\u0421\u043f\u0435\u0446\u0438\u0444\u0438\u043a\u0430\u0446\u0438\u044f \u043f\u0440\u043e\u0434\u043e\u043b\u044c\u043d\u044b\u0445 \u0441\u0442\u0435\u0440\u0436\u043d\u0435\u0439")));
            float[] lenW = new float[] { 0.10F, 0.14F, 0.28F, 0.14F, 0.34F };
            items.Add(Head(lenW, new string[] { T(lang, "Mark", "\u0627\u0644\u0631\u0642\u0645", "\u041c\u0430\u0440\u043a\u0430"), T(lang, "Face", "\u0627\u0644\u0648\u062c\u0647", "\u0413\u0440\u0430\u043d\u044c"), T(lang, "Bars", "\u0627\u0644\u0642\u0636\u0628\u0627\u0646", "\u0421\u0442\u0435\u0440\u0436\u043d\u0438"),
                "L (m)", T(lang, "Segments (m)", "\u0627\u0644\u0623\u062c\u0632\u0627\u0621 (\u0645)", "\u0423\u0447\u0430\u0441\u0442\u043a\u0438 (\u043c)") }));
            alt = false;
            // The table head is printed even when there are no bars, with the note directly under
            // it in place of rows.
            if (data.Bars.Count == 0)
                items.Add(Note(T(lang, "No longitudinal bars are drawn yet.", "\u0644\u0627 \u062a\u0648\u062c\u062f \u0642\u0636\u0628\u0627\u0646 \u0637\u0648\u0644\u064a\u0629 \u0645\u0631\u0633\u0648\u0645\u0629 \u0628\u0639\u062f.", "\u041f\u0440\u043e\u0434\u043e\u043b\u044c\u043d\u044b\u0435 \u0441\u0442\u0435\u0440\u0436\u043d\u0438 \u0435\u0449\u0451 \u043d\u0435 \u043f\u043e\u0441\u0442\u0440\u043e\u0435\u043d\u044b.")));
            foreach (StairBarCalcRow b in data.Bars)
            {
                // The bar mark is wrapped in brackets. Spec and Segments are printed as given,
                // without the Blank fallback used elsewhere.
                items.Add(Row(lenW, alt, new string[] { "(" + b.Mark + ")", b.TopFace ? T(lang, "Top", "\u0639\u0644\u0648\u064a", "\u0412\u0435\u0440\u0445") : T(lang, "Bottom", "\u0633\u0641\u0644\u064a", "\u041d\u0438\u0437"),
                    b.Spec, M(b.Length), b.Segments }));
                alt = !alt;
            }
            items.Add(Text(T(lang, "Distribution", "\u062a\u0648\u0632\u064a\u0639 \u0627\u0644\u0639\u0631\u0636", "\u0420\u0430\u0441\u043f\u0440\u0435\u0434\u0435\u043b\u0435\u043d\u0438\u0435")
                + "   " + T(lang, "Top", "\u0639\u0644\u0648\u064a", "\u0412\u0435\u0440\u0445") + " " + data.DistTop
                + "     " + T(lang, "Bottom", "\u0633\u0641\u0644\u064a", "\u041d\u0438\u0437") + " " + data.DistBottom));
            items.Add(Text(T(lang, "Step bars", "\u0642\u0636\u0628\u0627\u0646 \u0627\u0644\u062f\u0631\u062c\u0627\u062a", "\u0421\u0442\u0435\u0440\u0436\u043d\u0438 \u0441\u0442\u0443\u043f\u0435\u043d\u0435\u0439") + " " + data.StepBars
                + "     " + T(lang, "Nosing", "\u0627\u0644\u0623\u0646\u0641", "\u041d\u043e\u0441\u0438\u043a") + " " + data.NosingBars));
            items.Add(Note(T(lang,
                "Moments are the M3 station envelope already used by this designer, printed as on the moment diagram (value / 1000). Required areas are the rectangular-section results from Calculate. Bar lengths are the longitudinal polylines drawn on the section. This sheet does not replace the analysis model.",
                "\u0627\u0644\u0639\u0632\u0648\u0645 \u0647\u064a \u0645\u063a\u0644\u0641 \u0645\u062d\u0637\u0627\u062a M3 \u0627\u0644\u0630\u064a \u064a\u0633\u062a\u062e\u062f\u0645\u0647 \u0627\u0644\u0645\u0635\u0645\u0645\u060c \u0648\u0645\u0637\u0628\u0648\u0639\u0629 \u0643\u0645\u0627 \u0641\u064a \u0645\u062e\u0637\u0637 \u0627\u0644\u0639\u0632\u0645 (\u0627\u0644\u0642\u064a\u0645\u0629 \u00f7 1000). \u0627\u0644\u0645\u0633\u0627\u062d\u0627\u062a \u0627\u0644\u0645\u0637\u0644\u0648\u0628\u0629 \u0647\u064a \u0646\u062a\u064a\u062c\u0629 \u0627\u0644\u0645\u0642\u0637\u0639 \u0627\u0644\u0645\u0633\u062a\u0637\u064a\u0644 \u0645\u0646 \u0632\u0631 \u0627\u062d\u0633\u0628. \u0623\u0637\u0648\u0627\u0644 \u0627\u0644\u0642\u0636\u0628\u0627\u0646 \u0647\u064a \u062e\u0637\u0648\u0637 \u0627\u0644\u062a\u0633\u0644\u064a\u062d \u0627\u0644\u0637\u0648\u0644\u064a \u0627\u0644\u0645\u0631\u0633\u0648\u0645\u0629 \u0639\u0644\u0649 \u0627\u0644\u0645\u0642\u0637\u0639. \u0647\u0630\u0647 \u0627\u0644\u0648\u0631\u0642\u0629 \u0644\u0627 \u062a\u0633\u062a\u0628\u062f\u0644 \u0646\u0645\u0648\u0630\u062c \u0627\u0644\u062a\u062d\u0644\u064a\u0644.",
                "\u041c\u043e\u043c\u0435\u043d\u0442\u044b — \u043e\u0433\u0438\u0431\u0430\u044e\u0449\u0430\u044f \u0441\u0442\u0430\u043d\u0446\u0438\u0439 M3, \u043a\u043e\u0442\u043e\u0440\u0443\u044e \u0443\u0436\u0435 \u0438\u0441\u043f\u043e\u043b\u044c\u0437\u0443\u0435\u0442 \u043a\u043e\u043d\u0441\u0442\u0440\u0443\u043a\u0442\u043e\u0440, \u043a\u0430\u043a \u043d\u0430 \u044d\u043f\u044e\u0440\u0435 (\u0437\u043d\u0430\u0447\u0435\u043d\u0438\u0435 / 1000). \u0422\u0440\u0435\u0431\u0443\u0435\u043c\u044b\u0435 \u043f\u043b\u043e\u0449\u0430\u0434\u0438 — \u0440\u0435\u0437\u0443\u043b\u044c\u0442\u0430\u0442 \u043f\u0440\u044f\u043c\u043e\u0443\u0433\u043e\u043b\u044c\u043d\u043e\u0433\u043e \u0441\u0435\u0447\u0435\u043d\u0438\u044f \u043f\u043e\u0441\u043b\u0435 \u00ab\u0420\u0430\u0441\u0447\u0451\u0442\u00bb. \u0414\u043b\u0438\u043d\u044b — \u043f\u043e\u043b\u0438\u043b\u0438\u043d\u0438\u0438 \u043f\u0440\u043e\u0434\u043e\u043b\u044c\u043d\u043e\u0439 \u0430\u0440\u043c\u0430\u0442\u0443\u0440\u044b \u043d\u0430 \u0441\u0435\u0447\u0435\u043d\u0438\u0438. \u041b\u0438\u0441\u0442 \u043d\u0435 \u0437\u0430\u043c\u0435\u043d\u044f\u0435\u0442 \u0440\u0430\u0441\u0447\u0451\u0442\u043d\u0443\u044e \u043c\u043e\u0434\u0435\u043b\u044c.")));
            return items;
        }

        /// <summary>
        /// Draws as many whole Items as fit on one page, starting at state.Index, then draws the
        /// footer and sets HasMorePages. Fonts and brushes are created and disposed on every call,
        /// so nothing graphic is held between pages.
        /// </summary>
        private static void PrintPage(State state, PrintPageEventArgs e)
        {
            state.Page++;
            Graphics g = e.Graphics;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            Rectangle bounds = e.MarginBounds;
            float y = bounds.Top;
            // 18 units at the bottom of the margin area are kept free for the footer, which is
            // drawn 14 units above the bottom. For example, if MarginBounds runs from Top 40 to
            // Bottom 787, Items may end no lower than 769 and the footer starts at 773.
            float limit = bounds.Bottom - 18;
            using (Font bannerFont = new Font("Tahoma", 14F, FontStyle.Bold))
            using (Font headFont = new Font("Tahoma", 8.5F, FontStyle.Bold))
            using (Font bodyFont = new Font("Tahoma", 8.5F))
            using (Font noteFont = new Font("Tahoma", 8F))
            using (SolidBrush white = new SolidBrush(Color.White))
            using (SolidBrush black = new SolidBrush(Color.Black))
            using (SolidBrush bannerBrush = new SolidBrush(BannerColor))
            using (SolidBrush headBrush = new SolidBrush(HeadBg))
            using (SolidBrush altBrush = new SolidBrush(Alt))
            using (SolidBrush noteBrush = new SolidBrush(NoteBg))
            using (Pen grid = new Pen(Line))
            {
                while (state.Index < state.Items.Count)
                {
                    Item item = state.Items[state.Index];
                    float itemHeight = ItemHeight(item, g, bodyFont, noteFont, bannerFont, bounds.Width);
                    // An Item that would cross the limit moves to the next page, but only if
                    // something is already drawn on this page. The first Item on a page is always
                    // drawn, even when it is too tall, so an oversized Item cannot make every page
                    // empty and the loop cannot repeat forever.
                    if (y > bounds.Top && y + itemHeight > limit) break;
                    DrawItem(item, g, bounds.Left, y, bounds.Width, itemHeight, bannerFont, headFont,
                        bodyFont, noteFont, white, black, bannerBrush, headBrush, altBrush, noteBrush, grid);
                    y += itemHeight;
                    state.Index++;
                }
                // The footer shows the stair title followed by the page number.
                string foot = state.Title + "    " + state.Page;
                g.DrawString(foot, noteFont, black, bounds.Left, bounds.Bottom - 14);
            }
            // Asks for another page while Items remain. Once the last Item is drawn this is false,
            // and the document ends.
            e.HasMorePages = state.Index < state.Items.Count;
        }

        /// <summary>
        /// Returns the vertical space an Item takes: fixed 32 for the banner, 22 for section
        /// headings and 18 for table rows. Text lines and notes are measured wrapped to the width
        /// minus 8, plus 6 of padding, with at least 16. Note text is measured with the note font
        /// and everything else with the body font. The banner font is passed in but not used for
        /// measuring, because banners have a fixed height.
        /// </summary>
        private static float ItemHeight(Item item, Graphics g, Font body, Font note, Font banner, int width)
        {
            if (item.Kind == 0) return 32;
            if (item.Kind == 1) return 22;
            if (item.Kind == 3 || item.Kind == 4) return 18;
            Font font = item.Kind == 5 ? note : body;
            // A missing or empty Cells array is measured as an empty string, so it gets the
            // 16-unit minimum.
            string text = item.Cells != null && item.Cells.Length > 0 ? item.Cells[0] : "";
            SizeF size = g.MeasureString(text, font, width - 8);
            return Math.Max(16F, size.Height + 6);
        }

        /// <summary>
        /// Paints one Item into the box from (x, y) with width w and height h. h comes from
        /// ItemHeight, so each Kind branch here must match the sizing rule there. Kind 2, and any
        /// unknown Kind, falls through to plain wrapped text.
        /// </summary>
        private static void DrawItem(Item item, Graphics g, float x, float y, float w, float h,
            Font bannerFont, Font headFont, Font bodyFont, Font noteFont,
            Brush white, Brush black, Brush bannerBrush, Brush headBrush, Brush altBrush, Brush noteBrush, Pen grid)
        {
            if (item.Kind == 0)
            {
                // The banner fill stops 4 units short of the full height, which leaves a gap
                // before the next Item. The title is centred inside the filled area.
                g.FillRectangle(bannerBrush, x, y, w, h - 4);
                DrawCenter(g, item.Cells[0], bannerFont, white, x, y, w, h - 4);
            }
            else if (item.Kind == 1)
            {
                // The heading bar is inset by 2 at the top and the bottom, and the text is drawn
                // without wrapping, 6 units in from the left.
                g.FillRectangle(headBrush, x, y + 2, w, h - 4);
                g.DrawString(item.Cells[0], headFont, black, x + 6, y + 4);
            }
            else if (item.Kind == 5)
            {
                // The note box is filled and framed, and the text wraps inside a rectangle inset 4
                // on each side. That matches the width minus 8 used when the note was measured.
                g.FillRectangle(noteBrush, x, y + 1, w, h - 2);
                g.DrawRectangle(grid, x, y + 1, w, h - 2);
                RectangleF rect = new RectangleF(x + 4, y + 2, w - 8, h - 4);
                g.DrawString(item.Cells[0], noteFont, black, rect);
            }
            else if (item.Kind == 3 || item.Kind == 4)
            {
                // Head rows use the heading fill. Body rows switch between the Alt fill and plain
                // white according to item.Alt. Brushes.White is a shared system brush, which is
                // why it is not one of the brushes disposed in PrintPage.
                g.FillRectangle(item.Kind == 3 ? headBrush : (item.Alt ? altBrush : Brushes.White), x, y, w, h - 1);
                float cx = x;
                Font font = item.Kind == 3 ? headFont : bodyFont;
                int count = item.Cells.Length;
                for (int i = 0; i < count; i++)
                {
                    // Each column is a fraction of the full width. With w = 1000 and widths {0.16,
                    // 0.42, 0.42}, the cells are 160, 420 and 420 wide and start at x, x+160 and
                    // x+580. Text wraps and clips inside each cell, 3 units from its left edge.
                    float cw = w * item.Widths[i];
                    g.DrawRectangle(grid, cx, y, cw, h - 1);
                    RectangleF rect = new RectangleF(cx + 3, y + 1, cw - 5, h - 2);
                    // A null cell is drawn as empty rather than passed on as null.
                    g.DrawString(item.Cells[i] ?? "", font, black, rect);
                    cx += cw;
                }
            }
            else
            {
                g.DrawString(item.Cells[0], bodyFont, black, new RectangleF(x + 2, y, w - 4, h));
            }
        }

        /// <summary>
        /// Centres text in a box. Math.Max(0, …) pins text that is wider or taller than the box to
        /// the box's left or top edge, instead of letting it start outside.
        /// </summary>
        private static void DrawCenter(Graphics g, string text, Font font, Brush brush, float x, float y, float w, float h)
        {
            SizeF size = g.MeasureString(text, font);
            g.DrawString(text, font, brush, x + Math.Max(0, (w - size.Width) / 2), y + Math.Max(0, (h - size.Height) / 2));
        }

        /// <summary>
        /// Factories that fill one Item per Kind. Their Kind codes are the ones that ItemHeight and
        /// DrawItem check.
        /// </summary>
        private static Item Banner(string text) { Item i = new Item(); i.Kind = 0; i.Cells = new string[] { text }; return i; }
        private static Item Section(string text) { Item i = new Item(); i.Kind = 1; i.Cells = new string[] { text }; return i; }
        private static Item Text(string text) { Item i = new Item(); i.Kind = 2; i.Cells = new string[] { text }; return i; }
        private static Item Note(string text) { Item i = new Item(); i.Kind = 5; i.Cells = new string[] { text }; return i; }
        private static Item Head(float[] widths, string[] cells) { return new Item { Kind = 3, Widths = widths, Cells = cells }; }
        private static Item Row(float[] widths, bool alt, string[] cells) { return new Item { Kind = 4, Widths = widths, Cells = cells, Alt = alt }; }

        /// <summary>
        /// Formats a steel area in mm²: NaN becomes a dash, a negative value becomes "NG", and
        /// anything else is rounded to a whole number. Math.Round rounds halves to the even number,
        /// so 412.5 gives "412" and 413.5 gives "414".
        /// </summary>
        private static string AsText(double value)
        {
            if (double.IsNaN(value)) return "—";
            if (value < 0) return "NG";
            return Math.Round(value, 0).ToString("0");
        }

        /// <summary>
        /// Rounds to three decimals and drops trailing zeros: 2.34567 gives "2.346" and 3.0 gives
        /// "3". The decimal separator follows the current culture.
        /// </summary>
        private static string M(double value) { return Math.Round(value, 3).ToString("0.###"); }
        /// <summary>
        /// Null, empty or whitespace-only text prints as a dash.
        /// </summary>
        private static string Blank(string value) { return string.IsNullOrWhiteSpace(value) ? "—" : value; }
        /// <summary>
        /// Picks one of three texts by language code. Code 1 gives the second text, code 2 the
        /// third, and any other code the first.
        /// </summary>
        private static string T(int lang, string en, string ar, string ru) { return lang == 1 ? ar : (lang == 2 ? ru : en); }
        /// <summary>
        /// Makes a title usable in a file name. A null or empty title becomes "Stair", and each
        /// character that Path.GetInvalidFileNameChars lists becomes an underscore, so "A/B" turns
        /// into "A_B" because '/' is in that list.
        /// </summary>
        private static string Sanitize(string name)
        {
            if (string.IsNullOrEmpty(name)) return "Stair";
            foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return name;
        }
    }
}
