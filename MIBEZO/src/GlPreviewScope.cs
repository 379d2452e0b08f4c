/*
 * Decides which frames, jaez entries and aamood entries a preview may show. Mode 0 lets everything
 * through; any other mode allows only the indices flagged true in three private 1-based arrays.
 * ApplyJaezSelection fills the arrays from a list of jaez indices, and ApplyFromModelSelection
 * fills them from the model's selected frames. Both expand each chosen jaez or aamood into its
 * span beams through MarkJaezFrames or MarkAamoodFrames, which write into _frames, so the arrays
 * must be allocated first. Every change of scope increments Revision.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO {
    public static class GlPreviewScope {
        public static int Mode = 0;
        /// <summary>
        /// Increases on each SetFull or Apply call, so a caller can compare a stored value with it
        /// to tell that the scope has changed.
        /// </summary>
        public static int Revision = 0;

        /// <summary>
        /// Indexed from 1, so slot 0 is never set; null whenever the scope is full.
        /// </summary>
        private static bool[] _frames = null;
        private static bool[] _jaez = null;
        private static bool[] _aamood = null;

        public static bool IsFull { get { return Mode == 0; } }

        public static void SetFull() {
            Mode = 0;
            _frames = null;
            _jaez = null;
            _aamood = null;
            Revision++;
        }

        public static bool IsFrameAllowed(int frameIndex) {
            if (Mode == 0) return true;
            // In filtered mode, index 0, a negative index, an index past the array or an
            // unallocated array all count as hidden.
            if (_frames == null || frameIndex <= 0 || frameIndex >= _frames.Length) return false;
            return _frames[frameIndex];
        }

        public static bool IsJaezAllowed(int jaezIndex) {
            if (Mode == 0) return true;
            if (_jaez == null || jaezIndex <= 0 || jaezIndex >= _jaez.Length) return false;
            return _jaez[jaezIndex];
        }

        public static bool IsAamoodAllowed(int aamoodIndex) {
            if (Mode == 0) return true;
            if (_aamood == null || aamoodIndex <= 0 || aamoodIndex >= _aamood.Length) return false;
            return _aamood[aamoodIndex];
        }

        public static void ApplyJaezSelection(MainForm main, IList<int> jaezIndices) {
            if (main == null || jaezIndices == null || jaezIndices.Count == 0) {
                SetFull();
                return;
            }
            // The floor of 1 keeps each array at least two slots long, so a model with 0 frames
            // still gets a valid array of length 2.
            int frameCount = Math.Max(1, StructuralModelAnalysisBridge.GetFrameCount());
            int jaezCount = Math.Max(1, Jaez.Number);
            int aamoodCount = Math.Max(1, Aamood.Number);

            _frames = new bool[frameCount + 1];
            _jaez = new bool[jaezCount + 1];
            _aamood = new bool[aamoodCount + 1];
            // Filtered mode is set before the list is checked, so if every index is skipped below,
            // nothing at all is allowed.
            Mode = 1;

            foreach (int ji in jaezIndices) {
                // Out-of-range indices and missing elements are ignored rather than raising an
                // error.
                if (ji <= 0 || ji > Jaez.Number) continue;
                if (main.JaezElement == null || main.JaezElement[ji] == null) continue;
                _jaez[ji] = true;
                MarkJaezFrames(main, ji);
            }
            Revision++;
        }

        public static List<int> ApplyFromModelSelection(MainForm main) {
            List<int> derivedJaez = new List<int>();
            if (main == null) { SetFull(); return derivedJaez; }

            int frameCount = Math.Max(1, StructuralModelAnalysisBridge.GetFrameCount());
            int jaezCount = Math.Max(1, Jaez.Number);
            int aamoodCount = Math.Max(1, Aamood.Number);

            _frames = new bool[frameCount + 1];
            _jaez = new bool[jaezCount + 1];
            _aamood = new bool[aamoodCount + 1];

            // Frames beyond the array length are guarded at the end of this loop.
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++) {
                int sel = StructuralModelAnalysisBridge.GetFrameSelected(i);
                // Only frames whose selection value is 1 or 5 are taken.
                if (sel != 1 && sel != 5) continue;
                string jaezName = StructuralModelAnalysisBridge.GetFrameInJaez(i);
                if (!string.IsNullOrEmpty(jaezName)) {
                    int ji = FindJaezByName(main, jaezName);
                    if (ji > 0) {
                        // The _jaez check means each jaez is added to derivedJaez and expanded
                        // only once, even when several of its frames are selected.
                        if (!_jaez[ji]) { _jaez[ji] = true; derivedJaez.Add(ji); MarkJaezFrames(main, ji); }
                        continue;
                    }
                }
                string aamoodName = StructuralModelAnalysisBridge.GetFrameInAamood(i);
                if (!string.IsNullOrEmpty(aamoodName)) {
                    int ai = FindAamoodByName(main, aamoodName);
                    if (ai > 0) { _aamood[ai] = true; MarkAamoodFrames(main, ai); continue; }
                }
                // A frame that matches no jaez or aamood by name is allowed on its own.
                if (i < _frames.Length) _frames[i] = true;
            }

            // If no frame ended up flagged, the scope falls back to full and the returned list is
            // emptied.
            bool anyFrame = false;
            for (int fi = 1; fi < _frames.Length; fi++) { if (_frames[fi]) { anyFrame = true; break; } }
            if (!anyFrame) { SetFull(); derivedJaez.Clear(); return derivedJaez; }

            Mode = 1;
            Revision++;
            return derivedJaez;
        }

        /// <summary>
        /// Flags every frame id listed under spans 1..SpanNumber; ids of 0 or below, or past
        /// _frames, are dropped.
        /// </summary>
        private static void MarkJaezFrames(MainForm main, int ji) {
            JaezElements j = main.JaezElement[ji];
            if (j == null) return;
            int spans = j.SpanNumber;
            for (int s = 1; s <= spans; s++) {
                int n = j.SpanBeamsNumber[s];
                for (int k = 1; k <= n; k++) {
                    int frameId = j.SpanBeams[s, k];
                    if (frameId > 0 && frameId < _frames.Length) _frames[frameId] = true;
                }
            }
        }

        private static void MarkAamoodFrames(MainForm main, int ai) {
            AamoodElements a = main.AamoodElement[ai];
            if (a == null) return;
            int spans = a.SpanNumber;
            for (int s = 1; s <= spans; s++) {
                int n = a.SpanBeamsNumber[s];
                for (int k = 1; k <= n; k++) {
                    int frameId = a.SpanBeams[s, k];
                    if (frameId > 0 && frameId < _frames.Length) _frames[frameId] = true;
                }
            }
        }

        /// <summary>
        /// Returns the first 1-based index whose Name matches exactly, or 0 when nothing matches;
        /// callers treat 0 as not found.
        /// </summary>
        public static int FindJaezByName(MainForm main, string name) {
            if (main == null || string.IsNullOrEmpty(name) || main.JaezElement == null) return 0;
            for (int j = 1; j <= Jaez.Number; j++) {
                if (main.JaezElement[j] != null && main.JaezElement[j].Name == name) return j;
            }
            return 0;
        }

        public static int FindAamoodByName(MainForm main, string name) {
            if (main == null || string.IsNullOrEmpty(name) || main.AamoodElement == null) return 0;
            for (int a = 1; a <= Aamood.Number; a++) {
                if (main.AamoodElement[a] != null && main.AamoodElement[a].Name == name) return a;
            }
            return 0;
        }
    }
}
