using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    //  1-based storage adapter for cable definitions.
    public static class CableDefinitionStoreAccess
    {
        public static bool TryGet(int oneBasedIndex, out StructuralCableDefinition def)
        {
            def = null;
            if (oneBasedIndex <= 0) return false;
            return StructuralModelStore.Instance.Model.CableDefinitions.TryGet(oneBasedIndex, out def);
        }

        public static void EnsureCapacity(int count)
        {
            if (count <= 0) return;
            var c = StructuralModelStore.Instance.Model.CableDefinitions;
            while (c.Count < count)
                c.Add(delegate(int index) { return StructuralCableDefinition.CreateDefault("Cable" + index.ToString(), ""); });
        }

        public static StructuralCableDefinition Ensure(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException("oneBasedIndex");
            EnsureCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.CableDefinitions[oneBasedIndex];
        }

        //  Trim storage to at most count definitions and set
        //  CableDefinition.Number to count.
        public static void TrimTo(int count)
        {
            if (count < 0) count = 0;
            var c = StructuralModelStore.Instance.Model.CableDefinitions;
            // Removes from the end, since RemoveAt takes the 1-based last index; entries below
            // count are kept in place.
            while (c.Count > count)
                c.RemoveAt(c.Count);
            CableDefinition.Number = count;
        }

        //  Make sure at least one default cable definition exists and the
        //  CableDefinition state object points at a valid entry.
        public static void EnsureDefault()
        {
            var defs = StructuralModelStore.Instance.Model.CableDefinitions;
            // Only a newly created first definition gets a section; an existing blank-named one is
            // renamed to "Cable1" without other changes.
            if (defs.Count < 1)
            {
                string sectionName = FirstUsableSection();
                CableDefinition.Number = 1;
                Ensure(1).CopyFrom(StructuralCableDefinition.CreateDefault("Cable1", sectionName));
            }
            else
            {
                if (string.IsNullOrWhiteSpace(defs[1].Name)) defs[1].Name = "Cable1";
            }

            // Number never drops below the stored count here, keeping every stored definition
            // addressable.
            if (CableDefinition.Number < defs.Count) CableDefinition.Number = defs.Count;
            else if (CableDefinition.Number < 1) CableDefinition.Number = defs.Count;
            if (CableDefinition.SelectedToDraw < 1 || CableDefinition.SelectedToDraw > CableDefinition.Number)
                CableDefinition.SelectedToDraw = 1;
            if (CableDefinition.Selected < 1 || CableDefinition.Selected > CableDefinition.Number)
                CableDefinition.Selected = CableDefinition.SelectedToDraw;
        }

        /// <summary>
        /// Calls EnsureDefault first, so there is always at least one definition to return.
        /// </summary>
        public static int DefaultDefinitionIndex()
        {
            EnsureDefault();
            int k = CableDefinition.SelectedToDraw;
            if (k < 1 || k > CableDefinition.Number) k = 1;
            return k;
        }

        //  Walk CableStore and count cables whose DefinitionIndex equals the
        // supplied 1-based definition index (cables without a definition
        // count as definition 1).
        public static int CountElementsUsing(int definitionIndex)
        {
            if (definitionIndex <= 0) return 0;
            int n = 0;
            // Any failure while walking CableStore is swallowed, and the count so far is returned.
            try
            {
                foreach (CableDef e in CableStore.All())
                {
                    if (e == null) continue;
                    int k = e.DefinitionIndex > 0 ? e.DefinitionIndex : 1;
                    if (k == definitionIndex) n++;
                }
            }
            catch { }
            return n;
        }

        //  Returns the name of the first named section for which
        //  CableStore.Props succeeds, or "" if there is none. Used by
        //  EnsureDefault when the model has no cable definitions yet.
        public static string FirstUsableSection()
        {
            try
            {
                int total = StructuralModelAnalysisBridge.GetSectionCount();
                for (int i = 1; i <= total; i++)
                {
                    StructuralSection d;
                    if (!SectionStoreAccess.TryGetSection(i, out d) || d == null || string.IsNullOrEmpty(d.Name)) continue;
                    double ten, comp;
                    // A section qualifies only if CableStore.Props succeeds for its name; the
                    // tension and compression values are discarded.
                    if (CableStore.Props(d.Name, out ten, out comp)) return d.Name;
                }
            }
            catch { }
            return "";
        }
    }
}
