using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public static class LinkElementStoreAccess
    {
        public static int Count
        {
            get { return StructuralModelStore.Instance.Model.LinkElements.Count; }
        }

        public static bool TryGet(int oneBasedIndex, out StructuralLinkElement link)
        {
            link = null;
            if (oneBasedIndex <= 0) return false;
            return StructuralModelStore.Instance.Model.LinkElements.TryGet(oneBasedIndex, out link);
        }

        public static void Clear()
        {
            StructuralModelStore.Instance.Model.LinkElements.Clear();
        }

        public static void ClearSelection()
        {
            // "Selection" for link elements is the per-element `Selected`
            // flag (1 = picked by the user). Reset all to 0.
            var c = StructuralModelStore.Instance.Model.LinkElements;
            // Indices run 1 to Count inclusive because the collection is 1-based.
            for (int k = 1; k <= c.Count; k++)
                c[k].Selected = 0;
        }

        //  Pick the property index to assign to a fresh link element. Use
        // the property selected for drawing (LinkProperty.SelectedToDraw)
        // when it is valid; otherwise fall back to the first LinkProperty
        // named "Link1", then to 1.
        public static int DefaultPropertyIndex()
        {
            // Ensures a default property first, so index 1 always exists for the final fallback.
            LinkStoreAccess.EnsureDefaultLinkProperty();
            int k = LinkProperty.SelectedToDraw;
            // SelectedToDraw is checked against the stored count, not against LinkProperty.Number.
            if (k >= 1 && k <= StructuralModelStore.Instance.Model.LinkProperties.Count) return k;
            var c = StructuralModelStore.Instance.Model.LinkProperties;
            for (int i = 1; i <= c.Count; i++)
            {
                if (string.Equals(c[i].Name, "Link1", StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return 1;
        }

        public static StructuralLinkElement Add(int propertyIndex, int jointI, int jointJ, double angleDegrees)
        {
            // Property indices below 1 are stored as 1, matching how CountElementsUsing treats
            // them.
            if (propertyIndex < 1) propertyIndex = 1;
            var element = StructuralModelStore.Instance.Model.LinkElements.Add(delegate(int index)
            {
                return new StructuralLinkElement
                {
                    Index = index,
                    PropertyIndex = propertyIndex,
                    JointI = jointI,
                    JointJ = jointJ,
                    LocalAxisAngle = angleDegrees
                };
            });

            // The new element is appended at the end with index Count, and the model is marked
            // dirty.
            StructuralModelStore.Instance.MarkDirty();
            return element;
        }

        //  Apply the LocalAxisAngle to every link element whose Selected
        // flag is set. Returns the number of elements that were changed.
        public static int AssignAngleToSelected(double angleDegrees)
        {
            int changed = 0;
            var c = StructuralModelStore.Instance.Model.LinkElements;
            for (int k = 1; k <= c.Count; k++)
            {
                // Only a Selected value of exactly 1 counts as picked; other non-zero values are
                // skipped.
                if (c[k].Selected != 1) continue;
                c[k].LocalAxisAngle = angleDegrees;
                changed++;
            }
            if (changed > 0) StructuralModelStore.Instance.MarkDirty();
            return changed;
        }

        public static int SelectedCount()
        {
            int n = 0;
            var c = StructuralModelStore.Instance.Model.LinkElements;
            for (int k = 1; k <= c.Count; k++)
                if (c[k].Selected == 1) n++;
            return n;
        }

        public static void RemoveAt(int oneBasedIndex)
        {
            // Indices out of range are ignored silently, and the model is not marked dirty.
            if (oneBasedIndex <= 0) return;
            var c = StructuralModelStore.Instance.Model.LinkElements;
            if (oneBasedIndex > c.Count) return;
            c.RemoveAt(oneBasedIndex);
            StructuralModelStore.Instance.MarkDirty();
        }

        //  Walk the collection from the start, deleting every entry whose
        // Selected flag is set and whose Visible flag is 0. Returns the
        // count removed.
        public static int DeleteSelected()
        {
            int removed = 0;
            int i = 1;
            var c = StructuralModelStore.Instance.Model.LinkElements;
            // The index advances only when nothing was removed, because RemoveAt shifts later
            // entries down into slot i.
            while (i <= c.Count)
            {
                var e = c[i];
                // Both conditions must hold: selected elements that are visible stay.
                if (e != null && e.Selected == 1 && e.Visible == 0)
                {
                    c.RemoveAt(i);
                    removed++;
                }
                else i++;
            }
            if (removed > 0) StructuralModelStore.Instance.MarkDirty();
            return removed;
        }
    }
}
