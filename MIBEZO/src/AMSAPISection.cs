/*
 * Checks, writes and reads the six end releases at each end of a frame, and builds shell records
 * from the analysis bridge. Each end holds one value per degree of freedom, in the order P, V2,
 * V3, T, M2, M3: -1 for connected, 0 for released, or a positive spring stiffness.
 * SetFrameReleases and SetFrameReleaseSprings check the frame id, array lengths and stability
 * rules before WriteReleases sets the values and commits the frame. CheckFrameReleases runs the
 * checks of SetFrameReleases without writing. The shell helpers walk shells 1 to GetShellCount,
 * keep only slab and wall types, and collect joints, groups, section and selection state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class AMSAPI
    {
        #region Frame releases (end releases / end offsets)

        /// <summary>
        /// Takes true for released and false for connected per degree of freedom.
        /// InvalidateAnalysisForEdit runs before any check, so it runs even when the edit is then
        /// rejected.
        /// </summary>
        public void SetFrameReleases(int frameId, bool[] start, bool[] end)
        {
            InvalidateAnalysisForEdit();

            Invoke(delegate
            {
                RequireReleaseFrame(frameId);
                RequireReleaseArray(frameId, start, "start");
                RequireReleaseArray(frameId, end, "end");

                // The stability rules run only after both arrays are known to hold 6 values, since
                // they index 0 to 5.
                FrameReleaseError error = EvaluateReleaseRules(frameId, start, end);
                if (error != null)
                    throw error.ToException(frameId);

                double[] spring_start = new double[6];
                double[] spring_end = new double[6];
                for (int i = 0; i < 6; i++)
                {
                    spring_start[i] = start[i] ? 0.0 : -1.0;
                    spring_end[i] = end[i] ? 0.0 : -1.0;
                }

                WriteReleases(frameId, spring_start, spring_end);
            });

            RefreshView();
        }

        /// <summary>
        /// Returns false with both arrays null when the frame id is out of range. A degree of
        /// freedom reads as released when its stored value is 0 or greater, so a positive spring
        /// stiffness also reads as true, while -1 reads as false.
        /// </summary>
        public bool GetFrameReleases(int frameId, out bool[] start, out bool[] end)
        {
            FrameEndReleases releases = GetFrameReleaseSprings(frameId);
            if (releases == null)
            {
                start = null;
                end = null;
                return false;
            }

            start = new bool[6];
            end = new bool[6];
            for (int i = 0; i < 6; i++)
            {
                start[i] = releases.Start[i] >= 0.0;
                end[i] = releases.End[i] >= 0.0;
            }

            return true;
        }

        /// <summary>
        /// Unlike SetFrameReleases, this keeps spring stiffnesses. Every value must first pass
        /// RequireSpringValues, and only then are the stability rules applied to a
        /// released/connected view of the two arrays.
        /// </summary>
        public void SetFrameReleaseSprings(int frameId, FrameEndReleases releases)
        {
            InvalidateAnalysisForEdit();

            Invoke(delegate
            {
                RequireReleaseFrame(frameId);
                if (releases == null)
                    throw ReleaseArrayError(frameId, "releases");
                RequireReleaseArray(frameId, releases.Start, "releases.Start");
                RequireReleaseArray(frameId, releases.End, "releases.End");

                RequireSpringValues(frameId, releases.Start, "releases.Start");
                RequireSpringValues(frameId, releases.End, "releases.End");

                // 0 = released, anything non-zero (-1 or a positive stiffness) = connected.
                bool[] start = new bool[6];
                bool[] end = new bool[6];
                for (int i = 0; i < 6; i++)
                {
                    start[i] = releases.Start[i] == 0.0;
                    end[i] = releases.End[i] == 0.0;
                }

                FrameReleaseError error = EvaluateReleaseRules(frameId, start, end);
                if (error != null)
                    throw error.ToException(frameId);

                // Copies of the caller's arrays are passed to WriteReleases.
                WriteReleases(frameId, (double[])releases.Start.Clone(), (double[])releases.End.Clone());
            });

            RefreshView();
        }

        /// <summary>
        /// Reads the six I-end and six J-end values through the bridge in P, V2, V3, T, M2, M3
        /// order, matching WriteReleases. An id outside 1 to GetFrameCount returns null instead of
        /// throwing.
        /// </summary>
        public FrameEndReleases GetFrameReleaseSprings(int frameId)
        {
            return Invoke(delegate
            {
                if (frameId < 1 || frameId > StructuralModelAnalysisBridge.GetFrameCount())
                    return null;

                int frame = frameId;

                double[] start = new double[]
                {
                    StructuralModelAnalysisBridge.GetFrameReleaseAxialI(frame),
                    StructuralModelAnalysisBridge.GetFrameReleaseShear2I(frame),
                    StructuralModelAnalysisBridge.GetFrameReleaseShear3I(frame),
                    StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(frame),
                    StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(frame),
                    StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(frame),
                };

                double[] end = new double[]
                {
                    StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(frame),
                    StructuralModelAnalysisBridge.GetFrameReleaseShear2J(frame),
                    StructuralModelAnalysisBridge.GetFrameReleaseShear3J(frame),
                    StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(frame),
                    StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(frame),
                    StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(frame),
                };

                return new FrameEndReleases(start, end);
            });
        }

        /// <summary>
        /// Runs the frame, array and stability checks of SetFrameReleases, but reports the outcome
        /// instead of throwing and writes nothing. IsStable is false for a missing frame or a wrong
        /// array as well as for an unstable combination, and Code tells which.
        /// </summary>
        public FrameReleaseCheck CheckFrameReleases(int frameId, bool[] start, bool[] end)
        {
            return Invoke(delegate
            {
                FrameReleaseError error;
                try
                {
                    RequireReleaseFrame(frameId);
                    RequireReleaseArray(frameId, start, "start");
                    RequireReleaseArray(frameId, end, "end");
                }
                catch (FrameReleaseException exception)
                {
                    return new FrameReleaseCheck
                    {
                        IsStable = false,
                        Code = exception.Code,
                        MessageEn = exception.MessageEn,
                        MessageAr = exception.MessageAr,
                        MessageRu = exception.MessageRu
                    };
                }

                // Only the first failing rule is reported, because EvaluateReleaseRules stops at
                // it.
                error = EvaluateReleaseRules(frameId, start, end);
                if (error == null)
                {
                    return new FrameReleaseCheck
                    {
                        IsStable = true,
                        Code = FrameReleaseErrorCode.None,
                        MessageEn = "",
                        MessageAr = "",
                        MessageRu = ""
                    };
                }

                return new FrameReleaseCheck
                {
                    IsStable = false,
                    Code = error.Code,
                    MessageEn = error.En,
                    MessageAr = error.Ar,
                    MessageRu = error.Ru
                };
            });
        }

        private static void WriteReleases(int f, double[] s, double[] e)
        {
            StructuralModelAnalysisBridge.SetFrameReleaseAxialI(f, s[0]);
            StructuralModelAnalysisBridge.SetFrameReleaseShear2I(f, s[1]);
            StructuralModelAnalysisBridge.SetFrameReleaseShear3I(f, s[2]);
            StructuralModelAnalysisBridge.SetFrameReleaseTorsionI(f, s[3]);
            StructuralModelAnalysisBridge.SetFrameReleaseMoment22I(f, s[4]);
            StructuralModelAnalysisBridge.SetFrameReleaseMoment33I(f, s[5]);
            StructuralModelAnalysisBridge.SetFrameReleaseAxialJ(f, e[0]);
            StructuralModelAnalysisBridge.SetFrameReleaseShear2J(f, e[1]);
            StructuralModelAnalysisBridge.SetFrameReleaseShear3J(f, e[2]);
            StructuralModelAnalysisBridge.SetFrameReleaseTorsionJ(f, e[3]);
            StructuralModelAnalysisBridge.SetFrameReleaseMoment22J(f, e[4]);
            StructuralModelAnalysisBridge.SetFrameReleaseMoment33J(f, e[5]);
            StructuralModelMutationService.CommitFrame(f);
            Myglobals.TheFileIsChanged = 1;
        }

        /// <summary>
        /// Valid ids run from 1 to GetFrameCount; 0, negatives and ids above the count throw
        /// FrameNotFound.
        /// </summary>
        private static void RequireReleaseFrame(int frameId)
        {
            if (frameId >= 1 && frameId <= StructuralModelAnalysisBridge.GetFrameCount())
                return;

            string frameText = frameId.ToString(CultureInfo.InvariantCulture);
            throw new FrameReleaseException(
                FrameReleaseErrorCode.FrameNotFound,
                frameId,
                "frameId",
                "Frame " + frameText + " does not exist.",
                "العنصر " + frameText + " غير موجود.",
                "Стержень " + frameText + " не существует.",
                Myglobals.TheLanguage);
        }

        private static FrameReleaseException ReleaseArrayError(int frameId, string param)
        {
            return new FrameReleaseException(
                FrameReleaseErrorCode.InvalidArray,
                frameId,
                param,
                "'" + param + "' must contain exactly 6 values (P, V2, V3, T, M2, M3).",
                "يجب أن يحتوي '" + param + "' على 6 قيم بالضبط (P, V2, V3, T, M2, M3).",
                "'" + param + "' должен содержать ровно 6 значений (P, V2, V3, T, M2, M3).",
                Myglobals.TheLanguage);
        }

        /// <summary>
        /// Generic, so the same length check serves the bool arrays of SetFrameReleases and the
        /// double arrays of SetFrameReleaseSprings; null or any length other than 6 throws
        /// InvalidArray.
        /// </summary>
        private static void RequireReleaseArray<T>(int frameId, T[] array, string param)
        {
            if (array == null || array.Length != 6)
                throw ReleaseArrayError(frameId, param);
        }

        private static void RequireSpringValues(int frameId, double[] values, string param)
        {
            // Accepts exactly -1, 0 (including -0.0, which equals 0.0) or a positive finite
            // stiffness. A value such as -0.5, NaN or infinity throws at the first such entry, and
            // the message names the array, the index and the FrameDof name.
            for (int i = 0; i < 6; i++)
            {
                double v = values[i];
                if (v == -1.0 || v == 0.0)
                    continue;

                if (v > 0.0 && !double.IsInfinity(v) && !double.IsNaN(v))
                    continue;

                string dof = param + "[" + i.ToString() + "] (" + ((FrameDof)i).ToString() + ")";
                // The "R" format prints the exact rejected double with a dot as the decimal
                // separator.
                string value_text = v.ToString("R", CultureInfo.InvariantCulture);

                throw new FrameReleaseException(
                    FrameReleaseErrorCode.InvalidSpring,
                    frameId,
                    param,
                    "Release value " + value_text + " in " + dof + " is invalid: use -1 (connected), 0 (released) or a positive finite spring stiffness.",
                    "قيمة التحرير " + value_text + " في " + dof + " غير صالحة: استخدم -1 (متصل) أو 0 (محرر) أو صلابة نابض موجبة محدودة.",
                    "Значение освобождения " + value_text + " в " + dof + " недопустимо: используйте -1 (связь), 0 (освобождено) или положительную конечную жёсткость пружины.",
                    Myglobals.TheLanguage);
            }
        }

        /// <summary>
        /// Checks fixed rules in order and returns the first one broken, or null when the pair is
        /// stable. None of P, V2, V3 and T may be released at both ends, and a moment released at
        /// both ends forbids releasing its paired shear at either end (M2 with V3, M3 with V2).
        /// Example: start {F,F,T,F,T,F} with end {F,F,F,F,T,F} passes the first four rules. M2 is
        /// then released at both ends while V3 is released at the start, giving
        /// Moment2BothEndsWithShear3.
        /// </summary>
        private static FrameReleaseError EvaluateReleaseRules(int frameId, bool[] start, bool[] end)
        {
            string frameText = frameId.ToString(CultureInfo.InvariantCulture);

            if (start[0] && end[0])
                return Rule(FrameReleaseErrorCode.AxialBothEnds,
                    "Frame " + frameText + ": releasing the axial force P at both ends is unstable.",
                    "العنصر " + frameText + ": تحرير القوة المحورية P في الطرفين غير مستقر.",
                    "Стержень " + frameText + ": освобождение продольной силы P на обоих концах неустойчиво.");

            if (start[1] && end[1])
                return Rule(FrameReleaseErrorCode.Shear2BothEnds,
                    "Frame " + frameText + ": releasing the shear force V2 at both ends is unstable.",
                    "العنصر " + frameText + ": تحرير قوة القص V2 في الطرفين غير مستقر.",
                    "Стержень " + frameText + ": освобождение поперечной силы V2 на обоих концах неустойчиво.");

            if (start[2] && end[2])
                return Rule(FrameReleaseErrorCode.Shear3BothEnds,
                    "Frame " + frameText + ": releasing the shear force V3 at both ends is unstable.",
                    "العنصر " + frameText + ": تحرير قوة القص V3 في الطرفين غير مستقر.",
                    "Стержень " + frameText + ": освобождение поперечной силы V3 на обоих концах неустойчиво.");

            if (start[3] && end[3])
                return Rule(FrameReleaseErrorCode.TorsionBothEnds,
                    "Frame " + frameText + ": releasing the torsion T at both ends is unstable.",
                    "العنصر " + frameText + ": تحرير عزم الالتواء T في الطرفين غير مستقر.",
                    "Стержень " + frameText + ": освобождение крутящего момента T на обоих концах неустойчиво.");

            if (start[4] && end[4] && (start[2] || end[2]))
                return Rule(FrameReleaseErrorCode.Moment2BothEndsWithShear3,
                    "Frame " + frameText + ": when the moment M2 is released at both ends, the shear force V3 must not be released at either end (unstable).",
                    "العنصر " + frameText + ": عند تحرير العزم M2 في الطرفين لا يجوز تحرير قوة القص V3 في أي طرف (غير مستقر).",
                    "Стержень " + frameText + ": если момент M2 освобождён на обоих концах, поперечную силу V3 нельзя освобождать ни на одном конце (неустойчиво).");

            if (start[5] && end[5] && (start[1] || end[1]))
                return Rule(FrameReleaseErrorCode.Moment3BothEndsWithShear2,
                    "Frame " + frameText + ": when the moment M3 is released at both ends, the shear force V2 must not be released at either end (unstable).",
                    "العنصر " + frameText + ": عند تحرير العزم M3 في الطرفين لا يجوز تحرير قوة القص V2 في أي طرف (غير مستقر).",
                    "Стержень " + frameText + ": если момент M3 освобождён на обоих концах, поперечную силу V2 нельзя освобождать ни на одном конце (неустойчиво).");

            return null;
        }

        private static FrameReleaseError Rule(FrameReleaseErrorCode code, string en, string ar, string ru)
        {
            return new FrameReleaseError { Code = code, En = en, Ar = ar, Ru = ru };
        }

        #endregion

        #region Shell query helpers

        /// <summary>
        /// Returns shells in index order from 1 to GetShellCount, leaving out shells that are not
        /// slab or wall, or not of requiredKind when one is given.
        /// </summary>
        private static List<ShellData> BuildShellList(ShellKind? requiredKind)
        {
            int shellCount = StructuralModelAnalysisBridge.GetShellCount();
            var result = new List<ShellData>();
            for (int index = 1; index <= shellCount; index++)
            {
                ShellData data = BuildShellDataOrNull(index, requiredKind);
                if (data != null)
                    result.Add(data);
            }
            return result;
        }

        /// <summary>
        /// Returns null rather than throwing when the index is invalid, the type is not slab or
        /// wall, the kind does not match or the bridge has no shell object; callers skip null.
        /// </summary>
        private static ShellData BuildShellDataOrNull(int index, ShellKind? requiredKind)
        {
            ShellKind kind;
            if (!TryMapShellKind(index, out kind))
                return null;
            if (requiredKind.HasValue && kind != requiredKind.Value)
                return null;

            StructuralShellElement shell = null;
            if (!StructuralModelAnalysisBridge.TryGetShell(index, out shell) || shell == null)
                return null;

            // Point numbers start at 1, and only positive joint numbers are kept, so a shell with
            // 4 points, one of them stored as 0, lists 3 joints.
            var joints = new List<int>();
            int pointCount = StructuralModelAnalysisBridge.GetShellPointNumbers(index);
            for (int p = 1; p <= pointCount; p++)
            {
                int joint = StructuralModelAnalysisBridge.GetShellJointNo(index, p);
                if (joint > 0)
                    joints.Add(joint);
            }

            // Group slots are filtered the same way, keeping only positive group ids.
            var groups = new List<int>();
            int groupCount = StructuralModelAnalysisBridge.GetShellGroupNUM(index);
            for (int g = 1; g <= groupCount; g++)
            {
                int groupId = StructuralModelAnalysisBridge.GetShellGroupIN(index, g);
                if (groupId > 0)
                    groups.Add(groupId);
            }

            // A null shell name becomes an empty string, and IsSelected is true only for a
            // selection value of exactly 1.
            return new ShellData
            {
                Index = index,
                Kind = kind,
                SectionId = StructuralModelAnalysisBridge.GetShellSection(index),
                Joints = joints,
                Name = shell.Name ?? string.Empty,
                GroupIds = groups,
                IsSelected = StructuralModelAnalysisBridge.GetShellSelected(index) == 1
            };
        }

        /// <summary>
        /// Shell type 1 maps to Slab and type 2 to Wall; any other type, an out-of-range index or a
        /// missing shell returns false. kind is also Slab on a false return, so callers must ignore
        /// it then.
        /// </summary>
        private static bool TryMapShellKind(int index, out ShellKind kind)
        {
            kind = ShellKind.Slab;
            if (index < 1 || index > StructuralModelAnalysisBridge.GetShellCount())
                return false;

            StructuralShellElement shell = null;
            if (!StructuralModelAnalysisBridge.TryGetShell(index, out shell))
                return false;

            int type = StructuralModelAnalysisBridge.GetShellType(index);
            if (type == 1)
            {
                kind = ShellKind.Slab;
                return true;
            }
            if (type == 2)
            {
                kind = ShellKind.Wall;
                return true;
            }

            return false;
        }

        #endregion
    }
}
