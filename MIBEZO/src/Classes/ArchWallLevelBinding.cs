/*
 * Keeps each architectural wall's vertical extent tied to story levels, stored as a story index
 * plus an offset for both the bottom and the top. Binding reads the wall's point heights, snaps
 * each end to the nearest story and keeps the remainder as a rounded offset. Apply works the other
 * way and rewrites the four corner heights from the stored pairs. RefreshAll reapplies the bound
 * walls and then clips them to roofs. The five fields per wall go to and from a text block, and
 * helpers fill, select and parse story choices whose captions carry each story's Z.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    /// <summary>تثبيت الجدار المعماري مع الأدوار.</summary>
    public static class ArchWallLevelBinding
    {
        public const string FileTag = "AWLVL";

        /// <summary>
        /// Smallest wall height Apply allows; a top closer to the base than this is raised to base
        /// plus 0.05.
        /// </summary>
        private const double MinHeight = 0.05;
        /// <summary>
        /// Tolerance used by IsStoryDown so that nearly equal corner heights are not read as a
        /// downward wall.
        /// </summary>
        private const double ZEps = 0.002;

        /// <summary>
        /// Marks the wall as bound after resolving its stories. An already bound wall keeps its
        /// offsets and its stories, clamped to the current range, while an unbound one takes them
        /// from its point heights. Walls with fewer than two points are left untouched.
        /// </summary>
        public static void BindFromGeometry(StructuralShellArchElement wall)
        {
            if (wall == null || wall.PointNumbers < 2) return;

            int bottom, top;
            double bOff, tOff;
            Resolve(wall, out bottom, out bOff, out top, out tOff);

            wall.LevelBound   = 1;
            wall.BottomStory  = bottom;
            wall.BottomOffset = bOff;
            wall.TopStory     = top;
            wall.TopOffset    = tOff;
        }

        /// <summary>
        /// Binds only walls not yet bound, so walls whose stories were already chosen are not
        /// overwritten; store entries that cannot be fetched are skipped.
        /// </summary>
        public static void BindAllFromGeometry()
        {
            for (int i = 1; i <= ShellArch.Number; i++)
            {
                StructuralShellArchElement wall;
                if (!ShellArchStoreAccess.TryGetShellArch(i, out wall) || wall == null)
                    continue;
                if (wall.LevelBound == 1)
                    continue;
                BindFromGeometry(wall);
            }
        }

        /// <summary>مزامنة الإزاحة من الشكل الحالي (قبل الحفظ).</summary>
        public static void SyncOffsetsFromGeometry(StructuralShellArchElement wall)
        {
            if (wall == null || wall.PointNumbers < 2) return;
            if (wall.LevelBound != 1)
            {
                BindFromGeometry(wall);
                return;
            }

            // For a bound wall the stories stay fixed and only the offsets follow the geometry;
            // e.g. a bottom story at level 3.0 and a wall base now at 3.25 give BottomOffset 0.25.
            double zBase, zTop;
            ReadBaseAndTop(wall, out zBase, out zTop);
            int maxStory = StoryMax();
            wall.BottomStory  = Clamp(wall.BottomStory, 0, maxStory);
            wall.TopStory     = Clamp(wall.TopStory, 0, maxStory);
            wall.BottomOffset = Math.Round(zBase - Level(wall.BottomStory), 3);
            wall.TopOffset    = Math.Round(zTop - Level(wall.TopStory), 3);
        }

        /// <summary>
        /// Bound walls return their stored binding without reading geometry. Otherwise each end
        /// snaps to its nearest story, and the offset is the remainder rounded to three decimals.
        /// Example with levels 0, 3 and 6: base 0.1 and top 5.8 give bottom story 0 with offset
        /// 0.1, and top story 2 with offset -0.2. A null wall reads as base and top 0.
        /// </summary>
        public static void Resolve(
            StructuralShellArchElement wall,
            out int bottomStory,
            out double bottomOffset,
            out int topStory,
            out double topOffset)
        {
            int maxStory = StoryMax();
            if (wall != null && wall.LevelBound == 1)
            {
                bottomStory  = Clamp(wall.BottomStory, 0, maxStory);
                topStory     = Clamp(wall.TopStory, 0, maxStory);
                bottomOffset = wall.BottomOffset;
                topOffset    = wall.TopOffset;
                return;
            }

            double zBase, zTop;
            ReadBaseAndTop(wall, out zBase, out zTop);
            bottomStory  = NearestStory(zBase);
            topStory     = NearestStory(zTop);
            bottomOffset = Math.Round(zBase - Level(bottomStory), 3);
            topOffset    = Math.Round(zTop - Level(topStory), 3);
        }

        /// <summary>تطبيق الطابق + الإزاحة على Z (تطبيع الانقلاب).</summary>
        public static void Apply(StructuralShellArchElement wall, bool captureRoofIntent)
        {
            // Corners 1 to 4 are indexed from 1, so the height array needs at least five slots;
            // unbound walls are left for their geometry to drive.
            if (wall == null || wall.LevelBound != 1 || wall.PointNumbers < 4) return;
            if (wall.PointZReal == null || wall.PointZReal.Length < 5) return;

            int maxStory = StoryMax();
            wall.BottomStory = Clamp(wall.BottomStory, 0, maxStory);
            wall.TopStory    = Clamp(wall.TopStory, 0, maxStory);

            // These are the absolute heights of the two ends. If the top resolves below the
            // bottom, the story and offset pairs are swapped so the stored binding stays ordered;
            // e.g. bottom story 2 (6.0) and top story 1 (3.0) become bottom 1 and top 2.
            double zA = Level(wall.BottomStory) + wall.BottomOffset;
            double zB = Level(wall.TopStory) + wall.TopOffset;
            if (zB < zA)
            {
                int tmpStory = wall.BottomStory;
                double tmpOff = wall.BottomOffset;
                wall.BottomStory  = wall.TopStory;
                wall.BottomOffset = wall.TopOffset;
                wall.TopStory     = tmpStory;
                wall.TopOffset    = tmpOff;
                double t = zA; zA = zB; zB = t;
            }

            double zBase = zA;
            double zTop = zB;
            // Example: base 3.20 and top 3.22 give a top of 3.25, so the wall never collapses to
            // zero height.
            if (zTop < zBase + MinHeight) zTop = zBase + MinHeight;

            // IsStoryDown reads the heights before they are overwritten, so a wall whose corners 3
            // and 4 sit below corners 1 and 2 keeps that point order, with the base written to 3
            // and 4.
            if (IsStoryDown(wall))
            {
                wall.PointZReal[3] = zBase;
                wall.PointZReal[4] = zBase;
                wall.PointZReal[1] = zTop;
                wall.PointZReal[2] = zTop;
            }
            else
            {
                wall.PointZReal[1] = zBase;
                wall.PointZReal[2] = zBase;
                wall.PointZReal[3] = zTop;
                wall.PointZReal[4] = zTop;
            }

            // Passes the freshly written tops to RoofWallClip as the intended tops, only when the
            // caller asks for it.
            if (captureRoofIntent)
                RoofWallClip.CaptureIntentFromCurrentTops(wall);
        }

        public static void RefreshAll()
        {
            // Tracks whether any wall was bound; with none, neither roof clipping nor the dirty
            // mark runs.
            bool anyBound = false;
            for (int i = 1; i <= ShellArch.Number; i++)
            {
                StructuralShellArchElement wall;
                if (!ShellArchStoreAccess.TryGetShellArch(i, out wall) || wall == null)
                    continue;
                if (wall.LevelBound != 1) continue;
                Apply(wall, captureRoofIntent: true);
                anyBound = true;
            }
            if (!anyBound) return;
            // Clipping runs once, after all walls are reapplied; any exception from it is
            // discarded, so the store is still marked dirty.
            try { RoofWallClip.ClipAllArchWallsToRoofs(); }
            catch { }
            ShellArchStoreAccess.MarkDirty();
        }

        /// <summary>
        /// Out-of-range stories are clamped first; e.g. story 9 in a model whose highest story
        /// index is 5 uses level 5.
        /// </summary>
        public static double Elevation(int story, double offset)
        {
            return Level(Clamp(story, 0, StoryMax())) + offset;
        }

        /// <summary>
        /// Writes five lines per wall for walls 1 to wallCount, in the order ReadBlock expects;
        /// offsets use the invariant culture so their decimal separator is a dot.
        /// </summary>
        public static void WriteBlock(TextWriter sw, int wallCount)
        {
            if (sw == null) return;
            for (int w = 1; w <= wallCount; w++)
            {
                StructuralShellArchElement wall = ShellArchStoreAccess.EnsureShellArch(w);
                sw.WriteLine(wall.LevelBound);
                sw.WriteLine(wall.BottomStory);
                sw.WriteLine(wall.BottomOffset.ToString(CultureInfo.InvariantCulture));
                sw.WriteLine(wall.TopStory);
                sw.WriteLine(wall.TopOffset.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Must be called with the same wallCount as WriteBlock and consumes the same five lines
        /// per wall. Commas are turned into dots before parsing, so comma decimals still load. A
        /// missing line reads as null, which Convert turns into 0.
        /// </summary>
        public static void ReadBlock(TextReader sw, int wallCount)
        {
            if (sw == null) return;
            for (int w = 1; w <= wallCount; w++)
            {
                StructuralShellArchElement wall = ShellArchStoreAccess.EnsureShellArch(w);
                wall.LevelBound  = Convert.ToInt32(sw.ReadLine());
                wall.BottomStory = Convert.ToInt32(sw.ReadLine());
                wall.BottomOffset = Convert.ToDouble(sw.ReadLine()?.Replace(',', '.'), CultureInfo.InvariantCulture);
                wall.TopStory = Convert.ToInt32(sw.ReadLine());
                wall.TopOffset = Convert.ToDouble(sw.ReadLine()?.Replace(',', '.'), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>قائمة الإرتفاعات: الرقم الداخلي + الارتفاع Z.</summary>
        public static void FillStoryList(ComboBox combo)
        {
            // Adds one entry per story index from 0 to StoryMax inclusive; the combo displays each
            // entry's caption through ToString.
            if (combo == null) return;
            combo.Items.Clear();
            int maxStory = StoryMax();
            for (int i = 0; i <= maxStory; i++)
                combo.Items.Add(new ArchWallStoryChoice(i, StoryCaption(i)));
        }

        public static void SelectStory(ComboBox combo, int story)
        {
            // Selects the entry for the given story, or the first entry when none matches; an
            // empty list is left unchanged.
            if (combo == null) return;
            for (int i = 0; i < combo.Items.Count; i++)
            {
                if (combo.Items[i] is ArchWallStoryChoice c && c.Index == story)
                {
                    combo.SelectedIndex = i;
                    return;
                }
            }
            if (combo.Items.Count > 0)
                combo.SelectedIndex = 0;
        }

        public static int SelectedStory(ComboBox combo)
        {
            // Returns 0, the base, when nothing is selected or the selection is not a story
            // choice.
            if (combo?.SelectedItem is ArchWallStoryChoice c)
                return c.Index;
            return 0;
        }

        /// <summary>الاسم أولاً ثم الارتفاع Z.</summary>
        public static string StoryCaption(int legacyIndex)
        {
            // Falls back to a localized Base or Story N label when the story has no name. The Z
            // uses the current culture; e.g. an unnamed story 2 at level 6.5 gives Story 2    Z =
            // 6.5.
            string name = StructuralModelAnalysisBridge.GetStoryName(legacyIndex);
            if (string.IsNullOrWhiteSpace(name))
            {
                name = legacyIndex == 0
                    ? UiLang.T("Base", "القاعدة", "Основание")
                    : UiLang.T("Story ", "طابق ", "Этаж ") + legacyIndex.ToString();
            }

            double z = Level(legacyIndex);
            return name + "    Z = " + z.ToString("0.###");
        }

        /// <summary>قراءة الطابق من نص العرض (الاسم مع آخر رقم = الارتفاع).</summary>
        public static bool TryParseStoryCaption(string caption, out int story)
        {
            story = 0;
            if (string.IsNullOrWhiteSpace(caption))
                return false;

            // An exact caption match is tried first, so stories that share a level can still be
            // told apart by name.
            string normalized = Canonical(caption);
            int maxStory = StoryMax();
            for (int i = 0; i <= maxStory; i++)
            {
                if (Canonical(StoryCaption(i)) == normalized)
                {
                    story = i;
                    return true;
                }
            }

            // Otherwise the last number in the text is taken as a Z and must match exactly one
            // story level within 0.001; two matches or none return false.
            double targetZ;
            if (!TryLastNumber(caption, out targetZ))
                return false;

            int matches = -1;
            for (int i = 0; i <= maxStory; i++)
            {
                if (Math.Abs(Level(i) - targetZ) > 0.001)
                    continue;
                if (matches >= 0)
                    return false; // نفس الارتفاع في أكثر من طابق
                matches = i;
            }

            if (matches < 0)
                return false;

            story = matches;
            return true;
        }

        /// <summary>
        /// Drops Unicode format characters such as direction marks and collapses each whitespace
        /// run to one space, so "A  B " compares equal to "A B".
        /// </summary>
        private static string Canonical(string text)
        {
            var result = new System.Text.StringBuilder();
            bool previousSpace = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (char.GetUnicodeCategory(c) == System.Globalization.UnicodeCategory.Format)
                    continue;
                if (char.IsWhiteSpace(c))
                {
                    // Leading whitespace is dropped because nothing has been appended yet, and
                    // trailing whitespace is never appended.
                    previousSpace = result.Length > 0;
                    continue;
                }
                if (previousSpace)
                {
                    result.Append(' ');
                    previousSpace = false;
                }
                result.Append(c);
            }
            return result.ToString();
        }

        /// <summary>
        /// Finds the last run of number characters, ignoring format characters inside it, and
        /// parses it with a comma read as the decimal point. For example, "Story 2    Z = 6,5"
        /// yields 6.5. Text with no number character returns false.
        /// </summary>
        private static bool TryLastNumber(string text, out double value)
        {
            value = 0.0;
            int end = -1, start = -1;
            // Scanning from the end, the first number character marks the end of the run, and the
            // first ordinary character after that stops the scan.
            for (int i = text.Length - 1; i >= 0; i--)
            {
                char c = text[i];
                if (IsNumberChar(c))
                {
                    if (end < 0) end = i;
                    continue;
                }
                if (char.GetUnicodeCategory(c) == System.Globalization.UnicodeCategory.Format)
                    continue;
                if (end >= 0)
                    break;
            }
            if (end < 0)
                return false;

            start = end;
            // Extends backwards over number and format characters to find where the run begins, so
            // a leading minus sign is kept.
            while (start > 0 && (IsNumberChar(text[start - 1])
                                 || char.GetUnicodeCategory(text[start - 1]) == System.Globalization.UnicodeCategory.Format))
                start--;

            var digits = new System.Text.StringBuilder();
            for (int i = start; i <= end; i++)
            {
                char c = text[i];
                if (char.GetUnicodeCategory(c) == System.Globalization.UnicodeCategory.Format)
                    continue;
                digits.Append(c == ',' ? '.' : c);
            }

            return double.TryParse(digits.ToString(), System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out value);
        }

        private static bool IsNumberChar(char c)
        {
            return char.IsDigit(c) || c == '.' || c == ',' || c == '-' || c == '+';
        }

        private static int StoryMax()
        {
            // Story indices run from 0 to this value inclusive; a negative count from the bridge
            // is treated as 0.
            return Math.Max(0, StructuralModelAnalysisBridge.GetStoryNumbers());
        }

        private static double Level(int legacyIndex)
        {
            return StructuralModelAnalysisBridge.GetStoryLevel(legacyIndex);
        }

        private static int Clamp(int value, int min, int max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        /// <summary>
        /// Ties go to the lower story, because a later story must be closer by more than 1e-9; e.g.
        /// levels 0 and 3 with z 1.5 give story 0.
        /// </summary>
        private static int NearestStory(double z)
        {
            int maxStory = StoryMax();
            int best = 0;
            double bestDist = double.MaxValue;
            for (int s = 0; s <= maxStory; s++)
            {
                double dist = Math.Abs(Level(s) - z);
                if (dist < bestDist - 1e-9)
                {
                    bestDist = dist;
                    best = s;
                }
            }
            return best;
        }

        private static void ReadBaseAndTop(StructuralShellArchElement wall, out double zBase, out double zTop)
        {
            zBase = 0.0;
            zTop = 0.0;
            if (wall == null || wall.PointZReal == null) return;

            // Points are indexed from 1, so n is kept between 1 and the last array index; with an
            // array of one slot or fewer, no point is read and both heights stay 0.
            int n = wall.PointNumbers;
            if (n < 1) n = 1;
            if (n >= wall.PointZReal.Length)
                n = wall.PointZReal.Length - 1;

            double zMin = double.MaxValue;
            double zMax = double.MinValue;
            bool any = false;
            for (int i = 1; i <= n; i++)
            {
                double z = wall.PointZReal[i];
                if (z < zMin) zMin = z;
                if (z > zMax) zMax = z;
                any = true;
            }
            if (!any)
                return;

            zBase = zMin;
            zTop = zMax;

            // قمة الجدار بعد قص السقف
            if (wall.RoofClipHasIntent == 1)
            {
                // With a roof-clip intent, the higher of the two intended tops replaces the
                // measured top if it lies more than 0.02 above the base; e.g. points from 0 to 2.4
                // with intended tops 3.0 and 2.8 give zTop 3.0.
                double topClip = Math.Max(wall.RoofClipTopZ1, wall.RoofClipTopZ2);
                if (topClip > zBase + 0.02)
                    zTop = Math.Max(zMax, topClip);
            }
        }

        /// <summary>
        /// A wall counts as pointing down only when both corners 3 and 4 lie more than ZEps below
        /// corners 1 and 2; otherwise corners 1 and 2 are treated as the base.
        /// </summary>
        private static bool IsStoryDown(StructuralShellArchElement wall)
        {
            if (wall == null || wall.PointNumbers < 4 || wall.PointZReal == null || wall.PointZReal.Length < 5)
                return false;
            return wall.PointZReal[3] < wall.PointZReal[1] - ZEps
                && wall.PointZReal[4] < wall.PointZReal[2] - ZEps;
        }
    }

    /// <summary>
    /// Combo-box entry that pairs a story index with its display caption; a null caption becomes
    /// empty.
    /// </summary>
    public sealed class ArchWallStoryChoice
    {
        public int Index { get; }
        public string Caption { get; }

        public ArchWallStoryChoice(int index, string caption)
        {
            Index = index;
            Caption = caption ?? string.Empty;
        }

        public override string ToString() => Caption;
    }
}
