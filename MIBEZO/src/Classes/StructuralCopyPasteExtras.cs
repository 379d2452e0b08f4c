/*
 * Appends an extension block to clipboard text after the native copy block and reads it back on
 * paste. The block is line-based: a version marker, then a stairs section (a table of the stairs'
 * sections followed by the stair records), then a railing section, then arch openings for the
 * copied walls. For this reason WriteBlockExtension and TryReadBlockExtension must keep exactly
 * the same order and line counts. Copying reads the Selected flag of each stair and railing in the
 * global stores. Pasting appends entries after the current Stair.Number, Railing.Number and
 * StairSection.Number, shifts coordinates by dX, dY, dZ, reuses matching stair sections, and sets
 * Selected and Visible to 0 on the new elements.
 */
using MIBEZO.Core.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Extends the clipboard payload with an extension block appended after the
    /// native block. It carries the element types the native block does not
    /// handle:
    ///   - stairs (with their sections)
    ///   - railings
    ///   - arch openings of the copied walls
    /// Readers tolerate a missing extension block (plain native clipboard text).
    /// </summary>
    static class StructuralCopyPasteExtras
    {
        // V2: railings carry the element type index.  V1 reader remains for
        // clipboards produced before railing types existed.
        public const string ExtensionMarker = "@MIBEZO_COPY_EXT_2@";
        /// <summary>
        /// The V1 marker is accepted on read so clipboards without the railing type index still
        /// paste; writing always uses ExtensionMarker.
        /// </summary>
        public const string ExtensionMarkerV1 = "@MIBEZO_COPY_EXT_1@";   // without railing type index
        /// <summary>
        /// Each section begins with its own marker line so its reader can tell whether the section
        /// is present.
        /// </summary>
        private const string StairsMarker = "COPY_STAIRS_V1";
        private const string RailingsMarker = "COPY_RAILING_V2";
        private const string RailingsMarkerV1 = "COPY_RAILING_V1";

        #region Block (clipboard) extension

        /// <summary>
        /// The three sections are written in the order TryReadBlockExtension reads them;
        /// wallGlobalIds and wallCount go only to the arch-opening writer.
        /// </summary>
        public static void WriteBlockExtension(StreamWriter sw, int[] wallGlobalIds, int wallCount)
        {
            sw.WriteLine(ExtensionMarker);
            WriteSelectedStairs(sw);
            WriteSelectedRailings(sw);
            ArchOpeningSupport.WriteCopyBlockForWalls(sw, wallGlobalIds, wallCount);
        }

        /// <returns>
        /// null  → no element extension present.
        /// List  → the global indices of the stairs added by the paste.
        /// </returns>
        public static List<int> TryReadBlockExtension(
            StreamReader sw, int shellArchBase, int nShellArch,
            double dX, double dY, double dZ, int tah)
        {
            // Returns null without reading at end of stream; a first line that is neither marker
            // also yields null, but that line has already been consumed.
            if (sw.EndOfStream) return null;
            string marker = sw.ReadLine();
            bool v2 = marker == ExtensionMarker;
            if (marker != ExtensionMarkerV1 && !v2) return null;

            // Stairs and railings are shifted by dX, dY, dZ; tah decides whether pasted stairs get
            // a group assigned.
            List<int> addedStairs = ReadPasteStairs(sw, dX, dY, dZ, tah);
            // V1 blocks carry a railing section with the older marker and no type index, so the
            // railing reader handles both versions.
            ReadPasteRailings(sw, dX, dY, dZ);
            int[] archGlobalByLocal = null;
            if (nShellArch > 0)
            {
                // Maps the arch openings' local 1-based indices to global ones, so local i becomes
                // shellArchBase + i. For example, base 10 with 3 arches gives [unused, 11, 12,
                // 13]; with no arches the map stays null.
                archGlobalByLocal = new int[nShellArch + 1];
                for (int i = 1; i <= nShellArch; i++)
                    archGlobalByLocal[i] = shellArchBase + i;
            }
            ArchOpeningSupport.TryReadCopyBlockForWalls(
                sw, archGlobalByLocal, nShellArch);
            return addedStairs;
        }

        private static void WriteSelectedRailings(StreamWriter sw)
        {
            sw.WriteLine(RailingsMarker);
            // The first pass only counts selected railings, because the reader needs the count
            // line before the records.
            int cnt = 0;
            for (int i = 1; i <= Railing.Number; i++)
            {
                StructuralRailingElement r;
                if (RailingStoreAccess.TryGet(i, out r) && r != null && r.Selected == 1) cnt++;
            }
            sw.WriteLine(cnt);
            for (int i = 1; i <= Railing.Number; i++)
            {
                StructuralRailingElement r;
                if (!(RailingStoreAccess.TryGet(i, out r) && r != null) || r.Selected != 1) continue;
                // Each record holds the point count, then x, y, z per point, height, post spacing,
                // offset, story, three zero placeholders and the type index, which is 9 + 3 ×
                // points lines in all.
                sw.WriteLine(r.PointNumbers);
                for (int k = 1; k <= r.PointNumbers; k++)
                {
                    sw.WriteLine(r.PointX[k]);
                    sw.WriteLine(r.PointY[k]);
                    sw.WriteLine(r.PointZ[k]);
                }
                sw.WriteLine(r.Height);
                sw.WriteLine(r.PostSpacing);
                sw.WriteLine(r.Offset);
                sw.WriteLine(r.Story);
                // Copies are always free style (placement points), so the
                // mirrored flag, host index and host edge are written as zero.
                sw.WriteLine(0); // Mirrored
                sw.WriteLine(0); // HostIndex
                sw.WriteLine(0); // HostEdge
                sw.WriteLine(r.TypeIndex);
            }
        }

        private static void ReadPasteRailings(StreamReader sw, double dX, double dY, double dZ)
        {
            // If the line is neither railing marker, the section is treated as absent, though the
            // line has still been consumed.
            string marker = sw.ReadLine();
            bool v2 = marker == RailingsMarker;
            if (!v2 && marker != RailingsMarkerV1) return;
            int cnt = Convert.ToInt32(sw.ReadLine());
            // The count line is read for both versions; a count of 0 or less ends the section
            // without touching the store.
            if (cnt <= 0) return;
            // New railings take indices Railing.Number + 1 onward, and Number is raised to each
            // new index before Ensure is called for it.
            int fromN = Railing.Number;
            RailingStoreAccess.EnsureDefaultTypes();
            for (int i = 1; i <= cnt; i++)
            {
                int toN = fromN + i;
                Railing.Number = toN;
                var r = RailingStoreAccess.Ensure(toN);
                r.Selected = 0;
                r.Visible = 0;
                int np = Convert.ToInt32(sw.ReadLine());
                if (np < 0) np = 0;
                // Point counts are kept within 0 to 63, so 100 becomes 63 and negatives become 0.
                if (np >= 64)
                    np = 63;
                r.PointNumbers = np;
                for (int k = 1; k <= np; k++)
                {
                    r.PointX[k] = Convert.ToDouble(sw.ReadLine()) + dX;
                    r.PointY[k] = Convert.ToDouble(sw.ReadLine()) + dY;
                    r.PointZ[k] = Convert.ToDouble(sw.ReadLine()) + dZ;
                }
                r.Height = Convert.ToDouble(sw.ReadLine());
                r.PostSpacing = Convert.ToDouble(sw.ReadLine());
                r.Offset = Convert.ToDouble(sw.ReadLine());
                r.Story = Convert.ToInt32(sw.ReadLine());
                sw.ReadLine(); // Mirrored — discarded (always pasted as free style)
                sw.ReadLine(); // HostIndex — discarded
                sw.ReadLine(); // HostEdge
                r.HostKind = 0; r.HostIndex = 0; r.HostEdge = 0;
                // Type index: present in V2 only.  V1 clipboards and
                // out-of-range indices fall back to type 1.
                r.TypeIndex = v2 ? Convert.ToInt32(sw.ReadLine()) : 1;
                if (r.TypeIndex < 1 || r.TypeIndex > RailingS.Number) r.TypeIndex = 1;
                StructuralRailingType tp;
                // ApplyTypeToElement runs only after every field of the record has been read, and
                // only when the type index resolves to an existing type.
                if (RailingStoreAccess.TryGetType(r.TypeIndex, out tp) && tp != null)
                    RailingStoreAccess.ApplyTypeToElement(r, tp);
                // These floors run after the type is applied: a height below 0.1 or a post spacing
                // below 0.2 becomes 1.0, so a spacing of 0.15 ends up as 1.0.
                if (r.Height < 0.1) r.Height = 1.0;
                if (r.PostSpacing < 0.2) r.PostSpacing = 1.0;
            }
            // Called once after the loop, and only when at least one railing record was read.
            RailingStoreAccess.MarkDirty();
        }

        #endregion

        #region Stairs

        /// <summary>
        /// Stops at the first selected stair; returns false when the store is empty.
        /// </summary>
        public static bool HasSelectedStairs()
        {
            for (int i = 1; i <= Stair.Number; i++)
            {
                StairElements e;
                if (StairStoreAccess.TryGetStair(i, out e) && e != null && e.Selected == 1) return true;
            }
            return false;
        }

        private static void WriteSelectedStairs(StreamWriter sw)
        {
            sw.WriteLine(StairsMarker);
            // sectionOrder maps a global section index to its 1-based position in the written
            // table, in order of first use. For example, selected stairs on sections 5, 2, 5 give
            // the table [5, 2] and local references 1, 2, 1. Sections of 0 or below are left out.
            var sectionOrder = new Dictionary<int, int>();
            var ordered = new List<int>();
            for (int i = 1; i <= Stair.Number; i++)
            {
                StairElements e;
                if (!(StairStoreAccess.TryGetStair(i, out e) && e != null) || e.Selected != 1) continue;
                int sec = e.Section;
                if (sec > 0 && !sectionOrder.ContainsKey(sec))
                {
                    sectionOrder[sec] = ordered.Count + 1;
                    ordered.Add(sec);
                }
            }
            sw.WriteLine(ordered.Count);
            for (int o = 0; o < ordered.Count; o++)
            {
                int sec = ordered[o];
                StructuralStairSection ss;
                if (!(StairSectionStoreAccess.TryGet(sec, out ss) && ss != null))
                {
                    // A section missing from the store is still written as a placeholder so the
                    // table's local numbering stays aligned with sectionOrder.
                    WriteEmptyStairSection(sw);
                    continue;
                }
                WriteStairSection(sw, ss);
            }
            // Counted in a separate pass because the count line must come before the records.
            int selCnt = 0;
            for (int i = 1; i <= Stair.Number; i++)
            {
                StairElements e;
                if (StairStoreAccess.TryGetStair(i, out e) && e != null && e.Selected == 1) selCnt++;
            }
            sw.WriteLine(selCnt);
            for (int i = 1; i <= Stair.Number; i++)
            {
                StairElements e;
                if (!(StairStoreAccess.TryGetStair(i, out e) && e != null) || e.Selected != 1) continue;
                // Each stair record holds the name, point count, x/y/z per point, local section
                // index, width, height, step count, step height, step width and the "PP:" line.
                // After these come the distributed loads (13 lines each) with their count and the
                // point loads (6 lines each) with their count.
                sw.WriteLine(e.Name ?? "");
                sw.WriteLine(e.PointNumbers);
                for (int k = 1; k <= e.PointNumbers; k++)
                {
                    sw.WriteLine(e.PointXR[k]);
                    sw.WriteLine(e.PointYR[k]);
                    sw.WriteLine(e.PointZR[k]);
                }
                int localSec;
                // Stairs whose section was left out of the table (0 or below) are written with
                // local index 1.
                int mapped = sectionOrder.TryGetValue(e.Section, out localSec) ? localSec : 1;
                sw.WriteLine(mapped);
                sw.WriteLine(e.Width);
                sw.WriteLine(e.Height);
                sw.WriteLine(e.StepsNumber);
                sw.WriteLine(e.StepHeight);
                sw.WriteLine(e.StepWidth);
                // Pick-point marker.  The "PP:" prefix makes the section
                // unambiguous against older clipboards that wrote the
                // uniform-load count first.
                sw.WriteLine("PP:" + e.PickPoint.ToString());
                sw.WriteLine(e.LoadDNumber);
                for (int l = 1; l <= e.LoadDNumber; l++)
                {
                    sw.WriteLine(e.LoadDValue1[l]);
                    sw.WriteLine(e.LoadDValue2[l]);
                    sw.WriteLine(e.LoadDValue3[l]);
                    sw.WriteLine(e.LoadDValue4[l]);
                    sw.WriteLine(e.LoadDDistance1[l]);
                    sw.WriteLine(e.LoadDDistance2[l]);
                    sw.WriteLine(e.LoadDDistance3[l]);
                    sw.WriteLine(e.LoadDDistance4[l]);
                    sw.WriteLine(e.LoadDType[l]);
                    sw.WriteLine(e.LoadDUniform[l]);
                    sw.WriteLine(e.LoadDDirection[l]);
                    sw.WriteLine(e.LoadDPattern[l]);
                    sw.WriteLine(e.LoadDStyle[l]);
                }
                sw.WriteLine(e.LoadPNumber);
                for (int p = 1; p <= e.LoadPNumber; p++)
                {
                    sw.WriteLine(e.LoadPValue[p]);
                    sw.WriteLine(e.LoadPDistance[p]);
                    sw.WriteLine(e.LoadPType[p]);
                    sw.WriteLine(e.LoadPDirection[p]);
                    sw.WriteLine(e.LoadPPattern[p]);
                    sw.WriteLine(e.LoadPStyle[p]);
                }
            }
        }

        private static void WriteEmptyStairSection(StreamWriter sw)
        {
            // Writes the same 32 lines as WriteStairSection, an empty label and 31 zeros, so the
            // reader's fixed line count still matches.
            sw.WriteLine("");
            for (int i = 1; i <= 31; i++) sw.WriteLine(0);
        }

        private static void WriteStairSection(StreamWriter sw, StructuralStairSection sec)
        {
            // Line order here must match the reads in MergeStairSection field by field: the label,
            // then 31 values.
            sw.WriteLine(sec.LABEL ?? "");
            sw.WriteLine(sec.D);
            sw.WriteLine(sec.B);
            sw.WriteLine(sec.A);
            sw.WriteLine(sec.I33);
            sw.WriteLine(sec.Z33);
            sw.WriteLine(sec.AS3);
            sw.WriteLine(sec.I22);
            sw.WriteLine(sec.Z22);
            sw.WriteLine(sec.AS2);
            sw.WriteLine(sec.J);
            sw.WriteLine(sec.X);
            sw.WriteLine(sec.Y);
            sw.WriteLine(sec.S33POS);
            sw.WriteLine(sec.S33NEG);
            sw.WriteLine(sec.S22POS);
            sw.WriteLine(sec.S22NEG);
            sw.WriteLine(sec.R33);
            sw.WriteLine(sec.R22);
            sw.WriteLine(sec.Material);
            sw.WriteLine(sec.ModifiersArea);
            sw.WriteLine(sec.ModifiersShear2);
            sw.WriteLine(sec.ModifiersShear3);
            sw.WriteLine(sec.ModifiersTorsional);
            sw.WriteLine(sec.ModifiersI2);
            sw.WriteLine(sec.ModifiersI3);
            sw.WriteLine(sec.ModifiersMass);
            sw.WriteLine(sec.ModifiersWeight);
            sw.WriteLine(sec.RebarMaterial1);
            sw.WriteLine(sec.RebarMaterial2);
            sw.WriteLine(sec.CoverTop);
            sw.WriteLine(sec.CoverBottom);
        }

        private static List<int> ReadPasteStairs(StreamReader sw, double dX, double dY, double dZ, int tah)
        {
            // Returns an empty list, not null, when the stairs section is absent or holds no
            // stairs.
            var added = new List<int>();
            string marker = sw.ReadLine();
            if (marker != StairsMarker) return added;

            int nSec = Convert.ToInt32(sw.ReadLine());
            if (nSec < 0) nSec = 0;
            // Index 0 is a placeholder so a local 1-based section reference indexes this list
            // directly; each entry is the global index returned by MergeStairSection.
            var globalSecFor = new List<int> { 0 };
            for (int l = 1; l <= nSec && !sw.EndOfStream; l++)
                globalSecFor.Add(MergeStairSection(sw));
            // nSec becomes the number of sections actually read, which is smaller when the stream
            // ended early.
            nSec = globalSecFor.Count - 1;

            int nStairs = Convert.ToInt32(sw.ReadLine());
            if (nStairs <= 0) return added;

            int fromStair = Stair.Number;
            for (int l = 1; l <= nStairs; l++)
            {
                if (sw.EndOfStream) break;
                // Stairs are numbered after the current last one. Stair.Number is the live stair
                // count, which SetStair raises as each stair is stored, so UniqueStairName also
                // checks the stairs added earlier in this paste.
                int toN = fromStair + l;
                var st = new StairElements();
                st.Selected = 0;
                st.Visible = 0;
                // The name is made unique against all stairs in the store by appending "1" until
                // it is free.
                st.Name = UniqueStairName(Convert.ToString(sw.ReadLine()));
                // ClampCount caps the count at the capacity of the coordinate array when the
                // target is an array.
                st.PointNumbers = ClampCount(Convert.ToInt32(sw.ReadLine()), st.PointXR);
                for (int i = 1; i <= st.PointNumbers; i++)
                {
                    st.PointXR[i] = Convert.ToDouble(sw.ReadLine()) + dX;
                    st.PointYR[i] = Convert.ToDouble(sw.ReadLine()) + dY;
                    st.PointZR[i] = Convert.ToDouble(sw.ReadLine()) + dZ;
                }
                int localSecRef = Convert.ToInt32(sw.ReadLine());
                // A local section reference outside 1..nSec falls back to global section 1.
                st.Section = (localSecRef >= 1 && localSecRef <= nSec) ? globalSecFor[localSecRef] : 1;
                st.Width = Convert.ToDouble(sw.ReadLine());
                st.Height = Convert.ToDouble(sw.ReadLine());
                st.StepsNumber = Convert.ToInt32(sw.ReadLine());
                st.StepHeight = Convert.ToDouble(sw.ReadLine());
                st.StepWidth = Convert.ToDouble(sw.ReadLine());
                // Pick-point marker (optional): consume the "PP:<n>" token and
                // fall back to reading the line as the load count when the
                // marker is absent, so older clipboards paste unchanged.
                string postStepToken = sw.ReadLine();
                int ppVal;
                // Only "PP:0" to "PP:2" count as a pick-point line. For example, "PP:1" sets
                // PickPoint 1 and the next line is the load count, while a plain "3" is itself the
                // load count with PickPoint 0.
                if (postStepToken != null && postStepToken.StartsWith("PP:", StringComparison.Ordinal)
                    && int.TryParse(postStepToken.Substring(3), out ppVal)
                    && ppVal >= 0 && ppVal <= 2)
                {
                    st.PickPoint = ppVal;
                    st.LoadDNumber = ClampCount(Convert.ToInt32(sw.ReadLine()), st.LoadDValue1);
                }
                else
                {
                    st.PickPoint = 0;
                    st.LoadDNumber = ClampCount(Convert.ToInt32(postStepToken), st.LoadDValue1);
                }
                for (int i = 1; i <= st.LoadDNumber; i++)
                {
                    st.LoadDValue1[i] = Convert.ToDouble(sw.ReadLine());
                    st.LoadDValue2[i] = Convert.ToDouble(sw.ReadLine());
                    st.LoadDValue3[i] = Convert.ToDouble(sw.ReadLine());
                    st.LoadDValue4[i] = Convert.ToDouble(sw.ReadLine());
                    st.LoadDDistance1[i] = Convert.ToDouble(sw.ReadLine());
                    st.LoadDDistance2[i] = Convert.ToDouble(sw.ReadLine());
                    st.LoadDDistance3[i] = Convert.ToDouble(sw.ReadLine());
                    st.LoadDDistance4[i] = Convert.ToDouble(sw.ReadLine());
                    st.LoadDType[i] = Convert.ToInt32(sw.ReadLine());
                    st.LoadDUniform[i] = Convert.ToDouble(sw.ReadLine());
                    st.LoadDDirection[i] = Convert.ToInt32(sw.ReadLine());
                    st.LoadDPattern[i] = Convert.ToInt32(sw.ReadLine());
                    st.LoadDStyle[i] = Convert.ToInt32(sw.ReadLine());
                }
                st.LoadPNumber = ClampCount(Convert.ToInt32(sw.ReadLine()), st.LoadPValue);
                for (int i = 1; i <= st.LoadPNumber; i++)
                {
                    st.LoadPValue[i] = Convert.ToDouble(sw.ReadLine());
                    st.LoadPDistance[i] = Convert.ToDouble(sw.ReadLine());
                    st.LoadPType[i] = Convert.ToInt32(sw.ReadLine());
                    st.LoadPDirection[i] = Convert.ToInt32(sw.ReadLine());
                    st.LoadPPattern[i] = Convert.ToInt32(sw.ReadLine());
                    st.LoadPStyle[i] = Convert.ToInt32(sw.ReadLine());
                }
                // When tah is 0 and Groupelements is 1, the stair's Group is set to Groups.Number.
                if (tah == 0)
                    if (Myglobals.Groupelements == 1) st.Group = Groups.Number;

                // The drawing calls receive only the index, so the stair is stored before they
                // run.
                MIBEZO.Core.Model.StairStoreAccess.SetStair(toN, st);
                AmsDraw.CalculatStairPoints(toN);
                AmsDraw.MakeSurfaceStairs(toN, 1);
                added.Add(toN);
            }
            // Set after the loop to the count actually added, which is lower than nStairs when the
            // stream ended early.
            Stair.Number = fromStair + added.Count;
            // Called whenever stair records were read, whether or not MergeStairSection appended a
            // section.
            MIBEZO.Core.Model.StairSectionStoreAccess.MarkDirty();
            return added;
        }

        private static int ClampCount(int n, object target)
        {
            // Negative counts become 0 for any target.
            if (n < 0) return 0;
            // The stair facades grow on write and have no capacity to clamp to.
            if (!(target is Array arr)) return n;
            // Arrays are used from index 1, so the usable capacity is Length - 1; length 11 with n
            // = 20 gives 10, and an empty array gives 0.
            return Math.Min(n, Math.Max(arr.Length - 1, 0));
        }

        /// <returns>1-based global stair-section index of the matching or newly added section</returns>
        private static int MergeStairSection(StreamReader sw)
        {
            // All 32 lines of the entry are read before the match check, even when an existing
            // section is reused, so the reader stays aligned with the stream.
            string label = Convert.ToString(sw.ReadLine());
            double D = Convert.ToDouble(sw.ReadLine());
            double B = Convert.ToDouble(sw.ReadLine());
            double A = Convert.ToDouble(sw.ReadLine());
            double i33 = Convert.ToDouble(sw.ReadLine());
            double z33 = Convert.ToDouble(sw.ReadLine());
            double a3 = Convert.ToDouble(sw.ReadLine());
            double i22 = Convert.ToDouble(sw.ReadLine());
            double z22 = Convert.ToDouble(sw.ReadLine());
            double a2 = Convert.ToDouble(sw.ReadLine());
            double j = Convert.ToDouble(sw.ReadLine());
            double x = Convert.ToDouble(sw.ReadLine());
            double y = Convert.ToDouble(sw.ReadLine());
            double s33p = Convert.ToDouble(sw.ReadLine());
            double s33n = Convert.ToDouble(sw.ReadLine());
            double s22p = Convert.ToDouble(sw.ReadLine());
            double s22n = Convert.ToDouble(sw.ReadLine());
            double r33 = Convert.ToDouble(sw.ReadLine());
            double r22 = Convert.ToDouble(sw.ReadLine());
            int mat = Convert.ToInt32(sw.ReadLine());
            double modArea = Convert.ToDouble(sw.ReadLine());
            double modS2 = Convert.ToDouble(sw.ReadLine());
            double modS3 = Convert.ToDouble(sw.ReadLine());
            double modTor = Convert.ToDouble(sw.ReadLine());
            double modI2 = Convert.ToDouble(sw.ReadLine());
            double modI3 = Convert.ToDouble(sw.ReadLine());
            double modMass = Convert.ToDouble(sw.ReadLine());
            double modWeight = Convert.ToDouble(sw.ReadLine());
            int rebar1 = Convert.ToInt32(sw.ReadLine());
            int rebar2 = Convert.ToInt32(sw.ReadLine());
            double coverT = Convert.ToDouble(sw.ReadLine());
            double coverB = Convert.ToDouble(sw.ReadLine());

            // Reuse an existing section with the same label, dimensions and
            // material; otherwise append a new one.
            if (StairSection.Number > 0)
            {
                for (int s = 1; s <= StairSection.Number; s++)
                {
                    StructuralStairSection ex;
                    if (!(StairSectionStoreAccess.TryGet(s, out ex) && ex != null)) continue;
                    // A match needs the same label (ordinal comparison) and exactly equal D, B, A
                    // and Material. Other properties are not compared, so a reused section keeps
                    // its own values for them; the first match is returned.
                    if (ex.LABEL != label) continue;
                    if (ex.D != D || ex.B != B || ex.A != A || ex.Material != mat) continue;
                    return s;
                }
            }
            // Otherwise a new section is appended at StairSection.Number + 1. Its label is made
            // unique first, because a section with this label but a different D, B, A or material
            // may exist; an existing "ST1" makes the new label "ST11".
            int id = StairSection.Number + 1;
            var dst = StairSectionStoreAccess.Ensure(id);
            dst.LABEL = UniqueStairSectionLabel(label);
            dst.D = D;
            dst.B = B;
            dst.A = A;
            dst.I33 = i33;
            dst.Z33 = z33;
            dst.AS3 = a3;
            dst.I22 = i22;
            dst.Z22 = z22;
            dst.AS2 = a2;
            dst.J = j;
            dst.X = x;
            dst.Y = y;
            dst.S33POS = s33p;
            dst.S33NEG = s33n;
            dst.S22POS = s22p;
            dst.S22NEG = s22n;
            dst.R33 = r33;
            dst.R22 = r22;
            dst.Material = mat;
            dst.ModifiersArea = modArea;
            dst.ModifiersShear2 = modS2;
            dst.ModifiersShear3 = modS3;
            dst.ModifiersTorsional = modTor;
            dst.ModifiersI2 = modI2;
            dst.ModifiersI3 = modI3;
            dst.ModifiersMass = modMass;
            dst.ModifiersWeight = modWeight;
            dst.RebarMaterial1 = rebar1;
            dst.RebarMaterial2 = rebar2;
            dst.CoverTop = coverT;
            dst.CoverBottom = coverB;
            // Raised only after all fields are set; the returned id is the global index that stair
            // records map their local reference to.
            StairSection.Number = id;
            return id;
        }

        private static string UniqueStairName(string name)
        {
            // A blank name starts from "Stair", and "1" is appended until no stair has the name
            // under case-sensitive comparison: "Stair" becomes "Stair1", then "Stair11".
            if (String.IsNullOrWhiteSpace(name)) name = "Stair";
            string candidate = name;
            while (StairNameExists(candidate)) candidate += "1";
            return candidate;
        }

        private static bool StairNameExists(string name)
        {
            // Scans the whole store, including stairs stored earlier in the same paste.
            for (int i = 1; i <= Stair.Number; i++)
            {
                StairElements e;
                if (StairStoreAccess.TryGetStair(i, out e) && e != null
                    && String.Equals(e.Name, name, StringComparison.Ordinal)) return true;
            }
            return false;
        }

        /// <summary>Section labels must stay distinct; pasted sections that differ
        /// in geometry/material get a minimal suffix (same rule as stair pastes).</summary>
        private static string UniqueStairSectionLabel(string label)
        {
            // Blank labels start from "ST" and follow the same "1"-appending loop, compared
            // case-sensitively.
            if (String.IsNullOrWhiteSpace(label)) label = "ST";
            string candidate = label;
            while (StairSectionLabelExists(candidate)) candidate += "1";
            return candidate;
        }

        private static bool StairSectionLabelExists(string label)
        {
            for (int i = 1; i <= StairSection.Number; i++)
            {
                StructuralStairSection s;
                if (StairSectionStoreAccess.TryGet(i, out s) && s != null
                    && String.Equals(s.LABEL, label, StringComparison.Ordinal)) return true;
            }
            return false;
        }

        #endregion
    }
}
