/*
 * Keeps the model's link properties addressable by 1-based index and keeps the LinkProperty state
 * counters consistent with them. EnsureDefaultLinkProperty guarantees an entry 1 named Link1 and
 * repairs Number, SelectedToDraw and Selected, creating entries through EnsureLinkProperty and its
 * capacity helper. CountElementsUsing reads link elements through LinkElementStoreAccess to report
 * how many refer to a property.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public static class LinkStoreAccess
    {
        public static bool TryGetLinkProperty(int oneBasedIndex, out StructuralLinkProperty link)
        {
            link = null;
            if (oneBasedIndex <= 0) return false;
            return StructuralModelStore.Instance.Model.LinkProperties.TryGet(oneBasedIndex, out link);
        }

        public static void EnsureLinkPropertyCapacity(int count)
        {
            if (count <= 0) return;
            var c = StructuralModelStore.Instance.Model.LinkProperties;
            // Each new entry gets its Index and a DampingModificationFactor of 1.0.
            while (c.Count < count)
                c.Add(delegate(int index) { return new StructuralLinkProperty { Index = index, DampingModificationFactor = 1.0 }; });
        }

        public static StructuralLinkProperty EnsureLinkProperty(int oneBasedIndex)
        {
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException("oneBasedIndex", "AMS uses 1-based link property indexing.");
            EnsureLinkPropertyCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.LinkProperties[oneBasedIndex];
        }

        public static void EnsureDefaultLinkProperty()
        {
            var links = StructuralModelStore.Instance.Model.LinkProperties;
            if (links.Count < 1)
            {
                LinkProperty.Number = 1;
                EnsureLinkProperty(1).CopyFrom(StructuralLinkProperty.CreateDefault("Link1"));
            }
            else if (string.IsNullOrWhiteSpace(links[1].Name))
            {
                // A first entry whose name is blank or whitespace is overwritten with the whole
                // default Link1 property, not just renamed.
                links[1].CopyFrom(StructuralLinkProperty.CreateDefault("Link1"));
            }

            // Number is only raised here, never lowered: with 3 properties, Number 2 becomes 3
            // while Number 5 stays 5.
            if (LinkProperty.Number < links.Count) LinkProperty.Number = links.Count;
            else if (LinkProperty.Number < 1) LinkProperty.Number = links.Count;
            // SelectedToDraw is fixed first so that Selected can fall back to a value already
            // inside 1..Number.
            if (LinkProperty.SelectedToDraw < 1 || LinkProperty.SelectedToDraw > LinkProperty.Number)
                LinkProperty.SelectedToDraw = 1;
            if (LinkProperty.Selected < 1 || LinkProperty.Selected > LinkProperty.Number)
                LinkProperty.Selected = LinkProperty.SelectedToDraw;
        }

        //  How many link elements in LinkElementStoreAccess currently reference
        // the given property by 1-based property index (elements without a
        // property count as property 1).
        public static int CountElementsUsing(int propertyIndex)
        {
            if (propertyIndex <= 0) return 0;
            int n = 0;
            int total = LinkElementStoreAccess.Count;
            for (int i = 1; i <= total; i++)
            {
                StructuralLinkElement link;
                if (!LinkElementStoreAccess.TryGet(i, out link) || link == null) continue;
                // Any PropertyIndex of zero or below is treated as 1, so an element holding -2 is
                // tallied when propertyIndex is 1.
                int p = link.PropertyIndex > 0 ? link.PropertyIndex : 1;
                if (p == propertyIndex) n++;
            }
            return n;
        }
    }
}
