/*
 * Keeps per-element temperature loads, frame hinge assignments, joint temperatures and a few extra
 * shell fields on the model's frames, shells and joints, and reads and writes them as optional
 * tagged blocks (a tag line, a count, then one value per line) after each element record. Frame
 * and shell loads are addressed by 1-based load index, and each count is clamped to 0..99. Frame
 * and shell readers each share one static single-line pushback slot. When a trailer reader finds a
 * line that is not its tag, it stores that line in the slot, and the next read returns it instead
 * of reading a new line. Hinges, joint temperatures and shell extras follow the same
 * write-then-read layout.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public static partial class StructuralModelAnalysisBridge
    {
        /// <summary>
        /// Returns the pending pushback line once, clearing the slot, before falling back to the
        /// stream; ReadLine yields null at end of stream.
        /// </summary>
        private static string ReadFrameAmsfLine(System.IO.StreamReader reader)
        {
            if (_frameAmsfPushbackLine != null)
            {
                string v = _frameAmsfPushbackLine;
                _frameAmsfPushbackLine = null;
                return v;
            }

            return reader.ReadLine();
        }

        /// <summary>
        /// Only one line can be held; a second pushback before a read throws, so each trailer
        /// reader may push back at most the one line it peeked.
        /// </summary>
        private static void PushbackFrameAmsfLine(string line)
        {
            if (_frameAmsfPushbackLine != null)
                throw new InvalidOperationException("Frame .Amsf pushback already set.");
            _frameAmsfPushbackLine = line;
        }

        #region Frame Temperature Loads

        /// <summary>
        /// Looks first through TryGetFrameDomain and then through TryGetFrame; a missing frame or a
        /// null list counts as 0 loads.
        /// </summary>
        public static int GetFrameLoadTNumber(int frameIndex)
        {
            StructuralFrameElement frame;
            if (TryGetFrameDomain(frameIndex, out frame))
                return frame.TemperatureLoads != null ? frame.TemperatureLoads.Count : 0;
            if (TryGetFrame(frameIndex, out frame))
                return frame.TemperatureLoads != null ? frame.TemperatureLoads.Count : 0;
            return 0;
        }

        /// <summary>
        /// Count used when persisting the frame record. Unlike <see cref="GetFrameLoadTNumber"/>,
        /// this reads only the stored frame record and skips the domain lookup.
        /// </summary>
        public static int GetFrameLoadTNumberForSave(int frameIndex)
        {
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame) && frame.TemperatureLoads != null)
                return frame.TemperatureLoads.Count;
            return 0;
        }

        /// <summary>
        /// Returns 0 for an out-of-range index or a null entry, so callers cannot tell a missing
        /// load from one on pattern 0.
        /// </summary>
        public static int GetFrameLoadTPattern(int frameIndex, int loadIndex)
        {
            StructuralFrameTemperatureLoad load;
            return TryGetFrameTemperature(frameIndex, loadIndex, out load) ? load.PatternIndex : 0;
        }

        public static double GetFrameLoadTUniform(int frameIndex, int loadIndex)
        {
            StructuralFrameTemperatureLoad load;
            return TryGetFrameTemperature(frameIndex, loadIndex, out load) ? load.UniformTemperatureChange : 0.0;
        }

        public static int GetFrameLoadTIncludeJointTemperatures(int frameIndex, int loadIndex)
        {
            StructuralFrameTemperatureLoad load;
            return TryGetFrameTemperature(frameIndex, loadIndex, out load) ? load.IncludeJointTemperatures : 0;
        }

        /// <summary>
        /// Values below 0 become 0 and values above 99 become 99; growing appends default loads and
        /// shrinking drops entries from the end, so surviving loads keep their positions.
        /// </summary>
        public static void SetFrameLoadTNumber(int frameIndex, int value)
        {
            if (value < 0) value = 0;
            if (value > 99) value = 99;

            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame))
            {
                if (frame.TemperatureLoads == null)
                    frame.TemperatureLoads = new List<StructuralFrameTemperatureLoad>();
                while (frame.TemperatureLoads.Count < value)
                    frame.TemperatureLoads.Add(new StructuralFrameTemperatureLoad());
                while (frame.TemperatureLoads.Count > value)
                    frame.TemperatureLoads.RemoveAt(frame.TemperatureLoads.Count - 1);
            }
        }

        /// <summary>
        /// Writes through TryGetFrame only; the slot is created first, so an index past the current
        /// count pads the list with default loads up to that index.
        /// </summary>
        public static void SetFrameTemperatureLoad(int frameIndex, int loadIndex, int pattern,
                                                   double uniformTemperatureChange, int includeJointTemperatures)
        {
            // EnsureTemperatureLoadSlot ignores indexes outside 1..99, so the range check below
            // then skips the write and such a call does nothing.
            EnsureTemperatureLoadSlot(frameIndex, loadIndex);
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame)
                && frame.TemperatureLoads != null
                && loadIndex >= 1
                && loadIndex <= frame.TemperatureLoads.Count)
            {
                StructuralFrameTemperatureLoad load = frame.TemperatureLoads[loadIndex - 1];
                load.PatternIndex = pattern;
                load.UniformTemperatureChange = uniformTemperatureChange;
                // Any nonzero flag is stored as 1.
                load.IncludeJointTemperatures = includeJointTemperatures == 0 ? 0 : 1;
            }
        }

        /// <summary>
        /// Removes the temperature load at the 1-based <paramref name="loadIndex"/> by shifting
        /// the remaining entries up one position.
        /// </summary>
        public static void RemoveFrameTemperatureLoadAt(int frameIndex, int loadIndex)
        {
            // With loads A, B, C and loadIndex 2, the loop copies C into slot 2, and the count
            // drops to 2, leaving A, C.
            int nt = GetFrameLoadTNumber(frameIndex);
            if (loadIndex < 1 || loadIndex > nt) return;
            for (int i = loadIndex; i < nt; i++)
            {
                SetFrameTemperatureLoad(frameIndex, i,
                    GetFrameLoadTPattern(frameIndex, i + 1),
                    GetFrameLoadTUniform(frameIndex, i + 1),
                    GetFrameLoadTIncludeJointTemperatures(frameIndex, i + 1));
            }
            SetFrameLoadTNumber(frameIndex, nt - 1);
        }

        public static void RemoveFrameTemperatureLoadsByPattern(int frameIndex, int patternIndex)
        {
            // Walks from the last index down, so each removal only shifts entries that have
            // already been checked.
            for (int i = GetFrameLoadTNumber(frameIndex); i >= 1; i--)
                if (GetFrameLoadTPattern(frameIndex, i) == patternIndex)
                    RemoveFrameTemperatureLoadAt(frameIndex, i);
        }

        /// <summary>
        /// If the frame already has a temperature load for pattern, adds uniform change to it;
        /// otherwise appends a new load (ETABS Set Temperature Change - Add semantics).
        /// </summary>
        public static void AddOrAccumulateFrameTemperatureLoad(int frameIndex, int pattern,
                                                               double uniformTemperatureChange,
                                                               int includeJointTemperatures)
        {
            // Only the first load whose pattern matches is changed; later loads on the same
            // pattern are left as they are.
            int nt = GetFrameLoadTNumber(frameIndex);
            for (int i = 1; i <= nt; i++)
            {
                if (GetFrameLoadTPattern(frameIndex, i) == pattern)
                {
                    // An existing load of 10 on pattern 2 plus a change of 5 becomes 15; the
                    // joint-temperature flag is replaced by the new value rather than combined.
                    double current = GetFrameLoadTUniform(frameIndex, i) + uniformTemperatureChange;
                    SetFrameTemperatureLoad(frameIndex, i, pattern, current, includeJointTemperatures);
                    return;
                }
            }
            // The new load goes at count + 1; when the frame already has 99 loads the slot is
            // refused and nothing is appended.
            int newIndex = nt + 1;
            SetFrameTemperatureLoad(frameIndex, newIndex, pattern, uniformTemperatureChange, includeJointTemperatures);
        }

        /// <summary>
        /// Writes the tag, the count, then three lines per load (pattern, uniform change, joint
        /// flag); the reader expects exactly this order.
        /// </summary>
        public static void WriteFrameTemperatureTrailer(System.IO.StreamWriter writer, int oneBasedIndex)
        {
            int nt = GetFrameLoadTNumberForSave(oneBasedIndex);
            // A frame without loads writes no block at all, which is why the reader treats the tag
            // as optional.
            if (nt <= 0) return;
            writer.WriteLine(FrameTemperatureAmsfTag);
            writer.WriteLine(nt);
            for (int i = 1; i <= nt; i++)
            {
                writer.WriteLine(GetFrameLoadTPattern(oneBasedIndex, i));
                writer.WriteLine(GetFrameLoadTUniform(oneBasedIndex, i));
                writer.WriteLine(GetFrameLoadTIncludeJointTemperatures(oneBasedIndex, i));
            }
        }

        public static void ReadFrameTemperatureTrailer(System.IO.StreamReader reader, int oneBasedIndex)
        {
            // The frame's loads are emptied first, so a record without this block ends with no
            // temperature loads.
            SetFrameLoadTNumber(oneBasedIndex, 0);
            string line = ReadFrameAmsfLine(reader);
            if (line == FrameTemperatureAmsfTag)
            {
                // Convert.ToInt32 of a null line yields 0, so reaching end of stream here leaves
                // the count at 0.
                int nt = Convert.ToInt32(ReadFrameAmsfLine(reader));
                if (nt < 0) nt = 0;
                if (nt > 99) nt = 99;
                SetFrameLoadTNumber(oneBasedIndex, nt);
                for (int i = 1; i <= nt; i++)
                {
                    int pattern = Convert.ToInt32(ReadFrameAmsfLine(reader));
                    double uniform = Convert.ToDouble(ReadFrameAmsfLine(reader));
                    int jointTemps = Convert.ToInt32(ReadFrameAmsfLine(reader));
                    SetFrameTemperatureLoad(oneBasedIndex, i, pattern, uniform, jointTemps);
                }
            }
            else if (line != null)
            {
                // The line belongs to whatever follows, so it is saved for the next reader; a null
                // line means end of stream and is not stored.
                PushbackFrameAmsfLine(line);
            }
        }

        /// <summary>
        /// Record readers start here so that a line pushed back by the previous record's trailer is
        /// used as the next record's first line.
        /// </summary>
        public static string ReadFrameRecordFirstLine(System.IO.StreamReader reader)
        {
            return ReadFrameAmsfLine(reader);
        }

        /// <summary>
        /// Only grows the list, up to loadIndex; it never shrinks it and never replaces existing
        /// entries.
        /// </summary>
        private static void EnsureTemperatureLoadSlot(int frameIndex, int loadIndex)
        {
            if (loadIndex < 1 || loadIndex > 99) return;
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame))
            {
                if (frame.TemperatureLoads == null)
                    frame.TemperatureLoads = new List<StructuralFrameTemperatureLoad>();
                while (frame.TemperatureLoads.Count < loadIndex)
                    frame.TemperatureLoads.Add(new StructuralFrameTemperatureLoad());
            }
        }

        /// <summary>
        /// Tries TryGetFrameDomain first and uses TryGetFrame only when that lookup fails or its
        /// list is too short for the index.
        /// </summary>
        private static bool TryGetFrameTemperature(int frameIndex, int loadIndex, out StructuralFrameTemperatureLoad load)
        {
            load = null;
            if (loadIndex < 1) return false;
            StructuralFrameElement frame;
            if (TryGetFrameDomain(frameIndex, out frame)
                && frame.TemperatureLoads != null
                && loadIndex <= frame.TemperatureLoads.Count)
            {
                load = frame.TemperatureLoads[loadIndex - 1];
                // A null entry in the list is reported as not found, with load set to null.
                return load != null;
            }
            if (TryGetFrame(frameIndex, out frame)
                && frame.TemperatureLoads != null
                && loadIndex <= frame.TemperatureLoads.Count)
            {
                load = frame.TemperatureLoads[loadIndex - 1];
                return load != null;
            }
            return false;
        }

        #endregion

        #region Frame Hinges

        /// <summary>Returns the number of hinge assignments on the frame.</summary>
        public static int GetFrameHingeCount(int frameIndex)
        {
            StructuralFrameElement frame;
            return TryGetFrame(frameIndex, out frame) && frame.Hinges != null
                ? frame.Hinges.Count
                : 0;
        }

        /// <summary>Returns the 0-based hinge entry or null when out of range.</summary>
        public static StructuralFrameHingeAssignment GetFrameHinge(int frameIndex, int zeroBasedIndex)
        {
            // The returned object is the frame's own entry, so changing it changes the stored
            // hinge.
            StructuralFrameElement frame;
            if (!TryGetFrame(frameIndex, out frame) || frame.Hinges == null)
                return null;
            if (zeroBasedIndex < 0 || zeroBasedIndex >= frame.Hinges.Count)
                return null;
            return frame.Hinges[zeroBasedIndex];
        }

        /// <summary>
        /// Leaves an empty, non-null list, so later adds need no null check.
        /// </summary>
        public static void ClearFrameHinges(int frameIndex)
        {
            StructuralFrameElement frame;
            if (!TryGetFrame(frameIndex, out frame)) return;
            if (frame.Hinges == null)
                frame.Hinges = new List<StructuralFrameHingeAssignment>();
            else
                frame.Hinges.Clear();
        }

        /// <summary>
        /// Replaces all hinges. Null entries in the input are skipped, and each remaining entry is
        /// stored as a copy, so later edits to the caller's objects do not reach the frame.
        /// </summary>
        public static void SetFrameHinges(int frameIndex, IList<StructuralFrameHingeAssignment> hinges)
        {
            StructuralFrameElement frame;
            if (!TryGetFrame(frameIndex, out frame)) return;
            if (frame.Hinges == null)
                frame.Hinges = new List<StructuralFrameHingeAssignment>();
            else
                frame.Hinges.Clear();
            // A null input list leaves the frame with no hinges.
            if (hinges == null) return;
            for (int i = 0; i < hinges.Count; i++)
            {
                if (hinges[i] != null)
                    frame.Hinges.Add(CloneHinge(hinges[i]));
            }
        }

        /// <summary>
        /// Assigns an M3 auto hinge at both ends of the frame.
        /// </summary>
        public static void AssignDefaultEndM3Hinges(int frameIndex, int autoTable, int dropAfterE)
        {
            // Both entries share the table and flag values; only RelativeDistance differs, 0.0 for
            // one and 1.0 for the other.
            List<StructuralFrameHingeAssignment> set = new List<StructuralFrameHingeAssignment>
            {
                new StructuralFrameHingeAssignment
                {
                    RelativeDistance = 0.0,
                    Dof = 1,
                    AutoTable = autoTable,
                    DropAfterE = dropAfterE,
                    PropertyName = "Auto M3"
                },
                new StructuralFrameHingeAssignment
                {
                    RelativeDistance = 1.0,
                    Dof = 1,
                    AutoTable = autoTable,
                    DropAfterE = dropAfterE,
                    PropertyName = "Auto M3"
                }
            };
            // SetFrameHinges stores copies, so this temporary list is not kept by the frame.
            SetFrameHinges(frameIndex, set);
        }

        /// <summary>
        /// Returns true when the frame has a hinge of the requested kind (IsM3 when isM33,
        /// otherwise IsM2) at the requested end (IsEndI or IsEndJ).
        /// </summary>
        public static bool FrameEndAllowsSoftHinge(int frameIndex, bool isI, bool isM33)
        {
            // A nonzero PushOver.AutoSoftHinges makes every frame end qualify, whatever hinges the
            // frame holds.
            if (PushOver.AutoSoftHinges != 0)
                return true;
            StructuralFrameElement frame;
            if (!TryGetFrame(frameIndex, out frame) || frame.Hinges == null)
                return false;
            for (int i = 0; i < frame.Hinges.Count; i++)
            {
                StructuralFrameHingeAssignment h = frame.Hinges[i];
                if (h == null) continue;
                // The kind filter runs before the end test, so a hinge at the right end but of the
                // wrong kind is passed over.
                if (isM33 && !h.IsM3) continue;
                if (!isM33 && !h.IsM2) continue;
                if (isI && h.IsEndI) return true;
                if (!isI && h.IsEndJ) return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same kind and end filters as FrameEndAllowsSoftHinge and returns the first
        /// matching hinge in list order, or null.
        /// </summary>
        public static StructuralFrameHingeAssignment FindFrameEndHinge(int frameIndex, bool isI, bool isM33)
        {
            StructuralFrameElement frame;
            if (!TryGetFrame(frameIndex, out frame) || frame.Hinges == null)
                return null;
            for (int i = 0; i < frame.Hinges.Count; i++)
            {
                StructuralFrameHingeAssignment h = frame.Hinges[i];
                if (h == null) continue;
                if (isM33 && !h.IsM3) continue;
                if (!isM33 && !h.IsM2) continue;
                if (isI && h.IsEndI) return h;
                if (!isI && h.IsEndJ) return h;
            }
            return null;
        }

        /// <summary>
        /// Writes the hinge block of the frame record; nothing is written when the frame has no hinges.
        /// </summary>
        public static void WriteFrameHingeTrailer(System.IO.StreamWriter writer, int oneBasedIndex)
        {
            int count = GetFrameHingeCount(oneBasedIndex);
            if (count <= 0) return;
            writer.WriteLine(FrameHingeAmsfTag);
            writer.WriteLine(count);
            for (int i = 0; i < count; i++)
            {
                StructuralFrameHingeAssignment h = GetFrameHinge(oneBasedIndex, i);
                // Each hinge always takes five lines, so the reader's fixed five-line stride stays
                // aligned even for a null entry, which is written as fixed fallback values.
                if (h == null)
                {
                    writer.WriteLine(0);
                    writer.WriteLine(1);
                    writer.WriteLine(1);
                    writer.WriteLine(1);
                    writer.WriteLine("Auto M3");
                }
                else
                {
                    writer.WriteLine(h.RelativeDistance);
                    writer.WriteLine(h.Dof);
                    writer.WriteLine(h.AutoTable);
                    writer.WriteLine(h.DropAfterE);
                    // A null or empty property name is written as "Auto M3", so the reader never
                    // sees an empty name line.
                    writer.WriteLine(string.IsNullOrEmpty(h.PropertyName) ? "Auto M3" : h.PropertyName);
                }
            }
        }

        public static void ReadFrameHingeTrailer(System.IO.StreamReader reader, int oneBasedIndex)
        {
            // The frame's hinges are cleared first, so a record without this block ends with no
            // hinges.
            ClearFrameHinges(oneBasedIndex);
            string line = ReadFrameAmsfLine(reader);
            if (line == FrameHingeAmsfTag)
            {
                int count = Convert.ToInt32(ReadFrameAmsfLine(reader));
                if (count < 0) count = 0;
                int storedCount = count;
                // At most 32 hinges are kept. A higher stored count has its remaining lines
                // read and discarded so the stream stays aligned.
                if (count > 32) count = 32;
                List<StructuralFrameHingeAssignment> loaded = new List<StructuralFrameHingeAssignment>();
                for (int i = 0; i < count; i++)
                {
                    double rel = Convert.ToDouble(ReadFrameAmsfLine(reader));
                    int dof = Convert.ToInt32(ReadFrameAmsfLine(reader));
                    int autoTbl = Convert.ToInt32(ReadFrameAmsfLine(reader));
                    int dropAfterE = Convert.ToInt32(ReadFrameAmsfLine(reader));
                    // Only a null line (end of stream) falls back to "Auto M3"; an empty line is
                    // kept as an empty name.
                    string propName = ReadFrameAmsfLine(reader) ?? "Auto M3";
                    loaded.Add(new StructuralFrameHingeAssignment
                    {
                        RelativeDistance = rel,
                        Dof = dof,
                        AutoTable = autoTbl,
                        DropAfterE = dropAfterE,
                        PropertyName = propName
                    });
                }
                // Each dropped hinge takes five lines, the same stride used when writing.
                for (int i = count; i < storedCount; i++)
                {
                    for (int k = 0; k < 5; k++)
                        ReadFrameAmsfLine(reader);
                }
                // The loaded list is copied into the frame through SetFrameHinges.
                SetFrameHinges(oneBasedIndex, loaded);
            }
            else if (line != null)
            {
                // As with the temperature block, a non-matching line is kept for the next reader.
                PushbackFrameAmsfLine(line);
            }
        }

        /// <summary>
        /// Makes a field-by-field copy of the five stored fields.
        /// </summary>
        private static StructuralFrameHingeAssignment CloneHinge(StructuralFrameHingeAssignment src)
        {
            return new StructuralFrameHingeAssignment
            {
                RelativeDistance = src.RelativeDistance,
                Dof = src.Dof,
                AutoTable = src.AutoTable,
                DropAfterE = src.DropAfterE,
                PropertyName = src.PropertyName
            };
        }

        #endregion

        #region Joint Temperatures

        /// <summary>Temperature change on a joint for the given static load pattern (0 = none).</summary>
        public static double GetJointTemperature(int jointIndex, int patternIndex)
        {
            // A missing joint, a null map or a pattern without an entry all read as 0.0.
            double t;
            return TryGetJoint(jointIndex, out StructuralJoint j)
                   && j?.TemperatureByPattern != null
                   && j.TemperatureByPattern.TryGetValue(patternIndex, out t)
                ? t
                : 0.0;
        }

        /// <summary>
        /// Nothing is done when the joint is not found.
        /// </summary>
        public static void SetJointTemperature(int jointIndex, int patternIndex, double temperatureChange)
        {
            if (!TryGetJoint(jointIndex, out StructuralJoint j) || j == null) return;
            if (j.TemperatureByPattern == null)
                j.TemperatureByPattern = new Dictionary<int, double>();

            // Changes with magnitude below 1e-30 delete the entry instead of storing it, so the
            // map only holds nonzero temperatures.
            if (Math.Abs(temperatureChange) < 1e-30)
                j.TemperatureByPattern.Remove(patternIndex);
            else
                j.TemperatureByPattern[patternIndex] = temperatureChange;
        }

        /// <summary>
        /// A stored 20 plus a delta of -20 gives 0, which SetJointTemperature turns into removing
        /// the pattern's entry.
        /// </summary>
        public static void AddJointTemperature(int jointIndex, int patternIndex, double delta)
        {
            SetJointTemperature(jointIndex, patternIndex, GetJointTemperature(jointIndex, patternIndex) + delta);
        }

        public static void ClearJointTemperature(int jointIndex, int patternIndex)
        {
            SetJointTemperature(jointIndex, patternIndex, 0.0);
        }

        /// <summary>
        /// Visits joints 1 through GetJointCount and removes the pattern's entry on each.
        /// </summary>
        public static void RemoveJointTemperaturesByPattern(int patternIndex)
        {
            int n = GetJointCount();
            for (int i = 1; i <= n; i++)
                ClearJointTemperature(i, patternIndex);
        }

        public static bool HasJointTemperature(int jointIndex, int patternIndex)
        {
            return Math.Abs(GetJointTemperature(jointIndex, patternIndex)) > 1e-30;
        }

        /// <summary>
        /// Writes the tag, the count of nonzero entries, then a pattern line and a value line for
        /// each.
        /// </summary>
        public static void WriteJointTemperatureTrailer(System.IO.StreamWriter writer, int oneBasedIndex)
        {
            if (!TryGetJoint(oneBasedIndex, out StructuralJoint j) || j?.TemperatureByPattern == null
                                                                   || j.TemperatureByPattern.Count == 0)
            {
                return;
            }

            // Entries of magnitude 1e-30 or less are left out, and if none remain no block is
            // written.
            var keys = new List<int>();
            foreach (KeyValuePair<int, double> kv in j.TemperatureByPattern)
            {
                if (Math.Abs(kv.Value) > 1e-30)
                    keys.Add(kv.Key);
            }

            if (keys.Count == 0) return;
            // Sorting the patterns makes the output order the same from run to run, whatever the
            // dictionary's own order is.
            keys.Sort();

            writer.WriteLine(JointTemperatureAmsfTag);
            writer.WriteLine(keys.Count);
            for (int i = 0; i < keys.Count; i++)
            {
                writer.WriteLine(keys[i]);
                writer.WriteLine(j.TemperatureByPattern[keys[i]]);
            }
        }

        /// <summary>
        /// The tag line is read by the caller and passed in; on a mismatch this returns false and
        /// reads nothing, leaving the stream where it was.
        /// </summary>
        public static bool TryReadJointTemperatureTrailer(System.IO.StreamReader reader, int oneBasedIndex, string tag)
        {
            if (tag != JointTemperatureAmsfTag) return false;

            // Existing entries are dropped so the joint ends up with exactly the stored pairs.
            if (TryGetJoint(oneBasedIndex, out StructuralJoint j) && j != null)
            {
                if (j.TemperatureByPattern == null)
                    j.TemperatureByPattern = new Dictionary<int, double>();
                else
                    j.TemperatureByPattern.Clear();
            }

            // The count is clamped to 0..10000, and a null line converts to 0.
            int n = Convert.ToInt32(ReadJointAmsfLine(reader));
            if (n < 0) n = 0;
            if (n > 10000) n = 10000;

            for (int i = 0; i < n; i++)
            {
                int pat = Convert.ToInt32(ReadJointAmsfLine(reader));
                double t = Convert.ToDouble(ReadJointAmsfLine(reader));
                // The pairs are read even when the joint does not exist, and SetJointTemperature
                // then ignores them, so the stream stays aligned.
                SetJointTemperature(oneBasedIndex, pat, t);
            }

            return true;
        }

        #endregion

        #region Shell Temperature Loads

        /// <summary>Clears a one-shot push-back line (shell .Amsf reads share one pushback slot).</summary>
        public static void ClearShellAmsfPushback()
        {
            // Dropping the pending line lets a new shell read start from the stream itself.
            _shellAmsfPushbackLine = null;
        }

        /// <summary>
        /// Works like the frame version but on a separate slot, so frame and shell reads never see
        /// each other's pushed-back line.
        /// </summary>
        private static string ReadShellAmsfLine(System.IO.StreamReader reader)
        {
            if (_shellAmsfPushbackLine != null)
            {
                string v = _shellAmsfPushbackLine;
                _shellAmsfPushbackLine = null;
                return v;
            }

            return reader.ReadLine();
        }

        /// <summary>
        /// Throws if a shell line is already pending, as the frame version does.
        /// </summary>
        private static void PushbackShellAmsfLine(string line)
        {
            if (_shellAmsfPushbackLine != null)
                throw new InvalidOperationException("Shell .Amsf pushback already set.");
            _shellAmsfPushbackLine = line;
        }

        /// <summary>
        /// Reads only through TryGetShell; a missing shell or a null list counts as 0.
        /// </summary>
        public static int GetShellLoadTNumber(int shellIndex)
        {
            StructuralShellElement shell;
            return TryGetShell(shellIndex, out shell) && shell.TemperatureLoads != null
                ? shell.TemperatureLoads.Count
                : 0;
        }

        /// <summary>
        /// Returns the same value as GetShellLoadTNumber.
        /// </summary>
        public static int GetShellLoadTNumberForSave(int shellIndex)
        {
            return GetShellLoadTNumber(shellIndex);
        }

        public static int GetShellLoadTPattern(int shellIndex, int loadIndex)
        {
            StructuralShellTemperatureLoad load;
            return TryGetShellTemperature(shellIndex, loadIndex, out load) ? load.PatternIndex : 0;
        }

        public static double GetShellLoadTUniform(int shellIndex, int loadIndex)
        {
            StructuralShellTemperatureLoad load;
            return TryGetShellTemperature(shellIndex, loadIndex, out load) ? load.UniformTemperatureChange : 0.0;
        }

        public static int GetShellLoadTIncludeJointTemperatures(int shellIndex, int loadIndex)
        {
            StructuralShellTemperatureLoad load;
            return TryGetShellTemperature(shellIndex, loadIndex, out load) ? load.IncludeJointTemperatures : 0;
        }

        /// <summary>
        /// Clamps to 0..99, appending default loads or trimming from the end, the same as
        /// SetFrameLoadTNumber.
        /// </summary>
        public static void SetShellLoadTNumber(int shellIndex, int value)
        {
            if (value < 0) value = 0;
            if (value > 99) value = 99;

            StructuralShellElement shell;
            if (TryGetShell(shellIndex, out shell))
            {
                if (shell.TemperatureLoads == null)
                    shell.TemperatureLoads = new List<StructuralShellTemperatureLoad>();
                while (shell.TemperatureLoads.Count < value)
                    shell.TemperatureLoads.Add(new StructuralShellTemperatureLoad());
                while (shell.TemperatureLoads.Count > value)
                    shell.TemperatureLoads.RemoveAt(shell.TemperatureLoads.Count - 1);
            }
        }

        /// <summary>
        /// Pads the list up to loadIndex when it lies within 1..99, writes the three fields, and
        /// stores any nonzero flag as 1.
        /// </summary>
        public static void SetShellTemperatureLoad(int shellIndex, int loadIndex, int pattern,
                                                   double uniformTemperatureChange, int includeJointTemperatures)
        {
            EnsureShellTemperatureLoadSlot(shellIndex, loadIndex);
            StructuralShellElement shell;
            if (TryGetShell(shellIndex, out shell)
                && shell.TemperatureLoads != null
                && loadIndex >= 1
                && loadIndex <= shell.TemperatureLoads.Count)
            {
                StructuralShellTemperatureLoad load = shell.TemperatureLoads[loadIndex - 1];
                load.PatternIndex = pattern;
                load.UniformTemperatureChange = uniformTemperatureChange;
                load.IncludeJointTemperatures = includeJointTemperatures == 0 ? 0 : 1;
            }
        }

        /// <summary>
        /// Removes the shell temperature load at the 1-based <paramref name="loadIndex"/> by shifting
        /// the remaining entries up one position.
        /// </summary>
        public static void RemoveShellTemperatureLoadAt(int shellIndex, int loadIndex)
        {
            // Shifts later loads down one slot and trims the last one; removing index 1 of A, B
            // gives B.
            int nt = GetShellLoadTNumber(shellIndex);
            if (loadIndex < 1 || loadIndex > nt) return;
            for (int i = loadIndex; i < nt; i++)
            {
                SetShellTemperatureLoad(shellIndex, i,
                    GetShellLoadTPattern(shellIndex, i + 1),
                    GetShellLoadTUniform(shellIndex, i + 1),
                    GetShellLoadTIncludeJointTemperatures(shellIndex, i + 1));
            }
            SetShellLoadTNumber(shellIndex, nt - 1);
        }

        public static void RemoveShellTemperatureLoadsByPattern(int shellIndex, int patternIndex)
        {
            // Runs from the last index down so earlier indexes stay valid after each removal.
            for (int i = GetShellLoadTNumber(shellIndex); i >= 1; i--)
                if (GetShellLoadTPattern(shellIndex, i) == patternIndex)
                    RemoveShellTemperatureLoadAt(shellIndex, i);
        }

        /// <summary>
        /// If the shell already has a temperature load for pattern, adds uniform change to it;
        /// otherwise appends a new load (ETABS Set Temperature Change - Add semantics).
        /// </summary>
        public static void AddOrAccumulateShellTemperatureLoad(int shellIndex, int pattern,
                                                               double uniformTemperatureChange,
                                                               int includeJointTemperatures)
        {
            // Accumulates into the first load on the pattern, or appends at count + 1; the append
            // is dropped once 99 loads exist.
            int nt = GetShellLoadTNumber(shellIndex);
            for (int i = 1; i <= nt; i++)
            {
                if (GetShellLoadTPattern(shellIndex, i) == pattern)
                {
                    double current = GetShellLoadTUniform(shellIndex, i) + uniformTemperatureChange;
                    SetShellTemperatureLoad(shellIndex, i, pattern, current, includeJointTemperatures);
                    return;
                }
            }
            int newIndex = nt + 1;
            SetShellTemperatureLoad(shellIndex, newIndex, pattern, uniformTemperatureChange, includeJointTemperatures);
        }

        /// <summary>
        /// Writes up to three optional blocks in a fixed order, temperature loads, spring index,
        /// then footing thickness, each skipped when it has nothing to store; the reader checks for
        /// them in the same order.
        /// </summary>
        public static void WriteShellTemperatureTrailer(System.IO.StreamWriter writer, int oneBasedIndex)
        {
            int nt = GetShellLoadTNumberForSave(oneBasedIndex);
            if (nt > 0)
            {
                writer.WriteLine(ShellTemperatureAmsfTag);
                writer.WriteLine(nt);
                for (int i = 1; i <= nt; i++)
                {
                    writer.WriteLine(GetShellLoadTPattern(oneBasedIndex, i));
                    writer.WriteLine(GetShellLoadTUniform(oneBasedIndex, i));
                    writer.WriteLine(GetShellLoadTIncludeJointTemperatures(oneBasedIndex, i));
                }
            }

            // A spring index of 0 or less writes no spring block.
            int springIdx = GetShellSpringIndex(oneBasedIndex);
            if (springIdx > 0)
            {
                writer.WriteLine(ShellSpringAmsfTag);
                writer.WriteLine(springIdx);
            }

            // Only shells whose GetShellType is 4 write a thickness; other shells write none even
            // when their Thickness field is set.
            double thk = GetShellType(oneBasedIndex) == 4
                ? GetShellFootingThicknessOverride(oneBasedIndex)
                : 0.0;
            if (thk > 1e-9)
            {
                writer.WriteLine(ShellFootingThicknessTag);
                // The invariant culture is used here, and the reader parses with it too, so the
                // decimal separator does not depend on the machine's locale.
                writer.WriteLine(thk.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// The override is the shell's own Thickness field; 0.0 means none is set or the shell is
        /// missing.
        /// </summary>
        public static double GetShellFootingThicknessOverride(int shellIndex)
        {
            StructuralShellElement sh;
            return TryGetShell(shellIndex, out sh) && sh != null ? sh.Thickness : 0.0;
        }

        /// <summary>
        /// Zero or negative values are stored as 0, which reads back as no override.
        /// </summary>
        public static void SetShellFootingThicknessOverride(int shellIndex, double metres)
        {
            StructuralShellElement sh;
            if (!TryGetShell(shellIndex, out sh) || sh == null)
                return;
            sh.Thickness = metres > 0.0 ? metres : 0.0;
        }

        /// <summary>
        /// Footing FH: explicit per-shell override wins, otherwise the definition
        /// (<see cref="StructuralFooting.Thickness"/> when non-zero, then Draft.Thickness).
        /// Returns 0 when no thickness is available.
        /// </summary>
        public static double EffectiveFootingThickness(int shellIndex)
        {
            // Values of 1e-9 or less count as unset and fall through to the footing definition.
            double ov = GetShellFootingThicknessOverride(shellIndex);
            if (ov > 1e-9)
                return ov;

            // The footing is looked up by the shell's section index; with no override, a footing
            // Thickness of 0 and a Draft.Thickness of 0.3, the result is 0.3.
            int sectIdx = GetShellSection(shellIndex);
            StructuralFooting ft;
            if (!FootingStoreAccess.TryGetFooting(sectIdx, out ft) || ft == null)
                return 0.0;

            if (ft.Thickness > 1e-12)
                return ft.Thickness;
            if (ft.Draft != null && ft.Draft.Thickness > 1e-12)
                return ft.Draft.Thickness;
            return 0.0;
        }

        /// <summary>
        /// Each optional block is tested in write order; a line that matches no tag is the next
        /// record's first line.
        /// </summary>
        public static void ReadShellTemperatureTrailer(System.IO.StreamReader reader, int oneBasedIndex)
        {
            // Resets loads, spring index and the Thickness field to 0 before reading, so any block
            // the record lacks ends as unset; this clears Thickness on shells of every type.
            SetShellLoadTNumber(oneBasedIndex, 0);
            SetShellSpringIndex(oneBasedIndex, 0);
            SetShellFootingThicknessOverride(oneBasedIndex, 0.0);

            string line = ReadShellAmsfLine(reader);
            if (line == ShellTemperatureAmsfTag)
            {
                int nt = Convert.ToInt32(ReadShellAmsfLine(reader));
                if (nt < 0) nt = 0;
                if (nt > 99) nt = 99;
                SetShellLoadTNumber(oneBasedIndex, nt);
                for (int i = 1; i <= nt; i++)
                {
                    int pattern = Convert.ToInt32(ReadShellAmsfLine(reader));
                    double uniform = Convert.ToDouble(ReadShellAmsfLine(reader));
                    int jointTemps = Convert.ToInt32(ReadShellAmsfLine(reader));
                    SetShellTemperatureLoad(oneBasedIndex, i, pattern, uniform, jointTemps);
                }
                // After the load block the next line is read, so it can be tested against the
                // spring tag below.
                line = ReadShellAmsfLine(reader);
            }

            // When the temperature tag was absent, the first line read is tested here instead.
            if (line == ShellSpringAmsfTag)
            {
                SetShellSpringIndex(oneBasedIndex, Convert.ToInt32(ReadShellAmsfLine(reader)));
                line = ReadShellAmsfLine(reader);
            }

            // The thickness block is the last optional block, so nothing more is read after it.
            if (line == ShellFootingThicknessTag)
            {
                double t = Convert.ToDouble(ReadShellAmsfLine(reader), CultureInfo.InvariantCulture);
                SetShellFootingThicknessOverride(oneBasedIndex, t);
            }
            else if (line != null)
            {
                // Only the final unmatched line is pushed back; lines already matched have been
                // used up.
                PushbackShellAmsfLine(line);
            }
        }

        /// <summary>
        /// Shell record readers start here so a line pushed back by the previous shell's trailer is
        /// returned first.
        /// </summary>
        public static string ReadShellRecordFirstLine(System.IO.StreamReader reader)
        {
            return ReadShellAmsfLine(reader);
        }

        /// <summary>
        /// Grows the list up to loadIndex within 1..99 and never shrinks it.
        /// </summary>
        private static void EnsureShellTemperatureLoadSlot(int shellIndex, int loadIndex)
        {
            if (loadIndex < 1 || loadIndex > 99) return;
            StructuralShellElement shell;
            if (TryGetShell(shellIndex, out shell))
            {
                if (shell.TemperatureLoads == null)
                    shell.TemperatureLoads = new List<StructuralShellTemperatureLoad>();
                while (shell.TemperatureLoads.Count < loadIndex)
                    shell.TemperatureLoads.Add(new StructuralShellTemperatureLoad());
            }
        }

        /// <summary>
        /// Unlike the frame lookup, this goes only through TryGetShell, and a null entry counts as
        /// not found.
        /// </summary>
        private static bool TryGetShellTemperature(int shellIndex, int loadIndex, out StructuralShellTemperatureLoad load)
        {
            load = null;
            if (loadIndex < 1) return false;
            StructuralShellElement shell;
            if (TryGetShell(shellIndex, out shell)
                && shell.TemperatureLoads != null
                && loadIndex <= shell.TemperatureLoads.Count)
            {
                load = shell.TemperatureLoads[loadIndex - 1];
                return load != null;
            }
            return false;
        }

        #endregion
    }
}
